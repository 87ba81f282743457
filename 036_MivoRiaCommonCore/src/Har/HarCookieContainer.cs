/*
 * Holds an ordered list of HarCookie objects and carries it through JSON, equality, copying and
 * randomization. JsonObject's list helpers turn the list into JSON and back. Data exposes the live
 * list, so changes made through it show in Count, the indexer and Equals.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Har
{
	public class HarCookieContainer : IEquatable<HarCookieContainer>, IJsonReaderWriter, IRandomize
	{
		#region Randomize parameters and methods

		public const string RandomizeCountKey = "HarCookieContainer.Count";
		private static readonly RandomizeParameter RandomizeCount =
			new RandomizeParameter(HarCookieContainer.RandomizeCountKey, 0, 0, 1, 2, 3);

		#endregion Randomize parameters and methods

		#region Json format tags

		internal const string JsonParentKeyCookies = "cookies";

		#endregion Json format tags

		#region Properties

		public int Count => _list.Count;

		public IList<HarCookie> Data => _list;

		#endregion Properties

		private List<HarCookie> _list = new List<HarCookie>();

		#region Constructors & Destructor

		public HarCookieContainer()
		{
		}

		/// <summary>
		/// Deep copy: each cookie is cloned with the HarCookie copy constructor, so later edits to
		/// one container's cookies do not reach the other's.
		/// </summary>
		public HarCookieContainer(HarCookieContainer copyFrom)
		{
			foreach (HarCookie cookie in copyFrom._list)
			{
				_list.Add(new HarCookie(cookie));
			}
		}

		#endregion Constructors & Destructor

		public HarCookie this[int index] => _list[index];

		#region IJsonReaderWriter interface related methods

		public void Write(out JsonObject writer)
		{
			writer = JsonObject.ConvertListToJsonObject(_list);
		}

		public void Read(JsonObject reader)
		{
			JsonObject.ConvertJsonObjectToList(reader, ref _list);
		}

		#endregion IJsonReaderWriter interface related methods

		#region IEquatable interface related methods

		/// <summary>
		/// Equal only when both lists have the same length and the cookies match pairwise in order,
		/// so the same cookies in another order compare unequal. Two empty containers are equal.
		/// </summary>
		public bool Equals(HarCookieContainer other)
		{
			bool match = this.Count.Equals(other.Count);
			int count = Count;
			if (match && 0 < count)
			{
				for (int i = 0; i < count; i++)
				{
					match = _list[i].Equals(other._list[i]);
					if (!match)
					{
						break;
					}
				}
			}

			return match;
		}

		#endregion IEquatable interface related methods

		#region IRandomize interface related methods

		/// <summary>
		/// Replaces the contents: the count comes from the Count parameter, and when it is positive
		/// RandomizeList fills _list with that many items.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			int count = RandomizeUtility.RandomInt(parameters, HarCookieContainer.RandomizeCount);
			if (0 < count) RandomizeUtility.RandomizeList(ref _list, count, true);
		}

		#endregion IRandomize interface related methods

		public void Add(HarCookie cookie)
		{
			if (null == cookie) throw new ArgumentNullException(nameof(cookie));
			_list.Add(cookie);
		}

		/// <summary>
		/// Adds entries one by one through Add(HarCookie), so a null entry throws after the entries
		/// before it were already added.
		/// </summary>
		public void Add(IList<HarCookie> listCookies)
		{
			if (null == listCookies) throw new ArgumentNullException(nameof(listCookies));
			int length = listCookies.Count;
			for (int i = 0; i < length; i++)
			{
				this.Add(listCookies[i]);
			}
		}

		public void Clear()
		{
			_list.Clear();
		}
	}
}
