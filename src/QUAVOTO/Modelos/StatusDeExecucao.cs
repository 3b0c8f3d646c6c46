/*
 * Defines execution states with fixed numeric values, each carrying a Portuguese display text in a
 * DescriptionAttribute that can be read through reflection.
 */
using System.ComponentModel;

namespace SelsaTro.QUAVOTO.Modelos
{
    public enum StatusDeExecucao
    {
        /// <summary>
        /// This is the only negative value, and default(StatusDeExecucao) is PRONTO (0), not this.
        /// </summary>
        [Description("Falha ao iniciar.")]
        NAO_INICIADO = -1,
        [Description("Em espera")]
        PRONTO = 0,
        [Description("Em execução")]
        CORRENDO = 1,
        [Description("Concluído")]
        CONCLUIDO = 2,
        [Description("Concluído com erros")]
        CONCLUIDO_COM_ERROS = 3,
        [Description("Cancelamento solicitado")]
        CANCELAMENTO_SOLICITADO = 4,
        [Description("Cancelado")]
        CANCELADO = 5,
        [Description("Morto")]
        MORTO = 6
    }
}
