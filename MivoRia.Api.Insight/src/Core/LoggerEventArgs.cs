/*
 * Carries one log entry's UTC timestamp, level and message as read-only event data; only code in
 * the same assembly can create it, through the internal constructor.
 */
namespace MivoRia.Api.Insight.Core {
	using System;
	using MivoRia.Common.Interfaces.Core;

	public class LoggerEventArgs : EventArgs {
		private DateTime _utcTimestamp;
		private LoggerLevel _level;
		private String _msg;

		public LoggerLevel Level {
			get { return _level; }
		}
		public String Message {
			get { return _msg; }
		}
		public DateTime UtcTimestamp {
			get { return _utcTimestamp; }
		}
		internal LoggerEventArgs(DateTime utcTimestamp, LoggerLevel level, String msg) { 
			_utcTimestamp = utcTimestamp;
			_level = level;
			_msg = msg;
		}
	}
}
