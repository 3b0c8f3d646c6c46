/*
 * Runs the PowerShell deployment scripts from the stubs directory against a temporary YAML
 * configuration, passing every emitted line to EtapasExecucao. It then checks which steps finished
 * and what the scripts wrote back into the configuration and its deployment history. The
 * appSettings collection keeps these tests from running alongside others that rewrite the shared
 * config file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Newtonsoft.Json.Linq;
using SelsaTro.CasosDeUso;
using SelsaTro.Views;
using Xunit;

namespace SelsaTro.Tests
{
    [Collection("appSettings")]
    public class ImplantacaoTests
    {
        /// <summary>
        /// Baseline configuration: empty enterprise image version, lorlaVo at 3.1.5, intercompany
        /// off and an empty history. Tests alter it with string replacements.
        /// </summary>
        private const string Configuracao = @"versao: 1
dadosRelease: {referencia: release-2026.11}
fazerBackupGalraroWeb: true
acessos:
  banco: {host: 127.0.0.1, nomeBanco: galraro}
  servidorLinux: {configurar: true, host: 127.0.0.1, usuario: suporte}
enterprise: {configurar: true, imagem: {versao: ''}, certificadosPix: {configurado: true}}
lorlaVo: {configurar: true, versao: 3.1.5}
intercompany: {configurar: false, versao: 1.9.0}
historicoImplantacoes: []
";

        /// <summary>
        /// xUnit creates a new instance per test, so the log, steps and completion flag start fresh
        /// for each one.
        /// </summary>
        private readonly ConfiguracoesAtualizador conf = new ConfiguracoesAtualizador();
        private readonly EtapasExecucao etapas = new EtapasExecucao();
        private readonly List<string> log = new List<string>();
        private bool concluido;

        /// <summary>
        /// Each call writes the YAML into its own new temporary directory and points
        /// enderecoArquivoConfiguracao at it. When a password is given, the file is saved again in
        /// encrypted form through the scripts' own save function.
        /// </summary>
        private string criarConfiguracao(string yaml, string senha = null)
        {
            var arquivo = Path.Combine(Directory.CreateTempSubdirectory().FullName, "galraroWeb.yaml");
            File.WriteAllText(arquivo, yaml);
            ConfiguracaoDeTeste.Definir(("enderecoArquivoConfiguracao", arquivo));
            if (senha != null)
                powerShell(". $d/configuracoesGalraroWeb.ps1; mu.salvarArquivoConfiguracao $a (mu.lerArquivoConfiguracao $a) $s", arquivo, senha);
            return arquivo;
        }

        /// <summary>
        /// Uses the scripts' reader so an encrypted file is decrypted with the same password;
        /// exactly one object is expected.
        /// </summary>
        internal static PSObject lerConfiguracao(string arquivo, string senha = null) =>
            powerShell(". $d/configuracoesGalraroWeb.ps1; mu.lerArquivoConfiguracao $a $s", arquivo, senha).Single();

        /// <summary>
        /// ConvertTo-Json with depth 20 keeps the nested history and system entries, which a
        /// shallower default depth would cut off.
        /// </summary>
        internal static JObject ler(string arquivo, string senha = null) =>
            JObject.Parse(powerShell("$a | ConvertTo-Json -Depth 20", lerConfiguracao(arquivo, senha)).Single().ToString());

        /// <summary>
        /// The script receives the scripts directory as $d, then the given values in order as $a
        /// and $s. Any error-stream output fails the test and shows the error text.
        /// </summary>
        private static System.Collections.ObjectModel.Collection<PSObject> powerShell(string script, params object[] valores)
        {
            using var ps = PowerShell.Create();
            ps.AddScript("param($d, $a, $s) " + script).AddArgument(ConfiguracaoDeTeste.DiretorioScripts);
            foreach (var valor in valores)
                ps.AddArgument(valor);
            var saida = ps.Invoke();
            Assert.False(ps.HadErrors, string.Join("\n", ps.Streams.Error));
            return saida;
        }

        /// <summary>
        /// Every line is both kept raw and fed to the step parser. The configuration path comes
        /// from ConfiguracoesAtualizador, which reads the appSettings set by criarConfiguracao.
        /// </summary>
        private void executar(string script, string senha = null, string releaseWeb = null, string docker = null)
        {
            IExecutarScriptInstalacao execucao = new ExecutarScriptInstalacao();
            execucao.LogEmitido += linha => { log.Add(linha); etapas.Processar(linha); };
            execucao.Concluido += () => concluido = true;
            execucao.executar(script, conf.enderecoArquivoConfiguracao(), null, senha, releaseWeb, docker);
        }

        /// <summary>
        /// Ids of completed steps, in the order EtapasExecucao lists them.
        /// </summary>
        private string[] concluidas => etapas.Etapas.Where(e => e.Situacao == SituacaoEtapa.Concluida).Select(e => e.Id).ToArray();

        [Fact]
        public void InstalacaoCompleta_ConfiguracaoCriptografadaVersoesRevisadasEHistorico()
        {
            var arquivo = criarConfiguracao(Configuracao, "s3nha");

            // The release reference is overridden, and the Docker JSON asks for enterprise 3.18.2
            // at the configuration path enterprise.imagem.versao.
            executar(conf.enderecoScriptInstalacao(), "s3nha", "release-2026.12",
                "{\"enterprise\":{\"chave\":\"enterprise\",\"caminho\":\"enterprise.imagem.versao\",\"versao\":\"3.18.2\"}}");
            etapas.Finalizar(true);

            Assert.True(concluido);
            Assert.Equal(new[] { "Validacoes", "Parada dos servicos", "Backup", "ReleaseWeb", "Finalizacao do IIS", "Enterprise", "LorlaVo", "Historico" }, concluidas);
            Assert.Equal(SituacaoEtapa.NaoHabilitada, etapas.Etapas.Single(e => e.Id == "Intercompany").Situacao);
            Assert.False(File.Exists(arquivo));
            // After the encrypted run the plain file is gone, and an encrypted backup sits beside
            // it.
            Assert.True(File.Exists(arquivo + ".enc.bak"));
            var configuracao = ler(arquivo, "s3nha");
            Assert.Equal("release-2026.12", (string)configuracao["dadosRelease"]["referencia"]);
            var registro = configuracao["historicoImplantacoes"].Single();
            Assert.Equal(new object[] { "completa", "release-2026.12", false, 0 },
                new object[] { (string)registro["tipo"], (string)registro["releaseWeb"], (bool)registro["interrompida"], registro["etapasComErro"].Count() });
            // The history lists enterprise with the version from the Docker JSON and lorlaVo with
            // its YAML version; intercompany, which is not configured, is absent.
            Assert.Equal(new[] { "enterprise.imagem.versao=3.18.2", "lorlaVo.versao=3.1.5" },
                registro["sistemas"].Select(s => s["caminho"] + "=" + s["versao"]));
        }

        [Theory]
        [InlineData("enderecoScriptInstalacaoLinux", "linux", "Validacoes;Enterprise;LorlaVo;Historico")]
        [InlineData("enderecoScriptHardResetLinux", "hardResetLinux", "Validacoes;Remocao dos containers;Limpeza do Docker;Certificados Pix;Pasta do usuario;Historico")]
        [InlineData("enderecoScriptHardResetLorlaVo", "hardResetLorlaVo", "Validacoes;LorlaVo;Historico")]
        public void InstalacaoLinuxEHardResets_ExecutamAsEtapasERegistramNoHistorico(string endereco, string tipo, string esperadas)
        {
            // Gives enterprise a version so the Linux steps have a value to deploy.
            var arquivo = criarConfiguracao(Configuracao.Replace("versao: ''", "versao: 3.18.1"));

            // Reads the script path through the ConfiguracoesAtualizador method named in the
            // theory row.
            executar((string)typeof(ConfiguracoesAtualizador).GetMethod(endereco).Invoke(conf, null));

            Assert.True(concluido);
            Assert.Equal(esperadas.Split(';'), concluidas);
            var configuracao = ler(arquivo);
            Assert.Equal(tipo, (string)configuracao["historicoImplantacoes"].Single()["tipo"]);
            // Only the Linux hard reset clears enterprise.certificadosPix.configurado.
            Assert.Equal(tipo != "hardResetLinux", (bool)configuracao["enterprise"]["certificadosPix"]["configurado"]);
        }

        [Fact]
        public void EtapaSemValorNecessario_FalhaPulaAFinalizacaoDoIisESegueComOsDemais()
        {
            // Empties both the release reference and the lorlaVo version, so two steps lack a
            // required value.
            var arquivo = criarConfiguracao(Configuracao.Replace("release-2026.11", "''").Replace("versao: 3.1.5", "versao: ''"));

            // The run goes on past the failing steps and throws once at the end, with every
            // missing value in the message.
            var erro = Assert.Throws<InvalidOperationException>(() => executar(conf.enderecoScriptInstalacao(), docker:
                "{\"enterprise\":{\"versao\":\"3.18.2\"}}"));
            etapas.Finalizar(false);

            Assert.True(concluido);
            Assert.Contains("Falta dadosRelease.referencia", erro.Message);
            Assert.Contains("Falta lorlaVo.versao", erro.Message);
            Assert.Equal(new[] { "ReleaseWeb", "LorlaVo" }, etapas.IdsConhecidosComErro);
            // With ReleaseWeb failed, IIS finalization is skipped, yet Enterprise still completes.
            Assert.Equal(SituacaoEtapa.Pulada, etapas.Etapas.Single(e => e.Id == "Finalizacao do IIS").Situacao);
            Assert.Contains(concluidas, id => id == "Enterprise");
            Assert.Contains(log, l => l.StartsWith("[ERRO] E10 - LorlaVo"));
            // The failed steps are also saved in the history record.
            Assert.Equal(new[] { "ReleaseWeb", "LorlaVo" }, ler(arquivo)["historicoImplantacoes"].Single()["etapasComErro"].Select(e => (string)e));
        }

        [Fact]
        public void ScriptAusenteOuSaidaComCodigo_LancamEConcluidoSoDepoisDeExecutar()
        {
            criarConfiguracao(Configuracao);

            // A missing script fails before anything starts: no Concluido event and no log lines.
            Assert.Throws<FileNotFoundException>(() => executar(Path.Combine(ConfiguracaoDeTeste.DiretorioScripts, "ausente.ps1")));
            Assert.False(concluido);
            Assert.Empty(log);

            // Pointing at a YAML that does not exist makes the script exit with code 2, which
            // surfaces as a RuntimeException after Concluido has fired and without any step
            // markers.
            ConfiguracaoDeTeste.Definir(("enderecoArquivoConfiguracao", Path.Combine(Path.GetTempPath(), "nao-existe.yaml")));
            var erro = Assert.Throws<RuntimeException>(() => executar(conf.enderecoScriptInstalacao()));

            Assert.True(concluido);
            Assert.Equal("Script de instalacao retornou codigo 2", erro.Message);
            Assert.Contains(log, l => l.StartsWith("Arquivo de configuração não encontrado"));
            Assert.StartsWith("Falha ao executar instalação: A instalação terminou com erro.", log.Last());
            Assert.False(etapas.TemEtapas);
        }
    }
}
