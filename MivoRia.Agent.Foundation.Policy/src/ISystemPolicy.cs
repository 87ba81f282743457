namespace MivoRia.Agent.Foundation.Policy
{
    /// <summary>
    /// Specifies system-level policy settings.
    /// </summary>
    public interface ISystemPolicy
    {
        /// <summary>
        /// Gets the user-specified target environment to be targeted by the product when managing
        /// the environment of a process. For example, this may be used to specify
        /// the target framework version used by the agent in the process being managed.
        /// </summary>
        string ActiveConfigurationEnvironment { get; }

        /// <summary>
        /// Gets the policy value delimiter used to separate a policy name from its value when
        /// represented as a string. For example, a policy name of "MyApp", followed by the
        /// delimiter and, in turn, followed by a policy value of "MyAppSettings" defines a
        /// key/value pair of "MyApp" &lt;=&gt; "MyAppSettings". The delimiter must not appear in
        /// the name of a policy.
        /// </summary>
        string ConfigurationEntryPolicyValueDelimiter { get; }

        /// <summary>
        /// Gets the table entry delimiter used to separate a table name from a value name.
        /// This is typically included in the policy name, whereas, <see cref="ISystemPolicy.ConfigurationEntryPolicyValueDelimiter"/>
        /// separates the key/value pair. For example, a policy name "MyConfigTable>>MyPolicyName"
        /// defines two parts: "MyConfigTable" (the table name) and "MyPolicyName" (the value name).
        /// </summary>
        string ConfigurationEnvironmentDelimiter { get; }
    }
}
