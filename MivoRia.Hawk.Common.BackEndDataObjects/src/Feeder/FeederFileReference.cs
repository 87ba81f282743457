using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.DataObjectsEF;
using FileReference = MivoRia.Hawk.Common.DataObjectsEF.FileReference;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Represents a data object of a feeder file reference.<br/>
    /// Note# Used when sending feeder files to a BLU.
    /// Entity: File_Reference where ObjectTypeId = FileObjectType.FeederFile, Id = <see cref="Id"/>.<br/>
    /// Table: FILE_REFERENCE, View: File_Reference.
    /// </summary>
    [Serializable]
    [DataContract]
    [CPDataContract( 6 )]
    public class FeederFileReference
        : BaseVersionedData
        , IDataValidator, IEquatable<FeederFileReference>
        , IIsActive // get/set IsActive
        , IJsonReaderWriter
        #region IJsonReaderWriter...
        , IJsonReaderWriterDictionary
        , IJsonReaderWriterByteDictionary
        #endregion IJsonReaderWriter...
        , IKey // Key {get;}
        , IName // Name {get;}
        , IRandomize
    {
        #region Constants...

        #region Version...

        /// <summary>
        /// The current version.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        #endregion Version...

        /// <summary>
        /// The Class's name.
        /// </summary>
        public const string ClassName = "FeederFileReference";

        #region Randomize keys...

        /// <summary>
        /// The configuration parameter key for the versioned/serialized class fields.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + "." + RandomizeParameter.NameVersion;

        /// <summary>
        /// The configuration parameter key for the <see cref="ChangeDate"/> field.
        /// </summary>
        public const string RandomizeChangeDateKey = ClassName + "." + "ChangeDate";

        /// <summary>
        /// The configuration parameter key for the <see cref="Checksum" /> field.
        /// </summary>
        public const string RandomizeChecksumKey = ClassName + "." + "Checksum";

        /// <summary>
        /// The configuration parameter key for the <see cref="DivisionId" /> field.
        /// </summary>
        public const string RandomizeDivisionIdKey = ClassName + "." + "DivisionId";

        /// <summary>
        /// The configuration parameter key for the <see cref="FileData" /> field.
        /// </summary>
        public const string RandomizeFileDataKey = ClassName + "." + "FileData";

        /// <summary>
        /// The configuration parameter key for the <see cref="FileType" /> field.
        /// </summary>
        public const string RandomizeFileTypeKey = ClassName + "." + "FileType";

        /// <summary>
        /// The configuration parameter key for the <see cref="FileName" /> field.
        /// </summary>
        public const string RandomizeFileNameKey = ClassName + "." + "FileName";

        /// <summary>
        /// The configuration parameter key for the <see cref="Id" /> field.
        /// </summary>
        public const string RandomizeIdKey = ClassName + "." + "Id";

        /// <summary>
        /// The configuration parameter key for the <see cref="IsActive" /> field.
        /// </summary>
        public const string RandomizeIsActiveKey = ClassName + "." + "IsActive";

        /// <summary>
        /// The configuration parameter key for the <see cref="ReferenceName" /> field.
        /// </summary>
        public const string RandomizeReferenceNameKey = ClassName + "." + "ReferenceName";

        #endregion Randomize keys...

        #region RandomizeParameters...

        /// <summary>
        /// The parameters to use when randomizing the version member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// The parameters to use when randomizing the figure date field.
        /// </summary>
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);

        /// <summary>
        /// The parameters to use when randomizing the <see cref="Checksum" /> field.
        /// </summary>
        private static readonly RandomizeParameter RandomizeChecksum = new EnglishStringRandomizeParameter(RandomizeChecksumKey, 32);

        /// <summary>
        /// The parameters to use when randomizing the <see cref="DivisionId" /> field.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 10, 100);

        /// <summary>
        /// The parameters to use when randomizing the <see cref="FileData" /> field.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFileData = new EnglishStringRandomizeParameter(RandomizeFileDataKey, 100, 1000);

        /// <summary>
        /// The parameters to use when randomizing the <see cref="FileType" /> field.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFileType = new EnglishStringRandomizeParameter(RandomizeFileTypeKey, 4, 16);

        /// <summary>
        /// The parameters to use when randomizing the <see cref="FileName" /> field.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFileName = new EnglishStringRandomizeParameter(RandomizeFileNameKey, 8, 16);

        /// <summary>
        /// The parameters to use when randomizing the <see cref="Id" /> field.
        /// </summary>
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);

        /// <summary>
        /// The parameters to use when randomizing the <see cref="IsActive" /> field.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);

        /// <summary>
        /// The parameters to use when randomizing the <see cref="ReferenceName" /> field.
        /// </summary>
        private static readonly RandomizeParameter RandomizeReferenceName = new EnglishStringRandomizeParameter(RandomizeReferenceNameKey, 4, 8);
        #endregion RandomizeParameters...

        #region Config limits...

        /// <summary>
        /// Configuration parameter limits for the UTC adjustment hour field.
        /// </summary>
        private static readonly ConfigParameterFloatLimits UtcHourOffsetLimits = new ConfigParameterFloatLimits(0.0, -12.0, 12.0);

        #endregion Config limits...

        #region JSON...

        /// <summary>
        /// The size of the JSON array for V3. Used to check version consistency when reading.<br/>
        /// "DI", "A", "RN", "FN", "FD", "CD", "CK", "FT", "I".
        /// </summary>
        private const int JsonSizeV3 = 9;

        /// <summary>
        /// The size of the JSON array for V1. Used to check version consistency when reading.<br/>
        /// "DI", "A", "RN", "FN", "FD", "CD", "I".
        /// </summary>
        private const int JsonSizeV1 = 7;

        /// <summary>
        /// The JSON key for the ID.
        /// </summary>
        private const string JsonKeyId = "I";

        /// <summary>
        /// The JSON key for the DivisionID.
        /// </summary>
        private const string JsonKeyDivisionId = "DI";

        /// <summary>
        /// The JSON key for the IsActive.
        /// </summary>
        private const string JsonKeyIsActive = "A";

        /// <summary>
        /// The JSON key for the ReferenceName.
        /// </summary>
        private const string JsonKeyReferenceName = "RN";

        /// <summary>
        /// The JSON key for the FileName.
        /// </summary>
        private const string JsonKeyFileName = "FN";

        /// <summary>
        /// The JSON key for the FileData.
        /// </summary>
        private const string JsonKeyFileData = "FD";

        /// <summary>
        /// The JSON key for the ChangeDate.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";

        /// <summary>
        /// The JSON key for the Checksum.
        /// </summary>
        private const string JsonKeyChecksum = "CK";

        /// <summary>
        /// The JSON key for the FileType.
        /// </summary>
        private const string JsonKeyFileType = "FT";
        #endregion JSON...

        #region Byte keys...

        /// <summary>
        /// The Byte key for the id.
        /// </summary>
        private const byte ByteKeyId = 1;

        /// <summary>
        /// The byte key for the divisionId.
        /// </summary>
        private const byte ByteKeyDivisionId = 2;

        /// <summary>
        /// The byte key for the isActive.
        /// </summary>
        private const byte ByteKeyIsActive = 3;

        /// <summary>
        /// The byte key for the referenceName.
        /// </summary>
        private const byte ByteKeyReferenceName = 4;

        /// <summary>
        /// The byte key for the fileName.
        /// </summary>
        private const byte ByteKeyFileName = 5;

        /// <summary>
        /// The byte key for the fileData.
        /// </summary>
        private const byte ByteKeyFileData = 6;

        /// <summary>
        /// The byte key for the changeDate.
        /// </summary>
        private const byte ByteKeyChangeDate = 7;

        /// <summary>
        /// The byte key for the checksum.
        /// </summary>
        private const byte ByteKeyChecksum = 8;

        /// <summary>
        /// The byte key for the fileType.
        /// </summary>
        private const byte ByteKeyFileType = 9;
        #endregion Byte keys...
        #endregion Constants...

        #region Data members...

        #region Version...

        #region IsActive...

        /// <summary>
        /// The back of the %IsActive field/property.
        /// </summary>
        private bool _isActive;

        #endregion IsActive...

        #endregion Version...

        #region FileData...
        /// <summary>
        /// The back of the <see cref="FileData" /> property.
        /// </summary>
        private Byte[] _fileData;
        #endregion FileData...

        #region DivisionId...
        /// <summary>
        /// The back of the <see cref="DivisionId" /> property.
        /// </summary>
        private Int32 _divisionId;
        #endregion DivisionId...

        #region Id...
        /// <summary>
        /// The back of the <see cref="Id" /> property.
        /// </summary>
        private Int32 _id;
        #endregion Id...

        #region ChangeDate...
        /// <summary>
        /// The back of the <see cref="ChangeDate" /> property.
        /// </summary>
        private DateTime _changeDate;
        #endregion ChangeDate...

        #region FileName...
        /// <summary>
        /// The back of the <see cref="FileName" /> property.
        /// </summary>
        private String _fileName;
        #endregion FileName...

        #region ReferenceName...
        /// <summary>
        /// The back of the <see cref="ReferenceName" /> property.
        /// </summary>
        private String _referenceName;
        #endregion ReferenceName...

        #region Checksum...
        /// <summary>
        /// The back of the Checksum property.
        /// </summary>
        private Byte[] _checksum;
        #endregion Checksum...

        #region FileType...

        /// <summary>
        /// The back of the <see cref="FileType" /> property.
        /// </summary>
        private String _fileType;

        #endregion FileType...

        #endregion Data members...

        #region Properties...

        #region ChangeDate...
        /// <summary>
        /// The item change date in the feeder table (in UTC).
        /// </summary>
        [CPMember( ByteKeyChangeDate )]
        [IgnoreDataMember]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }
        #endregion ChangeDate...

        #region Checksum...
        /// <summary>
        /// The hash of <see cref="FileData" /> in byte array form.
        /// </summary>
        [DataMember, CPMember( ByteKeyChecksum, Max = 32 )]
        public Byte[] Checksum
        {
            get { return _checksum; }

            set { _checksum = value; }
        }

        /// <summary>
        /// Gets <see cref="Checksum"/> as a string.
        /// </summary>
        public String ChecksumString
        {
            get
            {
                if (_checksum == null)
                    return null;

                // Produces lower-case hex with no separators, e.g. bytes 0xAB 0x01 give "ab01".
                return BitConverter.ToString( _checksum ).Replace( "-", string.Empty ).ToLowerInvariant( );
            }
        }
        #endregion Checksum...

        #region DivisionId...
        /// <summary>
        /// The division id used to query the feeder table for a particular division.
        /// </summary>
        [CPMember( ByteKeyDivisionId, IsRequired = true, Min = 1 )]
        [IgnoreDataMember]
        public Int32 DivisionId
        {
            get { return _divisionId; }
            set { _divisionId = value; }
        }
        #endregion DivisionId...
        #region FileData...
        /// <summary>
        /// The zipped feeder file from the database to send to the BLU.  Can be null if <see cref="IsActive"/> is false.
        /// </summary>
        [CPMember( ByteKeyFileData )]
        [IgnoreDataMember]
        public Byte[] FileData
        {
            get { return _fileData; }
            set { _fileData = value; }
        }

        /// <summary>
        /// Gets <see cref="FileData"/> in Base64 format.
        /// </summary>
        [DataMember]
        public String FileDataBase64
        {
            get
            {
                // A null file, which is allowed for inactive records, yields null rather than an
                // empty Base64 string.
                if (_fileData == null)
                    return null;

                return Convert.ToBase64String( _fileData );
            }

            // For serialization
            set { }
        }
        #endregion FileData...

        #region FileType...

        /// <summary>
        /// The real file type of the file.
        /// </summary>
        [DataMember, CPMember( ByteKeyFileType, Max = 255 )]
        public String FileType
        {
            get { return _fileType; }
            set
            {
               // File type has no IgnoreEmpty option, unlike FileName and ReferenceName, so empty
               // values are handled differently for it.
               ConfigParameter.SetMember( ref _fileType, value, 255, RandomizeFileTypeKey, ConfigParameter.SetMemberOptions.TrimXml );
            }
        }
        #endregion FileType...

        #region FileName...

        /// <summary>
        /// The file name of the feeder file usually in svn form (i.e. feeder/&lt;CUST&gt;/feeder*.jar).
        /// </summary>
        [DataMember, CPMember( ByteKeyFileName, Max = 255 )]
        public String FileName
        {
            get { return _fileName; }
            set
            {
                // Values longer than 255 characters are capped by SetMember, matching the Max on
                // the CPMember attribute.
                ConfigParameter.SetMember( ref _fileName, value, 255, RandomizeFileNameKey, ConfigParameter.SetMemberOptions.IgnoreEmpty | ConfigParameter.SetMemberOptions.TrimXml );
            }
        }
        #endregion FileName...
        #region IsActive...
        /// <summary>
        /// The flag denoting if this reference is to become active (true = active, false = inactive).
        /// Stored in DB as 0 or 1.
        /// </summary>
        [CPMember( ByteKeyIsActive )]
        [IgnoreDataMember]
        public Boolean IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }
        #endregion IsActive...
        #region Id...
        /// <summary>
        /// The primary key for the file record (table=View:  FILE_REFERENCE.ID or File_Reference.Id) have same number of rows as FEEDER_DATA_DIV and respective REFERENCE_NAME.
        /// </summary>
        [DataMember, CPMember( ByteKeyId, IsRequired = true, Min = 1 )]
        public Int32 Id
        {
            get { return _id; }
            set { _id = value; }
        }
        #endregion Id...
        #region ReferenceName...
        /// <summary>
        /// The file reference name which has to match FEEDER_CONFIG.REF_NAME record on the server.
        /// </summary>
        [DataMember, CPMember( ByteKeyReferenceName, Max = 128 )]
        public String ReferenceName
        {
            get { return _referenceName; }
            set
            {
                // The 128 limit here must stay in step with the Max = 128 on the CPMember
                // attribute.
                ConfigParameter.SetMember( ref _referenceName, value, 128, RandomizeReferenceNameKey, ConfigParameter.SetMemberOptions.IgnoreEmpty | ConfigParameter.SetMemberOptions.TrimXml );
            }
        }

        #region IVersion...
        /// <inheritdoc/>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }
        #endregion IVersion...

        #region IDictionaryCapacity...

        /// <inheritdoc/>
        public override int DictionaryCapacity
        {
            // Capacity follows the formula 7 * 2 + 3 = 17.
            get { return 17; } // 7 * 2 + 3
        }
        #endregion IDictionaryCapacity...
        #endregion ReferenceName...

        #region IKey...

        /// <summary>
        /// The key for the object.
        /// </summary>
        public object Key
        {
            get { return _id; }
        }
        #endregion IKey...
        #region IName...

        /// <summary>
        /// See <see cref="FileName"/>.
        /// </summary>
        public string Name
        {
            get { return _fileName; }
        }
        #endregion IName...

        #region JsonSize...

        /// <inheritdoc />
        public int JsonSize
        {
            get
            {
                // Matches the positional JSON layout: versions 1 and 2 carry 7 entries, version 3
                // adds checksum and file type for 9.
                return Version <= 2 ? JsonSizeV1 : JsonSizeV3;
            }
        }
        #endregion JsonSize...
        #endregion Properties...

        #region Constructors...

        /// <summary>
        /// Empty constructor for deserialization.
        /// </summary>
        public FeederFileReference()
        {
        }

        /// <summary>
        /// Creates a skeleton class with the specified id.  Other properties (besides Version) are left with default values. Use <see cref="IsActive"/> to check if the class has real values.
        /// </summary>
        /// <param name="id">The id reference.</param>
        public FeederFileReference( Int32 id )
        {
            _id = id;
        }

        /// <summary>
        /// Constructor given a decrypted file reference record.
        /// </summary>
        /// <param name="data">The decrypted file reference from database.</param>
        public FeederFileReference( FileReference data )
        {
            _changeDate = data.ChangeDate;
            _checksum = data.Checksum;
            // ObjectId is a nullable wider integer; a missing value or one above Int32.MaxValue
            // both become 0, which IsDataValid then rejects for an active record because
            // DivisionId must be at least 1.
            _divisionId = data.ObjectId.GetValueOrDefault() <= Int32.MaxValue ? ( Int32 )data.ObjectId.GetValueOrDefault() : 0;
            _id = data.Id;
            // Only a StatusTypeId of 0 counts as active; every other status value maps to
            // inactive.
            _isActive = data.StatusTypeId == 0;
            _fileData = data.FileData;
            // FileType, FileName and ReferenceName go through their setters so the stored values
            // are trimmed and length-capped, unlike the fields copied directly above.
            FileType = data.FileType;
            FileName = data.FileName;
            ReferenceName = data.RefName;
        }
        #endregion Constructors...

        #region BaseVersionedData Methods...

        /// <summary>
        /// Wrapper methods to combine default parameters and version parameters.
        /// </summary>
        /// <param name="version">The current version.</param>
        /// <param name="parameters">The default parameters to include.</param>
        /// <returns>The provided dictionary.</returns>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters( Byte version, IDictionary<String, RandomizeParameter> parameters )
        {
            return RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
        }
        #endregion BaseVersionedData Methods...

        #region Methods...

        /// <summary>
        /// Checks (via IsActive = true and ( Id &gt; 0) and (DivisionId &gt; 0)) that the feeder file reference has enough basic information to be sent off to the BLU to be used to build a feeder file.
        /// The minimal fields required are: DivisionId, FileName, ReferenceName and ChangeDate.  IF the class has inactive records, then this method can return inconsistent results.
        /// </summary>
        /// <returns>True if the FeederFileReference has real data, false otherwise.</returns>
        public Boolean IsDataValid()
        {
            // An inactive record only needs a positive Id; the division, both names and a set
            // ChangeDate are demanded only when IsActive is true. DateTime.MinValue is treated as
            // "no change date".
            return ( 0 < _id ) && ( !_isActive || ( ( 0 < _divisionId ) && !String.IsNullOrEmpty( _fileName ) && !String.IsNullOrEmpty( _referenceName ) && !_changeDate.Equals( DateTime.MinValue ) ) );
        }
        #region Encoding...

        #region Binary V1...
        /// <summary>
        /// To stream information to the specified binary writer, checks the version to determine V1 or V2 encoding.
        /// </summary>
        /// <param name="writer">The writer to use.</param>
        public override void Write( BinaryWriter writer )
        {
            base.Write( writer );
            var version = Version;
            // Versions 2 and up are written as BSON through the dictionary Write overloads, so the
            // field-by-field layout below applies to version 1 only and never carries Checksum or
            // FileType.
            if ( 1 < version )
            {
                // V2: using BSON serialization to binary
                JsonObject.WriteBson( this, writer, true, 4 );
                return;
            }

            // File Reference ID
            writer.Write( _id );

            // Division ID
            writer.Write( _divisionId );

            // IsActive flag
            writer.Write( _isActive );

            // Reference name
            BinaryFileUtility.WriteVarString1( writer, _referenceName );

            // File Name
            BinaryFileUtility.WriteVarString1( writer, _fileName );

            // File data
            BinaryFileUtility.WriteVarBinary2( writer, _fileData );

            // Change date
            BinaryFileUtility.WriteDateTime( writer, _changeDate );

            // And the end of the record
            BinaryFileUtility.WriteEndOfRecord( writer );
        }
        #endregion Binary V1...

        #region JSON...
        #region V1...
        /// <summary>
        /// Streams the object into a key/value pairs to the specified dictionary.  Each property has short, (shorter) hash keys.
        /// </summary>
        /// <param name="writer">The dictionary to stream the data to.</param>
        public void Write( out JsonObject writer )
        {
            // Element order here is the positional format that Read(JsonObject) expects: version
            // first, then the fields in the same sequence.
            var versionParameters = new List<JsonObject>( JsonSizeV1 )
                                    {
                                        new JsonObject( Version ),
                                        new JsonObject( _id ),
                                        new JsonObject( _divisionId ),
                                        new JsonObject( _isActive ),
                                        new JsonObject( _referenceName ),
                                        new JsonObject( _fileName ),
                                        new JsonObject( FileDataBase64 ),
                                        new JsonObject( _changeDate ),

                                    };

            // Version 3 appends the checksum and then the file type; older versions stop after the
            // change date so older readers see the array size they expect.
            if ( Version > 2 )
            {
                versionParameters.Add(new JsonObject(_checksum));
                versionParameters.Add(new JsonObject(_fileType));
            }

            writer = new JsonObject( versionParameters );
        }
        #endregion V1...

        #region V3 (string)...
        /// <summary>
        /// Streams the object into a key/value pairs to the specified dictionary.
        /// </summary>
        /// <param name="writer">The dictionary to stream the data to</param>
        public override void Write( IDictionary<String, JsonObject> writer )
        {
            // Both dictionary writers always emit all nine keys regardless of Version; the
            // positional writer above is the only one that drops fields for older versions.
            JsonSerializationBuilder json = new JsonSerializationBuilder( writer );
            json.AddEntry( JsonKeyId, _id )
                .AddEntry( JsonKeyDivisionId, _divisionId )
                .AddEntry( JsonKeyIsActive, _isActive )
                .AddEntry( JsonKeyReferenceName, _referenceName )
                .AddEntry( JsonKeyFileName, _fileName )
                .AddEntry( JsonKeyFileData, _fileData )
                .AddEntry( JsonKeyChangeDate, _changeDate )
                .AddEntry( JsonKeyChecksum, _checksum )
                .AddEntry( JsonKeyFileType, _fileType );
        }
        #endregion V3 (string)...

        #region V3 (byte)...
        /// <summary>
        /// Streams the object into a key/value pairs to the specified dictionary.
        /// </summary>
        /// <param name="writer">The dictionary to stream the data to</param>
        public void Write( IDictionary<Byte, JsonObject> writer )
        {
            JsonSerializationByteBuilder json = new JsonSerializationByteBuilder( writer );
            json.AddEntry( ByteKeyId, _id )
                .AddEntry( ByteKeyDivisionId, _divisionId )
                .AddEntry( ByteKeyIsActive, _isActive )
                .AddEntry( ByteKeyReferenceName, _referenceName )
                .AddEntry( ByteKeyFileName, _fileName )
                .AddEntry( ByteKeyFileData, _fileData )
                .AddEntry( ByteKeyChangeDate, _changeDate )
                .AddEntry( ByteKeyChecksum, _checksum )
                .AddEntry( ByteKeyFileType, _fileType );
        }
        #endregion V3 (byte)...
        #endregion JSON...
        #endregion Encoding...

        #region Decoding...
        #region Binary...
        /// <summary>
        /// Reads the information from the specified streams and populates the appropriate class fields.
        /// </summary>
        /// <param name="reader">The input reader.</param>
        public override void Read( BinaryReader reader )
        {
            base.Read( reader );
            var version = Version;
            // Mirrors Write: any version above 1 is read back as BSON, and the field order below
            // must match the version 1 writer.
            if ( 1 < version )
            {
                JsonObject.ReadBson( this, reader, true );
                return;
            }
            // Its position was set past the check-sum, just read the rest
            _id = reader.ReadInt32( );
            _divisionId = reader.ReadInt32( );
            _isActive = reader.ReadBoolean( );
            BinaryFileUtility.ReadVarString1( reader, ref _referenceName );
            BinaryFileUtility.ReadVarString1( reader, ref _fileName );

            // File data uses a two-byte length prefix while the names use a one-byte prefix,
            // matching WriteVarBinary2 and WriteVarString1 in Write.
            BinaryFileUtility.ReadVarBinary2( reader, ref _fileData, true );
            BinaryFileUtility.ReadDateTime( reader, ref _changeDate );

            // And the end of the record
            BinaryFileUtility.ReadEndOfRecord( reader );
        }
        #endregion Binary...

        #region JSON...
        #region V1...
        /// <summary>
        /// Reads the object key/value pairs from the writer. Each key is a unique identifier for the object using a shorten (hash) name.
        /// </summary>
        /// <param name="reader">The data dictionary to read.</param>
        public void Read( JsonObject reader )
        {
            // The array is first checked against the smaller V1 size because the version is not
            // yet known; once the version is read, it is checked again against the size that
            // version expects.
            reader.ValidateArray( JsonSizeV1 );
            IList<JsonObject> versionParameters = reader.ArrayObject;

            int index = 0;
            // The version sits at index 0 and must be read before any field, because it decides
            // whether the checksum and file type trail the array.
            Version = ( Byte )versionParameters[ index++ ].IntegerObject;
            // JsonSize depends on the Version just assigned: 7 for versions up to 2, 9 from
            // version 3.
            reader.ValidateArray( JsonSize );

            _id = ( Int32 )versionParameters[ index++ ].IntegerObject;
            _divisionId = ( Int32 )versionParameters[ index++ ].IntegerObject;
            _isActive = versionParameters[ index++ ].BooleanObject;
            ReferenceName = versionParameters[ index++ ].StringObject;
            FileName = versionParameters[ index++ ].StringObject;
            // A null, written for a reference without file data, reads back as null;
            // Convert.FromBase64String throws on a malformed string.
            string fileDataBase64 = versionParameters[ index++ ].StringObject;
            _fileData = fileDataBase64 == null ? null : Convert.FromBase64String( fileDataBase64 );
            _changeDate = versionParameters[ index++ ].DateTimeObject;
            // The checksum and file type exist only from version 3, appended after the change date
            // in that order.
            if ( Version > 2 )
            {
              _checksum = versionParameters[index++ ].BinaryObject;
              _fileType = versionParameters[ index++ ].StringObject;
            }
        }
        #endregion V1...

        #region V3 (string)...
        /// <summary>
        /// Reads the class fields from the provided dictionary data.
        /// </summary>
        /// <param name="reader">The dictionary containing the JSON data to read.</param>
        public override void Read( IDictionary<String, JsonObject> reader )
        {
            JsonDeserializer json = new JsonDeserializer( reader );
            _id = json.GetInt( JsonKeyId );
            _divisionId = json.GetInt( JsonKeyDivisionId );
            _isActive = json.GetBool( JsonKeyIsActive );
            _referenceName = json.GetString( JsonKeyReferenceName );
            _fileName = json.GetString( JsonKeyFileName );
            _fileData = json.GetBinary( JsonKeyFileData );
            _changeDate = json.GetDateTime( JsonKeyChangeDate );
            _checksum = json.GetBinary( JsonKeyChecksum );
            _fileType = json.GetString( JsonKeyFileType );
        }
        #endregion V3 (string)...

        #region V3 (byte)...
        /// <summary>
        /// Reads the class fields from the provided dictionary data.
        /// </summary>
        /// <param name="reader">The dictionary containing the JSON data to read.</param>
        public void Read( IDictionary<Byte, JsonObject> reader )
        {
            JsonByteDeserializer json = new JsonByteDeserializer( reader );
            _id = json.GetInt( ByteKeyId );
            _divisionId = json.GetInt( ByteKeyDivisionId );
            _isActive = json.GetBool( ByteKeyIsActive );
            _referenceName = json.GetString( ByteKeyReferenceName );
            _fileName = json.GetString( ByteKeyFileName );
            _fileData = json.GetBinary( ByteKeyFileData );
            _changeDate = json.GetDateTime( ByteKeyChangeDate );
            _checksum = json.GetBinary( ByteKeyChecksum );
            _fileType = json.GetString( ByteKeyFileType );
        }
        #endregion V3 (byte)...
        #endregion JSON...
        #endregion Decoding...

        #region IMonitor...

        /// <summary>
        /// Gets the monitor output of the file reference.
        /// </summary>
        /// <param name="format">The target output browser format.</param>
        /// <returns>See <see cref="Resources.MonitorContentUnknownFormat"/> for invalid format.</returns>
        public override string GetMonitorContent( MonitorFormat format )
        {
            HtmlWriter web = new HtmlWriter( );
            web.TableKeyValueRecord( "Version", Version );
            web.TableKeyValueRecord( "ID", _id );
            // Links the division to whichever division job instance exists, the feeder one first.
            web.TableKeyValueRecord( "Division-ID", MonitorQuerySingleton.GetMonitorAnchor( (IMonitorQuery)FeederDivisionJob.Instance ?? ReportFeederDivisionJob.Instance, _divisionId ) );
            web.TableKeyValueRecord( "Is-Active?", _isActive );
            web.TableKeyValueRecord( "Reference-Name", _referenceName );
            web.TableKeyValueRecord( "File-Name", _fileName );
            // Only the length is shown so large file content is not rendered; a null file reports
            // 0.
            web.TableKeyValueRecord( "File-Data (length)", _fileData != null ? _fileData.Length : 0 );
            web.TableKeyValueRecord( "File-Type", _fileType );
            web.TableKeyValueRecord( "Change-Date (UTC)", DateTimeUtility.GetString( _changeDate, DateTimeUtility.Format.InvariantFileDateTime ) );
            return web.ToString( );
        }
        #endregion IMonitor...

        #region IEquatable<FeederFileReference>...
        /// <summary>
        /// Checks for equality by comparing all the current class member fields versus the parameter  object.
        /// </summary>
        /// <param name="other">The object to compare members to.</param>
        /// <returns>True if the current class is equal to the parameter class, false otherwise.</returns>
        public bool Equals( FeederFileReference other )
        {
            // Byte arrays are compared with ObjectUtility.Equals, not reference equality, and
            // string comparisons are ordinal via String.Equals.
            var result =
              base.Equals( other )
              && _id.Equals( other._id )
              && _divisionId.Equals( other._divisionId )
              && _isActive.Equals( other._isActive )
              && _changeDate.Equals( other._changeDate )
              && String.Equals( _referenceName, other._referenceName )
              && String.Equals( _fileName, other._fileName )
              && String.Equals(_fileType, other._fileType)
              && ObjectUtility.Equals( _fileData, other._fileData )
              && ObjectUtility.Equals(_checksum, other._checksum);
            return result;
        }
        #endregion IEquatable<FeederFileReference>...

        #region IRandomize...

        /// <summary>
        /// Randomizes the object using the provided randomization parameters.
        /// </summary>
        /// <param name="parameters">The parameters to use when randomizing the object.</param>
        public void Randomize( IDictionary<String, RandomizeParameter> parameters )
        {
            // Both version-3 fields are cleared first so a randomized object of an older version
            // carries no stale checksum or file type.
            _fileType = null;
            _checksum = null;
            Version = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
            _id = RandomizeUtility.RandomInt( parameters, RandomizeId );
            // The division is drawn as a byte within the 10 to 100 range configured for
            // RandomizeDivisionId.
            _divisionId = RandomizeUtility.RandomByte( parameters, RandomizeDivisionId );
            // The IsActive parameter is weighted toward true.
            _isActive = RandomizeUtility.RandomBoolean( parameters, RandomizeIsActive );
            _changeDate = RandomizeUtility.RandomDateTime( parameters, RandomizeChangeDate );
            ReferenceName = RandomizeUtility.RandomString( parameters, RandomizeReferenceName );
            FileName = RandomizeUtility.RandomString( parameters, RandomizeFileName );
            // File content is random English text encoded as UTF-8, so its byte count equals the
            // character count.
            FileData = Encoding.UTF8.GetBytes( RandomizeUtility.RandomString( parameters, RandomizeFileData ) );
            // The checksum and file type are only filled for version 3 and above, mirroring what
            // the positional JSON format carries.
            if (Version > 2)
            {
                FileType = RandomizeUtility.RandomString(parameters, RandomizeFileType);
                // The checksum is random text bytes, 32 characters long to fit the Max = 32 on the
                // Checksum member, not an actual hash of FileData.
                _checksum = Encoding.UTF8.GetBytes(RandomizeUtility.RandomString(parameters, RandomizeChecksum));
            }
        }
        #endregion IRandomize...
        #endregion Methods...
    }
}
