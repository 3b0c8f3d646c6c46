/*
 * Sign-in window: it sends user and password to AutenticarUsuario and, on a token, stores the
 * session in Registros.autenticacaoAtual for the rest of the program.
 */
using SelsaTro.QUAVOTO.CasosDeUso.Intranet;
using SelsaTro.QUAVOTO.Modelos;
using System.Windows;

namespace SelsaTro.QUAVOTO.Views
{
    /// <summary>
    /// Lógica interna para LoginIntranet.xaml
    /// </summary>
    public partial class LoginIntranet : Window
    {
        public LoginIntranet()
        {
            InitializeComponent();
        }

        private void btnAutenticar_Click(object sender, RoutedEventArgs e)
        {
            var Ret = new AutenticarUsuario(null).Autenticar(txtUsuario.Text, txtSenha.Password).ObterResultadoOuLancar();

            // Without a token the window stays open for another try.
            if (!string.IsNullOrEmpty(Ret.Token))
            {
                // Only token, oidCliente and usuarioGalraro are copied; nome and login stay null.
                Registros.autenticacaoAtual = new RespostaAutenticacaoIntranet
                {
                    token = Ret.Token,
                    oidCliente = Ret.OidCliente,
                    usuarioGalraro = Ret.UsuarioGalraro,
                };
                this.Close();
            }
        }
    }
}
