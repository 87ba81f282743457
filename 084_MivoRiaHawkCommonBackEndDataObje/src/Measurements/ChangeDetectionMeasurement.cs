/*
 * Counts how many times an observed value changes over time. AggregateValue adds each observation
 * with its timestamp, location id and step index, and Aggregate appends another instance's
 * observations. CalculateChanges sorts the observations chronologically, counts the adjacent pairs
 * whose values differ, and caches the result in _countChangesHold until the list changes again.
 * Counter and its variants are computed from that count. Serialization, copying and equality cover
 * only the base fields and the version byte; the observation list is left out of all three.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	public class ChangeDetectionMeasurement : Measurement, IEquatable<ChangeDetectionMeasurement>
	{
		#region Constants

		public const byte CurrentVersionValueChangeDetection = 1;
		public const string ClassName = "ChangeDetectionMeasurement";
		public const string RandomizeVersionChangeDetectionKey = ClassName + ".Version";
		public const string RandomizeDictionaryCountKey = ClassName + ".DictionaryCount";
		public const string RandomizeKeyKey = ClassName + ".Key";

		private static readonly RandomizeParameter RandomizeVersionChangeDetection = new RandomizeParameter(RandomizeVersionChangeDetectionKey, 1);
		private static readonly RandomizeParameter RandomizeDictionaryCount = new RandomizeParameter(RandomizeDictionaryCountKey, 0, 2);
		private static readonly RandomizeParameter RandomizeKey = new RandomizeParameter(RandomizeKeyKey, 0, long.MaxValue);

		#endregion

		/// <summary>
		/// One observation, sortable by time and then by location and step.
		/// </summary>
		public class ChangeDetectionData : IComparable<ChangeDetectionData>
		{
			#region Properties

			public int SyntheticLocationId { get; set; }
			public ushort StepIndex { get; set; }
			public DateTime TimestampUtc { get; set; }
			public object Value { get; set; }

			#endregion

			#region Constructors

			public ChangeDetectionData(object value, DateTime timestampUtc, int syntheticlocationId = 0, ushort stepIndex = 0)
			{
				Value = value;
				TimestampUtc = timestampUtc;
				SyntheticLocationId = syntheticlocationId;
				StepIndex = stepIndex;
			}

			#endregion

			#region Methods

			/// <summary>
			/// Ties on the timestamp are broken by location id and then by step index, so two
			/// entries with equal timestamps from locations 3 and 1 sort location 1 first.
			/// </summary>
			public int CompareTo(ChangeDetectionData other)
			{
				int retval;
				retval = TimestampUtc.CompareTo(other.TimestampUtc);
				if (retval == 0)
				{
					retval = SyntheticLocationId.CompareTo(other.SyntheticLocationId);
					if (retval == 0)
						retval = StepIndex.CompareTo(other.StepIndex);
				}
				return retval;
			}

			#endregion
		}

		#region Member Variables

		private byte _versionChangeDetection = CurrentVersionValueChangeDetection;

		/// <summary>
		/// Holds observations in insertion order until CalculateChanges sorts it in place.
		/// </summary>
		private List<ChangeDetectionData> _listChangeDetectionData = new List<ChangeDetectionData>();

		private bool _permitNullChanges;
		/// <summary>
		/// Cached change count, where null means stale; every change to the list resets it.
		/// </summary>
		private long? _countChangesHold;

		#endregion

		#region Properties

		public int CountChangeDetectionData => _listChangeDetectionData?.Count ?? 0;

		public List<ChangeDetectionData> ListChangeDetectionData
		{
			get { return _listChangeDetectionData; }
			// A null assignment is ignored, so the list is never null, and a new list invalidates
			// the cache.
			set { if (null != value) { _listChangeDetectionData = value; _countChangesHold = null; } }
		}

		public bool PermitNullValues
		{
			get { return _permitNullChanges; }
			set { _permitNullChanges = value; }
		}

		public byte VersionChangeDetection
		{
			get { return _versionChangeDetection; }
			private set { _versionChangeDetection = ValidateVersionForReading(value, CurrentVersionValueChangeDetection); }
		}

		/// <summary>
		/// Reading Counter calls CalculateChanges, which can reorder the list; it yields 0 when
		/// there are no observations.
		/// </summary>
		public override long Counter { get { return (long)(CounterNullable ?? 0); } set { base.Counter = value; } }
		public override double CounterDouble { get { return CounterNullable ?? 0; } set { base.CounterDouble = value; } }
		public override double? CounterNullable => (0 < CountChangeDetectionData) ? CalculateChanges() : default(double?);
		public override MeasurementClassType MeasurementClass => MeasurementClassType.ChangeDetection;

		#endregion
		#region Constructor

		public ChangeDetectionMeasurement()
		{
		}

		public ChangeDetectionMeasurement(bool permitNullValues)
		{
			_permitNullChanges = permitNullValues;
		}

		/// <summary>
		/// Copy Constructor only copies the Counter and not the Statistics
		/// </summary>
		/// <param name="copyFrom"></param>
		public ChangeDetectionMeasurement(ChangeDetectionMeasurement copyFrom)
			: base(copyFrom)
		{
			// The observation list and the null-permission flag are not copied, so a clone starts
			// with no change data and rejects null values.
			_versionChangeDetection = copyFrom._versionChangeDetection;
		}

		#endregion

		#region Methods

		public static new IDictionary<string, RandomizeParameter> GetVersionParameters(
				byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> retval = Measurement.GetVersionParameters(version, parameters);
			return RandomizeUtility.GetVersionParameters(version, retval, CurrentVersionValueChangeDetection, RandomizeVersionChangeDetectionKey);
		}

		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);

			// Only the version byte follows the base record; the observations are not written.
			writer.Write(ValidateVersionForWriting(ref _versionChangeDetection, CurrentVersionValueChangeDetection));
		}

		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);
			VersionChangeDetection = reader.ReadByte();
		}

		public override object Clone()
		{
			return new ChangeDetectionMeasurement(this);
		}

		public override void Clear()
		{
			base.Clear();
			_countChangesHold = null;
			// The list and the cache are reset together, so the count cannot go stale.
			_listChangeDetectionData.Clear();
		}

		public bool Equals(ChangeDetectionMeasurement other)
		{
			// Equality ignores the observation lists.
			bool retval = base.Equals(other) && _versionChangeDetection.Equals(other._versionChangeDetection);
			return retval;
		}

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			base.Randomize(parameters);
			VersionChangeDetection = RandomizeUtility.RandomByte(parameters, RandomizeVersionChangeDetection);
		}

		// You might want to care about this in cases like, the previous value of the 
		// measurement has irrelevant timestamps and needs to be aggregated into this one.
		public override void Aggregate(IMeasurement measurement)
		{
			// Appends the same entry objects rather than copies, and resets the cache so the next
			// count re-sorts the combined list; any other kind of measurement is ignored.
			ChangeDetectionMeasurement rhs = measurement as ChangeDetectionMeasurement;
			if (null != rhs && 0 < rhs.CountChangeDetectionData)
			{
				_countChangesHold = null;
				_listChangeDetectionData.AddRange(rhs._listChangeDetectionData);
			}
		}

		public override void Aggregate(long value)
		{
			// Doesn't make sense to use this.
		}

		public void AggregateValue(object value, DateTime timestampUtc, int syntheticLocationId = 0, ushort stepIndex = 0)
		{
			// Null values are dropped unless permitted; when they are permitted, null counts as a
			// value distinct from any non-null one.
			if (null == value && !_permitNullChanges)
				return;
			_countChangesHold = null;
			_listChangeDetectionData.Add(new ChangeDetectionData(value, timestampUtc, syntheticLocationId, stepIndex));
		}

		public long CalculateChanges()
		{
			if (!_countChangesHold.HasValue)
			{
				int startingIndex;
				int count = _listChangeDetectionData.Count;
				int changeCount = 0;
				// With fewer than two observations there is nothing to compare, so the count is 0.
				if (1 < count)
				{
					object currentValue;
					// Sorting first makes the comparisons follow chronological order, whatever the
					// insertion order was.
					_listChangeDetectionData.Sort();
					startingIndex = 0;
					currentValue = _listChangeDetectionData[startingIndex].Value;
					for (int i = 1; i < count; ++i)
					{
						object value = _listChangeDetectionData[i].Value;
						// Values A, A, B, A give two changes (A to B, then B to A); Object.Equals
						// compares boxed values by type too, so a boxed int 5 and a boxed long 5
						// count as a change.
						if (!Object.Equals(value, currentValue))
						{
							changeCount++;
							currentValue = value;
						}
					}
				}
				// Stores the count in the base counter as well as in the cache.
				Counter = changeCount;
				_countChangesHold = changeCount;
			}
			return _countChangesHold.Value;
		}

		#endregion
	}
}
