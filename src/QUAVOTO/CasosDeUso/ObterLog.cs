/*
 * Reads the log from the service at the given IP address, port 9986, with a GET and returns it as
 * RespostaLog, or null on a non-OK status.
 */
using SelsaTro.QUAVOTO.API;
using SelsaTro.QUAVOTO.Modelos;
using System.Net.Http;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class ObterLog {
        private string url;

        public ObterLog(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public RespostaLog Obter() {
            string novaUrl = url + "/obterLog";
            ClienteSimplesHTTP clt = new ClienteSimplesHTTP(HttpMethod.Get, novaUrl);

            RespostaLog resposta = clt.Executa<RespostaLog>();

            return resposta;
        }
    }
}
