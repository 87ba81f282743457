/*
 * Measures the time between Start and Stop and writes one formatted line to a logger at a chosen
 * level. The constructor stores the logger, title, level and threshold, then calls Start, so
 * timing begins at construction. Stop computes the span and skips output when the span falls under
 * the minimum threshold. Otherwise it builds the message in a reused StringBuilder and routes it
 * by level, passing Options only when the logger is a Logger.
 */
using MivoRia.Common.Core.Utility;
using Interfaces = MivoRia.Common.Interfaces.Core;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace MivoRia.Common.Core.Log
{
    public class LoggerTimer
    {
        private DateTime _utcStartTime;
        private Interfaces.ILogger _log;
        private Interfaces.LoggerOptions _options;
        private long _counter;
        private string _suffix;
        private string _title;
        private TimeSpan _span;
        private Interfaces.LoggerLevel _level = Interfaces.LoggerLevel.Info;
        private StringBuilder _msg = new StringBuilder();
        private TimeSpanUtility.Format _spanFormat = TimeSpanUtility.Format.HHMISSMSC;

        /// <summary>
        /// Read only at construction, when no explicit minimum is passed, so changing it later does
        /// not affect existing timers.
        /// </summary>
        public static double? DefaultMinMillisecondsToLog { get; set; } = null;

        public LoggerTimer()
            : this(log:null, title:null, level:Interfaces.LoggerLevel.Info)
        { }
        public LoggerTimer(Interfaces.ILogger log, double? minimumMillisecondsToLog=null)
            : this(log, title:null, level:Interfaces.LoggerLevel.Info, minMillisecondsToLog:minimumMillisecondsToLog)
        { }
        public LoggerTimer(Interfaces.ILogger log, string title, double? minimumMillisecondsToLog = null)
            : this(log, title, level:Interfaces.LoggerLevel.Info, minMillisecondsToLog:minimumMillisecondsToLog)
        { }
        public LoggerTimer(Interfaces.ILogger log, string title, Interfaces.LoggerLevel level, double? minMillisecondsToLog=null)
        {
            _log = log;
            Title = title;
            _level = level;
            MinMillisecondsToLog = minMillisecondsToLog ?? DefaultMinMillisecondsToLog;

            Start();
        }

        public long Counter { get { return _counter; } set { _counter = value; } }
        public Interfaces.LoggerLevel Level { get { return _level; } set { _level = value; } }
        /// <summary>
        /// Falls back to LoggerSingleton.Log when no logger was given, but Stop checks the field,
        /// so such a timer writes nothing.
        /// </summary>
        public Interfaces.ILogger Log { get { return _log ?? LoggerSingleton.Log; } set { _log = value; } }
        public Interfaces.LoggerOptions Options { get { return _options; } set { _options = value; } }
        public TimeSpan Span { get { return _span; } }
        public TimeSpanUtility.Format SpanFormat
        {
            get { return _spanFormat; }
            set { _spanFormat = value; }
        }
        public double? MinMillisecondsToLog { get; set; }
        public string Suffix { get { return _suffix; } set { _suffix = value != null ? value.Trim() : null; } }
        public string Title { get { return _title; } set { _title = value != null ? value.Trim() : null; } }
        public DateTime UtcStartTime { get { return _utcStartTime; } }

        /// <summary>
        /// Resets the start time, counter and suffix but keeps the title, level and threshold, so
        /// set Suffix after calling Start or it is cleared.
        /// </summary>
        public void Start()
        {
            _utcStartTime = DateTime.UtcNow;
            _suffix = null;
            _counter = 0;
        }
        public void Stop([CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "")
        {
            // upon client code startup, this scope may be running before Application.Common has been initialized
            if (_log == null) return;

            _span = DateTime.UtcNow - _utcStartTime;

            // A negative span still logs. With a minimum of 50, a 30 ms span is skipped and a 50
            // ms span is logged.
            if (MinMillisecondsToLog != null && _span.TotalMilliseconds >= 0 && _span.TotalMilliseconds < (double)MinMillisecondsToLog)
                return;

            Logger log = _log as Logger;

            // Clears the reused builder. With caller file Foo.cs, member Run, title load, counter
            // 1234 and suffix x, the text is Foo.Run load (1,234) (span) (x), with the counter
            // grouped according to the current culture.
            _msg.Length = 0;
            _msg
                .Append(Path.GetFileNameWithoutExtension(callerFile))
                .Append(".")
                .Append(callerName)
                .Append(!string.IsNullOrEmpty(_title) ? " " + _title : string.Empty)
                .Append(" (")
                .AppendFormat("{0:n0}", _counter)
                .Append(") (")
                .Append(TimeSpanUtility.GetString(_span, _spanFormat))
                .Append(")")
                .Append(!string.IsNullOrEmpty(_suffix) ? " (" + _suffix + ")" : string.Empty);

            // Logger instances get the overload that takes Options, and other ILogger
            // implementations get the plain call. Any level not listed, including Info, is logged
            // as Info.
            switch (_level)
            {
                case (Interfaces.LoggerLevel.Debug): if (log != null) log.Debug(_msg.ToString(), _options); else _log.Debug(_msg.ToString()); break;
                case (Interfaces.LoggerLevel.Warn): if (log != null) log.Warn(_msg.ToString(), _options); else _log.Warn(_msg.ToString()); break;
                case (Interfaces.LoggerLevel.Error): if (log != null) log.Error(_msg.ToString(), _options); else _log.Error(_msg.ToString()); break;
                case (Interfaces.LoggerLevel.Fatal): if (log != null) log.Fatal(_msg.ToString(), _options); else _log.Fatal(_msg.ToString()); break;
                default: if (log != null) log.Info(_msg.ToString(), _options); else _log.Info(_msg.ToString()); break;
            }
        }
    } // class LoggerTimer
} // namespace MivoRia.Common.Core.Log
