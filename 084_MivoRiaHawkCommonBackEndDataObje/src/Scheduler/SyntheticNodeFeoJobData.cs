/*
 * Holds one FEO test's cached scheduling state on top of BaseSpecialTestRunData and adds its
 * binary record layout, cloning, randomization hooks and response handling. Write and Read must
 * stay field-for-field in the same order and types, with 1 as the current version. Cloning, the
 * response fields in Write, and HandleResponse all take the base _lockObject, so copies, saved
 * records and counter updates do not interleave for the same entry.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.Community;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <inheritdoc />
    /// <summary>
    /// Data stored in memory pertaining to one Data Object from the: 
    /// SYNTHETIC_NODE_FEO_JOB table.
    /// </summary>
    public class SyntheticNodeFeoJobData
        : BaseSpecialTestRunData, IEquatable<SyntheticNodeFeoJobData>
    {
        #region Version Support

        public const byte CurrentVersionValueFeo = 1;
        public override byte CurrentVersion { get { return CurrentVersionValueFeo; } }

        /// <summary>
        /// Randomized data always gets version 1, the only value in the list.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion
            = new RandomizeParameter(
                nameof(BaseSpecialTestRunData) + "."
                + nameof(Version),
                new long[] { 1 });

        #endregion Version Support

        public const string ClassName = nameof(SyntheticNodeFeoJobData);

        #region Constructor

        public SyntheticNodeFeoJobData() { }

        public SyntheticNodeFeoJobData(
            long testId, bool isInstantaneous, DateTime testChangeDate)
            : base(testId, isInstantaneous, testChangeDate) { }

        public SyntheticNodeFeoJobData(SyntheticNodeFeoJobData copyFrom)
            : base(copyFrom) { }

        #endregion Constructor

        public static IDictionary<string, RandomizeParameter>
            GetVersionParameters(
                byte version,
                IDictionary<string, RandomizeParameter>
                    parameters)
        {
            // Delegates to RandomizeUtility, passing the requested version, the parameters, 1 and
            // the base class's RandomizeVersionKey.
            return RandomizeUtility.GetVersionParameters(version,
                                                         parameters, 1,
                                                         RandomizeVersionKey);
        }

        #region IClonable Members

        public override object Clone()
        {
            // Goes through CloneThreadSafe so the copy constructor reads the fields under
            // _lockObject.
            return CloneThreadSafe();
        }

        public SyntheticNodeFeoJobData CloneThreadSafe()
        {
            lock (_lockObject)
            {
                return new SyntheticNodeFeoJobData(this);
            }
        }

        #endregion IClonable Members

        #region IO Stream

        public override void Write(BinaryWriter writer)
        {
            // Field order here defines the cache file record, and Read must consume the same types
            // in the same order. For example, TestId comes back with ReadInt64 and the
            // consecutive-failure count with ReadByte.
            base.Write(writer);

            // Pushback scheduled tests data
            writer.Write(TestId);
            writer.Write(_isInstantaneous);

            BinaryFileUtility.WriteDateTime(writer, TestChangeDateUtc);

            // Data Stuff for HandleJobData Response
            lock (_lockObject)
            {
                writer.Write(CountUpdates);
                writer.Write(CountFailures);
                BinaryFileUtility.WriteDateTime(writer, MostRecentResponseUtc);

                BinaryFileUtility.WriteDateTime(writer, MostRecentAttemptUtc);
                BinaryFileUtility.WriteDateTime(writer, NextAttemptUtc);
                writer.Write(CountCurrentConsecutiveFailures);

                BinaryFileUtility.WriteNullable(writer, MachineId);
                BinaryFileUtility.WriteArray2(writer, _mostRecentAttemptDatesUtc.ToArray());
            }

            // The end-of-record marker is checked by ReadEndOfRecord on load.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Pushback scheduled tests data
            _testId = reader.ReadInt64();
            _isInstantaneous = reader.ReadBoolean();

            BinaryFileUtility.ReadDateTime(reader, ref _testChangeDateUtc); 

            // Data Stuff for HandleJobData Response
            _countUpdates = reader.ReadInt32();
            _countFailures = reader.ReadInt32();
            BinaryFileUtility.ReadDateTime(reader, ref _mostRecentResponseUtc);
            BinaryFileUtility.ReadDateTime(reader, ref _mostRecentAttemptUtc);
            BinaryFileUtility.ReadDateTime(reader, ref _nextAttemptUtc);
            _countCurrentConsecutiveFailures = reader.ReadByte();

            BinaryFileUtility.ReadNullable(reader, out _machineId);
            ReadMostRecentAttemptDates(reader);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion IO Stream

        #region IEquatable<SyntheticNodeFeoJobData> Members

        public bool Equals(SyntheticNodeFeoJobData other)
        {
            // Equality is whatever the base class defines; no FEO-specific fields take part.
            return base.Equals(other);
        }

        #endregion IEquatable<SyntheticNodeFeoJobData> Members

        #region Hawk Randomize implementation

        protected override void RandomizeMachine(IDictionary<string, RandomizeParameter> parameters)
        {
            _machineId = RandomizeUtility.RandomInt(
                parameters,
                RandomizeMachineId);
            // Non-positive random values become null, so 0 or -3 leave no machine id.
            if (0 >= _machineId) _machineId = null;
        }

        /// <inheritdoc/>
        protected override void RandomizeVersionNumber(
            IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(
                parameters,
                RandomizeVersion);
        }

        /// <inheritdoc />
        /// <summary>
        /// Randomizes the most recent attempt dates.
        /// </summary>
        /// <param name="parameters"></param>
        protected override void RandomizeHook(IDictionary<string, RandomizeParameter> parameters)
        {
            RandomizeMostRecentAttemptDates(parameters);
        }

        #endregion Hawk Randomize implementation

        public bool HandleResponse(DateTime utcNow, int machineId, bool isSuccess=true)
        {
            lock (_lockObject)
            {
                // Only a success records the machine and response time. Both outcomes update the
                // counters, all under one lock so concurrent responses for the same test do not
                // lose counts. The return value is isSuccess unchanged.
                if (isSuccess)
                    HandleSuccessfulResponse(utcNow, machineId);

                // Responses don't necessarily come back in the same order that they were sent out.
                // So we have to just count items as we receive responses.

                // Update Request-Response Counters
                IncrementCounters(isSuccess);
            }
            return isSuccess;
        }
    }
}
