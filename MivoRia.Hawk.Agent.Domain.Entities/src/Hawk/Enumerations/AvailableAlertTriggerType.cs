/*
 * Alert trigger kinds; None, value 0, is the default.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableAlertTriggerType
    {
        None = 0,
        Default = 1,
        PercentageDeviationFromAverage = 2,
        PercentageOther = 3
    }
}
