/*
 * Runs docker and plain Linux commands on a remote server through the SSH session
 * (SessaoServidorLinux.ExecutarAsync), then parses their text and JSON output into model objects.
 * A probe runs once and is cached; it decides whether docker is called directly or as `sudo -n
 * docker`, and every docker method awaits it before building its command line. A full container
 * read runs three commands concurrently: the `ps` listing, `inspect` details and a `stats`
 * snapshot. It then merges the details and stats onto the listing by container id. The server
 * summary and the process list each send one multi-command script and split its output into blocks
 * headed by `##name` marker lines. Actions that put an id or name into a shell command first check
 * it against an anchored regex, and a last group of methods calls an HTTP API on the server's
 * localhost through curl or wget.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

namespace SelsaTro.CasosDeUso.ServidorLinux
{
    /// <summary>
    /// Operações docker executadas num servidor Linux via SSH, sem instalar nada no servidor.
    /// Assume o `docker` no PATH, ou `sudo docker` sem senha se o usuário não pode acessar o socket.
    /// </summary>
    public sealed class DockerServidorLinux
    {
        /// <summary>Chave da API do LorlaVo, usada no caminho das rotas.</summary>
        private const string ChaveApiLorlaVo = "SUA_CHAVE_API";
        /// <summary>
        /// Used both as the default host port and as the container-side port that PortaLorlaVo
        /// looks for among published ports.
        /// </summary>
        private const int PortaInternaLorlaVo = 21465;

        /// <summary>
        /// Container ids as lowercase hex, 12 to 64 characters, so both short and full ids pass;
        /// uppercase or any other character is rejected before the id reaches a shell command.
        /// </summary>
        private static readonly Regex IdValido = new Regex("^[0-9a-f]{12,64}$");
        /// <summary>
        /// Matches terminal escape sequences of the form ESC [ params letter, which ObterLogsAsync
        /// strips from log text.
        /// </summary>
        private static readonly Regex CodigoAnsi = new Regex("\x1B\\[[0-9;?]*[A-Za-z]");
        /// <summary>
        /// Checked by RemoverVolumeAsync; the first character must be alphanumeric, which also
        /// rules out names starting with '-' or '.'.
        /// </summary>
        private static readonly Regex NomeVolumeValido = new Regex("^[A-Za-z0-9][A-Za-z0-9_.-]*$");
        /// <summary>
        /// Image ids for `rmi`, with or without the `sha256:` prefix.
        /// </summary>
        private static readonly Regex IdImagemValido = new Regex("^(sha256:)?[0-9a-f]{12,64}$");
        /// <summary>
        /// repository:tag references for `rmi` when the image is removed by tag.
        /// </summary>
        private static readonly Regex ReferenciaImagemValida = new Regex("^[A-Za-z0-9][A-Za-z0-9._/:-]*$");

        /// <summary>
        /// Every remote command in this class goes through this single session.
        /// </summary>
        private readonly SessaoServidorLinux sessao;
        /// <summary>
        /// Guards reads and writes of verificacaoDocker.
        /// </summary>
        private readonly object travaDocker = new object();
        /// <summary>
        /// Shared probe task; concurrent callers await the same task instead of each running the
        /// probe.
        /// </summary>
        private Task<string> verificacaoDocker;

        public DockerServidorLinux(SessaoServidorLinux sessao)
        {
            this.sessao = sessao;
        }

        /// <summary>
        /// Verifica uma única vez se o docker funciona neste servidor e com qual comando
        /// (direto ou via sudo), assim cada chamada de métodos não refaz o mesmo teste.
        /// </summary>
        private Task<string> obterComandoDocker()
        {
            // The lock matters because ObterContainersAsync starts three reads at once, and each
            // calls this method; without it two probes could start and overwrite each other.
            lock(travaDocker)
            {
                // A completed probe is reused for the life of the object, but a faulted or
                // canceled one is replaced, so a missing-docker or permission error is retried on
                // the next call.
                if(verificacaoDocker == null || verificacaoDocker.IsFaulted || verificacaoDocker.IsCanceled)
                {
                    // The task is stored as soon as it starts; the lock is held only while
                    // starting it, never while the remote command runs.
                    verificacaoDocker = verificarComandoDocker();
                }
                return verificacaoDocker;
            }
        }

        private async Task<string> verificarComandoDocker()
        {
            // One script checks in order: is the binary on PATH, does `docker version` succeed as
            // this user, does it succeed through `sudo -n` (non-interactive, so it fails instead
            // of prompting for a password). Only one word is echoed, and the `--format x` output
            // is discarded.
            SaidaComandoLinux saida = await sessao.ExecutarAsync(
              "if ! command -v docker >/dev/null 2>&1; then echo SEM_DOCKER;"
              + " elif docker version --format x >/dev/null 2>&1; then echo docker;"
              + " elif sudo -n docker version --format x >/dev/null 2>&1; then echo sudo;"
              + " else echo SEM_PERMISSAO; fi");

            // Trim removes the newline that echo appends.
            switch(saida.Saida.Trim())
            {
                case "docker":
                    return "docker";
                case "sudo":
                    return "sudo -n docker";
                case "SEM_DOCKER":
                    throw new AcessoDockerException("O docker não está instalado neste servidor.");
                // Catches SEM_PERMISSAO and also any unexpected or empty output, for example if
                // the session command itself failed.
                default:
                    throw new AcessoDockerException("O usuário da conexão não tem permissão para usar o docker. Adicione-o ao grupo docker (sudo usermod -aG docker <usuário>) ou libere o sudo sem senha para o docker.");
            }
        }

        /// <summary>CPU, memória, disco e carga do servidor lidos de /proc e df — Linux puro.</summary>
        public async Task<ResumoServidorLinux> ObterResumoAsync()
        {
            // One round trip gathers everything; /proc/stat is read twice 0.5 s apart so CPU use
            // can be computed from the difference, and `df -kP` prints POSIX single-line rows in
            // 1K blocks, with `tail -1` keeping the data row for /.
            SaidaComandoLinux saida = await sessao.ExecutarAsync(
              "echo '##cpu'; head -1 /proc/stat; sleep 0.5; head -1 /proc/stat;"
              + " echo '##mem'; grep -E '^(MemTotal|MemAvailable|SwapTotal|SwapFree):' /proc/meminfo;"
              + " echo '##nucleos'; nproc;"
              + " echo '##host'; hostname;"
              + " echo '##carga'; cat /proc/loadavg;"
              + " echo '##uptime'; cat /proc/uptime;"
              + " echo '##disco'; df -kP / | tail -1");

            // separarSecoes pre-creates all seven keys, so the indexing below does not throw even
            // when a block is missing from the output.
            Dictionary<string, List<string>> secoes = separarSecoes(saida.Saida);

            ResumoServidorLinux resumo = new ResumoServidorLinux();
            // Two lines exist only if both `head` reads printed; otherwise CpuPercentual keeps its
            // default.
            List<string> cpu = secoes["cpu"];
            if(cpu.Count >= 2)
            {
                long[] primeira = numerosCpu(cpu[0]);
                long[] segunda = numerosCpu(cpu[1]);
                // Total is the growth of the eight summed tick counters, and idle is idle plus
                // iowait (indexes 3 and 4). For example, totals 1000→1200 and idle 800→950 give
                // total 200 and idle 150, so (200−150)/200 = 25%.
                long total = segunda.Sum() - primeira.Sum();
                long ocioso = segunda[3] + segunda[4] - (primeira[3] + primeira[4]);
                // Clamped to 0–100; a zero or negative delta yields 0 instead of dividing by zero.
                resumo.CpuPercentual = total > 0 ? Math.Max(0, Math.Min(100, 100.0 * (total - ocioso) / total)) : 0;
            }

            foreach(string linha in secoes["mem"])
            {
                // A line like "MemTotal:   16318480 kB" splits on spaces and colons into
                // ["MemTotal","16318480","kB"], and the kB figure is multiplied by 1024 to get
                // bytes.
                string[] campos = linha.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                long valor = long.Parse(campos[1], CultureInfo.InvariantCulture) * 1024;
                switch(campos[0])
                {
                    case "MemTotal": resumo.MemoriaTotalBytes = valor; break;
                    case "MemAvailable": resumo.MemoriaDisponivelBytes = valor; break;
                    case "SwapTotal": resumo.SwapTotalBytes = valor; break;
                    case "SwapFree": resumo.SwapLivreBytes = valor; break;
                }
            }

            int nucleos;
            // Falls back to 0 if nproc printed nothing numeric.
            resumo.Nucleos = int.TryParse(secoes["nucleos"].FirstOrDefault(), out nucleos) ? nucleos : 0;
            resumo.Hostname = secoes["host"].FirstOrDefault();
            // /proc/loadavg starts with the 1, 5 and 15 minute averages; the first three fields
            // are joined with " · ", and an empty block gives "".
            resumo.CargaMedia = string.Join(" · ", (secoes["carga"].FirstOrDefault() ?? "").Split(' ').Take(3));

            double ligado;
            // The first number in /proc/uptime is seconds since boot; if it does not parse,
            // TempoLigado keeps its default.
            if(double.TryParse((secoes["uptime"].FirstOrDefault() ?? "").Split(' ').FirstOrDefault(), NumberStyles.Float, CultureInfo.InvariantCulture, out ligado))
            {
                resumo.TempoLigado = TimeSpan.FromSeconds(ligado);
            }

            // A `df -P` row is filesystem, total, used, available, capacity, mount; indexes 1 and
            // 2 are total and used in KiB, converted to bytes.
            string[] disco = (secoes["disco"].FirstOrDefault() ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if(disco.Length >= 3)
            {
                resumo.DiscoTotalBytes = long.Parse(disco[1], CultureInfo.InvariantCulture) * 1024;
                resumo.DiscoUsadoBytes = long.Parse(disco[2], CultureInfo.InvariantCulture) * 1024;
            }
            return resumo;
        }

        /// <summary>
        /// Lê os containers em três fases: listagem rápida (`ps`), detalhes completos
        /// (`inspect`) e estatísticas instantâneas (`stats`). `inspect` cobre todo container
        /// criado, inclusive os que já terminaram; `stats` só mede os containers em execução.
        /// </summary>
        public async Task<IList<ContainerDocker>> ObterContainersAsync()
        {
            // Details and stats are started before the listing is awaited, so the three docker
            // commands run concurrently; each first awaits the shared probe.
            Task<IList<ContainerDocker>> detalhes = ObterDetalhesContainersAsync();
            Task<string> estatisticas = ObterEstatisticasAsync();
            // The listing is the base list; containers that appear only in inspect or stats output
            // are never added.
            IList<ContainerDocker> containers = await ObterListaContainersAsync();
            AplicarDetalhes(containers, await detalhes);
            // Stats are merged after details because AplicarEstatisticas reads EmExecucao, which
            // the details merge can update.
            AplicarEstatisticas(containers, await estatisticas);
            return containers;
        }

        /// <summary>Lê rapidamente os dados exibidos na listagem, sem inspecionar cada container.</summary>
        public async Task<IList<ContainerDocker>> ObterListaContainersAsync()
        {
            string docker = await obterComandoDocker();
            // `-a` includes stopped containers, and `--no-trunc` gives full 64-character ids,
            // which AplicarDetalhes compares exactly with inspect's Id. The format prints one JSON
            // object per line.
            SaidaComandoLinux saida = await sessao.ExecutarAsync(docker + " ps -a --no-trunc --format '{{json .}}'");
            // Unlike details and stats, which fall back to empty, a failed listing throws, because
            // nothing else can be shown without it.
            if(!saida.Sucesso)
            {
                throw new AcessoDockerException("Falha ao listar os containers: " + saida.Mensagem);
            }
            return linhasJson(saida.Saida).Select(lerContainerDaListagem).ToList();
        }

        /// <summary>Lê os detalhes completos dos containers (`docker inspect`).</summary>
        public async Task<IList<ContainerDocker>> ObterDetalhesContainersAsync()
        {
            string docker = await obterComandoDocker();
            // Ids are captured in a shell variable because `inspect` with no arguments errors;
            // with no containers the script prints "[]" instead. `$ids` is left unquoted so each
            // id becomes a separate argument.
            SaidaComandoLinux detalhes = await sessao.ExecutarAsync(
              "ids=$(" + docker + " ps -aq --no-trunc); if [ -n \"$ids\" ]; then " + docker + " inspect $ids; else echo '[]'; fi");

            // On any failure or non-array output the result is an empty list, and callers keep the
            // listing-only data.
            return detalhes.Sucesso && detalhes.Saida.TrimStart().StartsWith("[")
              ? JArray.Parse(detalhes.Saida).Select(lerContainer).ToList()
              : new List<ContainerDocker>();
        }

        /// <summary>Combina a leitura rápida com os dados completos, mantendo o percentual do `stats`.</summary>
        public static void AplicarDetalhes(IList<ContainerDocker> containers, IList<ContainerDocker> detalhes)
        {
            // Linear lookup per container by exact id; containers with no match keep their listing
            // values and are not marked complete.
            foreach(ContainerDocker container in containers)
            {
                ContainerDocker completo = detalhes.FirstOrDefault(d => d.Id == container.Id);
                if(completo == null)
                {
                    continue;
                }
                // Id, Nome, Projeto, Servico and the stats fields are not copied, so they keep the
                // values from the listing.
                container.Imagem = completo.Imagem;
                container.Estado = completo.Estado;
                container.EmExecucao = completo.EmExecucao;
                container.Saude = completo.Saude;
                container.CodigoSaida = completo.CodigoSaida;
                container.IniciadoEm = completo.IniciadoEm;
                container.FinalizadoEm = completo.FinalizadoEm;
                container.PoliticaReinicio = completo.PoliticaReinicio;
                container.ImagemId = completo.ImagemId;
                // Volumes and Portas are replaced with the inspect lists, dropping the ports
                // parsed from the listing's Ports text.
                container.Volumes = completo.Volumes;
                container.Portas = completo.Portas;
                container.DetalhesCompletos = true;
            }
        }

        /// <summary>Converte uma linha do `docker ps` em container, com estado, saúde e portas publicadas.</summary>
        private static ContainerDocker lerContainerDaListagem(JObject json)
        {
            string nome = (string)json["Names"] ?? "";
            Dictionary<string, string> rotulos = new Dictionary<string, string>();
            // In `ps` output, Labels is one comma-separated "key=value" string; entries without
            // '=' or starting with '=' are skipped, and a repeated key keeps its last value.
            foreach(string rotulo in ((string)json["Labels"] ?? "").Split(','))
            {
                int igual = rotulo.IndexOf('=');
                if(igual > 0)
                {
                    rotulos[rotulo.Substring(0, igual)] = rotulo.Substring(igual + 1);
                }
            }
            string estado = (string)json["State"];
            // A "none" health status is stored as null, the same as having no value at all.
            string saude = (string)json["HealthStatus"];
            // The exit code comes from Status text such as "Exited (137) 2 hours ago" → 137; the
            // sign is allowed, and any other status gives 0.
            Match sairu = Regex.Match((string)json["Status"] ?? "", "Exited \\((-?\\d+)\\)");
            string projeto, servico;
            ContainerDocker container = new ContainerDocker
            {
                Id = (string)json["ID"],
                Nome = nome,
                Projeto = rotulos.TryGetValue("com.docker.compose.project", out projeto) ? projeto : nome,
                Servico = rotulos.TryGetValue("com.docker.compose.service", out servico) ? servico : nome,
                Imagem = (string)json["Image"],
                Estado = estado,
                EmExecucao = estado == "running",
                Saude = saude == "none" ? null : saude,
                CodigoSaida = sairu.Success ? int.Parse(sairu.Groups[1].Value) : 0
            };
            foreach(Match porta in Regex.Matches((string)json["Ports"] ?? "", ":(\\d+)->(\\d+)/"))
            {
                int portaHost = int.Parse(porta.Groups[1].Value);
                if(container.Portas.All(p => p.PortaHost != portaHost))
                {
                    container.Portas.Add(new PortaContainer { PortaHost = portaHost, PortaInterna = porta.Groups[2].Value });
                }
            }
            return container;
        }

        /// <summary>
        /// Snapshot do `stats` em NDJSON, consultado em paralelo ao inspect.
        /// Usa um intervalo amplo porque o docker stats pode demorar em servidores com muitos containers.
        /// </summary>
        public async Task<string> ObterEstatisticasAsync()
        {
            string docker = await obterComandoDocker();
            // `--no-stream` returns one snapshot and exits; the 45 s timeout replaces the
            // session's default for this command.
            SaidaComandoLinux saida = await sessao.ExecutarAsync(
                docker + " stats --no-stream --format '{{json .}}'",
                TimeSpan.FromSeconds(45));
            // A failed run yields "", which AplicarEstatisticas treats as nothing to apply.
            return saida.Sucesso ? saida.Saida : "";
        }

        public static void AplicarEstatisticas(IList<ContainerDocker> containers, string saidaEstatisticas)
        {
            // Null or whitespace output leaves every container untouched.
            if(string.IsNullOrWhiteSpace(saidaEstatisticas))
            {
                return;
            }
            aplicarEstatisticas(containers, saidaEstatisticas);
        }

        /// <summary>As ações do `docker` usam só o ID do container, para nunca depender de nomes criados no servidor.</summary>
        public async Task<SaidaComandoLinux> ExecutarAcaoAsync(ContainerDocker container, AcaoContainer acao)
        {
            // Validation runs before the probe or any remote call, and a null id is rejected too.
            validarId(container.Id);
            string docker = await obterComandoDocker();
            // Every action other than Iniciar, Parar and Reiniciar maps to a forced removal (`rm
            // -f`).
            string comando =
                acao == AcaoContainer.Iniciar ? "start" :
                acao == AcaoContainer.Parar ? "stop" :
                acao == AcaoContainer.Reiniciar ? "restart" : "rm -f";
            // stderr is merged so docker's error text reaches the returned output; `stop` can wait
            // for the container's shutdown grace period, hence the two-minute limit.
            return await sessao.ExecutarAsync(docker + " " + comando + " " + container.Id + " 2>&1", TimeSpan.FromMinutes(2));
        }

        /// <summary>Últimas linhas do log, consultadas sob demanda — cada servidor guarda o seu.</summary>
        public async Task<string> ObterLogsAsync(ContainerDocker container, int linhas, bool comHorario)
        {
            validarId(container.Id);
            string docker = await obterComandoDocker();
            // `linhas` is an int, so it formats as a plain number; stderr is merged because
            // `docker logs` replays the container's stderr on stderr.
            SaidaComandoLinux saida = await sessao.ExecutarAsync(
              string.Format("{0} logs --tail {1}{2} {3} 2>&1", docker, linhas, comHorario ? " --timestamps" : "", container.Id),
              TimeSpan.FromSeconds(60));
            // Color and cursor codes are removed so the log shows as plain text.
            return CodigoAnsi.Replace(saida.Saida, "");
        }

        private static void validarId(string id)
        {
            // The pattern is anchored at both ends, so an id with any extra character fails.
            if(id == null || !IdValido.IsMatch(id))
            {
                throw new ArgumentException("Id de container inválido: " + id);
            }
        }

        /// <summary>Converte um item do `docker inspect` em container, incluindo os detalhes completos.</summary>
        private static ContainerDocker lerContainer(JToken json)
        {
            // Labels can be JSON null; the `as JObject` cast then gives null, and the `?.` lookups
            // below fall back to the container name.
            JObject rotulos = json["Config"]?["Labels"] as JObject;
            // inspect reports names with a leading '/', which is removed so they equal the names
            // from `ps`.
            string nome = ((string)json["Name"] ?? "").TrimStart('/');
            JToken estado = json["State"];
            ContainerDocker container = new ContainerDocker
            {
                Id = (string)json["Id"],
                Nome = nome,
                Projeto = (string)rotulos?["com.docker.compose.project"] ?? nome,
                Servico = (string)rotulos?["com.docker.compose.service"] ?? nome,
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
            // Only named-volume mounts are recorded; bind and other mount types, and volume mounts
            // with no Name, are skipped.
            if(json["Mounts"] is JArray mounts)
            {
                foreach(JToken mount in mounts.Where(m => (string)m["Type"] == "volume" && m["Name"] != null))
                {
                    container.Volumes.Add((string)mount["Name"]);
                }
            }
            // Keys look like "80/tcp"; a null value means exposed but not published and is
            // skipped. IPv4 and IPv6 mappings of the same host port are stored once, and the
            // container-side port is the key before '/'.
            if(json["NetworkSettings"]?["Ports"] is JObject ports)
            {
                foreach(JProperty publicacao in ports.Properties())
                {
                    if(!(publicacao.Value is JArray mapeamentos))
                    {
                        continue;
                    }
                    foreach(JToken mapeamento in mapeamentos)
                    {
                        int portaHost;
                        if(int.TryParse((string)mapeamento["HostPort"], out portaHost) && container.Portas.All(p => p.PortaHost != portaHost))
                        {
                            container.Portas.Add(new PortaContainer { PortaHost = portaHost, PortaInterna = publicacao.Name.Split('/')[0] });
                        }
                    }
                }
            }
            return container;
        }

        /// <summary>
        /// A missing token gives null.
        /// </summary>
        private static DateTime? lerData(JToken valor)
        {
            if(valor == null)
            {
                return null;
            }
            // Newtonsoft may already have turned ISO strings into Date tokens; otherwise the
            // string is parsed as UTC, and an unparsable value becomes DateTime.MinValue.
            DateTime data = valor.Type == JTokenType.Date ? (DateTime)valor : DateTime.TryParse((string)valor, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime lido) ? lido : DateTime.MinValue;
            // Year 1 catches both MinValue and zero timestamps such as "0001-01-01T00:00:00Z" (a
            // container that never finished), which become null.
            return data.Year > 1 ? data.ToUniversalTime() : (DateTime?)null;
        }

        /// <summary>Aplica o NDJSON do `stats` aos containers em execução.</summary>
        private static void aplicarEstatisticas(IList<ContainerDocker> containers, string saida)
        {
            // Blank lines and any line not starting with '{' are skipped before JSON parsing.
            foreach(string linha in saida.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("{")))
            {
                JObject status = JObject.Parse(linha);
                // Reads the ID field, falling back to Container when ID is absent.
                string id = (string)status["ID"] ?? (string)status["Container"];
                // A prefix match, case-insensitive, so a shortened id in stats output still finds
                // the full id from the listing.
                ContainerDocker container = containers.FirstOrDefault(c => id != null && c.Id.StartsWith(id, StringComparison.OrdinalIgnoreCase));
                // Stats for a container not in the list or not marked running are ignored.
                if(container == null || !container.EmExecucao)
                {
                    continue;
                }
                container.CpuPercentual = lerPercentual((string)status["CPUPerc"]);
                // MemUsage looks like "120.5MiB / 1.944GiB"; the two halves are trimmed inside
                // LerTamanho.
                string[] uso = ((string)status["MemUsage"] ?? "").Split('/');
                if(uso.Length == 2)
                {
                    container.MemoriaBytes = LerTamanho(uso[0]);
                    container.MemoriaLimiteBytes = LerTamanho(uso[1]);
                }
                container.RedeIo = (string)status["NetIO"];
                container.DiscoIo = (string)status["BlockIO"];
                // A non-numeric PIDs value becomes null rather than 0.
                container.Pids = int.TryParse((string)status["PIDs"], out int pids) ? pids : (int?)null;
            }
        }

        private static double? lerPercentual(string valor)
        {
            double percentual;
            // "12.34%" → 12.34, with an invariant-culture decimal point; null or unparsable input
            // gives null.
            return double.TryParse((valor ?? "").Trim().TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out percentual) ? percentual : (double?)null;
        }

        /// <summary>Converte "1.5GiB" ou "4.096kB" em bytes. Pública para poder ser testada.</summary>
        public static long? LerTamanho(string valor)
        {
            // Accepts a decimal number, optional spaces and a unit from B, kB/KB, KiB up to
            // PB/PiB, in any case; anything else returns null.
            Match m = Regex.Match((valor ?? "").Trim(), @"^([0-9.]+)\s*([KMGTP]?i?B)$", RegexOptions.IgnoreCase);
            if(!m.Success)
            {
                return null;
            }
            double numero = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            string sufixo = m.Groups[2].Value.ToUpperInvariant();
            // After upper-casing, an 'I' in the suffix marks a power-of-1024 unit.
            bool binario = sufixo.Contains("I");
            // The unit's first letter indexes "BKMGTP" to give the power. For example, "1.5GiB"
            // gives G→3 and 1.5 × 1024³ = 1610612736, and "4.096kB" gives K→1 and 4.096 × 1000 =
            // 4096.
            int expoente = "BKMGTP".IndexOf(sufixo[0]);
            // The cast truncates any fractional byte.
            return (long)(numero * Math.Pow(binario ? 1024 : 1000, expoente));
        }

        /// <summary>Ticks de CPU de uma linha de /proc/stat (usuário, sistema, inativo, espera e afins).</summary>
        private static long[] numerosCpu(string linha)
        {
            // Drops the leading "cpu" label and keeps up to eight counters (user, nice, system,
            // idle, iowait, irq, softirq, steal); a shorter line gives a shorter array.
            return linha.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Skip(1).Take(8)
                        .Select(n => long.Parse(n, CultureInfo.InvariantCulture))
                        .ToArray();
        }

        /// <summary>Divide a saída dos comandos SSH em blocos, identificados pelas linhas que começam com ##.</summary>
        private static Dictionary<string, List<string>> separarSecoes(string saida)
        {
            // Only these seven headers are collected; lines under any other header are dropped.
            Dictionary<string, List<string>> secoes = new Dictionary<string, List<string>>
            {
                ["cpu"] = new List<string>(), ["mem"] = new List<string>(), ["nucleos"] = new List<string>(),
                ["host"] = new List<string>(), ["carga"] = new List<string>(), ["uptime"] = new List<string>(), ["disco"] = new List<string>()
            };
            List<string> atual = null;
            foreach(string linha in saida.Split('\n').Select(l => l.TrimEnd('\r')))
            {
                if(linha.StartsWith("##"))
                {
                    // An unknown header sets `atual` to null, so its lines are discarded until the
                    // next known header.
                    secoes.TryGetValue(linha.Substring(2), out atual);
                }
                else if(atual != null && linha.Trim() != "")
                {
                    // Lines are stored trimmed, and blank lines are dropped.
                    atual.Add(linha.Trim());
                }
            }
            return secoes;
        }

        // ==================================================================================
        //  Imagens e volumes — pelo CLI do docker, sem depender de jq.
        //  Uma linha por item, no formato json do `docker images` e `docker volume ls`.
        // ==================================================================================

        /// <summary>Imagens e volumes do servidor, com os containers que os usam.</summary>
        public Task<(IList<ImagemDocker> Imagens, IList<VolumeDocker> Volumes)> ObterImagensEVolumesAsync(IList<ContainerDocker> containers)
        {
            // Wraps an existing list in a completed task so both overloads share one
            // implementation.
            return ObterImagensEVolumesAsync(Task.FromResult(containers));
        }

        /// <summary>Imagens e volumes do servidor; a leitura dos containers pode terminar em paralelo.</summary>
        public async Task<(IList<ImagemDocker> Imagens, IList<VolumeDocker> Volumes)> ObterImagensEVolumesAsync(Task<IList<ContainerDocker>> leituraContainers)
        {
            string docker = await obterComandoDocker();
            // Both listings are started before either is awaited, so they run concurrently.
            Task<SaidaComandoLinux> listaImagens = sessao.ExecutarAsync(docker + " images --no-trunc --format '{{json .}}'");
            Task<SaidaComandoLinux> listaVolumes = sessao.ExecutarAsync(docker + " volume ls --format '{{json .}}'");

            SaidaComandoLinux imagensSaida = await listaImagens;
            // An image listing failure throws, but a volume listing failure is not checked: only
            // the lines that parse as JSON are used, which can leave the list empty.
            if(!imagensSaida.Sucesso)
            {
                throw new AcessoDockerException("Falha ao listar as imagens: " + imagensSaida.Mensagem);
            }
            IList<ImagemDocker> imagens = linhasJson(imagensSaida.Saida).Select(lerImagem).ToList();

            SaidaComandoLinux volumesSaida = await listaVolumes;
            IList<VolumeDocker> volumes = linhasJson(volumesSaida.Saida).Select(lerVolume).ToList();

            // The container read is awaited last, so it can overlap with the two listings.
            foreach(ContainerDocker container in await leituraContainers)
            {
                // Both sides carry the "sha256:" prefix: lerImagem adds it, and inspect reports
                // ImagemId with it.
                foreach(ImagemDocker imagem in imagens.Where(i => i.Id == container.ImagemId))
                {
                    imagem.Containers.Add(container.Nome);
                }
                foreach(string nome in container.Volumes)
                {
                    VolumeDocker volume = volumes.FirstOrDefault(v => v.Nome == nome);
                    // Volumes named by a container but missing from the listing are ignored.
                    volume?.Containers.Add(container.Nome);
                }
            }
            return (imagens, volumes);
        }

        /// <summary>Tamanho real de cada volume (bytes), pelo `docker system df -v`. Volumes sem resultado ficam de fora.</summary>
        public async Task<Dictionary<string, long?>> ObterTamanhosVolumesAsync()
        {
            string docker = await obterComandoDocker();
            // `system df -v` with a JSON format prints one object; stderr is discarded and the
            // timeout is longer because the command can be slow to compute sizes.
            SaidaComandoLinux saida = await sessao.ExecutarAsync(
                docker + " system df -v --format '{{json .}}' 2>/dev/null", TimeSpan.FromSeconds(90));
            Dictionary<string, long?> tamanhos = new Dictionary<string, long?>();
            // Non-JSON or failed output gives null, and the loop then runs over an empty array.
            JObject json = saida.Sucesso && saida.Saida.TrimStart().StartsWith("{") ? JObject.Parse(saida.Saida) : null;
            foreach(JToken volume in (json?["Volumes"] as JArray) ?? new JArray())
            {
                // A size that does not parse is stored as null, but the volume name is still a
                // key; a repeated name keeps its last value.
                tamanhos[(string)volume["Name"]] = LerTamanho((string)volume["Size"]);
            }
            return tamanhos;
        }

        public async Task<SaidaComandoLinux> RemoverImagemAsync(ImagemDocker imagem)
        {
            string referencia = imagem.Orfa || string.IsNullOrEmpty(imagem.Tag) || imagem.Tag == "<none>"
                ? imagem.Id : imagem.Repositorio + ":" + imagem.Tag;
            // The pattern is chosen by which form was picked, and a null reference is tested as ""
            // so it fails.
            if(!(referencia == imagem.Id ? IdImagemValido : ReferenciaImagemValida).IsMatch(referencia ?? ""))
            {
                throw new ArgumentException("Imagem inválida: " + referencia);
            }
            string docker = await obterComandoDocker();
            return await sessao.ExecutarAsync(docker + " rmi " + referencia + " 2>&1", TimeSpan.FromMinutes(2));
        }

        /// <summary>Remove imagens penduradas — e, se <paramref name="todas"/>, as que nenhum container usa.</summary>
        public async Task<SaidaComandoLinux> LimparImagensAsync(bool todas)
        {
            string docker = await obterComandoDocker();
            // `-f` skips the confirmation prompt, and `-a` widens the prune to every image no
            // container uses.
            return await sessao.ExecutarAsync(docker + " image prune -f" + (todas ? " -a" : "") + " 2>&1",
                TimeSpan.FromMinutes(5));
        }

        public async Task<SaidaComandoLinux> RemoverVolumeAsync(VolumeDocker volume)
        {
            // A null name is tested as "" and rejected.
            if(!NomeVolumeValido.IsMatch(volume.Nome ?? ""))
            {
                throw new ArgumentException("Nome de volume inválido: " + volume.Nome);
            }
            string docker = await obterComandoDocker();
            return await sessao.ExecutarAsync(docker + " volume rm " + volume.Nome + " 2>&1", TimeSpan.FromMinutes(2));
        }

        private static ImagemDocker lerImagem(JToken json)
        {
            // The id is given a "sha256:" prefix so it equals the ImagemId read from inspect.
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

        private static VolumeDocker lerVolume(JToken json)
        {
            // os rótulos vêm numa string única, separados por vírgula
            string labels = (string)json["Labels"] ?? "";
            // Labels arrive as one comma-separated string; Anonimo is a substring test, and
            // Projeto is "" when no compose project label matches.
            return new VolumeDocker
            {
                Nome = (string)json["Name"],
                Driver = (string)json["Driver"],
                Anonimo = labels.Contains("com.docker.volume.anonymous"),
                Projeto = Regex.Match(labels, "com.docker.compose.project=([^,]*)").Groups[1].Value,
                TamanhoBytes = LerTamanho((string)json["Size"])
            };
        }

        /// <summary>Datas dos itens do CLI vêm como "2026-04-21 11:42:44 -0300 -03": são convertidas para UTC pelo deslocamento.</summary>
        private static DateTime? lerDataDocker(string valor)
        {
            // Captures the date-time and the numeric offset and ignores the trailing zone
            // abbreviation; when parsing succeeds the result is moved to UTC, otherwise it is
            // null.
            Match m = Regex.Match(valor ?? "", @"^(\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}) ([+-]\d{4})");
            DateTimeOffset data;
            return m.Success && DateTimeOffset.TryParseExact(m.Groups[1].Value + " " + m.Groups[2].Value,
                "yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out data)
                    ? (DateTime?)data.UtcDateTime : null;
        }

        /// <summary>Cada linha de uma saída do CLI formatada em json vira um objeto.</summary>
        private static IEnumerable<JObject> linhasJson(string saida)
        {
            // Lines that do not start with '{', including blanks, are skipped; each remaining line
            // is parsed on its own.
            return saida.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("{"))
                        .Select(JObject.Parse);
        }

        /// <summary>
        /// Processos do servidor, com CPU calculada entre duas leituras de /proc/[pid]/stat.
        /// </summary>
        public async Task<IList<ProcessoLinux>> ObterProcessosAsync(IList<ContainerDocker> containers)
        {
            // The script prints CLK_TCK and the CPU count, then two snapshots (uptime plus every
            // /proc/<pid>/stat) one second apart, then `ps` with wide columns, then each process's
            // cgroup path that holds a 64-hex docker id in either "docker/" or "docker-" form.
            // grep prefixes each match with its file name.
            SaidaComandoLinux saida = await sessao.ExecutarAsync(
              "echo '##tck'; getconf CLK_TCK; nproc;"
              + " echo '##a'; cat /proc/uptime; cat /proc/[0-9]*/stat 2>/dev/null;"
              + " sleep 1; echo '##b'; cat /proc/uptime; cat /proc/[0-9]*/stat 2>/dev/null;"
              + " echo '##ps'; COLUMNS=4096 ps -eo pid=,user:32=,rss=,etimes=,stat=,args= -ww 2>/dev/null;"
              + " echo '##cgroup'; grep -oE 'docker[-/][0-9a-f]{64}' /proc/[0-9]*/cgroup 2>/dev/null",
              TimeSpan.FromSeconds(30));

            // os comandos rodam num único shell remoto; a ordem dos blocos na saída é a mesma dos comandos
            Dictionary<string, List<string>> secoes = new Dictionary<string, List<string>>();
            List<string> atual = null;
            foreach(string linha in saida.Saida.Split('\n').Select(l => l.TrimEnd('\r')))
            {
                if(linha.StartsWith("##"))
                {
                    // Unlike separarSecoes, any header opens a new section, and lines are kept
                    // untrimmed; a repeated header replaces its earlier list.
                    secoes[linha.Substring(2)] = atual = new List<string>();
                }
                else if(atual != null && linha.Trim() != "")
                {
                    atual.Add(linha);
                }
            }
            // A missing ps block means the script did not run through, so the listing cannot be
            // built.
            if(!secoes.ContainsKey("ps"))
            {
                throw new InvalidOperationException("Não foi possível listar os processos: " + saida.Mensagem);
            }

            // The tck block holds two lines: [0] is CLK_TCK, [1] is the nproc count, floored at 1
            // below to avoid dividing by zero.
            int tck = int.Parse(secoes["tck"][0].Trim(), CultureInfo.InvariantCulture);
            int cpus = Math.Max(1, int.Parse(secoes["tck"][1].Trim(), CultureInfo.InvariantCulture));
            // Skip(1) drops the uptime line that heads each snapshot.
            Dictionary<int, (string Nome, long Ticks)> antes = ticksDosProcessos(secoes["a"].Skip(1));
            Dictionary<int, (string Nome, long Ticks)> depois = ticksDosProcessos(secoes["b"].Skip(1));
            // The real elapsed time comes from the two uptime readings rather than assuming the
            // sleep lasted exactly 1 s; a non-positive difference falls back to 1.
            double intervalo = segundosLigado(secoes["b"][0]) - segundosLigado(secoes["a"][0]);
            if(intervalo <= 0)
            {
                intervalo = 1;
            }

            // id do container pelo cgroup do processo
            Dictionary<int, string> porContainer = new Dictionary<int, string>();
            // The cgroup block is optional; without it no process gets a container name.
            foreach(string linha in secoes.ContainsKey("cgroup") ? secoes["cgroup"] : new List<string>())
            {
                Match m = Regex.Match(linha, "^/proc/(\\d+)/cgroup:docker[-/]([0-9a-f]{64})");
                // grep output looks like "/proc/123/cgroup:docker-<id>"; the full id must equal a
                // container id in the given list, otherwise the process gets no container.
                ContainerDocker container = m.Success ? containers.FirstOrDefault(c => c.Id == m.Groups[2].Value) : null;
                if(container != null)
                {
                    porContainer[int.Parse(m.Groups[1].Value)] = container.Nome;
                }
            }

            List<ProcessoLinux> processos = new List<ProcessoLinux>();
            foreach(string linha in secoes["ps"])
            {
                // Split into at most six parts so the args column keeps its spaces: pid, user, rss
                // in KiB, elapsed seconds, state, args.
                string[] c = linha.Trim().Split(new[] { ' ' }, 6, StringSplitOptions.RemoveEmptyEntries);
                int pid;
                if(c.Length < 5 || !int.TryParse(c[0], out pid))
                {
                    continue;
                }
                // A process present in only one snapshot, such as one started or ended in between,
                // gets 0 ticks.
                long tempo = depois.ContainsKey(pid) && antes.ContainsKey(pid) ? depois[pid].Ticks - antes[pid].Ticks : 0;
                string comando = c.Length > 5 ? c[5] : "";
                processos.Add(new ProcessoLinux
                {
                    Pid = pid,
                    Usuario = c[1],
                    MemoriaBytes = long.TryParse(c[2], out long kb) ? kb * 1024 : 0,
                    TempoExecucao = TimeSpan.FromSeconds(long.TryParse(c[3], out long secs) ? secs : 0),
                    Estado = c[4],
                    Nome = depois.ContainsKey(pid) ? depois[pid].Nome : comando.Split(' ')[0],
                    Comando = comando,
                    CpuPercentual = Math.Max(0, 100.0 * tempo / tck / intervalo / cpus),
                    Container = porContainer.TryGetValue(pid, out string nome) ? nome : null
                });
            }
            return processos;
        }

        /// <summary>Encerra um processo do servidor.</summary>
        public async Task<SaidaComandoLinux> EncerrarProcessoAsync(ProcessoLinux processo, SinalProcesso sinal)
        {
            // Pids 0 and below are rejected along with 1, since `kill` treats 0 and negative pids
            // as process groups.
            if(processo.Pid <= 1)
            {
                throw new ArgumentException("O processo 1 (init do sistema) não pode ser encerrado.");
            }
            // Forcar sends KILL; any other value sends TERM.
            string nome = sinal == SinalProcesso.Forcar ? "KILL" : "TERM";
            return await sessao.ExecutarAsync(
              string.Format("kill -s {0} {1} 2>/dev/null || sudo -n kill -s {2} {3} 2>&1", nome, processo.Pid, nome, processo.Pid));
        }

        /// <summary>Pid -> nome e ticks (usuário + sistema) de cada processo em /proc.</summary>
        private static Dictionary<int, (string Nome, long Ticks)> ticksDosProcessos(IEnumerable<string> linhas)
        {
            Dictionary<int, (string, long)> atual = new Dictionary<int, (string, long)>();
            foreach(string linha in linhas)
            {
                // comm can contain spaces or parentheses, so the first '(' and the last ')'
                // delimit it; lines without both, or with a non-numeric pid, are skipped.
                int inicio = linha.IndexOf('(');
                int fim = linha.LastIndexOf(')');
                int pid;
                if(inicio < 0 || fim < inicio || !int.TryParse(linha.Substring(0, inicio).Trim(), out pid))
                {
                    continue;
                }
                // After ") " the fields begin with state (field 3), so campos[11] and campos[12]
                // are fields 14 and 15, utime and stime, in clock ticks.
                string[] campos = linha.Substring(fim + 2).Split(' ');
                long usuario, sistema;
                if(campos.Length > 12 && long.TryParse(campos[11], out usuario) && long.TryParse(campos[12], out sistema))
                {
                    // The stored value is user plus system ticks; a repeated pid keeps the last
                    // line.
                    atual[pid] = (linha.Substring(inicio + 1, fim - inicio - 1), usuario + sistema);
                }
            }
            return atual;
        }

        private static double segundosLigado(string uptime)
        {
            // The first number in /proc/uptime is seconds since boot, parsed with an invariant
            // decimal point.
            return double.Parse(uptime.Split(' ')[0], CultureInfo.InvariantCulture);
        }

        /// <summary>Detalhes completos vistos no inspect.</summary>
        public async Task<JObject> ObterInspecaoAsync(ContainerDocker container)
        {
            validarId(container.Id);
            string docker = await obterComandoDocker();
            // inspect with one id returns a one-element array, whose single object is returned.
            SaidaComandoLinux saida = await sessao.ExecutarAsync(docker + " inspect " + container.Id);
            if(!saida.Sucesso)
            {
                throw new AcessoDockerException("Falha ao ler os detalhes do container: " + saida.Mensagem);
            }
            return (JObject)JArray.Parse(saida.Saida)[0];
        }

        // ==================================================================================
        //  LorlaVo — diagnóstico e limpeza de órfãos, pela API HTTP que o próprio serviço expõe
        // ==================================================================================

        /// <summary>
        /// Porta publicada no host pelo container do LorlaVo em execução.
        /// Sem container, ou sem a porta interna publicada, devolve a porta interna padrão.
        /// </summary>
        public static int PortaLorlaVo(IEnumerable<ContainerDocker> containers)
        {
            // Takes the first running container whose name contains "lorlavo" in any case and
            // publishes internal port 21465; a null list or no match falls back to the internal
            // port.
            PortaContainer publicada = containers?
                .Where(c => c.EmExecucao && c.Nome.IndexOf("lorlavo", StringComparison.OrdinalIgnoreCase) >= 0)
                .SelectMany(c => c.Portas)
                .FirstOrDefault(p => p.PortaInterna == PortaInternaLorlaVo.ToString());
            return publicada == null ? PortaInternaLorlaVo : publicada.PortaHost;
        }

        /// <summary>
        /// Estado do LorlaVo do servidor: sessões, memória e processos órfãos. Este diagnóstico não encerra nada.
        /// </summary>
        public async Task<DiagnosticoLorlaVo> ObterDiagnosticoLorlaVoAsync(int porta)
        {
            // A GET on the diagnostics route; any failure surfaces as LorlaVoIndisponivelException
            // from chamarLorlaVo.
            JObject json = await chamarLorlaVo(porta, "diagnostics", false);
            DiagnosticoLorlaVo diagnostico = new DiagnosticoLorlaVo
            {
                TempoLigado = TimeSpan.FromSeconds((double?)json["uptimeSeconds"] ?? 0),
                MemoriaContainerBytes = (long?)json["container"]?["memoryCurrentBytes"],
                OrfaosProcessos = (int?)json["orphans"]?["processCount"] ?? 0,
                OrfaosMemoriaBytes = (long?)json["orphans"]?["pssBytes"] ?? 0,
                OrfaosSemToken = (json["orphans"]?["semToken"] as JArray)?.Count ?? 0
            };
            foreach(JToken s in json["sessions"] as JArray ?? new JArray())
            {
                diagnostico.Sessoes.Add(new SessaoLorlaVo
                {
                    Sessao = (string)s["session"],
                    Status = (string)s["status"],
                    Processos = (int?)s["processCount"] ?? 0,
                    MemoriaBytes = (long?)s["pssBytes"],
                    OciosaSegundos = (long?)s["idleSeconds"],
                    UltimoEnvio = s["lastSentAt"] == null ? null
                        : s["lastSentAt"].Type == JTokenType.Date ? ((DateTime)s["lastSentAt"]).ToUniversalTime()
                        : DateTime.TryParse((string)s["lastSentAt"], out DateTime lido) ? lido.ToUniversalTime() : (DateTime?)null
                });
            }
            return diagnostico;
        }

        /// <summary>Encerra os processos órfãos e devolve quantos foram encerrados e quantos bytes de memória voltaram.</summary>
        public async Task<(int Encerrados, long MemoriaLiberada)> EncerrarOrfaosLorlaVoAsync(int porta)
        {
            JObject json = await chamarLorlaVo(porta, "close-orphans", true);
            // Either the English or the Portuguese field names are accepted, and 0 is used when
            // neither is present.
            return (
                (int?)json["closed"] ?? (int?)json["encerrados"] ?? 0,
                (long?)json["freedPssBytes"] ?? (long?)json["memoriaLiberadaBytes"] ?? 0
            );
        }

        /// <summary>
        /// GET/POST contra a API do LorlaVo no próprio servidor, por curl (ou wget como plano B).
        /// A rota exige a chave, inclusive o diagnóstico. Um 404 é servidor antigo sem a rota.
        /// </summary>
        private async Task<JObject> chamarLorlaVo(int porta, string recurso, bool post)
        {
            // The API key is part of the path, and the call goes to localhost on the server
            // itself.
            string url = string.Format("http://localhost:{0}/api/{1}/{2}", porta, ChaveApiLorlaVo, recurso);
            // `-w` appends a newline and the HTTP status code, so the status is always the last
            // output line; `-m` caps the request time.
            string comCurl = post
                ? "curl -s -m 30 -w '\\n%{http_code}' -X POST -H 'Content-Type: application/json' -d '{}' " + url
                : "curl -s -m 15 -w '\\n%{http_code}' " + url;
            // wget has no status output, so the script echoes 200 on success or 000 on failure to
            // keep the same last-line layout.
            string comWget = post
                ? "wget -qO- -T 30 --header='Content-Type: application/json' --post-data='{}' " + url + " && echo && echo 200 || (echo; echo 000)"
                : "wget -qO- -T 15 " + url + " && echo && echo 200 || (echo; echo 000)";

            // curl is preferred, then wget, else a marker word is printed; the 45 s session
            // timeout is longer than both client timeouts.
            SaidaComandoLinux saida = await sessao.ExecutarAsync(
                "if command -v curl >/dev/null 2>&1; then " + comCurl + "; elif command -v wget >/dev/null 2>&1; then " + comWget + "; else echo SEM_CLIENTE_HTTP; fi",
                TimeSpan.FromSeconds(45));

            // For output "{...}\n200", the last line "200" becomes the status and the lines before
            // it the body.
            string[] linhas = saida.Saida.TrimEnd().Split('\n');
            if(linhas[0].Trim() == "SEM_CLIENTE_HTTP")
            {
                throw new LorlaVoIndisponivelException("O servidor não tem curl nem wget para consultar o LorlaVo.");
            }
            string codigo = linhas.Last().Trim();
            string corpo = string.Join("\n", linhas.Take(linhas.Length - 1)).Trim();

            // A 404 is checked first, with a message that depends on which route was called.
            if(codigo == "404")
            {
                throw new LorlaVoIndisponivelException(post
                    ? "Esta versão do LorlaVo ainda não tem o encerramento de órfãos (rota close-orphans)."
                    : "Esta versão do LorlaVo ainda não tem o diagnóstico de sessões.");
            }
            // Apart from 404, the status code is not checked; a failed command or a body that is
            // not a JSON object raises the not-responding error.
            if(!saida.Sucesso || !corpo.StartsWith("{"))
            {
                throw new LorlaVoIndisponivelException(string.Format(
                    "O LorlaVo não respondeu em localhost:{0}. Ele pode estar parado ou numa versão sem diagnóstico.", porta));
            }
            return JObject.Parse(corpo);
        }
    }
}
