using System;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// This file adds to MetaDataFile the ability to read and write meta-data objects. Records 
    /// end in a newline (x0a) character and are not expected to have delimiters; because of 
    /// internationalization, binary data and writing in IL-assembly, using char delimiters 
        /// other than the newline byte is not supported. Also, note this assumes the data record 
    /// ends in a newline when reading as it will be a trivial left-over issue if not.
    /// </summary>
    public class BinaryMetaDataFile : MetaDataFile
    {
        /// <summary>
        /// The same object is also handed to the base class as FileObject, so this class and the
        /// base work on one stream.
        /// </summary>
        private BinaryFile _binaryFile;

        /// <summary>
        /// This property gets the binary-file object.
        /// </summary>
        public BinaryFile BinaryFileObject => _binaryFile;

        /// <summary>
        /// This property gets or sets the record-separator.
        /// </summary>
        public Byte RecordSeparator
        {
            get => _recordSeparator;
            set => _recordSeparator = value;
        }
        /// <summary>
        /// Defaults to 10, the newline byte the summary describes. The code that writes a file and
        /// the code that reads it must use the same separator.
        /// </summary>
        private Byte _recordSeparator = 10;

        /// <summary>
        /// This default constructor creates a binary meta-data file.
        /// </summary>
        public BinaryMetaDataFile()
        {
            _binaryFile = new BinaryFile();
            // Registers the binary file with the base class, whose open and close logic works
            // through FileObject.
            FileObject = _binaryFile;
        }

        /// <summary>
        /// This constructor creates a binary compound file with the file name <param name="name"/>.
        /// </summary>
        /// <param name="name"></param>
        public BinaryMetaDataFile(String name)
        {
            _binaryFile = new BinaryFile(name);
            FileObject = _binaryFile;
        }

        /// <summary>
        /// This method reads the next record in the file.
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        protected override Boolean ReadRecord(DataRecord record)
        {
            var status = _binaryFile.ReadData(record);
            // The separator is consumed only after a successful read, so a failed read at end of
            // file does not also try to read a separator.
            if (status) BinaryFileUtility.ReadEndOfRecord(_binaryFile.Reader, _recordSeparator);

            return status;
        }

        /// <summary>
        /// This method writes the next record in the file.
        /// </summary>
        /// <param name="record"></param>
        protected override void WriteRecord(DataRecord record)
        {
            _binaryFile.WriteData(record);
            // Every record written is followed by the separator, which ReadRecord expects to skip
            // after the data.
            BinaryFileUtility.WriteEndOfRecord(_binaryFile.Writer, _recordSeparator);
        }
    }
}
