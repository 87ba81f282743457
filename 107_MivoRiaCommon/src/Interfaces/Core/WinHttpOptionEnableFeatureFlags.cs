using System;

namespace MivoRia.Common.Interfaces.Core
{
    [Flags]
    public enum WinHttpOptionEnableFeatureFlags
    {
        /// <summary>
        /// This member is zero, so it can never be tested as a bit, and HasFlag on it is always
        /// true.
        /// </summary>
        WinHttpEnableSslRevertImpersonation = 0x00000000,
        WinHttpEnableSslRevocation = 0x00000001
    }
}
