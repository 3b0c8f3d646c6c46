/*
 * Builds PowerShell objects by hand to drive the IIS sales-configuration helpers, then checks that
 * the folder check for administrator credentials warns about missing folders without leaving files
 * behind.
 */
using System.IO;
using System.Management.Automation;
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using Xunit;

namespace SelsaTro.Tests
{
    public class CredenciaisAdministradorTests
    {
        /// <summary>
        /// Builds a PSObject with note properties, the same shape the configuration reader returns,
        /// so nested objects can mimic a configuration tree.
        /// </summary>
        private static PSObject Objeto(params (string Nome, object Valor)[] propriedades)
        {
            var objeto = new PSObject();
            foreach (var (nome, valor) in propriedades)
                objeto.Properties.Add(new PSNoteProperty(nome, valor));
            return objeto;
        }

        [Fact]
        public void TemServicosAtivos_SoComConfigurarVerdadeiro()
        {
            // Only a boolean true in "configurar" marks a service as active; the string "true" and
            // false do not count.
            var servicos = Objeto(("rest", Objeto(("configurar", false))), ("orcamentoWeb", Objeto(("configurar", "true"))));
            Assert.False(ConfiguracaoVendasIis.TemServicosAtivos(servicos));
            Assert.False(ConfiguracaoVendasIis.TemServicosAtivos(null));

            // Adding one service with a boolean true is enough to flip the result.
            servicos.Properties.Add(new PSNoteProperty("financeiro", Objeto(("configurar", true))));
            Assert.True(ConfiguracaoVendasIis.TemServicosAtivos(servicos));
        }

        [Fact]
        public void ObterPastas_BaseGravavelImagensSoLeitura()
        {
            var configuracoes = Objeto(
                ("enderecos", Objeto(("diretorioBaseInstalacao", @" C:\GalraroWeb "))),
                ("servicos", Objeto(("imagensProdutos", Objeto(("diretorioAbsolutoInstalacao", @"C:\inetpub\fotos"))))));

            // The base directory is trimmed and expected as writable (true), the product-images
            // folder as read-only (false), in that order.
            Assert.Equal(new[] { (@"C:\GalraroWeb", true), (@"C:\inetpub\fotos", false) }, ConfiguracaoVendasIis.ObterPastas(configuracoes));
            // A base directory of only spaces yields no folder at all.
            Assert.Empty(ConfiguracaoVendasIis.ObterPastas(Objeto(("enderecos", Objeto(("diretorioBaseInstalacao", " "))))));
        }

        [Fact]
        public void TestarCredenciaisAdministrador_AvisaPastaAusenteEGravaNaExistente()
        {
            var existente = Directory.CreateTempSubdirectory("selsatro-pasta-").FullName;
            var ausente = Path.Combine(existente, "nao-existe");
            try
            {
                // The missing folder gives the only warning; the existing one is checked without a
                // warning.
                var avisos = TestarCredenciaisAdministrador.VerificarPastas(new[] { (existente, true), (ausente, false) });

                Assert.Equal(new[] { $"A pasta {ausente} não existe." }, avisos);
                // The write probe on the existing folder must clean up after itself, so the folder
                // stays empty.
                Assert.Empty(Directory.EnumerateFileSystemEntries(existente));
            }
            finally
            {
                Directory.Delete(existente, true);
            }
        }
    }
}
