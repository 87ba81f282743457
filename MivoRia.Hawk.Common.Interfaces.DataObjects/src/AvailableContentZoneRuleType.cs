namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum  AvailableContentZoneRuleType
{
/// <summary>
/// This is a single choice and not flags, even though the values are small integers.
/// </summary>
None = 0,
Host = 1, 
IP = 2, 
HostPath = 3, 
Url=4,
// names the BackEndDataObjects code (022) uses for the same rule types
Domain = Host,
IpRange = IP,
DomainAndPath = HostPath
}
}
