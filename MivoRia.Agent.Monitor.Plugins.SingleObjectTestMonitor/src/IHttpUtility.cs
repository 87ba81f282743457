/*
 * Disposable helper that parses an HTTP status line into HttpResponseStatus.
 */
using System;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    internal interface IHttpUtility : IDisposable
    {
        HttpResponseStatus SafeParseResponseStatusLine(string statusLine);
    }
}
