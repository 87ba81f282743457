/*
 * Supplies the delimiters used in configuration keys and a platform suffix taken from the OS
 * TypeId. It also works out the active configuration environment, once, in the constructor. That
 * value starts as "PROD". Each policy source, in factory order, that defines
 * ActiveConfigurationEnvironment replaces it, and the replacement is logged to the console. The
 * final value is trimmed and upper-cased. If the final value is blank, construction fails with
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Agent.Foundation.Platform;

namespace MivoRia.Agent.Foundation.Policy.Internal
{
    internal class SystemPolicy : ISystemPolicy2
    {
        internal static readonly string _DefaultConfigurationEntryPolicyValueDelimiter = "_";
        internal static readonly string _DefaultConfigurationEnvironmentDelimiter = "|";

        #region Constants 

        private const string ActiveConfigurationEnvironmentKeyName = "ActiveConfigurationEnvironment";

        /// <summary>
        /// Holds the built-in values the properties return. Only the environment default can be
        /// replaced, and only by a setting from a policy source.
        /// </summary>
        private static class Default
        {
            public const string ActiveConfigurationEnvironment = "PROD";
            public const string ConfigurationEntryPolicyValueDelimiter = "_";
            public const string ConfigurationEnvironmentDelimiter = "|";
        }
        #endregion

        #region Properties

        protected IPlatform Platform { get; }
        protected IPolicySourceFactory PolicySourceFactory { get; }

        #endregion

        #region Properties 
        
        public string ConfigurationEntryPolicyValueDelimiter => Default.ConfigurationEntryPolicyValueDelimiter;
        public string ConfigurationEnvironmentDelimiter => Default.ConfigurationEnvironmentDelimiter;
        /// <summary>
        /// This is the text form of the OS TypeId, the same value PolicySourceFactory uses as its
        /// resolve key.
        /// </summary>
        public string PlatformPolicySuffix => Platform.OperatingSystem.TypeId.ToString();
        /// <summary>
        /// The initializer runs before the constructor body, so the lookup starts from "PROD".
        /// </summary>
        public string ActiveConfigurationEnvironment { get; private set; } = Default.ActiveConfigurationEnvironment;

        #endregion

        #region Constructors 

        public SystemPolicy(IPlatform platform, IPolicySourceFactory policySourceFactory)
        {
            Platform = platform;
            PolicySourceFactory = policySourceFactory;

            // The factory must be assigned first, because the lookup reads the sources through it.
            ActiveConfigurationEnvironment = GetActiveConfigurationEnvironmentSetting();
        }


        #endregion
        #region Protected methods

        protected virtual string GetActiveConfigurationEnvironmentSetting()
        {
            var configKey = ActiveConfigurationEnvironmentKeyName;
            var configValue = ActiveConfigurationEnvironment;

            IReadOnlyDictionary<string, string> temporaryConfiguration = null;

            // Sources come in ascending priority order, so the last source that defines the key
            // wins. For example, if an environment variable sets "dev ", the result is "DEV".
            foreach (var policySource in PolicySourceFactory.CreatePolicySources())
            {
                try
                {
                    string valueOutcome = null;
                    temporaryConfiguration = policySource.GetPolicyConfiguration();

                    // Only the exact key is read. Environment-prefixed forms such as
                    // "PROD|ActiveConfigurationEnvironment" are not considered, since the
                    // environment is still being decided.
                    if (temporaryConfiguration != null
                             &&
                         temporaryConfiguration.TryGetValue(configKey, out valueOutcome)
                       )
                    {
                        configValue = valueOutcome;
                        System.Console.WriteLine($"INFO: Config setting {configKey} overridden with value: {valueOutcome} by policy source: {policySource.GetType().Name}");
                    }
                }
                catch (InvalidDataException invalidDataEx)
                {
                    System.Console.WriteLine($"WARN: {policySource.GetType().Name}: {invalidDataEx.GetType().Name}: {invalidDataEx.Message},", invalidDataEx.InnerException.GetType().Name + ": " + invalidDataEx.InnerException.Message);
                    HandleInvalidDataExceptionFromPolicySource(policySource.GetType().Name,
                                                                invalidDataEx.GetType().Name + ": " + invalidDataEx.Message + ",",
                                                                invalidDataEx.InnerException);
                }
            }

            // Whitespace-only input such as "   " is rejected here, and the exception stops the
            // constructor.
            if (string.IsNullOrWhiteSpace(configValue))
                throw new ArgumentException("'ActiveConfigurationEnvironment' cannot be set to null, or an empty or all-whitespace string. Double-check your configuration file.");

            // Upper-casing makes "prod" and "PROD" give the same environment name for the ordinal
            // prefix match in PolicyDictionary.
            return configValue.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// The default does nothing, so beyond the console warning a failing source is skipped.
        /// </summary>
        protected virtual void HandleInvalidDataExceptionFromPolicySource(string policySourceName,
                                                                           string msg,
                                                                           Exception innerException)
        { }
        #endregion
    }
}
