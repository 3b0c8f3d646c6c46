/*
 * Shows themed modal message dialogs that copy the MessageBox calling style and return a
 * MessageBoxResult, plus a notice that offers an installer download link. All Dialogo.Show
 * overloads lead into one method. That method falls back to the system MessageBox when no WPF
 * application exists, moves the call onto the UI thread, picks an owner and opens a DialogoWindow
 * modally. DialogoWindow builds its buttons from the MessageBoxButton value and stores each
 * button's result in its Tag. The clicked result goes into Resultado, which Show returns after
 * ShowDialog. CriarAvisoDeAtualizacao reuses the single-OK layout, relabels that button and
 * appends a download button that opens the link through the shell.
 */
using System.Diagnostics;
using System.Windows;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using SelsaTro.CasosDeUso;
using SelsaTro.Comum;

namespace SelsaTro.Views
{
    public static class Dialogo
    {
        /// <summary>
        /// The cast selects the Window-first overload, because a bare null would be ambiguous with
        /// Show(string, string).
        /// </summary>
        public static MessageBoxResult Show(string mensagem) => Show((Window)null, mensagem);

        public static MessageBoxResult Show(string mensagem, string titulo) => Show((Window)null, mensagem, titulo);

        public static MessageBoxResult Show(string mensagem, string titulo, MessageBoxButton botoes) => Show((Window)null, mensagem, titulo, botoes);

        public static MessageBoxResult Show(string mensagem, string titulo, MessageBoxButton botoes, MessageBoxImage icone) => Show((Window)null, mensagem, titulo, botoes, icone);

        public static MessageBoxResult Show(string mensagem, string titulo, MessageBoxButton botoes, MessageBoxImage icone, MessageBoxResult resultadoPadrao) => Show((Window)null, mensagem, titulo, botoes, icone, resultadoPadrao);

        public static MessageBoxResult Show(Window dono, string mensagem, string titulo = "", MessageBoxButton botoes = MessageBoxButton.OK, MessageBoxImage icone = MessageBoxImage.None, MessageBoxResult? resultadoPadrao = null)
        {
            var aplicacao = Application.Current;
            // Without a WPF Application the system MessageBox is used, and a null default becomes
            // MessageBoxResult.None through GetValueOrDefault.
            if (aplicacao == null)
                return MessageBox.Show(mensagem, titulo, botoes, icone, resultadoPadrao.GetValueOrDefault());

            // A call from another thread is re-run synchronously on the UI dispatcher, and the
            // caller blocks until the dialog closes.
            if (!aplicacao.Dispatcher.CheckAccess())
                return aplicacao.Dispatcher.Invoke(() => Show(dono, mensagem, titulo, botoes, icone, resultadoPadrao));

            var dialogo = new DialogoWindow(mensagem, titulo, botoes, icone, resultadoPadrao);
            // The owner is chosen in this order: the explicit owner, then any active window, then
            // MainWindow.
            var janelaDona = dono ?? aplicacao.Windows.OfType<Window>().FirstOrDefault(janela => janela.IsActive) ?? aplicacao.MainWindow;
            // WPF refuses as Owner a window that was never shown, so a hidden candidate is skipped
            // and the dialog centres on the screen instead of relying on the XAML CenterOwner.
            if (janelaDona != null && janelaDona != dialogo && janelaDona.IsVisible)
                dialogo.Owner = janelaDona;
            else
                dialogo.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            dialogo.ShowDialog();
            // The bool from ShowDialog cannot tell Cancel from No, so the recorded result is
            // returned instead.
            return dialogo.Resultado;
        }
    }

    public partial class DialogoWindow : Window
    {
        /// <summary>
        /// Set by the clicked button and preset in the constructor, so closing from the title bar
        /// still yields a value.
        /// </summary>
        public MessageBoxResult Resultado { get; private set; }

        public DialogoWindow(string mensagem, string titulo, MessageBoxButton botoes, MessageBoxImage icone, MessageBoxResult? resultadoPadrao = null)
        {
            InitializeComponent();
            Title = string.IsNullOrWhiteSpace(titulo) ? "Atualizador de versão" : titulo;
            lblTitulo.Text = Title;
            lblMensagem.Text = mensagem ?? "";
            aplicarIcone(icone);

            // This is the result when the window closes without a button click: No for YesNo, OK
            // for OK, and Cancel for OKCancel and YesNoCancel.
            Resultado = botoes == MessageBoxButton.YesNo
                ? MessageBoxResult.No
                : botoes == MessageBoxButton.OK ? MessageBoxResult.OK : MessageBoxResult.Cancel;

            // For warnings and errors, Enter goes to the negative button and the affirmative one
            // gets the danger style, so a stray Enter does not confirm.
            var perigo = icone == MessageBoxImage.Warning || icone == MessageBoxImage.Error;
            switch (botoes)
            {
                case MessageBoxButton.OK:
                    // A lone OK is both default and cancel, so Enter and Esc both return OK.
                    adicionarBotao("OK", MessageBoxResult.OK, "BotaoPrimario", true, true);
                    break;
                case MessageBoxButton.OKCancel:
                    // Buttons are added left to right in a right-aligned panel, so the affirmative
                    // button ends up rightmost, and the negative one always takes Esc.
                    adicionarBotao("Cancelar", MessageBoxResult.Cancel, "BotaoFantasma", perigo, true);
                    adicionarBotao("OK", MessageBoxResult.OK, perigo ? "BotaoPerigo" : "BotaoPrimario", !perigo);
                    break;
                case MessageBoxButton.YesNo:
                    adicionarBotao("Não", MessageBoxResult.No, "BotaoFantasma", perigo, true);
                    adicionarBotao("Sim", MessageBoxResult.Yes, perigo ? "BotaoPerigo" : "BotaoPrimario", !perigo);
                    break;
                case MessageBoxButton.YesNoCancel:
                    adicionarBotao("Cancelar", MessageBoxResult.Cancel, "BotaoFantasma", perigo, true);
                    // This middle button responds to neither Enter nor Esc.
                    adicionarBotao("Não", MessageBoxResult.No, "BotaoFantasma");
                    adicionarBotao("Sim", MessageBoxResult.Yes, perigo ? "BotaoPerigo" : "BotaoPrimario", !perigo);
                    break;
            }

            // An explicit default overrides the danger rule, but only if a button with that result
            // exists; for example, YesNo with Cancel as default keeps the danger-based choice.
            if (resultadoPadrao.HasValue && painelBotoes.Children.OfType<Button>().Any(b => (MessageBoxResult)b.Tag == resultadoPadrao.Value))
            {
                foreach (var botao in painelBotoes.Children.OfType<Button>())
                    botao.IsDefault = (MessageBoxResult)botao.Tag == resultadoPadrao.Value;
            }

            // Focus can only be set once the window is loaded, and it goes to whichever button
            // ended up default.
            Loaded += (_, __) => painelBotoes.Children.OfType<Button>().FirstOrDefault(b => b.IsDefault)?.Focus();
        }

        private void adicionarBotao(string texto, MessageBoxResult resultado, string estilo, bool padrao = false, bool cancela = false)
        {
            var botao = new Button
            {
                Content = texto,
                MinWidth = 110,
                Margin = new Thickness(8, 0, 0, 0),
                Style = (Style)FindResource(estilo),
                IsDefault = padrao,
                IsCancel = cancela,
                Tag = resultado
            };
            // Resultado must be set before DialogResult, because setting DialogResult closes a
            // modal window; OK and Yes give true, while Cancel and No give false.
            botao.Click += (_, __) =>
            {
                Resultado = resultado;
                DialogResult = resultado != MessageBoxResult.Cancel && resultado != MessageBoxResult.No;
            };
            painelBotoes.Children.Add(botao);
        }

        /// <summary>
        /// Returns the window without showing it. The OK/Warning layout guarantees exactly one
        /// button at index 0, which is relabelled. The bloqueante flag only changes that label, and
        /// Resultado stays OK either way. A relative Uri makes AbsoluteUri throw.
        /// </summary>
        internal static DialogoWindow CriarAvisoDeAtualizacao(string titulo, string mensagem, Uri enderecoInstalador, bool bloqueante)
        {
            var dialogo = new DialogoWindow(mensagem, titulo, MessageBoxButton.OK, MessageBoxImage.Warning) { Width = 600 };
            // A resource reference keeps the background in step with later changes to that
            // resource.
            dialogo.SetResourceReference(BackgroundProperty, "Neutro100");
            var endereco = enderecoInstalador.AbsoluteUri;
            dialogo.txtEnderecoInstalador.Text = endereco;
            dialogo.painelEnderecoInstalador.Visibility = Visibility.Visible;

            var botaoFechar = (Button)dialogo.painelBotoes.Children[0];
            botaoFechar.Content = bloqueante ? "Fechar atualizador" : "Continuar";
            // Only the style changes, so the close button keeps IsDefault and IsCancel, and Enter
            // does not trigger the download.
            botaoFechar.Style = (Style)dialogo.FindResource("BotaoFantasma");

            var botaoBaixar = new Button
            {
                Content = "Baixar instalador",
                Style = (Style)dialogo.FindResource("BotaoPrimario"),
                Margin = new Thickness(8, 0, 0, 0),
                ToolTip = endereco
            };
            ElevationAssist.SetElevation(botaoBaixar, Elevation.Dp0);
            // Downloading never closes the notice.
            botaoBaixar.Click += (_, __) =>
            {
                try
                {
                    // Shell execution hands the URL to the default handler, and Process.Start may
                    // return null when no new process starts.
                    Process.Start(new ProcessStartInfo(endereco) { UseShellExecute = true })?.Dispose();
                }
                catch (Win32Exception ex)
                {
                    GravarLog.LogToFile("Falha ao abrir o link do instalador. " + ex.Message);
                    // Only Win32Exception is handled here; the error dialog is owned by the
                    // notice.
                    Dialogo.Show(dialogo, "Não foi possível abrir o download no navegador.", "Download do instalador", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };
            dialogo.painelBotoes.Children.Add(botaoBaixar);
            return dialogo;
        }

        private void btnCopiarEnderecoInstalador_Click(object sender, RoutedEventArgs e)
        {
            if (ClipboardHelper.TentarCopiarTexto(txtEnderecoInstalador.Text))
            {
                feedbackCopiaEndereco.Visibility = Visibility.Visible;
                return;
            }

            // Hidden rather than Collapsed keeps the feedback's space reserved while removing an
            // earlier success message.
            feedbackCopiaEndereco.Visibility = Visibility.Hidden;
            Dialogo.Show(this, "Não foi possível copiar o link. Tente novamente ou selecione o endereço para copiá-lo manualmente.", "Copiar link", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void aplicarIcone(MessageBoxImage icone)
        {
            string corIcone;
            string corFundo;
            PackIconKind tipo;
            // The MessageBoxImage aliases share values (Hand and Stop with Error, Exclamation with
            // Warning), so they land in the same cases. Information, Asterisk and None use the
            // default case.
            switch (icone)
            {
                case MessageBoxImage.Error:
                    corIcone = "Erro";
                    corFundo = "ErroFundo";
                    tipo = PackIconKind.AlertCircleOutline;
                    break;
                case MessageBoxImage.Warning:
                    corIcone = "MuLaranja";
                    corFundo = "AvisoFundo";
                    tipo = PackIconKind.AlertOutline;
                    break;
                case MessageBoxImage.Question:
                    corIcone = "MuAzul600";
                    corFundo = "MuAzul50";
                    tipo = PackIconKind.HelpCircleOutline;
                    break;
                default:
                    corIcone = "MuAzul600";
                    corFundo = "MuAzul50";
                    tipo = PackIconKind.InformationOutline;
                    break;
            }

            iconeDialogo.Kind = tipo;
            iconeDialogo.Foreground = (Brush)FindResource(corIcone);
            fundoIcone.Background = (Brush)FindResource(corFundo);
        }
    }
}
