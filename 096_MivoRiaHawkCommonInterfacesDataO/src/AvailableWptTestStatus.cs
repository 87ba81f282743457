/*
 * Lists numbered status codes for tests, with result states before the queued state.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableWptTestStatus
    {
        /// <summary>
        /// Zero is the enum default, so an unassigned status reads as Unknown.
        /// </summary>
        Unknown = 0,

        // wpt results
        Running = 1,
        Ran = 2,
        Completed = 3,
        Cancelled = 4,

        // wpt queues
        Queued = 5,
    }
}
