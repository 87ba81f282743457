namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Byte-backed; Unknown takes 255, so new codes must stay below it.
    /// </summary>
    public enum AvailablePortTcpErrorCode : byte
    {
        None,
        InvalidUrl,
        UnresolvedHost,
        ConnectionTimeout,
        ConnectionFailure,
        SendTimeout,
        SendFailure,
        ReceiveTimeout,
        ReceiveFailure,
        TooMuchReceiveData,
        SslTimeout,
        SslFailure,

        /// <summary>
        /// Values 51 to 54 and 58 line up with the same-named codes in the SMTP error enum where
        /// they overlap.
        /// </summary>
        OtherContentCompareFileFailure = 51,
        OtherContentComparePreviousFailure = 52,
        OtherContentCompareRegexFailure = 53,
        OtherContentSizeTestUrlFailure = 54,

        OtherAddressFailure = 58,

        SocketError = 70,

        Unknown = byte.MaxValue
    }
}
