/*
 * Requests a version change of a package on the service at the given IP address by POSTing through
 * Flurl to a route built from the package name and the new version, returning the reply's sucesso
 * flag.
 */
using Flurl.Http;
using SelsaTro.QUAVOTO.Modelos;
using SelsaTro.QUAVOTO.MLib;

namespace SelsaTro.QUAVOTO.CasosDeUso {
    public class AlterarVersaoInstalada {
        private string url;

        public AlterarVersaoInstalada(string enderecoIP) {
            url = "http://" + enderecoIP + ":9986/quavoto";
        }

        public bool Alterar(string pacote, string novaVersao) {
            // The route name is atualizar followed by the package name after Utils.PascalCase.
            string atualizarPacote = "atualizar" + Utils.PascalCase(pacote);

            string novaUrl = url + "/" + atualizarPacote + "/" + novaVersao;

            RespostaPadrao resposta = novaUrl.PostAsync().ReceiveJson<RespostaPadrao>().Result;

            return resposta.sucesso;
        }
    }
}
