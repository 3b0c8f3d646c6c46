/*
 * Password prompt page that passes the typed password to SenhaInformada on OK. It can also show a
 * custom message and flag a previous wrong attempt.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SelsaTro.Views {
    public partial class SenhaPage : Page {
        public event Action<string> SenhaInformada;
        public SenhaPage(bool senhaInvalida = false, string mensagem = null) {
            InitializeComponent();

            if(!string.IsNullOrWhiteSpace(mensagem)) {
                this.txtMensagemSenha.Text = mensagem;
            }

            // The warning label appears for an invalid password or any custom message; Hidden
            // keeps its layout space.
            this.lblSenhaInvalida.Visibility = senhaInvalida || !string.IsNullOrWhiteSpace(mensagem)  ? Visibility.Visible : Visibility.Hidden;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e) {
             SenhaInformada(txtSenha.Password);
        }
    }
}
