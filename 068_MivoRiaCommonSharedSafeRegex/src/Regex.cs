using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace MivoRia.Common.Shared.SafeRegex
{
    /// <summary>
    /// A drop in replacement for Regex - catches match timeouts and returns default "no match" results instead of throwing.
    /// </summary>
    public class Regex : System.Text.RegularExpressions.Regex
    {
        public const string RegexDefaultMatchTimeoutKey = "REGEX_DEFAULT_MATCH_TIMEOUT";

        /// <summary>
        /// Upper limit on the number of input characters written into a timeout log message.
        /// </summary>
        private const int MaxInputToLog = 200;

        private string _constructorCallerInfo;
        private string _fromCallerInfo;
        /// <summary>
        /// A single static logger is shared by every instance; the most recent call to
        /// SetLoggerFunctor replaces any earlier one.
        /// </summary>
        private static Action<string, RegexLoggerLevel, string, string, int> _loggerFunctor = null;

        /// <summary>
        /// Set global default match timeout for the current app domain and optionally the logger.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="loggerFunctor"></param>
        /// <returns></returns>
        public static bool InitDefaultRegexTimeout(TimeSpan t, Action<string, RegexLoggerLevel, string, string, int> loggerFunctor = null)
        {
            // The AppDomain data key is read by the framework when it computes its default match
            // timeout, so this only affects regexes whose default is computed after this call.
            AppDomain.CurrentDomain.SetData(RegexDefaultMatchTimeoutKey, t);

            if (loggerFunctor != null)
            {
                SetLoggerFunctor(loggerFunctor);
            }

            return true;
        }
        
        /// <summary>
        /// The memberwise field corresponding to DefaultMatchTimeout
        /// </summary>
        /// <param name="ts"></param>
        /// <returns></returns>
        public static TimeSpan ForceChangeDefautMatchTimeout(TimeSpan ts)
        {
            // Forces the memberwise field to be set with reflection.
            Type t = typeof(System.Text.RegularExpressions.Regex);
            // DefaultMatchTimeout is a non-public static field of the base class, so it is reached
            // through reflection; if the field is renamed or removed, f is null and the next line
            // throws NullReferenceException.
            FieldInfo f = t.GetField("DefaultMatchTimeout", BindingFlags.Static | BindingFlags.NonPublic);
            f.SetValue(null, ts);

            return ts;
        }

        /// <summary>
        /// Set a new logger handler.
        /// The signature should be Action&lt;string, RegexLoggerLevel, string, string, int&gt; loggerFunctor
        /// </summary>
        /// <param name="loggerFunctor"></param>
        public static void SetLoggerFunctor(Action<string, RegexLoggerLevel, string, string, int> loggerFunctor)
        {
            _loggerFunctor = loggerFunctor;
        }
        #region single default match timeout constructor

        /// <summary>
        /// Create a Regex with super cheap added constructor parameters to allow for helpful logging.
        /// Currently these params are autofilled by the compiler.
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="callerFile"></param>
        /// <param name="callerName"></param>
        /// <param name="callerLine"></param>
        public Regex(string pattern
            , [CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0) : this(pattern, RegexOptions.None, callerFile, callerName, callerLine)
        {
        }

        /// <summary>
        /// Create a Regex with super cheap added constructor parameters to allow for helpful logging.
        /// Currently these params are autofilled by the compiler.
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="options"></param>
        /// <param name="callerFile"></param>
        /// <param name="callerName"></param>
        /// <param name="callerLine"></param>
        public Regex(string pattern, RegexOptions options
            , [CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0) : base(pattern, options)
        {
            // Records the compiler-supplied file, member and line of the construction site, for
            // example "Parser.Load#42: ", so timeout logs from instance methods show where the
            // regex was created.
            _constructorCallerInfo = Path.GetFileNameWithoutExtension(callerFile) + "." + callerName + "#" + callerLine + ": ";
        }

        /// <summary>
        /// Create a Regex with super cheap added constructor parameters to allow for helpful logging.
        /// Currently these params are autofilled by the compiler.
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="options"></param>
        /// <param name="matchTimeout"></param>
        /// <param name="callerFile"></param>
        /// <param name="callerName"></param>
        /// <param name="callerLine"></param>
        public Regex(string pattern, RegexOptions options, TimeSpan matchTimeout
            , [CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0) : base(pattern, options, matchTimeout)
        {
            // Same caller-info format as the other constructor, used in timeout messages from
            // instance methods.
            _constructorCallerInfo = Path.GetFileNameWithoutExtension(callerFile) + "." + callerName + "#" + callerLine + ": ";
        }
        #endregion

        #region Static Regex methods
        public static readonly TimeSpan MatchTimeout50ms = TimeSpan.FromMilliseconds(50);
        public static readonly TimeSpan MatchTimeout100ms = TimeSpan.FromMilliseconds(100);
        public static readonly TimeSpan MatchTimeout200ms = TimeSpan.FromMilliseconds(200);
        public static readonly TimeSpan MatchTimeout500ms = TimeSpan.FromMilliseconds(500);
        public static readonly TimeSpan MatchTimeoutOneSec = TimeSpan.FromSeconds(1);
        public static readonly TimeSpan MatchTimeoutTwoSec = TimeSpan.FromSeconds(2);
        public static readonly TimeSpan MatchTimeoutTenSec = TimeSpan.FromSeconds(10);

        public enum RegexLoggerLevel
        {
            Debug = 1,
            Info = 2,
            Warn = 3,
            Error = 4
        }

        /// <summary>
        /// i.e. Does the regex have a match in the input
        /// </summary>
        /// <param name="input">input to search</param>
        /// <param name="pattern">pattern to use to search</param>
        /// <returns>true if match found</returns>
        public static bool IsMatch(string input, string pattern)
        {
            return IsMatch(input, pattern, RegexOptions.None);
        }

        /// <summary>
        /// i.e. Does the regex have a match in the input
        /// </summary>
        /// <param name="input">input to search</param>
        /// <param name="pattern">pattern to use to search</param>
        /// <param name="options">options to use with the regex</param>
        /// <returns>true if match found</returns>
        public static bool IsMatch(string input, string pattern, RegexOptions options)
        {
            try
            {
                return System.Text.RegularExpressions.Regex.IsMatch(input, pattern, options);
            }
            catch (RegexMatchTimeoutException ex) 
            { 
                // Static calls have no construction site, so only an empty message is appended to
                // the log line.
                LogTimeoutException(ex, string.Empty); 
                return false; 
            }
        }

        /// <summary>
        /// i.e. Does the regex have a match in the input
        /// </summary>
        /// <param name="input">input to search</param>
        /// <param name="pattern">pattern to use to search</param>
        /// <param name="options">options to use with the regex</param>
        /// <param name="matchTimeout">timeout in TimeSpan for the regex</param>
        /// <returns>true if match found</returns>
        public static bool IsMatch(string input, string pattern, RegexOptions options, TimeSpan matchTimeout)
        {
            try
            {
                return System.Text.RegularExpressions.Regex.IsMatch(input, pattern, options, matchTimeout);
            }
            catch (RegexMatchTimeoutException ex) 
            { 
                LogTimeoutException(ex, string.Empty); 
                return false; 
            }
        }

        public static Match Match(string input, string pattern, RegexOptions options)
        {
            try
            {
                return System.Text.RegularExpressions.Regex.Match(input, pattern, options);
            }
            catch (RegexMatchTimeoutException ex) 
            { 
                LogTimeoutException(ex, string.Empty); 
                // Match.Empty has Success false, so callers that check Success treat a timeout as
                // no match.
                return System.Text.RegularExpressions.Match.Empty; 
            }
        }

        public static Match Match(string input, string pattern)
        {
            return Match(input, pattern, RegexOptions.None);
        }

        public static Match Match(string input, string pattern, RegexOptions options, TimeSpan matchTimeout)
        {
            try
            {
                return System.Text.RegularExpressions.Regex.Match(input, pattern, options, matchTimeout);
            }
            catch (RegexMatchTimeoutException ex) 
            { 
                LogTimeoutException(ex, string.Empty); 
                return System.Text.RegularExpressions.Match.Empty; 
            }
        }

        /// <summary>
        /// This will return an empty Match Collection on a match timeout.
        /// Note - the collection is exhausted before returning, which costs additional compute time.
        /// </summary>
        /// <param name="input">input to search</param>
        /// <param name="pattern">patter to search with</param>
        /// <param name="options">options for the regex</param>
        /// <param name="matchTimeout">TimeSpan</param>
        /// <returns>MatchCollection, which can be empty</returns>
        public static MatchCollection Matches(string input, string pattern, RegexOptions options, TimeSpan matchTimeout)
        {
            // An explicit instance is built so that the same regex can be passed to
            // EmptyMatchCollection if a timeout occurs.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(pattern, options, matchTimeout);
            
            try
            {
                // Reading Count forces the lazily evaluated collection to run every match now,
                // inside this try, so a timeout is caught here instead of surfacing later when the
                // caller enumerates the result.
                MatchCollection matches = re.Matches(input); int count = matches.Count;
                return matches;
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, string.Empty);
                return EmptyMatchCollection(re, input);
            }
        }

        public static MatchCollection Matches(string input, string pattern, RegexOptions options)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(pattern, options);
            
            try
            {
                // Count forces every match to be found here so any timeout is thrown inside this
                // try rather than during later enumeration by the caller.
                MatchCollection matches = re.Matches(input); int count = matches.Count;
                return matches;
            }
            catch (RegexMatchTimeoutException ex)
            {
                LogTimeoutException(ex, string.Empty);
                return EmptyMatchCollection(re, input);
            }
            
        }

        public static MatchCollection Matches(string input, string pattern)
        {
            return Matches(input, pattern, RegexOptions.None);
        }

        public static string Replace(string input, string pattern, MatchEvaluator evaluator, RegexOptions options, TimeSpan matchTimeout)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(pattern, options, matchTimeout);
            
            // On timeout the input is returned unchanged, so none of the replacements are applied,
            // even if some matches had already been found.
            try { return re.Replace(input, evaluator); }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, string.Empty); return input; }
        }

        public static string Replace(string input, string pattern, string replacement, RegexOptions options)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(pattern, options);
            
            try { return re.Replace(input, replacement); }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, string.Empty); return input; }
        }

        public static string Replace(string input, string pattern, string replacement)
        {
            return Replace(input, pattern, replacement, RegexOptions.None);
        }

        public static string Replace(string input, string pattern, MatchEvaluator evaluator)
        {
            return Replace(input, pattern, evaluator, RegexOptions.None);
        }

        public static string Replace(string input, string pattern, MatchEvaluator evaluator, RegexOptions options)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(pattern, options);

            try { return re.Replace(input, evaluator); }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, string.Empty); return input; }
        }

        public static string Replace(string input, string pattern, string replacement, RegexOptions options, TimeSpan matchTimeout)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(pattern, options, matchTimeout);

            try { return re.Replace(input, replacement); }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, string.Empty); return input; }
        }

        public static string[] Split(string input, string pattern, RegexOptions options, TimeSpan matchTimeout)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(pattern, options, matchTimeout);
            
            try { return re.Split(input); }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, string.Empty); return new string[] { input }; }
        }

        public static string[] Split(string input, string pattern, RegexOptions options)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(pattern, options);
            
            try { return re.Split(input); }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, string.Empty); return new string[] { input }; }
        }

        public static string[] Split(string input, string pattern)
        {
            return Split(input, pattern, RegexOptions.None);
        }

        #endregion

        #region non-static Regex methods

        public bool IsMatch(string input, int startat)
        {
            try { return base.IsMatch(input, startat); }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, "Constructed @ " + _constructorCallerInfo); return false; }
        }

        public bool IsMatch(string input)
        {
            return IsMatch(input, RightToLeft && input != null ? input.Length : 0);
        }

        public Match Match(string input, int beginning, int length)
        {
            try { return base.Match(input, beginning, length); }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, "Constructed @ " + _constructorCallerInfo); return System.Text.RegularExpressions.Match.Empty; }
        }

        public Match Match(string input)
        {
            try { return base.Match(input); }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, "Constructed @ " + _constructorCallerInfo); return System.Text.RegularExpressions.Match.Empty; }
        }

        public Match Match(string input, int startat)
        {
            try { return base.Match(input, startat); }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, "Constructed @ " + _constructorCallerInfo); return System.Text.RegularExpressions.Match.Empty; }
        }

        public MatchCollection Matches(string input, int startat)
        {
            // Count is read to force full evaluation inside the try; without it a timeout would be
            // thrown during the caller's enumeration, outside this handler.
            try { MatchCollection matches = base.Matches(input, startat); int count = matches.Count; return matches; }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, "Constructed @ " + _constructorCallerInfo); return EmptyMatchCollection(this, input); }
        }

        public MatchCollection Matches(string input)
        {
            return Matches(input, RightToLeft && input != null ? input.Length : 0);
        }

        public string Replace(string input, MatchEvaluator evaluator, int count)
        {
            return Replace(input, evaluator, count, RightToLeft && input != null ? input.Length : 0);
        }

        public string Replace(string input, MatchEvaluator evaluator, int count, int startat)
        {
            try { return base.Replace(input, evaluator, count, startat); }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, "Constructed @ " + _constructorCallerInfo); return input; }
        }

        public string Replace(string input, string replacement, int count)
        {
            return Replace(input, replacement, count, RightToLeft && input != null ? input.Length : 0);
        }

        public string Replace(string input, string replacement, int count, int startat)
        {
            try { return base.Replace(input, replacement, count, startat); }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, "Constructed @ " + _constructorCallerInfo); return input; }
        }

        public string Replace(string input, MatchEvaluator evaluator)
        {
            // A count of -1 means replace every match, starting from the input start, or its end for RightToLeft.
            return Replace(input, evaluator, -1, RightToLeft && input != null ? input.Length : 0);
        }

        public string Replace(string input, string replacement)
        {
            return Replace(input, replacement, -1, RightToLeft && input != null ? input.Length : 0);
        }

        public string[] Split(string input, int count, int startat)
        {
            try { return base.Split(input, count, startat); }
            catch (RegexMatchTimeoutException ex) { LogTimeoutException(ex, "Constructed @ " + _constructorCallerInfo); return new string[] { input }; }
        }

        public string[] Split(string input)
        {
            // A count of 0 means no limit on the number of pieces.
            return Split(input, 0, RightToLeft && input != null ? input.Length : 0);
        }

        public string[] Split(string input, int count)
        {
            return Split(input, count, RightToLeft && input != null ? input.Length : 0);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Builds an empty MatchCollection through reflection on non-public members, because the
        /// type has no public constructor; it depends on the framework's internal constructor and
        /// field names.
        /// </summary>
        private static MatchCollection EmptyMatchCollection(System.Text.RegularExpressions.Regex re, string input)
        {
            Type t = typeof(MatchCollection);
            // The arguments are the regex, the input and three integer values of zero, in the
            // order the non-public constructor takes them.
            object[] args = { re, input, 0, 0, 0 };
            MatchCollection matches = (MatchCollection)t.Assembly.CreateInstance(t.FullName, false, BindingFlags.Instance | BindingFlags.NonPublic, null, args, null, null);
            // Marking the collection as done makes it report zero matches without ever running the
            // regex again, so enumerating it cannot time out a second time.
            t.GetField("_done", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(matches, true);

            return matches;
        }

        /// <summary>
        /// Timeouts are logged at Warn unless a level is given.
        /// </summary>
        private static void LogTimeoutException(RegexMatchTimeoutException ex, string msg, RegexLoggerLevel level = RegexLoggerLevel.Warn)
        {
            // Only the first MaxInputToLog characters of the input are logged (a 5000-character
            // input logs 200), which keeps large inputs out of the log; Math.Min handles inputs
            // shorter than the limit.
            Log($"Regex {ex.Pattern} timed out after {ex.MatchTimeout.TotalMilliseconds}ms ! {msg}\nInput (possibly truncated):\n{ex.Input.Substring(0, System.Math.Min(MaxInputToLog, ex.Input.Length))}\nStackTrace:{GetHelpfulStackTrace()}"
                , level);
        }

        private static void Log(string msg, RegexLoggerLevel level,
            [CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0)
        {
            // When no logger has been set, timeouts are swallowed silently and the caller still
            // gets the "no match" result.
            _loggerFunctor?.Invoke(msg, level, callerFile, callerName, callerLine);
        }

        private static string GetHelpfulStackTrace()
        {
            List<string> st = new List<string>(Environment.StackTrace.Split('\n'));
            // Drops the frame lines for Environment.StackTrace itself and for this file, so the
            // trace starts at the calling code.
            st = st.Where(x => !x.Contains(nameof(Environment.StackTrace)) && !x.Contains(typeof(Regex).Name + ".cs")).ToList();
            return string.Join("\n", st);
        }
        #endregion

        /// <summary>
        /// Records the call site that invoked From and returns the same instance, not a copy, so
        /// the recorded site is overwritten by each later call.
        /// </summary>
        public Regex From([CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0)
        {
            // This is meant to be an explicit signal from the consuming code that 
            // this function (eg "From") does something different than clone, 
            // and is bit more of an explicit "I know what i am doing" type scenario.
            _fromCallerInfo = Path.GetFileNameWithoutExtension(callerFile) + "." + callerName + "#" + callerLine + ": ";

            return this;
        }
    }
}
