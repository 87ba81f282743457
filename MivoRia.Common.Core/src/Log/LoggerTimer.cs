/*
 * Measures elapsed wall-clock time from construction or Start until Stop and writes one line
 * describing it to an ILogger. The constructor records the start, so a timer wrapped in a using
 * block, or stopped by hand, covers the span in between; Start resets it for reuse. Stop builds
 * the line from the caller's file and member name, Title, Counter, the formatted span and Suffix.
 * It skips the line when the span is below MinMillisecondsToLog, and otherwise sends it at Level,
 * passing Options only when the target is a concrete Logger.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Common.Core.Log
{
    public class LoggerTimer : IDisposable
    {
        /// <summary>A timer in a using block logs when the block ends.</summary>
        public void Dispose() => Stop();

        #region Fields, Static Fields and Properties

        DateTime _utcStartTime;

        ILogger _log; // May not necessarily be a Logger type

        LoggerOptions _options;

        long _counter = 0;

        LoggerLevel _level = LoggerLevel.Info;

        string _suffix;

        string _title;

        TimeSpan _span;

        /// <summary>
        /// Reused for every Stop of this instance; Stop resets its length before building each
        /// line.
        /// </summary>
        StringBuilder _msg = new StringBuilder();

        TimeSpanUtility.Format _spanFormat = TimeSpanUtility.Format.HHMISSMSC;

        #region DefaultMinMillisecondsToLog

        /// <summary>
        /// Read only in the constructor, so changing it affects timers created afterwards, not
        /// existing ones.
        /// </summary>
        public static double? DefaultMinMillisecondsToLog { get; set; }

        #endregion

        #region MinMillisecondsToLog

        public double? MinMillisecondsToLog { get; set; }

        #endregion

        #region Counter

        public long Counter
        {
            get { return _counter; }
            set { _counter = value; }
        }

        #endregion

        #region Level

        public LoggerLevel Level
        {
            get { return _level; }
            set { _level = value; }
        }

        #endregion

        #region Log

        public ILogger Log
        {
            // Falls back to LoggerSingleton.Log for readers, but Stop checks the field itself, so
            // a timer built with a null logger writes nothing.
            get { return _log ?? LoggerSingleton.Log; }
            set { _log = value; }
        }

        #endregion

        #region Options

        public LoggerOptions Options
        {
            get { return _options; }
            set { _options = value; }
        }

        #endregion

        #region Span

        public TimeSpan Span
        {
            get { return _span; }
        }

        #endregion

        #region SpanFormat

        public TimeSpanUtility.Format SpanFormat
        {
            get { return _spanFormat; }
            set { _spanFormat = value; }
        }

        #endregion

        #region Suffix

        public string Suffix
        {
            get { return _suffix; }
            set
            {
                // Null stays null; any other value is trimmed, so " done " becomes "done". Title
                // follows the same rule.
                if (value == null)
                {
                    _suffix = null;
                    return;
                }

                _suffix = value.Trim();
            }
        }

        #endregion

        #region Title

        public string Title
        {
            get { return _title; }
            set
            {
                if (value == null)
                {
                    _title = null;
                    return;
                }

                _title = value.Trim();
            }
        }

        #endregion

        #region UtcStartTime

        public DateTime UtcStartTime
        {
            get { return _utcStartTime; }
        }

        #endregion

        #endregion

        #region Ctors

        public LoggerTimer() : this(null, null, LoggerLevel.Info)
        {
        }

        public LoggerTimer(ILogger log, double? minimumMillisecondsToLog = default(double?))
            : this(log, null, LoggerLevel.Info, minimumMillisecondsToLog)
        {
        }

        public LoggerTimer(ILogger log, string title, double? minimumMillisecondsToLog = default(double?))
            : this(log, title, LoggerLevel.Info, minimumMillisecondsToLog)
        {
        }

        public LoggerTimer(ILogger log, string title, LoggerLevel level, double? minMillisecondsToLog = default(double?))
        {
            _log = log;
            Title = title;
            _level = level;
            // An explicit argument wins; otherwise the static default at this moment is used,
            // which may itself be null, meaning no threshold.
            MinMillisecondsToLog = minMillisecondsToLog ?? (DefaultMinMillisecondsToLog);
            Start();
        }

        #endregion

        #region Start, Stop and others

        /// <summary>
        /// Reset all instance variables so that <see cref="LoggerTimer"/> object can be used again.
        /// </summary>
        public void Start()
        {
            // Only the start time, Suffix and Counter are reset; Title, Level, Options and the
            // threshold carry over into the next measurement.
            _utcStartTime = DateTime.UtcNow;
            _suffix = null;
            _counter = 0L;
        }

        /// <summary>
        /// Stop this instance.
        /// NOTE: Once this method is called, it doesn't have
        /// to be called again unless <see cref="Start"/> is called again.
        /// </summary>
        public void Stop([CallerFilePath]string callerFile = "",
            [CallerMemberName]string callerName = "")
        {
            // When reached through Dispose, the caller attributes were filled at that call, so the
            // line begins with LoggerTimer.Dispose rather than the user's method.
            if (_log == null)
                return;

            _span = DateTime.UtcNow - _utcStartTime;
            // Example: with a threshold of 50, a 30 ms span returns silently and an 80 ms span is
            // logged; a negative span, as after a clock change, fails the >= 0 test and is logged.
            if (MinMillisecondsToLog.HasValue
                && _span.TotalMilliseconds >= 0
                && _span.TotalMilliseconds < MinMillisecondsToLog.GetValueOrDefault())
                return;

            Logger l = _log as Logger;
            _msg.Length = 0;
            // For callerFile C:\src\Worker.cs, member Run, Title "load", Counter 12345 and Suffix
            // "ok", the line is Worker.Run load (12,345) (span) (ok); an empty Title or Suffix
            // drops its part, and the count's group separator follows the current culture.
            _msg.Append(Path.GetFileNameWithoutExtension(callerFile))
                .Append(".")
                .Append(callerName)
                .Append(!string.IsNullOrEmpty(_title) ? (" " + _title) : (string.Empty))
                .Append(" (").AppendFormat("{0:n0}", _counter)
                .Append(") (").Append(TimeSpanUtility.GetString(_span, _spanFormat)).Append(")")
                .Append(!string.IsNullOrEmpty(_suffix) ? (" (" + _suffix + ")") : (string.Empty));
            // A level not matched by one of these cases produces no output. Options reach only the
            // Logger overloads; other ILogger targets get the plain message.
            switch (_level)
            {
                case LoggerLevel.Info:
                    if (l != null)
                        l.Info(_msg.ToString(), _options);
                    else
                        _log.Info(_msg.ToString());
                    break;
                case LoggerLevel.Debug:
                    if (l != null)
                        l.Debug(_msg.ToString(), _options);
                    else
                        _log.Debug(_msg.ToString());
                    break;
                case LoggerLevel.Warn:
                    if (l != null)
                        l.Warn(_msg.ToString(), _options);
                    else
                        _log.Warn(_msg.ToString());
                    break;
                case LoggerLevel.Error:
                    if (l != null)
                        l.Error(_msg.ToString(), _options);
                    else
                        _log.Error(_msg.ToString());
                    break;
                case LoggerLevel.Fatal:
                    if (l != null)
                        l.Fatal(_msg.ToString(), _options);
                    else
                        _log.Fatal(_msg.ToString());
                    break;
            }
        }

        #endregion
    }
}
