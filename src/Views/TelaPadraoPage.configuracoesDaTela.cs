/*
 * Builds the full installer configuration from what is on this page and returns it as a PowerShell
 * object. First, when per-system fields are not in use, the server choices are copied into them.
 * Every control is then read into locals: text is trimmed, unchecked or indeterminate boxes read
 * as false unless a default is given, and some ports are parsed to int?. Next the current
 * configuration is loaded through ObterConfiguracoes, using the script path, the file path and
 * this.senha(). The locals are then written onto its nested PSObject sections. Some sections are
 * created when missing, the servers section is filled by salvarConfiguracaoServidores, and the API
 * gateway backends are looked up by name.
 */
using MaterialDesignThemes.Wpf;
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using SelsaTro.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDrop = System.Windows.DragDrop;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Page = System.Windows.Controls.Page;

namespace SelsaTro.Views
{
    /// <summary>
    /// Interação lógica para TelaPadraoPage.xam
    /// </summary>
    public partial class TelaPadraoPage : Page
    {
 



        /// <summary>
        /// Lê o arquivo de configuração e devolve uma cópia com os valores da tela, sem gravar e sem
        /// alterar ConfiguracoesInstalacao.
        /// </summary>
        private PSObject obterConfiguracoesDaTela()
        {
            // The branch depends on usarCamposPorSistema, so per-system fields are refreshed only
            // when that mode is off.
            if (!usarCamposPorSistema())
            {
                // This runs before any text box is read, so whatever it puts into the per-system
                // fields is what the reads below capture.
                aplicarServidoresNosCamposPorSistema();
            }
            
            // Every text value is trimmed. A value of only spaces therefore becomes "", and the
            // defaults further down test for that.
            string nomeBranch = txtNomeBranch.Text.Trim();
            string usuarioBanco = txtUsuarioBanco.Text.Trim();
            // Password boxes are read through Password, not Text. They are trimmed the same way,
            // so leading and trailing spaces in a password are dropped.
            string senhaBanco = txtSenhaBanco.Password.Trim();
            string urlImagensProdutos = txtUrlImagens.Text.Trim();
            string caminhoDiretorioAbsolutoImagensProdutos = txtCaminhoBaseImagens.Text.Trim();
            string hostBanco = txtHostBanco.Text.Trim();
            string nomeBanco = txtNomeBanco.Text.Trim();
            string ipEnderecoHostAplicacao = txtEnderecoIpServidorAplicacao.Text.Trim();
            string usuarioSistema = txtUsuarioSistema.Text.Trim();
            string senhaSistema = txtSenhaSistema.Password.Trim();
            // IsChecked is a bool?, and GetValueOrDefault() turns the indeterminate state into
            // false. A few reads further down pass true instead, which makes the indeterminate
            // state count as enabled.
            bool ativarLogsPerformance = chkAtivarLogsPerformance.IsChecked.GetValueOrDefault();
            bool ativarBackupGalraroWeb = chkAtivarBackupGalraroWeb.IsChecked.GetValueOrDefault();
            bool configurarCentralDeCadastros = chkConfigurarCentralDeCadastros.IsChecked.GetValueOrDefault();
            string versaoCentralDeCadastros = txtVersaoCentralDeCadastros.Text.Trim();
            bool configurarEnterprise = chkConfigurarEnterprise.IsChecked.GetValueOrDefault();
            string versaoEnterprise = txtVersaoEnterprise.Text.Trim();
            bool configurarOrcamentoWeb = chkConfigurarOrcWeb.IsChecked.GetValueOrDefault();
            bool configurarRest = chkConfigurarRest.IsChecked.GetValueOrDefault();
            bool configurarCarrinhoDeCompra = chkConfigurarCarrinhoDeCompra.IsChecked.GetValueOrDefault();
            bool configurarFinanceiro = chkConfigurarFinanceiro.IsChecked.GetValueOrDefault();
            bool configurarOrdemDeCompra = chkConfigurarOrdemDeCompra.IsChecked.GetValueOrDefault();
            bool configurarLiberarPendencia = chkConfigurarLiberarPendencia.IsChecked.GetValueOrDefault();
            bool baixarReleaseWeb = chkBaixarReleaseWeb.IsChecked.GetValueOrDefault();
            bool configurarMonitorWMS = chkConfigurarMonitorWMS.IsChecked.GetValueOrDefault();
            string versaoMonitorWMS = txtVersaoMonitorWMS.Text.Trim();
            string nomeBancoWMS = txtNomeBancoWMS.Text.Trim();
            string usuarioBancoWMS = txtUsuarioBancoWMS.Text.Trim();
            string senhaBancoWMS = txtSenhaBancoWMS.Password.Trim();
            string hostBancoWMS = txtHostBancoWMS.Text.Trim();
            string enderecoHostRestMonitorWMS = txtEnderecoHostRestMonitorWMS.Text.Trim();
            string portaRestMonitorWMS= txtPortaRestMonitorWMS.Text.Trim();
            string usuarioApiRestMonitorWMS = txtUsuarioApiRestMonitorWMS.Text.Trim();
            string senhaApiRestMonitorWMS= txtSenhaApiRestMonitorWMS.Password.Trim();
            // Only the host is read for the WMS Enterprise API. Its port comes from
            // PORTA_ENTERPRISE_PADRAO when the address is built, not from any control.
            string hostApiEnterpriseMonitorWMS = txtEnderecoHostApiEnterpriseMonitorWMS.Text.Trim();
            bool configurarMicroKafka = chkConfigurarMicroKafka.IsChecked.GetValueOrDefault();
            string versaoMicrokafka = txtVersaoMicrokafka.Text.Trim();
            string versaoConfigurarMicrokafka = txtVersaoConfigurarMicrokafka.Text.Trim();
            bool configurarMonitorFreteRapido =chkConfigurarMonitorFreteRapido.IsChecked.GetValueOrDefault();
            string versaoMonitorFreteRapido = txtVersaoMonitorFreteRapido.Text.Trim();
            string hostFreteRapido = txtHostFreteRapido.Text.Trim();
            string portaFreteRapido = txtPortaFreteRapido.Text.Trim();
            string hostMicrokafkaMonitorFreteRapido = txtHostMicrokafkaMonitorFreteRapido.Text.Trim();
            bool apiMonitorFreteRapidoEhHTTPS = chkApiMonitorFreteRapidoEhHTTPS.IsChecked.GetValueOrDefault();
            // These two values come from helper methods, not straight from a control, and are
            // stored as eventHandler.configurar and eventHandler.hostMicrokafka under enterprise.
            bool ativarEventHandlerEnterprise = obterAtivacaoMicrokafkaEnterprise();
            string hostMicrokafkaEnterpriseEventHandler = obterHostMicrokafkaEnterprise();
            bool configurarLBVendas = chkConfigurarLBVendas.IsChecked.GetValueOrDefault();
            // Each subdomain is combined with this domain into "sub.domain", for example "vendas"
            // and "exemplo.com" give "vendas.exemplo.com". If either part is empty, the stored DNS
            // name is "".
            string lbVendasDominioEmpresa = txtLBVendasDominioEmpresa.Text.Trim();
            string lbVendasSubdominioVendas = txtLBVendasSubdominioVendas.Text.Trim();
            string lbVendasSubdominioRest = txtLBVendasSubdominioRest.Text.Trim();
            string lbVendasSubdominioSegurancaWeb = txtLBVendasSubdominioSegurancaWeb.Text.Trim();
            string lbVendasAWSKey = txtLBVendasAWSKey.Text.Trim();
            string lbVendasAWSSecret = txtLBVendasAWSSecret.Password.Trim();
            string lbVendasS3NomeBucket = txtLBVendasS3NomeBucket.Text.Trim();
            string lbVendasS3Regiao = txtLBVendasS3Regiao.Text.Trim();
            // This single box drives certificado.configurar and also configurarHttps for
            // orcamentoWeb, rest, segurancaWeb and imagensProdutos.
            bool configurarSitesComHttps = chkConfigurarSitesComHttps.IsChecked.GetValueOrDefault();
            bool configurarWhatsappBot = chkConfigurarWhatsappBot.IsChecked.GetValueOrDefault();
            string versaoWhatsappBot = txtVersaoWhatsappBot.Text.Trim();
            string hostMicrokafkaWhatsappBot = txtHostMicrokafkaWhatsappBot.Text.Trim();
            string hostApiEnterpriseWhatsappBot = txtHostApiEnterpriseWhatsappBot.Text.Trim();
            string portaApiEnterpriseWhatsappBot = txtPortaApiEnterpriseWhatsappBot.Text.Trim();
            string usuarioApiEnterpriseWhatsappBot = txtUsuarioApiEnterpriseWhatsappBot.Text.Trim();
            string senhaApiEnterpriseWhatsappBot = txtSenhaApiEnterpriseWhatsappBot.Password.Trim();
            string diretorioLogsWhatsappBot = txtDiretorioLogsWhatsappBot.Text.Trim();
            // The browser name is the Content of the selected ComboBoxItem. It is null when
            // nothing is selected or the Content is not a string, and null is then stored as is.
            string navegadorWhatsappBot = (cmbNavegadorWhatsappBot.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content as string;
            string interfaceWhatsAppBot = (cmbInterfaceWhatsappBot.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content as string;
            // This address and the port below become hostEnterprise and portaEnterprise of the
            // rest service.
            string ipEnderecoServidorApiEnterprise = txtEnderecoIpServidorApiEnterprise.Text.Trim();
            string portaServidorApiEnterprise = txtPortaServidorApiEnterprise.Text.Trim();
            bool processamentoAssincronoHabilitado = chkProcessamentoPedidoVendaAssincronoHabilitado.IsChecked.GetValueOrDefault();
            // All three conditions must hold. If asynchronous order processing is on but the Linux
            // server box is off, MongoDB for IIS sites is not configured, whatever its own box
            // shows.
            bool configurarMongodbSitesIIS = processamentoAssincronoHabilitado && chkConfigurarServidorLinux.IsChecked.GetValueOrDefault() && chkConfigurarMongoDbSitesIIS.IsChecked.GetValueOrDefault();
            // When MongoDB for IIS is configured, its address is the Linux server host. Otherwise
            // the MongoDB address box is used. Port, user and password always come from their own
            // boxes.
            string hostMongodbSitesIIS = configurarMongodbSitesIIS ? txtHostServidorLinux.Text.Trim() : txtEnderecoMongoDbSitesIIS.Text.Trim();
            string portaMongodbSitesIIS = txtPortaMongoDbSitesIIS.Text.Trim();
            string usuarioMongodbSitesIIS = txtUsuarioMongoDbSitesIIS.Text.Trim();
            string senhaMongodbSitesIIS= txtSenhaMongoDbSitesIIS.Password.Trim();
            string hostEnterpriseCentralDeCadastros = txtHostEnterpriseCentralDeCadastros.Text.Trim();
            // This flag is written as centralDeCadastros.https beside hostEnterprise.
            bool https = chkHostEnterpriseCentralDeCadastrosUsaHttps.IsChecked.GetValueOrDefault();
            bool configurarServidorLinux = chkConfigurarServidorLinux.IsChecked.GetValueOrDefault();
            bool configurarIntercompany = chkConfigurarIntercompany.IsChecked.GetValueOrDefault();
            string hostEnterpriseInterCompany = txtHostEnterpriseInterCompany.Text.Trim();
            string versaoIntercompany = txtVersaoIntercompany.Text.Trim();
            bool configurarColetaDePrecos = chkConfigurarColetaDePreco.IsChecked.GetValueOrDefault();
            string hostApiGatewayColetaDePrecos = txtHostApiGatewayColetaDePreco.Text.Trim();
            string portaApiGatewayColetaDePrecos= txtPortaApiGatewayColetaDePreco.Text.Trim();
            bool configurarApiGatewayParaPixAPrazo= chkConfigurarApiGatewayParaPixAPrazo.IsChecked.GetValueOrDefault();
            // The mTLS flag, server name and the two certificate paths below end up under
            // api-gateway.mtls, with the paths inside mtls.certificados.
            bool configurarValidacaoTlsApiGateway = chkConfigurarmTLSApiGateway.IsChecked.GetValueOrDefault();
            string nomeServidorTls = txtNomeServidormTLS.Text.Trim();
            string enderecoCRT = txtCrtmTLS.Text.Trim();
            string enderecoKey = txtKeymTLS.Text.Trim();
            string usuarioColetaPreco = txtUsuarioColetaPreco.Text.Trim();
            string senhaColetaPreco = txtSenhaColetaPreco.Password.Trim();
            string versaoColetaPreco = txtVersaoColetaDePreco.Text.Trim();
            bool ativarAgendamentoColetaPreco = chkAtivarAgendamentoPeriodicoColetaPreco.IsChecked.GetValueOrDefault();
            // The schedule time is kept as typed text and stored without any parsing.
            string horaAgendamentoColetaPreco = txtHoraAgendamentoColetaPreco.Text.Trim();
            bool configurarApiGateway= chkConfigurarApiGateway.IsChecked.GetValueOrDefault();
            string hostApiGateway= txtHostApiEnterpriseApiGateway.Text.Trim();
            // Pipe passes the trimmed text to the lambda. For example "8080" becomes 8080, while
            // "", "abc" or "99999999999" make int.Parse throw and give null. The result is the
            // port of the ApiEnterprise backend.
            int? portaApiGateway = FunctionalExtensions.Pipe(txtPortaApiEnterpriseApiGateway.Text.Trim(), x =>
            {
                try
                {
                    // int.Parse uses the current culture and accepts a leading sign, so "-1"
                    // parses to -1 rather than falling back to null.
                    return int.Parse(x);
                }
                catch
                {
                    // Any parse failure is swallowed here. A null port is later written to the
                    // backend exactly as null.
                    return (int?)null;
                }
            });
            // This host and the port parsed below are written to the gateway backend named "Rest".
            string hostRestLegado = txtHostRestApiGateway.Text.Trim();
            // This is the same parse-or-null pattern as the ApiEnterprise port. For example "9090"
            // gives 9090 and a blank box gives null.
            int? portaRestLegado = FunctionalExtensions.Pipe(txtPortaRestApiGateway.Text.Trim(), x =>
            {
                try
                {
                    return int.Parse(x);
                }
                catch
                {
                    return (int?)null;
                }
            });
            // This is the gateway's own listening port, stored as api-gateway.porta. It is parsed
            // the same way, so invalid text is stored as null.
            int? portaServicoApiGateway = FunctionalExtensions.Pipe(txtPortaApiGateway.Text.Trim(), x =>
            {
                try
                {
                    return int.Parse(x);
                }
                catch
                {
                    return (int?)null;
                }
            });

            bool configurarPesquisaProduto = chkConfigurarPesquisaProduto.IsChecked.GetValueOrDefault();
            // Unlike the gateway ports above, the product search gateway port stays a string and
            // is stored unparsed.
            string hostApiGatewayPesquisaProduto=txtHostApiGatewayPesquisaProduto.Text.Trim();
            string portaApiGatewayPesquisaProduto = txtPortaApiGatewayPesquisaProduto.Text.Trim();
            string versaoPesquisaProduto = txtVersaoPesquisaDeProduto.Text.Trim();
            bool configurarCentralDeRelatorios = chkConfigurarCentralDeRelatorios.IsChecked.GetValueOrDefault();
            string versaoCentralDeRelatorios = txtVersaoCentralDeRelatorios.Text.Trim();
            string hostEnterpriseCentralDeRelatorios = txtHostEnterpriseCentralDeRelatorios.Text.Trim();
            string portaEnterpriseCentralDeRelatorios = txtPortaEnterpriseCentralDeRelatorios.Text.Trim();
            string hostRestLegadoCentralDeRelatorios = txtHostRestLegadoCentralDeRelatorios.Text.Trim();
            string portaRestLegadoCentralDeRelatorios = txtPortaRestLegadoCentralDeRelatorios.Text.Trim();
            bool configurarCassini = chkConfigurarCassini.IsChecked.GetValueOrDefault();
            bool configurarApiWhatsApp= chkConfigurarLorlaVoApi.IsChecked.GetValueOrDefault();
            string versaoMuWhatsapp= txtVersaoLorlaVo.Text.Trim();
            // The type is taken from the selected item's Tag, not its Content, so what is stored
            // is the tag value and not the visible label.
            string tipoMuWhatsapp = (cmbLorlaVo.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as string;
            // These three boxes, together with the Pix a prazo box above, set which
            // configurarPara... flags are on in the api-gateway section.
            bool configurarAgateParaPesquisaProduto = chkConfigurarApiGatewayParaPesquisaProduto.IsChecked.GetValueOrDefault();
            bool configurarAgateParaColetaPreco = chkConfigurarApiGatewayParaColetaPreco.IsChecked.GetValueOrDefault();
            bool configurarAgateParaLiquidacaoAutomatica = chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto.IsChecked.GetValueOrDefault();
            // The lambda is invoked at once to produce a plain int. Any parse failure, including
            // an empty box, gives 10, while "30" gives 30.
            int numeroDiasLogs = new Func<int>(() =>
            {
                //Exceção OK
                try
                {
                    return int.Parse(txtNumeroDiasLogsCassini.Text.Trim());
                }
                catch (Exception)
                {
                    // Ten days is used whenever the box cannot be parsed, so the stored
                    // numeroDeDiasDeLogs is always a number.
                    return 10;
                }
            })(); 
            bool configurarLimpezaImagensDocker = chkConfigurarLimpezaImagensDocker.IsChecked.GetValueOrDefault();
            // An empty token box does not clear the setting; it stores the literal
            // "TOKEN_ACESSO_LOGS" instead.
            string tokenAcessoLogs = FunctionalExtensions.Pipe(txtTokenAcessoLogsEnterprise.Password.Trim(), token =>
            {
                return string.IsNullOrEmpty(token) ? "TOKEN_ACESSO_LOGS" : token;
            });

            // Primeiro, obtém as configurações atuais do arquivo
            var configuracoes = new ObterConfiguracoes().obter(ConfiguracoesAtualizador.enderecoScriptConfiguracoes(), ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), this.senha());
            

            // Para configurações booleanas que não estão na interface, mantemos os valores existentes no arquivo        

            // Atualiza valores na estrutura mantendo a estrutura original
            ((configuracoes.Properties["dadosRelease"].Value as PSObject).Properties["referencia"].Value) = nomeBranch;

            ((configuracoes.Properties["acessos"].Value as PSObject).Properties["banco"].Value as PSObject).Properties["host"].Value = hostBanco;
            ((configuracoes.Properties["acessos"].Value as PSObject).Properties["banco"].Value as PSObject).Properties["nomeBanco"].Value = nomeBanco;
            ((configuracoes.Properties["acessos"].Value as PSObject).Properties["banco"].Value as PSObject).Properties["usuario"].Value = usuarioBanco;
            ((configuracoes.Properties["acessos"].Value as PSObject).Properties["banco"].Value as PSObject).Properties["senha"].Value = senhaBanco != null ? senhaBanco.Pipe(CriptografiaSenha.Criptografar) : null;

            ((configuracoes.Properties["enderecos"].Value as PSObject).Properties["urlImagensProdutos"].Value) = urlImagensProdutos == "" ? "http://localhost/fotos/" : urlImagensProdutos;
            ((configuracoes.Properties["servicos"].Value as PSObject).Properties["imagensProdutos"].Value as PSObject).Properties["diretorioAbsolutoInstalacao"].Value = caminhoDiretorioAbsolutoImagensProdutos == "" ? @"c:\inetpubs\wwwroot\fotos" : caminhoDiretorioAbsolutoImagensProdutos;

            ((configuracoes.Properties["acessos"].Value as PSObject).Properties["usuarioAdministrador"].Value as PSObject).Properties["usuario"].Value = usuarioSistema;
            ((configuracoes.Properties["acessos"].Value as PSObject).Properties["usuarioAdministrador"].Value as PSObject).Properties["senha"].Value = senhaSistema != null ? senhaSistema.Pipe(CriptografiaSenha.Criptografar) : null;

            ((configuracoes.Properties["enderecos"].Value as PSObject).Properties["ipHost"].Value) = ipEnderecoHostAplicacao;

            // Direct assignments such as this one require the key to already exist in the loaded
            // file. The Properties indexer gives null for a missing name, so a missing section or
            // key raises NullReferenceException. Only the sections handled by the two local
            // helpers are created on demand.
            configuracoes.Properties["fazerBackupGalraroWeb"].Value = ativarBackupGalraroWeb;

            (configuracoes.Properties["performance"].Value as PSObject).Properties["ativarLogs"].Value = ativarLogsPerformance;
            (configuracoes.Properties["centralDeCadastros"].Value as PSObject).Properties["configurar"].Value = configurarCentralDeCadastros;
            (configuracoes.Properties["centralDeCadastros"].Value as PSObject).Properties["versao"].Value = versaoCentralDeCadastros;
            (configuracoes.Properties["centralDeCadastros"].Value as PSObject).Properties["hostEnterprise"].Value = hostEnterpriseCentralDeCadastros;
            (configuracoes.Properties["centralDeCadastros"].Value as PSObject).Properties["https"].Value = https;

            (configuracoes.Properties["enterprise"].Value as PSObject).Properties["configurar"].Value = configurarEnterprise;
            (configuracoes.Properties["enterprise"].Value as PSObject).Properties["imagem"].Value.Pipe(x => x as PSObject).Properties["versao"].Value = versaoEnterprise;
            (configuracoes.Properties["enterprise"].Value as PSObject).Properties["reprocessamentoCustoMedioOnline"].Value.Pipe(pso => pso as PSObject).Properties["ativar"].Value = chkAtivarReprocessamentoCustoMedioOnline.IsChecked.GetValueOrDefault();
            (configuracoes.Properties["enterprise"].Value as PSObject).Properties["reprocessamentoCustoMedioOnline"].Value.Pipe(pso => pso as PSObject).Properties["hora"].Value = txtHoraReprocessamentoCustoMedioOnline.Text.Trim();
            (configuracoes.Properties["enterprise"].Value as PSObject).Properties["reprocessamentoCustoMedioOnline"].Value.Pipe(pso => pso as PSObject).Properties["minuto"].Value = txtMinutoReprocessamentoCustoMedioOnline.Text.Trim();

            (configuracoes.Properties["servicos"].Value as PSObject).Properties["orcamentoWeb"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarOrcamentoWeb;
            (configuracoes.Properties["servicos"].Value as PSObject).Properties["rest"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarRest;

            (configuracoes.Properties["servicos"].Value as PSObject).Properties["carrinhoDeCompra"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarCarrinhoDeCompra;
            (configuracoes.Properties["servicos"].Value as PSObject).Properties["financeiro"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarFinanceiro;
            (configuracoes.Properties["servicos"].Value as PSObject).Properties["ordemDeCompra"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarOrdemDeCompra;
            (configuracoes.Properties["servicos"].Value as PSObject).Properties["liberarPendencia"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarLiberarPendencia;

            (configuracoes.Properties["dadosRelease"].Value as PSObject).Properties["clonarRepositorio"].Value = baixarReleaseWeb;
            (configuracoes.Properties["enterprise"].Value as PSObject).Properties["eventHandler"].Value.Pipe(pso => pso as PSObject).Properties["configurar"].Value = ativarEventHandlerEnterprise;
            (configuracoes.Properties["enterprise"].Value as PSObject).Properties["eventHandler"].Value.Pipe(pso => pso as PSObject).Properties["hostMicrokafka"].Value = hostMicrokafkaEnterpriseEventHandler;
            (configuracoes.Properties["monitorWMS"].Value as PSObject).Properties["configurar"].Value = configurarMonitorWMS;
            (configuracoes.Properties["monitorWMS"].Value as PSObject).Properties["referencia"].Value = versaoMonitorWMS;
            (configuracoes.Properties["monitorWMS"].Value as PSObject).Properties["banco"].Value.Pipe(x => x as PSObject).Properties["usuario"].Value = usuarioBancoWMS;
            (configuracoes.Properties["monitorWMS"].Value as PSObject).Properties["banco"].Value.Pipe(x => x as PSObject).Properties["senha"].Value = senhaBancoWMS;
            (configuracoes.Properties["monitorWMS"].Value as PSObject).Properties["banco"].Value.Pipe(x => x as PSObject).Properties["nome"].Value = nomeBancoWMS;
            (configuracoes.Properties["monitorWMS"].Value as PSObject).Properties["banco"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostBancoWMS;
            (configuracoes.Properties["monitorWMS"].Value as PSObject).Properties["apiRest"].Value.Pipe(x => x as PSObject).Properties["endereco"].Value = $"http://{enderecoHostRestMonitorWMS}:{portaRestMonitorWMS}/api/";
            (configuracoes.Properties["monitorWMS"].Value as PSObject).Properties["apiRest"].Value.Pipe(x => x as PSObject).Properties["usuario"].Value =usuarioApiRestMonitorWMS;
            (configuracoes.Properties["monitorWMS"].Value as PSObject).Properties["apiRest"].Value.Pipe(x => x as PSObject).Properties["senha"].Value = senhaApiRestMonitorWMS;
            (configuracoes.Properties["monitorWMS"].Value as PSObject).Properties["apiEnterprise"].Value.Pipe(x => x as PSObject).Properties["endereco"].Value = $"http://{hostApiEnterpriseMonitorWMS}:{PORTA_ENTERPRISE_PADRAO}/api/";
            (configuracoes.Properties["monitorFreteRapido"].Value as PSObject).Properties["configurar"].Value = configurarMonitorFreteRapido;
            (configuracoes.Properties["monitorFreteRapido"].Value as PSObject).Properties["imagem"].Value.Pipe(x =>x as PSObject).Properties["versao"].Value = versaoMonitorFreteRapido;
            (configuracoes.Properties["monitorFreteRapido"].Value as PSObject).Properties["enderecoApi"].Value = $"{(apiMonitorFreteRapidoEhHTTPS?"https://":"http://")}{hostFreteRapido}:{portaFreteRapido}";
            (configuracoes.Properties["monitorFreteRapido"].Value as PSObject).Properties["enderecoHostKafka"].Value = hostMicrokafkaMonitorFreteRapido;
            (configuracoes.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["configurar"].Value = configurarLBVendas;
            (configuracoes.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["enderecoDnsOrcamentoWeb"].Value = string.IsNullOrEmpty(lbVendasSubdominioVendas) || string.IsNullOrEmpty(lbVendasDominioEmpresa) ? "" : $"{lbVendasSubdominioVendas}.{lbVendasDominioEmpresa}";
            (configuracoes.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["enderecoDnsRest"].Value = string.IsNullOrEmpty(lbVendasSubdominioRest) || string.IsNullOrEmpty(lbVendasDominioEmpresa) ? "" : $"{lbVendasSubdominioRest}.{lbVendasDominioEmpresa}";
            (configuracoes.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["enderecoDnsSegurancaWeb"].Value = string.IsNullOrEmpty(lbVendasSubdominioSegurancaWeb) || string.IsNullOrEmpty(lbVendasDominioEmpresa) ? "" : $"{lbVendasSubdominioSegurancaWeb}.{lbVendasDominioEmpresa}";
            (configuracoes.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["awsKey"].Value = lbVendasAWSKey;
            (configuracoes.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["awsSecret"].Value = lbVendasAWSSecret;
            (configuracoes.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["s3Imagens"].Value.Pipe(x => x as PSObject).Properties["bucket"].Value = lbVendasS3NomeBucket;
            (configuracoes.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["s3Imagens"].Value.Pipe(x => x as PSObject).Properties["regiao"].Value = lbVendasS3Regiao;


            (configuracoes.Properties["microkafka"].Value as PSObject).Properties["configurar"].Value = configurarMicroKafka;
            (configuracoes.Properties["microkafka"].Value as PSObject).Properties["versaoMicrokafka"].Value = versaoMicrokafka ?? "";
            (configuracoes.Properties["microkafka"].Value as PSObject).Properties["versaoConfigurarMicrokafka"].Value = versaoConfigurarMicrokafka ?? "";
            (configuracoes.Properties["certificado"].Value as PSObject).Properties["configurar"].Value = configurarSitesComHttps;

            (configuracoes.Properties["servicos"].Value as PSObject).Properties["orcamentoWeb"].Value.Pipe(x => x as PSObject).Properties["configurarHttps"].Value = configurarSitesComHttps;
            (configuracoes.Properties["servicos"].Value as PSObject).Properties["rest"].Value.Pipe(x => x as PSObject).Properties["configurarHttps"].Value = configurarSitesComHttps;
            (configuracoes.Properties["servicos"].Value as PSObject).Properties["segurancaWeb"].Value.Pipe(x => x as PSObject).Properties["configurarHttps"].Value = configurarSitesComHttps;
            (configuracoes.Properties["servicos"].Value as PSObject).Properties["imagensProdutos"].Value.Pipe(x => x as PSObject).Properties["configurarHttps"].Value = configurarSitesComHttps;

            (configuracoes.Properties["whatsappBot"].Value as PSObject).Properties["configurar"].Value = configurarWhatsappBot;
            (configuracoes.Properties["whatsappBot"].Value as PSObject).Properties["versao"].Value = versaoWhatsappBot;
            (configuracoes.Properties["whatsappBot"].Value as PSObject).Properties["microkafka"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostMicrokafkaWhatsappBot;
            (configuracoes.Properties["whatsappBot"].Value as PSObject).Properties["apiEnterprise"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostApiEnterpriseWhatsappBot;
            (configuracoes.Properties["whatsappBot"].Value as PSObject).Properties["apiEnterprise"].Value.Pipe(x => x as PSObject).Properties["porta"].Value = portaApiEnterpriseWhatsappBot;
            (configuracoes.Properties["whatsappBot"].Value as PSObject).Properties["apiEnterprise"].Value.Pipe(x => x as PSObject).Properties["usuario"].Value = usuarioApiEnterpriseWhatsappBot;
            (configuracoes.Properties["whatsappBot"].Value as PSObject).Properties["apiEnterprise"].Value.Pipe(x => x as PSObject).Properties["senha"].Value = senhaApiEnterpriseWhatsappBot;
            (configuracoes.Properties["whatsappBot"].Value as PSObject).Properties["diretorioLogs"].Value = diretorioLogsWhatsappBot;
            (configuracoes.Properties["whatsappBot"].Value as PSObject).Properties["navegador"].Value = navegadorWhatsappBot;
            (configuracoes.Properties["whatsappBot"].Value as PSObject).Properties["interface"].Value = interfaceWhatsAppBot;
            (configuracoes.Properties["servicos"].Value as PSObject).Properties["rest"].Value.Pipe(x => x as PSObject).Properties["hostEnterprise"].Value = ipEnderecoServidorApiEnterprise;
            (configuracoes.Properties["servicos"].Value as PSObject).Properties["rest"].Value.Pipe(x => x as PSObject).Properties["portaEnterprise"].Value = portaServidorApiEnterprise;

            // Returns the child PSObject stored under nome. If the property is missing, a new
            // empty PSObject is added under that name. If it exists but holds something else, such
            // as null or a string, that value is replaced by a new empty PSObject. Either way the
            // parent is changed in place.
            PSObject obterOuCriarObjeto(PSObject objeto, string nome) { var propriedade = objeto.Properties[nome]; var filho = propriedade?.Value as PSObject ?? new PSObject().Pipe(x => { if (propriedade == null) objeto.Properties.Add(new PSNoteProperty(nome, x)); else propriedade.Value = x; return x; }); return filho; };
            // Adds nome as a note property when it is absent, and otherwise overwrites its value,
            // so keys missing from the loaded file are created.
            void definirPropriedade(PSObject objeto, string nome, object valor) { if (objeto.Properties[nome] == null) objeto.Properties.Add(new PSNoteProperty(nome, valor)); else objeto.Properties[nome].Value = valor; };
            // The chain ecommerce, processamentoPedidoVenda, assincrono is built level by level,
            // so a file lacking any of these levels still receives habilitado.
            var ecommerce = obterOuCriarObjeto(configuracoes, "ecommerce");
            var processamentoPedidoVenda = obterOuCriarObjeto(ecommerce, "processamentoPedidoVenda");
            var assincrono = obterOuCriarObjeto(processamentoPedidoVenda, "assincrono");
            definirPropriedade(assincrono, "habilitado", processamentoAssincronoHabilitado);
            // Every mongodbSitesIIS field is written whether or not configurar is true. Port, user
            // and password are stored as trimmed text.
            var mongodbSitesIIS = obterOuCriarObjeto(configuracoes, "mongodbSitesIIS");
            definirPropriedade(mongodbSitesIIS, "configurar", configurarMongodbSitesIIS);
            definirPropriedade(mongodbSitesIIS, "endereco", hostMongodbSitesIIS);
            definirPropriedade(mongodbSitesIIS, "porta", portaMongodbSitesIIS);
            definirPropriedade(mongodbSitesIIS, "usuario", usuarioMongodbSitesIIS);
            definirPropriedade(mongodbSitesIIS, "senha", senhaMongodbSitesIIS);

            // The enterprise section must exist, because the indexer result is used directly as
            // the parent for mensageria and encerramentoWhatsapp.
            var enterprise = configuracoes.Properties["enterprise"].Value as PSObject;
            var mensageria = obterOuCriarObjeto(enterprise,"mensageria");
            // Passing true means an indeterminate box counts as enabled for automatic dispatch.
            var mensageriaAtivarDisparoAutomatico = chkAtivarDisparoAutomaticoMensageria.IsChecked.GetValueOrDefault(true);
            definirPropriedade(mensageria, "ativarDisparoAutomatico", mensageriaAtivarDisparoAutomatico);
            // Birthday dispatch is stored as true only when general dispatch is also on. If
            // general dispatch is off, it is false whatever its own box shows.
            definirPropriedade(mensageria, "ativarDisparoAutomaticoAniversariantes", mensageriaAtivarDisparoAutomatico && chkAtivarDisparoAutomaticoAniversariantes.IsChecked.GetValueOrDefault(true));
            // The settings for receivables coming due are read through a helper that returns
            // Ativar, DiasVencimento, Hora, Minuto and DataInicio. They are written to
            // mensageria.contasAReceberAVencer.
            var contasAReceberAVencer = obterConfiguracaoContasAReceberAVencer();
            var secaoContasAReceberAVencer = obterOuCriarObjeto(mensageria, "contasAReceberAVencer");
            definirPropriedade(secaoContasAReceberAVencer, "ativar", contasAReceberAVencer.Ativar);
            // Days, hour and minute are each passed to ObterValorParaGravar with their matching
            // default from CalcularDataInicioContasAReceberAVencer, and its return value is what
            // is stored.
            definirPropriedade(secaoContasAReceberAVencer, "diasVencimento", CalcularDataInicioContasAReceberAVencer.ObterValorParaGravar(contasAReceberAVencer.DiasVencimento, CalcularDataInicioContasAReceberAVencer.DiasVencimentoPadrao));
            definirPropriedade(secaoContasAReceberAVencer, "hora", CalcularDataInicioContasAReceberAVencer.ObterValorParaGravar(contasAReceberAVencer.Hora, CalcularDataInicioContasAReceberAVencer.HoraPadrao));
            definirPropriedade(secaoContasAReceberAVencer, "minuto", CalcularDataInicioContasAReceberAVencer.ObterValorParaGravar(contasAReceberAVencer.Minuto, CalcularDataInicioContasAReceberAVencer.MinutoPadrao));
            // DataInicio is stored exactly as the helper returned it, with no default applied.
            definirPropriedade(secaoContasAReceberAVencer, "dataInicio", contasAReceberAVencer.DataInicio);
            // The job flag is written into enterprise.encerramentoWhatsapp, which is created if
            // missing. An indeterminate box counts as enabled.
            definirPropriedade(obterOuCriarObjeto(enterprise, "encerramentoWhatsapp"), "ativarJob", chkAtivarEncerramentoWhatsapp.IsChecked.GetValueOrDefault(true));
            // An indeterminate configurar box is stored as true here. The version is stored as
            // trimmed text.
            var configuracoesWeb = obterOuCriarObjeto(configuracoes, "configuracoesWeb");
            definirPropriedade(configuracoesWeb, "configurar", chkConfigurarConfiguracoesWeb.IsChecked.GetValueOrDefault(true));
            definirPropriedade(configuracoesWeb, "versao", txtVersaoConfiguracoesWeb.Text.Trim());

            // The servers section is created first if needed and then handed to
            // salvarConfiguracaoServidores. Because it is the same object inside configuracoes,
            // the changes made there are part of the returned result.
            salvarConfiguracaoServidores(obterOuCriarObjeto(configuracoes, "servidores"));

            // This top-level section is separate from servicos.liberarPendencia, which is set
            // earlier from a different checkbox.
            var liberacaoDePendencias = obterOuCriarObjeto(configuracoes, "liberacaoDePendencias");
            definirPropriedade(liberacaoDePendencias, "configurar", chkConfigurarLiberacaoDePendencias.IsChecked.GetValueOrDefault());
            definirPropriedade(liberacaoDePendencias, "versao", txtVersaoLiberacaoDePendencias.Text.Trim());
            definirPropriedade(liberacaoDePendencias, "porta", txtPortaLiberacaoDePendencias.Text.Trim());
            definirPropriedade(liberacaoDePendencias, "hostEnterprise", txtHostEnterpriseLiberacaoDePendencias.Text.Trim());
            definirPropriedade(liberacaoDePendencias, "https", chkHostEnterpriseLiberacaoDePendenciasUsaHttps.IsChecked.GetValueOrDefault());
            // The version and the two ports of this section are stored as trimmed strings, without
            // parsing.
            var gestaoDocumentosFiscais = obterOuCriarObjeto(configuracoes, "gestaoDocumentosFiscais");
            definirPropriedade(gestaoDocumentosFiscais, "configurar", chkConfigurarGestaoDocumentosFiscais.IsChecked.GetValueOrDefault());
            definirPropriedade(gestaoDocumentosFiscais, "versao", txtVersaoGestaoDocumentosFiscais.Text.Trim());
            definirPropriedade(gestaoDocumentosFiscais, "porta", txtPortaGestaoDocumentosFiscais.Text.Trim());
            // The child key here is literally "api-gateway", nested inside
            // gestaoDocumentosFiscais, and is unrelated to the top-level api-gateway section.
            var gatewayGestaoDocumentosFiscais = obterOuCriarObjeto(gestaoDocumentosFiscais, "api-gateway");
            definirPropriedade(gatewayGestaoDocumentosFiscais, "host", txtHostApiGatewayGestaoDocumentosFiscais.Text.Trim());
            definirPropriedade(gatewayGestaoDocumentosFiscais, "porta", txtPortaApiGatewayGestaoDocumentosFiscais.Text.Trim());

            // The servidorLinux section must already exist under acessos. Its configurar, host,
            // usuario, senha, tipoConexao and limpezaImagensDocker keys are also assigned directly
            // further down.
            var servidorLinux = (configuracoes.Properties["acessos"].Value as PSObject).Properties["servidorLinux"].Value as PSObject;
            // With the Linux server box off, the host is stored as the literal "HOST" rather than
            // the text box value.
            var servidorLinuxHost = !configurarServidorLinux ? "HOST" : txtHostServidorLinux.Text.Trim();
            // With the Linux server box off, the type is "NAO_DEFINIDO". With it on, the type is
            // "WSL" when the WSL box is checked and "SSH" otherwise.
            var servidorLinuxTipoConexao = !configurarServidorLinux ? "NAO_DEFINIDO" : chkUsarConexaoWSL.IsChecked.GetValueOrDefault(false) ? "WSL" : "SSH";
            // This comparison must run before the assignments below, because it reads the values
            // loaded from the file. The match ignores case, so stored "ssh" against new "SSH" is
            // not a change, while host "srv-a" becoming "srv-b" is.
            var servidorLinuxTipoConexaoOuHostAlterado = !string.Equals(servidorLinux.Properties["host"]?.Value as string, servidorLinuxHost, StringComparison.OrdinalIgnoreCase) || !string.Equals(servidorLinux.Properties["tipoConexao"]?.Value as string, servidorLinuxTipoConexao, StringComparison.OrdinalIgnoreCase);
            // The configurar flag is always stored. Host, user, password and Docker cleanup below
            // each fall back to fixed values when it is false.
            servidorLinux.Properties["configurar"].Value = configurarServidorLinux;
            servidorLinux.Properties["host"].Value = servidorLinuxHost;
            // With the box off, the user is stored as the literal "USUARIO".
            servidorLinux.Properties["usuario"].Value = !configurarServidorLinux ? "USUARIO" : txtUsuarioServidorLinux.Text.Trim();
            // With the box off, the password is stored as the literal "SENHA". With it on, the
            // trimmed password is passed through CriptografiaSenha.Criptografar before being
            // stored.
            servidorLinux.Properties["senha"].Value = !configurarServidorLinux ? "SENHA" : txtSenhaServidorLinux.Password.Trim().Pipe(CriptografiaSenha.Criptografar);
            servidorLinux.Properties["tipoConexao"].Value = servidorLinuxTipoConexao;
            (servidorLinux.Properties["limpezaImagensDocker"].Value as PSObject).Properties["configurar"].Value = !configurarServidorLinux ? false : configurarLimpezaImagensDocker;

            // When the host or connection type changed, fingerprintHostSsh is reset to "", and
            // created if it was absent. Otherwise the stored fingerprint is kept.
            if (servidorLinuxTipoConexaoOuHostAlterado) { definirPropriedade(servidorLinux, "fingerprintHostSsh", ""); };

            (configuracoes.Properties["cassini"].Value as PSObject).Properties["numeroDeDiasDeLogs"].Value = numeroDiasLogs;


            (configuracoes.Properties["intercompany"].Value as PSObject).Properties["configurar"].Value = configurarIntercompany;
            (configuracoes.Properties["intercompany"].Value as PSObject).Properties["versao"].Value = versaoIntercompany;
            (configuracoes.Properties["intercompany"].Value as PSObject).Properties["hostEnterprise"].Value = hostEnterpriseInterCompany;

            (configuracoes.Properties["coletaPrecos"].Value as PSObject).Properties["configurar"].Value = configurarColetaDePrecos;
            (configuracoes.Properties["coletaPrecos"].Value as PSObject).Properties["gateway"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostApiGatewayColetaDePrecos;
            (configuracoes.Properties["coletaPrecos"].Value as PSObject).Properties["gateway"].Value.Pipe(x => x as PSObject).Properties["porta"].Value = portaApiGatewayColetaDePrecos;
            (configuracoes.Properties["coletaPrecos"].Value as PSObject).Properties["usuario"].Value = usuarioColetaPreco;
            (configuracoes.Properties["coletaPrecos"].Value as PSObject).Properties["senha"].Value = senhaColetaPreco;
            (configuracoes.Properties["coletaPrecos"].Value as PSObject).Properties["versao"].Value = versaoColetaPreco;
            (configuracoes.Properties["coletaPrecos"].Value as PSObject).Properties["agenda"].Value.Pipe(x => x as PSObject).Properties["ativar"].Value = ativarAgendamentoColetaPreco;
            (configuracoes.Properties["coletaPrecos"].Value as PSObject).Properties["agenda"].Value.Pipe(x => x as PSObject).Properties["hora"].Value = horaAgendamentoColetaPreco;

            (configuracoes.Properties["api-gateway"].Value as PSObject).Properties["configurar"].Value = configurarApiGateway;
            (configuracoes.Properties["api-gateway"].Value as PSObject).Properties["porta"].Value = portaServicoApiGateway;
            (configuracoes.Properties["api-gateway"].Value as PSObject).Properties["configurarParaPesquisaProduto"].Value = configurarAgateParaPesquisaProduto;
            (configuracoes.Properties["api-gateway"].Value as PSObject).Properties["configurarParaColetaPrecos"].Value = configurarAgateParaColetaPreco;
            (configuracoes.Properties["api-gateway"].Value as PSObject).Properties["configurarParaLiquidacaoAutomaticaBoleto"].Value = configurarAgateParaLiquidacaoAutomatica;
            (configuracoes.Properties["api-gateway"].Value as PSObject).Properties["configurarParaPixAPrazo"].Value = configurarApiGatewayParaPixAPrazo;
            // This key is set through definirPropriedade so it is created when absent from the
            // loaded file. The other api-gateway flags above require their keys to exist.
            definirPropriedade(configuracoes.Properties["api-gateway"].Value as PSObject, "configurarParaConfirmacaoEntrega", chkConfigurarApiGatewayParaConfirmacaoEntrega.IsChecked.GetValueOrDefault());
            // This is the same create-or-overwrite step as above, for the fiscal document
            // management route flag.
            definirPropriedade(configuracoes.Properties["api-gateway"].Value as PSObject, "configurarParaGestaoDocumentosFiscais", chkConfigurarApiGatewayParaGestaoDocumentosFiscais.IsChecked.GetValueOrDefault());
            (configuracoes.Properties["api-gateway"].Value as PSObject).Properties["mtls"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarValidacaoTlsApiGateway;
            (configuracoes.Properties["api-gateway"].Value as PSObject).Properties["mtls"].Value.Pipe(x => x as PSObject).Properties["nomeServidor"].Value = nomeServidorTls;
            (configuracoes.Properties["api-gateway"].Value as PSObject).Properties["mtls"].Value.Pipe(x => x as PSObject).Properties["certificados"].Value.Pipe(x => x as PSObject).Properties["enderecoCrt"].Value = enderecoCRT;
            (configuracoes.Properties["api-gateway"].Value as PSObject).Properties["mtls"].Value.Pipe(x => x as PSObject).Properties["certificados"].Value.Pipe(x => x as PSObject).Properties["enderecoKey"].Value = enderecoKey;


            // The lookup runs when called, not when defined. It therefore sees the backends array
            // as it is at the moment of each call.
            Func<string, PSObject> obterBackendPorNome = (string nome) =>
            {
                // The backends value is cast to object[], and First matches nome exactly, so the
                // match is case-sensitive. If no backend has that name, First throws
                // InvalidOperationException. If the value is not an object[], First receives null
                // and throws.
                var backend = (((configuracoes.Properties["api-gateway"].Value as PSObject).Properties["backends"].Value) as object[]).First(x => (((x as PSObject).Properties["nome"].Value) as string) == nome) as PSObject;
                return backend;
            };

            (configuracoes.Properties["pesquisaProduto"].Value as PSObject).Properties["configurar"].Value = configurarPesquisaProduto;
            (configuracoes.Properties["pesquisaProduto"].Value as PSObject).Properties["versao"].Value = versaoPesquisaProduto;
            (configuracoes.Properties["pesquisaProduto"].Value as PSObject).Properties["api-gateway"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostApiGatewayPesquisaProduto;
            (configuracoes.Properties["pesquisaProduto"].Value as PSObject).Properties["api-gateway"].Value.Pipe(x => x as PSObject).Properties["porta"].Value = portaApiGatewayPesquisaProduto;

            (configuracoes.Properties["enterprise"].Value as PSObject).Properties["tokenAcessoLogs"].Value = tokenAcessoLogs;
            (configuracoes.Properties["centralDeRelatorios"].Value as PSObject).Properties["configurar"].Value = configurarCentralDeRelatorios;
            (configuracoes.Properties["enterprise"].Value as PSObject).Properties["renderizador"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarCentralDeRelatorios || configurarEnterprise;
            (configuracoes.Properties["centralDeRelatorios"].Value as PSObject).Properties["versao"].Value = versaoCentralDeRelatorios;
            (configuracoes.Properties["centralDeRelatorios"].Value as PSObject).Properties["enterprise"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostEnterpriseCentralDeRelatorios;
            (configuracoes.Properties["centralDeRelatorios"].Value as PSObject).Properties["enterprise"].Value.Pipe(x => x as PSObject).Properties["porta"].Value = portaEnterpriseCentralDeRelatorios;
            (configuracoes.Properties["centralDeRelatorios"].Value as PSObject).Properties["rest"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostRestLegadoCentralDeRelatorios;
            (configuracoes.Properties["centralDeRelatorios"].Value as PSObject).Properties["rest"].Value.Pipe(x => x as PSObject).Properties["porta"].Value = portaRestLegadoCentralDeRelatorios;

            (configuracoes.Properties["cassini"].Value as PSObject).Properties["configurar"].Value = configurarCassini;
            (configuracoes.Properties["lorlaVo"].Value as PSObject).Properties["configurarApi"].Value = configurarApiWhatsApp;
            (configuracoes.Properties["lorlaVo"].Value as PSObject).Properties["configurar"].Value = cmbLorlaVo.SelectedItem != null;
            (configuracoes.Properties["lorlaVo"].Value as PSObject).Properties["versao"].Value = versaoMuWhatsapp;
            (configuracoes.Properties["lorlaVo"].Value as PSObject).Properties["tipo"].Value = tipoMuWhatsapp;

            //Flag para a interface do mw que verifica se pode utilizar o Itau
            if (string.IsNullOrEmpty(txtCrtItau.Text) || string.IsNullOrEmpty(txtKeyItau.Text))
            {
                (configuracoes.Properties["enterprise"].Value as PSObject).Properties["certificadosPix"].Value.Pipe(x => x as PSObject).Properties["configurado"].Value = false;
            }

            // The ApiEnterprise backend gets the host from its box and the port parsed earlier, so
            // an unparsable port is stored as null.
            var apiGatewayApiEnterprise = obterBackendPorNome("ApiEnterprise");
            apiGatewayApiEnterprise.Properties["host"].Value = hostApiGateway;
            // Because the backend is the same object held inside configuracoes, this assignment
            // changes the returned configuration directly.
            apiGatewayApiEnterprise.Properties["porta"].Value = portaApiGateway;

            // The Rest backend is updated the same way, with the legacy REST host and its parsed
            // port.
            var apiGatewayRest = obterBackendPorNome("Rest");
            apiGatewayRest.Properties["host"].Value = hostRestLegado;
            // A blank or invalid legacy REST port is written here as null.
            apiGatewayRest.Properties["porta"].Value = portaRestLegado;

            // The returned object is the one loaded from the file, modified in place. Keys not
            // touched above keep the values read from the file.
            return configuracoes;
        }
    }
}
