/*
 * Converts bytes to and from unpadded URL-safe Base64, where - and _ replace + and /.
 */
using System;

namespace SelsaTro.Comum
{
    public static class B64Url
    {
        public static string Encode(byte[] input)
        {
            return Convert.ToBase64String(input)
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');
        }

        public static byte[] Decode(string input)
        {
            var s = input.Replace('-', '+').Replace('_', '/');
            // Restores padding from the length: AQ, length 2, becomes AQ==; a length of 1 mod 4
            // gets none, and FromBase64String rejects it.
            switch (s.Length % 4)
            {
                case 2: s += "=="; break;
                case 3: s += "="; break;
            }
            return Convert.FromBase64String(s);
        }
    }
}
