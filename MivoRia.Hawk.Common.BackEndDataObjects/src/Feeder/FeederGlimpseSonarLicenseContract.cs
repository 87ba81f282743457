/*
 * Holds a feeder-side copy of a license contract row: its id, start and end times, change date, an
 * active flag and a FeederGlimpseSitePackage built from the row's package. Instances come from the
 * database constructor, the copy constructor, Clone, or Randomize for generated data. They are
 * persisted through a JSON dictionary form, which the binary Read and Write wrap as BSON after the
 * base version data. Monitor methods render the same fields either as a key-value table or as one
 * pivoted row under a matching header, and IsMatch tests a UTC timestamp against the
 * start-inclusive, end-exclusive window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Core.Monitor;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [Serializable, DataContract]
    public class FeederGlimpseSonarLicenseContract :
        BaseVersionedData,
        IBinaryReaderWriter,
        ICloneable,
        IEquatable<FeederGlimpseSonarLicenseContract>,
        IIsActive,
        IJsonReaderWriterDictionary,
        IMonitorHeaderContentFooterPivoted,
        IRandomize
    {
        private const string ClassName = "FeederGlimpseSonarLicenseContract";
        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = "FeederGlimpseSonarLicenseContract.Version";
        public const string RandomizeChangeDateKey = "FeederGlimpseSonarLicenseContract.ChangeDate";
        public const string RandomizeEndTimeKey = "FeederGlimpseSonarLicenseContract.EndTime";
        public const string RandomizeIdKey = "FeederGlimpseSonarLicenseContract.Id";
        public const string RandomizeIsActiveKey = "FeederGlimpseSonarLicenseContract.IsActive";
        public const string RandomizeStartTimeKey = "FeederGlimpseSonarLicenseContract.StartTime";
        /// <summary>
        /// The version parameter is built from CurrentVersionValue, so Randomize stamps the current
        /// version unless the caller's dictionary supplies another value under RandomizeVersionKey.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
        private static readonly RandomizeParameter RandomizeEndTime = new RandomizeParameter(RandomizeEndTimeKey, 0, 100);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1L, 1L, 1L, 1L, 0L);
        private static readonly RandomizeParameter RandomizeStartTime = new RandomizeParameter(RandomizeStartTimeKey, 0, 100);
        /// <summary>
        /// Short keys used in the JSON dictionary and, through it, in the BSON record; renaming one
        /// makes previously written records read back as the default for that field.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyEndTime = "ET";
        private const string JsonKeyId = "ID";
        private const string JsonKeyIsActive = "A";
        private const string JsonKeyPackage = "P";
        private const string JsonKeyStartTime = "ST";
        #region Data Members
        private bool _isActive;
        private DateTime _changeDate;
        private DateTime _endTime;
        private DateTime _startTime;
        private int _id;
        private FeederGlimpseSitePackage _package;
        #endregion
        #region Properties
        /// <summary>
        /// UTC: Time take put into Database.
        /// </summary>
        public DateTime ChangeDate
        {
            // ChangeDate carries no [DataMember], so DataContract serialization leaves it out,
            // while the JSON and binary paths still carry it under the CD key.
            get
            {
                return (_changeDate);
            }
            set
            {
                _changeDate = value;
            }
        }
        [DataMember]
        public DateTime EndTime
        {
            get
            {
                return (_endTime);
            }
            set
            {
                _endTime = value;
            }
        }
        [DataMember]
        public DateTime StartTime
        {
            get
            {
                return (_startTime);
            }
            set
            {
                _startTime = value;
            }
        }
        [DataMember]
        public FeederGlimpseSitePackage Package
        {
            get
            {
                return (_package);
            }
            set
            {
                _package = value;
            }
        }
        /// <summary>
        /// <para>Primary-Key:</para>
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
        /// <summary>
        /// Like ChangeDate, IsActive has no [DataMember]; it travels only in the JSON and binary
        /// forms, under the A key.
        /// </summary>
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
        /// <summary>
        /// The boxed int id; it is the same value as Id, exposed as object.
        /// </summary>
        public object Key
        {
            get
            {
                return (_id);
            }
        }
        public override int DictionaryCapacity
        {
            get
            {
                return (13);
            }
        }
        #endregion
        public FeederGlimpseSonarLicenseContract()
        {
        }
        /// <summary>
        /// Only the id is set; the package stays null and every date stays default(DateTime) until
        /// the object is read or assigned.
        /// </summary>
        public FeederGlimpseSonarLicenseContract(int id)
        {
            _id = id;
        }
        public FeederGlimpseSonarLicenseContract(GlimpseSonarLicenseContract data, GlimpseSitePackage package, bool hasHardLimitBeenReached = false)
        {
            _changeDate = data.ChangeDate;
            _endTime = data.EndTime;
            _id = data.Id;
            // Only status 0 counts as active; for example, a row with StatusTypeId 2 yields
            // IsActive false.
            _isActive = data.StatusTypeId == 0;
            // The package is wrapped in a new feeder object, and the hard-limit flag is passed
            // through to it.
            _package = new FeederGlimpseSitePackage(package, hasHardLimitBeenReached);
            _startTime = data.StartTime;
        }

        /// <summary>
        /// This is the copy constructor.
        /// </summary>
        /// <param name="copyFrom">Copy this instance into the new instance.</param>
        public FeederGlimpseSonarLicenseContract(FeederGlimpseSonarLicenseContract copyFrom)
        {
            _changeDate = copyFrom._changeDate;
            _endTime = copyFrom._endTime;
            _id = copyFrom._id;
            _isActive = copyFrom._isActive;
            // The package is rebuilt through its own copy constructor rather than shared, so
            // changing the clone's package leaves the source untouched.
            _package = new FeederGlimpseSitePackage(copyFrom._package);
            _startTime = copyFrom._startTime;
        }
        /// <summary>
        /// Delegates to RandomizeUtility, giving it this class's current version and version key so
        /// parameters can be chosen per record version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }

        /// <summary>
        /// Interface: ICloneable
        /// </summary>
        public object Clone()
        {
            // Clone goes through the copy constructor, so it has the same package-copy behaviour.
            return (new FeederGlimpseSonarLicenseContract(this));
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Base version data is written first, then the JSON dictionary form from
            // Write(IDictionary) as BSON; Read must consume the two parts in this same order.
            JsonObject.WriteBson(this, writer, true, (byte)4);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader, true);
        }

        /// <summary>
        /// Each key is written with the same default that Read falls back to when the key is
        /// absent, so keys and defaults here must stay in step with Read.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var json = new JsonSerializationBuilder(writer);
            json.AddEntry(JsonKeyChangeDate, _changeDate, default(DateTime)).
                AddEntry(JsonKeyEndTime, _endTime, default(DateTime)).
                AddEntry(JsonKeyId, _id, 0).
                AddEntry(JsonKeyIsActive, _isActive, false).
                AddEntry(JsonKeyPackage, _package, (IJsonWriterDictionary)null).
                AddEntry(JsonKeyStartTime, _startTime, default(DateTime));
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var json = new JsonDeserializer(reader);
            _changeDate = json.GetDateTime(JsonKeyChangeDate, default(DateTime));
            _endTime = json.GetDateTime(JsonKeyEndTime, default(DateTime));
            _id = json.GetInt(JsonKeyId, 0);
            _isActive = json.GetBool(JsonKeyIsActive, false);
            // If the P key is absent, the package comes back null.
            _package = json.GetObject<FeederGlimpseSitePackage>(JsonKeyPackage, null);
            _startTime = json.GetDateTime(JsonKeyStartTime, default(DateTime));
        }

        /// <inheritdoc />
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var html = new HtmlWriter();
            // The header cells are ordered Id, start, end, active flag, change date, package;
            // GetMonitorContentPivoted emits its cells in this same order, so the two must change
            // together.
            html.Table().Tr().Th(JsonKeyId).Th("Start-Time (UTC)").Th("End-Time (UTC)").Th("Is-Active?").Th("Change-Date (UTC)").Th("Package").TrEnd();
            return (html.ToString());
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.TableKeyValueRecord("Version", Version);
            html.TableKeyValueRecord(JsonKeyId, _id);
            html.TableKeyValueRecord("Start-Time (UTC)", _startTime);
            html.TableKeyValueRecord("End-Time (UTC)", _endTime);
            html.TableKeyValueRecord("Is-Active?", _isActive);
            html.TableKeyValueRecord("Change-Date (UTC)", _changeDate);
            // The package is rendered by the monitor singleton in the requested format and nested
            // as this row's value.
            html.TableKeyValueRecord("Package", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _package));
            return (html.ToString());
        }

        /// <inheritdoc />
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.Tr().Td(_id).Td(_startTime).Td(_endTime).Td(_isActive).Td(_changeDate).Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _package)).TrEnd();
            return (html.ToString());
        }

        /// <summary>
        /// Compares the base data first and then every field, using ObjectUtility.Equals for the
        /// package reference.
        /// </summary>
        public bool Equals(FeederGlimpseSonarLicenseContract other)
        {
            var isEqual = base.Equals(other) && _changeDate.Equals(other._changeDate) &&
                _endTime.Equals(other._endTime) && _id.Equals(other._id) && _isActive.Equals(other._isActive) &&
                ObjectUtility.Equals<FeederGlimpseSitePackage>(_package, other._package) && _startTime.Equals(other._startTime);
            return (isEqual);
        }

        /// <summary>
        /// Interface: IRandomize
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Each field is drawn from the caller's parameters, keyed by the constants above, with
            // the static parameters as the fallback definitions.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _endTime = RandomizeUtility.RandomDateTime(parameters, RandomizeEndTime);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            // A fresh package is created and randomized from the same parameter dictionary, so
            // package-level keys in that dictionary apply here too.
            _package = new FeederGlimpseSitePackage();
            _package.Randomize(parameters);
            _startTime = RandomizeUtility.RandomDateTime(parameters, RandomizeStartTime);
        }

        /// <summary>
        /// <para>StartTime &lt;= TimestampUtc</para>
        /// <para>TimestampUtc &lt; EndTime</para>
        /// </summary>
        /// <param name="utcTimestamp">Timestamp in UTC to test.</param>
        public bool IsMatch(DateTime utcTimestamp)
        {
            // The window includes the start and excludes the end: with start 10:00 and end 11:00,
            // 10:00 matches, 10:59 matches and 11:00 does not.
            return (_startTime <= utcTimestamp && utcTimestamp < _endTime);
        }
    }
}
