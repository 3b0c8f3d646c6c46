using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security;

namespace SelsaTro.Tests
{
    /// <summary>
    /// The program reads its settings from App.config (ConfigurationManager.AppSettings). The tests
    /// point the process at a config file of their own and rewrite its appSettings, so the program's
    /// classes read the values a test sets.
    /// </summary>
    public static class ConfiguracaoDeTeste
    {
        private static readonly object Trava = new object();

        public static readonly string RaizRepositorio = EncontrarRaiz();

        public static readonly string DiretorioScripts = Path.Combine(RaizRepositorio, "stubs", "scripts-implantacao");

        private static readonly string ArquivoConfig = Path.Combine(Path.GetTempPath(), $"selsatro-testes-{Environment.ProcessId}.config");

        static ConfiguracaoDeTeste()
        {
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", ArquivoConfig);
            Definir();
        }

        /// <summary>Writes the appSettings (diretorioScriptsImplantacao defaults to stubs/scripts-implantacao).</summary>
        public static void Definir(params (string Chave, string Valor)[] valores)
        {
            lock (Trava)
            {
                var todos = new[] { ("diretorioScriptsImplantacao", DiretorioScripts) }
                    .Where(p => valores.All(v => v.Chave != p.Item1))
                    .Concat(valores);
                var linhas = string.Concat(todos.Select(v =>
                    $"    <add key=\"{v.Item1}\" value=\"{SecurityElement.Escape(v.Item2)}\" />\n"));
                File.WriteAllText(ArquivoConfig,
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n" + linhas + "  </appSettings>\n</configuration>\n");
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        private static string EncontrarRaiz()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "SelsaTro.sln")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new InvalidOperationException("SelsaTro.sln não encontrado");
        }
    }
}
