/*
 * Intranet sign-in result; LoginIntranet fills token, oidCliente and usuarioGalraro and keeps it
 * in Registros.
 */
namespace SelsaTro.QUAVOTO.Modelos
{
    public class RespostaAutenticacaoIntranet
    {
        public string token { get; set; }
        public int oidCliente { get; set; }
        public string nome { get; set; }
        public string login { get; set; }
        public bool usuarioGalraro { get; set; }
    }
}
