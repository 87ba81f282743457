/*
 * Declares a byte-keyed JSON reader/writer that also exposes its backing object as Data.
 */
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.IO.DataContract
{
	public interface IDataContract<T> : IJsonReaderWriterByteDictionary
		where T : IDataContractBackingType
	{
		T Data { get;set; }
	}
}
