/*
 * Holds one catalogued station, its reported status and an in-memory task list keyed by the root
 * and subdirectory the user has selected. The UI sets RaizSelecionada and SubdiretorioSelecionado,
 * reads choices from ObterLocalizacoesRaiz and ObterLocalizacaoSubdiretorios, then calls Tarefa per
 * package to find or create a TarefaQUAVOTO carrying the installed version looked up in the
 * status inventory. TarefasQUAVOTO later reads ObterListaDeTarefasPendentes to decide what each
 * station runs.
 */
using SelsaTro.QUAVOTO.MLib;
using YamlDotNet.Serialization;
using Newtonsoft.Json;
using System.Collections.Generic;
using Flurl.Http;
using YamlDotNet.Serialization.NamingConventions;
using System.Windows;

namespace SelsaTro.QUAVOTO.Modelos
{
    /// <summary>
    /// Modelo com os dados das estações catalogadas no Catálogo do QUAVOTO
    /// </summary>
    public class Estacao
    {
        /// <summary>
        /// The Order values put the address before the status when written to YAML.
        /// </summary>
        [YamlMember(Order = 1)]
        public string enderecoIP { get; set; }
        [YamlMember(Order = 2)]
        public StatusDaEstacaoCompleto status { get; set; }

        /// <summary>
        /// Excluded from YAML and JSON, so tasks live only in memory; null until Tarefa first runs.
        /// </summary>
        [YamlIgnore]
        [JsonIgnore]
        public List<TarefaQUAVOTO> tarefas;

        public bool PossuiTSAtivo()
        {
            // A missing status counts as no active TS service.
            return status?.servico_ts_ativo ?? false;
        }

        public string ObterNome()
        {
            // Requires status to be set.
            return status.nome_da_estacao;
        }

        /// <summary>
        /// The current selection; it keys both task lookup and version lookup, so set it before
        /// calling Tarefa.
        /// </summary>
        public string RaizSelecionada { get; set; }
        public string SubdiretorioSelecionado { get; set; }
        

        // metodos helper
        public bool HaTarefasPendentes()
        {
            if (tarefas != null)
            {
                foreach (TarefaQUAVOTO tarefa in tarefas)
                {
                    if (tarefa.Pendente) return true;
                }
            }
            return false;
        }

        public List<string> ObterLocalizacoesRaiz()
        {
            List<string> locais = new List<string>();
            // atualmente o sistema adiciona um elemento com a raiz do caminho
            // mas como o nome é o mesmo da chave, faremos assim
            foreach (Localizacao l in status.instalacoes)
            {
                // One entry per Localizacao, taken from its root folder's name.
                locais.Add(l.raiz.nome);
            }
            return locais;
        }

        public List<string> ObterLocalizacaoSubdiretorios()
        {
            List<string> locais = new List<string>();
            // The list always starts with an empty entry, even when no root matches
            // RaizSelecionada.
            locais.Add("");

            Localizacao l = status.instalacoes.Find(x => x.raiz.nome == RaizSelecionada);
            if (l != null)
            {
                foreach (PastaDeInstalacao pi in l.subdiretorios)
                {
                    locais.Add(pi.nome);
                }
            }
            return locais;
        }

        public List<TarefaQUAVOTO> ObterListaDeTarefasPendentes()
        {
            List<TarefaQUAVOTO> lista = new List<TarefaQUAVOTO>();
            if (tarefas != null)
            {
                foreach (TarefaQUAVOTO tarefa in tarefas)
                {
                    if (tarefa.Pendente)
                    {
                        // Pending tasks of other actions are always kept; INSTALAR and ALTERAR are
                        // kept only with a target version, so a pending INSTALAR whose NovaVersao
                        // is "" is left out.
                        if ((tarefa.Acao != AcaoQUAVOTO.INSTALAR && tarefa.Acao != AcaoQUAVOTO.ALTERAR) ||
                            (tarefa.NovaVersao != null && tarefa.NovaVersao != ""))
                        {
                            lista.Add(tarefa);
                        }
                        
                    }                    
                }
            }
            return lista;
        }

        /// <summary>
        /// Passo a passo da busca da versão do pacote para recuperar posteriormente.
        /// Não é conveniente ir buscar a informação na hora de recuperar a tarefa.
        /// </summary>
        /// <param name="pacote">O nome do pacote para pesquisa e obtenção do número da versão</param>
        /// <returns>A versão do pacote. Pode ser null se não houve obtenção do inventário.</returns>
        private string ObterVersaoDoPacote(string pacote)
        {
            // Walks root by name, then subdirectory, then system by package name; a miss at any
            // level gives null.
            Localizacao l = status.instalacoes.Find(x => x.raiz.nome == RaizSelecionada);
            if (l != null)
            {
                PastaDeInstalacao p = l.subdiretorios.Find(x => x.nome == SubdiretorioSelecionado);

                if (p != null)
                {
                    SistemaLocal sl = p.sistemas.Find(x => x.sistema == pacote);
                    if (sl != null)
                    {
                        return sl.versao;
                    }
                }
            }
            return null;
        }


        //método privado para auxiliar na obtenção da listaDetarefas
        private void InicializaTarefas()
        {
            // Created on first use so Tarefa and AdicionaTarefa can always add to the list.
            if (tarefas == null)
            {
                tarefas = new List<TarefaQUAVOTO>();
            }
        }

        private TarefaQUAVOTO AdicionaTarefa(string pacote)
        {
            // A task is created only with a root other than "" and a non-null package; otherwise
            // null is returned and nothing is added.
            if (RaizSelecionada != "" && pacote != null)
            {
                TarefaQUAVOTO t = new TarefaQUAVOTO(
                    this.ObterNome(),
                    RaizSelecionada,
                    SubdiretorioSelecionado,
                    pacote,
                    ObterVersaoDoPacote(pacote)
                    );
                // Stored so a later Tarefa call with the same key returns this same object.
                tarefas.Add(t);
                return t;
            }
            return null;
        }

        // retorno a ser usado nos eventos da lista
        public TarefaQUAVOTO Tarefa(string pacote)
        {
            //se não há lista inicializa
            InicializaTarefas();
            // obtenho a tarefa
            TarefaQUAVOTO t = tarefas.Find(x => x.Pacote == pacote
                                                && x.Estacao == ObterNome()
                                                && x.Localizacao == RaizSelecionada
                                                && x.Subdiretorio == SubdiretorioSelecionado
                                                );
            // se não achar a tarefa crie e adiciona ao catalogo
            if (t!=null)//jah existe
            {
                // Matching needs package, station name, root and subdirectory to agree, so the
                // same package under another folder gets its own task.
                return t;
            }
            else // fora
            {
                // Can return null, as AdicionaTarefa does without a root or package.
                return AdicionaTarefa(pacote);
            }
        }        
    }
}
