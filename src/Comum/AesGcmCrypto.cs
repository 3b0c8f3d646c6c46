/*
 * Encrypts and decrypts with AES in GCM mode through BouncyCastle, with a 128-bit tag and no
 * associated data. Encrypt draws a fresh random 12-byte IV on each call and returns IV, ciphertext
 * and tag joined together, encoded with B64Url. Decrypt reverses that layout, passes ciphertext
 * followed by tag to GCM, and turns a tag mismatch into a CryptographicException.
 */
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace SelsaTro.Comum
{
    /// <summary>
    /// AES-256-GCM.
    /// Formato do blob: IV (12) || ciphertext || authTag (16), codificado em Base64 URL-safe.
    /// </summary>
    public static class AesGcmCrypto
    {
        /// <summary>
        /// Criptografa o plaintext (UTF-8) e retorna o blob em Base64 URL-safe.
        /// </summary>
        public static string Encrypt(byte[] plaintextUtf8, byte[] aesKey)
        {
            using (var rng = RandomNumberGenerator.Create())
            {
                var iv = new byte[12];
                // A new random IV per call keeps repeated encryptions under one key from reusing a
                // nonce.
                rng.GetBytes(iv);

                var gcm = new GcmBlockCipher(new AesEngine());
                var parameters = new AeadParameters(new KeyParameter(aesKey), 128, iv, null);
                gcm.Init(true, parameters);

                var output = new byte[gcm.GetOutputSize(plaintextUtf8.Length)];
                int len = gcm.ProcessBytes(plaintextUtf8, 0, plaintextUtf8.Length, output, 0);
                // BouncyCastle writes the ciphertext followed by the 16-byte tag into output. For
                // a 5-byte plaintext, len is 21: 5 ciphertext bytes and 16 tag bytes.
                len += gcm.DoFinal(output, len);

                int tagLen = 128 / 8;
                var ciphertext = new byte[len - tagLen];
                var tag = new byte[tagLen];
                Buffer.BlockCopy(output, 0, ciphertext, 0, ciphertext.Length);
                Buffer.BlockCopy(output, ciphertext.Length, tag, 0, tagLen);

                // The result is IV, ciphertext, tag. For the 5-byte example that is 12 + 5 + 16 =
                // 33 bytes, which becomes 44 Base64 characters.
                var result = new byte[iv.Length + ciphertext.Length + tag.Length];
                Buffer.BlockCopy(iv, 0, result, 0, iv.Length);
                Buffer.BlockCopy(ciphertext, 0, result, iv.Length, ciphertext.Length);
                Buffer.BlockCopy(tag, 0, result, iv.Length + ciphertext.Length, tag.Length);

                return B64Url.Encode(result);
            }
        }

        /// <summary>
        /// Descriptografa o blob (Base64 URL-safe) e retorna o plaintext em bytes.
        /// </summary>
        public static byte[] Decrypt(string base64urlBlob, byte[] aesKey)
        {
            var data = B64Url.Decode(base64urlBlob);

            int ivLen = 12;
            int tagLen = 16;

            // The blob needs at least 28 bytes, the IV plus the tag; an empty plaintext encrypts
            // to exactly 28.
            if (data.Length < ivLen + tagLen)
                throw new CryptographicException("Blob inválido.");

            var iv = data.Take(ivLen).ToArray();
            var tag = data.Skip(data.Length - tagLen).Take(tagLen).ToArray();
            // Despite its name, cipherPlusTag holds only the bytes between the IV and the tag.
            var cipherPlusTag = data.Skip(ivLen).Take(data.Length - ivLen - tagLen).ToArray();

            // BouncyCastle checks the tag from the end of its input, so the tag is appended again
            // after the ciphertext.
            var cipherWithTag = new byte[cipherPlusTag.Length + tag.Length];
            Buffer.BlockCopy(cipherPlusTag, 0, cipherWithTag, 0, cipherPlusTag.Length);
            Buffer.BlockCopy(tag, 0, cipherWithTag, cipherPlusTag.Length, tag.Length);

            var gcm = new GcmBlockCipher(new AesEngine());
            var parameters = new AeadParameters(new KeyParameter(aesKey), 128, iv, null);
            gcm.Init(false, parameters);

            try
            {
                var output = new byte[gcm.GetOutputSize(cipherWithTag.Length)];
                int len = gcm.ProcessBytes(cipherWithTag, 0, cipherWithTag.Length, output, 0);
                len += gcm.DoFinal(output, len);
                // DoFinal can write fewer bytes than GetOutputSize reserved, so the buffer is
                // trimmed to len when needed.
                if (len == output.Length) return output;
                var trimmed = new byte[len];
                Buffer.BlockCopy(output, 0, trimmed, 0, len);
                return trimmed;
            }
            catch (Org.BouncyCastle.Crypto.InvalidCipherTextException)
            {
                throw new CryptographicException("Falha de autenticação no AES-GCM.");
            }
        }
    }
}
