/*
 * Reads the basic station status from the service at the given IP address with a GET and returns
 * it deserialized, or null when the status is not OK.
 */
using SelsaTro.QUAVOTO.API;
using SelsaTro.QUAVOTO.Modelos;
using System.Net.Http;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class ObterStatusDaEstacaoBasico {
        private string url;

        public ObterStatusDaEstacaoBasico(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public StatusDaEstacaoBasico Obter() {
            string novaUrl = url + "/obterStatusDaEstacaoBasico";
            ClienteSimplesHTTP clt = new ClienteSimplesHTTP(HttpMethod.Get, novaUrl);

            StatusDaEstacaoBasico statusBasico = clt.Executa<StatusDaEstacaoBasico>();

            return statusBasico;
        }
    }
}
