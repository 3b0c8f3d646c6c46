/*
 * Reads the full station status from the service at the given IP address, port 9986, with a GET
 * and returns it deserialized, or null when the status is not OK.
 */
using SelsaTro.QUAVOTO.API;
using SelsaTro.QUAVOTO.Modelos;
using System.Net.Http;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class ObterStatusDaEstacaoCompleto {
        private string url;

        public ObterStatusDaEstacaoCompleto(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public StatusDaEstacaoCompleto Obter() {
            string novaUrl = url + "/obterStatusDaEstacaoCompleto";
            ClienteSimplesHTTP clt = new ClienteSimplesHTTP(HttpMethod.Get, novaUrl);

            StatusDaEstacaoCompleto statusCompleto = clt.Executa<StatusDaEstacaoCompleto>();

            return statusCompleto;
        }
    }
}
