/*
 * A WPF window that shows the execution log of a set of steps: a filterable list of steps on one
 * side and, in a text box, either the full log or the log of a single step. The handlers are
 * attached to the model's events in Window_Loaded and removed in Window_Closed, and new lines are
 * appended live. In follow mode, the window keeps the current step selected and, once the run has
 * finished with an error, jumps to the failed step. The displayed text can also be saved to a file
 * or copied.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using SelsaTro.Comum;
using Microsoft.Win32;

namespace SelsaTro.Views
{
    public partial class LogExecucaoWindow : Window
    {
        private readonly EtapasExecucao etapas;
        /// <summary>
        /// Ticks once a second so the running step's duration refreshes while no log line arrives.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer relogio = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };

        /// <summary>
        /// Null means the full log is being shown rather than a single step.
        /// </summary>
        private EtapaExecucao etapaExibida;
        /// <summary>
        /// Set around selections made in code so listaEtapas_SelectionChanged ignores them and does
        /// not turn off following.
        /// </summary>
        private bool selecionandoAutomaticamente;
        /// <summary>
        /// Makes the jump to a failed step happen only once per window.
        /// </summary>
        private bool erroJaExibido;

        public LogExecucaoWindow(EtapasExecucao etapas)
        {
            InitializeComponent();
            this.etapas = etapas;
            DataContext = etapas;
            var listaEtapasVisivel = (System.Windows.Data.ListCollectionView)
                System.Windows.Data.CollectionViewSource.GetDefaultView(etapas.Etapas);
            // Live filtering on Situacao re-evaluates the filter when a step's state changes.
            // Toggling the checkbox still needs the explicit Refresh in
            // chkOcultarNaoHabilitadas_Alterado.
            listaEtapasVisivel.IsLiveFiltering = true;
            listaEtapasVisivel.LiveFilteringProperties.Add("Situacao");
            listaEtapasVisivel.Filter = item => !(chkOcultarNaoHabilitadas.IsChecked == true
                && ((EtapaExecucao)item).Situacao == SituacaoEtapa.NaoHabilitada);
            listaEtapas.ItemsSource = listaEtapasVisivel;
            relogio.Tick += (s, e) =>
            {
                if (etapas.EtapaAtual != null)
                {
                    etapas.EtapaAtual.AtualizarDuracao();
                }
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without the matching removal in Window_Closed, these handlers would keep the closed
            // window referenced from etapas.
            etapas.LinhaAdicionada += linhaAdicionada;
            etapas.PropertyChanged += etapasAlteradas;
            relogio.Start();
            atualizarAvisoSemEtapas();
            // Falls back to the full log when following is off or no step is running.
            if (!acompanharEtapaAtual())
            {
                exibir(null);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            relogio.Stop();
            etapas.LinhaAdicionada -= linhaAdicionada;
            etapas.PropertyChanged -= etapasAlteradas;
        }

        private void linhaAdicionada(EtapaExecucao etapa, string texto)
        {
            // A line with no step, while following is on and a different step is shown, switches
            // the view to the current step. exibir has then reloaded the text, so appending here
            // would add the line a second time.
            if (etapa == null && etapas.EtapaAtual != null
                && etapaExibida != etapas.EtapaAtual && acompanharEtapaAtual())
            {
                return;
            }
            // The full-log view receives every line; a step view receives only its own lines.
            if (etapaExibida == null || etapaExibida == etapa)
            {
                txtLog.AppendText(texto);
                txtLog.ScrollToEnd();
            }
        }

        private void etapasAlteradas(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            atualizarAvisoSemEtapas();
            atualizarTitulo();
            var etapaComErro = etapas.Etapas.FirstOrDefault(x => x.Situacao == SituacaoEtapa.Erro);
            // Only a finished run that has an error qualifies, and only the first time.
            if (!etapas.Finalizada || erroJaExibido || etapaComErro == null)
            {
                return;
            }
            // erroJaExibido is set only while following, so a finished-with-error notification can
            // still jump later if following is turned back on.
            if (chkAcompanhar.IsChecked == true)
            {
                erroJaExibido = true;
                selecionandoAutomaticamente = true;
                listaEtapas.SelectedItem = etapaComErro;
                listaEtapas.ScrollIntoView(etapaComErro);
                selecionandoAutomaticamente = false;
                exibir(etapaComErro);
            }
        }

        private void atualizarTitulo()
        {
            lblEtapaExibida.Text = etapaExibida == null
                ? "Log completo"
                : etapaExibida.Nome + " · " + etapaExibida.Descricao;
        }

        private void atualizarAvisoSemEtapas()
        {
            var temEtapas = etapas.TemEtapas;
            // The 'no steps' notice appears only after the run has finished, not while steps may
            // still be added.
            lblSemEtapas.Visibility = !temEtapas && etapas.Finalizada ? Visibility.Visible : Visibility.Collapsed;
            chkOcultarNaoHabilitadas.Visibility = temEtapas ? Visibility.Visible : Visibility.Collapsed;
            chkAcompanhar.Visibility = temEtapas ? Visibility.Visible : Visibility.Collapsed;
        }

        private bool acompanharEtapaAtual()
        {
            // For example, with following checked but EtapaAtual null, this returns false and
            // leaves the display unchanged.
            if (chkAcompanhar.IsChecked != true || etapas.EtapaAtual == null)
            {
                return false;
            }
            selecionandoAutomaticamente = true;
            listaEtapas.SelectedItem = etapas.EtapaAtual;
            listaEtapas.ScrollIntoView(etapas.EtapaAtual);
            selecionandoAutomaticamente = false;
            exibir(etapas.EtapaAtual);
            return true;
        }

        private void exibir(EtapaExecucao etapa)
        {
            etapaExibida = etapa;
            atualizarTitulo();
            // The full view reads etapas.LogCompleto, while a step view reads that step's Log
            // buffer.
            txtLog.Text = etapa == null ? etapas.LogCompleto : etapa.Log.ToString();
            btnLogCompleto.Background = etapa == null
                ? (System.Windows.Media.Brush)FindResource("MuAzul50")
                : System.Windows.Media.Brushes.Transparent;
            txtLog.ScrollToEnd();
        }

        private void listaEtapas_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (selecionandoAutomaticamente)
            {
                return;
            }
            if (listaEtapas.SelectedItem is EtapaExecucao etapa)
            {
                // Picking any step other than the running one turns following off; picking the
                // running one keeps it on.
                if (etapa != etapas.EtapaAtual)
                {
                    chkAcompanhar.IsChecked = false;
                }
                exibir(etapa);
            }
        }

        private void btnLogCompleto_Click(object sender, RoutedEventArgs e)
        {
            chkAcompanhar.IsChecked = false;
            // Clearing the selection raises SelectionChanged, but with no EtapaExecucao selected
            // that handler does nothing.
            listaEtapas.SelectedItem = null;
            exibir(null);
        }

        private void chkAcompanhar_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire before the window has loaded; Window_Loaded does the first follow
            // itself.
            if (IsLoaded)
            {
                acompanharEtapaAtual();
            }
        }

        private void chkOcultarNaoHabilitadas_Alterado(object sender, RoutedEventArgs e)
        {
            // Can fire during InitializeComponent, before the constructor has assigned etapas.
            if (etapas == null)
            {
                return;
            }
            var visualizacao = System.Windows.Data.CollectionViewSource.GetDefaultView(etapas.Etapas);
            visualizacao?.Refresh();
        }

        private void btnSalvarLogCompleto_Click(object sender, RoutedEventArgs e)
        {
            // The file name uses the earliest step start found in list order, or now; a start at
            // 14:05 gives a name ending in -14-05.txt.
            var inicio = etapas.Etapas.Select(x => x.Inicio).FirstOrDefault(x => x.HasValue) ?? DateTime.Now;
            var dialogo = new SaveFileDialog
            {
                Title = "Salvar log completo da implantação",
                FileName = string.Format("log-implantacao-{0:yyyy-MM-dd-HH-mm}.txt", inicio),
                DefaultExt = ".txt",
                Filter = "Arquivo de texto (*.txt)|*.txt|Todos os arquivos (*.*)|*.*"
            };
            if (dialogo.ShowDialog(this) != true)
            {
                return;
            }
            try
            {
                // Converts "\n" line breaks to the platform's line ending before writing.
                File.WriteAllText(
                    dialogo.FileName,
                    etapas.LogCompleto.Replace("\n", Environment.NewLine),
                    Encoding.UTF8);
                // Opens Explorer with the saved file selected. Failures here are reported by the
                // same error dialog.
                Process.Start("explorer.exe", "/select,\"" + dialogo.FileName + "\"");
            }
            catch (Exception ex)
            {
                Dialogo.Show(
                    this,
                    "Não foi possível salvar o log: " + ex.Message,
                    "Salvar log completo",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void btnCopiar_Click(object sender, RoutedEventArgs e)
        {
            // Copies the selected text if any; otherwise copies everything currently shown.
            var texto = txtLog.SelectionLength > 0 ? txtLog.SelectedText : txtLog.Text;
            if (!ClipboardHelper.TentarCopiarTexto(texto))
            {
                Dialogo.Show(this, "Não foi possível copiar para a área de transferência.", "Copiar",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
