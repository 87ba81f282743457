/*
 * Wraps a TraceRouteGraphData as a versioned data element value and converts it to and from binary
 * and JSON. Binary output is the base fields, then the graph object, then an end-of-record marker,
 * and Read consumes them in that same order. JSON output is a two-entry array holding the version
 * and then the graph. Randomize builds sample values, and IsNull treats both a missing graph and a
 * graph with no paths as empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	[Serializable]
	[DataContract]
	public class TraceRouteGraphDataElementValue :
		BaseDataElementValue
		, IEquatable<TraceRouteGraphDataElementValue>
	{
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "TraceRouteGraphDataElementValue";

		/// <summary>
		/// Fixed entry count of the JSON array (version, value), used both to size the list and to
		/// validate input in Read.
		/// </summary>
		private const int JsonSizeV1 = 2;

		[DataMember]
		public TraceRouteGraphData ValueTraceRouteGraph
		{
			get { return _value; }
			set { _value = value; }
		}
		private TraceRouteGraphData _value;

		#region Version

		public override byte CurrentVersion => CurrentVersionValue;

		public const string RandomizeVersionKey = "TraceRouteGraphDataElementValue.Version";
		private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, CurrentVersionValue);

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		#endregion

		/// <summary>
		/// Counts as null both when no graph is held and when the graph has a CountPaths of 0, so a
		/// set but path-less graph still reports IsNull true.
		/// </summary>
		public override bool IsNull => (_value?.CountPaths ?? 0) == 0;

		public const string RandomizeIsNullKey = "TraceRouteGraphDataElementValue.IsNull";
		private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);

		public TraceRouteGraphDataElementValue()
		{
		}

		public TraceRouteGraphDataElementValue(object value)
		{
			SetValue(value);
		}

		public TraceRouteGraphDataElementValue(TraceRouteGraphData value)
		{
			_value = value;
		}

		public TraceRouteGraphDataElementValue(TraceRouteGraphDataElementValue copyFrom)
			: base(copyFrom)
		{
			// Builds a new graph from the source's graph instead of sharing the reference; a null
			// source graph leaves this copy null.
			if (copyFrom._value != null) _value = new TraceRouteGraphData(copyFrom._value);
		}

		public override object Clone()
		{
			return new TraceRouteGraphDataElementValue(this);
		}

		public override void Write(BinaryWriter writer)
		{
			// Write Base
			base.Write(writer);

			// Write Value
			BinaryFileUtility.WriteObject(writer, _value);

			// #hack
			// Prevent out of data read
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public override void Write(out JsonObject writer)
		{
			List<JsonObject> list = new List<JsonObject>(JsonSizeV1);

			// Version goes first, widened to long; Read narrows it back to byte, so the order here
			// must match the index order there.
			list.Add(new JsonObject((long)Version));
			list.Add(JsonObject.ConvertObjectToJsonObject(_value));

			writer = new JsonObject(list);
		}

		public override void Read(BinaryReader reader)
		{
			// Read Base
			base.Read(reader);

			// Read Value
			BinaryFileUtility.ReadObject(reader, ref _value, false);

			// Check for remaining data
			// #hack
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		public override void Read(JsonObject reader)
		{
			// Check if we have the correct number of entries
			reader.ValidateArray(JsonSizeV1);

			var items = reader.ArrayObject;
			var index = 0;

			// Read Version
			Version = (byte)items[index++].IntegerObject;

			// Read Value
			JsonObject.ConvertJsonObjectToObject(items[index++], ref _value, true);
		}

		public bool Equals(TraceRouteGraphDataElementValue other)
		{
			// Base fields are compared first, and the graph comparison runs only if they match.
			var ret = base.Equals(other)
				&& ObjectUtility.Equals(_value, other._value);

			return ret;
		}

		#region BaseDataElementValue

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Randmomize version
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

			// Randomize is null
			_value = null;
			bool isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);

			if (!isNull) _value = RandomizeUtility.RandomizeObject<TraceRouteGraphData>(parameters);
		}



		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter ret = new HtmlWriter();

			// Without a graph, the cell gets a non-breaking space so the table column stays in
			// place.
			if (_value != null) ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
			else ret.Td("&nbsp;");

			return ret.ToString();
		}

		public override object GetValue()
		{
			return _value;
		}

		public override void SetValue(object value)
		{
			// Any value that is not a TraceRouteGraphData becomes null through as, so a wrong type
			// clears the graph instead of throwing.
			_value = value as TraceRouteGraphData;
		}

		#endregion
	}
}
