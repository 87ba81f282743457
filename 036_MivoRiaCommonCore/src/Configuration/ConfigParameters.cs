using System;

namespace MivoRia.Common.Core.Configuration
{
	#region Exception Classes
	/// <summary>
	/// Exception to be thrown when invalid range is passed
	/// </summary>
	[Serializable]
	public class ConfigParameterInvalidRangeException<T> :
		ConfigParameterException
		where T : struct, IComparable
	{
		/// <summary>
		/// Error Code
		/// </summary>
		public ConfigParameterInvalidRangeExceptionErrorCode ErrorCode { get; private set; }

		/// <summary>
		/// Max length
		/// </summary>
		public T MaxLength { get; private set; }

		/// <summary>
		/// Min length
		/// </summary>
		public T MinLength { get; private set; }

		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="parameterName">Parameter name</param>
		/// <param name="code">Error code</param>
		/// <param name="maxLength">Range maximum allowed</param>
		/// <param name="minLength">Range minimum allowed</param>
		/// <param name="msg">Error message</param>
		public ConfigParameterInvalidRangeException(String parameterName, ConfigParameterInvalidRangeExceptionErrorCode code, T maxLength, T minLength, String msg) :
			this(parameterName, code, maxLength, msg)
		{
			// Runs after the chained constructor has set ErrorCode and MaxLength. MinLength is
			// left at default(T) when the shorter overload is used, so zero there can mean "no
			// minimum was given" rather than a real minimum of zero.
			MinLength = minLength;
		}

		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="parameterName">Parameter name</param>
		/// <param name="code">Error code</param>
		/// <param name="maxLength">Range maximum allowed</param>
		/// <param name="msg">Error message</param>
		public ConfigParameterInvalidRangeException(String parameterName, ConfigParameterInvalidRangeExceptionErrorCode code, T maxLength, String msg) :
			base(parameterName, ConfigParameterExceptionErrorCode.InvalidRange, msg)
		{
			// The base always gets the generic InvalidRange code, and this finer-grained code is
			// kept on the derived type. Code that catches only ConfigParameterException sees
			// InvalidRange and has to cast to read this value.
			ErrorCode = code;
			// Note the argument order in both constructors: maximum comes before minimum. Swapping
			// them at a call site still compiles, because both are T.
			MaxLength = maxLength;
		}
	}

	/// <summary>
	/// Exception to be thrown when parameter requires additional conditions that are not met
	/// </summary>
	[Serializable]
	public class ConfigParameterInvalidConditionFlagException :
		ConfigParameterException
	{
		/// <summary>
		/// Failed flag
		/// </summary>
		public ConfigParameter.ExtraConditions ExtraConditionFlag { get; private set; }

		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="parameterName">Parameter name</param>
		/// <param name="msg">Error message</param>
		public ConfigParameterInvalidConditionFlagException(String parameterName, ConfigParameter.ExtraConditions extraConditionFlag, String msg) :
			base(parameterName, ConfigParameterExceptionErrorCode.InvalidConditionFlag, msg)
		{
			// Records which extra condition failed, so a caller can tell apart several conditions
			// that all report the same InvalidConditionFlag base code.
			ExtraConditionFlag = extraConditionFlag;
		}
	}
	#endregion

	/// <summary>
	/// bool configuration parameter
	/// </summary>
	public class BoolConfigParameter :
		ConfigParameter
	{
		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="description">Description</param>
		/// <param name="defaultValue">Default value</param>
		/// <param name="action">Action to be applied when the value is set</param>
		public BoolConfigParameter(String name, String description, bool defaultValue, InputTypes inputTypes, Action<bool> action = null) :
			base(name, description, defaultValue, ParameterType.Integer32, inputTypes)
		{
			// The handler reads the value back from the sender through ValueBool instead of
			// capturing a value here. This way the action receives whatever the base holds at the
			// time the event is raised, not the default passed to this constructor. A null action
			// adds no handler, so setting the value raises nothing for this parameter.
			if (action != null)
				OnSetValue += (object sender_, EventArgs e_) => { action(((ConfigParameter)sender_).ValueBool); };
		}

		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="description">Description</param>
		/// <param name="defaultValue">Default value</param>
		/// <param name="onSetValue">Action to be applied when the value is set</param>
		public BoolConfigParameter(String name, String description, bool defaultValue, Action<bool> onSetValue = null) :
			this(name, description, defaultValue, InputTypes.None, onSetValue)
		{
		}

	}

	/// <summary>
	/// Short configuration paramter
	/// </summary>
	public class ShortConfigParameter :
		ConfigParameter
	{
		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="description">Description</param>
		/// <param name="defaultValue">Default value</param>
		/// <param name="onSetValue">Action to be performed when value is set</param>
		public ShortConfigParameter(String name, String description, ConfigParameterIntegerLimits defaultValue, InputTypes inputTypes, Action<short> onSetValue = null) :
			base(name, description, defaultValue, ParameterType.Integer32, inputTypes)
		{
			// Stored with the same Integer32 parameter type as int, and only narrowed to short
			// when ValueShort is read in the handler. The limits in defaultValue are what keep the
			// stored number inside the short range, so they should stay within short's bounds.
			if (onSetValue != null)
				OnSetValue += (object sender_, EventArgs e_) => { onSetValue(((ConfigParameter)sender_).ValueShort); };
		}

		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="description">Description</param>
		/// <param name="defaultValue">Default value</param>
		/// <param name="onSetValue">Action to be performed when value is set</param>
		public ShortConfigParameter(String name, String description, ConfigParameterIntegerLimits defaultValue, Action<short> onSetValue = null) :
			this(name, description, defaultValue, InputTypes.None, onSetValue)
		{
		}

	}

	/// <summary>
	/// Long configuration parameter
	/// </summary>
	public class LongConfigParameter :
		ConfigParameter
	{
		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="description">Description</param>
		/// <param name="defaultValue">Default value</param>
		/// <param name="onSetValue">Action to be applied when the value is set</param>
		public LongConfigParameter(String name, String description, ConfigParameterIntegerLimits defaultValue, InputTypes inputTypes, Action<long> onSetValue = null) :
			base(name, description, defaultValue, ParameterType.Integer64, inputTypes)
		{
			// Unlike the short and int parameters this one is stored as Integer64, so ValueLong is
			// read without narrowing. Changing the type passed to the base would change how the
			// value is held and read.
			if (onSetValue != null)
				OnSetValue += (object sender_, EventArgs e_) => { onSetValue(((ConfigParameter)sender_).ValueLong); };
		}

		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="description">Description</param>
		/// <param name="defaultValue">Default value</param>
		/// <param name="onSetValue">Action to be applied when the value is set</param>
		public LongConfigParameter(String name, String description, ConfigParameterIntegerLimits defaultValue, Action<long> onSetValue = null) :
			this(name, description, defaultValue, InputTypes.None, onSetValue)
		{
		}

	}

	/// <summary>
	/// Int configuration parameter
	/// </summary>
	public class IntConfigParameter :
		ConfigParameter
	{
		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="description">Description</param>
		/// <param name="defaultValue">Default value</param>
		/// <param name="onSetValue">Action to be applied when the value is set</param>
		public IntConfigParameter(String name, String description, ConfigParameterIntegerLimits defaultValue, InputTypes inputTypes, Action<int> onSetValue = null) :
			base(name, description, defaultValue, ParameterType.Integer32, inputTypes)
		{
			// The handler casts sender to ConfigParameter, which relies on the event always being
			// raised with this parameter as its sender. A handler is attached only when onSetValue
			// is not null.
			if (onSetValue != null)
				OnSetValue += (object sender_, EventArgs e_) => { onSetValue(((ConfigParameter)sender_).ValueInt); };
		}

		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="description">Description</param>
		/// <param name="defaultValue">Default value</param>
		/// <param name="onSetValue">Action to be applied when the value is set</param>
		public IntConfigParameter(String name, String description, ConfigParameterIntegerLimits defaultValue, Action<int> onSetValue = null) :
			this(name, description, defaultValue, InputTypes.None, onSetValue)
		{
		}

	}


	/// <summary>
	/// String configuration parameter
	/// </summary>
	public class StringConfigParameter :
		ConfigParameter
	{
		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="description">Description</param>
		/// <param name="defaultValue">Default value</param>
		/// <param name="onSetValue">Action to be applied when the value is set</param>
		public StringConfigParameter(String name, String description, String defaultValue, InputTypes inputTypes, Action<String> onSetValue = null) :
			base(name, description, defaultValue, inputTypes)
		{
			// The callback gets ValueString at the moment the event is raised. Any handling of a
			// null or empty string is left to the base and to the callback itself.
			if (onSetValue != null)
				OnSetValue += (object sender_, EventArgs e_) => { onSetValue(((ConfigParameter)sender_).ValueString); };
		}

		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="description">Description</param>
		/// <param name="defaultValue">Default value</param>
		/// <param name="onSetValue">Action to be applied when the value is set</param>
		public StringConfigParameter(String name, String description, String defaultValue, Action<String> onSetValue = null) :
			this(name, description, defaultValue, InputTypes.None, onSetValue)
		{
		}

	}

	/// <summary>
	/// Datetime configuration parameter
	/// </summary>
	public class DateTimeConfigParameter :
		ConfigParameter
	{
		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="description">Description</param>
		/// <param name="defaultValue">Default value</param>
		/// <param name="onSetValue">Action to be applied when the value is set</param>
		public DateTimeConfigParameter(String name, String description, DateTime defaultValue, InputTypes inputTypes, Action<DateTime> onSetValue = null) :
			base(name, description, defaultValue, inputTypes)
		{
			// The callback gets ValueDateTime at the moment the event is raised. This constructor
			// passes no parameter type to the base, so the base constructor overload taking a
			// DateTime decides how the value is stored.
			if (onSetValue != null)
				OnSetValue += (object sender_, EventArgs e_) => { onSetValue(((ConfigParameter)sender_).ValueDateTime); };
		}

		/// <summary>
		/// C'tor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="description">Description</param>
		/// <param name="defaultValue">Default value</param>
		/// <param name="onSetValue">Action to be applied when the value is set</param>
		public DateTimeConfigParameter(String name, String description, DateTime defaultValue, Action<DateTime> onSetValue = null) :
			this(name, description, defaultValue, InputTypes.None, onSetValue)
		{
		}

	}
}
