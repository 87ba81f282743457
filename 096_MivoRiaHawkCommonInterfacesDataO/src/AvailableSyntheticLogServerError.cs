/*
 * Synthetic log server error codes with explicit values 0–24; Unknown is 1 rather than a high
 * sentinel.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableSyntheticLogServerError
    {
        None = 0,
        Unknown = 1,
        NoCpidHeader = 2,
        InvalidCPID = 3,
        InvalidAgentMachine = 4,
        InvalidTest = 5,
        InvalidProduct = 6,
        InvalidDivision = 7,
        PostTooLong = 8,
        PostInvalidSerialization = 9,
        InvalidResultsVersion = 10,
        InvalidReportTimestamp = 11,
        InvalidActualRuntime = 12,
        LogServerNotReady = 13,
        InactiveMachine = 14,
        LogServerNotEnabledForSynthetic = 15,
        BgpDataRejected = 16,
        InstantaneousIdNotSet = 17,
        InstantTestResultsInvalidVersion = 18,
        ServerShutdown = 19,
        InvalidSyntheticLocationDestination = 20,
        // rejections the BackEndDataObjects log-server response (022) treats as final
        StoredDataIsCorrupt = 21,
        RejectedPublishIdInvalid = 22,
        RejectedPublishCompanyUnauthorized = 23,
        RejectedPublishIdMissing = 24,
        /// <summary>
        /// An alias of Unknown, so both names equal 1, and converting 1 to text may yield either
        /// name.
        /// </summary>
        UnknownError = Unknown,
    }
}
