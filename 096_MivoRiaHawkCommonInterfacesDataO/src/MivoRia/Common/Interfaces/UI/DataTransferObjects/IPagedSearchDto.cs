/*
 * Paged search criteria on top of ISearchDto, with a settable sort direction, page size and page
 * number; the generic form adds a sort field limited to a comparable value type, such as an enum.
 */
using System;

namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
    public interface IPagedSearchDto : ISearchDto
    {
        SortOrder SortOrder { get; set; }
        Int32 PageSize { get; set; }
        Int32 PageNumber { get; set; }
    }

    public interface IPagedSearchDto<T> : IPagedSearchDto where T : struct, IComparable
    {
        T SortField { get; set; }
    }
}
