/*
 * Shows past deployments read from the configuration in two tabs: IIS systems in a grid with a
 * restore button on each row, and Linux deployments in a list whose selected entry fills a detail
 * grid. The constructor reads the configuration once with the encryption password, and both the
 * history reading and the log-collection action reuse that one result. Both restore paths go
 * through confirmarRestauracao. It sets HistoricoSelecionado and DialogResult only after the
 * operator answers Yes, so the caller reads the chosen deployment after ShowDialog returns true.
 */
using SelsaTro.CasosDeUso;
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelsaTro.Views
{
    /// <summary>
    /// Janela de histórico de instalações: lista, somente leitura, os sistemas do IIS e as implantações
    /// Linux registradas, cada uma com o que foi atualizado. De lá o operador pode restaurar as versões
    /// de uma implantação passada.
    /// </summary>
    public partial class HistoricoInstalacoesWindow : Window
    {
        /// <summary>Implantação escolhida para restauração; nulo enquanto o operador não escolhe.</summary>
        public HistoricoInstalacao HistoricoSelecionado { get; private set; }

        /// <summary>Abre a coleta de logs com a configuração lida, a conexão Linux da tela e o log da sessão.</summary>
        private readonly Action<Window> coletarLogs;

        public HistoricoInstalacoesWindow(string senhaCriptografia, DadosConexaoServidorLinux conexao, Func<string> obterLogImplantacao)
        {
            InitializeComponent();

            // The configuration is read here, before the lambda below, so that the log-collection
            // action and the history reading both use the same configuration object.
            var configuracoesAtualizador = new ConfiguracoesAtualizador();
            var configuracoes = new ObterConfiguracoes()
                .obter(configuracoesAtualizador.enderecoScriptConfiguracoes(), configuracoesAtualizador.enderecoArquivoConfiguracao(), senhaCriptografia);
            coletarLogs = dono => ColetarLogsWindow.Abrir(dono,
                () => new ColetarLogs(configuracoes, conexao, senhaCriptografia), senhaCriptografia, obterLogImplantacao);

            // This list is handed to the reader so it can report entries it skipped; the window
            // still opens with whatever valid entries came back.
            var entradasInvalidas = new List<string>();
            var historicos = HistoricoInstalacoes.Ler(configuracoes, entradasInvalidas);
            if (entradasInvalidas.Any())
            {
                GravarLog.LogToFile($"Histórico de implantações: {entradasInvalidas.Count} entrada(s) em formato inválido ignorada(s): {string.Join("; ", entradasInvalidas)}");
            }

            // Each tab header carries its entry count, for example three IIS entries give
            // "Sistemas do IIS (3)".
            abaWindows.Header = $"Sistemas do IIS ({historicos.Windows.Count})";
            dgWindows.ItemsSource = historicos.Windows;
            lblSemHistoricoWindows.Visibility = historicos.Windows.Any() ? Visibility.Collapsed : Visibility.Visible;

            abaLinux.Header = $"Sistemas Linux ({historicos.Linux.Count})";
            lstImplantacoesLinux.ItemsSource = historicos.Linux;
            // With no Linux entries, the detail panel is collapsed and the empty-state label takes
            // its place.
            painelLinux.Visibility = historicos.Linux.Any() ? Visibility.Visible : Visibility.Collapsed;
            lblSemHistoricoLinux.Visibility = historicos.Linux.Any() ? Visibility.Collapsed : Visibility.Visible;
            // Selecting index 0 raises SelectionChanged, which fills the title, detail grid and
            // restore button for the first deployment; -1 leaves them empty.
            lstImplantacoesLinux.SelectedIndex = historicos.Linux.Any() ? 0 : -1;
        }

        private void btnColetarLogs_Click(object sender, RoutedEventArgs e) => coletarLogs(this);

        private void lstImplantacoesLinux_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var historico = lstImplantacoesLinux.SelectedItem as HistoricoInstalacao;
            lblTituloImplantacaoLinux.Text = historico == null ? "" : $"{historico.Tipo} em {historico.Data:dd/MM/yyyy HH:mm}";
            dgSistemasLinux.ItemsSource = historico?.Sistemas;
            // Restore is enabled only for an entry whose PodeRestaurar is true; with no selection
            // it stays disabled.
            btnRestaurarLinux.IsEnabled = historico?.PodeRestaurar ?? false;
        }

        private void btnRestaurarWindows_Click(object sender, RoutedEventArgs e)
        {
            // The button sits inside a grid row, so its DataContext is that row's history entry.
            var historico = (sender as Button).DataContext as HistoricoInstalacao;
            confirmarRestauracao(historico, "• ReleaseWeb: " + historico.Referencia);
        }

        private void btnRestaurarLinux_Click(object sender, RoutedEventArgs e)
        {
            var historico = lstImplantacoesLinux.SelectedItem as HistoricoInstalacao;
            if (historico == null) { return; }

            // Only systems whose recorded version differs from the current one are listed, as
            // lines such as "• Api: 2.0 → 1.5" (current → recorded).
            var diferentes = historico.Sistemas
                .Where(sistema => sistema.DiferenteDaAtual)
                .ToList();
            var resumo = diferentes.Any()
                ? string.Join("\n", diferentes.Select(sistema => $"• {sistema.Nome}: {sistema.VersaoAtual} → {sistema.Versao}"))
                : "As versões dessa implantação já são as configuradas hoje.";

            confirmarRestauracao(historico, resumo);
        }

        /// <summary>
        /// Confirma com o operador e devolve a implantação escolhida a quem abriu a janela.
        /// </summary>
        private void confirmarRestauracao(HistoricoInstalacao historico, string descricao)
        {
            var confirmacao = Dialogo.Show(this,
                $"Restaurar a configuração para as versões da implantação de {historico.Data:dd/MM/yyyy HH:mm}?\n\n{descricao}",
                "Restaurar versões", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Any answer other than Yes leaves the window open and HistoricoSelecionado unchanged.
            if (confirmacao != MessageBoxResult.Yes) { return; }

            HistoricoSelecionado = historico;
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
