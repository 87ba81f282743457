/*
 * A list of IDto search results plus the response status; HasMore shows that results exist beyond
 * this list.
 */
using System.Collections.Generic;


namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
    public interface IResponseSearchDto<TIDto> where TIDto : IDto
    {
        IResponseDto ResponseDto { get; }
        IList<TIDto> SearchResult { get; }
        bool HasMore { get; }
    }
}
