/*
 * Tracks the agent installer packages kept in local storage and reports which version is
 * installed. GetVersionStringFromFileName pulls the version out of an installer file name using
 * the policy's file-name pattern and its named version group. GetLatestFileInformation runs the
 * policy's version-check executable from the service directory, reads the version it prints, and
 * builds the expected installer file path for that version and the active configuration
 * environment. The result is an ILocalStorageInformation resolved from the container, or the base
 * class default when the service directory or executable is absent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Autofac;

using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator;

    /// <summary>
    /// This class will manage the meldaLor_HawkSyntheticNodeService.*Release.msi files in the storage directory.
    /// </summary>
    internal class AgentInstallStorage : LocalStorageBase, IAgentInstallStorage
    {
        /// <summary>
        /// <see cref="ISystemPolicy"/>
        /// </summary>
        /// <remarks>
        /// Generally, this should not be used. Until now, it was only needed to get the ActiveConfigurationEnvironment.
        /// </remarks>
        protected virtual ISystemPolicy SystemPolicy { get; }

        /// <inheritdoc cref="LocalStorageBase()"/>
        public AgentInstallStorage(IContainerScopeProvider containerProvider, IDeployEngPolicy deployEngPolicy,
                   ISystemPolicy systemPolicy, IOperatingSystemInfo operatingSystemInfo, ICancellationToken cancellationToken)
            : base(containerProvider, deployEngPolicy, operatingSystemInfo, cancellationToken)
        {
            // Read only for ActiveConfigurationEnvironment, which is lower-cased into the
            // installer file name built in GetLatestFileInformation.
            SystemPolicy = systemPolicy;
        }

       
        /// <inheritdoc />
        /// <remarks>
        /// This uses the Regex pattern from the policy object for the meldaLor_HawkSyntheticNodeService named files.
        /// </remarks>
        public virtual string GetVersionStringFromFileName(string fileName)
        {
            if (fileName is null) { throw new ArgumentNullException(nameof(fileName)); }
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("Must be a valid file name", nameof(fileName));
            }
            string version = string.Empty;

            // The policy pattern must define a group named by DeployEngPolicy.GroupVersion; a
            // failed match and an empty version group both end in FileNotFoundException rather
            // than an empty return.
            var matches = new Regex(DeployEngPolicy.AgentInstallerFileNamePattern).Match(fileName);
            if (matches.Success)
            {
                version = matches.Groups[DeployEngPolicy.GroupVersion].Value;
                if (string.IsNullOrEmpty(version))
                {
                    throw new FileNotFoundException(DeployEngPolicy.GroupVersion + " missing from file name.");
                }
            }
            else
            {
                throw new FileNotFoundException("Unable to match required file name pattern.");
            }

            return version;
        }

        /// <inheritdoc />
        public override ILocalStorageInformation GetLatestFileInformation()
        {
            // Built as drive letter, directory separator, then the policy's service directory.
            var path = OperatingSystemInfo.PrimaryDriveLetter + Path.DirectorySeparatorChar + DeployEngPolicy.HawkSyntheticNodeServiceDirectory;
            if (Directory.Exists(path))
            {// This path will likely not exist on some platforms.
                // Only the first match of the executable name at the top level is used; when there
                // is none, the default information is returned without starting any process.
                var fileInfo = new DirectoryInfo(path).GetFiles(DeployEngPolicy.CheckVersionExecutable, SearchOption.TopDirectoryOnly).FirstOrDefault();
                if (fileInfo is null)
                { return GetDefaultLocalStorageInformation(); }

                var version = string.Empty;
                string outputFileDirectory = string.Empty;

                try
                {
                    // A fresh random folder under the temp path serves as the process's working
                    // directory, so anything the executable writes there is removed by the finally
                    // block.
                    outputFileDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    Directory.CreateDirectory(outputFileDirectory);

                    var fileExecutable = Path.Combine(path, DeployEngPolicy.CheckVersionExecutable);

                    var startInfo = new ProcessStartInfo
                    {
                         CreateNoWindow = true
                        ,FileName = fileExecutable
                        ,Arguments = DeployEngPolicy.CheckVersionCommandLineArguments
                        ,RedirectStandardOutput = true
                        ,WorkingDirectory = outputFileDirectory
                        ,UseShellExecute = false
                    };

                    using (var process = new Process())
                    {
                        process.StartInfo = startInfo;
                        process.Start();

                        // The process is waited on until it exits before its redirected output is
                        // read; the whole trimmed output is taken as the version, e.g. output
                        // "1.2.3" followed by a newline gives "1.2.3".
                        process.WaitForExit();
                        version = process.StandardOutput.ReadToEnd().Trim();
                        process.Close();
                    }

                    // The file is named from the version and environment rather than found by
                    // search, e.g. version 1.2.3 and environment "QA" give
                    // meldaLor_HawkSyntheticNodeService_1.2.3.qa.Release.msi in the versions
                    // directory.
                    fileInfo = new FileInfo($"{OperatingSystemInfo.PrimaryDriveLetter}{Path.DirectorySeparatorChar}{DeployEngPolicy.ApplicationInstallDirectoryVersions}{Path.DirectorySeparatorChar}" +
                                        $"meldaLor_HawkSyntheticNodeService_{version}.{SystemPolicy.ActiveConfigurationEnvironment.ToLowerInvariant()}.Release.msi");

                    // The container builds the result from the named fileName and versionString
                    // parameters and a DateTime typed parameter holding the file's last write
                    // time.
                    return ContainerProvider.GlobalScope.Resolve<ILocalStorageInformation>(
                                new NamedParameter("fileName", fileInfo.FullName),
                                new NamedParameter("versionString", version),
                                new TypedParameter(typeof(DateTime), fileInfo.LastWriteTimeUtc));
                }
                finally
                {
                    if (outputFileDirectory is not null)
                    {
                        // Runs whether the process succeeded or threw, deleting the temporary
                        // working folder and everything in it.
                        Directory.Delete(outputFileDirectory, recursive: true);
                    }
                }
            }

            return GetDefaultLocalStorageInformation();
        }

        /// <inheritdoc />
        protected override string GetLocalStorageDirectory()
        {
            // Concatenates the drive letter and the policy's versions directory exactly as given,
            // with no separator inserted here.
            return $"{OperatingSystemInfo.PrimaryDriveLetter}{DeployEngPolicy.ApplicationInstallDirectoryVersions}";
        }
    }
