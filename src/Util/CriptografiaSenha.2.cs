/*
 * Criptografar prefixes {NOVA} and shifts every character up by one code unit, so ab becomes
 * |OPWB~bc; Descriptografar shifts back and removes every {NOVA} occurrence.
 */
using System;
using System.Linq;

namespace SelsaTro.Util
{
    public class CriptografiaSenha
    {
        public static string Criptografar(string senha)
        {
            var senhaProcessar = "{NOVA}" + senha;
            return senhaProcessar
                .ToCharArray()
                .Aggregate("", (acc,cur)=> acc + ((char)(cur +1)).ToString());
        }
        public static string Descriptografar(string senhaCriptografada)
        {
            return senhaCriptografada
                .ToCharArray()
                .Aggregate("", (acc, cur) => acc + ((char)(cur - 1)).ToString())
                .Replace("{NOVA}", "");
        }
    }
}
