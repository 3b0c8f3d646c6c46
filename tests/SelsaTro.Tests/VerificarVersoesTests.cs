using System;
using System.IO;
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.VersoesSoftwares;
using Xunit;

namespace SelsaTro.Tests
{
    /// <summary>
    /// The tests change shared settings, and xUnit runs tests in one collection one after another.
    /// </summary>
    [Collection("appSettings")]
    public class VerificarVersoesTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string pasta = Directory.CreateTempSubdirectory("selsatro-versoes-").FullName;

        public void Dispose()
        {
            Directory.Delete(pasta, true);
            ConfiguracaoDeTeste.Definir();
        }

        /// <summary>Publishes a version file in the temp folder and returns its file:// address.</summary>
        private string publicar(string nome, string versao)
        {
            var arquivo = Path.Combine(pasta, nome);
            // The trailing newline must be tolerated by the checks, since the up-to-date cases
            // still pass with it.
            File.WriteAllText(arquivo, versao + "\n");
            return new Uri(arquivo).AbsoluteUri;
        }

        [Fact]
        public void Inicio_ComparaCadaComponenteComAVersaoPublicada()
        {
            File.WriteAllText(Path.Combine(pasta, "package.json"), "{\"version\": \"1.9.0\"}");
            ConfiguracaoDeTeste.Definir(
                ("diretorioScriptsImplantacao", pasta),
                ("enderecoVersaoInstalador", publicar("instalador.txt", "1.0")),
                ("enderecoVersaoAtualizador", publicar("atualizador.txt", typeof(ObterVersaoAssembly).Assembly.GetName().Version.ToString())),
                ("enderecoVersaoScriptsImplantacao", publicar("scripts.txt", "v1.10.0")));

            // As in Window_Loaded; off Windows (or without permission) the write only logs its failure.
            AtualizarVersaoAtualizadorNoRegistro.Atualizar();

            // No installer has recorded its version in the registry here.
            Assert.Equal(RespostaVerificacaoVersaoSoftware.VERSAO_NAO_IDENTIFICADA, VerificarVersaoInstalador.Verificar());
            Assert.Equal(RespostaVerificacaoVersaoSoftware.VERSAO_ATUALIZADA, VerificarVersaoAtualizador.Verificar());
            // 1.9.0 < 1.10.0 as versions, not as text.
            Assert.Equal(RespostaVerificacaoVersaoSoftware.VERSAO_DESATUALIZADA, VerificarVersaoScriptsImplantacao.Verificar());
            // Missing parts count as 0: the installed 1.9.0 is the published 1.9.0.0.
            publicar("scripts.txt", "1.9.0.0");
            Assert.Equal(RespostaVerificacaoVersaoSoftware.VERSAO_ATUALIZADA, VerificarVersaoScriptsImplantacao.Verificar());
        }

        [Fact]
        public void Scripts_SemPackageJsonNaoIdentificadaESemArquivoPublicadoFalhaFtp()
        {
            // Only the published file exists at first, and there is no package.json to read the
            // installed version from.
            var publicado = publicar("scripts.txt", "1.0.0");
            ConfiguracaoDeTeste.Definir(("diretorioScriptsImplantacao", pasta), ("enderecoVersaoScriptsImplantacao", publicado));

            Assert.Equal(RespostaVerificacaoVersaoSoftware.VERSAO_NAO_IDENTIFICADA, VerificarVersaoScriptsImplantacao.Verificar());

            File.WriteAllText(Path.Combine(pasta, "package.json"), "{\"version\": \"1.0.0\"}");
            // The installed version can now be read, but the published address points at a deleted
            // file.
            File.Delete(Path.Combine(pasta, "scripts.txt"));
            Assert.Equal(RespostaVerificacaoVersaoSoftware.FALHA_FTP, VerificarVersaoScriptsImplantacao.Verificar());
        }
    }
}
