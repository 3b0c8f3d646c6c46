/*
 * Masks secrets in the text that goes into the log package. The secrets are the values handed in
 * (the encryption password and the SSH password) plus every text the configuration holds under a
 * sensitive name (senha, token, secret, key...) at any depth, database passwords included; a number
 * counts by its text, and a password stored with CriptografiaSenha counts in clear too. Aplicar
 * replaces each occurrence, longest secret first; AplicarJson reads the JSON and masks each text
 * value, so a secret escaped in the JSON is found too. Matching has a time limit, so a
 * RegexMatchTimeoutException reaches the caller, as does a JsonException for invalid JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelsaTro.Util;

namespace SelsaTro.CasosDeUso
{
    /// <summary>
    /// Substitui nos logs as senhas informadas e os segredos do arquivo de configuração.
    /// </summary>
    internal sealed class MascararSegredosDosLogs
    {
        private const string Mascara = "********";

        private static readonly Regex NomeSensivel = new Regex(
            "SENHA|PASSWORD|PASSWD|PWD|SECRET|SEGREDO|TOKEN|KEY|CREDENTIAL|CONNECTIONSTRING",
            RegexOptions.IgnoreCase);

        /// <summary>Null when there is no secret to mask; Aplicar then returns the text as is.</summary>
        private readonly Regex segredos;

        internal MascararSegredosDosLogs(PSObject configuracoes, string[] segredos)
        {
            HashSet<string> valores = new HashSet<string>(segredos.Where(s => !string.IsNullOrEmpty(s)), StringComparer.Ordinal);
            coletar(null, configuracoes, valores);
            if (valores.Count > 0)
                this.segredos = new Regex(string.Join("|", valores.OrderByDescending(s => s.Length).Select(Regex.Escape)),
                    RegexOptions.None, TimeSpan.FromSeconds(10));
        }

        internal string Aplicar(string texto) => segredos == null || texto == null ? texto : segredos.Replace(texto, Mascara);

        internal string AplicarJson(string json)
        {
            JToken raiz;
            // Dates stay as text, so they are written back as they came.
            using (JsonTextReader leitor = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                raiz = JToken.ReadFrom(leitor);
            foreach (JValue valor in ((raiz as JContainer)?.DescendantsAndSelf() ?? new[] { raiz }).OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
                valor.Value = Aplicar((string)valor.Value);
            return raiz.ToString(Formatting.Indented);
        }

        /// <summary>
        /// Walks objects, dictionaries and lists; a text is kept when the nearest name above it is
        /// sensitive.
        /// </summary>
        private static void coletar(string nome, object valor, HashSet<string> valores)
        {
            if (valor is PSObject objeto && !(objeto.BaseObject is PSCustomObject)) valor = objeto.BaseObject;
            if (valor is int || valor is long) valor = valor.ToString();
            switch (valor)
            {
                case string texto:
                    if (nome == null || !NomeSensivel.IsMatch(nome) || string.IsNullOrWhiteSpace(texto)) break;
                    valores.Add(texto);
                    // Stored with CriptografiaSenha.Criptografar: the clear form is a secret too.
                    string claro = CriptografiaSenha.Descriptografar(texto);
                    if (!string.IsNullOrWhiteSpace(claro) && CriptografiaSenha.Criptografar(claro) == texto) valores.Add(claro);
                    break;
                case PSObject psObject:
                    foreach (PSPropertyInfo propriedade in psObject.Properties) coletar(propriedade.Name, propriedade.Value, valores);
                    break;
                case IDictionary dicionario:
                    foreach (DictionaryEntry item in dicionario) coletar(item.Key as string, item.Value, valores);
                    break;
                case IEnumerable itens:
                    foreach (object item in itens) coletar(nome, item, valores);
                    break;
            }
        }
    }
}
