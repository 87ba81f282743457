/*
 * A single-item search result paired with its response status.
 */
namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
    public interface IResponseSingleItemSearchDto<TIDto> where TIDto : IDto
    {
        IResponseDto ResponseDto { get; }
        TIDto SearchResult { get; }
    }
}
