using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Foundation.Object;

/// <summary>
/// MivoRia.Agent.Services.Tools.EngTool.Library.Internal namespace.
/// </summary>
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    /// <summary>
    /// Turns one command-line token into a policy configuration entry whose key is built from the
    /// declaring policy type and property name. A token containing "=" is treated as a named
    /// option, and any other token is treated as a positional value.
    /// </summary>
    internal class CommandLineArgumentProcessor : ICommandLineArgumentProcessor
    {
        // The string value constants for property name
        private const string PropertyName = "MessageName";

        // The string value constants for the argument of command-line options separator
        private const string Separator = "=";

        // The string value constants for config entry format
        private const string ConfigurationEntryPolicyValueDelimiter = "_";

        /// <summary>
        /// Implements the ArgumentProcesser
        /// </summary>
        /// <param name="propertyInfos">The PropertyInfos</param>
        /// <param name="value">The string</param>
        /// <param name="index">The integer</param>
        public KeyValuePair<string, string> ArgumentProcesser(IEnumerable<PropertyInfo> propertyInfos, string value, ref int index)
        {
            // Guards
            if (propertyInfos == null) throw new ArgumentNullException(nameof(propertyInfos));
            if (!propertyInfos.Any()) throw new ArgumentException("Must not be an empty collection", nameof(propertyInfos));
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("Can not be an empty or all-whitespace string", nameof(value));

            // Initialize the entity variable
            KeyValuePair<string, string> entity = default;

            // This is an option with its corresponding value
            string[] valuesArray = value.Split(Separator, 2);
            // The token is split at the first "=" only, so with "--a=b=c" the value
            // becomes "b=c".
            if (valuesArray.Length > 1)
            {
                // An option with no leading dash yields an empty name here, which matches an
                // attribute only if its long or short name is empty.
                string valueToMatchAtt = GetStringValueToMatchAttributeValue(valuesArray);
                string valueToSet = valuesArray?[1];

                // It is a command-line option
                Tuple<PropertyInfo, CommandLineArgAttribute> commandLineOption = GetPropertiesWithCommandLineArgAttribute(propertyInfos, valueToMatchAtt);
                // When no property carries a CommandLineArg attribute with this long or short
                // name, the option is rejected.
                if (commandLineOption != null)
                {
                    // The key comes from the type that declares the property, not from the policy
                    // type that was requested.
                    entity = GetValues(valueToSet, commandLineOption.Item1.DeclaringType.Name, commandLineOption.Item1.Name);
                }
                else
                {
                    throw new InvalidOperationException(valueToMatchAtt + " is not a valid command options.");
                }
            }
            else
            {
                // This is a possible command-line value
                Tuple<PropertyInfo, CommandLineValueAttribute> commandLineValue = GetPropertiesWithCommandLineValueAttribute(index, propertyInfos);

                // A positional value must have a property whose CommandLineValue index equals the
                // current position, otherwise it is rejected.
                if (commandLineValue != null)
                {
                    // message_name
                    if (commandLineValue.Item1.Name == PropertyName)
                    {
                        // This throws for an unknown message name, so an invalid name never
                        // becomes an entry.
                        ValidateMessageType(value);
                    }

                    entity = GetValues(value, commandLineValue.Item1.DeclaringType.Name, commandLineValue.Item1.Name);
                }
                else
                {
                    throw new InvalidOperationException(value + " is not a valid command options.");
                }
                // The index advances only for positional values, so named options can sit between
                // positionals without shifting them.
                index++;
            }
            return entity;
        }

        #region Private methods

        /// <summary>
        /// Gets the PropertiesWithCommandLineArgAttribute
        /// </summary>
        /// <param name="propertyInfos">The PropertyInfos</param>
        /// <param name="name">The string name</param>
        private Tuple<PropertyInfo, CommandLineArgAttribute> GetPropertiesWithCommandLineArgAttribute(IEnumerable<PropertyInfo> propertyInfos, string name) => propertyInfos
            .Where(p => p.GetCustomAttributes(typeof(CommandLineArgAttribute), false).Length > 0)
            .Select(pi => new Tuple<PropertyInfo, CommandLineArgAttribute>(pi, pi.GetCustomAttributes(typeof(CommandLineArgAttribute), true).FirstOrDefault() as CommandLineArgAttribute))
            .FirstOrDefault(x => x.Item2.LongName == name || x.Item2.ShortName == name);

        /// <summary>
        /// Gets the PropertiesWithCommandLineValueAttribute
        /// </summary>
        /// <param name="index">The integer index</param>
        /// <param name="propertyInfos">The PropertyInfos</param>
        private Tuple<PropertyInfo, CommandLineValueAttribute> GetPropertiesWithCommandLineValueAttribute(int index, IEnumerable<PropertyInfo> propertyInfos) => propertyInfos
            .Where(p => p.GetCustomAttributes(typeof(CommandLineValueAttribute), false).Length > 0)
            .Select(pi => new Tuple<PropertyInfo, CommandLineValueAttribute>(pi, pi.GetCustomAttributes(typeof(CommandLineValueAttribute), true).FirstOrDefault() as CommandLineValueAttribute))
            .FirstOrDefault(x => x.Item2.Index == index);


        /// <summary>
        /// Gets the string value that will be used to match with a CommandLineOption Attribute.
        /// </summary>
        /// <param name="args">The string[]</param>
        private string GetStringValueToMatchAttributeValue(string[] args)
        {
            // "--" is tested before "-" because every "--" token also starts with "-". For
            // "--name=x" the name is "name", and for "-n=x" it is "n".
            if (args[0].StartsWith("--", StringComparison.Ordinal))
                return args[0].Substring(2);
            else if (args[0].StartsWith("-", StringComparison.Ordinal))
                return args[0].Substring(1);
            return string.Empty;
        }

        /// <summary>
        /// Validates the message type
        /// </summary>
        /// <param name="message">Message.</param>
        private bool ValidateMessageType(string message)
        {
            Type messageType = typeof(IMessage);
            // This appends the interface name without its leading "I", so "Ping" becomes
            // "PingMessage". The type lookup then ignores case.
            string messageName = message + messageType.Name.Substring(1);

            // Get all persisted messages
            IEnumerable<Type> allMessages = ReflectionUtility.GetEntryAssemblyDependentAssemblies()
                .SelectMany(s => s.GetTypes()).Where(p => messageType.IsAssignableFrom(p) && p.Name.Equals(messageName, StringComparison.InvariantCultureIgnoreCase));

            // At least one loaded type must implement IMessage and carry that name. The method
            // either returns true or throws.
            if (allMessages != null && allMessages.Any())
                return true;
            else
                throw new InvalidOperationException(message + " is not a valid message.");
        }

        /// <summary>
        /// Gets the string values
        /// </summary>
        /// <param name="value">The string</param>
        /// <param name="declaringTypeName">The string</param>
        /// <param name="propertyName">The string</param>
        private KeyValuePair<string, string> GetValues(string value, string declaringTypeName, string propertyName)
        {
            // Drops the first character of the type name, removes every "Policy", then joins with
            // "_". For example, "IContextPolicy" and "ContextName" give "Context_ContextName".
            string s = declaringTypeName.Substring(1).Replace("Policy", string.Empty) + ConfigurationEntryPolicyValueDelimiter + propertyName;
            return new KeyValuePair<string, string>(s, value);
        }

        #endregion Private methods
    }
}
