/*
 * Base for adapters that read and write a backing data object through byte-keyed JSON
 * dictionaries. Subclasses supply DoRead, DoWrite and the dictionary capacity. Read wraps DoRead
 * between setting the backing object's flag and calling its optional post-read hook.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.DataContract
{
    // System Imports...
    using System.Collections.Generic;

    // Mivoria Components Imports...
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.IO.DataContract;

    public abstract class DataContractAdapter<T> : IDataContract<T>
        where T : IDataContractBackingType
    {
        protected T _data;

        public T Data { get { return _data; } set { _data = value; } }

        protected DataContractAdapter(T data)
        {
            _data = data;
        }

        protected abstract void DoRead(IDictionary<byte, JsonObject> reader);
        protected abstract void DoWrite(IDictionary<byte, JsonObject> writer);

        public void Read(IDictionary<byte, JsonObject> reader)
        {
            // The flag is set before DoRead, so both the subclass and the post-read hook see it.
            // The hook runs only when the backing type implements
            // IDataContractBackingTypePostRead.
            _data.WasReadViaDataContract = true;
            DoRead(reader);
            (_data as IDataContractBackingTypePostRead)?.OnPostDataContractRead();
        }

        public void Write(IDictionary<byte, JsonObject> writer)
        {
            DoWrite(writer);
        }

        public abstract int DictionaryCapacity { get; }
    }
}
