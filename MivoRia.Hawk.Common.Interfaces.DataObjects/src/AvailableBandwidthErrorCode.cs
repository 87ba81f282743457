namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents Bandwidth error types
    /// </summary>
    public enum AvailableBandwidthErrorCode : byte
    {
        /// <summary>
        /// No Error.
        /// </summary>
        ErrorNone = 0,

        /// <summary>
        /// An error occurred in reaching Speedtest.net server
        /// </summary>
        GetClosestServerApiFailed = 1,

        /// <summary>
        /// An error occurred in reaching Speedtest.net server
        /// </summary>
        GetAllServersApiFailed = 2,

        /// <summary>
        /// The test could not be performed.
        /// </summary>
        DownloadEstimationFailed = 3,

        /// <summary>
        /// The test could not be performed.
        /// </summary>
        UploadEstimationFailed = 4,
        // members the BackEndDataObjects code (022/084) uses
        BandwidthNoError = 5
    }
}
