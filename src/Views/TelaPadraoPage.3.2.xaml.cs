using MaterialDesignThemes.Wpf;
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
using static SelsaTro.Functions;
using Application = System.Windows.Application;
using ClipboardHelper = System.Windows.Clipboard;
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
 



        private void salvarConfiguracoes()
        {
            excluirArquivosCertificadoPixEnterprise();
           
            if (!usarCamposPorSistema())
            {
                aplicarServidoresNosCamposPorSistema();
            }
            var alterarConfiguracoes = new AlterarConfiguracoes();
            
            string nomeBranch = txtNomeBranch.Text.Trim();
            string usuarioBanco = txtUsuarioBanco.Text.Trim();
            string senhaBanco = txtSenhaBanco.Password.Trim();
            string urlImagensProdutos = txtUrlImagens.Text.Trim();
            string caminhoDiretorioAbsolutoImagensProdutos = txtCaminhoBaseImagens.Text.Trim();
            string hostBanco = txtHostBanco.Text.Trim();
            string nomeBanco = txtNomeBanco.Text.Trim();
            string ipEnderecoHostAplicacao = txtEnderecoIpServidorAplicacao.Text.Trim();
            string usuarioSistema = txtUsuarioSistema.Text.Trim();
            string senhaSistema = txtSenhaSistema.Password.Trim();
            bool ativarLogsPerformance = chkAtivarLogsPerformance.IsChecked.GetValueOrDefault();
            bool ativarBackupGalraroWeb = chkAtivarBackupGalraroWeb.IsChecked.GetValueOrDefault();
            bool configurarCentralDeCadastros = chkConfigurarCentralDeCadastros.IsChecked.GetValueOrDefault();
            string versaoCentralDeCadastros = txtVersaoCentralDeCadastros.Text.Trim();
            bool configurarEnterprise = chkConfigurarEnterprise.IsChecked.GetValueOrDefault();
            string versaoEnterprise = txtVersaoEnterprise.Text.Trim();
            bool configurarOrcamentoWeb = chkConfigurarOrcWeb.IsChecked.GetValueOrDefault();
            bool configurarRest = chkConfigurarRest.IsChecked.GetValueOrDefault();
            bool configurarAuthServer = chkConfigurarAuthServer.IsChecked.GetValueOrDefault();
            bool configurarSegurancaWeb = chkConfigurarSegurancaWeb.IsChecked.GetValueOrDefault();
            bool configurarCarrinhoDeCompra = chkConfigurarCarrinhoDeCompra.IsChecked.GetValueOrDefault();
            bool configurarFinanceiro = chkConfigurarFinanceiro.IsChecked.GetValueOrDefault();
            bool configurarOrdemDeCompra = chkConfigurarOrdemDeCompra.IsChecked.GetValueOrDefault();
            bool configurarLiberarPendencia = chkConfigurarLiberarPendencia.IsChecked.GetValueOrDefault();
            bool baixarReleaseWeb = chkBaixarReleaseWeb.IsChecked.GetValueOrDefault();
            bool configurarImagensProdutos = chkConfigurarImagensProdutos.IsChecked.GetValueOrDefault();
            bool configurarResourceServer = chkConfigurarResourceServer.IsChecked.GetValueOrDefault();
            string apiKeyWebHookLiquidacaoBoletoTecnoSpeed = txtApiKeyWebHookLiquidacaoBoletoTecnoSpeed.Text.Trim();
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
            bool ativarEventHandlerEnterprise = chkAtivarEventHandlerEnterprise.IsChecked.GetValueOrDefault();
            string hostMicrokafkaEnterpriseEventHandler = txtHostMicrokafkaEnterpriseEventHandler.Text.Trim();
            bool configurarLBVendas = chkConfigurarLBVendas.IsChecked.GetValueOrDefault();
            string lbVendasDominioEmpresa = txtLBVendasDominioEmpresa.Text.Trim();
            string lbVendasSubominioVendas = txtLBVendasSubominioVendas.Text.Trim();
            string lbVendasSubominioRest = txtLBVendasSubominioRest.Text.Trim();
            string lbVendasSubdominioSegurancaWeb = txtLBVendasSubdominioSegurancaWeb.Text.Trim();
            string lbVendasAWSKey = txtLBVendasAWSKey.Text.Trim();
            string lbVendasAWSSecret = txtLBVendasAWSSecret.Password.Trim();
            string lbVendasS3NomeBucket = txtLBVendasS3NomeBucket.Text.Trim();
            string lbVendasS3Regiao = txtLBVendasS3Regiao.Text.Trim();
            bool configurarSitesComHttps = chkConfigurarSitesComHttps.IsChecked.GetValueOrDefault();
            bool configurarWhatsappBot = chkConfigurarWhatsappBot.IsChecked.GetValueOrDefault();
            string versaoWhatsappBot = txtVersaoWhatsappBot.Text.Trim();
            string hostMicrokafkaWhatsappBot = txtHostMicrokafkaWhatsappBot.Text.Trim();
            string hostApiEnterpriseWhatsappBot = txtHostApiEnterpriseWhatsappBot.Text.Trim();
            string portaApiEnterpriseWhatsappBot = txtPortaApiEnterpriseWhatsappBot.Text.Trim();
            string usuarioApiEnterpriseWhatsappBot = txtUsuarioApiEnterpriseWhatsappBot.Text.Trim();
            string senhaApiEnterpriseWhatsappBot = txtSenhaApiEnterpriseWhatsappBot.Password.Trim();
            string diretorioLogsWhatsappBot = txtDiretorioLogsWhatsappBot.Text.Trim();
            string navegadorWhatsappBot = (cmbNavegadorWhatsappBot.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content as string;
            string interfaceWhatsAppBot = (cmbInterfaceWhatsappBot.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content as string;
            string ipEnderecoServidorApiEnterprise = txtEnderecoIpServidorApiEnterprise.Text.Trim();
            string portaServidorApiEnterprise = txtPortaServidorApiEnterprise.Text.Trim();
            bool processamentoAssincronoHabilitado = chkProcessamentoPedidoVendaAssincronoHabilitado.IsChecked.GetValueOrDefault();
            bool configurarMongodbSitesIIS = processamentoAssincronoHabilitado && chkConfigurarServidorLinux.IsChecked.GetValueOrDefault() && chkConfigurarMongoDbSitesIIS.IsChecked.GetValueOrDefault();
            string hostMongodbSitesIIS = configurarMongodbSitesIIS ? txtHostSevidorLinux.Text.Trim() : txtEnderecoMongoDbSitesIIS.Text.Trim();
            string portaMongodbSitesIIS = txtPortaMongoDbSitesIIS.Text.Trim();
            string usuarioMongodbSitesIIS = txtUsuarioMongoDbSitesIIS.Text.Trim();
            string senhaMongodbSitesIIS= txtSenhaMongoDbSitesIIS.Password.Trim();
            string hostEnterpriseCentralDeCadastros = txtHostEnterpriseCentralDeCadastros.Text.Trim();
            bool https = chkHostEnterpriseCentralDeCadastrosUsaHttps.IsChecked.GetValueOrDefault();
            bool configurarServidorLinux = chkConfigurarServidorLinux.IsChecked.GetValueOrDefault();
            string versao = txtVersaoCentralDeCadastros.Text.Trim();
            bool configurarIntecompany = chkConfigurarIntecompany.IsChecked.GetValueOrDefault();
            string hostEnterpriseInterCompany = txtHostEnterpriseInterCompany.Text.Trim();
            string versaoIntercompany = txtVersaoIntercompany.Text.Trim();
            bool configurarColetaDePrecos = chkConfigurarColetaDePreco.IsChecked.GetValueOrDefault();
            string hostApiGatewayColetaDePrecos = txtHostApiGatewayColetaDePreco.Text.Trim();
            string portaApiGatewayColetaDePrecos= txtPortaApiGatewayColetaDePreco.Text.Trim();
            bool configurarApiGatewayParaPixAPrazo= chkConfigurarApiGatewayParaPixAPrazo.IsChecked.GetValueOrDefault();
            bool configurarValidacaoTlsApiGateway = chkConfigurarmTLSApiGateway.IsChecked.GetValueOrDefault();
            string nomeServidorTls = txtNomeServidormTLS.Text.Trim();
            string enderecoCRT = txtCrtmTLS.Text.Trim();
            string enderecoKey = txtKeymTLS.Text.Trim();
            string usuarioColetaPreco = txtUsuarioColetaPreco.Text.Trim();
            string senhaColetaPreco = txtSenhaColetaPreco.Password.Trim();
            string versaoColetaPreco = txtVersaoColetaDePreco.Text.Trim();
            bool ativarAgendamentoColetaPreco = chkAtivarAgendamentoPeriodicoColetaPreco.IsChecked.GetValueOrDefault();
            string horaAgendamentoColetaPreco = txtHoraAgendamentoColetaPreco.Text.Trim();
            bool configurarApiGateway= chkConfigurarApiGateway.IsChecked.GetValueOrDefault();
            string hostApiGateway= txtHostApiEnterpriseApiGateway.Text.Trim();
            int? portaApiGateway = FunctionalExtensions.Pipe(txtPortaApiEnterpriseApiGateway.Text.Trim(), x =>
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
            string hostRestLegado = txtHostRestApiGateway.Text.Trim();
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

            bool configurarPesquisaProduto = chkConfigurPesquisaProduto.IsChecked.GetValueOrDefault();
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
            bool configurarApiWhatsApp= chkConfigurarMuWhatsappApi.IsChecked.GetValueOrDefault();
            bool configurarMuWhatsapp = chkConfigurarMuWhatsapp.IsChecked.GetValueOrDefault();
            string versaoMuWhatsapp= txtVersaoMuWhatsapp.Text.Trim();
            string tipoMuWhatsapp = (cmbMuWhatsapp.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as string;
            bool configurarAgateParaPesquisaProduto = chkConfigurarApiGatewayParaPesquisaProduto.IsChecked.GetValueOrDefault();
            bool configurarAgateParaColetaPreco = chkConfigurarApiGatewayParaColetaPreco.IsChecked.GetValueOrDefault();
            bool configurarAgateParaLiquidacaoAutomatica = chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto.IsChecked.GetValueOrDefault();
            int numeroDiasLogs = new Func<int>(() =>
            {
                //Exceção OK
                try
                {
                    return int.Parse(txtNumeroDiasLogsCassini.Text.Trim());
                }
                catch (Exception)
                {
                    return 10;
                }
            })(); 
            bool configurarzLimpezaImagensDockerWSL = chkConfigurarLimpezaImagensDocker.IsChecked.GetValueOrDefault();
            string tokenAcessoLogs = FunctionalExtensions.Pipe(txtTokenAcessoLogsEnteprise.Password.Trim(), token =>
            {
                return string.IsNullOrEmpty(token) ? "TOKEN_ACESSO_LOGS" : token;
            });
            string enderecoCRTItau = txtCrtItau.Text.Trim();
            string enderecoKeyItau= txtKeyItau.Text.Trim();

            // Primeiro, obtém as configurações atuais do arquivo
            this.ConfiguracoesInstalacao = new ObterConfiguracoes().obter(ConfiguracoesAtualizador.enderecoScriptConfiguracoes(), ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), this.senha());
            

            // Para configurações booleanas que não estão na interface, mantemos os valores existentes no arquivo        

            // Atualiza valores na estrutura mantendo a estrutura original
            ((ConfiguracoesInstalacao.Properties["dadosRelease"].Value as PSObject).Properties["referencia"].Value) = nomeBranch;

            ((ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject).Properties["banco"].Value as PSObject).Properties["host"].Value = hostBanco;
            ((ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject).Properties["banco"].Value as PSObject).Properties["nomeBanco"].Value = nomeBanco;
            ((ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject).Properties["banco"].Value as PSObject).Properties["usuario"].Value = usuarioBanco;
            ((ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject).Properties["banco"].Value as PSObject).Properties["senha"].Value = senhaBanco != null ? senhaBanco.Pipe(CriptografiaSenha.Criptografar) : null;

            ((ConfiguracoesInstalacao.Properties["enderecos"].Value as PSObject).Properties["urlImagensProdutos"].Value) = urlImagensProdutos == "" ? "http://localhost/fotos/" : urlImagensProdutos;
            ((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["imagensProdutos"].Value as PSObject).Properties["diretorioAbsolutoInstalacao"].Value = caminhoDiretorioAbsolutoImagensProdutos == "" ? @"c:\inetpubs\wwwroot\fotos" : caminhoDiretorioAbsolutoImagensProdutos;

            ((ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject).Properties["usuarioAdministrador"].Value as PSObject).Properties["usuario"].Value = usuarioSistema;
            ((ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject).Properties["usuarioAdministrador"].Value as PSObject).Properties["senha"].Value = senhaSistema != null ? senhaSistema.Pipe(CriptografiaSenha.Criptografar) : null;

            ((ConfiguracoesInstalacao.Properties["enderecos"].Value as PSObject).Properties["ipHost"].Value) = ipEnderecoHostAplicacao;

            ConfiguracoesInstalacao.Properties["fazerBackupGalraroWeb"].Value = ativarBackupGalraroWeb;

            (ConfiguracoesInstalacao.Properties["performance"].Value as PSObject).Properties["ativarLogs"].Value = ativarLogsPerformance;
            (ConfiguracoesInstalacao.Properties["centralDeCadastros"].Value as PSObject).Properties["configurar"].Value = configurarCentralDeCadastros;
            (ConfiguracoesInstalacao.Properties["centralDeCadastros"].Value as PSObject).Properties["versao"].Value = versaoCentralDeCadastros;
            (ConfiguracoesInstalacao.Properties["centralDeCadastros"].Value as PSObject).Properties["hostEnterprise"].Value = hostEnterpriseCentralDeCadastros;
            (ConfiguracoesInstalacao.Properties["centralDeCadastros"].Value as PSObject).Properties["https"].Value = https;

            (ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["configurar"].Value = configurarEnterprise;
            (ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["imagem"].Value.Pipe(x => x as PSObject).Properties["versao"].Value = versaoEnterprise;
            (ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["reprocessamentoCustoMedioOnline"].Value.Pipe(pso => pso as PSObject).Properties["ativar"].Value = chkAtivarReprocesamentoCustoMedioOnline.IsChecked.GetValueOrDefault();
            (ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["reprocessamentoCustoMedioOnline"].Value.Pipe(pso => pso as PSObject).Properties["hora"].Value = txtHoraReprocessamentoCustoMedioOnline.Text.Trim();
            (ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["reprocessamentoCustoMedioOnline"].Value.Pipe(pso => pso as PSObject).Properties["minuto"].Value = txtMinutoReprocessamentoCustoMedioOnline.Text.Trim();

            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["orcamentoWeb"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarOrcamentoWeb;
            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["rest"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarRest;
            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["authServer"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarAuthServer;

            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["segurancaWeb"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarSegurancaWeb;
            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["carrinhoDeCompra"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarCarrinhoDeCompra;
            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["financeiro"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarFinanceiro;
            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["ordemDeCompra"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarOrdemDeCompra;
            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["liberarPendencia"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarLiberarPendencia;
            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["imagensProdutos"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarImagensProdutos;
            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["resourceServer"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarResourceServer;

            (ConfiguracoesInstalacao.Properties["dadosRelease"].Value as PSObject).Properties["clonarRepositorio"].Value = baixarReleaseWeb;
            (ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["neocredit"].Value.Pipe(pso => pso as PSObject).Properties["urlWebhook"].Value = apiKeyWebHookLiquidacaoBoletoTecnoSpeed;
            (ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["eventHandler"].Value.Pipe(pso => pso as PSObject).Properties["configurar"].Value = ativarEventHandlerEnterprise;
            (ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["eventHandler"].Value.Pipe(pso => pso as PSObject).Properties["hostMicrokafka"].Value = hostMicrokafkaEnterpriseEventHandler;
            (ConfiguracoesInstalacao.Properties["monitorWMS"].Value as PSObject).Properties["configurar"].Value = configurarMonitorWMS;
            (ConfiguracoesInstalacao.Properties["monitorWMS"].Value as PSObject).Properties["referencia"].Value = versaoMonitorWMS;
            (ConfiguracoesInstalacao.Properties["monitorWMS"].Value as PSObject).Properties["banco"].Value.Pipe(x => x as PSObject).Properties["usuario"].Value = usuarioBancoWMS;
            (ConfiguracoesInstalacao.Properties["monitorWMS"].Value as PSObject).Properties["banco"].Value.Pipe(x => x as PSObject).Properties["senha"].Value = senhaBancoWMS;
            (ConfiguracoesInstalacao.Properties["monitorWMS"].Value as PSObject).Properties["banco"].Value.Pipe(x => x as PSObject).Properties["nome"].Value = nomeBancoWMS;
            (ConfiguracoesInstalacao.Properties["monitorWMS"].Value as PSObject).Properties["banco"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostBancoWMS;
            (ConfiguracoesInstalacao.Properties["monitorWMS"].Value as PSObject).Properties["apiRest"].Value.Pipe(x => x as PSObject).Properties["endereco"].Value = $"http://{enderecoHostRestMonitorWMS}:{portaRestMonitorWMS}/api/";
            (ConfiguracoesInstalacao.Properties["monitorWMS"].Value as PSObject).Properties["apiRest"].Value.Pipe(x => x as PSObject).Properties["usuario"].Value =usuarioApiRestMonitorWMS;
            (ConfiguracoesInstalacao.Properties["monitorWMS"].Value as PSObject).Properties["apiRest"].Value.Pipe(x => x as PSObject).Properties["senha"].Value = senhaApiRestMonitorWMS;
            (ConfiguracoesInstalacao.Properties["monitorWMS"].Value as PSObject).Properties["apiEnterprise"].Value.Pipe(x => x as PSObject).Properties["endereco"].Value = $"http://{hostApiEnterpriseMonitorWMS}:9988/api/";
            (ConfiguracoesInstalacao.Properties["monitorFreteRapido"].Value as PSObject).Properties["configurar"].Value = configurarMonitorFreteRapido;
            (ConfiguracoesInstalacao.Properties["monitorFreteRapido"].Value as PSObject).Properties["imagem"].Value.Pipe(x =>x as PSObject).Properties["versao"].Value = versaoMonitorFreteRapido;
            (ConfiguracoesInstalacao.Properties["monitorFreteRapido"].Value as PSObject).Properties["enderecoApi"].Value = $"{(apiMonitorFreteRapidoEhHTTPS?"https://":"http://")}{hostFreteRapido}:{portaFreteRapido}";
            (ConfiguracoesInstalacao.Properties["monitorFreteRapido"].Value as PSObject).Properties["enderecoHostKafka"].Value = hostMicrokafkaMonitorFreteRapido;
            (ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["configurar"].Value = configurarLBVendas;
            (ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["enderecoDnsOrcamentoWeb"].Value = string.IsNullOrEmpty(lbVendasSubominioVendas) || string.IsNullOrEmpty(lbVendasDominioEmpresa) ? "" : $"{lbVendasSubominioVendas}.{lbVendasDominioEmpresa}";
            (ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["enderecoDnsRest"].Value = string.IsNullOrEmpty(lbVendasSubominioRest) || string.IsNullOrEmpty(lbVendasDominioEmpresa) ? "" : $"{lbVendasSubominioRest}.{lbVendasDominioEmpresa}";
            (ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["enderecoDnsSegurancaWeb"].Value = string.IsNullOrEmpty(lbVendasSubdominioSegurancaWeb) || string.IsNullOrEmpty(lbVendasDominioEmpresa) ? "" : $"{lbVendasSubdominioSegurancaWeb}.{lbVendasDominioEmpresa}";
            (ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["awsKey"].Value = lbVendasAWSKey;
            (ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["awsSecret"].Value = lbVendasAWSSecret;
            (ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["s3Imagens"].Value.Pipe(x => x as PSObject).Properties["bucket"].Value = lbVendasS3NomeBucket;
            (ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"].Value as PSObject).Properties["s3Imagens"].Value.Pipe(x => x as PSObject).Properties["regiao"].Value = lbVendasS3Regiao;


            (ConfiguracoesInstalacao.Properties["microkafka"].Value as PSObject).Properties["configurar"].Value = configurarMicroKafka;
            (ConfiguracoesInstalacao.Properties["microkafka"].Value as PSObject).Properties["versaoMicrokafka"].Value = versaoMicrokafka ?? "";
            (ConfiguracoesInstalacao.Properties["microkafka"].Value as PSObject).Properties["versaoConfigurarMicrokafka"].Value = versaoConfigurarMicrokafka ?? "";
            (ConfiguracoesInstalacao.Properties["certificado"].Value as PSObject).Properties["configurar"].Value = configurarSitesComHttps;

            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["orcamentoWeb"].Value.Pipe(x => x as PSObject).Properties["configurarHttps"].Value = configurarSitesComHttps;
            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["rest"].Value.Pipe(x => x as PSObject).Properties["configurarHttps"].Value = configurarSitesComHttps;
            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["segurancaWeb"].Value.Pipe(x => x as PSObject).Properties["configurarHttps"].Value = configurarSitesComHttps;
            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["imagensProdutos"].Value.Pipe(x => x as PSObject).Properties["configurarHttps"].Value = configurarSitesComHttps;

            (ConfiguracoesInstalacao.Properties["whatsappBot"].Value as PSObject).Properties["configurar"].Value = configurarWhatsappBot;
            (ConfiguracoesInstalacao.Properties["whatsappBot"].Value as PSObject).Properties["versao"].Value = versaoWhatsappBot;
            (ConfiguracoesInstalacao.Properties["whatsappBot"].Value as PSObject).Properties["microkafka"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostMicrokafkaWhatsappBot;
            (ConfiguracoesInstalacao.Properties["whatsappBot"].Value as PSObject).Properties["apiEnterprise"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostApiEnterpriseWhatsappBot;
            (ConfiguracoesInstalacao.Properties["whatsappBot"].Value as PSObject).Properties["apiEnterprise"].Value.Pipe(x => x as PSObject).Properties["porta"].Value = portaApiEnterpriseWhatsappBot;
            (ConfiguracoesInstalacao.Properties["whatsappBot"].Value as PSObject).Properties["apiEnterprise"].Value.Pipe(x => x as PSObject).Properties["usuario"].Value = usuarioApiEnterpriseWhatsappBot;
            (ConfiguracoesInstalacao.Properties["whatsappBot"].Value as PSObject).Properties["apiEnterprise"].Value.Pipe(x => x as PSObject).Properties["senha"].Value = senhaApiEnterpriseWhatsappBot;
            (ConfiguracoesInstalacao.Properties["whatsappBot"].Value as PSObject).Properties["diretorioLogs"].Value = diretorioLogsWhatsappBot;
            (ConfiguracoesInstalacao.Properties["whatsappBot"].Value as PSObject).Properties["navegador"].Value = navegadorWhatsappBot;
            (ConfiguracoesInstalacao.Properties["whatsappBot"].Value as PSObject).Properties["interface"].Value = interfaceWhatsAppBot;
            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["rest"].Value.Pipe(x => x as PSObject).Properties["hostEnterprise"].Value = ipEnderecoServidorApiEnterprise;
            (ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["rest"].Value.Pipe(x => x as PSObject).Properties["portaEnterprise"].Value = portaServidorApiEnterprise;

            PSObject t(PSObject objeto, string nome) { var php = objeto.Properties[nome]; var sob = php?.Value as PSObject ?? new PSObject().Pipe(x => { if (php == null) objeto.Properties.Add(new PSNoteProperty(nome, x)); else php.Value = x; return x; }); return sob; };
            void l(PSObject objeto, string nome, object valor) { if (objeto.Properties[nome] == null) objeto.Properties.Add(new PSNoteProperty(nome, valor)); else objeto.Properties[nome].Value = valor; };
            var lpp = t(ConfiguracoesInstalacao, "ecommerce");
            var lpp2 = t(lpp, "processamentoPedidoVenda");
            var lpp4 = t(lpp2, "assincrono");
            l(lpp4, "habilitado", processamentoAssincronoHabilitado);
            var lpp5 = t(ConfiguracoesInstalacao, "mongodbSitesIIS");
            l(lpp5, "configurar", configurarMongodbSitesIIS);
            l(lpp5, "endereco", hostMongodbSitesIIS);
            l(lpp5, "porta", portaMongodbSitesIIS);
            l(lpp5, "usuario", usuarioMongodbSitesIIS);
            l(lpp5, "senha", senhaMongodbSitesIIS);

            var pppsop = ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject;
            var pppsopo = t(pppsop,"mensageria");
            var mensageriaAtivarDisparoAutomatico = chkAtivarDisparoAutomaticoMensageria.IsChecked.GetValueOrDefault(true);
            l(pppsopo, "ativarDisparoAutomatico", mensageriaAtivarDisparoAutomatico);
            l(pppsopo, "ativarDisparoAutomaticoAniversariantes", mensageriaAtivarDisparoAutomatico && chkAtivarDisparoAutomaticoAniversariantes.IsChecked.GetValueOrDefault(true));

            salvarConfiguracaoServidores(t(ConfiguracoesInstalacao, "servidores"));

            var servidorLinux = (ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject).Properties["servidorLinux"].Value as PSObject;
            var servidorLinuxHost = !configurarServidorLinux ? "HOST" : txtHostSevidorLinux.Text.Trim();
            var servidorLinuxTipoConexao = !configurarServidorLinux ? "NAO_DEFINIDO" : chkUsarConexaoWSL.IsChecked.GetValueOrDefault(false) ? "WSL" : "SSH";
            var servidorLinuxTipoConexaoOuHostAlterado = !string.Equals(servidorLinux.Properties["host"]?.Value as string, servidorLinuxHost, StringComparison.OrdinalIgnoreCase) || !string.Equals(servidorLinux.Properties["tipoConexao"]?.Value as string, servidorLinuxTipoConexao, StringComparison.OrdinalIgnoreCase);
            servidorLinux.Properties["configurar"].Value = configurarServidorLinux;
            servidorLinux.Properties["host"].Value = servidorLinuxHost;
            servidorLinux.Properties["usuario"].Value = !configurarServidorLinux ? "USUARIO" : txtUsuarioServidorLinux.Text.Trim();
            servidorLinux.Properties["senha"].Value = !configurarServidorLinux ? "SENHA" : txtSenhaServidorLinux.Password.Trim().Pipe(CriptografiaSenha.Criptografar);
            servidorLinux.Properties["tipoConexao"].Value = servidorLinuxTipoConexao;
            (servidorLinux.Properties["limpezaImagensDocker"].Value as PSObject).Properties["configurar"].Value = !configurarServidorLinux ? false : configurarzLimpezaImagensDockerWSL;

            if (servidorLinuxTipoConexaoOuHostAlterado) { l(servidorLinux, "fingerprintHostSsh", ""); };

            (ConfiguracoesInstalacao.Properties["cassini"].Value as PSObject).Properties["numeroDeDiasDeLogs"].Value = numeroDiasLogs;


            (ConfiguracoesInstalacao.Properties["intercompany"].Value as PSObject).Properties["configurar"].Value = configurarIntecompany;
            (ConfiguracoesInstalacao.Properties["intercompany"].Value as PSObject).Properties["versao"].Value = versaoIntercompany;
            (ConfiguracoesInstalacao.Properties["intercompany"].Value as PSObject).Properties["hostEnterprise"].Value = hostEnterpriseInterCompany;

            (ConfiguracoesInstalacao.Properties["coletaPrecos"].Value as PSObject).Properties["configurar"].Value = configurarColetaDePrecos;
            (ConfiguracoesInstalacao.Properties["coletaPrecos"].Value as PSObject).Properties["gateway"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostApiGatewayColetaDePrecos;
            (ConfiguracoesInstalacao.Properties["coletaPrecos"].Value as PSObject).Properties["gateway"].Value.Pipe(x => x as PSObject).Properties["porta"].Value = portaApiGatewayColetaDePrecos;
            (ConfiguracoesInstalacao.Properties["coletaPrecos"].Value as PSObject).Properties["usuario"].Value = usuarioColetaPreco;
            (ConfiguracoesInstalacao.Properties["coletaPrecos"].Value as PSObject).Properties["senha"].Value = senhaColetaPreco;
            (ConfiguracoesInstalacao.Properties["coletaPrecos"].Value as PSObject).Properties["versao"].Value = versaoColetaPreco;
            (ConfiguracoesInstalacao.Properties["coletaPrecos"].Value as PSObject).Properties["agenda"].Value.Pipe(x => x as PSObject).Properties["ativar"].Value = ativarAgendamentoColetaPreco;
            (ConfiguracoesInstalacao.Properties["coletaPrecos"].Value as PSObject).Properties["agenda"].Value.Pipe(x => x as PSObject).Properties["hora"].Value = horaAgendamentoColetaPreco;

            (ConfiguracoesInstalacao.Properties["api-gateway"].Value as PSObject).Properties["configurar"].Value = configurarApiGateway;
            (ConfiguracoesInstalacao.Properties["api-gateway"].Value as PSObject).Properties["porta"].Value = portaServicoApiGateway;
            (ConfiguracoesInstalacao.Properties["api-gateway"].Value as PSObject).Properties["configurarParaPesquisaProduto"].Value = configurarAgateParaPesquisaProduto;
            (ConfiguracoesInstalacao.Properties["api-gateway"].Value as PSObject).Properties["configurarParaColetaPrecos"].Value = configurarAgateParaColetaPreco;
            (ConfiguracoesInstalacao.Properties["api-gateway"].Value as PSObject).Properties["configurarParaLiquidacaoAutomaticaBoleto"].Value = configurarAgateParaLiquidacaoAutomatica;
            (ConfiguracoesInstalacao.Properties["api-gateway"].Value as PSObject).Properties["configurarParaPixAPrazo"].Value = configurarApiGatewayParaPixAPrazo;
            (ConfiguracoesInstalacao.Properties["api-gateway"].Value as PSObject).Properties["mtls"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarValidacaoTlsApiGateway;
            (ConfiguracoesInstalacao.Properties["api-gateway"].Value as PSObject).Properties["mtls"].Value.Pipe(x => x as PSObject).Properties["nomeServidor"].Value = nomeServidorTls;
            (ConfiguracoesInstalacao.Properties["api-gateway"].Value as PSObject).Properties["mtls"].Value.Pipe(x => x as PSObject).Properties["certificados"].Value.Pipe(x => x as PSObject).Properties["enderecoCrt"].Value = enderecoCRT;
            (ConfiguracoesInstalacao.Properties["api-gateway"].Value as PSObject).Properties["mtls"].Value.Pipe(x => x as PSObject).Properties["certificados"].Value.Pipe(x => x as PSObject).Properties["enderecoKey"].Value = enderecoKey;


            Func<string, PSObject> lBackEndPorNome = (string nome) =>
            {
                var backend = (((ConfiguracoesInstalacao.Properties["api-gateway"].Value as PSObject).Properties["backends"].Value) as object[]).First(x => (((x as PSObject).Properties["nome"].Value) as string) == nome) as PSObject;
                return backend;
            };

            (ConfiguracoesInstalacao.Properties["pesquisaProduto"].Value as PSObject).Properties["configurar"].Value = configurarPesquisaProduto;
            (ConfiguracoesInstalacao.Properties["pesquisaProduto"].Value as PSObject).Properties["versao"].Value = versaoPesquisaProduto;
            (ConfiguracoesInstalacao.Properties["pesquisaProduto"].Value as PSObject).Properties["api-gateway"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostApiGatewayPesquisaProduto;
            (ConfiguracoesInstalacao.Properties["pesquisaProduto"].Value as PSObject).Properties["api-gateway"].Value.Pipe(x => x as PSObject).Properties["porta"].Value = portaApiGatewayPesquisaProduto;

            (ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["tokenAcessoLogs"].Value = tokenAcessoLogs;
            (ConfiguracoesInstalacao.Properties["centralDeRelatorios"].Value as PSObject).Properties["configurar"].Value = configurarCentralDeRelatorios;
            (ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["renderizador"].Value.Pipe(x => x as PSObject).Properties["configurar"].Value = configurarCentralDeRelatorios || configurarEnterprise;
            (ConfiguracoesInstalacao.Properties["centralDeRelatorios"].Value as PSObject).Properties["versao"].Value = versaoCentralDeRelatorios;
            (ConfiguracoesInstalacao.Properties["centralDeRelatorios"].Value as PSObject).Properties["enterprise"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostEnterpriseCentralDeRelatorios;
            (ConfiguracoesInstalacao.Properties["centralDeRelatorios"].Value as PSObject).Properties["enterprise"].Value.Pipe(x => x as PSObject).Properties["porta"].Value = portaEnterpriseCentralDeRelatorios;
            (ConfiguracoesInstalacao.Properties["centralDeRelatorios"].Value as PSObject).Properties["rest"].Value.Pipe(x => x as PSObject).Properties["host"].Value = hostRestLegadoCentralDeRelatorios;
            (ConfiguracoesInstalacao.Properties["centralDeRelatorios"].Value as PSObject).Properties["rest"].Value.Pipe(x => x as PSObject).Properties["porta"].Value = portaRestLegadoCentralDeRelatorios;

            (ConfiguracoesInstalacao.Properties["cassini"].Value as PSObject).Properties["configurar"].Value = configurarCassini;
            (ConfiguracoesInstalacao.Properties["muWhatsapp"].Value as PSObject).Properties["configurarApi"].Value = configurarApiWhatsApp;
            (ConfiguracoesInstalacao.Properties["muWhatsapp"].Value as PSObject).Properties["configurar"].Value = cmbMuWhatsapp.SelectedItem != null;
            (ConfiguracoesInstalacao.Properties["muWhatsapp"].Value as PSObject).Properties["versao"].Value = versaoMuWhatsapp;
            (ConfiguracoesInstalacao.Properties["muWhatsapp"].Value as PSObject).Properties["tipo"].Value = tipoMuWhatsapp;

            //Flag para a interface do mw que verifica se pode utilizar o Itau
            if (string.IsNullOrEmpty(txtCrtItau.Text) || string.IsNullOrEmpty(txtKeyItau.Text))
            {
                (ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["certificadosPix"].Value.Pipe(x => x as PSObject).Properties["configurado"].Value = false;
            }

            var apiGatewayApiEnterprise = lBackEndPorNome("ApiEnterprise");
            apiGatewayApiEnterprise.Properties["host"].Value = hostApiGateway;
            apiGatewayApiEnterprise.Properties["porta"].Value = portaApiGateway;

            var apiGatewayRest = lBackEndPorNome("Rest");
            apiGatewayRest.Properties["host"].Value = hostRestLegado;
            apiGatewayRest.Properties["porta"].Value = portaRestLegado;

            alterarConfiguracoes.salvar(ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), ConfiguracoesAtualizador.enderecoScriptConfiguracoes(), this.ConfiguracoesInstalacao, senha(), ConfiguracoesAtualizador.enderecoChavePublica(), ConfiguracoesAtualizador.forcarUsoDeArquivosCriptografados());
        }
    }
}
