using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Multi variate histogram class
    /// </summary>
    [Serializable]
    [DataContract]
    public class WideHistogramDataSampled : BaseVersionedData, ICloneable, IComparable<WideHistogramDataSampled>, IEquatable<WideHistogramDataSampled>, IJsonReaderWriter, IMeasurementSampled, IRandomize, IWideHistogramDataMeasurement
    {
        #region Public Types
        /// <summary>
        /// Used to represent multi variate (SUM/MIN/MAX) data at each data point in the histogram
        /// </summary>
        [DataContract]
        public class WideDataSampled : IBinaryReaderWriter, ICloneable, IEquatable<WideDataSampled>, IJsonReaderWriter, IMonitorHeaderContentFooter, IRandomize
        {
            #region Public Constants
            public const string ClassName = "WideDataSampled";

            public const string RandomizeValueKey = "WideDataSampled.Value";
			#endregion

			#region Private Variables
			private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 0, 100000);

			private double[] _data;
			#endregion

			#region Public Properties
			/// <summary>
			/// Array of doubles, allows for multi dimensional, same index returns a unique item
			/// </summary>
            [DataMember]
			public double[] Data { get => _data; set { } }
			#endregion

			#region Constructors
			/// <summary>
			/// Default constructor
			/// </summary>
			/// <param name="width"></param>
			public WideDataSampled(byte width)
            {
                _data = new double[width];
            }

            /// <summary>
            /// Copy constructor
            /// </summary>
            /// <param name="copyFrom"></param>
            public WideDataSampled(WideHistogramDataSampled.WideDataSampled copyFrom)
            {
                int length = copyFrom._data.Length;
                _data = new double[length];
                Array.Copy(copyFrom._data, _data, length);
            }
			#endregion


			#region Public Indexer
			/// <summary>
			/// Indexer
			/// </summary>
			/// <param name="index"></param>
			/// <returns></returns>
			public double this[int index]
			{
				get
				{
					return _data[index];
				}

				set
				{
					_data[index] = value;
				}
			}
			#endregion

			#region Public Methods
			/// <summary>
			/// Clone on self
			/// </summary>
			/// <returns></returns>
			public object Clone()
			{
				return new WideHistogramDataSampled.WideDataSampled( this );
			}

            /// <summary>
            /// Write binary data
            /// </summary>
            /// <param name="writer"></param>
            public void Write( BinaryWriter writer )
            {
                // Writes width doubles with no length prefix, so Read must be called on an object
                // of the same width.
                int length = _data.Length;

                for (int i = 0; i < length; i++)
                {
                    writer.Write( _data[i] );
                }
            }

            public void Write( out JsonObject writer )
            {
                int length = _data.Length;
                var builder = new List<JsonObject>(length);
                for (int i = 0; i < length; i++)
                {
                    builder.Add( new JsonObject(_data[i]) );
                }
                writer = new JsonObject(builder);
            }

            /// <summary>
            /// Read binary data
            /// </summary>
            /// <param name="reader"></param>
            public void Read( BinaryReader reader )
            {
                int length = _data.Length;

                for (int i = 0; i < length; i++)
                {
                    _data[i] = reader.ReadDouble();
                }
            }

            public void Read( JsonObject reader )
            {
                int length = _data.Length;
                reader.ValidateArray( length );

                var list = reader.ArrayObject;
                // The JSON array length must equal the current width; the array is validated
                // before reading.
                for (int index = 0; index < length; index++) _data[index] = list[index].FloatObject;
            }

            public bool Equals( WideHistogramDataSampled.WideDataSampled other )
            {
                int length = _data.Length;
                bool retVal = length.Equals( other._data.Length );
                if (retVal)
                {
                    for (int i = 0; i < length; i++)
                    {
                        retVal = _data[i].Equals( other._data[i] );
                        if (retVal == false)
                        {
                            break;
                        }
                    }
                }
                return retVal;
            }

            public void Randomize( IDictionary<string, RandomizeParameter> parameters )
            {
                int length = _data.Length;

                for (int i = 0; i < length; i++)
                {
                    _data[i] = RandomizeUtility.RandomDouble( parameters, WideDataSampled.RandomizeValue );
                }
            }


			public string GetMonitorHeader(MonitorFormat format)
			{
				return GetMonitorHeader( format, default(double?) );
            }
            
			public string GetMonitorHeader(MonitorFormat format, double? max)
			{
				var builder = new HtmlWriter();
                if (max.HasValue)
                {
                // The first header row applies only when a max column follows the data cells.
                builder.Table()
                    .Tr()
                    .AppendFormat("<th colspan={0}>Count<th>Max</th>", _data.Length)
                    .TrEnd();
                }
                else
                {
                builder.Table();
                }

				return builder.ToString();
			}

			public string GetMonitorContent(MonitorFormat format)
			{
				return GetMonitorContent( format, default(double ?) );
            }

			public string GetMonitorContent(MonitorFormat format, double? max)
			{
				var builder = new HtmlWriter();
				var length = _data.Length;

				builder.Tr();
			    for (int index = 0; index < length; index++) builder.Td(_data[index].ToString("n1", CultureInfo.InvariantCulture), "right");
				if (max != null) builder.Td(max.Value.ToString("n1", CultureInfo.InvariantCulture), "right");
				builder.TrEnd();

				return builder.ToString();
			}

			public string GetMonitorFooter(MonitorFormat format)
			{
				var builder = HtmlUtility.TableEnd();
				return builder.ToString();
			}

			/// <summary>
			/// Clears the wide data
			/// </summary>
			public void Clear()
            {
                int length = _data.Length;

                for (int i = 0; i < length; i++)
                {
                    _data[i] = 0;
                }
            }
			#endregion

			#region Internal Methods
			/// <summary>
			/// Adds the other object to self
			/// </summary>
			/// <param name="other"></param>
			internal void Add(WideDataSampled other)
			{
				int length = _data.Length;

				for (int i = 0; i < length; i++)
				{
					_data[i] += other._data[i];
				}
			}

			/// <summary>
			/// Multiplies value to self
			/// </summary>
			/// <param name="value"></param>
			internal void Mult(long value)
			{
				int length = _data.Length;

				for (int i = 0; i < length; i++)
				{
					_data[i] = _data[i] * value;
				}
			}

			/// <summary>
			/// Gets the maximum of the parameter and self
			/// </summary>
			/// <param name="other"></param>
			internal void Max(WideDataSampled other)
			{
				int length = _data.Length;

				for (int i = 0; i < length; i++)
				{
					_data[i] = Math.Max( _data[i], other._data[i] );
				}
			}

			/// <summary>
			/// Gets the minimum of the parameter and self
			/// </summary>
			/// <param name="other"></param>
			internal void Min(WideDataSampled other)
			{
				int length = _data.Length;

				for (int i = 0; i < length; i++)
				{
					_data[i] = Math.Min( _data[i], other._data[i] );
				}
			}

			/// <summary>
			/// Copies other into self
			/// </summary>
			/// <param name="other"></param>
			internal void CopyFrom(WideDataSampled other)
			{
				Array.Copy( other._data, _data, _data.Length );
			}
			#endregion
        }
        

        #region Public Enumerations
        [Flags]
        public enum Flags : int
        {
            /// <summary>
            /// Stored as a single byte in the binary and JSON formats, so values must stay below
            /// 256.
            /// </summary>
            None = 0x00,
            IsLogarithmic = 0x01,
            AllowExtraIntervalBeyondMax = 0x02,
            AllowZeroInterval = 0x04,
        }
        #endregion
		#endregion

		#region Public Constants
		public const byte  CurrentVersionValue  =  1;
		public const string ClassName = "WideHistogramDataSampled";


		public const string RandomizeVersionKey = "WideHistogramDataSampled.Version";
		public const string RandomizeBitFlagsKey = "WideHistogramDataSampled.BitFlags";
		public const string RandomizeCountDataKey = "WideHistogramDataSampled.CountData";
		public const string RandomizeCountKey = "WideHistogramDataSampled.Count";
		public const string RandomizeDataMaxKey = "WideHistogramDataSampled.DataMax";
		public const string RandomizeDataMinKey = "WideHistogramDataSampled.DataMin";
		public const string RandomizeIntervalsKey = "WideHistogramDataSampled.Intervals";
		public const string RandomizeIntervalSizeKey = "WideHistogramDataSampled.IntervalSize";
		public const string RandomizeMaxKey = "WideHistogramDataSampled.Max";
		public const string RandomizeMinKey = "WideHistogramDataSampled.Min";
		public const string RandomizeWidthKey = "WideHistogramDataSampled.Width";
		#endregion

		#region Internal Constants
		internal const ushort MinIntervals = 2;
		internal const ushort MaxIntervals = 1000;
		#endregion

		#region Protected Constants
		#endregion

		#region Private Constants
		/// <summary>
		/// Number of top-level elements in the JSON array for version 1.
		/// </summary>
		private const byte JsonSizeV1 = 12;
		#endregion

		#region Public Variables
		public static readonly ConfigParameterIntegerLimits IntervalLimits = new ConfigParameterIntegerLimits(10, MinIntervals, MaxIntervals);

        public static readonly ConfigParameterIntegerLimits IntervalSizeLimits = new ConfigParameterIntegerLimits(0, 0, 1000000000);
		#endregion

		#region Internal Variables
		#endregion

		#region Protected Variables
		#endregion

		#region Private Variables
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter(RandomizeBitFlagsKey, (long)Flags.None, (long)(Flags.AllowExtraIntervalBeyondMax | Flags.AllowZeroInterval | Flags.IsLogarithmic));
		private static readonly RandomizeParameter RandomizeCountData = new RandomizeParameter(RandomizeCountDataKey, WideHistogramDataSampled.MinIntervals, WideHistogramDataSampled.MaxIntervals/50);
		private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0, 0x7f, 0xff, 0x7fff, 0xffff, Int32.MaxValue, UInt32.MaxValue, Int64.MaxValue);
		private static readonly RandomizeParameter RandomizeDataMax = new RandomizeParameter(RandomizeDataMaxKey, 10000, 100000);
		private static readonly RandomizeParameter RandomizeDataMin = new RandomizeParameter(RandomizeDataMinKey, 0, 10000);
		private static readonly RandomizeParameter RandomizeIntervals = new RandomizeParameter(RandomizeIntervalsKey, 10, 100);
		private static readonly RandomizeParameter RandomizeIntervalSize = new RandomizeParameter(RandomizeIntervalSizeKey, 100, 1000);
		private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 50000, 100000);
		private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0, 10);
		private static readonly RandomizeParameter RandomizeWidth = new RandomizeParameter(RandomizeWidthKey, 1, 10);

		private byte _width;
		private double _dataMax;
		private double _dataMin;
		private Flags _bitFlags;
		private int _intervalSize;
		private WideDataSampled[] _listIntervalCount;
		private ushort _intervals;
		private WideDataSampled _counter;
		private WideDataSampled _max;
		private WideDataSampled _min;
		private WideDataSampled _total;
		private bool _allowExtraIntervalBeyondMax;
		private bool _allowZeroInterval;
		private bool _isLogarithmic;
		private double? _geometricMean;
		private double? _geometricStandardDeviation;
		private double? _median;
		private double? _standardDeviation;
		private int _index;
		private double[] _listIntervalMax;
		#endregion

		#region Public Properties
		/// <summary>
		/// Flags&lt;AllowExtraIntervalBeyondMax&gt;
		/// </summary>
		[DataMember]
		public bool AllowExtraIntervalBeyondMax
		{
			get
			{
				return HasFlag( Flags.AllowExtraIntervalBeyondMax );
			}
			set
			{
				SetFlag( Flags.AllowExtraIntervalBeyondMax, value );
				_allowExtraIntervalBeyondMax = value;
			}
		}

		/// <summary>
		/// Flags&lt;AllowZeroInterval&gt;
		/// </summary>
		[DataMember]
		public bool AllowZeroInterval
		{
			get
			{
				return HasFlag( Flags.AllowZeroInterval );
			}
			set
			{
				SetFlag( Flags.AllowZeroInterval, value );
				_allowZeroInterval = value;
			}
		}

		/// <summary>
		/// Gets the average based on the counter and total (do not check)
		/// </summary>
		public double Average
		{
			get
			{
				//OPTIMIZATION: compare as less than since NaN will return false
				if (0 < _counter[0])
				{
					return _total[0] / _counter[0];
				}

				return 0.0;
			}
		}

		/// <summary>
		/// Gets the number of intervals (returns <c>ListIntervalCount.Length</c>)
		/// </summary>
		public int CountData
		{
			get
			{
				return _listIntervalCount.Length;
			}
		}

		/// <summary>
		/// Gets the counter data
		/// </summary>
		[DataMember]
		public long Counter
		{
			get
			{
				return (long)_counter[0];
			}
			set
			{
			}
		}

		/// <summary>
		/// Gets the counter data as a double
		/// </summary>
		public double CounterDouble
		{
			get
			{
				return _counter[0];
			}
			set
			{
			}
		}

		/// <summary>
		/// Gets the maximum data value
		/// </summary>
		[DataMember]
		public double DataMax
		{
			get
			{
				return _dataMax;
			}
			set
			{
			}
		}

		/// <summary>
		/// Gets the minimum data value
		/// </summary>
		[DataMember]
		public double DataMin
		{
			get
			{
				return _dataMin;
			}
			set
			{
			}
		}
			
		/// <summary>
		/// Gets the field containing the flags
		/// </summary>
		public Flags BitFlags
		{
			get
			{
				return _bitFlags;
			}
			private set
			{
				_bitFlags = value;
				// Keeps the cached booleans in step with the flags; the hot paths read the cached
				// fields rather than the flags.
				if (_bitFlags != Flags.None)
				{
					_allowExtraIntervalBeyondMax = AllowExtraIntervalBeyondMax;
					_allowZeroInterval = AllowZeroInterval;
					_isLogarithmic = IsLogarithmic;
				}
				else
				{
					_allowExtraIntervalBeyondMax = false;
					_allowZeroInterval = false;
					_isLogarithmic = false;
				}
			}
		}

		/// <summary>
		/// Gets the number of intervals
		/// </summary>
		[DataMember]
		public ushort Intervals
		{
			get
			{
				return _intervals;
			}
			set
			{
			}
		}

		/// <summary>
		/// Gets the interval size
		/// </summary>
		[DataMember]
		public int IntervalSize
		{
			get
			{
				return _intervalSize;
			}
			set
			{
			}
		}
			
		/// <summary>
		/// Flags&lt;IsLogarithmic&gt; Gets if we are log based or not
		/// </summary>
		[DataMember]
		public bool IsLogarithmic
		{
			get
			{
				return HasFlag( Flags.IsLogarithmic );
			}
			set
			{
				SetFlag( Flags.IsLogarithmic, value );
				_isLogarithmic = value;
			}
		}

		/// <summary>
		/// Gets the entire list of interval counts
		/// </summary>
		[DataMember]
		public WideDataSampled[] ListIntervalCount
		{
			get
			{
				return _listIntervalCount;
			}
			set
			{
			}
		}

		/// <summary>
		/// Gets the entire list of interval maximums (should be Intervals in length)
		/// </summary>
		[DataMember]
		public double[] ListIntervalMax
		{
			get
			{
				return _listIntervalMax;
			}
			set
			{
			}
		}
			
		/// <summary>
		/// Gets the maximum of the <c>WideData</c> element
		/// </summary>
		[DataMember]
		public double Max
		{
			get
			{
				return _max[0];
			}
			set
			{
			}
		}

		/// <summary>
		/// Gets the minimum of the <c>WideData</c> element
		/// </summary>
		[DataMember]
		public double Min
		{
			get
			{
				return _min[0];
			}
			set
			{
			}
		}

		/// <summary>
		/// Gets the individual total based on the <c>WideData</c> size
		/// </summary>
		[DataMember]
		public double Total
		{
			get
			{
				return _total[0];
			}
			set
			{
			}
		}

		/// <summary>
		/// Pointer to the wide data counter
		/// </summary>
		public WideDataSampled WideDataCounter
		{
			get
			{
				return _counter;
			}
		}

		/// <summary>
		/// Pointer to the wide data total
		/// </summary>
		public WideDataSampled WideDataTotal
		{
			get
			{
				return _total;
			}
		}
			
		/// <summary>
		/// Gets the individual item width
		/// </summary>
		[DataMember]
		public byte Width
		{
			get
			{
				return _width;
			}
			set
			{
			}
		}

		public double? AverageNullable
		{
			get
			{
				return 0 < _counter[0]
					? (double)_total[0] / _counter[0]
					: default( double? );
			}
		}

		public int CounterMedian
		{
			get
			{
				return (int)_counter[0];
			}
		}

		public double? CounterNullable
		{
			get
			{
				return _counter[0];
			}
		}

		public override byte CurrentVersion
		{
			get
			{
				return CurrentVersionValue;
			}
		}

		public double? GeometricMeanNullable
		{
			get
			{
				return _geometricMean;
			}
		}

		public double? GeometricStandardDeviationNullable
		{
			get
			{
				return _geometricStandardDeviation;
			}
		}
			
		public int JsonSize
		{
			get
			{
				return JsonSizeV1;
			}
		}

		public double? MaxNullable
		{
			get
			{
				return 0 < _counter[0]
					? _max[0]
					: default( double? );
			}
		}

		public MeasurementClassType MeasurementClass
		{
			get
			{
				return MeasurementClassType.WideHistogramSampled;
			}
		}

		public double? MedianNullable
		{
			get
			{
				return _median;
			}
		}

		public double? MinNullable
		{
			get
			{
				return 0 < _counter[0]
					? _min[0]
					: default( double? );
			}
		}

		public double? StandardDeviationNullable
		{
			get
			{
				return _standardDeviation;
			}
		}

		public double TotalDouble
		{
			get
			{
				return _total[0];
			}
		}

		public double? TotalDoubleNullable
		{
			get
			{
				return 0 < _counter[0]
					? _total[0]
					: default( double? );
			}
		}

		public long TotalLong
		{
			get
			{
				return (long)_total[0];
			}
		}

		public double? WeightedAverageNullable
		{
			get
			{
				return AverageNullable;
			}
		}

		public double? WeightedCounterNullable
		{
			get
			{
				return CounterNullable;
			}
		}
		#endregion

		#region Constructors
		public WideHistogramDataSampled() { }

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="width"></param>
		/// <param name="intervals"></param>
		/// <param name="isLogarithmic"></param>
		/// <param name="intervalSize"></param>
		/// <param name="dataMax"></param>
		public WideHistogramDataSampled(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax)
			: this(width, intervals, isLogarithmic, intervalSize, dataMax, 0, false, false)
		{
		}

		/// <summary>
		/// Constructor with data min
		/// </summary>
		/// <param name="width"></param>
		/// <param name="intervals"></param>
		/// <param name="isLogarithmic"></param>
		/// <param name="intervalSize"></param>
		/// <param name="dataMax"></param>
		/// <param name="dataMin"></param>
		public WideHistogramDataSampled(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin)
			: this(width, intervals, isLogarithmic, intervalSize, dataMax, dataMin, 0 < intervals && 0 < intervalSize, false)
		{
		}

		/// <summary>
		/// Constructor with extra interval
		/// </summary>
		/// <param name="width"></param>
		/// <param name="intervals"></param>
		/// <param name="isLogarithmic"></param>
		/// <param name="intervalSize"></param>
		/// <param name="dataMax"></param>
		/// <param name="allowExtraIntervalBeyondMax"></param>
		public WideHistogramDataSampled( byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax )
			: this( width, intervals, isLogarithmic, intervalSize, dataMax, 0, allowExtraIntervalBeyondMax, false )
		{
		}

		/// <summary>
		/// Constructor with extra interval and allow 0 to be separate
		/// </summary>
		/// <param name="width"></param>
		/// <param name="intervals"></param>
		/// <param name="isLogarithmic"></param>
		/// <param name="intervalSize"></param>
		/// <param name="dataMax"></param>
		/// <param name="allowExtraIntervalBeyondMax"></param>
		/// <param name="allowZeroInterval"></param>
		public WideHistogramDataSampled(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax, bool allowZeroInterval)
			: this(width, intervals, isLogarithmic, intervalSize, dataMax, 0, allowExtraIntervalBeyondMax, allowZeroInterval)
		{
		}

		/// <summary>
		/// Constructor with extra interval and allow 0 to be separate and data min
		/// </summary>
		/// <param name="width"></param>
		/// <param name="intervals"></param>
		/// <param name="isLogarithmic"></param>
		/// <param name="intervalSize"></param>
		/// <param name="dataMax"></param>
		/// <param name="dataMin"></param>
		/// <param name="allowExtraIntervalBeyondMax"></param>
		/// <param name="allowZeroInterval"></param>
		public WideHistogramDataSampled(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin, bool allowExtraIntervalBeyondMax, bool allowZeroInterval)
		{
			// A width of 0 is raised to 1, so index 0 always exists in every wide array.
			_width = Math.Max( (byte)1, width );
			// Flags are set first so that Initialize below sees the final _bitFlags.
			AllowExtraIntervalBeyondMax = allowExtraIntervalBeyondMax;
			AllowZeroInterval = allowZeroInterval;
			IsLogarithmic = isLogarithmic;
			Initialize( (ushort)intervals, intervalSize, dataMax, dataMin, _bitFlags );
		}

		/// <summary>
		/// Assignment constructor
		/// </summary>
		/// <param name="copyFrom"></param>
		public WideHistogramDataSampled(WideHistogramDataSampled copyFrom)
			: base( copyFrom )
		{
			_width = copyFrom._width;
			// Rebuilds the same layout, then copies counts; only the shorter of the two bin lists
			// is copied.
			Initialize( copyFrom._intervals, copyFrom._intervalSize, copyFrom._dataMax, copyFrom._dataMin, copyFrom._bitFlags );

			// This guards against a mismatch when the source layout was changed by
			// MergeFinalizedHistogram.
			int length = Math.Min( _listIntervalCount.Length, copyFrom._listIntervalCount.Length );

			for (int i = 0; i < length; i++)
			{
				_listIntervalCount[i].CopyFrom( copyFrom._listIntervalCount[i] );
			}
			_counter = new WideDataSampled( copyFrom._counter );
			_max = new WideDataSampled( copyFrom._max );
			_min = new WideDataSampled( copyFrom._min );
			_total = new WideDataSampled( copyFrom._total );
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Gets the version specific random parameters
		/// </summary>
		/// <param name="version"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public object Clone()
		{
			return new WideHistogramDataSampled( this );
		}

		public int CompareTo(Object obj)
		{
			WideHistogramDataSampled histogram = obj as WideHistogramDataSampled;
			if (histogram == null)
			{
				return -1;
			}

			return CompareTo( histogram );
		}

		public int CompareTo(WideHistogramDataSampled other)
		{
			return Average.CompareTo( other.Average );
		}


		public override string GetMonitorHeader(MonitorFormat format)
		{
			var builder = new HtmlWriter();
			int length = CountData;

			builder.Table();
			if (0 < length)
			{
				builder.Tr()
					.Th("Details");
                for (int i = 0; i < length; i++)
                {
                    builder.Th(i);
                }
                builder.TrEnd();
			}

			return builder.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			var builder = new HtmlWriter();
			int length = CountData;

            if (0 < length)
            {
                builder.Tr()
                    .Td()
                    .Table();

                builder.Tr()
                    .Td( HtmlUtility.Bold(HtmlUtility.Nobr("Data-Max")) )
                    .Td( _dataMax.ToString( "n3", CultureInfo.InvariantCulture ) )
                    .TrEnd();

                builder.Tr()
                    .Td( HtmlUtility.Bold(HtmlUtility.Nobr("Data-Min")) )
                    .Td( _dataMin.ToString( "n3", CultureInfo.InvariantCulture ) )
                    .TrEnd();

                if (_bitFlags != Flags.None)
                {
                    builder.Tr()
                        .Td( HtmlUtility.Bold("Flags") )
                        .Td( EnumerationUtility.GetBitFlagsString<Flags>((long)_bitFlags, false, true) )
                        .TrEnd();
                }

				builder.Tr()
					.Td(HtmlUtility.Bold("Counter"))
					.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _counter))
					.TrEnd();

                builder.Tr()
                    .Td( HtmlUtility.Bold("Totals") )
                    .Td(_total.GetMonitorContent(format))
                    .TrEnd();

                builder.Tr()
                    .Td(HtmlUtility.Bold("Max"))
                    .Td(_max.GetMonitorContent(format))
                    .TrEnd();

                builder.Tr()
                    .Td(HtmlUtility.Bold("Min"))
                    .Td(_min.GetMonitorContent(format))
                    .TrEnd();

                builder.TableEnd()
                    .TdEnd();

                // One nested table per bin, headed with that bin's maximum.
                if (0 < length)
                {
					double max;
                    for (int i = 0; i < length; i++)
                    {
						max = _listIntervalMax[i];
                        builder.Td()
							.Append(_listIntervalCount[i].GetMonitorHeader(format, max))
							.Append(_listIntervalCount[i].GetMonitorContent(format, max))
                            .TableEnd()
                            .TdEnd();
                    }
                }
                builder.TrEnd();
            }

            return builder.ToString();
		}

		public bool Equals(WideHistogramDataSampled other)
		{
			// Compares bin counts but not bin maxima, flags or bounds.
			bool retVal = _width.Equals( other._width )
				&& CountData.Equals( other.CountData )
				&& _counter.Equals( other._counter )
				&& _max.Equals( other._max )
				&& _min.Equals( other._min )
				&& _total.Equals( other._total );

			int length = CountData;

			if( retVal && 0 < length)
			{
				for (int i = 0; i < length; i++)
				{
					retVal = _listIntervalCount[i].Equals( other._listIntervalCount[i] );
					if (retVal == false)
					{
						break;
					}
				}
			}

			return retVal;
		}

		public override void Write(BinaryWriter writer)
		{
			// The field order here must match Read exactly.
			base.Write( writer );			// write the version (max 255)
			writer.Write( _width );
			writer.Write( (byte)_bitFlags );
			writer.Write( _dataMax );
			writer.Write( _dataMin );
			_counter.Write( writer );
			_total.Write( writer );
			_max.Write( writer );
			_min.Write( writer );
			writer.Write( _intervals );
			// The interval size is written only for linear histograms; Read relies on the flags
			// already read to decide whether to expect it.
			if (_isLogarithmic == false)
			{
				writer.Write( _intervalSize );
			}

			int length = _listIntervalCount.Length;
			for (int i = 0; i < length; i++)
			{
				_listIntervalCount[i].Write( writer );
			}
			// Written last so Read can confirm the record ended where expected.
			BinaryFileUtility.WriteEndOfRecord( writer );		// checksum check at the end
		}

        public void Write(out JsonObject writer)
        {
            var builder = new List<JsonObject>(JsonSizeV1);
			builder.Add(new JsonObject(Version));
			builder.Add(new JsonObject(_width));
			builder.Add(new JsonObject((byte)_bitFlags));
			builder.Add(new JsonObject(_dataMax));
			builder.Add(new JsonObject(_dataMin));
			builder.Add(JsonObject.ConvertObjectToJsonObject(_counter));
			builder.Add(JsonObject.ConvertObjectToJsonObject(_total));
			builder.Add(JsonObject.ConvertObjectToJsonObject(_max));
			builder.Add(JsonObject.ConvertObjectToJsonObject(_min));
			builder.Add(new JsonObject(_intervals));
			// Logarithmic histograms store 0 as the interval size, so Read always finds 12
			// elements.
			builder.Add(new JsonObject(_isLogarithmic ? 0 : _intervalSize));
			builder.Add(JsonObject.ConvertListToJsonObject(_listIntervalCount));
            writer = new JsonObject(builder);
        }

		public override void Read(BinaryReader reader)
		{
			base.Read( reader );			// read the version

			_width = reader.ReadByte();
			// Setting through the property also refreshes the cached flag booleans, which the read
			// step below depends on.
			BitFlags = (Flags)reader.ReadByte();
			_dataMax = reader.ReadDouble();
			_dataMin = reader.ReadDouble();
			_counter = CreateWideData();
			_counter.Read( reader );
			_total = CreateWideDataDouble();
			_total.Read( reader );
			_max = CreateWideDataDouble();
			_max.Read( reader );
			_min = CreateWideDataDouble();
			_min.Read( reader );
			// For logarithmic histograms, _intervalSize is not read and keeps whatever value it
			// had before.
			_intervals = reader.ReadUInt16();
			if (_isLogarithmic == false)
			{
				_intervalSize = reader.ReadInt32();
			}
			// Rebuilds the bins from the fields just read, so a size or count in the stream that
			// differs from the writer's changes how many bins are read back.
			Initialize();
			int length = _listIntervalCount.Length;
			for (int i = 0; i < length; i++)
			{
				_listIntervalCount[i].Read( reader );
			}
			BinaryFileUtility.ReadEndOfRecord( reader );		// checksum check at the end
		}

		public void Read(JsonObject reader)
		{
			reader.ValidateArray(JsonSizeV1);

			var list = reader.ArrayObject;
			var index = 0;
			Version = (byte)list[index++].IntegerObject;

			reader.ValidateArray(JsonSize);
			_width = (byte)list[index++].IntegerObject;
			BitFlags = (Flags)(int)list[index++].IntegerObject;
			_dataMax = list[index++].FloatObject;
			_dataMin = list[index++].FloatObject;

			_counter = CreateWideData();
			_counter.Read(list[index++]);

			_total = CreateWideDataDouble();
			_total.Read(list[index++]);

			_max = CreateWideDataDouble();
			_max.Read(list[index++]);

			_min = CreateWideDataDouble();
			_min.Read(list[index++]);

			_intervals = (ushort)list[index++].IntegerObject;
			_intervalSize = (int)list[index++].IntegerObject;
			// The bins are allocated only after all layout fields are set; the element count is
			// then checked against the rebuilt layout.
			Initialize();

			var count = _listIntervalCount.Length;
			var totals = list[index++];
			totals.ValidateArray(count);

			var items = totals.ArrayObject;
			for (var innerIndex = 0; innerIndex < count; ++innerIndex)
			{
				_listIntervalCount[innerIndex].Read(items[innerIndex]);
			}
		}


		/// <summary>
		/// Randomizes the file
		/// </summary>
		/// <param name="parameters"></param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
			_width = RandomizeUtility.RandomByte( parameters, RandomizeWidth );
			BitFlags = (Flags)RandomizeUtility.RandomByte( parameters, RandomizeBitFlags );
			_dataMax = Math.Round(RandomizeUtility.RandomDouble( parameters, RandomizeDataMax ));
			// Logarithmic histograms randomize the interval count, linear ones the interval size;
			// Initialize derives the other.
			if (_isLogarithmic == false)
			{
				_intervalSize = RandomizeUtility.RandomInt( parameters, RandomizeIntervalSize );
			}
			else
			{
				_intervals = RandomizeUtility.RandomUShort( parameters, RandomizeIntervals );
			}
			_dataMin = Math.Round(RandomizeUtility.RandomDouble( parameters, RandomizeDataMin ));
			Initialize( _intervals, _intervalSize, _dataMax, _dataMin, _bitFlags );

			int length = _listIntervalCount.Length;
			int i;
			for ( i = 0; i < length; i++)
			{
				_listIntervalCount[i].Randomize( parameters );
			}

			for ( i = 0; i < length; i++)
			{
				_counter.Add( _listIntervalCount[i] );
				WideDataSampled wideCounter = _listIntervalCount[i].Clone() as WideDataSampled;
				// Each bin's totals are approximated as its count times its bin maximum, truncated
				// to long.
				wideCounter.Mult( (long)_listIntervalMax[i] );
				_total.Add( wideCounter );
			}

			_max.Randomize( parameters );
			_min.Randomize( parameters );
		}

		public double? GetPercentileNullable(double percentile)
		{
			return GetPercentileNullable(percentile, 0);
		}

		public double? GetPercentileNullable(double percentile, byte wideIndex)
		{
			double? percentileValue = null;

			double counter = _counter[wideIndex];

			if (0 < counter)
			{
				double total = 0;
				// Target cumulative count for the percentile. Example: the 90th percentile of 200
				// samples is reached when the running sum reaches 180.
				double maxSampleValue = percentile / 100 * counter;

				int length = _listIntervalCount.Length;

				for (int i = 0; i < length; ++i)
				{
					total += _listIntervalCount[i][wideIndex];
					if (total >= maxSampleValue)
					{
						// If the target lands in the overflow bin, the top regular bin's maximum
						// is reported instead, because the overflow bin has no meaningful upper
						// bound.
						if (!AllowExtraIntervalBeyondMax || i < length - 1)
						{
							percentileValue = _listIntervalMax[i];
						}
						else
						{
							percentileValue = _listIntervalMax[length - 2];
						}
						break;
					}
				}
			}
			// Returns null when the wide index has no samples; otherwise it returns the maximum of
			// a bin, not an interpolated value.
			return percentileValue;
		}

		public double GetValue( int index )
		{
			return GetValue( index, 0 );
		}

		/// <summary>
		/// Returns the maximum of the bin where the cumulative count first reaches index, or 0 if
		/// it never does.
		/// </summary>
		public double GetValue( int index, byte wideIndex )
		{
			double retVal = 0;

			int length = _listIntervalCount.Length;
			double totalAll = 0;
			for (int i = 0; i < length; i++)
			{
				totalAll += _listIntervalCount[i][wideIndex];
				if (totalAll >= index)
				{
					retVal = _listIntervalMax[i];
					break;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Should not be needed, but a placeholder
		/// </summary>
		public void Sort()
		{
		}

		/// <summary>
		/// Updates the median, mean and deviation on the index 0 of the wide counter
		/// </summary>
		/// <param name="updateGeometricStandardDeviation"></param>
		public void Update(bool updateGeometricStandardDeviation)
		{
			Update( updateGeometricStandardDeviation, 0 );
		}

		/// <summary>
		/// Updates the median, mean and deviation on the given index
		/// </summary>
		/// <param name="updateGeometricStandardDeviation"></param>
		/// <param name="wideIndex"></param>
		public void Update(bool updateGeometricStandardDeviation, byte wideIndex)
		{
			UpdateMedian( wideIndex );
			UpdateStandardDeviationAndGeometricMean( updateGeometricStandardDeviation, wideIndex );
		}

		/// <summary>
		/// Updates the median from the counter on the index 0 of the wide counter
		/// </summary>
		public void UpdateMedian()
		{
			UpdateMedian( 0 );
		}

		/// <summary>
		/// update median based on the buckets held on the given index 
		/// </summary>
		public void UpdateMedian( byte wideIndex )
		{
			int intLength = _listIntervalCount.Length;
			double sum = 0, medianPos1, medianPos2;
			long order, num;
			int i;
			long midCol = (long)_counter[wideIndex];

			_median = null;

			// Uses bin maxima, so the result has bin resolution. For an even count, the result
			// averages the bins holding positions n/2 and n/2+1.
			if (midCol > 0)
			{
				if (midCol % 2 == 0)
				{
					// Example: 4 samples give positions 2 and 3; the bins holding the 2nd and 3rd
					// samples are averaged.
					midCol = midCol / 2;
					order = midCol + 1;
				}
				else
				{
					// Example: 5 samples give position 3 as both positions, so the loop stops at
					// the first bin reaching it.
					midCol = order = (midCol - 1) / 2 + 1;
				}

				for (i = 0; i < intLength; i++)
				{
					sum += _listIntervalCount[i][wideIndex];
					if ((sum >= midCol) && (!_median.HasValue))
					{
						_median = _listIntervalMax[i];
						if (midCol == order)
							break;
					}
					// Runs in the same iteration when both positions fall in one bin, which
					// averages a maximum with itself.
					if ((sum >= order) && (_median.HasValue))
					{
						_median = ((_median.Value + _listIntervalMax[i]) / 2);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Updates the standard deviation on the index 0 of the wide counter
		/// </summary>
		public void UpdateStandardDeviation()
		{
			UpdateStandardDeviation( 0 );
		}

		/// <summary>
		/// Updates the standard deviation on the given index
		/// </summary>
		/// <param name="wideIndex"></param>
		public void UpdateStandardDeviation(byte wideIndex)
		{
			double counterMax = _counter[wideIndex];

			_standardDeviation = null;

			if (counterMax > 0)
			{
				int intLength = _listIntervalCount.Length;
				// The mean comes from the given wide index.
				double mean = _total[wideIndex] / counterMax;
				double temp = 0;

				if (intLength > 1)
				{
					double mivoRiaCount;
					for (int i = 0; i < intLength; i++)
					{
						mivoRiaCount = _listIntervalCount[i][wideIndex];
						if (mivoRiaCount > 0)
						{
							// Each bin contributes its maximum as the representative value,
							// weighted by its count.
							temp += mivoRiaCount * Math.Pow(_listIntervalMax[i] - mean, 2);
						}
					}

					// Population variance: it divides by the sample count, not count - 1.
					temp = temp / (double)counterMax;
					_standardDeviation = Math.Sqrt(temp);
				}
				else
				{
					// With a single bin every sample shares one representative value, so the
					// deviation is 0.
					_standardDeviation = 0.0;
				}
			}
		}

		/// <summary>
		/// Updates the standard deviation and decomposed mean on wide counter position zero
		/// </summary>
		/// <param name="updateGeometricStandardDeviation"></param>
		public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
		{
			UpdateStandardDeviationAndGeometricMean( updateGeometricStandardDeviation, 0 );
		}

		/// <summary>
		/// Updates the given index member
		/// </summary>
		/// <param name="updateGeometricStandardDeviation"></param>
		/// <param name="wideIndex"></param>
		public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation, byte wideIndex)
		{
			double counterMax = _counter[wideIndex];

			_geometricStandardDeviation = null;

			if (counterMax > 0)
			{
				int intLength = _listIntervalCount.Length, i;
				// The mean comes from the given wide index.
				double sumOfWeights = 0.0, mean = _total[wideIndex] / counterMax;
				double mivoRiaCount, temp = 0, maxValue;
				double sumLogX = 0;
				double logMean;

				if (intLength > 1)
				{
					for (i = 0; i < intLength; i++)
					{
						mivoRiaCount = _listIntervalCount[i][wideIndex];
						if (mivoRiaCount > 0)
						{
							maxValue = _listIntervalMax[i];
							temp += mivoRiaCount * Math.Pow(maxValue - mean, 2);
							// Bins with a maximum of 0 or less are skipped for the log sums,
							// because Log is undefined or infinite there. The zero bin is
							// therefore excluded from the geometric statistics.
							if (maxValue > 0)
							{
								// Each bin adds Log(max) weighted by its count, and its count is
								// added to the weights.
								sumLogX += mivoRiaCount * Math.Log(maxValue);
								sumOfWeights += mivoRiaCount;
							}
						}
					}

					temp = temp / (double)counterMax;
					_standardDeviation = Math.Sqrt(temp);

					// If every counted bin has a maximum of 0 or less, the geometric mean keeps
					// its previous value.
					if (sumOfWeights > 0)
					{
						logMean = sumLogX / sumOfWeights;
						_geometricMean = Math.Exp(logMean);
						if (updateGeometricStandardDeviation)
						{
							sumLogX = 0.0;

							for (i = 0; i < intLength; i++)
							{
								mivoRiaCount = _listIntervalCount[i][wideIndex];
								if (mivoRiaCount > 0)
								{
									maxValue = _listIntervalMax[i];
									if (maxValue > 0)
									{
										sumLogX += mivoRiaCount * Math.Pow(Math.Log(maxValue) - logMean, 2);
									}
								}
							}

							// The geometric standard deviation is exp of the weighted
							// root-mean-square of the log deviations, for example exp(0.5) ≈ 1.65.
							_geometricStandardDeviation = Math.Exp(Math.Sqrt(sumLogX / sumOfWeights));
						}
					}
				}
				else
				{
					// With a single bin the arithmetic mean stands in for the geometric mean.
					_geometricMean = _total[wideIndex] / counterMax;
					_standardDeviation = 0.0;
				}
			}
			else
			{
				// No counts
				_standardDeviation = null;
				_geometricMean = null;
			}
		}

		/// <summary>
		/// Updates decomposed mean on wide counter position zero
		/// </summary>
		/// <param name="updateGeometricStandardDeviation">Calculate the Standard Deviation value</param>
		public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
		{
			UpdateGeometricMean( updateGeometricStandardDeviation, 0 );
		}

		/// <summary>
		/// Updates the given index member
		/// </summary>
		/// <param name="updateGeometricStandardDeviation">Calculate the Standard Deviation value</param>
		/// <param name="wideIndex"></param>
		public void UpdateGeometricMean(bool updateGeometricStandardDeviation, byte wideIndex)
		{
			double counterMax = _counter[wideIndex];

			// Cleared up front so a stale value never survives when it is not recomputed.
			_geometricStandardDeviation = null;

			if (counterMax > 0)
			{
				int intLength = _listIntervalCount.Length, i;
				double mivoRiaCount;
				double sumOfWeights = 0.0, maxValue;
				double sumLogX = 0;

				if (intLength > 1)
				{
					for (i = 0; i < intLength; i++)
					{
						mivoRiaCount = _listIntervalCount[i][wideIndex];
						if (mivoRiaCount > 0)
						{
							maxValue = _listIntervalMax[i];
							if (maxValue > 0)
							{
								sumLogX += mivoRiaCount * Math.Log(maxValue);
								sumOfWeights += mivoRiaCount;
							}
						}
					}

					if (sumOfWeights > 0)
					{
						double logMean = sumLogX / sumOfWeights;
						_geometricMean = Math.Exp(logMean);
						if (updateGeometricStandardDeviation)
						{
							sumLogX = 0;
							for (i = 0; i < intLength; i++)
							{
								mivoRiaCount = _listIntervalCount[i][wideIndex];
								if (mivoRiaCount > 0)
								{
									maxValue = _listIntervalMax[i];
									if (maxValue > 0)
									{
										sumLogX += mivoRiaCount * Math.Pow(Math.Log(maxValue) - logMean, 2);
									}
								}
							}

							_geometricStandardDeviation = Math.Exp(Math.Sqrt(sumLogX / sumOfWeights));
						}
					}
				}
				else
				{
					_geometricMean = _total[wideIndex] / counterMax;
				}
			}
			else
			{
				// No counts
				_geometricMean = null;
			}
		}

		/// <summary>
		/// Generates a histogram
		/// </summary>
		/// <param name="wideIndex"></param>
		/// <returns></returns>
		public HistogramData GenerateHistogram(byte wideIndex)
		{
			return GenerateHistogram( _intervals, _isLogarithmic, _intervalSize, _dataMax, _dataMin, _allowZeroInterval, _allowExtraIntervalBeyondMax, false, wideIndex );
		}

		/// <summary>
		/// Generates a histogram with the default wide index
		/// </summary>
		/// <param name="intervals"></param>
		/// <param name="isLogarithmic"></param>
		/// <param name="intervalSize"></param>
		/// <param name="dataMax"></param>
		/// <param name="dataMin"></param>
		/// <param name="useMinOfZero"></param>
		/// <param name="allowExtraIntervalBeyondMax"></param>
		/// <param name="useIntervalsForPercentiles"></param>
		/// <param name="isStutteredLogarithmic"></param>
		/// <param name="stutteredHistogramBase10Multiple"></param>
		/// <returns></returns>
		public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
		{
			return GenerateHistogram( intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero, allowExtraIntervalBeyondMax, useIntervalsForPercentiles, 0, isStutteredLogarithmic, stutteredHistogramBase10Multiple );
		}

		/// <summary>
		/// Generates a histogram
		/// </summary>
		/// <param name="intervals"></param>
		/// <param name="isLogarithmic"></param>
		/// <param name="intervalSize"></param>
		/// <param name="dataMax"></param>
		/// <param name="dataMin"></param>
		/// <param name="useMinOfZero"></param>
		/// <param name="allowExtraIntervalBeyondMax"></param>
		/// <param name="useIntervalsForPercentiles"></param>
		/// <param name="isStutteredLogarithmic"></param>
		/// <param name="stutteredHistogramBase10Multiple"></param>
		/// <returns></returns>
		public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, byte wideIndex, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
		{
			// Returns null when the wide index has no samples, so callers must handle a missing
			// histogram.
			double counter = _counter[wideIndex];

			if (0 == counter)
			{
				return null;
			}

			int count = CountData;
			// The overflow bin, if any, is left out when finding the top regular boundary.
			int maxLocation = _allowExtraIntervalBeyondMax ? count - 2 : count - 1;
			double max = _listIntervalMax[maxLocation];

			if (dataMax.HasValue)
			{
				// A non-positive cap is ignored, and so is a cap above the regular range when an
				// overflow bin exists.
				if (dataMax.Value <= 0 || (_allowExtraIntervalBeyondMax && dataMax.Value > max))
				{
					dataMax = null;
				}
			}

			double finalMax = dataMax.HasValue ? dataMax.Value : max;
			double finalMin = dataMin.HasValue ? dataMin.Value : (useMinOfZero ? 0 : _min[wideIndex]);

			// If samples exceed the chosen maximum, the new histogram also gets an overflow
			// interval so those counts are kept.
			if (_allowExtraIntervalBeyondMax && !allowExtraIntervalBeyondMax)
			{
				if (_max[wideIndex] > finalMax)
				{
					allowExtraIntervalBeyondMax = true;
				}
			}

			// A sample minimum above the maximum is reset to 0, but only when no explicit minimum
			// was given.
			if (!dataMin.HasValue && finalMin > finalMax)
			{
				finalMin = 0;
			}

			if (0 >= intervals && 0 < _intervals)
			{
				intervals = _intervals;
			}
			// The interval size is never made finer than this histogram's own bins.
			if (intervalSize < _intervalSize)
			{
				intervalSize = _intervalSize;
			}

			if (0 < intervalSize)
			{
				// Rounds the bounds outward to the interval grid. Example: max 1234 with size 100
				// has remainder 34 and becomes 1300; min 57 becomes 0.
				int remainder = (int)Math.Round( finalMax, 0 ) % intervalSize;
				if (0 < remainder)
				{
					finalMax = finalMax - remainder + intervalSize;
				}
				remainder = (int)Math.Round( finalMin, 0 ) % intervalSize;
				if (0 < remainder)
				{
					finalMin -= remainder;
				}
			}

			if (!allowExtraIntervalBeyondMax && dataMax.HasValue && dataMax.Value < _max[wideIndex])
			{
				allowExtraIntervalBeyondMax = true;
			}

			// Percentile mode builds equal-count bins, so the linear and logarithmic settings do
			// not apply.
			if (useIntervalsForPercentiles)
			{
				allowExtraIntervalBeyondMax = false;
				intervalSize = 0;
				isLogarithmic = false;
				useMinOfZero = false;
			}

			var retVal = new HistogramData( intervals, isLogarithmic, intervalSize, finalMax, finalMin, allowExtraIntervalBeyondMax, useMinOfZero, isStutteredLogarithmic, null, stutteredHistogramBase10Multiple );
			if (useIntervalsForPercentiles)
			{
				intervals = retVal.Intervals;
				double[] listIntervalMax = new double[intervals];
				// Example: 10 intervals give bin maxima at the 10th, 20th and so on up to the
				// 100th percentile.
				double percentile = 100.0 / intervals;
				for (int i = 0; i < intervals; i++)
				{
					listIntervalMax[i] = GetPercentileNullable( percentile * (i+1), wideIndex ).GetValueOrDefault();
				}
				retVal.ListIntervalMax = listIntervalMax;
			}
			for (int i = 0; i <= maxLocation; i++)
			{
				counter = _listIntervalCount[i][wideIndex];
				if (0 < counter)
				{
					// Counts are moved bin by bin using each source bin's maximum as the value,
					// and fractional counts are rounded.
					retVal.AddOptimizedCounterOnly( _listIntervalMax[i], (long)Math.Round(counter) );
				}
			}
			if (_allowExtraIntervalBeyondMax)
			{
				// The source overflow count is added directly to the target's last bin.
				retVal.ListIntervalCount[retVal.ListIntervalCount.Length-1] += (long)Math.Round(_listIntervalCount[count-1][wideIndex]);
			}

			// Min, max and total are copied from the source rather than rebuilt from bin values.
			retVal.SetMinMaxTotal( _min[wideIndex], _max[wideIndex], _total[wideIndex] );

			return retVal;
		}

		/// <summary>
		/// Generates a wide histogram based on the current data
		/// </summary>
		/// <param name="wideIndex1"></param>
		/// <param name="wideIndex2"></param>
		/// <returns></returns>
		public WideHistogramData GenerateWideHistogram(byte wideIndex1, byte wideIndex2)
		{
			return GenerateWideHistogram(_intervals, _isLogarithmic, _intervalSize, _dataMax, _dataMin, _allowZeroInterval, _allowExtraIntervalBeyondMax, wideIndex1, wideIndex2);
		}

		/// <summary>
		/// Generatae a wide histogram with wide indexes 0 and 1
		/// </summary>
		/// <param name="intervals"></param>
		/// <param name="isLogarithmic"></param>
		/// <param name="intervalSize"></param>
		/// <param name="useHistogramMinOfZero"></param>
		/// <returns></returns>
		public WideHistogramData GenerateWideHistogram(int intervals, bool isLogarithmic, int intervalSize, bool useHistogramMinOfZero)
		{
			return GenerateWideHistogram( intervals, isLogarithmic, intervalSize, default(double?), default(double?), useHistogramMinOfZero, _allowExtraIntervalBeyondMax, 0, 1 );
		}

		/// <summary>
		/// Generates a wide histogram according to the min/max (if max &lt; precalc max) and tries to preserve intervals and alloweds extra interval (if more data) to be carried over
		/// </summary>
		/// <param name="intervals"></param>
		/// <param name="isLogarithmic"></param>
		/// <param name="intervalSize"></param>
		/// <param name="dataMax"></param>
		/// <param name="dataMin"></param>
		/// <param name="useMinOfZero"></param>
		/// <param name="allowExtraIntervalBeyondMax"></param>
		/// <param name="wideIndex1"></param>
		/// <param name="wideIndex2"></param>
		/// <returns></returns>
		public WideHistogramData GenerateWideHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, byte wideIndex1, byte wideIndex2)
		{
			double counter1 = _counter[wideIndex1];
			double counter2 = _counter[wideIndex2];

			if (0 == counter1 && 0 == counter2)
			{
				return null;
			}

			int count = CountData;
			int maxLocation = _allowExtraIntervalBeyondMax ? count - 2 : count - 1;
			double max = _listIntervalMax[maxLocation];

			if (dataMax.HasValue)
			{
				if (dataMax.Value <= 0 || (_allowExtraIntervalBeyondMax && dataMax.Value > max))
				{
					dataMax = null;
				}
			}

			// Without an explicit maximum, the larger of the two indexes' sample maxima is used.
			double finalMax = dataMax.HasValue ? dataMax.Value : Math.Max( _max[wideIndex1], _max[wideIndex2] );
			double finalMin = dataMin.HasValue ? dataMin.Value : (useMinOfZero ? 0 : Math.Min(_min[wideIndex1], _min[wideIndex2]));

			if (!dataMin.HasValue && finalMin > finalMax)
			{
				finalMin = 0;
			}

			if (0 >= intervals && 0 < _intervals)
			{
				intervals = _intervals;
			}
			if (intervalSize < _intervalSize)
			{
				intervalSize = _intervalSize;
			}

			if (0 < intervalSize)
			{
				int remainder = (int)Math.Round( finalMax, 0 ) % intervalSize;
				if (0 < remainder)
				{
					finalMax = finalMax - remainder + intervalSize;
				}
				remainder = (int)Math.Round( finalMin, 0 ) % intervalSize;
				if (0 < remainder)
				{
					finalMin -= remainder;
				}
			}

			if (!allowExtraIntervalBeyondMax && dataMax.HasValue && dataMax.Value < _max[wideIndex2])
			{
				allowExtraIntervalBeyondMax = true;
			}
			var retVal = new WideHistogramData( 2, intervals, isLogarithmic, intervalSize, finalMax, finalMin, allowExtraIntervalBeyondMax, useMinOfZero );

			// The zero bin is skipped when the target does not start at zero.
			int startIndex = !useMinOfZero && _allowZeroInterval ? 1 : 0;
			WideDataSampled wideData;
			for (int i = startIndex; i <= maxLocation; ++i)
			{
				wideData = _listIntervalCount[i];

				counter1 = wideData[wideIndex1];
				counter2 = wideData[wideIndex2];

				if (0 < counter1 || 0 < counter2)
				{
					// Counts are truncated to long here, while the single-index path rounds them.
					retVal.AddOptimizedCounterOnly( _listIntervalMax[i], 0, (long)counter1, 1, (long)counter2 );
				}
			}

			if (_allowExtraIntervalBeyondMax)
			{
				wideData = _listIntervalCount[count - 1];

				counter1 = wideData[wideIndex1];
				counter2 = wideData[wideIndex2];

				// The target's cursor is pointed at its last bin so the overflow counts go there.
				retVal.Index = retVal.ListIntervalCount.Length - 1;

				if( 0 < counter1 )
				{
					retVal.IncrementCounterOnly( 0, (long)counter1 );
				}

				if( 0 < counter2 )
				{
					retVal.IncrementCounterOnly( 1, (long)counter2 );
				}
			}

			retVal.SetMinMaxTotal( 0, _min[wideIndex1], _max[wideIndex1], _total[wideIndex1] );
			retVal.SetMinMaxTotal( 1, _min[wideIndex2], _max[wideIndex2], _total[wideIndex2] );

			return retVal;
		}

		/// <summary>
		/// Generates apdex data according to the threshold and frustration ratio
		/// </summary>
		/// <param name="threshold"></param>
		/// <param name="frustrationRatio"></param>
		/// <returns></returns>
		public ApdexData GenerateApdex(float threshold, float frustrationRatio)
		{
			return GenerateApdex( threshold, frustrationRatio, 0 );
		}

		/// <summary>
		/// Generates apdex data according to the threshold and frustration ratio and the given wide index member
		/// </summary>
		/// <param name="threshold"></param>
		/// <param name="frustrationRatio"></param>
		/// <param name="wideIndex"></param>
		/// <returns></returns>
		public ApdexData GenerateApdex(float threshold, float frustrationRatio, byte wideIndex)
		{
			var retVal = new ApdexData( threshold, frustrationRatio );

			int length = _listIntervalCount.Length, count;

			for (int elementIndex = 0; elementIndex < length; ++elementIndex)
			{
				// Counts are capped at int.MaxValue because the Apdex check takes an int.
				count = (int)Math.Min( 2147483647, _listIntervalCount[elementIndex][wideIndex] );
				if (0 < count)
				{
					double value = _listIntervalMax[elementIndex];
					retVal.CheckTolerance( value, count );
				}
			}
			retVal.GenerateScore();
			return retVal;
		}

		#region IMeasurement Interface
		/// <summary>
		/// Aggregates the measurement given example passed in is the same type
		/// </summary>
		/// <param name="value"></param>
		/// <param name="sampleMultiplier"></param>
		public void Aggregate(double value, double sampleMultiplier)
		{
			Add( value, 0, sampleMultiplier );
		}

		/// <summary>
		/// Decrements the counter (may not do anything)
		/// </summary>
		/// <param name="sampleMultipler"></param>
		public void DecrementCounter(double sampleMultipler)
		{
		}

		/// <summary>
		/// Increments the counter by a specific amount, should equal clone and add one count
		/// </summary>
		/// <param name="sampleMultipler"></param>
		/// <param name="incr"></param>
		public void IncrementCounter(double sampleMultipler, long incr)
		{
		}

		public SampledData GetAverageMetric(bool roundToInteger)
		{
			return null;
		}

		public SampledData GetCounterMetric(bool roundToInteger)
		{
			return null;
		}

		public SampledData GetTotalMetric(bool roundToInteger)
		{
			return null;
		}
			#endregion
		#endregion

		#region Protected Methods
		#endregion

		#region Private Methods
		/// <summary>
		/// Clears the object to a starting state
		/// </summary>
		public void Clear()
		{
			int length = CountData;

			_index = 0;
			_counter.Clear();
			_total.Clear();
			_min.Clear();
			_max.Clear();
			// Reuses _index as the loop cursor; after Clear it equals the bin count.
			while (_index < length)
			{
				_listIntervalCount[_index].Clear();
				_index++;
			}
		}

		/// <summary>
		/// Adds item with the given wide index and update the histogram bin on index 0
		/// </summary>
		/// <param name="value"></param>
		/// <param name="wideIndex"></param>
		/// <param name="counter"></param>
		public void Add(double value, byte wideIndex, double counter = 1)
		{
			//OPTIMIZATION: cache and use directly
			int length = CountData;

			// The overflow bin is excluded from the boundary search and is used only when no
			// regular bin matched.
			if (_allowExtraIntervalBeyondMax)
			{
				--length;
			}

			_index = 0;

			while (_index < length)
			{
				// Bins are searched in ascending order of maximum, so the first bin whose maximum
				// is at least the value is the one that holds it.
				if (value <= _listIntervalMax[_index])
				{
					IncrementCount( value, wideIndex, counter );
					break;
				}

				++_index;
			}

			if (_index == length && _allowExtraIntervalBeyondMax)
			{
				IncrementCount( value, wideIndex, counter );
			}
		}

		/// <summary>
		/// Adds item with the given wide index and update the histogram bin on index 0
		/// </summary>
		/// <param name="value"></param>
		/// <param name="wideIndex"></param>
		/// <param name="counter"></param>
		public void AddCounterOnly(double value, byte wideIndex, double counter = 1)
		{
			//OPTIMIZATION: cache and use directly
			int length = CountData;

			if (_allowExtraIntervalBeyondMax)
			{
				--length;
			}

			_index = 0;

			while (_index < length)
			{
				if (value <= _listIntervalMax[_index])
				{
					IncrementCounterOnly( wideIndex, counter );
					break;
				}

				++_index;
			}

			if (_index == length && _allowExtraIntervalBeyondMax)
			{
				IncrementCounterOnly( wideIndex, counter );
			}
		}

		/// <summary>
		/// Adds item with the given wide index and update the histogram bin on index 0 (assumes that data already met the min listIntervalMax element)
		/// </summary>
		/// <param name="value"></param>
		/// <param name="wideIndex"></param>
		/// <param name="counter"></param>
		public void AddOptimized(double value, byte wideIndex, double counter = 1)
		{
			if (_isLogarithmic == false)
			{
				if (value <= _dataMax)
				{
					if (value > _dataMin)
					{
						//assumes no zero offset
						//listIntervalMax = ((index + 1) * intervalSize) + dataMin;
						//(v - dataMin)/intervalSize = index + 1
						//(v - dataMin)/intervalSize - 1 = index

						//Actually as an optimization, we assume most are in the normal area - so this:
						_index = (int)(Math.Ceiling( (value - _dataMin) / (double)_intervalSize ) - 1) + (_allowZeroInterval ? 1 : 0);
					}
					else
					{
						// Values at or below dataMin go to the first regular bin when a zero bin
						// exists and the value is positive; otherwise they go to bin 0.
						if (_allowZeroInterval && value > 0)
						{
							_index = 1;
						}
						else
						{
							_index = 0;
						}
					}
					IncrementCount( value, wideIndex, counter );
				}
				else if (_allowExtraIntervalBeyondMax)
				{
					_index = _listIntervalCount.Length - 1;
					IncrementCount( value, wideIndex, counter );
				}
			}
			else
			{
				// Logarithmic bins are not evenly spaced, so they fall back to the linear search
				// in Add.
				Add( value, wideIndex, counter );
			}
		}

		/// <summary>
		/// Adds item with the given wide index and update the histogram bin on index 0 (assumes that data already met the min listIntervalMax element)
		/// </summary>
		/// <param name="value"></param>
		/// <param name="wideIndex1"></param>
		/// <param name="counter1"></param>
		/// <param name="wideIndex2"></param>
		/// <param name="counter2"></param>
		public void AddOptimized(double value, byte wideIndex1, long counter1, byte wideIndex2, long counter2)
		{
			if (_isLogarithmic == false)
			{
				if (value <= _dataMax)
				{
					if (value > _dataMin)
					{
						//assumes no zero offset
						//listIntervalMax = ((index + 1) * intervalSize) + dataMin;
						//(v - dataMin)/intervalSize = index + 1
						//(v - dataMin)/intervalSize - 1 = index

						//Actually as an optimization, we assume most are in the normal area - so this:
						_index = (int)(Math.Ceiling( (value - _dataMin) / (double)_intervalSize ) - 1) + (_allowZeroInterval ? 1 : 0);
					}
					else
					{
						if (_allowZeroInterval && value > 0)
						{
							_index = 1;
						}
						else
						{
							_index = 0;
						}
					}
					IncrementCount( value, wideIndex1, counter1 );
					IncrementCount( value, wideIndex2, counter2 );
				}
				else if (_allowExtraIntervalBeyondMax)
				{
					_index = _listIntervalCount.Length - 1;
					IncrementCount( value, wideIndex1, counter1 );
					IncrementCount( value, wideIndex2, counter2 );
				}
			}
			else
			{
				Add( value, wideIndex1, (double)counter1 );
				Add( value, wideIndex2, (double)counter2 );
			}
		}

		/// <summary>
		/// Adds item with the given wide index and update the histogram bin on index 0 (assumes that data already met the min listIntervalMax element)
		/// </summary>
		/// <param name="value"></param>
		/// <param name="wideIndex1"></param>
		/// <param name="counter1"></param>
		/// <param name="wideIndex2"></param>
		/// <param name="counter2"></param>
		public void AddOptimizedCounterOnly(double value, byte wideIndex1, double counter1, byte wideIndex2, double counter2)
		{
			if (_isLogarithmic == false)
			{
				if (value <= _dataMax)
				{
					if (value > _dataMin)
					{
						//assumes no zero offset
						//listIntervalMax = ((index + 1) * intervalSize) + dataMin;
						//(v - dataMin)/intervalSize = index + 1
						//(v - dataMin)/intervalSize - 1 = index

						//Actually as an optimization, we assume most are in the normal area - so this:
						_index = (int)(Math.Ceiling( (value - _dataMin) / (double)_intervalSize ) - 1) + (_allowZeroInterval ? 1 : 0);
					}
					else
					{
						if (_allowZeroInterval && value > 0)
						{
							_index = 1;
						}
						else
						{
							_index = 0;
						}
					}
					IncrementCounterOnly( wideIndex1, counter1 );
					IncrementCounterOnly( wideIndex2, counter2 );
				}
				else if (_allowExtraIntervalBeyondMax)
				{
					_index = _listIntervalCount.Length - 1;
					IncrementCounterOnly( wideIndex1, counter1 );
					IncrementCounterOnly( wideIndex2, counter2 );
				}
			}
			else
			{
                AddCounterOnly( value, wideIndex1, counter1 );
                AddCounterOnly( value, wideIndex2, counter2 );
			}
		}


		/// <summary>
		/// Partial optimization for adding a range of elements to our histogram
		/// </summary>
		/// <param name="value"></param>
		/// <param name="index"></param>
		/// <param name="countRemaining"></param>
		/// <param name="wideIndex"></param>
		/// <param name="counter"></param>
		/// <returns></returns>
		public bool Add(double value, ref int index, int countRemaining, byte wideIndex, double counter = 1)
		{
			// Returns false once the remaining samples have been forced into the last bin, telling
			// the caller to stop. The caller must feed values in ascending order, because the ref
			// index only moves forward.
			bool retVal = true;
			int length = CountData;
			int max = length;

			if (_allowExtraIntervalBeyondMax)
			{
				--max;
			}

			while (index < max)
			{
				if (value <= _listIntervalMax[index])
				{
					_index = index;
					_counter[wideIndex] += counter;

					_listIntervalCount[_index][wideIndex] += counter;
					// Without an overflow bin, reaching the last regular bin puts all remaining
					// samples there in one step.
					if (false == _allowExtraIntervalBeyondMax && index == max - 1)
					{
						if (0 < countRemaining)
						{
							// force into last bin
							_counter[wideIndex] += countRemaining;
							_listIntervalCount[_index][wideIndex] += countRemaining;
						}
						retVal = false;
					}
					break;
				}

				++index;
			}

			// When the search runs past the regular bins, all remaining samples go to the overflow
			// bin. Min, max and total are not touched in this path.
			if (_allowExtraIntervalBeyondMax && index == max)
			{
				counter += countRemaining;
				_index = index;
				_counter[wideIndex] += counter;
				_listIntervalCount[_index][wideIndex] += counter;
				retVal = false;
			}

			return retVal;
		}

		/// <summary>
		/// Increments count
		/// </summary>
		/// <param name="value"></param>
		/// <param name="wideIndex"></param>
		/// <param name="counter"></param>
		private void IncrementCount(double value, byte wideIndex, double counter)
		{
			// The first sample for a wide index seeds min and max from the value, since both start
			// at 0 after Clear or construction.
			_listIntervalCount[_index][wideIndex] += counter;

			if (0 < _counter[wideIndex])
			{
				_counter[wideIndex] += counter;

				if (value > _max[wideIndex])
				{
					_max[wideIndex] = value;
				}

				if (value < _min[wideIndex])
				{
					_min[wideIndex] = value;
				}
			}
			else
			{
				_counter[wideIndex] = counter;
				_max[wideIndex] = value;
				_min[wideIndex] = value;
			}
			// Total grows by value times counter.
			_total[wideIndex] += value * counter;
		}

		/// <summary>
		/// Increments counter
		/// </summary>
		/// <param name="wideIndex"></param>
		/// <param name="counter"></param>
		private void IncrementCounterOnly(byte wideIndex, double counter)
		{
			_listIntervalCount[_index][wideIndex] += counter;
			_counter[wideIndex] += counter;
		}

		#region IMeasurementLight Methods
		public void Aggregate(IMeasurement measurement)
		{
			if (measurement is WideHistogramDataSampled other)
			{
				Merge(other);
			}
		}

		public void AggregateLight(IMeasurement measurement)
		{
			Aggregate(measurement);
		}

		public void Aggregate( double value )
		{
			Add( value, 0, 1 );
		}

		public void Aggregate( long value )
		{
			Add( (double)value, 0, 1 );
		}

		public void IncrementCounter( long incr = 1 )
		{
		}

		public void DecrementCounter()
		{
		}
		#endregion

		/// <summary>
		/// Requires that the histogram already be finalized and the data being appended is in the same intervals and in the same order. This is used extensively to combine counted items that were already analyzed to produce a single measurement (results in a possiblity to exceed the array length--do not use where it could exceed intervals)
		/// </summary>
		/// <param name="data"></param>
		public void MergeFinalizedHistogram(WideHistogramDataSampled data)
		{
			// Bins are merged by matching maxima in ascending order. Bins whose maxima differ are
			// both kept, so the result can have more bins than either input.
			int leftCount = ((_listIntervalCount == null) ? 0 : _listIntervalCount.Length);
			int rightCount = (data._listIntervalCount == null) ? 0 : data._listIntervalCount.Length;

			if (0 == leftCount)
			{
				_listIntervalCount = new WideDataSampled[rightCount];
				_listIntervalMax = new double[rightCount];
				// Copies references only, so both histograms then share the same bin objects.
				Array.Copy( data._listIntervalCount, _listIntervalCount, rightCount );
				Array.Copy( data._listIntervalMax, _listIntervalMax, rightCount );
			}
			else if (rightCount > 0)
			{
				int leftIdx = 0;
				int rightIdx = 0;
				double leftMax = _listIntervalMax[leftIdx];
				double rightMax = data._listIntervalMax[rightIdx];
				int maxLength = Math.Max( leftCount, rightCount );
				var listIn = new List<WideHistogramDataSampled.WideDataSampled>( maxLength );
				var listInMax = new List<double>( maxLength );

				for (; leftIdx < leftCount || rightIdx < rightCount;)
				{
					if (leftMax == rightMax && leftIdx < leftCount && rightIdx < rightCount)
					{
						// The left bin is updated in place and reused in the merged list.
						var wideCounter = _listIntervalCount[leftIdx];
						wideCounter.Add( data._listIntervalCount[rightIdx] );
						listIn.Add( wideCounter );
						listInMax.Add( leftMax );

						if (++leftIdx < leftCount)
						{
							leftMax = _listIntervalMax[leftIdx];
						}
						if (++rightIdx < rightCount)
						{
							rightMax = data._listIntervalMax[rightIdx];
						}
					}
					else if ((leftMax < rightMax || rightIdx >= rightCount) && leftIdx < leftCount)
					{
						listIn.Add( _listIntervalCount[leftIdx] );
						listInMax.Add( leftMax );

						if (++leftIdx < leftCount)
						{
							leftMax = _listIntervalMax[leftIdx];
						}
					}
					else
					{
						listIn.Add( data._listIntervalCount[rightIdx] );
						listInMax.Add( rightMax );
						if (++rightIdx < rightCount)
						{
							rightMax = data._listIntervalMax[rightIdx];
						}
					}

				}
				_listIntervalCount = listIn.ToArray();
				_listIntervalMax = listInMax.ToArray();
			}

			// update the max, min, counter, total -- very not optimized
			if (rightCount > 0)
			{
				_counter.Add( data._counter );
				_total.Add( data._total );
				_max.Max( data._max );
				_min.Min( data._min );
			}
		}

		public bool Merge(WideHistogramDataSampled data)
		{
			int leftCount = ((_listIntervalCount == null) ? 0 : _listIntervalCount.Length);
			int rightCount = (data._listIntervalCount == null) ? 0 : data._listIntervalCount.Length;
			// Merges only when the bin counts match; bin boundaries are assumed equal and are not
			// compared.
			bool retVal = leftCount == rightCount;

			if (retVal)
			{
				for (int i = 0; i < leftCount; i++)
				{
					_listIntervalCount[i].Add( data._listIntervalCount[i] );
				}

				_counter.Add( data._counter );
				_total.Add( data._total );
				_max.Max( data._max );
				_min.Min( data._min );
			}
			return retVal;
		}

		/// <summary>
		/// Checks for a given flag
		/// </summary>
		/// <param name="flag"></param>
		/// <returns></returns>
		private bool HasFlag(Flags flag)
		{
			// True if any bit of the given flag is set.
			return 0 < ((int)_bitFlags & (int)flag);
		}

		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="intervals"></param>
		/// <param name="intervalSize"></param>
		/// <param name="dataMax"></param>
		/// <param name="dataMin"></param>
		/// <param name="bitFlags"></param>
		private void Initialize(ushort intervals, int intervalSize, double dataMax, double dataMin, Flags bitFlags)
		{
			BitFlags = bitFlags;
			_dataMax = dataMax;
			_dataMin = dataMin;
			MathUtility.VerifyRange( ref _dataMin, ref _dataMax );
			_intervals = intervals;
			_intervalSize = intervalSize;
			_max = CreateWideDataDouble();
			_min = CreateWideDataDouble();
			_total = CreateWideDataDouble();
			_counter = CreateWideData();
			Initialize();
		}

		/// <summary>
		/// Creates a wide data instance with the current wide width and counters
		/// </summary>
		/// <returns></returns>
		private WideDataSampled CreateWideData()
		{
			return new WideDataSampled( _width );
		}

		/// <summary>
		/// Creates a wide data instance with the current wide width and doubles
		/// </summary>
		/// <returns></returns>
		private WideDataSampled CreateWideDataDouble()
		{
			return new WideDataSampled( _width );
		}

		/// <summary>
		/// Initializes intervals
		/// </summary>
		private void Initialize()
		{
			// Rebuilds the bin layout from _intervals, _intervalSize, _dataMin, _dataMax and the
			// flags, and allocates new, empty bin arrays. Callers that read bins (binary, JSON)
			// must set all of these fields first and fill the bins afterwards.
			var maxData = _dataMax;
			int intervals = _intervals;

			// A positive interval size always forces linear spacing. The interval count is then
			// derived from the range, except when an extra interval is allowed and a count was
			// given.
			if (0 < _intervalSize)
			{
				BitFlags &= ~Flags.IsLogarithmic;
				if (!_allowExtraIntervalBeyondMax || 0 == intervals)
				{
					double distance = _dataMax - _dataMin;
					if (_intervalSize < distance)
					{
						// Example: dataMin 0, dataMax 1000 and intervalSize 100 give a distance of
						// 1000, so 10 intervals.
						intervals = (ushort)Math.Ceiling( distance / _intervalSize );
					}
					else
					{
						intervals = 1;
					}
				}
				else
				{
					// Snaps dataMin down to a multiple of the interval size and rebuilds dataMax
					// from the given count. Example: min 57, size 100, 5 intervals gives min 0 and
					// max 500.
					_dataMin = Math.Floor( _dataMin / _intervalSize ) * _intervalSize;
					_dataMax = _dataMin + (_intervalSize * intervals);
					// If snapping pushed dataMax above the requested maximum, the overflow bin is
					// dropped.
					if (maxData < _dataMax)
					{
						BitFlags &= ~Flags.AllowExtraIntervalBeyondMax;
					}
				}
			}

			// Clamps the count to 1..MaxIntervals, whatever the caller or the stream supplied.
			intervals = (ushort)Math.Max( 1, Math.Min( MaxIntervals, intervals ) );

			int start = 0;
			int count = _allowZeroInterval ? 1 : 0;

			// Layout is [optional zero bin] + intervals + [optional overflow bin]. Example: 10
			// intervals with both flags set give 12 bins.
			int length = intervals + count + (_allowExtraIntervalBeyondMax ? 1 : 0);
			_listIntervalCount = new WideDataSampled[length];
			_listIntervalMax = new double[length];

			double interval, max, maxLogBase10, minLogBase10, intervalMax;
			if (_isLogarithmic == false)
			{
				max = _dataMax;
				maxLogBase10 = max;
				minLogBase10 = _dataMin;
			}
			else
			{
				// In logarithmic mode, bounds below 1 are treated as 1 so that Log10 stays finite
				// and non-negative.
				max = Math.Max( 1, _dataMax );
				maxLogBase10 = Math.Log10( max );
				minLogBase10 = Math.Log10( Math.Max( 1, _dataMin ) );
			}

			// Interval width is in value units for linear mode and in decades (log10 units) for
			// logarithmic mode. Example: log with min 1 and max 10000 over 4 intervals gives a
			// width of 1 decade, so the bin maxima are 10, 100, 1000 and 10000.
			interval = (_intervalSize == 0) ? (maxLogBase10 - minLogBase10) / (double)intervals : (double)_intervalSize;
			if (_isLogarithmic == false && _intervalSize == 0)
			{
				// Linear widths computed from the range are rounded to whole units. Example: a
				// range of 0..1000 over 3 intervals gives a width of 333, with boundaries 333 and
				// 666, then the final bin at 1000.
				interval = Math.Round( interval );
			}

			// The zero bin's maximum keeps the array default of 0, so only values up to 0 fall
			// into it during a linear search.
			if (_allowZeroInterval)
			{
				_listIntervalCount[0] = CreateWideData();
			}

			if (1 < intervals && 0 < interval && 0 < max)
			{
				if (_isLogarithmic == false)
				{
					for (; start < intervals - 1; start++)
					{
						// max = ((index + 1) * intervalSize) + dataMin;
						intervalMax = (interval * (start + 1)) + minLogBase10;
						_listIntervalCount[count] = CreateWideData();
						_listIntervalMax[count++] = intervalMax;
					}
				}
				else
				{
					for (; start < intervals - 1; start++)
					{
						intervalMax = interval * (start + 1) + minLogBase10;
						_listIntervalCount[count] = CreateWideData();
						_listIntervalMax[count++] = Math.Pow( 10.0, intervalMax );
					}
				}
			}
			// The last regular bin always ends exactly at max, so rounding in the width cannot
			// lose the top of the range.
			_listIntervalCount[count] = CreateWideData();
			_listIntervalMax[count++] = max;

			// The overflow bin's maximum keeps the array default. Searches stop before this bin
			// and reach it only through the overflow path.
			if (_allowExtraIntervalBeyondMax)
			{
				_listIntervalCount[count] = CreateWideData();
			}
		}

		/// <summary>
		/// Sets the provided flags or unsets it
		/// </summary>
		/// <param name="flag"></param>
		/// <param name="doAdd"></param>
		private void SetFlag(Flags flag, bool doAdd)
		{
			if (doAdd)
			{
				_bitFlags |= flag;
			}
			else
			{
				_bitFlags &= ~flag;
			}
		}

		/// <summary>
		/// Sets the min/max/total for the given wide index
		/// </summary>
		/// <param name="wideIndex"></param>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <param name="total"></param>
		private void SetMinMaxTotal(byte wideIndex, double min, double max, double total)
		{
			_min[wideIndex] = min;
			_max[wideIndex] = max;
			_total[wideIndex] = total;
		}
		#endregion
	}
}
