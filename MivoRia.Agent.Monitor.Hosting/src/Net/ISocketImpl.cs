/*
 * Exposes the underlying Socket of an implementing object, within this assembly only.
 */
using System.Net.Sockets;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    internal interface ISocketImpl
    {
        Socket Socket { get; }
    }
}
