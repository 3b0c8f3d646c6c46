/*
 * One session with the Linux server, shared by every command of a screen or a log collection. Over
 * SSH it connects on first use, with the rules of ExecutarComandoServidorLinux (port 22, password,
 * 15 seconds, host trusted only when its SHA-256 fingerprint equals the confirmed one), and keeps
 * the connection for the next commands, which may run several at once on it. A server whose
 * fingerprint was never confirmed raises ChaveSshNaoConfirmadaException with the fingerprint it
 * sent; after ConfiarNaChave the next command connects again. Through WSL each command starts
 * wsl.exe with the command in base64. Every command returns its output, error text and exit code.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SelsaTro.CasosDeUso.ServidorLinux
{
    /// <summary>Sessão com o servidor Linux, por SSH ou pelo WSL</summary>
    public sealed class SessaoServidorLinux : IDisposable
    {
        /// <summary>
        /// Limit of the SSH connection and of a command run without tempoLimite, the one of
        /// ExecutarComandoServidorLinux.
        /// </summary>
        private static readonly TimeSpan TempoLimitePadrao = ExecutarComandoServidorLinux.Timeout;
        private readonly DadosConexaoServidorLinux conexao;
        /// <summary>
        /// Lets one caller connect at a time, so concurrent first commands share one connection.
        /// </summary>
        private readonly SemaphoreSlim travaConexao = new SemaphoreSlim(1, 1);
        private SshClient cliente;
        private string fingerprintConfirmado;

        public SessaoServidorLinux(DadosConexaoServidorLinux conexao)
        {
            this.conexao = conexao;
            fingerprintConfirmado = conexao.FingerprintHostSsh;
        }

        public bool UsaWsl => string.Equals(conexao.TipoConexao, "WSL", StringComparison.OrdinalIgnoreCase);

        public string Descricao => UsaWsl ? "WSL" : conexao.Usuario + "@" + conexao.Host;

        /// <summary>A fingerprint confirmada pelo usuário vale para as próximas conexões desta sessão</summary>
        public void ConfiarNaChave(string fingerprint)
        {
            fingerprintConfirmado = fingerprint;
        }

        /// <summary>Um argumento só para o shell: entre aspas simples, com as aspas simples de dentro escapadas</summary>
        public static string CitarArgumento(string valor)
            => "'" + valor.Replace("'", "'\\''") + "'";

        public async Task<SaidaComandoLinux> ExecutarAsync(string comando, TimeSpan? tempoLimite = null)
        {
            TimeSpan limite = tempoLimite ?? TempoLimitePadrao;
            if (UsaWsl)
                return await executarNoWslAsync(comando, limite);
            if (!string.Equals(conexao.TipoConexao, "SSH", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Tipo de conexão com o servidor Linux não suportado.");

            SshClient conectado = await conectarAsync();
            // Each command opens its own channel on the shared connection; a timeout throws
            // SshOperationTimeoutException.
            return await Task.Run(() =>
            {
                using (SshCommand executado = conectado.CreateCommand(comando))
                {
                    executado.CommandTimeout = limite;
                    executado.Execute();
                    return new SaidaComandoLinux(executado.Result, executado.Error, executado.ExitStatus ?? -1);
                }
            });
        }

        private async Task<SshClient> conectarAsync()
        {
            await travaConexao.WaitAsync();
            try
            {
                if (cliente != null && cliente.IsConnected)
                    return cliente;
                cliente?.Dispose();
                cliente = null;

                string esperado = fingerprintConfirmado;
                string recebido = null;
                var autenticacao = new PasswordAuthenticationMethod(conexao.Usuario, conexao.Senha);
                var novo = new SshClient(new ConnectionInfo(conexao.Host, 22, conexao.Usuario, autenticacao) { Timeout = TempoLimitePadrao });
                novo.HostKeyReceived += (sender, args) =>
                {
                    recebido = args.FingerPrintSHA256;
                    args.CanTrust = ExecutarComandoServidorLinux.ChaveConfere(esperado, recebido);
                };
                novo.KeepAliveInterval = TimeSpan.FromSeconds(5);
                try
                {
                    await Task.Run(() => novo.Connect());
                }
                catch (Exception ex)
                {
                    novo.Dispose();
                    // Only a server never confirmed becomes a question to the user; a fingerprint
                    // that differs from the confirmed one stays a connection failure.
                    if (ex is SshConnectionException && string.IsNullOrWhiteSpace(esperado) && !string.IsNullOrWhiteSpace(recebido))
                        throw new ChaveSshNaoConfirmadaException(recebido);
                    throw;
                }
                return cliente = novo;
            }
            finally
            {
                travaConexao.Release();
            }
        }

        private static async Task<SaidaComandoLinux> executarNoWslAsync(string comando, TimeSpan limite)
        {
            // The start of ExecutarComandoServidorLinux; here the output is read too.
            var inicio = ExecutarComandoServidorLinux.InicioNoWsl(comando);
            inicio.RedirectStandardOutput = inicio.RedirectStandardError = true;
            inicio.StandardOutputEncoding = inicio.StandardErrorEncoding = Encoding.UTF8;
            using (var processo = Process.Start(inicio))
            {
                if (processo == null)
                    throw new InvalidOperationException("Não foi possível iniciar o comando no WSL.");
                Task<string> saida = processo.StandardOutput.ReadToEndAsync();
                Task<string> erro = processo.StandardError.ReadToEndAsync();
                if (!await Task.Run(() => processo.WaitForExit((int)limite.TotalMilliseconds)))
                {
                    processo.Kill();
                    throw new TimeoutException("O comando no WSL excedeu o tempo limite.");
                }
                return new SaidaComandoLinux(await saida, await erro, processo.ExitCode);
            }
        }

        public void Dispose()
        {
            cliente?.Dispose();
        }
    }

    public sealed class SaidaComandoLinux
    {
        public SaidaComandoLinux(string saida, string erro, int codigo)
        {
            Saida = saida ?? "";
            Erro = erro ?? "";
            Codigo = codigo;
        }

        public string Saida { get; }
        public string Erro { get; }
        /// <summary>
        /// The command's exit code, or -1 when the server reported none (a command ended by a
        /// signal).
        /// </summary>
        public int Codigo { get; }
        public bool Sucesso => Codigo == 0;
        /// <summary>O texto de erro do comando ou, sem ele, a saída: o que as telas mostram de uma falha</summary>
        public string Mensagem => (string.IsNullOrWhiteSpace(Erro) ? Saida : Erro).Trim();
    }

    /// <summary>Primeiro acesso a um servidor: a fingerprint recebida espera a confirmação do usuário</summary>
    public sealed class ChaveSshNaoConfirmadaException : Exception
    {
        public ChaveSshNaoConfirmadaException(string fingerprint)
            : base("A chave SSH do servidor Linux ainda não foi confirmada: " + fingerprint)
        {
            Fingerprint = fingerprint;
        }

        public string Fingerprint { get; }
    }
}
