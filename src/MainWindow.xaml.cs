/*
 * Drives the updater's startup and its top menu bar. On load it checks component versions on a
 * background worker, then `init` picks the next screen from which configuration files exist: the
 * main page, a password prompt, a prompt to create a password and encrypt, or an error with retry.
 * The main page runs work off the UI thread and reports back through events, so every handler goes
 * through the Dispatcher. The password, once typed, is kept in one property and reused by log
 * collection, the installation history and its restore, which rebuilds the main page when it
 * finishes. The menu labels collapse as the window narrows, using widths measured once and cached.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.IO;
using System.Windows.Controls;
using SelsaTro.CasosDeUso;
using SelsaTro.Views;
using SelsaTro.CasosDeUso.VersoesSoftwares;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Markup;
using SelsaTro;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using System.ComponentModel;
using System.Threading;
using System.Windows.Media.Animation;


namespace SelsaTro
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Download link offered by the outdated-version dialog built in `mostrarAvisoDeVersao`.
        /// </summary>
        const string LINK_INSTALADOR_PRODUCAO =
            "http://download.fornecedor.example/Web%20Aplicativos/Fenix/Instalador/InstaladorGalraRo.zip";
        // Largura do cabeçalho (títulos centrais), descontada do espaço disponível para a barra de menu
        const double LarguraCabecalhoComTitulo = 680;

        // Largura do painel de ícones com todos os rótulos visíveis (medida uma única vez)
        double larguraBarraMenuComRotulos;
        // Largura de cada rótulo da barra, acrescida do espaçamento do ícone
        Dictionary<Button, double> larguraRotulosMenu;

        /// <summary>
        /// Supplies every path and flag this window uses. It is created once in the constructor and
        /// never replaced.
        /// </summary>
        private ConfiguracoesAtualizador ConfiguracoesAtualizador { get; set; }
        /// <summary>
        /// Password of the encrypted configuration. It stays null when the clean file is opened
        /// without a prompt, and that null is passed on as is to log collection, the history window
        /// and the restore.
        /// </summary>
        private string SenhaArquivoConfiguracao { get; set; }

        /// <summary>
        /// The PowerShell session is warmed only when the configuration script file exists, so a
        /// missing script does not fail here.
        /// </summary>
        public MainWindow()
        {

            InitializeComponent();
            ConfiguracoesAtualizador = new ConfiguracoesAtualizador();
            if (File.Exists(ConfiguracoesAtualizador.enderecoScriptConfiguracoes()))
            {
                SessaoPowerShellConfiguracoes.Aquecer(ConfiguracoesAtualizador.enderecoScriptConfiguracoes());
            }
            // Closing this window ends the whole application, including any other windows it
            // opened.
            this.Closing += (_o, _e) => { Application.Current.Shutdown(); };
        }

        /// <summary>
        /// Cria a página principal ligando-a aos eventos da janela <para/>
        /// "senha": null quando não há senha informada (arquivo de configuração sem criptografia).
        /// </summary>
        private TelaPadraoPage obterTelaPadrao(string senha)
        {
            // A new page is built on every call, so each retry or new password starts a fresh
            // session. The page raises its events from other threads, so every handler goes
            // through `Dispatcher.Invoke`.
            var telaPadrao = new TelaPadraoPage(senha);
            telaPadrao.OnError += (mensagemErro) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    // Retry re-enters with the same password and rebuilds the page. Passing
                    // `telaPadrao` lets the error page collect this session's logs.
                    this.mostrarErro(mensagemErro, () => this.receberSenhaERedirecionar(senha), telaPadrao);
                });
            };
            telaPadrao.OnSenhaInvalida += (resultadoValidacaoConfiguracao) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    // The first flag is true only for the `SenhaInvalida` result type. Other
                    // result types show the prompt with their message but without that flag.
                    SenhaPage senhaPage = new SenhaPage(
                        resultadoValidacaoConfiguracao.Tipo == TipoResultadoValidacaoConfiguracao.SenhaInvalida,
                        resultadoValidacaoConfiguracao.Mensagem);
                    // A newly typed password is stored and a new page is built, which validates it
                    // again and may raise this event once more.
                    senhaPage.SenhaInformada += this.receberSenhaERedirecionar;
                    this.content.Content = senhaPage;
                });
            };
            telaPadrao.OnEsperaBloqueante += () => { this.Dispatcher.Invoke(this.esperaBloqueante); };
            telaPadrao.OnLiberarEsperaBloqueante += () => { this.Dispatcher.Invoke(this.liberarEsperaBloqueante); };
            // The menu bar stays hidden from load until a main page has initialized.
            telaPadrao.Initialized += (_sender, _e) => { this.barraMenu.Visibility = Visibility.Visible; };
            return telaPadrao;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            content.Visibility = Visibility.Visible;
            // The wait page is placed once and reused by every blocking wait.
            aguardeFrame.Content = new AguardePage();
            aguardeFrame.Visibility = Visibility.Collapsed;
            barraMenu.Visibility = Visibility.Hidden;
            // Without package.json the title shows no scripts version; the version check reports it.
            string versaoScripts = "";
            try { versaoScripts = ObterVersaoScriptsImplantacao.Obter(); } catch (Exception) { }
            Title =
                "Atualizador de versão Galraro " +
                ObterVersaoAssembly.ObterSomentePrincipalESecundaria() +
                " - Scripts " +
                versaoScripts;

            // `verificarVersoes` returns at once. `init` runs only when its worker completes,
            // whether or not the checks failed.
            AtualizarVersaoAtualizadorNoRegistro.Atualizar();
            verificarVersoes();
        }

        public bool existeArquivoConfiguracaoLimpo() { return File.Exists(ConfiguracoesAtualizador.enderecoArquivoConfiguracao()); }
        public bool existeArquivoConfiguracaoCriptografado() { return File.Exists(ConfiguracoesAtualizador.enderecoArquivoConfiguracaoCriptografado()); }

        /// <summary>
        /// Must be paired with `liberarEsperaBloqueante`. It hides the content and the menu so no
        /// other action can start while work runs.
        /// </summary>
        private void esperaBloqueante()
        {
            content.Visibility = Visibility.Collapsed;
            aguardeFrame.Visibility = Visibility.Visible;
            barraMenu.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// This always makes the menu visible, even if it was hidden before the wait began.
        /// </summary>
        private void liberarEsperaBloqueante()
        {
            content.Visibility = Visibility.Visible;
            aguardeFrame.Visibility = Visibility.Collapsed;
            barraMenu.Visibility = Visibility.Visible;
        }

        public void init()
        {
            // The clean file takes precedence. When both files exist the clean one is opened, and
            // the encrypted one is used only when the clean one is absent.
            bool arquivoLimpoExiste = existeArquivoConfiguracaoLimpo();
            bool arquivoCriptografadoExiste = existeArquivoConfiguracaoCriptografado();
            bool forcarArquivoCriptografado = ConfiguracoesAtualizador.forcarUsoDeArquivosCriptografados();

            GravarLog.LogToFile(
                "Inicializando atualizador. " +
                $"arquivoConfiguracao=\"{ConfiguracoesAtualizador.enderecoArquivoConfiguracao()}\"; " +
                $"arquivoLimpoExiste={arquivoLimpoExiste}; " +
                $"arquivoCriptografadoExiste={arquivoCriptografadoExiste}; " +
                $"forcarUsoDeArquivosCriptografados={forcarArquivoCriptografado}");

            if (arquivoLimpoExiste)
            {
                // A clean file combined with mandatory encryption makes the user create a
                // password. The clean file is then encrypted before the main page opens.
                if (forcarArquivoCriptografado)
                {
                    GravarLog.LogToFile("Arquivo limpo encontrado e a criptografia obrigatória está habilitada. Solicitando criação de senha.");
                    var senhaEConfirmacaoPage = new SenhaEConfirmacaoPage();
                    senhaEConfirmacaoPage.SenhaInformada += (string senha) =>
                    {
                        SenhaArquivoConfiguracao = senha;
                        criptografarArquivoConfiguracaoERedirecionar(senha);
                    };
                    content.Content = senhaEConfirmacaoPage;
                }
                else
                {
                    GravarLog.LogToFile("Arquivo limpo encontrado. Abrindo tela padrão sem solicitar senha.");
                    // A null password tells the page the file is not encrypted.
                    content.Content = obterTelaPadrao(null);
                }
            }
            else if (arquivoCriptografadoExiste)
            {
                GravarLog.LogToFile("Arquivo limpo não encontrado e arquivo criptografado encontrado. Solicitando senha.");
                // First prompt: the invalid-password flag is off and there is no message.
                var senhaPage = new SenhaPage(false, null);
                senhaPage.SenhaInformada += (string senha) =>
                {
                    SenhaArquivoConfiguracao = senha;
                    receberSenhaERedirecionar(senha);
                };
                content.Content = senhaPage;
            }
            else
            {
                GravarLog.LogToFile("Nenhum arquivo de configuração encontrado.");
                // The retry calls `init` itself, so the files are looked for again without
                // restarting, for example after the installer has run.
                mostrarErro(
                    $"O arquivo de configuração {ConfiguracoesAtualizador.enderecoArquivoConfiguracao()} não foi encontrado. Execute o instalador para criá-lo e tente novamente.",
                    init);
            }

        }

        /// <summary>
        /// Exibe uma tela de erro com a opção tentar novamente e oculta a barra de menu. <para/>
        /// "tela": página principal em execução, quando houver, para permitir coletar os logs da sessão.
        /// </summary>
        private void mostrarErro(string mensagem, Action tentarNovamente, TelaPadraoPage tela = null)
        {
            // Log collection from the error page uses the saved configuration. `tela` is null
            // before any main page exists.
            var erroPage = new ErroPage(mensagem);
            erroPage.ColetarLogs += () => { this.abrirColetaDeLogs(tela, true); };
            erroPage.TentarNovamente += tentarNovamente;
            content.Content = erroPage;
            // The menu stays hidden until a new main page raises `Initialized`.
            barraMenu.Visibility = Visibility.Hidden;
        }

        public void criptografarArquivoConfiguracaoERedirecionar(string senha)
        {
            // Encryption runs on a background worker while the wait page fills the content area.
            content.Content = new AguardePage();
            var bw = new BackgroundWorker();
            bw.DoWork += (s, args) =>
            {
                new CriptografarArquivoConfiguracao().criptografar(
                    ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                    ConfiguracoesAtualizador.enderecoScriptEncryptUtils(),
                    senha,
                    ConfiguracoesAtualizador.enderecoChavePublica(),
                    true);
                // The page switches only after `criptografar` returns without throwing. An
                // exception skips this line and reaches `RunWorkerCompleted`.
                Dispatcher.Invoke(() => content.Content = obterTelaPadrao(senha));
            };
            bw.RunWorkerCompleted += (s, args) =>
            {
                // Only failure is handled here. `init` then re-checks which files now exist and
                // chooses the screen again.
                if (args.Error != null)
                {
                    GravarLog.LogToFile("Falha ao criptografar arquivo de configuração. " + ObterStackTraceCompleta.Obter(args.Error));
                    Dialogo.Show("Falha ao criptografar arquivo de configuração. Contacte o suporte", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.init();
                }
            };
            bw.RunWorkerAsync();
        }

        public void receberSenhaERedirecionar(string senha)
        {
            // Also the target of error retries and password pages. The page itself checks the
            // password and raises `OnSenhaInvalida` when it is rejected.
            SenhaArquivoConfiguracao = senha;
            content.Content = obterTelaPadrao(senha);
        }

        private void content_Navigated(object sender, NavigationEventArgs e)
        {
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void areaJanela_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            atualizarBarraMenu();
        }

        /// <summary>
        /// Esconde os rótulos da barra de menu conforme a janela encolhe e os exibe de volta quando ela
        /// volta a ter espaço, usando a própria extensão da tela como critério.
        /// </summary>
        private void atualizarBarraMenu()
        {
            // Guards against size changes that arrive before the named element is available.
            if (barraMenu == null)
            {
                return;
            }
            // The parent's width is zero before the first layout pass, so nothing is computed
            // then.
            double larguraJanela = ((FrameworkElement)barraMenu.Parent).ActualWidth;
            if (larguraJanela <= 0)
            {
                return;
            }

            var botoes = barraMenu.Children.OfType<Button>().ToList();
            // Measured once and cached. All labels are shown first so the cached widths describe
            // the full bar.
            if (larguraRotulosMenu == null)
            {
                // Mede cada item no estado atual (todos os rótulos visíveis), antes de qualquer redução
                botoes.ForEach(b => mostrarRotuloMenu(b, true));
                barraMenu.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // `DesiredSize` includes the margin, so the left and right margins (0 and 16 in
                // the markup) are removed to keep only the icons' extent.
                larguraBarraMenuComRotulos = barraMenu.DesiredSize.Width - barraMenu.Margin.Left - barraMenu.Margin.Right;
                larguraRotulosMenu = new Dictionary<Button, double>();
                foreach (var botao in botoes)
                {
                    var rotulo = elementoMenu(botao, "rotuloMenu");
                    rotulo.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    // Reserva extra para o margin-right de 8px que o ícone ganha quando o rótulo aparece
                    larguraRotulosMenu[botao] = rotulo.DesiredSize.Width + 8;
                }
                // A zero width means layout has not run yet. Clearing the cache makes the next
                // size change measure again.
                if (larguraBarraMenuComRotulos <= 0)
                {
                    // Layout ainda não passou: tenta de novo na próxima mudança de tamanho
                    larguraRotulosMenu = null;
                    return;
                }
            }

            // Espaço que os ícones podem ocupar: do fim do cabeçalho até a margem
            double espacoDisponivel = larguraJanela - LarguraCabecalhoComTitulo - barraMenu.Margin.Right;
            double larguraAtual = larguraBarraMenuComRotulos;
            var semRotulo = new HashSet<Button>();
            // False sorts before true, so the Coletar logs label is hidden last. The other labels
            // go widest first, so as few as possible are hidden.
            foreach (var botao in botoes.OrderBy(b => b == menuColetarLogs).ThenByDescending(b => larguraRotulosMenu[b]))
            {
                if (larguraAtual <= espacoDisponivel)
                {
                    break;
                }
                semRotulo.Add(botao);
                larguraAtual -= larguraRotulosMenu[botao];
            }
            // Applied to every button on each call, so labels come back when the window widens.
            botoes.ForEach(b => mostrarRotuloMenu(b, !semRotulo.Contains(b)));
        }

        /// <summary>
        /// Exibe ou oculta o rótulo de um item da barra de menu, ajustando o espaçamento à direita do ícone.
        /// </summary>
        static void mostrarRotuloMenu(Button botao, bool mostrar)
        {
            elementoMenu(botao, "rotuloMenu").Visibility = mostrar ? Visibility.Visible : Visibility.Collapsed;
            elementoMenu(botao, "iconeMenu").Margin = new Thickness(0, 0, mostrar ? 8 : 0, 0);
        }

        /// <summary>Localiza um elemento da barra de menu (ex.: o rótulo) pela marca do seu conteúdo.</summary>
        static FrameworkElement elementoMenu(Button botao, string marca)
        {
            // Relies on the `Tag` values in the markup. `First` throws `InvalidOperationException`
            // when no child carries the tag.
            return ((StackPanel)botao.Content).Children.OfType<FrameworkElement>().First(e => e.Tag as string == marca);
        }

        private void menuServidorLinux_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the main page is showing, for example on the password or error
            // screens.
            if (content.Content is TelaPadraoPage tela)
            {
                tela.AbrirGerenciadorServidorLinux(this);
            }
        }

        private void menuColetarLogs_Click(object sender, RoutedEventArgs e)
        {
            // `tela` is null on the password, error and wait screens. The lambdas then return null
            // through `?.`.
            abrirColetaDeLogs(content.Content as TelaPadraoPage);
        }

        /// <summary>
        /// "tela": página principal em execução, quando houver (estados iniciais não têm conta para recuperar). <para/>
        /// "usarConfiguracaoSalva": pré-configura com a configuração já salva, usado ao coletar logs
        /// a partir da tela de erro.
        /// </summary>
        private void abrirColetaDeLogs(TelaPadraoPage tela, bool usarConfiguracaoSalva = false)
        {
            // The lambdas postpone the page calls until the log window asks for them.
            ColetarLogsWindow.Abrir(
                this,
                () => tela?.CriarColetaDeLogs(usarConfiguracaoSalva),
                SenhaArquivoConfiguracao,
                () => tela?.ObterLogDaImplantacaoNaSessao());
        }

        private void menuHistoricoInstalacoes_Click(object sender, RoutedEventArgs e)
        {
            HistoricoInstalacoesWindow historicoInstalacoesWindow;
            // Only building the window is guarded. A failure is logged and the method returns
            // before the dialog is shown.
            try
            {
                var tela = content.Content as TelaPadraoPage;
                historicoInstalacoesWindow = new HistoricoInstalacoesWindow(
                    SenhaArquivoConfiguracao,
                    tela?.ObterConexaoParaColetaDeLogs(),
                    () => tela?.ObterLogDaImplantacaoNaSessao())
                {
                    Owner = this
                };
            }
            catch (Exception ex)
            {
                GravarLog.LogToFile("Falha ao abrir o histórico de instalações\n" + ObterStackTraceCompleta.Obter(ex));
                Dialogo.Show(this, "Não foi possível abrir o histórico de instalações. Um log sobre o erro foi gerado.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The restore runs only when the dialog returns true. It runs on a new thread so the
            // UI stays responsive behind the wait screen.
            if (historicoInstalacoesWindow.ShowDialog() == true)
            {
                new Thread(() =>
                {
                    try
                    {
                        // This thread is not the UI thread, so every screen change goes through
                        // the Dispatcher.
                        this.Dispatcher.Invoke(() => this.esperaBloqueante());
                        var obterConfiguracoes = new ObterConfiguracoes();
                        var caminhoConfiguracao = ConfiguracoesAtualizador.enderecoArquivoConfiguracao();
                        // The current configuration is read with the stored password, which is
                        // null for a clean file.
                        var configuracoes = obterConfiguracoes.obter(
                                ConfiguracoesAtualizador.enderecoScriptConfiguracoes(),
                                caminhoConfiguracao,
                                SenhaArquivoConfiguracao);
                        // Returns paths from the chosen entry that the current configuration
                        // lacks. They are only logged, and the restore continues with the rest.
                        var caminhosInexistentes = historicoInstalacoesWindow.HistoricoSelecionado.Restaurar(configuracoes);
                        if (caminhosInexistentes.Any())
                        {
                            GravarLog.LogToFile("Restauração do histórico: caminhos inexistentes na configuração atual: " +
                                                string.Join(", ", caminhosInexistentes));
                        }
                        var alterarConfiguracoes = new AlterarConfiguracoes();
                        var scriptConfiguracoes = ConfiguracoesAtualizador.enderecoScriptConfiguracoes();
                        // Saved with the mandatory-encryption flag, the same one `init` uses.
                        alterarConfiguracoes.salvar(
                            ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                            scriptConfiguracoes,
                            configuracoes,
                            SenhaArquivoConfiguracao,
                            ConfiguracoesAtualizador.enderecoChavePublica(),
                            ConfiguracoesAtualizador.forcarUsoDeArquivosCriptografados());
                        // The wait ends first, then a new main page is built so it reads the
                        // restored configuration.
                        this.Dispatcher.Invoke(() => this.liberarEsperaBloqueante());
                        this.Dispatcher.Invoke(() => content.Content = obterTelaPadrao(SenhaArquivoConfiguracao));
                    }
                    catch (Exception ex)
                    {
                        GravarLog.LogToFile("Falha ao restaurar versão\n" + ObterStackTraceCompleta.Obter(ex));
                        this.Dispatcher.Invoke(() => this.liberarEsperaBloqueante());
                        Dialogo.Show("Falha ao restaurar versão. Contacte o suporte", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }).Start();
            }
        }

        private void verificarVersoes()
        {
            var bw = new BackgroundWorker();
            // The three checks run one after another on the worker thread. Any exception ends up
            // in `args.Error`.
            bw.DoWork += (object s, DoWorkEventArgs args) =>
            {
                var resultado = new Dictionary<string, RespostaVerificacaoVersaoSoftware>();
                resultado.Add("instalador", VerificarVersaoInstalador.Verificar());
                resultado.Add("atualizador", VerificarVersaoAtualizador.Verificar());
                resultado.Add("scripts-implantacao", VerificarVersaoScriptsImplantacao.Verificar());
                args.Result = resultado;
            };
            bw.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs args) =>
            {
                // Even after a failed check the user still reaches `init`.
                if (args.Error != null)
                {
                    GravarLog.LogToFile("Falha ao verificar versões dos softwares. " + ObterStackTraceCompleta.Obter(args.Error));
                    Dialogo.Show("Falha ao verificar versões de softwares. Contacte o suporte", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Dispatcher.Invoke(() => init());
                    return;
                }
                var resultado = args.Result as Dictionary<string, RespostaVerificacaoVersaoSoftware>;
                // Closing is the default. It is skipped only when the configuration asks to ignore
                // it.
                bool fecharSeVersaoDesatualizada = !ConfiguracoesAtualizador.ignorarFechamentoSeVersaoDesatualizada();
                foreach (var verificacao in resultado)
                {
                    // Only the first outdated or unidentified component is reported. When closing
                    // applies, the application shuts down and `init` never runs; otherwise the
                    // loop stops and startup continues.
                    if (verificacao.Value == RespostaVerificacaoVersaoSoftware.VERSAO_NAO_IDENTIFICADA || verificacao.Value == RespostaVerificacaoVersaoSoftware.VERSAO_DESATUALIZADA)
                    {
                        mostrarAvisoDeVersao(verificacao.Key, verificacao.Value, fecharSeVersaoDesatualizada);
                        if (!fecharSeVersaoDesatualizada)
                        {
                            break;
                        }
                        Application.Current.Shutdown();
                        return;
                    }
                    else if (verificacao.Value == RespostaVerificacaoVersaoSoftware.FALHA_FTP)
                    {
                        // A download failure warns once, stops checking further results and still
                        // leads to `init`.
                        Dialogo.Show(
                            $"Falha ao verificar versão do {verificacao.Key} no FTP. Verifique sua conexão de internet. Se o problema persistir, contacte o suporte",
                            "Aviso",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        break;
                    }
                }
                this.Dispatcher.Invoke(() => init());
            };
            bw.RunWorkerAsync();

        }

        /// <summary>
        /// "componente": "scripts-implantacao", "atualizador" ou "instalador" (identificadores usados na verificação).<para/>
        /// "bloqueante": quando true, o diálogo avisa que o fechamento seguirá junto.
        /// </summary>
        private void mostrarAvisoDeVersao(string componente, RespostaVerificacaoVersaoSoftware status, bool bloqueante)
        {
            // Any key other than the first two gets the installer wording.
            string descricao = componente == "scripts-implantacao" ? "dos scripts de implantação"
                : componente == "atualizador" ? "do SelsaTro"
                : "do instalador";
            bool desatualizado = status == RespostaVerificacaoVersaoSoftware.VERSAO_DESATUALIZADA;
            // Example: outdated plus blocking gives "Atualização necessária", and outdated without
            // blocking gives "Atualização disponível". An unidentified version gets "Versão não
            // identificada" whatever the blocking flag is.
            string titulo = status == RespostaVerificacaoVersaoSoftware.VERSAO_DESATUALIZADA
                ? (bloqueante ? "Atualização necessária" : "Atualização disponível")
                : "Versão não identificada";
            string mensagem = (desatualizado
                    ? $"A versão instalada {descricao} está desatualizada."
                    : $"Não foi possível identificar a versão instalada {descricao}.")
                + " Baixe e execute o instalador para atualizar.";

            // Shown modal with this window as owner, so version checking waits until the user
            // closes it.
            var dialogoWindow = DialogoWindow.CriarAvisoDeAtualizacao(
                titulo,
                mensagem,
                new Uri(LINK_INSTALADOR_PRODUCAO),
                bloqueante);
            dialogoWindow.Owner = this;
            dialogoWindow.ShowDialog();
        }

        private void acessarArquivoConfiguracao_Click(object sender, RoutedEventArgs e)
        {
            CaixaDialogoSenha caixaDialogoSenha = new CaixaDialogoSenha();
            if (caixaDialogoSenha.ShowDialog() == true)
            {
                DecriptografarUsandoSenha desencriptador = new DecriptografarUsandoSenha();
                // Runs on the UI thread. It writes the decrypted content to the clean
                // configuration path.
                var decriptografado = desencriptador.decriptografar(
                    ConfiguracoesAtualizador.enderecoArquivoConfiguracaoCriptografado(),
                    ConfiguracoesAtualizador.enderecoScriptEncryptUtils(),
                    ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                    caixaDialogoSenha.Senha);
                if (decriptografado)
                {
                    // The application closes after success. On the next start the clean file is
                    // found first, so it opens without a password prompt.
                    Dialogo.Show($"Arquivo descriptografado em {ConfiguracoesAtualizador.enderecoArquivoConfiguracao()}", "Aviso", MessageBoxButton.OK);
                    Application.Current.Shutdown();
                }
                else
                {
                    // The decryptor's own message is shown when it set one; otherwise a generic
                    // text is shown.
                    Dialogo.Show(
                        desencriptador.UltimaMensagem ?? "Não foi possível descriptografar o arquivo de configuração.",
                        "Erro",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
        }

    }
}
