/*
 * Builds the Material Design message window that Dialogo shows modally. The constructor sets the
 * title, text and icon, adds buttons for the requested MessageBoxButton set, picks the default
 * button and focuses it once loaded. Each button stores its MessageBoxResult in Tag; clicking it
 * copies that into Resultado and sets DialogResult, which closes a window opened with ShowDialog.
 * Resultado starts with the answer a dismissal should mean, so closing by the title bar still
 * yields a sensible value.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;

namespace SelsaTro.Views
{
    /// <summary>Janela interna usada por <see cref="Dialogo"/>.</summary>
    public partial class DialogoWindow : Window
    {
        /// <summary>Resultado escolhido pelo usuário ao fechar.</summary>
        public MessageBoxResult Resultado { get; private set; } = MessageBoxResult.None;

        public DialogoWindow(
            string mensagem,
            string titulo,
            MessageBoxButton botoes,
            MessageBoxImage icone,
            MessageBoxResult? resultadoPadrao = null)
        {
            InitializeComponent();

            // A blank or whitespace title falls back to Atualizador de versão, and the window
            // title and header label always show the same text.
            Title = string.IsNullOrWhiteSpace(titulo) ? "Atualizador de versão" : titulo;
            lblTitulo.Text = Title;
            lblMensagem.Text = mensagem ?? "";

            AplicarIcone(icone);

            // Preset for closing without a button: YesNo gives No, OK gives OK, and OKCancel or
            // YesNoCancel give Cancel.
            Resultado = botoes switch
            {
                MessageBoxButton.YesNo => MessageBoxResult.No,
                MessageBoxButton.OK => MessageBoxResult.OK,
                _ => MessageBoxResult.Cancel,
            };

            // In WPF, Exclamation shares Warning's value and Hand shares Error's, so the extra
            // tests match the same icons.
            var ehPerigo = icone is MessageBoxImage.Warning or MessageBoxImage.Error
                           || icone == MessageBoxImage.Exclamation
                           || icone == MessageBoxImage.Hand;

            // Buttons are added safe-first and confirm-last. For warning or error icons, the safe
            // button becomes the default and the confirm button takes the BotaoPerigo style, so
            // Enter does not confirm a risky action.
            switch (botoes)
            {
                case MessageBoxButton.OK:
                    // The single OK button is both default and cancel, so Enter and Esc both
                    // answer OK.
                    AdicionarBotao("OK", MessageBoxResult.OK, "BotaoPrimario", padrao: true, cancela: true);
                    break;
                case MessageBoxButton.OKCancel:
                    AdicionarBotao("Cancelar", MessageBoxResult.Cancel, "BotaoFantasma",
                        padrao: ehPerigo, cancela: true);
                    AdicionarBotao("OK", MessageBoxResult.OK,
                        ehPerigo ? "BotaoPerigo" : "BotaoPrimario", padrao: !ehPerigo);
                    break;
                case MessageBoxButton.YesNo:
                    AdicionarBotao("Não", MessageBoxResult.No, "BotaoFantasma",
                        padrao: ehPerigo, cancela: true);
                    AdicionarBotao("Sim", MessageBoxResult.Yes,
                        ehPerigo ? "BotaoPerigo" : "BotaoPrimario", padrao: !ehPerigo);
                    break;
                case MessageBoxButton.YesNoCancel:
                    AdicionarBotao("Cancelar", MessageBoxResult.Cancel, "BotaoFantasma",
                        padrao: ehPerigo, cancela: true);
                    AdicionarBotao("Não", MessageBoxResult.No, "BotaoFantasma");
                    AdicionarBotao("Sim", MessageBoxResult.Yes,
                        ehPerigo ? "BotaoPerigo" : "BotaoPrimario", padrao: !ehPerigo);
                    break;
            }

            // Se chamador pediu resultado padrão específico, reposiciona o IsDefault.
            if (resultadoPadrao is { } pad
                && painelBotoes.Children.OfType<Button>().Any(b => (MessageBoxResult)b.Tag == pad))
            {
                // Applied only when some button carries the requested result, so YesNo with
                // resultadoPadrao Cancel keeps the default chosen above; otherwise only the
                // matching button becomes the default.
                foreach (var b in painelBotoes.Children.OfType<Button>())
                {
                    b.IsDefault = (MessageBoxResult)b.Tag == pad;
                }
            }

            // Focus is moved after Loaded so the default button holds keyboard focus when the
            // window appears.
            Loaded += (_, _) =>
            {
                var padrao = painelBotoes.Children.OfType<Button>().FirstOrDefault(b => b.IsDefault);
                padrao?.Focus();
            };
        }

        private void AdicionarBotao(
            string texto, MessageBoxResult resultado, string estilo,
            bool padrao = false, bool cancela = false)
        {
            var botao = new Button
            {
                Content = texto,
                MinWidth = 110,
                Margin = new Thickness(8, 0, 0, 0),
                Style = (Style)FindResource(estilo),
                IsDefault = padrao,
                IsCancel = cancela,
                Tag = resultado,
            };
            botao.Click += (_, _) =>
            {
                Resultado = resultado;
                // DialogResult is true only for OK and Yes; Cancel and No give false.
                DialogResult = resultado != MessageBoxResult.Cancel && resultado != MessageBoxResult.No;
            };

            painelBotoes.Children.Add(botao);
        }

        private void AplicarIcone(MessageBoxImage icone)
        {
            // Error and Hand, Warning and Exclamation, and Question each get their own icon and
            // brushes; None, Information and anything else share the information look.
            // FindResource throws if a brush key is absent.
            var (kind, corIcone, corFundo) = icone switch
            {
                MessageBoxImage.Error or MessageBoxImage.Hand
                    => (PackIconKind.AlertCircle, "Erro", "ErroFundo"),
                MessageBoxImage.Warning or MessageBoxImage.Exclamation
                    => (PackIconKind.AlertOutline, "MuLaranja", "AvisoFundo"),
                MessageBoxImage.Question
                    => (PackIconKind.HelpCircleOutline, "MuAzul600", "MuAzul50"),
                _ => (PackIconKind.InformationOutline, "MuAzul600", "MuAzul50"),
            };

            iconeDialogo.Kind = kind;
            iconeDialogo.Foreground = (Brush)FindResource(corIcone);
            fundoIcone.Background = (Brush)FindResource(corFundo);
        }
    }
}
