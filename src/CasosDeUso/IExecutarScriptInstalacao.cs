/*
 * What the screens need from an installation run: executar starts the script with the
 * configuration, key and password, and optionally the reviewed web release and Docker versions;
 * LogEmitido carries each line the run writes and Concluido tells that it ended.
 */
using System;

namespace SelsaTro.CasosDeUso
{
    public interface IExecutarScriptInstalacao
    {
        event Action<string> LogEmitido;
        event Action Concluido;

        void executar(
            string enderecoScriptInstalacao, string enderecoArquivoConfiguracao, string enderecoChavePublica, string senha,
            string referenciaReleaseWebRevisada = null,
            string versoesDockerRevisadas = null);
    }
}
