using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
	/// <summary>
	/// The summary statistics information of <tt>SyntheticNodeMonitorStatsData</tt> per monitor type by the synthetic node machine. 
	/// It is a <i>codec</i> and supports both <i>binary</i> and <i>JSON</i> formats. It is derived from <tt>BaseVersionedData</tt>, 
	/// which supports versioning.
	/// </summary>
	public class SyntheticNodeMachineMonitorStatsData : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeMachineMonitorStatsData>, IJsonReaderWriter, IKey, IRandomize
	{
		/// <summary>
		/// The current version.
		/// </summary>
		public const byte CurrentVersionValue = 1;

		/// <summary>
		/// A meaningful name for this class.
		/// </summary>
		public const string ClassName = "SyntheticNodeMachineMonitorStatsData";

		/// <summary>
		/// The version key for randomizer.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";

		/// <summary>
		/// The monitor type key for randomizer.
		/// </summary>
		public const string RandomizeMonitorTypeKey = ClassName + ".MonitorType";

		/// <summary>
		/// The test runs key for randomizer.
		/// </summary>
		public const string RandomizeTestRunsKey = ClassName + ".TestRuns";

		/// <summary>
		/// The test runs with page failures key for randomizer.
		/// </summary>
		public const string RandomizeTestRunsWithPageFailuresKey = ClassName + ".TestRunsWithPageFailures";

		/// <summary>
		/// The test runs with any failures key for randomizer.
		/// </summary>
		public const string RandomizeTestRunsWithAnyFailuresKey = ClassName + ".TestRunsWithAnyFailures";

		/// <summary>
		/// The total test time key for randomizer.
		/// </summary>
		public const string RandomizeTotalTestTimeMSecKey = ClassName + ".TotalTestTimeMSec";

		/// <summary>
		/// The JSON key to represent monitor type
		/// </summary>
		public const string JsonKeyMonitorType = "m";

		/// <summary>
		/// The JSON key to represent total test runs.
		/// </summary>
		public const string JsonKeyTestRuns = "n";

		/// <summary>
		/// The JSON key to represent test runs with page failures.
		/// </summary>
		public const string JsonKeyTestRunsWithPageFailures = "nfp";

		/// <summary>
		/// The JSON key to represent test runs with any failures.
		/// </summary>
		public const string JsonKeyTestRunsWithAnyFailures = "nfa";
			
		/// <summary>
		/// The JSON key to represent total test time in milli seconds.
		/// </summary>
		public const string JsonKeyTotalTestTimeMSec = "t";

		/// <summary>
		/// The randomizer parameter for version.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion =
			new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);

		/// <summary>
		/// The randomizer parameter for monitor type.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMonitorType =
			new RandomizeParameter(
				RandomizeMonitorTypeKey,
				0L, 2L, 3L, 8L, 9L, 10L, 11L, 12L, 13L, 14L,
				15L, 16L, 18L, 19L, 20L, 21L, 22L, 23L, 24L, 25L);

		/// <summary>
		/// The randomizer parameter for total test runs.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTestRuns = new RandomizeParameter(RandomizeTestRunsKey, 50, 100);

		/// <summary>
		/// The randomizer parameter for total test runs with page failures.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTestRunsWithPageFailures = new RandomizeParameter(RandomizeTestRunsWithPageFailuresKey, 0, 5);

		/// <summary>
		/// The randomizer parameter for total test runs with any failures.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTestRunsWithAnyFailures = new RandomizeParameter(RandomizeTestRunsWithAnyFailuresKey, 5, 10);

		/// <summary>
		/// The randomizer parameter for total test time in msec.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTotalTestTimeMSec = new RandomizeParameter(RandomizeTotalTestTimeMSecKey, 1000, 10000);

		/// <summary>
		/// <i>Monitor</i> type by the synthetic node machine.
		/// </summary>
		private AvailableMonitorType _monitorType;

		/// <summary>
		/// The total number of test runs by the synthetic node machine.
		/// </summary>
		private uint _testRuns;

		/// <summary>
		/// The total number of test runs with any failures by the synthetic node machine.
		/// </summary>
		private uint _testRunsWithAnyFailures;

		/// <summary>
		/// The total number of test runs with page failures by the synthetic node machine.
		/// </summary>
		private uint _testRunsWithPageFailures;

		/// <summary>
		/// The total test time in milli seconds by the synthetic node machine.
		/// </summary>
		private long _totalTestTimeMSec;

		/// <summary>
		/// Is the object initialized from binary file/message?
		/// </summary>
		private bool _isBinaryData;

		/// <summary>
		/// Gets the content availability in percentage.
		/// </summary>
		public double ContentAvailability
		{
			get
			{
				// The percentage is rounded to 2 decimals. For example, 100 runs with 7 failing
				// gives 93 runs without failures, which is 93.00.
				return
					(double)
					MathUtility.GetPercentage(
						TestRunsWithoutAnyFailures, _testRuns, 2);
			}
		}

		/// <summary>
		/// Gets or sets the <i>monitor</i> type by the synthetic node machine.
		/// </summary>
		/// <value>
		/// The <i>monitor</i> type by the synthetic node machine.
		/// </value>
		public AvailableMonitorType MonitorType
		{
			get
			{
				return _monitorType;
			}
			set
			{
				_monitorType = value;
			}
		}

		/// <summary>
		/// Gets the page availability in percentage.
		/// </summary>
		public double PageAvailability
		{
			get
			{
				// This works the same way as content availability but counts only page failures.
				// For example, 80 runs with 2 page failures gives 97.50.
				return
					(double)
					MathUtility.GetPercentage(
						TestRunsWithoutPageFailures, _testRuns, 2);
			}
		}

		/// <summary>
		/// Gets the average test time in milli seconds.
		/// </summary>
		public double? TestTimeMSecAverage
		{
			get
			{
				// When there are no runs this returns 0 and does not divide. For example, 5000 ms
				// over 3 runs gives 1666.67.
				return 0 < _testRuns ? Math.Round(((double)_totalTestTimeMSec) / _testRuns, 2) : 0;
			}
		}

		/// <summary>
		/// Gets or sets the total number of test runs by the synthetic node machine.
		/// </summary>
		/// <value>
		/// The total number of test runs by the synthetic node machine.
		/// </value>
		public uint TestRuns
		{
			get
			{
				return _testRuns;
			}
			set
			{
				_testRuns = value;
			}
		}

		/// <summary>
		/// Gets the total number of test runs without any failures by the synthetic node machine.
		/// </summary>
		/// <value>
		/// The total number of test runs without any failures by the synthetic node machine.
		/// </value>
		public uint TestRunsWithoutAnyFailures
		{
			get
			{
				// The subtraction is done on uint values.
				return Math.Max(0, _testRuns - _testRunsWithAnyFailures);
			}
		}

		/// <summary>
		/// Gets the total number of test runs without page failures by the synthetic node machine.
		/// </summary>
		/// <value>
		/// The total number of test runs without page failures by the synthetic node machine.
		/// </value>
		public uint TestRunsWithoutPageFailures
		{
			get
			{
				return Math.Max(0, _testRuns - _testRunsWithPageFailures);
			}
		}

		/// <summary>
		/// Gets or sets the total number of test runs with any failures by the synthetic node machine.
		/// </summary>
		/// <value>
		/// The total number of test runs with any failures by the synthetic node machine.
		/// </value>
		public uint TestRunsWithAnyFailures
		{
			get
			{
				return _testRunsWithAnyFailures;
			}
			set
			{
				_testRunsWithAnyFailures = value;
			}
		}

		/// <summary>
		/// Gets or sets the total number of test runs with page failures by the synthetic node machine.
		/// </summary>
		/// <value>
		/// The total number of test runs with page failures by the synthetic node machine.
		/// </value>
		public uint TestRunsWithPageFailures
		{
			get
			{
				return _testRunsWithPageFailures;
			}
			set
			{
				_testRunsWithPageFailures = value;
			}
		}

		/// <summary>
		/// Gets or sets the total test time in milli seconds by the synthetic node machine.
		/// </summary>
		/// <value>
		/// The total test time in milli seconds by the synthetic node machine.
		/// </value>
		public long TotalTestTimeMSec
		{
			get
			{
				return _totalTestTimeMSec;
			}
			set
			{
				_totalTestTimeMSec = value;
			}
		}

		/// <summary>
		/// Gets current version.
		/// </summary>
		/// <value>
		/// The current version.
		/// </value>
		public override byte CurrentVersion
		{
			get
			{
				return CurrentVersionValue;
			}
		}

		/// <summary>
		/// Gets the key for the data which is <see cref="MonitorType"/>.
		/// </summary>
		/// <value>
		/// The key for the data which is <see cref="MonitorType"/>.
		/// </value>
		public object Key
		{
			get
			{
				// Instances with the same monitor type share the same key.
				return _monitorType;
			}
		}

		/// <summary>
		/// Initialize a new instance with the given values.
		/// </summary>
		/// <param name="monitorType">The <i>monitor</i> type by the synthetic node machine.</param>
		/// <param name="testRuns">The total number of test runs by the synthetic node machine.</param>
		/// <param name="testRunsWithAnyFailures">The total number of test runs with any failures by the synthetic node machine.</param>
		/// <param name="testRunsWithPageFailures">The total number of test runs with page failures by the synthetic node machine.</param>
		/// <param name="totalTestTimeMSec">The total test time in milli seconds.</param>
		public SyntheticNodeMachineMonitorStatsData(
			AvailableMonitorType monitorType,
			uint testRuns, 
			uint testRunsWithAnyFailures, 
			uint testRunsWithPageFailures,
			long totalTestTimeMSec)
		{
			_monitorType = monitorType;
			_testRuns = testRuns;
			_testRunsWithAnyFailures = testRunsWithAnyFailures;
			_testRunsWithPageFailures = testRunsWithPageFailures;
			_totalTestTimeMSec = totalTestTimeMSec;
		}

		/// <summary>
		/// Initialize a new instance with default values.
		/// </summary>
		public SyntheticNodeMachineMonitorStatsData()
		{ 
		}

		/// <summary>
		/// Initialize a new instance by copying the values from the given source.
		/// </summary>
		/// <param name="copyFrom">The source to copy from.</param>
		public SyntheticNodeMachineMonitorStatsData(SyntheticNodeMachineMonitorStatsData copyFrom) 
			: base(copyFrom)
		{
			// The _isBinaryData flag is not copied, so a clone starts with it false. Equality
			// against the clone then skips the base fields unless the other side was read from
			// binary.
			_monitorType = copyFrom._monitorType;
			_testRuns = copyFrom._testRuns;
			_testRunsWithPageFailures = copyFrom._testRunsWithPageFailures;
			_testRunsWithAnyFailures = copyFrom._testRunsWithAnyFailures;
			_totalTestTimeMSec = copyFrom._totalTestTimeMSec;
		}

		/// <summary>
		/// Gets the version parameters.
		/// </summary>
		/// <param name="version">The version.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns>Version parameters</returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(
			byte version, 
			IDictionary<string, RandomizeParameter> parameters)
		{
			// This selects the randomizer parameters for the given version, keyed by
			// RandomizeVersionKey.
			return RandomizeUtility.GetVersionParameters(
				version, 
				parameters, 
				CurrentVersionValue, 
				RandomizeVersionKey);
		}

		public static string GetMonitorHeader()
		{
			HtmlWriter writer = new HtmlWriter();
			// The column order and count must match GetMonitorContent and GetMonitorContentEmpty.
			writer.
				Th("Monitor-Type").
				Th("Test-Runs").
				Th("Page<br/>Availability [%]").
				Th("Content<br/>Availability [%]").
				Th("Test-Time<br/>Average [msec]");
			return writer.ToString();
		}

		public static string GetMonitorContentEmpty()
		{
			HtmlWriter writer = new HtmlWriter();
			// This writes five blank cells, one for each header column, so a row with no data
			// keeps the table aligned.
			writer.
				Td("&nbsp;").
				Td("&nbsp;").
				Td("&nbsp;").
				Td("&nbsp;").
				Td("&nbsp;");
			return writer.ToString();
		}

		/// <summary>
		/// Clones itself.
		/// </summary>
		/// <returns>
		/// A copy of itself.
		/// </returns>
		public object Clone()
		{
			return new SyntheticNodeMachineMonitorStatsData(this);
		}

		/// <summary>
		/// Writes itself to the given binary data writer.
		/// </summary>
		/// <param name="writer">The binary data writer.</param>
		public override void Write(BinaryWriter writer)
		{
			// The binary layout is the base record, then the monitor type as one byte, the test
			// runs, the page failures, the any failures, the total time as Int64, and an
			// end-of-record marker. Read must use the same order. Page failures come before any
			// failures here, which is the reverse of the constructor parameter order.
			base.Write(writer);
			writer.Write((byte)_monitorType);
			writer.Write(_testRuns);
			writer.Write(_testRunsWithPageFailures);
			writer.Write(_testRunsWithAnyFailures);
			writer.Write(_totalTestTimeMSec);
			// The end-of-record marker is checked by ReadEndOfRecord, which reports a mismatch in
			// record layout as corrupt data.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// Writes itself to the given JSON writer.
		/// </summary>
		/// <param name="writer">The JSON writer.</param>
		public virtual void Write(out JsonObject writer)
		{
			Dictionary<string, JsonObject> record = new Dictionary<string, JsonObject>(11);
			// The monitor type is cast through byte so the JSON value stays in the same range as
			// the one-byte binary field.
			record[JsonKeyMonitorType] = new JsonObject((long)(byte)_monitorType);
			record[JsonKeyTestRuns] = new JsonObject((long)_testRuns);
			// Zero failure counts are left out to keep the record small. Read restores them as
			// zero through Clear.
			if (0 < _testRunsWithPageFailures) record[JsonKeyTestRunsWithPageFailures] = new JsonObject((long)_testRunsWithPageFailures);
			if (0 < _testRunsWithAnyFailures) record[JsonKeyTestRunsWithAnyFailures] = new JsonObject((long)_testRunsWithAnyFailures);
			record[JsonKeyTotalTestTimeMSec] = new JsonObject(_totalTestTimeMSec);
			writer = new JsonObject(record);
		}

		/// <summary>
		/// Reads itself from the given binary data reader.
		/// </summary>
		/// <param name="reader">The binary data reader.</param>
		/// <exception cref="IOException">
		/// Corrupt binary data file - End of Record
		/// </exception>
		public override void Read(BinaryReader reader)
		{
			// The flag is set before the base read so that Equals will include the base fields for
			// this object, whatever happens further on.
			_isBinaryData = true;
			base.Read(reader);
			_monitorType = (AvailableMonitorType)reader.ReadByte();
			_testRuns = reader.ReadUInt32();
			_testRunsWithPageFailures = reader.ReadUInt32();
			_testRunsWithAnyFailures = reader.ReadUInt32();
			_totalTestTimeMSec = reader.ReadInt64();
			// This fails as corrupt data when the fields above did not consume exactly one record.
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>
		/// Reads itself from the given JSON reader.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public virtual void Read(JsonObject reader)
		{
			reader.ValidateDictionary();
			IDictionary<string, JsonObject> record = reader.DictionaryObject;
			// Clear runs first so that keys left out of the record read as zero. The JSON writer
			// relies on this because it leaves out zero failure counts.
			Clear();
			JsonObject jo;
			_isBinaryData = false;
			// Keys that are missing leave the cleared default in place. The values are cast
			// without a range check.
			if (record.TryGetValue(JsonKeyMonitorType, out jo)) _monitorType = (AvailableMonitorType)jo.IntegerObject;
			if (record.TryGetValue(JsonKeyTestRuns, out jo)) _testRuns = (uint)jo.IntegerObject;
			if (record.TryGetValue(JsonKeyTestRunsWithPageFailures, out jo)) _testRunsWithPageFailures = (uint)jo.IntegerObject;
			if (record.TryGetValue(JsonKeyTestRunsWithAnyFailures, out jo)) _testRunsWithAnyFailures = (uint)jo.IntegerObject;
			if (record.TryGetValue(JsonKeyTotalTestTimeMSec, out jo)) _totalTestTimeMSec = (long)jo.IntegerObject;
		}

		/// <summary>
		/// Randomizes itself in the given randomizer parameters.
		/// </summary>
		/// <param name="parameters">The randomizer parameters.</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// The version comes from the parameters and defaults to the current version, so random
			// data can be produced for older layouts.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			// The monitor type is drawn only from the listed values. The other fields use their
			// ranges: runs 50 to 100, page failures 0 to 5, any failures 5 to 10, and time 1000 to
			// 10000 ms.
			_monitorType = (AvailableMonitorType)RandomizeUtility.RandomByte(parameters, RandomizeMonitorType);
			_testRuns = RandomizeUtility.RandomUInt(parameters, RandomizeTestRuns);
			_testRunsWithPageFailures = RandomizeUtility.RandomUInt(parameters, RandomizeTestRunsWithPageFailures);
			_testRunsWithAnyFailures = RandomizeUtility.RandomUInt(parameters, RandomizeTestRunsWithAnyFailures);
			_totalTestTimeMSec = RandomizeUtility.RandomLong(parameters, RandomizeTotalTestTimeMSec);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
		/// </returns>
		public bool Equals(SyntheticNodeMachineMonitorStatsData other)
		{
			// Base data (such as the version) is compared only when at least one side was read
			// from binary. A JSON record carries no base fields, so two JSON-read or in-memory
			// objects compare on monitor type, counts and time alone.
			bool objectsEqual = _isBinaryData || other._isBinaryData;
			bool output =
				(!objectsEqual || (base.Equals(other)))
				&& _monitorType.Equals(other._monitorType)
				&& _testRuns.Equals(other._testRuns)
				&& _testRunsWithAnyFailures.Equals(other._testRunsWithAnyFailures)
				&& _testRunsWithPageFailures.Equals(other._testRunsWithPageFailures)
				&& _totalTestTimeMSec.Equals(other._totalTestTimeMSec);
			return output;
		}

		/// <summary>
		/// The format is ignored, and the same HTML header is always returned.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			return GetMonitorHeader();
		}

		/// <summary>
		/// The cells follow the header order: type acronym, runs, page availability, content
		/// availability and average time.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer.
				Td(SyntheticUtility.GetMonitorTypeAcronym(_monitorType)).
				Td(_testRuns.ToString("n0", CultureInfo.InvariantCulture)).
				Td(PageAvailability).
				Td(ContentAvailability).
				Td(TestTimeMSecAverage);
			return writer.ToString();
		}

		/// <summary>
		/// Clears all its data.
		/// </summary>
		public virtual void Clear()
		{
			// The monitor type is reset to the enum value 0. The _isBinaryData flag is left
			// unchanged.
			_monitorType = 0;
			_testRuns = 0;
			_testRunsWithAnyFailures = 0;
			_testRunsWithPageFailures = 0;
			_totalTestTimeMSec = 0;
		}
	}
}
