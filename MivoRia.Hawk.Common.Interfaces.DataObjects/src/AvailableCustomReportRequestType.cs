/*
 * Custom report requests are coded Test at 0 or Host at 1.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum AvailableCustomReportRequestType
{
Test = 0,
Host = 1
}
}
