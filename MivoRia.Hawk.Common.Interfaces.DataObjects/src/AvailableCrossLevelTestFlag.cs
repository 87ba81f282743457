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
RunAtDifferentTimesBySyntheticLocation = 1,
        // members the BackEndDataObjects code (022/084) uses
        AdditionalSeconds = 2,
        ByLocation = 3,
        Enabled = 4,
        NotRunMinuteBlockedAlerting = 5
    }
}
