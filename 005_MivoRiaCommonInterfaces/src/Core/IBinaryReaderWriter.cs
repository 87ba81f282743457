namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// Combined contracts: an object that reads and writes itself in one format.
    /// </summary>
    public interface IBinaryReaderWriter : IBinaryReader, IBinaryWriter
    {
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
