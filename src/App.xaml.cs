/*
 * Starts crash reporting and prefixes the process search path before WPF startup, and ends
 * reporting on exit. Unhandled UI-thread exceptions are logged, reported and shown to the user
 * instead of ending the process.
 */
using SelsaTro.CasosDeUso;
using System;
using System.Windows;
using System.Windows.Threading;

namespace SelsaTro
{
    /// <summary>
    /// Interação lógica para App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Runs before base.OnStartup, so reporting is already active for failures raised
            // during the rest of startup.
            RelatarFalhas.Iniciar();
            
            ConfigurarPathNode.PrefixarPathDoProcesso();
            
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            RelatarFalhas.Encerrar();
            base.OnExit(e);
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            GravarLog.LogToFile("Excecao nao tratada disparada\n" + ObterStackTraceCompleta.Obter(e.Exception));
            RelatarFalhas.Registrar(OrigemFalha.Interface, e.Exception, null);
            // Marking the exception as handled keeps the application running after the error.
            e.Handled = true;
            MessageBox.Show("Houve um erro inesperado. Um log foi gerado. Contacte o suporte", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
