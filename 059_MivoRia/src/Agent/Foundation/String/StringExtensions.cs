using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Agent.Foundation.String
{
    /// <summary>
    /// Holds a collection of extension methods to extend <see cref="System.String"/> class with.
    /// </summary>
    public static class StringExtensions
    {
        private static readonly MivoRia.Common.Shared.SafeRegex.Regex RegexTrailingBackSlashes = new MivoRia.Common.Shared.SafeRegex.Regex(@"(\\+)$", RegexOptions.Compiled);

        /// <summary>
        /// Tells whether the <paramref name="fileName"/> parameter contains only valid character for a file name.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool ContainsInvalidFileNameChars(this string fileName)
        {
            // True when any char of fileName is in the platform's invalid set, which differs
            // between operating systems.
            return Path.GetInvalidFileNameChars().Intersect(fileName).Any();
        }

        /// <summary>
        /// Tells whether the <paramref name="pathName"/> parameter contains only valid character for a path name.
        /// </summary>
        /// <param name="pathName"></param>
        /// <returns></returns>
        public static bool ContainsInvalidPathChars(this string pathName)
        {
            // True when any char of pathName is in the platform's invalid path set, which differs
            // between operating systems.
            return Path.GetInvalidPathChars().Intersect(pathName).Any();
        }
        
        /// <summary>
        /// Tells whether the specified <see cref="System.String"/> instance is empty.
        /// </summary>
        /// <param name="source">The <see cref="System.String"/> to check for emptiness.</param>
        /// <returns><see langword="true"/> if the specified <see cref="System.String"/> instance is an empty string or composed of whitespace characters only.</returns>
        /// <remarks>
        /// This is an alternative to built-in <code>String.IsNullOrWhiteSpace()</code> method (provided as a convenience for .NET 2.0 / 3.5 / 4.0).
        /// </remarks>
        public static bool IsEmptyOrWhiteSpace(this string source)
        {
            // All is true for an empty sequence, so the first test only short-circuits; source
            // must not be null.
            return string.Empty == source || source.All(char.IsWhiteSpace);
        }
        
        /// <summary>
        /// Parses a specified <see cref="System.String"/> instance to it's <see cref="System.Double"/> - typed presentation.
        /// The input string might as well be an empty one, being in that case parsed as <code>0</code> value.
        /// </summary>
        /// <param name="input">The <see cref="System.String"/> instance to be parsed.</param>
        /// <returns>The <see cref="System.Double"/> - typed representation of the specified <paramref name="input"/> parameter, if the parse attempt completes successfully; otherwise, <code>0</code> is returned.</returns>
        public static double ToDoubleOrDefault(this string input)
        {
            double result;
            // TryParse uses the current culture and leaves result at 0 on null, empty or malformed
            // input; the bool is ignored, so 0 also stands for failure. Values beyond the double
            // range parse to infinity instead of failing.
            double.TryParse(input, out result);
            return result;
        }
        
        /// <summary>
        /// Parses a specified <see cref="System.String"/> instance to it's <see cref="System.Single"/> - typed presentation.
        /// The input string might as well be an empty one, being in that case parsed as <code>0</code> value.
        /// </summary>
        /// <param name="input">The <see cref="System.String"/> instance to be parsed.</param>
        /// <returns>The <see cref="System.Single"/> - typed representation of the specified <paramref name="input"/> parameter, if the parse attempt completes successfully; otherwise, <code>0</code> is returned.</returns>
        public static float ToFloatOrDefault(this string input)
        {
            float result;
            float.TryParse(input, out result);
            return result;
        }

        /// <summary>
        /// Parses a specified <see cref="System.String"/> instance to it's <see cref="System.Int32"/> - typed presentation.
        /// The input string might as well be an empty one, being in that case parsed as <code>0</code> value.
        /// </summary>
        /// <param name="input">The <see cref="System.String"/> instance to be parsed.</param>
        /// <returns>The <see cref="System.Int32"/> - typed representation of the specified <paramref name="input"/> parameter, if the parse attempt completes successfully; otherwise, <code>0</code> is returned.</returns>
        public static int ToIntOrDefault(this string input)
        {
            int result;
            // Overflow such as 3000000000 fails and yields 0, just like malformed input.
            int.TryParse(input, out result);
            return result;
        }
        
        /// <summary>
        /// Parses a specified <see cref="System.String"/> instance to it's <see cref="System.Int64"/> - typed presentation.
        /// The input string might as well be an empty one, being in that case parsed as <code>0</code> value.
        /// </summary>
        /// <param name="input">>The <see cref="System.String"/> instance to be parsed.</param>
        /// <returns>The <see cref="System.Int64"/> - typed representation of the specified <paramref name="input"/> parameter, if the parse attempt completes successfully; otherwise, <code>0</code> is returned.</returns>
        public static long ToLongOrDefault(this string input)
        {
            long result;
            // Uses the current culture; overflow past the long range yields 0, just like malformed
            // input.
            long.TryParse(input, out result);
            return result;
        }
        
        /// <summary>
        /// Extends a specified <see cref="System.String"/> instance with blank characters up to a specified length.
        /// If the input String is longer than the specified length, it will be trimmed to the specified length. 
        /// </summary>
        /// <param name="input">The <see cref="System.String"/> instance to be extended with blank characters.</param>
        /// <param name="fixedLength">The length up to which the input String is to be extended.</param>
        /// <returns>The extended or trimmed input String.</returns>
        public static string ToFixedLength(this string input, int fixedLength)
        {
            // Pads with spaces or cuts to exactly fixedLength: abc with 5 gives "abc  ", abcdef
            // with 3 gives abc, and null with 2 gives two spaces.
            if (fixedLength <= 0) throw new System.ArgumentException(@"The 'fixedLength' size must be greater than zero.");
            // The capacity is exact because the output is always fixedLength chars.
            var output = new StringBuilder(fixedLength);
            var repeatCount = 0;
            if (null != input)
            {
                if (input.Length < fixedLength)
                {
                    repeatCount = fixedLength - input.Length;
                    output.Append(input);
                }
                else
                {
                    output.Append(input.Substring(0, fixedLength));
                }
            }
            else
            {
                repeatCount = fixedLength;
            }
            if (0 < repeatCount) output.Append(' ', repeatCount);
            return output.ToString();
        }

        /// <summary>
        /// Splits a <see cref="System.String"/> which represents a delimited data structure by specified separator and escaper.
        /// The parsing is done via character-based method (character-by-character reading) which takes into account escaped and
        /// ignored over tokens as well as unescaping of 'escaped-for-escaping' tokens (i.e. doubled escapers and/or backslashed one).
        /// </summary>
        /// <param name="input">The input data structure to be split into array.</param>
        /// <param name="separator">The separator of array items.</param>
        /// <param name="escaper">The escaper of array item tokens which contain dominant delimited data structures.</param>
        /// <returns>The instance of array of <see cref="System.String"/>s, representing split items according parameters above.</returns>
        public static string[] Split(this string input, char separator, char escaper)
        {
            return Split(input, separator, escaper, true);
        }

        /// <summary>
        /// Splits a <see cref="System.String"/> which represents a delimited data structure by specified separator and escaper.
        /// The parsing is done via character-based method (character-by-character reading) which takes into account escaped and
        /// ignored over tokens as well as unescaping of 'escaped-for-escaping' tokens (i.e. doubled escapers and/or backslashed one).
        /// </summary>
        /// <param name="input">The input data structure to be split into array.</param>
        /// <param name="separator">The separator of array items.</param>
        /// <param name="escaper">The escaper of array item tokens which contain dominant delimited data structures.</param>
        /// <param name="allowEmpty">Whether or not to allow or drop empty array items being generated as result of split operation.</param>
        /// <param name="checkForBackslash">Whether or not to check for backslashes - <b>ONLY applicable when attempting to escape via back slashes</b></param>
        /// <returns>The instance of array of <see cref="System.String"/>s, representing split items according parameters above.</returns>
        public static string[] Split(this string input, char separator, char escaper, bool allowEmpty, bool checkForBackslash = true)
        {
            // inEscaping means the item opened with the escaper, hasEscaperToken means an escaper
            // inside that item is pending and may close it, and hasMetEscapedData holds a
            // backslash seen inside it. Returns null, not an empty array, when no item is
            // produced, including for null or empty input. With ',' and '"', the input a, "b,c",
            // gives "a", "b,c" and "".
            if (separator.Equals(escaper)) throw new System.ArgumentException(@"The 'separator' and 'escaper' characters must not be the same.");

            var result = new System.Collections.Generic.List<string>();
            var data = new StringBuilder();

            var hasMetEscapedData = false;
            var firstItemEmpty = false;
            var inEscaping = false;
            var hasEscaperToken = false;

            var currentChar = '\0';
            var charOrdinal = 0;
            var dataItemOrdinal = 0;
            var inputLength = (null != input ? input.Length : 0);

            for (; dataItemOrdinal < inputLength; dataItemOrdinal++)
            {
                currentChar = input[dataItemOrdinal];

                if (currentChar.Equals(separator))
                {
                    // Inside an open quote with no pending closer, the separator falls through and
                    // is kept as data.
                    if ((!inEscaping | hasEscaperToken))
                    {
                        // We've met the first non-escaped separator, that is, current data item has been split.
                        var dataItem = (inEscaping ? data.ToString() : data.ToString().Trim());
                        if ((allowEmpty || 0 < dataItem.Length)) result.Add(dataItem);

                        data.Length = 0;

                        charOrdinal = 0;
                        hasMetEscapedData = false;
                        inEscaping = false;
                        hasEscaperToken = false;
                        // Set after each split and cleared by the next item's first counted char,
                        // so a separator at the end still yields a trailing empty item.
                        firstItemEmpty = true;

                        continue;
                    }
                }

                // & binds tighter than &&: backslashes are handled only inside a quoted item and
                // only when checkForBackslash is set. The first is held back; a second appends
                // one.
                if (checkForBackslash & inEscaping && currentChar.Equals('\\'))
                {
                    // We've met a backslash within an escaped context - it could be a marker of an escaped token (in other words a token which after been escaped is represented by it's escaper).
                    hasMetEscapedData = !hasMetEscapedData;
                    if (!hasMetEscapedData) data.Append(currentChar);
                }
                else
                {
                    if (currentChar.Equals(escaper))
                    {
                        // An escaper opens a quote only as the item's first counted char; skipped
                        // leading whitespace is not counted, so a space before the escaper still
                        // lets the item be quoted.
                        if (0 < charOrdinal)
                        {
                            // Outside a quote, or right after a held backslash, the escaper is
                            // literal, so backslash-escaper reads as the escaper alone.
                            if ((!inEscaping | hasMetEscapedData))
                            {
                                // We've met an escaper within an unescaped context - just append it and prepare the 'hasMetEscapedData' flag for the upcoming iteration.
                                data.Append(currentChar);
                                hasMetEscapedData = false;
                            }
                            else
                            {
                                // Inside a quote the first escaper goes pending and a second
                                // writes one, so a doubled escaper collapses to one.
                                if (hasEscaperToken) data.Append(currentChar);
                                hasEscaperToken = !hasEscaperToken;
                            }
                        }
                        else
                        {
                            // We are at the very beginning of the current data item - flag the 'inEscaping' to be true and wait the iteration to continue so that we can append the full data item (as it seems to be escaped at this point in time).
                            inEscaping = true;
                        }
                    }
                    else
                    {
                        // A pending escaper followed by other data was literal, so a closing
                        // escaper only closes when directly followed by the separator or the end
                        // of input.
                        if (hasEscaperToken)
                        {
                            data.Append(escaper);
                            hasEscaperToken = false;
                        }
                        else if (hasMetEscapedData)
                        {
                            // A held backslash not followed by an escaper is put back as data.
                            data.Append('\\');
                            hasMetEscapedData = false;
                        }
                        
                        // Leading whitespace of an unquoted item is dropped and not counted.
                        if (!inEscaping && 0 == data.Length && char.IsWhiteSpace(currentChar)) continue;
                        
                        data.Append(currentChar);
                    }
                    
                    if (charOrdinal++ == 0) firstItemEmpty = false;
                }
            }

            // Ending inside an open quote with no pending closer puts back the held backslash and
            // the leading escaper, so "ab stays "ab and is trimmed as unquoted.
            if (inEscaping && !hasEscaperToken)
            {
                // If we could not meet enclosing escaper within a data item we have anticipated the item should be escaped with, restore the leading escaper and treat the item as unescaped...
                if (hasMetEscapedData) data.Append('\\');
                data.Insert(0, escaper);
                inEscaping = false;
            }

            // The last item is kept if it has data or follows a separator; with allowEmpty a lone
            // separator gives two empty items.
            if (firstItemEmpty || 0 < data.Length)
            {
                var dataItem = (inEscaping ? data.ToString() : data.ToString().Trim());
                if ((allowEmpty || 0 < dataItem.Length)) result.Add(dataItem);
            }

            // Callers get null when no item was produced, including when allowEmpty is false and
            // every item was empty.
            return (0 < result.Count ? result.ToArray() : null);
        }
        
        /// <summary>
        /// Splits a <see cref="System.String"/> which represents a delimited data structure by specified separator and escaper.
        /// The parsing is done via character-based method (character-by-character reading) which takes into account escaped and
        /// ignored over tokens as well as unescaping of 'escaped-for-escaping' tokens (i.e. doubled escapers and/or backslashed one).
        /// </summary>
        /// <param name="input">The input data structure to be split into array.</param>
        /// <param name="separator">The separator of array items.</param>
        /// <param name="escaper1">The escaper1 of array item tokens which contain dominant delimited data structures.</param>
        /// <param name="escaper2">The escaper2 of array item tokens which contain dominant delimited data structures.</param>
        /// <returns>The instance of array of <see cref="System.String"/>s, representing split items according parameters above.</returns>
        public static string[] Split(this string input, char separator, char escaper1, char escaper2)
        {
            return Split(input, separator, escaper1, escaper2, true);
        }
        
        /// <summary>
        /// Splits a <see cref="System.String"/> which represents a delimited data structure by specified separator and escaper.
        /// The parsing is done via character-based method (character-by-character reading) which takes into account escaped and
        /// ignored over tokens as well as unescaping of 'escaped-for-escaping' tokens (i.e. doubled escapers and/or backslashed one).
        /// </summary>
        /// <param name="input">The input data structure to be split into array.</param>
        /// <param name="separator">The separator of array items.</param>
        /// <param name="escaper1">The escaper1 of array item tokens which contain dominant delimited data structures.</param>
        /// <param name="escaper2">The escaper2 of array item tokens which contain dominant delimited data structures.</param>
        /// <param name="checkForBackslash">Whether or not to check for backslashes - <b>ONLY applicable when attempting to escape via back slashes</b></param>
        /// <param name="allowEmpty">Whether or not to allow or drop empty array items being generated as result of split operation.</param>
        /// <returns>The instance of array of <see cref="System.String"/>s, representing split items according parameters above.</returns>
        public static string[] Split(this string input, char separator, char escaper1, char escaper2, bool allowEmpty, bool checkForBackslash = true)
        {
            // Same state machine as the single-escaper overload, except that either escaper may
            // open an item, and only the one that opened it can close it or be doubled; the other
            // one is plain data inside.
            if (separator.Equals(escaper1)) throw new System.ArgumentException(@"The 'separator' and 'escaper1' characters must not be the same.");
            if (separator.Equals(escaper2)) throw new System.ArgumentException(@"The 'separator' and 'escaper2' characters must not be the same.");

            var result = new System.Collections.Generic.List<string>();
            var data = new StringBuilder();

            var hasMetEscapedData = false;
            var firstItemEmpty = false;
            var inEscaping = false;
            var hasEscaperToken = false;

            var currentChar = '\0';
            // Read only while inEscaping, which is set together with it, so the '\0' start value
            // is never written out.
            var escaper = '\0';
            var charOrdinal = 0;
            var dataItemOrdinal = 0;
            var inputLength = (null != input ? input.Length : 0);

            for (; dataItemOrdinal < inputLength; dataItemOrdinal++)
            {
                currentChar = input[dataItemOrdinal];

                if (currentChar.Equals(separator))
                {
                    if ((!inEscaping | hasEscaperToken))
                    {
                        // We've met the first non-escaped separator, that is, current data item has been split.
                        var dataItem = (inEscaping ? data.ToString() : data.ToString().Trim());
                        if ((allowEmpty || 0 < dataItem.Length)) result.Add(dataItem);

                        data.Length = 0;

                        charOrdinal = 0;
                        hasMetEscapedData = false;
                        inEscaping = false;
                        hasEscaperToken = false;
                        firstItemEmpty = true;

                        continue;
                    }
                }

                if (checkForBackslash & inEscaping && currentChar.Equals('\\'))
                {
                    // We've met a backslash within an escaped context - it could be a marker of an escaped token (in other words a token which after been escaped is represented by it's escaper).
                    hasMetEscapedData = !hasMetEscapedData;
                    if (!hasMetEscapedData) data.Append(currentChar);
                }
                else
                {
                    if ((!inEscaping && (currentChar.Equals(escaper1) || currentChar.Equals(escaper2))) || (inEscaping && currentChar.Equals(escaper)))
                    {
                        if (0 < charOrdinal)
                        {
                            if ((!inEscaping | hasMetEscapedData))
                            {
                                // We've met an escaper within an unescaped context - just append it and prepare the 'hasMetEscapedData' flag for the upcoming iteration.
                                data.Append(currentChar);
                                hasMetEscapedData = false;
                            }
                            else
                            {
                                if (hasEscaperToken) data.Append(currentChar);
                                hasEscaperToken = !hasEscaperToken;
                            }
                        }
                        else
                        {
                            // We are at the very beginning of the current data item - flag the 'inEscaping' to be true and wait the iteration to continue so that we can append the full data item (as it seems to be escaped at this point in time).
                            escaper = currentChar;
                            inEscaping = true;
                        }
                    }
                    else
                    {
                        if (hasEscaperToken)
                        {
                            data.Append(escaper);
                            hasEscaperToken = false;
                        }
                        else if (hasMetEscapedData)
                        {
                            data.Append('\\');
                            hasMetEscapedData = false;
                        }
                        
                        if (!inEscaping && 0 == data.Length && char.IsWhiteSpace(currentChar)) continue;
                        
                        data.Append(currentChar);
                    }
                    
                    if (charOrdinal++ == 0) firstItemEmpty = false;
                }
            }
            
            if (inEscaping && !hasEscaperToken)
            {
                // If we could not meet enclosing escaper within a data item we have anticipated the item should be escaped with, restore the leading escaper and treat the item as unescaped...
                if (hasMetEscapedData) data.Append('\\');
                // Puts back whichever escaper opened the item.
                data.Insert(0, escaper);
                inEscaping = false;
            }
                        
            if (firstItemEmpty || 0 < data.Length)
            {
                var dataItem = (inEscaping ? data.ToString() : data.ToString().Trim());
                if ((allowEmpty || 0 < dataItem.Length)) result.Add(dataItem);
            }

            return (0 < result.Count ? result.ToArray() : null);
        }

        /// <summary>
        /// Splits a <see cref="System.String"/> which represents a delimited data structure by specified separator and escaper.
        /// The parsing is done via character-based method (character-by-character reading) which takes into account escaped and
        /// ignored over tokens as well as unescaping of 'escaped-for-escaping' tokens (i.e. doubled escapers and/or backslashed one).
        /// </summary>
        /// <param name="input">The input data structure to be split into array.</param>
        /// <param name="separator">The separator of array items.</param>
        /// <param name="escaper">The escaper of array item tokens which contain dominant delimited data structures.</param>
        /// <param name="checkForBackslash">Whether or not to check for backslashes - ONLY applicable when attempting to escape via back slashes.</param>
        /// <returns>The instance of array of <see cref="System.String"/>s, representing split items according parameters above.</returns>
        public static string[] Split(this string input, string separator, char escaper, bool checkForBackslash = true)
        {
            // Splits on a multi-character separator, matched one char at a time, with
            // separatorCharOrdinal counting how much of it has been read. The flag roles differ
            // from the char overloads here: hasEscaperToken means the item opened with the
            // escaper, and inEscaping means a possibly closing escaper is pending. Returns null,
            // not an empty array, when no item is produced, including for null or empty input.
            if (null == separator) throw new System.ArgumentNullException(@"separator");
            // A letter cannot serve as escaper; any other char is accepted, even one that also
            // occurs in separator.
            if (char.IsLetter(escaper)) throw new System.ArgumentException(@"escaper");

            var result = new System.Collections.Generic.List<string>();
            var data = new StringBuilder();

            var firstItemEmpty = false;
            var hasMetEscapedData = false;
            var inEscaping = false;
            var hasEscaperToken = false;

            var currentChar = '\0';
            var charOrdinal = 0;
            var separatorCharOrdinal = 0;
            var dataItemCharOrdinal = 0;
            var inputLength = (null != input ? input.Length : 0);
            var separatorLength = separator.Length;
            var isEscaper = false;

            for (; dataItemCharOrdinal < inputLength; dataItemCharOrdinal++)
            {
                currentChar = input[dataItemCharOrdinal];
                isEscaper = currentChar.Equals(escaper);

                // An escaper takes part in separator matching only when a partial match is already
                // under way; otherwise it goes to the escaping logic below.
                if (0 < separatorCharOrdinal || (!isEscaper))
                {
                    // separatorCharOrdinal is the index of the next separator char expected; a
                    // mismatch after a partial match flushes the matched prefix as data.
                    if (!currentChar.Equals(separator[separatorCharOrdinal]))
                    {
                        if (0 < separatorCharOrdinal)
                        {
                            if (inEscaping)
                            {
                                // A pending escaper not followed by the whole separator was
                                // literal, so it is written before the flushed prefix.
                                data.Append(escaper);
                                inEscaping = false;
                            }
                            data.Append(separator.Substring(0, separatorCharOrdinal));
                            // Restarts matching from the current char; if some of the separator
                            // matches here, the char is already counted and must not also be
                            // appended as data.
                            separatorCharOrdinal = GetSeparatorIndex(input, dataItemCharOrdinal, separator);
                            if (0 < separatorCharOrdinal) continue;
                        }
                    }
                    else if (!((separatorCharOrdinal = separatorCharOrdinal + 1) < separatorLength))
                    {
                        // Splits only outside a quoted item, or when the quoted item's closing
                        // escaper is pending right before the separator.
                        if ((!hasEscaperToken || inEscaping))
                        {
                            // Quoted items keep their inner whitespace; neither the opening
                            // escaper nor the pending closing one was ever appended.
                            result.Add(hasEscaperToken ? data.ToString() : data.ToString().Trim());

                            data.Length = 0;

                            separatorCharOrdinal = 0;
                            charOrdinal = 0;
                            hasMetEscapedData = false;
                            hasEscaperToken = false;
                            inEscaping = false;
                            // Set after each split and cleared by the next item's first char, so a
                            // separator at the very end still yields a trailing empty item.
                            firstItemEmpty = true;

                            continue;
                        }
                        else
                        {
                            // We've met a separator-like token within an escaped context - just flag it and proceed with the next iteration...
                            if (1 < separatorCharOrdinal) data.Append(separator.Substring(0, separatorCharOrdinal - 1));

                            separatorCharOrdinal = GetSeparatorIndex(input, dataItemCharOrdinal, separator);
                            if (0 < separatorCharOrdinal) continue;
                        }
                    }
                    else
                    {
                        // A partly matched separator is held back until it either completes or
                        // fails, and is written as data only then.
                        continue;
                    }
                }

                // Backslashes matter only inside a quoted item: the first is held back and a
                // second appends one, so two backslashes read as one.
                if (checkForBackslash && hasEscaperToken && currentChar.Equals('\\'))
                {
                    // We've met a backslash within an escaped context - it could be a marker of an escaped token (in other words a token which after been escaped is represented by it's escaper).
                    hasMetEscapedData = !hasMetEscapedData;
                    if (!hasMetEscapedData) data.Append(currentChar);
                }
                else
                {
                    if (!isEscaper)
                    {
                        // A lone escaper followed by ordinary data was literal, not a closing one;
                        // it is written and the item stays quoted.
                        if (inEscaping)
                        {
                            data.Append(escaper);
                            inEscaping = false;
                        }
                        else if (hasMetEscapedData)
                        {
                            data.Append('\\');
                            hasMetEscapedData = false;
                        }
                        
                        data.Append(currentChar);
                    }
                    else
                    {
                        if (0 < charOrdinal)
                        {
                            // Outside a quote, or right after a held backslash, the escaper is
                            // plain data.
                            if (!hasEscaperToken || hasMetEscapedData)
                            {
                                data.Append(currentChar);
                                hasMetEscapedData = false;
                            }
                            else
                            {
                                // Inside a quote the first escaper goes pending and a second
                                // writes one, so a doubled escaper collapses to one.
                                if (inEscaping) data.Append(currentChar);
                                inEscaping = !inEscaping;
                            }
                        }
                        else
                        {
                            // Only an escaper as the item's very first char opens a quote; leading
                            // whitespace is counted here, so a space before the escaper leaves the
                            // item unquoted.
                            hasEscaperToken = true;
                        }
                    }
                    // Held backslashes never reach this line, so they do not count as the item's
                    // first char.
                    if (charOrdinal++ == 0) firstItemEmpty = false;
                }
            }

            // A separator prefix cut off by the end of input is data.
            if (0 < separatorCharOrdinal) data.Append(separator.Substring(0, separatorCharOrdinal));
            // A quote still open at the end, with no closing escaper pending, is undone: the
            // leading escaper is put back and the item is trimmed as unquoted.
            if (hasEscaperToken && !inEscaping)
            {
                // If we could not meet enclosing escaper within a data item we have anticipated the item should be escaped with, restore the leading escaper and treat the item as unescaped...
                data.Insert(0, escaper);
                hasEscaperToken = false;
            }
            if (firstItemEmpty || 0 < data.Length) result.Add(hasEscaperToken ? data.ToString() : data.ToString().Trim());

            return (0 < result.Count ? result.ToArray() : null);
        }

        /// <summary>
        /// Escapes this data using the specified escaper.
        /// </summary>
        /// <param name="data">The data to be escaped.</param>
        /// <param name="escaper">The escaper to be used for escaping data with.</param>
        /// <returns></returns>
        public static string Escape(this string data, char escaper)
        {
            return Escape(data, null, escaper);
        }

        /// <summary>
        /// Escapes this data using the specified escaper by means of back slashing.
        /// </summary>
        /// <param name="data">The data to be escaped by means of back slashing.</param>
        /// <param name="escaper">The escaper to be used for escaping data with.</param>
        /// <returns></returns>
        public static string EscapeViaBackslash(this string data, char escaper)
        {
            return EscapeViaBackslash(data, null, escaper);
        }

        /// <summary>
        /// Escapes this data, containing the specified separator, using the specified escaper.
        /// </summary>
        /// <param name="data">The data to be escaped.</param>
        /// <param name="separator">The separator to be seek for.</param>
        /// <param name="escaper">The escaper to be used for escaping data with.</param>
        /// <returns></returns>
        public static string Escape(this string data, char separator, char escaper)
        {
            return Escape(data, (new string(separator, 1)), escaper);
        }

        /// <summary>
        /// Escapes this data, containing the specified separator, using the specified escaper by means of back slashing.
        /// </summary>
        /// <param name="data">The data to be escaped by means of back slashing.</param>
        /// <param name="separator">The separator to be seek for.</param>
        /// <param name="escaper">The escaper to be used for escaping data with.</param>
        /// <returns></returns>
        public static string EscapeViaBackslash(this string data, char separator, char escaper)
        {
            return EscapeViaBackslash(data, (new string(separator, 1)), escaper);
        }
        
        /// <summary>
        /// Escapes this data, containing the specified separator, using the specified escaper.
        /// </summary>
        /// <param name="data">The data to be escaped.</param>
        /// <param name="separator">The separator to be seek for.</param>
        /// <param name="escaper">The escaper to be used for escaping data with.</param>
        /// <returns></returns>
        public static string Escape(this string data, string separator, char escaper)
        {
            // Wraps only when data contains separator (ordinal match) or no separator is given;
            // otherwise data is returned unchanged. Null data gives two escapers when no separator
            // is given, and null otherwise.
            string result = data;

            var checkForSeparator = !string.IsNullOrEmpty(separator);
            if (null != data)
            {
                if (!checkForSeparator || -1 < data.IndexOf(separator, System.StringComparison.Ordinal))
                {
                    // Inner escapers are doubled so Unescape can restore them: a"b becomes "a""b";
                    // text without escapers is only wrapped.
                    if (-1 == data.IndexOf(escaper)) result = string.Format(CultureInfo.InvariantCulture, "{0}{1}{0}", escaper, data);
                    else result = string.Format(CultureInfo.InvariantCulture, "{0}{1}{0}", escaper, data.Replace(new string(escaper, 1), new string(escaper, 2)));
                }
            }
            else if (!checkForSeparator)
            {
                // It's an empty string actually - a zero/null length string
                result = new string(escaper, 2);
            }

            return result;
        }

        /// <summary>
        /// Escapes this data, containing the specified separator, using the specified escaper by means of back slashing.
        /// </summary>
        /// <param name="data">The data to be escaped by means of back slashing.</param>
        /// <param name="separator">The separator to be seek for.</param>
        /// <param name="escaper">The escaper to be used for escaping data with.</param>
        /// <returns></returns>
        public static string EscapeViaBackslash(this string data, string separator, char escaper)
        {
            // Wraps only when data contains separator (ordinal match) or no separator is given;
            // otherwise data is returned unchanged. Null data gives two escapers when no separator
            // is given, and null otherwise.
            string result = data;

            var checkForSeparator = !string.IsNullOrEmpty(separator);
            if (null != data)
            {
                if (!checkForSeparator || -1 < data.IndexOf(separator, System.StringComparison.Ordinal))
                {
                    // An odd run of trailing backslashes would make Split read the closing escaper
                    // as escaped, so one more is added: a\ becomes a\\ before wrapping.
                    if(HasUnescapedTrailingBackslash(data)) data += '\\';

                    // Inner escapers become backslash-escaper, so a"b with escaper '"' becomes
                    // "a\"b".
                    if (-1 == data.IndexOf(escaper)) result = string.Format(CultureInfo.InvariantCulture, "{0}{1}{0}", escaper, data);
                    else result = string.Format(CultureInfo.InvariantCulture, "{0}{1}{0}", escaper, data.Replace(new string(escaper, 1), @"\" + escaper));
                }
            }
            else if (!checkForSeparator)
            {
                // It's an empty string actually - a zero/null length string
                result = new string(escaper, 2);
            }

            return result;
        }

       
        public static bool HasUnescapedTrailingBackslash(this string data)
        {
            bool result = false;
            // Null or empty gives false. The pattern captures the whole trailing run of
            // backslashes, and an odd length means the last one has no partner: three trailing
            // backslashes give true, two give false.
            if (!string.IsNullOrEmpty(data))
            {
                var matcher = RegexTrailingBackSlashes.Match(data);
                result = matcher.Success && (matcher.Groups[1].Length % 2) == 1;
            }
            return result;
        }

        /// <summary>
        /// Un-escapes this data if it begins <b>and</b> ends with our escape tokens. In the contrary, 
        /// the original data is returned. This is about double escape tokens.
        /// </summary>
        /// <param name="data">The data to be un-escaped.</param>
        /// <param name="escaper">The escaper to be used for un-escaping data with.</param>
        /// <returns></returns>
        public static string Unescape(this string data, char escaper)
        {
            string result = (null != data ? data : default(string));
            var dataLength = (null != data ? data.Length : 0);
            // Needs at least two chars with the escaper at both ends; otherwise data is returned
            // as is, including null and a lone escaper.
            if (1 < dataLength && result[0].Equals(escaper) && result[dataLength - 1].Equals(escaper))
            {
                // Doubled escapers collapse: "a""b" gives a"b, and exactly two escapers give an
                // empty string.
                if (dataLength > 2) result = result.Substring(1, dataLength - 2).Replace(new string(escaper, 2), new string(escaper, 1));
                else result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Un-escapes this data via backslash if it begins <b>and</b> ends with our escape tokens. In the contrary, 
        /// the original data is returned. This is about backslashing escape tokens.
        /// </summary>
        /// <param name="data">The data to be un-escaped via backslash.</param>
        /// <param name="escaper">The escaper to be used for un-escaping data with.</param>
        /// <returns></returns>
        public static string UnescapeViaBackslash(this string data, char escaper)
        {
            string result = (null != data ? data : default(string));
            var dataLength = (null != data ? data.Length : 0);
            if (1 < dataLength && result[0].Equals(escaper) && result[dataLength - 1].Equals(escaper))
            {
                // Only backslash-escaper pairs are reduced and other backslashes stay: "a\"b"
                // gives a"b.
                if (dataLength > 2) result = result.Substring(1, dataLength - 2).Replace(@"\" + escaper, new string(escaper, 1));
                else result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Un-escapes this data using the specified two escapers, if it begins <i>and</i> ends with any of them.
        /// </summary>
        /// <param name="data">The data to be un-escaped.</param>
        /// <param name="escaper1">The first escaper to be used for un-escaping data with.</param>
        /// <param name="escaper2">The second escaper to be used for un-escaping data with.</param>
        /// <returns></returns>
        public static string Unescape(this string data, char escaper1, char escaper2)
        {
            string result = (null != data ? data : default(string));
            var dataLength = (null != data ? data.Length : 0);
            if (1 < dataLength)
            {
                // escaper1 is tried first; mixed ends such as "x' leave data unchanged.
                if (result[0].Equals(escaper1) && result[dataLength - 1].Equals(escaper1))
                {
                    if (dataLength > 2) result = result.Substring(1, dataLength - 2).Replace(new string(escaper1, 2), new string(escaper1, 1));
                    else result = string.Empty;
                }
                else if (result[0].Equals(escaper2) && result[dataLength - 1].Equals(escaper2))
                {
                    if (dataLength > 2) result = result.Substring(1, dataLength - 2).Replace(new string(escaper2, 2), new string(escaper2, 1));
                    else result = string.Empty;
                }
            }
            return result;
        }

        /// <summary>
        /// Un-escapes this data using the specified two escapers via back slashing, if it begins <i>and</i> ends with any of them.
        /// </summary>
        /// <param name="data">The data to be un-escaped via backslashing.</param>
        /// <param name="escaper1">The first escaper to be used for un-escaping data with.</param>
        /// <param name="escaper2">The second escaper to be used for un-escaping data with.</param>
        /// <returns></returns>
        public static string UnescapeViaBackslash(this string data, char escaper1, char escaper2)
        {
            string result = (null != data ? data : default(string));
            var dataLength = (null != data ? data.Length : 0);
            if (1 < dataLength)
            {
                // escaper1 is tried first; mixed ends such as "x' leave data unchanged.
                if (result[0].Equals(escaper1) && result[dataLength - 1].Equals(escaper1))
                {
                    if (dataLength > 2) result = result.Substring(1, dataLength - 2).Replace(@"\" + escaper1, new string(escaper1, 1));
                    else result = string.Empty;
                }
                else if (result[0].Equals(escaper2) && result[dataLength - 1].Equals(escaper2))
                {
                    if (dataLength > 2) result = result.Substring(1, dataLength - 2).Replace(@"\" + escaper2, new string(escaper2, 1));
                    else result = string.Empty;
                }
            }
            return result;
        }

        public static string TrimQuotes(this string input)
        {
            // input must not be null. At most one double quote is removed at each end,
            // independently, so "ab gives ab.
            var length = input.Length;
            if (length is 0) return input;

            var start = 0;
            var end = length;

            // Quotation boundaries
            if (input[0] == '"') start++;
            // With length 1 a leading quote has already moved start, so end must not move as well;
            // a lone " yields an empty string.
            if (length > 1 && input.Last() == '"') end--;

            // No quotes found
            if (start == 0 && end == length) return input;

            return input.Substring(start, (end - start));
        }

        /// <summary>
        /// Trims the specified source.
        /// </summary>
        /// <param name="source">An instance of a character sequence.</param>
        /// <param name="value">An instance of character string to be trimmed off the last from the specified source with.</param>
        /// <returns></returns>
        public static string TrimEnd(this string source, string value)
        {
            // The default comparison is culture-sensitive InvariantCulture, not ordinal.
            return TrimEnd(source, value, System.StringComparison.InvariantCulture);
        }

        /// <summary>
        /// Trims the specified source with the specified <paramref name="value"/> towards the ending part, taking into consideration the specified <paramref name="stringComparison"/>.
        /// </summary>
        /// <param name="source">An instance of a character sequence.</param>
        /// <param name="value">An instance of character string to be trimmed off the last from the specified source with.</param>
        /// <param name="stringComparison">One of the enumeration values that specifies the rules for the search.</param>
        /// <returns></returns>
        public static string TrimEnd(this string source, string value, System.StringComparison stringComparison)
        {
            // A null or empty value returns source unchanged. Only one occurrence is removed: abab
            // trimmed by ab gives ab.
            if (string.IsNullOrEmpty(value) || !source.EndsWith(value, stringComparison)) return source;

            return source.Remove(source.LastIndexOf(value, stringComparison));
        }

        private static int GetSeparatorIndex(string input
            , int currentIndex
            , string separator)
        {
            // Returns how many leading separator chars match the separatorLength - 1 chars ending
            // at currentIndex (fewer near the start of input), or 0 on any mismatch. For separator
            // "::=" and input "a::" at index 2 it checks "::" and returns 2. A one-char separator
            // always yields 0.
            var separatorCharOrdinal = 0;
            var separatorLength = separator.Length;
            if (1 < separatorLength)
            {
                // The window starts separatorLength - 2 chars before currentIndex and ends at it,
                // clamped at 0.
                var checkForIndex = System.Math.Max(0, (currentIndex - (separatorLength - 2)));
                for (int separatorIdx = checkForIndex; !(separatorIdx > currentIndex); separatorIdx++)
                {
                    if (input[separatorIdx].Equals(separator[separatorCharOrdinal]))
                    {
                        separatorCharOrdinal++;
                    }
                    else
                    {
                        separatorCharOrdinal = 0;
                        break;
                    }
                }
            }
            return separatorCharOrdinal;
        }
    }
}
