/*
 * Carries a station's log as a list of text lines.
 */
using System.Collections.Generic;

namespace SelsaTro.QUAVOTO.Modelos
{
    /// <summary>
    /// Resposta usada para solicitar o log de uma estação
    /// </summary>
    public class RespostaLog
    {
        public List<string> log { get; set; }
    }
}
