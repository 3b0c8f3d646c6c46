/*
 * Encrypts and decrypts bytes with AES-GCM from BouncyCastle and carries the result as one
 * base64url string built by B64Url. Encrypt lays the blob out as a 12-byte random nonce, then the
 * ciphertext, then a 16-byte tag. Decrypt expects exactly that layout, so both sides must change
 * together. No associated data is bound.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace SelsaTro.Comum
{
    public static class AesGcmCrypto
    {
        public static string Encrypt(byte[] plaintextUtf8, byte[] aesKey)
        {
            using var rng = RandomNumberGenerator.Create();
            // Each call draws a fresh 12-byte nonce, which is stored at the front of the blob so
            // Decrypt can recover it.
            var iv = new byte[12];
            rng.GetBytes(iv);

            var engine = new GcmBlockCipher(new AesEngine());
            // 128 is the tag size in bits, matching the 16-byte tagLen sliced off below.
            var parameters = new AeadParameters(new KeyParameter(aesKey), 128, iv, null);
            engine.Init(true, parameters);

            // BouncyCastle aceita input parcial; aloca buffer suficiente
            var output = new byte[engine.GetOutputSize(plaintextUtf8.Length)];
            int len = engine.ProcessBytes(plaintextUtf8, 0, plaintextUtf8.Length, output, 0);
            len += engine.DoFinal(output, len);

            // Na prática output.Length == plaintext.Length + 16; fatiamos a tag mesmo assim
            const int tagLen = 16;
            // The engine appends the tag to the ciphertext; for a 5-byte plaintext len is 21,
            // giving 5 ciphertext bytes, 16 tag bytes and a 33-byte blob.
            var ciphertext = new byte[len - tagLen];
            var tag = new byte[tagLen];
            Buffer.BlockCopy(output, 0, ciphertext, 0, ciphertext.Length);
            Buffer.BlockCopy(output, ciphertext.Length, tag, 0, tagLen);

            var blob = new byte[iv.Length + ciphertext.Length + tag.Length];
            Buffer.BlockCopy(iv, 0, blob, 0, iv.Length);
            Buffer.BlockCopy(ciphertext, 0, blob, iv.Length, ciphertext.Length);
            Buffer.BlockCopy(tag, 0, blob, iv.Length + ciphertext.Length, tag.Length);

            return B64Url.Encode(blob);
        }

        public static byte[] Decrypt(string base64urlBlob, byte[] aesKey)
        {
            var blob = B64Url.Decode(base64urlBlob);
            // 28 bytes is nonce plus tag with an empty ciphertext; anything shorter cannot hold
            // the layout Encrypt writes.
            if (blob.Length < 12 + 16)
                throw new CryptographicException("Blob inválido.");

            var iv = blob.Take(12).ToArray();
            var tag = blob.Skip(blob.Length - 16).Take(16).ToArray();
            var ciphertext = blob.Skip(12).Take(blob.Length - 12 - 16).ToArray();

            // Concatena ciphertext || tag: formato que o BouncyCastle espera como um único input
            var combined = new byte[ciphertext.Length + tag.Length];
            Buffer.BlockCopy(ciphertext, 0, combined, 0, ciphertext.Length);
            Buffer.BlockCopy(tag, 0, combined, ciphertext.Length, tag.Length);

            var engine = new GcmBlockCipher(new AesEngine());
            var parameters = new AeadParameters(new KeyParameter(aesKey), 128, iv, null);
            engine.Init(false, parameters);

            try
            {
                var output = new byte[engine.GetOutputSize(combined.Length)];
                int len = engine.ProcessBytes(combined, 0, combined.Length, output, 0);
                // DoFinal checks the tag and throws InvalidCipherTextException on a wrong key or
                // altered blob, which the catch turns into CryptographicException.
                len += engine.DoFinal(output, len);
                if (len == output.Length) return output;
                var trimmed = new byte[len];
                Buffer.BlockCopy(output, 0, trimmed, 0, len);
                return trimmed;
            }
            catch (InvalidCipherTextException)
            {
                throw new CryptographicException("Falha de autenticação no AES-GCM.");
            }
        }
    }
}
