/*
 * Asks the service at the given IP address to refresh its local catalog, sending the version of
 * the package list held in Registros.pacotesMU, and returns the parsed reply, or null on a non-OK
 * status.
 */
using SelsaTro.QUAVOTO.API;
using SelsaTro.QUAVOTO.Modelos;
using System.Net.Http;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class AtualizarCatalogoLocal {
        private string url;

        public AtualizarCatalogoLocal(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public RespostaPadrao Atualizar() {
            // Registros.pacotesMU must already be loaded, since its versao is read directly.
            string novaUrl = url + "/atualizarCatalogoLocal?versaoPacote=" + Registros.pacotesMU.versao;

            ClienteSimplesHTTP clt = new ClienteSimplesHTTP(HttpMethod.Post, novaUrl);

            RespostaPadrao resposta = clt.Executa<RespostaPadrao>();

            return resposta;
        }
    }
}
