/*
 * Posts the list of install locations as a JSON body to the service at the given IP address and
 * returns the parsed reply, or null when the status is not OK.
 */
using SelsaTro.QUAVOTO.API;
using SelsaTro.QUAVOTO.Modelos;
using System.Collections.Generic;
using System.Net.Http;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class RegistrarLocaisDeInstalacao {
        private string url;

        public RegistrarLocaisDeInstalacao(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public RespostaPadrao Registrar(List<Localizacao> locais) {
            string novaUrl = url + "/registrarLocaisDeInstalacao";

            var clt = new ClienteSimplesHTTP(HttpMethod.Post, novaUrl);
            // Assigning Body serializes the list at once, so later changes to the list are not
            // sent.
            clt.Body = locais;
            RespostaPadrao resposta = clt.Executa<RespostaPadrao>();

            return resposta;
        }
    }
}
