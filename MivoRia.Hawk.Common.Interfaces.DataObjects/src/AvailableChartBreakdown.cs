/*
 * Chart breakdown choices with explicit codes 0 to 34 and no gaps. The numbers differ from
 * AvailableChartDimension: Node is 2 here but 1 there. A numeric cast between the two enums
 * therefore does not keep the member name.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the Available Chart Breakdowns.
/// </summary>
public enum AvailableChartBreakdown
{
None = 0,
Test = 1,
Node = 2,
ISP = 3,
City = 4,
Step = 5,
Level = 6,
Zone = 7,
Host = 8,
HostIP = 9,
TracepointValues = 10,
Country = 11,
Continent = 12,
StepName = 13,
Product = 14,
HopNumber = 15,
HopIP = 16,
HopHostname = 17,
ASN = 18,
HopCity = 19,
HopCountry = 20,
ErrorType = 21,
ErrorCode = 22,
Request = 23,
ComparativeTime = 24,
DayOfWeek = 25,
HourOfDay = 26,
MinuteOfHour = 27,
FiveMinutesOfHour = 28,
Facility = 29,
LocationMachineName = 30,
DestinationIP = 31,
PageUrl = 32,
Monitor = 33, 
StepOrder = 34
}
}
