/*
 * Modal one-line prompt: ObterValor builds the window, shows it and reads back the text, and the
 * cancel flag decides whether the typed text or the default is returned.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelsaTro.QUAVOTO.Views
{
    /// <summary>
    /// Lógica interna para InputBox.xaml
    /// </summary>
    public partial class InputBox : Window
    {
        bool cancelado = false;

        public InputBox()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnCancela_Click(object sender, RoutedEventArgs e)
        {
            cancelado = true;
            Close();
        }

        static public string ObterValor(string Titulo,string Label = "", string ValorPadrao="" )
        {
            InputBox InstanciaDaJanela = new InputBox();
            // An empty label falls back to the title, so ObterValor("Nome") shows "Nome:".
            if (Label== "") Label = Titulo;
            InstanciaDaJanela.Title = Titulo;
            InstanciaDaJanela.txtValor.Text = ValorPadrao;
            InstanciaDaJanela.lbNomeDoDadoSolicitado.Content = Label + ":";
            InstanciaDaJanela.ShowDialog();
            // Only the Cancelar button sets cancelado, so closing by the title bar returns the
            // typed text just as OK does.
            return InstanciaDaJanela.cancelado ? ValorPadrao : InstanciaDaJanela.txtValor.Text;
        }
    }
}
