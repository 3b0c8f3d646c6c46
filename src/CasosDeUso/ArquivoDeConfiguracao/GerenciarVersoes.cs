/*
 * Reads the version number of the configuration template and of the live configuration, decides
 * whether an upgrade is needed, and performs it through PowerShell. The upgrade decrypts the file
 * first when only the encrypted copy exists, then runs the template-driven update script in place.
 * It re-reads the version to confirm it matches the template and re-encrypts when the settings
 * demand encrypted files. Every version read goes through obterVersaoOuFalhar and every PowerShell
 * step through executarPowerShellComVerificacao, so any failure becomes a
 * GerenciarVersoesException, which the public entry points log and rethrow.
 */
using System;
using System.Linq;
using System.Management.Automation;
using System.IO;



namespace SelsaTro.CasosDeUso.ArquivoDeConfiguracao
{
	/// <summary>
	/// Excepção para possíveis erros após iniciação de alteração da versão de configurações
	/// </summary>
	public class GerenciarVersoesException : Exception
	{
		public GerenciarVersoesException(string msg) : base(msg) { }
		public GerenciarVersoesException(string msg, Exception innerException) : base(msg, innerException) { }
	}
	public class GerenciarVersoes
    {
        public int obterVersaoArquivoConfiguracaoModelo()
		{
			var configuracoesAtualizador = new ConfiguracoesAtualizador();
			ObterConfiguracoes obterConfiguracoes = new ObterConfiguracoes();

			// The template is read with a null password, while the current file below is read with
			// the caller's password.
			return obterVersaoOuFalhar(
				obterConfiguracoes.obterComDiagnostico(
					configuracoesAtualizador.enderecoScriptConfiguracoes(),
					configuracoesAtualizador.enderecoArquivoConfiguracaoModelo(),
					null));
		}

		public int obterVersaoArquivoConfiguracaoAtual(string senha)
		{
			var configuracoesAtualizador = new ConfiguracoesAtualizador();
			ObterConfiguracoes obterConfiguracoes = new ObterConfiguracoes();

			return obterVersaoOuFalhar(
				obterConfiguracoes.obterComDiagnostico(
					configuracoesAtualizador.enderecoScriptConfiguracoes(),
					configuracoesAtualizador.enderecoArquivoConfiguracao(),
					senha));
		}

		public bool necessitaAtualizarVersao(ResultadoObterConfiguracoes configuracaoAtual)
		{
			try
			{
				int versaoModelo = obterVersaoArquivoConfiguracaoModelo();
				int versaoAtual = obterVersaoOuFalhar(configuracaoAtual);
				// Only a strictly newer template triggers an upgrade: template 4 over current 3
				// gives true, while 3 over 3 or 3 over 5 gives false.
				bool necessitaAtualizar = versaoModelo > versaoAtual;

				var configuracoesAtualizador = new ConfiguracoesAtualizador();
				GravarLog.LogToFile(
					"Verificando atualizacao do arquivo de configuracao. arquivo=\"" + configuracoesAtualizador.enderecoArquivoConfiguracao() + "\"; " +
					"modelo=\"" + configuracoesAtualizador.enderecoArquivoConfiguracaoModelo() + "\"; " +
					string.Format("versaoAtual={0}; versaoModelo={1}; necessitaAtualizar={2}", versaoAtual, versaoModelo, necessitaAtualizar));

				return necessitaAtualizar;
			}
			catch (Exception exception)
			{
				GravarLog.LogToFile("Falha ao verificar atualizacao do arquivo de configuracao. " + ObterStackTraceCompleta.Obter(exception));
				// A bare throw keeps the original stack trace after logging.
				throw;
			}
		}

		/// <summary>
		/// Atualiza arquivo de configuração através de powershell
		/// </summary>
		public void atualizarArquivoConfiguracao(string senha)
		{
			GravarLog.LogToFile("Iniciando atualizacao do arquivo de configuracao a partir do modelo.");

			try
			{
				atualizarArquivoConfiguracaoEValidar(senha);
			}
			catch (Exception exception)
			{
				GravarLog.LogToFile("Falha ao atualizar o arquivo de configuracao. " + ObterStackTraceCompleta.Obter(exception));
				throw;
			}
		}

		private void atualizarArquivoConfiguracaoEValidar(string senha)
		{
			var configuracoesAtualizador = new ConfiguracoesAtualizador();

			// Decrypts only when the plain file is missing and the encrypted one exists. An
			// existing plain file is used as is, and the encrypted one is not read.
			if (!File.Exists(configuracoesAtualizador.enderecoArquivoConfiguracao()) &&
				File.Exists(configuracoesAtualizador.enderecoArquivoConfiguracaoCriptografado()))
			{
				try
				{
					decriptografarArquivoConfiguracao(senha, configuracoesAtualizador);
				}
				catch (Exception exception)
				{
					throw new GerenciarVersoesException("Falha o decriptografar arquivo de configuração " + configuracoesAtualizador.enderecoArquivoConfiguracaoCriptografado(), exception);
				}
			}

			if (!File.Exists(configuracoesAtualizador.enderecoArquivoConfiguracao()))
			{
				throw new GerenciarVersoesException("Arquivo de configuração " + configuracoesAtualizador.enderecoArquivoConfiguracao() + " não encontrado");
			}

			if (!File.Exists(configuracoesAtualizador.enderecoArquivoConfiguracaoModelo()))
			{
				throw new GerenciarVersoesException("Arquivo modelo " + configuracoesAtualizador.enderecoArquivoConfiguracaoModelo() + " não encontrado");
			}

			// The expected version is taken from the template before the update runs, so the check
			// below compares the result against what the template demanded.
			int versaoEsperada = obterVersaoArquivoConfiguracaoModelo();
			atualizarArquivoConfiguracaoViaPowershell(configuracoesAtualizador);

			// Re-reading through the same parser confirms the script actually wrote the new
			// version. A mismatch such as expected 5 and obtained 4 aborts before any
			// re-encryption.
			int versaoObtida = obterVersaoArquivoConfiguracaoAtual(senha);
			if (versaoObtida != versaoEsperada)
			{
				throw new GerenciarVersoesException(
					string.Format("A atualizacao nao aplicou a versao do modelo. Esperada={0}; obtida={1}; ", versaoEsperada, versaoObtida) +
					"arquivo=\"" + configuracoesAtualizador.enderecoArquivoConfiguracao() + "\".");
			}

			// Re-encryption happens only after the version check passes, so a failed upgrade
			// throws before criptografar is called.
			if (configuracoesAtualizador.forcarUsoDeArquivosCriptografados())
			{
				new CriptografarArquivoConfiguracao().criptografar(
					configuracoesAtualizador.enderecoArquivoConfiguracao(),
					configuracoesAtualizador.enderecoScriptEncryptUtils(),
					senha,
					configuracoesAtualizador.enderecoChavePublica(),
					true);
			}

			GravarLog.LogToFile(string.Format("Arquivo de configuracao atualizado com sucesso. versao={0}", versaoObtida));
		}

		private void decriptografarArquivoConfiguracao(string senha, ConfiguracoesAtualizador configuracoesAtualizador)
		{
			using (PowerShell ps = PowerShell.Create())
			{
				// Both PowerShell steps share one instance. The dot-sourced script's functions
				// stay in its runspace, and Commands.Clear keeps the script from running again
				// with the next command.
				ps.AddScript("if ($env:OS -eq 'Windows_NT') { Set-ExecutionPolicy Bypass -Scope Process -Force }; . " + literalPowerShell(configuracoesAtualizador.enderecoScriptEncryptUtils()));
				executarPowerShellComVerificacao(ps, "Carregar script de criptografia");

				ps.Commands.Clear();
				ps.AddCommand("mu.decriptografarArquivoConfiguracaoUsandoSenha")
					.AddParameter("enderecoArquivoCriptografado", configuracoesAtualizador.enderecoArquivoConfiguracaoCriptografado())
					.AddParameter("enderecoArquivoDecriptografado", configuracoesAtualizador.enderecoArquivoConfiguracao())
					.AddParameter("senha", senha);
				executarPowerShellComVerificacao(ps, "Decriptografar arquivo de configuracao");
			}
		}

		private void atualizarArquivoConfiguracaoViaPowershell(ConfiguracoesAtualizador configuracoesAtualizador)
		{
			using (PowerShell ps = PowerShell.Create())
			{
				ps.AddScript("if ($env:OS -eq 'Windows_NT') { Set-ExecutionPolicy Bypass -Scope Process -Force }; . " + literalPowerShell(configuracoesAtualizador.enderecoScriptAtualizarArquivoConfiguracao()));
				executarPowerShellComVerificacao(ps, "Carregar script de atualizacao da configuracao");

				ps.Commands.Clear();
				// The same path is passed as input and as output, so the update rewrites the
				// configuration file in place.
				ps.AddCommand("mu.atualizarArquivoConfiguracao")
					.AddParameter("enderecoArquivoConfiguracao", configuracoesAtualizador.enderecoArquivoConfiguracao())
					.AddParameter("enderecoModeloArquivoConfiguracaoAtualizado", configuracoesAtualizador.enderecoArquivoConfiguracaoModelo())
					.AddParameter("enderecoArquivoConfiguracaoAtualizado", configuracoesAtualizador.enderecoArquivoConfiguracao());
				executarPowerShellComVerificacao(ps, "Executar atualizacao do arquivo de configuracao");
			}
		}

		private static int obterVersaoOuFalhar(ResultadoObterConfiguracoes resultado)
		{
			if (!resultado.Sucesso)
			{
				throw new GerenciarVersoesException(resultado.Diagnostico);
			}

			// A missing versao property yields null, and TryParse then fails. A value such as "7"
			// or the integer 7 gives 7, while "7.1" or a blank value raises an exception.
			string versaoTexto = resultado.Configuracoes.Properties["versao"]?.Value?.ToString();

			if (!int.TryParse(versaoTexto, out int versao))
			{
				throw new GerenciarVersoesException("Versao invalida no arquivo de configuracao: " + resultado.EnderecoArquivoConfiguracao);
			}

			return versao;
		}

		private static void executarPowerShellComVerificacao(PowerShell ps, string etapa)
		{
			try
			{
				// Two failure modes are handled. A terminating error makes Invoke throw and is
				// rethrown with any error-stream text, while non-terminating errors let Invoke
				// return normally and are caught through HadErrors.
				ps.Invoke();
			}
			catch (Exception exception)
			{
				string erros = string.Join(Environment.NewLine, ps.Streams.Error.Select(erro => erro.ToString()));
				string detalhe = string.IsNullOrWhiteSpace(erros)
					? exception.Message
					: exception.Message + Environment.NewLine + "Erros do PowerShell:" + Environment.NewLine + erros;
				throw new GerenciarVersoesException(etapa + ": " + detalhe, exception);
			}

			if (ps.HadErrors)
			{
				string erros = string.Join(" | ", ps.Streams.Error.Select(erro => erro.ToString()));
				throw new GerenciarVersoesException(etapa + ": " + erros);
			}
		}

		private static string literalPowerShell(string valor)
		{
			// Wraps the value in single quotes with apostrophes doubled, and the value must not be
			// null.
			return "'" + valor.Replace("'", "''") + "'";
		}

	}
}
