/*
 * Data holders for what DockerServidorLinux reads besides containers: images, volumes, Linux
 * processes and the LorlaVo diagnostics with its sessions, plus the container actions, the process
 * signals and the exception for a LorlaVo that cannot answer. Computed properties tell whether an
 * image or volume is in use, which image is an orphan, which volume belongs to LorlaVo and which
 * session is connected.
 */
using System;
using System.Collections.Generic;

namespace SelsaTro.CasosDeUso.ServidorLinux
{
    public enum AcaoContainer
    {
        Iniciar,
        Parar,
        Reiniciar,
        Excluir
    }

    public enum SinalProcesso
    {
        /// <summary>TERM: o processo pode terminar o que está fazendo</summary>
        Encerrar,
        /// <summary>KILL</summary>
        Forcar
    }

    public sealed class ImagemDocker
    {
        public string Id { get; set; }
        public string Repositorio { get; set; }
        public string Tag { get; set; }
        public DateTime? CriadaEm { get; set; }
        public long? TamanhoBytes { get; set; }
        /// <summary>
        /// Names of the containers created from this image; ObterImagensEVolumesAsync fills it.
        /// </summary>
        public IList<string> Containers { get; set; } = new List<string>();

        /// <summary>
        /// The 12 hex characters docker shows, without the "sha256:" prefix.
        /// </summary>
        public string IdCurto
        {
            get
            {
                string hexa = Id.StartsWith("sha256:") ? Id.Substring(7) : Id;
                return hexa.Length <= 12 ? hexa : hexa.Substring(0, 12);
            }
        }

        public bool EmUso => Containers.Count > 0;
        /// <summary>Sem repositório: a imagem que perdeu o nome para uma versão mais nova</summary>
        public bool Orfa => Repositorio == "<none>";
    }

    public sealed class VolumeDocker
    {
        public string Nome { get; set; }
        public string Driver { get; set; }
        public bool Anonimo { get; set; }
        public string Projeto { get; set; }
        public long? TamanhoBytes { get; set; }
        /// <summary>
        /// Set by the screen while ObterTamanhosVolumesAsync is still measuring.
        /// </summary>
        public bool TamanhoPendente { get; set; }
        public IList<string> Containers { get; set; } = new List<string>();

        public bool EmUso => Containers.Count > 0;
        /// <summary>Os volumes do LorlaVo guardam as sessões do WhatsApp: nunca saem numa limpeza</summary>
        public bool Protegido => contem(Nome, "lorlavo") || contem(Projeto, "lorlavo");

        private static bool contem(string texto, string trecho)
            => texto != null && texto.IndexOf(trecho, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public sealed class ProcessoLinux
    {
        public int Pid { get; set; }
        public string Usuario { get; set; }
        public string Nome { get; set; }
        public string Comando { get; set; }
        public string Estado { get; set; }
        public double CpuPercentual { get; set; }
        public long MemoriaBytes { get; set; }
        public TimeSpan TempoExecucao { get; set; }
        /// <summary>
        /// Name of the container the process runs in, or null for a process of the host.
        /// </summary>
        public string Container { get; set; }
    }

    public sealed class DiagnosticoLorlaVo
    {
        public TimeSpan TempoLigado { get; set; }
        public long? MemoriaContainerBytes { get; set; }
        public int OrfaosProcessos { get; set; }
        public long OrfaosMemoriaBytes { get; set; }
        public int OrfaosSemToken { get; set; }
        public IList<SessaoLorlaVo> Sessoes { get; set; } = new List<SessaoLorlaVo>();
    }

    public sealed class SessaoLorlaVo
    {
        public string Sessao { get; set; }
        public string Status { get; set; }
        public int Processos { get; set; }
        public long? MemoriaBytes { get; set; }
        public long? OciosaSegundos { get; set; }
        public DateTime? UltimoEnvio { get; set; }

        public bool Conectada => string.Equals(Status, "CONNECTED", StringComparison.OrdinalIgnoreCase);
    }

    public sealed class LorlaVoIndisponivelException : Exception
    {
        public LorlaVoIndisponivelException(string mensagem) : base(mensagem) { }
    }
}
