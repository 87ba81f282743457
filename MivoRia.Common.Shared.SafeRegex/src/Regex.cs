/*
 * Wraps .NET regular expressions so that a match timeout is logged and turned into a no-match
 * result instead of an exception. Static and instance methods hide the base ones with new; each
 * runs the base operation in a try block and, on RegexMatchTimeoutException, calls
 * LogTimeoutException and returns false, Match.Empty, an empty MatchCollection, the unchanged
 * input or a one-element split. Logging goes through one static delegate shared by every caller;
 * while it is null, timeouts are dropped silently. Since the members are hidden rather than
 * overridden, a call made through a base-typed reference gets the base behaviour and still throws.
 */
namespace MivoRia.Common.Shared.SafeRegex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Runtime.CompilerServices;
    using System.Reflection;
    using System.IO;

    /// <summary>
    /// Only RegexMatchTimeoutException is caught anywhere here; pattern errors and null arguments
    /// still throw as in the base class.
    /// </summary>
    public class Regex : System.Text.RegularExpressions.Regex
    {
        /// <summary>
        /// Named timeout values for callers to pass to the timeout overloads or to
        /// InitDefaultRegexTimeout.
        /// </summary>
        public static readonly TimeSpan MatchTimeout50ms = TimeSpan.FromMilliseconds(50);
        public static readonly TimeSpan MatchTimeout100ms = TimeSpan.FromMilliseconds(100);
        public static readonly TimeSpan MatchTimeout200ms = TimeSpan.FromMilliseconds(200);
        public static readonly TimeSpan MatchTimeout500ms = TimeSpan.FromMilliseconds(500);
        public static readonly TimeSpan MatchTimeoutOneSec = TimeSpan.FromSeconds(1);
        public static readonly TimeSpan MatchTimeoutTwoSec = TimeSpan.FromSeconds(2);
        public static readonly TimeSpan MatchTimeoutTenSec = TimeSpan.FromSeconds(10);

        // Cannot override (static) base.DefaultMatchTimeout.
        // System.AppDomain.Setdata based on the Default Regex Timeout. 
        // Use this in Program.cs, Main() to set app wide regex timeout.
        public const string RegexDefaultMatchTimeoutKey = "REGEX_DEFAULT_MATCH_TIMEOUT";

        /// <summary>
        /// Longest prefix of the input copied into a timeout log message.
        /// </summary>
        private const int MaxInputToLog = 200;

        /// <summary>
        /// Caller location of the constructor, formatted as in the constructor below and added to
        /// instance-method timeout logs.
        /// </summary>
        private string _constructorCallerInfo;

        /// <summary>
        /// Caller location stored by From, in the same format as the constructor info.
        /// </summary>
        private string _fromCallerInfo;

        /// <summary>
        /// Warn and Warning share the value 3; Debug starts at 1, so Info is 2 and Error is 4.
        /// </summary>
        public enum RegexLoggerLevel { Debug = 1, Info, Warn, Error, Warning = Warn }

        /// <summary>
        /// Static, so one logger serves every instance and thread; it receives the message, the
        /// level and the caller file, member and line that Log captures.
        /// </summary>
        private static Action<string, RegexLoggerLevel, string, string, int> _loggerFunctor = null;

        /// <summary>
        /// Sets the application wide default regex match timeout and, optionally, the logger.
        /// Read https://github.com/dotnet/coreclr/issues/19635 for alternative approaches.
        /// </summary>
        /// {
        ///    REGEX_DEFAULT_MATCH_TIMEOUT = 00:00:02, "ME.exe.config file" on windows, ME.exe.xxx on Unix (.Net Core).
        /// }
        public static bool InitDefaultRegexTimeout(TimeSpan t, Action<string, RegexLoggerLevel, string, string, int> loggerFunctor = null)
        {
            // The runtime reads this key when it sets up its default match timeout, so the value
            // matters only if it is stored before any regex work is done.
            System.AppDomain.CurrentDomain.SetData(
                RegexDefaultMatchTimeoutKey,
                t);

            // A null logger leaves any logger already set in place rather than clearing it.
            if (loggerFunctor != null)
            {
                SetLoggerFunctor(loggerFunctor);
            }

            // Always true; no failure is reported from this method.
            return true;
        }

        /// <summary>
        /// Forces the base class's internal default match timeout through reflection.
        /// HttpProxyActor crashes in Regex.Match() when Regex._defaultmatchtimeout is TimeSpan.Zero,
        ///     e.g. throw {"Value does not fall within the expected range."}.
        /// </summary>
        public static TimeSpan ForceChangeDefautMatchTimeout(TimeSpan ts)
        {
            // Writes a non-public static field of the base class; if GetField finds no field by
            // that name it returns null and SetValue then throws, so the call depends on the
            // runtime's internal layout.
            typeof(System.Text.RegularExpressions.Regex)
                .GetField("DefaultMatchTimeout", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, ts);
            // Returns the same value it was given, so the call can be used inline in an
            // assignment.
            return ts;
        }

        public static void SetLoggerFunctor(Action<string, RegexLoggerLevel, string, string, int> loggerFunctor)
        {
            // Replaces any earlier logger; passing null turns timeout logging off.
            _loggerFunctor = loggerFunctor;
        }

        /// <summary>
        /// Delegates with RegexOptions.None, forwarding the caller info so it names this
        /// constructor's caller, not this file.
        /// </summary>
        public Regex(
            String pattern,
            [CallerFilePath] string callerFile = "",
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int callerLine = 0)
            : this(pattern, RegexOptions.None, callerFile, callerName, callerLine)
        {
        }

        /// <summary>
        /// With no timeout given, the base class uses its default match timeout, which is what
        /// InitDefaultRegexTimeout can set.
        /// </summary>
        public Regex(
            String pattern,
            RegexOptions options,
            [CallerFilePath] string callerFile = "",
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int callerLine = 0)
            : base(pattern, options)
        {
            _constructorCallerInfo = Path.GetFileNameWithoutExtension(callerFile) + "." + callerName + "#" + callerLine.ToString() + ": ";
        }

        public Regex(
            String pattern,
            RegexOptions options,
            TimeSpan matchTimeout,
            [CallerFilePath] string callerFile = "",
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int callerLine = 0)
            : base(pattern, options, matchTimeout)
        {
            // Same caller format as the other constructor; here the explicit matchTimeout
            // overrides the default.
            _constructorCallerInfo = Path.GetFileNameWithoutExtension(callerFile) + "." + callerName + "#" + callerLine.ToString() + ": ";
        }

        //
        // We have to do no timeout version because we can't handle the base method (static) throwing exceptions.
        //
        public new static bool IsMatch(string input, string pattern)
        {
            // No timeout argument, so the base call uses the default match timeout.
            return IsMatch(input, pattern, RegexOptions.None);
        }


        public new static bool IsMatch(string input, string pattern, RegexOptions options)
        {
            try
            {
                // Any exception other than a timeout, such as an invalid pattern, passes through
                // to the caller.
                return System.Text.RegularExpressions.Regex.IsMatch(input, pattern, options);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Empty, RegexLoggerLevel.Warn);
                // A timeout gives false, the same result as a real non-match, so callers cannot
                // tell the two apart from the return value.
                return false;
            }
        }

        public new static bool IsMatch(string input, string pattern, RegexOptions options, TimeSpan matchTimeout)
        {
            try
            {
                // The explicit timeout applies to this call only.
                return System.Text.RegularExpressions.Regex.IsMatch(input, pattern, options, matchTimeout);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Empty, RegexLoggerLevel.Warn);
                return false; 
            }
        }

        public new static System.Text.RegularExpressions.Match Match(string input, string pattern, RegexOptions options)
        {
            try
            {
                // The static helpers have no instance, so the timeout log carries an empty message
                // and no constructor location.
                return System.Text.RegularExpressions.Regex.Match(input, pattern, options);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Empty, RegexLoggerLevel.Warn);
                // Match.Empty has Success false, so callers testing Success treat a timeout as no
                // match.
                return System.Text.RegularExpressions.Match.Empty;
            }
        }

        public new static System.Text.RegularExpressions.Match Match(string input, string pattern)
        {
            // Uses the default match timeout through the options overload.
            return Match(input, pattern, RegexOptions.None);
        }
        public new static System.Text.RegularExpressions.Match Match(string input, string pattern, RegexOptions options, TimeSpan matchTimeout)
        {
            try
            {
                // Same timeout handling as the overload above, with a per-call timeout.
                return System.Text.RegularExpressions.Regex.Match(input, pattern, options, matchTimeout);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Empty, RegexLoggerLevel.Warn);
                return System.Text.RegularExpressions.Match.Empty;
            }
        }

        public new static System.Text.RegularExpressions.MatchCollection Matches(string input, string pattern, RegexOptions options, TimeSpan matchTimeout)
        {
            // An instance is built here so the same object can seed the empty collection if
            // matching times out.
            var re = new System.Text.RegularExpressions.Regex(pattern, options, matchTimeout);
            try
            {
                // MatchCollection is filled lazily; reading Count forces every match to be found
                // inside the try, so a timeout is caught here and not later when the caller
                // enumerates.
                var mc = re.Matches(input);
                var count = mc.Count;
                return mc;
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Empty, RegexLoggerLevel.Warn);
                // The empty collection replaces any matches found before the timeout, so callers
                // get none of them.
                return EmptyMatchCollection(re, input);
            }
        }

        public new static System.Text.RegularExpressions.MatchCollection Matches(string input, string pattern, RegexOptions options)
        {
            // Same as the timeout overload, but the instance uses the default match timeout.
            var re = new System.Text.RegularExpressions.Regex(pattern, options);
            try
            {
                var mc = re.Matches(input);
                // Forces full evaluation inside the try, for the same reason as the overload
                // above.
                var count = mc.Count;
                return mc;
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Empty, RegexLoggerLevel.Warn);
                return EmptyMatchCollection(re, input);
            }
        }

        public new static System.Text.RegularExpressions.MatchCollection Matches(string input, string pattern)
        {
            // Uses RegexOptions.None and the default match timeout.
            return Matches(input, pattern, RegexOptions.None);
        }

        public new static String Replace(String input, String pattern, MatchEvaluator evaluator, RegexOptions options, TimeSpan matchTimeout)
        {
            var re = new System.Text.RegularExpressions.Regex(pattern, options, matchTimeout);
            try
            {
                // Replace builds its result in one pass, so a timeout leaves no partial result.
                return re.Replace(input, evaluator);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Empty, RegexLoggerLevel.Warn);
                // On timeout the input comes back unchanged, with no replacements applied, even
                // ones before the timeout point.
                return input; 
            }
        }

        public new static String Replace(String input, String pattern, String replacement, RegexOptions options)
        {
            // Uses the default match timeout, set by the process-wide setting or the base class.
            var re = new System.Text.RegularExpressions.Regex(pattern, options);
            try
            {
                return re.Replace(input, replacement);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Empty, RegexLoggerLevel.Warn);
                return input;
            }
        }

        public new static String Replace(String input, String pattern, String replacement)
        {
            // Uses RegexOptions.None and the default match timeout.
            return Replace(input, pattern, replacement, RegexOptions.None);
        }

        public new static String Replace(String input, String pattern, MatchEvaluator evaluator)
        {
            // Uses RegexOptions.None and the default match timeout.
            return Replace(input, pattern, evaluator, RegexOptions.None);
        }

        public new static String Replace(String input, String pattern, MatchEvaluator evaluator, RegexOptions options)
        {
            // Evaluator overload without a timeout; the default match timeout applies.
            var re = new System.Text.RegularExpressions.Regex(pattern, options);
            try
            {
                return re.Replace(input, evaluator);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Empty, RegexLoggerLevel.Warn);
                return input;
            }
        }
        
        public new static String Replace(String input, String pattern, String replacement, RegexOptions options, TimeSpan matchTimeout)
        {
            // Per-call timeout version of the string replacement overload.
            var re = new System.Text.RegularExpressions.Regex(pattern, options, matchTimeout);
            try
            {
                return re.Replace(input, replacement);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Empty, RegexLoggerLevel.Warn);
                return input;
            }
        }

        public new static String[] Split(String input, String pattern, RegexOptions options, TimeSpan matchTimeout)
        {
            var re = new System.Text.RegularExpressions.Regex(pattern, options, matchTimeout);
            try
            {
                // Split returns a fully built array, so the whole split happens inside the try.
                return re.Split(input);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Empty, RegexLoggerLevel.Warn);
                // A timeout yields a one-element array holding the whole input, as if the pattern
                // never matched.
                return new string[] { input };
            }
        }

        public new static String[] Split(String input, String pattern, RegexOptions options)
        {
            // Uses the default match timeout.
            var re = new System.Text.RegularExpressions.Regex(pattern, options);
            try
            {
                return re.Split(input);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Empty, RegexLoggerLevel.Warn);
                return new string[] { input };
            }
        }

        public new static String[] Split(String input, String pattern)
        {
            // Uses RegexOptions.None and the default match timeout.
            return Split(input, pattern, RegexOptions.None);
        }

        /// <summary>
        /// Instance methods log the constructor location, so a timeout report shows where the
        /// pattern was built as well as the stack.
        /// </summary>
        public new bool IsMatch(string input, int startat)
        {
            try
            {
                return base.IsMatch(input, startat);
            }
            catch (RegexMatchTimeoutException ex)
            {
                // The message reads like "Constructed @ Program.Main#42: ".
                LogTimeoutException(ex, String.Format("Constructed @ {0}", _constructorCallerInfo), RegexLoggerLevel.Warn);
                return false;
            }
        }

        public new bool IsMatch(string input)
        {
            // RightToLeft patterns scan backwards, so the start is the input end; for "abc" it is
            // 3, otherwise 0. A null input passes 0 and lets the base call throw.
            return IsMatch(input, RightToLeft && input != null ? input.Length : 0);
        }

        public new System.Text.RegularExpressions.Match Match(string input, int beginning, int length)
        {
            try
            {
                // Searches only the substring from beginning of the given length.
                return base.Match(input, beginning, length);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Format("Constructed @ {0}", _constructorCallerInfo), RegexLoggerLevel.Warn);
                return System.Text.RegularExpressions.Match.Empty;
            }
        }

        /// <summary>
        /// Calls the base overload directly instead of computing a start position, because the base
        /// class chooses the start for RightToLeft itself.
        /// </summary>
        public new System.Text.RegularExpressions.Match Match(string input)
        {
            try
            {
                return base.Match(input);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Format("Constructed @ {0}", _constructorCallerInfo), RegexLoggerLevel.Warn);
                return System.Text.RegularExpressions.Match.Empty;
            }
        }

        public new System.Text.RegularExpressions.Match Match(string input, int startat)
        {
            try
            {
                // startat is checked by the base class; an out-of-range value throws rather than
                // being caught here.
                return base.Match(input, startat);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Format("Constructed @ {0}", _constructorCallerInfo), RegexLoggerLevel.Warn);
                return System.Text.RegularExpressions.Match.Empty;
            }
        }

        public new System.Text.RegularExpressions.MatchCollection Matches(string input, int startat)
        {
            try
            {
                // The base call with startat returns a lazy collection, evaluated just below.
                var mc = base.Matches(input, startat);
                // Reading Count forces all matches inside the try, so a timeout is caught here.
                var count = mc.Count;
                return mc;
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Format("Constructed @ {0}", _constructorCallerInfo), RegexLoggerLevel.Warn);
                // The collection is tied to this instance and input, matching what the base call
                // would have returned.
                return EmptyMatchCollection(this, input);
            }
        }

        public new System.Text.RegularExpressions.MatchCollection Matches(string input)
        {
            // Start is input.Length for RightToLeft and 0 otherwise, for example 5 for "hello"
            // scanned right to left.
            return Matches(input, RightToLeft && input != null ? input.Length : 0);
        }

        public new string Replace(string input, MatchEvaluator evaluator, int count)
        {
            // count limits how many matches are replaced; the start is computed as in IsMatch.
            return Replace(input, evaluator, count, RightToLeft && input != null ? input.Length : 0);
        }

        public new string Replace(string input, MatchEvaluator evaluator, int count, int startat)
        {
            try
            {
                // A timeout discards any replacements made before it, since the result string is
                // never returned.
                return base.Replace(input, evaluator, count, startat);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Format("Constructed @ {0}", _constructorCallerInfo), RegexLoggerLevel.Warn);
                // Returns the original input unchanged on timeout.
                return input;
            }
        }

        public new string Replace(string input, string replacement, int count)
        {
            // Same start rule as the evaluator overload above.
            return Replace(input, replacement, count, RightToLeft && input != null ? input.Length : 0);
        }

        public new string Replace(string input, string replacement, int count, int startat)
        {
            try
            {
                // String replacement form; $ substitutions in replacement are handled by the base
                // class.
                return base.Replace(input, replacement, count, startat);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Format("Constructed @ {0}", _constructorCallerInfo), RegexLoggerLevel.Warn);
                return input;
            }
        }

        public new string Replace(string input, MatchEvaluator evaluator)
        {
            // A count of -1 means replace every match, starting from the input start, or its end for RightToLeft.
            return Replace(input, evaluator, -1, RightToLeft && input != null ? input.Length : 0);
        }

        public new string Replace(string input, string replacement)
        {
            // A count of -1 replaces every match, like the evaluator overload above.
            return Replace(input, replacement, -1, RightToLeft && input != null ? input.Length : 0);
        }

        public new string[] Split(string input, int count, int startat)
        {
            try
            {
                // count caps the number of pieces, so with count 2 at most two strings come back.
                return base.Split(input, count, startat);
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, String.Format("Constructed @ {0}", _constructorCallerInfo), RegexLoggerLevel.Warn);
                // A timeout yields the whole input as the single piece.
                return new string[] { input };
            }
        }

        public new string[] Split(string input)
        {
            // A count of 0 splits on every match.
            return Split(input, 0, RightToLeft && input != null ? input.Length : 0);
        }

        public new string[] Split(string input, int count)
        {
            // Same start rule as the other instance overloads: input end for RightToLeft, else 0.
            return Split(input, count, RightToLeft && input != null ? input.Length : 0);
        }

        private static System.Text.RegularExpressions.MatchCollection EmptyMatchCollection(System.Text.RegularExpressions.Regex re, string input)
        {
            // Builds a MatchCollection through reflection because the type has no public
            // constructor.
            var ty = typeof(System.Text.RegularExpressions.MatchCollection);
            // Arguments for the non-public constructor: the regex, the input and three zero
            // values; the constructor that fits them is chosen by the runtime.
            object[] args = { re, input, 0, 0, 0 };
            var mc = (System.Text.RegularExpressions.MatchCollection)ty.Assembly.CreateInstance(ty.FullName, false, BindingFlags.NonPublic | BindingFlags.Instance, null, args, null, null);
            // Setting the private _done flag marks the collection as already complete, so reading
            // it does not start a new scan of the input.
            ty.GetField("_done", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mc, true);
            return mc;
        }

        private static void LogTimeoutException(RegexMatchTimeoutException ex, String msg, RegexLoggerLevel level)
        {
            // For a 5000-character input only the first 200 characters are logged; a 50-character
            // input is logged whole.
            Log(
                $"Regex {ex.Pattern} timed out after {ex.MatchTimeout.TotalMilliseconds}ms ! {msg}\nInput (possibly truncated):\n{ex.Input.Substring(0, Math.Min(MaxInputToLog, ex.Input.Length))}\nStackTrace:{GetHelpfulStackTrace()}",
                level);
        }

        /// <summary>
        /// The caller attributes here capture LogTimeoutException, the only caller in this file, so
        /// the user's location comes from the stack trace and constructor info in the message.
        /// </summary>
        private static void Log(
            string msg,
            RegexLoggerLevel level,
            [CallerFilePath] string callerFile = "",
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int callerLine = 0)
        {
            // When no logger is set, the message is built and then dropped.
            _loggerFunctor?.Invoke(
                msg,
                level,
                callerFile,
                callerName,
                callerLine);
        }

        private static string GetHelpfulStackTrace()
        {
            // Environment.StackTrace is taken here, so the frames reflect the thread and call that
            // hit the timeout.
            var sts = new List<string>(Environment.StackTrace.Split('\n'));
            // Drops the frame that reads the stack trace, this method's own frame and every frame
            // whose line names Regex.cs, leaving the caller's frames; frames without file info are
            // not removed by the second test.
            sts = sts.Where(x => !x.Contains("StackTrace") && !x.Contains("Regex.cs")).ToList();
            return String.Join("\n", sts);
        }

        /// <summary>
        /// Records the caller location and returns this same instance, so it can be chained onto an
        /// existing Regex at the point where it is used.
        /// </summary>
        public Regex From(
            [CallerFilePath] string callerFile = "",
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int callerLine = 0)
        {
            this._fromCallerInfo = Path.GetFileNameWithoutExtension(callerFile) + "." + callerName + "#" + callerLine.ToString() + ": ";
            return this;
        }

    }
}
