using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// The server core's queue with 1 synchronized poll for multiple cores instead of 1 poll per core
    /// When adding member variables, start always with the variables of the base class 
    /// </summary>
    [Serializable]
    public class SynchronizedTestQueueFeederTestTime : TestQueueFeederTestTime, IComparable<SynchronizedTestQueueFeederTestTime>, IEquatable<SynchronizedTestQueueFeederTestTime>
    {
        public const byte CurrentVersionValueSync = 1;
        public const string ClassName = "SynchronizedTestQueueFeederTestTime";
        public const string RandomizeVersionSyncKey = ClassName + ".Version";
        public const string RandomizeMonitorTypeIdKey = ClassName + ".MonitorTypeId";
        public const string RandomizeSyntheticLocationIdKey = ClassName + ".SyntheticLocationId";
        public const string RandomizeTestIdKey = ClassName + ".TestId";
        /// <summary>
        /// Counts the four values this class appends to the JSON array: version, monitor type,
        /// location and test id.
        /// </summary>
        private const int JsonSizeV1 = 4;

        private static readonly RandomizeParameter RandomizeVersionSync = new RandomizeParameter(RandomizeVersionSyncKey, CurrentVersionValueSync);
        private static readonly RandomizeParameter RandomizeMonitorTypeId = new RandomizeParameter(RandomizeMonitorTypeIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeTestId = new RandomizeParameter(RandomizeTestIdKey, 1, 100);

        //*** KEEP INSTANCE VARIABLES AS PRIMITIVE TYPES ONLY...************ 
        //*** THIS CLASS WILL BE SERIALIZED WITH TRIVIAL SERIALIZATION... TO SERIALIZE YOUR OWN CLASS, SERIALIZE YOURSELF!!! IN YOUR OWN METHODS!!! ***
        //*** IN COPY CONSTRUCTOR ADD NEW MEMBERS HERE TOO ************ 
        byte _versionSync = CurrentVersionValueSync;
        byte _monitorTypeId;
        short _syntheticLocationId;
        long _testId;

        public byte MonitorTypeId
        {
            get => _monitorTypeId;
            set => _monitorTypeId = value;
        }

        public short SyntheticLocationId
        {
            get => _syntheticLocationId;
            set => _syntheticLocationId = value;
        }

        public long TestId
        {
            get => _testId;
            set => _testId = value;
        }

        public byte VersionSync
        {
            get => _versionSync;
            // Reads go through the version check so that data written by a newer layout is caught
            // here instead of being misread field by field.
            private set => _versionSync = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSync);
        }

        /// <summary>
        /// Each level adds its own count to the base size, so the array check covers the whole
        /// chain; with a base of 6 entries the total would be 10.
        /// </summary>
        public override int JsonSize => base.JsonSize + JsonSizeV1;

        /// <summary>
        /// No parameters needed for no-construction persistence
        /// </summary>
        public SynchronizedTestQueueFeederTestTime()
        {
        }

        /// <summary>
        /// Every field added to the class must be copied here as well, or copies will silently
        /// reset it to its default.
        /// </summary>
        public SynchronizedTestQueueFeederTestTime(SynchronizedTestQueueFeederTestTime copyFrom)
            : base(copyFrom)
        {
           _versionSync = copyFrom._versionSync;
            _monitorTypeId = copyFrom._monitorTypeId;
            _syntheticLocationId = copyFrom._syntheticLocationId;
            _testId = copyFrom._testId;
        }

        /// <summary>
        /// The version is not taken from testTime; it keeps the current sync version from the field
        /// initializer.
        /// </summary>
        public SynchronizedTestQueueFeederTestTime(byte monitorTypeId, short syntheticLocationId, long testId, TestQueueFeederTestTime testTime) : base(testTime)
        {
            _monitorTypeId = monitorTypeId;
            _syntheticLocationId = syntheticLocationId;
            _testId = testId;
        }

        /// <summary>
        /// MUST CALL BASE.METHOD FIRST... NOT LAST
        /// Mirror of Write!
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var retVal = TestQueueFeederTestTime.GetVersionParameters(version, parameters);
            // Runs after the base so the base parameters are collected first and this level's
            // version is layered on top, matching the write order.
            return RandomizeUtility.GetVersionParameters(version, retVal, CurrentVersionValueSync, RandomizeVersionSyncKey);
        }

        /// <summary>
        /// For sorting in a collection
        /// </summary>
        public int CompareTo(SynchronizedTestQueueFeederTestTime other)
        {
            // Orders by monitor type, then location, then test id. Base fields are not compared,
            // so two entries can sort as equal yet still be unequal under Equals.
            var retVal = _monitorTypeId.CompareTo(other._monitorTypeId);
            if (0 == retVal)
            {
                retVal = _syntheticLocationId.CompareTo(other._syntheticLocationId);
                if (0 == retVal)
                {
                    retVal = _testId.CompareTo(other._testId);
                }
            }
            return retVal;
        }

        /// <summary>
        /// MUST CALL BASE.METHOD FIRST... NOT LAST
        /// IF YOU WANT OTHER TYPES JUST CALL ANYMETHOD(BINARYWRITER) OR (BINARYREADER) AFTER CLASS IS INITIALIZED 
        /// IF YOU NEED A CONSTRUCTOR WITH PARAMETERS, YOU CAN MAKE ONE AND CALL THIS METHOD AFTER IN THAT CONSTRUCTOR ONLY
        /// THIS CLASS IS OPTIMIZED FOR ONLY ONE-TIME USE FOR IO. REUSING CLASSES YOU MUST MANUALLY CALL!!! (THIS IDEA IS USED TO IMPROVE CACHE PERFORMANCE)
        /// MIRROR OF ReadNoEndOfRecord!
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The version byte goes out before this level's fields so a reader can check it before
            // reading them.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSync, CurrentVersionValueSync));
            writer.Write(_monitorTypeId);
            // Written as 2 and 8 bytes; ReadNoEndOfRecord must read Int16 and Int64 in the same
            // order, and a width change breaks older streams.
            writer.Write(_syntheticLocationId);
            writer.Write(_testId);
        }

        /// <summary>
        /// MUST CALL BASE.METHOD FIRST... NOT LAST.
        /// IF YOU WANT OTHER TYPES JUST CALL ANYMETHOD(BINARYWRITER) OR (BINARYREADER) AFTER CLASS IS INITIALIZED
        /// IF YOU NEED A CONSTRUCTOR WITH PARAMETERS, YOU CAN MAKE ONE AND CALL THIS METHOD AFTER IN THAT CONSTRUCTOR ONLY
        /// THIS CLASS IS OPTIMIZED FOR ONLY ONE-TIME USE FOR IO. REUSING CLASSES YOU MUST MANUALLY CALL!!! (THIS IDEA IS USED TO IMPROVE CACHE PERFORMANCE)
        /// MIRROR OF WriteNoEndOfRecord!
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            // The base bytes come first in the stream, so the base must consume them before this
            // level reads its version.
            base.ReadNoEndOfRecord(reader);
            VersionSync = reader.ReadByte();
            _monitorTypeId = reader.ReadByte();
            _syntheticLocationId = reader.ReadInt16();
            _testId = reader.ReadInt64();
        }

        /// <summary>
        /// MUST CALL BASE.METHOD FIRST... NOT LAST.
        /// MIRROR OF ReadNoEndOfRecord!
        /// </summary>
        public override void Write(out JsonObject writer)
        {
            base.Write(out writer);
            var arrayObject = writer.ArrayObject;
            arrayObject.Add(new JsonObject(_versionSync));
            arrayObject.Add(new JsonObject(_monitorTypeId));
            arrayObject.Add(new JsonObject(_syntheticLocationId));
            arrayObject.Add(new JsonObject(_testId));
        }

        /// <summary>
        /// MUST CALL BASE.METHOD FIRST... NOT LAST.
        /// MIRROR OF INVERSE WriteNoEndOfRecord!
        /// </summary>
        public override void Read(JsonObject reader, ref int index)
        {
            base.Read(reader, ref index);
            var arrayObject = reader.ArrayObject;
            // The version is read before the size check so that an unsupported version is reported
            // first, ahead of a length mismatch.
            VersionSync = (byte)arrayObject[index++].IntegerObject;
            // Checked against the full derived size, base included, so a short array fails here
            // rather than indexing out of range below.
            reader.ValidateArray(JsonSize);
            _monitorTypeId = (byte)arrayObject[index++].IntegerObject;
            _syntheticLocationId = (short)arrayObject[index++].IntegerObject;
            _testId = (long)arrayObject[index++].IntegerObject;
        }

        public bool Equals(SynchronizedTestQueueFeederTestTime other)
        {
            // The base part is compared first, and this level's fields are checked only when it
            // already matches.
            var retVal = base.Equals(other);
            retVal = retVal && _versionSync.Equals(other._versionSync);
            retVal = retVal && _monitorTypeId.Equals(other._monitorTypeId);
            retVal = retVal && _syntheticLocationId.Equals(other._syntheticLocationId);
            retVal = retVal && _testId.Equals(other._testId);
            return retVal;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // Goes through the validating setter, so a randomized version outside what this class
            // can read is caught just as it is on deserialization.
            VersionSync = RandomizeUtility.RandomByte(parameters, RandomizeVersionSync);
            _monitorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMonitorTypeId);
            _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
            _testId = RandomizeUtility.RandomLong(parameters, RandomizeTestId);
        }
    }
}
