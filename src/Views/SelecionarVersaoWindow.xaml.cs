/*
 * Lets the operator pick a version by typing part of its name. The constructor cleans up the
 * offered versions and wraps them in a default collection view whose filter uses the typed term.
 * The text box and the list update each other: typing filters the list, and choosing an item
 * writes its name into the box. The selecionandoDaLista flag keeps those writes from re-filtering.
 * The result is taken from the text box rather than the list, so a version typed but absent from
 * the list is still accepted.
 */
using SelsaTro.CasosDeUso;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelsaTro.Views
{
    /// <summary>
    /// Janela de pesquisa de versões: o operador digita um trecho da versão e a lista se estreita;
    /// se a versão procurada não existe, continua podendo usar o texto digitado como informar.
    /// </summary>
    public partial class SelecionarVersaoWindow : Window
    {
        /// <summary>Versão escolhida pelo operador, na grafia da requisição.</summary>
        public string VersaoSelecionada { get; private set; }

        private readonly List<VersaoDisponivel> versoes;
        private readonly ICollectionView versoesFiltradas;
        private string termoFiltro = "";
        /// <summary>
        /// This flag is true while code, not the operator, writes to txtVersao, so TextChanged
        /// leaves the filter untouched.
        /// </summary>
        private bool selecionandoDaLista;

        public SelecionarVersaoWindow(IEnumerable<VersaoDisponivel> versoesDisponiveis, string versaoAtual, string sistema, bool incluirMaster)
        {
            InitializeComponent();

            lblTitulo.Text = $"Versões disponíveis - {sistema}";

            // Entries named "latest" are dropped and duplicate names are merged ignoring case,
            // keeping the first; "Master" followed by "master" leaves only "Master".
            versoes = versoesDisponiveis
                .Where(versao => !string.Equals(versao.Nome, "latest", System.StringComparison.OrdinalIgnoreCase))
                .GroupBy(versao => versao.Nome, System.StringComparer.OrdinalIgnoreCase)
                .Select(grupo => grupo.First())
                .ToList();

            if (incluirMaster)
            {
                // When no "master" entry was offered, a new one is created; Remove then finds
                // nothing and returns false, and Insert still pins it to the top.
                var master = versoes.FirstOrDefault(versao => string.Equals(versao.Nome, "master", System.StringComparison.OrdinalIgnoreCase))
                             ?? new VersaoDisponivel("master", null);
                versoes.Remove(master);
                versoes.Insert(0, master);
            }

            versoesFiltradas = System.Windows.Data.CollectionViewSource.GetDefaultView(versoes);
            versoesFiltradas.Filter = filtrarVersao;
            lstVersoes.ItemsSource = versoesFiltradas;

            // The current version fills the box without becoming a filter, so the list first shows
            // every version.
            selecionandoDaLista = true;
            txtVersao.Text = versaoAtual ?? "";
            selecionandoDaLista = false;
            // If a list item matches the current version, selecting it raises SelectionChanged,
            // which rewrites the box in that item's spelling; a null or unknown version selects
            // nothing.
            lstVersoes.SelectedItem = versoes.FirstOrDefault(versao => string.Equals(versao.Nome, versaoAtual, System.StringComparison.OrdinalIgnoreCase));

            atualizarQuantidade();

            // Scrolling and selecting the text wait for Loaded, once the list has been laid out
            // and can bring the selected item into view.
            Loaded += (s, e) =>
            {
                if (lstVersoes.SelectedItem != null) { lstVersoes.ScrollIntoView(lstVersoes.SelectedItem); }
                txtVersao.SelectAll();
            };
        }

        private bool filtrarVersao(object item)
        {
            // Matching is a case-insensitive substring test, so the term "2.1" keeps "1.2.10"; an
            // empty term keeps everything.
            return termoFiltro == "" || ((VersaoDisponivel)item).Nome.IndexOf(termoFiltro, System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void txtVersao_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null check skips text changes raised before the view is assigned.
            if (versoesFiltradas == null || selecionandoDaLista) { return; }

            termoFiltro = txtVersao.Text.Trim();
            versoesFiltradas.Refresh();
            atualizarQuantidade();
        }

        private void lstVersoes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also fires when the selection is cleared, for example when the
            // filter removes the selected item; that case leaves the typed text alone.
            if (!(lstVersoes.SelectedItem is VersaoDisponivel versao)) { return; }

            selecionandoDaLista = true;
            txtVersao.Text = versao.Nome;
            // The caret is moved to the end so further typing extends the chosen name.
            txtVersao.CaretIndex = versao.Nome.Length;
            selecionandoDaLista = false;
        }

        private void lstVersoes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lstVersoes.SelectedItem != null) { confirmarSelecao(); }
        }

        private void txtVersao_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                confirmarSelecao();
                e.Handled = true;
                return;
            }

            // Enquanto digita, as setas navegam também na lista já filtrada, para o enter
            // confirmar o que está destacado sem sair da caixa de texto.
            if (e.Key == Key.Down && lstVersoes.Items.Count > 0)
            {
                // Down from no selection (-1) goes to the first item and stops at the last; with
                // five items, index 4 stays 4.
                lstVersoes.SelectedIndex = System.Math.Min(lstVersoes.SelectedIndex + 1, lstVersoes.Items.Count - 1);
                lstVersoes.ScrollIntoView(lstVersoes.SelectedItem);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Up && lstVersoes.SelectedIndex > 0)
            {
                lstVersoes.SelectedIndex--;
                lstVersoes.ScrollIntoView(lstVersoes.SelectedItem);
                e.Handled = true;
            }
        }

        private void btnUsarVersao_Click(object sender, RoutedEventArgs e) => confirmarSelecao();

        private void confirmarSelecao()
        {
            // The trimmed text is used whether or not it matches a list item; only blank text is
            // refused.
            var versao = txtVersao.Text.Trim();
            if (versao == "")
            {
                Dialogo.Show(this, "Informe ou selecione uma versão.", "Versão não informada", MessageBoxButton.OK, MessageBoxImage.Information);
                txtVersao.Focus();
                return;
            }

            VersaoSelecionada = versao;
            DialogResult = true;
        }

        private void atualizarQuantidade()
        {
            // ICollectionView is non-generic, so it is cast before counting; the count reflects
            // the current filter.
            int quantidade = versoesFiltradas.Cast<object>().Count();
            lblQuantidade.Text = quantidade == 1 ? "1 versão" : $"{quantidade} versões";
        }
    }
}
