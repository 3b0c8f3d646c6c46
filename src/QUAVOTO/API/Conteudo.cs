/*
 * Lists two content kinds: JSON and plain text.
 */
namespace SelsaTro.QUAVOTO.API {
    public enum Conteudo {
        JSON,
        TEXTO
    }
}
