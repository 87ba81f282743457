using System;
using System.Collections.Generic;
using System.IO;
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// One benchmark-index record in the feed. Version 1 uses a fixed binary layout and version 2
    /// uses BSON through the JSON keys below.
    /// </summary>
    [DataContract]
    public class FeederBenchmarkIndex : BaseVersionedData, IDataValidator, IEquatable<FeederBenchmarkIndex>, IIsActive,
        IKey, IName, IRandomize
    {
        #region Constants

        /// <summary>
        /// Raising this changes the on-disk format. Readers choose the layout from the version that
        /// base.Read reads.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public const string ClassName = "FeederBenchmarkIndex";

        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        public const string RandomizeNameKey = ClassName + ".Name";

        /// <summary>
        /// These short keys are the BSON/JSON wire names for version 2. Renaming one breaks files
        /// that have already been written.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyDivisionId = "DI";
        private const string JsonKeyId = "ID";
        private const string JsonKeyIsActive = "A";
        private const string JsonKeyName = "N";

        #endregion

        #region Members

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

        private static readonly RandomizeParameter RandomizeChangeDate =
            new RandomizeParameter(RandomizeChangeDateKey, 0L, 100L);

        private static readonly RandomizeParameter RandomizeDivisionId =
            new RandomizeParameter(RandomizeDivisionIdKey, 1L, 100L);

        private static readonly RandomizeParameter RandomizeId =
            new RandomizeParameter(RandomizeIdKey, 1L, 100L);

        /// <summary>
        /// Four ones and one zero, so randomized records are active in roughly four of five cases.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsActive =
            new RandomizeParameter(RandomizeIsActiveKey, new long[] { 1L, 1L, 1L, 1L, 0L });

        private static readonly RandomizeParameter RandomizeName =
            new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Mixed, 16, 32);

        /// <summary>
        /// The is-active flag for the benchmark-index record.
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// The change date for the benchmark-index record.
        /// </summary>
        private DateTime _changeDate;

        /// <summary>
        /// The id for the benchmark-indexrecord.
        /// </summary>
        private int _id;

        /// <summary>
        /// The id for the benchmark-index division.
        /// </summary>
        private int _divisionId;

        /// <summary>
        /// The name for the benchmark-indexrecord.
        /// </summary>
        private string _name;

        #endregion

        #region Construction & Destructor

        public FeederBenchmarkIndex()
        {
        }

        /// <summary>
        /// Builds the id-only record the delta feed uses for a deleted row. It is inactive, with no
        /// name and a MinValue change date.
        /// </summary>
        public FeederBenchmarkIndex(int id)
        {
            _id = id;
        }

        /// <summary>
        /// The FeederBenchmarkIndex constructor.
        /// </summary>
        /// <param name="data">The datacontext's BenchmarkIndexEF object used to construct this object.</param>
        public FeederBenchmarkIndex(BenchmarkIndex data)
        {
            _id = data.Id;
            _isActive = data.StatusTypeId == (int)AvailableStatusType.Active;
            _name = data.Name;
            _divisionId = data.DivisionId;
            _changeDate = data.ChangeDate;
        }

        #endregion

        #region Getters & Setters

        #region Data parameters

        /// <summary>
        /// Gets or sets the change date for the benchmark-index.
        /// </summary>
        [DataMember]
        public DateTime ChangeDate
        {
            get
            {
                return (_changeDate);
            }
            set
            {
                _changeDate = value;
            }
        }

        /// <summary>
        /// Gets or sets the division id of the benchmark-index.
        /// </summary>
        [DataMember]
        public int DivisionId
        {
            get
            {
                return (_divisionId);
            }
            set
            {
                _divisionId = value;
            }
        }

        /// <summary>
        /// Gets or sets the id of the benchmark-index.
        /// </summary>
        [DataMember]
        public int Id
        {
            get
            {
                return (_id);
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the benchmark-index.
        /// </summary>
        [DataMember]
        public string Name
        {
            get
            {
                return (_name);
            }
            set
            {
                // The setter trims the value, limits it to 64 characters and stores null for empty
                // input. The JSON and binary readers assign _name directly and skip these rules.
                ConfigParameter.SetMember(ref _name, value, 64, RandomizeNameKey,
                    ConfigParameter.SetMemberOptions.TrimValue |
                    ConfigParameter.SetMemberOptions.SetNull);
            }
        }

        #endregion

        /// <summary>
        /// Gets the current version 
        /// </summary>
        public override byte CurrentVersion
        {
            get { return (CurrentVersionValue); }
        }

        public override int DictionaryCapacity
        {
            // 11 is the dictionary capacity this record reports.
            get { return (11); }
        }

        /// <summary>
        /// Gets or sets the flag determining if the data is currently active.
        /// </summary>
        [DataMember]
        public bool IsActive
        {
            get
            {
                return (_isActive);
            }
            set
            {
                _isActive = value;
            }
        }

        #endregion

        #region Interface Implementation - IKey

        /// <summary>
        /// Gets the key value for this object.
        /// </summary>
        public object Key
        {
            get { return (_id); }
        }

        #endregion

        #region Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }

        /// <summary>
        /// Confirms the member object is valid.
        /// </summary>
        /// <returns>True if the object is valid, false if not.</returns>
        public bool IsDataValid()
        {
            // Every record needs a positive id. Inactive records, including id-only deletions,
            // need nothing else. Active ones also need a division, a name and a change date.
            return
                (0 < _id) &&
                ((!_isActive) ||
                 (
                    (0 < _divisionId) &&
                    (!string.IsNullOrEmpty(_name)) &&
                    (!_changeDate.Equals(DateTime.MinValue))
                 )
                );
        }

        /// <summary>
        ///   Writes a BackendData object to a JSON format.
        /// </summary>
        /// <param name="writer"> The JSON writer object. </param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var writerJson = new JsonSerializationBuilder(writer);
            writerJson
                .AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyDivisionId, _divisionId)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyIsActive, _isActive)
                .AddEntry(JsonKeyName, _name);
        }

        /// <summary>
        ///   Reads a BackendData object from a JSON format.
        /// </summary>
        /// <param name="reader"> The JSON reader object. </param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var readerJson = new JsonDeserializer(reader);

            _changeDate = readerJson.GetDateTime(JsonKeyChangeDate);
            _divisionId = readerJson.GetInt(JsonKeyDivisionId);
            _id = readerJson.GetInt(JsonKeyId);
            _isActive = readerJson.GetBool(JsonKeyIsActive);
            _name = readerJson.GetString(JsonKeyName);
        }

        /// <summary>
        /// Write the member variables of the BenchmarkIndexFeed object
        /// to a binary writer stream.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            var version = Version;
            // The version comes from the base header read or written just above. It must be read
            // before the body, because versions above 1 store the body as BSON and version 1
            // stores raw fields.
            if (1 < version)
            {
                JsonObject.WriteBson(this, writer, true);
            }
            else
            {
                // The order of the version-1 fields must match Read exactly: id, division, name,
                // active, change date, end marker.
                writer.Write(_id);
                writer.Write(_divisionId);
                BinaryFileUtility.WriteVarString1(writer, _name);
                writer.Write(_isActive);
                BinaryFileUtility.WriteDateTime(writer, _changeDate);

                BinaryFileUtility.WriteEndOfRecord(writer);
            }
        }

        /// <summary>
        /// Reads the member variables of the BenchmarkIndexFeed object
        /// from a binary reader stream.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            var version = Version;
            if (1 < version)
            {
                JsonObject.ReadBson(this, reader, true);
            }
            else
            {
                _id = reader.ReadInt32();
                _divisionId = reader.ReadInt32();
                BinaryFileUtility.ReadVarString1(reader, ref _name);
                _isActive = reader.ReadBoolean();
                BinaryFileUtility.ReadDateTime(reader, ref _changeDate);

                BinaryFileUtility.ReadEndOfRecord(reader);
            }
        }

        /// <summary>
        /// Creates a string representation of the object.
        /// </summary>
        /// <returns>The string representation.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var result = new HtmlWriter();
            result.TableKeyValueRecord("Version", Version);
            result.TableKeyValueRecord("ID", _id);
            result.TableKeyValueRecord("Name", _name);
            result.TableKeyValueRecord("Is-Active?", _isActive);
            // The division link goes to the feeder division job when one exists and otherwise to
            // the reporting division job.
            IMonitorQuery divisionJob = FeederDivisionJob.Instance;
            result.TableKeyValueRecord("Division-ID",
                MonitorQuerySingleton.GetMonitorAnchor(divisionJob ?? Hawk.Common.BackEndDataObjects.Reporting.ReportFeederDivisionJob.Instance, _divisionId));
            result.TableKeyValueRecord("Change-Date (UTC)",
                DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.MmDdYySlashHhMmSsColonUtc));

            return result.ToString();
        }

        /// <summary>
        /// Compares two objects to see if the data members are all equal.
        /// </summary>
        /// <param name="other">The item to compare against.</param>
        /// <returns>True if the objects are equal, false if not.</returns>
        public bool Equals(FeederBenchmarkIndex other)
        {
            // Compares every field, plus the base data through base.Equals, for round-trip checks
            // on serialization. It is not a match on key alone.
            var result =
                base.Equals(other)
                && _changeDate.Equals(other._changeDate)
                && _isActive.Equals(other._isActive)
                && _id.Equals(other._id)
                && _divisionId.Equals(other._divisionId)
                && string.Equals(_name, other._name)
                ;

            return (result);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is randomized first, so GetVersionParameters can restrict the other
            // parameters to that version.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            // Set through the property so the random name also goes through trimming and the
            // 64-character limit.
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
        }

        #endregion
    }
}
