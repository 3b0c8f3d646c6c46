/*
 * Checks the deployment scripts' package.json version against the one published at
 * enderecoVersaoScriptsImplantacao.
 */
namespace SelsaTro.CasosDeUso.VersoesSoftwares
{
    public class VerificarVersaoScriptsImplantacao
    {
        public static RespostaVerificacaoVersaoSoftware Verificar()
        {
            return VerificarVersaoPublicada.Verificar("scripts-implantacao", ObterVersaoScriptsImplantacao.Obter, "enderecoVersaoScriptsImplantacao");
        }
    }
}
