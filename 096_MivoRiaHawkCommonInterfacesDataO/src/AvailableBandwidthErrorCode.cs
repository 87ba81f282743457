/*
 * Byte-sized bandwidth test error codes numbered 0–4 in declaration order, with ErrorNone at 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableBandwidthErrorCode : byte
    {
        ErrorNone,
        GetClosestServerApiFailed,
        GetAllServersApiFailed,
        DownloadEstimationFailed,
        UploadEstimationFailed,
    }
}
