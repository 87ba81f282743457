using System;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// Version and timestamp of a locator script.
    /// </summary>
    public interface ILocatorInformation
    {
        string VersionString { get; }
        DateTime FileTimestamp { get; }
    }
}
