namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Values must never repeat in new releases; values which no longer have a purpose must remain unused.
    /// </summary>
    public enum AvailableContentZoneRuleType
    {
        /// <summary>
        /// Single-choice list with None at zero; each value names one kind of rule target, not a
        /// bit to combine.
        /// </summary>
        None = 0,
        Host = 1,
        IP = 2,
        HostPath = 3,
        Url = 4
    }
}
