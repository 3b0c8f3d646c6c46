/*
 * Implements IExecutarScriptInstalacao by running scriptFake.ps1 from the current working
 * directory instead of the requested installation script. Every stream record and any exception
 * message is raised through LogEmitido, and Concluido is raised at the end.
 */
using System;
using System.IO;
using System.Management.Automation;

namespace SelsaTro.CasosDeUso
{
    public class ExecutarScriptInstalacaoFake : IExecutarScriptInstalacao
    {
        public event Action<string> LogEmitido;
        public event Action Concluido;

        private void LogMessage<T>(object sender, DataAddedEventArgs e)
        {
            PSDataCollection<T> registros = (PSDataCollection<T>)sender;
            LogEmitido(Convert.ToString(registros[e.Index]) ?? "");
        }
        /// <summary>
        /// All six arguments are ignored; only the fixed script path is used.
        /// </summary>
        public void executar(string enderecoScriptInstalacao, string enderecoArquivoConfiguracao, string enderecoChavePublica, string senha,
            string referenciaReleaseWebRevisada = null, string versoesDockerRevisadas = null)
        {
            string path = Path.Combine(Environment.CurrentDirectory, "scriptFake.ps1");
            var ps = PowerShell.Create().AddCommand(path);
            ps.Streams.Information.DataAdded += LogMessage<InformationRecord>;
            ps.Streams.Progress.DataAdded += LogMessage<ProgressRecord>;
            ps.Streams.Warning.DataAdded += LogMessage<WarningRecord>;
            ps.Streams.Error.DataAdded += LogMessage<ErrorRecord>;
            ps.Streams.Verbose.DataAdded += LogMessage<VerboseRecord>;
            ps.Streams.Debug.DataAdded += LogMessage<DebugRecord>;

            try
            {
                ps.Invoke(null);
            }
            catch (Exception ex)
            {
                LogEmitido(ex.Message);
            }
            finally
            {
                // Raised in finally, so listeners learn of completion whether the script succeeded
                // or threw. Both events are invoked directly, so subscribers must be attached
                // before executar is called.
                ps.Dispose();
                Concluido();
            }
        }
    }
}
