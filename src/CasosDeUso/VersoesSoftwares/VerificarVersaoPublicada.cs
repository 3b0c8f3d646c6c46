/*
 * Compares a component's installed version with the one published in a text file at the address
 * an appSettings key holds (http, ftp or file). An installed version that can't be read is
 * VERSAO_NAO_IDENTIFICADA and a failed download is FALHA_FTP; both are logged.
 */
using System;
using System.Configuration;
using System.Net;

namespace SelsaTro.CasosDeUso.VersoesSoftwares
{
    internal static class VerificarVersaoPublicada
    {
        /// <summary>
        /// "obterVersaoInstalada": versão instalada, com ou sem o "v" inicial. <para/>
        /// "chaveEndereco": chave do App.config com o endereço do arquivo da versão publicada.
        /// </summary>
        internal static RespostaVerificacaoVersaoSoftware Verificar(string componente, Func<string> obterVersaoInstalada, string chaveEndereco)
        {
            Version instalada;
            try
            {
                instalada = lerVersao(obterVersaoInstalada().TrimStart('v'));
            }
            catch (Exception ex)
            {
                GravarLog.LogToFile($"Versão instalada do {componente} não identificada. " + ObterStackTraceCompleta.Obter(ex));
                return RespostaVerificacaoVersaoSoftware.VERSAO_NAO_IDENTIFICADA;
            }

            string publicada;
            try
            {
                using (var cliente = new WebClient())
                {
                    publicada = cliente.DownloadString(ConfigurationManager.AppSettings.Get(chaveEndereco));
                }
            }
            catch (Exception ex)
            {
                GravarLog.LogToFile($"Falha ao baixar a versão publicada do {componente}. " + ObterStackTraceCompleta.Obter(ex));
                return RespostaVerificacaoVersaoSoftware.FALHA_FTP;
            }

            return instalada < lerVersao(publicada.Trim().TrimStart('v'))
                ? RespostaVerificacaoVersaoSoftware.VERSAO_DESATUALIZADA
                : RespostaVerificacaoVersaoSoftware.VERSAO_ATUALIZADA;
        }

        /// <summary>As partes que faltam contam como 0: 1.2.0 é igual a 1.2.0.0.</summary>
        private static Version lerVersao(string texto)
        {
            Version versao = Version.Parse(texto);
            return new Version(versao.Major, versao.Minor, Math.Max(versao.Build, 0), Math.Max(versao.Revision, 0));
        }
    }
}
