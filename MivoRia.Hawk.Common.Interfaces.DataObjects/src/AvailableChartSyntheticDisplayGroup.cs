/*
 * Synthetic subset of AvailableChartDisplayGroup. Each value matches the number of the same group
 * there, even where the declaration order differs.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum AvailableChartSyntheticDisplayGroup
{
None = 0,
Milliseconds = 1,
Bytes = 2,
BytesPerSecond = 3,
CountOfItems = 5,
CountExternalHosts = 4,
Percentages = 7,
/// <summary>
/// Value 8 is ThreeDecPercentages in AvailableChartDisplayGroup, so a cast there yields that name.
/// </summary>
TreeDecPercentager = 8,
Apdex = 10,
PageSpeedScore = 11,
CountJSErrors = 12,
CountOfTests = 13,
CountOfFailures = 17,
CountOfRequests = 18,
CountOfRuns = 19,
CountContentErrors = 24,
SpeedIndex = 25,
ApdexPercentages = 26,
ProtocolMilliseconds = 27,
SignalStrength = 28, 
SignalQuality = 29
}
}
