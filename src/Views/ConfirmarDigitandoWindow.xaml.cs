/*
 * A modal dialog that enables its confirm button only when the typed text, after trimming, equals
 * the expected string exactly, with case counting. Confirmar builds the dialog owned by the
 * caller, shows it modally, and returns true only when btnConfirmar set DialogResult. Cancel or
 * closing the window returns false.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SelsaTro.Views
{
    public partial class ConfirmarDigitandoWindow : System.Windows.Window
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
            // Focus moves to the text box once the window loads, so the user can type at once.
            Loaded += (s, e) => txtConfirmacao.Focus();
        }

        public static bool Confirmar(System.Windows.Window dono, string titulo, string mensagem, string esperado, string textoBotao = "Excluir")
        {
            return new ConfirmarDigitandoWindow(titulo, mensagem, esperado, textoBotao) { Owner = dono }.ShowDialog() == true;
        }

        private void txtConfirmacao_TextChanged(object sender, TextChangedEventArgs e)
            => btnConfirmar.IsEnabled = txtConfirmacao.Text.Trim() == esperado;

        private void btnConfirmar_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
