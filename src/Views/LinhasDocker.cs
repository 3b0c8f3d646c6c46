/*
 * Row models for the container, process, image and volume tables, each wrapping one record from
 * the server layer and exposing display texts built with Formatar plus a Corresponde search test.
 * Container and process rows derive from ModeloNotificavel, so a refresh can swap the wrapped
 * record in place through Atualizar and raise change notifications while the row object stays
 * bound. Image and volume rows have no setter for their record and raise no notifications.
 * GrupoContainers collects the container rows of one project and recomputes its totals from them
 * on every read, so its owner calls AtualizarResumo after the rows or their records change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SelsaTro.CasosDeUso.ServidorLinux;

namespace SelsaTro.Views
{
    // --------------------------------------------------------------
    //  Containers
    // --------------------------------------------------------------

    /// <summary>Uma linha da tabela de containers.</summary>
    public sealed class LinhaContainer : ModeloNotificavel
    {
        public LinhaContainer(ContainerDocker container)
        {
            Container = container;
        }

        public ContainerDocker Container { get; private set; }

        /// <summary>
        /// Replaces the record and refreshes every binding at once, since nearly every property
        /// reads through Container.
        /// </summary>
        public void Atualizar(ContainerDocker container)
        {
            Container = container;
            NotificarTodas();
        }

        public string Id { get { return Container.Id; } }
        public string Nome { get { return Container.Nome; } }
        public string Servico { get { return Container.Servico; } }
        public string IdCurto { get { return Container.IdCurto; } }
        public bool EmExecucao { get { return Container.EmExecucao; } }
        public bool Parado { get { return !Container.EmExecucao; } }

        /// <summary>Só o nome da imagem, sem o repositório inteiro.</summary>
        public string Imagem
        {
            get
            {
                string completa = Container.Imagem ?? "";
                // Keeps the text after the last slash, e.g. "registry.local/org/app:1.2" shows
                // "app:1.2"; with no slash the whole string is returned, and null becomes empty.
                int ultima = completa.LastIndexOf('/');
                return ultima < 0 ? completa : completa.Substring(ultima + 1);
            }
        }

        public string ImagemCompleta { get { return Container.Imagem; } }

        public System.Collections.Generic.IEnumerable<PortaContainer> Portas
        {
            get { return Container.Portas; }
        }

        public string CpuTexto
        {
            get { return Container.CpuPercentual.HasValue ? Formatar.Percentual(Container.CpuPercentual.Value) : ""; }
        }

        public string MemoriaTexto
        {
            get
            {
                // With no memory reading the cell is blank; with a reading but no limit, the limit
                // side is formatted from zero.
                if (!Container.MemoriaBytes.HasValue)
                {
                    return "";
                }
                return Formatar.Bytes(Container.MemoriaBytes.Value) + " / "
                    + Formatar.Bytes(Container.MemoriaLimiteBytes ?? 0);
            }
        }

        public string Status { get { return Formatar.StatusContainer(Container); } }
        public string IndicadorEstado { get { return Formatar.IndicadorContainer(Container); } }

        /// <summary>Container do LorlaVo.</summary>
        public bool Critico
        {
            // Matched case-insensitively against the name or the project, so any container whose
            // name or project contains the fixed text anywhere counts.
            get { return contem(Container.Nome, "lorlavo") || contem(Container.Projeto, "lorlavo"); }
        }

        // --- seleção / atualização em andamento -----------------------

        private bool ocupado;
        public bool Ocupado
        {
            get { return ocupado; }
            // Livre is derived from ocupado, so both are announced; this setter notifies even when
            // the value did not change.
            set { ocupado = value; Notificar(); Notificar("Livre"); }
        }
        public bool Livre { get { return !ocupado; } }

        private bool visivel = true;
        public bool Visivel
        {
            get { return visivel; }
            // Notifies only on a real change, so refiltering rows that keep their visibility
            // raises no events.
            set { if (visivel != value) { visivel = value; Notificar(); } }
        }

        public bool Corresponde(string busca)
        {
            // A blank search matches every row; otherwise any one of the five fields containing
            // the trimmed text, ignoring case, is enough.
            return string.IsNullOrWhiteSpace(busca)
                || contem(Container.Nome, busca)
                || contem(Container.Servico, busca)
                || contem(Container.Projeto, busca)
                || contem(Container.Imagem, busca)
                || contem(Container.Id, busca);
        }

        private static bool contem(string texto, string trecho)
        {
            // A null field never matches; the search text is trimmed on every call, and callers
            // reach here only with non-blank text.
            return texto != null && texto.IndexOf(trecho.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    /// <summary>
    /// Um projeto do compose com os containers dentro. Exibido em uma única
    /// linha até ser aberto — com muitos serviços não dá para mostrar tudo de
    /// uma vez e a pessoa quer primeiro saber se o projeto está de pé.
    /// </summary>
    public sealed class GrupoContainers : ModeloNotificavel
    {
        public GrupoContainers(string projeto)
        {
            Projeto = projeto;
        }

        public string Projeto { get; }
        /// <summary>
        /// The group owns these rows; every count and total below is recomputed from this
        /// collection on each read.
        /// </summary>
        public ObservableCollection<LinhaContainer> Linhas { get; } = new ObservableCollection<LinhaContainer>();

        private bool expandido;
        public bool Expandido
        {
            get { return expandido; }
            // Always notifies, even when the value is unchanged.
            set { expandido = value; Notificar(); }
        }

        private bool visivel = true;
        public bool Visivel
        {
            get { return visivel; }
            set { if (visivel != value) { visivel = value; Notificar(); } }
        }

        /// <summary>
        /// Counts by scanning Linhas on each read; the summary properties below are built on this
        /// count.
        /// </summary>
        public int EmExecucao { get { return Linhas.Count(l => l.EmExecucao); } }
        public bool AlgumEmExecucao { get { return EmExecucao > 0; } }
        public bool AlgumParado { get { return EmExecucao < Linhas.Count; } }
        public bool TodosEmExecucao { get { return EmExecucao == Linhas.Count; } }

        public string Quantidade
        {
            get { return Linhas.Count == 1 ? "1 container" : Linhas.Count + " containers"; }
        }

        /// <summary>
        /// Missing readings count as zero, e.g. 12.5, no reading and 3 add up to 15.5.
        /// </summary>
        public double Cpu { get { return Linhas.Sum(l => l.Container.CpuPercentual ?? 0); } }
        public long Memoria { get { return Linhas.Sum(l => l.Container.MemoriaBytes ?? 0); } }

        /// <summary>
        /// Blank when nothing runs or no row has any reading, so a fully stopped project shows no
        /// 0% or 0 B.
        /// </summary>
        public string CpuTexto { get { return AlgumEmExecucao && temEstatisticas ? Formatar.Percentual(Cpu) : ""; } }
        public string MemoriaTexto { get { return AlgumEmExecucao && temEstatisticas ? Formatar.Bytes(Memoria) : ""; } }

        private bool temEstatisticas
        {
            // True when at least one container has a CPU or a memory reading.
            get { return Linhas.Any(l => l.Container.CpuPercentual != null || l.Container.MemoriaBytes != null); }
        }

        public string IndicadorEstado
        {
            get
            {
                // Any "Erro" row wins, then any "MuLaranja" row, then the running count.
                if (Linhas.Any(l => l.IndicadorEstado == "Erro")) return "Erro";
                if (Linhas.Any(l => l.IndicadorEstado == "MuLaranja")) return "MuLaranja";
                return TodosEmExecucao && AlgumEmExecucao ? "Sucesso" : (AlgumEmExecucao ? "MuAzul600" : "Neutro400");
            }
        }

        public string Status
        {
            get
            {
                // A mixed group of 5 with 2 running gives "2 de 5 em execução"; an empty group
                // reads as stopped.
                string miolo = TodosEmExecucao && AlgumEmExecucao ? "Em execução"
                    : AlgumEmExecucao ? EmExecucao + " de " + Linhas.Count + " em execução"
                    : "Parado";
                switch (IndicadorEstado)
                {
                    case "Erro": return miolo + " · com falha";
                    case "MuLaranja": return miolo + " · em transição";
                    default: return miolo;
                }
            }
        }

        /// <summary>Projeto que precisa continuar de pé (LorlaVo).</summary>
        public bool Critico
        {
            get { return Linhas.Any(l => l.Critico); }
        }

        /// <summary>Livre quando o grupo tem containers e nenhum deles está ocupado.</summary>
        public bool Livre { get { return Linhas.Count > 0 && Linhas.All(l => l.Livre); } }

        /// <summary>
        /// Bindings on these derived values get no notice on their own when Linhas or the wrapped
        /// records change, so the owner calls this after each refresh; Projeto, Expandido, Visivel
        /// and Critico are not announced here.
        /// </summary>
        public void AtualizarResumo()
        {
            Notificar("EmExecucao");
            Notificar("AlgumEmExecucao");
            Notificar("AlgumParado");
            Notificar("TodosEmExecucao");
            Notificar("Quantidade");
            Notificar("CpuTexto");
            Notificar("MemoriaTexto");
            Notificar("Status");
            Notificar("IndicadorEstado");
            Notificar("Livre");
        }
    }

    // --------------------------------------------------------------
    //  Processos
    // --------------------------------------------------------------

    public sealed class LinhaProcesso : ModeloNotificavel
    {
        public LinhaProcesso(ProcessoLinux processo)
        {
            Processo = processo;
        }

        public ProcessoLinux Processo { get; private set; }

        /// <summary>
        /// Announces only the values that change between samples; Pid, Usuario, Nome and Comando
        /// are not announced again after the swap.
        /// </summary>
        public void Atualizar(ProcessoLinux processo)
        {
            Processo = processo;
            Notificar("Cpu");
            Notificar("CpuTexto");
            Notificar("Memoria");
            Notificar("MemoriaTexto");
            Notificar("Tempo");
            Notificar("TempoSegundos");
            Notificar("Estado");
            Notificar("Container");
        }

        public int Pid { get { return Processo.Pid; } }
        public string Usuario { get { return Processo.Usuario; } }
        public string Nome { get { return Processo.Nome; } }
        public string Comando { get { return Processo.Comando; } }
        public string Container { get { return Processo.Container; } }
        public string Estado { get { return Processo.Estado; } }

        public double Cpu { get { return Processo.CpuPercentual; } }
        public string CpuTexto { get { return Formatar.Percentual(Processo.CpuPercentual); } }

        public long Memoria { get { return Processo.MemoriaBytes; } }
        public string MemoriaTexto { get { return Formatar.Bytes(Processo.MemoriaBytes); } }

        public double TempoSegundos { get { return Processo.TempoExecucao.TotalSeconds; } }
        public string Tempo { get { return Formatar.Tempo(Processo.TempoExecucao); } }

        /// <summary>Nunca se encerra o PID 1 — é o que mantém o container vivo.</summary>
        public bool PodeEncerrar { get { return Processo.Pid > 1; } }

        public bool Corresponde(string busca)
        {
            if (string.IsNullOrWhiteSpace(busca))
            {
                return true;
            }
            // The PID test is an exact match, e.g. "42" matches PID 42 but not 420 by this test,
            // while the text fields still match by substring.
            return Pid.ToString() == busca.Trim()
                || contem(Nome, busca)
                || contem(Usuario, busca)
                || contem(Comando, busca)
                || contem(Container, busca);
        }

        /// <summary>
        /// Internal so the image and volume rows reuse the same trimmed, case-insensitive substring
        /// test.
        /// </summary>
        internal static bool contem(string texto, string trecho)
        {
            return texto != null && texto.IndexOf(trecho.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    // --------------------------------------------------------------
    //  Imagens
    // --------------------------------------------------------------

    public sealed class LinhaImagem
    {
        public LinhaImagem(ImagemDocker imagem)
        {
            Imagem = imagem;
        }

        public ImagemDocker Imagem { get; }

        public string Id { get { return Imagem.IdCurto; } }
        public string Repositorio { get { return Imagem.Repositorio; } }
        public string Tag { get { return Imagem.Tag; } }

        /// <summary>Só o nome, sem o servidor de registro.</summary>
        public string Nome
        {
            get
            {
                // Keeps what follows the last slash of the repository, e.g.
                // "registry.local/org/api" gives "api"; null becomes empty.
                string rep = Imagem.Repositorio ?? "";
                int ultima = rep.LastIndexOf('/');
                return ultima < 0 ? rep : rep.Substring(ultima + 1);
            }
        }

        /// <summary>
        /// A missing size counts as 0 here, while TamanhoTexto stays blank for it.
        /// </summary>
        public long Tamanho { get { return Imagem.TamanhoBytes ?? 0; } }
        public string TamanhoTexto { get { return Imagem.TamanhoBytes.HasValue ? Formatar.Bytes(Imagem.TamanhoBytes.Value) : ""; } }
        /// <summary>
        /// A missing date becomes DateTime.MinValue here, while Criada stays blank for it.
        /// </summary>
        public DateTime CriadaEm { get { return Imagem.CriadaEm ?? DateTime.MinValue; } }
        /// <summary>
        /// Age measured from the current UTC time, e.g. an image created 3 days earlier gives "há 3
        /// d".
        /// </summary>
        public string Criada { get { return Imagem.CriadaEm.HasValue ? "há " + Formatar.Tempo(DateTime.UtcNow - Imagem.CriadaEm.Value) : ""; } }

        public string EmUsoPor
        {
            // Container names are joined with commas; an unused image reads "sem uso", which the
            // search below also matches.
            get { return Imagem.EmUso ? string.Join(", ", Imagem.Containers) : "sem uso"; }
        }

        public bool EmUso { get { return Imagem.EmUso; } }
        public bool PodeRemover { get { return !Imagem.EmUso; } }

        public bool Corresponde(string busca)
        {
            // The search uses the full repository and full Id, not the shortened Nome or IdCurto
            // shown in the table.
            return string.IsNullOrWhiteSpace(busca)
                || LinhaProcesso.contem(Imagem.Repositorio, busca)
                || LinhaProcesso.contem(Tag, busca)
                || LinhaProcesso.contem(Imagem.Id, busca)
                || LinhaProcesso.contem(EmUsoPor, busca);
        }
    }

    // --------------------------------------------------------------
    //  Volumes
    // --------------------------------------------------------------

    public sealed class LinhaVolume
    {
        public LinhaVolume(VolumeDocker volume)
        {
            Volume = volume;
        }

        public VolumeDocker Volume { get; }

        public string Nome { get { return Volume.Nome; } }

        /// <summary>Volumes anônimos têm nome de hash — não ajuda a identificar.</summary>
        public string NomeExibicao
        {
            get
            {
                // Only anonymous names longer than 24 characters are cut to their first 12 plus a
                // marker; named volumes show in full whatever their length.
                if (Volume.Anonimo && Volume.Nome.Length > 24)
                {
                    return Volume.Nome.Substring(0, 12) + "… (anônimo)";
                }
                return Volume.Nome;
            }
        }

        public string Projeto { get { return Volume.Projeto; } }
        public long Tamanho { get { return Volume.TamanhoBytes ?? 0; } }
        public string TamanhoTexto
        {
            get
            {
                if (Volume.TamanhoBytes.HasValue)
                {
                    return Formatar.Bytes(Volume.TamanhoBytes.Value);
                }
                // With no size yet, shows "calculando…" while TamanhoPendente is set and blank
                // otherwise.
                return Volume.TamanhoPendente ? "calculando…" : "";
            }
        }

        public string EmUsoPor
        {
            get { return Volume.EmUso ? string.Join(", ", Volume.Containers) : "sem uso"; }
        }

        public bool EmUso { get { return Volume.EmUso; } }
        public bool Protegido { get { return Volume.Protegido; } }
        /// <summary>
        /// Removal depends only on use; Protegido is exposed on its own and is not checked here.
        /// </summary>
        public bool PodeRemover { get { return !Volume.EmUso; } }

        public bool Corresponde(string busca)
        {
            // A blank search matches every volume; otherwise name, project or the in-use text must
            // contain it.
            return string.IsNullOrWhiteSpace(busca)
                || LinhaProcesso.contem(Nome, busca)
                || LinhaProcesso.contem(Projeto, busca)
                || LinhaProcesso.contem(EmUsoPor, busca);
        }
    }
}
