namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Define the widget timeframes.
/// </summary>
public enum AvailableDashboardWidgetTimeframe
{
/// <summary>
/// Starts at 1 and numbers implicitly, so Last30Min is 14 even though it sits out of time order;
/// add new ones after it.
/// </summary>
Last5Min = 1,
Last15Min,
LastHour,
Last3Hours,
Last6Hours,
Last12Hours,
Last24Hours,
Last2Days,
Last3Days,
Last7Days,
Today,
Yesterday,
CurrentWeek,
Last30Min,
}
}
