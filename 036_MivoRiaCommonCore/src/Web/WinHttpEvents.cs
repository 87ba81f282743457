using System;
using System.ComponentModel;

namespace MivoRia.Common.Core.Web
{

    #region WinHttpResolveEventArgs

    /// <summary>
    /// Event handler for resolve event.
    /// </summary>
    public class WinHttpResolveEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the host name to be resolved or has been resolved.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets the resolved IP address if resolving was successful;
        /// otherwise, null.
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a custom IP address has been set.
        /// </summary>
        public bool IsOverride { get; set; }

        /// <summary>
        /// A value indicating whether the hostname being resolved has been resolved
        /// previously. If so, this indicates that the WinHttp library has returned
        /// the cached info and that a "network" resolve has not been performed.
        /// </summary>
        public bool WasResolvedPreviously { get; set; }

        /// <summary>
        /// Gets or sets the total time it took to resolve a hostname. This includes
        /// any time spent in the resolve event.
        /// </summary>
        public double? ResolveTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a proxy has been configured to
        /// handle the request.
        /// </summary>
        public bool ProxyInUse { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WinHttpResolveEventArgs"/> class for internal use.
        /// </summary>
        internal WinHttpResolveEventArgs() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WinHttpResolveEventArgs"/> class.
        /// </summary>
        /// <param name="host">Host name, only.</param>
        public WinHttpResolveEventArgs(string host)
        {
            // The public constructor sets only the host; IPAddress stays null until a resolve
            // fills it in.
            Host = host;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WinHttpResolveEventArgs"/> class.
        /// </summary>
        /// <param name="host">Host name.</param>
        /// <param name="ipAddress">IP address.</param>
        internal WinHttpResolveEventArgs(string host, string ipAddress)
        {
            // This internal constructor sets both the host and the resolved address, as a finished
            // lookup would.
            Host = host;
            // A null ipAddress here has the same meaning as a failed resolve.
            IPAddress = ipAddress;
        }
    }

    #endregion WinHttpResolveEventArgs

    #region WinHttpQueryResponseHeadersEventArgs

    /// <summary>
    /// Event handler for receive response headers event.
    /// </summary>
    public class WinHttpQueryResponseHeadersEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WinHttpQueryResponseHeadersEventArgs"/> class.
        /// </summary>
        internal WinHttpQueryResponseHeadersEventArgs() { }
    }

    #endregion WinHttpQueryResponseHeadersEventArgs

    #region WinHttpReadDataEventArgs

    /// <summary>
    /// Event arguments for IWinHttpRequestEvents_OnResponseDataAvailableEventHandler
    /// </summary>
    public class WinHttpReadDataEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the number of bytes read in this iteration.
        /// </summary>
        public int BytesRead { get; private set; }

        /// <summary>
        /// Gets the script read iteration. Normal reads returns 0.
        /// </summary>
        public int ReadIteration { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WinHttpReadDataEventArgs"/> class.
        /// </summary>
        /// <param name="readIteration">The script's read iteration.</param>
        /// <param name="bytesRead">The number of bytes read in this iteration.</param>
        internal WinHttpReadDataEventArgs(int readIteration, int bytesRead)
        {
            // Per the property docs, ReadIteration is 0 for normal reads and only script reads
            // carry a nonzero count.
            ReadIteration = readIteration;
            // BytesRead counts only this iteration, so a listener must add up the values itself to
            // get the total for the response.
            BytesRead = bytesRead;
        }
    }

    #endregion
}
