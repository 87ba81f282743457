/*
 * Values are implicit, from Time at 0 to StepOrder at 35, and GlimpseEventTimestamp is fixed at
 * 75. Inserting a member before it renumbers every later one.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum AvailableChartDimension
{
Time,
Node,
ISP,
City,
Step,
HourOfDay,
DayOfWeek,
Level,
Zone,
Host,
HostIP,
TracepointValues,
MinuteOfHour,
FiveMinutesOfHour,
Country,
Continent,
StepName,
Range,
HopNumber,
HopIP,
HopHostname,
ASN,
HopCity,
HopCountry,
ErrorType,
ErrorCode,
Request,
Percentile,
ComparativeTime,
Test,
Facility,
LocationMachineName,
DestinationIP,
PageUrl, 
Monitor,
StepOrder,
/// <summary>
/// Only this member has an explicit value, so it stays at 75 wherever earlier members move.
/// </summary>
GlimpseEventTimestamp = 75,
}
}
