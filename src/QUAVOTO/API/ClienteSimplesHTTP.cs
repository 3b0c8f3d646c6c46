/*
 * Wraps one HTTP call. The constructor fixes the method, the URL and an optional key. The Body
 * setter serializes any object to JSON text, and Request builds the message with fixed headers,
 * attaching that text only for POST or PUT. Executa sends the message synchronously and turns the
 * reply into T. Body and Content must be set before Executa, because the request is only built
 * inside it. A non-OK status is logged and yields default(T), so callers asking for reference
 * types get null.
 */
using SelsaTro.CasosDeUso;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace SelsaTro.QUAVOTO.API {
    public class ClienteSimplesHTTP {
        private readonly HttpMethod metodo;
        private readonly string url;
        private string _body;
        private string token;

        private Conteudo _content;

        /// <summary>
        /// Serializes on assignment, so the getter returns JSON text rather than the assigned
        /// object; assigning the string abc stores it quoted, as "abc".
        /// </summary>
        public object Body {
            get => _body;
            set {
                _body = JsonConvert.SerializeObject(value);
            }
        }

        public Conteudo Content {
            get {
                return _content;
            }
            set {
                _content = value;
            }
        }

        public ClienteSimplesHTTP(HttpMethod metodo, string url, string token = null) {
            this.metodo = metodo;
            this.url = url;
            this.token = token;
            // JSON is the default media type; callers switch to TEXTO after construction when they
            // need it.
            _content = Conteudo.JSON;
        }

        /// <summary>
        /// Obter a request. A mesma pode ser customizada antes de executar.
        /// Ex.:
        /// var request = Request();
        /// request.Headers..
        /// </summary> 
        private HttpRequestMessage Request() {
            HttpRequestMessage request = new HttpRequestMessage(metodo, url);

            request.Headers.Add("cache-control", "no-cache");
            request.Headers.Add("Accept", "application/json");

            // Other methods such as GET never carry a body, even when Body was set.
            if (metodo == HttpMethod.Post || metodo == HttpMethod.Put) {
                if (_body != null) {
                    // Any Content value other than JSON sends the body as application/text.
                    String tipoDeConteudo = Content == Conteudo.JSON ? "application/json" : "application/text";
                    request.Content = new StringContent(_body, Encoding.UTF8, tipoDeConteudo);
                }
            }
            return request;
        }

        public T Executa<T>() {
            HttpClientHandler handler = new HttpClientHandler();

            using (var httpClient = new HttpClient(handler)) {
                HttpRequestMessage request = Request();
                ///Todo requests para qualquer servidor para o muUPAPI devem ter este cabecalho!
                if (token != null) {
                    // The key goes on the client's default headers rather than on the request
                    // message, and is added only when a token was passed.
                    httpClient.DefaultRequestHeaders.Add("ApiKey", token);
                }

                HttpResponseMessage response = httpClient.SendAsync(request).Result;

                var jsonString = response.Content.ReadAsStringAsync().Result;

                if (response.StatusCode == HttpStatusCode.OK) {
                    // An empty OK body or a string target skips JSON parsing and is converted with
                    // ChangeType, so Executa<string> returns the body text as is.
                    if (jsonString != "" && typeof(T) != typeof(string)) {
                        JsonSerializer serializer = new JsonSerializer();

                        using (StringReader stringReader = new StringReader(jsonString))
                        using (JsonTextReader jsonTextReader = new JsonTextReader(stringReader)) {
                            T resposta = serializer.Deserialize<T>(jsonTextReader);
                            return resposta;
                        }
                    } else {
                        return (T)Convert.ChangeType(jsonString, typeof(T));
                    }
                } else {
                    GravarLog.LogToFile($"Erro na chamada de API: {response.StatusCode} - {response.ReasonPhrase}");

                    GravarLog.LogToFile($"stack: {Environment.StackTrace}");

                    // default(T) is null for reference types, which is why callers test the result
                    // for null.
                    return default(T);
                }
            }
        } //Executa
    }
}
