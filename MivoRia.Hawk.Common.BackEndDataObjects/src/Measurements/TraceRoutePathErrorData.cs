/*
 * Holds one traceroute path error as an error code plus a count of how often it occurred, keyed by
 * the code. It is persisted two ways: a binary record that appends code and counter to the base
 * record and closes with an end-of-record marker, and a three-element JSON array of version, code
 * and counter. Each Write must keep the same field order as its matching Read. Aggregate merges
 * another instance by summing only the counters, so the receiving instance keeps its own code.
 */
#region using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	///     Unit testing: TraceRoutePathErrorDataUnitTest
	///     Header version: 1.
	///     Header example: "TraceRoutePathErrorData.1.4.1.2.1,100asdas".
	/// </summary>
	[DataContract]
	[Serializable]
	public class TraceRoutePathErrorData : BaseVersionedData,
		ICloneable, IEquatable<TraceRoutePathErrorData>,
		IJsonReaderWriter,
		IKey,
		IRandomize
	{
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "TraceRoutePathErrorData";
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";
		public const string RandomizeErrorCounterKey = ClassName + ".ErrorCounter";
		/// <summary>
		/// Length of the JSON array. Write sizes its list with it and Read validates against it, so
		/// adding a field means changing this count as well.
		/// </summary>
		private const int JsonSizeV1 = 1/*version*/ + 1/*ErrorCode*/ + 1/*_errorCounter*/;

		private static readonly RandomizeParameter RandomizeVersion =
			new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

		private static readonly RandomizeParameter RandomizeErrorCode =
			new RandomizeParameter(RandomizeErrorCodeKey, 12L, 1L, 4L, 2L);

		private static readonly RandomizeParameter RandomizeErrorCounter =
			new RandomizeParameter(RandomizeErrorCounterKey, 1, 100);

		private int _errorCode;
		private int _errorCounter;

		public TraceRoutePathErrorData()
		{
		}

		/// <summary>
		/// The counter defaults to 1, so a new instance records a single occurrence of the code.
		/// </summary>
		public TraceRoutePathErrorData(int errorCode, int errorCounter = 1)
		{
			_errorCode = errorCode;
			_errorCounter = errorCounter;
		}

		/// <summary>
		/// The base constructor copies the versioned fields and the two error fields are copied
		/// here; Clone depends on this constructor.
		/// </summary>
		public TraceRoutePathErrorData(TraceRoutePathErrorData copyFrom) : base(copyFrom)
		{
			_errorCode = copyFrom._errorCode;
			_errorCounter = copyFrom._errorCounter;
		}

		[DataMember]
		public int ErrorCode
		{
			get => _errorCode;
			set => _errorCode = value;
		}

		[DataMember]
		public int ErrorCounter
		{
			get => _errorCounter;
			set => _errorCounter = value;
		}

		public override byte CurrentVersion => CurrentVersionValue;
		public override int DictionaryCapacity => 1 /*ErrorCode*/ + 1 /*_errorCounter*/ + 3 /*_versionx*/;


		/// <summary>
		/// The boxed error code is the key, so two instances with the same code but different
		/// counters share a key.
		/// </summary>
		public object Key => _errorCode;

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
			IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public object Clone()
		{
			return new TraceRoutePathErrorData(this);
		}

		/// <summary>
		/// Binary layout is the base record, then the code and counter as 4-byte ints, then the
		/// end-of-record marker; the binary Read must consume them in the same order.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			writer.Write(_errorCode);
			writer.Write(_errorCounter);
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public void Write(out JsonObject writer)
		{
			var values = new List<JsonObject>(JsonSizeV1);
			var version = Version;
			values.Add(new JsonObject(version));
			values.Add(new JsonObject(_errorCode));
			values.Add(new JsonObject(_errorCounter));
			writer = new JsonObject(values);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			_errorCode = reader.ReadInt32();
			_errorCounter = reader.ReadInt32();
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		public void Read(JsonObject reader)
		{
			// The length is checked before positional indexing: slot 0 is the version, slot 1 the
			// code and slot 2 the counter, with the JSON integers narrowed by casts.
			reader.ValidateArray(JsonSizeV1);
			var values = reader.ArrayObject;
			var i = 0;
			Version = (byte)values[i++].IntegerObject;
			_errorCode = (int)values[i++].IntegerObject;
			_errorCounter = (int)values[i++].IntegerObject;
		}

		public override string GetMonitorHeader(MonitorFormat format)
		{
			var html = new HtmlWriter();
			html.Table().Tr().Th("Error<br/>Code").Th("Error<br/>Counter").TrEnd();
			return html.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			var html = new HtmlWriter();
			// The counter is formatted with invariant group separators, so 12345 is shown as
			// "12,345"; the code is shown unformatted.
			html.Tr().Td(_errorCode, "right")
				.Td(_errorCounter.ToString("n0", CultureInfo.InvariantCulture), "right").TrEnd();
			return html.ToString();
		}

		public bool Equals(TraceRoutePathErrorData other)
		{
			return Equals(other, true);
		}

		/// <summary>
		/// The base versioned fields are compared first, then the code and the counter; the
		/// one-argument Equals routes here.
		/// </summary>
		public bool Equals(TraceRoutePathErrorData other, bool includeIndexPath)
		{
			return base.Equals(other)
			       && _errorCode.Equals(other._errorCode)
			       && _errorCounter.Equals(other._errorCounter);
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Clear resets only the code and counter before version and fields are drawn from the
			// parameters.
			Clear();
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_errorCode = RandomizeUtility.RandomInt(parameters, RandomizeErrorCode);
			_errorCounter = RandomizeUtility.RandomInt(parameters, RandomizeErrorCounter);
		}

		public void Clear()
		{
			_errorCode = 0;
			_errorCounter = 0;
		}

		/// <summary>
		/// Only the counter is summed: counters 3 and 2 give 5, and this instance's code is kept
		/// even if data carries a different one.
		/// </summary>
		public void Aggregate(TraceRoutePathErrorData data)
		{
			_errorCounter += data._errorCounter;
		}
	}
}
