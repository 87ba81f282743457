/*
 * Models a feeder partition as a tree one level deep: a master partition holds a dictionary of
 * replica sets keyed by machine ID, and each replica is another instance of this class whose
 * Master points back to it. Instances come from database rows (a Partition for a master, a
 * PartitionReplicaSet for a replica), from the deep-copy constructor, or from Randomize for test
 * data. The stored Version selects the binary layout: versions 2 to 6 add fields one at a time,
 * and version 7 and later pass the object to JsonObject.WriteBson/ReadBson. The keyed dictionary
 * Write/Read pair uses short JSON keys and restores each replica's Master after reading. Report
 * paths fall back in a chain, custom and raw data to test report, and test report to machine path.
 * The same data is also rendered as HTML monitor tables, both key/value and pivoted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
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
    /// Key and CompareTo both use only the partition ID, which replicas copy from their master, so
    /// a master and its replicas share a key and compare as equal.
    /// </summary>
    [DataContract]
    public class FeederPartition : BaseVersionedData, IComparable<FeederPartition>, ICloneable, IDataValidator, IEquatable<FeederPartition>, IKey,
        IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IName, IRandomize
    {
        #region Randomizer

        /// <summary>
        /// Randomize draws the object's Version through this parameter before anything else, and
        /// the version drawn then decides which later fields get random values.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1L, 100L);
        /// <summary>
        /// Bounds the number of replica sets Randomize builds under a master; drawn machine IDs can
        /// collide, so the dictionary may end up smaller than the draw.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountReplicaSets = new RandomizeParameter(RandomizeCountReplicaSetsKey, 0L, 2L);
        /// <summary>
        /// Randomize sets any drawn custom report path shorter than 8 characters back to null, so
        /// the zero lower bound also exercises the fallback to TestReportPath.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCustomReportPath = new EnglishStringRandomizeParameter(RandomizeCustomReportPathKey, RandomizeStringCase.UpperLower, 0, 24);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1L, 100L);
        /// <summary>
        /// Randomize turns a drawn 0 into a null override, so the zero entries here produce
        /// partitions without a log interval override.
        /// </summary>
        private static readonly RandomizeParameter RandomizeLogIntervalSecOverride = new RandomizeParameter(RandomizeLogIntervalSecOverrideKey, 0, 0, 0, 0, 60, 75, 90, 120);
        private static readonly RandomizeParameter RandomizeMachineId = new RandomizeParameter(RandomizeMachineIdKey, 1L, 10L);
        /// <summary>
        /// The lower bound of 8 means a randomized machine path is never discarded, unlike the
        /// optional paths that Randomize nulls below 8 characters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMachinePath = new EnglishStringRandomizeParameter(RandomizeMachinePathKey, RandomizeStringCase.UpperLower, 8, 24);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.UpperLower, 8, 24);
        private static readonly RandomizeParameter RandomizePartitionFlags = new RandomizeParameter(RandomizePartitionFlagsKey, 0L, 1L);
        private static readonly RandomizeParameter RandomizePartitionType = new RandomizeParameter(RandomizePartitionTypeKey, 0L, 1L);
        private static readonly RandomizeParameter RandomizeRawDataPath = new EnglishStringRandomizeParameter(RandomizeRawDataPathKey, RandomizeStringCase.UpperLower, 0, 24);
        private static readonly RandomizeParameter RandomizeReplicaSetFlags = new RandomizeParameter(RandomizeReplicaSetFlagsKey, 0L, 3L);
        private static readonly RandomizeParameter RandomizeReplicaSetId = new RandomizeParameter(RandomizeReplicaSetIdKey, 1L, 100L);
        /// <summary>
        /// Consulted only for version 9 and later, and only for a replica already given a
        /// checkpoint date, to decide whether it also gets a transition-since date.
        /// </summary>
        private static readonly RandomizeParameter RandomizeReplicaSetHasTransitionSinceDate = new BooleanRandomizeParameter(RandomizeReplicaSetHasTransitionSinceDateKey);
        private static readonly RandomizeParameter RandomizeReplicaSetTransitionCheckpointDate = new RandomizeParameter(RandomizeReplicaSetTransitionCheckpointDateKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeReplicaSetTransitionSinceDate = new RandomizeParameter(RandomizeReplicaSetTransitionSinceDateKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeTestReportPath = new EnglishStringRandomizeParameter(RandomizeTestReportPathKey, RandomizeStringCase.UpperLower, 0, 24);
        /// <summary>
        /// Used only when a randomized replica at version 10 or later reports
        /// IsReplicaSetInTransition, so masters always keep TransitionState.Normal.
        /// </summary>
        public static readonly RandomizeParameter RandomizeTransitionState = new RandomizeParameter(RandomizeTransitionStateKey, (long)AvailableDivisionPartitionState.SyncSlave, (long)AvailableDivisionPartitionState.SyncMaster, (long)AvailableDivisionPartitionState.Catchup, (long)AvailableDivisionPartitionState.PromoteFailover);

        /// <summary>
        /// Delegates to RandomizeUtility, passing this class's current version value and version
        /// key along with the caller's version and parameter set.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region Constants (39)

        /// <summary>
        /// Version thresholds used in this class: 2 adds the partition type, 3 the raw data path, 4
        /// the name, 5 the partition flags and 6 the replica data. From 7 on the binary form
        /// switches to BSON, Randomize adds transition dates at 8 and 9, the transition state at 10
        /// and the log interval override at 11.
        /// </summary>
        public const byte CurrentVersionValue = 11;
        public const string ClassName = "FeederPartition";
        /// <summary>
        /// Each key is the class name, a dot and the member name, for example
        /// "FeederPartition.Version". The same keys are passed to ConfigParameter.SetMember as
        /// member names.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCountReplicaSetsKey = ClassName + ".CountReplicaSets";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeCustomReportPathKey = ClassName + ".CustomReportPath";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeLogIntervalSecOverrideKey = ClassName + ".LogIntervalSecOverride";
        public const string RandomizeMachineIdKey = ClassName + ".MachineId";
        public const string RandomizeMachinePathKey = ClassName + ".MachinePath";
        public const string RandomizeNameKey = ClassName + ".Name";
        public const string RandomizeRawDataPathKey = ClassName + ".RawDataPath";
        public const string RandomizeReplicaSetFlagsKey = ClassName + ".ReplicaSetFlags";
        public const string RandomizeReplicaSetIdKey = ClassName + ".ReplicaSetId";
        public const string RandomizeReplicaSetHasTransitionSinceDateKey = ClassName + ".ReplicaSetHasTransitionSinceDate";
        public const string RandomizeReplicaSetTransitionCheckpointDateKey = ClassName + ".ReplicaSetTransitionCheckpointDate";
        public const string RandomizeReplicaSetTransitionSinceDateKey = ClassName + ".ReplicaSetTransitionSinceDate";
        public const string RandomizePartitionFlagsKey = ClassName + ".PartitionFlags";
        public const string RandomizePartitionTypeKey = ClassName + ".PartitionType";
        public const string RandomizeTestReportPathKey = ClassName + ".TestReportPath";
        public const string RandomizeTransitionStateKey = ClassName + ".TransitionState";
        /// <summary>
        /// Kept at 255 so the replica count fits the single byte that CountReplicaSets returns and
        /// the binary layout writes; Add refuses new replicas once this many are held.
        /// </summary>
        private const byte MaxReplicaSets = 255;
        /// <summary>
        /// Keys for the dictionary serializer. Each must stay unique and unchanged, because Read
        /// looks values up by these exact strings in previously written data.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyCustomReportPath = "CR";
        private const string JsonKeyDictionaryReplicaSets = "DR";
        private const string JsonKeyId = "ID";
        private const string JsonKeyLogIntervalSecOverride = "LI";
        private const string JsonKeyMachineId = "MI";
        private const string JsonKeyMachinePath = "MP";
        private const string JsonKeyName = "N";
        private const string JsonKeyPartitionFlags = "PF";
        private const string JsonKeyPartitionType = "PT";
        private const string JsonKeyRawDataPath = "RD";
        private const string JsonKeyReplicaSetFlags = "RS";
        private const string JsonKeyReplicaSetId = "R";
        private const string JsonKeyReplicaSetTransitionCheckpointDate = "RT";
        private const string JsonKeyReplicaSetTransitionSinceDate = "RTS";
        private const string JsonKeyTestReportPath = "TR";
        private const string JsonKeyTransitionState = "TS";

        #endregion

        /// <summary>
        /// A shared static instance with ID 0, machine ID 0 and a change date of DateTime.MinValue,
        /// so IsDataValid returns false for it. Its members are settable, so a change made through
        /// this reference is seen by every user of DefaultPartition.
        /// </summary>
        public static readonly FeederPartition DefaultPartition = new FeederPartition(0, 0, FileUtility.ValidateDirectoryDefaultToSystemDirectoryDriveLetter("c:\\meldalor\\hawk\\partition\\default"), null, null, null, AvailablePartitionType.Normal, DateTime.MinValue);

        #region Private Fields (17)

        /// <summary>
        /// Null on masters; IsReplicaSetInTransition stays false while this is null, even when the
        /// TransitionInProgress flag is set.
        /// </summary>
        private DateTime? _replicaSetTransitionCheckpointDate;
        private DateTime? _replicaSetTransitionSinceDate;

        private int _id;
        private int _machineId;
        /// <summary>
        /// Null marks a master and a value marks a replica; IsMaster, IsReplicaSet and the
        /// serializers branch only on this field.
        /// </summary>
        private int? _replicaSetId;

        /// <summary>
        /// The path fields hold only explicitly set values, and null means "use the fallback". The
        /// getters resolve the chain, while serialization and equality use these raw fields.
        /// </summary>
        private string _customReportPath;
        private string _machinePath;
        private string _name;
        private string _rawDataPath;
        private string _testReportPath;

        private AvailablePartitionFlags _partitionFlags;
        private AvailablePartitionType _partitionType;
        private AvailablePartitionReplicaSetFlags _replicaSetFlags;
        private DateTime _changeDate;
        /// <summary>
        /// Keyed by machine ID in Add, binary Read and Randomize. It stays null on replicas and on
        /// masters until Add, Read or Randomize creates it.
        /// </summary>
        private Dictionary<int, FeederPartition> _dictionaryReplicaSets;
        /// <summary>
        /// Not serialized (IgnoreDataMember and absent from both Write methods), not copied by the
        /// copy constructor and not compared by Equals or EqualsLight.
        /// </summary>
        private bool _isModifiedInMemory;
        /// <summary>
        /// Back reference to the owning master, set by the replica constructor, by both Read
        /// methods for their children and by Randomize. Randomize checks it to choose between the
        /// master and replica branches.
        /// </summary>
        private FeederPartition _master;

        #endregion

        #region Properties (28)

        [DataMember]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

        /// <summary>Get the number of replicasets.</summary>
        /// <value>The number of replicasets which may be zero.</value>
        public byte CountReplicaSets
        {
            // Clamps before the cast so large counts don't wrap: 300 entries give 255 rather than
            // 44, and a null dictionary gives 0.
            get { return (byte)(_dictionaryReplicaSets != null ? Math.Min(MaxReplicaSets, _dictionaryReplicaSets.Count) : 0); }
        }

        [DataMember]
        public string CustomReportPath
        {
            // Resolves custom, then test report, then machine path. With only the machine path
            // set, this returns the machine path.
            get { return _customReportPath ?? TestReportPath; }
            set
            {
                // Empty strings are stored as null, so clearing the value brings back the fallback
                // rather than storing an empty path.
                ConfigParameter.SetMember(ref _customReportPath, value, 255, RandomizeCustomReportPathKey,
                    ConfigParameter.SetMemberOptions.ConvertEmptyStringToNull |
                    ConfigParameter.SetMemberOptions.TrimWhiteSpace);
            }
        }
        /// <summary>
        /// The setter stores the dictionary as given and doesn't set Master on its entries.
        /// </summary>
        [DataMember]
        public Dictionary<int, FeederPartition> DictionaryReplicaSets
        {
            get { return _dictionaryReplicaSets; }
            set { _dictionaryReplicaSets = value; }
        }
        /// <summary>
        /// Replicas built from database rows take this from PartitionId, so a master and its
        /// replicas carry the same ID and are told apart by ReplicaSetId.
        /// </summary>
        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Depends only on ReplicaSetId being null, not on whether Master is set.
        /// </summary>
        public bool IsMaster
        {
            get { return !_replicaSetId.HasValue; }
        }

        /// <summary>
        /// True when the Dedicated bit is set, whatever other flags are present.
        /// </summary>
        public bool IsPartitionDedicated
        {
            get { return (_partitionFlags & AvailablePartitionFlags.Dedicated) > 0; }
        }

        public bool IsPartitionLocked
        {
            get { return (_partitionFlags & AvailablePartitionFlags.Locked) > 0; }
        }

        public bool IsReplicaSet
        {
            get { return _replicaSetId.HasValue; }
        }

        /// <summary>
        /// True when the AllowRealTimeData bit is set; unlike IsReplicaSetPaused, this doesn't
        /// require the object to be a replica.
        /// </summary>
        public bool IsReplicaSetAllowingRealTimeData
        {
            get { return (_replicaSetFlags & AvailablePartitionReplicaSetFlags.AllowRealTimeData) > 0; }
        }

        public bool IsReplicaSetInTransition
        {
            // Needs all three conditions. The setter only toggles the flag, so setting true on a
            // master, or on a replica with no checkpoint date, still reads back false.
            get { return IsReplicaSet && _replicaSetTransitionCheckpointDate != null && GetReplicaSetFlags(AvailablePartitionReplicaSetFlags.TransitionInProgress); }
            set { SetReplicaSetFlags(AvailablePartitionReplicaSetFlags.TransitionInProgress, value); }
        }

        public bool IsReplicaSyncingWithPrimary
        {
            // Requires an active transition, so a TransitionState of SyncSlave or SyncMaster left
            // on an object that isn't in transition yields false.
            get { return IsReplicaSetInTransition && (TransitionState == AvailableDivisionPartitionState.SyncSlave || TransitionState == AvailableDivisionPartitionState.SyncMaster); }
        }

        public bool IsReplicaSetPaused
        {
            // The setter only changes the flag bit; on a master the getter returns false whatever
            // the flag holds.
            get { return IsReplicaSet && GetReplicaSetFlags(AvailablePartitionReplicaSetFlags.Paused); }
            set { SetReplicaSetFlags(AvailablePartitionReplicaSetFlags.Paused, value); }
        }

        /// <summary>
        /// Null means no override. Replicas built from database rows copy their master's value at
        /// construction, so a later change on the master doesn't reach them.
        /// </summary>
        [DataMember]
        public int? LogIntervalSecOverride { get; set; }

        [DataMember]
        public int MachineId
        {
            get { return _machineId; }
            set { _machineId = value; }
        }

        [DataMember]
        public string MachinePath
        {
            get { return _machinePath; }
            set
            {
                // The options request trimmed, lowercased text without a trailing backslash; the
                // other path properties don't request lowercasing, but EqualsLight compares every
                // path ignoring case.
                ConfigParameter.SetMember(ref _machinePath, value, 255, RandomizeMachinePathKey,
                    ConfigParameter.SetMemberOptions.ConvertEmptyStringToNull |
                    ConfigParameter.SetMemberOptions.LowerCase |
                    ConfigParameter.SetMemberOptions.TrimEndBackSlash |
                    ConfigParameter.SetMemberOptions.TrimWhiteSpace);
            }
        }

        /// <summary>
        /// Only code in this assembly can set this; public callers read it.
        /// </summary>
        public FeederPartition Master
        {
            get { return _master; }
            internal set { _master = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                // Limited to 32 characters with no conversion options, unlike the path properties.
                ConfigParameter.SetMember(ref _name, value, 32, RandomizeNameKey,
                    ConfigParameter.SetMemberOptions.None);
            }
        }

        [DataMember]
        public AvailablePartitionFlags PartitionFlags
        {
            get { return _partitionFlags; }
            set { _partitionFlags = value; }
        }

        [DataMember]
        public AvailablePartitionType PartitionType
        {
            get { return _partitionType; }
            set { _partitionType = value; }
        }

        [DataMember]
        public string RawDataPath
        {
            // Falls back to the test report path (and through it to the machine path), not to
            // CustomReportPath.
            get { return _rawDataPath ?? TestReportPath; }
            set
            {
                ConfigParameter.SetMember(ref _rawDataPath, value, 255, RandomizeRawDataPathKey,
                    ConfigParameter.SetMemberOptions.ConvertEmptyStringToNull |
                    ConfigParameter.SetMemberOptions.TrimWhiteSpace);
            }
        }

        [DataMember]
        public AvailablePartitionReplicaSetFlags ReplicaSetFlags
        {
            get { return _replicaSetFlags; }
            set { _replicaSetFlags = value; }
        }

        /// <summary>
        /// Assigning a value here turns the object into a replica for IsMaster, the serializers and
        /// the monitor output; assigning null turns it back into a master.
        /// </summary>
        [DataMember]
        public int? ReplicaSetId
        {
            get { return _replicaSetId; }
            set { _replicaSetId = value; }
        }

        [DataMember]
        public DateTime? ReplicaSetTransitionCheckpointDate
        {
            get { return _replicaSetTransitionCheckpointDate; }
            set { _replicaSetTransitionCheckpointDate = value; }
        }

        [DataMember]
        public DateTime? ReplicaSetTransitionSinceDate
        {
            get { return _replicaSetTransitionSinceDate; }
            set { _replicaSetTransitionSinceDate = value; }
        }

        [DataMember]
        public string TestReportPath
        {
            // Last link of the fallback chain: returns the machine path when no test report path
            // is set.
            get { return _testReportPath ?? _machinePath; }
            set
            {
                ConfigParameter.SetMember(ref _testReportPath, value, 255, RandomizeTestReportPathKey,
                    ConfigParameter.SetMemberOptions.ConvertEmptyStringToNull |
                    ConfigParameter.SetMemberOptions.TrimWhiteSpace);
            }
        }

        /// <summary>
        /// Only shown in the monitor output while IsReplicaSetInTransition is true.
        /// </summary>
        [DataMember]
        public AvailableDivisionPartitionState TransitionState { get; set; }


        /// <summary>
        /// Flag kept only in memory and shown in the monitor output; it isn't persisted, copied or
        /// compared.
        /// </summary>
        [IgnoreDataMember]
        public bool IsModifiedInMemory
        {
            get { return _isModifiedInMemory; }
            set { _isModifiedInMemory = value; }
        }

        #endregion

        #region Implement BaseVersionedData

        /// <summary>
        /// Binary Write and Read compare the stored Version against the thresholds above; this
        /// value is the newest one the class understands.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get { return 29; }
        }

        #endregion

        #region Implement Interfaces (1)

        #region IKey

        /// <summary>
        /// Boxes the partition ID, which replicas share with their master.
        /// </summary>
        public object Key
        {
            get { return _id; }
        }

        #endregion

        #endregion

        #region Constructors (5)

        /// <summary>
        /// Leaves every field at its default. Binary Read and Randomize build children this way and
        /// fill them afterwards.
        /// </summary>
        public FeederPartition() { }

        /// <summary>
        /// String members go through the property setters so the same trimming and length rules
        /// apply as for other input. The result is always a master with no replicas until Add is
        /// called.
        /// </summary>
        public FeederPartition([NotNull] Partition data)
        {
            _id = data.Id;
            _machineId = data.MachineId;
            MachinePath = data.MachinePath;
            Name = data.Name;
            TestReportPath = data.TestReportPath;
            CustomReportPath = data.CustomReportPath;
            RawDataPath = data.RawDataPath;
            _partitionFlags = (AvailablePartitionFlags)data.PartitionBitFlags;
            _partitionType = (AvailablePartitionType)data.PartitionTypeId;
            LogIntervalSecOverride = data.LogIntervalSecOverride;
            _changeDate = data.ChangeDate;
        }

        /// <summary>
        /// Deep copy: every replica is copied through this same constructor, so the copy shares no
        /// partition objects with the source. Master is left unset on the copied replicas, and
        /// IsModifiedInMemory starts false.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public FeederPartition(FeederPartition copyFrom)
            : base(copyFrom)
        {
            _changeDate = copyFrom._changeDate;
            // Raw fields are copied directly instead of through the setters, so null paths stay
            // null and keep their fallback behaviour in the copy.
            _customReportPath = copyFrom._customReportPath;

            // Copy dictionary
            int count = copyFrom._dictionaryReplicaSets != null ? copyFrom._dictionaryReplicaSets.Count : 0;
            if (0 < count)
            {
                // Capacity is 1 + 2 × count, for example 7 when the source holds 3 replicas.
                _dictionaryReplicaSets = new Dictionary<int, FeederPartition>(1 + 2 * count);
                foreach (var item in copyFrom._dictionaryReplicaSets)
                {
                    _dictionaryReplicaSets[item.Key] = new FeederPartition(item.Value); // Recursive copying!
                }
            }

            _id = copyFrom._id;
            LogIntervalSecOverride = copyFrom.LogIntervalSecOverride;
            _machineId = copyFrom._machineId;
            _machinePath = copyFrom._machinePath;
            _name = copyFrom._name;
            _partitionFlags = copyFrom._partitionFlags;
            _partitionType = copyFrom._partitionType;
            _rawDataPath = copyFrom._rawDataPath;
            _replicaSetFlags = copyFrom._replicaSetFlags;
            _replicaSetId = copyFrom._replicaSetId;
            _replicaSetTransitionCheckpointDate = copyFrom._replicaSetTransitionCheckpointDate;
            _replicaSetTransitionSinceDate = copyFrom._replicaSetTransitionSinceDate;
            _testReportPath = copyFrom._testReportPath;
            TransitionState = copyFrom.TransitionState;
        }

        /// <summary>This is used to manually create the default partition when the Feeder database does not have any Partition data defined.</summary>
        /// <param name="id">The id of the partition.</param>
        /// <param name="machineId">The id of the machine associated with the partition.</param>
        /// <param name="machinePath">The machine path associated with the partition.</param>
        /// <param name="testReportPath">(Optional) The test report path associated with the partition defaults to the machine path.</param>
        /// <param name="customReportPath">(Optional) The custom report path associated with the partition, defaults to the test report path.</param>
        /// <param name="rawDataPath">(Optional) The raw data path associated with the partition, defaults to the test report path.</param>
        /// <param name="changeDate">The change date of this partition.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public FeederPartition(int id, int machineId, string machinePath, string testReportPath, string customReportPath, string rawDataPath,
            AvailablePartitionType partitionType, DateTime changeDate, AvailablePartitionFlags partitionFlags = AvailablePartitionFlags.None)
        {
            // The paths go through the setters; passing null for the test, custom or raw data path
            // leaves that field null so its getter falls back.
            _id = id;
            _machineId = machineId;
            MachinePath = machinePath;
            TestReportPath = testReportPath;
            CustomReportPath = customReportPath;
            RawDataPath = rawDataPath;
            _partitionFlags = partitionFlags;
            _partitionType = partitionType;
            _changeDate = changeDate;
        }

        /// <summary>Creates a replica set of the given master partition from the database data.</summary>
        /// <param name="data">The database data object.</param>
        /// <param name="master">The master partitionif this is a replica set.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public FeederPartition(PartitionReplicaSet data, FeederPartition master)
        {
            // Replicas inherit the partition type and log interval from the master. With a null
            // master they get Normal and no override, and their partition flags stay None either
            // way.
            _master = master;

            // A non-null replica set ID is what marks this object as a replica everywhere else in
            // the class.
            _replicaSetId = data.Id;
            // The replica takes its master partition's ID, so Key and CompareTo match the
            // master's.
            _id = data.PartitionId;

            _replicaSetFlags = (AvailablePartitionReplicaSetFlags)data.PartitionReplicaSetFlags;
            _replicaSetTransitionCheckpointDate = data.TransitionCheckpointDate;
            _replicaSetTransitionSinceDate = data.TransitionSinceDate;

            _machineId = data.MachineId;
            MachinePath = data.MachinePath;
            Name = data.Name;
            TestReportPath = data.TestReportPath;
            CustomReportPath = data.CustomReportPath;
            RawDataPath = data.RawDataPath;
            _partitionType = _master != null ? _master.PartitionType : AvailablePartitionType.Normal;
            LogIntervalSecOverride = master != null ? master.LogIntervalSecOverride : (int?)null;
            _changeDate = data.ChangeDate;

            // The stored state ID is cast directly to the enum without a range check.
            TransitionState = (AvailableDivisionPartitionState)data.TransitionStateId;
        }

        #endregion

        #region Public Static Methods (2)

        /// <summary>
        /// Returns true when any bit of flags is present, so a mask of two bits is true if either
        /// one is set.
        /// </summary>
        public static bool GetReplicaSetFlags([NotNull] AvailablePartitionReplicaSetFlags flags, AvailablePartitionReplicaSetFlags replicaSetFlags)
        {
            return (replicaSetFlags & flags) > 0;
        }

        /// <summary>
        /// Adding ORs the bits in and removing clears them with AND NOT; the caller's variable is
        /// updated through the ref parameter.
        /// </summary>
        public static void SetReplicaSetFlags(AvailablePartitionReplicaSetFlags flags, bool add, [NotNull] ref AvailablePartitionReplicaSetFlags replicaSetFlags)
        {
            if (add)
            {
                replicaSetFlags |= flags;
            }
            else
            {
                replicaSetFlags &= ~flags;
            }
        }

        #endregion

        #region Public Methods (15)

        /// <summary>
        /// Requires a positive ID and machine ID, a machine path and a change date other than
        /// DateTime.MinValue; replica fields and replica sets aren't checked. DefaultPartition
        /// fails on its zero IDs.
        /// </summary>
        public bool IsDataValid()
        {
            return 0 < _id && 0 < _machineId && !string.IsNullOrEmpty(_machinePath) && !_changeDate.Equals(DateTime.MinValue);
        }

        /// <summary>
        /// Returns a deep copy through the copy constructor, with the same limits: Master is unset
        /// on copied replicas and IsModifiedInMemory starts false.
        /// </summary>
        public object Clone()
        {
            return new FeederPartition(this);
        }

        #region Serializer

        /// <summary>
        /// Writes raw fields rather than the fallback getters, so an unset path is stored as null
        /// and still falls back after reading. Replica sets are written as a list under one key,
        /// with each one serialized as its own object.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var builder = new JsonSerializationBuilder(writer);

            builder.AddEntry(FeederPartition.JsonKeyChangeDate, _changeDate)
                .AddEntry(FeederPartition.JsonKeyCustomReportPath, _customReportPath)
                .AddEntryAsList(FeederPartition.JsonKeyDictionaryReplicaSets, _dictionaryReplicaSets)
                .AddEntry(FeederPartition.JsonKeyId, _id)
                .AddEntry(FeederPartition.JsonKeyLogIntervalSecOverride, LogIntervalSecOverride)
                .AddEntry(FeederPartition.JsonKeyMachineId, _machineId)
                .AddEntry(FeederPartition.JsonKeyMachinePath, _machinePath)
                .AddEntry(FeederPartition.JsonKeyName, _name)
                .AddEntry(FeederPartition.JsonKeyPartitionFlags, (long)_partitionFlags)
                .AddEntry(FeederPartition.JsonKeyPartitionType, (long)_partitionType)
                .AddEntry(FeederPartition.JsonKeyRawDataPath, _rawDataPath)
                .AddEntry(FeederPartition.JsonKeyReplicaSetFlags, (long)_replicaSetFlags)
                .AddEntry(FeederPartition.JsonKeyReplicaSetId, _replicaSetId)
                .AddEntry(FeederPartition.JsonKeyReplicaSetTransitionCheckpointDate, _replicaSetTransitionCheckpointDate)
                .AddEntry(FeederPartition.JsonKeyReplicaSetTransitionSinceDate, _replicaSetTransitionSinceDate)
                .AddEntry(FeederPartition.JsonKeyTestReportPath, _testReportPath)
                .AddEntry(FeederPartition.JsonKeyTransitionState, (byte)TransitionState);
        }

        /// <summary>
        /// Fields are looked up by key, so the order of these reads doesn't matter; only the key
        /// strings must match those used by Write.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);

            _changeDate = deserializer.GetDateTime(FeederPartition.JsonKeyChangeDate);
            _customReportPath = deserializer.GetString(FeederPartition.JsonKeyCustomReportPath);
            deserializer.GetDictionaryWithObjects(FeederPartition.JsonKeyDictionaryReplicaSets, out _dictionaryReplicaSets, true);
            LogIntervalSecOverride = deserializer.GetIntNullable(FeederPartition.JsonKeyLogIntervalSecOverride);
            _id = deserializer.GetInt(FeederPartition.JsonKeyId);
            _machineId = deserializer.GetInt(FeederPartition.JsonKeyMachineId);
            _machinePath = deserializer.GetString(FeederPartition.JsonKeyMachinePath);
            _name = deserializer.GetString(FeederPartition.JsonKeyName);
            _partitionFlags = (AvailablePartitionFlags)deserializer.GetByte(FeederPartition.JsonKeyPartitionFlags);
            _partitionType = (AvailablePartitionType)deserializer.GetByte(FeederPartition.JsonKeyPartitionType);
            _rawDataPath = deserializer.GetString(FeederPartition.JsonKeyRawDataPath);
            _replicaSetFlags = (AvailablePartitionReplicaSetFlags)deserializer.GetByte(FeederPartition.JsonKeyReplicaSetFlags);
            _replicaSetId = deserializer.GetIntNullable(FeederPartition.JsonKeyReplicaSetId);
            _replicaSetTransitionCheckpointDate = deserializer.GetDateTimeNullable(FeederPartition.JsonKeyReplicaSetTransitionCheckpointDate);
            _replicaSetTransitionSinceDate = deserializer.GetDateTimeNullable(FeederPartition.JsonKeyReplicaSetTransitionSinceDate);
            _testReportPath = deserializer.GetString(FeederPartition.JsonKeyTestReportPath);
            TransitionState = (AvailableDivisionPartitionState)deserializer.GetByte(FeederPartition.JsonKeyTransitionState);

            // Set the master
            if (_dictionaryReplicaSets != null)
            {
                foreach (var item in _dictionaryReplicaSets)
                {
                    item.Value.Master = this;
                }
            }
        }

        #endregion

        /// <summary>
        /// Orders by ID only, so a master and its replicas compare as equal. Passing null throws,
        /// because other is dereferenced.
        /// </summary>
        public int CompareTo([NotNull] FeederPartition other)
        {
            return _id.CompareTo(other._id);
        }

        #region Serializer

        /// <summary>
        /// The base header is written first, and the Version it holds decides the rest of the
        /// layout. Read must follow exactly the same order and version gates, or every later field
        /// would be misread.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            byte version = Version;
            // From version 7 on, the field-by-field layout below is replaced by a single BSON
            // write.
            if (7 <= version)
            {
                JsonObject.WriteBson(this, writer, true, 4);
            }
            else
            {
                writer.Write(_id);
                writer.Write(_machineId);
                BinaryFileUtility.WriteVarString1(writer, _machinePath);
                BinaryFileUtility.WriteVarString1(writer, _testReportPath);
                BinaryFileUtility.WriteVarString1(writer, _customReportPath);
                BinaryFileUtility.WriteDateTime(writer, _changeDate);
                // Each newer version appends fields after those of the older versions, so a
                // version 4 record carries everything from versions 1 to 4 and nothing more.
                if (2 <= version)
                {
                    writer.Write((byte)_partitionType);
                    if (3 <= version)
                    {
                        BinaryFileUtility.WriteVarString1(writer, _rawDataPath);
                        if (4 <= version)
                        {
                            BinaryFileUtility.WriteVarString1(writer, _name);
                            if (5 <= version)
                            {
                                writer.Write((byte)_partitionFlags);
                                if (6 <= version)
                                {
                                    // The nullable replica set ID decides what follows: a master
                                    // writes its replica count and each replica, while a replica
                                    // writes only its flags byte.
                                    BinaryFileUtility.WriteNullable(writer, _replicaSetId);
                                    if (_replicaSetId == null)
                                    {
                                        byte count = CountReplicaSets;
                                        writer.Write(count);
                                        if (0 < count)
                                        {
                                            foreach (var item in _dictionaryReplicaSets)
                                            {
                                                // Each child writes its own base header and version,
                                                // so replicas can be stored at a different version
                                                // than their master.
                                                item.Value.Write(writer);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        writer.Write((byte)_replicaSetFlags);
                                    }
                                }
                            }
                        }
                    }
                }
                // Closes the record; ReadEndOfRecord on the reading side expects this marker at
                // the same position.
                BinaryFileUtility.WriteEndOfRecord(writer);
            }
        }

        /// <summary>
        /// Mirror of binary Write: the base header is read first and its Version selects the
        /// layout.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            byte version = Version;
            if (7 <= version)
            {
                JsonObject.ReadBson(this, reader, true);
            }
            else
            {
                _id = reader.ReadInt32();
                _machineId = reader.ReadInt32();
                BinaryFileUtility.ReadVarString1(reader, ref _machinePath);
                BinaryFileUtility.ReadVarString1(reader, ref _testReportPath);
                BinaryFileUtility.ReadVarString1(reader, ref _customReportPath);
                BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
                // Fields that older versions don't store are reset first, so a reused instance
                // keeps no stale values. A version 3 record, for example, leaves the name, flags
                // and replica data at these defaults.
                LogIntervalSecOverride = null;
                _partitionFlags = AvailablePartitionFlags.None;
                _partitionType = AvailablePartitionType.Normal;
                _rawDataPath = null;
                _name = null;
                _replicaSetFlags = AvailablePartitionReplicaSetFlags.None; ;
                _replicaSetId = null;
                _replicaSetTransitionCheckpointDate = null;
                _replicaSetTransitionSinceDate = null;
                _dictionaryReplicaSets = null;
                TransitionState = AvailableDivisionPartitionState.Normal;
                if (2 <= version)
                {
                    _partitionType = (AvailablePartitionType)reader.ReadByte();
                    if (3 <= version)
                    {
                        BinaryFileUtility.ReadVarString1(reader, ref _rawDataPath);
                        if (4 <= version)
                        {
                            BinaryFileUtility.ReadVarString1(reader, ref _name);
                            if (5 <= version)
                            {
                                _partitionFlags = (AvailablePartitionFlags)reader.ReadByte();
                                if (6 <= version)
                                {
                                    BinaryFileUtility.ReadNullable(reader, out _replicaSetId);
                                    if (_replicaSetId == null)
                                    {
                                        // Only masters carry a replica count; a count of 0 leaves
                                        // the dictionary null.
                                        byte count = reader.ReadByte();
                                        if (0 < count)
                                        {
                                            _dictionaryReplicaSets = new Dictionary<int, FeederPartition>(1 + (2 * count));
                                            FeederPartition item;
                                            for (byte i = 0; i < count; i++)
                                            {
                                                // Master is set before item.Read, so the back
                                                // reference is in place by the time the child's own
                                                // fields are read.
                                                item = new FeederPartition();
                                                item.Master = this;
                                                item.Read(reader);
                                                // Replicas are keyed by machine ID, so a later
                                                // replica with the same machine ID overwrites an
                                                // earlier one.
                                                _dictionaryReplicaSets[item.MachineId] = item;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        _replicaSetFlags = (AvailablePartitionReplicaSetFlags)reader.ReadByte();
                                    }
                                }
                            }
                        }
                    }
                }
                // Consumes the end-of-record marker written by binary Write; this has to happen
                // after every version-gated read.
                BinaryFileUtility.ReadEndOfRecord(reader);
            }
        }

        #endregion

        #region MonitorContent/Header/Footer

        /// <summary>
        /// Builds a key/value HTML table. The paths are shown through their getters, so the
        /// resolved fallback path appears, while a null name is shown as a non-breaking space.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer.TableKeyValueRecord("Version", Version);
            writer.TableKeyValueRecord("ID", _id);
            writer.TableKeyValueRecord("Name", _name ?? "&nbsp;");
            writer.TableKeyValueRecord("Partition-Type", _partitionType);
            writer.TableKeyValueRecord("Partition-Flags", EnumerationUtility.GetBitFlagsString<AvailablePartitionFlags>((long)_partitionFlags, false, true));
            writer.TableKeyValueRecord("Machine-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederMachineJob.Instance, _machineId));
            writer.TableKeyValueRecord("Machine-Path", _machinePath);
            writer.TableKeyValueRecord("Test-Report-Path", TestReportPath);
            writer.TableKeyValueRecord("Custom-Report-Path", CustomReportPath);
            writer.TableKeyValueRecord("Raw-Data-Path", RawDataPath);
            writer.TableKeyValueRecord("Log-Interval-Sec-Override", LogIntervalSecOverride);
            writer.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.DateTimeCompactWithoutSpaces));
            writer.TableKeyValueRecord("Is-Modified-In-Memory?", _isModifiedInMemory);

            // Masters show a nested pivoted table of their replicas when they have any, and
            // replicas show their replica fields instead.
            if (_replicaSetId == null)
            {
                byte count = CountReplicaSets;
                if (0 < count)
                {
                    writer.TableKeyValueRecord(string.Format(CultureInfo.InvariantCulture, "Replica-Sets ({0})", count), MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _dictionaryReplicaSets));
                }
            }
            else
            {
                writer.TableKeyValueRecord("Replica-Set-ID", _replicaSetId.Value);
                writer.TableKeyValueRecord("Replica-Flags", EnumerationUtility.GetBitFlagsString<AvailablePartitionReplicaSetFlags>((long)_replicaSetFlags, false, true));
                writer.TableKeyValueRecord("Replica-Set-Transition-Checkpoint-Date (UTC)", _replicaSetTransitionCheckpointDate.HasValue ? DateTimeUtility.GetString(_replicaSetTransitionCheckpointDate.Value, DateTimeUtility.Format.DateTimeCompactWithoutSpaces) : "&nbsp;");
                writer.TableKeyValueRecord("Replica-Set-Transition-Since-Date (UTC)", _replicaSetTransitionSinceDate.HasValue ? DateTimeUtility.GetString(_replicaSetTransitionSinceDate.Value, DateTimeUtility.Format.DateTimeCompactWithoutSpaces) : "&nbsp;");
                // The transition state is listed only while the replica is actually in transition.
                if (IsReplicaSetInTransition)
                {
                    writer.TableKeyValueRecord("Transition-State", TransitionState);
                }
            }

            return writer.ToString();
        }

        /// <summary>
        /// Opens the table and writes the header row. The 17 columns must stay in the same order as
        /// the 17 cells that GetMonitorContentPivoted writes for each row.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer
                .Table()
                .Tr()
                .Th("ID")
                .Th("Name")
                .Th("Partition-Type")
                .Th("Partition-Flags")
                .Th("Machine-ID")
                .Th("Machine-Path")
                .Th("Test-Report-Path")
                .Th("Custom-Report-Path")
                .Th("Raw-Data-Path")
                .Th("Log-Interval-Sec-Override")
                .Th("Change-Date (UTC)")
                .Th("Replica-Set-ID")
                .Th("Replica-Set-Flags")
                .Th("Replica-Sets")
                .Th("Replica-Sets<br/>Transition-Checkpoint<br/>Date (UTC)")
                .Th("Replica-Sets<br/>Transition-Since<br/>Date (UTC)")
                .Th("Transition-State")
                .TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Writes one row whose cells line up with the header columns.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer
                .Tr()
                .Td(_replicaSetId == null ? MonitorQuerySingleton.GetMonitorAnchor(FeederPartitionJob.Instance, _id) : _id.ToString(CultureInfo.InvariantCulture))
                .Td(_name ?? "&nbsp;")
                .Td(_partitionType)
                .Td(EnumerationUtility.GetBitFlagsString<AvailablePartitionFlags>((long)_partitionFlags, false, true))
                .Td(MonitorQuerySingleton.GetMonitorAnchor(FeederMachineJob.Instance, _machineId))
                .Td(_machinePath)
                .Td(TestReportPath)
                .Td(CustomReportPath)
                .Td(RawDataPath)
                .Td(LogIntervalSecOverride)
                .Td(DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.DateTimeCompactWithoutSpaces))
                .Td(_replicaSetId)
                .Td(EnumerationUtility.GetBitFlagsString<AvailablePartitionReplicaSetFlags>((long)_replicaSetFlags, false, true))
                .Td(_dictionaryReplicaSets != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _dictionaryReplicaSets) : "&nbsp;")
                .Td(_replicaSetTransitionCheckpointDate.HasValue ? DateTimeUtility.GetString(_replicaSetTransitionCheckpointDate.Value, DateTimeUtility.Format.DateTimeCompactWithoutSpaces) : "&nbsp;")
                .Td(_replicaSetTransitionSinceDate.HasValue ? DateTimeUtility.GetString(_replicaSetTransitionSinceDate.Value, DateTimeUtility.Format.DateTimeCompactWithoutSpaces) : "&nbsp;")
                .Td(IsReplicaSetInTransition ? TransitionState.ToString() : "&nbsp;")
                .TrEnd();
            return writer.ToString();
        }

        #endregion

        /// <summary>
        /// Up to version 6 the base-class comparison also has to match; from version 7 on it is
        /// skipped. Replicas are then compared recursively with full Equals, so their change dates
        /// count too. Passing null throws.
        /// </summary>
        public bool Equals(FeederPartition other)
        {
            bool equals = (Version >= 7 || base.Equals(other))
                          && _changeDate.Equals(other._changeDate)
                          && EqualsLight(other, false);

            byte count = CountReplicaSets;
            // EqualsLight has already required equal CountReplicaSets, so for counts under the 255
            // cap, looking up each of this side's keys in the other dictionary covers both.
            if (equals && 0 < count)
            {
                FeederPartition otherItem;
                foreach (var item in _dictionaryReplicaSets)
                {
                    // A key missing from the other dictionary, or a replica that differs, ends the
                    // loop with false.
                    equals = other._dictionaryReplicaSets.TryGetValue(item.Key, out otherItem) && otherItem.Equals(item.Value);
                    if (!equals)
                    {
                        break;
                    }
                }
            }

            return equals;
        }

        /// <summary>
        /// Ignores the change date, Version, Name, Master and IsModifiedInMemory. The paths are
        /// compared ignoring case on their raw fields, so a null test report path and one set to
        /// the machine path differ even though their getters return the same value.
        /// </summary>
        public bool EqualsLight(FeederPartition other, bool checkReplicaSets = true)
        {
            // Don't check ChangeDate or Versions
            bool equals = _id.Equals(other._id)
                          && _partitionFlags.Equals(other._partitionFlags)
                          && _partitionType.Equals(other._partitionType)
                          && _machineId.Equals(other._machineId)
                          && string.Equals(_machinePath, other._machinePath, StringComparison.OrdinalIgnoreCase)
                          && string.Equals(_testReportPath, other._testReportPath, StringComparison.OrdinalIgnoreCase)
                          && string.Equals(_customReportPath, other._customReportPath, StringComparison.OrdinalIgnoreCase)
                          && string.Equals(_rawDataPath, other._rawDataPath, StringComparison.OrdinalIgnoreCase)
                          && _replicaSetFlags.Equals(other._replicaSetFlags)
                          && ObjectUtility.Equals(_replicaSetId, other._replicaSetId)
                          && ObjectUtility.Equals(_replicaSetTransitionCheckpointDate, other._replicaSetTransitionCheckpointDate)
                          && ObjectUtility.Equals(_replicaSetTransitionSinceDate, other._replicaSetTransitionSinceDate)
                          && CountReplicaSets.Equals(other.CountReplicaSets)
                          && TransitionState.Equals(other.TransitionState)
                          && LogIntervalSecOverride.Equals(other.LogIntervalSecOverride);

            byte count = CountReplicaSets;
            // Replicas are compared one level deep with checkReplicaSets false. Equals passes
            // false here because it compares the replicas itself.
            if (equals && 0 < count && checkReplicaSets)
            {
                FeederPartition otherItem;
                foreach (var item in _dictionaryReplicaSets)
                {
                    equals = other._dictionaryReplicaSets.TryGetValue(item.Key, out otherItem) && otherItem.EqualsLight(item.Value, false);
                    if (!equals)
                    {
                        break;
                    }
                }
            }

            return equals;
        }

        /// <summary>
        /// Draws the version first. The version gates below then follow the same thresholds as
        /// binary Read, so any version can be produced and round-tripped. Whether this object
        /// becomes a master or a replica depends on Master being set beforehand.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _machineId = RandomizeUtility.RandomInt(parameters, RandomizeMachineId);
            MachinePath = RandomizeUtility.RandomString(parameters, RandomizeMachinePath);
            TestReportPath = RandomizeUtility.RandomString(parameters, RandomizeTestReportPath);
            // Values shorter than 8 characters are discarded so that the null fallback case is
            // also exercised.
            if (_testReportPath != null && _testReportPath.Length < 8)
            {
                _testReportPath = null;
            }
            CustomReportPath = RandomizeUtility.RandomString(parameters, RandomizeCustomReportPath);
            if (_customReportPath != null && _customReportPath.Length < 8)
            {
                _customReportPath = null;
            }
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);

            // Fields that older versions don't carry are reset here, so a re-randomized instance
            // keeps nothing from a previous run.
            byte version = Version;

            LogIntervalSecOverride = null;
            _partitionFlags = AvailablePartitionFlags.None;
            _partitionType = AvailablePartitionType.Normal;
            _rawDataPath = null;
            _name = null;
            _replicaSetFlags = AvailablePartitionReplicaSetFlags.None;
            _replicaSetId = null;
            _replicaSetTransitionCheckpointDate = null;
            _replicaSetTransitionSinceDate = null;
            _dictionaryReplicaSets = null;
            TransitionState = AvailableDivisionPartitionState.Normal;
            if (2 <= version)
            {
                _partitionType = (AvailablePartitionType)RandomizeUtility.RandomByte(parameters, RandomizePartitionType);
                if (3 <= version)
                {
                    RawDataPath = RandomizeUtility.RandomString(parameters, RandomizeRawDataPath);
                    if (_rawDataPath != null && _rawDataPath.Length < 8)
                    {
                        _rawDataPath = null;
                    }
                    if (4 <= version)
                    {
                        Name = RandomizeUtility.RandomString(parameters, RandomizeName);
                        if (5 <= version)
                        {
                            _partitionFlags = (AvailablePartitionFlags)RandomizeUtility.RandomByte(parameters, RandomizePartitionFlags);
                            if (6 <= version)
                            {
                                // Top-level objects become masters with random children, and
                                // children (whose Master is already set) take the replica branch,
                                // so the tree never goes deeper than one level.
                                if (_master == null)
                                {
                                    byte count = RandomizeUtility.RandomByte(parameters, RandomizeCountReplicaSets);
                                    if (0 < count)
                                    {
                                        _dictionaryReplicaSets = new Dictionary<int, FeederPartition>(1 + (2 * count));
                                        FeederPartition item;
                                        for (byte i = 0; i < count; i++)
                                        {
                                            item = new FeederPartition();
                                            item.Master = this;
                                            item.Randomize(parameters);
                                            // Machine IDs are drawn from a small range, so two
                                            // children can collide; the later one replaces the
                                            // earlier, leaving fewer entries than count.
                                            _dictionaryReplicaSets[item.MachineId] = item;
                                        }
                                    }
                                }
                                else
                                {
                                    _replicaSetId = RandomizeUtility.RandomInt(parameters, RandomizeReplicaSetId);
                                    _replicaSetFlags = (AvailablePartitionReplicaSetFlags)RandomizeUtility.RandomByte(parameters, RandomizeReplicaSetFlags);
                                    // A checkpoint date is drawn only at version 8 or later when
                                    // the drawn flags include TransitionInProgress, which is what
                                    // lets IsReplicaSetInTransition become true.
                                    if (8 <= version && GetReplicaSetFlags(AvailablePartitionReplicaSetFlags.TransitionInProgress))
                                    {
                                        _replicaSetTransitionCheckpointDate = RandomizeUtility.RandomDateTime(parameters, RandomizeReplicaSetTransitionCheckpointDate);
                                        if (9 <= version && RandomizeUtility.RandomBoolean(parameters, RandomizeReplicaSetHasTransitionSinceDate))
                                        {
                                            _replicaSetTransitionSinceDate = RandomizeUtility.RandomDateTime(parameters, RandomizeReplicaSetTransitionSinceDate);
                                        }
                                    }
                                }
                            }
                            if (10 <= version)
                            {
                                // The transition state is drawn only when the replica is really in
                                // transition; on masters and idle replicas it stays Normal,
                                // matching what the monitor output shows.
                                if (IsReplicaSetInTransition)
                                {
                                    TransitionState = (AvailableDivisionPartitionState)RandomizeUtility.RandomByte(parameters, RandomizeTransitionState);
                                }

                                if (11 <= version)
                                {
                                    LogIntervalSecOverride = RandomizeUtility.RandomInt(parameters, RandomizeLogIntervalSecOverride);
                                    // A drawn 0 is stored as null, so randomized data never holds
                                    // an explicit zero override.
                                    if (0 == LogIntervalSecOverride)
                                    {
                                        LogIntervalSecOverride = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Looks up the part of the partition associated with the given machine ID.</summary>
        /// <param name="machineId">The machine ID.</param>
        /// <param name="found">This will hold the partition matching the machine ID.</param>
        /// <returns>If a match was found for the machine ID; otherwise, false.</returns>
        public bool TryLookupByMachineId(int machineId, out FeederPartition found)
        {
            // This partition's own machine ID is checked first and the replica dictionary second.
            // A replica keyed with the master's machine ID therefore can't be found here, because
            // the master matches first.
            found = null;

            if (_machineId == machineId)
            {
                found = this;
            }
            else if (_dictionaryReplicaSets != null)
            {
                _dictionaryReplicaSets.TryGetValue(machineId, out found);
            }

            return found != null;
        }

        /// <summary>
        /// Returns the replica with the smallest dictionary key, which is the machine ID: keys 7, 3
        /// and 9 return the entry under 3. Returns null when there are no replicas.
        /// </summary>
        public FeederPartition GetFirstReplicaSet()
        {
            FeederPartition first = null;
            if (_dictionaryReplicaSets != null)
            {
                int key;
                int firstReplicaSetId = int.MaxValue;
                foreach (var item in _dictionaryReplicaSets)
                {
                    FeederPartition replicaSet = item.Value;
                    key = item.Key;
                    // The first == null test makes sure an entry is picked even when its key
                    // equals int.MaxValue, the starting value of firstReplicaSetId.
                    if (first == null || key < firstReplicaSetId)
                    {
                        first = replicaSet;
                        firstReplicaSetId = key;
                    }
                }
            }
            return first;
        }

        #endregion

        #region Private Methods (1)

        /// <summary>
        /// Tests this instance's own replica set flags with the static helper.
        /// </summary>
        private bool GetReplicaSetFlags([NotNull] AvailablePartitionReplicaSetFlags flags)
        {
            return GetReplicaSetFlags(flags, _replicaSetFlags);
        }

        #endregion

        #region Public Methods (1)

        /// <summary>Adds the provided replicaset if it is valid.</summary>
        /// <param name="replicaSet">Is a partition replicaset.</param>
        /// <returns>True if the replicaset is added, otherwise false.</returns>
        public bool Add([NotNull] PartitionReplicaSet replicaSet)
        {
            // The dictionary is created even when the replica is then rejected, so after a failed
            // Add it may exist but be empty.
            if (_dictionaryReplicaSets == null)
            {
                _dictionaryReplicaSets = new Dictionary<int, FeederPartition>();
            }

            bool isAdded = CountReplicaSets < MaxReplicaSets;
            if (isAdded)
            {
                int machineId = replicaSet.MachineId;

                // Treat master like copies until they are exact
                isAdded = machineId != _machineId || !string.Equals(replicaSet.MachinePath, _machinePath, StringComparison.OrdinalIgnoreCase);
                if (isAdded)
                {
                    // The new replica points back to this master and takes its type and log
                    // interval override.
                    _dictionaryReplicaSets[machineId] = new FeederPartition(replicaSet, this);
                }
            }

            return isAdded;
        }

        #endregion

        #region Private Methods (1)

        /// <summary>
        /// Instance wrapper that updates this object's own flags field through the static helper.
        /// </summary>
        private void SetReplicaSetFlags(AvailablePartitionReplicaSetFlags flags, bool add)
        {
            SetReplicaSetFlags(flags, add, ref _replicaSetFlags);
        }

        #endregion
    }
}
