namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Stores the flags that can be attributed to a monitor test.
/// </summary>
public enum AvailableCrossLevelTestFlag
{
/// <summary>
/// Not marked Flags, so only None or the one option is meaningful until more bits are added.
/// </summary>
None = 0,
RunAtDifferentTimesBySyntheticLocation = 1 
}
}
