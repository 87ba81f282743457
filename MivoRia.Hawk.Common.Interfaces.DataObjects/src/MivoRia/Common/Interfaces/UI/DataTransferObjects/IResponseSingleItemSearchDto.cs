/*
 * Wraps a response envelope with a single IDto search result instead of a list.
 */
namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
   public interface IResponseSingleItemSearchDto<TIDto> where TIDto : IDto
   {
      #region auto property
      IResponseDto ResponseDto { get; }
      TIDto SearchResult { get; }
      #endregion


   }
}
