using System;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers
{
    /// <summary>
    /// This class contains helper methods to do general parameter validation.
    /// </summary>
    internal static class GeneralValidationHelper
    {
        // Error messages used throughout the program.
        public const string ErrorStringParameterIsEmpty = "String parameter is empty";
        public const string ErrorParameterNull = "Parameter is null";
        // If we can't find the parameter name for passing into the exception,
        // use this string instead.
        public const string UnknownParameterName = @"(UNKNOWN PARAMETER NAME)";

        /// <summary>
        /// The combined values are bitwise ORs of the single flags: 3 is 1|2, and 7 is 1|2|4.
        /// </summary>
        [Flags]
        public enum StringCheck
        {
            NotNull = 1,
            NotEmpty = 2,
            NotWhitespace = 4,
            NotNullAndNotEmpty = 3,
            NotNullAndNotEmptyAndNotWhitespace = 7
        }

        /// <summary>
        /// NotNull, NotEmpty and NotWhitespace are each tested when set,
        /// and the whitespace check also rejects null and empty strings.
        /// </summary>
        public static void VerifyArgument(this string argument, string argumentName, StringCheck checkFlags = StringCheck.NotNullAndNotEmptyAndNotWhitespace)
        {
            if ((checkFlags & StringCheck.NotNull) != 0)
            {
                CheckNullArgument(argument, argumentName);
            }

            if ((checkFlags & StringCheck.NotEmpty) != 0)
            {
                CheckEmptyStringArgument(argument, argumentName);
            }

            if ((checkFlags & StringCheck.NotWhitespace) != 0)
            {
                CheckEmptyOrWhitespaceStringArgument(argument, argumentName);
            }
        }

        /// <summary>
        /// Validates that an argument is not null
        /// </summary>
        private static void CheckNullArgument(string arg, string argName)
        {
            if (arg != null) return;
            // A null argName falls back to UnknownParameterName so the exception still names
            // something.
            throw new ArgumentNullException(argName ?? UnknownParameterName, ErrorParameterNull);
        }

        /// <summary>
        /// Validates that an argument is not empty
        /// </summary>
        private static void CheckEmptyStringArgument(string arg, string argName)
        {
            if (string.IsNullOrEmpty(arg))
                throw new ArgumentOutOfRangeException(argName ?? UnknownParameterName, ErrorStringParameterIsEmpty);
        }

        /// <summary>
        /// Validates that an argument is not white space
        /// </summary>
        private static void CheckEmptyOrWhitespaceStringArgument(string arg, string argName)
        {
            // Empty and whitespace-only strings share ErrorStringParameterIsEmpty.
            if (string.IsNullOrWhiteSpace(arg)) throw new ArgumentOutOfRangeException(argName ?? UnknownParameterName, ErrorStringParameterIsEmpty);
        }
    }
}
