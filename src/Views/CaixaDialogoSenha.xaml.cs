/*
 * Modal password prompt that copies the typed password into Senha and closes with a true result
 * when OK is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelsaTro.Views
{
    public partial class CaixaDialogoSenha : Window
    {
        public string Senha { get; set; } // Propriedade para armazenar a senha
        public CaixaDialogoSenha()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Without OK, Senha is left unchanged.
            this.Senha = txtSenha.Password;
            this.DialogResult = true; // Close the dialog
        }
    }
}
