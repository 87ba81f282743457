using System;
using System.Globalization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Log
{
	/// <summary>
	/// This class contains the information of a log file.
	/// </summary>
	/// <typeparam name="THeader">The type of the object that is used as the header.</typeparam>
	/// <typeparam name="TData">The type that is used as the data.</typeparam>
	public class LogFile<THeader, TData> : LogFile where THeader : class, IBinaryReaderWriter where TData : class, IBinaryReaderWriter
	{
		#region Public Properties
		/// <summary>
		/// Unique data within the file for the log.
		/// </summary>
		public TData DataObject {
			// The cast assumes Data was set from a TData; a null Data gives null rather than an
			// exception.
			get { return (TData)Data; }
		}

		/// <summary>
		/// Unique header within the file for the log.
		/// </summary>
		public THeader HeaderObject {
			// Same as DataObject: the header passed in is a THeader, so the cast holds, and null
			// stays null.
			get { return (THeader)Header; }
		}
		#endregion Public Properties

		#region Constructors
		/// <summary>
		/// Creates an instance of <see cref="LogFile{THeader, TData}"/> with the specified information.
		/// </summary>
		/// <param name="directoryName">The directory where to rtead/write the file for the log.</param>
		/// <param name="namePrefix">The the name prefix used to write the log.</param>
		public LogFile(string directoryName, string namePrefix)
		: base (directoryName, namePrefix, LogFile.LogInterval.Hours1, false, null, null) 
		{
			// Every constructor enables flushing; the base constructor alone does not set it here,
			// so keep this in any new constructor.
			AllowFlush = true;
		}

		/// <summary>
		///  Creates an instance of <see cref="LogFile{THeader,TData}"/> with the specified information.
		/// </summary>
		/// <param name="directoryName">The directory where to rtead/write the file for the log.</param>
		/// <param name="namePrefix">The the name prefix used to write the log.</param>
		/// <param name="interval">The <see cref="LogFile.LogInterval"/> of the file</param>
		public LogFile(string directoryName, string namePrefix, LogInterval interval)
		: base(directoryName, namePrefix, interval, false, null, null) 
		{
			AllowFlush = true;
		}

		/// <summary>
		/// Creates an instance of <see cref="LogFile{THeader,TData}"/> with the specified information.
		/// </summary>
		/// <param name="directoryName">The directory where to rtead/write the file for the log.</param>
		/// <param name="namePrefix">The the name prefix used to write the log.</param>
		/// <param name="interval">The <see cref="LogFile.LogInterval"/> of the file</param>
		/// <param name="isCompressed"><see langword="true"/> if the file should be compressed, otherwise <see langword="false"/>.</param>
		/// <param name="header">The unique header of the file for the log.</param>
		public LogFile(string directoryName, string namePrefix, LogInterval interval, bool isCompressed, THeader header)
		: base(directoryName, namePrefix, interval, isCompressed, null, header) 
		{
			AllowFlush = true;
		}

		/// <summary>
		/// Creates an instance of <see cref="LogFile{THeader,TData}"/> with the specified information.
		/// </summary>
		/// <param name="directoryName">The directory where to rtead/write the file for the log.</param>
		/// <param name="namePrefix">The the name prefix used to write the log.</param>
		/// <param name="interval">The <see cref="LogFile.LogInterval"/> of the file</param>
		/// <param name="isCompressed"><see langword="true"/> if the file should be compressed, otherwise <see langword="false"/>.</param>
		/// <param name="header">The unique header of the file for the log.</param>
		/// <param name="data">The unique data of the file for the log.</param>
		public LogFile(string directoryName, string namePrefix, LogInterval interval, bool isCompressed, TData data, THeader header)
		: base(directoryName, namePrefix, interval, isCompressed, data, header) 
		{
			AllowFlush = true;
		}
		#endregion Constructors

		#region Public Methods
		/// <summary>
		/// Writes the parameter into the file.
		/// </summary>
		/// <param name="data">To be written in the file.</param>
		public override void WriteData(IBinaryWriter data)
		{
			// Only instances of TData are passed on; any other writer is rejected so the file
			// never mixes record types with its header's expected data.
			if (data is TData) {
				base.WriteData(data);
			} else {
				// The message names both type arguments, e.g. "LogFile<MyHeader,MyData>" and the
				// accepted type "MyData", using invariant culture so the text does not vary with
				// locale.
				throw new TextFileException(String.Format(CultureInfo.InvariantCulture, "The 'LogFile<{0},{1}>.WriteData' method only accepts input coming from a '{1}' object.", typeof(THeader).Name, typeof(TData).Name));
			}
		}

		/// <summary>
		/// Writes the parameter into the file.
		/// </summary>
		/// <param name="data">To be written in the file.</param>
		public virtual void WriteData(TData data)
		{
			// TData is constrained to IBinaryReaderWriter, so this overload skips the runtime type
			// check and goes straight to the base writer.
			base.WriteData(data);
		}
		#endregion Public Methods
	}
}
