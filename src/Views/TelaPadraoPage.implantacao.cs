/*
 * Validates the server settings a user enters, keeps the per-service host and port fields in step
 * with the distributed-setup checkbox, and starts a deployment run. executarImplantacaoAsync
 * refuses to start while a run is active. It then validates the Windows address, Pix and
 * MicroKafka settings, and tests admin access to the deployment folders when IIS services or the
 * central de cadastros are chosen. After the user confirms a review, it saves the configuration
 * and runs the install script on an AbortableBackgroundWorker, whose completion handler reports
 * cancellation, error or success. Loading sets carregandoServidores so the checkbox handler does
 * not overwrite fields with the server hosts.
 */
using Microsoft.Win32;
using SelsaTro.CasosDeUso;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management.Automation;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using static SelsaTro.CasosDeUso.GravarLog;
using static SelsaTro.CasosDeUso.ObterStackTraceCompleta;

namespace SelsaTro.Views
{
    public partial class TelaPadraoPage : Page
    {


        #region Eventos
        public event Action<string> OnError;
        public event Action<ResultadoValidacaoConfiguracao> OnSenhaInvalida;
        public event Action OnEsperaBloqueante;
        public event Action OnLiberarEsperaBloqueante;
        #endregion

        #region Propriedades

        private string SenhaCriptografia { get; set; }

        private PSObject ConfiguracoesInstalacao { get; set; }

        private ConfiguracoesAtualizador ConfiguracoesAtualizador { get; set; }
        private string itauKeyCriptografado { get; set; }
        private string itauCrtCriptografado { get; set; }

        /// <summary>
        /// Start at the default ports. carregarConfiguracaoServidores replaces them with the
        /// configured values, and aplicarServidoresNosCamposPorSistema copies them into every
        /// per-service port field.
        /// </summary>
        private string portaEnterprise = PORTA_ENTERPRISE_PADRAO;
        private string portaRest = PORTA_REST_PADRAO;

        private readonly HashSet<Button> botoesListandoVersoes = new HashSet<Button>();

        #endregion

        /// <summary>
        /// Builds the XAML controls first, then keeps the password and creates the
        /// ConfiguracoesAtualizador that later supplies the script, key and configuration file
        /// paths to the worker.
        /// </summary>
        public TelaPadraoPage(string senhaCriptografia)
        {
            InitializeComponent();
            SenhaCriptografia = senhaCriptografia;
            ConfiguracoesAtualizador = new ConfiguracoesAtualizador();
        }

        private static bool enderecoServidorWindowsValido(string host)
        {
            if (string.IsNullOrWhiteSpace(host) || valoresNaoDefinidos.Contains(host, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }

            var tipo = Uri.CheckHostName(host);
            if (tipo == UriHostNameType.IPv4 || System.Text.RegularExpressions.Regex.IsMatch(host, @"\A[0-9.]+\z"))
            {
                return tipo == UriHostNameType.IPv4 &&
                    System.Text.RegularExpressions.Regex.IsMatch(host, @"\A(?:0|[1-9][0-9]{0,2})(?:\.(?:0|[1-9][0-9]{0,2})){3}\z");
            }

            return tipo == UriHostNameType.Dns &&
                System.Text.RegularExpressions.Regex.IsMatch(host,
                    @"\A(?=.{1,253}\.?\z)[A-Za-z0-9](?:[A-Za-z0-9-]{0,61}[A-Za-z0-9])?(?:\.[A-Za-z0-9](?:[A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*\.?\z");
        }

        /// <summary>
        /// On failure, switches to the servers tab, explains the accepted format, and focuses the
        /// address box before returning false so the caller stops.
        /// </summary>
        private bool validarEnderecoServidorWindows()
        {
            if (enderecoServidorWindowsValido(hostServidorWindows()))
            {
                return true;
            }

            abasConfiguracao.SelectedItem = tabServidores;
            Dialogo.Show(Window.GetWindow(this),
                "Informe um endereço IPv4 ou nome DNS válido para o servidor Windows, sem protocolo, porta ou caminho.",
                "Endereço do servidor Windows",
                MessageBoxButton.OK,
                MessageBoxImage.Exclamation);
            txtEnderecoIpServidorAplicacao.BringIntoView();
            txtEnderecoIpServidorAplicacao.Focus();
            return false;
        }

        #region Implantação e servidores

        /// <summary>
        /// A Windows run: the Windows address is validated and the full installation script is
        /// used.
        /// </summary>
        private async void btnExecutar_Click(object sender, RoutedEventArgs e)
        {
            await executarImplantacaoAsync(false);
        }

        private async Task executarImplantacaoAsync(bool somenteLinux)
        {
            // A second run is never started while the worker is busy. The run log is reopened
            // instead, and the warning appears only when abrirLogExecucao returns false.
            if (worker?.IsBusy ?? false)
            {
                if (!abrirLogExecucao())
                {
                    Dialogo.Show("Existe uma execução em andamento", "Aviso", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                return;
            }

            // A credential test still in progress blocks the run and returns the user to the
            // general tab.
            if (testeCredenciaisAdministradorEmAndamento)
            {
                abasConfiguracao.SelectedItem = tabGeral;
                return;
            }

            // Checks short-circuit in this order. A Linux-only run skips the Windows address.
            if ((!somenteLinux && !validarEnderecoServidorWindows()) || !validarConfiguracaoPixEnterprise() || !validarHostMicrokafkaEnterprise())
            {
                return;
            }

            var configuracoes = obterConfiguracoesDaTela();
            // Admin access is needed only for Windows runs with active IIS services or the central
            // de cadastros checked.
            if (!somenteLinux &&
                (ConfiguracaoVendasIis.TemServicosAtivos(configuracoes.Properties["servicos"].Value as PSObject) || chkConfigurarCentralDeCadastros.IsChecked == true))
            {
                var pastas = ConfiguracaoVendasIis.ObterPastas(configuracoes);
                // Retests when no result exists or when the folder list differs, in content or
                // order, from the list last tested.
                if (resultadoCredenciaisAdministrador == null || !pastasTestadas.SequenceEqual(pastas))
                {
                    abasConfiguracao.SelectedItem = tabGeral;
                    // The form may have been edited during the awaited test, so validation runs
                    // again and the configuration is read again.
                    if (!await testarCredenciaisAdministradorAsync(pastas) || !validarEnderecoServidorWindows() || !validarConfiguracaoPixEnterprise() || !validarHostMicrokafkaEnterprise())
                    {
                        return;
                    }

                    configuracoes = obterConfiguracoesDaTela();
                    // Folders changed while testing: the result is cleared so the next attempt
                    // must test the current folders.
                    if (!pastas.SequenceEqual(ConfiguracaoVendasIis.ObterPastas(configuracoes)))
                    {
                        resultadoCredenciaisAdministrador = null;
                        mostrarResultadoTeste(statusCredenciaisAdministrador,
                            new ResultadoTesteConexao(SituacaoTesteConexao.Aviso, "As pastas da implantação mudaram durante o teste. Teste os acessos atuais."));
                        return;
                    }
                }

                // Only a warning result asks for confirmation; any answer other than Yes stops
                // here.
                if (resultadoCredenciaisAdministrador.Situacao == SituacaoTesteConexao.Aviso &&
                    Dialogo.Show(Window.GetWindow(this),
                        resultadoCredenciaisAdministrador.Mensagem + "\n\nDeseja continuar para a revisão da implantação?",
                        "Avisos da conta do Windows",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // A null review means the user declined. Otherwise the reviewed web release and Docker
            // versions go to the script.
            var revisao = confirmarImplantacao(configuracoes, somenteLinux);
            if (revisao == null)
            {
                return;
            }

            // Certificate files and configuration are written on the UI thread before the worker
            // starts, so the script reads the current values. Whether certificates are expected is
            // captured now for comparison after the run.
            salvarArquivosCertificadoPixEnterprise();
            IExecutarScriptInstalacao executarScriptInstalacao = new ExecutarScriptInstalacao();
            // Log events can arrive from the worker thread. Dispatcher.Invoke writes them on the
            // UI thread and holds the worker until each is written.
            executarScriptInstalacao.LogEmitido += log => Dispatcher.Invoke(() => LogToFile(log));
            salvarConfiguracoes(configuracoes);
            var certificadosEsperadosAposImplantacao = certificadosPixDevemExistir();

            // A new worker per run; this field is what the busy check at the top reads.
            worker = new AbortableBackgroundWorker();
            // Runs off the UI thread. The Linux Pix certificate check result reaches the
            // completion handler through args.Result.
            worker.DoWork += (s, args) =>
            {
                var enderecoScript = somenteLinux ? ConfiguracoesAtualizador.enderecoScriptInstalacaoLinux() : ConfiguracoesAtualizador.enderecoScriptInstalacao();
                var enderecoChavePublica = ConfiguracoesAtualizador.enderecoChavePublica();
                executarScriptInstalacao.executar(enderecoScript, ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), enderecoChavePublica, senha(),
                    revisao.ReleaseWebRevisado, revisao.VersoesDockerRevisadas);
                ConfiguracoesInstalacao = new ObterConfiguracoes().obter(ConfiguracoesAtualizador.enderecoScriptConfiguracoes(), ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), senha());
                args.Result = verificarESincronizarStatusCertificadosPixNoServidorLinux();
            };
            // Cancellation is checked before Error, so a cancelled run is reported as cancelled,
            // not as a failure.
            worker.RunWorkerCompleted += (s, args) =>
            {
                var descricao = somenteLinux ? "A instalação Linux" : "A instalação";
                if (args.Cancelled)
                {
                    var mensagem = descricao + " foi cancelada pelo usuário.";
                    etapasExecucao?.Processar(mensagem);
                    finalizarAcompanhamentoExecucao(false, true);
                    LogToFile(mensagem);
                    return;
                }

                if (args.Error != null)
                {
                    // Logs the full stack trace, then registers the failure with the step IDs
                    // already known to have failed.
                    LogToFile(descricao + " terminou com erro\n" + Obter(args.Error) + ")");
                    finalizarAcompanhamentoExecucao(false, false);
                    RelatarFalhas.Registrar(somenteLinux ? OrigemFalha.ImplantacaoLinux : OrigemFalha.Implantacao, args.Error, etapasExecucao?.IdsConhecidosComErro);
                    Dialogo.Show(obterMensagemErroImplantacao(descricao, args.Error), "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Only a successful run applies the certificate check, compared against the
                // expectation captured before the run.
                finalizarAcompanhamentoExecucao(true, false);
                aplicarResultadoVerificacaoCertificadosPixAposImplantacao(args.Result as ResultadoVerificacaoCertificadosPix, certificadosEsperadosAposImplantacao);
            };

            // Tracking starts before RunWorkerAsync, so it is in place when the first log arrives.
            iniciarAcompanhamentoExecucao(somenteLinux ? btnExecutarLinux : btnExecutar, executarScriptInstalacao, worker);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Per-system fields show when the setup is distributed or no Linux server is configured.
        /// Only a single-host Linux setup hides them.
        /// </summary>
        private bool usarCamposPorSistema() => chkInstalacaoDistribuida.IsChecked == true || chkConfigurarServidorLinux.IsChecked != true;

        private void carregarConfiguracaoServidores()
        {
            // A missing section or blank value falls back to the default. For example, a porta of
            // " " becomes null in obterValorTexto and then the default.
            portaEnterprise = obterValorTexto((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties["porta"]?.Value) ?? PORTA_ENTERPRISE_PADRAO;
            portaRest = obterValorTexto(((ConfiguracoesInstalacao.Properties["servicos"]?.Value as PSObject)?.Properties["rest"]?.Value as PSObject)?.Properties["porta"]?.Value) ?? PORTA_REST_PADRAO;
            // A missing or non-boolean value gives null, meaning the flag was never saved.
            var instalacaoDistribuida = (ConfiguracoesInstalacao.Properties["servidores"]?.Value as PSObject)?.Properties["instalacaoDistribuida"]?.Value as bool?;
            // Setting the checkbox fires chkInstalacaoDistribuida_Alterado; the flag keeps it from
            // overwriting loaded hosts.
            carregandoServidores = true;
            // With no saved flag, hosts that differ from the servers are logged before the
            // checkbox defaults to unchecked.
            if (!instalacaoDistribuida.HasValue)
            {
                registrarHostsDivergentes();
            }
            chkInstalacaoDistribuida.IsChecked = instalacaoDistribuida ?? false;
            carregandoServidores = false;
            atualizarVisibilidadeCamposPorSistema();
        }

        private bool registrarHostsDivergentes()
        {
            if (chkConfigurarServidorLinux.IsChecked != true)
            {
                return false;
            }

            Func<TextBox, string, bool> diverge = (campo, hostEsperado) =>
            {
                var valor = campo.Text?.Trim() ?? "";
                return valor != "" && !valoresNaoDefinidos.Contains(valor, StringComparer.OrdinalIgnoreCase)
                    && !string.Equals(valor, hostEsperado, StringComparison.OrdinalIgnoreCase);
            };

            var divergentes = camposHostServidorLinux().Append(txtHostMicrokafkaEnterpriseEventHandler)
                .Where(campo => diverge(campo, hostServidorLinux()))
                .Concat(camposHostServidorWindows().Where(campo => diverge(campo, hostServidorWindows())))
                .Select(campo => $"{campo.Name}={campo.Text.Trim()}")
                .ToList();

            if (divergentes.Any())
            {
                LogToFile("Hosts diferentes dos servidores, substituídos ao salvar se a instalação distribuída continuar desmarcada: " + string.Join("; ", divergentes));
            }

            return divergentes.Any();
        }

        /// <summary>
        /// Overwrites every per-system host with its server's host and fills the ports. The API
        /// Gateway port comes from its own field, or the default when that field is blank.
        /// </summary>
        private void aplicarServidoresNosCamposPorSistema()
        {
            foreach (var campoLinux in camposHostServidorLinux())
            {
                campoLinux.Text = hostServidorLinux();
            }
            foreach (var campoWindows in camposHostServidorWindows())
            {
                campoWindows.Text = hostServidorWindows();
            }

            var portaApiGateway = string.IsNullOrWhiteSpace(txtPortaApiGateway.Text) ? PORTA_API_GATEWAY_PADRAO : txtPortaApiGateway.Text.Trim();
            txtPortaServidorApiEnterprise.Text = portaEnterprise;
            txtPortaApiEnterpriseWhatsappBot.Text = portaEnterprise;
            txtPortaApiEnterpriseApiGateway.Text = portaEnterprise;
            txtPortaEnterpriseCentralDeRelatorios.Text = portaEnterprise;
            txtPortaRestApiGateway.Text = portaRest;
            txtPortaRestLegadoCentralDeRelatorios.Text = portaRest;
            txtPortaApiGatewayPesquisaProduto.Text = portaApiGateway;
            txtPortaApiGatewayColetaDePreco.Text = portaApiGateway;
            txtPortaApiGatewayGestaoDocumentosFiscais.Text = portaApiGateway;
        }

        /// <summary>
        /// Adds the property when the loaded configuration lacks it, otherwise overwrites it. An
        /// unset checkbox state is stored as false.
        /// </summary>
        private void salvarConfiguracaoServidores(PSObject configuracoesServidores)
        {
            var propriedade = configuracoesServidores.Properties["instalacaoDistribuida"];
            if (propriedade == null)
            {
                configuracoesServidores.Properties.Add(new PSNoteProperty("instalacaoDistribuida", chkInstalacaoDistribuida.IsChecked == true));
            }
            else
            {
                propriedade.Value = chkInstalacaoDistribuida.IsChecked == true;
            }
        }

        private void atualizarVisibilidadeCamposPorSistema()
        {
            // Checkbox events can fire during InitializeComponent, before the named controls are
            // assigned.
            if (chkInstalacaoDistribuida == null)
            {
                return;
            }

            var visibilidade = usarCamposPorSistema() ? Visibility.Visible : Visibility.Collapsed;
            foreach (var controle in camposInstalacaoDistribuida())
            {
                controle.Visibility = visibilidade;
            }
            atualizarVisibilidadeMicrokafkaEnterprise();
            // The distributed option can only be changed when a Linux server is configured.
            chkInstalacaoDistribuida.IsEnabled = chkConfigurarServidorLinux.IsChecked == true;
        }

        /// <summary>
        /// In a single-host Linux setup, MicroKafka integration follows the Linux server, so
        /// nothing is configured by hand.
        /// </summary>
        private bool configurarIntegracaoMicrokafkaManualmente() => chkConfigurarServidorLinux.IsChecked != true || chkInstalacaoDistribuida.IsChecked == true;

        private bool usarMicrokafkaExternoNoEnterprise() => configurarIntegracaoMicrokafkaManualmente() && chkAtivarEventHandlerEnterprise.IsChecked == true && chkConfigurarMicroKafka.IsChecked != true;
        /// <summary>
        /// When no Linux server is configured or the setup is distributed, activation follows the
        /// Enterprise event handler checkbox. Otherwise it follows the MicroKafka checkbox.
        /// </summary>
        private bool obterAtivacaoMicrokafkaEnterprise() => chkConfigurarServidorLinux.IsChecked != true || chkInstalacaoDistribuida.IsChecked == true ? chkAtivarEventHandlerEnterprise.IsChecked == true : chkConfigurarMicroKafka.IsChecked == true;
        /// <summary>
        /// The external host field is used when no Linux server is configured, or the setup is
        /// distributed without MicroKafka. Otherwise the Linux server host is used.
        /// </summary>
        private string obterHostMicrokafkaEnterprise() => chkConfigurarServidorLinux.IsChecked != true || (chkInstalacaoDistribuida.IsChecked == true && chkConfigurarMicroKafka.IsChecked != true) ? txtHostMicrokafkaEnterpriseEventHandler.Text.Trim() : hostServidorLinux();

        private void atualizarVisibilidadeMicrokafkaEnterprise()
        {
            // Guards against events raised before these controls exist.
            if (txtHostMicrokafkaEnterpriseEventHandler == null || chkConfigurarMicroKafka == null)
            {
                return;
            }

            gbEventHandlerEnterprise.Visibility = configurarIntegracaoMicrokafkaManualmente() ? Visibility.Visible : Visibility.Collapsed;
            txtHostMicrokafkaEnterpriseEventHandler.Visibility = usarMicrokafkaExternoNoEnterprise() ? Visibility.Visible : Visibility.Collapsed;
        }

        private void configuracaoMicrokafkaEnterprise_Alterada(object sender, RoutedEventArgs e) => atualizarVisibilidadeMicrokafkaEnterprise();

        /// <summary>
        /// Checked only when Enterprise is configured and an external MicroKafka is used. The host
        /// must be non-empty and not a placeholder.
        /// </summary>
        private bool validarHostMicrokafkaEnterprise()
        {
            if (!(chkConfigurarEnterprise.IsChecked ?? false) || !usarMicrokafkaExternoNoEnterprise())
            {
                return true;
            }

            var hostMicrokafka = obterHostMicrokafkaEnterprise();
            if (hostMicrokafka.Length > 0 && !valoresNaoDefinidos.Contains(hostMicrokafka, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }

            abasConfiguracao.SelectedItem = tabApiEnterprise;
            Dialogo.Show(Window.GetWindow(this), "Informe o host do MicroKafka externo para ativar a integração no Enterprise.",
                "Integração com o MicroKafka", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            txtHostMicrokafkaEnterpriseEventHandler.Focus();
            return false;
        }

        private void chkInstalacaoDistribuida_Alterado(object sender, RoutedEventArgs e)
        {
            // Only checking the box outside loading overwrites the fields; unchecking keeps what
            // the user typed.
            if ((chkInstalacaoDistribuida.IsChecked ?? false) && !carregandoServidores)
            {
                aplicarServidoresNosCamposPorSistema();
            }

            atualizarVisibilidadeCamposPorSistema();
        }

        /// <summary>
        /// Whitespace-only or null values become null, so callers can fall back with ??.
        /// </summary>
        private static string obterValorTexto(object valor)
        {
            var texto = valor?.ToString()?.Trim();
            return string.IsNullOrEmpty(texto) ? null : texto;
        }
        #endregion
    }

}
