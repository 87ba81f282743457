namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// Combined contracts: an object that reads and writes itself in one format.
    /// </summary>
    public interface IBinaryReaderWriter : IBinaryReader, IBinaryWriter
    {
    }

    /// <summary>
    /// Binary form without the end-of-record marker, so a derived or containing object can append its own members.
    /// </summary>
    public interface IBinaryReaderWriterNoEndOfRecord : IBinaryReaderWriter
    {
        void WriteNoEndOfRecord(System.IO.BinaryWriter writer);

        void ReadNoEndOfRecord(System.IO.BinaryReader reader);
    }

    public interface IXmlObjectReaderWriter : IXmlObjectReader, IXmlObjectWriter
    {
    }

    public interface IMonitorHeaderContentFooter : IMonitorHeader, IMonitorContent, IMonitorFooter
    {
    }

    public interface IMonitorHeaderContentFooterPivoted : IMonitorHeaderContentFooter, IMonitorHeaderPivoted, IMonitorContentPivoted
    {
    }
}
