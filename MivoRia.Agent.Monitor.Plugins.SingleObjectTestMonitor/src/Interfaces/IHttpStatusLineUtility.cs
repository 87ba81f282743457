/*
 * Parses an HTTP status line string into an HttpResponseStatus; the utility itself is disposable.
 */
using System;

using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    interface IHttpStatusLineUtility : IDisposable
    {
        HttpResponseStatus SafeParseResponseStatusLine(string statusLine);
    }
}
