using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Configuration
{
    /// <summary>
    ///   Valid inputs include parameters coming from the operating system's environment,
    ///   the command line, app.config file (NameValues), or the Windows registry.  The command line for Posix based OS's
    ///   (vs. DOS based OS's) are case-sensitive.
    /// </summary>
    /// <remarks>
    ///   Environment inputs can be combined with any of the other input types.  I.e. environment inputs can be
    ///   combined with command line, name values, or windows registry input types.  However, combining one of
    ///   the other three input types with each other is not practical or recommended.
    /// </remarks>
    public class ConfigParameterContainer
        : IConfigParameterContainer, IEquatable<ConfigParameterContainer>, IJsonReaderWriter, IJsonReader, IJsonWriter,
            IMonitorContent, IMonitorQuery, IRandomize
    {
        #region Parameter Keys and Limits

        private const string ParameterDebug = "d";
        private const string ParameterDebugDescription = "Allows debugging messages to appear in the default logger.";
        private const string ParameterIsServiceRunningAsConsole = "c";

        private const string ParameterIsServiceRunningAsConsoleDescription =
            "Allows the service to run as a console application.";

        private const string ParameterRunOnlyOnceSleepSec = "RunOnlyOnceSleepSec";

        private const string ParameterRunOnlyOnceSleepSecDescription =
            "Sets the seconds to wait for the process to complete its processing while running under run-once mode.";

        private const string ParameterShowBuild = "b";
        private const string ParameterShowBuildDescription = "Displays the application's build type.";
        private const string ParameterShowEnvironment = "e";
        private const string ParameterShowEnvironmentDescription = "Displays the application's intended environment.";
        private const string ParameterShowHelp = "h";
        private const string ParameterShowHelpDescription = "Displays help.";
        private const string ParameterShowVersion = "v";
        private const string ParameterShowVersionDescription = "Displays version.";
        private const string ParameterWinFormDimensions = "WinFormsDimensions";

        private const string ParameterWinFormDimensionsDescription =
            "Specifies the dimensions of the WinForms application when it last ran.";

        /// <summary>
        /// RunOnlyOnceSleepSec limits: the values passed are 3600, 60 and 86400 seconds, where
        /// 86400 is one day and 3600 is one hour; the field below starts from DefaultInt.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRunOnlyOnceSleepSecLimits =
            new ConfigParameterIntegerLimits(3600L, 60L,
                86400L);

        #endregion

        #region Parameter Names

        /// <summary>Flags how the environment should be given precedence relative to the other input types.</summary>
        /// <remarks>
        ///   When the flag is <c><b>true</b></c>, the environment input will be given precedence over the configuration
        ///   file and registry inputs.  When <c><b>false</b></c>, the configuration file input will be given precedence
        ///   over the environment and registry inputs.  Command line inputs are always applied last.
        /// </remarks>
        public bool UseAlternatePrecedence { get; set; }

        /// <summary>
        ///   Specifies <see cref="IConfigParameter" /> inputs are supplied from the command line.
        /// </summary>
        public const string ConfigurationInputCommandLine = "cmd";

        /// <summary>
        ///   Specifies <see cref="IConfigParameter" /> inputs are supplied from the application's default configuration file.
        /// </summary>
        public const string ConfigurationInputConfigFile = "cfg";

        /// <summary>
        ///   Specifies <see cref="IConfigParameter" /> inputs are supplied from environment variables.
        /// </summary>
        public const string ConfigurationInputEnvironment = "env";

        /// <summary>
        ///   Specifies <see cref="IConfigParameter" /> inputs are supplied from the Windows registry.
        /// </summary>
        public const string ConfigurationInputRegistry = "reg";

        public const string ConfigurationInputKey = "ConfigurationInput";
        public const string DefaultDatabasePrefix = "Sql";

        /// <summary>
        ///   The input types that are added to the <see cref="ConfigParameter.InputTypeFlags" /> of parameters
        ///   added to this container.
        /// </summary>
        private ConfigParameter.InputTypes _inputType = ConfigParameter.InputTypes.CommandLineRegistry;

        #endregion

        #region Version 2.0 Constant and Read-Only Declarations

        public static bool AllowDebug { get; private set; }

        /// <summary>
        ///   Signals whether <see cref="SetParameters" /> has been called and the <see cref="OptionFlags" />
        ///   property has been set.  At this point, the <see cref="OptionFlags" /> property is read-only.
        /// </summary>
        private bool _hasSetParameters;

        private System.Configuration.Configuration _config;
        private IDictionary<string, IConfigParameter> _hashParameters = new Dictionary<string, IConfigParameter>();
        private ILogger _log;

        /// <summary>
        ///   Maximum number of seconds to allow a runOnlyOnce process to complete when running under 'c', or console,
        ///   mode (vs. running as a service mode).
        /// </summary>
        private int _runOnlyOnceSleepSec = ParameterRunOnlyOnceSleepSecLimits.DefaultInt;

        private NameValueCollection _nameValues;
        /// <summary>
        /// This default is replaced by the options passed to every constructor.
        /// </summary>
        private Options _optionFlags = Options.LogParametersHelpVersion;
        private RegistryUtility _reg;

        #endregion

        #region Version 2.0 Constructors and Access Methods

        private string _configType;
        private string _processNameVersion;
        private string _databasePrefix = DefaultDatabasePrefix;
        private string _description;
        private string _databaseConnectionString;
        private string _winFormDimensions;
        private const string FormatPropertyException = "The 'ConfigParameterContainer.{0}' property cannot be modified once the option-based parameters have already been obtained via the 1st call to 'GetValues'.";
        private const string FormatMethodException = "The 'ConfigParameterContainer.{0}' method cannot be called once the option-based parameters have already been obtained via the 1st call to 'GetValues'.";

        /// <summary>
        ///   Constructs the object with no options and with <see cref="ConfigParameter.InputTypes.NameValueCollection" />
        ///   as its input type.
        /// </summary>
        public ConfigParameterContainer() : this(
            ProcessUtility.ApplicationDescription,
            Options.None,
            ConfigParameter.InputTypes.NameValueCollection,
            null, null)
        {
        }

        /// <summary>
        ///   Explicitly sets the <see cref="ConfigParameter.InputTypes" /> to <see cref="ConfigParameter.InputTypes.None" />prior to allowing
        ///   the constructor to delegate to the next available constructor, which is described to the right.
        /// </summary>
        /// <param name="description">
        ///   Value sets <see cref="Description" /> property within the object.  Value is typically setto
        ///   <see cref="ProcessUtility.ApplicationDescription" />.
        /// </param>
        public ConfigParameterContainer(string description) : this(
            description, Options.None, ConfigParameter.InputTypes.None, null,
            null)
        {
        }

        /// <summary>
        ///   Explicitly sets the <see cref="ConfigParameter.InputTypes" /> to <see cref="ConfigParameter.InputTypes.None" />prior to allowing
        ///   the constructor to delegate to the next available constructor, which is described to the right.
        /// </summary>
        /// <param name="options">The set of options to include.  See <see cref="Options" />.</param>
        public ConfigParameterContainer(Options options) : this(ProcessUtility.ApplicationDescription, options,
            ConfigParameter.InputTypes.None, null, null)
        {
        }

        /// <summary>
        ///   Explicitly sets the <see cref="ConfigParameter.InputTypes" /> to <see cref="ConfigParameter.InputTypes.None" />prior to allowing
        ///   the constructor to delegate to the next available constructor, which is described to the right.
        /// </summary>
        /// <param name="description">
        ///   Value sets <see cref="Description" /> property within the object.  Value is typically setto
        ///   <see cref="ProcessUtility.ApplicationDescription" />.
        /// </param>
        /// <param name="options">The set of options to include.  See <see cref="Options" />.</param>
        public ConfigParameterContainer(string description, Options options) : this(
            description, options, ConfigParameter.InputTypes.None, null,
            null)
        {
        }

        /// <summary>
        ///   Explicitly sets the <see cref="ConfigParameter.InputTypes" /> to <see cref="ConfigParameter.InputTypes.None" />prior to allowing
        ///   the constructor to delegate to the next available constructor, which is described to the right.
        /// </summary>
        /// <param name="options">The set of options to include.  See <see cref="Options" />.</param>
        /// <param name="regKey">
        ///   If <paramref name="regKey" /> is set, its value will be used to set the <see cref="RegistryKey" />
        ///   property of this object.
        /// </param>
        public ConfigParameterContainer(Options options, string regKey) : this(ProcessUtility.ApplicationDescription,
            options, ConfigParameter.InputTypes.None, regKey, null)
        {
        }

        /// <param name="description">
        ///   If <paramref name="description" /> is not <b>null</b>, its value will be used to set the <see cref="Description" />
        ///   property of this object.
        /// </param>
        /// <param name="options">The set of options to include.  See <see cref="Options" />.</param>
        /// <param name="regKey">
        ///   If <paramref name="regKey" /> is set, its value will be used to set the <see cref="RegistryKey" />
        ///   property of this object.
        /// </param>
        public ConfigParameterContainer(string description, Options options, string regKey) : this(description, options,
            ConfigParameter.InputTypes.None, regKey, null)
        {
        }

        /// <summary>
        ///   Explicitly sets the <see cref="RegistryKey" /> to its default value of <c><b>null</b></c> prior to allowing
        ///   the constructor to delegate to another constructor.
        /// </summary>
        /// <param name="options">The set of options to include.  See <see cref="Options" />.</param>
        /// <param name="inputType">Determines the input types used to support the application.</param>
        public ConfigParameterContainer(Options options, ConfigParameter.InputTypes inputType) : this(
            ProcessUtility.ApplicationDescription, options, inputType, null, null)
        {
        }

        /// <summary>
        ///   Allows the constructor to delegate to the next available constructor, which is described to the right.
        /// </summary>
        /// <param name="description">
        ///   If <paramref name="description" /> is not <b>null</b>, its value will be used to set the <see cref="Description" />
        ///   property of this object.
        /// </param>
        /// <param name="options">The set of options to include.  See <see cref="Options" />.</param>
        /// <param name="inputType">Determines the input types used to support the application.</param>
        public ConfigParameterContainer(string description, Options options, ConfigParameter.InputTypes inputType) : this(
            description, options, inputType,
            null)
        {
        }

        /// <summary>
        ///   Allows the constructor to delegate to the next available constructor, which is described to the right.
        /// </summary>
        /// <param name="options">The set of options to include.  See <see cref="Options" />.</param>
        /// <param name="inputType">Determines the input types used to support the application.</param>
        /// <param name="regKey">
        ///   If <paramref name="regKey" /> is set, its value will be used to set the <see cref="RegistryKey" />
        ///   property of this object.
        /// </param>
        public ConfigParameterContainer(Options options, ConfigParameter.InputTypes inputType, string regKey) : this(
            ProcessUtility.ApplicationDescription,
            options, inputType, regKey, null)
        {
        }

        /// <summary>
        ///   Allows the constructor to delegate to the next available constructor, which is described to the right.
        /// </summary>
        /// <param name="description">
        ///   If <paramref name="description" /> is not <b>null</b>, its value will be used to set the <see cref="Description" />
        ///   property of this object.
        /// </param>
        /// <param name="options">The set of options to include.  See <see cref="Options" />.</param>
        /// <param name="inputType">Determines the input types used to support the application.</param>
        /// <param name="regKey">
        ///   If <paramref name="regKey" /> is set, its value will be used to set the <see cref="RegistryKey" />
        ///   property of this object.
        /// </param>
        public ConfigParameterContainer(string description, Options options, ConfigParameter.InputTypes inputType,
            string regKey) : this(description, options, inputType, regKey, null)
        {
        }

        /// <summary>
        ///   Allows the constructor to delegate to the next available constructor, which is described to the right.
        /// </summary>
        /// <param name="options">The set of options to include.  See <see cref="Options" />.</param>
        /// <param name="inputType">Determines the input types used to support the application.</param>
        /// <param name="regKey">
        ///   If <paramref name="regKey" /> is set, its value will be used to set the <see cref="RegistryKey" />
        ///   property of this object.
        /// </param>
        /// <param name="databasePrefix">
        ///   If <paramref name="databasePrefix" /> is not <b>null</b>, its value will be used to initialize
        ///   the value of <see cref="DatabasePrefix" />.
        /// </param>
        public ConfigParameterContainer(Options options, ConfigParameter.InputTypes inputType, string regKey,
            string databasePrefix) : this(ProcessUtility.ApplicationDescription, options, inputType, regKey, databasePrefix)
        {
        }

        /// <summary>
        ///   Primary constructor to which all constructors eventually delegate.
        /// </summary>
        /// <param name="description">
        ///   Value sets <see cref="Description" /> property within the object.  Value is typically setto
        ///   <see cref="ProcessUtility.ApplicationDescription" />.
        /// </param>
        /// <param name="options">The set of options to include.  See <see cref="Options" />.</param>
        /// <param name="inputType">Determines the input types used to support the application.</param>
        /// <param name="databasePrefix">
        ///   If <paramref name="databasePrefix" /> is not <b>null</b>, its value will be used to initialize
        ///   the value of <see cref="DatabasePrefix" />.
        /// </param>
        /// <param name="regKey">
        ///   If <paramref name="regKey" /> is set, its value will be used to set the
        ///   <see cref="RegistryKey" /> property of this object.
        /// </param>
        public ConfigParameterContainer(string description, Options options, ConfigParameter.InputTypes inputType,
            string regKey, string databasePrefix)
        {
            string descriptionLocal = description;
            // The description falls back first to the application description and then to the
            // application name, because the Description setter rejects null or empty strings.
            if (descriptionLocal == null || descriptionLocal.Length == 0)
            {
                descriptionLocal = ProcessUtility.ApplicationDescription;
                if (descriptionLocal == null || descriptionLocal.Length == 0) descriptionLocal = ProcessUtility.ApplicationName;
            }

            Description = descriptionLocal;

            _optionFlags = options;

            _inputType = inputType;
            if (databasePrefix != null)
            {
                _databasePrefix = databasePrefix;
            }

            if (regKey != null)
            {
                RegistryKey = regKey;
            }

            // Only the first container registered under the monitor name "configuration" is served
            // by the monitor. Later instances are not added.
            MonitorQuerySingleton mqs = MonitorQuerySingleton.Instance;
            IMonitorQuery iMonitorQuery = mqs[MonitorName];
            if (iMonitorQuery == null)
            {
                mqs.Add(this);
            }

            // The first container constructed becomes the process-wide singleton. Later instances
            // do not replace it.
            if (ConfigParameterContainerSingleton.Parameters == null)
            {
                ConfigParameterContainerSingleton.Parameters = this;
            }
        }

        /// <summary>
        ///   Gets the value of the key named
        ///   <c><b>ConfigType</b></c> within the appSettings section of the specified app.config or exe.config file.
        /// </summary>
        public string ConfigType => _configType;

        public int Count => _hashParameters.Count;

        public string DatabaseConnectionString
        {
            get
            {
                string o = _databaseConnectionString;
                // The connection string is built lazily and cached, but only once SetParameters
                // has added the database parameters. A null result is not cached, so the next read
                // tries again.
                if (o == null && HasOptionDatabase && _hasSetParameters)
                    _databaseConnectionString = DatabaseUtility.GetConnectionString(this);

                return _databaseConnectionString;
            }
        }

        /// <summary>
        ///   The class uses the string value of this property to prefix the above database connection parameters.  For example,
        ///   if the database prefix is set to <b><i>"Sql"</i></b>, the settings file used by an instance of this class will
        ///   search
        ///   for connection string parameters whose first three characters correspond to
        ///   <b><i>"SqlServer"</i>, <i>"SqlDatabase"</i>, <i>"SqlDomain"</i>, <i>"SqlUserName"</i></b>, and
        ///   <b><i>"SqlPassword"</i></b>.
        /// </summary>
        public string DatabasePrefix
        {
            get => _databasePrefix;
            set
            {
                // This check reads the old field rather than value, so it throws only when the
                // current prefix is null. A null value is still accepted.
                if (_hasSetParameters) throw new ConfigParameterContainerException(String.Format(CultureInfo.InvariantCulture, FormatPropertyException, "DatabasePrefix"));
                if (_databasePrefix == null) throw new ArgumentException("The 'ConfigParameterContainer.DatabasePrefix' property cannot be set to null.");
                _databasePrefix = value;
            }
        }

        /// <summary>
        ///   The <see cref="Description" /> is a free form string that should describe to a reader the purpose of the
        ///   specified object.
        /// </summary>
        public string Description
        {
            get => _description;
            private set => ConfigParameter.SetMember(ref _description, value, 65535, $"{nameof(ConfigParameterContainer)}.{nameof(Description)}",
                ConfigParameter.SetMemberOptions.Log | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString |
                ConfigParameter.SetMemberOptions.ThrowExceptionOnNullOrEmptyOnly);
        }

        /// <summary>
        ///   Determines whether the instance of this class has the <c><b>database</b></c> option flagged within the
        ///   <c><b>options</b></c> flags passed to the constructor.
        /// </summary>
        public bool HasOptionDatabase => Options.Database == (_optionFlags & Options.Database);

        /// <summary>
        ///   Determines whether the instance of this class has the <c><b>help</b></c> option flagged within the
        ///   <c><b>options</b></c> flags passed to the constructor.
        /// </summary>
        public bool HasOptionHelp => Options.Help == (_optionFlags & Options.Help);

        /// <summary>
        ///   Determines whether the instance of this class has the <c><b>isServiceRunningAsConsole</b></c> option flagged within the
        ///   <c><b>options</b></c> flags passed to the constructor.
        /// </summary>
        public bool HasOptionIsServiceRunningAsConsole => Options.IsServiceRunningAsConsole == (_optionFlags & Options.IsServiceRunningAsConsole);

        /// <summary>
        ///   Indicates whether the object has the option of logging the parameters that were just parsed from the command line.
        /// </summary>
        public bool HasOptionLogParameters => Options.LogParameters == (_optionFlags & Options.LogParameters);

        /// <summary>
        ///   Determines whether the instance of this class has the <c><b>start</b></c> option flagged within the
        ///   <c><b>options</b></c> flags passed to the constructor.
        /// </summary>
        public bool HasOptionLogStart => Options.LogStart == (_optionFlags & Options.LogStart);

        /// <summary>
        ///   Determines whether the instance of this class has the <c><b>version</b></c> option flagged within the
        ///   <c><b>options</b></c> flags passed to the constructor.
        /// </summary>
        public bool HasOptionVersion => Options.Version == (_optionFlags & Options.Version);

        /// <summary>
        ///   Determines whether the instance of this class has the <c><b>isWinForm</b></c> option flagged within the
        ///   <c><b>options</b></c> flags passed to the constructor.
        /// </summary>
        public bool HasOptionIsWinForm => Options.IsWinForm == (_optionFlags & Options.IsWinForm);

        /// <summary>
        ///   Valid inputs include parameters coming from the operating system's environment, the command line,
        ///   app.config file (NameValues), or the Windows registry.
        ///   <para>
        ///     This property flags the set of parameters coming into the
        ///     application by setting the <see cref="ConfigParameter.InputTypes" />.  Setting this property to
        ///     <see cref="ConfigParameter.InputTypes.None" /> indicates that
        ///     <see cref="UsesCommandLine" />, <see cref="UsesNameValueCollection" />, <see cref="UsesRegistry" />, and
        ///     <see cref="UsesRegistryOptional" /> should be
        ///     <c><b>false</b></c>.  This property serves as the default value for any parameters added to this class afterwards.
        ///   </para>
        ///   <para>
        ///     Note that after the first batch of parameters have been added to this class and
        ///     <see cref="GetValues()" /> or <see cref="GetValues(string[])" />
        ///     has been called once, the value of this property cannot be changed.  Changing this property after this point
        ///     results in an exception.
        ///   </para>
        /// </summary>
        /// <remarks>
        ///   Environment inputs can be combined with any of the other input types.  I.e. environment inputs can be
        ///   combined with command line, name values, or windows registry input types.  However, combining one of
        ///   the other three input types with each other is not practical or recommended.
        /// </remarks>
        public ConfigParameter.InputTypes InputType
        {
            get => _inputType;
            set
            {
                if (_hasSetParameters) throw new ConfigParameterContainerException(
                    string.Format(CultureInfo.InvariantCulture, FormatPropertyException, "InputType"));
                _inputType = value;
            }
        }

        /// <summary>
        ///   Returns <see langword="true" /> if <see cref="ParameterDebug" />
        ///   was specified or <see langword="false" /> if not.
        /// </summary>
        public bool IsDebug
        {
            get
            {
                var b = false;
                IConfigParameter param = this[ParameterDebug];
                if (param != null) b = param.ValueBool;
                return b;
            }
        }

        /// <summary>
        ///   Indicates whether the program must be run as a console application.  Returns the bool value of the setting
        ///   <see cref="ParameterIsServiceRunningAsConsole" />.
        /// </summary>
        /// <returns>The bool value of the setting <see cref="ParameterIsServiceRunningAsConsole" /></returns>
        public bool IsServiceRunningAsConsole
        {
            get
            {
                var b = false;
                if (HasOptionIsServiceRunningAsConsole)
                {
                    IConfigParameter param = this[ParameterIsServiceRunningAsConsole];
                    if (param != null) b = param.ValueBool;
                }

                return b;
            }
        }

        /// <summary>
        ///   Specifies the current instance of an <see cref="ILogger" />.  If no logger has been set,
        ///   the static instance of the <see cref="LoggerSingleton" /> is returned.
        /// </summary>
        public ILogger Log
        {
            get => _log ?? LoggerSingleton.Log;
            set => _log = value;
        }

        /// <summary>
        ///   Flags the options that the specific instance of the <see cref="ConfigParameterContainer" /> class supports.
        /// </summary>
        public Options OptionFlags
        {
            get => _optionFlags;
            set
            {
                if (_hasSetParameters) throw new ConfigParameterContainerException(String.Format(CultureInfo.InvariantCulture, FormatPropertyException, "OptionsFlags"));
                _optionFlags = value;
            }
        }

        /// <summary>
        ///   Returns the <see cref="ProcessUtility.ApplicationNameVersion" /> for the exe file that supplied the various
        ///   parameters through a <see cref="System.Configuration.Configuration" /> object and/or its command-line.
        /// </summary>
        public string ProcessNameVersion
        {
            get
            {
                string processNameVersion = _processNameVersion;
                if (processNameVersion == null) _processNameVersion = processNameVersion = ProcessUtility.ApplicationNameVersion;

                return processNameVersion;
            }
        }

        /// <summary>
        ///   Gets the singleton instance of <see cref="RegistryUtility" /> contained within the class.
        ///   <para>
        ///     NOTE: The registry key must be set using the <see cref="RegistryKey" /> property
        ///     before any usages of this property.
        ///   </para>
        /// </summary>
        public RegistryUtility Reg => _reg;

        /// <summary>
        ///   Initializes a new instance of the <see cref="RegistryUtility" /> class and attaches it to the
        ///   <see cref="Reg" /> property.
        ///   <para>
        ///     NOTE: Setting the value of this property must be done
        ///     before any usages of the <see cref="Reg" /> property, which is described above.
        ///   </para>
        /// </summary>
        public string RegistryKey
        {
            get => _reg?.Key;
            set
            {
                if (_hasSetParameters) throw new ConfigParameterContainerException(String.Format(CultureInfo.InvariantCulture, FormatPropertyException, "RegistryKey"));
                // The registry exists only on Windows; elsewhere the values come from the other sources.
                if (value != null && OperatingSystem.IsWindows())
                {
                    if (_reg == null) _reg = new RegistryUtility(value);
                    else _reg.Key = value;
                }
                else
                {
                    _reg = null;
                }
            }
        }

        /// <summary>
        ///   Maximum number of seconds to allow a runOnlyOnce process to complete when running under 'c', or console,
        ///   mode (vs. running as a service mode).
        /// </summary>
        public int RunOnlyOnceSleepSec => _runOnlyOnceSleepSec;

        /// <summary>
        ///   Specifies whether <see cref="IConfigParameter" /> inputs are supplied from the command line.
        /// </summary>
        public bool UsesCommandLine => ConfigParameter.InputTypes.CommandLine == (_inputType & ConfigParameter.InputTypes.CommandLine);

        /// <summary>
        ///   Specifies whether <see cref="IConfigParameter" /> inputs are supplied from a application's configuration file or
        ///   through a dynamically
        ///   assigned <see cref="NameValueCollection" /> object.
        /// </summary>
        public bool UsesNameValueCollection => ConfigParameter.InputTypes.NameValueCollection == (_inputType & ConfigParameter.InputTypes.NameValueCollection);

        /// <summary>
        ///   Specifies whether <see cref="IConfigParameter" /> inputs are supplied from the Windows registry.
        /// </summary>
        public bool UsesRegistry => ConfigParameter.InputTypes.Registry == (_inputType & ConfigParameter.InputTypes.Registry);

        /// <summary>
        ///   Denotes whether <see cref="IConfigParameter" /> inputs are supplied from the Windows registry, while its
        ///   settings remain
        ///   optional and not required as they are with <see cref="UsesRegistry" />.
        /// </summary>
        public bool UsesRegistryOptional => ConfigParameter.InputTypes.RegistryOptional == (_inputType & ConfigParameter.InputTypes.RegistryOptional);

        /// <summary>
        ///   Returns the name of the query being monitored.
        /// </summary>
        public virtual string MonitorName => "configuration";

        /// <summary>Returns a description of the query.</summary>
        public virtual string MonitorDescription => "Displays the set of configuration settings.";

        /// <summary>
        ///   Gets or sets the current instance of the <see cref="NameValueCollection" /> class that has been initialized either
        ///   by the <see cref="SetConfiguration(NameValueCollection)" /> method prior to <see cref="GetValues(string[])" />
        ///   being called
        ///   or through the <see cref="SetConfiguration(string,bool)" /> method when it called the
        ///   <see cref="ConfigurationManager.AppSettings" /> to retrieve its NameValueCollection.
        /// </summary>
        /// <returns>
        ///   Returns the instance of <see cref="NameValueCollection" /> reflecting the <see cref="ConfigurationManager.AppSettings" /> specified in the
        ///   configuration file.
        /// </returns>
        public NameValueCollection NameValues { get => _nameValues; set
            {
                if (_hasSetParameters) throw new ConfigParameterContainerException(String.Format(CultureInfo.InvariantCulture, FormatPropertyException, "NameValues"));
                _nameValues = value;
            }
        }

        /// <summary>
        ///   Returns an <see cref="ICollection{IConfigParameter}" /> reflecting all the <see cref="IConfigParameter" /> instances
        ///   that are currently part
        ///   of the <see cref="ConfigParameterContainer" />.
        /// </summary>
        public ICollection<IConfigParameter> Parameters => _hashParameters.Values;

        /// <summary>
        ///   Clears all parameters from the parameter container class.
        /// </summary>
        public void Clear()
        {
            // Clearing resets the set-parameters flag, so the locked setters can be changed again
            // and the built-in parameters are re-added on the next GetValues.
            _hasSetParameters = false;
            _hashParameters.Clear();
        }

        /// <summary>
        ///   Clears all parameter values while leaving all parameters in tact.
        /// </summary>
        public void ClearValues()
        {
            foreach (var param in _hashParameters) param.Value.Clear();
        }

        /// <summary>
        ///   Attempts to set the configuration file related to the service from the default path and application
        ///   name settings within the current <see cref="AppDomain" />.
        /// </summary>
        public void SetConfiguration()
        {
            SetConfiguration(null, false);
        }

        /// <summary>
        ///   Attempts to set the configuration file related to the service from the referenced <c><paramref name="exePath" />
        ///   </c>.  If the path is
        ///   <c><b>null</b></c>, the default path and application name to the service will be derived from the current
        ///   <see cref="AppDomain" />.
        ///   <para />
        ///   NOTE: If the first call to <see cref="GetValues(string[])" /> has already been made, an exception is thrown.
        /// </summary>
        /// <param name="exePath">
        ///   The fully qualified path and exe name for the service whose configuration file is to be loaded.
        /// </param>
        /// <param name="useMappedExeConfiguration">
        ///   When <c><b>true</b></c>, <paramref name="exePath" /> is treated as the configuration file itself.
        /// </param>
        public void SetConfiguration(string exePath, bool useMappedExeConfiguration = false)
        {
            if (_hasSetParameters)
                throw new ConfigParameterContainerException(string.Format(CultureInfo.InvariantCulture, FormatMethodException, "SetConfigurationFile"));

            // This uses the explicitly assigned logger only; without one, configuration errors are
            // silently swallowed.
            var log = _log as Logger;

            try
            {
                // AppSettings of the running executable is tried first. An explicit exePath, or
                // empty or missing settings, causes the file to be opened directly instead.
                _nameValues = ConfigurationManager.AppSettings;
                if (_nameValues is null || _nameValues.Count == 0 || (exePath is not null))
                {
                    if (exePath is null) _config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    else if (useMappedExeConfiguration) _config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap{ExeConfigFilename = exePath}, ConfigurationUserLevel.None);
                    else _config = ConfigurationManager.OpenExeConfiguration(exePath);

                    if (_config is not null)
                    {
                        KeyValueConfigurationCollection configCollection = _config.AppSettings.Settings;
                        // When the opened file has no appSettings entries, _nameValues keeps the
                        // possibly empty AppSettings collection from above.
                        if (0 < configCollection.Count)
                        {
                            _nameValues = new NameValueCollection(configCollection.Count);
                            foreach (KeyValueConfigurationElement element in configCollection) _nameValues.Add(element.Key, element.Value);
                        }
                    }
                }

                if (_nameValues is not null)
                {
                    _configType = _nameValues["ConfigType"];

                    // A ConfigurationInput entry replaces the whole input type rather than adding
                    // to it. Entries are lowercased, split on commas with no trimming, and unknown
                    // tokens are ignored. For example, "cmd,env" gives CommandLine | Environment,
                    // but "cmd, env" gives only CommandLine, because " env" matches nothing.
                    string configProcess = _nameValues[ConfigurationInputKey];
                    if (configProcess is not null)
                    {
                        var sa = configProcess.ToLower().Split(',');
                        var inputTypes = ConfigParameter.InputTypes.None;
                        foreach (string s in sa)
                        {
                            if (s is null) continue;

                            switch (s)
                            {
                                case ConfigurationInputCommandLine:
                                    inputTypes |= ConfigParameter.InputTypes.CommandLine;
                                    break;

                                case ConfigurationInputConfigFile:
                                    inputTypes |= ConfigParameter.InputTypes.NameValueCollection;
                                    break;

                                case ConfigurationInputEnvironment:
                                    inputTypes |= ConfigParameter.InputTypes.Environment;
                                    break;

                                case ConfigurationInputRegistry:
                                    inputTypes |= ConfigParameter.InputTypes.Registry;
                                    break;
                            }
                        }

                        _inputType = inputTypes;
                    }

                    string rootDirectory = _nameValues["RootDirectory"];
                    // This has effect only when a Logger instance was assigned to Log beforehand;
                    // the singleton fallback is not consulted.
                    if (rootDirectory is not null && log?.LogFileObject is not null) log.LogFileObject.DirectoryName = FileUtility.ConcatenateDirectoryAndFile(rootDirectory, FileUtility.DirectoryLog);
                }
            }
            catch (ConfigurationErrorsException ce)
            {
                log?.Exception(ce);
            }
        }

        /// <summary>
        ///   Sets the current instance of the <see cref="NameValueCollection" /> class that will be used to
        ///   support the call to <see cref="GetValues()" />.
        /// </summary>
        public void SetConfiguration(NameValueCollection nameValueCollection)
        {
            if (_hasSetParameters)
                throw new ConfigParameterContainerException(string.Format(CultureInfo.InvariantCulture,
                    FormatMethodException,
                    "SetConfigurationFile"));

            _nameValues = nameValueCollection;
        }

        /// <summary>
        ///   Gets the values of configuration parameters from the set of <see cref="IConfigParameter" />
        ///   objects within their respective areas based on how each <see cref="IConfigParameter" /> object
        ///   has been set in <see cref="ConfigParameter.InputTypeFlags" /> property.
        ///   <para>
        ///     The command-line arguments are derived from the .NET runtime environment.
        ///   </para>
        /// </summary>
        /// <exception cref="ConfigParameterException">
        ///   Exception encountered attempting to set the values of either the
        ///   file configuration or the
        ///   registry portions of the parameters.
        /// </exception>
        public void GetValues()
        {
            GetValues((string[])null);
        }

        /// <summary>
        ///  Gets the values of configuration parameters from the set of <see cref="IConfigParameter" />
        ///   objects within their respective areas based on how each <see cref="IConfigParameter" /> object
        ///   has been set in <see cref="ConfigParameter.InputTypeFlags" /> property.
        ///   <para>
        ///     If <c><paramref name="args" /></c> is set to <c><b>null</b></c>, the command-line arguments
        ///     of the .NET runtime environment will be used as args.
        ///   </para>
        /// </summary>
        /// <param name="args">
        ///   This parameter needs to be set to <c><b>null</b></c> to refresh the internal command-line arguments
        ///   values from the .NET runtime environment.
        /// </param>
        /// <exception cref="ConfigParameterException">
        ///   Exception encountered attempting to set the values of either the
        ///   file configuration or the
        ///   registry portions of the parameters.
        /// </exception>
        public void GetValues(string[] args)
        {
            // The local copy can be cleared below when there are no arguments, while
            // UsesCommandLine still reports the configured input type.
            var useCommandLine = UsesCommandLine;
            // An empty collection is treated the same as no collection, so name values are never
            // applied from it.
            var useNameValues = _nameValues != null && 0 < _nameValues.Count;
            IConfigParameter param = null;
            ConfigParameter param2;
            var allErrors = new StringBuilder();

            if (useCommandLine)
            {
                // A null args means the process arguments are used. Element 0 is the program path,
                // so it is skipped. When there are no real arguments, args stays null and the
                // command line is ignored.
                if (args is null)
                {
                    var sa = Environment.GetCommandLineArgs();
                    int c = sa.Length;
                    if (1 < c)
                    {
                        var alist = new List<string>();
                        for (var i = 1; i < c; i++)
                            alist.Add(sa[i]);
                        args = alist.ToArray();
                    }
                }

                // An empty argument array turns off command-line reading entirely, so no parameter
                // is read from it.
                useCommandLine = args is not null && 0 < args.Length;
            }

            // SetParameters must run before the loop so that the built-in option parameters, such
            // as help and version, are in the dictionary and receive values. It also locks the
            // InputType, OptionFlags, RegistryKey, NameValues and DatabasePrefix setters.
            SetParameters();

            foreach (var param1 in _hashParameters)
            {
                param = param1.Value;

                // The first source read is overwritten by any later source that sets a value. With
                // UseAlternatePrecedence false, the environment is read first, then the registry,
                // then the configuration file, so the file wins. With it true, the file is read
                // first and the environment last, so the environment wins.
                if (UseAlternatePrecedence & useNameValues) param.SetValueFromNameValueCollection(_nameValues);
                else if (!UseAlternatePrecedence && param.UsesEnvironment) param.SetValueFromEnvironment();

                param2 = param as ConfigParameter;
                // Registry-backed parameters fall back to the container's registry utility when
                // they have none of their own; it is null unless RegistryKey was set, so they then
                // read with no key.
                if (param2?.UsesRegistry == true || param2?.UsesRegistryOptional == true)
                {
                    if (param2.Reg is null) param2.Reg = _reg;
                    param2.SetValueFromRegistry();
                }

                // This is the second half of the precedence rule: whichever of environment or name
                // values was not read earlier is read here, after the registry, so it overrides
                // both earlier sources.
                if (UseAlternatePrecedence && param.UsesEnvironment) param.SetValueFromEnvironment();
                else if (!UseAlternatePrecedence & useNameValues) param.SetValueFromNameValueCollection(_nameValues);

                // The command line is always applied last, so it overrides every other source for
                // the same parameter.
                if (useCommandLine) param.SetValueFromCommandLine(args);

                // Missing required values are collected instead of thrown one at a time, so a
                // single error message names every parameter still unset.
                if (param.IsRequired && param.Value is null)
                {
                    if (0 < allErrors.Length) allErrors.Append("\r\n");
                    allErrors.AppendFormat(CultureInfo.InvariantCulture, "The parameter '{0}' must be set.",
                        param.Name);
                }

                // ValueOriginal is captured after all sources are applied, so it holds the merged
                // start-up value and not the value from any single source.
                param.ValueOriginal = param.Value;
            }

            if (0 < allErrors.Length)
            {
                // This tests the container's input type, not the local flag, so a command-line
                // program with no arguments still prints the errors and exits with code 1 instead
                // of throwing.
                if (UsesCommandLine)
                {
                    Console.WriteLine(allErrors.ToString());
                    Environment.Exit(1);
                }
                else
                {
                    throw new ConfigParameterContainerException(allErrors.ToString());
                }
            }

            // The log directory is reset to the default log folder after all values are read,
            // unless a RootDirectory setting supplied it earlier in SetConfiguration.
            var logger = _log as Logger;
            if (logger is not null &&
                _nameValues?["RootDirectory"] is null &&
                logger.LogFileObject is not null &&
                !string.Equals(logger.LogFileObject.DirectoryName, FileUtility.DirectoryLog,
                    StringComparison.OrdinalIgnoreCase)) logger.LogFileObject.DirectoryName = FileUtility.DirectoryLog;

            if (HasOptionLogStart)
                LogStart();

            if (HasOptionLogParameters)
                LogParameters();

            // Email setup runs last, after the start and parameter entries are logged, so those
            // entries are written first.
            logger?.InitializeEmail();
        }

        /// <summary>
        ///   Updates the values of the contained parameters from the supplied name/value pairs and logs the
        ///   parameters whose values changed.
        /// </summary>
        public void UpdateValues(IDictionary<string, string> nameValues)
        {
            // Nothing is done for an empty update, so SetParameters is not triggered by it.
            if (nameValues is null || nameValues.Count == 0) return;
            SetParameters();

            ILogger log = Log;
            IConfigParameter configParameter = null;
            var updatedNames = new List<string>();
            var lengthParameterNameMax = 0;
            foreach (var kvp in nameValues)
            {
                var key = kvp.Key;
                var value = kvp.Value;
                if (_hashParameters.TryGetValue(key, out configParameter))
                {
                    // Unchanged values are skipped by ordinal string comparison, so they are
                    // neither reapplied nor logged as updated.
                    if (string.Equals(value, configParameter.ValueString)) continue;
                    try
                    {
                        configParameter.SetValueFromNameValue(kvp.Value, true);
                        updatedNames.Add(key);
                        // This tracks the longest updated name so the logged key and value columns
                        // line up.
                        if (key.Length > lengthParameterNameMax) lengthParameterNameMax = key.Length;
                    }
                    catch (Exception e)
                    {
                        // A failed update is logged and skipped, leaving the other updates
                        // applied; the failed name is not listed as updated.
                        log?.Exception(e);
                    }
                }
            }

            if (0 < updatedNames.Count)
            {
                var sb = new StringBuilder();
                updatedNames.Sort();
                sb.Append("<< UPDATED PARAMETERS >>\r\n");
                foreach (var updatedName in updatedNames)
                {
                    configParameter = _hashParameters[updatedName];
                    string display = configParameter.GetDisplayParameterKeyValue(lengthParameterNameMax);
                    if (display is not null) sb.Append(display);
                }

                log?.Info(sb.ToString());
            }
        }

        /// <summary>
        ///   Gets the parameter from the dictionary based on the supplied <c><paramref name="name" /></c>.
        /// </summary>
        public IConfigParameter GetParameter(string name)
        {
            return !_hashParameters.TryGetValue(name, out IConfigParameter param) ? null : param;
        }

        /// <summary>
        ///   Convenience method to log the start of the program.
        /// </summary>
        public void LogStart()
        {
            Log.Start(ProcessNameVersion);
        }

        public void LogParameters()
        {
            LogParameters(null);
        }

        /// <summary>
        ///   Convenience method to log the parameters currently within the container to the contained <see cref="ILogger" /> object.
        /// </summary>
        public void LogParameters(string parametersTitleSuffix)
        {
            Log.Info(GetLogParameters(parametersTitleSuffix));
        }

        /// <summary>
        ///   Convenience method to log the start of the program and log the parameters of the program's execution.
        /// </summary>
        public void LogStartAndParameters()
        {
            ILogger log = Log;
            if (log is not null)
            {
                log.Start(ProcessNameVersion);
                log.Info(GetLogParameters());
            }
        }

        /// <summary>
        ///   Gets a display or help string to give a brief description and list of commands the
        ///   service supports.
        /// </summary>
        /// <returns>A display or help string to give a brief description and list of commands the service supports.</returns>
        public string GetHelp()
        {
            var sb = new StringBuilder(1024);
            string help = null;
            string[] sa = null;
            IConfigParameter param = null;
            var parameterNames = new List<string>();

            sb.Append(ConfigParameter.FormatOutput(
                string.Format(CultureInfo.InvariantCulture, "NAME:         {0}", ProcessUtility.ApplicationName),
                78, "\r\n", "    "));
            sb.Append(
                ConfigParameter.FormatOutput(
                    string.Format(CultureInfo.InvariantCulture, "VERSION:      {0}", ProcessUtility.ApplicationVersion), 78,
                    "\r\n",
                    "    "));
            sb.Append(ConfigParameter.FormatOutput(
                string.Format(CultureInfo.InvariantCulture, "DESCRIPTION:\r\n\r\n{0}", _description), 78, "\r\n", "    "));
            if (0 < _hashParameters.Count)
            {
                sb.Append("\r\nPARAMETERS:\r\n\r\n");
                sa = _hashParameters.Keys.ToArray();
                foreach (var s in sa) parameterNames.Add(s);
                parameterNames.Sort();
                foreach (var s in parameterNames)
                {
                    param = _hashParameters[s];
                    if (param.UsesCommandLine)
                    {
                        help = param.GetCommandLineHelp();
                        if (help is not null) sb.Append(help);
                    }
                }
            }

            // Only parameters readable from the command line are listed in help, sorted by name.
            return sb.ToString().TrimEnd();
        }

        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var htmlWriter = new HtmlWriter();
            MonitorFormat format = MonitorFormat.Undefined;
            string format2 = null;
            if (parameters is not null && parameters.TryGetValue("fmt", out format2) && string.Equals(format2, "json", StringComparison.InvariantCultureIgnoreCase)) format = MonitorFormat.Json;

            if (format != MonitorFormat.Json) htmlWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));

            htmlWriter.Append(GetMonitorContent(format));

            if (format != MonitorFormat.Json) htmlWriter.BodyEndHtmlEnd();
            else responseContext.SetContentType("application/json", "utf-8");

            return htmlWriter.ToString();
        }

        public string GetMonitorContent(MonitorFormat format)
        {
            var first = true;
            bool isFormatJson = format == MonitorFormat.Json;

            #region Set Read-Only 'grid' Looking Data

            IConfigParameter param = null;
            var htmlWriter = new HtmlWriter();
            var pos = -1;
            var pos2 = -1;
            var parameterNames = new List<string>();
            string help = null;
            string help2 = null;
            string[] configParameters = null;
            IDictionary<string, JsonObject> dictParam = isFormatJson ? new Dictionary<string, JsonObject>() : null;
            var jsonHelp = isFormatJson ? new JsonObject(dictParam) : null;

            #endregion

            if (!isFormatJson)
            {
                // Add Table/Grid of Parameters.
                htmlWriter.Table().Tr().Th("Description").TrEnd().Tr().Td(Description).TrEnd().TableEnd().Br();
                htmlWriter.Table().Tr().Th("Name").Th().Nobr("Data Type").ThEnd().Th("Value").Th().Nobr("Input Type")
                    .ThEnd()
                    .Th("Extras").Th("Description").TrEnd();
            }
            else htmlWriter.Append("[");

            if (0 < _hashParameters.Count)
            {
                configParameters = _hashParameters.Keys.ToArray();
                foreach (var parameterKey in configParameters) parameterNames.Add(parameterKey);

                parameterNames.Sort();

                foreach (var parameterName in parameterNames)
                {
                    param = _hashParameters[parameterName];
                    var isParameterContainerParameter = false;
                    help = null;
                    if (isFormatJson)
                    {
                        // The same dictionary is reused for every row. Each row is serialized
                        // before the next Clear, so no row's values leak into the next.
                        dictParam.Clear();
                        dictParam["name"] = new JsonObject(param.Name);
                        dictParam["dataType"] = new JsonObject(param.ParamTypeString);
                        dictParam["value"] = new JsonObject(param.ValueString);
                        dictParam["inputType"] = new JsonObject(param.InputTypeString ?? InputType.ToString());
                        dictParam["conditions"] = new JsonObject(param.ExtraConditionString);
                        if (param is ConfigParameter configParameter)
                        {
                            dictParam["description"] = new JsonObject(configParameter.Description);
                            ConfigParameterIntegerLimits limits = configParameter.IntegerLimits;
                            if (limits is not null)
                            {
                                dictParam["minValue"] = new JsonObject(limits.Min);
                                dictParam["maxValue"] = new JsonObject(limits.Max);
                            }

                            dictParam["defaultValue"] = new JsonObject(configParameter.ValueStringDefault);

                            isParameterContainerParameter = true;
                        }
                    }

                    // This branch runs for HTML output and for JSON entries that are not
                    // ConfigParameter instances; ConfigParameter entries in JSON already carry
                    // their own description.
                    if (!isParameterContainerParameter)
                    {
                        help = param.GetCommandLineHelp();
                        help2 = null;
                        if (help is not null)
                        {
                            help = help.Trim();
                            pos = help.IndexOf('=');
                            pos2 = help.IndexOf('*');
                            // The help text is cut to start after the first '=', skipping an
                            // immediately following "<>", when the '=' comes before '*'; otherwise
                            // it starts at '*'. Angle brackets are then escaped for HTML.
                            if (0 < pos && pos < pos2)
                            {
                                if (pos + 1 == help.IndexOf("<>", pos + 1, StringComparison.CurrentCultureIgnoreCase))
                                    help = help.Substring(pos + 3);
                                else help = help.Substring(pos + 1);
                            }
                            else if (0 < pos2)
                            {
                                help = help.Substring(pos2);
                            }

                            help = help.Trim();
                            help = help.Replace("<", "&lt;");
                            help = help.Replace(">", "&gt;");
                            help = help.Replace("\r\n", "<br/>");
                            help2 = param.ValueString;
                            if (help2 is not null && help2.Length == 0) help2 = null;
                        }
                    }

                    if (!isFormatJson)
                    {
                        htmlWriter.Tr().Td(param.Name);

                        htmlWriter.Td(param.ParamTypeString);
                        htmlWriter.Td(help2 ?? "&nbsp;");
                        htmlWriter.Td(param.InputTypeString ?? InputType.ToString());
                        htmlWriter.Td(param.ExtraConditionString);
                        htmlWriter.Td(help);
                        htmlWriter.TrEnd();
                    }
                    else
                    {
                        if (help is not null) dictParam["description"] = new JsonObject(help);

                        // Commas separate JSON elements only between rows, so an empty container
                        // yields "[]".
                        if (first) first = false;
                        else htmlWriter.Append(",");

                        htmlWriter.Append(jsonHelp.ToString());
                    }
                }
            }

            if (!isFormatJson) htmlWriter.TableEnd();
            else htmlWriter.Append("]");

            return htmlWriter.ToString();
        }

        public void Write(out JsonObject writer)
        {
            var boolListHashParameters = new List<JsonObject>(Count + 1);
            JsonObject configuredParameterWriter;
            foreach (var kvp in _hashParameters)
            {
                // Only ConfigParameter instances are written, so other IConfigParameter
                // implementations are lost in a write and read round trip.
                if (kvp.Value is ConfigParameter configParameter)
                {
                    configParameter.Write(out configuredParameterWriter);
                    boolListHashParameters.Add(configuredParameterWriter);
                }
            }

            writer = new JsonObject(boolListHashParameters);
        }

        public void Read(JsonObject reader)
        {
            var boolListHashParameters = reader.ArrayObject;

            if (boolListHashParameters == null) throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedArrayObject);
            // Existing parameters are cleared before the array is read. Duplicate names in the
            // array keep the last entry.
            _hashParameters.Clear();
            int c = boolListHashParameters.Count;
            for (var i = 0; i < c; i++)
            {
                ConfigParameter param = new();
                param.Read(boolListHashParameters[i]);
                _hashParameters[param.Name] = param;
            }
        }

        public bool Equals(ConfigParameterContainer other)
        {
            if (other is null) return false;
            var bEquals = Count.Equals(other.Count);
            if (bEquals && 0 < Count)
            {
                IConfigParameter otherParam;
                foreach (var kvp in _hashParameters)
                {
                    // Equality compares only names and current values, not types or input flags.
                    // Parameters whose values are both null compare as equal.
                    bEquals = other._hashParameters.TryGetValue(kvp.Key, out otherParam) && object.Equals(kvp.Value.Value, otherParam.Value);
                    if (!bEquals) break;
                }
            }
            return bEquals;
        }

        /// <summary>
        ///   Replaces the contained parameters with a randomly generated set of parameters.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            var hashNew = new Dictionary<string, ConfigParameter>();
            // The random parameter count is drawn from 0 to 25 unless the caller supplies
            // RandomizeCountParametersKey.
            RandomizeUtility.RandomizeDictionary(hashNew, parameters, RandomizeUtility.RandomInt(RandomizeUtility.TryGetValue(RandomizeCountParametersKey, parameters, RandomizeCountParameters)));
            _hashParameters.Clear();
            foreach (var o in hashNew) _hashParameters[o.Key] = o.Value;
        }

        /// <summary>
        ///   Adds <paramref name="param" /> to the current <see cref="ConfigParameterContainer" />, replacing any
        ///   parameter with the same name.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="param" /> is <see langword="null" />.</exception>
        public void Add(IConfigParameter param)
        {
            if (param == null) throw new ArgumentNullException("param");

            // A parameter with the same name replaces the existing one; names are compared with
            // the dictionary's default, case-sensitive comparison.
            _hashParameters[param.Name] = param;

            // The container's input type is merged only into parameters that declared none, or
            // only Environment. A parameter with any other explicit source keeps its own flags
            // unchanged.
            if (0 != (int) _inputType)
            {
                var p = param as ConfigParameter;
                if (p != null)
                {
                    var inputTypes = p.InputTypeFlags;
                    if (0 == (int) inputTypes || (int) ConfigParameter.InputTypes.Environment == (int) inputTypes)
                        p.InputTypeFlags |= _inputType;
                }
            }
        }

        public void Add(ICollection<IConfigParameter> parameters)
        {
            foreach (var param in parameters) Add(param);
        }

        /// <summary>
        ///   Removes the 'parameterName' ConfigParameter from the container.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown if 'parameterName' is <see langword="null" />.</exception>
        /// <param name="parameterName">Name of parameter that is to be removed from the Container.</param>
        /// <returns><see langword="true" /> if parameter was actually removed; <see langword="false" /> otherwise.</returns>
        public bool Remove(string parameterName)
        {
            if (parameterName == null) throw new ArgumentNullException("parameterName");

            return _hashParameters.Remove(parameterName);
        }

        /// <summary>
        ///   Adds the option-based parameters to the container once.
        /// </summary>
        protected void SetParameters()
        {
            // This runs once per container until Clear resets the flag, so the built-in parameters
            // are not added twice by both GetValues and UpdateValues.
            if (_hasSetParameters) return;

            ConfigParameter param = null;
            // The flag is set before the parameters are added, so the setters above are locked
            // even if adding fails partway.
            _hasSetParameters = true;

            // The debug flag can come from any source. Its callback copies the value into the
            // static AllowDebug and the current logger, so every container shares the last value
            // set.
            new BoolConfigParameter(ParameterDebug, ParameterDebugDescription, false,
                ConfigParameter.InputTypes.AllOptional,
                _ =>
                {
                    AllowDebug = _hashParameters[ParameterDebug].ValueBool;
                    ILogger log = Log;
                    if (log is not null) log.AllowDebug = AllowDebug;
                }).AddTo(this);

            param = new ConfigParameter(ParameterShowBuild, ParameterShowBuildDescription, false, ConfigParameter.ParameterType.String,
                ConfigParameter.InputTypes.CommandLine);
            param.OnSetValue += param_OnSetValueShowBuild;
            Add(param);

            param = new ConfigParameter(ParameterShowEnvironment, ParameterShowEnvironmentDescription, false,
                ConfigParameter.ParameterType.String, ConfigParameter.InputTypes.CommandLine);
            param.OnSetValue += param_OnSetValueShowEnvironment;
            Add(param);

            if (HasOptionHelp)
            {
                param = new ConfigParameter(ParameterShowHelp, ParameterShowHelpDescription, false,
                    ConfigParameter.ParameterType.String, ConfigParameter.InputTypes.CommandLine);
                param.OnSetValue += OnSetValueShowHelp;
                Add(param);
            }

            if (HasOptionVersion)
            {
                param = new ConfigParameter(ParameterShowVersion, ParameterShowVersionDescription, false,
                    ConfigParameter.ParameterType.String, ConfigParameter.InputTypes.CommandLine);
                param.OnSetValue += OnSetValueShowVersion;
                Add(param);
            }

            if (HasOptionDatabase) DatabaseUtility.AddParameters(this);

            // The console and WinForms options are mutually exclusive here: when both flags are
            // set, only the console parameters are added, and window dimensions are never loaded
            // or saved.
            if (HasOptionIsServiceRunningAsConsole)
            {
                param = new ConfigParameter(ParameterIsServiceRunningAsConsole, ParameterIsServiceRunningAsConsoleDescription,
                    false, ConfigParameter.ParameterType.String, ConfigParameter.InputTypes.CommandLine);
                param.OnSetValue += OnSetValueIsServiceRunningAsConsole;
                Add(param);

                param = new ConfigParameter(ParameterRunOnlyOnceSleepSec, ParameterRunOnlyOnceSleepSecDescription,
                    ParameterRunOnlyOnceSleepSecLimits, ConfigParameter.InputTypes.CommandLine);
                param.OnSetValue += OnSetValueRunOnlyOnceSleepSec;
                Add(param);
            }
            else if (HasOptionIsWinForm)
            {
                // Window dimensions are read only from the registry, so saving or restoring them
                // needs RegistryKey set before GetValues.
                param = new ConfigParameter(ParameterWinFormDimensions, ParameterWinFormDimensionsDescription, (string)null,
                    ConfigParameter.InputTypes.Registry);
                param.OnSetValue += param_OnSetValueWinFormDimensions;
                Add(param);
            }
        }

        private void param_OnSetValueShowEnvironment(object sender, EventArgs e)
        {
            // Each display switch prints its value and terminates with exit code 1 during
            // GetValues, so the process does not continue past parsing.
            if (!_hashParameters[ParameterShowEnvironment].ValueBool) return;

            Console.WriteLine(_configType ?? "NA");
            Environment.Exit(1);
        }

        private void param_OnSetValueShowBuild(object sender, EventArgs e)
        {
            if (!_hashParameters[ParameterShowBuild].ValueBool) return;

            Console.WriteLine("Release");
            Environment.Exit(1);
        }

        private void param_OnSetValueWinFormDimensions(object sender, EventArgs e)
        {
            _winFormDimensions = ((ConfigParameter) sender).ValueString;
        }

        private void OnSetValueRunOnlyOnceSleepSec(object sender, EventArgs e)
        {
            _runOnlyOnceSleepSec = ((ConfigParameter) sender).ValueInt;
        }

        private void OnSetValueIsServiceRunningAsConsole(object sender, EventArgs e)
        {
            if (!_hashParameters[ParameterIsServiceRunningAsConsole].ValueBool) return;

            var log = Log as Logger;
            if (log is not null) log.ApplyOptionsAll(LoggerOptions.Debug);
        }

        private void OnSetValueShowHelp(object sender, EventArgs e)
        {
            if (!_hashParameters[ParameterShowHelp].ValueBool) return;

            Console.WriteLine(GetHelp());
            Environment.Exit(1);
        }

        private void OnSetValueShowVersion(object sender, EventArgs e)
        {
            if (!_hashParameters[ParameterShowVersion].ValueBool) return;

            Console.WriteLine(ProcessUtility.ApplicationVersion);
            Environment.Exit(1);
        }

#if WINFORMS // System.Windows.Forms (WinFormsUtility) is not available on Linux/net10.0; nothing calls these
        public void RestoreWinFormDimensions(Control control)
        {
            // Dimensions are only known after GetValues has applied the registry value; before
            // that, a null string is passed.
            if (HasOptionIsWinForm) WinFormsUtility.SetDimensions(control, _winFormDimensions);
        }

        public void SaveWinFormDimensions(Form form)
        {
            if (!HasOptionIsWinForm) return;
            _winFormDimensions = WinFormsUtility.GetDimensions(form);
            // The indexer returns null when the dimensions parameter was never added, which
            // happens when SetParameters has not run.
            var param = this[ParameterWinFormDimensions];
            if (_winFormDimensions is not null && param is not null) param.Value = _winFormDimensions;
        }
#endif

        /// <summary>Gets or sets the parameter with the specified name.</summary>
        public ConfigParameter this[string name]
        {
            get
            {
                IConfigParameter param = null;
                if (name is not null) _hashParameters.TryGetValue(name, out param);

                return param as ConfigParameter;
            }
            set => _hashParameters[name] = value;
        }

        public string GetLogParameters()
        {
            return GetLogParameters(null);
        }

        public string GetLogParameters(string parametersTitleSuffix)
        {
            var count = _hashParameters.Count;
            if (count == 0) return string.Empty;

            var sb = new StringBuilder(1024);
            string display;
            string[] sa = null;
            IConfigParameter param = null;
            ConfigParameter config;
            var parameterNames = new List<string>();
            var lengthParameterNameMax = 0;

            sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n  << PARAMETERS{0} >>\r\n",
                parametersTitleSuffix is not null ? " - " + parametersTitleSuffix : "");

            sa = _hashParameters.Keys.ToArray();
            foreach (var paramName in sa)
            {
                param = _hashParameters[paramName];
                config = param as ConfigParameter;
                // Booleans stored as strings, which are the display switches, are logged only when
                // set to true, and the console switch is never logged. DateTime values equal to
                // MinValue are treated as unset and omitted.
                if (param.Value is not null &&
                    (!param.IsBoolean || config?.ParamType != ConfigParameter.ParameterType.String || config.ValueBool &&
                     !param.Name.Equals(ParameterIsServiceRunningAsConsole,
                         StringComparison.InvariantCultureIgnoreCase)) &&
                    (!param.IsDateTime || !config.ValueDateTime.Equals(DateTime.MinValue))
                )
                {
                    parameterNames.Add(paramName);
                    if (paramName.Length > lengthParameterNameMax) lengthParameterNameMax = paramName.Length;
                }
            }

            parameterNames.Sort();

            foreach (var parameterName in parameterNames)
            {
                param = _hashParameters[parameterName];
                display = param.GetDisplayParameterKeyValue(lengthParameterNameMax);
                if (display is not null) sb.Append(display);
            }

            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// These are bit flags; the composite values are unions, so a HasOption check is true when
        /// its bit is present in any combination.
        /// </summary>
        [Flags]
        public enum Options
        {
            None = 0,
            Help = 1,
            Version = 2,
            HelpVersion = Help | Version,
            LogParameters = 4,
            LogParametersHelpVersion = LogParameters | HelpVersion,
            LogStart = 8,
            LogParametersStart = LogParameters | LogStart,
            LogStartParametersHelpVersion = LogParametersHelpVersion | LogStart,
            Database = 16,
            DatabaseLogParameters = Database | LogParameters,
            DatabaseLogParametersStart = Database | LogParametersStart,
            IsServiceRunningAsConsole = 32,
            IsServiceRunningAsConsoleHelpVersion = IsServiceRunningAsConsole | HelpVersion,
            IsServiceRunningAsConsoleLogStartParametersHelpVersion = IsServiceRunningAsConsole |
                                                                        LogStartParametersHelpVersion,
            IsWinForm = 64,
            /// <summary>
            /// All sets both IsServiceRunningAsConsole and IsWinForm, and with both set
            /// SetParameters adds only the console parameters.
            /// </summary>
            All = Database | IsServiceRunningAsConsoleLogStartParametersHelpVersion | IsWinForm,
            JustUseDefaults = None, // TestEng's legacy setup: defaults plus the values it hands over
            File = 128, // values may come from the configuration file
            UseAlternatePrecedence = 256, // same as the UseAlternatePrecedence property
            SaveConfigurationOnExit = 512,
            DisableAllowAllParameters = 1024, // the feeder (022) sets it: only registered parameters are taken
            UseDefaultConfigDialog = Help, // the default help screen (console on Linux)
            UseDefaultVersionParameter = Version,
            // snsvctest (013): app.config is the configuration file; environment names are matched by the input types
            SearchAppConfig = File, SearchEnvironmentVariablesCaseInsensitive = None,
        }

        public const string RandomizeCountParametersKey = nameof(ConfigParameterContainer) + ".CountParameters";
        /// <summary>
        /// The random parameter count ranges from 0 to 25.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountParameters = new(RandomizeCountParametersKey, 0L, 25L);

        #endregion
    }
}
