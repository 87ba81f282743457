using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using System;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    /// <summary>
    /// Encapsulates information about a locator script.
    /// </summary>
    internal class LocalStorageInformation : ILocalStorageInformation
    {
        /// <inheritdoc />
        public virtual string FileName { get; private set; }
        /// <inheritdoc />
        public virtual string VersionString { get; private set; }
        /// <inheritdoc />
        public virtual DateTime FileTimestamp { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileName">See <see cref="FileName"/>.</param>
        /// <param name="versionString">See <see cref="VersionString"/>.</param>
        /// <param name="fileTimestamp">See <see cref="FileTimestamp"/>.</param>
        public LocalStorageInformation(string fileName, string versionString, DateTime fileTimestamp)
        {
            // The container resolves this class by the parameter names fileName and versionString
            // and by the DateTime type. Renaming those parameters, or adding a second DateTime
            // parameter, breaks resolution.
            FileName = fileName;
            VersionString = versionString;
            FileTimestamp = fileTimestamp;
        }
    }
}
