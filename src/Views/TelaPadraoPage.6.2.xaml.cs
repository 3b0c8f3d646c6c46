/*
 * Part of a WPF page class that holds one shared, fixed table of placeholder strings, declared
 * static so every instance reads the same array.
 */
using System.Management.Automation;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using SelsaTro.CasosDeUso;
using SelsaTro.ConexaoSsh;
using SelsaTro.Configuracoes;
using SelsaTro.DesenvolvimentoJava.Ambiente;
using SelsaTro.Elementos;
using Newtonsoft.Json;
using YamlDotNet.RepresentationModel;
using static SelsaTro.Api.ApiService;
using static SelsaTro.Windows.ZipWindow;
using static SelsaTro.Windows.VersaoDependenciaWindow;
using static SelsaTro.Configuracoes.VMRegistros;

namespace SelsaTro.Views
{
    public partial class TelaPadraoPage : Page
    {
        /// <summary>
        /// The enterprise host key appears in both hyphenated and underscored spellings, so each is
        /// its own entry. The array has ten entries, all upper case. Readonly fixes only the array
        /// reference; the elements themselves stay assignable.
        /// </summary>
        private static readonly string[] valoresNaoDefinidos = { "HOST", "HOST-ENTERPRISE", "HOST_ENTERPRISE", "HOST_MICROKAFKA", "HOST_GATEWAY", "HOST_ENTERPRISE_API_GATEWAY", "HOST_REST_API_GATEWAY", "URL_API_GATEWAY", "URL_API_REST", "URL_API_ENTERPRISE" };
    }
}
