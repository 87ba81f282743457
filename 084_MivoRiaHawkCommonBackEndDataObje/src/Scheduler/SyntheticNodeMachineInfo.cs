/*
 * Holds what is known about one synthetic-node machine: node id, machine name, last change time, a
 * configuration record and a bounded, oldest-first list of health samples. The data moves through
 * a versioned binary format, where version 3 writes the config and the whole list and older
 * versions write a flat layout carrying only the latest sample, and through a JSON form with
 * one-letter keys. Adding, trimming, counting, JSON writing and history aggregation take
 * _lockObject before touching the list. The monitor methods render HTML rows or JSON, and can
 * group samples into date buckets inside a time window.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Net.Mail;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data.SQL;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Execution;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Configuration;

using MivoRia.Hawk.Common.Interfaces.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Core.IO;
using MivoRia.Common.Interfaces.Core.Monitor;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// Identity is the pair node id and machine name: KeyString joins them, and CompareTo orders by
    /// machine name, then node id.
    /// </summary>
    public class SyntheticNodeMachineInfo : BaseVersionedData, ICloneable, IComparable<SyntheticNodeMachineInfo>, IEquatable<SyntheticNodeMachineInfo>, IJsonReaderWriter, IKey, IRandomize
    {
        #region Const

        /// <summary>
        /// Write and Read take the full layout when the version is above 2, so 3 is the first
        /// version that stores the config object and the whole health list. AddHealthData raises
        /// Version to this value.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        public const string ClassName = "SyntheticNodeMachineInfo";

        #endregion

        #region Static Readonly

        /// <summary>
        /// These keys look up override parameters in the dictionary passed to Randomize and
        /// GetVersionParameters.
        /// </summary>
        public const string RandomizeVersionKey = "SyntheticNodeMachineInfo.Version";
        public const string RandomizeCountHealthDataKey = "SyntheticNodeMachineInfo.CountHealthData";
        public const string RandomizeLastChangeDateUtcKey = "SyntheticNodeMachineInfo.LastChangeDateUtc";
        public const string RandomizeMachineNameKey = "SyntheticNodeMachineInfo.MachineName";
        public const string RandomizeNodeIdKey = "SyntheticNodeMachineInfo.NodeId";
        public const string RandomizeOSNameKey = "SyntheticNodeMachineInfo.OSName";

        /// <summary>
        /// Built with CurrentVersionValue, so Randomize yields the current layout unless the caller
        /// overrides this key.
        /// </summary>
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Only read when the randomized version is above 2, to pick how many health entries
        /// RandomizeList creates.
        /// </summary>
        static readonly RandomizeParameter RandomizeCountHealthData = new RandomizeParameter(RandomizeCountHealthDataKey, 1, 50);
        static readonly RandomizeParameter RandomizeLastChangeDateUtc = new RandomizeParameter(RandomizeLastChangeDateUtcKey, 100, 200);
        /// <summary>
        /// The setter still trims the randomized name and applies the 255 limit.
        /// </summary>
        static readonly RandomizeParameter RandomizeMachineName = new EnglishStringRandomizeParameter(RandomizeMachineNameKey, RandomizeStringCase.All, 8 /* minLength */, 24 /* maxLength */);
        static readonly RandomizeParameter RandomizeNodeId = new RandomizeParameter(RandomizeNodeIdKey, 1, 100);
        static readonly RandomizeParameter RandomizeOSName = new EnglishStringRandomizeParameter(RandomizeOSNameKey, RandomizeStringCase.All, 16 /* minLength */, 64 /* maxLength */);

        #endregion

        #region Const

        /// <summary>
        /// The default is only the list's starting capacity. The max is the cap that AddHealthData
        /// enforces, and the copy constructor preallocates Math.Max(1000, count).
        /// </summary>
        const int ListHealthDataCapacityDefault = 100;
        const int ListHealthDataCapacityMax = 1000;

        /// <summary>
        /// Prepended to the Health and Monitors links but not to Config, which comes first in
        /// GetMonitorLinks.
        /// </summary>
        const string LinkSpacer = " &nbsp;";

        /// <summary>
        /// Selects which column group the monitor methods render. Default shows health and
        /// configuration together, and the numeric values travel as "lt=" in monitor anchors.
        /// </summary>
        public enum LinkType
        {
            Default = 0,
            Config = 1,
            MachineHealth = 2,
            MonitorStats = 3
        }

        #endregion

        #region JSON

        /// <summary>
        /// Read(JsonObject) looks up these same keys. Renaming one makes older JSON lose that field
        /// on read.
        /// </summary>
        const string JsonKeyConfigurationData = "c"; // to minimize space of file
        const string JsonKeyLastChangeDate = "d"; // to minimize space of file
        const string JsonKeyListHealthData = "h"; // to minimize space of file
        const string JsonKeyMachineName = "m"; // to minimize space of file
        const string JsonKeyNodeId = "n"; // to minimize space of file

        #endregion

        #region Private Data

        /// <summary>
        /// DateTime.MinValue means unset. The JSON writer then omits the field, and IsExpired
        /// counts the record as expired for any bound.
        /// </summary>
        DateTime _lastChangeDateUtc;
        /// <summary>
        /// Kept oldest first, because AddHealthData stamps each sample with the current time and
        /// appends it. CleanupOldHealthData and MostRecentHealthData both depend on that order.
        /// </summary>
        List<SyntheticNodeMachineHealthData> _listHealthData;
        /// <summary>
        /// JSON reads clamp this to 0 through short.MaxValue.
        /// </summary>
        short _nodeId;
        string _machineName;

        /// <summary>
        /// Kept non-null: constructors substitute a new instance for null and the property setter
        /// ignores null. Both Read methods fill this object in place.
        /// </summary>
        SyntheticNodeMachineConfigurationData _configurationData;
        /// <summary>
        /// Set true by the binary Read and false by the JSON Read. Equals compares base data only
        /// when either side came from binary.
        /// </summary>
        bool _isBinaryData;

        #endregion

        #region Public Properties

        /// <summary>
        /// A null assignment is ignored, so the previous configuration remains.
        /// </summary>
        public SyntheticNodeMachineConfigurationData ConfigurationData // 190121: removed explicitly implemented interface member
        {
            get { return _configurationData; }
            set { if (null != value) _configurationData = value; }
        }
        /// <summary>
        /// Takes _lockObject so the count is read consistently with concurrent AddHealthData and
        /// CleanupOldHealthData.
        /// </summary>
        public int CountHealthData // 190127: added new member
        {
            get
            {
                lock (_lockObject)
                {
                    return _listHealthData.Count;
                }
            }
        }

        /// <summary>
        /// For example, node 5 and machine "web01" give "5|web01"; a null name gives "5|".
        /// </summary>
        public string KeyString { get { return GetKey(_nodeId, _machineName); } }
        public DateTime LastChangeDateUtc { get { return _lastChangeDateUtc; } set { _lastChangeDateUtc = value; } }
        /// <summary>
        /// Returns the live list itself without taking _lockObject, so callers that enumerate it
        /// are not synchronized with AddHealthData or CleanupOldHealthData.
        /// </summary>
        public List<SyntheticNodeMachineHealthData> ListHealthData { get { return _listHealthData; } } // 180521
        public string MachineName
        {
            get { return _machineName; }
            set
            {
                // Passes a 255-character limit and the Trim option to ConfigParameter.SetMember,
                // so stored names can differ from the argument.
                ConfigParameter.SetMember(ref _machineName, value, 255, RandomizeMachineNameKey, ConfigParameter.SetMemberOptions.Trim);
            }
        }
        /// <summary>
        /// The last element is the newest because samples are appended. Null when the list is
        /// empty; this read takes no lock.
        /// </summary>
        public SyntheticNodeMachineHealthData MostRecentHealthData { get { return 0 < _listHealthData.Count ? _listHealthData[_listHealthData.Count - 1] : null; } }
        /// <summary>
        /// When the list is empty it returns a fresh empty sample on every call, so callers need no
        /// null check, but changes made to that sample are not stored.
        /// </summary>
        public SyntheticNodeMachineHealthData MostRecentHealthDataSafe { get { return MostRecentHealthData ?? new SyntheticNodeMachineHealthData(); } }
        public short NodeId { get { return _nodeId; } set { _nodeId = value; } }

        #endregion

        #region Public Properties (override / implements)

        /// <summary>
        /// Reported to the base versioned data.
        /// </summary>
        public override byte CurrentVersion { get { return CurrentVersionValue; } }
        /// <summary>
        /// Boxes KeyString, so two instances with the same node id and machine name share a key.
        /// </summary>
        public object Key { get { return KeyString; } } // IKey

        #endregion

        #region Constructors

        /// <summary>
        /// Node id 0, null name, empty configuration, empty list and an unset change time.
        /// </summary>
        public SyntheticNodeMachineInfo()
            : this(0 /* nodeId */, null /* machineName */)
        {
        }

        // 181223: added to thread lock HealthData.Add() and IEnumerable<SyntheticNodeMachineHealthData>
        object _lockObject = new object();

        /// <summary>
        /// MachineName goes through the property setter so trimming and the length limit apply. A
        /// passed configuration object is stored as is, not copied, and the list starts empty.
        /// </summary>
        public SyntheticNodeMachineInfo(short nodeId, string machineName, SyntheticNodeMachineConfigurationData configurationData = null, DateTime? lastChangeDateUtc = null)
        {
            _nodeId = nodeId;
            MachineName = machineName;

            _configurationData = configurationData ?? new SyntheticNodeMachineConfigurationData();
            _listHealthData = new List<SyntheticNodeMachineHealthData>(ListHealthDataCapacityDefault);
            _lastChangeDateUtc = lastChangeDateUtc ?? DateTime.MinValue;
        }

        /// <summary>
        /// AddHealthData stamps healthData with utcNow and sets Version to current. A null
        /// healthData leaves the list empty but still records utcNow as the change time.
        /// </summary>
        public SyntheticNodeMachineInfo(DateTime utcNow, short nodeId, string machineName, SyntheticNodeMachineConfigurationData configData, SyntheticNodeMachineHealthData healthData)
        {
            // normalize data
            _lastChangeDateUtc = utcNow;
            _nodeId = nodeId;
            MachineName = machineName;

            _configurationData = null != configData ? configData : new SyntheticNodeMachineConfigurationData();
            _listHealthData = new List<SyntheticNodeMachineHealthData>(ListHealthDataCapacityDefault);

            AddHealthData(healthData, utcNow);
        }

        // Copy Constructor
        public SyntheticNodeMachineInfo(SyntheticNodeMachineInfo copyFrom)
            : base(copyFrom)
        {
            // NB: deep copy

            _lastChangeDateUtc = copyFrom._lastChangeDateUtc;
            // _isBinaryData is not copied, so a clone starts false and Equals skips the base
            // comparison unless the other side was binary-read.
            _machineName = copyFrom._machineName;
            _nodeId = copyFrom._nodeId;

            // The configuration is duplicated through its own copy constructor, so later edits on
            // either side do not reach the other.
            _configurationData = new SyntheticNodeMachineConfigurationData(copyFrom._configurationData);

            // The source list is read without taking its _lockObject.
            var countHealthData = copyFrom._listHealthData.Count;
            _listHealthData = new List<SyntheticNodeMachineHealthData>(Math.Max(ListHealthDataCapacityMax, countHealthData));
            // AddRange fills a new list, but it holds the same SyntheticNodeMachineHealthData
            // objects as the source, so changing a sample is visible through both instances.
            if (0 < countHealthData)
                _listHealthData.AddRange(copyFrom._listHealthData);
        }

        #endregion

        #region Public Static

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Invariant culture keeps the number formatting independent of the thread's locale.
        /// </summary>
        public static string GetKey(short nodeId, string machineName)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}|{1}", nodeId, machineName);
        }

        #endregion

        #region converter

        /// <summary>
        /// This method will convert a json string into a list of SyntheticNodeMachineInfo
        /// </summary>
        /// <param name="data"></param>
        /// <param name="list"></param>
        public static void ConvertJsonDataToMachineInfo(string data, ref List<SyntheticNodeMachineInfo> list)
        {
            // Parses with strict string handling; ConvertJsonObjectToList then fills the caller's
            // list through the ref argument.
            var parameters = new JsonObject();

            parameters.Parse(data, JsonObject.StringType.Strict, false);

            // convert json back to object
            JsonObject.ConvertJsonObjectToList(parameters, ref list);
        }

        #endregion

        #region HTML

        /// <summary>
        /// Emits Config, Health and Monitors in that order inside one no-break span. The entry
        /// matching linkType is rendered bold rather than as a link, and Default makes none bold.
        /// </summary>
        internal static string GetMonitorLinks(LinkType linkType, string titleSuffixText)
        {
            var ret = new StringBuilder();

            ret.Append(HtmlUtility.Nobr());
            ret.Append(GetMonitorLink(LinkType.Config, titleSuffixText, linkType == LinkType.Config));
            ret.Append(GetMonitorLink(LinkType.MachineHealth, titleSuffixText, linkType == LinkType.MachineHealth));
            ret.Append(GetMonitorLink(LinkType.MonitorStats, titleSuffixText, linkType == LinkType.MonitorStats));
            ret.Append(HtmlUtility.NobrEnd());

            return ret.ToString();
        }

        /// <summary>
        /// The suffix's first character is dropped before use. For example, MachineHealth with
        /// "\nabc" gives the anchor parameter "lt=2|abc", while a null or empty suffix gives
        /// "lt=2". In bold form the suffix is ignored.
        /// </summary>
        static string GetMonitorLinkWithTitleSuffix(LinkType linkType, string titleSuffixText, string linkText, bool isBold = false)
        {
            string ret;

            if (false == isBold)
            {
                if (false == string.IsNullOrEmpty(titleSuffixText))
                    ret = SyntheticNodeMachineInfoCacheJob.Instance.GetMonitorAnchor(string.Format(CultureInfo.InvariantCulture, "lt={0}|{1}", (int)linkType, titleSuffixText.Substring(1 /* skip over '\n' */)), linkText);
                else
                    ret = SyntheticNodeMachineInfoCacheJob.Instance.GetMonitorAnchor(string.Format(CultureInfo.InvariantCulture, "lt={0}", (int)linkType), linkText);
            }
            else
                ret = HtmlUtility.Bold(linkText);

            return ret;
        }

        /// <summary>
        /// Default matches no case and returns the empty string.
        /// </summary>
        static string GetMonitorLink(LinkType linkType, string titleSuffixText, bool isBold = false)
        {
            var ret = string.Empty;

            switch (linkType)
            {
                case LinkType.Config: ret = GetMonitorLinkWithTitleSuffix(linkType, titleSuffixText, "Config", isBold); break;
                case LinkType.MachineHealth: ret = LinkSpacer +  GetMonitorLinkWithTitleSuffix(linkType, titleSuffixText, "Health", isBold); break;
                case LinkType.MonitorStats: ret = LinkSpacer + GetMonitorLinkWithTitleSuffix(linkType, titleSuffixText, "Monitors", isBold); break;
            }

            return ret;
        }

        /// <summary>
        /// A null metric writes a non-breaking space cell, so every row keeps the same number of
        /// columns. Doubles use two decimals, histogram and box-plot types render through
        /// MonitorQuerySingleton's HTML, and anything else goes to Td as is.
        /// </summary>
        static void GetMonitorDataValue(HtmlWriter ret, IMeasurement measurement, AvailablePartitionTestReportMetricDataType dataType)
        {
            var value = ReportUtility.GetMetricFromMeasurement(measurement, dataType, 10 /* defaultAccuracy */);

            if (null != value)
            {
                if (value is double?)
                    ret.Td(((double?)value).Value.ToString("n2"));
                else if (value is HistogramData)
                    ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(MonitorFormat.Html, (HistogramData)value));
                else if (value is BoxPlotData)
                    ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(MonitorFormat.Html, (BoxPlotData)value));
                else if (value is WideHistogramData)
                    ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(MonitorFormat.Html, (WideHistogramData)value));
                else
                    ret.Td(value); // default
            }
            else
                ret.Td("&nbsp;");
        }

        #endregion

        #region Extension

        /// <summary>
        /// This method allows the median measurement to be abstract to trick the compiler into performing implicit casting
        /// </summary>
        /// <param name="data"></param>
        /// <param name="measurement"></param>
        internal static void Aggregate(int? data, IThinMedianMeasurement measurement) { if (data.HasValue) ((IMeasurement)measurement).Aggregate(data.Value); }
        /// <summary>
        /// A null value is skipped rather than aggregated, so a missing reading does not count as a
        /// sample. The cast to IMeasurement reaches the Aggregate overload.
        /// </summary>
        internal static void Aggregate(float? data, IThinMedianMeasurement measurement) { if (data.HasValue) ((IMeasurement)measurement).Aggregate(data.Value); }

        #endregion

        #region Methods (ICloneable)

        /// <summary>
        /// Goes through the copy constructor, so the clone shares health sample objects with the
        /// source but has its own configuration.
        /// </summary>
        public object Clone() { return new SyntheticNodeMachineInfo(this); }

        #endregion

        #region Methods (IComparable)

        /// <summary>
        /// string.Compare is culture-sensitive and sorts a null name before any non-null one. Node
        /// id only breaks ties. other must not be null.
        /// </summary>
        public int CompareTo(SyntheticNodeMachineInfo other)
        {
            var ret = string.Compare(_machineName, other._machineName);

            if (0 == ret)
                ret = _nodeId.CompareTo(other._nodeId);

            return ret;
        }

        #endregion

        #region Read / Write at current version

        /// <summary>
        /// Writes the base header first; the fields after it must stay in exactly the order Read
        /// consumes them. Version 3 writes the config and the whole list, lower versions the flat
        /// legacy layout. Both end with the end-of-record marker.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            byte usedVersion = Version;

            writer.Write((short)_nodeId);
            BinaryFileUtility.WriteVarString1(writer, _machineName);
            BinaryFileUtility.WriteDateTime(writer, _lastChangeDateUtc);
            if (2 < usedVersion)
            {
                _configurationData.Write(writer);
                BinaryFileUtility.WriteCollection2(writer, _listHealthData);
            }
            else
                WritePreVersion3(writer, usedVersion);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Only the newest sample is written, or an empty sample when the list is empty. Version 1
        /// stops after the timestamp and five version strings; version 2 adds boot and start times,
        /// OS and user names, capacities and nullable usages.
        /// </summary>
        void WritePreVersion3(BinaryWriter writer, byte version)
        {
            var healthDataSafe = MostRecentHealthDataSafe;

            BinaryFileUtility.WriteDateTime(writer, healthDataSafe.TimestampUtc);

            BinaryFileUtility.WriteVarString1(writer, _configurationData.VersionSyntheticNode);
            BinaryFileUtility.WriteVarString1(writer, _configurationData.VersionBrowserChrome);
            BinaryFileUtility.WriteVarString1(writer, _configurationData.VersionBrowserIE);
            BinaryFileUtility.WriteVarString1(writer, _configurationData.VersionFlashChrome);
            BinaryFileUtility.WriteVarString1(writer, _configurationData.VersionFlashIE);

            if (1 < version)
            {
                BinaryFileUtility.WriteDateTime(writer, _configurationData.LastBootupTimeUtc);
                BinaryFileUtility.WriteDateTime(writer, _configurationData.LastServiceStartupTimeUtc);
                BinaryFileUtility.WriteVarString1(writer, _configurationData.OSName);
                BinaryFileUtility.WriteVarString1(writer, _configurationData.UserName);
                writer.Write(_configurationData.CapacityCPU);
                writer.Write(_configurationData.CapacityDriveC);
                writer.Write(_configurationData.CapacityDriveD);
                writer.Write(_configurationData.CapacityMemory);
                BinaryFileUtility.WriteNullable(writer, healthDataSafe.UsageCPU);
                BinaryFileUtility.WriteNullable(writer, healthDataSafe.UsageDriveC);
                BinaryFileUtility.WriteNullable(writer, healthDataSafe.UsageDriveD);
                BinaryFileUtility.WriteNullable(writer, healthDataSafe.UsageMemory);
            }
        }

        /// <summary>
        /// The config is always written. The change date is written only when set, in the log
        /// format, and the health list only when non-empty.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var parameters = new Dictionary<string, JsonObject>(11);

            parameters[JsonKeyNodeId] = new JsonObject(_nodeId);
            parameters[JsonKeyMachineName] = new JsonObject(_machineName);

            if (!_lastChangeDateUtc.Equals(DateTime.MinValue)) parameters[JsonKeyLastChangeDate] = new JsonObject(DateTimeUtility.GetString(_lastChangeDateUtc, DateTimeUtility.Format.Log));
            // The list is converted under _lockObject so a concurrent add or cleanup cannot change
            // it mid-conversion.
            if (0 < CountHealthData) lock (_lockObject) parameters[JsonKeyListHealthData] = JsonObject.ConvertListToJsonObject(_listHealthData);

            parameters[JsonKeyConfigurationData] = JsonObject.ConvertObjectToJsonObject(_configurationData);

            // write JsonObject 
            writer = new JsonObject(parameters);
        }

        /// <summary>
        /// base.Read loads Version, which then picks the layout. The flag is set first so Equals
        /// knows this instance came from binary. The config is filled in place, and ReadList2
        /// replaces the list through ref.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            _isBinaryData = true;
            base.Read(reader);
            byte usedVersion = Version;

            _nodeId = reader.ReadInt16();
            BinaryFileUtility.ReadVarString1(reader, ref _machineName);
            BinaryFileUtility.ReadDateTime(reader, ref _lastChangeDateUtc);
            if (2 < usedVersion)
            {
                _configurationData.Read(reader);
                BinaryFileUtility.ReadList2(reader, ref _listHealthData);
            }
            else
                ReadPreVersion3(reader, usedVersion);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Clears the list and config first, so fields missing from an old record end up empty. A
        /// version 1 record reads its timestamp but adds no sample, leaving the list empty; version
        /// 2 adds exactly one sample.
        /// </summary>
        void ReadPreVersion3(BinaryReader reader, byte version)
        {
            var healthData = new SyntheticNodeMachineHealthData();
            DateTime timestampUtc = DateTime.MinValue;
            string stringValue = null;

            _listHealthData.Clear();
            _configurationData.Clear(true);

            BinaryFileUtility.ReadDateTime(reader, ref timestampUtc);
            healthData.TimestampUtc = timestampUtc;

            BinaryFileUtility.ReadVarString1(reader, ref stringValue);
            _configurationData.VersionSyntheticNode = stringValue;

            BinaryFileUtility.ReadVarString1(reader, ref stringValue);
            _configurationData.VersionBrowserChrome = stringValue;

            BinaryFileUtility.ReadVarString1(reader, ref stringValue);
            _configurationData.VersionBrowserIE = stringValue;

            BinaryFileUtility.ReadVarString1(reader, ref stringValue);
            _configurationData.VersionFlashChrome = stringValue;

            BinaryFileUtility.ReadVarString1(reader, ref stringValue);
            _configurationData.VersionFlashIE = stringValue;

            if (1 < version)
            {
                // timestampUtc is reused: the sample has already copied the first date, so
                // overwriting the local is harmless.
                BinaryFileUtility.ReadDateTime(reader, ref timestampUtc);
                _configurationData.LastBootupTimeUtc = timestampUtc;

                BinaryFileUtility.ReadDateTime(reader, ref timestampUtc);
                _configurationData.LastServiceStartupTimeUtc = timestampUtc;

                BinaryFileUtility.ReadVarString1(reader, ref stringValue);
                _configurationData.OSName = stringValue;

                BinaryFileUtility.ReadVarString1(reader, ref stringValue);
                _configurationData.UserName = stringValue;

                // Read widths must match what writer.Write emitted for each field's type: 16 bits
                // for CPU, 64 bits for drives and memory.
                _configurationData.CapacityCPU = reader.ReadInt16();
                _configurationData.CapacityDriveC = reader.ReadInt64();
                _configurationData.CapacityDriveD = reader.ReadInt64();
                _configurationData.CapacityMemory = reader.ReadInt64();

                float? usageValue;

                BinaryFileUtility.ReadNullable(reader, out usageValue);
                healthData.UsageCPU = usageValue;

                BinaryFileUtility.ReadNullable(reader, out usageValue);
                healthData.UsageDriveC = usageValue;

                BinaryFileUtility.ReadNullable(reader, out usageValue);
                healthData.UsageDriveD = usageValue;

                BinaryFileUtility.ReadNullable(reader, out usageValue);
                healthData.UsageMemory = usageValue;

                _listHealthData.Add(healthData);
            }
        }

        /// <summary>
        /// Clear resets every field first, so any key absent from the JSON stays at its cleared
        /// default, and key order does not matter. The list is replaced without taking _lockObject.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();
            var parameters = reader.DictionaryObject;

            Clear();
            _isBinaryData = false;

            JsonObject value;

            if (parameters.TryGetValue(JsonKeyConfigurationData, out value)) _configurationData.Read(value);
            if (parameters.TryGetValue(JsonKeyLastChangeDate, out value)) _lastChangeDateUtc = value.DateTimeObject;
            if (parameters.TryGetValue(JsonKeyListHealthData, out value)) JsonObject.ConvertJsonObjectToList(value, ref _listHealthData);
            if (parameters.TryGetValue(JsonKeyMachineName, out value)) MachineName = value.StringObject;
            // Clamped before the cast: 40000 becomes 32767 and -5 becomes 0.
            if (parameters.TryGetValue(JsonKeyNodeId, out value)) _nodeId = (short)Math.Max(0L, Math.Min(short.MaxValue, value.IntegerObject));
        }

        #endregion

        #region IEquatable

        /// <summary>
        /// Base data counts only when either side came from binary Read. Then scalar fields,
        /// configuration and counts are compared, then samples pair by pair in list order,
        /// returning false at the first difference. other must not be null, and the element loop
        /// runs without the lock.
        /// </summary>
        public bool Equals(SyntheticNodeMachineInfo other)
        {
            var isOverrideBase = (_isBinaryData || other._isBinaryData);

            if ((false == isOverrideBase || base.Equals(other)) &&
                _nodeId.Equals(other._nodeId) &&
                string.Equals(_machineName, other._machineName) &&
                _lastChangeDateUtc.Equals(other._lastChangeDateUtc) &&
                _configurationData.Equals(other._configurationData) &&
                CountHealthData.Equals(other.CountHealthData)
                )
            {
                int count = CountHealthData;

                if (0 < count) // skip checking individual entries if current count is zero
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (!_listHealthData[i].Equals(other._listHealthData[i]))
                            return false; // exit on first element that is not equal;
                    }
                }

                return true;
            }

            return false;
        }

        #endregion

        #region Methods (public)

        /// <summary>
        /// A null argument gives false rather than throwing.
        /// </summary>
        public bool EqualsConfiguration(SyntheticNodeMachineConfigurationData configData)
        {
            return (null != configData) && _configurationData.Equals(configData);
        }

        /// <summary>
        /// Compares with EqualsLight against the newest sample, or against an empty sample when the
        /// list is empty.
        /// </summary>
        public bool EqualsMostRecentHealthData(SyntheticNodeMachineHealthData healthData)
        {
            return (null != healthData) && MostRecentHealthDataSafe.EqualsLight(healthData);
        }

        #endregion

        #region Methods (monitor)

        /// <summary>
        /// The three leading headers match the node, network-type and machine cells that
        /// GetMonitorContent writes. The link type then adds the matching header group.
        /// </summary>
        public string GetMonitorHeader(MonitorFormat format, LinkType linkType)
        {
            HtmlWriter ret = new HtmlWriter();

            ret.Table().Tr().Th("Node-ID").Th("Network-Type").Th("Machine-Name");

            switch (linkType)
            {
                case LinkType.Default: ret.Append(MostRecentHealthDataSafe.GetMonitorHeader(format)).Append(_configurationData.GetMonitorHeader(format)); break; 
                case LinkType.Config: ret.Append(_configurationData.GetMonitorHeader(format)); break;
                case LinkType.MachineHealth: ret.Append(MostRecentHealthDataSafe.GetMonitorHeaderMachineHealth(format)); break;
                case LinkType.MonitorStats: ret.Append(MostRecentHealthDataSafe.GetMonitorHeaderMonitorStats(format)); break;
            }

            ret.TrEnd();
            return ret.ToString();
        }

        /// <summary>
        /// Returns a JsonObject for JSON and an HTML row string otherwise, which is why the return
        /// type is object.
        /// </summary>
        public object GetMonitorContent(MonitorFormat format, LinkType linkType)
        {
            if (format == MonitorFormat.Json)
                return GetMonitorContentJson(linkType);
            else
            {
                HtmlWriter ret = new HtmlWriter();

                ret.Tr();
                AppendNodeIdAndNetworkType(ret);
                ret.Td(!string.IsNullOrEmpty(_machineName) ? HtmlUtility.Nobr(_machineName) : "&nbsp;");

                switch (linkType)
                {
                    // Default puts the health cells before the configuration cells, the same order
                    // the Default header uses.
                    case LinkType.Default: ret.Append(MostRecentHealthDataSafe.GetMonitorContentMachineHealth(format)).Append(_configurationData.GetMonitorContent(format)); break;
                    case LinkType.Config: ret.Append(_configurationData.GetMonitorContent(format)); break;
                    case LinkType.MachineHealth: ret.Append(MostRecentHealthDataSafe.GetMonitorContentMachineHealth(format)); break;
                    case LinkType.MonitorStats: ret.Append(MostRecentHealthDataSafe.GetMonitorContentMonitorStats(format)); break;
                }

                ret.TrEnd();
                return ret.ToString();
            }
        }

        /// <summary>
        /// Starts from the full JSON written by Write and removes keys. Config drops the health
        /// list and MonitorStats drops the configuration; MachineHealth and Default keep
        /// everything.
        /// </summary>
        private JsonObject GetMonitorContentJson(LinkType linkType)
        {
            JsonObject ret;

            Write(out ret);

            var dict = ret.DictionaryObject;

            switch (linkType)
            {
                case LinkType.Config: dict.Remove(JsonKeyListHealthData); break;
                case LinkType.MachineHealth: break;
                case LinkType.MonitorStats: dict.Remove(JsonKeyConfigurationData); break;
            }

            return ret;
        }

        /// <summary>
        /// History mode runs only when a time bound is given and samples exist. Otherwise JSON
        /// returns the full object and HTML one row for the newest sample. Samples inside the
        /// inclusive window are grouped per date bucket; if none fall inside, no row is written and
        /// JSON returns null.
        /// </summary>
        public object GetMonitorContentMachineHealth(MonitorFormat format, AvailableDateAggregationType dateAggregation, AvailablePartitionTestReportMetricDataType dataType, DateTime? startTime, DateTime? endTime)
        {
            int count = CountHealthData;
            bool appendHistory = ((startTime.HasValue || endTime.HasValue) && (0 < count));
            HtmlWriter ret = null;
            JsonObject retAsJson = null;

            if (MonitorFormat.Json == format)
            {
                if (!appendHistory)
                    return GetMonitorContentJson(LinkType.MachineHealth);
            }
            else
                ret = new HtmlWriter();

            if (appendHistory)
            {
                int i;
                // A SortedDictionary emits buckets in key order, not in the order they were first
                // seen.
                IDictionary<string, SyntheticNodeMachineHealthDataAggregation> dictAggregation = new SortedDictionary<string, SyntheticNodeMachineHealthDataAggregation>();
                string keyAggregation;
                // An open bound becomes MinValue or MaxValue, so giving only startTime takes
                // everything from then on. Both comparisons are inclusive, so a sample stamped
                // exactly at endTime counts.
                DateTime startTimeSafe = startTime ?? DateTime.MinValue;
                DateTime endTimeSafe = endTime ?? DateTime.MaxValue;
                DateTime testTime;
                SyntheticNodeMachineHealthData entry;
                SyntheticNodeMachineHealthDataAggregation aggregation;

                // The lock covers only the bucketing pass; rendering afterwards works on the
                // aggregation objects without holding it.
                lock (_lockObject) // MT
                {
                    for (i = 0; i < _listHealthData.Count; i++)
                    {
                        entry = _listHealthData[i];
                        testTime = entry.TimestampUtc;

                        if ((testTime >= startTimeSafe) && (testTime <= endTimeSafe))
                        {
                            keyAggregation = ReportUtility.GetDateAggregationKey(dateAggregation, testTime);

                            if (!dictAggregation.TryGetValue(keyAggregation, out aggregation))
                            {
                                aggregation = new SyntheticNodeMachineHealthDataAggregation(keyAggregation);
                                dictAggregation.Add(keyAggregation, aggregation);
                            }

                            aggregation.Aggregate(entry);
                        }
                    }
                }

                int countAggregation = dictAggregation.Count;

                i = 0;

                if (0 < countAggregation)
                {
                    if (null != ret)
                    {
                        ret.Tr();
                        AppendNodeIdAndNetworkType(ret);
                        ret.Td(!string.IsNullOrEmpty(_machineName) ? HtmlUtility.Nobr(_machineName) : "&nbsp;");

                        foreach (KeyValuePair<string, SyntheticNodeMachineHealthDataAggregation> pair in dictAggregation)
                        {
                            aggregation = pair.Value;

                            // Only the first bucket row carries node, network and machine cells.
                            // Later rows pad those three columns with one spanning empty cell.
                            if (i++ > 0) ret.Tr().Append("<td colspan='3'>&nbsp;</td>");

                            ret.Td(pair.Key);
                            GetMonitorDataValue(ret, aggregation.MeasurementCPU, dataType);
                            GetMonitorDataValue(ret, aggregation.MeasurementMemory, dataType);
                            GetMonitorDataValue(ret, aggregation.MeasurementDriveC, dataType);
                            GetMonitorDataValue(ret, aggregation.MeasurementDriveD, dataType);
                            GetMonitorDataValue(ret, aggregation.MeasurementProcessThreads, dataType);
                            GetMonitorDataValue(ret, aggregation.MeasurementProcessHandles, dataType);
                            ret.TrEnd();
                        }
                    }
                    else
                    {
                        // The constructor stores _configurationData without copying, so the
                        // temporary object shares this instance's configuration.
                        var jsonInfo = new SyntheticNodeMachineInfo(_nodeId, _machineName, _configurationData, _lastChangeDateUtc);

                        foreach (KeyValuePair<string, SyntheticNodeMachineHealthDataAggregation> pair in dictAggregation)
                        {
                            aggregation = pair.Value;
                            // Updated before being added, because Write serializes the aggregation
                            // through its health-data members.
                            aggregation.UpdateMembersFromMeasurements();

                            jsonInfo._listHealthData.Add(aggregation);
                        }

                        jsonInfo.Write(out retAsJson);
                    }
                }
            }
            else
            {
                // Reached only for HTML, since the JSON case without history returned earlier.
                ret.Tr();
                AppendNodeIdAndNetworkType(ret);
                ret.Td(!string.IsNullOrEmpty(_machineName) ? HtmlUtility.Nobr(_machineName) : "&nbsp;").Append(MostRecentHealthDataSafe.GetMonitorContentMachineHealth(format)).TrEnd();
            }

            return ((null == ret) ? retAsJson : (object)ret.ToString());
        }

        /// <summary>
        /// Works like the machine-health history, but skips samples with no monitor stats and
        /// buckets per date and monitor type. For example, bucket "B" and type value 3 use key
        /// "B|3", so each bucket's types sort together.
        /// </summary>
        public object GetMonitorContentMonitorStats(MonitorFormat format, AvailableDateAggregationType dateAggregation, AvailablePartitionTestReportMetricDataType dataType, DateTime? startTime, DateTime? endTime)
        {
            int count = CountHealthData;
            bool appendHistory = ((startTime.HasValue || endTime.HasValue) && (0 < count));
            HtmlWriter ret = null;
            JsonObject retAsJson = null;

            if (MonitorFormat.Json == format)
            {
                if (!appendHistory)
                    return GetMonitorContentJson(LinkType.MonitorStats);
            }
            else
                ret = new HtmlWriter();

            if (appendHistory)
            {
                int i;
                IDictionary<string, SyntheticNodeMachineMonitorStatsDataAggregation> dictAggregation = new SortedDictionary<string, SyntheticNodeMachineMonitorStatsDataAggregation>();
                string keyAggregation, keyEntry;
                DateTime startTimeSafe = startTime ?? DateTime.MinValue;
                DateTime endTimeSafe = endTime ?? DateTime.MaxValue;
                DateTime testTime;
                AvailableMonitorType monitorType;
                SyntheticNodeMachineHealthData entry;
                SyntheticNodeMachineMonitorStatsDataAggregation aggregation;

                lock (_lockObject) // MT
                {
                    for (i = 0; i < _listHealthData.Count; i++)
                    {
                        entry = _listHealthData[i];
                        testTime = entry.TimestampUtc;

                        if ((0 < entry.CountMonitorStats) && (testTime >= startTimeSafe) && (testTime <= endTimeSafe))
                        {
                            keyAggregation = ReportUtility.GetDateAggregationKey(dateAggregation, testTime);
                            var dictMonitorStats = entry.DictionaryMonitorStatsData;

                            foreach (var pairMonitorStats in dictMonitorStats)
                            {
                                monitorType = pairMonitorStats.Key;
                                keyEntry = string.Format(CultureInfo.InvariantCulture, "{0}|{1}", keyAggregation, (byte)monitorType);

                                if (!dictAggregation.TryGetValue(keyEntry, out aggregation))
                                {
                                    aggregation = new SyntheticNodeMachineMonitorStatsDataAggregation(keyAggregation, monitorType);
                                    dictAggregation.Add(keyEntry, aggregation);
                                }

                                aggregation.Aggregate(pairMonitorStats.Value);
                            }

                        }
                    }
                }

                int countAggregation = dictAggregation.Count;
                i = 0;

                if (0 < countAggregation)
                {
                    if (null != ret)
                    {
                        ret.Tr();
                        AppendNodeIdAndNetworkType(ret);
                        ret.Td(!string.IsNullOrEmpty(_machineName) ? HtmlUtility.Nobr(_machineName) : "&nbsp;");

                        foreach (KeyValuePair<string, SyntheticNodeMachineMonitorStatsDataAggregation> pair in dictAggregation)
                        {
                            aggregation = pair.Value;

                            if (i++ > 0) ret.Tr().Append("<td colspan='3'>&nbsp;</td>");

                            // Columns: date key, monitor-type acronym, test-run count, page and
                            // content availability with two decimals, then total test time through
                            // GetMonitorDataValue.
                            ret.Td(aggregation.DateKey);
                            ret.Td(SyntheticUtility.GetMonitorTypeAcronym(aggregation.MonitorType));
                            ret.Td(aggregation.MeasurementTestRuns.Counter.ToString("n0"));
                            ret.Td(aggregation.MeasurementPageAvailability.Percentage.ToString("n2"));
                            ret.Td(aggregation.MeasurementContentAvailability.Percentage.ToString("n2"));
                            GetMonitorDataValue(ret, aggregation.MeasurementTotalTestTime, dataType);
                            ret.TrEnd();
                        }
                    }
                    else
                    {
                        // convert aggregation info into synthetic node health data collection and serialize
                        var dictInfo = new Dictionary<DateTime, SyntheticNodeMachineHealthData>(1 + (2 * countAggregation)); // worst case
                        // The config argument is null, so this temporary object gets a new empty
                        // configuration and its JSON carries no real config values.
                        var jsonInfo = new SyntheticNodeMachineInfo(_nodeId, _machineName, null, _lastChangeDateUtc);

                        foreach (KeyValuePair<string, SyntheticNodeMachineMonitorStatsDataAggregation> pair in dictAggregation)
                        {
                            aggregation = pair.Value;
                            testTime = aggregation.TimestampUtc;

                            // Aggregations sharing a timestamp merge into one health entry. New
                            // entries are appended in first-seen order, which follows the sorted
                            // key order.
                            if (!dictInfo.TryGetValue(testTime, out entry))
                            {
                                entry = new SyntheticNodeMachineHealthData();
                                entry.TimestampUtc = aggregation.TimestampUtc;
                                dictInfo.Add(testTime, entry);
                                jsonInfo._listHealthData.Add(entry); // NB: to preserve order
                            }

                            aggregation.UpdateMembersFromMeasurements();
                            entry.Add(aggregation);
                        }

                        jsonInfo.Write(out retAsJson);
                    }
                }
            }
            else
            {
                ret.Tr();
                AppendNodeIdAndNetworkType(ret);
                ret.Td(!string.IsNullOrEmpty(_machineName) ? HtmlUtility.Nobr(_machineName) : "&nbsp;").Append(MostRecentHealthDataSafe.GetMonitorContentMonitorStats(format)).TrEnd();
            }

            return ((null == ret) ? retAsJson : (object)ret.ToString());
        }

        #endregion

        #region Method (randomize)

        /// <summary>
        /// Sets Version first because later steps depend on it. Versions up to 2 get exactly one
        /// health entry; version 3 gets a randomized count. Lower versions then strip data their
        /// binary layout cannot carry: version 1 empties the list, and version 2 drops monitor
        /// stats and process counts from each sample.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var usedVersion = Version;

            _nodeId = RandomizeUtility.RandomShort(parameters, RandomizeNodeId);
            _lastChangeDateUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeLastChangeDateUtc);
            MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName);

            _configurationData.Randomize(parameters);

            // reset start
            RandomizeUtility.RandomizeList(ref _listHealthData, parameters, (2 >= usedVersion) ? 1 : RandomizeUtility.RandomShort(parameters, RandomizeCountHealthData));

            if (3 > usedVersion)
            {
                // NB: nullify any data newer than the passed-in version to simulate old data
                _configurationData.Clear(false);

                if (2 > usedVersion)
                {
                    _listHealthData.Clear();
                }
                else
                {
                    foreach (var healthData in _listHealthData)
                    {
                        healthData.DictionaryMonitorStatsData.Clear();
                        healthData.ProcessThreadCount = null;
                        healthData.ProcessHandleCount = null;
                    }
                }
            }
        }

        #endregion

        #region Methods (expiration) // 180522

        /// <summary>
        /// Inclusive: a record changed exactly at the bound counts as expired, and an unset
        /// MinValue date is always expired.
        /// </summary>
        public bool IsExpired(DateTime minAgeToExpire)
        {
            return (_lastChangeDateUtc <= minAgeToExpire);
        }

        /// <summary>
        /// Resets every field, with the list cleared without the lock. The machine name is set
        /// directly, bypassing the setter. Version is left unchanged.
        /// </summary>
        public void Clear()
        {
            _configurationData.Clear(true);
            _lastChangeDateUtc = DateTime.MinValue;
            _listHealthData.Clear();
            _machineName = null;
            _nodeId = 0;
        }

        /// <summary>
        /// Scans from the front and stops at the first unexpired sample, then removes the expired
        /// prefix in one RemoveRange. For example, with five samples where only the first two are
        /// expired, indexLastExpired ends at 1, and two samples are removed and returned. An
        /// expired sample behind an unexpired one stays.
        /// </summary>
        public int CleanupOldHealthData(DateTime minAgeToExpire) // 181019 added threading protection
        {
            int countExpired = 0;

            lock (_lockObject)
            {
                int count = _listHealthData.Count;
                int indexLastExpired = -1;

                // test count of list first before testing each element using a for loop
                for (int i = 0; i < count; i++)
                {
                    if (_listHealthData[i].IsExpired(minAgeToExpire))
                        indexLastExpired = i;
                    else
                        break; // earliest non-expired found means the rest of the list must be non-expired because of chronological order;
                }

                if (0 <= indexLastExpired) // if there's anything to remove
                {
                    countExpired = indexLastExpired + 1;
                    _listHealthData.RemoveRange(0, countExpired); // remove everything including the last found expired item
                }
            }

            return countExpired;
        }

        /// <summary>
        /// This methods appends (add) a given healthData argument to to the end of current list.
        /// It mind the max size of current list after collection is incremented.
        /// It's preferred to call CleanupOldHealthData() immediately to remove old entries...
        /// If that's not the case, removes the required number of items from the beginning of the current list.
        /// </summary>
        public void AddHealthData(SyntheticNodeMachineHealthData healthData, DateTime utcNow)
        {
            // A null sample leaves the record untouched, including Version.
            if (null == healthData) return; // nothing to do...

            // Raising Version makes the next binary Write use the full layout, so samples added to
            // an old record are not reduced to one.
            Version = CurrentVersion;
            // Overwrites the caller's sample timestamp, so the list stays in append order by time.
            healthData.TimestampUtc = utcNow;

            lock (_lockObject)
            {
                // With 1000 samples countExtra is 0, so one is removed before the add and the
                // count stays 1000. With 999 it is -1 and nothing is removed. A longer list read
                // from storage, such as 1005, loses 6 and ends at 1000.
                int countExtra = _listHealthData.Count - ListHealthDataCapacityMax;

                if (0 <= countExtra)
                    _listHealthData.RemoveRange(0, countExtra + 1);

                _listHealthData.Add(healthData);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Writes the node-id anchor cell and the network-type cell from
        /// FeederSyntheticLocationJob. "unknown" is shown when the feeder has no entry or no
        /// network type for this node.
        /// </summary>
        private void AppendNodeIdAndNetworkType(HtmlWriter writer)
        {
            string nodeId, networkType;
            FeederSyntheticLocationJob feeder = FeederSyntheticLocationJob.Instance;

            nodeId = feeder.GetMonitorAnchor((long)_nodeId);

            var syntethicNetworkType = feeder?[_nodeId]?.SyntheticNetworkTypeId;

            // Enum ToString gives the member name, or the bare number when the id matches no
            // defined member.
            networkType = syntethicNetworkType != null ? ((AvailableSyntheticNetworkType)syntethicNetworkType).ToString() : "unknown";
            writer.Td(nodeId).Td(networkType);
        }

        #endregion
    }
}
