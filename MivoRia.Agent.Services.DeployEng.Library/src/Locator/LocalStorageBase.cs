/*
 * Stores byte content as files in a storage subdirectory and reports the newest stored file,
 * leaving the subdirectory name and the newest-file lookup to derived classes. Both Write
 * overloads check their arguments and pass to WriteInternal, which gets the target path from
 * GetPath, writes the bytes, then sets the file's last-write time to the caller's timestamp.
 * GetPath joins OperatingSystemInfo.PrimaryDriveLetter with GetLocalStorageDirectory and creates
 * that directory on every call, so Exists and the writes always have a folder to work in. The
 * injected services are held in virtual properties that derived classes read.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using System;
using System.IO;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    internal abstract class LocalStorageBase : ILocalStorage
    {
        protected virtual IContainerScopeProvider ContainerProvider { get; set; }
        protected virtual IDeployEngPolicy DeployEngPolicy { get; set; }
        protected virtual IOperatingSystemInfo OperatingSystemInfo { get; set; }
        /// <summary>
        /// Its Token is passed to the write in WriteInternal, so cancelling it can stop a write
        /// partway through; the timestamp step after the write is then skipped.
        /// </summary>
        protected virtual ICancellationToken CancellationToken { get; set; }

        public LocalStorageBase(
            IContainerScopeProvider containerProvider, 
            IDeployEngPolicy deployEngPolicy,
            IOperatingSystemInfo operatingSystemInfo,
            ICancellationToken cancellationToken
        )
        {
            ContainerProvider = containerProvider;
            DeployEngPolicy = deployEngPolicy;
            OperatingSystemInfo = operatingSystemInfo;
            CancellationToken = cancellationToken;
        }

        /// <inheritdoc/>
        public virtual async Task<string> Write(ILocalStorageInformation localStorageInformation, byte[] content)
        {
            if (localStorageInformation == null)
            {
                throw new ArgumentNullException(nameof(localStorageInformation));
            }
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            // Zero-length content is rejected, so a successful write never leaves an empty file.
            if (content.Length < 1)
            {
                throw new ArgumentException(nameof(content));
            }
            // This overload does not check the record's file name or timestamp; they go straight
            // to WriteInternal, where GetPath still rejects a null or blank name.
            return await WriteInternal(localStorageInformation.FileName, localStorageInformation.FileTimestamp, content);
        }

        /// <inheritdoc/>
        public virtual async Task<string> Write(string fileName, DateTime fileTimestamp, byte[] content)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("Must contain a valid file name", nameof(fileName));
            }
            // DateTime.MinValue counts as an unset timestamp, because it would otherwise become
            // the file's last-write time.
            if (fileTimestamp == DateTime.MinValue)
            {
                throw new ArgumentException("Invalid value", nameof(fileTimestamp));
            }
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            if (content.Length < 1)
            {
                throw new ArgumentException(nameof(content));
            }
            return await WriteInternal(fileName, fileTimestamp, content);
        }

        /// <inheritdoc/>
        public virtual bool Exists(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("Must contain a valid file name", nameof(fileName));
            }
            // Goes through GetPath, so even a lookup creates the storage directory if it is
            // missing.
            return File.Exists(GetPath(fileName));
        }

        /// <inheritdoc/>
        public virtual string GetPath(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException(nameof(fileName));
            }
            // For example, a drive value of "C:\" and a directory of "Locator" give "C:\Locator".
            // If the directory value is itself rooted, Path.Combine drops the drive part and uses
            // the directory as given.
            var resolvedSubDirectory = Path.Combine(OperatingSystemInfo.PrimaryDriveLetter, this.GetLocalStorageDirectory());
            // CreateDirectory succeeds without change when the directory already exists, so it can
            // run on every path lookup.
            Directory.CreateDirectory(resolvedSubDirectory);
            return Path.Combine(resolvedSubDirectory, fileName);
        }

        public abstract ILocalStorageInformation GetLatestFileInformation();

        protected abstract string GetLocalStorageDirectory();

        virtual protected ILocalStorageInformation GetDefaultLocalStorageInformation()
        {
            return ContainerProvider.GlobalScope.Resolve<ILocalStorageInformation>(
                new NamedParameter("fileName", string.Empty),
                new NamedParameter("versionString", DeployEngPolicy.DefaultMinimumVersion),
                new TypedParameter(typeof(DateTime), DeployEngPolicy.DefaultMinimumFileTimeStamp)
            );
        }

        virtual protected async Task<string> WriteInternal(string fileName, DateTime fileTimestamp, byte[] content)
        {
            var pathName = GetPath(fileName);
            // FileMode.Create truncates any existing file of the same name, so a rewrite fully
            // replaces the old content.
            using (var stream = File.Open(pathName, FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                await stream.WriteAsync(content, 0, content.Length, this.CancellationToken.Token);
                await stream.FlushAsync();
            }
            // Runs after the using block has closed the stream, so closing the file cannot replace
            // the stamped time. Derived classes rank stored files by this time, so it decides
            // which file counts as newest.
            File.SetLastWriteTimeUtc(pathName, fileTimestamp);
            return pathName;
        }
    }
}
