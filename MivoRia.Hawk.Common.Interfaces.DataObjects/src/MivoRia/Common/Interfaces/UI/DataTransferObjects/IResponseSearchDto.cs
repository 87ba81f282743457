/*
 * Wraps a response envelope with a list of IDto results and a HasMore flag for further results.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
   public interface IResponseSearchDto<TIDto> where TIDto : IDto
   {
      #region auto property
      IResponseDto ResponseDto { get; }
      IList<TIDto> SearchResult { get; }

      #endregion

      bool HasMore { get; }

   }
}
