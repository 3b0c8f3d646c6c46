/*
 * Decrypts a configuration file using a private key and its password through a PowerShell helper
 * script. Success is the helper's own true: an output file left there from before proves nothing.
 */
using System;
using System.Management.Automation;
using System.Diagnostics;
using System.IO;

namespace SelsaTro.CasosDeUso.ArquivoDeConfiguracao
{
    public class DecriptografarUsandoChavePrivada
    {

        public bool decriptografar(string enderecoArquivoCriptografado, string enderecoScriptEncryptUtils, string enderecoArquivoDecriptografado, string enderecoChavePrivada, string senhaChavePrivada)
        {
            using (PowerShell ps = PowerShell.Create())
            {
                // Dot-sourcing keeps the script's functions in this instance's runspace so the
                // following command can call them.
                ps.AddScript("if ($env:OS -eq 'Windows_NT') { Set-ExecutionPolicy Bypass -Scope Process -Force }; . " + literalPowerShell(enderecoScriptEncryptUtils)).Invoke();
                ps.Commands.Clear();
                ps.AddCommand("mu.decriptografarArquivoConfiguracaoUsandoChavePrivada")
                    .AddParameter("enderecoArquivoCriptografado", enderecoArquivoCriptografado)
                    .AddParameter("enderecoArquivoDecriptografado", enderecoArquivoDecriptografado)
                    .AddParameter("enderecoChavePrivada", enderecoChavePrivada)
                    .AddParameter("senhaChavePrivada", senhaChavePrivada);
                var resultado = ps.Invoke();
                return resultado.Count > 0 && resultado[0].BaseObject is bool decriptografado && decriptografado;
            }
        }

        private static string literalPowerShell(string valor)
        {
            if (valor == null)
            {
                return "''";
            }
            return "'" + valor.Replace("'", "''") + "'";
        }
    }
}
