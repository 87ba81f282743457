using System;

namespace MivoRia.Agent.Foundation.Policy.Attributes
{
    /// <summary>
    /// Specifies the optional named command-line arguments associated
    /// with a target value.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Arguments come in two flavors: optional and required.
    /// Optional arguments are specified by name
    /// (/XXX or -XXX or --XXX for long names), while required
    /// arguments are specified by position (without a name).
    /// </para>
    /// </remarks>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class CommandLineArgAttribute : CommandLineBaseAttribute
    {
        private string _setName;

        /// <summary>
        /// Empty string, not null, means a name was not given; null is rejected.
        /// </summary>
        private CommandLineArgAttribute(string shortName, string longName)
        {
            ShortName = shortName ?? throw new ArgumentNullException(nameof(shortName));
            LongName = longName ?? throw new ArgumentNullException(nameof(longName));
            _setName = string.Empty;
            // '\0' means no separator, so the value is not split.
            Separator = '\0';
        }

        /// <summary>
        /// Neither short nor long name is set; both stay empty.
        /// </summary>
        public CommandLineArgAttribute()
        : this(string.Empty, string.Empty)
        {
        }

        public CommandLineArgAttribute(string longName)
            : this(string.Empty, longName)
        {
        }

        public CommandLineArgAttribute(char shortName, string longName)
            : this(shortName.ToString(), longName)
        {
        }

        /// <summary>
        /// The char becomes a one-character string, e.g. '?' gives "?".
        /// </summary>
        public CommandLineArgAttribute(char shortName)
            : this(shortName.ToString(), string.Empty)
        {
        }

        /// <summary>
        /// Gets the long option name with no leading dashes. For
        /// example it returns "help" for the <c>--help</c> or <c>/help</c> arguments.
        /// </summary>
        /// <value>
        /// The long option name with no leading dashes.
        /// </value>
        public string LongName
        {
            get;
        }

        /// <summary>
        /// Gets the short option name with no leading dashes. For
        /// example it returns "?" for the <c>-?</c> or <c>/?</c> arguments.
        /// </summary>
        /// <value>
        /// The short option name with no leading dashes.
        /// </value>
        public string ShortName
        {
            get;
        }

        /// <summary>
        /// Gets or sets the optional name of the argument set
        /// that the target value should be applied to.
        /// </summary>
        /// <value>
        /// The optional name of the argument set to which the target value
        /// will be applied.
        /// </value>
        public string SetName
        {
            get
            {
                return _setName;
            }
            set
            {
                // Null is refused so SetName stays non-null; empty means no set.
                if (value == null) throw new ArgumentNullException(nameof(value));
                _setName = value;
            }
        }

        /// <summary>
        /// Gets or sets a separator character that can be used to split
        /// a single value into multiple substrings that are, in turn, applied to an array
        /// target value.
        /// </summary>
        /// <value>
        /// A separator character that can be used to split a single value
        /// into multiple substrings that are applied to an array.
        /// </value>
        public char Separator
        {
            get;
            set;
        }
    }
}
