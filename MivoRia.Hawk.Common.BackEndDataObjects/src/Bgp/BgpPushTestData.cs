/*
 * Holds a test identifier, a flags bitfield and a BgpData payload, and converts them between
 * binary, string-keyed JSON, byte-keyed JSON, monitor HTML and randomized test values. The binary
 * Read and Write let the base class handle its part first, then pass this object to JsonObject's
 * byte-BSON helpers for the body. The string-keyed Read fills the existing Bgp instance when there
 * is one, while the byte-keyed Read assigns Bgp from the deserializer. Read(JsonObject) calls
 * Reset first, so keys that are absent from the input end at their defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    /// <summary>
    /// Version 2 added Flags; Randomize leaves Flags at zero when it draws version 1, so random
    /// data stays consistent with the older layout.
    /// </summary>
    public class BgpPushTestData : BaseVersionedData, ICloneable, IDataValidator, IEquatable<BgpPushTestData>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
    {
        public const byte CurrentVersionValue = 2;
        public const string ClassName = "BgpPushTestData";
        public const string RandomizeVersionKey = "BgpPushTestData.Version";
        public const string RandomizeFlagsKey = "BgpPushTestData.Flags";
        public const string RandomizeTestIdKey = "BgpPushTestData.TestId";
        public const string JsonKeyTestId = "T";
        public const string JsonKeyBgp = "B";
        public const string JsonKeyFlags = "F";
        public const byte ByteKeyTestId = 1;
        public const byte ByteKeyBgp = 2;
        public const byte ByteKeyFlags = 3;

        /// <summary>
        /// Only the current version is offered as a random version value unless the caller's
        /// parameters say otherwise.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Flags are drawn from 0 to 1, which covers either no flags or the value 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter(RandomizeFlagsKey, 0x00, 0x01);
        /// <summary>
        /// Test identifiers are drawn from 1 to 0x0F4240, that is 1,000,000, so random values
        /// always pass the positive check in IsDataValid.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTestId = new RandomizeParameter(RandomizeTestIdKey, 0x0001, 0x0F4240);

        public AvailableBgpPushTestDataFlags Flags { get; set; }
        public bool IsForceFullState => Flags.HasFlag(AvailableBgpPushTestDataFlags.ForceFullState);
        public long TestId { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;
        /// <summary>
        /// A new object starts with an empty, non-null Bgp, but the setter and the byte-keyed Read
        /// can still leave it null.
        /// </summary>
        public BgpData Bgp { get; set; } = new BgpData();

        public BgpPushTestData()
        { }

        /// <summary>
        /// If the source's Bgp is null, the copy keeps the default new BgpData from the initializer
        /// instead of null, so a copy can differ from its source in this one respect.
        /// </summary>
        public BgpPushTestData(BgpPushTestData copyFrom) : base(copyFrom)
        {
            TestId = copyFrom.TestId;
            Flags = copyFrom.Flags;

            if (copyFrom.Bgp != null)
            {
                Bgp = new BgpData(copyFrom.Bgp, true);
            }
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public object Clone()
        {
            return new BgpPushTestData(this);
        }

        public bool Equals(BgpPushTestData other)
        {
            // Version is not compared, so objects with different versions but equal fields are
            // equal.
            return TestId.Equals(other.TestId) && Flags.Equals(other.Flags) && ObjectUtility.Equals(Bgp, other.Bgp);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer.TableKeyValueRecord("Test-ID", TestId);
            writer.TableKeyValueRecord("Flags", EnumerationUtility.GetBitFlagsString<AvailableBgpPushTestDataFlags>((int)Flags, false, true));

            if (Bgp != null)
            {
                writer.TableKeyValueRecord("BGP", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, Bgp));
            }

            return writer.ToString();
        }

        public bool IsDataValid()
        {
            // Both a positive TestId and a Bgp with at least one item are required; for example,
            // TestId 5 with a null or empty Bgp is invalid.
            return 0 < TestId && 0 < (Bgp?.CountItems ?? 0);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn first because the flags step below depends on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            TestId = RandomizeUtility.RandomInt(parameters, RandomizeTestId);
            Bgp = RandomizeUtility.RandomizeObject<BgpData>(parameters);

            Flags = 0x0;
            if (Version > 0x01)
            {
                Flags = (AvailableBgpPushTestDataFlags)RandomizeUtility.RandomInt(parameters, RandomizeFlags);
            }
        }

        public override void Read(BinaryReader r)
        {
            base.Read(r);

            JsonObject.ReadByteBson(this, r, true);
        }

        public override void Read(IDictionary<string, JsonObject> r)
        {
            JsonObject jsonObject;

            TestId = r.TryGetValue(JsonKeyTestId, out jsonObject) ? jsonObject.IntegerObject : 0;
            // A missing F key means no flags, which matches Write omitting F when Flags is zero.
            Flags = (AvailableBgpPushTestDataFlags)(r.TryGetValue(JsonKeyFlags, out jsonObject) ? jsonObject.IntegerObject : 0);

            // create records whether a fresh BgpData had to be made, so the reader below can be
            // told whether it is filling an existing instance.
            var create = Bgp == null;
            if (create)
            {
                Bgp = new BgpData();
            }

            if (r.TryGetValue(JsonKeyBgp, out jsonObject) && jsonObject.IsDictionary)
            {
                Bgp.ReadForBgpPushTestData(jsonObject.DictionaryObject, !create);
            }
            else if (!create)
            {
                Bgp.Clear();
            }
        }

        public void Read(IDictionary<byte, JsonObject> r)
        {
            var byteDeserializer = new JsonByteDeserializer(r);

            TestId = byteDeserializer.GetLong(ByteKeyTestId, 0);
            Flags = (AvailableBgpPushTestDataFlags)byteDeserializer.GetInt(ByteKeyFlags, 0);
            // Unlike the string-keyed Read, this replaces Bgp with the deserializer's result
            // instead of filling the current instance.
            Bgp = byteDeserializer.GetObject<BgpData>(ByteKeyBgp);
        }

        public void Read(JsonObject r)
        {
            // Reset runs before the type check, so a null or non-dictionary input leaves the
            // object at its defaults rather than keeping old values.
            Reset();

            if (r?.IsDictionary != true)
            {
                return;
            }

            Read(r.DictionaryObject);
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);

            JsonObject.WriteByteBson(this, w, true, 0x4);
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {
            // TestId is always written, even when it is zero.
            w[JsonKeyTestId] = new JsonObject(TestId);

            if (Flags != 0x0)
            {
                w[JsonKeyFlags] = new JsonObject((long)Flags);
            }

            var list = new Dictionary<string, JsonObject>();
            // A null Bgp is written as an empty BgpData.
            (Bgp ?? new BgpData()).WriteForBgpPushTestData(list);
            w[JsonKeyBgp] = new JsonObject(list);
        }

        public void Write(IDictionary<byte, JsonObject> w)
        {
            var byteBuilder = new JsonSerializationByteBuilder(w);
            // Unlike the string-keyed Write, the byte form adds the flags entry even when it is
            // zero.
            byteBuilder.AddEntry(ByteKeyTestId, TestId)
                .AddEntry(ByteKeyFlags, (int)Flags)
                .AddEntryJsonByteDictionary(ByteKeyBgp, Bgp);
        }

        public void Write(out JsonObject w)
        {
            var dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);
            w = new JsonObject(dictionary);
        }

        public void Reset()
        {
            // Bgp is cleared in place rather than replaced, so a reference to the payload held
            // elsewhere sees the cleared contents.
            Version = CurrentVersionValue;
            TestId = 0;
            Flags = 0x0;
            Bgp?.Clear();
        }
    }
}
