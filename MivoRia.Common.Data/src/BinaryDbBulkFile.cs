/*
 * Writes records to a binary bulk-load file for a database table. When a written file is closed,
 * it builds a DbBulk description and serializes its control file. File names come from
 * DbBulk.MakeFileName using the table, operation, suffix, time and compression flag. Subclasses
 * supply TableName, Operation and Prepare, which fills in the DbBulk. On close, a file with no
 * records or with IsOK false is deleted instead of being finalized.
 */
using System;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
	public abstract class BinaryDbBulkFile<TData> : BinaryFile<BaseFileHeader, TData> where TData : IBinaryReaderWriter
	{
		/// <summary>
		/// Must be true when a written file is closed, or FinalizeFile deletes the file.
		/// </summary>
		private Boolean _isOK;
		/// <summary>
		/// Name of the last finalized file, so reopening never writes over it.
		/// </summary>
		private String _finalizedName;

		public abstract String TableName
		{
			get;
		}

		public abstract DbBulk.OperationType Operation
		{
			get;
		}

		public Boolean IsOK
		{
			get
			{
				return _isOK;
			}
			set
			{
				_isOK = value;
			}
		}

		public String Shard
		{
			get;
			set;
		}

		protected abstract void Prepare(DbBulk dbBulk);

		protected virtual String DirectoryOutput
		{
			get
			{
				return DbBulk.DirectoryOutput;
			}
		}

		public virtual String Suffix
		{
			get
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// The name starts null, so the first OpenWrite generates one.
		/// </summary>
		protected BinaryDbBulkFile()
			: base(null, true)
		{
			Options = FileOptions.SequentialScan;
		}

		public virtual String GetNextFileName(DateTime utcNow)
		{
			return DbBulk.MakeFileName(DirectoryOutput, TableName, Operation, Suffix, utcNow, IsCompressed);
		}

		public virtual String GetSearchName()
		{
			return DbBulk.MakeSearchName(TableName, Operation, Suffix, null, IsCompressed);
		}

		public virtual Boolean OpenWrite(DateTime utcNow, bool rethrowException = true)
		{
			Name = GetNextFileName(utcNow);
			return OpenWrite(rethrowException);
		}

		/// <summary>
		/// A null name, or one that matches the last finalized file, is replaced with a name made
		/// from the current time. If that still gives the same name, the time moves 1 ms later so
		/// the two files differ.
		/// </summary>
		public override Boolean OpenWrite(bool rethrowException)
		{
			if ((null == Name) || (Name == _finalizedName))
			{
				Name = GetNextFileName(DateTime.UtcNow);
			}
			if (Name == _finalizedName)
			{
				Name = GetNextFileName(DateTime.UtcNow.AddMilliseconds(1));
			}
			return base.OpenWrite(rethrowException);
		}

		public override Boolean Close(bool rethrowException)
		{
			String ignored;
			return Close(rethrowException, out ignored);
		}

		/// <summary>
		/// Returns true for a file that was never opened; a file opened for reading closes without
		/// being finalized.
		/// </summary>
		public Boolean Close(bool rethrowException, out String controlFile)
		{
			controlFile = null;

			if (!IsOpen)
			{
				// Handles the case when the file was never opened.
				return true;
			}

			Boolean isWriting = IsWriting;
			Boolean ret = base.Close(rethrowException);

			if (!isWriting)
			{
				// When 'base.Close()' is reading, it closed immediately.
				return ret;
			}

			return FinalizeFile(ret, out controlFile);
		}

		/// <summary>
		/// Dry run: it creates an empty ".dat" file named after the concrete type in the temp
		/// folder and validates the DbBulk against it. The file is always deleted; failures are
		/// logged and give false.
		/// </summary>
		public Boolean ValidatePrepare()
		{
			DbBulk dbBulk;

			if (!PrepareInternal(out dbBulk))
			{
				return false;
			}

			Boolean ret = true;
			String dataFile = Path.Combine(Path.GetTempPath(), GetType().Name + ".dat");
			FileStream fs = null;

			try
			{
				fs = File.Create(dataFile);
				dbBulk.DataFile = dataFile;

				dbBulk.Validate();
			}
			catch (Exception ex)
			{
				ret = false;

				if (null != Log)
				{
					Log.Exception(ex);
				}
			}
			finally
			{
				if (null != fs)
				{
					fs.Close();
				}

				FileUtility.DeleteSafe(dataFile);
			}

			return ret;
		}

		/// <summary>
		/// The file is deleted before its name is recorded, so an empty or rejected file is never
		/// treated as finalized. If the base close failed, the name is still recorded but false is
		/// returned. The control file's size is added to CountBytes.
		/// </summary>
		protected Boolean FinalizeFile(Boolean ret, out String controlFile)
		{
			controlFile = null;

			ILogger log = Log;
			if ((0 == CountRecords) || (false == _isOK))
			{
				FileUtility.DeleteSafe(Name, log, LoggerLevel.Debug);
				return ret;
			}

			_finalizedName = Name;
			if (!ret)
			{
				return false;
			}

			DbBulk dbBulk;
			if (!PrepareInternal(out dbBulk))
			{
				return false;
			}

			try
			{
				dbBulk.Serialize();
				controlFile = dbBulk.ControlFile;

				CountBytes += FileUtility.GetFileSize(controlFile);
			}
			catch (Exception ex)
			{
				ret = false;

				if (null != log)
				{
					log.Exception(ex);
				}
			}

			return ret;
		}

		/// <summary>
		/// Exceptions thrown by the subclass's Prepare are logged and turned into false.
		/// </summary>
		protected Boolean PrepareInternal(out DbBulk dbBulk)
		{
			Boolean ret = true;
			dbBulk = new DbBulk(TableName, Operation, true, IsCompressed)
			{
				DataFile = Name,
				Log = Log,
				Shard = Shard,
			};

			try
			{
				Prepare(dbBulk);
			}
			catch (Exception ex)
			{
				ret = false;

				if (null != Log)
				{
					Log.Exception(ex);
				}
			}

			return ret;
		}
	}
}
