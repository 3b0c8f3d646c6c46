using System;
using System.Windows;
using System.Windows.Controls;

namespace SelsaTro.Views {
    public partial class LogWindow : Window {
        /// <summary>Recebe as linhas do log e as acrescenta, com data e hora, ao fim do log.</summary>
        public Action<string> logEmitido;

        public LogWindow(string logFixo = null) {
            InitializeComponent();

            if (!string.IsNullOrEmpty(logFixo)) {
                txtLog.AppendText(logFixo);
                this.Loaded += (s, e) => txtLog.ScrollToEnd();
            }

            logEmitido = log => {
                this.Dispatcher.Invoke(() => {
                    txtLog.AppendText($"{DateTime.Now} {log} \n");
                    txtLog.ScrollToEnd();
                });
            };
        }

        /// <summary>Acrescenta uma linha já formatada (com seu próprio carimbo de horário) ao fim do log.</summary>
        public void Acrescentar(string linha) {
            txtLog.AppendText(linha);
            txtLog.ScrollToEnd();
        }
    }
}
