/*
 * Bit flags for node key parts; all three together make 7.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
[System.Flags]
public enum AvailableCustomReportNodeKeyFlags
{
None = 0,
NodeLocation = 1,
ISP = 2,
NodeIP = 4
}
}
