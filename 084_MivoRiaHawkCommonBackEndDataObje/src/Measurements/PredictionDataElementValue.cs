using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	/// PredictionDataElementValue: A BaseDataElementValue that can store the prediction data for an aggregation timeslice.
	/// </summary>
	[Serializable]
	[DataContract]
	public class PredictionDataElementValue : BaseDataElementValue, IEquatable<PredictionDataElementValue>
	{
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "PredictionDataElementValue";
		public const string RandomizeVersionKey = "PredictionDataElementValue.Version";
		public const string RandomizeIsNullKey = "PredictionDataElementValue.IsNull";

		/// <summary>
		/// The JSON form is an array of exactly this many entries: the version, then the value.
		/// Read(JsonObject) validates this count.
		/// </summary>
		private const int JsonSizeV1 = 2;

		#region Fields

		private PredictionData _value = null;

		#endregion Fields

		#region Properties

		[DataMember]
		public PredictionData ValuePredictionData
		{
			get { return _value; }
			set { _value = value; }
		}

		public override byte CurrentVersion { get { return CurrentVersionValue; } }

		public override bool IsNull { get { return _value == null; } }

		#endregion Properties

		#region Constructor and Clone

		public PredictionDataElementValue() {}

		public PredictionDataElementValue(object value)
		{
			SetValue(value);
		}

		public PredictionDataElementValue(PredictionData value)
		{
			_value = value;
		}

		public PredictionDataElementValue(PredictionDataElementValue copyFrom) : base(copyFrom)
		{
			// A new PredictionData is built from the source's, so the clone does not share that
			// instance. A null source value stays null.
			if (copyFrom._value != null)
				_value = new PredictionData(copyFrom._value);
		}

		#endregion Constructor and Clone

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public override object Clone()
		{
			return new PredictionDataElementValue(this);
		}

		/// <summary>
		/// The order is base fields, value, then end-of-record marker. Read(BinaryReader) must
		/// consume them in this same order.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			BinaryFileUtility.WriteObject(writer, _value);
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public override void Write(out JsonObject writer)
		{
			List<JsonObject> jsonValues = new List<JsonObject>(JsonSizeV1);
			jsonValues.Add(new JsonObject(Version));
			// Written second, after the version, to match the index order in Read(JsonObject).
			jsonValues.Add(JsonObject.ConvertObjectToJsonObject(_value));

			// Now that we have filled in all the values write the full object to the writer.
			writer = new JsonObject(jsonValues);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			BinaryFileUtility.ReadObject(reader, ref _value);
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		public override void Read(JsonObject reader)
		{
			// Rejects arrays whose size differs from the version 1 layout before any index is
			// read.
			reader.ValidateArray(JsonSizeV1);
			IList<JsonObject> values = reader.ArrayObject;
			int index = 0;

			// The version comes first, so the value always reads from index 1.
			Version = (byte)(values[index++].IntegerObject);
			JsonObject.ConvertJsonObjectToObject(values[index++], ref _value);
		}

		public new bool Equals(PredictionDataElementValue other)
		{
			bool returnValue = base.Equals(other) && ObjectUtility.Equals(_value, other._value);
			return returnValue;
		}

		#region Randomize Methods and Fields

		/// <summary>
		/// Puts random data into this object.
		/// </summary>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			// Cleared first so that a null draw leaves no value from an earlier call.
			_value = null;
			bool isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
			if (!isNull)
				_value = RandomizeUtility.RandomizeObject<PredictionData>(parameters);
		}

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);

		#endregion Randomize Methods and Fields

		#region IMonitor Methods

		/// <summary>
		/// This method puts the monitor content for this class into an HtmlWriter.
		/// </summary>
		/// <param name="format">The format of the monitor content.</param>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			if (_value != null)
				writer.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter<PredictionData>(format, _value));
			else
				writer.Td("&nbsp;");

			return writer.ToString();
		}

		#endregion IMonitor Methods

		#region Data Access Methods
		/// <summary>
		/// This method allows data access layers to quick retrieve the data in this class.
		/// </summary>
		/// <returns>An object contain the data in this class.</returns>
		public override object GetValue()
		{
			return _value;
		}

		/// <summary>
		/// This method allows data access layers to quickly set the data of this class.
		/// </summary>
		/// <param name="value">The new data.</param>
		public override void SetValue(object value)
		{
			// Using "as" means a null or any other type leaves the value null, and IsNull becomes
			// true.
			_value = value as PredictionData;
		}
		#endregion Data Access Methods
	}
}
