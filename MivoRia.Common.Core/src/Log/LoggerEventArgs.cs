using System;
using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Common.Core.Log
{
    /// <summary>
    /// Event data raised for each logged message; all three values are fixed at construction and
    /// are read-only afterwards.
    /// </summary>
    public class LoggerEventArgs : EventArgs
    {
        #region Fields

        DateTime _utcTimestamp;
        LoggerLevel _level;
        string _msg;

        #endregion

        #region Properties

        /// <summary>
        /// Logging level of the message; the singleton adds 1 to its numeric value when recording
        /// it as a metric ID.
        /// </summary>
        public LoggerLevel Level
        {
            get { return _level; }
        }

        /// <summary>
        /// Gets the message to log.
        /// </summary>
        public string Message
        {
            get { return _msg; }
        }

        /// <summary>
        /// Gets the UTC timestamp of this event.
        /// </summary>
        public DateTime UtcTimestamp
        {
            get { return _utcTimestamp; }
        }

        #endregion

        #region Ctors and Init

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggerEventArgs"/> class.
        /// </summary>
        /// <param name='utcTimestamp'>The UTC timestamp.</param>
        /// <param name='level'>The logging level.</param>
        /// <param name='msg'>The message.</param>
        internal LoggerEventArgs(DateTime utcTimestamp,
            LoggerLevel level, string msg)
        {
            _utcTimestamp = utcTimestamp;
            _level = level;
            _msg = msg;
        }

        #endregion
    }
}
