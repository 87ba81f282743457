/*
 * Keeps an ordered list of HarScreenShot objects that reads and writes as one JSON list, compares
 * item by item, and can be filled with a random number of random screenshots. The container owns
 * its items: Clear disposes each screenshot before emptying the list. Dispose then sets the list
 * to null, which is how HasDisposed tells a disposed container apart.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Har
{
    [SuppressMessage("Microsoft.Naming", "CA1702")]
    // The name reproduces the ValueTypeName.
    [SuppressMessage("Microsoft.Naming", "CA1704")]
    // The name reproduces the ValueTypeName.
    public class HarScreenShotContainer : IEquatable<HarScreenShotContainer>, IJsonReaderWriter, IRandomize, IDisposable
    {
        #region Constants

        public const string RandomizeCountKey = "HarScreenShotDataContainer.Count";
        [SuppressMessage("Microsoft.Naming", "CA1702", Justification = @"I can do what I want")]
        public const string RandomizeHasScreenShotsKey = "HarScreenShotDataContainer.HasScreenShots";
        internal const string JsonParentKeyScreenShots = "screenshots";

        #endregion Constants

        #region Randomize

        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1, 10);
        private static readonly RandomizeParameter RandomizeHasScreenShots = new RandomizeParameter(RandomizeHasScreenShotsKey, new long[] { 0, 0, 0, 1 });

        #endregion Randomize

        #region Data

        /// <summary>
        /// A null list is the only disposed marker, so nothing else records that Dispose ran.
        /// </summary>
        private bool HasDisposed
        {
            get
            {
                return null == _list;
            }
        }

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// Returns the live list, so items added through it are disposed by Clear and Dispose like
        /// the rest.
        /// </summary>
        public IList<HarScreenShot> Data
        {
            get
            {
                return _list;
            }
        }

        public HarScreenShotContainer()
        {
        }

        #endregion Data

        #region Implementation

        private List<HarScreenShot> _list = new List<HarScreenShot>();

        public HarScreenShot this[int index]
        {
            get
            {
                return _list[index];
            }
        }

        #endregion Implementation

        #region IJsonReaderWriter

        public void Write(out JsonObject writer)
        {
            writer = JsonObject.ConvertListToJsonObject<HarScreenShot>(_list);
        }

        public void Read(JsonObject reader)
        {
            // Unlike Randomize, Read does not call Clear first. The list goes by ref so the helper
            // can fill it or replace it.
            JsonObject.ConvertJsonObjectToList(reader, ref _list);
        }

        #endregion IJsonReaderWriter

        #region IEquatable<HarScreenShotDataContainer>

        public bool Equals(HarScreenShotContainer other)
        {
            // Counts must match first; two empty containers are equal. Items are then compared
            // pairwise with HarScreenShot.Equals, stopping at the first mismatch.
            var result = Count.Equals(other.Count);

            var n = this.Count;

            if (result && 0 < n)
            {
                for (int i = 0; i < n; i++)
                {
                    result = this._list[i].Equals(other._list[i]);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        #endregion IEquatable<HarScreenShotDataContainer>

        #region IRandomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first, so when RandomBoolean yields false, or the drawn count is zero or
            // below, the container ends up empty.
            Clear();

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasScreenShots))
            {
                var n = RandomizeUtility.RandomInt(parameters, RandomizeCount);

                if (0 < n)
                {
                    RandomizeUtility.RandomizeList(ref _list, n, true);
                }
            }
        }

        #endregion IRandomize

        #region Clear

        public void Clear()
        {
            // Each screenshot is disposed before the list drops it, so screenshots taken out of
            // the container earlier are disposed too.
            _list.ForEach((hss_) =>
            {
                hss_.Dispose();
            });
            _list.Clear();
        }

        #endregion Clear

        #region IDisposable

        /// <summary>
        /// With disposing false, Clear is skipped and the items are not disposed, but the list is
        /// dropped either way.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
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

        #endregion IDisposable
    }
}
