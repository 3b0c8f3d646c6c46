/*
 * Keeps one PowerShell runspace with the configuration script dot-sourced, so each read or write of
 * the configuration does not pay for starting PowerShell and loading the script again. Aquecer
 * starts that preparation on a worker thread and returns at once; Executar waits for it and runs
 * one command at a time in the runspace. A preparation that failed is tried again on the next use.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;

namespace SelsaTro.CasosDeUso.ArquivoDeConfiguracao
{
    public static class SessaoPowerShellConfiguracoes
    {
        private static readonly object trava = new object();
        private static Task<Runspace> sessao;
        private static string enderecoScriptSessao;

        public static void Aquecer(string enderecoScriptConfiguracoes)
        {
            obterSessao(enderecoScriptConfiguracoes);
        }

        /// <summary>
        /// Roda uma função do script de configurações e devolve a saída; erros do PowerShell viram exceção.
        /// </summary>
        internal static Collection<PSObject> Executar(string enderecoScriptConfiguracoes, string funcao, IDictionary parametros)
        {
            Runspace runspace = obterSessao(enderecoScriptConfiguracoes).GetAwaiter().GetResult();
            lock (runspace)
            {
                using (PowerShell ps = PowerShell.Create())
                {
                    ps.Runspace = runspace;
                    Collection<PSObject> saida = ps.AddCommand(funcao).AddParameters(parametros).Invoke();
                    verificarErros(ps, funcao);
                    return saida;
                }
            }
        }

        internal static void verificarErros(PowerShell ps, string etapa)
        {
            if (ps.Streams.Error.Count > 0)
            {
                throw new Exception(etapa + ": " + string.Join(" | ", ps.Streams.Error.Select(erro => erro.ToString())), ps.Streams.Error[0].Exception);
            }
        }

        /// <summary>
        /// Comando que carrega um script no runspace; Set-ExecutionPolicy só existe no Windows.
        /// </summary>
        internal static string comandoCarregarScript(string enderecoScript)
        {
            return "if ($env:OS -eq 'Windows_NT') { Set-ExecutionPolicy Bypass -Scope Process -Force }; . '" + enderecoScript.Replace("'", "''") + "'";
        }

        private static Task<Runspace> obterSessao(string enderecoScriptConfiguracoes)
        {
            lock (trava)
            {
                if (sessao == null || sessao.IsFaulted || enderecoScriptSessao != enderecoScriptConfiguracoes)
                {
                    enderecoScriptSessao = enderecoScriptConfiguracoes;
                    sessao = Task.Run(() => abrir(enderecoScriptConfiguracoes));
                }
                return sessao;
            }
        }

        private static Runspace abrir(string enderecoScriptConfiguracoes)
        {
            Runspace runspace = RunspaceFactory.CreateRunspace();
            runspace.Open();
            using (PowerShell ps = PowerShell.Create())
            {
                ps.Runspace = runspace;
                ps.AddScript(comandoCarregarScript(enderecoScriptConfiguracoes)).Invoke();
                verificarErros(ps, "Carregar " + enderecoScriptConfiguracoes);
            }
            return runspace;
        }
    }
}
