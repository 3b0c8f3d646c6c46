using System;
using System.Collections.Generic;
using System.Linq;

namespace SelsaTro.Comum
{
    /// <summary>
    /// Classe que representa um pipeline de validações de dados. 
    /// Funciona como uma Stream de Java, ela é um conceito para processar dados, sendo que cada 
    /// nevegação pelo "pipeline" é um pedaço do processo dos dados usando programação funcional. 
    /// O dado retorna processado ao final das funções do pipeline. Analisamos e processamos independentes
    /// das lógicas das funções no pipeline, não precisamos preocupar com as ligações entre elas.
    /// Aqui especificamente nós inserimos as regras de negócio de validação em lambdas e validamos 
    /// um conteúdo de dados generics.
    /// Tudo foi construído com function programing.
    /// </summary>
    /// <typeparam name="T">Dado a ser validado pelo "pipeline"</typeparam>
    public class PipelineValidacoes<T>
    {
        public PipelineValidacoes(T Dados = default(T))
        {
            this.Dados = Dados;
            Validacoes = new List<DadosValidacao<T>>();
        }
        public T Dados { get; set; }
        public List<DadosValidacao<T>> Validacoes { get; set; }

        /// <summary>
        /// Adicionar um validador no pipeline.
        /// </summary>
        /// <param name="validacaoFn">Lambda que guarda a lógica de validação a ser executada no pipeline</param>
        /// <param name="mensagem">mensagem a ser exibida quando o validator resultar em false</param>
        /// <returns>Retorna a própria instacia PipelineValidacoes</returns>
        public PipelineValidacoes<T> Adicionar(Func<T, bool> validacaoFn, string mensagem)
        {
            return Adicionar(validacaoFn, Dados => mensagem);
        }


        public PipelineValidacoes<T> Adicionar(Func<T, bool> validacaoFn, Func<T, string> mensagemFn)
        {
            Validacoes.Add(new DadosValidacao<T>()
            {
                ValidacaoFn = validacaoFn,
                MensagemFn = mensagemFn
            });

            return this;
        }

        /// <summary>
        /// Executa todo o pipeline.
        /// O pipeline realiza todas as validações colocadas nele, parando na primeira que falhar.
        /// A execução do pipeline é realizada utilizando o Aggregate, o Aggregate é um método para 
        /// realizar execução de funções em cadeia. Uma verdadeira stream de funções lambdas.
        /// </summary>
        /// <returns>Retorna um objeto da classe ResultadoValidacao</returns>
        public ResultadoValidacao<T> Executar()
        {
            return Validacoes.Aggregate(new ResultadoValidacao<T>
            {
                DadosValidos = true,
                Mensagem = null,
                Dados = Dados
            }, (ResultadoValidacao<T> resultadoValidacao, DadosValidacao<T> validacaoAtual) =>
            {
                if(!resultadoValidacao.DadosValidos)
                {
                    return resultadoValidacao;
                }

                if(!validacaoAtual.ValidacaoFn(resultadoValidacao.Dados))
                {
                    return new ResultadoValidacao<T>()
                    {
                        DadosValidos = false,
                        Mensagem = validacaoAtual.MensagemFn(resultadoValidacao.Dados),
                        Dados = Dados
                    };
                }                
                
                return resultadoValidacao;
            });
        }
    }

    /// <summary>
    /// Classe que guarda as funcões validadoras e a exibição da mensagem quando o validador 
    /// resulte em false.
    /// </summary>
    public class DadosValidacao<T>
    {
        public Func<T, bool> ValidacaoFn { get; set; }
        public Func<T, string> MensagemFn { get; set; }
    }

    /// <summary>
    /// Classe que contém o resultado da execução do pipeline.
    /// </summary>
    public class ResultadoValidacao<T>
    {
        /// <summary>
        /// True se todas as validações resultarem em true e False se alguma validação resultar em false,
        /// ou seja resultar em erro na regra de negócio.
        /// </summary>
        public bool DadosValidos { get; set; }
        /// <summary>
        /// Mensagem da validação que falhou quando DadosValidos resultar em false
        /// </summary>
        public string Mensagem { get; set; }

        /// <summary>
        /// Dados validados pelo "pipeline"
        /// </summary>
        public T Dados { get; set; }
    }
}
