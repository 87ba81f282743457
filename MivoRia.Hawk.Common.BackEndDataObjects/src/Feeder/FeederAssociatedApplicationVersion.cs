/*
 * Holds one application-version record for a feeder: the application's type, build and
 * configuration kinds, a version string of up to 64 characters, a change date, an integer id that
 * also serves as the key, an active flag and an optional object type and id pair. The fields move
 * through several encodings that must stay in step: a fixed-order binary layout for version 1 and
 * BSON above it, a positional JSON array, and string-keyed and byte-keyed JSON dictionaries. The
 * Version value held by the base class picks the binary path, so each binary Read and Write calls
 * the base method first. Other members fill the fields with random test values, render HTML
 * monitor tables, and compare or copy instances.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [Serializable]
    [CPDataContract( 1 )]
    [DataContract]
    public class FeederAssociatedApplicationVersion : BaseVersionedData, IBinaryReaderWriter, ICloneable, IDataValidator, IEquatable<FeederAssociatedApplicationVersion>, IIsActive,
        IJsonReaderWriter, IJsonReaderWriterByteDictionary, IKey, IMonitorHeaderContentFooterPivoted, IRandomize
    {
        #region Constants

        /// <summary>
        /// Version 2 is current, and the binary Write and Read send any Version above 1 through
        /// BSON, so only version 1 uses the hand-written field layout further down.
        /// </summary>
        public const byte                 CurrentVersionValue                        = 2;
        public const string               ClassName                                  = "FeederAssociatedApplicationVersion";
        /// <summary>
        /// Each randomize key is the class name plus a member name, for example
        /// "FeederAssociatedApplicationVersion.Id". Each key is handed to its matching
        /// RandomizeParameter below, and the ApplicationVersion key is also passed to that
        /// property's setter.
        /// </summary>
        public const string               RandomizeVersionKey                        = ClassName + ".Version";
        public const string               RandomizeApplicationBuildTypeIdKey         = ClassName + ".ApplicationBuildTypeId";
        public const string               RandomizeApplicationConfigurationTypeIdKey = ClassName + ".ApplicationConfigurationTypeId";
        public const string               RandomizeApplicationTypeIdKey              = ClassName + ".ApplicationTypeId";
        public const string               RandomizeApplicationVersionKey             = ClassName + ".ApplicationVersion";
        public const string               RandomizeChangeDateKey                     = ClassName + ".ChangeDate";
        /// <summary>
        /// Has no backing field: Randomize uses the parameter built from this key to decide whether
        /// the object id and type pair gets values at all.
        /// </summary>
        public const string               RandomizeHasObjectIdKey                    = ClassName + ".HasObjectId";
        public const string               RandomizeIdKey                             = ClassName + ".Id";
        public const string               RandomizeIsActiveKey                       = ClassName + ".IsActive";
        public const string               RandomizeObjectIdKey                       = ClassName + ".ObjectId";
        public const string               RandomizeObjectTypeIdKey                   = ClassName + ".ObjectTypeId";

        /// <summary>
        /// Slot count of the positional JSON array: the version followed by eight field values.
        /// DictionaryCapacity is also derived from it.
        /// </summary>
        private const int    JsonSizeV1                          = 9;
        /// <summary>
        /// Short names used as keys in the string-keyed JSON dictionary. Read looks fields up by
        /// these names, so renaming one stops existing data from mapping back to its field.
        /// </summary>
        private const string JsonKeyApplicationBuildTypeId       = "BT";
        private const string JsonKeyApplicationConfigurationTypeId = "CT";
        private const string JsonKeyApplicationTypeId            = "AP";
        private const string JsonKeyApplicationVersion           = "AV";
        private const string JsonKeyChangeDate                   = "CD";
        private const string JsonKeyId                           = "ID";
        private const string JsonKeyObjectId                     = "OI";
        private const string JsonKeyObjectTypeId                 = "OT";
        private const string JsonKeyIsActive                     = "A";

        /// <summary>
        /// Keys 1 to 9 for the byte-keyed dictionary. Several properties reuse them as CPMember
        /// ordinals, and the literal ordinals 1, 2, 3 and 8 on the other properties equal these
        /// constants, so both numberings must change together.
        /// </summary>
        private const byte ByteKeyApplicationBuildTypeId       = 1;
        private const byte ByteKeyApplicationConfigurationTypeId = 2;
        private const byte ByteKeyApplicationTypeId            = 3;
        private const byte ByteKeyApplicationVersion           = 4;
        private const byte ByteKeyChangeDate                   = 5;
        private const byte ByteKeyId                           = 6;
        private const byte ByteKeyObjectId                     = 7;
        private const byte ByteKeyObjectTypeId                 = 8;
        private const byte ByteKeyIsActive                     = 9;

        #endregion

        #region Variables

        /// <summary>
        /// The three enum fields are written as single bytes in the version 1 binary layout, so
        /// their underlying values must fit in 0 to 255.
        /// </summary>
        private AvailableApplicationBuildType         _applicationBuildTypeId;
        private AvailableApplicationConfigurationType _applicationConfigurationTypeId;
        private AvailableApplicationType              _applicationTypeId;
        /// <summary>
        /// Optional pair naming the object the record belongs to. A null type makes ToString print
        /// "System" and the monitor show a System row, and Randomize sets both members or neither.
        /// </summary>
        private AvailableObjectType?                  _objectTypeId;
        private bool                                  _isActive;
        /// <summary>
        /// While the record is active, IsDataValid rejects DateTime.MinValue here.
        /// </summary>
        private DateTime                              _changeDate;
        /// <summary>
        /// Must be positive for IsDataValid. It is also exposed, boxed, through Key.
        /// </summary>
        private int                                   _id;
        private long?                                 _objectId;
        private String                                _applicationVersion;

        #endregion

        #region Properties

        /// <summary>
        /// The CPMember ordinal matches ByteKeyApplicationBuildTypeId, as the ordinals on the
        /// following properties match their byte keys.
        /// </summary>
        [CPMember( 1 )]
        [DataMember]
        public AvailableApplicationBuildType ApplicationBuildTypeId
        {
            get => _applicationBuildTypeId;
            set => _applicationBuildTypeId = value;
        }

        [CPMember( 2 )]
        [DataMember]
        public AvailableApplicationConfigurationType ApplicationConfigurationTypeId
        {
            get => _applicationConfigurationTypeId;
            set => _applicationConfigurationTypeId = value;
        }

        [CPMember( 3 )]
        [DataMember]
        public AvailableApplicationType ApplicationTypeId
        {
            get => _applicationTypeId;
            set => _applicationTypeId = value;
        }

        [CPMember( 8 )]
        [DataMember]
        public AvailableObjectType? ObjectTypeId
        {
            get => _objectTypeId;
            set => _objectTypeId = value;
        }

        /// <summary>
        /// IgnoreDataMember keeps IsActive out of DataContract serialization, unlike the other
        /// properties. The binary and dictionary forms still carry it.
        /// </summary>
        [CPMember( ByteKeyIsActive )]
        [IgnoreDataMember]
        public bool IsActive
        {
            get => _isActive;
            set => _isActive = value;
        }

        [CPMember( ByteKeyChangeDate )]
        [DataMember]
        public DateTime ChangeDate
        {
            get => _changeDate;
            set => _changeDate = value;
        }

        /// <summary>
        /// Marked required, and the id must also be positive for IsDataValid.
        /// </summary>
        [CPMember( ByteKeyId, IsRequired = true )]
        [DataMember]
        public int Id
        {
            get => _id;
            set => _id = value;
        }

        [CPMember( ByteKeyObjectId )]
        [DataMember]
        public long? ObjectId
        {
            get => _objectId;
            set => _objectId = value;
        }

        /// <summary>
        /// Max = 64 here matches the 64 passed to SetMember in the setter.
        /// </summary>
        [CPMember( ByteKeyApplicationVersion, Max = 64UL, IsRequired = true, IsNullable = false )]
        [DataMember]
        public String ApplicationVersion
        {
            get => _applicationVersion;
            // Null becomes an empty string before SetMember runs, so the stored value is never
            // null after a set through this property. SetMember also receives the 64 limit and the
            // randomize key.
            set => ConfigParameter.SetMember( ref _applicationVersion, value ?? String.Empty, 64,
                                              RandomizeApplicationVersionKey );
        }

        /// <summary>
        /// Virtual so a derived type can demand a longer array. Read(JsonObject) checks this size
        /// only after it has read the version slot.
        /// </summary>
        public virtual int JsonSize => JsonSizeV1;

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// With nine slots this comes to 9 * 2 + 1 = 19.
        /// </summary>
        public override int DictionaryCapacity => JsonSizeV1 * 2 + 1;

        /// <summary>
        /// Boxes _id on every access, so lookups compare the boxed int values.
        /// </summary>
        public object Key => _id;


        /// <summary>
        /// Lists only the current version, 2, so randomized instances take the BSON binary path.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion                   = new RandomizeParameter( RandomizeVersionKey, new long[] { CurrentVersionValue } );
        private static readonly RandomizeParameter RandomizeApplicationBuildTypeId    = new RandomizeParameter( RandomizeApplicationBuildTypeIdKey, new long[] { 1, 2 } );
        private static readonly RandomizeParameter RandomizeApplicationConfigurationTypeId =
           new RandomizeParameter( RandomizeApplicationConfigurationTypeIdKey,
                                   new long[] { 1, 2, 3, 4 } );
        /// <summary>
        /// Given a range of 1 to 10 instead of an explicit list of values.
        /// </summary>
        private static readonly RandomizeParameter RandomizeApplicationTypeId            = new RandomizeParameter( RandomizeApplicationTypeIdKey, 1, 10 );
        /// <summary>
        /// Random English strings with lengths bounded by 1 and 10, well inside the 64-character
        /// limit of ApplicationVersion.
        /// </summary>
        private static readonly RandomizeParameter RandomizeApplicationVersion           = new EnglishStringRandomizeParameter( RandomizeApplicationVersionKey, 1, 10 );
        private static readonly RandomizeParameter RandomizeChangeDate                   = new RandomizeParameter( RandomizeChangeDateKey, 0, 100 );
        private static readonly RandomizeParameter RandomizeId                           = new RandomizeParameter( RandomizeIdKey, 1, 100 );
        private static readonly RandomizeParameter RandomizeIsActive                     = new RandomizeParameter( RandomizeIsActiveKey, new long[] { 0, 1 } );
        /// <summary>
        /// Lists 1 four times and 0 once. If values are drawn evenly from the list, four draws in
        /// five produce an object id and type.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasObjectId                  = new RandomizeParameter( RandomizeHasObjectIdKey, new long[] { 1, 1, 1, 1, 0 } );
        private static readonly RandomizeParameter RandomizeObjectId                     = new RandomizeParameter( RandomizeObjectIdKey, 1, 10 );
        /// <summary>
        /// Restricted to the two object types that GetMonitorContent turns into anchors.
        /// </summary>
        private static readonly RandomizeParameter RandomizeObjectTypeId                 = new RandomizeParameter( RandomizeObjectTypeIdKey, new long[] { (long)AvailableObjectType.Machine, (long)AvailableObjectType.SyntheticLocation } );

        #endregion

        #region Public Methods

        /// <summary>
        /// Adjusts a parameter set for the requested format version through RandomizeUtility,
        /// passing this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
        {
            return RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
        }

        #endregion

        #region Constructors

        public FeederAssociatedApplicationVersion()
        {
        }

        /// <summary>
        /// Sets only the id. Every other field keeps its default, and ApplicationVersion stays null
        /// because the setter is not used.
        /// </summary>
        public FeederAssociatedApplicationVersion( int id )
        {
            _id = id;
        }

        /// <summary>
        /// Builds the record from an AssociatedApplicationVersion and marks it active. Fields are
        /// assigned directly, so a null version string is kept as null and the 64-character
        /// handling in the setter does not run.
        /// </summary>
        public FeederAssociatedApplicationVersion( AssociatedApplicationVersion data )
        {
            _isActive                        = true;
            _applicationBuildTypeId          = (AvailableApplicationBuildType)data.ApplicationBuildTypeId;
            _applicationConfigurationTypeId  = (AvailableApplicationConfigurationType)data.ApplicationConfigurationTypeId;
            // Cast through byte first, so only the low eight bits of the source value reach the
            // enum.
            _applicationTypeId               = (AvailableApplicationType)(byte)data.ApplicationTypeId;
            _applicationVersion              = data.ApplicationVersion;
            _changeDate                      = data.ChangeDate;
            _id                              = data.Id;
            _objectId                        = data.ObjectId;
            // A null source ObjectTypeId stays null after this nullable cast.
            _objectTypeId                    = (AvailableObjectType?)data.ObjectTypeId;
        }

        /// <summary>
        /// Copies all nine fields one by one. The only reference-type field is the string, so the
        /// copy shares no mutable state with the source.
        /// </summary>
        public FeederAssociatedApplicationVersion( FeederAssociatedApplicationVersion copyFrom )
        {
            _applicationBuildTypeId         = copyFrom._applicationBuildTypeId;
            _applicationConfigurationTypeId = copyFrom._applicationConfigurationTypeId;
            _applicationTypeId              = copyFrom._applicationTypeId;
            _applicationVersion             = copyFrom._applicationVersion;
            _changeDate                     = copyFrom._changeDate;
            _id                             = copyFrom._id;
            _isActive                       = copyFrom._isActive;
            _objectId                       = copyFrom._objectId;
            _objectTypeId                   = copyFrom._objectTypeId;
        }

        #endregion

        #region object

        /// <summary>
        /// Produces text such as "Machine=5: &lt;application type&gt; (&lt;build&gt;,
        /// &lt;configuration&gt;) - 1.2" when an object type is set. With no object type the prefix
        /// is "System", and a null object id prints as an empty string after "=".
        /// </summary>
        public override string ToString()
        {
            return (_objectTypeId.HasValue ? string.Format( "{0}={1}", _objectTypeId.Value, _objectId ) : "System") +
                   String.Format( ": {0} ({1}, {2}) - {3}", _applicationTypeId, _applicationBuildTypeId, _applicationConfigurationTypeId, _applicationVersion );
        }

        #endregion

        /// <summary>
        ///         Does a quick sanity check of the data, returning true if the data appears valid, false otherwise
        /// </summary>
        /// <returns></returns>
        public bool IsDataValid()
        {
            // Valid means a positive id and, while active, a change date other than
            // DateTime.MinValue. For example, id 0 gives false; id 5, inactive, MinValue gives
            // true; id 5, active, MinValue gives false.
            return 0 < _id && (!_isActive || !_changeDate.Equals( DateTime.MinValue ));
        }

        #region IClone

        public object Clone()
        {
            // Goes through the copy constructor, so the clone holds the same nine field values.
            return new FeederAssociatedApplicationVersion( this );
        }

        #endregion

        #region IBinaryReaderWriter

        /// <summary>
        /// base.Write runs first because the Version it deals with decides the layout that follows.
        /// </summary>
        public override void Write( System.IO.BinaryWriter writer )
        {
            base.Write( writer );

            if ( Version > 1 )
            {
                // For version 2 and above the whole object goes through JsonObject.WriteBson and
                // the manual layout below is skipped.
                JsonObject.WriteBson( this, writer, true, 4 );
                return;
            }

            // Version 1 layout, field by field. Read must consume exactly this order: three enum
            // bytes, the version string, the change date, a 32-bit id, the active flag, a nullable
            // object id and a nullable object type byte.
            writer.Write( (byte)_applicationBuildTypeId );
            writer.Write( (byte)_applicationConfigurationTypeId );
            writer.Write( (byte)_applicationTypeId );
            writer.WriteVarString1( _applicationVersion );
            writer.WriteDateTime( _changeDate );
            writer.Write( _id );
            writer.Write( _isActive );
            writer.WriteNullable( _objectId );
            // The object type is narrowed to byte? here, and Read widens it back from a byte.
            writer.WriteNullable( (byte?)_objectTypeId );
            // Closes the record. Read checks for the marker with ReadEndOfRecord after reading the
            // last field.
            writer.WriteEndOfRecord();
        }

        public override void Read( System.IO.BinaryReader reader )
        {
            base.Read( reader );

            // Version was just set by base.Read, so it is the stored value, not CurrentVersion,
            // that picks BSON or the manual layout.
            if ( Version > 1 )
            {
                JsonObject.ReadBson( this, reader, true );
                return;
            }

            // Mirrors the version 1 order in Write. Reading a field out of order shifts every
            // field after it.
            _applicationBuildTypeId          = (AvailableApplicationBuildType)reader.ReadByte();
            _applicationConfigurationTypeId  = (AvailableApplicationConfigurationType)reader.ReadByte();
            _applicationTypeId               = (AvailableApplicationType)reader.ReadByte();
            reader.ReadVarString1( ref _applicationVersion );
            reader.ReadDateTime( ref _changeDate );
            _id                              = reader.ReadInt32();
            _isActive                        = reader.ReadBoolean();
            reader.ReadNullable( out _objectId );
            // The nullable byte goes into a local first, because an out argument cannot take the
            // enum-typed field directly.
            reader.ReadNullable( out byte? objectType );
            _objectTypeId                    = (AvailableObjectType?)objectType;

            reader.ReadEndOfRecord();
        }

        #endregion

        #region IJsonReaderWriter

        /// <summary>
        /// Builds a positional array: the version in slot 0, then build, configuration and
        /// application type, version string, change date and id, then the object id and object type
        /// slots. Read(JsonObject) depends on these positions.
        /// </summary>
        public void Write( out JsonObject writer )
        {
            var list = new List<JsonObject>( JsonSize );
            list.Add( new JsonObject( (long)Version ) );
            list.Add( new JsonObject( (long)_applicationBuildTypeId ) );
            list.Add( new JsonObject( (long)_applicationConfigurationTypeId ) );
            // The application type goes in as a byte while the other two enums go in as longs.
            // Read takes each of them back through IntegerObject.
            list.Add( new JsonObject( (byte)_applicationTypeId ) );
            list.Add( new JsonObject( _applicationVersion ) );
            list.Add( new JsonObject( _changeDate ) );
            list.Add( new JsonObject( (long)_id ) );
            // A null object id still takes a slot, as a null JSON value, so the object type keeps
            // its position; Read tests IsNull at the same index.
            if ( _objectId == null )
                list.Add( new JsonObject( (string)null ) );
            else
                list.Add( new JsonObject( _objectId.Value ) );
            if ( _objectTypeId == null )
                list.Add( new JsonObject( (string)null ) );
            else
                list.Add( new JsonObject( (long)(int)_objectTypeId.Value ) );

            // The list is sized from JsonSize, so a derived type that grows JsonSize gets room for
            // its own slots.
            writer = new JsonObject( list );
        }

        public void Read( JsonObject reader )
        {
            // The first check uses the version 1 size so that the version slot can be read safely
            // before JsonSize is consulted.
            reader.ValidateArray( JsonSizeV1 );

            IList<JsonObject> readerArray = reader.ArrayObject;
            int               offset      = 0;

            // offset advances by one on every read, so each line depends on the lines above being
            // in the order Write used.
            Version                         = (byte)readerArray[offset++].IntegerObject;

            // Rechecks the array against JsonSize, which a derived type may make larger than nine.
            reader.ValidateArray( JsonSize );

            _applicationBuildTypeId         = (AvailableApplicationBuildType)readerArray[offset++].IntegerObject;
            _applicationConfigurationTypeId = (AvailableApplicationConfigurationType)readerArray[offset++].IntegerObject;
            // Narrowed to byte before the enum cast, matching the byte Write stores.
            _applicationTypeId              = (AvailableApplicationType)(byte)readerArray[offset++].IntegerObject;
            _applicationVersion             = readerArray[offset++].StringObject;
            _changeDate                     = readerArray[offset++].DateTimeObject;
            _id                             = (int)readerArray[offset++].IntegerObject;

            JsonObject jsonId = readerArray[offset++];
            // A null slot gives a null object id; any other slot is read as an integer.
            _objectId                       = jsonId.IsNull ? (long?)null : jsonId.IntegerObject;

            JsonObject jsonType = readerArray[offset++];
            _objectTypeId                   = jsonType.IsNull ? null : (AvailableObjectType?)jsonType.IntegerObject;
        }

        #endregion

        #region IJsonReaderWriterDictionary

        /// <summary>
        /// Writes each field under its short string key. The enum fields are passed as longs
        /// together with their type's default value.
        /// </summary>
        public override void Write( IDictionary<string, JsonObject> writer )
        {
            var serializer = new JsonSerializationBuilder( writer );
            serializer.AddEntry( JsonKeyApplicationBuildTypeId, (long)_applicationBuildTypeId, (long)default( AvailableApplicationBuildType ) )
                      .AddEntry( JsonKeyApplicationConfigurationTypeId, (long)_applicationConfigurationTypeId, (long)default( AvailableApplicationConfigurationType ) )
                      .AddEntry( JsonKeyApplicationTypeId, (long)_applicationTypeId, (long)default( AvailableApplicationType ) )
                      .AddEntry( JsonKeyApplicationVersion, _applicationVersion )
                      .AddEntry( JsonKeyChangeDate, _changeDate )
                      .AddEntry( JsonKeyId, _id )
                      .AddEntry( JsonKeyIsActive, _isActive )
                      .AddEntry( JsonKeyObjectId, _objectId )
                      .AddEntry( JsonKeyObjectTypeId, (long?)_objectTypeId );
        }

        /// <summary>
        /// Reads each field by key, so entry order in the dictionary does not matter. Enums are
        /// read back as bytes.
        /// </summary>
        public override void Read( IDictionary<string, JsonObject> reader )
        {
            var deserializer = new JsonDeserializer( reader );
            _applicationBuildTypeId          = (AvailableApplicationBuildType)deserializer.GetByte( JsonKeyApplicationBuildTypeId );
            _applicationConfigurationTypeId  = (AvailableApplicationConfigurationType)deserializer.GetByte( JsonKeyApplicationConfigurationTypeId );
            _applicationTypeId               = (AvailableApplicationType)deserializer.GetByte( JsonKeyApplicationTypeId );
            _applicationVersion              = deserializer.GetString( JsonKeyApplicationVersion );
            _changeDate                      = deserializer.GetDateTime( JsonKeyChangeDate );
            _id                              = deserializer.GetInt( JsonKeyId );
            _isActive                        = deserializer.GetBool( JsonKeyIsActive );
            _objectId                        = deserializer.GetLongNullable( JsonKeyObjectId );
            // The object type goes out as long? but comes back through GetByteNullable, so its
            // values must fit in a byte here as well.
            _objectTypeId                    = (AvailableObjectType?)deserializer.GetByteNullable( JsonKeyObjectTypeId );
        }

        #endregion

        #region IJsonReaderWriterByteDictionary

        /// <summary>
        /// Same field set and value forms as the string-keyed writer, keyed by the ByteKey
        /// constants.
        /// </summary>
        public void Write( IDictionary<byte, JsonObject> writer )
        {
            var serializer = new JsonSerializationByteBuilder( writer );
            serializer.AddEntry( ByteKeyApplicationBuildTypeId, (long)_applicationBuildTypeId, (long)default( AvailableApplicationBuildType ) )
                      .AddEntry( ByteKeyApplicationConfigurationTypeId, (long)_applicationConfigurationTypeId, (long)default( AvailableApplicationConfigurationType ) )
                      .AddEntry( ByteKeyApplicationTypeId, (long)_applicationTypeId, (long)default( AvailableApplicationType ) )
                      .AddEntry( ByteKeyApplicationVersion, _applicationVersion )
                      .AddEntry( ByteKeyChangeDate, _changeDate )
                      .AddEntry( ByteKeyId, _id )
                      .AddEntry( ByteKeyIsActive, _isActive )
                      .AddEntry( ByteKeyObjectId, _objectId )
                      .AddEntry( ByteKeyObjectTypeId, (long?)_objectTypeId );
        }

        /// <summary>
        /// Mirrors the string-keyed Read, using ByteKey constants in place of the short names.
        /// </summary>
        public void Read( IDictionary<byte, JsonObject> reader )
        {
            var deserializer = new JsonByteDeserializer( reader );
            _applicationBuildTypeId          = (AvailableApplicationBuildType)deserializer.GetByte( ByteKeyApplicationBuildTypeId );
            _applicationConfigurationTypeId  = (AvailableApplicationConfigurationType)deserializer.GetByte( ByteKeyApplicationConfigurationTypeId );
            _applicationTypeId               = (AvailableApplicationType)deserializer.GetByte( ByteKeyApplicationTypeId );
            _applicationVersion              = deserializer.GetString( ByteKeyApplicationVersion );
            _changeDate                      = deserializer.GetDateTime( ByteKeyChangeDate );
            _id                              = deserializer.GetInt( ByteKeyId );
            _isActive                        = deserializer.GetBool( ByteKeyIsActive );
            _objectId                        = deserializer.GetLongNullable( ByteKeyObjectId );
            _objectTypeId                    = (AvailableObjectType?)deserializer.GetByteNullable( ByteKeyObjectTypeId );
        }

        #endregion

        #region IHtmlWriter

        /// <summary>
        /// Renders a two-column HTML key and value table with the version, the fields and one row
        /// for the owning object.
        /// </summary>
        public override string GetMonitorContent( MonitorFormat format )
        {
            var writer = new HtmlWriter();
            writer.TableKeyValueRecord( "Version", Version );
            writer.TableKeyValueRecord( "ID", _id );
            writer.TableKeyValueRecord( "Application-Type", _applicationTypeId );
            writer.TableKeyValueRecord( "Application-Version", _applicationVersion );
            writer.TableKeyValueRecord( "Build-Type", _applicationBuildTypeId );
            writer.TableKeyValueRecord( "Configuration-Type", _applicationConfigurationTypeId );
            writer.TableKeyValueRecord( "Change-Date (UTC)", _changeDate );
            if ( _objectTypeId != null )
            {
                // A missing object id becomes 0 for the anchor links below.
                var objectId = _objectId ?? 0;
                switch ( _objectTypeId )
                {
                    // Machine and synthetic-location objects get an anchor that points at the
                    // matching feeder job's monitor page for this object id.
                    case AvailableObjectType.Machine:
                    {
                        writer.TableKeyValueRecord( "Machine", MonitorQuerySingleton.GetMonitorAnchor( FeederMachineJob.Instance, objectId ) );
                        break;
                    }

                    case AvailableObjectType.SyntheticLocation:
                    {
                        writer.TableKeyValueRecord( "Synthetic-Location", MonitorQuerySingleton.GetMonitorAnchor( FeederSyntheticLocationJob.Instance, objectId ) );
                        break;
                    }

                    // Any other object type shows its enum name as the key and the raw object id
                    // as the value.
                    default:
                    {
                        writer.TableKeyValueRecord( String.Format( "{0}", _objectTypeId ), _objectId );
                        break;
                    }
                }
            }
            else
            {
                // A record with no object type shows a System row, with a non-breaking space as
                // its empty value.
                writer.TableKeyValueRecord( "System", "&nbsp;" );
            }

            return writer.ToString();
        }

        /// <summary>
        /// Opens a table and writes one header row of seven columns. The table is left open so that
        /// rows from GetMonitorContentPivoted can follow it.
        /// </summary>
        public string GetMonitorHeaderPivoted( MonitorFormat format )
        {
            var writer = new HtmlWriter();
            writer.Table()
                  .Tr()
                  .Th( "ID" )
                  .Th( "Application-Type" )
                  .Th( "Application-Version" )
                  .Th( "Build" )
                  .Th( "Configuration" )
                  .Th( "Object-Type" )
                  .Th( "Object-ID" )
                  .TrEnd();

            return writer.ToString();
        }

        /// <summary>
        /// Emits one table row whose seven cells follow the header order in
        /// GetMonitorHeaderPivoted, so a column added to one needs the same column in the other.
        /// </summary>
        public string GetMonitorContentPivoted( MonitorFormat format )
        {
            var writer = new HtmlWriter();
            writer.Tr()
                  .Td( _id )
                  .Td( _applicationTypeId )
                  .Td( _applicationVersion )
                  .Td( _applicationBuildTypeId )
                  .Td( _applicationConfigurationTypeId )
                  .Td( _objectTypeId == null ? "&nbsp;" : _objectTypeId.ToString() )
                  .Td( _objectId == null ? "&nbsp;" : _objectId.ToString() );

            return writer.TrEnd()
                         .ToString();
        }

        #endregion

        /// <summary>
        /// Requires the base class to report equality first, then compares the fields one by one.
        /// The object type is compared as a nullable byte.
        /// </summary>
        public bool Equals( FeederAssociatedApplicationVersion other )
        {
            return base.Equals( other ) &&
                   _applicationBuildTypeId.Equals( other._applicationBuildTypeId ) &&
                   _applicationConfigurationTypeId.Equals( other._applicationConfigurationTypeId ) &&
                   _applicationTypeId.Equals( other._applicationTypeId ) &&
                   string.Equals( _applicationVersion, other._applicationVersion ) &&
                   _changeDate.Equals( other._changeDate ) &&
                   _id.Equals( other._id ) &&
                   ObjectUtility.Equals( _objectId, other._objectId ) &&
                   ObjectUtility.Equals( (byte?)_objectTypeId, (byte?)other._objectTypeId );
        }

        /// <summary>
        /// Fills every field from the static parameters together with the caller's dictionary. The
        /// version comes first, and the object id and type are chosen together.
        /// </summary>
        public void Randomize( IDictionary<string, RandomizeParameter> parameters )
        {
            Version                         = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
            _applicationBuildTypeId         = (AvailableApplicationBuildType)RandomizeUtility.RandomByte( parameters, RandomizeApplicationBuildTypeId );
            _applicationConfigurationTypeId = (AvailableApplicationConfigurationType)RandomizeUtility.RandomByte( parameters, RandomizeApplicationConfigurationTypeId );
            _applicationTypeId              = (AvailableApplicationType)RandomizeUtility.RandomByte( parameters, RandomizeApplicationTypeId );
            _applicationVersion             = RandomizeUtility.RandomString( parameters, RandomizeApplicationVersion );
            _changeDate                     = RandomizeUtility.RandomDateTime( parameters, RandomizeChangeDate );
            _id                             = RandomizeUtility.RandomInt( parameters, RandomizeId );
            _isActive                       = RandomizeUtility.RandomBoolean( parameters, RandomizeIsActive );

            // One draw decides the whole object pair, so a random record never has an object id
            // without a type or a type without an id.
            if ( RandomizeUtility.RandomBoolean( parameters, RandomizeHasObjectId ) )
            {
                _objectId     = RandomizeUtility.RandomLong( parameters, RandomizeObjectId );
                // The draw comes from the Machine and SyntheticLocation values listed in
                // RandomizeObjectTypeId.
                _objectTypeId = (AvailableObjectType?)RandomizeUtility.RandomByte( parameters, RandomizeObjectTypeId );
            }
            else
            {
                // Both members are cleared together, which ToString and the monitor output show as
                // System.
                _objectId     = null;
                _objectTypeId = null;
            }
        }
    }
}
