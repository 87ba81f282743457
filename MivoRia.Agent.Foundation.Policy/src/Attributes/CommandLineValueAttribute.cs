using System;

namespace MivoRia.Agent.Foundation.Policy.Attributes
{
    /// <summary>
    /// Specifies a command-line argument whose value is to be set
    /// by the associated property.
    /// </summary>
    [AttributeUsage( AttributeTargets.Property, AllowMultiple = false, Inherited = true )]
    public sealed class CommandLineValueAttribute : CommandLineBaseAttribute
    {
        public CommandLineValueAttribute(int index)
        {
            // The index is stored as given with no range check.
            Index = index;
        }

        /// <summary>
        /// Gets the named index of the required argument.
        /// of (1 to N).
        /// </summary>
        /// <value>
        /// The named index of the required argument.
        /// </value>
        public int Index
        {
            get;
        }
    }
}
