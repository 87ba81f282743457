/*
 * SLA purge options as a plain enum without [Flags], holding None 0 and PurgeFailedRunsOnly 1.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableSLAPurgeItemFlags
    {
		None = 0,
		PurgeFailedRunsOnly = 1,
    }
}
