namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Byte-backed; 53 and 58 match the same-named TCP error codes and Unknown takes 255.
    /// </summary>
    public enum AvailableSmtpErrorCode : byte
    {
        None = 0,
        NoMessage = 1,
        NoRecipients = 2,
        InvalidHost = 3,
        UnresolvedHost = 4,
        ConnectionTimeout = 5,
        ConnectionFailure = 6,
        PostConnectionTimeout = 7,
        PostConnectionFailure = 8,
        /// <summary>
        /// From 9 to 31 each command has a Timeout code followed by a Failure code with the next
        /// odd number.
        /// </summary>
        CommandTimeoutHelo = 9,
        CommandFailureHelo = 10,
        CommandTimeoutEhlo = 11,
        CommandFailureEhlo = 12,
        CommandTimeoutStartTls = 13,
        CommandFailureStartTls = 14,
        SslFailure = 15,
        CommandTimeoutMailFrom = 16,
        CommandFailureMailFrom = 17,
        CommandTimeoutRcptTo = 18,
        CommandFailureRcptTo = 19,
        CommandTimeoutData = 20,
        CommandFailureData = 21,
        CommandTimeoutAuth = 22,
        CommandFailureAuth = 23,
        CommandTimeoutMessage = 24,
        CommandFailureMessage = 25,
        CommandTimeoutQuit = 26,
        CommandFailureQuit = 27,
        CommandTimeoutHeloSsl = 28,
        CommandFailureHeloSsl = 29,
        CommandTimeoutEhloSsl = 30,
        CommandFailureEhloSsl = 31,
        OtherContentCompareRegexFailure = 53,
        OtherAddressFailure = 58,
        Unknown = byte.MaxValue
    }
}
