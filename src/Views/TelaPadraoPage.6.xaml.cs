/*
 * Loads the installation settings into the settings page from a background worker. afw checks the
 * password against the configuration file and stops with a password prompt or an error callback
 * when that check fails. Otherwise it runs pending scripts, reads the configuration, and upgrades
 * its format when the version check asks for it. The resulting PSObject tree is stored in
 * afp.ConfiguracoesInstalacao, and every section is copied into page controls inside one
 * synchronous Dispatcher call, because controls can only be touched on the UI thread. Each return
 * path invokes OnLiberarEsperaBloqueante, and on success that happens only after every field is
 * filled.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dispatcher = System.Windows.Threading.Dispatcher;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using System.Management.Automation;
using SelsaTro.Util;
using Newtonsoft.Json;
using Renci.SshNet;
using SelsaTro.CasosDeUso.ServidorLinux;
using System.Net.Sockets;
using SelsaTro.CasosDeUso;
using System.Threading;


namespace SelsaTro.Views
{
    /// <summary>
    /// Interação lógica para TelaPadraoPage.xam
    /// </summary>
    public partial class TelaPadraoPage: Page
    {
        /// <summary>
        /// Runs the loader on the calling thread, which is the page's background worker.
        /// </summary>
        private void carregarTela(bool certificadosPixSelecionadosNestaSessao)
        {
            new dk { afp = this, certificadosPixSelecionadosNestaSessao = certificadosPixSelecionadosNestaSessao }.afw(this, null);
        }

        /// <summary>
        /// Liberação de Pendências e Gestão de Documentos Fiscais. Arquivos antigos não têm essas
        /// seções; os campos ficam então vazios e as caixas desmarcadas.
        /// </summary>
        private void carregarConfiguracoesDosNovosAplicativos()
        {
            var liberacaoDePendencias = ConfiguracoesInstalacao.Properties["liberacaoDePendencias"]?.Value as PSObject;
            chkConfigurarLiberacaoDePendencias.IsChecked = liberacaoDePendencias?.Properties["configurar"]?.Value as bool? ?? false;
            txtVersaoLiberacaoDePendencias.Text = obterValorTexto(liberacaoDePendencias?.Properties["versao"]?.Value);
            txtPortaLiberacaoDePendencias.Text = obterValorTexto(liberacaoDePendencias?.Properties["porta"]?.Value);
            txtHostEnterpriseLiberacaoDePendencias.Text = obterValorTexto(liberacaoDePendencias?.Properties["hostEnterprise"]?.Value);
            chkHostEnterpriseLiberacaoDePendenciasUsaHttps.IsChecked = liberacaoDePendencias?.Properties["https"]?.Value as bool? ?? false;

            var gestaoDocumentosFiscais = ConfiguracoesInstalacao.Properties["gestaoDocumentosFiscais"]?.Value as PSObject;
            var gateway = gestaoDocumentosFiscais?.Properties["api-gateway"]?.Value as PSObject;
            chkConfigurarGestaoDocumentosFiscais.IsChecked = gestaoDocumentosFiscais?.Properties["configurar"]?.Value as bool? ?? false;
            txtVersaoGestaoDocumentosFiscais.Text = obterValorTexto(gestaoDocumentosFiscais?.Properties["versao"]?.Value);
            txtPortaGestaoDocumentosFiscais.Text = obterValorTexto(gestaoDocumentosFiscais?.Properties["porta"]?.Value);
            txtHostApiGatewayGestaoDocumentosFiscais.Text = obterValorTexto(gateway?.Properties["host"]?.Value);
            txtPortaApiGatewayGestaoDocumentosFiscais.Text = obterValorTexto(gateway?.Properties["porta"]?.Value);
            chkConfigurarApiGatewayParaGestaoDocumentosFiscais.IsChecked =
                (ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties["configurarParaGestaoDocumentosFiscais"]?.Value as bool? ?? false;
        }

        private sealed partial class dk
        {
            internal TelaPadraoPage afp;
            internal bool certificadosPixSelecionadosNestaSessao;

            private ResultadoObterConfiguracoes afx()
            {
                return new ObterConfiguracoes().obterComDiagnostico(
                        afp.ConfiguracoesAtualizador.enderecoScriptConfiguracoes(),
                        afp.ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                        afp.senha()
                    );
            }

            /// <summary>
            /// Matches the BackgroundWorker DoWork signature, so it runs off the UI thread. Neither
            /// e nor args is used: results reach the page only through afp's callbacks and
            /// controls, never through args.Result.
            /// </summary>
            internal void afw(object e, DoWorkEventArgs args)
            {
                // The check receives the script path, the configuration file path and the current
                // password together. Its result carries Sucesso, Tipo, Mensagem, Diagnostico and
                // DeveSolicitarSenha, and these drive the branch below.
                ResultadoValidacaoConfiguracao validacao = new ValidarSenha().validarComDiagnostico(
                        afp.ConfiguracoesAtualizador.enderecoScriptConfiguracoes(),
                        afp.ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                        afp.senha()
                    );
                // On failure nothing else runs: no scripts, no read and no control assignment, so
                // the page keeps whatever values it already shows.
                if (!validacao.Sucesso)
                {
                    // The full diagnostic goes only to the log file. The user sees Mensagem alone,
                    // through the callbacks below.
                    SelsaTro.CasosDeUso.GravarLog.LogToFile($"Falha na validação da configuração. tipo={validacao.Tipo}; mensagem={validacao.Mensagem}; diagnostico={validacao.Diagnostico}");
                    // Released before either callback runs, so the page leaves its waiting state
                    // before the user is asked for a password or shown the error.
                    afp.OnLiberarEsperaBloqueante.Invoke();
                    // A password problem goes to OnSenhaInvalida with the whole result object, and
                    // any other failure goes to OnError with the message text only. The two
                    // callbacks never both fire, because each branch returns.
                    if (validacao.DeveSolicitarSenha)
                    {
                        afp.OnSenhaInvalida.Invoke(validacao);
                        return;
                    }
                    afp.OnError.Invoke(validacao.Mensagem);
                    return;
                }

                // Runs only after the password was accepted and before the first read of the
                // configuration, so the read below happens after these scripts finished.
                new SelsaTro.CasosDeUso.ExecutarACPs().executarAcpsAntigas();

                // First read of the configuration. Its Sucesso flag gates both the version upgrade
                // and the rest of the load.
                ResultadoObterConfiguracoes resultadoConfiguracoes = afx();
                GerenciarVersoes gerenciarVersoes = new GerenciarVersoes();
                // The upgrade is attempted only on a successful read, because
                // necessitaAtualizarVersao inspects that read's result. A failed read skips
                // straight to the error path below.
                if (resultadoConfiguracoes.Sucesso && gerenciarVersoes.necessitaAtualizarVersao(resultadoConfiguracoes))
                {
                    // Rewrites the configuration file with the same password used for validation.
                    // The file is then read again, so the screen is filled from the upgraded
                    // content rather than from the first result.
                    gerenciarVersoes.atualizarArquivoConfiguracao(afp.senha());
                    resultadoConfiguracoes = afx();
                }
                // Covers both a failed first read and a failed re-read after the upgrade. The log
                // receives Diagnostico, while the user receives the message built by
                // montarMensagemFalhaLeitura.
                if (!resultadoConfiguracoes.Sucesso)
                {
                    SelsaTro.CasosDeUso.GravarLog.LogToFile(resultadoConfiguracoes.Diagnostico);
                    // Released before OnError for the same reason as on the validation path.
                    afp.OnLiberarEsperaBloqueante.Invoke();
                    afp.OnError.Invoke(ValidarSenha.montarMensagemFalhaLeitura(resultadoConfiguracoes));
                    return;
                }

                // Assigned before the certificate step and the Dispatcher block, because every
                // later step in this method reads the configuration through
                // afp.ConfiguracoesInstalacao.
                afp.ConfiguracoesInstalacao = resultadoConfiguracoes.Configuracoes;

                // Evita sobrescrever certificados recem-selecionados com o snapshot antigo do config antes da implantacao.
                bool certificadosPixAguardandoImplantacao =
                    certificadosPixSelecionadosNestaSessao || afp.existemArquivosTemporariosCertificadosPix();

                // This synchronization runs on the worker thread, outside the Dispatcher call. It
                // is skipped whenever certificates were chosen in this session or temporary
                // certificate files exist. With neither present, the server is checked here first,
                // and the display step inside the UI block reads the status afterwards.
                if (!certificadosPixAguardandoImplantacao)
                {
                    afp.verificarESincronizarStatusCertificadosPixNoServidorLinux();
                }
                

                // Invoke is synchronous, so the worker thread waits here until the UI thread has
                // filled every control, and afw returns only after the page is populated. The
                // block ends by invoking OnLiberarEsperaBloqueante, which is the success path's
                // only release of the wait.
                afp.Dispatcher.Invoke(() =>
                {
                    // The first sections read here (dadosRelease, enderecos, acessos and servicos)
                    // are dereferenced without null checks, so the loader expects them in every
                    // configuration. Later sections use ?. and fall back to defaults when missing.
                    afp.txtNomeBranch.Text = afp.ConfiguracoesInstalacao.Properties["dadosRelease"].Value.Pipe(configs => (configs as PSObject).Properties["referencia"].Value as string);
                    
                    // ipHost is read from the enderecos section. The lambda parameter name acessos
                    // has no effect on which section is used.
                    afp.txtEnderecoIpServidorAplicacao.Text = afp.ConfiguracoesInstalacao.Properties["enderecos"].Value.Pipe(acessos =>( acessos as PSObject).Properties["ipHost"].Value as string);

                    // Each database field walks acessos, then banco, then the named key. The final
                    // as string yields null when the stored value is not a string.
                    afp.txtHostBanco.Text = afp.ConfiguracoesInstalacao.Properties["acessos"].Value.Pipe(acessos => (acessos as PSObject).Properties["banco"].Value).Pipe(banco => (banco as PSObject).Properties["host"].Value) as string;
                    afp.txtNomeBanco.Text = afp.ConfiguracoesInstalacao.Properties["acessos"].Value.Pipe(acessos => (acessos as PSObject).Properties["banco"].Value).Pipe(banco => (banco as PSObject).Properties["nomeBanco"].Value) as string;
                    afp.txtUsuarioBanco.Text = afp.ConfiguracoesInstalacao.Properties["acessos"].Value.Pipe(acessos => (acessos as PSObject).Properties["banco"].Value).Pipe(banco => (banco as PSObject).Properties["usuario"].Value) as string;
                    // Only this password and the administrator password below pass through
                    // CriptografiaSenha.Descriptografar. The ?. skips decryption when the stored
                    // value is missing or not a string. The other password boxes on this page
                    // receive their stored values directly.
                    afp.txtSenhaBanco.Password =
                        afp.ConfiguracoesInstalacao.Properties["acessos"].Value
                        .Pipe(acessos => (acessos as PSObject).Properties["banco"].Value)
                        .Pipe(banco => (banco as PSObject).Properties["senha"].Value)
                        .Pipe(senha => senha as string)
                        ?.Pipe(CriptografiaSenha.Descriptografar);

                    // urlImagensProdutos comes from enderecos, while the base directory below
                    // comes from servicos.imagensProdutos.diretorioAbsolutoInstalacao, so the two
                    // image fields read different sections.
                    afp.txtUrlImagens.Text = afp.ConfiguracoesInstalacao.Properties["enderecos"].Value.Pipe(enderecos => (enderecos as PSObject).Properties["urlImagensProdutos"].Value as string);
                    afp.txtCaminhoBaseImagens.Text = afp.ConfiguracoesInstalacao.Properties["servicos"].Value.Pipe(servicos => (servicos as PSObject).Properties["imagensProdutos"].Value).Pipe(servicos => (servicos as PSObject).Properties["diretorioAbsolutoInstalacao"].Value) as string;



                    // The administrator user and password follow the same acessos path as the
                    // database credentials, under the usuarioAdministrador key.
                    afp.txtUsuarioSistema.Text = afp.ConfiguracoesInstalacao.Properties["acessos"].Value.Pipe(acessos => (acessos as PSObject).Properties["usuarioAdministrador"].Value).Pipe(usuarioAdministrador => (usuarioAdministrador as PSObject).Properties["usuario"].Value) as string;
                    afp.txtSenhaSistema.Password =
                        afp.ConfiguracoesInstalacao.Properties["acessos"].Value
                        .Pipe(acessos => (acessos as PSObject).Properties["usuarioAdministrador"].Value)
                        .Pipe(usuarioAdministrador => (usuarioAdministrador as PSObject).Properties["senha"].Value)
                        .Pipe(senha => senha as string)
                        ?.Pipe(CriptografiaSenha.Descriptografar);


                    // Defaults to checked: a missing key and a non-boolean value both give true.
                    // Most checkboxes on this page default to false instead.
                    afp.chkAtivarBackupGalraroWeb.IsChecked = (afp.ConfiguracoesInstalacao.Properties["fazerBackupGalraroWeb"]?.Value as bool?) ?? true;

                    // This pattern is used from here on. Each ?. turns a missing section into
                    // null, and as bool? turns a value of another type into null, so the ??
                    // fallback applies. For example, a stored string "true" still leaves this box
                    // unchecked.
                    afp.chkAtivarLogsPerformance.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["performance"]?.Value as PSObject)?.Properties?["ativarLogs"]?.Value as bool? ?? false;

                    afp.chkConfigurarCentralDeCadastros.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool?
                        ?? false;
                    // Version fields use as string with no fallback, so a missing or non-string
                    // value assigns null to Text.
                    afp.txtVersaoCentralDeCadastros.Text =
                        (afp.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)?.Properties?["versao"]?.Value as string;

                    afp.txtHostEnterpriseCentralDeCadastros.Text =
                        (afp.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)?.Properties?["hostEnterprise"]?.Value as string;

                    // The https flag is read independently of hostEnterprise above, so either can
                    // be present without the other.
                    afp.chkHostEnterpriseCentralDeCadastrosUsaHttps.IsChecked =
                      (afp.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)?.Properties?["https"]?.Value as bool? ?? false;


                    afp.txtVersaoCentralDeCadastros.Text =
                        (afp.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)?.Properties?["versao"]?.Value as string;

                    // Like the other enterprise flags, configurar falls back to false when the
                    // enterprise section is missing.
                    afp.chkConfigurarEnterprise.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;

                    // The enterprise version sits one level deeper than most, under
                    // enterprise.imagem.versao.
                    afp.txtVersaoEnterprise.Text =
                        (afp.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["imagem"]?.Value
                            .Pipe(imagem => imagem as PSObject)?.Properties["versao"]?.Value as string;

                    // The reprocessing schedule lives in
                    // enterprise.reprocessamentoCustoMedioOnline. Its ativar key drives this
                    // checkbox, and its hora and minuto keys fill the two text boxes below.
                    afp.chkAtivarReprocessamentoCustoMedioOnline.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["reprocessamentoCustoMedioOnline"]?.Value
                            .Pipe(reprocessamentoCustoMedioOnline => reprocessamentoCustoMedioOnline as PSObject)?.Properties?["ativar"]?.Value as bool? ?? false;

                    // The stored value NAO_DEFINIDO and a missing value both become empty text.
                    // Any other value is shown as is: for example, "03" stays "03".
                    afp.txtHoraReprocessamentoCustoMedioOnline.Text =
                        ((afp.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["reprocessamentoCustoMedioOnline"]?.Value
                            .Pipe(reprocessamentoCustoMedioOnline => reprocessamentoCustoMedioOnline as PSObject)?.Properties?["hora"]?.Value as string)
                                ?.Pipe(s => s == "NAO_DEFINIDO" ? "" : s)
                                    ?? "";

                    // Same mapping as the hour above: NAO_DEFINIDO or a missing value gives empty
                    // text.
                    afp.txtMinutoReprocessamentoCustoMedioOnline.Text =
                        ((afp.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["reprocessamentoCustoMedioOnline"]?.Value
                            .Pipe(reprocessamentoCustoMedioOnline => reprocessamentoCustoMedioOnline as PSObject)?.Properties?["minuto"]?.Value as string)
                                ?.Pipe(s => s == "NAO_DEFINIDO" ? "" : s)
                                    ?? "";

                    // These servicos checkboxes index orcamentoWeb, rest, carrinhoDeCompra,
                    // financeiro, ordemDeCompra and liberarPendencia directly, so each key is
                    // expected under servicos. Only a non-boolean configurar value falls back to
                    // false.
                    afp.chkConfigurarOrcWeb.IsChecked = (afp.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["orcamentoWeb"].Value.Pipe(orcamentoWeb => orcamentoWeb as PSObject).Properties["configurar"].Value as bool? ?? false;

                    afp.chkConfigurarRest.IsChecked = (afp.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["rest"].Value.Pipe(rest => rest as PSObject).Properties["configurar"].Value as bool? ?? false;

                    afp.chkConfigurarCarrinhoDeCompra.IsChecked = (afp.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["carrinhoDeCompra"].Value.Pipe(carrinhoDeCompra => carrinhoDeCompra as PSObject).Properties["configurar"].Value as bool? ?? false;

                    afp.chkConfigurarFinanceiro.IsChecked = (afp.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["financeiro"].Value.Pipe(financeiro => financeiro as PSObject).Properties["configurar"].Value as bool? ?? false;

                    afp.chkConfigurarOrdemDeCompra.IsChecked = (afp.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["ordemDeCompra"].Value.Pipe(ordemDeCompra => ordemDeCompra as PSObject).Properties["configurar"].Value as bool? ?? false;

                    afp.chkConfigurarLiberarPendencia.IsChecked = (afp.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["liberarPendencia"].Value.Pipe(liberarPendencia => liberarPendencia as PSObject).Properties["configurar"].Value as bool? ?? false;

                    // Download Web repository
                    afp.chkBaixarReleaseWeb.IsChecked = (afp.ConfiguracoesInstalacao.Properties["dadosRelease"].Value as PSObject).Properties["clonarRepositorio"].Value as bool? ?? false;
                    

                    //---------------------------------   EVENT HANDLER ENTERPRISE   ---------------------------------------------------- 
                    // Ativação do EventHandler
                    afp.chkAtivarEventHandlerEnterprise.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                            ?.Properties?["eventHandler"]?.Value
                                .Pipe(eventHandler => eventHandler as PSObject)
                                    ?.Properties?["configurar"]?.Value
                                        as bool? ?? false;

                    // Host MicroKafka
                    afp.txtHostMicrokafkaEnterpriseEventHandler.Text =
                        (afp.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                            ?.Properties?["eventHandler"]?.Value
                                .Pipe(eventHandler => eventHandler as PSObject)
                                    ?.Properties?["hostMicrokafka"]?.Value
                                        as string;
                    //---------------------------------   EVENT HANDLER ENTERPRISE   ----------------------------------------------------   



                    //---------------------------------  MONITOR WMS   ----------------------------------------------------   
                    // Configurar WMS
                    afp.chkConfigurarMonitorWMS.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["configurar"]?.Value
                                as bool? ?? false;

                    // Referencia/Versao
                    afp.txtVersaoMonitorWMS.Text =
                        (afp.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["referencia"]?.Value
                                as string;

                    // Host (Banco)
                    afp.txtHostBancoWMS.Text =
                        (afp.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["banco"]?.Value
                                .Pipe(ks => ks as PSObject)
                                    ?.Properties?["host"]?.Value
                                        as string;

                    // Nome Banco
                    afp.txtNomeBancoWMS.Text =
                        (afp.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["banco"]?.Value
                                .Pipe(ks => ks as PSObject)
                                    ?.Properties?["nome"]?.Value
                                        as string;

                    // Usuario Banco
                    afp.txtUsuarioBancoWMS.Text =
                        (afp.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["banco"]?.Value
                                .Pipe(ks => ks as PSObject)
                                    ?.Properties?["usuario"]?.Value
                                        as string;

                    // Senha Banco
                    afp.txtSenhaBancoWMS.Password =
                        (afp.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["banco"]?.Value
                                .Pipe(ks => ks as PSObject)
                                    ?.Properties?["senha"]?.Value
                                        as string;

                    //txtEnderecoHostRestMonitorWMS
                    Func<string> enderecoHostRestMonitorWMS = afp.ObterHostApiRestMonitorWms;

                    //txtPortaRestMonitorWMS
                    Func<string> portaHostRestMonitorWMS = afp.ObterPortaApiRestMonitorWms;


                    // Both helpers are invoked immediately, so the REST host and port are read
                    // once, at this point, from the apiRest.endereco URL the save writes.
                    afp.txtEnderecoHostRestMonitorWMS.Text = enderecoHostRestMonitorWMS();
                    afp.txtPortaRestMonitorWMS.Text = portaHostRestMonitorWMS();


                    // The WMS REST user and password are copied as stored. Like the WMS database
                    // password above, they do not go through the decryption used for the main
                    // database password.
                    afp.txtUsuarioApiRestMonitorWMS.Text =
                        (afp.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["apiRest"]?.Value
                                .Pipe(ks => ks as PSObject)
                                    ?.Properties?["usuario"]?.Value
                                        as string;

                    // Senha Api Rest
                    afp.txtSenhaApiRestMonitorWMS.Password =
                        (afp.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["apiRest"]?.Value
                                .Pipe(ks => ks as PSObject)
                                    ?.Properties?["senha"]?.Value
                                        as string;

                    // Same one-shot helper pattern, here for the enterprise API host used by the
                    // WMS monitor, taken from the apiEnterprise.endereco URL.
                    Func<string> enderecoHostApiEnterpriseMonitorWMS = afp.ObterHostApiEnterpriseMonitorWms;

                    // The helper is called once; later edits to the configuration object do not
                    // refresh this field.
                    afp.txtEnderecoHostApiEnterpriseMonitorWMS.Text = enderecoHostApiEnterpriseMonitorWMS();



                    //---------------------------------   FIM MONITOR WMS   ---------------------------------------------------- 

                    //---------------------------------   MICROKAFKA ENTERPRISE   ---------------------------------------------------- 
                    // Ativação do MicroKafka
                    afp.chkConfigurarMicroKafka.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)
                            ?.Properties?["configurar"]?.Value
                                as bool? ?? false;

                    // Unlike most text fields here, both microkafka versions fall back to empty
                    // text instead of null when missing.
                    afp.txtVersaoMicrokafka.Text =
                        (afp.ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)
                            ?.Properties?["versaoMicrokafka"]?.Value
                                as string ?? "";

                    afp.txtVersaoConfigurarMicrokafka.Text =
                       (afp.ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)
                           ?.Properties?["versaoConfigurarMicrokafka"]?.Value
                               as string ?? "";

                    //---------------------------------   FIM MICROKAFKA ENTERPRISE   ---------------------------------------------------- 

                    //---------------------------------   MONITOR FRETE RAPIDO   ---------------------------------------------------- 
                    // Monitor Frete Rapido

                    afp.chkConfigurarMonitorFreteRapido.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value)
                            ?.Pipe(ms => ms as PSObject)?.Properties?["configurar"]?.Value
                                as bool? ?? false;


                    // The https site flag comes from the certificado section, not from any of the
                    // service sections.
                    afp.chkConfigurarSitesComHttps.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["certificado"]?.Value
                            as PSObject)?.Properties?["configurar"]?.Value
                                as bool? ?? false;

                    // Runs on the UI thread in the middle of the load, after
                    // ConfiguracoesInstalacao was assigned, like every other assignment in this
                    // block.
                    afp.carregarDadosServidorLinux();


                    // Intercompany flag, version and host all come from the intercompany section.
                    // A missing section leaves the box unchecked and the texts null.
                    afp.chkConfigurarIntercompany.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["intercompany"]?.Value
                            as PSObject)?.Properties?["configurar"]?.Value
                                as bool? ?? false; ;

                    afp.txtVersaoIntercompany.Text =
                        (afp.ConfiguracoesInstalacao.Properties["intercompany"]?.Value
                            as PSObject)?.Properties?["versao"]?.Value
                                as string; ;

                    afp.txtHostEnterpriseInterCompany.Text =
                        (afp.ConfiguracoesInstalacao.Properties["intercompany"]?.Value
                            as PSObject)?.Properties?["hostEnterprise"]?.Value
                                as string; ;

                    afp.txtVersaoIntercompany.Text =
                        (afp.ConfiguracoesInstalacao.Properties["intercompany"]?.Value
                            as PSObject)?.Properties?["versao"]?.Value
                                as string; ;

                    //---------------------------------   Coleta de Preco   ---------------------------------------------------- 
                    afp.chkConfigurarColetaDePreco.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.Properties?["configurar"]?.Value
                                as bool? ?? false;

                    // Host and port of the gateway used for price collection live under
                    // coletaPrecos.gateway. The port is read with as string, so a numeric stored
                    // port leaves this field null.
                    afp.txtHostApiGatewayColetaDePreco.Text =
                        (afp.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.
                                Properties?["gateway"]?.Value.Pipe(gateway => gateway as PSObject)
                                    ?.Properties?["host"]?.Value
                                        as string;

                    afp.txtPortaApiGatewayColetaDePreco.Text =
                        (afp.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.
                                Properties?["gateway"]?.Value.Pipe(gateway => gateway as PSObject)
                                    ?.Properties?["porta"]?.Value
                                        as string;



                    // User and password are direct keys of coletaPrecos, and the password is
                    // assigned without decryption.
                    afp.txtUsuarioColetaPreco.Text =
                        (afp.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.
                                Properties?["usuario"]?.Value
                                        as string;

                    afp.txtSenhaColetaPreco.Password =
                        (afp.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.
                                Properties?["senha"]?.Value
                                        as string;

                    afp.txtVersaoColetaDePreco.Text =
                        (afp.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.Properties?["versao"]?.Value
                                as string;

                    // The periodic schedule is under coletaPrecos.agenda: ativar drives this
                    // checkbox, and hora fills the text box below.
                    afp.chkAtivarAgendamentoPeriodicoColetaPreco.IsChecked =
                        ((afp.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.Properties?["agenda"]?.Value as PSObject)?.Properties?["ativar"]?.Value
                                as bool? ?? false;

                    afp.txtHoraAgendamentoColetaPreco.Text =
                        ((afp.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.Properties?["agenda"]?.Value as PSObject)?.Properties?["hora"]?.Value
                                as string;
                    //---------------------------------   FIM Coleta de Preco   ----------------------------------------------------

                    //---------------------------------   Cassini   ----------------------------------------------------

                    afp.chkConfigurarCassini.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["cassini"]?.Value
                            as PSObject)?.Properties?["configurar"]?.Value
                                as bool? ?? false;

                    //---------------------------------   Fim Cassini   ----------------------------------------------------

                    //---------------------------------   TECNOSPEED   ----------------------------------------------------
                    var apiKeyString = (afp.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["tecnospeed"]?.Value.Pipe(tecnospeed => tecnospeed as PSObject)?.Properties?["apikey"]?.Value as string ?? "";

                    // The key itself is never placed in the field. A non-empty key only replaces
                    // the text with a fixed notice, and an empty or missing key leaves the field's
                    // current text unchanged.
                    if (!string.IsNullOrEmpty(apiKeyString))
                    {
                        afp.txtApiKeyWebHookLiquidacaoBoletoTecnoSpeed.Text = "Api key Ja Configurada";
                    }
                    //---------------------------------   FIM TECNOSPEED   ----------------------------------------------------

                    //---------------------------------   Certificados PIX   ----------------------------------------------------
                    bool statusCertificadosPixServidorLinux;
                    // Certificates selected in this session keep whatever the page already shows,
                    // so this reload does not overwrite the user's choice. Otherwise, pending
                    // temporary files produce the pending display. With nothing pending, the
                    // status is queried and shown.
                    if (!certificadosPixSelecionadosNestaSessao)
                    {
                        if (certificadosPixAguardandoImplantacao)
                        {
                            // Mantém estado local pendente até a instalacao gravar os certificados no servidor.
                            afp.atualizarExibicaoCertificadosPixPendentes();
                        }
                        else
                        {
                            // Runs after the worker-side synchronization, because that call
                            // completed before this Dispatcher block started.
                            statusCertificadosPixServidorLinux = afp.obterStatusCertificadosPixConfigurados();
                            afp.atualizarExibicaoCertificadosPix(statusCertificadosPixServidorLinux);
                        }
                    }
                    //---------------------------------   FIM Certificados PIX   ----------------------------------------------------

                    //---------------------------------   Monitor Frente Rapido   ----------------------------------------------------
                    var (
                        eVersaoEspecifica,
                        enderecoHost,
                        portaHost
                    ) = afp.ObterEnderecoApiFreteRapido();


                    // The tuple from ObterEnderecoApiFreteRapido is split into
                    // the https flag, the host and the port, and each goes straight into its
                    // control.
                    afp.chkApiMonitorFreteRapidoEhHTTPS.IsChecked = eVersaoEspecifica;
                    afp.txtHostFreteRapido.Text = enderecoHost;
                    afp.txtPortaFreteRapido.Text = portaHost;

                    // The monitor version is under imagem.versao, while enderecoHostKafka below is
                    // a direct key of the same monitorFreteRapido section.
                    afp.txtVersaoMonitorFreteRapido.Text =
                        (afp.ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value as PSObject)?.Properties?["imagem"]?.Value
                            .Pipe(imagem => imagem as PSObject)?.Properties["versao"]?.Value as string;


                    afp.txtHostMicrokafkaMonitorFreteRapido.Text =
                        (afp.ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value as PSObject)?.Properties?["enderecoHostKafka"]?.Value as string;

                    //---------------------------------   FIM  Monitor Frente Rapido   ----------------------------------------------------

                    //---------------------------------   LOAD BALANCER DO LINK VENDAS AWS  ---------------------------------------------

                    afp.chkConfigurarLBVendas.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;

                    // The company domain is what follows the first dot of the stored
                    // enderecoDnsOrcamentoWeb, the part the save joins to the subdomain. For
                    // example, vendas.exemplo.com shows exemplo.com.
                    Func<string> dominioOrcamentoWitoutSubDominio = afp.ObterDominioOrcamentoWeb;

                    // Returns the text before the first dot, so "vendas.exemplo.com" gives
                    // "vendas". With no dot, IndexOf returns -1 and Substring throws
                    // ArgumentOutOfRangeException. A null address throws NullReferenceException.
                    // Both exceptions become empty text, and an address that starts with a dot
                    // also yields empty text.
                    Func<string, string> getSubdominio = enderecoDns =>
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

                    // Runs the helper once, so the field holds the address as it was when the page
                    // loaded.
                    afp.txtLBVendasDominioEmpresa.Text = dominioOrcamentoWitoutSubDominio();

                    // The three DNS addresses are read separately, and getSubdominio reduces each
                    // one to its leading label below.
                    var enderecoDnsOrcamentoWeb = (afp.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["enderecoDnsOrcamentoWeb"]?.Value as string;

                    var enderecoDnsRest = (afp.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["enderecoDnsRest"]?.Value as string;

                    var enderecoDnsSegurancaWeb = (afp.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["enderecoDnsSegurancaWeb"]?.Value as string;

                    afp.txtLBVendasSubdominioVendas.Text = getSubdominio(enderecoDnsOrcamentoWeb);
                    afp.txtLBVendasSubdominioRest.Text = getSubdominio(enderecoDnsRest);
                    afp.txtLBVendasSubdominioSegurancaWeb.Text = getSubdominio(enderecoDnsSegurancaWeb);

                    // The AWS key and secret are copied as stored, with the secret going into a
                    // password box.
                    afp.txtLBVendasAWSKey.Text = (afp.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["awsKey"]?.Value as string;
                    afp.txtLBVendasAWSSecret.Password = (afp.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["awsSecret"]?.Value as string;

                    // Bucket and region come from the nested s3Imagens section.
                    afp.txtLBVendasS3NomeBucket.Text = (afp.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["s3Imagens"]?.Value.Pipe(s3 => s3 as PSObject)?.Properties?["bucket"]?.Value as string;
                    afp.txtLBVendasS3Regiao.Text = (afp.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["s3Imagens"]?.Value.Pipe(s3 => s3 as PSObject)?.Properties?["regiao"]?.Value as string;
                    //---------------------------------  FIM - LOAD BALANCER DO LINK VENDAS AWS  ---------------------------------------

                    //---------------------------------   LORLAVO   ----------------------------------------------------
                    afp.chkConfigurarWhatsappBot.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;
                    // Bot version, microkafka host and enterprise API access all come from
                    // whatsappBot. The API port is read as string, so a numeric stored value
                    // leaves that field null.
                    afp.txtVersaoWhatsappBot.Text = (afp.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["versao"]?.Value as string;
                    afp.txtHostMicrokafkaWhatsappBot.Text = (afp.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["microkafka"]?.Value.Pipe(microkafka => microkafka as PSObject)?.Properties?["host"]?.Value as string;
                    afp.txtPortaApiEnterpriseWhatsappBot.Text = (afp.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["apiEnterprise"]?.Value.Pipe(apiEnterprise => apiEnterprise as PSObject)?.Properties?["porta"]?.Value as string;
                    afp.txtHostApiEnterpriseWhatsappBot.Text = (afp.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["apiEnterprise"]?.Value.Pipe(apiEnterprise => apiEnterprise as PSObject)?.Properties?["host"]?.Value as string;
                    afp.txtUsuarioApiEnterpriseWhatsappBot.Text = (afp.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["apiEnterprise"]?.Value.Pipe(apiEnterprise => apiEnterprise as PSObject)?.Properties?["usuario"]?.Value as string;
                    afp.txtSenhaApiEnterpriseWhatsappBot.Password = (afp.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["apiEnterprise"]?.Value.Pipe(apiEnterprise => apiEnterprise as PSObject)?.Properties?["senha"]?.Value as string;
                    afp.txtDiretorioLogsWhatsappBot.Text = (afp.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["diretorioLogs"]?.Value as string;
                    // The stored text is handed to SelectedValue as is, so it must equal an item's
                    // value in the combo for a selection to appear.
                    afp.cmbNavegadorWhatsappBot.SelectedValue = (afp.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["navegador"]?.Value as string;
                    afp.cmbInterfaceWhatsappBot.SelectedValue = (afp.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["interface"]?.Value as string;
                    //---------------------------------   FIM LORLAVO   ----------------------------------------------------

                    //---------------------------------   TELACOMPLEMENTAR   ----------------------------------------------------
                    afp.txtEnderecoIpServidorApiEnterprise.Text = (afp.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject)?.Properties?["rest"].Value.Pipe(rest => rest as PSObject)?.Properties?["hostEnterprise"].Value as string;
                    // The enterprise host and port are taken from servicos.rest, under the keys
                    // hostEnterprise and portaEnterprise.
                    afp.txtPortaServidorApiEnterprise.Text = (afp.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject)?.Properties?["rest"].Value.Pipe(rest => rest as PSObject)?.Properties?["portaEnterprise"].Value as string;

                    var ecommerceConfig = (afp.ConfiguracoesInstalacao.Properties["ecommerce"]?.Value as PSObject);

                    // Reads ecommerce.processamentoPedidoVenda.assincrono.habilitado. A missing
                    // level at any depth, or a non-boolean value, gives false.
                    afp.chkProcessamentoPedidoVendaAssincronoHabilitado.IsChecked = (ecommerceConfig?.Properties?["processamentoPedidoVenda"]?.Value as PSObject)
                        ?.Properties?["assincrono"]?.Value
                            .Pipe(assincrono => assincrono as PSObject)?.Properties?["habilitado"]
                                    ?.Pipe(habilitado => habilitado.Value as bool?) ?? false;

                    // Unlike other sections, address, port and user go through ToString. A numeric
                    // port such as 27017 therefore shows as "27017", and missing values become
                    // empty text.
                    var mongodbSitesIIS = (afp.ConfiguracoesInstalacao.Properties["mongodbSitesIIS"]?.Value as PSObject);
                    afp.chkConfigurarMongoDbSitesIIS.IsChecked = mongodbSitesIIS?.Properties?["configurar"]?.Value as bool? ?? false;
                    afp.txtEnderecoMongoDbSitesIIS.Text = mongodbSitesIIS?.Properties?["endereco"]?.Value?.ToString() ?? "";
                    afp.txtPortaMongoDbSitesIIS.Text = mongodbSitesIIS?.Properties?["porta"]?.Value?.ToString() ?? "";
                    afp.txtUsuarioMongoDbSitesIIS.Text = mongodbSitesIIS?.Properties?["usuario"]?.Value?.ToString() ?? "";
                    afp.txtSenhaMongoDbSitesIIS.Password = mongodbSitesIIS?.Properties?["senha"]?.Value as string ?? "";

                    // Runs only after the ecommerce and MongoDB controls already hold the loaded
                    // values.
                    afp.atualizarVisibilidadeEcommerce();

                    // numeroDeDiasDeLogs must be a boxed Int32 to be used. A string or an Int64
                    // makes as int? yield null, so the field shows "7".
                    afp.txtNumeroDiasLogsCassini.Text = ((afp.ConfiguracoesInstalacao.Properties["cassini"]?.Value as PSObject)?.Properties?["numeroDeDiasDeLogs"]?.Value as int?
                        ?? 7).ToString();

                    // The api-gateway flags are independent booleans, and each defaults to false
                    // when absent.
                    afp.chkConfigurarApiGateway.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;

                    afp.chkConfigurarApiGatewayParaColetaPreco.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["configurarParaColetaPrecos"]?.Value as bool? ?? false;

                    afp.chkConfigurarApiGatewayParaPesquisaProduto.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["configurarParaPesquisaProduto"]?.Value as bool? ?? false;

                    afp.chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["configurarParaLiquidacaoAutomaticaBoleto"]?.Value as bool? ?? false;

                    afp.chkConfigurarApiGatewayParaPixAPrazo.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["configurarParaPixAPrazo"]?.Value as bool? ?? false;

                    afp.chkConfigurarApiGatewayParaConfirmacaoEntrega.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["configurarParaConfirmacaoEntrega"]?.Value as bool? ?? false;


                    // mTLS settings sit under api-gateway.mtls: configurar, nomeServidor, and the
                    // certificados paths enderecoCrt and enderecoKey.
                    afp.chkConfigurarmTLSApiGateway.IsChecked =
                        ((afp.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["mtls"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;


                    afp.txtNomeServidormTLS.Text =
                        ((afp.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["mtls"]?.Value as PSObject)?.Properties?["nomeServidor"]?.Value as string;

                    afp.txtCrtmTLS.Text =
                        (((((afp.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["mtls"]?.Value as PSObject)
                            ?.Properties?["certificados"]?.Value as PSObject)?.Properties?["enderecoCrt"]?.Value) as string);

                    afp.txtKeymTLS.Text = ((((afp.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["mtls"]?.Value as PSObject)?.Properties?["certificados"]?.Value as PSObject)?.Properties?["enderecoKey"]?.Value) as string;


                    //---------------------------------   FIM - TELACOMPLEMENTAR   ----------------------------------------------------

                    //---------------------------------   PESQUISA DE PRODUTO   ----------------------------------------------------

                    afp.chkConfigurarPesquisaProduto.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;

                    // Product-search version, gateway host and gateway port come from
                    // pesquisaProduto. The gateway settings sit under a key named api-gateway
                    // inside that section.
                    afp.txtVersaoPesquisaDeProduto.Text =
                        ((afp.ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)?.Properties?["versao"]?.Value) as string;

                    afp.txtHostApiGatewayPesquisaProduto.Text =
                        ((afp.ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)?.Properties?["api-gateway"]?.Value as PSObject)?.Properties?["host"]?.Value as string;

                    afp.txtPortaApiGatewayPesquisaProduto.Text =
                      ((afp.ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)?.Properties?["api-gateway"]?.Value as PSObject)?.Properties?["porta"]?.Value as string;

                    //---------------------------------   FIM PESQUISA DE PRODUTO   ----------------------------------------------------

                    //---------------------------------   CENTRAL DE RELATORIOS   ----------------------------------------------------

                    afp.chkConfigurarCentralDeRelatorios.IsChecked =
                                            (afp.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;

                    // The reports section keeps separate host and port pairs for enterprise and
                    // rest, and both ports are read as strings.
                    afp.txtVersaoCentralDeRelatorios.Text =
                        (afp.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)?.Properties?["versao"]?.Value as string;

                    afp.txtHostEnterpriseCentralDeRelatorios.Text =
                        ((afp.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)?.Properties?["enterprise"]?.Value as PSObject)?.Properties?["host"]?.Value as string;

                    afp.txtPortaEnterpriseCentralDeRelatorios.Text =
                        ((afp.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)?.Properties?["enterprise"]?.Value as PSObject)?.Properties?["porta"]?.Value as string;


                    afp.txtHostRestLegadoCentralDeRelatorios.Text =
                        ((afp.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)?.Properties?["rest"]?.Value as PSObject)?.Properties?["host"]?.Value as string;

                    afp.txtPortaRestLegadoCentralDeRelatorios.Text =
                        ((afp.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)?.Properties?["rest"]?.Value as PSObject)?.Properties?["porta"]?.Value as string;


                    //---------------------------------   FIM CENTRAL DE RELATORIOS   ----------------------------------------------------

                    //---------------------------------   NOVOS APLICATIVOS   ----------------------------------------------------

                    //---------------------------------   API DO LORLAVO   -------------------------------------------------------
                    afp.chkConfigurarLorlaVoApi.IsChecked =
                        (afp.ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value as PSObject)?.Properties?["configurarApi"]?.Value as bool? ?? false;

                    // Version of the lorlaVo API. The type read further below comes from the same
                    // lorlaVo section.
                    afp.txtVersaoLorlaVo.Text =
                        ((afp.ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value as PSObject)?.Properties?["versao"]?.Value) as string;
                    //---------------------------------   FIM API DO LORLAVO   -------------------------------------------------------

                    //---------------------------------   CONFIGURACOES WEB   -------------------------------------------------------
                    var configuracoesWeb = (afp.ConfiguracoesInstalacao.Properties["configuracoesWeb"]?.Value as PSObject);
                    // Defaults to checked when the section or the key is missing.
                    afp.chkConfigurarConfiguracoesWeb.IsChecked = configuracoesWeb?.Properties?["configurar"]?.Value as bool? ?? true;
                    var versaoConfiguracoesWeb = configuracoesWeb?.Properties?["versao"]?.Value as string;
                    // A missing, blank or "latest" version (in any case and ignoring surrounding
                    // spaces) shows "master". Other values are shown untrimmed, so " Latest "
                    // gives "master" while "v2 " stays "v2 ".
                    afp.txtVersaoConfiguracoesWeb.Text = !string.IsNullOrWhiteSpace(versaoConfiguracoesWeb) &&
                        !string.Equals(versaoConfiguracoesWeb.Trim(), "latest", StringComparison.OrdinalIgnoreCase)
                        ? versaoConfiguracoesWeb
                        : "master";
                    //---------------------------------   FIM CONFIGURACOES WEB   -------------------------------------------------------
                    var tipoLorlaVo = ((PSObject)(afp.ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value))?.Pipe(mu => mu?.Properties["tipo"])?.Pipe(tipo => tipo?.Value)?.Pipe(tipo => tipo?.ToString()?.ToLower());
                    // The type is lowercased before assignment, so a stored "ABC" selects an item
                    // whose value is "abc". The checkbox below then mirrors whether the combo
                    // reports a selected value.
                    afp.cmbLorlaVo.SelectedValue = tipoLorlaVo;
                    afp.chkConfigurarLorlaVo.IsChecked = afp.cmbLorlaVo.SelectedValue != null;

                    // mensageria lives under enterprise, and both automatic-sending checkboxes
                    // default to checked.
                    var mensageria = (afp.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["mensageria"]?.Value.Pipe(m => m as PSObject);
                    afp.chkAtivarDisparoAutomaticoMensageria.IsChecked = mensageria?.Properties?["ativarDisparoAutomatico"]?.Value as bool? ?? true;
                    afp.chkAtivarDisparoAutomaticoAniversariantes.IsChecked = mensageria?.Properties?["ativarDisparoAutomaticoAniversariantes"]?.Value as bool? ?? true;

                    var contasAReceberAVencer = (mensageria?.Properties?["contasAReceberAVencer"]?.Value.Pipe(m => m as PSObject));
                    // The second argument of each ObterTextoParaExibir call is the default: 7
                    // days, hour 9 and minute 0. The enable flag itself defaults to unchecked.
                    afp.chkAtivarContasAReceberAVencer.IsChecked = contasAReceberAVencer?.Properties?["ativar"]?.Value as bool? ?? false;
                    afp.txtDiasVencimentoContasAReceberAVencer.Text = CalcularDataInicioContasAReceberAVencer.ObterTextoParaExibir(
                        contasAReceberAVencer?.Properties?["diasVencimento"]?.Value,
                        7
                    );
                    afp.txtHoraContasAReceberAVencer.Text = CalcularDataInicioContasAReceberAVencer.ObterTextoParaExibir(
                        contasAReceberAVencer?.Properties?["hora"]?.Value,
                        9
                    );
                    afp.txtMinutoContasAReceberAVencer.Text = CalcularDataInicioContasAReceberAVencer.ObterTextoParaExibir(
                        contasAReceberAVencer?.Properties?["minuto"]?.Value,
                        0
                    );
                    // The start date is normalized first and then parsed strictly as yyyy-MM-dd
                    // with the invariant culture. Any text that does not parse selects today's
                    // date.
                    var dataInicioContasAReceberAVencer = CalcularDataInicioContasAReceberAVencer.NormalizarData(contasAReceberAVencer?.Properties?["dataInicio"]?.Value);
                    afp.dtpDataInicioContasAReceberAVencer.SelectedDate =
                        DateTime.TryParseExact(dataInicioContasAReceberAVencer, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dataInicio)
                            ? dataInicio
                            : DateTime.Today;
                    // Runs after the mensageria checkboxes above were set.
                    afp.atualizarVisibilidadeDisparoAutomaticoAniversariantes();

                    var encerramentoWhatsapp = (afp.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["encerramentoWhatsapp"]?.Value.Pipe(m => m as PSObject);
                    // encerramentoWhatsapp.ativarJob defaults to checked when missing.
                    afp.chkAtivarEncerramentoWhatsapp.IsChecked = encerramentoWhatsapp?.Properties?["ativarJob"]?.Value as bool? ?? true;

                    //---------------------------------   CONFIGURAR APIs DO API GATEWAY  ----------------------------------------------
                    // Looks up the api-gateway backend with the given nome, the entry the save
                    // writes to.
                    Func<string, PSObject> montaObjetoApis = afp.ObterBackendApiGateway;

                    // The ApiEnterprise and Rest backends are used as objects directly, so both are
                    // expected in api-gateway.backends. Their ports must be boxed Int32 values to
                    // show; anything else gives empty text.
                    PSObject apiEnterprise = montaObjetoApis("ApiEnterprise");
                    afp.txtHostApiEnterpriseApiGateway.Text = apiEnterprise.Properties["host"].Value as string;
                    afp.txtPortaApiEnterpriseApiGateway.Text = (apiEnterprise.Properties["porta"].Value as int?)?.ToString() ?? "";

                    PSObject apiRest = montaObjetoApis("Rest");
                    afp.txtHostRestApiGateway.Text = apiRest.Properties["host"].Value as string;
                    afp.txtPortaRestApiGateway.Text = (apiRest.Properties["porta"].Value as int?)?.ToString() ?? "";

                    // The gateway's own port follows the same rule: a non-Int32 value gives empty
                    // text. After this, the logs token loads (the literal TOKEN_ACESSO_LOGS shows
                    // as empty), then the new-app and server settings, and the wait is released
                    // last.
                    afp.txtPortaApiGateway.Text = ((afp.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["porta"]?.Value as int?)?.ToString() ?? "";
                    //---------------------------------   FIM CONFIGURAR APIs DO API GATEWAY  ------------------------------------------

                    //---------------------------------   ACESSO MODO OBSERVAÇÃO DE LOGS  ----------------------------------------------
                    afp.txtTokenAcessoLogsEnterprise.Password = ((afp.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["tokenAcessoLogs"]?.Value as string)
                        .Pipe(token => token == "TOKEN_ACESSO_LOGS" ? "" : token);
                    //---------------------------------   FIM ACESSO MODO OBSERVAÇÃO DE LOGS   ------------------------------------------

                    //---------------------------------   CONFIGURAÇÕES DOS NOVOS APLICATIVOS   ------------------------------------------
                    afp.carregarConfiguracoesDosNovosAplicativos();
                    //---------------------------------   FIM CONFIGURAÇÕES DOS NOVOS APLICATIVOS   --------------------------------------

                    //---------------------------------   CONFIGURAÇÕES SERVIDORES   ------------------------------------------
                    afp.carregarConfiguracaoServidores();
                    //---------------------------------   FIM CONFIGURAÇÕES SERVIDORES   ------------------------------------------

                    afp.OnLiberarEsperaBloqueante.Invoke();
                });
            }

        }

    }
}
