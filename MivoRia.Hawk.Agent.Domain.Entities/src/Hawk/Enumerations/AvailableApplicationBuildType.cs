namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Enum used for identifying type of build used to build the version.
    /// </summary>
    public enum AvailableApplicationBuildType
    {
        /// <summary>
        /// The first member is 1, so a default value of 0 is not a named member.
        /// </summary>
        Debug = 1,
        Release = 2
    }
}
