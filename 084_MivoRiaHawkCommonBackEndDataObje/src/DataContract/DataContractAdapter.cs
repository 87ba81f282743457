using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IO.DataContract;



namespace MivoRia.Hawk.Common.BackEndDataObjects.DataContract;


/// <summary>
/// Base for keyed contracts that wrap a backing data object; properties read and write through to
/// Data, so the adapter and Data always share state.
/// </summary>
public abstract class DataContractAdapter<T> : IDataContract<T>
                                               where T : IDataContractBackingType
{
    #region Properties
    public T Data
    {
        get { return _data; }
        set { _data = value; }
    }

    public abstract int DictionaryCapacity { get; }

    #endregion


    protected T _data;
    protected DataContractAdapter(T data)
    {
        _data = data;
    }

    #region Serialization/Deserialization

    /// <summary>
    /// The read flag is set before DoRead so the backing object is marked even if it came from the
    /// default constructor; the post-read hook runs only after every field is populated.
    /// </summary>
    public void Read(IDictionary<byte, JsonObject> reader)
    {
        // NOTE: We do this here, and not in the constructor, because this is where we define the new Data (deserialized).
        _data.WasReadViaDataContract = true;
        DoRead(reader);

        // If this instance implements IDataContractBackingTypePostRead, call OnPostDataContractRead.
        (_data as IDataContractBackingTypePostRead)?.OnPostDataContractRead();
    }

    public void Write(IDictionary<byte, JsonObject> writer)
    {
        DoWrite(writer);
    }

    #endregion

    protected abstract void DoRead(IDictionary<byte, JsonObject> reader);
    protected abstract void DoWrite(IDictionary<byte, JsonObject> writer);
}
