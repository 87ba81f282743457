namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Stored as a byte. Zero means unset, so a default value reads as Unknown.
    /// </summary>
    public enum AvailableNetworkSpeed : byte
    {
        /// <summary>
        /// Unset...
        /// </summary>
        Unknown=0,

        /// <summary>
        /// Low bandwidth.
        /// </summary>
        Dialup=1,

        /// <summary>
        /// High bandwidth.
        /// </summary>
        High=2,

        /// <summary>
        /// Corporate network.
        /// </summary>
        Corporate=3,

        /// <summary>
        /// For queries... might expire.
        /// </summary>
        Cellular=4,

        /// <summary>
        /// Satellite
        /// </summary>
        Satellite=5
    }
}
