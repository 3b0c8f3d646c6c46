/*
 * Fetches the release notes for a package version from the intranet API and decodes them from
 * Base64.
 */
using System.Net.Http;
using SelsaTro.QUAVOTO.API;
using SelsaTro.QUAVOTO.MLib;
using Newtonsoft.Json;

namespace SelsaTro.QUAVOTO.CasosDeUso.Intranet {
    public class ObterNotasDaVersao {

        private string url;
        public ObterNotasDaVersao() {
            this.url = Registros.ObterUrlApiIntranet();
        }

        /// <summary>
        /// obtém documento markdown em base 64 que descreve as mudanças da
        /// versão informada
        /// </summary>
        public string Obter(string pacote, string versao) {
            var urlRequisicao = url + $"/api/quavoto/obternotasdaversao?pacote={pacote}&versao={versao}";
            // Unlike the other intranet calls shown, this request sets no Authorization header.
            var retornoHTTP = new ClienteSimplesHTTP(HttpMethod.Get, urlRequisicao, null);
            // Executa<string> reads the response as a string, and Utils.Base64Decode turns it into
            // the markdown text.
            return Utils.Base64Decode(retornoHTTP.Executa<string>());
        }
    }
}
