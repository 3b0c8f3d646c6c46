/*
 * Reads from the configuration what the IIS deployment needs from the Windows account: whether any
 * sales site under servicos is marked to be configured, and the folders the deployment works in.
 * The base installation folder receives the published sites, so the account must be able to write
 * there; the product images folder is only served, so reading it is enough.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace SelsaTro.CasosDeUso.ArquivoDeConfiguracao
{
    public static class ConfiguracaoVendasIis
    {
        /// <summary>
        /// True when some entry of servicos has configurar set to a boolean true.
        /// </summary>
        public static bool TemServicosAtivos(PSObject servicos)
        {
            return servicos != null && servicos.Properties.Any(servico =>
                ((servico.Value as PSObject)?.Properties["configurar"]?.Value as bool?) == true);
        }

        /// <summary>
        /// Each folder comes with fortalecerConta: true when the deployment writes in it with the
        /// account. Blank or missing paths are left out.
        /// </summary>
        public static IReadOnlyList<(string fisico, bool fortalecerConta)> ObterPastas(PSObject configuracoes)
        {
            var pastas = new List<(string fisico, bool fortalecerConta)>();
            var baseInstalacao = (configuracoes?.Properties["enderecos"]?.Value as PSObject)
                ?.Properties["diretorioBaseInstalacao"]?.Value as string;
            var imagens = ((configuracoes?.Properties["servicos"]?.Value as PSObject)
                ?.Properties["imagensProdutos"]?.Value as PSObject)?.Properties["diretorioAbsolutoInstalacao"]?.Value as string;
            if (!string.IsNullOrWhiteSpace(baseInstalacao))
                pastas.Add((baseInstalacao.Trim(), true));
            if (!string.IsNullOrWhiteSpace(imagens))
                pastas.Add((imagens.Trim(), false));
            return pastas;
        }
    }
}
