using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace SelsaTro.Comum
{
    /// <summary>
    /// Cópia para a área de transferência com retentativas (CLIPBRD_E_CANT_OPEN é transitório
    /// e comum quando outro processo segura o clipboard).
    /// </summary>
    public static class ClipboardHelper
    {
        private const int QuantidadeMaximaTentativas = 10;
        private const int IntervaloEntreTentativasEmMilissegundos = 100;

        /// <summary>
        /// Tenta gravar o texto na área de transferência.
        /// </summary>
        /// <returns>
        /// True se a cópia foi concluída; false se persistir falha após as retentativas.
        /// </returns>
        public static bool TentarCopiarTexto(string texto)
        {
            var textoParaGravar = texto ?? string.Empty;

            for (int tentativa = 1; tentativa <= QuantidadeMaximaTentativas; tentativa++)
            {
                try
                {
                    Clipboard.SetText(textoParaGravar);
                    return true;
                }
                catch (COMException) when (tentativa < QuantidadeMaximaTentativas)
                {
                    Thread.Sleep(IntervaloEntreTentativasEmMilissegundos);
                }
                catch (ExternalException) when (tentativa < QuantidadeMaximaTentativas)
                {
                    Thread.Sleep(IntervaloEntreTentativasEmMilissegundos);
                }
                catch (COMException)
                {
                    return false;
                }
                catch (ExternalException)
                {
                    return false;
                }
            }

            return false;
        }
    }
}
