using System;

namespace SelsaTro.Comum
{
    /// <summary>
    /// Classe que contém as extensões para a programação funcional no projeto.
    /// </summary>
    public static class FunctionalExtensions
    {
        /// <summary>
        /// Extensão que permite a passagem de valores para uma função.
        /// Esta extensão permite que você realize, duas ou mais funções diferentes, 
        /// em um mesmo valor. A saída de cada função é a entrada da próxima função.
        /// A ordem de execução das funções será a ordem de sua inserção na extensão.
        /// </summary>
        /// <typeparam name="A">Generic Type 1</typeparam>
        /// <typeparam name="R">Generic Type 2</typeparam>
        /// <param name="value">Valor a ser inserido na primeira função</param>
        /// <param name="fn">Estrutura da função em formato lambda. Está função dever receber no parametro
        /// a saída da função aterior, a ultima função dever ser o valor de retorno da extensão.</param>
        /// <returns>Retorna o retorno a última função executada</returns>
        public static R Pipe<A, R>(this A value, Func<A, R> fn)
        {
            return fn(value);
        }
    }
}
