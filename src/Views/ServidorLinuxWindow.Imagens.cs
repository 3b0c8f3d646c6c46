/*
 * Loads the server's Docker images and volumes into two tabs, filters them into sortable grids,
 * and runs removals after confirmation dialogs. carregarImagensEVolumes shows the lists first, and
 * preencherTamanhosVolumes fills in the volume sizes later, repainting only if no newer load has
 * replaced the rows. Every removal path logs through registrarAcao and ends by reloading both
 * lists, so the grids and tab counts show what the server now holds.
 */
using MaterialDesignThemes.Wpf;
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ServidorLinux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SelsaTro.Views
{
    // Aba Imagens e Volumes: lista e remove recursos que ocupam disco sem que ninguém
    // use — imagens antigas dos sistemas e volumes órfãos de containers que não existem
    // mais. As abas são preguiçosas: só carregam ao abrir a primeira vez, pedindo ao
    // docker o tamanho de cada imagem (docker system df pesa e não precisa seguir o
    // passo a passo de 5 segundos da tela).
    public partial class ServidorLinuxWindow
    {
        /// <summary>
        /// Replaced as a whole on every load and never changed in place; the filters read from it.
        /// </summary>
        private List<LinhaImagem> imagens = new List<LinhaImagem>();
        private List<LinhaVolume> volumes = new List<LinhaVolume>();
        /// <summary>
        /// Stays false until the first successful load; the filters, headers and bulk-volume
        /// removal check it.
        /// </summary>
        private bool imagensEVolumesCarregados;
        /// <summary>
        /// Blocks a second load only while the lists are being read; it is cleared before the
        /// volume sizes arrive.
        /// </summary>
        private bool carregandoImagensEVolumes;

        private async Task carregarImagensEVolumes()
        {
            // A call made while the lists are still loading returns at once without reading again.
            if (carregandoImagensEVolumes) return;
            carregandoImagensEVolumes = true;
            lblResumoImagens.Text = lblResumoVolumes.Text = "Carregando…";

            try
            {
                // Os tamanhos do docker system df vêm em paralelo e entram depois:
                // demora o suficiente para ninguém querer esperar para ver as imagens.
                var tarefaTamanhos = docker.ObterTamanhosVolumesAsync();
                // The container lookup is passed as an unawaited task, so it runs alongside the
                // image and volume listing.
                var leitura = await docker.ObterImagensEVolumesAsync(obterContainersConhecidos());

                // Marked pending before the rows are built, so the grid shows sizes as loading
                // rather than empty.
                foreach (var volume in leitura.Item2) volume.TamanhoPendente = true;

                imagens = leitura.Item1.Select(i => new LinhaImagem(i)).ToList();
                volumes = leitura.Item2.Select(v => new LinhaVolume(v)).ToList();
                // Set before the filters run, because both return early while it is false.
                imagensEVolumesCarregados = true;

                aplicarFiltroImagens();
                aplicarFiltroVolumes();
                mostrarTotaisAbas();
                // Cleared before the slow size read, so a refresh or removal can start a new load
                // while sizes are still arriving.
                carregandoImagensEVolumes = false;

                // Exceptions from the size read are handled inside preencherTamanhosVolumes, so
                // the lists stay on screen even if sizes fail.
                await preencherTamanhosVolumes(leitura.Item2, tarefaTamanhos);
            }
            catch (Exception ex)
            {
                // On failure both tab summaries show the same message, and the earlier rows stay
                // in the grids.
                string mensagem = "Não foi possível listar: " + desembrulhar(ex).Message;
                lblResumoImagens.Text = lblResumoVolumes.Text = mensagem;
            }
            finally
            {
                carregandoImagensEVolumes = false;
            }
        }

        /// <summary>
        /// Fills in the sizes of the volumes from one load. If the size read fails, every size
        /// becomes null and every pending flag is cleared anyway.
        /// </summary>
        private async Task preencherTamanhosVolumes(IList<VolumeDocker> lidos, Task<Dictionary<string, long?>> leituraTamanhos)
        {
            Dictionary<string, long?> tamanhos;
            try
            {
                tamanhos = await leituraTamanhos;
            }
            catch
            {
                tamanhos = new Dictionary<string, long?>();
            }

            foreach (var volume in lidos)
            {
                // A volume that is missing from the size read gets a null size rather than zero.
                volume.TamanhoBytes = tamanhos.TryGetValue(volume.Nome, out long? tamanho) ? tamanho : null;
                volume.TamanhoPendente = false;
            }

            // Repaints only if the rows still belong to this load: a newer load builds new rows,
            // so the reference check on the first volume fails and stale sizes are not painted. An
            // empty list skips the repaint.
            if (volumes.Count > 0 && ReferenceEquals(volumes[0].Volume, lidos.FirstOrDefault()))
                aplicarFiltroVolumes();
        }

        private void filtroImagens_Alterado(object sender, RoutedEventArgs e)
        {
            aplicarFiltroImagens();
        }

        private void filtroVolumes_Alterado(object sender, RoutedEventArgs e)
        {
            aplicarFiltroVolumes();
        }

        private void aplicarFiltroImagens()
        {
            // Filter events that arrive before the first load do nothing.
            if (!imagensEVolumesCarregados) return;

            // The unused-only checkbox hides images in use; rows start newest first until a column
            // header is clicked.
            manterOrdenacao(gridImagens, imagens
                .Where(i => i.Corresponde(txtBuscaImagens.Text) && (chkImagensSemUso.IsChecked != true || !i.EmUso))
                .OrderByDescending(i => i.CriadaEm)
                .ToList());

            // The summary counts the whole list, not the filtered rows.
            var semUso = imagens.Where(i => !i.EmUso).ToList();
            var texto = $"{imagens.Count} imagens · {Formatar.Bytes(imagens.Sum(i => i.Tamanho))} · ";
            lblResumoImagens.Text = texto + $"{semUso.Count} sem uso ({Formatar.Bytes(semUso.Sum(i => i.Tamanho))})";
        }

        private void aplicarFiltroVolumes()
        {
            if (!imagensEVolumesCarregados) return;

            // Named volumes come before anonymous ones, because false sorts before true, and then
            // by name.
            manterOrdenacao(gridVolumes, volumes
                .Where(v => v.Corresponde(txtBuscaVolumes.Text) && (chkVolumesSemUso.IsChecked != true || !v.EmUso))
                .OrderBy(v => v.Volume.Anonimo).ThenBy(v => v.Nome)
                .ToList());

            // The volume total sums Tamanho over all volumes.
            int semUso = volumes.Count(v => !v.EmUso);
            lblResumoVolumes.Text = $"{volumes.Count} volumes · {Formatar.Bytes(volumes.Sum(v => v.Tamanho))} · {semUso} sem uso";
        }

        // O DataGrid guarda o estado de ordenação no ListCollectionView da lista
        // antiga; trocar o ItemsSource zera as colunas e a ordem. Guardar e pôr de
        // volta mantém o clique na coluna.
        private static void manterOrdenacao<T>(DataGrid grade, IList<T> linhas)
        {
            // The sort state is copied before ItemsSource is replaced, because the replacement
            // clears it.
            var ordenacao = grade.Items.SortDescriptions.ToList();
            var direcoes = grade.Columns.ToDictionary(c => c, c => c.SortDirection);

            grade.ItemsSource = linhas;

            foreach (var descricao in ordenacao)
                grade.Items.SortDescriptions.Add(descricao);
            foreach (var coluna in direcoes)
                coluna.Key.SortDirection = coluna.Value;
        }

        private async void removerImagem_Click(object sender, RoutedEventArgs e)
        {
            var linha = (LinhaImagem)((FrameworkElement)sender).DataContext;
            bool confirmacao = Dialogo.Show(this,
                $"Remover a imagem {linha.Nome}:{linha.Tag} ({linha.TamanhoTexto})?\n\nSe ela for necessária de novo, será baixada na próxima implantação.",
                "Remover imagem",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.Yes;
            if (!confirmacao) return;

            await executarAcaoRecurso($"remover a imagem {linha.Nome}:{linha.Tag}",
                () => docker.RemoverImagemAsync(linha.Imagem));
        }

        private async void limparImagensOrfas_Click(object sender, RoutedEventArgs e)
        {
            var orfas = imagens.Where(i => i.Imagem.Orfa && !i.EmUso).ToList();
            // The current count and size are shown only once the lists are loaded.
            bool confirmacao = Dialogo.Show(this,
                "Remover as imagens órfãs (sem nome, <none>) que nenhum container usa?\n\n" +
                (imagensEVolumesCarregados ? $"Hoje são {orfas.Count}, somando {Formatar.Bytes(orfas.Sum(i => i.Tamanho))}." : ""),
                "Remover imagens órfãs",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.Yes;
            if (!confirmacao) return;

            // The orphan prune passes comNomeGenerico false and the unused prune passes true; both
            // ask for the freed space in the snackbar.
            await executarAcaoRecurso("remover as imagens órfãs",
                () => docker.LimparImagensAsync(comNomeGenerico: false), mostrarEspacoLiberado: true);
        }

        private async void limparImagensSemUso_Click(object sender, RoutedEventArgs e)
        {
            var semUso = imagens.Where(i => !i.EmUso).ToList();
            bool confirmacao = Dialogo.Show(this,
                "Remover TODAS as imagens que nenhum container usa" +
                (imagensEVolumesCarregados ? $" ({semUso.Count}, somando {Formatar.Bytes(semUso.Sum(i => i.Tamanho))})" : "") +
                "?\n\nIsso inclui versões anteriores dos sistemas. Voltar para uma delas exigirá baixá-la de novo.",
                "Remover imagens sem uso",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No) == MessageBoxResult.Yes;
            if (!confirmacao) return;

            await executarAcaoRecurso("remover as imagens sem uso",
                () => docker.LimparImagensAsync(comNomeGenerico: true), mostrarEspacoLiberado: true);
        }

        private async void removerVolume_Click(object sender, RoutedEventArgs e)
        {
            var linha = (LinhaVolume)((FrameworkElement)sender).DataContext;
            string aviso = $"O volume {linha.Nome} ({linha.TamanhoTexto}) será removido e os dados dele serão apagados definitivamente.";

            // A protected volume needs its name typed in full; others need only a Yes with No as
            // the default.
            bool confirmado = linha.Protegido
                ? ConfirmarDigitandoWindow.Confirmar(this,
                    "Remover volume do MuWhatsapp",
                    aviso + "\n\nEste volume guarda as sessões do WhatsApp: os números terão de ser conectados de novo pelo QR Code. Para confirmar, digite o nome do volume:",
                    linha.Nome,
                    "Remover volume")
                : Dialogo.Show(this, aviso + "\n\nDeseja remover?",
                        "Remover volume",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning,
                        MessageBoxResult.No) == MessageBoxResult.Yes;
            if (!confirmado) return;

            await executarAcaoRecurso($"remover o volume {linha.Nome}",
                () => docker.RemoverVolumeAsync(linha.Volume));
        }

        private async void limparVolumesSemUso_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing before the first load, because the targets come from the loaded list.
            if (!imagensEVolumesCarregados) return;

            // Protected volumes are never selected for bulk removal; only their count is reported.
            var alvos = volumes.Where(v => !v.EmUso && !v.Protegido).ToList();
            int protegidos = volumes.Count(v => !v.EmUso && v.Protegido);
            if (alvos.Count == 0)
            {
                Dialogo.Show(this, "Não há volumes sem uso para remover" +
                    (protegidos > 0 ? " (os do MuWhatsapp são sempre mantidos)." : "."),
                    "Remover volumes sem uso", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The dialog lists at most 15 volumes, e.g. 20 targets shows 15 lines and then "e mais
            // 5".
            string lista = string.Join("\n", alvos.Take(15).Select(v => "  • " + v.NomeExibicao + (v.Tamanho > 0 ? " (" + v.TamanhoTexto + ")" : "")));
            if (alvos.Count > 15) lista += $"\n  • e mais {alvos.Count - 15}";

            bool confirmacao = Dialogo.Show(this,
                $"Remover {alvos.Count} volumes sem uso ({Formatar.Bytes(alvos.Sum(v => v.Tamanho))})? Os dados serão apagados definitivamente.\n\n" + lista +
                (protegidos > 0 ? $"\n\n{protegidos} volume(s) do MuWhatsapp sem uso serão mantidos." : ""),
                "Remover volumes sem uso",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No) == MessageBoxResult.Yes;
            if (!confirmacao) return;

            // Um por vez, para o servidor e para o log; um volume em uso volta na leitura.
            var falhas = new List<string>();
            foreach (var volume in alvos)
            {
                try
                {
                    var resultado = await docker.RemoverVolumeAsync(volume.Volume);
                    // Each attempt is logged, including failures reported by docker.
                    registrarAcao("removeu o volume " + volume.Nome, resultado);
                    if (!resultado.Sucesso) falhas.Add(volume.NomeExibicao + ": " + resultado.Mensagem);
                }
                catch (Exception ex)
                {
                    falhas.Add(volume.NomeExibicao + ": " + desembrulhar(ex).Message);
                }
            }

            if (falhas.Count > 0)
            {
                Dialogo.Show(this, string.Join("\n", falhas), "Alguns volumes não foram removidos",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // Success is announced only when every volume was removed.
                snackbarMensagens.MessageQueue.Enqueue($"{alvos.Count} volumes removidos");
            }

            // Reloads to show what actually remains, including volumes that were in use and
            // refused removal.
            await carregarImagensEVolumes();
        }

        /// <summary>
        /// Runs one removal, logs it, and reports failure in a dialog or success in the snackbar;
        /// it always reloads both lists afterwards.
        /// </summary>
        private async Task executarAcaoRecurso(string descricao, Func<Task<SaidaComandoLinux>> acao,
            bool mostrarEspacoLiberado = false)
        {
            try
            {
                var resultado = await acao();
                registrarAcao(descricao, resultado);
                if (!resultado.Sucesso)
                {
                    Dialogo.Show(this, resultado.Mensagem, "Não foi possível " + descricao,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    // Freed space is read from docker's "Total reclaimed space:" line; if that
                    // line is missing, or the caller did not ask for it, only "Concluído" is
                    // shown, and an unreadable size counts as zero.
                    var espaco = Regex.Match(resultado.Saida, @"Total reclaimed space:\s*(\S+)");
                    snackbarMensagens.MessageQueue.Enqueue(
                        mostrarEspacoLiberado && espaco.Success
                            ? "Concluído: " + Formatar.Bytes(DockerServidorLinux.LerTamanho(espaco.Groups[1].Value) ?? 0) + " liberados"
                            : "Concluído");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the full stack trace; failures that docker reports go
                // through registrarAcao instead.
                GravarLog.LogToFile("[Servidor Linux] Falha ao " + descricao + "\n" + ObterStackTraceCompleta.Obter(ex));
                Dialogo.Show(this, desembrulhar(ex).Message, "Não foi possível " + descricao,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }

            await carregarImagensEVolumes();
        }

        /// <summary>
        /// Logs the Windows user, the action, the session, and the exit code and message of the
        /// command.
        /// </summary>
        private void registrarAcao(string descricao, SaidaComandoLinux resultado)
        {
            GravarLog.LogToFile($"[Servidor Linux] {Environment.UserName} pediu para {descricao} em {sessao.Descricao}: código {resultado.Codigo} {resultado.Mensagem}");
        }
    }
}
