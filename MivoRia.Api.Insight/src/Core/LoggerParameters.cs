/*
 * Holds the ApplyAll and RemoveAll LoggerOptions used to build a logger, settable by property or
 * by the constructor, which takes removeAll first and applyAll second.
 */
namespace MivoRia.Api.Insight.Core {
	using MivoRia.Common.Interfaces.Core;

	public class LoggerParameters {
		private LoggerOptions _applyAll;
		private LoggerOptions _removeAll;

		public LoggerOptions ApplyAll {
			get { return _applyAll; }
			set { _applyAll = value; }
		}

		public LoggerOptions RemoveAll {
			get { return _removeAll; }
			set { _removeAll = value; }
		}

		public LoggerParameters() { }

		public LoggerParameters(LoggerOptions removeAll, LoggerOptions applyAll) {
			RemoveAll = removeAll;
			ApplyAll = applyAll;
		}
	}
}
