using System.Security.Cryptography;
using System.Text;

namespace SelsaTro.Comum
{
    public static class Sha256Helper
    {
        /// <summary>
        /// Gera um hash SHA-256 aleatório para ser usado como JWT_SECRET.
        /// O processo utiliza RNGCryptoServiceProvider (criptograficamente seguro).
        /// </summary>
        public static string GerarSha256Aleatorio()
        {
            // 1. Gera 32 bytes aleatórios (equivalente aos 64 hex do bash)
            var randomBytes = new byte[32];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(randomBytes);
            }

            // 2. Faz o hash SHA-256 desses bytes
            using (var sha256 = SHA256.Create())
            {
                var hashBytes = sha256.ComputeHash(randomBytes);
                return BytesParaHex(hashBytes);
            }
        }

        private static string BytesParaHex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }
    }
}
