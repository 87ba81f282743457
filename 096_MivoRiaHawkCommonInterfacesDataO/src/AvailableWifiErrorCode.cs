/*
 * Byte-backed Wifi error codes: None is 0, specific failures take 1 to 5, and Unknown takes 255.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableWifiErrorCode : byte
    {
        /// <summary>
        /// No error
        /// </summary>
        None = 0,

        UnknownInternalFailure = 1,

        UnknownHostPlatformError = 2,

        AdaptorNotPresent = 3,

        NotConnected = 4,

        MetricNotFound = 5,

        Unknown = 255
    }
}
