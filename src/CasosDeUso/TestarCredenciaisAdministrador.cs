/*
 * Tests the administrator account typed on the settings page. It logs on to Windows with the user
 * name and password and then, running as that account, checks the deployment folders. A refused
 * logon is a Falha; a missing folder or one the account cannot use is an Aviso, which the user may
 * accept before the deployment goes on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;

namespace SelsaTro.CasosDeUso
{
    public static class TestarCredenciaisAdministrador
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string usuario, string dominio, IntPtr senha, int tipoLogon,
            int provedor, out SafeAccessTokenHandle token);

        public static ResultadoTesteConexao Testar(string usuario, SecureString senha,
            IReadOnlyList<(string fisico, bool fortalecerConta)> pastas)
        {
            // "DOMINIO\usuario" names the domain and "usuario@dominio" carries it in the name; a
            // plain name is a local account.
            var partes = usuario.Split(new[] { '\\' }, 2);
            string dominio = partes.Length == 2 ? partes[0] : usuario.Contains("@") ? null : ".";
            var senhaTexto = Marshal.SecureStringToGlobalAllocUnicode(senha);
            SafeAccessTokenHandle token;
            bool logado;
            int erro;
            try
            {
                logado = LogonUser(partes[partes.Length - 1], dominio, senhaTexto, LOGON32_LOGON_INTERACTIVE,
                    LOGON32_PROVIDER_DEFAULT, out token);
                erro = Marshal.GetLastWin32Error();
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(senhaTexto);
            }

            if (!logado)
                return new ResultadoTesteConexao(SituacaoTesteConexao.Falha,
                    "O Windows recusou o usuário e a senha: " + new Win32Exception(erro).Message);

            using (token)
            {
                var avisos = WindowsIdentity.RunImpersonated(token, () => VerificarPastas(pastas));
                return avisos.Count == 0
                    ? new ResultadoTesteConexao(SituacaoTesteConexao.Sucesso,
                        $"Logon no Windows e acesso às {pastas.Count} pasta(s) da implantação confirmados.")
                    : new ResultadoTesteConexao(SituacaoTesteConexao.Aviso, string.Join("\n", avisos));
            }
        }

        /// <summary>
        /// Runs as the current account: lists each folder and, where the deployment writes, creates
        /// and deletes a file in it. Returns one warning per folder that fails.
        /// </summary>
        internal static List<string> VerificarPastas(IReadOnlyList<(string fisico, bool fortalecerConta)> pastas)
        {
            var avisos = new List<string>();
            foreach (var (fisico, fortalecerConta) in pastas)
            {
                if (!Directory.Exists(fisico))
                {
                    avisos.Add($"A pasta {fisico} não existe.");
                    continue;
                }

                try
                {
                    Directory.EnumerateFileSystemEntries(fisico).Any();
                    if (fortalecerConta)
                    {
                        var arquivoTeste = Path.Combine(fisico, Path.GetRandomFileName());
                        File.WriteAllText(arquivoTeste, "");
                        File.Delete(arquivoTeste);
                    }
                }
                catch (Exception excecao) when (excecao is UnauthorizedAccessException || excecao is IOException)
                {
                    avisos.Add($"A conta não consegue {(fortalecerConta ? "gravar na" : "ler a")} pasta {fisico}: {excecao.Message}");
                }
            }
            return avisos;
        }
    }
}
