/*
 * Runs an installation PowerShell script in a new in-process PowerShell instance, passes every
 * stream record to LogEmitido subscribers, and raises Concluido once the try block is entered,
 * whatever the outcome. The process-scope execution policy is set first and its errors are
 * checked. Commands and the error stream are then cleared so the install step is judged on its
 * own. The script is called through a small wrapper that splats a hashtable of named parameters
 * and turns a nonzero LASTEXITCODE into a terminating error. Failures go to subscribers as a short
 * message and to the log file with the full stack trace, then are rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using System.Text.RegularExpressions;
using System.Threading;
using SelsaTro.Comum;

namespace SelsaTro.CasosDeUso
{
    public class ExecutarScriptInstalacao : IExecutarScriptInstalacao
    {
        private const string scriptInvocacao =
            "param($caminho, $parametros) " +
            "$global:LASTEXITCODE = 0; " +
            "& $caminho @parametros; " +
            "if ($LASTEXITCODE -ne 0) { " +
            "throw \"Script de instalacao retornou codigo $LASTEXITCODE\" }";

        public event Action<string> LogEmitido;

        public event Action Concluido;

        /// <summary>
        /// Reads the record at e.Index from the collection that raised the event and forwards its
        /// string form. A null conversion becomes an empty string.
        /// </summary>
        void LogMessage<T>(object sender, DataAddedEventArgs e)
        {
            var stream = sender as PSDataCollection<T>;
            T item = stream[e.Index];
            LogEmitido?.Invoke(Convert.ToString(item) ?? "");
        }

        public void executar(
            string enderecoScriptInstalacao,
            string enderecoArquivoConfiguracao,
            string enderecoChavePublica,
            string senha)
        {
            // This check runs before the try block, so on this path the file log is written but
            // Concluido is not raised.
            if (!File.Exists(enderecoScriptInstalacao))
            {
                var excecao = new FileNotFoundException(
                    "Script de instalação não encontrado: " + enderecoScriptInstalacao,
                    enderecoScriptInstalacao);
                GravarLog.LogToFile("Falha ao executar instalação. " + ObterStackTraceCompleta.Obter(excecao));
                throw excecao;
            }

            using (var ps = PowerShell.Create())
            {
                // Handlers are attached before any Invoke, so records from the execution-policy
                // step are forwarded too. Error records reach LogEmitido as they arrive,
                // independently of obterErros.
                ps.Streams.Information.DataAdded += LogMessage<InformationRecord>;
                ps.Streams.Progress.DataAdded += LogMessage<ProgressRecord>;
                ps.Streams.Warning.DataAdded += LogMessage<WarningRecord>;
                ps.Streams.Error.DataAdded += LogMessage<ErrorRecord>;
                ps.Streams.Verbose.DataAdded += LogMessage<VerboseRecord>;
                ps.Streams.Debug.DataAdded += LogMessage<DebugRecord>;

                try
                {
                    ps.AddScript("Set-ExecutionPolicy Unrestricted -Scope Process -Force").Invoke();
                    var erros = obterErros(ps);
                    if (erros.Count > 0)
                        throw criarExcecaoPowerShell(
                            "Não foi possível configurar a política de execução do PowerShell.",
                            erros);

                    // Without these clears, the next Invoke would rerun Set-ExecutionPolicy and
                    // the error check would count its errors again.
                    ps.Commands.Clear();
                    ps.Streams.Error.Clear();

                    var parametros = new Hashtable
                    {
                        ["enderecoArquivoConfiguracao"] = enderecoArquivoConfiguracao,
                        ["suprimirConfirmacoes"] = true
                    };
                    // Password and public key are only added when non-null, so the script sees
                    // them as not passed at all. suprimirConfirmacoes is always true.
                    if (senha != null)
                        parametros.Add("senha", senha);
                    if (enderecoChavePublica != null)
                        parametros.Add("enderecoChavePublica", enderecoChavePublica);

                    ps.AddScript(scriptInvocacao)
                        .AddParameter("caminho", enderecoScriptInstalacao)
                        .AddParameter("parametros", parametros);
                    // Only whether a password or key was given is logged, never the password
                    // itself.
                    LogEmitido?.Invoke(
                        "Executando instalação. " +
                        "script=\"" + enderecoScriptInstalacao + "\"; " +
                        "arquivo=\"" + enderecoArquivoConfiguracao + "\"; " +
                        $"senhaInformada={senha != null}; " +
                        $"chavePublicaInformada={enderecoChavePublica != null}");

                    // A throw from the wrapper surfaces here as an exception. Non-terminating
                    // errors stay in the error stream and are checked next.
                    ps.Invoke();
                    var errosEscrita = obterErros(ps);
                    if (errosEscrita.Count > 0)
                        throw criarExcecaoPowerShell("O script de instalação terminou com erros.", errosEscrita);
                    return;
                }
                catch (ThreadAbortException)
                {
                    // A thread abort is passed on without logging, but finally still raises
                    // Concluido.
                    throw;
                }
                catch (Exception excecao)
                {
                    var detalhes = ObterStackTraceCompleta.Obter(excecao);
                    LogEmitido?.Invoke("Falha ao executar instalação: " + obterMensagemCurta(excecao));
                    GravarLog.LogToFile(
                        "Falha ao executar instalação. " +
                        "script=\"" + enderecoScriptInstalacao + "\"; " +
                        "arquivo=\"" + enderecoArquivoConfiguracao + "\"; " +
                        $"senhaInformada={senha != null}; detalhes={detalhes}");
                    // The bare throw keeps the original stack trace for the caller.
                    throw;
                }
                finally
                {
                    Concluido?.Invoke();
                }
            }
        }

        /// <summary>
        /// Walks the exception chain from the outermost exception inward and returns the first
        /// usable message. Blank messages and the wrapper's exit-code message are skipped, and a
        /// leading code prefix is stripped, so "E12 - Falha ao copiar" becomes "Falha ao copiar".
        /// If nothing qualifies, a generic message is returned.
        /// </summary>
        static string obterMensagemCurta(Exception excecao)
        {
            for (var atual = excecao; atual != null; atual = atual.InnerException)
            {
                var mensagem = atual.Message?.Trim();
                if (string.IsNullOrWhiteSpace(mensagem))
                    continue;
                if (Regex.IsMatch(
                    mensagem,
                    @"^Script de instalacao retornou codigo \d+$",
                    RegexOptions.IgnoreCase))
                    continue;

                return Regex.Replace(mensagem, @"^E\d+\s*-\s*", "", RegexOptions.IgnoreCase);
            }

            return "A instalação terminou com erro. Consulte as mensagens anteriores para identificar as etapas que falharam.";
        }

        static List<string> obterErros(PowerShell ps)
        {
            var erros = new List<string>();
            foreach (var erro in ps.Streams.Error)
            {
                string identificador = erro.FullyQualifiedErrorId ?? "";
                // Records whose id starts with NativeCommandError are not counted as failures
                // here. They still reached subscribers through the Error handler.
                if (identificador.StartsWith("NativeCommandError"))
                    continue;

                // The exception message is preferred, and the record's own text is used when there
                // is no exception.
                erros.Add(erro.Exception?.Message ?? erro.ToString());
            }

            return erros;
        }

        static Exception criarExcecaoPowerShell(string mensagem, IList<string> erros)
        {
            // For example, errors ["a","b"] produce "<mensagem> Detalhes: a | b".
            return new InvalidOperationException(mensagem + " Detalhes: " + string.Join(" | ", erros));
        }
    }
}
