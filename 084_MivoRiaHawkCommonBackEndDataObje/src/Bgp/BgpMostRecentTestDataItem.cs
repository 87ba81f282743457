/*
 * Holds the most recent BgpDataItem recorded for a test, together with the UTC time it was
 * recorded and a per-second event counter, keyed by the item's (testId, groupKey) pair. The binary
 * Read/Write pair handles the versioned base data first, then hands off to JsonObject byte-BSON,
 * which uses the byte-keyed dictionary Read/Write with keys 1 to 3. Assigning through Item, the
 * copy constructor or the timestamp constructor stores a copy of the given item, so callers do not
 * share it. The monitor methods build an HTML table whose header cells and content cells must stay
 * in the same order. Randomize picks a version and fills the counter only for versions above 1.
 */
#nullable enable
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp;

/// <summary>
/// Manage the most-recent 'BgpData' for a given 'Test'.
/// </summary>
public class BgpMostRecentTestDataItem : BaseVersionedData,
                                         ICloneable,
                                         IEquatable<BgpMostRecentTestDataItem>,
                                         IJsonReaderWriterByteDictionary,
                                         IKey,
                                         IRandomize
{
    #region Structures

    public const              string  ClassName                                      = "BgpMostRecentTestDataItem";
    /// <summary>
    /// Randomize generates the counter only when the chosen version is greater than 1, so raising
    /// this value changes which fields random objects get.
    /// </summary>
    public const              byte    CurrentVersionValue                            = 2;
    public const              string  RandomizeVersionKey                            = "BgpMostRecentTestDataItem.Version";
    public const              string  RandomizeCountEventsPerMostRecentTimestampSecondKey = "BgpMostRecentTestDataItem.CountEventsPerMostRecentTimestampSecond";
    public const              string  RandomizeTimestampUtcKey                        = "BgpMostRecentTestDataItem.TimestampUtc";
    /// <summary>
    /// These byte keys name the fields in the byte-keyed dictionary. Read and Write look fields up
    /// by the same numbers, so renumbering one leaves previously written data unfound, and the
    /// field falls back to its default.
    /// </summary>
    private const             byte    ByteKeyTimestampUtc                            = 1;
    private const             byte    ByteKeyItem                                   = 2;
    private const             byte    ByteKeyCountEventsPerMostRecentTimestampSecond     = 3;
                              
    private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, CurrentVersionValue);

    /// <summary>
    /// The bounds are given as long, but the result is stored in a byte property.
    /// </summary>
    private static readonly RandomizeParameter RandomizeCountEventsPerMostRecentTimestampSecond = new(RandomizeCountEventsPerMostRecentTimestampSecondKey, 0L, 10L);
    private static readonly RandomizeParameter RandomizeTimestampUtc  = new(RandomizeTimestampUtcKey,  0,  100);

    #endregion Structures

    #region Properties

    /// <summary>
    /// Stored as a byte, so it can only hold 0 to 255.
    /// </summary>
    public byte CountEventsPerMostRecentTimestampSecond { get; set; }

    public BgpDataItem Item
    {
        // Creates an empty item on first read, so Item never returns null even when nothing was
        // set or deserialized.
        get => _item ?? (_item = new());
        // Goes through Update: a null value is ignored and the existing item kept, while any other
        // value is copied.
        set => Update(value);
    }

    /// <summary>
    /// Reading the key can create an empty Item as a side effect, through the lazy getter.
    /// </summary>
    public (int testId, string groupKey) KeyObject => Item.KeyObject;

    public DateTime TimestampUtc
    {
        get => _timestampUtc;
        set => _timestampUtc = value;
    }

    #endregion Properties

    #region Fields

    private       BgpDataItem? _item;
    private       DateTime _timestampUtc;

    #endregion Fields

    #region BaseVersionedDataAutoMember implementation

    public override byte CurrentVersion => CurrentVersionValue;

    public override int DictionaryCapacity => 7; // Based on JSON output (and updating code below)

    #endregion BaseVersionedDataAutoMember implementation

    #region IKey implementation

    /// <summary>
    /// The key of this object (see 'KeyObject').
    /// </summary>
    public object Key => KeyObject;

    #endregion IKey implementation

    #region Constructors

    public BgpMostRecentTestDataItem() { }

    /// <summary>
    /// Copies the item through Update so the clone does not share it. If the source never created
    /// an item, the clone keeps null and creates its own empty one when first read.
    /// </summary>
    public BgpMostRecentTestDataItem(BgpMostRecentTestDataItem copyFrom) : base(copyFrom)
    {
        _timestampUtc = copyFrom._timestampUtc;
        CountEventsPerMostRecentTimestampSecond = copyFrom.CountEventsPerMostRecentTimestampSecond;
        Update(copyFrom._item); // Make a copy
    }

    public BgpMostRecentTestDataItem(DateTime timestampUtc, BgpDataItem item)
    {
        _timestampUtc = timestampUtc;
        Update(item);
    }

    #endregion Constructors

    /// <summary>
    /// Fill in missing randomization parameters.
    /// </summary>
    /// <param name="version"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

    public object Clone() => new BgpMostRecentTestDataItem(this);

    /// <summary>
    /// The base data is written before the BSON payload, and Read consumes them in the same order.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        const bool writeType = true;
        JsonObject.WriteByteBson(this, writer, writeType, DataFormatVersion);
    }

    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        var readType = true;
        JsonObject.ReadByteBson(this, reader, readType);
    }

    /// <summary>
    /// A missing key yields its default: DateTime default, null item, and zero counter. A null item
    /// is later replaced by an empty one through the Item getter.
    /// </summary>
    public void Read(IDictionary<byte, JsonObject> reader)
    {
        var des = new JsonByteDeserializer(reader);

        _timestampUtc = des.GetDateTime(ByteKeyTimestampUtc, default);
        _item = des.GetObject<BgpDataItem>(ByteKeyItem, null);

        CountEventsPerMostRecentTimestampSecond = des.GetByte(ByteKeyCountEventsPerMostRecentTimestampSecond, 0);
    }

    public void Write(IDictionary<byte, JsonObject> writer)
    {
        var ser = new JsonSerializationByteBuilder(writer);

        // The timestamp and counter are left out when they equal their defaults. The item is
        // always written, and it is read through Item, so an empty item is created and written
        // when none exists.
        ser.AddEntry(ByteKeyTimestampUtc, _timestampUtc, default(DateTime)).
            AddEntryForce(ByteKeyItem, Item).
            AddEntry(ByteKeyCountEventsPerMostRecentTimestampSecond, CountEventsPerMostRecentTimestampSecond, 0);
    }

    #region IQueryMonitor implementation

    /// <summary>
    /// Get the monitor header.
    /// </summary>
    /// <param name="format"></param>
    /// <returns></returns>
    public override string GetMonitorHeader(MonitorFormat format)
    {
        // Opens the table and the header row. GetMonitorContent supplies only the row that follows
        // it.
        var wh = new HtmlWriter();
            
        wh.Table().
            Tr().
            Append(GetMonitorHeaderCells(format)).
            TrEnd();

        return wh.ToString();
    }

    /// <summary>
    /// Get the monitor header cells.
    /// </summary>
    /// <param name="format"></param>
    /// <returns></returns>
    public string GetMonitorHeaderCells(MonitorFormat format)
    {
        var wh = new HtmlWriter();

        // The order here (timestamp, live flag, item cells, count) must match
        // GetMonitorContentCells, or the columns will not line up.
        wh.
            Th("Timestamp (UTC)").
            Th("Is<br/>Live?").
            Append(Item.GetMonitorHeaderCells(format)).
            Th("Count-Events<br/>Most-Recent-Timestamp-Second");

        return wh.ToString();
    }

    /// <summary>
    /// Generate a monitoring string for this 'BgpMostRecentTestDataItem' object.
    /// </summary>
    /// <param name="format"></param>
    /// <returns></returns>
    public override string GetMonitorContent(MonitorFormat format)
    {
        var wh = new HtmlWriter();

        wh.Tr().
            Append(GetMonitorContentCells(format)).
            TrEnd();

        return wh.ToString();
    }

    /// <summary>
    /// Get the monitor content cells.
    /// </summary>
    /// <param name="format"></param>
    /// <param name="isLiveRecord"></param>
    /// <returns></returns>
    public string GetMonitorContentCells(MonitorFormat format, bool isLiveRecord = false)
    {
        var wh = new HtmlWriter();

        wh.
            Td(DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.FileSystem)).
            Td(isLiveRecord).
            Append(Item.GetMonitorContentCells(format)).
            Td(CountEventsPerMostRecentTimestampSecond);
        return wh.ToString();
    }

    #endregion IQueryMonitor implementation

    #region IEquatable implementation

    /// <summary>
    /// Compares the base data, timestamp, full item and counter. EqualsLight below compares only
    /// the item.
    /// </summary>
    public bool Equals(BgpMostRecentTestDataItem? other) =>
        base.Equals(other) &&
        _timestampUtc.Equals(other!._timestampUtc) &&
        Item.Equals(other.Item) &&
        CountEventsPerMostRecentTimestampSecond.Equals(other.CountEventsPerMostRecentTimestampSecond);

    #endregion IEquatable implementation

    /// <summary>
    /// Do a LIGHT EQUALS -- only compare 'Item' -- ignoring the timestamp and count.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool EqualsLight(BgpMostRecentTestDataItem other) => Item.EqualsLight(other.Item);

    /// <summary>
    /// The counter is reset first so that a version-1 result keeps it at 0. For example, version 1
    /// gives count 0, while version 2 gives a random byte in the 0 to 10 range.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

        // Default counters for certain items
        CountEventsPerMostRecentTimestampSecond = 0;

        _timestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampUtc);
        _item = RandomizeUtility.RandomizeObject<BgpDataItem>(parameters);

        var v = Version;

        if (1 < v)
        {
            CountEventsPerMostRecentTimestampSecond = RandomizeUtility.RandomByte(parameters, RandomizeCountEventsPerMostRecentTimestampSecond);
        }
    }

    #region Methods

    /// <summary>
    /// A null argument leaves the current item unchanged; otherwise a new BgpDataItem copied from
    /// the argument replaces it.
    /// </summary>
    public void Update(BgpDataItem? item)
    {
        if (item != null)
        {
            _item = new(item);
        }
    }

    #endregion Methods
}
