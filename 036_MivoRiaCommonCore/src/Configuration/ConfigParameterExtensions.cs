namespace MivoRia.Common.Core.Configuration
{
    /// <summary>
    /// Extensions used when working with configuration parameters.
    /// </summary>
    public static class ConfigParameterExtensions
    {
        /// <summary>
        /// Adds a configuration parameter to a ConfigParameterContainer.
        /// </summary>
        /// <param name="param">The <see cref="ConfigParameter"/> being added.</param>
        /// <param name="parameters">The <see cref="ConfigParameterContainer"/> receiving the parameter.</param>
        public static void AddTo(this ConfigParameter param, ConfigParameterContainer parameters)
        {
            // Extension form of ConfigParameterContainer.Add, so a parameter can be registered
            // with a fluent call on the parameter itself.
            parameters.Add(param);
        }
    }
}
