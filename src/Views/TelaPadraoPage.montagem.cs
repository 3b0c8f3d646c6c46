/*
 * Builds the settings page entirely in code. Every control is a field created when the page is
 * constructed. InitializeComponent then attaches event handlers and nests the controls into panels
 * and group boxes. It wraps each tab's content in a scroll viewer and assembles sixteen tabs above
 * a bottom row holding btnSalvarConfiguracoes and btnExecutar, with a snackbar laid over them. The
 * four static helpers at the end do all the nesting, so the layout is simply the order of the
 * arguments passed to them.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SelsaTro.Views
{
    public partial class TelaPadraoPage : Page
    {
        /// <summary>
        /// Routed command that InitializeComponent binds to IrParaServidoresLinux_Executed on the
        /// page. When an element inside the page invokes it, the command bubbles up to that
        /// binding, so it only reaches the handler where the page is an ancestor of the source.
        /// </summary>
        public static readonly RoutedCommand IrParaServidoresLinuxCommand = new RoutedCommand(nameof(IrParaServidoresLinuxCommand), typeof(TelaPadraoPage));

        /// <summary>
        /// The tab control and the two action buttons sit outside the tabs. InitializeComponent
        /// adds the tabs to abasConfiguracao in a fixed order, which is the order the user sees,
        /// and puts both buttons in a right-aligned row docked below it.
        /// </summary>
        internal TabControl abasConfiguracao = new TabControl();
        internal Button btnSalvarConfiguracoes = new Button();
        internal Button btnExecutar = new Button();

        /// <summary>
        /// Geral tab. Editing either administrator credential field, and also
        /// txtCaminhoBaseImagens, raises credenciaisAdministrador_Alteradas. Editing any of the
        /// four database fields raises campoConexaoBanco_Alterado. TextChanged fires on every
        /// keystroke, so those handlers run once per character typed, not once per finished value.
        /// </summary>
        internal TabItem tabGeral = new TabItem();
        internal TextBox txtUsuarioSistema = new TextBox();
        internal PasswordBox txtSenhaSistema = new PasswordBox();
        internal Button btnTestarCredenciaisAdministrador = new Button();
        internal Border statusCredenciaisAdministrador = new Border();
        internal TextBox txtHostBanco = new TextBox();
        internal TextBox txtNomeBanco = new TextBox();
        internal TextBox txtUsuarioBanco = new TextBox();
        internal PasswordBox txtSenhaBanco = new PasswordBox();
        internal Button btnTestarConexaoBanco = new Button();
        internal Border statusConexaoBancoWindows = new Border();
        internal Border statusConexaoBancoLinux = new Border();
        internal TextBox txtUrlImagens = new TextBox();
        internal TextBox txtCaminhoBaseImagens = new TextBox();
        internal CheckBox chkAtivarBackupGalraroWeb = new CheckBox();
        internal Button btnAcessoGalraro = new Button();

        /// <summary>
        /// Servidores tab. The on-screen order follows the arguments passed to CriarPainel for
        /// tabServidores, not this declaration order. A text block holding a Hyperlink that is not
        /// a field is inserted right after chkConfigurarLiberarPendencia.
        /// </summary>
        internal TabItem tabServidores = new TabItem();
        internal TextBox txtEnderecoIpServidorAplicacao = new TextBox();
        internal CheckBox chkConfigurarServidorLinux = new CheckBox();
        internal Button btnVoltarParaSistemaLinux = new Button();
        internal CheckBox chkUsarConexaoWSL = new CheckBox();
        internal TextBox txtHostServidorLinux = new TextBox();
        internal TextBlock lblAjudaHostServidorLinux = new TextBlock();
        internal TextBox txtUsuarioServidorLinux = new TextBox();
        internal PasswordBox txtSenhaServidorLinux = new PasswordBox();
        internal Button btnSalvarDadosServidorLinux = new Button();
        /// <summary>
        /// Checked and Unchecked both raise chkInstalacaoDistribuida_Alterado, so that handler has
        /// to read IsChecked itself rather than infer the state from which event fired.
        /// </summary>
        internal CheckBox chkInstalacaoDistribuida = new CheckBox();
        internal CheckBox chkConfigurarLimpezaImagensDocker = new CheckBox();
        internal Button btnExecutarLinux = new Button();
        internal Button btnHardResetLinux = new Button();
        internal Button btnListarVersoesReleaseWeb = new Button();
        internal TextBox txtNomeBranch = new TextBox();
        internal CheckBox chkBaixarReleaseWeb = new CheckBox();
        /// <summary>
        /// InitializeComponent sets this group's content to a stack of the two Api Enterprise
        /// address boxes. The group box, not the boxes themselves, is what goes into the Servidores
        /// tab.
        /// </summary>
        internal GroupBox gbConexaoEnterpriseIIS = new GroupBox();
        internal TextBox txtEnderecoIpServidorApiEnterprise = new TextBox();
        internal TextBox txtPortaServidorApiEnterprise = new TextBox();
        internal CheckBox chkConfigurarOrcWeb = new CheckBox();
        internal CheckBox chkConfigurarRest = new CheckBox();
        internal CheckBox chkConfigurarCarrinhoDeCompra = new CheckBox();
        internal CheckBox chkConfigurarFinanceiro = new CheckBox();
        internal CheckBox chkConfigurarOrdemDeCompra = new CheckBox();
        internal CheckBox chkConfigurarLiberarPendencia = new CheckBox();
        internal GroupBox gbHTTPS = new GroupBox();
        internal CheckBox chkConfigurarSitesComHttps = new CheckBox();
        internal CheckBox chkAtivarLogsPerformance = new CheckBox();
        internal CheckBox chkProcessamentoPedidoVendaAssincronoHabilitado = new CheckBox();
        /// <summary>
        /// Three nested stack panels for MongoDB. stackPanelEnderecoMongoDbSitesIIS holds the four
        /// access fields, stackPanelConfigurarMongoDbSitesIIS holds the checkbox followed by that
        /// panel, and stackPanelDadosAcessoMongoDbSitesIIS wraps the lot. Only the outermost panel
        /// is added to the tab, so collapsing or disabling a level also affects every level inside
        /// it.
        /// </summary>
        internal StackPanel stackPanelDadosAcessoMongoDbSitesIIS = new StackPanel();
        internal StackPanel stackPanelConfigurarMongoDbSitesIIS = new StackPanel();
        internal CheckBox chkConfigurarMongoDbSitesIIS = new CheckBox();
        internal StackPanel stackPanelEnderecoMongoDbSitesIIS = new StackPanel();
        internal TextBox txtEnderecoMongoDbSitesIIS = new TextBox();
        internal TextBox txtPortaMongoDbSitesIIS = new TextBox();
        internal TextBox txtUsuarioMongoDbSitesIIS = new TextBox();
        internal PasswordBox txtSenhaMongoDbSitesIIS = new PasswordBox();
        internal CheckBox chkConfigurarLBVendas = new CheckBox();
        internal TextBox txtLBVendasDominioEmpresa = new TextBox();
        internal TextBox txtLBVendasSubdominioVendas = new TextBox();
        internal TextBox txtLBVendasSubdominioRest = new TextBox();
        internal TextBox txtLBVendasSubdominioSegurancaWeb = new TextBox();
        internal TextBox txtLBVendasAWSKey = new TextBox();
        internal PasswordBox txtLBVendasAWSSecret = new PasswordBox();
        internal TextBox txtLBVendasS3NomeBucket = new TextBox();
        internal TextBox txtLBVendasS3Regiao = new TextBox();

        /// <summary>
        /// Api Enterprise tab. InitializeComponent also creates four buttons as locals, wired to
        /// BtnExcluirApiKey_Click, BtnGerarApiKey_Click, ExcluirCrtItau_Click and
        /// ExcluirKeyItau_Click. After setup these buttons can be reached only as the sender of
        /// those handlers.
        /// </summary>
        internal TabItem tabApiEnterprise = new TabItem();
        internal StackPanel stackPanelConteudoAbaApiEnterprise = new StackPanel();
        internal CheckBox chkConfigurarEnterprise = new CheckBox();
        internal TextBox txtVersaoEnterprise = new TextBox();
        internal Button btnListarVersoesEnterprise = new Button();
        internal PasswordBox txtTokenAcessoLogsEnterprise = new PasswordBox();
        internal GroupBox gbEventHandlerEnterprise = new GroupBox();
        /// <summary>
        /// This checkbox shares configuracaoMicrokafkaEnterprise_Alterada with
        /// chkConfigurarMicroKafka on the Microkafka tab, for both Checked and Unchecked. A change
        /// on either tab runs the same handler, which can tell the two apart only through the
        /// sender.
        /// </summary>
        internal CheckBox chkAtivarEventHandlerEnterprise = new CheckBox();
        internal TextBox txtHostMicrokafkaEnterpriseEventHandler = new TextBox();
        internal TextBox txtApiKeyWebHookLiquidacaoBoletoTecnoSpeed = new TextBox();
        internal CheckBox chkAtivarReprocessamentoCustoMedioOnline = new CheckBox();
        internal TextBox txtHoraReprocessamentoCustoMedioOnline = new TextBox();
        internal TextBox txtMinutoReprocessamentoCustoMedioOnline = new TextBox();
        internal CheckBox chkAtivarImportacaoAutomaticaXmlDFe = new CheckBox();
        internal TextBox txtHoraImportacaoAutomaticaXmlDFe = new TextBox();
        internal TextBox txtMinutoImportacaoAutomaticaXmlDFe = new TextBox();
        internal TextBox txtOidUsuarioImportacaoAutomaticaXmlDFe = new TextBox();
        internal TextBox txtDiretorioXmlImportacaoAutomaticaXmlDFe = new TextBox();
        internal Button btnAdicionarCrtItau = new Button();
        /// <summary>
        /// txtCrtItau and txtKeyItau share txtCrt_TextChanged_1 and txtKey_TextChanged with
        /// txtCrtmTLS and txtKeymTLS on the Api Gateway tab, so edits to either pair go through the
        /// same two handlers.
        /// </summary>
        internal TextBox txtCrtItau = new TextBox();
        internal Button btnAdicionarKeyItau = new Button();
        internal TextBox txtKeyItau = new TextBox();

        /// <summary>
        /// Central de Relatórios tab. The connection panel with the four host and port boxes is
        /// filled first, then nested as the last item under the checkbox, version button and
        /// version box. Collapsing pnlConexaoCentralDeRelatorios therefore hides all four boxes
        /// together.
        /// </summary>
        internal TabItem tabCentralDeRelatorios = new TabItem();
        internal StackPanel stackPanelConteudoAbaCentralDeRelatorios = new StackPanel();
        internal CheckBox chkConfigurarCentralDeRelatorios = new CheckBox();
        internal Button btnListarVersoesCentralDeRelatorios = new Button();
        internal TextBox txtVersaoCentralDeRelatorios = new TextBox();
        internal StackPanel pnlConexaoCentralDeRelatorios = new StackPanel();
        internal TextBox txtHostEnterpriseCentralDeRelatorios = new TextBox();
        internal TextBox txtPortaEnterpriseCentralDeRelatorios = new TextBox();
        internal TextBox txtHostRestLegadoCentralDeRelatorios = new TextBox();
        internal TextBox txtPortaRestLegadoCentralDeRelatorios = new TextBox();

        /// <summary>
        /// Central de Cadastros tab, built the same way. pnlConexaoCentralDeCadastros holds the
        /// host box and its HTTPS checkbox, nested after the version controls.
        /// </summary>
        internal TabItem tabCentralDeCadastros = new TabItem();
        internal StackPanel stackPanelConteudoAbaCentralDeCadastros = new StackPanel();
        internal CheckBox chkConfigurarCentralDeCadastros = new CheckBox();
        internal Button btnListarVersoesCentralDeCadastros = new Button();
        internal TextBox txtVersaoCentralDeCadastros = new TextBox();
        internal StackPanel pnlConexaoCentralDeCadastros = new StackPanel();
        internal TextBox txtHostEnterpriseCentralDeCadastros = new TextBox();
        internal CheckBox chkHostEnterpriseCentralDeCadastrosUsaHttps = new CheckBox();

        /// <summary>
        /// Liberação de Pendências tab. Its controls go into gbLiberacaoDePendencias, and that
        /// group box itself is the tab's content. The port box sits between the version box and the
        /// connection panel.
        /// </summary>
        internal TabItem tabLiberacaoDePendencias = new TabItem();
        internal GroupBox gbLiberacaoDePendencias = new GroupBox();
        internal CheckBox chkConfigurarLiberacaoDePendencias = new CheckBox();
        internal Button btnListarVersoesLiberacaoDePendencias = new Button();
        internal TextBox txtVersaoLiberacaoDePendencias = new TextBox();
        internal TextBox txtPortaLiberacaoDePendencias = new TextBox();
        internal StackPanel pnlConexaoLiberacaoDePendencias = new StackPanel();
        internal TextBox txtHostEnterpriseLiberacaoDePendencias = new TextBox();
        internal CheckBox chkHostEnterpriseLiberacaoDePendenciasUsaHttps = new CheckBox();

        /// <summary>
        /// LorlaVo tab, the deepest nesting on the page. The tab holds chkConfigurarLorlaVo, then
        /// a panel wrapping cmbLorlaVo, then stackPanelLorlaVoApi around
        /// stackPanelConteudoAbaLorlaVoApi, then stackPanelLorlaVoBot. chkConfigurarLorlaVo and
        /// chkAtivarDisparoAutomaticoMensageria each send both Checked and Unchecked to their
        /// _Checked handler, so those handlers also run on unchecking.
        /// </summary>
        internal TabItem tabLorlaVo = new TabItem();
        internal CheckBox chkConfigurarLorlaVo = new CheckBox();
        internal StackPanel stackPanelEscolhaLorlaVo = new StackPanel();
        internal ComboBox cmbLorlaVo = new ComboBox { SelectedValuePath = "Tag" };
        internal StackPanel stackPanelLorlaVoApi = new StackPanel();
        internal StackPanel stackPanelConteudoAbaLorlaVoApi = new StackPanel();
        internal CheckBox chkConfigurarLorlaVoApi = new CheckBox();
        internal Button btnListarVersoesMuWhatsapp = new Button();
        internal TextBox txtVersaoLorlaVo = new TextBox();
        internal CheckBox chkAtivarEncerramentoWhatsapp = new CheckBox();
        internal CheckBox chkAtivarDisparoAutomaticoMensageria = new CheckBox();
        internal CheckBox chkAtivarDisparoAutomaticoAniversariantes = new CheckBox();
        /// <summary>
        /// In this group, the days, hour and minute boxes all raise
        /// txtContasAReceberAVencer_TextChanged. The date picker raises
        /// dtpDataInicioContasAReceberAVencer_SelectedDateChanged instead. The whole group sits
        /// inside the API section, above btnHardResetLorlaVo.
        /// </summary>
        internal GroupBox grpContasAReceberAVencer = new GroupBox();
        internal CheckBox chkAtivarContasAReceberAVencer = new CheckBox();
        internal TextBox txtDiasVencimentoContasAReceberAVencer = new TextBox();
        internal DatePicker dtpDataInicioContasAReceberAVencer = new DatePicker();
        internal TextBox txtHoraContasAReceberAVencer = new TextBox();
        internal TextBox txtMinutoContasAReceberAVencer = new TextBox();
        internal TextBlock lblAvisoSilencioContasAReceberAVencer = new TextBlock();
        internal TextBlock lblValidacaoContasAReceberAVencer = new TextBlock();
        internal Button btnHardResetLorlaVo = new Button();
        internal StackPanel stackPanelLorlaVoBot = new StackPanel();
        internal CheckBox chkConfigurarWhatsappBot = new CheckBox();
        internal Button btnListarVersoesWhatsappBot = new Button();
        internal TextBox txtVersaoWhatsappBot = new TextBox();
        internal ComboBox cmbNavegadorWhatsappBot = new ComboBox();
        internal ComboBox cmbInterfaceWhatsappBot = new ComboBox();
        internal TextBox txtDiretorioLogsWhatsappBot = new TextBox();
        /// <summary>
        /// Connection panel for the bot, nested as the last child of stackPanelLorlaVoBot after
        /// the browser and interface combo boxes and the log directory box.
        /// </summary>
        internal StackPanel pnlConexaoWhatsappBot = new StackPanel();
        internal TextBox txtHostApiEnterpriseWhatsappBot = new TextBox();
        internal TextBox txtPortaApiEnterpriseWhatsappBot = new TextBox();
        internal TextBox txtHostMicrokafkaWhatsappBot = new TextBox();
        internal TextBox txtUsuarioApiEnterpriseWhatsappBot = new TextBox();
        internal PasswordBox txtSenhaApiEnterpriseWhatsappBot = new PasswordBox();

        /// <summary>
        /// Coleta de Preço tab. pnlConexaoColetaPreco, holding the Api Gateway host and port, sits
        /// between the credential fields and the scheduling checkbox and hour box.
        /// </summary>
        internal TabItem tabColetaDePreco = new TabItem();
        internal StackPanel stackPanelConteudoAbaColetaDePreco = new StackPanel();
        internal CheckBox chkConfigurarColetaDePreco = new CheckBox();
        internal Button btnListarVersoesColetaDePreco = new Button();
        internal TextBox txtVersaoColetaDePreco = new TextBox();
        internal TextBox txtUsuarioColetaPreco = new TextBox();
        internal PasswordBox txtSenhaColetaPreco = new PasswordBox();
        internal StackPanel pnlConexaoColetaPreco = new StackPanel();
        internal TextBox txtHostApiGatewayColetaDePreco = new TextBox();
        internal TextBox txtPortaApiGatewayColetaDePreco = new TextBox();
        internal CheckBox chkAtivarAgendamentoPeriodicoColetaPreco = new CheckBox();
        internal TextBox txtHoraAgendamentoColetaPreco = new TextBox();

        /// <summary>
        /// Pesquisa de Produto tab. Both Api Gateway connection boxes here have their own
        /// TextChanged handlers, so every keystroke in them runs code, unlike the matching boxes on
        /// the Coleta de Preço and Gestão de Documentos Fiscais tabs.
        /// </summary>
        internal TabItem tabPesquisaProduto = new TabItem();
        internal StackPanel stackPanelConteudoAbaPesquisaProduto = new StackPanel();
        internal CheckBox chkConfigurarPesquisaProduto = new CheckBox();
        internal Button btnListarVersoesPesquisaProduto = new Button();
        internal TextBox txtVersaoPesquisaDeProduto = new TextBox();
        internal StackPanel pnlConexaoPesquisaProduto = new StackPanel();
        internal TextBox txtHostApiGatewayPesquisaProduto = new TextBox();
        internal TextBox txtPortaApiGatewayPesquisaProduto = new TextBox();

        /// <summary>
        /// Configurações Web tab. Only the first three controls go into gbConfiguracoesWeb. The
        /// Monitor WMS checkbox, its version box and the WMS database, Rest and Api Enterprise
        /// fields follow the group directly in the tab's stack panel, outside any group box.
        /// </summary>
        internal TabItem tabConfiguracoesWeb = new TabItem();
        internal GroupBox gbConfiguracoesWeb = new GroupBox();
        internal CheckBox chkConfigurarConfiguracoesWeb = new CheckBox();
        internal Button btnListarVersoesConfiguracoesWeb = new Button();
        internal TextBox txtVersaoConfiguracoesWeb = new TextBox();
        internal CheckBox chkConfigurarMonitorWMS = new CheckBox();
        internal TextBox txtVersaoMonitorWMS = new TextBox();
        internal TextBox txtHostBancoWMS = new TextBox();
        internal TextBox txtNomeBancoWMS = new TextBox();
        internal TextBox txtUsuarioBancoWMS = new TextBox();
        internal PasswordBox txtSenhaBancoWMS = new PasswordBox();
        internal TextBox txtEnderecoHostRestMonitorWMS = new TextBox();
        internal TextBox txtPortaRestMonitorWMS = new TextBox();
        internal TextBox txtUsuarioApiRestMonitorWMS = new TextBox();
        internal PasswordBox txtSenhaApiRestMonitorWMS = new PasswordBox();
        internal TextBox txtEnderecoHostApiEnterpriseMonitorWMS = new TextBox();

        internal TabItem tabMonitorFreteRapido = new TabItem();
        /// <summary>
        /// Typed as a GroupBox. InitializeComponent fills it with MontarGrupo and uses it directly
        /// as the tab content, with pnlConexaoMicrokafkaFreteRapido, which holds only the
        /// Microkafka host box, nested at the end.
        /// </summary>
        internal GroupBox stackPanelConteudoAbaMonitorFreteRapido = new GroupBox();
        internal CheckBox chkConfigurarMonitorFreteRapido = new CheckBox();
        internal TextBox txtVersaoMonitorFreteRapido = new TextBox();
        internal TextBox txtHostFreteRapido = new TextBox();
        internal CheckBox chkApiMonitorFreteRapidoEhHTTPS = new CheckBox();
        internal TextBox txtPortaFreteRapido = new TextBox();
        internal StackPanel pnlConexaoMicrokafkaFreteRapido = new StackPanel();
        internal TextBox txtHostMicrokafkaMonitorFreteRapido = new TextBox();

        /// <summary>
        /// Intercompany tab, following the same pattern: pnlConexaoIntercompany holds only the
        /// Enterprise host box and is nested after the version controls.
        /// </summary>
        internal TabItem tabIntercompany = new TabItem();
        internal StackPanel stackPanelConteudoAbaIntercompany = new StackPanel();
        internal CheckBox chkConfigurarIntercompany = new CheckBox();
        internal Button btnListarVersoesIntercompany = new Button();
        internal TextBox txtVersaoIntercompany = new TextBox();
        internal StackPanel pnlConexaoIntercompany = new StackPanel();
        internal TextBox txtHostEnterpriseInterCompany = new TextBox();

        /// <summary>
        /// Gestão de Documentos Fiscais tab, laid out like Liberação de Pendências: a group box as
        /// tab content, with the port box before the Api Gateway connection panel.
        /// </summary>
        internal TabItem tabGestaoDocumentosFiscais = new TabItem();
        internal GroupBox gbGestaoDocumentosFiscais = new GroupBox();
        internal CheckBox chkConfigurarGestaoDocumentosFiscais = new CheckBox();
        internal Button btnListarVersoesGestaoDocumentosFiscais = new Button();
        internal TextBox txtVersaoGestaoDocumentosFiscais = new TextBox();
        internal TextBox txtPortaGestaoDocumentosFiscais = new TextBox();
        internal StackPanel pnlConexaoGestaoDocumentosFiscais = new StackPanel();
        internal TextBox txtHostApiGatewayGestaoDocumentosFiscais = new TextBox();
        internal TextBox txtPortaApiGatewayGestaoDocumentosFiscais = new TextBox();

        /// <summary>
        /// Api Gateway tab. pnlBackendsApiGateway holds the Api Enterprise and Rest host and port
        /// boxes. The mTLS controls, including delete buttons created as locals and wired to
        /// ExcluirCrtmTLS_Click and ExcluirKeymTLS_Click, follow chkConfigurarmTLSApiGateway in one
        /// flat list rather than a nested panel.
        /// </summary>
        internal TabItem tabApiGateway = new TabItem();
        internal StackPanel stackPanelApiGateway = new StackPanel();
        internal CheckBox chkConfigurarApiGateway = new CheckBox();
        internal TextBox txtPortaApiGateway = new TextBox();
        internal StackPanel pnlBackendsApiGateway = new StackPanel();
        internal TextBox txtHostApiEnterpriseApiGateway = new TextBox();
        internal TextBox txtPortaApiEnterpriseApiGateway = new TextBox();
        internal TextBox txtHostRestApiGateway = new TextBox();
        internal TextBox txtPortaRestApiGateway = new TextBox();
        internal CheckBox chkConfigurarApiGatewayParaPesquisaProduto = new CheckBox();
        internal CheckBox chkConfigurarApiGatewayParaColetaPreco = new CheckBox();
        internal CheckBox chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto = new CheckBox();
        internal CheckBox chkConfigurarApiGatewayParaPixAPrazo = new CheckBox();
        internal CheckBox chkConfigurarApiGatewayParaConfirmacaoEntrega = new CheckBox();
        internal CheckBox chkConfigurarApiGatewayParaGestaoDocumentosFiscais = new CheckBox();
        internal CheckBox chkConfigurarmTLSApiGateway = new CheckBox();
        internal TextBox txtNomeServidormTLS = new TextBox();
        internal Button btnAdicionarCrtmTLS = new Button();
        internal TextBox txtCrtmTLS = new TextBox();
        internal Button btnAdicionarKeymTLS = new Button();
        internal TextBox txtKeymTLS = new TextBox();

        internal TabItem tabMicrokafka = new TabItem();
        /// <summary>
        /// Typed as a GroupBox and used directly as the Microkafka tab content. It holds two
        /// separate version list buttons and version boxes.
        /// </summary>
        internal GroupBox stackPanelConteudoAbaMicrokafka = new GroupBox();
        internal CheckBox chkConfigurarMicroKafka = new CheckBox();
        internal Button btnListarVersoesMicroKafka = new Button();
        internal TextBox txtVersaoMicrokafka = new TextBox();
        internal Button btnListarVersoesConfigurarMicroKafka = new Button();
        internal TextBox txtVersaoConfigurarMicrokafka = new TextBox();

        /// <summary>
        /// Cassini tab: a group box holding the checkbox and the log day count box, with a Checked
        /// handler attached only to the checkbox.
        /// </summary>
        internal TabItem tabCassini = new TabItem();
        internal GroupBox gbCassini = new GroupBox();
        internal CheckBox chkConfigurarCassini = new CheckBox();
        internal TextBox txtNumeroDiasLogsCassini = new TextBox();

        /// <summary>
        /// The snackbar shares a Grid cell with the main DockPanel and is added after it, so it
        /// draws on top of the tabs. VerticalAlignment.Bottom keeps it at the lower edge instead of
        /// stretching over the page. Its queue receives the save confirmation.
        /// </summary>
        internal Snackbar snackbarMensagens = new Snackbar { MessageQueue = new SnackbarMessageQueue() };

        /// <summary>
        /// Builds each tab in a fixed order: attach handlers, fill the innermost panels, then wrap
        /// them into groups and the tab. A UIElement can have only one parent, so each control must
        /// go into exactly one PreencherPainel, CriarPainel or MontarGrupo call; adding it to a
        /// second parent throws. In the DockPanel, the button row is docked at the bottom and the
        /// tab control, added last, fills the rest through DockPanel's default LastChildFill.
        /// </summary>
        private void InitializeComponent()
        {
            Loaded += Page_Loaded;
            CommandBindings.Add(new CommandBinding(IrParaServidoresLinuxCommand, IrParaServidoresLinux_Executed));

            btnSalvarConfiguracoes.Click += btnSalvarConfiguracoes_Click;
            btnExecutar.Click += btnExecutar_Click;

            // Geral
            txtUsuarioSistema.TextChanged += credenciaisAdministrador_Alteradas;
            txtSenhaSistema.PasswordChanged += credenciaisAdministrador_Alteradas;
            btnTestarCredenciaisAdministrador.Click += btnTestarCredenciaisAdministrador_Click;
            txtHostBanco.TextChanged += campoConexaoBanco_Alterado;
            txtNomeBanco.TextChanged += campoConexaoBanco_Alterado;
            txtUsuarioBanco.TextChanged += campoConexaoBanco_Alterado;
            txtSenhaBanco.PasswordChanged += campoConexaoBanco_Alterado;
            btnTestarConexaoBanco.Click += btnTestarConexaoBanco_Click;
            txtCaminhoBaseImagens.TextChanged += credenciaisAdministrador_Alteradas;
            btnAcessoGalraro.Click += btnAcessoGalraro_Click;

            MontarAba(tabGeral, CriarPainel(
                txtUsuarioSistema,
                txtSenhaSistema,
                btnTestarCredenciaisAdministrador,
                statusCredenciaisAdministrador,
                txtHostBanco,
                txtNomeBanco,
                txtUsuarioBanco,
                txtSenhaBanco,
                btnTestarConexaoBanco,
                statusConexaoBancoWindows,
                statusConexaoBancoLinux,
                txtUrlImagens,
                txtCaminhoBaseImagens,
                chkAtivarBackupGalraroWeb,
                btnAcessoGalraro));

            // Servidores
            chkConfigurarServidorLinux.Checked += chkConfigurarServidorLinux_Checked;
            chkConfigurarServidorLinux.Unchecked += chkConfigurarServidorLinux_Unchecked;
            btnVoltarParaSistemaLinux.Click += VoltarParaSistemaLinux_Click;
            chkUsarConexaoWSL.Checked += chkUsarConexaoWSL_Checked;
            btnSalvarDadosServidorLinux.Click += btnSalvarDadosServidorLinux_Click;
            chkInstalacaoDistribuida.Checked += chkInstalacaoDistribuida_Alterado;
            chkInstalacaoDistribuida.Unchecked += chkInstalacaoDistribuida_Alterado;
            chkConfigurarLimpezaImagensDocker.Checked += chkLimpezaImagensDocker_Checked;
            btnExecutarLinux.Click += btnExecutarLinux_Click;
            btnHardResetLinux.Click += btnHardResetLinux_Click;
            btnListarVersoesReleaseWeb.Click += btnListarVersoesReleaseWeb_Click;
            chkProcessamentoPedidoVendaAssincronoHabilitado.Checked += chkProcessamentoPedidoVendaAssincronoHabilitado_Checked;
            chkProcessamentoPedidoVendaAssincronoHabilitado.Unchecked += chkProcessamentoPedidoVendaAssincronoHabilitado_Unchecked;
            chkConfigurarMongoDbSitesIIS.Checked += chkConfigurarMongoDbSitesIIS_Checked;
            chkConfigurarMongoDbSitesIIS.Unchecked += chkConfigurarMongoDbSitesIIS_Unchecked;

            var linkLiberacaoDePendenciasLinux = new Hyperlink();
            linkLiberacaoDePendenciasLinux.Click += AbrirLiberacaoDePendenciasLinux_Click;
            atualizarAtalhoParaSistemaLinux();

            MontarGrupo(gbConexaoEnterpriseIIS, CriarPainel(
                txtEnderecoIpServidorApiEnterprise,
                txtPortaServidorApiEnterprise));

            MontarGrupo(gbHTTPS, CriarPainel(chkConfigurarSitesComHttps));

            PreencherPainel(stackPanelEnderecoMongoDbSitesIIS,
                txtEnderecoMongoDbSitesIIS,
                txtPortaMongoDbSitesIIS,
                txtUsuarioMongoDbSitesIIS,
                txtSenhaMongoDbSitesIIS);
            PreencherPainel(stackPanelConfigurarMongoDbSitesIIS,
                chkConfigurarMongoDbSitesIIS,
                stackPanelEnderecoMongoDbSitesIIS);
            PreencherPainel(stackPanelDadosAcessoMongoDbSitesIIS,
                stackPanelConfigurarMongoDbSitesIIS);

            MontarAba(tabServidores, CriarPainel(
                txtEnderecoIpServidorAplicacao,
                chkConfigurarServidorLinux,
                btnVoltarParaSistemaLinux,
                chkUsarConexaoWSL,
                txtHostServidorLinux,
                lblAjudaHostServidorLinux,
                txtUsuarioServidorLinux,
                txtSenhaServidorLinux,
                btnSalvarDadosServidorLinux,
                chkInstalacaoDistribuida,
                chkConfigurarLimpezaImagensDocker,
                btnExecutarLinux,
                btnHardResetLinux,
                btnListarVersoesReleaseWeb,
                txtNomeBranch,
                chkBaixarReleaseWeb,
                gbConexaoEnterpriseIIS,
                chkConfigurarOrcWeb,
                chkConfigurarRest,
                chkConfigurarCarrinhoDeCompra,
                chkConfigurarFinanceiro,
                chkConfigurarOrdemDeCompra,
                chkConfigurarLiberarPendencia,
                new TextBlock(linkLiberacaoDePendenciasLinux),
                gbHTTPS,
                chkAtivarLogsPerformance,
                chkProcessamentoPedidoVendaAssincronoHabilitado,
                stackPanelDadosAcessoMongoDbSitesIIS,
                chkConfigurarLBVendas,
                txtLBVendasDominioEmpresa,
                txtLBVendasSubdominioVendas,
                txtLBVendasSubdominioRest,
                txtLBVendasSubdominioSegurancaWeb,
                txtLBVendasAWSKey,
                txtLBVendasAWSSecret,
                txtLBVendasS3NomeBucket,
                txtLBVendasS3Regiao));

            // Api Enterprise
            chkConfigurarEnterprise.Checked += chkConfigurarEnterprise_Checked;
            btnListarVersoesEnterprise.Click += btnListarVersoesEnterprise_Click;
            chkAtivarEventHandlerEnterprise.Checked += configuracaoMicrokafkaEnterprise_Alterada;
            chkAtivarEventHandlerEnterprise.Unchecked += configuracaoMicrokafkaEnterprise_Alterada;
            txtHoraReprocessamentoCustoMedioOnline.TextChanged += txtHoraReprocessamentoCustoMedioOnline_TextChanged_2;
            btnAdicionarCrtItau.Click += SelecionarCrtItau_Click;
            txtCrtItau.TextChanged += txtCrt_TextChanged_1;
            btnAdicionarKeyItau.Click += SelecionarKeyItau_Click;
            txtKeyItau.TextChanged += txtKey_TextChanged;

            var btnExcluirApiKey = new Button();
            btnExcluirApiKey.Click += BtnExcluirApiKey_Click;
            var btnGerarApiKey = new Button();
            btnGerarApiKey.Click += BtnGerarApiKey_Click;
            var btnExcluirCrtItau = new Button();
            btnExcluirCrtItau.Click += ExcluirCrtItau_Click;
            var btnExcluirKeyItau = new Button();
            btnExcluirKeyItau.Click += ExcluirKeyItau_Click;

            MontarGrupo(gbEventHandlerEnterprise, CriarPainel(
                chkAtivarEventHandlerEnterprise,
                txtHostMicrokafkaEnterpriseEventHandler));

            PreencherPainel(stackPanelConteudoAbaApiEnterprise,
                chkConfigurarEnterprise,
                txtVersaoEnterprise,
                btnListarVersoesEnterprise,
                txtTokenAcessoLogsEnterprise,
                gbEventHandlerEnterprise,
                btnExcluirApiKey,
                btnGerarApiKey,
                txtApiKeyWebHookLiquidacaoBoletoTecnoSpeed,
                chkAtivarReprocessamentoCustoMedioOnline,
                txtHoraReprocessamentoCustoMedioOnline,
                txtMinutoReprocessamentoCustoMedioOnline,
                chkAtivarImportacaoAutomaticaXmlDFe,
                txtHoraImportacaoAutomaticaXmlDFe,
                txtMinutoImportacaoAutomaticaXmlDFe,
                txtOidUsuarioImportacaoAutomaticaXmlDFe,
                txtDiretorioXmlImportacaoAutomaticaXmlDFe,
                btnExcluirCrtItau,
                btnAdicionarCrtItau,
                txtCrtItau,
                btnExcluirKeyItau,
                btnAdicionarKeyItau,
                txtKeyItau);

            MontarAba(tabApiEnterprise, stackPanelConteudoAbaApiEnterprise);

            // Central de relatórios
            chkConfigurarCentralDeRelatorios.Checked += chkConfigurarCentralDeRelatorios_Checked;
            btnListarVersoesCentralDeRelatorios.Click += btnListarVersoesCentralDeRelatorios_Click;

            PreencherPainel(pnlConexaoCentralDeRelatorios,
                txtHostEnterpriseCentralDeRelatorios,
                txtPortaEnterpriseCentralDeRelatorios,
                txtHostRestLegadoCentralDeRelatorios,
                txtPortaRestLegadoCentralDeRelatorios);
            PreencherPainel(stackPanelConteudoAbaCentralDeRelatorios,
                chkConfigurarCentralDeRelatorios,
                btnListarVersoesCentralDeRelatorios,
                txtVersaoCentralDeRelatorios,
                pnlConexaoCentralDeRelatorios);

            MontarAba(tabCentralDeRelatorios, stackPanelConteudoAbaCentralDeRelatorios);

            // Central de cadastros
            btnListarVersoesCentralDeCadastros.Click += btnListarVersoesCentralDeCadastros_Click;

            PreencherPainel(pnlConexaoCentralDeCadastros,
                txtHostEnterpriseCentralDeCadastros,
                chkHostEnterpriseCentralDeCadastrosUsaHttps);
            PreencherPainel(stackPanelConteudoAbaCentralDeCadastros,
                chkConfigurarCentralDeCadastros,
                btnListarVersoesCentralDeCadastros,
                txtVersaoCentralDeCadastros,
                pnlConexaoCentralDeCadastros);

            MontarAba(tabCentralDeCadastros, stackPanelConteudoAbaCentralDeCadastros);

            // Liberação de pendências
            btnListarVersoesLiberacaoDePendencias.Click += btnListarVersoesLiberacaoDePendencias_Click;

            PreencherPainel(pnlConexaoLiberacaoDePendencias,
                txtHostEnterpriseLiberacaoDePendencias,
                chkHostEnterpriseLiberacaoDePendenciasUsaHttps);
            MontarGrupo(gbLiberacaoDePendencias, CriarPainel(
                chkConfigurarLiberacaoDePendencias,
                btnListarVersoesLiberacaoDePendencias,
                txtVersaoLiberacaoDePendencias,
                txtPortaLiberacaoDePendencias,
                pnlConexaoLiberacaoDePendencias));

            MontarAba(tabLiberacaoDePendencias, gbLiberacaoDePendencias);

            // Whatsapp
            chkConfigurarLorlaVo.Checked += chkConfigurarLorlaVo_Checked;
            chkConfigurarLorlaVo.Unchecked += chkConfigurarLorlaVo_Checked;
            cmbLorlaVo.SelectionChanged += cmbLorlaVo_SelectionChanged;
            btnListarVersoesMuWhatsapp.Click += btnListarVersoesLorlaVo_Click;
            chkAtivarDisparoAutomaticoMensageria.Checked += chkAtivarDisparoAutomaticoMensageria_Checked;
            chkAtivarDisparoAutomaticoMensageria.Unchecked += chkAtivarDisparoAutomaticoMensageria_Checked;
            txtDiasVencimentoContasAReceberAVencer.TextChanged += txtContasAReceberAVencer_TextChanged;
            dtpDataInicioContasAReceberAVencer.SelectedDateChanged += dtpDataInicioContasAReceberAVencer_SelectedDateChanged;
            txtHoraContasAReceberAVencer.TextChanged += txtContasAReceberAVencer_TextChanged;
            txtMinutoContasAReceberAVencer.TextChanged += txtContasAReceberAVencer_TextChanged;
            btnHardResetLorlaVo.Click += btnHardResetLorlaVo_Click;
            btnListarVersoesWhatsappBot.Click += btnListarVersoesWhatsappBot_Click;

            cmbLorlaVo.Items.Add(new ComboBoxItem { Tag = "api", Content = "api" });
            cmbLorlaVo.Items.Add(new ComboBoxItem { Tag = "bot", Content = "bot" });
            PreencherPainel(stackPanelEscolhaLorlaVo, cmbLorlaVo);

            MontarGrupo(grpContasAReceberAVencer, CriarPainel(
                chkAtivarContasAReceberAVencer,
                txtDiasVencimentoContasAReceberAVencer,
                dtpDataInicioContasAReceberAVencer,
                txtHoraContasAReceberAVencer,
                txtMinutoContasAReceberAVencer,
                lblAvisoSilencioContasAReceberAVencer,
                lblValidacaoContasAReceberAVencer));

            PreencherPainel(stackPanelConteudoAbaLorlaVoApi,
                chkConfigurarLorlaVoApi,
                btnListarVersoesMuWhatsapp,
                txtVersaoLorlaVo,
                chkAtivarEncerramentoWhatsapp,
                chkAtivarDisparoAutomaticoMensageria,
                chkAtivarDisparoAutomaticoAniversariantes,
                grpContasAReceberAVencer,
                btnHardResetLorlaVo);
            PreencherPainel(stackPanelLorlaVoApi, stackPanelConteudoAbaLorlaVoApi);

            PreencherPainel(pnlConexaoWhatsappBot,
                txtHostApiEnterpriseWhatsappBot,
                txtPortaApiEnterpriseWhatsappBot,
                txtHostMicrokafkaWhatsappBot,
                txtUsuarioApiEnterpriseWhatsappBot,
                txtSenhaApiEnterpriseWhatsappBot);
            PreencherPainel(stackPanelLorlaVoBot,
                chkConfigurarWhatsappBot,
                btnListarVersoesWhatsappBot,
                txtVersaoWhatsappBot,
                cmbNavegadorWhatsappBot,
                cmbInterfaceWhatsappBot,
                txtDiretorioLogsWhatsappBot,
                pnlConexaoWhatsappBot);

            MontarAba(tabLorlaVo, CriarPainel(
                chkConfigurarLorlaVo,
                stackPanelEscolhaLorlaVo,
                stackPanelLorlaVoApi,
                stackPanelLorlaVoBot));

            // Coleta de preço
            btnListarVersoesColetaDePreco.Click += btnListarVersoesColetaDePreco_Click;

            PreencherPainel(pnlConexaoColetaPreco,
                txtHostApiGatewayColetaDePreco,
                txtPortaApiGatewayColetaDePreco);
            PreencherPainel(stackPanelConteudoAbaColetaDePreco,
                chkConfigurarColetaDePreco,
                btnListarVersoesColetaDePreco,
                txtVersaoColetaDePreco,
                txtUsuarioColetaPreco,
                txtSenhaColetaPreco,
                pnlConexaoColetaPreco,
                chkAtivarAgendamentoPeriodicoColetaPreco,
                txtHoraAgendamentoColetaPreco);

            MontarAba(tabColetaDePreco, stackPanelConteudoAbaColetaDePreco);

            // Pesquisa de produto
            btnListarVersoesPesquisaProduto.Click += btnListarVersoesPesquisaProduto_Click;
            txtHostApiGatewayPesquisaProduto.TextChanged += txtHostApiGatewayPesquisaProduto_TextChanged;
            txtPortaApiGatewayPesquisaProduto.TextChanged += txtPortaApiGatewayPesquisaProduto_TextChanged;

            PreencherPainel(pnlConexaoPesquisaProduto,
                txtHostApiGatewayPesquisaProduto,
                txtPortaApiGatewayPesquisaProduto);
            PreencherPainel(stackPanelConteudoAbaPesquisaProduto,
                chkConfigurarPesquisaProduto,
                btnListarVersoesPesquisaProduto,
                txtVersaoPesquisaDeProduto,
                pnlConexaoPesquisaProduto);

            MontarAba(tabPesquisaProduto, stackPanelConteudoAbaPesquisaProduto);

            // Configurações web e monitor WMS
            btnListarVersoesConfiguracoesWeb.Click += btnListarVersoesConfiguracoesWeb_Click;

            MontarGrupo(gbConfiguracoesWeb, CriarPainel(
                chkConfigurarConfiguracoesWeb,
                btnListarVersoesConfiguracoesWeb,
                txtVersaoConfiguracoesWeb));

            MontarAba(tabConfiguracoesWeb, CriarPainel(
                gbConfiguracoesWeb,
                chkConfigurarMonitorWMS,
                txtVersaoMonitorWMS,
                txtHostBancoWMS,
                txtNomeBancoWMS,
                txtUsuarioBancoWMS,
                txtSenhaBancoWMS,
                txtEnderecoHostRestMonitorWMS,
                txtPortaRestMonitorWMS,
                txtUsuarioApiRestMonitorWMS,
                txtSenhaApiRestMonitorWMS,
                txtEnderecoHostApiEnterpriseMonitorWMS));

            // Monitor frete rápido
            PreencherPainel(pnlConexaoMicrokafkaFreteRapido, txtHostMicrokafkaMonitorFreteRapido);
            MontarGrupo(stackPanelConteudoAbaMonitorFreteRapido, CriarPainel(
                chkConfigurarMonitorFreteRapido,
                txtVersaoMonitorFreteRapido,
                txtHostFreteRapido,
                chkApiMonitorFreteRapidoEhHTTPS,
                txtPortaFreteRapido,
                pnlConexaoMicrokafkaFreteRapido));

            MontarAba(tabMonitorFreteRapido, stackPanelConteudoAbaMonitorFreteRapido);

            // Intercompany
            btnListarVersoesIntercompany.Click += btnListarVersoesIntercompany_Click;

            PreencherPainel(pnlConexaoIntercompany, txtHostEnterpriseInterCompany);
            PreencherPainel(stackPanelConteudoAbaIntercompany,
                chkConfigurarIntercompany,
                btnListarVersoesIntercompany,
                txtVersaoIntercompany,
                pnlConexaoIntercompany);

            MontarAba(tabIntercompany, stackPanelConteudoAbaIntercompany);

            // Gestão de documentos fiscais
            btnListarVersoesGestaoDocumentosFiscais.Click += btnListarVersoesGestaoDocumentosFiscais_Click;

            PreencherPainel(pnlConexaoGestaoDocumentosFiscais,
                txtHostApiGatewayGestaoDocumentosFiscais,
                txtPortaApiGatewayGestaoDocumentosFiscais);
            MontarGrupo(gbGestaoDocumentosFiscais, CriarPainel(
                chkConfigurarGestaoDocumentosFiscais,
                btnListarVersoesGestaoDocumentosFiscais,
                txtVersaoGestaoDocumentosFiscais,
                txtPortaGestaoDocumentosFiscais,
                pnlConexaoGestaoDocumentosFiscais));

            MontarAba(tabGestaoDocumentosFiscais, gbGestaoDocumentosFiscais);

            // Api Gateway
            chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto.Checked += chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto_Checked;
            chkConfigurarApiGatewayParaPixAPrazo.Checked += chkConfigurarApiGatewayParaPixAPrazo_Checked;
            chkConfigurarmTLSApiGateway.Checked += chkConfigurarmtlsApiGateway_Checked;
            chkConfigurarmTLSApiGateway.Unchecked += chkConfigurarmtlsApiGateway_Unchecked;
            btnAdicionarCrtmTLS.Click += SelecionarCrtmTLS_Click;
            txtCrtmTLS.TextChanged += txtCrt_TextChanged_1;
            btnAdicionarKeymTLS.Click += SelecionarKeymTLS_Click;
            txtKeymTLS.TextChanged += txtKey_TextChanged;

            var btnExcluirCrtmTLS = new Button();
            btnExcluirCrtmTLS.Click += ExcluirCrtmTLS_Click;
            var btnExcluirKeymTLS = new Button();
            btnExcluirKeymTLS.Click += ExcluirKeymTLS_Click;

            PreencherPainel(pnlBackendsApiGateway,
                txtHostApiEnterpriseApiGateway,
                txtPortaApiEnterpriseApiGateway,
                txtHostRestApiGateway,
                txtPortaRestApiGateway);
            PreencherPainel(stackPanelApiGateway,
                chkConfigurarApiGateway,
                txtPortaApiGateway,
                pnlBackendsApiGateway,
                chkConfigurarApiGatewayParaPesquisaProduto,
                chkConfigurarApiGatewayParaColetaPreco,
                chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto,
                chkConfigurarApiGatewayParaPixAPrazo,
                chkConfigurarApiGatewayParaConfirmacaoEntrega,
                chkConfigurarApiGatewayParaGestaoDocumentosFiscais,
                chkConfigurarmTLSApiGateway,
                txtNomeServidormTLS,
                btnExcluirCrtmTLS,
                btnAdicionarCrtmTLS,
                txtCrtmTLS,
                btnExcluirKeymTLS,
                btnAdicionarKeymTLS,
                txtKeymTLS);

            MontarAba(tabApiGateway, stackPanelApiGateway);

            // Microkafka
            chkConfigurarMicroKafka.Checked += configuracaoMicrokafkaEnterprise_Alterada;
            chkConfigurarMicroKafka.Unchecked += configuracaoMicrokafkaEnterprise_Alterada;
            btnListarVersoesMicroKafka.Click += btnListarVersoesMicroKafka_Click;
            btnListarVersoesConfigurarMicroKafka.Click += btnListarVersoesConfigurarMicroKafka_Click;

            MontarGrupo(stackPanelConteudoAbaMicrokafka, CriarPainel(
                chkConfigurarMicroKafka,
                btnListarVersoesMicroKafka,
                txtVersaoMicrokafka,
                btnListarVersoesConfigurarMicroKafka,
                txtVersaoConfigurarMicrokafka));

            MontarAba(tabMicrokafka, stackPanelConteudoAbaMicrokafka);

            // Cassini
            chkConfigurarCassini.Checked += chkConfigurarCassini_Checked;

            MontarGrupo(gbCassini, CriarPainel(
                chkConfigurarCassini,
                txtNumeroDiasLogsCassini));

            MontarAba(tabCassini, gbCassini);

            abasConfiguracao.Items.Add(tabGeral);
            abasConfiguracao.Items.Add(tabServidores);
            abasConfiguracao.Items.Add(tabApiEnterprise);
            abasConfiguracao.Items.Add(tabCentralDeRelatorios);
            abasConfiguracao.Items.Add(tabCentralDeCadastros);
            abasConfiguracao.Items.Add(tabLiberacaoDePendencias);
            abasConfiguracao.Items.Add(tabLorlaVo);
            abasConfiguracao.Items.Add(tabColetaDePreco);
            abasConfiguracao.Items.Add(tabPesquisaProduto);
            abasConfiguracao.Items.Add(tabConfiguracoesWeb);
            abasConfiguracao.Items.Add(tabMonitorFreteRapido);
            abasConfiguracao.Items.Add(tabIntercompany);
            abasConfiguracao.Items.Add(tabGestaoDocumentosFiscais);
            abasConfiguracao.Items.Add(tabApiGateway);
            abasConfiguracao.Items.Add(tabMicrokafka);
            abasConfiguracao.Items.Add(tabCassini);

            var painelBotoes = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            painelBotoes.Children.Add(btnSalvarConfiguracoes);
            painelBotoes.Children.Add(btnExecutar);

            var painelPrincipal = new DockPanel();
            DockPanel.SetDock(painelBotoes, Dock.Bottom);
            painelPrincipal.Children.Add(painelBotoes);
            painelPrincipal.Children.Add(abasConfiguracao);

            snackbarMensagens.VerticalAlignment = VerticalAlignment.Bottom;

            var raiz = new Grid();
            raiz.Children.Add(painelPrincipal);
            raiz.Children.Add(snackbarMensagens);

            Content = raiz;
        }

        /// <summary>
        /// Adds the elements to the panel in argument order, which in a StackPanel is the
        /// top-to-bottom order on screen. It returns the same panel, so calls can be nested, and
        /// the generic type keeps the caller's concrete panel type. An empty argument list leaves
        /// the panel unchanged.
        /// </summary>
        private static T PreencherPainel<T>(T painel, params UIElement[] elementos) where T : Panel
        {
            foreach (var elemento in elementos)
            {
                // Children.Add appends after any children already present, so calling this twice
                // on one panel stacks both lists rather than replacing the first.
                painel.Children.Add(elemento);
            }

            return painel;
        }

        /// <summary>
        /// Creates a new StackPanel, which is vertical by default, and fills it. Used wherever a
        /// group or tab needs content that is not one of the named panel fields.
        /// </summary>
        private static StackPanel CriarPainel(params UIElement[] elementos)
        {
            return PreencherPainel(new StackPanel(), elementos);
        }

        private static void MontarGrupo(GroupBox grupo, UIElement conteudo)
        {
            // A GroupBox shows a single Content, so this replaces anything assigned before. That
            // is why every caller passes one panel built by CriarPainel.
            grupo.Content = conteudo;
        }

        private static void MontarAba(TabItem aba, UIElement conteudo)
        {
            // Wrapping the content in a ScrollViewer lets long tabs such as Servidores scroll.
            // With Auto, the vertical scroll bar appears only when the content is taller than the
            // visible area.
            aba.Content = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = conteudo
            };
        }
    }
}
