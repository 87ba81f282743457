/*
 * Bit flags for test key parts; TestID | TestName | TestURL is 7.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
[System.Flags]
public enum AvailableCustomReportTestKeyFlags
{
None = 0,
TestID = 1,
TestName = 2,
TestURL = 4,
TestIP = 8,
MonitorType = 16, 
TestPath = 32, 
TestVersion =64
}
}
