/*
 * Describes a station's task script: RoteiroDeTarefas names the station by name and IP and holds a
 * list of TarefaConfigurada, each giving package, root, subdirectory, action and an optional
 * target version. Both types keep a parameterless constructor for serializers and a filled-in one
 * for building scripts in code.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace SelsaTro.QUAVOTO.Modelos
{
    /// <summary>
    /// Controle de tarefas a serem executadas em cada estação
    /// </summary>
    public class TarefaConfigurada
    {
        public string pacote { get; set; }
        public string localizacao { get; set; }
        public string subdiretorio { get; set; }
        public AcaoQUAVOTO acao { get; set; }

        public string nova_versao { get; set; } // só é usado se acao for alterar e indicar para qual versão deseja alterar

        /// <summary>
        /// Construtor padrão necessário para o serializador
        /// </summary>
        public TarefaConfigurada() { }

        /// <summary>
        /// Utilize este construtor para criar rapidamente um item de trabalho
        /// </summary>
        /// <param name="Pacote"></param>
        /// <param name="Localizacao"></param>
        /// <param name="Subdiretorio"></param>
        /// <param name="Acao"></param>
        /// <param name="NovaVersao"></param>
        public TarefaConfigurada(string Pacote, string Localizacao, string Subdiretorio, AcaoQUAVOTO Acao, string NovaVersao)
        {
            this.pacote = Pacote;
            this.localizacao = Localizacao;
            this.subdiretorio = Subdiretorio;
            this.acao = Acao;
            this.nova_versao = NovaVersao;
        }
    }

    /// <summary>
    /// Roteiro é um catalogo de tarefas configurada para uma estação
    /// </summary>
    public class RoteiroDeTarefas
    {
        /// <summary>
        /// Station name and IP identify which station the tasks are meant for.
        /// </summary>
        public string nome_estacao { get; set; }
        public string endereco_ip { get; set; }

        /// <summary>
        /// The parameterless constructor leaves this null until a deserializer fills it; the
        /// two-argument one starts it empty.
        /// </summary>
        public List<TarefaConfigurada> tarefas { get; set; }

        /// <summary>
        /// Construtor padrão necessário para o serializador
        /// </summary>
        public RoteiroDeTarefas() { }

        /// <summary>
        /// Utilize para criar o roteiro vazio, já pronto para receber Tarefa Configaradas
        /// </summary>
        /// <param name="NomeDaEstacao"></param>
        /// <param name="EnderecoIP"></param>
        public RoteiroDeTarefas(string NomeDaEstacao, string EnderecoIP)
        {
            this.nome_estacao = NomeDaEstacao;
            this.endereco_ip = EnderecoIP;
            // Starting with an empty list lets callers add TarefaConfigurada at once without a
            // null check.
            this.tarefas = new List<TarefaConfigurada>();
        }
    }
}
