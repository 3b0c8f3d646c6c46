using System.Windows.Controls;

namespace SelsaTro.Views
{
    public partial class ErroPage : Page
    {
        public ErroPage(string mensagemErro)
        {
            InitializeComponent();

            lblMensagemErro.Text = mensagemErro;
        }
    }
}
