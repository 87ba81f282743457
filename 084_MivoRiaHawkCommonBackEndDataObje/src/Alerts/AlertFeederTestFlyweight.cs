/*
 * Holds the alert-specific settings of a monitored test on top of the shared FeederTestFlyweight
 * data, and moves them between an EF Test record, a versioned binary stream, random test data and
 * an HTML monitor page. WriteNoEndOfRecord and ReadNoEndOfRecord must stay mirror images: each
 * handles the base fields first, then the alert version byte, then a fixed block of fields, then
 * blocks that only exist at higher versions, and finally the location group ids and location ids.
 * Randomize follows the same version gates, so a randomized object only carries values its version
 * can serialize. The location collections are created lazily, and every reader of them treats null
 * as empty.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
{
    /// <summary>
    /// Adds schedule, round-robin, URL and location settings to the base test data. Equals compares
    /// every scalar field but neither location collection, so two objects that differ only in their
    /// location ids compare equal.
    /// </summary>
    [Serializable]
    [Obsolete("With the 'AlertNotificationService' being deprecated in the 2021 Cassiopeia release, we can remove the use of this class.")]
    public class AlertFeederTestFlyweight : FeederTestFlyweight, IEquatable<AlertFeederTestFlyweight>, IFeederTest
    {
        /// <summary>
        /// Drives the binary layout: above 1 adds times and schedule ids, above 2 adds round-robin
        /// type and cross-level flags, above 3 adds the test type, above 4 adds the user agent,
        /// above 6 adds the display type, and above 7 widens the location id count from a byte to
        /// an Int16. No field is tied to version 6 alone.
        /// </summary>
        public const byte CurrentVersionValueAlert = 8;          // Current version of internal data structure
        private const string ClassName = "AlertFeederTestFlyweight";

        /// <summary>
        /// Each key is prefixed with the class name, for example "AlertFeederTestFlyweight.Url", so
        /// these entries can share one parameters dictionary with the base class's keys.
        /// </summary>
        public const string RandomizeVersionAlertKey = ClassName + ".VersionAlert";
        public const string RandomizeCountSyntheticLocationGroupIdsKey = ClassName + ".CountSyntheticLocationGroupIds";
        public const string RandomizeCountSyntheticLocationIdsKey = ClassName + ".CountSyntheticLocationIds";
        public const string RandomizeCrossLevelTestBitFlagsKey = ClassName + ".CrossLevelTestBitFlags";
        public const string RandomizeDisplayTestTypeKey = ClassName + ".DisplayTestType";
        public const string RandomizeEmulatedPlusUserAgentTypeIdKey = ClassName + ".EmulatedPlusUserAgentTypeId";
        public const string RandomizeEndTimeKey = ClassName + ".EndTime";
        public const string RandomizeMaintenanceScheduleIdKey = ClassName + ".MaintenanceScheduleId";
        public const string RandomizeRoundRobinAmountKey = ClassName + ".RoundRobinAmount";
        public const string RandomizeRoundRobinTypeKey = ClassName + ".RoundRobinType";
        public const string RandomizeRunMinuteBitFlagsKey = ClassName + ".RunMinuteBitFlags";
        public const string RandomizeStartTimeKey = ClassName + ".StartTime";
        public const string RandomizeSyntheticLocationGroupIdsKey = ClassName + ".SyntheticLocationGroupIds";
        public const string RandomizeSyntheticLocationIdsKey = ClassName + ".SyntheticLocationIds";
        public const string RandomizeTestScheduleIdKey = ClassName + ".TestScheduleId";
        public const string RandomizeTestTypeKey = ClassName + ".TestType";
        public const string RandomizeUrlKey = ClassName + ".Url";
        public const string RandomizeUtilizeRequestSettingTypeIdKey = ClassName + ".UtilizeRequestSettingTypeId";
        public const string RandomizeUtilizeScheduleSettingTypeIdKey = ClassName + ".UtilizeScheduleSettingTypeId";

        /// <summary>
        /// Built with the current version as its only value, so Randomize sets VersionAlert from
        /// this parameter unless the dictionary supplies something else.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionAlert = new RandomizeParameter(RandomizeVersionAlertKey, CurrentVersionValueAlert);
        private static readonly RandomizeParameter RandomizeCountSyntheticLocationGroupIds = new RandomizeParameter(RandomizeCountSyntheticLocationGroupIdsKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCountSyntheticLocationIds = new RandomizeParameter(RandomizeCountSyntheticLocationIdsKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCrossLevelTestBitFlags = new RandomizeParameter(RandomizeCrossLevelTestBitFlagsKey,
            (long)AvailableCrossLevelTestFlag.None, (long)AvailableCrossLevelTestFlag.None, (long)AvailableCrossLevelTestFlag.None, (long)AvailableCrossLevelTestFlag.None, (long)AvailableCrossLevelTestFlag.ByLocation);
        private static readonly RandomizeParameter RandomizeDisplayTestType = new RandomizeParameter(RandomizeDisplayTestTypeKey, 0, (long)AvailableDisplayTestType.BackBomb);
        private static readonly RandomizeParameter RandomizeEmulatedPlusUserAgentTypeId = new RandomizeParameter(RandomizeEmulatedPlusUserAgentTypeIdKey, (long)AvailableUserAgentType.NonSpecific, (long)AvailableUserAgentType.IPhone7);
        private static readonly RandomizeParameter RandomizeEndTime = new RandomizeParameter(RandomizeEndTimeKey, 1, 100);
        private static readonly RandomizeParameter RandomizeMaintenanceScheduleId = new RandomizeParameter(RandomizeMaintenanceScheduleIdKey, 1, 10);
        /// <summary>
        /// The listed values all fall in the 0 to 3 range documented on RoundRobinAmount.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRoundRobinAmount = new RandomizeParameter(RandomizeRoundRobinAmountKey,
            0, 0, 0, 1, 2, 3);
        private static readonly RandomizeParameter RandomizeRoundRobinType = new RandomizeParameter(RandomizeRoundRobinTypeKey, (long)AvailableRoundRobinType.NetworkSkip, (long)AvailableRoundRobinType.Sequential);
        private static readonly RandomizeParameter RandomizeRunMinuteBitFlags = new RandomizeParameter(RandomizeRunMinuteBitFlagsKey, 1, 10);
        private static readonly RandomizeParameter RandomizeStartTime = new RandomizeParameter(RandomizeStartTimeKey, 1, 100);
        private static readonly RandomizeParameter RandomizeSyntheticLocationGroupIds = new RandomizeParameter(RandomizeSyntheticLocationGroupIdsKey, 1, 20);
        private static readonly RandomizeParameter RandomizeSyntheticLocationIds = new RandomizeParameter(RandomizeSyntheticLocationIdsKey, 1, 20);
        private static readonly RandomizeParameter RandomizeTestScheduleId = new RandomizeParameter(RandomizeTestScheduleIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeTestType = new RandomizeParameter(RandomizeTestTypeKey, (long)AvailableTestType.Track, (long)AvailableTestType.Transaction);

        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, RandomizeStringCase.Lower,
            8, 24);
        private static readonly RandomizeParameter RandomizeUtilizeRequestSettingTypeId = new RandomizeParameter(RandomizeUtilizeRequestSettingTypeIdKey, 3, (long)AvailableUtilizeSettingType.Parent, (long)AvailableUtilizeSettingType.Specific);
        private static readonly RandomizeParameter RandomizeUtilizeScheduleSettingTypeId = new RandomizeParameter(RandomizeUtilizeScheduleSettingTypeIdKey, 3, (long)AvailableUtilizeSettingType.Parent, (long)AvailableUtilizeSettingType.Specific);

        private AvailableUserAgentType _emulatedPlusUserAgentType;
        private AvailableRoundRobinType _roundRobinType;
        private AvailableTestType _testType;
        private AvailableDisplayTestType _displayTestType;
        private byte _roundRobinAmount;
        private byte _utilizeRequestSettingTypeId;
        private byte _utilizeScheduleSettingTypeId;
        /// <summary>
        /// Starts at the current version, so a newly constructed object writes the newest layout
        /// unless ReadNoEndOfRecord or Randomize changes it.
        /// </summary>
        private byte _versionAlert = CurrentVersionValueAlert;          // Version of this object when interpreting binary file
        private DateTime _endTime;
        private DateTime _startTime;
        private int _crossLevelTestBitFlags;
        private int _maintenanceScheduleId;
        private int _testScheduleId;
        /// <summary>
        /// Can be null until the first id is added or read. AddSyntheticLocationGroupId keeps it at
        /// most 255 entries, which is also the most the writer can record in its one-byte count.
        /// </summary>
        private List<int> _listSyntheticLocationGroupIds;
        private long _runMinuteBitFlags;
        /// <summary>
        /// Used as an ordered set of location ids; every value stored is true. Ordered keys make
        /// the written id sequence deterministic. It is null until created by a read or an add.
        /// </summary>
        private SortedDictionary<short, bool> _dictionarySyntheticLocationIds;
        private string _url;

        /// <summary>
        /// Treats a null collection as empty, so the writer and callers need no null checks of
        /// their own.
        /// </summary>
        public int CountSyntheticLocationGroupIds => _listSyntheticLocationGroupIds == null ? 0 : _listSyntheticLocationGroupIds.Count;
        public int CountSyntheticLocationIds => _dictionarySyntheticLocationIds == null ? 0 : _dictionarySyntheticLocationIds.Count;
        /// <summary>
        /// Returns the live dictionary, not a copy, and returns null when no ids exist yet.
        /// </summary>
        public IDictionary<short, bool> DictionarySyntheticLocationIds => _dictionarySyntheticLocationIds;

        public AvailableDisplayTestType DisplayTestType
        {
            get { return _displayTestType; }
            set { _displayTestType = value; }
        }

        public AvailableUserAgentType EmulatedPlusUserAgentTypeId
        {
            get { return _emulatedPlusUserAgentType; }
            set { _emulatedPlusUserAgentType = value; }
        }

        /// <summary>
        /// When is the latest time stamp where we can run this test?
        /// </summary>
        public DateTime EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        /// <summary>
        /// Returns the live list, which may be null before any group id is added or read.
        /// </summary>
        public IList<int> ListSyntheticLocationGroupIds => _listSyntheticLocationGroupIds;

        /// <summary>
        /// The ID value of a record in the 'MaintenanceSchedule' table of the MIVORIA database
        /// </summary>
        public int MaintenanceScheduleId
        {
            get { return _maintenanceScheduleId; }
            set { _maintenanceScheduleId = value; }
        }

        /// <summary>
        /// When is the earliest time stamp where we can run this test?
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        /// <summary>
        /// The ID value of a record in the 'TestSchedule' table of the MIVORIA database
        /// </summary>
        public int TestScheduleId
        {
            get { return _testScheduleId; }
            set { _testScheduleId = value; }
        }

        /// <summary>
        /// Track, Transaction
        /// </summary>
        public AvailableTestType TestType
        {
            get { return _testType; }
            set { _testType = value; }
        }

        /// <summary>
        /// CHARACTER(' FEEDER_URL_CHARACTER_LIMIT ') - The URL of the test
        /// </summary>
        public string Url
        {
            get { return _url; }
            // Every assignment is trimmed and limited to 2048 characters, and an empty string is
            // stored as null. The constructor and Randomize go through this property, while
            // ReadNoEndOfRecord writes the field directly.
            set { ConfigParameter.SetMember(ref _url, value, 2048, RandomizeUrlKey, ConfigParameter.SetMemberOptions.ReplaceEmptyStringWithNull | ConfigParameter.SetMemberOptions.TrimWhitespace); }
        }

        public byte UtilizeRequestSettingTypeId
        {
            get { return _utilizeRequestSettingTypeId; }
            set { _utilizeRequestSettingTypeId = value; }
        }

        /// <summary>
        /// Any stored id other than Parent or Specific makes both of these properties false.
        /// </summary>
        public bool UtilizeRequestSettingParent => _utilizeRequestSettingTypeId == (byte)AvailableUtilizeSettingType.Parent;
        public bool UtilizeRequestSettingSpecific => _utilizeRequestSettingTypeId == (byte)AvailableUtilizeSettingType.Specific;

        public byte UtilizeScheduleSettingTypeId
        {
            get { return _utilizeScheduleSettingTypeId; }
            set { _utilizeScheduleSettingTypeId = value; }
        }

        public bool UtilizeScheduleSettingParent => _utilizeScheduleSettingTypeId == (byte)AvailableUtilizeSettingType.Parent;
        public bool UtilizeScheduleSettingSpecific => _utilizeScheduleSettingTypeId == (byte)AvailableUtilizeSettingType.Specific;

        /// <summary>
        /// Support reading of file in this version of data object or previous
        /// </summary>
        public byte VersionAlert
        {
            get { return _versionAlert; }
            // Only Randomize uses this setter, so its value is checked against
            // CurrentVersionValueAlert. ReadNoEndOfRecord assigns the field directly instead.
            private set { _versionAlert = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueAlert); }
        }

        /// <summary>
        /// Instance of <see cref="AvailableCrossLevelTestFlag"/>, stored as an <see cref="int"/>
        /// Cross-Level Test Bit-Flags
        /// </summary>
        public int CrossLevelTestBitFlags
        {
            get { return _crossLevelTestBitFlags; }
            set { _crossLevelTestBitFlags = value; }
        }

        /// <summary>
        /// Always null; this type keeps bare location ids in DictionarySyntheticLocationIds rather
        /// than location objects.
        /// </summary>
        public IDictionary<short, FeederSyntheticLocation> DictionarySyntheticLocations => null;

        /// <summary>
        /// From 0 to 3
        /// </summary>
        public byte RoundRobinAmount
        {
            get { return _roundRobinAmount; }
            set { _roundRobinAmount = value; }
        }

        public AvailableRoundRobinType RoundRobinType
        {
            get { return _roundRobinType; }
            set { _roundRobinType = value; }
        }

        /// <summary>
        /// At least one bit must be set to zero (0). The most significant bit (MSB) (zero) 63 (or 31, or 15), if set to zero (0), indicates the "ALL" run-minutes. If only the 'all' is specified, no other bit needs to be specified.
        /// 0-OFF.
        /// 3-Start of hour, end of 3rd minute.
        /// 5-Mid of hour, end of 5th minute.
        /// 10-Tenth of hour, end of 10th minute.
        /// 15-Quarter of hour, end of 15th minute.
        /// 30-Half-hour, end of 30th minute.
        /// 60-Hourly, end of 60th minute.
        /// </summary>
        public long RunMinuteBitFlags
        {
            get { return _runMinuteBitFlags; }
            set { _runMinuteBitFlags = value; }
        }

        /// <summary>
        /// Fixed at 0 for the IFeederTest contract; values assigned to it are discarded and nothing
        /// is stored.
        /// </summary>
        public long TestBitFlags
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Also fixed for the interface: no run settings and no parent advanced setting.
        /// </summary>
        public ITestRunSettings TestRunSettings => null;
        public bool UtilizeAdvancedSettingParent => false;

        public AlertFeederTestFlyweight()
        {
        }

        public AlertFeederTestFlyweight(long id) : base(id)
        {
        }

        /// <summary>
        /// Copies a database Test row. Nullable columns become 0, or DateTime.MinValue for the end
        /// time, and other methods treat those values as "not set". Enum ids are cast without a
        /// range check. The location collections are not filled here and stay null.
        /// </summary>
        public AlertFeederTestFlyweight(Test data) : base(data)
        {
            _versionAlert = CurrentVersionValueAlert;

            _crossLevelTestBitFlags = data.CrossLevelTestBitFlags ?? 0;
            _displayTestType = (AvailableDisplayTestType)data.DisplayTestTypeId;
            _roundRobinAmount = data.RoundRobinAmount ?? 0;
            _roundRobinType = (AvailableRoundRobinType)(data.RoundRobinTypeId ?? 0);
            _runMinuteBitFlags = data.RunMinuteBitFlags ?? 0;
            _utilizeRequestSettingTypeId = data.UtilizeRequestSettingTypeId;
            _utilizeScheduleSettingTypeId = data.UtilizeScheduleSettingTypeId;
            Url = data.Url;

            _startTime = data.StartTime;
            // A missing end time becomes DateTime.MinValue, which IsValidRuntime reads as having
            // no upper bound.
            _endTime = data.EndTime ?? DateTime.MinValue;
            _testScheduleId = data.TestScheduleId ?? 0;
            _maintenanceScheduleId = data.MaintenanceScheduleId ?? 0;
            _testType = (AvailableTestType)(data.TestTypeId);
            _emulatedPlusUserAgentType = (AvailableUserAgentType)(data.EmulatedPlusUserAgentTypeId ?? 0);
        }

        /// <summary>
        /// Resolves the base class's parameters for base version 7 first, then applies the
        /// requested alert version on top of that result under RandomizeVersionAlertKey.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var parametersFeeder = FeederTestFlyweight.GetVersionParameters(7, parameters);
            return RandomizeUtility.GetVersionParameters(version, parametersFeeder, CurrentVersionValueAlert, RandomizeVersionAlertKey);
        }

        /// <summary>
        /// Write the top-level parameters of this object; maintain this exact sequence
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // The base record must come first, because ReadNoEndOfRecord calls the base reader
            // before reading anything of its own.
            base.WriteNoEndOfRecord(writer);
            // The version field is passed by reference and may be adjusted. Every version test
            // below reads the field after this call, so the stored byte and the gated fields
            // always agree.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionAlert, CurrentVersionValueAlert));
            // These five fields are written for every version, in the same order ReadNoEndOfRecord
            // reads them.
            writer.Write(_utilizeScheduleSettingTypeId);
            writer.Write(_roundRobinAmount);
            writer.Write(_utilizeRequestSettingTypeId);
            writer.Write(_runMinuteBitFlags);
            BinaryFileUtility.WriteVarString2(writer, _url);

            // The gates nest, so a higher version always includes all lower blocks. Version 5, for
            // example, writes times, schedule ids, round-robin type, cross-level flags, test type
            // and user agent, but no display type, which needs a version above 6.
            if (_versionAlert > 1)
            {
                BinaryFileUtility.WriteDateTime(writer, _startTime);
                BinaryFileUtility.WriteDateTime(writer, _endTime);
                writer.Write(_testScheduleId);
                writer.Write(_maintenanceScheduleId);

                if (_versionAlert > 2)
                {
                    writer.Write((byte)_roundRobinType);
                    writer.Write(_crossLevelTestBitFlags);

                    if (_versionAlert > 3)
                    {
                        writer.Write((byte)_testType);

                        if (_versionAlert > 4)
                        {
                            writer.Write((byte)_emulatedPlusUserAgentType);

                            if (_versionAlert > 6)
                            {
                                writer.Write((byte)_displayTestType);
                            }
                        }
                    }
                }
            }

            // The count is written as a single byte, so at most 255 group ids are recorded and any
            // beyond that are not written.
            int count = Math.Min(byte.MaxValue, CountSyntheticLocationGroupIds);
            writer.Write((byte)count);

            //==================================================
            int i;
            for (i = 0; i < count; i++)
            {
                // With a null list the count is 0 and this loop never runs, so indexing is only
                // reached when the list exists.
                writer.Write(_listSyntheticLocationGroupIds[i]);
            }
            //==================================================

            if (_versionAlert > 7)
            {
                // From version 8 on the count is an Int16 of up to 32767, matching the cap in
                // AddSyntheticLocationId. Older versions write a byte of up to 255.
                count = Math.Min(Int16.MaxValue, CountSyntheticLocationIds);
                writer.Write((Int16)count);
            }
            else
            {
                count = Math.Min(byte.MaxValue, CountSyntheticLocationIds);
                writer.Write((byte)count);
            }

            //==================================================
            if (0 < count)
            {
                i = 0;
                // Walks the keys in ascending order and stops after count entries, so the number
                // of ids written always equals the count already recorded. Only keys are written,
                // because every value is true.
                foreach (KeyValuePair<short, bool> pair in _dictionarySyntheticLocationIds)
                {
                    writer.Write(pair.Key);

                    if (++i >= count)
                    {
                        break;
                    }
                }
            }
            //==================================================
        }

        /// <summary>
        /// Read the top-level parameters of this object; maintain this exact sequence
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            // Reads the base record first, so the stream position matches what WriteNoEndOfRecord
            // produced.
            base.ReadNoEndOfRecord(reader);

            // ======================================================
            // These fields must be read the same both here and "in super", and in the same order!  Because we don't know the version number yet!

            _versionAlert = reader.ReadByte();
            // The version byte was stored without validation, and it alone decides which of the
            // gated blocks below are present in the stream.
            _utilizeScheduleSettingTypeId = reader.ReadByte();
            _roundRobinAmount = reader.ReadByte();
            _utilizeRequestSettingTypeId = reader.ReadByte();
            _runMinuteBitFlags = reader.ReadInt64();
            BinaryFileUtility.ReadVarString2(reader, ref _url);
            // ======================================================

            _startTime = DateTime.MinValue;
            // Together with the start-time reset, every field a lower version lacks is cleared
            // here. An object reused for several reads therefore never keeps values from a
            // previous record.
            _endTime = DateTime.MinValue;
            _testScheduleId = 0;
            _maintenanceScheduleId = 0;
            _roundRobinType = 0;
            _crossLevelTestBitFlags = 0;
            _testType = 0;
            _emulatedPlusUserAgentType = 0;
            _displayTestType = 0;

            // These gates must match the writer's exactly; reading one extra or one missing field
            // would shift every later value in the stream.
            if (_versionAlert > 1)
            {
                BinaryFileUtility.ReadDateTime(reader, ref _startTime);
                BinaryFileUtility.ReadDateTime(reader, ref _endTime);
                _testScheduleId = reader.ReadInt32();
                _maintenanceScheduleId = reader.ReadInt32();

                if (_versionAlert > 2)
                {
                    _roundRobinType = (AvailableRoundRobinType)(reader.ReadByte());
                    _crossLevelTestBitFlags = reader.ReadInt32();

                    if (_versionAlert > 3)
                    {
                        _testType = (AvailableTestType)(reader.ReadByte());

                        if (_versionAlert > 4)
                        {
                            _emulatedPlusUserAgentType = (AvailableUserAgentType)reader.ReadByte();

                            if (_versionAlert > 6)
                            {
                                _displayTestType = (AvailableDisplayTestType)reader.ReadByte();
                            }
                        }
                    }
                }
            }

            // The group-id count is one byte for every version.
            int count = reader.ReadByte();
            int i = 0;

            //==================================================
            if (!ReferenceEquals(null, _listSyntheticLocationGroupIds))
            {
                // Clears a reused list so ids from a previous record do not pile up. An existing
                // list is kept but left empty, while a null list stays null when the count is 0.
                _listSyntheticLocationGroupIds.Clear();
            }

            if (0 < count)
            {
                if (ReferenceEquals(null, _listSyntheticLocationGroupIds))
                {
                    // Sized to the count that follows, since the exact number of entries is
                    // already known.
                    _listSyntheticLocationGroupIds = new List<int>(count);
                }

                while (i < count)
                {
                    _listSyntheticLocationGroupIds.Add(reader.ReadInt32());
                    ++i;
                }
            }
            //==================================================

            if (_versionAlert > 7)
            {
                // Read as a signed Int16 to match the writer's cast. A negative value would make
                // the loop below not run.
                count = reader.ReadInt16();
            }
            else
            {
                count = reader.ReadByte();
            }

            //==================================================
            if (!ReferenceEquals(null, _dictionarySyntheticLocationIds))
            {
                _dictionarySyntheticLocationIds.Clear();
            }

            if (0 < count)
            {
                if (ReferenceEquals(null, _dictionarySyntheticLocationIds))
                {
                    _dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();
                }

                i = 0;
                while (i < count)
                {
                    // Written through the indexer, so a repeated id in the stream collapses into
                    // one entry instead of throwing.
                    _dictionarySyntheticLocationIds[reader.ReadInt16()] = true;
                    ++i;
                }
            }
            //==================================================
        }

        /// <summary>
        /// Compares the version first and then every scalar field, including the URL through a
        /// null-tolerant string.Equals. The location group list and the location id dictionary take
        /// no part in the result.
        /// </summary>
        public bool Equals(AlertFeederTestFlyweight other)
        {
            return base.Equals(other)
                && _versionAlert.Equals(other._versionAlert)
                && _runMinuteBitFlags.Equals(other._runMinuteBitFlags)
                && _utilizeRequestSettingTypeId.Equals(other._utilizeRequestSettingTypeId)
                && _utilizeScheduleSettingTypeId.Equals(other._utilizeScheduleSettingTypeId)
                && string.Equals(_url, other._url)

                && _roundRobinAmount.Equals(other._roundRobinAmount)
                && _roundRobinType.Equals(other._roundRobinType)
                && _crossLevelTestBitFlags.Equals(other._crossLevelTestBitFlags)
                && _startTime.Equals(other._startTime)
                && _endTime.Equals(other._endTime)
                && _testScheduleId.Equals(other._testScheduleId)
                && _maintenanceScheduleId.Equals(other._maintenanceScheduleId)
                && _testType.Equals(other._testType)
                && _emulatedPlusUserAgentType.Equals(other._emulatedPlusUserAgentType)
                && _displayTestType.Equals(other._displayTestType);
        }

        /// <summary>
        /// Randomizes the base first, then the version, because the version decides which fields
        /// get random values. Every gated field is reset before the gates, so a low-version object
        /// holds the same defaults that a write and read round trip would give.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            VersionAlert = RandomizeUtility.RandomByte(parameters, RandomizeVersionAlert);
            _runMinuteBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeRunMinuteBitFlags);
            _roundRobinAmount = RandomizeUtility.RandomByte(parameters, RandomizeRoundRobinAmount);
            _utilizeRequestSettingTypeId = RandomizeUtility.RandomByte(parameters, RandomizeUtilizeRequestSettingTypeId);
            _utilizeScheduleSettingTypeId = RandomizeUtility.RandomByte(parameters, RandomizeUtilizeScheduleSettingTypeId);
            string word = RandomizeUtility.RandomString(parameters, RandomizeUrl);
            // A null word leaves the URL null; otherwise the word is wrapped as a web address and
            // normalized by the Url setter.
            Url = word == null ? null : string.Format(CultureInfo.InvariantCulture, "http://www.{0}.com", word);

            _startTime = DateTime.MinValue;
            _endTime = DateTime.MinValue;
            _testScheduleId = 0;
            _maintenanceScheduleId = 0;
            _roundRobinType = 0;
            _crossLevelTestBitFlags = 0;
            _testType = 0;
            _emulatedPlusUserAgentType = 0;
            _displayTestType = 0;

            if (_versionAlert > 1)
            {
                _startTime = RandomizeUtility.RandomDateTime(parameters, RandomizeStartTime);
                _endTime = RandomizeUtility.RandomDateTime(parameters, RandomizeEndTime);
                _testScheduleId = RandomizeUtility.RandomInt(parameters, RandomizeTestScheduleId);
                _maintenanceScheduleId = RandomizeUtility.RandomInt(parameters, RandomizeMaintenanceScheduleId);

                if (_versionAlert > 2)
                {
                    _roundRobinType = (AvailableRoundRobinType)RandomizeUtility.RandomByte(parameters, RandomizeRoundRobinType);
                    _crossLevelTestBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeCrossLevelTestBitFlags);

                    if (_versionAlert > 3)
                    {
                        _testType = (AvailableTestType)RandomizeUtility.RandomByte(parameters, RandomizeTestType);

                        if (_versionAlert > 4)
                        {
                            // The user agent is randomized only when the base monitor-type flags
                            // include a web type; otherwise it stays 0. GetMonitorContent shows
                            // this field under the same condition.
                            if (SyntheticNodeUtility.HasMonitorType(MonitorTypeBitFlags
                                    // 'AvailableMonitorType.Web | AvailableMonitorType.WebMobile | AvailableMonitorType.WebTablet'
                                    , AvailableMonitorType.WebAll
                                    ))
                            {
                                _emulatedPlusUserAgentType = (AvailableUserAgentType)RandomizeUtility.RandomByte(parameters, RandomizeEmulatedPlusUserAgentTypeId);
                            }

                            if (_versionAlert > 6)
                            {
                                _displayTestType = (AvailableDisplayTestType)RandomizeUtility.RandomByte(parameters, RandomizeDisplayTestType);
                            }
                        }
                    }
                }
            }

            // The group list and the location id dictionary each take a value parameter and a
            // count parameter from the dictionary.
            RandomizeUtility.RandomizeNumericList<int>(ref _listSyntheticLocationGroupIds, RandomizeUtility.TryGetValue(parameters, RandomizeSyntheticLocationGroupIds), RandomizeUtility.TryGetValue(parameters, RandomizeCountSyntheticLocationGroupIds));
            RandomizeUtility.RandomizeNumericDictionary<short>(ref _dictionarySyntheticLocationIds, RandomizeUtility.TryGetValue(parameters, RandomizeSyntheticLocationIds), RandomizeUtility.TryGetValue(parameters, RandomizeCountSyntheticLocationIds));
        }

        /// <summary>
        /// Appends key and value rows after the base content. Zero ids, DateTime.MinValue times, a
        /// null URL and a zero round-robin amount are shown as a non-breaking space instead of a
        /// value.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter results = new HtmlWriter();
            FeederScheduleJob feeder = FeederScheduleJob.Instance;

            results.Append(base.GetMonitorContent(format));

            results.TableKeyValueRecord("Version", _versionAlert);
            results.TableKeyValueRecord("URL", _url ?? HtmlWriter.HtmlNonBreakingSpace);
            // Shows the flags in lowercase hexadecimal, so a value of 10 appears as "0xa".
            results.TableKeyValueRecord("Run-Minute-Bit-Flags", string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _runMinuteBitFlags));
            results.TableKeyValueRecord("Run-Minutes", GetRunMinutes(_runMinuteBitFlags));
            results.TableKeyValueRecord("Utilize-Request-Setting", (AvailableUtilizeSettingType)_utilizeRequestSettingTypeId);
            results.TableKeyValueRecord("Utilize-Schedule-Setting", (AvailableUtilizeSettingType)_utilizeScheduleSettingTypeId);
            // Only filled when the amount is above zero, for example "2 (Sequential)".
            results.TableKeyValueRecord("Round-Robin", 0 < _roundRobinAmount ? string.Format(CultureInfo.InvariantCulture, "{0} ({1})", _roundRobinAmount, _roundRobinType) : HtmlWriter.HtmlNonBreakingSpace);
            results.TableKeyValueRecord("Cross-Level-Test-Bit-Flags", EnumUtility.GetBitFlagsString<AvailableCrossLevelTestFlag>(_crossLevelTestBitFlags));

            results.TableKeyValueRecord("Start-Time (UTC)", !_startTime.Equals(DateTime.MinValue) ? DateTimeUtility.GetString(_startTime, DateTimeUtility.Format.Date_Time_With_String) : HtmlWriter.HtmlNonBreakingSpace);
            results.TableKeyValueRecord("End-Time (UTC)", !_endTime.Equals(DateTime.MinValue) ? DateTimeUtility.GetString(_endTime, DateTimeUtility.Format.Date_Time_With_String) : HtmlWriter.HtmlNonBreakingSpace);
            // A positive schedule id is rendered as a monitor link built from the shared
            // FeederScheduleJob instance.
            results.TableKeyValueRecord("Test-Schedule-ID", 0 < _testScheduleId ? MonitorQuerySingleton.GetMonitorAnchor(feeder, _testScheduleId) : HtmlWriter.HtmlNonBreakingSpace);
            results.TableKeyValueRecord("Maintenance-Schedule-ID", 0 < _maintenanceScheduleId ? MonitorQuerySingleton.GetMonitorAnchor(feeder, _maintenanceScheduleId) : HtmlWriter.HtmlNonBreakingSpace);
            results.TableKeyValueRecord("Test-Type", _testType);

            results.TableKeyValueRecord("Display-Test-Type", _displayTestType);

            if (SyntheticNodeUtility.HasMonitorType(MonitorTypeBitFlags
                // 'AvailableMonitorType.Web | AvailableMonitorType.WebMobile | AvailableMonitorType.WebTablet'
                , AvailableMonitorType.WebAll
                ))
            {
                results.TableKeyValueRecord("Emulated-Plus-User-Agent-Type", _emulatedPlusUserAgentType);
            }

            return results.ToString();
        }

        #region Member result methods
        /// <summary>
        /// Accepts a time in the half-open range from start to end, and DateTime.MinValue on either
        /// side removes that bound. With start 10:00 and end 11:00, 10:00 is valid and 11:00 is
        /// not.
        /// </summary>
        public bool IsValidRuntime(DateTime utcTimestamp)
        {
            return (_startTime <= utcTimestamp || _startTime.Equals(DateTime.MinValue))
                   && (_endTime > utcTimestamp || _endTime.Equals(DateTime.MinValue));
        }
        #endregion
        #region Member data add methods
        /// <summary>
        /// Rejects 0 and returns false. Once the list holds 255 ids it also returns false, matching
        /// the one-byte count the writer records. Duplicate ids are allowed.
        /// </summary>
        public bool AddSyntheticLocationGroupId(int id)
        {
            if (0 == id)
            {
                return false;
            }

            if (ReferenceEquals(null, _listSyntheticLocationGroupIds))
            {
                _listSyntheticLocationGroupIds = new List<int>();
            }

            bool results = Byte.MaxValue > _listSyntheticLocationGroupIds.Count;
            if (results)
            {
                _listSyntheticLocationGroupIds.Add(id);
            }
            return results;
        }

        /// <summary>
        /// Rejects 0. The cap of 32767 matches the Int16 count used from version 8, even though
        /// older versions write at most 255 ids. Adding an id that is already present returns true
        /// and leaves the count unchanged, unless the set is already full.
        /// </summary>
        public bool AddSyntheticLocationId(short id)
        {
            if (0 == id)
            {
                return false;
            }

            if (ReferenceEquals(null, _dictionarySyntheticLocationIds))
            {
                _dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();
            }

            bool results = Int16.MaxValue > _dictionarySyntheticLocationIds.Count;
            if (results)
            {
                _dictionarySyntheticLocationIds[id] = true;
            }
            return results;
        }
        #endregion
    }
}
