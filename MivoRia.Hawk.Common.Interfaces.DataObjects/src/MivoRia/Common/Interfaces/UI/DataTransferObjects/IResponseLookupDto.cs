/*
 * Pairs a response envelope with a keyed result dictionary and a HasMore flag for further results.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
   public interface IResponseLookupDto<TKey, TValue>
   {
      #region auto property
      IResponseDto ResponseDto { get; }
      IDictionary<TKey, TValue> SearchResult { get; }

      #endregion

      bool HasMore { get; }

   }
}
