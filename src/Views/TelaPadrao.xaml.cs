/*
 * Loads the installation settings on a background worker and merges them into the shared
 * ConfiguracoesInstalacao PSObject tree. It keeps the PIX certificate status in that tree matched
 * to what a check on the Linux server reports, and writes the settings file back whenever that
 * status or the server's SSH host fingerprint changes. The version-listing buttons all delegate to
 * listarVersoes. Each hard-reset button confirms with the user, refuses to start while the shared
 * worker field is busy, runs a script on an AbortableBackgroundWorker, and streams its log to a
 * LogWindow and the log file. The cancel button aborts whatever that shared worker is running, and
 * obterMensagemErroExecucao turns failures into short dialog text.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Management.Automation;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SelsaTro.CasosDeUso;
using SelsaTro.Comum;

namespace SelsaTro.Views
{
    /// <summary>
    /// Interação lógica para TelaPadrao.xam
    /// </summary>
    public partial class TelaPadraoPage : Page
    {
        /// <summary>
        /// The worker field is shared by the settings load and both hard resets, so this aborts
        /// whichever of them is running. It then shows a warning and calls
        /// finalizarAcompanhamentoExecucao(false).
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional with "?? false" treats a worker that was never created as idle,
            // so a click before any run returns quietly.
            if (!(worker?.IsBusy ?? false))
                return;

            worker.Abort();
            Dialogo.Show("Cancelado", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
            finalizarAcompanhamentoExecucao(false);
        }

        /// <summary>
        /// Runs atualizarDados every time the page is loaded, so the settings are read again on
        /// each visit.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            atualizarDados();
        }

        /// <summary>
        /// Every script call in this page receives this value as its password argument. Inside
        /// btnAcessoGalraro_Click, a local variable with the same name holds the typed password
        /// instead.
        /// </summary>
        private string senha()
        {
            return SenhaCriptografia;
        }

        /// <summary>
        /// Fetches the configuration text through the update script on a worker thread and merges
        /// it into ConfiguracoesInstalacao. On completion it ends the blocking wait and then logs a
        /// cancel, reports an error, or calls atualizarTela.
        /// </summary>
        private void atualizarDados()
        {
            // The blocking wait starts before the worker is created. The completion handler ends
            // it on every outcome, including cancel and error.
            OnEsperaBloqueante.Invoke();

            // Evaluated on the UI thread before the worker starts. It is true only when both
            // encrypted contents, certificate and key, were picked in this session, and the worker
            // uses this snapshot rather than reading the fields later.
            var certificadosPixSelecionadosNestaSessao =
                !String.IsNullOrEmpty(itauCrtCriptografado) &&
                !String.IsNullOrEmpty(itauKeyCriptografado);

            // Replaces the shared worker field, so busy checks and cancel in other handlers refer
            // to this instance from here on.
            worker = new AbortableBackgroundWorker();
            worker.DoWork += delegate
            {
                CasosDeUso.AtualizarVersoes atualizador = new CasosDeUso.AtualizarVersoes();
                string enderecoScriptAtualizarVersoes = ConfiguracoesAtualizador.enderecoScriptAtualizarVersoes();
                string configuracaoApi = null;

                // Each call with a non-null value overwrites configuracaoApi, so only the value
                // from the last such call is parsed. For example, calls with "a", null and "b"
                // leave "b".
                Action<string> enquantoExecuta = (string linha) =>
                {
                    if (linha != null)
                        configuracaoApi = linha;
                };
                // Passed as a delegate, while the other addresses are evaluated here before the
                // call.
                Func<string> enderecoChavePublica = ConfiguracoesAtualizador.enderecoChavePublica;

                // configuracaoApi is inspected after abrirURL returns, so only values delivered
                // through enquantoExecuta before then are used.
                atualizador.abrirURL(
                    ConfiguracoesAtualizador.URL,
                    ConfiguracoesAtualizador.token,
                    enderecoScriptAtualizarVersoes,
                    ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                    enderecoChavePublica,
                    senha(),
                    false,
                    enquantoExecuta: enquantoExecuta
                );

                // When no value arrived, the settings tree is left as it was, and atualizarTela
                // still runs on completion.
                if (null != configuracaoApi)
                {
                    // The first load builds the tree from the parsed text. Later loads merge the
                    // parsed values into the existing tree, so the object other methods read stays
                    // the same instance.
                    if (null == ConfiguracoesInstalacao)
                        ConfiguracoesInstalacao = LerConfiguracoesPowershell.ConverterDePowerShell(configuracaoApi);
                    else
                        LerConfiguracoesPowershell.preencherConfiguracoesComApi(ConfiguracoesInstalacao, LerConfiguracoesPowershell.ConverterDePowerShell(configuracaoApi));

                    // Marks the certificates as configured and saves at once only when they were
                    // chosen this session and no "configurado" value exists yet. A stored false is
                    // kept because the test is for null. If enterprise or certificadosPix is
                    // missing, the chain also yields null; the status setter then returns early,
                    // but the save still runs.
                    if (certificadosPixSelecionadosNestaSessao &&
                        ((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)?.Properties["certificadosPix"]?.Value as PSObject)?.Properties["configurado"]?.Value == null)
                    {
                        definirStatusCertificadosPixConfigurados(true);
                        salvarStatusCertificadosPixNoArquivoConfiguracao();
                    }
                }
            };

            // The blocking wait is released first, so the page is unblocked whatever the outcome.
            worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs args)
            {
                OnFimEsperaBloqueante?.Invoke();

                // A cancelled run only writes to the log and leaves the screen as it was.
                if (args.Cancelled)
                {
                    GravarLog.LogToFile("Atualização cancelada pelo usuário.");
                    return;
                }

                if (args.Error != null)
                {
                    // The full stack trace goes to the log file, while the dialog shows only the
                    // top-level exception message.
                    var message = "Erro ao carregar as configurações\n";
                    message += ObterStackTraceCompleta.Obter(args.Error) + "\n";
                    GravarLog.LogToFile(message);
                    Dialogo.Show(
                        "Erro ao carregar configurações: \n" + args.Error.Message,
                        "Erro",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand
                    );

                    return;
                }

                // The screen is refreshed only after a run that was neither cancelled nor failed.
                atualizarTela();
            };

            // Returns immediately; everything above runs later on the worker thread.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Asks for a file, then a password, and passes both to decriptografar together with the
        /// ".encm" copy of the configuration file, the encrypt-utils script and the configuration
        /// file path. Cancelling either dialog ends silently. Only the boolean result decides which
        /// message is shown.
        /// </summary>
        private void btnAcessoGalraro_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            var result = dlg.ShowDialog();
            // ShowDialog returns bool?, so comparing with true treats both false and null as a
            // cancel.
            if (result == true)
            {
                string filePath = dlg.FileName;
                var dialogo = new CaixaDialogoSenha();
                result = dialogo.ShowDialog();
                if (result == true)
                {
                    // This local shadows the senha() method, so the decryption uses the typed
                    // password, not SenhaCriptografia.
                    string senha = dialogo.Senha;

                    var decriptografador = new CasosDeUso.ArquivoDeConfiguracao.DecriptografarUsandoChavePrivada();
                    if (decriptografador.decriptografar(ConfiguracoesAtualizador.enderecoArquivoConfiguracao() + ".encm", ConfiguracoesAtualizador.enderecoScriptEncryptUtils(),
                        ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), filePath, senha))
                    {
                        Dialogo.Show("Arquivo decriptografado", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    Dialogo.Show("Arquivo não pôde ser decriptografado. Verifique a senha.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Each listing button passes its own button, a script path, the text box that receives the
        /// choice, a display name and a flag. The WhatsappBot button is the only one that passes
        /// false.
        /// </summary>
        private void btnListarVersoesEnterprise_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(btnListarVersoesEnterprise, "enterprise\\listarImagensETagsExistentes.js", txtVersaoEnterprise, "API Enterprise", true);
        }

        private void btnListarVersoesIntercompany_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(btnListarVersoesIntercompany, "intercompany\\listarImagensETagsExistentes.js", txtVersaoIntercompany, "Intercompany", true);
        }

        private void btnListarVersoesWhatsappBot_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(btnListarVersoesWhatsappBot, "whatsappBot\\listarImagensETagsExistentes.js", txtVersaoWhatsappBot, "WhatsappBot", false);
        }

        private void btnListarVersoesCentralDeCadastros_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                btnListarVersoesCentralDeCadastros,
                "centralDeCadastros\\listarImagensETagsExistentes.js",
                txtVersaoCentralDeCadastros,
                "Central de Cadastros",
                true);
        }

        private void btnListarVersoesColetaDePreco_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(btnListarVersoesColetaDePreco, "coletaPreco\\listarImagensETagsExistentes.js", txtVersaoColetaDePreco, "Coleta de Preço", true);
        }

        private void btnListarVersoesReleaseWeb_Click(object sender, RoutedEventArgs e)
        {
            // The ReleaseWeb listing fills txtNomeBranch instead of a version box.
            listarVersoes(btnListarVersoesReleaseWeb, "ReleaseWeb\\listarImagensETagsExistentes.js", txtNomeBranch, "Sistemas do IIS (ReleaseWeb)", true);
        }

        private void btnListarVersoesMicroKafka_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(btnListarVersoesMicroKafka, "microkafka\\listarImagensETagsExistentes.js", txtVersaoMicrokafka, "MicroKafka", true);
        }

        private void btnListarVersoesConfigurarMicroKafka_Click(object sender, RoutedEventArgs e)
        {
            // Uses the "configuracao" subfolder of the same microkafka folder as the MicroKafka
            // listing, with its own text box.
            listarVersoes(btnListarVersoesConfigurarMicroKafka, "microkafka\\configuracao\\listarImagensETagsExistentes.js", txtVersaoConfigurarMicrokafka, "Configurações do MicroKafka", true);
        }

        private void btnListarVersoesPesquisaProduto_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                btnListarVersoesPesquisaProduto,
                "pesquisaProduto\\listarImagensETagsExistentes.js",
                txtVersaoPesquisaDeProduto,
                "Pesquisa de Produto",
                true
            );
        }

        private void btnListarVersoesCentralDeRelatorios_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                btnListarVersoesCentralDeRelatorios,
                "centralDeRelatorios\\listarImagensETagsExistentes.js",
                txtVersaoCentralDeRelatorios,
                "Central de Relatórios",
                true
            );
        }

        private void btnListarVersoesMuWhatsapp_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                btnListarVersoesMuWhatsapp,
                "muWhatsapp\\listarImagensETagsExistentes.js",
                txtVersaoMuWhatsapp,
                "MuWhatsapp",
                true
            );
        }

        /// <summary>
        /// True only when acessos.servidorLinux.configurar holds a boolean true. A missing level, a
        /// non-boolean value or false all give false. ConfiguracoesInstalacao itself must already
        /// be loaded.
        /// </summary>
        private bool dadosServidorLinuxConfigurados()
        {
            return (((ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                ?.Properties["servidorLinux"]?.Value as PSObject)
                ?.Properties["configurar"]?.Value as bool?) == true;
        }

        /// <summary>
        /// Returns null when enterprise or certificadosPix is absent or is not a PSObject. Callers
        /// treat null as having no PIX settings.
        /// </summary>
        private PSObject obterConfiguracoesCertificadosPix()
        {
            return ((ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                ?.Properties["certificadosPix"]?.Value as PSObject);
        }

        /// <summary>
        /// Only a stored boolean true counts. A missing property, null or any non-bool value reads
        /// as not configured.
        /// </summary>
        private bool obterStatusCertificadosPixConfigurados()
        {
            return ((obterConfiguracoesCertificadosPix()?.Properties["configurado"]?.Value as bool?) == true);
        }

        /// <summary>
        /// Creates the "configurado" note property when it is absent and overwrites it otherwise.
        /// Without a certificadosPix node it does nothing. The change stays in memory until
        /// salvarStatusCertificadosPixNoArquivoConfiguracao writes the tree.
        /// </summary>
        private void definirStatusCertificadosPixConfigurados(bool configurados)
        {
            var certificadosPix = obterConfiguracoesCertificadosPix();
            if (certificadosPix is null)
                return;

            if (certificadosPix.Properties["configurado"] is null)
                certificadosPix.Properties.Add(new PSNoteProperty("configurado", configurados));
            else
                certificadosPix.Properties["configurado"].Value = configurados;
        }

        /// <summary>
        /// Returns Indisponivel when Linux access is not enabled. Otherwise it builds connection
        /// data from acessos.servidorLinux and delegates to Verificar. The catch covers both
        /// building the data and the verification, so any exception becomes an Indisponivel result
        /// carrying a message instead of reaching the caller.
        /// </summary>
        private ResultadoVerificacaoCertificadosPix verificarCertificadosPixNoServidorLinux()
        {
            if (!dadosServidorLinuxConfigurados())
                return ResultadoVerificacaoCertificadosPix.Indisponivel();

            try
            {
                var servidorLinux = (ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                    ?.Properties["servidorLinux"]?.Value as PSObject;

                // A missing stored password stays null. Only a present value is run through Pipe
                // with CriptografiaSenha.Descriptografar.
                var senhaCriptografada = servidorLinux?.Properties["senha"]?.Value as string;
                var dados = new DadosConexaoServidorLinux
                {
                    TipoConexao = servidorLinux?.Properties["tipoConexao"]?.Value as string,
                    Host = servidorLinux?.Properties["host"]?.Value as string,
                    Usuario = servidorLinux?.Properties["usuario"]?.Value as string,
                    Senha = senhaCriptografada is null
                        ? null
                        : senhaCriptografada.Pipe(Util.CriptografiaSenha.Descriptografar),
                    FingerprintHostSsh = servidorLinux?.Properties["fingerprintHostSsh"]?.Value as string
                };

                return new VerificarCertificadosPixNoServidorLinux().Verificar(dados);
            }
            catch
            {
                return ResultadoVerificacaoCertificadosPix.Indisponivel("Não foi possível preparar a consulta dos certificados PIX Itaú.");
            }
        }

        /// <summary>
        /// Runs the check and syncs its result. If that first check could not verify, no
        /// fingerprint was known before, and the fingerprint it reported is now stored because the
        /// user confirmed it, the check and sync run once more. Example: known is null, the check
        /// fails reporting "F", the user accepts, and the stored value becomes "F", so the second
        /// check runs with "F" in its connection data. If the user declines, the first result is
        /// returned.
        /// </summary>
        private ResultadoVerificacaoCertificadosPix verificarESincronizarStatusCertificadosPixNoServidorLinux()
        {
            var servidorLinux = (ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                ?.Properties["servidorLinux"]?.Value as PSObject;
            // Read before the check because sincronizarStatusCertificadosPix may write a new
            // fingerprint into this same PSObject. Comparing the values before and after shows
            // whether one was recorded during this call.
            var fingerprintHostConhecida = servidorLinux?.Properties["fingerprintHostSsh"]?.Value as string;

            var resultado = verificarCertificadosPixNoServidorLinux();
            sincronizarStatusCertificadosPix(resultado);

            // Read again from the same node after the sync, so it reflects a fingerprint that was
            // just confirmed.
            var fingerprintHostConfiguradaDurantePrimeiroAcesso =
                servidorLinux?.Properties["fingerprintHostSsh"]?.Value as string;

            // Leading and trailing whitespace is ignored, but the comparison is ordinal, so case
            // differences make the values unequal and no retry happens.
            if (!resultado.FoiPossivelVerificar &&
                string.IsNullOrWhiteSpace(fingerprintHostConhecida) &&
                !string.IsNullOrWhiteSpace(resultado.FingerprintHostSsh) &&
                string.Equals(
                    resultado.FingerprintHostSsh.Trim(),
                    fingerprintHostConfiguradaDurantePrimeiroAcesso?.Trim(),
                    StringComparison.Ordinal))
            {
                resultado = verificarCertificadosPixNoServidorLinux();
                sincronizarStatusCertificadosPix(resultado);
            }

            return resultado;
        }

        /// <summary>
        /// Handles first-access fingerprint confirmation, updates the stored status when a
        /// successful check disagrees with it, saves once if either changed, and logs the warning
        /// of a failed check. A null result changes nothing.
        /// </summary>
        private void sincronizarStatusCertificadosPix(ResultadoVerificacaoCertificadosPix resultado)
        {
            if (resultado is null)
                return;

            var servidorLinux = (ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                ?.Properties["servidorLinux"]?.Value as PSObject;
            var fingerprintHostConhecida = servidorLinux?.Properties["fingerprintHostSsh"]?.Value as string;
            var alterou = false;

            if (!string.IsNullOrWhiteSpace(resultado.FingerprintHostSsh) &&
                string.IsNullOrWhiteSpace(fingerprintHostConhecida))
            {
                // No is passed as the default result, and only an explicit Yes counts as a
                // confirmation.
                Func<bool> confirmarFingerprintHost = () =>
                    Dialogo.Show(
                        "Primeiro acesso SSH a este servidor. Confirme a fingerprint da chave do host com o responsável pelo servidor antes de continuar:\n\n" +
                        resultado.FingerprintHostSsh +
                        "\n\nA chave está correta e pode ser registrada?",
                        "Confirmar chave SSH do servidor",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning,
                        MessageBoxResult.No) == MessageBoxResult.Yes;

                // This method also runs inside the hard-reset worker. CheckAccess decides between
                // calling the dialog directly and marshalling it through Dispatcher.Invoke, which
                // blocks the worker until the user answers.
                var fingerprintHostConfirmadaPeloUsuario = this.Dispatcher.CheckAccess()
                    ? confirmarFingerprintHost()
                    : this.Dispatcher.Invoke(confirmarFingerprintHost);

                // Declining returns before the status is touched or anything is saved, so even a
                // successful check result is ignored in this call.
                if (!fingerprintHostConfirmadaPeloUsuario)
                {
                    GravarLog.LogToFile(
                        "A fingerprint SSH recebida não foi confirmada. Nenhuma credencial foi enviada e o estado dos certificados PIX Itaú foi preservado.");
                    return;
                }

                // Adds or overwrites the fingerprint in memory only. It reaches the file through
                // the save triggered by alterou below.
                if (servidorLinux.Properties["fingerprintHostSsh"] is null)
                    servidorLinux.Properties.Add(new PSNoteProperty("fingerprintHostSsh", resultado.FingerprintHostSsh));
                else
                    servidorLinux.Properties["fingerprintHostSsh"].Value = resultado.FingerprintHostSsh;

                alterou = true;
            }

            // The status changes only when the server could be checked and the stored flag
            // differs. Example: the flag is missing, so it reads false, and the server reports
            // true; the flag is set to true and saved. An unverifiable result never changes it.
            if (resultado.FoiPossivelVerificar && obterStatusCertificadosPixConfigurados() != resultado.Configurados)
            {
                definirStatusCertificadosPixConfigurados(resultado.Configurados);
                alterou = true;
            }

            // Both kinds of change share this single save.
            if (alterou)
                salvarStatusCertificadosPixNoArquivoConfiguracao();

            // A failed check with a warning is only logged. The stored status is left as it was.
            if (!resultado.FoiPossivelVerificar && !string.IsNullOrWhiteSpace(resultado.Aviso))
                GravarLog.LogToFile(resultado.Aviso + " O estado anteriormente armazenado será mantido.");
        }

        /// <summary>
        /// Writes the entire ConfiguracoesInstalacao tree, not only the PIX status, using the
        /// configuration path, settings script, password, public key and the forced-encryption
        /// flag. It is called from worker threads as well as the UI thread.
        /// </summary>
        private void salvarStatusCertificadosPixNoArquivoConfiguracao()
        {
            var alterador = new CasosDeUso.ArquivoDeConfiguracao.AlterarConfiguracoes();
            var enderecoScriptConfiguracoes = ConfiguracoesAtualizador.enderecoScriptConfiguracoes();
            alterador.salvar(
                ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                enderecoScriptConfiguracoes,
                ConfiguracoesInstalacao,
                senha(),
                ConfiguracoesAtualizador.enderecoChavePublica(),
                ConfiguracoesAtualizador.forcarUsoDeArquivosCriptografados()
            );
        }

        /// <summary>
        /// Clears both session selections, so salvarArquivosCertificadoPixEnterprise writes nothing
        /// until files are picked again. When configured, the boxes show fixed texts, are disabled
        /// and the add buttons are hidden. Otherwise the boxes are emptied and enabled and the
        /// buttons shown.
        /// </summary>
        private void atualizarExibicaoCertificadosPix(bool configurados)
        {
            itauCrtCriptografado = null;
            itauKeyCriptografado = null;
            txtCrtItau.Text = configurados ? TEXTO_CERTIFICADO_ITAU_CONFIGURADO : "";
            txtKeyItau.Text = configurados ? TEXTO_CHAVE_ITAU_CONFIGURADA : "";
            txtCrtItau.IsEnabled = !configurados;
            txtKeyItau.IsEnabled = !configurados;

            btnAdicionarCrtItau.Visibility = configurados ? Visibility.Collapsed : Visibility.Visible;
            btnAdicionarKeyItau.Visibility = configurados ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Shows the pending texts with the boxes disabled and the add buttons hidden. Unlike
        /// atualizarExibicaoCertificadosPix, it keeps the encrypted selections.
        /// </summary>
        private void atualizarExibicaoCertificadosPixPendentes()
        {
            txtCrtItau.Text = TEXTO_CERTIFICADO_ITAU_PENDENTE;
            txtKeyItau.Text = TEXTO_CHAVE_ITAU_PENDENTE;
            txtCrtItau.IsEnabled = false;
            txtKeyItau.IsEnabled = false;

            btnAdicionarCrtItau.Visibility = Visibility.Collapsed;
            btnAdicionarKeyItau.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The access panel depends on the async order option alone, and the MongoDB setup panel
        /// also needs the Linux option. The address panel hides only when all three options are
        /// checked. Example: habilitado is true and Linux is false, so the setup panel collapses
        /// and the address panel stays visible, because configurarMongoDb is forced false.
        /// </summary>
        private void atualizarVisibilidadeEcommerce()
        {
            bool habilitado = chkProcessamentoPedidoVendaAssincronoHabilitado.IsChecked == true;
            bool configurarLinux = chkConfigurarServidorLinux.IsChecked == true;
            bool configurarMongoDb = configurarLinux && (chkConfigurarMongoDbSitesIIS.IsChecked == true);

            stackPanelDadosAcessoMongoDbSitesIIS.Visibility = habilitado ? Visibility.Visible : Visibility.Collapsed;
            stackPanelConfigurarMongoDbSitesIIS.Visibility = (habilitado && configurarLinux) ? Visibility.Visible : Visibility.Collapsed;
            stackPanelEnderecoMongoDbSitesIIS.Visibility = (habilitado && configurarMongoDb) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Fails when exactly one of the two text boxes is empty, and then when exactly one of the
        /// two encrypted contents is empty. Both empty or both filled pass. Example: the
        /// certificate text is filled and the key text is empty, so an error is shown and the
        /// method returns false.
        /// </summary>
        private bool validarConfiguracaoPixEnterprise()
        {
            if ((String.IsNullOrEmpty(txtCrtItau.Text) && !String.IsNullOrEmpty(txtKeyItau.Text))
               || (!String.IsNullOrEmpty(txtCrtItau.Text) && String.IsNullOrEmpty(txtKeyItau.Text))
            )
            {
                Dialogo.Show("Erro na configuração dos certificados Pix do Enterprise. Ambos os arquivos devem ser selecionados.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            if ((String.IsNullOrEmpty(itauKeyCriptografado) && !String.IsNullOrEmpty(itauCrtCriptografado))
               || (!String.IsNullOrEmpty(itauKeyCriptografado) && String.IsNullOrEmpty(itauCrtCriptografado))
            )
            {
                Dialogo.Show("Erro na configuração dos certificados Pix do Enterprise. Ambos os arquivos devem ser selecionados.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes nothing unless both encrypted contents are present. Each is saved as its constant
        /// name plus ".enc" in the pastaTemporaria folder, which is created when missing, and any
        /// existing file is deleted first.
        /// </summary>
        private void salvarArquivosCertificadoPixEnterprise()
        {
            if (!String.IsNullOrEmpty(itauCrtCriptografado) && !String.IsNullOrEmpty(itauKeyCriptografado))
            {
                string tempPath = ((ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject)
                    .Properties["certificadosPix"].Value as PSObject)
                    .Properties["pastaTemporaria"].Value as string;

                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                string enderecoCertificadoItauEncriptado= Path.Combine(tempPath, Constantes.nomeCertificadoItau + ".enc");

                //Remove o arquivo caso exista
                if (File.Exists(enderecoCertificadoItauEncriptado))
                    File.Delete(enderecoCertificadoItauEncriptado);


                File.WriteAllText(enderecoCertificadoItauEncriptado, itauCrtCriptografado);

                string enderecoCertificadoChaveItauEncriptado = Path.Combine(tempPath, Constantes.nomeChaveItau + ".enc");
                //Remove o arquivo caso exista
                if (File.Exists(enderecoCertificadoChaveItauEncriptado))
                    File.Delete(enderecoCertificadoChaveItauEncriptado);

                File.WriteAllText(enderecoCertificadoChaveItauEncriptado, itauKeyCriptografado);
            }
        }

        /// <summary>
        /// Removes the whole temporary folder as soon as either box is empty, so the two files are
        /// never kept one without the other.
        /// </summary>
        private void excluirArquivosCertificadoPixEnterprise()
        {
            if (String.IsNullOrEmpty(txtCrtItau.Text) || String.IsNullOrEmpty(txtKeyItau.Text))
            {
                excluirPastaTemporariaCertificadoPixEnterprise();
            }
        }

        /// <summary>
        /// Deletes recursively. A blank path or a folder that does not exist leaves nothing to do.
        /// </summary>
        private void excluirPastaTemporariaCertificadoPixEnterprise()
        {
            string tempPath = ((ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject)
                .Properties["certificadosPix"].Value as PSObject)
                .Properties["pastaTemporaria"].Value as string;

            if (!string.IsNullOrWhiteSpace(tempPath) && Directory.Exists(tempPath))
            {
                Directory.Delete(tempPath, true); // true remove subdiretórios e arquivos
            }
        }

        /// <summary>
        /// True only when both ".enc" files exist and are non-empty. Example: a key file of 0 bytes
        /// gives false. Any exception while building the paths is logged and also gives false.
        /// </summary>
        private bool existemArquivosTemporariosCertificadosPix()
        {
            try
            {
                var tempPath = obterConfiguracoesCertificadosPix()?.Properties["pastaTemporaria"]?.Value as string;
                if (string.IsNullOrWhiteSpace(tempPath))
                    return false;

                var certificadoEncriptado = new FileInfo(Path.Combine(tempPath, Constantes.nomeCertificadoItau + ".enc"));
                var chaveEncriptada = new FileInfo(Path.Combine(tempPath, Constantes.nomeChaveItau + ".enc"));

                return certificadoEncriptado.Exists && certificadoEncriptado.Length > 0 &&
                    chaveEncriptada.Exists && chaveEncriptada.Length > 0;
            }
            catch
            {
                GravarLog.LogToFile("Não foi possível verificar os arquivos temporários dos certificados PIX Itaú.");
                return false;
            }
        }

        /// <summary>
        /// Delegates to salvarPelaTela and passes the clicked button.
        /// </summary>
        private void btnSalvarDadosServidorLinux_Click(object sender, RoutedEventArgs e)
        {
            salvarPelaTela(btnSalvarDadosServidorLinux);
        }

        /// <summary>
        /// The confirmation comes before the busy check, so a user who confirms while another run
        /// is active is then told to wait. The button stays disabled until Concluido fires or the
        /// completion handler sees a cancel or an error.
        /// </summary>
        private void btnHardResetMuWhatsapp_Click(object sender, RoutedEventArgs e)
        {
            if (Dialogo.Show(
                    "Esta operação irá:\n\n" +
                    "  • Parar o container do MuWhatsapp\n" +
                    "  • Remover nominalmente todos os containers, volumes e imagens que contenham \"muwhatsapp\" no nome (sessão/tokens serão perdidos)\n" +
                    "  • Executar docker system prune (remove containers parados, redes, imagens e volumes não utilizados)\n\n" +
                    "Deseja continuar?",
                    "Confirmar Hard Reset",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No
                ) != MessageBoxResult.Yes)
                return;

            if (worker?.IsBusy ?? false)
            {
                Dialogo.Show("Existe uma execução em andamento", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            btnHardResetMuWhatsapp.IsEnabled = false;

            IExecutarScriptInstalacao casoDeUso = new ExecutarScriptInstalacao();
            // LogEmitido may be raised while executar runs on the worker thread, so each write to
            // the log file is marshalled to the UI thread.
            casoDeUso.LogEmitido += (log) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    GravarLog.LogToFile(log);
                });
            };
            // After a successful run, this is the only place the button is enabled again. The
            // completion handler covers only cancel and error.
            casoDeUso.Concluido += () =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    btnHardResetMuWhatsapp.IsEnabled = true;
                });
            };

            worker = new AbortableBackgroundWorker();
            worker.DoWork += delegate (object s, DoWorkEventArgs args)
            {
                var chavePublica = ConfiguracoesAtualizador.enderecoChavePublica();
                casoDeUso.executar(ConfiguracoesAtualizador.enderecoScriptHardResetMuWhatsapp(),
                    ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), chavePublica, senha());
            };
            worker.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs args)
            {
                if (args.Cancelled)
                {
                    GravarLog.LogToFile("Hard Reset MuWhatsapp cancelado pelo usuário.");
                    btnHardResetMuWhatsapp.IsEnabled = true;
                }
                else if (args.Error != null)
                {
                    GravarLog.LogToFile("Erro executar Hard Reset MuWhatsapp\n" + ObterStackTraceCompleta.Obter(args.Error) + ")");
                    Dialogo.Show(obterMensagemErroExecucao("O Hard Reset do MuWhatsapp", args.Error),
                        "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    btnHardResetMuWhatsapp.IsEnabled = true;
                }
            };

            // The LogWindow subscribes after the worker starts, so it receives lines from that
            // point on. The handler above writes every line to the log file.
            worker.RunWorkerAsync();

            LogWindow popup = new LogWindow();
            casoDeUso.LogEmitido += popup.logEmitido;
            popup.Show();
        }

        /// <summary>
        /// Requires the Linux option to be checked. The warning names the user's home folder, and
        /// the current settings are saved before the worker starts. The worker runs the reset
        /// script, then checks and syncs the PIX status. Its completion handler updates the display
        /// or warns according to that result.
        /// </summary>
        private void btnHardResetLinux_Click(object sender, RoutedEventArgs e)
        {
            if (chkConfigurarServidorLinux.IsChecked != true)
            {
                Dialogo.Show(
                    "Informe os dados do servidor Linux para continuar",
                    "Aviso",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning
                );
                return;
            }

            var usuario = txtUsuarioServidorLinux.Text.Trim();
            // A blank user name puts a placeholder into the warning text only. The value is not
            // passed to the script.
            var caminhoHome = String.IsNullOrWhiteSpace(usuario)
                ? "/home/<usuario>"
                : $"/home/{usuario}";

            if (Dialogo.Show(
                    "Esta operação irá:\n\n" +
                    "  • Parar todos os containers Docker do servidor Linux\n" +
                    "  • Remover todos os containers Docker do servidor Linux\n" +
                    "  • Executar docker system prune (remove containers parados, redes, imagens e volumes não utilizados)\n" +
                    "  • Apagar o certificado e a chave do Itaú configurados para o PIX a prazo\n" +
                    $"  • Apagar tudo dentro de {caminhoHome}\n\n" +
                    "Deseja continuar?",
                    "Confirmar Hard Reset Linux",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No
                ) != MessageBoxResult.Yes)
                return;

            if (worker?.IsBusy ?? false)
            {
                Dialogo.Show("Existe uma execução em andamento", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            btnHardResetLinux.IsEnabled = false;

            IExecutarScriptInstalacao casoDeUso = new ExecutarScriptInstalacao();
            casoDeUso.LogEmitido += (log) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    GravarLog.LogToFile(log);
                });
            };
            casoDeUso.Concluido += () =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    btnHardResetLinux.IsEnabled = true;
                });
            };

            // Called on the UI thread before the worker is created, so it finishes before the
            // script starts.
            salvarConfiguracoes();

            worker = new AbortableBackgroundWorker();
            worker.DoWork += delegate (object s, DoWorkEventArgs args)
            {
                var chavePublica = ConfiguracoesAtualizador.enderecoChavePublica();
                casoDeUso.executar(ConfiguracoesAtualizador.enderecoScriptHardResetLinux(),
                    ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), chavePublica, senha());
                // The check runs after the script on the worker thread, and its result is passed
                // back through args.Result. A new host key may prompt the user here through the
                // dispatcher.
                args.Result = verificarESincronizarStatusCertificadosPixNoServidorLinux();
            };
            // Cancel and error re-enable the button here. The other branches rely on Concluido to
            // re-enable it.
            worker.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs args)
            {
                if (args.Cancelled)
                {
                    GravarLog.LogToFile("Hard Reset Linux cancelado pelo usuário.");
                    btnHardResetLinux.IsEnabled = true;
                }
                else if (args.Error != null)
                {
                    GravarLog.LogToFile("Erro executar Hard Reset Linux\n" + ObterStackTraceCompleta.Obter(args.Error) + ")");
                    Dialogo.Show(obterMensagemErroExecucao("O Hard Reset Linux", args.Error),
                        "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    btnHardResetLinux.IsEnabled = true;
                }
                else if (args.Result is ResultadoVerificacaoCertificadosPix resultadoCertificadosPix &&
                         resultadoCertificadosPix.FoiPossivelVerificar)
                {
                    atualizarExibicaoCertificadosPix(resultadoCertificadosPix.Configurados);

                    // The temporary certificate files are deleted only after the server confirms
                    // that no certificates remain. Otherwise the user is warned.
                    if (!resultadoCertificadosPix.Configurados)
                    {
                        excluirPastaTemporariaCertificadoPixEnterprise();
                    }
                    else
                    {
                        Dialogo.Show(
                            "O servidor ainda informa que os certificados PIX Itaú estão configurados. Consulte o log do hard reset antes de continuar.",
                            "Aviso",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                }
                else
                {
                    Dialogo.Show(
                        "Não foi possível confirmar a remoção dos certificados PIX Itaú no servidor. O estado anterior foi mantido.",
                        "Aviso",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            };

            worker.RunWorkerAsync();

            LogWindow popup = new LogWindow();
            casoDeUso.LogEmitido += popup.logEmitido;
            popup.Show();
        }

        /// <summary>
        /// Walks the exception and then each InnerException, and takes the first message that is
        /// neither blank nor the generic exit-code text. It strips a leading "E&lt;digits&gt; - "
        /// code and then the "terminated with errors. Details:" prefix. Example: outer "Script de
        /// instalacao retornou codigo 3" with inner "E12 - Falha X" gives the operation name, then
        /// "Falha X", then the log note.
        /// </summary>
        private static string obterMensagemErroExecucao(string operacao, Exception excecao)
        {
            string mensagemAmigavel = null;

            for (Exception atual = excecao; atual != null; atual = atual.InnerException)
            {
                var mensagem = atual.Message?.Trim();
                // Messages that are null or whitespace after trimming are skipped, so the next
                // inner exception is tried.
                if (string.IsNullOrWhiteSpace(mensagem))
                    continue;

                // Only a whole message of exactly this form is skipped, ignoring case. A message
                // with extra text after the number is kept.
                if (Regex.IsMatch(mensagem, @"^Script de instalacao retornou codigo \d+$", RegexOptions.IgnoreCase))
                    continue;

                // The walk stops at the first usable message, so deeper inner messages are never
                // shown.
                mensagemAmigavel = Regex.Replace(mensagem, @"^E\d+\s*-\s*", "", RegexOptions.IgnoreCase);
                break;
            }

            // Also reached when the exception is null or every message in the chain was skipped.
            if (string.IsNullOrWhiteSpace(mensagemAmigavel))
                return operacao + " não foi concluída. Consulte a janela Logs para identificar a etapa que falhou. O diagnóstico técnico completo foi salvo no arquivo de log.";

            // Applied after the code was removed, so "E5 - O script de instalação terminou com
            // erros. Detalhes: X" becomes "X".
            mensagemAmigavel = Regex.Replace(
                mensagemAmigavel,
                @"^O script de instalação terminou com erros\. Detalhes:\s*",
                "",
                RegexOptions.IgnoreCase);

            return operacao + " não foi concluída.\n\n" + mensagemAmigavel + "\n\nO diagnóstico técnico completo foi salvo no arquivo de log.";
        }
    }
}
