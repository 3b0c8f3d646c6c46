using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;
using SelsaTro.CasosDeUso;
using Newtonsoft.Json;
using Renci.SshNet;

namespace SelsaTro.Views
{
    /// <summary>
    /// Interaction logic for TelaPadraoPage.xaml
    /// </summary>
    public partial class TelaPadraoPage : Page
    {
    }
}
