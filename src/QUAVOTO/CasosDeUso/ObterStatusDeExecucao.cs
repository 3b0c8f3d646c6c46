/*
 * Reads the execution status from the service at the given IP address with a GET; ObterCompleto
 * returns the whole reply, and Obter extracts only its status_de_execucao.
 */
using SelsaTro.QUAVOTO.API;
using SelsaTro.QUAVOTO.Modelos;
using System.Net.Http;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class ObterStatusDeExecucao {
        private string url;

        public ObterStatusDeExecucao(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public StatusDeExecucao Obter() {
            // ObterCompleto returns null on a non-OK status, and reading status_de_execucao from
            // null then throws NullReferenceException.
            return ObterCompleto().status_de_execucao;
        }

        public RespostaPadrao ObterCompleto() {
            string novaUrl = url + "/obterStatusDeExecucao";

            ClienteSimplesHTTP clt = new ClienteSimplesHTTP(HttpMethod.Get, novaUrl);

            RespostaPadrao resposta = clt.Executa<RespostaPadrao>();


            return resposta;
        }


    }
}
