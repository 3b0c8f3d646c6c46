/*
 * Finds a Node runtime of the expected major version and puts its folder first on this process's
 * PATH, so that child processes started by the plain name node, as ListarVersoes does, run that
 * runtime. Candidate folders are tried in order, and each one is checked by running its node.exe
 * with --version. Only the current process environment changes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SelsaTro.CasosDeUso
{
    // Prefixa no PATH do processo o primeiro diretório candidato que contenha um node.exe
    // da versão esperada, para que os processos criados depois encontrem esse Node.
    public static class ConfigurarPathNode
    {
        private const string VersaoNodeEsperada = "14";

        private static readonly string[] CaminhosCandidatos = new[]
        {
            @"C:\galraroWeb\node-v14",
            @"C:\galraroWeb\node-v14\node-v14.15.0-win-x64",
            @"C:\Program Files\nodejs",
        };

        public static void PrefixarPathDoProcesso()
        {
            var diretorio = CaminhosCandidatos.FirstOrDefault(EhDiretorioComNodeCompativel);
            if (diretorio == null)
                return;

            var pathAtual = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;

            // Se o diretório já está no PATH, nada a fazer.
            var caminhos = pathAtual.Split(Path.PathSeparator);
            // Case and trailing backslashes are ignored, so C:\A\ and c:\a count as the same
            // entry, and repeated calls do not prepend the folder a second time.
            if (caminhos.Any(p => string.Equals(p.TrimEnd('\\'), diretorio.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)))
                return;

            Environment.SetEnvironmentVariable(
                "PATH",
                diretorio + Path.PathSeparator + pathAtual);
        }

        private static bool EhDiretorioComNodeCompativel(string diretorio)
        {
            var node = Path.Combine(diretorio, "node.exe");
            if (!File.Exists(node))
                return false;

            try
            {
                var info = new ProcessStartInfo
                {
                    FileName = node,
                    Arguments = "--version",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                using (var processo = Process.Start(info))
                {
                    var versao = processo.StandardOutput.ReadToEnd();
                    processo.WaitForExit(3000);
                    // With expected 14, output v14.15.0 passes, while v140.1.0 fails because a dot
                    // must follow the major number, and v16.0.0 fails outright.
                    return versao.StartsWith("v" + VersaoNodeEsperada + ".", StringComparison.Ordinal);
                }
            }
            catch
            {
                // Any failure to start or read the process counts as incompatible, so the search
                // moves on to the next candidate.
                return false;
            }
        }
    }
}
