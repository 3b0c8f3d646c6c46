/*
 * Fetches the module versions for a client id from the intranet API, using the current token, as
 * plain text.
 */
using Flurl.Http;
using SelsaTro.QUAVOTO.API;
using Newtonsoft.Json;

namespace SelsaTro.QUAVOTO.CasosDeUso.Intranet {
    public class ObterVersoesFtpDoUsuario {
        private string url;
        public ObterVersoesFtpDoUsuario() {
            url = Registros.ObterUrlApiIntranet();
        }

        public string Obter(int oidCliente) {
            var urlRequisicao = $"{url}/api/quavoto/ObterVersoesDosModulos?oidCliente={oidCliente}";

            var conteudo = urlRequisicao
                .WithHeader("Authorization", Registros.autenticacaoAtual.token)
                .GetAsync().ReceiveString().Result;

            // Converts CRLF line endings to LF, so "a\r\nb" becomes "a\nb".
            return conteudo.Replace("\r\n", "\n");
        }
    }
}
