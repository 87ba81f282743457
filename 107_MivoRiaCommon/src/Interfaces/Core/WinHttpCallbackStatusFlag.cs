/*
 * Bit flags for certificate and secure-channel failures: seven low single bits, 0x1 through 0x40,
 * plus the top bit 0x80000000, which needs the uint base.
 */
using System;

namespace MivoRia.Common.Interfaces.Core
{
    [Flags]
    [CLSCompliant(false)]
    public enum WinHttpCallbackStatusFlag : uint
    {
        CertRevFailed = 0x00000001,
        InvalidCert = 0x00000002,
        CertRevoked = 0x00000004,
        InvalidCA = 0x00000008,
        CertCNInvalid = 0x00000010,
        CertDateInvalid = 0x00000020,
        CertWrongUsage = 0x00000040,
        SecurityChannelError = 0x80000000
    }
}
