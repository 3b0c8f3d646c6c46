/*
 * Records the updater's version in the Windows registry, under the key where the installer's
 * version is read too. A failure (no permission, or no registry off Windows) is only logged, so
 * the start goes on.
 */
using Microsoft.Win32;
using System;

namespace SelsaTro.CasosDeUso
{
    public class AtualizarVersaoAtualizadorNoRegistro
    {
        /// <summary>Chave com as versões instaladas do atualizador e do instalador.</summary>
        public const string CHAVE_REGISTRO = @"HKEY_CURRENT_USER\Software\Galraro";

        public static void Atualizar()
        {
            try
            {
                Registry.SetValue(CHAVE_REGISTRO, "VersaoAtualizador", ObterVersaoAssembly.ObterVersaoCompleta());
            }
            catch (Exception ex)
            {
                GravarLog.LogToFile("Falha ao atualizar versão do atualizador no registro. " + ObterStackTraceCompleta.Obter(ex));
            }
        }
    }
}
