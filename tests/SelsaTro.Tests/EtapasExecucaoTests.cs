/*
 * Feeds "[ETAPA]|..." marker lines into EtapasExecucao and checks the resulting step states, logs,
 * summary and progress. It also checks how the log classifier ranks lines, and that failure
 * reports and unobserved task exceptions reach the daily log file.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SelsaTro.CasosDeUso;
using SelsaTro.Views;
using Xunit;

namespace SelsaTro.Tests
{
    public class EtapasExecucaoTests
    {
        [Fact]
        public void Marcadores_DefinemSituacaoLogEResumoDasEtapas()
        {
            var etapas = new EtapasExecucao();
            // The plan marker sets five steps in order, and "nao-habilitadas" disables Microkafka
            // up front. Lines without a marker ("validando") go to the step that is running. A
            // trailing "|erro" on "fim" marks that step as failed, and "pulada"/"nao-habilitada"
            // apply to the running step.
            foreach (var linha in new[] {
                "[ETAPA]|plano|Validacoes;Backup;Enterprise;Microkafka;Antiga",
                "[ETAPA]|nao-habilitadas|Microkafka", "[ETAPA]|inicio|Validacoes", "validando",
                "[ETAPA]|inicio|Backup", "[ETAPA]|fim|Backup|erro",
                "[ETAPA]|inicio|Enterprise", "[ETAPA]|pulada", "[ETAPA]|fim|Enterprise",
                "[ETAPA]|inicio|Antiga", "[ETAPA]|nao-habilitada", "[ETAPA]|fim|Antiga" })
                etapas.Processar(linha);
            // The result expectations below are only checked after Finalizar.
            etapas.Finalizar(false);

            Assert.Equal(new[] { SituacaoEtapa.Concluida, SituacaoEtapa.Erro, SituacaoEtapa.Pulada, SituacaoEtapa.NaoHabilitada, SituacaoEtapa.NaoHabilitada },
                etapas.Etapas.Select(e => e.Situacao));
            // Only Antiga, which reported "nao-habilitada" while running, is flagged as
            // legacy-disabled; Microkafka, disabled by the plan marker, is not.
            Assert.Equal(new[] { false, false, false, false, true }, etapas.Etapas.Select(e => e.LegadoDesabilitado));
            Assert.Contains("validando", etapas.Etapas[0].Log.ToString());
            Assert.Contains("===== Validações =====", etapas.LogCompleto);
            Assert.Equal(new[] { "Backup" }, etapas.IdsConhecidosComErro);
            // The summary names the failed step and then counts the other outcomes: one completed,
            // two not enabled and one not executed.
            Assert.StartsWith("Erro em Backup do galraroWeb · 1 concluída · 2 não habilitadas · 1 não executada", etapas.Resumo);
            Assert.Equal(100, etapas.Progresso);
        }

        [Fact]
        public void Cancelamento_InterrompeAEtapaAtualEFinalizaUmaVez()
        {
            var etapas = new EtapasExecucao();
            etapas.Processar("[ETAPA]|plano|Validacoes;Backup");
            etapas.Processar("[ETAPA]|inicio|Validacoes");

            // Finalizing with the cancel flag ends the run; the second Finalizar(true) must not
            // change anything.
            etapas.Finalizar(false, true);
            etapas.Finalizar(true);

            Assert.Equal("Implantação cancelada", etapas.Resumo);
            // The running step (Validacoes) becomes Erro and the untouched Backup stays Pendente.
            // One finished step out of two gives progress 50.
            Assert.Equal(new[] { SituacaoEtapa.Erro, SituacaoEtapa.Pendente }, etapas.Etapas.Select(e => e.Situacao));
            Assert.False(etapas.Sucesso);
            Assert.Equal(50, etapas.Progresso);
        }

        [Fact]
        public void ClassificadorLinhasLog_TracebackEPrefixos()
        {
            var classificador = new ClassificadorLinhasLog();
            // The test expects the timestamped traceback header and the untimestamped lines after
            // it to count as errors until a new timestamped line appears. "[WARN]" maps to Aviso,
            // and "[ERRO]" is still found behind the "MU> " prefix.
            var niveis = new[] {
                "18/12/2026 10:00:00 Traceback (most recent call last):", "  File \"x.py\", line 1", "ValueError: x",
                "18/12/2026 10:00:01 Implantação concluída com sucesso", "[WARN] disco quase cheio",
                "MU> [ERRO] Falha ao copiar", "copiando arquivos" }.Select(classificador.Classificar);

            Assert.Equal(new[] { NivelLog.Erro, NivelLog.Erro, NivelLog.Erro, NivelLog.Sucesso, NivelLog.Aviso, NivelLog.Erro, NivelLog.Info }, niveis);
        }

        [Fact]
        public void RelatarFalhas_RegistraOrigemEtapasEExcecoesNaoObservadas()
        {
            // The report goes to a per-day file named after today's date under c:\temp.
            var log = Path.Combine(@"c:\temp", "SelsaTro." + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            var id = Guid.NewGuid().ToString();
            RelatarFalhas.Registrar(OrigemFalha.ImplantacaoLinux, new InvalidOperationException(id, new Exception("interna")), new[] { "Backup", "Enterprise" });
            // The record holds the origin, the failed steps joined by ';' and a numbered line for
            // the exception, whose inner exception is also counted.
            Assert.Contains($"origem=ImplantacaoLinux; etapasComErro=Backup;Enterprise\nExcecao 2 System.InvalidOperationException : {id}", File.ReadAllText(log));

            // Between Iniciar and Encerrar, unobserved task exceptions are written to the log;
            // after Encerrar the second GUID must not appear.
            RelatarFalhas.Iniciar();
            abandonarTarefaComFalha(id + "-1");
            RelatarFalhas.Encerrar();
            abandonarTarefaComFalha(id + "-2");

            Assert.Contains(id + "-1", File.ReadAllText(log));
            Assert.DoesNotContain(id + "-2", File.ReadAllText(log));
        }

        /// <summary>
        /// Leaves behind a faulted task whose exception nobody reads (the continuation waits
        /// without touching it), then forces collection and finalization so the runtime raises its
        /// unobserved-exception event.
        /// </summary>
        private static void abandonarTarefaComFalha(string mensagem)
        {
            criar();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // NoInlining keeps the task reference inside this separate frame, so nothing on the
            // caller's stack holds the task alive when GC.Collect runs.
            [MethodImpl(MethodImplOptions.NoInlining)]
            void criar() => Task.Run(() => throw new Exception(mensagem)).ContinueWith(_ => { }).Wait();
        }
    }
}
