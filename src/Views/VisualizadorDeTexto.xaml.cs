/*
 * Code-behind for a window that holds a single rich text box, rtNotas; the constructor only builds
 * the controls declared in the XAML.
 */
using SelsaTro.QUAVOTO;
using SelsaTro.QUAVOTO.Modelos;
using System.Windows;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace SelsaTro.Views
{
    /// <summary>
    /// Interação lógica para VisualizadorDeTexto.xaml
    /// </summary>
    public partial class VisualizadorDeTexto : Window
    {
        public VisualizadorDeTexto()
        {
            InitializeComponent();
        }
    }
}
