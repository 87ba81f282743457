using System;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Represents binary DB bulk file class with the specified file-data type.
    /// </summary>
    /// <typeparam name="TData">The type of the file-data class.</typeparam>
    public abstract class BinaryDbBulkFile<TData>
        : BinaryFile<BaseFileHeader, TData> where TData : IBinaryReaderWriter
    {
        /// <summary>
        /// Stores flag for preparation if DB-bulk file-access was OK.
        /// </summary>
        private bool _isOK;
        /// <summary>
        /// Stores the data-file name that was kept at the last finalization.
        /// </summary>
        private string _finalizedName;

        /// <summary>
        /// Gets table-name of DB-bulk file-access. This is a required abstract property.
        /// </summary>
        public abstract string TableName { get; }
        /// <summary>
        /// Gets operation of DB-bulk file-access. This is a required abstract property.
        /// </summary>
        public abstract DbBulk.OperationType Operation { get; }
        /// <summary>
        /// Performs preparation of DB-bulk argument object. This is a required abstract method.
        /// </summary>
        /// <param name="dbBulk">DB-bulk argument object.</param>
        protected abstract void Prepare(DbBulk dbBulk);

        /// <summary>
        /// Gets or sets flag to indicate that data is valid and to be produced for preparation. If false at the time the file is closed, no control-file is produced for DB-bulk and the file is deleted.
        /// </summary>
        /// <remarks>Default value is <see langword="false"/>.</remarks>
        public bool IsOK { get => _isOK; set => _isOK = value; }
        /// <summary>
        /// Gets or sets path-name of shard.
        /// </summary>
        /// <remarks>Default value is <see langword="null"/>.</remarks>
        public string Shard { get; set; }
        /// <summary>
        /// Gets directory-path for binary file. This virtual property can be overridden.
        /// </summary>
        /// <remarks>Default is static property <see cref="DbBulk.DirectoryOutput"/>.</remarks>
        protected virtual string DirectoryOutput { get => DbBulk.DirectoryOutput; }
        /// <summary>
        /// Gets or sets suffix for file-name. The updated value applies by next call to <see cref="BinaryFile.OpenWrite(bool)"/>.
        /// Suffix is validated for extra characters.
        /// </summary>
        /// <remarks>Default is <c>string.Empty</c>.</remarks>
        public virtual string Suffix { get => string.Empty; }

        /// <summary>
        /// Create a new instance of the <see cref="BinaryDbBulkFile"/> class with no filename specified.
        /// </summary>
        protected BinaryDbBulkFile()
            : base(null, true)
        {
            // The base is built without a file name, so a name is first assigned on open.
            // Sequential scan tells the OS that the file is read front to back.
            Options = FileOptions.SequentialScan;
        }

        /// <summary>
        /// Gets new name for output-file using current time. The acutal value for <see cref="Suffix"/> is used, impacting the result.
        /// </summary>
        /// <param name="utcNow">UTC time now.</param>
        /// <returns>New file-name</returns>
        public virtual string GetNextFileName(DateTime utcNow)
            => DbBulk.MakeFileName(DirectoryOutput, TableName, Operation, Suffix, utcNow, IsCompressed);
        /// <summary>
        /// Gets search-name for DB-bulk files. The current value for <see cref="Suffix"/> is used, impacting the result.
        /// </summary>
        /// <returns>Search-name.</returns>
        public virtual string GetSearchName()
            => DbBulk.MakeSearchName(TableName, Operation, Suffix, null, IsCompressed);

        /// <summary>
        /// Opens file for writing, file-name created from utcNow, compression, table-name and operation values.
        /// Suffix is included if present. Opening for write more than once causes appending of suffix.
        /// </summary>
        /// <param name="utcNow">UTC time now.</param>
        /// <param name="rethrowException">If an exception is thrown, rethrow it after logging.</param>
        /// <returns><see langword="true"/> if successful; otherwise <see langword="false"/>.</returns>
        public virtual bool OpenWrite(DateTime utcNow, bool rethrowException = true)
        {
            // A new time-based name is made on every call, and Suffix is read at this point.
            // Calling this twice with the same time gives the same name.
            Name = GetNextFileName(utcNow);
            return base.OpenWrite(rethrowException);
        }
        /// <summary>
        /// Opens for write wtih current time-now.
        /// </summary>
        /// <param name="rethrowException">If an exception is thrown, rethrow it after logging.</param>
        /// <returns><see langword="true"/> if successful; otherwise <see langword="false"/>.</returns>
        public override bool OpenWrite(bool rethrowException)
        {
            // An existing name is kept. A name is made from the current time when none has been
            // assigned yet or when the name's file was already finalized.
            if (Name == null || Name == _finalizedName) Name = GetNextFileName(DateTime.UtcNow);
            if (Name == _finalizedName) Name = GetNextFileName(DateTime.UtcNow.AddMilliseconds(1));
            return base.OpenWrite(rethrowException);
        }

        /// <summary>
        /// Closes the file, if open; prepares the builder argument object, serializes the control-file; might delete the file.
        /// </summary>
        /// <param name="rethrowException">If an exception is thrown, rethrow it after logging.</param>
        /// <returns><see langword="true"/> if successful; otherwise <see langword="false"/>.</returns>
        public override bool Close(bool rethrowException)
        {
            // The control-file path is discarded. Callers that need it must use the overload with
            // the out parameter.
            return Close(rethrowException, out _);
        }
        /// <summary>
        /// Closes the file, if open; prepares the builder argument object, serializes the control-file; might delete the file.
        /// </summary>
        /// <param name="rethrowException">If an exception is thrown, rethrow it after logging.</param>
        /// <param name="controlFile">[out] Control-file that was passed for DB-bulk preparation; <c>null</c> if not produced.</param>
        /// <returns><see langword="true"/> if successful, and exception was not thrown; otherwise <see langword="false"/>.</returns>
        /// <remarks>Validation is performed internally for preparation of the builder argument object.</remarks>
        public bool Close(bool rethrowException, out string controlFile)
        {
            // Set first so that every early return leaves it null.
            controlFile = null;
            // Closing a file that is not open counts as success. Nothing is finalized or deleted.
            if (!IsOpen) return true;
            // Captured before the base close so the decision reflects how the file was opened.
            // Only files opened for writing are finalized.
            bool wasWriting = IsWriting;
            bool ret = base.Close(rethrowException);
            // The base-close result is passed into finalization, so a failed close still yields
            // false.
            return wasWriting
                ? FinalizeFile(ret, out controlFile)
                : ret;
        }

        /// <summary>
        /// Validate prepare process reads record from internal file-name, prepares the builder argument object, performs validation on that.
        /// </summary>
        /// <returns><see langword="true"/> if successful, and exception was not thrown; otherwise <see langword="false"/>.</returns>
        public bool ValidatePrepare()
        {
            return ValidatePrepare(false);
        }
        /// <summary>
        /// Validate prepare process reads record from internal file-name, prepares the builder argument object, performs validation on that.
        /// </summary>
        /// <returns><see langword="true"/> if successful, and exception was not thrown; otherwise <see langword="false"/>.</returns>
        public bool ValidatePrepareAgainstSqlAllowList()
        {
            return ValidatePrepare(true);
        }

        /// <summary>
        /// Validate prepare process reads record from internal file-name, prepares the builder argument object, performs validation on that.
        /// </summary>
        /// <returns><see langword="true"/> if successful, and exception was not thrown; otherwise <see langword="false"/>.</returns>
        private bool ValidatePrepare(bool validateSqlAllowList)
        {
            // Builds the object the same way closing does, including the call to the subclass's
            // Prepare.
            if (!PrepareInternal(out DbBulk dbBulk))
                return false;
            // Since DataFile is to be set in DbBulk from a temporary file, it is easier
            // to prepare the DbBulk object by calling a method within "BinaryDbBulkFile".
            bool ret = true;
            // A per-type name plus a GUID keeps concurrent validations from sharing a temporary
            // file.
            var tpath = Path.Combine(Path.GetTempPath(), GetType().Name + "_" + Guid.NewGuid().ToString("N") + ".dat");
            FileStream fs = null;
            try
            {
                // An empty file is created so that DataFile names an existing file during
                // validation. The real data file is never touched.
                fs = File.Create(tpath);
                dbBulk.DataFile = tpath;
                dbBulk.Validate();
                if (validateSqlAllowList)
                    DbBulkSqlAllowList.Validate(dbBulk);
            }
            catch (Exception e)
            {
                ret = false;
                Log?.Exception(e);
            }
            finally
            {
                // The stream is closed before the delete. Both steps run whether validation
                // succeeded or threw.
                fs?.Close();
                tpath.DeleteSafe();
            }
            return ret;
        }

        /// <summary>
        /// Finalizes the file.
        /// </summary>
        /// <param name="ret">If previous value was <c>false</c>, do not prepare.</param>
        /// <param name="controlFile">[out] Control-file that was passed for DB-bulk preparation; <c>null</c> if not produced.</param>
        /// <returns></returns>
        protected bool FinalizeFile(bool ret, out string controlFile)
        {
            controlFile = null;
            var log = Log;
            // A file with no records, or one never marked OK, is deleted instead of producing a
            // control file. The incoming result is returned unchanged.
            if (CountRecords == 0L || !_isOK)
            {
                Name.DeleteSafe(log, LoggerLevel.Info);
                return ret;
            }
            _finalizedName = Name;
            if (!ret)
                return false;
            // If preparation fails, the data file is left in place and no control file is written.
            if (!PrepareInternal(out DbBulk dbBulk))
                return false;
            try
            {
                dbBulk.Serialize();
                controlFile = dbBulk.ControlFile;
                // Adds the control-file size so that CountBytes covers both files written for the
                // bulk load.
                CountBytes += FileUtility.GetFileSize(controlFile);
            }
            catch (Exception e)
            {
                ret = false;
                log?.Exception(e);
            }
            return ret;
        }

        /// <summary>
        /// Prepare inner-method, involves abstract <see cref="Prepare(DbBulk)"/> method, also validates.
        /// </summary>
        /// <param name="dbBulk">[out] DB-bulk argument object.</param>
        /// <returns><see langword="true"/> if successful; otherwise <see langword="false"/>.</returns>
        protected bool PrepareInternal(out DbBulk dbBulk)
        {
            // Prepare must be implemented in here since it requires information about file-name.
            bool ret = true;
            // DataFile takes the current Name, so this must run after a name has been assigned.
            dbBulk = new DbBulk(TableName, Operation, true, IsCompressed)
            {
                DataFile = Name,
                Log = Log,
                Shard = Shard
            };
            try
            {
                // Any exception from the subclass is logged and turned into false. The out object
                // is still assigned in that case.
                Prepare(dbBulk);
            }
            catch (Exception e)
            {
                ret = false;
                Log?.Exception(e);
            }
            return ret;
        }
    }
}
