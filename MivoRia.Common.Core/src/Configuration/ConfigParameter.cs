using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using MivoRia.Common.Interfaces.Core;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;


namespace MivoRia.Common.Core.Configuration
{
    /// <summary>
    /// The 'ConfigParameter' class is used to configure the various global parameters used
    /// by all of the executables. The values in the various configurable parameters can
    /// come from the following sources:
    ///     1. The command-line: typically using the '-&lt;name&gt;=&lt;value&gt;" syntax.
    ///     2. The Registry: typing the name of the parameter.
    ///     3. Default values: as passed into the constructor of the class.
    ///
    /// Each of the sources listed above have a different priority with (1) having the highest
    /// priority, then (2) and finally followed by (3).
    /// </summary>
    public class ConfigParameter : BaseVersionedData, IConfigParameter, IEquatable<ConfigParameter>, IJsonReaderWriter, IKey, IRandomize
    {
        #region Public Types
        //do not renumber existing version values
        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = "ConfigParameter.Version";
        public const string RandomizeParameterTypeKey = "ConfigParameter.ParameterType";
        public const string RandomizeInputTypesKey = "ConfigParameter.InputTypes";
        public const string RandomizeExtraConditionsKey = "ConfigParameter.ExtraConditions";
        public const string RandomizeNameKey = "ConfigParameter.Name";
        public const string RandomizeValueKey = "ConfigParameter.Value";
        #endregion

        #region Private Types
        #endregion

        #region Private Const-Readonly Members
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);
        private static readonly RandomizeParameter RandomizeParameterType = new RandomizeParameter(RandomizeParameterTypeKey, (long)ParameterType.Integer32, (long)ParameterType.String);
        private static readonly RandomizeParameter RandomizeInputTypes = new RandomizeParameter(RandomizeInputTypesKey, (long)InputTypes.CommandLine, (long)InputTypes.NameValueCollection, (long)InputTypes.Registry, (long)InputTypes.All);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Any, 8, 24);
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 0L, 1000L);
        private static readonly RandomizeParameter RandomizeExtraConditions = new RandomizeParameter(RandomizeExtraConditionsKey, (long)ExtraConditions.None, (long)ExtraConditions.None, (long)ExtraConditions.None, (long)ExtraConditions.None, (long)ExtraConditions.None, (long)ExtraConditions.IsBoolean, (long)ExtraConditions.IsRequired);
        #endregion

        #region Public Constructors
        public ConfigParameter()
        {
            return;
        }

        public ConfigParameter(string name, string description, bool defaultValue) : this(name, description, defaultValue, ParameterType.Integer32, InputTypes.None, ExtraConditions.IsBoolean, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, bool defaultValue, ParameterType parameterType) : this(name, description, defaultValue, parameterType, InputTypes.None, ExtraConditions.IsBoolean, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, double defaultValue, ParameterType parameterType, InputTypes inputType) : this(name, description, defaultValue, parameterType, inputType, ExtraConditions.IsDouble, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, bool defaultValue, ParameterType parameterType, InputTypes inputType) : this(name, description, defaultValue, parameterType, inputType, ExtraConditions.IsBoolean, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, bool defaultValue, ParameterType parameterType, InputTypes inputType, string regKeyOverride) : this(name, description, defaultValue, parameterType, inputType, ExtraConditions.IsBoolean, regKeyOverride)
        {
            return;
        }

        public ConfigParameter(string name, string description, bool defaultValue, string regKeyOverride) : this(name, description, defaultValue, ParameterType.Integer32, InputTypes.None, ExtraConditions.IsBoolean, regKeyOverride)
        {
            return;
        }

        public ConfigParameter(string name, string description, byte[] defaultValue) : this(name, description, defaultValue, ParameterType.Binary, InputTypes.None, ExtraConditions.None, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, byte[] defaultValue, string regKeyOverride) : this(name, description, defaultValue, ParameterType.Binary, InputTypes.None, ExtraConditions.None, regKeyOverride)
        {
            return;
        }

        public ConfigParameter(string name, string description, ConfigParameterIntegerLimits limits) : this(name, description, limits, ParameterType.Integer32, InputTypes.None, ExtraConditions.None, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, ConfigParameterIntegerLimits limits, InputTypes inputType) : this(name, description, limits, ParameterType.Integer32, inputType, ExtraConditions.None, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, ConfigParameterIntegerLimits limits, ParameterType parameterType) : this(name, description, limits, parameterType, InputTypes.None, ExtraConditions.None, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, ConfigParameterIntegerLimits limits, ParameterType parameterType, InputTypes inputType) : this(name, description, limits, parameterType, inputType, ExtraConditions.None, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, ConfigParameterIntegerLimits limits, ParameterType parameterType, InputTypes inputType, string regKeyOverride) : this(name, description, limits, parameterType, inputType, ExtraConditions.None, regKeyOverride)
        {
            return;
        }

        public ConfigParameter(string name, string description, ConfigParameterIntegerLimits limits, string regKeyOverride): this(name, description, limits, ParameterType.Integer32, InputTypes.None, ExtraConditions.None, regKeyOverride)
        {
            return;
        }

        public ConfigParameter(string name, string description, DateTime defaultValue) : this(name, description, defaultValue, ParameterType.String, InputTypes.None, ExtraConditions.IsDateTime, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, DateTime defaultValue, InputTypes inputType) : this(name, description, defaultValue, ParameterType.String, inputType, ExtraConditions.IsDateTime, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, DateTime defaultValue, InputTypes inputType, string regKeyOverride) : this(name, description, defaultValue, ParameterType.String, inputType, ExtraConditions.IsDateTime, regKeyOverride)
        {
            return;
        }

        public ConfigParameter(string name, string description, DateTime defaultValue, string regKeyOverride) : this(name, description, defaultValue, ParameterType.String, InputTypes.None, ExtraConditions.IsDateTime, regKeyOverride)
        {
            return;
        }

        public ConfigParameter(string name, string description) : this(name, description, (string)null)
        {
        }

        public ConfigParameter(string name, string description, string defaultValue) : this(name, description, defaultValue, ParameterType.String, InputTypes.None, ExtraConditions.None, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, string defaultValue, ExtraConditions extraCondition) : this(name, description, defaultValue, ParameterType.String, InputTypes.None, extraCondition, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, string defaultValue, ExtraConditions extraCondition, string regKeyOverride) : this(name, description, defaultValue, ParameterType.String, InputTypes.None, extraCondition, regKeyOverride)
        {
            return;
        }

        public ConfigParameter(string name, string description, string defaultValue, InputTypes inputType) : this(name, description, defaultValue, ParameterType.String, inputType, ExtraConditions.None, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, string defaultValue, InputTypes inputType, ExtraConditions extraCondition) : this(name, description, defaultValue, ParameterType.String, inputType, extraCondition, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, string defaultValue, InputTypes inputType, ExtraConditions extraCondition, string regKeyOverride) : this(name, description, defaultValue, ParameterType.String, inputType, extraCondition, regKeyOverride)
        {
            return;
        }

        public ConfigParameter(string name, string description, string defaultValue, string regKeyOverride) : this(name, description, defaultValue, ParameterType.String, InputTypes.None, ExtraConditions.None, regKeyOverride)
        {
            return;
        }

        public ConfigParameter(string name, string description, string[] defaultValue, ParameterType parameterType, InputTypes inputType, ExtraConditions extraCondition) : this(name, description, defaultValue, parameterType, inputType, extraCondition, null)
        {
        }

        public ConfigParameter(string name, string description, string[] defaultValue) : this(name, description, defaultValue, ParameterType.MultipleString, InputTypes.None, ExtraConditions.None, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, string[] defaultValue, ExtraConditions extraCondition) : this(name, description, defaultValue, ParameterType.MultipleString, InputTypes.None, extraCondition, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, string[] defaultValue, ExtraConditions extraCondition, string regKeyOverride) : this(name, description, defaultValue, ParameterType.MultipleString, InputTypes.None, extraCondition, regKeyOverride)
        {
            return;
        }

        public ConfigParameter(string name, string description, string[] defaultValue, InputTypes inputType) : this(name, description, defaultValue, ParameterType.MultipleString, inputType, ExtraConditions.None, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, string[] defaultValue, InputTypes inputType, ExtraConditions extraCondition) : this(name, description, defaultValue, ParameterType.MultipleString, inputType, extraCondition, null)
        {
            return;
        }

        public ConfigParameter(string name, string description, string[] defaultValue, InputTypes inputType, ExtraConditions extraCondition, string regKeyOverride) : this(name, description, defaultValue, ParameterType.MultipleString, inputType, extraCondition, regKeyOverride)
        {
            return;
        }

        public ConfigParameter(string name, string description, string[] defaultValue, string regKeyOverride) : this(name, description, defaultValue, ParameterType.MultipleString, InputTypes.None, ExtraConditions.None, regKeyOverride)
        {
            return;
        }
        #endregion

        #region Public Constructors
        public ConfigParameter(string name, string description, object defaultValueOrIntegerLimits, ParameterType parameterType, InputTypes inputType, ExtraConditions extraCondition, string regKeyOverride)
        {
            Name = name;
            Description = description;

            object defaultValue = null;

            if (defaultValueOrIntegerLimits != null)
            {
                _integerLimits = defaultValueOrIntegerLimits as ConfigParameterIntegerLimits;

                if (_integerLimits != null)
                    defaultValue = _integerLimits.Default;
                else
                    defaultValue = defaultValueOrIntegerLimits;
            }

            // an integer option given no limits (snsvctest's upload_file_name/_path) holds a plain string
            _paramType = (parameterType == ParameterType.Integer32 && _integerLimits == null && defaultValueOrIntegerLimits == null && extraCondition == ExtraConditions.None) ? ParameterType.String : parameterType;
            _inputTypeFlags = inputType;
            _extraConditionFlags = extraCondition;

            SetupCommandLineMembers();
            SetupRegistryMembers(regKeyOverride);

            SetValue(defaultValue, false);

            _valueDefault = _value;
        }

        /// <summary>
        /// Named-argument form used by the feeder and scheduler jobs: without valueType the default value's type picks the
        /// parameter type (bool, DateTime, string[], else string); a read-only parameter takes no input source.
        /// </summary>
        public ConfigParameter(string name, string description, object valueDefault, ParameterType? valueType = null, InputTypes inputType = InputTypes.None,
            ExtraConditions extraConditions = ExtraConditions.None, string actionUri = null, bool isReadOnly = false)
            : this(name, description, valueDefault,
                  valueType ?? (valueDefault is bool ? ParameterType.Integer32 : valueDefault is string[] ? ParameterType.MultipleString : ParameterType.String),
                  isReadOnly ? InputTypes.None : inputType,
                  extraConditions | (valueDefault is bool ? ExtraConditions.IsBoolean : valueDefault is DateTime ? ExtraConditions.IsDateTime : ExtraConditions.None), null)
        {
        }
        #endregion

        #region Public Static Methods
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, 1, RandomizeVersionKey);
        }
        #endregion

        #region Public Static Utility Methods
        /// <summary>Sets a binary member; input longer than maxLength bytes throws.</summary>
        public static void SetMember(ref byte[] member, byte[] input, int maxLength, string propertyName = null)
        {
            if (null != input && input.Length > maxLength)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} is longer than {1} bytes.", propertyName, maxLength), propertyName);
            }
            member = input;
        }

        public static void SetMember(ref string member, string input, int maxLength, string propertyName)
        {
            SetMember(ref member, input, maxLength, propertyName, SetMemberOptions.ThrowException);
        }

        public static void SetMember(ref string member, string input, int maxLength, string propertyName, SetMemberOptions options)
        {
            SetMember(ref member, input, maxLength, propertyName, options, LoggerSingleton.ILog);
            return;
        }

        public static void SetMember(ref string member, string input, int maxLength, string propertyName, SetMemberOptions options, ILogger log)
        {
            string strWork = null;

            input = (input == null) ? String.Empty : ((options & SetMemberOptions.NoTrim) == 0) ? input.Trim() : input;

            if (0 < input.Length)
            {
                if (0 < (options & SetMemberOptions.ForceToLower))
                    input = input.ToLowerInvariant();
                else if (0 < (options & SetMemberOptions.ForceToUpper))
                    input = input.ToUpperInvariant();
                if (0 < (options & SetMemberOptions.OnlyLettersDigitsUnderscoreOrDash))
                    input = new string(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(input, c => char.IsLetterOrDigit(c) || '_' == c || '-' == c)));

                if (input.Length <= maxLength)
                {
                    member = input;
                }
                else if (0 < (options & SetMemberOptions.NullIfTooLong))
                {
                    member = null;
                }
                else if ((options & SetMemberOptions.LogThrowException) == SetMemberOptions.None)
                {
                    member = input.Substring(0, maxLength).Trim();
                }
                else
                {
                    strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyLengthTooLong, propertyName, maxLength);

                    if (0 < (options & SetMemberOptions.ThrowException))
                        throw new ConfigParameterInvalidRangeException<int>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.LengthTooLong, maxLength, strWork);
                    if (0 < (options & SetMemberOptions.Log) && (log != null))
                        log.Warn(strWork);
                }
            }
            else if (0 < (options & SetMemberOptions.PreventNullOrEmptyString))
            {
                strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyLengthTooSmall, propertyName);

                if (0 < (options & (SetMemberOptions.ThrowException | SetMemberOptions.ThrowExceptionOnNullOrEmptyOnly)))
                    throw new ConfigParameterInvalidRangeException<int>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.NullOrZeroLengthString, maxLength, 1, strWork);
                if (0 < (options & SetMemberOptions.Log) && (log != null))
                    log.Warn(strWork);
            }
            else
                member = null;

            return;
        }

        public static void SetMember(ref byte[] member, byte[] input, int maxLength, string propertyName, SetMemberOptions options)
        {
            SetMember(ref member, input, maxLength, propertyName, options, LoggerSingleton.ILog);
            return;
        }

        public static void SetMember(ref byte[] member, byte[] input, int maxLength, string propertyName, SetMemberOptions options, ILogger log)
        {
            string strWork = null;

            if (input != null && 0 < input.Length)
            {
                if (input.Length <= maxLength)
                {
                    member = input;
                }
                else
                {
                    strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyLengthBytesTooLong, propertyName, maxLength);

                    if (0 < (options & SetMemberOptions.Log) && (log != null))
                        log.Warn(strWork);

                    if (0 < (options & SetMemberOptions.ThrowException))
                        throw new ConfigParameterInvalidRangeException<int>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.LengthTooLong, maxLength, strWork);
                }
            }
            else if (0 < (options & SetMemberOptions.PreventNullOrEmptyString))
            {
                strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyLengthBytesNull, propertyName);

                if (0 < (options & SetMemberOptions.Log) && (log != null))
                    log.Warn(strWork);

                if (0 < (options & SetMemberOptions.ThrowException))
                    throw new ConfigParameterInvalidRangeException<int>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.NullOrZeroLengthString, maxLength, 1, strWork);
            }
            else
                member = null;

            return;
        }

        public static void SetMember(ref long member, long input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options)
        {
            SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.ILog);
            return;
        }

        public static void SetMember(ref long member, long input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options, ILogger log)
        {
            long valueWork = 0;
            string strWork = null;

            if (limits.Validate(input, out valueWork, false) || (options & SetMemberOptions.LogThrowException) == SetMemberOptions.None)
            {
                member = valueWork;
            }
            else
            {
                strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeInteger, propertyName, limits.Min, limits.Max);

                if (0 < (options & SetMemberOptions.ThrowException))
                    throw new ConfigParameterInvalidRangeException<long>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, strWork);
                if (0 < (options & SetMemberOptions.Log) && (log != null))
                    log.Warn(strWork);
            }

            return;
        }

        public static void SetMember(ref ulong member, ulong input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options)
        {
            SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.ILog);
            return;
        }

        public static void SetMember(ref ulong member, ulong input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options, ILogger log)
        {
            ulong valueWork = 0;
            string strWork = null;

            if (limits.Validate(input, out valueWork, false) || (options & SetMemberOptions.LogThrowException) == SetMemberOptions.None)
            {
                member = valueWork;
            }
            else
            {
                strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeInteger, propertyName, limits.Min, limits.Max);

                if (0 < (options & SetMemberOptions.ThrowException))
                    throw new ConfigParameterInvalidRangeException<long>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, strWork);
                if (0 < (options & SetMemberOptions.Log) && (log != null))
                    log.Warn(strWork);
            }

            return;
        }

        public static void SetMember(ref int member, int input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options)
        {
            SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.ILog);
            return;
        }

        public static void SetMember(ref int member, int input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options, ILogger log)
        {
            int valueWork = 0;
            string strWork = null;

            if (limits.Validate(input, out valueWork, false) || (options & SetMemberOptions.LogThrowException) == SetMemberOptions.None)
            {
                member = valueWork;
            }
            else
            {
                strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeInteger, propertyName, limits.Min, limits.Max);

                if (0 < (options & SetMemberOptions.ThrowException))
                    throw new ConfigParameterInvalidRangeException<long>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, strWork);
                if (0 < (options & SetMemberOptions.Log) && (log != null))
                    log.Warn(strWork);
            }

            return;
        }

        public static void SetMember(ref uint member, uint input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options)
        {
            SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.ILog);
            return;
        }

        public static void SetMember(ref uint member, uint input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options, ILogger log)
        {
            uint valueWork = 0;
            string strWork = null;

            if (limits.Validate(input, out valueWork, false) || (options & SetMemberOptions.LogThrowException) == SetMemberOptions.None)
            {
                member = valueWork;
            }
            else
            {
                strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeInteger, propertyName, limits.Min, limits.Max);

                if (0 < (options & SetMemberOptions.ThrowException))
                    throw new ConfigParameterInvalidRangeException<long>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, strWork);
                if (0 < (options & SetMemberOptions.Log) && (log != null))
                    log.Warn(strWork);
            }

            return;
        }

        public static void SetMember(ref short member, short input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options)
        {
            SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.ILog);
            return;
        }

        public static void SetMember(ref short member, short input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options, ILogger log)
        {
            short valueWork = 0;
            string strWork = null;

            if (limits.Validate(input, out valueWork, false) || (options & SetMemberOptions.LogThrowException) == SetMemberOptions.None)
            {
                member = valueWork;
            }
            else
            {
                strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeInteger, propertyName, limits.Min, limits.Max);

                if (0 < (options & SetMemberOptions.ThrowException))
                    throw new ConfigParameterInvalidRangeException<long>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, strWork);
                if (0 < (options & SetMemberOptions.Log) && (log != null))
                    log.Warn(strWork);
            }

            return;
        }

        public static void SetMember(ref ushort member, ushort input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options)
        {
            SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.ILog);
            return;
        }

        public static void SetMember(ref ushort member, ushort input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options, ILogger log)
        {
            ushort valueWork = 0;
            string strWork = null;

            if (limits.Validate(input, out valueWork, false) || (options & SetMemberOptions.LogThrowException) == SetMemberOptions.None)
            {
                member = valueWork;
            }
            else
            {
                strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeInteger, propertyName, limits.Min, limits.Max);

                if (0 < (options & SetMemberOptions.ThrowException))
                    throw new ConfigParameterInvalidRangeException<long>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, strWork);
                if (0 < (options & SetMemberOptions.Log) && (log != null))
                    log.Warn(strWork);
            }

            return;
        }

        public static void SetMember(ref byte member, byte input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options)
        {
            SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.ILog);
            return;
        }

        public static void SetMember(ref byte member, byte input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options, ILogger log)
        {
            byte valueWork = 0;
            string strWork = null;

            if (limits.Validate(input, out valueWork, false) || (options & SetMemberOptions.LogThrowException) == SetMemberOptions.None)
            {
                member = valueWork;
            }
            else
            {
                strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeInteger, propertyName, limits.Min, limits.Max);

                if (0 < (options & SetMemberOptions.ThrowException))
                    throw new ConfigParameterInvalidRangeException<long>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, strWork);
                if (0 < (options & SetMemberOptions.Log) && (log != null))
                    log.Warn(strWork);
            }

            return;
        }

        public static void SetMember(ref sbyte member, sbyte input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options)
        {
            SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.ILog);
            return;
        }

        public static void SetMember(ref sbyte member, sbyte input, ConfigParameterIntegerLimits limits, string propertyName, SetMemberOptions options, ILogger log)
        {
            sbyte valueWork = 0;
            string strWork = null;

            if (limits.Validate(input, out valueWork, false) || (options & SetMemberOptions.LogThrowException) == SetMemberOptions.None)
            {
                member = valueWork;
            }
            else
            {
                strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeInteger, propertyName, limits.Min, limits.Max);

                if (0 < (options & SetMemberOptions.ThrowException))
                    throw new ConfigParameterInvalidRangeException<long>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, strWork);
                if (0 < (options & SetMemberOptions.Log) && (log != null))
                    log.Warn(strWork);
            }

            return;
        }

        public static void SetMember(ref double member, double input, ConfigParameterFloatLimits limits, string propertyName, SetMemberOptions options)
        {
            SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.ILog);
            return;
        }

        public static void SetMember(ref double member, double input, ConfigParameterFloatLimits limits, string propertyName, SetMemberOptions options, ILogger log)
        {
            double valueWork = 0.0;
            string strWork = null;

            if (limits.Validate(input, out valueWork, false) || (options & SetMemberOptions.LogThrowException) == SetMemberOptions.None)
            {
                member = valueWork;
            }
            else
            {
                strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeFloat, propertyName, limits.Min, limits.Max);

                if (0 < (options & SetMemberOptions.ThrowException))
                    throw new ConfigParameterInvalidRangeException<double>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, strWork);
                if (0 < (options & SetMemberOptions.Log) && (log != null))
                    log.Warn(strWork);
            }

            return;
        }

        public static void SetMember(ref float member, float input, ConfigParameterFloatLimits limits, string propertyName, SetMemberOptions options)
        {
            SetMember(ref member, input, limits, propertyName, options, LoggerSingleton.ILog);
            return;
        }

        public static void SetMember(ref float member, float input, ConfigParameterFloatLimits limits, string propertyName, SetMemberOptions options, ILogger log)
        {
            float valueWork = 0.0f;
            string strWork = null;

            if (limits.Validate(input, out valueWork, false) || (options & SetMemberOptions.LogThrowException) == SetMemberOptions.None)
            {
                member = valueWork;
            }
            else
            {
                strWork = String.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyRangeFloat, propertyName, limits.Min, limits.Max);

                if (0 < (options & SetMemberOptions.ThrowException))
                    throw new ConfigParameterInvalidRangeException<double>(propertyName, ConfigParameterInvalidRangeExceptionErrorCode.InvalidRange, limits.Max, limits.Min, strWork);
                if (0 < (options & SetMemberOptions.Log) && (log != null))
                    log.Warn(strWork);
            }

            return;
        }

        public static string GetValueString(object value, bool useQuoted)
        {
            string valueString = null;

            if (value != null)
            {
                string[] strings = null;
                string strValue = value as string;

                if (strValue != null)
                    valueString = (useQuoted) ? String.Format(CultureInfo.InvariantCulture, "\"{0}\"", strValue) : strValue;
                else if ((strings = value as string[]) != null)
                    valueString = (useQuoted) ? String.Format(CultureInfo.InvariantCulture, "\"{0}\"", String.Join("\", \"", strings)) : String.Join(", ", strings);
                else if (value is byte[])
                    valueString = (useQuoted) ? String.Format(CultureInfo.InvariantCulture, "hex(\"{0}\")", StringUtility.ConvertByteArrayToHexString((byte[])value)) : StringUtility.ConvertByteArrayToHexString(((byte[])value));
                else if (value is bool)
                    valueString = value.ToString().ToLowerInvariant();
                else if (value is DateTime)
                    valueString = (value.Equals(DateTime.MinValue)) ? null : DateTimeUtility.GetString((DateTime)value, DateTimeUtility.Format.YYYYMMDDHHMISSMSC);
                else
                    valueString = value.ToString();
            }

            return valueString;
        }

        internal static string GetCommandLineParameterName(string name)
        {
            char achar = '\0';
            int nLength = name.Length;
            string lowerName = name.ToLowerInvariant();
            StringBuilder sb = new StringBuilder(nLength*2);

            for (Int32 i = 0; i < nLength; i++)
            {
                achar = name[i];
                if (Char.IsUpper(achar) && 0 < sb.Length)
                    sb.Append('_');

                sb.Append(lowerName[i]);
            }

            if (!String.Equals(sb.ToString(), name, StringComparison.InvariantCulture))
                return String.Format(CultureInfo.InvariantCulture, "-(?:{0}|{1})", name, sb.ToString());
            else
                return String.Format(CultureInfo.InvariantCulture, "-{0}", name);
        }

        public static string GetRegistryParameterName(string name, ParameterType type)
        {
            StringBuilder sb = new StringBuilder(name.Length+3);

            switch (type)
            {
            case ParameterType.String:
            default:
                sb.Append("sz");
                break;
            case ParameterType.Integer32:
                sb.Append("dw");
                break;
            case ParameterType.MultipleString:
                sb.Append("msz");
                break;
            case ParameterType.Integer64:
                sb.Append("qw");
                break;
            case ParameterType.Binary:
                sb.Append("b");
                break;
            }

            sb.Append(name);
            return sb.ToString();
        }

        internal static string FormatOutput(string input, int maxCharsPerLine, string firstLinePrefix, string newLinePrefix)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            bool isNewLine = false;
            bool isFirstLine = true;

            char c = '\0';
            Int32 nIndex = 0;
            Int32 nLength = 0;
            Int32 nFPLength = (firstLinePrefix == null) ? 0 : firstLinePrefix.Length;
            Int32 nNLPLength = (newLinePrefix == null) ? 0 : newLinePrefix.Length;
            Int32 slen = input.Length;
            StringBuilder sb = new StringBuilder(input.Length * 2);
            StringBuilder word = new StringBuilder(16);

            if (firstLinePrefix != null)
            {
                sb.Append(firstLinePrefix);
                nLength = nFPLength;
            }

            while (nIndex < slen)
            {
                c = input[nIndex++];

                if (Char.IsWhiteSpace(c))
                {
                    if ((nLength + word.Length) > maxCharsPerLine)
                    {
                        if (nLength == ((isFirstLine) ? nFPLength : nNLPLength))
                        {
                            sb.Append(word.ToString());

                            word.Length = 0;
                            isFirstLine = false;
                        }

                        sb.Append("\r\n");
                        if (newLinePrefix != null)
                            sb.Append(newLinePrefix);

                        nLength = nNLPLength;

                        isNewLine = true;
                    }

                    if (0 < word.Length)
                    {
                        sb.Append(word.ToString());

                        nLength += word.Length;
                        word.Length = 0;
                    }

                    if (isNewLine)
                    {
                        if (!(c.Equals('\n') || c.Equals('\r')))
                        {
                            sb.Append(' ');
                            nLength++;
                        }

                        isNewLine = false;
                    }
                    else if (c.Equals('\n'))
                    {
                        sb.Append("\r\n");
                        isFirstLine = false;

                        if (newLinePrefix != null)
                            sb.Append(newLinePrefix);

                        nLength = nNLPLength;
                    }
                    else if (!c.Equals('\r') && (nLength > nNLPLength))
                    {
                        sb.Append(' ');
                        nLength++;
                    }
                }
                else
                {
                    word.Append(c);
                }
            }

            if (0 < word.Length)
            {
                if ((nLength + word.Length) > maxCharsPerLine)
                {
                    if (nLength == ((isFirstLine) ? nFPLength : nNLPLength))
                    {
                        sb.Append(word.ToString());
                        isFirstLine = false;
                    }
                    else
                    {
                        sb.Append("\r\n");

                        if (newLinePrefix != null)
                            sb.Append(newLinePrefix);

                        sb.Append(word.ToString());
                    }
                }
                else
                    sb.Append(word.ToString());
            }

            sb.Append("\r\n");
            return sb.ToString();
        }

        public static string GetIntegerLimitValueString(long value)
        {
            switch (value)
            {
            case (long)Int32.MaxValue:
                return "int.MaxValue";
            case (long)Int32.MinValue:
                return "int.MinValue";
            case (long)UInt32.MaxValue:
                return "uint.MaxValue";
            case Int64.MaxValue:
                return "long.MaxValue";
            case Int64.MinValue:
                return "long.MinValue";
            default:
                return value.ToString(CultureInfo.InvariantCulture);
            }
        }
        #endregion

        #region Public Properties and Members
        public event EventHandler OnSetValue;

        #region Public Required Properties and Members
        public string Description
        {
            get { return _description; }
            private set { SetMember(ref _description, value, 4096, "ConfigParameter.Description", SetMemberOptions.Log | SetMemberOptions.PreventNullOrEmptyString | SetMemberOptions.ThrowExceptionOnNullOrEmptyOnly); }
        }
        #endregion

        #region Public Optional Properties and Members
        public ConfigParameterIntegerLimits IntegerLimits
        {
            get { return _integerLimits; }
        }

        public ExtraConditions ExtraConditionFlags
        {
            get { return _extraConditionFlags; }
        }

        public string ExtraConditionString
        {
            get { return _extraConditionFlags.ToString(); }
        }

        public InputTypes InputTypeFlags
        {
            get { return _inputTypeFlags; }
            internal set { _inputTypeFlags = value; }
        }

        public string InputTypeString
        {
            get { return (_inputTypeFlags == InputTypes.None) ? null : _inputTypeFlags.ToString(); }
        }

        public bool IsBoolean
        {
            get { return 0 < (_extraConditionFlags & ExtraConditions.IsBoolean); }
        }

        public bool IsDateTime
        {
            get { return 0 < (_extraConditionFlags & ExtraConditions.IsDateTime); }
        }

        public bool IsDirectory
        {
            get { return 0 < (_extraConditionFlags & ExtraConditions.IsDirectory); }
        }

        public bool IsDouble
        {
            get { return 0 < (_extraConditionFlags & ExtraConditions.IsDouble); }
        }

        public bool IsEmail
        {
            get { return 0 < (_extraConditionFlags & ExtraConditions.IsEmail); }
        }

        public bool IsExplicit
        {
            get { return 0 < (_extraConditionFlags & ExtraConditions.IsExplicit); }
        }

        public bool IsFile
        {
            get { return 0 < (_extraConditionFlags & ExtraConditions.IsFile); }
        }

        public bool IsNone
        {
            get { return (_extraConditionFlags == ExtraConditions.None) || _extraConditionFlags == ExtraConditions.IsRequired || _extraConditionFlags == ExtraConditions.IsExplicit || _extraConditionFlags == ExtraConditions.OutputResolve; }
        }

        public bool IsRequired
        {
            get { return 0 < (_extraConditionFlags & ExtraConditions.IsRequired); }
        }

        private char _multiStringSeparator = ',';
        public char MultiStringSeparator
        {
            get { return _multiStringSeparator; }
            set { _multiStringSeparator = value; }
        }

        public string Name
        {
            get { return _name; }
            private set { SetMember(ref _name, value, 128, RandomizeNameKey, SetMemberOptions.Log | SetMemberOptions.PreventNullOrEmptyString | SetMemberOptions.ThrowExceptionOnNullOrEmptyOnly); }
        }

        public string NameCommandLine
        {
            get { return _nameCommandLine; }
        }

        public string NameRegistry
        {
            get { return _nameRegistry; }
        }

        public ParameterType ParamType
        {
            get { return _paramType; }
        }

        public string ParamTypeString
        {
            get { return _paramType.ToString(); }
        }

        internal RegistryUtility Reg
        {
            get { return _regUtil; }
            set { _regUtil = value; }
        }


        public bool UsesCommandLine
        {
            get { return 0 < (_inputTypeFlags & InputTypes.CommandLine); }
        }

        public bool UsesEnvironment
        {
            get { return 0 < (_inputTypeFlags & InputTypes.Environment); }
        }

        public bool UsesNameValueCollection
        {
            get { return 0 < (_inputTypeFlags & InputTypes.NameValueCollection); }
        }

        public bool UsesRegistry
        {
            get { return 0 < (_inputTypeFlags & InputTypes.Registry); }
        }

        public bool UsesRegistryOptional
        {
            get { return 0 < (_inputTypeFlags & InputTypes.RegistryOptional); }
        }

        public object Value
        {
            get { return _value; }
            set { SetValue(value, true); }
        }

        public bool ValueBool
        {
            get
            {
                bool boolValue = false;

                if (_value != null)
                {
                    if (_value is bool)
                        boolValue = ((bool)_value);
                    else
                        boolValue = 0 < ValueLong;
                }
                return boolValue;
            }
        }

        public byte ValueByte
        {
            get
            {
                Int64 lngValue = ValueLong;
                return ((lngValue >= (long)SByte.MinValue) && (lngValue <= (long)Byte.MaxValue)) ? (byte)lngValue : (byte)0;
            }
        }

        public byte[] ValueByteArray
        {
            get
            {
                byte[] byteValue = _value as byte[];
                return byteValue;
            }
        }

        public DateTime ValueDateTime
        {
            get
            {
                DateTime dtValue = DateTime.MinValue;

                if (_value != null && _value is DateTime)
                    dtValue = ((DateTime)_value);

                return dtValue;
            }
        }

        public object ValueDefault
        {
            get { return _valueDefault; }
        }

        public object ValueOriginal
        {
            get { return _valueOriginal; }
            set { _valueOriginal = value; }
        }

        public string ValueOriginalString
        {
            get { return GetValueString(_valueOriginal, false); }
        }

        public double ValueDouble
        {
            get
            {
                double dblValue = 0.0;

                if (_value != null)
                {
                    if (_value is double)
                        dblValue = ((double)_value);
                    else
                        Double.TryParse(_value.ToString(), out dblValue);
                }
                return dblValue;
            }
        }

        public float ValueFloat
        {
            get
            {
                double dblValue = ValueDouble;
                float fReturn = 0.0f;

                if (Single.MinValue <= dblValue && Single.MaxValue >= dblValue)
                    fReturn = (float)dblValue;

                return fReturn;
            }
        }

        public Int32 ValueInt
        {
            get
            {
                Int32 intValue = 0;

                if (_value != null)
                {
                    if (_value is Int32)
                    {
                        intValue = ((Int32)_value);
                    }
                    else if (_value is Int64)
                    {
                        Int64 lngValue = ((Int64)_value);

                        if (lngValue >= (Int64)Int32.MinValue && lngValue <= (Int64)Int32.MaxValue)
                            intValue = ((Int32)lngValue);
                    }
                    else
                    {
                        Int32.TryParse(_value.ToString(), out intValue);
                    }
                }

                return intValue;
            }
        }

        public Int64 ValueLong
        {
            get
            {
                Int64 lngValue = 0;

                if (_value != null)
                {
                    if (_value is Int64)
                    {
                        lngValue = ((Int64)_value);
                    }
                    else if (_value is Int32)
                    {
                        lngValue = ((Int32)_value);
                    }
                    else
                    {
                        Int64.TryParse(_value.ToString(), out lngValue);
                    }
                }

                return lngValue;
            }
        }

        public sbyte ValueSByte
        {
            get
            {
                Int32 intValue = ValueInt;
                Int64 lngValue = ValueLong;

                if ((intValue != 0) && (intValue >= SByte.MinValue) && (intValue <= SByte.MaxValue))
                    return (sbyte)intValue;
                else if ((lngValue != 0) && (lngValue >= (long)SByte.MinValue) && (lngValue <= (long)SByte.MaxValue))
                    return ((sbyte)lngValue);

                return 0;
            }
        }

        public Int16 ValueShort
        {
            get
            {
                Int32 intValue = ValueInt;
                Int64 lngValue = ValueLong;

                if ((intValue != 0) && (intValue >= Int16.MinValue) && (intValue <= Int16.MaxValue))
                    return (Int16)intValue;
                else if ((lngValue != 0) && (lngValue >= (Int64)Int16.MinValue) && (lngValue <= (Int64)Int16.MaxValue))
                    return ((Int16)lngValue);

                return 0;
            }
        }

        public string ValueString
        {
            get { return GetValueString(_value, false); }
        }

        public string ValueStringDefault
        {
            get { return GetValueString(_valueDefault, false); }
        }

        internal string ValueStringDefaultQuoted
        {
            get { return GetValueString(_valueDefault, true); }
        }

        internal string ValueStringQuoted
        {
            get { return GetValueString(_value, true); }
        }

        public string[] ValueStringArray
        {
            get
            {
                string[] stringValue = null;

                if (_value != null && _value is string[])
                    stringValue = ((string[])_value);

                return stringValue;
            }
        }

        public UInt32 ValueUInt
        {
            get { return (UInt32)ValueInt; }
        }

        public UInt64 ValueULong
        {
            get { return (UInt64)ValueLong; }
        }

        public UInt16 ValueUShort
        {
            get
            {
                Int64 lngValue = ValueLong;
                return ((lngValue >= (long)Int16.MinValue) && (lngValue <= (long)UInt16.MaxValue)) ? (UInt16)lngValue : (UInt16)0;
            }
        }

        #endregion

        #region Base Overrides Properties and Members
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public object Key
        {
            get { return _name; }
        }
        #endregion
        #endregion

        #region Internal Properties and Members
        #endregion

        #region Private Const-Readonly Members
        //all values must add up to 7, if modifying this requires increasing the version and writing conversion code(for backwards compatibility)
        private const int JsonSizeV1 = 7;    
        #endregion

        #region Internal Const-Readonly Members
        internal const int MaxCharsPerLine = 78;
        #endregion

        #region Private Members
        private ConfigParameterIntegerLimits _integerLimits = null;
        private ExtraConditions _extraConditionFlags = ExtraConditions.None;
        private InputTypes _inputTypeFlags = InputTypes.None;
        private object _valueDefault = null;
        private object _valueOriginal = null;
        private object _value = null;
        private ParameterType _paramType = ParameterType.Unknown;
        private Regex _commandLineRegex = null;
        private RegistryUtility _regUtil = null;
        private string _description = null;
        private string _name = null;
        private string _nameCommandLine = null;
        private string _nameRegistry = null;
        #endregion

        #region Static Utility Methods Private Const-Readonly Members
        private const string FormatInvalidPropertyRangeInteger = "The '{0}' property must be set between {1} and {2}.";
        private const string FormatInvalidPropertyRangeFloat = "The '{0}' property must be set between {1:f2} and {2:f2}.";
        private const string FormatInvalidExtraCondition = "Invalid extra condition '{0}' for parameter '{1}'.";
        private const string FormatInvalidPropertyLengthBytesNull = "The '{0}' property's byte-array cannot be set to null.";
        private const string FormatInvalidPropertyLengthBytesTooLong = "The '{0}' property's byte-length cannot exceed {1}.";
        private const string FormatInvalidPropertyLengthTooLong = "The '{0}' property's string length cannot exceed {1}.";
        private const string FormatInvalidPropertyLengthTooSmall = "The '{0}' property's string cannot be set to null or a trimmed, zero-length string.";
        private const string FormatInvalidParameterType = "Invalid parameter type '{0}' for parameter '{1}'.";
        #endregion

        #region Public Members
        public void DeleteValueFromRegistry()
        {
            if (!UsesRegistry || _regUtil == null || String.IsNullOrEmpty(_nameRegistry))
                return;

            _regUtil.RegKey.DeleteValue(_nameRegistry);
        }

        public object GetValueFromRegistry()
        {
            if (!UsesRegistry || _regUtil == null || String.IsNullOrEmpty(_nameRegistry))
                return null;

            return _regUtil.RegKey.GetValue(_nameRegistry);
        }
        #endregion

        #region Internal Members
        internal void SetupCommandLineMembers()
        {
            _nameCommandLine = GetCommandLineParameterName(_name);

            switch (_paramType)
            {
            case ParameterType.String:
                if (IsBoolean)
                    _commandLineRegex = new Regex("^"+_nameCommandLine + "$");
                else if (IsDateTime)
                    _commandLineRegex = new Regex("^"+_nameCommandLine + "=(\\d{8,17})$");
                else if (IsDouble)
                    _commandLineRegex = new Regex("^"+_nameCommandLine + "=(-?\\d+(?:\\.\\d*)?)$");
                else
                    _commandLineRegex = new Regex("^"+_nameCommandLine + "=(.+)$");
                    
                break;
            case ParameterType.Integer32:
            case ParameterType.Integer64:
                if (IsBoolean)
                    _commandLineRegex = new Regex("^"+_nameCommandLine + "=(0|1)$");
                else if (IsDouble)
                    _commandLineRegex = new Regex("^"+_nameCommandLine + "=(-?\\d+(?:\\.\\d*)?)$");
                else
                    _commandLineRegex = new Regex("^"+_nameCommandLine + "=(-?\\d+)$");

                break;
            case ParameterType.MultipleString:
                _commandLineRegex = new Regex("^"+_nameCommandLine + "=(.+)$");
                break;
            case ParameterType.Binary:
                _commandLineRegex = new Regex("^"+_nameCommandLine + "=((?:[0-9a-fA-F]{2})+)");
                break;
            }
        }

        internal void SetupRegistryMembers(string regKeyOverride)
        {
            if (_inputTypeFlags != InputTypes.None &&
                !UsesRegistry && !UsesRegistryOptional)
                return;

            _nameRegistry = GetRegistryParameterName(_name, _paramType);

            if (regKeyOverride != null)
                _regUtil = new RegistryUtility(regKeyOverride);
        }

        internal void SetValue(object value, bool updateReg)
        {
            string strParam = (value != null) ? value.ToString()?.Trim() : null;
            string[] strParams = null;
            Int32 nIntValue = 0;
            DateTime dtValue = DateTime.MinValue;
            double dblValue = 0.0;
            Int64 lngValue = 0;

            if (updateReg)
                updateReg = (_regUtil != null);

            switch (_paramType)
            {
            case ParameterType.String:
                if (IsNone)
                {
                    _value = (value is string) ? value : strParam;

                    if (updateReg)
                        _regUtil.SetValue(_nameRegistry, _value ?? String.Empty);

                    break;
                }
                else if (IsBoolean)
                {
                    if (value is bool)
                        _value = value;
                    else if (strParam != null)
                    {
                        strParam = strParam.ToUpperInvariant();
                        _value = strParam.Equals("1") || strParam.Equals("TRUE");
                    }
                    else
                        _value = false;

                    if (updateReg)
                        _regUtil.SetValue(_nameRegistry, ((bool)_value) ? "1" : "0");

                    break;
                }
                else if (IsDateTime)
                {
                    if (value is DateTime)
                        _value = value;
                    else if (strParam != null)
                        //Since always updating the registry, time zone does not matter.
                        _value = DateTimeUtility.ConvertStringToDateTimeUtc(strParam, false);
                    else
                        _value = DateTime.MinValue;

                    if (updateReg)
                        _regUtil.SetValue(_nameRegistry, DateTimeUtility.GetString((DateTime)_value, DateTimeUtility.Format.YYYYMMDDHHMISSMSC));

                    break;
                }
                else if (IsDirectory)
                {
#if !SSIS
                    _value = (strParam != null && Directory.Exists(strParam)) ? strParam : null;

                    if (updateReg)
                        _regUtil.SetValue(_nameRegistry, _value ?? String.Empty);
#endif
                    break;
                }
                else if (IsDouble)
                {
                    _value = (value != null && double.TryParse(strParam, out dblValue)) ? dblValue : 0.0;

                    if (updateReg)
                        _regUtil.SetValue(_nameRegistry, _value.ToString());

                    break;
                }
                else if (IsEmail)
                {
#if !SSIS
                    strParam = EmailUtility.SanitizeAddress(strParam);
                    _value = (strParam != null && EmailUtility.IsValidAddress(strParam)) ? strParam : null;

                    if (updateReg)
                        _regUtil.SetValue(_nameRegistry, _value ?? String.Empty);
#endif
                    break;
                }
                else if (IsFile)
                {
#if !SSIS
                    _value = (strParam != null && File.Exists(strParam)) ? strParam : null;

                    if (updateReg)
                        _regUtil.SetValue(_nameRegistry, _value ?? String.Empty);
#endif
                    break;
                }

                break;

            case ParameterType.Integer32:
                if (IsNone)
                {
                    if (value is Int32)
                    {
                        Int32 intValue = ((Int32)value);
                        _value = _integerLimits.Validate(intValue);
                    }
                    else if (strParam != null && Int32.TryParse(strParam, out nIntValue))
                    {
                        _value = _integerLimits.Validate(nIntValue);
                    }
                    else
                    {
                        _value = _integerLimits.Validate((Int32)0);
                    }

                    if (updateReg)
                        _regUtil.SetValue(_nameRegistry, _value);

                    break;
                }
                else if (IsBoolean)
                {
                    _value = (strParam != null) && (strParam.Equals("TRUE", StringComparison.InvariantCultureIgnoreCase) || strParam.Equals("1"));

                    if (updateReg)
                        _regUtil.SetValue(_nameRegistry, ((bool)_value) ? 1 : 0);

                    break;
                }
                else if (IsDouble)
                {
                    _value = (strParam != null &&
                        double.TryParse(strParam, out dblValue) &&
                        dblValue >= (double)Int32.MinValue &&
                        dblValue <= (double)Int32.MaxValue) ? dblValue : 0.0;

                    if (updateReg)
                        _regUtil.SetValue(_nameRegistry, (Int32)((double)_value));

                    break;
                }
                throw new ConfigParameterInvalidConditionFlagException(_name, _extraConditionFlags, String.Format(CultureInfo.InvariantCulture, FormatInvalidExtraCondition, _extraConditionFlags, _name));
            
            case ParameterType.MultipleString:
                if (((strParams = value as string[]) != null) && (0 < strParams.Length))
                {
                    List<string> lsWork = new List<string>(strParams.Length);

                    if (IsNone)
                    {
                        foreach (string sp in strParams)
                        {
                            if (1 <= sp.Trim().Length)
                                lsWork.Add(sp.Trim());
                        }

                        _value = ((0 < lsWork.Count) ? lsWork.ToArray() : null);
                    }
                    else if (IsBoolean)
                    {
                        foreach (string sp in strParams)
                        {
                            if (sp.Trim().Equals("TRUE", StringComparison.InvariantCultureIgnoreCase) || sp.Trim().Equals("1"))
                                lsWork.Add("1");
                        }

                        _value = ((0 < lsWork.Count) ? lsWork.ToArray() : null);
                    }
                    else if (IsDateTime)
                    {
                        foreach (string sp in strParams)
                        {
                            //Since always updating the registry, time zone does not matter.
                            dtValue = DateTimeUtility.ConvertStringToDateTimeUtc(sp.Trim(), false);
                            if (!dtValue.Equals(DateTime.MinValue))
                                lsWork.Add(sp.Trim());
                        }

                        _value = ((0 < lsWork.Count) ? lsWork.ToArray() : null);
                    }
                    else if (IsDirectory)
                    {
                        foreach (string sp in strParams)
                        {
                            if (Directory.Exists(sp.Trim()))
                                lsWork.Add(sp.Trim());
                        }

                        _value = ((0 < lsWork.Count) ? lsWork.ToArray() : null);
                    }
                    else if (IsDouble)
                    {
                        foreach (string sp in strParams)
                        {
                            if (double.TryParse(sp.Trim(), out dblValue))
                                lsWork.Add(sp.Trim());
                        }

                        _value = ((0 < lsWork.Count) ? lsWork.ToArray() : null);
                    }
                    else if (IsEmail)
                    {
                        foreach (string sp in strParams)
                        {
                            string sEmail = EmailUtility.SanitizeAddress(sp);

                            if (EmailUtility.IsValidAddress(sEmail))
                                lsWork.Add(sEmail);
                        }

                        _value = ((0 < lsWork.Count) ? lsWork.ToArray() : null);
                    }
                    else if (IsFile)
                    {
                        foreach (string sp in strParams)
                        {
                            if (File.Exists(sp.Trim()))
                                lsWork.Add(sp.Trim());
                        }

                        _value = ((0 < lsWork.Count) ? lsWork.ToArray() : null);
                    }
                    else
                        throw new ConfigParameterInvalidConditionFlagException(_name, _extraConditionFlags, String.Format(CultureInfo.InvariantCulture, FormatInvalidExtraCondition, _extraConditionFlags, _name));
                }
                else
                    _value = null;

                if (updateReg && _value != null)
                    _regUtil.SetValue(_nameRegistry, _value);

                break;

            case ParameterType.Integer64:
                if (IsNone)
                {
                    if (value is Int64)
                    {
                        Int64 longValue = ((Int64)value);
                        _value = _integerLimits.Validate(longValue);
                    }
                    else if (strParam != null && Int64.TryParse(strParam, out lngValue))
                    {
                        _value = _integerLimits.Validate(lngValue);
                    }
                    else
                    {
                        _value = _integerLimits.Validate((Int64)0);
                    }

                   if (updateReg)
                        _regUtil.SetValue(_nameRegistry, _value);

                    break;
                }
                else if (IsBoolean)
                {
                    _value = (strParam != null) && (strParam.Equals("TRUE", StringComparison.InvariantCultureIgnoreCase) || strParam.Equals("1"));

                    if (updateReg)
                        _regUtil.SetValue(_nameRegistry, ((bool)_value)?1L:0L);

                    break;
                }
                else if (IsDouble)
                {
                    _value = (strParam != null &&
                        double.TryParse(strParam, out dblValue) &&
                        dblValue >= (double)Int64.MinValue &&
                        dblValue <= (double)Int64.MaxValue) ? dblValue : 0.0;

                    if (updateReg)
                        _regUtil.SetValue(_nameRegistry, (Int64)((double)_value));

                    break;
                }
                throw new ConfigParameterInvalidConditionFlagException(_name, _extraConditionFlags, String.Format(CultureInfo.InvariantCulture, FormatInvalidExtraCondition, _extraConditionFlags, _name));

            case ParameterType.Binary:
                if (IsNone)
                {
                    if (value != null)
                    {
                        if (value is byte[])
                        {
                            _value = value;
                        }
                        else if (value is string)
                        {
                            _value = StringUtility.ConvertHexStringToByteArray(strParam);
                        }
                        else
                        {
                            _value = null;
                        }
                    }
                    else
                        _value = null;

                    if (updateReg && _value != null)
                        _regUtil.SetValue(_nameRegistry, _value);

                    break;
                }
                throw new ConfigParameterInvalidConditionFlagException(_name, _extraConditionFlags, String.Format(CultureInfo.InvariantCulture, FormatInvalidExtraCondition, _extraConditionFlags, _name));
            }

            if (OnSetValue != null)
                OnSetValue(this, null);

            return;
        }

        internal void SetValueFromRegistry()
        {
            if ((!UsesRegistry && !UsesRegistryOptional) || _regUtil == null)
                return;

            object regValue = _regUtil.GetValue(_nameRegistry, true);

            if (regValue != null)
                SetValue(regValue, false);
            else if (_value != null)
                SetValue(_value, UsesRegistry);
        }

        public void SetValueFromCommandLine(string[] args)
        {
            if (!UsesCommandLine || _commandLineRegex == null)
                return;

            Match match = null;
            int argsLength = args.Length;
            string arg = null;
            string strParam = null;
            object value = null;

            Dictionary<string, bool> hashKeys = null;
            List<string> lstStrings = null;

            Int32 intValue = 0;
            Int64 lngValue = 0;
            double dblValue = 0.0;

            for (var ix = 0; ix < argsLength; ix++)
            {
                arg = (IsExplicit) ? args[ix] : args[ix].Trim();
                match = _commandLineRegex.Match(arg);

                if (match.Success)
                {
                    strParam = (1 < match.Groups.Count) ? match.Groups[1].ToString() : null;

                    switch (_paramType)
                    {
                    case ParameterType.String:
                        if (IsNone)
                        {
                            value = ExtraConditions.OutputResolve == _extraConditionFlags && !string.IsNullOrEmpty(strParam) ? Path.GetFullPath(strParam) : strParam;
                        }
                        else if (IsBoolean)
                        {
                            value = (bool)true;
                        }
                        else if (IsDateTime)
                        {
                            //Since always updating the registry, time zone does not matter.
                            value = DateTimeUtility.ConvertStringToDateTimeUtc(strParam, false);
                        }
                        else if (IsDirectory)
                        {
#if !SSIS
                            if (Directory.Exists(strParam))
                                value = strParam;
#endif
                        }
                        else if (IsDouble)
                        {
                            if (double.TryParse(strParam, out dblValue))
                                value = dblValue;
                        }
                        else if (IsEmail)
                        {
#if !SSIS
                            strParam = EmailUtility.SanitizeAddress(strParam);
                            if (EmailUtility.IsValidAddress(strParam))
                                value = strParam;
#endif
                        }
                        else if (IsFile)
                        {
#if !SSIS
                            if (File.Exists(strParam))
                                value = strParam;
#endif
                        }

                        break;

                    case ParameterType.Integer32:
                        if (IsDouble && double.TryParse(strParam, out dblValue))
                            value = dblValue;
                        else if (Int32.TryParse(strParam, out intValue))
                            value = intValue;
                        break;

                    case ParameterType.Integer64:
                        if (IsDouble && double.TryParse(strParam, out dblValue))
                            value = dblValue;
                        else if (Int64.TryParse(strParam, out lngValue))
                            value = lngValue;
                        break;

                    case ParameterType.MultipleString:
                        if (hashKeys == null)
                        {
                            hashKeys = new Dictionary<string, bool>();
                            lstStrings = new List<string>();
                        }

                        if (!hashKeys.ContainsKey(strParam))
                        {
                            lstStrings.Add(strParam);
                            hashKeys.Add(strParam, true);
                        }

                        break;

                    case ParameterType.Binary:
                        value = strParam;
                        break;
                    }

                    if (value != null)
                    {
                        SetValue(value, false);
                        break;
                    }
                }
            }

            if (lstStrings != null)
                SetValue(lstStrings.ToArray(), false);
        }

        public void Clear()
        {
            _value = _valueDefault;
        }

        public void SetValueFromNameValueCollection(NameValueCollection nameValues)
        {
            if (!UsesNameValueCollection)
                return;

            string nameValue = nameValues[_name];
            SetValueFromNameValue(nameValue, false);
        }

        public void SetValueFromNameValue(string value, bool checkIfUsesNameValueCollection)
        {
            if (checkIfUsesNameValueCollection && !UsesNameValueCollection)
                return;

            if (value != null)
            {
                if (_paramType != ParameterType.MultipleString)
                {
                    SetValue(value, false);
                }
                else
                {
                    string[] arValues = value.Split(_multiStringSeparator);
                    SetValue(arValues, false);
                }
            }
        }

        public void SetValueFromEnvironment()
        {
            if (!UsesEnvironment)
                return;

            //find the environment variable in the various targets from user, machine and process (as passed in)
            string environmentValue = Environment.GetEnvironmentVariable(_name, EnvironmentVariableTarget.User) ??
                Environment.GetEnvironmentVariable(_name, EnvironmentVariableTarget.Machine) ??
                Environment.GetEnvironmentVariable(_name, EnvironmentVariableTarget.Process);

            if (environmentValue != null)
            {
                //set it in the value field
                if (_paramType != ParameterType.MultipleString)
                {
                    SetValue(environmentValue, false);
                }
                else
                {
                    string[] arValues = environmentValue.Split(_multiStringSeparator);
                    SetValue(arValues, false);
                }
            }
        }

        public string GetDisplayParameterKeyValue(int maxParamNameLength)
        {
            if (_value == null)
                return null;

            StringBuilder sb = new StringBuilder(128);
            string paramFormat = String.Format(CultureInfo.InvariantCulture, "  {{0,-{0}}} = {{1}}\r\n", maxParamNameLength);

            sb.AppendFormat(CultureInfo.InvariantCulture, paramFormat, _name, ValueStringQuoted);

            return sb.ToString();
        }

        public string GetCommandLineHelp()
        {
            string defaultValue = ValueStringDefaultQuoted;

            StringBuilder sbName = new StringBuilder(128);
            StringBuilder sbOutput = new StringBuilder(128);
            string strName = "-"+_name;

            sbName.Append(strName);

            switch (_paramType)
            {
            case ParameterType.String:
                if (!IsBoolean)
                {
                    sbName.Append("=<");

                    if (IsRequired)
                        sbName.Append("required");

                    if (IsDateTime)
                    {
                        if (sbName.Length > (strName.Length + 2))
                            sbName.Append(", ");

                        sbName.Append("datetime (fmt=YYYYMMDD{HHMISS{MSC}})");
                    }
                    else if (IsDirectory)
                    {
                        if (sbName.Length > (strName.Length + 2))
                            sbName.Append(", ");

                        sbName.Append("directory");
                    }
                    else if (IsDouble)
                    {
                        if (sbName.Length > (strName.Length + 2))
                            sbName.Append(", ");

                        sbName.Append("double");
                    }
                    else if (IsEmail)
                    {
                        if (sbName.Length > (strName.Length + 2))
                            sbName.Append(", ");

                        sbName.Append("email");
                    }
                    else if (IsFile)
                    {
                        if (sbName.Length > (strName.Length + 2))
                            sbName.Append(", ");

                        sbName.Append("file");
                    }

                    if (defaultValue != null)
                    {
                        if (sbName.Length > (strName.Length + 2))
                            sbName.Append(", ");

                        sbName.AppendFormat(CultureInfo.InvariantCulture, "default={0}", defaultValue);
                    }

                    if (UsesRegistry && _regUtil != null)
                    {
                        if (sbName.Length > (strName.Length + 2))
                            sbName.Append(", ");

                        sbName.AppendFormat(CultureInfo.InvariantCulture, "reg=\"{0}:REG_SZ\"", _regUtil.Key+"\\"+_nameRegistry);
                    }

                    if (UsesEnvironment)
                    {
                        if (sbName.Length > (strName.Length + 2))
                            sbName.Append(", ");

                        sbName.Append("environment");
                    }

                    sbName.Append(">");
                }
                break;

            case ParameterType.Integer32:
            case ParameterType.Integer64:
                sbName.Append("=<");

                if (IsRequired)
                    sbName.Append("required, ");

                if (IsBoolean)
                {
                    sbName.AppendFormat(CultureInfo.InvariantCulture, "boolean, default={0}", ((defaultValue == "true") ? "1" : "0"));
                }
                else if (IsDouble)
                {
                    if (_integerLimits != null)
                        sbName.AppendFormat(CultureInfo.InvariantCulture, "double, default={0}, min={1}, max={2}",
                            GetIntegerLimitValueString(_integerLimits.Default),
                            GetIntegerLimitValueString(_integerLimits.Min),
                            GetIntegerLimitValueString(_integerLimits.Max));
                    else
                    {
                        sbName.Append("double");

                        if (defaultValue != null)
                            sbName.AppendFormat(CultureInfo.InvariantCulture, ", default={0}", defaultValue);
                    }
                }
                else
                {
                    sbName.AppendFormat(CultureInfo.InvariantCulture, "default={0}, min={1}, max={2}",
                        GetIntegerLimitValueString(_integerLimits.Default),
                        GetIntegerLimitValueString(_integerLimits.Min),
                        GetIntegerLimitValueString(_integerLimits.Max));
                }

                if (UsesRegistry && _regUtil != null)
                    sbName.AppendFormat(CultureInfo.InvariantCulture, ", reg=\"{0}:{1}\"", _regUtil.Key+"\\"+_nameRegistry, (_paramType == ParameterType.Integer32) ? "REG_DWORD" : "REG_QWORD");

                if (UsesEnvironment)
                {
                    if (sbName.Length > (strName.Length + 2))
                        sbName.Append(", ");

                    sbName.Append("environment");
                }

                sbName.Append(">");
                break;

            case ParameterType.MultipleString:
                sbName.Append("=<");

                if (IsRequired)
                    sbName.Append("required, ");

                sbName.Append("multiple");

                if (IsBoolean)
                {
                    sbName.Append(", boolean");
                }
                else if (IsDateTime)
                {
                    sbName.Append(", datetime");
                }
                else if (IsDirectory)
                {
                    sbName.Append(", directory");
                }
                else if (IsDouble)
                {
                    sbName.Append(", double");
                }
                else if (IsEmail)
                {
                    sbName.Append(", email");
                }
                else if (IsFile)
                {
                    sbName.Append(", file");
                }

                if (defaultValue != null)
                    sbName.AppendFormat(CultureInfo.InvariantCulture, ", default={0}", defaultValue);

                if (UsesRegistry && _regUtil != null)
                    sbName.AppendFormat(CultureInfo.InvariantCulture, ", reg=\"{0}:REG_MULTI_SZ\"", _regUtil.Key+"\\"+_nameRegistry);

                if (UsesEnvironment)
                {
                    sbName.Append(", environment");
                }

                sbName.Append(">");
                break;

            case ParameterType.Binary:
                sbName.Append("=<");

                if (IsRequired)
                    sbName.Append("required, ");

                sbName.Append("binary");

                if (defaultValue != null)
                    sbName.AppendFormat(CultureInfo.InvariantCulture, ", default={0}", defaultValue);

                if (UsesRegistry && _regUtil != null)
                    sbName.AppendFormat(CultureInfo.InvariantCulture, ", reg=\"{0}:REG_BINARY\"", _regUtil.Key+"\\"+_nameRegistry);

                if (UsesEnvironment)
                {
                    sbName.Append(", environment");
                }

                sbName.Append(">");
                break;

            default:
                throw new ConfigParameterException(_name, ConfigParameterExceptionErrorCode.InvalidType, String.Format(CultureInfo.InvariantCulture, FormatInvalidParameterType, _paramType.ToString(), _name));
            }

            sbOutput.Append(FormatOutput(sbName.ToString(), MaxCharsPerLine, "  ", "        ")).
                Append(FormatOutput(_description, MaxCharsPerLine, "    * ", "      ")).
                Append("\r\n");

            return sbOutput.ToString();
        }


        public void Write(out JsonObject writer)
        {
            List<JsonObject> lsObjects = new List<JsonObject>(JsonSizeV1);

            lsObjects.Add(new JsonObject((long)Version));
            lsObjects.Add(new JsonObject(_name));
            lsObjects.Add(new JsonObject((long)_paramType));
            lsObjects.Add(new JsonObject((long)_inputTypeFlags));
            lsObjects.Add(new JsonObject((long)_extraConditionFlags));
            lsObjects.Add(JsonObject.ConvertObjectToJsonObject<ConfigParameterIntegerLimits>(_integerLimits));
            lsObjects.Add(new JsonObject(ValueString));
            writer = new JsonObject(lsObjects);
        }

        public void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            var elements = reader.ArrayObject;

            int i = 0;
            Version = ((byte)elements[i++].IntegerObject);
            Name = elements[i++].StringObject;
            _paramType = ((ParameterType)elements[i++].IntegerObject);
            _inputTypeFlags = ((InputTypes)elements[i++].IntegerObject);
            _extraConditionFlags = ((ExtraConditions)elements[i++].IntegerObject);
            JsonObject.ConvertJsonObjectToObject<ConfigParameterIntegerLimits>(elements[i++], ref _integerLimits, true);
            string valueString = elements[i++].StringObject;
            if (_paramType == ParameterType.MultipleString && valueString != null)
                Value = valueString.Split(',');
            else
                Value = valueString;
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.Table()
                .Tr()
                .Th("Name")
                .Th("Parameter-Type")
                .Th("Input-Type-Flags")
                .Th("Extra-Condition-Flags")
                .Th("Limits")
                .TrEnd();

            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.Tr()
                .Td(_name)
                .Td(_paramType)
                .Td(EnumerationUtility.GetBitFlagsString<InputTypes>((long)_inputTypeFlags, false, true))
                .Td(EnumerationUtility.GetBitFlagsString<ExtraConditions>((long)_extraConditionFlags, false, true))
                .Td((_integerLimits != null)
                    ? MonitorQuerySingleton.GetMonitorHeaderContentFooter<ConfigParameterIntegerLimits>(format, _integerLimits)
                    : "&nbsp;")
                .TrEnd();

            return writer.ToString();
        }

        public bool Equals(ConfigParameter other)
        {
            bool equals = base.Equals(other) &&
                String.Equals(_name, other._name) &&
                String.Equals(ValueString, other.ValueString) &&
                _paramType.Equals(other._paramType) &&
                _inputTypeFlags.Equals(other._inputTypeFlags) &&
                _extraConditionFlags.Equals(other._extraConditionFlags);

            return (equals);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            _paramType = (ParameterType)RandomizeUtility.RandomInt(parameters, RandomizeParameterType);
            _inputTypeFlags = (InputTypes)RandomizeUtility.RandomInt(parameters, RandomizeInputTypes);
            _extraConditionFlags = (ExtraConditions)RandomizeUtility.RandomInt(parameters, RandomizeExtraConditions);

            if (_integerLimits == null)
                _integerLimits = new ConfigParameterIntegerLimits();

            _integerLimits.Randomize(parameters);
            Value = RandomizeUtility.RandomInt(parameters, RandomizeValue);
        }
        #endregion
        [FlagsAttribute]
        public enum ExtraConditions : Int32
        {
            None = 0x0,
            IsRequired = 0x00000001,
            IsBoolean = 0x00000002,
            IsDateTime = 0x00000004,
            IsDirectory = 0x00000008,
            IsDouble = 0x00000010,
            IsEmail = 0x00000020,
            IsFile = 0x00000040,
            IsExplicit = 0x00000080,
            OutputResolve = 0x00000100, // a plain string naming a path; the command-line value is resolved to a full path
            NotEmpty = IsRequired, NotNull = IsRequired, // names used by callers
            OptionalFile = None, // snsvctest (013): a file name that may be left out; reading it reports a missing file
        }

        [FlagsAttribute]
        public enum InputTypes : Int32
        {
            None = 0x0,
            CommandLine = 0x00000001,
            Registry = 0x00000002,
            CommandLineRegistry = 0x00000003,
            NameValueCollection = 0x00000004,
            NameValueCollectionCommandLine = 0x00000005,
            NameValueCollectionRegistry = 0x00000006,
            Environment = 0x00000008,
            EnvironmentNameValueCollection = 0x0000000C,
            RegistryOptional = 0x00000010,
            CommandLineRegistryOptional = 0x00000011,
            NameValueCollectionRegistryOptional = 0x00000014,
            All = 0x00000F,
            AllOptional = 0x0001D,
            // sources named by callers: application settings, configuration files and query strings are name/value collections
            AppConfig = NameValueCollection,
            ConfigFile = NameValueCollection,
            Configuration = NameValueCollection,
            QueryString = NameValueCollection,
            Database = 0x00000020, // read by the database-backed containers; no source of its own here
            ReadWriteNeedsService = All, // settable from every source; a change takes effect after a service restart,
            // kinds named by the feeder jobs' own parameters: the job keeps the value, no outside source
            AllowUserModified = None, Both = None, CheckBox = None, DATE_TIMEDOTNET_UTC = None, DateTime = None, DateTimeCodeUtcDisabled = None,
            DateTimeFlexible = None, DateTimeString = None, DateTimeText = None, DateTimeUtc = None, Hidden = None, HiddenJSON = None,
            HiddenSingle = None, Internal = None, Minute = None, MultipleItemCombo = None, Number = None, Pattern = None, PermitDateTime = None,
            ReadOnly = None, Readable = None, Readonly = None, SessionHostIdentifier = None, Setting = None, String = None, StringArray = None,
            Text = None, TextBox = None, TextableDate = None, TypeDateTime = None, Utc = None, Utility = None, utc = None,
            // names of the Hawk synthetic library (009): sources, and the screen kinds, groups and modes of its parameters
            // (these take the container's sources)
            Cmd = CommandLine, Config = NameValueCollection, WindowsRegistry = Registry, NodeRegistry = Registry, EnvironmentVariable = Environment,
            AppRegistry = Registry,
            Optional = RegistryOptional, AssistOptional = RegistryOptional, ReadWriteReadOnly = All,
            Admin = None, AgentOnlyRead = None, Button = None, General = None, GroupBox = None, HarmonyNM = None, Maintenance = None,
            NodeOnlyRead = None, Normal = None, Numeric = None, Other = None, Range = None, Setup = None, Textbox = None, UndefinedText = None,
            // TestEng (086): sources of the gateway URL, and a screen position
            AllowEmpty = None, AllowDefaultWithName = None, AllowEnvironmentVariableWithName = Environment, AllowCommandLineNameValue = NameValueCollectionCommandLine,
            Page_1_Column_4 = None,
        }

        public enum ParameterType
        {
            Unknown,
            String,
            Integer32,
            Integer64,
            MultipleString,
            Binary,
            // names used by callers: a list of strings, and booleans (kept as Integer32, also those read from the registry)
            ArrayString = MultipleString, Boolean = Integer32, Registry = Integer32,
            Bool = Integer32, BooleanOneOrZero = Integer32, Percentage = Integer32,
            LocalRuntime = Integer32, LocalRuntimeOnly = Integer32, // snsvctest's (013) options of one run
            SERVICE = Integer32, // a service switch (086)
        }

        [FlagsAttribute]
        public enum SetMemberOptions : Int32
        {
            None = 0x00000000,
            ThrowException = 0x00000001,
            Log = 0x00000002,
            LogThrowException = 0x00000003,
            ForceToLower = 0x00000004,
            PreventNullOrEmptyString = 0x00000008,
            PreventNullOrEmptyLog = 0x0000000A,
            NoTrim = 0x00000010,
            ForceToUpper = 0x00000020,
            ThrowExceptionOnNullOrEmptyOnly = 0x40,
            PreventNullOrEmptyThrowExceptionOnly = 0x48,
            NullIfTooLong = 0x80, // a too long value sets null instead of being cut
            OnlyLettersDigitsUnderscoreOrDash = 0x100, // other characters are dropped
            // names used by callers for the behaviours above (trimming and null for empty input are the default)
            Default = None,
            Trim = None,
            ForceTrim = None,
            TrimToMinimum = None,
            TrimToNull = None,
            Null = None,
            NullIfWhitespace = None,
            DebugValidate = None,
            RequiredNotEmpty = PreventNullOrEmptyString,
            NonNullAndNonEmpty = PreventNullOrEmptyString,
            ValidateNonEmpty = PreventNullOrEmptyString,
            TrimCheckForNullOrEmpty = PreventNullOrEmptyString,
            ToLower = ForceToLower,
            Lowercase = ForceToLower,
            ValidateAlphaNumeric = OnlyLettersDigitsUnderscoreOrDash,
            ToUpperAlphaNumericOnly = ForceToUpper | OnlyLettersDigitsUnderscoreOrDash,
            // names used by the back-end data objects for the values above
            NoTruncate = ThrowException, StrictSize = ThrowException, ExecptionOnMaxSize = ThrowException,
            ValidateMaxLengthExceptionThrow = ThrowException, PreventTruncatedUrls = ThrowException,
            LogError = Log, TruncateAndDebugLogTruncatedValue = Log,
            CaseInsensitiveToLower = ForceToLower, ConvertToLowerInvariant = ForceToLower, LowerCase = ForceToLower,
            ForceUppercaseIfValid = ForceToUpper,
            NoEmptyString = PreventNullOrEmptyString, REQUIRED = PreventNullOrEmptyString, NOTNULL = PreventNullOrEmptyString,
            RefuseEmptyValue = PreventNullOrEmptyString, CheckEmpty = PreventNullOrEmptyString, EmptyStringNullIsReject = PreventNullOrEmptyString,
            REQUIRED_ERROR = PreventNullOrEmptyThrowExceptionOnly, ExceptionOnNullOrEmpty = PreventNullOrEmptyThrowExceptionOnly,
            ThrowOnEmpty = PreventNullOrEmptyThrowExceptionOnly,
            SetNullIfLengthTooLong = NullIfTooLong,
            ValidateIdentifierPassiveXml = OnlyLettersDigitsUnderscoreOrDash,
            AllowDelete = None, AllowEmpty = None, AllowEmptyString = None, AllowNonAscii = None, AllowNull = None, AllowNullString = None,
            AnyInvalidRejectsAll = None, AssumeNoSpaces = None, AssumeUninitialized = None, CanBeEmpty = None, CombineNullAndDefault = None,
            ConvertEmptyNull = None, ConvertEmptyStringToNull = None, ConvertNewLineToSpace = None, ConvertNullToEmpty = None, CopyValue = None,
            DefaultEmptyStringNotNull = None, Defaults = None, DisallowInvalidFilePathCharacters = None, Empty2Null = None, EmptyToNull = None,
            Force = None, IgnoreEmpty = None, Intern = None, IsNullable = None, MapDollarString = None, NONE = None, Name = None, NullAllowed = None,
            NullIsOk = None, RemoveControlCharacters = None, ReplaceEmptyStringWithNull = None, ReplaceWithRandomString = None,
            SetIfSmallerThanOrEqualTo = None, SetNull = None, SetNullIfEmpty = None, SetNullIfEmptyString = None, SetOrClear = None,
            SetToNullIfEmpty = None, TreatEmptyStringAsNull = None, TrimEmptyToNull = None, TrimEndBackSlash = None, TrimIfLonger = None,
            TrimLeadingAndTrailingWhitespace = None, TrimNullOnEmpty = None, TrimRandomize = None, TrimSemiColons = None, TrimSpaces = None,
            TrimStartEnd = None, TrimString = None, TrimValue = None, TrimWhiteSpace = None, TrimWhitespace = None,
            TrimWhitespaceTruncateOnOverflow = None, TrimXml = None, Truncate = None, TruncateIfLongerThanMax = None,
        }

        /// <summary>
        /// Parameter (property) names shared by the data classes' randomize keys.
        /// </summary>
        public static class ParameterNames
        {
            public const string BatchSize = nameof(BatchSize);
            public const string CheckForDuplicateKeysDuringSelectChecks = nameof(CheckForDuplicateKeysDuringSelectChecks);
            public const string CountParameters = nameof(CountParameters);
            public const string DataFile = nameof(DataFile);
            public const string DoBulkSelectCheck = nameof(DoBulkSelectCheck);
            public const string DoFailoverInsertsToUpdates = nameof(DoFailoverInsertsToUpdates);
            public const string ExtraWhereClause = nameof(ExtraWhereClause);
            public const string HasShard = nameof(HasShard);
            public const string IsBinary = nameof(IsBinary);
            public const string IsCompressed = nameof(IsCompressed);
            public const string Operation = nameof(Operation);
            public const string RecordIndexEnd = nameof(RecordIndexEnd);
            public const string RecordIndexStart = nameof(RecordIndexStart);
            public const string RecordSeparator = nameof(RecordSeparator);
            public const string Shard = nameof(Shard);
            public const string SkipSelectCheck = nameof(SkipSelectCheck);
            public const string Table = nameof(Table);
            public const string TextFieldEscaper = nameof(TextFieldEscaper);
            public const string TextFieldSeparator = nameof(TextFieldSeparator);
            public const string ThrowExceptionIfNoRecordsModified = nameof(ThrowExceptionIfNoRecordsModified);
            public const string Version = nameof(Version);
        }
    }
}
