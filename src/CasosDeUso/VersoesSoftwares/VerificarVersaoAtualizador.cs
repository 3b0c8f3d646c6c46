/*
 * Checks the updater's own assembly version against the one published at enderecoVersaoAtualizador.
 */
namespace SelsaTro.CasosDeUso.VersoesSoftwares
{
    public class VerificarVersaoAtualizador
    {
        public static RespostaVerificacaoVersaoSoftware Verificar()
        {
            return VerificarVersaoPublicada.Verificar("atualizador", ObterVersaoAssembly.ObterVersaoCompleta, "enderecoVersaoAtualizador");
        }
    }
}
