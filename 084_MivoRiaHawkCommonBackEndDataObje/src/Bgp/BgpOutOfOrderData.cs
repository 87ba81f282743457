/*
 * Describes one BGP record that arrived out of order: the test, the peer, the prefix, the previous
 * and new timestamps, and whether it was an event. Serialization, equality and monitor display are
 * driven by the CPMember attributes and the auto-member base, not written field by field.
 * CompareTo sets the order used when the cache job sorts records for display.
 * BgpOutOfOrderCacheJob stores these records and expires them by TimestampPrevious.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp;

[DataContract]
[CPDataContract(AllowByteKeySerialization = false)]
public class BgpOutOfOrderData : BaseVersionedDataAutoMember,
                                 IComparable<BgpOutOfOrderData>,
                                 IEquatable<BgpOutOfOrderData>,
                                 IRandomize
{
    #region Constants

    private const string ClassName = "BgpOutOfOrderData";
    /// <summary>
    /// The serialized data stores each field under these single-letter keys, so renaming one leaves
    /// data stored under the old key unread.
    /// </summary>
    private const string JsonKeyIsEvent = "E";
    private const string JsonKeyPeerId = "P";
    private const string JsonKeyPrefix = "R";
    private const string JsonKeyTestId = "T";
    private const string JsonKeyTimestampPrevious = "X";
    private const string JsonKeyTimestampNew = "Y";
    public const byte CurrentVersionValue = 1;

    public const string RandomizeVersionKey      = ClassName + ".Version";

    #endregion Constants

    #region Properties

    [CPMember(JsonKey = JsonKeyIsEvent)] [DataMember] public bool     IsEvent            { get; set; }

    /// <summary>
    /// MonitorDisplayOverride names the static method below, which shows the peer id as a link to
    /// the peer's monitor page. The Rnd values limit random ids to 1 to 10000.
    /// </summary>
    [CPMember(JsonKey = JsonKeyPeerId, RndMinValue = 1,  RndMaxValue       = 10000, MonitorDisplayOverride = nameof(GetBgpPeerAnchorFromId))]
    [DataMember] public int    PeerId             { get; set; }
    /// <summary>
    /// Left unset by the parameterless constructor; RndMaxCount limits random values to 64.
    /// </summary>
    [CPMember(JsonKey = JsonKeyPrefix, RndMaxCount = 64)] [DataMember]   public string Prefix             { get; set; }
    
    [CPMember(JsonKey = JsonKeyTestId, RndMinValue = 1,  RndMaxValue       = 1000000, MonitorDisplayOverride = nameof(GetTestAnchorFromId))]
    [DataMember] public long   TestId             { get; set; }
    
    /// <summary>
    /// BgpOutOfOrderCacheJob expires records by this value, not by TimestampNew.
    /// </summary>
    [CPMember(JsonKey = JsonKeyTimestampPrevious, TimestampFormat = DateTimeUtility.Format.MonitorNonLive)]
    [DataMember] public DateTime TimestampPrevious { get; set; }
    [CPMember(JsonKey = JsonKeyTimestampNew,      TimestampFormat = DateTimeUtility.Format.MonitorNonLive)]
    [DataMember] public DateTime TimestampNew      { get; set; }

    public override byte CurrentVersion => CurrentVersionValue;

    public override int DictionaryCapacity => 11; // Based on JSON output (and updating code below)
    
    #endregion Properties

    #region Constructor

    public BgpOutOfOrderData() { }

    public BgpOutOfOrderData(long testId, int peerId, string prefix, DateTime timestampPrevious, DateTime timestampNew, bool isEvent)
    {
        TestId            = testId;
        PeerId            = peerId;
        Prefix            = prefix;
        TimestampPrevious = timestampPrevious;
        TimestampNew      = timestampNew;
        IsEvent           = isEvent;
    }

    public BgpOutOfOrderData(BgpOutOfOrderData copyFrom) : base(copyFrom)
    {
        TestId            = copyFrom.TestId;
        PeerId            = copyFrom.PeerId;
        Prefix            = copyFrom.Prefix;
        TimestampPrevious = copyFrom.TimestampPrevious;
        TimestampNew      = copyFrom.TimestampNew;
        IsEvent           = copyFrom.IsEvent;
    }

    #endregion Constructor

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

    /// <summary>
    /// Both anchor helpers use the feeder jobs' Instance with the null-forgiving operator, so the
    /// job must already be created when the monitor renders a record.
    /// </summary>
    public static string GetBgpPeerAnchorFromId(int value) => MonitorQuerySingleton.GetMonitorAnchor(FeederBgpPeerJob.Instance!,   value);
    public static string GetTestAnchorFromId(long value)   => MonitorQuerySingleton.GetMonitorAnchor(FeederTestJob<FeederTest>.Instance!, value);

    #region IClone implementation

    public override object Clone() => new BgpOutOfOrderData(this);

    #endregion IClone implementation

    #region IComparable implementation

    /// <summary>
    /// Orders by TestId, then PeerId, then TimestampPrevious, then TimestampNew. Prefix and IsEvent
    /// are not compared, so two records for test 5, peer 3 with equal timestamps but different
    /// prefixes return 0.
    /// </summary>
    public int CompareTo(BgpOutOfOrderData? other)
    {
        var compare = TestId.CompareTo(other!.TestId);

        if (compare == 0)
        {
            compare = PeerId.CompareTo(other.PeerId);

            if (compare == 0)
            {
                compare = TimestampPrevious.CompareTo(other.TimestampPrevious);
                
                if (compare == 0) compare = TimestampNew.CompareTo(other.TimestampNew);
            }
        }

        return compare;
    }

    #endregion IComparable implementation

    #region BaseVersionedDataAutoMember implementation

    /// <summary>
    /// Writes the base data first and then the string-keyed BSON; Read mirrors this order.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        const bool writeType = true;
        JsonObject.WriteBson(this, writer, writeType, DataFormatVersion);
    }

    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        var readType = true;
        JsonObject.ReadBson(this, reader, readType);
    }

    public override void Write(IDictionary<string, JsonObject?> writer)
        => SerializationLinker<BgpOutOfOrderData>.SerializeJson(this, writer);

    public override void Read(IDictionary<string, JsonObject?> reader)
    {
        // this cannot be passed by ref, so a local copy of the reference is handed to the
        // deserializer instead.
        var temp = this;

        SerializationLinker<BgpOutOfOrderData>.DeserializeJson(reader, ref temp);
    }

    #endregion BaseVersionedDataAutoMember implementation

    /// <summary>
    /// Compares the attributed members through ObjectUtility instead of listing each field.
    /// </summary>
    public bool Equals(BgpOutOfOrderData? other) => ObjectUtility.AutoMemberEquals(this, other);
}
