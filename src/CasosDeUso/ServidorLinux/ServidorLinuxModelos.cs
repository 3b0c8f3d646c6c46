/*
 * Data holders for a Linux server summary and for Docker containers and their published ports,
 * plus an exception type that carries only a message. Callers fill the values. The types only
 * derive used memory and swap, a shortened container id and a host:port text. Container resource
 * figures are nullable, so an unset value stays distinguishable from zero.
 */
using System;
using System.Collections.Generic;

namespace SelsaTro.CasosDeUso.ServidorLinux
{
    public sealed class ResumoServidorLinux
    {
        public string Hostname { get; set; }
        public int Nucleos { get; set; }
        public double CpuPercentual { get; set; }
        public string CargaMedia { get; set; }
        public long MemoriaTotalBytes { get; set; }
        public long MemoriaDisponivelBytes { get; set; }
        public long SwapTotalBytes { get; set; }
        public long SwapLivreBytes { get; set; }
        public long DiscoTotalBytes { get; set; }
        public long DiscoUsadoBytes { get; set; }
        public TimeSpan TempoLigado { get; set; }

        /// <summary>
        /// Used = total minus available, for example 8 GiB total and 3 GiB available give 5 GiB.
        /// There is no clamping, so the result goes negative if available exceeds total. Swap below
        /// follows the same rule.
        /// </summary>
        public long MemoriaUsadaBytes => MemoriaTotalBytes - MemoriaDisponivelBytes;
        public long SwapUsadoBytes => SwapTotalBytes - SwapLivreBytes;
    }

    public sealed class ContainerDocker
    {
        public string Id { get; set; }
        public string Nome { get; set; }
        public string Projeto { get; set; }
        public string Servico { get; set; }
        public string Imagem { get; set; }
        public string Estado { get; set; }
        public bool EmExecucao { get; set; }
        public string Saude { get; set; }
        public int CodigoSaida { get; set; }
        public DateTime? IniciadoEm { get; set; }
        public DateTime? FinalizadoEm { get; set; }
        public string PoliticaReinicio { get; set; }
        public string ImagemId { get; set; }
        public double? CpuPercentual { get; set; }
        public long? MemoriaBytes { get; set; }
        public long? MemoriaLimiteBytes { get; set; }
        public string RedeIo { get; set; }
        public string DiscoIo { get; set; }
        public int? Pids { get; set; }
        /// <summary>
        /// Keeps the first 12 characters, and a shorter id is returned whole. A null Id throws
        /// NullReferenceException.
        /// </summary>
        public string IdCurto => Id.Length <= 12 ? Id : Id.Substring(0, 12);
        public bool DetalhesCompletos { get; set; }
        /// <summary>
        /// Lists start empty so callers can add items without a null check. The setters can still
        /// replace them.
        /// </summary>
        public IList<string> Volumes { get; set; } = new List<string>();
        public IList<PortaContainer> Portas { get; set; } = new List<PortaContainer>();
    }

    public sealed class PortaContainer
    {
        public int PortaHost { get; set; }
        public string PortaInterna { get; set; }

        public override string ToString()
        {
            // For example PortaHost 8080 and PortaInterna "80/tcp" give "8080:80/tcp".
            return string.Format("{0}:{1}", PortaHost, PortaInterna);
        }
    }

    public sealed class AcessoDockerException : Exception
    {
        public AcessoDockerException(string mensagem) : base(mensagem) { }
    }

}
