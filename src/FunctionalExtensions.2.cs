using System;

namespace SelsaTro
{
    public static class FunctionalExtensions
    {

        /// <summary>
        /// Pega o resultado da expressão para que expressões lambda aninhadas sejam mais fácil de ler.
        /// Siga este exemplo:
        /// Antes:
        /// worker.DoWork += (s, args) => {
        ///     var result = MyMethod();
        ///     Processa(result);    
        /// };
        ///     
        /// Depois:
        /// worker.DoWork += (s, args) => MyMethod()
        ///     .Pipe(result => Processa(result));
        ///     
        /// <paramref name="fn"/>
        /// </summary>
        public static R Pipe<A, R>(this A value, Func<A, R> fn)
        {
            return fn(value);
        }

		public static void Pipe<A>(this A value, Action<A> action)
        {
            action(value);
        }

    }
}
