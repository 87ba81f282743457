/*
 * Status filter values. -2 and -1 are special selections, and 2 is unassigned.
 */
namespace MivoRia.Hawk.Common.Interfaces.FrontEnd.DataTransferObjects.Search
{
    public enum StatusSearchValue
    {
        SelectedByUser = -2,
        All = -1,
        Active = 0,
        Inactive = 1,
        Suspended = 3,
        SuspendedByAdmin = 4,
        Open = 5,
        Resolved = 6,
    }
}
