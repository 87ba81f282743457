/*
 * Implicit values run from Date at 0 to DayOfWeek at 5 in declaration order.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum AvailableCustomReportDateAggregationType
{
Date,
Hour,
Minutes5,
Total,
HourOfDay, 
DayOfWeek
}
}
