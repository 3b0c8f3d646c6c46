/*
 * Row model for the stations DataGrid: one IP address and one display name per station, both plain
 * settable strings.
 */
namespace SelsaTro.QUAVOTO.Views.Modelos
{
    /// <summary>
    /// Esta classe contém as informações necessárias para preencher
    /// as colunas do DataGrid que exibirá os dados de cada estação
    /// </summary>
   public class EstacaoDataGridItem
    {
        public string EnderecoIP { get; set; }
        /// <summary>
        /// Nome da estação para uso por humanos
        /// </summary>
        public string Nome { get; set; }
    }
}
