/*
 * Extends a generic Measurement counter with satisfied and tolerating counts, so that Apdex
 * results can be merged and scored. The counter itself lives in the base class. ApdexScore passes
 * it and the two counts to ApdexData.GenerateScore and scales the result to 0..1, and this value
 * is also the average reported through IAverageMeasurement. A binary record is the base record
 * followed by an Apdex version byte and the two counts, and reading must consume them in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    public class ApdexMeasurement : Measurement, IEquatable<ApdexMeasurement>, IAverageMeasurement
    {
        /// <summary>
        /// Version of the Apdex part of the record, kept apart from the base measurement's own
        /// version.
        /// </summary>
        public const byte CurrentVersionValueApdex = 1;
        public const string ClassName = "ApdexMeasurement";
        public const string RandomizeVersionApdexKey = ClassName + ".Version";
        public const string RandomizeCountSatisfiedKey = ClassName + ".CountSatisfied";
        public const string RandomizeCountToleratingKey = ClassName + ".CountTolerating";

        private uint _countSatisfied;
        private uint _countTolerating;
        /// <summary>
        /// Starts at the current version, so a new instance writes it without extra setup.
        /// </summary>
        private byte _versionApdex = CurrentVersionValueApdex;

        public ApdexMeasurement()
        {
        }
        public ApdexMeasurement(uint counter) :
            this(counter, 0, 0)
        {
        }
        public ApdexMeasurement(uint counter, uint countSatisfied, uint countTolerating) :
            base(counter)
        {
            _countSatisfied = countSatisfied;
            _countTolerating = countTolerating;
        }
        public ApdexMeasurement(ApdexMeasurement copyFrom) :
            base(copyFrom)
        {
            _versionApdex = copyFrom._versionApdex;
            _countSatisfied = copyFrom._countSatisfied;
            _countTolerating = copyFrom._countTolerating;
        }

        public uint CountSatisfied
        {
            get { return _countSatisfied; }
            set { _countSatisfied = value; }
        }

        public uint CountTolerating
        {
            get { return _countTolerating; }
            set { _countTolerating = value; }
        }

        public double ApdexScore
        {
            // Scaled from the byte score: counter 10, satisfied 6 and tolerating 2 give 70, so the
            // result is 0.7.
            get { return ApdexData.GenerateScore(_counter, _countSatisfied, _countTolerating) / 100.0; }
        }

        public byte VersionApdex
        {
            get { return _versionApdex; }
            // Values read from a record go through ValidateVersionForReading against the current
            // Apdex version.
            private set { _versionApdex = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueApdex); }
        }

        #region IAverageMeasurement Members

        public double? AverageNullable
        {
            // Null without samples, so an empty measurement is not reported as a score of 0.
            get { return (0 >= _counter) ? null : (double?)ApdexScore; }
        }

        public double? WeightedAverageNullable
        {
            // An Apdex score has no separate weighted form, so the plain average is returned.
            get { return AverageNullable; }
        }

        public double? MaxNullable
        {
            // A minimum and maximum have no meaning for a ratio of counts, so both are reported as
            // null.
            get { return null; }
        }

        public double? MinNullable
        {
            get { return null; }
        }

        #endregion

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Applies the base measurement's version parameters first, then the Apdex version key
            // on top of that result.
            IDictionary<string, RandomizeParameter> result = Measurement.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValueApdex, RandomizeVersionApdexKey);
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The Apdex version byte goes right after the base record and before the counts;
            // ValidateVersionForWriting takes the field by ref.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionApdex, CurrentVersionValueApdex));
            writer.Write(_countSatisfied);
            writer.Write(_countTolerating);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Reads in the same order as WriteNoEndOfRecord; the version goes through the private
            // setter.
            VersionApdex = reader.ReadByte();
            _countSatisfied = reader.ReadUInt32();
            _countTolerating = reader.ReadUInt32();
        }

        public override void Aggregate(IMeasurement measurement)
        {
            ApdexMeasurement apdexMeasurement = measurement as ApdexMeasurement;
            // A measurement of any other type is ignored entirely, including for the base counter,
            // so the counts and the counter change together.
            if (apdexMeasurement != null)
            {
                _countSatisfied += apdexMeasurement._countSatisfied;
                _countTolerating += apdexMeasurement._countTolerating;
                base.Aggregate(measurement);
            }
        }
        public override void Clear()
        {
            base.Clear();
            // Resets the counts along with the base state, so no counts remain from before.
            _countSatisfied = 0;
            _countTolerating = 0;
        }
        #region ICloneable Members

        public override object Clone()
        {
            return new ApdexMeasurement(this);
        }

        #endregion


        #region ILoggingMeasurement Members

        public override MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.Apdex; }
        }

        #endregion
        #region IEquatable<ApdexMeasurement> Members

        public bool Equals(ApdexMeasurement other)
        {
            bool equals =
                base.Equals(other) &&
                _versionApdex.Equals(other._versionApdex) &&
                _countSatisfied.Equals(other._countSatisfied) &&
                _countTolerating.Equals(other._countTolerating);
            return equals;
        }

        #endregion
        #region IRandomize Members

        private static readonly RandomizeParameter RandomizeVersionApdex = new RandomizeParameter(RandomizeVersionApdexKey, new long[] { CurrentVersionValueApdex });
        private static readonly RandomizeParameter RandomizeCountSatisfied = new RandomizeParameter(RandomizeCountSatisfiedKey, 250, 500);
        private static readonly RandomizeParameter RandomizeCountTolerating = new RandomizeParameter(RandomizeCountToleratingKey, 250, 500);

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            VersionApdex = RandomizeUtility.RandomByte(parameters, RandomizeVersionApdex);

            _countSatisfied = RandomizeUtility.RandomUInt(parameters, RandomizeCountSatisfied);
            _countTolerating = RandomizeUtility.RandomUInt(parameters, RandomizeCountTolerating);
            // Keeps the counts within the counter: with counter 300, a satisfied count of 400
            // becomes 300, and tolerating then becomes 0.
            if (_counter < _countSatisfied) _countSatisfied = (uint)Math.Max(0, _counter);
            if (_counter < _countSatisfied + _countTolerating) _countTolerating = (uint)Math.Max(0, _counter - _countSatisfied);
        }
        #endregion
        public void Aggregate(uint counter, uint countSatisfied, uint countTolerating)
        {
            // Adds raw totals to the counter and to both counts in one step, with no type check
            // and no version handling.
            _counter += counter;
            _countSatisfied += countSatisfied;
            _countTolerating += countTolerating;
        }
    }
}
