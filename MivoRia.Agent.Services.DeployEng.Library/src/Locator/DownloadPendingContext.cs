/*
 * Holds one outstanding download request: the message id it was sent under, when it was requested,
 * the install parameters, and later the path where the download landed.
 */
using System;

using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using MivoRia.Agent.Services.Messages;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator;
class DownloadPendingContext : IDownloadPendingContext
{
    public virtual UniqueMessageId MessageId { get; private set; }

    public virtual DateTime Requested { get; private set; }

    public virtual IInstallAgentParameters Parameters { get; private set; }

    public virtual string DownloadedFilePath { get; private set; }

    public DownloadPendingContext(UniqueMessageId messageId, DateTime requested, IInstallAgentParameters parameters)
    {
        MessageId = messageId;
        Requested = requested;
        Parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
    }

    public virtual void SetDownloadedFilePath(string downloadedFilePath)
    {
        // Null throws before anything is stored; DownloadQueues treats a non-empty
        // DownloadedFilePath as the mark that this request's download has arrived.
        DownloadedFilePath = downloadedFilePath ?? throw new ArgumentNullException(nameof(downloadedFilePath));
        if (string.IsNullOrWhiteSpace(downloadedFilePath))
        {
            throw new ArgumentException("Must contain a path name.", nameof(downloadedFilePath));
        }
    }
}
