/*
 * Holds AES keys for the application as static byte arrays, each decoded from its Base64 literal
 * once, before the class is first used, and shared by every caller.
 */
using System;

namespace SelsaTro.Comum
{
    using System;

    /// <summary>
    /// Contém todas as chaves AES (Base64) da aplicação.
    /// </summary>
    public static class AppKeys
    {
        public static readonly byte[] AesKeyPlugBoletoApiKey = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");
        public static readonly byte[] AesKeyItauKey = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");
        public static readonly byte[] AesKeyItauCrt = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");
    }

}
