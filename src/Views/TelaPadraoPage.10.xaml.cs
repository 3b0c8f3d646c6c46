/*
 * Partial code-behind for a WPF settings page that covers three tasks: picking a system version
 * from a dialog, testing the database connection, and saving the page's settings. Listing versions
 * and testing the connection run their work off the UI thread and await it. The button shows a
 * progress indicator during the wait and is restored in a finally block. Connection test results
 * are drawn into two status borders by mostrarResultadoTeste. Editing a connection field hides
 * those results again. Saving runs synchronously on the UI thread behind a wait cursor, validating
 * the Pix Enterprise settings before anything is written.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using SelsaTro.Models;
using Renci.SshNet;
using SelsaTro.CasosDeUso;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Core = SelsaTro.CasosDeUso.Core;
using System.Windows.Media;
using System.Security.Principal;
using MaterialDesignThemes.Wpf;


namespace SelsaTro.Views
{
    public partial class TelaPadraoPage : Page
    {

        private EtapasExecucao etapasExecucao;
        private LogExecucaoWindow janelaLogExecucao;
        private Button botaoEmExecucao;
        private object conteudoOriginalBotao;
        private ServidorLinuxWindow gerenciadorServidorLinux;
        /// <summary>
        /// Default ports are kept as strings, matching the text they are compared with or written
        /// into.
        /// </summary>
        private const string PORTA_ENTERPRISE_PADRAO = "9988";
        private const string PORTA_REST_PADRAO = "9990";
        private const string PORTA_API_GATEWAY_PADRAO = "80";
        /// <summary>
        /// Starts false; it is a flag for the time while server data is being loaded.
        /// </summary>
        private bool carregandoServidores = false;
        private const int TAMANHO_PADDING_CRIPTOGRAFIA_CERT_PIX = 8192;
        private const string TEXTO_CERTIFICADO_ITAU_CONFIGURADO = "Certificado Já Configurado";
        private const string TEXTO_CHAVE_ITAU_CONFIGURADA = "Chave Já Configurada";
        private const string TEXTO_CERTIFICADO_ITAU_PENDENTE = "Certificado selecionado - pendente de implantação";
        private const string TEXTO_CHAVE_ITAU_PENDENTE = "Chave selecionada - pendente de implantação";
        private AbortableBackgroundWorker worker;

        /// <summary>
        /// Each button can have only one listing in flight. Adding it to the set fails while a
        /// previous click is still running, so a second click returns at once. The finally block
        /// removes the button again, whether the listing succeeded, failed or was cancelled.
        /// </summary>
        private async void listarVersoes(Button botao, string script, TextBox campoVersao, string sistema, bool incluirMaster)
        {
            if (!botoesListandoVersoes.Add(botao))
            {
                return;
            }

            ButtonProgressAssist.SetIsIndeterminate(botao, true);
            ButtonProgressAssist.SetIsIndicatorVisible(botao, true);

            try
            {
                // The await keeps the UI responsive while the script runs; the code after it
                // resumes on the UI thread, so touching campoVersao and opening a window is
                // allowed.
                var versoes = await ListarVersoes.ListarAsync(script);
                // The field's current text is passed trimmed; Owner keeps the dialog above the
                // page's window.
                var janela = new SelecionarVersaoWindow(versoes, campoVersao.Text.Trim(), sistema, incluirMaster)
                {
                    Owner = Window.GetWindow(this)
                };

                // ShowDialog returns a nullable bool, so only an explicit true copies the choice
                // back; closing the dialog leaves the field unchanged.
                var escolheuVersao = janela.ShowDialog() == true;
                if (escolheuVersao)
                {
                    campoVersao.Text = janela.VersaoSelecionada;
                }
            }
            catch (ListarVersoesException erro)
            {
                Dialogo.Show(Window.GetWindow(this), erro.Message, "Listar versões - " + sistema,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception erro)
            {
                GravarLog.LogToFile("Falha ao listar versões de " + sistema + "\n" + ObterStackTraceCompleta.Obter(erro));
                Dialogo.Show(Window.GetWindow(this), "Falha ao listar as versões. Um log sobre o erro foi gerado.", "Listar versões - " + sistema,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ButtonProgressAssist.SetIsIndicatorVisible(botao, false);
                botoesListandoVersoes.Remove(botao);
            }
        }

        /// <summary>
        /// The password is optional; only host, database name and user are required. The Windows
        /// test always runs, and the Linux test only when the Linux server option is checked.
        /// </summary>
        private async void btnTestarConexaoBanco_Click(object sender, RoutedEventArgs e)
        {
            var host = txtHostBanco.Text.Trim();
            var nomeBanco = txtNomeBanco.Text.Trim();
            var usuario = txtUsuarioBanco.Text.Trim();
            var senha = txtSenhaBanco.Password.Trim();

            // Old results are hidden first so a new attempt never shows stale status next to fresh
            // input.
            ocultarResultadosConexaoBanco();

            if (host == "" || nomeBanco == "" || usuario == "")
            {
                mostrarResultadoTeste(statusConexaoBancoWindows, new ResultadoTesteConexao(
                    SituacaoTesteConexao.Falha,
                    "Informe host, nome do banco e usuário para testar a conexão."));
                return;
            }

            // The Linux connection data is read on the UI thread, before Task.Run, because it
            // comes from controls.
            DadosConexaoServidorLinux conexaoLinux = chkConfigurarServidorLinux.IsChecked == true
                ? obterConexaoServidorLinuxDaTela()
                : null;

            var testar = new TestarConexaoBanco();

            btnTestarConexaoBanco.IsEnabled = false;
            ButtonProgressAssist.SetIsIndeterminate(btnTestarConexaoBanco, true);
            ButtonProgressAssist.SetIsIndicatorVisible(btnTestarConexaoBanco, true);

            try
            {
                // Both tests start together on the thread pool. The Windows result is shown as
                // soon as it arrives, even if the Linux test is still running.
                var testeWindows = Task.Run(() => testar.TestarNoWindows(host, nomeBanco, usuario, senha));
                // A completed null task stands in for the skipped Linux test, so the await below
                // works the same in both cases.
                var testeLinux = conexaoLinux == null ? Task.FromResult<ResultadoTesteConexao>(null) : Task.Run(() => testar.TestarNoServidorLinux(conexaoLinux, host));

                mostrarResultadoTeste(statusConexaoBancoWindows, await testeWindows);

                var resultadoLinux = await testeLinux;
                // A null result means the Linux test did not run, and its status border stays
                // hidden.
                if (resultadoLinux != null)
                {
                    mostrarResultadoTeste(statusConexaoBancoLinux, resultadoLinux);
                }
            }
            catch (Exception erro)
            {
                GravarLog.LogToFile("Falha ao testar a conexão com o banco\n" + ObterStackTraceCompleta.Obter(erro));
                mostrarResultadoTeste(statusConexaoBancoWindows, new ResultadoTesteConexao(
                    SituacaoTesteConexao.Falha, erro.Message));
            }
            finally
            {
                ButtonProgressAssist.SetIsIndicatorVisible(btnTestarConexaoBanco, false);
                btnTestarConexaoBanco.IsEnabled = true;
            }
        }

        /// <summary>
        /// Builds the Linux connection from the screen, taking the saved host only to decide
        /// whether the saved SSH host fingerprint still applies.
        /// </summary>
        private DadosConexaoServidorLinux obterConexaoServidorLinuxDaTela()
        {
            // Each null-conditional step yields null when the saved configuration lacks a level,
            // and a null saved host never equals the typed host.
            var psAcessos = ConfiguracoesInstalacao?.Properties["acessos"]?.Value as PSObject;
            var psServidorLinux = psAcessos?.Properties["servidorLinux"]?.Value as PSObject;
            var hostSalvo = psServidorLinux?.Properties["host"]?.Value as string;

            var hostTela = txtHostServidorLinux.Text.Trim();

            return new DadosConexaoServidorLinux
            {
                TipoConexao = chkUsarConexaoWSL.IsChecked == true ? TipoConexaoLinux.WSL : TipoConexaoLinux.SSH,
                Host = hostTela,
                Usuario = txtUsuarioServidorLinux.Text.Trim(),
                Senha = txtSenhaServidorLinux.Password.Trim(),
                FingerprintHostSsh = string.Equals(hostSalvo, hostTela, StringComparison.OrdinalIgnoreCase)
                    ? psServidorLinux?.Properties["fingerprintHostSsh"]?.Value as string
                    : null,
            };
        }

        /// <summary>
        /// Replaces whatever the border held with an icon and a message coloured by the result.
        /// Sucesso and Aviso have their own styles, and every other situation falls to the error
        /// style. FindResource throws if a resource key is missing.
        /// </summary>
        private void mostrarResultadoTeste(Border destino, ResultadoTesteConexao resultado)
        {
            string recurso;
            string recursoFundo;
            PackIconKind icone;

            switch (resultado.Situacao)
            {
                case SituacaoTesteConexao.Sucesso:
                    recurso = "Sucesso";
                    recursoFundo = "SucessoFundo";
                    icone = PackIconKind.CheckCircle;
                    break;
                case SituacaoTesteConexao.Aviso:
                    recurso = "MuLaranja";
                    recursoFundo = "AvisoFundo";
                    icone = PackIconKind.AlertOutline;
                    break;
                default:
                    recurso = "Erro";
                    recursoFundo = "ErroFundo";
                    icone = PackIconKind.AlertCircle;
                    break;
            }

            var texto = new TextBlock
            {
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 760,
                Foreground = (Brush)FindResource("Neutro800"),
            };

            // The border's Tag supplies the bold label that prefixes the message.
            texto.Inlines.Add(new Run(destino.Tag + ": ")
            {
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource(recurso),
            });
            texto.Inlines.Add(new Run(resultado.Mensagem));

            var conteudo = new DockPanel();
            var iconeResultado = new PackIcon
            {
                Kind = icone,
                Width = 18,
                Height = 18,
                Margin = new Thickness(0, 0, 8, 0),
                Foreground = (Brush)FindResource(recurso),
            };
            DockPanel.SetDock(iconeResultado, Dock.Left);
            conteudo.Children.Add(iconeResultado);
            // The text is added last, so with the DockPanel's default last-child fill it takes the
            // width left of the icon.
            conteudo.Children.Add(texto);

            destino.Background = (Brush)FindResource(recursoFundo);
            destino.Child = conteudo;
            destino.Visibility = Visibility.Visible;
        }

        private void ocultarResultadosConexaoBanco()
        {
            statusConexaoBancoWindows.Visibility = Visibility.Collapsed;
            statusConexaoBancoLinux.Visibility = Visibility.Collapsed;
        }

        private void campoConexaoBanco_Alterado(object sender, RoutedEventArgs e)
        {
            // Either status border may not be assigned yet when a field raises this event while
            // the page is still being built.
            if (statusConexaoBancoWindows == null || statusConexaoBancoLinux == null)
            {
                return;
            }

            ocultarResultadosConexaoBanco();
        }

        private void salvarPelaTela(Button botao)
        {
            // An invalid Pix Enterprise configuration stops the save before the button or cursor
            // change.
            if (!validarConfiguracaoPixEnterprise())
            {
                return;
            }

            botao.IsEnabled = false;
            // Mostra o cursor de espera já no clique, inclusive sobre as janelas filhas da tela.
            Mouse.OverrideCursor = Cursors.Wait;
            // Flushes pending rendering at Render priority so the disabled button and wait cursor
            // appear before the synchronous save blocks the UI thread.
            Dispatcher.Invoke(() => { }, DispatcherPriority.Render);

            try
            {
                // Certificate files are written before the settings.
                salvarArquivosCertificadoPixEnterprise();
                salvarConfiguracoes();

                // If temporary certificate files remain after saving, the Pix certificate display
                // is switched to the pending state.
                if (existemArquivosTemporariosCertificadosPix())
                {
                    atualizarExibicaoCertificadosPixPendentes();
                }

                snackbarMensagens.MessageQueue.Enqueue(
                    "Configurações salvas às " + DateTime.Now.ToString("HH:mm"));
            }
            catch (Exception erro)
            {
                GravarLog.LogToFile("Falha ao salvar as configurações\n" + ObterStackTraceCompleta.Obter(erro));
                Dialogo.Show(Window.GetWindow(this),
                    "Não foi possível salvar as configurações. Um log sobre o erro foi gerado.\n\n" + erro.Message,
                    "Salvar configurações", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Cursor and button are restored even when saving throws, so the page never stays
                // locked.
                Mouse.OverrideCursor = null;
                botao.IsEnabled = true;
            }
        }
    }
}
