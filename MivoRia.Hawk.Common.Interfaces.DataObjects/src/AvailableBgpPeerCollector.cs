namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// The BGP collector used to process the display.
    /// </summary>
    public enum AvailableBgpPeerCollector : byte
    {
        /// <summary>
        /// The mivoria collector service
        /// </summary>
        Mivoria = 1,

        /// <summary>
        /// RIPE Network Coordination Centre
        /// </summary>
        RIPE_NCC = 2,

        /// <summary>
        /// University of Oregon Route Views Project
        /// </summary>
        Routeviews = 3,
    }
}
