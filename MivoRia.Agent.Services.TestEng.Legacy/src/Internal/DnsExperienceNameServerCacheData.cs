/*
 * Holds one cached DNS lookup result per name server: the server name, which is also the Key, the
 * most recent lookup time in milliseconds, and the UTC time it was recorded. The record is
 * versioned through BaseVersionedData. It can be written to and read back from a binary stream,
 * cloned, and compared field by field. It can also be filled with random values through the
 * Randomize parameters and shown as an HTML table row on the monitor page.
 */
#nullable enable
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal;

internal class DnsExperienceNameServerCacheData : BaseVersionedData,
    IBinaryReaderWriter,
    ICloneable,
    IEquatable<DnsExperienceNameServerCacheData>,
    IKey,
    IRandomize
{
    public const byte CurrentVersionValue = 1;
    public const string RandomizeVersionKey = "DnsExperienceCacheData.Version";
    private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, 1);
    public const string RandomizeMostRecentLookupTimeMSecKey = "DnsExperienceCacheData.MostRecentLookupTimeMSecK";
    private static readonly RandomizeParameter RandomizeMostRecentLookupTimeMSec = new(RandomizeMostRecentLookupTimeMSecKey, 10, 999);
    public const string RandomizeNameServerKey = "DnsExperienceCacheData.NameServer";
    private static readonly RandomizeParameter RandomizeNameServer = new EnglishStringRandomizeParameter(RandomizeNameServerKey, RandomizeStringCase.Any, 12, 18);
    public const string RandomizeUtcTimestampKey = "DnsExperienceCacheData.UtcTimestamp";
    private static readonly RandomizeParameter RandomizeUtcTimestamp = new(RandomizeUtcTimestampKey, 0, 100);
    private DateTime _utcTimestamp;

    private int _mostRecentLookupTimeMSec;
    private string? _nameServer;

    /// <summary>
    /// Property reads and writes go through Interlocked so they are atomic across threads; the copy
    /// constructor, Read, Randomize and Update assign the field directly.
    /// </summary>
    public int MostRecentLookupTimeMSec { get => Interlocked.Add(ref _mostRecentLookupTimeMSec, 0); set => Interlocked.Exchange(ref _mostRecentLookupTimeMSec, value); }

    public string? NameServer
    {
        get => _nameServer;
        // Assignment is routed through ConfigParameter.SetMember with a maximum length of 255.
        set => ConfigParameter.SetMember(ref _nameServer, value, maxLength:255, propertyName: nameof(NameServer));
    }

    public DateTime UtcTimestamp
    {
        get => _utcTimestamp;
        set => _utcTimestamp = value;
    }

    public override byte CurrentVersion => CurrentVersionValue;

    /// <summary>
    /// The name server identifies the record; it is null for an instance made with the
    /// parameterless constructor whose name is never assigned.
    /// </summary>
    public object? Key => _nameServer;

    public DnsExperienceNameServerCacheData()
    {
    }

    public DnsExperienceNameServerCacheData(string? nameServer)
        : this()
    {
        NameServer = nameServer;
    }

    /// <summary>
    /// Copies the fields directly, bypassing the NameServer setter; Clone relies on this
    /// constructor.
    /// </summary>
    public DnsExperienceNameServerCacheData(DnsExperienceNameServerCacheData copyFrom)
        : base(copyFrom)
    {
        _mostRecentLookupTimeMSec = copyFrom._mostRecentLookupTimeMSec;
        _nameServer = copyFrom._nameServer;
        _utcTimestamp = copyFrom._utcTimestamp;
    }

    public static System.Collections.Generic.IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, System.Collections.Generic.IDictionary<string, RandomizeParameter>? parameters)
    {
        // Delegates to RandomizeUtility with this type's current version and its version key.
        return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, DnsExperienceNameServerCacheData.RandomizeVersionKey);
    }

    public override string ToString()
    {
        return string.Format(CultureInfo.InvariantCulture, "{0} - lookup={1}, timestamp={2}", _nameServer, _mostRecentLookupTimeMSec, _utcTimestamp.GetString());
    }

    public object Clone()
    {
        return new DnsExperienceNameServerCacheData(this);
    }

    /// <summary>
    /// Field order here is the stored layout: base data, timestamp, name server, lookup time as a
    /// four-byte Int32, then the end-of-record marker. Read must follow the same order, or every
    /// later field is misread.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        BinaryFileUtility.WriteDateTime(writer, _utcTimestamp);
        BinaryFileUtility.WriteVarString1(writer, _nameServer);
        writer.Write(_mostRecentLookupTimeMSec);
        BinaryFileUtility.WriteEndOfRecord(writer);
    }

    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        BinaryFileUtility.ReadDateTime(reader, ref _utcTimestamp);
        // Reads straight into the field, bypassing the NameServer setter and its length argument.
        BinaryFileUtility.ReadVarString1(reader, ref _nameServer);
        _mostRecentLookupTimeMSec = reader.ReadInt32();
        BinaryFileUtility.ReadEndOfRecord(reader);
    }

    /// <summary>
    /// Opens a table and writes the three column titles in the same order as the cells
    /// GetMonitorContent writes; the format argument is not used.
    /// </summary>
    public override string GetMonitorHeader(MonitorFormat format)
    {
        HtmlWriter builder = new();
        builder.Table().Tr()
            .Th("Name-Server")
            .Th("Lookup-Time<br/>(msec)")
            .Th("Timestamp (UTC)")
        .TrEnd();
        return builder.ToString();
    }
    public override string GetMonitorContent(MonitorFormat format)
    {
        HtmlWriter builder = new();
        builder.Tr()
            .Td(_nameServer)
            .Td(_mostRecentLookupTimeMSec)
            .Td(_utcTimestamp.GetString(DateTimeUtility.Format.Time))
        .TrEnd();
        return builder.ToString();
    }

    public bool Equals(DnsExperienceNameServerCacheData? other)
    {
        // Names are compared ordinally, and two null names count as equal.
        var result = base.Equals(other) &&
               _utcTimestamp.Equals(other._utcTimestamp) &&
               _mostRecentLookupTimeMSec.Equals(other._mostRecentLookupTimeMSec) &&
               string.Equals(_nameServer, other._nameServer);
        return result;
    }

    public void Randomize(System.Collections.Generic.IDictionary<string, RandomizeParameter>? parameters)
    {
        Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
        _utcTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeUtcTimestamp);
        _mostRecentLookupTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMostRecentLookupTimeMSec);
        // The name server goes through the setter, so its length rule applies to random values
        // too; the other fields are assigned directly.
        NameServer = RandomizeUtility.RandomString(parameters, RandomizeNameServer);
    }

    /// <summary>
    /// Refreshes the timestamp and the lookup time together; the name server, and with it Key,
    /// stays unchanged.
    /// </summary>
    public void Update(DateTime utcTimestamp, int lookupTimeMSec)
    {
        UtcTimestamp = utcTimestamp;
        _mostRecentLookupTimeMSec = lookupTimeMSec;
    }
}
