/*
 * Lookback interval units coded 1 to 3, with None at 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum AvailableCustomReportLookbackIntervalType
{
None = 0, 
Day = 1,
Hour = 2 ,
Minutes5 = 3
}
}
