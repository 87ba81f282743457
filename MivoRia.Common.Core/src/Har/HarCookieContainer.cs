/*
 * Keeps an ordered list of HarCookie objects and serves it to HAR code through indexing, JSON
 * reading and writing, equality and randomization. The copy constructor builds a new HarCookie
 * from each source cookie instead of sharing them. Write and Read hand the backing list to
 * JsonObject conversion helpers, Read passing the field by reference. Randomize always empties the
 * list before refilling it.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
	public class HarCookieContainer
		: IEquatable<HarCookieContainer>, IJsonReaderWriter, IRandomize
	{
		private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0, 0, 1, 2, 3);
		public const string RandomizeCountKey = "HarCookieContainer.Count";

		internal const string JsonParentKeyCookies = "cookies";

		public int Count
		{
			get
			{
				return _list.Count;
			}
		}

		public IList<HarCookie> Data
		{
			get
			{
				// Returns the backing list itself, so edits made through Data change this
				// container directly.
				return _list;
			}
		}

		private List<HarCookie> _list = new List<HarCookie>();

		public HarCookieContainer()
		{
		}

		public HarCookieContainer(HarCookieContainer copyFrom)
		{
			foreach (HarCookie cookie in copyFrom._list)
			{
				_list.Add(new HarCookie(cookie));
			}
		}

		public HarCookie this[int index]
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

		public bool Equals(HarCookieContainer other)
		{
			// Lists of equal length are compared position by position, so the same cookies in
			// another order are unequal; the first mismatch ends the loop.
			bool result = Count.Equals(other.Count);
			int count = Count;

			if (result && 0 < count)
			{
				for (int i = 0; i < count; i++)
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
			// Clearing first means a random count of zero leaves the container empty instead of
			// keeping the earlier cookies.
			Clear();
			int count = RandomizeUtility.RandomInt(parameters, RandomizeCount);

			if (0 < count)
			{
				RandomizeUtility.RandomizeList(ref _list, count, true);
			}
		}

		/// <exception cref="ArgumentNullException">cookie</exception>
		public void Add(HarCookie cookie)
		{
			if (cookie == null)
			{
				throw new ArgumentNullException("cookie");
			}

			_list.Add(cookie);
		}

		/// <exception cref="ArgumentNullException">listCookies</exception>
		public void Add(IList<HarCookie> listCookies)
		{
			if (listCookies == null)
			{
				throw new ArgumentNullException("listCookies");
			}

			int count = listCookies.Count;

			// Every element goes through Add, so a null element throws after the elements before
			// it were already added.
			for (int i = 0; i < count; i++)
			{
				Add(listCookies[i]);
			}
		}

		public void Clear()
		{
			_list.Clear();
		}
	}
}
