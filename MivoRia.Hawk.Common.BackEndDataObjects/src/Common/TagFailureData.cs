/*
 * Keeps failure statistics for nine tag type ids, 0 to 8, and each slot holds a published error
 * count and error percentage. Callers either tally items one at a time with
 * IncrementItemErrorCounters and then publish the tallies with UpdateFromCounters, or push
 * finished totals through SetErrorStats. Readers query the published values by id. Clear resets
 * the tallies, the published values and the total counter together.
 */
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    public class TagFailureData
    {
        /// <summary>
        /// Three parallel arrays share the tag type id as their index: published stats, raw item
        /// tallies and raw error tallies.
        /// </summary>
        readonly TagFailureDataItem[] _listData = new TagFailureDataItem[9];
        readonly int[] _listItemCount = new int[9];
        readonly int[] _listErrorCount = new int[9];

        public TagFailureData()
        {
            for (byte i = 0; i < 9; i++)
            {
                _listData[i] = new TagFailureDataItem();
            }
        }

        int _totalErrorCounter;
        /// <summary>
        /// No other member updates this value; only Clear resets it.
        /// </summary>
        public int TotalErrorCounter { get => _totalErrorCounter; set => _totalErrorCounter = value; }

        /// <summary>
        /// Returns null for ids 9 and above, so the getters fall back to zero and SetErrorStats
        /// ignores the call.
        /// </summary>
        TagFailureDataItem this[byte tagTypeId]
        {
            get
            {
                TagFailureDataItem result = null;

                if (9 > tagTypeId)
                {
                    result = _listData[tagTypeId];
                }

                return result;
            }
        }

        public long GetErrorCounter(byte tagTypeId)
        {
            var result = 0L;

            var tagFailureDataItem = this[tagTypeId];

            if (null != tagFailureDataItem)
            {
                result = tagFailureDataItem.ErrorCounter;
            }

            return result;
        }

        public double GetErrorPercentage(byte tagTypeId)
        {
            var result = 0.0;

            var tagFailureDataItem = this[tagTypeId];

            if (null != tagFailureDataItem)
            {
                result = tagFailureDataItem.ErrorPercentage;
            }

            return result;
        }

        public void Clear()
        {
            _totalErrorCounter = 0;

            for (byte i = 0; i < 9; i++)
            {
                _listData[i].Clear();

                _listItemCount[i] = 0;
                _listErrorCount[i] = 0;
            }
        }

        /// <summary>
        /// Indexes the tally arrays directly, without the indexer's range check, so an id of 9 or
        /// more throws IndexOutOfRangeException.
        /// </summary>
        public void IncrementItemErrorCounters(byte tagTypeId, bool isError)
        {
            _listItemCount[tagTypeId]++;

            if (isError)
            {
                _listErrorCount[tagTypeId]++;
            }
        }

        /// <summary>
        /// Tallies are not reset here, so calling it again after more increments republishes
        /// cumulative counts.
        /// </summary>
        public void UpdateFromCounters()
        {
            for (byte tagTypeId = 0; tagTypeId < 9; tagTypeId++)
            {
                SetErrorStats(tagTypeId, _listItemCount[tagTypeId], _listErrorCount[tagTypeId]);
            }
        }

        public void SetErrorStats(byte tagTypeId, long objectCounter, long errorCounter)
        {
            var tagFailureDataItem = this[tagTypeId];

            if (null != tagFailureDataItem)
            {
                tagFailureDataItem.SetErrorStats(objectCounter, errorCounter);
            }
        }

        class TagFailureDataItem
        {
            long _errorCounter;
            double _errorPercentage;

            [SuppressMessage("Microsoft.Performance", "CA1811")]
            public long ErrorCounter { get => _errorCounter; set => _errorCounter = value; }

            [SuppressMessage("Microsoft.Performance", "CA1811")]
            public double ErrorPercentage { get => _errorPercentage; set => _errorPercentage = value; }

            public void Clear()
            {
                _errorCounter = 0;
                _errorPercentage = 0.0;
            }

            public void SetErrorStats(long objectCounter, long errorCounter)
            {
                _errorCounter = errorCounter;
                // Zero items or zero errors give 0.0, which avoids dividing by zero. Multiplying
                // by 1e2 first makes the arithmetic double, so 3 errors out of 12 items yield 25.0
                // rather than a truncated integer.
                _errorPercentage = ((0L < objectCounter) && (0L < errorCounter)) ? 1e2 * errorCounter / objectCounter : 0.0;
            }
        }
    }
}
