/*
 * Disposable downloader that returns the raw bytes at a CRL distribution point URL and can be
 * cancelled.
 */
using System;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal interface ICrlDownloader : IDisposable
    {
        byte[] Download(Uri cdpUrl, CancellationToken cancellationToken);
    }
}
