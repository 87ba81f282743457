/*
 * Sort direction; Ascending is 0 and therefore the default.
 */
namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
    public enum SortOrder
    {
        Ascending,
        Descending
    }
}
