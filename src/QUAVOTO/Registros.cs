/*
 * Keeps the updater's local state as static, lazily loaded caches backed by files in a working
 * folder under PROGRAMDATA: the saved sign-in as JSON, the FTP version text, the package list as
 * YAML, and one catalogue folder per workstation that holds its station YAML and task script.
 * Getters read a file the first time their backing field is null, and setters write through to
 * disk, so memory and file stay in step. ObterEstacoes caches the stations that CarregaEstacoes
 * reads, and SalvaEstacao writes them back one at a time. Tarefa lookups go through the selected
 * station, estacaoSelecionada, and the two Atualizado flags record that a value was written during
 * this run.
 */
using SelsaTro.QUAVOTO.Modelos;
using System;
using System.Collections.Generic;
using System.IO;
using System.Configuration;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace SelsaTro.QUAVOTO
{
    public static class Registros
    {
        private static readonly string DIR_TRABALHO = Environment.GetEnvironmentVariable("PROGRAMDATA")+"\\QUAVOTO";
        private static readonly string DIR_LOG = DIR_TRABALHO + "\\Log";
        /// <summary>
        /// Each station gets its own subfolder here, named after the station, holding
        /// ARQUIVO_ESTACAO and ARQUIVO_TAREFAS; CarregaEstacoes treats every subfolder as a
        /// station.
        /// </summary>
        private static readonly string DIR_CATALOGO = DIR_TRABALHO + "\\Catalogo";
        private static readonly string ARQUIVO_LOG = DIR_LOG + "\\cliente-quavoto.log";
        private static readonly string ARQUIVO_CONFIGURACOES = DIR_TRABALHO+ "\\cliente-quavoto-config.yaml";
        private static readonly string ARQUIVO_AUTENTICACAO = DIR_TRABALHO + "\\autenticacao.json";
        private static readonly string ARQUIVO_VERSOES_FTP_CLIENTE = DIR_TRABALHO + "\\versoes-ftp-cliente.txt";
        public static readonly string ARQUIVO_PACOTES_MU = DIR_TRABALHO + "\\cliente-quavoto-pacotes-mu.yaml";
        /// <summary>
        /// Caches filled on first use; null means not yet read, so the getters below go to disk.
        /// </summary>
        private static List<Estacao> _estacoes = null;
        private static RespostaAutenticacaoIntranet _autenticacaoAtual = null;
        private static string _versoesFTPCliente = null;
        /// <summary>
        /// Set only by the versoesFTPCliente setter and by SalvaPacotesMU, and never reset here, so
        /// once true they stay true until the process ends.
        /// </summary>
        private static bool _versoesFtpAtualizado = false;
        private static bool _pacotesMUAtualizado = false;



        public const string URL_PACOTES_MU = "http://download.updates.example/quavoto/pacotes_mu.yaml";
        /// <summary>
        /// Read from the application's config file on every call; the result is null when the
        /// urlApiIntranet key is missing.
        /// </summary>
        public static string ObterUrlApiIntranet()
        {
            return ConfigurationManager.AppSettings.Get("urlApiIntranet");
        }
        public const string ARQUIVO_ESTACAO = "quavoto-estacao.yaml";
        public const string ARQUIVO_TAREFAS = "quavoto-roteiro.yaml";
        /// <summary>
        /// Station that Tarefa delegates to; while it is null, Tarefa returns null for any package.
        /// </summary>
        public static Estacao estacaoSelecionada = null;
        public const int LIMITE_DE_VERSOES_DO_FTP = Int32.MaxValue;
        public static PacotesMU pacotesMU;



        #region Autenticacao
        /// <summary>
        /// Goes through the autenticacaoAtual getter, so an existing autenticacao.json alone counts
        /// as signed in, even on the first access after start.
        /// </summary>
        public static bool autenticadoNaIntranet
        {
            get { return autenticacaoAtual != null; }
        }
        public static RespostaAutenticacaoIntranet autenticacaoAtual
        {
            get
            {
                // Lazy load: while nothing is cached and no file exists, every access checks the
                // disk again and keeps returning null.
                if (_autenticacaoAtual == null)
                {
                    _autenticacaoAtual = AutenticacaoAtual();
                }
                return _autenticacaoAtual;
            }
            set
            {
                _autenticacaoAtual = value;
                // Assigning an answer writes it to disk at once; assigning null signs out by
                // removing the file, so the next start also finds no sign-in.
                if (value != null)
                {
                    SalvaAutenticacao(value);
                }
                else
                {
                    if (File.Exists(ARQUIVO_AUTENTICACAO))
                    {
                        File.Delete(ARQUIVO_AUTENTICACAO);
                    }
                }
            }
        }
        #endregion

        public static List<Estacao> ObterEstacoes(bool limparCache = false)
        {
            // The single | evaluates both sides, and the list is reloaded when the cache is null,
            // when it is empty or when limparCache is true. So after ExcluiEstacoes empties it,
            // the next call reads the catalogue from disk again.
            if ((_estacoes == null || _estacoes.Count == 0) | limparCache)
            {
                _estacoes = CarregaEstacoes();
            }
            return _estacoes;
        }
        public static string versoesFTPCliente
        {
            get
            {
                // A missing file leaves the field null, so the property returns null and tries the
                // read again on the next access.
                if (_versoesFTPCliente == null)
                {
                    if (File.Exists(ARQUIVO_VERSOES_FTP_CLIENTE))
                    {
                        _versoesFTPCliente = File.ReadAllText(ARQUIVO_VERSOES_FTP_CLIENTE);
                    }
                    return _versoesFTPCliente;
                }
                else
                {
                    return _versoesFTPCliente;
                }
            }
            set
            {
                // Writes only when the text changes; setting the same value again neither touches
                // the file nor raises the flag.
                if (_versoesFTPCliente != value)
                {
                    _versoesFtpAtualizado = true;
                    _versoesFTPCliente = value;
                    File.WriteAllText(ARQUIVO_VERSOES_FTP_CLIENTE, _versoesFTPCliente);
                }
            }
        }
        public static bool versoesFtpAtualizado
        {
            get
            {
                return _versoesFtpAtualizado;
            }
        }
        public static bool pacotesMUAtualizado
        {
            get
            {
                return _pacotesMUAtualizado;
            }
        }
        private static void InicializaDiretorioDeTrabalho()
        {
            if (!Directory.Exists(DIR_TRABALHO))
            {
                Directory.CreateDirectory(DIR_TRABALHO);
            }
        }
        #region Atalizacao
        private static void SalvaAutenticacao(RespostaAutenticacaoIntranet resposta)
        {
            // Creates the working folder first, so the write also works on a machine where the
            // folder does not exist yet.
            InicializaDiretorioDeTrabalho();
            File.WriteAllText(ARQUIVO_AUTENTICACAO, Newtonsoft.Json.JsonConvert.SerializeObject(resposta));
        }
        private static RespostaAutenticacaoIntranet AutenticacaoAtual()
        {
            RespostaAutenticacaoIntranet resposta;
            // No file means no saved sign-in, and the method returns null; content that does not
            // deserialize as JSON lets the exception reach the autenticacaoAtual getter.
            if (File.Exists(ARQUIVO_AUTENTICACAO))
            {
                using (StreamReader file = File.OpenText(ARQUIVO_AUTENTICACAO))
                {
                    Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                    resposta = (RespostaAutenticacaoIntranet)serializer.Deserialize(file, typeof(RespostaAutenticacaoIntranet));
                }
            }
            else
            {
                return null;
            }
            return resposta;
        }
        #endregion
        #region Estações

        public static TarefaQUAVOTO Tarefa(string pacote)
        {
            if (estacaoSelecionada != null)
            {
                return estacaoSelecionada.Tarefa(pacote);
            }
            return null;
        }
        /// <summary>
        /// Builds the catalogue folder path from a bare name, e.g. "PC01" gives DIR_CATALOGO\PC01;
        /// the folder is not created here.
        /// </summary>
        public static string DirEstacao(string estacao)
        {
            return DIR_CATALOGO + "\\" + estacao;
        }
        public static string DirEstacao(Estacao estacao)
        {
            // The folder name comes from status.nome_da_estacao, so a station whose status is null
            // throws here.
            return DirEstacao(estacao.status.nome_da_estacao);
        }
        public static void SalvaEstacoes(List<Estacao> estacoes)
        {
            // salvar
            foreach (Estacao estacao in estacoes)
            {
                SalvaEstacao(estacao);
            }
        }
        public static List<Estacao> CarregaEstacoes()
        {

            // Creates the catalogue folder when it is absent, so a first run yields an empty list
            // instead of an exception.
            Directory.CreateDirectory(DIR_CATALOGO);
            List<Estacao> resultado = new List<Estacao>();
            // Carregar cada arquivo estacao
            string[] diresEstacao = Directory.GetDirectories(DIR_CATALOGO, "*", SearchOption.TopDirectoryOnly);
            foreach (string dirEstacao in diresEstacao)
            {
                // Passes the full folder path; folders without a readable station file give null
                // and are skipped, so the result can be shorter than the number of folders.
                Estacao estacao = CarregaEstacao(dirEstacao);
                if (estacao!=null)
                {
                    resultado.Add(estacao);
                }
            }
            return resultado;
        }


        /// <summary>
        /// Deleta todas as estações da memória, porém ainda não as exclui do disco!
        /// </summary>

        public static void ExcluiEstacoes()
        {
            if (_estacoes!=null)
            {
                // Clears the shared list in place, so callers holding the list returned by
                // ObterEstacoes see it empty too.
                _estacoes.Clear();
            }
        }

        /// <summary>
        /// Le o arquivo de estacao de um diretorio especifico no cliente
        /// </summary>

        public static Estacao CarregaEstacao(string estacao)
        {            
            string arquivoEstacao;
            string nomeDaEstacao = estacao;
            // Accepts either form: a full folder path, recognised by containing DIR_CATALOGO, or a
            // bare name that is joined under it. For "PC01" the file read is
            // DIR_CATALOGO\PC01\quavoto-estacao.yaml; the folder name is kept only for the log
            // message.
            if (estacao.Contains(Registros.DIR_CATALOGO)) // contem todo o endereco do catalogo
            {
                arquivoEstacao = estacao + "\\" + ARQUIVO_ESTACAO;
                DirectoryInfo dir05 = new DirectoryInfo(estacao);
                nomeDaEstacao = dir05.Name;
            }
            else // somente o nome da estacao
            {
                arquivoEstacao = DIR_CATALOGO + "\\" + estacao + "\\" + ARQUIVO_ESTACAO;
            }

            if (File.Exists(arquivoEstacao))
            {
                // YAML that does not deserialize into Estacao is logged with its full stack trace
                // and reported as null, the same result as a missing file.
                try
                {
                    IDeserializer deserializer = new DeserializerBuilder().Build();
                    string yaml = File.ReadAllText(arquivoEstacao);
                    return deserializer.Deserialize<Estacao>(yaml);
                }
                catch (Exception ex)
                {
                    SelsaTro.CasosDeUso.GravarLog.LogToFile("QUAVOTO: Não foi possível carregar as configurações da estação " + nomeDaEstacao + ". " + SelsaTro.CasosDeUso.ObterStackTraceCompleta.Obter(ex));
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public static bool SalvaEstacao(Estacao estacao)
        {
            // Serializar configuracoes
            ISerializer serializer = new SerializerBuilder().Build();
            // Serialisation sits outside the try, so its exceptions reach the caller; only folder
            // and file errors turn into false.
            string yaml = serializer.Serialize(estacao);

            // Salvar o arquivo
            try
            {
                // CreateDirectory returns the existing folder when it is already there, so saving
                // a known station overwrites its file.
                DirectoryInfo dir = Directory.CreateDirectory(DirEstacao(estacao));
                File.WriteAllText(dir.FullName + "\\" + ARQUIVO_ESTACAO, yaml);                
                return true;
            }
            catch (Exception ex)
            {
                SelsaTro.CasosDeUso.GravarLog.LogToFile("QUAVOTO: Não foi possível salvar as configurações da estação. " + SelsaTro.CasosDeUso.ObterStackTraceCompleta.Obter(ex));
                return false;
            }
            
        }
        public static bool ExcluiEstacao(Estacao estacao)
        {
            string dirEstacao = DirEstacao(estacao);
            if (Directory.Exists(dirEstacao))
            {
                try
                {
                    // The recursive delete removes the whole station folder, including its task
                    // script; the in-memory list is left untouched.
                    Directory.Delete(dirEstacao, true);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            // Returns false both when the folder never existed and when the delete failed.
            return false;
        }
        #endregion
        public static void SalvaRoteiroDeTarefas(Estacao estacao)
        {
            // The old script is always removed first, so a station with no pending tasks ends up
            // with no script file at all rather than an outdated one.
            string arquivoRoteiro = ArquivoRoteiro(estacao.ObterNome());
            if (File.Exists(arquivoRoteiro))
            {
                File.Delete(arquivoRoteiro);
            }
            RoteiroDeTarefas roteiro = new RoteiroDeTarefas(estacao.ObterNome(), estacao.enderecoIP);
            List<TarefaQUAVOTO> pendentes = estacao.ObterListaDeTarefasPendentes();
            if (pendentes.Count > 0)
            {
                // popular roteiro
                foreach (TarefaQUAVOTO tarefa in pendentes)
                {
                    // Each pending task is copied field by field into a TarefaConfigurada, so the
                    // YAML holds only the package, location, subfolder, action and new version.
                    roteiro.tarefas.Add(new TarefaConfigurada(tarefa.Pacote, tarefa.Localizacao, tarefa.Subdiretorio, tarefa.Acao, tarefa.NovaVersao));
                }

                // Serializar-lo
                ISerializer serializer = new SerializerBuilder().Build();
                string yaml = serializer.Serialize(roteiro);
                // File.WriteAllText does not create folders, so the station folder must already
                // exist, as SalvaEstacao makes it.
                File.WriteAllText(arquivoRoteiro, yaml);
            }

        }
        public static string ArquivoRoteiro(string NomeDaEstacao)
        {
            return DIR_CATALOGO + "\\" + NomeDaEstacao + "\\" + ARQUIVO_TAREFAS;
        }

        public static void CarregaPacotesMU()
        {
            IDeserializer deserializer = new DeserializerBuilder().Build();
            // Requires ARQUIVO_PACOTES_MU to exist, as SalvaPacotesMU writes it; otherwise
            // ReadAllText throws and pacotesMU keeps its previous value.
            string yaml = File.ReadAllText(ARQUIVO_PACOTES_MU);
            pacotesMU = deserializer.Deserialize<PacotesMU>(yaml);
        }
        public static void SalvaPacotesMU(PacotesMU pacotes)
        {
            // The passed object becomes the shared pacotesMU, and the flag is raised on every
            // call, even when the content is unchanged.
            if (pacotes != pacotesMU)
            {
                pacotesMU = pacotes;
            }
            _pacotesMUAtualizado = true;

            InicializaDiretorioDeTrabalho();
            // Serializar-lo
            ISerializer serializer = new SerializerBuilder().Build();
            string yaml = serializer.Serialize(pacotes);
            File.WriteAllText(ARQUIVO_PACOTES_MU, yaml);
        }

     }
}
