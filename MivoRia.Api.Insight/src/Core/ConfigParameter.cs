/// \file       ConfigParameter.cs
/// \brief      Configuration parameter class
/// \details     Identified by a unique name, and can be set from multiple
///             files via the CommandLine class
/// \date       Created 08/01/2018

using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace MivoRia.Api.Insight.Core
{
	/// <summary>
	/// Defines a server configuration parameter, which has both a long (human-readable) version with dashes, i.e. --my-new-parameter
	/// and a command line version with underscores prepended by dashes, i.e. -my_new_parameter that are case-insensitive
	/// </summary>
	public class ConfigParameter : IConfigParameter
	{
		/// <summary>
		/// The maximum number of characters per line to use when creating formatted text output with FormatOutput
		/// </summary>
		internal const int MaxCharsPerLine = 78;
		private const string FormatInvalidPropertyRangeInteger = "The '{0}' property must be set between {1} and {2}.";
		private const string FormatInvalidPropertyRangeFloat = "The '{0}' property must be set between {1:f2} and {2:f2}.";
		private const string FormatInvalidExtraCondition = "Invalid extra condition '{0}' for parameter '{1}'.";
		private const string FormatInvalidPropertyLengthBytesNull = "The '{0}' property's byte-array cannot be set to null.";
		private const string FormatInvalidPropertyLengthBytesTooLong = "The '{0}' property's byte-length cannot exceed {1}.";
		private const string FormatInvalidPropertyLengthTooLong = "The '{0}' property's string length cannot exceed {1}.";
		private const string FormatInvalidPropertyLengthTooSmall = "The '{0}' property's string cannot be set to null or a trimmed, zero-length string.";
		private const string FormatInvalidParameterType = "Invalid parameter type '{0}' for parameter '{1}'.";

		/// <summary>
		/// Extra conditions applied to a parameter value.
		/// </summary>
		[Flags]
		public enum ExtraConditions
		{
			/// <summary>
			/// No extra conditions
			/// </summary>
			None = 0,

			/// <summary>
			/// The parameter must be set
			/// </summary>
			IsRequired = 0x01,

			/// <summary>
			/// The integer parameter is treated as a boolean (0 or 1)
			/// </summary>
			IsBoolean = 0x02,

			/// <summary>
			/// The string parameter is treated as a date/time (can include days, hours, minutes, seconds, milliseconds)
			/// </summary>
			IsDateTime = 0x04,

			/// <summary>
			/// The string parameter is treated as a path to an existing directory
			/// </summary>
			IsDirectory = 0x08,

			/// <summary>
			/// The string parameter is treated as a double with the given limits
			/// </summary>
			IsDouble = 0x10,

			/// <summary>
			/// The string parameter is treated as an e-mail address
			/// </summary>
			IsEmail = 0x20,

			/// <summary>
			/// The string parameter is treated as a path to an existing file
			/// </summary>
			IsFile = 0x40,

			/// <summary>
			/// All values are checked exactly without applying any rules or limits
			/// </summary>
			IsExplicit = 0x80,
		}

		/// <summary>
		/// Defines ways to input configuration parameters.
		/// </summary>
		[Flags]
		public enum InputTypes
		{
			/// <summary>
			/// The parameter is not read from the executable's command line, but can be set from the server configuration settings
			/// </summary>
			None = 0,

			/// <summary>
			/// The parameter is input from the executable's command line.
			/// </summary>
			CommandLine = 0x01,

			/// <summary>
			/// The parameter is input from the server configuration settings.
			/// </summary>
			NameValueCollection = 0x04,

			/// <summary>
			/// The parameter is input from the server configuration settings pr command line.
			/// </summary>
			NameValueCollectionCommandLine = 0x05,

			/// <summary>
			/// The parameter is input from the environment variables
			/// </summary>
			Environment = 0x08,

			/// <summary>
			/// The parameter is input from the environment variables or the server configuration settings
			/// </summary>
			EnvironmentNameValueCollection = 0x0C,

			/// <summary>
			/// The parameter can be input from the executable's command line or the server configuration settings
			/// </summary>
			All = 0x0F,
		}

		/// <summary>
		/// Defines the parameter types.
		/// </summary>
		public enum ParameterType
		{
			/// <summary>
			/// Unknown type.
			/// </summary>
			Unknown = 0,

			/// <summary>
			/// String or bool
			/// </summary>
			String = 1,

			/// <summary>
			/// 32-bit signed integer or bool
			/// </summary>
			Integer32 = 2,

			/// <summary>
			/// 64-bit signed integer or bool
			/// </summary>
			Integer64 = 3,

			/// <summary>
			/// String array (comma-separated list)
			/// </summary>
			MultipleString = 4,

			/// <summary>
			/// Binary data array (hex string)
			/// </summary>
			Binary = 5,
		}

		/// <summary>
		/// Options for the set member routines.
		/// </summary>
		[Flags]
		public enum SetMemberOptions
		{
			/// <summary>
			/// Silently default setting the value
			/// </summary>
			None = 0,

			/// <summary>
			/// Throw a range exception
			/// </summary>
			ThrowException = 0x01,

			/// <summary>
			/// Log a warning
			/// </summary>
			Log = 0x02,

			/// <summary>
			/// Log a warning and then throw a range exception
			/// </summary>
			LogThrowException = 0x03,

			/// <summary>
			/// Set the string to lower case
			/// </summary>
			ForceToLower = 0x04,

			/// <summary>
			/// Prevent null or empty strings
			/// </summary>
			PreventNullOrEmptyString = 0x08,

			/// <summary>
			/// Do not trim 
			/// </summary>
			NoTrim = 0x10,
		}


		private ConfigParameterIntegerLimits _integerLimits = null;
		private ExtraConditions _extraConditionFlags = ExtraConditions.None;
		private InputTypes _inputTypeFlags = InputTypes.None;

		private object _valueDefault = null;
		private object _valueOriginal = null;

		/// <summary>
		/// The current value
		/// </summary>
		private object _value = null;

		private ParameterType _paramType = ParameterType.Unknown;

		private Regex _commandLineRegex = null;

		/// <summary>
		/// The character used to separate multiple string values
		/// </summary>
		private char _multiStringSeparator = ',';

		string _description = null;
		string _name = null;
		string _nameCommandLine = null;

		/// <summary>
		/// Event fired when a value is set
		/// </summary>
		public event EventHandler OnSetValue;

		/// <summary>
		/// Gets a general description of the parameter.
		/// </summary>
		public string Description
		{
			get { return _description; }
			private set
			{
				// The description must be non-empty after trimming and no longer than 4096
				// characters. Otherwise construction throws.
				SetMember(ref _description, value, 4096, "ConfigParameter.Description", ConfigParameter.SetMemberOptions.ThrowException | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString);
			}
		}

		/// <summary>
		/// Gets the integer upper and lower limits for this parameter, if is an integer type
		/// </summary>
		public ConfigParameterIntegerLimits IntegerLimits
		{
			get { return _integerLimits; }
		}

		/// <summary>
		/// Gets the configuration parameter conditions.
		/// </summary>
		public ExtraConditions ExtraConditionFlags
		{
			get { return _extraConditionFlags; }
		}

		/// <summary>
		/// Gets the configuration parameter conditions as a string.
		/// </summary>
		public string ExtraConditionString
		{
			get { return _extraConditionFlags.ToString(); }
		}

		/// <summary>
		/// Gets the configuration parameter input type flags.
		/// </summary>
		public InputTypes InputTypeFlags
		{
			get { return _inputTypeFlags; }
			internal set { _inputTypeFlags = value; }
		}

		/// <summary>
		/// Gets the input type flags pretty string.
		/// </summary>
		public string InputTypeString
		{
			get
			{
				if (InputTypes.None == _inputTypeFlags)
				{
					return null;
				}
				return _inputTypeFlags.ToString();
			}
		}

		/// <summary>
		/// Is this parameter a boolean value, i.e. (1 or 0) or (TRUE or FALSE)?
		/// </summary>
		public bool IsBoolean
		{
			// Enum flag tests are written as 0 < (flags & bit). This works because every defined
			// bit is positive.
			get { return 0 < (_extraConditionFlags & ExtraConditions.IsBoolean); }
		}

		/// <summary>
		/// Is this parameter a date-time?
		/// </summary>
		public bool IsDateTime
		{
			get { return 0 < (_extraConditionFlags & ExtraConditions.IsDateTime); }
		}

		/// <summary>
		/// Is this parameter a path to an existing directory?
		/// </summary>
		public bool IsDirectory
		{
			get { return 0 < (_extraConditionFlags & ExtraConditions.IsDirectory); }
		}

		/// <summary>
		/// Is this parameter a double value?
		/// </summary>
		public bool IsDouble
		{
			get { return 0 < (_extraConditionFlags & ExtraConditions.IsDouble); }
		}

		/// <summary>
		/// Is this parameter an e-mail address?
		/// </summary>
		public bool IsEmail
		{
			get { return 0 < (_extraConditionFlags & ExtraConditions.IsEmail); }
		}

		/// <summary>
		/// Is this parameter explicit?
		/// </summary>
		public bool IsExplicit
		{
			get { return 0 < (_extraConditionFlags & ExtraConditions.IsExplicit); }
		}

		/// <summary>
		/// Is this parameter a path to an existing file?
		/// </summary>
		public bool IsFile
		{
			get { return 0 < (_extraConditionFlags & ExtraConditions.IsFile); }
		}

		/// <summary>
		/// Does this parameter have no conditions except whether or not it's required?
		/// </summary>
		public bool IsNone
		{
			// Required is not a conversion rule, so a parameter marked only IsRequired still takes
			// the plain path in SetValue.
			get { return (ExtraConditions.None == _extraConditionFlags || ExtraConditions.IsRequired == _extraConditionFlags); }
		}

		/// <summary>
		/// Is this a required parameter?
		/// </summary>
		public bool IsRequired
		{
			get { return 0 < (_extraConditionFlags & ExtraConditions.IsRequired); }
		}

		/// <summary>
		/// Gets / sets the character used to separate multiple strings, the default is ','.
		/// </summary>
		public char MultiStringSeparator
		{
			get { return _multiStringSeparator; }
			set { _multiStringSeparator = value; }
		}

		/// <summary>
		/// Gets the name of the parameter.
		/// </summary>
		public string Name
		{
			get { return _name; }
			// The name is limited to 128 characters and must be non-empty. It is used both as the
			// lookup key and as the base of the command-line name.
			private set { SetMember(ref _name, value, 128, "ConfigParameter.Name", ConfigParameter.SetMemberOptions.ThrowException | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString); }
		}

		/// <summary>
		/// Gets the pretty name of the command-line version of this parameter, i.e. "FOO" for "--foo=".
		/// </summary>
		public string NameCommandLine
		{
			get { return _nameCommandLine; }
		}

		/// <summary>
		/// Gets the type of the parameter.
		/// </summary>
		public ParameterType ParamType
		{
			get { return _paramType; }
		}

		/// <summary>
		/// Gets the type string of the parameter.
		/// </summary>
		public string ParamTypeString
		{
			get { return _paramType.ToString(); }
		}

		/// <summary>
		/// Does the parameter use command line input (or is this omitted from the input flags)?
		/// </summary>
		public bool UsesCommandLine
		{
			get { return 0 < (_inputTypeFlags & InputTypes.CommandLine); }
		}

		/// <summary>
		/// Does the parameter use environment input (or is this omitted from the input flags)?
		/// </summary>
		public bool UsesEnvironment
		{
			get { return 0 < (_inputTypeFlags & InputTypes.Environment); }
		}

		/// <summary>
		/// Does the parameter use server configuration settings NameValueCollection input (or is this omitted from the input flags)?
		/// </summary>
		public bool UsesNameValueCollection
		{
			get { return 0 < (_inputTypeFlags & InputTypes.NameValueCollection); }
		}

		/// <summary>
		/// Gets / sets the current parameter value (or null if no value has been set)
		/// </summary>
		public object Value
		{
			get { return _value; }
			set { SetValue(value); }
		}

		/// <summary>
		/// Gets the value as a bool.
		/// </summary>
		public bool ValueBool
		{
			get
			{
				bool result = false;
				if (null != _value)
				{
					if (_value is bool)
					{
						result = (bool)_value;
					}
					else
					{
						// Any non-bool value counts as true only when it reads as a positive long.
						// Negative numbers and non-numeric text give false.
						result = (0L < ValueLong);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the value as a byte.
		/// </summary>
		public byte ValueByte
		{
			get
			{
				byte result = 0;
				int valueInt = ValueInt;
				long valueLong = ValueLong;
				// A zero int result may mean a failed or out-of-range conversion, so the long
				// reading is tried next. Values outside 0 to 255 give 0.
				if (0 != valueInt && byte.MinValue <= valueInt && byte.MaxValue >= valueInt)
				{
					result = (byte)valueInt;
				}
				else if (0 != valueLong && byte.MinValue <= valueLong && byte.MaxValue >= valueLong)
				{
					result = (byte)valueLong;
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the value as a byte array.
		/// </summary>
		public byte[] ValueByteArray
		{
			get { return _value as byte[]; }
		}

		/// <summary>
		/// Gets the value as a date-time.
		/// </summary>
		public DateTime ValueDateTime
		{
			get
			{
				DateTime result = DateTime.MinValue;
				if (null != _value && _value is DateTime)
				{
					result = (DateTime)_value;
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the original default value.
		/// </summary>
		public object ValueDefault
		{
			get { return _valueDefault; }
		}

		/// <summary>
		/// Gets the original value.
		/// </summary>
		public object ValueOriginal
		{
			get { return _valueOriginal; }
			set { _valueOriginal = value; }
		}

		/// <summary>
		/// Gets the original value as a string.
		/// </summary>
		public string ValueOriginalString
		{
			get { return GetValueString(_valueOriginal, false); }
		}

		/// <summary>
		/// Gets the value as a double.
		/// </summary>
		public double ValueDouble
		{
			get
			{
				double result = 0.0D;
				if (null != _value)
				{
					if (_value is double)
					{
						result = (double)_value;
					}
					else
					{
						// Text that does not parse gives 0.0. The parse uses the current culture.
						double.TryParse(_value.ToString(), out result);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the value as a float.
		/// </summary>
		public float ValueFloat
		{
			get
			{
				double valueDouble = ValueDouble;
				float result = 0.0F;
				// A double outside the float range gives 0 rather than infinity.
				if (float.MinValue <= valueDouble && float.MaxValue >= valueDouble)
				{
					result = (float)valueDouble;
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the value as an Integer32.
		/// </summary>
		public int ValueInt
		{
			get
			{
				int result = 0;
				if (null != _value)
				{
					if (_value is int)
					{
						result = (int)_value;
					}
					else if (_value is long)
					{
						long tempResult = (long)_value;
						// A long outside the int range gives 0.
						if (int.MinValue <= tempResult && int.MaxValue >= tempResult)
						{
							result = (int)tempResult;
						}
					}
					else
					{
						int.TryParse(_value.ToString(), out result);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the value as an Integer64.
		/// </summary>
		public long ValueLong
		{
			get
			{
				long result = 0L;
				if (null != _value)
				{
					if (_value is long)
					{
						result = (long)_value;
					}
					else if (_value is int)
					{
						result = (int)_value;
					}
					else
					{
						long.TryParse(_value.ToString(), out result);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the value as a short.
		/// </summary>
		public short ValueShort
		{
			get
			{
				short result = 0;
				int valueInt = ValueInt;
				long valueLong = ValueLong;
				// Values outside the short range give 0, following the same fallback order as
				// ValueByte.
				if (0 != valueInt && short.MinValue <= valueInt && short.MaxValue >= valueInt)
				{
					result = (short)valueInt;
				}
				else if (0 != valueLong && short.MinValue <= valueLong && short.MaxValue >= valueLong)
				{
					result = (short)valueLong;
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the value as a string.
		/// </summary>
		public string ValueString
		{
			get { return GetValueString(_value, false); }
		}

		/// <summary>
		/// Gets the default value as a string.
		/// </summary>
		public string ValueStringDefault
		{
			get { return GetValueString(_valueDefault, false); }
		}

		/// <summary>
		/// Gets the default value as a string surrounded by quotes.
		/// </summary>
		internal string ValueStringDefaultQuoted
		{
			get { return GetValueString(_valueDefault, true); }
		}

		/// <summary>
		/// Gets the currect value as a string surrounded by quotes.
		/// </summary>
		internal string ValueStringQuoted
		{
			get { return GetValueString(_value, true); }
		}

		/// <summary>
		/// Gets the value as a string array, only if the type is STRING_ARRAY.
		/// </summary>
		public string[] ValueStringArray
		{
			get
			{
				string[] result = null;
				// Only a string-array value is returned. Every other type gives null.
				if (null != _value && _value is string[])
				{
					result = (string[])_value;
				}
				return result;
			}
		}



		#region Constructors

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, bool defaultValue)
			: this(name, description, (object)defaultValue, ParameterType.Integer32, InputTypes.None, ExtraConditions.IsBoolean)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, bool defaultValue, ParameterType parameterType)
			: this(name, description, (object)defaultValue, parameterType, InputTypes.None, ExtraConditions.IsBoolean)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, bool defaultValue, ParameterType parameterType, InputTypes inputType)
			: this(name, description, (object)defaultValue, parameterType, inputType, ExtraConditions.IsBoolean)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.  The data length cannot be null.
		/// </summary>
		public ConfigParameter(string name, string description, byte[] defaultValue)
			: this(name, description, (object)defaultValue, ParameterType.Binary, InputTypes.None, ExtraConditions.None)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, ConfigParameterIntegerLimits limits)
			: this(name, description, (object)limits, ParameterType.Integer32, InputTypes.None, ExtraConditions.None)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, ConfigParameterIntegerLimits limits, InputTypes inputType)
			: this(name, description, (object)limits, ParameterType.Integer32, inputType, ExtraConditions.None)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, ConfigParameterIntegerLimits limits, ParameterType parameterType)
			: this(name, description, (object)limits, parameterType, InputTypes.None, ExtraConditions.None)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, ConfigParameterIntegerLimits limits, ParameterType parameterType, InputTypes inputType)
			: this(name, description, (object)limits, parameterType, inputType, ExtraConditions.None)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, DateTime defaultValue)
			: this(name, description, (object)defaultValue, ParameterType.String, InputTypes.None, ExtraConditions.IsDateTime)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, DateTime defaultValue, InputTypes inputType)
			: this(name, description, (object)defaultValue, ParameterType.String, inputType, ExtraConditions.IsDateTime)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, string defaultValue)
			: this(name, description, (object)defaultValue, ParameterType.String, InputTypes.None, ExtraConditions.None)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, string defaultValue, ExtraConditions extraCondition)
			: this(name, description, (object)defaultValue, ParameterType.String, InputTypes.None, extraCondition)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, string defaultValue, InputTypes inputType)
			: this(name, description, (object)defaultValue, ParameterType.String, inputType, ExtraConditions.None)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, string defaultValue, InputTypes inputType, ExtraConditions extraCondition)
			: this(name, description, (object)defaultValue, ParameterType.String, inputType, extraCondition)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.  The array cannot be empty or null.
		/// </summary>
		public ConfigParameter(string name, string description, string[] defaultValue)
		   : this(name, description, (object)defaultValue, ParameterType.MultipleString, InputTypes.None, ExtraConditions.None)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.  The array cannot be empty or null.
		/// </summary>
		public ConfigParameter(string name, string description, string[] defaultValue, ExtraConditions extraCondition)
			: this(name, description, (object)defaultValue, ParameterType.MultipleString, InputTypes.None, extraCondition)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.  The array cannot be empty or null.
		/// </summary>
		public ConfigParameter(string name, string description, string[] defaultValue, InputTypes inputType)
			: this(name, description, (object)defaultValue, ParameterType.MultipleString, inputType, ExtraConditions.None)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.  The array cannot be empty or null.
		/// </summary>
		public ConfigParameter(string name, string description, string[] defaultValue, InputTypes inputType, ExtraConditions extraCondition)
			: this(name, description, (object)defaultValue, ParameterType.MultipleString, inputType, extraCondition)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConfigParameter class with the specified values.
		/// </summary>
		public ConfigParameter(string name, string description, object defaultValueOrIntegerLimits, ParameterType parameterType, InputTypes inputType, ExtraConditions extraCondition)
		{
			Name = name;
			Description = description;

			object newValue = null;

			if (null != defaultValueOrIntegerLimits)
			{
				// Integer limits passed as the default are kept as the limits. Their Default is
				// used as the starting value, so a plain int passed here gives no limits.
				_integerLimits = defaultValueOrIntegerLimits as ConfigParameterIntegerLimits;
				if (null != _integerLimits)
				{
					newValue = _integerLimits.Default;
				}
				else
				{
					newValue = defaultValueOrIntegerLimits;
				}
			}

			_paramType = parameterType;
			_inputTypeFlags = inputType;
			_extraConditionFlags = extraCondition;

			// Setup the command line members before calling SetValue()
			SetupCommandLineMembers();

			// Set the value, with possible max cap etc
			SetValue(newValue);

			// Save the default value
			_valueDefault = _value;
		}

		#endregion Constructors

		/// <summary>
		/// Sets a string member.
		/// </summary>
		public static void SetMember(ref string member, string input, int maxLength, string propertyName, ConfigParameter.SetMemberOptions options)
		{
			SetMember(ref member, input, maxLength, propertyName, options, LoggerSingleton.Log);
		}

		/// <summary>
		/// Sets a string member.
		/// </summary>
		public static void SetMember(ref string member, string input, int maxLength, string propertyName, ConfigParameter.SetMemberOptions options, ILogger log)
		{
			string message = null;
			// A null input becomes an empty string, so null and whitespace-only input share the
			// empty path below. Trimming happens before the length test unless NoTrim is set, so "
			// ab  " with maxLength 2 is stored as "ab".
			input = (null != input ? ((Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.NoTrim)) == 0 ? input.Trim() : input) : string.Empty);
			if (0 < input.Length)
			{
				if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.ForceToLower)))
				{
					input = input.ToLowerInvariant();
				}

				if (input.Length <= maxLength)
				{
					member = input;
					return;
				}
				else if ((Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.LogThrowException)) == 0)
				{
					// For example, "abcdef" with maxLength 4 and no log or throw options is stored
					// as "abcd".
					member = input.Substring(0, maxLength);
					return;
				}
				message = string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyLengthTooLong, propertyName, maxLength);
				if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.Log)) && null != log)
				{
					log.Warn(message);
				}
				if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.ThrowException)))
				{
					throw new ConfigParameterInvalidRangeException<int>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.LengthTooLong, maxLength, message);
				}
			}
			else if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.PreventNullOrEmptyString)))
			{
				message = string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyLengthTooSmall, propertyName);
				if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.Log)) && null != log)
				{
					log.Warn(message);
				}
				if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.ThrowException)))
				{
					// When PreventNullOrEmptyString is set, the member is never cleared on empty
					// input. It keeps its old value whether or not a warning is logged or an
					// exception thrown.
					throw new ConfigParameterInvalidRangeException<int>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.NullOrZeroLengthString, maxLength, 1, message);
				}
			}
			else
			{
				// With no PreventNullOrEmptyString option, empty or null input clears the member
				// to null rather than to an empty string.
				member = null;
			}
		}

		/// <summary>
		/// Sets a bye array member.
		/// </summary>
		public static void SetMember(ref byte[] member, byte[] input, int maxLength, string propertyName, ConfigParameter.SetMemberOptions options)
		{
			SetMember(ref member, input, maxLength, propertyName, options, LoggerSingleton.Log);
		}

		/// <summary>
		/// Sets a bye array member.
		/// </summary>
		public static void SetMember(ref byte[] member, byte[] input, int maxLength, string propertyName, ConfigParameter.SetMemberOptions options, ILogger log)
		{
			string message = null;
			// Unlike the string overload, byte arrays are never trimmed or truncated. An overlong
			// array is rejected and the member keeps its old value, whatever the options.
			if (null != input && 0 < input.Length)
			{
				if (input.Length <= maxLength)
				{
					member = input;
					return;
				}
				message = string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyLengthBytesTooLong, propertyName, maxLength);
				if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.Log)) && null != log)
				{
					log.Warn(message);
				}
				if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.ThrowException)))
				{
					throw new ConfigParameterInvalidRangeException<int>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.LengthTooLong, maxLength, message);
				}
			}
			else if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.PreventNullOrEmptyString)))
			{
				message = string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyLengthBytesNull, propertyName);
				if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.Log)) && null != log)
				{
					log.Warn(message);
				}
				if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.ThrowException)))
				{
					throw new ConfigParameterInvalidRangeException<int>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.NullOrZeroLengthString, maxLength, 1, message);
				}
			}
			else
			{
				member = null;
			}
		}

		/// <summary>
		/// Sets an Integer64 member.
		/// </summary>
		public static void SetMember(ref long member, long input, ConfigParameterIntegerLimits limits, string propertyName, ConfigParameter.SetMemberOptions options)
		{
			SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.Log);
		}

		/// <summary>
		/// Sets an Integer64 member.
		/// </summary>
		public static void SetMember(ref long member, long input, ConfigParameterIntegerLimits limits, string propertyName, ConfigParameter.SetMemberOptions options, ILogger log)
		{
			long limitedValue = 0L;
			string message = null;
			// The limited value is stored when it validates, or when neither Log nor
			// ThrowException is set. In the second case, limits.Validate has already produced the
			// value that gets stored, so a caller with no options never sees a failure.
			if (limits.Validate(input, out limitedValue) || (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.LogThrowException)) == 0)
			{
				member = limitedValue;
				return;
			}
			message = string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeInteger, propertyName, limits.Min, limits.Max);
			if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.Log)) && null != log)
			{
				log.Warn(message);
			}
			if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.ThrowException)))
			{
				// The exception receives Max before Min, which is the reverse of the order used in
				// the message text.
				throw new ConfigParameterInvalidRangeException<long>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, message);
			}
		}

		/// <summary>
		/// Sets an Integer32 member.
		/// </summary>
		public static void SetMember(ref int member, int input, ConfigParameterIntegerLimits limits, string propertyName, ConfigParameter.SetMemberOptions options)
		{
			SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.Log);
		}

		/// <summary>
		/// Sets an Integer32 member.
		/// </summary>
		public static void SetMember(ref int member, int input, ConfigParameterIntegerLimits limits, string propertyName, ConfigParameter.SetMemberOptions options, ILogger log)
		{
			int limitedValue = 0;
			string message = null;
			if (limits.Validate(input, out limitedValue) || (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.LogThrowException)) == 0)
			{
				member = limitedValue;
				return;
			}
			message = string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeInteger, propertyName, limits.Min, limits.Max);
			if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.Log)) && null != log)
			{
				log.Warn(message);
			}
			if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.ThrowException)))
			{
				throw new ConfigParameterInvalidRangeException<long>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, message);
			}
		}

		/// <summary>
		/// Sets an Integer16 member.
		/// </summary>
		public static void SetMember(ref short member, short input, ConfigParameterIntegerLimits limits, string propertyName, ConfigParameter.SetMemberOptions options)
		{
			SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.Log);
		}

		/// <summary>
		/// Sets an Integer16 member.
		/// </summary>
		public static void SetMember(ref short member, short input, ConfigParameterIntegerLimits limits, string propertyName, ConfigParameter.SetMemberOptions options, ILogger log)
		{
			short limitedValue = 0;
			string message = null;
			if (limits.Validate(input, out limitedValue) || (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.LogThrowException)) == 0)
			{
				member = limitedValue;
				return;
			}
			message = string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeInteger, propertyName, limits.Min, limits.Max);
			if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.Log)) && null != log)
			{
				log.Warn(message);
			}
			if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.ThrowException)))
			{
				throw new ConfigParameterInvalidRangeException<long>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, message);
			}
		}

		/// <summary>
		/// Sets a byte member.
		/// </summary>
		public static void SetMember(ref byte member, byte input, ConfigParameterIntegerLimits limits, string propertyName, ConfigParameter.SetMemberOptions options)
		{
			SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.Log);
		}

		/// <summary>
		/// Sets a byte member.
		/// </summary>
		public static void SetMember(ref byte member, byte input, ConfigParameterIntegerLimits limits, string propertyName, ConfigParameter.SetMemberOptions options, ILogger log)
		{
			byte limitedValue = 0;
			string message = null;
			if (limits.Validate(input, out limitedValue) || (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.LogThrowException)) == 0)
			{
				member = limitedValue;
				return;
			}
			message = string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeInteger, propertyName, limits.Min, limits.Max);
			if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.Log)) && null != log)
			{
				log.Warn(message);
			}
			if (0 < (Convert.ToInt32(options) & Convert.ToInt32(SetMemberOptions.ThrowException)))
			{
				throw new ConfigParameterInvalidRangeException<long>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, message);
			}
		}

        /// <param name="value"> The value to retrieve the string for (or null)     </param>
        /// <param name="useQuoted"> Whether or not to surround the strings and binary array in quotes     </param>
        /// <returns> Returns the specific value as a string (or null if no value is set)   </returns>
        /// <summary>
        /// Gets the value, when converted to type string, as a string.
        /// </summary>
        public static string GetValueString(object value, bool useQuoted)
		{
			// Null input, or a DateTime equal to DateTime.MinValue, yields null. Callers treat
			// null as "no value set" and skip the default text in help output.
			string result = null;
			if (null != value)
			{
				if (value is string)
				{
					result = (useQuoted ? string.Format(CultureInfo.InvariantCulture, "\"{0}\"", (string)value) : (string)value);
				}
				else if (value is string[])
				{
					// With quoting, the array ["a","b"] becomes "a", "b" with each item quoted.
					// Without quoting it becomes a, b.
					result = (useQuoted ? string.Format(CultureInfo.InvariantCulture, "\"{0}\"", string.Join("\", \"", (string[])value)) : string.Join(", ", (string[])value));
				}
				else if (value is byte[])
				{
					result = (useQuoted ? string.Format(CultureInfo.InvariantCulture, "hex(\"{0}\")", StringUtility.ConvertByteArrayToHexString((byte[])value)) : StringUtility.ConvertByteArrayToHexString((byte[])value));
				}
				else if (value is bool)
				{
					// Booleans are lower-cased, so true prints as "true" rather than the "True"
					// that bool.ToString gives.
					result = value.ToString().ToLowerInvariant();
				}
				else if (value is DateTime)
				{
					if (!value.Equals(DateTime.MinValue))
					{
						result = DateTimeUtility.GetString((DateTime)value, DateTimeUtility.Format.YYYYMMDDHHMISSMSC);
					}
				}
				else
				{
					result = value.ToString();
				}
			}
			return result;
		}

		/// <summary>
		/// Converts a standard-looking pascal case name to a lower-cased command-line parameter name
		/// </summary>
		internal static string GetCommandLineParameterName(string name)
		{
			// This assumes name is non-null. The constructor guarantees that, because the Name
			// setter throws on null or empty input.
			int length = name.Length;
			string lower = name.ToLowerInvariant();
			StringBuilder sb = new StringBuilder(length * 2);
			sb.Append('-');
			for (int i = 0; i < length; i++)
			{
				// The 1 < sb.Length test stops an underscore being added before the first letter.
				// For example, "MyNewParam" becomes "-my_new_param".
				if (char.IsUpper(name[i]) && 1 < sb.Length)
				{
					sb.Append('_');
				}
				sb.Append(lower[i]);
			}
			return sb.ToString();
		}

        /// <summary>
        /// Formats a longer string for output in a standard console (or file, etc) at a specific max characters width on a Microsoft
        /// Windows FIXED terminal console.  Attempts to do all, word-based formatting with ' ', '\n' and '\r' characters.
        /// Usage 1:
        ///    string text = "this is a long string of some output"; // spaces padding the output between lines is NOT required
        ///    text = FormatOutput(text, 26, "-->", "    ");
        /// Output is:
        /// -->this is a long string
        ///     of some output
        /// Usage 2:
        /// text = string.Format("Nested Values:\r\n{0}", text); // spaces padding the output between lines IS required
        /// text = FormatOutput(text, 25, "    * ", "      ");
        /// Output is:
        ///     * Nested Values:
        ///          this is a long
        ///          string of some
        ///          output
        /// </summary>
        /// <param name="input">The long string input.</param>
        /// <param name="maxCharsPerLine">The maxiumum characters per line (usually 78, 79 or 80 for a Microsoft Windows FIXED terminal console), -1 for unlimited characters per line.</param>
        /// <param name="firstLinePrefix">A string used to preprend the first line (or null for no preceding output).</param>
        /// <param name="newLinePrefix">A string used to preprend each line of formatted output except the first line (or null for no preceding output).</param>
        /// <returns>
        /// Returns the formatted string output, in the above examples, "-->this is\r\n    a string of\r\n    some output"
        /// </returns>
        internal static string FormatOutput(string input, int maxCharsPerLine, string firstLinePrefix, string newLinePrefix)
		{
			if (null == input)
			{
				throw new ArgumentNullException("input");
			}
			StringBuilder sbOut = new StringBuilder(input.Length * 2);
			StringBuilder sbWord = new StringBuilder(16);
			int maxSize = input.Length;
			// Every continuation line starts at the width of newLinePrefix. A lineSize equal to
			// prefix therefore means nothing has been written on the current line yet.
			int prefix = (null != newLinePrefix ? newLinePrefix.Length : 0);
			int lineSize = 0;
			int itr = 0;
			char c = '\0';
			if (null != firstLinePrefix)
			{
				sbOut.Append(firstLinePrefix);
				lineSize = firstLinePrefix.Length;
			}
			while (itr < maxSize)
			{
				c = input[itr++];
				if (c.Equals(' ') || c.Equals('\r') || c.Equals('\n'))
				{
					// A word is flushed only when a separator is reached. The overflow check
					// therefore compares the pending word against the room left on the current
					// line.
					if (lineSize + sbWord.Length > maxCharsPerLine)
					{
						// Check for a part of a split longer string that did not have a break of any type
						if (prefix == lineSize)
						{
							// Do not break now.  The word is not smaller than the max size of the line
							sbOut.Append(sbWord.ToString());
							sbWord.Length = 0;
						}
						sbOut.Append("\r\n");
						if (null != newLinePrefix)
						{
							sbOut.Append(newLinePrefix);
						}
						lineSize = prefix;
					}
					if (0 < sbWord.Length)
					{
						sbOut.Append(sbWord.ToString());
						lineSize += sbWord.Length;
						sbWord.Length = 0;
					}
					// An explicit '\n' always starts a new prefixed line. A '\r' is dropped, so
					// "\r\n" in the input gives exactly one line break.
					if (c.Equals('\n'))
					{
						sbOut.Append("\r\n");
						if (null != newLinePrefix)
						{
							sbOut.Append(newLinePrefix);
						}
						lineSize = prefix;
					}
					else if (!c.Equals('\r') && lineSize > prefix)
					{
						sbOut.Append(' ');
						lineSize += 1;
					}
				}
				else
				{
					sbWord.Append(c);
				}
			}
			// The last word has no trailing separator, so it must be flushed here with the same
			// overflow rule.
			if (0 < sbWord.Length)
			{
				if (lineSize + sbWord.Length > maxCharsPerLine)
				{
					if (lineSize == prefix)
					{
						// Do not break now.  The word is not smaller than the max size of the line
						sbOut.Append(sbWord.ToString());
					}
					else
					{
						sbOut.Append("\r\n");
						if (null != newLinePrefix)
						{
							sbOut.Append(newLinePrefix);
						}
						sbOut.Append(sbWord.ToString());
					}
				}
				else
				{
					sbOut.Append(sbWord.ToString());
				}
			}
			// The output always ends with "\r\n", even for empty input. Each help section is
			// therefore a complete line.
			sbOut.Append("\r\n");
			return sbOut.ToString();
		}

		/// <summary>
		/// For display purposes and checking a parameter string limit, convert the limit to its documented value
		/// for int, uint, long and ulong (limitValue) minimum and maximum values.
		/// </summary>
		/// <param name="value"> The integer limit value, usually Int32.MinValue or Int32.MaxValue   </param>
		/// <returns> Returns the passed integer limit as a string value unless it is a specific limit then the documented names   </returns>
		public static string GetIntegerLimitValueString(long value)
		{
			string result = null;
			// The switch runs on a long, so every case label is widened. Any value that matches
			// none of these prints as an invariant-culture number, for example "20" rather than a
			// name.
			switch (value)
			{
				case int.MinValue:
					{
						result = "int.MinValue";
						break;
					}
				case int.MaxValue:
					{
						result = "int.MaxValue";
						break;
					}
				// uint.MaxValue is a separate label because it is 4294967295 as a long and does
				// not collide with int.MaxValue.
				case uint.MaxValue:
					{
						result = "uint.MaxValue";
						break;
					}
				case long.MinValue:
					{
						result = "long.MinValue";
						break;
					}
				case long.MaxValue:
					{
						result = "long.MaxValue";
						break;
					}
				default:
					{
						result = value.ToString(CultureInfo.InvariantCulture);
						break;
					}
			}
			return result;
		}

		/// <summary>
		/// Setup various member parameters used for the command line version of the configuration parameter, including
		/// Regex expressions.
		/// </summary>
		internal void SetupCommandLineMembers()
		{
			// The Name setter has already run, so _name is non-null when this is called.
			_nameCommandLine = GetCommandLineParameterName(_name);
			switch (_paramType)
			{
				case ParameterType.Binary:
					{
						// Only the first group is used: an even number of hex digits after "=".
						// There is no end anchor, so trailing characters after the hex digits are
						// ignored.
						_commandLineRegex = new Regex(@"^" + _nameCommandLine + @"=((?:[0-9a-fA-F]{2})+)");
						break;
					}
				case ParameterType.String:
					{
						if (IsBoolean)
						{
							// A boolean string switch takes no "=value". The bare switch on its
							// own means true.
							_commandLineRegex = new Regex(@"^" + _nameCommandLine + "$");
						}
						else if (IsDateTime)
						{
							// The date is 8 to 17 digits, covering YYYYMMDD up to
							// YYYYMMDDHHMISSMSC as shown in the help text.
							_commandLineRegex = new Regex(@"^" + _nameCommandLine + @"=(\d{8,17})$");
						}
						else if (IsDouble)
						{
							_commandLineRegex = new Regex(@"^" + _nameCommandLine + @"=(-?\d+(?:\.\d*)?)$");
						}
						else
						{
							_commandLineRegex = new Regex(@"^" + _nameCommandLine + @"=(.+)$");
						}
						break;
					}
				case ParameterType.Integer32:
				case ParameterType.Integer64:
					{
						if (IsBoolean)
						{
							_commandLineRegex = new Regex(@"^" + _nameCommandLine + "=(0|1)$");
						}
						else if (IsDouble)
						{
							_commandLineRegex = new Regex(@"^" + _nameCommandLine + @"=(-?\d+(?:\.\d*)?)$");
						}
						else
						{
							_commandLineRegex = new Regex(@"^" + _nameCommandLine + "=(-?\\d+)$");
						}
						break;
					}
				case ParameterType.MultipleString:
					{
						_commandLineRegex = new Regex(@"^" + _nameCommandLine + "=(.+)$");
						break;
					}
				// Parameters of any other type get no regex. SetValueFromCommandLine then returns
				// without reading any arguments.
				default:
					{
						break;
					}
			}
		}

		/// <summary>
		/// Sets the value.  If the value is null, set the default.
		/// </summary>
		internal void SetValue(object value)
		{
			// Trim the value if it's a string
			string stringValue = (null != value ? value.ToString().Trim() : null);
			string[] stringArrayValue = null;
			int intValue = 0;
			long longValue = 0L;
			double dblValue = 0.0;
			DateTime dateValue = DateTime.MinValue;
			switch (_paramType)
			{
				case ParameterType.String:
					{
						// IsNone also covers the IsRequired-only case, so a required string is
						// stored as given, including null.
						if (IsNone)
						{
							_value = (value is string ? value : stringValue);
						}
						else if (IsBoolean)
						{
							if (value is bool)
							{
								_value = value;
							}
							else if (null != stringValue)
							{
								stringValue = stringValue.ToUpperInvariant();
								// Any text other than "1" or "TRUE" (case-insensitive) gives
								// false, not an error.
								_value = (stringValue.Equals("1") || stringValue.Equals("TRUE") ? true : false);
							}
							else
							{
								_value = false;
							}
						}
						else if (IsDateTime)
						{
							if (value is DateTime)
							{
								_value = value;
							}
							else if (null != stringValue)
							{
								// String input is parsed as UTC.
								_value = DateTimeUtility.ConvertStringToDateTimeUtc(stringValue);
							}
							else
							{
								_value = DateTime.MinValue;
							}
						}
						else if (IsDirectory)
						{
							// A path that does not exist is stored as null, which discards the
							// previous value.
							_value = (null != stringValue && System.IO.Directory.Exists(stringValue) ? stringValue : null);
						}
						else if (IsDouble)
						{
							// An unparsable number stores 0.0, not null.
							_value = (null != value && double.TryParse(stringValue, out dblValue) ? dblValue : 0D);
						}
						else if (IsEmail)
						{
							_value = (null != stringValue && EmailUtility.IsValidAddress(stringValue) ? stringValue : null);
						}
						else if (IsFile)
						{
							_value = (null != stringValue && System.IO.File.Exists(stringValue) ? stringValue : null);
						}
						// A String parameter with any other condition combination leaves _value
						// unchanged. The event still fires below.
						break;
					}
				case ParameterType.Integer32:
					{
						if (IsNone)
						{
							if (value is int)
							{
								// An Integer32 parameter with no extra conditions must be built
								// with limits. Otherwise _integerLimits is null here.
								_value = _integerLimits.Validate((int)value);
							}
							else if (null != stringValue && int.TryParse(stringValue, out intValue))
							{
								_value = _integerLimits.Validate(intValue);
							}
							else
							{
								// Unparsable or null input goes through the limits check as 0, so
								// the stored value is whatever Validate returns for zero.
								_value = _integerLimits.Validate(0);
							}
						}
						else if (IsBoolean)
						{
							// The "1" check is done on the trimmed text. "TRUE" is matched without
							// regard to case.
							_value = (null != stringValue ? stringValue.ToUpperInvariant().Equals("TRUE") || stringValue.Equals("1") : false);
						}
						else if (IsDouble)
						{
							// Values outside the int range store 0.0. A value in range is kept as
							// a double, not converted to an int.
							_value = (null != stringValue && double.TryParse(stringValue, out dblValue) && int.MinValue <= dblValue && int.MaxValue >= dblValue ? dblValue : 0D);
						}
						else
						{
							// Any other condition set, such as IsDateTime, is rejected for integer
							// types.
							throw new ConfigParameterInvalidConditionFlagException(_name, _extraConditionFlags, string.Format(CultureInfo.InvariantCulture, FormatInvalidExtraCondition, _extraConditionFlags, _name));
						}
						break;
					}
				case ParameterType.MultipleString:
					{
						stringArrayValue = value as string[];
						// A null or empty array, or a value that is not a string array, clears the
						// value to null. A single plain string is not wrapped into an array.
						if (null != stringArrayValue && 0 < stringArrayValue.Length)
						{
							List<string> list = new List<string>(stringArrayValue.Length);
							if (IsNone)
							{
								foreach (string i in stringArrayValue)
								{
									// Blank items are dropped. An array made only of blanks ends
									// up null rather than empty.
									if (0 < i.Trim().Length)
									{
										list.Add(i.Trim());
									}
								}
								_value = (0 < list.Count ? list.ToArray() : null);
							}
							else if (IsBoolean)
							{
								foreach (string i in stringArrayValue)
								{
									if (i.Trim().ToUpperInvariant().Equals("TRUE") || i.Trim().Equals("1"))
									{
										// Each true item is stored as "1" and false items are
										// dropped, so ["true","0","1"] becomes ["1","1"].
										list.Add("1");
									}
								}
								_value = (0 < list.Count ? list.ToArray() : null);
							}
							else if (IsDateTime)
							{
								foreach (string i in stringArrayValue)
								{
									dateValue = DateTimeUtility.ConvertStringToDateTimeUtc(i.Trim());
									if (!dateValue.Equals(DateTime.MinValue))
									{
										// The trimmed original text is kept, not the parsed date.
										// The date parse is only used to filter items out.
										list.Add(i.Trim());
									}
								}
								_value = (0 < list.Count ? list.ToArray() : null);
							}
							else if (IsDirectory)
							{
								foreach (string i in stringArrayValue)
								{
									if (System.IO.Directory.Exists(i.Trim()))
									{
										list.Add(i.Trim());
									}
								}
								_value = (0 < list.Count ? list.ToArray() : null);
							}
							else if (IsDouble)
							{
								foreach (string i in stringArrayValue)
								{
									if (double.TryParse(i.Trim(), out dblValue))
									{
										list.Add(i.Trim());
									}
								}
								_value = (0 < list.Count ? list.ToArray() : null);
							}
							else if (IsEmail)
							{
								foreach (string i in stringArrayValue)
								{
									if (EmailUtility.IsValidAddress(i.Trim()))
									{
										list.Add(i.Trim());
									}
								}
								_value = (0 < list.Count ? list.ToArray() : null);
							}
							else if (IsFile)
							{
								foreach (string i in stringArrayValue)
								{
									if (System.IO.File.Exists(i.Trim()))
									{
										list.Add(i.Trim());
									}
								}
								_value = (0 < list.Count ? list.ToArray() : null);
							}
							else
							{
								throw new ConfigParameterInvalidConditionFlagException(_name, _extraConditionFlags, string.Format(CultureInfo.InvariantCulture, FormatInvalidExtraCondition, _extraConditionFlags, _name));
							}
						}
						else
						{
							_value = null;
						}
						break;
					}
				case ParameterType.Integer64:
					{
						if (IsNone)
						{
							if (value is long)
							{
								_value = _integerLimits.Validate((long)value);
							}
							else if (null != stringValue && long.TryParse(stringValue, out longValue))
							{
								_value = _integerLimits.Validate(longValue);
							}
							else
							{
								_value = _integerLimits.Validate(0L);
							}
						}
						else if (IsBoolean)
						{
							_value = (null != stringValue ? stringValue.ToUpperInvariant().Equals("TRUE") || stringValue.Equals("1") : false);
						}
						else if (IsDouble)
						{
							_value = (null != stringValue && double.TryParse(stringValue, out dblValue) && long.MinValue <= dblValue && long.MaxValue >= dblValue ? dblValue : 0D);
						}
						else
						{
							throw new ConfigParameterInvalidConditionFlagException(_name, _extraConditionFlags, string.Format(CultureInfo.InvariantCulture, FormatInvalidExtraCondition, _extraConditionFlags, _name));
						}
						break;
					}
				case ParameterType.Binary:
					{
						// A Binary parameter accepts no extra conditions. The byte[] constructor
						// passes None, so it satisfies this.
						if (!IsNone)
						{
							throw new ConfigParameterInvalidConditionFlagException(_name, _extraConditionFlags, string.Format(CultureInfo.InvariantCulture, FormatInvalidExtraCondition, _extraConditionFlags, _name));
						}

						if (null != value)
						{
							if (value is byte[])
							{
								_value = value;
							}
							else if (value is string)
							{
								// Only a string is parsed as hex. Other object types clear the
								// value.
								_value = StringUtility.ConvertHexStringToByteArray(stringValue);
							}
							else
							{
								_value = null;
							}
						}
						else
						{
							_value = null;
						}
						break;
					}
				default:
					{
						break;
					}
			}

			// Fire the event
			if (null != OnSetValue)
			{
				OnSetValue(this, null);
			}
		}

		/// <summary>
		/// Clear (reset) the value to its default
		/// </summary>
		public void Clear()
		{
			// This restores the value captured after construction. The default is the converted
			// and limited value, not the raw argument.
			_value = _valueDefault;
		}

        /// <param name="args"> The command line arguments     </param>
        /// <summary>
        /// Sets a configuration parameter from the command line arguments, if it exists.
        /// </summary>
        public void SetValueFromCommandLine(string[] args)
		{
			// Do not set command line options from both the executable command line arguments AND the web.config file server settings
			if (!UsesCommandLine || (null == _commandLineRegex))
			{
				return;
			}

			Match match = null;
			string arg = null;
			string value = null;
			object newValue = null;
			List<string> listMultiStringValues = null;
			Dictionary<string, bool> dictUniqueMultiStringValues = null;
			// This assumes args is non-null when the command line is enabled and a regex exists.
			int length = args.Length;
			int iValue = 0;
			long iLongValue = 0L;
			double dblValue = 0.0D;

			for (int itr = 0; itr < length; itr++)
			{
				// Arguments are trimmed before matching, because the regex is anchored with ^.
				arg = args[itr].Trim();
				match = _commandLineRegex.Match(arg);
				if (match.Success)
				{
					// For a boolean switch the pattern has no group, so value is null and only the
					// match itself counts.
					value = (1 < match.Groups.Count ? match.Groups[1].ToString() : null);
					// The type switch works only on the first group. Validation and limits are
					// applied later by SetValue.
					switch (_paramType)
					{
						case ParameterType.String:
							{
								if (IsNone)
								{
									newValue = value;
								}
								else if (IsBoolean)
								{
									newValue = true;
								}
								else if (IsDateTime)
								{
									// If the date does not parse, the result is set as the new
									// value and the loop stops, so a bad date is not skipped.
									newValue = DateTimeUtility.ConvertStringToDateTimeUtc(value);
								}
								else if (IsDirectory)
								{
									if (Directory.Exists(value))
									{
										newValue = value;
									}
								}
								else if (IsDouble)
								{
									if (double.TryParse(value, out dblValue))
									{
										newValue = dblValue;
									}
								}
								else if (IsEmail)
								{
									if (EmailUtility.IsValidAddress(value))
									{
										newValue = value;
									}
								}
								else if (IsFile)
								{
									if (File.Exists(value))
									{
										newValue = value;
									}
								}
								break;
							}
						case ParameterType.Integer32:
							{
								// A boolean integer parameter receives "0" or "1" here as an int,
								// so SetValue turns it into a bool through its text.
								if (IsDouble && double.TryParse(value, out dblValue))
								{
									newValue = dblValue;
								}
								else if (int.TryParse(value, out iValue))
								{
									newValue = iValue;
								}
								break;
							}
						case ParameterType.Integer64:
							{
								if (IsDouble && double.TryParse(value, out dblValue))
								{
									newValue = dblValue;
								}
								else if (long.TryParse(value, out iLongValue))
								{
									newValue = iLongValue;
								}
								break;
							}
						case ParameterType.MultipleString:
							{
								if (null == dictUniqueMultiStringValues)
								{
									dictUniqueMultiStringValues = new Dictionary<string, bool>();
									listMultiStringValues = new List<string>();
								}
								// Repeated arguments collect every distinct value, with duplicates
								// dropped and first-seen order kept. For example, -a_b=x -a_b=y
								// -a_b=x gives ["x","y"]. The separator character is not applied
								// to command-line values.
								if (!dictUniqueMultiStringValues.ContainsKey(value))
								{
									listMultiStringValues.Add(value);
									dictUniqueMultiStringValues.Add(value, true);
								}
								break;
							}
						case ParameterType.Binary:
							{
								newValue = value;
								break;
							}
						default:
							{
								break;
							}
					}

					// For single-valued types, the first argument that yields a value wins and the
					// later matches are ignored. MultipleString never sets newValue, so it keeps
					// scanning.
					if (null != newValue)
					{
						SetValue(newValue);
						break;
					}
				}
			}
			if (null != listMultiStringValues)
			{
				// Each command-line value is passed as one item. SetValue's condition filtering
				// still applies to it.
				SetValue(listMultiStringValues.ToArray());
			}
		}

        /// <param name="nameValues"> The NameValueCollection of ConfigParameterKey name/value pairs     </param>
        /// <summary>
        /// Sets a configuration parameter from the a collection of string name/value pairs, if it exists.
        /// </summary>
        public void SetValueFromNameValueCollection(NameValueCollection nameValues)
		{
			// Do not set server settings options from both the executable command line arguments AND the server and web.config file server settings
			if (!UsesNameValueCollection)
			{
				return;
			}

			// The lookup uses the raw Name, not the command-line form. Case sensitivity follows
			// the collection.
			string value = nameValues[_name];
			if (null != value)
			{
				if (ParameterType.MultipleString != _paramType)
				{
					SetValue(value);
				}
				else
				{
					// A multiple-string value is split on MultiStringSeparator. Empty or blank
					// items are later dropped or filtered by SetValue.
					string[] values = value.Split(_multiStringSeparator);
					SetValue(values);
				}
			}
		}

        /// <param name="value"> The string value of the configuration parameter     </param>
        /// <summary>
        /// Sets a configuration parameter from a string value.
        /// </summary>
        public void SetValueFromNameValue(string value, bool checkIfUsesNameValueCollection)
		{
			// Do not set server settings options from both the executable command line arguments AND the server and web.config file server settings
			if (checkIfUsesNameValueCollection && !UsesNameValueCollection)
			{
				return;
			}

			if (null != value)
			{
				if (ParameterType.MultipleString != _paramType)
				{
					SetValue(value);
				}
				else
				{
					string[] values = value.Split(_multiStringSeparator);
					SetValue(values);
				}
			}
		}

		/// <summary>
		/// Sets a configuration parameter from an environment variable, if it exists and environment variable input is
		/// allowed.
		/// </summary>
		public void SetValueFromEnvironment()
		{
			// Do not set environment parameters from both the executable command line arguments AND the web.config file server settings
			if (!UsesEnvironment)
			{
				return;
			}

			// User-level variables take priority over machine-level ones. A process-level variable
			// is not consulted.
			string value = System.Environment.GetEnvironmentVariable(_name, EnvironmentVariableTarget.User);

			// No luck with user variables, try machine variables if there is no user value
			if (null == value)
			{
				value = System.Environment.GetEnvironmentVariable(_name, EnvironmentVariableTarget.Machine);
			}

			if (null != value)
			{
				if (ParameterType.MultipleString != _paramType)
				{
					SetValue(value);
				}
				else
				{
					string[] values = value.Split(_multiStringSeparator);
					SetValue(values);
				}
			}
		}

		/// <param name="maxParameterNameLength"> The maximum configuration parameter name       </param>
		/// <returns> Returns the value "pretty" printed, like "-print-pool-busy = 20"    </returns>
		/// <summary>
		/// Gets the name and value, formatted.
		/// </summary>
		public string GetDisplayParameterKeyValue(int maxParameterNameLength)
		{
			// A parameter with no value is left out of the display entirely. This differs from
			// printing an empty value.
			if (null == _value)
			{
				return null;
			}
			StringBuilder sb = new StringBuilder(128);
			// Double braces survive the first format, so a length of 20 produces the pattern "
			// {0,-20} = {1}\r\n".
			string format = string.Format(CultureInfo.InvariantCulture, "  {{0,-{0}}} = {{1}}\r\n", maxParameterNameLength);

			// The name is left-aligned and padded to maxParameterNameLength, and strings are shown
			// quoted.
			sb.AppendFormat(CultureInfo.InvariantCulture, format, _name, ValueStringQuoted);

			return sb.ToString();
		}

		/// <returns> Returns the configuration parameter help, formatted to fit a Windows Terminal Services CMD.exe window   </returns>
		/// <summary>
		/// Returns a full command line help text description string for a configuration parameter.
		/// </summary>
		public string GetCommandLineHelp()
		{
			string defaultString = ValueStringDefaultQuoted;
			StringBuilder sb1 = new StringBuilder(128);
			StringBuilder sb2 = new StringBuilder(128);

			sb1.Append(_nameCommandLine);
			switch (_paramType)
			{
				case ParameterType.String:
					{
						if (!IsBoolean)
						{
							sb1.Append("=<");
							if (IsRequired)
							{
								sb1.Append("required");
							}
							if (IsDateTime)
							{
								// _nameCommandLine.Length + 2 is the length once "=<" is appended.
								// A longer buffer means a field is already written, so a comma is
								// needed.
								if (sb1.Length > _nameCommandLine.Length + 2)
								{
									sb1.Append(", ");
								}
								sb1.Append("datetime (format=YYYYMMDD{HHMISS{MSC}})");
							}
							else if (IsDirectory)
							{
								if (sb1.Length > _nameCommandLine.Length + 2)
								{
									sb1.Append(", ");
								}
								sb1.Append("directory");
							}
							else if (IsDouble)
							{
								if (sb1.Length > _nameCommandLine.Length + 2)
								{
									sb1.Append(", ");
								}
								sb1.Append("double");
							}
							else if (IsEmail)
							{
								if (sb1.Length > _nameCommandLine.Length + 2)
								{
									sb1.Append(", ");
								}
								sb1.Append("email");
							}
							else if (IsFile)
							{
								if (sb1.Length > _nameCommandLine.Length + 2)
								{
									sb1.Append(", ");
								}
								sb1.Append("file");
							}
							if (null != defaultString)
							{
								if (sb1.Length > _nameCommandLine.Length + 2)
								{
									sb1.Append(", ");
								}
								sb1.AppendFormat(CultureInfo.InvariantCulture, "default={0}", defaultString);
							}
							sb1.Append(">");
						}
						break;
					}
				case ParameterType.MultipleString:
					{
						sb1.Append("=<");
						if (IsRequired)
						{
							sb1.Append("required, ");
						}
						sb1.Append("multiple");
						if (IsBoolean)
						{
							sb1.Append(", boolean");
						}
						else if (IsDateTime)
						{
							sb1.Append(", datetime");
						}
						else if (IsDirectory)
						{
							sb1.Append(", directory");
						}
						else if (IsDouble)
						{
							sb1.Append(", double");
						}
						else if (IsEmail)
						{
							sb1.Append(", email");
						}
						else if (IsFile)
						{
							sb1.Append(", file");
						}

						if (null != defaultString)
						{
							sb1.AppendFormat(CultureInfo.InvariantCulture, ", default={0}", defaultString);
						}
						sb1.Append(">");
						break;
					}
				case ParameterType.Integer32:
				case ParameterType.Integer64:
					{
						sb1.Append("=<");
						if (IsRequired)
						{
							sb1.Append("required, ");
						}
						if (IsBoolean)
						{
							// The default shown here is the current value, not the stored default.
							// It matches the default only until a value is set.
							sb1.AppendFormat(CultureInfo.InvariantCulture, "boolean, default={0}", (ValueBool ? "1" : "0"));
						}
						else if (IsDouble)
						{
							if (null != _integerLimits)
							{
								// These limits are printed through the integer-limit names, so
								// int.MaxValue appears as "int.MaxValue".
								sb1.AppendFormat(CultureInfo.InvariantCulture, "double, default={0}, min={1}, max={2}", GetIntegerLimitValueString(_integerLimits.Default), GetIntegerLimitValueString(_integerLimits.Min), GetIntegerLimitValueString(_integerLimits.Max));
							}
							else
							{
								sb1.Append("double");
								if (null != defaultString)
								{
									sb1.AppendFormat(CultureInfo.InvariantCulture, ", default={0}", defaultString);
								}
							}
						}
						else
						{
							// A non-boolean, non-double integer parameter must have limits.
							// Otherwise this line dereferences a null _integerLimits.
							sb1.AppendFormat(CultureInfo.InvariantCulture, "default={0}, min={1}, max={2}", GetIntegerLimitValueString(_integerLimits.Default), GetIntegerLimitValueString(_integerLimits.Min), GetIntegerLimitValueString(_integerLimits.Max));
						}
						sb1.Append(">");
						break;
					}
				case ParameterType.Binary:
					{
						sb1.Append("=<");
						if (IsRequired)
						{
							sb1.Append("required, ");
						}
						sb1.Append("binary");
						if (null != defaultString)
						{
							sb1.AppendFormat(CultureInfo.InvariantCulture, ", default={0}", defaultString);
						}
						sb1.Append(">");
						break;
					}
				default:
					{
						// An Unknown type has no help layout, so it throws rather than printing a
						// partial line.
						throw new ConfigParameterException(_name, ConfigParameterExceptionErrorCode.InvalidType, string.Format(CultureInfo.InvariantCulture, FormatInvalidParameterType, _paramType.ToString(), _name));
					}
			}

			// Add formatted output with 2 spaces as the first line prefix on the parameter/names/types/ranges line, and 8 spaces afterwards
			sb2.Append(FormatOutput(sb1.ToString(), MaxCharsPerLine, "  ", "        "));
			// Add formatted output with "    * " as the first line prefix for the description, and 6 spaces for line 2+
			sb2.Append(FormatOutput(_description, MaxCharsPerLine, "    * ", "      "));
			// The extra blank line separates this parameter's help block from the next one.
			sb2.Append("\r\n");
			return sb2.ToString();
		}

	} // ConfigParameter class

} // MivoRia.Api.Insight.Core namespace
