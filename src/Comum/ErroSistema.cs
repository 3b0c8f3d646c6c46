namespace SelsaTro.Comum
{
    /// <summary>
    /// Classe que representa um erro do sistema.
    /// Ela é utilizada para padronizar os erros que ocorrem no sistema.
    /// </summary>
    public class ErroSistema
    {
        public string CodigoErro { get; set; } = null;
        public string Mensagem { get; set; } = null;

        public override string ToString()
        {
            return $"{CodigoErro} - {Mensagem}";
        }
    }
}
