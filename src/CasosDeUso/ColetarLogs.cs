/*
 * Builds a support ZIP of recent logs without altering the machines it reads. GerarAsync writes
 * into a temporary file beside the destination and passes every entry through the nested Pacote;
 * only after the archive is closed does it replace the destination. Windows folders are walked on
 * disk by coletarWindows. The Linux side uses one SSH session: container output first, then
 * mounted log folders, then the conventional folders under the connection account, with the set
 * coletados keeping one host folder from being packed twice. Pacote masks logs, names, sources and
 * warnings, enforces the per-file and total budgets and writes LEIAME.md last. Source failures
 * become warnings; only cancellation, a ZIP write failure or OutOfMemoryException stop the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security;
using System.Management.Automation;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using SelsaTro.CasosDeUso.ServidorLinux;
using Renci.SshNet.Common;

namespace SelsaTro.CasosDeUso
{
    /// <summary>
    /// Reúne em um ZIP os logs mais recentes do ambiente para envio ao suporte. A coleta é
    /// somente de leitura e falhas de uma origem viram avisos em LEIAME.md, sem abortar o
    /// pacote. Os logs locais (Windows) são lidos em fluxo e arquivos grandes entram só com a
    /// cauda mais recente; os do servidor Linux são coletados por SSH, incluindo os containers Docker.
    /// </summary>
    internal sealed class ColetarLogs
    {
        /// <summary>Teto da cauda gravada por arquivo de texto.</summary>
        private const int LimitePorArquivo = 8 * 1024 * 1024;
        /// <summary>Teto do texto total gravado no pacote.</summary>
        private const int LimiteDoPacote = 256 * 1024 * 1024;
        /// <summary>
        /// At most this many files are read from one Linux folder. The listing is sorted by
        /// descending name before the cut; a larger count only adds a warning, and the source line
        /// still reports the full count.
        /// </summary>
        private const int LimiteArquivosLinuxPorPasta = 200;

        /// <summary>
        /// Root for every fixed Windows path (temp, inetpub, System32), defaulting to the system
        /// drive.
        /// </summary>
        private readonly string unidadeWindows;
        /// <summary>
        /// A blank value here makes GerarAsync skip every folder built from it, coletarMonitorWms
        /// included.
        /// </summary>
        private readonly string baseInstalacao;
        private readonly string logsWhatsappBot;
        /// <summary>
        /// Combined with baseInstalacao through Path.Combine, so an absolute value replaces the
        /// base entirely.
        /// </summary>
        private readonly string instalacaoMonitorWms;
        /// <summary>
        /// Newline-separated key = value lines, or an empty string when no field passes the
        /// constructor's filter, in which case AdicionarLog writes nothing.
        /// </summary>
        private readonly string resumoConfiguracao;
        /// <summary>
        /// Indented JSON of the deployment history; it stays null without a configuration or
        /// without entries, and then no entry is written.
        /// </summary>
        private readonly string historicoImplantacoes;
        /// <summary>
        /// Count of malformed history entries reported by HistoricoInstalacoes.Ler; a positive
        /// count becomes one warning in the package.
        /// </summary>
        private readonly int entradasHistoricoIgnoradas;
        /// <summary>
        /// Null disables the whole Linux collection; GerarAsync then records a warning instead.
        /// </summary>
        private readonly DadosConexaoServidorLinux conexao;
        private readonly MascararSegredosDosLogs mascarar;

        /// <summary>
        /// Indica se a coleta de logs do Linux estará disponível. Se não houver conexão SSH,
        /// o processo de coleta não vai tentar contactar o servidor remoto.
        /// </summary>
        internal bool TemConexaoLinux => conexao != null;

        /// <param name="unidadeWindows">A unidade a partir de onde os diretórios fixos são lidos.
        /// Se omitida, é usada a unidade do sistema.</param>
        internal ColetarLogs(PSObject configuracoes, DadosConexaoServidorLinux conexao,
            string senhaCriptografia, string unidadeWindows = null)
        {
            // Path.GetPathRoot of the system directory gives the drive root, such as C:\ when
            // System32 sits on C:, so the fixed relative paths below become absolute.
            this.unidadeWindows = unidadeWindows ?? Path.GetPathRoot(Environment.SystemDirectory);
            this.conexao = conexao;
            baseInstalacao = ArquivoDeConfiguracao.HistoricoInstalacoes.ObterValor(configuracoes, "enderecos.diretorioBaseInstalacao");
            logsWhatsappBot = ArquivoDeConfiguracao.HistoricoInstalacoes.ObterValor(configuracoes, "whatsappBot.diretorioLogs");
            instalacaoMonitorWms = ArquivoDeConfiguracao.HistoricoInstalacoes.ObterValor(configuracoes, "monitorWMS.diretorioInstalacao");
            // The encryption password and the SSH password go to the masker alongside the
            // configuration; the SSH password is null when there is no connection.
            mascarar = new MascararSegredosDosLogs(configuracoes, new[] { senhaCriptografia, conexao?.Senha });
            // Only values of 1 to 80 letters, digits, dots, underscores, slashes or hyphens reach
            // the summary. A value such as true is kept, while anything containing a space, colon
            // or at sign is left out. Fields absent from the configuration come back null and are
            // dropped too.
            resumoConfiguracao = string.Join(Environment.NewLine,
                CamposConfiguracao.Select(campo => new
                {
                    campo,
                    valor = ArquivoDeConfiguracao.HistoricoInstalacoes.ObterValor(configuracoes, campo)
                })
                .Where(item => item.valor != null && Regex.IsMatch(item.valor, "\\A[a-zA-Z0-9._/-]{1,80}\\z"))
                .Select(item => item.campo + " = " + item.valor));
            // Without a configuration object the history fields keep their defaults: no JSON and
            // zero ignored entries.
            if (configuracoes != null)
            {
                List<string> ignoradas = new List<string>();
                // The list collects the entries Ler could not use; only its count is kept.
                var historicos = HistoricoInstalacoes.Ler(configuracoes, ignoradas, false);
                entradasHistoricoIgnoradas = ignoradas.Count;
                // JSON is produced only when at least one side has entries. Both histories are
                // projected into anonymous objects, so the output uses these property names rather
                // than those of the history types.
                if (historicos.Windows.Count > 0 || historicos.Linux.Count > 0)
                    historicoImplantacoes = JsonConvert.SerializeObject(new
                    {
                        iis = historicos.Windows.Select(h => new { data = h.Data, tipo = h.Tipo, releaseWeb = h.Referencia, legado = h.Anterior }),
                        linux = historicos.Linux.Select(h => new
                        {
                            data = h.Data,
                            tipo = h.Tipo,
                            sistemas = h.Sistemas.Select(s => new { chave = s.Chave, nome = s.Nome, versaoInstalada = s.Versao, versaoConfigurada = s.VersaoAtual })
                        })
                    }, Newtonsoft.Json.Formatting.Indented);
            }
        }

        /// <summary>Grava o pacote com logs desde a data informada. Ao terminar, devolve o número
        /// de arquivos incluídos e a quantidade de avisos registrados.</summary>
        internal async Task<(int arquivos, int avisos)> GerarAsync(string destino, DateTimeOffset desde, string logImplantacao,
            IProgress<string> progresso, CancellationToken cancelamento)
        {
            // Checking first means a request that is already cancelled never creates the temporary
            // file.
            cancelamento.ThrowIfCancellationRequested();
            // Resolving the full path places the temporary file in the same folder, which keeps
            // the final File.Replace or File.Move on one volume.
            destino = Path.GetFullPath(destino);
            // gravar em temporário e substituir no fim: o ZIP só é gravado com tudo dentro,
            // e nunca substitui um pacote pronto em caso de erro ou cancelamento no meio
            string temporario = Path.Combine(Path.GetDirectoryName(destino),
                $".logs-{Guid.NewGuid():N}.tmp");
            // The finally block runs on success, failure and cancellation alike, so every path
            // ends with the temporary file gone.
            try
            {
                (int, int) resultado;
                // CreateNew fails rather than overwrite if the random name already exists. The ZIP
                // central directory is written when this using block disposes the archive, which
                // is why the replacement comes only after the block.
                using (FileStream arquivo = new FileStream(temporario, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                using (ZipArchive zip = new ZipArchive(arquivo, ZipArchiveMode.Create))
                {
                    // One Pacote per archive holds the byte total, the used names, the sources and
                    // the warnings; every collector below shares it.
                    Pacote pacote = new Pacote(zip, mascarar);
                    // These fixed-name entries go first, so later logs that map to the same name
                    // receive a numeric suffix instead. Null or blank text, such as an absent
                    // history or deployment log, yields no entry.
                    pacote.AdicionarLog("atualizador/resumo-da-configuracao.txt", resumoConfiguracao, false);
                    pacote.AdicionarLog("atualizador/historico-de-implantacoes.json", historicoImplantacoes, false);
                    pacote.AdicionarLog("atualizador/ultima-implantacao.txt", logImplantacao, false);
                    if (entradasHistoricoIgnoradas > 0)
                        pacote.Avisar($"{entradasHistoricoIgnoradas} entrada(s) do histórico têm formato inválido.");
                    progresso?.Report("Coletando logs do Atualizador e do instalador…");
                    // logs temporários do Atualizador e dos instaladores
                    coletarWindows(pacote, Path.Combine(unidadeWindows, "temp"), "windows/temp", desde, cancelamento, apenasLogsTemporarios: true);
                    // Linux runs before the Windows folders. Its own errors collapse into one
                    // partial-collection warning, while cancellation, a ZIP write failure or
                    // OutOfMemoryException pass through falhaDeFonte and abort the run.
                    if (conexao != null)
                    {
                        try { await coletarLinuxAsync(pacote, conexao, desde, progresso, cancelamento).ConfigureAwait(false); }
                        catch (Exception ex) when (falhaDeFonte(ex)) { pacote.Avisar("A coleta Linux ficou parcial (" + ex.GetType().Name + ")."); }
                    }
                    else pacote.Avisar("Coleta Linux indisponível. Nenhuma conexão com o servidor Linux foi informada.");
                    progresso?.Report("Coletando logs do Windows…");
                    // IIS folders come from fixed inetpub paths plus the directories configured in
                    // applicationHost.config.
                    coletarIis(pacote, desde, cancelamento);
                    // HTTP.sys, anterior ao IIS
                    coletarWindows(pacote, Path.Combine(unidadeWindows, "Windows", "System32", "LogFiles", "HTTPERR"),
                        "windows/httperr", desde, cancelamento);
                    if (!string.IsNullOrWhiteSpace(baseInstalacao))
                    {
                        // Enterprise log folders also hold extension-less and .json files, hence
                        // incluirSemExtensao.
                        coletarWindows(pacote, Path.Combine(baseInstalacao, "enterprise", "logs"), "windows/enterprise", desde, cancelamento, incluirSemExtensao: true);
                        coletarWindows(pacote, Path.Combine(baseInstalacao, "enterprise", "logs-event-handler"), "windows/enterprise-event-handler",
                            desde, cancelamento, incluirSemExtensao: true);
                        coletarWindows(pacote, Path.Combine(baseInstalacao, "monitorFreteRapido", "logs"), "windows/monitor-frete-rapido", desde, cancelamento);
                        coletarMonitorWms(pacote, desde, cancelamento);
                    }
                    // A relative path would resolve against the working directory, so
                    // exigirCaminhoAbsoluto makes coletarWindows reject it with a warning.
                    if (!string.IsNullOrWhiteSpace(logsWhatsappBot))
                        coletarWindows(pacote, logsWhatsappBot, "windows/whatsappbot", desde, cancelamento,
                            exigirCaminhoAbsoluto: true);
                    cancelamento.ThrowIfCancellationRequested();   // cancelado durante a coleta: não grava o manifesto
                    // The manifest comes last so it can list every entry, source and warning
                    // gathered so far; it is written directly and never counts toward the size
                    // budget.
                    pacote.EscreverManifesto(desde, obterVersaoScripts(), conexao?.TipoConexao);
                    resultado = (pacote.Arquivos, pacote.Avisos.Count);
                }
                cancelamento.ThrowIfCancellationRequested();   // último ponto antes de substituir o pacote pronto
                // Replace is called without a backup file, and Move covers the case where no
                // package exists yet. After either call the temporary path no longer exists, so
                // the finally block finds nothing to delete.
                if (File.Exists(destino)) File.Replace(temporario, destino, null);
                else File.Move(temporario, destino);
                return resultado;
            }
            finally
            {
                if (File.Exists(temporario)) File.Delete(temporario);
                // sem .tmp órfão junto do pacote definitivo; em caso de sucesso já foi substituído
            }
        }

        /// <summary>
        /// Locates the log folder through the logsFolderPath appSettings key of the .exe.config in
        /// the installation folder, with the key matched case-insensitively. A missing file, a
        /// missing key or a blank value falls back to a folder named logs.
        /// </summary>
        private void coletarMonitorWms(Pacote pacote, DateTimeOffset desde, CancellationToken cancelamento)
        {
            if (string.IsNullOrWhiteSpace(instalacaoMonitorWms)) return;
            try
            {
                string instalacao = Path.Combine(baseInstalacao, instalacaoMonitorWms);
                string configuracao = Path.Combine(instalacao, "GalraRo.MonitorIntegracaoWMS.exe.config");
                string valor = !File.Exists(configuracao)
                    ? null
                    : (string)XDocument.Load(configuracao).Root
                        ?.Element("appSettings")?.Elements("add")
                        .FirstOrDefault(e => string.Equals((string)e.Attribute("key"), "logsFolderPath", StringComparison.OrdinalIgnoreCase))
                        ?.Attribute("value");
                // Environment variables in the setting are expanded, and Path.Combine returns an
                // absolute value unchanged, so both relative and absolute settings work.
                string pasta = Environment.ExpandEnvironmentVariables(string.IsNullOrWhiteSpace(valor) ? "logs" : valor);
                coletarWindows(pacote, Path.Combine(instalacao, pasta), "windows/monitor-wms", desde, cancelamento);
            }
            catch (Exception ex) when (erroDeArquivo(ex) || ex is XmlException || ex is ArgumentException)
            {
                // Malformed XML and invalid path characters (ArgumentException) end only this
                // source, with a warning.
                pacote.Avisar("Os logs do Monitor WMS ficaram indisponíveis (" + ex.GetType().Name + ").");
            }
        }

        // Parte de logs do Windows com caminho fixo mais pastas informadas nos arquivos do IIS
        private void coletarIis(Pacote pacote, DateTimeOffset desde, CancellationToken cancelamento)
        {
            // On the system drive the real System32 path is used; on any other drive the standard
            // Windows\System32 layout of that drive is assumed.
            string systemRoot = unidadeWindows == Path.GetPathRoot(Environment.SystemDirectory)
                ? Environment.SystemDirectory
                : Path.Combine(unidadeWindows, "Windows", "System32");
            // Keys are folder paths compared case-insensitively and values are ZIP prefixes. The
            // two default inetpub folders are always present and are walked recursively like every
            // other key.
            Dictionary<string, string> pastas = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                [Path.Combine(unidadeWindows, "inetpub", "logs", "LogFiles")] = "windows/iis",
                [Path.Combine(unidadeWindows, "inetpub", "logs", "FailedReqLogFiles")] = "windows/iis-falhas"
            };
            string applicationHost = Path.Combine(systemRoot, "inetsrv", "config", "applicationHost.config");
            try
            {
                if (File.Exists(applicationHost))
                {
                    // Every lookup is null-conditional, so a configuration missing any element
                    // simply adds nothing.
                    XElement config = XDocument.Load(applicationHost).Root?.Element("system.applicationHost");
                    adicionarPastaIis(pastas, config?.Element("log")?.Element("centralW3CLogFile"), "windows/iis-central", null);
                    adicionarPastaIis(pastas, config?.Element("log")?.Element("centralBinaryLogFile"), "windows/iis-central-binario", null);
                    XElement sites = config?.Element("sites");
                    if (sites != null)
                    {
                        XElement defaults = sites.Element("siteDefaults");
                        adicionarPastaIis(pastas, defaults?.Element("logFile"), "windows/iis-configurado", null);
                        adicionarPastaIis(pastas, defaults?.Element("traceFailedRequestsLogging"), "windows/iis-falhas-configurado", null);
                        foreach (XElement site in sites.Elements("site"))
                        {
                            // A site without a numeric id is skipped because its subfolder name
                            // cannot be formed; id 3 gives W3SVC3.
                            if (!int.TryParse((string)site.Attribute("id"), out int id)) continue;
                            string identificador = "W3SVC" + id;
                            adicionarPastaIis(pastas, site.Element("logFile"), "windows/iis/" + identificador, identificador);
                            adicionarPastaIis(pastas, site.Element("traceFailedRequestsLogging"), "windows/iis-falhas/" + identificador, identificador);
                        }
                    }
                }
            }
            catch (Exception ex) when (erroDeArquivo(ex) || ex is XmlException || ex is ArgumentException)
            {
                // Even when the configuration cannot be read, the default folders already in
                // pastas are still collected below.
                pacote.Avisar("Os caminhos adicionais do IIS ficaram indisponíveis (" + ex.GetType().Name + ").");
            }
            // Only folders whose prefix starts with windows/iis-falhas also accept .xml files; the
            // others keep the normal log-name filter.
            foreach (KeyValuePair<string, string> pasta in pastas)
                coletarWindows(pacote, pasta.Key, pasta.Value, desde, cancelamento,
                    incluirXml: pasta.Value.StartsWith("windows/iis-falhas", StringComparison.Ordinal));
        }

        private static void adicionarPastaIis(IDictionary<string, string> pastas, XElement no, string origem, string subpasta)
        {
            // An absent attribute becomes an empty string and fails the rooted test; variables
            // such as %SystemDrive% are expanded first.
            string pasta = Environment.ExpandEnvironmentVariables((string)no?.Attribute("directory") ?? "");
            if (!Path.IsPathRooted(pasta)) return;
            pasta = Path.GetFullPath(pasta).TrimEnd(Path.DirectorySeparatorChar);
            // When the configured directory is itself already a key, nothing is added: that folder
            // is walked recursively, so adding its site subfolder would collect the same files
            // twice.
            if (pastas.ContainsKey(pasta)) return;
            // Otherwise the site subfolder is appended, for example ...\LogFiles plus W3SVC2, and
            // stored only if that exact path is new.
            if (subpasta != null) pasta = Path.Combine(pasta, subpasta);
            if (!pastas.ContainsKey(pasta)) pastas[pasta] = origem;
        }

        /// <summary>Inclui os arquivos da pasta e de até seis níveis de subpastas cuja data de
        /// modificação cai dentro do período. Arquivo grande entra só com a cauda mais recente.
        /// Falhas de leitura viram avisos.</summary>
        private static void coletarWindows(Pacote pacote, string pasta, string origem, DateTimeOffset desde,
            CancellationToken cancelamento, bool apenasLogsTemporarios = false, bool incluirSemExtensao = false,
            bool incluirXml = false, bool exigirCaminhoAbsoluto = false)
        {
            // The outer try turns listing errors, invalid paths (ArgumentException) and
            // unsupported path formats into one warning for the folder, while the inner try
            // handles one file at a time.
            try
            {
                if (exigirCaminhoAbsoluto && !Path.IsPathRooted(pasta))
                    { pacote.Avisar("O caminho de " + origem + " precisa ser absoluto."); return; }
                DirectoryInfo diretorio = new DirectoryInfo(pasta);
                // A missing folder is a normal outcome, recorded as a checked source rather than a
                // warning.
                if (!diretorio.Exists)
                    { pacote.RegistrarFonte(origem + " · diretório indisponível"); return; }
                // A folder that is itself a reparse point (link or junction) is not entered.
                // listarArquivos and the per-file test apply the same rule further down, so links
                // never redirect the walk.
                if ((diretorio.Attributes & FileAttributes.ReparsePoint) != 0)
                    { pacote.RegistrarFonte(origem + " · diretório indisponível"); return; }
                int encontrados = 0;
                // Depth 0 reads only the top level of temp, while other folders go six levels
                // deep. The enumeration is lazy, so listing warnings interleave with file reads.
                foreach (FileInfo arquivo in listarArquivos(diretorio, apenasLogsTemporarios ? 0 : 6, pacote, origem, cancelamento))
                {
                    cancelamento.ThrowIfCancellationRequested();
                    // Strips the folder plus one separator: for folder C:\logs\ and file
                    // C:\logs\a\b.log the trimmed base is C:\logs and relativo is a\b.log.
                    string relativo = arquivo.FullName.Substring(diretorio.FullName.TrimEnd(Path.DirectorySeparatorChar).Length + 1);
                    try
                    {
                        // A file is skipped if its name fails the log pattern (or .xml where
                        // allowed), if it was last written before desde, if it is a reparse point,
                        // or if the temp prefix filter rejects it; only files passing every test
                        // count in encontrados.
                        if ((!ehArquivoDeLog(arquivo.Name, incluirSemExtensao) &&
                                !(incluirXml && arquivo.Extension.Equals(".xml", StringComparison.OrdinalIgnoreCase))) ||
                            arquivo.LastWriteTimeUtc < desde.UtcDateTime ||
                            (arquivo.Attributes & FileAttributes.ReparsePoint) != 0 ||
                            (apenasLogsTemporarios && !LogsTemporarios.IsMatch(arquivo.Name))) continue;
                        encontrados++;
                        // Sharing Read, Write and Delete lets a file be opened while a running
                        // process still writes to, rotates or deletes it.
                        using (FileStream stream = new FileStream(arquivo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                        using (GZipStream descompactador = arquivo.Extension.Equals(".gz", StringComparison.OrdinalIgnoreCase)
                            ? new GZipStream(stream, CompressionMode.Decompress) : null)
                        using (StreamReader leitor = new StreamReader(descompactador ?? (Stream)stream, Encoding.UTF8))
                        {
                            // A compressed stream has no usable length, so the whole content goes
                            // through lerCauda, which keeps the latest part; the entry name drops
                            // .gz, turning app.log.gz into app.log.
                            if (descompactador != null)
                            {
                                string texto = lerCauda(leitor, cancelamento, out bool limitado);
                                pacote.AdicionarLog(origem + "/" + relativo.Substring(0, relativo.Length - 3), texto, limitado);
                                continue;
                            }
                            // Plain files are cut by byte length: a 20 MiB file seeks to 8 MiB
                            // before its end. The StreamReader has read nothing yet, so its first
                            // read starts at the new position; the partial first line is then
                            // dropped by aposPrimeiraLinha.
                            bool recortado = stream.Length > LimitePorArquivo;
                            if (recortado) stream.Seek(-LimitePorArquivo, SeekOrigin.End);
                            // A char buffer as long as the byte limit suffices, since UTF-8 never
                            // decodes to more chars than bytes; ReadBlock may return fewer, and
                            // only lido chars are used.
                            char[] buffer = new char[(int)Math.Min(stream.Length, LimitePorArquivo)];
                            int lido = leitor.ReadBlock(buffer, 0, buffer.Length);
                            string conteudo = new string(buffer, 0, lido);
                            pacote.AdicionarLog(origem + "/" + relativo, recortado ? aposPrimeiraLinha(conteudo) : conteudo, recortado);
                        }
                    }
                    catch (Exception ex) when (erroDeArquivo(ex))
                    {
                        // One unreadable or corrupt file, including InvalidDataException from a
                        // bad gzip stream, becomes a warning and the loop continues.
                        pacote.Avisar("Falha ao ler " + origem + "/" + relativo + " (" + ex.GetType().Name + ").");
                    }
                }
                // The count includes files that matched the filters but then failed to read.
                pacote.RegistrarFonte(string.Format("{0} · {1} arquivo(s) de log no período", origem, encontrados));
            }
            catch (Exception ex) when (erroDeArquivo(ex) || ex is ArgumentException || ex is System.NotSupportedException)
            {
                pacote.Avisar("Falha ao listar " + origem + " (" + ex.GetType().Name + ").");
            }
        }

        /// <summary>
        /// Walks the tree depth-first with an explicit stack, yielding each folder's files before
        /// its subfolders. The second tuple item counts the levels still allowed below that folder,
        /// so a start of 6 reaches six levels of subfolders.
        /// </summary>
        private static IEnumerable<FileInfo> listarArquivos(DirectoryInfo pasta, int profundidade, Pacote pacote,
            string origem, CancellationToken cancelamento)
        {
            Stack<(DirectoryInfo Pasta, int Profundidade)> pendentes = new Stack<(DirectoryInfo, int)>();
            pendentes.Push((pasta, profundidade));
            while (pendentes.Count > 0)
            {
                cancelamento.ThrowIfCancellationRequested();
                var (diretorio, restante) = pendentes.Pop();
                FileInfo[] encontrados;
                // A folder that cannot be listed contributes no files, but its subfolders are
                // still tried below.
                try { encontrados = diretorio.GetFiles(); }
                catch (Exception ex) when (erroDeArquivo(ex))
                {
                    pacote.Avisar("Parte de " + origem + " não pôde ser listada (" + ex.GetType().Name + ").");
                    encontrados = Array.Empty<FileInfo>();
                }
                foreach (FileInfo arquivo in encontrados) yield return arquivo;
                if (restante == 0) continue;
                try
                {
                    // Reparse-point subfolders are never pushed, and a failure midway keeps those
                    // already pushed.
                    foreach (DirectoryInfo subpasta in diretorio.EnumerateDirectories())
                        if ((subpasta.Attributes & FileAttributes.ReparsePoint) == 0) pendentes.Push((subpasta, restante - 1));
                }
                catch (Exception ex) when (erroDeArquivo(ex))
                {
                    pacote.Avisar("As subpastas de " + origem + " foram listadas parcialmente (" + ex.GetType().Name + ").");
                }
            }
        }

        /// <summary>Lê todo o fluxo mantendo no máximo os últimos LimitePorArquivo caracteres, em
        /// blocos. Usado para fluxos sem tamanho confiável, como arquivos compactados.</summary>
        private static string lerCauda(StreamReader leitor, CancellationToken cancelamento, out bool limitado)
        {
            // The builder holds between the limit and the limit plus one buffer of chars: it is
            // trimmed back to the limit only once it grows past limit plus 8192, so after the
            // first 8 MiB the Remove runs on every second block rather than on every block.
            char[] buffer = new char[8192];
            StringBuilder cauda = new StringBuilder();
            limitado = false;
            int lido;
            while ((lido = leitor.ReadBlock(buffer, 0, buffer.Length)) > 0)
            {
                cancelamento.ThrowIfCancellationRequested();
                cauda.Append(buffer, 0, lido);
                if (cauda.Length > LimitePorArquivo + buffer.Length)
                {
                    cauda.Remove(0, cauda.Length - LimitePorArquivo);
                    limitado = true;
                }
            }
            string texto = cauda.ToString();
            // The result can still exceed the limit by up to one buffer; AdicionarLog makes the
            // final byte-based cut. The leading partial line is dropped only if something was
            // actually removed.
            return limitado ? aposPrimeiraLinha(texto) : texto;
        }

        /// <summary>A cauda de um recorte costuma começar no meio de uma linha; o trecho
        /// incompleto inicial é descartado.</summary>
        private static string aposPrimeiraLinha(string texto)
        {
            // Returns what follows the first line feed, so abc\ndef gives def. With no line feed,
            // or when the first one is the last character, the text is kept whole so a single long
            // line is not erased.
            int quebra = texto.IndexOf('\n');
            return quebra >= 0 && quebra != texto.Length - 1 ? texto.Substring(quebra + 1) : texto;
        }

        private static bool ehArquivoDeLog(string nome, bool incluirSemExtensao = false)
        {
            // Both separators are handled because Windows names use backslashes while Linux
            // listings arrive as ./dir/file; only the last segment is tested.
            string arquivo = nome.Substring(Math.Max(nome.LastIndexOf('/'), nome.LastIndexOf('\\')) + 1);
            // Accepts app.log, app.logg, trace.txt, access_log, app.log.1, app.log-3 and
            // app.log.2.gz, but not app.log.bak or data.csv. With incluirSemExtensao it also
            // accepts names made only of letters, digits, underscores and hyphens, such as stdout,
            // and names ending in .json or .json.gz.
            return Regex.IsMatch(arquivo, @"(?:\.(?:logg?|txt|jsonl|ndjson|out|err)|_log)(?:[.-][0-9]+)?(?:\.gz)?\z", RegexOptions.IgnoreCase)
                || (incluirSemExtensao && Regex.IsMatch(arquivo, @"\A(?:[\p{L}\p{N}_-]+|.+\.json(?:\.gz)?)\z", RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// Errors meaning a file or folder could not be read: I/O, corrupt compressed data, denied
        /// access or a security exception.
        /// </summary>
        private static bool erroDeArquivo(Exception ex) => ex is IOException || ex is InvalidDataException
            || ex is UnauthorizedAccessException || ex is SecurityException;

        /// <summary>
        /// Treats every exception as a source failure except cancellation, a ZIP write failure and
        /// OutOfMemoryException, so catch filters using it let those three reach GerarAsync and end
        /// the run.
        /// </summary>
        private static bool falhaDeFonte(Exception ex) => !(ex is OperationCanceledException)
            && !(ex is FalhaAoGravarPacoteException) && !(ex is OutOfMemoryException);

        /// <summary>Tempo limite de cada comando executado no servidor Linux.</summary>
        private static readonly TimeSpan TempoComando = TimeSpan.FromSeconds(15);

        /// <summary>Prefixos dos logs temporários de instalação e atualização e do log do próprio programa aceitos na pasta temp.</summary>
        private static readonly Regex LogsTemporarios = new Regex(
            @"^(?:selsatro|mu(?:atualizador|instalador|dbtools|projetoweb|web|[-_.])|instalador|python-instalacao|(?:saida|erro)-comando-python|micro(?:universo|[-_.])|enterprise|api[-_]?gateway|nginx|cassini|f[eê]nix|iis|u_ex|rest|vendas|ecommerce|orcweb|authserver|seguranca|configuracoesweb|checkout)",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Coleta, por SSH, os logs do servidor Linux: resumo do servidor, logs dos containers
        /// Docker e os logs em arquivo das pastas padrão no diretório inicial do usuário de conexão.
        /// Toda falha vira aviso e o pacote segue para as demais fontes.</summary>
        private static async Task coletarLinuxAsync(Pacote pacote, DadosConexaoServidorLinux conexao,
            DateTimeOffset desde, IProgress<string> progresso, CancellationToken cancelamento)
        {
            progresso?.Report("Consultando o servidor Linux…");
            // One SSH session serves every Linux command and is disposed when collection ends,
            // early returns included.
            using (SessaoServidorLinux sessao = new SessaoServidorLinux(conexao))
            {
                SaidaComandoLinux resumo;
                try
                {
                    // The summary command doubles as the connection test. An unconfirmed host key
                    // or failed authentication ends all Linux collection here, since later
                    // commands use the same session; any other failure only loses the summary.
                    resumo = await sessao.ExecutarAsync("uname -sr; uptime; free -m; df -h /", TempoComando).ConfigureAwait(false);
                    if (resumo.Sucesso) pacote.AdicionarLog("linux/estado-do-servidor.txt", resumo.Saida, false);
                    else pacote.Avisar("O servidor Linux respondeu, mas o resumo do servidor ficou indisponível.");
                }
                catch (ChaveSshNaoConfirmadaException)
                {
                    pacote.Avisar("Confirme a chave SSH no Gerenciador Linux para incluir os logs desse servidor.");
                    return;
                }
                catch (SshAuthenticationException)
                {
                    pacote.Avisar("A autenticação no servidor Linux falhou.");
                    return;
                }
                catch (Exception ex) when (falhaDeFonte(ex))
                {
                    pacote.Avisar("O resumo do servidor Linux ficou indisponível (" + ex.GetType().Name + ").");
                }
                progresso?.Report("Consultando containers Docker…");
                // Containers go before the conventional folders so that coletados already holds
                // the host folders their mounts exposed.
                HashSet<string> coletados = await coletarContainersAsync(pacote, sessao, desde, progresso, cancelamento).ConfigureAwait(false);
                string home = null;
                try
                {
                    // printf prints $HOME without a trailing newline, and trailing slashes are
                    // trimmed so home plus /pasta matches the mount sources in coletados; on
                    // failure home stays null.
                    SaidaComandoLinux resposta = await sessao.ExecutarAsync("printf '%s' \"$HOME\"", TempoComando).ConfigureAwait(false);
                    home = resposta.Saida.TrimEnd('/');
                }
                catch (Exception ex) when (falhaDeFonte(ex))
                {
                    pacote.Avisar("Não foi possível confirmar o caminho inicial do Linux (" + ex.GetType().Name + ").");
                }
                // The /home/<user> fallback exists only for a user name of letters, digits,
                // underscores, dots and hyphens that does not begin with a dot or hyphen;
                // otherwise only $HOME is tried.
                string homeImplantacao = Regex.IsMatch(conexao.Usuario ?? "", @"\A[a-zA-Z0-9_][a-zA-Z0-9_.-]*\z") ? "/home/" + conexao.Usuario : null;
                Func<string, Task<SaidaComandoLinux>> executar = cmd => sessao.ExecutarAsync(cmd, TempoComando);
                foreach (string pasta in PastasLinux)
                {
                    cancelamento.ThrowIfCancellationRequested();
                    if (coletados.Contains(home + "/" + pasta)) continue; // já incluído por um container
                    progresso?.Report("Coletando arquivos de " + pasta + "…");
                    string origem = "linux/aplicacoes/" + pasta;
                    bool incluirSemExtensao = pasta.StartsWith("enterprise/", StringComparison.Ordinal) || pasta == "cassini/logs";
                    // Double quotes let the remote shell expand $HOME while keeping the path one
                    // word; pasta comes only from the fixed PastasLinux list.
                    bool encontrado = await coletarPastaLinuxAsync(pacote, executar, "\"$HOME/" + pasta + "\"", origem, desde, incluirSemExtensao, cancelamento).ConfigureAwait(false);
                    // coletarPastaLinuxAsync returns false both for a missing folder and for an
                    // incomplete one, so the /home/<user> path is tried in either case when it
                    // differs from $HOME, unless a container already collected it.
                    if (!encontrado && homeImplantacao != null && homeImplantacao != home)
                    {
                        string caminho = homeImplantacao + "/" + pasta;
                        encontrado = coletados.Contains(caminho) || await coletarPastaLinuxAsync(pacote, executar,
                            SessaoServidorLinux.CitarArgumento(caminho), origem, desde, incluirSemExtensao, cancelamento).ConfigureAwait(false);
                    }
                    // A folder found in neither place is recorded as unavailable, not as a
                    // warning.
                    if (!encontrado) pacote.RegistrarFonte("Pasta convencional " + pasta + " · indisponível");
                }
            }
        }

        private static async Task<bool> coletarPastaLinuxAsync(
            Pacote pacote, Func<string, Task<SaidaComandoLinux>> executar, string diretorio, string origem, DateTimeOffset desde,
            bool incluirSemExtensao, CancellationToken cancelamento)
        {
            // find -mmin takes whole minutes, so the period is rounded up: desde 90.5 minutes ago
            // gives -mmin -91, and a desde in the future still gives -mmin -1.
            double minutos = (DateTimeOffset.UtcNow - desde).TotalMinutes;
            int idade = Math.Max(1, (int)Math.Ceiling(minutos));
            try
            {
                // Exit code 44 marks a missing folder and 45 one that cannot be entered. find runs
                // inside the folder, so every name starts with ./, and -print0 separates names
                // with NUL, keeping spaces and newlines in names intact.
                SaidaComandoLinux listagem = await executar("[ -d " + diretorio + " ] || exit 44; cd " + diretorio + " || exit 45; " +
                    $"find . -type f -mmin -{idade} -print0").ConfigureAwait(false);
                // Only a missing folder returns false without a warning; the caller decides how to
                // record it.
                if (listagem.Codigo == 44) return false;
                // A failed listing that still printed names is processed anyway, and completa
                // keeps the failure so the method ends with false.
                if (!listagem.Sucesso)
                {
                    pacote.Avisar("A listagem de " + origem + " ficou indisponível ou parcial.");
                    if (string.IsNullOrEmpty(listagem.Saida)) return false;
                }
                string[] encontrados = listagem.Saida.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                // Names not starting with ./ are discarded; descending ordinal order decides which
                // files survive the cap.
                List<string> arquivos = encontrados.Where(nome => nome.StartsWith("./", StringComparison.Ordinal)
                    && ehArquivoDeLog(nome, incluirSemExtensao))
                    .OrderByDescending(nome => nome, StringComparer.Ordinal).ToList();
                if (arquivos.Count > LimiteArquivosLinuxPorPasta)
                    pacote.Avisar($"{origem} excedeu o limite de {LimiteArquivosLinuxPorPasta} arquivos no período.");
                // Starts from the listing status and becomes false as soon as any file read fails,
                // so the caller sees true only when everything was read.
                bool completa = listagem.Sucesso;
                foreach (string nome in arquivos.Take(LimiteArquivosLinuxPorPasta))
                {
                    cancelamento.ThrowIfCancellationRequested();
                    // Each read is prefixed with cd into the folder because names are relative;
                    // the ZIP name drops the leading ./.
                    if (!await coletarArquivoLinuxAsync(pacote, executar, "cd " + diretorio + " && ", nome, origem + "/" + nome.Substring(2)).ConfigureAwait(false)) completa = false;
                }
                // Records the full matching count even when only the first
                // LimiteArquivosLinuxPorPasta files were read.
                pacote.RegistrarFonte($"{origem} · {arquivos.Count} arquivo(s) de log no período");
                return completa;
            }
            catch (Exception ex) when (falhaDeFonte(ex))
            {
                pacote.Avisar("Falha ao listar " + origem + " (" + ex.GetType().Name + ").");
                return false;
            }
        }

        private static async Task<bool> coletarArquivoLinuxAsync(Pacote pacote, Func<string, Task<SaidaComandoLinux>> executar,
            string prefixo, string arquivo, string nome)
        {
            // Reading one byte past the limit lets AdicionarLog tell a file of exactly 8 MiB from
            // a larger one: only the longer tail exceeds LimitePorArquivo and triggers the cut and
            // its warning.
            const int limiteBytes = LimitePorArquivo + 1;
            try
            {
                string citado = SessaoServidorLinux.CitarArgumento(arquivo);
                bool compactado = nome.EndsWith(".gz", StringComparison.OrdinalIgnoreCase);
                // Compressed files are decompressed entirely on the server and only their last
                // bytes cross the connection; the name reaches the shell only after
                // CitarArgumento.
                string leitura = compactado ? $"gzip -dc -- {citado} | tail -c {limiteBytes}" : $"tail -c {limiteBytes} -- {citado}";
                // test ! -L makes the read run only when the path is not a symbolic link; for a
                // link nothing is printed and the method warns about a failed read.
                SaidaComandoLinux cauda = await executar(prefixo + "test ! -L " + citado + " && { " + leitura + "; }").ConfigureAwait(false);
                // Output is kept even when the command failed, so a partial tail still reaches the
                // package; the entry name loses its .gz suffix.
                if (!string.IsNullOrEmpty(cauda.Saida))
                    pacote.AdicionarLog(compactado ? nome.Substring(0, nome.Length - 3) : nome, cauda.Saida);
                // Success needs a zero status and an empty error stream; anything else gives a
                // warning and false, which marks the folder incomplete.
                if (cauda.Sucesso && string.IsNullOrWhiteSpace(cauda.Erro)) return true;
                pacote.Avisar(string.IsNullOrEmpty(cauda.Saida) ? "Falha ao ler " + nome + "." : "A leitura de " + nome + " foi parcial.");
            }
            catch (Exception ex) when (falhaDeFonte(ex))
            {
                pacote.Avisar("Falha ao ler " + nome + " (" + ex.GetType().Name + ").");
            }
            return false;
        }

        /// <summary>
        /// Handles a mount that may be a folder or a single file: the path is tried as a folder
        /// first, and if that fails and the destination name looks like a log, it is checked as a
        /// regular file modified within the period.
        /// </summary>
        private static async Task<bool> coletarMontagemLinuxAsync(Pacote pacote, Func<string, Task<SaidaComandoLinux>> executar,
            string caminho, string destino, string origem, DateTimeOffset desde, bool incluirSemExtensao, CancellationToken cancelamento)
        {
            string argumento = SessaoServidorLinux.CitarArgumento(caminho);
            if (await coletarPastaLinuxAsync(pacote, executar, argumento, origem, desde, incluirSemExtensao, cancelamento).ConfigureAwait(false)) return true;
            if (!ehArquivoDeLog(destino, incluirSemExtensao)) return false;
            try
            {
                cancelamento.ThrowIfCancellationRequested();
                double minutos = (DateTimeOffset.UtcNow - desde).TotalMinutes;
                int idade = Math.Max(1, (int)Math.Ceiling(minutos));
                SaidaComandoLinux arquivo = await executar($"test -f {argumento} && find {argumento} -type f -mmin -{idade} -print0").ConfigureAwait(false);
                // A file that exists but is older than the period makes find print nothing, which
                // counts as found with nothing added, so no unavailable warning follows; a missing
                // file fails test -f and returns false.
                return arquivo.Sucesso && (string.IsNullOrEmpty(arquivo.Saida) || await coletarArquivoLinuxAsync(pacote, executar, "", caminho, origem).ConfigureAwait(false));
            }
            catch (Exception ex) when (falhaDeFonte(ex)) { return false; }
        }

        private static async Task<HashSet<string>> coletarContainersAsync(Pacote pacote, SessaoServidorLinux sessao,
            DateTimeOffset desde, IProgress<string> progresso, CancellationToken cancelamento)
        {
            // Host folders already collected through mounts, compared case-sensitively as Linux
            // paths; coletarLinuxAsync uses the returned set to skip conventional folders.
            HashSet<string> coletados = new HashSet<string>(StringComparer.Ordinal);
            DockerServidorLinux docker = new DockerServidorLinux(sessao);
            IList<ContainerDocker> containers;
            // Without a container list nothing else Docker-related is attempted.
            try { containers = await docker.ObterListaContainersAsync().ConfigureAwait(false); }
            catch (Exception ex) when (falhaDeFonte(ex))
            {
                pacote.Avisar("Não foi possível obter os logs Docker (" + ex.GetType().Name + ").");
                return coletados;
            }
            // Once the list is obtained containers.txt is always written, one tab-separated line
            // of name, state and image per container.
            pacote.AdicionarLog("linux/docker/containers.txt", containers.Count == 0 ? "Nenhum container encontrado." :
                string.Join(Environment.NewLine, containers.Select(c => c.Nome + "\t" + c.Estado + "\t" + c.Imagem)), false);
            // Starts empty so that a failed inventory call still lets output and default folders
            // be collected; such containers simply have no mounts.
            IReadOnlyDictionary<string, JObject> inventario = new Dictionary<string, JObject>();
            try
            {
                inventario = await docker.ObterInventarioParaColetaAsync(containers).ConfigureAwait(false);
                if (inventario.Count < containers.Count)
                    pacote.Avisar($"O Docker respondeu com detalhes de {inventario.Count} de {containers.Count} containers.");
            }
            catch (Exception ex) when (falhaDeFonte(ex))
            {
                pacote.Avisar("Os detalhes e montagens do Docker ficaram indisponíveis (" + ex.GetType().Name + ").");
            }
            JArray inventarioSeguro = new JArray();
            // Splits 96 MiB of container output among all containers, capped at LimitePorArquivo:
            // 20 containers get 100,663,296 / 20 = 5,033,164 each, while 5 containers would get
            // more than 8 MiB and are capped. Math.Max avoids dividing by zero for an empty list.
            int limiteAtual = Math.Min(LimitePorArquivo, 96 * 1024 * 1024 / Math.Max(1, containers.Count));
            for (int indice = 0; indice < containers.Count; indice++)
            {
                cancelamento.ThrowIfCancellationRequested();
                ContainerDocker container = containers[indice];
                progresso?.Report($"Coletando logs Docker ({indice + 1} de {containers.Count})…");
                try
                {
                    (string texto, bool limitado, bool incompleto) = await docker.ObterLogsDoPeriodoAsync(container, desde, limiteAtual, TempoComando).ConfigureAwait(false);
                    // Name plus short id keeps containers with equal names apart; limited output
                    // loses its partial first line.
                    pacote.AdicionarLog("linux/docker/" + container.Nome + "-" + container.IdCurto + ".log", limitado ? aposPrimeiraLinha(texto) : texto, limitado);
                    // Partial output is a warning; otherwise the container is listed as a checked
                    // source, noting whether it produced anything.
                    if (incompleto) pacote.Avisar("O Docker retornou uma saída parcial de " + container.Nome + ".");
                    else pacote.RegistrarFonte("Docker " + container.Nome + " · " + (string.IsNullOrWhiteSpace(texto) ? "sem saída no período" : "saída disponível"));
                }
                catch (Exception ex) when (falhaDeFonte(ex))
                {
                    pacote.Avisar("Falha ao ler os logs Docker de " + container.Nome + " (" + ex.GetType().Name + ").");
                }
            }
            // Runs even for containers missing from the inventory: they have no mounts, but their
            // default log folder is still tried.
            foreach (ContainerDocker container in containers)
            {
                cancelamento.ThrowIfCancellationRequested();
                try
                {
                    inventario.TryGetValue(container.Id, out JObject item);
                    // Only mounts whose destination is a string path under a log or logs folder
                    // are kept.
                    List<JObject> montagens = (item?["montagens"] as JArray ?? new JArray()).OfType<JObject>()
                        .Where(m => m["Destination"]?.Type == JTokenType.String && destinoDeLogs((string)m["Destination"])).ToList();
                    if (item != null)
                    {
                        // The deep clone leaves the inventory untouched; the copy gets the
                        // container's names and a mount list reduced to log mounts with only
                        // destination, type and source.
                        JObject reduzido = (JObject)item.DeepClone();
                        reduzido["nome"] = container.Nome;
                        reduzido["projeto"] = container.Projeto;
                        reduzido["servico"] = container.Servico;
                        reduzido["montagens"] = new JArray(montagens.Select(m => new JObject
                        {
                            ["destino"] = m["Destination"],
                            ["tipo"] = m["Type"],
                            ["origem"] = m["Source"]
                        }));
                        inventarioSeguro.Add(reduzido);
                    }
                    await coletarArquivosDoContainerAsync(pacote, docker, sessao, container, montagens, coletados, desde, cancelamento).ConfigureAwait(false);
                }
                catch (Exception ex) when (falhaDeFonte(ex))
                {
                    pacote.Avisar("A coleta dos arquivos de " + container.Nome + " ficou parcial (" + ex.GetType().Name + ").");
                }
            }
            // The .json name makes AdicionarLog mask the text with AplicarJson; the file is
            // written only when at least one container had inventory data.
            if (inventarioSeguro.Count > 0) pacote.AdicionarLog("linux/docker/inventario.json", inventarioSeguro.ToString(), false);
            return coletados;
        }

        /// <summary>
        /// Matches a log or logs segment at any depth, optionally followed by further segments,
        /// ignoring case: /var/log/nginx, /app/logs and /logs/app.log match, /data and /catalog do
        /// not.
        /// </summary>
        private static bool destinoDeLogs(string caminho) => caminho != null && Regex.IsMatch(caminho.TrimEnd('/'), @"/(?:log|logs)(?:/[^/]+)*\z", RegexOptions.IgnoreCase);

        private static async Task coletarArquivosDoContainerAsync(Pacote pacote, DockerServidorLinux docker, SessaoServidorLinux sessao,
            ContainerDocker container, List<JObject> montagens, HashSet<string> coletados, DateTimeOffset desde, CancellationToken cancelamento)
        {
            // The container kind is read from name, service and image together; a context
            // containing mongo is never treated as enterprise.
            string contexto = container.Nome + " " + container.Servico + " " + container.Imagem;
            bool enterprise = contexto.IndexOf("enterprise", StringComparison.OrdinalIgnoreCase) >= 0
                && contexto.IndexOf("mongo", StringComparison.OrdinalIgnoreCase) < 0;
            bool muWhatsapp = contexto.IndexOf("lorlavo", StringComparison.OrdinalIgnoreCase) >= 0
                || contexto.IndexOf("wppconnect", StringComparison.OrdinalIgnoreCase) >= 0;
            bool nginx = Regex.IsMatch(contexto, "api[-_]?gateway|mtls", RegexOptions.IgnoreCase);
            bool cassini = contexto.IndexOf("cassini", StringComparison.OrdinalIgnoreCase) >= 0;
            bool incluirSemExtensao = enterprise || cassini;
            // Chooses one default log folder inside the container, enterprise first, then the
            // gateway or mtls pattern, then muWhatsapp, then cassini; no match means no default
            // folder.
            string padrao = enterprise ? "/logs" : nginx ? "/var/log/nginx" : muWhatsapp ? "/usr/src/wpp-server/log" : cassini ? "/cassini/logs" : null;
            string origem = "linux/aplicacoes/" + container.Nome + "-" + container.IdCurto + "/";
            // Entry prefix from name and short id, so destination /var/log/nginx becomes
            // linux/aplicacoes/<name>-<id>/var/log/nginx.
            string origemCaminho(string destino) => origem + destino.TrimStart('/');
            // host runs commands on the server over SSH, interno runs them through the Docker
            // helper for this container, so the same folder and file routines serve both.
            Func<string, Task<SaidaComandoLinux>> host = cmd => sessao.ExecutarAsync(cmd, TempoComando);
            Func<string, Task<SaidaComandoLinux>> interno = cmd => docker.LerArquivosDoContainerAsync(container, cmd, TempoComando);
            foreach (JObject montagem in montagens)
            {
                cancelamento.ThrowIfCancellationRequested();
                // A source that is not a string becomes empty, which skips the host attempt below.
                string fonte = montagem["Source"]?.Type == JTokenType.String ? ((string)montagem["Source"]).TrimEnd('/') : "";
                string destino = ((string)montagem["Destination"]).TrimEnd('/');
                string caminhoZip = origemCaminho(destino);
                // A host folder already collected through an earlier container is recorded once
                // and not read again.
                if (coletados.Contains(fonte))
                {
                    pacote.RegistrarFonte(caminhoZip + " · diretório compartilhado já incluído");
                    continue;
                }
                // The host path is tried first; the same destination is read from inside the
                // container only when that fails and the container is running.
                bool encontrado = fonte.StartsWith("/", StringComparison.Ordinal)
                    && await coletarMontagemLinuxAsync(pacote, host, fonte, destino, caminhoZip, desde, incluirSemExtensao, cancelamento).ConfigureAwait(false);
                if (!encontrado && container.EmExecucao)
                    encontrado = await coletarMontagemLinuxAsync(pacote, interno, destino, destino, caminhoZip, desde, incluirSemExtensao, cancelamento).ConfigureAwait(false);
                if (encontrado)
                {
                    // Only a non-empty source is remembered, so folders read from inside a
                    // container never block others.
                    if (fonte.Length > 0) coletados.Add(fonte);
                }
                else pacote.Avisar("Pasta de logs indisponível para " + container.Nome + " em " + destino + ".");
            }
            // The default folder is read from inside the container only when it is running and no
            // mount covers exactly that destination; if that fails it is recorded as unavailable,
            // not warned about.
            if (container.EmExecucao && padrao != null && !montagens.Any(m => string.Equals(((string)m["Destination"]).TrimEnd('/'), padrao, StringComparison.Ordinal))
                && !await coletarPastaLinuxAsync(pacote, interno, SessaoServidorLinux.CitarArgumento(padrao), origemCaminho(padrao), desde, incluirSemExtensao, cancelamento).ConfigureAwait(false))
                pacote.RegistrarFonte(origemCaminho(padrao) + " · indisponível");
        }

        /// <summary>
        /// Versão dos scripts de implantação, ou "indisponível" se não puder ser obtida;
        /// a falha não descarta os logs.
        /// </summary>
        private static string obterVersaoScripts()
        {
            // Any source-level failure becomes the text indisponível, which then appears in the
            // manifest.
            try { return ObterVersaoScriptsImplantacao.Obter(); }
            catch (Exception ex) when (falhaDeFonte(ex)) { return "indisponível"; }
        }

        /// <summary>Diretórios padrão de implantação, relativos à conta de conexão.</summary>
        private static readonly string[] PastasLinux =
        {
            "enterprise/logs", "enterprise/logs-event-handler", "api-gateway/logs", "muWhatsapp/log", "cassini/logs"
        };

        /// <summary>Configurações que podem explicar um erro de ambiente pelo histórico do Atualizador.</summary>
        private static readonly string[] CamposConfiguracao =
        {
            "versao", "servidores.instalacaoDistribuida", "acessos.servidorLinux.configurar", "acessos.servidorLinux.tipoConexao",
            "servicos.rest.configurar", "servicos.authServer.configurar", "servicos.orcamentoWeb.configurar", "dadosRelease.referencia",
            "enterprise.configurar", "enterprise.imagem.versao", "api-gateway.configurar", "api-gateway.versao", "muWhatsapp.configurarApi",
            "muWhatsapp.versao", "cassini.configurar", "cassini.versao", "microkafka.configurar", "microkafka.versao",
            "configuracoesWeb.configurar", "configuracoesWeb.versao"
        };

        /// <summary>Falha gravando o contêiner ZIP; a causa fica em Exception.InnerException.</summary>
        private sealed class FalhaAoGravarPacoteException : System.Exception
        {
            /// <summary>
            /// Wrapping write errors in this type takes them out of falhaDeFonte's reach, so a
            /// broken archive ends GerarAsync instead of becoming a warning.
            /// </summary>
            internal FalhaAoGravarPacoteException(System.Exception causa) : base("Falha ao gravar o pacote de logs.", causa) { }
        }

        /// <summary>Destino ZIP com contador de limite e nomes únicos entre origens diferentes.</summary>
        private sealed class Pacote
        {
            private readonly ZipArchive zip;
            private readonly MascararSegredosDosLogs mascarar;
            /// <summary>
            /// Used entry names, compared ignoring case, so app.log and APP.log receive distinct
            /// names.
            /// </summary>
            private readonly HashSet<string> nomes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// UTF-8 bytes of masked text written so far, checked against LimiteDoPacote; the
            /// manifest is not counted.
            /// </summary>
            private int bytes;
            /// <summary>
            /// Keeps the size-limit warning to a single occurrence.
            /// </summary>
            private bool atingiuLimite;
            public int Arquivos { get; private set; }
            public List<string> Avisos { get; } = new List<string>();
            private readonly List<string> fontes = new List<string>();

            internal Pacote(ZipArchive zip, MascararSegredosDosLogs mascarar) { this.zip = zip; this.mascarar = mascarar; }

            internal void AdicionarLog(string caminho, string texto, bool recortado = false)
            {
                // Null, empty or blank text produces neither an entry nor a warning.
                if (string.IsNullOrWhiteSpace(texto)) return;
                // A NUL character is taken as binary content, and the file is skipped with a
                // warning.
                if (texto.IndexOf('\0') >= 0) { Avisar("Arquivo fora do formato texto ignorado em " + caminho + "."); return; }
                // The text is cut to its last LimitePorArquivo + 1 chars before encoding; since
                // every char takes at least one UTF-8 byte, an over-long text still exceeds the
                // byte limit below and is marked as cut.
                if (texto.Length > LimitePorArquivo + 1) texto = texto.Substring(texto.Length - LimitePorArquivo - 1);
                // Byte-based cut: for 10 MiB of UTF-8 the start is 2 MiB in, then moved just past
                // the next line feed so the entry begins on a whole line; with no later line feed
                // the start stays put.
                if (Encoding.UTF8.GetByteCount(texto) > LimitePorArquivo)
                {
                    byte[] bytesUtf8 = Encoding.UTF8.GetBytes(texto);
                    int inicio = Math.Max(0, bytesUtf8.Length - LimitePorArquivo);
                    int quebra = Array.IndexOf(bytesUtf8, (byte)'\n', inicio);
                    if (quebra >= 0 && quebra < bytesUtf8.Length - 1) inicio = quebra + 1;
                    texto = Encoding.UTF8.GetString(bytesUtf8, inicio, bytesUtf8.Length - inicio);
                    recortado = true;
                }
                // Cuts made by callers and this one raise the same warning.
                if (recortado) Avisar("Somente o trecho mais recente foi incluído em " + caminho + ".");
                string mascarado;
                try
                {
                    // Masking runs before size accounting, so both budgets apply to the text
                    // actually written; .json paths use the JSON variant.
                    mascarado = caminho.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? mascarar.AplicarJson(texto) : mascarar.Aplicar(texto);
                }
                catch (Exception ex) when (ex is RegexMatchTimeoutException || ex is JsonException)
                {
                    // A file whose masking fails or times out is left out entirely rather than
                    // written unmasked.
                    Avisar("O arquivo " + caminho + " foi omitido porque o conteúdo não pôde ser mascarado (" + ex.GetType().Name + ").");
                    return;
                }
                if (string.IsNullOrWhiteSpace(mascarado)) return;
                int bytesDoLog = Encoding.UTF8.GetByteCount(mascarado);
                // A log that does not fit the remaining budget is skipped, yet smaller later logs
                // can still fit; the warning appears once.
                if (bytesDoLog > LimiteDoPacote - bytes)
                {
                    if (!atingiuLimite) { atingiuLimite = true; Avisar("Alguns logs ultrapassaram o espaço restante no limite de 256 MiB de texto do ZIP."); }
                    return;
                }
                // The path is masked like a warning before being made unique; the counters change
                // only after the write succeeded.
                escrever(gerarNomeUnico(mascararMetadado(caminho)), mascarado);
                bytes += bytesDoLog;
                Arquivos++;
            }

            /// <summary>
            /// Warnings and sources are masked when stored, so the manifest adds them as they are.
            /// </summary>
            internal void Avisar(string aviso) => Avisos.Add(mascararMetadado(aviso));

            internal void RegistrarFonte(string fonte) => fontes.Add(mascararMetadado(fonte));

            /// <summary>
            /// A regex timeout replaces the whole text with a fixed placeholder, whereas a log file
            /// in that case is omitted.
            /// </summary>
            private string mascararMetadado(string texto)
            {
                try { return mascarar.Aplicar(texto); }
                catch (RegexMatchTimeoutException) { return "[texto omitido durante o mascaramento]"; }
            }

            internal void EscreverManifesto(DateTimeOffset desde, string versaoScripts, string conexaoLinux)
            {
                // The start is shown with desde's own offset, the end in local time.
                StringBuilder manifesto = new StringBuilder("# Pacote de logs GalraRo").AppendLine().AppendLine()
                    .AppendLine($"Coleta de {desde:dd/MM/yyyy HH:mm zzz} a {DateTimeOffset.Now:dd/MM/yyyy HH:mm zzz}.")
                    .AppendLine("Atualizador " + ObterVersaoAssembly.ObterSomentePrincipalESecundaria() + " · Scripts " + mascararMetadado(versaoScripts ?? "indisponível") + ".")
                    .AppendLine("Conexão Linux " + mascararMetadado(conexaoLinux ?? "desabilitada") + ".")
                    .AppendLine("O período usa o horário do Docker e a data de modificação dos arquivos.")
                    .AppendLine("O histórico registra todas as implantações disponíveis, inclusive anteriores ao período dos logs.")
                    .AppendLine("Arquivos grandes podem ser limitados aos 8 MiB mais recentes.")
                    .AppendLine().AppendLine("## Conteúdo");
                // Lists every entry that went through gerarNomeUnico, sorted ignoring case;
                // LEIAME.md itself is not among them.
                foreach (string nome in nomes.OrderBy(n => n, StringComparer.OrdinalIgnoreCase)) manifesto.Append("- ").AppendLine(nome);
                // The source and warning sections appear only when non-empty, each in insertion
                // order.
                if (fontes.Count > 0)
                {
                    manifesto.AppendLine().AppendLine("## Fontes verificadas");
                    foreach (string fonte in fontes) manifesto.Append("- ").AppendLine(fonte);
                }
                if (Avisos.Count > 0)
                {
                    manifesto.AppendLine().AppendLine("## Avisos de coleta");
                    foreach (string aviso in Avisos) manifesto.Append("- ").AppendLine(aviso);
                }
                // Written directly, bypassing the name set and the budget; GerarAsync calls this
                // once, after all collection.
                escrever("LEIAME.md", manifesto.ToString());
            }

            /// <summary>
            /// Turns separators into /, drops empty segments, replaces . and .. segments with _ so
            /// no entry points outside its folder, and replaces characters invalid in Windows file
            /// names with _.
            /// </summary>
            private string gerarNomeUnico(string caminho)
            {
                char[] invalidos = Path.GetInvalidFileNameChars();
                string[] segmentos = caminho.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                string basico = string.Join("/", segmentos.Select(p => p == "." || p == ".." ? "_" : new string(p.Select(c => invalidos.Contains(c) ? '_' : c).ToArray())));
                string candidato = basico;
                // Appends -2, -3 and so on after the whole name: a second windows/iis/u_ex.log
                // becomes windows/iis/u_ex.log-2.
                for (int contador = 2; !nomes.Add(candidato); contador++) candidato = basico + "-" + contador;
                return candidato;
            }

            private void escrever(string nome, string texto)
            {
                try
                {
                    // Entries are UTF-8 without a byte-order mark; any failure except cancellation
                    // and OutOfMemoryException is rethrown as FalhaAoGravarPacoteException, which
                    // aborts the run.
                    using (Stream stream = zip.CreateEntry(nome, CompressionLevel.Optimal).Open())
                    using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
                        writer.Write(texto);
                }
                catch (Exception ex) when (falhaDeFonte(ex)) { throw new FalhaAoGravarPacoteException(ex); }
            }
        }
    }
}
