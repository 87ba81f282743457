using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Agent.Foundation.String
{
    /// <summary>
    /// Extension helpers for checking names, parsing numbers, fixing width, and splitting, quoting
    /// and unquoting delimited values.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// True when any character in the name is in the platform's invalid file name set. A null
        /// name is not accepted.
        /// </summary>
        public static bool ContainsInvalidFileNameChars(this string fileName)
        {
            return Path.GetInvalidFileNameChars().Intersect(fileName).Any();
        }

        /// <summary>
        /// Uses the invalid path set, which is smaller than the file name set, so path separators
        /// pass here.
        /// </summary>
        public static bool ContainsInvalidPathChars(this string pathName)
        {
            return Path.GetInvalidPathChars().Intersect(pathName).Any();
        }

        /// <summary>
        /// An empty string and all-whitespace text both count. Null is not treated as empty;
        /// callers must pass a non-null string.
        /// </summary>
        public static bool IsEmptyOrWhiteSpace(this string source)
        {
            return source == string.Empty || source.All(char.IsWhiteSpace);
        }

        /// <summary>
        /// Parses with the current culture. Any failure, including null or out-of-range text, gives
        /// 0, so 0 cannot be told apart from a parsed "0".
        /// </summary>
        public static double ToDoubleOrDefault(this string input)
        {
            double.TryParse(input, out var result);
            return result;
        }

        /// <summary>
        /// Same rule as the double version: 0 on any failure, current culture.
        /// </summary>
        public static float ToFloatOrDefault(this string input)
        {
            float.TryParse(input, out var result);
            return result;
        }

        /// <summary>
        /// Overflowing text such as "99999999999" fails to parse and gives 0.
        /// </summary>
        public static int ToIntOrDefault(this string input)
        {
            int.TryParse(input, out var result);
            return result;
        }

        /// <summary>
        /// Same rule: 0 on any failure.
        /// </summary>
        public static long ToLongOrDefault(this string input)
        {
            long.TryParse(input, out var result);
            return result;
        }

        /// <summary>
        /// Converts the string to be a specified length by either padding it with spaces or truncating it.
        /// </summary>
        /// <param name="input">The string used for length conversion.</param>
        /// <param name="fixedLength">The resulting length of the string.</param>
        /// <returns>The resulting fixed-length string object.</returns>
        public static string ToFixedLength(this string input, int fixedLength)
        {
            // Zero or negative lengths are rejected before anything is built.
            if (0 >= fixedLength)
            {
                throw new ArgumentException("The 'fixedLength' size must be greater than zero.");
            }

            StringBuilder fixedLengthString = new StringBuilder(fixedLength);
            int addSpacesLength = 0;

            // Null input yields a string of only spaces, e.g. null with length 4 gives four
            // spaces.
            if (input != null)
            {
                // Shorter text is padded on the right, e.g. "abc" with length 5 gives "abc  ".
                if (input.Length < fixedLength)
                {
                    addSpacesLength = fixedLength - input.Length;
                    fixedLengthString.Append(input);
                }
                else
                {
                    // Longer or equal text is cut from the right, e.g. "abcdef" with length 4
                    // gives "abcd".
                    fixedLengthString.Append(input.Substring(0, fixedLength));
                }
            }
            else
            {
                addSpacesLength = fixedLength;
            }

            if (0 < addSpacesLength)
            {
                fixedLengthString.Append(' ', addSpacesLength);
            }

            return fixedLengthString.ToString();
        }

        /// <summary>
        /// Splits a string into substrings based on a specified separator character and removes the leading and trailing whitespace of each substring. A separator escaper character can be used to allow a separator to be part of a value and removed from the delimiting process.
        /// </summary>
        /// <param name="input">The string to split.</param>
        /// <param name="separator">A character that delimits the substrings in the string.</param>
        /// <param name="escaper">>A character that tells the delimiter to skip any inclusion of the separator within the data that is within the escaping pair of the escaping character</param>
        /// <returns>The ordered list of non-empty strings, where each element is a substring that outlined by the separator character.</returns>
        public static string[] Split(this string input, char separator, char escaper)
        {
            // Keeps empty values by default, so "a,,b" yields three elements.
            return Split(input, separator, escaper, true);
        }

        /// <summary>
        /// Splits a string into substrings based on a specified separator character and removes the leading and trailing whitespace of each substring. A separator escaper character can be used to allow a separator to be part of a value and removed from the delimiting process.
        /// </summary>
        /// <param name="input">The string to split.</param>
        /// <param name="separator">A character that delimits the substrings in the string.</param>
        /// <param name="escaper">>A character that tells the delimiter to skip any inclusion of the separator within the data that is within the escaping pair of the escaping character</param>
        /// <param name="allowEmpty">Specify true to return all substrings; otherwise, specify false to omit the empty substrings.</param>
        /// <returns>The ordered list of non-empty strings, where each element is a substring that outlined by the separator character.</returns>
        public static string[] Split(this string input, char separator, char escaper, bool allowEmpty, bool checkForBackslash = true)
        {
            // A separator equal to the escaper would make every quote also a split point, so the
            // pair is refused.
            if (separator.Equals(escaper))
            {
                throw new ArgumentException("The 'separator' and 'escaper' characters must not be the same.");
            }

            IList<string> arguments = new List<string>();
            StringBuilder argumentTemp = new StringBuilder();

            // Defaulted/initialize values.
            bool emptyArgumentCheck = false;
            // True after an escaper seen inside a quoted value that may be its closing one; the
            // next character decides whether it closed or was doubled.
            bool escaperFound = false;
            bool inEscapeMode = false;
            bool backslashed = false;
            char character = '\0';
            // Counts characters taken into the current value after leading whitespace. The escaper
            // opens a quoted value only when it is the first such character.
            int escaperCount = 0;

            int index = 0;
            int length = input != null ? input.Length : 0;
            string argument;

            for (; index < length; index++)
            {
                character = input[index];

                // Check if we're not quoted and if this is a comma.
                if (character.Equals(separator) && ((!inEscapeMode) || (escaperFound)))
                {
                    // Quoted values keep their inner whitespace; unquoted ones are trimmed.
                    argument = inEscapeMode ? argumentTemp.ToString() : argumentTemp.ToString().Trim();

                    if (allowEmpty || (0 < argument.Length))
                    {
                        arguments.Add(argument);
                    }

                    // All per-value state is reset here so the next value starts unquoted and
                    // unescaped.
                    argumentTemp.Length = 0;
                    escaperCount = 0;
                    backslashed = false;
                    inEscapeMode = false;
                    escaperFound = false;
                    emptyArgumentCheck = true;
                }
                else
                {
                    // Backslashes only act inside a quoted value. A pair gives one literal
                    // backslash, and a single one marks the next character.
                    if (checkForBackslash && inEscapeMode && (character.Equals('\\')))
                    {
                        backslashed = !backslashed;

                        if (!backslashed)
                        {
                            argumentTemp.Append(character);
                        }
                    }
                    else
                    {
                        if (!character.Equals(escaper))
                        {
                            // A pending escaper followed by an ordinary character was not a
                            // closing one, so it is kept as a literal.
                            if (escaperFound)
                            {
                                argumentTemp.Append(escaper);
                                escaperFound = false;
                            }
                            else if (backslashed)
                            {
                                // A backslash before an ordinary character does not escape it, so
                                // the backslash itself is kept.
                                argumentTemp.Append('\\');
                                backslashed = false;
                            }

                            // Leading whitespace of an unquoted value is skipped and does not
                            // count toward escaperCount, so a quote after spaces still opens a
                            // quoted value.
                            if ((!inEscapeMode) && (0 == argumentTemp.Length) && char.IsWhiteSpace(character))
                            {
                                continue;                                
                            }

                            argumentTemp.Append(character);
                        }
                        else
                        {
                            if (0 < escaperCount)
                            {
                                // Outside a quoted value, or after a backslash, the escaper is
                                // plain text.
                                if ((!inEscapeMode) || backslashed)
                                {
                                    argumentTemp.Append(character);
                                    backslashed = false;
                                }
                                else
                                {
                                    // Two escapers in a row inside a quoted value give one literal
                                    // escaper, e.g. "x""y" gives x"y.
                                    if (escaperFound)
                                    {
                                        argumentTemp.Append(character);
                                    }

                                    escaperFound = !escaperFound;
                                }
                            }
                            else
                            {
                                inEscapeMode = true;
                            }
                        }

                        // Any counted character clears the trailing-empty flag, since the value is
                        // no longer empty.
                        if (escaperCount++ == 0)
                        {
                            emptyArgumentCheck = false;
                        }
                    }
                }
            }

            // A quoted value that never closed is given back its opening escaper and then treated
            // as unquoted, so it is trimmed.
            if (inEscapeMode && (!escaperFound))
            {
                // A dangling backslash at the end is kept as text.
                if (backslashed)
                {
                    argumentTemp.Append('\\');
                }

                argumentTemp.Insert(0, escaper);
                inEscapeMode = false;
            }

            if (emptyArgumentCheck || (0 < argumentTemp.Length))
            {
                argument = inEscapeMode ? argumentTemp.ToString() : argumentTemp.ToString().Trim();

                if (allowEmpty || 0 < argument.Length)
                {
                    arguments.Add(argument);
                }
            }

            // Null, not an empty array, is returned when nothing was collected, e.g. for null or
            // empty input, or all-empty values with allowEmpty false.
            return (0 < arguments.Count) ? arguments.ToArray() : null;
        }

        /// <summary>
        /// Splits a string into substrings based on a specified separator character and removes the leading and trailing whitespace of each substring. Separator escaper characters can be used to allow a separator to be part of a value and removed from the delimiting process.
        /// </summary>
        /// <param name="input">The string to split.</param>
        /// <param name="separator">A character that delimits the substrings in the string.</param>
        /// <param name="escaper1">A character (1 of 2) that tells the delimiter to skip any inclusion of the separator within the data that is within the escaping pair of the escaping character.</param>
        /// <param name="escaper2">A character (2 of 2) that tells the delimiter to skip any inclusion of the separator within the data that is within the escaping pair of the escaping character.</param>
        /// <returns>The ordered list of non-empty strings, where each element is a substring that outlined by the separator character.</returns>
        public static string[] Split(this string input, char separator, char escaper1, char escaper2)
        {
            // Keeps empty values by default.
            return Split(input, separator, escaper1, escaper2, true);
        }
        /// <summary>
        /// Splits a string into substrings based on a specified separator character and removes the leading and trailing whitespace of each substring. Separator escaper characters can be used to allow a separator to be part of a value and removed from the delimiting process.
        /// </summary>
        /// <param name="input">The string to split.</param>
        /// <param name="separator">A character that delimits the substrings in the string.</param>
        /// <param name="escaper1">A character (1 of 2) that tells the delimiter to skip any inclusion of the separator within the data that is within the escaping pair of the escaping character.</param>
        /// <param name="escaper2">A character (2 of 2) that tells the delimiter to skip any inclusion of the separator within the data that is within the escaping pair of the escaping character.</param>
        /// <param name="allowEmpty">Specify true to return all substrings; otherwise, specify false to omit the empty substrings.</param>
        /// <returns>The ordered list of non-empty strings, where each element is a substring that outlined by the separator character.</returns>
        public static string[] Split(this string input, char separator, char escaper1, char escaper2, bool allowEmpty, bool checkForBackslash = true)
        {
            // Each escaper must differ from the separator for the same reason as in the
            // single-escaper version.
            if (separator.Equals(escaper1))
            {
                throw new ArgumentException("The 'separator' and 'escaper1' characters must not be the same.");
            }
            if (separator.Equals(escaper2))
            {
                throw new ArgumentException("The 'separator' and 'escaper2' characters must not be the same.");
            }

            IList<string> arguments = new List<string>();
            StringBuilder argumentTemp = new StringBuilder();

            // Defaulted/initialize values.
            bool emptyArgumentCheck = false;
            bool escaperFound = false;
            bool inEscapeMode = false;
            bool backslashed = false;
            char character = '\0';
            // Set when a quoted value opens and used for closing, doubling and reinsertion.
            char escaperInUse = '\0';
            int escaperCount = 0;

            int index = 0;
            int length = input != null ? input.Length : 0;
            string argument;

            for (; index < length; index++)
            {
                character = input[index];

                // Check if we're not quoted and if this is a comma.
                if (character.Equals(separator) && ((!inEscapeMode) || (escaperFound)))
                {
                    argument = inEscapeMode ? argumentTemp.ToString() : argumentTemp.ToString().Trim();

                    if (allowEmpty || (0 < argument.Length))
                    {
                        arguments.Add(argument);
                    }

                    argumentTemp.Length = 0;
                    escaperCount = 0;
                    backslashed = false;
                    inEscapeMode = false;
                    escaperFound = false;
                    emptyArgumentCheck = true;
                }
                else
                {
                    if (checkForBackslash && inEscapeMode && (character.Equals('\\')))
                    {
                        backslashed = !backslashed;

                        if (!backslashed)
                        {
                            argumentTemp.Append(character);
                        }
                    }
                    else
                    {
                        // Outside quotes both escapers are candidates; inside quotes only the
                        // opening one is, so 'it"s' stays whole when quoted by single quotes.
                        if ((!inEscapeMode && !character.Equals(escaper1) && !character.Equals(escaper2)) || (inEscapeMode && (!character.Equals(escaperInUse))))
                        {
                            if (escaperFound)
                            {
                                argumentTemp.Append(escaperInUse);
                                escaperFound = false;
                            }
                            else if (backslashed)
                            {
                                argumentTemp.Append('\\');
                                backslashed = false;
                            }

                            if ((!inEscapeMode) && (0 == argumentTemp.Length) && char.IsWhiteSpace(character))
                            {
                                continue;
                            }

                            argumentTemp.Append(character);
                        }
                        else
                        {
                            if (0 < escaperCount)
                            {
                                if ((!inEscapeMode) || backslashed)
                                {
                                    argumentTemp.Append(character);
                                    backslashed = false;
                                }
                                else
                                {
                                    if (escaperFound)
                                    {
                                        argumentTemp.Append(character);
                                    }

                                    escaperFound = !escaperFound;
                                }
                            }
                            else
                            {
                                escaperInUse = character;
                                inEscapeMode = true;
                            }
                        }

                        if (escaperCount++ == 0)
                        {
                            emptyArgumentCheck = false;
                        }
                    }
                }
            }
            
            // An unclosed quoted value gets back the escaper that opened it.
            if (inEscapeMode && (!escaperFound))
            {
                if (backslashed)
                {
                    argumentTemp.Append('\\');
                }

                argumentTemp.Insert(0, escaperInUse);
                inEscapeMode = false;
            }

            if (emptyArgumentCheck || (0 < argumentTemp.Length))
            {
                argument = inEscapeMode ? argumentTemp.ToString() : argumentTemp.ToString().Trim();

                if (allowEmpty || 0 < argument.Length)
                {
                    arguments.Add(argument);
                }
            }

            // Null when nothing was collected.
            return (0 < arguments.Count) ? arguments.ToArray() : null;
        }

        /// <summary>
        /// Splits a string into substrings based on a specified separator string and removes the leading and trailing whitespace of each substring. A separator escaper character can be used to allow a separator to be part of a value and removed from the delimiting process.
        /// </summary>
        /// <param name="input">The string to split.</param>
        /// <param name="separator">A string that delimits the substrings in the string.</param>
        /// <param name="escaper">>A character that tells the delimiter to skip any inclusion of the separator within the data that is within the escaping pair of the escaping character</param>
        /// <returns>The ordered list of non-empty strings (or non-whitespace characters), where each element is a substring that outlined by the separator character.</returns>
        public static string[] Split(this string input, string separator, char escaper, bool checkForBackslash = true)
        {
            if (separator == null)
            {
                throw new ArgumentNullException("separator");
            }
            // Letter escapers are refused.
            if (char.IsLetter(escaper))
            {
                throw new ArgumentException("escaper");
            }

            IList<string> arguments = new List<string>();
            StringBuilder argumentTemp = new StringBuilder();

            // Defaulted/initialize values.
            bool emptyArgumentCheck = false, escapeCharacter;
            bool backslashed = false;
            bool inEscapeMode = false;
            bool escaperFound = false;
            char character = '\0';
            int escaperCount = 0;
            // Number of separator characters matched so far at the current position.
            int separatorIndex = 0;
            int index = 0;

            int length = input != null ? input.Length : 0;
            int separatorLength = separator.Length;
            string argument;

            for (; index < length; index++)
            {
                character = input[index];
                escapeCharacter = character.Equals(escaper);

                // The escaper is checked against the separator only when a partial match is
                // already under way.
                if ((0 < separatorIndex) || (!escapeCharacter))
                {
                    if (character.Equals(separator[separatorIndex]))
                    {
                        // A full separator was matched; it splits only outside a quoted value or
                        // after its closing escaper.
                        if (++separatorIndex >= separatorLength)
                        {
                            if ((!inEscapeMode) || escaperFound)
                            {
                                argument = inEscapeMode ? argumentTemp.ToString() : argumentTemp.ToString().Trim();

                                {
                                    arguments.Add(argument);
                                }

                                argumentTemp.Length = 0;
                                separatorIndex = 0;
                                escaperCount = 0;
                                backslashed = false;
                                inEscapeMode = false;
                                escaperFound = false;
                                emptyArgumentCheck = true;

                                continue;
                            }
                            else
                            {
                                // Inside an open quoted value the matched separator is text. The
                                // characters already matched before this one are put back, and the
                                // match restarts from an overlap found by GetSeparatorIndex.
                                if (1 < separatorIndex)
                                {
                                    argumentTemp.Append(separator.Substring(0, separatorIndex - 1));
                                }

                                separatorIndex = GetSeparatorIndex(
                                    input, index, 
                                    separator);

                                if (0 < separatorIndex)
                                {
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // Still partway through the separator, so this character is held back.
                            continue;
                        }
                    }
                    else
                    {
                        // A partial match broke off. The held characters are put back into the
                        // value, then a new partial match is looked for ending here.
                        if (0 < separatorIndex)
                        {
                            // A pending escaper goes in before the held characters to keep the
                            // original order.
                            if (escaperFound)
                            {
                                argumentTemp.Append(escaper);
                                escaperFound = false;
                            }

                            argumentTemp.Append(separator.Substring(0, separatorIndex));
                            separatorIndex = GetSeparatorIndex(input, index, separator);

                            if (0 < separatorIndex)
                            {
                                continue;
                            }
                        }
                    }
                }

                // Same backslash and escaper rules as the single-character separator version, but
                // leading whitespace is not skipped here; trimming removes it later.
                if (checkForBackslash && inEscapeMode && (character.Equals('\\')))
                {
                    backslashed = !backslashed;

                    if (!backslashed)
                    {
                        argumentTemp.Append(character);
                    }
                }
                else
                {
                    if (!escapeCharacter)
                    {
                        if (escaperFound)
                        {
                            argumentTemp.Append(escaper);
                            escaperFound = false;
                        }
                        else if (backslashed)
                        {
                            argumentTemp.Append('\\');
                            backslashed = false;
                        }

                        argumentTemp.Append(character);
                    }
                    else
                    {
                        if (0 < escaperCount)
                        {
                            if ((!inEscapeMode) || backslashed)
                            {
                                argumentTemp.Append(character);
                                backslashed = false;
                            }
                            else
                            {
                                if (escaperFound)
                                {
                                    argumentTemp.Append(character);
                                }

                                escaperFound = !escaperFound;
                            }
                        }
                        else
                        {
                            inEscapeMode = true;
                        }
                    }

                    if (escaperCount++ == 0)
                    {
                        emptyArgumentCheck = false;
                    }
                }
            }

            // A partial separator left at the end of input is ordinary text.
            if (0 < separatorIndex)
            {
                argumentTemp.Append(separator.Substring(0, separatorIndex));
            }

            // An unclosed quoted value gets back its opening escaper and is then trimmed.
            if (inEscapeMode && (!escaperFound))
            {
                argumentTemp.Insert(0, escaper);
                inEscapeMode = false;
            }

            if (emptyArgumentCheck || (0 < argumentTemp.Length))
            {
                argument = inEscapeMode ? argumentTemp.ToString() : argumentTemp.ToString().Trim();

                {
                    arguments.Add(argument);
                }
            }

            // Null when nothing was collected.
            return (0 < arguments.Count) ? arguments.ToArray() : null;
        }

        /// <summary>
        /// Escapes a string using the specified escape character for any CSV parsing or simliar activity.
        /// </summary>
        /// <param name="data">The string to escape.</param>
        /// <param name="escaper">The character that the string will be surrounded</param>
        /// <returns>The string wrapped in the escape character</returns>
        public static string Escape(this string data, char escaper)
        {
            // A null separator makes the value always wrapped.
            return Escape(data, (string)null, escaper);
        }

        /// <summary>
        /// Escapes a string using the specified escape character and backslashing for any CSV parsing or simliar activity.
        /// </summary>
        /// <param name="data">The string to escape.</param>
        /// <param name="escaper">The character that the string will be surrounded</param>
        /// <returns>The string wrapped in the escape character</returns>
        public static string EscapeViaBackslash(this string data, char escaper)
        {
            // A null separator makes the value always wrapped, with backslash escaping.
            return EscapeViaBackslash(data, (string)null, escaper);
        }

        /// <summary>
        /// Escapes a string using the specified separator and escape characters for any CSV parsing or simliar activity.
        /// </summary>
        /// <param name="data">The string to escape.</param>
        /// <param name="separator">The character that indicates the delimitation between values in the string.</param>
        /// <param name="escaper">The character that the string will be surrounded with when provided with separators in the value.</param>
        /// <returns>The string wrapped in the escape character when the provided string contains the separator character.</returns>
        public static string Escape(this string data, char separator, char escaper)
        {
            return Escape(data, new string(separator, 1), escaper);
        }

        /// <summary>
        /// Escapes a string using the specified separator and escape characters and backslashing for any CSV parsing or simliar activity.
        /// </summary>
        /// <param name="data">The string to escape.</param>
        /// <param name="separator">The character that indicates the delimitation between values in the string.</param>
        /// <param name="escaper">The character that the string will be surrounded with when provided with separators in the value.</param>
        /// <returns>The string wrapped in the escape character when the provided string contains the separator character.</returns>
        public static string EscapeViaBackslash(this string data, char separator, char escaper)
        {
            return EscapeViaBackslash(data, new string(separator, 1), escaper);
        }

        /// <summary>
        /// Escapes a string using the specified separator and escape characters for any CSV parsing or simliar activity.
        /// </summary>
        /// <param name="data">The string to escape.</param>
        /// <param name="separator">The string that indicates the delimitation between values in the string.</param>
        /// <param name="escaper">The character that the string will be surrounded with when provided with separators in the value.</param>
        /// <returns>The string wrapped in the escape character when the provided string contains the separator string.</returns>
        public static string Escape(this string data, string separator, char escaper)
        {
            // Data that needs no quoting is returned as is.
            string result = data;
            bool separatorCheck = !string.IsNullOrEmpty(separator);

            if (data != null)
            {
                // With no separator, every non-null value is wrapped; otherwise only values
                // containing the separator, compared ordinally.
                if ((!separatorCheck) || (-1 < data.IndexOf(separator, StringComparison.Ordinal)))
                {
                    if (-1 == data.IndexOf(escaper))
                    {
                        result = string.Format(CultureInfo.InvariantCulture, "{0}{1}{0}", escaper, data);
                    }
                    else
                    {
                        // Inner escapers are doubled, e.g. a,"b with ',' and '"' gives "a,""b".
                        result = string.Format(CultureInfo.InvariantCulture, "{0}{1}{0}", escaper, data.Replace(new string(escaper, 1), new string(escaper, 2)));
                    }
                }
            }
            else if (!separatorCheck)
            {
                result = new  string (escaper, 2);
            }

            return result;
        }

        /// <summary>
        /// Escapes a string using the specified separator and escape characters and backslashing for any CSV parsing or simliar activity.
        /// </summary>
        /// <param name="data">The string to escape.</param>
        /// <param name="separator">The string that indicates the delimitation between values in the string.</param>
        /// <param name="escaper">The character that the string will be surrounded with when provided with separators in the value.</param>
        /// <returns>The string wrapped in the escape character when the provided string contains the separator string.</returns>
        public static string EscapeViaBackslash(this string data, string separator, char escaper)
        {
            string result = data;
            bool separatorCheck = !string.IsNullOrEmpty(separator);

            if (data != null)
            {
                if ((!separatorCheck) || (-1 < data.IndexOf(separator, StringComparison.Ordinal)))
                {
                    // An odd run of trailing backslashes would escape the closing escaper, so one
                    // more backslash is added, e.g. a\ becomes "a\\".
                    if (HasUnescapedTrailingBackslash(data))
                    {
                        data += @"\";
                    }

                    if (-1 == data.IndexOf(escaper))
                    {
                        result = string.Format(CultureInfo.InvariantCulture, "{0}{1}{0}", escaper, data);
                    }
                    else
                    {
                        // Inner escapers get a leading backslash instead of being doubled, e.g.
                        // a"b becomes "a\"b".
                        result = string.Format(CultureInfo.InvariantCulture, "{0}{1}{0}", escaper, data.Replace(new string(escaper, 1), @"\" + escaper.ToString()));
                    }
                }
            }
            else if (!separatorCheck)
            {
                result = new string(escaper, 2);
            }

            return result;
        }

        /// <summary>
        /// True when the text ends in an odd number of backslashes, e.g. a\ or a\\\, but not a\\.
        /// Null and empty give false.
        /// </summary>
        public static bool HasUnescapedTrailingBackslash(this string data)
        {
            bool result = false;

            if (!string.IsNullOrEmpty(data))
            {
                Match matchBackslash = RegexTrailingBackSlashes.Match(data);
                result = matchBackslash.Success && ((matchBackslash.Groups[1].Length % 2) == 1);
            }

            return result;
        }

        private static readonly Regex RegexTrailingBackSlashes = new Regex(@"(\\+)$", RegexOptions.Compiled);
        /// <summary>
        /// Unescapes a string that was previously escaped by the Escape method.
        /// </summary>
        /// <param name="data">The string to unescape.</param>
        /// <param name="escaper">The character that the string is surrounded.</param>
        /// <returns>The string unwrapped from the escape character.</returns>
        public static string Unescape(this string data, char escaper)
        {
            // Text is unwrapped only when it starts and ends with the escaper and has at least two
            // characters; otherwise it is returned unchanged.
            string result = data;
            int count = data != null ? data.Length : 0;

            if (1 < count)
            {
                if (result[0].Equals(escaper) && result[count - 1].Equals(escaper))
                {
                    if (count > 2)
                    {
                        // Doubled escapers inside collapse to one, the reverse of Escape.
                        result = result.Substring(1, count - 2).Replace(new string(escaper, 2), new string(escaper, 1));
                    }
                    else
                    {
                        // A bare pair of escapers is an empty value.
                        result = string.Empty;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unescapes a string that was previously escaped via backslash by the Escape method.
        /// </summary>
        /// <param name="data">The string to unescape.</param>
        /// <param name="escaper">The character that the string is surrounded.</param>
        /// <returns>The string unwrapped from the escape character.</returns>
        public static string UnescapeViaBackslash(this string data, char escaper)
        {
            string result = data;
            int count = data != null ? data.Length : 0;

            if (1 < count)
            {
                if (result[0].Equals(escaper) && result[count - 1].Equals(escaper))
                {
                    if (count > 2)
                    {
                        // Backslash-escaped escapers collapse to the plain escaper. Other
                        // backslashes, including doubled ones, stay as they are.
                        result = result.Substring(1, count - 2).Replace(@"\" + escaper.ToString(), new string(escaper, 1));
                    }
                    else
                    {
                        result = string.Empty;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unescapes a string that was previously escaped by the Escape method.
        /// </summary>
        /// <param name="data">The string to unescape.</param>
        /// <param name="escaper1">The character(1 of 2) that the string is surrounded.</param>
        /// <param name="escaper2">The character(2 of 2) that the string is surrounded.</param>
        /// <returns>The string unwrapped from the escape characters.</returns>
        public static string Unescape(this string data, char escaper1, char escaper2)
        {
            string result = data;
            char character;
            int count = data != null ? data.Length : 0;

            if (1 < count)
            {
                character = result[0];

                // escaper1 is tried first. Only the escaper that wraps the text is collapsed
                // inside it.
                if (character.Equals(escaper1) && result[count - 1].Equals(escaper1))
                {
                    if (count > 2)
                    {
                        result = result.Substring(1, count - 2).Replace(new string(escaper1, 2), new string(escaper1, 1));
                    }
                    else
                    {
                        result = string.Empty;
                    }
                }
                else if (character.Equals(escaper2) && result[count - 1].Equals(escaper2))
                {
                    if (count > 2)
                    {
                        result = result.Substring(1, count - 2).Replace(new string(escaper2, 2), new string(escaper2, 1));
                    }
                    else
                    {
                        result = string.Empty;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unescapes a string that was previously escaped via backslash by the Escape method.
        /// </summary>
        /// <param name="data">The string to unescape.</param>
        /// <param name="escaper1">The character(1 of 2) that the string is surrounded.</param>
        /// <param name="escaper2">The character(2 of 2) that the string is surrounded.</param>
        /// <returns>The string unwrapped from the escape characters.</returns>
        public static string UnescapeViaBackslash(this string data, char escaper1, char escaper2)
        {
            string result = data;
            char character;
            int count = data != null ? data.Length : 0;

            if (1 < count)
            {
                character = result[0];

                // escaper1 is tried first, and only the wrapping escaper has its backslashed form
                // collapsed.
                if (character.Equals(escaper1) && result[count - 1].Equals(escaper1))
                {
                    if (count > 2)
                    {
                        result = result.Substring(1, count - 2).Replace(@"\" + escaper1.ToString(), new string(escaper1, 1));
                    }
                    else
                    {
                        result = string.Empty;
                    }
                }
                else if (character.Equals(escaper2) && result[count - 1].Equals(escaper2))
                {
                    if (count > 2)
                    {
                        result = result.Substring(1, count - 2).Replace(@"\" + escaper2.ToString(), new string(escaper2, 1));
                    }
                    else
                    {
                        result = string.Empty;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Strips at most one double quote from each end, each on its own, so an unmatched quote is
        /// still removed. A lone " gives an empty string. Null is not accepted.
        /// </summary>
        public static string TrimQuotes(this string input)
        {
            int inputLength = input.Length;
            if (inputLength == 0) return input;

            int leftIndex = 0;
            int rightIndex = inputLength;
            if (input[0] == '"') ++leftIndex;
            // Length above one stops a single quote character from counting as both ends.
            if (inputLength > 1 && input.Last() == '"') --rightIndex;
            if (leftIndex == 0 && rightIndex == inputLength) return input;
            return input.Substring(leftIndex, rightIndex - leftIndex);
        }

        /// <summary>
        /// Uses culture-aware comparison; pass Ordinal for exact character matching.
        /// </summary>
        public static string TrimEnd(this string source, string value)
        {
            return TrimEnd(source, value, StringComparison.InvariantCulture);
        }

        public static string TrimEnd(this string source, string value, StringComparison stringComparison)
        {
            // Removes one trailing occurrence only, e.g. "a.txt.txt" with ".txt" gives "a.txt". An
            // empty value returns the source unchanged.
            if (!string.IsNullOrEmpty(value) && source.EndsWith(value, stringComparison))
            {
                return source.Remove(source.LastIndexOf(value, stringComparison));
            }

            return source;
        }

        #region Private Static Helpers

        /// <summary>
        /// After a broken separator match, finds how many leading separator characters match a run
        /// ending at currentIndex. E.g. with separator "::" and input "a:b", at 'b' it gives 0; at
        /// ':' it gives 1, so a match may resume there.
        /// </summary>
        private static int GetSeparatorIndex(string input, int currentIndex, string separator)
        {
            int index = 0;
            int separatorLength = separator.Length;

            // A one-character separator has no overlap to resume, so 0 is returned.
            if (1 < separatorLength)
            {
                // The scan starts up to length minus two characters back, so the run can never be
                // a full separator match.
                for (int iSeparatorIndex = Math.Max(0, currentIndex - (separatorLength - 2)); iSeparatorIndex <= currentIndex; iSeparatorIndex++)
                {
                    if (input[iSeparatorIndex].Equals(separator[index]))
                    {
                        index++;
                    }
                    else
                    {
                        index = 0;
                        break;
                    }
                }
            }

            return index;
        }

        #endregion
    }
}
