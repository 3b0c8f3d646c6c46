/*
 * Holds an identifier, a login and a name as plain settable properties with lower-case names.
 */
namespace SelsaTro.QUAVOTO.CasosDeUso.Intranet
{
    public class DadosAutenticacaoIntranet
    {
        public long oid { get; set; }
        public string login { get; set; }
        public string nome { get; set; }
    }
}
