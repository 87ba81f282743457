namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Available network types for wireless connections.
    /// </summary>
    public enum AvailableWifiModeType
    {
        /// <summary>
        /// None is 0, so an unset value reads as None.
        /// </summary>
        None = 0,

        AdHoc = 1,

        Infrastructure = 2,

        Managed = 3,

        Master = 4,

        Repeater = 5,

        Secondary = 6,

        Monitor = 7,

        Auto = 8
    }
}
