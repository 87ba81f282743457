/*
 * Keeps, per test id, a list of at most 255 timestamps and stores it as a versioned binary record.
 * Write emits the base fields, the id, a one-byte count, each timestamp and an end-of-record
 * marker, and Read consumes them in that same order. AddTimestamp and ClearOldestTimestamps grow
 * and prune the list. GetMonitorHeader and GetMonitorContent render it as HTML table rows, and
 * Randomize fills an instance with random values driven by the parameters keyed by the Randomize*
 * names. Key exposes the test id as the IKey value.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal class DebugOnErrorCacheData : BaseVersionedData, IEquatable<DebugOnErrorCacheData>, IKey, IRandomize
    {
        #region Constants and Randomize Parameters

        /// <summary>
        /// Returned by CurrentVersion and handed to GetVersionParameters, so serialized records and
        /// randomized parameter sets refer to the same version number.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = "DebugOnErrorCacheData.Version";
        public const string RandomizeCountTimestampsKey = "DebugOnErrorCacheData.CountTimestamps";
        public const string RandomizeTestIdKey = "DebugOnErrorCacheData.TestId";
        public const string RandomizeTimestampKey = "DebugOnErrorCacheData.Timestamp";

        /// <summary>
        /// AddTimestamp refuses to grow the list past this, which keeps Count within the single
        /// byte that CountTimestamps casts to and Write stores.
        /// </summary>
        private const byte MaxTimestamps = byte.MaxValue;

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, 1L);
        /// <summary>
        /// Supplies the number of timestamps Randomize generates, built with the bounds 1 and 5.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountTimestamps =
            new RandomizeParameter(RandomizeCountTimestampsKey, 1L, 5L);
        private static readonly RandomizeParameter RandomizeTestId =
            new BooleanRandomizeParameter(RandomizeTestIdKey);
        private static readonly RandomizeParameter RandomizeTimestamp =
            new RandomizeParameter(RandomizeTimestampKey, 1L, 100L);

        #endregion // Constants and Randomize Parameters

        private long _testId = 0;
        /// <summary>
        /// Created inline so that both constructors, Read and Randomize can Add or Clear without a
        /// null check.
        /// </summary>
        private List<DateTime> _listTimestamps = new List<DateTime>();

        public byte CountTimestamps
        {
            // The cast is exact only while the list holds at most 255 entries; a 256th entry would
            // read back as 0.
            get => (byte)_listTimestamps.Count;
        }

        public long TestId
        {
            get => this._testId;
            set => this._testId = value;
        }

        public override byte CurrentVersion
        {
            get => CurrentVersionValue;
        }

        /// <summary>
        /// Boxes the long test id, so the key compares by value, not by instance.
        /// </summary>
        public object Key
        {
            get => this._testId;
        }

        public DebugOnErrorCacheData()
        { }

        public DebugOnErrorCacheData(long testId, DateTime timestamp)
        {
            this._testId = testId;
            this._listTimestamps.Add(timestamp);
        }

        /// <summary>
        /// Delegates to RandomizeUtility, supplying this class's current version and its version
        /// key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                RandomizeVersionKey);
        }

        public override void Write(BinaryWriter writer)
        {
            // The base fields go first; Read calls base.Read first for the same reason, and any
            // change to this order must be mirrored there.
            base.Write(writer);
            writer.Write(this._testId);
            byte countTimestamps = CountTimestamps;
            writer.Write(countTimestamps);
            for (byte index = 0; index < countTimestamps; ++index)
            {
                BinaryFileUtility.WriteDateTime(writer, _listTimestamps[index]);
            }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            this._testId = reader.ReadInt64();
            // Clearing first means reading into a reused instance replaces its timestamps instead
            // of appending to them.
            this._listTimestamps.Clear();
            byte countTimestamps = reader.ReadByte();
            // One local is reused for every read; since DateTime is a value type, each Add stores
            // its own copy.
            DateTime timestamp = DateTime.MinValue;
            for (byte index = 0; index < countTimestamps; ++index)
            {
                BinaryFileUtility.ReadDateTime(reader, ref timestamp);
                this._listTimestamps.Add(timestamp);
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter(128);
            // Opens the table and writes the header row but leaves the table open, so the rows
            // from GetMonitorContent follow inside it.
            html.Table().Tr().Th("Test-ID").Th("Timestamps (UTC)").TrEnd();
            return html.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter(128);
            html.Tr().Td(this._testId).Td();
            byte countTimestamps = CountTimestamps;
            // An empty list renders a single space in the cell instead of a nested table.
            if (0 < countTimestamps)
            {
                html.Table();
                for (byte index = 0; index < countTimestamps; ++index)
                {
                    html.Tr().Td(DateTimeUtility.GetString(_listTimestamps[index],
                        DateTimeUtility.Format.DateTimeMilliseconds)).TrEnd();
                }
                html.TableEnd();
            }
            else
            {
                html.Space();
            }
            html.TdEnd().TrEnd();
            return html.ToString();
        }

        public bool Equals(DebugOnErrorCacheData other)
        {
            // The counts are compared before the loop, so indexing other's list with this list's
            // count stays in range.
            bool equals = base.Equals(other) && this._testId.Equals(other._testId)
                && this.CountTimestamps.Equals(other.CountTimestamps);
            byte countTimestamps = CountTimestamps;
            if (equals && 0 < countTimestamps)
            {
                for (byte index = 0; index < countTimestamps; ++index)
                {
                    equals = this._listTimestamps[index].Equals(other._listTimestamps[index]);
                    if (!equals)
                    {
                        break;
                    }
                }
            }
            return equals;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            this._testId = RandomizeUtility.RandomLong(parameters, RandomizeTestId);

            byte countTimestamps = RandomizeUtility.RandomByte(parameters, RandomizeCountTimestamps);
            this._listTimestamps.Clear();
            for (byte index = 0; index < countTimestamps; ++index)
            {
                this._listTimestamps.Add(RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp));
            }
        }

        /// <summary>
        /// Adds a timestamp, as long as there's not already too many.
        /// </summary>
        /// <param name="timestamp">The timestamp to add to the list.</param>
        /// <returns>True if the timestamp has been added, false otherwise.</returns>
        public bool AddTimestamp(DateTime timestamp)
        {
            // With 255 timestamps already present this returns false and leaves the list
            // unchanged.
            bool added = this._listTimestamps.Count < MaxTimestamps;
            if (added) this._listTimestamps.Add(timestamp);
            return added;
        }

        /// <summary>
        /// Drops the timestamps on the timestamp list that are not later than a specific date.
        /// </summary>
        /// <param name="minAgeToExpire">Timestamps at or before this date are removed.</param>
        /// <returns>The number of timestamps removed.</returns>
        public byte ClearOldestTimestamps(DateTime minAgeToExpire)
        {
            byte countRemoved = 0;
            // Walks from the end so that RemoveAt only shifts entries already visited; for
            // example, with [t1, t2, t3] where t1 and t3 have expired, index 3 removes t3, index 2
            // keeps t2, index 1 removes t1, and 2 is returned.
            for (byte index = CountTimestamps; 0 < index; --index)
            {
                if (_listTimestamps[index - 1] <= minAgeToExpire)
                {
                    ++countRemoved;
                    _listTimestamps.RemoveAt(index - 1);
                }
            }
            return countRemoved;
        }
    }
}
