using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// This class stores the state and history of a given synthetic-node emulated-plus target,
    /// including the most recent MiniHarLog of its SNE-Plus run.
    /// </summary>
    /// <inheritdoc />
    public class SyntheticNodeEmulatedPlusJobData : BaseSpecialTestRunData, ICloneable, IEquatable<SyntheticNodeEmulatedPlusJobData>, IKey, IRandomize
    {
        /// <summary>
        /// The string constant denoting this class's name.
        /// </summary>
        public const string ClassName = "SyntheticNodeEmulatedPlusJobData";

        /// <summary>
        /// This is the current version.
        /// </summary>
        public const byte CurrentVersionValueEmulatedPlus = (byte)3;
        
        /// <inheritdoc/>
        public override byte CurrentVersion => CurrentVersionValueEmulatedPlus;

        /// <summary>
        /// This is returns the MiniHarLog of the SNE-Plus run.  Set to null to reset the instance.
        /// </summary>
        MiniHarLog _miniHarLog;

        /// <summary>
        /// Returns the associated MiniHarLog of the SNE-Plus run.  Set to null to reset the instance.
        /// </summary>
        public MiniHarLog MiniHarLogObject
        {
            // Access goes through _lockObject so that Write, Clone and HandleResponse see the log
            // and the counters change together.
            get { lock(_lockObject) { return _miniHarLog; } }
            set { lock (_lockObject) { _miniHarLog = value; } }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public SyntheticNodeEmulatedPlusJobData()
        {
        }

        /// <summary>
        /// Parameterized constructor to make a new object for cache.
        /// </summary>
        public SyntheticNodeEmulatedPlusJobData(long testId, bool isInstantaneous, DateTime testChangeDate) : base(testId, isInstantaneous, testChangeDate)
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public SyntheticNodeEmulatedPlusJobData(SyntheticNodeEmulatedPlusJobData copyFrom) : base(copyFrom)
        {
            // No lock required for 'copyFrom' - it's being copied and discarded upon this action.
            _miniHarLog = copyFrom._miniHarLog;
        }

        #region Randomize

        /// <summary>
        /// Random test data only ever uses the current version, 3, so all the version-gated fields
        /// are covered.
        /// </summary>
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("BaseSpecialTestRunData.Version", new long[] { CurrentVersionValueEmulatedPlus });

        /// <summary>
        /// Gets all the extra parameters for the current/highest version of this object.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            parameters = RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValueEmulatedPlus, RandomizeVersionKey);
            return parameters;
        }

        /// <summary>
        /// Randomizes the machineid.
        /// </summary>
        protected override void RandomizeMachine(IDictionary<string, RandomizeParameter> parameters)
        {
            // The machine id is stored only from version 2 on. Random values of 0 or less become
            // null so they match what Read gives when no id is stored.
            if (1 < Version)
            {
                _machineId = RandomizeUtility.RandomInt(parameters, BaseSpecialTestRunData.RandomizeMachineId);
                if (_machineId <= 0)
                {
                    _machineId = null;
                }
            }
        }

        /// <summary>
        /// This is for derived classes to override to provide something random per version update.
        /// </summary>
        protected override void RandomizeVersionNumber(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
        }

        /// <summary>
        /// This is for derived classes to override to provide something random per version update.
        /// </summary>
        protected override void RandomizeHook(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version 3 added the list of recent attempt dates, so it is randomized only for
            // version 3 and higher.
            if (2 < Version)
            {
                RandomizeMostRecentAttemptDates(parameters);
            }
        }

        #endregion

        #region Append Monitor Content

        /// <summary>
        /// This is for derived classes to add additional parameters to the list of all properties
        /// that are written to the query-able 'status app/port' for this type of object.
        /// </summary>
        protected override void AppendMonitorContentHook(HtmlWriter writer, MonitorFormat format)
        {
            // Expectation is that the only output should be a table row with KeyValue() pairs.
            if (_miniHarLog != null)
            {
                // The log field is read without _lockObject, so the page can show a log that is
                // replaced right after it is read.
                writer.TableKeyValueRecord(@"Mini-Har-Log", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _miniHarLog));
            }
        }

        #endregion

        /// <summary>
        /// This object is  clone-able.
        /// </summary>
        public override object Clone() => CloneThreadSafe();

        /// <summary>
        /// Creates a thread-safe clone of this object.
        /// </summary>
        public SyntheticNodeEmulatedPlusJobData CloneThreadSafe()
        {
            lock (_lockObject)
            {
                // The clone is made under this object's lock, so the copy constructor can read
                // copyFrom without its own lock. The MiniHarLog reference is shared, not
                // deep-copied.
                return new SyntheticNodeEmulatedPlusJobData(this);
            }
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // The field order and the version gates here must match Read exactly. A new field
            // needs a higher version and must be added at the end of both methods.
            byte version = Version;
            writer.Write(TestId);
            // Test id, instant flag and change date are written outside the lock, because they
            // only change when Read runs.
            writer.Write(_isInstantaneous);
            writer.WriteDateTime(TestChangeDateUtc);
            lock (_lockObject)  // Synchronize updates.
            {
                writer.Write(CountUpdates);
                writer.Write(CountFailures);
                writer.WriteDateTime(MostRecentResponseUtc);
                writer.WriteDateTime(MostRecentAttemptUtc);
                writer.WriteDateTime(NextAttemptUtc);
                writer.Write(CountCurrentConsecutiveFailures);
                writer.WriteObject(_miniHarLog);    // Assume this is an IBinaryWriter.
                if (1 < version) { writer.WriteNullable(MachineId); }
                if (2 < version) { writer.WriteArray2(_mostRecentAttemptDatesUtc.ToArray()); }
            }
            writer.WriteEndOfRecord();
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            byte version = Version;
            // The machine id is cleared first, so version 1 records, which have no machine id,
            // load with null instead of a stale value.
            MachineId = null;
            _testId = reader.ReadInt64();
            _isInstantaneous = reader.ReadBoolean();
            reader.ReadDateTime(ref _testChangeDateUtc);
            _countUpdates = reader.ReadInt32();
            _countFailures = reader.ReadInt32();
            reader.ReadDateTime(ref _mostRecentResponseUtc);
            reader.ReadDateTime(ref _mostRecentAttemptUtc);
            reader.ReadDateTime(ref _nextAttemptUtc);
            // The consecutive-failure count is read back with ReadByte, so the writer must write
            // it as a single byte for the stream to stay in step.
            _countCurrentConsecutiveFailures = reader.ReadByte();
            reader.ReadObject(ref _miniHarLog);
            if (1 < version) { reader.ReadNullable(out _machineId); }
            if (2 < version) { ReadMostRecentAttemptDates(reader); }

            reader.ReadEndOfRecord();
        }

        /// <inheritdoc />
        public bool Equals(SyntheticNodeEmulatedPlusJobData other) => base.Equals(other) && ObjectUtility.Equals(_miniHarLog, other._miniHarLog);

        #region Store/Update Data

        /// <summary>
        /// Stores a given mini-har-log in the cache.
        /// </summary>
        /// <param name="miniHarLog">The result of an SNE-Plus test.</param>
        /// <param name="utcNow">The time the miniHarLog is being updated.</param>
        /// <param name="machineId">Used to store the machine-id near the end of this objects lifetime in its .cache.</param>
        /// <remarks>Synchronized.</remarks>
        /// <returns>true if stored, false otherwise.</returns>
        public bool HandleResponse(MiniHarLog miniHarLog, DateTime utcNow, int machineId)
        {
            // Success is decided before the lock is taken. A null log counts as a failure, and the
            // previously stored log is kept.
            bool success = (miniHarLog != null && miniHarLog.IsSuccess);
            lock (_lockObject)  // Synchronize updates.
            {
                if (success)
                {
                    _miniHarLog = miniHarLog;
                    HandleSuccessfulResponse(utcNow, machineId);
                }

                // The counters change whether or not the call succeeds, and inside the same lock
                // as the log, so a writer never sees a new log with old counts.
                IncrementCounters(success);
            }
            return success;
        }


        #endregion
    }
}
