/*
 * Lists versions by running a Node script from the deployment scripts folder and parsing its
 * standard output, one version per line. ListarAsync hands out a cached task per script name, or
 * starts executarScriptAsync. That method turns a missing script, a Node start failure, a
 * 90-second timeout or a non-zero exit into ListarVersoesException, and maps each line through
 * lerLinha.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace SelsaTro.CasosDeUso
{
    // Versão listada a partir do GitLab, com a data já convertida para o horário local.
    public sealed class VersaoDisponivel
    {
        public VersaoDisponivel(string nome, DateTime? data)
        {
            Nome = nome;
            Data = data;
        }

        public string Nome { get; }

        // Data de publicação da versão (convertida para o horário local no momento da listagem).
        public DateTime? Data { get; }

        // Hora local já formatada para exibição, vazia quando a data não é informada.
        public string DataTexto => Data.HasValue ? Data.Value.ToString("dd/MM/yy HH:mm") : "";
    }

    /// <summary>
    /// Wraps every expected listing failure. The two-argument form keeps the underlying start
    /// failure as InnerException.
    /// </summary>
    public class ListarVersoesException : Exception
    {
        public ListarVersoesException(string mensagem) : base(mensagem) { }
        public ListarVersoesException(string mensagem, Exception innerException) : base(mensagem, innerException) { }
    }

    // Lista as versões publicadas executando, com o Node, um script do diretório de
    // implantação que devolve uma versão por linha (nome TAB data ISO).
    public static class ListarVersoes
    {
        /// <summary>
        /// Passed to the script as its first argument.
        /// </summary>
        private const string TOKEN_GITLAB = "GITLAB_TOKEN_PLACEHOLDER";
        /// <summary>
        /// Keyed by script name, ignoring case. The task itself is stored, so callers within the
        /// validity window share one running process, including one still in progress, instead of
        /// starting another.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (DateTime Criado, Task<VersaoDisponivel[]> Listagem)> cache = new ConcurrentDictionary<string, (DateTime, Task<VersaoDisponivel[]>)>(StringComparer.OrdinalIgnoreCase);
        private static readonly TimeSpan TEMPO_LIMITE = TimeSpan.FromSeconds(90);
        private static readonly TimeSpan VALIDADE_CACHE = TimeSpan.FromMinutes(10);

        // Executar o script é caro, então o resultado fica em cache durante alguns minutos.
        public static Task<VersaoDisponivel[]> ListarAsync(string script, string versaoAtual = null)
        {
            // A cached task is reused while it is running or has succeeded and is less than ten
            // minutes old. A faulted or cancelled task is replaced on the next call, so a failed
            // listing is retried rather than served again. A finished listing that lacks the
            // caller's current version is also replaced, since that version may be newer.
            if (cache.TryGetValue(script, out var entrada) && !entrada.Listagem.IsFaulted && !entrada.Listagem.IsCanceled && (DateTime.Now - entrada.Criado) < VALIDADE_CACHE
                && (string.IsNullOrEmpty(versaoAtual) || !entrada.Listagem.IsCompleted || entrada.Listagem.Result.Any(versao => string.Equals(versao.Nome, versaoAtual, StringComparison.OrdinalIgnoreCase))))
                return entrada.Listagem;

            var listagem = executarScriptAsync(script);
            cache[script] = (DateTime.Now, listagem);
            return listagem;
        }

        private static async Task<VersaoDisponivel[]> executarScriptAsync(string script)
        {
            script = script.Replace('\\', Path.DirectorySeparatorChar);
            var conf = new ConfiguracoesAtualizador();
            var diretorio = conf.diretorioScriptsImplantacao();
            var caminhoScript = Path.Combine(diretorio, script);
            // Because this method is async, this throw and every one below surface as a faulted
            // task, not as an exception from ListarAsync itself.
            if (!File.Exists(caminhoScript))
                throw new ListarVersoesException("Script de listagem não encontrado: " + caminhoScript);

            var info = new ProcessStartInfo
            {
                FileName = "node",
                Arguments = $"\"{script}\" {TOKEN_GITLAB} --com-datas",
                WorkingDirectory = diretorio,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };

            Process processo;
            try
            {
                processo = Process.Start(info);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Win32Exception here means node could not be started, for example when no node is
                // found on PATH.
                throw new ListarVersoesException("Não foi possível executar o Node.js para listar as versões. Verifique se ele está instalado.", ex);
            }

            using (processo)
            {
                // Lê as duas saídas sem bloquear enquanto espera o processo terminar; o
                // WaitForExit acontece em background para a interface não congelar.
                var leituraSaida = processo.StandardOutput.ReadToEndAsync();
                // Both pipes are drained from the start. Reading them one after the other could
                // stall a process that fills the pipe not being read.
                var leituraErros = processo.StandardError.ReadToEndAsync();

                // WaitForExit blocks, so it runs on a pool thread. The 90-second TEMPO_LIMITE is
                // passed as 90000 ms.
                bool terminouNoTempoLimite = await Task.Run(() => processo.WaitForExit((int)TEMPO_LIMITE.TotalMilliseconds));
                if (!terminouNoTempoLimite)
                {
                    // Passado o tempo limite, o processo é encerrado e o erro é informado.
                    try { processo.Kill(); }
                    catch (InvalidOperationException) { /* terminou ao mesmo tempo */ }
                    throw new ListarVersoesException($"A listagem de versões não respondeu em {TEMPO_LIMITE.TotalSeconds} segundos. Verifique a conexão com o GitLab.");
                }

                var saida = await leituraSaida;
                var erros = await leituraErros;

                // The failure is logged together with standard error, then thrown. The message is
                // the trimmed standard error, or a generic text naming the exit code when standard
                // error is blank.
                if (processo.ExitCode != 0)
                {
                    GravarLog.LogToFile($"Falha ao listar versões com {script}. codigo={processo.ExitCode}; erro={erros}");
                    throw new ListarVersoesException(string.IsNullOrWhiteSpace(erros) ? $"A listagem de versões terminou com erro (código {processo.ExitCode})." : erros.Trim());
                }

                // Empty lines are dropped by the split, and lines whose name trims to nothing are
                // dropped by the Where. For lines "a", "" and "  \tb", only a survives.
                return saida
                    .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(lerLinha)
                    .Where(versao => versao.Nome != "")
                    .ToArray();
            }
        }

        // Cada linha da saída tem o nome da versão e, opcionalmente, a data ISO,
        // separados por tabulação.
        private static VersaoDisponivel lerLinha(string linha)
        {
            var partes = linha.Split('\t');
            // The date is optional: a missing column or text that TryParse rejects gives null
            // without dropping the line. Any offset in the text is honoured, and the instant is
            // converted to local time for DataTexto.
            DateTime? data = (partes.Length > 1 && DateTimeOffset.TryParse(partes[1].Trim(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var momento))
                ? momento.LocalDateTime
                : (DateTime?)null;
            return new VersaoDisponivel(partes[0].Trim(), data);
        }
    }
}
