/*
 * Alert trigger levels; Warning is 0, so an unset field reads Warning.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableAlertTriggerLevel
    {
        Warning = 0,

        Critical = 1,

        Information = 2
    }
}
