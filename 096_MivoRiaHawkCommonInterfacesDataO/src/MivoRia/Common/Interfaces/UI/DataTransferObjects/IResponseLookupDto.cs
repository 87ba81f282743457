/*
 * Wraps a keyed lookup result together with its response status and a HasMore flag for further
 * results.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
    public interface IResponseLookupDto<TKey, TValue>
    {
        IResponseDto ResponseDto { get; }
        IDictionary<TKey, TValue> SearchResult { get; }
        bool HasMore { get; }
    }
}
