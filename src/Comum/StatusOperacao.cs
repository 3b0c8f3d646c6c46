namespace SelsaTro.Comum
{
    /// <summary>
    /// Status do retorno de uma operação do sistema (ResultadoOperacao).
    /// </summary>
    public enum StatusOperacao
    {
        SUCESSO,
        ERRO
    }
}
