/*
 * Wraps a BoxPlotData as a data element value and converts it to and from binary and JSON, clones
 * it, compares it, randomizes it and renders it as an HTML table cell. The binary Write and Read
 * pair must handle fields in the same order, and so must the JSON pair. The value is empty either
 * when there is no box plot or when its Counter is zero.
 */
using System;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Serialization;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Core.Monitor;
using MivoRia.Hawk.Common.Interfaces.BackEndDataObjects.Measurements;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	[global::System.Serializable]
	[global::System.Runtime.Serialization.DataContract]
	public class BoxPlotDataElementValue : BaseDataElementValue, IEquatable<BoxPlotDataElementValue>
	{
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "BoxPlotDataElementValue";

		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeIsNullKey = ClassName + ".IsNull";

		/// <summary>
		/// The only allowed version is CurrentVersionValue, so randomized instances always get
		/// version 1.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
		private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);

		/// <summary>
		/// Number of entries in the version-1 JSON array: the version, then the box plot.
		/// </summary>
		private const int JsonSizeV1 = 2;

		private BoxPlotData _value = null;
		[global::System.Runtime.Serialization.DataMember]
		public BoxPlotData ValueBoxPlot
		{
			get { return _value; }
			set { _value = value; }
		}

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}
		public override bool IsNull
		{
			// A missing box plot counts as a zero Counter, so both cases report IsNull.
			get { return ((_value?.Counter ?? 0) == 0); }
		}

		public BoxPlotDataElementValue()
		{
		}
		public BoxPlotDataElementValue(object value)
		{
			SetValue(value);
		}
		public BoxPlotDataElementValue(BoxPlotData value)
		{
			_value = value;
		}

		/// <summary>
		/// Builds a new BoxPlotData from the source's value, so the clone holds its own instance
		/// rather than the same reference.
		/// </summary>
		public BoxPlotDataElementValue(BoxPlotDataElementValue copyFrom)
			: base(copyFrom)
		{
			if (null != copyFrom._value)
			{
				_value = new BoxPlotData(copyFrom._value);
			}
		}

		public static global::System.Collections.Generic.IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, global::System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public override global::System.Object Clone()
		{
			return new BoxPlotDataElementValue(this);
		}

		/// <summary>
		/// Writes the base fields, then the box plot, then an end-of-record marker;
		/// Read(BinaryReader) must consume them in this same order.
		/// </summary>
		public override void Write(global::System.IO.BinaryWriter writer)
		{
			base.Write(writer);
			BinaryFileUtility.WriteObject(writer, _value);
			BinaryFileUtility.WriteEndOfRecord(writer);
		}
		public override void Write(out JsonObject writer)
		{
			global::System.Collections.Generic.List<JsonObject> allValues = new global::System.Collections.Generic.List<JsonObject>(JsonSizeV1);

			allValues.Add(new JsonObject((long)Version));
			allValues.Add(JsonObject.ConvertObjectToJsonObject(_value));

			writer = new JsonObject(allValues);
		}

		public override void Read(global::System.IO.BinaryReader reader)
		{
			base.Read(reader);
			BinaryFileUtility.ReadObject(reader, ref _value, false);
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		public override void Read(JsonObject reader)
		{
			// Checks that the array is exactly JsonSizeV1 long before the two entries are read by
			// position.
			reader.ValidateArray(JsonSizeV1);

			global::System.Collections.Generic.IList<JsonObject> allObjects = reader.ArrayObject;
			int index = 0;

			// The integer is cast to a byte, so a value above 255 wraps around.
			Version = (byte)allObjects[index++].IntegerObject;
			JsonObject.ConvertJsonObjectToObject(allObjects[index++], ref _value, true);
		}

		public bool Equals(BoxPlotDataElementValue other)
		{
			global::System.Boolean tempReturn;
			tempReturn = base.Equals(other)
				&& ObjectUtility.Equals(_value, other._value);

			return tempReturn;
		}

		public override void Randomize(global::System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			// Cleared first so that the value stays null when the random IsNull draw comes out
			// true.
			_value = null;
			if (!RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull))
				_value = RandomizeUtility.RandomizeObject<BoxPlotData>(parameters);
		}

		public override global::System.String GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();
			// This tests only for null, so a box plot with Counter zero is still rendered even
			// though IsNull is true.
			if (_value != null)
				html.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
			else
				html.Td("&nbsp;");
			return html.ToString();
		}

		public override global::System.Object GetValue()
		{
			return _value;
		}

		public override void SetValue(global::System.Object value)
		{
			// The as cast turns any object that is not a BoxPlotData into null, which clears the
			// value.
			_value = value as BoxPlotData;
		}
	}
}
