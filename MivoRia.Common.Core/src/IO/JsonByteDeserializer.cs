/*
 * Deserializes an instance of a class type T from bytes, a JsonObject or a byte-keyed dictionary,
 * using a generic base class keyed by byte. Each static Get builds a deserializer and reads the
 * entry at key 0x00. The bytes and JsonObject forms ask the base to wrap their input in a
 * dictionary first.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Core.IO
{
	public class JsonByteDeserializer : JsonDeserializerGeneric <byte>
	{
		public JsonByteDeserializer (IDictionary <byte, JsonObject> dictionary) : base (dictionary) { }

		public JsonByteDeserializer (byte [] bytes, bool wrapInDictionary = false) : base (bytes, wrapInDictionary) { }

		public JsonByteDeserializer (JsonObject json, bool wrapInDictionary = false) : base (json, wrapInDictionary) { }

		public static T Get <T> (byte [] bytes) where T : class, new ()
		{
			JsonByteDeserializer deserializer = new JsonByteDeserializer (bytes, wrapInDictionary: true);
			T result = deserializer.Get <T> ((byte) 0x00, default);
			return result;
		}

		public static T Get <T> (JsonObject json) where T : class, new ()
		{
			JsonByteDeserializer deserializer = new JsonByteDeserializer (json, wrapInDictionary: true);
			T result = deserializer.Get <T> ((byte) 0x00, default);
			return result;
		}

		/// <summary>
		/// This overload does not wrap the dictionary, so the read at key 0x00 finds only what the
		/// caller stored there.
		/// </summary>
		public static T Get <T> (IDictionary <byte, JsonObject> dictionary) where T : class, new ()
		{
			JsonByteDeserializer deserializer = new JsonByteDeserializer (dictionary);
			T result = deserializer.Get <T> ((byte) 0x00, default);
			return result;
		}
	}
}
