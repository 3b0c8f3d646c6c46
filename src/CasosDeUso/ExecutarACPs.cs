/*
 * Runs executarAcps.ps1 from the deployment scripts folder in an in-process PowerShell, passing
 * the configuration file path as a parameter. Every record the script writes to its information,
 * progress, warning, error, verbose or debug stream is copied to the daily log through GravarLog.
 */
using SelsaTro.CasosDeUso;
using System;
using System.Management.Automation;

namespace SelsaTro.CasosDeUso
{
    public class ExecutarACPs
    {
        /// <summary>
        /// One handler serves all six streams. The sender is that stream's collection, and e.Index
        /// points at the record just added, which is logged in its string form.
        /// </summary>
        private void LogMessage<T>(object sender, DataAddedEventArgs e)
        {
            PSDataCollection<T> registros = (PSDataCollection<T>)sender;
            GravarLog.LogToFile(Convert.ToString(registros[e.Index]) ?? "");
        }
        public void executarAcpsAntigas()
        {
            ConfiguracoesAtualizador conf = new ConfiguracoesAtualizador();

            using (var politica = PowerShell.Create())
            {
                politica.AddScript("Set-ExecutionPolicy Unrestricted").Invoke();
            }

            var script = System.IO.Path.Combine(conf.diretorioScriptsImplantacao(), "atualizacoes-configuracoes-padrao", "executarAcps.ps1");

            var ps = PowerShell.Create().AddCommand(script).AddParameter("enderecoArquivoConfiguracao", conf.enderecoArquivoConfiguracao());
            ps.Streams.Information.DataAdded += LogMessage<InformationRecord>;
            ps.Streams.Progress.DataAdded += LogMessage<ProgressRecord>;
            ps.Streams.Warning.DataAdded += LogMessage<WarningRecord>;
            ps.Streams.Error.DataAdded += LogMessage<ErrorRecord>;
            ps.Streams.Verbose.DataAdded += LogMessage<VerboseRecord>;
            ps.Streams.Debug.DataAdded += LogMessage<DebugRecord>;

            PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();

            try
            {
                // Objects the script outputs are collected but never logged. Only an exception
                // thrown by Invoke is logged, and only by its message.
                ps.Invoke(null, outputCollection);
            }
            catch (Exception e)
            {
                GravarLog.LogToFile(e.Message);
            }
            finally
            {
                ps.Dispose();
            }
        }
    }
}
