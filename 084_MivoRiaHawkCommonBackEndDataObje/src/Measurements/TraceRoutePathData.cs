#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Core.Resources;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	/// 	Trace-Route Path data.
	/// </summary>
	[Serializable]
	[DataContract]
	public class TraceRoutePathData : BaseVersionedData, ICloneable, IEquatable<TraceRoutePathData>, IJsonReaderWriter, IKey, IMonitorHeaderContentFooter, IRandomize
	{
		#region Public Fields And Constants

		/// <summary>
		/// 	The version of the data class.
		/// </summary>
		/// <seealso cref="P:MivoRia.Common.Core.IO.IVersioned.CurrentVersion" />
		public const byte CurrentVersionValue = 5;

		/// <summary>
		/// 	The string name of the Trace-Route Path data class.
		/// </summary>
		public const string ClassName = "TraceRoutePathData";

		/// <summary>
		/// 	The string key to specify the version to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";

		/// <summary>
		/// 	The string key to specify a range for the count of cities to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeCountCitiesKey = ClassName + ".CountCities";

		/// <summary>
		/// 	The string key to specify a range for the count of countries to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeCountCountriesKey = ClassName + ".CountCountries";

		/// <summary>
		/// 	The string key to specify a range for the count of dscp values to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeCountDscpValuesKey = ClassName + ".CountDscpValues";

		/// <summary>
		/// 	The string key to specify a range for the count of ecn values to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeCountEcnValuesKey = ClassName + ".CountEcnValues";

		/// <summary>
		/// 	The string key to specify a range for the count of error codes to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeCountErrorCodesKey = ClassName + ".CountErrorCodes";
		
		/// <summary>
		/// 	The string key to specify a range for the count of hops to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeCountHopsKey = ClassName + ".CountHops";

		/// <summary>
		/// 	The string key to specify a range for the count of packets failure to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeCountPacketsFailureKey = ClassName + ".CountPacketsFailure";

		/// <summary>
		/// 	The string key to specify a range for the count of packets success to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeCountPacketsSuccessKey = ClassName + ".CountPacketsSuccess";
		
		/// <summary>
		/// 	The string key to specify a range for the count of test-runs to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeCountTestRunsKey = ClassName + ".CountTestRuns";

		/// <summary>
		/// 	The string key to specify a range for the dscp value to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeDscpValueKey = ClassName + ".DscpValue";

		/// <summary>
		/// 	The string key to specify a range for the count of a dscp value to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeDscpValueCountKey = ClassName + ".DscpValueCount";

		/// <summary>
		/// 	The string key to specify a range for the ecn value to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeEcnValueKey = ClassName + ".EcnValue";

		/// <summary>
		/// 	The string key to specify a range for the count of an ecn value to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeEcnValueCountKey = ClassName + ".EcnValueCount";

		/// <summary>
		/// 	The string key to specify a range for the flags to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeFlagsKey = ClassName + ".Flags";

		/// <summary>
		/// 	The string key to specify a range for the index path to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeIndexPathKey = ClassName + ".IndexPath";

		/// <summary>
		/// 	The string key to specify a range for the minimum mss to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeMinMssKey = ClassName + ".MinMiss";
		
		/// <summary>
		/// 	The string key to specify a range for the minimum path MTU to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeMinPathMtuKey = ClassName + ".MinPathMtu";

		/// <summary>
		/// 	The string key to specify a range for the round-trip-time total to use when randomizing Trace-Route Path data.
		/// </summary>
		public const string RandomizeRoundTripTimeMSecTotalKey = ClassName + ".RoundTripTimeMSecTotal";

		/// <summary>
		/// 	The string key to specify a string set to use when randomizing Trace-Route Path data for the unique-path.
		/// </summary>
		public const string RandomizeUniquePathKey = ClassName + ".UniquePathKey";

		#endregion



		#region Private Constants

		/// <summary>
		/// 	The byte version to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, [ CurrentVersionValue ]);

		/// <summary>
		/// 	The byte count of cities to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountCities = new RandomizeParameter(RandomizeCountCitiesKey, 0L, 15L);

		/// <summary>
		/// 	The byte count of countries to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountCountries = new RandomizeParameter(RandomizeCountCountriesKey, 0L, 3L);

		/// <summary>
		/// 	The byte count of select-dscp events to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountDscpValues = new RandomizeParameter(RandomizeCountDscpValuesKey, [ (byte) 0 , (byte) 0 , (byte) 0 , (byte) 1 , (byte) 2 , (byte) 3 ]);

		/// <summary>
		/// 	The byte count of select-ecn events to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountEcnValues = new RandomizeParameter(RandomizeCountEcnValuesKey, [ (byte) 0 , (byte) 0 , (byte) 0 , (byte) 1 , (byte) 2 , (byte) 3 ]);

		/// <summary>
		/// 	The byte count of error codes to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountErrorCodes = new RandomizeParameter(RandomizeCountErrorCodesKey, [ (byte) 0 , (byte) 0 , (byte) 0 , (byte) 1 , (byte) 2 , (byte) 3 ]);

		/// <summary>
		/// 	The byte count of hops to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountHops = new RandomizeParameter(RandomizeCountHopsKey, 1L, 30L);
		
		/// <summary>
		/// 	The int count of packets failure to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountPacketsFailure = new RandomizeParameter(RandomizeCountPacketsFailureKey, 10L, 30L);

		/// <summary>
		/// 	The int count of packets success to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountPacketsSuccess = new RandomizeParameter(RandomizeCountPacketsSuccessKey, 10L, 30L);
		
		/// <summary>
		/// 	The int count of test-runs to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountTestRuns = new RandomizeParameter(RandomizeCountTestRunsKey, 100L, 1000L);

		/// <summary>
		/// 	The int dscp-value to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDscpValue = new RandomizeParameter(RandomizeDscpValueKey, 0L, 16L);

		/// <summary>
		/// 	The int count of dscp-values to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDscpValueCount = new RandomizeParameter(RandomizeDscpValueCountKey, 1L, 100L);

		/// <summary>
		/// 	The int ecn-value to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeEcnValue = new RandomizeParameter(RandomizeEcnValueKey, 0L, 16L);

		/// <summary>
		/// 	The int count of ecn-values to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeEcnValueCount = new RandomizeParameter(RandomizeEcnValueCountKey, 1L, 100L);

		/// <summary>
		///		The TraceRoutePath flags to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter(RandomizeFlagsKey, 0L, 32767L);

		/// <summary>
		/// 	The index path to randomize to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeIndexPath = new RandomizeParameter(RandomizeIndexPathKey, 0L, 1000L);

		/// <summary>
		/// 	The minimum mss to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMinMss = new RandomizeParameter(RandomizeMinMssKey, 10L, 2000L);

		/// <summary>
		///	The minimum path-mtu to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMinPathMtu = new RandomizeParameter(RandomizeMinPathMtuKey, 10L, 2000L);

		/// <summary>
		/// 	The long round-trip-time total to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeRoundTripTimeMSecTotal = new RandomizeParameter(RandomizeRoundTripTimeMSecTotalKey, 1000L, 100000L);

		/// <summary>
		/// 	The string unique-path to randomize TraceRoutePath data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeUniquePath = new EnglishStringRandomizeParameter(RandomizeUniquePathKey, 16, 32);

		/// <summary>
		/// The JSON size for version (v5) of this class.
		/// </summary>
		private const int JsonSizeV5 = 14;

		/// <summary>
		/// The JSON size for version (v4) of this class.
		/// </summary>
		private const int JsonSizeV4 = 12;

		/// <summary>
		/// The JSON size for version (v2) of this class.
		/// </summary>
		private const int JsonSizeV2 = 11;

		/// <summary>
		/// The JSON size for version (v1) of this class.
		/// </summary>
		private const int JsonSizeV1 = 10;

		#endregion



		#region Private Fields

		/// <summary>
		/// 	The flags of the trace-route path.
		/// </summary>
		private AvailableTraceRoutePathFlags _flags;

		/// <summary>
		/// 	The count of cities of the trace-route path.
		/// </summary>
		private byte _countCities;

		/// <summary>
		/// 	The count of countries of the trace-route path.
		/// </summary>
		private byte _countCountries;

		/// <summary>
		/// 	The count of hops of the trace-route path.
		/// </summary>
		private byte _countHops;

		/// <summary>
		/// 	The dictionary collection of error codes of the trace-route path.
		/// </summary>
		private Dictionary<Int32, TraceRoutePathErrorData> _dictionaryErrorCodes;

		/// <summary>
		/// 	The dictionary collection of select-dscp events of the trace-route path.
		/// </summary>
		private Dictionary<byte, int> _dictionaryDscpValues;

		/// <summary>
		/// 	The dictionary collection of select-ecn events of the trace-route path.
		/// </summary>
		private Dictionary<byte, int> _dictionaryEcnValues;

		/// <summary>
		/// 	The index of the trace-route path.
		/// </summary>
		private Int32 _indexPath;

		/// <summary>
		/// 	The total round-trip-time in milliseconds of the trace-route path.
		/// </summary>
		private Int32 _roundTripTimeMSecTotal;

		/// <summary>
		/// 	The count of packets failure of the trace-route path.
		/// </summary>
		private Int32 _countPacketsFailure;

		/// <summary>
		/// 	The count of packets success of the trace-route path.
		/// </summary>
		private Int32 _countPacketsSuccess;

		/// <summary>
		/// 	The count of trace-route runs of the trace-route path.
		/// </summary>
		private Int32 _countTestRuns;

		/// <summary>
		/// 	The minimum maximum-segment-size of the trace-route path.
		/// </summary>
		private UInt16 _minMss;

		/// <summary>
		/// 	The minimum path-MTU of the trace-route path.
		/// </summary>
		private Int32 _minPathMtu;

		/// <summary>
		/// 	The unique path of the trace-route path.
		/// </summary>
		private string _uniquePath;

		#endregion



		#region Public Properties

		/// <summary>
		/// 	Gets or sets the count of cities of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The count of cities of the trace-route path.
		/// </value>
		[DataMember]
		public Byte CountCities
		{
			get => _countCities;
			set => _countCities = value;
		}

		/// <summary>
		/// 	Gets or sets the count of countries of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The count of countries of the trace-route path.
		/// </value>
		[DataMember]
		public Byte CountCountries
		{
			get => _countCountries;
			set => _countCountries = value;
		}

		/// <summary>
		/// Gets the count of error codes.
		/// </summary>
		/// <returns>The count of error codes.</returns>
		public Byte CountErrorCodes => (byte) (_dictionaryErrorCodes?.Count ?? 0);

		/// <summary>
		/// 	Gets or sets the count of hops of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The count of hops of the trace-route path.
		/// </value>
		[DataMember]
		public Byte CountHops
		{
			get => _countHops;
			set => _countHops = value;
		}
		
		/// <summary>
		/// 	Gets or sets the count of packets failure of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The count of packets failure of the trace-route path.
		/// </value>
		[DataMember]
		public Int32 CountPacketsFailure
		{
			get => _countPacketsFailure;
			set => _countPacketsFailure = value;
		}

		/// <summary>
		/// 	Gets or sets the count of packets success of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The count of packets success of the trace-route path.
		/// </value>
		[DataMember]
		public Int32 CountPacketsSuccess
		{
			get => _countPacketsSuccess;
			set => _countPacketsSuccess = value;
		}

		/// <summary>
		/// 	Gets or sets the count of trace-route runs of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The count of trace-route runs of the trace-route path.
		/// </value>
		[DataMember]
		public Int32 CountTestRuns
		{
			get => _countTestRuns;
			set => _countTestRuns = value;
		}

		/// <summary>
		/// 	Gets or sets the dictionary of select-dscp event values of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The dictionary of select-dscp event values of the trace-route path.
		/// </value>
		[DataMember]
		public Dictionary<Byte, Int32>? DictionaryDscpValues
		{
			get => _dictionaryDscpValues;
			set => _dictionaryDscpValues = value;
		}

		/// <summary>
		/// 	Gets or sets the dictionary of select-ecn event values of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The dictionary of select-ecn event values of the trace-route path.
		/// </value>
		[DataMember]
		public Dictionary<Byte, Int32>? DictionaryEcnValues
		{
			get => _dictionaryEcnValues;
			set => _dictionaryEcnValues = value;
		}

		/// <summary>
		/// 	Gets or sets the dictionary of error codes of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The dictionary of error codes of the trace-route path.
		/// </value>
		[DataMember]
		public Dictionary<Int32, TraceRoutePathErrorData>? DictionaryErrorCodes
		{
			get => _dictionaryErrorCodes;
			set => _dictionaryErrorCodes = value;
		}

		/// <summary>
		/// 	Gets or sets the trace-route path flags of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The trace-route path flags of the trace-route path.
		/// </value>
		[DataMember]
		public AvailableTraceRoutePathFlags Flags
		{
			get => _flags;
			set => _flags = value;
		}

		/// <summary>
		/// 	Gets or sets the index of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The index of the trace-route path.
		/// </value>
		[DataMember]
		public Int32 IndexPath
		{
			get => _indexPath;
			set => _indexPath = value;
		}

		/// <summary>
		/// Gets the size of the json.
		/// </summary>
		/// <value>The size of the json.</value>
		public Int32 JsonSize => Version > 4 ? JsonSizeV5 : Version > 3 ? JsonSizeV4 : Version > 1 ? JsonSizeV2 : JsonSizeV1;

		/// <summary>
		/// Gets or sets the minimum mss.
		/// </summary>
		/// <value>The minimum mss.</value>
		[DataMember]
		public UInt16 MinMss
		{
			get => _minMss;
			set => _minMss = value;
		}

		/// <summary>
		/// Gets or sets the minimum path MTU.
		/// </summary>
		/// <value>The minimum path MTU.</value>
		[DataMember]
		public Int32 MinPathMtu
		{
			get => _minPathMtu;
			set => _minPathMtu = value;
		}

		/// <summary>
		/// Gets or sets the packet loss percent.
		/// </summary>
		/// <value>The percentage of packets that failed.</value>
		[DataMember]
		public double PacketLossPct
		{
			// Loss is failures over all probes, rounded to three places; for example 5 failures
			// and 15 successes gives 25.0. The empty setter exists only so the value can carry a
			// DataMember attribute; values assigned to it are ignored.
			get => MathUtility.GetPercentage(_countPacketsFailure, (_countPacketsFailure + _countPacketsSuccess), 3);
			set { }
		}

		/// <summary>
		/// 	Gets or sets the average round-trip-time in milliseconds of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The average round-trip-time in milliseconds of the trace-route path.
		/// </value>
		[DataMember]
		public Double RoundTripTimeMSecAverage
		{
			// The total is divided only by successful probes, since failed probes add no time; for
			// example 1000 ms over 8 successes gives 125.0. With no successes it returns 0 instead
			// of dividing by zero.
			get => 0 < _countPacketsSuccess ? Math.Round(((double) _roundTripTimeMSecTotal / _countPacketsSuccess), 3) : 0;
			set { }
		}

		/// <summary>
		/// 	Gets or sets the total round-trip-time in milliseconds of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The total round-trip-time in milliseconds of the trace-route path.
		/// </value>
		[DataMember]
		public Int32 RoundTripTimeMSecTotal
		{
			get => _roundTripTimeMSecTotal;
			set => _roundTripTimeMSecTotal = value;
		}

		/// <summary>
		/// 	Gets or sets the unique path of the trace-route path.
		/// </summary>
		/// <value>
		/// 	The unique path of the trace-route path.
		/// </value>
		[DataMember]
		public string UniquePath
		{
			get => _uniquePath;
			set
			{
				// The limit follows the current Version, so Version must be set before this
				// property when loading.
				var maxLength = Version > 2 ? UInt16.MaxValue : Byte.MaxValue;
				// Null is stored as an empty string, so a value set through this property is never
				// null; Clear can still set the field to null directly.
				var uniquePath = value ?? string.Empty;
				if (uniquePath.Length > maxLength)
				{
					// Trim runs only after cutting, so a string within the limit keeps its
					// surrounding whitespace.
					_uniquePath = uniquePath.Substring(0, maxLength).Trim();
				}
				else
				{
					_uniquePath = uniquePath;
				}
			}
		}

		/// <summary>
		/// 	Gets the version of the class.
		/// </summary>
		/// <value>
		/// 	The version of the class.
		/// </value>
		/// <seealso cref="P:MivoRia.Common.Core.IO.IVersioned.CurrentVersion" />
		public override byte CurrentVersion => CurrentVersionValue;

		/// <summary>
		/// Gets the key of the sortable item.
		/// </summary>
		/// <value>
		/// The key of the sortable item.
		/// </value>
		public Object Key => _indexPath;

		#endregion



		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="TraceRoutePathData"/> class.
		/// </summary>
		public TraceRoutePathData()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TraceRoutePathData"/> class.
		/// </summary>
		/// <param name="indexPath">The path index.</param>
		/// <param name="uniquePath">The string of the unique path of the trace-route path.</param>
		/// <param name="countHops">The count of hops of the trace-route path.</param>
		public TraceRoutePathData(Int32 indexPath, string uniquePath, Byte countHops)
			: base()
		{
			_indexPath = indexPath;
			// Goes through the property so the string gets the length cap and null handling; the
			// other values are assigned straight to the fields.
			UniquePath = uniquePath;
			_countHops = countHops;
		}

		/// <summary>
		/// 	Initializes a new instance of the <see cref="TraceRoutePathData" /> class using an existing instance (copy constructor).
		/// </summary>
		/// <param name="copyFrom">
		/// 	The data to initialize against.
		/// </param>
		public TraceRoutePathData(TraceRoutePathData copyFrom)
			: base(copyFrom)
		{
			//
			//	Simple values.
			//

			_countHops = copyFrom._countHops;
			_countCities = copyFrom._countCities;
			_countCountries = copyFrom._countCountries;
			_countPacketsFailure = copyFrom._countPacketsFailure;
			_countPacketsSuccess = copyFrom._countPacketsSuccess;
			_countTestRuns = copyFrom._countTestRuns;
			_flags = copyFrom._flags;
			_indexPath = copyFrom._indexPath;
			_minMss = copyFrom._minMss;
			_minPathMtu = copyFrom._minPathMtu;
			_roundTripTimeMSecTotal = copyFrom._roundTripTimeMSecTotal;
			_uniquePath = copyFrom._uniquePath;

			//
			//	Error codes.
			//

			var results = copyFrom.CountErrorCodes;
			// Only a non-empty source gets a new dictionary; an empty one leaves the copy's
			// dictionary null.
			if (0 < results)
			{
				_dictionaryErrorCodes = new Dictionary<Int32, TraceRoutePathErrorData>(results);
				foreach (var item in copyFrom._dictionaryErrorCodes)
				{
					// Each error entry is copied with its copy constructor so that counters in the
					// clone can change without touching the source.
					_dictionaryErrorCodes[item.Key] = new TraceRoutePathErrorData(item.Value);
				}
			}

			//
			//	Select-DSCP events.
			//

			var count = copyFrom._dictionaryDscpValues?.Count ?? 0;
			if (0 < count)
			{
				_dictionaryDscpValues = new Dictionary<byte, int>(count);
				foreach (var item in copyFrom._dictionaryDscpValues)
				{
					// Keys and values are value types, so copying each entry makes the copy
					// independent of the source dictionary.
					_dictionaryDscpValues[item.Key] = item.Value;
				}
			}

			//
			//	Select-ECN events.
			//

			count = copyFrom._dictionaryEcnValues?.Count ?? 0;
			if (0 < count)
			{
				_dictionaryEcnValues = new Dictionary<byte, int>(count);
				foreach (var item in copyFrom._dictionaryEcnValues)
				{
					_dictionaryEcnValues[item.Key] = item.Value;
				}
			}
		}

		/// <summary>
		/// 	Gets the randomize parameters compatible with the specified version.
		/// </summary>
		/// <param name="version">The version to get the parameters for.</param>
		/// <param name="parameters">A collection of prepared randomized data.</param>
		/// <seealso cref="M:MivoRia.Common.Core.Randomize.IRandomize.Randomize(MivoRia.Common.Core.Randomize.RandomizeParameterCollection)" />
		public static IDictionary<String, RandomizeParameter> GetVersionParameters(byte version, IDictionary<String, RandomizeParameter> parameters)
			=> RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

		/// <summary>
		/// 	Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// 	The clone of this data instance.
		/// </returns>
		public object Clone()
			=> new TraceRoutePathData(this);

		#endregion



		#region Save And Load Methods (IBasePersistenceData)

		/// <summary>
		/// 	Saves a single Trace-Route Path record instance into a file or file stream pointed to be a binary reader.
		/// </summary>
		/// <param name="writer">
		/// 	The binary writer object (file or file stream) to save to.
		/// </param>
		public override void Write(BinaryWriter writer)
		{
			//
			//	Base for version control.
			//

			base.Write(writer);

			//
			//	Write the data.
			//

			var ve = Version;
			// Versions 3 and later store the unique path with a two-byte length prefix, earlier
			// versions with a one-byte prefix; this matches the UniquePath setter, which caps the
			// length at UInt16.MaxValue or Byte.MaxValue by the same version test.
			if (ve > 2) BinaryFileUtility.WriteVarString2(writer, _uniquePath); else BinaryFileUtility.WriteVarString1(writer, _uniquePath);
			writer.Write(_indexPath);
			writer.Write((Int32) _flags);
			writer.Write(_countCities);
			writer.Write(_countCountries);
			writer.Write(_countHops);
			writer.Write(_countPacketsFailure);
			writer.Write(_countPacketsSuccess);
			writer.Write(_countTestRuns);
			writer.Write(_roundTripTimeMSecTotal);
			// Each nested version test adds fields only at the end of the record, so an older
			// version's layout is always a prefix of a newer one: v2 adds error codes, v4 adds MSS
			// and path MTU, v5 adds the DSCP and ECN dictionaries.
			if (ve > 1)
			{
				BinaryFileUtility.WriteDictionary1(writer, _dictionaryErrorCodes);
				if (ve > 3)
				{
					writer.Write(_minMss);
					writer.Write(_minPathMtu);
					if (ve > 4)
					{
						// An absent dictionary is written as a count of zero with no entries, so a
						// null dictionary and an empty one produce identical bytes; Read turns
						// both back into null.
						var records = _dictionaryDscpValues?.Count ?? 0;
						writer.Write(records);
						if (0 < records)
						{
							foreach (var item in _dictionaryDscpValues!)
							{
								writer.Write(item.Key);
								writer.Write(item.Value);
							}
						}

						records = _dictionaryEcnValues?.Count ?? 0;
						writer.Write(records);
						if (0 < records)
						{
							foreach (var item in _dictionaryEcnValues!)
							{
								writer.Write(item.Key);
								writer.Write(item.Value);
							}
						}
					}
				}
			}

			//
			//	End of current record.
			//

			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// 	Saves a single Trace-Route Path object instance into a JSON writer.
		/// </summary>
		/// <param name="writer">
		/// 	The JSON writer to save to.
		/// </param>
		public void Write(out JsonObject writer)
		{
			// Elements are positional, not named: the order below must match Read(JsonObject)
			// exactly, and the list length must equal JsonSize for the version (10, 11, 12 or 14
			// elements).
			var jsonPair = new List<JsonObject>(JsonSize);
			var version = Version;
			// The version goes first so a reader can learn the layout before it reads the rest.
			jsonPair.Add(new JsonObject(version));
			jsonPair.Add(new JsonObject(_uniquePath));
			jsonPair.Add(new JsonObject(_indexPath));
			jsonPair.Add(new JsonObject((Int32) _flags));
			jsonPair.Add(new JsonObject(_countCities));
			jsonPair.Add(new JsonObject(_countCountries));
			jsonPair.Add(new JsonObject(_countHops));
			jsonPair.Add(new JsonObject(_countPacketsFailure));
			jsonPair.Add(new JsonObject(_countPacketsSuccess));
			jsonPair.Add(new JsonObject(_countTestRuns));
			jsonPair.Add(new JsonObject(_roundTripTimeMSecTotal));
			if (version > 1)
			{
				jsonPair.Add(JsonObject.ConvertDictionaryToJsonObject(_dictionaryErrorCodes));
				if (version > 3)
				{
					jsonPair.Add(new JsonObject(_minMss));
					jsonPair.Add(new JsonObject(_minPathMtu));
					if (version > 4)
					{
						// An empty dictionary is written as null, the same as a missing one, so
						// the element count stays fixed at 14 for v5 either way.
						if (0 < (_dictionaryDscpValues?.Count ?? 0))
						{
							var jsonObject = new Dictionary<string, JsonObject>(_dictionaryDscpValues!.Count);
							foreach (var item in _dictionaryDscpValues)
							{
								jsonObject[item.Key.ToString()] = new JsonObject(item.Value);
							}
							jsonPair.Add(new JsonObject(jsonObject));
						}
						else
						{
							jsonPair.Add(JsonObject.Null);
						}
						if (0 < (_dictionaryEcnValues?.Count ?? 0))
						{
							var jsonObject = new Dictionary<string, JsonObject>(_dictionaryEcnValues!.Count);
							foreach (var item in _dictionaryEcnValues)
							{
								jsonObject[item.Key.ToString()] = new JsonObject(item.Value);
							}
							jsonPair.Add(new JsonObject(jsonObject));
						}
						else
						{
							jsonPair.Add(JsonObject.Null);
						}
					}
				}
			}

			writer = new JsonObject(jsonPair);
		}

		/// <summary>
		/// 	Reads a single Trace-Route Path object instance from a file or file stream pointed to be a binary reader.
		/// </summary>
		/// <param name="reader">
		/// 	The binary reader object (file or file stream) to read from.
		/// </param>
		public override void Read(BinaryReader reader)
		{
			//
			//	Base for version control.
			//

			base.Read(reader);

			//
			//	Read the data.
			//

			var version = Version;
			if (version > 2) BinaryFileUtility.ReadVarString2(reader, ref _uniquePath); else BinaryFileUtility.ReadVarString1(reader, ref _uniquePath);
			// Fields are read in the same order and width as Write emits them for this version;
			// any change here must be mirrored there, or every later field and the end-of-record
			// marker will be read from the wrong offset.
			_indexPath = reader.ReadInt32();
			_flags = (AvailableTraceRoutePathFlags) reader.ReadInt32();
			_countCities = reader.ReadByte();
			_countCountries = reader.ReadByte();
			_countHops = reader.ReadByte();
			_countPacketsFailure = reader.ReadInt32();
			_countPacketsSuccess = reader.ReadInt32();
			_countTestRuns = reader.ReadInt32();
			_roundTripTimeMSecTotal = reader.ReadInt32();

			// The dictionaries are reset before the version branches so that reading an older
			// record into a reused instance never keeps dictionaries from an earlier read.
			_dictionaryErrorCodes = null;
			_dictionaryDscpValues = null;
			_dictionaryEcnValues = null;
			if (version > 1)
			{
				BinaryFileUtility.ReadDictionary1<Int32, TraceRoutePathErrorData>(reader, ref _dictionaryErrorCodes, 0);
				if (version > 3)
				{
					_minMss = reader.ReadUInt16();
					_minPathMtu = reader.ReadInt32();
					if (version > 4)
					{
						Byte k;
						Int32 v;
						var records = reader.ReadInt32();
						// A count of zero leaves the dictionary null rather than empty; each entry
						// is one key byte followed by a four-byte count, matching Write.
						if (records != 0)
						{
							_dictionaryDscpValues = new Dictionary<Byte, Int32>(records);
							for (var i = 0; i < records; i++)
							{
								k = reader.ReadByte();
								v = reader.ReadInt32();
								// Assigning by index rather than Add means a repeated key in the
								// stream overwrites the earlier entry instead of throwing.
								_dictionaryDscpValues[k] = v;
							}
						}

						records = reader.ReadInt32();
						if (records != 0)
						{
							_dictionaryEcnValues = new Dictionary<Byte, Int32>(records);
							for (var i = 0; i < records; i++)
							{
								k = reader.ReadByte();
								v = reader.ReadInt32();
								_dictionaryEcnValues[k] = v;
							}
						}
					}
				}
			}

			//
			//	End of current record.
			//

			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>
		/// 	Reads a single Trace-Route Path object instance from a JSON reader.
		/// </summary>
		/// <param name="reader">
		/// 	The JSON reader to read from.
		/// </param>
		public void Read(JsonObject reader)
		{
			// Only the minimum v1 size can be checked before the version is known; the version
			// element comes first, and once it is set JsonSize gives the full length for that
			// version, checked next.
			reader.ValidateArray(JsonSizeV1);
			var jsonPair = reader.ArrayObject!;

			var jsonIndex = 0;
			// Setting Version before UniquePath matters: the setter picks its length cap from
			// Version, so the order of these two steps cannot be swapped.
			Version = (byte) jsonPair[jsonIndex++].IntegerObject!.Value;

			reader.ValidateArray(JsonSize);
			var version = Version;
			// Assigned through the property, not the field, so an over-long string is cut to the
			// version's length limit and then trimmed.
			UniquePath = jsonPair[jsonIndex++].StringObject!;
			_indexPath = (Int32) jsonPair[jsonIndex++].IntegerObject!;
			_flags = (AvailableTraceRoutePathFlags) (Int32) jsonPair[jsonIndex++].IntegerObject!;
			_countCities = (byte) jsonPair[jsonIndex++].IntegerObject!;
			_countCountries = (byte) jsonPair[jsonIndex++].IntegerObject!;
			_countHops = (byte) jsonPair[jsonIndex++].IntegerObject!;
			_countPacketsFailure = (Int32) jsonPair[jsonIndex++].IntegerObject!;
			_countPacketsSuccess = (Int32) jsonPair[jsonIndex++].IntegerObject!;
			_countTestRuns = (Int32) jsonPair[jsonIndex++].IntegerObject!;
			_roundTripTimeMSecTotal = (Int32) jsonPair[jsonIndex++].IntegerObject!;

			// Cleared for the same reason as in the binary Read, so older-version JSON does not
			// inherit dictionaries from a previous load.
			_dictionaryErrorCodes = null;
			_dictionaryDscpValues = null;
			_dictionaryEcnValues = null;
			if (version > 1)
			{
				JsonObject.ConvertJsonObjectToDictionary(jsonPair[jsonIndex++], ref _dictionaryErrorCodes);
				if (version > 3)
				{
					_minMss = (ushort) jsonPair[jsonIndex++].IntegerObject!;
					_minPathMtu = (Int32) jsonPair[jsonIndex++].IntegerObject!;
					if (version > 4)
					{
						Byte k;
						Int32 v;
						var obj = jsonPair[jsonIndex++];
						// Write emits a JSON null for an absent or empty dictionary, so null here
						// leaves the field null; otherwise keys are the decimal text of the byte
						// value, as written by item.Key.ToString().
						if (!obj.IsNull)
						{
							IDictionary<String, JsonObject> jsonObject = obj.DictionaryObject!;
							_dictionaryDscpValues = new Dictionary<Byte, Int32>(jsonObject.Count);
							foreach (var item in jsonObject)
							{
								// Byte.Parse throws on a key that is not a whole number from 0 to
								// 255.
								k = Byte.Parse(item.Key);
								v = (Int32) item.Value.IntegerObject!;
								_dictionaryDscpValues[k] = v;
							}
						}

						obj = jsonPair[jsonIndex++];
						if (!obj.IsNull)
						{
							IDictionary<String, JsonObject> jsonObject = obj.DictionaryObject!;
							_dictionaryEcnValues = new Dictionary<Byte, Int32>(jsonObject.Count);
							foreach (var item in jsonObject)
							{
								k = Byte.Parse(item.Key);
								v = (Int32) item.Value.IntegerObject!;
								_dictionaryEcnValues[k] = v;
							}
						}
					}
				}
			}
		}

		#endregion



		#region Monitor Methods (IMonitorQueryManager)

		/// <summary>
		/// Gets the monitor header.
		/// </summary>
		/// <param name="format">Use HTML or Text strings.</param>
		/// <returns>The header string.</returns>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			var writer = new HtmlWriter();

			writer.Table();
			writer.Tr();
			writer.Th("Index<br/>Path");
			writer.Th("Unique<br/>Path");
			writer.Th("Count<br/>Test-Runs");
			writer.Th("Count<br/>Packets-Success");
			writer.Th("Count<br/>Packets-Failure");
			writer.Th("Round-Trip-Time<br/>Total (msec)");
			writer.Th("Flags");
			writer.Th("Count<br/>Hops");
			writer.Th("Count<br/>Cities");
			writer.Th("Count<br/>Countries");
			writer.Th("Min<br/>MSS");
			writer.Th("Min<br/>Path-MTU");
			writer.Th("Error<br/>Codes");
			writer.Th("DSCP<br/>Values");
			writer.Th("ECN<br/>Values");
			writer.TrEnd();

			return writer.ToString();
		}

		/// <summary>
		/// Gets the monitor content.
		/// </summary>
		/// <param name="format">Use HTML or Text strings.</param>
		/// <returns>The content string.</returns>
		public override string GetMonitorContent(MonitorFormat format)
		{
			var writer = new HtmlWriter();

			writer.Tr();
			writer.Td(_indexPath, "right");
			writer.Td(_uniquePath);
			writer.Td(_countTestRuns, "right");
			writer.Td(_countPacketsSuccess, "right");
			writer.Td(_countPacketsFailure, "right");
			writer.Td(_roundTripTimeMSecTotal.ToString("n0", CultureInfo.InvariantCulture), "right");
			writer.Td(EnumerationUtility.GetBitFlagsString<AvailableTraceRoutePathFlags>((Int32) _flags, false, true));
			writer.Td(_countHops, "right");
			writer.Td(_countCities, "right");
			writer.Td(_countCountries, "right");
			writer.Td(_minMss, "right");
			writer.Td(_minPathMtu, "right");
			writer.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter<Int32, TraceRoutePathErrorData>(format, _dictionaryErrorCodes));
			writer.Td();
			if (0 < (_dictionaryDscpValues?.Count ?? 0))
			{
				writer.Table();
				foreach (var item in _dictionaryDscpValues!)
				{
					writer.TableKeyValueRecord(item.Key.ToString(), item.Value);
				}
				writer.TableEnd();
			}
			else
			{
				writer.Space();
			}
			writer.TdEnd();
			writer.Td();
			if (0 < (_dictionaryEcnValues?.Count ?? 0))
			{
				writer.Table();
				foreach (var item in _dictionaryEcnValues!)
				{
					writer.TableKeyValueRecord(item.Key.ToString(), item.Value);
				}
				writer.TableEnd();
			}
			else
			{
				writer.Space();
			}
			writer.TdEnd();
			writer.TrEnd();

			return writer.ToString();
		}

		#endregion



		#region Equals Methods (IEquatable)

		/// <summary>
		/// 	Indicates whether the current Trace-Route Path data instance is equal to another object of the same type.
		/// </summary>
		/// <param name="other">
		/// 	An object to compare with this instance.
		/// </param>
		/// <returns>
		/// 	true if the current object is equal to the "other" parameter; otherwise, false.
		/// </returns>
		public bool Equals(TraceRoutePathData other)
			=> Equals(other, true);

		/// <summary>
		/// 	Indicates whether the current Trace-Route Path data instance is equal to another object of the same type.
		/// </summary>
		/// <param name="other">
		/// 	An object to compare with this instance.
		/// </param>
		/// <param name="includeIndexPath">A value indicating if the index path should be compared.</param>
		/// <returns>
		/// 	true if the current object is equal to the "other" parameter; otherwise, false.
		/// </returns>
		public bool Equals(TraceRoutePathData other, bool includeIndexPath)
		{
			var results = CountErrorCodes;
			// The error-code comparison checks the counts first, then compares the Values in
			// enumeration order, which is the order entries were added, not their key order; two
			// equal sets built in different orders can compare unequal.
			var areEqual = base.Equals(other)
				&& (!includeIndexPath || _indexPath.Equals(other._indexPath))
				&& string.Equals((_uniquePath ?? string.Empty), (other._uniquePath ?? string.Empty))
				&& _countCities.Equals(other._countCities)
				&& _countCountries.Equals(other._countCountries)
				&& _countHops.Equals(other._countHops)
				&& _countPacketsFailure.Equals(other._countPacketsFailure)
				&& _countPacketsSuccess.Equals(other._countPacketsSuccess)
				&& _countTestRuns.Equals(other._countTestRuns)
				&& _flags.Equals(other._flags)
				&& _roundTripTimeMSecTotal.Equals(other._roundTripTimeMSecTotal)
				&& results.Equals(other.CountErrorCodes)
				&& _minMss.Equals(other._minMss)
				&& _minPathMtu.Equals(other._minPathMtu)
				&& (0 == results || _dictionaryErrorCodes.Values.SequenceEqual(other._dictionaryErrorCodes.Values))
				&& ObjectUtility.SafeSequenceEqual(_dictionaryDscpValues, other._dictionaryDscpValues)
				&& ObjectUtility.SafeSequenceEqual(_dictionaryEcnValues, other._dictionaryEcnValues);
			return areEqual;
		}

		#endregion



		#region Randomize Methods (IRandomize)

		/// <summary>
		/// 	Fills in random data values for this version.
		/// </summary>
		/// <param name="parameters">A collection of prepared randomized data.</param>
		/// <seealso cref="M:MivoRia.Common.Core.Randomize.IRandomize.Randomize(MivoRia.Common.Core.Randomize.RandomizeParameterCollection)" />
		public void Randomize(IDictionary<String, RandomizeParameter> parameters)
		{
			// Everything is reset first so fields outside the chosen version stay zero or null, as
			// if the record had been read at that version.
			Clear();

			//
			//	Version control.
			//

			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			// The version is chosen first because every later block depends on it, mirroring the
			// version branches in Read and Write.
			var version = Version;

			//
			//	Trace-Route Path data.
			//

			_indexPath = RandomizeUtility.RandomInt(parameters, RandomizeIndexPath);
			_countCities = RandomizeUtility.RandomByte(parameters, RandomizeCountCities);
			_countCountries = RandomizeUtility.RandomByte(parameters, RandomizeCountCountries);
			_countHops= RandomizeUtility.RandomByte(parameters, RandomizeCountHops);
			_countPacketsFailure = RandomizeUtility.RandomInt(parameters, RandomizeCountPacketsFailure);
			_countPacketsSuccess = RandomizeUtility.RandomInt(parameters, RandomizeCountPacketsSuccess);
			_countTestRuns = RandomizeUtility.RandomInt(parameters, RandomizeCountTestRuns);
			// The drawn value is in the range 0 to 32767 and is then cast straight to the flag
			// type.
			_flags = (AvailableTraceRoutePathFlags) RandomizeUtility.RandomShort(parameters, RandomizeFlags);
			_roundTripTimeMSecTotal = RandomizeUtility.RandomInt(parameters, RandomizeRoundTripTimeMSecTotal);
			// Assigned through the property so the random string is cut to the version's length
			// limit.
			UniquePath = RandomizeUtility.RandomString(parameters, RandomizeUniquePath);

			//
			//	Error codes.
			//	Select-DSCP events.
			//	Select-ECN events.
			//
			if (version > 1)
			{
				RandomizeUtility.RandomizeDictionary(ref _dictionaryErrorCodes, parameters, RandomizeUtility.RandomByte(parameters, RandomizeCountErrorCodes));

				//
				//	Min MSS.
				//	Min Path MTU.
				//
				if (version > 3)
				{
					_minMss = RandomizeUtility.RandomUShort(parameters, RandomizeMinMss);
					_minPathMtu = RandomizeUtility.RandomInt(parameters, RandomizeMinPathMtu);

					//
					//	DSCP-Event And ECN-Event Dictionary.
					//
					if (version > 4)
					{
						var recordsDscp = RandomizeUtility.RandomByte(parameters, RandomizeCountDscpValues);
						// A zero count leaves the dictionary null, as Read does for an empty
						// record, so randomized and round-tripped data compare equal.
						if (0 != recordsDscp)
						{
							_dictionaryDscpValues = new Dictionary<byte, int>(recordsDscp);
							for (var i = (byte) 0; i < recordsDscp; i++)
							{
								// Random keys may repeat, and a repeat overwrites the earlier
								// entry, so the dictionary can end up with fewer entries than the
								// drawn count.
								_dictionaryDscpValues[RandomizeUtility.RandomByte(parameters, RandomizeDscpValue)] = RandomizeUtility.RandomInt(parameters, RandomizeDscpValueCount);
							}
						}

						var recordsEcn = RandomizeUtility.RandomByte(parameters, RandomizeCountEcnValues);
						if (0 != recordsEcn)
						{
							_dictionaryEcnValues = new Dictionary<byte, int>(recordsEcn);
							for (var i = (byte) 0; i < recordsEcn; i++)
							{
								_dictionaryEcnValues[RandomizeUtility.RandomByte(parameters, RandomizeEcnValue)] = RandomizeUtility.RandomInt(parameters, RandomizeEcnValueCount);
							}
						}
					}
				}
			}
		}

		#endregion



		#region Public Methods

		/// <summary>
		/// 	Determines whether the specified Trace-Route Path data instance has a specific trace-route path flag.
		/// </summary>
		/// <param name="flag">
		/// 	The flag to find in the Trace-Route Path data instance.
		/// </param>
		/// <returns>
		/// 	<c>true</c> if the specified Trace-Route Path data instance has the specified flag; otherwise, <c>false</c>.
		/// </returns>
		public bool HasFlag(AvailableTraceRoutePathFlags flag)
			=> ((_flags & flag) > 0);

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			_countCities = 0;
			_countCountries = 0;
			_countHops = 0;
			_countPacketsSuccess = 0;
			_countPacketsFailure = 0;
			_countTestRuns = 0;
			_dictionaryDscpValues = null;
			_dictionaryEcnValues = null;
			_dictionaryErrorCodes = null;
			_flags = 0;
			_indexPath = 0;
			_minMss = 0;
			_minPathMtu = 0;
			_roundTripTimeMSecTotal = 0;
			_uniquePath = null;
		}

		/// <summary>
		/// 	Adds the ping data to this data instance.
		/// </summary>
		public void Aggregate(IPingProperties? ping, Int32 errorCode, UInt16? mss, Int32? pathMtu, byte? dscp, byte? ecn)
		{
			var rrt = ping?.GetRoundTripTimes();
			var count = rrt?.Count ?? 0;
			for (var i = 0; i < count; i++)
			{
				var pingTime = rrt![i];
				if (pingTime.HasValue)
				{
					_roundTripTimeMSecTotal += pingTime.Value;
					_countPacketsSuccess++;
				}
				else
				{
					_countPacketsFailure++;
				}
			}

			// Zero or null means not measured and is skipped. A stored value of 0 means nothing
			// recorded yet, so the first real value is taken as it is and later ones keep the
			// minimum.
			if (0 < mss.GetValueOrDefault())
				_minMss = (0 == _minMss) ? mss!.Value : Math.Min(_minMss, mss!.Value);

			// Same rule as MSS: zero, negative and missing values are skipped, and 0 in the field
			// means nothing recorded yet.
			if (0 < pathMtu!.GetValueOrDefault())
				_minPathMtu = (0 == _minPathMtu) ? pathMtu!.Value : Math.Min(_minPathMtu, pathMtu!.Value);

			if (dscp.HasValue)
			{
				_dictionaryDscpValues ??= [];
				// A missing key leaves oldValue as 0, so the first sighting stores 1.
				_dictionaryDscpValues.TryGetValue(dscp!.Value, out var oldValue);
				_dictionaryDscpValues[dscp.Value] = ++oldValue;
			}

			if (ecn.HasValue)
			{
				_dictionaryEcnValues ??= [];
				_dictionaryEcnValues.TryGetValue(ecn!.Value, out var oldValue);
				_dictionaryEcnValues[ecn.Value] = ++oldValue;
			}

			// Called last so every ping call counts exactly one test run, whatever the probe
			// result.
			Aggregate(errorCode);
		}

		/// <summary>
		/// 	Adds the error code to this data instance.
		/// </summary>
		/// <param name="errorCode">The error code to aggregate.</param>
		public void Aggregate(Int32 errorCode)
		{
			// Counted for every call, including error code 0 or below, which count as runs with no
			// error.
			_countTestRuns++;

			//
			//	Error Code.
			//
			if (0 < errorCode)
			{
				_dictionaryErrorCodes ??= [];
				if (!_dictionaryErrorCodes.TryGetValue(errorCode, out var errorData))
				{
					errorData = new TraceRoutePathErrorData(errorCode, 1);
					_dictionaryErrorCodes.Add(errorCode, errorData);
				}
				else
				{
					// Counted in place on the stored instance; this relies on the error data being
					// a reference type.
					errorData.ErrorCounter++;
				}
			}
		}

		/// <summary>
		/// 	Adds the trace-route path data to this data instance.
		/// </summary>
		/// <param name="data">The data to add to this instance.</param>
		public void Aggregate(TraceRoutePathData data)
		{
			// These sums can overflow Int32 without an error in unchecked code, when many large
			// paths are merged.
			_countPacketsFailure += data._countPacketsFailure;
			_countPacketsSuccess += data._countPacketsSuccess;
			_countTestRuns += data._countTestRuns;
			_roundTripTimeMSecTotal += data._roundTripTimeMSecTotal;

			//
			//	Error Code.
			//
			if (0 < data.CountErrorCodes)
			{
				_dictionaryErrorCodes ??= [];
				foreach (var item in data._dictionaryErrorCodes)
				{
					var key = item.Key;
					if (!_dictionaryErrorCodes.TryGetValue(key, out var errorCode))
					{
						// Copied rather than shared, so later merges into this instance do not
						// change the source's error data.
						errorCode = new TraceRoutePathErrorData(item.Value);
						_dictionaryErrorCodes.Add(key, errorCode);
					}
					else
					{
						errorCode.Aggregate(item.Value);
					}
				}
			}

			//
			//	Min MSS.
			//
			if (0 != data._minMss)
				_minMss = (0 == _minMss) ? data._minMss : Math.Min(_minMss, data._minMss);

			//
			//	Min Path MTU.
			//
			if (0 != data._minPathMtu)
				_minPathMtu = (0 == _minPathMtu) ? data._minPathMtu : Math.Min(_minPathMtu, data._minPathMtu);

			//
			//	DSCP-Select Values.
			//
			if (null != data._dictionaryDscpValues)
			{
				int value;
				if (null == _dictionaryDscpValues)
				{
					// Copied on first merge so this instance never shares a dictionary with the
					// source.
					_dictionaryDscpValues = new Dictionary<Byte, Int32>(data._dictionaryDscpValues);
				}
				else
				{
					foreach (var item in data._dictionaryDscpValues)
					{
						_dictionaryDscpValues.TryGetValue(item.Key, out value);
						// A missing key counts as zero, so the counts from both sides are summed
						// per value.
						_dictionaryDscpValues[item.Key] = (value + item.Value);
					}
				}
			}

			//
			//	ECN-Select Values.
			//
			if (null != data._dictionaryEcnValues)
			{
				int value;
				if (null == _dictionaryEcnValues)
				{
					_dictionaryEcnValues = new Dictionary<Byte, Int32>(data._dictionaryEcnValues);
				}
				else
				{
					foreach (var item in data._dictionaryEcnValues)
					{
						_dictionaryEcnValues.TryGetValue(item.Key, out value);
						_dictionaryEcnValues[item.Key] = (value + item.Value);
					}
				}
			}
		}

		#endregion
	}
}
