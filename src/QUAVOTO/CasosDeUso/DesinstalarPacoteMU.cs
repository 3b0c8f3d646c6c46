/*
 * Asks the service at the given IP address to uninstall a package by sending a body-less POST to a
 * route named desinstalar plus the package name after Utils.PascalCase.
 */
using SelsaTro.QUAVOTO.API;
using SelsaTro.QUAVOTO.Modelos;
using SelsaTro.QUAVOTO.MLib;
using System.Net.Http;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class DesinstalarPacoteMU {
        private string url;

        public DesinstalarPacoteMU(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public bool Desinstalar(string pacote) {
            string desinstalarPacote = "desinstalar" + Utils.PascalCase(pacote);
            string novaUrl = url + "/" + desinstalarPacote;

            ClienteSimplesHTTP clt = new ClienteSimplesHTTP(HttpMethod.Post, novaUrl);

            RespostaPadrao resposta = clt.Executa<RespostaPadrao>();

            // A null reply from a failed status and a reply with sucesso false both give false.
            return resposta != null && resposta.sucesso;
        }
    }
}
