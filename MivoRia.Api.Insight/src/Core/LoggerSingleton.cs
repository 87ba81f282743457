namespace MivoRia.Api.Insight.Core {
    using System;
    using MivoRia.Common.Interfaces.Core;

    /// <summary>
    /// Process-wide holder for one logger; Init may succeed only once until Finish resets it.
    /// </summary>
    public class LoggerSingleton {
        private static object _lockObject = new object();
        private static LoggerSingleton _instance;
		private static ILogger _log;

        /// <summary>
        /// The setter bypasses the lock and the one-time check, so assigning here replaces the
        /// logger without marking the singleton as initialized.
        /// </summary>
        public static ILogger Log {
			get { return _log; }
			set { _log = value; }
        }

        protected LoggerSingleton(LoggerOptions removeAll, LoggerOptions applyAll) {
            _log = new Logger(new LoggerParameters(removeAll, applyAll));
        }

		protected LoggerSingleton(LoggerParameters parameters) {
            _log = new Logger(parameters);
        }

        protected LoggerSingleton(Logger log) {
            _log = log;
        }

		/// <summary>
        /// Returns the initialized 'Logger' instance.
        /// Only to be called at the very beginning of the lifecycle of the process, usually in the static initializer of the executable.
        /// </summary>
		public static ILogger Init() { return Init(LoggerOptions.None, LoggerOptions.None); }

        /// <summary>
        /// Returns the initialized 'Logger' instance.
        /// Only to be called at the very beginning of the lifecycle of the process, usually in the static initializer of the executable.
        /// </summary>
        public static ILogger Init(LoggerOptions removeAll, LoggerOptions applyAll) {
			// The lock makes the null check and the assignment atomic, so two threads racing to
			// initialize cannot both succeed.
			lock (_lockObject) {
                if (null == _instance) {
                    _instance = new LoggerSingleton(removeAll, applyAll);
				}
				else {
					// A second Init call fails rather than silently replacing the logger already
					// handed out.
					throw new InvalidOperationException("The 'LoggerSingleton' has already been initialized.");
				}
			}
            // Read outside the lock; a concurrent Finish could make this return null.
            return _log;
        }

		/// <summary>
        /// Returns the initialized 'Logger' instance.
        /// Only to be called at the very beginning of the lifecycle of the process, usually in the static initializer of the executable.
        /// </summary>
		public static ILogger Init(LoggerParameters parameters) {
            lock (_lockObject) {
                if (null == _instance) {
                    _instance = new LoggerSingleton(parameters);
                }
                else {
                    throw new InvalidOperationException("The 'LoggerSingleton' has already been initialized.");
                }
            }
            return _log;
        }

		/// <summary>
        /// Returns the initialized 'Logger' instance.
        /// Only to be called at the very beginning of the lifecycle of the process, usually in the static initializer of the executable.
        /// </summary>
        public static ILogger Init(Logger log) {
            lock (_lockObject) {
                if (null == _instance) {
                    _instance = new LoggerSingleton(log);
                }
                else {
                    throw new InvalidOperationException("The 'LoggerSingleton' has already been initialized.");
                }
            }
            return _log;
        }

		/// <summary>
		/// Clears the logger and the instance so Init can be called again; calling it when not
		/// initialized does nothing.
		/// </summary>
		public static void Finish() {
			lock (_lockObject) {
				if (null != _instance) {
					_log = null;
					_instance = null;
				}
			}
		}
	}
}
