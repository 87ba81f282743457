/*
 * Alert trigger severity levels; the default value 0 is Warning.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableAlertTriggerLevel
    {
        Warning = 0,
        Critical = 1,
        Information = 2
    }
}
