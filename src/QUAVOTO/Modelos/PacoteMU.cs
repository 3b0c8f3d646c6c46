/*
 * One package entry: name, dependency list, download and install settings, and two lists of
 * version strings.
 */
using System.Collections.Generic;

namespace SelsaTro.QUAVOTO.Modelos
{
    public class PacoteMU
    {
        public string nome { get; set; }
        public List<object> dependencias { get; set; }
        public Download download { get; set; }
        public Instalacao instalacao { get; set; }
        public List<string> versoes_no_ftp { get; set; }
        public List<string> versoes_d { get; set; }
    }
}
