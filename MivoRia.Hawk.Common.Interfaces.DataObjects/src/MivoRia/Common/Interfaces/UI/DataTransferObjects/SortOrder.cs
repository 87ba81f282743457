/*
 * Sort direction for paged searches; Ascending is the zero value, so an unset SortOrder means
 * ascending.
 */
namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
   public enum SortOrder
   {
      Ascending,
      Descending
   }
}
