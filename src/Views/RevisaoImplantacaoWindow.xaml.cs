/*
 * Shows a confirmation window before deployment, filled by an async query that the caller
 * supplies. After the query it lists the selected systems by group, the other actions, the systems
 * left out (split into Windows and Linux) and which restarts to expect. Confirmar is enabled only
 * after a successful load, so DialogResult is true only when the review exists, and Revisao hands
 * that review back to the caller. Closing the window cancels the pending query through a token
 * that the window owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SelsaTro.CasosDeUso;

namespace SelsaTro.Views
{
    public partial class RevisaoImplantacaoWindow : Window
    {
        /// <summary>
        /// Filtered out of the main list by Chave, ignoring case.
        /// </summary>
        private static readonly HashSet<string> chavesOcultas = new(StringComparer.OrdinalIgnoreCase)
        {
            "segurancaWeb",
            "resourceServer",
            "authServer",
            "wcf",
            "fenixWrapper",
            "releaseWeb",
            "whatsappBot"
        };

        /// <summary>
        /// Filtered out of the omitted lists by display name as a whole string, so each spacing
        /// variant is listed.
        /// </summary>
        private static readonly HashSet<string> nomesOcultos = new(StringComparer.OrdinalIgnoreCase)
        {
            "Segurança Web",
            "Resource Server",
            "ResourceServer",
            "Auth Server",
            "AuthServer",
            "WCF",
            "FenixWrapper",
            "ReleaseWeb",
            "MU WhatsApp Bot",
            "WhatsAppBot"
        };

        private readonly string modo;
        /// <summary>
        /// Cancelled and disposed when the window closes.
        /// </summary>
        private readonly CancellationTokenSource cancelamento = new CancellationTokenSource();

        public RevisaoImplantacao Revisao { get; private set; }

        public RevisaoImplantacaoWindow(bool somenteLinux, Func<CancellationToken, Task<RevisaoImplantacao>> consultar)
        {
            InitializeComponent();
            modo = somenteLinux ? "Somente Linux" : "Implantação completa";
            txtResumo.Text = modo;
            // The token is captured first because reading Token from a disposed source throws, and
            // the handlers can outlive Closed.
            var token = cancelamento.Token;
            Closed += (_, __) =>
            {
                cancelamento.Cancel();
                cancelamento.Dispose();
            };
            Loaded += async (_, __) =>
            {
                try
                {
                    var resultado = await consultar(token);
                    // The window may have closed while the query was awaited, so the result is
                    // dropped in that case.
                    if (!token.IsCancellationRequested)
                        mostrarRevisao(resultado);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                }
                catch (Exception ex)
                {
                    if (!token.IsCancellationRequested)
                    {
                        // Only the exception type name is logged.
                        GravarLog.LogToFile("Falha ao montar a revisão da implantação. Tipo=" + ex.GetType().Name);
                        txtEstado.Text = "Não foi possível montar a revisão. Confira se os scripts de implantação estão atualizados e tente novamente.";
                    }
                }
                finally
                {
                    // The progress bar hides in every outcome, and Confirmar stays disabled after
                    // a failure or cancellation.
                    progresso.Visibility = Visibility.Collapsed;
                }
            };
        }

        private void mostrarRevisao(RevisaoImplantacao resultado)
        {
            // Kept for the caller to read after confirmation.
            Revisao = resultado;
            var principais = resultado.Linhas.Where(linha => !chavesOcultas.Contains(linha.Chave)).ToList();
            var foraLinux = resultado.ForaDaExecucaoLinux.Where(nome => !nomesOcultos.Contains(nome)).ToList();
            // The Windows omissions are the general omissions minus the Linux ones. Except
            // compares case-sensitively, unlike the hidden filter. For example, {A, B, L} minus
            // {L} gives foraWindows {A, B}, foraLinux {L} and totalFora 3.
            var foraWindows = resultado.ForaDaExecucao.Except(resultado.ForaDaExecucaoLinux).Where(nome => !nomesOcultos.Contains(nome)).ToList();
            var totalFora = foraWindows.Count + foraLinux.Count;
            txtResumo.Text = principais.Count == 1 ? modo + " · 1 sistema" : $"{modo} · {principais.Count} sistemas";
            txtRequisitoLinux.Text = resultado.LinuxConfigurado
                ? "Os sistemas do Servidor Linux só são configurados quando o servidor e o respectivo sistema estão habilitados."
                : "O Servidor Linux está desativado. Para incluir os sistemas Linux, habilite Configurar servidor Linux na aba Servidores e selecione os sistemas desejados.";
            txtRequisitoLinux.Visibility = Visibility.Visible;
            // GroupBy keeps first-appearance order, and the XAML binds to the anonymous Nome and
            // Linhas.
            sistemas.ItemsSource = principais.GroupBy(linha => linha.Grupo)
                .Select(grupo => new { Nome = grupo.Key == "Linux" ? "Servidor Linux" : grupo.Key, Linhas = grupo.ToList() })
                .ToList();
            // The empty-state message appears only when no main system remains after filtering.
            txtEstado.Visibility = principais.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            txtEstado.Text = "Nenhum sistema principal selecionado para este modo.";
            txtAviso.Text = resultado.Aviso;
            txtAviso.Visibility = string.IsNullOrEmpty(resultado.Aviso) ? Visibility.Collapsed : Visibility.Visible;
            acoes.ItemsSource = resultado.Acoes;
            outrasAcoes.Visibility = resultado.Acoes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            sistemasWindowsOmitidos.ItemsSource = foraWindows;
            sistemasLinuxOmitidos.ItemsSource = foraLinux;
            txtTituloLinuxOmitidos.Text = $"Servidor Linux ({foraLinux.Count})";
            grupoLinuxOmitidos.Visibility = foraLinux.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            expSistemasOmitidos.Header = $"Sistemas fora desta execução ({totalFora})";
            // Opens on its own only when Linux is not configured and Linux systems were left out,
            // which puts the explanation next to them.
            expSistemasOmitidos.IsExpanded = !resultado.LinuxConfigurado && foraLinux.Count > 0;
            foraDaExecucao.Visibility = totalFora > 0 ? Visibility.Visible : Visibility.Collapsed;
            mostrarImpacto(resultado);
            // This is the only place that enables confirmation.
            btnConfirmar.IsEnabled = true;
        }

        private void mostrarImpacto(RevisaoImplantacao resultado)
        {
            // The impact panel stays collapsed when nothing restarts.
            if (!resultado.ReiniciaIis && !resultado.ReiniciaLinux)
                return;

            avisoImpacto.Visibility = Visibility.Visible;
            if (resultado.ReiniciaIis && resultado.ReiniciaLinux)
            {
                txtTituloImpacto.Text = "O IIS será interrompido e serviços Linux podem reiniciar";
                txtImpacto.Text = "Sites e contêineres podem ficar temporariamente indisponíveis.";
            }
            else if (resultado.ReiniciaIis)
            {
                txtTituloImpacto.Text = "O IIS será interrompido";
                txtImpacto.Text = "Os sites podem ficar temporariamente indisponíveis.";
            }
            else
            {
                txtTituloImpacto.Text = "Os serviços Linux podem reiniciar";
                txtImpacto.Text = "Os contêineres atualizados podem ficar temporariamente indisponíveis.";
            }
        }

        private void btnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, while the Cancel button's IsCancel gives
            // false.
            DialogResult = true;
        }
    }
}
