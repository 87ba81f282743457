using System;

namespace MivoRia.Common.Core.Configuration
{
    /// <summary>Represents a <see langword="bool"/> value only parameter</summary>
    public class BoolConfigParameter : ConfigParameter
    {
        #region Constructors
        /// <summary>Creates a new config parameter with the supplied settings</summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="description">The description of the parameter</param>
        /// <param name="defaultValue">The default value to init the parameter with</param>
        /// <param name="inputTypes">The type of the input that the parameter handles</param>
        /// <param name="action">The delegate for setting the value when a change occures</param>
        public BoolConfigParameter(string name, string description, bool defaultValue, InputTypes inputTypes, Action<bool> action = null)
            : base(name, description, defaultValue, ParameterType.Integer32, inputTypes)
        {
            // The base constructor has already stored the default value before this handler is
            // added, so the callback only sees OnSetValue events raised after construction. When
            // action is null no handler is added and value changes notify nobody. The parameter is
            // stored as ParameterType.Integer32, and the callback reads it back through ValueBool.
            if (action != null)
                OnSetValue += (sender_, e_) => action(((ConfigParameter)sender_).ValueBool);
        }

        /// <summary>Creates a new config parameter with the supplied settings</summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="description">The description of the parameter</param>
        /// <param name="defaultValue">The default value to init the parameter with</param>
        /// <param name="onSetValue">The delegate for setting the value when a change occures</param>
        public BoolConfigParameter(string name, string description, bool defaultValue, Action<bool> onSetValue = null)
            : this(name, description, defaultValue, InputTypes.None, onSetValue)
        { }
        #endregion
    }

    /// <summary>Represents a <see langword="short"/> integer only config parameter</summary>
    public class ShortConfigParameter : ConfigParameter
    {
        #region Constructors
        /// <summary>Creates a new config parameter with the supplied settings</summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="description">The description of the parameter</param>
        /// <param name="defaultValue">The default value to init the parameter with</param>
        /// <param name="inputTypes">The type of the input that the parameter handles</param>
        /// <param name="onSetValue">The delegate for setting the value when a change occures</param>
        public ShortConfigParameter(string name, string description, ConfigParameterIntegerLimits defaultValue, InputTypes inputTypes, Action<short> onSetValue = null)
            : base(name, description, defaultValue, ParameterType.Integer32, inputTypes)
        {
            // The value is read from the sender at the time the event fires, so the callback gets
            // the current value, not defaultValue. The sender must be a ConfigParameter; otherwise
            // the cast throws InvalidCastException. Storage is ParameterType.Integer32, and the
            // callback reads it through ValueShort.
            if (onSetValue != null)
                OnSetValue += (sender_, e_) => onSetValue(((ConfigParameter)sender_).ValueShort);
        }

        /// <summary>Creates a new config parameter with the supplied settings</summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="description">The description of the parameter</param>
        /// <param name="defaultValue">The default value to init the parameter with</param>
        /// <param name="onSetValue">The delegate for setting the value when a change occures</param>
        public ShortConfigParameter(string name, string description, ConfigParameterIntegerLimits defaultValue, Action<short> onSetValue = null)
            : this(name, description, defaultValue, InputTypes.None, onSetValue)
        { }
        #endregion
    }

    /// <summary>Represents a <see langword="long"/> integer only config parameter</summary>
    public class LongConfigParameter : ConfigParameter
    {
        #region Constructors
        /// <summary>Creates a new config parameter with the supplied settings</summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="description">The description of the parameter</param>
        /// <param name="defaultValue">The default value to init the parameter with</param>
        /// <param name="inputTypes">The type of the input that the parameter handles</param>
        /// <param name="onSetValue">The delegate for setting the value when a change occures</param>
        public LongConfigParameter(string name, string description, ConfigParameterIntegerLimits defaultValue, InputTypes inputTypes, Action<long> onSetValue = null)
            : base(name, description, defaultValue, ParameterType.Integer64, inputTypes)
        {
            // This is the only integer helper shown that passes ParameterType.Integer64; its
            // callback reads ValueLong. Each constructed instance adds exactly one handler, which
            // keeps the onSetValue delegate alive as long as the parameter lives.
            if (onSetValue != null)
                OnSetValue += (sender_, e_) => onSetValue(((ConfigParameter)sender_).ValueLong);
        }

        /// <summary>Creates a new config parameter with the supplied settings</summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="description">The description of the parameter</param>
        /// <param name="defaultValue">The default value to init the parameter with</param>
        /// <param name="onSetValue">The delegate for setting the value when a change occures</param>
        public LongConfigParameter(string name, string description, ConfigParameterIntegerLimits defaultValue, Action<long> onSetValue = null)
            : this(name, description, defaultValue, InputTypes.None, onSetValue)
        { }
        #endregion
    }

    /// <summary>Represents a <see langword="int"/> integer only config parameter</summary>
    public class IntConfigParameter : ConfigParameter
    {
        #region Constructors
        /// <summary>Creates a new config parameter with the supplied settings</summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="description">The description of the parameter</param>
        /// <param name="defaultValue">The default value to init the parameter with</param>
        /// <param name="inputTypes">The type of the input that the parameter handles</param>
        /// <param name="onSetValue">The delegate for setting the value when a change occures</param>
        public IntConfigParameter(string name, string description, ConfigParameterIntegerLimits defaultValue, InputTypes inputTypes, Action<int> onSetValue = null)
            : base(name, description, defaultValue, ParameterType.Integer32, inputTypes)
        {
            // Storage is ParameterType.Integer32, read through ValueInt. When no callback is
            // supplied the parameter still works but raises no notification to this class.
            if (onSetValue != null)
                OnSetValue += (sender_, e_) => onSetValue(((ConfigParameter)sender_).ValueInt);
        }

        /// <summary>Creates a new config parameter with the supplied settings</summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="description">The description of the parameter</param>
        /// <param name="defaultValue">The default value to init the parameter with</param>
        /// <param name="onSetValue">The delegate for setting the value when a change occures</param>
        public IntConfigParameter(string name, string description, ConfigParameterIntegerLimits defaultValue, Action<int> onSetValue = null)
            : this(name, description, defaultValue, InputTypes.None, onSetValue)
        { }
        #endregion
    }

    /// <summary>Represents a <see langword="string"/> type only config parameter</summary>
    public class StringConfigParameter : ConfigParameter
    {
        #region Constructors
        /// <summary>Creates a new config parameter with the supplied settings</summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="description">The description of the parameter</param>
        /// <param name="defaultValue">The default value to init the parameter with</param>
        /// <param name="inputTypes">The type of the input that the parameter handles</param>
        /// <param name="onSetValue">The delegate for setting the value when a change occures</param>
        public StringConfigParameter(string name, string description, string defaultValue, InputTypes inputTypes, Action<string> onSetValue = null)
            : base(name, description, defaultValue, inputTypes)
        {
            // Unlike the integer helpers, this uses the base overload without a ParameterType
            // argument, so the kind is decided by the base string overload. The callback receives
            // ValueString as read when the event fires.
            if (onSetValue != null)
                OnSetValue += (sender_, e_) => onSetValue(((ConfigParameter)sender_).ValueString);
        }

        /// <summary>Creates a new config parameter with the supplied settings</summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="description">The description of the parameter</param>
        /// <param name="defaultValue">The default value to init the parameter with</param>
        /// <param name="onSetValue">The delegate for setting the value when a change occures</param>
        public StringConfigParameter(string name, string description, string defaultValue, Action<string> onSetValue = null)
            : this(name, description, defaultValue, InputTypes.None, onSetValue)
        { }
        #endregion
    }

    /// <summary>Represents a <see langword="DateTime"/> type only config parameter</summary>
    public class DateTimeConfigParameter : ConfigParameter
    {
        #region Constructors
        /// <summary>Creates a new config parameter with the supplied settings</summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="description">The description of the parameter</param>
        /// <param name="defaultValue">The default value to init the parameter with</param>
        /// <param name="inputTypes">The type of the input that the parameter handles</param>
        /// <param name="onSetValue">The delegate for setting the value when a change occures</param>
        public DateTimeConfigParameter(string name, string description, DateTime defaultValue, InputTypes inputTypes, Action<DateTime> onSetValue = null)
            : base(name, description, defaultValue, inputTypes)
        {
            // Like the string helper, this uses the base overload without a ParameterType argument
            // and reads ValueDateTime from the sender when the event fires. The overload without
            // inputTypes passes InputTypes.None.
            if (onSetValue != null)
                OnSetValue += (sender_, e_) => onSetValue(((ConfigParameter)sender_).ValueDateTime);
        }

        /// <summary>Creates a new config parameter with the supplied settings</summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="description">The description of the parameter</param>
        /// <param name="defaultValue">The default value to init the parameter with</param>
        /// <param name="onSetValue">The delegate for setting the value when a change occures</param>
        public DateTimeConfigParameter(string name, string description, DateTime defaultValue, Action<DateTime> onSetValue = null)
            : this(name, description, defaultValue, InputTypes.None, onSetValue)
        { }
        #endregion
    }
}
