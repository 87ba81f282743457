/*
 * Holds one ping probe failure, a short Index and a ping error code status, and serialises it to
 * binary, to JSON with full or abbreviated keys and to XML, on top of the versioned base data.
 * Each Read and Write handles the base data first and then Index and status. In binary the width
 * of Index depends on Version. A binary read sets a flag that makes Equals also compare the base
 * data, and the JSON and XML reads clear that flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [CPDataContract(75)]
    [DataContract]
    public class PingProbeFailureData : BaseVersionedDataAutoMember, IEquatable<PingProbeFailureData>, IJsonReaderWriter, IJsonReader, IJsonWriter
    {
        public const byte CurrentVersionValue = 2;
        public const string ClassName = "PingProbeFailureData";
        private const string JsonKeyIndex = "Index";
        private const string JsonKeyIndexAbbr = "I";
        private const string JsonKeyStatus = "Status";
        private const string JsonKeyStatusAbbr = "S";

        private const byte ByteKeyIndex = 1;
        private const byte ByteKeyStatus = 2;

        /// <summary>
        /// Backing field for Status. The property setter filters values, but the copy constructor
        /// and the binary Read assign this field directly, so those paths keep any code unchanged.
        /// </summary>
        private AvailablePingErrorCode _status;

        [CPMember(ByteKeyIndex, JsonKey = JsonKeyIndexAbbr, Min = 0)]
        [DataMember]
        public short Index { get; set; }


        /// <summary>
        /// Read(BinaryReader) sets this to true and the JSON and XML reads set it to false. The
        /// copy constructor does not copy it, so a clone starts as false.
        /// </summary>
        private bool IsReadFromBinary
        {
            get; 
            set;
        }

        [CPMember(ByteKeyStatus,
            JsonKey = JsonKeyStatusAbbr,
            RndMinValue = -1,
            RndMaxValue = 11050
        )]
        [DataMember]
        public AvailablePingErrorCode Status
        {
            get => _status;

            set
            {
                // Any code outside PingData.SetPingErrorCodes becomes NotSet, so a JSON or XML
                // value that is not in that set reads back as NotSet.
                if (PingData.SetPingErrorCodes.Contains(value)) _status = value;
                else _status = AvailablePingErrorCode.NotSet;
            }
        }

        public override byte CurrentVersion => CurrentVersionValue;

        public PingProbeFailureData()
        {
        }

        public PingProbeFailureData(PingProbeFailureData copyFrom)
        {
            // Copies _status rather than going through Status, so the copied value is not checked
            // again.
            Version = copyFrom.Version;

            Index = copyFrom.Index;
            _status = copyFrom._status;
        }

        public PingProbeFailureData(short index, AvailablePingErrorCode status)
        {
            Index = index;
            // Goes through the property, so an unlisted status is stored as NotSet.
            Status = status;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, $"{ClassName}.Version");
        }

        public override object Clone()
        {
            return new PingProbeFailureData(this);
        }

        public bool Equals(PingProbeFailureData other)
        {
            // Base versioned data is compared only when either instance was filled from binary;
            // when neither was, only Index and status decide equality.
            return !ReferenceEquals(other, null)
                   && (!(IsReadFromBinary || other.IsReadFromBinary) || base.Equals((BaseVersionedData)other))
                   && Index.Equals(other.Index)
                   && _status.Equals(other._status);
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // If base randomisation leaves the enum's zero value, it is replaced with NotSet.
            if (Status == default(AvailablePingErrorCode))
            {
                Status = AvailablePingErrorCode.NotSet;
            }
        }

        public override void Read(BinaryReader r)
        {
            IsReadFromBinary = true;
            base.Read(r);

            // Version has just been read by base.Read, and it must match the width Write used:
            // version 1 stores one byte (0–255) and later versions store an Int16.
            if (Version > 1)
                Index = r.ReadInt16();
            else
                Index = r.ReadByte();
            // This is a raw cast that does not use the setter's filter, so a binary round trip
            // keeps codes that the JSON and XML reads would turn into NotSet.
            _status = (AvailablePingErrorCode)r.ReadInt32();
        }

        public override void Read(IDictionary<string, JsonObject> r)
        {
            // Plain Read uses the full keys "Index" and "Status". ReadWithKeyCasing uses the
            // abbreviated keys, cased by GetJsonKey.
            ReadPrivate(r, true, false);
        }

        public override void ReadWithKeyCasing(IDictionary<string, JsonObject> r, bool upperCase)
        {
            ReadPrivate(r, upperCase, true);
        }

        private void ReadPrivate(IDictionary<string, JsonObject> r, bool upperCase, bool useAbbreviationKeys)
        {
            // A null dictionary resets the instance with Clear instead of reading the base data.
            if (r == null)
            {
                Clear();
                IsReadFromBinary = false;
                return;
            }

            IsReadFromBinary = false;

            base.ReadWithKeyCasing(r, upperCase, CurrentVersionValue);
            var d = new JsonDeserializer(r);

            // A missing key yields 0. Status passes through the property setter, so it is
            // filtered.
            Index = d.GetShort(useAbbreviationKeys ? GetJsonKey(JsonKeyIndexAbbr, upperCase) : JsonKeyIndex, 0);
            Status = (AvailablePingErrorCode)d.GetInt(useAbbreviationKeys ? GetJsonKey(JsonKeyStatusAbbr, upperCase) : JsonKeyStatus, 0);
        }

        public void Read(JsonObject r)
        {
            Clear();
            IsReadFromBinary = false;

            // A JsonObject that is not a dictionary leaves the instance cleared.
            if (r.IsDictionary) Read(r.DictionaryObject);
        }

        public override void Read(XmlNode parent)
        {
            Clear();
            IsReadFromBinary = false;
            base.Read(parent);

            // A missing XML node leaves that member at its cleared value.
            var n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyIndex);
            if (n != null)
                Index = XmlUtility.GetXmlNodeShort(n);

            n = XmlUtility.GetXmlNodeForReading(parent, JsonKeyStatus);
            if (n != null)
                Status = (AvailablePingErrorCode)XmlUtility.GetXmlNodeInt((n));
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);

            // Version 1 keeps only the low byte. For example, Index 300 is written as 44 and reads
            // back as 44.
            if (Version > 1) w.Write(Index);
            else w.Write((byte)Index);

            w.Write((int)_status);
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {
            WritePrivate(w, true, false);
        }

        public override void WriteWithKeyCasing(IDictionary<string, JsonObject> w, bool upperCase)
        {
            WritePrivate(w, upperCase, true);
        }

        private void WritePrivate(IDictionary<string, JsonObject> w, bool upperCase, bool useAbbreviationKeys)
        {
            base.WriteWithKeyCasing(w, upperCase);

            var b = new JsonSerializationBuilder(w);
            // The 0 given here is the same default that ReadPrivate uses for absent keys.
            b.AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyIndexAbbr, upperCase) : JsonKeyIndex, Index, 0)
                .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyStatusAbbr, upperCase) : JsonKeyStatus, (int)_status, 0);
        }

        /// <summary>
        /// Writes with full keys and wraps the resulting dictionary in a new JsonObject.
        /// </summary>
        public void Write(out JsonObject w)
        {
            var r = new Dictionary<string, JsonObject>();
            Write(r);
            w = new JsonObject(r);
        }

        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);

            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyIndex, Index);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyStatus, (int)_status);
        }
    }
}
