namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Available security types for wireless connections.
    /// </summary>
    public enum AvailableWifiSecurityType
    {
        /// <summary>
        /// There is no Flags attribute, so WpaWpa2 is its own value even though 5 equals Wpa2 | Wpa
        /// numerically.
        /// </summary>
        None = 0,

        Wpa2 = 1,

        Wep = 2,

        Wps = 3,

        Wpa = 4,

        WpaWpa2 = 5
    }
}
