/*
 * Levels with explicit values. Warning, not Information, is 0 and is therefore the unset default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableNotificationLevel {
        Warning = 0,
        Critical = 1,
        Information = 2,
        Improved = 3
    }
}
