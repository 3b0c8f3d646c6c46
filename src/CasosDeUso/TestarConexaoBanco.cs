/*
 * Checks in two ways whether a SQL Server database can be reached, and each way returns a
 * ResultadoTesteConexao. TestarNoWindows opens a real authenticated connection and reports the
 * server version. TestarNoServidorLinux parses the data source with EnderecoSqlServer and rejects
 * local or unusual host names. It then sends a short shell script through
 * IExecutarComandoServidorLinux that checks name resolution and, when a port is known, TCP
 * reachability, and maps the script's exit code to a message.
 */
using System;
using System.Data.SqlClient;
using System.Management.Automation;
using System.Text;
using System.Text.RegularExpressions;

namespace SelsaTro.CasosDeUso
{
    public enum SituacaoTesteConexao
    {
        Sucesso,
        Aviso,
        Falha
    }

    public sealed class ResultadoTesteConexao
    {
        public ResultadoTesteConexao(SituacaoTesteConexao situacao, string mensagem)
        {
            Situacao = situacao;
            Mensagem = mensagem;
        }

        public SituacaoTesteConexao Situacao { get; }
        public string Mensagem { get; }
    }

    // "host", "host,porta" ou "host\instância" (também aceito com o prefixo "tcp:").
    public sealed class EnderecoSqlServer
    {
        /// <summary>
        /// Names that mean this same machine. They can reach SQL Server from Windows, but the Linux
        /// server's containers cannot reach them.
        /// </summary>
        private static readonly string[] hostsLocais = { "localhost", "127.0.0.1", ".", "(local)", "::1" };

        // Porta padrão do SQL Server.
        public const int PORTA_PADRAO = 1433;

        public string Host { get; private set; }
        public int? Porta { get; private set; }
        public string Instancia { get; private set; }

        public bool EhLocalDoWindows => Array.Exists(hostsLocais, h => string.Equals(h, Host, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Parses without validating, so a null or blank value gives an empty Host. Example:
        /// "tcp:db01\SQL,1450" loses its prefix, takes 1450 as Porta leaving "db01\SQL", then
        /// splits into Host db01 and Instancia SQL.
        /// </summary>
        public static EnderecoSqlServer Interpretar(string dataSource)
        {
            var valor = (dataSource ?? "").Trim();
            if (valor.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase))
                valor = valor.Substring(4);

            var endereco = new EnderecoSqlServer();
            var partesPorta = valor.Split(',');
            // A port is taken only when there is exactly one comma and the text after it is an
            // integer. Otherwise the whole value, commas included, goes on to the instance split.
            if (partesPorta.Length == 2 && int.TryParse(partesPorta[1].Trim(), out var porta))
            {
                endereco.Porta = porta;
                valor = partesPorta[0].Trim();
            }

            var partesInstancia = valor.Split('\\');
            endereco.Host = partesInstancia[0].Trim();
            endereco.Instancia = partesInstancia.Length > 1 ? partesInstancia[1].Trim() : null;
            return endereco;
        }
    }

    // Abre uma conexão real de SQL Server a partir do Windows e, quando disponível,
    // verifica o alcance do servidor de banco a partir do servidor Linux.
    public sealed class TestarConexaoBanco
    {
        /// <summary>
        /// Used as the SqlClient connect timeout, as the bound on the Linux TCP probe, and in the
        /// failure message.
        /// </summary>
        public const int TEMPO_LIMITE_SEGUNDOS = 10;
        /// <summary>
        /// These are the probe script's exit codes. Code 21 must match
        /// ExecutarComandoServidorLinux, which returns it when the SSH host key still needs
        /// confirming.
        /// </summary>
        private const int CODIGO_DNS_FALHOU = 31;
        private const int CODIGO_PORTA_FECHADA = 32;
        private const int CODIGO_CONFIRMACAO_FINGERPRINT_NECESSARIA = 21;
        /// <summary>
        /// Allows only letters, digits, dot, underscore, colon and hyphen, because the host is
        /// pasted unquoted into a shell command. Any other host is reported as Aviso and never run.
        /// </summary>
        private static readonly Regex hostSeguro = new Regex("^[A-Za-z0-9._:-]+$");

        private readonly IExecutarComandoServidorLinux executarComando;

        /// <summary>
        /// The default wiring uses the real SSH/WSL runner; the other constructor accepts any
        /// IExecutarComandoServidorLinux.
        /// </summary>
        public TestarConexaoBanco() : this(new ExecutarComandoServidorLinux()) { }

        public TestarConexaoBanco(IExecutarComandoServidorLinux executarComando)
        {
            this.executarComando = executarComando;
        }

        public ResultadoTesteConexao TestarNoWindows(string host, string nomeBanco, string usuario, string senha)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = host,
                InitialCatalog = nomeBanco,
                UserID = usuario,
                Password = senha,
                ConnectTimeout = TEMPO_LIMITE_SEGUNDOS,
                ApplicationName = "SelsaTro - teste de conexão"
            };
            // Only SqlException becomes a Falha result. Any other exception type propagates to the
            // caller.
            try
            {
                using (var conexao = new SqlConnection(builder.ConnectionString))
                using (var comando = new SqlCommand("SELECT @@VERSION", conexao))
                {
                    conexao.Open();
                    var versao = comando.ExecuteScalar() as string;
                    return new ResultadoTesteConexao(SituacaoTesteConexao.Sucesso, "Conexão bem-sucedida · " + resumirVersao(versao));
                }
            }
            catch (SqlException ex)
            {
                return new ResultadoTesteConexao(SituacaoTesteConexao.Falha, ex.Message);
            }
        }

        public ResultadoTesteConexao TestarNoServidorLinux(DadosConexaoServidorLinux conexaoLinux, string hostBanco)
        {
            var endereco = EnderecoSqlServer.Interpretar(hostBanco);

            // Checked first: a local name cannot be tested from Linux, so this returns Falha
            // without contacting the server.
            if (endereco.EhLocalDoWindows)
            {
                return new ResultadoTesteConexao(SituacaoTesteConexao.Falha,
                    $"O host \"{endereco.Host}\" aponta para o próprio Windows e não é alcançável pelos containers do servidor Linux. " +
                    "Informe o IP ou o nome do servidor de banco.");
            }

            if (!hostSeguro.IsMatch(endereco.Host))
            {
                return new ResultadoTesteConexao(SituacaoTesteConexao.Aviso,
                    $"Não foi possível testar o host \"{endereco.Host}\" a partir do servidor Linux.");
            }

            // Sem instância nomeada a fórmula passa a ser sempre host,porta.
            var usarPorta = endereco.Porta.HasValue || endereco.Instancia == null;
            var porta = endereco.Porta ?? EnderecoSqlServer.PORTA_PADRAO;

            var partes = new StringBuilder();
            // Each step exits with its own code when it fails. getent ahosts checks that the Linux
            // side can resolve the name at all.
            partes.Append($"getent ahosts {endereco.Host} >/dev/null 2>&1 || exit {CODIGO_DNS_FALHOU}; ");
            if (usarPorta)
            {
                // bash's /dev/tcp opens a TCP connection on descriptor 3, and timeout bounds the
                // attempt. A refused or timed-out connection exits with CODIGO_PORTA_FECHADA.
                partes.Append($"timeout {TEMPO_LIMITE_SEGUNDOS} bash -c 'exec 3<>/dev/tcp/{endereco.Host}/{porta}' >/dev/null 2>&1 || exit {CODIGO_PORTA_FECHADA}; ");
            }
            partes.Append("exit 0");

            int codigo;
            try
            {
                codigo = executarComando.Executar(conexaoLinux, partes.ToString()).CodigoRetorno;
            }
            catch (Exception ex)
            {
                // Runner failures, including an unsupported connection type, an SSH key mismatch
                // or a WSL timeout, become Aviso rather than Falha, since the database itself was
                // never judged.
                GravarLog.LogToFile("Falha ao testar a conexão com o banco a partir do servidor Linux: " + ex.Message);
                return new ResultadoTesteConexao(SituacaoTesteConexao.Aviso, "Não foi possível acessar o servidor Linux para o teste: " + ex.Message);
            }

            switch (codigo)
            {
                case 0:
                    // Exit 0 without a port probe proves only name resolution, so it is reported
                    // as Aviso, not Sucesso.
                    if (!usarPorta)
                        return new ResultadoTesteConexao(SituacaoTesteConexao.Aviso,
                            $"O servidor Linux resolve {endereco.Host}, mas a instância nomeada \"{endereco.Instancia}\" usa porta dinâmica e a porta não pôde ser testada. Para os containers, prefira host,porta.");
                    return new ResultadoTesteConexao(SituacaoTesteConexao.Sucesso,
                        $"O servidor Linux alcança {endereco.Host} na porta {porta}");
                case CODIGO_DNS_FALHOU:
                    return new ResultadoTesteConexao(SituacaoTesteConexao.Falha,
                        $"O servidor Linux não resolve o nome \"{endereco.Host}\". Use o IP do servidor de banco ou ajuste o DNS do servidor Linux.");
                case CODIGO_PORTA_FECHADA:
                    return new ResultadoTesteConexao(SituacaoTesteConexao.Falha,
                        $"O servidor Linux resolve {endereco.Host}, mas a porta {porta} não respondeu em {TEMPO_LIMITE_SEGUNDOS}s. Verifique firewall e se o SQL Server aceita conexões TCP nessa porta.");
                // This code comes from the SSH runner, not from the script, when no host key
                // fingerprint has been confirmed yet.
                case CODIGO_CONFIRMACAO_FINGERPRINT_NECESSARIA:
                    return new ResultadoTesteConexao(SituacaoTesteConexao.Aviso, "A chave SSH do servidor Linux ainda não foi confirmada. Salve os dados do servidor Linux e confirme a chave antes de testar.");
                // Any other code ends here, including the 20 the SSH runner reports when the
                // command returns no exit status.
                default:
                    return new ResultadoTesteConexao(SituacaoTesteConexao.Aviso,
                        $"O teste no servidor Linux terminou com código {codigo}. Verifique os dados de acesso ao servidor Linux.");
            }
        }

        /// <summary>
        /// Keeps the first line up to " (", so "Name Edition (build info)\nmore" becomes "Name
        /// Edition". A null version gives an empty string, and a line where " (" is missing or at
        /// position 0 is kept whole.
        /// </summary>
        private static string resumirVersao(string versao)
        {
            var primeiraLinha = (versao ?? "").Split('\n')[0];
            var corte = primeiraLinha.IndexOf(" (", StringComparison.Ordinal);
            return (corte > 0 ? primeiraLinha.Substring(0, corte) : primeiraLinha).Trim();
        }
    }
}
