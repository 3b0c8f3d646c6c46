/*
 * Runs a shell command on the Linux server, over SSH with a password or through local WSL as
 * TipoConexao chooses, and returns its exit code. SSH trusts the server only when the received
 * SHA-256 host key fingerprint equals the stored one. When nothing is stored yet, it refuses the
 * connection but returns code 21 with the received fingerprint so the caller can confirm it. WSL
 * receives the command base64-encoded, and both paths are bounded by 15 seconds.
 */
using System;
using System.Diagnostics;
using System.Text;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace SelsaTro.CasosDeUso
{
    public sealed class ExecutarComandoServidorLinux : IExecutarComandoServidorLinux
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
        /// <summary>
        /// TestarConexaoBanco treats this same value as a key awaiting confirmation, so the two
        /// must stay equal.
        /// </summary>
        private const int CODIGO_CONFIRMACAO_FINGERPRINT_NECESSARIA = 21;

        public ResultadoExecucaoComandoServidorLinux Executar(DadosConexaoServidorLinux conexao, string comando)
        {
            if (string.Equals(conexao.TipoConexao, "WSL", StringComparison.OrdinalIgnoreCase))
                return ExecutarNoWsl(comando);

            if (string.Equals(conexao.TipoConexao, "SSH", StringComparison.OrdinalIgnoreCase))
                return ExecutarPorSsh(conexao, comando);

            throw new InvalidOperationException("Tipo de conexão com o servidor Linux não suportado.");
        }

        private static ResultadoExecucaoComandoServidorLinux ExecutarPorSsh(DadosConexaoServidorLinux conexao, string comando)
        {
            var autenticacao = new PasswordAuthenticationMethod(conexao.Usuario, conexao.Senha);
            var conexaoSsh = new ConnectionInfo(conexao.Host, 22, conexao.Usuario, autenticacao)
            {
                Timeout = Timeout
            };

            string fingerprintRecebido = null;
            // Captured before connecting, so the HostKeyReceived handler and the catch filter
            // agree on whether a fingerprint was stored.
            bool fingerprintAindaNaoConfirmado = string.IsNullOrWhiteSpace(conexao.FingerprintHostSsh);
            using (var cliente = new SshClient(conexaoSsh))
            {
                cliente.HostKeyReceived += (sender, args) =>
                {
                    fingerprintRecebido = args.FingerPrintSHA256;
                    // Trust needs a non-blank received fingerprint, a stored fingerprint, and an
                    // exact ordinal match after trimming both; every other case refuses the
                    // handshake. The received value is kept either way so it can be returned.
                    args.CanTrust = !string.IsNullOrWhiteSpace(fingerprintRecebido)
                        && !fingerprintAindaNaoConfirmado
                        && string.Equals(conexao.FingerprintHostSsh.Trim(), fingerprintRecebido.Trim(), StringComparison.Ordinal);
                };
                cliente.KeepAliveInterval = TimeSpan.FromSeconds(5);

                try
                {
                    cliente.Connect();
                }
                catch (SshConnectionException) when (fingerprintAindaNaoConfirmado && !string.IsNullOrWhiteSpace(fingerprintRecebido))
                {
                    return new ResultadoExecucaoComandoServidorLinux(CODIGO_CONFIRMACAO_FINGERPRINT_NECESSARIA, fingerprintRecebido);
                }

                using (var resultado = cliente.CreateCommand(comando))
                {
                    resultado.CommandTimeout = Timeout;
                    resultado.Execute();
                    // ExitStatus is null when the server sends no exit status, and that case is
                    // reported as 20.
                    return new ResultadoExecucaoComandoServidorLinux(resultado.ExitStatus ?? 20, fingerprintRecebido);
                }
            }
        }

        private static ResultadoExecucaoComandoServidorLinux ExecutarNoWsl(string comando)
        {
            // Base64 stops quotes, semicolons and other shell characters in comando from being
            // interpreted by the Windows command line or the outer sh. Inside WSL the text is
            // decoded and piped into a new sh.
            var comandoBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(comando));
            var inicio = new ProcessStartInfo
            {
                FileName = "wsl.exe",
                Arguments = "-- sh -lc \"printf %s " + comandoBase64 + " | base64 -d | sh\"",
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var processo = Process.Start(inicio))
            {
                if (processo == null)
                    throw new InvalidOperationException("Não foi possível iniciar a consulta ao WSL.");

                // On timeout the process is killed and TimeoutException is thrown, which
                // TestarConexaoBanco reports as Aviso. Output is never redirected, so only the
                // exit code comes back.
                if (!processo.WaitForExit((int)Timeout.TotalMilliseconds))
                {
                    processo.Kill();
                    throw new TimeoutException("A consulta ao WSL excedeu o tempo limite.");
                }

                return new ResultadoExecucaoComandoServidorLinux(processo.ExitCode);
            }
        }
    }
}
