/*
 * Adds settable paging and sorting to search criteria; the generic form also takes a SortField
 * restricted to comparable value types such as enums.
 */
using System;

namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
   public interface IPagedSearchDto : ISearchDto
   {
      #region auto property
      SortOrder SortOrder { get; set; }
      int PageSize { get; set; }
      int PageNumber { get; set; }
      #endregion

   }

   public interface IPagedSearchDto<T> : IPagedSearchDto, ISearchDto where T : struct, IComparable
   {
      #region auto property
      T SortField { get; set; }
      #endregion

   }
}
