using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
	/// <summary>
	/// Container for HarPage objects.
	/// </summary>
	public class HarPageContainer : IEquatable<HarPageContainer>, IJsonReaderWriter, IRandomize
	{
		/// <summary>Key to lookup the randomization for Count in results returned from a call to
		/// Randomize. Provide a value for this key in the IDictionary passed to Randomize to adjust
		/// the randomization provided for this member.</summary>
		public const string	RandomizeCountKey = "HarPageContainer.Count";

		private static readonly RandomizeParameter	RandomizeCount = new RandomizeParameter(
			RandomizeCountKey, 1, 1, 1, 1, 1, 1, 1, 2, 3, 4);

		internal const string JsonParentKeyPages = "pages";

		private List<HarPage>				_list = new List<HarPage>();

		#region Properties

		/// <summary>
		/// Get the number of HarPage objects in the Data IList.
		/// </summary>
		public int Count
		{
			get { return _list.Count; }
		}

		/// <summary>
		/// An IList of HarPage objects. Use this list to add, remove and access HarPage objects.
		/// </summary>
		public IList<HarPage> Data
		{
			get { return _list; }
		}

		/// <summary>
		/// Get the HarPage object at the specified index from the Data IList.
		/// </summary>
		/// <param name="index">The index of the object to return.</param>
		/// <returns></returns>
		public HarPage this[int index]
		{
			get { return _list[index]; }
		}

		#endregion

		#region Public methods

		public void Write(out JsonObject writer)
		{
			writer = JsonObject.ConvertListToJsonObject(_list);
		}

		public void Read(JsonObject reader)
		{
			JsonObject.ConvertJsonObjectToList(reader, ref _list);
		}
		
		/// <summary>
		/// Test whether another HarPageContainer has the same values for all its fields.
		/// </summary>
		/// <param name="other">The HarPageContainer object to test for equivalence to this object.</param>
		/// <returns>True if all members are equal, otherwise false.</returns>
		public bool Equals(HarPageContainer other)
		{
			# region Members other than the list

			// int
			bool output = Count.Equals(other.Count);

			#endregion

			# region The list

			int count = Count;
			// An empty list on both sides is equal once the counts match.
			if (output && 0 < count)
			{
				for (int i = 0; i < count; i++)
				{
					// Comparison is by position, so the same pages in another order are not equal.
					output = _list[i].Equals(other._list[i]);
					if (!output) break;
				}
			}

			#endregion

			return output;
		}


		#region IRandomize

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			int count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
			// Clear comes first, so a count of zero or less leaves the container empty rather than
			// keeping old pages.
			if (0 < count) RandomizeUtility.RandomizeList(ref _list, count, true);
		}

		#endregion

		#region IClearable

		public void Clear()
		{
			_list.Clear();
		}

		#endregion

		#endregion

		public IDictionary<string, HarPage> CreatePageDictionary()
		{
			int listCount = _list.Count;

			// A capacity of 1 + 2n, e.g. 7 for three pages, leaves room so filling does not grow
			// the table.
			IDictionary<string, HarPage> output = new Dictionary<string, HarPage>(1 + 2 * listCount);
			HarPage page;
			for (int i = 0; i < listCount; i++)
			{
				page = _list[i];
				// A null Id is keyed as the empty string. Duplicate Ids keep the later page, so
				// the dictionary can hold fewer entries than Count.
				output[page.Id ?? string.Empty] = page;
			}

			return output;
		}
	}
}
