/*
 * Encrypts the plain configuration file into its two encrypted forms through the EncryptUtils
 * script: "<file>.enc" with the password, which the program opens, and "<file>.encm" with the
 * public key, which only the private key opens. When excluirArquivoLimpo is set the plain file is
 * removed afterwards, so the next start finds only the encrypted file and asks for the password.
 */
using System.IO;
using System.Management.Automation;

namespace SelsaTro.CasosDeUso.ArquivoDeConfiguracao
{
    public class CriptografarArquivoConfiguracao
    {
        public void criptografar(string enderecoArquivoConfiguracao, string enderecoScriptEncryptUtils, string senha, string enderecoChavePublica, bool excluirArquivoLimpo)
        {
            using (PowerShell ps = PowerShell.Create())
            {
                ps.AddScript(SessaoPowerShellConfiguracoes.comandoCarregarScript(enderecoScriptEncryptUtils)).Invoke();
                SessaoPowerShellConfiguracoes.verificarErros(ps, "Carregar " + enderecoScriptEncryptUtils);
                ps.Commands.Clear();
                ps.AddCommand("mu.criptografarArquivoConfiguracaoUsandoSenha")
                    .AddParameter("enderecoArquivo", enderecoArquivoConfiguracao)
                    .AddParameter("enderecoArquivoCriptografado", enderecoArquivoConfiguracao + ".enc")
                    .AddParameter("senha", senha)
                    .AddStatement()
                    .AddCommand("mu.criptografarArquivoConfiguracaoUsandoChavePublica")
                    .AddParameter("enderecoArquivo", enderecoArquivoConfiguracao)
                    .AddParameter("enderecoArquivoCriptografado", enderecoArquivoConfiguracao + ".encm")
                    .AddParameter("enderecoChavePublica", enderecoChavePublica)
                    .Invoke();
                SessaoPowerShellConfiguracoes.verificarErros(ps, "Criptografar " + enderecoArquivoConfiguracao);
            }
            if (excluirArquivoLimpo)
            {
                File.Delete(enderecoArquivoConfiguracao);
            }
        }
    }
}
