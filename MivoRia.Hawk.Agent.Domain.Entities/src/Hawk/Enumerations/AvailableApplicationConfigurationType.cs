namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Enum used for identifying which configuration file to use during app startups.
    /// </summary>
    public enum AvailableApplicationConfigurationType
    {
        /// <summary>
        /// The first member is 1, so a default value of 0 is not a named member of any
        /// configuration.
        /// </summary>
        Development = 1,
        QA = 2,
        Staging = 3,
        Production = 4
    }
}
