/*
 * Connects the page's markup to this class by storing each named control in a field and attaching
 * its event handlers, one connection id at a time. While the markup loads, the XAML loader calls
 * Connect once for every id it assigns to an element and passes that element as target. Each case
 * casts the target to its control type and stores it in a field declared in the partial class, and
 * some cases also subscribe a handler. The database-connection, Linux-server, per-service tab,
 * certificate and message controls all reach the page's other methods through this one switch.
 * Several handlers serve more than one control, and ten tabs send their selection to one method,
 * so those handlers must tell their callers apart by sender or by the event's source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using MaterialDesignThemes.Wpf;

namespace SelsaTro.Views
{
   public partial class TelaPadraoPage : Page, IComponentConnector
   {
        /// <summary>
        /// Implemented explicitly, so it can only be reached through the IComponentConnector
        /// interface and is not a public member of the page. Each case number must match the id the
        /// loaded markup gives that element. If an element changes type or the numbering shifts,
        /// the cast in its case throws InvalidCastException, or a field ends up holding a different
        /// control of the same type. Handlers are attached in id order, so any handler that runs
        /// before loading finishes can still find the fields of higher ids null.
        /// </summary>
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Nothing guards against an id arriving twice: a repeated id would overwrite its field
            // and add each += subscription again, and that handler would then run twice per event.
            switch (connectionId)
            {
                // Id 1 is the page itself, so no field is stored and only Loaded is attached.
                // Loaded is raised after loading completes, so by then every field assigned in the
                // cases below is already set.
                case 1:
                    ((TelaPadraoPage)target).Loaded += Page_Loaded;
                    break;
                // The tab control is only stored. Tab changes are handled on the individual
                // TabItems from id 31 onward, not on this control.
                case 2:
                    abasConfiguracao = (TabControl)target;
                    break;
                case 3:
                    btnCancelar = (Button)target;
                    btnCancelar.Click += btnCancelar_Click;
                    break;
                // Saving and running are separate buttons with separate handlers. Neither is
                // disabled here, so their handlers must check the form's state themselves.
                case 4:
                    btnSalvarConfiguracoes = (Button)target;
                    btnSalvarConfiguracoes.Click += btnSalvarConfiguracoes_Click;
                    break;
                case 5:
                    btnExecutar = (Button)target;
                    btnExecutar.Click += btnExecutar_Click;
                    break;
                case 6:
                    txtUsuarioSistema = (TextBox)target;
                    break;
                // A PasswordBox exposes its content through Password, not Text. Code that reads
                // the system password must use that property.
                case 7:
                    txtSenhaSistema = (PasswordBox)target;
                    break;
                // One method handles TextChanged for the host, database-name and user boxes and
                // PasswordChanged for the password box. For one method group to fit both
                // TextChangedEventHandler and RoutedEventHandler, its second parameter must be
                // RoutedEventArgs, which TextChangedEventArgs derives from. As a result, any edit
                // to these four connection fields runs the same code.
                case 8:
                    txtHostBanco = (TextBox)target;
                    txtHostBanco.TextChanged += campoConexaoBanco_Alterado;
                    break;
                case 9:
                    txtNomeBanco = (TextBox)target;
                    txtNomeBanco.TextChanged += campoConexaoBanco_Alterado;
                    break;
                case 10:
                    txtUsuarioBanco = (TextBox)target;
                    txtUsuarioBanco.TextChanged += campoConexaoBanco_Alterado;
                    break;
                // Completes the set of four connection inputs. A PasswordBox raises
                // PasswordChanged rather than TextChanged, which is why this case uses a different
                // event from the three cases above.
                case 11:
                    txtSenhaBanco = (PasswordBox)target;
                    txtSenhaBanco.PasswordChanged += campoConexaoBanco_Alterado;
                    break;
                // The test button is the only control in this group with a Click handler. The two
                // status borders after it carry no handlers, so other methods change their look
                // directly through these fields.
                case 12:
                    btnTestarConexaoBanco = (Button)target;
                    btnTestarConexaoBanco.Click += btnTestarConexaoBanco_Click;
                    break;
                case 13:
                    statusConexaoBancoWindows = (Border)target;
                    break;
                case 14:
                    statusConexaoBancoLinux = (Border)target;
                    break;
                case 15:
                    txtUrlImagens = (TextBox)target;
                    break;
                // The image URL, base path and the two checkboxes after this one have no handlers.
                // Their values are only seen when other code reads Text or IsChecked.
                case 16:
                    txtCaminhoBaseImagens = (TextBox)target;
                    break;
                case 17:
                    chkAtivarBackupGalraroWeb = (CheckBox)target;
                    break;
                case 18:
                    chkBaixarReleaseWeb = (CheckBox)target;
                    break;
                case 19:
                    txtEnderecoIpServidorAplicacao = (TextBox)target;
                    break;
                // This checkbox gets three handlers. Click fires only when the user clicks or
                // presses the box, while Checked and Unchecked also fire when code sets IsChecked.
                // Code that sets IsChecked therefore runs the state handlers but not the Click
                // one.
                case 20:
                    chkConfigurarServidorLinux = (CheckBox)target;
                    chkConfigurarServidorLinux.Click += chkConfigurarServidorLinux_Click;
                    chkConfigurarServidorLinux.Checked += chkConfigurarServidorLinux_Checked;
                    chkConfigurarServidorLinux.Unchecked += chkConfigurarServidorLinux_Unchecked;
                    break;
                // Only Checked is handled, so clearing this box runs no code from this page.
                case 21:
                    chkUsarConexaoWSL = (CheckBox)target;
                    chkUsarConexaoWSL.Checked += chkUsarConexaoWSL_Checked;
                    break;
                case 22:
                    txtHostServidorLinux = (TextBox)target;
                    break;
                // Stored as a TextBlock, so other methods can change the help text shown next to
                // the Linux host field.
                case 23:
                    lblAjudaHostServidorLinux = (TextBlock)target;
                    break;
                case 24:
                    txtUsuarioServidorLinux = (TextBox)target;
                    break;
                // The Linux password is a PasswordBox with no handler. Only the save button below
                // reacts to this group of fields.
                case 25:
                    txtSenhaServidorLinux = (PasswordBox)target;
                    break;
                case 26:
                    btnSalvarDadosServidorLinux = (Button)target;
                    btnSalvarDadosServidorLinux.Click += btnSalvarDadosServidorLinux_Click;
                    break;
                // Checked and Unchecked go to the same handler, so it runs on every toggle and
                // must read IsChecked to learn which way the box moved.
                case 27:
                    chkInstalacaoDistribuida = (CheckBox)target;
                    chkInstalacaoDistribuida.Checked += chkInstalacaoDistribuida_Alterado;
                    chkInstalacaoDistribuida.Unchecked += chkInstalacaoDistribuida_Alterado;
                    break;
                // Only Checked is handled here as well. Clearing the box does not undo whatever
                // the Checked handler did.
                case 28:
                    chkConfigurarLimpezaImagensDocker = (CheckBox)target;
                    chkConfigurarLimpezaImagensDocker.Checked += chkLimpezaImagensDocker_Checked;
                    break;
                // The two Linux action buttons have separate handlers and are both kept in fields,
                // so other methods can enable, disable or hide them.
                case 29:
                    btnExecutarLinux = (Button)target;
                    btnExecutarLinux.Click += btnExecutarLinux_Click;
                    break;
                case 30:
                    btnHardResetLinux = (Button)target;
                    btnHardResetLinux.Click += btnHardResetLinux_Click;
                    break;
                // Selector.SelectedEvent is the routed event a TabItem raises when it becomes the
                // selected tab. Adding the handler on the item itself makes that item the sender.
                // The same OnAbaSelecionada is added to ten tab items (ids 31, 68, 109, 118, 129,
                // 142, 150, 158, 170 and 196), so it must use sender to know which tab was chosen.
                // The event bubbles, so a ComboBoxItem selected inside one of these tabs also
                // reaches the handler, with that item as OriginalSource.
                case 31:
                    tabServicosIIS = (TabItem)target;
                    tabServicosIIS.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(OnAbaSelecionada));
                    break;
                case 32:
                    btnListarVersoesReleaseWeb = (Button)target;
                    btnListarVersoesReleaseWeb.Click += btnListarVersoesReleaseWeb_Click;
                    break;
                case 33:
                    txtNomeBranch = (TextBox)target;
                    break;
                // Group boxes such as this one and gbHTTPS are stored without handlers, so other
                // methods can show, hide or enable a whole group at once.
                case 34:
                    gbConexaoEnterpriseIIS = (GroupBox)target;
                    break;
                case 35:
                    txtEnderecoIpServidorApiEnterprise = (TextBox)target;
                    break;
                case 36:
                    txtPortaServidorApiEnterprise = (TextBox)target;
                    break;
                // The site checkboxes from id 37 to id 46 carry no handlers. Their states are only
                // seen when other code reads IsChecked.
                case 37:
                    chkConfigurarOrcWeb = (CheckBox)target;
                    break;
                case 38:
                    chkConfigurarRest = (CheckBox)target;
                    break;
                case 39:
                    chkConfigurarAuthServer = (CheckBox)target;
                    break;
                case 40:
                    chkConfigurarSegurancaWeb = (CheckBox)target;
                    break;
                case 41:
                    chkConfigurarCarrinhoDeCompra = (CheckBox)target;
                    break;
                case 42:
                    chkConfigurarFinanceiro = (CheckBox)target;
                    break;
                case 43:
                    chkConfigurarOrdemDeCompra = (CheckBox)target;
                    break;
                case 44:
                    chkConfigurarLiberarPendencia = (CheckBox)target;
                    break;
                case 45:
                    chkConfigurarImagensProdutos = (CheckBox)target;
                    break;
                case 46:
                    chkConfigurarResourceServer = (CheckBox)target;
                    break;
                case 47:
                    gbHTTPS = (GroupBox)target;
                    break;
                case 48:
                    chkConfigurarSitesComHttps = (CheckBox)target;
                    break;
                // The performance-log box has no handler, unlike the box after it, which gets one
                // handler for Checked and a different one for Unchecked.
                case 49:
                    chkAtivarLogsPerformance = (CheckBox)target;
                    break;
                case 50:
                    chkProcessamentoPedidoVendaAssincronoHabilitado = (CheckBox)target;
                    chkProcessamentoPedidoVendaAssincronoHabilitado.Checked += chkProcessamentoPedidoVendaAssincronoHabilitado_Checked;
                    chkProcessamentoPedidoVendaAssincronoHabilitado.Unchecked += chkProcessamentoPedidoVendaAssincronoHabilitado_Unchecked;
                    break;
                // The three panels at ids 51, 52 and 54 are only stored, while the checkbox at id
                // 53 gets separate Checked and Unchecked handlers. Any panel state those handlers
                // set therefore follows both directions of the box.
                case 51:
                    stackPanelDadosAcessoMongoDbSitesIIS = (StackPanel)target;
                    break;
                case 52:
                    stackPanelConfigurarMongoDbSitesIIS = (StackPanel)target;
                    break;
                case 53:
                    chkConfigurarMongoDbSitesIIS = (CheckBox)target;
                    chkConfigurarMongoDbSitesIIS.Checked += chkConfigurarMongoDbSitesIIS_Checked;
                    chkConfigurarMongoDbSitesIIS.Unchecked += chkConfigurarMongoDbSitesIIS_Unchecked;
                    break;
                case 54:
                    stackPanelEnderecoMongoDbSitesIIS = (StackPanel)target;
                    break;
                case 55:
                    txtEnderecoMongoDbSitesIIS = (TextBox)target;
                    break;
                case 56:
                    txtPortaMongoDbSitesIIS = (TextBox)target;
                    break;
                case 57:
                    txtUsuarioMongoDbSitesIIS = (TextBox)target;
                    break;
                // The database password for the sites is a PasswordBox and is read through
                // Password.
                case 58:
                    txtSenhaMongoDbSitesIIS = (PasswordBox)target;
                    break;
                // The sales group from id 59 to id 67 has no handlers at all. Its checkbox does
                // not change the other fields here, so any link between them lives in other
                // methods.
                case 59:
                    chkConfigurarLBVendas = (CheckBox)target;
                    break;
                case 60:
                    txtLBVendasDominioEmpresa = (TextBox)target;
                    break;
                case 61:
                    txtLBVendasSubdominioVendas = (TextBox)target;
                    break;
                case 62:
                    txtLBVendasSubdominioRest = (TextBox)target;
                    break;
                case 63:
                    txtLBVendasSubdominioSegurancaWeb = (TextBox)target;
                    break;
                case 64:
                    txtLBVendasAWSKey = (TextBox)target;
                    break;
                // The secret key is a PasswordBox, unlike the key box before it, so the two are
                // read through different properties.
                case 65:
                    txtLBVendasAWSSecret = (PasswordBox)target;
                    break;
                case 66:
                    txtLBVendasS3NomeBucket = (TextBox)target;
                    break;
                case 67:
                    txtLBVendasS3Regiao = (TextBox)target;
                    break;
                // This is the second of the ten tabs wired to OnAbaSelecionada.
                case 68:
                    tabApiEnterprise = (TabItem)target;
                    tabApiEnterprise.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(OnAbaSelecionada));
                    break;
                case 69:
                    stackPanelConteudoAbaApiEnterprise = (StackPanel)target;
                    break;
                // Only Checked is handled, so clearing the box runs nothing from here.
                case 70:
                    chkConfigurarEnterprise = (CheckBox)target;
                    chkConfigurarEnterprise.Checked += chkConfigurarEnterprise_Checked;
                    break;
                case 71:
                    txtVersaoEnterprise = (TextBox)target;
                    break;
                case 72:
                    btnListarVersoesEnterprise = (Button)target;
                    btnListarVersoesEnterprise.Click += btnListarVersoesEnterprise_Click;
                    break;
                // The access token is a PasswordBox, so its value is not in a Text property.
                case 73:
                    txtTokenAcessoLogsEnterprise = (PasswordBox)target;
                    break;
                case 74:
                    chkAtivarEventHandlerEnterprise = (CheckBox)target;
                    break;
                case 75:
                    txtHostMicrokafkaEnterpriseEventHandler = (TextBox)target;
                    break;
                // Buttons 76 and 77, and likewise 82, 85, 103 and 106, are never stored in a
                // field. Only their Click handler is attached, so no other code can reach the
                // button itself.
                case 76:
                    ((Button)target).Click += BtnExcluirApiKey_Click;
                    break;
                case 77:
                    ((Button)target).Click += BtnGerarApiKey_Click;
                    break;
                case 78:
                    txtApiKeyWebHookLiquidacaoBoletoTecnoSpeed = (TextBox)target;
                    break;
                case 79:
                    chkAtivarReprocessamentoCustoMedioOnline = (CheckBox)target;
                    break;
                // Only the hour box reacts to typing. The minute box at id 81 has no handler, so
                // edits to it are seen only when other code reads it.
                case 80:
                    txtHoraReprocessamentoCustoMedioOnline = (TextBox)target;
                    txtHoraReprocessamentoCustoMedioOnline.TextChanged += txtHoraReprocessamentoCustoMedioOnline_TextChanged_2;
                    break;
                // Each certificate or key file has a remove button, a select button and a text
                // box. The group from id 82 to id 87 mirrors the mTLS group from id 103 to id 108,
                // with its own Click handlers per button.
                case 81:
                    txtMinutoReprocessamentoCustoMedioOnline = (TextBox)target;
                    break;
                case 82:
                    ((Button)target).Click += ExcluirCrtItau_Click;
                    break;
                case 83:
                    btnAdicionarCrtItau = (Button)target;
                    btnAdicionarCrtItau.Click += SelecionarCrtItau_Click;
                    break;
                // The same txtCrt_TextChanged_1 is attached to this box and to txtCrtmTLS at id
                // 105, so it must use sender to know which certificate box changed.
                case 84:
                    txtCrtItau = (TextBox)target;
                    txtCrtItau.TextChanged += txtCrt_TextChanged_1;
                    break;
                case 85:
                    ((Button)target).Click += ExcluirKeyItau_Click;
                    break;
                case 86:
                    btnAdicionarKeyItau = (Button)target;
                    btnAdicionarKeyItau.Click += SelecionarKeyItau_Click;
                    break;
                // txtKey_TextChanged is shared with txtKeymTLS at id 108 in the same way, and it
                // too must rely on sender.
                case 87:
                    txtKeyItau = (TextBox)target;
                    txtKeyItau.TextChanged += txtKey_TextChanged;
                    break;
                // Every warning field of this kind is cast to ContentControl, so the markup
                // element can be a Label or any other ContentControl, and they are all used
                // through the same API.
                case 88:
                    lblAvisoServidorLinuxNaoConfiguradoApiEnterprise = (ContentControl)target;
                    break;
                case 89:
                    stackPanelApiGateway = (StackPanel)target;
                    break;
                // The gateway checkbox, the port box and the host and port fields up to id 96 have
                // no handlers.
                case 90:
                    chkConfigurarApiGateway = (CheckBox)target;
                    break;
                case 91:
                    txtPortaApiGateway = (TextBox)target;
                    break;
                case 92:
                    pnlBackendsApiGateway = (StackPanel)target;
                    break;
                case 93:
                    txtHostApiEnterpriseApiGateway = (TextBox)target;
                    break;
                case 94:
                    txtPortaApiEnterpriseApiGateway = (TextBox)target;
                    break;
                case 95:
                    txtHostRestApiGateway = (TextBox)target;
                    break;
                case 96:
                    txtPortaRestApiGateway = (TextBox)target;
                    break;
                case 97:
                    chkConfigurarApiGatewayParaPesquisaProduto = (CheckBox)target;
                    break;
                case 98:
                    chkConfigurarApiGatewayParaColetaPreco = (CheckBox)target;
                    break;
                // The two gateway options at ids 99 and 100 handle only Checked, so unchecking
                // them triggers nothing here.
                case 99:
                    chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto = (CheckBox)target;
                    chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto.Checked += chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto_Checked;
                    break;
                case 100:
                    chkConfigurarApiGatewayParaPixAPrazo = (CheckBox)target;
                    chkConfigurarApiGatewayParaPixAPrazo.Checked += chkConfigurarApiGatewayParaPixAPrazo_Checked;
                    break;
                // The mTLS box has distinct Checked and Unchecked handlers, so both directions of
                // the toggle run code.
                case 101:
                    chkConfigurarmTLSApiGateway = (CheckBox)target;
                    chkConfigurarmTLSApiGateway.Checked += chkConfigurarmtlsApiGateway_Checked;
                    chkConfigurarmTLSApiGateway.Unchecked += chkConfigurarmtlsApiGateway_Unchecked;
                    break;
                case 102:
                    txtNomeServidormTLS = (TextBox)target;
                    break;
                case 103:
                    ((Button)target).Click += ExcluirCrtmTLS_Click;
                    break;
                case 104:
                    btnAdicionarCrtmTLS = (Button)target;
                    btnAdicionarCrtmTLS.Click += SelecionarCrtmTLS_Click;
                    break;
                // This box shares its handler with txtCrtItau at id 84, so a change in either one
                // runs the same code.
                case 105:
                    txtCrtmTLS = (TextBox)target;
                    txtCrtmTLS.TextChanged += txtCrt_TextChanged_1;
                    break;
                case 106:
                    ((Button)target).Click += ExcluirKeymTLS_Click;
                    break;
                case 107:
                    btnAdicionarKeymTLS = (Button)target;
                    btnAdicionarKeymTLS.Click += SelecionarKeymTLS_Click;
                    break;
                // This box shares its handler with txtKeyItau at id 87.
                case 108:
                    txtKeymTLS = (TextBox)target;
                    txtKeymTLS.TextChanged += txtKey_TextChanged;
                    break;
                // This tab and the ones at ids 118, 129, 142, 150, 158, 170 and 196 follow the
                // same pattern as id 31: each tab item is stored, and its selection is routed to
                // OnAbaSelecionada.
                case 109:
                    tabCentralDeCadastros = (TabItem)target;
                    tabCentralDeCadastros.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(OnAbaSelecionada));
                    break;
                case 110:
                    stackPanelConteudoAbaCentralDeCadastros = (StackPanel)target;
                    break;
                case 111:
                    chkConfigurarCentralDeCadastros = (CheckBox)target;
                    break;
                case 112:
                    btnListarVersoesCentralDeCadastros = (Button)target;
                    btnListarVersoesCentralDeCadastros.Click += btnListarVersoesCentralDeCadastros_Click;
                    break;
                case 113:
                    txtVersaoCentralDeCadastros = (TextBox)target;
                    break;
                case 114:
                    pnlConexaoCentralDeCadastros = (StackPanel)target;
                    break;
                case 115:
                    txtHostEnterpriseCentralDeCadastros = (TextBox)target;
                    break;
                case 116:
                    // A plain checkbox with no handler. Its IsChecked is read whenever other code
                    // needs it.
                    chkHostEnterpriseCentralDeCadastrosUsaHttps = (CheckBox)target;
                    break;
                case 117:
                    lblAvisoServidorLinuxNaoConfiguradoCentralDeCadastros = (ContentControl)target;
                    break;
                case 118:
                    tabCentralDeRelatorios = (TabItem)target;
                    tabCentralDeRelatorios.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(OnAbaSelecionada));
                    break;
                case 119:
                    stackPanelConteudoAbaCentralDeRelatorios = (StackPanel)target;
                    break;
                // Only Checked is handled for this service's checkbox.
                case 120:
                    chkConfigurarCentralDeRelatorios = (CheckBox)target;
                    chkConfigurarCentralDeRelatorios.Checked += chkConfigurarCentralDeRelatorios_Checked;
                    break;
                case 121:
                    btnListarVersoesCentralDeRelatorios = (Button)target;
                    btnListarVersoesCentralDeRelatorios.Click += btnListarVersoesCentralDeRelatorios_Click;
                    break;
                case 122:
                    txtVersaoCentralDeRelatorios = (TextBox)target;
                    break;
                case 123:
                    pnlConexaoCentralDeRelatorios = (StackPanel)target;
                    break;
                case 124:
                    txtHostEnterpriseCentralDeRelatorios = (TextBox)target;
                    break;
                case 125:
                    txtPortaEnterpriseCentralDeRelatorios = (TextBox)target;
                    break;
                case 126:
                    txtHostRestLegadoCentralDeRelatorios = (TextBox)target;
                    break;
                case 127:
                    txtPortaRestLegadoCentralDeRelatorios = (TextBox)target;
                    break;
                case 128:
                    lblAvisoServidorLinuxNaoConfiguradoCentralDeRelatorios = (ContentControl)target;
                    break;
                case 129:
                    tabColetaDePreco = (TabItem)target;
                    tabColetaDePreco.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(OnAbaSelecionada));
                    break;
                case 130:
                    stackPanelConteudoAbaColetaDePreco = (StackPanel)target;
                    break;
                case 131:
                    chkConfigurarColetaDePreco = (CheckBox)target;
                    break;
                case 132:
                    btnListarVersoesColetaDePreco = (Button)target;
                    btnListarVersoesColetaDePreco.Click += btnListarVersoesColetaDePreco_Click;
                    break;
                case 133:
                    txtVersaoColetaDePreco = (TextBox)target;
                    break;
                case 134:
                    txtUsuarioColetaPreco = (TextBox)target;
                    break;
                // The collection password is a PasswordBox and has no handler.
                case 135:
                    txtSenhaColetaPreco = (PasswordBox)target;
                    break;
                case 136:
                    pnlConexaoColetaPreco = (StackPanel)target;
                    break;
                case 137:
                    txtHostApiGatewayColetaDePreco = (TextBox)target;
                    break;
                case 138:
                    txtPortaApiGatewayColetaDePreco = (TextBox)target;
                    break;
                // The scheduling checkbox and the hour box after it are independent here. Nothing
                // in this switch links enabling the schedule to the hour field.
                case 139:
                    chkAtivarAgendamentoPeriodicoColetaPreco = (CheckBox)target;
                    break;
                case 140:
                    txtHoraAgendamentoColetaPreco = (TextBox)target;
                    break;
                case 141:
                    lblAvisoServidorLinuxNaoConfiguradoColetaPreco = (ContentControl)target;
                    break;
                case 142:
                    tabIntercompany = (TabItem)target;
                    tabIntercompany.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(OnAbaSelecionada));
                    break;
                case 143:
                    stackPanelConteudoAbaIntercompany = (StackPanel)target;
                    break;
                case 144:
                    chkConfigurarIntercompany = (CheckBox)target;
                    break;
                case 145:
                    btnListarVersoesIntercompany = (Button)target;
                    btnListarVersoesIntercompany.Click += btnListarVersoesIntercompany_Click;
                    break;
                case 146:
                    txtVersaoIntercompany = (TextBox)target;
                    break;
                case 147:
                    pnlConexaoIntercompany = (StackPanel)target;
                    break;
                case 148:
                    txtHostEnterpriseInterCompany = (TextBox)target;
                    break;
                case 149:
                    lblAvisoServidorLinuxNaoConfiguradoIntercompany = (ContentControl)target;
                    break;
                case 150:
                    tabMicrokafka = (TabItem)target;
                    tabMicrokafka.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(OnAbaSelecionada));
                    break;
                // Despite its prefix, this field receives a GroupBox, so its declared type must
                // accept a GroupBox. The same holds for the field at id 159.
                case 151:
                    stackPanelConteudoAbaMicrokafka = (GroupBox)target;
                    break;
                case 152:
                    chkConfigurarMicroKafka = (CheckBox)target;
                    break;
                case 153:
                    btnListarVersoesMicroKafka = (Button)target;
                    btnListarVersoesMicroKafka.Click += btnListarVersoesMicroKafka_Click;
                    break;
                case 154:
                    txtVersaoMicrokafka = (TextBox)target;
                    break;
                // There are two version buttons, each with its own handler and its own text box
                // (ids 154 and 156).
                case 155:
                    btnListarVersoesConfigurarMicroKafka = (Button)target;
                    btnListarVersoesConfigurarMicroKafka.Click += btnListarVersoesConfigurarMicroKafka_Click;
                    break;
                case 156:
                    txtVersaoConfigurarMicrokafka = (TextBox)target;
                    break;
                case 157:
                    lblAvisoServidorLinuxNaoConfiguradoMicrokafka = (ContentControl)target;
                    break;
                case 158:
                    tabMonitorFreteRapido = (TabItem)target;
                    tabMonitorFreteRapido.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(OnAbaSelecionada));
                    break;
                // Like id 151, this field receives a GroupBox.
                case 159:
                    stackPanelConteudoAbaMonitorFreteRapido = (GroupBox)target;
                    break;
                case 160:
                    chkConfigurarMonitorFreteRapido = (CheckBox)target;
                    break;
                case 161:
                    txtVersaoMonitorFreteRapido = (TextBox)target;
                    break;
                case 162:
                    txtHostFreteRapido = (TextBox)target;
                    break;
                case 163:
                    chkApiMonitorFreteRapidoEhHTTPS = (CheckBox)target;
                    break;
                case 164:
                    txtPortaFreteRapido = (TextBox)target;
                    break;
                case 165:
                    pnlConexaoMicrokafkaFreteRapido = (StackPanel)target;
                    break;
                case 166:
                    txtHostMicrokafkaMonitorFreteRapido = (TextBox)target;
                    break;
                case 167:
                    lblAvisoServidorLinuxNaoConfiguradoMonitorFreteRapido = (ContentControl)target;
                    break;
                // Only Checked is handled for this checkbox. The log-days box at id 169 has no
                // handler.
                case 168:
                    chkConfigurarCassini = (CheckBox)target;
                    chkConfigurarCassini.Checked += chkConfigurarCassini_Checked;
                    break;
                case 169:
                    txtNumeroDiasLogsCassini = (TextBox)target;
                    break;
                case 170:
                    tabLorlaVo = (TabItem)target;
                    tabLorlaVo.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(OnAbaSelecionada));
                    break;
                // Checked and Unchecked both call chkConfigurarLorlaVo_Checked, so despite its
                // name it runs on every toggle and must read IsChecked.
                case 171:
                    chkConfigurarLorlaVo = (CheckBox)target;
                    chkConfigurarLorlaVo.Checked += chkConfigurarLorlaVo_Checked;
                    chkConfigurarLorlaVo.Unchecked += chkConfigurarLorlaVo_Checked;
                    break;
                case 172:
                    stackPanelEscolhaLorlaVo = (StackPanel)target;
                    break;
                // SelectionChanged is raised by this combo box. If the combo box sits inside
                // tabLorlaVo, choosing an item also bubbles Selector.SelectedEvent up to
                // OnAbaSelecionada.
                case 173:
                    cmbLorlaVo = (ComboBox)target;
                    cmbLorlaVo.SelectionChanged += cmbLorlaVo_SelectionChanged;
                    break;
                case 174:
                    stackPanelLorlaVoApi = (StackPanel)target;
                    break;
                case 175:
                    stackPanelConteudoAbaLorlaVoApi = (StackPanel)target;
                    break;
                case 176:
                    chkConfigurarLorlaVoApi = (CheckBox)target;
                    break;
                // The field btnListarVersoesMuWhatsapp is wired to btnListarVersoesLorlaVo_Click.
                // The field name and the handler name differ, so a search for one will not find
                // the other.
                case 177:
                    btnListarVersoesMuWhatsapp = (Button)target;
                    btnListarVersoesMuWhatsapp.Click += btnListarVersoesLorlaVo_Click;
                    break;
                case 178:
                    txtVersaoLorlaVo = (TextBox)target;
                    break;
                // As at id 171, one handler serves both Checked and Unchecked and has to check
                // IsChecked to know the direction.
                case 179:
                    chkAtivarDisparoAutomaticoMensageria = (CheckBox)target;
                    chkAtivarDisparoAutomaticoMensageria.Checked += chkAtivarDisparoAutomaticoMensageria_Checked;
                    chkAtivarDisparoAutomaticoMensageria.Unchecked += chkAtivarDisparoAutomaticoMensageria_Checked;
                    break;
                case 180:
                    chkAtivarDisparoAutomaticoAniversariantes = (CheckBox)target;
                    break;
                // The hard-reset button is stored and has its own handler, separate from the Linux
                // hard reset at id 30.
                case 181:
                    btnHardResetLorlaVo = (Button)target;
                    btnHardResetLorlaVo.Click += btnHardResetLorlaVo_Click;
                    break;
                case 182:
                    lblAvisoServidorLinuxNaoConfiguradoLorlaVoApi = (ContentControl)target;
                    break;
                case 183:
                    stackPanelLorlaVoBot = (StackPanel)target;
                    break;
                case 184:
                    chkConfigurarWhatsappBot = (CheckBox)target;
                    break;
                case 185:
                    btnListarVersoesWhatsappBot = (Button)target;
                    btnListarVersoesWhatsappBot.Click += btnListarVersoesWhatsappBot_Click;
                    break;
                case 186:
                    txtVersaoWhatsappBot = (TextBox)target;
                    break;
                // The two combo boxes at ids 187 and 188 have no handlers. Their selection is only
                // seen when other code reads it.
                case 187:
                    cmbNavegadorWhatsappBot = (ComboBox)target;
                    break;
                case 188:
                    cmbInterfaceWhatsappBot = (ComboBox)target;
                    break;
                case 189:
                    txtDiretorioLogsWhatsappBot = (TextBox)target;
                    break;
                case 190:
                    pnlConexaoWhatsappBot = (StackPanel)target;
                    break;
                case 191:
                    txtHostApiEnterpriseWhatsappBot = (TextBox)target;
                    break;
                case 192:
                    txtPortaApiEnterpriseWhatsappBot = (TextBox)target;
                    break;
                case 193:
                    txtHostMicrokafkaWhatsappBot = (TextBox)target;
                    break;
                case 194:
                    txtUsuarioApiEnterpriseWhatsappBot = (TextBox)target;
                    break;
                case 195:
                    txtSenhaApiEnterpriseWhatsappBot = (PasswordBox)target;
                    break;
                case 196:
                    tabPesquisaProduto = (TabItem)target;
                    tabPesquisaProduto.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(OnAbaSelecionada));
                    break;
                case 197:
                    stackPanelConteudoAbaPesquisaProduto = (StackPanel)target;
                    break;
                case 198:
                    chkConfigurarPesquisaProduto = (CheckBox)target;
                    break;
                case 199:
                    btnListarVersoesPesquisaProduto = (Button)target;
                    btnListarVersoesPesquisaProduto.Click += btnListarVersoesPesquisaProduto_Click;
                    break;
                case 200:
                    txtVersaoPesquisaDeProduto = (TextBox)target;
                    break;
                case 201:
                    pnlConexaoPesquisaProduto = (StackPanel)target;
                    break;
                // The host and port boxes each have their own TextChanged handler rather than one
                // shared handler.
                case 202:
                    txtHostApiGatewayPesquisaProduto = (TextBox)target;
                    txtHostApiGatewayPesquisaProduto.TextChanged += txtHostApiGatewayPesquisaProduto_TextChanged;
                    break;
                case 203:
                    txtPortaApiGatewayPesquisaProduto = (TextBox)target;
                    txtPortaApiGatewayPesquisaProduto.TextChanged += txtPortaApiGatewayPesquisaProduto_TextChanged;
                    break;
                case 204:
                    lblAvisoServidorLinuxNaoConfiguradoPesquisaProduto = (ContentControl)target;
                    break;
                // The monitor group from id 205 to id 215 has no tab item wired to
                // OnAbaSelecionada and no handlers, so its fields are only read by other methods.
                case 205:
                    chkConfigurarMonitorWMS = (CheckBox)target;
                    break;
                case 206:
                    txtVersaoMonitorWMS = (TextBox)target;
                    break;
                case 207:
                    txtHostBancoWMS = (TextBox)target;
                    break;
                case 208:
                    txtNomeBancoWMS = (TextBox)target;
                    break;
                case 209:
                    txtUsuarioBancoWMS = (TextBox)target;
                    break;
                // The database password and, at id 214, the API password are PasswordBox controls
                // that are read through Password.
                case 210:
                    txtSenhaBancoWMS = (PasswordBox)target;
                    break;
                case 211:
                    txtEnderecoHostRestMonitorWMS = (TextBox)target;
                    break;
                case 212:
                    txtPortaRestMonitorWMS = (TextBox)target;
                    break;
                case 213:
                    txtUsuarioApiRestMonitorWMS = (TextBox)target;
                    break;
                case 214:
                    txtSenhaApiRestMonitorWMS = (PasswordBox)target;
                    break;
                case 215:
                    txtEnderecoHostApiEnterpriseMonitorWMS = (TextBox)target;
                    break;
                // The Snackbar type comes from MaterialDesignThemes and is the reason for that
                // using directive. Other methods can show messages through this field once loading
                // has set it.
                case 216:
                    snackbarMensagens = (Snackbar)target;
                    break;
                // Any id with no case above, such as 0 or anything past 216, stores no field,
                // attaches nothing and only sets _contentLoaded to true.
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
