/*
 * Holds one bandwidth throttle settings record (id, name, latency, download and upload rates,
 * change date) and moves it between the entity row, binary and dictionary serialization, HTML
 * monitor output, and randomized test data. The entity constructor and the copy constructor fill
 * the six private fields. Write and Read pass the same fields through BSON and through
 * string-keyed or byte-keyed dictionaries, so each pair must stay in step. The version byte lives
 * in the base class and is set by the copy constructor and by Randomize, and it changes how the
 * binary Write emits keys. IsDataValid and Equals both read the fields directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Identity is the integer id: Key returns it, and the Id member is marked required with a
    /// minimum of 1, which matches the id check in IsDataValid.
    /// </summary>
    [Serializable]
    [CPDataContract(7)]
    [DataContract]
    public class FeederBandwidthThrottleSettings : BaseVersionedData, IBinaryReaderWriter, ICloneable, IDataValidator, IEquatable<FeederBandwidthThrottleSettings>, IKey, IMonitorHeaderContentFooterPivoted, IJsonReaderWriterByteDictionary, IName, IRandomize
    {

        /// <summary>
        /// All fields keep their defaults here, so the id is 0 and IsDataValid returns false until
        /// the fields are set.
        /// </summary>
        public FeederBandwidthThrottleSettings()
        {
        }

        public FeederBandwidthThrottleSettings(int id)
        {
            _id = id;
        }

        #region Implementation : BandwidthThrottleSettings

        /// <summary>
        /// Copies only the six entity columns; Version is not assigned here and keeps whatever the
        /// base class starts with.
        /// </summary>
        public FeederBandwidthThrottleSettings(BandwidthThrottleSettings data)
        {

            _changeDate = data.ChangeDate;
            _downloadBitsPerSec = data.DownloadBitsPerSec;
            _id = data.Id;
            _latencyMSec = data.LatencyMSec;
            _name = data.Name;
            _uploadBitsPerSec = data.UploadBitsPerSec;
        }

        #endregion

        /// <summary>
        /// Used as the version the base reports, the version written into the feeder file header,
        /// and the default for version randomization.
        /// </summary>
        public const byte CurrentVersionValue = 2;
        public const string ClassName = "FeederBandwidthThrottleSettings";
        /// <summary>
        /// Each randomize key is the class name plus a field suffix, such as
        /// "FeederBandwidthThrottleSettings.Id", so parameter dictionaries can target one field of
        /// this class.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeDownloadBitsPerSecKey = ClassName + ".DownloadBitsPerSec";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeLatencyMSecKey = ClassName + ".LatencyMSec";
        public const string RandomizeCountTestKey = ClassName + ".ListTest";
        public const string RandomizeNameKey = ClassName + ".Name";
        public const string RandomizeUploadBitsPerSecKey = ClassName + ".UploadBitsPerSec";


        #region Implementation : IMonitorAll

        /// <summary>
        /// Unlike the pivoted row, this key-value table also shows the version.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.TableKeyValueRecord("Version", Version);
            writer.TableKeyValueRecord("ID", _id);
            writer.TableKeyValueRecord("Name", _name);
            writer.TableKeyValueRecord("Latency-MSec", _latencyMSec);
            writer.TableKeyValueRecord("Download-Bits-Per-Sec", _downloadBitsPerSec);
            writer.TableKeyValueRecord("Upload-Bits-Per-Sec", _uploadBitsPerSec);
            // The change date is shown in RFC 3339 form with milliseconds, the same formatting the
            // pivoted row uses.
            writer.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.RFC3339InMilliseconds));
            return writer.ToString();
        }

        /// <summary>
        /// Emits the table start and one header row, and the columns here set the order that
        /// GetMonitorContentPivoted must follow.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Table().Tr().Th("ID").Th("Name").Th("Latency-MSec").Th("Download-Bits-Per-Sec").Th("Upload-Bits-Per-Sec").Th("Change-Date (UTC)").TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Emits one row per record, with cells in the same order as the pivoted header; there is
        /// no version column.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Tr().Td(_id).Td(_name).Td(_latencyMSec).Td(_downloadBitsPerSec).Td(_uploadBitsPerSec).Td(DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.RFC3339InMilliseconds)).TrEnd();
            return writer.ToString();
        }

        #endregion

        #region Implementation : BaseData

        public override byte CurrentVersion { get { return (CurrentVersionValue); } }

   
        public override int DictionaryCapacity { get { return (13); } }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Records at version 1 or below are written with KeyOption.Required, and later ones
            // with KeyOption.AlwaysWrite; with the current version of 2, the AlwaysWrite branch is
            // taken.
            JsonObject.WriteBson(this, writer, false, (Version <= 1 ? JsonObject.KeyOption.Required : JsonObject.KeyOption.AlwaysWrite));
            // The end-of-record marker is consumed by ReadEndOfRecord in Read, so both methods
            // must keep it.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// The base entries are written first and then one entry per field under the single-letter
        /// JSON keys; Read(IDictionary&lt;string, JsonObject&gt;) reads back the same keys.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            new JsonSerializationBuilder(writer).
                AddEntry(JsonKeyId, _id).
                AddEntry(JsonKeyName, _name).
                AddEntry(JsonKeyLatencyMSec, _latencyMSec).
                AddEntry(JsonKeyDownloadBitsPerSec, _downloadBitsPerSec).
                AddEntry(JsonKeyUploadBitsPerSec, _uploadBitsPerSec).
                AddEntry(JsonKeyChangeDate, _changeDate);
        }

        /// <summary>
        /// Unlike the string-keyed form, this writes no base-class entries, so only the six fields
        /// go into the byte-keyed dictionary.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            new JsonSerializationByteBuilder(writer).
                AddEntry(ByteKeyId, _id).
                AddEntry(ByteKeyName, _name).
                AddEntry(ByteKeyLatencyMSec, _latencyMSec).
                AddEntry(ByteKeyDownloadBitsPerSec, _downloadBitsPerSec).
                AddEntry(ByteKeyUploadBitsPerSec, _uploadBitsPerSec).
                AddEntry(ByteKeyChangeDate, _changeDate);
        }

        /// <summary>
        /// Reads in the same order that Write(BinaryWriter) writes: base data, the BSON body, then
        /// the end-of-record marker.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader, false);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// The base read comes first, then each field is read under the same key that Write used.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            var deserializer = new JsonDeserializer(reader);
            _id = deserializer.GetInt(JsonKeyId);
            _name = deserializer.GetString(JsonKeyName);
            _latencyMSec = deserializer.GetInt(JsonKeyLatencyMSec);
            _downloadBitsPerSec = deserializer.GetInt(JsonKeyDownloadBitsPerSec);
            _uploadBitsPerSec = deserializer.GetInt(JsonKeyUploadBitsPerSec);
            _changeDate = deserializer.GetDateTime(JsonKeyChangeDate);
        }

        /// <summary>
        /// Mirrors Write(IDictionary&lt;byte, JsonObject&gt;) and, like it, does not touch the base
        /// class.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var deserializer = new JsonByteDeserializer(reader);
            _id = deserializer.GetInt(ByteKeyId);
            _name = deserializer.GetString(ByteKeyName);
            _latencyMSec = deserializer.GetInt(ByteKeyLatencyMSec);
            _downloadBitsPerSec = deserializer.GetInt(ByteKeyDownloadBitsPerSec);
            _uploadBitsPerSec = deserializer.GetInt(ByteKeyUploadBitsPerSec);
            _changeDate = deserializer.GetDateTime(ByteKeyChangeDate);
        }
        #endregion
        
        #region Public Properties

        [CPMember(1)]
        [DataMember]
        public DateTime ChangeDate { get { return (_changeDate); } set { _changeDate = value; } }

        [CPMember(2)]
        [DataMember]
        public int DownloadBitsPerSec { get { return (_downloadBitsPerSec); } set { _downloadBitsPerSec = value; } }
        
        [CPMember(3, IsRequired = true, Min = 1)]
        [DataMember]
        public int Id { get { return (_id); } set { _id = value; } }

        [CPMember(4)]
        [DataMember]
        public int LatencyMSec { get { return (_latencyMSec); } set { _latencyMSec = value; } }

        /// <summary>
        /// A null name is turned into an empty string before it reaches SetMember, which is given
        /// the 64 limit and the name's randomize key.
        /// </summary>
        [CPMember(5, Max = 64)]
        [DataMember]
        public string Name { get { return (_name); } set { ConfigParameter.SetMember(ref _name, value ?? string.Empty, 64, RandomizeNameKey); } }

        [CPMember(6)]
        [DataMember]
        public int UploadBitsPerSec { get { return (_uploadBitsPerSec); } set { _uploadBitsPerSec = value; } }

        #endregion
        #region Public Methods
        
        /// <summary>
        /// The id is returned boxed as an object.
        /// </summary>
        public object Key { get { return (_id); } }

        #region Implementation : IRandomize

        /// <summary>
        /// The version parameter is built from the current version value only.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0L, 100L);
        /// <summary>
        /// The randomized download rate is built from these eight listed values.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDownloadBitsPerSec = new RandomizeParameter(RandomizeDownloadBitsPerSecKey
            , 51200L
            , 256000L
            , 460800L
            , 768000L
            , 1572864L
            , 2097152L
            , 4194304L
            , 31457280L);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeLatencyMSec = new RandomizeParameter(RandomizeLatencyMSecKey
            , 2L
            , 5L
            , 20L
            , 40L
            , 100L
            , 150L
            , 300L
            , 500L);
        private static readonly RandomizeParameter RandomizeCountTest = new RandomizeParameter(RandomizeCountTestKey, 0L, 10L);
        /// <summary>
        /// The name is an English string parameter, built with the arguments 1 and 10.
        /// </summary>
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 1, 10);
        private static readonly RandomizeParameter RandomizeUploadBitsPerSec = new RandomizeParameter(RandomizeUploadBitsPerSecKey
            , 20480L
            , 51200L
            , 153600L
            , 256000L
            , 768000L
            , 1048576L
            , 3145728L
            , 15728640L);

        /// <summary>
        /// Delegates to RandomizeUtility, passing this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }
        /// <summary>
        /// All three checks must hold: an id above zero, a non-empty name, and a change date other
        /// than DateTime.MinValue. For example, a record with id 5 and name "a" still fails while
        /// its change date is unset.
        /// </summary>
        public bool IsDataValid()
        {
            return ((0 < _id) 
                && (!string.IsNullOrEmpty(_name)) 
                && (!_changeDate.Equals(DateTime.MinValue))
                );
        }

        /// <summary>
        /// The copy constructor copies the version and every field, so the clone compares equal to
        /// the source under Equals.
        /// </summary>
        public object Clone()
        {
            return (new FeederBandwidthThrottleSettings(this));
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is randomized along with the fields, so the randomized object can carry
            // a version other than CurrentVersionValue, and that changes how Write emits keys.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _downloadBitsPerSec = RandomizeUtility.RandomInt(parameters, RandomizeDownloadBitsPerSec);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _latencyMSec = RandomizeUtility.RandomInt(parameters, RandomizeLatencyMSec);
            _name = RandomizeUtility.RandomString(parameters, RandomizeName);
            _uploadBitsPerSec = RandomizeUtility.RandomInt(parameters, RandomizeUploadBitsPerSec);
        }

        #endregion
        /// <summary>
        /// Copy constructor used by Clone; it copies the fields of this class and the version
        /// held by the base class.
        /// </summary>
        public FeederBandwidthThrottleSettings(FeederBandwidthThrottleSettings copyFrom)
        {

            Version = copyFrom.Version;
            _changeDate = copyFrom._changeDate ;
            _downloadBitsPerSec = copyFrom._downloadBitsPerSec ;
            _id = copyFrom._id ;
            _latencyMSec = copyFrom._latencyMSec ;
            _name = copyFrom._name ;
            _uploadBitsPerSec = copyFrom._uploadBitsPerSec ;
        }


        /// <summary>
        /// The base comparison runs first, then each field in turn. The name uses string.Equals, so
        /// two null names count as equal.
        /// </summary>
        public bool Equals(FeederBandwidthThrottleSettings other)
        {
            bool allEqual = base.Equals(other)
                            && _changeDate.Equals(other._changeDate)
                            && _downloadBitsPerSec.Equals(other._downloadBitsPerSec)
                            && _id.Equals(other._id)
                            && _latencyMSec.Equals(other._latencyMSec)
                            && string.Equals(_name, other._name)
                            && _uploadBitsPerSec.Equals(other._uploadBitsPerSec);
            return (allEqual);
        }

        #endregion
        #region Private Members

        /// <summary>
        /// Stored string-dictionary data uses these keys, so renaming one stops existing data from
        /// being read back into that field.
        /// </summary>
        private const string JsonKeyChangeDate = "C";
        private const string JsonKeyDownloadBitsPerSec = "D";
        private const string JsonKeyId = "I";
        private const string JsonKeyLatencyMSec = "L";
        private const string JsonKeyName = "N";
        private const string JsonKeyUploadBitsPerSec = "U";

        /// <summary>
        /// The byte keys 1 to 6 play the same role for the byte-keyed dictionary and must stay
        /// unique and fixed.
        /// </summary>
        private const byte ByteKeyChangeDate = 1;
        private const byte ByteKeyDownloadBitsPerSec = 2;
        private const byte ByteKeyId = 3;
        private const byte ByteKeyLatencyMSec = 4;
        private const byte ByteKeyName = 5;
        private const byte ByteKeyUploadBitsPerSec = 6;

        private DateTime _changeDate;
        private int _downloadBitsPerSec;
        private int _id;
        private int _latencyMSec;
        private int _uploadBitsPerSec;
        private string _name;

        #endregion
    }
}
