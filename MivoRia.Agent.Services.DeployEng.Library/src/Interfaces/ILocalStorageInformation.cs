using System;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// Name, version and timestamp of a stored file.
    /// </summary>
    public interface ILocalStorageInformation
    {
        string FileName { get; }
        string VersionString { get; }
        DateTime FileTimestamp { get; }
    }
}
