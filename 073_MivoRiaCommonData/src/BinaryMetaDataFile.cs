#nullable enable

using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Represents binary-file based meta-data enabled file access class. This class is a version of <see cref="MetaDataFile"/> which can be used on binary files.
    /// The record table must be the first record in a meta-data file if the property <see cref="RecordMetaDataTable"/> is enabled.
    /// </summary>
    public class BinaryMetaDataFile : MetaDataFile
    {
        /// <summary>
        /// Stores the binary-file object to operate with.
        /// </summary>
        private BinaryFile _binaryFile;

        /// <summary>
        /// Binary-file object to operate with.
        /// </summary>
        /// <remarks>This property is read-only and is set at construction time.</remarks>
        public BinaryFile BinaryFileObject { get => _binaryFile; }
        /// <summary>
        /// Record separator used on reader and writer.
        /// </summary>
        /// <remarks>Default value is 0xA (LF).</remarks>
        public byte RecordSeparator
        {
            get => _recordSeparator;
            set => _recordSeparator = value;
        }
        /// <summary>
        /// Reading and writing must use the same separator byte, or every record after the first is
        /// misread.
        /// </summary>
        private byte _recordSeparator = 10;

        /// <summary>
        /// Create a new instance of the <see cref="BinaryMetaDataFile"/> class with no filename specified.
        /// </summary>
        public BinaryMetaDataFile()
        {
            // FileObject points to the same instance, so base-class open and close act on this
            // binary file.
            _binaryFile = new BinaryFile();
            FileObject = _binaryFile;
        }
        /// <summary>
        /// Create a new instance of the <see cref="BinaryMetaDataFile"/> class. Name of file must be set before opening.
        /// </summary>
        /// <param name="name">Path-name of file to attach.</param>
        public BinaryMetaDataFile(string name)
        {
            _binaryFile = new BinaryFile(name);
            FileObject = _binaryFile;
        }

        /// <summary>
        /// Overridden method to read a record from the binary file, then reads end-of-record using <see cref="RecordSeparator"/> defined byte values.
        /// </summary>
        /// <param name="record">Record to read.</param>
        /// <returns>Result of operation which is <c>true</c> if successful; otherwise, <c>false</c>.</returns>
        protected override bool ReadRecord(DataRecord record)
        {
            var ret = _binaryFile.ReadData(record);
            // The separator is consumed only after a successful read. A failed read, such as at
            // end of file, leaves the stream where it stopped.
            if (ret) BinaryFileUtility.ReadEndOfRecord(_binaryFile.Reader, _recordSeparator);
            return ret;
        }
        /// <summary>
        /// Overridden method to write a record to the binary file, then writes end-of-record using <see cref="RecordSeparator"/> defined byte values.
        /// </summary>
        /// <param name="record">Record to write.</param>
        protected override void WriteRecord(DataRecord record)
        {
            // Every record is followed by the separator, which the read side expects to consume.
            _binaryFile.WriteData(record);
            BinaryFileUtility.WriteEndOfRecord(_binaryFile.Writer, _recordSeparator);
        }
    }
}
