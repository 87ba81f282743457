/*
 * Carries one log entry's UTC timestamp, level and message as event data. The fields are set once
 * by the internal constructor and are exposed only through getters.
 */
using System;
using Interfaces = MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Log
{
    public class LoggerEventArgs : EventArgs
    {
        private DateTime _utcTimestamp;
        private Interfaces.LoggerLevel _level;
        private string _msg;

        public Interfaces.LoggerLevel Level { get { return _level; } }
        public string Message { get { return _msg; } }
        public DateTime UtcTimestamp { get { return _utcTimestamp; } }

        /// <summary>
        /// Internal, so only code in this assembly can create these arguments.
        /// </summary>
        internal LoggerEventArgs(DateTime utcTimestamp, Interfaces.LoggerLevel level, string msg)
        {
            _utcTimestamp = utcTimestamp;
            _level = level;
            _msg = msg;
        }
    } // class LoggerEventArgs
} // namespace MivoRia.Common.Core.Log
