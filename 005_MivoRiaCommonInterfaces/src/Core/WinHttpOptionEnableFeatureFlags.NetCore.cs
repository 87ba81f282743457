using System;

namespace MivoRia.Common.Interfaces.Core
{
    [Flags]
    public enum WinHttpOptionEnableFeatureFlags
    {
        /// <summary>
        /// Zero is not a bit, so HasFlag on this member is always true; test it with equality
        /// instead.
        /// </summary>
        WinHttpEnableSslRevertImpersonation = 0x00000000,
        WinHttpEnableSslRevocation = 0x00000001
    }
}
