/*
 * Display models that wrap container, process, image and volume records for tables, plus the
 * Formatar text helpers. Container and process rows raise change notifications when Atualizar
 * swaps in a new record, so a table can keep the same row objects across refreshes. Image and
 * volume rows are plain read-only wrappers. GrupoContainers recomputes its header summary from its
 * rows on every read, and the caller must call AtualizarResumo after the rows change. Formatar
 * turns sizes, percentages, durations and container state into pt-BR text and color key names.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using SelsaTro.CasosDeUso.ServidorLinux;

namespace SelsaTro.Views
{
    public abstract class ModeloNotificavel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name of the calling property when this is called with no
        /// argument inside a setter.
        /// </summary>
        protected void Notificar([CallerMemberName] string propriedade = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propriedade));
        /// <summary>
        /// An empty property name tells WPF bindings that every property of the object changed.
        /// </summary>
        protected void NotificarTodas() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }

    /// <summary>Linha da tabela de containers. Propriedades de apresentação, sem regra de acesso ao servidor.</summary>
    public sealed class LinhaContainer : ModeloNotificavel
    {
        private bool ocupado;
        private bool visivel = true;

        public LinhaContainer(ContainerDocker container) => Container = container;

        public ContainerDocker Container { get; private set; }

        public void Atualizar(ContainerDocker container)
        {
            Container = container;
            // Every display property reads Container, so after the swap all of them are announced
            // at once.
            NotificarTodas();
        }

        public string Id => Container.Id;
        public string Nome => Container.Nome;
        public string Servico => Container.Servico;
        public string IdCurto => Container.IdCurto;
        public bool EmExecucao => Container.EmExecucao;
        public bool Parado => !Container.EmExecucao;
        public string Imagem
        {
            get
            {
                // Keeps only the text after the last '/', e.g. "registro/org/app:1.2" becomes
                // "app:1.2". Null becomes "".
                var imagem = Container.Imagem ?? "";
                var barra = imagem.LastIndexOf('/');
                return barra < 0 ? imagem : imagem.Substring(barra + 1);
            }
        }
        public string ImagemCompleta => Container.Imagem;
        public IEnumerable<PortaContainer> Portas => Container.Portas;
        public string CpuTexto => Container.CpuPercentual == null ? "" : Formatar.Percentual(Container.CpuPercentual.Value);
        /// <summary>
        /// Shows "used / limit". A missing limit is formatted as 0, which gives "0 B".
        /// </summary>
        public string MemoriaTexto => Container.MemoriaBytes == null ? "" : $"{Formatar.Bytes(Container.MemoriaBytes.Value)} / {Formatar.Bytes(Container.MemoriaLimiteBytes ?? 0)}";
        public string Status => Formatar.StatusContainer(Container);
        public string IndicadorEstado => Formatar.IndicadorContainer(Container);
        /// <summary>
        /// True when the name or the project contains a fixed substring, ignoring case.
        /// </summary>
        public bool Critico => contem(Container.Nome, "lorlavo") || contem(Container.Projeto, "lorlavo");

        /// <summary>Enquanto uma ação roda neste container.</summary>
        public bool Ocupado
        {
            get { return ocupado; }
            // Livre is derived from ocupado, so it is announced alongside Ocupado.
            set { ocupado = value; Notificar(); Notificar("Livre"); }
        }

        public bool Livre => !ocupado;

        public bool Visivel
        {
            get { return visivel; }
            // Notifies only on a real change, so reapplying the same filter raises no events.
            set { if (visivel != value) { visivel = value; Notificar(); } }
        }

        /// <summary>
        /// A blank search matches every row. Otherwise the row matches when any field contains the
        /// trimmed search, ignoring case. The blank check also keeps a null search from reaching
        /// Trim inside contem.
        /// </summary>
        public bool Corresponde(string busca)
            => string.IsNullOrWhiteSpace(busca)
               || contem(Container.Nome, busca) || contem(Container.Servico, busca)
               || contem(Container.Projeto, busca) || contem(Container.Imagem, busca)
               || contem(Container.Id, busca);

        /// <summary>
        /// A null field never matches.
        /// </summary>
        private static bool contem(string texto, string trecho) => texto != null && texto.IndexOf(trecho.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>Um projeto do Compose e seus containers. O cabeçalho mostra o resumo; a linha, o detalhe.</summary>
    public sealed class GrupoContainers : ModeloNotificavel
    {
        private bool expandido;
        private bool visivel = true;

        public GrupoContainers(string projeto) => Projeto = projeto;

        public string Projeto { get; }
        public bool Expandido { get { return expandido; } set { expandido = value; Notificar(); } }
        public bool Visivel { get { return visivel; } set { if (visivel != value) { visivel = value; Notificar(); } } }
        public ObservableCollection<LinhaContainer> Linhas { get; } = new ObservableCollection<LinhaContainer>();

        // Consumo: só mostra quando algo do grupo roda.
        public int EmExecucao => Linhas.Count(l => l.EmExecucao);
        public bool AlgumEmExecucao => EmExecucao > 0;
        public bool AlgumParado => EmExecucao < Linhas.Count;
        public bool TodosEmExecucao => EmExecucao == Linhas.Count;
        public string Quantidade => Linhas.Count == 1 ? "1 container" : $"{Linhas.Count} containers";
        /// <summary>
        /// Missing values count as 0, e.g. 12.5, null and 3.0 sum to 15.5.
        /// </summary>
        public double Cpu => Linhas.Sum(l => l.Container.CpuPercentual ?? 0);
        public long Memoria => Linhas.Sum(l => l.Container.MemoriaBytes ?? 0);
        private bool temEstatisticas => Linhas.Any(l => l.Container.CpuPercentual != null || l.Container.MemoriaBytes != null);
        /// <summary>
        /// Blank when nothing in the group runs or when no row has any statistics.
        /// </summary>
        public string CpuTexto => !AlgumEmExecucao || !temEstatisticas ? "" : Formatar.Percentual(Cpu);
        public string MemoriaTexto => !AlgumEmExecucao || !temEstatisticas ? "" : Formatar.Bytes(Memoria);

        public string IndicadorEstado
        {
            get
            {
                // Priority order: any "Erro" row wins, then any "MuLaranja" row, then the running
                // count. For example, two healthy running rows and one row that exited with code 0
                // give "MuAzul600".
                if (Linhas.Any(l => l.IndicadorEstado == "Erro")) return "Erro";
                if (Linhas.Any(l => l.IndicadorEstado == "MuLaranja")) return "MuLaranja";
                return TodosEmExecucao && AlgumEmExecucao ? "Sucesso" : (AlgumEmExecucao ? "MuAzul600" : "Neutro400");
            }
        }

        public string Status
        {
            get
            {
                // Example: 2 of 3 running gives "2 de 3 em execução". With an "Erro" indicator
                // this becomes "2 de 3 em execução · com falha".
                var miolo = TodosEmExecucao && AlgumEmExecucao ? "Em execução"
                          : AlgumEmExecucao ? $"{EmExecucao} de {Linhas.Count} em execução"
                          : "Parado";
                switch (IndicadorEstado)
                {
                    case "Erro": return miolo + " · com falha";
                    case "MuLaranja": return miolo + " · em transição";
                    default: return miolo;
                }
            }
        }

        public bool Critico => Linhas.Any(l => l.Critico);

        /// <summary>Livre quando o grupo tem containers e nenhum deles está ocupado.</summary>
        public bool Livre => Linhas.Count > 0 && Linhas.All(l => l.Livre);

        /// <summary>
        /// Summary properties are computed on read and Linhas raises nothing for them, so the
        /// caller must invoke this after adding, removing or updating rows.
        /// </summary>
        public void AtualizarResumo()
        {
            Notificar(nameof(EmExecucao));
            Notificar(nameof(AlgumEmExecucao));
            Notificar(nameof(AlgumParado));
            Notificar(nameof(TodosEmExecucao));
            Notificar(nameof(Quantidade));
            Notificar(nameof(CpuTexto));
            Notificar(nameof(MemoriaTexto));
            Notificar(nameof(Status));
            Notificar(nameof(IndicadorEstado));
            Notificar(nameof(Livre));
        }

}

    /// <summary>Linha da tabela de processos. Propriedades de apresentação, sem regra de acesso ao servidor.</summary>
    public sealed class LinhaProcesso : ModeloNotificavel
    {
        public LinhaProcesso(ProcessoLinux processo) => Processo = processo;

        public ProcessoLinux Processo { get; private set; }

        public void Atualizar(ProcessoLinux processo)
        {
            // Only the fields that change over time are announced. Bindings to Pid, Usuario, Nome
            // and Comando keep showing the first record's values.
            Processo = processo;
            Notificar(nameof(Cpu));
            Notificar(nameof(CpuTexto));
            Notificar(nameof(Memoria));
            Notificar(nameof(MemoriaTexto));
            Notificar(nameof(Tempo));
            Notificar(nameof(TempoSegundos));
            Notificar(nameof(Estado));
            Notificar(nameof(Container));
        }

        public int Pid => Processo.Pid;
        public string Usuario => Processo.Usuario;
        public string Nome => Processo.Nome;
        public string Comando => Processo.Comando;
        public string Container => Processo.Container;
        public string Estado => Processo.Estado;

        /// <summary>
        /// Numeric Cpu, Memoria and TempoSegundos sit beside their formatted texts, since texts
        /// such as "9,5%" do not order numerically.
        /// </summary>
        public double Cpu => Processo.CpuPercentual;
        public string CpuTexto => Formatar.Percentual(Processo.CpuPercentual);
        public long Memoria => Processo.MemoriaBytes;
        public string MemoriaTexto => Formatar.Bytes(Processo.MemoriaBytes);
        public double TempoSegundos => Processo.TempoExecucao.TotalSeconds;
        public string Tempo => Formatar.Tempo(Processo.TempoExecucao);

        /// <summary>
        /// False for PID 1 and anything below it.
        /// </summary>
        public bool PodeEncerrar => Processo.Pid > 1;

        public bool Corresponde(string busca)
            => string.IsNullOrWhiteSpace(busca)
               || Pid.ToString() == busca.Trim()
               || contem(Nome, busca) || contem(Usuario, busca) || contem(Comando, busca)
               || contem(Container, busca);

        /// <summary>
        /// Internal so that LinhaImagem and LinhaVolume can reuse the same null-tolerant,
        /// case-insensitive match.
        /// </summary>
        internal static bool contem(string texto, string trecho) => texto != null && texto.IndexOf(trecho.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public sealed class LinhaImagem
    {
        public LinhaImagem(ImagemDocker imagem) => Imagem = imagem;
        public ImagemDocker Imagem { get; }
        public string Id => Imagem.IdCurto;
        public string Nome
        {
            get
            {
                var repositorio = Imagem.Repositorio ?? "";
                var barra = repositorio.LastIndexOf('/');
                // Same last-segment rule as LinhaContainer.Imagem, applied to the repository.
                return barra < 0 ? repositorio : repositorio.Substring(barra + 1);
            }
        }
        public string Repositorio => Imagem.Repositorio;
        public string Tag => Imagem.Tag;
        /// <summary>
        /// Unknown size sorts as 0 while its text stays blank.
        /// </summary>
        public long Tamanho => Imagem.TamanhoBytes ?? 0;
        public string TamanhoTexto => Imagem.TamanhoBytes == null ? "" : Formatar.Bytes(Imagem.TamanhoBytes.Value);
        /// <summary>
        /// Unknown creation time becomes DateTime.MinValue, so it sorts as the oldest.
        /// </summary>
        public DateTime CriadaEm => Imagem.CriadaEm ?? DateTime.MinValue;
        public string Criada => Imagem.CriadaEm == null ? "" : "há " + Formatar.Tempo(DateTime.UtcNow - Imagem.CriadaEm.Value);
        /// <summary>
        /// "sem uso" is a searchable text too, because Corresponde checks EmUsoPor.
        /// </summary>
        public string EmUsoPor => Imagem.EmUso ? string.Join(", ", Imagem.Containers) : "sem uso";
        public bool EmUso => Imagem.EmUso;
        public bool PodeRemover => !Imagem.EmUso;

        public bool Corresponde(string busca) =>
            string.IsNullOrWhiteSpace(busca) || LinhaProcesso.contem(Imagem.Repositorio, busca) || LinhaProcesso.contem(Tag, busca) || LinhaProcesso.contem(Imagem.Id, busca) || LinhaProcesso.contem(EmUsoPor, busca);
    }

    public sealed class LinhaVolume
    {
        public LinhaVolume(VolumeDocker volume) => Volume = volume;
        public VolumeDocker Volume { get; }
        public string Nome => Volume.Nome;

        /// <summary>Volume anônimo com nome longo: abreviamos a exibição.</summary>
        public string NomeExibicao => Volume.Anonimo && Volume.Nome.Length > 24 ? Volume.Nome.Substring(0, 12) + "… (anônimo)" : Volume.Nome;

        public string Projeto => Volume.Projeto;
        public long Tamanho => Volume.TamanhoBytes ?? 0;
        /// <summary>
        /// Three cases: a known size is formatted, a pending size shows "calculando…", and
        /// otherwise the text is empty.
        /// </summary>
        public string TamanhoTexto => Volume.TamanhoBytes == null ? (Volume.TamanhoPendente ? "calculando…" : "") : Formatar.Bytes(Volume.TamanhoBytes.Value);
        public string EmUsoPor => Volume.EmUso ? string.Join(", ", Volume.Containers) : "sem uso";
        public bool EmUso => Volume.EmUso;
        public bool Protegido => Volume.Protegido;
        public bool PodeRemover => !Volume.EmUso;

        public bool Corresponde(string busca) =>
            string.IsNullOrWhiteSpace(busca) || LinhaProcesso.contem(Nome, busca) || LinhaProcesso.contem(Projeto, busca) || LinhaProcesso.contem(EmUsoPor, busca);
    }

    public static class Formatar
    {
        /// <summary>
        /// With pt-BR formatting the decimal separator is a comma, e.g. "1,5 KB".
        /// </summary>
        private static readonly System.Globalization.CultureInfo Brasil = new System.Globalization.CultureInfo("pt-BR");

        /// <summary>Tamanho em unidades de 1024 (KB, MB, GB, TB).</summary>
        public static string Bytes(long bytes)
        {
            string[] unidades = { "B", "KB", "MB", "GB", "TB" };
            double valor = bytes;
            int i = 0;
            // Divides until the value is below 1024 or the units run out. For example, 1536 gives
            // "1,5 KB", 1023 stays "1023 B", and anything past TB stays in TB.
            while (valor >= 1024 && i < unidades.Length - 1)
            {
                valor /= 1024;
                i++;
            }
            return i == 0 ? $"{bytes} B" : valor.ToString("0.0", Brasil) + " " + unidades[i];
        }

        /// <summary>Percentual com uma casa decimal abaixo de 10%.</summary>
        public static string Percentual(double valor) => valor.ToString(valor < 10 ? "0.0" : "0", Brasil) + "%";

        public static string Tempo(TimeSpan duracao)
        {
            // Values are truncated, not rounded: 59 s gives "< 1 min", 119 min gives "1 h", and 47
            // h gives "1 d". Negative durations also give "< 1 min".
            if (duracao.TotalMinutes < 1) return "< 1 min";
            if (duracao.TotalHours < 1) return $"{(int)duracao.TotalMinutes} min";
            if (duracao.TotalDays < 1) return $"{(int)duracao.TotalHours} h";
            return $"{(int)duracao.TotalDays} d";
        }

        /// <summary>Cor de referência que resume o estado do container, distinguindo um container que falhou de um que foi parado.</summary>
        public static string IndicadorContainer(ContainerDocker c)
        {
            // Returns a color key name. GrupoContainers compares these exact strings to build its
            // group indicator.
            switch (c.Estado)
            {
                case "running":
                    // An "unhealthy" running container is "Erro" and a "starting" one is
                    // "MuLaranja". A running container with any other health value, including
                    // none, is "Sucesso".
                    return c.Saude == "unhealthy" ? "Erro" : c.Saude == "starting" ? "MuLaranja" : "Sucesso";
                case "restarting":
                case "removing": return "MuLaranja";
                case "dead": return "Erro";
                // An exited container is red only when SaidaComFalha holds. States such as
                // "paused" and "created" fall to the default.
                case "exited": return SaidaComFalha(c) ? "Erro" : "Neutro400";
                default: return "Neutro400";
            }
        }

        private static bool SaidaComFalha(ContainerDocker c)
        {
            // 0 é saída limpa. 143 é SIGTERM — encerramento normal, não falha. Qualquer outra coisa é falha.
            return c.CodigoSaida != 0 && c.CodigoSaida != 143;
        }

        public static string StatusContainer(ContainerDocker c)
        {
            switch (c.Estado)
            {
                case "running":
                    // Example: running for two hours and healthy gives "Em execução há 2 h ·
                    // saudável". If the start time is unknown, the duration is left out.
                    var saude = c.Saude == "healthy" ? " · saudável" : c.Saude == "unhealthy" ? " · com falha na verificação de saúde" : c.Saude == "starting" ? " · iniciando" : "";
                    return (c.IniciadoEm == null ? "Em execução" : "Em execução há " + Tempo(DateTime.UtcNow - c.IniciadoEm.Value)) + saude;
                case "exited":
                    var rotulo = SaidaComFalha(c) ? "Encerrado com erro" : "Parado";
                    // Example: exit code 1 five minutes ago gives "Encerrado com erro (código 1)
                    // há 5 min".
                    return $"{rotulo} (código {c.CodigoSaida})" + (c.FinalizadoEm == null ? "" : " há " + Tempo(DateTime.UtcNow - c.FinalizadoEm.Value));
                case "restarting": return "Reiniciando";
                case "removing": return "Removendo";
                case "paused": return "Pausado";
                case "created": return "Criado (nunca iniciado)";
                case "dead": return "Com falha (dead)";
                // Any unlisted state is shown exactly as it arrives.
                default: return c.Estado;
            }
        }
    }

    /// <summary>Uma série de valores de gráfico, com nome e cor.</summary>
    public sealed class SerieGrafico
    {
        /// <summary>
        /// Plain settable properties that raise no notifications, so a changed series is only shown
        /// when a new instance is assigned.
        /// </summary>
        public string Nome { get; set; }
        public Brush Cor { get; set; }
        public IReadOnlyList<double> Valores { get; set; }
    }
}
