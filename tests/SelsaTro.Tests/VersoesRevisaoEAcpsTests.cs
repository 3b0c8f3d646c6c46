/*
 * Tests version listing through Node scripts, the deployment review through a Python script, and
 * one-time ACP updates on a YAML configuration file. pastaCom builds a throwaway scripts folder
 * holding a single script at a relative path. Tests pass that folder to the code directly or set
 * it as diretorioScriptsImplantacao, so the scripts' output or failure drives the outcome. All
 * tests share the appSettings collection because they reconfigure shared settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SelsaTro.CasosDeUso;
using Xunit;

namespace SelsaTro.Tests
{
    [Collection("appSettings")]
    public class VersoesRevisaoEAcpsTests
    {
        private static string pastaCom(string arquivo, string conteudo)
        {
            var pasta = Directory.CreateTempSubdirectory().FullName;
            // The relative path may contain subfolders, which must exist before the write.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(pasta, arquivo)));
            File.WriteAllText(Path.Combine(pasta, arquivo), conteudo);
            return pasta;
        }

        [Fact]
        public async Task ListarVersoes_NomesEDatasEListagemReaproveitada()
        {
            ConfiguracaoDeTeste.Definir();
            var listagem = ListarVersoes.ListarAsync("enterprise\\listarImagensETagsExistentes.js", "3.18.1");
            var versoes = await listagem;

            Assert.Equal(new[] { "3.18.2", "3.18.1", "3.17.0" }, versoes.Select(v => v.Nome));
            Assert.Equal(new DateTimeOffset(2026, 12, 8, 14, 5, 0, TimeSpan.Zero).LocalDateTime, versoes[0].Data);
            // The same script and version give back the same Task, so the listing is reused. A
            // different version starts a new one.
            Assert.Same(listagem, ListarVersoes.ListarAsync("enterprise\\listarImagensETagsExistentes.js", "3.18.1"));
            Assert.NotSame(listagem, ListarVersoes.ListarAsync("enterprise\\listarImagensETagsExistentes.js", "3.19.0"));
            // The storybook listing returns the script's raw output, one name per line, each
            // ending in a newline.
            Assert.Equal("storybook-1.2.0\nstorybook-1.1.0\n", new ListarVersoesStorybookCRM().listar(null));
        }

        [Fact]
        public async Task ListarVersoes_ScriptAusenteOuFalhaDoNode()
        {
            // The script writes its message to standard error and exits with code 3. The expected
            // message shows that this text becomes the exception message without its trailing
            // newline.
            var pasta = pastaCom(Path.Combine("falha", "listarImagensETagsExistentes.js"), "console.error('Token sem acesso'); process.exit(3);");
            // This script writes about 600,000 characters to standard error before printing its
            // single name.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(pasta, "crm", "storybook")).FullName, "listarImagensETagsExistentes.js"),
                "process.stderr.write('aviso\\n'.repeat(100000)); console.log('storybook-1.0.0');");
            ConfiguracaoDeTeste.Definir(("diretorioScriptsImplantacao", pasta));

            Assert.Equal("Token sem acesso", (await Assert.ThrowsAsync<ListarVersoesException>(
                () => ListarVersoes.ListarAsync("falha\\listarImagensETagsExistentes.js"))).Message);
            Assert.StartsWith("Script de listagem não encontrado", (await Assert.ThrowsAsync<ListarVersoesException>(
                () => ListarVersoes.ListarAsync("ausente\\listarImagensETagsExistentes.js"))).Message);
            // Muito texto no erro padrão não trava a listagem do storybook.
            var storybook = Task.Run(() => new ListarVersoesStorybookCRM().listar(null));
            // Running the listing on Task.Run with a 30-second wait turns a hang into a test
            // failure instead of a blocked run.
            Assert.True(storybook.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal("storybook-1.0.0\n", storybook.Result);
        }

        [Fact]
        public async Task RevisaoImplantacao_PlanoEVersoesRevisadas()
        {
            var arquivo = Path.Combine(Directory.CreateTempSubdirectory().FullName, "galraroWeb.yaml");
            File.WriteAllText(arquivo, "dadosRelease: {referencia: Release-2026.12}\nservicos: {rest: {configurar: true}, segurancaWeb: {configurar: false}}\n" +
                "acessos: {servidorLinux: {configurar: true}}\nenterprise: {configurar: true, imagem: {versao: ''}}\nlorlaVo: {configurar: true, versao: 9.9}\n");

            // The installed versions are passed in: releaseWeb and enterprise have one, and
            // lorlaVo has none.
            var revisao = await RevisaoImplantacao.ConsultarAsync(ImplantacaoTests.lerConfiguracao(arquivo), false, null,
                new Dictionary<string, string> { ["releaseWeb"] = "release-2026.11", ["enterprise"] = "3.17.0" }, ConfiguracaoDeTeste.DiretorioScripts, CancellationToken.None);

            // releaseWeb's target is the lower-case reference, while rest keeps it as written.
            // enterprise moves from 3.17.0 to 3.18.2, the newest name the default listing returns.
            // lorlaVo has no installed version, so it is installed at 9.9.
            Assert.Equal(new[] { "releaseWeb:atualizar:release-2026.12", "rest:atualizar:Release-2026.12", "enterprise:atualizar:3.18.2", "lorlaVo:instalar:9.9" },
                revisao.Linhas.Select(l => $"{l.Chave}:{l.Acao}:{l.Destino}"));
            Assert.Equal("versão não encontrada no registro", revisao.Linhas[3].Detalhe);
            Assert.Equal("release-2026.12", revisao.ReleaseWebRevisado);
            // The empty enterprise image version in the YAML is filled with the revised version in
            // the returned JSON.
            Assert.Equal("3.18.2", (string)JsonConvert.DeserializeObject<dynamic>(revisao.VersoesDockerRevisadas).enterprise.versao);
            // segurancaWeb has configurar set to false, so it is listed as left out of the run.
            Assert.Contains("segurancaWeb", revisao.ForaDaExecucao);
            Assert.Contains("Intercompany", revisao.ForaDaExecucaoLinux);
            Assert.True(revisao.LinuxConfigurado && revisao.ReiniciaIis && revisao.ReiniciaLinux);
            Assert.Null(revisao.Aviso);
        }

        /// <summary>
        /// The cases are a script that prints valid JSON and then sleeps for 60 seconds, output
        /// that is not JSON, and exit code 1 with no output. The last case is valid JSON followed
        /// by exit code 1. Only the failing-without-JSON cases throw. The others return a result
        /// whose Aviso says the query ended early.
        /// </summary>
        [Theory]
        [InlineData("print('{\"linhas\": [], \"acoes\": []}', flush=True)\nimport time\ntime.sleep(60)", null)]
        [InlineData("print('sem json')", typeof(JsonReaderException))]
        [InlineData("import sys\nsys.exit(1)", typeof(InvalidOperationException))]
        [InlineData("print('{\"linhas\": []}')\nimport sys\nsys.exit(1)", null)]
        public async Task RevisaoImplantacao_TempoLimiteOuSaidaInvalida(string script, Type excecao)
        {
            // The script must sit at scriptsPython/prever_implantacao.py under the folder passed
            // as the scripts directory.
            var pasta = pastaCom(Path.Combine("scriptsPython", "prever_implantacao.py"), script);
            var consulta = RevisaoImplantacao.ConsultarAsync(ImplantacaoTests.lerConfiguracao(Path.Combine(ConfiguracaoDeTeste.DiretorioScripts, "galraroWeb-modelo.yaml")),
                true, null, new Dictionary<string, string>(), pasta, CancellationToken.None);

            if (excecao != null)
                Assert.IsType(excecao, await Record.ExceptionAsync(() => consulta));
            else
                Assert.StartsWith("A consulta de versões terminou antes", (await consulta).Aviso);
        }

        [Fact]
        public void ExecutarACPs_AplicaCadaAtualizacaoUmaVez()
        {
            var arquivo = Path.Combine(Directory.CreateTempSubdirectory().FullName, "galraroWeb.yaml");
            File.WriteAllText(arquivo, "cassini: {numeroDeDiasDeLogs: ''}\napi-gateway: {porta: 9000}\nenterprise: {reprocessamentoCustoMedioOnline: {hora: NAO_DEFINIDO}}\n");
            ConfiguracaoDeTeste.Definir(("enderecoArquivoConfiguracao", arquivo));

            new ExecutarACPs().executarAcpsAntigas();
            // The first run leaves numeroDeDiasDeLogs at 7. Putting back the empty value checks
            // that the second run does not apply that update again.
            File.WriteAllText(arquivo, File.ReadAllText(arquivo).Replace("numeroDeDiasDeLogs: 7", "numeroDeDiasDeLogs: ''"));
            new ExecutarACPs().executarAcpsAntigas();

            var configuracao = ImplantacaoTests.ler(arquivo);
            // The expected values are the re-blanked logs setting left empty, the port kept at
            // 9000 and the undefined hour set to 2.
            Assert.Equal(new[] { "", "9000", "2" }, new[] { configuracao["cassini"]["numeroDeDiasDeLogs"],
                configuracao["api-gateway"]["porta"], configuracao["enterprise"]["reprocessamentoCustoMedioOnline"]["hora"] }.Select(v => (string)v));
            // acpsExecutadas holds three entries after both runs.
            Assert.Equal(3, configuracao["acpsExecutadas"].Count());
        }
    }
}
