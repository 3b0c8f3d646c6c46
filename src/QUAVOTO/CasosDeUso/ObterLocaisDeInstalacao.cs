/*
 * Reads the install locations from the service at the given IP address with a GET and deserializes
 * the JSON body into a list, which is null when the status is not OK.
 */
using SelsaTro.QUAVOTO.API;
using SelsaTro.QUAVOTO.Modelos;
using System.Collections.Generic;
using System.Net.Http;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class ObterLocaisDeInstalacao {
        private string url;

        public ObterLocaisDeInstalacao(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public List<Localizacao> Obter() {
            string novaUrl = url + "/obterLocaisDeInstalacao";
            ClienteSimplesHTTP clt = new ClienteSimplesHTTP(HttpMethod.Get, novaUrl);

            List<Localizacao> locais = clt.Executa<List<Localizacao>>();

            return locais;
        }
    }
}
