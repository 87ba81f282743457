/*
 * This set uses the same numbers as AvailableChartDisplayGroup, so Revenue is 20 in both and a
 * cast keeps the name.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum AvailableChartRealDisplayGroup
{
None = 0,
Milliseconds = 1,
Bytes = 2,
CountExternalHosts = 4,
CountOfItems = 5,
CachedItemsPercentages = 6,
CountJSErrors = 12,
Visits = 14,
Percentages = 7,
Exits = 9,
PageViews = 15,
Users = 16,
Revenue = 20,
Conversion = 21,
SoldItems = 22,
Rate = 23,
CountOfFailures = 17,
CountContentErrors = 24
}
}
