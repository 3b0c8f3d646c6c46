/*
 * Code-behind for a window that shows a given text and lets the user copy it. Copiar_Click hands
 * the displayed text to ClipboardHelper, which retries failed clipboard access up to ten times. It
 * then reports success or failure through Dialogo, and Fechar_Click closes the window.
 */
using System.Windows;
using SelsaTro.Comum;
using SelsaTro.Views;

namespace SelsaTro.Views
{
    /// <summary>
    /// Interação lógica para ApiKeyCopiar.xaml
    /// </summary>
    public partial class ApiKeyCopiar : Window
    {

        public ApiKeyCopiar(string mensagem)
        {
            InitializeComponent();
            txtMensagem.Text = mensagem;
        }

        private void Copiar_Click(object sender, RoutedEventArgs e)
        {
            var copied = ClipboardHelper.TentarCopiarTexto(txtMensagem.Text);
            if (copied)
                Dialogo.Show("Texto copiado para a área de transferência!", "Copiado", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                Dialogo.Show("Não foi possível copiar para a área de transferência. Tente novamente ou selecione o texto manualmente.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void Fechar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

}
