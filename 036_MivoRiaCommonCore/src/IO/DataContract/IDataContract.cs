using System;

namespace MivoRia.Common.Core.IO.DataContract
{
    /// <summary>
    /// <para>Class which implements IDataContractBackingType can be used in IDataContract interface</para>
    /// <para>This interface is required for backwards compatibility when DataContract serializer uses files for persistence</para>
    /// <para>This property is used to detect if the data type has already been deserialized using DataContract</para>
    /// </summary>
    public interface IDataContractBackingType
    {
        /// <summary>
        /// Indicates if the data has been read in via DataContract serialization
        /// </summary>
        Boolean WasReadViaDataContract { get; set; }
    }
    /// <summary>
    /// Adds a hook that runs once DataContract deserialization of the backing data has finished.
    /// </summary>
    public interface IDataContractBackingTypePostRead : IDataContractBackingType
    {
        void OnPostDataContractRead();
    }

    /// <summary>
    /// The constraint on T guarantees WasReadViaDataContract, so a caller can tell which read path
    /// loaded Data.
    /// </summary>
    public interface IDataContract<T> : IJsonReaderWriterByteDictionary where T : IDataContractBackingType
    {
        T Data { get; set; }
    }
}
