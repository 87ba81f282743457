namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Available network types for wireless connections.
    /// </summary>
    public enum AvailableWirelessNetworkType
    {
        /// <summary>
        /// G3 is 0, so an unset value reads as G3 rather than as no network type.
        /// </summary>
        G3 = 0,

        G4 = 1,

        // Long-Term Evolution
        LTE = 2
    }
}
