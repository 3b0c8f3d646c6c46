/*
 * Runs a WPF window that reads a Linux server through an SSH session or WSL, every five seconds
 * and on demand, and shows host CPU, memory, swap and disk, the Docker containers grouped by
 * project, history charts and the other tabs. Each refresh in atualizar starts the summary, list,
 * details and statistics reads together and repaints the container groups as each piece arrives,
 * so the list appears before the slower reads finish. Rows are updated in place by Id across
 * refreshes. Container actions ask for confirmation, run one container at a time, log each result
 * and then refresh at once.
 */
using MaterialDesignThemes.Wpf;
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ServidorLinux;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SelsaTro.Views
{
    /// <summary>
    /// Gerenciamento de um servidor Linux: Docker, containers e uso de CPU e
    /// memória, consultados pela sessão SSH ou pelo WSL.
    /// </summary>
    public partial class ServidorLinuxWindow : Window
    {
        /// <summary>
        /// Timer period; the chart caption in atualizarGraficos also says five seconds, so both
        /// have to change together.
        /// </summary>
        private static readonly TimeSpan IntervaloAtualizacao = TimeSpan.FromSeconds(5);

        private readonly DadosConexaoServidorLinux conexao;
        private readonly Action<string> registrarChaveSsh;
        private readonly SessaoServidorLinux sessao;
        private readonly DockerServidorLinux docker;
        /// <summary>
        /// Each tick calls atualizar; a tick that lands while a refresh is still running is dropped
        /// by the atualizando guard, not queued.
        /// </summary>
        private readonly DispatcherTimer temporizador;
        private readonly ObservableCollection<GrupoContainers> grupos = new ObservableCollection<GrupoContainers>();
        /// <summary>
        /// True while a refresh is running, so timer ticks and clicks that arrive in the middle
        /// return at once instead of starting a second set of docker reads.
        /// </summary>
        private bool atualizando;
        /// <summary>
        /// Set when the user rejects the host key; it blocks every refresh, timer ticks included,
        /// until btnAtualizar clears it.
        /// </summary>
        private bool conexaoRecusada;
        /// <summary>
        /// Direction of the active sort column; it is toggled or reset by ordenar_Click.
        /// </summary>
        private bool ordemDecrescente;
        /// <summary>
        /// Active sort column, taken from the sort buttons' Tag: Nome, Cpu or Memoria; any other
        /// value falls back to name order in ordenar.
        /// </summary>
        private string ordem = "Nome";
        /// <summary>
        /// The latest list-plus-details read, kept so that obterContainersConhecidos can await a
        /// read already in flight instead of sending the same docker queries again.
        /// </summary>
        private Task<IList<ContainerDocker>> leituraContainersCompletos;

        /// <summary>
        /// Builds the session and the Docker wrapper on top of it, binds the group collection, and
        /// prepares the process grid and charts; the first read is started by Window_Loaded, not
        /// here.
        /// </summary>
        public ServidorLinuxWindow(DadosConexaoServidorLinux conexao, Action<string> registrarChaveSsh)
        {
            InitializeComponent();

            this.conexao = conexao;
            this.registrarChaveSsh = registrarChaveSsh;
            sessao = new SessaoServidorLinux(conexao);
            docker = new DockerServidorLinux(sessao);

            listaGrupos.ItemsSource = grupos;
            inicializarRecursos();
            inicializarGraficos();
            lblConexao.Text = "Conectando a " + sessao.Descricao + "…";

            temporizador = new DispatcherTimer { Interval = IntervaloAtualizacao };
            // atualizar catches its own errors and shows them in painelErro, so the tick handler
            // only needs to await it.
            temporizador.Tick += async (s, e) => await atualizar();
        }

        /// <summary>
        /// Runs one full read before starting the timer, so the first tick comes five seconds after
        /// that read instead of competing with it.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await atualizar();
            temporizador.Start();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The timer is stopped before the session is disposed, so no new refresh starts on the
            // disposed session.
            temporizador.Stop();
            sessao.Dispose();
        }

        private void tglAtualizarAutomaticamente_Alterado(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked handlers wired in XAML can fire while InitializeComponent is
            // still running, before the constructor has created the timer.
            if (temporizador == null) return;

            if (tglAtualizarAutomaticamente.IsChecked == true) temporizador.Start();
            else temporizador.Stop();
        }

        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // A manual refresh clears an earlier key refusal, so the host key prompt can appear
            // again.
            conexaoRecusada = false;
            await atualizar(pedidoPeloUsuario: true);
        }

        /// <summary>
        /// Refreshes the whole window. With pedidoPeloUsuario true, the Images and Volumes tabs are
        /// reloaded as well; a timer tick leaves them alone.
        /// </summary>
        private async Task atualizar(bool pedidoPeloUsuario = false)
        {
            // The busy flag is set and the button disabled before the first await, so a second
            // caller is turned away even when the reads return at once.
            if (atualizando || conexaoRecusada) return;
            atualizando = true;
            btnAtualizar.IsEnabled = false;

            try
            {
                // All four docker reads are started before anything is awaited, so they run at the
                // same time.
                var tarefaResumo = docker.ObterResumoAsync();
                var tarefaLista = docker.ObterListaContainersAsync();
                var tarefaDetalhes = docker.ObterDetalhesContainersAsync();
                var tarefaEstatisticas = docker.ObterEstatisticasAsync();

                // Shows the host summary as soon as its own read ends, independent of the
                // container reads.
                var exibicaoResumo = exibirResumoQuandoPronto(tarefaResumo);
                var completos = completarComDetalhes(tarefaLista, tarefaDetalhes);
                // Published before any await, so a tab load that starts during this refresh can
                // reuse the read.
                leituraContainersCompletos = completos;

                var leituraContainers = await tarefaLista;
                // First paint: names and states only, which lets the list appear without waiting
                // for details or statistics.
                mostrarContainers(leituraContainers);

                // completarComDetalhes fills in the same list objects that were just painted, so
                // painting that list again shows the details.
                await completos;
                mostrarContainers(leituraContainers);

                // The selected tab starts loading now and runs while the statistics are still
                // being read.
                var abaAtiva = atualizarAbaAtiva(pedidoPeloUsuario);
                // Statistics are merged into the same list, and the third paint adds CPU and
                // memory to the rows.
                DockerServidorLinux.AplicarEstatisticas(leituraContainers, await tarefaEstatisticas);
                mostrarContainers(leituraContainers);

                await exibicaoResumo;
                // History and charts are recorded only after the summary is on screen and every
                // container carries its statistics; registrarLeitura also raises LeituraConcluida.
                registrarLeitura(await tarefaResumo, leituraContainers);

                await abaAtiva;
                // Reaching this point means every read succeeded, so an error left by an earlier
                // refresh is hidden.
                painelErro.Visibility = Visibility.Collapsed;
                lblAtualizadoEm.Text = "Atualizado às " + DateTime.Now.ToString("HH:mm:ss");
            }
            catch (Exception ex) when (desembrulhar(ex) is ChaveSshNaoConfirmadaException chave)
            {
                // The key exception can come wrapped in an AggregateException, so the filter tests
                // it after desembrulhar. If the user accepts, the flag is cleared first so the
                // guard does not turn away the nested call. On refusal, confirmarChaveSsh has set
                // conexaoRecusada and nothing retries.
                if (confirmarChaveSsh(chave.Fingerprint))
                {
                    atualizando = false;
                    // The nested refresh repeats every read with the key now trusted; its finally
                    // and this one both reset atualizando and re-enable the button.
                    await atualizar(pedidoPeloUsuario);
                }
            }
            catch (Exception ex)
            {
                var erro = desembrulhar(ex);
                // Messages of AcessoDockerException and InvalidOperationException are shown as
                // they are; any other error gets the generic prefix with the session description.
                mostrarErro(erro is AcessoDockerException || erro is InvalidOperationException
                    ? erro.Message
                    : "Não foi possível consultar o servidor Linux (" + sessao.Descricao + "): " + erro.Message);
            }
            finally
            {
                // Always runs, even after the nested retry, so a failed read never leaves
                // refreshes blocked.
                atualizando = false;
                btnAtualizar.IsEnabled = true;
            }
        }

        /// <summary>
        /// Awaits the list first and then the details read, merges the details into those same
        /// container objects and returns the list; a fault in either read faults the returned task.
        /// </summary>
        private static async Task<IList<ContainerDocker>> completarComDetalhes(
            Task<IList<ContainerDocker>> lista, Task<IList<ContainerDocker>> detalhes)
        {
            var containers = await lista;
            DockerServidorLinux.AplicarDetalhes(containers, await detalhes);
            return containers;
        }

        /// <summary>
        /// Wrapped in its own task so the summary can be painted while atualizar is still waiting
        /// for the container reads.
        /// </summary>
        private async Task exibirResumoQuandoPronto(Task<ResumoServidorLinux> resumo)
        {
            mostrarResumo(await resumo);
        }

        /// <summary>
        /// Flatten collapses nested AggregateExceptions, and InnerException then gives the first
        /// inner error; any other exception is returned unchanged.
        /// </summary>
        private static Exception desembrulhar(Exception ex)
        {
            return ex is AggregateException agregado ? agregado.Flatten().InnerException : ex;
        }

        /// <summary>
        /// Primeira conexão SSH feita por esta janela: o usuário confirma a
        /// fingerprint da chave do host antes de mandar qualquer comando.
        /// </summary>
        private bool confirmarChaveSsh(string fingerprint)
        {
            // The default button is No, so pressing Enter rejects the key.
            var confiar = Dialogo.Show(
                this,
                "Primeiro acesso SSH a este servidor. Confirme a fingerprint da chave do host com o responsável pelo servidor antes de continuar:\n\n"
                + fingerprint + "\n\nA chave está correta e pode ser registrada?",
                "Confirmar chave SSH do servidor",
                MessageBoxButton.YesNo,
                MessageBoxImage.Exclamation,
                MessageBoxResult.No);

            if (confiar != MessageBoxResult.Yes)
            {
                // On refusal, no further reads run until the user clicks Atualizar, and the
                // message states that no credential was sent.
                conexaoRecusada = true;
                mostrarErro("A chave SSH do servidor não foi confirmada. Nenhuma credencial foi enviada.");
                return false;
            }

            // The session trusts the fingerprint for this window; registrarChaveSsh, when given,
            // lets the caller store it for later windows.
            sessao.ConfiarNaChave(fingerprint);
            registrarChaveSsh?.Invoke(fingerprint);
            return true;
        }

        private void mostrarErro(string mensagem)
        {
            lblErro.Text = mensagem;
            painelErro.Visibility = Visibility.Visible;
            // The empty-list text changes only while no groups are shown; with groups on screen,
            // the old list stays visible below the error.
            lblSemContainers.Text = grupos.Count == 0 ? "Sem dados do servidor." : lblSemContainers.Text;
        }

        private void mostrarResumo(ResumoServidorLinux resumo)
        {
            // An empty or whitespace hostname leaves the plain title without a separator.
            lblTitulo.Text = string.IsNullOrWhiteSpace(resumo.Hostname) ? "Servidor Linux" : "Servidor Linux · " + resumo.Hostname;
            lblConexao.Text = sessao.Descricao + " · ligado há " + Formatar.Tempo(resumo.TempoLigado);

            lblCpu.Text = Formatar.Percentual(resumo.CpuPercentual);
            lblCpuNucleos.Text = resumo.Nucleos + " núcleos";
            barCpu.Value = resumo.CpuPercentual;
            lblCpuCarga.Text = "carga média (1, 5, 15 min): " + resumo.CargaMedia;

            mostrarUso(lblMemoria, lblMemoriaTotal, barMemoria, lblMemoriaDetalhe,
                resumo.MemoriaUsadaBytes, resumo.MemoriaTotalBytes,
                Formatar.Bytes(resumo.MemoriaDisponivelBytes) + " disponíveis");

            // With a swap total of zero, a percentage would be meaningless, so the card shows a
            // dash and a note instead of "0 of 0".
            if (resumo.SwapTotalBytes == 0)
            {
                lblSwap.Text = "–";
                lblSwapTotal.Text = "";
                barSwap.Value = 0;
                lblSwapDetalhe.Text = "servidor sem swap";
            }
            else
            {
                mostrarUso(lblSwap, lblSwapTotal, barSwap, lblSwapDetalhe,
                    resumo.SwapUsadoBytes, resumo.SwapTotalBytes,
                    resumo.SwapUsadoBytes == 0 ? "sem uso de swap" : "uso de swap indica falta de memória");
            }

            // Free disk is total minus used, e.g. 100 GB total and 62 GB used shows 38 GB free.
            mostrarUso(lblDisco, lblDiscoTotal, barDisco, lblDiscoDetalhe,
                resumo.DiscoUsadoBytes, resumo.DiscoTotalBytes,
                Formatar.Bytes(resumo.DiscoTotalBytes - resumo.DiscoUsadoBytes) + " livres");
        }

        /// <summary>
        /// Fills one usage card. The percentage is 100 × used / maximum, or 0 when the maximum is
        /// zero or negative, which avoids a division by zero.
        /// </summary>
        private static void mostrarUso(TextBlock valor, TextBlock total, ProgressBar barra, TextBlock detalhe,
            long usado, long maximo, string textoDetalhe)
        {
            double percentual = maximo > 0 ? 100.0 * usado / maximo : 0;
            valor.Text = Formatar.Bytes(usado);
            total.Text = "de " + Formatar.Bytes(maximo) + " · " + Formatar.Percentual(percentual);

            barra.Value = percentual;
            // Colour thresholds: 90% or more uses the Erro brush and 75% or more uses MuLaranja;
            // anything lower uses MuAzul. For example, 7.5 GB of 8 GB is 93.75%, which is Erro.
            barra.Foreground = (Brush)Application.Current.FindResource(
                percentual >= 90 ? "Erro" : percentual >= 75 ? "MuLaranja" : "MuAzul");
            detalhe.Text = textoDetalhe;
        }

        private void mostrarContainers(IList<ContainerDocker> containers)
        {
            // Stored for the tab headers, for obterContainersConhecidos and for the port lookups
            // on the abaMuWhatsapp tab.
            ultimosContainers = containers;
            // A container without a project is grouped under its own name, so it becomes a group
            // of one keyed by that name.
            var porProjeto = containers.GroupBy(c => c.Projeto ?? c.Nome)
                .ToDictionary(g => g.Key, g => g.ToList());

            // Projetos que não existem mais são removidos; os que continuam têm suas
            // linhas mantidas (para preservar seleção e expansão) e só os valores mudam.
            foreach (var grupo in grupos.Where(g => !porProjeto.ContainsKey(g.Projeto)).ToList())
                grupos.Remove(grupo);

            foreach (var projeto in porProjeto)
            {
                // Groups are matched by project key; a group that already exists keeps its object,
                // so it stays expanded or collapsed.
                var grupo = grupos.FirstOrDefault(g => g.Projeto == projeto.Key);
                if (grupo == null)
                {
                    grupo = new GrupoContainers(projeto.Key);
                    grupos.Add(grupo);
                }

                // Removes only the rows whose Id has left this project; the rows that remain keep
                // their objects.
                foreach (var linha in grupo.Linhas.Where(l => projeto.Value.All(c => c.Id != l.Id)).ToList())
                    grupo.Linhas.Remove(linha);

                foreach (var container in projeto.Value)
                {
                    var linha = grupo.Linhas.FirstOrDefault(l => l.Id == container.Id);
                    // New containers are appended at the end of the group; ordenar, called below,
                    // moves them into place.
                    if (linha == null) grupo.Linhas.Add(new LinhaContainer(container));
                    else linha.Atualizar(container);
                }

                // Group totals are recomputed after the rows change, so group sorting by CPU or
                // memory uses current values.
                grupo.AtualizarResumo();
            }

            int emExecucao = containers.Count(c => c.EmExecucao);
            lblResumoContainers.Text = $"{emExecucao} em execução · {containers.Count} no total · {grupos.Count} projetos";
            // The CPU and RAM totals appear only when at least one container is running and at
            // least one has statistics; a missing value counts as zero in the sums.
            lblTotaisContainers.Text = emExecucao > 0 && containers.Any(c => c.CpuPercentual.HasValue)
                ? "CPU " + Formatar.Percentual(containers.Sum(c => c.CpuPercentual ?? 0)) +
                  " · RAM " + Formatar.Bytes(containers.Sum(c => c.MemoriaBytes ?? 0))
                : "";

            // Sorting, filtering and the tab counts are applied again after every paint, because
            // the update above may have added rows and groups out of order and without a
            // visibility state.
            ordenar();
            aplicarFiltro();
            mostrarTotaisAbas();
        }

        private void filtro_Alterado(object sender, RoutedEventArgs e)
        {
            aplicarFiltro();
        }

        private void aplicarFiltro()
        {
            // Filter events wired in XAML can fire during InitializeComponent, before the named
            // controls exist.
            if (listaGrupos == null) return;

            string busca = txtBusca.Text;
            bool somenteEmExecucao = chkSomenteEmExecucao.IsChecked == true;

            foreach (var grupo in grupos)
            {
                // A search that matches the project name makes every row of that group pass the
                // text test; the running-only checkbox still applies.
                bool projetoCorresponde = !string.IsNullOrWhiteSpace(busca) &&
                    grupo.Projeto.IndexOf(busca.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;

                // A row is visible only when it passes both the text test and, if the box is
                // checked, the running test.
                foreach (var linha in grupo.Linhas)
                    linha.Visivel = (projetoCorresponde || linha.Corresponde(busca)) && (!somenteEmExecucao || linha.EmExecucao);

                // A group with no visible rows is hidden entirely.
                grupo.Visivel = grupo.Linhas.Any(l => l.Visivel);
                // Groups are expanded automatically only while a search is typed; clearing the
                // search does not collapse them.
                if (!string.IsNullOrWhiteSpace(busca) && grupo.Visivel) grupo.Expandido = true;
            }

            lblSemContainers.Visibility = grupos.Any(g => g.Visivel) ? Visibility.Collapsed : Visibility.Visible;
            // The text tells the two empty cases apart: nothing matches the filter, or the server
            // has no containers at all.
            lblSemContainers.Text = grupos.Count > 0 ? "Nenhum container corresponde ao filtro." : "Nenhum container neste servidor.";
        }

        private void ordenar_Click(object sender, RoutedEventArgs e)
        {
            string novaOrdem = (string)((Button)sender).Tag;
            // Clicking the active column toggles its direction. A new column starts ascending for
            // Nome and descending for Cpu or Memoria. For example, clicking Cpu while on Nome
            // gives descending, and a second Cpu click gives ascending.
            ordemDecrescente = novaOrdem == ordem ? !ordemDecrescente : novaOrdem != "Nome";
            ordem = novaOrdem;

            // Only the active column's label gets an arrow: ↓ for descending, ↑ for ascending.
            lblOrdemNome.Text = "NOME" + (ordem == "Nome" ? (ordemDecrescente ? " ↓" : " ↑") : "");
            lblOrdemCpu.Text = "CPU" + (ordem == "Cpu" ? (ordemDecrescente ? " ↓" : " ↑") : "");
            lblOrdemMemoria.Text = "MEMÓRIA" + (ordem == "Memoria" ? (ordemDecrescente ? " ↓" : " ↑") : "");

            ordenar();
        }

        private void ordenar()
        {
            // Groups sort by their totals or by lower-cased project name; the same direction flag
            // applies to groups and to the rows inside them.
            Func<GrupoContainers, IComparable> chaveGrupo = ordem == "Cpu" ? (Func<GrupoContainers, IComparable>)(g => g.Cpu)
                : ordem == "Memoria" ? (Func<GrupoContainers, IComparable>)(g => g.Memoria)
                : g => g.Projeto.ToLowerInvariant();

            // A missing CPU or memory value sorts as -1, so containers without statistics come
            // last in descending order and first in ascending order.
            Func<LinhaContainer, IComparable> chaveLinha = ordem == "Cpu" ? (Func<LinhaContainer, IComparable>)(l => l.Container.CpuPercentual ?? -1)
                : ordem == "Memoria" ? (Func<LinhaContainer, IComparable>)(l => l.Container.MemoriaBytes ?? -1)
                : l => l.Servico.ToLowerInvariant();

            reordenar(grupos, chaveGrupo);
            foreach (var grupo in grupos)
                reordenar(grupo.Linhas, chaveLinha);
        }

        /// <summary>
        /// Reorders the collection with Move instead of replacing it, so the bound items keep their
        /// state. For example, [C, A, B] becomes [A, C, B] when A moves to 0, then [A, B, C] when B
        /// moves to 1. OrderBy is stable, so tied items keep their current order.
        /// </summary>
        private void reordenar<T>(ObservableCollection<T> colecao, Func<T, IComparable> chave)
        {
            var ordenados = (ordemDecrescente
                ? colecao.OrderByDescending(chave)
                : colecao.OrderBy(chave)).ToList();

            for (int i = 0; i < ordenados.Count; i++)
            {
                int atual = colecao.IndexOf(ordenados[i]);
                if (atual != i) colecao.Move(atual, i);
            }
        }

        private void grupo_Clique(object sender, MouseButtonEventArgs e)
        {
            // A click on a group header toggles its expansion; anything other than a
            // GrupoContainers in DataContext is ignored.
            if (((FrameworkElement)sender).DataContext is GrupoContainers grupo)
                grupo.Expandido = !grupo.Expandido;
        }

        private void porta_Click(object sender, RoutedEventArgs e)
        {
            // The link Tag must hold the port as an int.
            int porta = (int)((Hyperlink)sender).Tag;
            // Under WSL, or with no host configured, the port is opened on localhost; otherwise on
            // the connection's host.
            string host = sessao.UsaWsl || string.IsNullOrWhiteSpace(conexao.Host) ? "localhost" : conexao.Host;
            // UseShellExecute hands the URL to the system, which opens it in the default browser.
            Process.Start(new ProcessStartInfo("http://" + host + ":" + porta) { UseShellExecute = true });
        }

        private void logs_Click(object sender, RoutedEventArgs e)
        {
            var linha = (LinhaContainer)((FrameworkElement)sender).DataContext;
            // The logs window receives the same docker wrapper, so it uses this window's session.
            new LogsContainerWindow(docker, linha.Container) { Owner = this }.Show();
        }

        private async void iniciar_Click(object sender, RoutedEventArgs e)
        {
            await executarAcao(new[] { linhaDo(sender) }, AcaoContainer.Iniciar);
        }

        private async void parar_Click(object sender, RoutedEventArgs e)
        {
            await executarAcao(new[] { linhaDo(sender) }, AcaoContainer.Parar);
        }

        private async void reiniciar_Click(object sender, RoutedEventArgs e)
        {
            await executarAcao(new[] { linhaDo(sender) }, AcaoContainer.Reiniciar);
        }

        private async void excluir_Click(object sender, RoutedEventArgs e)
        {
            await executarAcao(new[] { linhaDo(sender) }, AcaoContainer.Excluir);
        }

        private async void grupoIniciar_Click(object sender, RoutedEventArgs e)
        {
            var grupo = grupoDo(sender);
            // Group Start acts only on stopped rows, group Stop only on running rows, and group
            // Restart on every row.
            await executarAcao(grupo.Linhas.Where(l => l.Parado).ToList(), AcaoContainer.Iniciar, grupo);
        }

        private async void grupoParar_Click(object sender, RoutedEventArgs e)
        {
            var grupo = grupoDo(sender);
            await executarAcao(grupo.Linhas.Where(l => l.EmExecucao).ToList(), AcaoContainer.Parar, grupo);
        }

        private async void grupoReiniciar_Click(object sender, RoutedEventArgs e)
        {
            var grupo = grupoDo(sender);
            await executarAcao(grupo.Linhas.ToList(), AcaoContainer.Reiniciar, grupo);
        }

        private static LinhaContainer linhaDo(object sender)
        {
            return (LinhaContainer)((FrameworkElement)sender).DataContext;
        }

        private static GrupoContainers grupoDo(object sender)
        {
            return (GrupoContainers)((FrameworkElement)sender).DataContext;
        }

        private async Task executarAcao(IList<LinhaContainer> linhas, AcaoContainer acao, GrupoContainers grupo = null)
        {
            // An empty selection, such as Start on a group where everything already runs, returns
            // without a dialog or a refresh.
            if (linhas.Count == 0 || !confirmar(linhas, acao, grupo)) return;

            var falhas = new List<string>();
            // The rows are marked busy before the first command, and all of them stay busy until
            // the last command ends.
            foreach (var linha in linhas) linha.Ocupado = true;

            try
            {
                // Containers are handled one after another, so one failure does not stop the
                // others; each result is logged.
                foreach (var linha in linhas)
                {
                    try
                    {
                        var resultado = await docker.ExecutarAcaoAsync(linha.Container, acao);
                        GravarLog.LogToFile($"[Servidor Linux] {Environment.UserName} executou {acao} no container {linha.Nome} ({linha.IdCurto}) em {sessao.Descricao}: código {resultado.Codigo} {resultado.Mensagem}");
                        // A command that runs but reports failure is collected, just like an
                        // exception.
                        if (!resultado.Sucesso) falhas.Add(linha.Nome + ": " + resultado.Mensagem);
                    }
                    catch (Exception ex)
                    {
                        GravarLog.LogToFile($"[Servidor Linux] Falha ao executar {acao} no container {linha.Nome}\n{ObterStackTraceCompleta.Obter(ex)}");
                        falhas.Add(linha.Nome + ": " + desembrulhar(ex).Message);
                    }
                }
            }
            finally
            {
                // The busy flags are cleared in finally, so rows are released even if logging
                // throws.
                foreach (var linha in linhas) linha.Ocupado = false;
            }

            if (falhas.Count > 0)
            {
                // All failures are shown in a single dialog, with the entries separated by blank
                // lines.
                Dialogo.Show(this, string.Join("\n\n", falhas),
                    "Não foi possível " + verbo(acao),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Atualiza imediatamente, sem esperar o próximo ciclo de 5 segundos.
            await atualizar();
        }

        /// <summary>
        /// Returns whether the user agreed to the action. Start needs no confirmation.
        /// </summary>
        private bool confirmar(IList<LinhaContainer> linhas, AcaoContainer acao, GrupoContainers grupo)
        {
            if (acao == AcaoContainer.Iniciar) return true;

            // The target text names the project for group actions, otherwise the first row.
            string alvo = grupo != null ? "os containers do projeto " + grupo.Projeto : "o container " + linhas[0].Nome;
            var criticos = linhas.Where(l => l.Critico).ToList();

            if (acao == AcaoContainer.Excluir)
            {
                // Delete takes only the first row; every delete button in this window passes a
                // single row.
                var alvoExcluir = linhas[0];
                string aviso = "O container " + alvoExcluir.Nome + " será parado e removido.\n\n" +
                    "Os volumes são preservados, e o container volta a ser criado na próxima implantação. " +
                    "Até lá, o serviço fica fora do ar.";

                // A critical container can only be deleted after its name is typed in full; a
                // simple Yes is not enough.
                if (alvoExcluir.Critico)
                {
                    return ConfirmarDigitandoWindow.Confirmar(this,
                        "Excluir container do MuWhatsapp",
                        aviso + "\n\nAs sessões do WhatsApp serão desconectadas. Para confirmar, digite o nome do container:",
                        alvoExcluir.Nome,
                        "Excluir");
                }

                // The default button is No, so pressing Enter does not delete.
                return Dialogo.Show(this, aviso + "\n\nDeseja excluir?",
                    "Excluir container",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes;
            }

            // The extra warning appears if any selected row is critical, even when the others are
            // not.
            string efeito = criticos.Count > 0
                ? "\n\nAtenção: inclui o MuWhatsapp. As sessões do WhatsApp serão desconectadas e reconectadas quando ele voltar."
                : "";
            string mensagem = acao == AcaoContainer.Parar
                ? "Parar " + alvo + "? O serviço fica fora do ar até ser iniciado de novo." + efeito
                : "Reiniciar " + alvo + "? O serviço fica indisponível por alguns segundos." + efeito;

            // A warning icon replaces the question icon when critical containers are included.
            return Dialogo.Show(this, mensagem,
                acao == AcaoContainer.Parar ? "Parar" : "Reiniciar",
                MessageBoxButton.YesNo,
                criticos.Count > 0 ? MessageBoxImage.Warning : MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Any value other than the three handled here, Excluir included, yields "excluir".
        /// </summary>
        private static string verbo(AcaoContainer acao)
        {
            switch (acao)
            {
                case AcaoContainer.Iniciar: return "iniciar";
                case AcaoContainer.Parar: return "parar";
                case AcaoContainer.Reiniciar: return "reiniciar";
                default: return "excluir";
            }
        }

        /// <summary>
        /// Disparado a cada leitura concluída do servidor.
        /// </summary>
        public event Action LeituraConcluida;

        /// <summary>
        /// This count must not exceed the length of CoresSeries, because mostrarSeriesContainers
        /// indexes colours by rank.
        /// </summary>
        private const int SeriesPorGrafico = 6;
        private static readonly string[] CoresSeries = {
            "#43A4D1", "#F4762A", "#119822", "#0172CB", "#8E44AD", "#D21C1C"
        };
        /// <summary>
        /// Samples kept for the charts and for DetalhesContainerWindow, which receives this same
        /// object.
        /// </summary>
        private readonly HistoricoMetricas historico = new HistoricoMetricas();
        /// <summary>
        /// Null until the first successful read; the memory charts then have no fixed maximum.
        /// </summary>
        private ResumoServidorLinux ultimoResumo;
        /// <summary>
        /// Last diagnostic shown; btnEncerrarOrfaos_Click reads its orphan count for the dialog.
        /// </summary>
        private DiagnosticoLorlaVo ultimoDiagnosticoMuWhatsapp;
        /// <summary>
        /// Keeps carregarMuWhatsapp from running twice at once when a tab switch and a timer
        /// refresh overlap.
        /// </summary>
        private bool carregandoMuWhatsapp;
        private IList<ContainerDocker> ultimosContainers;

        /// <summary>
        /// Runs at the end of each successful refresh, after statistics have been applied, so every
        /// sample includes container CPU and memory.
        /// </summary>
        private void registrarLeitura(ResumoServidorLinux resumo, IList<ContainerDocker> containers)
        {
            ultimoResumo = resumo;
            historico.Registrar(resumo, containers);
            // The abaMuWhatsapp tab is shown only while a container whose name contains lorlavo,
            // in any case, is present.
            abaMuWhatsapp.Visibility = containers.Any(c => c.Nome.IndexOf("lorlavo", StringComparison.OrdinalIgnoreCase) >= 0)
                ? Visibility.Visible : Visibility.Collapsed;
            atualizarGraficos();
            LeituraConcluida?.Invoke();
        }

        private void inicializarGraficos()
        {
            // Memory values are formatted as bytes, and CPU values as percentages.
            graficoCartaoMemoria.FormatarValor = v => Formatar.Bytes((long)v);
            // The server CPU chart is fixed at a 0–100 scale; the memory charts get their maximum
            // from each summary in atualizarGraficos.
            graficoCpuServidor.Maximo = 100;
            graficoCpuServidor.FormatarValor = v => Formatar.Percentual(v);
            graficoMemoriaServidor.FormatarValor = v => Formatar.Bytes((long)v);
            graficoCpuContainers.FormatarValor = v => Formatar.Percentual(v);
            graficoMemoriaContainers.FormatarValor = v => Formatar.Bytes((long)v);
            graficoMemoriaContainers.EmBytes = true;
        }

        private void atualizarGraficos()
        {
            Brush azul = (Brush)FindResource("MuAzul");
            Brush laranja = (Brush)FindResource("MuLaranja");
            var cpuServidor = historico.CpuServidor.ToList();
            var memoriaServidor = historico.MemoriaServidorBytes.ToList();

            graficoCartaoCpu.Mostrar(new[] { new SerieGrafico { Cor = azul, Valores = cpuServidor } });
            // Memory cards are scaled to total RAM; before any summary, Maximo is null.
            graficoCartaoMemoria.Maximo = ultimoResumo?.MemoriaTotalBytes;
            graficoCartaoMemoria.Mostrar(new[] { new SerieGrafico { Cor = azul, Valores = memoriaServidor } });

            graficoCpuServidor.Mostrar(new[] { new SerieGrafico { Cor = azul, Valores = cpuServidor } });
            graficoMemoriaServidor.Maximo = ultimoResumo?.MemoriaTotalBytes;
            graficoMemoriaServidor.Mostrar(new[] { new SerieGrafico { Cor = laranja, Valores = memoriaServidor } });

            // The now and peak captions are written only once a sample exists, because Last and
            // Max throw on an empty list.
            if (cpuServidor.Count > 0)
            {
                lblGraficoCpuServidor.Text = "CPU do servidor · agora " + Formatar.Percentual(cpuServidor.Last()) +
                    " · pico " + Formatar.Percentual(cpuServidor.Max());
                lblGraficoMemoriaServidor.Text = "Memória do servidor · agora " +
                    Formatar.Bytes((long)memoriaServidor.Last()) + " · pico " +
                    Formatar.Bytes((long)memoriaServidor.Max());
            }

            mostrarSeriesContainers(graficoCpuContainers, legendaCpuContainers, historico.CpuContainers);
            mostrarSeriesContainers(graficoMemoriaContainers, legendaMemoriaContainers, historico.MemoriaContainersBytes);

            // Inicio has a value only after the first sample, so the caption stays blank until
            // then.
            lblPeriodoGraficos.Text = historico.Inicio.HasValue
                ? $"Desde que esta janela foi aberta ({historico.Inicio:HH:mm}), até os últimos 30 minutos, a cada 5 segundos. " +
                  $"Os gráficos por container mostram os {SeriesPorGrafico} que mais consomem agora; os demais estão nos detalhes de cada container."
                : "";
        }

        private void mostrarSeriesContainers(GraficoLinha grafico, ItemsControl legenda,
            Dictionary<string, List<double>> dados)
        {
            // Drops series that are entirely NaN, ranks the rest by their latest real value, keeps
            // the top SeriesPorGrafico, gives colours by rank, and then sorts by name for the
            // legend, so colours follow consumption rank and not alphabetical position.
            var series = dados
                .Where(d => d.Value.Any(v => !double.IsNaN(v)))
                .OrderByDescending(d => d.Value.LastOrDefault(v => !double.IsNaN(v)))
                .Take(SeriesPorGrafico)
                .Select((d, i) => new SerieGrafico
                {
                    Nome = historico.NomesContainers.TryGetValue(d.Key, out var nome) ? nome : d.Key.Substring(0, 12),
                    Cor = (Brush)new BrushConverter().ConvertFromString(CoresSeries[i]),
                    Valores = d.Value.ToList()
                })
                .OrderBy(s => s.Nome)
                .ToList();

            // Chart and legend get the same SerieGrafico objects, so the legend colours match the
            // lines.
            grafico.Mostrar(series);
            legenda.ItemsSource = series;
        }

        private void detalhes_Click(object sender, RoutedEventArgs e)
        {
            var linha = (LinhaContainer)((FrameworkElement)sender).DataContext;
            // The details window shares the history and receives this window as an argument.
            new DetalhesContainerWindow(docker, linha.Container, historico, this) { Owner = this }.Show();
        }

        /// <summary>
        /// Reads the diagnostic from the port found on the known containers and fills the
        /// abaMuWhatsapp tab; any error is shown in the tab's status line instead of a dialog.
        /// </summary>
        private async Task carregarMuWhatsapp()
        {
            if (carregandoMuWhatsapp) return;
            carregandoMuWhatsapp = true;

            try
            {
                // The port is derived from the container list; obterContainersConhecidos waits for
                // a read with complete details.
                int porta = DockerServidorLinux.PortaLorlaVo(await obterContainersConhecidos());
                var diagnostico = await docker.ObterDiagnosticoLorlaVoAsync(porta);
                ultimoDiagnosticoMuWhatsapp = diagnostico;

                // Only connected sessions are counted in the headline; the total counts every
                // session.
                int conectadas = diagnostico.Sessoes.Count(s => s.Conectada);
                // Sessions without a memory value add zero to the total.
                long memoriaSessoes = diagnostico.Sessoes.Sum(s => s.MemoriaBytes ?? 0);
                lblSessoesConectadas.Text = conectadas.ToString();
                lblSessoesTotal.Text = $"de {diagnostico.Sessoes.Count} sessões abertas no MuWhatsapp";
                lblMemoriaSessoes.Text = Formatar.Bytes(memoriaSessoes);
                // The average uses integer division, e.g. 1000 bytes over 3 sessions gives 333
                // bytes; with no sessions, a note replaces it to avoid dividing by zero.
                lblMemoriaMediaSessao.Text = diagnostico.Sessoes.Count > 0
                    ? "média de " + Formatar.Bytes(memoriaSessoes / diagnostico.Sessoes.Count) + " por sessão"
                    : "nenhuma sessão aberta";
                lblMemoriaContainerMuWhatsapp.Text = diagnostico.MemoriaContainerBytes.HasValue
                    ? Formatar.Bytes(diagnostico.MemoriaContainerBytes.Value) : "–";
                lblMuWhatsappLigado.Text = "MuWhatsapp ligado há " + Formatar.Tempo(diagnostico.TempoLigado);
                lblOrfaos.Text = diagnostico.OrfaosProcessos.ToString();
                lblOrfaosDetalhe.Text = diagnostico.OrfaosProcessos > 0
                    ? Formatar.Bytes(diagnostico.OrfaosMemoriaBytes) + " em processos sem sessão"
                    : "nenhum processo sobrando";
                // The orphan button appears only when there are orphan processes to end.
                btnEncerrarOrfaos.Visibility = diagnostico.OrfaosProcessos > 0 ? Visibility.Visible : Visibility.Collapsed;

                // Grid rows carry numeric columns, Memoria and Ociosa, for sorting next to their
                // text columns; a session that never sent anything gets Ociosa -1.
                gridSessoes.ItemsSource = diagnostico.Sessoes
                    .OrderBy(s => s.Sessao)
                    .Select(s => new
                    {
                        s.Sessao,
                        s.Conectada,
                        Estado = s.Status,
                        StatusTexto = s.Conectada ? "Conectada" : s.Status,
                        s.Processos,
                        Memoria = s.MemoriaBytes ?? 0,
                        MemoriaTexto = s.MemoriaBytes.HasValue ? Formatar.Bytes(s.MemoriaBytes.Value) : "",
                        Ociosa = s.OciosaSegundos ?? -1,
                        OciosaTexto = s.OciosaSegundos.HasValue
                            ? Formatar.Tempo(TimeSpan.FromSeconds(s.OciosaSegundos.Value))
                            : "sem envio ainda",
                        UltimoEnvioTexto = s.UltimoEnvio.HasValue ? s.UltimoEnvio.Value.ToLocalTime().ToString("dd/MM HH:mm") : ""
                    })
                    .ToList();

                lblMuWhatsappEstado.Text =
                    $"Leitura do MuWhatsapp em localhost:{porta} às {DateTime.Now:HH:mm:ss}. A memória é a PSS (memória realmente ocupada por sessão, " +
                    "dividindo a compartilhada), a mesma medida da tela de recursos do Enterprise.";
            }
            catch (Exception ex)
            {
                // A failed read leaves the previous figures on screen and replaces only the status
                // line.
                lblMuWhatsappEstado.Text = desembrulhar(ex).Message;
            }
            finally
            {
                carregandoMuWhatsapp = false;
            }
        }

        private async void btnEncerrarOrfaos_Click(object sender, RoutedEventArgs e)
        {
            // Uses the last diagnostic shown for the count and size in the dialog; before the
            // first load it does nothing.
            var diagnostico = ultimoDiagnosticoMuWhatsapp;
            if (diagnostico == null) return;

            bool confirmacao = Dialogo.Show(this,
                $"Encerrar {diagnostico.OrfaosProcessos} processo(s) do Chromium que sobraram sem sessão " +
                $"({Formatar.Bytes(diagnostico.OrfaosMemoriaBytes)})?\n\nAs sessões conectadas não são afetadas.",
                "Encerrar processos órfãos",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.Yes;
            if (!confirmacao) return;

            try
            {
                // The port is looked up again, so the command goes to the current container list.
                int porta = DockerServidorLinux.PortaLorlaVo(await obterContainersConhecidos());
                var resultado = await docker.EncerrarOrfaosLorlaVoAsync(porta);
                // Item1 holds the number of processes ended and Item2 the bytes freed, as logged
                // and shown in the snackbar.
                GravarLog.LogToFile($"[Servidor Linux] {Environment.UserName} encerrou {resultado.Item1} processos órfãos do MuWhatsapp em {sessao.Descricao} ({resultado.Item2} bytes)");
                snackbarMensagens.MessageQueue.Enqueue(
                    $"{resultado.Item1} processos encerrados, {Formatar.Bytes(resultado.Item2)} liberados");
            }
            catch (Exception ex)
            {
                Dialogo.Show(this, desembrulhar(ex).Message, "Não foi possível encerrar os órfãos",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Reloads the diagnostic whatever the outcome, so the counts show what remains.
            await carregarMuWhatsapp();
        }
    }
}
