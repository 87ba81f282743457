using System;

namespace MivoRia.Common.Interfaces.Core
{
    [Flags]
    public enum WinHttpOptionEnableFeatureFlags
    {
        /// <summary>
        /// Native flag bit for reverting impersonation during SSL certificate authentication.
        /// </summary>
        WinHttpEnableSslRevertImpersonation = 0x00000002,
        WinHttpEnableSslRevocation = 0x00000001
    }
}
