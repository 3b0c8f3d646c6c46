/*
 * Reads service endpoints from the installation settings, a tree of nested PSObject properties,
 * and splits them into host, port or domain parts. It also handles completion of the background
 * startup worker. Most readers use null-conditional access, so a missing section gives null or
 * empty results. The api-gateway lookup indexes directly instead. The completion handler logs a
 * cancellation or an error and releases the blocking wait through OnLiberarEsperaBloqueante.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.PowerShell;
using SelsaTro.CasosDeUso;
using Newtonsoft.Json;
using Renci.SshNet;

namespace SelsaTro.Views
{
#pragma warning disable 1591
    public partial class TelaPadraoPage : Page
    {
#pragma warning restore 1504
        private string ObterHostApiRestMonitorWms()
        {
            var endereco = ((this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?
                .Properties["apiRest"]?.Value as PSObject)?.Properties["endereco"]?.Value as string;
            if (endereco == null)
            {
                return null;
            }
            return new Regex("^http://([0-9a-zA-Z._-]*):([0-9]+)").Match(endereco).Groups[1].Value;
        }

        private string ObterPortaApiRestMonitorWms()
        {
            var endereco = ((this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?
                .Properties["apiRest"]?.Value as PSObject)?.Properties["endereco"]?.Value as string;
            if (endereco == null)
            {
                return null;
            }
            return new Regex("^http://([0-9a-zA-Z._-]*):([0-9]+)").Match(endereco).Groups[2].Value;
        }

        private string ObterHostApiEnterpriseMonitorWms()
        {
            var endereco = ((this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?
                .Properties["apiEnterprise"]?.Value as PSObject)?.Properties["endereco"]?.Value as string;
            if (endereco == null)
            {
                return null;
            }
            // Reads apiEnterprise instead of apiRest and returns the host from group 1.
            return new Regex("^http://([0-9a-zA-Z._-]*):([0-9]+)").Match(endereco).Groups[1].Value;
        }

        private (bool usaHttps, string host, string porta) ObterEnderecoApiFreteRapido()
        {
            var enderecoApi = (this.ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value as PSObject)?
                .Properties["enderecoApi"]?.Value as string;
            if (string.IsNullOrEmpty(enderecoApi))
            {
                return (false, "", "");
            }
            try
            {
                bool usaHttps = enderecoApi.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase);
                int inicio = usaHttps ? 8 : 7;
                string host = enderecoApi.Substring(inicio, enderecoApi.Length - inicio).Split(':')[0];
                string porta = enderecoApi.Substring(inicio, enderecoApi.Length - inicio).Split(':')[1];
                return (usaHttps, host, porta);
            }
            catch (Exception)
            {
                return (false, "", "");
            }
        }

        private string ObterDominioOrcamentoWeb()
        {
            var enderecoDns = (this.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?
                .Properties["enderecoDnsOrcamentoWeb"]?.Value as string;
            try
            {
                // Drops the first DNS label, so "orcamento.empresa.com.br" gives "empresa.com.br".
                // With no dot, IndexOf returns -1 and the whole string comes back. A null address
                // throws NullReferenceException and yields "".
                return enderecoDns.Substring(enderecoDns.IndexOf(".") + 1, enderecoDns.Length - enderecoDns.IndexOf(".") - 1);
            }
            catch (ArgumentOutOfRangeException)
            {
                return "";
            }
            catch (NullReferenceException)
            {
                return "";
            }
        }

        private PSObject ObterBackendApiGateway(string nome)
        {
            var apiGateway = this.ConfiguracoesInstalacao.Properties["api-gateway"].Value as PSObject;
            var backends = apiGateway.Properties["backends"].Value as object[];
            // Throws if no backend has this nome. It also throws if api-gateway or backends is
            // missing, since those are indexed without null checks.
            return backends.First(x => (x as PSObject).Properties["nome"].Value as string == nome) as PSObject;
        }

        private void StartVerificarAtualizacoes_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Only cancellation and failure are handled here. After a successful run, neither the
            // wait release nor OnError is raised.
            if (args.Cancelled)
            {
                GravarLog.LogToFile("Carregamento das configurações cancelado pelo usuário.");
                this.OnLiberarEsperaBloqueante?.Invoke();
            }
            else if (args.Error != null)
            {
                GravarLog.LogToFile($"Erro executar tarefas de inicialização do atualizador\n" +
                    $"{ObterStackTraceCompleta.Obter(args.Error)})");
                this.OnLiberarEsperaBloqueante?.Invoke();
                this.OnError?.Invoke("Erro executar tarefas de inicialização do atualizador. Um log sobre o erro foi gerado. Contacte o suporte.");
            }
        }
    }
}
