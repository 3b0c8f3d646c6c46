/*
 * Main window of the updater. On load it sets the title, records its own version, and checks three
 * component versions in the background; when the check completes it calls init. init picks a
 * password-creation page, a password page, the default page or an error page, depending on which
 * configuration files exist and whether encryption is forced. Pages report back through events,
 * and the window reacts by swapping the content frame, toggling a blocking wait overlay and the
 * menu, or re-entering the password flow. The menu bar hides option labels, widest first, when the
 * window is too narrow for all of them.
 */
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using SelsaTro.CasosDeUso.VersoesSoftwares;
using SelsaTro.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace SelsaTro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shown in every notice about an outdated component or a failed version check.
        /// </summary>
        const string LINK_INSTALADOR_PRODUCAO =
            "http://download.atualizador.example/Instalador/Instalador.zip";

        /// <summary>
        /// Source of every file path and flag used in this window; created once in the constructor.
        /// </summary>
        private ConfiguracoesAtualizador ConfiguracoesAtualizador { get; set; }
        /// <summary>
        /// Senha informada para descriptografar o arquivo de configuração. Usada também para abrir o
        /// histórico de instalações.
        /// </summary>
        private string SenhaArquivoConfiguracao { get; set; }
        // Largura da barra de menus com os rótulos das opções (medida na primeira acomodação)
        private double larguraBarraMenuComRotulos;
        // Largura dos rótulos (largura total do botão menos a do ícone) de cada opção do menu
        private Dictionary<Button, double> larguraRotulosMenu;
        // Reserva para o título da janela e folgas na acomodação da barra de menus
        private const double LarguraCabecalhoComTitulo = 680;


        public MainWindow()
        {
            InitializeComponent();
            ConfiguracoesAtualizador = new ConfiguracoesAtualizador();
            // The PowerShell configuration session is warmed only when its script exists, so a
            // missing script does not make construction fail.
            if (System.IO.File.Exists(ConfiguracoesAtualizador.enderecoScriptConfiguracoes()))
            {
                SessaoPowerShellConfiguracoes.Aquecer(ConfiguracoesAtualizador.enderecoScriptConfiguracoes());
            }
            // Encerra o aplicativo ao fechar a janela
            Closing += (_o, _e) => System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Builds the default page for a password and wires its events back to this window. The
        /// password is null when no password was asked for. Each handler that changes controls runs
        /// through Dispatcher.Invoke, which lets the page raise these events from any thread.
        /// </summary>
        SelsaTro.Views.TelaPadraoPage obterTelaPadrao(string senha)
        {
            var telaPadrao = new TelaPadraoPage(senha);
            telaPadrao.OnError += (mensagemErro) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    content.Content = new ErroPage(mensagemErro);
                });
            };
            // On a rejected password the content becomes a password page. Its first argument flags
            // whether the result type was SenhaInvalida, and a newly typed password replaces the
            // stored one and re-enters the same flow.
            telaPadrao.OnSenhaInvalida += (resultadoValidacaoConfiguracao) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    var senhaPage = new SenhaPage(
                        resultadoValidacaoConfiguracao.Tipo == ArquivoDeConfiguracao.TipoResultadoValidacaoConfiguracao.SenhaInvalida,
                        resultadoValidacaoConfiguracao.Mensagem
                    );
                    senhaPage.SenhaInformada += (senhaInformada) =>
                    {
                        this.SenhaArquivoConfiguracao = senhaInformada;
                        receberSenhaERedirecionar(senhaInformada);
                    };
                    content.Content = senhaPage;
                });
            };
            telaPadrao.OnEsperaBloqueante += () => { this.Dispatcher.Invoke(esperaBloqueante); };
            telaPadrao.OnLiberarEsperaBloqueante += () => { this.Dispatcher.Invoke(liberarEsperaBloqueante); };
            // The menu bar stays hidden from Window_Loaded until a default page finishes
            // initializing.
            telaPadrao.Initialized += (_sender, _e) => { barraMenu.Visibility = Visibility.Visible; };
            return telaPadrao;
        }

        /// <summary>
        /// The wait page is preloaded but collapsed, and the menu is hidden, before
        /// verificarVersoes starts, because its completion handler calls init, which fills the
        /// content frame.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            content.Visibility = Visibility.Visible;
            aguardeFrame.Content = new AguardePage();
            aguardeFrame.Visibility = Visibility.Collapsed;
            barraMenu.Visibility = Visibility.Hidden;
            // Título com a versão do atualizador e a dos scripts de implantação
            this.Title = $"Atualizador de versão Galraro {ObterVersaoAssembly.ObterSomentePrincipalESecundaria()} - " +
                $"Scripts {ObterVersaoScriptsImplantacao.Obter()}";
            AtualizarVersaoAtualizadorNoRegistro.Atualizar();
            verificarVersoes();
        }

        public bool existeArquivoConfiguracaoLimpo()
        {
            return System.IO.File.Exists(ConfiguracoesAtualizador.enderecoArquivoConfiguracao());
        }

        public bool existeArquivoConfiguracaoCriptografado()
        {
            return System.IO.File.Exists(ConfiguracoesAtualizador.enderecoArquivoConfiguracaoCriptografado());
        }

        /// <summary>
        /// Shows the wait overlay in place of the content and the menu while a page runs a blocking
        /// operation; liberarEsperaBloqueante reverses the same three visibility changes.
        /// </summary>
        private void esperaBloqueante()
        {
            content.Visibility = Visibility.Hidden;
            aguardeFrame.Visibility = Visibility.Visible;
            barraMenu.Visibility = Visibility.Hidden;
        }

        private void liberarEsperaBloqueante()
        {
            content.Visibility = Visibility.Visible;
            aguardeFrame.Visibility = Visibility.Hidden;
            barraMenu.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Routes by which files exist, and a plain file takes precedence over an encrypted one.
        /// Worked cases: plain file with forced encryption leads to a password-and-confirmation
        /// page, whose password encrypts the file; plain file without forcing leads to the default
        /// page with a null password; encrypted file only leads to a password page; neither file
        /// leads to an error page. It is called again after failures, so it must stay safe to
        /// repeat on the UI thread.
        /// </summary>
        public void init()
        {
            var existeArquivoConfiguracaoLimpo = this.existeArquivoConfiguracaoLimpo();
            var existeArquivoConfiguracaoCriptografado =
                this.existeArquivoConfiguracaoCriptografado();
            var forcarUsoDeArquivosCriptografados = ConfiguracoesAtualizador.forcarUsoDeArquivosCriptografados();
            // Logs every input of the decision below, so the chosen route can be read back from
            // the log.
            GravarLog.LogToFile(
                $"Inicializando atualizador. arquivoConfiguracao=\"{ConfiguracoesAtualizador.enderecoArquivoConfiguracao()}\"; " +
                $"arquivoLimpoExiste={existeArquivoConfiguracaoLimpo}; " +
                $"arquivoCriptografadoExiste={existeArquivoConfiguracaoCriptografado}; " +
                $"forcarUsoDeArquivosCriptografados={forcarUsoDeArquivosCriptografados}"
            );
            if (existeArquivoConfiguracaoLimpo)
            {
                if (forcarUsoDeArquivosCriptografados)
                {
                    GravarLog.LogToFile("Arquivo limpo encontrado e a criptografia obrigatória está habilitada. Solicitando criação de senha.");
                    var senhaEConfirmacaoPage = new SenhaEConfirmacaoPage();
                    senhaEConfirmacaoPage.SenhaInformada += (senha) =>
                    {
                        this.SenhaArquivoConfiguracao = senha;
                        criptografarArquivoConfiguracaoERedirecionar(senha);
                    };
                    this.content.Content = senhaEConfirmacaoPage;
                }
                else
                {
                    GravarLog.LogToFile("Arquivo limpo encontrado. Abrindo tela padrão sem solicitar senha.");
                    // Null is passed as the password because none was asked for in this branch.
                    this.content.Content = obterTelaPadrao(null);
                }
            }
            else if (existeArquivoConfiguracaoCriptografado)
            {
                GravarLog.LogToFile("Arquivo limpo não encontrado e arquivo criptografado encontrado. Solicitando senha.");
                // Opens without the invalid-password flag or a message, unlike the retry page
                // built in obterTelaPadrao.
                var senhaPage = new SenhaPage(false, null);
                senhaPage.SenhaInformada += (senha) =>
                {
                    this.SenhaArquivoConfiguracao = senha;
                    this.receberSenhaERedirecionar(senha);
                };
                this.content.Content = senhaPage;
            }
            else
            {
                GravarLog.LogToFile("Nenhum arquivo de configuração encontrado.");
                this.content.Content = new ErroPage(
                    $"Arquivo de configuração {ConfiguracoesAtualizador.enderecoArquivoConfiguracao()} não encontrado. Execute o instalador para criá-lo"
                );
            }
        }

        /// <summary>
        /// Criptografa o arquivo de configuração limpo com o script encryptUtils, a senha informada
        /// e a chave pública, e em seguida abre a tela padrão.
        /// </summary>
        public void criptografarArquivoConfiguracaoERedirecionar(string senha)
        {
            // The wait page covers the content while the worker runs.
            content.Content = new AguardePage();

            BackgroundWorker worker = new BackgroundWorker();

            // Runs on a pool thread and uses only the captured password and the paths from
            // ConfiguracoesAtualizador. Once encryption returns, it switches to the default page
            // through Dispatcher.Invoke.
            worker.DoWork += (s, args) =>
            {
                var criptografarArquivoConfiguracao = new ArquivoDeConfiguracao.CriptografarArquivoConfiguracao();
                var enderecoArquivoLimpo = this.ConfiguracoesAtualizador.enderecoArquivoConfiguracao();
                var senhaCriptografia = senha;
                var chavePublica = this.ConfiguracoesAtualizador.enderecoChavePublica();

                criptografarArquivoConfiguracao.criptografar(
                    enderecoArquivoLimpo,
                    this.ConfiguracoesAtualizador.enderecoScriptEncryptUtils(),
                    senhaCriptografia,
                    chavePublica,
                    true
                );

                Dispatcher.Invoke(() => { return content.Content = obterTelaPadrao(senha); });
            };

            // Only failures are handled here, because a successful run has already swapped the
            // content inside DoWork. An exception thrown by criptografar arrives as args.Error; it
            // is logged and shown, and init runs again so the user is routed anew by the files now
            // present.
            worker.RunWorkerCompleted += (s, args) =>
            {
                if (args.Error != null)
                {
                    GravarLog.LogToFile("Falha ao criptografar arquivo de configuração. " + ObterStackTraceCompleta.Obter(args.Error));
                    Dialogo.Show(
                        "Falha ao criptografar arquivo de configuração. Contacte o suporte",
                        "Erro",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand
                    );
                    this.init();
                }
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Builds the default page without checking the password here; a rejection returns through
        /// the OnSenhaInvalida handler wired in obterTelaPadrao.
        /// </summary>
        public void receberSenhaERedirecionar(string senha)
        {
            this.content.Content = obterTelaPadrao(senha);
        }

        private void content_Navigated(object sender, NavigationEventArgs e)
        {

        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Fits the menu bar again on every size change of the window area.
        /// </summary>
        private void areaJanela_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            atualizarBarraMenu();
        }

        /// <summary>
        /// Quando não couberem todos os rótulos na área da janela, oculta os rótulos das opções
        /// de rótulo maior até a barra de menus caber, exibindo apenas seus ícones.
        /// </summary>
        private void atualizarBarraMenu()
        {
            // Leaves the bar unchanged until it exists and its parent has a positive width.
            if (barraMenu == null)
            {
                return;
            }
            var larguraArea = ((FrameworkElement)barraMenu.Parent).ActualWidth;
            if (larguraArea <= 0)
            {
                return;
            }
            var botoes = barraMenu.Children.OfType<Button>().ToList();
            // Widths are measured once, with every label visible, and then cached; later calls
            // reuse them and do not measure again.
            if (larguraRotulosMenu == null)
            {
                // Mede (uma única vez) a largura da barra com todos os rótulos visíveis
                // e a largura de cada rótulo
                botoes.ForEach(b => mostrarRotuloMenu(b, true));
                // Measuring with unlimited space gives the bar's natural width with all labels
                // shown.
                barraMenu.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                larguraBarraMenuComRotulos = barraMenu.DesiredSize.Width;
                larguraRotulosMenu = new Dictionary<Button, double>();
                foreach (var botao in botoes)
                {
                    var rotulo = elementoMenu(botao, "rotuloMenu");
                    // Each cached label width includes the icon margin, so removing a label frees
                    // exactly the amount mostrarRotuloMenu takes away.
                    rotulo.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    // 8 = ícone.Margin.Right ao lado do rótulo quando visível
                    larguraRotulosMenu[botao] = rotulo.DesiredSize.Width + 8;
                }
                if (larguraBarraMenuComRotulos <= 0)
                {
                    // Layout ainda não concluído; mede novamente em uma mudança futura de tamanho
                    larguraRotulosMenu = null;
                    return;
                }
            }
            // Example: an area of 1000 with a right margin of 20 leaves 1000 − 680 − 20 = 300 for
            // the bar.
            var larguraDisponivel = larguraArea - LarguraCabecalhoComTitulo - barraMenu.Margin.Right;
            var larguraBarra = larguraBarraMenuComRotulos;
            // Oculta primeiro os rótulos das opções maiores até a barra de menu caber na área disponível
            var semRotulo = new HashSet<Button>();
            // Labels are dropped widest first, and each dropped label width is subtracted from the
            // full width until the bar fits. Example: a bar of 420 with labels of 90, 60 and 50
            // and 300 available drops 90 (330 left), then 60 (270 fits), and keeps the 50 label.
            // If the bar still does not fit with every label gone, every button shows only its
            // icon.
            foreach (var botao in botoes.OrderByDescending(b => larguraRotulosMenu[b]))
            {
                if (larguraBarra <= larguraDisponivel)
                {
                    break;
                }
                semRotulo.Add(botao);
                larguraBarra -= larguraRotulosMenu[botao];
            }
            // Every button is reset on each call, so widening the window brings back labels hidden
            // earlier.
            botoes.ForEach(b => mostrarRotuloMenu(b, !semRotulo.Contains(b)));
        }

        /// <summary>
        /// Hiding collapses the label and removes the icon's right margin of 8, which matches the
        /// amount added to each measured label width.
        /// </summary>
        private static void mostrarRotuloMenu(Button botao, bool mostrar)
        {
            elementoMenu(botao, "rotuloMenu").Visibility =
                mostrar ? Visibility.Visible : Visibility.Collapsed;
            elementoMenu(botao, "iconeMenu").Margin =
                new Thickness(0, 0, mostrar ? 8 : 0, 0);
        }

        /// <summary>
        /// Finds the child of the button's StackPanel whose Tag equals marca. The cast throws if
        /// the content is not a StackPanel, and First throws if no child carries that tag.
        /// </summary>
        private static FrameworkElement elementoMenu(Button botao, string marca)
        {
            return ((StackPanel)botao.Content).Children.OfType<FrameworkElement>()
                .First(e => e.Tag as string == marca);
        }

        /// <summary>
        /// Abre o gerenciador do servidor Linux através da tela padrão, quando ela estiver exibida.
        /// </summary>
        private void menuServidorLinux_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing while any other page is shown.
            if (content.Content is TelaPadraoPage telaPadrao)
            {
                telaPadrao.AbrirGerenciadorServidorLinux(this);
            }
        }

        /// <summary>
        /// Opens the history dialog with the stored configuration password. If creating the dialog
        /// throws, the error is logged and shown, and nothing else happens.
        /// </summary>
        private void menuHistoricoInstalacoes_Click(object sender, RoutedEventArgs e)
        {
            HistoricoInstalacoesWindow historicoInstalacoesWindow;
            try
            {
                historicoInstalacoesWindow = new HistoricoInstalacoesWindow(SenhaArquivoConfiguracao) { Owner = this };
            }
            catch (Exception exception)
            {
                GravarLog.LogToFile($"Falha ao abrir o histórico de instalações\n{ObterStackTraceCompleta.Obter(exception)}");
                Dialogo.Show(
                    this,
                    "Não foi possível abrir o histórico de instalações. Um log sobre o erro foi gerado.",
                    "Erro",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                );
                return;
            }
            // Confirming the dialog restores the selected entry on a new thread. That thread shows
            // the overlay, reads the current configuration, applies the entry to it, saves the
            // result and rebuilds the default page.
            if (historicoInstalacoesWindow.ShowDialog() == true)
            {
                new System.Threading.Thread(() =>
                {
                    try
                    {
                        Dispatcher.Invoke(esperaBloqueante);
                        var obterConfiguracoes = new ArquivoDeConfiguracao.ObterConfiguracoes();
                        var enderecoArquivoConfiguracao = ConfiguracoesAtualizador.enderecoArquivoConfiguracao();
                        var configuracoesAtuais = obterConfiguracoes.obter(
                            ConfiguracoesAtualizador.enderecoScriptConfiguracoes(),
                            enderecoArquivoConfiguracao,
                            SenhaArquivoConfiguracao
                        );
                        // Restaurar returns the entry's paths that the current configuration
                        // lacks. A non-empty result is only logged, and the save still goes ahead.
                        var inexistentes = historicoInstalacoesWindow.HistoricoSelecionado.Restaurar(configuracoesAtuais);
                        if (inexistentes.Any())
                        {
                            GravarLog.LogToFile(
                                $"Restauração do histórico: caminhos inexistentes na configuração atual: " +
                                $"{string.Join(", ", inexistentes)}"
                            );
                        }
                        var alterarConfiguracoes = new AlterarConfiguracoes();
                        // Saves with the same password and public key, and with the
                        // forced-encryption flag as configured.
                        alterarConfiguracoes.salvar(
                            ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                            ConfiguracoesAtualizador.enderecoScriptConfiguracoes(),
                            configuracoesAtuais,
                            SenhaArquivoConfiguracao,
                            ConfiguracoesAtualizador.enderecoChavePublica(),
                            ConfiguracoesAtualizador.forcarUsoDeArquivosCriptografados()
                        );
                        Dispatcher.Invoke(liberarEsperaBloqueante);
                        Dispatcher.Invoke(() => { return content.Content = obterTelaPadrao(SenhaArquivoConfiguracao); });
                    }
                    catch (Exception exception)
                    {
                        // On any failure the overlay is lifted first so the window can be used
                        // again. The default page is not rebuilt, so the previous content stays in
                        // place.
                        Dispatcher.Invoke(liberarEsperaBloqueante);
                        GravarLog.LogToFile($"Falha ao restaurar versão\n{ObterStackTraceCompleta.Obter(exception)}");
                        Dialogo.Show(
                            "Falha ao restaurar versão. Contacte o suporte",
                            "Erro",
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand
                        );
                    };
                }).Start();
            }
        }

        /// <summary>
        /// Checks three components away from the UI thread; the completion handler reports problems
        /// and then routes through init.
        /// </summary>
        private void verificarVersoes()
        {
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += (s, args) =>
            {
                Dictionary<string, RespostaVerificacaoVersaoSoftware> dicionario = new Dictionary<string, RespostaVerificacaoVersaoSoftware>();
                dicionario.Add("instalador", VerificarVersaoInstalador.Verificar());
                dicionario.Add("atualizador", VerificarVersaoAtualizador.Verificar());
                dicionario.Add("scripts-implantacao", VerificarVersaoScriptsImplantacao.Verificar());
                args.Result = dicionario;
            };

            // A check that throws ends up in args.Error. It is logged and shown, and init still
            // runs, so the updater remains usable without version information.
            worker.RunWorkerCompleted += (s, args) =>
            {
                if (args.Error != null)
                {
                    GravarLog.LogToFile($"Falha ao verificar versões dos softwares. {ObterStackTraceCompleta.Obter(args.Error)}");
                    SelsaTro.Views.Dialogo.Show(
                        "Falha ao verificar versões de softwares. Contacte o suporte",
                        "Erro",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand
                    );
                    Dispatcher.Invoke(init);
                    return;
                }
                // The callback given to MessageBoxComLink is null when the configuration says to
                // ignore closing, and a shutdown otherwise; this is how an outdated or
                // unverifiable component ends the application.
                var dicionario = args.Result as Dictionary<string, RespostaVerificacaoVersaoSoftware>;
                // Após os avisos com link para o instalador, a aplicação é encerrada, a menos que
                // as configurações instruam a ignorar o fechamento
                Action mainWindowFinalCallback = ConfiguracoesAtualizador.ignorarFechamentoSeVersaoDesatualizada() ?
                    (Action)null : () => { System.Windows.Application.Current.Shutdown(); };
                // Every branch breaks out of the loop, so at most one problem is reported. An FTP
                // failure only warns and carries no shutdown callback.
                foreach (KeyValuePair<string, RespostaVerificacaoVersaoSoftware> entry in dicionario)
                {
                    if (entry.Value == RespostaVerificacaoVersaoSoftware.FALHA_VERIFICAR_VERSAO)
                    {
                        new MessageBoxComLink().Show(
                            $"Não foi possível determinar versão instalada do {entry.Key}. " +
                            "Baixe e execute o instalador no link abaixo",
                            LINK_INSTALADOR_PRODUCAO,
                            null,
                            mainWindowFinalCallback);
                        break;
                    }
                    else if (entry.Value == RespostaVerificacaoVersaoSoftware.VERSAO_DESATUALIZADA)
                    {
                        new MessageBoxComLink().Show(
                            $"Versão do {entry.Key} desatualizada. " +
                            "Baixe e execute o instalador no link abaixo",
                            LINK_INSTALADOR_PRODUCAO,
                            null,
                            mainWindowFinalCallback);
                        break;
                    }
                    else if (entry.Value == RespostaVerificacaoVersaoSoftware.FALHA_FTP)
                    {
                        SelsaTro.Views.Dialogo.Show(
                            $"Falha ao verificar versão do {entry.Key} no FTP. Verifique sua conexão de internet. " +
                            "Se o problema persistir, contacte o suporte",
                            "Aviso",
                            MessageBoxButton.OK,
                            MessageBoxImage.Exclamation
                        );
                        break;
                    }
                }
                // init runs on every path through this handler, including after a message whose
                // callback shuts the application down.
                Dispatcher.Invoke(init);
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Asks for a password and decrypts the encrypted configuration into the plain file path.
        /// </summary>
        private void acessarArquivoConfiguracao_Click(object sender, RoutedEventArgs e)
        {
            CaixaDialogoSenha caixaSenhaEDestino = new CaixaDialogoSenha();
            if (caixaSenhaEDestino.ShowDialog() == true)
            {
                var senha = caixaSenhaEDestino.Senha;
                var decriptografarUsandoSenha = new ArquivoDeConfiguracao.DecriptografarUsandoSenha();
                var decriptografado = decriptografarUsandoSenha.decriptografar(
                    ConfiguracoesAtualizador.enderecoArquivoConfiguracaoCriptografado(),
                    ConfiguracoesAtualizador.enderecoScriptEncryptUtils(),
                    ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                    senha
                );
                // On success the application shuts down, so the next start finds a plain file and
                // init routes by it. On failure, the decryptor's last message is shown, or a fixed
                // text when there is none.
                if (decriptografado)
                {
                    Dialogo.Show(
                        $"Arquivo descriptografado em {ConfiguracoesAtualizador.enderecoArquivoConfiguracao()}",
                        "Aviso",
                        MessageBoxButton.OK
                    );
                    System.Windows.Application.Current.Shutdown();
                }
                else
                {
                    Dialogo.Show(
                        decriptografarUsandoSenha.UltimaMensagem ?? "Não foi possível descriptografar o arquivo de configuração.",
                        "Erro",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand
                    );
                }
            }
        }


    }
}
