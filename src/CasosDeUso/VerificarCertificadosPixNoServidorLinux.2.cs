/*
 * Checks, over an SSH or WSL connection, whether the container named enterprise holds the
 * encrypted certificate and key files as non-empty files. Verificar validates the connection data
 * and builds one shell command whose exit status encodes the outcome. It runs that command through
 * the injected IExecutarComandoServidorLinux and maps the status to a conclusive yes or no, or to
 * an unavailable result with a message. The host SSH fingerprint from the command result is passed
 * through in every case except invalid data and exceptions.
 */
using System;
using SelsaTro.Comum;

namespace SelsaTro.CasosDeUso
{
    public sealed class VerificarCertificadosPixNoServidorLinux
    {
        /// <summary>
        /// 10 and 11 must match the exit codes written in CriarComandoVerificacao. The command text
        /// built here never exits with 21.
        /// </summary>
        const int CODIGO_VOLUME_NAO_EXISTE = 10;
        const int CODIGO_ARQUIVOS_NAO_EXISTEM = 11;
        const int CODIGO_CONFIRMACAO_FINGERPRINT_NECESSARIA = 21;
        readonly IExecutarComandoServidorLinux executarComando;

        public VerificarCertificadosPixNoServidorLinux()
            : this(new ExecutarComandoServidorLinux())
        {
        }

        /// <summary>
        /// Lets tests or callers supply another executor; the parameterless constructor uses
        /// ExecutarComandoServidorLinux.
        /// </summary>
        public VerificarCertificadosPixNoServidorLinux(IExecutarComandoServidorLinux executarComando)
        {
            this.executarComando = executarComando;
        }

        public ResultadoVerificacaoCertificadosPix Verificar(DadosConexaoServidorLinux conexao)
        {
            if (!DadosConexaoValidos(conexao))
                return ResultadoVerificacaoCertificadosPix.Indisponivel(
                    "Dados de conexão com o servidor Linux não estão completos.",
                    null);

            try
            {
                var resultadoComando = executarComando.Executar(conexao, CriarComandoVerificacao());
                int retorno = resultadoComando.CodigoRetorno;
                if (retorno == 0)
                    return ResultadoVerificacaoCertificadosPix.Conclusivo(
                        true,
                        resultadoComando.FingerprintHostSsh);
                // A missing volume and missing or empty files both count as a conclusive "not
                // present" rather than an error.
                if (retorno == CODIGO_VOLUME_NAO_EXISTE || retorno == CODIGO_ARQUIVOS_NAO_EXISTEM)
                    return ResultadoVerificacaoCertificadosPix.Conclusivo(
                        false,
                        resultadoComando.FingerprintHostSsh);
                if (retorno == CODIGO_CONFIRMACAO_FINGERPRINT_NECESSARIA)
                    return ResultadoVerificacaoCertificadosPix.Indisponivel(
                        "A chave SSH do servidor Linux precisa ser confirmada antes da consulta dos certificados PIX Itaú.",
                        resultadoComando.FingerprintHostSsh);
                // Any other status ends here, including 20 from the command when Docker or the
                // container is unavailable.
                return ResultadoVerificacaoCertificadosPix.Indisponivel(
                    "O Docker não permitiu confirmar a presença dos certificados PIX Itaú.",
                    resultadoComando.FingerprintHostSsh);
            }
            catch (Exception)
            {
                // Every exception becomes an unavailable result with no fingerprint, so callers
                // never see the exception.
                return ResultadoVerificacaoCertificadosPix.Indisponivel(
                    "Não foi possível consultar os certificados PIX Itaú no servidor Linux.",
                    null);
            }
        }

        static bool DadosConexaoValidos(DadosConexaoServidorLinux conexao)
        {
            if (conexao == null)
                return false;
            // WSL needs no credentials. SSH needs a non-blank host, user and password, and any
            // other connection type is rejected.
            if (string.Equals(conexao.TipoConexao, "WSL", StringComparison.OrdinalIgnoreCase))
                return true;

            return string.Equals(conexao.TipoConexao, "SSH", StringComparison.OrdinalIgnoreCase)
                   && !string.IsNullOrWhiteSpace(conexao.Host)
                   && !string.IsNullOrWhiteSpace(conexao.Usuario)
                   && !string.IsNullOrWhiteSpace(conexao.Senha);
        }

        static string CriarComandoVerificacao()
        {
            string certificado = Constantes.nomeCertificadoItau + ".enc";
            string chave = Constantes.nomeChaveItau + ".enc";
            // Checks run in order and each failure exits early. Docker unreachable gives 20, a
            // missing volume gives 10, and a container that is not running gives 20. test -s
            // requires each file to exist with nonzero size, and both must pass. A status of 1
            // from that test maps to 11, and any other nonzero status maps to 20.
            return
                "docker info >/dev/null 2>&1 || exit 20; " +
                "docker volume inspect enterprise_certs_volume >/dev/null 2>&1 || exit 10; " +
                "[ \"$(docker inspect -f '{{.State.Running}}' enterprise 2>/dev/null)\" = true ] || exit 20; " +
                "docker exec enterprise sh -c 'test -s /certs/" + certificado + " && test -s /certs/" + chave + "' " +
                ">/dev/null 2>&1; " +
                "codigo=$?; " +
                "if [ $codigo -eq 0 ]; then exit 0; fi; " +
                "if [ $codigo -eq 1 ]; then exit 11; fi; " +
                "exit 20";
        }
    }
}
