/*
 * Drives Docker and /proc on a remote Linux host through SessaoServidorLinux.ExecutarAsync. Each
 * public method builds one shell command, runs it over the session and parses its text output into
 * ContainerDocker, ImagemDocker, VolumeDocker, ProcessoLinux or summary objects. Every Docker call
 * first awaits obterComandoDocker, which works out once per instance whether plain docker or sudo
 * -n docker works, and turns each failure into an AcessoDockerException with a readable cause.
 * Container data is merged in layers: list rows first, then inspect details and stats applied on
 * top. Ids, names and image references are checked against regexes before they are concatenated
 * into shell strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelsaTro.CasosDeUso.ServidorLinux
{
    /// <summary>Acesso ao Docker pela sessão com o servidor Linux</summary>
    public sealed class DockerServidorLinux
    {
        /// <summary>
        /// Every command of this class goes through this session, so the timeouts passed to
        /// ExecutarAsync are the only per-call limits.
        /// </summary>
        private readonly SessaoServidorLinux sessao;
        /// <summary>
        /// Guards verificacaoDocker so that concurrent callers start at most one detection and all
        /// await the same task.
        /// </summary>
        private readonly object travaDocker = new object();
        /// <summary>
        /// Cached detection result, "docker" or "sudo -n docker", shared by all Docker methods;
        /// once it succeeds it is reused for the life of the instance.
        /// </summary>
        private Task<string> verificacaoDocker;
        /// <summary>
        /// Only lowercase hex ids of 12 to 64 characters pass, which covers both short and
        /// --no-trunc ids and keeps spaces, quotes and shell metacharacters out of the command
        /// strings.
        /// </summary>
        private static readonly Regex IdValido = new Regex(@"^[0-9a-f]{12,64}$");
        /// <summary>
        /// Matches terminal escape sequences such as color codes (ESC, "[", digits or ";" or "?",
        /// then a letter), which are stripped from log text.
        /// </summary>
        private static readonly Regex CodigoAnsi = new Regex(@"\x1B\[[0-9;?]*[A-Za-z]");

        public DockerServidorLinux(SessaoServidorLinux sessao)
        {
            this.sessao = sessao;
        }

        /// <summary>Prefixo do comando docker: docker ou, se preciso, sudo docker</summary>
        private Task<string> obterComandoDocker()
        {
            // Without the lock, two first calls could each see null and start two detections over
            // the session.
            lock (travaDocker)
            {
                //  Verificação que falhou tenta de novo, pode ter sido um soluço no meio do caminho
                if (verificacaoDocker == null || verificacaoDocker.IsFaulted || verificacaoDocker.IsCanceled)
                    verificacaoDocker = verificarComandoDocker();
                // Callers get the same Task, so a detection in progress is awaited rather than
                // repeated.
                return verificacaoDocker;
            }
        }

        /// <summary>
        /// The script prints one keyword on its first line and, only for OUTRO, up to 400 bytes of
        /// the docker error on the following lines; the switch maps each keyword to the command
        /// prefix or to a specific exception.
        /// </summary>
        private async Task<string> verificarComandoDocker()
        {
            SaidaComandoLinux resposta = await sessao.ExecutarAsync(
                "if ! command -v docker >/dev/null 2>&1; then echo SEM_DOCKER; exit; fi; " +
                "saida=$(docker version --format x 2>&1); if [ $? -eq 0 ]; then echo docker; exit; fi; " +
                "if sudo -n docker version --format x >/dev/null 2>&1; then echo sudo; exit; fi; " +
                "case \"$saida\" in *'permission denied'*) echo SEM_PERMISSAO;; " +
                "*'could not be found in this WSL'*|*'dockerDesktopLinuxEngine'*) echo DESKTOP_INDISPONIVEL;; " +
                "*'Cannot connect to the Docker daemon'*|*'Is the docker daemon running'*|*'error during connect'*|*'failed to connect to the docker API'*) echo PARADO;; " +
                "*) echo OUTRO; printf '%s' \"$saida\" | head -c 400;; esac"
            );

            // Splitting into at most two parts keeps the whole error text after the first newline
            // together as the cause for the default case.
            string[] partes = resposta.Saida.Trim().Split(new char[] { '\n' }, 2);
            switch (partes[0].Trim())
            {
                case "docker": return "docker";
                // -n makes sudo fail instead of prompting, so this prefix only comes back when
                // passwordless sudo was already proven by the script.
                case "sudo": return "sudo -n docker";
                case "SEM_DOCKER":
                    // Under WSL with Docker Desktop installed, a missing docker command means the
                    // Desktop engine is not attached, so the Desktop-specific message replaces
                    // "not installed".
                    if (sessao.UsaWsl && DockerDesktop.EstaInstalado)
                        throw dockerDesktopIndisponivel();
                    throw new AcessoDockerException("O docker não está instalado neste servidor.");
                // Outside WSL this keyword falls through to default, where there is no second line
                // and the cause becomes resposta.Mensagem.
                case "DESKTOP_INDISPONIVEL" when sessao.UsaWsl:
                    throw dockerDesktopIndisponivel();
                case "PARADO":
                    throw new AcessoDockerException(
                        "O docker está instalado, mas não está em execução no servidor. Inicie o serviço (sudo systemctl start docker) e tente novamente.");
                case "SEM_PERMISSAO":
                    throw new AcessoDockerException(
                        "O usuário da conexão não tem permissão para usar o docker. Adicione-o ao grupo docker (sudo usermod -aG docker <usuário>) ou libere o sudo sem senha para o docker.");
                default:
                    // Example: output "OUTRO\nsome error" gives cause "some error"; a bare unknown
                    // keyword gives the session message instead.
                    string causa = partes.Length > 1 ? partes[1].Trim() : resposta.Mensagem;
                    throw new AcessoDockerException("Não foi possível usar o docker no servidor: " + causa);
            }
        }

        /// <summary>
        /// No Docker Desktop sempre falta o mesmo: o motor Linux só existe no WSL enquanto o programa estiver aberto.
        /// </summary>
        private static AcessoDockerException dockerDesktopIndisponivel()
        {
            // Three outcomes, checked in order: Desktop not installed, Desktop open but the engine
            // not answering yet, or Desktop closed; only the last sets DockerDesktopFechado so
            // callers can tell it apart.
            if (!DockerDesktop.EstaInstalado)
                return new AcessoDockerException(
                    "O motor Linux do Docker Desktop está indisponível. Confira a instalação do Docker Desktop neste Windows.");

            if (DockerDesktop.EstaAberto())
                return new AcessoDockerException(
                    "O Docker Desktop está aberto, mas o docker ainda não responde no WSL. Aguarde ele terminar de iniciar ou habilite esta distribuição em Settings > Resources > WSL integration do Docker Desktop.");

            return new AcessoDockerException(
                "O Docker Desktop está fechado. Abra-o no Windows e aguarde a inicialização do motor Linux.")
            { DockerDesktopFechado = true };
        }

        /// <summary>CPU, memória, disco, carga e tempo ligado num único SSH, pra tela abrir mostrando algo real</summary>
        public async Task<ResumoServidorLinux> ObterResumoAsync()
        {
            // One round trip with "##name" markers between sections; /proc/stat is read twice 0.5
            // s apart so CPU use is a delta over that interval rather than an average since boot.
            SaidaComandoLinux resposta = await sessao.ExecutarAsync(
                "echo '##cpu'; head -1 /proc/stat; sleep 0.5; head -1 /proc/stat; " +
                "echo '##mem'; grep -E '^(MemTotal|MemAvailable|SwapTotal|SwapFree):' /proc/meminfo; " +
                "echo '##nucleos'; nproc; echo '##host'; hostname; echo '##carga'; cat /proc/loadavg; " +
                "echo '##uptime'; cat /proc/uptime; echo '##disco'; df -kP / | tail -1");

            // separarSecoes creates all seven keys up front, so the indexers below never throw
            // even when a section printed nothing.
            Dictionary<string, List<string>> secoes = separarSecoes(resposta.Saida);
            ResumoServidorLinux resumo = new ResumoServidorLinux();

            List<string> cpu = secoes["cpu"];
            if (cpu.Count >= 2)
            {
                // numerosCpu takes the first eight counters after the "cpu" label of each reading.
                long[] antes = numerosCpu(cpu[0]);
                long[] depois = numerosCpu(cpu[1]);
                //  Campos de /proc/stat: user nice system idle iowait irq softirq steal
                long total = depois.Sum() - antes.Sum();
                // Idle time is idle plus iowait, indices 3 and 4. Example: sums go from 1000 to
                // 1100 (total 100) and idle plus iowait rise by 60, giving 100 × 40 / 100 = 40 %,
                // clamped to 0..100.
                long inativo = (depois[3] + depois[4]) - (antes[3] + antes[4]);
                resumo.CpuPercentual = total > 0 ? Math.Max(0, Math.Min(100, 100.0 * (total - inativo) / total)) : 0;
            }

            foreach (string linha in secoes["mem"])
            {
                // "MemTotal:  16318356 kB" splits on spaces and colons into MemTotal, 16318356 and
                // kB; the value is KiB and is multiplied by 1024 to get bytes.
                string[] pedaco = linha.Split(new char[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                long bytes = long.Parse(pedaco[1], CultureInfo.InvariantCulture) * 1024;
                switch (pedaco[0])
                {
                    case "MemTotal": resumo.MemoriaTotalBytes = bytes; break;
                    case "MemAvailable": resumo.MemoriaDisponivelBytes = bytes; break;
                    case "SwapTotal": resumo.SwapTotalBytes = bytes; break;
                    case "SwapFree": resumo.SwapLivreBytes = bytes; break;
                }
            }

            // nproc failing leaves the section empty and Nucleos at 0.
            resumo.Nucleos = int.TryParse(secoes["nucleos"].FirstOrDefault(), out int nucleos) ? nucleos : 0;
            resumo.Hostname = secoes["host"].FirstOrDefault();

            //  1, 5 e 15 minutos
            resumo.CargaMedia = string.Join(" · ", (secoes["carga"].FirstOrDefault() ?? "").Split(' ').Take(3));

            // The first number of /proc/uptime is seconds since boot; if it does not parse,
            // TempoLigado keeps its default.
            if (double.TryParse((secoes["uptime"].FirstOrDefault() ?? "").Split(' ').FirstOrDefault(),
                NumberStyles.Float, CultureInfo.InvariantCulture, out double segundos))
                resumo.TempoLigado = TimeSpan.FromSeconds(segundos);

            //  Filesystem 1K-blocks Used Available Use% Mounted
            string[] disco = (secoes["disco"].FirstOrDefault() ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // df -kP gives one POSIX line per filesystem and tail -1 drops the header, so field 1
            // is the total and field 2 the used size in 1 KiB blocks, both multiplied by 1024.
            if (disco.Length >= 3)
            {
                resumo.DiscoTotalBytes = long.Parse(disco[1], CultureInfo.InvariantCulture) * 1024;
                resumo.DiscoUsadoBytes = long.Parse(disco[2], CultureInfo.InvariantCulture) * 1024;
            }

            return resumo;
        }

        /// <summary>Uma corrida no docker: comandos em sequência, cada um no seu SSH, viram minutos, e a mesma informação cai num único</summary>
        public async Task<IList<ContainerDocker>> ObterContainersAsync()
        {
            /*  Quem depende da lista espera até ela chegar; os detalhes e as estatísticas, enquanto isso, andam ao lado.
                São três comandos e os três cabem em qualquer limite de sessão SSH, mas a soma deles é o que espera na
                tela: e eles não precisam esperar uns pelos outros */
            Task<IList<ContainerDocker>> detalhes = ObterDetalhesContainersAsync();
            // Both tasks are started before the list is awaited, so the three SSH commands overlap
            // and the wait is roughly the slowest one instead of their sum.
            Task<string> estatisticas = ObterEstatisticasAsync();
            IList<ContainerDocker> containers = await ObterListaContainersAsync();
            // Details go on first because AplicarEstatisticas skips containers whose EmExecucao is
            // false, and that flag is refreshed from inspect here.
            AplicarDetalhes(containers, await detalhes);
            AplicarEstatisticas(containers, await estatisticas);
            return containers;
        }

        /// <summary>A lista traz estado e portas de todos, inclusive os parados</summary>
        public async Task<IList<ContainerDocker>> ObterListaContainersAsync()
        {
            string comando = await obterComandoDocker();
            // -a includes stopped containers and --no-trunc gives full ids, which is what
            // AplicarDetalhes and the cgroup lookup in ObterProcessosAsync compare against.
            SaidaComandoLinux resposta = await sessao.ExecutarAsync(comando + " ps -a --no-trunc --format '{{json .}}'");
            if (!resposta.Sucesso)
                throw new AcessoDockerException("Falha ao listar os containers: " + resposta.Mensagem);

            // Each output line is one JSON object turned into a ContainerDocker by
            // lerContainerDaListagem.
            return linhasJson(resposta.Saida).Select(lerContainerDaListagem).ToList();
        }

        /// <summary>O inspect é a parte cara: Mounts e rede só ficam amarrados por container</summary>
        public async Task<IList<ContainerDocker>> ObterDetalhesContainersAsync()
        {
            string comando = await obterComandoDocker();
            //  O prefixo do docker (com ou sem sudo) vai nas duas chamadas, a da lista de ids e a do inspect
            SaidaComandoLinux resposta = await sessao.ExecutarAsync(
                "ids=$(" + comando + " ps -aq --no-trunc); if [ -n \"$ids\" ]; then " + comando + " inspect $ids; else echo '[]'; fi");
            // A failure or output that is not a JSON array gives an empty list, which makes
            // AplicarDetalhes change nothing and leaves the list rows as they were.
            return resposta.Sucesso && resposta.Saida.TrimStart().StartsWith("[")
                ? JArray.Parse(resposta.Saida).Select(lerContainer).ToList()
                : new List<ContainerDocker>();
        }

        /// <summary>Os detalhes encaixados na linha da listagem, a que a tela já está mostrando</summary>
        public static void AplicarDetalhes(IList<ContainerDocker> containers, IList<ContainerDocker> detalhes)
        {
            foreach (ContainerDocker container in containers)
            {
                // Ids match exactly because both the listing and ps -aq use --no-trunc; containers
                // without a detail keep only their listing data.
                ContainerDocker detalhe = detalhes.FirstOrDefault(d => d.Id == container.Id);
                if (detalhe == null)
                    continue;

                container.Imagem = detalhe.Imagem;
                container.Estado = detalhe.Estado;
                container.EmExecucao = detalhe.EmExecucao;
                container.Saude = detalhe.Saude;
                container.CodigoSaida = detalhe.CodigoSaida;
                container.IniciadoEm = detalhe.IniciadoEm;
                container.FinalizadoEm = detalhe.FinalizadoEm;
                container.PoliticaReinicio = detalhe.PoliticaReinicio;
                container.ImagemId = detalhe.ImagemId;
                container.Volumes = detalhe.Volumes;
                // Ports and volumes are replaced wholesale by the inspect values rather than
                // merged with the ones parsed from the listing.
                container.Portas = detalhe.Portas;
                container.DetalhesCompletos = true;
            }
        }

        /// <summary>
        /// O que dá para saber sem o inspect: o docker já entrega pronto os labels do compose (projeto e serviço),
        /// o estado e a saúde do HEALTHCHECK
        /// </summary>
        private static ContainerDocker lerContainerDaListagem(JObject json)
        {
            // Works on a single line of docker ps output, where Labels is one comma-separated
            // "key=value" string and Ports is display text.
            string nome = (string)json["Names"] ?? "";

            Dictionary<string, string> labels = new Dictionary<string, string>();
            foreach (string entrada in ((string)json["Labels"] ?? "").Split(','))
            {
                int igual = entrada.IndexOf('=');
                // Entries without "=" or starting with "=" are skipped; a repeated key keeps its
                // last value.
                if (igual > 0)
                    labels[entrada.Substring(0, igual)] = entrada.Substring(igual + 1);
            }

            string estado = (string)json["State"];
            string saude = (string)json["HealthStatus"];
            // Status such as "Exited (137) 3 hours ago" gives CodigoSaida 137; running or created
            // containers get 0.
            Match saida = Regex.Match((string)json["Status"] ?? "", @"Exited \((-?\d+)\)");

            ContainerDocker container = new ContainerDocker
            {
                Id = (string)json["ID"],
                Nome = nome,
                Projeto = labels.TryGetValue("com.docker.compose.project", out string projeto) ? projeto : nome,
                Servico = labels.TryGetValue("com.docker.compose.service", out string servico) ? servico : nome,
                Imagem = (string)json["Image"],
                Estado = estado,
                EmExecucao = estado == "running",
                Saude = saude == "none" ? null : saude,
                CodigoSaida = saida.Success ? int.Parse(saida.Groups[1].Value) : 0
            };

            //  "0.0.0.0:80->8080/tcp, :::80->8080/tcp": os dois IPs anunciam a mesma porta HTTP
            foreach (Match porta in Regex.Matches((string)json["Ports"] ?? "", @":(\d+)->(\d+)/"))
            {
                // ":(\d+)->" only matches published ports; an unpublished "8080/tcp" has no host
                // part and is skipped, and the IPv6 duplicate of a host port is dropped by the
                // check below.
                int portaHost = int.Parse(porta.Groups[1].Value);
                if (container.Portas.All(p => p.PortaHost != portaHost))
                    container.Portas.Add(new PortaContainer { PortaHost = portaHost, PortaInterna = porta.Groups[2].Value });
            }

            return container;
        }

        /// <summary>Uma foto só, sem o --no-stream o stats fica em loop infinito no terminal</summary>
        public async Task<string> ObterEstatisticasAsync()
        {
            string comando = await obterComandoDocker();
            // --no-stream makes docker take one sample and exit; 45 s allows for a slow first
            // sample when many containers run.
            SaidaComandoLinux resposta = await sessao.ExecutarAsync(
                comando + " stats --no-stream --format '{{json .}}'",
                tempoLimite: TimeSpan.FromSeconds(45));
            // On failure the empty string makes AplicarEstatisticas do nothing, so the stats are
            // optional while the list is not.
            return resposta.Sucesso ? resposta.Saida : "";
        }

        /// <summary>Cada linha é um objeto JSON próprio, {{json .}} já escapa aspas e barras dentro da linha</summary>
        public static void AplicarEstatisticas(IList<ContainerDocker> containers, string saidaEstatisticas)
        {
            // Blank input is skipped so a failed stats run leaves CPU and memory fields as they
            // were.
            if (!string.IsNullOrWhiteSpace(saidaEstatisticas))
                aplicarEstatisticas(containers, saidaEstatisticas);
        }

        /// <summary>O docker só troca o estado, quem fica olhando é a tela, que lê o ObterListaContainersAsync de novo</summary>
        public async Task<SaidaComandoLinux> ExecutarAcaoAsync(ContainerDocker container, AcaoContainer acao)
        {
            // Validation comes before detection so an invalid id throws ArgumentException without
            // any SSH call.
            validarId(container.Id);
            string comando = await obterComandoDocker();

            // Any action other than the three named ones becomes "rm -f", which removes the
            // container even while it runs.
            string verbo = acao == AcaoContainer.Iniciar ? "start"
                : acao == AcaoContainer.Parar ? "stop"
                : acao == AcaoContainer.Reiniciar ? "restart" : "rm -f";

            // 2>&1 puts docker's error text into Saida, so callers can show it; two minutes covers
            // a stop that waits for the container's grace period.
            return await sessao.ExecutarAsync(comando + " " + verbo + " " + container.Id + " 2>&1", TimeSpan.FromMinutes(2));
        }

        public async Task<string> ObterLogsAsync(ContainerDocker container, int linhas, bool comHorario)
        {
            validarId(container.Id);
            string comando = await obterComandoDocker();
            SaidaComandoLinux resposta = await sessao.ExecutarAsync(
                $"{comando} logs --tail {linhas}{(comHorario ? " --timestamps" : "")} {container.Id} 2>&1",
                tempoLimite: TimeSpan.FromSeconds(60));
            // Only the escape sequences are removed; the text is otherwise returned as docker
            // wrote it, including stderr lines.
            return CodigoAnsi.Replace(resposta.Saida, "");
        }

        /// <summary>
        /// Os logs do container inteiro num intervalo: a janela é passada para o docker no UTC, como ele a entende. O tail
        /// guarda só a cauda da saída, com um byte a mais para que a resposta acima do limite seja reconhecida como truncada.
        /// </summary>
        internal async Task<(string Conteudo, bool Truncado, bool BuscaIncompleta)> ObterLogsDoPeriodoAsync(
            ContainerDocker container, DateTimeOffset desde, int limiteBytes, TimeSpan tempoLimite)
        {
            validarId(container.Id);
            string comando = await obterComandoDocker();
            // The "o" format on a UTC DateTime gives an ISO 8601 string ending in Z, so the local
            // offset of desde does not shift the window.
            string desdeDocker = desde.UtcDateTime.ToString("o", CultureInfo.InvariantCulture);
            // Example: limiteBytes 1000 keeps the last 1001 bytes; if the log was longer, 1001
            // bytes arrive and the byte count below reports Truncado.
            string pipeline = $"{comando} logs --since {desdeDocker} --timestamps {container.Id} 2>&1 | tail -c {limiteBytes + 1}";

            // pipefail makes the pipeline fail when docker logs fails even though tail succeeds,
            // which is how BuscaIncompleta is detected.
            SaidaComandoLinux resposta = await sessao.ExecutarAsync("bash -o pipefail -c '" + pipeline + "'", tempoLimite);
            // A failure that still produced text is returned with BuscaIncompleta true; only a
            // failure with nothing to show throws.
            if (!resposta.Sucesso && string.IsNullOrWhiteSpace(resposta.Saida))
                throw new AcessoDockerException("O Docker não disponibilizou os logs desse container.");

            // Truncado is measured on the raw UTF-8 byte count before escape codes are removed,
            // matching what tail counted.
            return (CodigoAnsi.Replace(resposta.Saida, ""),
                    Encoding.UTF8.GetByteCount(resposta.Saida) > limiteBytes,
                    !resposta.Sucesso);
        }

        /// <summary>
        /// Os campos do inspect usados na ficha de cada container da coleta, lidos numa única chamada para todos eles
        /// </summary>
        internal async Task<IReadOnlyDictionary<string, JObject>> ObterInventarioParaColetaAsync(IList<ContainerDocker> containers)
        {
            // Returning early avoids running docker inspect with no ids, which docker rejects.
            if (containers.Count == 0)
                return new Dictionary<string, JObject>();

            // Every id is checked before anything runs, so one bad id stops the whole batch.
            foreach (ContainerDocker container in containers)
                validarId(container.Id);

            string comando = await obterComandoDocker();
            string ids = string.Join(" ", containers.Select(c => c.Id));
            SaidaComandoLinux resposta = await sessao.ExecutarAsync(
                comando + " inspect --type container --format '{\"id\":{{json .Id}},\"imagem\":{{json .Config.Image}},\"imagemId\":{{json .Image}},\"estado\":{{json .State.Status}},\"codigoSaida\":{{json .State.ExitCode}},\"oom\":{{json .State.OOMKilled}},\"inicio\":{{json .State.StartedAt}},\"fim\":{{json .State.FinishedAt}},\"reinicios\":{{json .RestartCount}},\"portas\":{{json .NetworkSettings.Ports}},\"driverLog\":{{json .HostConfig.LogConfig.Type}},\"saude\":{{with index .State \"Health\"}}{{json .Status}}{{else}}null{{end}},\"montagens\":{{json .Mounts}}}' " + ids);

            // docker inspect still prints the containers it found when some id has vanished, so
            // only an empty failure throws.
            if (!resposta.Sucesso && string.IsNullOrWhiteSpace(resposta.Saida))
                throw new AcessoDockerException("O Docker não disponibilizou os detalhes dos containers.");

            // The map is keyed by the "id" field, which is the full id docker reports.
            return linhasJson(resposta.Saida).ToDictionary(linha => (string)linha["id"]);
        }

        /// <summary>
        /// Roda um comando de shell dentro do container em execução
        /// </summary>
        internal async Task<SaidaComandoLinux> LerArquivosDoContainerAsync(ContainerDocker container, string comando, TimeSpan tempoLimite)
        {
            validarId(container.Id);
            string comandoDocker = await obterComandoDocker();
            // CitarArgumento wraps the whole command as one argument for sh -c, so pipes and
            // redirections run inside the container, not on the host.
            return await sessao.ExecutarAsync(
                comandoDocker + " exec " + container.Id + " sh -c " + SessaoServidorLinux.CitarArgumento(comando), tempoLimite);
        }

        private static void validarId(string id)
        {
            // Null is rejected explicitly because Regex.IsMatch would throw ArgumentNullException
            // on it.
            if (id == null || !IdValido.IsMatch(id))
                throw new ArgumentException("Id de container inválido: " + id);
        }

        /// <summary>
        /// Reads one element of the docker inspect array; the result has DetalhesCompletos set,
        /// unlike rows from lerContainerDaListagem.
        /// </summary>
        private static ContainerDocker lerContainer(JToken json)
        {
            JObject labels = json["Config"]?["Labels"] as JObject;

            // inspect reports names with a leading "/", e.g. "/web" becomes "web".
            string nome = ((string)json["Name"] ?? "").TrimStart('/');
            JToken estado = json["State"];

            ContainerDocker container = new ContainerDocker
            {
                Id = (string)json["Id"],
                Nome = nome,
                Projeto = (string)labels?["com.docker.compose.project"] ?? nome,
                Servico = (string)labels?["com.docker.compose.service"] ?? nome,
                Imagem = (string)json["Config"]?["Image"],
                Estado = (string)estado?["Status"],
                EmExecucao = (bool?)estado?["Running"] ?? false,
                Saude = (string)estado?["Health"]?["Status"],
                CodigoSaida = (int?)estado?["ExitCode"] ?? 0,
                IniciadoEm = lerData(estado?["StartedAt"]),
                FinalizadoEm = lerData(estado?["FinishedAt"]),
                PoliticaReinicio = (string)json["HostConfig"]?["RestartPolicy"]?["Name"],
                ImagemId = (string)json["Image"],
                DetalhesCompletos = true
            };

            if (json["Mounts"] is JArray mounts)
                foreach (JToken volume in mounts.Where(m => (string)m["Type"] == "volume" && m["Name"] != null))
                    container.Volumes.Add((string)volume["Name"]);

            if (json["NetworkSettings"]?["Ports"] is JObject portas)
                foreach (JProperty porta in portas.Properties())
                {
                    // Unpublished ports map to null instead of an array and are skipped.
                    if (!(porta.Value is JArray ligacoes))
                        continue;
                    foreach (JToken ligacao in ligacoes)
                    {
                        //  A mesma porta interna aparece duas vezes, IPv4 e IPv6, com a mesma porta do host
                        if (int.TryParse((string)ligacao["HostPort"], out int portaHost) &&
                            container.Portas.All(p => p.PortaHost != portaHost))
                            container.Portas.Add(new PortaContainer { PortaHost = portaHost, PortaInterna = porta.Name.Split('/')[0] });
                    }
                }

            return container;
        }

        /// <summary>O docker zera a data de quem nunca foi iniciado, que aqui vira em branco em vez do ano 1</summary>
        private static DateTime? lerData(JToken valor)
        {
            // Returns UTC or null; null input, unparsable text and docker's zero date all give
            // null.
            if (valor == null)
                return null;
            // Json.NET may already have turned the value into a Date token; strings are parsed
            // assuming UTC when they carry no offset.
            DateTime data = valor.Type == JTokenType.Date
                ? (DateTime)valor
                : (DateTime.TryParse((string)valor, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime lido) ? lido : DateTime.MinValue);
            // Docker's "0001-01-01T00:00:00Z" for never-started containers has year 1 and becomes
            // null here.
            return data.Year > 1 ? (DateTime?)data.ToUniversalTime() : null;
        }

        private static void aplicarEstatisticas(IList<ContainerDocker> containers, string saida)
        {
            // Only lines starting with "{" are parsed, so blank lines and warnings from docker are
            // skipped.
            foreach (string linha in saida.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("{")))
            {
                JObject json = JObject.Parse(linha);
                string id = (string)json["ID"] ?? (string)json["Container"];
                // stats reports 12-character ids while the list holds full ids, so a prefix match,
                // ignoring case, links them; Container is the fallback field when ID is missing.
                ContainerDocker container = containers.FirstOrDefault(c => id != null && c.Id.StartsWith(id, StringComparison.OrdinalIgnoreCase));
                // Stopped containers are skipped so old numbers are not shown for them.
                if (container == null || !container.EmExecucao)
                    continue;

                container.CpuPercentual = lerPercentual((string)json["CPUPerc"]);

                //  "14.04MiB / 1.934GiB"
                string[] memoria = ((string)json["MemUsage"] ?? "").Split('/');
                if (memoria.Length == 2)
                {
                    container.MemoriaBytes = LerTamanho(memoria[0]);
                    container.MemoriaLimiteBytes = LerTamanho(memoria[1]);
                }

                container.RedeIo = (string)json["NetIO"];
                container.DiscoIo = (string)json["BlockIO"];
                // PIDs that do not parse give null rather than 0.
                container.Pids = int.TryParse((string)json["PIDs"], out int pids) ? (int?)pids : null;
            }
        }

        /// <summary>O percentual do stats vem com o sinal junto: "0.50%"</summary>
        private static double? lerPercentual(string valor)
        {
            // "0.50%" gives 0.5; null, "--" or any non-number gives null.
            return double.TryParse((valor ?? "").Trim().TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out double lido)
                ? (double?)lido : null;
        }

        /// <summary>O stats vem formatado para o ouvido: "14.04MiB", "1.2kB", "0B"</summary>
        public static long? LerTamanho(string valor)
        {
            //  Aceita GB e GiB como vêm do docker: 1024 em iB e 1000 no resto
            Match pedaco = Regex.Match((valor ?? "").Trim(), @"^([0-9.]+)\s*([KMGTP]?i?B)$", RegexOptions.IgnoreCase);
            if (!pedaco.Success)
                return null;

            double numero = double.Parse(pedaco.Groups[1].Value, CultureInfo.InvariantCulture);
            string unidade = pedaco.Groups[2].Value.ToUpperInvariant();
            // The "i" decides the base, and the first letter's position in "BKMGTP" is the
            // exponent. Examples: "14.04MiB" is 14.04 × 1024² ≈ 14,722,007; "1.2kB" is 1.2 × 1000
            // = 1200; "0B" is 0.
            bool binario = unidade.Contains("I");
            int expoente = "BKMGTP".IndexOf(unidade[0]);
            // The cast to long truncates the fraction.
            return (long)(numero * Math.Pow(binario ? 1024 : 1000, expoente));
        }

        /// <summary>
        /// Skip(1) drops the "cpu" label; Take(8) stops at steal, leaving out the guest counters,
        /// which Linux already counts inside user and nice.
        /// </summary>
        private static long[] numerosCpu(string linha)
            => linha.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Take(8)
                    .Select(n => long.Parse(n, CultureInfo.InvariantCulture)).ToArray();

        /// <summary>
        /// Lines are trimmed and blank ones dropped; a header outside the seven known names sets
        /// atual to null, so its lines are discarded until the next known header.
        /// </summary>
        private static Dictionary<string, List<string>> separarSecoes(string saida)
        {
            Dictionary<string, List<string>> secoes = new Dictionary<string, List<string>>
            {
                { "cpu", new List<string>() }, { "mem", new List<string>() }, { "nucleos", new List<string>() },
                { "host", new List<string>() }, { "carga", new List<string>() }, { "uptime", new List<string>() }, { "disco", new List<string>() }
            };
            List<string> atual = null;
            foreach (string linha in saida.Split('\n').Select(l => l.TrimEnd('\r')))
            {
                if (linha.StartsWith("##"))
                    secoes.TryGetValue(linha.Substring(2), out atual);
                else if (atual != null && linha.Trim() != "")
                    atual.Add(linha.Trim());
            }
            return secoes;
        }

        /// <summary>Dá para já mostrar as imagens e só preencher a ocupação quando a coleta do `docker system df` voltar</summary>
        public Task<(IList<ImagemDocker> Imagens, IList<VolumeDocker> Volumes)> ObterImagensEVolumesAsync(IList<ContainerDocker> containers)
            => ObterImagensEVolumesAsync(Task.FromResult(containers));

        /// <summary>
        /// Images and volumes are listed concurrently; the containers task is awaited last, so a
        /// caller can pass a listing still in flight and it overlaps both commands.
        /// </summary>
        public async Task<(IList<ImagemDocker> Imagens, IList<VolumeDocker> Volumes)> ObterImagensEVolumesAsync(Task<IList<ContainerDocker>> leituraContainers)
        {
            string comando = await obterComandoDocker();

            /*  As duas consultas não dependem uma da outra: na tela espera-se a soma de todas, então cada uma que não
                entra no bolo junto é minuto a mais à toa */
            Task<SaidaComandoLinux> leituraImagens = sessao.ExecutarAsync(
                comando + " images --no-trunc --format '{{json .}}'");
            Task<SaidaComandoLinux> listaVolumes = sessao.ExecutarAsync(
                comando + " volume ls --format '{{json .}}'");

            SaidaComandoLinux resposta = await leituraImagens;
            // An image listing failure throws, while a failed volume listing just yields an empty
            // volume list because no line starts with "{".
            if (!resposta.Sucesso)
                throw new AcessoDockerException("Falha ao listar as imagens: " + resposta.Mensagem);

            IList<ImagemDocker> imagens = linhasJson(resposta.Saida).Select(lerImagem).ToList();

            SaidaComandoLinux volumesJson = await listaVolumes;
            IList<VolumeDocker> volumes = linhasJson(volumesJson.Saida).Select(lerVolume).ToList();

            //  Quem usa o quê
            foreach (ContainerDocker container in await leituraContainers)
            {
                // Image ids carry the "sha256:" prefix from lerImagem and inspect's Image field
                // has it too; ImagemId only exists on containers that received inspect details, so
                // others link to no image.
                foreach (ImagemDocker imagem in imagens.Where(i => i.Id == container.ImagemId))
                    imagem.Containers.Add(container.Nome);
                foreach (string nome in container.Volumes)
                    volumes.FirstOrDefault(v => v.Nome == nome)?.Containers.Add(container.Nome);
            }

            return (imagens, volumes);
        }

        public async Task<Dictionary<string, long?>> ObterTamanhosVolumesAsync()
        {
            string comando = await obterComandoDocker();
            // system df -v measures every volume and can be slow, hence 90 s; stderr is discarded
            // so only the JSON object remains to be parsed.
            SaidaComandoLinux resposta = await sessao.ExecutarAsync(
                comando + " system df -v --format '{{json .}}' 2>/dev/null",
                TimeSpan.FromSeconds(90));

            Dictionary<string, long?> tamanhos = new Dictionary<string, long?>();
            // Failure or non-JSON output gives an empty dictionary rather than an exception.
            JObject json = resposta.Sucesso && resposta.Saida.TrimStart().StartsWith("{") ? JObject.Parse(resposta.Saida) : null;
            foreach (JToken volume in json?["Volumes"] as JArray ?? new JArray())
                tamanhos[(string)volume["Name"]] = LerTamanho((string)volume["Size"]);
            return tamanhos;
        }

        /// <summary>
        /// All three require an alphanumeric first character, so a value can never start with "-"
        /// and be taken by docker as an option.
        /// </summary>
        private static readonly Regex NomeVolumeValido = new Regex(@"^[A-Za-z0-9][A-Za-z0-9_.-]*$");
        private static readonly Regex IdImagemValido = new Regex(@"^(sha256:)?[0-9a-f]{12,64}$");
        private static readonly Regex ReferenciaImagemValida = new Regex(@"^[A-Za-z0-9][A-Za-z0-9._/:-]*$");

        public async Task<SaidaComandoLinux> RemoverImagemAsync(ImagemDocker imagem)
        {
            //  Uma imagem sem tag vai por id, com tag pelo repositório:tag
            string referencia = imagem.Orfa || string.IsNullOrEmpty(imagem.Tag) || imagem.Tag == "<none>"
                ? imagem.Id : imagem.Repositorio + ":" + imagem.Tag;
            // Ids are checked with the id pattern and references with the reference pattern, so a
            // tagged reference that happens to equal the id uses the id rule.
            if (!(referencia == imagem.Id ? IdImagemValido : ReferenciaImagemValida).IsMatch(referencia ?? ""))
                throw new ArgumentException("Imagem inválida: " + referencia);

            string comando = await obterComandoDocker();
            return await sessao.ExecutarAsync(comando + " rmi " + referencia + " 2>&1", TimeSpan.FromMinutes(2));
        }

        public async Task<SaidaComandoLinux> LimparImagensAsync(bool todas)
        {
            string comando = await obterComandoDocker();
            // -f skips docker's confirmation prompt; -a widens the prune from dangling images to
            // every image no container uses.
            return await sessao.ExecutarAsync(comando + " image prune -f" + (todas ? " -a" : "") + " 2>&1", TimeSpan.FromMinutes(5));
        }

        public async Task<SaidaComandoLinux> RemoverVolumeAsync(VolumeDocker volume)
        {
            if (!NomeVolumeValido.IsMatch(volume.Nome ?? ""))
                throw new ArgumentException("Nome de volume inválido: " + volume.Nome);

            string comando = await obterComandoDocker();
            // 2>&1 keeps docker's refusal message, for example for a volume still in use, in Saida
            // for the caller.
            return await sessao.ExecutarAsync(comando + " volume rm " + volume.Nome + " 2>&1", TimeSpan.FromMinutes(2));
        }

        /// <summary>{{json .}} do format vem pronto do docker</summary>
        private static ImagemDocker lerImagem(JToken json)
        {
            // The images listing may or may not prefix ids with "sha256:"; the prefix is added
            // when missing so the id compares equal to a container's ImagemId.
            string id = (string)json["ID"] ?? "";
            return new ImagemDocker
            {
                Id = id.StartsWith("sha256:") ? id : "sha256:" + id,
                Repositorio = (string)json["Repository"],
                Tag = (string)json["Tag"],
                CriadaEm = lerDataDocker((string)json["CreatedAt"]),
                TamanhoBytes = LerTamanho((string)json["Size"])
            };
        }

        /// <summary>
        /// volume ls gives Labels as one string, so the anonymous flag is a substring test and the
        /// project comes from a regex, "" when absent.
        /// </summary>
        private static VolumeDocker lerVolume(JToken json)
        {
            string labels = (string)json["Labels"] ?? "";
            return new VolumeDocker
            {
                Nome = (string)json["Name"],
                Driver = (string)json["Driver"],
                Anonimo = labels.Contains("com.docker.volume.anonymous"),
                Projeto = Regex.Match(labels, "com.docker.compose.project=([^,]*)").Groups[1].Value,
                TamanhoBytes = LerTamanho((string)json["Size"])
            };
        }

        /// <summary>O docker entrega "2025-11-12 14:03:21 -0300 -03", com o fuso no meio, formato que nem o DateTimeOffset tenta</summary>
        private static DateTime? lerDataDocker(string valor)
        {
            // Keeps the local time and the numeric offset and drops the trailing zone
            // abbreviation; e.g. 14:03:21 with -0300 is returned as 17:03:21 UTC. Anything else
            // gives null.
            Match data = Regex.Match(valor ?? "", @"^(\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}) ([+-]\d{4})");
            return data.Success && DateTimeOffset.TryParseExact(data.Groups[1].Value + " " + data.Groups[2].Value,
                "yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset momento)
                ? (DateTime?)momento.UtcDateTime : null;
        }

        private static IEnumerable<JObject> linhasJson(string saida)
            => saida.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("{")).Select(JObject.Parse);

        public async Task<IList<ProcessoLinux>> ObterProcessosAsync(IList<ContainerDocker> containers)
        {
            // Reads every /proc/pid/stat twice about one second apart, with /proc/uptime heading
            // each read so the real interval is known, then ps for users, memory and full command
            // lines, and cgroup paths to tie processes to containers.
            SaidaComandoLinux resposta = await sessao.ExecutarAsync(
                "echo '##tck'; getconf CLK_TCK; nproc; echo '##a'; cat /proc/uptime; cat /proc/[0-9]*/stat 2>/dev/null; " +
                "sleep 1; echo '##b'; cat /proc/uptime; cat /proc/[0-9]*/stat 2>/dev/null; " +
                "echo '##ps'; COLUMNS=4096 ps -eo pid=,user:32=,rss=,etimes=,stat=,args= -ww 2>/dev/null; " +
                "echo '##cgroup'; grep -oE 'docker[-/][0-9a-f]{64}' /proc/[0-9]*/cgroup 2>/dev/null",
                tempoLimite: TimeSpan.FromSeconds(30));

            Dictionary<string, List<string>> secoes = new Dictionary<string, List<string>>();
            List<string> atual = null;
            // Unlike separarSecoes, any "##" header creates its section, and lines are kept
            // untrimmed here.
            foreach (string linha in resposta.Saida.Split('\n').Select(l => l.TrimEnd('\r')))
            {
                if (linha.StartsWith("##"))
                    atual = secoes[linha.Substring(2)] = new List<string>();
                else if (atual != null && linha.Trim() != "")
                    atual.Add(linha);
            }

            // The ps section is echoed after both snapshots, so its presence means the earlier
            // sections were printed too.
            if (!secoes.ContainsKey("ps"))
                throw new InvalidOperationException("Não foi possível listar os processos: " + resposta.Mensagem);

            // The tck section holds two lines: ticks per second from getconf and the CPU count
            // from nproc, with the count forced to at least 1.
            int ticks = int.Parse(secoes["tck"][0].Trim(), CultureInfo.InvariantCulture);
            int cpus = Math.Max(1, int.Parse(secoes["tck"][1].Trim(), CultureInfo.InvariantCulture));

            //  pid (nome) estado ... utime stime nos campos 14 e 15: o que o processo consumiu entre as duas leituras
            Dictionary<int, (string Nome, long Ticks)> antes = ticksDosProcessos(secoes["a"].Skip(1));
            Dictionary<int, (string Nome, long Ticks)> depois = ticksDosProcessos(secoes["b"].Skip(1));

            // The interval comes from the two uptime readings rather than the nominal one second;
            // a non-positive value is replaced by 1 to avoid dividing by zero.
            double intervaloSegundos = segundosLigado(secoes["b"][0]) - segundosLigado(secoes["a"][0]);
            if (intervaloSegundos <= 0)
                intervaloSegundos = 1;

            Dictionary<int, string> containerDoProcesso = new Dictionary<int, string>();
            foreach (string linha in secoes.ContainsKey("cgroup") ? secoes["cgroup"] : new List<string>())
            {
                // With several files, grep -o prefixes each match with its file, giving
                // "/proc/1234/cgroup:docker-<64 hex>"; only full ids of containers in the given
                // list are mapped to a name.
                Match m = Regex.Match(linha, @"^/proc/(\d+)/cgroup:docker[-/]([0-9a-f]{64})");
                ContainerDocker container = m.Success ? containers.FirstOrDefault(c => c.Id == m.Groups[2].Value) : null;
                if (container != null)
                    containerDoProcesso[int.Parse(m.Groups[1].Value)] = container.Nome;
            }

            List<ProcessoLinux> processos = new List<ProcessoLinux>();
            foreach (string linha in secoes["ps"])
            {
                // The split limit of 6 keeps the command line and its spaces intact in the last
                // column; lines without a numeric pid are skipped.
                string[] colunas = linha.Trim().Split(new char[] { ' ' }, 6, StringSplitOptions.RemoveEmptyEntries);
                if (colunas.Length < 5 || !int.TryParse(colunas[0], out int pid))
                    continue;

                // A process missing from either snapshot, started or ended in between, gets 0 CPU
                // ticks.
                long ticksUsados = depois.ContainsKey(pid) && antes.ContainsKey(pid) ? depois[pid].Ticks - antes[pid].Ticks : 0;
                string comando = colunas.Length > 5 ? colunas[5] : "";
                processos.Add(new ProcessoLinux
                {
                    Pid = pid,
                    Usuario = colunas[1],
                    MemoriaBytes = long.TryParse(colunas[2], out long rss) ? rss * 1024 : 0,
                    TempoExecucao = TimeSpan.FromSeconds(long.TryParse(colunas[3], out long vida) ? vida : 0),
                    Estado = colunas[4],
                    Nome = depois.ContainsKey(pid) ? depois[pid].Nome : comando.Split(' ')[0],
                    Comando = comando,
                    CpuPercentual = Math.Max(0, 100.0 * ticksUsados / ticks / intervaloSegundos / cpus),
                    Container = containerDoProcesso.TryGetValue(pid, out string dono) ? dono : null
                });
            }

            return processos;
        }

        public async Task<SaidaComandoLinux> EncerrarProcessoAsync(ProcessoLinux processo, SinalProcesso sinal)
        {
            //  O 1 é o init do sistema: nunca há de ser permitido
            if (processo.Pid <= 1)
                throw new ArgumentException("O processo 1 (init do sistema) não pode ser encerrado.");

            // Any signal other than Forcar sends TERM, letting the process shut down; Forcar sends
            // KILL, which cannot be caught.
            string sinalDeVerdade = sinal == SinalProcesso.Forcar ? "KILL" : "TERM";
            //  O kill do próprio usuário primeiro: se a conexão for com um sudo com senha, o sudo -n falharia em pedir e o encerramento não faria nada
            return await sessao.ExecutarAsync(
                $"kill -s {sinalDeVerdade} {processo.Pid} 2>/dev/null || sudo -n kill -s {sinalDeVerdade} {processo.Pid} 2>&1");
        }

        /// <summary>PID -&gt; (nome sem parênteses, utime + stime em ticks) das linhas de /proc/pid/stat lidas</summary>
        private static Dictionary<int, (string Nome, long Ticks)> ticksDosProcessos(IEnumerable<string> linhas)
        {
            Dictionary<int, (string Nome, long Ticks)> processos = new Dictionary<int, (string, long)>();
            foreach (string stat in linhas)
            {
                // The name sits between the first "(" and the last ")", so names that contain
                // spaces or ")" still parse.
                int abre = stat.IndexOf('(');
                int fecha = stat.LastIndexOf(')');
                if (abre < 0 || fecha < abre || !int.TryParse(stat.Substring(0, abre).Trim(), out int pid))
                    continue;

                //  Depois dos parênteses, o estado é o campo 3 e utime/stime caem nos campos 14 e 15, índices 11 e 12 aqui
                string[] resto = stat.Substring(fecha + 2).Split(' ');
                // Lines too short or with non-numeric counters are dropped, which makes the
                // process count as 0 ticks later.
                if (resto.Length > 12 && long.TryParse(resto[11], out long utime) && long.TryParse(resto[12], out long stime))
                    processos[pid] = (stat.Substring(abre + 1, fecha - abre - 1), utime + stime);
            }
            return processos;
        }

        private static double segundosLigado(string uptime)
            => double.Parse(uptime.Split(' ')[0], CultureInfo.InvariantCulture);

        public async Task<JObject> ObterInspecaoAsync(ContainerDocker container)
        {
            validarId(container.Id);
            string comando = await obterComandoDocker();
            // Unlike the batch inspect, a failure here throws, since the caller asked for this one
            // container.
            SaidaComandoLinux resposta = await sessao.ExecutarAsync(comando + " inspect " + container.Id);
            if (!resposta.Sucesso)
                throw new AcessoDockerException("Falha ao ler os detalhes do container: " + resposta.Mensagem);
            // docker inspect always wraps its result in an array, even for one id.
            return (JObject)JArray.Parse(resposta.Saida)[0];
        }

        /// <summary>
        /// Used both as the fallback port and as the internal port searched for in published
        /// mappings.
        /// </summary>
        private const int PortaInternaLorlaVo = 21465;   //  o padrão do DEFAULT_API_PORT do container

        /// <summary>
        /// A porta do próprio LorlaVo, descoberta nos containers que o docker lista; sem porta publicada, fica a padrão
        /// </summary>
        public static int PortaLorlaVo(IEnumerable<ContainerDocker> containers)
        {
            // Looks only at running containers whose name contains "lorlavo" in any case; the
            // first mapping of the internal port gives the host port, otherwise the internal port
            // itself is returned. A null sequence also gives the default.
            PortaContainer portaPublicada = containers?
                .Where(c => c.EmExecucao && c.Nome.IndexOf("lorlavo", StringComparison.OrdinalIgnoreCase) >= 0)
                .SelectMany(c => c.Portas)
                .FirstOrDefault(p => p.PortaInterna == PortaInternaLorlaVo.ToString());
            return portaPublicada == null ? PortaInternaLorlaVo : portaPublicada.PortaHost;
        }

        /// <summary>
        /// Goes into the URL path of every request built by chamarLorlaVo.
        /// </summary>
        private const string ChaveApiLorlaVo = "CHAVE_API_LORLAVO";    //  A chave sai do ambiente do LorlaVo, que é a mesma para todo mundo
        
        /// <summary>
        /// O que o diagnostics do LorlaVo conta sobre a memória dos navegadores: os que o processo controla e os que
        /// ficaram para trás sem dono, que só ganham um reinício (ou o encerramento abaixo) para irem embora.
        /// </summary>
        public async Task<DiagnosticoLorlaVo> ObterDiagnosticoLorlaVoAsync(int porta)
        {
            // A GET of the diagnostics resource; errors surface as LorlaVoIndisponivelException
            // from chamarLorlaVo.
            JObject resposta = await chamarLorlaVo(porta, "diagnostics", false);

            DiagnosticoLorlaVo diagnostico = new DiagnosticoLorlaVo
            {
                TempoLigado = TimeSpan.FromSeconds((double?)resposta["uptimeSeconds"] ?? 0),
                MemoriaContainerBytes = (long?)resposta["container"]?["memoryCurrentBytes"],
                OrfaosProcessos = (int?)resposta["orphans"]?["processCount"] ?? 0,
                //  As duas casas aceitas, a que sai hoje conta em pssBytes e a das versões anteriores em memoriaLiberadaBytes
                OrfaosMemoriaBytes = (long?)resposta["orphans"]?["pssBytes"]
                    ?? (long?)resposta["orphans"]?["memoriaLiberadaBytes"] ?? 0,
                OrfaosSemToken = (resposta["orphans"]?["semToken"] as JArray)?.Count ?? 0
            };

            // A missing sessions array leaves Sessoes empty.
            foreach (JToken sessao in resposta["sessions"] as JArray ?? new JArray())
            {
                diagnostico.Sessoes.Add(new SessaoLorlaVo
                {
                    Sessao = (string)sessao["session"],
                    Status = (string)sessao["status"],
                    Processos = (int?)sessao["processCount"] ?? 0,
                    MemoriaBytes = (long?)sessao["pssBytes"],
                    OciosaSegundos = (long?)sessao["idleSeconds"],
                    UltimoEnvio = sessao["lastSentAt"]?.Type == JTokenType.Date ? ((DateTime)sessao["lastSentAt"]).ToUniversalTime()
                        : DateTime.TryParse((string)sessao["lastSentAt"], out DateTime envio) ? (DateTime?)envio.ToUniversalTime() : null
                });
            }

            return diagnostico;
        }

        /// <summary>
        /// Pede ao próprio LorlaVo para encerrar os navegadores que já perderam o dono: os que ele controla, que
        /// ficaram parados demais, nunca. Uma versão do robô mais antiga que essa rota responde 404 e vira
        /// LorlaVoIndisponivelException.
        /// </summary>
        public async Task<(int Encerrados, long MemoriaLiberadaBytes)> EncerrarOrfaosLorlaVoAsync(int porta)
        {
            // A POST, since closing processes changes state on the server.
            JObject resposta = await chamarLorlaVo(porta, "close-orphans", true);
            //  O LorlaVo foi mudando o nome da resposta: hoje é closed e freedPssBytes, antes foi encerrados e memoriaLiberadaBytes
            int? fechados = (int?)resposta["closed"] ?? (int?)resposta["encerrados"];
            // Each field prefers the current name and falls back to the older one; with neither,
            // the tuple holds 0.
            long? memoria = (long?)resposta["freedPssBytes"] ?? (long?)resposta["memoriaLiberadaBytes"];
            return (fechados ?? 0, memoria ?? 0);
        }

        private async Task<JObject> chamarLorlaVo(int porta, string recurso, bool post)
        {
            /*  Curl e wget nem sempre estão os dois no servidor, aqui chamamos qualquer um dos dois e o código da
                resposta HTTP vem na última linha, depois do JSON */
            string url = $"http://localhost:{porta}/api/{ChaveApiLorlaVo}/{recurso}";
            // -w prints the HTTP status on its own line after the body; -s hides progress and -m
            // caps the request time at 30 s for POST and 15 s for GET.
            string curl = post
                ? "curl -s -m 30 -w '\\n%{http_code}' -X POST -H 'Content-Type: application/json' -d '{}' " + url
                : "curl -s -m 15 -w '\\n%{http_code}' " + url;
            // wget cannot print the status, so success appends "200" and any failure "000"; a 404
            // through wget therefore lands in the generic error below, not the version message.
            string wget = post
                ? "wget -qO- -T 30 --header='Content-Type: application/json' --post-data='{}' " + url + " && echo && echo 200 || (echo; echo 000)"
                : "wget -qO- -T 15 " + url + " && echo && echo 200 || (echo; echo 000)";
            // curl is preferred when both exist; the 45 s session limit covers the 30 s request
            // timeout.
            SaidaComandoLinux resposta = await sessao.ExecutarAsync(
                "if command -v curl >/dev/null 2>&1; then " + curl + "; " +
                "elif command -v wget >/dev/null 2>&1; then " + wget + "; " +
                "else echo SEM_CLIENTE_HTTP; fi",
                TimeSpan.FromSeconds(45));

            // The last line is the status and all lines before it form the body, so output with a
            // single line leaves an empty body and fails the "{" check.
            string[] linhas = resposta.Saida.TrimEnd().Split(new char[] { '\n' });
            if (linhas[0].Trim() == "SEM_CLIENTE_HTTP")
                throw new LorlaVoIndisponivelException("O servidor não tem curl nem wget para consultar o LorlaVo.");

            string status = linhas[linhas.Length - 1].Trim();
            string corpo = string.Join("\n", linhas.Take(linhas.Length - 1)).Trim();
            if (status == "404")
                throw new LorlaVoIndisponivelException(post
                    ? "Esta versão do LorlaVo ainda não tem o encerramento de órfãos (rota close-orphans)."
                    : "Esta versão do LorlaVo ainda não tem o diagnóstico de sessões.");
            // A failed command or a body that is not a JSON object throws; with curl, a non-404
            // error whose body is still a JSON object gets through and is parsed.
            if (!resposta.Sucesso || !corpo.StartsWith("{"))
                throw new LorlaVoIndisponivelException($"O LorlaVo não respondeu em localhost:{porta}. Ele pode estar parado ou numa versão sem diagnóstico.");

            return JObject.Parse(corpo);
        }
    }
}
