using MivoRia.Agent.Services.Messages;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// The downloads requested from the CommEng and those arrived.
    /// </summary>
    public interface IDownloadQueues
    {
        bool DownloadsCompleted { get; }
        void Enqueue(IDownloadPendingContext downloadPending);
        void DownloadArrived(UniqueMessageId messageId, string downloadedFilePath);
        void ClearQueues();
    }
}
