/*
 * Common reply shape: an execution status, a success flag and a message.
 */
namespace SelsaTro.QUAVOTO.Modelos
{
    public class RespostaPadrao
    {
        public StatusDeExecucao status_de_execucao { get; set; }
        public bool sucesso { get; set; }
        public string mensagem { get; set; }
    }
}
