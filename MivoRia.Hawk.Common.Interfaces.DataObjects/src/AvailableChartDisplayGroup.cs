/*
 * Display groups for chart values, coded 0 to 29 without gaps. AvailableChartRealDisplayGroup and
 * AvailableChartSyntheticDisplayGroup reuse these numbers for the names they share.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the available chart display groups.
/// </summary>
public enum AvailableChartDisplayGroup
{
None = 0,
Milliseconds = 1,
Bytes = 2,
BytesPerSecond = 3,
CountExternalHosts = 4,
CountOfItems = 5,
CachedItemsPercentages = 6,
Percentages = 7,
ThreeDecPercentages = 8,
Exits = 9,
Apdex = 10,
PageSpeedScore = 11,
CountJSErrors = 12,
CountOfTests = 13,
Visits = 14,
PageViews = 15,
Users = 16,
CountOfFailures = 17,
CountOfRequests = 18,
CountOfRuns = 19,
Revenue = 20,
Conversion = 21,
SoldItems = 22,
Rate = 23,
CountContentErrors = 24,
SpeedIndex = 25,
ApdexPercentages = 26,
ProtocolMilliseconds = 27,
SignalStrength = 28,
SignalQuality = 29,
/// <summary>
/// Max shares 29 with SignalQuality, so the two compare equal and formatting 29 may print either
/// name.
/// </summary>
Max = 29
}
}
