using System;

namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    ///     WinHTTP Callback Flag
    /// </summary>
    [Flags]
    public enum WinHttpCallbackStatusFlag : uint
    {
        /// <summary>
        /// The SSL certificate was improperly revoked.
        /// </summary>
        CertRevFailed = 0x00000001,

        /// <summary>
        /// The SSL certificate is invalid.
        /// </summary>
        InvalidCert = 0x00000002,

        /// <summary>
        /// The SSL certificate was revoked.
        /// </summary>
        CertRevoked = 0x00000004,

        /// <summary>
        /// The SSL certificate was not signed by a trusted authority.
        /// </summary>
        InvalidCA = 0x00000008,

        /// <summary>
        /// Incorrect host specified.
        /// </summary>
        CertCNInvalid = 0x00000010,

        /// <summary>
        /// Expired SSL certificate.
        /// </summary>
        CertDateInvalid = 0x00000020,

        /// <summary>
        /// Improper SSL certificate usage.
        /// </summary>
        CertWrongUsage = 0x00000040,

        /// <summary>
        /// Top bit of the uint; it sits far apart from the low certificate-error bits, so it never
        /// overlaps them.
        /// </summary>
        SecurityChannelError = 0x80000000
    }
}
