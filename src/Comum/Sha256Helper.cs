/*
 * Produces a random 64-character lowercase hex string by hashing 32 bytes from a cryptographic
 * random generator with SHA-256.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;

namespace SelsaTro.Comum
{
    /// <summary>
    /// SHA-256 (hex).
    /// </summary>
    public static class Sha256Helper
    {
        /// <summary>
        /// Gera SHA-256 aleatório em hex minúsculo (64 caracteres).
        /// </summary>
        public static string GerarSha256Aleatorio()
        { 
            var randomBytes = new byte[32];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(randomBytes);
            }
            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(randomBytes);
                // SHA-256 always yields 32 bytes, which become 64 hex characters.
                return BytesParaHex(hash);
            }
        }

        private static string BytesParaHex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                // "x2" writes each byte as two lowercase digits, so 0x0A becomes "0a".
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }
    }
}
