using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Monitor
{
    /// <summary>
    /// Monitor query that redirects the user to the 'FileSystemService' web UI.
    /// </summary>
    public class MonitorFileSystemServiceSingleton : IMonitorQuery
    {
        public const string
            MonitorNameStatic = "file-system-service",
            ClassName = "MonitorFileSystemServiceSingleton";

        #region Storage

        private static object _lockMonitor = new object();

        private static MonitorFileSystemServiceSingleton _instance;

        #endregion // Storage

        #region Properties

        /// <summary>
        /// Static public reference to '_instance'.
        /// </summary>
        public static MonitorFileSystemServiceSingleton Instance
        {
            get
            {
                return _instance;
            }
        }
        #endregion // Properties



        #region Public IMonitorQuery Interface Improvements (Instance / Methods)
        #region Construct / Destructors / Initialize

        /// <summary>
        /// This curtails default / accidental intializations of this class without 'Init'.
        /// </summary>
        protected MonitorFileSystemServiceSingleton()
        { }

        /// <remarks>
        /// This methods auto-registers this instance in the 'IMonitorQuery' container (or your class pointing to it).
        /// </remarks>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public static MonitorFileSystemServiceSingleton Init()
        {
            lock (_lockMonitor)
            {
                // A second Init throws instead of registering a second instance with the query
                // container.
                if (_instance == null)
                {
                    _instance = new MonitorFileSystemServiceSingleton();
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }
        #endregion

        #endregion Public IMonitorQuery Interface Improvements (Instance / Methods)



        #region IMonitorQuery Interface Methods (PROPERTIES ONLY)

        /// <summary>
        /// This MUST match (case-insensitive) the name used to invoke monitor results in the URL string.<br />
        /// This value is automatically verified for uniqueness upon component registration.
        /// </summary>
        public string MonitorName
        {
            get
            {
                return MonitorNameStatic;
            }
        }

        public string MonitorDescription
        {
            get
            {
                return "This is used for redirecting the user to the 'FileSystemService' file-monitoring UI.";
            }
        }

        #endregion IMonitorQuery Interface Methods (PROPERTIES ONLY)



        #region IMonitorQuery Interface Methods (METHODS ONLY)

        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            // Points to the same host the request came to, on the service's web port, over plain
            // http; responseContext must not be null here.
            var urlWebOverride = $"http://{responseContext.RequestHost}:{FileSystemCompatibility.WcfFileSystemServicePortWeb}/filesystemservice/web/query";
            responseContext.Redirect(urlWebOverride);
            // The empty body relies on the redirect set above.
            return string.Empty;
        }
        #endregion IMonitorQuery Interface Methods (METHODS ONLY)
    }
}
