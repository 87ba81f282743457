namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Stores the flags that can be attributed to a dashboard.
/// </summary>
[System.Flags]
public enum AvailableDashboardFlags
{
/// <summary>
/// Combinable; bits 1, 2 and 4 give 7 for all of them.
/// </summary>
None = 0,
HasTimeFilter = 1,
PublicLinksEnabled = 2,
SecureLinkEnabled = 4
}
}
