/*
 * Represents one sonar device record: its ids, name and alias, group, bit flags, status, dates,
 * machine parameters and labels. Instances are built from a GlimpseSonarDevice entity, copied, or
 * filled at random for tests. The binary Read and Write methods let the base class handle its
 * versioned part and then pass the remaining fields to JsonObject's byte BSON routines. Those
 * routines call back into the dictionary Read and Write methods, which map each field to a fixed
 * byte key. The same fields drive equality, cloning, the HTML monitor view and conversion to
 * GlimpseSonarDeviceData.
 */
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
using MivoRia.Hawk.Common.BackEndDataObjects.DbBulk;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    public class FeederGlimpseSonarDevice : BaseVersionedData, ICloneable, IEquatable<FeederGlimpseSonarDevice>, IIsActive, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary, IKey, ILabelContainer, IMonitorContent, IName, IRandomize
    {
        /// <summary>
        /// Version used by default when Randomize picks a version, and reported by both Version and
        /// CurrentVersion.
        /// </summary>
        public const byte CurrentVersionValue = 5;
        /// <summary>Versions that added parameters (3), labels (4) and the alias (5).</summary>
        private const byte VersionTwo = 2, VersionThree = 3, VersionFour = 4;
        public const string ClassName = "FeederGlimpseSonarDevice";
        public const string RandomizeVersionKey = "FeederGlimpseSonarDevice.Version";
        public const string RandomizeIdKey = "FeederGlimpseSonarDevice.Id";
        public const string RandomizeUserIdKey = "FeederGlimpseSonarDevice.UserId";
        public const string RandomizeDivisionIdKey = "FeederGlimpseSonarDevice.DivisionId";
        public const string RandomizeDeviceNameKey = "FeederGlimpseSonarDevice.DeviceName";
        public const string RandomizeHasAliasKey = "FeederGlimpseSonarDevice.HasAlias";
        public const string RandomizeAliasKey = "FeederGlimpseSonarDevice.Alias";
        public const string RandomizeGlimpseSonarGroupIdKey = "FeederGlimpseSonarDevice.GlimpseSonarGroupId";
        public const string RandomizeDeviceFlagsKey = "FeederGlimpseSonarDevice.DeviceFlags";
        public const string RandomizeIsActiveKey = "FeederGlimpseSonarDevice.IsActive";
        public const string RandomizeLastActivityDateKey = "FeederGlimpseSonarDevice.LastActivityDate";
        public const string RandomizeHasLabelsKey = "FeederGlimpseSonarDevice.HasLabels";
        public const string RandomizeCountLabelsKey = "FeederGlimpseSonarDevice.LabelCount";
        public const string RandomizeChangeDateKey = "FeederGlimpseSonarDevice.ChangeDate";
        public const string RandomizeStatusTypeKey = "FeederGlimpseSonarDevice.StatusType";
        public const string RandomizeCountParametersKey = "FeederGlimpseSonarDevice.CountParameters";
        /// <summary>
        /// Default ranges for Randomize; a caller's parameter dictionary can replace any of them
        /// under the matching key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, int.MaxValue);
        private static readonly RandomizeParameter RandomizeUserId = new RandomizeParameter(RandomizeUserIdKey, 1, long.MaxValue);
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, int.MaxValue);
        private static readonly RandomizeParameter RandomizeDeviceName = new EnglishStringRandomizeParameter(RandomizeDeviceNameKey, 4, 15);
        private static readonly RandomizeParameter RandomizeHasAlias = new BooleanRandomizeParameter(RandomizeHasAliasKey, 50);
        private static readonly RandomizeParameter RandomizeAlias = new EnglishStringRandomizeParameter(RandomizeAliasKey, 4, 15);
        private static readonly RandomizeParameter RandomizeGlimpseSonarGroupId = new RandomizeParameter(RandomizeGlimpseSonarGroupIdKey, 1, int.MaxValue);
        private static readonly RandomizeParameter RandomizeDeviceFlags = new RandomizeParameter(RandomizeDeviceFlagsKey, 0L);
        private static readonly RandomizeParameter RandomizeIsActive = TrueBooleanRandomizeParameter.Instance;
        private static readonly RandomizeParameter RandomizeLastActivityDate = new RandomizeParameter(RandomizeLastActivityDateKey, 0, 100);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
        private static readonly RandomizeParameter RandomizeStatusType = new RandomizeParameter(RandomizeStatusTypeKey, (int)AvailableStatusType.Active, (int)AvailableStatusType.Suspended, (int)AvailableStatusType.InActive);
        private static readonly RandomizeParameter RandomizeCountParameters = new RandomizeParameter(RandomizeCountParametersKey, 0, 0, 1, 2, 3);
        private static readonly RandomizeParameter RandomizeHasLabels = new BooleanRandomizeParameter(RandomizeHasLabelsKey, 50);
        private static readonly RandomizeParameter RandomizeCountLabels = new RandomizeParameter(RandomizeCountLabelsKey, 1, 20);

        /// <summary>
        /// Byte keys of the serialized dictionary; stored data is looked up by these numbers, so an
        /// existing key must keep its number.
        /// </summary>
        private const byte ByteKeyId = 1;
        private const byte ByteKeyUserId = 2;
        private const byte ByteKeyDivisionId = 3;
        private const byte ByteKeyDeviceName = 4;
        private const byte ByteKeySonarGroupId = 5;
        private const byte ByteKeyDeviceFlags = 6;
        private const byte ByteKeyLastActivityDate = 7;
        /// <summary>
        /// Retired key that held the old boolean active flag; Read still falls back to it (as the
        /// literal 8) when key 10 is absent.
        /// </summary>
        private const byte ByteKeyIsActive_deprecated = 8;
        private const byte ByteKeyChangeDate = 9;
        private const byte ByteKeyStatusTypeId = 10;
        private const byte ByteKeyListParameters = 11;
        private const byte ByteKeyListLabels = 12;
        private const byte ByteKeyAlias = 13;

        /// <summary>
        /// Starting capacity passed to the parameter list and lookup dictionary; DictionaryCapacity
        /// adds 2 to it and reports 19.
        /// </summary>
        private const int DefaultCapacity = 17;
        /// <summary>
        /// Upper bound on parameters, passed on to BaseAppParamData.AddParameter.
        /// </summary>
        private const short MaxParameters = 100;
        protected const int MaxLabels = 32;

        private int _id;
        private long _userId;
        private int _divisionId;
        private string _deviceName;
        private string _alias;
        private int _glimpseSonarGroupId;
        private AvailableGlimpseSonarDeviceBitFlags _deviceFlags;
        /// <summary>
        /// New instances start as InActive until a status is read, copied or set.
        /// </summary>
        private AvailableStatusType _statusType = AvailableStatusType.InActive;
        private DateTime _lastActivityDate;
        private DateTime _changeDate;
        private List<FeederApplicationMachineParameter> _listParameters;
        /// <summary>
        /// Lookup kept next to _listParameters by AddParameter; Read, Randomize and the copy
        /// constructor replace the list without touching this dictionary.
        /// </summary>
        private Dictionary<string, FeederApplicationMachineParameter> _dictionaryParameters;
        /// <summary>
        /// Cache filled on the first GetLabelDimensionValue call and returned unchanged by later
        /// calls.
        /// </summary>
        private List<string> _labelDimensionValues;

        /// <summary>
        /// Returns the constant current version, whatever version value the base class holds.
        /// </summary>
        public override byte Version
        {
            get { return CurrentVersion; }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public object Key
        {
            get { return _id; }
        }

        /// <summary>
        /// Composite key built from division, user and group ids; see GetSonarDeviceKey.
        /// </summary>
        public string SonarDeviceKey
        {
            get { return GetSonarDeviceKey(this); }
        }

        public string Name
        {
            get { return _deviceName; }
        }

        /// <summary>
        /// The getter returns true for every status, so callers that need the stored state use
        /// IsActiveActual. The setter maps true to Active and false to InActive, so setting it
        /// replaces a Suspended status as well.
        /// </summary>
        public bool IsActive
        {
            get { return true; }
            set { _statusType = value ? AvailableStatusType.Active : AvailableStatusType.InActive; }
        }


        public bool IsActiveActual
        {
            get { return _statusType == AvailableStatusType.Active; }
        }

        public override int DictionaryCapacity
        {
            get { return DefaultCapacity + 2; }
        }

        [DataMember]
        public string Alias
        {
            get { return _alias; }
            // Passes a limit of 255 with no option flags, so the alias is stored as given, without
            // the lowercasing used for DeviceName.
            set { ConfigParameter.SetMember(ref _alias, value, 255, "Alias", ConfigParameter.SetMemberOptions.None); }
        }

        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public long UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        [DataMember]
        public int DivisionId
        {
            get { return _divisionId; }
            set { _divisionId = value; }
        }


        [DataMember]
        public string DeviceName
        {
            get { return _deviceName; }
            // Passes a limit of 64 and the LowerCase option, so DeviceName may read back different
            // from the assigned string.
            set { ConfigParameter.SetMember(ref _deviceName, value, 64, "DeviceName", ConfigParameter.SetMemberOptions.LowerCase); }
        }

        [DataMember]
        public int GlimpseSonarGroupId
        {
            get { return _glimpseSonarGroupId; }
            set { _glimpseSonarGroupId = value; }
        }

        [DataMember]
        public AvailableGlimpseSonarDeviceBitFlags DeviceFlags
        {
            get { return _deviceFlags; }
            set { _deviceFlags = value; }
        }

        [DataMember]
        public DateTime LastActivityDate
        {
            get { return _lastActivityDate; }
            set { _lastActivityDate = value; }
        }

        [DataMember]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

        [DataMember]
        public AvailableStatusType StatusType
        {
            get { return _statusType; }
            set { _statusType = value; }
        }

        public bool IsNProbeInstalled
        {
            // Bit test on the flags; true whenever the NProbeInstalled bit is set, whatever other
            // bits are set.
            get { return (DeviceFlags & AvailableGlimpseSonarDeviceBitFlags.NProbeInstalled) > 0; }
        }

        public bool IsSuspended
        {
            get { return _statusType == AvailableStatusType.Suspended; }
            // Setting false does not go back to the earlier status but always sets Active; for
            // example an InActive device set to IsSuspended = false becomes Active.
            set { _statusType = value ? AvailableStatusType.Suspended : AvailableStatusType.Active; }
        }

        public bool IsInactive
        {
            get { return _statusType == AvailableStatusType.InActive; }
            // As with IsSuspended, false always means Active, so clearing this flag on a Suspended
            // device also makes it Active.
            set { _statusType = value ? AvailableStatusType.InActive : AvailableStatusType.Active; }
        }

        public short CountParameters
        {
            // Zero when the list is null, so callers need no null check.
            get { return (short)(_listParameters?.Count ?? 0); }
        }

        [DataMember]
        public List<FeederApplicationMachineParameter> ListParameters
        {
            get { return _listParameters; }
            set { _listParameters = value; }
        }

        [DataMember]
        public List<FeederLabel> ListLabels { get; set; }


        /// <summary>
        /// Flattens the Id of every value of every label, in list order. It returns null when there
        /// are no labels, but an empty list when labels exist and none has values. For example,
        /// labels A with values 7 and 9 and B with no values give [7, 9].
        /// </summary>
        public List<long> ListLabelValueIds
        {
            get
            {
                List<long> Ids = default;
                int CountLabels = ListLabels?.Count ?? 0;
                if (CountLabels > 0)
                {
                    Ids = new List<long>();
                    FeederLabel Label;
                    FeederLabelValue LabelValue;
                    int CountValues;
                    for (int LabelIterator = 0; LabelIterator < CountLabels; LabelIterator++)
                    {
                        Label = ListLabels[LabelIterator];
                        CountValues = Label.Values?.Count ?? 0;
                        if (CountValues > 0)
                        {
                            for (int ValueIterator = 0; ValueIterator < CountValues; ValueIterator++)
                            {
                                LabelValue = Label.Values[ValueIterator];
                                Ids.Add(LabelValue.Id);
                            }
                        }
                    }
                }

                return Ids;
            }
        }



        public List<FeederLabel> Labels
        {
            get { return ListLabels; }
        }

        public FeederGlimpseSonarDevice()
        {
        }


        public FeederGlimpseSonarDevice(int id) : this()
        {
            Id = id;
        }

        public FeederGlimpseSonarDevice(byte version) : base(version)
        {
        }

        /// <summary>
        /// Fills the fields from the entity. DeviceName and Alias go through their setters, so the
        /// length limit and lowercasing apply. Parameters and labels are not taken from the entity
        /// and stay null.
        /// </summary>
        public FeederGlimpseSonarDevice(GlimpseSonarDevice glimpseSonarDevice) : this()
        {
            _id = glimpseSonarDevice.Id;
            _userId = glimpseSonarDevice.UserId;
            _divisionId = glimpseSonarDevice.DivisionId;
            DeviceName = glimpseSonarDevice.DeviceName;
            _glimpseSonarGroupId = glimpseSonarDevice.GlimpseSonarGroupId;
            _deviceFlags = (AvailableGlimpseSonarDeviceBitFlags)glimpseSonarDevice.DeviceFlags;
            _statusType = (AvailableStatusType)glimpseSonarDevice.StatusTypeId;
            _lastActivityDate = glimpseSonarDevice.LastActivityDate;
            _changeDate = glimpseSonarDevice.ChangeDate;
            Alias = glimpseSonarDevice.AliasName;
        }

        /// <summary>
        /// Copies every field. The name goes through the DeviceName setter and the alias is copied
        /// directly. The parameter and label lists come from ObjectUtility.Clone. The parameter
        /// lookup dictionary and the label dimension cache are not copied, so both start null in
        /// the new instance.
        /// </summary>
        public FeederGlimpseSonarDevice(FeederGlimpseSonarDevice copyFrom) : base(copyFrom)
        {
            _id = copyFrom._id;
            _userId = copyFrom._userId;
            _divisionId = copyFrom._divisionId;
            DeviceName = copyFrom._deviceName;
            _glimpseSonarGroupId = copyFrom._glimpseSonarGroupId;
            _deviceFlags = copyFrom._deviceFlags;
            _statusType = copyFrom._statusType;
            _lastActivityDate = copyFrom._lastActivityDate;
            _changeDate = copyFrom._changeDate;
            _alias = copyFrom._alias;
            ObjectUtility.Clone(copyFrom.ListParameters, out _listParameters);
            ObjectUtility.Clone(copyFrom.ListLabels, out List<FeederLabel> NewListFeederLabels);
            ListLabels = NewListFeederLabels;
        }

        /// <summary>
        /// Passes this type's current version and version key to RandomizeUtility, which builds the
        /// parameter set for the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Division, user and group ids alone form the key, so two devices that differ only in id,
        /// name or alias share the same key.
        /// </summary>
        public static string GetSonarDeviceKey(FeederGlimpseSonarDevice device)
        {
            return GlimpseSonarDeviceData.GetSonarDeviceKey(device._divisionId, device._userId, device._glimpseSonarGroupId);
        }

        /// <summary>
        /// The base header must be read first so the stream is positioned at the byte dictionary,
        /// matching the order used by Write.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadByteBson(this, reader, true);
        }

        /// <summary>
        /// Same order as Read: base data first, then the byte dictionary through JsonObject.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            JsonObject.WriteByteBson(this, writer, true, 4);
        }

        /// <summary>
        /// Keys missing from the dictionary fall back to the deserializer defaults, with an
        /// explicit 0 for id and flags. Name and alias go through their setters, so stored values
        /// are lowercased or limited again. Status comes from key 10 when present. Otherwise the
        /// retired boolean at key 8 is used: true gives Active and false gives InActive, so data in
        /// that older form never yields Suspended.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            JsonByteDeserializer Deserializer = new JsonByteDeserializer(reader);
            ListLabels = null;

            _id = Deserializer.GetInt(ByteKeyId, 0);
            _userId = Deserializer.GetLong(ByteKeyUserId);
            _divisionId = Deserializer.GetInt(ByteKeyDivisionId);
            DeviceName = Deserializer.GetString(ByteKeyDeviceName);
            Alias = Deserializer.GetString(ByteKeyAlias);
            _glimpseSonarGroupId = Deserializer.GetInt(ByteKeySonarGroupId);
            _deviceFlags = (AvailableGlimpseSonarDeviceBitFlags)Deserializer.GetInt(ByteKeyDeviceFlags, 0);
            _lastActivityDate = Deserializer.GetDateTime(ByteKeyLastActivityDate);
            _changeDate = Deserializer.GetDateTime(ByteKeyChangeDate);
            Deserializer.GetListWithObjects(ByteKeyListParameters, out _listParameters);
            Deserializer.GetListWithObjects(ByteKeyListLabels, out List<FeederLabel> NewListFeederLabels);
            ListLabels = NewListFeederLabels;
            if (reader.ContainsKey(ByteKeyStatusTypeId))
            {
                _statusType = (AvailableStatusType)Deserializer.GetByte(ByteKeyStatusTypeId);
            }
            else
            {
                _statusType = Deserializer.GetBool(8) ? AvailableStatusType.Active : AvailableStatusType.InActive;
            }
        }

        /// <summary>
        /// Writes each field under its byte key. Status uses AddEntryForce, which keeps key 10
        /// among the written entries so that Read takes the status branch rather than falling back
        /// to key 8.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            JsonSerializationByteBuilder Serializer = new JsonSerializationByteBuilder(writer);
            Serializer.AddEntry(ByteKeyId, _id)
                .AddEntry(ByteKeyUserId, _userId)
                .AddEntry(ByteKeyDivisionId, _divisionId)
                .AddEntry(ByteKeyDeviceName, _deviceName)
                .AddEntry(ByteKeySonarGroupId, _glimpseSonarGroupId)
                .AddEntry(ByteKeyDeviceFlags, (int)_deviceFlags)
                .AddEntry(ByteKeyLastActivityDate, _lastActivityDate)
                .AddEntry(ByteKeyChangeDate, _changeDate)
                .AddEntryForce(ByteKeyStatusTypeId, (byte)_statusType)
                .AddEntry(ByteKeyListParameters, _listParameters)
                .AddEntry(ByteKeyListLabels, ListLabels)
                .AddEntry(ByteKeyAlias, _alias);
        }


        /// <summary>
        /// Chooses a version first; fields added in later versions are filled only when that
        /// version is high enough. Above 2 it fills parameters, above 3 it may add labels, and
        /// above 4 it may add an alias. For example, version 4 gets parameters and possibly labels
        /// but keeps a null alias. Alias and labels are cleared up front so values from an earlier
        /// state do not survive into a lower version.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            byte DesiredVersion = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Sets the version through the base property, while the Version getter on this class
            // still returns the constant.
            Version = DesiredVersion;
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _userId = RandomizeUtility.RandomLong(parameters, RandomizeUserId);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            DeviceName = RandomizeUtility.RandomString(parameters, RandomizeDeviceName);
            _glimpseSonarGroupId = RandomizeUtility.RandomInt(parameters, RandomizeGlimpseSonarGroupId);
            _deviceFlags = (AvailableGlimpseSonarDeviceBitFlags)RandomizeUtility.RandomLong(parameters, RandomizeDeviceFlags);
            _statusType = (AvailableStatusType)RandomizeUtility.RandomByte(parameters, RandomizeStatusType);
            _lastActivityDate = RandomizeUtility.RandomDateTime(parameters, RandomizeLastActivityDate);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            Alias = null;
            ListLabels = null;
            if (DesiredVersion > VersionTwo)
            {
                // The parameter count is drawn from the caller's settings or the default list, and
                // the list is filled to that length by RandomizeUtility.
                RandomizeUtility.RandomizeList(ref _listParameters, RandomizeUtility.RandomByte(parameters, RandomizeCountParameters));
                if (DesiredVersion > VersionThree)
                {
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasLabels))
                    {
                        int TotalLabels = RandomizeUtility.RandomInt(parameters, RandomizeCountLabels);
                        // Each label randomizes itself from the same parameter dictionary, so
                        // label keys in it also shape these labels.
                        if (TotalLabels > 0)
                        {
                            ListLabels = new List<FeederLabel>();
                            FeederLabel Label;
                            for (int LabelId = 0; LabelId < TotalLabels; LabelId++)
                            {
                                Label = new FeederLabel();
                                Label.Randomize(parameters);
                                ListLabels.Add(Label);
                            }
                        }
                    }

                    if ((DesiredVersion > VersionFour) && RandomizeUtility.RandomBoolean(parameters, RandomizeHasAlias))
                    {
                        Alias = RandomizeUtility.RandomString(parameters, RandomizeAlias);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an HTML key/value table for the monitor. Division and group ids are rendered as
        /// monitor anchors, and the flags are shown as their bit-flag names. The alias row appears
        /// only when the alias is non-empty. Parameters show as "&amp;nbsp;" when the list is null.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter Writer = new HtmlWriter()
                .TableKeyValueRecord("Version", Version)
                .TableKeyValueRecord("ID", _id)
                .TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor((IMonitorQuery)FeederDivisionJob.Instance ?? ReportFeederDivisionJob.Instance, _divisionId))
                .TableKeyValueRecord("User-ID", _userId)
                .TableKeyValueRecord("Device-Name", _deviceName)
                ;
            if (!string.IsNullOrEmpty(_alias))
            {
                Writer.TableKeyValueRecord("Alias", _alias);
            }

            Writer.TableKeyValueRecord("Glimpse-Sonar-Group-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarGroupJob.Instance, _glimpseSonarGroupId))
                .TableKeyValueRecord("Device-Flags", EnumerationUtility.GetBitFlagsString<AvailableGlimpseSonarDeviceBitFlags>((long)_deviceFlags))
                .TableKeyValueRecord("Parameters", _listParameters != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listParameters) : "&nbsp;")
                .TableKeyValueRecord("Status-Type", _statusType)
                .TableKeyValueRecord("Last-Activity-Date (UTC)", _lastActivityDate.GetString())
                .TableKeyValueRecord("Change-Date (UTC)", _changeDate.GetString())
                .TableKeyValueRecord("Labels", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(MonitorFormat.String, ListLabels));

            return Writer.ToString();
        }

        /// <summary>
        /// Goes through the copy constructor, so the clone's lists come from ObjectUtility.Clone as
        /// well.
        /// </summary>
        public object Clone()
        {
            return new FeederGlimpseSonarDevice(this);
        }

        /// <summary>
        /// The same reference is equal at once. Otherwise the base data, every scalar field and
        /// both lists must match, with the lists compared through ObjectUtility.Equals. The
        /// parameter lookup dictionary and the label cache are not compared.
        /// </summary>
        public bool Equals(FeederGlimpseSonarDevice other)
        {
            bool Result = (ReferenceEquals(this, other))
                || (
                base.Equals(other)
                && _id == other._id
                && _userId == other._userId
                && _divisionId == other._divisionId
                && _deviceName == other._deviceName
                && _alias == other._alias
                && _glimpseSonarGroupId == other._glimpseSonarGroupId
                && _deviceFlags == other._deviceFlags
                && _statusType == other._statusType
                && _lastActivityDate == other._lastActivityDate
                && _changeDate == other._changeDate
                && ObjectUtility.Equals(ListLabels, other.ListLabels)
                && ObjectUtility.Equals(_listParameters, other._listParameters)
                );
            return Result;
        }




        /// <summary>
        /// Carries over division, user, flags, name, group and the two dates only. Id, alias,
        /// status, parameters and labels are not set on the result.
        /// </summary>
        public GlimpseSonarDeviceData AsGlimpseSonarDeviceData()
        {
            return new GlimpseSonarDeviceData()
            {
                DivisionId = _divisionId,
                UserId = _userId,
                DeviceFlags = (int)_deviceFlags,
                DeviceName = _deviceName,
                GlimpseSonarGroupId = _glimpseSonarGroupId,
                LastActivityDate = _lastActivityDate,
                ChangeDate = _changeDate,
            };

        }



        /// <summary>
        /// Gives both the list and its lookup dictionary by reference, so the helper can create
        /// them on first use and keep them in step. The limits passed are 17 for capacity and 100
        /// for the maximum count, and the helper's result is returned unchanged.
        /// </summary>
        public bool AddParameter(FeederApplicationMachineParameter parameter)
        {
            return BaseAppParamData.AddParameter(parameter, ref _listParameters, ref _dictionaryParameters, DefaultCapacity, MaxParameters);
        }

        /// <summary>
        /// Creates the list on first use. A label is added only while the list holds at most
        /// MaxLabels entries, and otherwise it is dropped without error. With 32 labels the check
        /// still passes and a 33rd is added; once 33 are held, further labels are ignored.
        /// </summary>
        public void AddLabel(FeederLabel label)
        {
            if (ListLabels == null)
            {
                ListLabels = new List<FeederLabel>();
            }

            if (ListLabels.Count <= MaxLabels)
            {
                ListLabels.Add(label);
            }
        }

        /// <summary>
        /// Computed from ListLabels by FeederLabel on the first call and kept in
        /// _labelDimensionValues. Later calls return that same list even if ListLabels has been
        /// replaced since.
        /// </summary>
        public List<string> GetLabelDimensionValue()
        {
            if (_labelDimensionValues == null)
            {
                _labelDimensionValues = FeederLabel.GetLabelDimensionValue(ListLabels);
            }

            return _labelDimensionValues;
        }
    }
}
