/*
 * Window for linking version filters to systems: filters are listed on the left with add and
 * remove buttons, systems appear in a tree, and arrow buttons move entries into the right-hand
 * list before OK or Cancel.
 */
using SelsaTro.QUAVOTO.MLib;
using SelsaTro.QUAVOTO.Modelos;
using System.Windows;
using System.Windows.Controls;

namespace SelsaTro.QUAVOTO.Views
{
    /// <summary>
    /// Lógica interna para FiltrosDeVersoes.xaml
    /// </summary>
    public partial class FiltrosDeVersoes : Window
    {
        public FiltrosDeVersoes()
        {
            // Builds the controls named in the markup, which also connects every click handler
            // below.
            InitializeComponent();
        }

        private void btnAdicionaSistema_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnRemoveSistema_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnAdicionaFiltro_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnRemoveFiltro_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnCancela_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
