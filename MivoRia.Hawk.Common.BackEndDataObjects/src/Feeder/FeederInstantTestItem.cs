/*
 * Holds a feeder-side copy of an instant test item row: its id, parent instant test id, status
 * type, synthetic location id and change date. It is filled from the database entity by a
 * constructor, from a JSON dictionary by Read, or from Randomize for generated data. The binary
 * form writes the base version data, then the JSON dictionary as BSON, then an end-of-record
 * marker, and reading consumes these three parts in that order. GetMonitorContent renders the
 * fields as a key-value table, linking the test and location ids to their job monitor pages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    public class FeederInstantTestItem :
        BaseVersionedData,
        IEquatable<FeederInstantTestItem>,
        IRandomize,
        IKey
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "FeederInstantTestItem";
        public const string RandomizeVersionKey = "FeederInstantTestItem.Version";
        public const string RandomizeChangeDateKey = "FeederInstantTestItem.ChangeDate";
        public const string RandomizeIdKey = "FeederInstantTestItem.Id";
        public const string RandomizeInstantTestIdKey = "FeederInstantTestItem.InstantTestId";
        public const string RandomizeStatusTypeIdKey = "FeederInstantTestItem.StatusTypeId";
        public const string RandomizeSyntheticLocationIdKey = "FeederInstantTestItem.SyntheticLocationId";
        /// <summary>
        /// The version parameter is built from CurrentVersionValue, so Randomize stamps the current
        /// version unless the caller's parameters supply another value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeInstantTestId = new RandomizeParameter(RandomizeInstantTestIdKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeStatusTypeId = new RandomizeParameter(RandomizeStatusTypeIdKey, new long[] { 1L, 8L });
        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 1000);
        /// <summary>
        /// Short keys for the JSON dictionary and the BSON record built from it; renaming one makes
        /// previously written records read that field as its default.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyId = "ID";
        private const string JsonKeyInstantTestId = "TID";
        private const string JsonKeyStatusTypeId = "STI";
        private const string JsonKeySyntheticLocationId = "SLI";
        #region Data Members
        private DateTime _changeDate;
        /// <summary>
        /// The id is stored as long, while the id-only constructor accepts an int and widens it.
        /// </summary>
        private long _id;
        private long _instantTestId;
        private byte _statusTypeId;
        private int _syntheticLocationId;
        #endregion
        #region Properties
        /// <summary>
        /// Database object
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
        /// Database object
        /// </summary>
        [DataMember]
        public long Id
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
        /// Database object
        /// </summary>
        [DataMember]
        public long InstantTestId
        {
            get
            {
                return (_instantTestId);
            }
            set
            {
                _instantTestId = value;
            }
        }
        /// <summary>
        /// Database object
        /// </summary>
        [DataMember]
        public byte StatusTypeId
        {
            get
            {
                return (_statusTypeId);
            }
            set
            {
                _statusTypeId = value;
            }
        }
        /// <summary>
        /// Database object
        /// </summary>
        [DataMember]
        public int SyntheticLocationId
        {
            get
            {
                return (_syntheticLocationId);
            }
            set
            {
                _syntheticLocationId = value;
            }
        }
        #endregion

        #region Derived Properties
        /// <inheritdoc />
        public override byte CurrentVersion
        {
            get
            {
                return (CurrentVersionValue);
            }
        }
        /// <inheritdoc />
        public override int DictionaryCapacity
        {
            get
            {
                return (13);
            }
        }
        /// <summary>
        /// Return the primary-key
        /// </summary>
        public object Key
        {
            // Returns the long id boxed as object.
            get
            {
                return (_id);
            }
        }
        #endregion

        public FeederInstantTestItem()
        {
        }
        /// <summary>
        /// Only the id is set; every other field keeps its default until it is read or assigned.
        /// </summary>
        public FeederInstantTestItem(int id)
        {
            _id = id;
        }

        /// <summary>
        /// This constructor loads the data members from the database.
        /// </summary>
        public FeederInstantTestItem(InstantTestItem data)
        {
            _changeDate = data.ChangeDate;
            _id = data.Id;
            _instantTestId = data.InstantTestId;
            _statusTypeId = data.StatusTypeId;
            _syntheticLocationId = data.SyntheticLocationId;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }

        public override string ToString()
        {
            // Gives the location and the test, for example "node=5, instant_test=42" for location
            // 5 and test 42.
            return (string.Format("node={0}, instant_test={1}", _syntheticLocationId, _instantTestId));
        }
        /// <inheritdoc />
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var json = new JsonSerializationBuilder(writer);
            // The defaults passed here (default DateTime, 0L, byte 0, 0) match the fallbacks in
            // Read, so keys and defaults must change together in both methods.
            json.AddEntry(JsonKeyChangeDate, _changeDate, default(DateTime)).
                AddEntry(JsonKeyId, _id, 0L).
                AddEntry(JsonKeyInstantTestId, _instantTestId, 0L).
                AddEntry(JsonKeyStatusTypeId, _statusTypeId, (byte)0).
                AddEntry(JsonKeySyntheticLocationId, _syntheticLocationId, 0);
        }
        /// <inheritdoc />
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var json = new JsonDeserializer(reader);
            _changeDate = json.GetDateTime(JsonKeyChangeDate, default(DateTime));
            _id = json.GetLong(JsonKeyId, 0L);
            _instantTestId = json.GetLong(JsonKeyInstantTestId, 0L);
            // StatusTypeId is read as a byte; GetMonitorContent later casts it to
            // AvailableStatusType for display.
            _statusTypeId = json.GetByte(JsonKeyStatusTypeId, (byte)0);
            _syntheticLocationId = json.GetInt(JsonKeySyntheticLocationId, 0);
        }
        /// <summary>
        /// Write this instance using the binary format.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            JsonObject.WriteBson(this, writer, true, (byte)4);
            // Unlike the license contract, this record ends with an end-of-record marker, so Read
            // must call ReadEndOfRecord after the BSON to stay aligned with the stream.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }


        /// <summary>
        /// Read this instance using the binary format.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // Base data, BSON body and end-of-record marker are read in the same order that Write
            // produced them.
            base.Read(reader);
            JsonObject.ReadBson(this, reader, true);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <inheritdoc />
        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.TableKeyValueRecord("Version", Version);
            html.TableKeyValueRecord(JsonKeyId, _id);
            // The test id and the location id are shown as monitor anchors to their respective
            // feeder jobs, not as plain numbers.
            html.TableKeyValueRecord("Instant-Test-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederInstantTestJob.Instance, _instantTestId));
            html.TableKeyValueRecord("Status-Type", (AvailableStatusType)_statusTypeId);
            html.TableKeyValueRecord("Synthetic-Location-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, _syntheticLocationId));
            // The change date is formatted with the named millisecond UTC format from
            // DateTimeUtility rather than the default DateTime text.
            html.TableKeyValueRecord("Change-Date (UTC)", _changeDate.GetString(DateTimeUtility.Format.RCF_3339DateTimeUTC_millisecond));
            return (html.ToString());
        }

        /// <inheritdoc />
        public bool Equals(FeederInstantTestItem other)
        {
            // Compares the base data first and then each of the five fields; all of them are value
            // types, so no null handling is needed past the base check.
            var isEqual = base.Equals(other) && _changeDate.Equals(other._changeDate) &&
                _id.Equals(other._id) && _instantTestId.Equals(other._instantTestId) &&
                _statusTypeId.Equals(other._statusTypeId) && _syntheticLocationId.Equals(other._syntheticLocationId);
            return (isEqual);
        }

        /// <summary>
        /// Interface: IRandomize
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Each field is drawn from the caller's parameters by key, with the static parameters
            // as fallback; the id and test id use the long generator to match their field types.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _id = RandomizeUtility.RandomLong(parameters, RandomizeId);
            _instantTestId = RandomizeUtility.RandomLong(parameters, RandomizeInstantTestId);
            _statusTypeId = RandomizeUtility.RandomByte(parameters, RandomizeStatusTypeId);
            _syntheticLocationId = RandomizeUtility.RandomInt(parameters, RandomizeSyntheticLocationId);
        }
    }
}
