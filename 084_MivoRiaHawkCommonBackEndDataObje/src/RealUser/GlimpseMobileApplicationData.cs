/*
 * Holds a mobile app's details for a real-user record: app version, bundle id, device and OS
 * identifiers, and screen size. It moves them between a versioned binary stream, a JSON dictionary
 * and random test values. Binary Write and Read handle the base class first, then the fields in a
 * fixed order, with the bundle id added from version 2. JSON Read keeps device and OS values as
 * raw strings in their own fields and sets _readFromJson, and Equals uses that flag to choose
 * between comparing those strings and comparing the numeric ids. Randomize clears the object,
 * draws a version, then fills every field from keyed parameters that callers may override.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

#nullable enable

// ReSharper disable CommentTypo
// ReSharper disable RedundantIfElseBlock

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [SuppressMessage("ReSharper", "SwitchStatementMissingSomeEnumCasesNoDefault")]
    [DataContract]
    [Serializable]
    public class GlimpseMobileApplicationData : BaseVersionedData,
        ICloneable,
        IEquatable<GlimpseMobileApplicationData>,
        IInvalidInput,
        IJsonReaderWriter,
        IRandomize
    {
        /// <summary>
        /// Binary records below version 2 carry no bundle id; Write, Read and Randomize all test
        /// this same threshold.
        /// </summary>
        public const byte CurrentVersionValue = 2;
        #region parameters
        // keep in alpha order
        public const string ParameterApplicationVersion = "mav";
        public const string ParameterBundleId = "bun";
        public const string ParameterMobileDeviceType = "mt";
        public const string ParameterOperatingSystem = "os";
        public const string ParameterOperatingSystemVersion = "osv";
        /// <summary>
        /// Short JSON keys read and written by the dictionary overloads of Read and Write; height
        /// and width go through GlimpseDetailsRecord.ValidateScreenDimension on read.
        /// </summary>
        public const string ParameterScreenHeight = "dh";
        public const string ParameterScreenWidth = "dw";
        #endregion
        #region class name
        /// <summary>
        /// Prefix for every randomize key below, so a caller overrides a value with a key such as
        /// "GlimpseMobileApplicationData.ScreenWidth".
        /// </summary>
        public const string ClassName = "GlimpseMobileApplicationData";
        #endregion
        #region randomize
        // IMPORTANT ! For Randomizing AVOID CHANGING Parameters that MUST be deterministic among JAVA, SQL and C#
        private static readonly RandomizeParameter RandomizeVersion =
            new (RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// The keys are compile-time constants, so the static RandomizeParameter fields can use
        /// them even though they are declared after those fields.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        private static readonly RandomizeParameter RandomizeBundleId =
            new EnglishStringRandomizeParameter(RandomizeBundleIdKey, 8, 24);
        public const string RandomizeBundleIdKey = ClassName + ".BundleId";

        private static readonly RandomizeParameter RandomizeApplicationVersion =
            new (RandomizeApplicationVersionKey, 1, 10);
        public const string RandomizeApplicationVersionKey = ClassName + ".ApplicationVersion";

        private static readonly RandomizeParameter RandomizeMobileBrandTypeId =
            new (RandomizeMobileBrandTypeIdKey, 1, 10);
        public const string RandomizeMobileBrandTypeIdKey = ClassName + ".MobileBrandTypeId";

        /// <summary>
        /// Randomize turns a drawn 0 into null, so a zero appears only if a caller's override
        /// allows it.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMobileDeviceMajorVersion =
            new (RandomizeMobileDeviceMajorVersionKey, 1, 10);
        public const string RandomizeMobileDeviceMajorVersionKey = ClassName + ".MobileDeviceMajorVersion";

        /// <summary>
        /// The picked name goes into _mobileDeviceTypeJson, the JSON-only string, not into the
        /// numeric device type id.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMobileDeviceType =
            new (RandomizeMobileDeviceTypeKey, new[] { "iPad", "iPhone", "iPod" });
        public const string RandomizeMobileDeviceTypeKey = ClassName + ".MobileDeviceType";

        private static readonly RandomizeParameter RandomizeMobileDeviceTypeId =
            new (RandomizeMobileDeviceTypeIdKey, 1, 10);
        public const string RandomizeMobileDeviceTypeIdKey = ClassName + ".MobileDeviceTypeId";

        private static readonly RandomizeParameter RandomizeMobileDeviceTypeVersion =
            new (RandomizeMobileDeviceTypeVersionKey, 1, 5);
        public const string RandomizeMobileDeviceTypeVersionKey = ClassName + ".MobileDeviceTypeVersion";

        private static readonly RandomizeParameter RandomizeOperatingSystem =
            new ( RandomizeOperatingSystemKey, new[] {"iOS", "Android" });
        public const string RandomizeOperatingSystemKey = ClassName + ".OperatingSystem";

        private static readonly RandomizeParameter RandomizeOperatingSystemTypeId =
            new (RandomizeOperatingSystemTypeIdKey, 1, 10);
        public const string RandomizeOperatingSystemTypeIdKey = ClassName + ".OperatingSystemTypeId";

        /// <summary>
        /// Randomize uses this parameter for _osMajorVersion.
        /// </summary>
        private static readonly RandomizeParameter RandomizeOperatingSystemVersion =
            new (RandomizeOperatingSystemVersionKey, 1, 5);
        public const string RandomizeOperatingSystemVersionKey = ClassName + ".OperatingSystemVersion";

        /// <summary>
        /// Zero is in range; a zero height or width is then left out by the JSON Write.
        /// </summary>
        private static readonly RandomizeParameter RandomizeScreenHeight =
            new (RandomizeScreenHeightKey, 0, 5000);
        public const string RandomizeScreenHeightKey = ClassName + ".ScreenHeight";

        private static readonly RandomizeParameter RandomizeScreenWidth =
            new (RandomizeScreenWidthKey, 0, 5000);
        public const string RandomizeScreenWidthKey = ClassName + ".ScreenWidth";

        #endregion
        #region constructors
        /// <summary>
        /// Leaves every field zero or null, the same state Clear produces.
        /// </summary>
        public GlimpseMobileApplicationData() { }

        /// <summary>
        /// Copies only the stored fields. The JSON strings, _readFromJson and HasInvalidInput keep
        /// their defaults, so a copy compares by ids unless the other side was read from JSON.
        /// </summary>
        public GlimpseMobileApplicationData( GlimpseMobileApplicationData copyFrom )
            : base( copyFrom )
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
        #endregion
        #region variables
        /// <summary>
        /// Starting capacity of the dictionary built by Write(out JsonObject).
        /// </summary>
        private const int JsonDictionaryInitialSize = 13;
        // from the DB
        private const int MaxApplicationVersionLength = 16;

        private byte _mobileBrandTypeId;
        private byte _mobileDeviceTypeId;
        private byte _osMajorVersion;
        private byte _osTypeId;
        private string? _applicationVersion;
        private string? _bundleId;
        private ushort _screenHeight;
        private ushort _screenWidth;
        /// <summary>
        /// Nullable, so the binary form stores it through WriteNullable and ReadNullable rather
        /// than as a plain number.
        /// </summary>
        private ushort? _mobileDeviceMajorVersion;

        /// <summary>
        ///     These are temporary variables, will possibly remain in effect for versions 1 to 3
        /// </summary>
        private bool _readFromJson;
        /// <summary>
        /// Filled only by JSON Read and Randomize and emitted only by JSON Write. The binary form
        /// does not include them.
        /// </summary>
        private string? _mobileDeviceTypeJson;
        private string? _osTypeJson;
        private string? _osVersionJson;

        /// <summary>
        ///     The JAVA class is ASCII and may not be on it yet and is max 16 chars
        /// </summary>
        [DataMember]
        public string? ApplicationVersion
        {
            get => _applicationVersion;
            // Hands the value, the 16-character limit and the randomize key to
            // ConfigParameter.SetMember, which decides what ends up in the field.
            set => ConfigParameter.SetMember( ref _applicationVersion, value,
                MaxApplicationVersionLength, RandomizeApplicationVersionKey ); 
        }

        [DataMember]
        public string? BundleId
        {
            get => _bundleId;
            // Same path as ApplicationVersion but with a 32-character limit.
            set => ConfigParameter.SetMember( ref _bundleId, value, 32,
                RandomizeBundleIdKey );
        }

        [DataMember]
        public byte MobileBrandTypeId
        {
            get => _mobileBrandTypeId;
            set => _mobileBrandTypeId = value;
        }

        [DataMember]
        public ushort? MobileDeviceMajorVersion
        {
            get => _mobileDeviceMajorVersion;
            set => _mobileDeviceMajorVersion = value;
        }

        [DataMember]
        public byte MobileDeviceTypeId
        {
            get => _mobileDeviceTypeId;
            set => _mobileDeviceTypeId = value;
        }

        [DataMember]
        public byte OperatingSystemMajorVersion
        {
            get => _osMajorVersion;
            set => _osMajorVersion = value;
        }

        [DataMember]
        public byte OperatingSystemTypeId
        {
            get => _osTypeId;
            set => _osTypeId = value;
        }

        [DataMember]
        public ushort ScreenHeight
        {
            get => _screenHeight;
            set => _screenHeight = value;
        }

        [DataMember]
        public ushort ScreenWidth
        {
            get => _screenWidth;
            set => _screenWidth = value;
        }

        /// <summary>
        /// Key built by GlimpseDetailsRecord from width then height.
        /// </summary>
        public string ScreenDimensions => GlimpseDetailsRecord.GetKeyScreenDimensions( _screenWidth, _screenHeight );

        public string? MobileDeviceTypeJson => _mobileDeviceTypeJson;

        public string? OperatingSystemTypeJson => _osTypeJson;

        public string? OperatingSystemVersionJson => _osVersionJson;

        public override byte CurrentVersion => CurrentVersionValue;

        #endregion
        #region ICloneable
        /// <summary>
        /// Uses the copy constructor, so the JSON-only strings are not carried over.
        /// </summary>
        public object Clone() => new GlimpseMobileApplicationData( this );
        #endregion
        #region binary
        /// <summary>
        /// The field order here must match Read exactly, with the base class fields first.
        /// </summary>
        public override void Write( BinaryWriter writer )
        {
            base.Write( writer );
            var version = Version;
            BinaryFileUtility.WriteVarString1( writer, _applicationVersion );
            writer.Write( _osTypeId );
            writer.Write( _osMajorVersion );
            writer.Write( _mobileDeviceTypeId );
            BinaryFileUtility.WriteNullable( writer, _mobileDeviceMajorVersion );
            writer.Write( _mobileBrandTypeId );
            writer.Write( _screenHeight );
            writer.Write( _screenWidth );
            // Version is taken after base.Write, so the base class decides whether the bundle id
            // is written.
            if (2 <= version)
            {
                BinaryFileUtility.WriteVarString1( writer, _bundleId );
            }
            // Closes the record; Read consumes this marker with ReadEndOfRecord.
            BinaryFileUtility.WriteEndOfRecord( writer );
        }

        public override void Read( BinaryReader reader )
        {
            // Cleared so that Equals compares numeric ids for binary-loaded objects.
            _readFromJson = false;
            base.Read( reader );
            var version = Version;
            BinaryFileUtility.ReadVarString1( reader, ref _applicationVersion );
            _osTypeId = reader.ReadByte();
            _osMajorVersion = reader.ReadByte();
            _mobileDeviceTypeId = reader.ReadByte();
            BinaryFileUtility.ReadNullable( reader, out _mobileDeviceMajorVersion );
            _mobileBrandTypeId = reader.ReadByte();
            _screenHeight = reader.ReadUInt16();
            _screenWidth = reader.ReadUInt16();
            // Reset before the version check so a version 1 record does not keep a bundle id from
            // an earlier read.
            _bundleId = null;
            if (2 <= version)
            {
                BinaryFileUtility.ReadVarString1( reader, ref _bundleId );
            }
            BinaryFileUtility.ReadEndOfRecord( reader );
        }
        #endregion
        #region IJsonReader, IJsonWriter
        /// <summary>
        /// Reset by Clear; ValidateScreenDimension receives this instance during JSON Read.
        /// </summary>
        public bool HasInvalidInput { get; set; }
        public string? InvalidDataLabel { get; set; }

        public string LabelPrefix => "mobile-app";

        public void Write( out JsonObject writer )
        {
            var dict = new Dictionary<string, JsonObject>( JsonDictionaryInitialSize );
            Write( dict ); //ONLY this overload deals with sub-classes
            writer = new JsonObject( dict );
        }

        /// <summary>
        /// Emits only non-empty strings and positive dimensions, so a zero screen size or a missing
        /// string has no key at all. The numeric ids and versions are never written to JSON.
        /// </summary>
        public override void Write( IDictionary<string, JsonObject> writer )
        {
            if (!string.IsNullOrEmpty( _applicationVersion ))
                writer.Add( ParameterApplicationVersion, new JsonObject( _applicationVersion ));
            if (!string.IsNullOrEmpty( _bundleId ))
                writer.Add( ParameterBundleId, new JsonObject( _bundleId ));
            if (!string.IsNullOrEmpty( _mobileDeviceTypeJson ))
                writer.Add( ParameterMobileDeviceType, new JsonObject( _mobileDeviceTypeJson ));
            if (!string.IsNullOrEmpty( _osTypeJson ))
                writer.Add( ParameterOperatingSystem, new JsonObject( _osTypeJson ));
            if (!string.IsNullOrEmpty( _osVersionJson ))
                writer.Add( ParameterOperatingSystemVersion, new JsonObject( _osVersionJson ));
            if (0 < _screenHeight)
                writer.Add( ParameterScreenHeight, new JsonObject( (long)_screenHeight ));
            if (0 < _screenWidth)
                writer.Add( ParameterScreenWidth, new JsonObject( (long)_screenWidth ));
        }

        /// <summary>
        /// Validates that the value is a dictionary before reading, and always clears old values
        /// first.
        /// </summary>
        public void Read( JsonObject reader )
        {
            reader.ValidateDictionary();
            var dict = reader.DictionaryObject;
            Read( dict, true );
        }

        public void Read( IDictionary<string, JsonObject> reader, bool doClear )
        {
            // Set before anything else so Equals treats this object as JSON-loaded even if no key
            // is present.
            _readFromJson = true;

            // With doClear false, keys missing from the input leave the current values in place,
            // merging into the object.
            if (doClear)
                Clear();

            // Strings go through the property setters so the length limits apply, while the device
            // and OS strings below are stored directly.
            if (reader.TryGetValue( ParameterApplicationVersion, out var obj ))
                ApplicationVersion = obj.StringObject;
            if (reader.TryGetValue( ParameterBundleId, out obj ))
                BundleId = obj.StringObject;
            if (reader.TryGetValue( ParameterMobileDeviceType, out obj ))
                _mobileDeviceTypeJson = obj.StringObject;
            if (reader.TryGetValue( ParameterOperatingSystem, out obj ))
                _osTypeJson = obj.StringObject;
            if (reader.TryGetValue( ParameterOperatingSystemVersion, out obj ))
                _osVersionJson = obj.StringObject;

            // The label "height" or "width" and this instance are passed so the validator can
            // report which dimension was bad.
            if (reader.TryGetValue( ParameterScreenHeight, out obj ))
                _screenHeight = 
                    GlimpseDetailsRecord.ValidateScreenDimension( obj, "height", this );
            if (reader.TryGetValue( ParameterScreenWidth, out obj ))
                _screenWidth = 
                    GlimpseDetailsRecord.ValidateScreenDimension( obj, "width", this );
        }
        #endregion
        #region more methods
        /// <summary>
        /// Leaves _readFromJson, InvalidDataLabel and the base Version as they are.
        /// </summary>
        public void Clear()
        {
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

        /// <summary>
        /// The format argument is not used here. Null strings show as a non-breaking space, a null
        /// device version shows as 0, and the JSON-only strings are not listed.
        /// </summary>
        public override string GetMonitorContent( MonitorFormat format )
        {
            var html = new HtmlWriter();
            html.TableKeyValueRecord( "Application-Version", _applicationVersion ?? "&nbsp;" );
            html.TableKeyValueRecord( "Bundle-ID", _bundleId ?? "&nbsp;" );
            html.TableKeyValueRecord( "Mobile-Brand-Type-ID", _mobileBrandTypeId );
            html.TableKeyValueRecord( "Mobile-Device-Type-ID", _mobileDeviceTypeId );
            html.TableKeyValueRecord( "Mobile-Device-Version", _mobileDeviceMajorVersion.GetValueOrDefault() );
            html.TableKeyValueRecord( "OS-Version", _osMajorVersion );
            html.TableKeyValueRecord( "OS-Type-ID", _osTypeId );
            html.TableKeyValueRecord( "Screen-Height", _screenHeight );
            html.TableKeyValueRecord( "Screen-Width", _screenWidth );
            return html.ToString();
        }

        /// <summary>
        /// If either side was read from JSON, the base comparison is skipped and the OS and device
        /// checks compare the raw JSON strings instead of the ids. For example, two JSON-loaded
        /// objects with the same "os" string are equal even if their _osTypeId values differ.
        /// Bundle id, app version and screen size are always compared.
        /// </summary>
        public bool Equals( GlimpseMobileApplicationData? other)
        {
            var readFromJson = _readFromJson || other!._readFromJson ;

            return (readFromJson || base.Equals( other ))
                   && (readFromJson ? string.Equals( _osTypeJson, other._osTypeJson ) : _osMajorVersion.Equals( other._osMajorVersion ))
                   && (readFromJson ? string.Equals( _osVersionJson, other._osVersionJson ) :
                       (_osTypeId.Equals( other._osTypeId ) && _osMajorVersion.Equals( other._osMajorVersion )))
                   && (readFromJson ? string.Equals( _mobileDeviceTypeJson, other._mobileDeviceTypeJson ) :
                       (_mobileBrandTypeId.Equals( other._mobileBrandTypeId ) &&
                        _mobileDeviceTypeId.Equals( other._mobileDeviceTypeId ) &&
                        _mobileDeviceMajorVersion.Equals( other._mobileDeviceMajorVersion )))
                   && string.Equals( _bundleId, other._bundleId )
                   && string.Equals( _applicationVersion, other._applicationVersion )
                   && _screenHeight.Equals( other._screenHeight )
                   && _screenWidth.Equals( other._screenWidth );
        }

        /// <summary>
        /// Delegates to RandomizeUtility, passing this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, 
            IDictionary<string, RandomizeParameter> parameters )
        {
            return RandomizeUtility.GetVersionParameters( version, parameters, 
                CurrentVersionValue, RandomizeVersionKey );
        }

        /// <summary>
        /// Version is drawn first because the bundle id depends on it. Clear runs first so nothing
        /// from an earlier state remains.
        /// </summary>
        public void Randomize( IDictionary<string, RandomizeParameter> parameters )
        {
            Clear();
            Version = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
            var version = Version;
            ApplicationVersion = string.Format( CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}",
                RandomizeUtility.RandomByte( parameters, RandomizeApplicationVersion ),
                RandomizeUtility.RandomByte( parameters, RandomizeApplicationVersion ),
                RandomizeUtility.RandomByte( parameters, RandomizeApplicationVersion ),
                RandomizeUtility.RandomByte( parameters, RandomizeApplicationVersion ) );
            _mobileBrandTypeId = RandomizeUtility.RandomByte( parameters, RandomizeMobileBrandTypeId );
            _mobileDeviceMajorVersion = RandomizeUtility.RandomUShort( parameters, RandomizeMobileDeviceMajorVersion );
            // Zero is stored as null so it matches how an absent device version is held.
            if (0 == _mobileDeviceMajorVersion)
                _mobileDeviceMajorVersion = null;
            _mobileDeviceTypeId = RandomizeUtility.RandomByte( parameters, RandomizeMobileDeviceTypeId );
            _mobileDeviceTypeJson = RandomizeUtility.RandomString( parameters, RandomizeMobileDeviceType );
            _osMajorVersion = RandomizeUtility.RandomByte( parameters, RandomizeOperatingSystemVersion );
            _osTypeJson = RandomizeUtility.RandomString( parameters, RandomizeOperatingSystem );
            _osTypeId = RandomizeUtility.RandomByte( parameters, RandomizeOperatingSystemTypeId );
            _screenHeight = RandomizeUtility.RandomUShort( parameters, RandomizeScreenHeight );
            _screenWidth = RandomizeUtility.RandomUShort( parameters, RandomizeScreenWidth );

            // Matches the binary form: records below version 2 get no bundle id, which Clear has
            // already set to null.
            if (2 <= version)
            {
                BundleId = RandomizeUtility.RandomString( parameters, RandomizeBundleId );
            }
        }
        #endregion
    }
}
