/*
 * Window for building groups of stations: groups are listed on the left, catalogued stations in
 * the middle, and arrow buttons move stations into or out of the group shown on the right.
 */
using SelsaTro.QUAVOTO.MLib;
using SelsaTro.QUAVOTO.Modelos;
using System.Windows;
using System.Windows.Controls;

namespace SelsaTro.QUAVOTO.Views
{
    /// <summary>
    /// Lógica interna para GruposDeEstacoes.xaml
    /// </summary>
    public partial class GruposDeEstacoes : Window
    {

        public GruposDeEstacoes()
        {
            InitializeComponent();
        }

        private void btnAdicionar_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnAdicionaGrupo_Click(object sender, RoutedEventArgs e)
        {
            
            // Prompts for the new group's name; a cancelled prompt returns the empty default, so
            // an empty result covers both a cancel and a blank entry.
            string Retorno = InputBox.ObterValor("Novo Grupo de Estações", "Nome:","");
        }

        private void btnRemoveGrupo_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnRemover_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnCancela_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
