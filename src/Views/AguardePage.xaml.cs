/*
 * The "please wait" page that fills the window while a blocking task runs.
 */
using System.Windows.Controls;

namespace SelsaTro.Views
{
    public partial class AguardePage : Page
    {
        public AguardePage()
        {
            InitializeComponent();
        }
    }
}
