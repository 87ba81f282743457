/*
 * Holds one feeder application check: the object it watches, its trigger threshold and operator,
 * its history and observation windows, two bit-flag sets and its notification email list.
 * Instances come from an entity row, a copy, the default or id constructors, a binary stream, or
 * Randomize for test data. The boolean Do* properties read and write bits of the two flag fields
 * through the private HasFlag and SetFlag helpers. The Email setter keeps the split ArrayEmails
 * list in step with the raw string. Version 2 adds the notification flags to the binary layout;
 * older records, and randomized version 1 instances, default them to Email.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Monitor;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Only members marked [DataMember] join the data contract, so ChangeDate, ArrayEmails,
    /// IsActive and the Do* flag views stay out of it. The binary Write and Read pair, by contrast,
    /// carries every backing field except the derived email array.
    /// </summary>
    [DataContract]
    [Serializable]
    public class FeederApplicationCheck : BaseVersionedData, ICloneable, IEquatable<FeederApplicationCheck>, IKey, IName, IRandomize, IMonitorHeaderContentFooterPivoted, IBinaryReaderWriter
    {
        /// <summary>
        /// Prefixes every randomize key, giving keys such as "FeederApplicationCheck.Email".
        /// </summary>
        private const string ClassName = "FeederApplicationCheck";

        /// <summary>
        ///     Data Contract version number.
        ///     Version 1 was never used. There was no CurrentVersionValue or IO Version for Version 1. The IO Version was started
        ///     at version 2.
        ///     Version 2 Added ApplicationCheckNotificationFlags
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>
        /// Each key names one default RandomizeParameter below. Randomize passes the caller's
        /// parameters dictionary together with that default to RandomizeUtility. The Email, Message
        /// and Name keys are also handed to ConfigParameter.SetMember by the matching setters.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeApplicationCheckFlagsKey = ClassName + ".ApplicationCheckFlags";
        public const string RandomizeApplicationCheckNotificationFlagsKey = ClassName + ".ApplicationCheckNotificationFlags";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeCheckTriggerFrequencyMinutesKey = ClassName + ".CheckTriggerFrequencyMinutes";
        public const string RandomizeDataTypeKey = ClassName + ".DataType";
        public const string RandomizeEmailKey = ClassName + ".Email";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        public const string RandomizeMaxHistoryMinutesKey = ClassName + ".MaxHistoryMinutes";
        public const string RandomizeMaxObservationsKey = ClassName + ".MaxObservations";
        public const string RandomizeMinObservationsKey = ClassName + ".MinObservations";
        public const string RandomizeMessageKey = ClassName + ".Message";
        public const string RandomizeHasMessageKey = ClassName + ".HasMessage";
        public const string RandomizeNameKey = ClassName + ".Name";
        public const string RandomizeObjectIdKey = ClassName + ".ObjectId";
        public const string RandomizeObjectTypeIdKey = ClassName + ".ObjectTypeId";
        public const string RandomizePartitionTypeBitFlagsKey = ClassName + ".PartitionTypeBitFlags";
        public const string RandomizeReminderFrequencyMinutesKey = ClassName + ".ReminderFrequencyMinutes";
        public const string RandomizeThresholdKey = ClassName + ".Threshold";
        public const string RandomizeTriggerOperatorTypeIdKey = ClassName + ".TriggerOperatorTypeId";

        /// <summary>
        /// The version default is CurrentVersionValue, so randomized instances normally take the
        /// version 2 layout.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// The upper bound is twice the largest enum value minus one. If that largest value were a
        /// power of two such as 8, the bound would be 15, covering every combination of the bits 1,
        /// 2, 4 and 8.
        /// </summary>
        private static readonly RandomizeParameter RandomizeApplicationCheckFlags =
            new RandomizeParameter(RandomizeApplicationCheckFlagsKey, 0,
                2 * (int) Enum.GetValues(typeof(AvailableApplicationCheck)).Cast<AvailableApplicationCheck>().Max() - 1);

        private static readonly RandomizeParameter RandomizeApplicationCheckNotificationFlags =
            new RandomizeParameter(RandomizeApplicationCheckNotificationFlagsKey, 0,
                2 * (int) Enum.GetValues(typeof(AvailableApplicationCheck)).Cast<AvailableApplicationCheck>().Max() - 1);

        private static readonly RandomizeParameter RandomizeChangeDate =
            new RandomizeParameter(RandomizeChangeDateKey, 0, 100);

        /// <summary>
        ///     Int value between 1-10 inclusively
        /// </summary>
        private static readonly RandomizeParameter RandomizeCheckTriggerFrequencyMinutes =
            new RandomizeParameter(RandomizeCheckTriggerFrequencyMinutesKey, 1, 10);

        /// <summary>
        /// The data type is picked from this explicit list of values rather than from a range.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDataType =
            new RandomizeParameter(RandomizeDataTypeKey, new long[] { 1, 21 });

        /// <summary>
        /// The random string then goes through the Email setter, which trims it and splits it on
        /// commas.
        /// </summary>
        private static readonly RandomizeParameter RandomizeEmail =
            new EnglishStringRandomizeParameter(RandomizeEmailKey, 1, 10);

        private static readonly RandomizeParameter RandomizeId =
            new RandomizeParameter(RandomizeIdKey, 1, 100);

        /// <summary>
        /// Four of the five list entries are 1. If entries are picked evenly, about four in five
        /// random checks come out active.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsActive =
            new RandomizeParameter(RandomizeIsActiveKey, new long[] { 1, 1, 1, 1, 0 });

        /// <summary>
        ///     Int value between 1-10 inclusively
        /// </summary>
        private static readonly RandomizeParameter RandomizeMaxHistoryMinutes =
            new RandomizeParameter(RandomizeMaxHistoryMinutesKey, 1, 10);

        /// <summary>
        /// Allows 0, while the maximum history parameter starts at 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMinHistoryMinutes =
            new RandomizeParameter(RandomizeMaxHistoryMinutesKey, 0, 10);

        /// <summary>
        ///     Int value between 1-10 inclusively
        /// </summary>
        private static readonly RandomizeParameter RandomizeMaxObservations =
            new RandomizeParameter(RandomizeMaxObservationsKey, 1, 10);

        /// <summary>
        /// Allows 0, while the maximum observations parameter starts at 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMinObservations =
            new RandomizeParameter(RandomizeMinObservationsKey, 0, 10);

        private static readonly RandomizeParameter RandomizeMessage =
            new EnglishStringRandomizeParameter(RandomizeMessageKey, 1, 10);

        private static readonly RandomizeParameter RandomizeName =
            new EnglishStringRandomizeParameter(RandomizeNameKey, 1, 10);

        /// <summary>
        ///     Int value between 1-10 inclusively
        /// </summary>
        private static readonly RandomizeParameter RandomizeObjectId =
            new RandomizeParameter(RandomizeObjectIdKey, 1, 10);

        /// <summary>
        /// Limited to Agent, Monitor and System, the three object types that GetObjectTypeKey and
        /// GetMonitorContentObjectId handle.
        /// </summary>
        private static readonly RandomizeParameter RandomizeObjectTypeId =
            new RandomizeParameter(RandomizeObjectTypeIdKey,
            new long[]
                        {
                Convert.ToInt64(AvailableObjectType.Agent), Convert.ToInt64(AvailableObjectType.Monitor),
                Convert.ToInt64(AvailableObjectType.System)
            });

        /// <summary>
        /// Covers 0 through 3. A value of 0 means no partition bit is set, which both
        /// IsGlimpsePartition and IsSyntheticPartition count as a match.
        /// </summary>
        private static readonly RandomizeParameter RandomizePartitionTypeBitFlags =
            new RandomizeParameter(RandomizePartitionTypeBitFlagsKey, 0, 3);

        /// <summary>
        ///     Int value between 1-10 inclusively
        /// </summary>
        private static readonly RandomizeParameter RandomizeReminderFrequencyMinutes =
            new RandomizeParameter(RandomizeReminderFrequencyMinutesKey, 1, 10);

        /// <summary>
        ///     Int value between 1-10 inclusively
        /// </summary>
        private static readonly RandomizeParameter RandomizeThreshold = new RandomizeParameter(RandomizeThresholdKey, 1, 10);

        private static readonly RandomizeParameter RandomizeTriggerOperatorTypeId =
            new RandomizeParameter(RandomizeTriggerOperatorTypeIdKey,
            new long[]
                        {
                Convert.ToInt64(AvailableOperatorType.Between), Convert.ToInt64(AvailableOperatorType.Equal),
                Convert.ToInt64(AvailableOperatorType.GreaterThan), Convert.ToInt64(AvailableOperatorType.LessThan)
            });

        /// <summary>
        /// Write and Read serialize these fields in a fixed order, and Equals compares each of them
        /// except _arrayEmails.
        /// </summary>
        private AvailableObjectType _objectTypeId;
        private bool _isActive;
        private AvailableOperatorType _triggerOperatorTypeId;
        private DateTime _changeDate;
        private float _threshold;
        private AvailableApplicationCheck _applicationCheckFlags;
        /// <summary>
        /// Instances from the parameterless and id constructors therefore start with email
        /// notification switched on.
        /// </summary>
        private AvailableApplicationCheckNotification _applicationCheckNotificationFlags = AvailableApplicationCheckNotification.Email;
        private AvailablePartitionTestReportMetricDataType _dataType;
        private int _checkTriggerFrequencyMinutes;
        private int _id;
        private int _minHistoryMinutes;
        private int _maxHistoryMinutes;
        private int _maxObservations;
        private int _minObservations;
        private int _reminderFrequencyMinutes;
        private long _objectId;
        private byte _partitionTypeBitFlags;
        private string _email;
        private string _message;
        private string _name;
        /// <summary>
        /// A derived cache of _email, rebuilt only by the Email setter and shared by reference in
        /// the copy constructor. Assigning _email directly would leave this array stale.
        /// </summary>
        private string[] _arrayEmails;

        [DataMember]
        public AvailableApplicationCheck ApplicationCheckFlags
        {
            get => _applicationCheckFlags;
            set => _applicationCheckFlags = value;
        }

        [DataMember]
        public AvailableApplicationCheckNotification ApplicationCheckNotificationFlags
        {
            get => _applicationCheckNotificationFlags;
            set => _applicationCheckNotificationFlags = value;
        }

        /// <summary>
        /// Stays null on instances from the parameterless or id constructors until Email is first
        /// assigned.
        /// </summary>
        public string[] ArrayEmails => _arrayEmails;

        public DateTime ChangeDate
        {
            get => _changeDate;
            set => _changeDate = value;
        }

        /// <summary>
        ///     How often this check will check the conditions. This value must
        ///         * Be greater or equal to the Server Configuation Min Feeder Check Minutes
        ///         * Be less than or equal to (Max Observations - 1) / Min Observations
        ///         * Be less than or equal to (Max History Minutes - Min History Minutes
        /// </summary>
        [DataMember]
        public int CheckTriggerFrequencyMinutes
        {
            get => _checkTriggerFrequencyMinutes;
            set => _checkTriggerFrequencyMinutes = value;
        }

        /// <summary>
        ///     The Data Type to use for this monitor when the check type requires a PartitionTest.
        /// </summary>
        [DataMember]
        public AvailablePartitionTestReportMetricDataType DataType
        {
            get => _dataType;
            set => _dataType = value;
        }

        /// <summary>
        /// Stored inverted as the DoNotCheckOnNoData bit, so a cleared flag set (0) reads as true.
        /// </summary>
        public bool DoCheckOnNoData
        {
            get => !HasFlag(AvailableApplicationCheck.DoNotCheckOnNoData);
            set => SetFlag(AvailableApplicationCheck.DoNotCheckOnNoData, !value);
        }

        /// <summary>
        /// Maps to one bit of the notification flags, leaving the other bits unchanged.
        /// </summary>
        public bool DoNotificationApi
        {
            get => HasFlag(AvailableApplicationCheckNotification.HawkMonitorNotificationApi);
            set => SetFlag(AvailableApplicationCheckNotification.HawkMonitorNotificationApi, value);
        }

        /// <summary>
        /// Reads true by default, because the field initializer sets the Email bit.
        /// </summary>
        public bool DoNotificationEmail
        {
            get => HasFlag(AvailableApplicationCheckNotification.Email);
            set => SetFlag(AvailableApplicationCheckNotification.Email, value);
        }

        /// <summary>
        /// Stored directly, unlike the inverted No-Data and Wait-For-Improvement views, so a
        /// cleared flag set reads as false.
        /// </summary>
        public bool DoObservationAggregation
        {
            get => HasFlag(AvailableApplicationCheck.DoObservationAggregation);
            set => SetFlag(AvailableApplicationCheck.DoObservationAggregation, value);
        }

        /// <summary>
        /// Stored inverted as the DoNotWaitForImprovement bit, so zero flags mean wait for
        /// improvement.
        /// </summary>
        public bool DoWaitForImprovement
        {
            get => !HasFlag(AvailableApplicationCheck.DoNotWaitForImprovement);
            set => SetFlag(AvailableApplicationCheck.DoNotWaitForImprovement, !value);
        }

        [DataMember]
        public string Email
        {
            get => _email;
            set
            {
                // Null and empty input both store an empty string and an empty array. They skip
                // SetMember entirely, which means the 255 limit never sees them.
                if (string.IsNullOrEmpty(value))
                {
                    _email = String.Empty;
                    _arrayEmails = new string[] { };
                    return;
                }

                // The split below runs on the stored _email, so the array reflects whatever
                // SetMember kept.
                ConfigParameter.SetMember(ref _email, value, 255, RandomizeEmailKey);
                // Entries split on commas and then trimmed: "a@x, b@y" gives ["a@x", "b@y"]. Empty
                // entries are kept, so "a,,b" gives ["a", "", "b"].
                _arrayEmails = _email.Split(',').Select((email) => { return email.Trim(); }).ToArray();
            }
        }

        /// <summary>
        ///     A unique ID to set this Check so Feeder knows which Table Row to UPDATE when updating this Check.
        /// </summary>
        [DataMember]
        public int Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// A zero bit field counts as every partition type, so a check with no partition bits set
        /// is both a Glimpse and a Synthetic partition check.
        /// </summary>
        public bool IsGlimpsePartition => 0 == _partitionTypeBitFlags || (_partitionTypeBitFlags & (int)AvailablePartitionType.Glimpse) > 0;

        /// <summary>
        /// Uses the same zero-means-all rule as IsGlimpsePartition.
        /// </summary>
        public bool IsSyntheticPartition => 0 == _partitionTypeBitFlags || (_partitionTypeBitFlags & (int)AvailablePartitionType.Synthentic) > 0;

        /// <summary>
        ///     The maximum amount of history time Minutes Feeder should work on when doing Aggregations. I.e. Minutes Feeder
        ///     currently spans before and ends now to check if this ApplicationCheck should be triggered.
        /// </summary>
        [DataMember]
        public int MaxHistoryMinutes
        {
            get => _maxHistoryMinutes;
            set => _maxHistoryMinutes = value;
        }

        [DataMember]
        public int MaxObservations
        {
            get => _maxObservations;
            set => _maxObservations = value;
        }

        [DataMember]
        public string Message
        {
            get => _message;
            // Unlike Email and Name, null is not turned into an empty string here; it goes
            // straight to SetMember with the 2048 limit.
            set => ConfigParameter.SetMember(ref _message, value, 2048, RandomizeMessageKey);
        }

        /// <summary>
        ///     The minimum amount of history time Minutes Feeder should work on when doing Aggregations. I.e. Minutes Feeder
        ///     currently spans before and ends now to check if this ApplicationCheck should be triggered.
        /// </summary>
        [DataMember]
        public int MinHistoryMinutes
        {
            get => _minHistoryMinutes;
            set => _minHistoryMinutes = value;
        }

        [DataMember]
        public int MinObservations
        {
            get => _minObservations;
            set => _minObservations = value;
        }

        [DataMember]
        public string Name
        {
            get => _name;
            set
            {
                // Only null is turned into an empty string. An empty string still goes through
                // SetMember with the 255 limit.
                if (value == null)
                {
                    _name = string.Empty;
                    return;
                }
                ConfigParameter.SetMember(ref _name, value, 255, RandomizeNameKey);
            }
        }

        [DataMember]
        public long ObjectId
        {
            get => _objectId;
            set => _objectId = value;
        }

        [DataMember]
        public AvailableObjectType ObjectTypeId
        {
            get => _objectTypeId;
            set => _objectTypeId = value;
        }

        /// <summary>
        /// Built from the current name, object type, object id and partition bits, so changing any
        /// of these changes the key.
        /// </summary>
        public string ObjectTypeKey => GetObjectTypeKey(_name, _objectTypeId, _objectId, _partitionTypeBitFlags);

        [DataMember]
        public byte PartitionTypeBitFlags
        {
            get => _partitionTypeBitFlags;
            set => _partitionTypeBitFlags = value;
        }

        /// <summary>
        ///     How often to send message if in an alert state. This value must be greater than or equal to
        ///     ConfigParameter.ServerFeederCheckMinutesKey and a multiple of ConfigParameter.ServerFeederCheckMinutesKey
        /// </summary>
        [DataMember]
        public int ReminderFrequencyMinutes
        {
            get => _reminderFrequencyMinutes;
            set => _reminderFrequencyMinutes = value;
        }

        [DataMember]
        public float Threshold
        {
            get => _threshold;
            set => _threshold = value;
        }

        [DataMember]
        public AvailableOperatorType TriggerOperatorTypeId
        {
            get => _triggerOperatorTypeId;
            set => _triggerOperatorTypeId = value;
        }

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Left out of the data contract, but still written and read by the binary methods and
        /// compared by Equals.
        /// </summary>
        [IgnoreDataMember]
        public bool IsActive
        {
            get => _isActive;
            set => _isActive = value;
        }

        /// <summary>
        /// Boxes _id, so two checks with equal ids give equal keys.
        /// </summary>
        public object Key => _id;

        public FeederApplicationCheck()
        {
        }

        /// <summary>
        /// Sets only the id; everything else keeps its default, with notification flags set to
        /// Email and ArrayEmails null.
        /// </summary>
        public FeederApplicationCheck(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Email, Message and Name go through their setters, so the email array is built and the
        /// length limits are applied. Every other field is copied or cast as is, and enum casts
        /// accept undefined numeric values without checking.
        /// </summary>
        public FeederApplicationCheck(MivoRia.Hawk.Common.DataObjectsEF.ApplicationCheck data)
        {
            _applicationCheckNotificationFlags = AvailableApplicationCheckNotification.Email;
            _applicationCheckFlags = (AvailableApplicationCheck) data.ApplicationCheckFlags;
            _applicationCheckNotificationFlags = (AvailableApplicationCheckNotification) data.ApplicationCheckNotificationFlags;
            _changeDate = data.ChangeDate;
            _checkTriggerFrequencyMinutes = data.CheckTriggerFrequencyMinutes;
            _dataType = (AvailablePartitionTestReportMetricDataType) data.DataTypeId;
            Email = data.Email;
            _id = data.Id;
            // Only the Active status counts as active; any other status id gives false.
            _isActive = data.StatusTypeId == (byte)AvailableStatusType.Active;
            _maxHistoryMinutes = data.MaxHistoryMinutes;
            _minHistoryMinutes = data.MinHistoryMinutes;
            _maxObservations = data.MaxObservations;
            _minObservations = data.MinObservations;
            Message = data.Message;
            Name = data.Name;
            _objectId = data.ObjectId;
            _objectTypeId = (AvailableObjectType) data.ObjectTypeId;
            // A null partition value becomes 0, which the partition properties treat as all
            // partition types.
            _partitionTypeBitFlags = (byte) data.PartitionTypeBitFlags.GetValueOrDefault();
            _reminderFrequencyMinutes = data.ReminderFrequencyMinutes;
            _threshold = data.Threshold;
            _triggerOperatorTypeId = (AvailableOperatorType) data.TriggerOperatorTypeId;
        }

        /// <summary>
        /// Copies the version, then field by field without running this class's setters.
        /// </summary>
        public FeederApplicationCheck(FeederApplicationCheck copyFrom)
        {
            Version = copyFrom.Version;
            _applicationCheckFlags = copyFrom._applicationCheckFlags;
            _applicationCheckNotificationFlags = copyFrom._applicationCheckNotificationFlags;
            _changeDate = copyFrom._changeDate;
            _checkTriggerFrequencyMinutes = copyFrom._checkTriggerFrequencyMinutes;
            _dataType = copyFrom._dataType;
            _email = copyFrom._email;
            // Copies the array reference, so both instances share one array until either one's
            // Email is set again.
            _arrayEmails = copyFrom._arrayEmails;
            _id = copyFrom._id;
            _isActive = copyFrom._isActive;
            _maxHistoryMinutes = copyFrom._maxHistoryMinutes;
            _minHistoryMinutes = copyFrom._minHistoryMinutes;
            _maxObservations = copyFrom._maxObservations;
            _minObservations = copyFrom._minObservations;
            _message = copyFrom._message;
            _name = copyFrom._name;
            _objectId = copyFrom._objectId;
            _objectTypeId = copyFrom._objectTypeId;
            _partitionTypeBitFlags = copyFrom._partitionTypeBitFlags;
            _reminderFrequencyMinutes = copyFrom._reminderFrequencyMinutes;
            _threshold = copyFrom._threshold;
            _triggerOperatorTypeId = copyFrom._triggerOperatorTypeId;
        }

        /// <summary>
        /// Passes this class's current version and version key on to RandomizeUtility.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// The key format depends on the object type. With object type byte value t: an Agent check
        /// named "Cpu" gives "Cpu-t-0" whatever its objectId. A System check with objectId 5 and
        /// partition flags 3 gives "Cpu-t-5-3". Any other type with objectId 5 gives "Cpu-t-5", so
        /// only System keys tell partitions apart.
        /// </summary>
        public static string GetObjectTypeKey(string checkName, AvailableObjectType objectType, long objectId = 0,
            byte partitionTypeFlags = 0)
        {
            switch (objectType)
            {
                case AvailableObjectType.Agent:
                    return String.Format("{0}-{1}-0", checkName, (byte) objectType);

                case AvailableObjectType.System:
                    return String.Format("{0}-{1}-{2}-{3}", checkName, (byte) objectType, objectId, partitionTypeFlags);

                default:
                    return String.Format("{0}-{1}-{2}", checkName, (byte) objectType, objectId);
            }

        }

        #region ICloneable Implementation

        /// <summary>
        /// A shallow clone through the copy constructor, so the ArrayEmails array is shared between
        /// original and clone.
        /// </summary>
        public object Clone()
        {
            return new FeederApplicationCheck(this);
        }

        #endregion

        #region IBinaryReaderWriter Implementation

        /// <summary>
        /// The field order and widths here must match Read exactly, field for field. Both flag
        /// fields are cast to ushort, so only their low 16 bits are stored. Data type, object type
        /// and operator are stored as single bytes. Message uses WriteVarString2, while Email and
        /// Name use WriteVarString1.
        /// </summary>
        public override void Write(BinaryWriter w)
        {
            base.Write(w);
            // Captured after base.Write; this value decides whether the version 2 field is
            // written.
            var version = Version;
            w.Write((ushort) _applicationCheckFlags);
            BinaryFileUtility.WriteDateTime(w, _changeDate);
            w.Write(_checkTriggerFrequencyMinutes);
            w.Write((byte) _dataType);
            BinaryFileUtility.WriteVarString1(w, _email);
            w.Write(_id);
            w.Write(_isActive);
            w.Write(_maxHistoryMinutes);
            w.Write(_minHistoryMinutes);
            w.Write(_maxObservations);
            w.Write(_minObservations);
            BinaryFileUtility.WriteVarString2(w, _message);
            BinaryFileUtility.WriteVarString1(w, _name);
            w.Write(_objectId);
            w.Write((byte) _objectTypeId);
            w.Write(_partitionTypeBitFlags);
            w.Write(_reminderFrequencyMinutes);
            w.Write(_threshold);
            w.Write((byte) _triggerOperatorTypeId);

            // A version 1 stream ends without the notification flags, and Read then falls back to
            // Email.
            if (version >= 2)
            {
                w.Write((ushort)_applicationCheckNotificationFlags);
            }
            // The end-of-record marker that ReadEndOfRecord consumes at the end of Read.
            BinaryFileUtility.WriteEndOfRecord(w);
        }

        /// <summary>
        /// Reads back in the same order Write used. The version check uses Version as it stands
        /// after base.Read has run.
        /// </summary>
        public override void Read(BinaryReader r)
        {
            base.Read(r);
            var version = Version;
            _applicationCheckFlags = (AvailableApplicationCheck) r.ReadUInt16();
            BinaryFileUtility.ReadDateTime(r, ref _changeDate);
            _checkTriggerFrequencyMinutes = r.ReadInt32();
            _dataType = (AvailablePartitionTestReportMetricDataType) r.ReadByte();
            // Email is read into a local and then assigned through the setter, so _arrayEmails is
            // rebuilt and null becomes an empty string. Message and Name are read straight into
            // their fields and bypass their setters.
            string email = null;
            BinaryFileUtility.ReadVarString1(r, ref email);
            Email = email;
            _id = r.ReadInt32();
            _isActive = r.ReadBoolean();
            _maxHistoryMinutes = r.ReadInt32();
            _minHistoryMinutes = r.ReadInt32();
            _maxObservations = r.ReadInt32();
            _minObservations = r.ReadInt32();
            BinaryFileUtility.ReadVarString2(r, ref _message);
            BinaryFileUtility.ReadVarString1(r, ref _name);
            _objectId = r.ReadInt64();
            _objectTypeId = (AvailableObjectType) r.ReadByte();
            _partitionTypeBitFlags = r.ReadByte();
            _reminderFrequencyMinutes = r.ReadInt32();
            _threshold = r.ReadSingle();
            _triggerOperatorTypeId = (AvailableOperatorType) r.ReadByte();

            // The default for records older than version 2, matching the one Randomize uses.
            _applicationCheckNotificationFlags = AvailableApplicationCheckNotification.Email;

            if (version >= 2)
            {
                _applicationCheckNotificationFlags = (AvailableApplicationCheckNotification) r.ReadUInt16();
            }

            BinaryFileUtility.ReadEndOfRecord(r);
        }

        #endregion

        #region IMonitorContent Implementation

        /// <summary>
        /// Builds an HTML key/value table of every field, including Version and Change-Date. The
        /// Object row uses GetMonitorContentObjectId.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var mw = new HtmlWriter();
            mw.TableKeyValueRecord("Version", Version);
            mw.TableKeyValueRecord("ID", _id);
            mw.TableKeyValueRecord("Object-Type", _objectTypeId);
            mw.TableKeyValueRecord("Object", GetMonitorContentObjectId());

            // The partition row is left out when no bits are set.
            if (_partitionTypeBitFlags != 0)
            {
                mw.TableKeyValueRecord("Partition-Type-Bit-Flags",
                    EnumerationUtility.GetBitFlagsString<AvailablePartitionType>(_partitionTypeBitFlags, true));
            }
            mw.TableKeyValueRecord("Name", _name);
            mw.TableKeyValueRecord("Email", _email);

            // The message row is left out when the message is null or empty.
            if (!string.IsNullOrEmpty(_message))
            {
                mw.TableKeyValueRecord("Message", _message);
            }

            mw.TableKeyValueRecord("Application-Check-Flags",
                EnumerationUtility.GetBitFlagsString<AvailableApplicationCheck>((long) _applicationCheckFlags, false, true));

            mw.TableKeyValueRecord("Application-Check-Notificaiton-Flags",
                EnumerationUtility.GetBitFlagsString<AvailableApplicationCheckNotification>((long)_applicationCheckNotificationFlags, false, true));

            mw.TableKeyValueRecord("Reminder-Frequency-Minutes", _reminderFrequencyMinutes);
            mw.TableKeyValueRecord("Check-Trigger-Frequency-Minutes", _checkTriggerFrequencyMinutes);
            mw.TableKeyValueRecord("Max-History-Minutes", _maxHistoryMinutes);
            mw.TableKeyValueRecord("Min-History-Minutes", _minHistoryMinutes);
            mw.TableKeyValueRecord("Max-Observations", _maxObservations);
            mw.TableKeyValueRecord("Min-Observations", _minObservations);
            mw.TableKeyValueRecord("Threshold", _threshold);
            mw.TableKeyValueRecord("Data-Type", _dataType);
            mw.TableKeyValueRecord("Trigger-Operator-Type", _triggerOperatorTypeId);
            mw.TableKeyValueRecord("Change-Date (UTC)", _changeDate);
            mw.TableKeyValueRecord("Is-Active", _isActive);
            return mw.ToString();
        }

        #endregion

        #region IMonitorContentPivoted  Implementation

        /// <summary>
        /// Opens the table and writes a header row of 19 columns. The order must match the cells
        /// written by GetMonitorContentPivoted, and both leave out Version and Change-Date.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var mw = new HtmlWriter();
            mw.Table()
                .Tr()
                .Th("ID")
                .Th("Object-Type")
                .Th("Object")
                .Th("Partition-Type-Bit-Flags")
                .Th("Name")
                .Th("Email")
                .Th("Message")
                .Th("Application-Check-Flags")
                .Th("Application-Check-Notification-Flags")
                .Th("Reminder-Frequency-Minutes")
                .Th("Check-Trigger-Frequency-Minutes")
                .Th("Max-History-Minutes")
                .Th("Min-History-Minutes")
                .Th("Max-Observations")
                .Th("Min-Observations")
                .Th("Threshold")
                .Th("Data-Type")
                .Th("Trigger-Operator-Type")
                .Th("Is-Active").TrEnd();
            return mw.ToString();
        }

        /// <summary>
        /// Writes one data row of 19 cells in header order. Unlike GetMonitorContent, the Message
        /// cell is always written, even when the message is empty.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var mw = new HtmlWriter();
            // An empty partition flag value is shown as &nbsp; so the table cell still renders.
            mw.Tr()
                .Td(_id)
                .Td(_objectTypeId)
                .Td(GetMonitorContentObjectId())
                .Td(_partitionTypeBitFlags == 0
                    ? "&nbsp;"
                    : EnumerationUtility.GetBitFlagsString<AvailablePartitionType>(_partitionTypeBitFlags, true))
                .Td(_name)
                .Td(_email)
                .Td(_message)
                .Td(EnumerationUtility.GetBitFlagsString<AvailableApplicationCheck>((long) _applicationCheckFlags, false,
                    true))
                .Td(EnumerationUtility.GetBitFlagsString<AvailableApplicationCheckNotification>((long)_applicationCheckNotificationFlags, false,
                    true))
                .Td(_reminderFrequencyMinutes)
                .Td(_checkTriggerFrequencyMinutes)
                .Td(_maxHistoryMinutes)
                .Td(_minHistoryMinutes)
                .Td(_maxObservations)
                .Td(_minObservations)
                .Td(_threshold)
                .Td(_dataType)
                .Td(_triggerOperatorTypeId)
                .Td(_isActive)
                .TrEnd();
            return mw.ToString();
        }

        #endregion

        #region IEquatable Implementation

        /// <summary>
        /// Compares the base data and then every backing field except _arrayEmails, which is
        /// derived from _email. The threshold uses float.Equals, so two NaN thresholds count as
        /// equal.
        /// </summary>
        public bool Equals(FeederApplicationCheck other)
        {
            var result = base.Equals(other)
                         && _applicationCheckFlags.Equals(other._applicationCheckFlags)
                         && _applicationCheckNotificationFlags.Equals(other._applicationCheckNotificationFlags)
                         && _changeDate.Equals(other._changeDate)
                         && _checkTriggerFrequencyMinutes.Equals(other._checkTriggerFrequencyMinutes)
                         && _dataType.Equals(other._dataType)
                         && string.Equals(_email, other._email)
                         && _id.Equals(other._id)
                         && _isActive.Equals(other._isActive)
                         && _maxHistoryMinutes.Equals(other._maxHistoryMinutes)
                         && _minHistoryMinutes.Equals(other._minHistoryMinutes)
                         && _maxObservations.Equals(other._maxObservations)
                         && _minObservations.Equals(other._minObservations)
                         && string.Equals(_message, other._message)
                         && string.Equals(_name, other._name)
                         && _objectId.Equals(other._objectId)
                         && _objectTypeId.Equals(other._objectTypeId)
                         && _partitionTypeBitFlags.Equals(other._partitionTypeBitFlags)
                         && _reminderFrequencyMinutes.Equals(other._reminderFrequencyMinutes)
                         && _threshold.Equals(other._threshold)
                         && _triggerOperatorTypeId.Equals(other._triggerOperatorTypeId);
            return result;
        }

        #endregion

        #region IRandomize Implementation

        /// <summary>
        /// Version is drawn first because it decides whether the notification flags are randomized.
        /// Email, Message and Name go through their setters, so the email array and length limits
        /// apply.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;
            _applicationCheckFlags = (AvailableApplicationCheck) RandomizeUtility.RandomUShort(parameters, RandomizeApplicationCheckFlags);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _checkTriggerFrequencyMinutes = RandomizeUtility.RandomInt(parameters, RandomizeCheckTriggerFrequencyMinutes);
            _dataType = (AvailablePartitionTestReportMetricDataType) RandomizeUtility.RandomInt(parameters, RandomizeDataType);
            Email = RandomizeUtility.RandomString(parameters, RandomizeEmail);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            _maxHistoryMinutes = RandomizeUtility.RandomInt(parameters, RandomizeMaxHistoryMinutes);
            _minHistoryMinutes = RandomizeUtility.RandomInt(parameters, RandomizeMinHistoryMinutes);
            _maxObservations = RandomizeUtility.RandomInt(parameters, RandomizeMaxObservations);
            _minObservations = RandomizeUtility.RandomInt(parameters, RandomizeMinObservations);
            Message = RandomizeUtility.RandomString(parameters, RandomizeMessage);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            _objectId = RandomizeUtility.RandomLong(parameters, RandomizeObjectId);
            _objectTypeId = (AvailableObjectType) RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);
            _partitionTypeBitFlags = RandomizeUtility.RandomByte(parameters, RandomizePartitionTypeBitFlags);
            _reminderFrequencyMinutes = RandomizeUtility.RandomInt(parameters, RandomizeReminderFrequencyMinutes);
            _threshold = RandomizeUtility.RandomFloat(parameters, RandomizeThreshold);
            _triggerOperatorTypeId =
                (AvailableOperatorType) RandomizeUtility.RandomByte(parameters, RandomizeTriggerOperatorTypeId);
            // A version 1 instance keeps this Email default, which is the same value Read restores
            // for a version 1 record. Such an instance therefore still equals itself after a Write
            // and Read round trip.
            _applicationCheckNotificationFlags = AvailableApplicationCheckNotification.Email;

            if (version >= 2)
            {
                _applicationCheckNotificationFlags = (AvailableApplicationCheckNotification)RandomizeUtility.RandomUShort(parameters, RandomizeApplicationCheckNotificationFlags);

                // When the random flags leave out the Email bit, Email is cleared through the
                // setter to an empty string and an empty array.
                if (!DoNotificationEmail)
                {
                    Email = null;
                }
            }
        }

        #endregion

        #region Randomize Helpers

        /// <summary>
        /// True if the flag value shares any bit with the stored flags, so a value made of several
        /// bits matches when any one of them is set.
        /// </summary>
        private bool HasFlag(AvailableApplicationCheck flag)
        {
            return 0 < (_applicationCheckFlags & flag);
        }

        private bool HasFlag(AvailableApplicationCheckNotification flag)
        {
            return 0 < (_applicationCheckNotificationFlags & flag);
        }

        /// <summary>
        /// A flag value of zero or less fails the first test, so the call leaves the field
        /// unchanged.
        /// </summary>
        private void SetFlag(AvailableApplicationCheck flag, bool isTrue)
        {
            if (0 < flag)
            {
                if (isTrue)
                {
                    _applicationCheckFlags |= flag;
                }
                else
                {
                    // Clears only the given bits and leaves all other bits as they were.
                    _applicationCheckFlags &= ~(flag);
                }
            }
        }

        private void SetFlag(AvailableApplicationCheckNotification flag, bool isTrue)
        {
            if (0 < flag)
            {
                if (isTrue)
                {
                    _applicationCheckNotificationFlags |= flag;
                }
                else
                {
                    _applicationCheckNotificationFlags &= ~(flag);
                }
            }
        }

        #endregion

        /// <summary>
        /// For a System check the object id is cast to byte and shown as an
        /// AvailableApplicationType name. An id above 255 keeps only its low byte, and a value with
        /// no enum member prints as its number. A Monitor check gets its anchor from
        /// MonitorQuerySingleton using FeederMachineJob.Instance. Every other type shows &amp;nbsp;
        /// so the table cell still renders.
        /// </summary>
        internal string GetMonitorContentObjectId()
        {
            switch (_objectTypeId)
            {
                case AvailableObjectType.System:
                    return ((AvailableApplicationType) (byte) _objectId).ToString();

                case AvailableObjectType.Monitor:
                    return MonitorQuerySingleton.GetMonitorAnchor(FeederMachineJob.Instance, _objectId);

                default:
                    return "&nbsp;";
            }
        }

    }
}
