/*
 * Sends an empty POST to cancelarTarefa on the service at the given IP address, port 9986, and
 * returns the parsed reply, or null when the status is not OK.
 */
using SelsaTro.QUAVOTO.API;
using SelsaTro.QUAVOTO.Modelos;
using System.Net.Http;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    class CancelarTarefa {
        private string url;

        public CancelarTarefa(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public RespostaPadrao Cancelar() {
            string novaUrl = url + "/cancelarTarefa";

            ClienteSimplesHTTP clt = new ClienteSimplesHTTP(HttpMethod.Post, novaUrl);

            RespostaPadrao resposta = clt.Executa<RespostaPadrao>();

            return resposta;
        }
    }
}
