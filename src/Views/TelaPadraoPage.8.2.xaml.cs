/*
 * Fills every field on this page with values read from the nested PSObject held in
 * ConfiguracoesInstalacao when the page loads. It goes one section at a time: release data,
 * addresses, credentials, optional services, WMS, Linux server, API gateway, load balancer,
 * messaging and more, and turns each value into checkbox state, text or password content. Most
 * missing or mistyped values fall back to false, null or an empty string; some stored passwords
 * are decrypted first. A few values come from other helpers: the Frete Rapido monitor data and the
 * PIX certificate status. Some assignments depend on others made earlier in the same pass, so
 * their order matters. The last two steps load the server configuration and then call
 * OnLiberarEsperaBloqueante.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using SelsaTro.Enums;
using SelsaTro.Enums.SistewebRelease;
using SelsaTro.Extensions;
using SelsaTro.Model;
using SelsaTro.Model.Instalacoes;
using SelsaTro.PowerShells;
using SelsaTro.ReleaseSistewebNS;
using SelsaTro.Services;
using SelsaTro.Util;
using static SelsaTro.Util.MessageBoxes;

namespace SelsaTro.Views
{
    public partial class TelaPadraoPage
    {
        /// <summary>
        /// Loaded handler for the page. It builds one local delegate that copies configuration into
        /// the controls and runs it once, synchronously, at the end of the method.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Each assignment below walks the PSObject tree from the root again. There are no
            // cached intermediate sections, except the ecommerce, mongodbSitesIIS and mensageria
            // locals further down.
            Action preencherCamposConfiguracoes = delegate
            {
                // Plain casts with no null-conditional operator. On a PSObject, Properties[name]
                // returns null for an absent member, so dadosRelease and its referencia member
                // must exist or this line throws NullReferenceException.
                this.txtNomeBranch.Text = ((this.ConfiguracoesInstalacao.Properties["dadosRelease"].Value as PSObject).Properties["referencia"]).Value as string;
                // Needs the enderecos section with an ipHost member. A value that is not a string
                // shows as null text.
                this.txtEnderecoIpServidorAplicacao.Text = ((this.ConfiguracoesInstalacao.Properties["enderecos"].Value as PSObject).Properties["ipHost"]).Value as string;
                // The host, nomeBanco and usuario lines each walk acessos.banco again. All of
                // those levels must be present, because no step is null-guarded.
                this.txtHostBanco.Text = ((((this.ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject).Properties["banco"]).Value as PSObject).Properties["host"]).Value as string;
                this.txtNomeBanco.Text = ((((this.ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject).Properties["banco"]).Value as PSObject).Properties["nomeBanco"]).Value as string;
                this.txtUsuarioBanco.Text = ((((this.ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject).Properties["banco"]).Value as PSObject).Properties["usuario"]).Value as string;
                // The ?. before Pipe skips decryption when senha is null or not a string, so the
                // PasswordBox then gets null. Otherwise the stored value goes through
                // CriptografiaSenha.Descriptografar before it is shown.
                this.txtSenhaBanco.Password = (((((this.ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject).Properties["banco"]).Value as PSObject).Properties["senha"]).Value as string)
                       ?.Pipe(CriptografiaSenha.Descriptografar);

                // urlImagensProdutos sits under enderecos, but the base directory on the next line
                // comes from servicos.imagensProdutos.diretorioAbsolutoInstalacao.
                this.txtUrlImagens.Text = ((this.ConfiguracoesInstalacao.Properties["enderecos"].Value as PSObject).Properties["urlImagensProdutos"]).Value as string;
                this.txtCaminhoBaseImagens.Text = ((((this.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["imagensProdutos"]).Value as PSObject).Properties["diretorioAbsolutoInstalacao"]).Value as string;
                // The administrator credentials are read the same way as the bank credentials. The
                // password is decrypted only when a string is present.
                this.txtUsuarioSistema.Text = ((((this.ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject).Properties["usuarioAdministrador"]).Value as PSObject).Properties["usuario"]).Value as string;
                this.txtSenhaSistema.Password = (((((this.ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject).Properties["usuarioAdministrador"]).Value as PSObject).Properties["senha"]).Value as string)
                       ?.Pipe(CriptografiaSenha.Descriptografar);
                // The key fazerBackupGalraroWeb must exist at the root. A null or non-bool value
                // leaves the box unchecked.
                this.chkAtivarBackupGalraroWeb.IsChecked = this.ConfiguracoesInstalacao.Properties["fazerBackupGalraroWeb"].Value as bool? ?? false;
                // Pattern-matching chain: performance must be a PSObject, ativarLogs must be a
                // boxed bool, and that bool must be true. Any missing level or wrong type
                // short-circuits to false, so this line cannot throw on absent data.
                this.chkAtivarLogsPerformance.IsChecked = this.ConfiguracoesInstalacao.Properties["performance"]?.Value is PSObject performance
			                                               && performance.Properties is PSMemberInfoCollection<PSPropertyInfo> performanceProperties
			                                               && performanceProperties["ativarLogs"]?.Value is bool ativarLogsPerformance
                                                           && ativarLogsPerformance;
                // Same guarded pattern for centralDeCadastros.configurar. Only a stored true
                // checks the box.
                this.chkConfigurarCentralDeCadastros.IsChecked = this.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value is PSObject centralDeCadastros
		                                                         && centralDeCadastros.Properties is PSMemberInfoCollection<PSPropertyInfo> centralDeCadastrosProperties
		                                                         && centralDeCadastrosProperties["configurar"]?.Value is bool configurarCentralDeCadastros
                                                                 && configurarCentralDeCadastros;
                // Gives the version text when centralDeCadastros.versao is a string, and null
                // otherwise.
                this.txtVersaoCentralDeCadastros.Text = this.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value is PSObject centralDeCadastros2
		                                                       && centralDeCadastros2.Properties is PSMemberInfoCollection<PSPropertyInfo> centralDeCadastrosProperties2
		                                                       && centralDeCadastrosProperties2["versao"]?.Value is string versaoCentralDeCadastros
		                                                        ? versaoCentralDeCadastros : null;
                // hostEnterprise under centralDeCadastros. A non-string value, such as a number,
                // gives null rather than its text.
                this.txtHostEnterpriseCentralDeCadastros.Text = this.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value is PSObject centralDeCadastros3
		                                                            && centralDeCadastros3.Properties is PSMemberInfoCollection<PSPropertyInfo> centralDeCadastrosProperties3
		                                                            && centralDeCadastrosProperties3["hostEnterprise"]?.Value is string hostEnterpriseCentralDeCadastros
		                                                        ? hostEnterpriseCentralDeCadastros : null;
                // Checks the HTTPS box only when centralDeCadastros.https is a boxed true.
                this.chkHostEnterpriseCentralDeCadastrosUsaHttps.IsChecked = this.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value is PSObject centralDeCadastros4
		                                                                     && centralDeCadastros4.Properties is PSMemberInfoCollection<PSPropertyInfo> centralDeCadastrosProperties4
		                                                                     && centralDeCadastrosProperties4["https"]?.Value is bool https
                                                                             && https;
                // Reads centralDeCadastros.versao again into the same text box as the assignment
                // above, so this result is the one that remains.
                this.txtVersaoCentralDeCadastros.Text = this.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value is PSObject centralDeCadastros5
		                                                      && centralDeCadastros5.Properties is PSMemberInfoCollection<PSPropertyInfo> centralDeCadastrosProperties5
		                                                      && centralDeCadastrosProperties5["versao"]?.Value is string versao
		                                                        ? versao : null;
                // Same guarded pattern for enterprise.configurar.
                this.chkConfigurarEnterprise.IsChecked = this.ConfiguracoesInstalacao.Properties["enterprise"]?.Value is PSObject enterprise
		                                                 && enterprise.Properties is PSMemberInfoCollection<PSPropertyInfo> enterpriseProperties
		                                                 && enterpriseProperties["configurar"]?.Value is bool configurarEnterprise
                                                         && configurarEnterprise;
                // Nested conditional. If enterprise.imagem is a PSObject, its versao member is
                // read without a null check, so that member must exist. A non-string versao, or no
                // imagem object at all, gives null.
                this.txtVersaoEnterprise.Text = this.ConfiguracoesInstalacao.Properties["enterprise"]?.Value is PSObject enterprise2
		                                                    && enterprise2.Properties is PSMemberInfoCollection<PSPropertyInfo> enterpriseProperties2
		                                                    && enterpriseProperties2["imagem"]?.Value is PSObject imagem
                                                            ? imagem.Properties["versao"].Value is string versaoEnterprise
                                                            ? versaoEnterprise
                                                            : null : null;
                // Reads enterprise.reprocessamentoCustoMedioOnline.ativar straight through
                // Properties. Every level is null-conditional, so an absent section leaves the box
                // unchecked.
                this.chkAtivarReprocessamentoCustoMedioOnline.IsChecked = this.ConfiguracoesInstalacao.Properties["enterprise"]?.Value is PSObject enterprise3
		                                                                 && enterprise3.Properties["reprocessamentoCustoMedioOnline"]?.Value is PSObject reprocessamentoCustoMedioOnline
		                                                                 && reprocessamentoCustoMedioOnline.Properties["ativar"]?.Value is bool reprocessamentoCustoMedioOnlineAtivar
		                                                                 && reprocessamentoCustoMedioOnlineAtivar;
                // The stored placeholder "NAO_DEFINIDO" shows as an empty box; for example,
                // "NAO_DEFINIDO" becomes "" while "23" stays "23". A missing or non-string hora
                // also gives "".
                this.txtHoraReprocessamentoCustoMedioOnline.Text = this.ConfiguracoesInstalacao.Properties["enterprise"]?.Value is PSObject enterprise4
		                                                           && enterprise4.Properties["reprocessamentoCustoMedioOnline"]?.Value is PSObject reprocessamentoCustoMedioOnline2
		                                                           && reprocessamentoCustoMedioOnline2.Properties["hora"]?.Value is string reprocessamentoCustoMedioOnlineHora
		                                                    ? reprocessamentoCustoMedioOnlineHora.Pipe(s => s == "NAO_DEFINIDO" ? "" : s) : "";                
                // The minute uses the same placeholder mapping as the hour, so both fields are
                // blank together when neither was set.
                this.txtMinutoReprocessamentoCustoMedioOnline.Text = this.ConfiguracoesInstalacao.Properties["enterprise"]?.Value is PSObject enterprise5
		                                                             && enterprise5.Properties["reprocessamentoCustoMedioOnline"]?.Value is PSObject reprocessamentoCustoMedioOnline3
		                                                             && reprocessamentoCustoMedioOnline3.Properties["minuto"]?.Value is string reprocessamentoCustoMedioOnlineMinuto
		                                                        ? reprocessamentoCustoMedioOnlineMinuto.Pipe(s => s == "NAO_DEFINIDO" ? "" : s) : "";
                
                // Unguarded path: servicos, the named service and its configurar member must all
                // exist or the line throws. Only a null or non-bool value falls back to false. The
                // same rule holds for each servicos flag down to resourceServer.
                this.chkConfigurarOrcWeb.IsChecked = ((((this.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["orcamentoWeb"]).Value as PSObject).Properties["configurar"]).Value as bool? ?? false;
                this.chkConfigurarRest.IsChecked = ((((this.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["rest"]).Value as PSObject).Properties["configurar"]).Value as bool? ?? false;
                this.chkConfigurarAuthServer.IsChecked = ((((this.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["authServer"]).Value as PSObject).Properties["configurar"]).Value as bool? ?? false;
                this.chkConfigurarSegurancaWeb.IsChecked = ((((this.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["segurancaWeb"]).Value as PSObject).Properties["configurar"]).Value as bool? ?? false;
                this.chkConfigurarCarrinhoDeCompra.IsChecked = ((((this.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["carrinhoDeCompra"]).Value as PSObject).Properties["configurar"]).Value as bool? ?? false;
                this.chkConfigurarFinanceiro.IsChecked = ((((this.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["financeiro"]).Value as PSObject).Properties["configurar"]).Value as bool? ?? false;
                this.chkConfigurarOrdemDeCompra.IsChecked = ((((this.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["ordemDeCompra"]).Value as PSObject).Properties["configurar"]).Value as bool? ?? false;
                this.chkConfigurarLiberarPendencia.IsChecked = ((((this.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["liberarPendencia"]).Value as PSObject).Properties["configurar"]).Value as bool? ?? false;
                // Reads dadosRelease.clonarRepositorio. The parentheses make the cast apply before
                // the ?? fallback, and the effect is the same as on the neighbouring lines.
                this.chkBaixarReleaseWeb.IsChecked = (((this.ConfiguracoesInstalacao.Properties["dadosRelease"].Value as PSObject).Properties["clonarRepositorio"]).Value as bool?) ?? false;
                this.chkConfigurarImagensProdutos.IsChecked = ((((this.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["imagensProdutos"]).Value as PSObject).Properties["configurar"]).Value as bool? ?? false;
                this.chkConfigurarResourceServer.IsChecked = ((((this.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["resourceServer"]).Value as PSObject).Properties["configurar"]).Value as bool? ?? false;

                // Fully null-conditional. A missing enterprise or eventHandler section, or a
                // non-bool configurar, leaves the box unchecked instead of throwing.
                this.chkAtivarEventHandlerEnterprise.IsChecked = ((this.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                        ?.Properties["eventHandler"]?.Value as PSObject)?.Properties["configurar"]?.Value as bool? ?? false;

                // Reads the Microkafka host for the enterprise event handler. Any absent level
                // gives null text.
                this.txtHostMicrokafkaEnterpriseEventHandler.Text = ((this.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                        ?.Properties["eventHandler"]?.Value as PSObject)?.Properties["hostMicrokafka"]?.Value as string;

                // Start of the monitorWMS section. Each line guards the section and subsection,
                // but reads the leaf with a plain .Value.
                this.chkConfigurarMonitorWMS.IsChecked = (this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                        ?.Properties["configurar"]?.Value as bool? ?? false;
                this.txtVersaoMonitorWMS.Text = (this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                        ?.Properties["referencia"]?.Value as string;
                // If monitorWMS or banco is absent, ?. short-circuits the rest of the chain,
                // including .Value. If banco exists, though, its host member must be present.
                this.txtHostBancoWMS.Text = ((this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                        ?.Properties["banco"]?.Value as PSObject)?.Properties["host"].Value as string;
                this.txtNomeBancoWMS.Text = ((this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                        ?.Properties["banco"]?.Value as PSObject)?.Properties["nome"].Value as string;
                this.txtUsuarioBancoWMS.Text = ((this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                        ?.Properties["banco"]?.Value as PSObject)?.Properties["usuario"].Value as string;
                // Unlike the main bank and administrator passwords, this value goes to the
                // PasswordBox as read, with no Descriptografar step.
                this.txtSenhaBancoWMS.Password = ((this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                        ?.Properties["banco"]?.Value as PSObject)?.Properties["senha"].Value as string;
                
                // Both lambdas are invoked at once on the next lines. They read
                // monitorWMS.apiRest.host and porta under the same null rules as the banco fields.
                // A porta stored as a number gives null.
                Func<string> enderecoHostRestMonitorWMS = () => ((this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties["apiRest"]?.Value as PSObject)?.Properties["host"].Value as string;
                Func<string> portaRestMonitorWMS = () => ((this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties["apiRest"]?.Value as PSObject)?.Properties["porta"].Value as string;
                txtEnderecoHostRestMonitorWMS.Text = enderecoHostRestMonitorWMS();
                txtPortaRestMonitorWMS.Text = portaRestMonitorWMS();
                this.txtUsuarioApiRestMonitorWMS.Text = ((this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                        ?.Properties["apiRest"]?.Value as PSObject)?.Properties["usuario"].Value as string;
                this.txtSenhaApiRestMonitorWMS.Password = ((this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                        ?.Properties["apiRest"]?.Value as PSObject)?.Properties["senha"].Value as string;
                
                // The host of the API Enterprise for the WMS monitor, read through an inline
                // lambda in the same way as the REST host above.
                Func<string> enderecoHostApiEnterpriseMonitorWMS = () => ((this.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties["apiEnterprise"]?.Value as PSObject)?.Properties["host"].Value as string;
                txtEnderecoHostApiEnterpriseMonitorWMS.Text = enderecoHostApiEnterpriseMonitorWMS();

                // Missing Microkafka versions show as "" rather than null. For example, an absent
                // microkafka section gives an unchecked box and two empty version boxes.
                this.chkConfigurarMicroKafka.IsChecked = (this.ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)
                        ?.Properties["configurar"]?.Value as bool? ?? false;
                this.txtVersaoMicrokafka.Text = (this.ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)
                         ?.Properties["versaoMicrokafka"]?.Value as string ?? "";
                this.txtVersaoConfigurarMicrokafka.Text = (this.ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)
                         ?.Properties["versaoConfigurarMicrokafka"]?.Value as string ?? "";

                // If monitorFreteRapido exists, its configurar member must be present, because
                // .Value is not null-guarded after Properties.
                this.chkConfigurarMonitorFreteRapido.IsChecked = (this.ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value as PSObject)
                   ?.Properties["configurar"].Value as bool? ?? false;

                // The certificado section drives the HTTPS checkbox. An absent section or a
                // non-bool value gives false.
                this.chkConfigurarSitesComHttps.IsChecked = (this.ConfiguracoesInstalacao.Properties["certificado"]?.Value as PSObject)
                        ?.Properties["configurar"]?.Value as bool? ?? false;
                
                // Start of the Linux server block under acessos.servidorLinux. Every level is
                // null-conditional.
                this.txtHostServidorLinux.Text = ((this.ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                        ?.Properties["servidorLinux"]?.Value as PSObject)?.Properties["host"]?.Value as string;

                // Exact, case-sensitive comparison: only the string "WSL" yields true. A null
                // tipoConexao, or "wsl", gives false. The flag is used again for the WSL checkbox
                // and the help label.
                bool isWSL = (((this.ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                    ?.Properties["servidorLinux"]?.Value as PSObject)?.Properties["tipoConexao"]?.Value as string) == "WSL";

                this.txtUsuarioServidorLinux.Text = ((this.ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                        ?.Properties["servidorLinux"]?.Value as PSObject)?.Properties["usuario"]?.Value as string;
                // The stored Linux password is decrypted only when a string is present. Otherwise
                // the PasswordBox gets null.
                this.txtSenhaServidorLinux.Password = (((this.ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                        ?.Properties["servidorLinux"]?.Value as PSObject)?.Properties["senha"]?.Value as string)
                        ?.Pipe(CriptografiaSenha.Descriptografar);
                
                this.chkConfigurarServidorLinux.IsChecked = ((this.ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                    ?.Properties["servidorLinux"]?.Value as PSObject)?.Properties["configurar"]?.Value as bool? ?? false;

                this.chkUsarConexaoWSL.IsChecked = isWSL;
                
                // Depends on chkConfigurarServidorLinux having been set just above, so this line
                // must stay after it. The box is checked only when the docker cleanup flag is true
                // and the Linux server checkbox is also true.
                this.chkConfigurarLimpezaImagensDocker.IsChecked = 
                    ((((this.ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                        ?.Properties["servidorLinux"]?.Value as PSObject)
                            ?.Properties["limpezaImagensDocker"]?.Value as PSObject)?.Properties["configurar"]?.Value as bool?)
                    is true && this.chkConfigurarServidorLinux.IsChecked is true;
                
                // Guarded pattern for intercompany.configurar. Only a stored true checks the box.
                this.chkConfigurarIntercompany.IsChecked = this.ConfiguracoesInstalacao.Properties["intercompany"]?.Value is PSObject intercompany
		                                                  && intercompany.Properties is PSMemberInfoCollection<PSPropertyInfo> intercompanyProperties
		                                                  && intercompanyProperties["configurar"]?.Value is bool configurarIntercompany
                                                          && configurarIntercompany;
                // Version and host for intercompany come from string members only. Other types
                // give null.
                this.txtVersaoIntercompany.Text = this.ConfiguracoesInstalacao.Properties["intercompany"]?.Value is PSObject intercompany2
		                                                 && intercompany2.Properties is PSMemberInfoCollection<PSPropertyInfo> intercompanyProperties2
		                                                 && intercompanyProperties2["versao"]?.Value is string versaoIntercompany
		                                                        ? versaoIntercompany : null;
                this.txtHostEnterpriseInterCompany.Text = this.ConfiguracoesInstalacao.Properties["intercompany"]?.Value is PSObject intercompany3
		                                                  && intercompany3.Properties is PSMemberInfoCollection<PSPropertyInfo> intercompanyProperties3
		                                                  && intercompanyProperties3["hostEnterprise"]?.Value is string hostEnterpriseInterCompany
		                                                        ? hostEnterpriseInterCompany : null;
                // Reads intercompany.versao again into the same text box as the assignment above,
                // so this result is the one that remains.
                this.txtVersaoIntercompany.Text = this.ConfiguracoesInstalacao.Properties["intercompany"]?.Value is PSObject intercompany4
		                                                 && intercompany4.Properties is PSMemberInfoCollection<PSPropertyInfo> intercompanyProperties4
		                                                 && intercompanyProperties4["versao"]?.Value is string versaoIntercompany2
		                                                        ? versaoIntercompany2 : null;
                // Note the section key is "coletaPrecos", plural, while the control names use the
                // singular form.
                this.chkConfigurarColetaDePreco.IsChecked = this.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value is PSObject coletaPreco
		                                                    && coletaPreco.Properties is PSMemberInfoCollection<PSPropertyInfo> coletaPrecoProperties
		                                                    && coletaPrecoProperties["configurar"]?.Value is bool configurarColetaPreco
                                                            && configurarColetaPreco;
                // Reads the gateway host and port from coletaPrecos.gateway. The port must be
                // stored as a string to appear.
                this.txtHostApiGatewayColetaDePreco.Text = this.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value is PSObject coletaPreco2
		                                                           && coletaPreco2.Properties["gateway"]?.Value is PSObject gateway
		                                                           && gateway.Properties["host"]?.Value is string hostApiGatewayColetaDePreco
		                                                    ? hostApiGatewayColetaDePreco : null;
                this.txtPortaApiGatewayColetaDePreco.Text = this.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value is PSObject coletaPreco3
		                                                            && coletaPreco3.Properties["gateway"]?.Value is PSObject gateway2
		                                                            && gateway2.Properties["porta"]?.Value is string portaApiGatewayColetaDePreco
		                                                     ? portaApiGatewayColetaDePreco : null;
                this.txtUsuarioColetaPreco.Text = this.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value is PSObject coletaPreco4
		                                                 && coletaPreco4.Properties["usuario"]?.Value is string usuarioColetaPreco
		                                                    ? usuarioColetaPreco : null;
                // The coleta password is assigned as read, with no decryption.
                this.txtSenhaColetaPreco.Password = this.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value is PSObject coletaPreco5
		                                                    && coletaPreco5.Properties["senha"]?.Value is string senhaColetaPreco
		                                                    ? senhaColetaPreco : null;
                this.txtVersaoColetaDePreco.Text = this.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value is PSObject coletaPreco6
		                                                 && coletaPreco6.Properties["versao"]?.Value is string versaoColetaDePreco
		                                                    ? versaoColetaDePreco : null;
                // If coletaPrecos exists, its agenda member must be present, because that .Value
                // is not null-guarded. The ativar flag, however, tolerates absence.
                this.chkAtivarAgendamentoPeriodicoColetaPreco.IsChecked = this.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value is PSObject coletaPreco7
		                                                                  && coletaPreco7.Properties["agenda"].Value is PSObject agenda
                                                                          && agenda.Properties["ativar"]?.Value is bool ativarAgendamentoPeriodicoColetaPreco
                                                                          && ativarAgendamentoPeriodicoColetaPreco;
                // Reads the schedule hour from the same unguarded agenda member as the checkbox
                // above.
                this.txtHoraAgendamentoColetaPreco.Text = this.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value is PSObject coletaPreco8
		                                                  && coletaPreco8.Properties["agenda"].Value is PSObject agenda2
		                                                  && agenda2.Properties["hora"]?.Value is string horaAgendamentoColetaPreco
		                                                    ? horaAgendamentoColetaPreco : null;
                // Guarded pattern for cassini.configurar. The later log-days line reads the same
                // section without guards.
                this.chkConfigurarCassini.IsChecked = this.ConfiguracoesInstalacao.Properties["cassini"]?.Value is PSObject cassini
		                                              && cassini.Properties is PSMemberInfoCollection<PSPropertyInfo> cassiniProperties
		                                              && cassiniProperties["configurar"]?.Value is bool configurarCassini
                                                      && configurarCassini;

                // Only the presence of a non-empty apikey is checked. The key itself is never
                // copied to the box. When it is missing or empty, the box keeps whatever text it
                // already had.
                if (!string.IsNullOrEmpty(((this.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties["tecnospeed"]?.Value as PSObject)
                    ?.Properties["apikey"]?.Value as string ?? ""
                ))
                {
                    this.txtApiKeyWebHookLiquidacaoBoletoTecnoSpeed.Text = "Api key Ja Configurada";
                }
                
                // When certificates were picked during this session, the PIX certificate display
                // is left as it is, so reloading the page does not replace it.
                if (!this.certificadosPixSelecionadosNestaSessao)
                {
                    // Pending certificates take precedence. Only when none are awaiting deployment
                    // is the configured status queried and shown.
                    if (certificadosPixAguardandoImplantacao)
                    {
                        this.atualizarExibicaoCertificadosPixPendentes();
                    }
                    else
                    {
                        bool certificadosConfigurados = this.obterStatusCertificadosPixConfigurados();
                        this.atualizarExibicaoCertificadosPix(certificadosConfigurados);
                    }
                }
                
                // The help label appears only for WSL connections, and it uses the same flag as
                // chkUsarConexaoWSL.
                this.lblAjudaHostServidorLinux.Visibility = (isWSL) ? Visibility.Visible : Visibility.Collapsed;

                // The Frete Rapido API scheme, host and port come from FreteRapidoLogic, not from
                // ConfiguracoesInstalacao. The version and Kafka host below do come from the
                // configuration.
                var dadosMonitorFreteRapido =  FreteRapidoLogic.obterDadosMonitorFreteRapido();
                var isFRApiHTTPS = dadosMonitorFreteRapido.isApiHTTPS;
                var hostFreteRapido = dadosMonitorFreteRapido.host;
                var portaFreteRapido = dadosMonitorFreteRapido.porta;
                this.chkApiMonitorFreteRapidoEhHTTPS.IsChecked = isFRApiHTTPS;
                this.txtHostFreteRapido.Text = hostFreteRapido;
                this.txtPortaFreteRapido.Text = portaFreteRapido;
                
                this.txtVersaoMonitorFreteRapido.Text = ((((this.ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value)as PSObject)?.Properties["imagem"]?.Value)as PSObject)
                ?.Properties["versao"]?.Value as string;

                // enderecoHostKafka must be a string directly under monitorFreteRapido. Any other
                // type gives null text.
                this.txtHostMicrokafkaMonitorFreteRapido.Text = ((((this.ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value)as PSObject)?.Properties["enderecoHostKafka"]?.Value)as string);

                // Start of the load balancer block for orcamentoWebLoadBalancerAWS. Every level is
                // null-conditional.
                this.chkConfigurarLBVendas.IsChecked = (((this.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value)as PSObject)?.Properties["configurar"]?.Value)as bool? ?? false;

                // Returns the text before the first dot of the fixed host name literal. It does
                // not read the configuration.
                Func<string> obterNomeDominioEmpresa = 
                        () =>
			                {
				                try
				                {
					                // When there is no dot, IndexOf returns -1 and Substring(0,
					                // -1) throws ArgumentOutOfRangeException. The catch below
					                // turns that into "".
					                return @"empresa-exemplo.servidor.example"?.Substring(0, @"empresa-exemplo.servidor.example".IndexOf("."));
								} 
				                catch (ArgumentOutOfRangeException)
				                {
					                return "";
				                }
				                catch (NullReferenceException)
				                {
					                return "";
				                }
			                }
			                ;
                // Keeps only the first DNS label. For example, "vendas.loja.com" gives "vendas". A
                // null address throws NullReferenceException and a dotless one throws
                // ArgumentOutOfRangeException, and both become "".
                Func<string, string> obterNomeSubdominio = enderecoDns =>
                    {
	                    try
	                    {
		                    return enderecoDns.Substring(0, enderecoDns.IndexOf("."));
	                    } 
	                    catch (ArgumentOutOfRangeException)
	                    {
		                    return "";
	                    }
	                    catch (NullReferenceException)
	                    {
		                    return "";
	                    }
                    };
                // The company domain box is filled from the literal above, independent of any
                // stored DNS entry.
                this.txtLBVendasDominioEmpresa.Text = obterNomeDominioEmpresa();
                
                // The full DNS names are stored, but only the first label of each is shown in the
                // subdomain boxes.
                var enderecoDnsVendasCompleto = (((this.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value)as PSObject)?.Properties["enderecoDnsOrcamentoWeb"]?.Value)as string;
                var enderecoDnsRestCompleto = (((this.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value)as PSObject)?.Properties["enderecoDnsRest"]?.Value)as string;
                var enderecoDnsSegurancaWebCompleto = (((this.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value)as PSObject)?.Properties["enderecoDnsSegurancaWeb"]?.Value)as string;

                this.txtLBVendasSubdominioVendas.Text = obterNomeSubdominio(enderecoDnsVendasCompleto);
                this.txtLBVendasSubdominioRest.Text = obterNomeSubdominio(enderecoDnsRestCompleto);
                this.txtLBVendasSubdominioSegurancaWeb.Text = obterNomeSubdominio(enderecoDnsSegurancaWebCompleto);

                // The AWS key and secret are shown as stored. The secret goes into a PasswordBox
                // without decryption.
                this.txtLBVendasAWSKey.Text = (((this.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value)as PSObject)?.Properties["awsKey"]?.Value)as string;
                this.txtLBVendasAWSSecret.Password = (((this.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value)as PSObject)?.Properties["awsSecret"]?.Value)as string;
                // The bucket and region come from the s3Imagens subsection. A missing subsection
                // gives null for both.
                this.txtLBVendasS3NomeBucket.Text = (
	                (
		                ((this.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value)as PSObject)?.Properties["s3Imagens"]?.Value
	                )as PSObject
                )?.Properties["bucket"]?.Value as string;
                this.txtLBVendasS3Regiao.Text = (
	                (
		                ((this.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value)as PSObject)?.Properties["s3Imagens"]?.Value
	                )as PSObject
                )?.Properties["regiao"]?.Value as string;

                // The WhatsApp bot flag and version are null-guarded, so an absent whatsappBot
                // section gives false and null.
                this.chkConfigurarWhatsappBot.IsChecked = (((this.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value)as PSObject)?.Properties["configurar"]?.Value)as bool? ?? false;
                this.txtVersaoWhatsappBot.Text = (((this.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value)as PSObject)?.Properties["versao"]?.Value)as string;
                // Here whatsappBot and its microkafka subsection are read with a plain . after the
                // cast, so both must exist or the line throws.
                this.txtHostMicrokafkaWhatsappBot.Text = (((((this.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value)as PSObject).Properties["microkafka"]?.Value)as PSObject).Properties["host"]?.Value)as string;
                // Fully guarded, unlike the lines around it. A porta stored as a number rather
                // than a string gives null.
                this.txtPortaApiEnterpriseWhatsappBot.Text = (
	                (
		                (
			                ((this.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value)as PSObject)?.Properties["apiEnterprise"]?.Value
		                )as PSObject
	                )?.Properties["porta"]?.Value
                )as string;
                // Host, user and password under apiEnterprise use a plain . after each cast, so
                // whatsappBot.apiEnterprise must exist. The password is assigned without
                // decryption.
                this.txtHostApiEnterpriseWhatsappBot.Text = (((((this.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value)as PSObject).Properties["apiEnterprise"]?.Value)as PSObject).Properties["host"]?.Value)as string;
                this.txtUsuarioApiEnterpriseWhatsappBot.Text = (((((this.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value)as PSObject).Properties["apiEnterprise"]?.Value)as PSObject).Properties["usuario"]?.Value)as string;
                this.txtSenhaApiEnterpriseWhatsappBot.Password = (((((this.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value)as PSObject).Properties["apiEnterprise"]?.Value)as PSObject).Properties["senha"]?.Value)as string;
                this.txtDiretorioLogsWhatsappBot.Text = (((this.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value)as PSObject)?.Properties["diretorioLogs"]?.Value)as string;
                // SelectedValue is matched against the combo's items. A stored value that matches
                // no item leaves nothing selected.
                this.cmbNavegadorWhatsappBot.SelectedValue = (((this.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value)as PSObject)?.Properties["navegador"]?.Value)as string;
                this.cmbInterfaceWhatsappBot.SelectedValue = (((this.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value)as PSObject)?.Properties["interface"]?.Value)as string;
                // Needs servicos.rest together with its hostEnterprise and portaEnterprise
                // members. None of them are null-guarded.
                this.txtEnderecoIpServidorApiEnterprise.Text = (((((this.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["rest"]).Value as PSObject).Properties["hostEnterprise"]).Value as string);
                this.txtPortaServidorApiEnterprise.Text = (((((this.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["rest"]).Value as PSObject).Properties["portaEnterprise"]).Value as string);

                // Caches the ecommerce section once. Each step of the following chain is
                // null-conditional, so a missing section or subsection leaves the box unchecked.
                var ecommerce = this.ConfiguracoesInstalacao.Properties["ecommerce"]?.Value as PSObject;
                this.chkProcessamentoPedidoVendaAssincronoHabilitado.IsChecked = ecommerce?.Properties["processamentoPedidoVenda"]?.Value
                    .Pipe(processamentoPedidoVenda => processamentoPedidoVenda as PSObject)
                    ?.Properties["assincrono"]?.Value
                    .Pipe(processamentoPedidoVendaAssincrono => processamentoPedidoVendaAssincrono as PSObject)
                    ?.Properties["habilitado"]?.Value as bool? ?? false;

                /*
                 * MongoDB
                 */
                var mongodbIis = this.ConfiguracoesInstalacao.Properties["mongodbSitesIIS"]?.Value as PSObject;

                // A null mongodbSitesIIS section gives an unchecked box and empty strings for
                // every field below.
                this.chkConfigurarMongoDbSitesIIS.IsChecked = mongodbIis?.Properties["configurar"]?.Value as bool? ?? false;

                // ToString accepts non-string values. For example, a porta stored as the number
                // 27017 shows as "27017". The password, however, is shown only when stored as a
                // string.
                this.txtEnderecoMongoDbSitesIIS.Text = mongodbIis?.Properties["endereco"]?.Value?.ToString() ?? "";
                this.txtPortaMongoDbSitesIIS.Text    = mongodbIis?.Properties["porta"]?.Value?.ToString() ?? "";
                this.txtUsuarioMongoDbSitesIIS.Text  = mongodbIis?.Properties["usuario"]?.Value?.ToString() ?? "";
                this.txtSenhaMongoDbSitesIIS.Password = mongodbIis?.Properties["senha"]?.Value as string ?? "";
                
                // Runs only after the e-commerce and MongoDB fields above have been filled.
                this.atualizarVisibilidadeEcommerce();
                
                // cassini and its numeroDeDiasDeLogs member must exist. Any value that is not a
                // boxed int, including null, shows as 7.
                this.txtNumeroDiasLogsCassini.Text = ((this.ConfiguracoesInstalacao.Properties["cassini"].Value as PSObject)
		                .Properties["numeroDeDiasDeLogs"].Value as int? ?? 7).ToString();
                
                // The api-gateway flags are null-conditional, and each defaults to false.
                this.chkConfigurarApiGateway.IsChecked = (this.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)
		                ?.Properties["configurar"]?.Value as bool? ?? false;
                this.chkConfigurarApiGatewayParaColetaPreco.IsChecked = (this.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)
		                ?.Properties["configurarParaColetaPrecos"]?.Value as bool? ?? false;
                this.chkConfigurarApiGatewayParaPesquisaProduto.IsChecked = (this.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)
		                ?.Properties["configurarParaPesquisaProduto"]?.Value as bool? ?? false;
                this.chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto.IsChecked = (this.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)
		                ?.Properties["configurarParaLiquidacaoAutomaticaBoleto"]?.Value as bool? ?? false;
                this.chkConfigurarApiGatewayParaPixAPrazo.IsChecked = (this.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)
		                ?.Properties["configurarParaPixAPrazo"]?.Value as bool? ?? false;
                
                // After the api-gateway cast this uses a plain .Properties, so a missing
                // api-gateway section throws here, unlike the surrounding lines.
                this.chkConfigurarmTLSApiGateway.IsChecked = ((this.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)
		                .Properties["mtls"]?.Value as PSObject)?.Properties["configurar"]?.Value as bool? ?? false;
                // Server name and certificate paths for mTLS. crt and key come from the
                // certificados subsection.
                this.txtNomeServidormTLS.Text = ((this.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)
		                ?.Properties["mtls"]?.Value as PSObject)?.Properties["nomeServidor"]?.Value as string;
                this.txtCrtmTLS.Text = (((this.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)
		                ?.Properties["mtls"]?.Value as PSObject)?.Properties["certificados"]?.Value as PSObject)?.Properties["enderecoCrt"]?.Value as string;
                this.txtKeymTLS.Text = (((this.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)
		                ?.Properties["mtls"]?.Value as PSObject)?.Properties["certificados"]?.Value as PSObject)?.Properties["enderecoKey"]?.Value as string;

                // pesquisaProduto uses its own "api-gateway" subsection for host and port. It is
                // separate from the root api-gateway section.
                this.chkConfigurarPesquisaProduto.IsChecked = (this.ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)
		                ?.Properties["configurar"]?.Value as bool? ?? false;
                this.txtVersaoPesquisaDeProduto.Text = (this.ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)
		                ?.Properties["versao"]?.Value as string;
                this.txtHostApiGatewayPesquisaProduto.Text = ((this.ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)
		                ?.Properties["api-gateway"]?.Value as PSObject)?.Properties["host"]?.Value as string;
                this.txtPortaApiGatewayPesquisaProduto.Text = ((this.ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)
		                ?.Properties["api-gateway"]?.Value as PSObject)?.Properties["porta"]?.Value as string;

                // centralDeRelatorios splits its endpoints into enterprise and rest subsections.
                // If either is absent, its host and port show null.
                this.chkConfigurarCentralDeRelatorios.IsChecked = (this.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
		                ?.Properties["configurar"]?.Value as bool? ?? false;
                this.txtVersaoCentralDeRelatorios.Text = (this.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
		                ?.Properties["versao"]?.Value as string;
                this.txtHostEnterpriseCentralDeRelatorios.Text = 
	                (this.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
		                ?.Properties["enterprise"]?.Value is PSObject centralDeRelatoriosEnterpirse 
                    ? centralDeRelatoriosEnterpirse.Properties["host"]?.Value as string 
                    : null;
                this.txtPortaEnterpriseCentralDeRelatorios.Text = 
	                (this.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
		                ?.Properties["enterprise"]?.Value is PSObject centralDeRelatoriosEnterpirse2 
		                ? centralDeRelatoriosEnterpirse2.Properties["porta"]?.Value as string 
		                : null;
                this.txtHostRestLegadoCentralDeRelatorios.Text = 
	                (this.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
		                ?.Properties["rest"]?.Value is PSObject centralDeRelatoriosRest
                    ? centralDeRelatoriosRest.Properties["host"]?.Value as string 
                    : null;
                this.txtPortaRestLegadoCentralDeRelatorios.Text = 
	                (this.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
		                ?.Properties["rest"]?.Value is PSObject centralDeRelatoriosRest2 
		                ? centralDeRelatoriosRest2.Properties["porta"]?.Value as string 
		                : null;

                this.chkConfigurarLorlaVoApi.IsChecked = (this.ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value as PSObject)
		                ?.Properties["configurarApi"]?.Value as bool? ?? false;
                this.txtVersaoLorlaVo.Text = (this.ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value as PSObject)
		                ?.Properties["versao"]?.Value as string;
                // The hard cast throws if lorlaVo holds something other than a PSObject, but null
                // passes through. A present tipo is lowercased, so "Completo" becomes "completo"
                // before it is matched against the combo items.
                this.cmbLorlaVo.SelectedValue = ((PSObject)this.ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value)?.Properties["tipo"]?.Value is var tipoConf && tipoConf != null ? tipoConf.ToString()?.ToLower() : null;
                // Depends on the combo line just above. The box is checked only if a stored type
                // matched an item, so an unmatched tipo leaves it unchecked.
                this.chkConfigurarLorlaVo.IsChecked = this.cmbLorlaVo.SelectedValue != null;
                
                // Caches enterprise.mensageria for the two flags below. Each step is
                // null-conditional.
                var mensageria = this.ConfiguracoesInstalacao.Properties["enterprise"]?.Value
	                .Pipe(enterpriseValue => enterpriseValue as PSObject)
	                ?.Properties["mensageria"]?.Value
	                .Pipe(mensageriaValue => mensageriaValue as PSObject);

                // Unlike most flags, these two default to true, so an absent mensageria section
                // leaves both automatic sends checked.
                this.chkAtivarDisparoAutomaticoMensageria.IsChecked = mensageria?.Properties["ativarDisparoAutomatico"]?.Value as bool? ?? true;
                this.chkAtivarDisparoAutomaticoAniversariantes.IsChecked =
	                mensageria?.Properties["ativarDisparoAutomaticoAniversariantes"]?.Value as bool? ?? true;
                // Called after both messaging checkboxes have been set.
                this.atualizarVisibilidadeDisparoAutomaticoAniversariantes();

                // No null guards: api-gateway, the named service and its circuitBreaker subsection
                // must all exist, or the call throws.
                Func<string, PSObject> lerConfiguracaoPolitica = (string nomeServico) =>
                    this.ConfiguracoesInstalacao.Properties["api-gateway"].Value
                        .Pipe(apiGateway => apiGateway as PSObject)
                        .Properties[nomeServico].Value
                        .Pipe(servicoApiGw => servicoApiGw as PSObject)
                        .Properties["circuitBreaker"]
                        .Value as PSObject;
                
                // The variable named rest holds the ApiEnterprise circuit breaker section and
                // fills the ApiEnterprise fields. servidorEnterprise below holds the Rest section.
                PSObject rest = lerConfiguracaoPolitica("ApiEnterprise");
                this.txtHostApiEnterpriseApiGateway.Text =
                    rest.Properties["host"].Value as string;
                // porta must be a boxed int. For example, 8080 shows "8080", while the string
                // "8080" or a missing value shows "".
                this.txtPortaApiEnterpriseApiGateway.Text = 
                    (rest.Properties["porta"].Value as int?)?.ToString() ?? "";
                
                PSObject servidorEnterprise = lerConfiguracaoPolitica("Rest");
                this.txtHostRestApiGateway.Text = servidorEnterprise.Properties["host"].Value as string;
                this.txtPortaRestApiGateway.Text = 
                    (servidorEnterprise.Properties["porta"].Value as int?)?.ToString() ?? "";

                // If the api-gateway section is absent, the whole chain short-circuits and the box
                // shows "". If the section exists, it must have a porta member.
                this.txtPortaApiGateway.Text = 
	                ((this.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties["porta"].Value as int?)?.ToString() ?? "";

                // The placeholder "TOKEN_ACESSO_LOGS" is shown as an empty password, and any other
                // stored token is shown as read.
                this.txtTokenAcessoLogsEnterprise.Password = 
	                ((this.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties["tokenAcessoLogs"]?.Value as string) is var tokenAcessoLogs 
		                ? tokenAcessoLogs.Pipe( token => token == "TOKEN_ACESSO_LOGS" ? "" : token) 
		                : null;
                
                // Runs after every field above has been assigned. OnLiberarEsperaBloqueante comes
                // last of all.
                this.carregarConfiguracaoServidores();
                OnLiberarEsperaBloqueante();
            };
            // The delegate is invoked once, right away, on the thread that raised Loaded.
            preencherCamposConfiguracoes();
        }
    }
}
