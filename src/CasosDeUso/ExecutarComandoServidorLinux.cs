/*
 * Runs one shell command on a Linux server, either through the local WSL or over SSH, and returns
 * only its exit code plus, for SSH, the host key fingerprint the server presented. Over SSH the
 * host is trusted only when its SHA-256 fingerprint equals the stored one. When no fingerprint is
 * stored yet, the connection is always refused and the received fingerprint comes back with code
 * 21, so the caller can have it confirmed and retry with it filled in. Both paths share a
 * 15-second limit. The connection data and the results of this command and of the PIX check are
 * declared here too.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Diagnostics;
using System.Management.Automation;
using System.Text;

namespace SelsaTro.CasosDeUso
{
    public interface IExecutarComandoServidorLinux
    {
        ResultadoExecucaoComandoServidorLinux Executar(DadosConexaoServidorLinux conexao, string comando);
    }

    public sealed class DadosConexaoServidorLinux
    {
        public string TipoConexao { get; set; }
        public string Host { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
        /// <summary>
        /// The stored SHA-256 host key fingerprint. Blank means not yet confirmed, which makes the
        /// SSH path refuse the connection and report the fingerprint it received.
        /// </summary>
        public string FingerprintHostSsh { get; set; }
    }

    public sealed class ResultadoExecucaoComandoServidorLinux
    {
        public ResultadoExecucaoComandoServidorLinux(int codigoRetorno, string fingerprintHostSsh = null)
        {
            CodigoRetorno = codigoRetorno;
            FingerprintHostSsh = fingerprintHostSsh;
        }

        public int CodigoRetorno { get; private set; }
        public string FingerprintHostSsh { get; private set; }
    }

    /// <summary>
    /// Only Conclusivo and Indisponivel create instances. Conclusivo is for a check that ran, and
    /// Indisponivel for one that could not run and carries a warning, so Configurados is always
    /// false when FoiPossivelVerificar is false.
    /// </summary>
    public sealed class ResultadoVerificacaoCertificadosPix
    {
        private ResultadoVerificacaoCertificadosPix(bool foiPossivelVerificar, bool configurados, string aviso, string fingerprintHostSsh)
        {
            FoiPossivelVerificar = foiPossivelVerificar;
            Configurados = configurados;
            Aviso = aviso;
            FingerprintHostSsh = fingerprintHostSsh;
        }

        public bool FoiPossivelVerificar { get; private set; }
        public bool Configurados { get; private set; }
        public string Aviso { get; private set; }
        public string FingerprintHostSsh { get; private set; }

        public static ResultadoVerificacaoCertificadosPix Conclusivo(bool configurados, string fingerprintHostSsh = null)
        {
            return new ResultadoVerificacaoCertificadosPix(true, configurados, null, fingerprintHostSsh);
        }

        public static ResultadoVerificacaoCertificadosPix Indisponivel(string aviso = null, string fingerprintHostSsh = null)
        {
            return new ResultadoVerificacaoCertificadosPix(false, false, aviso, fingerprintHostSsh);
        }
    }

    public sealed class ExecutarComandoServidorLinux : IExecutarComandoServidorLinux
    {
        /// <summary>
        /// Used for the SSH connection, the SSH command and the wait on the WSL process.
        /// </summary>
        internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
        /// <summary>
        /// VerificarCertificadosPixNoServidorLinux checks for this same value.
        /// </summary>
        const int CODIGO_CONFIRMACAO_FINGERPRINT_NECESSARIA = 21;

        /// <summary>
        /// TipoConexao is compared without regard to case; any other value, null included, throws.
        /// </summary>
        public ResultadoExecucaoComandoServidorLinux Executar(DadosConexaoServidorLinux conexao, string comando)
        {
            if (String.Equals(conexao.TipoConexao, "WSL", StringComparison.OrdinalIgnoreCase))
                return ExecutarNoWsl(comando);
            if (String.Equals(conexao.TipoConexao, "SSH", StringComparison.OrdinalIgnoreCase))
                return ExecutarPorSsh(conexao, comando);
            throw new InvalidOperationException("Tipo de conexão com o servidor Linux não suportado.");
        }

        private static ResultadoExecucaoComandoServidorLinux ExecutarPorSsh(DadosConexaoServidorLinux conexao, string comando)
        {
            string fingerprintRecebido = null;
            // When nothing is stored, the handler below never trusts the host, so the first
            // connection to any server fails on purpose.
            bool fingerprintAindaNaoConfirmado = String.IsNullOrWhiteSpace(conexao.FingerprintHostSsh);
            var autenticacao = new PasswordAuthenticationMethod(conexao.Usuario, conexao.Senha);
            var informacoes = new ConnectionInfo(conexao.Host, 22, conexao.Usuario, autenticacao)
            {
                Timeout = Timeout
            };
            using (var cliente = new SshClient(informacoes))
            {
                // Runs during key exchange and records the fingerprint whatever the outcome, so it
                // can be returned on both success and refusal.
                cliente.HostKeyReceived += (sender, args) =>
                {
                    fingerprintRecebido = args.FingerPrintSHA256;
                    args.CanTrust = ChaveConfere(conexao.FingerprintHostSsh, fingerprintRecebido);
                };
                cliente.KeepAliveInterval = TimeSpan.FromSeconds(5);
                try
                {
                    cliente.Connect();
                }
                catch (SshConnectionException) when (fingerprintAindaNaoConfirmado && !String.IsNullOrWhiteSpace(fingerprintRecebido))
                {
                    // A refusal becomes a result only when nothing was stored and the server did
                    // send a fingerprint; a mismatch with a stored fingerprint, or any other
                    // connection failure, propagates as an exception.
                    return new ResultadoExecucaoComandoServidorLinux(
                        CODIGO_CONFIRMACAO_FINGERPRINT_NECESSARIA,
                        fingerprintRecebido);
                }
                using (var executado = cliente.CreateCommand(comando))
                {
                    executado.CommandTimeout = Timeout;
                    executado.Execute();
                    // When the server reports no exit status, 20 is used, which callers read as an
                    // inconclusive result.
                    return new ResultadoExecucaoComandoServidorLinux(
                        executado.ExitStatus.GetValueOrDefault(20),
                        fingerprintRecebido);
                }
            }
        }

        /// <summary>
        /// Needs a non-blank fingerprint on both sides and an ordinal, case-sensitive match after
        /// trimming them; the short-circuit keeps the confirmed value from being trimmed while it
        /// is blank. SessaoServidorLinux trusts a host by the same rule.
        /// </summary>
        internal static bool ChaveConfere(string confirmada, string recebida)
        {
            return !String.IsNullOrWhiteSpace(recebida)
                && !String.IsNullOrWhiteSpace(confirmada)
                && String.Equals(confirmada.Trim(), recebida.Trim(), StringComparison.Ordinal);
        }

        /// <summary>
        /// The command travels as base64, so its quotes and special characters survive the
        /// Windows command line; the Linux shell decodes it and pipes it into sh.
        /// </summary>
        internal static ProcessStartInfo InicioNoWsl(string comando)
        {
            string comandoCodificado = Convert.ToBase64String(Encoding.UTF8.GetBytes(comando));
            return new ProcessStartInfo
            {
                FileName = "wsl.exe",
                Arguments = $"-- sh -lc \"printf %s {comandoCodificado} | base64 -d | sh\"",
                UseShellExecute = false,
                CreateNoWindow = true
            };
        }

        private static ResultadoExecucaoComandoServidorLinux ExecutarNoWsl(string comando)
        {
            // Output is not redirected; only the exit code is used.
            using (var processo = Process.Start(InicioNoWsl(comando)))
            {
                if (processo == null)
                    throw new InvalidOperationException("Não foi possível iniciar a consulta ao WSL.");

                // On timeout the process is killed and an exception is thrown rather than a code
                // returned.
                if (!processo.WaitForExit((int)Timeout.TotalMilliseconds))
                {
                    processo.Kill();
                    throw new TimeoutException("A consulta ao WSL excedeu o tempo limite.");
                }

                return new ResultadoExecucaoComandoServidorLinux(processo.ExitCode, null);
            }
        }
    }
}
