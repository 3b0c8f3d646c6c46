/*
 * Turns a script's output lines into a run tracked stage by stage. Processar receives each line. A
 * line containing the "[ETAPA]|" marker is parsed as a command (plano, inicio, fim,
 * nao-habilitada, nao-habilitadas, pulada) that creates stages or moves them through
 * SituacaoEtapa. Any other line is timestamped, added to the full log and to the open stage's log,
 * then passed to LinhaAdicionada. The open stage is shared state: starting a new one closes the
 * previous one as ok, and terminar picks the final state from the result text plus flags set
 * earlier. Resumo, Progresso and the error lists are recomputed from the stage collection on every
 * read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace SelsaTro.Views
{
    public enum SituacaoEtapa
    {
        Pendente = 0,
        Executando,
        Concluida,
        NaoHabilitada,
        Pulada,
        Erro
    }

    /// <summary>
    /// Uma etapa do fluxo: nasce do plano emitido pelo script e avança por marcadores enviados
    /// na mesma saída do script.
    /// </summary>
    public sealed class EtapaExecucao : ModeloNotificavel
    {
        /// <summary>
        /// Starts at the default value 0, Pendente, so every new stage is pending until a marker
        /// changes it.
        /// </summary>
        private SituacaoEtapa situacao;
        private DateTime? inicio;
        private DateTime? fim;

        public EtapaExecucao(string id)
        {
            Id = id;
            // Ids missing from the name table are shown as they are.
            Nome = EtapasExecucao.NomeExibicao(id);
        }

        public string Id { get; }
        public string Nome { get; }
        public StringBuilder Log { get; } = new StringBuilder();
        /// <summary>
        /// Set by marker while the stage runs; it does not change Situacao by itself and only takes
        /// effect when terminar closes the stage without error.
        /// </summary>
        internal bool SinalizadaNaoHabilitada { get; set; }
        internal bool SinalizadaPulada { get; set; }

        /// <summary>
        /// Etapa que o script começou e só então sinalizou como não habilitada (forma antiga do
        /// script, antes do marcador nao-habilitadas no plano).
        /// </summary>
        public bool LegadoDesabilitado => SinalizadaNaoHabilitada && situacao == SituacaoEtapa.NaoHabilitada;

        public SituacaoEtapa Situacao
        {
            get => situacao;
            // Duracao and Descricao are also announced because both read situacao.
            set { situacao = value; Notificar(nameof(Situacao)); Notificar(nameof(Duracao)); Notificar(nameof(Descricao)); }
        }

        public DateTime? Inicio { get => inicio; set { inicio = value; Notificar(nameof(Duracao)); } }
        public DateTime? Fim { get => fim; set { fim = value; Notificar(nameof(Duracao)); } }

        public string Duracao
        {
            get
            {
                // Stages never started, not enabled or skipped show no duration.
                if (inicio == null || situacao == SituacaoEtapa.NaoHabilitada || situacao == SituacaoEtapa.Pulada)
                    return "";
                // While the stage runs, fim is null and the time is measured up to now. For
                // example, 95 s gives TotalMinutes 1.58 and "1 min 35 s", while 42 s gives "42 s".
                TimeSpan tempo = (fim ?? DateTime.Now) - inicio.Value;
                return tempo.TotalMinutes >= 1 ? $"{(int)tempo.TotalMinutes} min {tempo.Seconds:00} s" : $"{tempo.Seconds} s";
            }
        }

        public string Descricao => situacao switch
        {
            SituacaoEtapa.Executando => "executando",
            SituacaoEtapa.Concluida => "concluída",
            SituacaoEtapa.NaoHabilitada => "não habilitada",
            SituacaoEtapa.Pulada => "não executada (erro anterior nos sites do IIS)",
            SituacaoEtapa.Erro => "erro",
            _ => "pendente"
        };

        /// <summary>
        /// A running stage's duration changes only because the clock moves, so nothing else raises
        /// this; a caller has to invoke it to refresh the display.
        /// </summary>
        public void AtualizarDuracao() => Notificar(nameof(Duracao));
    }

    /// <summary>
    /// Junta a saída do script e os marcadores em um andamento por etapas, guardando o log
    /// completo e o log de cada etapa.
    /// </summary>
    public sealed class EtapasExecucao : ModeloNotificavel
    {
        private static readonly Dictionary<string, string> Nomes = new Dictionary<string, string>
        {
            ["Validacoes"] = "Validações",
            ["Parada dos servicos"] = "Parada dos serviços",
            ["Backup"] = "Backup do galraroWeb",
            ["ReleaseWeb"] = "Download do ReleaseWeb",
            ["Enterprise"] = "API Enterprise",
            ["Microkafka"] = "MicroKafka",
            ["Finalizacao do IIS"] = "Finalização do IIS",
            ["Monitor Frete Rapido"] = "Monitor Frete Rápido",
            ["Coleta de Preco"] = "Coleta de Preço",
            ["Central de Relatorios"] = "Central de Relatórios",
            ["Configuracoes Web"] = "Configurações Web",
            ["Historico"] = "Histórico de implantações",
            ["Recuperacao"] = "Recuperação após o erro"
        };

        /// <summary>
        /// The marker may appear anywhere in the line, and the text after it is split on '|' into
        /// command and arguments.
        /// </summary>
        private const string Marcador = "[ETAPA]|";
        private readonly StringBuilder logCompleto = new StringBuilder();
        private EtapaExecucao etapaAtual;
        /// <summary>
        /// Keeps Finalizar from running more than once.
        /// </summary>
        private bool finalizada;

        /// <summary>
        /// Receives the stage the line belongs to (null for stage headers and for lines outside any
        /// stage) and the formatted record.
        /// </summary>
        public event Action<EtapaExecucao, string> LinhaAdicionada;

        public ObservableCollection<EtapaExecucao> Etapas { get; } = new ObservableCollection<EtapaExecucao>();
        public string LogCompleto => logCompleto.ToString();
        public bool TemEtapas => Etapas.Count > 0;
        public EtapaExecucao EtapaAtual => etapaAtual;
        public bool Finalizada => finalizada;
        public bool? Sucesso { get; private set; }
        public bool Cancelada { get; private set; }

        public static string NomeExibicao(string id) => Nomes.TryGetValue(id, out string nome) ? nome : id;

        public void Processar(string linha)
        {
            // For example, "x [ETAPA]|fim|Backup|erro" yields ["fim", "Backup", "erro"]. Marker
            // lines are consumed here and never reach any log.
            int posicao = linha.IndexOf(Marcador, StringComparison.Ordinal);
            if (posicao >= 0)
            {
                processarMarcador(linha.Substring(posicao + Marcador.Length).Trim().Split('|'));
                return;
            }

            string registro = $"{DateTime.Now} {linha} \n";
            logCompleto.Append(registro);
            // Lines arriving before the first inicio, or after a fim and before the next inicio,
            // go only to the full log.
            etapaAtual?.Log.Append(registro);
            LinhaAdicionada?.Invoke(etapaAtual, registro);
        }

        /// <summary>
        /// Na execução cancelada, a etapa em andamento fica com erro, pois foi interrompida.
        /// </summary>
        public void Finalizar(bool sucesso, bool cancelada = false)
        {
            // Later calls are ignored, so the first result and cancel flag stick.
            if (finalizada) return;
            if (etapaAtual != null)
                terminar(etapaAtual, sucesso ? "ok" : "erro");
            finalizada = true;
            Sucesso = sucesso;
            Cancelada = cancelada;
            // Finishing changes almost every derived property at once, so all of them are
            // announced together.
            NotificarTodas();
        }

        /// <summary>
        /// Resumo da implantação em uma linha, válido também quando não há etapas.
        /// </summary>
        public string Resumo
        {
            get
            {
                // Cancellation wins over any error or progress summary.
                if (Cancelada)
                    return "Implantação cancelada";
                if (!TemEtapas)
                {
                    if (!finalizada) return "Implantação em andamento";
                    return Sucesso == true ? "Implantação concluída" : "Implantação terminou com erro";
                }

                // Example: 12 stages, 3 concluded, 2 not enabled, 1 with error and one running
                // give "Erro em X · 3 concluídas · 2 não habilitadas · executando Y".
                int concluidas = Etapas.Count(e => e.Situacao == SituacaoEtapa.Concluida);
                int naoHabilitadas = Etapas.Count(e => e.Situacao == SituacaoEtapa.NaoHabilitada);
                int puladas = Etapas.Count(e => e.Situacao == SituacaoEtapa.Pulada);
                IList<string> erros = EtapasComErro;
                // Counts only stages in a final state; pending and running stages are left out.
                int contadas = concluidas + naoHabilitadas + puladas + erros.Count;
                if (erros.Count > 0)
                    return $"Erro em {string.Join(", ", erros)} · {plural(concluidas, "concluída", "concluídas")} · {plural(naoHabilitadas, "não habilitada", "não habilitadas")}"
                        + (puladas > 0 ? $" · {plural(puladas, "não executada", "não executadas")}" : "")
                        + (finalizada || etapaAtual == null ? "" : $" · executando {etapaAtual.Nome}");
                // A finished run with no stage in error but Sucesso false still reports the
                // generic error.
                if (finalizada)
                    return Sucesso == true
                        ? $"Implantação concluída · {plural(concluidas, "etapa executada", "etapas executadas")} · {plural(naoHabilitadas, "não habilitada", "não habilitadas")}"
                        : "Implantação terminou com erro";
                // Example while running: "Executando Backup · 4 de 12 etapas".
                return etapaAtual == null ? $"{contadas} de {Etapas.Count} etapas" : $"Executando {etapaAtual.Nome} · {contadas} de {Etapas.Count} etapas";
            }
        }

        public IList<string> EtapasComErro => Etapas.Where(e => e.Situacao == SituacaoEtapa.Erro).Select(e => e.Nome).ToList();

        /// <summary>
        /// Same filter as EtapasComErro, but returns raw ids instead of display names.
        /// </summary>
        public IList<string> IdsConhecidosComErro => Etapas.Where(e => e.Situacao == SituacaoEtapa.Erro).Select(e => e.Id).ToList();

        /// <summary>
        /// plural(1, ...) gives "1 concluída"; plural(0, ...) and plural(2, ...) use the plural
        /// word.
        /// </summary>
        private static string plural(int quantidade, string singular, string plural) => $"{quantidade} {(quantidade == 1 ? singular : plural)}";

        /// <summary>
        /// Share of stages in a final state; for example, 3 of 12 gives 25.
        /// </summary>
        public double Progresso => Etapas.Count == 0 ? 0 : 100.0 * Etapas.Count(e => e.Situacao != SituacaoEtapa.Pendente && e.Situacao != SituacaoEtapa.Executando) / Etapas.Count;

        private void processarMarcador(string[] partes)
        {
            // An unknown command changes nothing, but the notifications below still fire.
            switch (partes[0])
            {
                case "plano":
                {
                    // Ids are separated by ';' and empty pieces are dropped. Ids already known are
                    // not duplicated, and new ones enter as Pendente in plan order.
                    foreach (string id in (partes.Length > 1 ? partes[1] : "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        obterOuCriar(id);
                    break;
                }
                case "inicio":
                {
                    // An inicio without an id is ignored and leaves the open stage untouched.
                    if (partes.Length <= 1)
                        break;
                    // The previous stage is closed as ok, so the script does not need to send fim
                    // before the next inicio.
                    if (etapaAtual != null)
                        terminar(etapaAtual, "ok");
                    // A stage missing from the plan is appended at the end of the list.
                    etapaAtual = obterOuCriar(partes[1]);
                    etapaAtual.Inicio = DateTime.Now;
                    etapaAtual.Situacao = SituacaoEtapa.Executando;
                    string registro = $"{DateTime.Now} ===== {etapaAtual.Nome} ===== \n";
                    logCompleto.Append(registro);
                    // The header is not tied to any stage and is not written to a stage log.
                    LinhaAdicionada?.Invoke(null, registro);
                    break;
                }
                case "fim":
                {
                    if (partes.Length <= 1)
                        break;
                    // fim can close any known stage, not only the open one. Unknown ids are
                    // ignored, and a missing result means ok.
                    EtapaExecucao etapa = Etapas.FirstOrDefault(e => e.Id == partes[1]);
                    if (etapa != null)
                        terminar(etapa, partes.Length > 2 ? partes[2] : "ok");
                    break;
                }
                case "nao-habilitada":
                {
                    // Marks the open stage; with no open stage the marker is lost.
                    if (etapaAtual != null)
                        etapaAtual.SinalizadaNaoHabilitada = true;
                    break;
                }
                case "nao-habilitadas":
                {
                    foreach (string id in (partes.Length > 1 ? partes[1] : "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        EtapaExecucao etapa = Etapas.FirstOrDefault(e => e.Id == id);
                        // Only pending stages change, so a stage already started or finished keeps
                        // its state.
                        if (etapa?.Situacao == SituacaoEtapa.Pendente)
                            etapa.Situacao = SituacaoEtapa.NaoHabilitada;
                    }
                    break;
                }
                case "pulada":
                {
                    if (etapaAtual != null)
                        etapaAtual.SinalizadaPulada = true;
                    break;
                }
            }
            // Cada etapa notifica as próprias mudanças; estes valores dependem do conjunto.
            Notificar(nameof(Resumo));
            Notificar(nameof(Progresso));
            Notificar(nameof(TemEtapas));
        }

        private void terminar(EtapaExecucao etapa, string resultado)
        {
            etapa.Fim = DateTime.Now;
            // Precedence: the "erro" text first, then pulada, then não habilitada; any other
            // result text counts as concluded.
            etapa.Situacao = resultado == "erro" ? SituacaoEtapa.Erro
                : etapa.SinalizadaPulada ? SituacaoEtapa.Pulada
                : etapa.SinalizadaNaoHabilitada ? SituacaoEtapa.NaoHabilitada
                : SituacaoEtapa.Concluida;
            // Closing a different stage through fim leaves the open stage in place.
            if (ReferenceEquals(etapa, etapaAtual))
                etapaAtual = null;
        }

        private EtapaExecucao obterOuCriar(string id)
        {
            // Linear search by exact, case-sensitive id.
            EtapaExecucao etapa = Etapas.FirstOrDefault(e => e.Id == id);
            if (etapa == null)
            {
                etapa = new EtapaExecucao(id);
                Etapas.Add(etapa);
            }
            return etapa;
        }
    }
}
