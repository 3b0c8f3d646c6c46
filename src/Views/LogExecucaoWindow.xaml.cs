/*
 * Shows a deployment's log in a RichTextBox, either whole or for one step. Incoming lines are
 * buffered in pendentes and flushed every 150 ms by descarga, which also keeps scrolling until the
 * layout settles. exibir is the single point that switches what is shown: it resets the buffer,
 * the classifier and the document, then reloads the text. Event subscriptions exist only between
 * Loaded and Closed. selecionandoAutomaticamente marks code-driven list selections, so
 * listaEtapas_SelectionChanged ignores them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

namespace SelsaTro.Views
{
    // Log da execução, organizado por etapa.
    public partial class LogExecucaoWindow : Window
    {
        private readonly EtapasExecucao etapas;
        private readonly DispatcherTimer relogio = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private readonly DispatcherTimer descarga = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
        private readonly StringBuilder pendentes = new StringBuilder();
        private readonly Action<Window> abrirColetaDeLogs;
        /// <summary>
        /// Replaced in exibir, so traceback state from the previous text never colours the newly
        /// loaded one.
        /// </summary>
        private ClassificadorLinhasLog classificador = new ClassificadorLinhasLog();
        /// <summary>
        /// Stays true across ticks until ExtentHeight stops changing, because the layout can keep
        /// growing after ScrollToEnd.
        /// </summary>
        private bool rolarAteOFim;
        /// <summary>
        /// -1 never equals a real height, so after a reload at least two scroll passes run.
        /// </summary>
        private double alturaAnterior = -1;
        /// <summary>
        /// Null means the full log is shown.
        /// </summary>
        private EtapaExecucao etapaExibida;
        private bool selecionandoAutomaticamente;
        private bool erroJaExibido;
        private Action<Window> cancelarImplantacao;

        /// <summary>
        /// Sem coleta de logs, o botão Logs fica oculto.
        /// </summary>
        public LogExecucaoWindow(EtapasExecucao etapas) : this(etapas, null)
        {
        }

        internal LogExecucaoWindow(EtapasExecucao etapas, Action<Window> abrirColetaDeLogs)
        {
            InitializeComponent();
            this.etapas = etapas;
            this.abrirColetaDeLogs = abrirColetaDeLogs;
            btnColetarLogs.Visibility = abrirColetaDeLogs == null ? Visibility.Collapsed : Visibility.Visible;
            DataContext = etapas;
            // O filtro precisa entender o ciclo de vida, não apenas a configuração da execução.
            var view = (ListCollectionView)CollectionViewSource.GetDefaultView(etapas.Etapas);
            // Without live filtering, a step whose Situacao changes would only be re-filtered on
            // an explicit Refresh.
            view.IsLiveFiltering = true;
            view.LiveFilteringProperties.Add(nameof(EtapaExecucao.Situacao));
            view.Filter = item => exibirNaLista((EtapaExecucao)item);
            listaEtapas.ItemsSource = view;
            relogio.Tick += (s, e) => etapas.EtapaAtual?.AtualizarDuracao();
            descarga.Tick += (s, e) => descarregarPendentes();
        }

        internal void DefinirCancelamento(Action<Window> cancelar)
        {
            cancelarImplantacao = cancelar;
            // Passing null hides the button again.
            btnCancelarImplantacao.Visibility = cancelar == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void btnCancelarImplantacao_Click(object sender, RoutedEventArgs e) =>
            cancelarImplantacao?.Invoke(this);

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribed in Window_Closed, so etapas stops referencing and updating a closed
            // window.
            etapas.LinhaAdicionada += linhaAdicionada;
            etapas.PropertyChanged += etapasAlteradas;
            relogio.Start();
            descarga.Start();
            atualizarAvisoSemEtapas();
            // Falls back to the full log when following is off, there is no current step, or the
            // current step is filtered out.
            if (!acompanharEtapaAtual())
                exibir(null);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            relogio.Stop();
            descarga.Stop();
            etapas.LinhaAdicionada -= linhaAdicionada;
            etapas.PropertyChanged -= etapasAlteradas;
        }

        private void linhaAdicionada(EtapaExecucao etapa, string texto)
        {
            // A line with no step while the current step is not on screen triggers a jump to it.
            // If the jump happens, exibir has already reloaded the view from that step's own log,
            // so the line is not appended.
            if (etapa == null && etapas.EtapaAtual != null && etapaExibida != etapas.EtapaAtual
                && acompanharEtapaAtual())
                return;

            // Lines of other steps are not shown. The full-log view takes every line.
            if (etapaExibida == null || etapaExibida == etapa)
                pendentes.Append(texto);
        }

        private void descarregarPendentes()
        {
            // Batching per tick means the document is touched at most about seven times a second,
            // however fast lines arrive.
            if (pendentes.Length > 0)
            {
                escreverLinhas(pendentes.ToString());
                pendentes.Clear();
                rolarAteOFim = true;
            }

            // Polling só enquanto houver rolagem a fazer.
            if (rolarAteOFim)
            {
                var height = txtLog.ExtentHeight;
                txtLog.ScrollToEnd();
                // For example, heights -1, 500, 800, 800 give three more passes, and scrolling
                // stops once two readings match.
                rolarAteOFim = height != alturaAnterior;
                alturaAnterior = height;
            }
        }

        private void escreverLinhas(string texto)
        {
            // Appending to the last paragraph keeps successive flushes in one continuous block.
            var paragrafo = txtLog.Document.Blocks.LastBlock as Paragraph;
            if (paragrafo == null)
            {
                paragrafo = new Paragraph();
                txtLog.Document.Blocks.Add(paragrafo);
            }
            // Cada run do documento é um objeto WPF. Logs e tracebacks podem ter
            // milhares de linhas; copiamos apenas fronteiras de nível.
            var trecho = new StringBuilder();
            var nivelTrecho = NivelLog.Info;
            // Empty pieces, including the one after a trailing newline, are skipped, and each kept
            // line gets its '\n' back.
            foreach (var linha in texto.Split('\n'))
            {
                if (linha.Length == 0)
                    continue;
                var nivel = classificador.Classificar(linha);
                // Consecutive lines of the same level share a Run. Three info lines, two error
                // lines and one info line become three Runs.
                if (trecho.Length > 0 && nivel != nivelTrecho)
                {
                    paragrafo.Inlines.Add(new Run(trecho.ToString()) { Foreground = corDoNivel(nivelTrecho) });
                    trecho.Clear();
                }
                nivelTrecho = nivel;
                trecho.Append(linha).Append('\n');
            }
            if (trecho.Length > 0)
                paragrafo.Inlines.Add(new Run(trecho.ToString()) { Foreground = corDoNivel(nivelTrecho) });
        }

        private Brush corDoNivel(NivelLog nivel)
        {
            switch (nivel)
            {
                case NivelLog.Sucesso: return (Brush)FindResource("LogSucesso");
                case NivelLog.Aviso: return (Brush)FindResource("LogAviso");
                case NivelLog.Erro: return (Brush)FindResource("LogErro");
                default: return (Brush)FindResource("LogInfo");
            }
        }

        /// <summary>
        /// Read from the source logs, not from the RichTextBox, so it includes lines not yet
        /// flushed.
        /// </summary>
        private string textoExibido => etapaExibida != null ? etapaExibida.Log.ToString() : etapas.LogCompleto;

        private void etapasAlteradas(object sender, PropertyChangedEventArgs e)
        {
            atualizarAvisoSemEtapas();
            atualizarTitulo();

            // Exibe o log da etapa que falhou apenas uma vez, mas mantém a
            // navegação livre nas etapas e na visão geral posteriormente.
            var etapaComErro = etapas.Etapas.FirstOrDefault(x => x.Situacao == SituacaoEtapa.Erro);
            // Jumps only once, only after the deployment finishes, and only while following is on,
            // so the user's later navigation is not overridden.
            if (etapas.Finalizada && !erroJaExibido && etapaComErro != null
                && (chkAcompanhar.IsChecked ?? false))
            {
                erroJaExibido = true;
                // Setting SelectedItem raises SelectionChanged. The flag keeps that handler from
                // unchecking chkAcompanhar and from calling exibir a second time.
                selecionandoAutomaticamente = true;
                listaEtapas.SelectedItem = etapaComErro;
                listaEtapas.ScrollIntoView(etapaComErro);
                selecionandoAutomaticamente = false;
                exibir(etapaComErro);
            }
        }

        private void atualizarTitulo() =>
            lblEtapaExibida.Text = etapaExibida == null
                ? "Log completo"
                : etapaExibida.Nome + " · " + etapaExibida.Descricao;

        // Sem progresso estruturado para detalhar, informa o motivo sem ocupar
        // espaço durante uma execução normal.
        private void atualizarAvisoSemEtapas()
        {
            var existem = etapas.TemEtapas;
            // The notice appears only once the run has finished with no steps, not while steps may
            // still arrive.
            lblSemEtapas.Visibility = !existem && etapas.Finalizada
                ? Visibility.Visible
                : Visibility.Collapsed;
            chkOcultarNaoHabilitadas.Visibility = existem ? Visibility.Visible : Visibility.Collapsed;
            chkAcompanhar.Visibility = existem ? Visibility.Visible : Visibility.Collapsed;
        }

        private bool acompanharEtapaAtual()
        {
            var etapa = etapas.EtapaAtual;
            if (!(chkAcompanhar.IsChecked ?? false) || etapa == null || !exibirNaLista(etapa))
                return false;

            selecionandoAutomaticamente = true;
            listaEtapas.SelectedItem = etapa;
            listaEtapas.ScrollIntoView(etapa);
            selecionandoAutomaticamente = false;
            exibir(etapa);
            return true;
        }

        private bool exibirNaLista(EtapaExecucao etapa) =>
            !etapa.LegadoDesabilitado
            && (!(chkOcultarNaoHabilitadas.IsChecked ?? false) || etapa.Situacao != SituacaoEtapa.NaoHabilitada);

        private void exibir(EtapaExecucao etapa)
        {
            etapaExibida = etapa;
            atualizarTitulo();

            // A troca da origem descarta a tela completa e recarrega apenas a etapa
            // escolhida.
            pendentes.Clear();
            classificador = new ClassificadorLinhasLog();
            txtLog.Document.Blocks.Clear();
            // Without zero padding, the document's default page padding would indent the log.
            txtLog.Document.PagePadding = new Thickness(0);
            escreverLinhas(textoExibido);
            // Highlights the full-log button only while that view is active.
            btnLogCompleto.Background = etapa == null
                ? (Brush)FindResource("MuAzul50")
                : Brushes.Transparent;
            rolarAteOFim = true;
            alturaAnterior = -1;
        }

        private void listaEtapas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selecionandoAutomaticamente || !(listaEtapas.SelectedItem is EtapaExecucao etapa))
                return;
            // Picking any other step stops following, so the next current-step line doesn't pull
            // the view away.
            if (etapa != etapas.EtapaAtual)
                chkAcompanhar.IsChecked = false;
            exibir(etapa);
        }

        private void btnLogCompleto_Click(object sender, RoutedEventArgs e)
        {
            chkAcompanhar.IsChecked = false;
            // Clearing the selection raises SelectionChanged, which ignores a null item, so exibir
            // runs only once here.
            listaEtapas.SelectedItem = null;
            exibir(null);
        }

        private void chkAcompanhar_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox starts checked in XAML, so this fires during InitializeComponent,
            // before etapas is set or the window is loaded.
            if (IsLoaded)
                acompanharEtapaAtual();
        }

        private void chkOcultarNaoHabilitadas_Alterado(object sender, RoutedEventArgs e)
        {
            // O XAML alterna este controle durante a montagem; ignora até haver dados.
            if (etapas == null)
                return;

            // The filter reads this checkbox, which live filtering does not watch, so the view has
            // to be re-filtered by hand.
            CollectionViewSource.GetDefaultView(etapas.Etapas)?.Refresh();
        }

        private void btnColetarLogs_Click(object sender, RoutedEventArgs e) =>
            abrirColetaDeLogs(this);

        // Exportação explícita para análise externa. O conteúdo é o log
        // completo da implantação atual, não apenas a etapa selecionada.
        private void btnSalvarLogImplantacao_Click(object sender, RoutedEventArgs e)
        {
            // Names the file after the first step that has a start time, or the current time if
            // none does, formatted as yyyy-MM-dd-HH-mm.
            var inicio = etapas.Etapas.Select(x => x.Inicio).FirstOrDefault(x => x.HasValue) ?? DateTime.Now;
            var dialogo = new SaveFileDialog
            {
                Title = "Salvar log da implantação em TXT",
                FileName = $"log-implantacao-{inicio:yyyy-MM-dd-HH-mm}.txt",
                DefaultExt = ".txt",
                Filter = "Arquivo de texto (*.txt)|*.txt|Todos os arquivos (*.*)|*.*"
            };
            if (!dialogo.ShowDialog(this).GetValueOrDefault())
                return;

            try
            {
                System.IO.File.WriteAllText(
                    dialogo.FileName,
                    etapas.LogCompleto.Replace("\n", Environment.NewLine),
                    Encoding.UTF8);
                // Opens Explorer with the saved file selected. A failure here is reported through
                // the same message as a failed write.
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + dialogo.FileName + "\"");
            }
            catch (Exception ex)
            {
                Dialogo.Show(this, "Não foi possível salvar o log: " + ex.Message,
                    "Salvar log da implantação", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnCopiar_Click(object sender, RoutedEventArgs e)
        {
            // Copies the selection if there is one, otherwise the whole text of the current view.
            if (!Comum.ClipboardHelper.TentarCopiarTexto(txtLog.Selection.IsEmpty ? textoExibido : txtLog.Selection.Text))
                Dialogo.Show(this, "Não foi possível copiar para a área de transferência.",
                    "Copiar", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
