/*
 * Holds the page's Linux-server attached properties, its routed command and its placeholder host
 * names.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelsaTro.Views
{
    public partial class TelaPadraoPage : Page
    {

        /// <summary>
        /// Defaults to false and does not inherit, so it marks only the element it is set on.
        /// </summary>
        public static readonly DependencyProperty RequerServidorLinuxProperty =
            DependencyProperty.RegisterAttached("RequerServidorLinux", typeof(bool), typeof(TelaPadraoPage), new PropertyMetadata(false));

        /// <summary>
        /// Inherits, so a value set on an ancestor such as the page reaches every descendant unless
        /// overridden.
        /// </summary>
        public static readonly DependencyProperty ServidorLinuxAtivoProperty =
            DependencyProperty.RegisterAttached("ServidorLinuxAtivo", typeof(bool), typeof(TelaPadraoPage), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Has no effect until a CommandBinding for it handles it along the route.
        /// </summary>
        public static readonly RoutedCommand IrParaServidoresLinux = new RoutedCommand("IrParaServidoresLinux", typeof(TelaPadraoPage));

        /// <summary>
        /// Both hyphen and underscore spellings of HOST-ENTERPRISE are listed.
        /// </summary>
        private static readonly string[] valoresNaoDefinidos = new[]
        {
            "HOST",
            "HOST-ENTERPRISE",
            "HOST_ENTERPRISE",
            "HOST_MICROKAFKA",
            "HOST_GATEWAY",
            "HOST_ENTERPRISE_API_GATEWAY",
            "HOST_REST_API_GATEWAY",
            "URL_API_GATEWAY",
            "URL_API_REST",
            "URL_API_ENTERPRISE"
        };
    }
}
