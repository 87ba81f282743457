using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
	/// <summary>
	/// The data object implementation for BGP Pull Configuration
	/// </summary>
	public class BgpPullConfigurationData : BaseVersionedData, ICloneable,
		IDataValidator, IEquatable<BgpPullConfigurationData>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
	{
		/// <summary>
		/// The parameter name for the default BGP CaptureServer host for a BGP RAI using TYPE_PULL_XXX
		/// </summary>
		private const string ParameterCaptureServerDefault = "BgpPullConfigurationDataCaptureServerDefault";

		/// <summary>
		/// The parameter description for the default BGP CaptureServer host for a BGP RAI using TYPE_PULL_XXX
		/// </summary>
		private const string ParameterCaptureServerDefaultDescription = "Specifies the default BGP CaptureServer host that " +
			"the BGP RAI server should use to sent its BGP event data.\n" +
			"This is only used in case the node's BGP population didn't get an explicitly assigned CaptureServer.";

		/// <summary>
		/// The parameter name for the default BGP LogServer host for a BGP RAI using TYPE_PULL_XXX
		/// </summary>
		private const string ParameterLogServerDefault = "BgpPullConfigurationDataLogServerDefault";

		/// <summary>
		/// The parameter description for the default BGP LogServer host for a BGP RAI using TYPE_PULL_XXX
		/// </summary>
		private const string ParameterLogServerDefaultDescription = "Specifies the default BGP LogServer host that " +
			"the BGP RAI server should use to send its aggregated 1-minute based BGP data.\n" +
			"This is only used in case the node's BGP population didn't get an explicitly assigned LogServer.";

		/// <summary>
		/// The parameter name for the max-number-of-captures per second in a test, etc.
		/// </summary>
		private const string ParameterMaxCaptureEventsPerSecond = "BgpPullConfigurationDataMaxCaptureEventsPerSecond";

		/// <summary>
		/// The parameter description for the max-number-of-captures per second in a test, etc.
		/// </summary>
		private const string ParameterMaxCaptureEventsPerSecondDescription = "Specifies the max-#-of-BGP-Capture-events to " +
			"record per test, per peer, per prefix, per second by the BGP RAI servers for a given BGP test, " +
			"as well as for the BGP CaptureServer.";

		/// <summary>
		/// The parameter name for the max-number-of-subnets that should be captured in a test, etc.
		/// </summary>
		private const string ParameterMaxSubnets = "BgpPullConfigurationDataMaxSubnets";

		/// <summary>
		/// The parameter description for the max-number-of-subnets that should be captured in a test, etc.
		/// </summary>
		private const string ParameterMaxSubnetsDescription = "Specifies the max-#-of-subnets that should be " +
			"recorded by the BGP RAI servers for a given BGP test.";

		/// <summary>
		/// The latest Version of this class that this library supports
		/// </summary>
		public const byte CurrentVersionValue = 4;

		/// <summary>
		/// This class's name as a string
		/// </summary>
		public const string ClassName = "BgpPullConfigurationData";

		/// <summary>
		/// The randomization key for the Version field (for testing only)
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";

		/// <summary>
		/// The randomization key for the CaptureServer field (for testing only)
		/// </summary>
		public const string RandomizeCaptureServerKey = ClassName + ".CaptureServer";

		/// <summary>
		/// The randomization key for the LogServer field (for testing only)
		/// </summary>
		public const string RandomizeLogServerKey = ClassName + "." + "LogServer";

		/// <summary>
		/// The randomization key for the MaxBytesPushPayload field (for testing only)
		/// </summary>
		public const string RandomizeMaxBytesPushPayloadKey = ClassName + ".MaxBytesPushPayload";

		/// <summary>
		/// The randomization key for the MaxCaptureEventsPerSecond field (for testing only)
		/// </summary>
		public const string RandomizeMaxCaptureEventsPerSecondKey = ClassName + ".MaxCaptureEventsPerSecond";

		/// <summary>
		/// The randomization key for the MaxSubnets field (for testing only)
		/// </summary>
		public const string RandomizeMaxSubnetsKey = ClassName + ".MaxSubnets";

		/// <summary>
		/// The JSON key for the MaxBytesPushPayload field
		/// </summary>
		public const string JsonKeyMaxBytesPushPayload = "P";

		/// <summary>
		/// The JSON key for the MaxCaptureEventsPerSecond field
		/// </summary>
		public const string JsonKeyMaxCaptureEventsPerSecond = "E";

		/// <summary>
		/// The JSON key for the MaxSubnets field
		/// </summary>
		public const string JsonKeyMaxSubnets = "S";

		/// <summary>
		/// The JSON key for the CaptureServer field
		/// </summary>
		public const string JsonKeyCaptureServer = "C";

		/// <summary>
		/// The JSON key for the LogServer field
		/// </summary>
		public const string JsonKeyLogServer = "L";

		/// <summary>
		/// The BSON key for the MaxCaptureEventsPerSecond field
		/// </summary>
		public const byte ByteKeyMaxCaptureEventsPerSecond = 1;

		/// <summary>
		/// The BSON key for the MaxSubnets field
		/// </summary>
		public const byte ByteKeyMaxSubnets = 2;

		/// <summary>
		/// The BSON key for the CaptureServer field
		/// </summary>
		public const byte ByteKeyCaptureServer = 3;

		/// <summary>
		/// The BSON key for the LogServer field
		/// </summary>
		public const byte ByteKeyLogServer = 4;

		/// <summary>
		/// The BSON key for the MaxBytesPushPayload field
		/// </summary>
		public const byte ByteKeyMaxBytesPushPayload = 5;

		/// <summary>
		/// The min/max/default values for MaxCaptureEventsPerSecond
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxCaptureEventsPerSecondLimits =
			new ConfigParameterIntegerLimits(MaxCaptureEventsPerSecondDefault, 1, 2000);

		/// <summary>
		/// The min/max/default values for MaxSubnets
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxSubnetsLimits =
			new ConfigParameterIntegerLimits(MaxSubnetsDefault, 1, 2000);

		/// <summary>
		/// Static value for the max number of events to record/push per test, per second, from the RAI
		/// </summary>
		public static int MaxCaptureEventsPerSecondStatic { get; set; } = ParameterMaxCaptureEventsPerSecondLimits.DefaultInt;

		/// <summary>
		/// The default max number of events to record/push per test, per second, from the RAI
		/// </summary>
		public const int MaxCaptureEventsPerSecondDefault = 1000;

		/// <summary>
		/// Static value for the max number of subnets to track for a given test
		/// </summary>
		public static int MaxSubnetsStatic { get; set; } = ParameterMaxSubnetsLimits.DefaultInt;

		/// <summary>
		/// The default for the max number of subnets to track for a given test
		/// </summary>
		public const int MaxSubnetsDefault = 10;

		/// <summary>
		/// Value for the default CaptureServer
		/// Set in very early initialization
		/// </summary>
		public static string CaptureServerDefault { get; set; }

		/// <summary>
		/// Value for the default LogServer
		/// Set in very early initialization
		/// </summary>
		public static string LogServerDefault { get; set; }

		/// <summary>
		/// The randomize parameter for Version
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

		/// <summary>
		/// The randomize parameter for CaptureServer
		/// </summary>
		private static readonly RandomizeParameter RandomizeCaptureServer = new EnglishStringRandomizeParameter(RandomizeCaptureServerKey, 8, 16);

		/// <summary>
		/// The randomize parameter for LogServer
		/// </summary>
		private static readonly RandomizeParameter RandomizeLogServer = new EnglishStringRandomizeParameter(RandomizeLogServerKey, 8, 16);

		/// <summary>
		/// The randomize parameter for MaxBytesPushPayload
		/// </summary>
		private static readonly RandomizeParameter RandomizeMaxBytesPushPayload = new RandomizeParameter(RandomizeMaxBytesPushPayloadKey,
			BgpMostRecentTestCacheJob.ParameterMaxBytesPushPayloadLimits.MinInt, BgpMostRecentTestCacheJob.ParameterMaxBytesPushPayloadLimits.MaxInt);

		/// <summary>
		/// The randomize parameter for MaxCaptureEventsPerSecond
		/// </summary>
		private static readonly RandomizeParameter RandomizeMaxCaptureEventsPerSecond = new RandomizeParameter(RandomizeMaxCaptureEventsPerSecondKey,
			ParameterMaxCaptureEventsPerSecondLimits.MinInt, ParameterMaxCaptureEventsPerSecondLimits.MaxInt);

		/// <summary>
		/// The randomize parameter for MaxSubnets
		/// </summary>
		private static readonly RandomizeParameter RandomizeMaxSubnets = new RandomizeParameter(RandomizeMaxSubnetsKey,
			ParameterMaxSubnetsLimits.MinInt, ParameterMaxSubnetsLimits.MaxInt);

		/// <summary>
		/// The CaptureServer host the RAI sends its BGP event data to
		/// </summary>
		public string CaptureServer { get; set; } = CaptureServerDefault;

		/// <summary>
		/// The LogServer host the RAI sends its aggregated BGP data to
		/// </summary>
		public string LogServer { get; set; } = LogServerDefault;

		/// <summary>
		/// The max number of bytes in a push payload from the RAI
		/// </summary>
		public int MaxBytesPushPayload { get; set; } = BgpMostRecentTestCacheJob.MaxBytesPushPayload;

		/// <summary>
		/// The max number of events to record/push per test, etc from the RAI
		/// </summary>
		public int MaxCaptureEventsPerSecond { get; set; } = MaxCaptureEventsPerSecondStatic;

		/// <summary>
		/// The max number of subnets to track for a given test
		/// </summary>
		public int MaxSubnets { get; set; } = MaxSubnetsStatic;

		/// <inheritdoc/>
		public override byte CurrentVersion => CurrentVersionValue;

		/// <summary>
		/// Default constructor
		/// </summary>
		public BgpPullConfigurationData()
		{
		}

		/// <summary>
		/// Constructs the object from a Feeder Node object
		/// </summary>
		/// <param name="node">The node to use</param>
		public BgpPullConfigurationData(FeederSyntheticLocation node)
		{
			// Unlike the default constructor, this sets the hosts from the node's population when
			// the population is a RouteViewRAI. The limits still come from the static defaults set
			// by the property initializers.
			AssignPopulationBasedSettings(node);
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="copyFrom">The object to copy from</param>
		public BgpPullConfigurationData(BgpPullConfigurationData copyFrom) : base(copyFrom)
		{
			// The host strings are immutable, so sharing the references gives a full copy together
			// with the value-type limits.
			CaptureServer = copyFrom.CaptureServer;
			LogServer = copyFrom.LogServer;
			MaxBytesPushPayload = copyFrom.MaxBytesPushPayload;
			MaxCaptureEventsPerSecond = copyFrom.MaxCaptureEventsPerSecond;
			MaxSubnets = copyFrom.MaxSubnets;
		}

		/// <summary>
		/// Gets parameters for randomization for a specific version of this class 
		/// (and all previous versions, as this is cumulative data)
		/// </summary>
		/// <param name="version">The version to query</param>
		/// <param name="parameters">The parameters to get the version for</param>
		/// <returns>Randomization bounds </returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// The supported version is passed as CurrentVersionValue and the version key as
			// RandomizeVersionKey, which together select the parameters for the version requested.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Adds this object's parameters to the config file
		/// </summary>
		/// <param name="parameters">The container for the parameters</param>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			// Both defaults start as null. When configuration omits them, new instances get null
			// hosts until a population supplies URLs.
			parameters.Add(new StringConfigParameter(ParameterCaptureServerDefault, ParameterCaptureServerDefaultDescription,
				null, x => CaptureServerDefault = x));
			parameters.Add(new StringConfigParameter(ParameterLogServerDefault, ParameterLogServerDefaultDescription,
				null, x => LogServerDefault = x));

			// The limits object gives both the 1..2000 range and the default of 1000. Configured
			// values are applied through the callback into the statics, which later instances copy
			// at construction.
			parameters.Add(new IntConfigParameter(ParameterMaxCaptureEventsPerSecond, ParameterMaxCaptureEventsPerSecondDescription,
				ParameterMaxCaptureEventsPerSecondLimits, x => MaxCaptureEventsPerSecondStatic = x));
			// The subnet default is 10, within the same 1..2000 range as the event limit.
			parameters.Add(new IntConfigParameter(ParameterMaxSubnets, ParameterMaxSubnetsDescription,
				ParameterMaxSubnetsLimits, x => MaxSubnetsStatic = x));
		}

		/// <summary>
		/// Clones an object
		/// </summary>
		/// <returns>The cloned object</returns>
		public object Clone()
		{
			return new BgpPullConfigurationData(this);
		}

		/// <inheritdoc/>
		public bool Equals(BgpPullConfigurationData other)
		{
			// Version is not compared, so two objects with different versions but the same field
			// values are equal.
			return other != null && string.Equals(CaptureServer, other.CaptureServer) && string.Equals(LogServer, other.LogServer) &&
				MaxBytesPushPayload.Equals(other.MaxBytesPushPayload) && MaxCaptureEventsPerSecond.Equals(other.MaxCaptureEventsPerSecond) &&
				MaxSubnets.Equals(other.MaxSubnets);
		}

		/// <summary>
		/// Get the monitor content
		/// </summary>
		/// <param name="format">The format</param>
		/// <returns>The monitor string</returns>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			// The monitor keys are display labels only. They are separate from the JSON and byte
			// keys used for serialization.
			writer.TableKeyValueRecord("Capture-Server", CaptureServer).TableKeyValueRecord("Log-Server", LogServer)
				.TableKeyValueRecord("Max-Bytes-Push-Payload", MaxBytesPushPayload)
				.TableKeyValueRecord("Max-Events", MaxCaptureEventsPerSecond)
				.TableKeyValueRecord("Max-Subnets", MaxSubnets);
			return writer.ToString();
		}

		/// <summary>
		/// Get a general non-versioned header for monitor
		/// </summary>
		/// <param name="format">The format</param>
		/// <returns>The monitor string, which should have some ending newlines</returns>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
		}

		/// <summary>
		/// Checks to ensure that the data in this object is valid
		/// </summary>
		/// <returns>True if valid, false otherwise</returns>
		public bool IsDataValid()
		{
			// Only the two integer limits are range-checked here. MaxBytesPushPayload and the host
			// strings, including null, are not checked.
			return ParameterMaxCaptureEventsPerSecondLimits.MinInt <= MaxCaptureEventsPerSecond &&
				MaxCaptureEventsPerSecond <= ParameterMaxCaptureEventsPerSecondLimits.MaxInt &&
				ParameterMaxSubnetsLimits.MinInt <= MaxSubnets && MaxSubnets <= ParameterMaxSubnetsLimits.MaxInt;
		}

		/// <summary>
		/// Gets the parameters for initialization
		/// </summary>
		/// <param name="parameters">the parameters to get</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Version is read back into a local before the fields are drawn, so every branch below
			// tests the version that was actually chosen, not CurrentVersionValue.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			var version = Version;

			// Validate runs after the random draw so that an override in the parameters dictionary
			// cannot push the value outside 1..2000. This keeps IsDataValid true on randomized
			// data.
			MaxCaptureEventsPerSecond = ParameterMaxCaptureEventsPerSecondLimits.Validate(RandomizeUtility.RandomInt(parameters, RandomizeMaxCaptureEventsPerSecond));
			MaxSubnets = ParameterMaxSubnetsLimits.Validate(RandomizeUtility.RandomInt(parameters, RandomizeMaxSubnets));
			MaxBytesPushPayload = BgpMostRecentTestCacheJob.MaxBytesPushPayload;
			// Clearing the hosts before the version branch means an older randomized version never
			// keeps hosts from an earlier call, and the result can be compared with Equals after a
			// round trip.
			CaptureServer = null;
			LogServer = null;

			// The fields are cumulative by version. Versions 1 and 2 carry only the two integer
			// limits, so the host names stay null. Version 3 adds the hosts, and version 4 adds
			// the payload size. Compare GetVersionParameters, which uses the same cumulative rule.
			if (version > 2)
			{
				CaptureServer = RandomizeUtility.RandomString(parameters, RandomizeCaptureServer);
				LogServer = RandomizeUtility.RandomString(parameters, RandomizeLogServer);
				if (version > 3)
				{
					// MaxBytesPushPayload is randomized only for version 4 and above, where it
					// also clamps to the limits owned by BgpMostRecentTestCacheJob. Lower versions
					// keep the job's current value set before the branch.
					MaxBytesPushPayload = BgpMostRecentTestCacheJob.ParameterMaxBytesPushPayloadLimits.Validate(RandomizeUtility.RandomInt(parameters, RandomizeMaxBytesPushPayload));
				}
			}
		}

		/// <inheritdoc/>
		public override void Read(BinaryReader r)
		{
			// The versioned header from the base class comes first. The byte-keyed body follows,
			// and Write must produce them in the same order.
			base.Read(r);
			JsonObject.ReadByteBson(this, r, true);
		}

		/// <summary>
		/// Deserializes the object from the dictionary
		/// </summary>
		/// <param name="r">The object to read from</param>
		public override void Read(IDictionary<string, JsonObject> r)
		{
			var d = new JsonDeserializer(r);

			// A key that is absent reads as 0 or null, not as the configured default. An object
			// read from data that omits MaxCaptureEventsPerSecond or MaxSubnets therefore fails
			// IsDataValid, because 0 is below the minimum of 1.
			MaxBytesPushPayload = d.GetInt(JsonKeyMaxBytesPushPayload, 0);
			MaxCaptureEventsPerSecond = d.GetInt(JsonKeyMaxCaptureEventsPerSecond, 0);
			MaxSubnets = d.GetInt(JsonKeyMaxSubnets, 0);
			CaptureServer = d.GetString(JsonKeyCaptureServer, null);
			LogServer = d.GetString(JsonKeyLogServer, null);
		}

		/// <summary>
		/// Deserializes the object from the dictionary
		/// </summary>
		/// <param name="r">The object to read from</param>
		public void Read(IDictionary<byte, JsonObject> r)
		{
			var d = new JsonByteDeserializer(r);

			// These reads mirror the string-keyed Read. The byte keys 1–5 must stay stable,
			// because they are what the binary form stores.
			MaxBytesPushPayload = d.GetInt(ByteKeyMaxBytesPushPayload, 0);
			MaxCaptureEventsPerSecond = d.GetInt(ByteKeyMaxCaptureEventsPerSecond, 0);
			MaxSubnets = d.GetInt(ByteKeyMaxSubnets, 0);
			CaptureServer = d.GetString(ByteKeyCaptureServer, null);
			LogServer = d.GetString(ByteKeyLogServer, null);
		}

		/// <summary>
		/// Deserializes the object from the dictionary
		/// </summary>
		/// <param name="r">The object to read from</param>
		public void Read(JsonObject r)
		{
			// Reset runs before the dictionary check. A null or non-dictionary input therefore
			// leaves the object at the current defaults rather than with stale field values. Reset
			// does not touch CaptureServer or LogServer, so those keep their prior values in that
			// case.
			Reset();

			// The pattern "?.IsDictionary != true" treats a null r the same as a JsonObject that
			// is not a dictionary.
			if (r?.IsDictionary != true)
			{
				return;
			}

			Read(r.DictionaryObject);
		}

		/// <inheritdoc/>
		public override void Write(BinaryWriter w)
		{
			base.Write(w);
			// CurrentVersion is passed explicitly, so the body is always written in the latest
			// layout, whatever Version this instance holds.
			JsonObject.WriteByteBson(this, w, true, CurrentVersion);
		}

		/// <summary>
		/// Serializes the object into the dictionary
		/// </summary>
		/// <param name="w">The object to write to</param>
		public override void Write(IDictionary<string, JsonObject> w)
		{
			var s = new JsonSerializationBuilder(w);

			// The value after each entry is the default to omit. Zero integers and null strings
			// are not written, which matches the 0/null fallbacks in Read. The same fallback means
			// a stored 0 and a missing key cannot be told apart.
			s.AddEntry(JsonKeyMaxBytesPushPayload, MaxBytesPushPayload, 0).AddEntry(JsonKeyMaxCaptureEventsPerSecond,
				MaxCaptureEventsPerSecond, 0);
			s.AddEntry(JsonKeyMaxSubnets, MaxSubnets, 0).AddEntry(JsonKeyCaptureServer, CaptureServer, null).AddEntry(JsonKeyLogServer, LogServer, null);
		}

		/// <summary>
		/// Serializes the object into the dictionary
		/// </summary>
		/// <param name="w">The object to write to</param>
		public void Write(IDictionary<byte, JsonObject> w)
		{
			var s = new JsonSerializationByteBuilder(w);

			// The byte keys here must match the ones read in Read(IDictionary<byte, JsonObject>).
			// Renumbering them breaks data already written.
			s.AddEntry(ByteKeyMaxBytesPushPayload, MaxBytesPushPayload, 0).AddEntry(ByteKeyMaxCaptureEventsPerSecond,
				MaxCaptureEventsPerSecond, 0);
			s.AddEntry(ByteKeyMaxSubnets, MaxSubnets, 0).AddEntry(ByteKeyCaptureServer, CaptureServer, null).AddEntry(ByteKeyLogServer, LogServer, null);
		}

		/// <summary>
		/// Serializes the object into a JSON object
		/// </summary>
		/// <param name="w">The object to write to</param>
		public void Write(out JsonObject w)
		{
			var d = new Dictionary<string, JsonObject>();

			Write(d);

			w = new JsonObject(d);
		}

		/// <inheritdoc/>
		public void Reset()
		{
			// Reset leaves the host names alone. Only Version and the three integer limits return
			// to their static and configured values.
			Version = CurrentVersionValue;

			// These statics can be replaced by AddParameters callbacks at configuration load. A
			// Reset after loading therefore picks up the configured limits, not the compile-time
			// defaults.
			MaxBytesPushPayload = BgpMostRecentTestCacheJob.MaxBytesPushPayload;
			MaxCaptureEventsPerSecond = MaxCaptureEventsPerSecondStatic;
			MaxSubnets = MaxSubnetsStatic;
		}

		/// <summary>
		/// Assigns the configuration based upon node population
		/// </summary>
		/// <param name="node">The node</param>
		public void AssignPopulationBasedSettings(FeederSyntheticLocation node)
		{
			// A missing node or a non-positive population id falls straight through to the server
			// defaults.
			var pid = node?.SyntheticPopulationId ?? 0;
			var population = 0 < pid ? FeederSyntheticPopulationJob.Instance?[pid] : null;
			// Only RouteViewRAI populations supply server URLs. Any other population type, or a
			// failed lookup, is treated as if no population were found.
			if (population?.PopulationType != AvailableSyntheticPopulationType.RouteViewRAI)
			{
				population = null;
			}
			// Each host falls back to the default on its own. A population with only a
			// CaptureServerUrl still gets LogServerDefault. Both defaults may be null if
			// configuration never set them.
			CaptureServer = population?.CaptureServerUrl ?? CaptureServerDefault;
			LogServer = population?.LogServerUrl ?? LogServerDefault;
		}
	}
}
