using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Interfaces
{
    /// <summary>
    /// Results are reference types, so Process can return null.
    /// </summary>
    internal interface IResponseProcessor<out TResponse>
        where TResponse : class
    {
        /// <summary>
        ///     Processes the response data into a TResponse object
        /// </summary>
        TResponse Process(byte[] responseData, CancellationToken cancellationToken);
    }
}
