/*
 * Runs the configuration use cases end to end against the real PowerShell script, each test on
 * YAML written into its own fresh temp folder. A static constructor writes one RSA key pair for
 * the whole class. NovoArquivoCriptografado encrypts a new file with a password and the public
 * key, leaving only the .enc and .encm siblings. The tests read those back through
 * ObterConfiguracoes, DecriptografarUsandoSenha or DecriptografarUsandoChavePrivada. Valor walks a
 * dotted path through the nested PSObject tree that the script returns. Tests share only the key
 * folder and the app settings that the collection attribute guards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Security.Cryptography;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using Xunit;

namespace SelsaTro.Tests
{
    /// <summary>
    /// xUnit runs the tests of one named collection one after another, which matters because the
    /// version test rewrites app settings through ConfiguracaoDeTeste.Definir.
    /// </summary>
    [Collection("appSettings")]
    public class ArquivoDeConfiguracaoTests
    {
        private static readonly string Script = Path.Combine(ConfiguracaoDeTeste.DiretorioScripts, "configuracoesGalraroWeb.ps1");
        private static readonly string EncryptUtils = Path.Combine(ConfiguracaoDeTeste.DiretorioScripts, "encriptacao", "encryptUtils.ps1");
        /// <summary>
        /// Created once, when the static fields first initialize, so every test in the run encrypts
        /// with the same key pair.
        /// </summary>
        private static readonly string Chaves = Directory.CreateTempSubdirectory("selsatro-chaves").FullName;
        private static readonly string ChavePublica = Path.Combine(Chaves, "publica.pem");
        private static readonly string ChavePrivada = Path.Combine(Chaves, "privada.pem");

        private const string Yaml = @"versao: 2
dadosRelease:
  referencia: Release WEB 7
  clonarRepositorio: true
enterprise:
  reprocessamentoCustoMedioOnline:
    hora: ""03""
cassini:
  numeroDeDiasDeLogs: 15
historicoInstalacoes:
  - 2026-09-04-17-00::Release WEB 6
";

        static ArquivoDeConfiguracaoTests()
        {
            using var rsa = RSA.Create(2048);
            File.WriteAllText(ChavePublica, rsa.ExportSubjectPublicKeyInfoPem());
            File.WriteAllText(ChavePrivada, rsa.ExportEncryptedPkcs8PrivateKeyPem("chave",
                new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 10000)));
        }

        private static string NovoArquivo(string yaml = Yaml)
        {
            // A new folder per call lets the file name stay fixed without collisions; encryption
            // writes its .enc and .encm files next to it.
            var arquivo = Path.Combine(Directory.CreateTempSubdirectory("selsatro-config").FullName, "galraroWeb.yaml");
            File.WriteAllText(arquivo, yaml);
            return arquivo;
        }

        private static string NovoArquivoCriptografado(string senha, string yaml = Yaml)
        {
            var arquivo = NovoArquivo(yaml);
            new CriptografarArquivoConfiguracao().criptografar(arquivo, EncryptUtils, senha, ChavePublica, true);
            return arquivo;
        }

        /// <summary>
        /// Splits the path on '.' and indexes each segment into the current object's Properties, so
        /// "dadosRelease.referencia" reads referencia from the dadosRelease child. Every step
        /// before the last must be a PSObject or the cast throws.
        /// </summary>
        private static object Valor(PSObject configuracoes, string caminho)
        {
            object atual = configuracoes;
            foreach (var nome in caminho.Split('.'))
                atual = ((PSObject)atual).Properties[nome].Value;
            return atual;
        }

        /// <summary>
        /// Checks that YAML scalars keep their types through the script: bool, int, quoted string
        /// and a sequence that arrives as object[].
        /// </summary>
        [Fact]
        public void ObterConfiguracoes_LeAArvoreComOsTiposDoYaml()
        {
            var configuracoes = new ObterConfiguracoes().obter(Script, NovoArquivo(), null);

            Assert.Equal("Release WEB 7", Valor(configuracoes, "dadosRelease.referencia"));
            Assert.Equal(true, Valor(configuracoes, "dadosRelease.clonarRepositorio"));
            Assert.Equal("03", Valor(configuracoes, "enterprise.reprocessamentoCustoMedioOnline.hora"));
            Assert.Equal(15, Valor(configuracoes, "cassini.numeroDeDiasDeLogs"));
            Assert.Equal(new object[] { "2026-09-04-17-00::Release WEB 6" }, Valor(configuracoes, "historicoInstalacoes"));
        }

        [Fact]
        public void ObterConfiguracoes_ArquivoLimpoVenceSenaoDecifraOEncComASenha()
        {
            // The encrypted text differs from the plain one, so the returned value shows which
            // source was read.
            var arquivo = NovoArquivoCriptografado("s3nha", Yaml.Replace("Release WEB 7", "Release WEB cifrada"));
            // Recreates the plain file that encryption removed, so both sources exist at once.
            File.WriteAllText(arquivo, Yaml);
            var obterConfiguracoes = new ObterConfiguracoes();

            Assert.Equal("Release WEB 7", Valor(obterConfiguracoes.obter(Script, arquivo, "s3nha"), "dadosRelease.referencia"));
            File.Delete(arquivo);
            // With the plain file gone, the same call falls back to decrypting .enc with the
            // password.
            Assert.Equal("Release WEB cifrada", Valor(obterConfiguracoes.obter(Script, arquivo, "s3nha"), "dadosRelease.referencia"));
            // A null password means the plain file, which is gone.
            var semSenha = obterConfiguracoes.obterComDiagnostico(Script, arquivo, null);
            // A missing plain file with no password is a failure, but it is not classed as a wrong
            // password.
            Assert.False(semSenha.Sucesso);
            Assert.False(semSenha.SenhaInvalida);
            Assert.ThrowsAny<Exception>(() => obterConfiguracoes.obter(Script, arquivo, null));
        }

        [Fact]
        public void ValidarSenha_SenhaErradaPedeSenhaEArquivoAusenteOuIlegivelDaErro()
        {
            var arquivo = NovoArquivoCriptografado("s3nha");
            var validarSenha = new ValidarSenha();

            Assert.True(validarSenha.validarComDiagnostico(Script, arquivo, "s3nha").Sucesso);

            // A wrong password must be classified so the caller asks again. Its diagnostic text
            // must not echo the password that was typed.
            var senhaErrada = validarSenha.validarComDiagnostico(Script, arquivo, "errada");
            Assert.Equal(TipoResultadoValidacaoConfiguracao.SenhaInvalida, senhaErrada.Tipo);
            Assert.True(senhaErrada.DeveSolicitarSenha);
            Assert.DoesNotContain("errada", senhaErrada.Diagnostico);

            // A missing file is a different failure class that must not trigger a password prompt.
            var ausente = validarSenha.validarComDiagnostico(Script, arquivo + ".outro", "s3nha");
            Assert.Equal(TipoResultadoValidacaoConfiguracao.ArquivoNaoEncontrado, ausente.Tipo);
            Assert.False(ausente.DeveSolicitarSenha);

            // An unclosed flow sequence makes the YAML unparseable.
            var ilegivel = NovoArquivo("dadosRelease: [aberto");
            var falha = validarSenha.validarComDiagnostico(Script, ilegivel, null);
            Assert.Equal(TipoResultadoValidacaoConfiguracao.FalhaLeitura, falha.Tipo);
            Assert.False(falha.DeveSolicitarSenha);
            // Both use cases must produce the same read-failure message from the same diagnostic.
            Assert.Equal(ValidarSenha.montarMensagemFalhaLeitura(new ObterConfiguracoes().obterComDiagnostico(Script, ilegivel, null)), falha.Mensagem);
        }

        [Fact]
        public void AlterarConfiguracoes_GravaAArvoreEComSenhaODeixaCriptografado()
        {
            var arquivo = NovoArquivo();
            var obterConfiguracoes = new ObterConfiguracoes();
            var configuracoes = obterConfiguracoes.obter(Script, arquivo, null);
            ((PSObject)Valor(configuracoes, "dadosRelease")).Properties["referencia"].Value = "Release WEB 8";

            new AlterarConfiguracoes().salvar(arquivo, Script, configuracoes, null, ChavePublica, false);
            var relida = obterConfiguracoes.obter(Script, arquivo, null);
            Assert.Equal("Release WEB 8", Valor(relida, "dadosRelease.referencia"));
            // Rewriting must keep the bool, the quoted string and the int types from the original
            // file.
            Assert.Equal(true, Valor(relida, "dadosRelease.clonarRepositorio"));
            Assert.Equal("03", Valor(relida, "enterprise.reprocessamentoCustoMedioOnline.hora"));
            Assert.Equal(15, Valor(relida, "cassini.numeroDeDiasDeLogs"));
            Assert.False(File.Exists(arquivo + ".enc"));

            // With a password, the plain file is removed, and later reads need that password.
            new AlterarConfiguracoes().salvar(arquivo, Script, relida, "s3nha", ChavePublica, false);
            Assert.False(File.Exists(arquivo));
            Assert.Equal("Release WEB 8", Valor(obterConfiguracoes.obter(Script, arquivo, "s3nha"), "dadosRelease.referencia"));
        }

        [Fact]
        public void CriptografarArquivoConfiguracao_GeraEncEEncmEApagaOLimpo()
        {
            var arquivo = NovoArquivoCriptografado("s3nha");
            var saida = Path.Combine(Path.GetDirectoryName(arquivo), "recuperado.yaml");

            Assert.False(File.Exists(arquivo));
            Assert.Equal("Release WEB 7", Valor(new ObterConfiguracoes().obter(Script, arquivo, "s3nha"), "dadosRelease.referencia"));
            // The .encm copy opens with the private key and its passphrase alone, written here to
            // a different output file.
            Assert.True(new DecriptografarUsandoChavePrivada().decriptografar(arquivo + ".encm", EncryptUtils, saida, ChavePrivada, "chave"));
            // The recovered text must match the original exactly.
            Assert.Equal(Yaml, File.ReadAllText(saida));
        }

        [Fact]
        public void Decriptografar_SoASenhaCertaDecifraEArquivoAnteriorNaoContaComoSucesso()
        {
            var arquivo = NovoArquivoCriptografado("s3nha");
            var decriptografarUsandoSenha = new DecriptografarUsandoSenha();

            // A wrong password returns false, sets a message and leaves no plain file behind.
            Assert.False(decriptografarUsandoSenha.decriptografar(arquivo + ".enc", EncryptUtils, arquivo, "errada"));
            Assert.NotNull(decriptografarUsandoSenha.UltimaMensagem);
            Assert.False(File.Exists(arquivo));

            Assert.True(decriptografarUsandoSenha.decriptografar(arquivo + ".enc", EncryptUtils, arquivo, "s3nha"));
            Assert.Equal(Yaml, File.ReadAllText(arquivo));

            // The plain file is already there, so only the script's own answer tells success.
            Assert.False(new DecriptografarUsandoChavePrivada().decriptografar(arquivo + ".encm", EncryptUtils, arquivo, ChavePrivada, "errada"));
        }

        [Fact]
        public void GerenciarVersoes_ArquivoMaisAntigoQueOModeloRecebeVersaoESecoesEVoltaCriptografado()
        {
            var arquivo = NovoArquivoCriptografado("s3nha");
            // Points the app settings at this encrypted file and key, and requires encrypted
            // files.
            ConfiguracaoDeTeste.Definir(("enderecoArquivoConfiguracao", arquivo), ("enderecoChavePublica", ChavePublica),
                ("forcarUsoDeArquivosCriptografados", "true"));
            var gerenciarVersoes = new GerenciarVersoes();

            // versao 2 in the file is older than the template, so an update is due.
            Assert.True(gerenciarVersoes.necessitaAtualizarVersao(new ObterConfiguracoes().obterComDiagnostico(Script, arquivo, "s3nha")));

            gerenciarVersoes.atualizarArquivoConfiguracao("s3nha");

            Assert.False(File.Exists(arquivo));
            var atualizada = new ObterConfiguracoes().obter(Script, arquivo, "s3nha");
            // The update raises versao to 3, keeps existing values and adds template sections such
            // as servicos.rest with its default.
            Assert.Equal(3, Valor(atualizada, "versao"));
            Assert.Equal("Release WEB 7", Valor(atualizada, "dadosRelease.referencia"));
            Assert.Equal(false, Valor(atualizada, "servicos.rest.configurar"));
            // Once updated, the same check reports nothing left to do.
            Assert.False(gerenciarVersoes.necessitaAtualizarVersao(new ObterConfiguracoes().obterComDiagnostico(Script, arquivo, "s3nha")));
        }

        [Fact]
        public void HistoricoInstalacoes_LeOHistoricoERestaurarGravaAsVersoesEscolhidas()
        {
            // Holds one malformed history entry ("data ruim") and a Linux system whose path
            // (fantasma.versao) does not exist in the tree.
            var arquivo = NovoArquivo(@"dadosRelease:
  referencia: Release WEB 7
enterprise:
  imagem:
    versao: 2.0.0
historicoInstalacoes:
  - 2026-09-04-17-00::Release WEB 6
  - data ruim
historicoImplantacoes:
  - data: 2026-09-05-10-00
    tipo: linux
    etapasComErro: [Backup]
    sistemas:
      - chave: enterprise
        caminho: enterprise.imagem.versao
        versao: 1.9.0
      - chave: fantasma
        caminho: fantasma.versao
        versao: 0.1
  - data: 2026-09-06-10-00
    releaseWeb: Release WEB 7
");
            var configuracoes = new ObterConfiguracoes().obter(Script, arquivo, null);
            var ignoradas = new List<string>();

            var historicos = HistoricoInstalacoes.Ler(configuracoes, ignoradas, false);

            // The malformed entry is collected into the list instead of making Ler fail.
            Assert.Equal(new[] { "data ruim" }, ignoradas);
            // Windows history lists the newest first, and that entry is flagged as the version
            // currently configured.
            Assert.Equal(new[] { "Release WEB 7", "Release WEB 6" }, historicos.Windows.Select(h => h.Referencia));
            Assert.True(historicos.Windows[0].EhVersaoAtual);
            var linux = Assert.Single(historicos.Linux);
            // The type text includes the steps that failed in that deployment.
            Assert.Equal("Executar apenas sistemas Linux (com erro em Backup do galraroWeb)", linux.Tipo);
            // VersaoAtual is read from the tree at the system's caminho, not from the history.
            Assert.Equal("2.0.0", linux.Sistemas[0].VersaoAtual);

            Assert.Equal(new[] { "fantasma.versao" }, linux.Restaurar(configuracoes));
            historicos.Windows[1].Restaurar(configuracoes);
            new AlterarConfiguracoes().salvar(arquivo, Script, configuracoes, null, ChavePublica, false);
            var restaurada = new ObterConfiguracoes().obter(Script, arquivo, null);
            Assert.Equal("1.9.0", HistoricoInstalacoes.ObterValor(restaurada, "enterprise.imagem.versao"));
            Assert.Equal("Release WEB 6", HistoricoInstalacoes.ObterValor(restaurada, "dadosRelease.referencia"));
        }

        [Fact]
        public void SessaoPowerShellConfiguracoes_AquecerVoltaLogoENuncaLanca()
        {
            var lento = Path.Combine(Directory.CreateTempSubdirectory("selsatro-script").FullName, "lento.ps1");
            // A script that sleeps 3 seconds before dot-sourcing the real one makes any waiting on
            // its load measurable.
            File.WriteAllText(lento, "Start-Sleep -Seconds 3; . '" + Script + "'");
            var relogio = Stopwatch.StartNew();

            SessaoPowerShellConfiguracoes.Aquecer(lento);
            // Aquecer must return before the 3-second load finishes.
            Assert.True(relogio.Elapsed < TimeSpan.FromSeconds(2));
            // The warmed session still answers normal reads.
            Assert.Equal("Release WEB 7", Valor(new ObterConfiguracoes().obter(lento, NovoArquivo(), null), "dadosRelease.referencia"));

            var inexistente = lento + ".naoExiste";
            // An unloadable script must not make Aquecer throw; the failure shows up later as an
            // unsuccessful diagnostic.
            SessaoPowerShellConfiguracoes.Aquecer(inexistente);
            Assert.False(new ObterConfiguracoes().obterComDiagnostico(inexistente, NovoArquivo(), null).Sucesso);
        }
    }
}
