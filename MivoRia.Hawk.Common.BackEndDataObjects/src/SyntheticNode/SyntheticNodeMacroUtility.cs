/*
 * Expands macro placeholders in synthetic-test scripts into concrete text such as dates, random
 * values, location facts, credentials, URL parts and rotating list entries. ComposeData builds a
 * MacroData holding one run's context and passes its HandleMacro callback to
 * StringUtility.ComposeMacroData. HandleMacro resolves the keyword through a lowercase lookup
 * table filled in the static constructor, expands the macro's parameters recursively, then
 * dispatches on the keyword in MacroData.ConvertMacroKeywordToData. Time macros turn offset
 * expressions into a date through GetDateRangeOffset and print it through FormatTime. Every date
 * they pick is stored in a numbered reference dictionary that later Ref(n) expressions read, so
 * the order of macros matters. SequentialListDictionary adds a populate pass followed by rotating
 * passes over the same script.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using SafeRegex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// All fields are static and only read after the static constructor runs. Two objects are owned
    /// by callers and changed here: the time-format reference dictionary, which gains one entry per
    /// resolved time macro, and the sequential-list dictionary, which gains entries in a populate
    /// pass.
    /// </summary>
    public static class SyntheticNodeMacroUtility
    {
        #region Constructor

        /// <summary>
        /// Builds the four parsing regexes and both keyword lookup tables once, before any member
        /// runs. Every parsing and lookup path below relies on these static fields being non-null.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        [SuppressMessage("Microsoft.Performance", "CA1810")]
        static SyntheticNodeMacroUtility()
        {
            // Example: DateTime(YYYY-MM-DD hh:mm:ss.xxx) <used with day only in that case>
            RegexTimeFormatByDateTime = new SafeRegex(@"^datetime\s*\((.+)\)$", RegexOptions.IgnoreCase | RegexOptions.Compiled, "/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Common/BackEndDataObjects/SyntheticNode/SyntheticNodeMacroUtility.cs", "RegexTimeFormatByDateTime", 645);

            // Examples: Sub(dd 01), Add(mi 30) or Offset (day 31)
            RegexTimeFormatOffsetParameter = new SafeRegex(@"^(add|sub|offset)\s*\(\s*([a-z]+)\s*(\d+)\s*\)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled, "/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Common/BackEndDataObjects/SyntheticNode/SyntheticNodeMacroUtility.cs", "RegexTimeFormatOffsetParameter", 646);

            // Examples: -30, + 5.2
            RegexTimeFormatPostRefParameters = new SafeRegex(@"^([+-])\s*(\d+\.?\d*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled, "/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Common/BackEndDataObjects/SyntheticNode/SyntheticNodeMacroUtility.cs", "RegexTimeFormatPostRefParameters", 647);

            // Example: Ref(01) or you can have a ref within a ref: Ref(01).Ref(02)
            RegexTimeFormatRefParameter = new SafeRegex(@"^ref\s*\(\s*(\d+)\s*\)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled, "/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Common/BackEndDataObjects/SyntheticNode/SyntheticNodeMacroUtility.cs", "RegexTimeFormatRefParameter", 648);

            // Dictionary Macro Keywords
            var arrayMacroKeywords = Enum.GetValues(typeof(MacroKeyword));
            // Keys are lowercase enum names, so keyword lookup through TryCreate is
            // case-insensitive for callers.
            _dictionaryMacroKeywords = new Dictionary<string, MacroKeyword>(1 + arrayMacroKeywords.Length);
            // The indexer is used instead of Add, so two enum members that print the same name
            // overwrite each other and do not throw during type initialisation.
            foreach (MacroKeyword macroKeyword in arrayMacroKeywords)
                _dictionaryMacroKeywords[macroKeyword.ToString().ToLowerInvariant()] = macroKeyword;

            // Dictionary Macro Keyword Time Formats
            arrayMacroKeywords = Enum.GetValues(typeof(MacroKeywordTimeFormat));
            // Filled the same way as the keyword table: keyed by the lowercase enum name, with
            // capacity set to the member count plus one.
            _dictionaryMacroKeywordsTimeFormat = new Dictionary<string, MacroKeywordTimeFormat>(1 + arrayMacroKeywords.Length);
            foreach (MacroKeywordTimeFormat macroKeywordTimeFormat in arrayMacroKeywords)
                _dictionaryMacroKeywordsTimeFormat[macroKeywordTimeFormat.ToString().ToLowerInvariant()] = macroKeywordTimeFormat;
        }

        #endregion Constructor

        #region Public Methods (Data/Routines)

        /// <summary>
        /// Fallback bounds for RandomInt, used when its parameters are not exactly two different
        /// numbers.
        /// </summary>
        public const int RandomDefaultMax = 999999999;
        public const int RandomDefaultMin = 100000001;

        #endregion Public Methods (Data/Routines)

        #region Public Methods (Utility)

        /// <summary>
        /// Maps a keyword name, in any letter case, to its enum value. HandleMacro uses a false
        /// result to treat the macro as one this class does not expand, and then leaves it alone.
        /// </summary>
        public static bool TryCreate(string keyword, out MacroKeyword macroKeyword)
        {
            // A null keyword throws here rather than returning false.
            return _dictionaryMacroKeywords.TryGetValue(keyword.ToLowerInvariant(), out macroKeyword);
        }

        /// <summary>
        /// Each entry is trimmed before parsing, so " 12 " becomes 12. For {"5", "x", null, "7"}
        /// the result is {5, 7}. A null array throws in the foreach, because only the entries are
        /// checked for null.
        /// </summary>
        public static int[] ConvertParametersToIntegers(string[] parameters)
        {
            var list = new List<int>();

            foreach (string parameter in parameters)
                if (parameter != null)
                {
                    int val;
                    if (int.TryParse(parameter.Trim(), out val))
                        list.Add(val);
                }

            // Unparsable or null entries are skipped silently; when nothing parses the result is
            // null, not an empty array, and callers test for null.
            return 0 >= list.Count ? null : list.ToArray();
        }

        /// <summary>
        /// Long-valued version of the integer parser, used by RandomInt so bounds beyond the int
        /// range are accepted. It follows the same rules: trim, skip what does not parse, and
        /// return null when nothing parses.
        /// </summary>
        public static long[] ConvertParametersToLongs(string[] parameters)
        {
            var list = new List<long>();

            foreach (string parameter in parameters)
                if (parameter != null)
                {
                    long val;
                    if (long.TryParse(parameter.Trim(), out val))
                        list.Add(val);
                }

            return 0 >= list.Count ? null : list.ToArray();
        }

        /// <summary>
        /// RandomString, the round-robin keywords and the credential lookup call this before
        /// indexing, so a null entry gives an empty string instead of a null result. A null array
        /// throws when Length is read.
        /// </summary>
        public static string[] FilterStringParameters(string[] parameters)
        {
            var list = new List<string>();

            for (int i = 0, iLength = parameters.Length; i < iLength; i++)
                list.Add(parameters[i] ?? string.Empty);

            // Null entries become empty strings so indexes still line up with the original
            // positions; only a zero-length input gives null.
            return 0 >= list.Count ? null : list.ToArray();
        }

        /// <summary>
        /// Without a reference dictionary, any Ref(n) expression finds nothing and leaves utcNow
        /// unchanged.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031")]
        public static DateTime GetDateRangeOffset(DateTime utcNow, string parameter)
        {
            return GetDateRangeOffset(utcNow, parameter, null);
        }

        /// <summary>
        /// Turns a range expression into a date and accepts three forms. A plain number is days
        /// from utcNow, or an absolute date from 2000 up. Ref(n) takes a stored date with an
        /// optional trailing day adjustment. A chain of Add/Sub/Offset steps is joined by '.' and
        /// may end in a day adjustment. Example: "Sub(d 1).Offset(hd 0)" at 10:45 on the 5th
        /// subtracts a day, then sets the hour to 0, giving 00:45 on the 4th.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031")]
        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public static DateTime GetDateRangeOffset(DateTime utcNow, string parameter, IDictionary<int, DateTime> dictionaryTimeFormatReferences)
        {
            // result starts at utcNow and is replaced only by steps that succeed, so a failing
            // step keeps the value of the step before it.
            var result = utcNow;

            double offset;
            string type;
            string operationValue;
            // Holds the text left after a Ref or after the last chain step. Only this remainder is
            // tested for a trailing signed day adjustment.
            string refText = null;

            // Trimming first means " -3 " is read as the number -3 and not sent to the pattern
            // parsing.
            parameter = parameter != null ? parameter.Trim() : string.Empty;

            // Null, empty or whitespace-only parameters return utcNow unchanged. Every failure
            // path below also leaves result at its last good value, because exceptions from
            // out-of-range dates are swallowed.
            if (!string.IsNullOrEmpty(parameter))
                // Example: 11 -- 11 days from now.
                if (double.TryParse(parameter, out offset) && -2000 <= offset)
                    try
                    {
                        // Values of 2000 or more are parsed as an absolute date string instead of
                        // a day count, so "2000" and above cannot mean "days from now"; values
                        // below -2000 skip this branch entirely and fall through to the
                        // Ref/Add/Sub/Offset parsing, which will not match a plain number, so
                        // utcNow is returned.
                        if (2000 <= offset)
                            result = DateTimeUtility.ConvertStringToDateTimeUtc(parameter, true);
                        else
                            result = utcNow.AddDays(offset);
                    }
                    catch (Exception) { }
                else
                {
                    int operationCount;
                    // The Ref pattern is tried first. A parameter that starts with Ref(n)
                    // therefore never enters the Add/Sub/Offset loop, even if steps follow it.
                    Match match = RegexTimeFormatRefParameter.Match(parameter);

                    // A Ref(n) prefix and the Add/Sub/Offset chain are exclusive: after a Ref only
                    // one trailing "+/-days" adjustment is applied, never an Add/Sub/Offset step.
                    // An unknown reference number leaves result at utcNow and refText null, so any
                    // trailing text is then ignored.
                    if (match.Success)
                    {
                        int reference;
                        DateTime referenceDateTime;

                        // Example: with reference 0 stored as the 10th, "Ref(0)-2" matches number
                        // 0 and remainder "-2", and the post adjustment then moves the result back
                        // to the 8th.
                        if (int.TryParse(match.Groups[1].ToString(), out reference) && dictionaryTimeFormatReferences != null &&
                            dictionaryTimeFormatReferences.TryGetValue(reference, out referenceDateTime))
                        {
                            result = referenceDateTime;
                            refText = match.Groups[2].ToString().Trim();
                        }
                    }
                    else
                        while (true)
                        {
                            // Each pass matches one step at the front of parameter and then
                            // re-matches what is left. The loop stops when the remainder is empty,
                            // does not start with '.', or is not another step.
                            match = RegexTimeFormatOffsetParameter.Match(parameter);
                            if (!match.Success)
                                break;

                            // The operation name is lowercased, so "ADD", "Add" and "add" behave
                            // alike.
                            type = match.Groups[1].ToString().ToLowerInvariant();
                            // The unit code keeps its original case, and HandleOffset and
                            // HandleAddSubtract compare against lowercase codes only. "Add(MI 5)"
                            // matches the pattern because it ignores case, but it leaves the date
                            // unchanged.
                            operationValue = match.Groups[2].ToString();

                            // Example: Sub(dd 01).AddDay(2)
                            if (int.TryParse(match.Groups[3].ToString(), out operationCount))
                                try
                                {
                                    // An unknown operation name cannot reach this switch, because
                                    // the pattern only matches add, sub or offset. An exception
                                    // from a date out of range is swallowed, so that step is
                                    // skipped while the chain goes on.
                                    switch (type)
                                    {
                                        case "offset":
                                            result = HandleOffset(result, operationValue, operationCount);
                                            break;
                                        case "add":
                                            result = HandleAddSubtract(result, operationValue, operationCount, true);
                                            break;
                                        case "sub":
                                            result = HandleAddSubtract(result, operationValue, operationCount, false);
                                            break;
                                    }
                                }
                                catch (Exception) { }

                            // Group 4 is everything after the closing parenthesis; it is trimmed
                            // so ". Add(h 1)" chains the same as ".Add(h 1)".
                            refText = match.Groups[4].ToString().Trim();
                            if (0 >= refText.Length)
                                break;
                            else if (!refText[0].Equals('.'))
                                break;
                            else
                            {
                                // Drops the joining '.' and trims, so the next pass sees
                                // "Offset(hd 0)" and not ".Offset(hd 0)".
                                parameter = refText.Substring(1).Trim();
                                // Kept without the '.' so a remainder that is not another step is
                                // applied in the post-adjustment below.
                                refText = parameter;
                            }
                        }

                    // For a trailing ".-30" or ".+5.2" the leading '.' must already be gone or the
                    // post-ref pattern, anchored on a sign, will not match. After a Ref the raw
                    // remainder still carries the '.', so only a bare "-30" style remainder
                    // matches there.
                    if (!string.IsNullOrEmpty(refText))
                    {
                        // Example: .-30, .+30 or. + 5.2
                        match = RegexTimeFormatPostRefParameters.Match(refText);
                        // Example: "Add(h 2).-0.5" adds two hours. The remainder "-0.5" is not
                        // another step, so the loop ends, and this match then moves the result
                        // back half a day, a net ten hours back.
                        if (match.Success && double.TryParse(match.Groups[2].ToString(), out offset))
                        {
                            // The pattern only captures unsigned digits; the sign group decides
                            // direction, so "-2.5" moves result back two and a half days.
                            if (match.Groups[1].ToString().Equals("-"))
                                offset = -offset;

                            // AddDays throws when the result would pass DateTime.MinValue or
                            // MaxValue; that adjustment is then dropped and the earlier result is
                            // returned.
                            try
                            {
                                result = result.AddDays(offset);
                            }
                            catch (Exception) { }
                        }
                    }
                }

            return result;
        }

        #endregion Public Methods (Utility)

        #region Public Methods (Macro Resolution)

        /// <summary>
        /// Form used for a test run, with no sequential-list dictionary, the populate flag set and
        /// no child URL. allowUserNamePasswordOnly defaults to false, which selects the full
        /// keyword set but turns off the credential keywords, so those stay unexpanded.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public static string ComposeData(string data, DateTime utcNow, SyntheticNodeTest test, short syntheticLocationId, bool? allowUserNamePasswordOnly = false, bool applyUrlEncode = true, bool allowIfSwitch = false)
        {
            return ComposeData(data, utcNow, test, syntheticLocationId, null, true, null, allowUserNamePasswordOnly, applyUrlEncode, allowIfSwitch);
        }

        [SuppressMessage("Microsoft.Design", "CA1054")]
        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public static string ComposeData(string data, string childUrl)
        {
            // Resolves macros without any test context. utcNow is null, so timestamp keywords give
            // empty text, and location id 0 makes the location keywords that check for a positive
            // id give empty text. The child URL feeds the HelperUrl keywords.
            return ComposeData(data, null, null, 0, null, false, childUrl, false, true);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public static string ComposeData(string data, DateTime utcNow, SyntheticNodeTest test, short syntheticLocationId,
            SequentialListDictionary sequentialListDictionary, bool populateSequentialListDictionary)
        {
            // Form used for the sequential-list passes. The caller's dictionary and populate flag
            // choose between registering lists and rotating through them. Credentials stay
            // unexpanded because allowUserNamePasswordOnly is false.
            return ComposeData(data, utcNow, test, syntheticLocationId, sequentialListDictionary, populateSequentialListDictionary, null, false, true);
        }

        [SuppressMessage("Microsoft.Design", "CA1054")]
        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public static string ComposeData(string data, DateTime? utcNow, SyntheticNodeTest test, short syntheticLocationId,
            SequentialListDictionary sequentialListDictionary, bool populateSequentialListDictionary, string childUrl, bool? allowUserNamePasswordOnly, bool applyUrlEncode, bool allowIfSwitch = false)
        {
            // A fresh MacroData starts with a null reference dictionary, so Ref numbering starts
            // at 0 for each composed string. Within that string, every time macro shares the one
            // dictionary held by this instance.
            MacroData macroData = new MacroData(utcNow, test, syntheticLocationId, sequentialListDictionary, populateSequentialListDictionary, childUrl, allowUserNamePasswordOnly, applyUrlEncode, null, allowIfSwitch);
            // Parameters of each macro are expanded first in HandleMacro, so nested macros resolve
            // inside out.
            return StringUtility.ComposeMacroData(data, macroData.HandleMacro);
        }

        /// <summary>
        /// Chooses how the custom scanner prints values (padded, trimmed or on the UTC clock) and
        /// whether a two-parameter time macro reads its date as a range. None, Format and Trim are
        /// aliases of the first three values.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034")]
        public enum TimeType { Time = 0, TimeFormat, TimeTrim, UtcTime, None = Time, Format = TimeFormat, Trim = TimeTrim }

        /// <summary>
        /// One-off expansion with a throw-away MacroData. The status flag is dropped, so a keyword
        /// that cannot be expanded here, such as a credential keyword, just yields an empty string.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public static string ConvertMacroKeywordToData(MacroKeyword macroKeyword, DateTime utcNow, SyntheticNodeTest test, short syntheticLocationId, string[] parameters)
        {
            bool status = true;
            MacroData macroData = new MacroData(utcNow, test, syntheticLocationId, null, true, null, false, true, null, false);
            return macroData.ConvertMacroKeywordToData(macroKeyword.ToString(), macroKeyword, parameters, ref status);
        }

        /// <summary>
        /// Same as the form above, but threads the reference dictionary in and out so Ref numbering
        /// carries on across separate calls.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1045")]
        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public static string ConvertMacroKeywordToData(MacroKeyword macroKeyword, DateTime utcNow, SyntheticNodeTest test, short syntheticLocationId, string[] parameters, ref IDictionary<int, DateTime> dictionaryTimeFormatReferences)
        {
            bool status = true;
            MacroData macroData = new MacroData(utcNow, test, syntheticLocationId, null, true, null, false, true, dictionaryTimeFormatReferences, false);
            string result = macroData.ConvertMacroKeywordToData(macroKeyword.ToString(), macroKeyword, parameters, ref status);
            // The instance may have created the dictionary, so it is handed back to let later
            // calls keep numbering the references.
            dictionaryTimeFormatReferences = macroData.DicitonaryTimeFormatReferences;
            return result;
        }

        /// <summary>
        /// One-off expansion that can register or rotate a sequential list through the given
        /// dictionary. Credential keywords still give empty text, because allowUserNamePasswordOnly
        /// is passed as false.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public static string ConvertMacroKeywordToData(MacroKeyword macroKeyword, DateTime utcNow, SyntheticNodeTest test, short syntheticLocationId, string[] parameters, SequentialListDictionary sequentialListDictionary, bool populateSequentialListDictionary)
        {
            bool status = true;
            MacroData macroData = new MacroData(utcNow, test, syntheticLocationId, sequentialListDictionary, populateSequentialListDictionary, null, false, true, null, false);
            return macroData.ConvertMacroKeywordToData(macroKeyword.ToString(), macroKeyword, parameters, ref status);
        }

        /// <summary>
        /// Exposes every option and reports through status whether the keyword was expanded. status
        /// should come in as true, because the dispatch only ever clears it.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1045")]
        [SuppressMessage("Microsoft.Design", "CA1054")]
        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public static string ConvertMacroKeywordToData(string keyword, MacroKeyword macroKeyword, DateTime? utcNow, SyntheticNodeTest test, short syntheticLocationId,
            string[] parameters, SequentialListDictionary sequentialListDictionary, bool populateSequentialListDictionary, string childUrl,
            ref IDictionary<int, DateTime> dictionaryTimeFormatReferences, bool? allowUserNamePasswordOnly, bool applyUrlEncode, ref bool status, bool allowIfSwitch = false)
        {
            MacroData macroData = new MacroData(utcNow, test, syntheticLocationId, sequentialListDictionary, populateSequentialListDictionary, childUrl, allowUserNamePasswordOnly, applyUrlEncode, dictionaryTimeFormatReferences, allowIfSwitch);
            string result = macroData.ConvertMacroKeywordToData(keyword, macroKeyword, parameters, ref status);
            dictionaryTimeFormatReferences = macroData.DicitonaryTimeFormatReferences;
            return result;
        }

        /// <summary>
        /// Parameters are a format, an optional first date expression and an optional second one.
        /// The chosen date is stored as the next reference and then formatted. Example:
        /// ("dd.mm.yyyy", "-1") under TimeType.Time on 5 March 2024 gives "04.03.2024" and stores 4
        /// March as the next reference.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1045")]
        public static string ConvertMacroKeywordTimeFormatToData(DateTime utcNow, string[] parameters, TimeType timeType, ref IDictionary<int, DateTime> dictionaryTimeFormatReferences)
        {
            int length = parameters != null ? parameters.Length : 0;

            // An empty parameter list returns before anything is recorded, so the reference
            // numbering does not advance for it.
            if (0 == length)
                return string.Empty;

            // Only the first parameter is trimmed here; the range parameters are trimmed inside
            // GetDateRangeOffset.
            string parameterFormat = parameters[0].Trim();

            // A blank format also returns empty text without recording a reference.
            if (string.IsNullOrEmpty(parameterFormat))
                return string.Empty;

            // With only a format and no date parameter, utcNow itself is stored and formatted.
            DateTime dateMin = utcNow;

            if (length > 1)
            {
                DateTime dateRangeMin = GetDateRangeOffset(utcNow, parameters[1], dictionaryTimeFormatReferences);
                // With two parameters, TimeFormat treats parameter 1 as a range start and utcNow
                // as the end, picking a random moment between them; the other time types use
                // parameter 1 as a fixed date. A third parameter always makes it a range. Example:
                // ("yyyy-mm-dd", "-10") under TimeFormat picks a random day in the last ten days.
                if (timeType == TimeType.TimeFormat || length > 2)
                {
                    // A third parameter gives the range end. Without one, TimeFormat ends the
                    // range at utcNow.
                    DateTime dateRangeMax = length > 2 ? GetDateRangeOffset(utcNow, parameters[2], dictionaryTimeFormatReferences) : utcNow;

                    // The bounds are passed by reference so they can be put in order before the
                    // span is taken, keeping the random offset non-negative.
                    DateTimeUtility.VerifyDateRange(ref dateRangeMin, ref dateRangeMax);

                    // The span is measured after VerifyDateRange has had the chance to order the
                    // two bounds.
                    TimeSpan span = dateRangeMax - dateRangeMin;

                    // A zero span is handled apart so the random draw is not asked for a range of
                    // width zero.
                    if (!span.Equals(TimeSpan.Zero))
                        dateMin = dateRangeMin.AddDays(RandomizeUtility.RandomDouble(0, span.TotalDays));
                    else
                        dateMin = dateRangeMin;
                }
                else
                    dateMin = dateRangeMin;
            }

            // Created here when the caller passed none. Callers that pass it by ref get the new
            // dictionary back and can keep numbering from it.
            if (dictionaryTimeFormatReferences == null)
                dictionaryTimeFormatReferences = new Dictionary<int, DateTime>();

            // References are numbered 0, 1, 2 ... in call order, keyed by the current count, so
            // the first time macro in a script is Ref(0), the next Ref(1). This only holds while
            // callers add entries solely through here; removing one would make the next key
            // overwrite an existing entry.
            dictionaryTimeFormatReferences[dictionaryTimeFormatReferences.Count] = dateMin;

            // TimeType only changes the output on the custom format path. A DateTime(...) format
            // ignores it.
            return FormatTime(parameterFormat, dateMin, timeType);
        }

        /// <summary>
        /// DateTime.MinValue is treated as no timestamp and gives an empty string. With no
        /// parameters, the timestamp is printed in the given DateTimeUtility format. Otherwise the
        /// first parameter is used as a FormatTime format with TimeType.Time.
        /// </summary>
        public static string HandleDateTime(DateTime timestamp, string[] parameters, DateTimeUtility.Format format = DateTimeUtility.Format.MsTime)
        {
            var time = string.Empty;

            if (!timestamp.Equals(DateTime.MinValue))
            {
                int length = parameters != null ? parameters.Length : 0;
                if (0 == length)
                    time = DateTimeUtility.GetString(timestamp, format);
                else
                    time = FormatTime(parameters[0], timestamp);
            }

            return time;
        }

        /// <summary>
        /// Example: "DateTime(yyyy-MM-dd)" is formatted by .NET, where MM is month and mm is
        /// minute. "yyyy-mm-dd" goes through the custom scanner, where mm is month and minutes are
        /// written mi.
        /// </summary>
        public static string FormatTime(string format, DateTime timestamp, TimeType timeType = TimeType.Time)
        {
            string result;
            // A format wrapped as DateTime(...) is handed to the .NET format engine with the
            // invariant culture; anything else goes through the custom token scanner, where only
            // the custom path honours TimeType.
            Match match = RegexTimeFormatByDateTime.Match(format);

            if (!match.Success)
                result = FormatTimeViaCustom(timestamp, format, timeType);
            else
            {
                // Only the text inside DateTime( ) is kept, trimmed, so "DateTime( HH:mm )"
                // formats with "HH:mm".
                format = match.Groups[1].ToString().Trim();
                result = FormatTimeViaDateTime(timestamp, format);
            }
            return result;
        }

        /// <summary>
        /// The invariant culture makes month names, day names and digits come out the same whatever
        /// the thread's culture is.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031")]
        public static string FormatTimeViaDateTime(DateTime timestamp, string format)
        {
            string time = string.Empty;

            try
            {
                format = TextFile.UnescapeString(format, '\"');
                // An invalid .NET format string throws and the catch returns an empty string
                // rather than failing the whole macro expansion.
                time = timestamp.ToString(format, CultureInfo.InvariantCulture);
            }
            catch (Exception) { }

            return time;
        }

        /// <summary>
        /// Tokens are dd (day), mm (month), yy or yyyy (year), hh (hour on the 24-hour clock,
        /// because DateTime.Hour runs 0 to 23), mi (minute), ss (second) and msc (millisecond).
        /// Everything else is copied. Example: "hh:mi:ss" at 09:05:07 gives "09:05:07", and
        /// TimeTrim gives "9:5:7".
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public static string FormatTimeViaCustom(DateTime timestamp, string format, TimeType timeType)
        {
            string formatOriginal = TextFile.UnescapeString(format, '\"');
            // Tokens are matched on a lowercase copy so "YYYY" and "yyyy" behave alike, while
            // literal characters are copied from the original so their case survives.
            format = formatOriginal.ToLowerInvariant();

            StringBuilder sb = new StringBuilder();

            char ch;
            // formatOriginal[j - 1] indexes the original string using positions in the lowercase
            // copy. This works because ToLowerInvariant maps each character on its own and keeps
            // the length.
            int formatLength = format.Length;

            int i = 0, j = 0;

            // Trim mode prints every field with plain {0}, so none of them are zero-padded.
            bool trim = timeType == TimeType.TimeTrim;

            // UtcTime prints the UTC clock: a Local time is converted, any other is taken as UTC.
            if (timeType == TimeType.UtcTime)
                timestamp = timestamp.Kind == DateTimeKind.Local ? timestamp.ToUniversalTime() : DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);

            // Scanner rule: after reading one character, j marks the position just past it. If no
            // token consumed further characters, i still equals j and that single original
            // character is emitted literally. So in "dd/mm" the '/' is copied, and a lone 'd' is
            // copied rather than printing the day.
            while (i < formatLength)
            {
                ch = format[i++];
                j = i;

                switch (ch)
                {
                    case 'd':
                        if (i < formatLength && format[i].Equals('d'))
                        {
                            // In trim mode leading zeros are dropped, so the 3rd prints "3"
                            // instead of "03".
                            sb.AppendFormat(CultureInfo.InvariantCulture, (trim ? "{0}" : "{0:d2}"), timestamp.Day);
                            i++;
                        }
                        break;

                    // Uses the 24-hour hour, so 2 pm prints "14", or "14" in trim mode too,
                    // because only values below 10 lose a digit.
                    case 'h':
                        if (i < formatLength && format[i].Equals('h'))
                        {
                            sb.AppendFormat(CultureInfo.InvariantCulture, (trim ? "{0}" : "{0:d2}"), timestamp.Hour);
                            i++;
                        }
                        break;

                    // The character after 'm' decides the token: 'm' is month, 'i' is minute, and
                    // 's' followed by 'c' is millisecond. Any other next character leaves i
                    // unchanged, so the 'm' is copied as a literal.
                    case 'm':
                        if (i < formatLength)
                            switch (format[i])
                            {
                                case 'm':
                                    sb.AppendFormat(CultureInfo.InvariantCulture, (trim ? "{0}" : "{0:d2}"), timestamp.Month);
                                    i++;
                                    break;

                                // "mi" is minutes and "mm" is month; "msc" is milliseconds. A bare
                                // "ms" without the trailing 'c' prints only the literal 'm', and
                                // the 's' is then read as the next token.
                                case 'i':
                                    sb.AppendFormat(CultureInfo.InvariantCulture, (trim ? "{0}" : "{0:d2}"), timestamp.Minute);
                                    i++;
                                    break;

                                case 's':
                                    if (i + 1 < formatLength && format[i + 1].Equals('c'))
                                    {
                                        // Milliseconds pad to three digits, so 7 ms prints "007",
                                        // or "7" in trim mode.
                                        sb.AppendFormat(CultureInfo.InvariantCulture, (trim ? "{0}" : "{0:d3}"), timestamp.Millisecond);
                                        i += 2;
                                    }
                                    break;
                            }
                        break;

                    // A lone 's' is copied literally, and the 's' of a bare "ms" reaches here as
                    // the next token.
                    case 's':
                        if (i < formatLength && format[i].Equals('s'))
                        {
                            sb.AppendFormat(CultureInfo.InvariantCulture, (trim ? "{0}" : "{0:d2}"), timestamp.Second);
                            i++;
                        }
                        break;

                    case 'y':
                        // "yyyy" prints the four-digit year and "yy" the last two digits, e.g.
                        // 2024 gives "24". In trim mode "yy" for 2005 prints "5", not "05".
                        if (i + 2 < formatLength && i == format.IndexOf("yyy", i, StringComparison.OrdinalIgnoreCase))
                        {
                            sb.AppendFormat(CultureInfo.InvariantCulture, (trim ? "{0}" : "{0:d4}"), timestamp.Year);
                            i += 3;
                        }
                        else if (i < formatLength && format[i].Equals('y'))
                        {
                            sb.AppendFormat(CultureInfo.InvariantCulture, (trim ? "{0}" : "{0:d2}"), timestamp.Year % 100);
                            i++;
                        }
                        break;
                }

                if (i == j)
                    sb.Append(formatOriginal[j - 1]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Formats a duration with the same scanner design as FormatTimeViaCustom, but with
        /// duration tokens. Here "ms" alone means milliseconds. Example: 90.25 seconds with
        /// "mi:ss.ms" gives "01:30.250", and "st" gives "90". trim only affects the padded
        /// component tokens.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public static string FormatTimeSpanViaCustom(TimeSpan span, string format, bool trim = false)
        {
            string formatOriginal = TextFile.UnescapeString(format, '\"');
            format = formatOriginal.ToLowerInvariant();

            StringBuilder sb = new StringBuilder();

            char ch;
            int formatLength = format.Length;

            int i = 0, j = 0;

            // Same literal-copy rule as the date scanner. Tokens here: "dd" whole days (never
            // padded), "hh"/"mi"/"ss"/"ms" for the component parts, and "ht"/"mit"/"st"/"mst" for
            // totals floored to whole units. For 1 day 2 hours, "hh" gives "02" and "ht" gives
            // "26".
            while (i < formatLength)
            {
                ch = format[i++];
                j = i;

                switch (ch)
                {
                    case 'd':
                        if (i < formatLength && format[i].Equals('d'))
                        {
                            i++;
                            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", span.Days);
                        }
                        break;

                    case 'h':
                        if (i < formatLength)
                            switch (format[i])
                            {
                                case 'h':
                                    i++;
                                    sb.AppendFormat(CultureInfo.InvariantCulture, (trim ? "{0}" : "{0:d2}"), span.Hours);
                                    break;

                                // "ht" prints the whole duration in hours rounded down, so 1 day
                                // 2.5 hours gives 26.
                                case 't':
                                    i++;
                                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", (long)Math.Floor(span.TotalHours));
                                    break;
                            }
                        break;

                    case 'm':
                        if (i < formatLength)
                            switch (format[i])
                            {
                                case 'i':
                                    // The 'i' is consumed before peeking for 't', so "mi" alone
                                    // still prints padded minutes and "mit" prints total minutes.
                                    i++;
                                    if (i < formatLength && format[i].Equals('t'))
                                    {
                                        i++;
                                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", (long)Math.Floor(span.TotalMinutes));
                                    }
                                    else
                                        sb.AppendFormat(CultureInfo.InvariantCulture, (trim ? "{0}" : "{0:d2}"), span.Minutes);
                                    break;

                                // The 's' is consumed before peeking for 't', so "ms" prints the
                                // three-digit millisecond part and "mst" prints the total
                                // milliseconds rounded down.
                                case 's':
                                    i++;
                                    if (i < formatLength && format[i].Equals('t'))
                                    {
                                        i++;
                                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", (long)Math.Floor(span.TotalMilliseconds));
                                    }
                                    else
                                        sb.AppendFormat(CultureInfo.InvariantCulture, (trim ? "{0}" : "{0:d3}"), span.Milliseconds);
                                    break;
                            }
                        break;

                    // "ss" is the seconds part (0 to 59) and "st" is the total seconds. A lone 's'
                    // followed by anything else is copied literally.
                    case 's':
                        if (i < formatLength)
                            switch (format[i])
                            {
                                case 's':
                                    i++;
                                    sb.AppendFormat(CultureInfo.InvariantCulture, (trim ? "{0}" : "{0:d2}"), span.Seconds);
                                    break;

                                case 't':
                                    i++;
                                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", (long)Math.Floor(span.TotalSeconds));
                                    break;
                            }
                        break;
                }

                if (i == j)
                    sb.Append(formatOriginal[j - 1]);
            }

            return sb.ToString();
        }

        #endregion Public Methods (Macro Resolution)

        #region Public Methods (Sequential List Dictionary)

        /// <summary>
        /// Wraps one list of values together with a read position. SequentialListDictionary keeps
        /// one per distinct list, so repeated expansions walk through the values in order.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034")]
        public class SequentialListData
        {
            /// <summary>
            /// The next position to return. It can point past the end after Data is replaced with a
            /// shorter array, and Rotate wraps it back to 0.
            /// </summary>
            int _index = 0;
            string[] _data;

            [SuppressMessage("Microsoft.Performance", "CA1819")]
            public string[] Data
            {
                get { return _data; }
                // Replacing the array keeps the current position. Rotation then continues from the
                // same index when it is still in range, and restarts at 0 otherwise.
                set
                {
                    if (value == null)
                        throw new ArgumentException("The 'Data' value must not be null.");

                    _data = value;
                }
            }

            /// <summary>
            /// The array is stored by reference, not copied, so changes the caller makes to its
            /// elements show up in later rotations.
            /// </summary>
            public SequentialListData(string[] data)
            {
                if (data == null)
                    throw new ArgumentNullException("data");

                _data = data;
            }

            /// <summary>
            /// Cycles through the values endlessly: for {"a","b"}, successive calls return a, b, a,
            /// b. The index is reset lazily, so replacing Data with a shorter array is still safe
            /// on the next call. Calling this on an empty array throws.
            /// </summary>
            public string Rotate()
            {
                if (_index >= _data.Length)
                    _index = 0;

                // Post-increment returns the current value and moves to the next one in a single
                // step.
                return _data[_index++];
            }
        }

        /// <summary>
        /// Maps a list's joined text to its rotation state. A single instance carries the lists
        /// from a populate pass into the later passes that read values from them.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034")]
        [SuppressMessage("Microsoft.Naming", "CA1711")]
        public class SequentialListDictionary : ICloneable
        {
            /// <summary>
            /// Keys use the default string comparer, which is ordinal and case-sensitive, so lists
            /// that differ only in letter case rotate separately.
            /// </summary>
            Dictionary<string, SequentialListData> _dictionary = new Dictionary<string, SequentialListData>();

            /// <summary>
            /// Number of distinct lists registered so far.
            /// </summary>
            public int Count
            {
                get { return _dictionary.Count; }
            }

            public SequentialListDictionary()
            {
                /* Do nothing. */
            }

            /// <summary>
            /// Copies share the same value arrays but start with fresh rotation positions at index
            /// 0.
            /// </summary>
            public SequentialListDictionary(SequentialListDictionary copyFrom)
            {
                // copyFrom must be non-null. Every key is copied together with a new rotation
                // wrapper around the same value array.
                foreach (var pair in copyFrom._dictionary)
                    _dictionary.Add(pair.Key, new SequentialListData(pair.Value.Data));
            }

            /// <summary>
            /// Rebuilds the macro text for key K as "${SequentialList(K)}", with the enum name
            /// printed by its ToString. The output can therefore be parsed again as the same macro
            /// in a later pass.
            /// </summary>
            public static string GetSequentialListCommand(string key)
            {
                return string.Format(
                        CultureInfo.InvariantCulture,
                        "{0}{1}({2}){3}",
                        "${",
                        MacroKeyword.SequentialList,
                        key,
                        '}');
            }

            public object Clone()
            {
                return new SequentialListDictionary(this);
            }

            /// <summary>
            /// Removes every registered list, so a following non-populate pass returns macro text
            /// until lists are registered again.
            /// </summary>
            public void Clear()
            {
                _dictionary.Clear();
            }

            /// <summary>
            /// Two-phase use. In the populate pass each distinct list is registered under its
            /// joined text and the macro is written back unchanged. In a later non-populate pass a
            /// registered list yields its next rotated value. An unregistered list in either pass
            /// also returns the macro text, so it survives for a later pass.
            /// </summary>
            public string Merge(string[] data, bool populate)
            {
                // null means no value has been produced yet. The end of the method turns that case
                // back into macro text.
                string result = null;

                // The key is the parameters joined back with commas and quotes, so identical lists
                // written in different places of a script share one rotation.
                string key = StringUtility.Join(data, ',', '"', true, false);

                SequentialListData sequentialListData;
                if (populate)
                {
                    // A list that is already registered keeps its current position, so registering
                    // it again in another populate pass does not reset the rotation.
                    if (!_dictionary.TryGetValue(key, out sequentialListData))
                        _dictionary.Add(key, new SequentialListData(data));
                }
                else if (_dictionary.TryGetValue(key, out sequentialListData))
                    result = sequentialListData.Rotate();

                if (result == null)
                    result = GetSequentialListCommand(key);

                return result;
            }
        }

        #endregion Public Methods (Sequential Lists Dictionary)

        #region Private Routines

        /// <summary>
        /// Sets one calendar or clock field to an absolute value instead of adding to it. A value
        /// outside a code's range leaves the date unchanged. Codes: dm day of month, dw day of
        /// week, dy day of year, my month, wm week of month, wy week of year, hd hour, mh minute,
        /// sh second, y year.
        /// </summary>
        static DateTime HandleOffset(DateTime dateTime, string offsetType, int offsetValue)
        {
            DateTime result = dateTime;

            switch (offsetType)
            {
                case "dm":
                    if (1 <= offsetValue && 31 >= offsetValue)
                    {
                        // Moves to the given day of the current month. If that day does not exist,
                        // e.g. 31 in a 30-day month, AddDays spills into the next month, and
                        // subtracting the new day number lands on the last day of the original
                        // month.
                        result = result.AddDays(offsetValue - result.Day);
                        // Example: dm 31 on 15 April adds 16 days to reach 1 May. Because the
                        // month grew, one day is taken off, giving 30 April.
                        if (result.Month > dateTime.Month)
                            result = result.AddDays(-result.Day);
                    }
                    break;

                // 1 means Sunday and 7 means Saturday, because 1 is subtracted before DayOfWeek.
                // Example: dw 1 on Tuesday 2 April 2024 moves two days back to 31 March. That is
                // the previous month, so a week is added, giving Sunday 7 April.
                case "dw":
                    if (1 <= offsetValue && 7 >= offsetValue)   // int DayOfWeek: Sunday = 0 .. Saturday = 6
                        result = result.AddDays(offsetValue - 1 - (int)result.DayOfWeek);

                    if
                    (
                        (result.Month > dateTime.Month && result.Year >= dateTime.Year) ||
                        (result.Year > dateTime.Year)
                    )
                        result = result.AddDays(-7);
                    else if
                    (
                        (result.Month < dateTime.Month || result.Year < dateTime.Year)
                    )
                        result = result.AddDays(7);
                    break;

                // Example: dy 366 in a non-leap year lands on 1 January of the next year and is
                // pulled back by its day number to 31 December.
                case "dy":
                    if (1 <= offsetValue && 366 >= offsetValue)
                    {
                        result = result.AddDays(offsetValue - result.DayOfYear);
                        if (result.Year > dateTime.Year)
                            result = result.AddDays(-result.Day);
                    }
                    break;

                // AddMonths keeps the day where it can and otherwise clamps it, so my 2 on 31
                // January 2024 gives 29 February.
                case "my":
                    if (1 <= offsetValue && 12 >= offsetValue)
                        result = result.AddMonths(offsetValue - result.Month);
                    break;

                // Example: wm 1 on 17 April rounds (17 - 1) / 7 to 2 and moves back 7 * (0 - 2) =
                // 14 days, giving 3 April. The check below pulls results that crossed a month
                // boundary back into the original month.
                case "wm":
                    if (1 <= offsetValue && 5 >= offsetValue)
                    {
                        // Targets week n of the month by the day-of-month's rounded week offset. A
                        // result past the month end snaps to the month's last day, and one before
                        // the start snaps to the 1st.
                        result = result.AddDays(7 * (offsetValue - 1 - Math.Round((result.Day - 1) / 7.0)));
                        if
                        (
                            (result.Month > dateTime.Month && result.Year >= dateTime.Year) ||
                            (result.Year > dateTime.Year)
                        )
                            result = result.AddDays(-result.Day);
                        else if
                        (
                            (result.Month < dateTime.Month || result.Year < dateTime.Year)
                        )
                        {
                            result = result.AddMonths(1);
                            result = result.AddDays(-(result.Day - 1));
                        }
                    }
                    break;

                // Example: wy 1 on 20 January rounds 19 / 7 to 3 and moves back 21 days, reaching
                // 30 December of the year before. The year check then adds a month and steps back
                // to the 1st, giving 1 January.
                case "wy":
                    if (1 <= offsetValue && 52 >= offsetValue)
                    {
                        // Same approach as "wm" but measured by day of year, clamped to the
                        // starting year.
                        result = result.AddDays(7 * (offsetValue - 1 - Math.Round((result.DayOfYear - 1) / 7.0)));
                        // A result in January of the next year loses its day number and lands on
                        // 31 December of the original year.
                        if (result.Year > dateTime.Year)
                            result = result.AddDays(-result.Day);
                        else if (result.Year < dateTime.Year)
                        {
                            result = result.AddMonths(1);
                            result = result.AddDays(-(result.Day - 1));
                        }
                    }
                    break;

                // Hour, minute and second accept 0, so hd 0 moves the clock to midnight's hour and
                // keeps the minutes and seconds.
                case "hd":
                    if (0 <= offsetValue && 23 >= offsetValue)
                        result = result.AddHours(offsetValue - result.Hour);
                    break;

                case "mh":
                    if (0 <= offsetValue && 59 >= offsetValue)
                        result = result.AddMinutes(offsetValue - result.Minute);
                    break;

                case "sh":
                    if (0 <= offsetValue && 59 >= offsetValue)
                        result = result.AddSeconds(offsetValue - result.Second);
                    break;

                // The year is computed from the original date. AddYears turns 29 February into 28
                // February when the target year is not a leap year.
                case "y":
                    if (1 <= offsetValue && 9999 >= offsetValue)
                        result = result.AddYears(offsetValue - dateTime.Year);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Adds or subtracts whole units: d days, h hours, mo months, mi minutes, ms milliseconds,
        /// s seconds, y years. Any other code leaves the date unchanged. Example: Sub(mo 1) on 31
        /// March gives the last day of February, because AddMonths clamps the day.
        /// </summary>
        static DateTime HandleAddSubtract(DateTime dateTime, string offsetType, int offsetValue, bool add)
        {
            DateTime result = dateTime;

            // Subtraction is done as adding the negated count. The count comes from a string of
            // digits, so it is never negative before this point.
            if (!add)
                offsetValue = -offsetValue;

            switch (offsetType)
            {
                case "d": result = result.AddDays(offsetValue); break;
                case "h": result = result.AddHours(offsetValue); break;
                case "mo": result = result.AddMonths(offsetValue); break;
                case "mi": result = result.AddMinutes(offsetValue); break;
                case "ms": result = result.AddMilliseconds(offsetValue); break;
                case "s": result = result.AddSeconds(offsetValue); break;
                case "y": result = result.AddYears(offsetValue); break;
            }

            return result;
        }

        /// <summary>
        /// Matches the 2000 threshold in GetDateRangeOffset that separates day counts from absolute
        /// dates.
        /// </summary>
        const int MaxTimeFormatRangeOffset = 2000;
        /// <summary>
        /// The Ip keyword prints one of these two texts, depending on whether the location allows
        /// IPv6.
        /// </summary>
        public const string IPV4 = "ipv4";
        public const string IPV6 = "ipv6";

        /// <summary>
        /// Holds one expansion's context so HandleMacro can be passed around as a callback.
        /// HandleMacro expands parameters through the same instance, so nested time macros share
        /// its reference dictionary and its sequential-list dictionary.
        /// </summary>
        internal class MacroData
        {
            /// <summary>
            /// A field and not a property, because it is passed by ref to
            /// ConvertMacroKeywordTimeFormatToData, which may create it. Callers read the result
            /// back through DicitonaryTimeFormatReferences.
            /// </summary>
            private IDictionary<int, DateTime> _dictionaryTimeFormatReferences;

            private bool? AllowUserNamePasswordOnly { get; set; }
            private bool AllowIfSwitch { get; set; }
            private bool ApplyUrlEncode { get; set; }
            private string ChildUrl { get; set; }
            internal IDictionary<int, DateTime> DicitonaryTimeFormatReferences { get { return _dictionaryTimeFormatReferences; } }
            private bool PopulateSequentialListDictionary { get; set; }
            private short SyntheticLocationId { get; set; }
            private SequentialListDictionary SequentialListDictionary { get; set; }
            private SyntheticNodeTest Test { get; set; }
            /// <summary>
            /// When null, the timestamp keywords succeed with empty text instead of printing a
            /// time.
            /// </summary>
            private DateTime? UtcNow { get; set; }

            internal MacroData(DateTime? utcNow, SyntheticNodeTest test, short syntheticLocationId,
                SequentialListDictionary sequentialListDictionary, bool populateSequentialListDictionary, string childUrl, bool? allowUserNamePasswordOnly, bool applyUrlEncode, IDictionary<int, DateTime> dictionaryTimeFormatReferences = null,
                bool allowIfSwitch = false)
            {
                this.UtcNow = utcNow;
                this.Test = test;
                this.SyntheticLocationId = syntheticLocationId;
                this.SequentialListDictionary = sequentialListDictionary;
                this.PopulateSequentialListDictionary = populateSequentialListDictionary;
                this.ChildUrl = childUrl;
                this.AllowUserNamePasswordOnly = allowUserNamePasswordOnly;
                this.ApplyUrlEncode = applyUrlEncode;
                this._dictionaryTimeFormatReferences = dictionaryTimeFormatReferences;
                this.AllowIfSwitch = allowIfSwitch;
            }

            /// <summary>
            /// Callback for StringUtility.ComposeMacroData. It returns false, with result null, for
            /// unknown keywords. For keywords the current settings refuse it also returns false,
            /// with the text from the dispatch.
            /// </summary>
            internal bool HandleMacro(string keyword, string[] parameters, out string result)
            {
                result = null;

                MacroKeyword macroKeyword;

                // Parse out nested macros too, and then process macro
                bool status = SyntheticNodeMacroUtility.TryCreate(keyword, out macroKeyword);
                if (status)
                {
                    // Parameters are expanded in place, so the caller's array holds the resolved
                    // text afterwards.
                    int length = parameters != null ? parameters.Length : 0;
                    // Parameters are expanded before the keyword itself, so
                    // "${UrlEncode(${TestId})}" encodes the resolved test id and not the inner
                    // macro text.
                    if (0 < length)
                        for (int i = 0; i < length; i++)
                            parameters[i] = StringUtility.ComposeMacroData(parameters[i], HandleMacro);

                    // status is still true here. The dispatch clears it only when it cannot expand
                    // the keyword in this context.
                    result = ConvertMacroKeywordToData(keyword, macroKeyword, parameters, ref status);
                }

                return status;
            }

            /// <summary>
            /// data starts empty. A keyword that finds nothing, such as an unknown location,
            /// therefore still succeeds with empty text, while refused keywords clear status.
            /// </summary>
            internal string ConvertMacroKeywordToData(string keyword, MacroKeyword macroKeyword, string[] parameters, ref bool status)
            {
                var data = string.Empty;
                long[] longsParameter = null;
                FeederSyntheticLocation syntheticLocation;

                // null and false both select the full keyword set. In that set the credential
                // keywords work only when the value is null; false disables them. true limits
                // expansion to the credential and sequential-list keywords.
                if (!AllowUserNamePasswordOnly.GetValueOrDefault())
                    switch (macroKeyword)
                    {
                        // The location keywords look the location up again on each use, by
                        // SyntheticLocationId, and give empty text when it is not positive or not
                        // found.
                        case MacroKeyword.Asn:
                            if (0 < SyntheticLocationId)
                            {
                                syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                                if (syntheticLocation != null)
                                    data = syntheticLocation.AsnName ?? string.Empty;
                            }
                            break;

                        case MacroKeyword.AsnNumber:
                            if (0 < SyntheticLocationId)
                            {
                                syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                                if (syntheticLocation != null && syntheticLocation.AsnValue.HasValue)
                                    data = string.Format("{0}", syntheticLocation.AsnValue.Value);
                            }
                            break;

                        case MacroKeyword.City:
                            if (0 < SyntheticLocationId)
                            {
                                syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                                if (syntheticLocation != null)
                                    data = string.Format("{0}", syntheticLocation.GeographyCityId);
                            }
                            break;

                        case MacroKeyword.CityName:
                            if (0 < SyntheticLocationId)
                            {
                                syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                                if (syntheticLocation != null)
                                    data = syntheticLocation.GeographyCityName ?? string.Empty;
                            }
                            break;

                        case MacroKeyword.Continent:
                            if (0 < SyntheticLocationId)
                            {
                                syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                                if (syntheticLocation != null)
                                    data = syntheticLocation.ContinentName ?? string.Empty;
                            }
                            break;

                        case MacroKeyword.Country:
                            if (0 < SyntheticLocationId)
                            {
                                syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                                if (syntheticLocation != null)
                                    data = syntheticLocation.CountryName ?? string.Empty;
                            }
                            break;

                        // The first parameter names the variable, which is looked up under the
                        // test's division. Missing test, cache or name clears status, so the macro
                        // stays unexpanded.
                        case MacroKeyword.DivisionGlobalVariable:
                            if (Test != null && DivisionGlobalVariableDataCacheJob.Instance != null && parameters != null && 0 != parameters.Length)
                                DivisionGlobalVariableDataCacheJob.Instance.Lookup(Test.DivisionId, parameters[0], out data);
                            else
                                status = false;
                            break;

                        // Every HelperUrl keyword needs a child URL. Without one they clear status
                        // and are left as macro text, which is how the overloads that pass no
                        // child URL treat them.
                        case MacroKeyword.HelperUrlAuthority:
                            if (!string.IsNullOrEmpty(ChildUrl))
                                data = UrlUtility.GetAuthorityFromUrl(ChildUrl);
                            else
                                status = false;
                            break;

                        case MacroKeyword.HelperUrlHostname:
                            if (!string.IsNullOrEmpty(ChildUrl))
                                data = UrlUtility.GetHostFromUrl(ChildUrl);
                            else
                                status = false;
                            break;

                        case MacroKeyword.HelperUrlPath:
                            if (!string.IsNullOrEmpty(ChildUrl))
                                data = UrlUtility.GetPathFromUrl(ChildUrl);
                            else
                                status = false;
                            break;

                        case MacroKeyword.HelperUrlPathAndQuery:
                            if (!string.IsNullOrEmpty(ChildUrl))
                                data = UrlUtility.GetPathAndQueryFromUrl(ChildUrl);
                            else
                                status = false;
                            break;

                        case MacroKeyword.HelperUrlQuery:
                            if (!string.IsNullOrEmpty(ChildUrl))
                                data = UrlUtility.GetQueryFromUrl(ChildUrl);
                            else
                                status = false;
                            break;

                        case MacroKeyword.HelperUrlAuthorityPathAndQuery:
                            if (!string.IsNullOrEmpty(ChildUrl))
                                data = UrlUtility.GetAuthorityPathAndQueryFromUrl(ChildUrl);
                            else
                                status = false;
                            break;

                        // Only allowed when AllowIfSwitch is set. HandleMacro is passed on, so the
                        // chosen branch can expand further macros with the same context.
                        case MacroKeyword.If:
                            if (AllowIfSwitch)
                                data = LogicNode.HandleMacroUsingIf(parameters, HandleMacro);
                            else
                                status = false;
                            break;

                        case MacroKeyword.Ip:
                            if (0 < SyntheticLocationId)
                            {
                                syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                                if (syntheticLocation != null)
                                    data = syntheticLocation.IsAllowedIPv6 ? IPV6 : IPV4;
                            }
                            break;

                        case MacroKeyword.Isp:
                            // Unlike the other location keywords, there is no positive-id check
                            // here, so Find is also called with zero or negative ids.
                            syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (syntheticLocation != null)
                                data = string.Format("{0}", syntheticLocation.InternetServiceProviderId);
                            break;

                        case MacroKeyword.IspName:
                            syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (syntheticLocation != null)
                                data = syntheticLocation.InternetServiceProviderName ?? string.Empty;
                            break;

                        // Location id 0 or below gives empty text, not the number.
                        case MacroKeyword.SyntheticLocationId:
                            if (0 < SyntheticLocationId)
                                data = string.Format("{0}", SyntheticLocationId);
                            break;

                        case MacroKeyword.SyntheticLocationIpAddress:
                            if (Test != null && !string.IsNullOrEmpty(Test.SyntheticLocationIpAddress))
                                data = Test.SyntheticLocationIpAddress;
                            break;

                        // The float is formatted with the current culture, so its decimal
                        // separator follows the thread's culture.
                        case MacroKeyword.SyntheticLocationLatitude:
                            if (0 < SyntheticLocationId)
                            {
                                syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                                if (syntheticLocation != null)
                                {
                                    float? latitude = syntheticLocation.GeographyCityLatitude;
                                    if (latitude.HasValue)
                                        data = string.Format("{0}", latitude.Value);
                                }
                            }
                            break;

                        case MacroKeyword.SyntheticLocationLongitude:
                            if (0 < SyntheticLocationId)
                            {
                                syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                                if (syntheticLocation != null)
                                {
                                    float? longitude = syntheticLocation.GeographyCityLongitude;
                                    if (longitude.HasValue)
                                        data = string.Format("{0}", longitude.Value);
                                }
                            }
                            break;

                        case MacroKeyword.SyntheticLocationName:
                            if (0 < SyntheticLocationId)
                            {
                                syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                                if (syntheticLocation != null)
                                    data = syntheticLocation.Name;
                            }
                            break;

                        // The id is cast to the enum and printed by name, or as the bare number
                        // when no member has that value.
                        case MacroKeyword.SyntheticLocationNetworkType:
                            if (0 < SyntheticLocationId)
                            {
                                syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                                if (syntheticLocation != null)
                                    data = string.Format("{0}", (AvailableSyntheticNetworkType)syntheticLocation.SyntheticNetworkTypeId);
                            }
                            break;

                        // Bounds are parsed as longs and passed in the order given. Example:
                        // "${RandomInt(1,6)}" draws from RandomLong(1, 6), while "(5,5)" or a
                        // single number falls back to the default range.
                        case MacroKeyword.RandomInt:
                            if (parameters != null)
                                longsParameter = ConvertParametersToLongs(parameters);

                            // Equal bounds or anything other than exactly two numbers falls back
                            // to the default nine-digit range.
                            if (longsParameter != null && 2 == longsParameter.Length && longsParameter[0] != longsParameter[1])
                                data = string.Format("{0}", RandomizeUtility.RandomLong(longsParameter[0], longsParameter[1]));
                            else
                                data = string.Format("{0}", RandomizeUtility.RandomInt(RandomDefaultMin, RandomDefaultMax));
                            break;

                        // Guid.ToString() with no format gives the 36-character hyphenated form.
                        case MacroKeyword.RandomGuid:
                            data = Guid.NewGuid().ToString();
                            break;

                        // One entry is picked at random with RandomInt(0, Length - 1). A single
                        // entry is returned directly. An empty parameter array gives empty text,
                        // because FilterStringParameters returns null for it.
                        case MacroKeyword.RandomString:
                            if (parameters != null)
                                parameters = FilterStringParameters(parameters);

                            if (parameters != null)
                                if (1 < parameters.Length)
                                    data = parameters[RandomizeUtility.RandomInt(0, parameters.Length - 1)];
                                else
                                    data = parameters[0];
                            break;

                        case MacroKeyword.State:
                            if (0 < SyntheticLocationId)
                            {
                                syntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                                if (syntheticLocation != null)
                                    data = syntheticLocation.StateName ?? string.Empty;
                            }
                            break;

                        // Only expands when AllowUserNamePasswordOnly is null. The lookup's own
                        // success flag is not used, so a missing credential gives empty text with
                        // status still true.
                        case MacroKeyword.UserControlledPassword:
                            if (!AllowUserNamePasswordOnly.HasValue)
                                TryGetAuthentication(Test, parameters, AvailableAuthenticationType.Normal, true, out data);
                            else
                                status = false;
                            break;

                        // A null parameter array gives empty text with status still true. A
                        // missing dictionary clears status, so the macro survives for a pass that
                        // has one.
                        case MacroKeyword.SequentialList:
                            if (parameters != null)
                                if (this.SequentialListDictionary != null)
                                    data = this.SequentialListDictionary.Merge(parameters, PopulateSequentialListDictionary);
                                else
                                    status = false;
                            break;

                        // The index is (SortedNodeIndex + RunIntervalOfWeekIndex) mod the count.
                        // With three values, node 1 in interval 4 gets entry (1 + 4) % 3 = 2, and
                        // the next interval moves it to entry 0.
                        case MacroKeyword.TestReferenceRoundRobin:
                            if (parameters != null)
                                parameters = FilterStringParameters(parameters);

                            if (parameters != null)
                                if (1 < parameters.Length && Test != null)
                                    data = parameters[(Test.SortedNodeIndex + Test.RunIntervalOfWeekIndex) % parameters.Length];
                                else
                                    data = parameters[0];
                            break;

                        // The interval index is multiplied by the number of targeted nodes per
                        // schedule window. With three values, node 1, interval 2 and four nodes
                        // per window, the index is (1 + 8) % 3 = 0.
                        case MacroKeyword.TestReferenceRoundRobinDivisibleByInterval:
                            if (parameters != null)
                                parameters = FilterStringParameters(parameters);

                            if (parameters != null)
                                if (1 < parameters.Length && Test != null)
                                    data = parameters[(Test.SortedNodeIndex + Test.RunIntervalOfWeekIndex * Test.CountTargetedNodesPerScheduleWindow) % parameters.Length];
                                else
                                    data = parameters[0];
                            break;

                        // Like If, Switch needs AllowIfSwitch. It receives HandleMacro so the
                        // matching case can expand nested macros.
                        case MacroKeyword.Switch:
                            if (AllowIfSwitch)
                                data = LogicNode.HandleMacroUsingSwitch(parameters, HandleMacro);
                            else
                                status = false;
                            break;

                        // Without a test, TestId gives empty text and still reports success.
                        case MacroKeyword.TestId:
                            if (Test != null)
                                data = string.Format("{0}", Test.TestId);
                            break;

                        case MacroKeyword.Timestamp:
                            if (UtcNow.HasValue)
                                data = DateTimeUtility.GetString(UtcNow.Value, DateTimeUtility.Format.Time);
                            break;

                        case MacroKeyword.TimestampEpoch:
                            if (UtcNow.HasValue)
                                data = DateTimeUtility.GetEpochTimeString(UtcNow.Value, 0);
                            break;

                        // Without parameters all three print utcNow in MsTime. With parameters
                        // they differ only in TimeType: TimestampDateTime prints trimmed fields,
                        // TimestampDate draws a random date inside a range, and Timestamp1 uses
                        // the given date as fixed.
                        case MacroKeyword.Timestamp1:
                        case MacroKeyword.TimestampDate:
                        case MacroKeyword.TimestampDateTime:
                            if (UtcNow.HasValue)
                                if (parameters != null && 0 != parameters.Length)
                                {
                                    TimeType timeType;
                                    switch (macroKeyword)
                                    {
                                        case MacroKeyword.TimestampDateTime:
                                            timeType = TimeType.TimeTrim;
                                            break;
                                        case MacroKeyword.TimestampDate:
                                            timeType = TimeType.TimeFormat;
                                            break;
                                        default:
                                            timeType = TimeType.Time;
                                            break;
                                    }
                                    // The field is passed by ref, so a dictionary created on the
                                    // first time macro stays with this instance for later macros
                                    // in the same string.
                                    data = SyntheticNodeMacroUtility.ConvertMacroKeywordTimeFormatToData(UtcNow.Value, parameters, timeType, ref _dictionaryTimeFormatReferences);
                                }
                                else
                                    data = DateTimeUtility.GetString(UtcNow.Value, DateTimeUtility.Format.MsTime);
                            break;

                        // Password reads from the test's protocol token dictionary. It has no
                        // fallback to the test's own fields, because that fallback is only taken
                        // for Normal credentials.
                        case MacroKeyword.Password:
                            if (!AllowUserNamePasswordOnly.HasValue)
                                TryGetAuthentication(Test, parameters, AvailableAuthenticationType.Protocol, true, out data);
                            else
                                status = false;
                            break;

                        // Only the first parameter is encoded. HttpUtility.UrlEncode writes a
                        // space as '+'. When ApplyUrlEncode is false, status is cleared and the
                        // macro text stays as it is.
                        case MacroKeyword.UrlEncode:
                            if (ApplyUrlEncode)
                                if (0 < (parameters != null ? parameters.Length : 0))
                                    data = HttpUtility.UrlEncode(parameters[0] ?? string.Empty);
                                else
                                    data = string.Empty;
                            else
                                status = false;
                            break;

                        case MacroKeyword.UserControlledUsername:
                            if (!AllowUserNamePasswordOnly.HasValue)
                                TryGetAuthentication(Test, parameters, AvailableAuthenticationType.Normal, false, out data);
                            else
                                status = false;
                            break;

                        // Reporting false leaves the macro text unexpanded for the composer.
                        default:
                            status = false;
                            break;
                    }
                else
                    switch (macroKeyword)
                    {
                        case MacroKeyword.UserControlledPassword:
                            TryGetAuthentication(Test, parameters, AvailableAuthenticationType.Normal, true, out data);
                            break;

                        case MacroKeyword.SequentialList:
                            if (parameters != null)
                                if (this.SequentialListDictionary != null)
                                    data = this.SequentialListDictionary.Merge(parameters, PopulateSequentialListDictionary);
                                else
                                    status = false;
                            break;

                        case MacroKeyword.Password:
                            TryGetAuthentication(Test, parameters, AvailableAuthenticationType.Protocol, true, out data);
                            break;

                        case MacroKeyword.UserControlledUsername:
                            TryGetAuthentication(Test, parameters, AvailableAuthenticationType.Normal, false, out data);
                            break;

                        default:
                            status = false;
                            break;
                    }

                return data;
            }
        }

        /// <summary>
        /// Finds a username or password for the test. The return value says whether one was found,
        /// and ret is an empty string on every path that returns false.
        /// </summary>
        static bool TryGetAuthentication(SyntheticNodeTest test, string[] parameters, AvailableAuthenticationType authType, bool getPassword, out string ret)
        {
            ret = string.Empty;

            if (null == test)
                return false;

            // hasParameter counts the entry even when it is an empty string, so an empty name
            // still takes the named-lookup path.
            var parameters2 = null != parameters ? FilterStringParameters(parameters) : null;
            bool hasParameter = 0 < (null != parameters2 ? parameters2.Length : 0);

            // With no name given, Normal credentials come from the test's own fields first; only
            // if those are empty does it fall back to the dictionary.
            if (AvailableAuthenticationType.Normal == authType && !hasParameter)
            {
                ret = getPassword ? (test.AuthenticationPasswordInternal ?? string.Empty) : (test.AuthenticationUserName ?? string.Empty);
                if (!string.IsNullOrEmpty(ret))
                    return true;
            }

            // Protocol credentials come from the token dictionary and Normal ones from the
            // authentication dictionary. A Normal lookup without a name reaches this point only
            // after the test's own fields came back empty.
            Dictionary<string, FeederAuthentication> dictionary = AvailableAuthenticationType.Protocol == authType ? test.DictionaryAuthenticationTokens : test.DictionaryAuthentication;
            var count = dictionary != null ? dictionary.Count : 0;

            if (0 == count)
                return false;

            FeederAuthentication authentication = null;

            // With a name, only the first parameter is used, lowercased before lookup, so it
            // matches only a key stored in lowercase.
            if (!hasParameter)
            {
                // Without a name the dictionary is usable only when it holds exactly one entry;
                // with several the choice would be ambiguous, so the lookup fails.
                if (1 == count)
                    authentication = dictionary.Values.First();
            }
            else
                dictionary.TryGetValue(parameters[0].ToLowerInvariant(), out authentication);

            if (null == authentication)
                return false;

            // Unlike the direct-field path, a found entry may still yield a null value here.
            ret = getPassword ? authentication.AuthenticationPasswordInternal : authentication.AuthenticationUsernameInternal;
            return true;
        }

        #endregion Private Routines

        #region Private Data

        /// <summary>
        /// Lowercase keyword name to enum value, filled once in the static constructor and only
        /// read after that.
        /// </summary>
        static readonly Dictionary<string, MacroKeyword> _dictionaryMacroKeywords;
        /// <summary>
        /// Lowercase time-format name to enum value, built in the static constructor in the same
        /// way as the keyword table.
        /// </summary>
        static readonly Dictionary<string, MacroKeywordTimeFormat> _dictionaryMacroKeywordsTimeFormat;

        // Example: DateTime(YYYY-MM-DD hh:mm:ss.xxx) <used with day only in that case>
        static readonly SafeRegex RegexTimeFormatByDateTime;

        // Examples: Sub(dd 01), Add(mi 30) or Offset (day 31)
        static readonly SafeRegex RegexTimeFormatOffsetParameter;

        // Examples: -30, + 5.2
        static readonly SafeRegex RegexTimeFormatPostRefParameters;

        // Example: Ref(01) or you can have a ref within a ref: Ref(01).Ref(02)
        static readonly SafeRegex RegexTimeFormatRefParameter;

        #endregion Private Data
    }
}
