/*
 * Turns any exception into a failed ResultadoOperacao with code E0000 and the whole
 * inner-exception chain as its message. It appends two error lines to the daily log before
 * returning it.
 */
using System;

namespace SelsaTro.Comum
{
    public class ObterResultadoOperacaoParaExcecao<T>
    {
        public static ResultadoOperacao<T> Obter(Exception ex)
        {
            var resultadoErro = new ResultadoOperacao<T>
            {
                Status = StatusOperacao.ERRO,
                Resultado = default(T),
                Erro = new ErroSistema()
                {
                    CodigoErro = "E0000",
                    Mensagem = ObterStackTraceCompleta.Obter(ex)
                }
            };

            var logger = new Log("ObterResultadoOperacaoParaExcecao");
            logger.Error("Erro insperado");
            logger.Error(resultadoErro.Erro.ToString());

            return resultadoErro;
        }


    }
}
