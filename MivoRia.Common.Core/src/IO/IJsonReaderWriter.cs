/*
 * Declares matching reader and writer contracts that move an object's state to and from JsonObject
 * values, either as a single JsonObject, a string-keyed dictionary or a byte-keyed dictionary.
 */
namespace MivoRia.Common.Core.IO
{
	// These are in one file so that it's easy to keep them consistent
	
	public interface IJsonReader
	{
		void Read(JsonObject reader);
	}

	public interface IJsonReaderInherited : IJsonReader
	{
		/// <summary>
		/// index is passed by ref, so an implementation can advance it for the caller.
		/// </summary>
		void Read(JsonObject reader, ref int index);
	}
	
	public interface IJsonReaderDictionary
	{
		void Read(System.Collections.Generic.IDictionary<string, JsonObject> reader);
	}

	public interface IJsonReaderByteDictionary
	{
		void Read(System.Collections.Generic.IDictionary<byte, JsonObject> reader);
	}

	public interface IJsonWriter
	{
		/// <summary>
		/// writer is an out parameter, so every implementation must assign it before returning.
		/// </summary>
		void Write(out JsonObject writer);
	}
	
	public interface IJsonWriterDictionary
	{
		int DictionaryCapacity { get; }
		void Write(System.Collections.Generic.IDictionary<string, JsonObject> writer);
	}

	public interface IJsonWriterByteDictionary
	{
		int DictionaryCapacity { get; }
		void Write(System.Collections.Generic.IDictionary<byte, JsonObject> writer);
	}
}
