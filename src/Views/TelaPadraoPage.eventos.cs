/*
 * Event handlers for the page, each bringing controls in line with one checkbox, combo box, text
 * field or button. Toggling the Linux server or mTLS options enables or disables their dependent
 * fields. The LorlaVo combo switches between its API and bot panels. Contas a receber fields
 * recompute their warnings on each edit. The ApiKey buttons change the in-memory
 * ConfiguracoesInstalacao and save it at once. Itaú certificate and key selection pads and
 * encrypts the file into itauCrtCriptografado or itauKeyCriptografado, which
 * certificadosPixDevemExistir and the delete handlers read back.
 */
using System;
using System.Management.Automation;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using SelsaTro.CasosDeUso;
using SelsaTro.Comum;
using ArquivoDeConfiguracao = SelsaTro.CasosDeUso.ArquivoDeConfiguracao;

namespace SelsaTro.Views
{
    public partial class TelaPadraoPage : Page
    {
        private void chkConfigurarServidorLinux_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Re-enables the Linux server fields and the Docker cleanup option. Both visibility
        /// refreshes run because the per-system fields depend on whether a Linux server is
        /// configured.
        /// </summary>
        private void chkConfigurarServidorLinux_Checked(object sender, RoutedEventArgs e)
        {
            chkUsarConexaoWSL.IsEnabled = true;
            txtHostServidorLinux.IsEnabled = true;
            txtUsuarioServidorLinux.IsEnabled = true;
            txtSenhaServidorLinux.IsEnabled = true;
            chkConfigurarLimpezaImagensDocker.IsEnabled = true;
            atualizarVisibilidadeEcommerce();
            atualizarVisibilidadeCamposPorSistema();
        }

        /// <summary>
        /// Besides disabling the fields, this unchecks Docker cleanup and the MongoDB IIS option,
        /// so neither stays selected once the Linux server is turned off.
        /// </summary>
        private void chkConfigurarServidorLinux_Unchecked(object sender, RoutedEventArgs e)
        {
            chkUsarConexaoWSL.IsEnabled = false;
            txtHostServidorLinux.IsEnabled = false;
            txtUsuarioServidorLinux.IsEnabled = false;
            txtSenhaServidorLinux.IsEnabled = false;
            chkConfigurarLimpezaImagensDocker.IsEnabled = false;
            // Docker cleanup is unchecked as well as disabled, so a disabled box never keeps a
            // checked value.
            chkConfigurarLimpezaImagensDocker.IsChecked = false;
            chkConfigurarMongoDbSitesIIS.IsChecked = false;
            atualizarVisibilidadeEcommerce();
            atualizarVisibilidadeCamposPorSistema();
        }

        private void chkProcessamentoPedidoVendaAssincronoHabilitado_Checked(object sender, RoutedEventArgs e)
        {
            atualizarVisibilidadeEcommerce();
        }

        private void chkProcessamentoPedidoVendaAssincronoHabilitado_Unchecked(object sender, RoutedEventArgs e)
        {
            atualizarVisibilidadeEcommerce();
        }

        private void chkConfigurarMongoDbSitesIIS_Checked(object sender, RoutedEventArgs e)
        {
            atualizarVisibilidadeEcommerce();
        }

        private void chkConfigurarMongoDbSitesIIS_Unchecked(object sender, RoutedEventArgs e)
        {
            atualizarVisibilidadeEcommerce();
        }

        private void chkConfigurarEnterprise_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void chkConfigurarCassini_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void chkConfigurarCentralDeRelatorios_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// SelectedValue is read with "as string", so a non-string or blank value hides both
        /// panels. "api" shows the API panel and checks only its box. "bot" does the reverse. Any
        /// other value leaves panels and checkboxes unchanged.
        /// </summary>
        private void cmbLorlaVo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string opcao = cmbLorlaVo.SelectedValue as string;

            if (string.IsNullOrWhiteSpace(opcao))
            {
                stackPanelLorlaVoApi.Visibility = Visibility.Collapsed;
                stackPanelLorlaVoBot.Visibility = Visibility.Collapsed;
                return;
            }

            if (opcao == "api")
            {
                stackPanelLorlaVoApi.Visibility = Visibility.Visible;
                stackPanelLorlaVoBot.Visibility = Visibility.Collapsed;
                chkConfigurarLorlaVoApi.IsChecked = true;
                chkConfigurarWhatsappBot.IsChecked = false;
                return;
            }

            if (opcao == "bot")
            {
                stackPanelLorlaVoApi.Visibility = Visibility.Collapsed;
                stackPanelLorlaVoBot.Visibility = Visibility.Visible;
                chkConfigurarLorlaVoApi.IsChecked = false;
                chkConfigurarWhatsappBot.IsChecked = true;
            }
        }

        /// <summary>
        /// The handler reads IsChecked itself instead of assuming the box was checked, so the else
        /// branch resets everything whenever it runs with the box unchecked.
        /// </summary>
        private void chkConfigurarLorlaVo_Checked(object sender, RoutedEventArgs e)
        {
            if (chkConfigurarLorlaVo.IsChecked.GetValueOrDefault())
            {
                cmbLorlaVo.IsEnabled = true;
                // Choosing index 0 when nothing is selected raises SelectionChanged, so
                // cmbLorlaVo_SelectionChanged then sets the panels and checkboxes for the first
                // item.
                if (cmbLorlaVo.SelectedItem == null)
                {
                    cmbLorlaVo.SelectedIndex = 0;
                }
            }
            else
            {
                chkConfigurarLorlaVoApi.IsChecked = false;
                chkConfigurarWhatsappBot.IsChecked = false;
                cmbLorlaVo.IsEnabled = false;
                // The value, item and index are all cleared, so the next check finds SelectedItem
                // null and selects index 0 again.
                cmbLorlaVo.ClearValue(Selector.SelectedValueProperty);
                cmbLorlaVo.SelectedItem = null;
                cmbLorlaVo.SelectedIndex = -1;
                stackPanelLorlaVoApi.Visibility = Visibility.Collapsed;
                stackPanelLorlaVoBot.Visibility = Visibility.Collapsed;
            }
        }

        private void chkAtivarDisparoAutomaticoMensageria_Checked(object sender, RoutedEventArgs e)
        {
            atualizarVisibilidadeDisparoAutomaticoAniversariantes();
        }

        /// <summary>
        /// When mensageria is off, the aniversariantes option is unchecked before it is hidden, so
        /// a hidden option never stays checked.
        /// </summary>
        private void atualizarVisibilidadeDisparoAutomaticoAniversariantes()
        {
            if (chkAtivarDisparoAutomaticoMensageria.IsChecked.GetValueOrDefault())
            {
                chkAtivarDisparoAutomaticoAniversariantes.Visibility = Visibility.Visible;
                return;
            }

            chkAtivarDisparoAutomaticoAniversariantes.IsChecked = false;
            chkAtivarDisparoAutomaticoAniversariantes.Visibility = Visibility.Collapsed;
        }

        private void txtContasAReceberAVencer_TextChanged(object sender, TextChangedEventArgs e)
        {
            atualizarAvisosContasAReceberAVencer();
        }

        private void dtpDataInicioContasAReceberAVencer_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            atualizarAvisosContasAReceberAVencer();
        }

        /// <summary>
        /// Copies the raw field text without parsing it. DataInicio uses FormatoData with the
        /// invariant culture so the format does not depend on the machine locale, and it is null
        /// when no date is picked.
        /// </summary>
        private ConfiguracaoContasAReceberAVencer obterConfiguracaoContasAReceberAVencer()
        {
            return new ConfiguracaoContasAReceberAVencer
            {
                Ativar = chkAtivarContasAReceberAVencer.IsChecked.GetValueOrDefault(),
                DiasVencimento = txtDiasVencimentoContasAReceberAVencer.Text,
                Hora = txtHoraContasAReceberAVencer.Text,
                Minuto = txtMinutoContasAReceberAVencer.Text,
                DataInicio = dtpDataInicioContasAReceberAVencer.SelectedDate?.ToString(CalcularDataInicioContasAReceberAVencer.FormatoData, System.Globalization.CultureInfo.InvariantCulture)
            };
        }

        // Mostra os problemas dos campos e o aviso quando a hora cai no silêncio operacional.
        private void atualizarAvisosContasAReceberAVencer()
        {
            // Each validation message goes on its own line, and the label is shown only when the
            // list is non-empty. The silence warning depends only on the hour text and is
            // independent of the other messages.
            var mensagens = CalcularDataInicioContasAReceberAVencer.ObterMensagensValidacao(obterConfiguracaoContasAReceberAVencer());
            lblValidacaoContasAReceberAVencer.Text = string.Join("\n", mensagens);
            lblValidacaoContasAReceberAVencer.Visibility = mensagens.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            lblAvisoSilencioContasAReceberAVencer.Text = "A hora informada fica no silêncio operacional (20:00 até 08:59).";
            lblAvisoSilencioContasAReceberAVencer.Visibility = CalcularDataInicioContasAReceberAVencer.EstaNoHorarioDeSilencio(txtHoraContasAReceberAVencer.Text)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void txtEnderecoIpServidorApiEnterprise_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void txtHostApiGatewayPesquisaProduto_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void txtPortaApiGatewayPesquisaProduto_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void chkApiGatewayColetaPreco_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void BtnGerarApiKey_Click(object sender, RoutedEventArgs e)
        {
            // The configuration is reloaded from the file first, so the overwrite prompt reflects
            // what is saved rather than stale in-memory values.
            ConfiguracoesInstalacao = new ArquivoDeConfiguracao.ObterConfiguracoes().obter(ConfiguracoesAtualizador.enderecoScriptConfiguracoes(), ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), senha());

            PSObject enterprise = ConfiguracoesInstalacao.Properties["enterprise"]?.Value as PSObject;
            string apiKeyAtual = (enterprise?.Properties["tecnospeed"].Value as PSObject)?.Properties["apikey"]?.Value as string;

            // The confirmation appears only when a non-empty key already exists. Any answer other
            // than Yes returns before a key is generated or anything is saved.
            if (!string.IsNullOrEmpty(apiKeyAtual)
                && Dialogo.Show("Uma ApiKey já está configurada. Deseja sobrescrevê-la?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            Dialogo.Show("Salve Api Key a ser gerada pois ela será exibida uma única vez", "Aviso", MessageBoxButton.OK, MessageBoxImage.Exclamation);

            // The plain key exists only in memory. It is copied to the clipboard and shown in the
            // dialog, and afterwards only its encrypted form is written.
            string apiKey = Sha256Helper.GerarSha256Aleatorio();
            if (!ClipboardHelper.TentarCopiarTexto(apiKey))
            {
                Dialogo.Show("Não foi possível copiar automaticamente para a área de transferência. A Api Key será exibida na próxima janela; tente o botão Copiar ou selecione o texto manualmente.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            ApiKeyCopiar janelaApiKey = new ApiKeyCopiar(apiKey);
            janelaApiKey.ShowDialog();

            // The key's UTF-8 bytes are encrypted with AES-GCM under
            // AppKeys.AesKeyPlugBoletoApiKey, and the ciphertext string is what goes into the
            // configuration.
            string apiKeyCriptografada = AesGcmCrypto.Encrypt(Encoding.UTF8.GetBytes(apiKey), AppKeys.AesKeyPlugBoletoApiKey);
            ArquivoDeConfiguracao.AlterarConfiguracoes alterarConfiguracoes = new ArquivoDeConfiguracao.AlterarConfiguracoes();

            // The value is written into the freshly reloaded ConfiguracoesInstalacao, and that
            // whole object is then saved through AlterarConfiguracoes.
            PSObject tecnospeed = (ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["tecnospeed"].Value as PSObject;
            tecnospeed.Properties["apikey"].Value = apiKeyCriptografada;
            // The text box gets a status phrase, never the key itself.
            txtApiKeyWebHookLiquidacaoBoletoTecnoSpeed.Text = "Api key Ja Configurada";

            string enderecoScript = ConfiguracoesAtualizador.enderecoScriptConfiguracoes();
            alterarConfiguracoes.salvar(ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), enderecoScript, ConfiguracoesInstalacao, senha(), ConfiguracoesAtualizador.enderecoChavePublica(), ConfiguracoesAtualizador.forcarUsoDeArquivosCriptografados());
        }

        /// <summary>
        /// Certificates are expected when any one source holds: the saved configured status,
        /// temporary certificate files, or both the CRT and the key encrypted in this session. One
        /// encrypted file alone does not count.
        /// </summary>
        private bool certificadosPixDevemExistir()
        {
            return obterStatusCertificadosPixConfigurados()
                || existemArquivosTemporariosCertificadosPix()
                || (!string.IsNullOrEmpty(itauCrtCriptografado) && !string.IsNullOrEmpty(itauKeyCriptografado));
        }

        /// <summary>
        /// There are three outcomes. When the check is confirmed and configured, the display
        /// updates and the temporary folder is deleted. When it is confirmed but not configured,
        /// the display shows not configured and a warning appears only if certificates were
        /// expected. When no check was possible, including a null result, the display changes only
        /// if certificates were expected, and then it shows pending.
        /// </summary>
        private void aplicarResultadoVerificacaoCertificadosPixAposImplantacao(ResultadoVerificacaoCertificadosPix resultado, bool certificadosEsperados)
        {
            if (resultado?.FoiPossivelVerificar == true)
            {
                atualizarExibicaoCertificadosPix(resultado.Configurados);
                if (resultado.Configurados)
                {
                    excluirPastaTemporariaCertificadoPixEnterprise();
                    return;
                }

                if (certificadosEsperados)
                {
                    Dialogo.Show("A implantação terminou, mas o servidor não confirmou a presença do certificado e da chave PIX Itaú no volume do Enterprise.", "Certificados PIX Itaú não confirmados", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                return;
            }

            if (certificadosEsperados)
            {
                atualizarExibicaoCertificadosPixPendentes();
                Dialogo.Show("A implantação terminou, mas não foi possível confirmar os certificados PIX Itaú no servidor. O estado anterior foi preservado.", "Verificação pendente", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void BtnExcluirApiKey_Click(object sender, RoutedEventArgs e)
        {
            // Declining returns before the configuration is touched.
            if (Dialogo.Show(" Tem certeza que deseja excluir a ApiKey atual ?", "Confirmar Exclusão", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // Works on the in-memory ConfiguracoesInstalacao without reloading. The key becomes an
            // empty string, which BtnGerarApiKey_Click treats as no key, and the change is saved
            // at once.
            PSObject tecnospeed = (ConfiguracoesInstalacao.Properties["enterprise"].Value as PSObject).Properties["tecnospeed"].Value as PSObject;
            tecnospeed.Properties["apikey"].Value = "";

            ArquivoDeConfiguracao.AlterarConfiguracoes alterarConfiguracoes = new ArquivoDeConfiguracao.AlterarConfiguracoes();
            string enderecoScript = ConfiguracoesAtualizador.enderecoScriptConfiguracoes();
            alterarConfiguracoes.salvar(ConfiguracoesAtualizador.enderecoArquivoConfiguracao(), enderecoScript, ConfiguracoesInstalacao, senha(), ConfiguracoesAtualizador.enderecoChavePublica(), ConfiguracoesAtualizador.forcarUsoDeArquivosCriptografados());
            txtApiKeyWebHookLiquidacaoBoletoTecnoSpeed.Text = "";
        }

        private void chkConfigurarApiGatewayParaLiquidacaoAutomaticaBoleto_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void chkUsarConexaoWSL_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void chkConfigurarApiGatewayParaPixAPrazo_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void txtHoraReprocessamentoCustoMedioOnline_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void txtHoraReprocessamentoCustoMedioOnline_TextChanged_1(object sender, TextChangedEventArgs e)
        {
        }

        private void txtCrt_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void txtHoraReprocessamentoCustoMedioOnline_TextChanged_2(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Pads the data with trailing zero bytes to exactly TAMANHO_PADDING_CRIPTOGRAFIA_CERT_PIX
        /// bytes, so every encrypted certificate or key has the same plaintext length. For example,
        /// if the size were 8, the bytes {1,2,3} would become {1,2,3,0,0,0,0,0}. Input of exactly
        /// that size is copied whole, and larger input throws.
        /// </summary>
        private byte[] AplicarPaddingZero(byte[] data)
        {
            if (data.Length > TAMANHO_PADDING_CRIPTOGRAFIA_CERT_PIX)
            {
                throw new Exception(string.Format("Arquivo maior do que {0} bytes. Tamanho: {1}", TAMANHO_PADDING_CRIPTOGRAFIA_CERT_PIX, data.Length));
            }

            byte[] resultado = new byte[TAMANHO_PADDING_CRIPTOGRAFIA_CERT_PIX];
            Buffer.BlockCopy(data, 0, resultado, 0, data.Length);
            return resultado;
        }

        /// <summary>
        /// The file runs through four steps. It is read as text, turned into UTF-8 bytes,
        /// zero-padded, and encrypted under AppKeys.AesKeyItauKey.
        /// </summary>
        private void SelecionarKeyItau_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialogo = new OpenFileDialog();
            dialogo.Filter = "Arquivo KEY (*.key)|*.key";
            if (dialogo.ShowDialog().GetValueOrDefault())
            {
                txtKeyItau.Text = dialogo.FileName;
            }

            // This check runs even when the dialog was cancelled. A path kept from an earlier pick
            // is read and encrypted again, and read errors or oversize input propagate out of the
            // handler.
            if (!string.IsNullOrEmpty(txtKeyItau.Text))
            {
                string conteudo = System.IO.File.ReadAllText(txtKeyItau.Text);
                byte[] bytes = Encoding.UTF8.GetBytes(conteudo);
                byte[] bytesComPadding = AplicarPaddingZero(bytes);
                itauKeyCriptografado = AesGcmCrypto.Encrypt(bytesComPadding, AppKeys.AesKeyItauKey);
            }
        }

        /// <summary>
        /// Mirrors SelecionarKeyItau_Click for the CRT, using its own filter and
        /// AppKeys.AesKeyItauCrt.
        /// </summary>
        private void SelecionarCrtItau_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialogo = new OpenFileDialog();
            dialogo.Filter = "Certificado CRT (*.crt)|*.crt";
            if (dialogo.ShowDialog().GetValueOrDefault())
            {
                txtCrtItau.Text = dialogo.FileName;
            }

            if (!string.IsNullOrEmpty(txtCrtItau.Text))
            {
                string conteudo = System.IO.File.ReadAllText(txtCrtItau.Text);
                byte[] bytes = Encoding.UTF8.GetBytes(conteudo);
                byte[] bytesComPadding = AplicarPaddingZero(bytes);
                itauCrtCriptografado = AesGcmCrypto.Encrypt(bytesComPadding, AppKeys.AesKeyItauCrt);
            }
        }

        /// <summary>
        /// The text box marks three states. The configured text clears the saved status. The
        /// pending text resets the display and deletes the temporary folder. Anything else is a
        /// local pick, whose path and ciphertext are cleared so the file can be chosen again.
        /// </summary>
        private void ExcluirCrtItau_Click(object sender, RoutedEventArgs e)
        {
            if (txtCrtItau.Text == TEXTO_CERTIFICADO_ITAU_CONFIGURADO)
            {
                definirStatusCertificadosPixConfigurados(false);
                atualizarExibicaoCertificadosPix(false);
                return;
            }

            if (txtCrtItau.Text == TEXTO_CERTIFICADO_ITAU_PENDENTE)
            {
                atualizarExibicaoCertificadosPix(false);
                excluirPastaTemporariaCertificadoPixEnterprise();
                return;
            }

            txtCrtItau.Text = "";
            itauCrtCriptografado = null;
            txtCrtItau.IsEnabled = true;
            btnAdicionarCrtItau.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only the chosen path is stored. Unlike the Itaú files, no content is read or encrypted
        /// here.
        /// </summary>
        private void SelecionarCrtmTLS_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialogo = new OpenFileDialog();
            dialogo.Filter = "Certificado CRT (*.crt)|*.crt|Certificado PEM (*.pem)|*.pem";
            if (dialogo.ShowDialog().GetValueOrDefault())
            {
                txtCrtmTLS.Text = dialogo.FileName;
            }
        }

        private void ExcluirCrtmTLS_Click(object sender, RoutedEventArgs e)
        {
            txtCrtmTLS.Text = "";
        }

        private void SelecionarKeymTLS_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialogo = new OpenFileDialog();
            dialogo.Filter = "Arquivo KEY (*.key)|*.key|Arquivo PEM (*.pem)|*.pem";
            if (dialogo.ShowDialog().GetValueOrDefault())
            {
                txtKeymTLS.Text = dialogo.FileName;
            }
        }

        private void ExcluirKeymTLS_Click(object sender, RoutedEventArgs e)
        {
            txtKeymTLS.Text = "";
        }

        private void chkConfigurarmtlsApiGateway_Checked(object sender, RoutedEventArgs e)
        {
            txtNomeServidormTLS.IsEnabled = true;
            txtCrtmTLS.IsEnabled = true;
            txtKeymTLS.IsEnabled = true;
        }

        /// <summary>
        /// Disables the mTLS fields but keeps their values, so checking the box again restores
        /// them.
        /// </summary>
        private void chkConfigurarmtlsApiGateway_Unchecked(object sender, RoutedEventArgs e)
        {
            txtNomeServidormTLS.IsEnabled = false;
            txtCrtmTLS.IsEnabled = false;
            txtKeymTLS.IsEnabled = false;
        }

        /// <summary>
        /// Mirrors ExcluirCrtItau_Click for the key, using the key's status texts and clearing
        /// itauKeyCriptografado.
        /// </summary>
        private void ExcluirKeyItau_Click(object sender, RoutedEventArgs e)
        {
            if (txtKeyItau.Text == TEXTO_CHAVE_ITAU_CONFIGURADA)
            {
                definirStatusCertificadosPixConfigurados(false);
                atualizarExibicaoCertificadosPix(false);
                return;
            }

            if (txtKeyItau.Text == TEXTO_CHAVE_ITAU_PENDENTE)
            {
                atualizarExibicaoCertificadosPix(false);
                excluirPastaTemporariaCertificadoPixEnterprise();
                return;
            }

            txtKeyItau.Text = "";
            itauKeyCriptografado = null;
            txtKeyItau.IsEnabled = true;
            btnAdicionarKeyItau.Visibility = Visibility.Visible;
        }

        private void txtKey_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void txtCrt_TextChanged_1(object sender, TextChangedEventArgs e)
        {
        }

        private void chkLimpezaImagensDocker_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void txt_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
