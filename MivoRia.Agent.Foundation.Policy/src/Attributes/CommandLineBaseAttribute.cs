using System;

namespace MivoRia.Agent.Foundation.Policy.Attributes
{
    /// <summary>
    /// Global base-class for command-line argument attributes.
    /// </summary>
    /// <remarks>
    /// <see cref="CommandLineValueAttribute"/> specifies the command-line used
    /// to set a target value.
    /// </remarks>
    public abstract class CommandLineBaseAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLineBaseAttribute"/> class.
        /// </summary>
        protected internal CommandLineBaseAttribute()
        {
            // Empty rather than null, so readers can use HelpText without a null check.
            HelpText = string.Empty;
        }

        /// <summary>
        /// Gets or sets a value indicating whether whether this argument is required.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this instance is required; otherwise, <see langword="false"/>.
        /// If a required argument is not found during parsing
        /// the command line parsing will fail.
        /// </value>
        public bool Required { get; set; }

        /// <summary>
        /// Gets or sets a short, one sentence description of the argument.
        /// </summary>
        /// <value>
        /// A one sentence description of the. argument.
        /// </value>
        /// <remarks>
        /// <para>
        /// The help text is a short description of the argument.
        /// A one sentence description is recommended.
        /// </para>
        /// </remarks>
        public string HelpText { get; set; }
    }
}
