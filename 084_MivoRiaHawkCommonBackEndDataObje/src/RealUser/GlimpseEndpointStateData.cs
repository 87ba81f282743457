/*
 * Holds an endpoint's state in three optional members: a bandwidth run record, scheduled test
 * states keyed by an Int32 and then a DateTime, and instant tests keyed by an Int64. It maps them
 * to and from a JSON dictionary under the short keys "bw", "i" and "s". Read and Write each call
 * the base class first and then handle these members. Write leaves out null or empty members, so a
 * missing key on Read is normal. Numeric and DateTime dictionary keys become decimal strings, with
 * DateTime stored as its tick count. The nested InstantTestTuple turns a value tuple into an
 * object that can write and read itself as JSON.
 */
#nullable enable
#pragma warning disable IDE0005
#pragma warning disable IDE0028
#pragma warning disable IDE0059
#pragma warning disable IDE0130

using System;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

using ObjectUtility = MivoRia.Common.Core.Utility.ObjectUtility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public class GlimpseEndpointStateData: BaseVersionedDataAutoMember, IEquatable<GlimpseEndpointStateData>
    {
        public const string ClassName = "GlimpseEndpointStateData";
        /// <summary>
        /// The version number returned by CurrentVersion and passed to GetVersionParameters below.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public override byte CurrentVersion
        { get => CurrentVersionValue; }

        public const string JsonKeyBandwidthState = "bw";
        public const string JsonKeyInstantTests = "i";
        public const string JsonKeyScheduledTests = "s";

        [AutoMember(RndHasValuePercentage = 50)]
        public GlimpseEndpointBandwidthRunData? BandwidthRunData { get; set; }
        [AutoMember(RndHasValuePercentage = 50)]
        [AutoMember(RndName = "$Key", RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value$Key", RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value$Value", RndHasValuePercentage = 100)]
        public Dictionary<Int32, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>?>? ScheduledTests { get; set; }

        [AutoMember(RndHasValuePercentage = 50)]
        [AutoMember(RndName = "$Key", RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
        public Dictionary<Int64, InstantTestTuple>? InstantTests { get; set; }


        public GlimpseEndpointStateData() {}
        /// <summary>
        /// InstantTests stays null when the given dictionary is null or empty, so an empty map and
        /// no map look the same afterwards. ScheduledTests and BandwidthRunData are assigned as
        /// given, so the caller's dictionary object is shared rather than copied.
        /// </summary>
        public GlimpseEndpointStateData(Dictionary<Int64, (GlimpseEndpointInstantTest, GlimpseEndpointInstantTestDeviceStateData?)>? instantTests, Dictionary<Int32, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>?>? scheduledTests, GlimpseEndpointBandwidthRunData? bandwidthRunData)
        {
            if ((instantTests?.Count ?? 0) > 0)
            {
                this.InstantTests = new(instantTests!.Count);
                foreach (KeyValuePair<Int64, (GlimpseEndpointInstantTest, GlimpseEndpointInstantTestDeviceStateData?)> pair in instantTests!)
                { this.InstantTests.Add(pair.Key, new InstantTestTuple(pair.Value)); }
            }
            this.ScheduledTests = scheduledTests;
            this.BandwidthRunData = bandwidthRunData;
        }
        public GlimpseEndpointStateData(GlimpseEndpointStateData copyFrom): base(copyFrom)
        {}

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
             byte version, IDictionary<string, RandomizeParameter>? parameters)
        { return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, ClassName + ".Version"); }

        public bool Equals(GlimpseEndpointStateData? other)
        { return ObjectUtility.AutoMemberEquals(this, other); }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            JsonObject jo;

            // When "s" is missing or is not a dictionary, ScheduledTests keeps whatever value it
            // already had. The same holds for InstantTests below.
            if (reader.TryGetValue(JsonKeyScheduledTests, out jo) && jo.IsDictionary)
            {
                IDictionary<string, JsonObject> joDict = jo.DictionaryObject!;
                Dictionary<Int32, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>> ds = new();
                Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState> ds2;
                foreach (KeyValuePair<string, JsonObject> pair in joDict)
                {
                    ds2 = new();
                    foreach (KeyValuePair<string, JsonObject> pair2 in pair.Value.DictionaryObject!)
                    { ds2[new DateTime(Int64.Parse(pair2.Key))] = (GlimpseEndpointScheduledTestStateData.DeviceTestState)(Byte)pair2.Value.IntegerObject!; }
                    // Outer keys are parsed as Int32. Because the indexer is used, a repeated key
                    // overwrites the earlier entry instead of throwing.
                    ds[Int32.Parse(pair.Key)] = ds2;
                }
                this.ScheduledTests = ds;
            }
            
            if (reader.TryGetValue(JsonKeyInstantTests, out jo) && jo.IsDictionary)
            {
                IDictionary<string, JsonObject> joDict = jo.DictionaryObject!;
                this.InstantTests = new();
                foreach (KeyValuePair<string, JsonObject> pair in joDict)
                {
                    InstantTestTuple tuple = new();
                    tuple.Read(pair.Value);
                    // Each entry is a fresh InstantTestTuple, so the tuple's Read always gives it
                    // non-null Test and DeviceState objects.
                    this.InstantTests[Int64.Parse(pair.Key)] = tuple;
                }
            }

            //no need to fail - if there's no configured bw test, this will be null
            this.BandwidthRunData = null;
            if (reader.TryGetValue(JsonKeyBandwidthState, out jo) && jo.IsDictionary)
            {
                this.BandwidthRunData = new GlimpseEndpointBandwidthRunData();
                this.BandwidthRunData.Read(jo);
            }
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            
            // An empty or null map writes no "s" key. Read then leaves ScheduledTests as it was,
            // so a round trip on a fresh object turns an empty map into null.
            if ((this.ScheduledTests?.Count ?? 0) > 0)
            {
                Dictionary<string, JsonObject> jd = new();
                Dictionary<string, JsonObject> jd2;
                foreach (KeyValuePair<Int32, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>?> pair in this.ScheduledTests!)
                {
                    jd2 = new();
                    // Every inner dictionary must be non-null here, because iterating a null one
                    // throws.
                    foreach (KeyValuePair<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState> pair2 in pair.Value!)
                    { jd2[pair2.Key.Ticks.ToString()] = new JsonObject((Int64)(Byte)pair2.Value); }
                    jd[pair.Key.ToString()] = new JsonObject(jd2);
                }
                writer[JsonKeyScheduledTests] = new JsonObject(jd);
            }
            if ((this.InstantTests?.Count ?? 0) > 0)
            {
                Dictionary<string, JsonObject> jd = new();
                foreach (KeyValuePair<Int64, InstantTestTuple> pair in this.InstantTests!)
                {
                    pair.Value.Write(out JsonObject jo);
                    jd[pair.Key.ToString()] = jo;
                }
                writer[JsonKeyInstantTests] = new JsonObject(jd);
            }
            if (this.BandwidthRunData != null)
            {
                this.BandwidthRunData.Write(out JsonObject jo);
                writer[JsonKeyBandwidthState] = jo;
            }
        }
        public void Read(JsonObject reader)
        { ((IJsonReader) this).Read(reader.DictionaryObject!); }
        public void Write(out JsonObject writer)
        { Dictionary<string, JsonObject> jd = new(); Write(jd); writer = new(jd); }

        /// <summary>
        /// A serializable pair made of an instant test and its optional device state, with its own
        /// version and the JSON keys "t" and "d".
        /// </summary>
        public class InstantTestTuple: BaseVersionedDataAutoMember, IEquatable<InstantTestTuple>
        {
            public const string ClassName = "InstantTestTuple";
            public const byte CurrentVersionValue = 1;
    
            public override byte CurrentVersion
            { get => CurrentVersionValue; }
    
            public const string JsonKeyDeviceState = "d";
            public const string JsonKeyTest = "t";
    
            [AutoMember(RndHasValuePercentage = 100)]
            public GlimpseEndpointInstantTest? Test { get; set; }
            [AutoMember(RndHasValuePercentage = 100)]
            public GlimpseEndpointInstantTestDeviceStateData? DeviceState { get; set; }

            public InstantTestTuple() {}
            /// <summary>
            /// Item2 may be null, but Write below expects both members to be non-null, so such a
            /// tuple must get a DeviceState before it is written.
            /// </summary>
            public InstantTestTuple((GlimpseEndpointInstantTest, GlimpseEndpointInstantTestDeviceStateData?) tuple)
            {
                this.Test = tuple.Item1;
                this.DeviceState = tuple.Item2;
            }

            public static IDictionary<string, RandomizeParameter> GetVersionParameters(
                 byte version, IDictionary<string, RandomizeParameter>? parameters)
            { return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, ClassName + ".Version"); }

            public bool Equals(InstantTestTuple? other)
            { return ObjectUtility.AutoMemberEquals(this, other); }

            public override void Read(IDictionary<string, JsonObject> reader)
            {
                base.Read(reader);
                this.Test = new GlimpseEndpointInstantTest();
                // Test is created even when "t" is missing, so after Read it is never null and
                // Write's null-forgiving access holds.
                if (reader.TryGetValue(JsonKeyTest, out JsonObject jo)) this.Test.Read(jo); //necessary object, do not fail
                this.DeviceState = new GlimpseEndpointInstantTestDeviceStateData();
                if (reader.TryGetValue(JsonKeyDeviceState, out jo)) this.DeviceState.Read(jo); //necessary object, do not fail
            }
            public override void Write(IDictionary<string, JsonObject> writer)
            {
                this.Test!.Write(out JsonObject jo);
                writer[JsonKeyTest] = jo;
                // DeviceState is written straight into a new dictionary and then wrapped, which
                // gives the same shape as Test's out-parameter path.
                Dictionary<string, JsonObject> jd = new(); this.DeviceState!.Write(jd);
                writer[JsonKeyDeviceState] = new JsonObject(jd);
            }
            public void Read(JsonObject reader)
            { ((IJsonReader) this).Read(reader.DictionaryObject!); }
            public void Write(out JsonObject writer)
            { Dictionary<string, JsonObject> jd = new(); Write(jd); writer = new(jd); }
        }
    }
}
