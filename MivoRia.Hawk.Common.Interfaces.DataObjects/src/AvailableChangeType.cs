namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the Change Types that can be tracked.
/// </summary>
public enum AvailableChangeType
{
/// <summary>
/// Numbers are fixed; the association changes sit at 3 and 4, after the plain row changes.
/// </summary>
Insert = 0,
Update = 1,
Delete = 2,
RemoveAssociation = 3,
AddAssociation = 4
}
}
