/*
 * Groups synthetic test statistics by location and monitor type, and holds lists of those groups
 * along with report metadata. The alert class builds one aggregate from raw
 * ReportSyntheticLocationMachineStats rows. It sums their counters and records each machine name.
 * The generic container keeps a list of aggregates plus a timestamp, a report date range and
 * counts of new, modified and deleted tests. It writes and reads that state as binary, JSON and
 * text, renders it as monitor content, merges other containers by aggregate key and filters
 * aggregates by monitor type and node id. In binary, JSON and Randomize, Version decides whether
 * the three test counts are present, and values above 1 include them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
{
    /// <summary>
    /// One aggregate built by repeated Merge calls on raw per-machine rows that share a location id
    /// and monitor type.
    /// </summary>
    public class AlertReportSyntheticLocationMachineStatsAggData : ReportSyntheticLocationMachineStatsAggData
    {
        public AlertReportSyntheticLocationMachineStatsAggData()
            : base()
        {
        }

        public AlertReportSyntheticLocationMachineStatsAggData(short syntheticLocationId, byte monitorTypeId)
            : base(syntheticLocationId, monitorTypeId)
        {
        }

        /// <summary>
        /// No base arguments are passed here, so the identity fields come from the row through
        /// Merge's first-call branch.
        /// </summary>
        public AlertReportSyntheticLocationMachineStatsAggData(ReportSyntheticLocationMachineStats data)
        {
            Merge(data);
        }

        /// <summary>
        /// Hides the base GetKey with a version that takes a raw row. The key comes from the row's
        /// location id and monitor type, so every row with the same pair maps to the same
        /// aggregate.
        /// </summary>
        public static new string GetKey(ReportSyntheticLocationMachineStats data)
        {
            return ReportSyntheticLocationMachineStatsAggDataFlyweight.GetKey(data.SyntheticLocationId, data.MonitorTypeId);
        }

        public void Merge(ReportSyntheticLocationMachineStats data)
        {
            // A location id of 0 means the identity is unset, so only the first merged row sets
            // it. Later rows are summed without checking that their ids match.
            if (SyntheticLocationId == 0)
            {
                SyntheticLocationId = data.SyntheticLocationId;
                MonitorTypeId = data.MonitorTypeId;
            }

            // Each counter from the row is added to the running total. Merging three rows with
            // CountTests 10, 12 and 8 gives 30.
            CountTests += data.CountTests;
            CountTestsSsl += data.CountTestsSsl;
            CountFailuresConnection += data.CountFailuresConnection;
            CountFailuresDns += data.CountFailuresDns;
            CountFailuresSsl += data.CountFailuresSsl;
            CountFailuresWait += data.CountFailuresWait;
            CountFailuresResponse += data.CountFailuresResponse;
            CountFailuresSystemLimit += data.CountFailuresSystemLimit;
            CountFailuresOther += data.CountFailuresOther;

            // The dictionary acts as a set of machine names, and every value is true. Lower-casing
            // with the invariant culture makes "Probe-A" and "probe-a" count as one machine. A
            // null machine name throws here.
            DictionaryMachineNames[data.SyntheticMachineName.ToLowerInvariant()] = true;
        }
    }


    /// <summary>
    /// Abstract container for a list of aggregates of type T. T must be creatable with new() and
    /// readable from binary and JSON, because the list readers and the randomizer build new items.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1036")]
    [SuppressMessage("Microsoft.Naming", "CA1704")]
    public abstract class ReportSyntheticLocationMachineStatsAggDataContainer<T> : BaseVersionedData, ICloneable, IComparable<ReportSyntheticLocationMachineStatsAggDataContainer<T>>, IEquatable<ReportSyntheticLocationMachineStatsAggDataContainer<T>>, IJsonReaderWriter, IRandomize, ITextWriter where T : ReportSyntheticLocationMachineStatsAggDataFlyweight, IBinaryReaderWriter, IJsonReaderWriter, new()
    {
        /// <summary>
        /// Version 1 records do not include the new, modified and deleted test counts. Version 2
        /// adds them after the list.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1000")]
        public const byte CurrentVersionValue = 2;
        public const string ClassName = "ReportSyntheticLocationMachineStatsAggDataContainer";
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        protected const string RandomizeCountAggDataKey = ClassName + ".CountAggData";
        protected const string RandomizeCountTestsDeletedKey = ClassName + ".CountTestDeleted";
        protected const string RandomizeCountTestsModifiedKey = ClassName + ".CountTestModified";
        protected const string RandomizeCountTestsNewKey = ClassName + ".CountTestNew";
        protected const string RandomizeReportDateMaxUtcKey = ClassName + ".ReportDateMaxUtc";
        protected const string RandomizeReportDateMinUtcKey = ClassName + ".ReportDateMinUtc";
        protected const string RandomizeUtcTimestampKey = ClassName + ".UtcTimestamp";
        protected const string RandomizeVersionKey = ClassName + ".Version";
        /// <summary>
        /// Randomize ranges: up to a few aggregates and test counts, and date parameters drawn from
        /// their own configured ranges.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountAggData = new RandomizeParameter(RandomizeCountAggDataKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCountTestsDeleted = new RandomizeParameter(RandomizeCountTestsDeletedKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCountTestsModified = new RandomizeParameter(RandomizeCountTestsModifiedKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCountTestsNew = new RandomizeParameter(RandomizeCountTestsNewKey, 0, 5);
        private static readonly RandomizeParameter RandomizeReportDateMaxUtc = new RandomizeParameter(RandomizeReportDateMaxUtcKey, 1, 100);
        private static readonly RandomizeParameter RandomizeReportDateMinUtc = new RandomizeParameter(RandomizeReportDateMinUtcKey, 1, 100);
        private static readonly RandomizeParameter RandomizeUtcTimestamp = new RandomizeParameter(RandomizeUtcTimestampKey, 1, 100);
        private static RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// A version 1 JSON array has 5 elements: version, timestamp, max date, min date and the
        /// list. Version 2 adds three counts, for 8.
        /// </summary>
        private const int JsonSizeV1 = 5;
        private const int JsonSizeV2 = 8;
        private DateTime _utcTimestamp;
        private DateTime _reportDateMaxUtc;
        private DateTime _reportDateMinUtc;
        private int _countTestsDeleted;
        private int _countTestsModified;
        private int _countTestsNew;
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        private List<T> _listAggData = new List<T>();

        public abstract object Clone();

        public bool HideMonitorContentNodeDetails { get; set; }
        public bool ShowCondensedMonitorContent { get; set; }
        /// <summary>
        /// Number of aggregates currently held.
        /// </summary>
        public int Count { get { return _listAggData.Count; } }
        public int CountTestsDeleted { get { return _countTestsDeleted; } set { _countTestsDeleted = value; } }
        public int CountTestsModified { get { return _countTestsModified; } set { _countTestsModified = value; } }
        public int CountTestsNew { get { return _countTestsNew; } set { _countTestsNew = value; } }

        /// <summary>
        /// True as soon as any aggregate has a positive CountTestsExpected. The loop stops at the
        /// first match and returns false for an empty list.
        /// </summary>
        public bool HasAnyTestsExpected
        {
            get
            {
                bool hasAnyTestsExpected = false;
                for (int i = _listAggData.Count, index = 0; index < i; index++)
                {
                    hasAnyTestsExpected = 0 < _listAggData[index].CountTestsExpected;
                    if (hasAnyTestsExpected)
                        break;
                }
                return hasAnyTestsExpected;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1002")]
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        [SuppressMessage("Microsoft.Usage", "CA2227")]
        public List<T> ListAggData { get { return _listAggData; } set { if (null != value) _listAggData = value; } }
        public DateTime ReportDateMaxUtc { get { return _reportDateMaxUtc; } set { _reportDateMaxUtc = value; } }
        public DateTime ReportDateMinUtc { get { return _reportDateMinUtc; } set { _reportDateMinUtc = value; } }
        public DateTime UtcTimestamp { get { return _utcTimestamp; } set { _utcTimestamp = value; } }
        public override byte CurrentVersion { get { return CurrentVersionValue; } }
        
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        {
            get
            {
                // Chosen from Version, and used as the starting capacity of the JSON element list.
                return Version <= 1 ? JsonSizeV1 : JsonSizeV2;
            }
        }

        protected ReportSyntheticLocationMachineStatsAggDataContainer() : base()
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1002")]
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        protected ReportSyntheticLocationMachineStatsAggDataContainer(DateTime utcTimestamp, DateTime reportDateMaxUtc, DateTime reportDateMinUtc, int countTestsNew, int countTestsModified, int countTestsDeleted, List<T> listAggData)
        {
            _utcTimestamp = utcTimestamp;
            _reportDateMaxUtc = reportDateMaxUtc;
            _reportDateMinUtc = reportDateMinUtc;
            _countTestsDeleted = countTestsDeleted;
            _countTestsModified = countTestsModified;
            _countTestsNew = countTestsNew;
            ListAggData = listAggData;
        }

        /// <summary>
        /// Scalar fields are copied, and each aggregate is cloned, so the new container does not
        /// share items with the source. A source with no aggregates leaves the field's own empty
        /// list.
        /// </summary>
        protected ReportSyntheticLocationMachineStatsAggDataContainer(ReportSyntheticLocationMachineStatsAggDataContainer<T> copyFrom)
            : base(copyFrom)
        {
            _countTestsDeleted = copyFrom._countTestsDeleted;
            _countTestsModified = copyFrom._countTestsModified;
            _countTestsNew = copyFrom._countTestsNew;
            _reportDateMaxUtc = copyFrom._reportDateMaxUtc;
            _reportDateMinUtc = copyFrom._reportDateMinUtc;
            _utcTimestamp = copyFrom._utcTimestamp;
            int i = copyFrom.Count;
            if (0 < i)
            {
                _listAggData = new List<T>(i);
                for (int index = 0; index < i; index++)
                    _listAggData.Add(copyFrom._listAggData[index].Clone() as T);
            }
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        protected static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Orders containers by UtcTimestamp alone. Containers with equal timestamps compare as 0
        /// even when their contents differ.
        /// </summary>
        public int CompareTo(ReportSyntheticLocationMachineStatsAggDataContainer<T> other)
        {
            return _utcTimestamp.CompareTo(other._utcTimestamp);
        }

        /// <summary>
        /// Field order must match Read exactly: base fields, timestamp, max date, min date, then
        /// the list. The three counts come after the list only when Version is above 1, and an
        /// end-of-record marker closes the record.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteDateTime(writer, _utcTimestamp);
            BinaryFileUtility.WriteDateTime(writer, _reportDateMaxUtc);
            BinaryFileUtility.WriteDateTime(writer, _reportDateMinUtc);
            BinaryFileUtility.WriteCollection4(writer, _listAggData);

            if (Version > 1)
            {
                writer.Write(_countTestsNew);
                writer.Write(_countTestsModified);
                writer.Write(_countTestsDeleted);
            }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads in the same order Write uses. The version that base.Read restores decides whether
        /// the three counts follow the list.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);

            BinaryFileUtility.ReadDateTime(reader, ref _utcTimestamp);
            BinaryFileUtility.ReadDateTime(reader, ref _reportDateMaxUtc);
            BinaryFileUtility.ReadDateTime(reader, ref _reportDateMinUtc);
            BinaryFileUtility.ReadList4(reader, ref _listAggData);

            // The counts are reset before the version check, so a version 1 record does not keep
            // values left from an earlier read into this object.
            _countTestsNew = 0;
            _countTestsModified = 0;
            _countTestsDeleted = 0;

            if (Version > 1)
            {
                _countTestsNew = reader.ReadInt32();
                _countTestsModified = reader.ReadInt32();
                _countTestsDeleted = reader.ReadInt32();
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Produces a positional JSON array in the order version, timestamp, max date, min date,
        /// list, then the three counts for Version above 1. Read depends on this order.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> list = new List<JsonObject>(JsonSize);
            list.Add(new JsonObject(Version));
            list.Add(new JsonObject(_utcTimestamp));
            list.Add(new JsonObject(_reportDateMaxUtc));
            list.Add(new JsonObject(_reportDateMinUtc));
            list.Add(JsonObject.ConvertListToJsonObject(_listAggData));
            if (Version > 1)
            {
                list.Add(new JsonObject(_countTestsNew));
                list.Add(new JsonObject(_countTestsModified));
                list.Add(new JsonObject(_countTestsDeleted));
            }
            writer = new JsonObject(list);
        }

        public void Read(JsonObject reader)
        {
            // The array is checked against the version 1 size. Whether the three trailing counts
            // are read depends on the version stored in element 0.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> list = reader.ArrayObject;
            int index = 0;
            // Version is restored first, because later in this method it decides whether the count
            // elements are read.
            Version = (byte)list[index++].IntegerObject;
            _utcTimestamp = list[index++].DateTimeObject;
            _reportDateMaxUtc = list[index++].DateTimeObject;
            _reportDateMinUtc = list[index++].DateTimeObject;
            JsonObject.ConvertJsonObjectToList(list[index++], ref _listAggData);
            _countTestsNew = 0;
            _countTestsModified = 0;
            _countTestsDeleted = 0;
            if (Version > 1)
            {
                _countTestsNew = (int)list[index++].IntegerObject;
                _countTestsModified = (int)list[index++].IntegerObject;
                _countTestsDeleted = (int)list[index++].IntegerObject;
            }
        }

        /// <summary>
        /// Writes labelled key/value fields, then one CSV block of aggregates. The header row comes
        /// from the first aggregate and is written once, before it.
        /// </summary>
        public virtual void Write(TextFile writer)
        {
            int i = _listAggData.Count;
            writer.WriteNextField("Count-Agg-Stats"); writer.WriteNextField(i.ToString("n0", System.Globalization.CultureInfo.InvariantCulture), true, true);
            writer.WriteNextField("Timestamp"); writer.WriteNextField(Logger.GetUtcPlusLocalTimestampString(_utcTimestamp), true, true);
            // The date range is written only when there are aggregates and the min date has been
            // set. DateTime.MinValue marks an unset range, as in Merge.
            if (0 < i && !_reportDateMinUtc.Equals(DateTime.MinValue))
            {
                writer.WriteNextField("Min-Report-Date"); writer.WriteNextField(Logger.GetUtcPlusLocalTimestampString(_reportDateMinUtc), true, true);
                writer.WriteNextField("Max-Report-Date"); writer.WriteNextField(Logger.GetUtcPlusLocalTimestampString(_reportDateMaxUtc), true, true);
            }
            writer.WriteNextField("Tests-New"); writer.WriteNextField(_countTestsNew.ToString("n0", System.Globalization.CultureInfo.InvariantCulture), true, true);
            writer.WriteNextField("Tests-Modified"); writer.WriteNextField(_countTestsModified.ToString("n0", System.Globalization.CultureInfo.InvariantCulture), true, true);
            writer.WriteNextField("Tests-Deleted"); writer.WriteNextField(_countTestsDeleted.ToString("n0", System.Globalization.CultureInfo.InvariantCulture), true, true);
            if (0 < i)
            {
                T data;
                for (int index = 0; index < i; index++)
                {
                    data = _listAggData[index];
                    if (index == 0)
                    {
                        writer.WriteNextField(string.Empty, true);
                        writer.WriteNextField(data.GetCsvFileHeader(), true);
                    }
                    data.Write(writer);
                }
            }
        }

        /// <summary>
        /// For non-text formats, builds an HTML key/value table and then appends the aggregate
        /// details. Condensed mode leaves out the aggregate count and any test count that is 0. For
        /// text, only the aggregate details are returned, or an empty string when details are
        /// hidden or there are no aggregates.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            int count = _listAggData.Count;
            if (format != MonitorFormat.Text)
            {
                HtmlWriter writer = new HtmlWriter(4096);
                bool showCondensedMonitorContent = ShowCondensedMonitorContent;
                if (!showCondensedMonitorContent)
                    writer.TableKeyValueRecord("Count-Agg-Stats", count);

                writer.TableKeyValueRecord("Timestamp", Logger.GetUtcPlusLocalTimestampString(_utcTimestamp));
                // Dates are shown only when there are aggregates and the min date is not
                // DateTime.MinValue.
                if (0 < count && !_reportDateMinUtc.Equals(DateTime.MinValue))
                {
                    writer.TableKeyValueRecord("Min-Report-Date", Logger.GetUtcPlusLocalTimestampString(_reportDateMinUtc));
                    writer.TableKeyValueRecord("Max-Report-Date", Logger.GetUtcPlusLocalTimestampString(_reportDateMaxUtc));
                }
                if (!showCondensedMonitorContent || 0 < _countTestsNew)
                    writer.TableKeyValueRecord("Tests-New", _countTestsNew.ToString("n0", System.Globalization.CultureInfo.InvariantCulture));
                if (!showCondensedMonitorContent || 0 < _countTestsModified)
                    writer.TableKeyValueRecord("Tests-Modified", _countTestsModified.ToString("n0", System.Globalization.CultureInfo.InvariantCulture));
                if (!showCondensedMonitorContent || 0 < _countTestsDeleted)
                    writer.TableKeyValueRecord("Tests-Deleted", _countTestsDeleted.ToString("n0", System.Globalization.CultureInfo.InvariantCulture));
                writer.TableEnd();
                // The -1 argument is passed unchanged to GetMonitorHeaderContentFooter for the
                // aggregate list.
                if (!HideMonitorContentNodeDetails && 0 < count)
                    writer.Hr().Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listAggData, -1));
                return writer.ToString();
            }
            else if (!HideMonitorContentNodeDetails && 0 < count)
                return MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listAggData, -1);
            else return string.Empty;
        }

        /// <summary>
        /// The container has no footer in any format.
        /// </summary>
        public override string GetMonitorFooter(MonitorFormat format)
        {
            return string.Empty;
        }

        #region IEquatable<AggDataContainer> Members

        /// <summary>
        /// Compares the base fields, then the scalar fields and counts. When those match, it
        /// compares the aggregates pairwise after sorting.
        /// </summary>
        public bool Equals(ReportSyntheticLocationMachineStatsAggDataContainer<T> other)
        {
            bool eq = base.Equals(other)
                && _utcTimestamp.Equals(other._utcTimestamp)
                && _reportDateMaxUtc.Equals(other._reportDateMaxUtc)
                && _reportDateMinUtc.Equals(other._reportDateMinUtc)
                && _countTestsNew.Equals(other._countTestsNew)
                && _countTestsModified.Equals(other._countTestsModified)
                && _countTestsDeleted.Equals(other._countTestsDeleted)
                && Count.Equals(other.Count);
            int numItems = Count;
            if (eq && 0 < numItems)
            {
                // Both lists are sorted in place so that order does not affect the result. As a
                // side effect, Equals reorders the aggregates of both containers.
                _listAggData.Sort();
                other._listAggData.Sort();
                for (int index = 0; index < numItems; index++)
                {
                    eq = _listAggData[index].Equals(other._listAggData[index]);
                    if (!eq)
                        break;
                }
            }
            return eq;
        }

        #endregion

        #region IRandomize Members

        /// <summary>
        /// Version is drawn first because it decides whether the three test counts are drawn or
        /// left at 0.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _utcTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeUtcTimestamp);
            _reportDateMaxUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeReportDateMaxUtc);
            _reportDateMinUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeReportDateMinUtc);
            // The number of aggregates comes from RandomizeCountAggData, and the list is filled by
            // RandomizeUtility.
            RandomizeUtility.RandomizeList(ref _listAggData, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountAggData), true);
            _countTestsNew = 0;
            _countTestsModified = 0;
            _countTestsDeleted = 0;
            if (Version > 1)
            {
                _countTestsNew = RandomizeUtility.RandomInt(parameters, RandomizeCountTestsNew);
                _countTestsModified = RandomizeUtility.RandomInt(parameters, RandomizeCountTestsModified);
                _countTestsDeleted = RandomizeUtility.RandomInt(parameters, RandomizeCountTestsDeleted);
            }
        }

        #endregion

        /// <summary>
        /// Folds another container into this one. The test counts are summed, the date range is
        /// widened and the later timestamp is kept. Aggregates are combined by Key.
        /// </summary>
        public void Merge(ReportSyntheticLocationMachineStatsAggDataContainer<T> dataContainer)
        {
            if (null == dataContainer)
                throw new ArgumentNullException("dataContainer");

            _countTestsDeleted += dataContainer._countTestsDeleted;
            _countTestsModified += dataContainer._countTestsModified;
            _countTestsNew += dataContainer._countTestsNew;
            
            // The report date range widens to cover both containers, and the timestamp takes the
            // later of the two. A default min date of DateTime.MinValue marks the range as unset,
            // so it takes the other container's min date.
            if (dataContainer._reportDateMaxUtc > _reportDateMaxUtc)
                _reportDateMaxUtc = dataContainer._reportDateMaxUtc;
            if (_reportDateMinUtc.Equals(DateTime.MinValue) || dataContainer._reportDateMinUtc < _reportDateMinUtc)
                _reportDateMinUtc = dataContainer._reportDateMinUtc;
            if (dataContainer._utcTimestamp > _utcTimestamp)
                _utcTimestamp = dataContainer._utcTimestamp;

            // The dictionary indexes only this container's aggregates as they were before the
            // merge. Aggregates appended during the loop are not added to it, so two source
            // aggregates that share a key missing here are appended as separate entries.
            int otherNumItems = dataContainer._listAggData.Count;
            int numItems = _listAggData.Count;
            int index;
            // Capacity is 1 plus 1.5 times the larger list. For 4 and 6 items that is 1 + (int)9.0
            // = 10.
            Dictionary<object, T> dictionary = new Dictionary<object, T>(1 + (int)(1.5 * Math.Max(numItems, otherNumItems)));
            for (index = 0; index < numItems; index++)
            {
                T t = _listAggData[index];
                dictionary[t.Key] = t;
            }

            T t1;
            for (index = 0; index < otherNumItems; index++)
            {
                T t2 = dataContainer._listAggData[index];
                // A matching key aggregates the source item into the existing one in place. An
                // unmatched item is cloned before being appended, so later changes to the source
                // container do not reach this list.
                if (dictionary.TryGetValue(t2.Key, out t1))
                    t1.Aggregate(t2);
                else _listAggData.Add(t2.Clone() as T);
            }
        }

        /// <summary>
        /// Asks every aggregate to clear its unique expected tests and previous failures, in list
        /// order.
        /// </summary>
        public void ClearUniqueTestsExpectedAndPreviousFailures()
        {
            for (int i = Count, index = 0; index < i; index++)
                _listAggData[index].ClearUniqueTestsExpectedAndPreviousFailures();
        }

        /// <summary>
        /// Removes aggregates that fail the active checks. A monitor type check is active only when
        /// the flags are positive, and a node check only when the dictionary has entries. With
        /// neither active, nothing is touched.
        /// </summary>
        public void Filter(long monitorTypeBitFlags, bool includeMonitorTypes, IDictionary<short, bool> dictionaryNodeIds, bool includeNodeIds)
        {
            bool checkMonitorTypes = (0 < monitorTypeBitFlags);
            bool checkNodeIds = (null != dictionaryNodeIds && 0 < dictionaryNodeIds.Count);
            if (!checkMonitorTypes && !checkNodeIds)
                return;

            int numItems = Count;
            T t;
            for (int index = 0; index < numItems; index++)
            {
                t = _listAggData[index];
                // An item is kept when, for each active check, whether it matches equals the
                // include flag. With includeMonitorTypes false, an item whose type bit is set in
                // the flags gives true == false, so it fails and is removed.
                if ((!checkMonitorTypes || 0L < (monitorTypeBitFlags & SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(t.MonitorTypeId)) == includeMonitorTypes)
                        && (!checkNodeIds || dictionaryNodeIds.ContainsKey(t.SyntheticLocationId) == includeNodeIds))
                    continue;

                // Decrementing index after RemoveAt makes the loop revisit the position that the
                // next element shifted into. Reducing numItems keeps the loop bound equal to the
                // shorter list.
                _listAggData.RemoveAt(index--);
                numItems--;
            }
        }
    }
}
