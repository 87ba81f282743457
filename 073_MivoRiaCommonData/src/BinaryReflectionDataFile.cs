/*
 * Reads and writes reflection-data records through a BinaryFile that either constructor installs
 * as the file object. OpenRead requires the data object to implement IBinaryReaderWriter, and each
 * ReadRecord refills that object.
 */
#nullable enable

using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data;

public class BinaryReflectionDataFile : ReflectionDataFile
{
    private BinaryFile _binaryFile;
    private IBinaryReaderWriter _binaryData;

    public byte RecordSeparator
    {
        get => _recordSeparator;
        set => _recordSeparator = value;
    }

    private byte _recordSeparator = (byte)10;

    public BinaryReflectionDataFile()
    {
        _binaryFile = new BinaryFile();
        FileObject = _binaryFile;
    }

    public BinaryReflectionDataFile(string name)
    {
        _binaryFile = new BinaryFile(name);
        FileObject = _binaryFile;
    }

    public override void OpenRead()
    {
        base.OpenRead();
        _binaryData = Data as IBinaryReaderWriter;
        if (_binaryData == null) throw new ReflectionDataFileException("The reflection-data object must have an 'IBinaryReaderWriter' interface.");
    }

    public override bool ReadRecord()
    {
        // Uses the object cached by OpenRead, so OpenRead must come first.
        return _binaryFile.ReadData(_binaryData);
    }

    public override void WriteRecord(object record)
    {
        // A record that doesn't implement IBinaryReaderWriter throws InvalidCastException.
        _binaryFile.WriteData((IBinaryReaderWriter)record);
    }
}
