/*
 * Holds three AES-GCM key byte arrays, each decoded from a Base64 literal once when the type
 * initializes.
 */
using System;

namespace SelsaTro.Comum
{
    /// <summary>
    /// Chaves AES-GCM embutidas.
    /// </summary>
    public static class AppKeys
    {
        /// <summary>
        /// readonly fixes only the array reference; callers can still change the bytes in the
        /// array.
        /// </summary>
        public static readonly byte[] AesKeyPlugBoletoApiKey = Convert.FromBase64String(
            "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");

        public static readonly byte[] AesKeyItauKey = Convert.FromBase64String(
            "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");

        public static readonly byte[] AesKeyItauCrt = Convert.FromBase64String(
            "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");
    }
}
