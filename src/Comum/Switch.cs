/*
 * Builds an ordered list of condition/result pairs and evaluates it like a switch expression.
 * Every Case and Default overload appends one pair and returns the same instance for chaining.
 * Executar then tests the conditions in insertion order and runs only the first match's result.
 */
using System;
using System.Collections.Generic;

namespace SelsaTro.Comum
{
    public class Switch<T>
    {
        public List<(Func<bool> Caso, Func<T> Executar)> Casos { get; set; }
        public Switch()
        {
            Casos = new List<(Func<bool> Caso, Func<T> Executar)>();
        }

        public Switch<T> Case(Func<bool> condicao, Func<T> resultado)
        {
            Casos.Add((condicao, resultado));
            return this;
        }

        public Switch<T> Case(Func<bool> condicao, T resultado)
        {
            return Case(condicao, () => resultado);
        }

        /// <summary>
        /// The caller evaluates the bool before the call, so the case is decided at registration,
        /// not at Executar.
        /// </summary>
        public Switch<T> Case(bool condicao, Func<T> resultado)
        {
            return Case(() => condicao, resultado);
        }

        public Switch<T> Case(bool condicao, T resultado)
        {
            return Case(() => condicao, () => resultado);
        }

        public Switch<T> Default(Func<T> resultado)
        {
            // Default is an always-true case, so any case added after it is never reached.
            Casos.Add((() => true, resultado));
            return this;
        }

        public Switch<T> Default(T resultado)
        {
            return Default(() => resultado);
        }

        public T Executar()
        {
            foreach (var caso in Casos)
            {
                if (caso.Caso())
                    return caso.Executar();
            }

            // Reached when there is no Default and no condition holds, including with an empty
            // list.
            throw new NenhumCasoSatisfeitoSwitchException();
        }
    }
}
