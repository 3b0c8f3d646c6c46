/*
 * Lists the server's processes in a live-sorted grid and sends TERM or KILL to a chosen process
 * after confirmation. Tab switches decide what to load: processes and the abaMuWhatsapp diagnostic
 * reload on every visit, while images and volumes load only the first time. Each refresh of the
 * window repeats the load for the open tab. Process and lookup code reuse the most complete
 * container read available through obterContainersConhecidos.
 */
using SelsaTro.CasosDeUso.ServidorLinux;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SelsaTro.Views
{
    // Aba Processos: tudo que roda no servidor, dos containers e do resto, com os
    // botões de encerrar e forçar o fim de processos. A lista é lida ao abrir a aba
    // e a cada atualização da tela enquanto ela estiver aberta.
    public partial class ServidorLinuxWindow
    {
        /// <summary>Processos do próprio sistema, que exigem confirmação com o nome digitado.</summary>
        private static readonly string[] ProcessosDoSistema = { "dockerd", "containerd", "containerd-shim", "containerd-shim-runc-v2", "sshd", "systemd", "init" };
        /// <summary>
        /// Updated in place by PID, so rows keep their identity and live sorting can move them.
        /// </summary>
        private readonly ObservableCollection<LinhaProcesso> processos = new ObservableCollection<LinhaProcesso>();
        private bool carregandoProcessos;

        /// <summary>
        /// Binds the process grid to a default view sorted by CPU, descending. Live sorting on Cpu
        /// and Memoria moves rows as their values change, without a reset, and the filter reads the
        /// search box on every Refresh.
        /// </summary>
        private void inicializarRecursos()
        {
            gridProcessos.ItemsSource = processos;
            var view = (ListCollectionView)CollectionViewSource.GetDefaultView(processos);
            view.SortDescriptions.Add(new SortDescription(nameof(LinhaProcesso.Cpu), ListSortDirection.Descending));
            view.IsLiveSorting = true;
            view.LiveSortingProperties.Add(nameof(LinhaProcesso.Cpu));
            view.LiveSortingProperties.Add(nameof(LinhaProcesso.Memoria));
            view.Filter = item => ((LinhaProcesso)item).Corresponde(txtBuscaProcessos.Text);
            // The column arrow is set by hand to match the view's sort; the lookup requires a
            // column whose header is exactly "CPU".
            gridProcessos.Columns.First(c => (string)c.Header == "CPU").SortDirection = ListSortDirection.Descending;
        }

        private async void abas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors inside the tabs, so only the TabControl's
            // own events count; changes before the window has loaded are ignored.
            if (e.Source != abas || !IsLoaded) return;

            // Imagens e volumes não repetem o do docker system df a cada 5 segundos:
            // pesa, e a remoção nunca é automática. O botão Atualizar refaz a leitura.
            if ((abas.SelectedItem == abaImagens || abas.SelectedItem == abaVolumes) && !imagensEVolumesCarregados)
                await carregarImagensEVolumes();
            else if (abas.SelectedItem == abaProcessos) await carregarProcessos();
            else if (abas.SelectedItem == abaMuWhatsapp) await carregarMuWhatsapp();
        }

        /// <summary>
        /// Called by atualizar on each refresh. Images and volumes are reloaded only on a manual
        /// refresh.
        /// </summary>
        private async Task atualizarAbaAtiva(bool pedidoPeloUsuario)
        {
            if (abas.SelectedItem == abaProcessos) await carregarProcessos();
            else if (abas.SelectedItem == abaMuWhatsapp) await carregarMuWhatsapp();
            else if (pedidoPeloUsuario && (abas.SelectedItem == abaImagens || abas.SelectedItem == abaVolumes))
                await carregarImagensEVolumes();
        }

        /// <summary>
        /// Returns container data with complete details, trying three sources in order: the last
        /// painted list, the read in flight, and then a new list-plus-details read.
        /// </summary>
        private async Task<IList<ContainerDocker>> obterContainersConhecidos()
        {
            // The painted list is the same object that completarComDetalhes fills, so once details
            // arrive it passes this test.
            if (ultimosContainers != null && ultimosContainers.All(c => c.DetalhesCompletos))
                return ultimosContainers;

            var leituraAndamento = leituraContainersCompletos;
            // A faulted or cancelled read is skipped instead of awaited, so its error does not
            // reach the caller.
            if (leituraAndamento != null && !leituraAndamento.IsFaulted && !leituraAndamento.IsCanceled)
            {
                var containers = await leituraAndamento;
                if (containers.All(c => c.DetalhesCompletos)) return containers;
            }

            // Both reads are started before either is awaited.
            var lista = docker.ObterListaContainersAsync();
            var detalhes = docker.ObterDetalhesContainersAsync();
            var completos = await lista;
            DockerServidorLinux.AplicarDetalhes(completos, await detalhes);
            return completos;
        }

        /// <summary>
        /// A header shows a count only when its data has been loaded.
        /// </summary>
        private void mostrarTotaisAbas()
        {
            abaContainers.Header = ultimosContainers == null ? "Containers" : $"Containers ({ultimosContainers.Count})";
            abaImagens.Header = imagensEVolumesCarregados ? $"Imagens ({imagens.Count})" : "Imagens";
            abaVolumes.Header = imagensEVolumesCarregados ? $"Volumes ({volumes.Count})" : "Volumes";
            abaProcessos.Header = processos.Count > 0 ? $"Processos ({processos.Count})" : "Processos";
        }

        private async Task carregarProcessos()
        {
            // A call made while a load is running returns at once.
            if (carregandoProcessos) return;
            carregandoProcessos = true;
            try
            {
                var containers = await obterContainersConhecidos();
                IList<ProcessoLinux> novos = await docker.ObterProcessosAsync(containers);

                // Atualiza as linhas que continuam e troca o conjunto quando processos
                // novos nascem ou outros terminam.
                var porPid = novos.ToDictionary(p => p.Pid);
                // ToDictionary requires each PID to appear once in the read.
                foreach (var linha in processos.Where(l => !porPid.ContainsKey(l.Pid)).ToList())
                    processos.Remove(linha);

                var existentes = processos.ToDictionary(l => l.Pid);
                foreach (var processo in novos)
                {
                    // Surviving PIDs update their rows; new PIDs are appended, and live sorting
                    // places them.
                    if (existentes.TryGetValue(processo.Pid, out var linha)) linha.Atualizar(processo);
                    else processos.Add(new LinhaProcesso(processo));
                }

                // The summary counts the whole read, not just the rows left by the search filter.
                lblResumoProcessos.Text = $"{novos.Count} processos · CPU do último segundo, em % da máquina · " +
                    $"{novos.Count(p => p.Container != null)} em containers";
                mostrarTotaisAbas();
            }
            catch (Exception ex)
            {
                // On failure, the previous rows stay on screen.
                lblResumoProcessos.Text = "Não foi possível listar os processos: " + desembrulhar(ex).Message;
            }
            finally
            {
                carregandoProcessos = false;
            }
        }

        private void filtroProcessos_Alterado(object sender, RoutedEventArgs e)
        {
            CollectionViewSource.GetDefaultView(processos).Refresh();
        }

        private async void encerrarProcesso_Click(object sender, RoutedEventArgs e)
        {
            await encerrarProcesso((LinhaProcesso)((FrameworkElement)sender).DataContext, SinalProcesso.Encerrar);
        }

        private async void forcarProcesso_Click(object sender, RoutedEventArgs e)
        {
            await encerrarProcesso((LinhaProcesso)((FrameworkElement)sender).DataContext, SinalProcesso.Forcar);
        }

        /// <summary>
        /// Confirms the signal, sends it, logs the result, and reloads the list whatever the
        /// outcome.
        /// </summary>
        private async Task encerrarProcesso(LinhaProcesso linha, SinalProcesso sinal)
        {
            bool forcar = sinal == SinalProcesso.Forcar;
            string titulo = forcar ? "Forçar fim do processo" : "Encerrar processo";
            string aviso = (forcar ? "Forçar o fim" : "Encerrar") +
                $" o processo {linha.Nome} (PID {linha.Pid}, usuário {linha.Usuario})?\n\n" +
                (forcar
                    ? "KILL finaliza na hora, sem dar chance ao processo de salvar ou liberar o que estiver usando."
                    : "TERM pede para o processo finalizar; ele pode levar alguns segundos ou ignorar o pedido.") +
                (linha.Container != null
                    ? "\n\nO processo é do container " + linha.Container + ". Se for o processo principal, o container para e pode ser reiniciado pelo docker."
                    : "");

            bool confirmado;
            // System processes need their name typed in full.
            if (Array.IndexOf(ProcessosDoSistema, linha.Nome) >= 0)
            {
                confirmado = ConfirmarDigitandoWindow.Confirmar(this,
                    titulo,
                    aviso + "\n\n" + linha.Nome + " é um processo do sistema: encerrá-lo pode derrubar o docker, todos os containers ou o acesso SSH ao servidor. Para confirmar, digite o nome do processo:",
                    linha.Nome,
                    forcar ? "Forçar" : "Encerrar");
            }
            else
            {
                // KILL, or any process owned by root, gets a warning icon instead of a question.
                confirmado = Dialogo.Show(this, aviso, titulo,
                    MessageBoxButton.YesNo,
                    forcar || linha.Usuario == "root" ? MessageBoxImage.Warning : MessageBoxImage.Question,
                    MessageBoxResult.No) == MessageBoxResult.Yes;
            }
            if (!confirmado) return;

            try
            {
                var resultado = await docker.EncerrarProcessoAsync(linha.Processo, sinal);
                registrarAcao($"{(forcar ? "forçar (KILL)" : "encerrar (TERM)")} o processo {linha.Nome} (PID {linha.Pid})", resultado);
                if (!resultado.Sucesso)
                {
                    // An empty message becomes a generic one, and the dialog adds that other
                    // users' processes need password-free sudo.
                    Dialogo.Show(this,
                        (resultado.Mensagem == "" ? "O processo não aceitou o sinal." : resultado.Mensagem) +
                        "\n\nProcessos de outros usuários (como root) exigem sudo sem senha para o usuário da conexão.",
                        "Não foi possível " + (forcar ? "forçar o fim do" : "encerrar o") + " processo",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    snackbarMensagens.MessageQueue.Enqueue(
                        $"Sinal {(forcar ? "KILL" : "TERM")} enviado para {linha.Nome} (PID {linha.Pid})");
                }
            }
            catch (Exception ex)
            {
                Dialogo.Show(this, desembrulhar(ex).Message, titulo, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Reloads so that an ended process disappears from the list.
            await carregarProcessos();
        }
    }
}
