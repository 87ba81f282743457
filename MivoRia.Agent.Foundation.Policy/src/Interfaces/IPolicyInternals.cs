namespace MivoRia.Agent.Foundation.Policy.Interfaces
{
    /// <summary>
    /// Exposes the prefix that marks keys belonging to a policy section.
    /// </summary>
    public interface IPolicyInternals
    {
        /// <summary>
        /// The policy section prefix.
        /// </summary>
        string PolicySectionPrefix { get; }
    }
}
