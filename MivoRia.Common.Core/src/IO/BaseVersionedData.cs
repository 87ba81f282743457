using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// <para>Use this class as the base class for new data classes that support versioning.</para>
    /// <para>Versioning means that the serialized form of the object instance will contain the version of
    /// the object that was serialzed as well as the object's data. That way, if the object is modified
    /// so that the serialization format is no longer compatible with previously serialized objects,
    /// the serialization can change to add detection of the version mismatch, and optionally a converter
    /// or error message can be added to make code that reads the serialized form aware of the change.</para>
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class BaseVersionedData : IBinaryReaderWriter, IEquatable<BaseVersionedData>, IJsonReaderWriterDictionary, IMonitorHeaderContentFooter, IXmlObjectReaderWriter, IVersionValidator
    {
        public const byte DefaultVersion = 1;

        protected const string JsonKeyVersion = "V";

        public static readonly ConfigParameterIntegerLimits VersionLimits = new ConfigParameterIntegerLimits(1, 1, 255);

        private byte _version;

        /// <summary>
        /// Use this to define the current version of this object. When the object is serialized or written,
        /// this value is what a derived class will likely write within it's serialized form. When the object
        /// is deserialized or read, this value is used to determine if the version is correct or a new version
        /// and result in an error or data conversion. This value should match the version that the derived
        /// class writes and matches the data that can be read from a file.
        /// </summary>
        public virtual byte CurrentVersion
        {
            get
            {
                return DefaultVersion;
            }
        }

        public virtual int DictionaryCapacity
        {
            get
            {
                return 17;
            }
        }

        /// <summary>
        /// Version of object
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        [CPMember(0, JsonKey = JsonKeyVersion, DoMonitorPivoted = false)]
        public virtual byte Version
        {
            get
            {
                return _version;
            }
            set
            {
                // Every assignment through this property is clamped to 1..CurrentVersion.
                // VersionForUnitTest is the only member that bypasses the check.
                _version = ValidateVersionForReading(value, CurrentVersion);
            }
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public virtual byte VersionForUnitTest
        {
            get
            {
                return _version;
            }
            set
            {
                // No validation happens here, so an out-of-range version such as 0 can be set to
                // exercise the read and write checks.
                _version = value;
            }
        }

        protected BaseVersionedData()
        {
            // A new instance starts at the version this class currently writes. Going through the
            // field skips the Version setter's validation, which would be a no-op here anyway.
            _version = CurrentVersion;
        }

        protected BaseVersionedData(byte version)
        {
            // This goes through the Version setter, so 0 or a too-new version is clamped to
            // CurrentVersion.
            Version = version;
        }

        protected BaseVersionedData(BaseVersionedData copyFrom)
        {
            // This copies the field directly, so a copied instance keeps the source's version even
            // if it lies outside the valid range.
            this._version = copyFrom._version;
        }

        /// <summary>
        /// This is used in all code where a version is read from a serialized or binary form. In production, this validates
        /// that versions that are invalid are converted to a valid number (if due to version promotion).  Derived classes
        /// should not modify this behavior unless their version is improperly read from a file, but can be verifed from other
        /// means to let the version become some other non-zero number that can cause the object to be serialized.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="versionCurrent"></param>
        /// <returns></returns>
        public static byte ValidateVersionForReading(byte version, byte versionCurrent)
        {
            var v = version;
            // A zero version is never valid, and a version newer than this code understands is
            // clamped to the current one, so a record written by a newer build is read as the
            // current format. Example: with current version 3, reading 0 or 7 yields 3, and
            // reading 2 stays 2.
            if (version == 0 || version > versionCurrent)
            {
                v = versionCurrent;
            }
            return v;
        }

        /// <summary>
        /// This is used in all code where a version is being written to a serialized or binary form. NEVER modify this
        /// behavior to overwrite the original version value here, as it allow versions that were created by this code for
        /// future purposes to be ignored leading to an invalid deserialized object.  If needed, derived classes can always
        /// write a separate tracking version.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="versionCurrent"></param>
        /// <returns></returns>
        public static byte ValidateVersionForWriting(ref byte version, byte versionCurrent)
        {
            // Same clamping rule as for reading, but the caller's variable is updated by
            // reference, so after the call it holds the value that was actually written.
            if (version == 0 || version > versionCurrent)
            {
                // Never change this behavior!  This method can be called many times in production code!
                // Modifying to change the version will override the versions that have been externally
                // defined, and is very bad for forward compatability! You can always write a different
                // version, but modifying this value is completely wrong!
                version = versionCurrent;
            }
            return version;
        }

        public static string GetJsonKey(string key, bool upperCase)
        {
            var jsonKey = key;
            if (!upperCase)
            {
                jsonKey = jsonKey.ToLowerInvariant();
            }
            return jsonKey;
        }

        public bool Equals(BaseVersionedData other)
        {
            // Only the version takes part in this comparison. Derived data is not compared, and a
            // null argument throws.
            return _version.Equals(other._version);
        }

        public virtual void Write(BinaryWriter writer)
        {
            writer.Write(_version);
        }

        public virtual void Read(BinaryReader reader)
        {
            // The raw byte is stored without validation. Derived readers should check it before
            // they rely on it.
            _version = reader.ReadByte();
        }

        /// <summary>
        /// This defaults to using upper case keys, but derived classes can use something else! All data objects should use
        /// the same style in the same application.
        /// </summary>
        /// <param name="writer"></param>
        public virtual void Write(IDictionary<string, JsonObject> writer)
        {
            WriteWithKeyCasing(writer, true);
        }

        /// <summary>
        /// This allows configuration to control what style the dictionary keys should use, The recommended default
        /// is upper case keys for compatability with other SDKs.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="upperCase"></param>
        public virtual void WriteWithKeyCasing(IDictionary<string, JsonObject> writer, bool upperCase)
        {
            // The key is omitted when the version is the default. Readers must therefore treat a
            // missing key as DefaultVersion, which the single-argument Read overloads do.
            if (_version != DefaultVersion)
            {
                // Save space by only writing the data if it's not the default value!
                WriteVersionWithKeyCasing(writer, upperCase);
            }
        }

        /// <summary>
        /// This defaults to using upper case keys, but derived classes can use something else! All data objects should use
        /// the same style in the same application.
        /// </summary>
        /// <param name="writer"></param>
        protected void WriteVersionWithKeyCasing(IDictionary<string, JsonObject> writer, bool upperCase)
        {
            writer[GetJsonKey(JsonKeyVersion, upperCase)] = new JsonObject((long)_version);
        }

        public virtual void Read(IDictionary<string, JsonObject> reader)
        {
            ReadWithKeyCasing(reader, true);
        }

        public virtual void Read(IDictionary<string, JsonObject> reader, byte defaultVersion)
        {
            ReadWithKeyCasing(reader, true, defaultVersion);
        }

        public virtual void ReadWithKeyCasing(IDictionary<string, JsonObject> reader, bool upperCase)
        {
            ReadWithKeyCasing(reader, upperCase, DefaultVersion);
        }

        public void ReadWithKeyCasing(IDictionary<string, JsonObject> reader, bool upperCase, byte defaultVersion)
        {
            JsonObject jsonObject;
            // A missing key or a non-integer value falls back to defaultVersion. The key casing
            // must match the casing used when writing, or the key is not found.
            if (reader.TryGetValue(GetJsonKey(JsonKeyVersion, upperCase), out jsonObject) &&
                jsonObject.IsInteger)
            {
                // The integer is limited to the byte range before the setter then clamps it to
                // 1..CurrentVersion.
                Version = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, byte.MinValue);
            }
            else
            {
                Version = defaultVersion;
            }
        }

        protected void Write(JsonSerializationByteBuilder builder)
        {
            builder.AddEntry(0, Version, 0);
        }

        protected void Read(JsonByteDeserializer deserializer)
        {
            // Defaults should be assigned in the constructor, so don't bother defaulting it here
            Version = deserializer.GetByte(0, 0);
        }

        public virtual void Write(XmlNode parent, XmlDocument document)
        {
            // The attribute name is the JSON key with its first letter lowercased.
            parent.GetXmlAttributeForWritingValue(document, StringUtility.LowercaseFirstCharacter(JsonKeyVersion), _version);
        }

        public virtual void Read(XmlNode parent)
        {
            var child = parent.GetXmlAttributeForReading(StringUtility.LowercaseFirstCharacter(JsonKeyVersion));
            // A missing attribute is taken as the current version, unlike the JSON path, which
            // uses DefaultVersion.
            Version = child != null ? child.GetXmlNodeByte(false) : CurrentVersion;
        }

        /// <summary>
        /// Define within derived classes to get monitor header information
        /// </summary>
        /// <returns></returns>
        public virtual string GetMonitorHeader(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        /// <summary>
        /// Define within derived classes to get monitor content information
        /// </summary>
        /// <returns></returns>
        public virtual string GetMonitorContent(MonitorFormat format)
        {
            // Base data has no content to report, so every concrete class must override this or
            // rely on the auto-member implementation.
            throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "You need to override the \"GetMonitorContent\" method in your class \"{0}\".", GetType().Name));
        }

        /// <summary>
        /// Get monitor footer information
        /// </summary>
        /// <returns></returns>
        public virtual string GetMonitorFooter(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorFooter(format);
        }

        public virtual void ValidateVersion()
        {
            BinaryFileUtility.ValidateVersion(this, "Version", Version, CurrentVersion);
        }
    }
}
