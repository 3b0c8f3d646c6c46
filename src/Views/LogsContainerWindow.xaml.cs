/*
 * Shows the tail of one container's logs in a read-only text box, refreshed on demand, when an
 * option changes, or every three seconds while follow is checked. Every refresh goes through
 * carregar, which fetches the chosen number of lines, stores the raw text in logs and passes it to
 * exibir; the text filter only reruns exibir over that stored text and never fetches again. The
 * carregando flag keeps timer ticks, button clicks and option changes from running overlapping
 * fetches, and the timer is stopped when the window closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SelsaTro.CasosDeUso.ServidorLinux;

namespace SelsaTro.Views
{
    /// <summary>
    /// Logs de um container (<c>docker logs</c>) dentro do Linux.
    /// Acompanha em tempo real, filtra por texto, mostra em que hora aconteceu
    /// cada linha.
    /// </summary>
    public partial class LogsContainerWindow : Window
    {
        private readonly DockerServidorLinux docker;
        private readonly ContainerDocker container;
        /// <summary>
        /// Ticks only while the follow box is checked; atualizarAcompanhamento is the single place
        /// that starts and stops it.
        /// </summary>
        private readonly DispatcherTimer temporizador = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        /// <summary>
        /// Last unfiltered text fetched; exibir filters from this copy, so typing in the filter box
        /// never causes a fetch.
        /// </summary>
        private string logs = "";
        /// <summary>
        /// True while a fetch is awaited; a second call to carregar in that time returns at once
        /// instead of queuing.
        /// </summary>
        private bool carregando;

        public LogsContainerWindow(DockerServidorLinux docker, ContainerDocker container)
        {
            InitializeComponent();
            this.docker = docker;
            this.container = container;

            Title = "Logs · " + container.Nome;
            lblTitulo.Text = container.Nome;
            lblDetalhe.Text = container.Imagem + " · " + container.IdCurto;

            temporizador.Tick += async (s, e) => await carregar();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await carregar();
            atualizarAcompanhamento();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            temporizador.Stop();
        }

        // --- opções ---------------------------------------------------

        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            await carregar();
        }

        private async void opcao_Alterada(object sender, RoutedEventArgs e)
        {
            // Option events can fire while the XAML is still being set up, before the window is
            // loaded; the first fetch is left to Window_Loaded.
            if (IsLoaded)
            {
                await carregar();
            }
        }

        private void chkAcompanhar_Alterado(object sender, RoutedEventArgs e)
        {
            atualizarAcompanhamento();
        }

        private void atualizarAcompanhamento()
        {
            if (chkAcompanhar.IsChecked == true)
            {
                temporizador.Start();
            }
            else
            {
                temporizador.Stop();
            }
        }

        private void txtFiltro_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            exibir(false);
        }

        private void btnCopiar_Click(object sender, RoutedEventArgs e)
        {
            var texto = txtLogs.SelectionLength > 0 ? txtLogs.SelectedText : txtLogs.Text;
            if (!Comum.ClipboardHelper.TentarCopiarTexto(texto))
            {
                Dialogo.Show(this, "Não foi possível copiar para a área de transferência.", "Copiar",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private async System.Threading.Tasks.Task carregar()
        {
            if (carregando)
            {
                return;
            }
            carregando = true;
            btnAtualizar.IsEnabled = false;

            try
            {
                // The item text is the line count itself, e.g. the default selected item gives
                // 500.
                int linhas = int.Parse((string)((System.Windows.Controls.ComboBoxItem)cmbLinhas.SelectedItem).Content);
                var novos = await docker.ObterLogsAsync(container, linhas, chkHorario.IsChecked == true);

                // Redrawing only when the text changed keeps the scroll position and any selection
                // steady on ticks that bring nothing new.
                if (novos != logs)
                {
                    logs = novos;
                    // In follow mode the view jumps to the end so new lines show; otherwise the
                    // reader's place is kept.
                    exibir(chkAcompanhar.IsChecked == true);
                }

                lblDetalhe.Text = string.Format("{0} · {1} · atualizado às {2:HH:mm:ss}",
                    container.Imagem, container.IdCurto, DateTime.Now);
            }
            catch (Exception ex)
            {
                // An AggregateException is flattened to its first inner message so the label shows
                // the actual cause.
                lblDetalhe.Text = "Não foi possível ler os logs: "
                    + (ex is AggregateException a ? a.Flatten().InnerException.Message : ex.Message);
            }
            finally
            {
                carregando = false;
                btnAtualizar.IsEnabled = true;
            }
        }

        private void exibir(bool rolarParaOFim)
        {
            string filtro = txtFiltro.Text.Trim();
            // Case-insensitive substring match per line, e.g. filter "erro" keeps "ERRO ao
            // conectar"; a blank filter shows the whole text.
            string texto = filtro == ""
                ? logs
                : string.Join("\n", logs.Split('\n')
                    .Where(l => l.IndexOf(filtro, StringComparison.OrdinalIgnoreCase) >= 0));

            // Read before Text is replaced so the same offset can be restored below.
            double posicao = txtLogs.VerticalOffset;
            txtLogs.Text = texto;

            if (rolarParaOFim)
            {
                txtLogs.ScrollToEnd();
            }
            else
            {
                txtLogs.ScrollToVerticalOffset(posicao);
            }
        }
    }
}
