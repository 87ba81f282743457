/*
 * Self-zone matching options: TestUrl = 0, the unset value, then Wildcard = 1 and Regex = 2.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableSelfZoneMatchingOptions
    {
        TestUrl,
        Wildcard,
        Regex,
    }
}
