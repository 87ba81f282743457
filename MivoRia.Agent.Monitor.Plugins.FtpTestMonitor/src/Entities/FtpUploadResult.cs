/*
 * Carries the outcome of one upload step. It holds the transaction and log data inherited from
 * FtpData, plus a size, an error code and a timing, which FtpResult's Accept overload merges into
 * the run result.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities
{
    using MivoRia.Agent.Domain.ValueTypes.Time;

    internal class FtpUploadResult : FtpData
    {
        public string ErrorCode { get; private set; }

        public long Size { get; private set; }

        public TimeFrame UploadTiming { get; private set; }

        public static FtpUploadResult Create()
        {
            return new FtpUploadResult();
        }

        /// <summary>
        /// Sets only the non-null arguments and returns this same instance, so values from earlier
        /// calls survive.
        /// </summary>
        public FtpUploadResult With(
            long? size = default,
            string errorCode = default,
            TimeFrame? uploadTiming = default)
        {
            Size = size ?? Size;
            ErrorCode = errorCode ?? ErrorCode;
            UploadTiming = uploadTiming ?? UploadTiming;

            return this;
        }
    }
}
