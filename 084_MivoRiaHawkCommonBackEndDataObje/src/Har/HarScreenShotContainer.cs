/*
 * Holds an ordered list of HarScreenShot items and carries it through JSON reading and writing,
 * equality, randomization and disposal. Read and Write hand the list to JsonObject conversion
 * helpers, and Equals compares items pairwise by index. Clear disposes each item before emptying
 * the list. Dispose drops the list itself, which is how the disposed state is recorded, so Count,
 * Data, the indexer and Clear all rely on the list still being present.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Har
{
    public class HarScreenShotContainer : IEquatable<HarScreenShotContainer>, IJsonReaderWriter, IRandomize, IDisposable
    {
        #region Public Members

        /// <summary>
        /// For RandomizeCount, the key is labeled as "HarScreenShotDataContainer.Count".
        /// </summary>
        public const string RandomizeCountKey = "HarScreenShotDataContainer.Count";

        /// <summary>
        /// For RandomizeHasScreenShots, the key is labeled as "HarScreenShotDataContainer.HasScreenShots".
        /// </summary>
        public const string RandomizeHasScreenShotsKey = "HarScreenShotDataContainer.HasScreenShots";

        #endregion

        #region Internal Members

        internal const string JsonParentKeyScreenShots = "screenshots";

        #endregion

        #region Private Properties

        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1L, 10L);
        /// <summary>
        /// Only one of the four listed values is nonzero, so if the boolean draw picks evenly among
        /// them, a container gets screenshots one time in four.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasScreenShots = new RandomizeParameter(RandomizeHasScreenShotsKey, new long[] { 0L, 0L, 0L, 1L });

        #endregion

        #region Protected Properties

        #region IDisposable

        /// <summary>
        /// Dispose sets _list to null, so a null list itself means disposed and no separate flag is
        /// kept.
        /// </summary>
        private Boolean HasDisposed { get { return null == _list; } }

        #endregion

        #endregion

        #region Public Properties

        #region DataProperty: Count

        /// <summary>
        /// Gets the Count.
        /// </summary>
        /// <value>
        /// The Count.
        /// </value>
        public Int32 Count { get { return _list.Count; } }

        #endregion

        #region Common

        /// <summary>
        /// Returns the live list rather than a copy, so items a caller adds or removes change this
        /// container directly.
        /// </summary>
        public IList<HarScreenShot> Data { get { return (_list); } }


        #endregion

        #endregion

        #region Private Members

        private List<HarScreenShot> _list = new();

        #endregion
        #region Constructor

        /// <summary>
        /// Create a new instance of the HarScreenShotContainer type object.
        /// </summary>
        public HarScreenShotContainer()
        {
        }

        #endregion

        #region Public Accessors

        public HarScreenShot this[Int32 index]
        {
            get { return _list[index]; }
        }

        #endregion

        /// <summary>
        /// JsonObject to this instance.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            writer = JsonObject.ConvertListToJsonObject(_list);
        }

        /// <summary>
        /// Read JsonObject and assign values to this instance.
        /// </summary>
        public void Read(JsonObject reader)
        {
            // The list is passed by ref, so the helper may replace the list instance that _list
            // refers to.
            JsonObject.ConvertJsonObjectToList(reader, ref _list);
        }

        #region IEquatable Overrides

        public bool Equals(HarScreenShotContainer other)
        {
            // Counts are compared first, and items are checked only when the counts match. Two
            // empty containers are equal. For lists of three items, a mismatch at index 1 returns
            // false without checking index 2.
            Boolean same = Count.Equals(other.Count);
            Int32 count = Count;
            if (same && 0 < count)
            {
                for (Int32 i = 0; i < count; i++)
                {
                    same = _list[i].Equals(other._list[i]);
                    if (!same)
                    {
                        break;
                    }
                }
            }
            return same;
        }

        #endregion

        /// <summary>
        /// For the default "HarScreenShotDataContainer" randomization key, key name match are case-insensitive, others are case-sensitive..
        /// </summary>
        /// <param name="parameters"></param>
        public void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            // Clearing first disposes any earlier items, so each randomization starts from an
            // empty list.
            Clear();

            Boolean has = RandomizeUtility.RandomBoolean(parameters, RandomizeHasScreenShots);
            if (has)
            {
                // The count comes from the 1 to 10 range unless the parameters override it, so the
                // guard skips list generation for zero or negative values.
                Int32 count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
                if (0 < count)
                    RandomizeUtility.RandomizeList(ref _list, count, true);
            }
        }

        public void Clear()
        {
            _list.ForEach(
                delegate (HarScreenShot hss_)
                {
                    // Disposing an item clears its DataUrl and Time, so any other code still
                    // holding that item will see it blank.
                    hss_.Dispose();
                });
            _list.Clear();
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // The guard turns a second Dispose into a no-op, because _list is already null by
            // then.
            if (!HasDisposed)
            {
                if (disposing)
                {
                    Clear();
                }

                _list = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
