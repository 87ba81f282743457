using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Install
{
    /// <summary>
    /// Self-update job of a MivoRia program. It runs only when the AutoInstall parameter is set; the
    /// program registers its kind (AddParameters) so that logging and job code can act by application type.
    /// The back-end publishing server it would consult is not part of this build: when active without
    /// an update source it only records its checks (see Stats).
    /// </summary>
    public class AutoInstall : Job
    {
        public enum ApplicationType
        {
            None = 0,
            Console,
            Service,
            Web,
            Tool,
            Client,
        }

        public const string ParameterAutoInstall = "AutoInstall";
        public const string ParameterAutoInstallConfigType = "AutoInstallConfigType";
        public const int MaxFatalExceptions = 10;

        private static readonly object LockInstance = new object();
        private static int _fatalExceptions;

        public static ApplicationType AppType { get; private set; }
        public static string ConfigType { get; set; } = "Production";
        public static bool ForceSslUsage { get; set; } = true;
        public static AutoInstall Instance { get; private set; }

        /// <summary>True when the AutoInstall parameter was set on the command line or in the configuration.</summary>
        public static bool IsActive
        {
            get
            {
                var parameter = ConfigParameterContainerSingleton.Parameters?[ParameterAutoInstall];
                return null != parameter && parameter.ValueBool;
            }
        }

        /// <summary>Counted by the logger; too many fatal exceptions make the job look for a fixed version.</summary>
        public static bool HasTooManyFatalExceptions => _fatalExceptions >= MaxFatalExceptions;

        public AutoInstallStats Stats { get; } = new AutoInstallStats();

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            AddParameters(parameters, AppType);
        }

        public static void AddParameters(ConfigParameterContainer parameters, ApplicationType applicationType)
        {
            AppType = applicationType;
            if (null == parameters || null != parameters[ParameterAutoInstall])
            {
                return;
            }
            parameters.Add(new ConfigParameter(ParameterAutoInstall, "Enables the automatic update of this program.", false));
            parameters.Add(new ConfigParameter(ParameterAutoInstallConfigType, "Configuration type (environment) of the installation.", ConfigType));
        }

        public static AutoInstall Init(ILogger log = null)
        {
            lock (LockInstance)
            {
                if (null == Instance)
                {
                    string configType = ConfigParameterContainerSingleton.Parameters?[ParameterAutoInstallConfigType]?.Value as string;
                    if (!string.IsNullOrEmpty(configType))
                    {
                        ConfigType = configType;
                    }
                    Instance = new AutoInstall { Log = log, Name = nameof(AutoInstall), RunFrequencySec = 3600 };
                }
                return Instance;
            }
        }

        public static void IncrementFatalExceptions()
        {
            System.Threading.Interlocked.Increment(ref _fatalExceptions);
        }

        public override bool DoWork()
        {
            Log?.Debug("AutoInstall: {0} ({1}) has no update source configured; nothing to install.", AppType, ConfigType);
            return true;
        }
    }
}
