/*
 * Holds a reference to a stored file (id, checksum, division id, file name and reference name) and
 * converts it between several serialized forms. Values come in through the setters, by copying a
 * FeederFileReference or another instance, from Randomize when building test data, or from one of
 * the Read overloads, and they go out through the matching Write overloads. There are two JSON
 * dictionary layouts: one keyed by single bytes that holds only the five fields, and one keyed by
 * short strings that also carries the base class state. The binary path writes the base data first
 * and then a BSON form, and reading follows the same order. Equality combines base equality with
 * all five fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// The numbers 1 to 5 in the CPMember and ProtoMember attributes below match the ByteKey
    /// constants, so renumbering one of them changes the serialized layout for that format.
    /// </summary>
    [Serializable]
    [CPDataContract(16)]
    [DataContract]
    public class FileReferenceData : BaseVersionedData, IEquatable<FileReferenceData>, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary, IJsonReaderWriterDictionary, IJsonReaderDictionary, IJsonWriterDictionary, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, ICloneable
    {
        #region Private Data Members

        // ReSharper disable InconsistentNaming
        private int _id;
        /// <summary>
        /// The serializer attribute caps the checksum at 64, and randomized checksums are 64
        /// lowercase letters and digits. The setter itself does not check the length.
        /// </summary>
        private string _checksum;
        private int _divisionId;
        private string _fileName;
        /// <summary>
        /// Randomize leaves this null for version 1 data, so a null value is valid and every reader
        /// falls back to null when the key is missing.
        /// </summary>
        private string _fileReferenceName;

        // ReSharper restore InconsistentNaming

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the id.
        /// </summary>
        [CPMember(1)]
        [ProtoBuf.ProtoMember(1)]
        [DataMember]
        public Int32 Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Gets the checksum.
        /// </summary>
        [CPMember(2, Max = 64UL)]
        [ProtoBuf.ProtoMember(2)]
        [DataMember]
        public string Checksum
        {
            get
            {
                return _checksum;
            }
            set
            {
                _checksum = value;
            }
        }

        /// <summary>
        /// Gets the division id.
        /// </summary>
        [CPMember(3)]
        [ProtoBuf.ProtoMember(3)]
        [DataMember]
        public Int32 DivisionId
        {
            get
            {
                return _divisionId;
            }
            set
            {
                _divisionId = value;
            }
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        [CPMember(4)]
        [ProtoBuf.ProtoMember(4)]
        [DataMember]
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// Gets the name of the file reference.
        /// </summary>
        [CPMember(5)]
        [ProtoBuf.ProtoMember(5)]
        [DataMember]
        public string FileReferenceName
        {
            get
            {
                return _fileReferenceName;
            }
            set
            {
                _fileReferenceName = value;
            }
        }

        /// <summary>
        /// Reports the constant declared below rather than the stored Version, so every instance
        /// advertises version 2 whatever version it was read or randomized as.
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        #endregion


#region Randomize

        /// <summary>
        /// Declared with new, so it hides the base class constant of the same name. Version 2 is
        /// the version at which Randomize starts filling FileReferenceName.
        /// </summary>
        public new const byte CurrentVersionValue = 2;

        public new const string ClassName = "FileReferenceData";
        /// <summary>
        /// These keys look up overrides in the parameters dictionary passed to Randomize and
        /// GetVersionParameters. When a key is absent, the static default parameter below is used.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCheckSumKey = ClassName + ".CheckSum";
        public const string RandomizeIsPathKey = "FileReferenceDataIsPath";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
        public const string RandomizeFileNameKey = ClassName + ".FileName";
        public const string RandomizeFileReferenceNameKey = ClassName + ".FileReferenceName";

        /// <summary>
        /// By default the randomized version is the current version, 2, so the reference name gets
        /// filled unless a caller overrides this key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
                                                                                   CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeChecksum =
            new EnglishStringRandomizeParameter(RandomizeCheckSumKey, RandomizeStringCase.LowerAndNumbers, 64);

        /// <summary>
        /// Id and DivisionId are drawn using the bounds 1 and 100 unless a caller supplies its own
        /// parameter under the same key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);

        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1,
                                                                                                100);

        /// <summary>
        /// File names and reference names are English-like strings generated with the bounds 10 and
        /// 20.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFileName = new EnglishStringRandomizeParameter(
            RandomizeFileNameKey, 10, 20);

        private static readonly RandomizeParameter RandomizeFileReferenceName = new EnglishStringRandomizeParameter(
            RandomizeFileReferenceNameKey, 10, 20);

        #endregion

        #region Constants

        private const string ScheduleServerPath = "hawkscheduleserver/fileref.ashx?id={0}&cksm={1}";

        // ReSharper disable InconsistentNaming
        private const byte ByteKeyId = 1;
        private const byte ByteKeyChecksum = 2;
        private const byte ByteKeyDivisionId = 3;
        private const byte ByteKeyFileName = 4;
        private const byte ByteKeyFileReferenceName = 5;
        /// <summary>
        /// The string-keyed layout uses these abbreviations, so renaming one makes older data lose
        /// that field on read, and it comes back as 0 or null.
        /// </summary>
        private const string JsonKeyId = "ID";
        private const string JsonKeyChecksum = "CK";
        private const string JsonKeyDivisionId = "DI";
        private const string JsonKeyFileName = "FN";
        private const string JsonKeyFileReferenceName = "FRN";
// ReSharper restore InconsistentNaming

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileReferenceData"/> class.
        /// </summary>
        public FileReferenceData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileReferenceData"/> class.
        /// </summary>
        /// <param name="fileReference">The source file reference.</param>
        public FileReferenceData(FeederFileReference fileReference)
        {
            // The checksum is taken from ChecksumString, and Version is not copied, so it keeps
            // the base default.
            _id = fileReference.Id;
            _checksum = fileReference.ChecksumString;
            _divisionId = fileReference.DivisionId;
            _fileName = fileReference.FileName;
            _fileReferenceName = fileReference.ReferenceName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileReferenceData"/> class.
        /// </summary>
        /// <param name="fileReference">The source file reference.</param>
        public FileReferenceData(FileReferenceData fileReference)
        {
            // Unlike the feeder constructor, this one also copies Version. Clone relies on that to
            // produce an equal instance. Strings are shared, which is harmless because they are
            // immutable.
            _id = fileReference.Id;
            _checksum = fileReference.Checksum;
            _divisionId = fileReference.DivisionId;
            _fileName = fileReference.FileName;
            _fileReferenceName = fileReference.FileReferenceName;
            Version = fileReference.Version;
        }

        #endregion


        #region Comparison
        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(FileReferenceData other)
        {
            // Base equality is checked first. Checksum goes through ObjectUtility.Equals, while
            // the names use the static String.Equals, which is ordinal and treats two nulls as
            // equal.
            return base.Equals(other) && _id.Equals(other._id) &&
                    ObjectUtility.Equals(_checksum, other._checksum) && _divisionId.Equals(other._divisionId) &&
                    String.Equals(_fileName, other._fileName) &&
                    String.Equals(_fileReferenceName, other._fileReferenceName);
        }
        #endregion

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Passes the current version and version key, so the shared utility can adjust the
            // parameter set for the requested version.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is chosen first because it decides below whether FileReferenceName gets a
            // value.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _checksum = RandomizeUtility.RandomString(parameters, RandomizeChecksum);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            _fileName = RandomizeUtility.RandomString(parameters, RandomizeFileName);
            // The name is cleared before the check so a reused instance randomized as version 1
            // never keeps a name from an earlier call. For example, version 1 yields null and
            // version 2 yields a random 10 to 20 character name.
            _fileReferenceName = null;
            if (Version > 1)
            {
                _fileReferenceName = RandomizeUtility.RandomString(parameters, RandomizeFileReferenceName);
            }
        }

        #region Protobuf IO Functions

        #region Json

        public void Read(IDictionary<byte, JsonObject> reader)
        {
            // Despite its name, this local variable is a reader over the byte dictionary. Missing
            // keys fall back to 0 or null. This overload does not read base class state, unlike
            // the string-keyed Read.
            var version = new JsonByteDeserializer(reader);
            _id = version.GetInt(ByteKeyId, 0);
            _checksum = version.GetString(ByteKeyChecksum, null);
            _divisionId = version.GetInt(ByteKeyDivisionId, 0);
            _fileName = version.GetString(ByteKeyFileName, null);
            _fileReferenceName = version.GetString(ByteKeyFileReferenceName, null);
        }

        public void Write(IDictionary<byte, JsonObject> writer)
        {
            var version = new JsonSerializationByteBuilder(writer);
            // Each entry carries the same default that the byte-keyed Read uses, so writing and
            // reading again gives back the same values for both present and default fields.
            version.AddEntry(ByteKeyId, _id, 0)
                .AddEntry(ByteKeyChecksum, _checksum, null)
                .AddEntry(ByteKeyDivisionId, _divisionId, 0)
                .AddEntry(ByteKeyFileName, _fileName, null)
                .AddEntry(ByteKeyFileReferenceName, _fileReferenceName, null);
        }

        #region Backward

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // The base fields are read first, from the same dictionary. The keys below must stay
            // distinct from whatever keys the base class uses.
            base.Read(reader);
            var version = new JsonDeserializer(reader);
            _id = version.GetInt(JsonKeyId, 0);
            _checksum = version.GetString(JsonKeyChecksum, null);
            _divisionId = version.GetInt(JsonKeyDivisionId, 0);
            _fileName = version.GetString(JsonKeyFileName, null);
            _fileReferenceName = version.GetString(JsonKeyFileReferenceName, null);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            var version = new JsonSerializationBuilder(writer);
            // This mirrors the string-keyed Read key by key and default by default. A field added
            // here must also be added there with the same key and default.
            version.AddEntry(JsonKeyId, _id, 0)
                .AddEntry(JsonKeyChecksum, _checksum, null)
                .AddEntry(JsonKeyDivisionId, _divisionId, 0)
                .AddEntry(JsonKeyFileName, _fileName, null)
                .AddEntry(JsonKeyFileReferenceName, _fileReferenceName, null);
        }

        public void Read(JsonObject reader)
        {
            // The dictionary check runs before DictionaryObject is touched. Then it dispatches to
            // the string-keyed overload, so base state is restored along with the five fields.
            reader.ValidateDictionary();
            Read(reader.DictionaryObject);
        }

        public void Write(out JsonObject writer)
        {
            var contents = new Dictionary<string, JsonObject>();
            writer = new JsonObject(contents);
            // This goes through the string-keyed Write, so the produced object includes base class
            // state and can be read back with Read(JsonObject).
            Write(contents);
        }
        #endregion

        #endregion


        #region Clone

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public object Clone() 
        {
            // Delegates to the copy constructor, so the clone keeps Version and satisfies Equals
            // against the original when the base fields compare equal.
            return new FileReferenceData(this);
        }
        #endregion
        #region Bson

        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);
            // Base data is written before the BSON block, so Read below must consume the base data
            // first to stay aligned in the stream.
            JsonObject.WriteBson(this, writer, true, 4);
        }

        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);
            // This mirrors Write: base data first, then the BSON block written by Write.
            JsonObject.ReadBson(this, reader, true);
        }
        #endregion

        #endregion
}
}
