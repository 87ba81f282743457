using System;
using System.Collections.Generic;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    /// <summary>
    /// For deserialization from the message sent from CommEng to the destination microservice.  
    /// This implements <see cref="IInstallAgentParameters"/>
    /// </summary>
    internal class InstallAgentParameters : IInstallAgentParameters
    {
        /// <inheritdoc />
        public virtual string? PackageSignature { get; set; }

        /// <inheritdoc />
        public virtual string? PackageVersion { get; set; }

        /// <inheritdoc />
        public virtual IReadOnlyList<string>? TargetVersions { get; set; }

        /// <inheritdoc />
        public virtual IReadOnlyList<string>? Urls { get; set; }

        /// <inheritdoc />
        string? IInstallAgentParameters.PackageSignature => PackageSignature;

        /// <inheritdoc />
        string? IInstallAgentParameters.PackageVersion => PackageVersion;

        /// <inheritdoc />
        IReadOnlyList<string>? IInstallAgentParameters.TargetVersions => TargetVersions;

        /// <inheritdoc />
        IReadOnlyList<string>? IInstallAgentParameters.Urls => Urls;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="packageVersion"></param>
        /// <param name="targetVersions"></param>
        /// <param name="urls"></param>
        public InstallAgentParameters(string? packageVersion, IReadOnlyList<string>? targetVersions, IReadOnlyList<string>? urls)
        {
            // PackageSignature is not set here and stays null unless assigned. With no signature,
            // CompareSignatures accepts any local file with a matching name.
            PackageVersion = packageVersion;
            TargetVersions = targetVersions;
            Urls = urls;
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public InstallAgentParameters()
        { /* Required for de-serialization */ }

        /// <inheritdoc />
        void IInstallAgentParameters.SetUrls(IReadOnlyList<string> urls)
        {
            // This is reachable only through the interface. InstallAgentExecutor uses it to store
            // rebuilt URLs. Null is rejected, while an empty list is accepted.
            Urls = urls ?? throw new ArgumentNullException(nameof(urls));
        }
    }
}
