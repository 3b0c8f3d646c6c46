/*
 * Drives the server-monitor window. A five-second DispatcherTimer and the refresh button both run
 * Atualizar, which starts four Docker reads at once and redraws the container list three times:
 * when the plain list arrives, when details are merged in, and when stats are applied. Each
 * successful read then feeds the summary cards, the metrics history and the charts. The other tabs
 * load lazily, each behind its own carregando flag so overlapping calls return early. Container,
 * image, volume and process actions ask for confirmation, log who ran them, then reload the
 * affected list. The window position is read from a file before showing and written back on
 * closing.
 */
using MaterialDesignThemes.Wpf;
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ServidorLinux;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace SelsaTro.Views;

/// <summary>
/// Monitora e gerencia os containers, imagens, volumes e processos do servidor Linux,
/// via SSH ou pelo Docker Desktop a partir do Windows.
/// </summary>
public partial class ServidorLinuxWindow : Window
{
    /// <summary>
    /// Timer period. The period text built in AtualizarGraficos and the toggle tooltip in the XAML
    /// also say five seconds, so change all three together.
    /// </summary>
    private static readonly TimeSpan IntervaloAtualizacao = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Plain text file holding the window's RestoreBounds as Rect text. OnClosing writes it with
    /// the invariant culture and LerPosicao parses it.
    /// </summary>
    private static readonly string ArquivoPosicao = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "GalraRo", "SelsaTro", "GerenciadorLinux.posicao");
    /// <summary>
    /// Maximum number of container series per chart. It must not exceed the length of CoresSeries,
    /// because MostrarSeriesContainers indexes that array by the series rank.
    /// </summary>
    private const int SeriesPorGrafico = 6;
    private readonly DadosConexaoServidorLinux conexao;
    private readonly Action<string> registrarChaveSsh;
    /// <summary>
    /// Owned by this window and disposed in Window_Closed; every Docker command goes through it via
    /// docker.
    /// </summary>
    private readonly SessaoServidorLinux sessao;
    /// <summary>
    /// Shared with the logs and details windows opened from the container rows, so they run their
    /// commands over the same session.
    /// </summary>
    private readonly DockerServidorLinux docker;
    private readonly DispatcherTimer temporizador;
    /// <summary>
    /// Bound to listaGrupos. MostrarContainers edits it in place instead of replacing it, so groups
    /// and rows keep their Expandido and Visivel state across refreshes.
    /// </summary>
    private readonly ObservableCollection<GrupoContainers> grupos = new();
    /// <summary>
    /// Receives one sample per successful read in RegistrarLeitura. It is also handed to
    /// DetalhesContainerWindow, which reads the same history.
    /// </summary>
    private readonly HistoricoMetricas historico = new();
    /// <summary>
    /// Source of gridProcessos through the live-sorted, filtered default view set up in
    /// InicializarRecursos. CarregarProcessos updates its rows by PID rather than replacing them.
    /// </summary>
    private readonly ObservableCollection<LinhaProcesso> processos = new();
    /// <summary>
    /// Replaced as a whole on each load. The filter methods build new sorted lists from it for the
    /// grid and never modify it.
    /// </summary>
    private List<LinhaImagem> imagens = new();
    private List<LinhaVolume> volumes = new();
    /// <summary>
    /// Re-entrancy guard for Atualizar. A timer tick, a button click or the Docker Desktop retry
    /// loop that arrives while a read is in flight returns at once.
    /// </summary>
    private bool atualizando;
    /// <summary>
    /// Set when the user rejects the host key. It blocks every later refresh, including the
    /// timer's, until btnAtualizar_Click clears it.
    /// </summary>
    private bool conexaoRecusada;
    /// <summary>
    /// One of "Nome", "Cpu" or "Memoria", matching the Tag of the column header buttons; any other
    /// value sorts by name.
    /// </summary>
    private string ordem = "Nome";
    private bool ordemDecrescente;
    /// <summary>
    /// True only while the retry loop in btnAbrirDockerDesktop_Click runs. MostrarErro reads it so
    /// it doesn't offer the open button again during that wait.
    /// </summary>
    private bool aguardandoDockerDesktop;
    /// <summary>
    /// Latest list-plus-details task, kept so ObterContainersConhecidos can await a read already in
    /// progress instead of issuing a second one.
    /// </summary>
    private Task<IList<ContainerDocker>>? leituraContainersCompletos;
    /// <summary>
    /// Last list given to MostrarContainers. During a read it may still lack details or stats,
    /// which is why ObterContainersConhecidos checks DetalhesCompletos before reusing it.
    /// </summary>
    private IList<ContainerDocker>? ultimosContainers;
    private ResumoServidorLinux? ultimoResumo;
    /// <summary>
    /// Kept so the orphan button's prompt can quote the count and memory from the last diagnosis.
    /// </summary>
    private DiagnosticoLorlaVo? ultimoDiagnosticoMuWhatsapp;
    private bool carregandoMuWhatsapp;
    private bool imagensEVolumesCarregados;
    private bool carregandoImagensEVolumes;
    private bool carregandoProcessos;

    /// <summary>
    /// Raised from RegistrarLeitura, so it fires only after a read in which both the summary and
    /// the container list succeeded.
    /// </summary>
    public event Action? LeituraConcluida;

    /// <summary>
    /// InicializarRecursos and InicializarGraficos touch named controls, so they must run after
    /// InitializeComponent. The timer is created here but not started; Window_Loaded starts it
    /// after the first read.
    /// </summary>
    public ServidorLinuxWindow(DadosConexaoServidorLinux conexao, Action<string> registrarChaveSsh)
    {
        InitializeComponent();
        this.conexao = conexao;
        this.registrarChaveSsh = registrarChaveSsh;
        sessao = new SessaoServidorLinux(conexao);
        docker = new DockerServidorLinux(sessao);
        listaGrupos.ItemsSource = grupos;
        InicializarRecursos();
        InicializarGraficos();
        lblConexao.Text = $"Conectando a {sessao.Descricao}…";
        temporizador = new DispatcherTimer { Interval = IntervaloAtualizacao };
        // A tick that fires while a previous Atualizar is still awaiting returns through the
        // atualizando guard, so ticks never stack up reads.
        temporizador.Tick += async (s, e) => await Atualizar();
    }

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // The first read runs before the timer starts, so the user's first view comes from this
        // call and not from a tick.
        await Atualizar();
        // The window can close during the await. Checking IsLoaded keeps the timer from starting
        // after Window_Closed has already disposed the session.
        if (IsLoaded && tglAtualizarAutomaticamente.IsChecked == true)
            temporizador.Start();
    }

    private void Window_Closed(object sender, EventArgs e)
    {
        // The timer stops before the session is disposed, so no new tick starts a read on a
        // disposed session.
        temporizador.Stop();
        sessao.Dispose();
    }

    /// <summary>Liga e desliga a atualização automática de 5 em 5 segundos.</summary>
    private void tglAtualizarAutomaticamente_Alterado(object sender, RoutedEventArgs e)
    {
        // The XAML sets IsChecked to True during InitializeComponent, before the constructor
        // assigns temporizador, so this handler can run while the field is still null.
        if (temporizador == null)
            return;

        if (tglAtualizarAutomaticamente.IsChecked == true)
            temporizador.Start();
        else
            temporizador.Stop();
    }

    private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
    {
        // Clearing the refusal flag lets a manual refresh reach the host-key prompt again after
        // the user declined it.
        conexaoRecusada = false;
        // Passing true also reloads images and volumes when one of those tabs is open; timer
        // refreshes skip them.
        await Atualizar(pedidoPeloUsuario: true);
    }

    /// <summary>Abre o Docker Desktop e repete a leitura enquanto ele inicia.</summary>
    private async void btnAbrirDockerDesktop_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            DockerDesktop.Abrir();
        }
        catch (Exception ex)
        {
            // The message names the executable path, so a wrong install location is visible to the
            // user.
            MostrarErro($"Não foi possível abrir o Docker Desktop ({DockerDesktop.Executavel}): {ex.Message}");
            return;
        }

        // Set before the loop so that errors shown while Docker Desktop is still starting don't
        // bring back the open button.
        aguardandoDockerDesktop = true;
        btnAbrirDockerDesktop.Visibility = Visibility.Collapsed;
        lblErro.Text = "Abrindo o Docker Desktop... Os dados aparecem assim que ele terminar de iniciar.";
        try
        {
            // Polls every five seconds for up to three minutes. It stops as soon as a read
            // succeeds, because Atualizar then collapses painelErro, or when the window closes.
            var limite = DateTime.Now.AddMinutes(3);
            while (IsLoaded && painelErro.Visibility == Visibility.Visible && DateTime.Now < limite)
            {
                await Task.Delay(TimeSpan.FromSeconds(5));
                await Atualizar();
            }
        }
        finally
        {
            // Cleared in finally so later Docker Desktop errors offer the open button again, even
            // if a read throws.
            aguardandoDockerDesktop = false;
        }
    }

    private async Task Atualizar(bool pedidoPeloUsuario = false)
    {
        // Skips when a read is in flight or the host key was refused. A skipped call leaves the
        // screen as it was.
        if (atualizando || conexaoRecusada)
            return;
        atualizando = true;
        btnAtualizar.IsEnabled = false;

        try
        {
            // The four reads start here without awaiting, so they run concurrently over the
            // session.
            var tarefaResumo = docker.ObterResumoAsync();
            var tarefaContainers = docker.ObterListaContainersAsync();
            var tarefaDetalhes = docker.ObterDetalhesContainersAsync();
            var tarefaEstatisticas = docker.ObterEstatisticasAsync();
            // Runs as its own task, so the summary cards update as soon as the summary arrives,
            // even while container reads are still pending.
            var exibicaoResumo = ExibirResumoQuandoPronto(tarefaResumo);
            var containersCompletos = CompletarComDetalhes(
                tarefaContainers, tarefaDetalhes);
            // Stored before any await so that tab loaders calling ObterContainersConhecidos
            // meanwhile can share this read.
            leituraContainersCompletos = containersCompletos;
            var containers = await tarefaContainers;
            // First redraw, with names and states only, as soon as the plain list arrives.
            MostrarContainers(containers);
            await containersCompletos;
            // Second redraw on the same list instance, after CompletarComDetalhes has merged the
            // details into it.
            MostrarContainers(containers);
            // Started only after details are in, so the process and messaging loaders find
            // complete containers and don't read them again. It runs while the stats are still
            // being awaited.
            var abaAtiva = AtualizarAbaAtiva(pedidoPeloUsuario);
            // The stats go into the same list that is already on screen; the following
            // MostrarContainers pushes them into the existing rows.
            DockerServidorLinux.AplicarEstatisticas(containers,
                await tarefaEstatisticas);
            MostrarContainers(containers);
            // Awaited so that any failure from the summary display surfaces here and reaches the
            // error panel.
            await exibicaoResumo;
            // The history gets a sample only when the summary and all container reads have
            // succeeded.
            RegistrarLeitura(await tarefaResumo, containers);
            // Each tab loader catches its own errors and shows them in its tab, so a failing tab
            // never reaches the error panel below.
            await abaAtiva;
            // The error panel is hidden only after a complete read; this is also what ends the
            // Docker Desktop retry loop.
            painelErro.Visibility = Visibility.Collapsed;
            lblAtualizadoEm.Text = $"Atualizado às {DateTime.Now:HH:mm:ss}";
        }
        catch (Exception ex) when (Desembrulhar(ex) is ChaveSshNaoConfirmadaException chave)
        {
            // On confirmation the whole read is repeated with the same flag. On refusal,
            // ConfirmarChaveSsh has already set conexaoRecusada and shown the error.
            if (ConfirmarChaveSsh(chave.Fingerprint))
            {
                // Reset only after the prompt, so timer ticks while it is open return through the
                // guard, and before the retry, which the guard would otherwise return at once. The
                // outer finally runs after the retry and resets it again.
                atualizando = false;
                await Atualizar(pedidoPeloUsuario);
            }
        }
        catch (Exception ex)
        {
            var erro = Desembrulhar(ex);
            // Messages from AcessoDockerException and InvalidOperationException are shown as they
            // are. Anything else gets a prefix naming the connection's description.
            var mensagem = erro is AcessoDockerException or InvalidOperationException
                ? erro.Message
                : $"Não foi possível consultar o servidor Linux ({sessao.Descricao}): {erro.Message}";
            // The Docker Desktop button is offered only for an access error marked
            // DockerDesktopFechado, and only when Docker Desktop is installed on this machine.
            MostrarErro(mensagem,
                erro is AcessoDockerException aviso && aviso.DockerDesktopFechado && DockerDesktop.EstaInstalado);
        }
        finally
        {
            atualizando = false;
            btnAtualizar.IsEnabled = true;
        }
    }

    /// <summary>
    /// Both tasks are already running when passed in. It awaits the list first, merges the details
    /// into those same objects and returns the list, so a failure in either read faults the result.
    /// </summary>
    private static async Task<IList<ContainerDocker>> CompletarComDetalhes(
        Task<IList<ContainerDocker>> lista, Task<IList<ContainerDocker>> detalhes)
    {
        var containers = await lista;
        DockerServidorLinux.AplicarDetalhes(containers, await detalhes);
        return containers;
    }

    /// <summary>
    /// A separate async method, so the summary display can run as a task of its own alongside the
    /// container reads.
    /// </summary>
    private async Task ExibirResumoQuandoPronto(Task<ResumoServidorLinux> resumo)
    {
        MostrarResumo(await resumo);
    }

    /// <summary>
    /// Flatten folds nested AggregateExceptions, so InnerException is the first underlying
    /// exception; for example, Aggregate(Aggregate(IOException)) yields the IOException. Other
    /// exceptions pass through unchanged.
    /// </summary>
    private static Exception Desembrulhar(Exception ex)
    {
        return ex is AggregateException agregado ? agregado.Flatten().InnerException! : ex;
    }

    /// <summary>Confirma a fingerprint antes de enviar credenciais a um servidor novo.</summary>
    private bool ConfirmarChaveSsh(string fingerprint)
    {
        var mensagem = "Primeiro acesso SSH a este servidor. Confirme a fingerprint da chave do host com o responsável " +
            "pelo servidor antes de continuar:\n\n" + fingerprint + "\n\nA chave está correta e pode ser registrada?";
        // No is the default result, so pressing Enter doesn't accept an unverified key.
        if (Dialogo.Show(this, mensagem, "Confirmar chave SSH do servidor",
            MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No)
            != MessageBoxResult.Yes)
        {
            // Blocks all refreshes, timer ones included, until the user presses the refresh
            // button.
            conexaoRecusada = true;
            MostrarErro("A chave SSH do servidor não foi confirmada. Nenhuma credencial foi enviada.");
            return false;
        }

        // The session is told to trust the key first, so the retry in Atualizar can connect. The
        // callback then lets the caller keep the key for later sessions.
        sessao.ConfiarNaChave(fingerprint);
        registrarChaveSsh?.Invoke(fingerprint);
        return true;
    }

    private void MostrarErro(string mensagem, bool oferecerAbrirDockerDesktop = false)
    {
        // Shows the message in the error panel without clearing the container list, so the last
        // known list stays visible under it.
        lblErro.Text = mensagem;
        // Não convida a abrir o Docker Desktop que acabou de ser aberto por este mesmo botão.
        btnAbrirDockerDesktop.Visibility = oferecerAbrirDockerDesktop && !aguardandoDockerDesktop
            ? Visibility.Visible : Visibility.Collapsed;
        painelErro.Visibility = Visibility.Visible;
        // The empty-list text changes only when nothing has been loaded yet; otherwise the current
        // filter text is kept.
        lblSemContainers.Text = grupos.Count == 0 ? "Sem dados do servidor." : lblSemContainers.Text;
    }

    // CPU, memória e disco do servidor, a quantidade de núcleos e há quanto tempo ele está ligado.
    private void MostrarResumo(ResumoServidorLinux resumo)
    {
        // Falls back to the plain title when the server returns no hostname; the header text
        // always copies the window title.
        Title = string.IsNullOrWhiteSpace(resumo.Hostname)
            ? "Gerenciador Linux"
            : $"Gerenciador Linux · {resumo.Hostname}";
        lblTitulo.Text = Title;
        lblConexao.Text = $"{sessao.Descricao} · ligado há {Formatar.Tempo(resumo.TempoLigado)}";

        lblCpu.Text = Formatar.Percentual(resumo.CpuPercentual);
        lblCpuNucleos.Text = $"{resumo.Nucleos} núcleos";
        barCpu.Value = resumo.CpuPercentual;
        lblCpuCarga.Text = $"carga média (1, 5, 15 min): {resumo.CargaMedia}";

        MostrarUso(lblMemoria, lblMemoriaTotal, barMemoria, lblMemoriaDetalhe,
            resumo.MemoriaUsadaBytes, resumo.MemoriaTotalBytes,
            $"{Formatar.Bytes(resumo.MemoriaDisponivelBytes)} disponíveis");

        // A zero swap total means the server has no swap, so the card shows a dash instead of "0
        // of 0".
        if (resumo.SwapTotalBytes == 0)
        {
            lblSwap.Text = "–";
            lblSwapTotal.Text = "";
            barSwap.Value = 0;
            lblSwapDetalhe.Text = "servidor sem swap";
        }
        else
        {
            MostrarUso(lblSwap, lblSwapTotal, barSwap, lblSwapDetalhe,
                resumo.SwapUsadoBytes, resumo.SwapTotalBytes,
                resumo.SwapUsadoBytes == 0 ? "sem uso de swap" : "uso de swap indica falta de memória");
        }

        MostrarUso(lblDisco, lblDiscoTotal, barDisco, lblDiscoDetalhe,
            resumo.DiscoUsadoBytes, resumo.DiscoTotalBytes,
            $"{Formatar.Bytes(resumo.DiscoTotalBytes - resumo.DiscoUsadoBytes)} livres");
    }

    /// <summary>
    /// Fills one usage card and picks the bar colour by percentage. For example, 7.5 GB of 8 GB is
    /// 93.75 %, giving Erro; 6.2 of 8 is 77.5 %, giving MuLaranja; anything below 75 % gives
    /// MuAzul. A zero maximum shows 0 % instead of dividing by zero.
    /// </summary>
    private static void MostrarUso(TextBlock valor, TextBlock total, System.Windows.Controls.ProgressBar barra,
        TextBlock detalhe, long usado, long maximo, string textoDetalhe)
    {
        double percentual = maximo > 0 ? 100.0 * usado / maximo : 0;
        valor.Text = Formatar.Bytes(usado);
        total.Text = $"de {Formatar.Bytes(maximo)} · {Formatar.Percentual(percentual)}";
        barra.Value = percentual;
        // The three brush keys must exist in the application resources, because FindResource
        // throws when a key is missing.
        barra.Foreground = (Brush)System.Windows.Application.Current.FindResource(
            percentual >= 90 ? "Erro" : percentual >= 75 ? "MuLaranja" : "MuAzul");
        detalhe.Text = textoDetalhe;
    }

    /// <summary>Atualiza as linhas sem reconstruir os grupos já expandidos.</summary>
    private void MostrarContainers(System.Collections.Generic.IList<ContainerDocker> containers)
    {
        ultimosContainers = containers;
        // Groups by Projeto, or by the container's own name when it has none, so a standalone
        // container forms a one-row group.
        var porProjeto = containers.GroupBy(c => c.Projeto ?? c.Nome)
            .ToDictionary(g => g.Key, g => g.ToList());

        // Snapshots the groups to remove with ToList first, because removing from an
        // ObservableCollection while enumerating it throws.
        foreach (var grupo in grupos.Where(g => !porProjeto.ContainsKey(g.Projeto)).ToList())
            grupos.Remove(grupo);

        foreach (var projeto in porProjeto)
        {
            // An existing group object is reused, so its Expandido state survives the refresh.
            var grupo = grupos.FirstOrDefault(g => g.Projeto == projeto.Key);
            if (grupo == null)
            {
                grupo = new GrupoContainers(projeto.Key);
                grupos.Add(grupo);
            }

            // Rows whose Id no longer appears in the project are dropped. Surviving rows are
            // updated in place, so their Ocupado and Visivel flags persist while an action runs.
            foreach (var linha in grupo.Linhas.Where(l => projeto.Value.All(c => c.Id != l.Id)).ToList())
                grupo.Linhas.Remove(linha);
            foreach (var container in projeto.Value)
            {
                var linha = grupo.Linhas.FirstOrDefault(l => l.Id == container.Id);
                if (linha == null)
                    grupo.Linhas.Add(new LinhaContainer(container));
                else
                    linha.Atualizar(container);
            }
            // Runs after the group's rows change, so the group's values, which Ordenar also uses,
            // reflect the current rows.
            grupo.AtualizarResumo();
        }

        int emExecucao = containers.Count(c => c.EmExecucao);
        lblResumoContainers.Text =
            $"{emExecucao} em execução · {containers.Count} no total · {grupos.Count} projetos";
        // Totals appear only when something is running and at least one stats value has arrived,
        // so they stay blank during the first two redraws of a read.
        lblTotaisContainers.Text = emExecucao > 0 && containers.Any(c => c.CpuPercentual != null)
            ? $"CPU {Formatar.Percentual(containers.Sum(c => c.CpuPercentual ?? 0))} · " +
              $"RAM {Formatar.Bytes(containers.Sum(c => c.MemoriaBytes ?? 0))}"
            : "";

        // Sorting, filtering and tab headers are reapplied on every redraw, because the rows added
        // above are appended at the end and haven't been through the filter yet.
        Ordenar();
        AplicarFiltro();
        MostrarTotaisAbas();
    }

    // Filtro e ordenação.
    private void filtro_Alterado(object sender, RoutedEventArgs e)
    {
        AplicarFiltro();
    }

    private void AplicarFiltro()
    {
        // Filter events can fire during InitializeComponent, before listaGrupos is connected, so
        // early calls are skipped.
        if (listaGrupos == null)
            return;
        string busca = txtBusca.Text;
        bool somenteEmExecucao = chkSomenteEmExecucao.IsChecked == true;

        foreach (var grupo in grupos)
        {
            // A search that matches the project name shows all of its rows; otherwise each row is
            // matched on its own through Corresponde. For example, "api" shows every row of
            // project "crm-api", but with the running-only box checked only its running rows stay
            // visible.
            bool batePeloProjeto = !string.IsNullOrWhiteSpace(busca) &&
                grupo.Projeto.IndexOf(busca.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
            foreach (var linha in grupo.Linhas)
                linha.Visivel = (batePeloProjeto || linha.Corresponde(busca)) && (!somenteEmExecucao || linha.EmExecucao);
            grupo.Visivel = grupo.Linhas.Any(l => l.Visivel);
            // Any group with a hit is expanded while a search is active, so matches aren't hidden
            // inside collapsed groups. Clearing the search doesn't collapse them again.
            if (!string.IsNullOrWhiteSpace(busca) && grupo.Visivel)
                grupo.Expandido = true;
        }
        lblSemContainers.Visibility = grupos.Any(g => g.Visivel) ? Visibility.Collapsed : Visibility.Visible;
        // The text tells an empty server apart from a list that the filter has hidden entirely.
        lblSemContainers.Text = grupos.Count > 0 ? "Nenhum container corresponde ao filtro." : "Nenhum container neste servidor.";
    }

    private void ordenar_Click(object sender, RoutedEventArgs e)
    {
        // The Tag of the header button is one of the three keys handled in Ordenar.
        string nova = (string)((System.Windows.Controls.Button)sender).Tag;
        // Clicking the current column flips the direction; a new column starts ascending for Nome
        // and descending for Cpu or Memoria. For example, from NOME ↑, clicking CPU gives CPU ↓,
        // and clicking it again gives CPU ↑.
        ordemDecrescente = nova == ordem ? !ordemDecrescente : nova != "Nome";
        ordem = nova;
        lblOrdemNome.Text = "NOME" + (ordem == "Nome" ? (ordemDecrescente ? " ↓" : " ↑") : "");
        lblOrdemCpu.Text = "CPU" + (ordem == "Cpu" ? (ordemDecrescente ? " ↓" : " ↑") : "");
        lblOrdemMemoria.Text = "MEMÓRIA" + (ordem == "Memoria" ? (ordemDecrescente ? " ↓" : " ↑") : "");
        Ordenar();
    }

    private void Ordenar()
    {
        // Groups sort by their own values; the name key is lower-cased so the order ignores case.
        Func<GrupoContainers, IComparable> chaveGrupo = ordem switch
        {
            "Cpu" => g => g.Cpu,
            "Memoria" => g => g.Memoria,
            _ => g => g.Projeto.ToLowerInvariant()
        };
        // Rows without stats get -1, so they fall below every measured value. The literal -1L
        // keeps the fallback boxed as long like MemoriaBytes, because comparing a boxed int with a
        // boxed long throws.
        Func<LinhaContainer, IComparable> chaveLinha = ordem switch
        {
            "Cpu" => l => l.Container.CpuPercentual ?? -1,
            "Memoria" => l => l.Container.MemoriaBytes ?? -1L,
            _ => l => l.Servico.ToLowerInvariant()
        };
        // The same direction applies to groups and to the rows inside each group.
        Reordenar(grupos, chaveGrupo);
        foreach (var grupo in grupos)
            Reordenar(grupo.Linhas, chaveLinha);
    }

    /// <summary>
    /// Computes the target order, then moves items one at a time, so the bound controls get Move
    /// notifications instead of a Reset. For example, [C, A, B] becomes [A, C, B] after moving A,
    /// then [A, B, C] after moving B; C is already in place.
    /// </summary>
    private void Reordenar<T>(ObservableCollection<T> colecao, Func<T, IComparable> chave)
    {
        var ordenada = (ordemDecrescente ? colecao.OrderByDescending(chave) : colecao.OrderBy(chave)).ToList();
        for (int i = 0; i < ordenada.Count; i++)
        {
            int atual = colecao.IndexOf(ordenada[i]);
            if (atual != i)
                colecao.Move(atual, i);
        }
    }

    private void grupo_Clique(object sender, MouseButtonEventArgs e)
    {
        // Clicks on the header buttons are handled by the buttons themselves; only clicks
        // elsewhere on the header row toggle the group.
        if (((System.Windows.FrameworkElement)sender).DataContext is GrupoContainers grupo)
            grupo.Expandido = !grupo.Expandido;
    }

    private void porta_Click(object sender, RoutedEventArgs e)
    {
        // The Tag holds the port bound from Portas.
        int porta = (int)((Hyperlink)sender).Tag;
        string host = sessao.UsaWsl || string.IsNullOrWhiteSpace(conexao.Host) ? "localhost" : conexao.Host;
        // UseShellExecute hands the URL to the default browser.
        Process.Start(new ProcessStartInfo($"http://{host}:{porta}") { UseShellExecute = true });
    }

    private void logs_Click(object sender, RoutedEventArgs e)
    {
        var linha = (LinhaContainer)((System.Windows.FrameworkElement)sender).DataContext;
        // Non-modal and owned by this window, so several log windows can stay open while refreshes
        // continue.
        new LogsContainerWindow(docker, linha.Container) { Owner = this }.Show();
    }

    private async void iniciar_Click(object sender, RoutedEventArgs e)
    {
        // Single-row actions pass a one-element array; with no group, ExecutarAcao finds the row's
        // group itself.
        await ExecutarAcao(new[] { LinhaDo(sender) }, AcaoContainer.Iniciar);
    }

    private async void parar_Click(object sender, RoutedEventArgs e)
    {
        await ExecutarAcao(new[] { LinhaDo(sender) }, AcaoContainer.Parar);
    }

    private async void reiniciar_Click(object sender, RoutedEventArgs e)
    {
        await ExecutarAcao(new[] { LinhaDo(sender) }, AcaoContainer.Reiniciar);
    }

    private async void excluir_Click(object sender, RoutedEventArgs e)
    {
        await ExecutarAcao(new[] { LinhaDo(sender) }, AcaoContainer.Excluir);
    }

    private async void grupoIniciar_Click(object sender, RoutedEventArgs e)
    {
        var grupo = GrupoDo(sender);
        // Start acts only on stopped rows and stop only on running ones, while restart and delete
        // take every row. An empty selection makes ExecutarAcao return without a prompt.
        await ExecutarAcao(grupo.Linhas.Where(l => l.Parado).ToList(), AcaoContainer.Iniciar, grupo);
    }

    private async void grupoParar_Click(object sender, RoutedEventArgs e)
    {
        var grupo = GrupoDo(sender);
        await ExecutarAcao(grupo.Linhas.Where(l => l.EmExecucao).ToList(), AcaoContainer.Parar, grupo);
    }

    private async void grupoReiniciar_Click(object sender, RoutedEventArgs e)
    {
        var grupo = GrupoDo(sender);
        await ExecutarAcao(grupo.Linhas.ToList(), AcaoContainer.Reiniciar, grupo);
    }

    private async void grupoExcluir_Click(object sender, RoutedEventArgs e)
    {
        var grupo = GrupoDo(sender);
        await ExecutarAcao(grupo.Linhas.ToList(), AcaoContainer.Excluir, grupo);
    }

    private static LinhaContainer LinhaDo(object sender)
    {
        return (LinhaContainer)((System.Windows.FrameworkElement)sender).DataContext;
    }

    private static GrupoContainers GrupoDo(object sender)
    {
        return (GrupoContainers)((System.Windows.FrameworkElement)sender).DataContext;
    }

    /// <summary>
    /// Returns without doing anything for an empty list or when any row is already busy. Otherwise
    /// it confirms, marks the rows busy, and runs the action row by row, so one failure doesn't
    /// stop the rest. Failures are collected into a single dialog, then the list is refreshed.
    /// </summary>
    private async Task ExecutarAcao(IList<LinhaContainer> linhas, AcaoContainer acao,
        GrupoContainers? grupo = null)
    {
        if (linhas.Count == 0 || linhas.Any(linha => !linha.Livre) || !Confirmar(linhas, acao, grupo))
            return;

        var falhas = new List<string>();
        // For a single row, finds the group that contains it so the group header can reflect the
        // busy state.
        var grupoAfetado = grupo ?? grupos.FirstOrDefault(item => item.Linhas.Contains(linhas[0]));
        // Ocupado feeds the rows' Livre binding, which disables their buttons until the finally
        // block clears it.
        foreach (var linha in linhas)
            linha.Ocupado = true;
        grupoAfetado?.AtualizarResumo();
        try
        {
            foreach (var linha in linhas)
            {
                try
                {
                    // Awaited in sequence, so the commands for a group run one after another, in
                    // row order.
                    var resultado = await docker.ExecutarAcaoAsync(linha.Container, acao);
                    // Each command is logged with the Windows user, the container, the exit code
                    // and the message.
                    GravarLog.LogToFile(
                        $"[Servidor Linux] {Environment.UserName} executou {acao} no container {linha.Nome} ({linha.IdCurto}) em {sessao.Descricao}: código {resultado.Codigo} {resultado.Mensagem}");
                    if (!resultado.Sucesso)
                        falhas.Add($"{linha.Nome}: {resultado.Mensagem}");
                }
                catch (Exception ex)
                {
                    GravarLog.LogToFile($"[Servidor Linux] Falha ao executar {acao} no container {linha.Nome}\n{ObterStackTraceCompleta.Obter(ex)}");
                    falhas.Add($"{linha.Nome}: {Desembrulhar(ex).Message}");
                }
            }
            if (falhas.Count > 0)
                Dialogo.Show(this, string.Join("\n\n", falhas), $"Não foi possível {verbo(acao)}",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            // If a read is already running, this call returns at once and the new state appears on
            // the next refresh.
            await Atualizar();
        }
        finally
        {
            // Cleared in finally so the rows become usable again even if the refresh throws.
            foreach (var linha in linhas)
                linha.Ocupado = false;
            grupoAfetado?.AtualizarResumo();
        }
    }

    private bool Confirmar(IList<LinhaContainer> linhas, AcaoContainer acao, GrupoContainers? grupo)
    {
        // Starting needs no confirmation; delete has its own prompt; stop and restart share the
        // one below.
        if (acao == AcaoContainer.Iniciar)
            return true;
        if (acao == AcaoContainer.Excluir)
            return ConfirmarExclusao(linhas, grupo);
        string alvo = grupo != null ? $"os containers do projeto {grupo.Projeto}" : $"o container {linhas[0].Nome}";
        // A critical row adds the warning about messaging sessions and switches the icon from a
        // question to a warning.
        bool critico = linhas.Any(linha => linha.Critico);
        var aviso = critico
            ? "\n\nAtenção: inclui o MU WhatsApp. As sessões do WhatsApp serão desconectadas e " +
              "reconectadas quando ele voltar."
            : "";
        var mensagem = acao == AcaoContainer.Parar
            ? $"Parar {alvo}? O serviço fica fora do ar até ser iniciado de novo.{aviso}"
            : $"Reiniciar {alvo}? O serviço fica indisponível por alguns segundos.{aviso}";
        // No is the default result, so an accidental Enter cancels the action.
        return Dialogo.Show(this, mensagem, acao == AcaoContainer.Parar ? "Parar" : "Reiniciar",
            MessageBoxButton.YesNo, critico ? MessageBoxImage.Warning : MessageBoxImage.Question,
            MessageBoxResult.No) == MessageBoxResult.Yes;
    }

    /// <summary>Exclusão com os nomes exatos e o detalhe de que os volumes são preservados.</summary>
    private bool ConfirmarExclusao(IList<LinhaContainer> linhas, GrupoContainers? grupo)
    {
        // Lists the exact names to be removed and states that volumes are preserved.
        string titulo = grupo == null ? "Excluir container" : "Excluir containers do projeto";
        string lista = grupo == null
            ? $"O container {linhas[0].Nome} será parado e removido."
            : $"Containers do projeto {grupo.Projeto} que serão parados e removidos:\n" +
              string.Join("\n", linhas.Select(linha => $"• {linha.Nome}"));
        lista += "\n\nOs volumes são preservados. Os serviços ficam fora do ar até que os " +
                 "containers sejam recriados.";

        // When a critical container is involved, the user must type the project name for a group,
        // or the container name for a single row, instead of answering Yes or No.
        if (linhas.Any(linha => linha.Critico))
        {
            string tipo = grupo == null ? "container" : "projeto";
            string nome = grupo?.Projeto ?? linhas[0].Nome;
            return ConfirmarDigitandoWindow.Confirmar(this, titulo, lista +
                "\n\nAs sessões do WhatsApp serão desconectadas. Para confirmar, digite o nome do " +
                tipo + ":", nome, "Excluir");
        }

        return Dialogo.Show(this, lista + "\n\nDeseja excluir?", titulo, MessageBoxButton.YesNo,
            MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes;
    }

    /// <summary>
    /// Used for the failure dialog title. Any action other than the first three is reported as a
    /// deletion.
    /// </summary>
    private static string verbo(AcaoContainer acao) => acao switch
    {
        AcaoContainer.Iniciar => "iniciar",
        AcaoContainer.Parar => "parar",
        AcaoContainer.Reiniciar => "reiniciar",
        _ => "excluir"
    };

    /// <summary>Abre na posição salva, ou ao lado da janela principal, sempre dentro da área útil do monitor.</summary>
    internal void PosicionarParaAbrir(Window janelaPrincipal)
    {
        // Working areas from Windows Forms are in device pixels and this transform converts them
        // to WPF units. Identity is used when the main window has no presentation source.
        var paraDips = PresentationSource.FromVisual(janelaPrincipal)?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
        // The monitor of the main window is the fallback area when no saved position can be used.
        var areaPrincipal = ObterAreaUtil(
            System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(janelaPrincipal).Handle), paraDips);
        var salva = LerPosicao();
        var areaSalva = Rect.Empty;
        if (!salva.IsEmpty)
        {
            // A saved position counts only if its centre falls in some monitor's working area. A
            // window saved partly off-screen still finds its monitor, while one saved on a monitor
            // that is gone falls back.
            var centro = new Point(salva.Left + salva.Width / 2, salva.Top + salva.Height / 2);
            var monitor = System.Windows.Forms.Screen.AllScreens
                .FirstOrDefault(tela => ObterAreaUtil(tela, paraDips).Contains(centro));
            if (monitor != null)
                areaSalva = ObterAreaUtil(monitor, paraDips);
        }

        var area = areaSalva.IsEmpty ? areaPrincipal : areaSalva;
        var posicao = areaSalva.IsEmpty ? PosicaoInicial(janelaPrincipal, areaPrincipal) : salva;
        // On a small monitor the minimum size is lowered first, so the clamps below can't produce
        // a window larger than the area. For example, with a 700-wide area and MinWidth 760,
        // MinWidth becomes 700.
        MinWidth = Math.Min(MinWidth, area.Width);
        MinHeight = Math.Min(MinHeight, area.Height);
        Width = Math.Min(area.Width, Math.Max(MinWidth, posicao.Width));
        Height = Math.Min(area.Height, Math.Max(MinHeight, posicao.Height));
        // Keeps the whole window inside the area. For example, with an area from 0 to 1920, Width
        // 1100 and a saved Left of 1500, Left becomes min(1500, 820) = 820.
        Left = Math.Max(area.Left, Math.Min(posicao.Left, area.Right - Width));
        Top = Math.Max(area.Top, Math.Min(posicao.Top, area.Bottom - Height));
    }

    private Rect PosicaoInicial(Window janelaPrincipal, Rect areaUtil)
    {
        // A normal main window is used through the part of it that is inside the working area; a
        // maximized or minimized one makes the whole area the reference.
        var referencia = janelaPrincipal.WindowState == WindowState.Normal
            ? Rect.Intersect(new Rect(janelaPrincipal.Left, janelaPrincipal.Top,
                janelaPrincipal.ActualWidth, janelaPrincipal.ActualHeight), areaUtil)
            : areaUtil;
        // Intersect returns Empty when the main window lies outside the area, and then the whole
        // area is used.
        if (referencia.IsEmpty)
            referencia = areaUtil;

        // The size is kept between the minimum and the XAML size, shrunk to the reference minus
        // 100. For example, a 1920x1040 reference at the origin gives 1100x760 at (804, 48), 16
        // from the right edge and 48 below the top.
        double largura = Math.Min(Width, Math.Max(MinWidth, referencia.Width - 100));
        double altura = Math.Min(Height, Math.Max(MinHeight, referencia.Height - 100));
        return new Rect(referencia.Right - largura - 16, referencia.Top + 48, largura, altura);
    }

    private static Rect ObterAreaUtil(System.Windows.Forms.Screen monitor, Matrix paraDips)
    {
        // WorkingArea excludes the taskbar. Both corners are transformed so the result is a
        // WPF-unit rectangle.
        var area = monitor.WorkingArea;
        return new Rect(paraDips.Transform(new Point(area.Left, area.Top)),
            paraDips.Transform(new Point(area.Right, area.Bottom)));
    }

    /// <summary>
    /// Returns Empty for a missing or unreadable file, a parse error, a non-positive size, or
    /// infinite or NaN coordinates. A stored "Empty" rect also fails the width check.
    /// </summary>
    private static Rect LerPosicao()
    {
        try
        {
            if (!File.Exists(ArquivoPosicao))
                return Rect.Empty;
            var posicao = Rect.Parse(File.ReadAllText(ArquivoPosicao));
            bool valida = posicao.Width > 0 && posicao.Height > 0 &&
                !double.IsInfinity(posicao.Left) && !double.IsInfinity(posicao.Top) &&
                !double.IsInfinity(posicao.Right) && !double.IsInfinity(posicao.Bottom) &&
                !double.IsNaN(posicao.Left) && !double.IsNaN(posicao.Top);
            return valida ? posicao : Rect.Empty;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or FormatException
            or InvalidOperationException or ArgumentException or OverflowException)
        {
            return Rect.Empty;
        }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // The base method runs first, so Closing handlers that cancel are honoured and no position
        // is saved for a window that stays open.
        base.OnClosing(e);
        if (e.Cancel || RestoreBounds.IsEmpty)
            return;

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ArquivoPosicao)!);
            // RestoreBounds keeps the normal-state bounds even when the window closes maximized,
            // so it reopens at its normal size. Failures are only logged and the window still
            // closes.
            File.WriteAllText(ArquivoPosicao, RestoreBounds.ToString(CultureInfo.InvariantCulture));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            GravarLog.LogToFile("Falha ao salvar a posição do Gerenciador Linux: " + ex.Message);
        }
    }

    private void RegistrarLeitura(ResumoServidorLinux resumo, IList<ContainerDocker> containers)
    {
        // Kept for the chart maximums in AtualizarGraficos.
        ultimoResumo = resumo;
        historico.Registrar(resumo, containers);
        // The messaging tab appears only while some container name contains the text "lorlavo",
        // compared without regard to case.
        abaMuWhatsapp.Visibility = containers.Any(c => c.Nome.IndexOf("lorlavo", StringComparison.OrdinalIgnoreCase) >= 0)
            ? Visibility.Visible : Visibility.Collapsed;
        AtualizarGraficos();
        LeituraConcluida?.Invoke();
    }

    private void InicializarGraficos()
    {
        // Memory charts format their values as byte sizes and CPU charts as percentages. The
        // server CPU chart is fixed at 100; the memory maximums are set on each read.
        graficoCartaoMemoria.FormatarValor = v => Formatar.Bytes((long)v);
        graficoCpuServidor.Maximo = 100;
        graficoCpuServidor.FormatarValor = v => Formatar.Percentual(v);
        graficoMemoriaServidor.FormatarValor = v => Formatar.Bytes((long)v);
        graficoCpuContainers.FormatarValor = v => Formatar.Percentual(v);
        graficoMemoriaContainers.FormatarValor = v => Formatar.Bytes((long)v);
        graficoMemoriaContainers.EmBytes = true;
    }

    private void AtualizarGraficos()
    {
        var azul = (Brush)FindResource("MuAzul");
        var laranja = (Brush)FindResource("MuLaranja");
        // The card chart and the large chart get the same sample lists, so both always show the
        // same period.
        var cpu = historico.CpuServidor.ToList();
        var memoria = historico.MemoriaServidorBytes.ToList();

        graficoCartaoCpu.Mostrar(new[] { new SerieGrafico { Cor = azul, Valores = cpu } });
        // The memory charts scale to the machine's total RAM, which stays null until a summary has
        // been read.
        graficoCartaoMemoria.Maximo = ultimoResumo?.MemoriaTotalBytes;
        graficoCartaoMemoria.Mostrar(new[] { new SerieGrafico { Cor = azul, Valores = memoria } });
        graficoCpuServidor.Mostrar(new[] { new SerieGrafico { Cor = azul, Valores = cpu } });
        graficoMemoriaServidor.Maximo = ultimoResumo?.MemoriaTotalBytes;
        graficoMemoriaServidor.Mostrar(new[] { new SerieGrafico { Cor = laranja, Valores = memoria } });

        // The chart headers keep their static text until the first sample exists.
        if (cpu.Count > 0)
        {
            lblGraficoCpuServidor.Text =
                $"CPU do servidor · agora {Formatar.Percentual(cpu.Last())} · pico {Formatar.Percentual(cpu.Max())}";
            lblGraficoMemoriaServidor.Text =
                $"Memória do servidor · agora {Formatar.Bytes((long)memoria.Last())} · pico {Formatar.Bytes((long)memoria.Max())}";
        }

        MostrarSeriesContainers(graficoCpuContainers, legendaCpuContainers, historico.CpuContainers);
        MostrarSeriesContainers(graficoMemoriaContainers, legendaMemoriaContainers, historico.MemoriaContainersBytes);
        // The period text appears only once the history has a start time.
        lblPeriodoGraficos.Text = historico.Inicio.HasValue
            ? $"Desde que esta janela foi aberta ({historico.Inicio:HH:mm}), até os últimos 30 minutos, a cada 5 segundos. " +
              $"Os gráficos por container mostram os {SeriesPorGrafico} que mais consomem agora; os demais estão nos detalhes de cada container."
            : "";
    }

    /// <summary>Mostra os containers que mais consomem agora, com uma cor fixa por posição.</summary>
    private void MostrarSeriesContainers(GraficoLinha grafico, ItemsControl legenda, Dictionary<string, List<double>> dados)
    {
        // Containers with no real sample are dropped, since NaN marks a missing reading. The rest
        // are ranked by their latest real value, and the top SeriesPorGrafico are kept. Colours
        // follow rank, then the list is re-sorted by name for the legend. For example, latest
        // values 40, 12 and 5 take colours 0, 1 and 2 whatever their names.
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
        grafico.Mostrar(series);
        // The legend shares the same SerieGrafico objects as the chart, so each swatch matches its
        // line.
        legenda.ItemsSource = series;
    }

    private void detalhes_Click(object sender, RoutedEventArgs e)
    {
        var linha = (LinhaContainer)((System.Windows.FrameworkElement)sender).DataContext;
        // The details window gets the shared history and this window, besides the container.
        new DetalhesContainerWindow(docker, linha.Container, historico, this) { Owner = this }.Show();
    }

    private async Task CarregarMuWhatsapp()
    {
        if (carregandoMuWhatsapp)
            return;
        carregandoMuWhatsapp = true;
        try
        {
            // The port comes from the container list, reusing a complete read when one exists.
            int porta = DockerServidorLinux.PortaLorlaVo(await ObterContainersConhecidos());
            var diagnostico = await docker.ObterDiagnosticoLorlaVoAsync(porta);
            ultimoDiagnosticoMuWhatsapp = diagnostico;

            // Counts and memory are summed over all sessions; a session with no memory value
            // counts as 0.
            int conectadas = diagnostico.Sessoes.Count(s => s.Conectada);
            long memoriaSessoes = diagnostico.Sessoes.Sum(s => s.MemoriaBytes ?? 0);
            lblSessoesConectadas.Text = $"{conectadas}";
            lblSessoesTotal.Text = $"de {diagnostico.Sessoes.Count} sessões abertas no MuWhatsapp";
            lblMemoriaSessoes.Text = Formatar.Bytes(memoriaSessoes);
            // Integer average, guarded for zero sessions; for example, 3 sessions using 900 MB
            // show 300 MB each.
            lblMemoriaMediaSessao.Text = diagnostico.Sessoes.Count > 0
                ? $"média de {Formatar.Bytes(memoriaSessoes / diagnostico.Sessoes.Count)} por sessão"
                : "nenhuma sessão aberta";
            lblMemoriaContainerMuWhatsapp.Text = diagnostico.MemoriaContainerBytes.HasValue
                ? Formatar.Bytes(diagnostico.MemoriaContainerBytes.Value)
                : "–";
            lblMuWhatsappLigado.Text = $"MU WhatsApp ligado há {Formatar.Tempo(diagnostico.TempoLigado)}";
            lblOrfaos.Text = $"{diagnostico.OrfaosProcessos}";
            lblOrfaosDetalhe.Text = diagnostico.OrfaosProcessos > 0
                ? $"{Formatar.Bytes(diagnostico.OrfaosMemoriaBytes)} em processos sem sessão"
                : "nenhum processo sobrando";
            btnEncerrarOrfaos.Visibility = diagnostico.OrfaosProcessos > 0 ? Visibility.Visible : Visibility.Collapsed;

            // The rows are anonymous objects carrying numeric sort keys next to their display
            // text, so the grid's SortMemberPath sorts memory and idle time by number. A session
            // that has never sent anything gets -1 and sorts first in ascending order.
            gridSessoes.ItemsSource = diagnostico.Sessoes
                .OrderBy(s => s.Sessao)
                .Select(s => new
                {
                    s.Sessao,
                    s.Conectada,
                    s.Status,
                    StatusTexto = s.Conectada ? "Conectada" : s.Status,
                    s.Processos,
                    Memoria = s.MemoriaBytes ?? 0,
                    MemoriaTexto = s.MemoriaBytes.HasValue ? Formatar.Bytes(s.MemoriaBytes.Value) : "",
                    OciosaSegundos = s.OciosaSegundos ?? -1,
                    Ociosa = s.OciosaSegundos.HasValue
                        ? Formatar.Tempo(TimeSpan.FromSeconds(s.OciosaSegundos.Value))
                        : "sem envio ainda",
                    UltimoEnvio = s.UltimoEnvio.HasValue
                        ? s.UltimoEnvio.Value.ToLocalTime().ToString("dd/MM HH:mm")
                        : ""
                })
                .ToList();

            lblMuWhatsappEstado.Text =
                $"Leitura do MU WhatsApp em localhost:{porta} às {DateTime.Now:HH:mm:ss}. A memória é a PSS (memória realmente ocupada por sessão, " +
                "dividindo a compartilhada), a mesma medida da tela de recursos do Enterprise.";
        }
        catch (Exception ex)
        {
            // On failure only the status line changes; the cards keep their previous values.
            lblMuWhatsappEstado.Text = Desembrulhar(ex).Message;
        }
        finally
        {
            carregandoMuWhatsapp = false;
        }
    }

    private async void btnEncerrarOrfaos_Click(object sender, RoutedEventArgs e)
    {
        // The prompt quotes the figures from the last diagnosis; the command itself works on
        // whatever the service finds now.
        var diagnostico = ultimoDiagnosticoMuWhatsapp;
        if (diagnostico == null || Dialogo.Show(this,
                $"Encerrar {diagnostico.OrfaosProcessos} processo(s) do Chromium que sobraram sem sessão " +
                $"({Formatar.Bytes(diagnostico.OrfaosMemoriaBytes)})?\n\nAs sessões conectadas não são afetadas.",
                "Encerrar processos órfãos", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
            != MessageBoxResult.Yes)
            return;

        try
        {
            // The port is read again from the containers, as in CarregarMuWhatsapp.
            int porta = DockerServidorLinux.PortaLorlaVo(await ObterContainersConhecidos());
            var (encerrados, liberados) = await docker.EncerrarOrfaosLorlaVoAsync(porta);
            GravarLog.LogToFile(
                $"[Servidor Linux] {Environment.UserName} encerrou {encerrados} processos órfãos do MU WhatsApp em {sessao.Descricao} ({liberados} bytes)");
            snackbarMensagens.MessageQueue.Enqueue($"{encerrados} processos encerrados, {Formatar.Bytes(liberados)} liberados");
        }
        catch (Exception ex)
        {
            Dialogo.Show(this, Desembrulhar(ex).Message, "Não foi possível encerrar os órfãos",
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        // The diagnosis is reloaded whether the command succeeded or not, so the card shows the
        // new count.
        await CarregarMuWhatsapp();
    }

    private void InicializarRecursos()
    {
        gridProcessos.ItemsSource = processos;
        // Sorting and filtering are set on the default view, which the grid shows because its
        // ItemsSource is this same collection.
        var visao = (ListCollectionView)CollectionViewSource.GetDefaultView(processos);
        visao.SortDescriptions.Add(new SortDescription("Cpu", ListSortDirection.Descending));
        // Live sorting on Cpu and Memoria re-sorts rows as LinhaProcesso.Atualizar changes those
        // values, without rebuilding the list.
        visao.IsLiveSorting = true;
        visao.LiveSortingProperties.Add("Cpu");
        visao.LiveSortingProperties.Add("Memoria");
        // The filter reads the search box each time it is evaluated; filtroProcessos_Alterado
        // calls Refresh to re-run it.
        visao.Filter = item => ((LinhaProcesso)item).Corresponde(txtBuscaProcessos.Text);
        // Adding a SortDescription doesn't set the column's arrow, so the arrow is set here to
        // match.
        gridProcessos.Columns.First(c => (string)c.Header == "CPU").SortDirection = ListSortDirection.Descending;
    }

    private async void abas_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectionChanged also bubbles up from the DataGrids inside the tabs, so only events
        // raised by the TabControl itself count. Selection changes during initialization are
        // ignored.
        if (e.Source != abas || !IsLoaded)
            return;

        // Images and volumes load on the first visit only; processes and messaging sessions reload
        // on every visit.
        if ((abas.SelectedItem == abaImagens || abas.SelectedItem == abaVolumes) && !imagensEVolumesCarregados)
            await CarregarImagensEVolumes();
        else if (abas.SelectedItem == abaProcessos)
            await CarregarProcessos();
        else if (abas.SelectedItem == abaMuWhatsapp)
            await CarregarMuWhatsapp();
    }

    /// <summary>
    /// Called on each refresh. Processes and messaging sessions follow the timer, while images and
    /// volumes reload only on a manual refresh.
    /// </summary>
    private async Task AtualizarAbaAtiva(bool pedidoPeloUsuario)
    {
        if (abas.SelectedItem == abaProcessos)
            await CarregarProcessos();
        else if (abas.SelectedItem == abaMuWhatsapp)
            await CarregarMuWhatsapp();
        else if (pedidoPeloUsuario && (abas.SelectedItem == abaImagens || abas.SelectedItem == abaVolumes))
            await CarregarImagensEVolumes();
    }

    /// <summary>Reaproveita a última leitura completa; só consulta o servidor de novo se faltarem detalhes.</summary>
    private async Task<IList<ContainerDocker>> ObterContainersConhecidos()
    {
        // The first choice is the last list, when every container already has its details.
        if (ultimosContainers != null && ultimosContainers.All(c => c.DetalhesCompletos))
            return ultimosContainers;

        var leitura = leituraContainersCompletos;
        // The second is the read in progress, shared by awaiting it. A faulted or cancelled task
        // is skipped so an earlier failure isn't rethrown here.
        if (leitura != null && !leitura.IsFaulted && !leitura.IsCanceled)
        {
            var lidos = await leitura;
            if (lidos.All(c => c.DetalhesCompletos))
                return lidos;
        }

        // The last resort is a fresh list-and-details read.
        return await CompletarComDetalhes(docker.ObterListaContainersAsync(), docker.ObterDetalhesContainersAsync());
    }

    private void MostrarTotaisAbas()
    {
        // Counts appear only after each list has been loaded at least once.
        abaContainers.Header = ultimosContainers == null ? "Containers" : $"Containers ({ultimosContainers.Count})";
        abaImagens.Header = imagensEVolumesCarregados ? $"Imagens ({imagens.Count})" : "Imagens";
        abaVolumes.Header = imagensEVolumesCarregados ? $"Volumes ({volumes.Count})" : "Volumes";
        abaProcessos.Header = processos.Count > 0 ? $"Processos ({processos.Count})" : "Processos";
    }

    private async Task CarregarImagensEVolumes()
    {
        if (carregandoImagensEVolumes)
            return;
        carregandoImagensEVolumes = true;
        lblResumoImagens.Text = lblResumoVolumes.Text = "Carregando…";
        try
        {
            // Volume sizes are requested first and not awaited here, so the slow size read runs
            // alongside the listing.
            var tamanhos = docker.ObterTamanhosVolumesAsync();
            // The container task is passed without being awaited, so ObterImagensEVolumesAsync
            // decides when it needs it.
            var (lidasImagens, lidosVolumes) = await docker.ObterImagensEVolumesAsync(ObterContainersConhecidos());
            // Volumes are marked pending so the grid can show them before their sizes arrive.
            foreach (var volume in lidosVolumes)
                volume.TamanhoPendente = true;

            imagens = lidasImagens.Select(i => new LinhaImagem(i)).ToList();
            volumes = lidosVolumes.Select(v => new LinhaVolume(v)).ToList();
            imagensEVolumesCarregados = true;
            AplicarFiltroImagens();
            AplicarFiltroVolumes();
            MostrarTotaisAbas();

            // Os tamanhos dos volumes demoram; a lista já pode ser recarregada enquanto chegam.
            carregandoImagensEVolumes = false;
            // A reload that starts during this await builds new lists; PreencherTamanhosVolumes
            // checks which lists are on screen before touching the grid.
            await PreencherTamanhosVolumes(lidosVolumes, tamanhos);
        }
        catch (Exception ex)
        {
            // On failure both summaries show the message, and the previous grids stay as they
            // were.
            lblResumoImagens.Text = lblResumoVolumes.Text = "Não foi possível listar: " + Desembrulhar(ex).Message;
        }
        finally
        {
            carregandoImagensEVolumes = false;
        }
    }

    private async Task PreencherTamanhosVolumes(IList<VolumeDocker> lidos, Task<Dictionary<string, long?>> leituraTamanhos)
    {
        Dictionary<string, long?> tamanhos;
        try
        {
            // A failed size read leaves every size null and still clears the pending marks.
            tamanhos = await leituraTamanhos;
        }
        catch
        {
            tamanhos = new Dictionary<string, long?>();
        }

        foreach (var volume in lidos)
        {
            // A volume missing from the size map gets null.
            volume.TamanhoBytes = tamanhos.TryGetValue(volume.Nome, out var tamanho) ? tamanho : null;
            volume.TamanhoPendente = false;
        }

        // The grid is refreshed only while volumes still wraps this batch, since volumes[0] wraps
        // lidos[0] when they come from the same load. Sizes that arrive for a replaced list change
        // only the old objects.
        if (volumes.Count > 0 && ReferenceEquals(volumes[0].Volume, lidos.FirstOrDefault()))
            AplicarFiltroVolumes();
    }

    private void filtroImagens_Alterado(object sender, RoutedEventArgs e)
    {
        AplicarFiltroImagens();
    }

    private void filtroVolumes_Alterado(object sender, RoutedEventArgs e)
    {
        AplicarFiltroVolumes();
    }

    private void AplicarFiltroImagens()
    {
        if (!imagensEVolumesCarregados)
            return;

        // Newest images come first. The summary counts every image, not only the filtered ones.
        ManterOrdenacao(gridImagens, imagens
            .Where(i => i.Corresponde(txtBuscaImagens.Text) && (chkImagensSemUso.IsChecked != true || !i.EmUso))
            .OrderByDescending(i => i.CriadaEm)
            .ToList());
        var semUso = imagens.Where(i => !i.EmUso).ToList();
        lblResumoImagens.Text = $"{imagens.Count} imagens · {Formatar.Bytes(imagens.Sum(i => i.Tamanho))} · " +
            $"{semUso.Count} sem uso ({Formatar.Bytes(semUso.Sum(i => i.Tamanho))})";
    }

    private void AplicarFiltroVolumes()
    {
        if (!imagensEVolumesCarregados)
            return;

        // Named volumes come before anonymous ones, because false sorts before true, and then
        // volumes sort by name.
        ManterOrdenacao(gridVolumes, volumes
            .Where(v => v.Corresponde(txtBuscaVolumes.Text) && (chkVolumesSemUso.IsChecked != true || !v.EmUso))
            .OrderBy(v => v.Volume.Anonimo)
            .ThenBy(v => v.Nome)
            .ToList());
        lblResumoVolumes.Text = $"{volumes.Count} volumes · {Formatar.Bytes(volumes.Sum(v => v.Tamanho))} · " +
            $"{volumes.Count(v => !v.EmUso)} sem uso";
    }

    /// <summary>Troca as linhas da grade sem perder a ordenação escolhida pelo usuário.</summary>
    private static void ManterOrdenacao<T>(DataGrid grade, IList<T> linhas)
    {
        var ordenacao = grade.Items.SortDescriptions.ToList();
        var direcoes = grade.Columns.ToDictionary(c => c, c => c.SortDirection);
        grade.ItemsSource = linhas;
        foreach (var descricao in ordenacao)
            grade.Items.SortDescriptions.Add(descricao);
        foreach (var coluna in direcoes)
            coluna.Key.SortDirection = coluna.Value;
    }

    private async void removerImagem_Click(object sender, RoutedEventArgs e)
    {
        var linha = (LinhaImagem)((System.Windows.FrameworkElement)sender).DataContext;
        // No is the default result. ExecutarAcaoRecurso reloads the lists whatever the outcome.
        if (Dialogo.Show(this,
                $"Remover a imagem {linha.Nome}:{linha.Tag} ({linha.TamanhoTexto})?\n\n" +
                "Se ela for necessária de novo, será baixada na próxima implantação.",
                "Remover imagem", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
            != MessageBoxResult.Yes)
            return;

        await ExecutarAcaoRecurso($"remover a imagem {linha.Nome}:{linha.Tag}",
            () => docker.RemoverImagemAsync(linha.Imagem));
    }

    private async void limparImagensOrfas_Click(object sender, RoutedEventArgs e)
    {
        // The count and size appear in the prompt only once the lists have been loaded.
        var orfas = imagens.Where(i => i.Imagem.Orfa && !i.EmUso).ToList();
        if (Dialogo.Show(this,
                "Remover as imagens órfãs (sem nome, <none>) que nenhum container usa?\n\n" +
                (imagensEVolumesCarregados
                    ? $"Hoje são {orfas.Count}, somando {Formatar.Bytes(orfas.Sum(i => i.Tamanho))}."
                    : ""),
                "Remover imagens órfãs", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
            != MessageBoxResult.Yes)
            return;

        // Passing true shows the reclaimed space when the command reports it.
        await ExecutarAcaoRecurso("remover as imagens órfãs", () => docker.LimparImagensAsync(false), true);
    }

    private async void limparImagensSemUso_Click(object sender, RoutedEventArgs e)
    {
        var semUso = imagens.Where(i => !i.EmUso).ToList();
        if (Dialogo.Show(this,
                "Remover TODAS as imagens que nenhum container usa" +
                (imagensEVolumesCarregados
                    ? $" ({semUso.Count}, somando {Formatar.Bytes(semUso.Sum(i => i.Tamanho))})"
                    : "") +
                "?\n\nIsso inclui versões anteriores dos sistemas. Voltar para uma delas exigirá baixá-la de novo.",
                "Remover imagens sem uso", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No)
            != MessageBoxResult.Yes)
            return;

        await ExecutarAcaoRecurso("remover as imagens sem uso", () => docker.LimparImagensAsync(true), true);
    }

    private async void removerVolume_Click(object sender, RoutedEventArgs e)
    {
        var linha = (LinhaVolume)((System.Windows.FrameworkElement)sender).DataContext;
        string aviso = $"O volume {linha.Nome} ({linha.TamanhoTexto}) será removido e os dados dele serão apagados definitivamente.";
        // A protected volume must have its name typed; any other volume needs only a Yes.
        bool confirmado = linha.Protegido
            ? ConfirmarDigitandoWindow.Confirmar(this, "Remover volume do MuWhatsapp", aviso +
                "\n\nEste volume guarda as sessões do WhatsApp: os números terão de ser conectados de novo pelo QR Code. " +
                "Para confirmar, digite o nome do volume:", linha.Nome, "Remover volume")
            : Dialogo.Show(this, aviso + "\n\nDeseja remover?", "Remover volume", MessageBoxButton.YesNo,
                MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes;
        if (confirmado)
            await ExecutarAcaoRecurso("remover o volume " + linha.Nome, () => docker.RemoverVolumeAsync(linha.Volume));
    }

    /// <summary>Remove os volumes sem uso, mantendo sempre os do MuWhatsapp.</summary>
    private async void limparVolumesSemUso_Click(object sender, RoutedEventArgs e)
    {
        // Works from the loaded list, so it does nothing until images and volumes have been
        // loaded.
        if (!imagensEVolumesCarregados)
            return;

        // Protected volumes are always excluded and only counted, so the prompt can say how many
        // are kept.
        var alvos = volumes.Where(v => !v.EmUso && !v.Protegido).ToList();
        int protegidos = volumes.Count(v => !v.EmUso && v.Protegido);
        if (alvos.Count == 0)
        {
            Dialogo.Show(this, "Não há volumes sem uso para remover" +
                (protegidos > 0 ? " (os do MuWhatsapp são sempre mantidos)." : "."),
                "Remover volumes sem uso", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // At most 15 names are listed; for example, 18 targets show 15 lines plus "e mais 3".
        string lista = string.Join("\n", alvos.Take(15)
            .Select(v => "  • " + v.NomeExibicao + (v.Tamanho > 0 ? $" ({v.TamanhoTexto})" : "")));
        if (alvos.Count > 15)
            lista += $"\n  • e mais {alvos.Count - 15}";

        if (Dialogo.Show(this,
                $"Remover {alvos.Count} volumes sem uso ({Formatar.Bytes(alvos.Sum(v => v.Tamanho))})? " +
                "Os dados serão apagados definitivamente.\n\n" + lista +
                (protegidos > 0 ? $"\n\n{protegidos} volume(s) do MuWhatsapp sem uso serão mantidos." : ""),
                "Remover volumes sem uso", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No)
            != MessageBoxResult.Yes)
            return;

        var falhas = new List<string>();
        // Removes one volume at a time and continues past failures, collecting them into a single
        // dialog.
        foreach (var volume in alvos)
        {
            try
            {
                var resultado = await docker.RemoverVolumeAsync(volume.Volume);
                RegistrarAcao("removeu o volume " + volume.Nome, resultado);
                if (!resultado.Sucesso)
                    falhas.Add($"{volume.NomeExibicao}: {resultado.Mensagem}");
            }
            catch (Exception ex)
            {
                falhas.Add($"{volume.NomeExibicao}: {Desembrulhar(ex).Message}");
            }
        }

        if (falhas.Count > 0)
            Dialogo.Show(this, string.Join("\n", falhas), "Alguns volumes não foram removidos",
                MessageBoxButton.OK, MessageBoxImage.Warning);
        else
            snackbarMensagens.MessageQueue.Enqueue($"{alvos.Count} volumes removidos");
        // Reloads in every case, so the grid reflects what was actually removed.
        await CarregarImagensEVolumes();
    }

    /// <summary>
    /// Runs one image or volume command, logs it, and reports failure in a dialog or success in the
    /// snackbar. The lists are reloaded afterwards, whether the command succeeded, failed or threw.
    /// </summary>
    private async Task ExecutarAcaoRecurso(string descricao, Func<Task<SaidaComandoLinux>> acao,
        bool mostrarEspacoLiberado = false)
    {
        try
        {
            var resultado = await acao();
            RegistrarAcao(descricao, resultado);
            if (!resultado.Sucesso)
            {
                Dialogo.Show(this, resultado.Mensagem, "Não foi possível " + descricao,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // Looks for the "Total reclaimed space:" line printed by docker prune. The value
                // is converted by LerTamanho, and a null result shows as 0.
                var espaco = Regex.Match(resultado.Saida, @"Total reclaimed space:\s*(\S+)");
                snackbarMensagens.MessageQueue.Enqueue(mostrarEspacoLiberado && espaco.Success
                    ? $"Concluído: {Formatar.Bytes(DockerServidorLinux.LerTamanho(espaco.Groups[1].Value) ?? 0)} liberados"
                    : "Concluído");
            }
        }
        catch (Exception ex)
        {
            GravarLog.LogToFile($"[Servidor Linux] Falha ao {descricao}\n{ObterStackTraceCompleta.Obter(ex)}");
            Dialogo.Show(this, Desembrulhar(ex).Message, "Não foi possível " + descricao,
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
        await CarregarImagensEVolumes();
    }

    private void RegistrarAcao(string descricao, SaidaComandoLinux resultado)
    {
        // Every resource action is logged with the Windows user, the connection, the exit code and
        // the message.
        GravarLog.LogToFile(
            $"[Servidor Linux] {Environment.UserName} pediu para {descricao} em {sessao.Descricao}: código {resultado.Codigo} {resultado.Mensagem}");
    }

    /// <summary>Atualiza as linhas pelo PID, mantendo a seleção e a ordenação da grade.</summary>
    private async Task CarregarProcessos()
    {
        if (carregandoProcessos)
            return;
        carregandoProcessos = true;
        try
        {
            // Processes are matched against the known containers, which fills the Container
            // column.
            var lidos = await docker.ObterProcessosAsync(await ObterContainersConhecidos());
            // ToDictionary throws on a repeated PID, which lands in the catch below and shows in
            // the summary line.
            var porPid = lidos.ToDictionary(p => p.Pid);
            // Vanished PIDs are removed and existing rows are updated in place, so selection and
            // live sorting survive each refresh.
            foreach (var linha in processos.Where(l => !porPid.ContainsKey(l.Pid)).ToList())
                processos.Remove(linha);

            var existentes = processos.ToDictionary(l => l.Pid);
            foreach (var processo in lidos)
            {
                if (existentes.TryGetValue(processo.Pid, out var existente))
                    existente.Atualizar(processo);
                else
                    processos.Add(new LinhaProcesso(processo));
            }

            lblResumoProcessos.Text =
                $"{lidos.Count} processos · CPU do último segundo, em % da máquina · {lidos.Count(p => p.Container != null)} em containers";
            MostrarTotaisAbas();
        }
        catch (Exception ex)
        {
            lblResumoProcessos.Text = "Não foi possível listar os processos: " + Desembrulhar(ex).Message;
        }
        finally
        {
            carregandoProcessos = false;
        }
    }

    private void filtroProcessos_Alterado(object sender, RoutedEventArgs e)
    {
        // Re-runs the view filter against the new search text.
        CollectionViewSource.GetDefaultView(processos).Refresh();
    }

    private async void encerrarProcesso_Click(object sender, RoutedEventArgs e)
    {
        await EncerrarProcesso((LinhaProcesso)((System.Windows.FrameworkElement)sender).DataContext, SinalProcesso.Encerrar);
    }

    private async void forcarProcesso_Click(object sender, RoutedEventArgs e)
    {
        await EncerrarProcesso((LinhaProcesso)((System.Windows.FrameworkElement)sender).DataContext, SinalProcesso.Forcar);
    }

    /// <summary>Processos do sistema só são encerrados digitando o nome deles.</summary>
    private async Task EncerrarProcesso(LinhaProcesso linha, SinalProcesso sinal)
    {
        // Encerrar is sent as TERM and Forcar as KILL.
        bool forcar = sinal == SinalProcesso.Forcar;
        string titulo = forcar ? "Forçar fim do processo" : "Encerrar processo";
        string mensagem =
            $"{(forcar ? "Forçar o fim" : "Encerrar")} o processo {linha.Nome} (PID {linha.Pid}, usuário {linha.Usuario})?\n\n" +
            (forcar
                ? "KILL finaliza na hora, sem dar chance ao processo de salvar ou liberar o que estiver usando."
                : "TERM pede para o processo finalizar; ele pode levar alguns segundos ou ignorar o pedido.") +
            (linha.Container != null
                ? "\n\nO processo é do container " + linha.Container +
                  ". Se for o processo principal, o container para e pode ser reiniciado pelo docker."
                : "");

        // The name must match an entry of ProcessosDoSistema exactly, including case, before the
        // typed confirmation is required. Other processes get a Yes or No prompt, with a warning
        // icon for KILL or for root.
        bool confirmado = ProcessosDoSistema.Contains(linha.Nome)
            ? ConfirmarDigitandoWindow.Confirmar(this, titulo, mensagem + "\n\n" + linha.Nome +
                " é um processo do sistema: encerrá-lo pode derrubar o docker, todos os containers ou o acesso SSH ao servidor. " +
                "Para confirmar, digite o nome do processo:", linha.Nome, forcar ? "Forçar" : "Encerrar")
            : Dialogo.Show(this, mensagem, titulo, MessageBoxButton.YesNo,
                forcar || linha.Usuario == "root" ? MessageBoxImage.Warning : MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.Yes;
        if (!confirmado)
            return;

        try
        {
            var resultado = await docker.EncerrarProcessoAsync(linha.Processo, sinal);
            RegistrarAcao($"{(forcar ? "forçar (KILL)" : "encerrar (TERM)")} o processo {linha.Nome} (PID {linha.Pid})", resultado);
            if (resultado.Sucesso)
            {
                snackbarMensagens.MessageQueue.Enqueue(
                    $"Sinal {(forcar ? "KILL" : "TERM")} enviado para {linha.Nome} (PID {linha.Pid})");
            }
            else
            {
                // An empty message is replaced with a generic one. The sudo hint is always
                // appended to the failure dialog.
                Dialogo.Show(this,
                    (resultado.Mensagem == "" ? "O processo não aceitou o sinal." : resultado.Mensagem) +
                    "\n\nProcessos de outros usuários (como root) exigem sudo sem senha para o usuário da conexão.",
                    "Não foi possível " + (forcar ? "forçar o fim do" : "encerrar o") + " processo",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        catch (Exception ex)
        {
            Dialogo.Show(this, Desembrulhar(ex).Message, titulo, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        // Reloads the process list whatever the outcome, so an ended process disappears from the
        // grid.
        await CarregarProcessos();
    }

    /// <summary>
    /// Series colours indexed by rank in MostrarSeriesContainers; the six entries match
    /// SeriesPorGrafico.
    /// </summary>
    private static readonly string[] CoresSeries = { "#43A4D1", "#F4762A", "#119822", "#0172CB", "#8E44AD", "#D21C1C" };
    /// <summary>
    /// Names whose ending requires typing the name in EncerrarProcesso.
    /// </summary>
    private static readonly string[] ProcessosDoSistema =
        { "dockerd", "containerd", "containerd-shim", "containerd-shim-runc-v2", "sshd", "systemd", "init" };
}
