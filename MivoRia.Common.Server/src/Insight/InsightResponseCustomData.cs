/*
 * Stores the custom key/value strings attached to an insight response and converts them to and
 * from JSON and randomized test values. Every key and value passes through the same
 * trim-and-truncate step, keys to 32 characters and values to 255, whether added in code, read
 * from JSON or randomized. Two inputs that differ only in surrounding spaces or beyond the cut
 * therefore share one entry, and the later value wins. An empty set writes as JSON null.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

#pragma warning disable CP1000 // do not use nameof()

namespace MivoRia.Common.Server.Insight
	{
	public class InsightResponseCustomData: ICloneable,
														IEquatable<InsightResponseCustomData>,
														IJsonReaderWriter,
														IRandomize
		{
		public byte Count
			{
			get{ return((byte)_dictionaryKeyValues.Count); }
			}
		public string[] CustomKeys
			{
		   get
				{
				string[] result=null;
				// Returns null rather than an empty array when there are no entries.
				if(0 < Count)
					result=System.Linq.Enumerable.ToArray(_dictionaryKeyValues.Keys);
				return(result);
					}
			}

		public InsightResponseCustomData()
			{
			}
		public InsightResponseCustomData(InsightResponseCustomData copyFrom)
			{
			foreach(var kvp in copyFrom._dictionaryKeyValues)
				_dictionaryKeyValues[kvp.Key]=kvp.Value;
			}

		public static System.Collections.Generic.IDictionary<string,RandomizeParameter> GetVersionParameters(
							byte version,
							System.Collections.Generic.IDictionary<string,RandomizeParameter> parameters)
			{ return(RandomizeUtility.GetVersionParameters(version,parameters,CurrentVersionValue,RandomizeVersionKey)); }

		// clone

		public object Clone()
			{ return(new InsightResponseCustomData(this)); }

		// validate:

		private static string ValidateKey(string key)
			{ return(ValidateString(key,MaxKeyLength)); }
		private static string ValidateValue(string value)
			{ return(ValidateString(value,MaxValueLength)); }

		private static string ValidateString(string data,int maxLength)
			{
			// Null becomes the empty string; "  region-east  " is stored as "region-east", and a
			// 40-character key keeps only its first 32 characters.
			var value=data ?? string.Empty;
			value=value.Trim();
			if(value.Length > maxLength)
				value=value.Substring(0,maxLength);
			return(value);
			}

		// IJsonReaderWriter

		public override string ToString()
			{
			Write(out var writer);
			return(writer.ToString());
			}

		public void Write(out JsonObject writer)
			{
			var dictionary=new Dictionary<string,JsonObject>();

			Write(dictionary);
			if(0 < dictionary.Count)
				writer=new JsonObject(dictionary);
			else
				writer=JsonObject.Null;
			}

		public void Read(JsonObject reader)
			{
			Clear();
			var dictionary=reader.DictionaryObject;
			// A reader that holds no dictionary, or an empty one, leaves the data cleared.
			if((dictionary != null) && (0 < dictionary.Count))
				{
				foreach(var item in dictionary)
					{
					var key=ValidateKey(item.Key);
					var value=ValidateValue(item.Value.StringObject);
					_dictionaryKeyValues[key]=value;
					}
				}
			}

		// IEquatable<T>

		public bool Equals(InsightResponseCustomData other)
			{
			// Equal counts plus every key found in other with an ordinal-equal value means both
			// hold the same pairs, since dictionary keys are unique; a null other is unequal.
			var equals=other!=null && Count.Equals(other.Count);
			if(equals && (0 < Count))
				{
				foreach(var kvp in _dictionaryKeyValues)
					{
					equals=(other._dictionaryKeyValues.TryGetValue(kvp.Key,out var otherValue) &&
									string.Equals(otherValue,kvp.Value,StringComparison.Ordinal));
					if(!equals)
						break;
					}
				}
			return(equals);
			}

		// IRandomize

		public void Randomize(System.Collections.Generic.IDictionary<string,RandomizeParameter> parameters)
			{
			Clear();
			// Drawn keys may coincide after validation, so the result can hold fewer entries than
			// count.
			var count=RandomizeUtility.RandomByte(parameters,RandomizeCount);
			for(byte ii=0;ii < count;ii++)
				{
				var key=ValidateKey(RandomizeUtility.RandomString(parameters,RandomizeCustomKey));
				var value=ValidateValue(RandomizeUtility.RandomString(parameters,RandomizeCustomValue));
				_dictionaryKeyValues[key]=value;
				}
			}

		// setters/getters

		public string GetCustomValue(string key)
			{
			var value=(string)null;
			// Returns null for a null or empty key and for an absent one. The key is looked up as
			// given, without the trimming applied when storing, so " a" does not find "a".
			if(!string.IsNullOrEmpty(key))
				_dictionaryKeyValues.TryGetValue(key,out value);
			return(value);
			}

		// clear:

		internal void Clear()
			{
			_dictionaryKeyValues.Clear();
			}

		// add custom data:
		internal bool Add(string key,string value)
			{
			// exceptions:  ArgumentNullException

			if(string.IsNullOrEmpty(key))
				throw new ArgumentNullException("key");

			// A key made only of spaces passes the empty check above and is stored under the empty
			// string after trimming.
			key=ValidateKey(key);
			value=ValidateValue(value);

			// A new key is accepted only while fewer than 32 entries exist, and an existing key is
			// always overwritten; with 32 entries, Add returns false for a new key and true for a
			// known one.
			var result=((_dictionaryKeyValues.Count < MaxKeyLength) || _dictionaryKeyValues.ContainsKey(key));
			if(result)
				_dictionaryKeyValues[key]=value;
			return(result);
			}

		// write data:
		internal void Write(IDictionary<string,JsonObject> dictionary)
			{
			// Copies entries into the caller's dictionary, overwriting any keys it already holds
			// with the same names.
			foreach(var pair in _dictionaryKeyValues)
				dictionary[pair.Key]=new JsonObject(pair.Value);
			}

      private Dictionary<string,string> _dictionaryKeyValues=new Dictionary<string,string>();

		public const string ClassName="InsightResponseCustomData";
		public const byte CurrentVersionValue=1;
		public const string RandomizeVersionKey=ClassName+".Version";
		public const string RandomizeCountKey=ClassName+".Count";
		public const string RandomizeCustomKeyKey=ClassName+".CustomKey";
		public const string RandomizeCustomValueKey=ClassName+".CustomValue";

		private const byte MaxItems=32;
		private const int MaxKeyLength=32;
		private const int MaxValueLength=255;

		private static readonly RandomizeParameter RandomizeVersion=new RandomizeParameter(RandomizeVersionKey,CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeCount=new RandomizeParameter(RandomizeCountKey,1,5);
		private static readonly RandomizeParameter RandomizeCustomKey=new EnglishStringRandomizeParameter(RandomizeCustomKeyKey,RandomizeStringCase.Any,1,MaxKeyLength);
		private static readonly RandomizeParameter RandomizeCustomValue=new EnglishStringRandomizeParameter(RandomizeCustomValueKey,RandomizeStringCase.Any,1,MaxValueLength);
		}
	}
