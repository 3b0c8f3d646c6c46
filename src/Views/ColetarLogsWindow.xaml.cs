/*
 * Asks for the start date and the destination ZIP, then runs ColetarLogs.GerarAsync with its
 * progress shown in the window. While it runs, Cancelar and closing the window stop the
 * collection; otherwise Cancelar closes the window. At the end it shows how many files went in and
 * how many warnings LEIAME.md lists. When the caller's factory gives no collector (the password,
 * error and wait screens), one is built from the saved configuration read with the password,
 * without a Linux connection.
 */
using System;
using System.Management.Automation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;

namespace SelsaTro.Views
{
    internal partial class ColetarLogsWindow : Window
    {
        private readonly Func<ColetarLogs> criar;
        private readonly string senha;
        private readonly Func<string> logImplantacao;
        /// <summary>
        /// Not null only while a collection runs.
        /// </summary>
        private CancellationTokenSource cancelamento;

        private ColetarLogsWindow(Func<ColetarLogs> criar, string senha, Func<string> logImplantacao)
        {
            InitializeComponent();
            this.criar = criar;
            this.senha = senha;
            this.logImplantacao = logImplantacao;
            dataInicio.SelectedDate = DateTime.Today.AddDays(-7);
            Closed += (s, e) => cancelamento?.Cancel();
        }

        internal static void Abrir(Window dono, Func<ColetarLogs> criar, string senha, Func<string> logImplantacao)
        {
            new ColetarLogsWindow(criar, senha, logImplantacao) { Owner = dono }.ShowDialog();
        }

        private async void btnGerar_Click(object sender, RoutedEventArgs e)
        {
            var dialogo = new SaveFileDialog
            {
                Title = "Salvar pacote de logs",
                FileName = $"logs-{DateTime.Now:yyyy-MM-dd-HH-mm}.zip",
                DefaultExt = ".zip",
                Filter = "Arquivo ZIP (*.zip)|*.zip"
            };
            if (!dialogo.ShowDialog(this).GetValueOrDefault())
                return;

            var desde = new DateTimeOffset(dataInicio.SelectedDate ?? DateTime.Today);
            // The factory and the deployment log read the calling page, so they run here, on the
            // UI thread; reading the saved configuration and the collection run in the background.
            var coleta = criar?.Invoke();
            var log = logImplantacao?.Invoke();
            var progresso = new Progress<string>(texto => lblProgresso.Text = texto);
            cancelamento = new CancellationTokenSource();
            var token = cancelamento.Token;
            btnGerar.IsEnabled = dataInicio.IsEnabled = false;
            barraProgresso.Visibility = Visibility.Visible;
            lblResultado.Text = "";
            try
            {
                var (arquivos, avisos) = await Task.Run(() => (coleta ?? criarComConfiguracaoSalva())
                    .GerarAsync(dialogo.FileName, desde, log, progresso, token));
                lblResultado.Text = $"{arquivos} arquivo(s) no pacote {dialogo.FileName}. " +
                    (avisos == 0 ? "Nenhum aviso de coleta." : $"{avisos} aviso(s) de coleta, listados em LEIAME.md.");
            }
            catch (OperationCanceledException)
            {
                lblResultado.Text = "Coleta cancelada.";
            }
            catch (Exception ex)
            {
                GravarLog.LogToFile("Falha ao coletar logs. " + ObterStackTraceCompleta.Obter(ex));
                lblResultado.Text = "Não foi possível gerar o pacote de logs. Um log sobre o erro foi gerado.";
            }
            finally
            {
                cancelamento = null;
                btnGerar.IsEnabled = dataInicio.IsEnabled = true;
                barraProgresso.Visibility = Visibility.Collapsed;
                lblProgresso.Text = "";
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (cancelamento != null)
                cancelamento.Cancel();
            else
                Close();
        }

        /// <summary>
        /// A configuration that cannot be read (missing file, wrong or no password) leaves only the
        /// Windows logs and the deployment log to collect.
        /// </summary>
        private ColetarLogs criarComConfiguracaoSalva()
        {
            var configuracoesAtualizador = new ConfiguracoesAtualizador();
            PSObject configuracoes = null;
            try
            {
                configuracoes = new ObterConfiguracoes().obter(configuracoesAtualizador.enderecoScriptConfiguracoes(),
                    configuracoesAtualizador.enderecoArquivoConfiguracao(), senha);
            }
            catch (Exception ex)
            {
                GravarLog.LogToFile("Coleta de logs sem a configuração salva. " + ObterStackTraceCompleta.Obter(ex));
            }
            return new ColetarLogs(configuracoes, null, senha);
        }
    }
}
