namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// WinHTTP Auto Login Security Level
    /// </summary>
    public enum WinHttpAutoLogonSecurityLevel
    {
        /// <summary>
        /// Ordered from least to most restrictive; the numeric values are passed to the native
        /// auto-logon policy option.
        /// </summary>
        Low = 1,

        Medium = 0,

        High = 2
    }
}
