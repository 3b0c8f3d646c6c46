/*
 * Result of checking one component's installed version against the published one.
 */
namespace SelsaTro.CasosDeUso.VersoesSoftwares
{
    public enum RespostaVerificacaoVersaoSoftware
    {
        VERSAO_ATUALIZADA,
        VERSAO_DESATUALIZADA,
        VERSAO_NAO_IDENTIFICADA,
        FALHA_FTP
    }
}
