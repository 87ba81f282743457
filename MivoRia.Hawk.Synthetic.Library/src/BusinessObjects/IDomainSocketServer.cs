/*
 * Contract to start a server on a named endpoint. The server hands received byte arrays to a
 * callback and takes a cancellation token.
 */
using System.Threading;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    public interface IDomainSocketServer
    {
        void Start(string endpointName, System.Action<byte[]> dataReceiverFn, CancellationToken cancellationToken);
    }
}
