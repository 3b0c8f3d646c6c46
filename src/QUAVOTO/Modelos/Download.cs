/*
 * Where a package is fetched from: its urn, name and extension.
 */
namespace SelsaTro.QUAVOTO.Modelos
{
    public class Download
    {
        public string urn { get; set; }
        public string nome { get; set; }
        public string extensao { get; set; }
    }
}
