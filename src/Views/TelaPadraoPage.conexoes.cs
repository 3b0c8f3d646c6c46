/*
 * Handles the page's connection and deployment work: it checks the administrator credentials,
 * saves the configuration, reviews a deployment against installed versions and follows a running
 * deployment in a log window that can cancel it. The credential test runs off the UI thread, and a
 * version counter on the input fields throws away results that are out of date. Deployment
 * tracking turns the clicked button into a link to a single log window, and the shared fields
 * botaoEmExecucao, etapasExecucao, janelaLogExecucao and cancelarImplantacao hold that state until
 * finalizarAcompanhamentoExecucao restores the button. The Linux server connection is read from
 * the screen fields or from the saved PSObject, which decides whether the docker query, the SSH
 * key record and log collection happen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ServidorLinux;
using SelsaTro.Util;
using ArquivoDeConfiguracao = SelsaTro.CasosDeUso.ArquivoDeConfiguracao;

namespace SelsaTro.Views
{
    public partial class TelaPadraoPage
    {
        /// <summary>
        /// Shows a test result inside the destino border, styled by the situation and labelled with
        /// the border's Tag. Every situation other than Sucesso and Aviso falls to the error style.
        /// FindResource throws if a brush key is missing from the resources. For example, an Aviso
        /// result on a border whose Tag is X shows a bold orange "AVISO — X: " followed by the
        /// message.
        /// </summary>
        private void mostrarResultadoTeste(Border destino, ResultadoTesteConexao resultado)
        {
            string cor;
            string fundo;
            PackIconKind icone;
            switch (resultado.Situacao)
            {
                case SituacaoTesteConexao.Sucesso:
                    cor = "Sucesso";
                    fundo = "SucessoFundo";
                    icone = PackIconKind.CheckCircle;
                    break;
                case SituacaoTesteConexao.Aviso:
                    cor = "MuLaranja";
                    fundo = "AvisoFundo";
                    icone = PackIconKind.AlertCircle;
                    break;
                default:
                    cor = "Erro";
                    fundo = "ErroFundo";
                    icone = PackIconKind.Close;
                    break;
            }

            var mensagem = new TextBlock
            {
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 760,
                Foreground = (Brush) FindResource("Neutro800")
            };
            var rotulo = resultado.Situacao == SituacaoTesteConexao.Aviso
                ? string.Format("AVISO — {0}", destino.Tag)
                : string.Format("{0}", destino.Tag);
            mensagem.Inlines.Add(new Run(rotulo + ": ")
            {
                FontWeight = FontWeights.Bold,
                Foreground = (Brush) FindResource(cor)
            });
            mensagem.Inlines.Add(new Run(resultado.Mensagem));

            var conteudo = new DockPanel();
            var iconeTexto = new PackIcon
            {
                Kind = icone,
                Width = 18,
                Height = 18,
                Margin = new Thickness(0, 0, 8, 0),
                Foreground = (Brush) FindResource(cor)
            };
            DockPanel.SetDock(iconeTexto, Dock.Left);
            conteudo.Children.Add(iconeTexto);
            conteudo.Children.Add(mensagem);

            // The border's old child is replaced, so each call shows only the latest result.
            destino.Background = (Brush) FindResource(fundo);
            destino.Child = conteudo;
            destino.Visibility = Visibility.Visible;
        }

        private void ocultarResultadosConexaoBanco()
        {
            statusConexaoBancoWindows.Visibility = Visibility.Collapsed;
            statusConexaoBancoLinux.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The null check guards against the handler running while the page is still loading,
        /// before both status borders are assigned. Any edit to a database connection field hides
        /// the earlier test results so they can't be taken as current.
        /// </summary>
        private void campoConexaoBanco_Alterado(object sender, RoutedEventArgs e)
        {
            if (statusConexaoBancoWindows != null && statusConexaoBancoLinux != null)
                ocultarResultadosConexaoBanco();
        }

        private async void btnTestarCredenciaisAdministrador_Click(object sender,
            RoutedEventArgs e)
        {
            await testarCredenciaisAdministradorAsync();
        }

        /// <summary>
        /// Bumping the version lets a test that is still running notice the change. Clearing the
        /// stored result forces the credentials to be tested again before they are used.
        /// </summary>
        private void credenciaisAdministrador_Alteradas(object sender, RoutedEventArgs e)
        {
            versaoCredenciaisAdministrador++;
            resultadoCredenciaisAdministrador = null;
            if (statusCredenciaisAdministrador != null)
                statusCredenciaisAdministrador.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns true only when the test finishes without Falha and the fields did not change
        /// while it ran. Aviso counts as a pass. A successful call stores the result and the
        /// folders that were tested.
        /// </summary>
        private async Task<bool> testarCredenciaisAdministradorAsync(
            IReadOnlyList<(string fisico, bool fortalecerConta)> pastas = null)
        {
            // A second call while a test is running returns false at once instead of starting a
            // parallel test.
            if (testeCredenciaisAdministradorEmAndamento)
                return false;

            resultadoCredenciaisAdministrador = null;
            var usuario = txtUsuarioSistema.Text.Trim();
            var senha = txtSenhaSistema.Password.Trim();
            // An empty user name fails at once without running the test, and focus moves to the
            // field.
            if (usuario.Length == 0)
            {
                mostrarResultadoTeste(statusCredenciaisAdministrador,
                    new ResultadoTesteConexao(SituacaoTesteConexao.Falha,
                        "Informe o usuário administrador do sistema."));
                txtUsuarioSistema.BringIntoView();
                txtUsuarioSistema.Focus();
                return false;
            }

            // When the caller passes no folders, they are derived from the configuration currently
            // on screen.
            pastas = pastas ?? ArquivoDeConfiguracao.ConfiguracaoVendasIis.ObterPastas(
                obterConfiguracoesDaTela());
            // The SecureString is disposed only when the using block ends, which is after the
            // awaited background test has finished with it.
            using (var senhaSegura = new System.Security.SecureString())
            {
                foreach (var caractere in senha)
                    senhaSegura.AppendChar(caractere);
                senhaSegura.MakeReadOnly();
                // Clears the local plain-text copy. From here on the test receives the password
                // only through senhaSegura.
                senha = null;

                // The version is captured before the await. For example, if it is 3 here and the
                // user types while the test runs, the counter becomes 4 and the result is
                // discarded with a warning.
                var versaoTestada = versaoCredenciaisAdministrador;
                statusCredenciaisAdministrador.Visibility = Visibility.Collapsed;
                testeCredenciaisAdministradorEmAndamento = true;
                btnTestarCredenciaisAdministrador.IsEnabled = false;
                ButtonProgressAssist.SetIsIndeterminate(btnTestarCredenciaisAdministrador, true);
                ButtonProgressAssist.SetIsIndicatorVisible(btnTestarCredenciaisAdministrador, true);
                try
                {
                    // Task.Run keeps the UI thread free. After the await, execution is back on the
                    // UI thread, so the controls can be updated directly.
                    var resultado = await Task.Run(
                        () => TestarCredenciaisAdministrador.Testar(usuario, senhaSegura, pastas));
                    if (versaoTestada != versaoCredenciaisAdministrador)
                    {
                        mostrarResultadoTeste(statusCredenciaisAdministrador,
                            new ResultadoTesteConexao(SituacaoTesteConexao.Aviso,
                                "Os dados mudaram durante o teste. Teste as credenciais atuais."));
                        return false;
                    }
                    mostrarResultadoTeste(statusCredenciaisAdministrador, resultado);
                    // On Falha the stored result stays null, so any earlier pass can't be mistaken
                    // for a pass of the current fields.
                    if (resultado.Situacao == SituacaoTesteConexao.Falha)
                        return false;
                    resultadoCredenciaisAdministrador = resultado;
                    pastasTestadas = pastas;
                    return true;
                }
                finally
                {
                    ButtonProgressAssist.SetIsIndicatorVisible(btnTestarCredenciaisAdministrador, false);
                    btnTestarCredenciaisAdministrador.IsEnabled = true;
                    testeCredenciaisAdministradorEmAndamento = false;
                }
            }
        }

        /// <summary>
        /// Grava a configuração em arquivo sem iniciar implantação.
        /// </summary>
        private void salvarPelaTela(Button botao)
        {
            // The validations run before any UI change, so a validation failure leaves the button
            // enabled.
            if (!validarConfiguracaoPixEnterprise() || !validarHostMicrokafkaEnterprise())
                return;
            botao.IsEnabled = false;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            // Running an empty delegate at Render priority lets WPF draw the disabled button and
            // the wait cursor before the synchronous save blocks the UI thread.
            Dispatcher.Invoke(delegate { }, System.Windows.Threading.DispatcherPriority.Render);
            try
            {
                salvarArquivosCertificadoPixEnterprise();
                salvarConfiguracoes(null);
                if (existemArquivosTemporariosCertificadosPix())
                    atualizarExibicaoCertificadosPixPendentes();
                // The time is shown as HH:mm, for example "Configurações salvas às 14:05".
                snackbarMensagens.MessageQueue.Enqueue($"Configurações salvas às {DateTime.Now:HH:mm}");
            }
            catch (Exception excecao)
            {
                GravarLog.LogToFile("Falha ao salvar as configurações" + "\n" +
                                    ObterStackTraceCompleta.Obter(excecao));
                Dialogo.Show(Window.GetWindow(this), "Não foi possível salvar as configurações. Um log sobre o erro foi gerado." + "\n\n" + excecao.Message,
                    "Salvar configurações", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                botao.IsEnabled = true;
            }
        }

        /// <summary>
        /// Opens the deployment review dialog and returns the chosen review, or null if the dialog
        /// is closed without confirmation. The references passed to the review are the latest
        /// Windows release plus the versions recorded for the Linux systems.
        /// </summary>
        private RevisaoImplantacao confirmarImplantacao(PSObject configuracoes,
            bool somenteLinux)
        {
            var implantacoes = ArquivoDeConfiguracao.HistoricoInstalacoes.Ler(configuracoes,
                new List<string>(), true);
            var referencias = new Dictionary<string, string>(
                System.StringComparer.OrdinalIgnoreCase);
            // Index 0 is taken as the Windows release reference. With an empty history, no
            // releaseWeb key is added.
            if (implantacoes.Windows.Count > 0)
                referencias["releaseWeb"] = implantacoes.Windows[0].Referencia;
            var acessarLinux = ArquivoDeConfiguracao.HistoricoInstalacoes.ObterValor(
                configuracoes, "acessos.servidorLinux.configurar") == bool.TrueString;
            var conexao = acessarLinux ? obterConexaoServidorLinuxDaTela() : null;
            // Linux history counts only when the screen connection matches the saved one. The
            // connection types must match, ignoring case, and for SSH the hosts must also match.
            // For example, SSH to the same host on screen and in the saved file gives true, while
            // WSL on screen and SSH saved gives false.
            var mesmoServidor = conexao != null &&
                string.Equals(conexao.TipoConexao,
                    ArquivoDeConfiguracao.HistoricoInstalacoes.ObterValor(
                        ConfiguracoesInstalacao, "acessos.servidorLinux.tipoConexao"),
                    StringComparison.OrdinalIgnoreCase) &&
                (conexao.TipoConexao == "WSL" ||
                    string.Equals(conexao.Host,
                        ArquivoDeConfiguracao.HistoricoInstalacoes.ObterValor(
                            ConfiguracoesInstalacao, "acessos.servidorLinux.host"),
                        StringComparison.OrdinalIgnoreCase));
            // Systems with a blank key or version are skipped. When the same key appears more than
            // once, the first version found is kept.
            if (mesmoServidor) foreach (var sistema in implantacoes.Linux.SelectMany(
                implantacao => implantacao.Sistemas))
                if (!string.IsNullOrWhiteSpace(sistema.Chave) &&
                    !string.IsNullOrWhiteSpace(sistema.Versao) &&
                    !referencias.ContainsKey(sistema.Chave))
                    referencias.Add(sistema.Chave, sistema.Versao);
            var diretorioScripts = ConfiguracoesAtualizador.diretorioScriptsImplantacao();
            // The delegate runs inside the review window with that window's cancellation token.
            var confirmacao = new RevisaoImplantacaoWindow(somenteLinux, async cancelamento =>
            {
                IDictionary<string, string> imagens = null;
                // Docker images are queried only over WSL or over SSH with a known host key
                // fingerprint.
                if (conexao != null &&
                    (conexao.TipoConexao == "WSL" ||
                     !string.IsNullOrWhiteSpace(conexao.FingerprintHostSsh)))
                {
                    var consultaDocker = obterImagensImplantadasAsync(conexao);
                    // The docker query gets at most 4 seconds. If it is slower, imagens stays null
                    // and the review goes on without container images.
                    if (await Task.WhenAny(consultaDocker,
                            Task.Delay(TimeSpan.FromSeconds(4), cancelamento)) == consultaDocker)
                        imagens = await consultaDocker;
                }
                // A cancelled Task.Delay ends WhenAny without throwing, so this check is what
                // actually stops the review after a cancellation.
                cancelamento.ThrowIfCancellationRequested();
                return await RevisaoImplantacao.ConsultarAsync(configuracoes, somenteLinux,
                    imagens, referencias, diretorioScripts, cancelamento);
            }) { Owner = Window.GetWindow(this) };
            return confirmacao.ShowDialog() == true ? confirmacao.Revisao : null;
        }

        /// <summary>
        /// Maps each container name to its image. Any failure yields null instead of throwing, and
        /// so does ToDictionary meeting a duplicate container name. The session is disposed in
        /// every case.
        /// </summary>
        private static async Task<IDictionary<string, string>> obterImagensImplantadasAsync(
            DadosConexaoServidorLinux conexao)
        {
            using (var sessao = new SessaoServidorLinux(conexao))
            {
                try
                {
                    var containers = await new DockerServidorLinux(sessao)
                        .ObterListaContainersAsync();
                    return containers.ToDictionary(container => container.Nome,
                        container => container.Imagem);
                }
                catch (Exception) { return null; }
            }
        }

        /// <summary>
        /// Log completo da última implantação executada nesta sessão da tela, se existir.
        /// </summary>
        internal string ObterLogDaImplantacaoNaSessao()
        {
            return etapasExecucao?.LogCompleto;
        }

        /// <summary>
        /// Transforma o botão clicado em um link que abre o log da execução atual.
        /// </summary>
        private void iniciarAcompanhamentoExecucao(Button botao,
            IExecutarScriptInstalacao execucao, AbortableBackgroundWorker trabalho)
        {
            // Closes the log window of any earlier run, because the new window must show the new
            // step list.
            janelaLogExecucao?.Close();
            janelaLogExecucao = null;
            var etapas = new EtapasExecucao();
            etapasExecucao = etapas;
            // The configuration object is captured now, so a later log collection uses the
            // configuration that was current when this run started.
            var configuracoes = ConfiguracoesInstalacao;
            coletarLogsDaExecucao = dono => ColetarLogsWindow.Abrir(dono,
                () => new ColetarLogs(configuracoes, obterConexaoServidorLinuxSalva(configuracoes),
                    SenhaCriptografia),
                SenhaCriptografia, () => etapas.LogCompleto);
            // Dispatcher.Invoke runs the step processing and the cancel shutdown on the page's UI
            // thread, whichever thread raises the events.
            execucao.LogEmitido += log => Dispatcher.Invoke(() => etapas.Processar(log));
            execucao.Concluido += () => Dispatcher.Invoke(desabilitarCancelamentoImplantacao);
            // The podeCancelar check reads cancelarImplantacao. Once
            // desabilitarCancelamentoImplantacao sets it to null, a pending confirmation no longer
            // aborts anything.
            cancelarImplantacao = janela => confirmarCancelamento(janela, trabalho,
                "implantação", () => cancelarImplantacao != null,
                desabilitarCancelamentoImplantacao);
            botaoEmExecucao = botao;
            // The original content is kept so finalizarAcompanhamentoExecucao can put it back.
            conteudoOriginalBotao = botao.Content;
            var conteudoExecucao = new StackPanel { Orientation = Orientation.Horizontal };
            conteudoExecucao.Children.Add(new ProgressBar
            {
                Style = (Style) FindResource("MaterialDesignCircularProgressBar"),
                IsIndeterminate = true,
                Width = 16,
                Height = 16,
                Margin = new Thickness(0, 0, 8, 0),
                Foreground = botao.Foreground
            });
            conteudoExecucao.Children.Add(new TextBlock
            {
                Text = "Executando… ver log",
                VerticalAlignment = VerticalAlignment.Center
            });
            botao.Content = conteudoExecucao;
            botao.ToolTip = "A execução está em andamento. Clique para abrir o log.";
            // The button stays enabled during the run so that clicking it opens the log instead of
            // starting another run.
            botao.IsEnabled = true;
            abrirLogExecucao();
        }

        /// <summary>
        /// Returns false when no run is being tracked. Otherwise it restores and activates the
        /// existing log window, or creates one bound to the current steps and cancel action.
        /// </summary>
        private bool abrirLogExecucao()
        {
            if (botaoEmExecucao == null)
                return false;
            if (janelaLogExecucao != null)
            {
                if (janelaLogExecucao.WindowState == WindowState.Minimized)
                    janelaLogExecucao.WindowState = WindowState.Normal;
                janelaLogExecucao.Activate();
                return true;
            }

            janelaLogExecucao = new LogExecucaoWindow(etapasExecucao, coletarLogsDaExecucao);
            janelaLogExecucao.DefinirCancelamento(cancelarImplantacao);
            // Clearing the field when the window closes makes the next call create a new window
            // instead of activating a closed one.
            janelaLogExecucao.Closed += (s, e) => janelaLogExecucao = null;
            janelaLogExecucao.Show();
            return true;
        }

        /// <summary>
        /// Clears the cancel action both on the page and in any open log window, so cancelling is
        /// no longer offered.
        /// </summary>
        private void desabilitarCancelamentoImplantacao()
        {
            cancelarImplantacao = null;
            janelaLogExecucao?.DefinirCancelamento(null);
        }

        /// <summary>
        /// Asks for confirmation and aborts the worker only if it is still busy and cancelling is
        /// still allowed.
        /// </summary>
        private static void confirmarCancelamento(Window janela, AbortableBackgroundWorker trabalho,
            string operacao, Func<bool> podeCancelar, Action desabilitarCancelamento)
        {
            if (!trabalho.IsBusy || !podeCancelar())
                return;
            if (Dialogo.Show(janela,
                    "As alterações já aplicadas permanecem. Deseja interromper a execução?",
                    "Cancelar " + operacao, MessageBoxButton.YesNo,
                    MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;
            // The checks are repeated after the dialog because the run may have finished or become
            // non-cancellable while the user was deciding.
            if (!trabalho.IsBusy || !podeCancelar())
                return;
            // Cancelling is disabled before Abort so that a second request can't reach Abort
            // again.
            desabilitarCancelamento();
            trabalho.Abort();
        }

        /// <summary>
        /// Builds a log window for a Hard Reset whose cancel option goes away in three ways: when
        /// the script reports that it is done, when the worker completes, or when a cancel is
        /// confirmed.
        /// </summary>
        private LogWindow prepararLogHardReset(IExecutarScriptInstalacao execucao,
            AbortableBackgroundWorker trabalho)
        {
            var janela = new LogWindow(null);
            janela.DefinirCancelamento(dono => confirmarCancelamento(dono, trabalho, "Hard Reset",
                () => janela.PodeCancelar, () => janela.DefinirCancelamento(null)));
            execucao.LogEmitido += janela.logEmitido;
            execucao.Concluido += () => Dispatcher.Invoke(() => janela.DefinirCancelamento(null));
            trabalho.RunWorkerCompleted += (s, e) => janela.DefinirCancelamento(null);
            return janela;
        }

        /// <summary>
        /// Picks the error text from the failing steps. With no failing steps it falls back to the
        /// generic execution message. With failing steps but no step whose Id is "Recuperacao", it
        /// says the other steps still ran. With such a step, it says the run was interrupted and
        /// that IIS and the stopped services were started again.
        /// </summary>
        private string obterMensagemErroImplantacao(string operacao, Exception excecao)
        {
            var etapasComErro = etapasExecucao?.EtapasComErro
                ?? new List<string>();
            if (etapasComErro.Count == 0)
                return obterMensagemErroExecucao(operacao, excecao);
            if (!etapasExecucao.Etapas.Any(etapa => etapa.Id == "Recuperacao"))
                return operacao + " terminou com erro em " + string.Join(", ", etapasComErro) +
                    ".\n\nAs demais etapas foram executadas. Veja o log de cada etapa na janela de log.";
            return operacao + " foi interrompida em " +
                string.Join(", ", etapasComErro) + ".\n\n" +
                "O IIS e os serviços que tinham sido parados foram iniciados de novo. " +
                "Veja o log de cada etapa na janela de log.";
        }

        /// <summary>
        /// Cancelling is disabled and the steps are finalized even when no button is being tracked.
        /// Only the button restore depends on botaoEmExecucao.
        /// </summary>
        private void finalizarAcompanhamentoExecucao(bool sucesso, bool cancelada = false)
        {
            desabilitarCancelamentoImplantacao();
            etapasExecucao?.Finalizar(sucesso, cancelada);
            if (botaoEmExecucao == null)
                return;

            botaoEmExecucao.Content = conteudoOriginalBotao;
            botaoEmExecucao.ToolTip = null;
            botaoEmExecucao.IsEnabled = true;
            botaoEmExecucao = null;
        }

        /// <summary>
        /// Returns null when the Linux server is not checked for configuration, and the connection
        /// from the screen fields otherwise.
        /// </summary>
        internal DadosConexaoServidorLinux ObterConexaoParaColetaDeLogs()
        {
            if (chkConfigurarServidorLinux.IsChecked != true)
                return null;
            return obterConexaoServidorLinuxDaTela();
        }

        /// <summary>
        /// Chooses between the saved connection and the on-screen one. Either can be null, in which
        /// case the collector gets no Linux connection.
        /// </summary>
        internal ColetarLogs CriarColetaDeLogs(bool usarConfiguracaoSalva)
        {
            return new ColetarLogs(ConfiguracoesInstalacao,
                usarConfiguracaoSalva
                    ? obterConexaoServidorLinuxSalva(ConfiguracoesInstalacao)
                    : ObterConexaoParaColetaDeLogs(),
                SenhaCriptografia);
        }

        /// <summary>
        /// Preenche os campos da seção Servidor Linux com os dados salvos.
        /// A senha é descriptografada para exibição.
        /// </summary>
        private void carregarDadosServidorLinux()
        {
            // Every step uses null-conditional access, so a missing acessos or servidorLinux
            // section leaves the fields empty and the checkboxes unchecked.
            var acessos = ConfiguracoesInstalacao.Properties["acessos"]?.Value
                as PSObject;
            var servidorLinux = acessos?.Properties["servidorLinux"]?.Value as PSObject;
            string senhaCriptografada = servidorLinux?.Properties["senha"]?.Value as string;
            txtHostServidorLinux.Text = servidorLinux?.Properties["host"]?.Value as string;
            txtUsuarioServidorLinux.Text = servidorLinux?.Properties["usuario"]?.Value as string;
            txtSenhaServidorLinux.Password = senhaCriptografada == null ? string.Empty : CriptografiaSenha.Descriptografar(senhaCriptografada);
            chkConfigurarServidorLinux.IsChecked = servidorLinux?.Properties["configurar"]?.Value as bool? ?? false;
            // Only the exact string "WSL" selects the WSL connection. Any other value, or none at
            // all, means SSH.
            chkUsarConexaoWSL.IsChecked = (servidorLinux?.Properties["tipoConexao"]?.Value as string) == "WSL";
            lblAjudaHostServidorLinux.Visibility = chkUsarConexaoWSL.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            var limpezaDocker = servidorLinux?.Properties["limpezaImagensDocker"]?.Value as PSObject;
            // Docker image cleanup shows as checked only when the Linux server itself is checked
            // and the saved flag is true.
            chkConfigurarLimpezaImagensDocker.IsChecked = chkConfigurarServidorLinux.IsChecked == true &&
                limpezaDocker?.Properties["configurar"]?.Value as bool? == true;
        }

        /// <summary>
        /// Monta os dados da conexão com o servidor Linux a partir de um PSObject de
        /// configurações já salvo, ou null se a configuração não estiver marcada para uso.
        /// </summary>
        private static DadosConexaoServidorLinux obterConexaoServidorLinuxSalva(PSObject configuracoes)
        {
            var servidorLinux = (configuracoes?.Properties["acessos"]?.Value as PSObject)
                ?.Properties["servidorLinux"]?.Value as PSObject;
            // The flag must be a boxed bool equal to true. A missing value, false, or a value of
            // another type returns null.
            if (servidorLinux?.Properties["configurar"]?.Value as bool? != true)
                return null;
            string senhaCriptografada = servidorLinux.Properties["senha"]?.Value as string;
            return new DadosConexaoServidorLinux
            {
                TipoConexao = servidorLinux.Properties["tipoConexao"]?.Value as string,
                Host = servidorLinux.Properties["host"]?.Value as string,
                Usuario = servidorLinux.Properties["usuario"]?.Value as string,
                Senha = senhaCriptografada == null ? null : CriptografiaSenha.Descriptografar(senhaCriptografada),
                FingerprintHostSsh = servidorLinux.Properties["fingerprintHostSsh"]?.Value as string
            };
        }

        /// <summary>
        /// Keeps one manager window at a time. An open window is restored and activated. One that
        /// has been closed is no longer IsLoaded, so a new one is created.
        /// </summary>
        public void AbrirGerenciadorServidorLinux(Window dono)
        {
            if (gerenciadorServidorLinux != null && gerenciadorServidorLinux.IsLoaded)
            {
                if (gerenciadorServidorLinux.WindowState == WindowState.Minimized)
                    SystemCommands.RestoreWindow(gerenciadorServidorLinux);
                gerenciadorServidorLinux.Activate();
                return;
            }
            // The connection counts as filled for WSL, or for SSH when host, user and password are
            // all non-empty. Host and user are trimmed, but the password is not.
            var conexaoPreenchida = chkUsarConexaoWSL.IsChecked == true ||
                (txtHostServidorLinux.Text.Trim() != "" && txtUsuarioServidorLinux.Text.Trim() != "" &&
                 txtSenhaServidorLinux.Password != "");
            if (chkConfigurarServidorLinux.IsChecked != true || !conexaoPreenchida)
            {
                Dialogo.Show(dono,
                    "Configure o acesso ao servidor Linux (host, usuário e senha, ou WSL) na aba Servidores para gerenciá-lo.",
                    "Gerenciador Linux", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // registrarChaveSshConfirmada is passed in so the window can report a host key the
            // user confirmed.
            gerenciadorServidorLinux = new ServidorLinuxWindow(obterConexaoServidorLinuxDaTela(),
                registrarChaveSshConfirmada);
            gerenciadorServidorLinux.PosicionarParaAbrir(dono);
            gerenciadorServidorLinux.Show();
        }

        /// <summary>
        /// Grava a impressão digital da chave SSH confirmada quando o host salvo é o mesmo
        /// informado na tela.
        /// </summary>
        private void registrarChaveSshConfirmada(string fingerprint)
        {
            // The fingerprint is recorded only when a servidorLinux section exists and its saved
            // host equals the host on screen, ignoring case and surrounding spaces.
            var servidorLinux = (ConfiguracoesInstalacao?.Properties["acessos"]?.Value as PSObject)
                ?.Properties["servidorLinux"]?.Value as PSObject;
            var host = servidorLinux?.Properties["host"]?.Value as string;
            if (servidorLinux == null || !string.Equals(
                    host, txtHostServidorLinux.Text.Trim(), StringComparison.OrdinalIgnoreCase))
                return;
            // The note property is added the first time and overwritten after that.
            if (servidorLinux.Properties["fingerprintHostSsh"] == null)
                servidorLinux.Properties.Add(new PSNoteProperty(
                    "fingerprintHostSsh", fingerprint));
            else
                servidorLinux.Properties["fingerprintHostSsh"].Value = fingerprint;
            // Persisting is attempted through salvarStatusCertificadosPixNoArquivoConfiguracao. A
            // failure is only logged, so the key stays confirmed in memory and no error reaches
            // the user.
            try { salvarStatusCertificadosPixNoArquivoConfiguracao(); }
            catch (Exception erro)
            {
                GravarLog.LogToFile("Falha ao gravar a chave SSH confirmada" + "\n" +
                                    ObterStackTraceCompleta.Obter(erro));
            }
        }

        /// <summary>
        /// These static Get and Set pairs let XAML use RequerServidorLinuxProperty and
        /// ServidorLinuxAtivoProperty as attached properties. The casts to bool assume the stored
        /// value is a bool.
        /// </summary>
        public static bool GetRequerServidorLinux(DependencyObject elemento)
        {
            return (bool) elemento.GetValue(RequerServidorLinuxProperty);
        }

        public static void SetRequerServidorLinux(DependencyObject elemento, bool valor)
        {
            elemento.SetValue(RequerServidorLinuxProperty, valor);
        }

        public static bool GetServidorLinuxAtivo(DependencyObject elemento)
        {
            return (bool) elemento.GetValue(ServidorLinuxAtivoProperty);
        }

        public static void SetServidorLinuxAtivo(DependencyObject elemento, bool valor)
        {
            elemento.SetValue(ServidorLinuxAtivoProperty, valor);
        }

        /// <summary>
        /// Comando "Ir para Servidores Linux": guarda a aba atual, abre a aba Servidores e dá
        /// foco ao "Configurar servidor Linux".
        /// </summary>
        private void IrParaServidoresLinux_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The current tab is stored before the switch so VoltarParaSistemaLinux_Click can
            // return to it. Refreshing the shortcut here shows the back button if the Linux server
            // is already checked.
            abaAguardandoServidorLinux = abasConfiguracao.SelectedItem as TabItem;
            atualizarAtalhoParaSistemaLinux();
            abasConfiguracao.SelectedItem = tabServidores;
            // Dá tempo de o layout calcular o novo tamanho da tela antes de rolar até o campo e dar foco.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, (Action)delegate
            {
                chkConfigurarServidorLinux.BringIntoView();
                chkConfigurarServidorLinux.Focus();
            });
        }

        private void VoltarParaSistemaLinux_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the stored tab and clears it. The refresh that follows then hides the
            // back button.
            abasConfiguracao.SelectedItem = abaAguardandoServidorLinux;
            abaAguardandoServidorLinux = null;
            atualizarAtalhoParaSistemaLinux();
        }

        /// <summary>
        /// Mostra o botão de voltar só quando existe uma aba guardada pelo atalho e o servidor
        /// Linux está marcado para configuração.
        /// </summary>
        private void atualizarAtalhoParaSistemaLinux()
        {
            btnVoltarParaSistemaLinux.Visibility =
                abaAguardandoServidorLinux != null && chkConfigurarServidorLinux.IsChecked == true
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        }

        /// <summary>
        /// Builds a new array on each call, holding the same eleven connection panels in a fixed
        /// order.
        /// </summary>
        private FrameworkElement[] camposInstalacaoDistribuida()
        {
            return new FrameworkElement[] {
                gbConexaoEnterpriseIIS,
                pnlConexaoCentralDeCadastros,
                pnlConexaoIntercompany,
                pnlConexaoPesquisaProduto,
                pnlConexaoColetaPreco,
                pnlConexaoCentralDeRelatorios,
                pnlConexaoLiberacaoDePendencias,
                pnlConexaoGestaoDocumentosFiscais,
                pnlConexaoWhatsappBot,
                pnlConexaoMicrokafkaFreteRapido ,
                pnlBackendsApiGateway
            };
        }

		/// <summary>
		/// Builds a new array on each call, holding the same twelve host text boxes in a fixed
		/// order.
		/// </summary>
		private TextBox[] camposHostServidorLinux()
		{
                return new TextBox[] { txtEnderecoIpServidorApiEnterprise,
                                       txtHostEnterpriseCentralDeCadastros,
                                       txtHostEnterpriseInterCompany,
                                       txtHostApiEnterpriseWhatsappBot,
                                       txtHostMicrokafkaWhatsappBot,
                                       txtHostMicrokafkaMonitorFreteRapido,
                                       txtHostApiEnterpriseApiGateway,
                                       txtHostApiGatewayPesquisaProduto,
                                       txtHostApiGatewayColetaDePreco,
                                       txtHostEnterpriseCentralDeRelatorios,
                                       txtHostEnterpriseLiberacaoDePendencias,
                                       txtHostApiGatewayGestaoDocumentosFiscais
                };
		}

        /// <summary>
        /// Same pattern as camposHostServidorLinux, but for the two Windows host text boxes.
        /// </summary>
        private TextBox[] camposHostServidorWindows()
		{
                return new TextBox[] { txtHostRestApiGateway, txtHostRestLegadoCentralDeRelatorios};
		}

		/// <summary>
		/// Both host getters trim the text, so surrounding spaces never reach comparisons or
		/// connections.
		/// </summary>
		private string hostServidorLinux()
		{
			return txtHostServidorLinux.Text.Trim();
		}

		private string hostServidorWindows()
		{
			return txtEnderecoIpServidorAplicacao.Text.Trim();
		}
    }
}
