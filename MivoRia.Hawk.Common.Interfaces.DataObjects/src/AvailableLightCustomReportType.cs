namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Report type flags...
    /// </summary>
    public enum AvailableLightCustomReportType
    {
        /// <summary>
        /// Synthetic.
        /// </summary>
        Synthetic=0,

        /// <summary>
        /// Glimpse.
        /// </summary>
        Glimpse=1
    }
}
