/*
 * Purge options None = 0 and PurgeFailedRunsOnly = 1, with no Flags attribute.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableSLAPurgeItemFlags
    {
        None = 0,
        PurgeFailedRunsOnly = 1,
    }
}
