/*
 * Error codes held in a byte: sequential from None to NotFoundError at 11, then the fixed values
 * 53 and 58.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableIMapErrorCode : byte
    {
        None = 0,
        DnsFailure = 1,
        ConnectionFailure = 2,
        AuthenticationFailure = 3,
        CommandFailure = 4,
        Timeout = 5,
        PublishFailure = 6,
        SubscribeFailure = 7,
        FetchFailure = 8,
        SearchFailure = 9,
        SendFailure = 10,
        NotFoundError = 11,
        OtherContentCompareRegexFailure = 53,
        OtherAddressFailure = 58,
        /// <summary>
        /// Unknown uses 255, the largest byte value.
        /// </summary>
        Unknown = 255,
    }
}
