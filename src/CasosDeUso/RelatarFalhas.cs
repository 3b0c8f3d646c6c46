/*
 * Records failures in the program's own log: where the failure came from, the full exception
 * chain and the ids of the steps already known to have failed. Iniciar hooks the process's
 * unhandled-exception events, so those failures are recorded too, and Encerrar unhooks them.
 * Registrar never throws, and it waits for the line to be on disk, because after an unhandled
 * exception the process may end right away.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelsaTro.CasosDeUso
{
    public enum OrigemFalha
    {
        Interface,
        Inicializacao,
        Implantacao,
        ImplantacaoLinux
    }

    public static class RelatarFalhas
    {
        public static void Iniciar()
        {
            AppDomain.CurrentDomain.UnhandledException += excecaoNaoTratada;
            TaskScheduler.UnobservedTaskException += tarefaNaoObservada;
        }

        public static void Encerrar()
        {
            AppDomain.CurrentDomain.UnhandledException -= excecaoNaoTratada;
            TaskScheduler.UnobservedTaskException -= tarefaNaoObservada;
        }

        public static void Registrar(OrigemFalha origem, Exception excecao, IEnumerable<string> ids = null)
        {
            try
            {
                GravarLog.LogToFile($"Falha registrada. origem={origem}; etapasComErro={string.Join(";", ids ?? new string[0])}\n"
                    + ObterStackTraceCompleta.Obter(excecao)).Join();
            }
            catch (Exception)
            {
                // Relatar uma falha não pode causar outra.
            }
        }

        private static void excecaoNaoTratada(object sender, UnhandledExceptionEventArgs e) =>
            Registrar(OrigemFalha.Interface, e.ExceptionObject as Exception);

        private static void tarefaNaoObservada(object sender, UnobservedTaskExceptionEventArgs e) =>
            Registrar(OrigemFalha.Interface, e.Exception);
    }
}
