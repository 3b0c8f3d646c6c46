/*
 * Checks the installer's version, which the installer records in the registry key that the updater
 * also writes its own version to, against the one published at enderecoVersaoInstalador.
 */
using Microsoft.Win32;

namespace SelsaTro.CasosDeUso.VersoesSoftwares
{
    public class VerificarVersaoInstalador
    {
        public static RespostaVerificacaoVersaoSoftware Verificar()
        {
            return VerificarVersaoPublicada.Verificar("instalador",
                () => (string)Registry.GetValue(AtualizarVersaoAtualizadorNoRegistro.CHAVE_REGISTRO, "VersaoInstalador", null),
                "enderecoVersaoInstalador");
        }
    }
}
