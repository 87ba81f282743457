using System;
using System.Text;
using System.Text.RegularExpressions;

namespace MivoRia.Common.Core.Utility
{
  /// <summary>
  /// This class provides features for generically helping out with regular expression parsing, searching, etc.
  /// </summary>
  public static class RegularExpressionUtility
  {
    /// <summary>
    /// This represents flags special behavioral flags used in the application.
    /// </summary>
    [Flags]
    public enum RegexFlags
    {
      /// <summary>
      /// Nothing is specified, no special case.
      /// </summary>
      None = 0,
      /// <summary>
      /// The regular expression search is an exact match.
      /// </summary>
      ExactMatch = 0x0001,
      /// <summary>
      /// The search is case insenstitive.
      /// </summary>
      CaseInsensitive = 0x0002,
      /// <summary>
      /// The search is for any matching string of which contains the pattern.
      /// </summary>
      Contains = 0x0004,
      /// <summary>
      /// The search is for a pattern that strings must start with.
      /// </summary>
      StartsWith = 0x0008,
      /// <summary>
      /// The search is for a pattern that strings must end with.
      /// </summary>
      EndsWith = 0x0010,
      /// <summary>
      /// The pattern is plain text, not a regular expression.
      /// </summary>
      Literal = 0x0020,
      /// <summary>
      /// This has the same bit as CaseInsensitive, so HasRegexFlag cannot tell the two names apart.
      /// </summary>
      IgnoreCase = CaseInsensitive, // spelling used by callers
    }
    /// <summary>
    /// This represents the various filters that can be performed on a replacement.  This is used for replacing a field's value when there was more than one value returned from a regular expression match.  We want to control replacing the correct value (or pattern) in the string data that was returned in a regular expression match.
    /// </summary>
    public enum ReplacementFilterType
    {
      /// <summary>
      /// Nothing is filtered, which means all data returned from the regular expression match can be used for replacement.
      /// </summary>
      None,
      /// <summary>
      /// The pattern is used when there was a match from the regular expression, otherwise wildcard match.
      /// </summary>
      UsePattern,
      /// <summary>
      /// Use group 1 or if not available use the whole match.
      /// </summary>
      UseGroup,
    }

    /// <summary>
    /// Checks if the provided flags contains the specified regex flag from the list in <see cref="RegexFlags"/>.
    /// </summary>
    /// <param name="flags">The flag to check in for <paramref name="regexFlags"/>.</param>
    /// <param name="regexFlags">The flag to find in <paramref name="flags"/>.</param>
    /// <returns>True if the regex flag was found, false otherwise.</returns>
    public static bool HasRegexFlag(int? flags, RegexFlags regexFlags) { return flags.HasValue && HasRegexFlag(flags.Value, regexFlags); }
    /// <summary>
    /// Checks if the provided flags contains the specified regex flag from the list in <see cref="RegexFlags"/>.
    /// </summary>
    /// <param name="flags">The flag to check in for <paramref name="regexFlags"/>.</param>
    /// <param name="regexFlags">The flag to find in <paramref name="flags"/>.</param>
    /// <returns>True if the regex flag was found, false otherwise.</returns>
    public static bool HasRegexFlag(int flags, RegexFlags regexFlags) { return (regexFlags & (RegexFlags)flags) > 0; }
    /// <summary>
    /// Convenience method to see if there are any flags that do not require using <see cref="Regex"/> class or extra code to check.
    /// </summary>
    /// <param name="regexFlags">The flags to check.</param>
    /// <returns>True if there were flags that do not require using <see cref="Regex"/> class or extra code to check.</returns>
    public static bool HasRegexFlagsNotRequiringUseOfRegex(RegexFlags regexFlags) { return (regexFlags & (RegexFlags.ExactMatch | RegexFlags.Contains | RegexFlags.StartsWith | RegexFlags.EndsWith)) > 0; }
    /// <summary>
    /// Performs a match against the input string, either with the regular expression or, when there is none, with the pattern according to the flags.
    /// </summary>
    /// <param name="data">The data being evaluated in this method.</param>
    /// <param name="regex">The regular expression to use for evaluating <paramref name="data"/> against.</param>
    /// <param name="pattern">The pattern used when no regular expression is given.</param>
    /// <param name="flags">The flags to specify how to perform this match.  If this parameter is not specified, then no flags are specified and the search is assumed to perform a case sensitive exact match.</param>
    /// <param name="replacementFilterFlag">When a replacement is performed, this indicates what type of data to use for said replacement, such as the pattern instead of what was returned from the regular expression match.</param>
    /// <returns>Returns true if there was a match, otherwise false is returned.</returns>
    public static bool IsMatch(string data, Regex regex, string pattern, int? flags, ReplacementFilterType replacementFilterFlag = ReplacementFilterType.None) { return IsMatch(ref data, regex, pattern, flags, replacementFilterFlag); }
    /// <summary>
    /// Performs a match against the input string, either with the regular expression or, when there is none, with the pattern according to the flags.
    /// </summary>
    /// <param name="data">The data being evaluated in this method.  Sometimes the data can be changed, which can then impact the caller.</param>
    /// <param name="regex">The regular expression to use for evaluating <paramref name="data"/> against.</param>
    /// <param name="pattern">The pattern used when no regular expression is given.</param>
    /// <param name="flags">The flags to specify how to perform this match.  If this parameter is not specified, then no flags are specified and the search is assumed to perform a case sensitive exact match.</param>
    /// <param name="replacementFilterFlag">When a replacement is performed, this indicates what type of data to use for said replacement, such as the pattern instead of what was returned from the regular expression match.</param>
    /// <returns>Returns true if there was a match, otherwise false is returned.</returns>
    public static bool IsMatch(ref string data, Regex regex, string pattern, int? flags, ReplacementFilterType replacementFilterFlag = ReplacementFilterType.None)
    {
      // If there is no data to search through, then no match will happen.
      if (string.IsNullOrEmpty(data)) return false;

      // This stays false when there is neither a regex nor a pattern.
      var result = false;

      // If there is a RegEx then we use that as the primary surgical tool to search.
      if (regex != null)
      {
        // Match on the pattern against the data.
        var match = regex.Match(data);

        // If successfull, perform the proper replacement type.
        if (match.Success)
        {
          // Remember we found a match.
          result = true;

          // Determine if we do not allow the standard replacement/default behavior.
          if (replacementFilterFlag != ReplacementFilterType.None)
          {
            // UsePattern replaces data with the regex text, including any "$" added by
            // PrepareRegex. Any other filter takes group 1 when it exists and otherwise leaves
            // data as the input.
            if (replacementFilterFlag == ReplacementFilterType.UsePattern) data = regex.ToString();
            else if (match.Groups.Count > 1) data = match.Groups[1].ToString();
          }
        }
      }
      // No RegEx, but we have the raw pattern, perform simple match.
      else if (!string.IsNullOrEmpty(pattern))
      {
        // Null flags become 0, which gives a case-sensitive exact match.
        var flags2 = flags.GetValueOrDefault();
        var caseInsensitive = HasRegexFlag(flags2, RegexFlags.CaseInsensitive);
        var comparisonType = caseInsensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        // Check for contains match.
        if (HasRegexFlag(flags2, RegexFlags.Contains))
        {
          // Only data is lowered here. The pattern must already be lowered, which PrepareRegex
          // does when CaseInsensitive is set.
          result = caseInsensitive ? data.ToLowerInvariant().Contains(pattern) : data.Contains(pattern);
        }
        // Check for starts with match.
        else if (HasRegexFlag(flags2, RegexFlags.StartsWith))
        {
          result = data.StartsWith(pattern, comparisonType);
        }
        // Check for ends with match.
        else if (HasRegexFlag(flags2, RegexFlags.EndsWith))
        {
          result = data.EndsWith(pattern, comparisonType);
        }
        // Else do a full match.
        else
        {
          result = string.Equals(pattern, data, comparisonType);
        }

        // Without a regex, only UsePattern changes data. UseGroup has no effect on this path.
        if (result && replacementFilterFlag == ReplacementFilterType.UsePattern) data = pattern;
      }

      return result;
    }
    /// <summary>
    /// This method prepares the pattern for matching.  When the flags allow matching without a regular expression, the pattern is only lowered for case insensitive matching; otherwise a regular expression is built from the pattern.
    /// </summary>
    /// <param name="regexPattern">The pattern to prepare.</param>
    /// <param name="flags">The flags to specify how to perform this match.  If this parameter is not specified, then no flags are specified and the search is assumed to perform a case sensitive exact match.</param>
    /// <param name="regex">The output of the regular expression.  This can be null if the parameters aren't going to be used for proper matching against regular expressions, since we can sometimes optimize to non-regex code.</param>
    /// <param name="enforceEndOfStringInRegex">If true, the regular expression is made to match up to the end of the string by appending "$" when the pattern doesn't already end with it.</param>
    public static void PrepareRegex(ref string regexPattern, int? flags, out Regex regex, bool enforceEndOfStringInRegex = false)
    {
      // If there is no regular expression pattern, don't convert.
      regex = null;
      // When the pattern is null or empty, regex stays null and IsMatch then finds no match.
      if (string.IsNullOrEmpty(regexPattern)) return;
      var flags2 = flags.GetValueOrDefault();
      var caseInsensitive = HasRegexFlag(flags2, RegexFlags.CaseInsensitive);
      // Only ExactMatch, Contains, StartsWith and EndsWith skip building a regex. For example,
      // flags 0x0006 (CaseInsensitive|Contains) lower the pattern and leave regex null.
      if (HasRegexFlagsNotRequiringUseOfRegex((RegexFlags)flags2))
      {
        if (caseInsensitive)
        {
          regexPattern = regexPattern.ToLowerInvariant();
        }
      }
      else if (!HasRegexFlagsNotRequiringUseOfRegex((RegexFlags)flags2))
      {
        var pattern = regexPattern;
        // The anchor is added only to the compiled pattern. regexPattern itself is left unchanged.
        if (enforceEndOfStringInRegex && !pattern.EndsWith("$")) pattern += "$";

        var regexOptions = RegexOptions.Compiled;
        if (caseInsensitive) regexOptions |= RegexOptions.IgnoreCase;
        regex = StringUtility.OptimizeRegularExpression(pattern, regexOptions);
      }
    }
    /// <summary>
    /// As PrepareRegex above, building the time-limited regular expression of MivoRia.Common.Shared.SafeRegex.
    /// </summary>
    public static void PrepareRegex(ref string regexPattern, int? flags, out MivoRia.Common.Shared.SafeRegex.Regex regex, bool enforceEndOfStringInRegex = false)
    {
      PrepareRegex(ref regexPattern, flags, out Regex plain, enforceEndOfStringInRegex);
      // Pattern, options (including Compiled) and timeout are carried over from the plain Regex. A
      // null plain Regex gives a null result.
      regex = plain == null ? null : new MivoRia.Common.Shared.SafeRegex.Regex(plain.ToString(), plain.Options, plain.MatchTimeout);
    }
    /// <summary>
    /// This method generates a regular expression that can match any combination of the supplied string and it's HTTP corrected encoding.  For example:  'a&amp;b' could be 'a%26b' or 'a&amp;b'.  This method could generate a large amount of regular expression matching characters based on the size of the input string.
    /// </summary>
    /// <param name="source">The input string to convert into a regular expression that can match to any combination of uppercase HTTP encoding.</param>
    /// <returns>Returns the regular expression representing all possible combinations of regular expression that can match the input string.</returns>
    public static Regex RegexForEveryEncodeCombination(string source)
    {
      // For example, "a&" gives "(a|%61)(&|%26)". Uri.HexEscape writes uppercase hex.
      var sb = new StringBuilder();
      // Loop through the string given to us.
      foreach (var ch in source)
      {
        // Go according to what combination is allowed.
        if (ch > 255) sb.Append(Regex.Escape(ch.ToString()));
        else sb.Append('(').Append(Regex.Escape(ch.ToString())).Append('|').Append(Uri.HexEscape(ch)).Append(')');
      }
      // Characters above 255 are only escaped, because Uri.HexEscape throws for them.
      var regex = new Regex(sb.ToString());
      return regex;
    }
    /// <summary>
    /// Applies a max matching timeout value to the regular expression.  This causes the regular expression to immediately terminate and not continue to evaluate.
    /// </summary>
    /// <param name="regex">The regular expression to apply the regular expression matching timeout.</param>
    /// <param name="matchTimeoutMsec">The maximum number of milliseconds to allow the regular expression engine to run for being aggressive.</param>
    /// <returns></returns>
    public static Regex ApplyMatchTimeout(Regex regex, int matchTimeoutMsec)
    {
      if (regex == null) throw new ArgumentNullException("regex");
      if (matchTimeoutMsec < 1) throw new ArgumentOutOfRangeException("matchTimeoutMsec", "Timeout should be a positive number.");
      // A Regex's timeout cannot be changed, so a new instance is returned and the original is
      // left untouched.
      return new Regex(regex.ToString(), regex.Options, TimeSpan.FromMilliseconds(matchTimeoutMsec));
    }
  }
}
