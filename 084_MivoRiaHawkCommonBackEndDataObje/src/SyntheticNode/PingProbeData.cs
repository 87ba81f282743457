/*
 * Holds one ping probe result (index, round-trip time, DSCP and ECN, MPLS text with a 64-bit hash,
 * unreachable code, TCP flags and three packed QUIC counters) and converts it to and from
 * versioned binary, JSON and XML forms. The binary layout depends on Version: newer versions widen
 * Index or add fields after the older ones, and Read and Write must walk the same order, so they
 * have to change together. DSCP and ECN travel as one type-of-service byte in binary but as
 * separate values in JSON and XML. The MPLS hash and the IsReadFromBinary flag decide whether
 * Equals compares MPLS by hash or by text, and PrepareForCache and ForceMplsSerialization change
 * that pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

#region PingProbeData
/// <summary>
/// Versioned data object for one probe reply; CurrentVersion is 6, and every version-dependent
/// branch in Read, Write, Equals and Randomize compares against the instance's Version, not this
/// constant.
/// </summary>
[CPDataContract((ushort)CommonDataObjects.PingProbeData)]
[DataContract]
public class PingProbeData : BaseVersionedDataAutoMember, IEquatable<PingProbeData>
{
    #region Data Members
    /// <summary>
    /// Version 6 differs from 5 only in dropping the placeholder nullable byte that version 5
    /// records carry between the TCP flags and the QUIC counters.
    /// </summary>
    public const byte CurrentVersionValue = 6;
    public const string ClassName = "PingProbeData";

    /// <summary>
    /// Each field has a full JSON key and an abbreviated one; the full names also serve as the XML
    /// element names, and the abbreviated ones are used only through WriteWithKeyCasing and
    /// ReadWithKeyCasing.
    /// </summary>
    private const string JsonKeyDestinationUnreachableCode = "Code";
    private const string JsonKeyDestinationUnreachableCodeAbbr = "C";
    private const string JsonKeyDscp = "Dscp";
    private const string JsonKeyDscpAbbr = "D";
    private const string JsonKeyEcn = "Ecn";
    private const string JsonKeyEcnAbbr = "E";
    private const string JsonKeyIndex = "Index";
    private const string JsonKeyIndexAbbr = "I";
    private const string JsonKeyMpls = "Mpls";
    private const string JsonKeyMplsAbbr = "M";
    private const string JsonKeyQuicEct0Count = "QuicEct0";
    private const string JsonKeyQuicEct0CountAbbr = "QE0";
    private const string JsonKeyQuicEct1Count = "QuicEct1";
    private const string JsonKeyQuicEct1CountAbbr = "QE1";
    private const string JsonKeyQuicEcnCeCount = "QuicEcnCe";
    private const string JsonKeyQuicEcnCeCountAbbr = "QEC";
    private const string JsonKeyRoundTripTime = "Rtt";
    private const string JsonKeyRoundTripTimeAbbr = "R";
    private const string JsonKeyTcpFlags = "Tcp";
    private const string JsonKeyTcpFlagsAbbr = "T";

    /// <summary>
    /// Member keys for the CPMember attributes; no key is defined with the value 8.
    /// </summary>
    private const byte ByteKeyDscp = 1;
    private const byte ByteKeyIndex = 2;
    private const byte ByteKeyMpls = 3;
    private const byte ByteKeyRoundTripTime = 4;
    private const byte ByteKeyDestinationUnreachableCode = 5;
    private const byte ByteKeyEcn = 6;
    private const byte ByteKeyTcpFlags = 7;
    private const byte ByteKeyQuicEct0Count = 9;
    private const byte ByteKeyQuicEct1Count = 10;
    private const byte ByteKeyQuicEcnCeCount = 11;

    /// <summary>
    /// The three QUIC counters share _quicCounters as separate bytes: ECT(0) in bits 0-7, ECT(1) in
    /// bits 8-15 and CE in bits 16-23.
    /// </summary>
    private const uint QuicEct0CountMask = 0x000000FF;
    private const uint QuicEct1CountMask = 0x0000FF00;
    private const uint QuicEcnCeCountMask = 0x00FF0000;

    /// <summary>
    /// Set through the Mpls property so MplsHashDJB2 follows the text; binary Read, the copy
    /// constructor and PrepareForCache write it directly and leave the hash alone.
    /// </summary>
    private string _mpls;
    /// <summary>
    /// Packed storage behind the three QUIC count properties; a value of 0 makes all three read as
    /// null.
    /// </summary>
    private uint _quicCounters;
    #endregion // Data Members

    #region Members
    /// <summary>
    /// Gets or sets the DSCP
    /// </summary>
    /// <remarks>
    /// DSCP is in ip.TOS upper 6 bits. This may be null on remote systems that do not support it
    /// </remarks>
    [CPMember((byte)ByteKeyDscp, JsonKey = JsonKeyDscpAbbr, RndHasValuePercentage = 50, RndMinValue = 0, RndMaxValue = 56)]
    [DataMember]
    public byte? Dscp { get; set; }

    /// <summary>
    /// Gets or sets the ECN
    /// </summary>
    /// <remarks>
    /// ECN is in ip.TOS lower 2 bits. This may be null on remote systems that do not support it
    /// This is available from version 3 and included in the TOS variable
    /// </remarks>
    [CPMember((byte)ByteKeyEcn, Version = 3, JsonKey = JsonKeyEcnAbbr, RndHasValuePercentage = 50, RndMinValue = 0, RndMaxValue = 3)]
    [DataMember]
    public byte? Ecn { get; set; }

    /// <summary>
    /// Null ECN stays null; any other value is cast to the enum as-is, with no range check here.
    /// </summary>
    public AvailableIpEcn? IpEcn => Ecn == null ? null : (AvailableIpEcn)Ecn;

    /// <summary>
    /// Gets or sets the index.
    /// </summary>
    [CPMember((byte)ByteKeyIndex, JsonKey = JsonKeyIndexAbbr, Min = 0)]
    [DataMember]
    public short Index { get; set; }

    /// <summary>
    /// Used by the XML writer to omit the code when it equals the default that XML Read leaves
    /// after Clear.
    /// </summary>
    private bool IsDestinationUnreachableCodeSuccess => DestinationUnreachableCode == AvailablePingProbeDestinationUnreachableCode.Success;

    /// <summary>
    /// True only after the binary Read; every JSON and XML read sets it false, and Clone does not
    /// copy it. Equals uses only this instance's flag, so a.Equals(b) and b.Equals(a) can compare
    /// different fields.
    /// </summary>
    private bool IsReadFromBinary { get; set; }

    /// <summary>
    /// Gets or sets the MPLS.
    /// </summary>
    [CPMember((byte)ByteKeyMpls, JsonKey = JsonKeyMplsAbbr, RndHasValuePercentage = 50)]
    [DataMember]
    public string Mpls
    {
        get { return _mpls; }
        set
        {
            // The property's value goes through ConfigParameter.SetMember before the hash is
            // taken, so the hash is always computed from the stored text.
            ConfigParameter.SetMember(ref _mpls, value, byte.MaxValue, "PingProbeData.Mpls");
            MplsHashDJB2 = HashUtility.DJB2_64(_mpls);
        }
    }

    /// <summary>
    /// Mpls hash used for serialization
    /// </summary>
    public ulong MplsHashDJB2 { get; private set; }

    /// <summary>
    /// Gets or sets the quic ECT(0) count.
    /// </summary>
    [CPMember((byte)ByteKeyQuicEct0Count, Version = 5, JsonKey = JsonKeyQuicEct0CountAbbr, RndMinValue = 0, RndMaxValue = 255)]
    [DataMember]
    public byte? QuicEct0Count
    {
        get
        {
            // Any nonzero packed value makes all three getters return numbers; for example with
            // ECT(1)=2 and the rest unset, ECT(0) reads as 0, not null.
            return _quicCounters > 0 ? (byte?)(_quicCounters & QuicEct0CountMask) : null;
        }
        set
        {
            // Null is stored as 0, so setting one count to null only clears its own byte; the
            // other two counts are kept.
            _quicCounters = (_quicCounters & ~QuicEct0CountMask) | (uint)(value ?? 0);
        }
    }

    /// <summary>
    /// Gets or sets the quic ECT(1) count.
    /// </summary>
    [CPMember((byte)ByteKeyQuicEct1Count, Version = 5, JsonKey = JsonKeyQuicEct1CountAbbr, RndMinValue = 0, RndMaxValue = 255)]
    [DataMember]
    public byte? QuicEct1Count
    {
        get
        {
            // Example: _quicCounters 0x0205 gives (0x0205 & 0xFF00) >> 8 = 2.
            return _quicCounters > 0 ? (byte?)((_quicCounters & QuicEct1CountMask) >> 8) : null;
        }
        set
        {
            // The shift binds tighter than the OR, so the new byte is moved into bits 8-15 before
            // being merged with the other lanes.
            _quicCounters = (_quicCounters & ~QuicEct1CountMask) | (uint)(value ?? 0) << 8;
        }
    }

    /// <summary>
    /// Gets or sets the quic ECN CE count.
    /// </summary>
    [CPMember((byte)ByteKeyQuicEcnCeCount, Version = 5, JsonKey = JsonKeyQuicEcnCeCountAbbr, RndMinValue = 0, RndMaxValue = 255)]
    [DataMember]
    public byte? QuicEcnCeCount
    {
        get
        {
            // Example: _quicCounters 0x030000 gives (0x030000 & 0xFF0000) >> 16 = 3.
            return _quicCounters > 0 ? (byte?)((_quicCounters & QuicEcnCeCountMask) >> 16) : null;
        }
        set
        {
            _quicCounters = (_quicCounters & ~QuicEcnCeCountMask) | (uint)(value ?? 0) << 16;
        }
    }

    /// <summary>
    /// Gets or sets the round trip time msec.
    /// </summary>
    [CPMember((byte)ByteKeyRoundTripTime, JsonKey = JsonKeyRoundTripTimeAbbr, RndMinValue = 0, RndMaxValue = 3_000)]
    [DataMember]
    public ushort RoundTripTimeMSec { get; set; }

    /// <summary>
    /// Gets or sets the tcp flags.
    /// </summary>
    [CPMember((byte)ByteKeyTcpFlags, Version = 5, JsonKey = JsonKeyTcpFlagsAbbr, RndMinValue = 0, RndMaxValue = 511)]
    [DataMember]
    public ushort TcpFlagValue { get; set; }

    /// <summary>
    /// Raw TcpFlagValue reinterpreted as flags; no bits are masked out.
    /// </summary>
    public AvailableEcnTcpFlags TcpFlags => (AvailableEcnTcpFlags)TcpFlagValue;

    /// <summary>
    /// From version 3 the byte is DSCP in the upper six bits and ECN in the lower two, with a
    /// missing half taken as 0; for example Dscp 46 and Ecn 1 give 46 &lt;&lt; 2 + 1 = 185. Before
    /// version 3, or when both are null, Dscp is sent unchanged and Ecn is lost.
    /// </summary>
    private byte? TypeOfService => Version > 2 && (Dscp != null || Ecn != null) ? (byte?)(((Dscp ?? 0) << 2) + (Ecn ?? 0)) : Dscp;

    public override byte CurrentVersion => CurrentVersionValue;

    #endregion // Members

    [CPMember((byte)ByteKeyDestinationUnreachableCode, JsonKey = JsonKeyDestinationUnreachableCodeAbbr, RndMinValue = 0, RndMaxValue = 255)]
    [DataMember]
    public AvailablePingProbeDestinationUnreachableCode DestinationUnreachableCode { get; set; } = AvailablePingProbeDestinationUnreachableCode.Success;

    #region Constructors
    public PingProbeData()
    {
    }

    /// <summary>
    /// Copies every serialized field, including the raw QUIC bits, but not IsReadFromBinary, so a
    /// clone of a binary-read object compares MPLS by text in Equals.
    /// </summary>
    public PingProbeData(PingProbeData copyFrom)
    {
        Version = copyFrom.Version;
        Index = copyFrom.Index;
        RoundTripTimeMSec = copyFrom.RoundTripTimeMSec;
        Dscp = copyFrom.Dscp;
        Ecn = copyFrom.Ecn;
        // The text and its hash are copied as stored, so a hash read from binary or forced to 0
        // is kept by the copy.
        _mpls = copyFrom._mpls;
        MplsHashDJB2 = copyFrom.MplsHashDJB2;
        DestinationUnreachableCode = copyFrom.DestinationUnreachableCode;
        _quicCounters = copyFrom._quicCounters;
        TcpFlagValue = copyFrom.TcpFlagValue;
    }

    /// <summary>
    /// Goes through the property setters, so the MPLS hash is computed here; TCP flags and QUIC
    /// counters stay 0 and Version keeps its base default.
    /// </summary>
    public PingProbeData(short index, ushort roundTripTimeMSec, byte? dscp, string mpls, AvailablePingProbeDestinationUnreachableCode code = AvailablePingProbeDestinationUnreachableCode.Success, byte? ecn = null)
    {
        Index = index;
        RoundTripTimeMSec = roundTripTimeMSec;
        Dscp = dscp;
        Ecn = ecn;
        Mpls = mpls;
        DestinationUnreachableCode = code;
    }
    #endregion // Constructors

    #region Public Support
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
        // Delegates to RandomizeUtility, passing this class's current version and its own version
        // parameter name.
        return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, "PingProbeData.Version");
    }

    public override void Clear()
    {
        base.Clear();
        // Restores the same default as the property initializer, which the XML reader relies on
        // for a missing code node.
        DestinationUnreachableCode = AvailablePingProbeDestinationUnreachableCode.Success;
    }

    public override object Clone()
    {
        return new PingProbeData(this);
    }

    public bool Equals(PingProbeData other)
    {
        // Fields are compared in the order below, and the MPLS checks depend on how this instance
        // was filled.
        var v = Version;
        return
            (!IsReadFromBinary || base.Equals(other)) &&
            Index.Equals(other.Index) &&
            (v == 1 || DestinationUnreachableCode.Equals(other.DestinationUnreachableCode)) &&
            RoundTripTimeMSec.Equals(other.RoundTripTimeMSec) &&
            Dscp.Equals(other.Dscp) &&
            Ecn.Equals(other.Ecn) &&
            (!IsReadFromBinary || MplsHashDJB2.Equals(other.MplsHashDJB2)) &&
            ((IsReadFromBinary && 0UL != MplsHashDJB2) || string.Equals(_mpls, other._mpls)) &&
            _quicCounters.Equals(other._quicCounters) &&
            TcpFlagValue.Equals(other.TcpFlagValue);
    }

    /// <summary>
    /// After the attribute-driven base randomization, values are pulled back into what the binary
    /// format can return, so a randomized object can survive a write and read and still compare
    /// equal.
    /// </summary>
    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        base.Randomize(parameters);
        var v = Version;
        if (v > 1)
        {
            // Codes from 16 upward are reset to Success except FilterHost.
            if (16 <= (byte)DestinationUnreachableCode)
            {
                if (DestinationUnreachableCode != AvailablePingProbeDestinationUnreachableCode.FilterHost)
                {
                    DestinationUnreachableCode = AvailablePingProbeDestinationUnreachableCode.Success; // only support 0-15,254
                }
            }
            // From version 3 the binary reader splits any non-null type-of-service byte into both
            // Dscp and Ecn, so a lone half is filled with 0 here; for example Dscp 10 with Ecn
            // null writes 40 and reads back as Dscp 10, Ecn 0.
            if (2 < v)
            {
                if (Ecn != null)
                {
                    Dscp ??= 0;
                }
                else if (Dscp != null)
                {
                    Ecn = 0;
                }
            }
        }
        else
        {
            // Version 1 records have no code byte, and the binary reader gives them Success.
            DestinationUnreachableCode = AvailablePingProbeDestinationUnreachableCode.Success;
        }
    }

    public override void Read(BinaryReader r)
    {
        // Set before anything else so Equals switches to hash-based MPLS comparison for this
        // object.
        IsReadFromBinary = true;
        base.Read(r);
        var v = Version;
        // From version 4 Index is two bytes; older records store one byte, so they can only return
        // 0 to 255.
        if (3 < v)
        {
            Index = r.ReadInt16();
        }
        else
        {
            Index = r.ReadByte();
        }
        RoundTripTimeMSec = r.ReadUInt16();
        // Before version 3 this byte is the DSCP itself; from version 3 it is split further down.
        BinaryFileUtility.ReadNullable(r, out byte? typeOfService);
        Dscp = typeOfService;
        // The stored hash is taken from the stream rather than recomputed, and the text is read
        // straight into the field so the setter cannot overwrite that hash.
        MplsHashDJB2 = r.ReadUInt64();
        BinaryFileUtility.ReadVarString1(r, ref _mpls);
        // Defaults for versions that lack these fields, set before the version checks overwrite
        // them.
        DestinationUnreachableCode = AvailablePingProbeDestinationUnreachableCode.Success;
        Ecn = null;
        if (1 < v)
        {
            DestinationUnreachableCode = (AvailablePingProbeDestinationUnreachableCode)r.ReadByte();
            if (2 < v)
            {
                if (typeOfService != null)
                {
                    // Example: 185 becomes Ecn 185 & 3 = 1 and Dscp 185 >> 2 = 46.
                    ConvertTypeOfServiceToDscpEcn((byte)typeOfService);
                }
                if (4 < v)
                {
                    TcpFlagValue = r.ReadUInt16();
                    // Version 5 records hold a nullable byte here that is read and discarded.
                    if (6 > v)
                    {
                        BinaryFileUtility.ReadNullable(r, out byte? _);
                    }
                    _quicCounters = r.ReadUInt32();
                }
            }
        }
    }

    public override void Read(IDictionary<string, JsonObject> r)
    {
        // Uses the full key names; the casing flag does not affect them because GetJsonKey is
        // called only for abbreviated keys.
        ReadPrivate(r, true, false);
    }

    public override void ReadWithKeyCasing(IDictionary<string, JsonObject> r, bool upperCase)
    {
        ReadPrivate(r, upperCase, true);
    }

    private void ReadPrivate(IDictionary<string, JsonObject> r, bool upperCase, bool useAbbreviationKeys)
    {
        if (r == null)
        {
            // A null dictionary only resets the object.
            Clear();
            IsReadFromBinary = false;
        }
        else
        {
            IsReadFromBinary = false;
            // The current version is passed along with the base fields, which are read before this
            // class's members.
            base.ReadWithKeyCasing(r, upperCase, CurrentVersionValue);
            var deser = new JsonDeserializer(r);
            // Missing keys give defaults: 0 for Index, round-trip time and TCP flags, Success for
            // the code, and null for the nullable values.
            Index = deser.GetShort(useAbbreviationKeys ? GetJsonKey(JsonKeyIndexAbbr, upperCase) : JsonKeyIndex, 0);
            RoundTripTimeMSec = deser.GetUShort(useAbbreviationKeys ? GetJsonKey(JsonKeyRoundTripTimeAbbr, upperCase) : JsonKeyRoundTripTime, 0);
            Dscp = deser.GetByteNullable(useAbbreviationKeys ? GetJsonKey(JsonKeyDscpAbbr, upperCase) : JsonKeyDscp);
            Ecn = deser.GetByteNullable(useAbbreviationKeys ? GetJsonKey(JsonKeyEcnAbbr, upperCase) : JsonKeyEcn);
            // Assigned through the property so the hash is recomputed from the JSON text.
            Mpls = deser.GetString(useAbbreviationKeys ? GetJsonKey(JsonKeyMplsAbbr, upperCase) : JsonKeyMpls);
            DestinationUnreachableCode = (AvailablePingProbeDestinationUnreachableCode)deser.GetByte(useAbbreviationKeys ? GetJsonKey(JsonKeyDestinationUnreachableCodeAbbr, upperCase) : JsonKeyDestinationUnreachableCode, (byte)AvailablePingProbeDestinationUnreachableCode.Success);
            // Missing QUIC keys store 0 in their byte; when all three are missing the counts read
            // back as null.
            QuicEct0Count = deser.GetByteNullable(useAbbreviationKeys ? GetJsonKey(JsonKeyQuicEct0CountAbbr, upperCase) : JsonKeyQuicEct0Count);
            QuicEct1Count = deser.GetByteNullable(useAbbreviationKeys ? GetJsonKey(JsonKeyQuicEct1CountAbbr, upperCase) : JsonKeyQuicEct1Count);
            QuicEcnCeCount = deser.GetByteNullable(useAbbreviationKeys ? GetJsonKey(JsonKeyQuicEcnCeCountAbbr, upperCase) : JsonKeyQuicEcnCeCount);
            TcpFlagValue = deser.GetUShort(useAbbreviationKeys ? GetJsonKey(JsonKeyTcpFlagsAbbr, upperCase) : JsonKeyTcpFlags, 0);
        }
    }

    /// <summary>
    /// Allow reading from a generic source
    /// </summary>
    public void Read(JsonObject r)
    {
        // A non-dictionary value leaves the object in its cleared state.
        Clear();
        IsReadFromBinary = false;
        if (r.IsDictionary)
        {
            Read(r.DictionaryObject);
        }
    }

    public override void Read(XmlNode parent)
    {
        // Clear runs first so any element missing below keeps its cleared value instead of a
        // previous one.
        Clear();
        IsReadFromBinary = false;
        base.Read(parent);
        // XML element names are the full JSON key names.
        var n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyIndex);
        if (n != null)
        {
            Index = XmlUtility.GetXmlNodeShort(n);
        }
        n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyRoundTripTime);
        if (n != null)
        {
            RoundTripTimeMSec = XmlUtility.GetXmlNodeUShort(n);
        }
        n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyDscp);
        if (n != null)
        {
            Dscp = XmlUtility.GetXmlNodeByte(n);
        }
        n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyEcn);
        if (n != null)
        {
            Ecn = XmlUtility.GetXmlNodeByte(n);
        }
        n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyMpls);
        if (n != null)
        {
            Mpls = (string)XmlUtility.GetXmlNodeString(n);
        }
        n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyDestinationUnreachableCode);
        if (n != null)
        {
            DestinationUnreachableCode = (AvailablePingProbeDestinationUnreachableCode)XmlUtility.GetXmlNodeByte(n);
        }
        n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyQuicEct0Count);
        if (n != null)
        {
            QuicEct0Count = XmlUtility.GetXmlNodeByte(n);
        }
        n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyQuicEct1Count);
        if (n != null)
        {
            QuicEct1Count = XmlUtility.GetXmlNodeByte(n);
        }
        n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyQuicEcnCeCount);
        if (n != null)
        {
            QuicEcnCeCount = XmlUtility.GetXmlNodeByte(n);
        }
        n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTcpFlags);
        if (n != null)
        {
            TcpFlagValue = XmlUtility.GetXmlNodeUShort(n);
        }
    }

    /// <summary>
    /// Mirrors the binary Read field by field; any change in one must be made in the other.
    /// </summary>
    public override void Write(BinaryWriter w)
    {
        base.Write(w);
        if (3 < Version)
        {
            w.Write((short)Index);
        }
        else
        {
            // Version 3 and older store Index in one byte, so only values 0 to 255 come back
            // unchanged.
            w.Write((byte)Index);
        }
        w.Write(RoundTripTimeMSec);
        BinaryFileUtility.WriteNullable(w, TypeOfService);
        // The hash is written ahead of the text; after PrepareForCache the text is null while the
        // hash stays.
        w.Write(MplsHashDJB2);
        BinaryFileUtility.WriteVarString1(w, _mpls);
        var v = Version;
        if (1 < v)
        {
            w.Write((byte)DestinationUnreachableCode);
            if (4 < v)
            {
                w.Write(TcpFlagValue);
                if (6 > v)
                {
                    // Version 5 keeps a null placeholder in the slot that Read skips for that
                    // version.
                    BinaryFileUtility.WriteNullable(w, (byte?)null);
                }
                w.Write(_quicCounters);
            }
        }
    }

    public override void Write(IDictionary<string, JsonObject> w)
    {
        // Full key names; the casing flag matters only for abbreviated keys.
        WritePrivate(w, true, false);
    }

    public override void WriteWithKeyCasing(IDictionary<string, JsonObject> w, bool upperCase)
    {
        WritePrivate(w, upperCase, true);
    }

    private void WritePrivate(IDictionary<string, JsonObject> w, bool upperCase, bool useAbbreviationKeys)
    {
        // Each third AddEntry argument is the builder's default for that entry and matches the
        // default ReadPrivate uses for a missing key.
        base.WriteWithKeyCasing(w, upperCase);
        new JsonSerializationBuilder(w)
        .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyIndexAbbr, upperCase) : JsonKeyIndex, Index, (short)0)
        .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyRoundTripTimeAbbr, upperCase) : JsonKeyRoundTripTime, RoundTripTimeMSec, (ushort)0)
        .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyDscpAbbr, upperCase) : JsonKeyDscp, Dscp)
        .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyEcnAbbr, upperCase) : JsonKeyEcn, Ecn)
        .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyMplsAbbr, upperCase) : JsonKeyMpls, _mpls)
        .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyDestinationUnreachableCodeAbbr, upperCase) : JsonKeyDestinationUnreachableCode, (byte)DestinationUnreachableCode, (byte)AvailablePingProbeDestinationUnreachableCode.Success)
        .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyQuicEct0CountAbbr, upperCase) : JsonKeyQuicEct0Count, QuicEct0Count)
        .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyQuicEct1CountAbbr, upperCase) : JsonKeyQuicEct1Count, QuicEct1Count)
        .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyQuicEcnCeCountAbbr, upperCase) : JsonKeyQuicEcnCeCount, QuicEcnCeCount)
        .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyTcpFlagsAbbr, upperCase) : JsonKeyTcpFlags, TcpFlagValue, (ushort)0);
    }

    public void Write(out JsonObject w)
    {
        // Builds the dictionary with full key names through the JSON Write above and wraps it in
        // one JsonObject.
        var d = new Dictionary<string, JsonObject>();
        Write((IDictionary<string, JsonObject>)d);
        w = new JsonObject((IDictionary<string, JsonObject>)d);
    }

    public override void Write(XmlNode parent, XmlDocument document)
    {
        base.Write(parent, document);
        // Index, round-trip time and TCP flags are always written; the other values only when they
        // are set, matching the cleared defaults that XML Read leaves for missing nodes.
        XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyIndex, Index);
        XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyRoundTripTime, RoundTripTimeMSec);
        if (Dscp.HasValue)
        {
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyDscp, Dscp.Value);
        }
        if (Ecn.HasValue)
        {
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyEcn, Ecn.Value);
        }
        if (!string.IsNullOrEmpty(_mpls))
        {
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyMpls, _mpls);
        }
        if (!IsDestinationUnreachableCodeSuccess)
        {
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyDestinationUnreachableCode, (byte)DestinationUnreachableCode);
        }
        // All three QUIC counts are skipped when the packed value is 0, and all three are written,
        // zeros included, when any count is nonzero.
        if (QuicEct0Count.HasValue)
        {
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyQuicEct0Count, QuicEct0Count.Value);
        }
        if (QuicEct1Count.HasValue)
        {
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyQuicEct1Count, QuicEct1Count.Value);
        }
        if (QuicEcnCeCount.HasValue)
        {
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyQuicEcnCeCount, QuicEcnCeCount.Value);
        }
        XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyTcpFlags, TcpFlagValue);
    }
    #endregion // Public Support

    #region Other Public Support
    /// <summary>
    /// Convert the native high order 6 bits dscp and lower 2 bits ecn version 3 format
    /// </summary>
    /// <param name="typeOfService"></param>
    /// <remarks>
    /// Dscp and Ecn are split out and provide the same type of access as the native
    /// code base IP header structures have
    /// </remarks>
    public void ConvertTypeOfServiceToDscpEcn(byte typeOfService)
    {
        // The low two bits become ECN and the high six DSCP, the reverse of TypeOfService.
        Ecn = (byte)(typeOfService & 3);
        Dscp = (byte)(typeOfService >> 2);
    }

    /// <summary>
    /// Required to skip the MPLS optimization and force it to serialize
    /// </summary>
    public void ForceMplsSerialization()
    {
        // A zero hash makes Equals compare the text and stops PrepareForCache from dropping it.
        MplsHashDJB2 = 0;
    }

    /// <summary>
    /// Prepares for the data to be stored in the pending cache
    /// </summary>
    /// <remarks>
    /// Removes the key on mpls if the hash value indicates serialization is migrated from client
    /// </remarks>
    public void PrepareForCache()
    {
        // The text is dropped only while the hash is nonzero; the hash is kept, and Equals on a
        // binary-read copy matches by hash alone.
        if (0 < MplsHashDJB2) _mpls = null;
    }
    #endregion // Other Public Support
}
#endregion // PingProbeData
