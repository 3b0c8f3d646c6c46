using System;

namespace SelsaTro.Comum
{
    /// <summary>
    /// Sistemas em que é usado desenvolvimento funcional somente, faz sentido o
    /// uso desta classe.
    /// O uso desta classe garante um retorno de uma função que não espera uma Exception,
    /// com a descrição completa do erro registrada no log.
    /// </summary>
    public class ObterResultadoOperacaoParaExcecao<T>
    {
        /// <summary>
        /// Obter a ResultadoOperacao no formato padrão de erro inesperado, para Exceptions
        /// que acontecem por baixo das threads.
        /// O Sistema retorna uma objeto da classe ResultadoOperacao para qualquer problema,
        /// até se não ocorrer erro em qualquer nível do sistema. Com toda a descrição do problema 
        /// ocorrido.
        /// </summary>
        /// <param name="ex">Exception a ser tratada e encapsulada</param>
        /// <returns>Retorna a instância da classe ResultadoOperacao com o erro no formato padrão</returns>
        public static ResultadoOperacao<T> Obter(Exception ex)
        {
            var retorno = new ResultadoOperacao<T>()
            {
                Status = StatusOperacao.ERRO,
                Resultado = default(T),
                Erro = new ErroSistema()
                {
                    CodigoErro = "E0000",
                    Mensagem = ObterStackTraceCompleta.Obter(ex)
                }
            };

            var log = new Log("ObterResultadoOperacaoParaExcecao");
            log.Error("Erro insperado");
            log.Error(retorno.Erro.ToString());

            return retorno;
        }        
    }
}
