/*
 * Pairs a BgpDataItem with a UTC timestamp and a per-second event count, and serializes them after
 * the base versioned header as byte-keyed entries. The Item setter, the copy constructor and the
 * timestamp constructor all go through Update, which stores a copy of the given item and ignores
 * null, so the stored item is not the caller's object. Write always emits the item, creating an
 * empty one through the lazy Item getter if needed, while timestamp and count are written only
 * when they differ from their defaults. Randomize fills every field for tests and draws a count
 * only for version 2. The key and the light equality come from the wrapped item alone.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    public class BgpMostRecentTestDataItem : BaseVersionedData, ICloneable
                                           , IEquatable<BgpMostRecentTestDataItem>
                                           , IJsonReaderWriterByteDictionary
                                           , IKey
                                           , IRandomize
    {
        #region Constants

        public const string ClassName = "BgpMostRecentTestDataItem";

        /// <summary>
        /// Read and Write look fields up by these byte values, so each field must keep the same key
        /// on both sides or stored entries land in the wrong field.
        /// </summary>
        private const byte ByteKeyTimestampUtc = 1;
        private const byte ByteKeyItem = 2;// BgpDataItem
        private const byte ByteKeyCountEventsPerMostRecentTimestampSecond = 3;
        #endregion

        #region Private Fields

        private BgpDataItem _item;
        private DateTime _timestampUtc;
        #endregion

        #region Public Properties

        /// <summary>
        /// Read falls back to 0 when key 3 is absent, which is also the value Randomize leaves for
        /// version 1.
        /// </summary>
        public byte CountEventsPerMostRecentTimestampSecond { get; set; }

        public BgpDataItem Item
        {
            get
            {
                // Lazy creation means Item never returns null, even after Read found no key 2 and
                // left the field null.
                if (_item == null)
                {
                    _item = new BgpDataItem();
                }
                return _item;
            }
            set
            {
                // Passing null keeps the current item because Update ignores null; any other value
                // is copied, not stored by reference.
                this.Update(value);
            }
        }

        /// <summary>
        /// Identity comes only from the wrapped item; timestamp and count play no part in the key.
        /// </summary>
        public ValueTuple<int, string> KeyObject { get { return Item.KeyObject; } }
        public DateTime TimestampUtc
        {
            get
            {
                return _timestampUtc;
            }
            set
            {
                _timestampUtc = value;
            }
        }

        #endregion

        #region Static Readonly Fields - IRandomize

        /// <summary>
        /// Version 2 is the one whose Randomize draws a count; a randomized version of 1 keeps the
        /// count at 0.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public const string RandomizeVersionKey = "BgpMostRecentTestDataItem.Version";
        public const string RandomizeCountEventsPerMostRecentTimestampSecondKey = "BgpMostRecentTestDataItem.CountEventsPerMostRecentTimestampSecond";
        public const string RandomizeTimestampUtcKey = "BgpMostRecentTestDataItem.TimestampUtc";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCountEventsPerMostRecentTimestampSecond = new RandomizeParameter(RandomizeCountEventsPerMostRecentTimestampSecondKey, 0, 10);
        private static readonly RandomizeParameter RandomizeTimestampUtc = new RandomizeParameter(RandomizeTimestampUtcKey, 0, 100);
        #endregion

        #region Public and Override Properties

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public override int DictionaryCapacity
        {
            get
            {
                return 7;
            }
        }


        public object Key { get { return KeyObject; } }
        #endregion
        #region Public Constructors - Including Copy Constructors

        public BgpMostRecentTestDataItem()
        {
        }

        public BgpMostRecentTestDataItem(BgpMostRecentTestDataItem copyFrom)
            : base(copyFrom)
        {
            // The source field is read directly rather than through Item, so a source with no item
            // gives a copy with no item, which the getter later fills with an empty one.
            _timestampUtc = copyFrom._timestampUtc;
            CountEventsPerMostRecentTimestampSecond = copyFrom.CountEventsPerMostRecentTimestampSecond;
            Update(copyFrom._item);
        }

        /// <summary>
        /// The count is left at 0 here; a null item leaves the lazy getter to create an empty one.
        /// </summary>
        public BgpMostRecentTestDataItem(DateTime timestampUtc, BgpDataItem item)
        {
            _timestampUtc = timestampUtc;
            Update(item);
        }
        #endregion

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version
                                                                                  ,IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters
                                                        ,CurrentVersionValue, RandomizeVersionKey);
        }
        #region Public Methods

        public object Clone()
        {
            return new BgpMostRecentTestDataItem(this);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The base header is written before the byte-keyed body, and Read consumes them in the
            // same order.
            JsonObject.WriteByteBson(this, writer, true, 4);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadByteBson(this, reader, true);
        }

        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var r = new JsonByteDeserializer(reader);
            _timestampUtc = r.GetDateTime(ByteKeyTimestampUtc, default(DateTime));
            // The deserialized object is stored without a copy; when key 2 is missing the field
            // stays null.
            _item = r.GetObject(ByteKeyItem, (BgpDataItem)null);
            CountEventsPerMostRecentTimestampSecond = r.GetByte(ByteKeyCountEventsPerMostRecentTimestampSecond, (byte)0);
        }

        public void Write(IDictionary<byte, JsonObject> writer)
        {
            var r = new JsonSerializationByteBuilder(writer);

            r.AddEntry(ByteKeyTimestampUtc, _timestampUtc, default(DateTime));
            // Forced so the item entry is present even when it holds default values; using Item
            // rather than the field turns a missing item into an empty one.
            r.AddEntryForce(ByteKeyItem, Item);
            r.AddEntry(ByteKeyCountEventsPerMostRecentTimestampSecond, CountEventsPerMostRecentTimestampSecond, (byte)0);

        }

        /// <summary>
        /// Get Monitor HTML header.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter w = new HtmlWriter();
            w.Table().Tr()
             .Append(GetMonitorHeaderCells(format))
             .TrEnd();
            return w.ToString();
        }

        /// <summary>
        /// Header cells line up with GetMonitorContentCells: timestamp, live flag, item cells, then
        /// count, so a change to one needs the same change to the other.
        /// </summary>
        public string GetMonitorHeaderCells(MonitorFormat format)
        {
            HtmlWriter w = new HtmlWriter();
            w.Th("Timestamp (UTC)")
             .Th("Is<br/>Live?")
             .Append(Item.GetMonitorHeaderCells(format))
             .Th("Count-Events<br/>Most-Recent-Timestamp-Second")
            ;

            return w.ToString();
        }

        /// <summary>
        /// Get Monitor HTML content.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter w = new HtmlWriter();
            // The live flag takes its default false here.
            w.Tr().Append(GetMonitorContentCells(format))
             .TrEnd();
            return w.ToString();
        }

        public string GetMonitorContentCells(MonitorFormat format, bool isLiveRecord = false)
        {
            HtmlWriter w = new HtmlWriter();
            w.Td(TimestampUtc.GetString(DateTimeUtility.Format.DateTimeEntryDisplayV2))
             .Td(isLiveRecord)
             .Append(Item.GetMonitorContentCells(format))
             .Td(CountEventsPerMostRecentTimestampSecond)
            ;

            return w.ToString();
        }

        public bool Equals(BgpMostRecentTestDataItem other)
        {
            // Checks base data, timestamp and item first; the count is compared only when all of
            // those match.
            if (base.Equals(other)
                && _timestampUtc.Equals(other._timestampUtc)
                && this.Item.Equals(other.Item)
                )
            {
                return CountEventsPerMostRecentTimestampSecond.Equals(other.CountEventsPerMostRecentTimestampSecond);
            }
            return false;
        }

        /// <summary>
        /// Compares only the wrapped items' light equality, ignoring timestamp, count and version.
        /// </summary>
        public bool EqualsLight(BgpMostRecentTestDataItem other)
        {
            return Item.EqualsLight(other.Item);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // The count is cleared before the version test so a version 1 result matches what Read
            // yields when key 3 is absent.
            CountEventsPerMostRecentTimestampSecond = 0;
            _timestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampUtc);
            // Stored directly since the randomized object is new and not shared.
            _item = RandomizeUtility.RandomizeObject<BgpDataItem>(parameters);

            if (Version > 1)
            {
                CountEventsPerMostRecentTimestampSecond = RandomizeUtility.RandomByte(parameters, RandomizeCountEventsPerMostRecentTimestampSecond);
            }
        }
        #endregion

        #region Public and Override Methods
        /// <summary>
        /// Copying through the BgpDataItem copy constructor keeps later changes to the caller's
        /// object out of this instance; null leaves the current item in place.
        /// </summary>
        public void Update(BgpDataItem item)
        {
            if (item != null)
            {
                _item = new BgpDataItem(item);
            }
        }
        #endregion

    }
}
