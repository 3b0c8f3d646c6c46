/*
 * Asks for a new password twice and raises SenhaInformada with it only when both fields match. On
 * load, the page explains where encryption of the configuration file can be switched off.
 */
using SelsaTro.CasosDeUso.ArquivoDeConfiguracao;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SelsaTro.Views {
    public partial class SenhaEConfirmacaoPage : Page {
        public event Action<string> SenhaInformada;
        public SenhaEConfirmacaoPage() {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e) {
            // The two passwords are compared exactly, so two empty fields also count as a match.
            if (txtSenha.Password != txtConfirmacaoSenha.Password) {
                Dialogo.Show("As senhas não coincidem", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A handler must be attached to SenhaInformada before OK is clicked.
            SenhaInformada(txtSenha.Password);
        }


        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // The path shown is built from the folder of the running assembly.
            textBlockAviso.Text = $"Caso não queira que o arquivo de configuracao seja criptografado altere a configuração forcarUsoDeArquivosCriptografados para false no arquivo {System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)}\\SelsaTro.exe.config";
            textBlockAviso.Text += $"\nATENÇÃO: senhas são gravadas neste arquivo e podem ficar expostas";
        }
    }
}
