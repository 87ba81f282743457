/*
 * Notification level filter values. All is -1, and 2 is unassigned.
 */
namespace MivoRia.Hawk.Common.Interfaces.FrontEnd.DataTransferObjects.Search
{
    public enum NotificationLevelSearchValue
    {
        All = -1,
        Critical = 1,
        Warning = 0,
        WarningAndCritical = 4,
        Improved = 3
    }
}
