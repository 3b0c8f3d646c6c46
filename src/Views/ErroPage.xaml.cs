/*
 * Error page that shows the given message and passes its retry and log-collection button clicks to
 * whoever subscribes to its two events.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SelsaTro.Views
{
    public partial class ErroPage : Page
    {
        public event Action TentarNovamente;
        public event Action ColetarLogs;

        public ErroPage(string mensagemErro)
        {
            InitializeComponent();

            lblMensagemErro.Text = mensagemErro;
        }

        private void btnTentarNovamente_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional call makes a click with no subscriber do nothing.
            TentarNovamente?.Invoke();
        }

        private void btnColetarLogs_Click(object sender, RoutedEventArgs e)
        {
            ColetarLogs?.Invoke();
        }
    }
}
