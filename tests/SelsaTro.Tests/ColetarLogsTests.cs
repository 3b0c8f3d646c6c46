/*
 * Integration tests for ColetarLogs, which packs logs from a local folder standing in for the
 * Windows drive, from the Linux server over SSH and from its Docker containers into a zip. The zip
 * also holds a configuration summary, the deployment history and a LEIAME.md of warnings.
 * ConexaoConfirmada captures the host fingerprint from a first refused session, so later sessions
 * connect. The tests check that secrets are masked everywhere, that missing sources become
 * warnings, that large logs are cut to their tail within an 8 MiB per-file and 256 MiB package
 * limit, and that cancelling leaves any earlier package untouched.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using SelsaTro.CasosDeUso.ServidorLinux;
using SelsaTro.Util;
using Xunit;

namespace SelsaTro.Tests
{
    /// <summary>
    /// The Windows drive is a temp folder (unidadeWindows); the Linux server is the one of
    /// stubs/servidor-linux/iniciar.
    /// </summary>
    public class ColetarLogsTests
    {
        /// <summary>
        /// Reuses the credentials of the Linux server tests so both talk to the same stub server.
        /// </summary>
        static readonly string Host = ServidorLinuxTests.Host;
        static readonly string Usuario = ServidorLinuxTests.Usuario;
        static readonly string SenhaSsh = ServidorLinuxTests.Senha;
        /// <summary>
        /// Each secret is distinct so the scan over every entry can tell which one leaked. The
        /// all-digit one checks that numeric values are masked too.
        /// </summary>
        const string SenhaCriptografia = "cripto-S3nha";
        const string SenhaBanco = "banco-S3nha";
        const string ApiKey = "apikey-9f8e7d6c";
        const string SenhaAdministrador = "admin-S3nha";
        const string SenhaNumerica = "445566778";
        const int MiB = 1024 * 1024;
        static readonly string Script;

        // The package reads appSettings (the scripts' version), so the test config goes in first.
        static ColetarLogsTests() => Script = Path.Combine(ConfiguracaoDeTeste.DiretorioScripts, "configuracoesGalraroWeb.ps1");

        static string NovaPasta() => Directory.CreateTempSubdirectory("selsatro-coleta").FullName;

        /// <summary>
        /// Creates missing parent folders and returns the path so calls can be used inline.
        /// </summary>
        static string Gravar(string arquivo, string texto)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
            File.WriteAllText(arquivo, texto);
            return arquivo;
        }

        static ZipArchive Abrir(string zip) => ZipFile.OpenRead(zip);

        static string Texto(ZipArchive zip, string nome)
        {
            // GetEntry gives null for an absent entry, so a missing file fails the test with an
            // exception here.
            using var leitor = new StreamReader(zip.GetEntry(nome).Open());
            return leitor.ReadToEnd();
        }

        static async Task<DadosConexaoServidorLinux> ConexaoConfirmada()
        {
            var conexao = new DadosConexaoServidorLinux { TipoConexao = "SSH", Host = Host, Usuario = Usuario, Senha = SenhaSsh };
            using (var sessao = new SessaoServidorLinux(conexao))
                conexao.FingerprintHostSsh = (await Assert.ThrowsAsync<ChaveSshNaoConfirmadaException>(() => sessao.ExecutarAsync("true"))).Fingerprint;
            return conexao;
        }

        static async Task<string> Rodar(SessaoServidorLinux sessao, string comando)
        {
            var saida = await sessao.ExecutarAsync(comando);
            Assert.True(saida.Sucesso, comando + ": " + saida.Mensagem);
            // Fails with the command and its message, and returns trimmed stdout, which is how the
            // container id is obtained.
            return saida.Saida.Trim();
        }

        [Fact]
        public async Task GerarAsync_ReuneWindowsLinuxDockerEHistoricoComOsSegredosMascarados()
        {
            string unidade = NovaPasta(), baseInstalacao = NovaPasta(), destino = Path.Combine(NovaPasta(), "logs.zip");
            // The installation base points at a temp folder so enterprise/logs/stdout is collected
            // from there. The admin password is stored encrypted, yet its plain form must still be
            // masked in logs.
            string arquivoConfiguracao = Gravar(Path.Combine(NovaPasta(), "galraroWeb.yaml"), $@"versao: 3
enderecos:
  diretorioBaseInstalacao: {baseInstalacao}
acessos:
  banco:
    usuario: sa
    senha: {SenhaBanco}
  usuarioAdministrador:
    senha: '{CriptografiaSenha.Criptografar(SenhaAdministrador)}'
mongodbSitesIIS:
  senha: {SenhaNumerica}
whatsappBot:
  apiEnterprise:
    apikey: {ApiKey}
enterprise:
  imagem:
    versao: 2.0.0
historicoImplantacoes:
  - data: 2026-09-05-10-00
    tipo: linux
    sistemas:
      - chave: enterprise
        caminho: enterprise.imagem.versao
        versao: 1.9.0
");
            Gravar(Path.Combine(unidade, "temp", "muatualizador-1.log"), $"conexão com o banco: senha={SenhaBanco}\n");
            Gravar(Path.Combine(unidade, "temp", "outro-programa.log"), "fora dos prefixos\n");
            string logDoPrograma = "SelsaTro." + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            Gravar(Path.Combine(unidade, "temp", logDoPrograma), $"login {SenhaAdministrador} mongodb {SenhaNumerica}\n");
            Gravar(Path.Combine(baseInstalacao, "enterprise", "logs", "stdout"), $"x-api-key: {ApiKey}\n");
            var conexao = await ConexaoConfirmada();
            // A random suffix keeps the container and the log file from colliding with other runs.
            string nome = "coleta-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using var sessao = new SessaoServidorLinux(conexao);
            await Rodar(sessao, $"mkdir -p ~/enterprise/logs && echo 'ssh {SenhaSsh}' > ~/enterprise/logs/{nome}.log");
            // The container prints both secrets once and then stays alive, so its log exists when
            // collection runs.
            string id = await Rodar(sessao, $"docker run -d --name {nome} selsatro/web:1 sh -c " +
                SessaoServidorLinux.CitarArgumento($"echo 'login {SenhaSsh} {SenhaBanco}'; exec sleep infinity"));
            try
            {
                // Polls up to 50 times with 100 ms pauses, about 5 seconds, until the container
                // output appears.
                for (int i = 0; i < 50 && !(await Rodar(sessao, "docker logs " + id)).Contains("login"); i++) await Task.Delay(100);
                var configuracoes = new ObterConfiguracoes().obter(Script, arquivoConfiguracao, null);

                var (arquivos, _) = await new ColetarLogs(configuracoes, conexao, SenhaCriptografia, unidade)
                    .GerarAsync(destino, DateTimeOffset.Now.AddHours(-1), $"[ETAPA]|Backup\nsenha {SenhaCriptografia}\n", null, CancellationToken.None);

                using var zip = Abrir(destino);
                var nomes = zip.Entries.Select(e => e.FullName).ToList();
                // Every listed entry must be present; other entries are allowed.
                Assert.Subset(nomes.ToHashSet(), new[]
                {
                    "atualizador/resumo-da-configuracao.txt", "atualizador/historico-de-implantacoes.json", "atualizador/ultima-implantacao.txt",
                    "windows/temp/muatualizador-1.log", "windows/temp/" + logDoPrograma, "windows/enterprise/stdout", "linux/estado-do-servidor.txt",
                    "linux/docker/containers.txt", "linux/docker/inventario.json", $"linux/docker/{nome}-{id.Substring(0, 12)}.log",
                    $"linux/aplicacoes/enterprise/logs/{nome}.log", "LEIAME.md"
                }.ToHashSet());
                Assert.DoesNotContain("windows/temp/outro-programa.log", nomes);
                // The returned count leaves out LEIAME.md.
                Assert.Equal(nomes.Count - 1, arquivos);
                Assert.Contains("enterprise.imagem.versao = 2.0.0", Texto(zip, "atualizador/resumo-da-configuracao.txt"));
                Assert.Contains("\"versaoConfigurada\": \"2.0.0\"", Texto(zip, "atualizador/historico-de-implantacoes.json"));
                Assert.Contains("· Scripts v1.0.0.", Texto(zip, "LEIAME.md"));
                // Each secret becomes its own eight asterisks, so two secrets give two masks.
                Assert.Contains("login ******** ********", Texto(zip, $"linux/docker/{nome}-{id.Substring(0, 12)}.log"));
                foreach (string entrada in nomes)
                {
                    string texto = Texto(zip, entrada);
                    Assert.DoesNotContain(new[] { SenhaSsh, SenhaBanco, SenhaCriptografia, ApiKey, SenhaAdministrador, SenhaNumerica }, s => texto.Contains(s));
                }
                foreach (string entrada in new[] { "atualizador/ultima-implantacao.txt", "windows/temp/muatualizador-1.log", "windows/enterprise/stdout", $"linux/aplicacoes/enterprise/logs/{nome}.log" })
                    Assert.Contains("********", Texto(zip, entrada));
            }
            finally
            {
                // Runs even when an assertion fails, so the container and the server-side log
                // never outlive the test.
                await Rodar(sessao, $"docker rm -f {id}; rm -f ~/enterprise/logs/{nome}.log");
            }
        }

        [Fact]
        public async Task GerarAsync_PastaAusenteEServidorInalcancavelViramAvisosEOPacoteSai()
        {
            string unidade = NovaPasta(), destino = Path.Combine(NovaPasta(), "logs.zip");
            Gravar(Path.Combine(unidade, "temp", "muinstalador.log"), "instalado\n");
            // Loopback, but nothing listens on port 22 of this address.
            var conexao = new DadosConexaoServidorLinux { TipoConexao = "SSH", Host = "127.0.0.2", Usuario = Usuario, Senha = SenhaSsh };

            // No configuration and no password, so only the drive folder and the unreachable
            // server are tried.
            var (arquivos, avisos) = await new ColetarLogs(null, conexao, null, unidade)
                .GerarAsync(destino, DateTimeOffset.Now.AddDays(-1), null, null, CancellationToken.None);

            using var zip = Abrir(destino);
            Assert.Equal(new[] { "windows/temp/muinstalador.log", "LEIAME.md" }, zip.Entries.Select(e => e.FullName));
            Assert.Equal(1, arquivos);
            string leiame = Texto(zip, "LEIAME.md");
            Assert.Contains("- windows/httperr · diretório indisponível", leiame);
            Assert.Contains("- Pasta convencional enterprise/logs · indisponível", leiame);
            Assert.Contains("- O resumo do servidor Linux ficou indisponível (SocketException).", leiame);
            Assert.Contains("- Não foi possível obter os logs Docker (SocketException).", leiame);
            // The returned warning count must equal the bullet lines from the warnings heading to
            // the end of the file.
            Assert.Equal(avisos, leiame.Substring(leiame.IndexOf("## Avisos de coleta")).Split('\n').Count(l => l.StartsWith("- ")));
        }

        [Fact]
        public async Task GerarAsync_CortaArquivoGrandeNaCaudaEPulaOQueNaoCabeNoPacote()
        {
            // Each line is 1024 bytes, so 8 * 1024 lines make exactly 8 MiB.
            string linha = new string('x', 1023) + "\n";
            string oitoMiB = string.Concat(Enumerable.Repeat(linha, 8 * 1024));
            string unidade = NovaPasta(), destino = Path.Combine(NovaPasta(), "logs.zip");
            // 15 bytes plus 8 MiB is just over the limit.
            Gravar(Path.Combine(unidade, "temp", "muweb-1.log"), "inicio cortado\n" + oitoMiB);
            using (var gz = new GZipStream(File.Create(Path.Combine(unidade, "temp", "muweb-2.log.gz")), CompressionLevel.Fastest))
                gz.Write(Encoding.UTF8.GetBytes("inicio cortado\n" + oitoMiB + oitoMiB));

            await new ColetarLogs(null, null, null, unidade).GerarAsync(destino, DateTimeOffset.Now.AddDays(-1), null, null, CancellationToken.None);

            using (var zip = Abrir(destino))
            {
                // The kept tail drops the first line and also the first body line: 8,388,608 -
                // 1024 = 8,387,584 bytes, always ending on a line boundary.
                Assert.Equal(oitoMiB.Substring(linha.Length), Texto(zip, "windows/temp/muweb-1.log"));
                string cauda = Texto(zip, "windows/temp/muweb-2.log");
                // The tail must fit in 8 MiB, hold whole lines only and be a suffix of the
                // content.
                Assert.True(cauda.Length <= 8 * MiB && cauda.Length % linha.Length == 0 && oitoMiB.EndsWith(cauda), cauda.Length.ToString());
                string leiame = Texto(zip, "LEIAME.md");
                Assert.Contains("- Somente o trecho mais recente foi incluído em windows/temp/muweb-1.log.", leiame);
                Assert.Contains("- Somente o trecho mais recente foi incluído em windows/temp/muweb-2.log.", leiame);
            }

            // 32 files of exactly 8 MiB after the deployment log: 256 MiB of text do not fit, so
            // one of them stays out whatever the listing order, and the small file still goes in.
            unidade = NovaPasta();
            for (int i = 0; i < 32; i++)
                Gravar(Path.Combine(unidade, "temp", $"muweb-{i}.log"), oitoMiB);
            Gravar(Path.Combine(unidade, "temp", "muweb-pequeno.log"), "pequeno\n");

            var (arquivos, _) = await new ColetarLogs(null, null, null, unidade)
                .GerarAsync(destino, DateTimeOffset.Now.AddDays(-1), "log da implantação", null, CancellationToken.None);

            using (var zip = Abrir(destino))
            {
                // Exactly one of the 32 full-size files is skipped.
                Assert.Equal(31, zip.Entries.Count(e => e.Length == 8 * MiB));
                Assert.NotNull(zip.GetEntry("windows/temp/muweb-pequeno.log"));
                Assert.Equal(33, arquivos);
                // The package limit yields a single warning line, not one per skipped file.
                Assert.Single(Texto(zip, "LEIAME.md").Split('\n'), l => l.Contains("limite de 256 MiB"));
            }
        }

        [Fact]
        public async Task GerarAsync_CanceladoNoMeioNaoTocaOPacoteAnteriorNemDeixaTemporario()
        {
            // An existing package that a cancelled run must leave as it is.
            string unidade = NovaPasta(), pasta = NovaPasta(), destino = Gravar(Path.Combine(pasta, "logs.zip"), "pacote anterior");
            Gravar(Path.Combine(unidade, "temp", "muinstalador.log"), "instalado\n");
            using var cancelamento = new CancellationTokenSource();
            // Cancels as soon as the Windows stage is reported, which is midway through
            // collection.
            var progresso = new ProgressoImediato(etapa => { if (etapa.StartsWith("Coletando logs do Windows")) cancelamento.Cancel(); });

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new ColetarLogs(null, null, null, unidade)
                .GerarAsync(destino, DateTimeOffset.Now.AddDays(-1), null, progresso, cancelamento.Token));

            // Only the old file remains, so no temporary package is left in the folder.
            Assert.Equal(new[] { destino }, Directory.GetFiles(pasta));
            Assert.Equal("pacote anterior", File.ReadAllText(destino));
        }

        /// <summary>Reports on the calling thread, unlike Progress&lt;T&gt;.</summary>
        sealed class ProgressoImediato : IProgress<string>
        {
            readonly Action<string> acao;
            public ProgressoImediato(Action<string> acao) => this.acao = acao;
            /// <summary>
            /// The action runs inside Report, so the token is already cancelled before the
            /// collector goes on to its next step.
            /// </summary>
            public void Report(string valor) => acao(valor);
        }
    }
}
