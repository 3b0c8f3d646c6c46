/*
 * A WPF window that leads to the station-group and version-filter editors. Each editor opens
 * modally after a warning is accepted, and the window reloads its settings through
 * CarregaConfiguracoes when the editor closes.
 */
using System.Windows;
using System.Windows.Controls;
using SelsaTro.Comum;
using SelsaTro.QUAVOTO.Modelos;
using SelsaTro.QUAVOTO.MLib;
using Newtonsoft.Json;

namespace SelsaTro.QUAVOTO.Views
{
    /// <summary>
    /// Lógica interna para ConfiguradorDeFiltros.xaml
    /// </summary>
    public partial class ConfiguradorDeFiltros : Window
    {
        /// <summary>
        /// This starts true and no shown code changes it, so AlertaAceito asks for confirmation on
        /// every access.
        /// </summary>
        bool houveModificacoes = true;

        public ConfiguradorDeFiltros()
        {
            InitializeComponent();

            CarregaConfiguracoes();
        }

        private void CarregaConfiguracoes()
        {

        }

        /// <summary>
        /// Returns true when nothing has changed or the user answers Yes. The title names the
        /// editor about to open.
        /// </summary>
        bool AlertaAceito(string titulo = "")
        {
            if(!houveModificacoes || MessageBoxWrapper.Show("ATENÇÃO!!!\n\nAlterações em definições de Grupos de Estações ou Filtros de Versões, podem afetar as configurações definidas aqui, pois implicam na propagação para as estações. Há modificações pendendes de confirmação que poderão ser perdidas.\n\nDeseja continuar mesmo assim?",titulo, MessageBoxButton.YesNo, MessageBoxImage.Question, this) == MessageBoxResult.Yes)
                return true;
            return false;
        }

        private void btnGruposDeEstacoes_Click(object sender, RoutedEventArgs e)
        {
            if (AlertaAceito("Acessar Grupos de Estações"))
            {
                GruposDeEstacoes edit = new GruposDeEstacoes();
                edit.ShowDialog();
                // The window reloads after the modal editor closes, because that editor may have
                // changed groups that affect these settings.
                CarregaConfiguracoes();
            }
        }

        private void btnAdicionar_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnRemover_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnFiltros_Click(object sender, RoutedEventArgs e)
        {
            if (AlertaAceito("Acessar Filtros"))
            {
                FiltrosDeVersoes edit = new FiltrosDeVersoes();
                edit.ShowDialog();
                CarregaConfiguracoes();
            }
        }

        private void btnAplicar_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnCancela_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
