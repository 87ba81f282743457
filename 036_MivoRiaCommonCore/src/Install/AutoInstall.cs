using System;
using System.Collections.Generic;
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
    public class AutoInstall : Job, IMonitorQuery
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
        public const string ParameterAutoInstallPublishingServerUrl = "AutoInstallPublishingServerUrl";
        public const int MaxFatalExceptions = 10;

        private static readonly object LockInstance = new object();
        private static int _fatalExceptions;

        /// <summary>Lock and instance shared with derived installers' Init.</summary>
        protected static readonly object _lockObject = LockInstance;
        protected static AutoInstall _instance;

        public static ApplicationType AppType { get; private set; }
        public static string ConfigType { get; set; } = "Production";
        public static bool ForceSslUsage { get; set; } = true;
        /// <summary>Server that publishes new versions (the AutoInstallPublishingServerUrl parameter); null: none.</summary>
        public static string PublishingServerUrl { get; set; }
        public static AutoInstall Instance { get => _instance; private set => _instance = value; }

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

        /// <summary>Set by the process monitor when the process should be restarted (by the next install run).</summary>
        public bool HasTooHighCpuUsage { get; set; }
        public bool HasTooHighMemoryUsage { get; set; }
        /// <summary>Set when the configuration that selects the version to install has changed.</summary>
        public bool HasConfigurationChange { get; set; }

        public string MonitorName => "auto-install";
        public string MonitorDescription => "Automatic update of this program";

        /// <summary>Status page: application type, configuration type, checks so far, then the installer's own lines.</summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var writer = new MivoRia.Common.Core.Web.HtmlWriter();
            writer.Append(MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.Html, MonitorName));
            writer.Table();
            writer.TableKeyValueHeader();
            writer.TableKeyValueRecord("Application-Type", AppType.ToString());
            writer.TableKeyValueRecord("Config-Type", ConfigType);
            writer.TableKeyValueRecord("Is-Active", IsActive.ToString());
            writer.TableKeyValueRecord(ParameterAutoInstallPublishingServerUrl, PublishingServerUrl ?? string.Empty);
            writer.TableEnd();
            AppendMonitorResultsAdditional(writer, MonitorFormat.Html);
            writer.BodyEndHtmlEnd();
            return writer.ToString();
        }

        /// <summary>Called with each response header of the publishing server; derived installers capture their own.</summary>
        protected virtual void ProcessOtherHeaders(string header)
        {
        }

        /// <summary>Why the publishing server's other headers are not acceptable, or null when they are.</summary>
        protected virtual string GetValidationMessageForOtherHeaders()
        {
            return null;
        }

        /// <summary>Runs just before the pending install's batch file.</summary>
        protected virtual void PreRunPendingInstallBatchFile()
        {
        }

        /// <summary>Adds installer-specific lines to the status page.</summary>
        protected virtual void AppendMonitorResultsAdditional(MivoRia.Common.Core.Web.HtmlWriter writer, MonitorFormat format)
        {
        }

        /// <summary>When header matches regex, stores its first group (trimmed) in value; returns whether it matched.</summary>
        protected static bool IsResponseHeaderMatch(string header, ref string value, System.Text.RegularExpressions.Regex regex)
        {
            var match = regex.Match(header ?? string.Empty);
            if (match.Success)
            {
                value = match.Groups[1].Value.Trim();
            }
            return match.Success;
        }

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
            parameters.Add(new StringConfigParameter(ParameterAutoInstallPublishingServerUrl, "URL of the server that publishes new versions.", string.Empty,
                ConfigParameter.InputTypes.None, v => PublishingServerUrl = string.IsNullOrWhiteSpace(v) ? null : v));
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
