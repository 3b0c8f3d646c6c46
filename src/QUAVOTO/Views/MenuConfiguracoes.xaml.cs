/*
 * Settings menu that opens each configuration tool as a modal child window and closes itself on
 * Escape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelsaTro.QUAVOTO.Views
{
    /// <summary>
    /// Lógica interna para MenuConfiguracoes.xaml
    /// </summary>
    public partial class MenuConfiguracoes : Window
    {
        public MenuConfiguracoes()
        {
            InitializeComponent();
            // PreviewKeyDown tunnels from the window downwards, so Escape is seen even while a
            // button has focus.
            PreviewKeyDown += new KeyEventHandler(PreverTeclas);
            // Set after InitializeComponent so the height shrinks to fit the four stacked buttons.
            this.SizeToContent = SizeToContent.Height;
        }

        private void ExibeJanela(Window janela)
        {
            // ShowDialog blocks until the child closes; each click builds a new window, so nothing
            // carries over between openings.
            janela.ShowDialog();
        }

        private void btnCatalogadorDeEstacoes_Click(object sender, RoutedEventArgs e)
        {
            ExibeJanela(new CatalogoQUAVOTO());
        }

        private void btnConfiguradorDeFiltros_Click(object sender, RoutedEventArgs e)
        {
            ExibeJanela(new ConfiguradorDeFiltros());
        }

        private void btnCompositorDeFiltros_Click(object sender, RoutedEventArgs e)
        {
            ExibeJanela(new FiltrosDeVersoes());
        }

        private void btnCompositorDeGrupos_Click(object sender, RoutedEventArgs e)
        {
            ExibeJanela(new GruposDeEstacoes());
        }

        void PreverTeclas(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
