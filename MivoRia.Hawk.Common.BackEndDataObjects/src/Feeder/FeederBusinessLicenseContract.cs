namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    using MivoRia;
    using MivoRia.Common;
    using MivoRia.Common.Core;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.DataObjectsEF;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;

    /// <summary>
    ///  Class that represents a business contract.
    /// </summary>
    [DataContract]
    public class FeederBusinessLicenseContract : BaseVersionedData, IDataValidator, IEquatable<FeederBusinessLicenseContract>, IKey,
        IMonitorHeaderContentFooterPivoted, IRandomize
    {
        /// <summary>
        /// The latest version.
        /// </summary>
        public const byte CurrentVersionValue = 4;
        /// <summary>
        /// The name of the class.
        /// </summary>
        public const string ClassName = "FeederBusinessLicenseContract";

        /// <summary>
        /// The key used to store the version in the randomize dictionary.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        /// <summary>
        /// The key used to store the change date in the randomize dictionary.
        /// </summary>
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        /// <summary>
        /// The key used to store the count of associated internet & weather licenses in the randomize dictionary.
        /// </summary>
        public const string RandomizeCountAssociatedInternetWeatherLicensesKey = ClassName + ".CountAssociatedInternetWeatherLicenses";
        /// <summary>
        /// The key used to store the end time in the randomize dictionary.
        /// </summary>
        public const string RandomizeEndTimeKey = ClassName + ".EndTime";
        /// <summary>
        /// The key used to store the id in the randomize dictionary.
        /// </summary>
        public const string RandomizeIdKey = ClassName + ".Id";
        /// <summary>
        /// The key used to store the is active in the randomize dictionary.
        /// </summary>
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        /// <summary>
        /// The key used to store the is internet-sonar license in the randomize dictionary.
        /// </summary>
        public const string RandomizeIsInternetSonarLicenseKey = ClassName + ".IsInternetSonarLicense";
        /// <summary>
        /// The key used to store the start time in the randomize dictionary.
        /// </summary>
        public const string RandomizeStartTimeKey = ClassName + ".StartTime";

        /// <summary>
        /// The JSON key value for ChangeDate.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";
        /// <summary>
        /// The JSON key value for EndTime.
        /// </summary>
        private const string JsonKeyEndTime = "ET";
        /// <summary>
        /// The JSON key value for StartTime.
        /// </summary>
        private const string JsonKeyStartTime = "ST";
        /// <summary>
        /// The JSON key value for Id.
        /// </summary>
        private const string JsonKeyId = "ID";
        /// <summary>
        /// The JSON key value for InternetWeatherLicenseSelective.
        /// </summary>
        private const string JsonKeyInternetWeatherLicenseSelective = "IWS";
        /// <summary>
        /// The JSON key value for IsActive.
        /// </summary>
        private const string JsonKeyIsActive = "A";
        /// <summary>
        /// The JSON key value for ListAssociatedInternetWeatherLicenses.
        /// </summary>
        private const string JsonKeyListAssociatedInternetWeatherLicenses = "IW";
        /// <summary>
        /// The JSON key value for Package.
        /// </summary>
        private const string JsonKeyPackage = "P";

        /// <summary>
        /// The random parameter for Version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// The random parameter for ChangeDate.
        /// </summary>
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0L, 100L);
        /// <summary>
        /// The random parameter for CountAssociatedInternetWeatherLicenses.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountAssociatedInternetWeatherLicenses = new RandomizeParameter(RandomizeCountAssociatedInternetWeatherLicensesKey, 0, 0, 0, 1, 2, 3);
        /// <summary>
        /// The random parameter for EndTime.
        /// </summary>
        private static readonly RandomizeParameter RandomizeEndTime = new RandomizeParameter(RandomizeEndTimeKey, 1L, 100L);
        /// <summary>
        /// The random parameter for Id.
        /// </summary>
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1L, 100L);
        /// <summary>
        /// The random parameter for IsActive.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsActive = new BooleanRandomizeParameter(RandomizeIsActiveKey, 80);
        /// <summary>
        /// The random parameter for IsInternetSonarLicense.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsInternetSonarLicense = new BooleanRandomizeParameter(RandomizeIsInternetSonarLicenseKey, 50);
        /// <summary>
        /// The random parameter for StartTime.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStartTime = new RandomizeParameter(RandomizeStartTimeKey, 1L, 100L);

        /// <summary>
        /// The change data time.
        /// </summary>
        private DateTime _changeDate;
        /// <summary>
        /// The end time.
        /// </summary>
        private DateTime _endTime;
        /// <summary>
        /// The start time.
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// The package.
        /// </summary>
        private FeederGlimpseSitePackage _package;
        /// <summary>
        /// The business license id.
        /// </summary>
        private int _id;

        /// <summary>
        /// The number of associated-internet & weather licenses.
        /// </summary>
        public int CountAssociatedInternetWeatherLicenses
        {
            get
            {
                // A null list counts as zero. Callers can test the count without checking the list
                // first.
                return ListAssociatedInternetWeatherLicenses?.Count ?? 0;
            }
        }
        /// <summary>
        /// The end time from when the contract is in effect.
        /// </summary>
        [DataMember]
        public DateTime EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
            }
        }
        /// <summary>
        /// The change date of the contract.
        /// </summary>
        [DataMember]
        public DateTime ChangeDate
        {
            get
            {
                return _changeDate;
            }
            set
            {
                _changeDate = value;
            }
        }
        /// <summary>
        /// The start time from when the contract is in effect.
        /// </summary>
        [DataMember]
        public DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
            }
        }
        /// <summary>
        /// The identifier.
        /// </summary>
        [DataMember]
        public int Id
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
        /// Is the contract currently active?
        /// </summary>
        [DataMember]
        public bool IsActive { get; set; } = true;
        /// <summary>
        /// The associated-internet & weather licenses.
        /// </summary>
        [DataMember]
        public FeederInternetWeatherLicenseSelective InternetWeatherLicenseSelective { get; set; }
        /// <summary>
        /// The associated-internet & weather licenses.
        /// </summary>
        [DataMember]
        public List<FeederAssociatedInternetWeatherLicense> ListAssociatedInternetWeatherLicenses { get; set; }
        /// <summary>
        /// The package.
        /// </summary>
        [DataMember]
        public FeederGlimpseSitePackage Package
        {
            get
            {
                return _package;
            }
            set
            {
                _package = value;
            }
        }
        /// <summary>
        /// The current version is the latest version of the object.
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }
        /// <summary>
        /// The capacity of the dictionary. The more accurate the number, the more efficient the dictionary constructor.
        /// </summary>
        public override int DictionaryCapacity
        {
            get
            {
                // This counts the entries that may land in the dictionary. Keep it in step with
                // the keys written.
                return 11;
            }
        }
        /// <summary>
        /// The "primary key" of this class, used to optimize storage & lookup.
        /// NOTE: This may NOT be unique from one object to the next.
        /// </summary>
        public object Key
        {
            get
            {
                // The id is boxed on each call. Several contracts may share an id, so this must
                // not be used as a unique key.
                return _id;
            }
        }

        /// <summary>
        /// A new instance of FeederBusinessContract.
        /// </summary>
        public FeederBusinessLicenseContract()
            : base()
        {
        }
        /// <summary>
        /// A new instance of FeederBusinessContract.
        /// </summary>
        public FeederBusinessLicenseContract(int id)
            : base()
        {
            _id = id;
        }
        /// <summary>
        /// A new instance of FeederBusinessContract.
        /// </summary>
        public FeederBusinessLicenseContract(BusinessLicenseContract data, GlimpseSitePackage package, bool hasHardLimitBeenReached = false)
            : base()
        {
            // Each constructor that takes a BusinessLicenseContract reads data without a null
            // check, so data must not be null.
            _id = data.Id;
            // Only the Active status maps to true. Every other status id, including unknown ones,
            // reads as inactive.
            IsActive = data.StatusTypeId == (int)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableStatusType.Active;
            _startTime = data.StartTime;
            _endTime = data.EndTime;
            _changeDate = data.ChangeDate;
            // The package is always wrapped, even if the source package is null. Whatever
            // FeederGlimpseSitePackage does with null applies here.
            _package = new FeederGlimpseSitePackage(package, hasHardLimitBeenReached);
        }
        /// <summary>
        /// A new instance of FeederBusinessContract.
        /// </summary>
        public FeederBusinessLicenseContract(BusinessLicenseContract data, List<AssociatedInternetWeatherLicense> listAssociatedInternetWeatherLicenses)
            : base()
        {
            _id = data.Id;
            IsActive = data.StatusTypeId == (int)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableStatusType.Active;
            _startTime = data.StartTime;
            _endTime = data.EndTime;
            _changeDate = data.ChangeDate;
            // A null or empty source list leaves ListAssociatedInternetWeatherLicenses null rather
            // than empty. Equality and the monitor output treat the two alike.
            int count = listAssociatedInternetWeatherLicenses?.Count ?? 0;
            if (0 < count)
            {
                // The list is presized to the source count, so the adds never trigger a resize.
                ListAssociatedInternetWeatherLicenses = new List<FeederAssociatedInternetWeatherLicense>(count);
                foreach (AssociatedInternetWeatherLicense associatedInternetWeatherLicense in listAssociatedInternetWeatherLicenses)
                {
                    ListAssociatedInternetWeatherLicenses.Add(new FeederAssociatedInternetWeatherLicense(associatedInternetWeatherLicense));
                }
            }
        }
        /// <summary>
        /// A new instance of FeederBusinessContract.
        /// </summary>
        public FeederBusinessLicenseContract(BusinessLicenseContract data, AssociatedInternetWeatherLicenseSelective internetSonarContractLicense)
            : base()
        {
            _id = data.Id;
            IsActive = data.StatusTypeId == (int)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableStatusType.Active;
            _startTime = data.StartTime;
            _endTime = data.EndTime;
            _changeDate = data.ChangeDate;
            // A null selective license leaves the property null, so Write omits the IWS entry.
            if (internetSonarContractLicense != null)
            {
                InternetWeatherLicenseSelective = new FeederInternetWeatherLicenseSelective(internetSonarContractLicense);
            }
        }
        /// <summary>
        /// Given a version, get the set of parameters that fall under that compatible version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // This returns the subset of parameters valid for the given version, keyed by
            // RandomizeVersionKey.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        /// <summary>
        /// Is the data valid and usable?
        /// </summary>
        public bool IsDataValid()
        {
            // A contract is valid only with a positive id and all three dates set.
            // DateTime.MinValue is the default that Read and Write treat as absent. IsActive and
            // the licenses play no part in validity.
            return 0 < _id && !_startTime.Equals(DateTime.MinValue) && !_endTime.Equals(DateTime.MinValue) && !_changeDate.Equals(DateTime.MinValue);
        }

        /// <summary>
        /// Write the object to the specified JSON writer.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // AddEntry drops a value equal to its given default, so an id of 0 and unset dates are
            // omitted to keep the JSON compact. IsActive is forced because Read defaults it to
            // true; an omitted false would come back as true.
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyId, _id, 0)
                .AddEntryForce(JsonKeyIsActive, IsActive)
                .AddEntry(JsonKeyStartTime, _startTime, default(DateTime))
                .AddEntry(JsonKeyEndTime, _endTime, default(DateTime))
                .AddEntry(JsonKeyChangeDate, _changeDate, default(DateTime))
                .AddEntry(JsonKeyPackage, _package)
                .AddEntry(JsonKeyListAssociatedInternetWeatherLicenses, ListAssociatedInternetWeatherLicenses)
                .AddEntry(JsonKeyInternetWeatherLicenseSelective, InternetWeatherLicenseSelective);
        }
        /// <summary>
        /// Read the object to the specified JSON reader.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // Each default here must match the default used by Write. Otherwise values skipped on
            // write would read back differently.
            JsonDeserializer deserializer = new JsonDeserializer(reader);
            _id = deserializer.GetInt(JsonKeyId, 0);
            // The default is true, matching the property initializer and the forced write in
            // Write.
            IsActive = deserializer.GetBool(JsonKeyIsActive, true);
            _startTime = deserializer.GetDateTime(JsonKeyStartTime, default(DateTime));
            _endTime = deserializer.GetDateTime(JsonKeyEndTime, default(DateTime));
            _changeDate = deserializer.GetDateTime(JsonKeyChangeDate, default(DateTime));
            _package = deserializer.GetObject<FeederGlimpseSitePackage>(JsonKeyPackage, null);
            List<FeederAssociatedInternetWeatherLicense> listAssociatedInternetWeatherLicenses;
            // When the key is absent, the list is whatever the deserializer returns.
            // CountAssociatedInternetWeatherLicenses treats null as zero either way.
            deserializer.GetListWithObjects<FeederAssociatedInternetWeatherLicense>(JsonKeyListAssociatedInternetWeatherLicenses, out listAssociatedInternetWeatherLicenses);
            ListAssociatedInternetWeatherLicenses = listAssociatedInternetWeatherLicenses;
            InternetWeatherLicenseSelective = deserializer.GetObject<FeederInternetWeatherLicenseSelective>(JsonKeyInternetWeatherLicenseSelective, null);
        }
        /// <summary>
        /// Write the object to the specified binary writer.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            // The base data is written before the BSON body. Read must consume it in the same
            // order.
            base.Write(writer);
            // The current version is written with the body, so readers can tell which fields to
            // expect.
            JsonObject.WriteBson(this, writer, true, CurrentVersion);
        }
        /// <summary>
        /// Read the object to the specified binary reader.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // This mirrors Write: the base part first, then the BSON body.
            base.Read(reader);
            JsonObject.ReadBson(this, reader, true);
        }
        /// <summary>
        /// Get the monitor header in pivoted format.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // The column order here must match the Td order in GetMonitorContentPivoted, or the
            // values land under the wrong headers.
            writer.Table().Tr()
                .Th(JsonKeyId).Th("Start-Time (UTC)").Th("End-Time (UTC)").Th("Is-Active?").Th("Change-Date (UTC)")
                .Th("Package").Th("Associated<br/>Internet-Weather<br/>Licenses").Th("Internet-Weather<br/>License-Selective")
                .TrEnd();
            return writer.ToString();
        }
        /// <summary>
        /// Get the monitor content to HTML format.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // Version comes from the base class and is shown only in the non-pivoted view.
            writer.TableKeyValueRecord("Version", Version);
            writer
                .TableKeyValueRecord(JsonKeyId, _id)
                .TableKeyValueRecord("Start-Time (UTC)", _startTime)
                .TableKeyValueRecord("End-Time (UTC)", _endTime)
                .TableKeyValueRecord("Is-Active?", IsActive)
                .TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate))
                ;
            if (_package != null)
            {
                writer.TableKeyValueRecord("Package", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _package));
            }
            // Empty or null lists add no row at all.
            if (0 < CountAssociatedInternetWeatherLicenses)
            {
                writer.TableKeyValueRecord("Associated-Internet-Weather-Licenses", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, ListAssociatedInternetWeatherLicenses));
            }
            if (InternetWeatherLicenseSelective != null)
            {
                writer.TableKeyValueRecord("Internet-Weather-License-Selective", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, InternetWeatherLicenseSelective));
            }
            return writer.ToString();
        }
        /// <summary>
        /// Get the monitor content in pivoted mode to HTML format.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer
                .Tr()
                .Td(_id)
                .Td(_startTime)
                .Td(_endTime)
                .Td(IsActive)
                .Td(_changeDate)
                .Td(_package != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _package) : null)
                .Td(0 < CountAssociatedInternetWeatherLicenses ? MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, ListAssociatedInternetWeatherLicenses) : null)
                .Td(InternetWeatherLicenseSelective != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, InternetWeatherLicenseSelective) : null)
                .TrEnd();
            return writer.ToString();
        }
        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        public bool Equals(FeederBusinessLicenseContract other)
        {
            // The base comparison comes first. Passing null throws from the field access on other
            // after base.Equals.
            return base.Equals(other)
                && _id.Equals(other._id)
                && IsActive.Equals(other.IsActive)
                && _startTime.Equals(other._startTime)
                && _endTime.Equals(other._endTime)
                && _changeDate.Equals(other._changeDate)
                && ObjectUtility.Equals(_package, other._package)
                && CountAssociatedInternetWeatherLicenses.Equals(other.CountAssociatedInternetWeatherLicenses) && (CountAssociatedInternetWeatherLicenses == 0 || ObjectUtility.SafeSequenceEqual(ListAssociatedInternetWeatherLicenses, other.ListAssociatedInternetWeatherLicenses))
                && ObjectUtility.Equals(InternetWeatherLicenseSelective, other.InternetWeatherLicenseSelective);
        }
        /// <summary>
        /// Randomize the contents of the object. This is for testing only.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first because every later step branches on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _startTime = RandomizeUtility.RandomDateTime(parameters, RandomizeStartTime);
            _endTime = RandomizeUtility.RandomDateTime(parameters, RandomizeEndTime);
            // This runs after both times are drawn and before anything reads them. It lets the
            // independently random start and end times form a usable range for IsMatch.
            DateTimeUtility.VerifyDateRange(ref _startTime, ref _endTime);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            bool isInternetSonarLicense = RandomizeUtility.RandomBoolean(parameters, RandomizeIsInternetSonarLicense);
            // An internet-sonar contract never carries a package. Only the non-sonar case gets a
            // random package, so the two kinds stay apart in test data.
            _package = isInternetSonarLicense ? null : RandomizeUtility.RandomizeObject<FeederGlimpseSitePackage>(parameters);
            // Fields added in later versions are gated on the randomized version, so an object
            // built for an older version holds only what that version could serialize.
            byte version = Version;
            // These fields are reset first, so an older version leaves them at their defaults.
            // IsActive defaults to true, the same as the property initializer and the JSON read
            // default.
            InternetWeatherLicenseSelective = null;
            IsActive = true;
            ListAssociatedInternetWeatherLicenses = null;
            // IsActive is only randomized from version 2 on. Version 1 objects always read as
            // active.
            if (1 < version)
            {
                IsActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
                // The associated licenses and the selective license only take part from version 3
                // on.
                if (2 < version)
                {
                    if (isInternetSonarLicense)
                    {
                        List<FeederAssociatedInternetWeatherLicense> listAssociatedInternetWeatherLicenses = null;
                        // Before version 4 at least one associated license is always generated.
                        // From version 4 the count may be zero, drawn from 0, 0, 0, 1, 2, 3, so
                        // zero comes up about half the time.
                        RandomizeUtility.RandomizeList(ref listAssociatedInternetWeatherLicenses, parameters, Math.Max(version < 4 ? 1 : 0, RandomizeUtility.RandomByte(parameters, RandomizeCountAssociatedInternetWeatherLicenses)));
                        ListAssociatedInternetWeatherLicenses = listAssociatedInternetWeatherLicenses;
                        // The selective license is only generated from version 4 on, and only when
                        // the associated list came out empty. A randomized object therefore never
                        // carries both a non-empty list and a selective license.
                        if (4 <= version && CountAssociatedInternetWeatherLicenses == 0)
                        {
                            InternetWeatherLicenseSelective = RandomizeUtility.RandomizeObject<FeederInternetWeatherLicenseSelective>(parameters);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Is the specified DateTime within the range of StartTime to EndTime?
        /// </summary>
        public bool IsMatch(DateTime utcTimestamp)
        {
            // start-time <= utc-timestamp < end-time
            return _startTime <= utcTimestamp && utcTimestamp < _endTime;
        }
    }
}
