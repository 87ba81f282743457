/*
 * Holds one ping probe result and moves it between versioned binary, JSON and XML forms. The
 * result covers index, round-trip time, DSCP/ECN, MPLS text with its DJB2 hash, unreachable code,
 * TCP flags and packed QUIC ECN counters. Binary Write and Read mirror each other step by step,
 * and the stored Version decides which fields appear; from version 3, DSCP and ECN travel as one
 * type-of-service byte. The binary reader sets IsReadFromBinary and the JSON and XML readers clear
 * it, and Equals picks its comparison rules from that flag. The Mpls setter recomputes the MPLS
 * hash, but binary Read takes the hash from the stream, and PrepareForCache can drop the text
 * while keeping the hash.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [CPDataContract(77)]
    [DataContract]
    public class PingProbeData : BaseVersionedDataAutoMember, IEquatable<PingProbeData>, IJsonReaderWriter
    {
        /// <summary>
        /// Write and Read follow the instance's Version, not this constant; CurrentVersion returns
        /// it and the JSON reader passes it to the base reader.
        /// </summary>
        public const byte CurrentVersionValue = 6; //0-255

        public const string ClassName = "PingProbeData";

        /// <summary>
        /// Each field has a full key, used by the plain JSON Read/Write and as XML element names,
        /// and an abbreviation used by the key-casing variants through GetJsonKey.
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
        /// Byte identifiers handed to CPMember, one distinct value per serialized field.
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
        /// The three QUIC counters share _quicCounters: bits 0-7 hold ECT0, bits 8-15 ECT1 and bits
        /// 16-23 ECN-CE; no accessor touches the top byte.
        /// </summary>
        private const uint QuicEct0CountMask = 0x0000_00FFu;
        private const uint QuicEct1CountMask = 0x0000_FF00u;
        private const uint QuicEcnCeCountMask = 0x00FF_0000u;

        private string _mpls;
        /// <summary>
        /// Because all three counters live in this word, zero means every counter reads as null;
        /// binary I/O moves it as one UInt32.
        /// </summary>
        private uint _quicCounters;

        [CPMember(ByteKeyDscp, JsonKey = JsonKeyDscpAbbr, RndHasValuePercentage = 50, RndMinValue = 0, RndMaxValue = 56)]
        [DataMember]
        public byte? Dscp { get; set; }

        /// <summary>
        /// The Version values on these attributes (3 here, 5 for TCP flags and QUIC counters) match
        /// the versions at which binary Read and Write start carrying those fields.
        /// </summary>
        [CPMember(ByteKeyEcn, JsonKey = JsonKeyEcnAbbr, RndHasValuePercentage = 50, RndMinValue = 0, RndMaxValue = 3, Version = 3)]
        [DataMember]
        public byte? Ecn { get; set; }

        /// <summary>
        /// A plain enum cast, so a byte with no named member passes through as that raw value.
        /// </summary>
        public AvailableIpEcn? IpEcn => Ecn == null ? null : (AvailableIpEcn?)Ecn.Value;

        [CPMember(ByteKeyIndex, JsonKey = JsonKeyIndexAbbr, Min = 0)]
        [DataMember]
        public short Index { get; set; }

        /// <summary>
        /// Used by the XML writer to leave out the default code.
        /// </summary>
        private bool IsDestinationUnreachableCodeSuccess => DestinationUnreachableCode == AvailablePingProbeDestinationUnreachableCode.SuccessValue;

        /// <summary>
        /// Set true only by binary Read and false by the JSON and XML readers; the copy constructor
        /// does not copy it, so a clone starts false.
        /// </summary>
        private bool IsReadFromBinary { get; set; }

        [CPMember(ByteKeyMpls, JsonKey = JsonKeyMplsAbbr, RndHasValuePercentage = 50)]
        [DataMember]
        public string Mpls
        {
            get => _mpls;
            set
            {
                // The value passes through ConfigParameter.SetMember with 255 and the member name,
                // and the hash is then computed from the stored field, so the hash follows any
                // text set through this property.
                ConfigParameter.SetMember(ref _mpls, value, 255, ClassName + ".Mpls");
                MplsHashDJB2 = HashUtility.DJB2_64(_mpls);
            }
        }

        /// <summary>
        /// After binary Read this holds the hash from the stream, not one computed from the text;
        /// PrepareForCache and Equals treat zero as no hash.
        /// </summary>
        public ulong MplsHashDJB2 { get; private set; }

        [CPMember(ByteKeyQuicEct0Count, JsonKey = JsonKeyQuicEct0CountAbbr, RndMinValue = 0, RndMaxValue = byte.MaxValue, Version = 5)]
        [DataMember]
        public byte? QuicEct0Count
        {
            // The null test looks at the whole word, not this byte: with ECT1 = 5 the word is
            // 0x0000_0500 and this returns 0, not null.
            get => 0U < _quicCounters ? (byte?)(byte)(_quicCounters & QuicEct0CountMask) : null;
            // Null clears only this byte to zero; setting all three to null makes the word zero,
            // and every getter returns null again.
            set => _quicCounters = (_quicCounters & ~QuicEct0CountMask) | (value ?? default);
        }

        [CPMember(ByteKeyQuicEct1Count, JsonKey = JsonKeyQuicEct1CountAbbr, RndMinValue = 0, RndMaxValue = byte.MaxValue, Version = 5)]
        [DataMember]
        public byte? QuicEct1Count
        {
            get => 0U < _quicCounters ? (byte?)(byte)((_quicCounters & QuicEct1CountMask) >> 8) : null;
            // Same pattern shifted by 8: a value of 5 ORs 0x0500 into the word after its old byte
            // is masked out.
            set => _quicCounters = (_quicCounters & ~QuicEct1CountMask) | ((uint)(value ?? default) << 8);
        }

        [CPMember(ByteKeyQuicEcnCeCount, JsonKey = JsonKeyQuicEcnCeCountAbbr, RndMinValue = 0, RndMaxValue = byte.MaxValue, Version = 5)]
        [DataMember]
        public byte? QuicEcnCeCount
        {
            get => 0U < _quicCounters ? (byte?)(byte)((_quicCounters & QuicEcnCeCountMask) >> 16) : null;
            set => _quicCounters = (_quicCounters & ~QuicEcnCeCountMask) | ((uint)(value ?? default) << 16);
        }

        [CPMember(ByteKeyRoundTripTime, JsonKey = JsonKeyRoundTripTimeAbbr, RndMinValue = 0, RndMaxValue = 3000)]
        [DataMember]
        public ushort RoundTripTimeMSec { get; set; }

        [CPMember(ByteKeyDestinationUnreachableCode, JsonKey = JsonKeyDestinationUnreachableCodeAbbr, RndMinValue = 0, RndMaxValue = byte.MaxValue)]
        [DataMember]
        public AvailablePingProbeDestinationUnreachableCode DestinationUnreachableCode { get; set; } = AvailablePingProbeDestinationUnreachableCode.SuccessValue;

        [CPMember(ByteKeyTcpFlags, JsonKey = JsonKeyTcpFlagsAbbr, RndMinValue = 0, RndMaxValue = 511, Version = 5)]
        [DataMember]
        public ushort TcpFlagValue { get; set; }

        public AvailableEcnTcpFlags TcpFlags => (AvailableEcnTcpFlags)TcpFlagValue;

        /// <summary>
        /// Only binary Write uses this. Up to version 2 it is the raw Dscp; from version 3 it packs
        /// DSCP into the upper six bits and ECN into the lower two, counting a missing half as 0.
        /// Example: Dscp 46, Ecn 1 gives (46 &lt;&lt; 2) + 1 = 185, and Dscp null, Ecn 2 gives 2.
        /// </summary>
        private byte? TypeOfService
        {
            get
            {
                var tos = Dscp;
                if (2 < Version)
                {
                    if (tos != null || Ecn != null)
                        tos = (byte?)(((Dscp ?? default) << 2) + (Ecn ?? default));
                }
                return tos;
            }
        }

        public override byte CurrentVersion => CurrentVersionValue;

        public PingProbeData()
        { }

        /// <summary>
        /// Copies the MPLS text and hash as raw fields without the setter, so a hash survives even
        /// when PrepareForCache already set _mpls to null.
        /// </summary>
        public PingProbeData(PingProbeData copyFrom)
        {
            Version = copyFrom.Version;
            Index = copyFrom.Index;
            RoundTripTimeMSec = copyFrom.RoundTripTimeMSec;
            Dscp = copyFrom.Dscp;
            Ecn = copyFrom.Ecn;
            _mpls = copyFrom._mpls;
            MplsHashDJB2 = copyFrom.MplsHashDJB2;
            DestinationUnreachableCode = copyFrom.DestinationUnreachableCode;
            _quicCounters = copyFrom._quicCounters;
            TcpFlagValue = copyFrom.TcpFlagValue;
        }

        /// <summary>
        /// Mpls goes through its setter, so the hash is computed from the given text; TCP flags and
        /// QUIC counters stay zero.
        /// </summary>
        public PingProbeData(short index, ushort roundTripTimeMSec, byte? dscp, string mpls, AvailablePingProbeDestinationUnreachableCode code = AvailablePingProbeDestinationUnreachableCode.SuccessValue, byte? ecn = null)
        {
            Index = index;
            RoundTripTimeMSec = roundTripTimeMSec;
            Dscp = dscp;
            Ecn = ecn;
            Mpls = mpls;
            DestinationUnreachableCode = code;
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and a name for the
        /// version parameter.
        /// </summary>
        public static IDictionary<string,RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
            => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, ClassName + ".Version");

        /// <summary>
        /// After the base reset, restores the same code default as the property initializer.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            DestinationUnreachableCode = AvailablePingProbeDestinationUnreachableCode.SuccessValue;
        }

        public override object Clone() => new PingProbeData(this);

        public bool Equals(PingProbeData other)
        {
            // The version used for the version-1 rule is this instance's only.
            byte version = Version;
            // Only this instance's IsReadFromBinary decides which rules apply, so a.Equals(b) and
            // b.Equals(a) can differ. After a binary read, base fields and the MPLS hash are
            // compared, and the MPLS text is skipped when the hash is non-zero. Otherwise the text is
            // compared directly. Version 1 data ignores the unreachable code.
            bool b = (!IsReadFromBinary || base.Equals(other)) &&
                     Index.Equals(other.Index) &&
                     (1 == version || DestinationUnreachableCode.Equals(other.DestinationUnreachableCode)) &&
                     RoundTripTimeMSec.Equals(other.RoundTripTimeMSec) &&
                     Dscp.Equals(other.Dscp) &&
                     Ecn.Equals(other.Ecn) &&
                     (!IsReadFromBinary || MplsHashDJB2.Equals(other.MplsHashDJB2)) &&
                     ((IsReadFromBinary && 0U != MplsHashDJB2) || string.Equals(_mpls, other._mpls)) &&
                     _quicCounters.Equals(other._quicCounters) &&
                     TcpFlagValue.Equals(other.TcpFlagValue);
            return b;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Base randomization fills the fields first, then the checks below shape them so a
            // binary round trip at Version returns equal values.
            base.Randomize(parameters);
            byte v = Version;
            // Version 1 binary data has no unreachable code and Read sets success for it, so the
            // else branch forces success too.
            if (1 < v)
            {
                // Codes above 15 other than Other fall back to success: a random 200 becomes
                // SuccessValue, while 7 is kept.
                if (15 < (byte)DestinationUnreachableCode &&
                    (byte)AvailablePingProbeDestinationUnreachableCode.Other != (byte)DestinationUnreachableCode)
                    DestinationUnreachableCode = AvailablePingProbeDestinationUnreachableCode.SuccessValue;
                // From version 3, DSCP and ECN share one byte, and Read fills both whenever that
                // byte is present. If only one was randomized, the other is set to 0 so the
                // instance already matches what reads back.
                if (2 < v)
                {
                    if (null != Ecn)
                    {
                        if (null == Dscp)
                            Dscp = (byte)0;
                    }
                    else
                    {
                        if (null != Dscp)
                            Ecn = (byte)0;
                    }
                }
            }
            else
                DestinationUnreachableCode = AvailablePingProbeDestinationUnreachableCode.SuccessValue;
        }

        public override void Read(BinaryReader r)
        {
            // Marks the instance so Equals compares the stored MPLS hash and not only the text.
            IsReadFromBinary = true;
            base.Read(r);
            byte v = Version;
            // Index is a short from version 4 and a single byte before that, so older data keeps
            // only 0-255 and Write truncates to the low byte for those versions.
            if (3 < v)
                Index = r.ReadInt16();
            else
                Index = r.ReadByte();
            RoundTripTimeMSec = r.ReadUInt16();
            // This nullable byte is the raw DSCP up to version 2 and the combined type-of-service
            // byte from version 3; it lands in Dscp first and is split below.
            BinaryFileUtility.ReadNullable(r, out byte? tos);
            Dscp = tos;
            // The hash comes from the stream and _mpls is filled without the setter, so both stay
            // as written even when the writer had dropped the text with PrepareForCache.
            MplsHashDJB2 = r.ReadUInt64();
            BinaryFileUtility.ReadVarString1(r, ref _mpls);
            // Defaults for the fields that older versions do not carry.
            DestinationUnreachableCode = AvailablePingProbeDestinationUnreachableCode.SuccessValue;
            Ecn = null;
            if (1 < v)
            {
                DestinationUnreachableCode = (AvailablePingProbeDestinationUnreachableCode)r.ReadByte();
                if (2 < v) // 3
                {
                    // Example: a stored 185 splits into Ecn 1 and Dscp 46. A null byte leaves both
                    // null.
                    if (tos != null)
                        ConvertTypeOfServiceToDscpEcn((byte)tos);
                    if (4 < v) //5
                    {
                        TcpFlagValue = r.ReadUInt16();
                        // Only version 5 has this placeholder nullable byte before the QUIC word;
                        // it is read and thrown away.
                        if (6 > v)
                            BinaryFileUtility.ReadNullable(r, out byte? _);
                        _quicCounters = r.ReadUInt32();
                    }
                }
            }
        }

        /// <summary>
        /// The plain Read uses full key names, and ReadWithKeyCasing uses the abbreviations cased
        /// by GetJsonKey.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> r) => ReadPrivate(r, true, false);

        public override void ReadWithKeyCasing(IDictionary<string, JsonObject> r, bool upperCase) => ReadPrivate(r, upperCase, true);

        private void ReadPrivate(IDictionary<string, JsonObject> r, bool upperCase, bool useAbbreviationKeys)
        {
            // A null dictionary resets the object to its cleared state.
            if (null == r)
            {
                Clear();
                IsReadFromBinary = false;
                return;
            }
            IsReadFromBinary = false;
            base.ReadWithKeyCasing(r, upperCase, CurrentVersionValue);
            JsonDeserializer jd = new JsonDeserializer(r);
            // Every field is assigned, so a missing key overwrites the earlier value with the
            // default given here.
            Index = jd.GetShort(useAbbreviationKeys ? GetJsonKey(JsonKeyIndexAbbr, upperCase) : JsonKeyIndex, default(short));
            RoundTripTimeMSec = jd.GetUShort(useAbbreviationKeys ? GetJsonKey(JsonKeyRoundTripTimeAbbr, upperCase) : JsonKeyRoundTripTime, default(ushort));
            Dscp = jd.GetByteNullable(useAbbreviationKeys ? GetJsonKey(JsonKeyDscpAbbr, upperCase) : JsonKeyDscp, default(byte?));
            Ecn = jd.GetByteNullable(useAbbreviationKeys ? GetJsonKey(JsonKeyEcnAbbr, upperCase) : JsonKeyEcn, default(byte?));
            Mpls = jd.GetString(useAbbreviationKeys ? GetJsonKey(JsonKeyMplsAbbr, upperCase) : JsonKeyMpls, null);
            // A missing code key yields 255, not SuccessValue; WritePrivate passes 255 as the
            // default for the same key.
            DestinationUnreachableCode = (AvailablePingProbeDestinationUnreachableCode)jd.GetByte(useAbbreviationKeys ? GetJsonKey(JsonKeyDestinationUnreachableCodeAbbr, upperCase) : JsonKeyDestinationUnreachableCode, byte.MaxValue);
            // Each counter goes through its setter, so null clears only its own byte; if all three
            // are missing, the word is zero and the getters return null.
            QuicEct0Count = jd.GetByteNullable(useAbbreviationKeys ? GetJsonKey(JsonKeyQuicEct0CountAbbr, upperCase) : JsonKeyQuicEct0Count, default(byte?));
            QuicEct1Count = jd.GetByteNullable(useAbbreviationKeys ? GetJsonKey(JsonKeyQuicEct1CountAbbr, upperCase) : JsonKeyQuicEct1Count, default(byte?));
            QuicEcnCeCount = jd.GetByteNullable(useAbbreviationKeys ? GetJsonKey(JsonKeyQuicEcnCeCountAbbr, upperCase) : JsonKeyQuicEcnCeCount, default(byte?));
            TcpFlagValue = jd.GetUShort(useAbbreviationKeys ? GetJsonKey(JsonKeyTcpFlagsAbbr, upperCase) : JsonKeyTcpFlags, default(ushort));
        }

        /// <summary>
        /// Clears first, so a JSON value that is not an object leaves an empty instance and not
        /// stale data; dictionaries are read with full key names.
        /// </summary>
        public void Read(JsonObject r)
        {
            Clear();
            IsReadFromBinary = false;
            if (r.IsDictionary)
                Read(r.DictionaryObject);
        }

        /// <summary>
        /// Clear runs first because every element is optional: a missing element leaves the cleared
        /// default. Element names are the full JSON keys.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            Clear();
            IsReadFromBinary = false;
            base.Read(parent);
            XmlNode node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyIndex);
            if (node != null)
                Index = XmlUtility.GetXmlNodeShort(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyRoundTripTime);
            if (node != null)
                RoundTripTimeMSec = XmlUtility.GetXmlNodeUShort(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyDscp);
            if (node != null)
                Dscp = XmlUtility.GetXmlNodeByte(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyEcn);
            if (node != null)
                Ecn = XmlUtility.GetXmlNodeByte(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyMpls);
            if (node != null)
                Mpls = XmlUtility.GetXmlNodeString(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyDestinationUnreachableCode);
            if (node != null)
                DestinationUnreachableCode = (AvailablePingProbeDestinationUnreachableCode)XmlUtility.GetXmlNodeByte(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyQuicEct0Count);
            if (node != null)
                QuicEct0Count = XmlUtility.GetXmlNodeByte(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyQuicEct1Count);
            if (node != null)
                QuicEct1Count = XmlUtility.GetXmlNodeByte(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyQuicEcnCeCount);
            if (node != null)
                QuicEcnCeCount = XmlUtility.GetXmlNodeByte(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTcpFlags);
            if (node != null)
                TcpFlagValue = XmlUtility.GetXmlNodeUShort(node);
        }

        /// <summary>
        /// Mirrors Read(BinaryReader) step for step; the field order and version gates must stay in
        /// sync with it, or data will be read out of place.
        /// </summary>
        public override void Write(BinaryWriter w)
        {
            base.Write(w);
            if (3 < Version)
                w.Write(Index);
            else
                w.Write((byte)Index);
            w.Write(RoundTripTimeMSec);
            // The combined type-of-service byte from version 3, or the raw DSCP before that.
            BinaryFileUtility.WriteNullable(w, TypeOfService);
            w.Write(MplsHashDJB2);
            // After PrepareForCache, _mpls is null here while the hash written above is still the
            // original.
            BinaryFileUtility.WriteVarString1(w, _mpls);
            byte v = Version;
            if (1 < v)
            {
                w.Write((byte)DestinationUnreachableCode);
                // Versions 2 to 4 end after the code byte; TCP flags and QUIC counters start at
                // version 5.
                if (4 < v)
                {
                    w.Write(TcpFlagValue);
                    // Version 5 writes a null placeholder byte, which Read skips at the same spot.
                    if (6 > v)
                        BinaryFileUtility.WriteNullable(w, default(byte?));
                    w.Write(_quicCounters);
                }
            }
        }

        public override void Write(IDictionary<string, JsonObject> w) => WritePrivate(w, true, false);

        public override void WriteWithKeyCasing(IDictionary<string, JsonObject> w, bool upperCase) => WritePrivate(w, upperCase, true);

        /// <summary>
        /// Keys pair with ReadPrivate, and each AddEntry gets the same default that ReadPrivate
        /// uses for that key, such as byte.MaxValue for the code.
        /// </summary>
        private void WritePrivate(IDictionary<string, JsonObject> w, bool upperCase, bool useAbbreviationKeys)
        {
            base.WriteWithKeyCasing(w, upperCase);
            JsonSerializationBuilder jb = new JsonSerializationBuilder(w);
            jb.AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyIndexAbbr, upperCase) : JsonKeyIndex, Index, default(short))
               .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyRoundTripTimeAbbr, upperCase) : JsonKeyRoundTripTime, RoundTripTimeMSec, default(ushort))
               .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyDscpAbbr, upperCase) : JsonKeyDscp, Dscp, default(byte?))
               .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyEcnAbbr, upperCase) : JsonKeyEcn, Ecn, default(byte?))
               .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyMplsAbbr, upperCase) : JsonKeyMpls, _mpls, (string)null)
               .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyDestinationUnreachableCodeAbbr, upperCase) : JsonKeyDestinationUnreachableCode, (byte)DestinationUnreachableCode, byte.MaxValue)
               .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyQuicEct0CountAbbr, upperCase) : JsonKeyQuicEct0Count, QuicEct0Count, default(byte?))
               .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyQuicEct1CountAbbr, upperCase) : JsonKeyQuicEct1Count, QuicEct1Count, default(byte?))
               .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyQuicEcnCeCountAbbr, upperCase) : JsonKeyQuicEcnCeCount, QuicEcnCeCount, default(byte?))
               .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyTcpFlagsAbbr, upperCase) : JsonKeyTcpFlags, TcpFlagValue, default(ushort));
        }

        /// <summary>
        /// Uses the full key names, the same ones Read(JsonObject) expects.
        /// </summary>
        public void Write(out JsonObject w)
        {
            Dictionary<string, JsonObject> ht = new Dictionary<string, JsonObject>();
            Write(ht);
            w = new JsonObject(ht);
        }

        /// <summary>
        /// Index, round-trip time and TCP flags are always written; the rest only when set, and the
        /// code only when it is not success. The three QUIC getters are null together, so the
        /// counters are written all or none.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyIndex, Index);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyRoundTripTime, RoundTripTimeMSec);
            if (Dscp != null)
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyDscp, (byte)Dscp);
            if (Ecn != null)
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyEcn, (byte)Ecn);
            if (!string.IsNullOrEmpty(_mpls))
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyMpls, _mpls);
            if (!IsDestinationUnreachableCodeSuccess)
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyDestinationUnreachableCode, (byte)DestinationUnreachableCode);
            if (QuicEct0Count != null)
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyQuicEct0Count, (byte)QuicEct0Count);
            if (QuicEct1Count != null)
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyQuicEct1Count, (byte)QuicEct1Count);
            if (QuicEcnCeCount != null)
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyQuicEcnCeCount, (byte)QuicEcnCeCount);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyTcpFlags, TcpFlagValue);
        }

        /// <summary>
        /// The low two bits become ECN and the upper six DSCP; for example 185 gives Ecn 1 and Dscp
        /// 46. This undoes TypeOfService for DSCP values up to 63.
        /// </summary>
        public void ConvertTypeOfServiceToDscpEcn(byte typeOfService)
        {
            Ecn = (byte?)(typeOfService & 0x3);
            Dscp = (byte?)(typeOfService >> 2);
        }

        /// <summary>
        /// Zeroing the hash makes PrepareForCache keep the MPLS text. It also makes binary-read
        /// equality compare the text.
        /// </summary>
        public void ForceMplsSerialization() => MplsHashDJB2 = default;

        /// <summary>
        /// With a non-zero hash, drops the text so a later binary Write stores only the hash; a
        /// zero hash, as after ForceMplsSerialization, keeps the text.
        /// </summary>
        public void PrepareForCache()
        {
            if (0U < MplsHashDJB2)
                _mpls = null;
        }
    }
}
