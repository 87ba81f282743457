namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Specifies how should the dates be aggregated.
/// </summary>
public enum AvailableDateAggregationType
{
/// <summary>
/// Numbers do not follow granularity; Minutes1 is 10 and Microsecond is 25, so compare them by
/// meaning rather than by value.
/// </summary>
None = 0,
Total= 1,
HourOfDay = 2,
DayOfWeek = 3,
Minutes5 = 4,
Minutes10 =  5,
Minutes15 = 6,
Minutes30 = 7,
Hour = 8,
Day = 9,
Minutes1 = 10,
Hours2 = 11,
Hours3 = 12,
Hours4 = 13,
Hours6 = 14,
Hours8 = 15,
Hours12 = 16,
Week = 17,
MinuteOfHour = 18, 
Minute5OfHour = 19,
DayOfWeekHourOfDay = 20,
DayOfWeekMinute5OfHour = 21,
WeekMoving = 22,
Millisecond = 23,
Second = 24,
Microsecond = 25
}
}
