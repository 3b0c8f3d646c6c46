/*
 * Runs the installation script on a background worker and tracks the run on the page, while also
 * keeping the Linux and Windows server host fields in step with a distributed-installation
 * checkbox. When a run starts, the clicked button becomes a progress indicator and a log window
 * opens over an EtapasExecucao. That object is fed from the script's LogEmitido event and later
 * closed as success or failure. The fields botaoEmExecucao, conteudoOriginalBotao, etapasExecucao,
 * janelaLogExecucao and worker hold the state shared by starting, reopening and finishing a run.
 * carregandoServidores stops the checkbox handler from overwriting host fields while the
 * configuration is being loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;
using SelsaTro.CasosDeUso;
using SelsaTro.RequisicoesWebDTO;

namespace SelsaTro.Views
{
    public partial class TelaPadraoPage : Page
    {
        // A implantação roda em segundo plano. As etapas em execução ficam na janela de log,
        // aberta ao clicar no botão de instalação ou de atualização.
        private void iniciarAcompanhamentoExecucao(Button botao, IExecutarScriptInstalacao execucao)
        {
            // Any log window from an earlier run is closed first, because it shows that run's step
            // list, not the one created below.
            janelaLogExecucao?.Close();
            janelaLogExecucao = null;

            var etapas = new EtapasExecucao();
            etapasExecucao = etapas;
            // The handler captures the local etapas rather than the field, so a later run
            // replacing etapasExecucao does not redirect this run's entries. Dispatcher.Invoke
            // moves each entry onto the UI thread, since the script runs inside the worker's
            // DoWork.
            execucao.LogEmitido += log => Dispatcher.Invoke(() => etapas.Processar(log));

            botaoEmExecucao = botao;
            // The original content is kept so finalizarAcompanhamentoExecucao can restore it. A
            // non-null botaoEmExecucao is also what abrirLogExecucao treats as a run in progress.
            conteudoOriginalBotao = botao.Content;
            botao.Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children =
                {
                    new ProgressBar
                    {
                        // FindResource throws if this style key cannot be found from the page.
                        Style = (Style)FindResource("MaterialDesignCircularProgressBar"),
                        IsIndeterminate = true,
                        Width = 16, Height = 16,
                        Margin = new Thickness(0, 0, 8, 0),
                        Foreground = botao.Foreground
                    },
                    new TextBlock { Text = "Executando… ver log", VerticalAlignment = VerticalAlignment.Center }
                }
            };
            botao.ToolTip = "A execução está em andamento. Clique para abrir o log.";
            botao.IsEnabled = true;   // continua clicável, para poder abrir o log
            abrirLogExecucao();
        }

        // Abre a janela de log da execução em andamento. Devolve false se não há execução em andamento.
        private bool abrirLogExecucao()
        {
            // With no tracked button there is no run, and the false result lets btnExecutar_Click
            // show its warning instead.
            if (botaoEmExecucao == null)
                return false;
            if (janelaLogExecucao != null)
            {
                // An open window is reused: it is restored if minimized and then brought to the
                // front.
                if (janelaLogExecucao.WindowState == WindowState.Minimized)
                    janelaLogExecucao.WindowState = WindowState.Normal;
                janelaLogExecucao.Activate();
                return true;
            }

            janelaLogExecucao = new LogExecucaoWindow(etapasExecucao);
            // Clearing the field on Closed lets the next click build a new window over the same
            // etapasExecucao, so steps recorded so far are shown again.
            janelaLogExecucao.Closed += (s, e) => janelaLogExecucao = null;
            janelaLogExecucao.Show();
            return true;
        }

        private string obterMensagemErroImplantacao(string operacao, Exception excecao)
        {
            // With no failed steps recorded, the generic message from obterMensagemErroExecucao is
            // used.
            var emErro = etapasExecucao?.EtapasComErro ?? new List<string>();
            if (emErro.Count == 0)
                return obterMensagemErroExecucao(operacao, excecao);

            // Quando a etapa de recuperação fez parte da execução, o IIS e os serviços parados
            // foram iniciados de novo. Caso contrário, as demais etapas foram executadas.
            var huveReversao = etapasExecucao.Etapas.Any(etapa => etapa.Id == "Recuperacao");
            // Example: with failed steps Etapa1 and Etapa2 and operacao "A instalação", the text
            // starts "A instalação foi interrompida em Etapa1, Etapa2." when a step with Id
            // "Recuperacao" exists, and "terminou com erro" otherwise.
            return huveReversao
                ? $"{operacao} foi interrompida em {string.Join(", ", emErro)}.\n\nO IIS e os serviços que tinham sido parados foram iniciados de novo. Veja o log de cada etapa na janela de log."
                : $"{operacao} terminou com erro em {string.Join(", ", emErro)}.\n\nAs demais etapas foram executadas. Veja o log de cada etapa na janela de log.";
        }

        /// <summary>
        /// With a value, the step list is closed as success or failure. Without one, only the
        /// button is restored. The null check on botaoEmExecucao makes repeated calls harmless.
        /// </summary>
        private void finalizarAcompanhamentoExecucao(bool? sucesso = null)
        {
            if (sucesso.HasValue)
                etapasExecucao?.Finalizar(sucesso.Value);

            if (botaoEmExecucao == null)
                return;

            botaoEmExecucao.Content = conteudoOriginalBotao;
            botaoEmExecucao.ToolTip = null;
            botaoEmExecucao.IsEnabled = true;
            botaoEmExecucao = null;
        }

        // Enquanto a janela do gerenciador estiver aberta, ela é reaproveitada.
        public void AbrirGerenciadorServidorLinux(Window dono)
        {
            // A window that has been closed is no longer loaded, so a new one is created in that
            // case.
            if (gerenciadorServidorLinux != null && gerenciadorServidorLinux.IsLoaded)
            {
                gerenciadorServidorLinux.Activate();
                return;
            }

            // Configured means WSL is checked, or host, user and password are all non-empty. Host
            // and user are trimmed; the password is not.
            var configurado = chkUsarConexaoWSL.IsChecked == true
                              || (txtHostServidorLinux.Text.Trim() != ""
                                  && txtUsuarioServidorLinux.Text.Trim() != ""
                                  && txtSenhaServidorLinux.Password != "");
            if (chkConfigurarServidorLinux.IsChecked != true || !configurado)
            {
                Dialogo.Show(dono,
                    "Configure o acesso ao servidor Linux (host, usuário e senha, ou WSL) na aba Servidores para gerenciá-lo.",
                    "Servidor Linux", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // registrarChaveSshConfirmada is handed to the window so a confirmed host fingerprint
            // can be stored in the configuration.
            gerenciadorServidorLinux = new ServidorLinuxWindow(obterConexaoServidorLinuxDaTela(), registrarChaveSshConfirmada)
            {
                Owner = dono
            };
            gerenciadorServidorLinux.Show();
        }

        private void registrarChaveSshConfirmada(string fingerprint)
        {
            // Walks acessos, then servidorLinux, then host. Any missing level yields null.
            var configuracoes = ConfiguracoesInstalacao?.Properties["acessos"]?.Value as PSObject;
            var servidorLinux = configuracoes?.Properties["servidorLinux"]?.Value as PSObject;
            var hostAtual = servidorLinux?.Properties["host"]?.Value as string;
            // The fingerprint is stored only if the saved host matches the host now typed,
            // ignoring case. A host edited but not yet saved gets no fingerprint.
            if (servidorLinux == null || !string.Equals(hostAtual, txtHostServidorLinux.Text.Trim(),
                                                        StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Adds the note property when the object lacks it; otherwise overwrites the value.
            if (servidorLinux.Properties["fingerprintHostSsh"] == null)
                servidorLinux.Properties.Add(new PSNoteProperty("fingerprintHostSsh", fingerprint));
            else
                servidorLinux.Properties["fingerprintHostSsh"].Value = fingerprint;

            try
            {
                salvarStatusCertificadosPixNoArquivoConfiguracao();
            }
            catch (Exception excecao)
            {
                // A save failure is only logged. The fingerprint still stays on the in-memory
                // object.
                GravarLog.LogToFile($"Falha ao gravar a chave SSH confirmada\n{ObterStackTraceCompleta.Obter(excecao)}");
            }
        }

        // Os campos exibidos apenas quando cada serviço pode ter o seu próprio servidor.
        private System.Windows.FrameworkElement[] camposInstalacaoDistribuida() =>
            new System.Windows.FrameworkElement[]
            {
                // Enterprise
                gbConexaoEnterpriseIIS,
                pnlConexaoCentralDeCadastros,
                pnlConexaoIntercompany,
                pnlConexaoPesquisaProduto,
                pnlConexaoColetaPreco,
                pnlConexaoCentralDeRelatorios,
                pnlConexaoWhatsappBot,
                pnlConexaoMicrokafkaFreteRapido,
                txtHostMicrokafkaEnterpriseEventHandler,
                // GTW
                pnlBackendsApiGateway
            };

        // Os campos de host que apontam para o servidor Linux.
        private TextBox[] camposHostServidorLinux() =>
            new[]
            {
                txtEnderecoIpServidorApiEnterprise,
                txtHostEnterpriseCentralDeCadastros,
                txtHostEnterpriseInterCompany,
                txtHostApiEnterpriseWhatsappBot,
                txtHostMicrokafkaWhatsappBot,
                txtHostMicrokafkaEnterpriseEventHandler,
                txtHostMicrokafkaMonitorFreteRapido,
                txtHostApiEnterpriseApiGateway,
                txtHostApiGatewayPesquisaProduto,
                txtHostApiGatewayColetaDePreco,
                txtHostEnterpriseCentralDeRelatorios
            };

        /// <summary>
        /// Hosts that point to the Windows application server, filled from
        /// txtEnderecoIpServidorAplicacao.
        /// </summary>
        private TextBox[] camposHostServidorWindows() =>
            new[]
            {
                txtHostRestApiGateway,
                txtHostRestLegadoCentralDeRelatorios
            };

        private string hostServidorLinux() => txtHostServidorLinux.Text.Trim();
        private string hostServidorWindows() => txtEnderecoIpServidorAplicacao.Text.Trim();

        /// <summary>
        /// Distributed checked gives true. Unchecked with Linux configured gives false, which hides
        /// the per-service fields. Unchecked with Linux not configured gives true.
        /// </summary>
        private bool usarCamposPorSistema()
        {
            // Sem o servidor Linux configurado todo o serviço está no servidor Windows, e a
            // instalação distribuída não é possível.
            if (chkInstalacaoDistribuida.IsChecked == true)
                return true;

            return chkConfigurarServidorLinux.IsChecked != true;
        }

        private void carregarConfiguracaoServidores()
        {
            // obterValorTexto turns null or blank values into null, so the default port constants
            // apply.
            portaEnterprise = obterValorTexto(((PSObject)ConfiguracoesInstalacao.Properties["enterprise"].Value)
                ?.Properties["porta"]?.Value) ?? PORTA_ENTERPRISE_PADRAO;
            portaRest = obterValorTexto(((PSObject)((PSObject)ConfiguracoesInstalacao.Properties["servicos"]
                ?.Value)?.Properties["rest"]?.Value)?.Properties["porta"]?.Value) ?? PORTA_REST_PADRAO;

            // The as-cast yields null when the key is absent or not a boolean.
            var instalacaoDistribuida = (((PSObject)ConfiguracoesInstalacao.Properties["servidores"]?.Value)
                                             ?.Properties["instalacaoDistribuida"]?.Value) as bool?;
            // Set while the checkbox is changed so chkInstalacaoDistribuida_Alterado does not copy
            // server hosts over the loaded fields.
            carregandoServidores = true;
            // Divergent hosts are logged only when the file carries no boolean flag.
            if (instalacaoDistribuida is null)
                registrarHostsDivergentes();
            // A missing flag is treated as unchecked.
            chkInstalacaoDistribuida.IsChecked = instalacaoDistribuida == true;
            carregandoServidores = false;
            atualizarVisibilidadeCamposPorSistema();
        }

        // Registra no log os hosts que diferem dos servidores configurados.
        private bool registrarHostsDivergentes()
        {
            // Without a Linux server configured, nothing is compared and false is returned.
            if (chkConfigurarServidorLinux.IsChecked != true)
                return false;

            Func<TextBox, string, bool> diverge = (campo, hostEsperado) =>
            {
                var atual = campo.Text?.Trim() ?? "";
                return atual != "" && !valoresNaoDefinidos.Contains(atual, StringComparer.OrdinalIgnoreCase)
                                   && !string.Equals(atual, hostEsperado, StringComparison.OrdinalIgnoreCase);
            };

            var divergentes = camposHostServidorLinux()
                .Where(campo => diverge(campo, hostServidorLinux()))
                .Concat(camposHostServidorWindows().Where(campo => diverge(campo, hostServidorWindows())))
                .Select(campo => $"{campo.Name}={campo.Text.Trim()}")
                .ToList();
            if (divergentes.Any())
            {
                GravarLog.LogToFile("Hosts diferentes dos servidores, substituídos ao salvar se a instalação distribuída continuar desmarcada: "
                                    + string.Join("; ", divergentes));
            }

            // True when at least one field diverged; each is logged as Name=value.
            return divergentes.Any();
        }

        private void aplicarServidoresNosCamposPorSistema()
        {
            // Every per-service host is overwritten with its server's host, discarding earlier
            // per-service values.
            foreach (var campo in camposHostServidorLinux())
                campo.Text = hostServidorLinux();
            foreach (var campo in camposHostServidorWindows())
                campo.Text = hostServidorWindows();

            // A blank gateway port falls back to PORTA_API_GATEWAY_PADRAO.
            var portaApiGateway = string.IsNullOrWhiteSpace(txtPortaApiGateway.Text)
                ? PORTA_API_GATEWAY_PADRAO
                : txtPortaApiGateway.Text.Trim();
            // Enterprise and REST ports come from carregarConfiguracaoServidores, or from the
            // defaults if it has not run.
            txtPortaServidorApiEnterprise.Text = portaEnterprise;
            txtPortaApiEnterpriseWhatsappBot.Text = portaEnterprise;
            txtPortaApiEnterpriseApiGateway.Text = portaEnterprise;
            txtPortaEnterpriseCentralDeRelatorios.Text = portaEnterprise;
            txtPortaRestApiGateway.Text = portaRest;
            txtPortaRestLegadoCentralDeRelatorios.Text = portaRest;
            txtPortaApiGatewayPesquisaProduto.Text = portaApiGateway;
            txtPortaApiGatewayColetaDePreco.Text = portaApiGateway;
        }

        private void salvarConfiguracaoServidores(PSObject configuracoesServidores)
        {
            // The flag is added when missing, so the saved object always has it afterwards.
            var instalacaoDistribuida = configuracoesServidores.Properties["instalacaoDistribuida"];
            var valor = chkInstalacaoDistribuida.IsChecked == true;
            if (instalacaoDistribuida is null)
                configuracoesServidores.Properties.Add(new PSNoteProperty("instalacaoDistribuida", valor));
            else
                instalacaoDistribuida.Value = valor;
        }

        private void atualizarVisibilidadeCamposPorSistema()
        {
            // Returns when the named checkbox is not assigned yet, as happens when a handler runs
            // during InitializeComponent.
            if (chkInstalacaoDistribuida == null)
                return;

            var visibilidade = usarCamposPorSistema() ? Visibility.Visible : Visibility.Collapsed;

            foreach (var campo in camposInstalacaoDistribuida())
                campo.Visibility = visibilidade;

            // Distributed installation can only be toggled while the Linux server is configured.
            chkInstalacaoDistribuida.IsEnabled = chkConfigurarServidorLinux.IsChecked == true;
        }

        /// <summary>
        /// Unchecking leaves the host values as they are; only visibility changes.
        /// </summary>
        private void chkInstalacaoDistribuida_Alterado(object sender, RoutedEventArgs e)
        {
            // Ao marcar, os campos começam com os servidores de origem.
            if (chkInstalacaoDistribuida.IsChecked == true && !carregandoServidores)
                aplicarServidoresNosCamposPorSistema();

            atualizarVisibilidadeCamposPorSistema();
        }

        /// <summary>
        /// Null, empty and whitespace-only values become null so callers can apply ?? defaults.
        /// </summary>
        private static string obterValorTexto(object valor)
        {
            var texto = valor?.ToString()?.Trim();
            return string.IsNullOrEmpty(texto) ? null : texto;
        }

        private string SenhaCriptografia { get; set; }
        private PSObject ConfiguracoesInstalacao { get; set; }
        private ConfiguracoesAtualizador ConfiguracoesAtualizador { get; set; }
        private string itauKeyCriptografado { get; set; }
        private string itauCrtCriptografado { get; set; }

        public event Action<string> OnError;
        public event Action<ArquivoDeConfiguracao.ResultadoValidacaoConfiguracao> OnSenhaInvalida;
        public event Action OnEsperaBloqueante;
        public event Action OnLiberarEsperaBloqueante;


        private readonly HashSet<Button> botoesListandoVersoes = new HashSet<Button>();
        /// <summary>
        /// Default ports hold until carregarConfiguracaoServidores reads the configuration.
        /// </summary>
        private string portaEnterprise = PORTA_ENTERPRISE_PADRAO;
        private string portaRest = PORTA_REST_PADRAO;

        public TelaPadraoPage(string senhaCriptografia)
        {
            InitializeComponent();

            SenhaCriptografia = senhaCriptografia;
            ConfiguracoesAtualizador = new ConfiguracoesAtualizador();
        }


        private void btnExecutar_Click(object sender, RoutedEventArgs e)
        {
            // During a run, a click only reopens the log. The warning appears only if no tracked
            // button exists.
            if (worker?.IsBusy ?? false)
            {
                // Clique durante a execução: só abre o log, sem iniciar outra vez.
                if (!abrirLogExecucao())
                    Dialogo.Show("Existe uma execução em andamento", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!validarConfiguracaoPixEnterprise())
                return;

            salvarArquivosCertificadoPixEnterprise();

            // Checked again after the certificate files are written, before the script objects are
            // created.
            if (worker?.IsBusy ?? false)
            {
                Dialogo.Show("Existe uma execução em andamento", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            IExecutarScriptInstalacao executarScriptInstalacao = new ExecutarScriptInstalacao();

            // This handler writes each line to the log file. iniciarAcompanhamentoExecucao adds a
            // second handler that feeds the step list.
            executarScriptInstalacao.LogEmitido += (string log) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    GravarLog.LogToFile($"{log}");
                });
            };

            // Concluido restores the button without closing the step list. The outcome is recorded
            // in RunWorkerCompleted.
            executarScriptInstalacao.Concluido += () =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    finalizarAcompanhamentoExecucao();
                });
            };

            // Settings are saved before the worker starts, so the script receives the current
            // configuration file. The expected certificate state is read on the UI thread.
            salvarConfiguracoes();
            var certificadosEsperadosAposImplantacao = certificadosPixDevemExistir();

            worker = new AbortableBackgroundWorker();
            worker.DoWork += (s, args) =>
            {
                executarScriptInstalacao.executar(
                    ConfiguracoesAtualizador.enderecoScriptInstalacao(),
                    ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                    ConfiguracoesAtualizador.enderecoChavePublica(),
                    senha()
                );

                // The certificate check result reaches RunWorkerCompleted through args.Result.
                args.Result = verificarESincronizarStatusCertificadosPixNoServidorLinux();
            };

            worker.RunWorkerCompleted += (s, args) =>
            {
                // Cancellation and error both close the step list as failed before the button is
                // restored. Success closes it as succeeded and then applies the certificate check.
                if (args.Cancelled)
                {
                    finalizarAcompanhamentoExecucao(false);
                    GravarLog.LogToFile("Execução da instalação cancelada pelo usuário.");
                    finalizarAcompanhamentoExecucao();
                }
                else if (args.Error != null)
                {
                    GravarLog.LogToFile($"Erro executar instalação\n{ObterStackTraceCompleta.Obter(args.Error)})");
                    // The step list is closed before the message is composed, and the message
                    // reads etapasExecucao's failed steps.
                    finalizarAcompanhamentoExecucao(false);
                    Dialogo.Show(
                        obterMensagemErroImplantacao("A instalação", args.Error),
                        "Erro", MessageBoxButton.OK, MessageBoxImage.Error
                    );
                    finalizarAcompanhamentoExecucao();
                }
                else
                {
                    // On success, the certificate result is compared with the state captured
                    // before the run.
                    finalizarAcompanhamentoExecucao(true);
                    aplicarResultadoVerificacaoCertificadosPixAposImplantacao(
                        args.Result as ResultadoVerificacaoCertificadosPix,
                        certificadosEsperadosAposImplantacao
                    );
                }
            };

            // Tracking starts before RunWorkerAsync, so the button, the step list and its log
            // handler exist before the script emits anything.
            iniciarAcompanhamentoExecucao(btnExecutar, executarScriptInstalacao);
            worker.RunWorkerAsync();
        }

    }
}
