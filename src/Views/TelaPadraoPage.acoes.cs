/*
 * Drives the installer's settings page. It saves the on-screen configuration as an encrypted file,
 * fills version fields from per-service listing scripts, and tracks whether the Itaú PIX
 * certificate and key exist on the Linux server. It also runs hard-reset scripts on a background
 * worker while a log window is open. Most methods read or change the PSObject
 * ConfiguracoesInstalacao, which holds nested acessos.servidorLinux and enterprise.certificadosPix
 * nodes. The PIX check may store a newly confirmed SSH host fingerprint or a changed configurado
 * flag and then writes the whole object back through AlterarConfiguracoes. Certificates picked in
 * this session stay as encrypted text in itauCrtCriptografado and itauKeyCriptografado until they
 * are written as .enc files to the configured temporary folder.
 */
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using SelsaTro.Comum;
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using NativeFormControls = System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using ObterStackTraceCompleta = SelsaTro.CasosDeUso.ObterStackTraceCompleta;

namespace SelsaTro.Views
{
    /// <summary>
    /// Interaction logic for TelaPadraoPage.xaml
    /// </summary>
    public partial class TelaPadraoPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// When no object is passed, the settings are rebuilt from the screen and replace
        /// ConfiguracoesInstalacao before the write, so later reads see exactly what was saved. The
        /// file path, configuration script, public key and forced-encryption flag come from
        /// ConfiguracoesAtualizador, and the password comes from senha().
        /// </summary>
        private void salvarConfiguracoes(PSObject configuracoes = null)
        {
            // Runs before ConfiguracoesInstalacao is replaced, so the temporary certificate folder
            // it may delete is the one named in the settings already held in memory.
            excluirArquivosCertificadoPixEnterprise();
            ConfiguracoesInstalacao = configuracoes ?? obterConfiguracoesDaTela();
            AlterarConfiguracoes alterarConfiguracoes = new AlterarConfiguracoes();
            var scriptConfiguracoes = ConfiguracoesAtualizador.enderecoScriptConfiguracoes();
            alterarConfiguracoes.salvar(ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), scriptConfiguracoes,
                                        ConfiguracoesInstalacao, senha(), ConfiguracoesAtualizador.enderecoChavePublica(),
                                        ConfiguracoesAtualizador.forcarUsoDeArquivosCriptografados());
        }
        /// <summary>
        /// Every load of the page re-reads the data, which includes a fresh PIX check against the
        /// Linux server.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            atualizarDados();
        }

        /// <summary>
        /// Single accessor for the password used by every encrypted save and script run on this
        /// page.
        /// </summary>
        private string senha()
        {
            return SenhaCriptografia;
        }

        /// <summary>
        /// Loads the page in the background. The loader reads the configuration and only then asks
        /// the server about the PIX certificates, unless the user has already picked both
        /// certificate files in this session.
        /// </summary>
        private void atualizarDados()
        {
            // Released by the loader on every path it ends, or by the completion handler on a
            // cancellation or an error.
            OnEsperaBloqueante();
            // Both encrypted texts must be non-empty; a single selected file does not count as a
            // selection.
            bool certificadosPixSelecionadosNestaSessao = !string.IsNullOrEmpty(itauCrtCriptografado)
                && !string.IsNullOrEmpty(itauKeyCriptografado);
            worker = new AbortableBackgroundWorker();
            // Runs off the UI thread. Any fingerprint dialog raised during the sync is marshalled
            // to the UI thread by sincronizarStatusCertificadosPix itself.
            worker.DoWork += delegate
            {
                carregarTela(certificadosPixSelecionadosNestaSessao);
            };
            worker.RunWorkerCompleted += StartVerificarAtualizacoes_RunWorkerCompleted;
            // Runs on the UI thread after DoWork, so the e-commerce panels are laid out from the
            // checkbox values just loaded.
            worker.RunWorkerCompleted += delegate
            {
                atualizarVisibilidadeEcommerce();
            };
            worker.RunWorkerAsync();
        }

        #region ComponenteAcessoGalraro

        /// <summary>
        /// Decrypts the stored configuration with a user-chosen private key and password.
        /// Cancelling either dialog does nothing, because GetValueOrDefault turns a null result
        /// into false.
        /// </summary>
        private void btnAcessoGalraro_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                var arquivoChave = openFileDialog.FileName;
                CaixaDialogoSenha caixaDialogoSenha = new CaixaDialogoSenha();
                if (caixaDialogoSenha.ShowDialog().GetValueOrDefault())
                {
                    DecriptografarUsandoChavePrivada decriptografarArquivoConfiguracao = new DecriptografarUsandoChavePrivada();

                    var enderecoArquivoConfiguracao = ConfiguracoesAtualizador.enderecoArquivoConfiguracao();
                    // The source is the configuration path with ".encm" appended and the output is
                    // the plain path. For example, C:\x\config.json.encm is decrypted into
                    // C:\x\config.json, with the EncryptUtils script doing the work.
                    var decriptografado = decriptografarArquivoConfiguracao.decriptografar(enderecoArquivoConfiguracao + ".encm",
                                                                 ConfiguracoesAtualizador.enderecoScriptEncryptUtils(),
                                                                 enderecoArquivoConfiguracao,
                                                                 arquivoChave, caixaDialogoSenha.Senha);

                    // The boolean returned by decriptografar is all that decides which message is
                    // shown.
                    if (decriptografado)
                        Dialogo.Show("Arquivo decriptografado", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    else
                        Dialogo.Show("Arquivo não pôde ser decriptografado. Verifique a senha.", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        #endregion

        #region Listar Versoes Enterprise
        /// <summary>
        /// Every list-version handler below follows the same pattern. It passes its button, the
        /// relative path of the service's listarImagensETagsExistentes.js, the text box to fill, a
        /// display name, and a final flag that is true for every service except WhatsappBot.
        /// </summary>
        private void btnListarVersoesEnterprise_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                        btnListarVersoesEnterprise,
                         "enterprise\\listarImagensETagsExistentes.js",
                         txtVersaoEnterprise,
                         "API Enterprise",
                         true);
        }
        #endregion

        #region Listar Versoes Intercompany
        private void btnListarVersoesIntercompany_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                         btnListarVersoesIntercompany,
                         "intercompany\\listarImagensETagsExistentes.js",
                          txtVersaoIntercompany,
                          "Intercompany",
                          true);
        }
        #endregion

        #region Listar Versoes Whatsapp Bot
        private void btnListarVersoesWhatsappBot_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                         btnListarVersoesWhatsappBot,
                         "whatsappBot\\listarImagensETagsExistentes.js",
                         txtVersaoWhatsappBot,
                         "WhatsappBot",
                         false);
        }
        #endregion

        #region Listar Versoes Central de Cadastros
        private void btnListarVersoesCentralDeCadastros_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                         btnListarVersoesCentralDeCadastros,
                         "centralDeCadastros\\listarImagensETagsExistentes.js",
                         txtVersaoCentralDeCadastros,
                         "Central de Cadastros",
                         true);
        }
        #endregion

        #region Listar Versoes Coleta de Precos 
        private void btnListarVersoesColetaDePreco_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                         btnListarVersoesColetaDePreco,
                         "coletaPreco\\listarImagensETagsExistentes.js",
                         txtVersaoColetaDePreco,
                         "Coleta de Preço",
                         true);
        }
        #endregion

        #region Listar Versoes Release Web 
        /// <summary>
        /// ReleaseWeb fills txtNomeBranch instead of a version box.
        /// </summary>
        private void btnListarVersoesReleaseWeb_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                         btnListarVersoesReleaseWeb,
                         "ReleaseWeb\\listarImagensETagsExistentes.js",
                         txtNomeBranch,
                         "Vendas (ReleaseWeb)",
                         true);
        }
        #endregion

        #region Listar Versoes MicroKafka 
        private void btnListarVersoesMicroKafka_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                         btnListarVersoesMicroKafka,
                         "microkafka\\listarImagensETagsExistentes.js",
                         txtVersaoMicrokafka,
                         "MicroKafka",
                         true);
        }
        #endregion

        #region Listar Versoes Configurar MicroKafka 
        /// <summary>
        /// Uses the script in the microkafka\configuracao subfolder and fills its own box, separate
        /// from MicroKafka's.
        /// </summary>
        private void btnListarVersoesConfigurarMicroKafka_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                         btnListarVersoesConfigurarMicroKafka,
                         "microkafka\\configuracao\\listarImagensETagsExistentes.js",
                         txtVersaoConfigurarMicrokafka,
                         "Configurações do MicroKafka",
                         true);
        }
        #endregion

        #region Listar Versoes Pesquisa de Produto
        private void btnListarVersoesPesquisaProduto_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                         btnListarVersoesPesquisaProduto,
                         "pesquisaProduto\\listarImagensETagsExistentes.js",
                         txtVersaoPesquisaDeProduto,
                         "Pesquisa de Produto",
                         true);
        }
        #endregion 
        #region Listar Versoes Central de Relatorios 
        private void btnListarVersoesCentralDeRelatorios_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                         btnListarVersoesCentralDeRelatorios,
                         "centralDeRelatorios\\listarImagensETagsExistentes.js",
                         txtVersaoCentralDeRelatorios,
                         "Central de Relatórios",
                         true);
        }
        #endregion

        #region Listar Versoes MU WhatsApp
        private void btnListarVersoesLorlaVo_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                         btnListarVersoesMuWhatsapp,
                         "muWhatsapp\\listarImagensETagsExistentes.js",
                         txtVersaoLorlaVo,
                         "MU WhatsApp",
                         true);
        }
        #endregion

        #region Listar Versoes Configurações Web
        private void btnListarVersoesConfiguracoesWeb_Click(object sender, RoutedEventArgs e)
        {
            listarVersoes(
                         btnListarVersoesConfiguracoesWeb,
                         "configuracoesWeb\\listarImagensETagsExistentes.js",
                         txtVersaoConfiguracoesWeb,
                         "MU Configurações Web",
                         true);
        }
        #endregion

        /// <summary>
        /// Walks acessos.servidorLinux.configurar with null-conditional steps. A null
        /// ConfiguracoesInstalacao, a missing level or a non-boolean value therefore all count as
        /// not configured.
        /// </summary>
        private bool dadosServidorLinuxConfigurados()
        {
            var servidorLinux = (ConfiguracoesInstalacao?.Properties["acessos"]?.Value as PSObject)
                ?.Properties["servidorLinux"]?.Value as PSObject;
            return (servidorLinux?.Properties["configurar"]?.Value as bool?) ?? false;
        }

        /// <summary>
        /// Unlike dadosServidorLinuxConfigurados, this expects ConfiguracoesInstalacao to be
        /// non-null. Only a missing enterprise or certificadosPix node yields null.
        /// </summary>
        private PSObject obterConfiguracoesCertificadosPix()
        {
            return (ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject)
                ?.Properties["certificadosPix"]?.Value as PSObject;
        }

        /// <summary>
        /// A missing node or a configurado value that is not a boolean counts as false.
        /// </summary>
        private bool obterStatusCertificadosPixConfigurados()
        {
            return (obterConfiguracoesCertificadosPix()?.Properties["configurado"]?.Value as bool?) ?? false;
        }

        /// <summary>
        /// Adds configurado as a note property when it is absent, so the flag becomes part of the
        /// object written later. Does nothing when there is no certificadosPix node.
        /// </summary>
        private void definirStatusCertificadosPixConfigurados(bool configurados)
        {
            var certificadosPix = obterConfiguracoesCertificadosPix();
            if (certificadosPix == null)
                return;

            if (certificadosPix.Properties["configurado"] == null)
                certificadosPix.Properties.Add(new PSNoteProperty("configurado", configurados));
            else
                certificadosPix.Properties["configurado"].Value = configurados;
        }

        /// <summary>
        /// Without configured Linux access, returns an unavailable result without trying to
        /// connect. Any exception while building the saved connection or verifying is caught and
        /// turned into an unavailable result with a message, so callers never see it thrown.
        /// </summary>
        private ResultadoVerificacaoCertificadosPix verificarCertificadosPixNoServidorLinux()
        {
            if (!dadosServidorLinuxConfigurados())
                return ResultadoVerificacaoCertificadosPix.Indisponivel(null, null);

            try
            {
                var conexao = obterConexaoServidorLinuxSalva(ConfiguracoesInstalacao);
                return new VerificarCertificadosPixNoServidorLinux().Verificar(conexao);
            }
            catch
            {
                return ResultadoVerificacaoCertificadosPix.Indisponivel(
                    "Não foi possível preparar a consulta dos certificados PIX Itaú.", null);
            }
        }

        /// <summary>
        /// servidorLinux is the same PSObject instance that the sync updates. Reading
        /// fingerprintHostSsh before and after the sync therefore shows whether a fingerprint was
        /// just approved and stored.
        /// </summary>
        private ResultadoVerificacaoCertificadosPix verificarESincronizarStatusCertificadosPixNoServidorLinux()
        {
            var servidorLinux = (ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                ?.Properties["servidorLinux"]?.Value as PSObject;
            var fingerprintSalva = servidorLinux?.Properties["fingerprintHostSsh"]?.Value as string;

            var resultado = verificarCertificadosPixNoServidorLinux();
            sincronizarStatusCertificadosPix(resultado);

            var fingerprintAtual = servidorLinux?.Properties["fingerprintHostSsh"]?.Value as string;
            // Retries only when all of these hold: the first attempt failed, no fingerprint was
            // stored beforehand, the server offered one, and that exact value (trimmed, ordinal)
            // is now stored. Example: stored empty, result unavailable with fingerprint "AB", user
            // approves, stored becomes "AB", so the check repeats. If the user declines, the
            // stored value stays empty and there is no retry.
            bool apresentouNovaFingerprint = !resultado.FoiPossivelVerificar
                && string.IsNullOrWhiteSpace(fingerprintSalva)
                && !string.IsNullOrWhiteSpace(resultado.FingerprintHostSsh)
                && string.Equals(
                    resultado.FingerprintHostSsh.Trim(),
                    fingerprintAtual?.Trim(),
                    StringComparison.Ordinal);

            if (apresentouNovaFingerprint)
            {
                // The retry happens at most once. Its sync now finds a stored fingerprint, so it
                // cannot prompt again.
                resultado = verificarCertificadosPixNoServidorLinux();
                sincronizarStatusCertificadosPix(resultado);
            }

            return resultado;
        }

        /// <summary>
        /// Two independent updates can mark the settings for saving: recording a first-seen host
        /// fingerprint the user confirmed, and changing configurado to the value the server
        /// reported. Both lead to at most one write. A declined fingerprint returns before either
        /// update, so nothing changes.
        /// </summary>
        private void sincronizarStatusCertificadosPix(ResultadoVerificacaoCertificadosPix resultado)
        {
            if (resultado == null)
                return;

            var servidorLinux = (ConfiguracoesInstalacao.Properties["acessos"]?.Value as PSObject)
                ?.Properties["servidorLinux"]?.Value as PSObject;
            var fingerprintSalva = servidorLinux?.Properties["fingerprintHostSsh"]?.Value as string;
            var enderecoIpServidor = servidorLinux?.Properties["host"]?.Value as string;
            bool deveSalvar = false;

            // The prompt appears only when the server reported a fingerprint and none is stored. A
            // stored fingerprint is never replaced here.
            if (!string.IsNullOrWhiteSpace(resultado.FingerprintHostSsh)
                && string.IsNullOrWhiteSpace(fingerprintSalva))
            {
                // No is passed as the default choice, so the key is recorded only on an explicit
                // Yes.
                Func<bool> confirmarFingerprint = () => Dialogo.Show(
                    "Primeiro acesso SSH ao servidor no endereço IP:\n" + enderecoIpServidor + "\n\n" +
                    "Confirme a fingerprint da chave do host com o responsável pelo servidor antes de continuar:\n\n" +
                    resultado.FingerprintHostSsh + "\n\n" +
                    "A chave está correta e pode ser registrada?",
                    "Confirmar chave SSH do servidor",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation,
                    MessageBoxResult.No) == MessageBoxResult.Yes;

                // This method is reached from worker threads (load and Linux hard reset).
                // CheckAccess decides between a direct call and Invoke, so the dialog always runs
                // on the UI thread and the caller waits for the answer.
                bool fingerprintAprovada = Dispatcher.CheckAccess()
                    ? confirmarFingerprint()
                    : Dispatcher.Invoke(confirmarFingerprint);

                // Declining also skips the configurado update and the save, even when the server
                // did answer.
                if (!fingerprintAprovada)
                {
                    GravarLog.LogToFile("A fingerprint SSH recebida não foi confirmada. " +
                                        "Nenhuma credencial foi enviada e o estado dos certificados PIX Itaú foi preservado.");
                    return;
                }

                if (servidorLinux.Properties["fingerprintHostSsh"] == null)
                    servidorLinux.Properties.Add(new PSNoteProperty("fingerprintHostSsh", resultado.FingerprintHostSsh));
                else
                    servidorLinux.Properties["fingerprintHostSsh"].Value = resultado.FingerprintHostSsh;

                deveSalvar = true;
            }

            // Only a successful verification may change the stored flag. A failed one keeps what
            // was stored.
            if (resultado.FoiPossivelVerificar && obterStatusCertificadosPixConfigurados() != resultado.Configurados)
            {
                definirStatusCertificadosPixConfigurados(resultado.Configurados);
                deveSalvar = true;
            }

            // One write covers both the fingerprint and the status changes.
            if (deveSalvar)
                salvarStatusCertificadosPixNoArquivoConfiguracao();

            if (!resultado.FoiPossivelVerificar && !string.IsNullOrWhiteSpace(resultado.Aviso))
                GravarLog.LogToFile(resultado.Aviso + " O estado anteriormente armazenado será mantido.");
        }

        /// <summary>
        /// Writes the in-memory object as it stands, including the PIX status and fingerprint.
        /// Unlike salvarConfiguracoes, it neither rebuilds the settings from the screen nor deletes
        /// temporary certificate files.
        /// </summary>
        private void salvarStatusCertificadosPixNoArquivoConfiguracao()
        {
            AlterarConfiguracoes alterarConfiguracoes = new AlterarConfiguracoes();
            var scriptConfiguracoes = ConfiguracoesAtualizador.enderecoScriptConfiguracoes();
            alterarConfiguracoes.salvar(ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), scriptConfiguracoes,
                                        ConfiguracoesInstalacao, senha(), ConfiguracoesAtualizador.enderecoChavePublica(),
                                        ConfiguracoesAtualizador.forcarUsoDeArquivosCriptografados());
        }

        /// <summary>
        /// Clears the session's encrypted selections in both cases. When configured, the fields
        /// show fixed texts, are locked and their add buttons are hidden. Otherwise the fields are
        /// emptied, editable, and the buttons are shown.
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
        /// Locks the fields and hides the add buttons without touching itauCrtCriptografado or
        /// itauKeyCriptografado.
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
        /// The MongoDB address panel is hidden only when async order processing, Linux server
        /// configuration and automatic Mongo setup are all checked. Example: with processing off,
        /// the data panel is collapsed while the address panel stays visible.
        /// </summary>
        private void atualizarVisibilidadeEcommerce()
        {
            bool habilitado = chkProcessamentoPedidoVendaAssincronoHabilitado.IsChecked ?? false;
            bool configurarServidorLinux = chkConfigurarServidorLinux.IsChecked ?? false;
            bool configurarMongoAutomaticamente =
                configurarServidorLinux && (chkConfigurarMongoDbSitesIIS.IsChecked ?? false);

            stackPanelDadosAcessoMongoDbSitesIIS.Visibility = habilitado ? Visibility.Visible : Visibility.Collapsed;
            // The automatic Mongo option is offered only when processing is on and the Linux
            // server is being configured.
            stackPanelConfigurarMongoDbSitesIIS.Visibility = habilitado && configurarServidorLinux
                ? Visibility.Visible
                : Visibility.Collapsed;
            stackPanelEnderecoMongoDbSitesIIS.Visibility = habilitado && configurarMongoAutomaticamente
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        #region Instalacao

        /// <summary>
        /// Checks the pairing twice: first the text boxes, which may hold the configured or pending
        /// texts, then the encrypted contents picked this session. Exactly one of a pair filled is
        /// rejected; both or neither pass.
        /// </summary>
        private bool validarConfiguracaoPixEnterprise()
        {
            if ((string.IsNullOrEmpty(txtCrtItau.Text) && !string.IsNullOrEmpty(txtKeyItau.Text)) ||
                (!string.IsNullOrEmpty(txtCrtItau.Text) && string.IsNullOrEmpty(txtKeyItau.Text)))
            {
                Dialogo.Show("Erro na configuração dos certificados Pix do Enterprise. Ambos os arquivos devem ser selecionados.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            if ((string.IsNullOrEmpty(itauKeyCriptografado) && !string.IsNullOrEmpty(itauCrtCriptografado)) ||
                (!string.IsNullOrEmpty(itauKeyCriptografado) && string.IsNullOrEmpty(itauCrtCriptografado)))
            {
                Dialogo.Show("Erro na configuração dos certificados Pix do Enterprise. Ambos os arquivos devem ser selecionados.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes only when both encrypted texts are present. It creates the
        /// enterprise.certificadosPix.pastaTemporaria folder if needed, deletes any previous file,
        /// then writes each text to a ".enc" file named from Constantes.
        /// </summary>
        private void salvarArquivosCertificadoPixEnterprise()
        {
            if (!string.IsNullOrEmpty(itauCrtCriptografado) && !string.IsNullOrEmpty(itauKeyCriptografado))
            {
                string pastaTemporaria = (((ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["certificadosPix"].Value as PSObject).Properties["pastaTemporaria"].Value as string);
                if (!Directory.Exists(pastaTemporaria))
                    Directory.CreateDirectory(pastaTemporaria);

                var caminhoArquivoCrt = Path.Combine(pastaTemporaria, Constantes.nomeCertificadoItau + ".enc");
                if (File.Exists(caminhoArquivoCrt))
                    File.Delete(caminhoArquivoCrt);

                File.WriteAllText(caminhoArquivoCrt, this.itauCrtCriptografado);

                var caminhoArquivoKey = Path.Combine(pastaTemporaria, Constantes.nomeChaveItau + ".enc");
                if (File.Exists(caminhoArquivoKey))
                    File.Delete(caminhoArquivoKey);

                File.WriteAllText(caminhoArquivoKey, this.itauKeyCriptografado);
            }
        }

        /// <summary>
        /// Removes the temporary folder when either PIX text box is empty, so no half-pair of files
        /// is left behind.
        /// </summary>
        private void excluirArquivosCertificadoPixEnterprise()
        {
            if (string.IsNullOrEmpty(txtCrtItau.Text) || string.IsNullOrEmpty(txtKeyItau.Text))
                excluirPastaTemporariaCertificadoPixEnterprise();
        }

        /// <summary>
        /// Deletes recursively. A blank path or a missing folder does nothing.
        /// </summary>
        private void excluirPastaTemporariaCertificadoPixEnterprise()
        {
            string pastaTemporaria = (((ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["certificadosPix"].Value as PSObject).Properties["pastaTemporaria"].Value as string);
            if (!string.IsNullOrWhiteSpace(pastaTemporaria) && Directory.Exists(pastaTemporaria))
                Directory.Delete(pastaTemporaria, true);
        }

        /// <summary>
        /// True only when both ".enc" files exist and are non-empty. A blank folder setting gives
        /// false, and any exception during the check is logged and also gives false.
        /// </summary>
        private bool existemArquivosTemporariosCertificadosPix()
        {
            try
            {
                string pastaTemporaria = obterConfiguracoesCertificadosPix()?.Properties["pastaTemporaria"]?.Value as string;
                if (string.IsNullOrWhiteSpace(pastaTemporaria))
                    return false;

                var arquivoCertificado = new FileInfo(Path.Combine(pastaTemporaria, Constantes.nomeCertificadoItau + ".enc"));
                var arquivoChave = new FileInfo(Path.Combine(pastaTemporaria, Constantes.nomeChaveItau + ".enc"));
                return arquivoCertificado.Exists && arquivoCertificado.Length > 0 && arquivoChave.Exists && arquivoChave.Length > 0;
            }
            catch
            {
                GravarLog.LogToFile("Não foi possível verificar os arquivos temporários dos certificados PIX Itaú.");
                return false;
            }
        }

        private void btnSalvarDadosServidorLinux_Click(object sender, RoutedEventArgs e)
        {
            salvarPelaTela(btnSalvarDadosServidorLinux);
        }

        /// <summary>
        /// Asks for confirmation with No as the default, then refuses to start while another worker
        /// is busy. Unlike the Linux reset, it does not save the screen first, so the script reads
        /// the configuration file as last saved.
        /// </summary>
        private void btnHardResetLorlaVo_Click(object sender, RoutedEventArgs e)
        {
            var resultado = Dialogo.Show(
                "Esta operação irá:\n\n" +
                "  • Parar o container do MU WhatsApp\n" +
                "  • Remover nominalmente todos os containers, volumes e imagens que contenham \"muwhatsapp\" no nome (sessão/tokens serão perdidos)\n" +
                "  • Executar docker system prune (remove containers parados, redes, imagens e volumes não utilizados)\n\n" +
                "Deseja continuar?",
                "Confirmar Hard Reset",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No);

            if (resultado != MessageBoxResult.Yes)
                return;

            // worker is shared with the page load and the other reset, so only one of these
            // background jobs runs at a time from here.
            if (worker?.IsBusy ?? false)
            {
                Dialogo.Show("Existe uma execução em andamento", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            btnHardResetLorlaVo.IsEnabled = false;

            IExecutarScriptInstalacao executarScriptInstalacao = new ExecutarScriptInstalacao();
            // Both events can arrive from the worker thread, so logging and re-enabling the button
            // are marshalled to the UI thread.
            executarScriptInstalacao.LogEmitido += (log) => Dispatcher.Invoke(() => GravarLog.LogToFile(log));
            executarScriptInstalacao.Concluido += () => Dispatcher.Invoke(() => btnHardResetLorlaVo.IsEnabled = true);

            worker = new AbortableBackgroundWorker();
            worker.DoWork += (s, args) =>
            {
                var scriptHardReset = ConfiguracoesAtualizador.enderecoScriptHardResetLorlaVo();
                var chavePublica = ConfiguracoesAtualizador.enderecoChavePublica();
                executarScriptInstalacao.executar(scriptHardReset, ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                    chavePublica, senha(), null, null);
            };

            var logWindow = prepararLogHardReset(executarScriptInstalacao, worker);
            worker.RunWorkerCompleted += (s, args) =>
            {
                // Cancel and error paths re-enable the button here. On success, only the Concluido
                // handler re-enables it.
                if (args.Cancelled)
                {
                    GravarLog.LogToFile("Hard Reset MU WhatsApp cancelado pelo usuário.");
                    btnHardResetLorlaVo.IsEnabled = true;
                    return;
                }

                if (args.Error != null)
                {
                    GravarLog.LogToFile("Erro ao executar Hard Reset MU WhatsApp\n" + ObterStackTraceCompleta.Obter(args.Error) + ")");
                    Dialogo.Show(obterMensagemErroExecucao("O Hard Reset do MU WhatsApp", args.Error), "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    btnHardResetLorlaVo.IsEnabled = true;
                }
            };

            worker.RunWorkerAsync();
            logWindow.Show();
        }

        /// <summary>
        /// Requires the Linux server checkbox. It saves the current screen settings, runs the reset
        /// script, and then re-checks the PIX certificates in the same background job so the screen
        /// can reflect their removal.
        /// </summary>
        private void btnHardResetLinux_Click(object sender, RoutedEventArgs e)
        {
            if (!(chkConfigurarServidorLinux.IsChecked ?? false))
            {
                Dialogo.Show("Informe os dados do servidor Linux para continuar", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string usuario = txtUsuarioServidorLinux.Text.Trim();
            // Only used in the confirmation text. For example, user "suporte" gives
            // "/home/suporte", and a blank user shows "/home/<usuario>".
            string usuarioHome = string.IsNullOrWhiteSpace(usuario) ? "/home/<usuario>" : $"/home/{usuario}";

            var resultado = Dialogo.Show(
                "Esta operação irá:\n\n" +
                "  • Parar todos os containers Docker do servidor Linux\n" +
                "  • Remover todos os containers Docker do servidor Linux\n" +
                "  • Executar docker system prune (remove containers parados, redes, imagens e volumes não utilizados)\n" +
                "  • Apagar o certificado e a chave do Itaú configurados para o PIX a prazo\n" +
                "  • Apagar tudo dentro de " + usuarioHome + "\n\n" +
                "Deseja continuar?",
                "Confirmar Hard Reset Linux",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No);

            if (resultado != MessageBoxResult.Yes)
                return;

            if (worker?.IsBusy ?? false)
            {
                Dialogo.Show("Existe uma execução em andamento", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            btnHardResetLinux.IsEnabled = false;

            IExecutarScriptInstalacao executarScriptInstalacao = new ExecutarScriptInstalacao();
            executarScriptInstalacao.LogEmitido += (log) => Dispatcher.Invoke(() => GravarLog.LogToFile(log));
            executarScriptInstalacao.Concluido += () => Dispatcher.Invoke(() => btnHardResetLinux.IsEnabled = true);

            // Saves after confirmation and the busy check but before the worker starts, so the
            // script and the later verification use the screen's values. This also removes the
            // temporary PIX folder when either field is empty.
            salvarConfiguracoes();

            worker = new AbortableBackgroundWorker();
            worker.DoWork += (s, args) =>
            {
                var scriptHardResetLinux = ConfiguracoesAtualizador.enderecoScriptHardResetLinux();
                var chavePublica = ConfiguracoesAtualizador.enderecoChavePublica();
                executarScriptInstalacao.executar(scriptHardResetLinux, ConfiguracoesAtualizador.enderecoArquivoConfiguracao(),
                    chavePublica, senha(), null, null);
                ConfiguracoesInstalacao = new ObterConfiguracoes().obter(ConfiguracoesAtualizador.enderecoScriptConfiguracoes(), ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), senha());

                // Runs right after the script on the worker thread, and any fingerprint prompt is
                // marshalled to the UI. The result reaches the completed handler through
                // args.Result.
                args.Result = verificarESincronizarStatusCertificadosPixNoServidorLinux();
            };

            var logWindow = prepararLogHardReset(executarScriptInstalacao, worker);
            worker.RunWorkerCompleted += (s, args) =>
            {
                if (args.Cancelled)
                {
                    GravarLog.LogToFile("Hard Reset Linux cancelado pelo usuário.");
                    btnHardResetLinux.IsEnabled = true;
                    return;
                }

                if (args.Error != null)
                {
                    GravarLog.LogToFile("Erro executar Hard Reset Linux\n" + ObterStackTraceCompleta.Obter(args.Error) + ")");
                    Dialogo.Show(obterMensagemErroExecucao("O Hard Reset Linux", args.Error), "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    btnHardResetLinux.IsEnabled = true;
                    return;
                }

                // Three outcomes follow. Verified and absent: the fields are cleared, editable,
                // and the temporary folder is removed. Verified and still present: the fields show
                // as configured and a warning appears. Not verified: only a warning appears and
                // the display is left as it was.
                if (args.Result is ResultadoVerificacaoCertificadosPix resultadoVerificacao
                    && resultadoVerificacao.FoiPossivelVerificar)
                {
                    atualizarExibicaoCertificadosPix(resultadoVerificacao.Configurados);
                    if (!resultadoVerificacao.Configurados)
                    {
                        excluirPastaTemporariaCertificadoPixEnterprise();
                        return;
                    }

                    Dialogo.Show("O servidor ainda informa que os certificados PIX Itaú estão configurados. " +
                        "Consulte o log do hard reset antes de continuar.", "Aviso",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                Dialogo.Show("Não foi possível confirmar a remoção dos certificados PIX Itaú no servidor. " +
                    "O estado anterior foi mantido.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
            };



            worker.RunWorkerAsync();
            logWindow.Show();
        }

        /// <summary>
        /// Builds a readable failure message. It walks the exception chain from outer to inner,
        /// skipping blank messages and the generic "Script de instalacao retornou codigo N" text,
        /// and takes the first remaining message. It then strips a leading "E&lt;digits&gt; - "
        /// code and the "O script de instalação terminou com erros. Detalhes:" prefix. Example:
        /// outer "Script de instalacao retornou codigo 2" with inner "E12 - Falha ao conectar"
        /// gives "Falha ao conectar".
        /// </summary>
        private static string obterMensagemErroExecucao(string operacao, Exception excecao)
        {
            string mensagem = null;
            for (Exception atual = excecao; atual != null; atual = atual.InnerException)
            {
                var texto = atual.Message?.Trim();
                if (string.IsNullOrWhiteSpace(texto) ||
                    System.Text.RegularExpressions.Regex.IsMatch(
                        texto,
                        @"^Script de instalacao retornou codigo \d+$",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    continue;

                mensagem = System.Text.RegularExpressions.Regex.Replace(
                    texto,
                    @"^E\d+\s*-\s*",
                    "",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                break;
            }

            // Reached when every message in the chain was blank or generic, so the user is sent to
            // the Logs window instead.
            if (string.IsNullOrWhiteSpace(mensagem))
                return operacao + " não foi concluída. Consulte a janela Logs para identificar a etapa que falhou. " +
                       "O diagnóstico técnico completo foi salvo no arquivo de log.";

            mensagem = System.Text.RegularExpressions.Regex.Replace(
                mensagem,
                @"^O script de instalação terminou com erros\. Detalhes:\s*",
                "",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return operacao + " não foi concluída.\n\n" + mensagem +
                   "\n\nO diagnóstico técnico completo foi salvo no arquivo de log.";
        }

        /// <summary>
        /// The handler is async void so the UI thread stays free while the deployment runs; true is
        /// passed to executarImplantacaoAsync.
        /// </summary>
        private async void btnExecutarLinux_Click(object sender, RoutedEventArgs e)
        {
            await executarImplantacaoAsync(true);
        }

        #endregion

        #region Salvar Configuracoes

        private void btnSalvarConfiguracoes_Click(object sender, RoutedEventArgs e)
        {
            salvarPelaTela(btnSalvarConfiguracoes);
        }

        /// <summary>
        /// Only switches the settings tabs to the pending-dependencies tab.
        /// </summary>
        private void AbrirLiberacaoDePendenciasLinux_Click(object sender, RoutedEventArgs e)
        {
            abasConfiguracao.SelectedItem = tabLiberacaoDePendencias;
        }
        #endregion
    }
}
