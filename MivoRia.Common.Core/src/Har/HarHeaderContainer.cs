/*
 * Keeps headers in an ordered list plus a name-to-value dictionary for lookup by name. The list is
 * the source of truth: the copy constructor, Read and Randomize rebuild the dictionary from it
 * through UpdateDictionary, Add updates both, and Clear empties both. Changes made through Data
 * bypass the dictionary until UpdateDictionary is called. HeaderInfo joins all headers into one
 * block of header lines.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
	public class HarHeaderContainer : IEquatable<HarHeaderContainer>, IJsonReaderWriter, IRandomize
	{
		public int Count
		{
			get
			{
				return _list.Count;
			}
		}

		public IList<HarHeader> Data
		{
			get
			{
				return _list;
			}
		}

		public string HeaderInfo
		{
			get
			{
				string headerInfo = null;
				if (0 < _list.Count)
				{
					var info = new StringBuilder();
					AppendHeaderInfo(info);
					// Trim drops the CR LF after the last line, so headers A=1 and B=2 give "A:
					// 1", CR LF, "B: 2" with nothing after it; an empty list yields null rather
					// than an empty string.
					headerInfo = info.ToString().Trim();
				}
				return headerInfo;
			}
		}

		private List<HarHeader> _list = new List<HarHeader>();
		private Dictionary<string, string> _dictionary = new Dictionary<string, string>();

		public HarHeaderContainer() : base()
		{}

		public HarHeaderContainer(HarHeaderContainer copyFrom)
		{
			foreach (HarHeader header in copyFrom._list)
			{
				// Each header is copied, so the new container shares no header objects with the
				// source.
				_list.Add(new HarHeader(header));
			}

			UpdateDictionary();
		}

		public HarHeader this[int index]
		{
			get
			{
				return _list[index];
			}
		}

		public string this[string headerKey]
		{
			get
			{
				// A null or empty key, or a name that is not present, returns null.
				string value = null;
				if (!string.IsNullOrEmpty(headerKey))
				{
					_dictionary.TryGetValue(headerKey, out value);
				}
				return value;
			}
		}

		public void Write(out JsonObject writer)
		{
			writer = JsonObject.ConvertListToJsonObject(_list);
		}

		public void Read(JsonObject reader)
		{
			JsonObject.ConvertJsonObjectToList(reader, ref _list);
			UpdateDictionary();
		}

		public bool Equals(HarHeaderContainer other)
		{
			bool result = Count.Equals(other.Count);
			int listCount = Count;
			if (result && 0 < listCount)
			{
				for (int i = 0; i < listCount; ++i)
				{
					result = _list[i].Equals(other._list[i]);
					if (!result)
					{
						break;
					}
				}
			}
			return result;
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Clear also empties the dictionary, so when the drawn count (default range 0 to 5) is
			// zero, skipping UpdateDictionary leaves nothing stale.
			Clear();
			int value = RandomizeUtility.RandomInt(parameters, RandomizeCount);
			if (0 < value)
			{
				RandomizeUtility.RandomizeList<HarHeader>(ref _list, value, true);
				UpdateDictionary();
			}
		}

		public void Clear()
		{
			_list.Clear();
			_dictionary.Clear();
		}

		public void AppendHeaderInfo(StringBuilder s)
		{
			foreach (var header in _list)
			{
				s.Append(header.HeaderInfo);
			}
		}

		public void Add(string name, string value)
		{
			var header = new HarHeader(name, value);
			_list.Add(header);
			// With repeated names, the list keeps every header but the dictionary holds only the
			// value of the last one added.
			_dictionary[name] = header.Value;
		}

		public void UpdateDictionary()
		{
			_dictionary.Clear();
			int count = _list.Count;
			for (int n = 0; n < count; ++n)
			{
				var pair = _list[n];
				// Later headers overwrite earlier ones with the same name, matching the last-wins
				// rule in Add; names are matched by the dictionary's default case-sensitive string
				// equality.
				_dictionary[pair.Name] = pair.Value;
			}
		}

		public const string RandomizeCountKey = "HarHeaderContainer.Count";
		internal const string JsonParentKeyHeaderInfo = "hi";
		internal const string JsonParentKeyHeaderLinePool = "headerLinePool";
		internal const string JsonParentKeyHeaderPool = "headerPool";
		internal const string JsonParentKeyHeaderPoolIndex = "hpid";
		internal const string JsonParentKeyHeaders = "headers";
		private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0, 5);
	}
}
