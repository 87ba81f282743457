/*
 * Holds an ordered list of HarPageTimings entries and hands list conversion to JsonObject's
 * helpers for Write and Read. Equals compares the counts and then the entries pair by pair in
 * order, and Randomize refills the list from a drawn count.
 */
#region

using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

#endregion

namespace MivoRia.Common.Core.Har
{
    public class HarPageTimingsContainer : IEquatable<HarPageTimingsContainer>, IJsonReaderWriter
    {
        #region randomizer keys

        public const string RandomizeCountKey = "HarPageTimingsContainer.Count";

        #endregion

        #region randomizer parameters

        private static readonly RandomizeParameter RandomizeCount =
            new(RandomizeCountKey, 1, 1, 1, 1, 1, 1, 1, 2, 3, 4);

        #endregion

        #region json keys

        internal const string JsonParentKeyPageTimings = "pageTimings";
        internal const string JsonParentKeyPageTimingsAbbreviated = "pt";

        #endregion

        #region data

        /// <summary>
        /// Read passes this field by ref, so the list instance may be replaced; a list obtained
        /// from Data before Read need not be the one the container holds afterwards.
        /// </summary>
        private List<HarPageTimings> _list = new();

        public int Count => _list.Count;

        /// <summary>
        /// Returns the live list, not a copy, so changes made through Data change the container.
        /// </summary>
        public IList<HarPageTimings> Data => _list;

        public HarPageTimings this[int index] => _list[index];

        #endregion

        public void Write(out JsonObject writer)
        {
            writer = JsonObject.ConvertListToJsonObject(_list);
        }

        public void Read(JsonObject reader)
        {
            JsonObject.ConvertJsonObjectToList(reader, ref _list);
        }

        /// <summary>
        /// Two empty containers are equal; order matters, so the same entries in a different order
        /// do not match.
        /// </summary>
        public bool Equals(HarPageTimingsContainer other)
        {
            var result = Count.Equals(other.Count);
            var count  = Count;
            if (result && 0 < count)
                for (var index = 0; index < count; index++)
                {
                    result = _list[index].Equals(other._list[index]);
                    if (!result) break;
                }

            return result;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            var count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
            if (0 < count)
                RandomizeUtility.RandomizeList(ref _list, count, true);
        }

        public void Clear()
        {
            _list.Clear();
        }
    }
}
