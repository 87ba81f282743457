using System;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Interfaces
{
    /// <summary>
    /// Defines a client that queries BGP route data.
    /// </summary>
    internal interface IBgpClient
    {
        /// <summary>
        /// Performs the request
        /// </summary>
        /// <param name="policy">
        /// The session policy.
        /// </param>
        /// <param name="prefix">
        /// The prefix to submit as a request.
        /// </param>
        /// <param name="cancellationToken">
        /// Specifies to cancel the request.
        /// </param>
        /// <returns>
        /// The results of the BGP test as a <see cref="string"/>
        /// </returns>
        string Get(BgpMonitorTestSessionPolicy policy, Uri prefix, CancellationToken cancellationToken);
    }
}
