/*
 * Validates a workstation by its address and passes it to the caller. The reachability check, the
 * service probe and the station lookup run on a worker task. The form is then updated back on the
 * UI thread. The estacao field carries the result between that task, the continuation and saving.
 * Saving validates first when needed, hands the station to the caller's callback, then resets the
 * form for another entry or closes it.
 */
using System;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using SelsaTro.QUAVOTO.Modelos;
using SelsaTro.QUAVOTO.MLib;
using System.Windows.Controls;
using SelsaTro.QUAVOTO.UserControls;

namespace SelsaTro.QUAVOTO.Views
{
  /// <summary>
  /// Lógica interna para AdicionaEstacao.xaml
  /// </summary>
  public partial class AdicionaEstacao : Window
  {
    /// <summary>
    /// Set only by a successful validation and cleared at each new validation or reset, so null
    /// always means no station has been validated yet.
    /// </summary>
    private QUAVOTO.Modelos.Estacao estacao = null;
    public event Func<Estacao, bool> adicionarEstacaoCallback;

    /// <summary>
    /// Construtor da classe
    /// </summary>
    /// <param name="adicionarCallBack">Método de callback que será chamado na inclusão de uma nova estação</param>
    public AdicionaEstacao(Func<Estacao, bool> adicionarCallBack)
    {
      InitializeComponent();
      this.adicionarEstacaoCallback = adicionarCallBack;
    }

    /// <summary>
    /// Método que inicia o processo de validação da estação pelo ip informado
    /// </summary>
    /// <param name="_sender"></param>
    /// <param name="_e"></param>
    private void btnValida_Click(object _sender, RoutedEventArgs _e)
    {
      this.validarEstacaoInformada();
    }

    /// <summary>
    /// Método que processa a validação da estação pelo ip informado. atualizando a interface,
    /// realizando o ping no ip informado e validando se se conecta no QUAVOTO
    /// </summary>
    /// <param name="callback">Método do callback</param>
    private void validarEstacaoInformada(Action callback = null)
    {
      this.pbWait.Visibility = Visibility.Visible;
      // The address is read here, before the worker starts, because the control belongs to the UI
      // thread.
      var enderecoIP = this.edEnederecoIP.IpAddress;

      // The network checks run off the UI thread so the window stays responsive while the
      // indeterminate bar shows.
      Task.Run(() =>
      {
        estacao = null;
        try
        {
          var conectado = NetworkBrowser.ehAlcancavel(enderecoIP);
          if (conectado && NetworkBrowser.ehServidorQUAVOTO(enderecoIP))
          {
            estacao = NetworkBrowser.ValidaEstacao(enderecoIP);
            MessageBoxWrapper.Show("Estação QUAVOTO validada com sucesso.", "Validar estação/endereço", MessageBoxButton.OK, MessageBoxImage.Information, this);
          }
          else
          {
            // conectado tells the two failures apart: false means the reachability check failed,
            // true means the host answered but the service check did not.
            MessageBoxWrapper.Show($"Não foi possível validar a estação. Motivo: {(conectado ? "Sem QUAVOTO" : "Não ancançável")}.", "Validar estação/endereço", MessageBoxButton.OK, MessageBoxImage.Error, this);
          }
        }
        catch (Exception e)
        {
          MessageBoxWrapper.Show($"Falhou com a seguinte mensagem de erro: { e.Message}.", "Validar estação/endereço", MessageBoxButton.OK, MessageBoxImage.Error, this);
        }
      }).ContinueWith(_ =>
      {
        // Runs on the dialog's synchronization context because it touches controls, and runs
        // whether or not validation succeeded, since the worker catches every exception.
        this.pbWait.Visibility = Visibility.Hidden;
        if (estacao != null)
          this.edNomeEstacao.Text = estacao.status.nome_da_estacao;
        this.Focus();
        // The callback runs only after estacao is settled, which lets the save path inspect the
        // outcome.
        callback?.Invoke();
      }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.FromCurrentSynchronizationContext());

    }

    /// <summary>
    /// Método que salva a estação validada
    /// </summary>
    private void salvarEstacao()
    {
      if (adicionarEstacaoCallback != null)
        adicionarEstacaoCallback(estacao);

      // Answering Yes clears the address, the name and estacao, so the next save must validate
      // again.
      if (MessageBoxWrapper.Show($"Estação incluída com sucesso. Adicionar outra?", "Adicionar estação", MessageBoxButton.YesNo, MessageBoxImage.Question, null) == MessageBoxResult.Yes)
      {
        this.edEnederecoIP.Clear();
        this.edNomeEstacao.Text = "";
        estacao = null;
        this.edEnederecoIP.Focus();
      }
      else
      {
        Close();
      }
    }

    /// <summary>
    /// Método que realiza a gravação, validando antes se o ip é uma estação.
    /// Se não for, o método de validação abre janela informando o erro
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnSalva_Click(object sender, RoutedEventArgs e)
    {
      // Without a prior validation of the address now shown, saving validates first and saves from
      // the callback. estacao is checked again there because validation may fail.
      if (estacao == null || estacao.enderecoIP != this.edEnederecoIP.IpAddress)
        this.validarEstacaoInformada(() =>
        {
          if (estacao == null)
          {
            MessageBox.Show("Não foi possível validar a estação");
          }
          else
          {
            salvarEstacao();
          }
        });
      else
        salvarEstacao();
    }

    /// <summary>
    /// Método que fecha a janela
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnFechar_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
  }
}
