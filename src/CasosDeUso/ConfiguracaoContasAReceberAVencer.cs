namespace SelsaTro.CasosDeUso
{
    /// <summary>
    /// Configuração do serviço ContasAReceberAVencerAutomatica lida do galraroWeb.yaml.
    /// </summary>
    public class ConfiguracaoContasAReceberAVencer
    {
        public bool Ativar { get; set; }
        public string DiasVencimento { get; set; }
        public string Hora { get; set; }
        public string Minuto { get; set; }
        public string DataInicio { get; set; }
    }
}
