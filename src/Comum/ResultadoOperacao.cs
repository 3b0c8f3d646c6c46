using System;

namespace SelsaTro.Comum
{
    /// <summary>
    /// Classe que representa o retorno da execução de uma operação do sistema.
    /// Dado que é retornado para a camada de apresentado sempre que uma operação é
    /// executa, sendo ou não com sucesso.
    /// </summary>
    /// <typeparam name="S"></typeparam>
    public class ResultadoOperacao<S>
    {
        /// <summary>
        /// Status da operação (SUCESSO ou ERRO). O status de SUCESSO simboliza que a operação foi executada sem falhas.
        /// O status de ERRO simboliza que não foi possível executar a operação.
        /// </summary>
        public StatusOperacao Status { get; set; }
        /// <summary>
        /// Dado retornado pela operação.
        /// </summary>
        public S Resultado { get; set; }
        /// <summary>
        /// Descrição do erro ocorrido durante a execução da operação.
        /// </summary>
        public ErroSistema Erro { get; set; }
        /// <summary>
        /// Retorna o objeto da classe ResultadoOperacao no formato de sucesso.
        /// </summary>
        /// <param name="resultado">Dado/Resultado do processamento da operação</param>
        /// <returns>Objeto da classe ResultadoOperacao</returns>
        public static ResultadoOperacao<S> Sucesso(S resultado = default(S))
        {
            return new ResultadoOperacao<S>() { Erro = null, Status = StatusOperacao.SUCESSO, Resultado = resultado };
        }

        /// <summary>
        /// Retorna o objeto da classe ResultadoOperacao no formato de falha.
        /// </summary>
        /// <param name="erro">Erro do processamento da operação</param>
        /// <returns>Objeto da classe ResultadoOperacao</returns>
        public static ResultadoOperacao<S> Falha(ErroSistema erro)
        {
            return new ResultadoOperacao<S>() { Erro = erro, Status = StatusOperacao.ERRO, Resultado = default(S) };
        }

        /// <summary>
        /// Retorna o objeto da classe ResultadoOperacao no formato de erro de validação.
        /// </summary>
        /// <param name="mensagem">Porque a validação foi falha e deve puder ser tratardo</param>
        /// <returns>Objeto da classe ResultadoOperacao no formato de erro de validação.</returns>
        public static ResultadoOperacao<S> ErroValidacao(string mensagem)
        {
            return new ResultadoOperacao<S>() { Status = StatusOperacao.ERRO, Resultado = default(S), Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = mensagem } };
        }         

        /// <summary>
        /// Extensão representa a função de retornar o valor encapsulado de uma retorno de uma operação execuata com sucesso.
        /// Caso a operação resulte falha a execução é intrrompida com uma excessão.
        /// </summary>
        /// <returns>Retorna o resutado da opração, caso ela tenha executado com sucesso</returns>
        public S ObterResultadoOuLancar()
        {
            if (Status == StatusOperacao.ERRO)
            {
                throw new Exception(Erro.ToString());
            }

            return Resultado;
        }
    }
}
