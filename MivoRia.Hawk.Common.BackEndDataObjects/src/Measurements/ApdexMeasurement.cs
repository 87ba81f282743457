/*
 * Keeps an Apdex-style tally: the inherited counter plus counts of satisfied and tolerating
 * samples, from which ApdexScore is derived. The binary writer and reader handle the base fields
 * first, then a version byte and the two counts, so both methods must keep the same order.
 * Aggregation adds counts from another ApdexMeasurement or from raw numbers, and Clear zeroes
 * them. Randomize fills the fields from keyed RandomizeParameter entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	[Serializable]
	[SuppressMessage("Microsoft.Naming", "CA1704")]
    public class ApdexMeasurement : Measurement, IEquatable<ApdexMeasurement>, IAverageMeasurement
    {
        #region Constants
		[SuppressMessage("Microsoft.Naming", "CA1704")]
		public const byte CurrentVersionValueApdex = 1;
		/// <summary>
		/// Hides the base ClassName, so the randomize keys below are prefixed with
		/// "ApdexMeasurement.".
		/// </summary>
		public new const string ClassName = "ApdexMeasurement";
		[SuppressMessage("Microsoft.Naming", "CA1704")]
		public const string RandomizeVersionApdexKey = ClassName + ".Version";
		public const string RandomizeCountSatisfiedKey = ClassName + ".CountSatisfied";
		public const string RandomizeCountToleratingKey = ClassName + "." + "CountTolerating";
		#endregion

		#region Parameters
		private static readonly RandomizeParameter RandomizeVersionApdex = new RandomizeParameter(RandomizeVersionApdexKey, 1);
		#endregion

		#region Fields
		private byte _versionApdex = CurrentVersionValueApdex;
        private uint _countSatisfied;
        private uint _countTolerating;

		private static readonly RandomizeParameter RandomizeCountSatisfied = new RandomizeParameter(RandomizeCountSatisfiedKey, 250, 500);
		private static readonly RandomizeParameter RandomizeCountTolerating = new RandomizeParameter(RandomizeCountToleratingKey, 250, 500);
		#endregion Parameters

		#region Properties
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

		[SuppressMessage("Microsoft.Naming", "CA1704")]
		public double ApdexScore => ApdexData.GenerateScore(_counter, _countSatisfied, _countTolerating) / 100d;

		[SuppressMessage("Microsoft.Naming", "CA1704")]
		public byte VersionApdex
        {
            get { return _versionApdex; }
            // The private setter sends every read or randomized version through the base check
            // against CurrentVersionValueApdex.
            private set { _versionApdex = ValidateVersionForReading(value, CurrentVersionValueApdex); }
        }

		public override MeasurementClassType MeasurementClass => MeasurementClassType.Apdex;
		#endregion

		#region IAverageMeasurement
		/// <summary>
		/// Returns null instead of a score when the counter is zero or less, so an empty
		/// measurement reports no value. The weighted average mirrors this, and min and max are
		/// always null.
		/// </summary>
		public double? AverageNullable => _counter <= 0L ? null : (double?)ApdexScore;
		public double? WeightedAverageNullable => AverageNullable;
		public double? MaxNullable => null;
		public double? MinNullable => null;
		#endregion

		#region Creation
		public ApdexMeasurement() {}

        public ApdexMeasurement(uint counter) : base(counter) {}

        public ApdexMeasurement(uint counter, uint countSatisfied, uint countTolerating) : base(counter)
        {
            _countSatisfied = countSatisfied;
            _countTolerating = countTolerating;
        }

        /// <summary>
        /// Clone relies on this constructor to copy the version and both counts on top of the base
        /// copy.
        /// </summary>
        public ApdexMeasurement(ApdexMeasurement copyFrom) : base(copyFrom)
        {
            _versionApdex = copyFrom._versionApdex;
            _countSatisfied = copyFrom._countSatisfied;
            _countTolerating = copyFrom._countTolerating;
        }
		#endregion

		#region Public methods
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> randomizer = Measurement.GetVersionParameters(version, parameters);
			return RandomizeUtility.GetVersionParameters(version, randomizer, CurrentVersionValueApdex, RandomizeVersionApdexKey);
		}
        #endregion

        #region Write methods
        /// <summary>
        /// The field order here is the wire format: base record, version byte, satisfied count,
        /// tolerating count. ReadNoEndOfRecord reads them back in the same order, so any change
        /// must be made in both methods.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The version field is passed by reference to the base writing check before its byte
            // is written.
            writer.Write(ValidateVersionForWriting(ref _versionApdex, CurrentVersionValueApdex));
            writer.Write(_countSatisfied);
            writer.Write(_countTolerating);
        }
        #endregion

        #region Read methods
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Assigning through the property validates the version byte before the counts are
            // read.
            VersionApdex = reader.ReadByte();
            _countSatisfied = reader.ReadUInt32();
            _countTolerating = reader.ReadUInt32();
        }
        #endregion

        #region IMeasurement methods
		/// <summary>
		/// Merges only another ApdexMeasurement. Any other measurement type is ignored, and the
		/// base counter is then left unchanged too. Counts are summed, so 3 satisfied plus 4
		/// satisfied gives 7.
		/// </summary>
		public override void Aggregate(IMeasurement measurement)
		{
			if (measurement is ApdexMeasurement apdexMeasurement)
			{
				_countSatisfied += apdexMeasurement._countSatisfied;
				_countTolerating += apdexMeasurement._countTolerating;

				base.Aggregate(measurement);
			}
		}

		public override void Clear()
		{
			base.Clear();
			_countSatisfied = 0;
			_countTolerating = 0;
		}

		public override object Clone()
		{
			return new ApdexMeasurement(this);
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Compares the base state, the version and both counts, so two measurements with the same
		/// score but different counts are not equal.
		/// </summary>
		public bool Equals(ApdexMeasurement other)
		{
			bool returnValue = base.Equals(other)
			                 && _versionApdex.Equals(other._versionApdex)
			                 && _countSatisfied.Equals(other._countSatisfied)
			                 && _countTolerating.Equals(other._countTolerating);
			return returnValue;
		}

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			VersionApdex = RandomizeUtility.RandomByte(parameters, RandomizeVersionApdex);
			_countSatisfied = RandomizeUtility.RandomUInt(parameters, RandomizeCountSatisfied);
			_countTolerating = RandomizeUtility.RandomUInt(parameters, RandomizeCountTolerating);
			if (_counter < _countSatisfied + _countTolerating)
			{
				_countTolerating += _countSatisfied + _countTolerating;
			}
		}

		/// <summary>
		/// Adds raw totals without an IMeasurement wrapper. It updates the inherited counter
		/// directly instead of calling base.Aggregate.
		/// </summary>
		public void Aggregate(uint counter, uint countSatisfied, uint countTolerating)
		{
			_counter += counter;
			_countSatisfied += countSatisfied;
			_countTolerating += countTolerating;
		}
		#endregion
	}
}
