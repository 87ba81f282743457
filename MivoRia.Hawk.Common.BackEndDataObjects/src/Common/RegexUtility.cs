/*
 * Tests a string against either a compiled regex or a plain pattern, with bit flags choosing
 * between ordinal contains, starts-with, ends-with and exact comparison. PrepareRegex makes the
 * choice up front. If any of the four string-comparison flags is set, it leaves the regex null and
 * lowercases the pattern for case-insensitive matching; otherwise it builds a compiled regex.
 * IsMatch then uses the regex when it is non-null and falls back to the pattern and flags. A
 * replacement filter can rewrite the caller's data to the captured group or the pattern. The last
 * two helpers build a regex that also matches percent-encoded text and rebuild a regex with a
 * match timeout.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// This class should never be called directly.  Instead,
    /// use the ones in "MivoRia.Common.Core.Utility.Regular...".
    /// </summary>
    [Obsolete("Use \"MivoRia.Common.Core.Utility.RegularExpressionUtility\" instead.")]
    public static class RegexUtility
    {
        /// <summary>
        /// ***DO NOT USE DIRECTLY***
        /// </summary>
        [Obsolete("Use RegularExpressionUtility.HasRegexFlag instead.")]
        public static bool HasRegexFlag(int? regexFlags, AvailableRegexFlag flag)
        {
            // Null flags count as no flag set, so no flag is ever reported present.
            if (!regexFlags.HasValue)
            {
                return false;
            }
            // The flag enum is cast by value to the other utility's flag type.
            return RegularExpressionUtility.HasRegexFlag(regexFlags.Value, (RegularExpressionUtility.RegexFlags)flag);
        }


        [Obsolete("Use RegularExpressionUtility.HasRegexFlag instead.")]
        public static bool HasRegexFlag(int regexFlags, AvailableRegexFlag flag)
        {
            // True when any bit of flag is also set in regexFlags; for example, regexFlags 0x6 and
            // flag 0x2 give 0x2, which is greater than 0, so true. For a combined flag, one shared
            // bit is enough.
            return (0 < (regexFlags & (int)flag));
        }


        [Obsolete("Use RegularExpressionUtility.HasRegexFlagsNotRequiringUseOfRegex instead.")]
        public static bool HasRegexFlagsNotRequiringUseOfRegex(AvailableRegexFlag regexFlags)
        {
            // Any one of these four flags means the pattern is compared as plain text instead of
            // through a regex.
            return (0 < ((int)regexFlags & (int)(AvailableRegexFlag.StringRegexExact |
                                                 AvailableRegexFlag.StringRegexStartsWith |
                                                 AvailableRegexFlag.StringRegexEndsWith |
                                                 AvailableRegexFlag.StringRegexContains)));
        }


        [Obsolete("Use RegularExpressionUtility.HasRegexFlagsNotRequiringUseOfRegex instead.")]
        public static bool IsMatch
        (
            string data,
            Regex regex,
            string pattern,
            int? flags,
            AvailableReplacementFilterFlag replacementFilterFlag = AvailableReplacementFilterFlag.None
        )
        {
            // The data argument is a local copy passed by ref, so any rewrite made by the
            // replacement filter is not returned to the caller.
            return RegularExpressionUtility.IsMatch(ref data, regex, pattern, flags, (RegularExpressionUtility.ReplacementFilterType)replacementFilterFlag);
        }


        [Obsolete("Use RegularExpressionUtility.IsMatch instead.")]
        public static bool IsMatch
        (
            ref string data,
            Regex regex,
            string pattern,
            int? flags,
            AvailableReplacementFilterFlag replacementFilterFlag = AvailableReplacementFilterFlag.None
        )
        {
            // Null or empty data never matches, even against an empty pattern.
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }

            Boolean isMatch = false;

            // A non-null regex takes precedence; pattern and flags are then ignored.
            if (regex != null)
            {
                //If the match filter option is true, this code will rewrite data to be the matched regex group.
                //Does NOT work for any of the _StringRegex* flags
                if (replacementFilterFlag == AvailableReplacementFilterFlag.Full)
                {
                    // With Full, a successful match whose regex has a capture group replaces data
                    // with group 1. For example, "id=(\d+)" on "id=42" rewrites data to "42"; with
                    // no group, data is left unchanged.
                    Match m = regex.Match(data);
                    if (m.Success)
                    {
                        isMatch = true;
                        if (m.Groups.Count > 1)
                        {
                            data = m.Groups[1].ToString();
                        }
                    }
                }
                else
                {
                    if (regex.IsMatch(data))
                    {
                        isMatch = true;

                        // PartialRegexPattern rewrites data to the regex's pattern text.
                        if (replacementFilterFlag == AvailableReplacementFilterFlag.PartialRegexPattern)
                        {
                            data = regex.ToString();
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(pattern))
            {
                // This is the plain-text path, reached when PrepareRegex left the regex null.
                int myRegexFlags = flags ?? 0x0;
                Boolean makeDataLowerInvariant = HasRegexFlag(myRegexFlags, AvailableRegexFlag.CaseInsensitive);

                StringComparison compareType =
                    makeDataLowerInvariant
                        ? StringComparison.OrdinalIgnoreCase
                        : StringComparison.Ordinal;

                // Checks run in the order contains, starts-with, ends-with, with exact equality as
                // the fallback even when no string flag is set. Contains lowercases only data, so
                // it relies on the pattern already being lower case, as PrepareRegex makes it.
                if (HasRegexFlag(myRegexFlags, AvailableRegexFlag.StringRegexContains))
                {
                    isMatch =
                        makeDataLowerInvariant
                            ? data.ToLowerInvariant().Contains(pattern)
                            : data.Contains(pattern);
                }
                else if (HasRegexFlag(myRegexFlags, AvailableRegexFlag.StringRegexStartsWith))
                {
                    isMatch = data.StartsWith(pattern, compareType);
                }
                else if (HasRegexFlag(myRegexFlags, AvailableRegexFlag.StringRegexEndsWith))
                {
                    isMatch = data.EndsWith(pattern, compareType);
                }
                else
                {
                    isMatch = pattern.Equals(data, compareType);
                }

                if (isMatch)
                {
                    // As in the regex branch, data becomes the pattern that matched.
                    if (replacementFilterFlag == AvailableReplacementFilterFlag.PartialRegexPattern)
                    {
                        data = pattern;
                    }
                }
            }
            return isMatch;
        }


        [Obsolete("Use RegularExpressionUtility.PrepareRegex instead.")]
        public static void PrepareRegex
        (
            ref string regexPattern,
            int? flags,
            out Regex regex,
            bool enforceEndOfStringInRegex = false
        )
        {
            // Setting regex to null first means the early return still satisfies the out parameter
            // and signals the plain-text path to IsMatch.
            regex = null;

            if (string.IsNullOrEmpty(regexPattern))
            {
                return;
            }

            int myRegexFlags = flags ?? 0x0;
            Boolean isPatternCaseInsensitive = HasRegexFlag(myRegexFlags, AvailableRegexFlag.CaseInsensitive);

            // A regex is compiled only when none of the four string-comparison flags is set.
            if (!RegularExpressionUtility.HasRegexFlagsNotRequiringUseOfRegex((RegularExpressionUtility.RegexFlags)myRegexFlags))
            {
                string adjustedPattern = regexPattern;
                if (enforceEndOfStringInRegex)
                {
                    // For example, "abc" becomes "abc$", while "abc$" is left as it is.
                    if (!adjustedPattern.EndsWith("$"))
                    {
                        adjustedPattern += "$";

                    }
                }

                RegexOptions compilationFlags = RegexOptions.Compiled;

                //The case insensitive flag can just be specified here
                if (isPatternCaseInsensitive)
                {
                    compilationFlags |= RegexOptions.IgnoreCase;
                }

                regex = StringUtility.OptimizeRegularExpression(adjustedPattern, compilationFlags, false);
            }
            else
            {
                // Lowercasing here lets IsMatch's contains branch, which lowercases only the data,
                // compare lower case with lower case.
                if (isPatternCaseInsensitive)
                {
                    regexPattern = regexPattern.ToLowerInvariant();
                }
            }
        }


        /// <summary>
        /// ***DO NOT USE DIRECTLY***
        /// </summary>
        [Obsolete("Use RegularExpressionUtility.RegexForEveryEncodeCombination instead.")]
        public static Regex RegexForEveryEncodeCombination(string source)
        {
            var sb = new StringBuilder();
            foreach (var c in source)
            {
                // Each character matches either itself or its percent-encoded form, e.g. "a"
                // becomes (a|%61), so every mix of encoded and plain characters matches. A character
                // above 255 has no single-byte escape and matches only itself.
                sb.Append(c > 255 ? System.Text.RegularExpressions.Regex.Escape(c.ToString()) : "(" + System.Text.RegularExpressions.Regex.Escape(c.ToString()) + "|" + Uri.HexEscape(c) + ")");
            }
            // The result is built with neither options nor a timeout; ApplyMatchTimeout can
            // rebuild it with one.
            return new Regex(sb.ToString());
        }


        [Obsolete("Use RegularExpressionUtility.ApplyMatchTimeout instead.")]
        public static Regex ApplyMatchTimeout(Regex regex, int matchTimeoutMsec)
        {
            if (regex == null)
            {
                throw new ArgumentNullException("regex");
            }

            // Zero and negative timeouts are rejected before any regex is built.
            if (matchTimeoutMsec <= 0)
            {
                throw new ArgumentOutOfRangeException("matchTimeoutMsec", "Timeout should be a positive number.");
            }

            // A new instance is built from the pattern text and options; the regex that was passed
            // in is returned to no one and keeps its own settings.
            return new Regex(regex.ToString(), regex.Options, TimeSpan.FromMilliseconds(matchTimeoutMsec));
        }
    }
}
