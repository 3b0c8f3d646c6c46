/*
 * Runs a Node.js script from the configured deployment scripts folder, passes a token as its
 * argument, and returns everything the script writes to standard output. The method builds the
 * process settings, starts the process, reads its output to the end, and only then waits for it to
 * exit.
 */
using System;
using System.Diagnostics;
using SelsaTro;

namespace SelsaTro.CasosDeUso
{
    public class ListarVersoesStorybookCRM
    {
        public string listar(string senha)
        {
            ConfiguracoesAtualizador configuracoesAtualizador = new ConfiguracoesAtualizador();

            string token = "<GITLAB_ACCESS_TOKEN>";
            
            // The lambda is invoked immediately, so the caller receives the script's output
            // synchronously.
            return new Func<string>(() =>
            {
                //Inicializar um processo que executa na command-line
                ProcessStartInfo info = new ProcessStartInfo()
                {
                    FileName = "node",
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = configuracoesAtualizador.diretorioScriptsImplantacao(),
                    UseShellExecute = false,
                    Arguments = System.IO.Path.Combine("crm", "storybook", "listarImagensETagsExistentes.js") + " " + token
                };

                using (Process processo = Process.Start(info))
                {
                    processo.BeginErrorReadLine();

                    //Capturar o output da command-line no terminal
                    string saida = processo.StandardOutput.ReadToEnd();
                    // Standard output is read to the end before waiting, because waiting first could
                    // stall once the script fills the redirected pipe.
                    processo.WaitForExit();

                    // Standard error is not part of the result, so a failing script yields only
                    // whatever it wrote to standard output.
                    return saida;
                }

            })();
        }
    }
}
