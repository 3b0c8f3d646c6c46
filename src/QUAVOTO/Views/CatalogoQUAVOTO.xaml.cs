/*
 * A WPF window that keeps a list of stations: it loads them from Registros, shows them in a grid,
 * and lets the user add, remove, save, or find them by scanning the selected subnets. The
 * constructor reads the preferred IP and the routes from NetworkBrowser, pre-selects the route
 * that matches the preferred network, and loads the stations. A scan runs on a worker task that
 * only fills EstacoesEncontradas. A continuation on the UI thread then merges those results
 * through AdicionaEstacaoCallBack, which skips IPs already listed. Removals wait in
 * EstacoesParaRemoverAoSalvar until save, and ExistemAlteracoesNaoSalvas drives the prompt shown
 * on close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using SelsaTro.Comum;
using SelsaTro.QUAVOTO.MLib;
using SelsaTro.QUAVOTO.Modelos;
using SelsaTro.QUAVOTO.Views.Modelos;

namespace SelsaTro.QUAVOTO.Views
{
    /// <summary>
    /// Lógica interna para CatalogoQUAVOTO.xaml
    /// </summary>
    public partial class CatalogoQUAVOTO : Window
    {
        /// <summary>
        /// This is a display projection (IP and name) of Estacoes, which holds the real data;
        /// AtualizarGridEstacoes rebuilds it after every change.
        /// </summary>
        public ObservableCollection<EstacaoDataGridItem> EstacoesGrid { get; set; }
        public List<Estacao> Estacoes { get; set; }
        public ObservableCollection<RegistroDeRota> Rotas { get; set; }

        public bool FechadoPeloUsuario { get; set; }
        public bool ExistemAlteracoesNaoSalvas { get; set; }

        public List<Estacao> EstacoesEncontradas = new List<Estacao>();
        public List<Estacao> EstacoesParaRemoverAoSalvar = new List<Estacao>();

        /// <summary>
        /// btnFechar_Click sets this while a scan is running. The worker checks it before each
        /// subnet and each host, and the continuation resets it so the next scan can run.
        /// </summary>
        private bool interromperProcessamento = false;

        public CatalogoQUAVOTO()
        {
            InitializeComponent();

            // The progress row starts collapsed and is only sized while a scan runs.
            rdProgressPanel.Height = new GridLength(0);

            NetworkBrowser.Init();
            RegistroDeIP rip = NetworkBrowser.IPPreferencial();
            var cidr = IpHelpers.MaskToCidr(rip.mascara.ToString());
            edTimeout.Text = NetworkBrowser.timeoutAtual.ToString();
            edRetentativas.Text = NetworkBrowser.retentativasAtual.ToString();
            lbIpPreferencial.Content = $"IP preferencial: {rip.ip}/{cidr}";
            var seg = new IPSegment(rip.ip.ToString(), rip.mascara.ToString());
            lbRedePreferencial.Content = $"Rede preferencial: {IpHelpers.ToIpString(seg.NetworkAddress)}/{cidr}";

            Rotas = new ObservableCollection<RegistroDeRota>();
            foreach (var item in NetworkBrowser.Rotas)
            {
                // Only routes that pass DestinoValido are listed. The one whose destination equals
                // the preferred network address starts selected, so a default scan covers the
                // local network.
                if (NetworkBrowser.DestinoValido(item.destino, item.mascara))
                {
                    if (item.destino.ToString() == IpHelpers.ToIpString(seg.NetworkAddress))
                        item.selecionado = true;
                    Rotas.Add(item);
                }
            }

            // The window is the binding source, so the XAML bindings resolve to Rotas and
            // EstacoesGrid.
            dgOutrasRotas.DataContext = this;

            Estacoes = Registros.CarregaEstacoes();
            AtualizarGridEstacoes();
            dgEstacoes.DataContext = this;
        }

        private void AtualizarGridEstacoes()
        {
            // The collection is created once, on the first call before DataContext is set, and is
            // then cleared and refilled rather than replaced. The bound grid sees changes through
            // collection notifications, because the property itself raises no change event.
            EstacoesGrid = EstacoesGrid ?? new ObservableCollection<EstacaoDataGridItem>();
            EstacoesGrid.Clear();
            foreach (var item in Estacoes)
                EstacoesGrid.Add(new EstacaoDataGridItem { EnderecoIP = item.enderecoIP, Nome = item.ObterNome() });
        }

        /// <summary>
        /// The AdicionaEstacao dialog and the post-scan merge both use this. It returns false for
        /// null or for an IP already present. Otherwise it appends the station, rebuilds the grid
        /// and marks the window as having unsaved changes.
        /// </summary>
        private bool AdicionaEstacaoCallBack(Estacao estacao)
        {
            if (estacao == null)
            {
                Log log = new Log("CatalogoQUAVOTO.AdicionaEstacaoCallback");
                log.Warn("estacao esta null. impossivel adicionar");
                return false;
            }

            if (Estacoes.Count > 0 && Estacoes.Where(e => e.enderecoIP == estacao.enderecoIP).Count() > 0)
                return false;

            Estacoes.Add(estacao);
            AtualizarGridEstacoes();
            ExistemAlteracoesNaoSalvas = true;
            return true;
        }

        private void AtivarControles(bool ativar = true)
        {
            // Disabling sizes the progress row to the panel's current ActualHeight and shows the
            // panel. Enabling collapses the row to zero and hides the panel.
            double progressPanelHeight = spProgressPanel.ActualHeight;
            GridLength gridLength = ativar ? new GridLength(0) : new GridLength(progressPanelHeight);
            rdProgressPanel.Height = gridLength;
            spProgressPanel.Visibility = ativar ? Visibility.Hidden : Visibility.Visible;

            btnLocalizar.IsEnabled = ativar;
            expOpcoes.IsEnabled = ativar;
            btnAdicionar.IsEnabled = ativar;
            btnEditar.IsEnabled = ativar;
            btnRemover.IsEnabled = ativar;
            btnSalvar.IsEnabled = ativar;
            btnLimpar.IsEnabled = ativar;
            dgOutrasRotas.IsEnabled = ativar;
            dgEstacoes.IsEnabled = ativar;
            // During a scan the close button acts as Cancel. btnFechar_Click uses
            // btnLocalizar.IsEnabled to tell the two modes apart.
            btnFechar.Content = ativar ? "Fechar" : "Cancelar";
        }

        private void DesativarControles()
        {
            AtivarControles(false);
        }

        private void btnLocalizar_Click(object sender, RoutedEventArgs e)
        {
            var resposta = MessageBoxWrapper.Show("A auto-detecção consiste na varredura das sub-redes locais para a localização de estações com sistemas do ERP GalraRo instalados, o que, a depender da topologia e número de nós, pode ser um processo demorado. Ela depende ainda de configurações de firewall que permitam o tráfego ICMP e TCP/IP. Por favor, certifique-se de que as condições já estejam atendidas antes de iniciar.\n\nProsseguir?", "Localizar estações QUAVOTO", MessageBoxButton.YesNo, MessageBoxImage.Question, this);

            if (resposta == MessageBoxResult.No)
                return;

            // This body runs off the UI thread, so every label and progress-bar update goes
            // through Dispatcher.BeginInvoke.
            Action localizarEstacoes = () =>
            {
                Action<uint> PbAcaoProgressoEditarProp = (uint i) => {
                    pbAcaoProgresso.Value = i;
                };

                Action<string> lbAcaoEmProcessoEditarProp = (string s) => {
                    lbAcaoEmProcesso.Content = s;
                };

                lbAcaoEmProcesso.Dispatcher.BeginInvoke(lbAcaoEmProcessoEditarProp, $"Procuranto estações...");
                List<uint> historico = new List<uint>();

                foreach (RegistroDeRota subrede in Rotas)
                {
                    if (interromperProcessamento) break;

                    uint nEstacoesEncontradas = 0;
                    // Unselected subnets are skipped, and the found counter restarts for each
                    // scanned subnet.
                    if (!subrede.selecionado) continue;
                    else historico.Clear();
                    IPSegment ipSegment = new IPSegment(subrede.destino.ToString(), subrede.mascara.ToString());
                    uint contador_de_ips = 0;
                    int cidr = IpHelpers.MaskToCidr(subrede.mascara.ToString());
                    // Resets the bar to 0 for each subnet.
                    pbAcaoProgresso.Dispatcher.BeginInvoke(PbAcaoProgressoEditarProp, (uint)0);
                    foreach (uint ip in ipSegment.Hosts())
                    {
                        if (interromperProcessamento) break;
                        string enderecoIP = IpHelpers.ToIpString(ip);
                        lbAcaoEmProcesso.Dispatcher.BeginInvoke(lbAcaoEmProcessoEditarProp, $"Procurando subrede {subrede.destino}/{cidr}, IP: {enderecoIP}... {nEstacoesEncontradas} Encontrada(s)");
                        contador_de_ips++;
                        // The percentage uses integer division. For example, with NumberOfHosts =
                        // 254, after 127 hosts the value is 12700 / 254 = 50.
                        pbAcaoProgresso.Dispatcher.BeginInvoke(PbAcaoProgressoEditarProp, contador_de_ips * 100 / ipSegment.NumberOfHosts);
                        // Each host is probed synchronously through ValidaEstacao. Hits are only
                        // collected here, because Estacoes and the grid belong to the UI thread.
                        if (this.AdicionaEstacaoCallBackInterno(enderecoIP))
                            nEstacoesEncontradas++;
                    }
                }
            };
            // Clearing first means the continuation merges only this run's findings.
            EstacoesEncontradas.Clear();
            pbAcaoProgresso.Value = 0;
            DesativarControles();
            // The continuation is scheduled on the UI context captured here and runs however the
            // worker ended. Stations found before a cancel are therefore still merged, and the
            // controls are re-enabled.
            Task.Run(localizarEstacoes).ContinueWith(
                    (task) =>
                    {
                        interromperProcessamento = false;
                        AdicionaEstacoesEncontradas();
                        AtivarControles();
                    }, System.Threading.CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.FromCurrentSynchronizationContext()
                );
        }

        private void AdicionaEstacoesEncontradas()
        {
            foreach (Estacao estacao in EstacoesEncontradas)
                AdicionaEstacaoCallBack(estacao);
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            // While a scan runs, btnLocalizar is disabled, so this click skips the prompt and the
            // close. It only raises the stop flag, and the scan halts after the current host
            // check.
            if (ExistemAlteracoesNaoSalvas && btnLocalizar.IsEnabled)
            {
                if (MessageBox.Show(
                    "Existem alterações não salvas. Deseja realmente sair?"
                    , "Sair"
                    , MessageBoxButton.YesNo
                    , MessageBoxImage.Question) == MessageBoxResult.No)
                    return;
            }

            if (btnLocalizar.IsEnabled)
            {
                FechadoPeloUsuario = true;
                Close();
                return;
            }

            interromperProcessamento = true; // Interrompe o processamento
        }

        private void btnRemover_Click(object sender, RoutedEventArgs e)
        {
            // This returns the status of the station with the given IP. First throws if no station
            // matches.
            Func<string, StatusDaEstacaoCompleto> obterEstadoDaEstacao = (enderecoIp) => {
                return (Estacoes ?? new List<Estacao>()).First(estacao_ => estacao_.enderecoIP == enderecoIp)?.status;
            };

            // Removal goes ahead only when a row is selected and its station has a status, because
            // the status supplies the name shown in the confirmation.
            if (dgEstacoes.SelectedItem != null && ((dgEstacoes.SelectedItem as EstacaoDataGridItem).EnderecoIP).Pipe(obterEstadoDaEstacao) != null)
            {
                StatusDaEstacaoCompleto statusDaEstacao = obterEstadoDaEstacao((dgEstacoes.SelectedItem as EstacaoDataGridItem).EnderecoIP);
                // Looks the station up by IP, since the grid's view order can differ from Estacoes.
                Estacao estacaoARemover = Estacoes.First(estacao_ => estacao_.enderecoIP == (dgEstacoes.SelectedItem as EstacaoDataGridItem).EnderecoIP);
                // The row is matched by IP rather than by grid index, and this index drives
                // RemoveAt below.
                int i = Estacoes.IndexOf(estacaoARemover);

                if (dgEstacoes.SelectedIndex >= 0
                    && MessageBoxWrapper.Show($"Confirma a exclusão de {statusDaEstacao.nome_da_estacao}?"
                    , "Excluir"
                    , MessageBoxButton.YesNo
                    , MessageBoxImage.Question
                    , this) == MessageBoxResult.Yes)
                {
                    Estacoes.RemoveAt(i);
                    AtualizarGridEstacoes();
                    // The station leaves the list now, but Registros deletes it only on save.
                    EstacoesParaRemoverAoSalvar.Add(estacaoARemover);
                    ExistemAlteracoesNaoSalvas = true;
                }
            }
        }

        private void btnAdicionar_Click(object sender, RoutedEventArgs e)
        {
            AdicionaEstacao adicEdit = new AdicionaEstacao(this.AdicionaEstacaoCallBack);
            adicEdit.ShowDialog();
        }

        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            // A copy of the current list is saved, then each queued removal is deleted. Only after
            // both steps are the queue and the unsaved flag reset.
            Registros.SalvaEstacoes(new List<Estacao>(Estacoes));
            foreach (var estacao in EstacoesParaRemoverAoSalvar)
                Registros.ExcluiEstacao(estacao);
            EstacoesParaRemoverAoSalvar.Clear();
            ExistemAlteracoesNaoSalvas = false;
            MessageBoxWrapper.Show("Arquivo salvo com sucesso.", "Salvar estações", MessageBoxButton.OK, MessageBoxImage.Asterisk, this);
        }

        private void btnLimpar_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Valid input updates the shared NetworkBrowser timeout at once. Invalid input reverts the
        /// box to the current value.
        /// </summary>
        private void edTimout_LostFocus(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(edTimeout.Text, out int result))
                NetworkBrowser.timeoutAtual = result;
            else
                edTimeout.Text = NetworkBrowser.timeoutAtual.ToString();
        }

        private void edRetentativas_LostFocus(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(edRetentativas.Text, out int result))
                NetworkBrowser.retentativasAtual = result;
            else
                edRetentativas.Text = NetworkBrowser.retentativasAtual.ToString();
        }

        /// <summary>
        /// This runs on the scan's worker thread and touches only EstacoesEncontradas, which the UI
        /// merges once the task ends.
        /// </summary>
        private bool AdicionaEstacaoCallBackInterno(string ip)
        {
            Estacao estacao = NetworkBrowser.ValidaEstacao(ip);
            if (estacao != null)
            {
                EstacoesEncontradas.Add(estacao);
                return true;
            }
            return false;
        }
    }
}
