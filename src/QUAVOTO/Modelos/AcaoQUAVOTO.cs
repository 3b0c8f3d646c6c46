/*
 * Lists the possible actions, each with a fixed numeric value.
 */
namespace SelsaTro.QUAVOTO.Modelos
{
    public enum AcaoQUAVOTO
    {
        NENHUMA = 0,
        INSTALAR = 1,
        DESINSTALAR = 2,
        ALTERAR = 3
    }
}
