/*
 * Shows one Docker container in a window: CPU and memory charts from the shared HistoricoMetricas,
 * plus the inspect JSON broken into an info list, environment variables and mounts. On load the
 * window subscribes to the manager's LeituraConcluida so the charts are redrawn after each
 * reading, then awaits the inspect data. Filter and checkbox changes re-render only the variables
 * grid and a masked copy of the JSON. inspecao stays null until the inspect call succeeds, so
 * variable rendering before that point does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SelsaTro.CasosDeUso.ServidorLinux;
using Newtonsoft.Json.Linq;

namespace SelsaTro.Views
{
    /// <summary>Detalhes de um container Docker: gráficos de CPU e memória no período
    /// e a definição do container (inspect), com as variáveis de ambiente e os volumes.</summary>
    public partial class DetalhesContainerWindow : Window
    {
        /// <summary>
        /// Fixed text shown in place of a sensitive value, so the value's length is never revealed.
        /// </summary>
        private const string Oculto = "••••••••";

        /// <summary>
        /// Matches anywhere in the name, ignoring case, so "DB_PASSWORD" and "api_key" are masked;
        /// "PASS\b" needs a non-word character or the end after PASS, so "PASSPORT" alone does not
        /// match.
        /// </summary>
        private static readonly Regex NomeSensivel = new Regex(
            "SENHA|PASSWORD|PASSWD|PWD|PASS\\b|SECRET|TOKEN|KEY|CREDENTIAL|CONNECTIONSTRING|_PASS",
            RegexOptions.IgnoreCase);

        private readonly DockerServidorLinux docker;
        private readonly ContainerDocker container;
        private readonly HistoricoMetricas historico;
        private readonly ServidorLinuxWindow gerenciador;

        /// <summary>
        /// Raw inspect result, kept unmasked so the checkbox can reveal values again without a new
        /// request.
        /// </summary>
        private JObject inspecao;
        /// <summary>
        /// Variables sorted by name with their real values; masking is applied only when they are
        /// displayed.
        /// </summary>
        private List<KeyValuePair<string, string>> variaveis = new List<KeyValuePair<string, string>>();

        public DetalhesContainerWindow(DockerServidorLinux docker, ContainerDocker container,
            HistoricoMetricas historico, ServidorLinuxWindow gerenciador)
        {
            InitializeComponent();

            this.docker = docker;
            this.container = container;
            this.historico = historico;
            this.gerenciador = gerenciador;

            Title = "Detalhes · " + container.Nome;
            lblNome.Text = container.Nome;
            lblSubtitulo.Text = container.Imagem + " · " + container.IdCurto;
            pontoEstado.Fill = (System.Windows.Media.Brush)FindResource(container.EmExecucao ? "Sucesso" : "Neutro400");

            graficoCpu.Maximo = null;
            graficoCpu.FormatarValor = v => Formatar.Percentual(v);
            graficoMemoria.FormatarValor = v => Formatar.Bytes((long)v);
            graficoMemoria.EmBytes = true;
        }

        /// <summary>
        /// async void because it is an event handler; exceptions from the inspect call are caught
        /// below so they do not escape to the dispatcher.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is removed in Window_Closed; without that the manager would keep calling
            // into a closed window.
            if (gerenciador != null)
                gerenciador.LeituraConcluida += atualizarGraficos;

            // Draws at once with whatever history exists, without waiting for the next reading.
            atualizarGraficos();

            try
            {
                inspecao = await docker.ObterInspecaoAsync(container);
                mostrarInspecao();
            }
            catch (Exception ex)
            {
                // A fault wrapped in AggregateException is flattened so the message of the real
                // inner error is shown.
                lblErro.Text = "Não foi possível ler os detalhes: "
                    + (ex is AggregateException ag ? ag.Flatten().InnerException.Message : ex.Message);
                lblErro.Visibility = Visibility.Visible;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (gerenciador != null)
                gerenciador.LeituraConcluida -= atualizarGraficos;
        }

        private void atualizarGraficos()
        {
            var azul = (System.Windows.Media.Brush)FindResource("MuAzul");
            var laranja = (System.Windows.Media.Brush)FindResource("MuLaranja");

            // TryGetValue leaves the series null for a container without history; the null checks
            // below fall back to empty series.
            historico.CpuContainers.TryGetValue(container.Id, out var cpu);
            historico.MemoriaContainersBytes.TryGetValue(container.Id, out var memoria);

            graficoCpu.Mostrar(new[] { new SerieGrafico { Nome = "CPU", Cor = azul, Valores = cpu != null ? cpu.ToList() : new List<double>() } });
            graficoMemoria.Mostrar(new[] { new SerieGrafico { Nome = "Memória", Cor = laranja, Valores = memoria != null ? memoria.ToList() : new List<double>() } });

            // LastOrDefault on doubles yields 0 when no value is a number, so the Any check
            // separates a real 0 from no data: for [NaN, NaN] the label is just "CPU".
            var cpuAgora = cpu?.LastOrDefault(v => !double.IsNaN(v));
            var memoriaAgora = memoria?.LastOrDefault(v => !double.IsNaN(v));
            lblGraficoCpu.Text = cpuAgora.HasValue && cpu.Any(v => !double.IsNaN(v)) ? "CPU · agora " + Formatar.Percentual(cpuAgora.Value) : "CPU";
            lblGraficoMemoria.Text = memoriaAgora.HasValue && memoria.Any(v => !double.IsNaN(v)) ? "Memória · agora " + Formatar.Bytes((long)memoriaAgora.Value) : "Memória";
            lblPeriodo.Text = historico.Inicio.HasValue
                ? $"Desde que o gerenciador foi aberto ({historico.Inicio:HH:mm}), até 30 minutos, a cada 5 segundos. Lacunas: container parado."
                : "";
        }

        // ---------------------------------------------------------------- inspeção

        private void mostrarInspecao()
        {
            // Any of these sections may be absent, hence the null-conditional access throughout.
            var estado = inspecao["State"];
            var config = inspecao["Config"];
            var host = inspecao["HostConfig"];

            // Missing fields become null values and are dropped by the filter below. A memory
            // limit of 0 or an absent one shows "sem limite". Entrypoint comes before Cmd, e.g.
            // ["sh"] and ["-c","run"] give "sh -c run".
            var informacoes = new List<KeyValuePair<string, string>>
            {
                par("Id", (string)inspecao["Id"]),
                par("Imagem", (string)config?["Image"]),
                par("Status", Formatar.StatusContainer(container)),
                par("Criado em", data(inspecao["Created"])),
                par("Iniciado em", data(estado?["StartedAt"])),
                par("Reinícios", (string)inspecao["RestartCount"]),
                par("Política de reinício", (string)host?["RestartPolicy"]?["Name"]),
                par("Saúde", (string)estado?["Health"]?["Status"]),
                par("Limite de memória", (long?)host?["Memory"] > 0 ? Formatar.Bytes((long)host["Memory"]) : "sem limite"),
                par("Comando", string.Join(" ", ((config?["Entrypoint"] as JArray)?.Select(t => (string)t) ?? Enumerable.Empty<string>())
                    .Concat((config?["Cmd"] as JArray)?.Select(t => (string)t) ?? Enumerable.Empty<string>()))),
                par("Portas", container.Portas.Count == 0 ? "nenhuma publicada"
                    : string.Join(", ", container.Portas.Select(p => $"{p.PortaHost} → {p.PortaInterna}"))),
                par("Redes", string.Join(", ", (inspecao["NetworkSettings"]?["Networks"] as JObject)?.Properties()
                    .Select(r => r.Name + " (" + (string)r.Value["IPAddress"] + ")") ?? Enumerable.Empty<string>())),
                par("Projeto (compose)", (string)config?["Labels"]?["com.docker.compose.project"]),
                par("Arquivo do compose", (string)config?["Labels"]?["com.docker.compose.project.config_files"])
            };

            // Hides rows whose value is null, empty or whitespace.
            listaInformacoes.ItemsSource = informacoes.Where(i => !string.IsNullOrWhiteSpace(i.Value)).ToList();

            // Splits at the first '=' only: "A=b=c" gives key A and value "b=c"; an entry without
            // '=' keeps its whole text as the name and gets an empty value.
            variaveis = (config?["Env"] as JArray ?? new JArray())
                .Cast<JToken>()
                .Select(t => (string)t)
                .Select(v =>
                {
                    int igual = v.IndexOf('=');
                    return igual >= 0 ? par(v.Substring(0, igual), v.Substring(igual + 1)) : par(v, "");
                })
                .OrderBy(v => v.Key)
                .ToList();

            // Named volumes show their name and other mount types their host path. Read-only is
            // shown only when RW is explicitly false, so a missing RW reads as read-write.
            gridMontagens.ItemsSource = (inspecao["Mounts"] as JArray ?? new JArray())
                .Select(m => new
                {
                    Tipo = (string)m["Type"],
                    Origem = (string)m["Type"] == "volume" ? (string)m["Name"] : (string)m["Source"],
                    Destino = (string)m["Destination"],
                    Modo = (bool?)m["RW"] == false ? "somente leitura" : "leitura e escrita"
                })
                .ToList();

            // Called last, after variaveis has been filled.
            mostrarVariaveis();
        }

        private void filtroVariaveis_Alterado(object sender, RoutedEventArgs e)
        {
            mostrarVariaveis();
        }

        private void mostrarVariaveis()
        {
            // Returns early when the filter fires before the inspect data has arrived.
            if (inspecao == null)
                return;

            bool mostrarSensiveis = chkMostrarSensiveis.IsChecked == true;
            string busca = txtBuscaVariaveis.Text.Trim();

            // The search is a case-insensitive substring of the name. A value is masked only when
            // the checkbox is off, the name matches and the value is non-empty, so empty values
            // stay visibly empty.
            gridVariaveis.ItemsSource = variaveis
                .Where(v => busca == "" || v.Key.IndexOf(busca, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(v => par(v.Key, mostrarSensiveis || !NomeSensivel.IsMatch(v.Key) || v.Value == "" ? v.Value : Oculto))
                .ToList();

            // O inspect revela os valores: oculta os valores das variáveis consideradas
            // sensíveis (o nome segue à mostra, que indica se cada variável tem valor definido).
            var copia = (JObject)inspecao.DeepClone();

            // Only the clone is changed; inspecao keeps the real values. igual > 0 requires a
            // non-empty name and igual < Length - 1 a non-empty value, so "TOKEN=" is left as is.
            if (!mostrarSensiveis && copia["Config"]?["Env"] is JArray env)
            {
                for (int i = 0; i < env.Count; i++)
                {
                    var entrada = (string)env[i];
                    int igual = entrada.IndexOf('=');
                    if (igual > 0 && NomeSensivel.IsMatch(entrada.Substring(0, igual)) && igual < entrada.Length - 1)
                        env[i] = entrada.Substring(0, igual + 1) + Oculto;
                }
            }

            txtInspect.Text = copia.ToString(Newtonsoft.Json.Formatting.Indented);
        }

        private static KeyValuePair<string, string> par(string chave, string valor)
        {
            return new KeyValuePair<string, string>(chave, valor);
        }

        /// <summary>
        /// Dates come either as Date tokens or as strings; an unparsable string becomes
        /// DateTime.MinValue.
        /// </summary>
        private static string data(JToken valor)
        {
            if (valor == null)
                return null;

            var data = valor.Type == JTokenType.Date ? (DateTime)valor : (DateTime.TryParse((string)valor, out var convertida) ? convertida : DateTime.MinValue);
            // Year 1 covers both a failed parse and a "0001-01-01T00:00:00Z" value; returning null
            // makes the info list drop the row.
            return data.Year > 1 ? data.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss") : null;
        }
    }
}
