/*
 * Bit flags for product key parts; ProductID | ProductName is 3.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
[System.Flags]
public enum AvailableCustomReportProductKeyFlags
{
None = 0,
ProductID = 1,
ProductName = 2
}
}
