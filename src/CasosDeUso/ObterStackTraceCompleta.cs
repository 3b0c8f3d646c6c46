/*
 * Builds one text block for an exception chain, with one line per exception giving its type,
 * message and stack trace, outermost first. The chain is counted first and entries are numbered
 * downward, so with two nested exceptions the outer one is Excecao 2 and the inner one Excecao 1.
 */
using System;

namespace SelsaTro.CasosDeUso
{
    public class ObterStackTraceCompleta
    {
        public static string Obter(Exception exception)
        {
            return ObterLogParaExcecao(exception, CalcularTamanhoStackTrace(exception, 1));
        }

        private static string ObterLogParaExcecao(Exception exception, int indiceExcecao)
        {
            // Recursion stops at null or at an exception that is its own InnerException.
            if (exception == null || exception.InnerException == exception)
            {
                return "";
            }

            return $"Excecao {indiceExcecao} {exception.GetType()} : {exception.Message} {exception.StackTrace}\n" + ObterLogParaExcecao(exception.InnerException, indiceExcecao - 1);
        }

        private static int CalcularTamanhoStackTrace(Exception exception, int indiceExcecao)
        {
            if (exception == null || exception.InnerException == exception)
            {
                return indiceExcecao - 1;
            }
            return CalcularTamanhoStackTrace(exception.InnerException, indiceExcecao + 1);
        }
    }
}
