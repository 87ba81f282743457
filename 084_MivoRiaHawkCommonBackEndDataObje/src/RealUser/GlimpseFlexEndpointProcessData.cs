/*
 * Holds resource figures for one process on a flex endpoint: CPU and memory percentages, disk and
 * network byte counts, instance count and a process name with its 64-bit DJB2 hash. It moves these
 * through a fixed-order binary record, attribute-driven JSON and randomization, and report
 * aggregation. The StoreName bit in _bitFlags decides whether the name string itself survives
 * Write/Read, Randomize and PrepareForCache; the hash is kept regardless. For reports, metric
 * types map to fields, while dimension lookups answer the process name here and hand every other
 * dimension to the attached MachineData, which is not serialized.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser {
  [Serializable]
  [CPDataContract(AllowByteKeySerialization = false)]
  [DataContract]
  public class GlimpseFlexEndpointProcessData
    : BaseVersionedDataAutoMember, IEquatable<GlimpseFlexEndpointProcessData>, IInvalidInput, IJsonReaderWriter,
      IReportAggregationData, IReportDimensionData, IReportDimensionRegistered {
    #region Enums

    /// <summary>
    /// Values are bit masks combined in the single byte _bitFlags; StoreName is the only bit
    /// defined, which is why BitFlags is bounded to 0..1.
    /// </summary>
    [Flags]
    public enum Flags {
      None      = 0,
      StoreName = 0x1,
    }

    #endregion

    #region Constants

    /// <summary>
    /// Returned by CurrentVersion and passed to RandomizeUtility.GetVersionParameters as the newest
    /// version this class knows.
    /// </summary>
    public const byte CurrentVersionValue = 1;

    /// <summary>
    /// These short keys are the JSON property names given through CPMember.JsonKey, so renaming one
    /// changes the JSON format that existing readers expect.
    /// </summary>
    public const string JsonKeyCpuUsage         = "cpu";
    public const string JsonKeyDiskBytesRead    = "dr";
    public const string JsonKeyDiskBytesWritten = "dw";
    public const string JsonKeyInstances        = "inst";
    public const string JsonKeyMemoryUsage      = "mem";
    public const string JsonKeyName             = "nm";
    public const string JsonKeyNetworkBytesRead = "nr";
    public const string JsonKeyNetworkBytesWritten = "nw";

    public const string ClassName = "GlimpseFlexEndpointProcessData";

    /// <summary>
    /// Only the starting capacity of the dictionary built in Write(out JsonObject); it does not
    /// limit how many members can be written.
    /// </summary>
    private const int  JsonDictionaryInitialSize = 17;
    /// <summary>
    /// Passed to ConfigParameter.SetMember in the Name setter and also used as the upper bound on
    /// random name length.
    /// </summary>
    private const byte MaxNameLength             = 255;

    #endregion

    #region Fields

    private byte   _bitFlags;
    private string _name;

    #endregion

    public GlimpseFlexEndpointProcessData() { }

    /// <summary>
    /// Copies backing fields directly, so NameDJB2 is taken over rather than recomputed, and _name
    /// is copied even when StoreName is clear; MachineData, HasInvalidInput and InvalidDataLabel
    /// are not copied.
    /// </summary>
    public GlimpseFlexEndpointProcessData(GlimpseFlexEndpointProcessData copyFrom) : base(copyFrom.Version) {
      _bitFlags   = copyFrom._bitFlags;
      _name       = copyFrom._name;
      NameDJB2    = copyFrom.NameDJB2;
      Instances   = copyFrom.Instances;
      CpuUsage    = copyFrom.CpuUsage;
      DiskBytesRead = copyFrom.DiskBytesRead;
      DiskBytesWritten = copyFrom.DiskBytesWritten;
      MemoryUsage = copyFrom.MemoryUsage;
      NetworkBytesRead = copyFrom.NetworkBytesRead;
      NetworkBytesWritten = copyFrom.NetworkBytesWritten;
    }

    #region Properties

    [CPMember(Min = 0, Max = 1, RndMinValue = 0, RndMaxValue = 1, DoEquals = false)]
    [DataMember]
    public byte BitFlags {
      get { return _bitFlags; }
      set { _bitFlags = value; }
    }

    [CPMember(JsonKey = JsonKeyCpuUsage, Min = 0, Max = 100, RndMinValue = 0, RndMaxValue = 100)]
    [DataMember]
    public float CpuUsage { get; set; }

    [CPMember(JsonKey = JsonKeyDiskBytesRead, Min = 0, RndMinValue = 0)]
    [DataMember]
    public long DiskBytesRead { get; set; }

    [CPMember(JsonKey = JsonKeyDiskBytesWritten, Min = 0, RndMinValue = 0)]
    [DataMember]
    public long DiskBytesWritten { get; set; }

    /// <summary>
    /// False after PrepareForCache or after a Read without StoreName, because the hash is kept
    /// there but the name is null.
    /// </summary>
    public bool HasNameData {
      get { return (0 < NameDJB2) && !string.IsNullOrEmpty(_name); }
    }

    /// <summary>
    ///   Processes are currently filtered for instance count of 0. Set it to 1 if we have entry and didn't get back a value
    ///   from http://localhost/diagnostics/processes.
    /// </summary>
    [CPMember(JsonKey = JsonKeyInstances, RndMinValue = 1, RndMaxValue = 16)]
    [DataMember]
    public byte Instances { get; set; }
      
    /// <summary>
    /// Some places, we use Instances > 0 to decide to publish a metric or not. This helper gives us a max of 1 when we initially set it default 0 to ensure we publish at least once.
    /// </summary>
    public byte InstancesToUse {
      // Lifts the stored count to at least one, e.g. Instances 0 gives 1 and Instances 3 gives 3.
      get => Math.Max((byte)1, Instances);
    }

    [CPMember(JsonKey = JsonKeyMemoryUsage, Min = 0, Max = 100, RndMinValue = 0, RndMaxValue = 100)]
    [DataMember]
    public float MemoryUsage { get; set; }

    [CPMember(JsonKey = JsonKeyName, RndMinCount = 8, RndMaxCount=MaxNameLength, RndHasValuePercentage = 100)]
    [DataMember]
    public string Name {
      get { return _name; }
      set {
        // The hash is computed from the value SetMember stored, not the raw argument; null or
        // empty yields 0, which Write and Read treat as no name.
        ConfigParameter.SetMember(ref _name, value, MaxNameLength, ClassName + ".Name");
        NameDJB2 = !string.IsNullOrEmpty(_name) ? HashUtility.DJB2_64(_name) : 0;
      }
    }

    /// <summary>
    /// Set only by the Name setter, the copy constructor and the binary Read, which takes it
    /// straight from the stream.
    /// </summary>
    public ulong NameDJB2 { get; private set; }

    [CPMember(JsonKey = JsonKeyNetworkBytesRead, Min = 0, RndMinValue = 0)]
    [DataMember]
    public long NetworkBytesRead { get; set; }

    [CPMember(JsonKey = JsonKeyNetworkBytesWritten, Min = 0, RndMinValue = 0)]
    [DataMember]
    public long NetworkBytesWritten { get; set; }

    /// <summary>
    /// A view over the serialized BitFlags byte, so it is excluded from data contract serialization
    /// to avoid storing the bit twice.
    /// </summary>
    [IgnoreDataMember]
    public bool StoreName {
      get { return GetFlag(Flags.StoreName); }
      set { SetFlag(Flags.StoreName, value); }
    }
    #endregion

    #region Non Serialized Properties

    /// <summary>
    /// Runtime link only: not written by either serializer and not copied by Clone, but read by
    /// GetDimensionKey and RegisteredDimensions.
    /// </summary>
    public GlimpseFlexEndpointMachineData MachineData { get; set; }

    #endregion
    public override byte CurrentVersion {
      get { return CurrentVersionValue; }
    }

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
                                                                                        IDictionary<string,
                                                                                          RandomizeParameter>
                                                                                          parameters) {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                                                   ClassName + ".Version");
    }

    public override object Clone() {
      return new GlimpseFlexEndpointProcessData(this);
    }

    #region IInvalidInput Members

    public bool HasInvalidInput { get; set; }

    public string InvalidDataLabel { get; set; }

    public string LabelPrefix {
      get { return "flex-endpoint-machine"; }
    }

    #endregion

    /// <summary>
    /// Record layout after the base record: flags byte, instances byte, CPU float, disk read and
    /// written longs, memory float, network read and written longs, name hash, optional name, end
    /// marker; Read must consume exactly this order.
    /// </summary>
    public override void Write(BinaryWriter w) {
      base.Write(w);
      byte classVersion = Version;
      w.Write(_bitFlags);
      w.Write(Instances);
      w.Write(CpuUsage);
      w.Write(DiskBytesRead);
      w.Write(DiskBytesWritten);
      w.Write(MemoryUsage);
      w.Write(NetworkBytesRead);
      w.Write(NetworkBytesWritten);
      w.Write(NameDJB2);
      // The reader applies the same test to the flags and hash it has just read, so both sides
      // agree on whether the string is present.
      if (StoreName && 0 < NameDJB2)
        BinaryFileUtility.WriteVarString1(w, _name);
      BinaryFileUtility.WriteEndOfRecord(w);
    }

    public override void Read(BinaryReader r) {
      base.Read(r);
      byte classVersion = Version;
      // Flags must be restored before the name test below, since StoreName reads them.
      _bitFlags = r.ReadByte();

      Instances = r.ReadByte();
      CpuUsage  = r.ReadSingle();
      DiskBytesRead = r.ReadInt64();
      DiskBytesWritten = r.ReadInt64();
      MemoryUsage       = r.ReadSingle();
      NetworkBytesRead = r.ReadInt64();
      NetworkBytesWritten = r.ReadInt64();
      // Assigned directly from the stream instead of through Name, so the hash stays valid even
      // when the name string is absent.
      NameDJB2          = r.ReadUInt64();
      if (StoreName && 0 < NameDJB2)
        BinaryFileUtility.ReadVarString1(r, ref _name);
      else
        _name = null;
      BinaryFileUtility.ReadEndOfRecord(r);
    }

    /// <summary>
    /// Fills a fresh dictionary through the dictionary overload below and wraps it as the output
    /// object.
    /// </summary>
    public void Write(out JsonObject writer) {
      var dict = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);
      Write(dict);
      writer = new JsonObject(dict);
    }

    public override void Write(IDictionary<string, JsonObject> w) {
      SerializationLinker<GlimpseFlexEndpointProcessData>.SerializeJson(this, w, null);
    }

    public void Read(JsonObject r) {
      // DeserializeJson takes its target by ref, and this cannot be passed by ref, so a local
      // variable holding this is used.
      var copy = this;
      SerializationLinker<GlimpseFlexEndpointProcessData>.DeserializeJson(r.DictionaryObject, ref copy);
    }

    #region IClearable Members

    /// <summary>
    /// Name is reset through its setter so NameDJB2 also returns to 0; InvalidDataLabel and
    /// MachineData are left as they are.
    /// </summary>
    public override void Clear() {
      HasInvalidInput = false;
      _bitFlags       = 0;
      CpuUsage        = 0;
      DiskBytesRead   = 0;
      DiskBytesWritten = 0;
      Instances       = 0;
      MemoryUsage     = 0;
      Name            = null;
      NetworkBytesRead = 0;
      NetworkBytesWritten = 0;
    }

    #endregion

    public bool Equals(GlimpseFlexEndpointProcessData other) {
      return ObjectUtility.AutoMemberEquals(this, other);
    }

    public override void Randomize(IDictionary<string, RandomizeParameter> parameters) {
      base.Randomize(parameters);
      // After random members are set, the name is dropped when the flag is clear, matching what a
      // binary round trip yields for such an object.
      if (!StoreName) {
        _name = null;
      }
    }

    #region Methods

    public bool GetFlag(Flags flag) {
      // True when the masked bit is set in the stored byte.
      return 0 < (_bitFlags & (byte)flag);
    }

    #region Aggregation Methods

    public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType,
                                  ReportAggregationHelperData helperData) {
      switch (metricType) {
        case AvailablePartitionTestReportMetricType.GffCpuUsage: {
          // CPU and memory at zero or below yield null so they are left out, e.g. 0 gives null and
          // 12.5 gives 12.5; byte counts are returned even when 0.
          return 0 < CpuUsage ? CpuUsage : null;
        }
        case AvailablePartitionTestReportMetricType.GffDiskBytesRead: {
          return DiskBytesRead;
        }
        case AvailablePartitionTestReportMetricType.GffDiskBytesWritten: {
          return DiskBytesWritten;
        }
        case AvailablePartitionTestReportMetricType.GffInstanceCount: {
          return InstancesToUse;
        }
        case AvailablePartitionTestReportMetricType.GffMemoryUsage: {
          return 0 < MemoryUsage ? MemoryUsage : null;
        }
        case AvailablePartitionTestReportMetricType.GffNetworkBytesRead: {
          return NetworkBytesRead;
        }
        case AvailablePartitionTestReportMetricType.GffNetworkBytesWritten: {
          return NetworkBytesWritten;
        }
        case AvailablePartitionTestReportMetricType.GffSeenCount: {
          // Each record counts once, so summing this value gives the number of records seen.
          return 1;
        }
      }
      // Metric types not handled here produce null rather than a value.
      return null;
    }
    
    public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType,
                                     ReportAggregationHelperData helperData) {
      bool status = true;
      switch (metricType) {
        case AvailablePartitionTestReportMetricType.GffCpuUsage: {
          // CPU and memory use a helper that checks for zero and whose result becomes the return
          // status; the plain byte and instance cases keep status true.
          status = GlimpseDetailsRecord.AggregateMeasurementWithZeroCheck(measurement, CpuUsage, helperData);
          break;
        }
        case AvailablePartitionTestReportMetricType.GffDiskBytesRead: {
          measurement.Aggregate(DiskBytesRead);
          break;
        }
        case AvailablePartitionTestReportMetricType.GffDiskBytesWritten: {
          measurement.Aggregate(DiskBytesWritten);
          break;
        }
        case AvailablePartitionTestReportMetricType.GffInstanceCount: {
          measurement.Aggregate(InstancesToUse);
          break;
        }
        case AvailablePartitionTestReportMetricType.GffMemoryUsage: {
          status = GlimpseDetailsRecord.AggregateMeasurementWithZeroCheck(measurement, MemoryUsage, helperData);
          break;
        }
        case AvailablePartitionTestReportMetricType.GffNetworkBytesRead: {
          measurement.Aggregate(NetworkBytesRead);
          break;
        }
        case AvailablePartitionTestReportMetricType.GffNetworkBytesWritten: {
          measurement.Aggregate(NetworkBytesWritten);
          break;
        }
        case AvailablePartitionTestReportMetricType.GffSeenCount: {
          // Counts this record once instead of aggregating a field value.
          measurement.IncrementCounter(1);
          break;
        }
        default: {
          // Unknown metric types report failure to the caller.
          status = false;
          break;
        }
      }
      return status;
    }

    /// <summary>
    /// Special case: If the process name is used, then simply return that, otherwise see if it needs to be treated as machine info, instead.
    /// </summary>
    public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject) {
      object dimensionKey = null;
      switch (filter.FilterType) {
        case AvailableLightCustomReportNonDateKey.GffProcessName: {
          // The stored name is used when present; otherwise the supplied delegate builds the key
          // from this object and the filter.
          dimensionKey = _name ?? delGenerateObject(this, filter);
          break;
        }
        default: {
          // Every other filter is answered by the attached machine data, or null when none is
          // attached.
          dimensionKey = MachineData?.GetDimensionKey(filter, delGenerateObject);
          break;
        }
      }
      return dimensionKey;
    }

    /// <summary>
    /// Process may have machine data to get values from, but for primary metrics, this is the object.
    /// </summary>
    public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions {
      get {
        var registered = new List<AvailableLightCustomReportNonDateKey> {
          AvailableLightCustomReportNonDateKey.GffProcessName
        };
        // An empty machine object stands in when none is attached, so machine dimensions are
        // listed either way; a new list is built on each get.
        registered.AddRange((MachineData ?? new GlimpseFlexEndpointMachineData()).RegisteredDimensions);
        return registered;
      }
    }

    public List<AvailablePartitionTestReportMetricType> RegisteredMetrics {
      get {
        // Built anew on each get; these eight types are the ones GetMetricValue and
        // AggregateMeasurement handle, so the three must stay in step.
        var metrics = new List<AvailablePartitionTestReportMetricType> {
          AvailablePartitionTestReportMetricType.GffCpuUsage,
          AvailablePartitionTestReportMetricType.GffDiskBytesRead,
          AvailablePartitionTestReportMetricType.GffDiskBytesWritten,
          AvailablePartitionTestReportMetricType.GffInstanceCount,
          AvailablePartitionTestReportMetricType.GffMemoryUsage,
          AvailablePartitionTestReportMetricType.GffNetworkBytesRead,
          AvailablePartitionTestReportMetricType.GffNetworkBytesWritten,
          AvailablePartitionTestReportMetricType.GffSeenCount
        };
        return metrics;
      }
    }

    #endregion

    public void SetFlag(Flags flag, bool add) {
      // Setting ORs the mask in; clearing ANDs with its byte complement, e.g. 0x1 with StoreName
      // cleared gives 0x0, leaving any other bits as they were.
      if (add)
        _bitFlags |= (byte)flag;
      else
        _bitFlags &= (byte)~flag;
    }

    public void StoreStrings(bool storeStrings) {
      // The name is the only string this object carries, so storing strings means storing the
      // name.
      StoreName = storeStrings;
    }

    public void PrepareForCache() {
      // Drops the name only when a hash exists and the flag is clear; the hash is kept, so
      // HasNameData turns false while NameDJB2 still identifies the name.
      if ((NameDJB2 > 0) && !StoreName)
        _name = null;
    }

    #endregion
  }
}
