/*
 * TCP port test outcome codes backed by a byte, so every value must fit in the range 0 to 255.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePortTcpErrorCode : byte
    {
        None = 0,
        InvalidUrl = 1,
        UnresolvedHost = 2,
        ConnectionTimeout = 3,
        ConnectionFailure = 4,
        SendTimeout = 5,
        SendFailure = 6,
        ReceiveTimeout = 7,
        ReceiveFailure = 8,
        TooMuchReceiveData = 9, // truncated
        SslTimeout = 10,
        SslFailure = 11,
        /// <summary>
        /// Content-related codes jump to 51 to 54 and 58, leaving 12 to 50 and 55 to 57 unused.
        /// </summary>
        OtherContentCompareFileFailure = 51,
        OtherContentComparePreviousFailure = 52,
        OtherContentCompareRegexFailure = 53,
        OtherContentSizeTestUrlFailure = 54,
        OtherAddressFailure = 58,
        /// <summary>
        /// Unknown takes 255, the largest value a byte can hold.
        /// </summary>
        Unknown = 255,
    }
}
