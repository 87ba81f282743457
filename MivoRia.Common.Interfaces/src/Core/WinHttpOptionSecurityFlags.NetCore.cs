/*
 * Bit flags for ignoring certificate checks. IgnoreAll, 0x3300, is the OR of the four single-bit
 * values above it.
 */
using System;

namespace MivoRia.Common.Interfaces.Core
{
    [Flags]
    public enum WinHttpOptionSecurityFlags
    {
        None = 0x0,

        IgnoreUnknownCertificateAuthority = 0x00000100,

        IgnoreCertificateDateInvalid = 0x00002000,

        IgnoreCertificateCommonNameInvalid = 0x00001000,

        IgnoreCertificateWrongUsage = 0x00000200,

        IgnoreAll = 0x00003300
    }
}
