/*
 * Keeps locator script files in the directory named by the policy and picks the most recently
 * written one. It reads that file's version from its name using the policy's regular expression.
 * When no file matches, or the newest name yields no version, the base class's default record is
 * returned instead.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Common.Shared.SafeRegex;
using System;
using System.IO;
using System.Linq;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    internal class LocatorScriptStorage : LocalStorageBase, ILocatorScriptStorage
    {
        public LocatorScriptStorage(
            IContainerScopeProvider containerProvider,
            IDeployEngPolicy deployEngPolicy,
            IOperatingSystemInfo operatingSystemInfo,
            ICancellationToken cancellationToken     
        ) : base(containerProvider, deployEngPolicy, operatingSystemInfo, cancellationToken)
        {
        }

        public virtual string GetVersionStringFromFileName(string fileName)
        {
            string versionString = string.Empty;
            // The pattern must define a named group called version. A name that does not match, or
            // a match whose version group is empty or undefined, throws FileNotFoundException,
            // which GetLatestFileInformation treats as no usable file.
            var m = new Regex(DeployEngPolicy.LocatorScriptFileNamePattern).Match(fileName);
            if (m.Success)
            {
                versionString = m.Groups["version"].Value;
                if (string.IsNullOrEmpty(versionString))
                {
                    throw new FileNotFoundException("version missing from file name.");
                }
            }
            else
            {
                throw new FileNotFoundException("Unable to match required file name pattern.");
            }
            return versionString;
        }

        /// <inheritdoc />
        override public ILocalStorageInformation GetLatestFileInformation()
        {
            // The directory is used as returned, without the drive prefix that GetPath adds, so a
            // relative value resolves against the process's current directory.
            var path = GetLocalStorageDirectory();
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            var directoryInfo = new DirectoryInfo(path);
            // LocatorScriptFileSuffix is the GetFiles search pattern, so it needs wildcard form to
            // match more than one exact name. Files are ranked by the last-write time that
            // WriteInternal set.
            var fileInfo = directoryInfo.GetFiles(DeployEngPolicy.LocatorScriptFileSuffix, SearchOption.TopDirectoryOnly).
                OrderByDescending(f => f.LastWriteTime).
                FirstOrDefault(); // Last file written gets priority.
            if (fileInfo == null)
            {   // when no files are present -- return a default script information
                // that is 'very old' to force a download.
                return GetDefaultLocalStorageInformation();
            }
            string versionString;
            try
            {
                versionString = this.GetVersionStringFromFileName(fileInfo.Name);
            }
            catch (FileNotFoundException)
            {
                // Only the newest file is considered; if its name gives no version, older files
                // are not tried.
                return GetDefaultLocalStorageInformation();
            }
            // The UTC last-write time is used, which matches the UTC value WriteInternal stamped
            // on the file.
            return ContainerProvider.GlobalScope.Resolve<ILocalStorageInformation>(
                new NamedParameter("fileName", fileInfo.FullName),
                new NamedParameter("versionString", versionString),
                new TypedParameter(typeof(DateTime), fileInfo.LastWriteTimeUtc)
            );
        }

        override protected string GetLocalStorageDirectory()
        {
            return DeployEngPolicy.LocatorScriptsDirectory;
        }
    }
}
