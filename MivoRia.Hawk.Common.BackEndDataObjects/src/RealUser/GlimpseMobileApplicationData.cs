/*
 * Holds the application-level details of a mobile client (application version, bundle id, OS and
 * device ids, screen size) and moves them between a versioned binary record, a JSON key/value
 * dictionary, an HTML monitor table and randomized test values. Binary Read and Write handle the
 * base class first and then the fields in one fixed order, adding the bundle id only when the
 * version is above 1. The JSON path keeps device type, OS and OS version as raw strings and sets
 * _readFromJson, which makes Equals compare those strings in place of the numeric ids. Clear
 * resets the data before a full JSON read and before Randomize.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>Parameters of browser or mobile browser</summary>
    [DataContract]
    [Serializable]
    public class GlimpseMobileApplicationData : BaseVersionedData, ICloneable, IEquatable<GlimpseMobileApplicationData>, IInvalidInput, IJsonReaderWriter, IRandomize
    {
        /// <summary>Version of this def</summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>Application version</summary>
        [DataMember]
        public string ApplicationVersion
        {
            get { return _applicationVersion; }
            // The setter goes through ConfigParameter.SetMember with MaxApplicationVersionLength
            // (16) and the randomize key, so values set here and by the JSON reader take that
            // path. Binary Read and the copy constructor assign the field directly.
            set { ConfigParameter.SetMember(ref _applicationVersion, value, MaxApplicationVersionLength, RandomizeApplicationVersionKey); }
        }

        /// <summary>Bundle ID</summary>
        [DataMember]
        public string BundleId
        {
            get { return _bundleId; }
            // Passes a length limit of 32 written inline; randomized bundle ids are configured
            // below for 8 to 24 characters.
            set { ConfigParameter.SetMember(ref _bundleId, value, 32, GlimpseMobileApplicationData.RandomizeBundleIdKey); }
        }

        /// <summary>Supplied by server'</summary>
        [DataMember]
        public byte MobileBrandTypeId
        {
            get { return _mobileBrandTypeId; }
            set { _mobileBrandTypeId = value; }
        }

        /// <summary>Supplied by server'</summary>
        [DataMember]
        public ushort? MobileDeviceMajorVersion
        {
            get { return _mobileDeviceMajorVersion; }
            set { _mobileDeviceMajorVersion = value; }
        }

        /// <summary>Supplied by server</summary>
        [DataMember]
        public byte MobileDeviceTypeId
        {
            get { return _mobileDeviceTypeId; }
            set { _mobileDeviceTypeId = value; }
        }

        /// <summary>iPhone OS 3'</summary>
        [DataMember]
        public byte OperatingSystemMajorVersion
        {
            get { return _osMajorVersion; }
            set { _osMajorVersion = value; }
        }

        /// <summary>Supplied by server</summary>
        [DataMember]
        public byte OperatingSystemTypeId
        {
            get { return _osTypeId; }
            set { _osTypeId = value; }
        }

        /// <summary>Screen height in pixels</summary>
        [DataMember]
        public ushort ScreenHeight
        {
            get { return _screenHeight; }
            set { _screenHeight = value; }
        }

        /// <summary>Screen width in pixels</summary>
        [DataMember]
        public ushort ScreenWidth
        {
            get { return _screenWidth; }
            set { _screenWidth = value; }
        }

        /// <summary>Screen width and height'.'height' format</summary>
        public string ScreenDimensions { get { return GlimpseDetailsRecord.GetKeyScreenDimensions(_screenWidth, _screenHeight); } }

        /// <summary>Value of the JSON'</summary>
        public string MobileDeviceTypeJson { get { return _mobileDeviceTypeJson; } }

        /// <summary>Value of the JSON'</summary>
        public string OperatingSystemTypeJson { get { return _osTypeJson; } }

        /// <summary>Value of the JSON'</summary>
        public string OperatingSystemVersionJson { get { return _osVersionJson; } }

        /// <summary>Get the current version'</summary>
        /// <value>Version'</value>
        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        /// <summary>Does this object (sub-) contain invalid input?</summary>
        /// <value>True if it has invalid input, in which case you may want to be sparse in your logging of the contents</value>
        public bool HasInvalidInput { get; set; }

        /// <summary>Human readable'.'screenheight' or 'environment.invalidusertimings.screenwidth'</summary>
        public string InvalidDataLabel { get; set; }

        /// <summary>'environment.invalidusertimings.screenheight' or 'environment.invalidusertimings.screenwidth'</summary>
        public string LabelPrefix { get { return "mobile-app"; } }

        /// <summary>
        /// Leaves every field at its default: null strings, zero ids and sizes, and _readFromJson
        /// false.
        /// </summary>
        public GlimpseMobileApplicationData() { }
        /// <summary>
        /// Copies the binary-format fields only. The three JSON strings and _readFromJson keep
        /// their defaults (null and false), so a clone of a JSON-read object compares by numeric
        /// ids in Equals.
        /// </summary>
        public GlimpseMobileApplicationData(GlimpseMobileApplicationData copyFrom)
            : base(copyFrom)
        {
            _applicationVersion = copyFrom._applicationVersion;
            _bundleId = copyFrom._bundleId;
            _mobileBrandTypeId = copyFrom._mobileBrandTypeId;
            _mobileDeviceMajorVersion = copyFrom._mobileDeviceMajorVersion;
            _mobileDeviceTypeId = copyFrom._mobileDeviceTypeId;
            _osMajorVersion = copyFrom._osMajorVersion;
            _osTypeId = copyFrom._osTypeId;
            _screenHeight = copyFrom._screenHeight;
            _screenWidth = copyFrom._screenWidth;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility, supplying this class's current version (2) and its
            // version randomize key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public object Clone() { return new GlimpseMobileApplicationData(this); }

        /// <summary>Write version 2'</summary>
        public override void Write(BinaryWriter writer)
        {
            // The base record is written first, and Read consumes it in the same position, so
            // field order here and in Read must stay identical.
            base.Write(writer);

            // The version decides the layout: a version 1 record ends after screen width, while
            // version 2 also carries the bundle id.
            byte version = this.Version;
            writer.WriteVarString1(_applicationVersion);
            writer.Write(_osTypeId);
            writer.Write(_osMajorVersion);
            writer.Write(_mobileDeviceTypeId);
            // The device major version is written as a nullable, so an absent value round-trips as
            // null rather than 0.
            writer.WriteNullable(_mobileDeviceMajorVersion);
            writer.Write(_mobileBrandTypeId);
            writer.Write(_screenHeight);
            writer.Write(_screenWidth);
            if (1 < version) { writer.WriteVarString1(_bundleId); }
            // End marker paired with ReadEndOfRecord in Read.
            writer.WriteEndOfRecord();
        }

        /// <summary>Read version 2'</summary>
        public override void Read(BinaryReader reader)
        {
            // Marks the object as binary-sourced so Equals compares numeric ids and the base data.
            _readFromJson = false;
            // The base is read first, and Version is consulted only after it, so the version from
            // the record decides whether a bundle id follows.
            base.Read(reader);

            byte version = this.Version;
            reader.ReadVarString1(ref _applicationVersion);
            _osTypeId = reader.ReadByte();
            _osMajorVersion = reader.ReadByte();
            _mobileDeviceTypeId = reader.ReadByte();
            reader.ReadNullable(out _mobileDeviceMajorVersion);
            _mobileBrandTypeId = reader.ReadByte();
            _screenHeight = reader.ReadUInt16();
            _screenWidth = reader.ReadUInt16();

            // Reset before the conditional read so a version 1 record does not keep a bundle id
            // left over from earlier use of this object.
            this._bundleId = null;
            if (1 < version) { reader.ReadVarString1(ref _bundleId); }

            reader.ReadEndOfRecord();
        }

        /// <summary>Write to a JsonObject</summary>
        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public void Write(out JsonObject writer)
        {
            // Initial capacity 13; this object adds at most seven keys.
            var dict = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);
            Write(dict);
            writer = new JsonObject(dict);
        }

        /// <summary>Add values and values of subclasses to the dictionary</summary>
        /// <param name="writer">Add values to this dictionary</param>
        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // Only non-empty strings and non-zero screen sizes are emitted, and the numeric ids,
            // brand and OS major version are never part of the JSON. Add is used, so a dictionary
            // that already holds one of these keys makes the write fail.
            if (!string.IsNullOrEmpty(_applicationVersion)) { writer.Add(ParameterApplicationVersion, new JsonObject(_applicationVersion)); }
            if (!string.IsNullOrEmpty(_bundleId)) { writer.Add(ParameterBundleId, new JsonObject(_bundleId)); }
            if (!string.IsNullOrEmpty(_mobileDeviceTypeJson)) { writer.Add(ParameterMobileDeviceType, new JsonObject(_mobileDeviceTypeJson)); }
            if (!string.IsNullOrEmpty(_osTypeJson)) { writer.Add(ParameterOperatingSystem, new JsonObject(_osTypeJson)); }
            if (!string.IsNullOrEmpty(_osVersionJson)) { writer.Add(ParameterOperatingSystemVersion, new JsonObject(_osVersionJson)); }
            // A screen size of 0 is left out, and a later JSON read with Clear then leaves it at
            // 0, so zero round-trips as absent.
            if (0 < _screenHeight) { writer.Add(ParameterScreenHeight, new JsonObject((long)_screenHeight)); }
            if (0 < _screenWidth) { writer.Add(ParameterScreenWidth, new JsonObject((long)_screenWidth)); }
        }

        /// <summary>Parse a JsonObject</summary>
        public void Read(JsonObject reader)
        {
            // Validates that the object is a dictionary before its DictionaryObject is used.
            reader.ValidateDictionary();
            var dict = reader.DictionaryObject;
            // Always clears first, so keys missing from the JSON end up at their defaults.
            Read(dict, true);
        }

        /// <summary>Parse a JsonObject</summary>
        /// <param name="reader">Contains data to parse</param>
        /// <param name="doClear">Call Clear first?</param>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            // Set before Clear, which does not touch this flag, so it stays true for the rest of
            // the parse.
            _readFromJson = true;
            // With doClear false, keys absent from the dictionary keep their current values,
            // letting several dictionaries be merged into one object.
            if (doClear) { Clear(); }
            JsonObject obj;
            // Application version and bundle id go through their property setters, unlike the
            // three type strings below, which are stored as received.
            if (reader.TryGetValue(ParameterApplicationVersion, out obj)) { ApplicationVersion = obj.StringObject; }
            if (reader.TryGetValue(ParameterBundleId, out obj)) { BundleId = obj.StringObject; }
            if (reader.TryGetValue(ParameterMobileDeviceType, out obj)) { _mobileDeviceTypeJson = obj.StringObject; }
            if (reader.TryGetValue(ParameterOperatingSystem, out obj)) { _osTypeJson = obj.StringObject; }
            if (reader.TryGetValue(ParameterOperatingSystemVersion, out obj)) { _osVersionJson = obj.StringObject; }
            // The JsonObject and a dimension name are handed to a shared validator, together with
            // this object, which returns the value to store.
            if (reader.TryGetValue(ParameterScreenHeight, out obj)) { _screenHeight = GlimpseDetailsRecord.ValidateScreenDimension(obj, "height", this); }
            if (reader.TryGetValue(ParameterScreenWidth, out obj)) { _screenWidth = GlimpseDetailsRecord.ValidateScreenDimension(obj, "width", this); }
        }

        /// <summary>Reset all values to default'</summary>
        public void Clear()
        {
            // Does not reset _readFromJson, InvalidDataLabel or anything in the base class.
            HasInvalidInput = false;
            _applicationVersion = null;
            _bundleId = null;
            _mobileBrandTypeId = 0;
            _mobileDeviceMajorVersion = null;
            _mobileDeviceTypeId = 0;
            _mobileDeviceTypeJson = null;
            _osMajorVersion = 0;
            _osTypeId = 0;
            _osTypeJson = null;
            _osVersionJson = null;
            _screenHeight = 0;
            _screenWidth = 0;
        }

        /// <summary>Returns non-string data for monitor email'</summary>
        /// <param name="format">Format of the data to show</param>
        /// <returns>Data describing this object</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var content = new HtmlWriter();
            // A null string is shown as a non-breaking space entity so the HTML cell is not empty.
            content.TableKeyValueRecord("Application-Version", _applicationVersion ?? "&nbsp;");
            content.TableKeyValueRecord("Bundle-ID", _bundleId ?? "&nbsp;");
            content.TableKeyValueRecord("Mobile-Brand-Type-ID", _mobileBrandTypeId);
            content.TableKeyValueRecord("Mobile-Device-Type-ID", _mobileDeviceTypeId);
            // A missing device major version is displayed as 0.
            content.TableKeyValueRecord("Mobile-Device-Version", _mobileDeviceMajorVersion.GetValueOrDefault());
            content.TableKeyValueRecord("OS-Version", _osMajorVersion);
            content.TableKeyValueRecord("OS-Type-ID", _osTypeId);
            content.TableKeyValueRecord("Screen-Height", _screenHeight);
            content.TableKeyValueRecord("Screen-Width", _screenWidth);

            return (content).ToString();
        }

        [SuppressMessage("Microsoft.Globalization", "CA1310")]
        public bool Equals(GlimpseMobileApplicationData other)
        {
            // If either side came from JSON, the JSON strings for OS, OS version and device type
            // are compared in place of the numeric ids, and the base comparison is skipped; bundle
            // id, application version and screen size are compared in both cases.
            bool hasJson = _readFromJson || other._readFromJson;
            // Because hasJson short-circuits the base comparison, two objects with different base
            // data can still compare equal when either was read from JSON.
            return ((hasJson || base.Equals(other))
                && (hasJson ? (string.Equals(_osTypeJson, other._osTypeJson)) : _osMajorVersion.Equals(other._osMajorVersion))
                && (hasJson ? (string.Equals(_osVersionJson, other._osVersionJson)) : _osTypeId.Equals(other._osTypeId) && _osMajorVersion.Equals(other._osMajorVersion))
                && (hasJson ? (string.Equals(_mobileDeviceTypeJson, other._mobileDeviceTypeJson))
                : _mobileBrandTypeId.Equals(other._mobileBrandTypeId) && _mobileDeviceTypeId.Equals(other._mobileDeviceTypeId) && _mobileDeviceMajorVersion.Equals(other._mobileDeviceMajorVersion))
                && string.Equals(_bundleId, other._bundleId)
                && string.Equals(_applicationVersion, other._applicationVersion)
                && _screenHeight.Equals(other._screenHeight)
                && _screenWidth.Equals(other._screenWidth)
            );
        }

        /// <summary>Configure via parameters</summary>
        /// <param name="parameters">Parameters to configure the randomization'</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Starts from cleared fields, so values that are not drawn below (such as the OS
            // version string) stay null.
            Clear();

#pragma warning disable 618
            // The Version assignment uses a member marked obsolete, so warning 618 is suppressed
            // around this one statement. The default parameter yields the current version, 2.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
#pragma warning restore 618
            byte version = this.Version;

            ApplicationVersion = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}"
                , RandomizeUtility.RandomByte(parameters, RandomizeApplicationVersion)
                , RandomizeUtility.RandomByte(parameters, RandomizeApplicationVersion)
                , RandomizeUtility.RandomByte(parameters, RandomizeApplicationVersion)
                , RandomizeUtility.RandomByte(parameters, RandomizeApplicationVersion)
            );

            _mobileBrandTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMobileBrandTypeId);

            _mobileDeviceMajorVersion = RandomizeUtility.RandomUShort(parameters, RandomizeMobileDeviceMajorVersion);
            // A drawn 0 becomes null, so a zero major version is represented as absent, as in the
            // binary nullable.
            if (0 == _mobileDeviceMajorVersion) { _mobileDeviceMajorVersion = null; }

            _mobileDeviceTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMobileDeviceTypeId);
            // Picks one of the device names listed in RandomizeMobileDeviceType.
            _mobileDeviceTypeJson = RandomizeUtility.RandomString(parameters, RandomizeMobileDeviceType);

            // The OS major version is drawn with the OS version parameter, range 1 to 5.
            _osMajorVersion = RandomizeUtility.RandomByte(parameters, RandomizeOperatingSystemVersion);
            _osTypeJson = RandomizeUtility.RandomString(parameters, RandomizeOperatingSystem);
            _osTypeId = RandomizeUtility.RandomByte(parameters, RandomizeOperatingSystemTypeId);

            // Sizes range from 0 to 5000. A 0 would be dropped by the JSON writer.
            _screenHeight = RandomizeUtility.RandomUShort(parameters, RandomizeScreenHeight);
            _screenWidth = RandomizeUtility.RandomUShort(parameters, RandomizeScreenWidth);

            // The bundle id is only generated for versions above 1, matching the binary layout,
            // and it goes through the property setter.
            if (1 < version) { BundleId = RandomizeUtility.RandomString(parameters, RandomizeBundleId); }
        }

        /// <summary>
        /// Short JSON key names used by both the JSON writer and reader. Renaming one breaks
        /// reading JSON produced with the old name.
        /// </summary>
        public const string ParameterApplicationVersion = "mav";
        public const string ParameterBundleId = "bun";
        public const string ParameterMobileDeviceType = "mt";
        public const string ParameterOperatingSystem = "os";
        public const string ParameterOperatingSystemVersion = "osv";
        public const string ParameterScreenHeight = "dh";
        public const string ParameterScreenWidth = "dw";
        public const string ClassName = "GlimpseMobileApplicationData";
        /// <summary>
        /// Each randomize key is the class name, a dot and the member name, so every key stays
        /// unique to this class.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeBundleIdKey = ClassName + ".BundleId";
        public const string RandomizeApplicationVersionKey = ClassName + ".ApplicationVersion";
        public const string RandomizeMobileBrandTypeIdKey = ClassName + ".MobileBrandTypeId";
        public const string RandomizeMobileDeviceMajorVersionKey = ClassName + ".MobileDeviceMajorVersion";
        public const string RandomizeMobileDeviceTypeIdKey = ClassName + ".MobileDeviceTypeId";
        public const string RandomizeMobileDeviceTypeKey = ClassName + ".MobileDeviceType";
        public const string RandomizeMobileDeviceTypeVersionKey = ClassName + ".MobileDeviceTypeVersion";
        public const string RandomizeOperatingSystemKey = ClassName + ".OperatingSystem";
        public const string RandomizeOperatingSystemTypeIdKey = ClassName + ".OperatingSystemTypeId";
        public const string RandomizeOperatingSystemVersionKey = ClassName + ".OperatingSystemVersion";
        public const string RandomizeScreenHeightKey = ClassName + ".ScreenHeight";
        public const string RandomizeScreenWidthKey = ClassName + ".ScreenWidth";

        /// <summary>
        /// Version randomization defaults to CurrentVersionValue.
        /// </summary>
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Range 1 to 10, used for each of the four application version parts.
        /// </summary>
        static readonly RandomizeParameter RandomizeApplicationVersion = new RandomizeParameter(RandomizeApplicationVersionKey, 1, 10);
        /// <summary>
        /// Produces English-like strings of 8 to 24 characters for the bundle id.
        /// </summary>
        static readonly RandomizeParameter RandomizeBundleId = new EnglishStringRandomizeParameter(RandomizeBundleIdKey, 8, 24);
        static readonly RandomizeParameter RandomizeMobileBrandTypeId = new RandomizeParameter(RandomizeMobileBrandTypeIdKey, 1, 10);
        static readonly RandomizeParameter RandomizeMobileDeviceType = new RandomizeParameter(RandomizeMobileDeviceTypeKey, /*http://blogs.msdn.com/b/iemobile/archive/2008/06/11/user-agent-strings.aspx*/"iPad", "iPhone", "iPod");
        static readonly RandomizeParameter RandomizeMobileDeviceMajorVersion = new RandomizeParameter(RandomizeMobileDeviceMajorVersionKey, 1, 10);
        static readonly RandomizeParameter RandomizeMobileDeviceTypeId = new RandomizeParameter(RandomizeMobileDeviceTypeIdKey, 1, 10);
        static readonly RandomizeParameter RandomizeMobileDeviceTypeVersion = new RandomizeParameter(RandomizeMobileDeviceTypeVersionKey, 1, 5);
        static readonly RandomizeParameter RandomizeOperatingSystem = new RandomizeParameter(RandomizeOperatingSystemKey, /*http://openmobilealliance.org/tech/profiles/UAprof/ccppschema-20021212#OperatingSystem*/"iOS", "Android");
        static readonly RandomizeParameter RandomizeOperatingSystemTypeId = new RandomizeParameter(RandomizeOperatingSystemTypeIdKey, 1, 10);
        static readonly RandomizeParameter RandomizeOperatingSystemVersion = new RandomizeParameter(RandomizeOperatingSystemVersionKey, 1, 5);
        /// <summary>
        /// Height and width share the range 0 to 5000, which fits in the ushort fields.
        /// </summary>
        static readonly RandomizeParameter RandomizeScreenHeight = new RandomizeParameter(RandomizeScreenHeightKey, 0, 5000);
        static readonly RandomizeParameter RandomizeScreenWidth = new RandomizeParameter(RandomizeScreenWidthKey, 0, 5000);
        /// <summary>
        /// Initial capacity of the JSON dictionary built in Write(out JsonObject).
        /// </summary>
        const int JsonDictionaryInitialSize = 13;
        /// <summary>
        /// Length limit passed to ConfigParameter.SetMember for ApplicationVersion.
        /// </summary>
        const int MaxApplicationVersionLength = 16;
        byte _mobileBrandTypeId;
        byte _mobileDeviceTypeId;
        byte _osMajorVersion;
        byte _osTypeId;
        string _applicationVersion;
        string _bundleId;
        ushort _screenHeight;
        ushort _screenWidth;
        /// <summary>
        /// Nullable so "no device version" differs from version 0, both in the binary record and in
        /// the monitor output (shown as 0).
        /// </summary>
        ushort? _mobileDeviceMajorVersion;
        /// <summary>
        /// True after a JSON read and false after a binary read or construction. It selects which
        /// fields Equals compares.
        /// </summary>
        bool _readFromJson;
        /// <summary>
        /// Raw JSON strings with no numeric counterpart in this class. They are written back only
        /// to JSON and compared only when either side came from JSON.
        /// </summary>
        string _mobileDeviceTypeJson;
        string _osTypeJson;
        string _osVersionJson;
    }
}
