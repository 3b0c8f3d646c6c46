using System;

namespace SelsaTro.Comum
{
    public class ObterStackTraceCompleta
    {

        /// <summary>
        /// Obter o StackTrace total de uma excessão. 
        /// Muitas vezes as excessões vem com stackTrace incompletos. Esta classe resolve este
        /// problema! O StackTrace completo das InnerExceptions.
        /// </summary>
        /// <param name="exception">Excessão para extrair o stackTrace completo</param>
        /// <returns></returns>
        public static string Obter(Exception exception)
        {
            return ObterLogParaExcecao(exception, CalcularTamanhoStackTrace(exception, 1));
        }

        /// <summary>
        /// Método recursivo que executa o processo inverso ao método CalcularTamanhoStackTrace.
        /// Exibe os dados omitido pelo método CalcularTamanhoStackTrace em forma de string.
        /// Uma string contendo os dados da excessão em todas as camadas do perante.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="indiceExcecao"></param>
        /// <returns></returns>
        private static string ObterLogParaExcecao(Exception exception, int indiceExcecao)
        {
            if (exception == null || exception.InnerException == exception)
                return "";
            else
            {
                string logAtual = $"Excecao {indiceExcecao} => Tipo: {exception.GetType().FullName}, Mensagem: {exception.Message}, StackTrace: {exception.StackTrace}\n";
                return logAtual + ObterLogParaExcecao(exception.InnerException, (indiceExcecao - 1));
            }
        }

        /// <summary>
        /// Método usado recursivo. 
        /// Calcula o tamanho do stackTrace total.
        /// Necessário para calcular o indice da máxima quantidade de InnerExceptions.
        /// </summary>
        /// <param name="ex">Excessão para calcular o tamanho total da stackTrace</param>
        /// <param name="indiceExcecao">Contador para a sequência da quantidade de excessões</param>
        /// <returns></returns>
        private static int CalcularTamanhoStackTrace(Exception exception, int indiceExcecao)
        {
            if (exception == null || exception.InnerException == exception)
                return indiceExcecao - 1;
            else
            {
                return CalcularTamanhoStackTrace(exception.InnerException, indiceExcecao + 1);
            }
        }

    }
}
