/*
 * Stand-in for the MaterialDesignThemes package, which no registry reachable here serves.
 * Only the members SelsaTro uses: PackIcon/PackIconKind (the icon name is shown as text),
 * Snackbar with its message queue (shows each message for a few seconds), the attached
 * properties HintAssist.Hint, ButtonProgressAssist and ElevationAssist, and, in
 * Themes/MaterialDesign.xaml, the style keys the program looks up.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: XmlnsPrefix("http://materialdesigninxaml.net/winfx/xaml/themes", "materialDesign")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// The package's PackIconKind has thousands of values, but this stub has only these, so any
    /// other icon name in XAML fails to parse.
    /// </summary>
    public enum PackIconKind
    {
        AlertCircle,
        AlertCircleOutline,
        AlertOutline,
        ChartLine,
        CheckCircle,
        Close,
        Delete,
        FileDocument,
        FileLock,
        HelpCircleOutline,
        History,
        InformationOutline,
        Key,
        Play,
        Restart,
        Server,
        Stop,
        TextBoxOutline
    }

    public class PackIcon : ContentControl
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new PropertyMetadata(default(PackIconKind), (d, e) => ((PackIcon)d).Content = e.NewValue.ToString()));

        public PackIcon()
        {
            Content = Kind.ToString();
        }

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }

    public class SnackbarMessageQueue
    {
        private readonly Queue<object> mensagens = new Queue<object>();

        internal event Action MensagemEnfileirada;

        public void Enqueue(object content)
        {
            lock (mensagens)
                mensagens.Enqueue(content);
            MensagemEnfileirada?.Invoke();
        }

        internal bool TentarRetirar(out object content)
        {
            lock (mensagens)
            {
                content = mensagens.Count > 0 ? mensagens.Dequeue() : null;
                return content != null;
            }
        }
    }

    /// <summary>Markup extension {materialDesign:MessageQueue}: a new queue for a Snackbar.</summary>
    [MarkupExtensionReturnType(typeof(SnackbarMessageQueue))]
    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => new SnackbarMessageQueue();
    }

    /// <summary>
    /// Unlike the package's Snackbar, this one swaps the raw queued object in and out at once, with
    /// no slide animation and no action button.
    /// </summary>
    public class Snackbar : ContentControl
    {
        private static readonly TimeSpan TempoExibicao = TimeSpan.FromSeconds(3);

        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, (d, e) => ((Snackbar)d).TrocarFila((SnackbarMessageQueue)e.OldValue, (SnackbarMessageQueue)e.NewValue)));

        private readonly DispatcherTimer temporizador;

        public Snackbar()
        {
            Visibility = Visibility.Collapsed;
            temporizador = new DispatcherTimer { Interval = TempoExibicao };
            temporizador.Tick += (s, e) => MostrarProxima();
        }

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        private void TrocarFila(SnackbarMessageQueue antiga, SnackbarMessageQueue nova)
        {
            if (antiga != null) antiga.MensagemEnfileirada -= AoEnfileirar;
            if (nova != null) nova.MensagemEnfileirada += AoEnfileirar;
        }

        private void AoEnfileirar()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!temporizador.IsEnabled) MostrarProxima();
            }));
        }

        private void MostrarProxima()
        {
            if (MessageQueue != null && MessageQueue.TentarRetirar(out var mensagem))
            {
                Content = mensagem;
                Visibility = Visibility.Visible;
                temporizador.Start();
            }
            else
            {
                temporizador.Stop();
                Content = null;
                Visibility = Visibility.Collapsed;
            }
        }
    }

    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, AoMudarHint));

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);

        // Without the package's templates the hint is shown as the control's tooltip.
        private static void AoMudarHint(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement elemento && elemento.ToolTip == null)
                elemento.ToolTip = e.NewValue;
        }
    }

    /// <summary>
    /// The package draws a progress indicator on the button from these values, but this stub only
    /// stores them and nothing displays them.
    /// </summary>
    public static class ButtonProgressAssist
    {
        public static readonly DependencyProperty IsIndicatorVisibleProperty = DependencyProperty.RegisterAttached(
            "IsIndicatorVisible", typeof(bool), typeof(ButtonProgressAssist), new PropertyMetadata(false));

        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.RegisterAttached(
            "IsIndeterminate", typeof(bool), typeof(ButtonProgressAssist), new PropertyMetadata(false));

        public static bool GetIsIndicatorVisible(DependencyObject element) => (bool)element.GetValue(IsIndicatorVisibleProperty);

        public static void SetIsIndicatorVisible(DependencyObject element, bool value) => element.SetValue(IsIndicatorVisibleProperty, value);

        public static bool GetIsIndeterminate(DependencyObject element) => (bool)element.GetValue(IsIndeterminateProperty);

        public static void SetIsIndeterminate(DependencyObject element, bool value) => element.SetValue(IsIndeterminateProperty, value);
    }

    /// <summary>
    /// The package defines more levels than these three, up to Dp24.
    /// </summary>
    public enum Elevation
    {
        Dp0,
        Dp1,
        Dp2
    }

    /// <summary>
    /// Nothing in this stub draws a shadow from this value, unlike the package's styles.
    /// </summary>
    public static class ElevationAssist
    {
        public static readonly DependencyProperty ElevationProperty = DependencyProperty.RegisterAttached(
            "Elevation", typeof(Elevation), typeof(ElevationAssist), new PropertyMetadata(Elevation.Dp2));

        public static Elevation GetElevation(DependencyObject element) => (Elevation)element.GetValue(ElevationProperty);

        public static void SetElevation(DependencyObject element, Elevation value) => element.SetValue(ElevationProperty, value);
    }
}
