/*
 * Decrypts a configuration file with a password through a PowerShell helper script, checking each
 * stage and recording why it failed. Both input files are checked first. Then the script is
 * dot-sourced and its decrypt function runs in the same PowerShell instance, with errors from each
 * step gathered into one list. Every failure goes through Falhar, which stores a user-facing
 * message and a log diagnostic in the two properties and writes the diagnostic to the log.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Management.Automation;

namespace SelsaTro.CasosDeUso.ArquivoDeConfiguracao
{
    public class DecriptografarUsandoSenha
    {
        /// <summary>
        /// Both properties are reset at the start of each call and set only by Falhar. After a
        /// successful call they are null, and after a failed one they describe only that call.
        /// </summary>
        public string UltimaMensagem { get; private set; }
        public string UltimoDiagnostico { get; private set; }

        public bool decriptografar(string enderecoArquivoCriptografado, string enderecoScriptEncryptUtils, string enderecoArquivoDecriptografado, string senha)
        {
            UltimaMensagem = null;
            UltimoDiagnostico = null;
            var erros = new List<string>();

            if (!File.Exists(enderecoArquivoCriptografado))
            {
                return Falhar(
                    "Arquivo criptografado não encontrado: " + enderecoArquivoCriptografado,
                    "Arquivo criptografado não encontrado: " + enderecoArquivoCriptografado);
            }

            // File.Exists is false for a null path, so a null script path also stops here and
            // never reaches literalPowerShell, which calls Replace on its argument.
            if (!File.Exists(enderecoScriptEncryptUtils))
            {
                return Falhar(
                    "Script de descriptografia não encontrado: " + enderecoScriptEncryptUtils,
                    "Script de descriptografia não encontrado: " + enderecoScriptEncryptUtils);
            }

            using (PowerShell ps = PowerShell.Create())
            {
                try
                {
                    ps.AddScript("if ($env:OS -eq 'Windows_NT') { Set-ExecutionPolicy Bypass -Scope Process -Force }; . " + literalPowerShell(enderecoScriptEncryptUtils)).Invoke();
                    // Non-terminating errors written while loading the script do not throw, so the
                    // error stream is read explicitly, and any entry aborts before the function is
                    // called.
                    adicionarErros(erros, ps, "Carregar script de criptografia");

                    if (erros.Count > 0)
                    {
                        return Falhar(
                            "Não foi possível carregar o script de descriptografia. Consulte o log.",
                            montarDiagnostico(enderecoArquivoCriptografado, enderecoArquivoDecriptografado, senha, erros));
                    }

                    // Removes the dot-source script so the next Invoke runs only the decrypt
                    // function, whose definition stays in the runspace.
                    ps.Commands.Clear();
                    ps.AddCommand("mu.decriptografarArquivoConfiguracaoUsandoSenha")
                        .AddParameter("enderecoArquivoCriptografado", enderecoArquivoCriptografado)
                        .AddParameter("enderecoArquivoDecriptografado", enderecoArquivoDecriptografado)
                        .AddParameter("senha", senha);
                    Collection<PSObject> resultado = ps.Invoke();
                    adicionarErros(erros, ps, "Executar mu.decriptografarArquivoConfiguracaoUsandoSenha");

                    if (erros.Count > 0)
                    {
                        return Falhar(
                            "Ocorreu um erro técnico ao descriptografar o arquivo. Consulte o log.",
                            montarDiagnostico(enderecoArquivoCriptografado, enderecoArquivoDecriptografado, senha, erros));
                    }

                    // Success needs both a boolean true as the first output object and the output
                    // file on disk. A string "True", an empty output, or a true without the file
                    // all count as a password that did not decrypt.
                    if (!(resultado.Count > 0 && resultado[0].BaseObject is true) || !File.Exists(enderecoArquivoDecriptografado))
                    {
                        return Falhar(
                            "A senha informada não descriptografou o arquivo de configuração.",
                            montarDiagnostico(enderecoArquivoCriptografado, enderecoArquivoDecriptografado, senha, new[] { "A função de descriptografia retornou falso ou não criou o arquivo de saída." }));
                    }

                    return true;
                }
                catch (Exception exception)
                {
                    // Exceptions thrown by Invoke, such as terminating script errors, are kept
                    // with the full stack trace text rather than the message alone.
                    erros.Add("Exceção ao executar PowerShell: " + ObterStackTraceCompleta.Obter(exception));
                    return Falhar(
                        "Ocorreu uma exceção ao descriptografar o arquivo. Consulte o log.",
                        montarDiagnostico(enderecoArquivoCriptografado, enderecoArquivoDecriptografado, senha, erros));
                }
            }
        }

        private bool Falhar(string mensagem, string diagnostico)
        {
            UltimaMensagem = mensagem;
            UltimoDiagnostico = diagnostico;
            GravarLog.LogToFile("Falha ao descriptografar arquivo de configuração. " + diagnostico);
            return false;
        }

        private static void adicionarErros(List<string> erros, PowerShell ps, string etapa)
        {
            foreach (ErrorRecord errorRecord in ps.Streams.Error)
            {
                string detalhe = errorRecord.Exception?.Message ?? errorRecord.ToString();
                erros.Add(etapa + ": " + detalhe);
            }
        }

        private static string montarDiagnostico(string enderecoArquivoCriptografado, string enderecoArquivoDecriptografado, string senha, IList<string> erros)
        {
            // Records only whether a password was supplied (True or False), never its value, so
            // the logged diagnostic does not contain it.
            return
                "arquivoCriptografado=\"" + enderecoArquivoCriptografado + "\"; " +
                "arquivoSaida=\"" + enderecoArquivoDecriptografado + "\"; " +
                string.Format("senhaInformada={0}; ", senha != null) +
                "erros=" + string.Join(" | ", erros);
        }

        private static string literalPowerShell(string valor)
        {
            return "'" + valor.Replace("'", "''") + "'";
        }
    }
}
