/*
 * Logs a user in against the intranet API by trying two endpoints in turn: the internal login
 * first, and the extranet login only if the first answers 400. Each attempt posts user and
 * password as JSON and reads the token from the reply. The internal route sets a fixed client id
 * and marks the flag true, while the extranet route takes the client id from the reply and marks
 * it false. The outcome is wrapped in a ResultadoOperacao: a failure when both attempts answer
 * 400, and a converted result when anything throws.
 */
using Flurl.Http;
using SelsaTro.Comum;
using Newtonsoft.Json;
using System;

namespace SelsaTro.QUAVOTO.CasosDeUso.Intranet {
    public class AutenticarUsuario {
        private String Url { get; set; }
        public AutenticarUsuario(string url = null) {
            // A null or empty argument falls back to the address from
            // Registros.ObterUrlApiIntranet.
            Url = !String.IsNullOrEmpty(url) ? url : Registros.ObterUrlApiIntranet();
        }

        public class ResultadoAutenticacao {
            public string Token { get; set; }
            public int OidCliente { get; set; }
            public bool UsuarioGalraro { get; set; }
        }

        public ResultadoOperacao<ResultadoAutenticacao> Autenticar(string usuario, string senha) {
            try {
                var loginIntranet = new Func<AutenticarUsuario.ResultadoAutenticacao>(() => {
                    // AllowHttpStatus(400) stops Flurl from throwing on 400, so a rejected login
                    // returns null and lets the next attempt run; other error statuses still throw
                    // and reach the catch.
                    IFlurlResponse response = (Url + "/api/usuarios/login").AllowHttpStatus(400)
                                                    .PostJsonAsync(new { usuario, senha })
                                                    .Result;
                    if (response != null && response.StatusCode == 400) {
                        return null;
                    }
                    dynamic dados = response.GetStringAsync()
                                            .Result
                                            .Pipe(x => JsonConvert.DeserializeObject(x));
                    return new ResultadoAutenticacao() {
                        Token = dados.token,
                        OidCliente = 129056,
                        UsuarioGalraro = true
                    };
                });

                var loginExtranet = new Func<AutenticarUsuario.ResultadoAutenticacao>(() => {
                    IFlurlResponse response = (Url + "/api/usuarios/loginextranet").AllowHttpStatus(400)
                                                    .PostJsonAsync(new { usuario, senha })
                                                    .Result;
                    if (response != null && response.StatusCode == 400) {
                        return null;
                    }
                    dynamic dados = response.GetStringAsync()
                                            .Result
                                            .Pipe(x => JsonConvert.DeserializeObject(x));
                    return new ResultadoAutenticacao() {
                        Token = dados.token,
                        OidCliente = dados.oidCliente,
                        UsuarioGalraro = false
                    };
                });

                var retorno = new Func<ResultadoAutenticacao>(() => {
                    // The ?? operator runs loginExtranet only when loginIntranet returned null; if
                    // both return null, retorno stays null.
                    return loginIntranet() ?? loginExtranet();
                }).Invoke();

                // A null retorno selects the failure with the message Falha de autenticacao;
                // otherwise the result is wrapped as a success.
                return new Switch<ResultadoOperacao<ResultadoAutenticacao>>()
                    .Case(retorno == null,
                        ResultadoOperacao<ResultadoAutenticacao>.Falha(new ErroSistema() { Mensagem = "Falha de autenticacao" }))
                    .Default(ResultadoOperacao<ResultadoAutenticacao>.Sucesso(retorno))
                    .Executar();
            } catch (Exception exception) {
                // Exceptions from either request, including non-400 error statuses and reply
                // parsing, become an operation result instead of propagating.
                return ObterResultadoOperacaoParaExcecao<ResultadoAutenticacao>.Obter(exception);
            }
        }
    }


}
