/*
 * Text field for one IPv4 address; IpAddress is the typed address without surrounding blanks.
 */
using System.Windows.Controls;

namespace SelsaTro.QUAVOTO.UserControls
{
    public class IpField : TextBox
    {
        public string IpAddress => Text.Trim();
    }
}
