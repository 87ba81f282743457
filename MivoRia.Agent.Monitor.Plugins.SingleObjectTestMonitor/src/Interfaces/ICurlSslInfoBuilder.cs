/*
 * Adds an Append overload tagged with a CurlInfoType that still returns the builder.
 */
using MivoRia.CurlSharp;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal interface ICurlSslInfoBuilder: ICurlLogBuilder
    {
        ICurlSslInfoBuilder Append(CurlInfoType infoType, string message);
    }
}
