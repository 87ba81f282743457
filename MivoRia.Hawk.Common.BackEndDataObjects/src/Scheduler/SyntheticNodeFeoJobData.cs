namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Interfaces.Core;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using bool8 = System.Boolean;
    using byte8 = System.Byte;
    using int32 = System.Int32;
    using int64 = System.Int64;

    /// <summary>
    /// Inherits from BaseSpecialTestRunData to add special functionality for FEO Tests.
    /// </summary>
    public class SyntheticNodeFeoJobData : BaseSpecialTestRunData, ICloneable, IEquatable<SyntheticNodeFeoJobData>, IKey, IRandomize
    {
        /// <summary>
        /// The unique class-name of this object.
        /// </summary>
        public const string ClassName = "SyntheticNodeFeoJobData";

        /// <summary>
        /// Version 1 - the FEO Version
        /// </summary>
        public const byte8 CurrentVersionValueFeo = 1;

        /// <summary>
        /// The randomization parameter for the Version: only version 1 is allowed.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("BaseSpecialTestRunData.Version", new long[] { 1L });

        /// <summary>
        /// Specifies which version the objects should start out with.
        /// </summary>
        public override byte8 CurrentVersion
        {
            get { return CurrentVersionValueFeo; }
        }

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public SyntheticNodeFeoJobData()
        {
        }

        /// <summary>
        /// Initializing constructor.
        /// </summary>
        public SyntheticNodeFeoJobData(int64 testId, bool8 isInstantaneous, DateTime testChangeDate)
            : base(testId, isInstantaneous, testChangeDate)
        {
        }

        /// <summary>
        /// Copy constructor.  Since this object is immutable, this method creates a 
        /// clone of the object.
        /// </summary>
        /// <param name="copyFrom">Object to copy from.</param>
        public SyntheticNodeFeoJobData(SyntheticNodeFeoJobData copyFrom)
                : base(copyFrom)
        {
        }

        /// <summary>
        /// Returns a Dictionary of parameters which describe the type 
        /// that gets randomized, e.g. tells the ParameterRandomCollection how to 
        /// read ones consistent with the rest of this object.
        /// </summary>
        /// <param name="version">The version of the parameter set.</param>
        /// <param name="parameters">The parameters dictionary to add to.</param>
        /// <returns>The parameters dictionary for the given version.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte8 version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValueFeo, RandomizeVersionKey);
        }

        /// <summary>
        /// Comes from the ICloneable interface.  This is needed for the dictionaries and lists.
        /// </summary>
        /// <returns>A new object being a clone of this object.</returns>
        public override object Clone()
        {
            return CloneThreadSafe();
        }

        /// <summary>
        /// This creates a cloned object to itself.
        /// </summary>
        /// <returns>A new SyntheticNodeFeoJobData object being a clone of this object.</returns>
        public SyntheticNodeFeoJobData CloneThreadSafe()
        {
            lock (_lockObject)
            {
                return new SyntheticNodeFeoJobData(this);
            }
        }

        /// <summary>
        /// This is a write-to-binary-file method.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            // The base record is written first; Read must consume the fields in exactly this
            // order.
            base.Write(writer);

            byte8 version = Version;    // ensure we save out what we know how to read in - the version!

            writer.Write(TestId);
            writer.Write(_isInstantaneous);
            BinaryFileUtility.WriteDateTime(writer, TestChangeDateUtc);

            // The counters, timestamps and list are written under the object lock so one record
            // never mixes values from before and after a concurrent HandleResponse.
            lock (_lockObject)
            {
                writer.Write(CountUpdates);
                writer.Write(CountFailures);
                BinaryFileUtility.WriteDateTime(writer, MostRecentResponseUtc);
                BinaryFileUtility.WriteDateTime(writer, MostRecentAttemptUtc);
                BinaryFileUtility.WriteDateTime(writer, NextAttemptUtc);

                // CurrentConsecutiveFailures is now used for FEO Tests.
                writer.Write(CountCurrentConsecutiveFailures);

                // A nullable is written so that "no machine" survives a round trip distinct from
                // machine 0.
                BinaryFileUtility.WriteNullable(writer, MachineId);

                // Now, a List<>
                BinaryFileUtility.WriteArray2<DatedResult>(writer, _mostRecentAttemptDatesUtc.ToArray());
            }

            // WHEN YOU ADD NEW DATA:
            // When adding new data... unless there are a lot of changes, it is easier on the IT people
            // to INCREMENT the version and rewrite the entire module so there are not two Read and Write 
            // modules floating around to keep track of.  Once they are unit tested, is is hard to keep debugging 
            // issues straight in what function/data is associated with what.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// This is a read-from-binary-file method.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // No lock is taken here, so this is only valid on an object that other threads cannot
            // yet see.
            base.Read(reader);

            byte8 version = Version;    // ensure we watch what data we know how to read in - the version!

            // Read in base-class value/variables first!
            _testId              = reader.ReadInt64();
            _isInstantaneous     = reader.ReadBoolean();
            BinaryFileUtility.ReadDateTime(reader, ref _testChangeDateUtc);
            _countUpdates        = reader.ReadInt32();
            _countFailures       = reader.ReadInt32();
            BinaryFileUtility.ReadDateTime(reader, ref _mostRecentResponseUtc);
            BinaryFileUtility.ReadDateTime(reader, ref _mostRecentAttemptUtc);
            BinaryFileUtility.ReadDateTime(reader, ref _nextAttemptUtc);

            // _countCurrentConsecutiveFailures is now used for FEO Tests.
            _countCurrentConsecutiveFailures = reader.ReadByte();

            BinaryFileUtility.ReadNullable(reader, out _machineId);

            // Now, we read in a List<>
            ReadMostRecentAttemptDates(reader);

            // WHEN YOU ADD NEW DATA:
            // When adding new data... unless there are a lot of changes, it is easier on the IT people
            // to INCREMENT the version and rewrite the entire module so there are not two Read and Write 
            // modules floating around to keep track of.  Once they are unit tested, is is hard to keep debugging 
            // issues straight in what function/data is associated with what.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        //
        // IEquatable
        //

        /// <summary>
        /// This is a method to determine whether the objects are equal or not.
        /// </summary>
        /// <param name="other">The given object to test for being equal to this one.</param>
        /// <returns>A test to validate whether the given object is equal to this or not.</returns>
        public bool Equals(SyntheticNodeFeoJobData other)
        {
            return base.Equals(other);
        }

        /// <summary>
        /// Overriden from base-class.
        /// </summary>
        /// <param name="parameters">The given parameters to set the Machine ID bounds.</param>
        protected override void RandomizeMachine(IDictionary<string, RandomizeParameter> parameters)
        {
            this._machineId = RandomizeUtility.RandomInt(parameters, RandomizeMachineId);
            // Any non-positive random id becomes null, matching real data where no machine has
            // answered yet.
            if (this._machineId <= 0)
            {
                this._machineId = null;
            }
        }

        /// <summary>
        /// Overridden from the base class BaseSpecialTestRunData:
        /// Generates a random Version, which can only be 1 at this point.
        /// </summary>
        /// <param name="parameters">The given parameters to set the version number to.</param>
        protected override void RandomizeVersionNumber(IDictionary<string, RandomizeParameter> parameters)
        {
            // The parameter allows only the value 1, so randomized objects always carry version 1.
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
        }

        /// <summary>
        /// Sets up parameters for randomization using the randomize unit tests:
        /// Handles the attempt dates list.
        /// </summary>
        /// <param name="parameters">The given parameters to set the version number to.</param>
        protected override void RandomizeHook(IDictionary<string, RandomizeParameter> parameters)
        {
            RandomizeMostRecentAttemptDates(parameters);
        }

        /// <summary>
        /// Provides a mechanism to update the FEO Test's unique data after the response has been received
        /// from a Monitor Server.
        /// </summary>
        /// <param name="utcNow">UTC "now" to use for the JobData's timestamps.</param>
        /// <param name="machineId">Which Monitor Server responded.</param>
        /// <returns>Returns if the object handled the response or not.</returns>
        /// <param name="isSuccess">If true then handle the success of the attempt, otherwise handle the failure of the attempt.</param>
        public bool HandleResponse(DateTime utcNow, int32 machineId, bool8 isSuccess = true)
        {
            lock (_lockObject)
            {
                if (isSuccess)
                {
                    // Only a success updates the response details; a failure is recorded only
                    // through the counters below.
                    HandleSuccessfulResponse(utcNow, machineId);
                }

                IncrementCounters(isSuccess);

                // Returns isSuccess, so a handled failure still returns false.
                return isSuccess;
            }
        }
    }
}
