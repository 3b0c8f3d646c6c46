/*
 * Shows the recent log output of one container in a read-only text box and keeps it current.
 * carregar fetches the selected number of lines through docker.ObterLogsAsync and caches the raw
 * text in logs. It redraws only when that text changed. exibir applies the line filter to the
 * cached text, so typing a filter never starts a new fetch. While Acompanhar is checked, a
 * DispatcherTimer reruns carregar every three seconds, and the carregando flag stops ticks, button
 * clicks and option changes from overlapping.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using SelsaTro.Comum;

namespace SelsaTro.Views
{
    public partial class LogsContainerWindow : System.Windows.Window
    {
        private readonly CasosDeUso.ServidorLinux.DockerServidorLinux docker;
        private readonly CasosDeUso.ServidorLinux.ContainerDocker container;
        private readonly DispatcherTimer temporizador = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        /// <summary>
        /// Raw text from the last successful fetch, before filtering. It starts empty, so the first
        /// non-empty result always counts as a change and is drawn.
        /// </summary>
        private string logs = "";
        /// <summary>
        /// Guards against reentry. Each await yields to the dispatcher, so a tick or click can
        /// arrive while a fetch is still pending. Everything runs on the UI thread, so a plain bool
        /// is enough.
        /// </summary>
        private bool carregando;

        public LogsContainerWindow(CasosDeUso.ServidorLinux.DockerServidorLinux docker, CasosDeUso.ServidorLinux.ContainerDocker container)
        {
            InitializeComponent();
            this.docker = docker;
            this.container = container;
            Title = "Logs · " + container.Nome;
            lblTitulo.Text = container.Nome;
            lblDetalhe.Text = container.Imagem + " · " + container.IdCurto;
            // The handler is attached here, but the timer only starts in atualizarAcompanhamento,
            // and only when the box is checked.
            temporizador.Tick += async (s, e) => await carregar();
        }

        private async void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            await carregar();
            // The first load finishes before the timer can start, so a tick cannot race the
            // initial fetch.
            atualizarAcompanhamento();
        }

        private void Window_Closed(object sender, EventArgs e) => temporizador.Stop();

        private async void btnAtualizar_Click(object sender, System.Windows.RoutedEventArgs e) => await carregar();

        private async void opcao_Alterada(object sender, System.Windows.RoutedEventArgs e)
        {
            // XAML sets SelectedIndex on cmbLinhas, which raises SelectionChanged inside
            // InitializeComponent, before docker is assigned. The IsLoaded check skips those early
            // calls, and Window_Loaded does the first load.
            if (IsLoaded) await carregar();
        }

        private void chkAcompanhar_Alterado(object sender, System.Windows.RoutedEventArgs e) => atualizarAcompanhamento();

        private void atualizarAcompanhamento()
        {
            if (chkAcompanhar.IsChecked == true) temporizador.Start();
            else temporizador.Stop();
        }

        private void txtFiltro_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) => exibir(false);

        private void btnCopiar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Copies the selection if there is one, otherwise the whole displayed text, which is
            // already filtered.
            var texto = txtLogs.SelectionLength > 0 ? txtLogs.SelectedText : txtLogs.Text;
            if (!ClipboardHelper.TentarCopiarTexto(texto))
                Dialogo.Show(this, "Não foi possível copiar para a área de transferência.", "Copiar", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private async System.Threading.Tasks.Task carregar()
        {
            // A request made while a fetch is running is dropped, not queued. A later tick or
            // click uses the current options.
            if (carregando) return;
            carregando = true;
            btnAtualizar.IsEnabled = false;
            try
            {
                // Reads the count from the selected item's Content string, e.g. "500" gives 500.
                var linhas = int.Parse((string)((System.Windows.Controls.ComboBoxItem)cmbLinhas.SelectedItem).Content);
                var texto = await docker.ObterLogsAsync(container, linhas, chkHorario.IsChecked == true);
                // Skipping the redraw when nothing changed keeps the user's scroll position and
                // selection across ticks.
                if (texto != logs)
                {
                    logs = texto;
                    exibir(chkAcompanhar.IsChecked == true);
                }
                // The time is refreshed on every successful fetch, even when the text is
                // unchanged.
                lblDetalhe.Text = $"{container.Imagem} · {container.IdCurto} · atualizado às {DateTime.Now:HH:mm:ss}";
            }
            catch (Exception ex)
            {
                // An AggregateException is flattened and its first inner message is shown, instead
                // of the generic wrapper text.
                lblDetalhe.Text = "Não foi possível ler os logs: " + (ex is AggregateException ae ? ae.Flatten().InnerException.Message : ex.Message);
            }
            finally
            {
                // Runs on failure too, so one failed fetch does not block every later load.
                carregando = false;
                btnAtualizar.IsEnabled = true;
            }
        }

        private void exibir(bool rolarParaOFim)
        {
            var filtro = txtFiltro.Text.Trim();
            // Keeps lines that contain the filter, ignoring case, and rejoins them with "\n". For
            // example, the filter "erro" keeps "ERRO: timeout" and drops "ok".
            var texto = filtro == "" ? logs : string.Join("\n", logs.Split('\n').Where(l => l.IndexOf(filtro, StringComparison.OrdinalIgnoreCase) >= 0));
            // Assigning Text resets the scroll, so the offset is saved first and restored
            // afterwards when not following the end.
            var posicao = txtLogs.VerticalOffset;
            txtLogs.Text = texto;
            if (rolarParaOFim) txtLogs.ScrollToEnd();
            else txtLogs.ScrollToVerticalOffset(posicao);
        }
    }
}
