using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// ResultsEventArgs provides event objects containing a single <see cref="Results"/> object.
    /// </summary>
    /// <remarks>New <see cref="ResultsEventArgs"/> instance initialized for supplied <see cref="Results"/>.</remarks>
    /// <param name="results"><see cref="Results"/> object to provide.</param>
    public class ResultsEventArgs(Results results) : EventArgs
    {
        /// <summary>
        /// Holds the result set given at construction; this class never replaces it, and only a
        /// read-only property exposes it.
        /// </summary>
        private Results _results = results;

        /// <summary>
        /// Get <see cref="Results"/> object.
        /// </summary>
        public Results ResultsObject => _results;
    }
}
