/*
 * Checks whether the encrypted certificate and key files exist and are non-empty inside a Docker
 * container on the Linux server. It runs one shell script through IExecutarComandoServidorLinux
 * and maps the exit code. 0 means present. 10 or 11 means conclusively absent. 21 means the SSH
 * key must be confirmed first. Any other code, and any exception, means unavailable. The
 * fingerprint the executor saw is passed on, so the caller can show it and store it.
 */
using SelsaTro.Comum;
using System;

namespace SelsaTro.CasosDeUso
{
    public sealed class VerificarCertificadosPixNoServidorLinux
    {
        /// <summary>
        /// Exit codes written by the script from CriarComandoVerificacao; the two must stay in
        /// step.
        /// </summary>
        const int CODIGO_VOLUME_NAO_EXISTE = 10;
        const int CODIGO_ARQUIVOS_NAO_EXISTEM = 11;
        /// <summary>
        /// Must equal the value that ExecutarComandoServidorLinux returns for an unconfirmed host.
        /// </summary>
        const int CODIGO_CONFIRMACAO_FINGERPRINT_NECESSARIA = 21;

        private readonly IExecutarComandoServidorLinux executarComando;

        /// <summary>
        /// Uses the real executor; the other constructor accepts a substitute.
        /// </summary>
        public VerificarCertificadosPixNoServidorLinux()
            : this(new ExecutarComandoServidorLinux())
        {
        }

        public VerificarCertificadosPixNoServidorLinux(IExecutarComandoServidorLinux executarComando)
        {
            this.executarComando = executarComando;
        }

        public ResultadoVerificacaoCertificadosPix Verificar(DadosConexaoServidorLinux conexao)
        {
            // Incomplete data never reaches the executor and carries no fingerprint.
            if (!DadosConexaoValidos(conexao))
                return ResultadoVerificacaoCertificadosPix.Indisponivel(
                    "Dados de conexão com o servidor Linux não estão completos.",
                    null);

            try
            {
                var resultado = executarComando.Executar(conexao, CriarComandoVerificacao());
                int codigo = resultado.CodigoRetorno;
                if (codigo == 0)
                    return ResultadoVerificacaoCertificadosPix
                        .Conclusivo(true, resultado.FingerprintHostSsh);

                if (codigo == CODIGO_VOLUME_NAO_EXISTE || codigo == CODIGO_ARQUIVOS_NAO_EXISTEM)
                    return ResultadoVerificacaoCertificadosPix
                        .Conclusivo(false, resultado.FingerprintHostSsh);

                if (codigo == CODIGO_CONFIRMACAO_FINGERPRINT_NECESSARIA)
                    return ResultadoVerificacaoCertificadosPix.Indisponivel(
                        "A chave SSH do servidor Linux precisa ser confirmada antes da consulta dos certificados PIX Itaú.",
                        resultado.FingerprintHostSsh);

                return ResultadoVerificacaoCertificadosPix.Indisponivel(
                    "O Docker não permitiu confirmar a presença dos certificados PIX Itaú.",
                    resultado.FingerprintHostSsh);
            }
            catch
            {
                // Catches every failure, including timeouts and fingerprint mismatches, and in
                // that case returns no fingerprint.
                return ResultadoVerificacaoCertificadosPix.Indisponivel(
                    "Não foi possível consultar os certificados PIX Itaú no servidor Linux.",
                    null);
            }
        }

        private static bool DadosConexaoValidos(DadosConexaoServidorLinux conexao)
        {
            if (conexao == null)
                return false;
            // WSL runs locally and needs no credentials; SSH needs host, user and password to be
            // non-blank.
            if (String.Equals(conexao.TipoConexao, "WSL", StringComparison.OrdinalIgnoreCase))
                return true;
            return String.Equals(conexao.TipoConexao, "SSH", StringComparison.OrdinalIgnoreCase)
                && !String.IsNullOrWhiteSpace(conexao.Host)
                && !String.IsNullOrWhiteSpace(conexao.Usuario)
                && !String.IsNullOrWhiteSpace(conexao.Senha);
        }

        private static string CriarComandoVerificacao()
        {
            string certificado = Constantes.nomeCertificadoItau + ".enc";
            string chave = Constantes.nomeChaveItau + ".enc";
            // The steps run in order. An unreachable Docker daemon exits 20, a missing volume 10
            // and a container that is not running 20. Inside the container, test -s needs both
            // files to exist with a size above zero. An exec result of 1 becomes 11, and any other
            // non-zero result becomes 20.
            return
                "docker info >/dev/null 2>&1 || exit 20; " +
                "docker volume inspect enterprise_certs_volume >/dev/null 2>&1 || exit " + CODIGO_VOLUME_NAO_EXISTE + "; " +
                "[ \"$(docker inspect -f '{{.State.Running}}' enterprise 2>/dev/null)\" = true ] || exit 20; " +
                "docker exec enterprise sh -c 'test -s /certs/" + certificado + " && test -s /certs/" + chave + "' >/dev/null 2>&1; " +
                "codigo=$?; if [ $codigo -eq 0 ]; then exit 0; fi; if [ $codigo -eq 1 ]; then exit " + CODIGO_ARQUIVOS_NAO_EXISTEM + "; fi; exit 20";
        }
    }
}
