/*
 * A package catalogue: one version string plus its PacoteMU entries.
 */
using System.Collections.Generic;

namespace SelsaTro.QUAVOTO.Modelos
{
    public class PacotesMU
    {
        public string versao { get; set; }
        public List<PacoteMU> pacotes { get; set; }
    }
}
