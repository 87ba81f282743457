/*
 * Tracks a ratio whose numerator is the inherited counter and whose denominator is the number of
 * distinct string keys kept in a hash set. Adding a key adds it to the set and adds an increment
 * to the counter, so a repeated key raises the numerator but not the denominator. Merging two
 * measurements takes the union of their sets and sums their counters. Binary output appends its
 * own version byte, the set size and each key after the base measurement's fields, and reading
 * clears the set before refilling it. Comparison, equality and cloning are built on the ratio and
 * the set.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Collections;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Randomize;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	///     Unit testing: UniqueStringRatioMeasurementUnitTest
	/// </summary>
	/// Header version: 1.
	/// Header example1: "UniqueStringDenominatorRatioMeasurement.1.2.CountCounter.9.HashSetCount.2.Key.6.OrangeBookstand.6.NinthMiddle"
	/// The measurement reports the percentage(actually ratio) of unique keys during a period of time.
	/// The aggregation of the measurement happens at the hour or day level:
	/// if one of the key that appears in the measurement appears again in the aggregation than it will not increase the unique by 1
	public class UniqueStringDenominatorRatioMeasurement : Measurement, IComparable<UniqueStringDenominatorRatioMeasurement>,
		IEquatable<UniqueStringDenominatorRatioMeasurement>, IRandomize, IRatioMeasurement
	{
		public const byte CurrentVersionValueUniqueStringRatio = 1;
		public const string ClassName = "UniqueStringDenominatorRatioMeasurement";
		public const string RandomizeVersionUniqueStringRatioKey = ClassName + ".Version";
		public const string RandomizeHashSetCountKey = ClassName + ".HashSetCount";
		public const string RandomizeKeyKey = ClassName + ".Key";

		private const int DefaultHashSetSize = 101;

		private static readonly RandomizeParameter RandomizeVersionUniqueStringRatio =
			new RandomizeParameter(RandomizeVersionUniqueStringRatioKey, CurrentVersionValueUniqueStringRatio);

		private static readonly RandomizeParameter RandomizeHashSetCount =
			new RandomizeParameter(RandomizeHashSetCountKey, 0, 2);
		
		private static readonly RandomizeParameter RandomizeKey = new EnglishStringRandomizeParameter(RandomizeKeyKey, 8, 12);

		/// <summary>
		/// This version byte is separate from the base measurement's version and starts at the
		/// current value.
		/// </summary>
		private byte _versionUniqueString = CurrentVersionValueUniqueStringRatio;
		private HashSet<string> _hashSet;

		public byte VersionUniqueString
		{
			get { return _versionUniqueString; }
			private set
			{
				// Values coming from binary input or from randomizing are checked against the
				// current version here before being stored.
				_versionUniqueString =
					BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueUniqueStringRatio);
			}
		}


		/// <summary>
		/// The inherited counter, which grows by each increment passed to Aggregate.
		/// </summary>
		public long Numerator
		{
			get { return _counter; }
		}


		/// <remarks>
		///     The size of the hash set represents the number of unique keys during a period of time.
		/// </remarks>
		public long Denominator
		{
			get { return _hashSet.Count; }
		}

		/// <summary>
		/// Returns null for an empty set instead of dividing by zero; a counter of 6 over 3 unique
		/// keys gives 2.0.
		/// </summary>
		public override double? CounterNullable
		{
			get
			{
				if (0 >= _hashSet.Count)
				{
					return null;
				}
				return
					(double)_counter /
					_hashSet.Count;
			}
		}

		public override MeasurementClassType MeasurementClass => MeasurementClassType.UniqueStringDenominatorRatio;

		#region IRatioMeasurement Implementation

		public double? RatioNullable => CounterNullable; // alias

		#endregion

		#region Constructors

		/// Reason for the empty constructor: ReadMeasurementSerializeKey  and memory optimization in the speed.
		public UniqueStringDenominatorRatioMeasurement() : this(DefaultHashSetSize)
		{
		}

		public UniqueStringDenominatorRatioMeasurement(int capacity)
		{
			_hashSet = new HashSet<string>();
		}

		public UniqueStringDenominatorRatioMeasurement(HashSet<string> hashSet)
		{
			_hashSet = new HashSet<string>();
			foreach (var entry in hashSet)
			{
				_hashSet.Add(entry);
			}
		}

		/// <summary>
		/// The base constructor copies the inherited state; the keys are added to a fresh set, so
		/// the copy and the source can change independently.
		/// </summary>
		public UniqueStringDenominatorRatioMeasurement(UniqueStringDenominatorRatioMeasurement copyFrom) : base(copyFrom)
		{
			_versionUniqueString = copyFrom._versionUniqueString;
			_hashSet = new HashSet<string>();
			foreach (var key in copyFrom._hashSet)
			{
				_hashSet.Add(key);
			}
		}

		#endregion

		#region Public Routines

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
			IDictionary<string, RandomizeParameter> parameters)
		{
			// Version parameters for the base measurement are resolved first, then this class's
			// own version key is applied to the result.
			var newParameters = Measurement.GetVersionParameters(version, parameters);
			return RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueUniqueStringRatio,
				RandomizeVersionUniqueStringRatioKey);
		}

		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);

			// After the base fields it writes the version byte, an int count and then each key as
			// a variable-length string; ReadNoEndOfRecord reads them back in that order.
			writer.Write(
				BaseVersionedData.ValidateVersionForWriting(ref _versionUniqueString, CurrentVersionValueUniqueStringRatio));
			var count = _hashSet.Count;
			writer.Write(count);
			// An empty set writes only a count of 0.
			if (0 < count)
			{
				foreach (var entry in _hashSet)
				{
					BinaryFileUtility.WriteVarString1(writer, entry);
				}
			}
		}

		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);
			// The set is cleared first, so reading into a reused instance does not mix in its old
			// keys.
			_hashSet.Clear();
			VersionUniqueString = reader.ReadByte();
			var count = reader.ReadInt32();
			if (0 < count)
			{
				// One string variable is reused as the ref buffer for every read; duplicate
				// strings in the stream collapse into a single set entry.
				string key = null;
				for (var i = 0; i < count; i++)
				{
					BinaryFileUtility.ReadVarString1(reader, ref key);
					_hashSet.Add(key);
				}
			}
		}


		public override void Aggregate(IMeasurement measurement)
		{
			// Any measurement of another type, or null, is ignored without changing this instance.
			var uniqueStringRatioMeasurement = measurement as UniqueStringDenominatorRatioMeasurement;
			if (null == uniqueStringRatioMeasurement)
			{
				return;
			}
			Aggregate(uniqueStringRatioMeasurement);
		}

		/// <summary>
		/// Merging {a,b} with counter 3 and {b,c} with counter 2 gives {a,b,c} with counter 5, so
		/// the ratio is 5/3.
		/// </summary>
		public void Aggregate(UniqueStringDenominatorRatioMeasurement uniqueStringRatioMeasurement)
		{
			foreach (var key in uniqueStringRatioMeasurement._hashSet)
			{
				_hashSet.Add(key);
			}
			_counter += uniqueStringRatioMeasurement._counter;
		}

		public override void Clear()
		{
			base.Clear();
			_hashSet.Clear();
		}

		public override object Clone()
		{
			return new UniqueStringDenominatorRatioMeasurement(this);
		}

		public int CompareTo(object obj)
		{
			var other = obj as UniqueStringDenominatorRatioMeasurement;
			if (null == other)
			{
				return 1;
			}
			return CompareTo(other);
		}

		public int CompareTo(UniqueStringDenominatorRatioMeasurement other)
		{
			// A null ratio compares as 0, so a measurement with an empty set ranks the same as one
			// whose ratio is 0.
			return CounterNullable.GetValueOrDefault().CompareTo(other.CounterNullable.GetValueOrDefault());
		}

		public override bool Equals(object obj)
		{
			var other = obj as UniqueStringDenominatorRatioMeasurement;
			if (null == other)
			{
				return false;
			}
			return Equals(other);
		}

		public bool Equals(UniqueStringDenominatorRatioMeasurement other)
		{
			var equal = base.Equals(other)
			            && _versionUniqueString.Equals(other._versionUniqueString)
			            && _hashSet.Count.Equals(other._hashSet.Count);
			// The key sets are compared only when Counter is positive; otherwise equal counts are
			// enough. SetEquals does not depend on the enumeration order.
			if (equal && 0 < Counter)
			{
				equal = _hashSet.SetEquals(other._hashSet);
			}
			return equal;
		}

		public override int GetHashCode() // To prevent fxcop warning CA1036: OverrideMethodsOnComparable
		{
			return base.GetHashCode();
		}

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// The set is emptied before random keys are added; duplicate random strings collapse,
			// so the set can end up smaller than hashSetCount.
			Clear();
			base.Randomize(parameters);
			VersionUniqueString = RandomizeUtility.RandomByte(parameters, RandomizeVersionUniqueStringRatio);
			var hashSetCount = RandomizeUtility.RandomInt(parameters, RandomizeHashSetCount);
			for (var i = 0; i < hashSetCount; i++)
			{
				_hashSet.Add(RandomizeUtility.RandomString(parameters, RandomizeKey));
			}
		}

		public bool Contains(string key)
		{
			return _hashSet.Contains(key);
		}

		/// <summary>
		/// Calling this twice with "x" gives counter 2 and denominator 1, so the ratio is 2.0.
		/// </summary>
		public void Aggregate(string key, int increment = 1)
		{
			_hashSet.Add(key);
			_counter += increment;
		}

		#endregion
	}
}
