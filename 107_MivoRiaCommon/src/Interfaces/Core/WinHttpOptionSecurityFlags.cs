/*
 * Certificate-check ignore bits with None as 0; IgnoreAll ORs the four bits:
 * 0x100|0x200|0x1000|0x2000 = 0x3300, which is 13056.
 */
using System;

namespace MivoRia.Common.Interfaces.Core
{
    [Flags]
    public enum WinHttpOptionSecurityFlags
    {
        None = 0,
        IgnoreUnknownCertificateAuthority = 0x00000100,
        IgnoreCertificateDateInvalid = 0x00002000,
        IgnoreCertificateCommonNameInvalid = 0x00001000,
        IgnoreCertificateWrongUsage = 0x00000200,
        IgnoreAll = IgnoreUnknownCertificateAuthority | IgnoreCertificateDateInvalid | IgnoreCertificateCommonNameInvalid | IgnoreCertificateWrongUsage
    }
}
