/*
 * Posts the version filters held in Registros.versoesFTPCliente, Base64-encoded and sent with the
 * text content type, to the service at the given IP address, and returns the parsed reply or null.
 */
using SelsaTro.QUAVOTO.API;
using SelsaTro.QUAVOTO.Modelos;
using System.Net.Http;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class RegistrarFiltrosDeVersoes {
        private string url;

        public RegistrarFiltrosDeVersoes(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public RespostaPadrao Registrar() {
            string novaUrl = url + "/registrarFiltrosDeVersoes";

            var clt = new ClienteSimplesHTTP(HttpMethod.Post, novaUrl);
            // Body serializes the Base64 string to JSON, so it travels wrapped in quotes even with
            // the text content type.
            clt.Body = MLib.Utils.Base64Encode(Registros.versoesFTPCliente);
            clt.Content = Conteudo.TEXTO;
            RespostaPadrao resposta = clt.Executa<RespostaPadrao>();

            return resposta;
        }
    }
}
