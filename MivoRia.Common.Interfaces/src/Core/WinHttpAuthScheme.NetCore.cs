using System;

namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// Win HTTP Authentication Scheme
    /// </summary>
    [Flags]
    public enum WinHttpAuthScheme
    {
        /// <summary>
        /// Each scheme is a single bit, so several schemes can be combined in one value; None means
        /// no bit is set.
        /// </summary>
        None = 0,
        Basic = 1,

        Ntlm = 2,

        Passport = 4,

        Digest = 8,

        Negotiate = 16
    }
}
