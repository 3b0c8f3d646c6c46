/*
 * Loads the stored installation configuration into the page's controls on a background worker
 * while a blocking wait indicator is shown. The worker first validates the configuration script
 * and file against the current password. On failure it logs, releases the wait and either asks for
 * the password again or reports the message. On success it runs ExecutarACPs, reads the
 * configuration as a PowerShell PSObject, updates and re-reads it when the version manager asks
 * for it, and syncs Pix certificate status with the Linux server when no certificate awaits
 * deployment. A single Dispatcher.Invoke block then copies nested properties into text boxes,
 * password boxes, check boxes and combo boxes, refreshes dependent visibility and the server list,
 * and releases the wait. Exceptions from any of these steps are logged and reported by
 * RunWorkerCompleted.
 */
using System;
using System.ComponentModel;
using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using SelsaTro.Util;

namespace SelsaTro.Views
{
    public partial class TelaPadraoPage : Page
    {
        /// <summary>
        /// Fills the page from the stored configuration. The flag means Pix certificates were
        /// chosen in this session. In that case the certificates count as awaiting deployment, the
        /// Linux-server status sync is skipped and the certificate display is left as it is.
        /// </summary>
        private void carregarConfiguraoes(
            bool certificadosPixSelecionadosNestaSessao = false
        )
        {
            // The blocking wait is shown before the worker starts, and each later path releases
            // it: the validation-failure branch, the end of the UI block, or the error branch of
            // RunWorkerCompleted when something throws.
            OnBloquierEsperaBloqueante(true, "","");

            // BackgroundWorker runs DoWork on a thread-pool thread. Any exception that escapes
            // DoWork is handed to RunWorkerCompleted as args.Error, which is how failures below,
            // including those inside the Dispatcher.Invoke block, reach the error handler.
            var worker = new BackgroundWorker();
            worker.DoWork += (e, args) =>
                {
                    // Validation comes before anything else is read. The result carries a success
                    // flag, a type, a message, a diagnostic text and whether the password should
                    // be asked for again.
                    var resultadoValidacao = new ValidarSenha().validarComDiagnostico(
                        ConfiguracoesAtualizador.enderecoScriptConfiguracoes(),
                        ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                        senha());
                    // On a validation failure the worker returns normally, so RunWorkerCompleted
                    // sees no error and does nothing. Logging, releasing the wait and reporting
                    // therefore all happen in this branch.
                    if (!resultadoValidacao.Sucesso)
                    {
                        // The log gets type, message and diagnostic, while the user is shown at
                        // most the message.
                        GravarLog.LogToFile(
                            $"Falha na validação da configuração. tipo={resultadoValidacao.Tipo}; " +
                            $"mensagem={resultadoValidacao.Mensagem}; diagnostico={resultadoValidacao.Diagnostico}");
                        // The wait is released before either callback runs, so it is already gone
                        // when the password request or the error is raised.
                        OnLiberarEsperaBloqueante();
                        // A password problem passes the whole result to OnSenhaInvalida. Any other
                        // failure passes only the message to OnError.
                        if (resultadoValidacao.DeveSolicitarSenha)
                        {
                            OnSenhaInvalida(resultadoValidacao);
                            return;
                        }

                        OnError(resultadoValidacao.Mensagem);
                        return;
                    }

                    // Runs only after a successful validation and finishes before the
                    // configuration is read.
                    new ExecutarACPs().executar();

                    // ConfiguracoesInstalacao is assigned here on the worker thread and read by
                    // the UI block. Dispatcher.Invoke is synchronous, so the final value,
                    // including a re-read below, is in place before any control is filled.
                    ConfiguracoesInstalacao = new ObterConfiguracoes().obter(
                        ConfiguracoesAtualizador.enderecoScriptConfiguracoes(),
                        ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                        senha());
                    var _gerenciarVersoes = new GerenciarVersoes();
                    // When a version update is needed, the file is updated and then read again, so
                    // the controls show the updated content rather than what was read just above.
                    if (_gerenciarVersoes.necessitaAtualizarVersao(senha()))
                    {
                        _gerenciarVersoes.atualizarArquivoConfiguracao(senha());
                        ConfiguracoesInstalacao = new ObterConfiguracoes().obter(
                            ConfiguracoesAtualizador.enderecoScriptConfiguracoes(),
                            ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                            senha());
                    }

                    // Certificates count as awaiting deployment when they were chosen in this
                    // session or when temporary certificate files exist. This one value decides
                    // both the sync below and which certificate display is built later.
                    var certificadosPixAguardandoImplantacao =
                        certificadosPixSelecionadosNestaSessao ||
                        existemArquivosTemporariosCertificadosPix();
                    if (!certificadosPixAguardandoImplantacao)
                    {
                        // The sync runs only when nothing awaits deployment, on the worker thread,
                        // before the UI block that later reads the certificate status.
                        verificarESincronizarStatusCertificadosPixNoServidorLinux();
                    }

                    // Everything that touches controls runs on the UI thread. Dispatcher.Invoke
                    // blocks the worker until the block ends and rethrows any exception from it on
                    // the worker thread, so a failing lookup here ends in RunWorkerCompleted's
                    // error branch.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Some nodes are read with plain member access, such as dadosRelease,
                        // enderecos, acessos.banco and the servicos entries. If one of these is
                        // missing or is not a PSObject, `as` yields null, the next .Properties
                        // throws NullReferenceException and the whole load fails. Lookups chained
                        // with ?. instead fall back to null, empty text or an unchecked box.
                        txtNomeBranch.Text = ((ConfiguracoesInstalacao.Properties["dadosRelease"].Value as PSObject)
                            .Properties["referencia"].Value as string);
                        txtEnderecoIpServidorAplicacao.Text = ((ConfiguracoesInstalacao.Properties["enderecos"]
                            .Value as PSObject).Properties["ipHost"].Value as string);
                        txtHostBanco.Text =
                            ((((ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject)
                                    .Properties["banco"]
                                    .Value as PSObject).Properties["host"].Value) as string);
                        txtNomeBanco.Text =
                            ((((ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject)
                                    .Properties["banco"]
                                    .Value as PSObject).Properties["nomeBanco"].Value) as string);
                        txtUsuarioBanco.Text =
                            ((((ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject)
                                    .Properties["banco"]
                                    .Value as PSObject).Properties["usuario"].Value) as string);
                        // The stored database password is decrypted only when a string is present.
                        // A null value skips Descriptografar and leaves the box without a
                        // password.
                        txtSenhaBanco.Password =
                            ((((ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject)
                                    .Properties["banco"]
                                    .Value as PSObject).Properties["senha"].Value as string))
                            ?.Pipe(CriptografiaSenha.Descriptografar);

                        txtUrlImagens.Text = ((ConfiguracoesInstalacao.Properties["enderecos"].Value as PSObject)
                            .Properties["urlImagensProdutos"].Value as string);
                        // The images base path comes from
                        // servicos.imagensProdutos.diretorioAbsolutoInstalacao, the same service
                        // node whose configurar flag is read further down.
                        txtCaminhoBaseImagens.Text = ((((ConfiguracoesInstalacao.Properties["servicos"].
                                Value as PSObject).Properties["imagensProdutos"].Value as PSObject).Properties[
                            "diretorioAbsolutoInstalacao"].Value) as string);
                        //senha do sistema
                        txtUsuarioSistema.Text = ((ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject)
                            .Properties["usuarioAdministrador"].Value as PSObject).Properties["usuario"]
                            .Value as string;
                        // The administrator password follows the same rule as the database
                        // password: it is decrypted only when a string is stored.
                        txtSenhaSistema.Password = (((ConfiguracoesInstalacao.Properties["acessos"].Value as PSObject)
                            .Properties["usuarioAdministrador"].Value as PSObject).Properties["senha"]
                            .Value as string)?.Pipe(CriptografiaSenha.Descriptografar);
                        
                        // With the `as bool? ?? false` pattern, only a boxed bool keeps its value.
                        // Null, a missing key or any other type, such as the string "true", leaves
                        // the box unchecked.
                        chkAtivarBackupGalraroWeb.IsChecked =
                            ConfiguracoesInstalacao.Properties["fazerBackupGalraroWeb"].Value as bool? ?? false;
                        // The performance section is optional. Each ?. step short-circuits, so a
                        // missing performance node or ativarLogs key gives an unchecked box
                        // instead of an exception.
                        chkAtivarLogsPerformance.IsChecked =
                            (ConfiguracoesInstalacao.Properties["performance"]?.Value as PSObject)?.Properties[
                                "ativarLogs"]?.Value as bool? ?? false;
                        // The central de cadastros values (flag, version, enterprise host and
                        // https flag) all come through optional chains, so a missing
                        // centralDeCadastros node leaves unchecked boxes and null texts.
                        chkConfigurarCentralDeCadastros.IsChecked =
                            (ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)
                            ?.Properties[
                                "configurar"]
                            ?.Value as bool? ?? false;
                        txtVersaoCentralDeCadastros.Text =
                            (ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)
                            ?.Properties[
                                "versao"]?.Value as string;
                        txtHostEnterpriseCentralDeCadastros.Text =
                            (ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)
                            ?.Properties[
                                "hostEnterprise"]?.Value as string;
                        chkHostEnterpriseCentralDeCadastrosUsaHttps.IsChecked =
                            (ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)
                            ?.Properties[
                                "https"]?.Value as bool? ?? false;
                        txtVersaoCentralDeCadastros.Text =
                            (ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)
                            ?.Properties[
                                "versao"]?.Value as string;

                        chkConfigurarEnterprise.IsChecked =
                            (ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties[
                                "configurar"]?.Value as bool? ?? false;
                        // The enterprise version sits one level deeper, under
                        // enterprise.imagem.versao.
                        txtVersaoEnterprise.Text =
                            ((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties[
                                "imagem"]?.Value as PSObject)?.Properties["versao"]?.Value as string;
                        // The online average-cost reprocessing schedule lives under
                        // enterprise.reprocessamentoCustoMedioOnline, with ativar, hora and minuto
                        // keys.
                        chkAtivarReprocessamentoCustoMedioOnline.IsChecked =
                            ((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                                ?.Properties[
                                    "reprocessamentoCustoMedioOnline"]?.Value as PSObject)?.Properties[
                                "ativar"]?.Value as bool? ?? false;
                        // An unset hour is stored as the placeholder NAO_DEFINIDO and is shown as
                        // empty text. A missing value also gives "". For example, "NAO_DEFINIDO"
                        // gives "" and "03" stays "03".
                        txtHoraReprocessamentoCustoMedioOnline.Text =
                            (((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                                    ?.Properties[
                                        "reprocessamentoCustoMedioOnline"]?.Value as PSObject)?.Properties[
                                    "hora"]?.Value as string)
                                ?.Pipe(s => s == "NAO_DEFINIDO" ? "" : s) ?? "";
                        // The minute uses the same placeholder and empty fallback as the hour
                        // above.
                        txtMinutoReprocessamentoCustoMedioOnline.Text =
                            (((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                                    ?.Properties[
                                        "reprocessamentoCustoMedioOnline"]?.Value as PSObject)?.Properties[
                                    "minuto"]?.Value as string)
                                ?.Pipe(s => s == "NAO_DEFINIDO" ? "" : s) ?? "";

                        // Each service flag in this run reads servicos.<name>.configurar with
                        // plain access, so every named service node must exist as an object. Only
                        // the final bool falls back to false.
                        chkConfigurarOrcWeb.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties[
                                "orcamentoWeb"].Value as PSObject).Properties["configurar"].Value as bool?) ?? false;
                        chkConfigurarRest.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties[
                                "rest"].Value as PSObject).Properties["configurar"].Value as bool?) ?? false;
                        chkConfigurarAuthServer.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties[
                                "authServer"].Value as PSObject).Properties["configurar"].Value as bool?) ?? false;
                        chkConfigurarSegurancaWeb.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties[
                                "segurancaWeb"].Value as PSObject).Properties["configurar"].Value as bool?) ?? false;
                        chkConfigurarCarrinhoDeCompra.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties[
                                "carrinhoDeCompra"].Value as PSObject).Properties["configurar"].Value as bool?) ?? false;
                        chkConfigurarFinanceiro.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties[
                                "financeiro"].Value as PSObject).Properties["configurar"].Value as bool?) ?? false;
                        chkConfigurarOrdemDeCompra.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties[
                                "ordemDeCompra"].Value as PSObject).Properties["configurar"].Value as bool?) ?? false;
                        chkConfigurarLiberarPendencia.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties[
                                "liberarPendencia"].Value as PSObject).Properties["configurar"].Value as bool?) ?? false;
                        // The release-download flag is clonarRepositorio under dadosRelease, not
                        // under servicos.
                        chkBaixarReleaseWeb.IsChecked =
                            ((ConfiguracoesInstalacao.Properties["dadosRelease"].Value as PSObject).Properties[
                                "clonarRepositorio"].Value as bool?) ?? false;
                        chkConfigurarImagensProdutos.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties[
                                "imagensProdutos"].Value as PSObject).Properties["configurar"].Value as bool?) ?? false;
                        chkConfigurarResourceServer.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties[
                                "resourceServer"].Value as PSObject).Properties["configurar"].Value as bool?) ?? false;
                        // The event handler node is optional: a missing enterprise or eventHandler
                        // node gives an unchecked box and a null host.
                        chkAtivarEventHandlerEnterprise.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties[
                                "eventHandler"]?.Value as PSObject)?.Properties["configurar"]?.Value as bool?) ?? false;
                        txtHostMicrokafkaEnterpriseEventHandler.Text =
                            (((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties[
                                "eventHandler"]?.Value as PSObject)?.Properties["hostMicrokafka"]?.Value as string);

                        // The monitorWMS flag, reference and database fields use optional chains
                        // that stop at a missing monitorWMS or banco node.
                        chkConfigurarMonitorWMS.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties[
                                "configurar"]?.Value as bool?)) ?? false;
                        txtVersaoMonitorWMS.Text =
                            (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties[
                                "referencia"]?.Value as string));
                        txtHostBancoWMS.Text =
                            (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties[
                                "banco"]?.Value as PSObject)?.Properties["host"].Value as string);

                        txtNomeBancoWMS.Text =
                            (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties[
                                "banco"]?.Value as PSObject)?.Properties["nome"].Value as string);
                        txtUsuarioBancoWMS.Text =
                            (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties[
                                "banco"]?.Value as PSObject)?.Properties["usuario"].Value as string);
                        txtSenhaBancoWMS.Password =
                            (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties[
                                "banco"]?.Value as PSObject)?.Properties["senha"].Value as string);

                        // Both Func values are invoked immediately. They read monitorWMS.apiRest
                        // with plain access, so that node must exist even though the optional
                        // chains around them tolerate a missing monitorWMS.
                        Func<string> enderecoHostRestMonitorWMS = () =>
                            (((ConfiguracoesInstalacao.Properties["monitorWMS"].Value as PSObject).Properties[
                                    "apiRest"].Value as PSObject)
                                .Properties["host"].Value as string);
                        Func<string> portaRestMonitorWMS = () =>
                            (((ConfiguracoesInstalacao.Properties["monitorWMS"].Value as PSObject).Properties[
                                    "apiRest"].Value as PSObject)
                                .Properties["porta"].Value as string);
                        txtEnderecoHostRestMonitorWMS.Text = enderecoHostRestMonitorWMS();
                        txtPortaRestMonitorWMS.Text = portaRestMonitorWMS();

                        // The API user and password come through ?. up to the apiRest node.
                        txtUsuarioApiRestMonitorWMS.Text =
                            (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties[
                                "apiRest"]?.Value as PSObject)
                                ?.Properties["usuario"].Value as string);
                        txtSenhaApiRestMonitorWMS.Password =
                            (((ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)?.Properties[
                                "apiRest"]?.Value as PSObject)
                                ?.Properties["senha"].Value as string);


                        // The enterprise API host of the WMS monitor likewise needs
                        // monitorWMS.apiEnterprise to exist.
                        Func<string> enderecoHostApiEnterpriseMonitorWMS = () =>
                            (((ConfiguracoesInstalacao.Properties["monitorWMS"].Value as PSObject).Properties[
                                    "apiEnterprise"].Value as PSObject)
                                .Properties["host"].Value as string);
                        txtEnderecoHostApiEnterpriseMonitorWMS.Text = enderecoHostApiEnterpriseMonitorWMS();

                        // The microkafka node is optional. Its two version texts fall back to ""
                        // rather than null.
                        chkConfigurarMicroKafka.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)?.Properties[
                                "configurar"]?.Value as bool?)) ?? false;
                        txtVersaoMicrokafka.Text =
                            (((ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)?.Properties[
                                    "versaoMicrokafka"]?.Value as string) ??
                             "");
                        txtVersaoConfigurarMicrokafka.Text =
                            (((ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)?.Properties[
                                    "versaoConfigurarMicrokafka"]?.Value as string) ??
                             "");

                        // The freight monitor flag comes from the optional monitorFreteRapido
                        // node. Its host, port and version are filled further down.
                        chkConfigurarMonitorFreteRapido.IsChecked =
                            ((ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value as PSObject)
                            ?.Properties["configurar"].Value as bool?) ?? false;


                        // The HTTPS sites flag is the configurar key of the optional certificado
                        // node.
                        chkConfigurarSitesComHttps.IsChecked =
                            ((ConfiguracoesInstalacao.Properties["certificado"]?.Value as PSObject)?.Properties[
                                    "configurar"]
                                ?.Value as bool?) ?? false;
                        // The Linux server settings live under acessos.servidorLinux, and every
                        // step of these chains is null-propagating.
                        txtHostServidorLinux.Text =
                            (((ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                                    ?.Properties["servidorLinux"]?.Value as PSObject)?.Properties
                                ["host"]?.Value as string);
                        // A WSL connection is recognised only when tipoConexao exactly matches
                        // "WSL", case included. A missing value or any other text counts as not
                        // WSL. The result sets chkUsarConexaoWSL and the visibility of
                        // lblAjudaHostServidorLinux below.
                        var usaWsl = (((ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                                ?.Properties["servidorLinux"]?.Value as PSObject)?.Properties
                                ["tipoConexao"]?.Value as string) ==
                                     "WSL";
                        txtUsuarioServidorLinux.Text =
                            ((ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                                ?.Properties["servidorLinux"]?.Value as PSObject)?.Properties
                            ["usuario"]?.Value as string;
                        // The Linux server password is decrypted only when a string is stored.
                        txtSenhaServidorLinux.Password =
                            (((ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                                    ?.Properties["servidorLinux"]?.Value as PSObject)?.Properties
                                ["senha"]?.Value as string)?.Pipe(CriptografiaSenha.Descriptografar);
                        // This box must be set before the image cleanup box below, which reads its
                        // IsChecked.
                        chkConfigurarServidorLinux.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                                    ?.Properties["servidorLinux"]?.Value as PSObject)?.Properties
                                ["configurar"]?.Value as bool?) ?? false;
                        chkUsarConexaoWSL.IsChecked = usaWsl;
                        // The cleanup box is checked only when limpezaImagensDocker.configurar is
                        // true and the Linux-server box set just above is checked. For example, a
                        // true cleanup flag with servidorLinux.configurar false gives an unchecked
                        // box.
                        chkConfigurarLimpezaImagensDocker.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                                    ?.Properties["servidorLinux"].Value as PSObject)?.Properties
                                ["limpezaImagensDocker"]?.Value as PSObject)?.Properties
                            ["configurar"]?.Value as bool? == true && chkConfigurarServidorLinux.IsChecked == true;

                        // The intercompany flag, version and enterprise host all come through
                        // optional chains on the intercompany node.
                        chkConfigurarIntercompany.IsChecked = ((ConfiguracoesInstalacao.Properties["intercompany"]?.Value as PSObject)
                                ?.Properties[
                                    "configurar"]
                                ?.Value as bool?) ?? false;
                        txtVersaoIntercompany.Text = (ConfiguracoesInstalacao.Properties["intercompany"]?.Value as PSObject)
                            ?.Properties["versao"]?.Value as string;
                        txtHostEnterpriseInterCompany.Text = (ConfiguracoesInstalacao.Properties["intercompany"]?.Value as PSObject)
                            ?.Properties["hostEnterprise"]?.Value as string;
                        txtVersaoIntercompany.Text = (ConfiguracoesInstalacao.Properties["intercompany"]?.Value as PSObject)
                            ?.Properties["versao"]?.Value as string;


                        // Price collection reads its flag, gateway host and port, credentials and
                        // version from the optional coletaPrecos node.
                        chkConfigurarColetaDePreco.IsChecked =
                            ((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)?.Properties[
                                    "configurar"]?.Value as
                                bool?) ?? false;
                        txtHostApiGatewayColetaDePreco.Text =
                            (((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)?.Properties[
                                    "gateway"]?.Value as
                                    PSObject)?.Properties["host"]?.Value as string);
                        txtPortaApiGatewayColetaDePreco.Text =
                            (((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)?.Properties[
                                    "gateway"]?.Value as
                                    PSObject)?.Properties["porta"]?.Value as string);
                        txtUsuarioColetaPreco.Text =
                            (((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)?.Properties[
                                    "usuario"]?.Value as string));
                        txtSenhaColetaPreco.Password =
                            (((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)?.Properties[
                                    "senha"]?.Value as string));
                        txtVersaoColetaDePreco.Text =
                            (((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)?.Properties[
                                    "versao"]?.Value as string));
                        // The periodic schedule flag and hour sit under coletaPrecos.agenda. A
                        // non-bool ativar leaves the box unchecked.
                        chkAtivarAgendamentoPeriodicoColetaPreco.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)?.Properties[
                                    "agenda"].Value as PSObject)?.Properties["ativar"]?.Value as bool?) ?? false;
                        txtHoraAgendamentoColetaPreco.Text =
                            (((ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value as PSObject)?.Properties[
                                    "agenda"].Value as PSObject)?.Properties["hora"]?.Value as string);

                        // The cassini flag is optional, but the log-days value read further down
                        // accesses cassini with plain access.
                        chkConfigurarCassini.IsChecked =
                            ((ConfiguracoesInstalacao.Properties["cassini"]?.Value as PSObject)?.Properties[
                                    "configurar"]
                                ?.Value as bool?) ?? false;

                        // The key itself is never shown. A non-empty stored value puts a fixed
                        // "already configured" text in the box, while an empty or missing one
                        // leaves the box untouched.
                        var tecnospeedWebHookLiquidacao = ((ConfiguracoesInstalacao.Properties["enterprise"]
                                    ?.Value as PSObject)?.Properties["tecnospeed"]?.Value as
                            PSObject)?.Properties["apikey"]?.Value as string ?? "";
                        if (!string.IsNullOrEmpty(tecnospeedWebHookLiquidacao))
                        {
                            txtApiKeyWebHookLiquidacaoBoletoTecnoSpeed.Text = "Api key Ja Configurada";
                        }

                        // When certificates were chosen in this session, the current certificate
                        // display is kept. Otherwise the pending view is shown if files await
                        // deployment; if not, the status is queried and displayed after the sync
                        // done earlier on the worker thread.
                        if (!certificadosPixSelecionadosNestaSessao)
                        {
                            if (certificadosPixAguardandoImplantacao)
                            {
                                atualizarExibicaoCertificadosPixPendentes();
                            }
                            else
                            {
                                var statusCertificadosPixConfigurados = obterStatusCertificadosPixConfigurados();
                                atualizarExibicaoCertificadosPix(statusCertificadosPixConfigurados);
                            }
                        }

                        // The help text for the Linux host is visible only for WSL connections and
                        // is collapsed otherwise.
                        lblAjudaHostServidorLinux.Visibility = usaWsl ? Visibility.Visible : Visibility.Collapsed;
                        // obterConfiguracaoFreteRapido returns the HTTPS flag, host and port as a
                        // tuple, which is deconstructed straight into the three controls.
                        var (frequipp, hostFr, portaFr) = obterConfiguracaoFreteRapido();
                        chkApiMonitorFreteRapidoEhHTTPS.IsChecked = frequipp;
                        txtHostFreteRapido.Text = hostFr;
                        txtPortaFreteRapido.Text = portaFr;

                        // The last two lookups use plain member access, so
                        // monitorFreteRapido.imagem must exist for the version to load.
                        txtVersaoMonitorFreteRapido.Text = ((ConfiguracoesInstalacao.Properties["monitorFreteRapido"]
                            ?.Value as PSObject)?.Properties["imagem"]?.Value as PSObject).Properties["versao"]
                            .Value as string;
                        txtHostMicrokafkaMonitorFreteRapido.Text = ((ConfiguracoesInstalacao
                                    .Properties["monitorFreteRapido"]?.Value as PSObject)?.Properties["enderecoHostKafka"]
                            ?.Value as string);

                        // The load-balancer flag is optional. The values below from
                        // orcamentoWebLoadBalancerAWS are split into subdomain and company domain
                        // parts.
                        chkConfigurarLBVendas.IsChecked = ((ConfiguracoesInstalacao
                                    .Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties[
                                "configurar"]
                            ?.Value as bool?) ?? false;

                        // Returns the text before the first dot: "vendas.empresa.com.br" gives
                        // "vendas". With no dot, IndexOf returns -1 and Substring(0, -1) throws
                        // ArgumentOutOfRangeException, which yields "". A null address throws
                        // NullReferenceException and also yields "".
                        Func<string, string> getPrefixoEnderecoDNS = (string enderecoDns) =>
                        {
                            try
                            {
                                return enderecoDns.Substring(0, enderecoDns.IndexOf("."));
                            }
                            catch (ArgumentOutOfRangeException e)
                            {
                                return "";
                            }
                            catch (NullReferenceException)
                            {
                                return "";
                            }
                        };
                        // Returns the text after the first dot of dominio: "lb.empresa.com.br"
                        // gives "empresa.com.br". With no dot, IndexOf gives -1, plus 1 is 0, so
                        // the whole string is returned. A missing section or value throws
                        // NullReferenceException and yields "".
                        Func<string> getDominioEmpresa = () =>
                        {
                            try
                            {
                                return (((ConfiguracoesInstalacao
                                        .Properties["orcamentoWebLoadBalancerAWS"]).Value as PSObject).Properties[
                                        "dominio"]
                                    .Value as string)
                                    .Substring((((ConfiguracoesInstalacao
                                        .Properties["orcamentoWebLoadBalancerAWS"]).Value as PSObject).Properties[
                                        "dominio"]
                                    .Value as string).IndexOf(".") + 1);
                            }
                            catch (ArgumentOutOfRangeException e)
                            {
                                return "";
                            }
                            catch (NullReferenceException)
                            {
                                return "";
                            }
                        };
                        txtLBVendasDominioEmpresa.Text = getDominioEmpresa();
                        // Each full DNS name is cut down to its first label by
                        // getPrefixoEnderecoDNS, so these boxes show only the subdomain, while the
                        // company domain box shows the rest of dominio.
                        var enderecoDnsVendas =
                            (ConfiguracoesInstalacao
                                .Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties[
                                "enderecoDnsOrcamentoWeb"]?.Value as string;
                        var enderecoDnsRest =
                            ((ConfiguracoesInstalacao
                                .Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties[
                                "enderecoDnsRest"]?.Value as string);
                        var enderecoDnsSegurancaWeb =
                            ((ConfiguracoesInstalacao
                                .Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties[
                                "enderecoDnsSegurancaWeb"]?.Value as string);

                        txtLBVendasSubdominioVendas.Text = getPrefixoEnderecoDNS(enderecoDnsVendas);
                        txtLBVendasSubdominioRest.Text = getPrefixoEnderecoDNS(enderecoDnsRest);
                        txtLBVendasSubdominioSegurancaWeb.Text = getPrefixoEnderecoDNS(enderecoDnsSegurancaWeb);
                        txtLBVendasAWSKey.Text = ((ConfiguracoesInstalacao
                                    .Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties["awsKey"]
                            ?.Value as string);
                        // The secret is placed in a password box exactly as stored, with no
                        // decryption step.
                        txtLBVendasAWSSecret.Password = ((ConfiguracoesInstalacao
                                    .Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties[
                                "awsSecret"]
                            ?.Value as string);
                        // The images bucket and region come from the nested s3Imagens node, and
                        // both lookups fall back to null.
                        txtLBVendasS3NomeBucket.Text =
                            (((ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]
                                    ?.Value as
                                    PSObject)?.Properties["s3Imagens"]?.Value as PSObject)?.Properties["bucket"]
                                ?.Value as
                                string);
                        txtLBVendasS3Regiao.Text =
                            (((ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as
                                    PSObject)?.Properties["s3Imagens"]?.Value as PSObject)?.Properties["regiao"]
                                ?.Value as
                                string);
                        // The whatsappBot flag, version, port, log directory and combo values
                        // tolerate a missing node. The microkafka host and the apiEnterprise host,
                        // user and password use plain access, so whatsappBot.microkafka and
                        // whatsappBot.apiEnterprise must exist.
                        chkConfigurarWhatsappBot.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties[
                                "configurar"]?.Value as bool?)) ?? false;
                        txtVersaoWhatsappBot.Text =
                            (((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties[
                                "versao"]?.Value as string));
                        txtHostMicrokafkaWhatsappBot.Text =
                            ((((ConfiguracoesInstalacao.Properties["whatsappBot"].Value as PSObject).Properties[
                                        "microkafka"].Value as PSObject)
                                    .Properties["host"].Value as string));
                        txtPortaApiEnterpriseWhatsappBot.Text =
                            ((((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties[
                                        "apiEnterprise"]?.Value as PSObject)
                                    ?.Properties["porta"]?.Value as string));
                        txtHostApiEnterpriseWhatsappBot.Text = ((ConfiguracoesInstalacao
                            .Properties["whatsappBot"].Value as PSObject).Properties[
                            "apiEnterprise"].Value as PSObject).Properties["host"].Value as string;
                        txtUsuarioApiEnterpriseWhatsappBot.Text = ((ConfiguracoesInstalacao
                            .Properties["whatsappBot"].Value as PSObject).Properties[
                            "apiEnterprise"].Value as PSObject).Properties["usuario"].Value as string;
                        txtSenhaApiEnterpriseWhatsappBot.Password = ((ConfiguracoesInstalacao
                            .Properties["whatsappBot"].Value as PSObject).Properties[
                            "apiEnterprise"].Value as PSObject).Properties["senha"].Value as string;
                        txtDiretorioLogsWhatsappBot.Text =
                            (((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties[
                                "diretorioLogs"]?.Value as string));
                        // Both combos are selected by value, using the stored string as it is.
                        cmbNavegadorWhatsappBot.SelectedValue =
                            (((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties[
                                "navegador"]?.Value as string));
                        cmbInterfaceWhatsappBot.SelectedValue =
                            (((ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties[
                                "interface"]?.Value as string));

                        // The enterprise API host and port come from servicos.rest. They are read
                        // as strings, so a port stored as a number gives null rather than its
                        // digits.
                        txtEnderecoIpServidorApiEnterprise.Text =
                            ((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties[
                                    "rest"].Value as
                                PSObject).Properties["hostEnterprise"].Value as string;
                        txtPortaServidorApiEnterprise.Text =
                            ((ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties[
                                    "rest"].Value as
                                PSObject).Properties["portaEnterprise"].Value as string;
                        // The asynchronous order processing flag is three levels under ecommerce,
                        // and any missing level leaves it unchecked.
                        var ecommerceProperties = (ConfiguracoesInstalacao.Properties["ecommerce"]?.Value as PSObject);
                        chkProcessamentoPedidoVendaAssincronoHabilitado.IsChecked =
                            ((ecommerceProperties?.Properties["processamentoPedidoVenda"]?.Value as PSObject)?.
                                    Properties[
                                        "assincrono"]?.Value as PSObject)?.Properties["habilitado"]?.Value as bool? ??
                            false;

                        // The MongoDB address, port and user are converted with ToString, so a
                        // numeric port such as 27017 shows as "27017". The password uses `as
                        // string`, so a non-string becomes "".
                        var mongodbProperties =
                            (ConfiguracoesInstalacao.Properties["mongodbSitesIIS"]?.Value as PSObject);
                        chkConfigurarMongoDbSitesIIS.IsChecked = (mongodbProperties?.Properties[
                            "configurar"]?.Value as bool?) ?? false;
                        txtEnderecoMongoDbSitesIIS.Text = (mongodbProperties?.Properties[
                            "endereco"]?.Value?.ToString()) ?? "";
                        txtPortaMongoDbSitesIIS.Text = (mongodbProperties?.Properties["porta"]?.Value?.ToString()) ??
                                                       "";
                        txtUsuarioMongoDbSitesIIS.Text = (mongodbProperties?.Properties[
                            "usuario"]?.Value?.ToString()) ?? "";
                        txtSenhaMongoDbSitesIIS.Password = (mongodbProperties?.Properties[
                            "senha"]?.Value as string) ?? "";
                        // Called after the e-commerce boxes are set, so visibility follows the
                        // loaded values.
                        atualizarVisibilidadeEcommerce();

                        // The log-retention days show an int as is, so 15 gives "15". A missing or
                        // non-int value, for example a long or a string, gives 7. The cassini node
                        // itself is read with plain access and must exist.
                        txtNumeroDiasLogsCassini.Text = (((ConfiguracoesInstalacao.Properties[
                                    "cassini"]
                                .Value as PSObject).Properties["numeroDeDiasDeLogs"].Value) as int?)
                            .GetValueOrDefault(
                                7).ToString();
                        // The api-gateway flags each read one key of the optional api-gateway node
                        // and default to false.
                        chkConfigurarApiGateway.IsChecked = ((ConfiguracoesInstalacao
                                .Properties["api-gateway"]?.Value as PSObject)?.Properties[
                                "configurar"]
                            ?.Value as bool?) ?? false;
                        chkConfigurarApiGatewayParaColetaPreco.IsChecked =
                            ((ConfiguracoesInstalacao
                                    .Properties["api-gateway"]?.Value as PSObject)?.Properties[
                                    "configurarParaColetaPrecos"]
                                ?.Value as bool?) ?? false;
                        chkConfigurarApiGatewayParaPesquisaProduto.IsChecked =
                            ((ConfiguracoesInstalacao
                                    .Properties["api-gateway"]?.Value as PSObject)?.Properties[
                                    "configurarParaPesquisaProduto"]
                                ?.Value as bool?) ?? false;
                        chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto.IsChecked =
                            ((ConfiguracoesInstalacao
                                    .Properties["api-gateway"]?.Value as PSObject)?.Properties[
                                    "configurarParaLiquidacaoAutomaticaBoleto"]
                                ?.Value as bool?) ?? false;
                        chkConfigurarApiGatewayParaPixAPrazo.IsChecked = ((ConfiguracoesInstalacao
                                .Properties["api-gateway"]
                                ?.Value as PSObject)?.Properties[
                                "configurarParaPixAPrazo"]
                            ?.Value as bool?) ?? false;
                        // The mTLS settings are the configurar flag, the server name and the
                        // certificate and key paths under mtls.certificados.
                        chkConfigurarmTLSApiGateway.IsChecked = (((ConfiguracoesInstalacao
                                .Properties["api-gateway"]?.Value as PSObject).Properties["mtls"]?.Value as PSObject)
                            ?.Properties["configurar"]
                            ?.Value as bool?) ?? false;
                        txtNomeServidormTLS.Text = (((ConfiguracoesInstalacao
                                .Properties["api-gateway"]?.Value as PSObject)?.Properties["mtls"]?.Value as PSObject)
                            ?.Properties["nomeServidor"]
                            ?.Value as string);
                        txtCrtmTLS.Text =
                            ((((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties[
                                        "mtls"]?.Value as
                                    PSObject)?.Properties["certificados"]?.Value as PSObject)?.Properties["enderecoCrt"]
                                ?.Value as string);
                        txtKeymTLS.Text =
                            ((((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties[
                                        "mtls"]?.Value as
                                    PSObject)?.Properties["certificados"]?.Value as PSObject)?.Properties["enderecoKey"]
                                ?.Value as string);

                        // Product search reads its flag, version and gateway host and port from
                        // pesquisaProduto, whose gateway node is named api-gateway.
                        chkConfigurarPesquisaProduto.IsChecked = (((ConfiguracoesInstalacao
                                .Properties["pesquisaProduto"]?.Value as PSObject)?.Properties[
                                "configurar"]
                            ?.Value as bool?)) ?? false;
                        txtVersaoPesquisaDeProduto.Text =
                            (((ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as
                                PSObject)?.Properties["versao"]?.Value as string));
                        txtHostApiGatewayPesquisaProduto.Text =
                            ((((ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)?.Properties[
                                        "api-gateway"]?.Value as
                                    PSObject)?.Properties["host"]?.Value as string));
                        txtPortaApiGatewayPesquisaProduto.Text =
                            ((((ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)?.Properties[
                                        "api-gateway"]?.Value as
                                    PSObject)?.Properties["porta"]?.Value as string));

                        // The report centre keeps separate enterprise and legacy rest host/port
                        // pairs, all read through optional chains.
                        chkConfigurarCentralDeRelatorios.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
                                ?.Properties["configurar"]?.Value as bool?)) ?? false;
                        txtVersaoCentralDeRelatorios.Text =
                            (((ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as
                                PSObject)?.Properties["versao"]?.Value as string));
                        txtHostEnterpriseCentralDeRelatorios.Text =
                            ((((ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)
                                    ?.Properties["enterprise"]?.Value as
                                    PSObject)?.Properties["host"]?.Value as string));
                        txtPortaEnterpriseCentralDeRelatorios.Text =
                            ((((ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)?.Properties[
                                    "enterprise"]?.Value as
                                    PSObject)?.Properties["porta"]?.Value as string));
                        txtHostRestLegadoCentralDeRelatorios.Text =
                            ((((ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as
                                        PSObject)?.Properties["rest"]
                                    ?.Value as
                                    PSObject)?.Properties["host"]?.Value as string));
                        txtPortaRestLegadoCentralDeRelatorios.Text =
                            ((((ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as
                                        PSObject)?.Properties["rest"]
                                    ?.Value as
                                    PSObject)?.Properties["porta"]?.Value as string));

                        chkConfigurarLorlaVoApi.IsChecked =
                            (((ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value as PSObject)?.Properties[
                                "configurarApi"]?.Value as bool?)) ?? false;
                        txtVersaoLorlaVo.Text =
                            (((ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value as PSObject)?.Properties[
                                "versao"]?.Value as string));
                        // The stored tipo is converted to lower-case text before being used as the
                        // selected value, so "Servidor" selects "servidor". A missing tipo gives
                        // null.
                        cmbLorlaVo.SelectedValue =
                            (((ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value as PSObject)?.Properties[
                                        "tipo"]?.Value)?.ToString()?.ToLower());
                        // This box is checked when the combo has a non-null SelectedValue after
                        // the assignment above, so a missing tipo leaves it unchecked.
                        chkConfigurarLorlaVo.IsChecked = cmbLorlaVo.SelectedValue != null;

                        //configuracoes da mensagria
                        var mensageriaProperties =
                            ((ConfiguracoesInstalacao.Properties["enterprise"]?.Value
                                as PSObject)?.Properties["mensageria"]?.Value as PSObject);
                        // Unlike most flags here, both messaging flags default to true when
                        // mensageria or the key is missing or not a bool.
                        chkAtivarDisparoAutomaticoMensageria.IsChecked =
                            (mensageriaProperties?.Properties[
                                    "ativarDisparoAutomatico"]?.Value
                                as bool?) ?? true;
                        chkAtivarDisparoAutomaticoAniversariantes.IsChecked =
                            (mensageriaProperties?.Properties[
                                    "ativarDisparoAutomaticoAniversariantes"]?.Value
                                as bool?) ?? true;

                        // Runs after both messaging boxes are set, so visibility reflects the
                        // loaded values.
                        atualizarVisibilidadeDisparoAutomaticoAniversariantes();

                        Func<string, PSObject> properties =
                            (string nomeApi) => ((
                                ConfiguracoesInstalacao.Properties["monitorSoapGateway"].Value as
                                PSObject).Properties["api"].Value as PSObject)
                                .Properties["enterprise"].Value as PSObject;

                        var enterpriseApiProperties = properties("ApiEnterprise");
                        txtHostApiEnterpriseApiGateway.Text = enterpriseApiProperties.Properties["host"].Value as string;
                        // The port is read as int?, so 8080 gives "8080", while a missing value or
                        // one stored as text gives "".
                        txtPortaApiEnterpriseApiGateway.Text = (enterpriseApiProperties.Properties["porta"].Value as int?)
                            ?.ToString() ?? "";

                        var restProperties = properties("Rest");
                        txtHostRestApiGateway.Text = restProperties.Properties["host"].Value as string;
                        txtPortaRestApiGateway.Text = (restProperties.Properties["porta"].Value as int?)
                            ?.ToString() ?? "";

                        //configuracoes do Api Gatway 
                        txtPortaApiGateway.Text =
                            (((ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)
                                ?.Properties["porta"].Value as int?)?.ToString() ?? "");

                        //Api Enterprise
                        txtTokenAcessoLogsEnterprise.Password =
                            (((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                                    ?.Properties["tokenAcessoLogs"]?.Value) as string)
                            .Pipe(token =>
                                {
                                    if (token == "TOKEN_ACESSO_LOGS")
                                    {
                                        return "";
                                    }

                                    return token;
                                }
                            );

                        // The server list is loaded after all single fields have been filled.
                        carregarConfiguracaoServidores();

                        // On success the wait is released here inside the UI block, because
                        // RunWorkerCompleted acts only on errors.
                        OnLiberarEsperaBloqueante();
                        return;
                    }));
                };
            // RunWorkerCompleted is raised after DoWork ends. Only its error branch does anything:
            // it logs the full exception, releases the wait and shows the exception message. After
            // a success or a validation failure it does nothing.
            worker.RunWorkerCompleted += (s, args) =>
            {
                if (args.Error != null)
                {
                    GravarLog.LogToFile($"Falha ao carregar configurações: {args.Error}");
                    OnLiberarEsperaBloqueante();
                    OnError(args.Error.Message);
                }
            };
            // Starts the worker. The method returns at once, and the controls are filled later
            // when the UI block runs.
            worker.RunWorkerAsync();
        }
    }
}
