/*
 * Message boxes of the QUAVOTO screens, in the MessageBox calling order with the owner last. Each
 * call is handed on to Dialogo.Show, which also moves it onto the UI thread.
 */
using System.Windows;
using SelsaTro.Views;

namespace SelsaTro.QUAVOTO.MLib
{
    public static class MessageBoxWrapper
    {
        public static MessageBoxResult Show(string mensagem, string titulo, MessageBoxButton botoes, MessageBoxImage icone, Window dono)
        {
            return Dialogo.Show(dono, mensagem, titulo, botoes, icone);
        }
    }
}
