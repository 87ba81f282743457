/*
 * Holds a one-byte record version and carries it through binary, JSON-dictionary, compact
 * JSON-byte and XML forms, plus monitor output, for derived record types. Every path that sets the
 * value through the Version property is clamped by ValidateVersionForReading against the virtual
 * CurrentVersion, so 0 or anything above the current version becomes the current version. The
 * binary read, the copy constructor and VersionForUnitTest assign the field directly and skip that
 * clamp. Derived classes override CurrentVersion and extend the virtual Read/Write methods, which
 * here handle only the version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using Newtonsoft.Json;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// The base versioned data.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public abstract class BaseVersionedData : IBinaryReaderWriter, IBinaryReader, IBinaryWriter, IEquatable<BaseVersionedData>, IJsonReaderDictionary, IJsonWriterDictionary, IMonitorHeaderContentFooter, IJsonReaderWriterDictionary, IXmlObjectReaderWriter, IVersionValidator
    {
        /// <summary>
        /// The Version.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits VersionLimits = new ConfigParameterIntegerLimits(1, 1, byte.MaxValue);

        /// <summary>
        /// The default Version.
        /// </summary>
        public const byte DefaultVersion = 1;
        public const byte CurrentVersionValue = DefaultVersion; // derived records declare their own

        /// <summary>
        /// The Version JSON Key.
        /// </summary>
        protected const string JsonKeyVersion = "V";

        /// <summary>
        /// The _version.
        /// </summary>
        private byte _version;

        /// <summary>
        /// Gets the current Version.
        /// </summary>
        public virtual byte CurrentVersion => DefaultVersion;

        /// <summary>
        /// Gets the DictionaryCapacity.
        /// </summary>
        public virtual int DictionaryCapacity => 17;

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        [XmlIgnore]
        [CPMember(0, DoMonitorPivoted = false, JsonKey = JsonKeyVersion)]
        public virtual byte Version
        {
            get => _version;

            // The clamp uses the virtual CurrentVersion, so a derived class's override sets the
            // upper bound; for example, with CurrentVersion 3, assigning 5 or 0 stores 3 and
            // assigning 2 stores 2.
            set => _version = ValidateVersionForReading(value, CurrentVersion);
        }

        /// <summary>
        /// Gets or sets the Version.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        [XmlIgnore]
        public virtual byte VersionForUnitTest
        {
            get => _version;

            // Stores the value unclamped, so a test can set a version that the Version setter
            // would rewrite.
            set => _version = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseVersionedData"/> class.
        /// </summary>
        protected BaseVersionedData()
        {
            // CurrentVersion is virtual, so the most derived override supplies the starting
            // version even though the derived constructor body has not run yet.
            _version = CurrentVersion;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseVersionedData"/> class.
        /// </summary>
        protected BaseVersionedData(byte version)
        {
            // Goes through the setter, so an out-of-range argument is replaced by CurrentVersion
            // rather than stored.
            Version = version;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseVersionedData"/> class.
        /// </summary>
        protected BaseVersionedData(BaseVersionedData copyFrom)
        {
            // Copies the raw field, keeping the source's value even if it lies outside this type's
            // range.
            _version = copyFrom._version;
        }

        /// <summary>
        /// ValidateVersionForReading.
        /// </summary>
        public static byte ValidateVersionForReading(byte version, byte versionCurrent)
        {
            byte versionLocal = version;

            // Only 0 and values above versionCurrent are replaced; any value from 1 to
            // versionCurrent passes through unchanged.
            if (version == 0 || version > versionCurrent)
            {
                versionLocal = versionCurrent;
            }

            return versionLocal;
        }

        /// <summary>
        /// ValidateVersionForWriting.
        /// </summary>
        public static byte ValidateVersionForWriting(ref byte version, byte versionCurrent)
        {
            // Same rule as the reading form, but it also rewrites the caller's variable through
            // ref, so the fixed value stays with the caller.
            if (version == 0 || version > versionCurrent)
            {
                version = versionCurrent;
            }

            return version;
        }

        /// <summary>
        /// GetJsonKey.
        /// </summary>
        public static string GetJsonKey(string key, bool upperCase)
        {
            string keyWithCasing = key;

            // Keys are declared upper case, so only the lower-case request changes them: "V" with
            // upperCase false becomes "v".
            if (!upperCase)
            {
                keyWithCasing = keyWithCasing.ToLowerInvariant();
            }

            return keyWithCasing;
        }

        /// <summary>
        /// Tests if this instance has the same version as another one.
        /// </summary>
        public bool Equals(BaseVersionedData other)
        {
            // Only the version byte is compared, so two instances of different derived types with
            // the same version count as equal here.
            return other != null && _version.Equals(other._version);
        }

        #region Binary

        /// <summary>
        /// Write.
        /// </summary>
        public virtual void Write(BinaryWriter writer)
        {
            writer.Write(_version);
        }

        /// <summary>
        /// Read.
        /// </summary>
        public virtual void Read(BinaryReader reader)
        {
            // The byte is stored as read, without the clamp that the Version setter applies.
            _version = reader.ReadByte();
        }

        #endregion

        #region JSON

        /// <summary>
        /// Write.
        /// </summary>
        public virtual void Write(IDictionary<string, JsonObject> writer)
        {
            WriteWithKeyCasing(writer, true);
        }

        /// <summary>
        /// WriteWithKeyCasing.
        /// </summary>
        public virtual void WriteWithKeyCasing(IDictionary<string, JsonObject> writer, bool upperCase)
        {
            // The key is written only when the version is not 1, and the matching JSON read falls
            // back to 1 when the key is absent, so version 1 round-trips with no key at all.
            if (_version != 1)
            {
                WriteVersionWithKeyCasing(writer, upperCase);
            }
        }

        /// <summary>
        /// WriteVersion.
        /// </summary>
        protected void WriteVersionWithKeyCasing(IDictionary<string, JsonObject> writer, bool upperCase = true)
        {
            // The byte is widened to long for the JsonObject, and ReadWithKeyCasing accepts it
            // back only when the entry is an integer.
            writer[GetJsonKey(JsonKeyVersion, upperCase)] = new JsonObject((long)_version);
        }

        /// <summary>
        /// Read.
        /// </summary>
        public virtual void Read(IDictionary<string, JsonObject> reader)
        {
            ReadWithKeyCasing(reader, true);
        }

        /// <summary>
        /// Read.
        /// </summary>
        public virtual void Read(IDictionary<string, JsonObject> reader, byte defaultVersion)
        {
            ReadWithKeyCasing(reader, true, defaultVersion);
        }

        /// <summary>
        /// Read.
        /// </summary>
        public virtual void ReadWithKeyCasing(IDictionary<string, JsonObject> reader, bool upperCase = true)
        {
            // The fallback of 1 matches the omission rule in WriteWithKeyCasing.
            ReadWithKeyCasing(reader, upperCase, 1);
        }

        /// <summary>
        /// Read.
        /// </summary>
        public void ReadWithKeyCasing(IDictionary<string, JsonObject> reader, bool upperCase, byte defaultVersion)
        {
            JsonObject jsonObject;

            if (reader.TryGetValue(GetJsonKey(JsonKeyVersion, upperCase), out jsonObject)
                && jsonObject.IsInteger)
            {
                // The integer passes through MathUtility.ValidateByte and then the Version setter,
                // so the stored value is also clamped to 1..CurrentVersion.
                Version = MathUtility.ValidateByte(jsonObject.IntegerObject);
            }
            else
            {
                // Reached when the key is missing or its value is not an integer; the setter still
                // clamps, so a defaultVersion of 0 ends up as CurrentVersion.
                Version = defaultVersion;
            }
        }

        /// <summary>
        /// Write.
        /// </summary>
        protected void Write(JsonSerializationByteBuilder builder)
        {
            // The version always takes entry index 0 in the compact form, and the reader below
            // reads that same index.
            builder.AddEntry(0, Version);
        }

        /// <summary>
        /// Read.
        /// </summary>
        protected void Read(JsonByteDeserializer deserializer)
        {
            Version = deserializer.GetByte(0);
        }

        #endregion

        #region XML

        /// <summary>
        /// Write.
        /// </summary>
        public virtual void Write(XmlNode parent, XmlDocument document)
        {
            // The attribute name is JsonKeyVersion with its first character lowercased, and the
            // XML Read looks up that same name.
            XmlUtility.GetXmlAttributeForWritingValue(parent, document, JsonKeyVersion.LowercaseFirstCharacter(), _version);
        }

        /// <summary>
        /// Read.
        /// </summary>
        public virtual void Read(XmlNode parent)
        {
            var versionNode = XmlUtility.GetXmlAttributeForReading(parent, JsonKeyVersion.LowercaseFirstCharacter());

            // Unlike the JSON read, which falls back to 1, a missing XML attribute yields
            // CurrentVersion; either way the setter clamps the result.
            Version = versionNode != null
                ? XmlUtility.GetXmlNodeByte(versionNode)
                : CurrentVersion;
        }

        #endregion

        #region Monitor

        /// <summary>
        /// GetMonitorHeader.
        /// </summary>
        public virtual string GetMonitorHeader(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        /// <summary>
        /// GetMonitorContent.
        /// </summary>
        public virtual string GetMonitorContent(MonitorFormat format)
        {
            // Deliberately throws with the runtime type's name, so any type that is monitored must
            // override this method.
            throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "You need to override the \"GetMonitorContent\" method in your class \"{0}\".", GetType().Name));
        }

        /// <summary>
        /// GetMonitorFooter.
        /// </summary>
        public virtual string GetMonitorFooter(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorFooter(format);
        }

        #endregion

        /// <summary>
        /// Validate version.
        /// </summary>
        public virtual void ValidateVersion()
        {
            // The literal "Version" passes the member's name to BinaryFileUtility alongside the
            // current and maximum values.
            BinaryFileUtility.ValidateVersion(this, "Version", Version, CurrentVersion);
        }
    }

    /// <summary>The version clamps of <see cref="BaseVersionedData"/> called on a version byte.</summary>
    public static class BaseVersionedDataExtensions
    {
        /// <summary>
        /// These extensions forward to the static methods, so the clamping rules stay in one place.
        /// </summary>
        public static byte ValidateVersionForReading(this byte version, byte versionCurrent) => BaseVersionedData.ValidateVersionForReading(version, versionCurrent);

        public static byte ValidateVersionForWriting(this ref byte version, byte versionCurrent) => BaseVersionedData.ValidateVersionForWriting(ref version, versionCurrent);
    }
}
