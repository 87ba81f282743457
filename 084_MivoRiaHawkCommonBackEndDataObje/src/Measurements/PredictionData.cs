/*
 * Holds one optional prediction value with its two standard errors, and moves it between the
 * in-memory object, a binary record, a four-element JSON array, randomized test data and HTML
 * monitor tables. The presence of a prediction drives every path: when it is absent, the binary
 * record stores only a false flag, JSON stores a null, monitor cells show blanks, and Read and
 * Randomize reset both errors to zero. Binary Write and Read must keep the same field order.
 * Comparison looks only at the prediction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements {
	[Serializable]
	[DataContract]
	public class PredictionData : BaseVersionedData, ICloneable, IComparable<PredictionData>, IEquatable<PredictionData>, IRandomize, IMonitorHeaderContentFooterPivoted, IJsonReaderWriter {
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "PredictionData";
		public const string RandomizeVersionKey = "PredictionData.Version";
		public const string RandomizeHasPredictionKey = "PredictionData.HasPrediction";
		public const string RandomizePredictionKey = "PredictionData.Prediction";
		public const string RandomizePredictionStandardErrorKey = "PredictionData.PredictionStandardError";
		public const string RandomizeStandardErrorKey = "PredictionData.StandardError";
		private const int JsonSizeV1 = 4;
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);
		private static readonly RandomizeParameter RandomizeHasPrediction = new RandomizeParameter(RandomizeHasPredictionKey, 1, 1, 1, 1, 0);
		private static readonly RandomizeParameter RandomizePrediction = new RandomizeParameter(RandomizePredictionKey, 1, 10);
		private static readonly RandomizeParameter RandomizePredictionStandardError = new RandomizeParameter(RandomizePredictionStandardErrorKey, 1, 10);
		private static readonly RandomizeParameter RandomizeStandardError = new RandomizeParameter(RandomizeStandardErrorKey, 1, 10);
		/// <summary>
		/// Null means no prediction; the two error fields are then expected to be zero.
		/// </summary>
		private double? _prediction;
		private double _predictionStandardError;
		private double _standardError;
		[DataMember]
		public double? Prediction { get { return _prediction; } set { _prediction = value; } }
		[DataMember]
		public double PredictionStandardError { get { return _predictionStandardError; } set { _predictionStandardError = value; } }
		[DataMember]
		public double StandardError { get { return _standardError; } set { _standardError = value; } }
		public virtual int JsonSize { get { return JsonSizeV1; } }
		public override byte CurrentVersion => CurrentVersionValue;
		public PredictionData() { }
		/// <summary>
		/// The errors are copied only when the measurement has a counter value, so a measurement
		/// without one yields zero errors.
		/// </summary>
		public PredictionData(PredictionMeasurement measurement) {
			_prediction = measurement.CounterNullable;
			if (_prediction.HasValue) {
				_predictionStandardError = measurement.PredictionStandardError;
				_standardError = measurement.StandardError;
			}
		}
		/// <summary>
		/// Copies only the three prediction fields.
		/// </summary>
		public PredictionData(PredictionData copyFrom) {
			_prediction = copyFrom._prediction;
			_predictionStandardError = copyFrom._predictionStandardError;
			_standardError = copyFrom._standardError;
		}
		/// <summary>
		/// Delegates to RandomizeUtility, keyed by this class's version entry and current version.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public object Clone() { return new PredictionData(this);}

		/// <summary>
		/// Any object that is not a PredictionData sorts as smaller, including null.
		/// </summary>
		public int CompareTo(object obj) {
			return obj is PredictionData data ? CompareTo(data) : -1;
		}

		/// <summary>
		/// Orders by prediction alone and ignores both errors. A missing prediction sorts before
		/// any present value, and two missing predictions compare equal; for example, null vs 3.0
		/// gives -1 and 2.0 vs 3.0 gives -1.
		/// </summary>
		public int CompareTo(PredictionData other) {
			int compareTo = 0;
			if (_prediction.HasValue) compareTo = other._prediction.HasValue ? _prediction.Value.CompareTo(other._prediction.Value) : 1;
			else compareTo = other._prediction.HasValue ? -1 : 0;
			return compareTo;
		}

		/// <summary>
		/// The record is the base data, a presence flag, the three doubles only when the flag is
		/// true, and then an end-of-record marker that Read checks.
		/// </summary>
		public override void Write(BinaryWriter writer) {
			var hasPrediction = _prediction.HasValue;
			base.Write(writer);
			writer.Write(hasPrediction);
			if (hasPrediction) {
				writer.Write(_prediction.Value);
				writer.Write(_predictionStandardError);
				writer.Write(_standardError);
			}
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// When the flag is false, both errors are zeroed so that no stale values survive from an
		/// earlier state of the object.
		/// </summary>
		public override void Read(BinaryReader reader) {
			base.Read(reader);
			var hasPrediction = reader.ReadBoolean();
			if (hasPrediction) {
				_prediction = reader.ReadDouble();
				_predictionStandardError = reader.ReadDouble();
				_standardError = reader.ReadDouble();
			} else {
				_prediction = null;
				_predictionStandardError = 0;
				_standardError = 0;
			}
			BinaryFileUtility.ReadEndOfRecord(reader);
		}
		/// <summary>
		/// Produces [version, prediction or null, predictionStandardError, standardError]. The
		/// errors are written even when the prediction is null.
		/// </summary>
		public void Write(out JsonObject writer) {
			var items = new List<JsonObject>(JsonSize);
			items.Add(new JsonObject((long)Version));
			if (_prediction.HasValue) items.Add(new JsonObject(_prediction.Value)); else items.Add(new JsonObject((string)null));
			items.Add(new JsonObject(_predictionStandardError));
			items.Add(new JsonObject(_standardError));
			writer = new JsonObject(items);
		}
		public void Read(JsonObject reader) {
			// Checks the array against the version 1 size before the version is read.
			reader.ValidateArray(JsonSizeV1);
			IList<JsonObject> objects = reader.ArrayObject;
			var index = 0;
			Version = (byte)objects[index++].IntegerObject;
			// Checks again against JsonSize, which subclasses can override to require a longer
			// array.
			reader.ValidateArray(JsonSize);
			var prediction = objects[index++];
			if (prediction.IsNull) _prediction = null;
			else _prediction = prediction.FloatObject;
			_predictionStandardError = objects[index++].FloatObject;
			_standardError = objects[index++].FloatObject;
		}

		public override string GetMonitorContent(MonitorFormat format) {
			var writer = new HtmlWriter();
			if (_prediction.HasValue) {
				writer.TableKeyValueRecord("Prediction", _prediction.Value);
				writer.TableKeyValueRecord("Prediction-Standard-Error", _predictionStandardError);
				writer.TableKeyValueRecord("Standard-Error", _standardError);
			} else {
				// The non-breaking spaces keep the three rows present and visible when there is no
				// prediction.
				writer.TableKeyValueRecord("Prediction", "&nbsp;");
				writer.TableKeyValueRecord("Prediction-Standard-Error", "&nbsp;");
				writer.TableKeyValueRecord("Standard-Error", "&nbsp;");
			}
			return writer.ToString();
		}
		public string GetMonitorHeaderPivoted(MonitorFormat format) {
			var writer = new HtmlWriter();
			// Opens a table and emits its header row; the columns match the cell order in
			// GetMonitorContentPivoted.
			writer.Table().Tr().Th("Prediction").Th("Prediction-Standard-Error").Th("Standard-Error").TrEnd();
			return writer.ToString();
		}
		public string GetMonitorContentPivoted(MonitorFormat format) {
			var writer = new HtmlWriter();
			if (_prediction.HasValue) { 
						writer.Tr().Td(_prediction.Value).Td(_predictionStandardError).Td(_standardError).TrEnd();
			} else { 
						writer.Tr().Td("&nbsp;").Td("&nbsp;").Td("&nbsp;").TrEnd();
			}
			return writer.ToString();
		}
		// Equatable
		public bool Equals(PredictionData other) {
			// Unlike CompareTo, this also compares the base data and both error values.
			var result = base.Equals(other) &&
			             ObjectUtility.Equals(_prediction, other._prediction) &&
			             _predictionStandardError.Equals(other._predictionStandardError) &&
			             _standardError.Equals(other._standardError);
			return result;
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			// When this flag comes out false, the object matches what Read produces for an absent
			// prediction.
			var hasPrediction = RandomizeUtility.RandomBoolean(parameters, RandomizeHasPrediction);
			if (hasPrediction) {
				_prediction = RandomizeUtility.RandomDouble(parameters, RandomizePrediction);
				_predictionStandardError = RandomizeUtility.RandomDouble(parameters, RandomizePredictionStandardError);
				_standardError = RandomizeUtility.RandomDouble(parameters, RandomizeStandardError);
			} else {
				_prediction = null;
				_predictionStandardError = 0;
				_standardError = 0;
			}
		}
	}
}
