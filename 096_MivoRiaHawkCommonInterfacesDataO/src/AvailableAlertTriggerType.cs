/*
 * Alert trigger modes; None is 0, the default of an unset field.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableAlertTriggerType
    {
        None = 0,

        Default = 1,

        PercentageDeviationFromAverage = 2,

        PercentageOther = 3
    }
}
