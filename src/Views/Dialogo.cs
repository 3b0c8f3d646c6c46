using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelsaTro.Views
{
    /// <summary>
    /// Substituto visual do <see cref="MessageBox"/> antigo — exibe um diálogo
    /// modal com Material Design.
    /// Assinatura compatível com
    /// <c>MessageBox.Show(mensagem, titulo, botoes, icone)</c>.
    /// </summary>
    /// <remarks>
    /// O diálogo é exibido sobre a janela que está na frente (ou a janela
    /// principal). Enquanto estiver aberto, bloqueia a interação com a janela
    /// de trás (comportamento modal).
    /// </remarks>
    /// <remarks>Use esta chamada no código por trás das telas.</remarks>
    public static class Dialogo
    {
        /// <summary>Mensagem simples, só OK.</summary>
        public static MessageBoxResult Show(string mensagem)
            => Show(null, mensagem, "", MessageBoxButton.OK, MessageBoxImage.None, null);

        /// <summary>Mensagem com título, só OK.</summary>
        public static MessageBoxResult Show(string mensagem, string titulo)
            => Show(null, mensagem, titulo, MessageBoxButton.OK, MessageBoxImage.None, null);

        /// <summary>Mensagem com título e conjunto de botões.</summary>
        public static MessageBoxResult Show(string mensagem, string titulo, MessageBoxButton botoes)
            => Show(null, mensagem, titulo, botoes, MessageBoxImage.None, null);

        /// <summary>Mensagem com título, botões e ícone.</summary>
        public static MessageBoxResult Show(
            string mensagem, string titulo, MessageBoxButton botoes, MessageBoxImage icone)
            => Show(null, mensagem, titulo, botoes, icone, null);

        /// <summary>
        /// Mensagem com título, botões, ícone e resultado padrão
        /// (botão focado caso o usuário pressione Enter).
        /// </summary>
        public static MessageBoxResult Show(
            string mensagem, string titulo, MessageBoxButton botoes, MessageBoxImage icone, MessageBoxResult resultadoPadrao)
            => Show(null, mensagem, titulo, botoes, icone, (MessageBoxResult?)resultadoPadrao);

        /// <summary>
        /// Versão completa. <paramref name="dono"/> opcional: se informado,
        /// o alerta usa essa janela como referência; caso contrário, usa a
        /// janela que estiver na frente (ou a principal).
        /// </summary>
        public static MessageBoxResult Show(
            Window? dono,
            string mensagem,
            string titulo = "",
            MessageBoxButton botoes = MessageBoxButton.OK,
            MessageBoxImage icone = MessageBoxImage.None,
            MessageBoxResult? resultadoPadrao = null)
        {
            // Se por algum motivo a UI ainda não inicializou, delega para o
            // MessageBox do WPF (raramente acontece dentro de um app WPF).
            var app = Application.Current;
            if (app == null)
            {
                return resultadoPadrao == null
                    ? MessageBox.Show(mensagem, titulo, botoes, icone)
                    : MessageBox.Show(mensagem, titulo, botoes, icone, resultadoPadrao.Value);
            }

            // Garantia: chamadas de background thread passam pelo Dispatcher.
            if (!app.Dispatcher.CheckAccess())
            {
                return app.Dispatcher.Invoke(() =>
                    Show(dono, mensagem, titulo, botoes, icone, resultadoPadrao));
            }

            var janela = new DialogoWindow(mensagem, titulo, botoes, icone, resultadoPadrao);

            // Resolve o dono prioritário: parâmetro explícito > janela ativa > MainWindow.
            Window? donoResolvido = dono ?? app.Windows.OfType<Window>()
                .FirstOrDefault(w => w.IsActive)
                ?? app.MainWindow;

            // Só associa como Owner se o dono estiver visível; caso contrário (fim de handler de
            // janela já fechada, por exemplo), deixa o Window subir como top-level e centraliza na tela
            // — evita o MessageBox "invisível" com focus travado que deixa a aplicação presa.
            if (donoResolvido != null && !ReferenceEquals(donoResolvido, janela) && donoResolvido.IsVisible)
            {
                janela.Owner = donoResolvido;
            }
            else
            {
                janela.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            janela.ShowDialog();
            return janela.Resultado;
        }
    }
}
