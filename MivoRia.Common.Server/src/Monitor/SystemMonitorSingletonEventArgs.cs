using System;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Server.Monitor
{
    /// <summary>
    /// Arguments for monitor events
    /// </summary>
    public class SystemMonitorSingletonEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the caller's dictionary as given, without copying, so later changes to it show
        /// through JsonDictionary.
        /// </summary>
        private IDictionary<string, JsonObject> _jsonDictionary;

        /// <summary>
        /// JSON data received from each monitor
        /// </summary>
        public IDictionary<string, JsonObject> JsonDictionary
        {
            get
            {
                return _jsonDictionary;
            }
        }
        /// <summary>
        /// Instantiate the SystemMonitorSingletonEventArgs instance.
        /// </summary>
        /// <param name="jsonDictionary">
        /// The JSON data from each monitor, keyed by monitor name.
        /// </param>
        internal SystemMonitorSingletonEventArgs(IDictionary<string, JsonObject> jsonDictionary)
        {
            // A null dictionary is stored as is; JsonDictionary then returns null rather than an
            // empty dictionary.
            _jsonDictionary = jsonDictionary;
        }
    }
}
