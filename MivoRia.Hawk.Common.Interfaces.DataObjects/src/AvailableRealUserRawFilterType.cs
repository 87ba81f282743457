namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Enum for Available RealUser Properties
    /// </summary>
    public enum AvailableRealUserRawFilterType
    {
        /// <summary>
        /// None is zero, the default; members are numbered by position, so reordering changes
        /// values.
        /// </summary>
        None,
        Country,
        Region,
        City,
        PostalCode,
        AreaCode,
        DmaCode,
        ISP,
        NetworkSpeed,
        ASN
    }
}
