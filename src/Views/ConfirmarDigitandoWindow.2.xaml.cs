/*
 * Confirmation dialog whose button is enabled only once the typed text, with surrounding spaces
 * trimmed, equals the expected name exactly, case included. Confirmar shows it over an owner
 * window and returns true only when that button was clicked; closing the dialog any other way
 * returns false.
 */
using System.Windows;

namespace SelsaTro.Views
{
    /// <summary>
    /// Para as ações que apagam dados: exige que o nome seja digitado.
    /// Um OK no meio de outra conversa não basta.
    /// </summary>
    public partial class ConfirmarDigitandoWindow : Window
    {
        private readonly string esperado;

        private ConfirmarDigitandoWindow(string titulo, string mensagem, string esperado, string textoBotao)
        {
            InitializeComponent();
            this.esperado = esperado;

            Title = titulo;
            lblTitulo.Text = titulo;
            lblMensagem.Text = mensagem;
            lblEsperado.Text = esperado;
            btnConfirmar.Content = textoBotao;

            // Focus goes to the text box once the window is shown, so the user can start typing
            // right away.
            Loaded += (s, e) => txtConfirmacao.Focus();
        }

        public static bool Confirmar(Window dono, string titulo, string mensagem, string esperado,
            string textoBotao = "Excluir")
        {
            var dialogo = new ConfirmarDigitandoWindow(titulo, mensagem, esperado, textoBotao)
            {
                Owner = dono,
            };
            return dialogo.ShowDialog() == true;
        }

        private void txtConfirmacao_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The == comparison is ordinal: "Web" does not match "web", while spaces around the
            // input are ignored.
            btnConfirmar.IsEnabled = txtConfirmacao.Text.Trim() == esperado;
        }

        private void btnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
