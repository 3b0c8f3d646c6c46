/*
 * Lets any value be passed into a function or action in a call chain, so x.Pipe(f) is the same as
 * f(x).
 */
using System;

namespace SelsaTro
{
    public static class FunctionalExtensions
    {
        public static R Pipe<A, R>(this A value, Func<A, R> fn)
            => fn(value);

        public static void Pipe<A>(this A value, Action<A> action)
            => action(value);
    }
}
