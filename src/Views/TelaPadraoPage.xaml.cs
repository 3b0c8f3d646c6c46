/*
 * Drives part of a WPF settings page with two flows. Buttons list module versions through a
 * use-case call and let the user pick one in a modal window. Another button checks database
 * credentials on Windows and, when a Linux server is configured on the page, on that server at the
 * same time. Async handlers mark the button as busy and always restore it in finally, while
 * failures are logged with the full stack trace. Linux connection data is built from the page
 * fields plus the saved installation settings.
 */
using Microsoft.Win32;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Management.Automation;
using System.Management.Automation.Language;
using System.Management.Automation.Runspaces;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SelsaTro;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.IO.Pem;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using SelsaTro.CasosDeUso;


namespace SelsaTro.Views
{
    /// <summary>
    /// Interaction logic for TelaPadraoPage.xaml
    /// </summary>
    public partial class TelaPadraoPage : Page
    {
        private int versaoCredenciaisAdministrador = 0;
        private ResultadoTesteConexao resultadoCredenciaisAdministrador;
        private IReadOnlyList<(string, bool)> pastasTestadas;
        private bool testeCredenciaisAdministradorEmAndamento;

        private EtapasExecucao etapasExecucao;
        private LogExecucaoWindow janelaLogExecucao;
        private System.Windows.Controls.Button botaoEmExecucao;
        private object conteudoOriginalBotao;
        private Action<System.Windows.Window> cancelarImplantacao;
        private Action<System.Windows.Window> coletarLogsDaExecucao;
        private ServidorLinuxWindow gerenciadorServidorLinux;
        private TabItem abaAguardandoServidorLinux;
        private const string PORTA_ENTERPRISE_PADRAO = "9988";
        private const string PORTA_REST_PADRAO = "9990";
        private const string PORTA_API_GATEWAY_PADRAO = "80";
        private bool carregandoServidores;

        private const int TAMANHO_PADDING_CRIPTOGRAFIA_CERT_PIX = 8192;

        private const string TEXTO_CERTIFICADO_ITAU_CONFIGURADO = "Certificado Já Configurado";
        private const string TEXTO_CHAVE_ITAU_CONFIGURADA = "Chave Já Configurada";
        private const string TEXTO_CERTIFICADO_ITAU_PENDENTE = "Certificado selecionado - pendente de implantação";
        private const string TEXTO_CHAVE_ITAU_PENDENTE = "Chave selecionada - pendente de implantação";

        // Worker da execução atual.
        private AbortableBackgroundWorker worker;

        #region Ações de botões

        /// <summary>
        /// Versões das imagens existentes da liberação de pendências
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnListarVersoesLiberacaoDePendencias_Click(object sender, RoutedEventArgs e)
        {
            // Delegates to listarVersoes with this module's script path, version text box and
            // display name, and offers master as a choice.
            listarVersoes(btnListarVersoesLiberacaoDePendencias, @"liberacaoDePendencias\listarImagensETagsExistentes.js",
                txtVersaoLiberacaoDePendencias, "Liberação de Pendências", incluirMaster: true);
        }

        /// <summary>
        /// Versões das imagens existentes do módulo Gestão de Documentos Fiscais.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnListarVersoesGestaoDocumentosFiscais_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the other listing button, only with this module's script, text box and
            // name.
            listarVersoes(btnListarVersoesGestaoDocumentosFiscais, @"gestaoDocumentosFiscais\listarImagensETagsExistentes.js",
                txtVersaoGestaoDocumentosFiscais, "Gestão de Documentos Fiscais", incluirMaster: true);
        }

        /// <summary>
        /// This is async void because click handlers call it, and every exception is caught inside
        /// so none reaches the dispatcher.
        /// </summary>
        private async void listarVersoes(System.Windows.Controls.Button botao, string script, TextBox campoVersao,
            string sistema, bool incluirMaster)
        {
            // Evita disparar a mesma listagem duas vezes quando já está em andamento.
            if (!botoesListandoVersoes.Add(botao))
            {
                // A second click on the same button while its listing is still running ends here,
                // and each button is tracked separately.
                return;
            }

            // The indicator is switched on only after the guard passes, so an ignored click never
            // touches the button.
            ButtonProgressAssist.SetIsIndeterminate(botao, true);
            ButtonProgressAssist.SetIsIndicatorVisible(botao, true);
            try
            {
                // The current text, trimmed, goes to the listing, and the await resumes on the UI
                // thread before the window is created.
                var versoes = await SelsaTro.CasosDeUso.ListarVersoes.ListarAsync(script, campoVersao.Text.Trim());

                var janela = new SelecionarVersaoWindow(versoes, campoVersao.Text.Trim(), sistema, incluirMaster)
                {
                    Owner = Window.GetWindow(this)
                };

                // ShowDialog returns a nullable bool, and only an explicit true writes the chosen
                // version. Closing or cancelling the window leaves the text box unchanged.
                if (janela.ShowDialog() == true)
                {
                    campoVersao.Text = janela.VersaoSelecionada;
                }
            }
            catch (ListarVersoesException erro)
            {
                // ListarVersoesException carries a message meant for the user, so it is shown as a
                // warning and is not logged.
                Dialogo.Show(Window.GetWindow(this), erro.Message, $"Escolher versão - {sistema}",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception erro)
            {
                // Any other error is logged with the full stack, and the user sees only a generic
                // message.
                GravarLog.LogToFile($"Falha ao listar versões de {sistema}\n{ObterStackTraceCompleta.Obter(erro)}");
                Dialogo.Show(Window.GetWindow(this), "Falha ao listar as versões. Um log sobre o erro foi gerado.",
                    $"Escolher versão - {sistema}", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ButtonProgressAssist.SetIsIndicatorVisible(botao, false);
                // Removing the button in finally frees it for a new listing even after an error.
                // Without this, the button would ignore every later click.
                botoesListandoVersoes.Remove(botao);
            }
        }

        /// <summary>
        /// Testa se as credenciais do banco de dados (host, nome do banco, usuário e senha) permitem conectar.
        /// Executa o teste no Windows e, se a configuração do Servidor Linux estiver ativa, também no servidor linux.
        /// O resultado aparece no status de conexão de cada um.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnTestarConexaoBanco_Click(object sender, RoutedEventArgs e)
        {
            string host = txtHostBanco.Text.Trim();
            string nomeBanco = txtNomeBanco.Text.Trim();
            string usuario = txtUsuarioBanco.Text.Trim();
            string senha = txtSenhaBanco.Password.Trim();

            // Earlier results are hidden first, so a failed validation or a new run never leaves a
            // stale status on screen.
            ocultarResultadosConexaoBanco();

            // The password may be empty, since only host, database name and user are required. For
            // example, host "db01", name "" and user "sa" stop here with a failure on the Windows
            // status.
            if (host == "" || nomeBanco == "" || usuario == "")
            {
                mostrarResultadoTeste(statusConexaoBancoWindows, new ResultadoTesteConexao(SituacaoTesteConexao.Falha, "Informe host, nome do banco e usuário para testar a conexão."));
                return;
            }

            // Só testa no Servidor Linux quando o usuário solicitou a configuração desse servidor na tela.
            DadosConexaoServidorLinux conexaoLinux = chkConfigurarServidorLinux.IsChecked == true
                ? obterConexaoServidorLinuxDaTela()
                : null;

            var testar = new TestarConexaoBanco();

            btnTestarConexaoBanco.IsEnabled = false;
            ButtonProgressAssist.SetIsIndeterminate(btnTestarConexaoBanco, true);
            ButtonProgressAssist.SetIsIndicatorVisible(btnTestarConexaoBanco, true);
            try
            {
                // Both tests start before either is awaited, so they run in parallel on pool
                // threads and the UI stays responsive.
                var testeWindows = Task.Run(() => testar.TestarNoWindows(host, nomeBanco, usuario, senha));
                var testeLinux = conexaoLinux == null
                    ? Task.FromResult<ResultadoTesteConexao>(null)
                    : Task.Run(() => testar.TestarNoServidorLinux(conexaoLinux, host));

                // The Windows result is shown as soon as it arrives, then the Linux one. A null
                // Linux result means that test was not requested, so its status stays hidden. An
                // exception from either task lands in the catch and appears on the Windows status.
                mostrarResultadoTeste(statusConexaoBancoWindows, await testeWindows);
                var resultadoLinux = await testeLinux;
                if (resultadoLinux != null)
                {
                    mostrarResultadoTeste(statusConexaoBancoLinux, resultadoLinux);
                }
            }
            catch (Exception erro)
            {
                GravarLog.LogToFile("Falha ao testar a conexão com o banco\n" + ObterStackTraceCompleta.Obter(erro));
                mostrarResultadoTeste(statusConexaoBancoWindows, new ResultadoTesteConexao(SituacaoTesteConexao.Falha, erro.Message));
            }
            finally
            {
                ButtonProgressAssist.SetIsIndicatorVisible(btnTestarConexaoBanco, false);
                // The button is re-enabled in finally so that a thrown test never leaves it
                // disabled.
                btnTestarConexaoBanco.IsEnabled = true;
            }
        }

        private DadosConexaoServidorLinux obterConexaoServidorLinuxDaTela()
        {
            // A fingerprint só é usada quando o host não mudou em relação ao que já está gravado nas configurações
            // — caso contrário confiar na fingerprint do host anterior rejeitaria a conexão ao host recém-informado.
            var acessos = ConfiguracoesInstalacao?.Properties["acessos"]?.Value as PSObject;
            // Each step of the null-conditional chain yields null when a level is missing. With no
            // saved Linux server, the original host is null, the comparison below is false and no
            // fingerprint is sent.
            var servidorLinuxOriginal = acessos?.Properties["servidorLinux"]?.Value as PSObject;
            var hostOriginal = servidorLinuxOriginal?.Properties["host"]?.Value as string;
            string hostAtual = txtHostServidorLinux.Text.Trim();

            // An unchecked or indeterminate WSL box means SSH. Hosts are compared ignoring case,
            // so a saved "srv01" matches a typed "SRV01" and keeps its stored fingerprint.
            return new DadosConexaoServidorLinux
            {
                TipoConexao = chkUsarConexaoWSL.IsChecked == true ? "WSL" : "SSH",
                Host = hostAtual,
                Usuario = txtUsuarioServidorLinux.Text.Trim(),
                Senha = txtSenhaServidorLinux.Password.Trim(),
                FingerprintHostSsh = string.Equals(hostOriginal, hostAtual, StringComparison.OrdinalIgnoreCase)
                    ? servidorLinuxOriginal?.Properties["fingerprintHostSsh"]?.Value as string
                    : null
            };
        }
        #endregion
    }
}
