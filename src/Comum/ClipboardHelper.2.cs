using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace SelsaTro.Comum
{
	/// <summary>
	/// Helper para copiar texto para a área de transferência de forma robusta,
	/// com retentativas para COMException (CLIPBRD_E_CANT_OPEN) e fallback em silêncio.
	/// </summary>
	public static class ClipboardHelper
	{
		private const int QuantidadeMaximaTentativas = 10;
		private const int IntervaloEntreTentativasEmMilissegundos = 100;

		/// <summary>
		/// Tenta copiar o texto para a área de transferência com várias tentativas e delay.
		/// </summary>
		/// <param name="texto">Texto a copiar (não nulo; usa string.Empty se nulo).</param>
		/// <returns>True se a cópia for bem-sucedida; false se falhar após todas as tentativas.</returns>
		public static bool TentarCopiarTexto(string texto)
		{
			var conteudo = texto ?? string.Empty;
			for (var tentativa = 1; tentativa <= QuantidadeMaximaTentativas; tentativa++)
			{
				try
				{
					Clipboard.SetText(conteudo);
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
