/*
 * Byte-backed error codes for WebSocket tests. The region titles name numeric ranges, but the
 * explicit numbers are what get stored. Codes 11 to 14 are declared inside the region titled 60 -
 * 255, and 50 to 52 and 55 to 57 are not assigned.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableWebSocketErrorCode : byte
    {
        /// <summary>
        /// No error
        /// </summary>
        None = 0,

        #region Common: 01 - 19

        DnsFailure = 1,

        ConnectionFailure = 2,

        SslFailure = 3,

        Timeout = 4,

        TimeoutTransaction = 5,

        TooMuchReceivedData = 6,

        TooManyItems = 7,

        TooManyRedirections = 8,

        #endregion Common: 01 - 19

        #region Transaction Errors: 50 - 59

        OtherContentCompareRegexFailure = 53,

        OtherContentSizeTestUrlFailure = 54,

        OtherAddressFailure = 58,

        #endregion Transaction Errors: 50 - 59

        #region Synthetic Node Side Errors: 60 - 255

        #region Transaction Tests

        #region Transaction Errors: 11 - 19, 64 - 79

        TransactionNoSteps = 11,

        TransactionInvalidUrl = 12,

        TransactionTooManySteps = 13,

        TransactionVerbFailure = 14,

        #endregion Transaction Errors: 11 - 19, 64 - 79

        #endregion Transaction Tests

        /// <summary>
        /// Unknown is 255, the largest value the byte type allows.
        /// </summary>
        Unknown = 255

        #endregion Synthetic Node Side Errors
    }
}
