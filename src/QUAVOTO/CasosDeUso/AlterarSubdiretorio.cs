/*
 * POSTs the new subdirectory, URL-encoded in the query, to the service at the given IP address,
 * port 9986, and returns true only when a reply arrived with sucesso set.
 */
using SelsaTro.QUAVOTO.API;
using SelsaTro.QUAVOTO.Modelos;
using System.Net.Http;
using System.Web;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class AlterarSubdiretorio {
        private string url;

        public AlterarSubdiretorio(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public bool Alterar(string novoLocal) {
            string novaUrl = url + "/alterarSubdiretorio?local=" + HttpUtility.UrlEncode(novoLocal);

            ClienteSimplesHTTP clt = new ClienteSimplesHTTP(HttpMethod.Post, novaUrl);

            RespostaPadrao resposta = clt.Executa<RespostaPadrao>();

            // Executa returns null on a non-OK status, so that case also counts as failure.
            return resposta != null && resposta.sucesso;
        }
    }
}
