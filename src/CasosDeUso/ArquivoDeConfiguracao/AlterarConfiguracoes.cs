/*
 * Writes the configuration tree back through the configuration script's mu.salvarArquivoConfiguracao,
 * which saves the plain YAML file. With a password, or when encrypted files are mandatory, the
 * plain file then gives way to its encrypted forms, so the next start asks for the password again.
 */
using System.Collections;
using System.Management.Automation;

namespace SelsaTro.CasosDeUso.ArquivoDeConfiguracao
{
    public class AlterarConfiguracoes
    {
        public void salvar(string enderecoArquivoConfiguracao, string enderecoScriptConfiguracoes, PSObject configuracoes, string senha, string enderecoChavePublica, bool forcarCriptografia)
        {
            SessaoPowerShellConfiguracoes.Executar(enderecoScriptConfiguracoes, "mu.salvarArquivoConfiguracao",
                new Hashtable { { "enderecoArquivoConfiguracao", enderecoArquivoConfiguracao }, { "configuracoes", configuracoes } });
            if (senha != null || forcarCriptografia)
            {
                new CriptografarArquivoConfiguracao().criptografar(enderecoArquivoConfiguracao,
                    new ConfiguracoesAtualizador().enderecoScriptEncryptUtils(), senha, enderecoChavePublica, true);
            }
        }
    }
}
