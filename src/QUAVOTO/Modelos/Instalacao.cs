/*
 * Install settings for one package: destination, extension, folder, method and a password value.
 */
namespace SelsaTro.QUAVOTO.Modelos
{
    public class Instalacao
    {
        public string destino { get; set; }
        public string extensao { get; set; }
        public string diretorio { get; set; }
        public string metodo { get; set; }
        public string senha { get; set; }
    }
}
