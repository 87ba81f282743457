using System;
using MivoRia.Agent.Services.Messages;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// A download requested from the CommEng, known by the id of the request message.
    /// </summary>
    public interface IDownloadPendingContext
    {
        UniqueMessageId MessageId { get; }
        DateTime Requested { get; }
        IInstallAgentParameters Parameters { get; }
        string DownloadedFilePath { get; }
        void SetDownloadedFilePath(string downloadedFilePath);
    }
}
