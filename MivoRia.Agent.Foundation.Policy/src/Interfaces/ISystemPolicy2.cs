namespace MivoRia.Agent.Foundation.Policy.Interfaces
{
    /// <summary>
    /// Specifies system-level policy settings.
    /// </summary>
    public interface ISystemPolicy2: ISystemPolicy
    {
        /// <summary>
        /// Platform suffix used to target platform specific policies
        /// </summary>
        string PlatformPolicySuffix { get; }
    }
}
