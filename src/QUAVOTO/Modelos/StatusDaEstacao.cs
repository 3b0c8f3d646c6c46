/*
 * Models what a station reports: StatusDaEstacaoBasico carries identity, versions and flags, and
 * StatusDaEstacaoCompleto adds an inventory of Localizacao entries, each a root PastaDeInstalacao
 * with subdirectories that list installed systems and their versions. Estacao walks this tree to
 * offer root and subdirectory choices and to find a package's installed version.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace SelsaTro.QUAVOTO.Modelos
{
    /// <summary>
    /// Modelo dos dados básicos de uma estação
    /// </summary>
    public class StatusDaEstacaoBasico
    {
        /// <summary>
        /// Order values fix the key order when written to YAML.
        /// </summary>
        [YamlMember(Order = 1)]
        public string nome_da_estacao { get; set; }
        [YamlMember(Order = 2)]
        public string enderecos_ipv4 { get; set; }
        [YamlMember(Order = 3)]
        public string endereco_preferencial_ipv4 { get; set; }
        [YamlMember(Order = 4)]
        public string versao_do_quavoto { get; set; }
        /// <summary>
        /// Numeric version counters, unlike versao_do_quavoto, which is a string.
        /// </summary>
        [YamlMember(Order = 5)]
        public Int32 versao_pacotes_mu { get; set; }
        [YamlMember(Order = 6)]
        public Int32 versao_programas { get; set; }
        [YamlMember(Order = 7)]
        public Int32 versao_runtime { get; set; }
        [YamlMember(Order = 8)]
        public bool usando_catalogo_fixo { get; set; }
        [YamlMember(Order = 9)]
        public bool usando_filtros_de_pacotes { get; set; }
        [YamlMember(Order = 10)]
        public bool servico_ts_ativo { get; set; }
    }

    /// <summary>
    /// Modelo para uas informações de um sistema local instalado
    /// Usado dentro da PastaDeInstalacao
    /// </summary>
    public class SistemaLocal
    {
        public string sistema { get; set; }
        /// <summary>
        /// Read by Estacao as the installed version recorded on a new task.
        /// </summary>
        public string versao { get; set; }
    }

    /// <summary>
    /// Modelo para uma pasta de instalação e seu inventario de sitemas
    /// Usado em cada raiz e em cada subdiretório
    /// </summary>
    public class PastaDeInstalacao
    {
        public string nome { get; set; }
        /// <summary>
        /// Searched by sistema matching a package name.
        /// </summary>
        public List<SistemaLocal> sistemas { get; set; }
    }

    /// <summary>
    /// Modelo para uma localização onde sistemas estão instalados
    /// Usado no catalogo lógico de instalações
    /// </summary>
    public class Localizacao
    {
        /// <summary>
        /// The root's nome is what Estacao lists as a root choice and matches against
        /// RaizSelecionada.
        /// </summary>
        [YamlMember(Order = 1)]
        public PastaDeInstalacao raiz { get; set; }
        [YamlMember(Order = 2)]
        public List<PastaDeInstalacao> subdiretorios { get; set; }
    }

    /// <summary>
    /// Modelo dos dados das estações
    /// </summary>
    public class StatusDaEstacaoCompleto : StatusDaEstacaoBasico
    {
        [YamlMember(Order = 11)]
        public List<Localizacao> instalacoes { get; set; }
    }
}
