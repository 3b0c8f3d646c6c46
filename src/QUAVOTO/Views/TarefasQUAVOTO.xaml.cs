/*
 * Task runner window: ConfiguraTarefas builds one tab with an ExecutorQUAVOTO per station that
 * has pending tasks, Iniciar starts every executor once, and each executor reports back through
 * executorFinalizado, which lowers the active count. Cancelar asks every executor to stop, and
 * closing while executors are active needs confirmation and waits for that count to reach zero.
 */
using SelsaTro.QUAVOTO.Modelos;
using SelsaTro.QUAVOTO.MLib;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SelsaTro.QUAVOTO.UserControls;

namespace SelsaTro.QUAVOTO.Views
{
    /// <summary>
    /// Lógica interna para TarefasQUAVOTO.xaml
    /// </summary>
    public partial class TarefasQUAVOTO : Window
    {
        /// <summary>
        /// One executor per tab, in tab order; Iniciar and Cancelar loop over this list.
        /// </summary>
        List<ExecutorQUAVOTO> executores = new List<ExecutorQUAVOTO>();
        /// <summary>
        /// Set on the first start so a second click on Iniciar runs nothing.
        /// </summary>
        bool executoresIniciados = false;
        /// <summary>
        /// Raised once per started executor and lowered by executorFinalizado.
        /// </summary>
        int executoresAtivos = 0;
        /// <summary>
        /// Counts confirmed close attempts made while executors were running.
        /// </summary>
        int contagemDeEncerramento = 0;

        public TarefasQUAVOTO()
        {
            InitializeComponent();
            btnCancelarTarefas.IsEnabled = false;
        }

        public void ConfiguraTarefas(List<QUAVOTO.Modelos.Estacao> estacoes)
        {
            foreach (var estacao in estacoes)
            {
                List<TarefaQUAVOTO> listaDeTarefas = estacao.ObterListaDeTarefasPendentes();
                // Stations with no pending tasks get no tab and no executor.
                if (listaDeTarefas.Count > 0)
                {
                    TabItem item = new TabItem();
                    item.Header = estacao.ObterNome();
                    Grid g = new Grid();
                    ExecutorQUAVOTO executor = new ExecutorQUAVOTO();
                    executores.Add(executor);
                    executor.estacao = estacao;
                    foreach (var tarefa in listaDeTarefas)
                    {
                        executor.lbTarefas.Items.Add(tarefa);
                    }
                    g.Children.Add(executor);
                    item.Content = g;
                    tcTarefas.Items.Add(item);
                }

            }
            // With no executor at all, Iniciar stays disabled.
            btnIniciarTarefas.IsEnabled = executores.Count > 0;
        }

        private void btnIniciarTarefas_Click(object sender, RoutedEventArgs e)
        {
            if (!executoresIniciados)
            {
                executoresIniciados = true;
                foreach (ExecutorQUAVOTO executor in executores)
                {
                    // executorFinalizado is handed over as the completion callback that lowers
                    // executoresAtivos.
                    executor.ExecutaRoteiro(null, executorFinalizado);
                    executoresAtivos++;
                }
                // o botão de iniciar é desabilitado
                // o botão cancelar é ativado
                btnIniciarTarefas.IsEnabled = false;
                btnCancelarTarefas.IsEnabled = true;
            }
        }

        void executorFinalizado()
        {
            // redução da contagem de executores ativos
            executoresAtivos--;
            // desabilita o botão de cancelar se não houver mais tarefas em execução
            if (executoresAtivos == 0)
                btnCancelarTarefas.IsEnabled = false;
        }

        private void btnCancelarTarefas_Click(object sender, RoutedEventArgs e)
        {
            foreach (ExecutorQUAVOTO executor in executores)
            {
                // Every executor receives the request, including those already finished.
                executor.Cancelar();
            }
            // then deactivate the button
            btnCancelarTarefas.IsEnabled = false;
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (executoresIniciados && executoresAtivos>0)
            {
                //  if there is anything running
                //      then opt to cancel everything
                //      and close (async) or just not proced the closing
                var result =  MessageBoxWrapper.Show("Há tarefas em execução. Cancelar todas as tarefas e fechar?", "Tarefas QUAVOTO", MessageBoxButton.YesNo, MessageBoxImage.Question, this);
                if (result == MessageBoxResult.Yes)
                {
                    // Reuses the Cancelar handler, which does not read its arguments, so null is
                    // passed.
                    btnCancelarTarefas_Click(null, null);
                    contagemDeEncerramento++;
                    // Within this branch executoresAtivos is above zero, so this close is held
                    // back; once executorFinalizado has brought the count to zero, a later close
                    // skips the prompt and goes through.
                    e.Cancel = (executoresAtivos != 0 || contagemDeEncerramento < 2);
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
