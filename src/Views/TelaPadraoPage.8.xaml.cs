/*
 * Copies a saved installation configuration, held as nested PowerShell PSObject sections, into the
 * controls of this WPF page. Every section is reached by chained property lookups. Missing
 * optional sections yield null or a default, so a partial configuration still opens. Some boxes
 * are derived from values set earlier in the same pass rather than read from the configuration, so
 * the order of assignments matters. After helper loads for the Linux server, PIX certificates,
 * newer applications and servers, the page raises OnLiberarEsperaBloqueante as the final step.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using SelsaTro.Util;

namespace SelsaTro.Views
{
    public partial class TelaPadraoPage : Page
    {
        /// <summary>
        /// Fills every form control from ConfiguracoesInstalacao in one pass.
        /// PSObject.Properties[name] returns null for an absent key, and the null-conditional
        /// chains turn that into an empty box or an unchecked box. Checkboxes read with "as bool?
        /// == true" are checked only when the stored value is a real boolean true. A string "true",
        /// a number or a missing key leaves them unchecked.
        /// </summary>
        private void AtualizarCamposTela()
        {
            // These three sections are read once and reused below. The direct dereferences that
            // follow rely on dadosRelease, enderecos and acessos being present.
            var dadosRelease = ConfiguracoesInstalacao.Properties["dadosRelease"].Value as PSObject;
            var enderecos = ConfiguracoesInstalacao.Properties["enderecos"].Value as PSObject;
            var acessos = ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject;

            txtNomeBranch.Text = dadosRelease.Properties["referencia"].Value as string;
            // This IP text is read back further down as the default host for several WMS and load
            // balancer boxes, so it must be assigned before them.
            txtEnderecoIpServidorAplicacao.Text = enderecos.Properties["ipHost"].Value as string;
            txtHostBanco.Text = (acessos.Properties["banco"].Value as PSObject).Properties["host"].Value as string;
            txtNomeBanco.Text = (acessos.Properties["banco"].Value as PSObject).Properties["nomeBanco"].Value as string;
            txtUsuarioBanco.Text = (acessos.Properties["banco"].Value as PSObject).Properties["usuario"].Value as string;
            // The stored database password goes through CriptografiaSenha.Descriptografar only
            // when it is a string, because the ?. skips the call when the value is null.
            txtSenhaBanco.Password = ((acessos.Properties["banco"].Value as PSObject).Properties["senha"].Value as string)
                ?.Pipe(CriptografiaSenha.Descriptografar);
            txtUrlImagens.Text = enderecos.Properties["urlImagensProdutos"].Value as string;
            txtCaminhoBaseImagens.Text = ((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject)
                .Properties["imagensProdutos"].Value as PSObject)
                .Properties["diretorioAbsolutoInstalacao"].Value as string;
            txtUsuarioSistema.Text = (acessos.Properties["usuarioAdministrador"].Value as PSObject).Properties["usuario"].Value as string;
            // The administrator password is decrypted the same way as the database password, and
            // only when a string is stored.
            txtSenhaSistema.Password = ((acessos.Properties["usuarioAdministrador"].Value as PSObject).Properties["senha"].Value as string)
                ?.Pipe(CriptografiaSenha.Descriptografar);
            // Unlike most checkboxes here, "?? true" makes backup default to checked when the key
            // is missing or not a boolean.
            chkAtivarBackupGalraroWeb.IsChecked = ConfiguracoesInstalacao.Properties["fazerBackupGalraroWeb"]?.Value as bool? ?? true;
            // The "performance" section is optional. If the section or its ativarLogs key is
            // absent, the chain yields null and the comparison with true leaves the box unchecked.
            chkAtivarLogsPerformance.IsChecked = ((ConfiguracoesInstalacao.Properties["performance"]?.Value as PSObject)
                ?.Properties?["ativarLogs"]?.Value) as bool? == true;

            chkConfigurarCentralDeCadastros.IsChecked = ((ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)
                ?.Properties?["configurar"]?.Value) as bool? == true;
            txtVersaoCentralDeCadastros.Text = (ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)
                ?.Properties?["versao"]?.Value as string;
            txtHostEnterpriseCentralDeCadastros.Text = (ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)
                ?.Properties?["hostEnterprise"]?.Value as string;
            chkHostEnterpriseCentralDeCadastrosUsaHttps.IsChecked = ((ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)
                ?.Properties?["https"]?.Value) as bool? == true;
            txtVersaoCentralDeCadastros.Text = (ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)
                ?.Properties?["versao"]?.Value as string;

            chkConfigurarEnterprise.IsChecked = ((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                ?.Properties?["configurar"]?.Value) as bool? == true;
            // The enterprise version comes from the nested imagem sub-section, not from a versao
            // key directly under enterprise.
            txtVersaoEnterprise.Text = ((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                ?.Properties?["imagem"]?.Value as PSObject)?.Properties?["versao"]?.Value as string;

            // The online reprocessing flag sits two levels down, under
            // enterprise.reprocessamentoCustoMedioOnline.ativar, and only a boolean true checks
            // it.
            chkAtivarReprocessamentoCustoMedioOnline.IsChecked = (((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["reprocessamentoCustoMedioOnline"]?.Value) as PSObject)?.Properties?["ativar"]?.Value as bool? == true;
            // The hour is shown as typed, except that the literal NAO_DEFINIDO and a missing value
            // both become an empty box. For example, "03" shows "03" and "NAO_DEFINIDO" shows "".
            txtHoraReprocessamentoCustoMedioOnline.Text = ((((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["reprocessamentoCustoMedioOnline"]?.Value) as PSObject)?.Properties?["hora"]?.Value as string)?.Pipe(s => s == "NAO_DEFINIDO" ? "" : s) ?? "";
            // The minute follows the same rule as the hour, so NAO_DEFINIDO or null gives "", and
            // any other string is shown unchanged.
            txtMinutoReprocessamentoCustoMedioOnline.Text = ((((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["reprocessamentoCustoMedioOnline"]?.Value) as PSObject)?.Properties?["minuto"]?.Value as string)?.Pipe(s => s == "NAO_DEFINIDO" ? "" : s) ?? "";
            // The servicos entries are dereferenced without null checks, so each service
            // sub-section and its configurar key must exist for the page to load.
            chkConfigurarOrcWeb.IsChecked = (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject)
                .Properties["orcamentoWeb"].Value as PSObject).Properties["configurar"].Value) as bool? == true;
            chkConfigurarRest.IsChecked = (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject)
                .Properties["rest"].Value as PSObject).Properties["configurar"].Value) as bool? == true;
            chkConfigurarCarrinhoDeCompra.IsChecked = (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject)
                .Properties["carrinhoDeCompra"].Value as PSObject).Properties["configurar"].Value) as bool? == true;
            chkConfigurarFinanceiro.IsChecked = (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject)
                .Properties["financeiro"].Value as PSObject).Properties["configurar"].Value) as bool? == true;
            chkConfigurarOrdemDeCompra.IsChecked = (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject)
                .Properties["ordemDeCompra"].Value as PSObject).Properties["configurar"].Value) as bool? == true;
            chkConfigurarLiberarPendencia.IsChecked = (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject)
                .Properties["liberarPendencia"].Value as PSObject).Properties["configurar"].Value) as bool? == true;

            // Release download is tied to dadosRelease.clonarRepositorio, and the box is checked
            // only when that value is a boolean true.
            chkBaixarReleaseWeb.IsChecked = (((ConfiguracoesInstalacao.Properties["dadosRelease"].Value as PSObject)
                .Properties["clonarRepositorio"].Value) as bool? == true);
            // The event handler checkbox and the Kafka host below both read the
            // enterprise.eventHandler sub-section.
            chkAtivarEventHandlerEnterprise.IsChecked = (
                ((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                    ?.Properties?["eventHandler"]?.Value as PSObject)?.Properties?["configurar"]?.Value
            ) as bool? == true;
            txtHostMicrokafkaEnterpriseEventHandler.Text = (
                ((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                    ?.Properties?["eventHandler"]?.Value as PSObject)?.Properties?["hostMicrokafka"]?.Value
            ) as string;
            chkConfigurarMonitorWMS.IsChecked = (
                ((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                    ?.Properties?["configurar"]?.Value)
            ) as bool? == true;
            txtVersaoMonitorWMS.Text = (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                    ?.Properties?["referencia"]?.Value)
            ) as string;
            txtHostBancoWMS.Text = (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                    ?.Properties?["banco"]?.Value as PSObject)?.Properties?["host"]?.Value
            ) as string;
            txtNomeBancoWMS.Text = (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                    ?.Properties?["banco"]?.Value as PSObject)?.Properties?["nome"])?.Value as string;
            txtUsuarioBancoWMS.Text = (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                    ?.Properties?["banco"]?.Value as PSObject)?.Properties?["usuario"]?.Value
            ) as string;
            // The WMS database password is put into the box exactly as stored, without the
            // Descriptografar call used for the main database password.
            txtSenhaBancoWMS.Password = (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                    ?.Properties?["banco"]?.Value as PSObject)?.Properties?["senha"]?.Value
            ) as string;
            // The WMS REST host is not read from the configuration. It is copied from the
            // application server IP box filled earlier, and the port is always "9000".
            Func<string> DefinirHostRestMonitorWMSPadrao = () => txtEnderecoIpServidorAplicacao.Text;
            Func<string> DefinirPortaRestMonitorWMSPadrao = () => "9000";
            txtEnderecoHostRestMonitorWMS.Text = DefinirHostRestMonitorWMSPadrao();
            txtPortaRestMonitorWMS.Text = DefinirPortaRestMonitorWMSPadrao();
            txtUsuarioApiRestMonitorWMS.Text = (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                    ?.Properties?["apiRest"]?.Value as PSObject)?.Properties?["usuario"]?.Value
            ) as string;
            // The WMS API REST password is also assigned as stored, with no decryption step.
            txtSenhaApiRestMonitorWMS.Password = (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                    ?.Properties?["apiRest"]?.Value as PSObject)?.Properties?["senha"]?.Value
            ) as string;
            // The enterprise API host for WMS is likewise taken from the application server IP
            // box, never from the saved configuration.
            Func<string> DefinirHostApiEnterpriseMonitorWMS = () => txtEnderecoIpServidorAplicacao.Text;
            txtEnderecoHostApiEnterpriseMonitorWMS.Text = DefinirHostApiEnterpriseMonitorWMS();
            chkConfigurarMicroKafka.IsChecked = (
                ((ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)
                    ?.Properties?["configurar"]?.Value)
            ) as bool? == true;
            // "?? \"\"" gives the microkafka version boxes an empty string instead of null when
            // the key or section is missing.
            txtVersaoMicrokafka.Text = ((ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)
                ?.Properties?["versaoMicrokafka"]?.Value) as string ?? "";
            txtVersaoConfigurarMicrokafka.Text = ((ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)
                ?.Properties?["versaoConfigurarMicrokafka"]?.Value) as string ?? "";
            chkConfigurarMonitorFreteRapido.IsChecked = (
                ((ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value as PSObject)
                    ?.Properties?["configurar"]?.Value)
            ) as bool? == true;
            chkConfigurarSitesComHttps.IsChecked = (
                ((ConfiguracoesInstalacao.Properties["certificado"]?.Value as PSObject)
                    ?.Properties?["configurar"]?.Value)
            ) as bool? == true;
            // This call runs between the certificate and intercompany assignments. Anything it
            // sets is in place before the rest of the method continues.
            carregarDadosServidorLinux();
            chkConfigurarIntercompany.IsChecked = (
                ((ConfiguracoesInstalacao.Properties["intercompany"]?.Value as PSObject)
                    ?.Properties?["configurar"]?.Value)
            ) as bool? == true;
            txtVersaoIntercompany.Text = ((ConfiguracoesInstalacao.Properties["intercompany"]?.Value as PSObject)
                ?.Properties?["versao"]?.Value) as string;
            txtHostEnterpriseInterCompany.Text = ((ConfiguracoesInstalacao.Properties["intercompany"]?.Value as PSObject)
                ?.Properties?["hostEnterprise"]?.Value) as string;
            txtVersaoIntercompany.Text = ((ConfiguracoesInstalacao.Properties["intercompany"]?.Value as PSObject)
                ?.Properties?["versao"]?.Value) as string;
            chkConfigurarColetaDePreco.IsChecked = (
                ((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)
                    ?.Properties?["configurar"]?.Value)
            ) as bool? == true;
            // The gateway host and port for price collection come from coletaPrecos.gateway, and
            // each is kept only when it is stored as a string.
            txtHostApiGatewayColetaDePreco.Text = ((((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)
                    ?.Properties?["gateway"]?.Value) as PSObject)
                    ?.Properties?["host"]?.Value) as string;
            txtPortaApiGatewayColetaDePreco.Text = ((((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)
                    ?.Properties?["gateway"]?.Value) as PSObject)
                    ?.Properties?["porta"]?.Value) as string;
            txtUsuarioColetaPreco.Text = ((((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)
                    ?.Properties?["usuario"]?.Value))) as string;
            txtSenhaColetaPreco.Password = ((((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)
                    ?.Properties?["senha"]?.Value))) as string;
            txtVersaoColetaDePreco.Text = ((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)
                    ?.Properties?["versao"]?.Value) as string;
            // The schedule sub-section is reached through coletaPrecos.agenda, and both the
            // activation flag and the hour come from there.
            chkAtivarAgendamentoPeriodicoColetaPreco.IsChecked = ((((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)
                    ?.Properties["agenda"]?.Value) as PSObject)?.Properties?["ativar"]?.Value) as bool? == true;
            txtHoraAgendamentoColetaPreco.Text = (((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)
                    ?.Properties["agenda"]?.Value) as PSObject)?.Properties?["hora"]?.Value as string;
            chkConfigurarCassini.IsChecked =
                (((ConfiguracoesInstalacao.Properties["cassini"]?.Value as PSObject)
                    ?.Properties?["configurar"]?.Value)) as bool? == true;
            // The API key is read only to test whether one exists, and "?? \"\"" turns a missing
            // key into an empty string.
            string apiKeyTecnoSpeed = ((((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                    ?.Properties?["tecnospeed"]?.Value) as PSObject)
                    ?.Properties?["apikey"]?.Value) as string ?? "";
            // When a key is stored, the text box gets a fixed notice rather than the key itself.
            // When no key is stored, the box keeps whatever text it already had.
            if (!string.IsNullOrEmpty(apiKeyTecnoSpeed))
            {
                txtApiKeyWebHookLiquidacaoBoletoTecnoSpeed.Text = "Api key Ja Configurada";
            }

            // The certificate display is refreshed from the configuration only if no PIX
            // certificates were picked during this session, so choices made on the page are not
            // overwritten.
            if(!certificadosPixSelecionadosNestaSessao ){
                // Certificates waiting for deployment are shown as pending. Otherwise the
                // configured certificate status is fetched and displayed.
                if(certificadosPixAguardandoImplantacao){
                    atualizarExibicaoCertificadosPixPendentes();
                }else{
                    var statusCertificados = obterStatusCertificadosPixConfigurados();
                    atualizarExibicaoCertificadosPix(statusCertificados);
                }
            }

			// The freight monitor API settings come back as one tuple, and its usaHttps, host and
			// porta members feed the three controls below.
			var apiMonitorFreteRapidoConfigs = ObterHostPortaEHttp();
            var ehHttps = apiMonitorFreteRapidoConfigs.usaHttps;
            var host = apiMonitorFreteRapidoConfigs.host;
            var porta = apiMonitorFreteRapidoConfigs.porta;

            chkApiMonitorFreteRapidoEhHTTPS.IsChecked = ehHttps;
            txtHostFreteRapido.Text = host;
            txtPortaFreteRapido.Text = porta;
            txtVersaoMonitorFreteRapido.Text = (((ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value as PSObject)
                    ?.Properties?["imagem"]?.Value) as PSObject)?.Properties?["versao"]?.Value as string;
            txtHostMicrokafkaMonitorFreteRapido.Text = (((ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value as PSObject)
                    ?.Properties?["enderecoHostKafka"]?.Value)) as string;
            // The load balancer section is optional, so a missing section or configurar key leaves
            // the checkbox unchecked.
            chkConfigurarLBVendas.IsChecked = (((ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)
                ?.Properties["configurar"]?.Value) as bool? == true);
            // The company domain box for the load balancer is prefilled with the application
            // server IP text, not with a stored value.
            Func<string> definirDominioEmpresaLBVendasPadrao = () => txtEnderecoIpServidorAplicacao.Text;
            // Returns the text before the first dot of a DNS name. For example,
            // "vendas.empresa.com" gives "vendas". A name with no dot makes IndexOf return -1,
            // Substring(0, -1) throws ArgumentOutOfRangeException, and the result is "". A null
            // name throws NullReferenceException, which also gives "".
            Func<string, string> definirSubdominioPorCompleto = (enderecoDns) => {
                try {
                    var ultimoPonto = enderecoDns.IndexOf(".");
                    return enderecoDns.Substring(0, ultimoPonto);
                } catch(System.ArgumentOutOfRangeException){
                    return "";
                }catch(NullReferenceException){
                    return "";
                }
            };
            txtLBVendasDominioEmpresa.Text = definirDominioEmpresaLBVendasPadrao();
            // The three stored DNS names may be null, and the subdomain helper turns a null name
            // into "".
            var enderecoDnsOrcamentoWeb = ((ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)
                ?.Properties["enderecoDnsOrcamentoWeb"]?.Value) as string;
            var enderecoDnsRest = ((ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)
                ?.Properties["enderecoDnsRest"]?.Value) as string;
            var enderecoDnsSegurancaWeb = ((ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)
                ?.Properties["enderecoDnsSegurancaWeb"]?.Value) as string;
            // Only the subdomain part of each stored DNS name is shown, so "rest.empresa.com"
            // fills the REST box with "rest".
            txtLBVendasSubdominioVendas.Text = definirSubdominioPorCompleto(enderecoDnsOrcamentoWeb);
            txtLBVendasSubdominioRest.Text = definirSubdominioPorCompleto(enderecoDnsRest);
            txtLBVendasSubdominioSegurancaWeb.Text = definirSubdominioPorCompleto(enderecoDnsSegurancaWeb);
            txtLBVendasAWSKey.Text = (((ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)
                ?.Properties["awsKey"]?.Value)) as string;
            // The AWS secret goes into a password box as stored.
            txtLBVendasAWSSecret.Password = (((ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)
                ?.Properties["awsSecret"]?.Value)) as string;
            // The S3 bucket and region come from the s3Imagens sub-section of the load balancer
            // settings.
            txtLBVendasS3NomeBucket.Text = (((((ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)
                ?.Properties["s3Imagens"]?.Value)) as PSObject)?.Properties["bucket"]?.Value) as string;
            txtLBVendasS3Regiao.Text = (((((ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)
                ?.Properties["s3Imagens"]?.Value)) as PSObject)?.Properties["regiao"]?.Value) as string;
            chkConfigurarWhatsappBot.IsChecked = (
                ((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)
                    ?.Properties?["configurar"]?.Value)
            ) as bool? == true;
            txtVersaoWhatsappBot.Text = (((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)
                    ?.Properties?["versao"]?.Value)) as string;
            txtHostMicrokafkaWhatsappBot.Text = ((
                ((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)
                    ?.Properties?["microkafka"]?.Value as PSObject)
                    ?.Properties?["host"]?.Value)) as string;
            txtPortaApiEnterpriseWhatsappBot.Text = (((
                ((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)
                    ?.Properties?["apiEnterprise"]?.Value as PSObject)
                    ?.Properties?["porta"]?.Value))) as string;
            txtHostApiEnterpriseWhatsappBot.Text = (((
                ((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)
                    ?.Properties?["apiEnterprise"]?.Value as PSObject)
                    ?.Properties?["host"]?.Value))) as string;
            txtUsuarioApiEnterpriseWhatsappBot.Text = (((
                ((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)
                    ?.Properties?["apiEnterprise"]?.Value as PSObject)
                    ?.Properties?["usuario"]?.Value))) as string;
            txtSenhaApiEnterpriseWhatsappBot.Password = (((
                ((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)
                    ?.Properties?["apiEnterprise"]?.Value as PSObject)
                    ?.Properties?["senha"]?.Value))) as string;
            txtDiretorioLogsWhatsappBot.Text = ((
                ((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)
                    ?.Properties?["diretorioLogs"]?.Value))) as string;
            // The browser and interface combo boxes are set by SelectedValue, so the stored
            // strings must match the items' values to select anything.
            cmbNavegadorWhatsappBot.SelectedValue = (((
                ((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)
                    ?.Properties?["navegador"]?.Value))) as string);
            cmbInterfaceWhatsappBot.SelectedValue = (((
                ((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)
                    ?.Properties?["interface"]?.Value))) as string);
            // The enterprise API host and port come from servicos.rest.hostEnterprise and
            // servicos.rest.portaEnterprise, and each is kept only when stored as a string.
            txtEnderecoIpServidorApiEnterprise.Text = (((
                ((((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject)
                    .Properties["rest"].Value)) as PSObject)
                    .Properties["hostEnterprise"].Value) as string));
            txtPortaServidorApiEnterprise.Text = (((
                ((((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject)
                    .Properties["rest"].Value)) as PSObject)
                    .Properties["portaEnterprise"].Value) as string));



            // The asynchronous order processing flag is three levels down, at
            // ecommerce.processamentoPedidoVenda.assincrono.habilitado. Any missing level leaves
            // the box unchecked.
            var ecommerce = ConfiguracoesInstalacao.Properties["ecommerce"]?.Value as PSObject;
            chkProcessamentoPedidoVendaAssincronoHabilitado.IsChecked = (
                    (
                        (
                            (
                                ecommerce?.Properties["processamentoPedidoVenda"]?.Value
                            ) as PSObject
                        )?.Properties["assincrono"]?.Value as PSObject
                    )
                    ?.Properties["habilitado"]?.Value
                ) as bool? == true;

            var mongoDbSitesIIS = ConfiguracoesInstalacao.Properties["mongodbSitesIIS"]?.Value as PSObject;
            chkConfigurarMongoDbSitesIIS.IsChecked = (mongoDbSitesIIS?.Properties?["configurar"]?.Value) as bool? == true;
            // ToString lets a numeric address or port still show up. A plain "as string" would
            // return null for a number, and "?? \"\"" covers a missing key.
            txtEnderecoMongoDbSitesIIS.Text = (mongoDbSitesIIS?.Properties?["endereco"]?.Value)?.ToString() ?? "";
            txtPortaMongoDbSitesIIS.Text = (mongoDbSitesIIS?.Properties?["porta"]?.Value)?.ToString() ?? "";
            txtUsuarioMongoDbSitesIIS.Text = (mongoDbSitesIIS?.Properties?["usuario"]?.Value)?.ToString() ?? "";
            txtSenhaMongoDbSitesIIS.Password = ((mongoDbSitesIIS?.Properties?["senha"]?.Value) as string) ?? "";
            // This runs after the e-commerce and MongoDB controls hold their loaded values.
            atualizarVisibilidadeEcommerce();

            // The log retention days must be stored as an int. Any other type or a missing key
            // shows "7". For example, a stored 15 shows "15".
            txtNumeroDiasLogsCassini.Text = ((((ConfiguracoesInstalacao.Properties["cassini"]?.Value) as PSObject)
                    ?.Properties["numeroDeDiasDeLogs"]?.Value) as int?) ?.ToString() ?? "7";

            // The api-gateway section drives one main switch plus one switch per feature routed
            // through the gateway, and each is checked only by a boolean true.
            chkConfigurarApiGateway.IsChecked = (((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value) as PSObject)
                    ?.Properties["configurar"]?.Value) as bool? == true;
            chkConfigurarApiGatewayParaColetaPreco.IsChecked = (((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value) as PSObject)
                    ?.Properties["configurarParaColetaPrecos"]?.Value) as bool? == true;
            chkConfigurarApiGatewayParaPesquisaProduto.IsChecked = (((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value) as PSObject)
                    ?.Properties["configurarParaPesquisaProduto"]?.Value) as bool? == true;
            chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto.IsChecked = (((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value) as PSObject)
                    ?.Properties["configurarParaLiquidacaoAutomaticaBoleto"]?.Value) as bool? == true;
            chkConfigurarApiGatewayParaPixAPrazo.IsChecked = (((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value) as PSObject)
                    ?.Properties["configurarParaPixAPrazo"]?.Value) as bool? == true;
            chkConfigurarApiGatewayParaConfirmacaoEntrega.IsChecked = (((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value) as PSObject)
                    ?.Properties["configurarParaConfirmacaoEntrega"]?.Value) as bool? == true;
            // The mTLS settings are nested at api-gateway.mtls. The certificate file paths sit one
            // level deeper, under certificados.
            chkConfigurarmTLSApiGateway.IsChecked = ((((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value) as PSObject)
                ?.Properties["mtls"]?.Value) as PSObject)?.Properties["configurar"]?.Value as bool? == true;
            txtNomeServidormTLS.Text = (((((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value) as PSObject)
                ?.Properties["mtls"]?.Value) as PSObject)?.Properties["nomeServidor"]?.Value) as string;
            txtCrtmTLS.Text = (((((((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value) as PSObject)
                ?.Properties["mtls"]?.Value) as PSObject)?.Properties["certificados"]?.Value) as PSObject)?.Properties["enderecoCrt"]?.Value) as string;
            txtKeymTLS.Text =  (((((((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value) as PSObject)
                ?.Properties["mtls"]?.Value) as PSObject)?.Properties["certificados"]?.Value) as PSObject)?.Properties["enderecoKey"]?.Value) as string;

            chkConfigurarPesquisaProduto.IsChecked = (((ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value) as PSObject)
                    ?.Properties["configurar"]?.Value) as bool? == true;
            txtVersaoPesquisaDeProduto.Text = (((ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value) as PSObject)
                    ?.Properties["versao"]?.Value) as string;
            // The product search gateway host and port come from the "api-gateway" sub-section of
            // pesquisaProduto.
            txtHostApiGatewayPesquisaProduto.Text = ((
                (ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)?.Properties?["api-gateway"]?.Value as PSObject)
                ?.Properties?["host"]?.Value) as string;

            txtPortaApiGatewayPesquisaProduto.Text = ((
            (ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)?.Properties?["api-gateway"]?.Value as PSObject)
                ?.Properties?["porta"]?.Value) as string;

            chkConfigurarCentralDeRelatorios.IsChecked = ((ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
                ?.Properties?["configurar"]?.Value) as bool? == true;
            txtVersaoCentralDeRelatorios.Text = (ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
                ?.Properties?["versao"]?.Value as string;
            // The report center reads host and port pairs from its enterprise and rest
            // sub-sections, and each value is kept only when it is a string.
            txtHostEnterpriseCentralDeRelatorios.Text = ((ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
                ?.Properties?["enterprise"]?.Value as PSObject)?.Properties?["host"]?.Value as string;
            txtPortaEnterpriseCentralDeRelatorios.Text = ((ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
                ?.Properties?["enterprise"]?.Value as PSObject)?.Properties?["porta"]?.Value as string;
            txtHostRestLegadoCentralDeRelatorios.Text = ((ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
                ?.Properties?["rest"]?.Value as PSObject)?.Properties?["host"]?.Value as string;
            txtPortaRestLegadoCentralDeRelatorios.Text = ((ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
                ?.Properties?["rest"]?.Value as PSObject)?.Properties?["porta"]?.Value as string;

            chkConfigurarLorlaVoApi.IsChecked = ((ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value as PSObject)
                ?.Properties?["configurarApi"]?.Value) as bool? == true;
            txtVersaoLorlaVo.Text = (ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value as PSObject)
                ?.Properties?["versao"]?.Value as string;

            var configuracoesWeb = ConfiguracoesInstalacao.Properties["configuracoesWeb"]?.Value as PSObject;
            // This checkbox defaults to checked when the configuracoesWeb section or its
            // configurar key is missing.
            chkConfigurarConfiguracoesWeb.IsChecked = (configuracoesWeb?.Properties["configurar"]?.Value) as bool? ?? true;
            var versaoConfiguracoesWeb = configuracoesWeb?.Properties["versao"]?.Value as string;
            // A missing, blank or "latest" version, compared after trimming and ignoring case,
            // shows "master". Any other value is shown untrimmed. For example, " Latest " gives
            // "master" and "1.4" gives "1.4".
            txtVersaoConfiguracoesWeb.Text = !string.IsNullOrWhiteSpace(versaoConfiguracoesWeb)
                && !string.Equals(versaoConfiguracoesWeb.Trim(), "latest", StringComparison.OrdinalIgnoreCase)
                ? versaoConfiguracoesWeb
                : "master";

            // The stored type is lowercased before matching the combo items. The enable checkbox
            // then follows whatever SelectedValue holds after the assignment, so a missing type
            // leaves it unchecked.
            cmbLorlaVo.SelectedValue = (ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value as PSObject)?.Properties?["tipo"]?.Value?.ToString()?.ToLower();
            chkConfigurarLorlaVo.IsChecked = cmbLorlaVo.SelectedValue != null;

            // The enterprise section is read again here to reach the mensageria and
            // encerramentoWhatsapp sub-sections.
            var enterprise = ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject;
            var mensageria = enterprise?.Properties?["mensageria"]?.Value as PSObject;

            // Both automatic sending switches default to checked when the value is missing or not
            // a boolean.
            chkAtivarDisparoAutomaticoMensageria.IsChecked = (mensageria?.Properties?["ativarDisparoAutomatico"]?.Value) as bool? ?? true;
            chkAtivarDisparoAutomaticoAniversariantes.IsChecked = (mensageria?.Properties?["ativarDisparoAutomaticoAniversariantes"]?.Value) as bool? ?? true;

            var contasAReceberAVencer = mensageria?.Properties?["contasAReceberAVencer"]?.Value as PSObject;
            chkAtivarContasAReceberAVencer.IsChecked = (contasAReceberAVencer?.Properties?["ativar"]?.Value) as bool? == true;
            // The raw stored values for days, hour and minute are handed to ObterTextoParaExibir
            // together with 7, 9 and 0 respectively.
            txtDiasVencimentoContasAReceberAVencer.Text = SelsaTro.CasosDeUso.CalcularDataInicioContasAReceberAVencer
                .ObterTextoParaExibir(contasAReceberAVencer?.Properties?["diasVencimento"]?.Value, 7);
            txtHoraContasAReceberAVencer.Text = SelsaTro.CasosDeUso.CalcularDataInicioContasAReceberAVencer
                .ObterTextoParaExibir(contasAReceberAVencer?.Properties?["hora"]?.Value, 9);
            txtMinutoContasAReceberAVencer.Text = SelsaTro.CasosDeUso.CalcularDataInicioContasAReceberAVencer
                .ObterTextoParaExibir(contasAReceberAVencer?.Properties?["minuto"]?.Value, 0);
            {
                // NormalizarData's result must match "yyyy-MM-dd" exactly under the invariant
                // culture. A null result or any other shape selects today's date instead.
                var dataInicioNormalizada = SelsaTro.CasosDeUso.CalcularDataInicioContasAReceberAVencer
                    .NormalizarData(contasAReceberAVencer?.Properties?["dataInicio"]?.Value);
                dtpDataInicioContasAReceberAVencer.SelectedDate = DateTime.TryParseExact(
                    dataInicioNormalizada,
                    "yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None,
                    out var dataInicio)
                    ? dataInicio
                    : DateTime.Today;
            }
            // This runs after the messaging checkboxes and receivables fields are filled.
            atualizarVisibilidadeDisparoAutomaticoAniversariantes();

            var encerramentoWhatsapp = enterprise?.Properties?["encerramentoWhatsapp"]?.Value as PSObject;
            // The WhatsApp closing job defaults to checked when its section or ativarJob key is
            // absent.
            chkAtivarEncerramentoWhatsapp.IsChecked = (encerramentoWhatsapp?.Properties?["ativarJob"]?.Value) as bool? ?? true;

            // Walks configuracoesWeb.galraRo.provisionamento.clusterAtual.apiGateway.servicos and
            // returns the entry named by nomeAplicacao. It is called for "ApiEnterprise" and
            // "Rest".
            Func<string, PSObject> ObterConfiguracaoAPIGateway = (nomeAplicacao) =>
            {
                var apiEnterprise = ConfiguracoesInstalacao.Properties["configuracoesWeb"]?.Value.AsPSObject()
                    .Properties["galraRo"]?.Value.AsPSObject()
                    .Properties["provisionamento"]?.Value.AsPSObject()
                    .Properties["clusterAtual"]?.Value.AsPSObject()
                    .Properties["apiGateway"]?.Value.AsPSObject()
                    .Properties["servicos"]?.Value.AsPSObject().Properties[nomeAplicacao]?.Value.AsPSObject();
                return apiEnterprise;
            };

            var apiOrcamentoWebConfig = ObterConfiguracaoAPIGateway("ApiEnterprise");
            // A missing ApiEnterprise entry leaves the host box empty.
            txtHostApiEnterpriseApiGateway.Text = apiOrcamentoWebConfig?.Properties["host"]?.Value as string;
            // The port must be stored as an int to be shown. A string or any other type gives an
            // empty box.
            txtPortaApiEnterpriseApiGateway.Text = (apiOrcamentoWebConfig?.Properties["porta"]?.Value as int?)?.ToString() ?? "";

            var restApiConfig = ObterConfiguracaoAPIGateway("Rest");
            // The Rest entry follows the same rules: the host must be a string and the port an
            // int, or the box is left empty.
            txtHostRestApiGateway.Text = restApiConfig?.Properties["host"]?.Value as string;
            txtPortaRestApiGateway.Text = (restApiConfig?.Properties["porta"]?.Value as int?)?.ToString() ?? "";

            // The gateway's own port is read from api-gateway.porta, and only an int value is
            // shown.
            txtPortaApiGateway.Text = ((((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value) as PSObject)
                    ?.Properties["porta"]?.Value) as int?) ?.ToString() ?? "";

            // A stored token equal to the literal TOKEN_ACESSO_LOGS is shown as an empty box. Any
            // other token is shown as stored.
            txtTokenAcessoLogsEnterprise.Password = ((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                ?.Properties?["tokenAcessoLogs"]?.Value as string).Pipe(
                    token => token == "TOKEN_ACESSO_LOGS" ? "" : token);

            // These two loads run after every field above has been filled.
            carregarConfiguracoesDosNovosAplicativos();
            carregarConfiguracaoServidores();

            // Raised as the last step, so it is reached only when every earlier assignment and
            // load completes without throwing.
            OnLiberarEsperaBloqueante.Invoke();
        }
    }
}
