namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Combined contracts: an object that reads and writes itself in one of the JSON or text forms.
    /// </summary>
    public interface IJsonReaderWriter : IJsonReader, IJsonWriter
    {
    }

    public interface IJsonReaderWriterInherited : IJsonReaderInherited, IJsonWriter
    {
    }

    public interface IJsonReaderWriterDictionary : IJsonReaderDictionary, IJsonWriterDictionary
    {
    }

    public interface IJsonReaderWriterByteDictionary : IJsonReaderByteDictionary, IJsonWriterByteDictionary
    {
    }

    public interface ITextReaderWriter : ITextReader, ITextWriter
    {
    }
}
