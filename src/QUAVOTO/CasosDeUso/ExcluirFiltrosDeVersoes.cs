/*
 * Sends an empty POST to excluirFiltrosDeVersoes on the service at the given IP address, port
 * 9986, and hands back the parsed reply, which is null when the status is not OK.
 */
using SelsaTro.QUAVOTO.API;
using SelsaTro.QUAVOTO.Modelos;
using System.Net.Http;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class ExcluirFiltrosDeVersoes {
        private string url;

        public ExcluirFiltrosDeVersoes(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public RespostaPadrao Excluir() {
            string novaUrl = url + "/excluirFiltrosDeVersoes";

            ClienteSimplesHTTP clt = new ClienteSimplesHTTP(HttpMethod.Post, novaUrl);

            RespostaPadrao resposta = clt.Executa<RespostaPadrao>();

            return resposta;
        }
    }
}
