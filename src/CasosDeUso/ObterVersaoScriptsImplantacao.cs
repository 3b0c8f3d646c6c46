/*
 * Reads package.json in the deployment scripts folder and returns its Version with a leading v. A
 * missing file or malformed JSON reaches the caller as an exception.
 */
using SelsaTro.Modelo;
using Newtonsoft.Json;
using System;
using System.IO;

namespace SelsaTro.CasosDeUso
{
    public class ObterVersaoScriptsImplantacao
    {
        public static string Obter()
        {
            var conf = new ConfiguracoesAtualizador();
            var diretorio = conf.diretorioScriptsImplantacao();

            PackageJsonScriptsImplantacao packageJsonPayload = JsonConvert.DeserializeObject<PackageJsonScriptsImplantacao>(System.IO.File.ReadAllText(Path.Combine(diretorio, "package.json")));
            return $"v{packageJsonPayload.Version}";
        }
    }
}
