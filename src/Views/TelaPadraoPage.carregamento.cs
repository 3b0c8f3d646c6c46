/*
 * Loads the installation settings into the settings page from a background worker. carregar
 * checks the password against the configuration file and stops with a password prompt or an error
 * callback when that check fails. Otherwise it runs pending scripts, reads the configuration, and upgrades
 * its format when the version check asks for it. The resulting PSObject tree is stored in
 * pagina.ConfiguracoesInstalacao, and every section is copied into page controls inside one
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
            new CarregadorTela { pagina = this, certificadosPixSelecionadosNestaSessao = certificadosPixSelecionadosNestaSessao }.carregar(this, null);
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

        private sealed partial class CarregadorTela
        {
            internal TelaPadraoPage pagina;
            internal bool certificadosPixSelecionadosNestaSessao;

            private ResultadoObterConfiguracoes lerConfiguracoes()
            {
                return new ObterConfiguracoes().obterComDiagnostico(
                        pagina.ConfiguracoesAtualizador.enderecoScriptConfiguracoes(),
                        pagina.ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                        pagina.senha()
                    );
            }

            /// <summary>
            /// Matches the BackgroundWorker DoWork signature, so it runs off the UI thread. Neither
            /// e nor args is used: results reach the page only through pagina's callbacks and
            /// controls, never through args.Result.
            /// </summary>
            internal void carregar(object e, DoWorkEventArgs args)
            {
                // The check receives the script path, the configuration file path and the current
                // password together. Its result carries Sucesso, Tipo, Mensagem, Diagnostico and
                // DeveSolicitarSenha, and these drive the branch below.
                ResultadoValidacaoConfiguracao validacao = new ValidarSenha().validarComDiagnostico(
                        pagina.ConfiguracoesAtualizador.enderecoScriptConfiguracoes(),
                        pagina.ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                        pagina.senha()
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
                    pagina.OnLiberarEsperaBloqueante.Invoke();
                    // A password problem goes to OnSenhaInvalida with the whole result object, and
                    // any other failure goes to OnError with the message text only. The two
                    // callbacks never both fire, because each branch returns.
                    if (validacao.DeveSolicitarSenha)
                    {
                        pagina.OnSenhaInvalida.Invoke(validacao);
                        return;
                    }
                    pagina.OnError.Invoke(validacao.Mensagem);
                    return;
                }

                // Runs only after the password was accepted and before the first read of the
                // configuration, so the read below happens after these scripts finished.
                new SelsaTro.CasosDeUso.ExecutarACPs().executarAcpsAntigas();

                // First read of the configuration. Its Sucesso flag gates both the version upgrade
                // and the rest of the load.
                ResultadoObterConfiguracoes resultadoConfiguracoes = lerConfiguracoes();
                GerenciarVersoes gerenciarVersoes = new GerenciarVersoes();
                // The upgrade is attempted only on a successful read, because
                // necessitaAtualizarVersao inspects that read's result. A failed read skips
                // straight to the error path below.
                if (resultadoConfiguracoes.Sucesso && gerenciarVersoes.necessitaAtualizarVersao(resultadoConfiguracoes))
                {
                    // Rewrites the configuration file with the same password used for validation.
                    // The file is then read again, so the screen is filled from the upgraded
                    // content rather than from the first result.
                    gerenciarVersoes.atualizarArquivoConfiguracao(pagina.senha());
                    resultadoConfiguracoes = lerConfiguracoes();
                }
                // Covers both a failed first read and a failed re-read after the upgrade. The log
                // receives Diagnostico, while the user receives the message built by
                // montarMensagemFalhaLeitura.
                if (!resultadoConfiguracoes.Sucesso)
                {
                    SelsaTro.CasosDeUso.GravarLog.LogToFile(resultadoConfiguracoes.Diagnostico);
                    // Released before OnError for the same reason as on the validation path.
                    pagina.OnLiberarEsperaBloqueante.Invoke();
                    pagina.OnError.Invoke(ValidarSenha.montarMensagemFalhaLeitura(resultadoConfiguracoes));
                    return;
                }

                // Assigned before the certificate step and the Dispatcher block, because every
                // later step in this method reads the configuration through
                // pagina.ConfiguracoesInstalacao.
                pagina.ConfiguracoesInstalacao = resultadoConfiguracoes.Configuracoes;

                // Evita sobrescrever certificados recem-selecionados com o snapshot antigo do config antes da implantacao.
                bool certificadosPixAguardandoImplantacao =
                    certificadosPixSelecionadosNestaSessao || pagina.existemArquivosTemporariosCertificadosPix();

                // This synchronization runs on the worker thread, outside the Dispatcher call. It
                // is skipped whenever certificates were chosen in this session or temporary
                // certificate files exist. With neither present, the server is checked here first,
                // and the display step inside the UI block reads the status afterwards.
                if (!certificadosPixAguardandoImplantacao)
                {
                    pagina.verificarESincronizarStatusCertificadosPixNoServidorLinux();
                }
                

                // Invoke is synchronous, so the worker thread waits here until the UI thread has
                // filled every control, and carregar returns only after the page is populated. The
                // block ends by invoking OnLiberarEsperaBloqueante, which is the success path's
                // only release of the wait.
                pagina.Dispatcher.Invoke(() =>
                {
                    // The first sections read here (dadosRelease, enderecos, acessos and servicos)
                    // are dereferenced without null checks, so the loader expects them in every
                    // configuration. Later sections use ?. and fall back to defaults when missing.
                    pagina.txtNomeBranch.Text = pagina.ConfiguracoesInstalacao.Properties["dadosRelease"].Value.Pipe(configs => (configs as PSObject).Properties["referencia"].Value as string);
                    
                    pagina.txtEnderecoIpServidorAplicacao.Text = pagina.ConfiguracoesInstalacao.Properties["enderecos"].Value.Pipe(enderecos =>( enderecos as PSObject).Properties["ipHost"].Value as string);

                    // Each database field walks acessos, then banco, then the named key. The final
                    // as string yields null when the stored value is not a string.
                    pagina.txtHostBanco.Text = pagina.ConfiguracoesInstalacao.Properties["acessos"].Value.Pipe(acessos => (acessos as PSObject).Properties["banco"].Value).Pipe(banco => (banco as PSObject).Properties["host"].Value) as string;
                    pagina.txtNomeBanco.Text = pagina.ConfiguracoesInstalacao.Properties["acessos"].Value.Pipe(acessos => (acessos as PSObject).Properties["banco"].Value).Pipe(banco => (banco as PSObject).Properties["nomeBanco"].Value) as string;
                    pagina.txtUsuarioBanco.Text = pagina.ConfiguracoesInstalacao.Properties["acessos"].Value.Pipe(acessos => (acessos as PSObject).Properties["banco"].Value).Pipe(banco => (banco as PSObject).Properties["usuario"].Value) as string;
                    // Only this password and the administrator password below pass through
                    // CriptografiaSenha.Descriptografar. The ?. skips decryption when the stored
                    // value is missing or not a string. The other password boxes on this page
                    // receive their stored values directly.
                    pagina.txtSenhaBanco.Password =
                        pagina.ConfiguracoesInstalacao.Properties["acessos"].Value
                        .Pipe(acessos => (acessos as PSObject).Properties["banco"].Value)
                        .Pipe(banco => (banco as PSObject).Properties["senha"].Value)
                        .Pipe(senha => senha as string)
                        ?.Pipe(CriptografiaSenha.Descriptografar);

                    // urlImagensProdutos comes from enderecos, while the base directory below
                    // comes from servicos.imagensProdutos.diretorioAbsolutoInstalacao, so the two
                    // image fields read different sections.
                    pagina.txtUrlImagens.Text = pagina.ConfiguracoesInstalacao.Properties["enderecos"].Value.Pipe(enderecos => (enderecos as PSObject).Properties["urlImagensProdutos"].Value as string);
                    pagina.txtCaminhoBaseImagens.Text = pagina.ConfiguracoesInstalacao.Properties["servicos"].Value.Pipe(servicos => (servicos as PSObject).Properties["imagensProdutos"].Value).Pipe(imagensProdutos => (imagensProdutos as PSObject).Properties["diretorioAbsolutoInstalacao"].Value) as string;



                    // The administrator user and password follow the same acessos path as the
                    // database credentials, under the usuarioAdministrador key.
                    pagina.txtUsuarioSistema.Text = pagina.ConfiguracoesInstalacao.Properties["acessos"].Value.Pipe(acessos => (acessos as PSObject).Properties["usuarioAdministrador"].Value).Pipe(usuarioAdministrador => (usuarioAdministrador as PSObject).Properties["usuario"].Value) as string;
                    pagina.txtSenhaSistema.Password =
                        pagina.ConfiguracoesInstalacao.Properties["acessos"].Value
                        .Pipe(acessos => (acessos as PSObject).Properties["usuarioAdministrador"].Value)
                        .Pipe(usuarioAdministrador => (usuarioAdministrador as PSObject).Properties["senha"].Value)
                        .Pipe(senha => senha as string)
                        ?.Pipe(CriptografiaSenha.Descriptografar);


                    // Defaults to checked: a missing key and a non-boolean value both give true.
                    // Most checkboxes on this page default to false instead.
                    pagina.chkAtivarBackupGalraroWeb.IsChecked = (pagina.ConfiguracoesInstalacao.Properties["fazerBackupGalraroWeb"]?.Value as bool?) ?? true;

                    // This pattern is used from here on. Each ?. turns a missing section into
                    // null, and as bool? turns a value of another type into null, so the ??
                    // fallback applies. For example, a stored string "true" still leaves this box
                    // unchecked.
                    pagina.chkAtivarLogsPerformance.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["performance"]?.Value as PSObject)?.Properties?["ativarLogs"]?.Value as bool? ?? false;

                    pagina.chkConfigurarCentralDeCadastros.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool?
                        ?? false;
                    // Version fields use as string with no fallback, so a missing or non-string
                    // value assigns null to Text.
                    pagina.txtVersaoCentralDeCadastros.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)?.Properties?["versao"]?.Value as string;

                    pagina.txtHostEnterpriseCentralDeCadastros.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)?.Properties?["hostEnterprise"]?.Value as string;

                    // The https flag is read independently of hostEnterprise above, so either can
                    // be present without the other.
                    pagina.chkHostEnterpriseCentralDeCadastrosUsaHttps.IsChecked =
                      (pagina.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)?.Properties?["https"]?.Value as bool? ?? false;


                    pagina.txtVersaoCentralDeCadastros.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["centralDeCadastros"]?.Value as PSObject)?.Properties?["versao"]?.Value as string;

                    // Like the other enterprise flags, configurar falls back to false when the
                    // enterprise section is missing.
                    pagina.chkConfigurarEnterprise.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;

                    // The enterprise version sits one level deeper than most, under
                    // enterprise.imagem.versao.
                    pagina.txtVersaoEnterprise.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["imagem"]?.Value
                            .Pipe(imagem => imagem as PSObject)?.Properties["versao"]?.Value as string;

                    // The reprocessing schedule lives in
                    // enterprise.reprocessamentoCustoMedioOnline. Its ativar key drives this
                    // checkbox, and its hora and minuto keys fill the two text boxes below.
                    pagina.chkAtivarReprocessamentoCustoMedioOnline.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["reprocessamentoCustoMedioOnline"]?.Value
                            .Pipe(reprocessamentoCustoMedioOnline => reprocessamentoCustoMedioOnline as PSObject)?.Properties?["ativar"]?.Value as bool? ?? false;

                    // The stored value NAO_DEFINIDO and a missing value both become empty text.
                    // Any other value is shown as is: for example, "03" stays "03".
                    pagina.txtHoraReprocessamentoCustoMedioOnline.Text =
                        ((pagina.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["reprocessamentoCustoMedioOnline"]?.Value
                            .Pipe(reprocessamentoCustoMedioOnline => reprocessamentoCustoMedioOnline as PSObject)?.Properties?["hora"]?.Value as string)
                                ?.Pipe(s => s == "NAO_DEFINIDO" ? "" : s)
                                    ?? "";

                    // Same mapping as the hour above: NAO_DEFINIDO or a missing value gives empty
                    // text.
                    pagina.txtMinutoReprocessamentoCustoMedioOnline.Text =
                        ((pagina.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["reprocessamentoCustoMedioOnline"]?.Value
                            .Pipe(reprocessamentoCustoMedioOnline => reprocessamentoCustoMedioOnline as PSObject)?.Properties?["minuto"]?.Value as string)
                                ?.Pipe(s => s == "NAO_DEFINIDO" ? "" : s)
                                    ?? "";

                    // These servicos checkboxes index orcamentoWeb, rest, carrinhoDeCompra,
                    // financeiro, ordemDeCompra and liberarPendencia directly, so each key is
                    // expected under servicos. Only a non-boolean configurar value falls back to
                    // false.
                    pagina.chkConfigurarOrcWeb.IsChecked = (pagina.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["orcamentoWeb"].Value.Pipe(orcamentoWeb => orcamentoWeb as PSObject).Properties["configurar"].Value as bool? ?? false;

                    pagina.chkConfigurarRest.IsChecked = (pagina.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["rest"].Value.Pipe(rest => rest as PSObject).Properties["configurar"].Value as bool? ?? false;

                    pagina.chkConfigurarCarrinhoDeCompra.IsChecked = (pagina.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["carrinhoDeCompra"].Value.Pipe(carrinhoDeCompra => carrinhoDeCompra as PSObject).Properties["configurar"].Value as bool? ?? false;

                    pagina.chkConfigurarFinanceiro.IsChecked = (pagina.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["financeiro"].Value.Pipe(financeiro => financeiro as PSObject).Properties["configurar"].Value as bool? ?? false;

                    pagina.chkConfigurarOrdemDeCompra.IsChecked = (pagina.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["ordemDeCompra"].Value.Pipe(ordemDeCompra => ordemDeCompra as PSObject).Properties["configurar"].Value as bool? ?? false;

                    pagina.chkConfigurarLiberarPendencia.IsChecked = (pagina.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject).Properties["liberarPendencia"].Value.Pipe(liberarPendencia => liberarPendencia as PSObject).Properties["configurar"].Value as bool? ?? false;

                    // Download Web repository
                    pagina.chkBaixarReleaseWeb.IsChecked = (pagina.ConfiguracoesInstalacao.Properties["dadosRelease"].Value as PSObject).Properties["clonarRepositorio"].Value as bool? ?? false;
                    

                    //---------------------------------   EVENT HANDLER ENTERPRISE   ---------------------------------------------------- 
                    // Ativação do EventHandler
                    pagina.chkAtivarEventHandlerEnterprise.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                            ?.Properties?["eventHandler"]?.Value
                                .Pipe(eventHandler => eventHandler as PSObject)
                                    ?.Properties?["configurar"]?.Value
                                        as bool? ?? false;

                    // Host MicroKafka
                    pagina.txtHostMicrokafkaEnterpriseEventHandler.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                            ?.Properties?["eventHandler"]?.Value
                                .Pipe(eventHandler => eventHandler as PSObject)
                                    ?.Properties?["hostMicrokafka"]?.Value
                                        as string;
                    //---------------------------------   EVENT HANDLER ENTERPRISE   ----------------------------------------------------   



                    //---------------------------------  MONITOR WMS   ----------------------------------------------------   
                    // Configurar WMS
                    pagina.chkConfigurarMonitorWMS.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["configurar"]?.Value
                                as bool? ?? false;

                    // Referencia/Versao
                    pagina.txtVersaoMonitorWMS.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["referencia"]?.Value
                                as string;

                    // Host (Banco)
                    pagina.txtHostBancoWMS.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["banco"]?.Value
                                .Pipe(bancoWms => bancoWms as PSObject)
                                    ?.Properties?["host"]?.Value
                                        as string;

                    // Nome Banco
                    pagina.txtNomeBancoWMS.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["banco"]?.Value
                                .Pipe(bancoWms => bancoWms as PSObject)
                                    ?.Properties?["nome"]?.Value
                                        as string;

                    // Usuario Banco
                    pagina.txtUsuarioBancoWMS.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["banco"]?.Value
                                .Pipe(bancoWms => bancoWms as PSObject)
                                    ?.Properties?["usuario"]?.Value
                                        as string;

                    // Senha Banco
                    pagina.txtSenhaBancoWMS.Password =
                        (pagina.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["banco"]?.Value
                                .Pipe(bancoWms => bancoWms as PSObject)
                                    ?.Properties?["senha"]?.Value
                                        as string;

                    // The REST host and port are read once, at this point, from the
                    // apiRest.endereco URL the save writes.
                    pagina.txtEnderecoHostRestMonitorWMS.Text = pagina.ObterHostApiRestMonitorWms();
                    pagina.txtPortaRestMonitorWMS.Text = pagina.ObterPortaApiRestMonitorWms();


                    // The WMS REST user and password are copied as stored. Like the WMS database
                    // password above, they do not go through the decryption used for the main
                    // database password.
                    pagina.txtUsuarioApiRestMonitorWMS.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["apiRest"]?.Value
                                .Pipe(apiRestWms => apiRestWms as PSObject)
                                    ?.Properties?["usuario"]?.Value
                                        as string;

                    // Senha Api Rest
                    pagina.txtSenhaApiRestMonitorWMS.Password =
                        (pagina.ConfiguracoesInstalacao.Properties["monitorWMS"]?.Value as PSObject)
                            ?.Properties?["apiRest"]?.Value
                                .Pipe(apiRestWms => apiRestWms as PSObject)
                                    ?.Properties?["senha"]?.Value
                                        as string;

                    // The enterprise API host used by the WMS monitor, taken once from the
                    // apiEnterprise.endereco URL; later edits to the configuration object do not
                    // refresh this field.
                    pagina.txtEnderecoHostApiEnterpriseMonitorWMS.Text = pagina.ObterHostApiEnterpriseMonitorWms();



                    //---------------------------------   FIM MONITOR WMS   ---------------------------------------------------- 

                    //---------------------------------   MICROKAFKA ENTERPRISE   ---------------------------------------------------- 
                    // Ativação do MicroKafka
                    pagina.chkConfigurarMicroKafka.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)
                            ?.Properties?["configurar"]?.Value
                                as bool? ?? false;

                    // Unlike most text fields here, both microkafka versions fall back to empty
                    // text instead of null when missing.
                    pagina.txtVersaoMicrokafka.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)
                            ?.Properties?["versaoMicrokafka"]?.Value
                                as string ?? "";

                    pagina.txtVersaoConfigurarMicrokafka.Text =
                       (pagina.ConfiguracoesInstalacao.Properties["microkafka"]?.Value as PSObject)
                           ?.Properties?["versaoConfigurarMicrokafka"]?.Value
                               as string ?? "";

                    //---------------------------------   FIM MICROKAFKA ENTERPRISE   ---------------------------------------------------- 

                    //---------------------------------   MONITOR FRETE RAPIDO   ---------------------------------------------------- 
                    // Monitor Frete Rapido

                    pagina.chkConfigurarMonitorFreteRapido.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value)
                            ?.Pipe(ms => ms as PSObject)?.Properties?["configurar"]?.Value
                                as bool? ?? false;


                    // The https site flag comes from the certificado section, not from any of the
                    // service sections.
                    pagina.chkConfigurarSitesComHttps.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["certificado"]?.Value
                            as PSObject)?.Properties?["configurar"]?.Value
                                as bool? ?? false;

                    // Runs on the UI thread in the middle of the load, after
                    // ConfiguracoesInstalacao was assigned, like every other assignment in this
                    // block.
                    pagina.carregarDadosServidorLinux();


                    // Intercompany flag, version and host all come from the intercompany section.
                    // A missing section leaves the box unchecked and the texts null.
                    pagina.chkConfigurarIntercompany.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["intercompany"]?.Value
                            as PSObject)?.Properties?["configurar"]?.Value
                                as bool? ?? false; ;

                    pagina.txtVersaoIntercompany.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["intercompany"]?.Value
                            as PSObject)?.Properties?["versao"]?.Value
                                as string; ;

                    pagina.txtHostEnterpriseInterCompany.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["intercompany"]?.Value
                            as PSObject)?.Properties?["hostEnterprise"]?.Value
                                as string; ;

                    pagina.txtVersaoIntercompany.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["intercompany"]?.Value
                            as PSObject)?.Properties?["versao"]?.Value
                                as string; ;

                    //---------------------------------   Coleta de Preco   ---------------------------------------------------- 
                    pagina.chkConfigurarColetaDePreco.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.Properties?["configurar"]?.Value
                                as bool? ?? false;

                    // Host and port of the gateway used for price collection live under
                    // coletaPrecos.gateway. The port is read with as string, so a numeric stored
                    // port leaves this field null.
                    pagina.txtHostApiGatewayColetaDePreco.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.
                                Properties?["gateway"]?.Value.Pipe(gateway => gateway as PSObject)
                                    ?.Properties?["host"]?.Value
                                        as string;

                    pagina.txtPortaApiGatewayColetaDePreco.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.
                                Properties?["gateway"]?.Value.Pipe(gateway => gateway as PSObject)
                                    ?.Properties?["porta"]?.Value
                                        as string;



                    // User and password are direct keys of coletaPrecos, and the password is
                    // assigned without decryption.
                    pagina.txtUsuarioColetaPreco.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.
                                Properties?["usuario"]?.Value
                                        as string;

                    pagina.txtSenhaColetaPreco.Password =
                        (pagina.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.
                                Properties?["senha"]?.Value
                                        as string;

                    pagina.txtVersaoColetaDePreco.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.Properties?["versao"]?.Value
                                as string;

                    // The periodic schedule is under coletaPrecos.agenda: ativar drives this
                    // checkbox, and hora fills the text box below.
                    pagina.chkAtivarAgendamentoPeriodicoColetaPreco.IsChecked =
                        ((pagina.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.Properties?["agenda"]?.Value as PSObject)?.Properties?["ativar"]?.Value
                                as bool? ?? false;

                    pagina.txtHoraAgendamentoColetaPreco.Text =
                        ((pagina.ConfiguracoesInstalacao.Properties["coletaPrecos"]?.Value
                            as PSObject)?.Properties?["agenda"]?.Value as PSObject)?.Properties?["hora"]?.Value
                                as string;
                    //---------------------------------   FIM Coleta de Preco   ----------------------------------------------------

                    //---------------------------------   Cassini   ----------------------------------------------------

                    pagina.chkConfigurarCassini.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["cassini"]?.Value
                            as PSObject)?.Properties?["configurar"]?.Value
                                as bool? ?? false;

                    //---------------------------------   Fim Cassini   ----------------------------------------------------

                    //---------------------------------   TECNOSPEED   ----------------------------------------------------
                    var apiKeyString = (pagina.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["tecnospeed"]?.Value.Pipe(tecnospeed => tecnospeed as PSObject)?.Properties?["apikey"]?.Value as string ?? "";

                    // The key itself is never placed in the field. A non-empty key only replaces
                    // the text with a fixed notice, and an empty or missing key leaves the field's
                    // current text unchanged.
                    if (!string.IsNullOrEmpty(apiKeyString))
                    {
                        pagina.txtApiKeyWebHookLiquidacaoBoletoTecnoSpeed.Text = "Api key Ja Configurada";
                    }
                    //---------------------------------   FIM TECNOSPEED   ----------------------------------------------------

                    //---------------------------------   Certificados PIX   ----------------------------------------------------
                    // Certificates selected in this session keep whatever the page already shows,
                    // so this reload does not overwrite the user's choice. Otherwise, pending
                    // temporary files produce the pending display. With nothing pending, the
                    // status is queried and shown.
                    if (!certificadosPixSelecionadosNestaSessao)
                    {
                        if (certificadosPixAguardandoImplantacao)
                        {
                            // Mantém estado local pendente até a instalacao gravar os certificados no servidor.
                            pagina.atualizarExibicaoCertificadosPixPendentes();
                        }
                        else
                        {
                            // Runs after the worker-side synchronization, because that call
                            // completed before this Dispatcher block started.
                            pagina.atualizarExibicaoCertificadosPix(pagina.obterStatusCertificadosPixConfigurados());
                        }
                    }
                    //---------------------------------   FIM Certificados PIX   ----------------------------------------------------

                    //---------------------------------   Monitor Frente Rapido   ----------------------------------------------------
                    var (
                        usaHttps,
                        enderecoHost,
                        portaHost
                    ) = pagina.ObterEnderecoApiFreteRapido();


                    // The tuple from ObterEnderecoApiFreteRapido is split into
                    // the https flag, the host and the port, and each goes straight into its
                    // control.
                    pagina.chkApiMonitorFreteRapidoEhHTTPS.IsChecked = usaHttps;
                    pagina.txtHostFreteRapido.Text = enderecoHost;
                    pagina.txtPortaFreteRapido.Text = portaHost;

                    // The monitor version is under imagem.versao, while enderecoHostKafka below is
                    // a direct key of the same monitorFreteRapido section.
                    pagina.txtVersaoMonitorFreteRapido.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value as PSObject)?.Properties?["imagem"]?.Value
                            .Pipe(imagem => imagem as PSObject)?.Properties["versao"]?.Value as string;


                    pagina.txtHostMicrokafkaMonitorFreteRapido.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["monitorFreteRapido"]?.Value as PSObject)?.Properties?["enderecoHostKafka"]?.Value as string;

                    //---------------------------------   FIM  Monitor Frente Rapido   ----------------------------------------------------

                    //---------------------------------   LOAD BALANCER DO LINK VENDAS AWS  ---------------------------------------------

                    pagina.chkConfigurarLBVendas.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;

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

                    // The company domain is what follows the first dot of the stored
                    // enderecoDnsOrcamentoWeb, the part the save joins to the subdomain. For
                    // example, vendas.exemplo.com shows exemplo.com.
                    pagina.txtLBVendasDominioEmpresa.Text = pagina.ObterDominioOrcamentoWeb();

                    // The three DNS addresses are read separately, and getSubdominio reduces each
                    // one to its leading label below.
                    var enderecoDnsOrcamentoWeb = (pagina.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["enderecoDnsOrcamentoWeb"]?.Value as string;

                    var enderecoDnsRest = (pagina.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["enderecoDnsRest"]?.Value as string;

                    var enderecoDnsSegurancaWeb = (pagina.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["enderecoDnsSegurancaWeb"]?.Value as string;

                    pagina.txtLBVendasSubdominioVendas.Text = getSubdominio(enderecoDnsOrcamentoWeb);
                    pagina.txtLBVendasSubdominioRest.Text = getSubdominio(enderecoDnsRest);
                    pagina.txtLBVendasSubdominioSegurancaWeb.Text = getSubdominio(enderecoDnsSegurancaWeb);

                    // The AWS key and secret are copied as stored, with the secret going into a
                    // password box.
                    pagina.txtLBVendasAWSKey.Text = (pagina.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["awsKey"]?.Value as string;
                    pagina.txtLBVendasAWSSecret.Password = (pagina.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["awsSecret"]?.Value as string;

                    // Bucket and region come from the nested s3Imagens section.
                    pagina.txtLBVendasS3NomeBucket.Text = (pagina.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["s3Imagens"]?.Value.Pipe(s3 => s3 as PSObject)?.Properties?["bucket"]?.Value as string;
                    pagina.txtLBVendasS3Regiao.Text = (pagina.ConfiguracoesInstalacao.Properties["orcamentoWebLoadBalancerAWS"]?.Value as PSObject)?.Properties?["s3Imagens"]?.Value.Pipe(s3 => s3 as PSObject)?.Properties?["regiao"]?.Value as string;
                    //---------------------------------  FIM - LOAD BALANCER DO LINK VENDAS AWS  ---------------------------------------

                    //---------------------------------   LORLAVO   ----------------------------------------------------
                    pagina.chkConfigurarWhatsappBot.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;
                    // Bot version, microkafka host and enterprise API access all come from
                    // whatsappBot. The API port is read as string, so a numeric stored value
                    // leaves that field null.
                    pagina.txtVersaoWhatsappBot.Text = (pagina.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["versao"]?.Value as string;
                    pagina.txtHostMicrokafkaWhatsappBot.Text = (pagina.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["microkafka"]?.Value.Pipe(microkafka => microkafka as PSObject)?.Properties?["host"]?.Value as string;
                    pagina.txtPortaApiEnterpriseWhatsappBot.Text = (pagina.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["apiEnterprise"]?.Value.Pipe(apiEnterprise => apiEnterprise as PSObject)?.Properties?["porta"]?.Value as string;
                    pagina.txtHostApiEnterpriseWhatsappBot.Text = (pagina.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["apiEnterprise"]?.Value.Pipe(apiEnterprise => apiEnterprise as PSObject)?.Properties?["host"]?.Value as string;
                    pagina.txtUsuarioApiEnterpriseWhatsappBot.Text = (pagina.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["apiEnterprise"]?.Value.Pipe(apiEnterprise => apiEnterprise as PSObject)?.Properties?["usuario"]?.Value as string;
                    pagina.txtSenhaApiEnterpriseWhatsappBot.Password = (pagina.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["apiEnterprise"]?.Value.Pipe(apiEnterprise => apiEnterprise as PSObject)?.Properties?["senha"]?.Value as string;
                    pagina.txtDiretorioLogsWhatsappBot.Text = (pagina.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["diretorioLogs"]?.Value as string;
                    // The stored text is handed to SelectedValue as is, so it must equal an item's
                    // value in the combo for a selection to appear.
                    pagina.cmbNavegadorWhatsappBot.SelectedValue = (pagina.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["navegador"]?.Value as string;
                    pagina.cmbInterfaceWhatsappBot.SelectedValue = (pagina.ConfiguracoesInstalacao.Properties["whatsappBot"]?.Value as PSObject)?.Properties?["interface"]?.Value as string;
                    //---------------------------------   FIM LORLAVO   ----------------------------------------------------

                    //---------------------------------   TELACOMPLEMENTAR   ----------------------------------------------------
                    pagina.txtEnderecoIpServidorApiEnterprise.Text = (pagina.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject)?.Properties?["rest"].Value.Pipe(rest => rest as PSObject)?.Properties?["hostEnterprise"].Value as string;
                    // The enterprise host and port are taken from servicos.rest, under the keys
                    // hostEnterprise and portaEnterprise.
                    pagina.txtPortaServidorApiEnterprise.Text = (pagina.ConfiguracoesInstalacao.Properties["servicos"].Value as PSObject)?.Properties?["rest"].Value.Pipe(rest => rest as PSObject)?.Properties?["portaEnterprise"].Value as string;

                    var ecommerceConfig = (pagina.ConfiguracoesInstalacao.Properties["ecommerce"]?.Value as PSObject);

                    // Reads ecommerce.processamentoPedidoVenda.assincrono.habilitado. A missing
                    // level at any depth, or a non-boolean value, gives false.
                    pagina.chkProcessamentoPedidoVendaAssincronoHabilitado.IsChecked = (ecommerceConfig?.Properties?["processamentoPedidoVenda"]?.Value as PSObject)
                        ?.Properties?["assincrono"]?.Value
                            .Pipe(assincrono => assincrono as PSObject)?.Properties?["habilitado"]
                                    ?.Pipe(habilitado => habilitado.Value as bool?) ?? false;

                    // Unlike other sections, address, port and user go through ToString. A numeric
                    // port such as 27017 therefore shows as "27017", and missing values become
                    // empty text.
                    var mongodbSitesIIS = (pagina.ConfiguracoesInstalacao.Properties["mongodbSitesIIS"]?.Value as PSObject);
                    pagina.chkConfigurarMongoDbSitesIIS.IsChecked = mongodbSitesIIS?.Properties?["configurar"]?.Value as bool? ?? false;
                    pagina.txtEnderecoMongoDbSitesIIS.Text = mongodbSitesIIS?.Properties?["endereco"]?.Value?.ToString() ?? "";
                    pagina.txtPortaMongoDbSitesIIS.Text = mongodbSitesIIS?.Properties?["porta"]?.Value?.ToString() ?? "";
                    pagina.txtUsuarioMongoDbSitesIIS.Text = mongodbSitesIIS?.Properties?["usuario"]?.Value?.ToString() ?? "";
                    pagina.txtSenhaMongoDbSitesIIS.Password = mongodbSitesIIS?.Properties?["senha"]?.Value as string ?? "";

                    // Runs only after the ecommerce and MongoDB controls already hold the loaded
                    // values.
                    pagina.atualizarVisibilidadeEcommerce();

                    // numeroDeDiasDeLogs must be a boxed Int32 to be used. A string or an Int64
                    // makes as int? yield null, so the field shows "7".
                    pagina.txtNumeroDiasLogsCassini.Text = ((pagina.ConfiguracoesInstalacao.Properties["cassini"]?.Value as PSObject)?.Properties?["numeroDeDiasDeLogs"]?.Value as int?
                        ?? 7).ToString();

                    // The api-gateway flags are independent booleans, and each defaults to false
                    // when absent.
                    pagina.chkConfigurarApiGateway.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;

                    pagina.chkConfigurarApiGatewayParaColetaPreco.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["configurarParaColetaPrecos"]?.Value as bool? ?? false;

                    pagina.chkConfigurarApiGatewayParaPesquisaProduto.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["configurarParaPesquisaProduto"]?.Value as bool? ?? false;

                    pagina.chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["configurarParaLiquidacaoAutomaticaBoleto"]?.Value as bool? ?? false;

                    pagina.chkConfigurarApiGatewayParaPixAPrazo.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["configurarParaPixAPrazo"]?.Value as bool? ?? false;

                    pagina.chkConfigurarApiGatewayParaConfirmacaoEntrega.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["configurarParaConfirmacaoEntrega"]?.Value as bool? ?? false;


                    // mTLS settings sit under api-gateway.mtls: configurar, nomeServidor, and the
                    // certificados paths enderecoCrt and enderecoKey.
                    pagina.chkConfigurarmTLSApiGateway.IsChecked =
                        ((pagina.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["mtls"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;


                    pagina.txtNomeServidormTLS.Text =
                        ((pagina.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["mtls"]?.Value as PSObject)?.Properties?["nomeServidor"]?.Value as string;

                    pagina.txtCrtmTLS.Text =
                        (((((pagina.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["mtls"]?.Value as PSObject)
                            ?.Properties?["certificados"]?.Value as PSObject)?.Properties?["enderecoCrt"]?.Value) as string);

                    pagina.txtKeymTLS.Text = ((((pagina.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["mtls"]?.Value as PSObject)?.Properties?["certificados"]?.Value as PSObject)?.Properties?["enderecoKey"]?.Value) as string;


                    //---------------------------------   FIM - TELACOMPLEMENTAR   ----------------------------------------------------

                    //---------------------------------   PESQUISA DE PRODUTO   ----------------------------------------------------

                    pagina.chkConfigurarPesquisaProduto.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;

                    // Product-search version, gateway host and gateway port come from
                    // pesquisaProduto. The gateway settings sit under a key named api-gateway
                    // inside that section.
                    pagina.txtVersaoPesquisaDeProduto.Text =
                        ((pagina.ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)?.Properties?["versao"]?.Value) as string;

                    pagina.txtHostApiGatewayPesquisaProduto.Text =
                        ((pagina.ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)?.Properties?["api-gateway"]?.Value as PSObject)?.Properties?["host"]?.Value as string;

                    pagina.txtPortaApiGatewayPesquisaProduto.Text =
                      ((pagina.ConfiguracoesInstalacao.Properties["pesquisaProduto"]?.Value as PSObject)?.Properties?["api-gateway"]?.Value as PSObject)?.Properties?["porta"]?.Value as string;

                    //---------------------------------   FIM PESQUISA DE PRODUTO   ----------------------------------------------------

                    //---------------------------------   CENTRAL DE RELATORIOS   ----------------------------------------------------

                    pagina.chkConfigurarCentralDeRelatorios.IsChecked =
                                            (pagina.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)?.Properties?["configurar"]?.Value as bool? ?? false;

                    // The reports section keeps separate host and port pairs for enterprise and
                    // rest, and both ports are read as strings.
                    pagina.txtVersaoCentralDeRelatorios.Text =
                        (pagina.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)?.Properties?["versao"]?.Value as string;

                    pagina.txtHostEnterpriseCentralDeRelatorios.Text =
                        ((pagina.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)?.Properties?["enterprise"]?.Value as PSObject)?.Properties?["host"]?.Value as string;

                    pagina.txtPortaEnterpriseCentralDeRelatorios.Text =
                        ((pagina.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)?.Properties?["enterprise"]?.Value as PSObject)?.Properties?["porta"]?.Value as string;


                    pagina.txtHostRestLegadoCentralDeRelatorios.Text =
                        ((pagina.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)?.Properties?["rest"]?.Value as PSObject)?.Properties?["host"]?.Value as string;

                    pagina.txtPortaRestLegadoCentralDeRelatorios.Text =
                        ((pagina.ConfiguracoesInstalacao.Properties["centralDeRelatorios"]?.Value as PSObject)?.Properties?["rest"]?.Value as PSObject)?.Properties?["porta"]?.Value as string;


                    //---------------------------------   FIM CENTRAL DE RELATORIOS   ----------------------------------------------------

                    //---------------------------------   NOVOS APLICATIVOS   ----------------------------------------------------

                    //---------------------------------   API DO LORLAVO   -------------------------------------------------------
                    pagina.chkConfigurarLorlaVoApi.IsChecked =
                        (pagina.ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value as PSObject)?.Properties?["configurarApi"]?.Value as bool? ?? false;

                    // Version of the lorlaVo API. The type read further below comes from the same
                    // lorlaVo section.
                    pagina.txtVersaoLorlaVo.Text =
                        ((pagina.ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value as PSObject)?.Properties?["versao"]?.Value) as string;
                    //---------------------------------   FIM API DO LORLAVO   -------------------------------------------------------

                    //---------------------------------   CONFIGURACOES WEB   -------------------------------------------------------
                    var configuracoesWeb = (pagina.ConfiguracoesInstalacao.Properties["configuracoesWeb"]?.Value as PSObject);
                    // Defaults to checked when the section or the key is missing.
                    pagina.chkConfigurarConfiguracoesWeb.IsChecked = configuracoesWeb?.Properties?["configurar"]?.Value as bool? ?? true;
                    var versaoConfiguracoesWeb = configuracoesWeb?.Properties?["versao"]?.Value as string;
                    // A missing, blank or "latest" version (in any case and ignoring surrounding
                    // spaces) shows "master". Other values are shown untrimmed, so " Latest "
                    // gives "master" while "v2 " stays "v2 ".
                    pagina.txtVersaoConfiguracoesWeb.Text = !string.IsNullOrWhiteSpace(versaoConfiguracoesWeb) &&
                        !string.Equals(versaoConfiguracoesWeb.Trim(), "latest", StringComparison.OrdinalIgnoreCase)
                        ? versaoConfiguracoesWeb
                        : "master";
                    //---------------------------------   FIM CONFIGURACOES WEB   -------------------------------------------------------
                    var tipoLorlaVo = ((PSObject)(pagina.ConfiguracoesInstalacao.Properties["lorlaVo"]?.Value))?.Pipe(mu => mu?.Properties["tipo"])?.Pipe(tipo => tipo?.Value)?.Pipe(tipo => tipo?.ToString()?.ToLower());
                    // The type is lowercased before assignment, so a stored "ABC" selects an item
                    // whose value is "abc". The checkbox below then mirrors whether the combo
                    // reports a selected value.
                    pagina.cmbLorlaVo.SelectedValue = tipoLorlaVo;
                    pagina.chkConfigurarLorlaVo.IsChecked = pagina.cmbLorlaVo.SelectedValue != null;

                    // mensageria lives under enterprise, and both automatic-sending checkboxes
                    // default to checked.
                    var mensageria = (pagina.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["mensageria"]?.Value.Pipe(m => m as PSObject);
                    pagina.chkAtivarDisparoAutomaticoMensageria.IsChecked = mensageria?.Properties?["ativarDisparoAutomatico"]?.Value as bool? ?? true;
                    pagina.chkAtivarDisparoAutomaticoAniversariantes.IsChecked = mensageria?.Properties?["ativarDisparoAutomaticoAniversariantes"]?.Value as bool? ?? true;

                    var contasAReceberAVencer = (mensageria?.Properties?["contasAReceberAVencer"]?.Value.Pipe(m => m as PSObject));
                    // The second argument of each ObterTextoParaExibir call is the default. The
                    // enable flag itself defaults to unchecked.
                    pagina.chkAtivarContasAReceberAVencer.IsChecked = contasAReceberAVencer?.Properties?["ativar"]?.Value as bool? ?? false;
                    pagina.txtDiasVencimentoContasAReceberAVencer.Text = CalcularDataInicioContasAReceberAVencer.ObterTextoParaExibir(
                        contasAReceberAVencer?.Properties?["diasVencimento"]?.Value,
                        CalcularDataInicioContasAReceberAVencer.DiasVencimentoPadrao
                    );
                    pagina.txtHoraContasAReceberAVencer.Text = CalcularDataInicioContasAReceberAVencer.ObterTextoParaExibir(
                        contasAReceberAVencer?.Properties?["hora"]?.Value,
                        CalcularDataInicioContasAReceberAVencer.HoraPadrao
                    );
                    pagina.txtMinutoContasAReceberAVencer.Text = CalcularDataInicioContasAReceberAVencer.ObterTextoParaExibir(
                        contasAReceberAVencer?.Properties?["minuto"]?.Value,
                        CalcularDataInicioContasAReceberAVencer.MinutoPadrao
                    );
                    // The start date is normalized first and then parsed strictly as yyyy-MM-dd
                    // with the invariant culture. Any text that does not parse selects today's
                    // date.
                    var dataInicioContasAReceberAVencer = CalcularDataInicioContasAReceberAVencer.NormalizarData(contasAReceberAVencer?.Properties?["dataInicio"]?.Value);
                    pagina.dtpDataInicioContasAReceberAVencer.SelectedDate =
                        DateTime.TryParseExact(dataInicioContasAReceberAVencer, CalcularDataInicioContasAReceberAVencer.FormatoData, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dataInicio)
                            ? dataInicio
                            : DateTime.Today;
                    // Runs after the mensageria checkboxes above were set.
                    pagina.atualizarVisibilidadeDisparoAutomaticoAniversariantes();

                    var encerramentoWhatsapp = (pagina.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["encerramentoWhatsapp"]?.Value.Pipe(m => m as PSObject);
                    // encerramentoWhatsapp.ativarJob defaults to checked when missing.
                    pagina.chkAtivarEncerramentoWhatsapp.IsChecked = encerramentoWhatsapp?.Properties?["ativarJob"]?.Value as bool? ?? true;

                    //---------------------------------   CONFIGURAR APIs DO API GATEWAY  ----------------------------------------------
                    // ObterBackendApiGateway looks up the api-gateway backend with the given nome,
                    // the entry the save writes to. The ApiEnterprise and Rest backends are used as
                    // objects directly, so both are expected in api-gateway.backends. Their ports
                    // must be boxed Int32 values to show; anything else gives empty text.
                    PSObject apiEnterprise = pagina.ObterBackendApiGateway("ApiEnterprise");
                    pagina.txtHostApiEnterpriseApiGateway.Text = apiEnterprise.Properties["host"].Value as string;
                    pagina.txtPortaApiEnterpriseApiGateway.Text = (apiEnterprise.Properties["porta"].Value as int?)?.ToString() ?? "";

                    PSObject apiRest = pagina.ObterBackendApiGateway("Rest");
                    pagina.txtHostRestApiGateway.Text = apiRest.Properties["host"].Value as string;
                    pagina.txtPortaRestApiGateway.Text = (apiRest.Properties["porta"].Value as int?)?.ToString() ?? "";

                    // The gateway's own port follows the same rule: a non-Int32 value gives empty
                    // text. After this, the logs token loads (the literal TOKEN_ACESSO_LOGS shows
                    // as empty), then the new-app and server settings, and the wait is released
                    // last.
                    pagina.txtPortaApiGateway.Text = ((pagina.ConfiguracoesInstalacao.Properties["api-gateway"]?.Value as PSObject)?.Properties?["porta"]?.Value as int?)?.ToString() ?? "";
                    //---------------------------------   FIM CONFIGURAR APIs DO API GATEWAY  ------------------------------------------

                    //---------------------------------   ACESSO MODO OBSERVAÇÃO DE LOGS  ----------------------------------------------
                    pagina.txtTokenAcessoLogsEnterprise.Password = ((pagina.ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties?["tokenAcessoLogs"]?.Value as string)
                        .Pipe(token => token == "TOKEN_ACESSO_LOGS" ? "" : token);
                    //---------------------------------   FIM ACESSO MODO OBSERVAÇÃO DE LOGS   ------------------------------------------

                    //---------------------------------   CONFIGURAÇÕES DOS NOVOS APLICATIVOS   ------------------------------------------
                    pagina.carregarConfiguracoesDosNovosAplicativos();
                    //---------------------------------   FIM CONFIGURAÇÕES DOS NOVOS APLICATIVOS   --------------------------------------

                    //---------------------------------   CONFIGURAÇÕES SERVIDORES   ------------------------------------------
                    pagina.carregarConfiguracaoServidores();
                    //---------------------------------   FIM CONFIGURAÇÕES SERVIDORES   ------------------------------------------

                    pagina.OnLiberarEsperaBloqueante.Invoke();
                });
            }

        }

    }
}
