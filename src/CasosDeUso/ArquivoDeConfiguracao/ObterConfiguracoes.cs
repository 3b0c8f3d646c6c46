/*
 * Reads the installation configuration into the PSObject tree the pages work on, through the
 * configuration script's mu.lerArquivoConfiguracao in the session SessaoPowerShellConfiguracoes
 * keeps. The script picks the file: the plain one when it exists or no password is given,
 * otherwise the ".enc" copy decrypted with the password. obter throws on failure, while
 * obterComDiagnostico returns the failure, and whether the password was the cause, in its result.
 */
using System;
using System.Collections;
using System.Management.Automation;
using System.Security.Cryptography;

namespace SelsaTro.CasosDeUso.ArquivoDeConfiguracao
{
    public class ResultadoObterConfiguracoes
    {
        public bool Sucesso { get; set; }
        public PSObject Configuracoes { get; set; }
        public string Diagnostico { get; set; }
        public string EnderecoArquivoConfiguracao { get; set; }
        /// <summary>O arquivo criptografado existe e a senha informada não o decifra.</summary>
        public bool SenhaInvalida { get; set; }
    }

    public class ObterConfiguracoes
    {
        public PSObject obter(string enderecoScriptConfiguracoes, string enderecoArquivoConfiguracao, string senha)
        {
            var saida = SessaoPowerShellConfiguracoes.Executar(enderecoScriptConfiguracoes, "mu.lerArquivoConfiguracao",
                new Hashtable { { "enderecoArquivoConfiguracao", enderecoArquivoConfiguracao }, { "senha", senha } });
            if (saida.Count != 1 || !(saida[0].BaseObject is PSCustomObject))
            {
                throw new Exception("O arquivo de configuração " + enderecoArquivoConfiguracao + " não contém um objeto de configurações.");
            }
            return saida[0];
        }

        public ResultadoObterConfiguracoes obterComDiagnostico(string enderecoScriptConfiguracoes, string enderecoArquivoConfiguracao, string senha)
        {
            var resultado = new ResultadoObterConfiguracoes { EnderecoArquivoConfiguracao = enderecoArquivoConfiguracao };
            try
            {
                resultado.Configuracoes = obter(enderecoScriptConfiguracoes, enderecoArquivoConfiguracao, senha);
                resultado.Sucesso = true;
            }
            catch (Exception exception)
            {
                // The script throws a CryptographicException when the password does not decrypt
                // the file; PowerShell hands it on as the inner exception or in the error record.
                resultado.SenhaInvalida = exception.InnerException is CryptographicException
                    || (exception as IContainsErrorRecord)?.ErrorRecord?.Exception is CryptographicException;
                // Records only whether a password was supplied, never its value.
                resultado.Diagnostico = "Falha ao ler o arquivo de configuração. arquivo=\"" + enderecoArquivoConfiguracao + "\"; " +
                    "script=\"" + enderecoScriptConfiguracoes + "\"; " +
                    string.Format("senhaInformada={0}; senhaInvalida={1}; ", senha != null, resultado.SenhaInvalida) +
                    ObterStackTraceCompleta.Obter(exception);
            }
            return resultado;
        }
    }
}
