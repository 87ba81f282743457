using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// Quoting with backslash escapes and quote-aware splitting (as MivoRia.Agent.Foundation.String.StringExtensions).
    /// </summary>
    public static partial class StringUtility
    {
        private static readonly Regex RegexFunctionNameAndParameters = new Regex(@"^\s*([A-Za-z_][\w\-]*)\s*\((.*)\)\s*$", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Wrapped by EscapeViaBackslash(data, escaper) only when data contains separator.
        /// </summary>
        public static string EscapeViaBackslash(this string data, char separator, char escaper)
        {
            return null != data && 0 > data.IndexOf(separator) ? data : EscapeViaBackslash(data, escaper);
        }

        /// <summary>
        /// True when the text ends in an odd number of backslashes.
        /// </summary>
        public static bool HasUnescapedTrailingBackslash(this string data)
        {
            return !string.IsNullOrEmpty(data) && 1 == (data.Length - data.TrimEnd('\\').Length) % 2;
        }

        /// <summary>
        /// Reverses EscapeViaBackslash: text wrapped in escaper is unwrapped and \escaper becomes escaper; other text is returned as is.
        /// </summary>
        public static string UnescapeViaBackslash(this string data, char escaper)
        {
            if (null == data || 2 > data.Length || data[0] != escaper || data[data.Length - 1] != escaper)
            {
                return data;
            }
            return data.Substring(1, data.Length - 2).Replace("\\" + escaper, escaper.ToString());
        }

        /// <summary>
        /// UnescapeViaBackslash with whichever of the two escapers wraps the text (escaper1 first).
        /// </summary>
        public static string UnescapeViaBackslash(this string data, char escaper1, char escaper2)
        {
            return UnescapeViaBackslash(data, !string.IsNullOrEmpty(data) && data[0] == escaper2 ? escaper2 : escaper1);
        }

        /// <summary>
        /// The reverse of Split: values joined by separator, each quoted by escaper when quoteAlways
        /// or when it holds the separator or escaper; a quote inside a value is doubled, or
        /// backslashed with useBackslash. Null values count as empty.
        /// </summary>
        public static string Join(string[] values, char separator, char escaper, bool quoteAlways, bool useBackslash)
        {
            var sb = new StringBuilder();
            for (int index = 0; index < (values?.Length ?? 0); index++)
            {
                string value = values[index] ?? string.Empty;
                if (0 < index) sb.Append(separator);
                if (!quoteAlways && value.IndexOf(separator) < 0 && value.IndexOf(escaper) < 0)
                {
                    sb.Append(value);
                    continue;
                }
                sb.Append(escaper).Append(value.Replace(escaper.ToString(), (useBackslash ? "\\" : escaper.ToString()) + escaper)).Append(escaper);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits at separator outside quoted values. A value may be quoted by escaper1 or escaper2 (the one that opens it closes it);
        /// inside quotes a doubled quote or (with checkForBackslash) a backslashed quote is literal. Unquoted values are trimmed;
        /// empty values are kept only when allowEmpty. Null when nothing is found.
        /// </summary>
        public static string[] Split(string input, char separator, char escaper1, char escaper2, bool allowEmpty, bool checkForBackslash = true)
        {
            if (separator == escaper1 || separator == escaper2)
            {
                throw new ArgumentException("The separator and escaper characters must not be the same.");
            }
            var arguments = new List<string>();
            var argument = new StringBuilder();
            bool emptyArgumentCheck = false, escaperFound = false, inEscapeMode = false, backslashed = false;
            char escaperInUse = '\0';
            int escaperCount = 0;
            int length = null != input ? input.Length : 0;

            void Add()
            {
                string value = inEscapeMode ? argument.ToString() : argument.ToString().Trim();
                if (allowEmpty || 0 < value.Length)
                {
                    arguments.Add(value);
                }
            }

            for (int index = 0; index < length; index++)
            {
                char character = input[index];
                if (character == separator && (!inEscapeMode || escaperFound))
                {
                    Add();
                    argument.Length = 0;
                    escaperCount = 0;
                    backslashed = inEscapeMode = escaperFound = false;
                    emptyArgumentCheck = true;
                    continue;
                }
                if (checkForBackslash && inEscapeMode && '\\' == character)
                {
                    backslashed = !backslashed;
                    if (!backslashed)
                    {
                        argument.Append(character);
                    }
                    continue;
                }
                if ((!inEscapeMode && character != escaper1 && character != escaper2) || (inEscapeMode && character != escaperInUse))
                {
                    if (escaperFound)
                    {
                        argument.Append(escaperInUse);
                        escaperFound = false;
                    }
                    else if (backslashed)
                    {
                        argument.Append('\\');
                        backslashed = false;
                    }
                    if (!inEscapeMode && 0 == argument.Length && char.IsWhiteSpace(character))
                    {
                        continue;
                    }
                    argument.Append(character);
                }
                else if (0 < escaperCount)
                {
                    if (!inEscapeMode || backslashed)
                    {
                        argument.Append(character);
                        backslashed = false;
                    }
                    else
                    {
                        if (escaperFound)
                        {
                            argument.Append(character);
                        }
                        escaperFound = !escaperFound;
                    }
                }
                else
                {
                    escaperInUse = character;
                    inEscapeMode = true;
                }
                if (0 == escaperCount++)
                {
                    emptyArgumentCheck = false;
                }
            }

            // An unclosed quoted value gets back the escaper that opened it.
            if (inEscapeMode && !escaperFound)
            {
                if (backslashed)
                {
                    argument.Append('\\');
                }
                argument.Insert(0, escaperInUse);
                inEscapeMode = false;
            }
            if (emptyArgumentCheck || 0 < argument.Length)
            {
                Add();
            }
            return 0 < arguments.Count ? arguments.ToArray() : null;
        }

        /// <summary>
        /// FindEndOfString for callers that pass end by ref (left unchanged when no end is found); with nested false an open
        /// character does not nest.
        /// </summary>
        public static bool FindEndOfString(string text, char open, char close, ref int index, ref int end, bool nested = true)
        {
            bool found = FindEndOfString(text, nested ? open : '\0', close, ref index, out int foundEnd);
            if (found)
            {
                end = foundEnd;
            }
            return found;
        }

        /// <summary>
        /// Parses "name(p1, 'p 2')" into the name and its comma-separated parameters (quotes removed); false when text is no call.
        /// </summary>
        public static bool TryParseFunctionNameAndParameters(string text, ref string functionName, ref string[] functionParameters)
        {
            Match match = null != text ? RegexFunctionNameAndParameters.Match(text) : Match.Empty;
            if (!match.Success)
            {
                return false;
            }
            functionName = match.Groups[1].Value;
            functionParameters = Split(match.Groups[2].Value, ',', '"', '\'', true) ?? Array.Empty<string>();
            return true;
        }
    }
}
