/*
 * Builds and shows a small modal alert window entirely in code. The window is fixed-size, centred
 * and topmost, with the message text and, optionally, a clickable link below it. Show blocks until
 * the window is closed, and onClose, if given, runs when the window closes.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

namespace SelsaTro.Views {
    public class MessageBoxComLink {
        public void Show(string texto, string link = null, string textoLink = null, Action onClose = null) {
            var window = new Window {
                Width = 300,
                Height = 300,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Title = "Alerta",
                WindowStyle = WindowStyle.ToolWindow,
                ShowInTaskbar = false,
                Topmost = true
            };

            var painel = new StackPanel
            {
                Margin = new Thickness(10),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            var textoTB = new TextBlock
            {
                Text = texto,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };

            painel.Children.Add(textoTB);

            // A null or empty link adds no link row, and textoLink is then ignored.
            if (!string.IsNullOrEmpty(link))
            {
                // The link must be an absolute URI, because new Uri(link) throws on relative or
                // malformed text before the window is shown.
                var hyperlink = new Hyperlink
                {
                    NavigateUri = new Uri(link),
                    TargetName = "_blank",
                    Foreground = Brushes.Blue,
                    TextDecorations = null // sem sublinhado
                };
                // Clicking hands the address to Process.Start, which opens it with the system's
                // handler for that scheme.
                hyperlink.RequestNavigate += (s, e) =>
                {
                    Process.Start(e.Uri.ToString());
                };

                var linkTB = new TextBlock { TextWrapping = TextWrapping.Wrap };
                linkTB.Inlines.Add(hyperlink);
                // The link caption falls back to the address itself when textoLink is null or
                // empty.
                hyperlink.Inlines.Add(!string.IsNullOrEmpty(textoLink) ? textoLink : link);
                painel.Children.Add(linkTB);
            }

            window.Content = painel;
            if (onClose != null)
                window.Closed += (s, e) => onClose();
            window.ShowDialog();
        }
    }
}
