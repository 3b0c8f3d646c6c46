/*
 * Data holders for a Linux server's resource summary and its Docker containers, an exception for
 * Docker access failures, and helpers that locate, detect and start Docker Desktop on Windows. The
 * computed properties work out used memory and swap and the short container ID. The executable is
 * looked for first in the per-user install folder and then under Program Files.
 */
using SelsaTro.Comum;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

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
        /// Total minus available; for example, 8 GiB total with 3 GiB available gives 5 GiB. Not
        /// clamped, so it goes negative if available exceeds total.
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
        /// The first 12 characters, or the whole Id when it is shorter; a null Id throws.
        /// </summary>
        public string IdCurto => Id.Length <= 12 ? Id : Id.Substring(0, 12);
        public bool DetalhesCompletos { get; set; }
        /// <summary>
        /// Start empty, so callers can add items without null checks.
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
            // For example, 8080 and "80/tcp" give "8080:80/tcp".
            return $"{PortaHost}:{PortaInterna}";
        }
    }

    public sealed class AcessoDockerException : Exception
    {
        public AcessoDockerException(string mensagem) : base(mensagem) { }
        /// <summary>
        /// Set after construction and carried alongside the message.
        /// </summary>
        public bool DockerDesktopFechado { get; set; }
    }

    public static class DockerDesktop
    {
        const string NomeProcesso = "Docker Desktop";
        public static string Executavel
        {
            get
            {
                // The per-user installation takes precedence over the machine-wide one.
                string usuario = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Programs",
                    "DockerDesktop",
                    "Docker Desktop.exe");
                if (File.Exists(usuario))
                    return usuario;

                // ProgramW6432 points to the 64-bit Program Files even from a 32-bit process; when
                // it is absent, the regular folder is used.
                return Path.Combine(
                    Environment.GetEnvironmentVariable("ProgramW6432")
                        ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    "Docker",
                    "Docker",
                    "Docker Desktop.exe");
            }
        }

        /// <summary>
        /// Checks the disk again on every access.
        /// </summary>
        public static bool EstaInstalado => File.Exists(Executavel);

        public static bool EstaAberto()
        {
            // The process name is given without ".exe"; only the count is needed, so every handle
            // is disposed at once.
            var processos = Process.GetProcessesByName(NomeProcesso);
            foreach (var processo in processos)
                processo.Dispose();
            return processos.Length > 0;
        }

        public static void Abrir()
        {
            // Starts the program without waiting for it; a null result from Process.Start is
            // tolerated.
            Process.Start(Executavel)?.Dispose();
        }
    }
}
