/*
 * Asks the service at the given IP address, port 9986, to change its install location by POSTing
 * the location as a query parameter through Flurl, and returns the sucesso flag of the JSON reply.
 */
using Flurl.Http;
using SelsaTro.QUAVOTO.Modelos;
using Newtonsoft.Json;
using System.Web;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class AlterarLocalDeInstalacao {
        private string url;

        public AlterarLocalDeInstalacao(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public bool Alterar(string novoLocal) {
            // UrlEncode keeps spaces and symbols in the location from breaking the query string.
            string novaUrl = url + "/alterarLocalDeInstalacao?local=" + HttpUtility.UrlEncode(novoLocal);

            string retorno = novaUrl.PostAsync().ReceiveString().Result;

            RespostaPadrao resposta = JsonConvert.DeserializeObject<RespostaPadrao>(retorno);

            return resposta.sucesso;
        }
    }
}
