using System;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Values must never repeat in new releases; values which no longer have a purpose must remain unused.
    /// </summary>
    [Flags]
    public enum AvailableContentZoneRuleFlags
    {
        /// <summary>
        /// A combinable bit set: Request and Referrer can both be set, giving 3. None is zero and
        /// is not a bit of its own.
        /// </summary>
        None = 0,
        Request = 1,
        Referrer = 2
    }
}
