using System;
using System.Collections.Generic;
using System.Linq;
using SelsaTro.CasosDeUso.ServidorLinux;

namespace SelsaTro.Views
{
    /// <summary>
    /// Histórico das métricas coletadas, limitado a <see cref="Capacidade"/> pontos. Uma série mais
    /// curta que a janela é alinhada ao fim, sem inventar pontos: o que ainda não foi lido é deixado em vazio.
    /// </summary>
    public sealed class HistoricoMetricas
    {
        public const int Capacidade = 360;

        public List<double> CpuServidor { get; } = new List<double>();
        public List<double> MemoriaServidorBytes { get; } = new List<double>();
        public Dictionary<string, List<double>> CpuContainers { get; } = new Dictionary<string, List<double>>();
        public Dictionary<string, List<double>> MemoriaContainersBytes { get; } = new Dictionary<string, List<double>>();
        public Dictionary<string, string> NomesContainers { get; } = new Dictionary<string, string>();
        public DateTime? Inicio { get; private set; }

        public void Registrar(ResumoServidorLinux resumo, IList<ContainerDocker> containers)
        {
            Inicio ??= DateTime.Now;

            adicionar(CpuServidor, resumo.CpuPercentual);
            adicionar(MemoriaServidorBytes, resumo.MemoriaUsadaBytes);

            int pontos = CpuServidor.Count - 1;
            foreach (ContainerDocker container in containers)
            {
                NomesContainers[container.Id] = container.Nome;
                if (!CpuContainers.ContainsKey(container.Id))
                {
                    CpuContainers[container.Id] = Enumerable.Repeat(double.NaN, pontos).ToList();
                    MemoriaContainersBytes[container.Id] = Enumerable.Repeat(double.NaN, pontos).ToList();
                }
                adicionar(CpuContainers[container.Id], container.EmExecucao ? container.CpuPercentual ?? double.NaN : double.NaN);
                adicionar(MemoriaContainersBytes[container.Id], container.EmExecucao
                    ? container.MemoriaBytes ?? double.NaN : double.NaN);
            }

            // Container removido (ou que não reporta mais): recebe pontos vazios até sair da janela;
            // o nome continua guardado.
            foreach (string id in CpuContainers.Keys.Except(containers.Select(c => c.Id)).ToList())
            {
                adicionar(CpuContainers[id], double.NaN);
                adicionar(MemoriaContainersBytes[id], double.NaN);
                if (CpuContainers[id].All(double.IsNaN))
                {
                    CpuContainers.Remove(id);
                    MemoriaContainersBytes.Remove(id);
                }
            }
        }

        private static void adicionar(List<double> serie, double valor)
        {
            serie.Add(valor);
            if (serie.Count > Capacidade)
                serie.RemoveAt(0);
        }
    }
}
