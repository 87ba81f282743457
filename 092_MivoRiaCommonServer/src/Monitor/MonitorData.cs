/*
 * Holds one timestamped monitoring sample made of optional machine, network, process and drive
 * components, and moves it through binary and JSON serialization, HTML monitor output, random
 * filling and live refresh. Both serialized forms write the version, then the timestamp, then the
 * components in machine, network, process, drive order, and each Read must consume them in that
 * same order. The HTML methods use a different fixed order: machine, process, drive, network.
 * GetMonitorHeader and GetMonitorContent share this order, so each header cell lines up with its
 * row cell.
 */
using System.IO;
using System.Collections.Generic;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Common.Server.Monitor
{
	public class MonitorData : BaseVersionedData, System.IComparable<MonitorData>, System.IEquatable<MonitorData>, IJsonReaderWriter, IRandomize
	{
		public const byte CurrentVersionValue = 1;

		public const string ClassName = "MonitorData";

		// Randomize
		public const string RandomizeUtcTimestampKey = "MonitorData.UtcTimestamp";
		public const string RandomizeVersionKey = "MonitorData.Version";

		/// <summary>
		/// Default that Randomize passes, together with the caller's parameter dictionary, when
		/// drawing a random timestamp.
		/// </summary>
		private static readonly RandomizeParameter RandomizeUtcTimestamp = new RandomizeParameter(RandomizeUtcTimestampKey, 1, 100);
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

		/// <summary>
		/// Element count of the JSON array, six in all: the version, the timestamp and the four
		/// components. Read(JsonObject) checks the incoming array against this count.
		/// </summary>
		private const int JsonSizeV1 = 6;

		// For parameters

		// Remainder of implementation
		private System.DateTime _utcTimestamp;
		/// <summary>
		/// Any component may be null. The HTML methods and Update skip a null component, while
		/// Randomize creates any component that is missing.
		/// </summary>
		private MonitorMachineData _monitorMachineData;
		private MonitorNetworkData _monitorNetworkData;
		private MonitorProcessData _monitorProcessData;
		private MonitorDriveData _monitorDriveData;

		public MonitorDriveData DriveData
		{
			get
			{
				return _monitorDriveData;
			}

			internal set
			{
				_monitorDriveData = value;
			}
		}

		public MonitorMachineData MachineData
		{
			get
			{
				return _monitorMachineData;
			}

			internal set
			{
				_monitorMachineData = value;
			}
		}

		public MonitorNetworkData NetworkData
		{
			get
			{
				return _monitorNetworkData;
			}

			internal set
			{
				_monitorNetworkData = value;
			}
		}

		public MonitorProcessData ProcessData
		{
			get
			{
				return _monitorProcessData;
			}

			internal set
			{
				_monitorProcessData = value;
			}
		}

		/// <summary>
		/// Set to the current UTC time on construction and overwritten by Read or Randomize. Unlike
		/// the components, it has no setter.
		/// </summary>
		public System.DateTime UtcTimestamp
		{
			get
			{
				return _utcTimestamp;
			}
		}

		public override byte CurrentVersion
		{
			get
			{
				return CurrentVersionValue;
			}
		}

		public MonitorData(): base()
		{
			// Initialize
			_utcTimestamp = System.DateTime.UtcNow;
		}

		/// <summary>
		/// Passes this class's current version and version key to RandomizeUtility, along with the
		/// caller's version and parameters.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Builds a title for the lock-held-duration status and a one-row key/value table holding
		/// the Logger's lock timer span text. GetMonitorHeader embeds this block after the
		/// component blocks.
		/// </summary>
		public static string GetLockTimings(MonitorFormat format)
		{
			// Declare variables
			HtmlWriter htmlWriter = new HtmlWriter(512);

			// Output
			htmlWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, "status:lock-held-duration", true));

			// Write out
			htmlWriter.Table().
				TableKeyValueHeader().
				TableKeyValueRecord("Logger", Logger.LockTimerSpanString).
				TableEnd();

			return htmlWriter.ToString();
		}

		/// <summary>
		/// Orders samples by timestamp alone. Two samples with equal timestamps compare as 0 even
		/// when Equals, which also checks base state and components, returns false.
		/// </summary>
		public int CompareTo(MonitorData other)
		{
			return _utcTimestamp.CompareTo(other._utcTimestamp);
		}

		/// <summary>
		/// The layout is base fields, timestamp, then the machine, network, process and drive
		/// objects, then an end-of-record marker. Read mirrors this sequence exactly, so adding or
		/// reordering a field means changing both methods.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			// Write from base
			base.Write(writer);

			// Write UTC timestamp
			BinaryFileUtility.WriteDateTime(writer, _utcTimestamp);

			BinaryFileUtility.WriteObject(writer, _monitorMachineData);
			BinaryFileUtility.WriteObject(writer, _monitorNetworkData);
			BinaryFileUtility.WriteObject(writer, _monitorProcessData);
			BinaryFileUtility.WriteObject(writer, _monitorDriveData);

			// Write last byte of record
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public override void Read(BinaryReader reader)
		{
			// Read from base
			base.Read(reader);

			// Read UTC timestamp
			BinaryFileUtility.ReadDateTime(reader, ref _utcTimestamp);

			// Read objects
			BinaryFileUtility.ReadObject(reader, ref _monitorMachineData, false);
			BinaryFileUtility.ReadObject(reader, ref _monitorNetworkData, false);
			BinaryFileUtility.ReadObject(reader, ref _monitorProcessData, false);
			BinaryFileUtility.ReadObject(reader, ref _monitorDriveData, false);

			// Read last byte of record
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>
		/// Builds a positional array rather than a keyed object, so the element order is the
		/// format: index 0 is the version, 1 the timestamp, and 2 to 5 the machine, network,
		/// process and drive components.
		/// </summary>
		public void Write(out JsonObject writer)
		{
			List<JsonObject> list = new List<JsonObject>(JsonSizeV1);

			list.Add(new JsonObject(Version));
			list.Add(new JsonObject(_utcTimestamp));
			list.Add(JsonObject.ConvertObjectToJsonObject(_monitorMachineData));
			list.Add(JsonObject.ConvertObjectToJsonObject(_monitorNetworkData));
			list.Add(JsonObject.ConvertObjectToJsonObject(_monitorProcessData));
			list.Add(JsonObject.ConvertObjectToJsonObject(_monitorDriveData));

			writer = new JsonObject(list);
		}

		public void Read(JsonObject reader)
		{
			// Validate
			reader.ValidateArray(JsonSizeV1);

			// Read values
			IList<JsonObject> list = reader.ArrayObject;
			int index = 0;

			// Indices advance in the same order that Write(out JsonObject) filled them. The
			// version is stored as an integer and narrowed back to a byte.
			Version = (byte)list[index++].IntegerObject;
			_utcTimestamp = list[index++].DateTimeObject;
			JsonObject.ConvertJsonObjectToObject(list[index++], ref _monitorMachineData);
			JsonObject.ConvertJsonObjectToObject(list[index++], ref _monitorNetworkData);
			JsonObject.ConvertJsonObjectToObject(list[index++], ref _monitorProcessData);
			JsonObject.ConvertJsonObjectToObject(list[index++], ref _monitorDriveData);
		}

		/// <summary>
		/// For each non-null component, emits its static description block and a rule. It then adds
		/// the lock timings and opens a table whose header row starts with a timestamp column,
		/// followed by each component's own header cells. Only the header row is closed here; the
		/// table is left open.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			// Declare variables
			HtmlWriter htmlWriter = new HtmlWriter();

			if(null != _monitorMachineData)
			{
				htmlWriter.Append(MonitorMachineData.GetStaticMonitorContent(format)).Hr();
			}

			if(null != _monitorProcessData)
			{
				htmlWriter.Append(MonitorProcessData.GetStaticMonitorContent(format)).Hr();
			}

			if(null != _monitorDriveData)
			{
				htmlWriter.Append(MonitorDriveData.GetStaticMonitorContent(format)).Hr();
			}

			if(null != _monitorNetworkData)
			{
				htmlWriter.Append(MonitorNetworkData.GetStaticMonitorContent(format)).Hr();
			}

			htmlWriter.
				Append(GetLockTimings(format)).Hr();

			htmlWriter.Table().Tr();
			htmlWriter.Th("Timestamp (UTC)");
			// The components are visited in the same order as in GetMonitorContent, so each row's
			// cells fall under the matching headers.
			if(null != _monitorMachineData)
			{
				htmlWriter.Append(_monitorMachineData.GetMonitorHeader(format));
			}
			if(null != _monitorProcessData)
			{
				htmlWriter.Append(_monitorProcessData.GetMonitorHeader(format));
			}
			if(null != _monitorDriveData)
			{
				htmlWriter.Append(_monitorDriveData.GetMonitorHeader(format));
			}
			if(null != _monitorNetworkData)
			{
				htmlWriter.Append(_monitorNetworkData.GetMonitorHeader(format));
			}
			htmlWriter.TrEnd();

			return htmlWriter.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			// Declare variables
			HtmlWriter htmlWriter = new HtmlWriter();

			// This first cell sits under the Timestamp (UTC) header. Nobr keeps the formatted date
			// and time on one line.
			htmlWriter.Tr().Td().Nobr(DateTimeUtility.GetString(_utcTimestamp, DateTimeUtility.Format.DateTimeMSecUtcLocalizable)).TdEnd();
			if(null != _monitorMachineData)
			{
				htmlWriter.Append(_monitorMachineData.GetMonitorContent(format));
			}
			if(null != _monitorProcessData)
			{
				htmlWriter.Append(_monitorProcessData.GetMonitorContent(format));
			}
			if(null != _monitorDriveData)
			{
				htmlWriter.Append(_monitorDriveData.GetMonitorContent(format));
			}
			if(null != _monitorNetworkData)
			{
				htmlWriter.Append(_monitorNetworkData.GetMonitorContent(format));
			}
			htmlWriter.TrEnd();

			return htmlWriter.ToString();
		}

		/// <summary>
		/// Compares base state, the timestamp and all four components. The components are compared
		/// with ObjectUtility.Equals, since any of them may be null.
		/// </summary>
		public bool Equals(MonitorData other)
		{
			bool result =
				base.Equals(other)
				&&
				_utcTimestamp.Equals(other._utcTimestamp)
				&&
				ObjectUtility.Equals(_monitorMachineData, other._monitorMachineData) &&
				ObjectUtility.Equals(_monitorProcessData, other._monitorProcessData) &&
				ObjectUtility.Equals(_monitorDriveData, other._monitorDriveData) &&
				ObjectUtility.Equals(_monitorNetworkData, other._monitorNetworkData);

			return result;
		}

		/// <summary>
		/// The version is set before anything else. Each null component is created just before its
		/// own Randomize call, so afterwards all four components are non-null.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Set version, first
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

			_utcTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeUtcTimestamp);

			// Randomize monitor objects
			if(null == _monitorDriveData)
			{
				_monitorDriveData = new MonitorDriveData();
			}
			_monitorDriveData.Randomize(parameters);

			if(null == _monitorMachineData)
			{
				_monitorMachineData = new MonitorMachineData();
			}
			_monitorMachineData.Randomize(parameters);

			if(null == _monitorNetworkData)
			{
				_monitorNetworkData = new MonitorNetworkData();
			}
			_monitorNetworkData.Randomize(parameters);

			if(null == _monitorProcessData)
			{
				_monitorProcessData = new MonitorProcessData();
			}
			_monitorProcessData.Randomize(parameters);
		}

		/// <summary>
		/// Refreshes the components in place from the shared TimeIntervalMetricJob instance. The
		/// drive and machine updates receive the sample's own timestamp rather than the current
		/// time.
		/// </summary>
		public void Update()
		{
			TimeIntervalMetricJob job = TimeIntervalMetricJob.Instance;

			_monitorDriveData?.Update(job, _utcTimestamp);

			// Process data is refreshed before the machine update below, which receives it, so
			// machine data sees this pass's process values.
			_monitorProcessData?.Update(job);

			// Order is important: update machine data before network data
			_monitorMachineData?.Update(_monitorProcessData, job, _utcTimestamp);

			_monitorNetworkData?.Update(job);
		}
	}
}
