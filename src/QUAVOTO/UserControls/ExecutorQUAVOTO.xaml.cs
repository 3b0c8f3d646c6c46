/*
 * Runs a station's task script on a background Task, loading it from YAML when none is passed in,
 * and applies each task to the station at estacao.enderecoIP while polling its execution status
 * once a second. Control updates go through the Action fields built in the constructor and are
 * dispatched to each control's Dispatcher. The button handlers and Cancelar only set flags, which
 * the loop checks between polls. Log lines are shown in lbLog and appended to a per-day file. A
 * continuation on the UI context resets the buttons and calls the optional callback.
 */
using SelsaTro.QUAVOTO.CasosDeUso;
using SelsaTro.QUAVOTO.MLib;
using SelsaTro.QUAVOTO.Modelos;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using YamlDotNet.Serialization;

namespace SelsaTro.QUAVOTO.UserControls
{
    /// <summary>
    /// Interaction logic for ExecutorQUAVOTO.xaml
    /// </summary>
    public partial class ExecutorQUAVOTO : UserControl
    {
        /// <summary>
        /// These cancel flags are written by the UI handlers and by Cancelar, and read by the
        /// background loop in ExecutaRoteiro and ExecutaTarefa.
        /// </summary>
        private bool flagCancelaTarefa = false;
        private bool flagCancelaRoteiro = false;
        /// <summary>
        /// When set, a cancellation kills the remote task instead of asking it to cancel.
        /// </summary>
        private bool flagForcar = false;
        public Estacao estacao;
        private string arquivo_log_sessao;
        RoteiroDeTarefas roteiro;
        readonly Action<List<string>> RegistraLogs;
        readonly Action<string> RegistraLog;
        readonly Action<bool> AlternaEstadoCancelarTarefa;
        readonly Action<bool> AlternaEstadoCancelarRoteiro;
        readonly Action<int> AtualizaBarraDeProgresso;
        readonly Action<TarefaQUAVOTO> AlternaDescritorDeTarefa;
        /// <summary>
        /// True from the moment ExecutaRoteiro starts a run until its continuation disables the
        /// button.
        /// </summary>
        public bool processando { get => btnCancelaRoteiro.IsEnabled; }

        public ExecutorQUAVOTO()
        {
            InitializeComponent();
            btnCancelaTarefa.IsEnabled = false;
            // These delegates touch controls, so the background loop only calls them through
            // Dispatcher; each log entry goes into the list and is also appended to the session
            // file.
            RegistraLogs = (List<string> logs) =>
            {
                foreach (string log in logs)
                {
                    lbLog.Items.Add(log);
                }
                Log(logs);
            };
            RegistraLog = (string log) =>
            {
                lbLog.Items.Add(log);
                Log(new List<string> { log });
            };
            AlternaEstadoCancelarTarefa = (bool enabled) =>
            {
                btnCancelaTarefa.IsEnabled = enabled;
            };
            AlternaEstadoCancelarRoteiro = (bool enabled) =>
            {
                btnCancelaRoteiro.IsEnabled = enabled;
            };
            AlternaDescritorDeTarefa = (TarefaQUAVOTO tarefa) =>
            {
                lbTarefas.SelectedItem = tarefa;
                lbTarefas.ScrollIntoView(lbTarefas.SelectedItem);
            };
            AtualizaBarraDeProgresso = (int posicao) =>
            {
                pbProgressoTarefas.Value = posicao;
            };
        }

        internal void CarregaRoteiro(Estacao estacao)
        {
            // There is one file per station and calendar day, so runs on the same day append to
            // it. This path is set only here, so a run given a Roteiro directly depends on an
            // earlier call.
            arquivo_log_sessao = Registros.DirEstacao(estacao) + @"\log-" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
            string arquivo_roteiro = Registros.ArquivoRoteiro(estacao.ObterNome());
            IDeserializer deserializer = new DeserializerBuilder().Build();
            string yaml = File.ReadAllText(arquivo_roteiro);
            roteiro = deserializer.Deserialize<RoteiroDeTarefas>(yaml);
        }

        private void Log(List<string> log)
        {
            void WriteLogs(TextWriter saida)
            {
                foreach (var item in log)
                {
                    saida.WriteLine(item);
                }
                saida.Close();
            }
            if (lbLog.Items.Count > 0)
            {
                lbLog.SelectedIndex = lbLog.Items.Count - 1;
                lbLog.ScrollIntoView(lbLog.SelectedItem);
            }
            // A missing file is created and an existing one is opened for appending; WriteLogs
            // closes the writer in both cases.
            if (!File.Exists(arquivo_log_sessao))
            {
                WriteLogs(new StreamWriter(arquivo_log_sessao));
            }
            else
            {
                using (StreamWriter log_sessao = new StreamWriter(arquivo_log_sessao, true))
                {
                    WriteLogs(log_sessao);
                }
            }

        }

        internal void ExecutaRoteiro(RoteiroDeTarefas Roteiro = null, Action Callback = null)
        {
            // Flags are reset and the force checkbox is read on the UI thread before the work
            // moves to a background task.
            flagCancelaRoteiro = false;
            flagForcar = cbForcar.IsChecked == true;
            if (Roteiro == null)
            {
                CarregaRoteiro(estacao);
            }
            else
            {
                roteiro = Roteiro;
            }
            Action processador = () =>
            {
                // These hold the location and subdirectory last applied on the station. Starting
                // at null makes the first task set both; later tasks set them only when they
                // differ.
                string localizacaoRaiz = null;
                string subdiretorio = null;

                if (roteiro == null || roteiro.tarefas.Count == 0)
                {
                    return;
                }

                lbLog.Dispatcher.BeginInvoke(RegistraLog, $"QUAVOTO> Iniciando novo roteiro de tarefas {DateTime.Now:HH:mm:ss}...");
                int i = 0;
                foreach (var tarefa in roteiro.tarefas)
                {
                    if (flagCancelaRoteiro)
                    {
                        lbLog.Dispatcher.BeginInvoke(RegistraLog, $"QUAVOTO> Roteiro de tarefas cancelado pelo usuário.");
                        break;
                    }
                    flagCancelaTarefa = false;
                    btnCancelaTarefa.Dispatcher.BeginInvoke(AlternaEstadoCancelarTarefa, true);
                    StatusDeExecucao statusDeExecucao = new ObterStatusDeExecucao(estacao.enderecoIP).Obter();
                    int aguardaFinalizacao = 0;
                    // Waits for a task already running on the station, polling once a second.
                    // After 31 one-second waits aguardaFinalizacao exceeds 30 and the remote task
                    // is killed; a cancel click stops the wait without a kill.
                    while (statusDeExecucao == StatusDeExecucao.CORRENDO || statusDeExecucao == StatusDeExecucao.CANCELAMENTO_SOLICITADO)
                    {
                        if (aguardaFinalizacao > 30)
                        {
                            new MatarTarefa(estacao.enderecoIP).Matar();
                            System.Threading.Thread.Sleep(1000);
                            break;
                        }
                        lbLog.Dispatcher.BeginInvoke(RegistraLog, $"QUAVOTO> Aguardando a finalização da tarefa em curso...");
                        System.Threading.Thread.Sleep(1000);
                        if (flagCancelaTarefa || flagCancelaRoteiro)
                        {
                            break;
                        }
                        aguardaFinalizacao++;
                        statusDeExecucao = new ObterStatusDeExecucao(estacao.enderecoIP).Obter();
                    }
                    // Invoke is used instead of BeginInvoke because the lookup reads
                    // lbTarefas.Items on the UI thread and its result is needed here. A package
                    // missing from the list yields null, and selection is then skipped.
                    TarefaQUAVOTO tQUAVOTO = lbTarefas.Dispatcher.Invoke(() => ObterDescritorTarefaPorPacote(tarefa.pacote));
                    if (tQUAVOTO != null)
                    {
                        lbTarefas.Dispatcher.BeginInvoke(AlternaDescritorDeTarefa, tQUAVOTO);
                    }
                    lbLog.Dispatcher.BeginInvoke(RegistraLog, $"QUAVOTO> {tQUAVOTO}...");
                    // Progress counts the tasks started, from 1 up to tarefas.Count, against the
                    // Maximum set below.
                    pbProgressoTarefas.Dispatcher.BeginInvoke(AtualizaBarraDeProgresso, ++i);
                    statusDeExecucao = ExecutaTarefa(tarefa, ref localizacaoRaiz, ref subdiretorio);
                    lbLog.Dispatcher.BeginInvoke(RegistraLog, $"QUAVOTO> {Utils.DescricaoEnum(statusDeExecucao)}.");
                    btnCancelaTarefa.Dispatcher.BeginInvoke(AlternaEstadoCancelarTarefa, false);
                }
                lbLog.Dispatcher.BeginInvoke(RegistraLog, $"QUAVOTO> Roteiro finalizado {DateTime.Now:HH:mm:ss}...");
            };
            // This is set on the UI thread before the task starts; with no roteiro the maximum is
            // 0 and processador returns at once.
            pbProgressoTarefas.Maximum = roteiro?.tarefas.Count ?? 0;
            btnCancelaRoteiro.IsEnabled = true;
            Task t = Task.Run(processador);
            // With no continuation options this runs on the captured UI context whether the run
            // finished or faulted, re-disabling both buttons before calling Callback.
            t.ContinueWith(_ =>
            {
                btnCancelaTarefa.IsEnabled = false;
                btnCancelaRoteiro.IsEnabled = false;
                if (Callback != null)
                {
                    Callback();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        private TarefaQUAVOTO ObterDescritorTarefaPorPacote(string pacote)
        {
            foreach (TarefaQUAVOTO item in lbTarefas.Items)
            {
                if (item.Pacote == pacote) return item;
            }
            return null;
        }

        /// <summary>
        /// Returns NAO_INICIADO if changing the location or subdirectory, or starting the action,
        /// fails. The ref values change only after a successful change, so the next task retries a
        /// failed one.
        /// </summary>
        private StatusDeExecucao ExecutaTarefa(TarefaConfigurada tarefa, ref string localizacaoRaiz, ref string subdiretorio)
        {
            if (tarefa.localizacao != localizacaoRaiz)
            {
                if (new AlterarLocalDeInstalacao(estacao.enderecoIP).Alterar(tarefa.localizacao))
                {
                    localizacaoRaiz = tarefa.localizacao;
                }
                else
                {
                    return StatusDeExecucao.NAO_INICIADO;
                }

            }
            if (tarefa.subdiretorio != subdiretorio)
            {
                if (new AlterarSubdiretorio(estacao.enderecoIP).Alterar(tarefa.subdiretorio))
                {
                    subdiretorio = tarefa.subdiretorio;
                }
                else
                {
                    return StatusDeExecucao.NAO_INICIADO;
                }
            }
            // ALTERAR and INSTALAR both set the package to nova_versao; every other action
            // uninstalls the package.
            bool sucesso = (tarefa.acao == AcaoQUAVOTO.ALTERAR || tarefa.acao == AcaoQUAVOTO.INSTALAR) ?
                new AlterarVersaoInstalada(estacao.enderecoIP).Alterar(tarefa.pacote, tarefa.nova_versao) :
                new DesinstalarPacoteMU(estacao.enderecoIP).Desinstalar(tarefa.pacote);
            // If the task is not CORRENDO at this first poll, the loop is skipped and this status
            // is returned.
            StatusDeExecucao statusDeExecucao = new ObterStatusDeExecucao(estacao.enderecoIP).Obter();
            if (sucesso)
            {
                while (statusDeExecucao == StatusDeExecucao.CORRENDO)
                {
                    ObtemEMostraLogs();
                    // On cancel the loop breaks right after the kill or cancel request, so the
                    // returned status is the last one polled, CORRENDO.
                    if (flagCancelaTarefa || flagCancelaRoteiro)
                    {
                        if (flagForcar)
                        {
                            new MatarTarefa(estacao.enderecoIP).Matar();
                        }
                        else
                        {
                            new CancelarTarefa(estacao.enderecoIP).Cancelar();
                        }
                        break;
                    }
                    System.Threading.Thread.Sleep(1000);
                    statusDeExecucao = new ObterStatusDeExecucao(estacao.enderecoIP).Obter();
                }
                // One last fetch picks up log lines written between the last poll and the end of
                // the task.
                ObtemEMostraLogs();
            }
            else
            {
                return StatusDeExecucao.NAO_INICIADO;
            }
            return statusDeExecucao;
        }

        private void ObtemEMostraLogs()
        {
            // A null response or an empty list adds nothing.
            RespostaLog log = new ObterLog(estacao.enderecoIP).Obter();
            if (log?.log != null && log.log.Count > 0)
            {
                lbLog.Dispatcher.BeginInvoke(RegistraLogs, log.log);
            }
        }

        private void btnCancelaTarefa_Click(object sender, RoutedEventArgs e)
        {
            flagCancelaTarefa = true;
        }

        private void btnCancelaRoteiro_Click(object sender, RoutedEventArgs e)
        {
            flagCancelaRoteiro = true;
        }

        private void cbForcar_Click(object sender, RoutedEventArgs e)
        {
            // Re-read on each click so the choice applies to a cancellation during the current
            // run.
            flagForcar = cbForcar.IsChecked == true;
        }

        public void Cancelar()
        {
            // Forces a kill of the running task and stops the script before its next task.
            flagForcar = true;
            flagCancelaRoteiro = true;
        }
    }
}
