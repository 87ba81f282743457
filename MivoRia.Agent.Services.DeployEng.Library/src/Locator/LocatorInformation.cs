using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using System;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    /// <summary>
    /// Encapsulates information about a locator script.
    /// </summary>
    internal class LocatorInformation : ILocatorInformation
    {
        /// <inheritdoc />
        public string VersionString { get; set; }

        /// <inheritdoc />
        public DateTime FileTimestamp { get; set; }
    }
}
