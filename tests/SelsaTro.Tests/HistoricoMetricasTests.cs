/*
 * Checks that HistoricoMetricas keeps server and per-container series of equal length, aligned to
 * the newest sample, with NaN gaps, and that it drops a container's series once it leaves the
 * window.
 */
using System.Linq;
using SelsaTro.CasosDeUso.ServidorLinux;
using SelsaTro.Views;
using Xunit;

namespace SelsaTro.Tests
{
    public class HistoricoMetricasTests
    {
        /// <summary>
        /// Memory is fixed at 100 so container memory series are easy to assert; CPU and running
        /// state vary per call.
        /// </summary>
        static ContainerDocker Container(string id, bool emExecucao, double cpu)
            => new ContainerDocker { Id = id, Nome = "nome-" + id, EmExecucao = emExecucao, CpuPercentual = cpu, MemoriaBytes = 100 };

        [Fact]
        public void Series_AlinhadasAoFimComLacunasESaemDaJanela()
        {
            var historico = new HistoricoMetricas();
            var resumo = new ResumoServidorLinux { CpuPercentual = 10, MemoriaTotalBytes = 1000, MemoriaDisponivelBytes = 400 };

            historico.Registrar(resumo, new[] { Container("a", true, 5) });
            historico.Registrar(resumo, new[] { Container("a", false, 5), Container("b", true, 7) });
            historico.Registrar(resumo, new[] { Container("b", true, 8) });

            Assert.Equal(new[] { 10.0, 10, 10 }, historico.CpuServidor);
            // Server memory is stored as used memory: total 1000 minus available 400 gives 600.
            Assert.Equal(new[] { 600.0, 600, 600 }, historico.MemoriaServidorBytes);
            // Container "a" counts only while running. It is stopped in the second sample and
            // absent in the third, so both points are NaN.
            Assert.Equal(new[] { 5, double.NaN, double.NaN }, historico.CpuContainers["a"]);
            // Container "b" first appears in the second sample, so its series starts with NaN and
            // stays as long as the server series.
            Assert.Equal(new[] { double.NaN, 7, 8 }, historico.CpuContainers["b"]);
            Assert.Equal(new[] { double.NaN, 100, 100 }, historico.MemoriaContainersBytes["b"]);

            // Capacidade more samples push every point of "a" out of the window.
            for (int i = 0; i < HistoricoMetricas.Capacidade; i++)
                historico.Registrar(resumo, new[] { Container("b", true, 9) });

            Assert.Equal(HistoricoMetricas.Capacidade, historico.CpuServidor.Count);
            Assert.Equal(HistoricoMetricas.Capacidade, historico.CpuContainers["b"].Count);
            Assert.False(historico.CpuContainers.ContainsKey("a"));
            Assert.False(historico.MemoriaContainersBytes.ContainsKey("a"));
            // The series of "a" are gone, but its display name is kept.
            Assert.Equal("nome-a", historico.NomesContainers["a"]);
        }
    }
}
