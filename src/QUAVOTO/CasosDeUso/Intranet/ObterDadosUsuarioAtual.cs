/*
 * Checks whether the intranet API accepts the stored token by fetching the current user's data and
 * looking for a login.
 */
using System.Net.Http;
using Flurl.Http;
using SelsaTro.QUAVOTO.API;
using Newtonsoft.Json;

namespace SelsaTro.QUAVOTO.CasosDeUso.Intranet {
    public class ObterDadosUsuarioAtual {

        private string url;
        public ObterDadosUsuarioAtual() {
            this.url = Registros.ObterUrlApiIntranet();
        }

        /// <summary>
        /// obtém dados do usuário que estiver logado;
        /// retorna true se a autenticação estiver ok
        /// </summary>
        public bool Obter() {
            dynamic dados;
            // This blocks on .Result, and an HTTP failure surfaces as an exception rather than a
            // false return.
            var retorno = (url + "/api/usuarios/obterdadosusuarioatual")
              .WithHeader("Authorization", Registros.autenticacaoAtual.token)
              .GetStringAsync().Result;

            dados = retorno != null ? retorno.Pipe(x =>
                JsonConvert.DeserializeObject<dynamic>(x)
            ) : null;

            // True only when the parsed JSON has a non-empty login value.
            return !string.IsNullOrEmpty(dados?.login);
        }

    }
}
