using System;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// This file adds to ReflectionDataFile the ability to read and write reflection-data objects
    /// in a binary file. The reflection-data object must be a binary reader/writer.
    /// </summary>
    public class BinaryReflectionDataFile : ReflectionDataFile
    {
        private BinaryFile _binaryFile;
        /// <summary>
        /// Set only in OpenRead. ReadRecord passes it on, so reading before OpenRead passes a null
        /// data object.
        /// </summary>
        private IBinaryReaderWriter _binaryData;

        /// <summary>
        /// This property gets or sets the record-separator.
        /// </summary>
        public Byte RecordSeparator
        {
            get => _recordSeparator;
            set => _recordSeparator = value;
        }
        /// <summary>
        /// Defaults to 10, the newline byte. Neither ReadRecord nor WriteRecord here uses it, so
        /// records in this file have no separator between them.
        /// </summary>
        private Byte _recordSeparator = 10;

        /// <summary>
        /// This default constructor creates a binary reflection-data file.
        /// </summary>
        public BinaryReflectionDataFile()
        {
            _binaryFile = new BinaryFile();
            FileObject = _binaryFile;
        }

        /// <summary>
        /// This constructor creates a binary compound file with the file name <param name="name"/>.
        /// </summary>
        /// <param name="name"></param>
        public BinaryReflectionDataFile(String name)
        {
            _binaryFile = new BinaryFile(name);
            FileObject = _binaryFile;
        }

        /// <summary>
        /// This method opens a file for read. We also check that it supports the binary interfaces.
        /// </summary>
        public override void OpenRead()
        {
            base.OpenRead();

            // The interface is checked once at open time, so each ReadRecord can use the field
            // without casting again.
            _binaryData = Data as IBinaryReaderWriter;
            if (_binaryData == null)
            {
                // The open fails when Data lacks the interface, rather than the first read.
                throw new ReflectionDataFileException("The reflection-data object must have an 'IBinaryReaderWriter' interface."); 
            }
        }

        /// <summary>
        /// This method reads the next record in the file.
        /// </summary>
        /// <returns></returns>
        public override Boolean ReadRecord()
        {
            return _binaryFile.ReadData(_binaryData);
        }

        /// <summary>
        /// This method writes the next record in the file. The record is cast to a binary
        /// reader/writer.
        /// </summary>
        /// <param name="record"></param>
        public override void WriteRecord(Object record)
        {
            // A direct cast: a record without IBinaryReaderWriter throws InvalidCastException
            // here, while a null record gets through the cast.
            _binaryFile.WriteData((IBinaryReaderWriter)record);
        }
    }
}
