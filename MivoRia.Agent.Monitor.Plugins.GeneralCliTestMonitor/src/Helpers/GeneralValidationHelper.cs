/*
 * Checks string arguments against a set of flag-selected rules and throws a standard argument
 * exception on the first rule that fails. VerifyArgument tests each flag bit on its own and runs
 * the matching private check in a fixed order: null, then empty, then whitespace. When no argument
 * name is given, a placeholder name is used in the exception.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers
{
    using System;

    internal static class GeneralValidationHelper
    {
        public const string ErrorStringParameterIsEmpty = @"String parameter is empty";
        public const string ErrorParameterNull = @"Parameter is null";
        public const string UnknownParameterName = @"(UNKNOWN PARAMETER NAME)";

        /// <summary>
        /// The combined members can be built by addition because each base value is a separate bit:
        /// NotNull 1 + NotEmpty 2 = 3, and adding NotWhitespace 4 gives 7.
        /// </summary>
        [Flags]

        public enum StringCheck
        {
            NotNull = 0x000000001,
            NotEmpty = 0x000000002,
            NotWhitespace = 0x000000004,
            NotNullAndNotEmpty = NotNull + NotEmpty,
            NotNullAndNotEmptyAndNotWhitespace = NotNull + NotEmpty + NotWhitespace,
        }

        /// <summary>
        /// Flags not set skip their check, so a value of 0 checks nothing. For example,
        /// NotNullAndNotEmpty (3) lets "  " pass, because only NotWhitespace rejects blank text.
        /// With NotEmpty alone, a null argument still throws ArgumentOutOfRangeException, because
        /// IsNullOrEmpty treats null as empty.
        /// </summary>
        public static void VerifyArgument(string argument, string argumentName, StringCheck checkFlags = StringCheck.NotNullAndNotEmptyAndNotWhitespace)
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

        private static void CheckNullArgument(string arg, string argName)
        {
            if (arg == null)
            {
                throw new ArgumentNullException(argName ?? UnknownParameterName, ErrorParameterNull);
            }
        }

        private static void CheckEmptyStringArgument(string arg, string argName)
        {
            if (string.IsNullOrEmpty(arg))
            {
                throw new ArgumentOutOfRangeException(argName ?? UnknownParameterName, ErrorStringParameterIsEmpty);
            }
        }

        /// <summary>
        /// A whitespace-only string is reported with the same message as an empty one.
        /// </summary>
        private static void CheckEmptyOrWhitespaceStringArgument(string arg, string argName)
        {
            if (string.IsNullOrWhiteSpace(arg))
            {
                throw new ArgumentOutOfRangeException(argName ?? UnknownParameterName, ErrorStringParameterIsEmpty);
            }
        }
    }
}
