/*
 * Holds a test identifier, a bit-flag set and a BgpData payload, and converts them between a
 * binary stream, a string-keyed JSON dictionary, a byte-keyed dictionary and a JsonObject wrapper.
 * The binary form is the base header followed by the byte-keyed dictionary written as BSON, so
 * binary reads and writes both pass through the byte-keyed methods. The string-keyed read reuses
 * an existing Bgp instance and clears it when the "B" entry is missing, while the byte-keyed read
 * replaces Bgp with what the deserializer returns. IsDataValid accepts only a positive TestId
 * together with at least one BGP item.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.BackEndDataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.MonitorQueryObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataSources;
using MivoRia.Hawk.Common.Interfaces.MonitorQueryObjects;
using System;
using System.Collections.Generic;
using System.IO;

#nullable enable

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    public class BgpPushTestData
        : BaseVersionedData
        , ICloneable
        , IDataValidator
        , IEquatable<BgpPushTestData>
        , IJsonReaderWriter
        , IJsonReaderWriterByteDictionary
        , IRandomize
    {
        /// <summary>
        /// Version is pinned to CurrentVersionValue, Flags is drawn from a range bounded by 0 and
        /// 1, and TestId starts at 1 so randomized data passes the TestId check in IsDataValid.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter(RandomizeFlagsKey, 0, 1);
        private static readonly RandomizeParameter RandomizeTestId = new RandomizeParameter(RandomizeTestIdKey, 1, 1000000);

        public const byte CurrentVersionValue = 2;

        public const string ClassName = "BgpPushTestData";

        public const string RandomizeVersionKey = $"{ClassName}.Version";
        public const string RandomizeFlagsKey = $"{ClassName}.Flags";
        public const string RandomizeTestIdKey = $"{ClassName}.TestId";

        public const string JsonKeyTestId = "T";
        public const string JsonKeyBgp = "B";

        public const string JsonKeyFlags = "F";

        public const byte ByteKeyTestId = 1;
        public const byte ByteKeyBgp = 2;
        public const byte ByteKeyFlags = 3;

        #region Public Properties

        public AvailableBgpPushTestDataFlags Flags { get; set; }

        /// <summary>
        /// True whenever the ForceFullState bit is set, whatever other bits are also present.
        /// </summary>
        public bool IsForceFullState => Flags.HasFlag(AvailableBgpPushTestDataFlags.ForceFullState);

        public long TestId { get; set; }

        public override byte CurrentVersion { get => CurrentVersionValue; }

        public BgpData Bgp { get; set; } = new BgpData();

        #endregion

        #region Construction

        public BgpPushTestData()
        {
        }

        //IClonable is implemented
        public BgpPushTestData(BgpPushTestData copyFrom)
            : base(copyFrom)
        {
            TestId = copyFrom.TestId;
            Flags = copyFrom.Flags;

            // When the source has a null Bgp, the copy keeps the empty BgpData from the property
            // initializer rather than becoming null.
            if (null != copyFrom.Bgp)
                Bgp = new BgpData(copyFrom.Bgp, true);
        }

        #endregion

        #region Static Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter>? parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region Core Methods

        public object Clone() => new BgpPushTestData(this);

        public bool Equals(BgpPushTestData other)
        {
            // Version is not part of the comparison, so two objects that differ only in Version
            // are equal.
            return
            TestId.Equals(other.TestId)
            && Flags.Equals(other.Flags)
            && ObjectUtility.Equals(Bgp, other.Bgp)
            ;
        }

        #endregion

        #region IMonitor

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer.TableKeyValueRecord("Test-ID", TestId);
            writer.TableKeyValueRecord("Flags", EnumerationUtility.GetBitFlagsString<AvailableBgpPushTestDataFlags>((long)Flags, false, true));

            // The BGP row is omitted entirely when Bgp is null.
            if (null != Bgp)
                writer.TableKeyValueRecord("BGP", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, Bgp));

            return writer.ToString();
        }

        #endregion

        #region IDataValidator

        /// <summary>
        /// A null Bgp counts as zero items, so TestId 5 with a null Bgp gives false.
        /// </summary>
        public bool IsDataValid()
        {
            return
            (0 < TestId)
            && (0 < (Bgp?.CountItems ?? 0))
            ;
        }

        #endregion

        #region IRandomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = parameters.RandomByte(RandomizeVersion);
            TestId = parameters.RandomInt(RandomizeTestId);

            Bgp = parameters.RandomizeObject<BgpData>();

            // Flags is cleared first so that version 1 data never carries flags; only versions
            // above 1 draw a flag value.
            Flags = 0;
            if (Version > 1)
                Flags = (AvailableBgpPushTestDataFlags)parameters.RandomInt(RandomizeFlags);
        }

        #endregion

        #region IData

        public override void Read(BinaryReader r)
        {
            base.Read(r);

            // The base header must be read before the byte-keyed block, matching the order used by
            // Write(BinaryWriter).
            JsonObject.ReadByteBson(this, r, true);
        }

        public override void Read(IDictionary<string, JsonObject> r)
        {
            TestId = r.TryGetValue(JsonKeyTestId, out var jsonObject) ? jsonObject.IntegerObject : 0L;
            // A missing "F" key yields 0, which matches Write omitting Flags when it is zero.
            Flags = (AvailableBgpPushTestDataFlags)(int)(r.TryGetValue(JsonKeyFlags, out jsonObject) ? jsonObject.IntegerObject : 0L);

            // bgpCreated tells ReadForBgpPushTestData whether it is filling an instance that
            // already existed before this call.
            var bgpCreated = null == Bgp;
            if (bgpCreated)
                Bgp = new BgpData();
            if (r.TryGetValue(JsonKeyBgp, out jsonObject) && jsonObject.IsDictionary)
                Bgp.ReadForBgpPushTestData(jsonObject.DictionaryObject, !bgpCreated);
            else if (!bgpCreated)
                Bgp.Clear();
        }

        public void Read(IDictionary<byte, JsonObject> r)
        {
            var jsonDeserializer = new JsonByteDeserializer(r);

            TestId = jsonDeserializer.GetLong(ByteKeyTestId, 0);
            Flags = (AvailableBgpPushTestDataFlags)jsonDeserializer.GetInt(ByteKeyFlags);

            // Bgp is replaced here instead of being filled in place as the string-keyed read does.
            Bgp = jsonDeserializer.GetObject<BgpData>(ByteKeyBgp);
        }

        public void Read(JsonObject r)
        {
            // Reset runs before the check, so null or non-dictionary input leaves the object reset
            // to the current version with TestId 0 and no flags.
            Reset();
            if (!(r?.IsDictionary ?? false))
                return;

            Read(r.DictionaryObject);
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);

            JsonObject.WriteByteBson(this, w, true, 0x04);
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {
            w[JsonKeyTestId] = new JsonObject(TestId);
            // Zero flags are left out of the output; Read restores them as 0.
            if (0 != Flags)
                w[JsonKeyFlags] = new JsonObject((long)Flags);

            var bgpDictionary = new Dictionary<string, JsonObject>();
            // A null Bgp is written as an empty BgpData, and the "B" key is written even when it
            // holds no items.
            (Bgp ?? new BgpData()).WriteForBgpPushTestData(bgpDictionary);
            w[JsonKeyBgp] = new JsonObject(bgpDictionary);
        }

        public void Write(IDictionary<byte, JsonObject> w)
        {
            var jsonSerializationBuilderBuilder = new JsonSerializationByteBuilder(w);

            jsonSerializationBuilderBuilder
                .AddEntry(ByteKeyTestId   , TestId)
                .AddEntry(ByteKeyFlags   , (int)Flags)
                .AddEntryJsonByteDictionary(ByteKeyBgp    ,   Bgp);
        }

        public void Write(out JsonObject w)
        {
            var dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);
            w = new JsonObject(dictionary);
        }

        public void Reset()
        {
            Version = CurrentVersionValue;

            TestId = 0L;
            Flags = 0;

            // Bgp is emptied in place; a null Bgp stays null.
            Bgp?.Clear();
        }

        #endregion
    }
}
