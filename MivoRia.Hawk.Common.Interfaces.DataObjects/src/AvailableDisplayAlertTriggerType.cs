namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the trigger types when creating a response time alert.
/// </summary>
public enum AvailableDisplayAlertTriggerType
{
/// <summary>
/// None
/// </summary>
None = 0,
/// <summary>
/// Will trigger alert on specific values.
/// </summary>
SpecificValue = 1,
/// <summary>
/// Will trigger on Trailing Values Average.
/// </summary>
TrailingValue = 2,
/// <summary>
/// Will trigger on Trend Shift.
/// </summary>
TrendShift = 3
}
}
