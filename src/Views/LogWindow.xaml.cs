using System;
using System.Windows;
using System.Windows.Controls;

namespace SelsaTro.Views {
    public partial class LogWindow : Window {
        /// <summary>Recebe as linhas do log e as acrescenta, com data e hora, ao fim do log.</summary>
        public Action<string> logEmitido;
        private Action<Window> cancelar;

        /// <summary>Verdadeiro enquanto há um cancelamento definido (o botão Cancelar está visível).</summary>
        public bool PodeCancelar => cancelar != null;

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

        /// <summary>Exibe o botão Cancelar, que chama "cancelar" com esta janela; null o oculta.</summary>
        public void DefinirCancelamento(Action<Window> cancelar) {
            this.cancelar = cancelar;
            btnCancelar.Visibility = cancelar == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e) {
            cancelar?.Invoke(this);
        }

        /// <summary>Acrescenta uma linha já formatada (com seu próprio carimbo de horário) ao fim do log.</summary>
        public void Acrescentar(string linha) {
            txtLog.AppendText(linha);
            txtLog.ScrollToEnd();
        }
    }
}
