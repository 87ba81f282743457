using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.State;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Storage;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Factories.ThirdParty;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies;
using JsonFlatFileDataStore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Abstractions;
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.State
{
    /// <summary>
    /// Represents a persistence-backed microservice state repository based on JSON file serialization and deserialization.
    /// This object must be <see langword="using"/> as a <see cref="IDisposable"/> so that file flush is called on the backing
    /// JSON data store.
    /// </summary>
    /// <remarks>
    /// This class implements <see cref="IMicroserviceStateRepository"/> and requires its usage semantics.  However,
    /// there is no current need to seal this class as it has no derived classes.  Therefore this is simply implementing
    /// a required interface, and can be unsealed if a need arises to extend this class in the future.
    /// </remarks>
    internal class JsonFileMicroserviceStateRepository : IMicroserviceStateRepository
    {
        /// <summary>
        /// Initializes an instance of the <see cref="JsonFileMicroserviceStateRepository"/> as a <see cref="IDisposable"/>-conforming class.
        /// This object must be <see langword="using"/> as a <see cref="IDisposable"/> so that file flush is called on the backing
        /// JSON data store.  Failure to do results in archive file corruption.
        /// </summary>
        /// <param name="policy">The <see cref="IJsonFileMicroserviceStateRepositoryPolicy"/> that provides the JSON file name to utilize.</param>
        /// <param name="dataStoreFactory">The <see cref="IDataStoreFactory"/> that will create the backing data store instance.</param>
        /// <param name="fileSystem">The <see cref="IFileSystem"/> provider that will handle all file operations.</param>
        public JsonFileMicroserviceStateRepository(IJsonFileMicroserviceStateRepositoryPolicy policy, IDataStoreFactory dataStoreFactory, IFileSystem fileSystem)
        {
            // The factory is checked here because it is not stored; it is used only during
            // construction.
            if (dataStoreFactory == null) throw new ArgumentNullException(nameof(dataStoreFactory));

            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            Policy = policy ?? throw new ArgumentNullException(nameof(policy));

            // FileSystem and Policy must be assigned before this check, which reads both. A
            // read-only file fails construction before any store is created.
            VerifyCacheFileNotReadOnly();

            // CreateOrLoadDataStore is virtual and runs inside this constructor, so an override
            // runs before any derived constructor body.
            DataStore = CreateOrLoadDataStore(dataStoreFactory);
        }   // end constructor ()

        /// <summary>
        /// Gets the <see cref="IFileSystem"/> that manages all file operations concerning the JSON file that stores data.
        /// </summary>
        protected IFileSystem FileSystem { get; }

        /// <summary>
        /// Gets the <see cref="IJsonFileMicroserviceStateRepositoryPolicy"/> that provides the JSON file name to utilize.
        /// </summary>
        protected IJsonFileMicroserviceStateRepositoryPolicy Policy { get; }

        /// <summary>
        /// Gets an instance of <see cref="IDataStore"/> that manages all data interactions concerning the JSON file.
        /// </summary>
        protected IDataStore DataStore { get; private set; }
        private bool IsDisposed { get; set; }

        #region IStringValueRepository Implementation
        /// <inheritdoc/>
        public RepositoryStorageResult Store(IRepositoryCriteria<string> criteria, string data)
        {
            VerifyNotDisposed();
            ValidateCriteria(criteria);
            if (data == null) throw new ArgumentNullException(nameof(data));
            
            // Insert is tried first. If it reports false, the existing key is replaced and the
            // result is Updated. If both report false, nothing was written and IOException is
            // thrown.
            var result = RepositoryStorageResult.Added;
            if (DataStore.InsertItem(criteria.Expression, data))
                result = RepositoryStorageResult.Added;
            else if (DataStore.ReplaceItem(criteria.Expression, data))
                result = RepositoryStorageResult.Updated;
            else
                throw new IOException("Failure to write value to JSON data store.");
            
            return result;
        }   // end method Store ()

        /// <inheritdoc/>
        public bool TryGet(IRepositoryCriteria<string> criteria, out string data)
        {
            VerifyNotDisposed();
            ValidateCriteria(criteria);
            var result = true;
            data = null;
            try
            {
                // A missing key surfaces as KeyNotFoundException and maps to false, with data left
                // null.
                data = DataStore.GetItem<string>(criteria.Expression);
            }
            catch (KeyNotFoundException)
            {
                result = false;
            }

            return result;
        }   // end method TryGet ()

        /// <inheritdoc/>
        public bool TryRemove(IRepositoryCriteria<string> criteria)
        {
            VerifyNotDisposed();
            ValidateCriteria(criteria);

            // The store's delete result is returned as is.
            return DataStore.DeleteItem(criteria.Expression);
        }   // end method TryRemove ()
        #endregion

        #region Dispose Implementation
        /// <inheritdoc/>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }   // end method Dispose ()
        #endregion

        #region Protected Methods
        protected virtual IDataStore CreateOrLoadDataStore(IDataStoreFactory dataStoreFactory)
        {
            // NOTE: Not handling read-only here, because we already checked that. The user will need to restart the agent if they correct the permissions.
            string cacheFileName = Policy.FileName;
            IDataStore result = null;
            
            try
            {
                // A load error from the factory arrives wrapped twice inside Autofac's
                // DependencyResolutionException. Only a JSON reader error at that depth is
                // handled; everything else propagates.
                result = dataStoreFactory.Create(cacheFileName);
            }   // end try

            catch (Autofac.Core.DependencyResolutionException ex) when (ex.InnerException != null && ex.InnerException.InnerException != null && ex.InnerException.InnerException is JsonReaderException)
            {
                // Happens when the file is empty string or otherwise malformed.  That can happen after a sudden reboot.
                HandleCacheFileLoadError($"'{cacheFileName}' cache file is empty or malformed, discarding.", ex.InnerException.InnerException.Message);
            }   // end catch
            
            // Reached after the catch above, or if the factory returned null. The file is deleted
            // and an empty store is created, and a failure in this second create propagates.
            if (result == null)
            {
                // Then there was an issue with the cache file that caused an error above.  Typically this is malformed JSON, but could
                // be another file system error.  This handles the JSON error - throws other errors since we can't do anything unknown.
                FileSystem.File.Delete(cacheFileName);
                result = dataStoreFactory.Create(cacheFileName);
            }   // end if

            return result;
        }   // end method CreateOrLoadDataStore ()

        
        /// <summary>
        /// Separates the managed and unmanaged state dispose into two virtual methods, based on whether the
        /// disposal was initiated by a call to <see cref="Dispose()"/> or a <see cref="GC"/>-initiated finalize.
        /// Override this method to implement and thus expose unmanaged resource disposal.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This class separates managed and unmanaged state disposal per
        /// <a href="https://github.com/dotnet/SDK/blob/main/src/Tasks/Microsoft.NET.Build.Tasks/templates/ClassWithFinalizerAndDispose.cs">https://github.com/dotnet/SDK/blob/main/src/Tasks/Microsoft.NET.Build.Tasks/templates/ClassWithFinalizerAndDispose.cs</a>.
        /// </para>
        /// <para>
        /// This class does not contain unmanaged state.
        /// </para>
        /// <para>
        /// Derived classes may override this method to implement unmanaged state, but should use caution and
        /// follow all documented behavior of this pattern.  Code in this class assumes the behavior of this pattern.
        /// </para>
        /// <para>
        /// Methods beyond <see cref="Dispose()"/> can use <see cref="IsDisposed"/> to check against a disposal condition
        /// as well as utilize your own functionality that follows the rest of the patterns here.  This method is <c>virtual</c> so that
        /// derived classes may override to implement disposal of unmanaged state, but they should use caution and
        /// follow all documented behavior of this pattern.
        /// </para>
        /// </remarks>
        /// <param name="disposing">A value indicating whether the dispose of this class was caused by an external call to <see cref="Dispose()"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Disposing the store flushes it to the file. DataStore is null afterwards,
                    // which is why each public member calls VerifyNotDisposed first.
                    DataStore.Dispose();
                    DataStore = null;
                }   // end if

                IsDisposed = true;
            }   // end if
        }   // end method Dispose ()

        /// <summary>
        /// Empty by default; a derived class may report the discarded file here.
        /// </summary>
        protected virtual void HandleCacheFileLoadError(string cacheFileName, string details)
        {
        }   // end method HandleCacheFileLoadError ()

        /// <summary>
        /// Virtual. If an override returns without throwing, construction continues with the
        /// read-only file.
        /// </summary>
        protected virtual void ThrowReadOnlyFileException(string cacheFileName) => throw new ReadOnlyException($"Cache file '{cacheFileName}' is permissioned as read-only and cannot be written to.");

        protected void ValidateCriteria(IRepositoryCriteria<string> criteria)
        {
            if (criteria == null) throw new ArgumentNullException(nameof(criteria));
            // Checked again here because criteria from other implementations of the interface need
            // not validate their key.
            if (criteria.Expression == null) throw new InvalidExpressionException("Expression: key is null");
            if (string.IsNullOrWhiteSpace(criteria.Expression)) throw new InvalidExpressionException("Expression: key is empty or all-whitespace string");
        }   // end method ValidateCriteria ()

        protected void VerifyNotDisposed()
        {
            if (IsDisposed) throw new ObjectDisposedException(nameof(JsonFileMicroserviceStateRepository));
        }   // end method VerifyNotDisposed ()

        protected void VerifyCacheFileNotReadOnly()
        {
            IFile fileRef = FileSystem.File;
            string cacheFileName = Policy.FileName;

            // A missing file passes the check.
            if (fileRef.Exists(cacheFileName))
            {
                var fileAttributes = fileRef.GetAttributes(cacheFileName);

                if (fileAttributes.HasFlag(FileAttributes.ReadOnly))
                    ThrowReadOnlyFileException(cacheFileName);
            }   // end if
        }   // end method VerifyCacheFileNotReadOnly
        #endregion
    }   // end class JsonFileMicroserviceStateRepository()
}   // end namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.State
