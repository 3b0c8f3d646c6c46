/*
 * Runs an installation PowerShell script in-process, passes every stream record to LogEmitido as
 * text, and raises Concluido once the run ends, whether it succeeded or failed. On Windows the
 * process execution policy is set first. The script is then invoked through a wrapper that splats a
 * hashtable of parameters and turns a non-zero native exit code into an error. Error records that
 * come from a native program's stderr (NativeCommandError) are logged without a prefix and do not
 * count as failures. Any other error record makes executar log a short message, write full details
 * to the log file and throw.
 */
using SelsaTro.Comum;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using System.Text.RegularExpressions;
using System.Threading;

namespace SelsaTro.CasosDeUso
{
    public class ExecutarScriptInstalacao : IExecutarScriptInstalacao
    {
        const string scriptInvocacao = "param($caminho, $parametros) " +
            "$global:LASTEXITCODE = 0; & $caminho @parametros; " +
            "if ($LASTEXITCODE -ne 0) { throw \"Script de instalacao retornou codigo $LASTEXITCODE\" }";

        public event Action<string> LogEmitido;
        public event Action Concluido;


        /// <summary>
        /// One handler serves all six streams; T selects the collection type and e.Index points to
        /// the record just added.
        /// </summary>
        void LogMessage<T>(Object sender, System.Management.Automation.DataAddedEventArgs e)
        {
            var collection = sender as PSDataCollection<T>;
            var data = collection[e.Index];

            bool saidaDePrograma = data is ErrorRecord registroErro && ehSaidaDePrograma(registroErro);

            // An ErrorRecord from native stderr gets no prefix, any other ErrorRecord gets "[ERRO]
            // " and a WarningRecord gets "[WARN] "; information, progress, verbose and debug
            // records get none.
            var prefixo = data is System.Management.Automation.ErrorRecord && ! saidaDePrograma ? "[ERRO] " : data is System.Management.Automation.WarningRecord ? "[WARN] " : "";

            LogEmitido?.Invoke(prefixo + Convert.ToString(data));
        }

        public void executar(
            string enderecoScriptInstalacao, string enderecoArquivoConfiguracao, string enderecoChavePublica, string senha,
            string referenciaReleaseWebRevisada = null,
            string versoesDockerRevisadas = null)
        {
            // Checked before the try block, so a missing script is logged and thrown without
            // raising Concluido.
            if (!File.Exists(enderecoScriptInstalacao))
            {
                var excecao = new FileNotFoundException( "Script de instalação não encontrado: " + enderecoScriptInstalacao, enderecoScriptInstalacao);
                GravarLog.LogToFile("Falha ao executar instalação. " + ObterStackTraceCompleta.Obter(excecao));
                throw excecao;
            }

            using (PowerShell ps = PowerShell.Create())
            {
                ps.Streams.Information.DataAdded += LogMessage<InformationRecord>;
                ps.Streams.Progress.DataAdded += LogMessage<ProgressRecord>;
                ps.Streams.Warning.DataAdded += LogMessage<WarningRecord>;
                ps.Streams.Error.DataAdded += LogMessage<ErrorRecord>;
                ps.Streams.Verbose.DataAdded += LogMessage<VerboseRecord>;
                ps.Streams.Debug.DataAdded += LogMessage<DebugRecord>;

                try
                {
                    // With Process scope, only the current process is affected, not machine or
                    // user settings.
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                        ps.AddScript("Set-ExecutionPolicy Unrestricted -Scope Process -Force").Invoke();
                    var errosPolitica = obterErros(ps);
                    if (errosPolitica.Count > 0)
                        throw criarExcecaoPowerShell("Não foi possível configurar a política de execução do PowerShell.", errosPolitica);
                    // Both are cleared so the next Invoke does not rerun the policy command and
                    // the later obterErros does not count its records again.
                    ps.Commands.Clear();
                    ps.Streams.Error.Clear();

                    // suprimirConfirmacoes is always sent; the optional values are added only when
                    // non-null, so otherwise the script's own defaults apply.
                    var parametros = new Hashtable
                    {
                        { "enderecoArquivoConfiguracao", enderecoArquivoConfiguracao },
                        { "suprimirConfirmacoes", true }
                    };
                    if (senha != null)
                        parametros.Add("senha", senha);
                    if (enderecoChavePublica != null)
                        parametros.Add("enderecoChavePublica", enderecoChavePublica);
                    if (referenciaReleaseWebRevisada != null)
                        parametros.Add("referenciaReleaseWebRevisada", referenciaReleaseWebRevisada);
                    if (versoesDockerRevisadas != null)
                        parametros.Add("versoesDockerRevisadas", versoesDockerRevisadas);
                    ps.AddScript(scriptInvocacao)
                        .AddParameter("caminho", enderecoScriptInstalacao)
                        .AddParameter("parametros", parametros);

                    // Only whether a password or key was given is logged, never the value itself.
                    LogEmitido?.Invoke(
                        "Executando instalação. " +
                        "script=\"" + enderecoScriptInstalacao + "\"; " +
                        "arquivo=\"" + enderecoArquivoConfiguracao + "\"; " +
                        string.Format("senhaInformada={0}; ", senha != null) +
                        string.Format("chavePublicaInformada={0}", enderecoChavePublica != null));

                    // A non-zero exit from the script throws here through the wrapper;
                    // non-terminating errors show up only through obterErros.
                    ps.Invoke();
                    var erros = obterErros(ps);
                    if (erros.Count > 0)
                        throw criarExcecaoPowerShell("O script de instalação terminou com erros.", erros);
                }
                catch (ThreadAbortException)
                {
                    // A thread abort is rethrown without logging.
                    throw;
                }
                catch (Exception ex)
                {
                    var detalhes = ObterStackTraceCompleta.Obter(ex);
                    LogEmitido?.Invoke("Falha ao executar instalação: " + obterMensagemCurta(ex));
                    GravarLog.LogToFile(
                        "Falha ao executar instalação. " +
                        "script=\"" + enderecoScriptInstalacao + "\"; " +
                        "arquivo=\"" + enderecoArquivoConfiguracao + "\"; " +
                        string.Format("senhaInformada={0}; detalhes={1}", senha != null, detalhes));
                    throw;
                }
                finally
                {
                    // Raised on success and on failure, after the failure has been logged.
                    Concluido?.Invoke();
                }
            }
        }

        /// <summary>
        /// Walks the inner exceptions, skips blank messages and the wrapper's generic exit-code
        /// message, and strips a leading code such as "E12 - ", so "E12 - Falha X" becomes "Falha
        /// X".
        /// </summary>
        static string obterMensagemCurta(Exception excecao)
        {
            for (var atual = excecao; atual != null; atual = atual.InnerException)
            {
                var mensagem = atual.Message?.Trim();
                if (String.IsNullOrWhiteSpace(mensagem))
                    continue;
                if (Regex.IsMatch(mensagem, "^Script de instalacao retornou codigo \\d+$",
                    RegexOptions.IgnoreCase))
                    continue;
                return Regex.Replace(mensagem, @"^E\d+\s*-\s*", "", RegexOptions.IgnoreCase);
            }
            return "A instalação terminou com erro. Consulte as mensagens anteriores para identificar as etapas que falharam.";
        }

        /// <summary>
        /// Prefers the exception's message over the record's text; native stderr records are
        /// skipped.
        /// </summary>
        static List<string> obterErros(PowerShell ps)
        {
            var erros = new List<string>();
            foreach (var registro in ps.Streams.Error)
                if (! ehSaidaDePrograma(registro))
                    erros.Add(registro.Exception?.Message ?? registro.ToString());
            return erros;
        }

        static bool ehSaidaDePrograma(ErrorRecord registro)
        {
            // A null id counts as a real error.
            return registro.FullyQualifiedErrorId?.StartsWith("NativeCommandError", StringComparison.Ordinal) == true;
        }

        static Exception criarExcecaoPowerShell(string mensagem, IList<string> erros)
        {
            return new InvalidOperationException(mensagem + " Detalhes: " + String.Join(" | ", erros));
        }
    }
}
