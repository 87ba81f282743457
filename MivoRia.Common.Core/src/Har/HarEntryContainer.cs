/*
 * Holds an ordered list of HAR entries that can be read from and written to JSON, compared entry
 * by entry, and filled with random entries. Read and Randomize pass the list by ref, so the list
 * that Data returns may be a different object after either call.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
	public class HarEntryContainer : IEquatable<HarEntryContainer>, IJsonReaderWriter, IRandomize
	{
		public int Count
		{
			get
			{
				return _list.Count;
			}
		}

		public IList<HarEntry> Data
		{
			get
			{
				return _list;
			}
		}

		public HarEntry this[int index]
		{
			get
			{
				return _list[index];
			}
		}

		public void Write(out JsonObject writer)
		{
			writer = JsonObject.ConvertListToJsonObject(_list);
		}

		public void Read(JsonObject reader)
		{
			JsonObject.ConvertJsonObjectToList(reader, ref _list);
		}

		public bool Equals(HarEntryContainer other)
		{
			// Counts are checked first so that the loop can index both lists safely, and two empty
			// containers compare equal without entering the loop.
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
			// Clearing first means that a drawn count of zero or less leaves the container empty
			// instead of keeping the old entries.
			Clear();
			int randomizedCount = RandomizeUtility.RandomInt(parameters, RandomizeCount);
			if (0 < randomizedCount)
			{
				RandomizeUtility.RandomizeList<HarEntry>(ref _list, randomizedCount, true);
			}
		}

		public void Clear()
		{
			_list.Clear();
		}

		private List<HarEntry> _list = new List<HarEntry>();

		internal const string JsonParentKeyEntries = "entries";
		public const string RandomizeCountKey = "HarEntryDataContainer.Count";
		private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1, 50);
	}
}
