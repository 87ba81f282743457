#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser {
  /// <summary>
  /// The machine-wide usage an endpoint agent reports in a Glimpse Flex column (a JSON dictionary
  /// holding at least "cpu" and "mem"), with the per-process entries. Dimensions come from the
  /// flex record it belongs to.
  /// </summary>
  [Serializable]
  [CPDataContract(AllowByteKeySerialization = false)]
  [DataContract]
  public class GlimpseFlexEndpointMachineData
    : BaseVersionedDataAutoMember, IEquatable<GlimpseFlexEndpointMachineData>, IJsonReaderWriter {
    #region Constants

    public const byte CurrentVersionValue = 1;

    public const string JsonKeyProcesses = "proc";

    private const int JsonDictionaryInitialSize = 17;

    #endregion

    public GlimpseFlexEndpointMachineData() { }

    /// <summary>
    /// FlexRecord is not copied; with deepCopy the processes are copied too (pointing back to the
    /// copy), otherwise the list is shared.
    /// </summary>
    public GlimpseFlexEndpointMachineData(GlimpseFlexEndpointMachineData copyFrom, bool deepCopy) : base(copyFrom.Version) {
      CpuUsage = copyFrom.CpuUsage;
      MemoryUsage = copyFrom.MemoryUsage;
      DiskBytesRead = copyFrom.DiskBytesRead;
      DiskBytesWritten = copyFrom.DiskBytesWritten;
      NetworkBytesRead = copyFrom.NetworkBytesRead;
      NetworkBytesWritten = copyFrom.NetworkBytesWritten;
      WirelessSignalQuality = copyFrom.WirelessSignalQuality;
      if (!deepCopy || copyFrom.ListProcesses == null) {
        ListProcesses = copyFrom.ListProcesses;
      } else {
        // Each copied process points back to the new copy, not to the source.
        ListProcesses = copyFrom.ListProcesses.ConvertAll(process => new GlimpseFlexEndpointProcessData(process) { MachineData = this });
      }
    }

    #region Properties

    [CPMember(JsonKey = GlimpseFlexData.MetricKeyCpuUsage, RndMinValue = 0, RndMaxValue = 100)]
    [DataMember]
    public float CpuUsage { get; set; }

    [CPMember(JsonKey = GlimpseFlexData.MetricKeyMemoryUsage, RndMinValue = 0, RndMaxValue = 100)]
    [DataMember]
    public float MemoryUsage { get; set; }

    [CPMember(JsonKey = GlimpseFlexEndpointProcessData.JsonKeyDiskBytesRead)]
    [DataMember]
    public long DiskBytesRead { get; set; }

    [CPMember(JsonKey = GlimpseFlexEndpointProcessData.JsonKeyDiskBytesWritten)]
    [DataMember]
    public long DiskBytesWritten { get; set; }

    [CPMember(JsonKey = GlimpseFlexEndpointProcessData.JsonKeyNetworkBytesRead)]
    [DataMember]
    public long NetworkBytesRead { get; set; }

    [CPMember(JsonKey = GlimpseFlexEndpointProcessData.JsonKeyNetworkBytesWritten)]
    [DataMember]
    public long NetworkBytesWritten { get; set; }

    [CPMember(JsonKey = GlimpseFlexData.MetricKeyWirelessSignalQuality, RndMinValue = 0, RndMaxValue = 100)]
    [DataMember]
    public int? WirelessSignalQuality { get; set; }

    [CPMember(JsonKey = JsonKeyProcesses, MaxArrayItems = 255, DoEquals = false)]
    [DataMember]
    public List<GlimpseFlexEndpointProcessData> ListProcesses { get; set; }

    /// <summary>
    /// The record this data belongs to; answers the record-based dimensions. Not serialized.
    /// </summary>
    [IgnoreDataMember]
    public GlimpseFlexRecord FlexRecord { get; set; }

    public override byte CurrentVersion => CurrentVersionValue;

    /// <summary>
    /// The machine adds no dimensions of its own; they are the flex record's.
    /// </summary>
    public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => new List<AvailableLightCustomReportNonDateKey>();

    public List<AvailablePartitionTestReportMetricType> RegisteredMetrics => new List<AvailablePartitionTestReportMetricType> {
      AvailablePartitionTestReportMetricType.GffCpuUsage,
      AvailablePartitionTestReportMetricType.GffDiskBytesRead,
      AvailablePartitionTestReportMetricType.GffDiskBytesWritten,
      AvailablePartitionTestReportMetricType.GffInstanceCount,
      AvailablePartitionTestReportMetricType.GffMemoryUsage,
      AvailablePartitionTestReportMetricType.GffNetworkBytesRead,
      AvailablePartitionTestReportMetricType.GffNetworkBytesWritten,
      AvailablePartitionTestReportMetricType.GffSeenCount
    };

    #endregion

    #region Serialization

    public override void Write(BinaryWriter w) {
      base.Write(w);
      w.Write(CpuUsage);
      w.Write(MemoryUsage);
      w.Write(DiskBytesRead);
      w.Write(DiskBytesWritten);
      w.Write(NetworkBytesRead);
      w.Write(NetworkBytesWritten);
      // A null signal quality is written as -1, and Read turns any negative value into null. A
      // negative reported value therefore also comes back as null.
      w.Write(WirelessSignalQuality ?? -1);
      // A null process list is written as a count of 0.
      int count = ListProcesses?.Count ?? 0;
      w.Write(count);
      for (int i = 0; i < count; i++) {
        ListProcesses[i].Write(w);
      }
      // ReadEndOfRecord must consume this marker at the same point.
      BinaryFileUtility.WriteEndOfRecord(w);
    }

    public override void Read(BinaryReader r) {
      base.Read(r);
      CpuUsage = r.ReadSingle();
      MemoryUsage = r.ReadSingle();
      DiskBytesRead = r.ReadInt64();
      DiskBytesWritten = r.ReadInt64();
      NetworkBytesRead = r.ReadInt64();
      NetworkBytesWritten = r.ReadInt64();
      int signal = r.ReadInt32();
      WirelessSignalQuality = signal < 0 ? null : signal;
      int count = r.ReadInt32();
      // A count of 0 gives a null list, so an empty list that was written reads back as null.
      ListProcesses = 0 < count ? new List<GlimpseFlexEndpointProcessData>(count) : null;
      for (int i = 0; i < count; i++) {
        // Each process gets its back-link to this machine before its fields are read.
        var process = new GlimpseFlexEndpointProcessData { MachineData = this };
        process.Read(r);
        ListProcesses.Add(process);
      }
      BinaryFileUtility.ReadEndOfRecord(r);
    }

    public void Write(out JsonObject writer) {
      var dict = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);
      Write(dict);
      writer = new JsonObject(dict);
    }

    public override void Write(IDictionary<string, JsonObject> w) {
      SerializationLinker<GlimpseFlexEndpointMachineData>.SerializeJson(this, w, null);
    }

    public void Read(JsonObject r) {
      Read(r.DictionaryObject);
    }

    public override void Read(IDictionary<string, JsonObject> r) {
      // "this" cannot be passed by ref inside a class, hence the local copy.
      var copy = this;
      SerializationLinker<GlimpseFlexEndpointMachineData>.DeserializeJson(r, ref copy);
      // Deserialized processes are pointed back at this instance.
      ListProcesses?.ForEach(process => process.MachineData = this);
    }

    #endregion

    /// <summary>
    /// FlexRecord is left in place by Clear.
    /// </summary>
    public override void Clear() {
      CpuUsage = 0;
      MemoryUsage = 0;
      DiskBytesRead = 0;
      DiskBytesWritten = 0;
      NetworkBytesRead = 0;
      NetworkBytesWritten = 0;
      WirelessSignalQuality = null;
      ListProcesses = null;
    }

    public override object Clone() {
      return new GlimpseFlexEndpointMachineData(this, true);
    }

    public bool Equals(GlimpseFlexEndpointMachineData other) {
      return ObjectUtility.AutoMemberEquals(this, other);
    }

    public override void Randomize(IDictionary<string, RandomizeParameter> parameters) {
      base.Randomize(parameters);
      // The base randomizes the members, and the list is then dropped, so random data never has
      // processes.
      ListProcesses = null;
    }

    #region Aggregation Methods

    /// <summary>
    /// The record-based dimensions, from the flex record (the delegate when there is none).
    /// </summary>
    public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject) {
      return FlexRecord != null ? FlexRecord.GetDimensionKey(filter, delGenerateObject) : delGenerateObject(this, filter);
    }

    /// <summary>
    /// A value straight from the reported keys ("cpu", "mem", "wsq"); null for other keys.
    /// </summary>
    public double? GetMetricValueFromInsight(string metricKey) {
      switch (metricKey) {
        case GlimpseFlexData.MetricKeyCpuUsage:
          return CpuUsage;
        case GlimpseFlexData.MetricKeyMemoryUsage:
          return MemoryUsage;
        case GlimpseFlexData.MetricKeyWirelessSignalQuality:
          return WirelessSignalQuality;
        default:
          return null;
      }
    }

    /// <summary>
    /// Zero CPU or memory usage counts as no value, as for the processes.
    /// </summary>
    public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData) {
      switch (metricType) {
        case AvailablePartitionTestReportMetricType.GffCpuUsage:
          // Zero CPU gives null, so the machine adds nothing to the CPU metric.
          return 0 < CpuUsage ? CpuUsage : null;
        case AvailablePartitionTestReportMetricType.GffDiskBytesRead:
          return DiskBytesRead;
        case AvailablePartitionTestReportMetricType.GffDiskBytesWritten:
          return DiskBytesWritten;
        case AvailablePartitionTestReportMetricType.GffInstanceCount:
          // With no list the count is 0, which is a value rather than null, so it is still
          // aggregated.
          return ListProcesses?.Count ?? 0;
        case AvailablePartitionTestReportMetricType.GffMemoryUsage:
          return 0 < MemoryUsage ? MemoryUsage : null;
        case AvailablePartitionTestReportMetricType.GffNetworkBytesRead:
          return NetworkBytesRead;
        case AvailablePartitionTestReportMetricType.GffNetworkBytesWritten:
          return NetworkBytesWritten;
        case AvailablePartitionTestReportMetricType.GffSeenCount:
          // Each machine record counts once.
          return 1;
        default:
          return null;
      }
    }

    public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData) {
      switch (metricType) {
        case AvailablePartitionTestReportMetricType.GffCpuUsage:
          return GlimpseDetailsRecord.AggregateMeasurementWithZeroCheck(measurement, CpuUsage, helperData);
        case AvailablePartitionTestReportMetricType.GffMemoryUsage:
          return GlimpseDetailsRecord.AggregateMeasurementWithZeroCheck(measurement, MemoryUsage, helperData);
        case AvailablePartitionTestReportMetricType.GffSeenCount:
          // The counter is incremented by one instead of 1 being aggregated as a value.
          measurement.IncrementCounter(1);
          return true;
        default:
          // The return value tells whether anything was aggregated; it is false for metrics
          // without a value.
          double? value = GetMetricValue(metricType, helperData);
          if (value.HasValue) {
            measurement.Aggregate(value.Value);
          }
          return value.HasValue;
      }
    }

    /// <summary>
    /// Drops the link to the record before the data is cached.
    /// </summary>
    public void PrepareForCache() {
      // After this, GetDimensionKey falls back to the delegate.
      FlexRecord = null;
    }

    #endregion
  }
}
