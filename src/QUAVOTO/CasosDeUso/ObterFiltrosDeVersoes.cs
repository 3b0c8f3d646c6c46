/*
 * Fetches the version filters from the service at the given IP address with a GET, takes the body
 * as raw text and decodes it from Base64; a null from a failed call and an empty body are returned
 * unchanged.
 */
using SelsaTro.QUAVOTO.API;
using System.Net.Http;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class ObterFiltrosDeVersoes {
        private string url;

        public ObterFiltrosDeVersoes(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public string Obter() {
            string novaUrl = url + "/obterFiltrosDeVersoes";
            ClienteSimplesHTTP clt = new ClienteSimplesHTTP(HttpMethod.Get, novaUrl);

            string versoes = clt.Executa<string>();

            if (versoes != null && versoes.Length > 0) {
                versoes = MLib.Utils.Base64Decode(versoes);
            }

            return versoes;
        }
    }
}
