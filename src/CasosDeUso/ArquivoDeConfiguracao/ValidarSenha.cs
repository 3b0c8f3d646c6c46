/*
 * Checks, when the settings page loads, that the configuration opens with the password the page
 * holds. The read itself decides: a password that does not decrypt the ".enc" file asks for the
 * password again, a missing file and any other failure end in an error message for the user, and
 * the full diagnostic of the read travels in the result for the log.
 */
using System.IO;

namespace SelsaTro.CasosDeUso.ArquivoDeConfiguracao
{
    public enum TipoResultadoValidacaoConfiguracao
    {
        Sucesso,
        SenhaInvalida,
        ArquivoNaoEncontrado,
        FalhaLeitura
    }

    public class ResultadoValidacaoConfiguracao
    {
        public bool Sucesso { get; set; }
        public TipoResultadoValidacaoConfiguracao Tipo { get; set; }
        public string Mensagem { get; set; }
        public string Diagnostico { get; set; }
        public bool DeveSolicitarSenha { get; set; }
    }

    public class ValidarSenha
    {
        public ResultadoValidacaoConfiguracao validarComDiagnostico(string enderecoScriptConfiguracoes, string enderecoArquivoConfiguracao, string senha)
        {
            ResultadoObterConfiguracoes leitura = new ObterConfiguracoes().obterComDiagnostico(enderecoScriptConfiguracoes, enderecoArquivoConfiguracao, senha);
            if (leitura.Sucesso)
            {
                return new ResultadoValidacaoConfiguracao { Sucesso = true, Tipo = TipoResultadoValidacaoConfiguracao.Sucesso };
            }
            if (leitura.SenhaInvalida)
            {
                return new ResultadoValidacaoConfiguracao
                {
                    Tipo = TipoResultadoValidacaoConfiguracao.SenhaInvalida,
                    Mensagem = "A senha informada não abre o arquivo de configuração. Informe a senha novamente.",
                    Diagnostico = leitura.Diagnostico,
                    DeveSolicitarSenha = true
                };
            }
            if (!File.Exists(enderecoArquivoConfiguracao) && !File.Exists(enderecoArquivoConfiguracao + ".enc"))
            {
                return new ResultadoValidacaoConfiguracao
                {
                    Tipo = TipoResultadoValidacaoConfiguracao.ArquivoNaoEncontrado,
                    Mensagem = "O arquivo de configuração " + enderecoArquivoConfiguracao + " não foi encontrado.",
                    Diagnostico = leitura.Diagnostico
                };
            }
            return new ResultadoValidacaoConfiguracao
            {
                Tipo = TipoResultadoValidacaoConfiguracao.FalhaLeitura,
                Mensagem = montarMensagemFalhaLeitura(leitura),
                Diagnostico = leitura.Diagnostico
            };
        }

        public static string montarMensagemFalhaLeitura(ResultadoObterConfiguracoes resultado)
        {
            return "Não foi possível ler o arquivo de configuração " + resultado.EnderecoArquivoConfiguracao + ". Um log sobre o erro foi gerado.";
        }
    }
}
