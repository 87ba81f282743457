namespace MivoRia.Api.Insight.Core
{
	public class ConfigParameterContainer : global::MivoRia.Common.Interfaces.Core.IConfigParameterContainer
	{
		private bool _hasSetParameters = false;
		private global::System.Configuration.Configuration _config;
		private global::MivoRia.Common.Interfaces.Core.ILogger _log;
		private global::System.Collections.Specialized.NameValueCollection _nameValues;
		private string _processNameVersion;
		private string _description;

		private ConfigParameter.InputTypes _inputType = ConfigParameter.InputTypes.CommandLine;
		private global::System.Collections.Generic.IDictionary<string, global::MivoRia.Common.Interfaces.Core.IConfigParameter>
			_hashParameters = new global::System.Collections.Generic.Dictionary<string, global::MivoRia.Common.Interfaces.Core.IConfigParameter>();
		private Options _optionFlags = Options.LogParametersHelpVersion;

		// OBSOLETE, but still present for compatibility
		public const string ConfigurationInputCommandLine = "cmd";
		public const string ConfigurationInputConfigFile = "cfg";
		public const string ConfigurationInputEnvironment = "env";
		public const string ConfigurationInputRegistry = "reg";
		public const string ConfigurationInputKey = "ConfigurationInput";

		//
		//  Default Parameters
		//
		private const string ParameterDebug = "d";
		private const string ParameterDebugDescription = "Allows debugging messages to appear in the default logger.";
		private const string ParameterShowBuild = "b";
		private const string ParameterShowBuildDescription = "Displays the application's build type.";
		private const string ParameterShowHelp = "h";
		private const string ParameterShowHelpDescription = "Displays help.";
		private const string ParameterShowVersion = "v";
		private const string ParameterShowVersionDescription = "Displays version.";

		// Formats
		private const string FormatPropertyException = "The 'ConfigParameterContainer.{0}' property cannot be modified once the option-based parameters have already been obtained via the 1st call to 'GetValues'.";
		private const string FormatMethodException = "The 'ConfigParameterContainer.{0}' method cannot be called once the option-based parameters have already been obtained via the 1st call to 'GetValues'.";

		public int Count
		{
			get { return _hashParameters.Count; }
		}

		public string Description
		{
			get { return _description; }
			private set
			{
				ConfigParameter.SetMember(ref _description, value, 65535,
					"ConfigParameterContainer.Description",
					ConfigParameter.SetMemberOptions.ThrowException | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString);
			}
		}
		public bool HasOptionHelp
		{
			get { return (0 < (_optionFlags & Options.Help)); }
		}
		public bool HasOptionLogParameters
		{
			get { return (0 < (_optionFlags & Options.LogParameters)); }
		}
		public bool HasOptionLogStart
		{
			get { return (0 < (_optionFlags & Options.LogStart)); }
		}
		public bool HasOptionVersion
		{
			get { return (0 < (_optionFlags & Options.Version)); }
		}

		public ConfigParameter.InputTypes InputType
		{
			get
			{
				return _inputType;
			}
			set
			{
				if (!_hasSetParameters)
				{
					_inputType = value;
				}
				else
				{
					throw new ConfigParameterContainerException(
						string.Format(global::System.Globalization.CultureInfo.InvariantCulture, FormatPropertyException, "InputType"));
				}
			}
		}
		public bool IsDebug
		{
			get
			{
				bool isDebug = false;
				ConfigParameter param = this[ParameterDebug];
				if (null != param)
				{
					isDebug = param.ValueBool;
				}
				return isDebug;
			}
		}
		public global::MivoRia.Common.Interfaces.Core.ILogger Log
		{
			get { return _log ?? LoggerSingleton.Log; }
			set { _log = value; }
		}
		public Options OptionFlags
		{
			get { return _optionFlags; }
			set
			{
				if (!_hasSetParameters)
				{
					_optionFlags = value;
				}
				else
				{
					throw new ConfigParameterContainerException(
						string.Format(global::System.Globalization.CultureInfo.InvariantCulture, FormatPropertyException, "OptionsFlags"));
				}
			}
		}
		public string ProcessNameVersion
		{
			get
			{
				if (null == _processNameVersion)
				{
					_processNameVersion = ProcessUtility.ApplicationNameVersion;
				}
				return _processNameVersion;
			}
		}
		public bool UsesCommandLine
		{
			get { return (ConfigParameter.InputTypes.CommandLine == (_inputType & ConfigParameter.InputTypes.CommandLine)); }
		}
		public bool UsesNameValueCollection
		{
			get { return (ConfigParameter.InputTypes.NameValueCollection == (_inputType & ConfigParameter.InputTypes.NameValueCollection)); }
		}

		public virtual string MonitorName { get { return "configuration"; } }
		public virtual string MonitorDescription { get { return "Displays the set of configuration settings."; } }

		public global::System.Collections.Specialized.NameValueCollection NameValues
		{
			get { return _nameValues; }
			set
			{
				if (!_hasSetParameters)
				{
					_nameValues = value;
				}
				else
				{
					throw new ConfigParameterContainerException(
						string.Format(global::System.Globalization.CultureInfo.InvariantCulture, FormatPropertyException, "NameValues"));
				}
			}
		}

		public global::System.Collections.Generic.ICollection<global::MivoRia.Common.Interfaces.Core.IConfigParameter> Parameters
		{
			get { return _hashParameters.Values; }
		}

		public ConfigParameterContainer() :
			this(ProcessUtility.ApplicationDescription, Options.None, ConfigParameter.InputTypes.NameValueCollection)
		{
		}
		public ConfigParameterContainer(string description) : this(description, Options.None, ConfigParameter.InputTypes.None)
		{
		}
		public ConfigParameterContainer(Options options) :
			this(ProcessUtility.ApplicationDescription, options, ConfigParameter.InputTypes.None)
		{
		}
		public ConfigParameterContainer(string description, Options options) :
			this(description, options, ConfigParameter.InputTypes.None)
		{
		}
		public ConfigParameterContainer(Options options, ConfigParameter.InputTypes inputType) :
			this(ProcessUtility.ApplicationDescription, options, inputType)
		{
		}
		public ConfigParameterContainer(string description, Options options, ConfigParameter.InputTypes inputType)
		{
			// default description
			string descriptionActual = description;
			if (null == descriptionActual || 0 == descriptionActual.Length)
			{
				descriptionActual = ProcessUtility.ApplicationDescription;
				if (null == descriptionActual || 0 == descriptionActual.Length)
				{
					descriptionActual = ProcessUtility.ApplicationName;
				}
			}
			this.Description = descriptionActual;
			_optionFlags = options;
			_inputType = inputType;
		}


		public ConfigParameter this[string name]
		{
			get
			{
				global::MivoRia.Common.Interfaces.Core.IConfigParameter configParameter = null;
				if (null != name)
				{
					_hashParameters.TryGetValue(name, out configParameter);
				}
				return configParameter as ConfigParameter;
			}
			set
			{
				_hashParameters[name] = value;
			}
		}

		public void Add(global::MivoRia.Common.Interfaces.Core.IConfigParameter parameter)
		{
			if (null == parameter)
			{
				throw new global::System.ArgumentNullException("parameter");
			}
			_hashParameters[parameter.Name] = parameter;
			if (ConfigParameter.InputTypes.None != _inputType)
			{
				ConfigParameter param = parameter as ConfigParameter;
				if (null != param)
				{
					ConfigParameter.InputTypes paramInputType = param.InputTypeFlags;
					if (ConfigParameter.InputTypes.None == paramInputType ||
						ConfigParameter.InputTypes.Environment == paramInputType)
					{
						param.InputTypeFlags |= _inputType;
					}
				}
			}
		}

		public void Add(global::System.Collections.Generic.ICollection<global::MivoRia.Common.Interfaces.Core.IConfigParameter> parameters)
		{
			foreach (global::MivoRia.Common.Interfaces.Core.IConfigParameter parameter in parameters)
			{
				Add(parameter);
			}
		}

		public bool Remove(string parameterName)
		{
			if (null == parameterName)
			{
				throw new global::System.ArgumentNullException("parameterName");
			}
			return _hashParameters.Remove(parameterName);
		}
		public void Clear()
		{
			_hashParameters.Clear();
		}

		public void ClearValues()
		{
			foreach (global::System.Collections.Generic.KeyValuePair<string, global::MivoRia.Common.Interfaces.Core.IConfigParameter> keyValParam in _hashParameters)
			{
				keyValParam.Value.Clear();
			}
		}

		public void SetConfiguration()
		{
			SetConfiguration(null);
		}
		public void SetConfiguration(string exePath)
		{
			if (!_hasSetParameters)
			{
				Logger loggerClass = _log as Logger;
				try
				{
					_nameValues = global::System.Configuration.ConfigurationManager.AppSettings;
					if (null == _nameValues || 0 == _nameValues.Count || null != exePath)
					{
						// null exePath means it's set to location of actual exe:
						if (null == exePath)
						{
							// Open App.Config of the executable, not system.configuration
							_config = global::System.Configuration.ConfigurationManager.OpenExeConfiguration(global::System.Configuration.ConfigurationUserLevel.None);
						}
						else
						{
							// the configuration file of the provided exe file
							_config = global::System.Configuration.ConfigurationManager.OpenExeConfiguration(exePath);
						}

						if (null != _config)
						{
							// Grab the AppSettings.
							global::System.Configuration.KeyValueConfigurationCollection configAppCollection = _config.AppSettings.Settings;

							if (0 < configAppCollection.Count)
							{
								_nameValues = new global::System.Collections.Specialized.NameValueCollection(configAppCollection.Count);

								foreach (global::System.Configuration.KeyValueConfigurationElement element in configAppCollection)
								{
									_nameValues.Add(element.Key, element.Value);
								}
							}
						}
					}

					// OBSOLETE:
					// old input methods
					if (null != _nameValues)
					{
						string inputTypes = _nameValues[ConfigurationInputKey];
						if (null != inputTypes)
						{
							string[] types = inputTypes.ToLower().Split(',');
							ConfigParameter.InputTypes configInputType = ConfigParameter.InputTypes.None;
							foreach (string type in types)
							{
								switch (type)
								{
									case ConfigurationInputCommandLine:
										configInputType |= ConfigParameter.InputTypes.CommandLine;
										break;
									case ConfigurationInputConfigFile:
										configInputType |= ConfigParameter.InputTypes.NameValueCollection;
										break;
									case ConfigurationInputEnvironment:
										configInputType |= ConfigParameter.InputTypes.Environment;
										break;
									default:
										break;
								}
							}
							_inputType = configInputType;
						}
					}
				}
				catch (global::System.Configuration.ConfigurationErrorsException ex)
				{
					if (null != loggerClass)
					{
						loggerClass.Exception(ex, Common.Interfaces.Core.LoggerOptions.None, Common.Interfaces.Core.LoggerLevel.Warn, null);
					}
				}
			}
			else
			{
				throw new ConfigParameterContainerException(
					string.Format(global::System.Globalization.CultureInfo.InvariantCulture, FormatMethodException, "SetConfigurationFile"));
			}
		}

		public void GetValues()
		{
			GetValues(null);
		}
		public void GetValues(string[] args)
		{

			bool hasCommandLine = UsesCommandLine;
			bool hasNameValues = null != _nameValues && 0 < _nameValues.Count;

			global::MivoRia.Common.Interfaces.Core.IConfigParameter param = null;
			global::System.Text.StringBuilder exceptionMsg = new global::System.Text.StringBuilder();

			if (hasCommandLine)
			{
				if (null == args)
				{
					string[] allCommandLineArgs = global::System.Environment.GetCommandLineArgs();
					int allArgsLength = allCommandLineArgs.Length;
					if (1 < allArgsLength)
					{
						global::System.Collections.Generic.List<string> commandArgList = new global::System.Collections.Generic.List<string>();
						for (int i = 1; i < allArgsLength; i++)
						{
							commandArgList.Add(allCommandLineArgs[i]);
						}
						args = commandArgList.ToArray();
					}
				}
				hasCommandLine = (null != args && 0 < args.Length);
			}
			SetParameters();

			foreach (global::System.Collections.Generic.KeyValuePair<string, global::MivoRia.Common.Interfaces.Core.IConfigParameter> param_KeyPair in _hashParameters)
			{
				param = param_KeyPair.Value;

				// Process Environment first...
				if (param.UsesEnvironment)
				{
					param.SetValueFromEnvironment();
				}
				// Process NameValue second...
				if (hasNameValues)
				{
					param.SetValueFromNameValueCollection(_nameValues);
				}
				// Process CommandLine last to override...
				if (hasCommandLine)
				{
					param.SetValueFromCommandLine(args);
				}

				if (param.IsRequired)
				{
					if (null == param.Value)
					{
						if (0 < exceptionMsg.Length)
						{
							exceptionMsg.Append("\r\n");
						}
						exceptionMsg.AppendFormat(global::System.Globalization.CultureInfo.InvariantCulture,
							"The parameter '{0}' must be set.", param.Name);
					}
				}
			}

			if (0 < exceptionMsg.Length)
			{
				if (UsesCommandLine)
				{
					global::System.Console.WriteLine(exceptionMsg.ToString());
					global::System.Environment.Exit(1);
				}
				else
				{
					throw new global::MivoRia.Api.Insight.Core.ConfigParameterContainerException(exceptionMsg.ToString());
				}
			}

			if (HasOptionLogStart)
			{
				LogStart();
			}
			if (HasOptionLogParameters)
			{
				LogParameters();
			}
		}

		public void LogStart()
		{
			if (null != _log)
			{
				_log.Start(ProcessNameVersion);
			}
		}

		public void LogParameters()
		{
			LogParameters(null);
		}
		public void LogParameters(string parametersTitleSuffix)
		{
			if (null != _log)
			{
				_log.Info(GetLogParameters(parametersTitleSuffix));
			}
		}
		public void LogStartAndParameters()
		{
			global::MivoRia.Common.Interfaces.Core.ILogger log = this.Log;
			if (null != log)
			{
				// log the start of the process
				log.Start(ProcessNameVersion);
				// log the parameters
				log.Info(GetLogParameters());
			}
		}

		public string GetHelp()
		{

			global::System.Text.StringBuilder helpString = new global::System.Text.StringBuilder(1024);
			string buffer = null;
			global::MivoRia.Common.Interfaces.Core.IConfigParameter param = null;

			// get List of Parameters we have
			global::System.Collections.Generic.List<string> indexes = new global::System.Collections.Generic.List<string>();

			helpString.Append(ConfigParameter.FormatOutput(
				string.Format(global::System.Globalization.CultureInfo.InvariantCulture, "NAME:         {0}",
					ProcessUtility.ApplicationName),
				78, "\r\n", "    "));
			helpString.Append(ConfigParameter.FormatOutput(
				"VERSION:      " + ProcessUtility.ApplicationVersion,
				78, "\r\n", "    "));
			helpString.Append(ConfigParameter.FormatOutput(
				string.Format(global::System.Globalization.CultureInfo.InvariantCulture, "DESCRIPTION:\r\n\r\n{0}",
					_description),
				78, "\r\n", "    "));

			if (0 < _hashParameters.Count)
			{
				helpString.Append("\r\nPARAMETERS:\r\n\r\n");

				foreach (string index in global::System.Linq.Enumerable.ToArray(_hashParameters.Keys))
				{
					indexes.Add(index);
				}
				indexes.Sort();

				// process all parameters that use the command line:
				//      put out that under "usage"
				foreach (string index in indexes)
				{
					param = _hashParameters[index];
					if (param.UsesCommandLine)
					{
						buffer = param.GetCommandLineHelp();
						if (null != buffer)
						{
							helpString.Append(buffer);
						}
					}
				}
			}

			return helpString.ToString().TrimEnd();
		}

		public string GetLogParameters()
		{
			return GetLogParameters(null);
		}
		public string GetLogParameters(string parametersTitleSuffix)
		{
			if (0 == _hashParameters.Count)
			{
				return string.Empty;
			}

			string buffer;
			global::MivoRia.Common.Interfaces.Core.IConfigParameter param;
			ConfigParameter localParam;
			global::System.Collections.Generic.List<string> indexes = new global::System.Collections.Generic.List<string>();
			int keyLengthMax = 0;
			global::System.Text.StringBuilder parametersString = new global::System.Text.StringBuilder(1024);

			parametersString.AppendFormat(global::System.Globalization.CultureInfo.InvariantCulture,
				"\r\n  << PARAMETERS{0} >>\r\n", (null != parametersTitleSuffix ? " - " + parametersTitleSuffix : ""));

			foreach (string index in global::System.Linq.Enumerable.ToArray(_hashParameters.Keys))
			{
				param = _hashParameters[index];
				localParam = param as ConfigParameter;
				if (null != param.Value)
				{
					if (!param.IsBoolean || null == localParam ||
						ConfigParameter.ParameterType.String != localParam.ParamType || (param.ValueBool && !param.Name.ToUpper(global::System.Globalization.CultureInfo.InvariantCulture).Equals("C")))
					{
						if (param.IsDateTime)
						{
							if (param.ValueDateTime.Equals(global::System.DateTime.MinValue))
							{
								continue;
							}
						}
						indexes.Add(index);
						if (index.Length > keyLengthMax)
						{
							keyLengthMax = index.Length;
						}
					}
				}
			}
			indexes.Sort();

			foreach (string index in indexes)
			{
				param = _hashParameters[index];
				buffer = param.GetDisplayParameterKeyValue(keyLengthMax);
				if (null != buffer)
				{
					parametersString.Append(buffer);
				}
			}

			return parametersString.ToString().TrimEnd();
		}

		protected void SetParameters()
		{
			if (_hasSetParameters)
			{
				return;
			}

			ConfigParameter param = null;

			_hasSetParameters = true;

			param = new ConfigParameter(ParameterDebug, ParameterDebugDescription,
				false, ConfigParameter.ParameterType.String);
			param.OnSetValue += new global::System.EventHandler(OnSetValueDebug);
			this.Add(param);

			// ParameterShowBuild
			param = new ConfigParameter(ParameterShowBuild, ParameterShowBuildDescription,
				false, ConfigParameter.ParameterType.String,
				ConfigParameter.InputTypes.CommandLine);
			param.OnSetValue += new global::System.EventHandler(param_OnSetValueShowBuild);
			this.Add(param);

			if (HasOptionHelp)
			{
				// ParameterShowHelp - the way it's set up, this is simply a flag that displays help exits
				param = new ConfigParameter(ParameterShowHelp, ParameterShowHelpDescription,
					false, ConfigParameter.ParameterType.String,
					ConfigParameter.InputTypes.CommandLine);
				param.OnSetValue += new global::System.EventHandler(OnSetValueShowHelp);
				this.Add(param);
			}

			if (HasOptionVersion)
			{
				// ParameterShowVersion - the way it's set up, this is another flag that displays version exits
				param = new ConfigParameter(ParameterShowVersion, ParameterShowVersionDescription,
					false, ConfigParameter.ParameterType.String,
					ConfigParameter.InputTypes.CommandLine);
				param.OnSetValue += new global::System.EventHandler(OnSetValueShowVersion);
				this.Add(param);
			}
		}

		private void param_OnSetValueShowBuild(object sender, global::System.EventArgs e)
		{
			if (!_hashParameters[ParameterShowBuild].ValueBool)
			{
				return;
			}

			// build
#if DEBUG
			global::System.Console.WriteLine("Debug");
#else
			global::System.Console.WriteLine("Release");
#endif
			global::System.Environment.Exit(1);
		}

		private void OnSetValueDebug(object sender, global::System.EventArgs e)
		{
			if (!_hashParameters[ParameterDebug].ValueBool)
			{
				return;
			}
			global::MivoRia.Common.Interfaces.Core.ILogger log = this.Log;
			if (null != log)
			{
				log.AllowDebug = true;
			}
		}

		private void OnSetValueShowHelp(object sender, global::System.EventArgs e)
		{
			if (!_hashParameters[ParameterShowHelp].ValueBool)
			{
				return;
			}

			global::System.Console.WriteLine(this.GetHelp());
			global::System.Environment.Exit(1);
		}

		private void OnSetValueShowVersion(object sender, global::System.EventArgs e)
		{
			if (!_hashParameters[ParameterShowVersion].ValueBool)
			{
				return;
			}

			// version
			global::System.Console.WriteLine(ProcessUtility.ApplicationVersion);
			global::System.Environment.Exit(1);
		}


		[global::System.FlagsAttribute]
		public enum Options
		{
			None = 0,
			Help = 1,
			Version = 2,
			HelpVersion = (Help | Version),
			LogParameters = 4,
			LogParametersHelpVersion = (LogParameters | HelpVersion),
			LogStart = 8,
			LogParametersStart = (LogParameters | LogStart),
			LogStartParametersHelpVersion = (LogParameters | LogStart | HelpVersion)
		}

	}
}
