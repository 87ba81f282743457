/*
 * String-keyed counterpart of the byte deserializer: each static Get builds an instance over
 * bytes, a JsonObject or a string-keyed dictionary, then reads T from the entry under the base's
 * WrappedDictionary key. The bytes and JsonObject forms request wrapping.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Core.IO
{
	public class JsonDeserializer : JsonDeserializerGeneric<string>
	{
		public JsonDeserializer (IDictionary <string, JsonObject> dictionary) : base (dictionary) { }

		public JsonDeserializer (byte [] bytes, bool wrapInDictionary = false) : base (bytes, wrapInDictionary) { }

		public JsonDeserializer (JsonObject json, bool wrapInDictionary = false) : base (json, wrapInDictionary) { }

		public static T Get <T> (byte [] bytes) where T : class, new ()
		{
			JsonDeserializer deserializer = new JsonDeserializer (bytes, wrapInDictionary: true);
			T result = deserializer.Get <T> (WrappedDictionary, default);
			return result;
		}

		public static T Get <T> (JsonObject json) where T : class, new ()
		{
			JsonDeserializer deserializer = new JsonDeserializer (json, wrapInDictionary: true);
			T result = deserializer.Get <T> (WrappedDictionary, default);
			return result;
		}

		/// <summary>
		/// The dictionary is used with the caller's keys as given, so T is read from whatever the
		/// caller stored under WrappedDictionary.
		/// </summary>
		public static T Get <T> (IDictionary <string, JsonObject> dictionary) where T : class, new ()
		{
			JsonDeserializer deserializer = new JsonDeserializer (dictionary);
			T result = deserializer.Get <T> (WrappedDictionary, default);
			return result;
		}
	}
}
