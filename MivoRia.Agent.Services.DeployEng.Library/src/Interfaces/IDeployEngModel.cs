using System;
using MivoRia.Agent.Services.Messages;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// The DeployEng model: subscribes to locator scripts and handles the scripts and downloads that arrive.
    /// </summary>
    public interface IDeployEngModel
    {
        void DoLocatorScriptAvailableMessage(string fileName, DateTime fileTimestamp, byte[] content);
        void DoDownloadAvailableMessage(UniqueMessageId senderId, string filename, DateTime fileTimestamp, byte[] content);
        void SubscribeForLatestLocatorScript();
    }
}
