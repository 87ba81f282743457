/*
 * Holds one endpoint's test state and converts it to and from a compact JSON dictionary. That
 * state is instant tests keyed by a long, scheduled test states grouped by an int key and then by
 * a DateTime, and an optional bandwidth run record. Write walks the nested maps and turns every
 * key into a decimal string; Read parses those strings back. The nested InstantTestTuple reads and
 * writes one test/device-state pair under its own short keys. Equality and randomized test data
 * come from the AutoMember attributes through the shared utilities.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public class GlimpseEndpointStateData : BaseVersionedDataAutoMember,
                                            IJsonReaderWriter,
                                            IEquatable<GlimpseEndpointStateData>
    {
        #region Static Values

        /// <summary>
        /// Reported through CurrentVersion to the versioned base class and passed to
        /// RandomizeUtility when version parameters are resolved.
        /// </summary>
        public const byte CurrentVersionValue = 2;
        public const string ClassName = "GlimpseEndpointStateData";
        /// <summary>
        /// The JSON keys are single letters to keep the payload small; Read and Write must use the
        /// same constants or data is dropped silently.
        /// </summary>
        public const string JsonKeyBandwidthState = "bw";
        public const string JsonKeyInstantTests = "i";
        public const string JsonKeyScheduledTests = "s";

        #endregion


        #region Properties

        /// <summary>
        /// The unnamed attribute gives the property a 50 percent chance of being filled when
        /// randomized; the $Key and $Value entries are set to 100 for the dictionary's keys and
        /// values.
        /// </summary>
        [AutoMember(RndHasValuePercentage = 50)]
        [AutoMember(RndName = "$Key", RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
        public Dictionary<long, InstantTestTuple> InstantTests { get; set; }

        /// <summary>
        /// Same scheme as InstantTests, extended with $Value$Key and $Value$Value for the inner
        /// DateTime-to-state dictionary.
        /// </summary>
        [AutoMember(RndHasValuePercentage = 50)]
        [AutoMember(RndName = "$Key", RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value$Key", RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value$Value", RndHasValuePercentage = 100)]
        public Dictionary<int, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>>
            ScheduledTests { get; set; }

        [AutoMember(RndHasValuePercentage = 50)]
        public GlimpseEndpointBandwidthRunData BandwidthRunData { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        #endregion 


        /// <summary>
        /// For Deserialization ONLY!
        /// </summary>
        public GlimpseEndpointStateData() { }

        /// <summary>
        /// A null or empty instantTests leaves InstantTests null rather than empty, which matches
        /// what Write emits (nothing) for an empty map.
        /// </summary>
        public GlimpseEndpointStateData(
            Dictionary<long, (GlimpseEndpointInstantTest, GlimpseEndpointInstantTestDeviceStateData)> instantTests,
            Dictionary<int, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>> scheduledTests,
            GlimpseEndpointBandwidthRunData bandwidthRunData)
        {
            if ((instantTests?.Count ?? 0) > 0)
            {
                this.InstantTests = new Dictionary<long, InstantTestTuple>(instantTests.Count);

                foreach (KeyValuePair<long, (GlimpseEndpointInstantTest, GlimpseEndpointInstantTestDeviceStateData)> entry
                    in instantTests)
                {
                    this.InstantTests.Add(entry.Key, new InstantTestTuple(entry.Value));
                }
            }

            // Stored by reference, so later changes to the caller's dictionary or bandwidth object
            // show up here.
            this.ScheduledTests = scheduledTests;
            this.BandwidthRunData = bandwidthRunData;
        }


        /// <summary>
        /// All copying is done by the base constructor; nothing is added here.
        /// </summary>
        public GlimpseEndpointStateData(GlimpseEndpointStateData copyFrom)
            : base(copyFrom)
        {
        }


        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            // The class name plus ".Version" forms the parameter key, so renaming ClassName
            // changes which randomize parameter is looked up.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                                                         GlimpseEndpointStateData.ClassName + ".Version");
        }


        public bool Equals(GlimpseEndpointStateData other)
        {
            // Compares the AutoMember-marked properties, so a new property must carry the
            // attribute to take part in equality.
            return ObjectUtility.AutoMemberEquals(this, other);
        }


        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // version agnostic
            base.Read(reader);

            // If "s" is missing or not a dictionary, ScheduledTests keeps whatever value it
            // already had; BandwidthRunData below is reset to null instead.
            if (reader.TryGetValue(JsonKeyScheduledTests, out JsonObject jsonScheduledTests) &&
                jsonScheduledTests.IsDictionary)
            {
                IDictionary<string, JsonObject> jsonScheduledDictionary = jsonScheduledTests.DictionaryObject;
                var scheduledTests = new Dictionary<int, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>>();

                // Dictionary<int, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>>
                foreach (KeyValuePair<string, JsonObject> endpointKeyValue in jsonScheduledDictionary)
                {
                    // Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>
                    var endptInstantTests = new Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>();

                    // Each inner value is read as a dictionary without an IsDictionary check, so
                    // the layout must match what Write produces.
                    foreach (KeyValuePair<string, JsonObject> dateKeyValue in endpointKeyValue.Value.DictionaryObject)
                    {
                        // Keys are tick counts, e.g. "100" becomes a DateTime with Ticks = 100;
                        // Int64.Parse throws FormatException on a non-numeric key. The
                        // DateTimeKind is not stored, so a read-back value has Unspecified kind.
                        endptInstantTests[new DateTime(Int64.Parse(dateKeyValue.Key))] =
                            (GlimpseEndpointScheduledTestStateData.DeviceTestState)(byte)dateKeyValue.Value.IntegerObject;
                    }

                    // The indexer is used instead of Add, so two keys such as "7" and "07" that
                    // parse to the same int leave the last one read.
                    scheduledTests[Int32.Parse(endpointKeyValue.Key)] = endptInstantTests;
                }

                this.ScheduledTests = scheduledTests;
            }


            if (reader.TryGetValue(JsonKeyInstantTests, out JsonObject jsonTestResults) &&
                jsonTestResults.IsDictionary)
            {
                IDictionary<string, JsonObject> jsonTestsDictionary = jsonTestResults.DictionaryObject;
                // A fresh dictionary replaces any earlier one whenever "i" is present, even if it
                // is empty.
                this.InstantTests = new Dictionary<long, InstantTestTuple>();

                foreach (KeyValuePair<string, JsonObject> entry in jsonTestsDictionary)
                {
                    var testResults = new InstantTestTuple();
                    testResults.Read(entry.Value);
                    // For example, "i": {"42": {...}} yields key 42 mapped to a tuple filled by
                    // InstantTestTuple.Read.
                    this.InstantTests[long.Parse(entry.Key)] = testResults;
                }
            }

            // Cleared first so that a JSON without "bw" does not leave bandwidth data from a
            // previous Read.
            this.BandwidthRunData = null;
            if (reader.TryGetValue(JsonKeyBandwidthState, out JsonObject bwState) && bwState.IsDictionary)
            {
                this.BandwidthRunData = new GlimpseEndpointBandwidthRunData();
                this.BandwidthRunData.Read(bwState);
            }
        }


        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // version agnostic
            base.Write(writer);

            // Empty or null maps are omitted entirely; reading such output into a new instance
            // leaves the property null.
            if ((this.ScheduledTests?.Count ?? 0) > 0)
            {
                var scheduledTestResults = new Dictionary<string, JsonObject>();

                foreach (KeyValuePair<int, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>> entry in 
                    this.ScheduledTests)
                {
                    var testResults = new Dictionary<string, JsonObject>();

                    foreach (KeyValuePair<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState> scheduledTest in entry.Value)
                    {
                        // For example, key 7 holding one entry with Ticks 100 and state value 3
                        // writes "s": {"7": {"100": 3}}, which the loop in Read reverses.
                        testResults[scheduledTest.Key.Ticks.ToString()] = new JsonObject((long)(byte)scheduledTest.Value);
                    }

                    scheduledTestResults[entry.Key.ToString()] = new JsonObject(testResults);
                }

                writer[JsonKeyScheduledTests] = new JsonObject(scheduledTestResults);
            }

            if ((this.InstantTests?.Count ?? 0) > 0)
            {
                var testResults = new Dictionary<string, JsonObject>();

                foreach (KeyValuePair<long, InstantTestTuple> entry in this.InstantTests)
                {
                    // Each tuple writes itself into a standalone JsonObject, which is stored under
                    // the key's decimal string.
                    entry.Value.Write(out JsonObject json);
                    testResults[entry.Key.ToString()] = json;
                }

                writer[JsonKeyInstantTests] = new JsonObject(testResults);
            }

            if (this.BandwidthRunData != null)
            {
                this.BandwidthRunData.Write(out JsonObject json);
                writer[JsonKeyBandwidthState] = json;
            }
        }


        public void Read(JsonObject reader)
        {
            // Expects a dictionary-shaped JsonObject; the properties are filled by the dictionary
            // overload above.
            this.Read(reader.DictionaryObject);
        }

        public void Write(out JsonObject writer)
        {
            var json = new Dictionary<string, JsonObject>();
            // Builds the dictionary through the overridden Write so the base fields and this
            // class's keys end up in one object.
            this.Write(json);

            writer = new JsonObject(json);
        }


        #region Inner Classes

        /// <summary>
        /// Pairs one instant test with its device state so the pair can be serialized and
        /// randomized as a single value.
        /// </summary>
        public class InstantTestTuple : BaseVersionedDataAutoMember, IJsonReaderWriter,
                                        IEquatable<InstantTestTuple>
        {
            #region Static Values

            public const byte CurrentVersionValue = 1;
            public const string ClassName = "InstantTestTuple";
            public const string JsonKeyTest = "t";
            public const string JsonKeyDeviceState = "d";

            #endregion


            #region Properties

            [AutoMember(RndHasValuePercentage = 100)]
            public GlimpseEndpointInstantTest Test { get; set; }

            [AutoMember(RndHasValuePercentage = 100)]
            public GlimpseEndpointInstantTestDeviceStateData DeviceState { get; set; }

            public override byte CurrentVersion => CurrentVersionValue;

            #endregion


            public InstantTestTuple() { }

            /// <summary>
            /// Takes the tuple's items in order: Item1 is the test, Item2 is the device state.
            /// </summary>
            public InstantTestTuple((GlimpseEndpointInstantTest, GlimpseEndpointInstantTestDeviceStateData) tuple)
            {
                this.Test = tuple.Item1;
                this.DeviceState = tuple.Item2;
            }

            public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
                IDictionary<string, RandomizeParameter> parameters)
            {
                return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                                                             InstantTestTuple.ClassName + ".Version");
            }


            public bool Equals(InstantTestTuple other)
            {
                return ObjectUtility.AutoMemberEquals(this, other);
            }


            public override void Read(IDictionary<string, JsonObject> reader)
            {
                // version agnostic
                base.Read(reader);

                // Both members are created before the lookups, so after Read neither is null even
                // when "t" or "d" is absent.
                this.Test = new GlimpseEndpointInstantTest();
                if (reader.TryGetValue(JsonKeyTest, out JsonObject testState))
                {
                    this.Test.Read(testState);
                }
                this.DeviceState = new GlimpseEndpointInstantTestDeviceStateData();
                if (reader.TryGetValue(JsonKeyDeviceState, out testState))
                {
                    this.DeviceState.Read(testState);
                }
            }

            public override void Write(IDictionary<string, JsonObject> writer)
            {
                // Both Test and DeviceState must be non-null here, or the calls throw; this method
                // emits just the "t" and "d" entries.
                this.Test.Write(out JsonObject testState);
                writer[JsonKeyTest] = testState;
                var deviceState = new Dictionary<string, JsonObject>();
                // DeviceState is written into a plain dictionary and wrapped afterwards, while
                // Test produces its JsonObject directly.
                this.DeviceState.Write(deviceState);
                writer[JsonKeyDeviceState] = new JsonObject(deviceState);
            }


            public void Read(JsonObject reader)
            {
                // Requires a dictionary-shaped JsonObject, as produced by Write(out JsonObject)
                // below.
                this.Read(reader.DictionaryObject);
            }

            public void Write(out JsonObject writer)
            {
                var json = new Dictionary<string, JsonObject>();
                this.Write(json);

                writer = new JsonObject(json);
            }
        }

        #endregion
    }
}
