/*
 * Sets up the process path before WPF startup continues. Any exception that reaches the dispatcher
 * unhandled is logged with its full stack trace and reported in a message box, and the application
 * keeps running.
 */
using SelsaTro.CasosDeUso;
using System.Windows;
using System.Windows.Threading;

namespace SelsaTro
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            ConfigurarPathNode.PrefixarPathDoProcesso();
            base.OnStartup(e);
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            GravarLog.LogToFile($"Excecao nao tratada disparada\n{ObterStackTraceCompleta.Obter(e.Exception)}");
            // Marking the exception handled stops WPF from ending the process after this handler
            // returns.
            e.Handled = true;
            MessageBox.Show("Houve um erro inesperado. Um log foi gerado. Contacte o suporte", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}
