/*
 * Holds a numerator and a denominator and derives a ratio and a percentage from them whenever they
 * are read. It also moves the pair through binary records, a three-element JSON array,
 * randomization and an HTML monitor view. Aggregate sums both parts, so repeated calls build a
 * pooled ratio, and Clear resets the pair so it can be reused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements {
	[DataContract]
	public class RatioData : BaseVersionedData, ICloneable, IEquatable<RatioData>, IJsonReaderWriter, IRandomize {
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "RatioData";
		public const string RandomizeVersionKey = "RatioData.Version";
		public const string RandomizeDenominatorKey = "RatioData.Denominator";
		public const string RandomizeNumeratorKey = "RatioData.Numerator";
		private const int JsonSizeV1 = 3;
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeDenominator = new RandomizeParameter(RandomizeDenominatorKey, 500, 1000);
		private static readonly RandomizeParameter RandomizeNumerator = new RandomizeParameter(RandomizeNumeratorKey, 1, 1000);
		private double _denominator;
		private double _numerator;

		[DataMember]
		public double Denominator { get { return _denominator; } set { _denominator = value; } }
		[DataMember]
		public double Numerator { get { return _numerator; } set { _numerator = value; } }

		[DataMember]
		public double? Percentage { get { return _denominator == 0 ? null : (double?)MathUtility.GetPercentage(_numerator, _denominator, 3); } set{} }
		[DataMember]
		public double? Ratio { get { return _denominator == 0 ? null : (double?) (_numerator/_denominator); } set { } }
		public override byte CurrentVersion => CurrentVersionValue;
		/// <summary>
		/// Returns the denominator, not the ratio.
		/// </summary>
		public double CounterNonNullable => _denominator;
		/// <summary>
		/// Returns null for a zero or negative denominator, while Ratio is null only at exactly
		/// zero.
		/// </summary>
		public double? CounterNullable { get { return (0 < _denominator) ? (double?) _denominator : null; } }
		public RatioData() {}
		public RatioData(double numerator, double denominator) {
			_numerator = numerator;
			_denominator = denominator;
		}
		public RatioData(RatioData copyFrom) : base(copyFrom) {
			_numerator = copyFrom._numerator;
			_denominator = copyFrom._denominator;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// The record is the base data, the numerator, the denominator and an end marker, and Read
		/// must consume them in that order.
		/// </summary>
		public override void Write(BinaryWriter writer) {
			base.Write(writer);
			writer.Write(_numerator);
			writer.Write(_denominator);
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// Produces [version, numerator, denominator]; the derived Ratio and Percentage are not
		/// stored.
		/// </summary>
		public void Write(out JsonObject writer) {
			var items = new List<JsonObject>(JsonSizeV1);
			var localVersion = Version;
			items.Add(new JsonObject((long)localVersion));
			items.Add(new JsonObject(_numerator));
			items.Add(new JsonObject(_denominator));
			writer = new JsonObject(items);
		}
		public override void Read(BinaryReader reader) {
			base.Read(reader);
			_numerator = reader.ReadDouble();
			_denominator = reader.ReadDouble();
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		public void Read(JsonObject reader) {
			reader.ValidateArray(JsonSizeV1);
			IList<JsonObject> objects = reader.ArrayObject;
			var index = 0;
			Version = (byte)objects[index++].IntegerObject;
			_numerator = objects[index++].FloatObject;
			_denominator = objects[index++].FloatObject;
		}

		/// <summary>
		/// With a zero denominator no rows are written, so the result is empty.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format) {
			var writer = new HtmlWriter();
			if (_denominator != 0) {
				writer.TableKeyValueRecord("Ratio", Ratio);
				writer.TableKeyValueRecord("Numerator", _numerator.ToString("n2", CultureInfo.InvariantCulture));
				writer.TableKeyValueRecord("Denominator", _denominator.ToString("n2", CultureInfo.InvariantCulture));
			}
			return writer.ToString();
		}

		public object Clone() {
			return new RatioData(this);
		}

		public bool Equals(RatioData other) {
			var equals = 
				base.Equals(other)
				&& _numerator.Equals(other._numerator)
				&& _denominator.Equals(other._denominator)
				;
			return equals;
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			// Each bound comes from the caller's parameters when its key is present, and otherwise
			// from the class default.
			_numerator = RandomizeUtility.RandomDouble(RandomizeUtility.TryGetValue(RandomizeNumeratorKey, parameters, RandomizeNumerator));
			_denominator = RandomizeUtility.RandomDouble(RandomizeUtility.TryGetValue(RandomizeDenominatorKey, parameters, RandomizeDenominator));
		}
		public void Clear() {
			_numerator = 0.0;
			_denominator = 0.0;
		}
		/// <summary>
		/// Both parts are summed rather than the ratios averaged; for example, 1/4 aggregated with
		/// 3/4 gives 4/8, which is 0.5.
		/// </summary>
		public void Aggregate(RatioData data) {
			_numerator += data._numerator;
			_denominator += data._denominator;
		}
		public void Aggregate(double numerator, double denominator) {
			_numerator += numerator;
			_denominator += denominator;
		}
	}
}
