using System;

namespace MivoRia.Common.Core.Web
{
    /// <summary>
    /// Event data for a name resolution step; every property has a public setter, so handlers can
    /// change it after construction.
    /// </summary>
    public class WinHttpResolveEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the host to be resolved.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets the resolved IP Address.
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Gets indicator whether the value at <cref see="IPAddress"/> was set but the MivoRia configuration.
        /// </summary>
        public bool IsOverride { get; set; }

        /// <summary>
        /// Gets indicator whether WinHTTP has already cached the results of this request.
        /// </summary>
        public bool WasResolvedPreviously { get; set; }

        /// <summary>
        /// Resolution time in milliseconds.
        /// </summary>
        public double? ResolveTime { get; set; }

        /// <summary>
        /// Indicator whether or not proxy was used to process this HTTP request.
        /// </summary>
        public bool ProxyInUse { get; set; }

        /// <summary>
        /// Leaves Host and IPAddress null and every flag false until a caller sets them.
        /// </summary>
        internal WinHttpResolveEventArgs() { }

        public WinHttpResolveEventArgs(string host)
        {
            Host = host;
        }

        /// <summary>
        /// Sets IsOverride to nothing; callers that pass an address from configuration must set
        /// that flag themselves.
        /// </summary>
        internal WinHttpResolveEventArgs(string host, string ipAddress)
        {
            Host = host;
            IPAddress = ipAddress;
        }
    }
}
