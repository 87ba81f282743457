/*
 * Holds one link between a machine and a synthetic population, with an optional primary and backup
 * capture server URL, an active flag and a change date. Instances are built empty, from an id,
 * from the CaptureServerSyntheticPopulation entity or by copying another instance. Binary Write
 * and Read branch on Version: version 1 uses a fixed field layout, and later versions hand the
 * whole object to JsonObject's BSON methods. The dictionary Write and Read use short JSON keys,
 * the monitor methods render HTML key-value or pivoted table output, and Randomize fills every
 * field from parameter dictionaries keyed by the Randomize constants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [Serializable]
    [DataContract]
    public class FeederCaptureServerSyntheticPopulation : BaseVersionedData, ICloneable, IDataValidator, IEquatable<FeederCaptureServerSyntheticPopulation>, IRandomize, IIsActive, IKey, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorContentPivoted
    {
        #region Public Constants

        // Current file version.
        public const  byte   CurrentVersionValue = 3;
        /// <summary>
        /// Every Randomize key below is this name plus a dot and a field name, for example
        /// "FeederCaptureServerSyntheticPopulation.Version".
        /// </summary>
        public const  string ClassName           = "FeederCaptureServerSyntheticPopulation";

        #endregion

        #region Randomize Constants

        /// <summary>
        /// The two Has... keys are not fields: Randomize draws them to decide whether each URL is
        /// generated at all.
        /// </summary>
        public const string RandomizeVersionKey                   = ClassName + ".Version";
        public const string RandomizeBackupCaptureServerUrlKey    = ClassName + ".BackupCaptureServerUrl";
        public const string RandomizeCaptureServerUrlKey          = ClassName + ".CaptureServerUrl";
        public const string RandomizeChangeDateKey                = ClassName + ".ChangeDate";
        public const string RandomizeHasBackupCaptureServerUrlKey = ClassName + ".HasBackupCaptureServerUrl";
        public const string RandomizeHasCaptureServerUrlKey       = ClassName + ".HasCaptureServerUrl";
        public const string RandomizeIdKey                        = ClassName + ".Id";
        public const string RandomizeIsActiveKey                  = ClassName + ".IsActive";
        public const string RandomizeMachineIdKey                 = ClassName + ".MachineId";
        public const string RandomizeSyntheticPopulationIdKey     = ClassName + ".SyntheticPopulationId";

        #endregion

        #region Json Constants

        /// <summary>
        /// These short keys are what is stored in JSON and BSON data, so renaming one stops that
        /// field from being read from data already written.
        /// </summary>
        private const string JsonKeyBackupCaptureServerUrl = "BCU";
        private const string JsonKeyChangeDate             = "CD";
        private const string JsonKeyCaptureServerUrl       = "CU";
        private const string JsonKeyId                     = "ID";
        private const string JsonKeyIsActive               = "A";
        private const string JsonKeyMachineId              = "MI";
        private const string JsonKeySyntheticPopulationId  = "SP";

        #endregion

        #region Variables

        private bool     _isActive;
        private DateTime _changeDate;
        private int      _id;
        private int      _machineId;
        /// <summary>
        /// Kept as a short, unlike the int ids, so the version 1 binary layout writes and reads it
        /// as two bytes.
        /// </summary>
        private short    _syntheticPopulationId;
        private string   _backupCaptureServerUrl;
        private string   _captureServerUrl;

        #endregion

        #region Properties

        /// <summary>
        /// ChangeDate and IsActive are excluded from DataContract serialization, but the binary and
        /// JSON methods here still write and read them.
        /// </summary>
        [IgnoreDataMember]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public int MachineId
        {
            get { return _machineId; }
            set { _machineId = value; }
        }

        [DataMember]
        public short SyntheticPopulationId
        {
            get { return _syntheticPopulationId; }
            set { _syntheticPopulationId = value; }
        }

        [DataMember]
        public string BackupCaptureServerUrl
        {
            get { return _backupCaptureServerUrl; }

            // Assignment goes through ConfigParameter.SetMember with a 255 limit and the
            // TrimSemiColons option. The entity constructor and JSON Read assign this property,
            // while the copy constructor and the version 1 binary Read set the field directly.
            set { ConfigParameter.SetMember(ref _backupCaptureServerUrl, value, 255, RandomizeBackupCaptureServerUrlKey, ConfigParameter.SetMemberOptions.TrimSemiColons); }
        }

        [DataMember]
        public string CaptureServerUrl
        {
            get { return _captureServerUrl; }

            set { ConfigParameter.SetMember(ref _captureServerUrl, value, 255, RandomizeCaptureServerUrlKey, ConfigParameter.SetMemberOptions.TrimSemiColons); }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get { return 13; }
        }

        [IgnoreDataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        /// <summary>
        /// Returns the boxed _id, so two instances with the same Id share a key whatever their
        /// other fields hold.
        /// </summary>
        public object Key
        {
            get { return _id; }
        }

        #endregion

        #region Constructors

        public FeederCaptureServerSyntheticPopulation()
        {
        }

        /// <summary>
        /// Sets only the id; the other fields keep their defaults, so IsDataValid passes only if id
        /// is positive, because _isActive starts false.
        /// </summary>
        public FeederCaptureServerSyntheticPopulation(int id)
        {
            _id = id;
        }

        public FeederCaptureServerSyntheticPopulation(CaptureServerSyntheticPopulation data)
        {
            // Only the Active status maps to true; every other StatusTypeId value gives an
            // inactive record.
            _isActive              = data.StatusTypeId == (int)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableStatusType.Active;
            _changeDate            = data.ChangeDate;
            _id                    = data.Id;
            _machineId             = data.MachineId;
            _syntheticPopulationId = data.SyntheticPopulationId;
            BackupCaptureServerUrl = data.BackupCaptureServerUrl;
            CaptureServerUrl       = data.CaptureServerUrl;
        }

        /// <summary>
        /// Copies the fields directly, so the URLs are not passed through SetMember again; Clone
        /// relies on this constructor.
        /// </summary>
        public FeederCaptureServerSyntheticPopulation(FeederCaptureServerSyntheticPopulation copyFrom)
        {
            _changeDate            = copyFrom._changeDate;
            _id                    = copyFrom._id;
            _isActive              = copyFrom._isActive;
            _machineId             = copyFrom._machineId;
            _syntheticPopulationId = copyFrom._syntheticPopulationId;
            _backupCaptureServerUrl = copyFrom._backupCaptureServerUrl;
            _captureServerUrl       = copyFrom._captureServerUrl;
        }

        #endregion

        #region Monitor Parameters

        /// <summary>
        /// Delegates to RandomizeUtility, passing this class's current version and version key
        /// along with the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        public bool IsDataValid()
        {
            // Inactive records need only a positive id. Active ones also need positive machine and
            // population ids and a change date other than MinValue. Example: id 5, inactive,
            // machine 0 is valid; the same record with _isActive true is invalid.
            return 0 < _id && (!_isActive || 0 < _machineId && 0 < _syntheticPopulationId && !_changeDate.Equals(DateTime.MinValue));
        }

        #region ICloneable Realizations

        public object Clone()
        {
            return new FeederCaptureServerSyntheticPopulation(this);
        }

        #endregion

        #region IBinaryReaderWriter realizations

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // Version above 1 takes the BSON path and returns before the fixed layout; version 1
            // writes the layout below in the exact order Read expects.
            if (Version > 1)
            {
                JsonObject.WriteBson(this, writer, true, 4);
                return;
            }

            // Writes an empty nullable int slot that Read consumes and discards, so the positions
            // of the fields after it stay fixed.
            BinaryFileUtility.WriteNullable( writer, default(int?) );
            BinaryFileUtility.WriteDateTime( writer, _changeDate );
            // Field order id, active flag, machine id, population id must stay mirrored in Read;
            // the URLs have no place in this layout.
            writer.Write( _id );
            writer.Write( _isActive );
            writer.Write( _machineId );
            writer.Write( _syntheticPopulationId );
            BinaryFileUtility.WriteEndOfRecord( writer );
        }

        public override void Read(BinaryReader reader)
        {
            // Version is tested only after base.Read has run, and that check picks the BSON or the
            // fixed-layout path.
            base.Read(reader);

            if (Version > 1)
            {
                JsonObject.ReadBson( this, reader, true );
                return;
            }

            // The version 1 layout carries no URLs, so they are cleared rather than left from an
            // earlier state of this instance.
            _backupCaptureServerUrl = null;
            _captureServerUrl       = null;

            // Reads past the unused nullable slot that Write fills with null.
            BinaryFileUtility.ReadNullable( reader, out int? _ );
            BinaryFileUtility.ReadDateTime( reader, ref _changeDate );
            _id = reader.ReadInt32();
            _isActive = reader.ReadBoolean();
            _machineId = reader.ReadInt32();
            _syntheticPopulationId = reader.ReadInt16();

            BinaryFileUtility.ReadEndOfRecord( reader );
        }

        #endregion IBinaryReaderWriter realizations

        #region IJsonReaderWriter realizations

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var js = new JsonSerializationBuilder(writer);
            // Each entry gets its field's default as the third argument, the same defaults Read
            // passes when fetching the matching key.
            js.AddEntry(JsonKeyChangeDate            , _changeDate            , default(DateTime))
              .AddEntry(JsonKeyId                    , _id                    , 0)
              .AddEntry(JsonKeyIsActive              , _isActive              , false)
              .AddEntry(JsonKeyMachineId             , _machineId             , 0)
              .AddEntry(JsonKeySyntheticPopulationId , _syntheticPopulationId , default(short))
              .AddEntry(JsonKeyBackupCaptureServerUrl, _backupCaptureServerUrl, (string)null)
              .AddEntry(JsonKeyCaptureServerUrl      , _captureServerUrl      , (string)null);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer jd    = new JsonDeserializer(reader);
            _changeDate            = jd.GetDateTime   (JsonKeyChangeDate            , default(DateTime));
            _id                    = jd.GetInt        (JsonKeyId                    , 0);
            _isActive              = jd.GetBool       (JsonKeyIsActive              , false);
            _machineId             = jd.GetInt        (JsonKeyMachineId             , 0);
            _syntheticPopulationId = jd.GetShort      (JsonKeySyntheticPopulationId , default(short));
            // Assigns the URL properties instead of the fields, so values read from JSON go
            // through the same SetMember step as other assignments.
            BackupCaptureServerUrl = jd.GetString     (JsonKeyBackupCaptureServerUrl, null);
            CaptureServerUrl       = jd.GetString     (JsonKeyCaptureServerUrl      , null);
        }

        #endregion

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter p = new HtmlWriter();
            // The machine job instance is fetched once and used for the machine anchor below.
            var        job = FeederMachineJob.Instance;

            p.TableKeyValueRecord( "Version"             , Version );
            p.TableKeyValueRecord( "ID"                  , _id );
            // Population and machine ids are shown as monitor anchors built from their job
            // instances, not as bare numbers.
            p.TableKeyValueRecord( "Synthetic-Population", MonitorQuerySingleton.GetMonitorAnchor( FeederSyntheticPopulationJob.Instance , _syntheticPopulationId ) );
            p.TableKeyValueRecord( "Machine"             , MonitorQuerySingleton.GetMonitorAnchor( job , _machineId ) );
            // URL rows appear only when a URL is set, so a record without URLs shows fewer rows.
            if (null != _captureServerUrl)
            {
                p.TableKeyValueRecord( "Capture-Server-Url", _captureServerUrl );
            }
            if (null != _backupCaptureServerUrl)
            {
                p.TableKeyValueRecord( "Backup-Capture-Server-Url", _backupCaptureServerUrl );
            }
            // The "(UTC)" label is text only; the value is written as stored, with no conversion
            // here.
            p.TableKeyValueRecord( "Change-Date (UTC)", _changeDate );

            return p.ToString();
        }

        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            HtmlWriter p = new HtmlWriter();
            // Opens the table and writes one header row of five columns, in the same order as the
            // cells GetMonitorContentPivoted writes for each record.
            p.Table()
                .Tr()
               .Th("ID")
               .Th("Synthetic-Population")
               .Th("Machine")
               .Th("Capture-Server-Url")
               .Th("Backup<br/>Capture-Server-Url")
                .TrEnd();

            return p.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter p = new HtmlWriter();
            var        job = FeederMachineJob.Instance;

            // Writes one row per record; unlike GetMonitorContent, null URLs still get a cell so
            // the columns stay aligned with the header.
            p.Tr()
               .Td( _id )
               .Td( MonitorQuerySingleton.GetMonitorAnchor( FeederSyntheticPopulationJob.Instance , _syntheticPopulationId ) )
               .Td( MonitorQuerySingleton.GetMonitorAnchor( job , _machineId ) )
               .Td( _captureServerUrl )
               .Td( _backupCaptureServerUrl )
                .TrEnd();

            return p.ToString();
        }

        public bool Equals(FeederCaptureServerSyntheticPopulation other)
        {
            // Compares the base state and then every field; string.Equals treats two null URLs as
            // equal and compares the rest ordinally.
            var retVal = base.Equals(other)
                      && _changeDate.Equals(other._changeDate)
                      && _id.Equals(other._id)
                      && _isActive.Equals(other._isActive)
                      && _machineId.Equals(other._machineId)
                      && _syntheticPopulationId.Equals(other._syntheticPopulationId)
                      && string.Equals(_captureServerUrl, other._captureServerUrl)
                      && string.Equals(_backupCaptureServerUrl, other._backupCaptureServerUrl);
            return retVal;
        }

        #region IRandomize Realizations

        /// <summary>
        /// Version can only be drawn as CurrentVersionValue, so randomized objects use the BSON
        /// path and get the URL branch in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion                   = new RandomizeParameter(RandomizeVersionKey                   , new long[] { CurrentVersionValue });
        private static readonly RandomizeParameter RandomizeBackupCaptureServerUrl    = new EnglishStringRandomizeParameter(RandomizeBackupCaptureServerUrlKey, 8, 32);
        private static readonly RandomizeParameter RandomizeCaptureServerUrl          = new EnglishStringRandomizeParameter(RandomizeCaptureServerUrlKey, 8, 32);
        private static readonly RandomizeParameter RandomizeChangeDate                = new RandomizeParameter(RandomizeChangeDateKey                , 0L, 100L);
        /// <summary>
        /// Each Has... parameter picks from 0 and 1, deciding independently whether each URL is
        /// generated.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasBackupCaptureServerUrl = new RandomizeParameter(RandomizeHasBackupCaptureServerUrlKey, new long[] { 0, 1 });
        private static readonly RandomizeParameter RandomizeHasCaptureServerUrl       = new RandomizeParameter(RandomizeHasCaptureServerUrlKey, new long[] { 0, 1 });
        private static readonly RandomizeParameter RandomizeId                        = new RandomizeParameter(RandomizeIdKey                        , 1L, 100L);
        /// <summary>
        /// The list holds four 1s and one 0, so active records are drawn more often than inactive
        /// ones.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsActive                  = new RandomizeParameter(RandomizeIsActiveKey                  , new long[] { 1, 1, 1, 1, 0 });
        /// <summary>
        /// Machine and population ids are drawn from 1 to 10, inside the positive range IsDataValid
        /// requires of active records.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMachineId                 = new RandomizeParameter(RandomizeMachineIdKey                 , 1L, 10L);
        private static readonly RandomizeParameter RandomizeSyntheticPopulationId     = new RandomizeParameter(RandomizeSyntheticPopulationIdKey     , 1L, 10L);

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn first because the URL branch below depends on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            _machineId = RandomizeUtility.RandomInt(parameters, RandomizeMachineId);
            _syntheticPopulationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticPopulationId);
            // Both URLs are reset to null so that a Version of 2 or less, or a false Has... draw,
            // leaves no URL from earlier state.
            _backupCaptureServerUrl = null;
            _captureServerUrl = null;

            // URLs are generated only for Version above 2; each is drawn only if its Has...
            // parameter comes out true.
            if (Version > 2)
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasBackupCaptureServerUrl))
                {
                    _backupCaptureServerUrl = RandomizeUtility.RandomString(parameters, RandomizeBackupCaptureServerUrl);
                }
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCaptureServerUrl))
                {
                    _captureServerUrl = RandomizeUtility.RandomString(parameters, RandomizeCaptureServerUrl);
                }
            }
        }

        #endregion

    }
}
