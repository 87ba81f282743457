namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents Bandwidth throttling types
    /// </summary>
    public enum AvailableBandwidthThrottling : int
    {
        #region Mobile

        /// <summary>
        /// GPRS Throttling.
        /// </summary>
        GPRS = 1,

        /// <summary>
        /// Regular Dial Up.
        /// </summary>
        Regular = 2,

        /// <summary>
        /// Good 2G Mobile.
        /// </summary>
        Good2G = 3,

        /// <summary>
        /// Regular 3G Mobile.
        /// </summary>
        Regular3G = 4,

        /// <summary>
        /// Good 3G Mobile.
        /// </summary>
        Good3G = 5,

        /// <summary>
        /// Regular 4G Mobile.
        /// </summary>
        Regular4G = 6,

        /// <summary>
        /// Regular DSL.
        /// </summary>
        DSL = 7,

        /// <summary>
        /// WiFi.
        /// </summary>
        WiFi = 8,

        /// <summary>
        /// Regular 5G Mobile.
        /// </summary>
        Regular5G = 9,

        #endregion

        #region Fixed

        /// <summary>
        /// Fiber.
        /// </summary>
        Fiber = 10,

        /// <summary>
        /// Cable.
        /// </summary>
        Cable = 11,

        /// <summary>
        /// LTE.
        /// </summary>
        LTE = 12,

        /// <summary>
        /// Mobile Edge.
        /// </summary>
        MobileEdge = 13,

        /// <summary>
        /// Dial-up through 56k modem
        /// </summary>
        Dialup56K = 14,

        #endregion
    }
}
