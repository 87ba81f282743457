/*
 * Bit flags for host key parts; HostName | HostIP is 3.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
[System.Flags]
public enum AvailableCustomReportHostKeyFlags
{
None = 0,
HostName = 1,
HostIP = 2
}
}
