/*
 * Holds one group record (ID, division, license key, name, bit flags, optional alert group ID,
 * active flag and change date) and moves it between an EF entity, a copy, a short-key JSON
 * dictionary, a binary stream and HTML monitor tables. The EF and copy constructors fill the
 * fields, and the JSON Write/Read pair is also the payload the binary Write/Read wraps after the
 * base version data. The monitor methods render the same fields, with the division and alert group
 * shown as anchors into other jobs. Randomize builds test instances and draws Version first,
 * because only version 2 and above may get an alert group ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A class containing a glimpse sonar group data value.
    /// </summary>
    public class FeederGlimpseSonarGroup : BaseVersionedData, ICloneable, IDataValidator, IEquatable<FeederGlimpseSonarGroup>, IIsActive,
        IKey, IMonitorHeaderContentFooterPivoted, IName, IRandomize
    {
        /// <summary>
        /// Current version value.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>
        /// The name of the class.
        /// </summary>
        public const string ClassName = "FeederGlimpseSonarGroup";

        /// <summary>
        /// The randomize parameter keys.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Each key is the class name plus a member name; for example, RandomizeIdKey is
        /// "FeederGlimpseSonarGroup.Id". The parameters below are built with these keys, and the
        /// LicenseKey and Name setters pass their keys to SetMember.
        /// </summary>
        public const string RandomizeAlertGroupIdKey = ClassName + ".AlertGroupId";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
        public const string RandomizeGroupFlagsKey = ClassName + ".GroupFlags";
        public const string RandomizeHasAlertGroupIdKey = ClassName + ".HasAlertGroupId";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        public const string RandomizeLicenseKeyKey = ClassName + ".LicenseKey";
        public const string RandomizeNameKey = ClassName + ".Name";

        #region Randomize

        /// <summary>
        /// The versions and their frequency.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
            CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeAlertGroupId = new RandomizeParameter(RandomizeAlertGroupIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);

        private static readonly RandomizeParameter RandomizeGroupFlags = new RandomizeParameter(
            RandomizeGroupFlagsKey, 0);

        /// <summary>
        /// Randomize reads this parameter only when the drawn version is above 1, and it decides
        /// whether AlertGroupId gets a value at all.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasAlertGroupId = new BooleanRandomizeParameter(RandomizeHasAlertGroupIdKey, 50);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);
        private static readonly RandomizeParameter RandomizeLicenseKey = new EnglishStringRandomizeParameter(RandomizeLicenseKeyKey, 32);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 5, 20);
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, 1000);
        #endregion

        // ReSharper disable once InconsistentNaming
        private AvailableGlimpseSonarGroupBitFlags _groupFlags;
        /// <summary>
        /// The EF constructor and JSON Read write license key and name through the property
        /// setters, while the copy constructor and Equals use these fields directly.
        /// </summary>
        private bool _isActive;
        private string _licenseKey;
        private string _name;

        /// <summary>
        /// Hands the work to RandomizeUtility, passing this class's current version and version key
        /// so the parameter set can be fitted to the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Joins the two values with a pipe; for example, division 7 and key "abc" give "7|abc".
        /// </summary>
        public static string GetDivisionLicenseKeyPair(int divisionId, string licenseKey)
        {
            return $"{divisionId}|{licenseKey}";
        }

        /// <summary>
        /// Gets/Sets the AlertGroupId.
        /// </summary>
        [DataMember]
        public int? AlertGroupId { get; set; }

        /// <summary>
        /// Gets/Sets the ChangeDate.
        /// </summary>
        [IgnoreDataMember]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Gets/Sets the DivisionId.
        /// </summary>
        [DataMember]
        public int DivisionId { get; set; }

        /// <summary>
        /// Gets/Sets the GroupFlags.
        /// </summary>
        [DataMember]
        public AvailableGlimpseSonarGroupBitFlags GroupFlags
        {
            get { return _groupFlags; }
            set { _groupFlags = value; }
        }

        /// <summary>
        /// Gets/Sets the Id.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets/Sets the LicenseKey.
        /// </summary>
        [DataMember]
        public string LicenseKey
        {
            get { return _licenseKey; }
            // Null becomes an empty string before SetMember is called. LicenseKey passes the
            // SetOrClear option, which the Name setter does not.
            set { ConfigParameter.SetMember(ref _licenseKey, value ?? string.Empty, 255, RandomizeLicenseKeyKey, ConfigParameter.SetMemberOptions.SetOrClear); }
        }

        /// <summary>
        /// Gets/Sets the Name.
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _name; }
            set { ConfigParameter.SetMember(ref _name, value ?? string.Empty, 255, RandomizeNameKey); }
        }

        /// <summary>
        /// Recomputed from the current DivisionId and LicenseKey on every read, so it never goes
        /// stale after either one changes.
        /// </summary>
        public string DivisionLicenseKeyPair => GetDivisionLicenseKeyPair(DivisionId, LicenseKey);

        /// <inheritdoc />
        public int CountActiveDevices => FeederGlimpseSonarDeviceJob.Instance?.GetCountOfActiveDevicesForSonarGroup(Id) ?? 0;

        /// <inheritdoc />
        public int CountLocations => FeederGlimpseSonarLocationJob.Instance?.GetCountLocations(Id) ?? 0;

        /// <inheritdoc />
        public int CountNetworkDevices => FeederGlimpseSonarNetworkDeviceJob.Instance?.GetCountNetworkDevices(Id) ?? 0;

        /// <summary>
        /// Reports the same constant that the version randomize parameter is built from, so
        /// randomized instances default to the current version.
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        public override int DictionaryCapacity => 11;

        /// <summary>
        /// Gets/Sets the IsActive.
        /// </summary>
        [IgnoreDataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        /// <inheritdoc />
        public object Key => Id;

        #region Construction

        /// <summary>
        /// Parameter-less constructor for serialization.
        /// </summary>
        public FeederGlimpseSonarGroup()
        {
        }

        /// <summary>
        /// Constructor to be used when rebuilding history with an existing ID.
        /// </summary>
        /// <param name="id">The existing device ID</param>
        public FeederGlimpseSonarGroup(int id)
        {
            // Only Id is set, so IsDataValid stays false until Name, LicenseKey and ChangeDate are
            // filled in.
            Id = id;
        }

        /// <summary>
        /// Initializing constructor.
        /// </summary>
        /// <param name="data"> The EF data.</param>
        public FeederGlimpseSonarGroup(MivoRia.Hawk.Common.DataObjectsEF.GlimpseSonarGroup data)
        {
            AlertGroupId = data.AlertGroupId;
            ChangeDate = data.ChangeDate;
            DivisionId = data.DivisionId;
            // The stored integer is cast straight to the flag enumeration with no range check.
            _groupFlags = (AvailableGlimpseSonarGroupBitFlags)data.GroupFlags;
            Id = data.Id;
            // Only the Active status type maps to true; every other status ID yields an inactive
            // group.
            IsActive = data.StatusTypeId == (int) AvailableStatusType.Active;
            // Goes through the setter, so a null license key or name from the entity is stored as
            // an empty string.
            LicenseKey = data.LicenseKey;
            Name = data.Name;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        public FeederGlimpseSonarGroup(FeederGlimpseSonarGroup copyFrom) 
        {
            // Copies the backing fields directly rather than using setters, so the copy holds
            // exactly the source's values. Clone depends on this constructor.
            AlertGroupId = copyFrom.AlertGroupId;
            ChangeDate = copyFrom.ChangeDate;
            DivisionId = copyFrom.DivisionId;
            _groupFlags = copyFrom._groupFlags;
            Id = copyFrom.Id;
            _isActive = copyFrom._isActive;
            _licenseKey = copyFrom._licenseKey;
            _name= copyFrom._name;
            // Version lives in the base class and must be copied explicitly, or the clone would
            // keep the default version.
            Version = copyFrom.Version;
        }
        #endregion

        #region IDataValidator

        /// <summary>
        /// Only Id, ChangeDate, LicenseKey and Name have to be valid.
        /// </summary>
        /// <returns>True if valid, false of not valid</returns>
        public bool IsDataValid()
        {
            // DivisionId, AlertGroupId and the flags are not checked. A group built with new
            // FeederGlimpseSonarGroup(5) fails here because Name is still null and ChangeDate is
            // DateTime.MinValue.
            return 0 < Id && !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(LicenseKey) && !ChangeDate.Equals(DateTime.MinValue);
        }
        #endregion

        #region ICopy
        public object Clone()
        {
            return new FeederGlimpseSonarGroup(this);
        }

        #endregion

        #region JSON Serialization
        /// <summary>
        /// Canonical names for json serialization/de-serialization.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private const string JsonKeyAlertGroupId = "AGI";

        /// <summary>
        /// Write and Read must use the same key for each member; a value written under one key can
        /// only be read back under that key.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyDivisionId = "DI";
        private const string JsonKeyGroupFlags = "GF";

        private const string JsonKeyId = "ID";

        private const string JsonKeyIsActive = "A";

        private const string JsonKeyLicenseKey = "LK";

        private const string JsonKeyName = "N";

        /// <summary>
        /// Adds eight entries to the dictionary, with the flags widened to long and AlertGroupId
        /// written as a nullable value.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var serializer = new JsonSerializationBuilder(writer);

            serializer.AddEntry(JsonKeyAlertGroupId, AlertGroupId)
                .AddEntry(JsonKeyChangeDate, ChangeDate)
                .AddEntry(JsonKeyDivisionId, DivisionId)
                .AddEntry(JsonKeyGroupFlags, (long)_groupFlags)
                .AddEntry(JsonKeyId, Id)
                .AddEntry(JsonKeyIsActive, _isActive)
                .AddEntry(JsonKeyLicenseKey, LicenseKey)
                .AddEntry(JsonKeyName, Name);
        }

        /// <summary>
        /// Reads the same eight keys that Write adds. License key and name go through their
        /// setters, so a missing string becomes empty.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);

            AlertGroupId = deserializer.GetIntNullable(JsonKeyAlertGroupId);
            ChangeDate = deserializer.GetDateTime(JsonKeyChangeDate);
            DivisionId = deserializer.GetInt(JsonKeyDivisionId);
            _groupFlags = (AvailableGlimpseSonarGroupBitFlags) deserializer.GetInt(JsonKeyGroupFlags);
            Id = deserializer.GetInt(JsonKeyId);
            _isActive = deserializer.GetBool(JsonKeyIsActive);
            LicenseKey = deserializer.GetString(JsonKeyLicenseKey);
            Name = deserializer.GetString(JsonKeyName);
        }
        #endregion

        #region BSON Serialization

        /// <summary>
        /// The base data is written before the JSON payload, and Read consumes them in the same
        /// order; changing the order in one method without the other would misalign the stream.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);

            JsonObject.WriteBson(this, writer, true, 4);
        }

        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);

            JsonObject.ReadBson(this, reader, true);
        }

        #endregion

        #region Monitor Support

        /// <summary>
        /// Builds a key/value HTML table. The alert group row is emitted only when AlertGroupId has
        /// a value.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var tableWriter = new HtmlWriter();

            tableWriter.TableKeyValueRecord("Version", Version);
            tableWriter.TableKeyValueRecord(JsonKeyId, Id);
            // The division anchor uses FeederDivisionJob.Instance and falls back to
            // ReportFeederDivisionJob.Instance when it is null. The cast gives both operands of ??
            // the common IMonitorQuery type.
            tableWriter.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor((IMonitorQuery) FeederDivisionJob.Instance ?? ReportFeederDivisionJob.Instance, DivisionId, null));
            tableWriter.TableKeyValueRecord("Name", _name);
            tableWriter.TableKeyValueRecord("LicenseKey", _licenseKey);
            tableWriter.TableKeyValueRecord("Is-Active?", _isActive);

            if (AlertGroupId.HasValue)
            {
                tableWriter.TableKeyValueRecord("Alert-Group-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupJob.Instance, AlertGroupId.Value, null));
            }
            tableWriter.TableKeyValueRecord("Group-Flags", EnumerationUtility.GetBitFlagsString<AvailableGlimpseSonarGroupBitFlags>((long)_groupFlags, false, true));
            tableWriter.TableKeyValueRecord("Change-Date (UTC)", ChangeDate);

            return tableWriter.ToString();
        }

        /// <summary>
        /// Emits one header row of five columns whose order must stay in step with the cells
        /// written by GetMonitorContentPivoted.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var tableWriter = new HtmlWriter();

            tableWriter.Table().Tr()
                .Th(JsonKeyId).Th("Division-ID").Th("Name")
                .Th("LicenseKey").Th("Alert-Group-ID").TrEnd();

            return tableWriter.ToString();
        }

        /// <summary>
        /// Writes one data row in the header's column order, using the same division anchor
        /// fallback as GetMonitorContent.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var tableWriter = new HtmlWriter();

            tableWriter.Tr()
                .Td(Id)
                .Td(MonitorQuerySingleton.GetMonitorAnchor((IMonitorQuery) FeederDivisionJob.Instance ?? ReportFeederDivisionJob.Instance, DivisionId, null))
                .Td(Name)
                .Td(LicenseKey)
                .Td(AlertGroupId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupJob.Instance, AlertGroupId.Value, null) : "&nbsp;")
                .TrEnd();

            return tableWriter.ToString();
        }
        #endregion

        /// <summary>
        /// Required for IEquatable
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(FeederGlimpseSonarGroup other)
        {
            // Compares the base data and every member, including the nullable AlertGroupId. The
            // derived DivisionLicenseKeyPair and the job-backed counts are not compared.
            var ret = base.Equals(other) &&
                      ChangeDate.Equals(other.ChangeDate) && Id.Equals(other.Id) && _isActive.Equals(other._isActive) &&
                      string.Equals(_licenseKey, other._licenseKey) && string.Equals(_name, other._name) &&
                      _groupFlags.Equals(other._groupFlags) && DivisionId.Equals(other.DivisionId) &&
                      ObjectUtility.Equals(AlertGroupId, other.AlertGroupId);
            return ret;
        }

        #region IRandomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn first because the alert group branch at the end depends on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            var version = Version;

            // Reset first so that version 1 instances, and the case where the coin says no, end up
            // with no alert group.
            AlertGroupId = null;
            ChangeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            Id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            DivisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            // The flags come from a random byte, so only values up to 255 can appear.
            _groupFlags = (AvailableGlimpseSonarGroupBitFlags) RandomizeUtility.RandomByte(parameters, RandomizeGroupFlags);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            LicenseKey = RandomizeUtility.RandomString(parameters, RandomizeLicenseKey);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            // For example, a drawn version of 1 leaves AlertGroupId null. At version 2, the
            // HasAlertGroupId parameter decides whether a random ID is assigned.
            if (1 < version)
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasAlertGroupId))
                {
                    AlertGroupId = RandomizeUtility.RandomInt(parameters, RandomizeAlertGroupId);
                }
            }
        }

        #endregion
    }
}
