/*
 * Matches text against either a prepared regular expression or a plain pattern under bit flags,
 * and builds those expressions. PrepareRegex leaves the regex null when any of the exact,
 * contains, starts-with or ends-with flags is set, and lowercases the pattern if the match is
 * case-insensitive; otherwise it builds a regex. IsMatch uses the regex when one is given and
 * otherwise falls back to ordinal string comparison on the pattern, optionally rewriting the input
 * to replacement text. The remaining helpers build a regex that accepts each character or its
 * percent-escaped form, and rebuild a regex with a match timeout.
 */
using System;
using System.Text.RegularExpressions;
using System.Text;
using MivoRia.Common.Shared.SafeRegex;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Common.Core.Utility
{
    public static class RegularExpressionUtility
    {
        //! Supported match flags
        [Flags]
        public enum RegexFlags
        {
            None = 0x00,
            ExactMatch = 0x01,      // Regular Exact Match
            CaseInsensitive = 0x02, // Case Insensitive Match (Flag applies to all matches)
            Contains = 0x04,
            StartsWith = 0x08,
            EndsWith = 0x10,
        }

        public enum ReplacementFilterType
        {
            None = 0,            // By Default Use Regex Match Group if any
            UsePattern,          // Use predefined pattern for Replacement instead of regex Match Group
            UseGroup,            // Use specific Match Group for Replacement instead of complete string ("IsMatch += Checking Additional Condition")
        }

        /// <summary>
        /// A null flag set matches no flag.
        /// </summary>
        public static bool HasRegexFlag (int? flags, RegexFlags regexFlags) =>
            ((flags.HasValue) ? HasRegexFlag (flags.Value, regexFlags) : false);

        /// <summary>
        /// True when any bit of regexFlags is set in flags; for example, flags 0x06 tested for
        /// Contains (0x04) gives 4, so true.
        /// </summary>
        public static bool HasRegexFlag (int flags, RegexFlags regexFlags) => 
            (((int)regexFlags & flags) > 0);

        /// <summary>
        /// Any of these four flags means a plain string comparison is used instead of a regex.
        /// </summary>
        public static bool HasRegexFlagsNotRequiringUseOfRegex (RegexFlags regexFlags) => 
                (((int)regexFlags & ((int)RegexFlags.ExactMatch | 
                                     (int)RegexFlags.Contains |
                                     (int)RegexFlags.StartsWith |
                                     (int)RegexFlags.EndsWith)) > 0);

        /// <summary>
        /// Works on a local copy of data, so the caller gets only the result and never the
        /// replacement text.
        /// </summary>
        public static bool IsMatch (string data, Regex? regex, string? pattern, int? flags, ReplacementFilterType replacementFilterFlag = ReplacementFilterType.None) =>
            IsMatch (ref data, regex, pattern, flags, replacementFilterFlag);

        /// <summary>
        /// A supplied regex wins over the pattern; with neither, or with empty data, the result is
        /// false.
        /// </summary>
        public static bool IsMatch (ref string data, Regex? regex, string? pattern, int? flags, ReplacementFilterType replacementFilterFlag = ReplacementFilterType.None)
        {
            if (string.IsNullOrEmpty (data)) return false;

            bool isMatch = false;
            if (regex != null)
            {
                Match match = regex.Match (data);
                if (match.Success)
                {
                    isMatch = true;
                    // UsePattern swaps in the regex text; any other non-None value swaps in group
                    // 1, but only when the regex has a capture group, otherwise data is kept.
                    if (replacementFilterFlag != ReplacementFilterType.None)
                    {
                        if (replacementFilterFlag == ReplacementFilterType.UsePattern)
                            data = regex.ToString (); // Use Regex Match as it is as Replacment text used at time of display
                        else if (match.Groups.Count > 1) // Use specific Regex Match Group as Replacment text used at time of display
                            data = match.Groups[1].ToString ();
                    }
                }
            }
            else if (!string.IsNullOrEmpty (pattern))
            {
                bool notCaseSensitive = HasRegexFlag (flags, RegexFlags.CaseInsensitive);
                StringComparison comparisonType = ((notCaseSensitive) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
                // Flags are tested in the order Contains, StartsWith, EndsWith, and the first one
                // set decides; with none of them an equality test is used. For Contains only data
                // is lowercased here, while PrepareRegex lowercases the pattern when these flags
                // are set.
                if (HasRegexFlag (flags, RegexFlags.Contains))
                    isMatch = (notCaseSensitive ? data.ToLowerInvariant ().Contains (pattern) : data.Contains (pattern));
                else if (HasRegexFlag (flags, RegexFlags.StartsWith))
                    isMatch = data.StartsWith (pattern, comparisonType);
                else if (HasRegexFlag (flags, RegexFlags.EndsWith))
                    isMatch = data.EndsWith (pattern, comparisonType);
                else
                    isMatch = (string.Equals (pattern, data, comparisonType));

                if (isMatch && replacementFilterFlag == ReplacementFilterType.UsePattern)
                    data = pattern; // Use Pattern as it is as Replacment if any matching case found (no different from regex for replacement)
            }

            return isMatch;
        }

        /// <summary>
        /// Leaves regex null for an empty pattern or when a string-comparison flag is set; in that
        /// case a case-insensitive pattern is lowercased in place for IsMatch.
        /// </summary>
        public static void PrepareRegex (ref string regexPattern, int? flags, out Regex regex, bool enforceEndOfStringInRegex = false)
        {
            regex = null;
            if (string.IsNullOrEmpty (regexPattern)) return;

            RegexFlags regexFlags = (RegexFlags)flags.GetValueOrDefault ();
            bool notCaseSensitive = HasRegexFlag (flags, RegexFlags.CaseInsensitive);
            if (!HasRegexFlagsNotRequiringUseOfRegex (regexFlags))
            {
                string patternWithEndOfStringInRegex = regexPattern;
                // For example, "abc" becomes "abc$", while "abc$" stays as it is.
                if (enforceEndOfStringInRegex && !patternWithEndOfStringInRegex.EndsWith (@"$"))
                    patternWithEndOfStringInRegex += @"$";

                RegexOptions regexOption = RegexOptions.Compiled;
                if (notCaseSensitive)
                    regexOption |= RegexOptions.IgnoreCase;

                regex = StringUtility.OptimizeRegularExpression (patternWithEndOfStringInRegex, regexOption, false);
            }
            else if (notCaseSensitive)
                regexPattern = regexPattern.ToLowerInvariant ();
        }

        /// <summary>
        /// Each character up to 0xFF becomes a group that accepts either its escaped literal or its
        /// percent escape, so "a/" yields (a|%61)(/|%2F); higher characters are only escaped.
        /// </summary>
        public static Regex RegexForEveryEncodeCombination (string source) {
			StringBuilder regexStr = new StringBuilder ();
			foreach (var c in source) {
				if (c > 0xFF) regexStr.Append (System.Text.RegularExpressions.Regex.Escape (c.ToString ()));
				else regexStr.Append ('(').Append (System.Text.RegularExpressions.Regex.Escape (c.ToString ()))
				.Append ('|').Append (Uri.HexEscape (c)).Append (')');
			}
			var regex = new Regex (regexStr.ToString ());
			return regex;
		}

        public static Regex ApplyMatchTimeout (Regex regex, int matchTimeoutMsec)
        {
            if (regex == null)
                throw new ArgumentNullException (nameof (regex));

            if (matchTimeoutMsec < 1)
                throw new ArgumentOutOfRangeException (nameof (matchTimeoutMsec), "Timeout should be a positive number.");

            // Builds a new instance with the same pattern text and options plus the timeout; the
            // given regex is left unchanged.
            return new Regex (regex.ToString (), ((System.Text.RegularExpressions.Regex)regex).Options, TimeSpan.FromMilliseconds (matchTimeoutMsec));
        }
    }
}
