/*
 * Builds and merges a graph of trace-route paths. Each trace route becomes a path string of
 * per-hop dimension values (hop address, ASN, city and so on), plus parent-child edges between
 * consecutive distinct values, with counts and min/max flags kept per path. Trace-route,
 * synthetic-node and glimpse hops all funnel through one private Aggregate, BGP items go through
 * AggregateForBgp, and whole graphs merge through Aggregate(TraceRouteGraphData). The serialized
 * lists are paired with keyed dictionaries that are rebuilt lazily before a merge. Dimension types
 * must be set before InitContainers runs, so that the IP lookup dictionary exists. Binary and JSON
 * readers and writers switch their layout on Version, and FinalizePathFlags recomputes the
 * per-path flags after data is added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{                                                                                                                                                                                                                              
   ///<summary>
   ///Class to store trace route graphs related data...
   ///</summary>
   [Serializable]
   [DataContract]
   public class TraceRouteGraphData : BaseVersionedData, IMeasurement, ICloneable, IComparable, IComparable<TraceRouteGraphData>, IEquatable<TraceRouteGraphData>, IJsonReaderWriter, IRandomize
   {
      #region DATA_MEMBERS
      /// <summary>
      /// In the binary form, version 4 writes dimension types as ushort and version 3 writes them
      /// as bytes. Versions below 3 write one primary dimension byte, and from version 2 they also
      /// write an optional secondary one.
      /// </summary>
      public const byte CurrentVersionValue = 4;
      public const string ClassName = "TraceRouteGraphData";
      public const string RandomizeVersionKey = "TraceRouteGraphData.Version";
      public const string RandomizeCountTraceRoutesKey = "TraceRouteGraphData.CountTraceRoutes";
      public const string RandomizeDimensionTypeKey = "TraceRouteGraphData.DimensionType";
      public const string RandomizeCountDimensionsKey = "TraceRouteGraphData.CountDimensions";
      private const int JsonSizeV1 = 4;
      private const int JsonSizeV2 = 5;
      private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
      private static readonly RandomizeParameter RandomizeCountTraceRoutes = new RandomizeParameter(RandomizeCountTraceRoutesKey, 10, 50);
      /// <summary>
      /// Candidate dimension types for Randomize, which draws one through RandomByte and casts it
      /// back to the enum.
      /// </summary>
      private static readonly RandomizeParameter RandomizeDimensionType = new RandomizeParameter(RandomizeDimensionTypeKey, (long)AvailableLightCustomReportNonDateKey.HopAddress, (long)AvailableLightCustomReportNonDateKey.HopAsnName, (long)AvailableLightCustomReportNonDateKey.AsnAll, (long)AvailableLightCustomReportNonDateKey.BgpCommittedRouteAsPath, (long)AvailableLightCustomReportNonDateKey.DestinationAddress, (long)AvailableLightCustomReportNonDateKey.SourceAddress, (long)AvailableLightCustomReportNonDateKey.HopCity, (long)AvailableLightCustomReportNonDateKey.HopCountry);
      private static readonly RandomizeParameter RandomizeCountDimensions = new RandomizeParameter(RandomizeCountDimensionsKey, 1, 4);
      /// <summary>
      /// Dimension list that AggregateForBgp installs when a graph has no ASN dimension yet; it is
      /// assigned by reference rather than copied.
      /// </summary>
      private static readonly List<AvailableLightCustomReportNonDateKey> ListAsnOnly = new List<AvailableLightCustomReportNonDateKey>() { AvailableLightCustomReportNonDateKey.AsnAll };
      /// <summary>
      /// DeadHopBorder wraps the number of dead hops inside a path string, so A, one dead hop, then
      /// B gives A|1|-B. KeySeparator joins the parts of GetTraceRouteKey, and both use the same
      /// character.
      /// </summary>
      private const char DeadHopBorder = '|';
      private const char KeySeparator = '|';
      /// <summary>
      /// Joins the values of one hop when several dimension types are set, so an address plus a
      /// city give the address, a colon, then the city.
      /// </summary>
      public const char MultiDimensionSeparator = ':';
      /// <summary>
      /// The dash separates distinct segments of a path string, and the brackets hold the number of
      /// repeated same-value hops, e.g. A[2]-B.
      /// </summary>
      public const char PathSeparator = '-';
      public const char RepeatingIPOpenDelimiter = '[';
      public const char RepeatingIPCloseDelimiter = ']';
      private const int ExpectedHopsPerTraceRoute = 15;
      private const int DefaultCapacity = 101;
      private const int MaxCapacity = 1001;
      /// <summary>
      /// Initial builder capacity for GetTraceRouteKey: the digit lengths of its numeric parts plus
      /// three separators. The StringBuilder grows if a key is longer.
      /// </summary>
      private static readonly int KeyRecordStringMaxLength = StringUtility.LongDecimalDigitsLength + StringUtility.ByteDecimalDigitsLength + 2 * StringUtility.ShortDecimalDigitsLength + 3;
      /// <summary>
      /// Ordered dimension types, where index 0 is the primary type that drives path building and
      /// the legacy single-dimension formats. Constructors, readers and the ListDimensionTypes
      /// setter all end with AddDefaultDimensionIfEmpty, so the list holds at least HopAddress
      /// afterwards.
      /// </summary>
      private List<AvailableLightCustomReportNonDateKey> _listDimensionTypes;
      /// <summary>
      /// One lookup entry per hop or destination address. It exists only when an address or ASN
      /// dimension is set (see InitContainers), and every address-based GetDimensionString call
      /// relies on that.
      /// </summary>
      private Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData> _dictionaryIpAddressLookupData;
      /// <summary>
      /// Serialized paths. A path's IndexPath equals its position here, because AddPathData and the
      /// graph merge take the keyed dictionary's count as the new index and add to both containers
      /// in step.
      /// </summary>
      private List<TraceRoutePathData> _listPathData;
      /// <summary>
      /// Serialized edges between consecutive distinct hop values. The same objects are also
      /// reachable by KeyString through _dictionaryParentChildData.
      /// </summary>
      private List<TraceRouteParentChildData> _listParentChildData;
      /// <summary>
      /// Set by CheckDimensionType: HopAddress or HopAsnName set the address flag, and AsnAll sets
      /// the ASN flag. Together they gate creation of the lookup dictionary and the hop network
      /// types.
      /// </summary>
      private bool _hasAddressType;
      private bool _hasAsnType;
      /// <summary>
      /// FinalizePathFlags returns early while this is false, so BGP-only graphs never receive
      /// min/max flags.
      /// </summary>
      private bool _hasPingBasedData; // This is used to indicate if this graph data contains ping based data or not (e.g. BGP Graph Data does not)
      private bool _treatUnknownHopAsPathNode = false; // do not create a Unknown Node for missing Ping or Dead node or MPLS regions - this is to avoid too much fragmented nodes and display too many unknown nodes

      /// <summary>
      /// When true, hops without an address become path nodes through GetDimensionString instead of
      /// being counted as dead hops.
      /// </summary>
      [IgnoreDataMember] public bool TreatUnknownHopAsPathNode { get { return _treatUnknownHopAsPathNode; } set { _treatUnknownHopAsPathNode = value; } }
      #endregion DATA_MEMBERS

      /// <summary>
      /// Keyed view of _listParentChildData by KeyString, used to find an existing edge. It is not
      /// serialized and is rebuilt by PopulateNonSerializedContainers.
      /// </summary>
      private Dictionary<string, TraceRouteParentChildData> _dictionaryParentChildData;

      /// <summary>
      /// Keyed view of _listPathData by UniquePath. Its Count supplies the index of the next new
      /// path.
      /// </summary>
      private Dictionary<string, TraceRoutePathData> _dictionaryPathData;
      
      /// <summary>
      /// Distinct countries and cities seen on the trace route currently being aggregated.
      /// ResetTemporaryMembers clears them for each run, and they are stored on a path only when
      /// that path is new.
      /// </summary>
      private Dictionary<byte, bool> _dictionaryCountries;

      private Dictionary<int, bool> _dictionaryCities;

      #region PROPERTIES
      public int? ClientId { get; set; }

      /// <summary>
      /// Returns zero when the dictionary is null, so callers need no null check.
      /// </summary>
      public int CountDictionaryIpAddressLookupData { get { return _dictionaryIpAddressLookupData?.Count ?? 0; } }

      public int CountDimensionTypes { get { return _listDimensionTypes?.Count ?? 0; } }

      public int CountPaths { get { return _listPathData.Count; } }

      public int CountParentChildData { get { return _listParentChildData.Count; } }

      /// <summary>
      /// The setter rebuilds the keyed dictionary with capacity 2n+1 and drops entries without an
      /// AddressStruct. A later entry with the same address overwrites an earlier one, and a null
      /// value clears the dictionary.
      /// </summary>
      [DataMember] public TraceRouteIpAddressLookupData[] ArrayIpAddressLookupData { get { return _dictionaryIpAddressLookupData?.Values.ToArray(); } set { if (value == null) _dictionaryIpAddressLookupData = null; else { _dictionaryIpAddressLookupData = new Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData>(2 * value.Length + 1); foreach (var datum in value) { if (datum.AddressStruct.HasValue) _dictionaryIpAddressLookupData[datum.AddressStruct.Value] = datum; } } } }
      
      /// <summary>
      /// Exposes the same lookup keyed by IPAddress. The getter builds a new dictionary on every
      /// call, and the setter converts the keys back to IPAddressStruct.
      /// </summary>
      [DataMember]
      public Dictionary<IPAddress, TraceRouteIpAddressLookupData> DictionaryIpAddressLookupData { get { if (_dictionaryIpAddressLookupData == null) return null; else { Dictionary<IPAddress, TraceRouteIpAddressLookupData> dictionary = new Dictionary<IPAddress, TraceRouteIpAddressLookupData>(_dictionaryIpAddressLookupData.Count); foreach (KeyValuePair<IPAddressStruct, TraceRouteIpAddressLookupData> kvp in _dictionaryIpAddressLookupData) dictionary[kvp.Key.ToIPAddressObject()] = kvp.Value; return dictionary; } } set { if (value == null) _dictionaryIpAddressLookupData = null; else { _dictionaryIpAddressLookupData = new Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData>(2 * value.Count + 1); foreach (KeyValuePair<IPAddress, TraceRouteIpAddressLookupData> kvp in value) _dictionaryIpAddressLookupData[new IPAddressStruct(kvp.Key)] = kvp.Value; } } }

      /// <summary>
      /// The getter returns the primary type and relies on the list being non-empty. The setter
      /// ignores its value, so dimension types change only through ListDimensionTypes,
      /// AddDimensionType or the readers.
      /// </summary>
      [DataMember] public AvailableLightCustomReportNonDateKey DimensionType { get { return _listDimensionTypes[0];  } set { } }

      /// <summary>
      /// Second entry of the list, or null when only one type is set. The version 2 binary and JSON
      /// layouts use it.
      /// </summary>
      [DataMember] public AvailableLightCustomReportNonDateKey? DimensionTypeSecondary { get { return _listDimensionTypes.Count > 1 ? _listDimensionTypes[1] : (AvailableLightCustomReportNonDateKey?)null;  } set { } }

      /// <summary>
      /// A non-null value replaces the list and resets the flags, re-adding each type through
      /// AddDimensionType, which drops invalid and duplicate types; a null value keeps the current
      /// list. Either way, an empty result falls back to HopAddress. E.g. {HopCity, HopCity}
      /// becomes {HopCity}, and a list of invalid types only becomes {HopAddress}.
      /// </summary>
      public List<AvailableLightCustomReportNonDateKey> ListDimensionTypes { get { return _listDimensionTypes; } set { if (value != null) { _listDimensionTypes = null; _hasAddressType = false; _hasAsnType = false; foreach (var dimensionType in value) AddDimensionType(dimensionType); } AddDefaultDimensionIfEmpty(); } }

      public int? DivisionId { get; set; }

      /// <summary>
      /// Passed to ValidateArray once the version is known, and used as the initial capacity of the
      /// JSON array when writing. Versions 2 and above share JsonSizeV2.
      /// </summary>
      public int JsonSize => Version > 1 ? JsonSizeV2 : JsonSizeV1;


      [DataMember] public List<TraceRoutePathData> ListPathData { get { return _listPathData; } set { _listPathData = value; } }

      [DataMember] public List<TraceRouteParentChildData> ListTraceRouteParentChildData { get { return _listParentChildData; } set { _listParentChildData = value; } }
      #endregion PROPERTIES


      #region OVERRIDE_PROPERTIES_AND_VARIABLES
      public override byte CurrentVersion => CurrentVersionValue;

      // for performance - caching values in variables - avoid temporary object management
      private List<string> _listPathSectionNames = new List<string>(10);

      private StringBuilder _pathStringBuilder = new StringBuilder(255); // Max 15 hops with MPLS - each segment may take 4 spaces - so 60 max - (15 hops * 4 length = 60 for IPv4 & 39 addresses) - for double dimensions type (60 * 2 = 120) this will suffice - the expected max would be 120 * 1.25 (for IPv6) to 150, say 255
      /// <summary>
      /// Created on the first multi-dimension GetDimensionString call, then cleared and reused on
      /// later calls.
      /// </summary>
      private StringBuilder _dimensionStringBuilder = null;

      /// <summary>
      /// The counter is the number of distinct paths, and its setter ignores the value.
      /// </summary>
      public long Counter { get { return _listPathData.Count; } set { } }
      
      public double CounterDouble { get { return Counter; } set { } }

      /// <summary>
      /// Null when there are no paths, so an empty graph reports no value rather than zero.
      /// </summary>
      public double? CounterNullable { get { var counter = Counter; return counter > 0 ? counter : (double?)null; } }

      public MeasurementClassType MeasurementClass => MeasurementClassType.TraceRouteGraph;

      public double? WeightedCounterNullable { get { return CounterNullable; } }
      #endregion OVERRIDE_PROPERTIES_AND_VARIABLES


      #region CONSTRUCTORS
      /// <summary>
      /// Sets the default dimension first, then the full containers. HopAddress sets the address
      /// flag, so the lookup dictionary is created.
      /// </summary>
      public TraceRouteGraphData()
      {
         AddDefaultDimensionIfEmpty();
         InitContainers(DefaultCapacity);
      }

      /// <summary>
      /// Dimensions must be assigned before Init, because InitContainers creates the lookup
      /// dictionary only when an address or ASN dimension is already present. A null or all-invalid
      /// list yields HopAddress.
      /// </summary>
      public TraceRouteGraphData(List<AvailableLightCustomReportNonDateKey> dimensionTypes, ICollection<Results> listResults = null)
      {
         ListDimensionTypes = dimensionTypes;
         Init(listResults);
      }

      public TraceRouteGraphData(AvailableLightCustomReportNonDateKey dimensionType, ICollection<Results> listResults = null)
      {
         ListDimensionTypes = new List<AvailableLightCustomReportNonDateKey>() { dimensionType };
         Init(listResults);
      }

      /// <summary>
      /// Copies each lookup entry, path and edge through its copy constructor. The keyed path and
      /// edge dictionaries are left empty here, and PopulateNonSerializedContainers rebuilds them
      /// before a merge.
      /// </summary>
      public TraceRouteGraphData(TraceRouteGraphData copyFrom) : base(copyFrom)
      {
         ClientId = copyFrom.ClientId;
         DivisionId = copyFrom.DivisionId;
         _hasAddressType = copyFrom._hasAddressType;
         _hasAsnType = copyFrom._hasAsnType;
         _hasPingBasedData = copyFrom._hasPingBasedData;
         var count = copyFrom.CountDimensionTypes;
         if (0 < count) _listDimensionTypes = new List<AvailableLightCustomReportNonDateKey>(copyFrom._listDimensionTypes);
         InitContainers(DefaultCapacity, true);
         count = copyFrom.CountDictionaryIpAddressLookupData;
         if (0 < count)
         {
            _dictionaryIpAddressLookupData = new Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData>(Math.Max(DefaultCapacity, 1 + 2 * count));
            foreach (var kvp in copyFrom._dictionaryIpAddressLookupData) {
               _dictionaryIpAddressLookupData[kvp.Key] = new TraceRouteIpAddressLookupData(kvp.Value);
            }
         }
         else
         {
            _dictionaryIpAddressLookupData = new Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData>(DefaultCapacity); // initialize empty dictionary or else the merge operation will not create dictionary - see TraceRouteGraphData.Aggregate(TraceRouteGraphData data)
         }
         _listPathData = new List<TraceRoutePathData>(Math.Max(DefaultCapacity, copyFrom._listPathData.Count));
         foreach (var datum in copyFrom._listPathData) _listPathData.Add(new TraceRoutePathData(datum));
         _listParentChildData = new List<TraceRouteParentChildData>(Math.Max(DefaultCapacity, copyFrom._listParentChildData.Count));
         foreach (var datum in copyFrom._listParentChildData) _listParentChildData.Add(new TraceRouteParentChildData(datum));
      }
      #endregion CONSTRUCTORS


      #region FUNCTIONS
      /// <summary>
      /// Delegates the version-specific randomize parameters to RandomizeUtility, using this
      /// class's current version and version key.
      /// </summary>
      public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) { return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey); }

      /// <summary>
      /// True for HopAddress and HopAsnName, while AsnAll counts only when includeAsn is set.
      /// GetDimensionString passes true so all three update the lookup; CheckDimensionType passes
      /// false to tell the address flag apart from the ASN flag.
      /// </summary>
      public static bool IsDimensionTypeAddressBased(AvailableLightCustomReportNonDateKey dimensionType, bool includeAsn = false)
      {
         var ret = false;
         switch (dimensionType) {
         case AvailableLightCustomReportNonDateKey.HopAddress:
         case AvailableLightCustomReportNonDateKey.HopAsnName:
            ret = true;
            break;
         case AvailableLightCustomReportNonDateKey.AsnAll:
            if (includeAsn) ret = true;
            break;
         }
         return ret;
      }

      /// <summary>
      /// Whitelist used by AddDimensionType, which silently drops any other type. The binary reader
      /// for version 3 and above does not apply this check.
      /// </summary>
      public static bool IsValidDimensionTypeForGraph(AvailableLightCustomReportNonDateKey dimensionType)
      {
         var ret = false;
         switch (dimensionType) {
         case AvailableLightCustomReportNonDateKey.BgpCommittedRouteAsPath:
         case AvailableLightCustomReportNonDateKey.AsnAll:
         case AvailableLightCustomReportNonDateKey.HopAddress:
         case AvailableLightCustomReportNonDateKey.DestinationAddress:
         case AvailableLightCustomReportNonDateKey.SourceAddress:
         case AvailableLightCustomReportNonDateKey.HopCity:
         case AvailableLightCustomReportNonDateKey.HopCountry:
         case AvailableLightCustomReportNonDateKey.HopNetworkType:
         case AvailableLightCustomReportNonDateKey.HopAsnName:
            ret = true;
            break;
         }
         return ret;
      }

      /// <summary>
      /// Tracks the largest and smallest non-zero value and every path index that holds it; a min
      /// of 0 means unset. E.g. values 3, 5, 3 at indexes 0, 1, 2 end with max 5 at [1] and min 3
      /// at [0, 2]. A value of 0 is skipped entirely.
      /// </summary>
      private static void HandleMinMax(byte value, ref byte max, ref byte min, IList<int> listMax, IList<int> listMin, int indexPath) // Min Max cannot be set to -1 - use 0
      {
         if (value == (byte)0) return;
         if (value >= max) {
            if (value > max) {
               max = value;
               listMax.Clear();
            }
            listMax.Add(indexPath);
         }
         var minIsZero = min == 0;
         if (minIsZero || value <= min) {
            if (minIsZero || value < min) {
               min = value;
               listMin.Clear();
            }
            listMin.Add(indexPath);
         }
      }
      /// <summary>
      /// Same as the byte overload, for int; values of zero or below are ignored.
      /// </summary>
      private static void HandleMinMax(int value, ref int max, ref int min, IList<int> listMax, IList<int> listMin, int indexPath)
      {
         if (value <= 0) return; // Min Max cannot be set to -1 - use 0
         if (value >= max) {
            if (value > max) {
               max = value;
               listMax.Clear();
            }
            listMax.Add(indexPath);
         }
         var minIsZero = min == 0;
         if (minIsZero || value <= min) {
            if (minIsZero || value < min) {
               min = value;
               listMin.Clear();
            }
            listMin.Add(indexPath);
         }
      }
      /// <summary>
      /// Callers start max and min at -1 as the unset marker, so zero takes part; a path with 0%
      /// loss can therefore be the minimum. Any value of zero or more replaces a max of -1.
      /// </summary>
      private static void HandleMinMax(double value, ref double max, ref double min, IList<int> listMax, IList<int> listMin, int indexPath)
      {
         if (value >= max) {
            if (value > max) {
               max = value;
               listMax.Clear();
            }
            listMax.Add(indexPath);
         }
         if (0 > min || value <= min) {
            if (0 > min || value < min) {
               min = value;
               listMin.Clear();
            }
            listMin.Add(indexPath);
         }
      }
      
      /// <summary>
      /// Identity of one trace-route run, used by Populate to skip duplicates. E.g. location 12,
      /// secondary 0, monitor type 3 and the timestamp ticks give 12|0|3|ticks.
      /// </summary>
      private static string GetTraceRouteKey(int syntheticLocationId, int syntheticLocationIdSecondary, AvailableMonitorType monitorType, DateTime timestampUtc)
      {
         var sbKeyData = new StringBuilder(KeyRecordStringMaxLength);
         sbKeyData.Append(syntheticLocationId).Append(KeySeparator).Append(syntheticLocationIdSecondary).Append(KeySeparator).Append((byte)monitorType).Append(KeySeparator).Append(timestampUtc.Ticks);
         return sbKeyData.ToString();
      }

      /// <summary>
      /// Cloning goes through the copy constructor.
      /// </summary>
      public object Clone() { return new TraceRouteGraphData(this); }

      /// <summary>
      /// Field order must match Read exactly. Below version 3, one dimension byte comes first, then
      /// the lookup dictionary and both lists, and version 2 appends a flag plus the secondary
      /// byte. From version 3, a count byte capped at 255 leads, followed by each type as a ushort
      /// for version 4 and above or as a byte for version 3.
      /// </summary>
      public override void Write(BinaryWriter writer)
      {
         base.Write(writer);
         var version = Version;
         if (version < 3) {
            writer.Write((byte)DimensionType);
            writer.WriteDictionary4(_dictionaryIpAddressLookupData);
            writer.WriteCollection4(_listPathData);
            writer.WriteCollection4(_listParentChildData);
            if (version > 1) {
               var hasSecondDimensionType = DimensionTypeSecondary.HasValue;
               writer.Write(hasSecondDimensionType);
               if (hasSecondDimensionType) writer.Write((byte)DimensionTypeSecondary.Value);
            }
         }
         else
         {
            var count = Math.Min(byte.MaxValue, CountDimensionTypes);
            writer.Write((byte)count);
            for (int i = 0; i < count; i++) {
               if (version > 3) writer.Write((ushort)_listDimensionTypes[i]);
               else writer.Write((byte)_listDimensionTypes[i]);
            }
            writer.WriteDictionary4(_dictionaryIpAddressLookupData);
            writer.WriteCollection4(_listPathData);
            writer.WriteCollection4(_listParentChildData);
         }
         // Terminates the record; Read consumes this marker with ReadEndOfRecord.
         writer.WriteEndOfRecord();
      }
      /// <summary>
      /// Builds a JSON array whose first element is the version, with the rest following the binary
      /// writer's per-version layout. The secondary dimension is written as JSON null when absent,
      /// and from version 3 all dimension types are written as one integer array.
      /// </summary>
      public void Write(out JsonObject writer)
      {
         var obj = new List<JsonObject>(JsonSize);
         var version = Version;
         obj.Add(new JsonObject(version));
         if (version < 3) {
            obj.Add(new JsonObject((byte)DimensionType));
            obj.Add(JsonObject.ConvertDictionaryToJsonObject(_dictionaryIpAddressLookupData));
            obj.Add(JsonObject.ConvertListToJsonObject(_listPathData));
            obj.Add(JsonObject.ConvertListToJsonObject(_listParentChildData));
            if (version > 1) {
               obj.Add(DimensionTypeSecondary.HasValue ? new JsonObject((byte)DimensionTypeSecondary.Value) : JsonObject.Null);
            }
         }
         else
         {
            obj.Add(JsonObject.ConvertArrayToJsonObject(_listDimensionTypes?.Select(d => (int)d).ToArray()));
            obj.Add(JsonObject.ConvertDictionaryToJsonObject(_dictionaryIpAddressLookupData));
            obj.Add(JsonObject.ConvertListToJsonObject(_listPathData));
            obj.Add(JsonObject.ConvertListToJsonObject(_listParentChildData));
         }
         writer = new JsonObject(obj);
      }
      /// <summary>
      /// Mirrors Write. Dimension state is reset before reading, so the flags reflect only what was
      /// read. The legacy branch goes through AddDimensionType, while the version 3+ branch adds
      /// every stored type without the validity or duplicate filter and calls CheckDimensionType
      /// directly. The keyed dictionaries are not rebuilt here.
      /// </summary>
      public override void Read(BinaryReader reader)
      {
         base.Read(reader);
         var version = Version;
         _listDimensionTypes = null;
         _hasAddressType = false;
         _hasAsnType = false;
         if (version < 3) {
            AddDimensionType((AvailableLightCustomReportNonDateKey)reader.ReadByte());
            reader.ReadDictionary4(ref _dictionaryIpAddressLookupData);
            reader.ReadList4(ref _listPathData);
            reader.ReadList4(ref _listParentChildData);
            if (version > 1) { 
               var hasSecondDimensionType = reader.ReadBoolean();
               if (hasSecondDimensionType) AddDimensionType((AvailableLightCustomReportNonDateKey)reader.ReadByte());
            } 
         }
         else
         {
            var count = (int)reader.ReadByte();
            if (0 < count)
            {
               _listDimensionTypes = new List<AvailableLightCustomReportNonDateKey>(count);
               for (int i = 0; i < count; i++)
               {
                  AvailableLightCustomReportNonDateKey dimensionType;
                  if (version > 3) dimensionType = (AvailableLightCustomReportNonDateKey)reader.ReadUInt16();
                  else dimensionType = (AvailableLightCustomReportNonDateKey)reader.ReadByte();
                  _listDimensionTypes.Add(dimensionType);
                  CheckDimensionType(dimensionType);
               }
            }
            reader.ReadDictionary4(ref _dictionaryIpAddressLookupData);
            reader.ReadList4(ref _listPathData);
            reader.ReadList4(ref _listParentChildData);
         }
         // Restores the non-empty dimension invariant when the record held no usable type, e.g. a
         // count byte of 0.
         AddDefaultDimensionIfEmpty();
         reader.ReadEndOfRecord();
      }
      /// <summary>
      /// Checks for at least JsonSizeV1 elements and reads the version, then rechecks the array
      /// against JsonSize for that version. From version 3 the dimension array goes through the
      /// ListDimensionTypes setter, so invalid and duplicate types are dropped, unlike in the
      /// binary reader.
      /// </summary>
      public void Read(JsonObject reader)
      {
         reader.ValidateArray(JsonSizeV1); 
         var values = reader.ArrayObject; var index = 0;
         Version = (byte)values[index++].IntegerObject;
         reader.ValidateArray(JsonSize); 
         _listDimensionTypes = null;
         _hasAddressType = false;
         _hasAsnType = false;
         var version = Version;
         if (version < 3)
         {
            AddDimensionType((AvailableLightCustomReportNonDateKey)(ushort)values[index++].IntegerObject);
            JsonObject.ConvertJsonObjectToDictionary(values[index++], ref _dictionaryIpAddressLookupData);
            JsonObject.ConvertJsonObjectToList(values[index++], ref _listPathData);
            JsonObject.ConvertJsonObjectToList(values[index++], ref _listParentChildData);
            if (version > 1) {
               var jsonObjSecondaryDimension = values[index++];
               // A JSON null secondary element is skipped, which matches what Write emits when
               // there is no secondary type.
               if (jsonObjSecondaryDimension.IsInteger) AddDimensionType((AvailableLightCustomReportNonDateKey)(ushort)jsonObjSecondaryDimension.IntegerObject);
            }
         }
         else
         {
            ListDimensionTypes = values[index++].ArrayObject?.Select(j => (AvailableLightCustomReportNonDateKey)(ushort)j.IntegerObject).ToList();
            JsonObject.ConvertJsonObjectToDictionary(values[index++], ref _dictionaryIpAddressLookupData);
            JsonObject.ConvertJsonObjectToList(values[index++], ref _listPathData);
            JsonObject.ConvertJsonObjectToList(values[index++], ref _listParentChildData);
         }
         AddDefaultDimensionIfEmpty();
      }

      /// <summary>
      /// Anything that is not a graph, including null, orders before this instance.
      /// </summary>
      public int CompareTo(object obj) { return obj is TraceRouteGraphData graphData ? CompareTo(graphData) : 1; }

      //CP_NOTE - WE CAN USE CountDimensionTypes AS WELL, BUT SOMEHOW IT DOES NOT MATTER NOW BECAUSE DIMENSION TYPE SHOULD ALREADY BE SAME HERE
      public int CompareTo(TraceRouteGraphData other)
      {
         var compare = CountPaths.CompareTo(other.CountPaths);
         if (compare == 0)
         {
            compare = CountParentChildData.CompareTo(other.CountParentChildData);
            if (compare == 0) compare = CountDictionaryIpAddressLookupData.CompareTo(other.CountDictionaryIpAddressLookupData);
         }
         return compare;
      }

      public override bool Equals(object obj) { return obj is TraceRouteGraphData other && Equals(other); }

      //CP_NOTE - WE NEED TO COMPARE
      //_listDimensionTypes - DONE
      //_listPathData - DONE
      //_listParentChildData - DONE
      //_dictionaryIpAddressLookupData - DONE
      //_dictionaryParentChildData - NOT NEEDED - IT IS CREATED WHILE READING RECORDS AND USED ONLY TO HANDLE EXISTING RECORDS - IF _dictionaryParentChildData IS EQUAL/NOT-EQUAL, IT WILL CAUSE CORRESPONDING CHANGE IN _listParentChildData, WHICH COVERS THE MAIN COMPARISON
      //_dictionaryPathData - NOT NEEDED - IT IS CREATED WHILE READING RECORDS AND USED ONLY TO HANDLE EXISTING RECORDS - IF _dictionaryPathData IS EQUAL/NOT-EQUAL, IT WILL CAUSE CORRESPONDING CHANGE IN _listPathData, WHICH COVERS THE MAIN COMPARISON
      public bool Equals(TraceRouteGraphData other)
      {
         // The lookup dictionaries are compared only when both hold entries, so a null dictionary
         // and an empty one count as equal. The keyed views are left out, as the note above
         // explains.
         var count = CountDictionaryIpAddressLookupData;
         return base.Equals(other) &&
                ObjectUtility.SafeSequenceEqual(_listDimensionTypes, other._listDimensionTypes) &&
                count.Equals(other.CountDictionaryIpAddressLookupData) &&
                (0 == count || ObjectUtility.Equals(_dictionaryIpAddressLookupData, other._dictionaryIpAddressLookupData)) &&
                ObjectUtility.SafeSequenceEqual(_listPathData, other._listPathData) &&
                ObjectUtility.SafeSequenceEqual(_listParentChildData, other._listParentChildData);
      }

      /// <summary>
      /// Uses only the base hash, which stays consistent with Equals because Equals requires base
      /// equality.
      /// </summary>
      public override int GetHashCode() => base.GetHashCode();

      /// <summary>
      /// Produces one table row; the edge and lookup sections appear only when they have entries.
      /// </summary>
      public override string GetMonitorContent(MonitorFormat format)
      {
         var htmlWriter = new HtmlWriter();
         htmlWriter.Tr().TableKeyValueRecord($"Dimension-Types ({CountDimensionTypes})", MonitorQuerySingleton.GetMonitorList(format, _listDimensionTypes))
         .TableKeyValueRecord($"List-Path-Data ({CountPaths})", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listPathData, -1));
         var count = CountParentChildData;
         if (0 < count) htmlWriter.TableKeyValueRecord($"List-Parent-Child-Data ({count})", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listParentChildData, -1));
         if (0 < CountDictionaryIpAddressLookupData) htmlWriter.TableKeyValueRecord("Dictionary-IP-Address-Lookup-Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryIpAddressLookupData));
         htmlWriter.TrEnd();
         return htmlWriter.ToString();
      }

      /// <summary>
      /// Starts from Clear and a random version. Versions below 3 get one dimension, plus possibly
      /// a second for version 2; later versions draw a count of types and go through the setter,
      /// which drops duplicates. Containers are then recreated and filled by aggregating a random
      /// number of random trace routes (10 to 50 by default), all with one timestamp.
      /// </summary>
      public void Randomize(IDictionary<string, RandomizeParameter> parameters)
      {
         Clear();
         Version = parameters.RandomByte(RandomizeVersion);
         var version = Version;
         _listDimensionTypes = null;
         if (version < 3) {
            AddDimensionType((AvailableLightCustomReportNonDateKey)parameters.RandomByte(RandomizeDimensionType));
            if (version > 1 && parameters.RandomInt(RandomizeCountDimensions) > 1)
               AddDimensionType((AvailableLightCustomReportNonDateKey)parameters.RandomByte(RandomizeDimensionType));
         }
         else
         {
            var countDimensions = parameters.RandomInt(RandomizeCountDimensions);
            if (0 < countDimensions) ListDimensionTypes = Enumerable.Range(1, countDimensions).Select(d => (AvailableLightCustomReportNonDateKey)parameters.RandomByte(RandomizeDimensionType)).ToList();
         }
         AddDefaultDimensionIfEmpty();
         InitContainers(DefaultCapacity);
         var listTraceRoute = default(List<TraceRouteData>);
         RandomizeUtility.RandomizeList(ref listTraceRoute, parameters.RandomInt(RandomizeCountTraceRoutes), true);
         var utcNow = DateTime.UtcNow;
         listTraceRoute?.ForEach(x => Aggregate(x, utcNow, false));
      }
   
      /// <summary>
      /// This is the overridden function which would call appropriate Aggregate function
      /// </summary>
      /// <param name="measurement"></param>
      public void Aggregate(IMeasurement measurement) { if (measurement is TraceRouteGraphData traceRouteGraph) Aggregate(traceRouteGraph); }
      /// <summary>
      /// Light aggregation performs the same full merge; only graph measurements are merged, and
      /// all others are ignored.
      /// </summary>
      public void AggregateLight(IMeasurement measurement) { Aggregate(measurement); }
      /// <summary>
      /// Scalar values carry no path information, so these overloads and the counter methods below
      /// do nothing.
      /// </summary>
      public void Aggregate(double value) { }
      public void Aggregate(long value) { }

      public void DecrementCounter() { ; } // DUMMY - DO NOTHING

      public void IncrementCounter(long incr = 1) { ; }

      /// <summary>
      /// Builds the node key for one hop. A single dimension returns its value directly, while
      /// several are joined with a colon in list order inside the reused instance builder.
      /// </summary>
      public string GetDimensionString(IPingProperties ping, DateTime utcNow, bool doUniquePathCheck = false, bool isGlimpse = false) {
         if (_listDimensionTypes.Count == 1) return GetDimensionString(_listDimensionTypes[0], ping, utcNow, doUniquePathCheck, isGlimpse);
         if (_dimensionStringBuilder == null) _dimensionStringBuilder = new StringBuilder(); else _dimensionStringBuilder.Clear();
         for (int i = 0; i < _listDimensionTypes.Count; i++) {
            if (i > 0) _dimensionStringBuilder.Append(MultiDimensionSeparator);
            _dimensionStringBuilder.Append(GetDimensionString(_listDimensionTypes[i], ping, utcNow, doUniquePathCheck, isGlimpse));
         }
         return _dimensionStringBuilder.ToString();
      }
      /// <summary>
      /// Gets the value from SyntheticNodeTraceRouteRawData.GetTraceRoutePathValue, which skips its
      /// unique-path handling for glimpse data. For a non-empty value of an address or ASN
      /// dimension with doUniquePathCheck set, it also records the hop in the lookup dictionary.
      /// HopAsnName uses the first non-private prioritized address, and other types use the plain
      /// address.
      /// </summary>
      private string GetDimensionString(AvailableLightCustomReportNonDateKey dimensionType, IPingProperties ping, DateTime utcNow, bool doUniquePathCheck = false, bool isGlimpse = false)
      {
         var value = SyntheticNodeTraceRouteRawData.GetTraceRoutePathValue(dimensionType, ping, utcNow, doUniquePathCheck && !isGlimpse, ClientId, DivisionId);
         if (!string.IsNullOrEmpty(value) & doUniquePathCheck && IsDimensionTypeAddressBased(dimensionType, true)) {
            var address = dimensionType == AvailableLightCustomReportNonDateKey.HopAsnName ? ping.AddressStructFirstNonPrivateNetworkPrioritized.GetValueOrDefault() : ping.AddressStruct.GetValueOrDefault();
            UpdateDictionaryIpAddressLookupData(address, ping, isGlimpse);
         }
         return value;
      }

      /// <summary>
      /// Keeps one lookup entry per address. A new entry takes ASN, city and country from the ping
      /// unless the address is private. It may then refine them from the geo IP job when that job
      /// is running and the data is not glimpse, requesting an ASN lookup only when the ping had
      /// none. An existing entry is instead updated from the new ping or trace route.
      /// </summary>
      private void UpdateDictionaryIpAddressLookupData(IPAddressStruct address, IAddressHostProperties pingOrTraceRoute, bool isGlimpse)
      {
         var isPvtAddress = SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate(address);
         if (!_dictionaryIpAddressLookupData.TryGetValue(address, out var value))
         {
            int? asnValue = null, cityId = null; byte countryCode = (byte)0;
            HashSet<int> setInternetServiceDetailsIds = null;
            if (pingOrTraceRoute != null && pingOrTraceRoute is IPingProperties pOrTR) {
               if (!isPvtAddress) { asnValue = pOrTR.AsnValue; cityId = pOrTR.CityId; countryCode = pOrTR.CountryId; }
               setInternetServiceDetailsIds = pOrTR.SetInternetServiceDetailsIds;
            }
            var fFeederGeographyIpRangeJob = FeederGeographyIpRangeJob.Instance;
            if (fFeederGeographyIpRangeJob != null && !isPvtAddress && !isGlimpse) {
               var asnId = 0;
               short? timeZoneOffsetInMinutes = null;
               byte countryId = 0;
               int? cityNullableId = null;
               PingData.AssignGeoIpValues(default(AvailableGeoIpLookupOptions), address, ClientId, DivisionId, !asnValue.HasValue, ref cityNullableId, ref timeZoneOffsetInMinutes, ref countryId, ref asnId);
               if (asnId != 0) asnValue = asnId; countryCode = countryId; cityId = cityNullableId;
            }
            value = new TraceRouteIpAddressLookupData(address, asnValue, cityId, countryCode, pingOrTraceRoute?.HostName, pingOrTraceRoute?.HostNameHashDJB2);
            if (setInternetServiceDetailsIds?.Count > 0) { foreach (var serviceId in setInternetServiceDetailsIds) value.AddInternetServiceDetails(serviceId); }
            _dictionaryIpAddressLookupData.Add(address, value); // This will ensure only one instance of TraceRouteIpAddressLookupData per IP Address
         }
         else if (pingOrTraceRoute != null) value.UpdateMembers(pingOrTraceRoute, isPvtAddress);
      }

      public bool HasDimensionType(AvailableLightCustomReportNonDateKey dimensionType)
      {
         var hasDimension = false;
         var count = CountDimensionTypes;
         for (int i = 0; i < count; i++) {
            hasDimension = _listDimensionTypes[i] == dimensionType;
            if (hasDimension) break;
         }
         return hasDimension;
      }

      /// <summary>
      /// Empties the data in place but keeps the dimension types. The keyed dictionaries must
      /// already exist, as they do after every constructor.
      /// </summary>
      public void Clear()
      {
         _hasPingBasedData = false;
         _dictionaryIpAddressLookupData?.Clear();
         _dictionaryParentChildData.Clear();
         _dictionaryPathData.Clear();
         _listPathData.Clear();
         _listParentChildData.Clear();
      }

      /// <summary>
      /// Order matters: the default dimension first, then the containers (which depend on the
      /// dimension flags), then the results.
      /// </summary>
      public void Init(ICollection<Results> listResults)
      {
         AddDefaultDimensionIfEmpty();
         InitContainers(DefaultCapacity);
         Populate(listResults);
      }

      /// <summary>
      /// Adds the type only when it is valid for a graph and not yet present, and updates the
      /// address and ASN flags. E.g. adding AsnAll twice keeps one entry.
      /// </summary>
      public void AddDimensionType(AvailableLightCustomReportNonDateKey dimensionType)
      {
         if (IsValidDimensionTypeForGraph(dimensionType) && !(_listDimensionTypes?.Contains(dimensionType) ?? false)) {
            if (_listDimensionTypes == null) _listDimensionTypes = new List<AvailableLightCustomReportNonDateKey>();
            _listDimensionTypes.Add(dimensionType);
            CheckDimensionType(dimensionType);
         }
      }

      /// <summary>
      /// Aggregates each result's trace route once; later results sharing location, secondary
      /// location, monitor type and timestamp are skipped. ASN values are assigned first when the
      /// geo IP job instance exists. Flags are finalized once at the end, without a reset.
      /// </summary>
      public void Populate(ICollection<Results> listResults, bool preferLastHop = false)
      {
         var count = listResults?.Count ?? 0;
         if (count == 0) return;
         var fFeederGeographyIpRangeJob = FeederGeographyIpRangeJob.Instance;
         var utcNow = DateTime.UtcNow;
         var dictionaryTraceRoute = new Dictionary<string, bool>(1 + 2 * count);
         foreach (var results in listResults) {
            var data = results.GetTraceRouteData();
            if (data == null) continue;
            var key = GetTraceRouteKey(results.SyntheticLocationId, results.SyntheticLocationIdSecondary, results.MonitorTypeValue, data.TimestampUtc);
            if (dictionaryTraceRoute.ContainsKey(key)) continue;
            dictionaryTraceRoute[key] = true;
            if (fFeederGeographyIpRangeJob != null) data.AssignAsnValues(fFeederGeographyIpRangeJob, utcNow);
            Aggregate(data, utcNow, preferLastHop);
         }
         FinalizePathFlags();
      }
      /// <summary>
      /// Caps the hop count at 255. Unless preferLastHop is set, a last hop whose address matches
      /// the destination ping is replaced by that destination ping, so the final node carries the
      /// destination's reply.
      /// </summary>
      public void Aggregate(TraceRouteData traceRoute, DateTime utcNow, bool preferLastHop)
      {
         var list = traceRoute?.ListPingReplyData;
         var countPingReplyData = (byte)Math.Min(byte.MaxValue, list?.Count ?? 0);
         if (countPingReplyData == 0) return;
         var listPingProperties = new List<IPingProperties>(countPingReplyData);
         var destinationPing = traceRoute.DestinationPing;
         var checkLastHopDestinationPing = !preferLastHop && destinationPing != null;
         for (int i = 0; i < countPingReplyData; i++) {
            var ping = list[i];
            if (checkLastHopDestinationPing && i == countPingReplyData - 1 && ping.DoesAddressMatch(destinationPing.AddressStruct)) ping = destinationPing;
            listPingProperties.Add(ping);
         }
         Aggregate(traceRoute, listPingProperties, utcNow);
      }

      /// <summary>
      /// Derives MSS, path MTU, IP version, DSCP and ECN from the trace route; the IP version stays
      /// null when there is no address.
      /// </summary>
      public void Aggregate(TraceRouteData traceRoute, List<IPingProperties> listPingProperties, DateTime utcNow)
      {
         var countPingReplyData = listPingProperties?.Count ?? 0;
         if (countPingReplyData == 0) return;
         var mss = traceRoute?.MaxSegmentSize;
         var pathMtu = traceRoute?.PathMtu;
         var isIpV4 = traceRoute?.Address != null ? (bool?)IPAddressUtility.IsIPAddressv4(traceRoute?.Address) : (bool?)null;
         var dscp = traceRoute?.DscpValue ?? (byte?)null;
         var ecn = traceRoute?.EcnValue ?? (byte?)null;
         Aggregate((int)traceRoute.ErrorCode, listPingProperties, utcNow, false, mss, pathMtu, isIpV4, dscp, ecn, traceRoute);
      }

      /// <summary>
      /// Same flow for synthetic-node raw data: its hop entries are used directly as ping
      /// properties, capped at 255.
      /// </summary>
      public void Aggregate(SyntheticNodeTraceRouteRawData traceRoute, DateTime utcNow, ReportAggregationHelperData helperData = null)
      {
         var list = traceRoute?.ListHopData;
         var mss = traceRoute?.MaxSegmentSize;
         var pathMtu = traceRoute?.PathMtu;
         var countHopData = (byte)Math.Min(byte.MaxValue, list?.Count ?? 0);
         var dscp = traceRoute?.DscpValue ?? (byte?)null;
         var ecn = traceRoute?.EcnValue ?? (byte?)null;
         var isIpV4 = traceRoute?.AddressStruct?.IsIPv4 ?? (bool?)null;
         if (countHopData == 0) return;
         var listPingProperties = new List<IPingProperties>(countHopData);
         listPingProperties.AddRange(list);
         Aggregate(traceRoute.ErrorCode, listPingProperties, utcNow, false, mss, pathMtu, isIpV4, dscp, ecn, traceRoute, helperData);
      }

      /// <summary>
      /// Glimpse records carry no MSS, MTU, IP version, DSCP or ECN, so those are passed as null.
      /// The time comes from the helper data when given, and isGlimpse turns off geo lookups and
      /// unique-path handling downstream.
      /// </summary>
      public void Aggregate(GlimpseTraceRouteSummaryRecord traceRoute, ReportAggregationHelperData helperData = null)
      {
         var list = traceRoute?.ListHops;
         var countHopData = (byte)Math.Min(byte.MaxValue, list?.Count ?? 0);
         if (countHopData == 0) return;
         var listPingProperties = new List<IPingProperties>(countHopData);
         listPingProperties.AddRange(list);
         Aggregate((int)traceRoute.ErrorCode, listPingProperties, helperData?.UtcNow ?? DateTime.UtcNow, true, null, null, null, null, null, traceRoute, helperData);
      } 
      /// <summary>
      /// Merges another graph into this one after rebuilding both graphs' keyed views if they are
      /// empty. Lookup entries are copied or merged per address. An incoming path is kept as the
      /// same object with the next index when new, or merged into the existing path, and each
      /// changed index is recorded. E.g. with 3 paths here, a new incoming path 0 becomes 3 and
      /// maps 0 to 3. Edges are remapped with that map before merging by key, then flags are
      /// recomputed with a reset.
      /// </summary>
      public void Aggregate(TraceRouteGraphData data) {
         data.PopulateNonSerializedContainers(); PopulateNonSerializedContainers();
         var count = data.CountDictionaryIpAddressLookupData;
         if (0 < count) {
            if (_dictionaryIpAddressLookupData == null) _dictionaryIpAddressLookupData = new Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData>(Math.Max(DefaultCapacity, 1 + 2 * count));
            foreach (var kvp in data._dictionaryIpAddressLookupData) {
               var ip = kvp.Key;
               if (!_dictionaryIpAddressLookupData.TryGetValue(ip, out var value)) _dictionaryIpAddressLookupData.Add(ip, new TraceRouteIpAddressLookupData(kvp.Value));
               else value.UpdateMembers(kvp.Value);
            }
         }
         var listData = data._listPathData;
         count = listData?.Count ?? 0;
         var dictionary = new Dictionary<int, int>(1 + 2 * count);
         if (0 < count)
         {
            foreach (var datum in listData) {
               var key = datum.UniquePath; int index;
               if (!_dictionaryPathData.TryGetValue(key, out var value)) {
                  index = _dictionaryPathData.Count; _dictionaryPathData[key] = datum;
                  _listPathData.Add(datum);
               }
               else { index = value.IndexPath; value.Aggregate(datum); }

               // The incoming path object itself gets the new index, so the source graph's data is
               // changed by the merge; the map lets its edges follow.
               if (index != datum.IndexPath) { dictionary[datum.IndexPath] = index; datum.IndexPath = index; }
            }
         }
         var listParentChildData = data._listParentChildData;
         count = listParentChildData?.Count ?? 0;
         if (0 < count)
         {
            foreach (var datum in listParentChildData) {
               var key = datum.KeyString;
               // Rewrites the edge's path indexes from the source graph's numbering to this
               // graph's before it is stored or merged.
               datum.AdjustDictionaryParentChildDatum(dictionary);
               if (!_dictionaryParentChildData.TryGetValue(key, out var value)) {
                  _dictionaryParentChildData[key] = datum;
                  _listParentChildData.Add(datum);
               }
               else value.Aggregate(datum);
            }
         }
         FinalizePathFlags(true);
      }

      /// <summary>
      /// Recomputes the per-path flags over all paths. With resetFlags, only the
      /// IsCitiesCountSuccess bit survives, so min/max marks from before a merge are dropped. A
      /// path gets IsFailure when any packet failed, otherwise IsSuccess when any succeeded. Every
      /// path tied for a min or max of cities, countries, hops, test runs, loss or average RTT then
      /// gets the matching flag.
      /// </summary>
      public void FinalizePathFlags(bool resetFlags = false)
      {
         if (!_hasPingBasedData) return;
         var countPathData = _listPathData.Count;
         if (countPathData == 0) return;
         // The count extremes start at 0 and the double extremes at -1, which are the unset
         // markers the HandleMinMax overloads expect.
         byte maxCountCities = 0, minCountCities = 0, maxCountCountries = 0, minCountCountries = 0, maxCountHops = 0, minCountHops = 0; double maxPacketLossPct = -1, minPacketLossPct = -1, maxRoundTripTimeMSecAverage = -1, minRoundTripTimeMSecAverage = -1;
         int maxCountTestRuns = 0, minCountTestRuns = 0;
         var listIndexPathMaxCountCities = new List<int>();
         var listIndexPathMinCountCities = new List<int>();
         var listIndexPathMaxCountCountries = new List<int>();
         var listIndexPathMinCountCountries = new List<int>();
         var listIndexPathMaxCountHops = new List<int>();
         var listIndexPathMinCountHops = new List<int>();
         var listIndexPathMaxCountTestRuns = new List<int>();
         var listIndexPathMinCountTestRuns = new List<int>();
         var listIndexPathMaxPacketLossPct = new List<int>();
         var listIndexPathMinPacketLossPct = new List<int>();
         var listIndexPathMaxRoundTripTimeMSecAverage = new List<int>();
         var listIndexPathMinRoundTripTimeMSecAverage = new List<int>();
         for (int index = 0; index < countPathData; index++) // Compute Min-Max over all data - not just for chart
         {
            var pathData = _listPathData[index];
            if (resetFlags) pathData.Flags &= AvailableTraceRoutePathFlags.IsCitiesCountSuccess;
            if (0 < pathData.CountPacketsFailure) pathData.Flags |= AvailableTraceRoutePathFlags.IsFailure; 
            else if (0 < pathData.CountPacketsSuccess) pathData.Flags |= AvailableTraceRoutePathFlags.IsSuccess;

            HandleMinMax(pathData.CountCities, ref maxCountCities, ref minCountCities, listIndexPathMaxCountCities, listIndexPathMinCountCities, index);
            HandleMinMax(pathData.CountCountries, ref maxCountCountries, ref minCountCountries, listIndexPathMaxCountCountries, listIndexPathMinCountCountries, index);
            HandleMinMax(pathData.CountHops, ref maxCountHops, ref minCountHops, listIndexPathMaxCountHops, listIndexPathMinCountHops, index);
            HandleMinMax(pathData.CountTestRuns, ref maxCountTestRuns, ref minCountTestRuns, listIndexPathMaxCountTestRuns, listIndexPathMinCountTestRuns, index);
            HandleMinMax(pathData.PacketLossPct, ref maxPacketLossPct, ref minPacketLossPct, listIndexPathMaxPacketLossPct, listIndexPathMinPacketLossPct, index);
            if (0 < pathData.CountPacketsSuccess) HandleMinMax(pathData.RoundTripTimeMSecAverage, ref maxRoundTripTimeMSecAverage, ref minRoundTripTimeMSecAverage, listIndexPathMaxRoundTripTimeMSecAverage, listIndexPathMinRoundTripTimeMSecAverage, index); // Do not consider failure path as responding hop
         }
         AssignTraceRoutePathFlag(listIndexPathMaxCountCities, AvailableTraceRoutePathFlags.IsMaxCitiesCount);
         AssignTraceRoutePathFlag(listIndexPathMinCountCities, AvailableTraceRoutePathFlags.IsMinCitiesCount);
         AssignTraceRoutePathFlag(listIndexPathMaxCountCountries, AvailableTraceRoutePathFlags.IsMaxCountryCount);
         AssignTraceRoutePathFlag(listIndexPathMinCountCountries, AvailableTraceRoutePathFlags.IsMinCountryCount);
         AssignTraceRoutePathFlag(listIndexPathMaxCountHops, AvailableTraceRoutePathFlags.IsMaxHopCount);
         AssignTraceRoutePathFlag(listIndexPathMinCountHops, AvailableTraceRoutePathFlags.IsMinHopCount);
         AssignTraceRoutePathFlag(listIndexPathMaxCountTestRuns, AvailableTraceRoutePathFlags.IsMaxTestRunCount);
         AssignTraceRoutePathFlag(listIndexPathMinCountTestRuns, AvailableTraceRoutePathFlags.IsMinTestRunCount);
         AssignTraceRoutePathFlag(listIndexPathMaxPacketLossPct, AvailableTraceRoutePathFlags.IsMaxPacketLoss);
         AssignTraceRoutePathFlag(listIndexPathMinPacketLossPct, AvailableTraceRoutePathFlags.IsMinPacketLoss);
         AssignTraceRoutePathFlag(listIndexPathMaxRoundTripTimeMSecAverage, AvailableTraceRoutePathFlags.IsMaxRoundTripTime);
         AssignTraceRoutePathFlag(listIndexPathMinRoundTripTimeMSecAverage, AvailableTraceRoutePathFlags.IsMinRoundTripTime);
      }
      private void CheckDimensionType(AvailableLightCustomReportNonDateKey dimensionType)
      {
         if (IsDimensionTypeAddressBased(dimensionType)) _hasAddressType = true;
         else if (dimensionType == AvailableLightCustomReportNonDateKey.AsnAll) _hasAsnType = true;
      }
      /// <summary>
      /// The keyed dictionaries and geo scratch are always recreated; with
      /// initializeNonSerializedMembersOnly set, the serialized lists and lookup dictionary are
      /// kept. The lookup dictionary is created only for address or ASN dimensions, so the flags
      /// must be set before this runs.
      /// </summary>
      private void InitContainers(int capacity, bool initializeNonSerializedMembersOnly = false)
      {
         _dictionaryCities = new Dictionary<int, bool>(17);
         _dictionaryCountries = new Dictionary<byte, bool>(11);
         _dictionaryParentChildData = new Dictionary<string, TraceRouteParentChildData>(capacity);
         _dictionaryPathData = new Dictionary<string, TraceRoutePathData>(capacity);
         if (!initializeNonSerializedMembersOnly) {
            if (_hasAddressType || _hasAsnType) _dictionaryIpAddressLookupData = new Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData>(capacity); // initialize empty dictionary or else the merge operation will not create dictionary - see TraceRouteGraphData.Aggregate(TraceRouteGraphData data)
            _listPathData = new List<TraceRoutePathData>(capacity);
            _listParentChildData = new List<TraceRouteParentChildData>(capacity);
         }
      }
      /// <summary>
      /// HopAddress is the fallback dimension, and the flags are reset to match it.
      /// </summary>
      private void AddDefaultDimensionIfEmpty() { if (CountDimensionTypes == 0) { _listDimensionTypes = new List<AvailableLightCustomReportNonDateKey>() { AvailableLightCustomReportNonDateKey.HopAddress }; _hasAddressType = true; _hasAsnType = false; } }

      /// <summary>
      /// Ping-based aggregation in two passes over the hops. In the first pass, each hop with an
      /// address (or any hop, when unknown hops are nodes) gives a dimension string. Runs of the
      /// same string merge and dead hops are counted. A change of string writes the pending dead
      /// count, the pending repeat count, a dash and the new string, so hops A, A, dead, B give
      /// A|1|[1]-B. The second pass replays the stored strings to build edges and geo counts.
      /// </summary>
      private void Aggregate(int errorCode, List<IPingProperties> listPings, DateTime utcNow, bool isGlimpse, ushort? mss, int? pathMtu, bool? isIpV4, byte? dscp, byte? ecn, IAddressHostProperties traceRoute, ReportAggregationHelperData helperData = null)
      {
         var countPingReplyData = (byte)Math.Min(byte.MaxValue, listPings?.Count ?? 0);
         if (countPingReplyData == 0) return;
         var dimensionType = DimensionType;
         var hopNetworkType = AvailableTraceRouteHopNetworkType.Unknown;
         // Only the primary dimension decides whether repeated hops are counted and whether the
         // first non-private address is used.
         bool doUniquePathCheck = IsDimensionTypeAddressBased(dimensionType), useFirstAddressNotInPvtNetwork = (int)dimensionType == (int)AvailableLightCustomReportNonDateKey.HopAsnName;
         // The run counts as reaching its destination only when the error code is None.
         bool errorCodeCheck = errorCode == (int)AvailableTraceRouteDetailErrorCode.None;
         bool? isDestinationSuccess = null;
         int countSegmentsPartitioned = 0; byte repeatingIPCount = 0;
         byte deadHopCount = 0; byte hopIndex = 0;
         var countRecords = (byte)0;
         var indexHop = (byte)0;
         IPAddressStruct? address;
         IPingProperties pingProperties = null, lastSuccessHop = null;
         string customHopGroupByDimensionKey = null, tempEntireGroupDimensionKey = null;
         TraceRouteParentChildData traceRouteParentChildData = null;
         _hasPingBasedData = true; // This is used to indicate if this graph data contains ping based data or not (e.g. BGP Graph Data does not)
         ResetTemporaryMembers();
         for (indexHop = 0; indexHop < countPingReplyData; indexHop++)
         {
            pingProperties = listPings[indexHop];
            address = !useFirstAddressNotInPvtNetwork ? pingProperties.AddressStruct : pingProperties.AddressStructFirstNonPrivateNetworkPrioritized;
            PingData.PopulateInternetServiceDetailsIds(pingProperties);
            // The second pass must use this same inclusion test, because it reads
            // _listPathSectionNames by position.
            if (address.HasValue || _treatUnknownHopAsPathNode) {
               if (address.HasValue) lastSuccessHop = pingProperties;
               customHopGroupByDimensionKey = GetDimensionString(pingProperties, utcNow, true, isGlimpse);
               _listPathSectionNames.Add(customHopGroupByDimensionKey);
               if (!string.Equals(customHopGroupByDimensionKey, tempEntireGroupDimensionKey)) {
                  if (0 < deadHopCount) {
                     _pathStringBuilder.Append($"{DeadHopBorder}{deadHopCount}{DeadHopBorder}"); deadHopCount = 0;
                  }
                  if (repeatingIPCount > 0) {
                     _pathStringBuilder.Append($"{RepeatingIPOpenDelimiter}{repeatingIPCount}{RepeatingIPCloseDelimiter}"); repeatingIPCount = 0;
                  }
                  if (0 < countSegmentsPartitioned++) _pathStringBuilder.Append(PathSeparator);
                  _pathStringBuilder.Append(customHopGroupByDimensionKey); tempEntireGroupDimensionKey = customHopGroupByDimensionKey;
               }
               else
               {
                  // Repeats of the same value are counted only for address-based primary
                  // dimensions; for other dimensions the hops simply merge.
                  if (doUniquePathCheck) repeatingIPCount++;
               }
            }
            else // IF PING WAS DEAD - WE DO NOT KNOW THE PATH OF THE NEXT HOP - SO THAT WE CAN COUNT THIS DEAD HOP SEPARATELY - HOWEVER THERE COULD BE MULTIPLE DEAD HOPS
            {
               ++deadHopCount;
            }
         }
         if (0 < repeatingIPCount) _pathStringBuilder.Append($"{RepeatingIPOpenDelimiter}{repeatingIPCount}{RepeatingIPCloseDelimiter}"); // Check if there is any remaining count that needs to be appended - then delimiter would not have come to consider it in the loop
         // The hop count subtracts only the dead hops seen after the last segment change, because
         // the counter is reset each time it is written. E.g. 10 hops ending in 2 dead hops give
         // 8.
         var isNewPath = AddPathData(_pathStringBuilder.ToString(), errorCodeCheck, countPingReplyData - deadHopCount, out var datumTraceRoutePath);
         // The path aggregates the final hop when the run succeeded, otherwise the last hop that
         // had an address, falling back to the final hop.
         datumTraceRoutePath.Aggregate(errorCodeCheck ? pingProperties : lastSuccessHop ?? pingProperties, errorCode, mss, pathMtu, dscp, ecn); var indexPath = datumTraceRoutePath.IndexPath; lastSuccessHop = null;
         tempEntireGroupDimensionKey = null; deadHopCount = 0; //reset counters
         for (indexHop = 0; indexHop < countPingReplyData; indexHop++)
         {
            pingProperties = listPings[indexHop];
            address = !useFirstAddressNotInPvtNetwork ? pingProperties.AddressStruct : pingProperties.AddressStructFirstNonPrivateNetworkPrioritized;
            if (address.HasValue || _treatUnknownHopAsPathNode) {
               // countRecords walks the keys in the order the first pass stored them.
               customHopGroupByDimensionKey = _listPathSectionNames[countRecords++];
               if (indexHop == countPingReplyData - 1) { isDestinationSuccess = errorCodeCheck; } // Aggregate info about last hop
               // Geo data is gathered only for a path seen for the first time, because the city
               // and country counts are stored on the path only then.
               if (address.HasValue && isNewPath) CheckGeoData(pingProperties);
               if (!string.Equals(customHopGroupByDimensionKey, tempEntireGroupDimensionKey))
               {
                  // The network type is set only with an address dimension: the final hop of a
                  // successful run is Success, and any other hop is classified from its address.
                  if (_hasAddressType) hopNetworkType = isDestinationSuccess.GetValueOrDefault() ? AvailableTraceRouteHopNetworkType.Success : SyntheticNodeTraceRouteRawHopReportData.GetHopNetworkType(address);
                  // Each change of value adds an edge from the previous value to the new one at
                  // the next hop index, carrying the dead hops in between; the first edge has a
                  // null parent.
                  traceRouteParentChildData = AddParentChildData(hopIndex++, tempEntireGroupDimensionKey, customHopGroupByDimensionKey, deadHopCount, indexPath, pingProperties, isDestinationSuccess, hopNetworkType, dscp, ecn, helperData);
                  tempEntireGroupDimensionKey = customHopGroupByDimensionKey; deadHopCount = 0;
               }
               else if (traceRouteParentChildData != null) {
                  traceRouteParentChildData.Aggregate(indexPath, pingProperties, isDestinationSuccess, dscp, ecn, helperData);
                  if (indexHop == countPingReplyData - 1)
                  {
                     if (_hasAddressType) traceRouteParentChildData.HopNetworkType = isDestinationSuccess.GetValueOrDefault() ? AvailableTraceRouteHopNetworkType.Success : SyntheticNodeTraceRouteRawHopReportData.GetHopNetworkType(address);
                  }
               }
               // MSS and path MTU are recorded once per run, on the edge of the first hop.
               if (indexHop == 0) traceRouteParentChildData.AggregateMaxSegmentSize(mss, pathMtu, indexPath, isIpV4);
            }
            else
            {
               ++deadHopCount;
            }
         }
         // WE MAY HAVE SENT ONLY TRACEPATHS (IP HEADERS) - IN SUCH A CASE - NO RTT OR PING REPLIES ARE STORED
         if (traceRouteParentChildData == null) { if (!errorCodeCheck) AddParentChildData(hopIndex, null, null, 0, indexPath, pingProperties, isDestinationSuccess: false, hopNetworkType: AvailableTraceRouteHopNetworkType.Unknown, dscp, ecn, helperData); } else if (!isDestinationSuccess.HasValue) traceRouteParentChildData.Aggregate(indexPath, pingProperties, errorCodeCheck, dscp, ecn, helperData);
         // The trace route's own target address also enters the lookup when an address or ASN
         // dimension is set.
         if (traceRoute.AddressStruct != null && _dictionaryIpAddressLookupData != null && (_hasAddressType || _hasAsnType)) UpdateDictionaryIpAddressLookupData(traceRoute.AddressStruct.Value, traceRoute, isGlimpse);
         // Distinct city and country counts are stored only on a new path, as gathered by
         // CheckGeoData during the second pass.
         if (isNewPath) { datumTraceRoutePath.CountCities = (byte)_dictionaryCities.Count; datumTraceRoutePath.CountCountries = (byte)_dictionaryCountries.Count; }
      }
      

      /// <summary>
      /// Aggregates each BGP item; the time is passed through, but the item overload does not use
      /// it.
      /// </summary>
      internal void Aggregate(BgpData bgpData, DateTime utcNow) { List<BgpDataItem> bgpDataItems = bgpData.ListItems; int count = bgpDataItems?.Count ?? 0; if (0 < count) bgpDataItems.ForEach(x => Aggregate(x, utcNow)); }
      internal void Aggregate(BgpDataItem bgpDataItem, DateTime utcNow) {
         // Items with an error status are skipped unless they have a loggable error.
         var errorCode = bgpDataItem.Status; if (errorCode != AvailableBgpPeerErrorCode.None && !bgpDataItem.HasLogableErrorAny) return;
         var countPingReplyData = (byte)Math.Min(byte.MaxValue, bgpDataItem?.CountAsnPathValues ?? 0);
         // When there are no ASN path values, the path string is empty.
         var asnPath = 0 < countPingReplyData ? bgpDataItem.GetAsnPathForNetworkGraph() : string.Empty;
         AggregateForBgp((int)errorCode, countPingReplyData, asnPath, bgpDataItem.Announcements, bgpDataItem.Withdrawals, false);
      }
      /// <summary>
      /// Records one BGP AS path as a path. With doErrorCodeCheck set, only the listed statuses
      /// pass. If no ASN dimension is set yet, the graph switches to the AsnAll-only list.
      /// Announcements add to successful packets and withdrawals to failed ones, so 4 announcements
      /// and 1 withdrawal add 4 and 1. No edges are created, and _hasPingBasedData stays false.
      /// </summary>
      public void AggregateForBgp(int errorCode, byte countAsnPathValues, string asnPath, ushort announcements, ushort withdrawals, bool doErrorCodeCheck)
      {
         if (doErrorCodeCheck) { switch ((AvailableBgpPeerErrorCode)(byte)errorCode) { case AvailableBgpPeerErrorCode.None: case AvailableBgpPeerErrorCode.Dropped: case AvailableBgpPeerErrorCode.UpdateFormat: case AvailableBgpPeerErrorCode.Connection: case AvailableBgpPeerErrorCode.Collection: break; default: return; } }
         if (!_hasAsnType) { _hasAddressType = false; _hasAsnType = true; _listDimensionTypes = ListAsnOnly; } // CP_NOTE - PING AND BGP WILL HAVE SEPARATE GRAPH DATA (TRACE-ROUTE AND BGP TYPES) - SO _hasAddressType = true CANNOT BE SET
         AddPathData(asnPath, errorCode == (int)AvailableTraceRouteDetailErrorCode.None, countAsnPathValues, out var datumTraceRoutePath);
         datumTraceRoutePath.CountPacketsSuccess += announcements; datumTraceRoutePath.CountPacketsFailure += withdrawals;
         datumTraceRoutePath.Aggregate(errorCode); // THIS OPERATION WOULD SET FLAGS
      }
      /// <summary>
      /// Clears the per-run scratch before each trace route; setting Length to zero keeps the
      /// builder's capacity.
      /// </summary>
      private void ResetTemporaryMembers()
      {
         _pathStringBuilder.Length = 0;
         _dictionaryCities.Clear();
         _dictionaryCountries.Clear();
         _listPathSectionNames.Clear();
      }
      /// <summary>
      /// Counts the distinct positive country and city ids for the current run; zero or missing ids
      /// are ignored.
      /// </summary>
      private void CheckGeoData(IPingProperties ping)
      {
         var countryId = ping.CountryId;
         var cityId = ping.CityId.GetValueOrDefault();
         if (0 < countryId) _dictionaryCountries[countryId] = true;
         if (0 < cityId) _dictionaryCities[cityId] = true;
      }
      /// <summary>
      /// Rebuilds the keyed views from the serialized lists when both views are empty, as after
      /// deserialization or copying; if either already has entries, nothing is done. A later list
      /// item with the same key replaces an earlier one in the view.
      /// </summary>
      private void PopulateNonSerializedContainers()
      {
         if (0 < (_dictionaryPathData?.Count ?? 0) || 0 < (_dictionaryParentChildData?.Count ?? 0)) return;
         InitContainers(DefaultCapacity, true);
         var count = _listPathData?.Count ?? 0;
         if (0 < count) {
            foreach (var path in _listPathData) {
               _dictionaryPathData[path.UniquePath] = path;
            }
         }
         count = _listParentChildData?.Count ?? 0;
         if (0 < count) {
            foreach (var parentChild in _listParentChildData) {
               _dictionaryParentChildData[parentChild.KeyString] = parentChild;
            }
         }
      }

      /// <summary>
      /// Returns whether the path key is new. A new path takes the dictionary count as its index,
      /// which matches its list position, and a negative hop count is stored as 0. A failed run
      /// marks the new path with IsCitiesCountSuccess, the one flag FinalizePathFlags keeps on
      /// reset.
      /// </summary>
      private bool AddPathData(string uniquePath, bool isSuccess, int countHops, out TraceRoutePathData pathData)
      {
         var isNewPath = !_dictionaryPathData.TryGetValue(uniquePath, out pathData);
         if (isNewPath)
         {
            pathData = new TraceRoutePathData(_dictionaryPathData.Count, uniquePath, (byte)Math.Max(0, countHops));
            _dictionaryPathData[uniquePath] = pathData;
            _listPathData.Add(pathData);
            if (!isSuccess) pathData.Flags |= AvailableTraceRoutePathFlags.IsCitiesCountSuccess;
         }
         return isNewPath;
      }

      /// <summary>
      /// Finds or creates the edge keyed by hop index, parent, child and dead-hop count, then adds
      /// this hop's reply to it. The network type is used only when the edge is new.
      /// </summary>
      private TraceRouteParentChildData AddParentChildData(byte hopIndex, string parent, string child, byte countDeadHopsInBetween, int indexPath, IPingProperties pingChild, bool? isDestinationSuccess, AvailableTraceRouteHopNetworkType hopNetworkType = AvailableTraceRouteHopNetworkType.Unknown, byte? dscp = null, byte? ecn = null, ReportAggregationHelperData helperData = null)
      {
         var key = TraceRouteParentChildData.GetKey(hopIndex, parent, child, countDeadHopsInBetween);
         if (!_dictionaryParentChildData.TryGetValue(key, out TraceRouteParentChildData value))
         {
            value = new TraceRouteParentChildData(hopIndex, parent, child, countDeadHopsInBetween, hopNetworkType);
            _dictionaryParentChildData[key] = value;
            _listParentChildData.Add(value);
         }
         value.Aggregate(indexPath, pingChild, isDestinationSuccess, dscp, ecn, helperData);
         return value;
      }

      /// <summary>
      /// ORs the flag into each listed path; indexes outside the path list are ignored.
      /// </summary>
      private void AssignTraceRoutePathFlag(IList<int> list, AvailableTraceRoutePathFlags flag) 
      { 
         var count = list.Count; var countPathData = _listPathData.Count;
         for (int i = 0; i < count; i++) { var index = list[i]; if (0 <= index && index < countPathData) { var datum = _listPathData[index]; datum.Flags |= flag; } }
      }
      #endregion FUNCTIONS
   }
}
