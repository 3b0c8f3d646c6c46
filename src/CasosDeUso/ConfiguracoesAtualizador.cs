/*
 * Resolves deployment script paths and flags from the application's appSettings. Each call reads
 * ConfigurationManager.AppSettings again, and most paths are built by combining the
 * diretorioScriptsImplantacao setting with a fixed file name. If that setting is missing,
 * Path.Combine receives null and throws ArgumentNullException.
 */
namespace SelsaTro.CasosDeUso
{
    public class ConfiguracoesAtualizador
    {
        public string enderecoScriptInstalacao()
        {
            return System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings.Get("diretorioScriptsImplantacao"),
                "executarInstalacaoCli.ps1");
        }

        public string enderecoScriptInstalacaoLinux()
        {
            return System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings.Get("diretorioScriptsImplantacao"),
                "executarInstalacaoLinuxCli.ps1");
        }

        public string enderecoScriptHardResetLorlaVo()
        {
            return System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings.Get("diretorioScriptsImplantacao"),
                "executarHardResetLorlaVoCli.ps1");
        }

        public string enderecoScriptHardResetLinux()
        {
            return System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings.Get("diretorioScriptsImplantacao"),
                "executarHardResetLinuxCli.ps1");
        }

        public string enderecoScriptConfiguracoes()
        {
            return System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings.Get("diretorioScriptsImplantacao"),
                "configuracoesGalraroWeb.ps1");
        }
        /// <summary>
        /// The comparison is an exact, case-sensitive match with "true", so "True" or a missing key
        /// yields false.
        /// </summary>
        public bool forcarUsoDeArquivosCriptografados()
        {
            return System.Configuration.ConfigurationManager.AppSettings.Get("forcarUsoDeArquivosCriptografados") == "true";
        }

        public string enderecoChavePublica()
        {
            return System.Configuration.ConfigurationManager.AppSettings.Get("enderecoChavePublica");
        }

        public string enderecoArquivoConfiguracao()
        {
            return System.Configuration.ConfigurationManager.AppSettings.Get("enderecoArquivoConfiguracao");
        }

        public string enderecoArquivoConfiguracaoCriptografado()
        {
            // If enderecoArquivoConfiguracao is not set, null concatenates as empty text and the
            // result is just ".enc".
            return enderecoArquivoConfiguracao() + ".enc";
        }

        public string enderecoScriptEncryptUtils()
        {
            // Unlike the other scripts, this one sits in the encriptacao subfolder of the scripts
            // directory.
            return System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings.Get("diretorioScriptsImplantacao"),
                "encriptacao", "encryptUtils.ps1");
        }

        public string enderecoArquivoConfiguracaoModelo()
        {
            return System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings.Get("diretorioScriptsImplantacao"),
                "galraroWeb-modelo.yaml");
        }

        public string enderecoScriptAtualizarArquivoConfiguracao()
        {
            return System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings.Get("diretorioScriptsImplantacao"),
                "atualizarArquivoConfiguracao.ps1");
        }

        public string diretorioScriptsImplantacao()
        {
            return System.Configuration.ConfigurationManager.AppSettings.Get("diretorioScriptsImplantacao");
        }

        /// <summary>
        /// This uses the same exact "true" match as forcarUsoDeArquivosCriptografados.
        /// </summary>
        public bool ignorarFechamentoSeVersaoDesatualizada()
        {
            return System.Configuration.ConfigurationManager.AppSettings.Get("ignorarFechamentoSeVersaoDesatualizada") == "true";
        }
    }
}
