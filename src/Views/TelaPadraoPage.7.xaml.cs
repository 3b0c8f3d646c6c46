/*
 * Starts loading the updater's configuration on a background worker and defines lambdas that read
 * service addresses from the installation settings, a tree of PowerShell objects. The address
 * lambdas parse URL strings found under the sections monitorWMS, monitorFreteRapido,
 * orcamentoWebLoadBalancerAWS and api-gateway. The worker's completion handler acts only on
 * cancellation or error: it logs the event and releases the blocking wait. On an error it also
 * reports the failure and raises OnError.
 */
using MaterialDesignThemes.Wpf;
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using System;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using static SelsaTro.CasosDeUso.GerenciadorServidores;
using SelsaTro.CasosDeUso.AvaliaLayout.Helpers;
using SelsaTro.Models;
using SelsaTro.Controllers;
using Newtonsoft.Json;
using Release;
using SelsaTro.ObjetosDeValor;
using SelsaTro.Configuracoes;
using System.Security.Policy;

namespace SelsaTro.Views
{
    public partial class TelaPadraoPage : System.Windows.Controls.Page
    {
        private void ConfigurarAtualizador()
        {
            var backgroundWorker = new BackgroundWorker();
            // Nothing is read here: the lambda only captures the script path, the config file path
            // and senha(), and runs when the worker executes it.
            Func<ArquivoDeConfiguracao.ResultadoObterConfiguracoes> carregarConfiguracoes = () => new ArquivoDeConfiguracao.ObterConfiguracoes().obterComDiagnostico(
                    ConfiguracoesAtualizador.enderecoScriptConfiguracoes(),
                    ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                    senha());

            backgroundWorker.DoWork += (_, args) => args.Result = carregarConfiguracoes();

            // Each ?. step yields null when a section is missing or is not a PSObject, so the
            // lambda then returns null instead of a host.
            Func<string> hostWMS = () =>
            {
                string endereco = ((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties["apiRest"]?.Value as PSObject)?.Properties["endereco"]?.Value as string;
                return endereco?.Pipe(enderecoCompleto => new Regex(@"^http://([0-9a-zA-Z._-]*):([0-9]+)").Match(enderecoCompleto).Groups[1].Value);
            };

            Func<string> portaWMS = () =>
            {
                string endereco = ((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties["apiRest"]?.Value as PSObject)?.Properties["endereco"]?.Value as string;
                // Same pattern as the host lookup, but group 2 is taken, giving "8080" for the
                // example above.
                return endereco?.Pipe(enderecoCompleto => new Regex(@"^http://([0-9a-zA-Z._-]*):([0-9]+)").Match(enderecoCompleto).Groups[2].Value);
            };

            Func<string> hostEnterprise = () =>
            {
                // The enterprise API sits under monitorWMS as well, and only its host is
                // extracted.
                string endereco = ((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties["apiEnterprise"]?.Value as PSObject)?.Properties["endereco"]?.Value as string;
                return endereco?.Pipe(enderecoCompleto => new Regex(@"^http://([0-9a-zA-Z._-]*):([0-9]+)").Match(enderecoCompleto).Groups[1].Value);
            };

            // Returns (https enabled, host, port). A missing or empty address yields (false, "",
            // "").
            Func<(bool, string, string)> httpsAtivado = () =>
            {
                string enderecoApiRestCompleto = (ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value as PSObject)?.Properties["enderecoApi"]?.Value as string;
                if (string.IsNullOrEmpty(enderecoApiRestCompleto))
                    return (false, "", "");
                try
                {
                    bool httpsHabilitado = enderecoApiRestCompleto.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase);
                    string urlBase = enderecoApiRestCompleto.Substring(httpsHabilitado ? 8 : 7, enderecoApiRestCompleto.Length - (httpsHabilitado ? 8 : 7)).Split(':')[0];
                    // Without a ':' the split has one element, so [1] throws, and the catch
                    // returns (false, "", "").
                    string porta = enderecoApiRestCompleto.Substring(httpsHabilitado ? 8 : 7, enderecoApiRestCompleto.Length - (httpsHabilitado ? 8 : 7)).Split(':')[1];
                    return (httpsHabilitado, urlBase, porta);
                }
                catch (Exception ex)
                {
                    return (false, "", "");
                }
            };

            Func<string> stringLoadBalancerDnsOrcamentoWeb = () =>
            {
                string enderecoDnsOrcamentoWeb = (ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties["enderecoDnsOrcamentoWeb"]?.Value as string;
                try
                {
                    // Keeps everything after the first dot: "web.interno.local" gives
                    // "interno.local". With no dot, IndexOf is -1, so the whole string is
                    // returned. A null address throws and is caught below as "".
                    return enderecoDnsOrcamentoWeb.Substring(enderecoDnsOrcamentoWeb.IndexOf(".") + 1, enderecoDnsOrcamentoWeb.Length - enderecoDnsOrcamentoWeb.IndexOf(".") - 1);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    return "";
                }
                catch (NullReferenceException ex)
                {
                    return "";
                }
            };

            // Takes the first backend whose nome matches. First throws if none matches, and a
            // missing api-gateway or backends section throws as well.
            Func<string, PSObject> backendApiGateway = nome =>
                ((ConfiguracoesInstalacao.Properties["api-gateway"].Value as PSObject).Properties["backends"].Value as object[])
                    .First(backend => (backend as PSObject).Properties["nome"].Value as string == nome) as PSObject;

            backgroundWorker.RunWorkerCompleted += (_, args) =>
            {
                // A cancellation is only logged and the waiter released. It is not treated as a
                // failure.
                if (args.Cancelled)
                {
                    GravarLog.LogToFile("Carregamento das configurações cancelado pelo usuário.");
                    OnLiberarEsperaBloqueante?.Invoke();
                    return;
                }

                // On a successful load this handler does nothing. Only failures are handled here.
                if (args.Error != null)
                {

                    GravarLog.LogToFile($"Erro executar tarefas de inicialização do atualizador\n" +
                        $"{ObterStackTraceCompleta.Obter(args.Error)})");
                    CasosDeUso.RelatarFalhas.Registrar(CasosDeUso.OrigemFalha.Inicializacao, args.Error);
                    // The blocking wait is released before OnError fires, so the error message is
                    // not raised while that wait is still pending.
                    OnLiberarEsperaBloqueante?.Invoke();
                    OnError?.Invoke("Ocorreu um erro ao preparar as configurações.");
                }

            };
        }
    }
}
