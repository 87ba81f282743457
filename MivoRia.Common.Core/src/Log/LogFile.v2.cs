using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

using ICSharpCode.SharpZipLib.Zip;

using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Core.Log
{
    /// <summary>Encapsulate a log file, keeping a queue of data in order to optimized the write delay</summary>
    public class LogFile<THeader, TData> : LogFile
        where THeader : class, IBinaryReaderWriter
        where TData : class, IBinaryReaderWriter
    {

        /// <summary>Return the data object of this log</summary>
        public TData DataObject { get { return (TData)Data; } }
        /// <summary>Return the header object of this log</summary>
        public THeader HeaderObject { get { return (THeader)Header; } }

        /// <summary>Create a new LogFile</summary>
        /// <param name="directoryName">The name of the directory where the log file will be created</param>
        /// <param name="namePrefix">The name prefix of the log file</param>
        public LogFile(string directoryName, string namePrefix) : base(directoryName, namePrefix, LogInterval.Hours1, false, null, null) { AllowFlush = true; }

        /// <summary>Create a new LogFile</summary>
        /// <param name="directoryName">The name of the directory where the log file will be created</param>
        /// <param name="namePrefix">The name prefix of the log file</param>
        /// <param name="interval">The interval type used when splitting the collection to serialize. 'Minute' means splitting the collection every minutes</param>
        public LogFile(string directoryName, string namePrefix, LogInterval interval) : base(directoryName, namePrefix, interval, false, null, null) { AllowFlush = true; }

        /// <summary>Create a new LogFile</summary>
        /// <param name="directoryName">The name of the directory where the log file will be created</param>
        /// <param name="namePrefix">The name prefix of the log file</param>
        /// <param name="interval">The interval type used when splitting the collection to serialize. 'Minute' means splitting the collection every minutes</param>
        /// <param name="isCompressed">Specify if the collection file will be compressed or not</param>
        /// <param name="header">The header that will be return by that LogFile</param>
        public LogFile(string directoryName, string namePrefix, LogInterval interval, bool isCompressed, THeader header) : base(directoryName, namePrefix, interval, isCompressed, null, header) { AllowFlush = true; }

        /// <summary>Create a new LogFile</summary>
        /// <param name="directoryName">The name of the directory where the log file will be created</param>
        /// <param name="namePrefix">The name prefix of the log file</param>
        /// <param name="interval">The interval type used when splitting the collection to serialize. 'Minute' means splitting the collection every minutes</param>
        /// <param name="isCompressed">Specify if the collection file will be compressed or not</param>
        /// <param name="data">The data to initially store in it</param>
        /// <param name="header">The header to initially store in it</param>
        public LogFile(string directoryName, string namePrefix, LogInterval interval, bool isCompressed, TData data, THeader header) : base(directoryName, namePrefix, interval, isCompressed, data, header) { AllowFlush = true; }

        /// <summary>Write a new value in the queue, in order to be serialized.</summary>
        /// <param name="data">The value to write into the collection</param>
        /// <exception cref="TextFileException">If the value is not of the data type of this log</exception>
        public override void WriteData(IBinaryWriter data)
        {
            // The type test fails for null, so a null value is refused with a TextFileException
            // rather than being queued. Any object that implements IBinaryWriter but is not a
            // TData is refused the same way, which keeps every queued entry readable as this log's
            // data type. The message names both generic type arguments, for example
            // "LogFile<MyHeader,MyEntry>", and is built with the invariant culture so its text
            // does not vary with the machine locale. A subclass that overrides this method takes
            // over that check and must enforce the type itself.
            if (data is TData)
                base.WriteData(data);
            else
                throw new TextFileException(string.Format(CultureInfo.InvariantCulture, "The 'LogFile<{0},{1}>.WriteData' method only accepts input coming from a '{1}' object.", typeof(THeader).Name, typeof(TData).Name));
        }

        /// <summary>Write a new value in the queue, in order to be serialized.</summary>
        /// <param name="data">The value to write into the collection</param>
        public virtual void WriteData(TData data) { base.WriteData((IBinaryWriter)data); }

    }

}
