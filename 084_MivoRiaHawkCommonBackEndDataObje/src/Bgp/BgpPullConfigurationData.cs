using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    /// <summary>
    /// Represents configuration settings for <see cref="BgpPullAgentData"/>
    /// </summary>
    /// <seealso cref="BaseVersionedData" />
    /// <seealso cref="IDataValidator" />
    /// <seealso cref="IRandomize" />
    public class BgpPullConfigurationData : BaseVersionedData, ICloneable, IDataValidator, IEquatable<BgpPullConfigurationData>,
        IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
    {
        /// <summary>
        /// Randomize gates fields on this version. CaptureServer and LogServer exist from version
        /// 3, and a randomized MaxBytesPushPayload from version 4.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        public const string ClassName = "BgpPullConfigurationData";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCaptureServerKey = ClassName + ".CaptureServer";
        public const string RandomizeLogServerKey = ClassName + ".LogServer";
        public const string RandomizeMaxBytesPushPayloadKey = ClassName + ".MaxBytesPushPayload";
        public const string RandomizeMaxCaptureEventsPerSecondKey = ClassName + ".MaxCaptureEventsPerSecond";
        public const string RandomizeMaxSubnetsKey = ClassName + ".MaxSubnets";

        /// <summary>
        /// These are the stored key names. Renaming one makes data already written unreadable by
        /// the string-keyed Read.
        /// </summary>
        public const string JsonKeyMaxBytesPushPayload = "P";
        public const string JsonKeyMaxCaptureEventsPerSecond = "E";
        public const string JsonKeyMaxSubnets = "S";
        public const string JsonKeyCaptureServer = "C";
        public const string JsonKeyLogServer = "L";

        /// <summary>
        /// Values must stay unique and unchanged for data already written; the write order does not
        /// follow their numbering.
        /// </summary>
        public const byte ByteKeyMaxCaptureEventsPerSecond = 1;
        public const byte ByteKeyMaxSubnets = 2;
        public const byte ByteKeyCaptureServer = 3;
        public const byte ByteKeyLogServer = 4;
        public const byte ByteKeyMaxBytesPushPayload = 5;

        public const int MaxCaptureEventsPerSecondDefault = 1000; // No more than 1k BGP events can be generated per second (of all kinds, for the same test). This is a safeguard.
        public const int MaxSubnetsDefault = 10; // No more than 10 subnets can be defined in one route-table for monitored against in the BGP test layer. This is a safeguard.

        private const string ParameterCaptureServerDefault = nameof(BgpPullConfigurationData) + "CaptureServerDefault";
        private const string ParameterCaptureServerDefaultDescription = "Specifies the default BGP CaptureServer host that the BGP RAI server should use to sent its BGP event data." + "\nThis is only used in case the node's BGP population didn't get an explicitly assigned CaptureServer.";
        private const string ParameterLogServerDefault = nameof(BgpPullConfigurationData) + "LogServerDefault";
        private const string ParameterLogServerDefaultDescription = "Specifies the default BGP LogServer host that the BGP RAI server should use to send its aggregated 1-minute based BGP data." + "\nThis is only used in case the node's BGP population didn't get an explicitly assigned LogServer.";
        private const string ParameterMaxCaptureEventsPerSecond = nameof(BgpPullConfigurationData) + "MaxCaptureEventsPerSecond";
        private const string ParameterMaxCaptureEventsPerSecondDescription = "Specifies the max-#-of-BGP-Capture-events to record per test, per peer, per prefix, per second by the BGP RAI servers for a given BGP test, as well as for the BGP CaptureServer.";
        private const string ParameterMaxSubnets = nameof(BgpPullConfigurationData) + "MaxSubnets";
        private const string ParameterMaxSubnetsDescription = "Specifies the max-#-of-subnets that should be recorded by the BGP RAI servers for a given BGP test.";

        /// <summary>
        /// Arguments are default, minimum and maximum. Both limits default to their constants and
        /// range from 1 to 2000. IsDataValid, Randomize and the config parameters all use these
        /// bounds.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxCaptureEventsPerSecondLimits = new ConfigParameterIntegerLimits(MaxCaptureEventsPerSecondDefault, 1, 2000);
        private static readonly ConfigParameterIntegerLimits ParameterMaxSubnetsLimits = new ConfigParameterIntegerLimits(MaxSubnetsDefault, 1, 2000);

        /// <summary>
        /// an externally-configured present-at-boot-time constant that has not been used yet, unless the BGP is actually expected to be used and is in fact used.
        /// </summary>
        /// <value>
        /// The capture server default.
        /// </value>
        public static string CaptureServerDefault { get; set; } = null;

        /// <summary>
        /// an externally-configured present-at-boot-time constant that has not been used yet, unless the BGP is actually expected to be used and is in fact used.
        /// </summary>
        /// <value>
        /// The log server default.
        /// </value>
        public static string LogServerDefault { get; set; } = null;

        /// <inheritdoc />
        public override byte CurrentVersion => CurrentVersionValue;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCaptureServer = new EnglishStringRandomizeParameter(RandomizeCaptureServerKey, 8, 16);
        private static readonly RandomizeParameter RandomizeLogServer = new EnglishStringRandomizeParameter(RandomizeLogServerKey, 8, 16);
        /// <summary>
        /// Bounds come from BgpMostRecentTestCacheJob's limits, so random values stay within what
        /// that job accepts.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMaxBytesPushPayload = new RandomizeParameter(RandomizeMaxBytesPushPayloadKey, BgpMostRecentTestCacheJob.ParameterMaxBytesPushPayloadLimits.MinInt, BgpMostRecentTestCacheJob.ParameterMaxBytesPushPayloadLimits.MaxInt);
        private static readonly RandomizeParameter RandomizeMaxCaptureEventsPerSecond = new RandomizeParameter(RandomizeMaxCaptureEventsPerSecondKey, ParameterMaxCaptureEventsPerSecondLimits.MinInt, ParameterMaxCaptureEventsPerSecondLimits.MaxInt);
        private static readonly RandomizeParameter RandomizeMaxSubnets = new RandomizeParameter(RandomizeMaxSubnetsKey, ParameterMaxSubnetsLimits.MinInt, ParameterMaxSubnetsLimits.MaxInt);

        /// <summary>
        /// Set from configuration through AddParameters. Instances read these statics when
        /// constructed or reset, so a later change affects only those created or reset afterwards.
        /// For example, raising MaxSubnetsStatic from 10 to 50 leaves existing objects at 10.
        /// </summary>
        public static int MaxCaptureEventsPerSecondStatic { get; set; } = ParameterMaxCaptureEventsPerSecondLimits.DefaultInt;
        public static int MaxSubnetsStatic { get; set; } = ParameterMaxSubnetsLimits.DefaultInt;

        /// <summary>
        /// Gets or sets the CaptureServer that the BgpAgent should send the Agent BGP records to (PushMethod.Transmit).
        /// </summary>
        /// <value>
        /// The capture server. May be null.
        /// </value>
        public string CaptureServer { get; set; } = CaptureServerDefault;

        /// <summary>
        /// Gets or sets the LogServer that the BgpAgent should send the Agent aggregated minutes (PushMethod.LogServer).
        /// </summary>
        /// <value>
        /// The log server. May be null.
        /// </value>
        public string LogServer { get; set; } = LogServerDefault;

        /// <summary>
        /// Gets or sets the number-of-bytes that need to be buffered in memory before committing them to storage.
        /// The bigger this parameter, the less frequently files will need to be written (and hence the less likely they are to argue for disk head location).
        /// </summary>
        /// <value>
        /// The max-bytes-push-payload.
        /// </value>
        public int MaxBytesPushPayload { get; set; } = BgpMostRecentTestCacheJob.MaxBytesPushPayload;

        /// <summary>
        /// Gets or sets the maximum number of <see cref="TestBgpData.CaptureEventsList"/> records that can be sent per second, per prefix, per peer, per test. This is a safeguard, and should only be violated on purpose, i.e. blue-light.
        /// </summary>
        /// <value>
        /// The max capture events per second.
        /// </value>
        public int MaxCaptureEventsPerSecond { get; set; } = MaxCaptureEventsPerSecondStatic;

        /// <summary>
        /// Gets or sets the maximum number of subnets to monitor per prefix.
        /// </summary>
        /// <value>
        /// The maximum number of subnets.
        /// </value>
        public int MaxSubnets { get; set; } = MaxSubnetsStatic;

        /// <summary>
        /// Takes CaptureServer, LogServer and the limits from the static defaults current at
        /// construction.
        /// </summary>
        public BgpPullConfigurationData()
        {
        }

        /// <summary>
        /// <para>
        /// Initializes the specified node.
        /// </para>
        /// </summary>
        /// <param name="node">The node.</param>
        public BgpPullConfigurationData(FeederSyntheticLocation node)
        {
            // A null node, or one without a BGP-layer population, yields the default servers.
            AssignPopulationBasedSettings(node);
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copyFrom">The copy from.</param>
        public BgpPullConfigurationData(BgpPullConfigurationData copyFrom) : base(copyFrom)
        {
            // All five fields are copied; Equals compares exactly these.
            CaptureServer = copyFrom.CaptureServer;
            LogServer = copyFrom.LogServer;
            MaxBytesPushPayload = copyFrom.MaxBytesPushPayload;
            MaxCaptureEventsPerSecond = copyFrom.MaxCaptureEventsPerSecond;
            MaxSubnets = copyFrom.MaxSubnets;
        }

        #region Static

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // The setters write the statics. Instances created before this runs keep the values
            // they already took.
            parameters.Add(new StringConfigParameter(ParameterCaptureServerDefault, ParameterCaptureServerDefaultDescription, null, x => CaptureServerDefault = x));
            parameters.Add(new StringConfigParameter(ParameterLogServerDefault, ParameterLogServerDefaultDescription, null, x => LogServerDefault = x));

            // The integer parameters carry the same limits that IsDataValid enforces.
            parameters.Add(new IntConfigParameter(ParameterMaxCaptureEventsPerSecond, ParameterMaxCaptureEventsPerSecondDescription, ParameterMaxCaptureEventsPerSecondLimits, x => MaxCaptureEventsPerSecondStatic = x));
            parameters.Add(new IntConfigParameter(ParameterMaxSubnets, ParameterMaxSubnetsDescription, ParameterMaxSubnetsLimits, x => MaxSubnetsStatic = x));
        }

        #endregion

        #region ICloneable

        /// <inheritdoc />
        public object Clone() => new BgpPullConfigurationData(this);

        #endregion

        #region IEquatable

        /// <inheritdoc />
        public bool Equals(BgpPullConfigurationData other) => string.Equals(CaptureServer, other.CaptureServer) && string.Equals(LogServer, other.LogServer) && MaxBytesPushPayload.Equals(other.MaxBytesPushPayload) && MaxCaptureEventsPerSecond.Equals(other.MaxCaptureEventsPerSecond) && MaxSubnets.Equals(other.MaxSubnets);

        #endregion

        #region BaseData

        public override string GetMonitorContent(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            htmlWriter.TableKeyValueRecord("Capture-Server", CaptureServer).TableKeyValueRecord("Log-Server", LogServer).TableKeyValueRecord("Max-Bytes-Push-Payload", MaxBytesPushPayload).TableKeyValueRecord("Max-Events", MaxCaptureEventsPerSecond).TableKeyValueRecord("Max-Subnets", MaxSubnets);
            return htmlWriter.ToString();
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        #endregion

        #region IDataValidator

        /// <inheritdoc />
        public bool IsDataValid()
        {
            // Only the two limits are range-checked, inclusive at both ends. CaptureServer,
            // LogServer and MaxBytesPushPayload are not checked, so null servers still pass.
            // Example: MaxSubnets of 2000 passes, 2001 fails.
            return ParameterMaxCaptureEventsPerSecondLimits.MinInt <= MaxCaptureEventsPerSecond && MaxCaptureEventsPerSecond <= ParameterMaxCaptureEventsPerSecondLimits.MaxInt && ParameterMaxSubnetsLimits.MinInt <= MaxSubnets && MaxSubnets <= ParameterMaxSubnetsLimits.MaxInt;
        }

        #endregion

        #region IRandomize

        /// <inheritdoc />
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn first because the remaining fields depend on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;
            MaxCaptureEventsPerSecond = ParameterMaxCaptureEventsPerSecondLimits.Validate(RandomizeUtility.RandomInt(parameters, RandomizeMaxCaptureEventsPerSecond));
            MaxSubnets = ParameterMaxSubnetsLimits.Validate(RandomizeUtility.RandomInt(parameters, RandomizeMaxSubnets));
            MaxBytesPushPayload = BgpMostRecentTestCacheJob.MaxBytesPushPayload;
            // Cleared first, so versions 1 and 2 end with no servers and the default payload size.
            // Version 3 adds random servers, and version 4 also a random payload size.
            CaptureServer = null;
            LogServer = null;
            if (2 < version)
            {
                CaptureServer = RandomizeUtility.RandomString(parameters, RandomizeCaptureServer);
                LogServer = RandomizeUtility.RandomString(parameters, RandomizeLogServer);
                if (3 < version)
                {
                    MaxBytesPushPayload = BgpMostRecentTestCacheJob.ParameterMaxBytesPushPayloadLimits.Validate(RandomizeUtility.RandomInt(parameters, RandomizeMaxBytesPushPayload));
                }
            }
        }

        #endregion

        #region BaseVersionedData

        public override void Read(BinaryReader r)
        {
            base.Read(r);
            JsonObject.ReadByteBson(this, r, true);
        }

        public override void Read(IDictionary<string, JsonObject> r)
        {
            var jsonDeserializer = new JsonDeserializer(r);
            // Values are taken as stored, without applying the limits; only IsDataValid rejects an
            // out-of-range read.
            MaxBytesPushPayload = jsonDeserializer.GetInt(JsonKeyMaxBytesPushPayload);
            MaxCaptureEventsPerSecond = jsonDeserializer.GetInt(JsonKeyMaxCaptureEventsPerSecond);
            MaxSubnets = jsonDeserializer.GetInt(JsonKeyMaxSubnets);
            CaptureServer = jsonDeserializer.GetString(JsonKeyCaptureServer);
            LogServer = jsonDeserializer.GetString(JsonKeyLogServer);
        }

        public void Read(IDictionary<byte, JsonObject> r)
        {
            var jsonDeserializer = new JsonByteDeserializer(r);
            MaxBytesPushPayload = jsonDeserializer.GetInt(ByteKeyMaxBytesPushPayload);
            MaxCaptureEventsPerSecond = jsonDeserializer.GetInt(ByteKeyMaxCaptureEventsPerSecond);
            MaxSubnets = jsonDeserializer.GetInt(ByteKeyMaxSubnets);
            CaptureServer = jsonDeserializer.GetString(ByteKeyCaptureServer);
            LogServer = jsonDeserializer.GetString(ByteKeyLogServer);
        }

        public void Read(JsonObject r)
        {
            // Reset does not touch CaptureServer or LogServer. A null or non-dictionary input
            // therefore keeps their current values while the limits return to the static defaults.
            Reset();
            if (r?.IsDictionary != true) return;

            Read(r.DictionaryObject);
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);
            // The base part is written before the byte-keyed body; Read(BinaryReader) must follow
            // the same order.
            JsonObject.WriteByteBson(this, w, true, 4);
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {
            var jsonSerializationBuilder = new JsonSerializationBuilder(w);
            jsonSerializationBuilder.AddEntry(JsonKeyMaxBytesPushPayload, MaxBytesPushPayload).AddEntry(JsonKeyMaxCaptureEventsPerSecond, MaxCaptureEventsPerSecond).AddEntry(JsonKeyMaxSubnets, MaxSubnets).AddEntry(JsonKeyCaptureServer, CaptureServer).AddEntry(JsonKeyLogServer, LogServer);
        }

        /// <inheritdoc />
        public void Write(IDictionary<byte, JsonObject> w)
        {
            var jsonSerializationBuilder = new JsonSerializationByteBuilder(w);
            jsonSerializationBuilder.AddEntry(ByteKeyMaxBytesPushPayload, MaxBytesPushPayload).AddEntry(ByteKeyMaxCaptureEventsPerSecond, MaxCaptureEventsPerSecond).AddEntry(ByteKeyMaxSubnets, MaxSubnets).AddEntry(ByteKeyCaptureServer, CaptureServer).AddEntry(ByteKeyLogServer, LogServer);
        }

        public new void Write(out JsonObject w)
        {
            var writeDictionary = new Dictionary<string, JsonObject>();
            Write(writeDictionary);
            w = new JsonObject(writeDictionary);
        }

        #endregion

        #region IResettable

        /// <inheritdoc />
        public void Reset()
        {
            // Limits come from the current statics rather than the constants, matching what new
            // instances get.
            Version = CurrentVersionValue;
            MaxBytesPushPayload = BgpMostRecentTestCacheJob.MaxBytesPushPayload;
            MaxCaptureEventsPerSecond = MaxCaptureEventsPerSecondStatic;
            MaxSubnets = MaxSubnetsStatic;
        }

        #endregion

        public void AssignPopulationBasedSettings(FeederSyntheticLocation node)
        {
            // A null node gives population id 0, and only a positive id is looked up.
            var syntheticPopulationId = node?.SyntheticPopulationId ?? default(short);
            var syntheticPopulation = 0 < syntheticPopulationId ? FeederSyntheticPopulationJob.Instance?[syntheticPopulationId] : null;
            // A population of any type other than BgpLayer is ignored, as if none were found.
            if (syntheticPopulation != null && syntheticPopulation.PopulationType != AvailableSyntheticPopulationType.BgpLayer) syntheticPopulation = null;
            // Each server falls back to its default separately when the population is missing or
            // has no URL for it. The default may itself be null.
            CaptureServer = syntheticPopulation?.CaptureServerUrl ?? CaptureServerDefault;
            LogServer = syntheticPopulation?.LogServerUrl ?? LogServerDefault;
        }
    }
}
