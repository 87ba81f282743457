namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents BGP test error codes.
    /// </summary>
    public enum AvailableBgpErrorCode : byte
    {
        /// <summary>
        /// No error - this means the test ran successfully.
        /// </summary>
        None = 0,

        /// <summary>
        /// The test failed to connect due to invalid test configuration parameters (host or port).
        /// </summary>
        InvalidUrl = 1,

        /// <summary>
        /// The test failed to connect due to an unresolvable host name.
        /// </summary>
        UnresolvedHost = 2,

        /// <summary>
        /// TCP connect failed.
        /// </summary>
        ConnectionFailure = 3,

        /// <summary>
        /// A network command exceeded the allotted time.
        /// </summary>
        CommandTimeOut = 4,

        /// <summary>
        /// The node timed out attempting to connect to the device.
        /// </summary>
        ConnectionTimeout = 5,

        /// <summary>
        /// Authentication failed.
        /// </summary>
        AuthenticationFailure = 6,

        /// <summary>
        /// An unknown error occurred.
        /// </summary>
        Unknown = 255,
        // members the BackEndDataObjects code (022/084) uses
        DnsLookupError = UnresolvedHost,
        DnsLookupTimeout = 7,
        NoError = None
    }
}
