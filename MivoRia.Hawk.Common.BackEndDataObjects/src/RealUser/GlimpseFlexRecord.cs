/*
 * Holds one flexible glimpse record (user and transaction ids, timestamps, optional machine and
 * application strings, an event id with tag ids per object type, geo-IP data and a list of
 * GlimpseFlexData items) and moves it between a versioned binary layout, a compact JSON dictionary
 * and random test data. Binary Write and the ReadStartOfRecord plus ReadEndOfRecord pair must
 * mirror each other field for field, each optional block gated by the record's Version from 1 to
 * 8. The single _bitFlags byte is shared state: its Has bits decide which strings are stored and
 * read back, its IsDirty and IsUpdate bits encode the record action, and its stream offset is
 * remembered so UpdateBitFlags can rewrite it in place. Flex items hold a back-reference to their
 * record, which AssignFlexDataParentRecord restores after bulk loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Net;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
   [Serializable, DataContract]
   public class GlimpseFlexRecord : BaseVersionedData, ICloneable, IComparable<GlimpseFlexRecord>, IEquatable<GlimpseFlexRecord>, IGlimpseRecord, IRandomize
   {
      #region Parameters

      /// <summary>
      /// Highest binary layout version. Write, ReadEndOfRecord and Randomize branch on the record's
      /// Version against thresholds 1 through 7, so a new stored field needs a new value here and
      /// matching gates in all three places.
      /// </summary>
      public const byte CurrentVersionValue = 8;

      // Json parameters
      public const string ParameterApplicationName = "a";
      public const string ParameterApplicationVersion = "v";
      public const string ParameterGlimpseEventDurationStatus = "y";
      public const string ParameterGlimpseEventId = "e";
      public const string ParameterJsonData = "d";
      public const string ParameterInternalTags = "g";
      public const string ParameterInternalIp = "iip";
      public const string ParameterMachineName = "m";
      public const string ParameterRecordAction = "r";
      public const string ParameterSonarLocationId = "sl";
      public const string ParameterTimestampOverride = "t";
      public const string ParameterTransactionId = "x";
      /// <summary>
      /// The upload id key is only read, as a fallback for the transaction id, and is never
      /// written. It shares its letter with the product tag abbreviation below, but that one only
      /// appears inside the nested internal tags object.
      /// </summary>
      public const string ParameterUploadId = "p";
      public const string ParameterUserId = "u";

      /// <summary>
      /// Keys inside the internal tags object; File objects use "f". Object types other than
      /// Product, File and Test have no abbreviation and are dropped when JSON is written or read.
      /// </summary>
      public const string ParameterInternalTagTypeProduct = "p";
      public const string ParameterInternalTagTypeFolder = "f";
      public const string ParameterInternalTagTypeTest = "t";

      public const string ClassName = "GlimpseFlexRecord";

      // Randomize parameters

      private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("GlimpseFlexRecord.Version", CurrentVersionValue);

      /// <summary>
      /// Same text as the key given to RandomizeVersion above; it is passed to
      /// RandomizeUtility.GetVersionParameters together with CurrentVersionValue.
      /// </summary>
      public const string RandomizeVersionKey = "GlimpseFlexRecord.Version";
      public const string RandomizeApplicationNameKey = "GlimpseFlexRecord.ApplicationName";
      public const string RandomizeApplicationVersionKey = "GlimpseFlexRecord.ApplicationVersion";
      public const string RandomizeBitFlagsKey = "GlimpseFlexRecord.BitFlags";
      public const string RandomizeCountFlexDataKey = "GlimpseFlexRecord.CountFlexData";
      public const string RandomizeCountInternalTagIdsKey = "GlimpseFlexRecord.CountInternalTagIds";
      public const string RandomizeCountInternalTagTypesKey = "GlimpseFlexRecord.CountInternalTagTypes";
      public const string RandomizeGlimpseEventDurationStatusKey = "GlimpseFlexRecord.GlimpseEventDurationStatus";
      public const string RandomizeGlimpseEventIdKey = "GlimpseFlexRecord.GlimpseEventId";
      public const string RandomizeHasGeoIPDataKey = "GlimpseFlexRecord.HasGeoIPData";
      public const string RandomizeHasGlimpseEventKey = "GlimpseFlexRecord.HasGlimpseEvent";
      public const string RandomizeHasGlimpseEventDurationStatusKey = "GlimpseFlexRecord.HasGlimpseEventDurationStatus";
      public const string RandomizeHasTimestampKey = "GlimpseFlexRecord.HasTimestamp";
      public const string RandomizeHasTimestampOverrideKey = "GlimpseFlexRecord.HasTimestampOverride";
      public const string RandomizeHasUserIPAddressKey = "GlimpseFlexRecord.HasUserIPAddress";
      public const string RandomizeInternalTagIdKey = "GlimpseFlexRecord.InternalId";
      public const string RandomizeInternalTagTypeKey = "GlimpseFlexRecord.InternalTagType";
      public const string RandomizeMachineNameKey = "GlimpseFlexRecord.MachineName";
      public const string RandomizeRecordActionKey = "GlimpseFlexRecord.RecordAction";
      public const string RandomizeSampleRateKey = "GlimpseFlexRecord.SampleRate";
      public const string RandomizeSonarLocationIdKey = "GlimpseFlexRecord.SonarLocation";
      public const string RandomizeTimestampKey = "GlimpseFlexRecord.Timestamp";
      public const string RandomizeTimestampOverrideKey = "GlimpseFlexRecord.TimestampOverride";
      public const string RandomizeTransactionIdKey = "GlimpseFlexRecord.TransactionId";
      public const string RandomizeUserIdKey = "GlimpseFlexRecord.UserId";
      public const string RandomizeUserIPAddressKey = "GlimpseFlexRecord.UserIPAddress";

      private static readonly RandomizeParameter RandomizeApplicationName = new EnglishStringRandomizeParameter(RandomizeApplicationNameKey, 8, 16);
      private static readonly RandomizeParameter RandomizeApplicationVersion = new EnglishStringRandomizeParameter(RandomizeApplicationVersionKey, 8, 16);
      /// <summary>
      /// The listed values only combine name bits: 2 is HasMachineName, 12 is HasApplicationName
      /// plus HasApplicationVersion, 14 is all three. None include IsDirty (0x01) or IsUpdate
      /// (0x10).
      /// </summary>
      private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter(RandomizeBitFlagsKey, // Skip Deleted ...
                                                                                            0, 0, 0, 0, 0, 0, 2, 2, 12, 12, 14, 14);
      private static readonly RandomizeParameter RandomizeCountFlexData = new RandomizeParameter(RandomizeCountFlexDataKey, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 2, 3, 4, 5);
      private static readonly RandomizeParameter RandomizeCountInternalTagIds = new RandomizeParameter(RandomizeCountInternalTagIdsKey, 1, 1, 1, 2, 3);
      private static readonly RandomizeParameter RandomizeCountInternalTagTypes = new RandomizeParameter(RandomizeCountInternalTagTypesKey, 0, 0, 0, 1, 2, 3);      
      private static readonly RandomizeParameter RandomizeGlimpseEventDurationStatus = new RandomizeParameter(RandomizeGlimpseEventDurationStatusKey, 0L, 6L);
      private static readonly RandomizeParameter RandomizeGlimpseEventId = new RandomizeParameter(RandomizeGlimpseEventIdKey, 1L, 10);
      private static readonly RandomizeParameter RandomizeHasGeoIPData = new BooleanRandomizeParameter(RandomizeHasGeoIPDataKey);
      private static readonly RandomizeParameter RandomizeHasGlimpseEventDurationStatus = new BooleanRandomizeParameter(RandomizeHasGlimpseEventDurationStatusKey);
      private static readonly RandomizeParameter RandomizeHasGlimpseEvent = new BooleanRandomizeParameter(RandomizeHasGlimpseEventKey);
      private static readonly RandomizeParameter RandomizeHasTimestamp = new BooleanRandomizeParameter(RandomizeHasTimestampKey);
      private static readonly RandomizeParameter RandomizeHasTimestampOverride = new BooleanRandomizeParameter(RandomizeHasTimestampOverrideKey);
      private static readonly RandomizeParameter RandomizeHasUserIPAddress = new BooleanRandomizeParameter(RandomizeHasUserIPAddressKey);
      private static readonly RandomizeParameter RandomizeInternalTagId = new RandomizeParameter(RandomizeInternalTagIdKey, 10000L, 100000L);
      /// <summary>
      /// Limited to the three object types that have tag abbreviations; Randomize still skips any
      /// other value it gets.
      /// </summary>
      private static readonly RandomizeParameter RandomizeInternalTagType = new RandomizeParameter(RandomizeInternalTagTypeKey, (long)AvailableObjectType.Product, (long)AvailableObjectType.File, (long)AvailableObjectType.Test);
      private static readonly RandomizeParameter RandomizeMachineName = new EnglishStringRandomizeParameter(RandomizeMachineNameKey, 8, 16);
      private static readonly RandomizeParameter RandomizeRecordAction = new RandomizeParameter(RandomizeRecordActionKey, (long)RecordAction.Insert);
      /// <summary>
      /// Randomize draws an integer with this parameter and divides it by 10000, so 2500 gives a
      /// sample rate of 0.25 and 10000 gives 1.
      /// </summary>
      private static readonly RandomizeParameter RandomizeSampleRate = new RandomizeParameter(RandomizeSampleRateKey, 1L, 10000L);
      private static readonly RandomizeParameter RandomizeSonarLocationId = new RandomizeParameter(RandomizeSonarLocationIdKey, 1L, 1000);
      private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter(RandomizeTimestampKey, 1L, 50L);
      private static readonly RandomizeParameter RandomizeTimestampOverride = new RandomizeParameter(RandomizeTimestampOverrideKey, 1L, 100L);
      private static readonly RandomizeParameter RandomizeTransactionId = new RandomizeParameter(RandomizeTransactionIdKey, 10000L, 9999999L);
      private static readonly RandomizeParameter RandomizeUserId = new RandomizeParameter(RandomizeUserIdKey, 1000000L, 9999999L);
      private static readonly RandomizeParameter RandomizeUserIPAddress = new RandomizeParameter(RandomizeUserIPAddressKey, 1L, 255L);

      #endregion

      #region Types, Nested, Embedded

      /// <summary>
      /// Not stored in a field of its own: the Action property maps it onto the IsDirty and
      /// IsUpdate bits of _bitFlags. JSON key "r" can set it, and no writer emits that key.
      /// </summary>
      public enum RecordAction : int
      {
         Insert = 0,
         Update = 1,
         Deactivate = 2
      }

      /// <summary>
      /// Bits of the one _bitFlags byte; the highest value is 0x10, so every combination fits the
      /// single byte written raw to binary records.
      /// </summary>
      [Flags]
      public enum Flags
      {
         None = 0,

         IsDirty = 0x01,

         HasMachineName = 0x02,
         HasApplicationName = 0x04,
         HasApplicationVersion = 0x08,

         /// <summary>
         /// Mask 0x0E. GetFlag returns true when any of the three bits is set, and SetFlag with
         /// this value sets or clears all three at once.
         /// </summary>
         HasApplicationNameVersionOrMachineName = HasMachineName | HasApplicationName | HasApplicationVersion,

         IsUpdate = 0x10
      }

      #endregion

      #region Control Constants

      /// <summary>
      /// Zero marks no sonar location and an event name that could not be resolved from JSON. A
      /// zero sonar location is left out of JSON and monitor output.
      /// </summary>
      public const int NotFoundId = 0;
      public const int UnknownGlimpseEventId = 0;

      /// <summary>
      /// Initial capacity of the top-level dictionary built by Write(out JsonObject).
      /// </summary>
      private const int JsonDictionaryInitialSize = 11;
      /// <summary>
      /// Cap on tag ids per object type: the JSON reader and writer keep only the first 32,
      /// SetGlimpseEventInternalTagIds rejects longer arrays, and Randomize caps its draws at 32.
      /// </summary>
      private const byte MaxTagIdsPerObjectType = 32;

      #endregion      

      #region Fields

      private AvailableGlimpseEventDurationStatus _glimpseEventDurationStatus;

      /// <summary>
      /// Holds the Has name bits, IsDirty and IsUpdate; its byte offset in a binary stream is
      /// tracked by StreamPositionBitFlags.
      /// </summary>
      private byte _bitFlags;

      private DateTime _timestampUtc;
      /// <summary>
      /// When set, replaces _timestampUtc as the event time, in the record key and in JSON output.
      /// </summary>
      private DateTime? _timestampOverrideUtc;

      /// <summary>
      /// Tag ids per object type, or null when there are none. The binary and JSON readers, the
      /// copy constructor and Randomize only store non-empty arrays.
      /// </summary>
      private Dictionary<AvailableObjectType, int[]> _dictionaryInternalTags;
      private float _sampleRate;

      private GlimpseGeographyIpRangeFlyweight _geographyIpRangeData;
      private int? _glimpseEventId;
      private IPAddress _userIPAddress;

      /// <summary>
      /// Created by the constructors; the ListFlexData setter empties it instead of storing null,
      /// so Count can be read without a null check.
      /// </summary>
      private List<GlimpseFlexData> _listFlexData;

      private long _userId;
      private string _applicationName;
      private string _applicationVersion;
      private string _machineName;

      private long _transactionId;

      private int _sonarLocationId;

      /// <summary>
      /// True after a JSON read and false after a binary read; Equals uses it to skip fields that
      /// JSON does not carry.
      /// </summary>
      private bool _readFromJson;

      /// <summary>
      /// Cached reciprocal of _sampleRate; null means not yet computed.
      /// </summary>
      private float? _sampleRateFactor;      
      /// <summary>
      /// Cached JSON text of the internal tags, used as a dimension key. Set to null by the
      /// DictionaryInternalTags setter, Clear and ReadStartOfRecord so it is rebuilt on next use.
      /// </summary>
      private string _glimpseEventInternalTagsString;
      #endregion

      #region Properties - Public       

      [DataMember]
      public string ApplicationName
      {
         get { return _applicationName; }
         set
         {
            // SetMember trims whitespace under a length argument of 64. The Has bit then follows
            // the stored result, so binary and JSON output carry the name only when it is
            // non-empty.
            ConfigParameter.SetMember(ref _applicationName, value, 64, RandomizeApplicationNameKey, ConfigParameter.SetMemberOptions.TrimWhitespace);
            HasApplicationName = !String.IsNullOrEmpty(_applicationName);
         }
      }

      [DataMember]
      public string ApplicationVersion
      {
         get { return _applicationVersion; }
         set
         {
            // Same pattern as ApplicationName, with a length argument of 32; the Has bit decides
            // whether the version is serialized.
            ConfigParameter.SetMember(ref _applicationVersion, value, 32, RandomizeApplicationVersionKey, ConfigParameter.SetMemberOptions.TrimWhitespace);
            HasApplicationVersion = !String.IsNullOrEmpty(_applicationVersion);
         }
      }

      [DataMember]
      public byte BitFlags
      {
         get { return _bitFlags; }
         set { _bitFlags = value; }
      }

      public int CountFlexData
      { get { return _listFlexData.Count; } }

      /// <summary>
      /// Cast to byte because binary records store the type count in one byte; a null dictionary
      /// counts as 0.
      /// </summary>
      public byte CountInternalTagTypes
      { get { return (byte)(_dictionaryInternalTags?.Count ?? 0); } }

      [DataMember]
      public Dictionary<AvailableObjectType, int[]> DictionaryInternalTags
      {
         get { return _dictionaryInternalTags; }
         set
         {
            _dictionaryInternalTags = value;
            // Drops the cached tag text so GlimpseEventInternalTagsJsonString is rebuilt from the
            // new dictionary.
            _glimpseEventInternalTagsString = null;
         }
      }

      [DataMember]
      [SuppressMessage("Microsoft.Naming", "CA1709")]
      public GlimpseGeographyIpRangeFlyweight GeographyIpRangeData
      {
         get { return _geographyIpRangeData; }
         set { _geographyIpRangeData = value; }
      }

      public bool HasInternalTags
      { get { return 0 < CountInternalTagTypes; } }

      [DataMember]
      public AvailableGlimpseEventDurationStatus GlimpseEventDurationStatus
      {
         get { return _glimpseEventDurationStatus; }
         set
         {
            // Values the enum does not define, for example from JSON or random data, fall back to
            // NoGlimpseEvent instead of being stored.
            if (Enum.IsDefined(typeof(AvailableGlimpseEventDurationStatus), value))
            {
               _glimpseEventDurationStatus = value;
            }
            else
            {
               _glimpseEventDurationStatus = AvailableGlimpseEventDurationStatus.NoGlimpseEvent;
            }
         }
      }

      [DataMember]
      public int? GlimpseEventId
      {
         get { return _glimpseEventId; }
         set { _glimpseEventId = value; }
      }

      public string GlimpseEventInternalTagsJsonString
      {
         get
         {
            // Built on first read and cached. It stays null while there are no tags, so the check
            // repeats on each call until tags exist.
            if (_glimpseEventInternalTagsString == null && HasInternalTags)
            {
               _glimpseEventInternalTagsString = GetGlimpseEventSyntheticTagsJsonString(_dictionaryInternalTags);
            }

            return _glimpseEventInternalTagsString;
         }
      }

      [IgnoreDataMember]
      public bool HasApplicationName
      {
         get { return GetFlag(Flags.HasApplicationName); }
         set { SetFlag(Flags.HasApplicationName, value); }
      }

      public bool HasApplicationNameVersionOrMachineName
      { get { return GetFlag(Flags.HasApplicationNameVersionOrMachineName); } }

      [IgnoreDataMember]
      public bool HasApplicationVersion
      {
         get { return GetFlag(Flags.HasApplicationVersion); }
         set { SetFlag(Flags.HasApplicationVersion, value); }
      }

      public bool HasFlexData
      { get { return 0 < _listFlexData.Count; } }

      [IgnoreDataMember]
      public bool HasMachineName
      {
         get { return GetFlag(Flags.HasMachineName); }
         set { SetFlag(Flags.HasMachineName, value); }
      }

      [IgnoreDataMember]
      public bool IsDirty
      {
         get { return GetFlag(Flags.IsDirty); }
         set { SetFlag(Flags.IsDirty, value); }
      }

      [IgnoreDataMember]
      public bool IsUpdate
      {
         get { return GetFlag(Flags.IsUpdate); }
         set { SetFlag(Flags.IsUpdate, value); }
      }

      public string KeyRecordString
      {
         // Identity behind Key: user 42 with transaction 7 gives "42|7|" followed by the
         // DateTimeUtility text of the override timestamp if set, otherwise of the base timestamp.
         get { return GetKeyRecordString(_userId, _transactionId, TimestampUtcToUse); }
      }

      public (long userId, long transactionId, long timestampUtcTicks) KeyRecordTuple
      {
         // Same three parts as KeyRecordString, unformatted, with the chosen timestamp as ticks.
         get { return (_userId, _transactionId, TimestampUtcToUse.Ticks); }
      }

      [DataMember]
      public List<GlimpseFlexData> ListFlexData
      {
         get { return _listFlexData; }
         set
         {
            // A null assignment empties the current list and keeps the instance. A non-null list
            // is adopted without setting each item's FlexRecord; AssignFlexDataParentRecord does
            // that when the back-reference is needed.
            if (value == null)
            {
               _listFlexData.Clear();
            }
            else
            {
               _listFlexData = value;
            }
         }
      }

      [DataMember]
      public string MachineName
      {
         get { return _machineName; }
         set
         {
            // Same pattern as ApplicationName, with a length argument of 32; the Has bit controls
            // serialization.
            ConfigParameter.SetMember(ref _machineName, value, 32, RandomizeMachineNameKey, ConfigParameter.SetMemberOptions.TrimWhitespace);
            HasMachineName = !String.IsNullOrEmpty(_machineName);
         }
      }

      [IgnoreDataMember]
      public RecordAction Action
      {
         get
         {
            // IsDirty wins over IsUpdate: bits 0x11 read as Deactivate, 0x10 as Update, and
            // neither bit as Insert.
            return IsDirty ? RecordAction.Deactivate
                 : IsUpdate ? RecordAction.Update
                 : RecordAction.Insert;
         }
         set
         {
            // Dirty = true and Update = true is undefined state
            switch (value)
            {
               // Each case writes both bits, so the setter never leaves them both set. Any other
               // value, including out-of-range numbers cast from JSON, becomes Insert.
               case RecordAction.Deactivate:
                  IsDirty = true;
                  IsUpdate = false;
                  break;

               case RecordAction.Update:
                  IsDirty = false;
                  IsUpdate = true;
                  break;

               default:
                  IsDirty = false;
                  IsUpdate = false;
                  break;
            }
         }
      }

      [DataMember]
      public float SampleRate
      {
         get { return _sampleRate; }
         // Clamped to the range 0.0001 to 1, so 0 becomes 0.0001 and 5 becomes 1.
         set { _sampleRate = Math.Min(1F, Math.Max(0.0001F, value)); }
      }

      [DataMember]
      public int SonarLocationId
      {
         get { return _sonarLocationId; }
         set { _sonarLocationId = value; }
      }

      public float SampleRateFactor
      {
         get
         {
            // A sample rate of 0.25 gives 4. A non-positive rate, such as the 0 left by the
            // default constructor, gives 1 so the factor is never infinite. The value is kept
            // until Clear or ReadStartOfRecord resets it.
            if(_sampleRateFactor == null)
            { _sampleRateFactor = 0F < _sampleRate ? 1F / _sampleRate : 1F; }

            return _sampleRateFactor.Value;
         }
      }

      /// <summary>
      /// Byte offset of _bitFlags in the last stream this record was written to or read from, or -1
      /// when that stream cannot seek.
      /// </summary>
      public long StreamPositionBitFlags
      { get; private set; }

      /// <summary>
      /// Same value as TimestampUtcToUse: the override when present, otherwise the base timestamp.
      /// </summary>
      public DateTime TimestampEventUtc
      { get { return _timestampOverrideUtc ?? _timestampUtc; } }

      public string TimestampEventUtcString
      { get { return DateTimeUtility.GetString(TimestampEventUtc); } }

      [DataMember]
      public DateTime TimestampUtc
      {
         get { return _timestampUtc; }
         set { _timestampUtc = value; }
      }

      [DataMember]
      public DateTime? TimestampOverrideUtc
      {
         get { return _timestampOverrideUtc; }
         set { _timestampOverrideUtc = value; }
      }

      public DateTime TimestampUtcToUse
      {
         get { return _timestampOverrideUtc ?? _timestampUtc; }
      }

      [DataMember]
      public long TransactionId
      {
         get { return _transactionId; }
         set { _transactionId = value; }
      }

      [DataMember]
      public long UserId
      {
         get { return _userId; }
         set { _userId = value; }
      }

      [DataMember]
      public IPAddress UserIPAddress
      {
         get { return _userIPAddress; }
         set { _userIPAddress = value; }
      }

      [DataMember]
      public byte[] UserIPAddressBytes
      {
         // Derived from UserIPAddress each time; null when there is no address.
         get { return UserIPAddress?.GetAddressBytes(); }
         set { }
      }
      #endregion

      #region Properties - Overrides

      public override byte CurrentVersion
      {
         // Reports CurrentVersionValue to the base class; Write and Read branch on the Version
         // property instead.
         get { return CurrentVersionValue; }
      }

      #endregion

      #region IGlimpseData Implementation

      public bool HasInvalidInput
      { get; set; }

      public string InvalidDataLabel
      { get; set; }

      #endregion

      #region IGlimpseRecord Implementation

      public bool IsNewPageView
      { get { return true; } }

      /// <summary>
      /// For various filtering, etc.
      /// </summary>
      public object Key
      {
         get { return KeyRecordString; }
      }

      /// <summary>
      /// Used in monitor returns
      /// </summary>
      public string LabelPrefix
      {
         get { return "flex"; }
      }

      public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
      {
         get
         {
            // Builds a new list on each call: the fixed record dimensions, then those of the geo
            // data. An empty flyweight stands in when no geo data is attached, so the call works
            // without it.
            List<AvailableLightCustomReportNonDateKey> listDimensions = new List<AvailableLightCustomReportNonDateKey>();

            listDimensions.Add(AvailableLightCustomReportNonDateKey.Ip);
            listDimensions.Add(AvailableLightCustomReportNonDateKey.SonarIdTag);
            listDimensions.Add(AvailableLightCustomReportNonDateKey.SonarIdTagUltimateParent);
            listDimensions.Add(AvailableLightCustomReportNonDateKey.GlimpseEvent);
            listDimensions.Add(AvailableLightCustomReportNonDateKey.GlimpseEventDurationStatus);
            listDimensions.Add(AvailableLightCustomReportNonDateKey.GlimpseEventInternalTags); 
            listDimensions.Add(AvailableLightCustomReportNonDateKey.Timestamp);            
            listDimensions.Add(AvailableLightCustomReportNonDateKey.GeoRegion);
            listDimensions.Add(AvailableLightCustomReportNonDateKey.FlexMachineName);
            listDimensions.Add(AvailableLightCustomReportNonDateKey.FlexApplicationName);
            listDimensions.Add(AvailableLightCustomReportNonDateKey.FlexApplicationVersion);
            listDimensions.Add(AvailableLightCustomReportNonDateKey.SonarLocation);
            listDimensions.Add(AvailableLightCustomReportNonDateKey.OrgIsp);
            listDimensions.Add(AvailableLightCustomReportNonDateKey.InternalTransactionId);
            listDimensions.Add(AvailableLightCustomReportNonDateKey.InternalUserId);

            listDimensions.AddRange((_geographyIpRangeData ?? new GlimpseGeographyIpRangeFlyweight()).RegisteredDimensions);

            return listDimensions;
         }
      }
      #endregion

      #region Constructors

      public GlimpseFlexRecord()
      {
         // Only the flex list is created. Every other field keeps its default, including a sample
         // rate of 0 rather than the 1 that Clear sets.
         _listFlexData = new List<GlimpseFlexData>();
      }

      /// <summary>
      /// With cloneLight the new list shares the source's GlimpseFlexData items, whose FlexRecord
      /// still points at the source. A full clone copies each item and points it at this record.
      /// Cached values, the JSON-origin flag and the invalid-input properties are not copied and
      /// start empty.
      /// </summary>
      public GlimpseFlexRecord(GlimpseFlexRecord copyFrom, bool cloneLight = false)
         : base(copyFrom)
      {
         _applicationName = copyFrom._applicationName;
         _applicationVersion = copyFrom._applicationVersion;
         _bitFlags = copyFrom._bitFlags;
         _glimpseEventId = copyFrom._glimpseEventId;
         _glimpseEventDurationStatus = copyFrom._glimpseEventDurationStatus;
         _machineName = copyFrom._machineName;
         _sampleRate = copyFrom._sampleRate;
         _sonarLocationId = copyFrom._sonarLocationId;
         _timestampUtc = copyFrom._timestampUtc;
         _timestampOverrideUtc = copyFrom._timestampOverrideUtc;
         _transactionId = copyFrom._transactionId;
         _userId = copyFrom._userId;

         int count = copyFrom.CountFlexData;
         if (!cloneLight)
         {
            // Capacity is at least 1; each copied item is re-parented to this record.
            _listFlexData = new List<GlimpseFlexData>(Math.Max(1, count));

            for (int i = 0; i < count; i++)
            {
               _listFlexData.Add(new GlimpseFlexData(copyFrom._listFlexData[i]) { FlexRecord = this });
            }
         }
         else
         {
            _listFlexData = new List<GlimpseFlexData>(copyFrom._listFlexData);
         }

         // Clone GeographyIpRange
         if (copyFrom._geographyIpRangeData != null)
         {
            // Geo data gets its own copy rather than sharing the source instance.
            _geographyIpRangeData = new GlimpseGeographyIpRangeFlyweight(copyFrom._geographyIpRangeData);
         }

         // Clone IP-Address
         if (copyFrom._userIPAddress != null)
         {
            // A new IPAddress built from the address bytes, so the copy holds its own instance.
            _userIPAddress = new IPAddress(copyFrom._userIPAddress.GetAddressBytes());
         }

         // Clone the Internal Tags dictionary
         count = copyFrom.CountInternalTagTypes;
         // Deep copy of the tag arrays. Types whose array is null or empty are dropped, so the
         // copy can hold fewer types than the source.
         if (0 < count)
         {
            _dictionaryInternalTags = new Dictionary<AvailableObjectType, int[]>(1 + 2 * count);

            int[] arrayIds;
            int tagCount;
            foreach (KeyValuePair<AvailableObjectType, int[]> kv in copyFrom._dictionaryInternalTags)
            {
               arrayIds = kv.Value;
               tagCount = arrayIds?.Length ?? 0;
               if (0 < tagCount)
               {
                  int[] arrayTagIds = new int[tagCount];
                  Array.Copy(arrayIds, arrayTagIds, tagCount);
                  _dictionaryInternalTags[kv.Key] = arrayTagIds;
               }
            }
         }
      }
      #endregion

      #region Methods - Public - Static

      /// <summary>
      /// Delegates to RandomizeUtility with this class's current version and its version key.
      /// </summary>
      public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
      { return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey); }

      public static object GetKeyRecord(long userId, long transactionId, DateTime timestampUtc)
      {
         // Boxes a value tuple of the three key parts; unlike KeyRecordTuple it keeps the DateTime
         // itself rather than its ticks.
         return (userId, transactionId, timestampUtc);
      }

      public static string GetKeyRecordString(long userId, long transactionId, DateTime timestampUtc)
      {
         // Invariant culture keeps the numeric parts the same on every locale: (42, 7, t) gives
         // "42|7|" plus DateTimeUtility's text for t.
         return String.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}", userId, transactionId, DateTimeUtility.GetString(timestampUtc));
      }

      public static string GetGlimpseEventSyntheticTagsJsonString(Dictionary<AvailableObjectType, int[]> dictionaryInternalTags)
      {
         // Returns null for a null or empty dictionary, and types without an abbreviation are
         // skipped. Unlike the record's JSON writer it keeps every id, so Product 3, 4 and File 9
         // give an object with "p" holding 3 and 4 and "f" holding 9.
         int count = dictionaryInternalTags?.Count ?? 0;
         if (count == 0)
         { return null; }

         Dictionary<string, JsonObject> dictionaryJson = new Dictionary<string, JsonObject>(1 + 2 * count);
         JsonObject joTags = new JsonObject(dictionaryJson);
         string typeAbbr;

         foreach (KeyValuePair<AvailableObjectType, int[]> kv in dictionaryInternalTags)
         {
            typeAbbr = null;

            switch (kv.Key)
            {
               case AvailableObjectType.Product: typeAbbr = ParameterInternalTagTypeProduct; break;
               case AvailableObjectType.File: typeAbbr = ParameterInternalTagTypeFolder; break;
               case AvailableObjectType.Test: typeAbbr = ParameterInternalTagTypeTest; break;
            }

            if (typeAbbr != null)
            {
               dictionaryJson[typeAbbr] = JsonObject.ConvertArrayToJsonObject(kv.Value);
            }
         }

         return joTags.ToString();
      }

      #endregion

      #region Methods - Public

      /// <summary>
      /// Start new instance
      /// No further initialization needed
      /// </summary>      
      public object Clone()
      {
         // Full deep clone through the copy constructor with cloneLight false, so the flex items
         // belong to the new record.
         return new GlimpseFlexRecord(this);
      }

      /// <summary>
      /// Natural comparison is based on user and time for identification
      /// </summary>
      /// <param name="other"></param>
      /// <returns></returns>
      public int CompareTo(GlimpseFlexRecord other)
      {
         // Orders by user id, then base timestamp, then override, with a missing override sorting
         // as DateTime.MinValue and so before any set override. Transaction id is not compared, so
         // records differing only there compare as 0.
         int result = _userId.CompareTo(other._userId);
         if (result == 0)
         {
            result = _timestampUtc.CompareTo(other._timestampUtc);
            if (result == 0)
            {
               result = (_timestampOverrideUtc ?? DateTime.MinValue).CompareTo(other._timestampOverrideUtc ?? DateTime.MinValue);
            }
         }
         return result;
      }

      /// <summary>
      /// Field order here must match ReadStartOfRecord followed by ReadEndOfRecord exactly, with
      /// every optional block gated by the same Version thresholds on both sides.
      /// </summary>
      public override void Write(BinaryWriter writer)
      {
         Stream baseStream = writer.BaseStream;

         base.Write(writer);

         // Specialized information

         byte version = Version;
         // Versions 5 and up store both ids with the counter encoding. Older versions store the
         // user id as 8 bytes and the transaction id as 2, so only its low 16 bits survive: 70000
         // reads back as 4464.
         if (4 < version)
         {
            BinaryFileUtility.WriteCounter(writer, _userId);
            BinaryFileUtility.WriteCounter(writer, _transactionId);
         }
         else
         {
            writer.Write(_userId);
            writer.Write((UInt16)_transactionId);
         }

         // Recorded before the flag byte is written so UpdateBitFlags can later seek back and
         // overwrite just this byte.
         StreamPositionBitFlags = baseStream.CanSeek ? baseStream.Position : -1L;
         writer.Write(_bitFlags);
         writer.Write(_sampleRate);
         BinaryFileUtility.WriteDateTimeDynamic(writer, _timestampUtc);

         // Where flex data goes depends on version: version 1 uses the collection-1 format after
         // the timestamp, versions 2 to 7 the collection-2 format at this point, and version 8
         // writes it last, after the geo data.
         if (1 < version)
         {
            if (version < 8)
            { BinaryFileUtility.WriteCollection2<GlimpseFlexData>(writer, _listFlexData); }

            if (2 < version)
            {
               BinaryFileUtility.WriteNullable(writer, _timestampOverrideUtc);
               BinaryFileUtility.WriteNullable(writer, _glimpseEventId);

               // Tags and duration status are only written when an event id exists; the reader
               // tests the same HasValue after reading the nullable, which keeps the two aligned.
               if (_glimpseEventId.HasValue)
               {
                  // Serialize the presence of internal tags (version 3)
                  byte tagTypeCount = CountInternalTagTypes;
                  writer.Write(tagTypeCount);
                  if (0 < tagTypeCount)
                  {
                     byte tagIdCount, tagIdIndex;
                     int[] tagIds;
                     foreach (KeyValuePair<AvailableObjectType, int[]> kv in _dictionaryInternalTags)
                     {
                        writer.Write((byte)kv.Key);

                        tagIds = kv.Value;

                        // Array is never null for this dictionary
                        tagIdCount = (byte)tagIds.Length;
                        // One byte for the count, then that many 32-bit ids; the reader rebuilds
                        // an array of exactly this length.
                        writer.Write(tagIdCount);

                        for (tagIdIndex = 0; tagIdIndex < tagIdCount; tagIdIndex++)
                        {
                           writer.Write(tagIds[tagIdIndex]);
                        }
                     }
                  }

                  // Include the event duration status (version 6)
                  if (5 < version)
                  {
                     writer.Write((byte)_glimpseEventDurationStatus);
                  }
               }

               if (3 < version)
               {
                  // The strings carry no presence markers of their own. The reader learns which
                  // follow from the Has bits already read in _bitFlags, so these three must stay
                  // in this order and agree with those bits.
                  if (HasApplicationNameVersionOrMachineName)
                  {
                     if (HasMachineName)
                     {
                        BinaryFileUtility.WriteVarString1(writer, _machineName); 
                     }

                     if (HasApplicationName)
                     {
                        BinaryFileUtility.WriteVarString1(writer, _applicationName);
                     }

                     if (HasApplicationVersion)
                     {
                        BinaryFileUtility.WriteVarString1(writer, _applicationVersion);
                     }
                  }

                  if (6 < version)
                  {
                     // Sonar location is a fixed 4-byte integer from version 7 on.
                     writer.Write(_sonarLocationId);
                  }
               }
            }
         }
         else
         {
            BinaryFileUtility.WriteCollection1<GlimpseFlexData>(writer, _listFlexData);
         }

         // IP-Address
         BinaryFileUtility.WriteVarBinary1(writer, _userIPAddress?.GetAddressBytes());

         // Geo data follows the IP bytes in every version; the reader mirrors this with
         // ReadObject.
         BinaryFileUtility.WriteObject(writer, _geographyIpRangeData);

         // Flex-Data (version 8)
         if (7 < version)
         {
            BinaryFileUtility.WriteCollection2(writer, _listFlexData);
         }

         // Closes the record with the utility's end marker, which Read consumes through
         // BinaryFileUtility.ReadEndOfRecord.
         BinaryFileUtility.WriteEndOfRecord(writer);
      }

      public override void Read(BinaryReader reader)
      {
         // Both halves run here, with the version-8 flex list included, before the end marker is
         // consumed.
         ReadStartOfRecord(reader);
         ReadEndOfRecord(reader, true);

         BinaryFileUtility.ReadEndOfRecord(reader);

         // Points every flex item, and its endpoint machine data, back at this record after the
         // list is read.
         AssignFlexDataParentRecord();
      }

      public void ReadStartOfRecord(BinaryReader reader)
      {
         Stream baseStream = reader.BaseStream;
         // Marks the record as binary-origin so Equals compares every field.
         _readFromJson = false;

         // The base part comes first in the stream; Version is read after it and drives every
         // branch below.
         base.Read(reader);

         // Specialized information
         byte version = Version;
         if (4 < version)
         {
            BinaryFileUtility.ReadCounter(reader, out _userId);
            BinaryFileUtility.ReadCounter(reader, out _transactionId);
         }
         else
         {
            _userId = reader.ReadInt64();
            _transactionId = reader.ReadUInt16();
         }

         // Same position capture as in Write, so UpdateBitFlags can also rewrite the flag byte of
         // a record that was read.
         StreamPositionBitFlags = baseStream.CanSeek ? baseStream.Position : -1L;

         _bitFlags = reader.ReadByte();
         _sampleRate = reader.ReadSingle();
         BinaryFileUtility.ReadDateTimeDynamic(reader, out _timestampUtc);

         // Optional fields are reset because version gates may skip them and the instance may be
         // reused for the next record; the flex list, IP address and geo data are handled in
         // ReadEndOfRecord.
         _applicationName = _applicationVersion = null;
         _dictionaryInternalTags = null;
         _glimpseEventId = null;
         _glimpseEventInternalTagsString = null;
         _glimpseEventDurationStatus = AvailableGlimpseEventDurationStatus.NoGlimpseEvent;
         _machineName = null;
         _sampleRateFactor = null;
         _sonarLocationId = NotFoundId;
         _timestampOverrideUtc = null;
      }

      /// <summary>
      /// Must run after ReadStartOfRecord on the same stream. With readFlexDataForVersion8 false, a
      /// version-8 record's trailing flex list is left unread for the caller.
      /// </summary>
      public void ReadEndOfRecord(BinaryReader reader, bool readFlexDataForVersion8)
      {
         byte version = Version;

         if (1 < version)
         {
            if (version < 8)
            { BinaryFileUtility.ReadList2(reader, ref _listFlexData); }

            if (2 < version)
            {
               BinaryFileUtility.ReadNullable(reader, out _timestampOverrideUtc);
               BinaryFileUtility.ReadNullable(reader, out _glimpseEventId);

               // The tag block exists only when an event id was read, mirroring Write.
               if (_glimpseEventId.HasValue)
               {
                  // Read the internal tag counts (version 3)
                  byte tagTypeCount = reader.ReadByte();
                  if (0 < tagTypeCount)
                  {
                     _dictionaryInternalTags = new Dictionary<AvailableObjectType, int[]>(1 + 2 * tagTypeCount);

                     AvailableObjectType objectType;
                     byte idCount, idIndex;
                     int[] tagIds;

                     for (byte tagIndex = 0; tagIndex < tagTypeCount; tagIndex++)
                     {
                        objectType = (AvailableObjectType)reader.ReadByte();
                        idCount = reader.ReadByte();
                        // Types with zero ids are not stored, so the dictionary can end up empty
                        // but non-null, which CountInternalTagTypes reports as 0.
                        if (0 < idCount)
                        {
                           tagIds = new int[idCount];

                           for (idIndex = 0; idIndex < idCount; idIndex++)
                           {
                              tagIds[idIndex] = reader.ReadInt32();
                           }

                           _dictionaryInternalTags[objectType] = tagIds;
                        }
                     }
                  }

                  // Read the duration status (version 6)
                  if (5 < version)
                  {
                     // Cast straight from the byte, without the property's Enum.IsDefined check.
                     _glimpseEventDurationStatus = (AvailableGlimpseEventDurationStatus)reader.ReadByte();
                  }
               }

               if (3 < version)
               {
                  // Uses the Has bits from the _bitFlags byte read in ReadStartOfRecord to know
                  // which strings follow.
                  if (HasApplicationNameVersionOrMachineName)
                  {
                     if (HasMachineName)
                     {
                        BinaryFileUtility.ReadVarString1(reader, ref _machineName);
                     }                     

                     if (HasApplicationName)
                     {
                        BinaryFileUtility.ReadVarString1(reader, ref _applicationName); 
                     }

                     if (HasApplicationVersion)
                     {
                        BinaryFileUtility.ReadVarString1(reader, ref _applicationVersion);
                     }
                  }

                  // Read the sonar location Id (version 7)
                  if (6 < version)
                  {
                     _sonarLocationId = reader.ReadInt32();
                  }
               }
            }
         }
         else
         {
            // Version 1 stores flex data in the collection-1 format right after the timestamp.
            BinaryFileUtility.ReadList1(reader, ref _listFlexData);
         }

         byte[] iPAddressBytes = null;

         // A null byte array means no address was stored, leaving UserIPAddress null.
         BinaryFileUtility.ReadVarBinary1(reader, ref iPAddressBytes, true);
         _userIPAddress = iPAddressBytes == null ? null : new IPAddress(iPAddressBytes);

         BinaryFileUtility.ReadObject(reader, ref _geographyIpRangeData);

         // Read flex-data (version 8)
         if (7 < version && readFlexDataForVersion8)
         {
            // Reads the version-8 flex list only when asked, into the existing field by reference.
            BinaryFileUtility.ReadList2(reader, ref _listFlexData);
         }
      }

      /// <summary>
      /// Reads a JSON length prefix whose width depends on version: one unsigned byte (0 to 255) up
      /// to version 1, a signed 16-bit value after that.
      /// </summary>
      public int ReadJsonSize(BinaryReader reader)
      {
         // Old versions have json data limited to 255 bytes
         if (Version <= 1)
         { return reader.ReadByte(); }

         return reader.ReadInt16();
      }

      /// <summary>
      /// Returns true if the current record has had the bit flags updated in the stream, false if no stream position is known.
      /// </summary>
      public bool UpdateBitFlags(BinaryWriter writer)
      {
         // Only a positive recorded position is rewritten; -1 from a non-seekable stream returns
         // false. After the write the stream sits just past the flag byte, so callers needing
         // their old position must restore it.
         bool updated = 0 < StreamPositionBitFlags;
         if (updated)
         {
            writer.BaseStream.Seek(StreamPositionBitFlags, SeekOrigin.Begin);
            writer.Write(_bitFlags);
         }

         return updated;
      }

      [SuppressMessage("Microsoft.Globalization", "CA1308")]
      public void Write(out JsonObject writer)
      {
         // Add dictionary here and return as full json object
         Dictionary<string, JsonObject> dictionaryJson = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);

         Write(dictionaryJson);

         writer = new JsonObject(dictionaryJson);
      }

      /// <summary>
      /// Writes the short JSON keys: user and transaction ids always, the rest only when present.
      /// The base timestamp, sample rate, bit flags, IP and geo data are not written, which is why
      /// Equals skips them for JSON-origin records.
      /// </summary>
      [SuppressMessage("Microsoft.Globalization", "CA1308")]
      public override void Write(IDictionary<string, JsonObject> writer)
      {
         writer.Add(ParameterUserId, new JsonObject(_userId));
         writer.Add(ParameterTransactionId, new JsonObject(_transactionId));

         // Written as DateTimeUtility text; the reader ignores a value that parses to
         // DateTime.MinValue.
         if (_timestampOverrideUtc != null)
         { writer.Add(ParameterTimestampOverride, new JsonObject(DateTimeUtility.GetString(_timestampOverrideUtc.Value))); }

         // Presence follows the Has bits, which the setters keep in step with the strings.
         if (HasMachineName)
         { writer.Add(ParameterMachineName, new JsonObject(_machineName)); }

         if (HasApplicationName)
         { writer.Add(ParameterApplicationName, new JsonObject(_applicationName)); }

         if (HasApplicationVersion)
         { writer.Add(ParameterApplicationVersion, new JsonObject(_applicationVersion)); }

         if (HasFlexData)
         { writer.Add(ParameterJsonData, JsonObject.ConvertListToJsonObject(_listFlexData)); }

         // Tags and duration status are nested under the event id, matching the reader, which only
         // looks for them when "e" is present.
         if (_glimpseEventId != null)
         {
            writer.Add(ParameterGlimpseEventId, new JsonObject(_glimpseEventId.Value));

            int count = CountInternalTagTypes;
            if (0 < count)
            {
               Dictionary<string, JsonObject> dictionaryTags = new Dictionary<string, JsonObject>(1 + 2 * count);

               List<JsonObject> listIds;
               int[] arrayIds;
               int id;
               byte tagIdCount, tagIdIndex;
               string abbreviation;
               foreach (KeyValuePair<AvailableObjectType, int[]> kv in _dictionaryInternalTags)
               {
                  arrayIds = kv.Value;
                  // At most 32 ids per type, and only positive ones: a Product array of 5, -1, 7
                  // is written under "p" as 5 and 7. A type with no positive id is omitted, and
                  // "g" is left out when no type remains.
                  tagIdCount = (byte)Math.Min(MaxTagIdsPerObjectType, arrayIds?.Length ?? 0);

                  if (tagIdCount != 0)
                  {
                     abbreviation = null;
                     switch (kv.Key)
                     {
                        case AvailableObjectType.Product: abbreviation = ParameterInternalTagTypeProduct; break;
                        case AvailableObjectType.File: abbreviation = ParameterInternalTagTypeFolder; break;
                        case AvailableObjectType.Test: abbreviation = ParameterInternalTagTypeTest; break;
                     }

                     if (!String.IsNullOrEmpty(abbreviation))
                     {
                        listIds = new List<JsonObject>(tagIdCount);
                        for (tagIdIndex = 0; tagIdIndex < tagIdCount; tagIdIndex++)
                        {
                           id = arrayIds[tagIdIndex];
                           if (0 < id)
                           { listIds.Add(new JsonObject(arrayIds[tagIdIndex])); }
                        }

                        if (0 < listIds.Count)
                        { dictionaryTags[abbreviation] = new JsonObject(listIds); }
                     }
                  }
               }

               if (0 < dictionaryTags.Count)
               { writer.Add(ParameterInternalTags, new JsonObject(dictionaryTags)); }
            }

            if (_glimpseEventDurationStatus != AvailableGlimpseEventDurationStatus.NoGlimpseEvent)
            {
               // Written as an unsigned number and omitted for NoGlimpseEvent, the value Clear
               // restores before a read.
               writer.Add(ParameterGlimpseEventDurationStatus, new JsonObject((UInt32)_glimpseEventDurationStatus));
            }
         }

         if (_sonarLocationId != NotFoundId)
         { writer.Add(ParameterSonarLocationId, new JsonObject(_sonarLocationId)); }
      }

      public void Read(JsonObject reader)
      {
         reader.ValidateDictionary();

         IDictionary<string, JsonObject> joRecord = reader.DictionaryObject;
         // Always clears first, so the record holds only what this JSON supplies.
         Read(joRecord, true);
      }

      /// <summary>
      /// With doClear false the JSON values are merged onto the current ones; doComplexCheck is
      /// passed through to each GlimpseFlexData.
      /// </summary>
      public void Read(IDictionary<string, JsonObject> reader, bool doClear, bool? doComplexCheck = null)
      {
         _readFromJson = true;

         if (doClear)
         {
            Clear();
         }

         JsonObject json;

         if (reader.TryGetValue(ParameterUserId, out json))
         { _userId = json.IntegerObject; }

         // Falls back to the upload id key when the transaction key is absent.
         if (reader.TryGetValue(ParameterTransactionId, out json) ||
             reader.TryGetValue(ParameterUploadId, out json))
         {
            _transactionId = json.IntegerObject;
         }
            

         if (reader.TryGetValue(ParameterTimestampOverride, out json))
         {
            DateTime timestamp = json.DateTimeObject;
            // A value parsing to DateTime.MinValue is treated as no override.
            if (!timestamp.Equals(DateTime.MinValue))
            { _timestampOverrideUtc = timestamp; }
         }

         // Goes through the setters so trimming, the length limits and the Has bits apply;
         // non-string values are ignored.
         if (reader.TryGetValue(ParameterMachineName, out json) && json.IsString)
         { MachineName = json.StringObject; }

         if (reader.TryGetValue(ParameterApplicationName, out json) && json.IsString)
         { ApplicationName = json.StringObject; }

         if (reader.TryGetValue(ParameterApplicationVersion, out json) && json.IsString)
         { ApplicationVersion = json.StringObject; }

         // Accepts a single object or an array. Items are added until the per-record limit from
         // ResultsLogFileManager is reached, and invalid items are skipped without failing the
         // read.
         if (reader.TryGetValue(ParameterJsonData, out json))
         {
            if (json.IsArray)
            {
               IList<JsonObject> listJson = json.ArrayObject;

               int count = listJson.Count;
               for (int i = 0; i < count; i++)
               {
                  bool added = AddFlexData(listJson[i], doComplexCheck);
                  // Checking right after a successful add ends the loop once the list is full;
                  // AddFlexData would refuse further items anyway.
                  if (added && ResultsLogFileManager.MaxGlimpseFlexDataPerRecord <= _listFlexData.Count)
                  {
                     break;
                  }
               }
            }
            else
            {
               AddFlexData(json, doComplexCheck);
            }
         }

         if (reader.TryGetValue(ParameterGlimpseEventId, out json))
         {
            if (json.IsInteger)
            {
               _glimpseEventId = (int)json.IntegerObject;
            }
            else if (json.IsString)
            {
               // Find the glimpse event by name; if it is not known, use the not-found id
               FeederGlimpseEvent glimpseEvent = FeederGlimpseEventJob.Instance?[json.StringObject];
               // A name the event job does not know, or a missing job instance, yields NotFoundId
               // (0), so the tags and duration status below are still read.
               _glimpseEventId = glimpseEvent?.Id ?? NotFoundId;
            }

            // Tags are only read when an event id key exists, mirroring the writer.
            if (reader.TryGetValue(ParameterInternalTags, out json) &&
                json.IsDictionary)
            {
               IDictionary<string, JsonObject> dictionaryInternalTags = json.DictionaryObject;
               int tagTypeCount = dictionaryInternalTags.Count;

               AvailableObjectType objectType;
               IList<JsonObject> listIds;
               int count, index, id;
               foreach (KeyValuePair<string, JsonObject> kv in dictionaryInternalTags)
               {
                  json = kv.Value;

                  // the value of key on each entry shall be array of ids
                  if (json.IsArray)
                  {
                     objectType = AvailableObjectType.None;

                     switch (kv.Key)
                     {
                        case ParameterInternalTagTypeProduct: objectType = AvailableObjectType.Product; break;
                        case ParameterInternalTagTypeFolder: objectType = AvailableObjectType.File; break;
                        case ParameterInternalTagTypeTest: objectType = AvailableObjectType.Test; break;
                     }

                     if (objectType != AvailableObjectType.None)
                     {
                        listIds = json.ArrayObject;
                        // Takes the first 32 entries and keeps the positive ids among them, so "t"
                        // holding 0 and 12 stores Test as 12 alone. A type with no positive id is
                        // not stored.
                        count = Math.Min(MaxTagIdsPerObjectType, listIds.Count);

                        if (count != 0)
                        {
                           List<int> list = new List<int>(count);
                           for (index = 0; index < count; index++)
                           {
                              id = (int)listIds[index].IntegerObject;
                              if (0 < id)
                              { list.Add(id); }
                           }

                           if (0 < list.Count)
                           {
                              // Created only when a type has valid ids, so a record whose tags are
                              // all rejected keeps a null dictionary.
                              if (_dictionaryInternalTags == null)
                              { _dictionaryInternalTags = new Dictionary<AvailableObjectType, int[]>(1 + 2 * tagTypeCount); }

                              _dictionaryInternalTags[objectType] = list.ToArray();
                           }
                        }
                     }
                  }
               }
            }

            if (reader.TryGetValue(ParameterGlimpseEventDurationStatus, out json) && json.IsInteger)
            {
               // The byte cast comes before the property's Enum.IsDefined check, so 300 becomes 44
               // and then falls back to NoGlimpseEvent if 44 is not defined.
               GlimpseEventDurationStatus = (AvailableGlimpseEventDurationStatus)((byte)json.IntegerObject);
            }
         }

         if (reader.TryGetValue(ParameterRecordAction, out json) && json.IsInteger)
         { Action = (RecordAction)json.IntegerObject; }

         if (reader.TryGetValue(ParameterSonarLocationId, out json) && json.IsInteger)
         {
            _sonarLocationId = (int)json.IntegerObject;
         }
      }

      /// <summary>
      /// Resets every field this class owns to its empty state. Sample rate becomes 1, so
      /// SampleRateFactor is 1, and the flex list instance is emptied rather than replaced.
      /// </summary>
      public void Clear()
      {
         HasInvalidInput = false;

         _applicationName = null;
         _applicationVersion = null;
         _bitFlags = 0;
         _dictionaryInternalTags = null;
         _listFlexData.Clear();
         _geographyIpRangeData = null;
         _glimpseEventDurationStatus = AvailableGlimpseEventDurationStatus.NoGlimpseEvent;
         _glimpseEventId = null;
         _glimpseEventInternalTagsString = null;
         _machineName = null;
         _sampleRate = 1F;
         _sampleRateFactor = null;
         _sonarLocationId = NotFoundId;
         _timestampOverrideUtc = null;
         _timestampUtc = DateTime.MinValue;
         _transactionId = 0;
         _userId = 0;
         _userIPAddress = null;
      }

      /// <summary>
      /// Renders an HTML key and value table. Optional rows appear only when their value is
      /// present, and the tag and flex rows contain nested tables.
      /// </summary>
      public override string GetMonitorContent(MonitorFormat format)
      {
         HtmlWriter html = new HtmlWriter();

         // Write table of the basic 
         html.TableKeyValueRecord("User-ID", _userId);
         html.TableKeyValueRecord("Transaction-ID", _transactionId);
         if (_userIPAddress != null)
         { html.TableKeyValueRecord("User-IP-Address", _userIPAddress); }
         if (0 < _bitFlags)
         { html.TableKeyValueRecord("Bit-Flags", EnumerationUtility.GetBitFlagsString<Flags>(_bitFlags)); }
         if (!String.IsNullOrEmpty(_machineName))
         { html.TableKeyValueRecord("Machine-Name", _machineName); }
         if (_sonarLocationId != 0)
         { html.TableKeyValueRecord("Sonar-Location", MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarLocationJob.Instance, _sonarLocationId)); }
         if (!String.IsNullOrEmpty(_applicationName))
         { html.TableKeyValueRecord("Application-Name", _applicationName); }
         if (!String.IsNullOrEmpty(_applicationVersion))
         { html.TableKeyValueRecord("Application-Version", _applicationVersion); }
         if (_timestampOverrideUtc != null)
         { html.TableKeyValueRecord("Transaction-Override (UTC)", DateTimeUtility.GetString(_timestampOverrideUtc.Value, DateTimeUtility.Format.Monitor)); }
         if (_geographyIpRangeData != null)
         { html.TableKeyValueRecord("Geo-IP-Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _geographyIpRangeData)); }
         if (_glimpseEventId.HasValue)
         { 
            html.TableKeyValueRecord("Glimpse-Event-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseEventJob.Instance, _glimpseEventId.Value));
            if (_glimpseEventDurationStatus != AvailableGlimpseEventDurationStatus.NoGlimpseEvent)
            {
               html.TableKeyValueRecord("Glimpse-Event-Duration-Status", _glimpseEventDurationStatus);
            }

            int count = CountInternalTagTypes;
            if (0 < count)
            {
               // Nested table with one row per object type; a type with no ids shows a
               // non-breaking space.
               html.Tr().Td("Internal-Tag-Types (" + count + ")").Td().Table().Tr().Th("Object-Type").Th("IDs").TrEnd();

               int[] arrayTagIds;
               int tagIdCount;
               foreach (KeyValuePair<AvailableObjectType, int[]> kv in _dictionaryInternalTags)
               {
                  arrayTagIds = kv.Value;
                  tagIdCount = arrayTagIds?.Length ?? 0;
                  html.TableKeyValueRecord(kv.Key.ToString(), 0 < tagIdCount ? String.Join(", ", arrayTagIds) : "&nbsp;");
               }

               html.TableEnd().TdEnd().TrEnd();
            }
         }

         // Write table of the flex data (as endpoint machine data or as a separate table)
         if (HasFlexData)
         {
            int flexCount = CountFlexData;
            // Only the first item decides the layout. If it carries endpoint machine data, the
            // EndpointMachine of every item is rendered; otherwise each item's JSON text is listed
            // with a 1-based number.
            bool isFooBar = 0 < flexCount && _listFlexData[0].EndpointMachine != null;
            if (isFooBar)
            {
               html.TableKeyValueRecord(String.Format("Endpoint Machine Data ({0})", flexCount), MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listFlexData.Select(f => f.EndpointMachine).ToArray()));
            }
            else
            {

               html.Tr().Td("Flex-Data (" + flexCount + ")").Td().Table().Tr().Th("#").Th("JSON Data").TrEnd();

               for (int i = 0; i < flexCount; i++)
               {
                  html.Tr().Td(i + 1, "center").Td(_listFlexData[i].JsonDataString).TrEnd();
               }

               html.TableEnd().TdEnd().TrEnd();
            }
         }

         return html.ToString();
      }

      /// <summary>
      /// When either record came from JSON, the base comparison and the fields JSON does not carry
      /// (IP, base timestamp, geo data, bit flags, sample rate) are skipped. Flex lists are
      /// compared with ObjectUtility.Equals once counts match and are non-zero; tag dictionaries by
      /// key presence in the other record plus ObjectUtility.Equals on each array.
      /// </summary>
      public bool Equals(GlimpseFlexRecord other)
      {
         bool identical = _readFromJson || other._readFromJson;

         // id - Done first for quick exit if identified as not using identification alone
         return (identical || base.Equals(other)) &&

                _userId.Equals(other._userId) &&
                _transactionId.Equals(other._transactionId) &&
                _timestampOverrideUtc == other._timestampOverrideUtc &&
                string.Equals(_applicationName, other._applicationName) &&
                string.Equals(_applicationVersion, other._applicationVersion) &&
                string.Equals(_machineName, other._machineName) &&

                _glimpseEventId == other._glimpseEventId &&
                _glimpseEventDurationStatus.Equals(other._glimpseEventDurationStatus) && 
                _sonarLocationId.Equals(other._sonarLocationId) &&
                (identical || 
                   ((_userIPAddress == null && other._userIPAddress == null ||
                     _userIPAddress != null && other._userIPAddress != null &&
                     _userIPAddress.Equals(other._userIPAddress)) &&
                    _timestampUtc.Equals(other._timestampUtc) &&
                    _geographyIpRangeData == other._geographyIpRangeData &&
                    _bitFlags.Equals(other._bitFlags) &&
                    _sampleRate.Equals(other._sampleRate))) &&               
                CountFlexData.Equals(other.CountFlexData) &&
                CountInternalTagTypes.Equals(other.CountInternalTagTypes) &&
                (!((identical || CountFlexData.Equals(other.CountFlexData)) && (0 < CountFlexData)) ||
                 ObjectUtility.Equals(_listFlexData, other._listFlexData)) &&
                (0 == CountInternalTagTypes ||
                 _dictionaryInternalTags.All(kv => other._dictionaryInternalTags.ContainsKey(kv.Key) &&
                                                   ObjectUtility.Equals(kv.Value, other._dictionaryInternalTags[kv.Key])));
      }

      /// <summary>
      /// Builds a random record under the same version gates as Write, so the result only sets
      /// fields its version can store.
      /// </summary>
      public void Randomize(IDictionary<string, RandomizeParameter> parameters)
      {
         Clear();

         Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
         byte version = Version;

         _userId = RandomizeUtility.RandomInt(parameters, RandomizeUserId);

         // Versions up to 4 get an unsigned 16-bit transaction id, matching the 2-byte binary
         // field.
         if (4 < version)
         { _transactionId = RandomizeUtility.RandomLong(parameters, RandomizeTransactionId); }
         else
         { _transactionId = RandomizeUtility.RandomUShort(parameters, RandomizeTransactionId); }

         _bitFlags = RandomizeUtility.RandomByte(parameters, RandomizeBitFlags);
         _sampleRate = 1F;

         if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasUserIPAddress))
         {
            // Always v4 (no IPv6)
            byte[] ipBytes = new byte[4];

            for (int i = 0; i < 4; i++)
            {
               ipBytes[i] = RandomizeUtility.RandomByte(parameters, RandomizeUserIPAddress);
            }

            _userIPAddress = new IPAddress(ipBytes);
         }

         if(RandomizeUtility.RandomBoolean(parameters, RandomizeHasTimestamp))
         { _timestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp); }

         // Item count is drawn as a byte for versions up to 2 and as an unsigned 16-bit value
         // after that.
         int count = version <= 2 ?
                     RandomizeUtility.RandomByte(parameters, RandomizeCountFlexData) :
                     RandomizeUtility.RandomUShort(parameters, RandomizeCountFlexData);
         RandomizeUtility.RandomizeList<GlimpseFlexData>(ref _listFlexData, parameters, count);

         // Points every new item, and its endpoint machine data, back at this record.
         AssignFlexDataParentRecord();

         if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasGeoIPData))
         { _geographyIpRangeData = RandomizeUtility.RandomizeObject<GlimpseGeographyIpRangeFlyweight>(parameters); }
         else
         { _geographyIpRangeData = null; }

         // Goes through the clamped setter and replaces the 1 set above: a draw of 2500 gives
         // 0.25.
         SampleRate = (float)(RandomizeUtility.RandomInt(parameters, RandomizeSampleRate) / 10000.0F);

         if (2 < version)
         {
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTimestampOverride))
            { _timestampOverrideUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampOverride); }

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasGlimpseEvent))
            {
               _glimpseEventId = RandomizeUtility.RandomInt(parameters, RandomizeGlimpseEventId);

               // Not every object has synthetic internal tags
               byte typeCount = RandomizeUtility.RandomByte(parameters, RandomizeCountInternalTagTypes);
               if (0 < typeCount)
               {
                  _dictionaryInternalTags = new Dictionary<AvailableObjectType, int[]>(1 + 2 * typeCount);

                  AvailableObjectType objectType;
                  List<int> listIds;
                  byte idCount;
                  
                  // Each pass draws a type; a repeated type overwrites the earlier entry, so the
                  // dictionary can hold fewer types than typeCount, and an empty result is turned
                  // back into null.
                  for (byte i = 0; i < typeCount; i++)
                  {
                     objectType = (AvailableObjectType)RandomizeUtility.RandomByte(parameters, RandomizeInternalTagType);
                     switch (objectType)
                     {
                        case AvailableObjectType.Product:
                        case AvailableObjectType.File:
                        case AvailableObjectType.Test: break;
                        default: continue;
                     }

                     // Capped at 32 ids per type, like the JSON paths.
                     idCount = Math.Min(MaxTagIdsPerObjectType, RandomizeUtility.RandomByte(parameters, RandomizeCountInternalTagIds));
                     if (0 < idCount)
                     {
                        listIds = new List<int>(idCount);
                        for (byte j = 0; j < idCount; j++)
                        { listIds.Add(RandomizeUtility.RandomInt(parameters, RandomizeInternalTagId)); }

                        if (0 < listIds.Count)
                        { _dictionaryInternalTags[objectType] = listIds.ToArray(); }
                     }
                  }

                  // Revert to none if none added
                  if (_dictionaryInternalTags.Count == 0)
                  { _dictionaryInternalTags = null; }
               }

               if (5 < version && RandomizeUtility.RandomBoolean(parameters, RandomizeHasGlimpseEventDurationStatus))
               {
                  GlimpseEventDurationStatus = (AvailableGlimpseEventDurationStatus)RandomizeUtility.RandomByte(parameters, RandomizeGlimpseEventDurationStatus);
               }
            }

            if (3 < version)
            {
               // Strings are generated only for the Has bits drawn into _bitFlags; the setters
               // then recompute those bits from the generated strings.
               if (HasApplicationNameVersionOrMachineName)
               {
                  if (HasMachineName)
                  { MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName); }

                  if (HasApplicationName)
                  {
                     ApplicationName = RandomizeUtility.RandomString(parameters, RandomizeApplicationName);

                     // An application version is generated only together with a name; without a
                     // name its bit is cleared.
                     if (HasApplicationVersion)
                     { ApplicationVersion = RandomizeUtility.RandomString(parameters, RandomizeApplicationVersion); }
                  }
                  else
                  { HasApplicationVersion = false; }
               }               

               if (5 < version)
               {
                  // Overwrites the IsDirty and IsUpdate bits whatever the drawn bit flags held.
                  Action = (RecordAction)RandomizeUtility.RandomByte(parameters, RandomizeRecordAction);

                  if (6 < version)
                  {
                     _sonarLocationId = RandomizeUtility.RandomInt(parameters, RandomizeSonarLocationId);
                  }
               }
            }
         }
      }

      public void Validate()
      {
         // A record counts as valid only with at least one flex item; otherwise this throws.
         if (0 == CountFlexData)
         { throw new ArgumentException("No 'json' data"); }
      }

      public IInvalidInput GetFirstInvalidInputData()
      {
         return null;
      }

      #endregion

      #region Methods - Public - Convenience

      /// <summary>
      /// True when any bit of flag is set: _bitFlags 0x04 masked with 0x0E leaves 0x04, so
      /// HasApplicationNameVersionOrMachineName is true.
      /// </summary>
      public bool GetFlag(Flags flag)
      { return 0 < (_bitFlags & (byte)flag); }

      /// <summary>
      /// Maps a report dimension to the grouping value, which differs in type by dimension: IP
      /// address, nullable int, byte, string, int or long.
      /// </summary>
      public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
      {
         object dimensionKey = null;
         switch (filter.FilterType)
         {
            case AvailableLightCustomReportNonDateKey.Ip: dimensionKey = _userIPAddress; break;
            case AvailableLightCustomReportNonDateKey.GlimpseEvent: dimensionKey = _glimpseEventId; break;
            case AvailableLightCustomReportNonDateKey.GlimpseEventDurationStatus: dimensionKey = (byte)_glimpseEventDurationStatus; break;
            case AvailableLightCustomReportNonDateKey.GlimpseEventInternalTags: dimensionKey = GlimpseEventInternalTagsJsonString; break;
            // The delegate may be null here; a null delegate or a null result falls back to the
            // event timestamp text.
            case AvailableLightCustomReportNonDateKey.Timestamp: dimensionKey = delGenerateObject?.Invoke(this, filter) ?? TimestampEventUtcString; break;

            case AvailableLightCustomReportNonDateKey.FlexMachineName: dimensionKey = _machineName; break;
            case AvailableLightCustomReportNonDateKey.FlexApplicationName: dimensionKey = _applicationName; break;
            case AvailableLightCustomReportNonDateKey.FlexApplicationVersion: dimensionKey = _applicationVersion; break;
            case AvailableLightCustomReportNonDateKey.SonarLocation: dimensionKey = _sonarLocationId; break;

            // These dimensions always come from delGenerateObject, which must not be null for
            // them.
            case AvailableLightCustomReportNonDateKey.SonarIdTag:
            case AvailableLightCustomReportNonDateKey.SonarIdTagUltimateParent:
            case AvailableLightCustomReportNonDateKey.GeoCountry:
            case AvailableLightCustomReportNonDateKey.GeoRegion:
            case AvailableLightCustomReportNonDateKey.OrgIsp:
               dimensionKey = delGenerateObject(this, filter); break;

            case AvailableLightCustomReportNonDateKey.InternalTransactionId: dimensionKey = _transactionId; break;
            case AvailableLightCustomReportNonDateKey.InternalUserId: dimensionKey = _userId; break;
            // Every other dimension is resolved by the flyweight's static helper, which receives
            // the geo data even when it is null.
            default: dimensionKey = GlimpseGeographyIpRangeFlyweight.GetDimensionKey(_geographyIpRangeData, filter, delGenerateObject); break;
         }

         return dimensionKey;
      }

      /// <summary>
      /// Returns the stored array itself, or null when there are no tags or none for that type.
      /// </summary>
      public int[] GetInternalTagIds(AvailableObjectType objectType)
      {
         if (_dictionaryInternalTags == null)
         { return null; }

         _dictionaryInternalTags.TryGetValue(objectType, out int[] ids);
         return ids;
      }

      #endregion

      #region Methods - Private

      private bool AddFlexData(JsonObject json, bool? doComplexCheck = null)
      {
         // Check for input errors, invalid json is not added (don't fail or
         //      abort parsing the entire log file because of an input error)
         bool added = false;

         // Once the per-record limit is reached the JSON is not parsed at all.
         if (_listFlexData.Count < ResultsLogFileManager.MaxGlimpseFlexDataPerRecord)
         {
            GlimpseFlexData flexData = new GlimpseFlexData(json, doComplexCheck);
            // Invalid items are dropped so one bad entry does not abort reading the whole record.
            if (flexData.IsValid)
            {
               flexData.FlexRecord = this;
               _listFlexData.Add(flexData);
               added = true;
            }
         }

         return added;
      }

      /// <summary>
      /// Accepts 1 to 32 ids for Product, File or Test and stores the caller's array; anything else
      /// returns false without changing the record.
      /// </summary>
      public bool SetGlimpseEventInternalTagIds(AvailableObjectType objectType, int[] tagIds)
      {
         int tagIdCount = tagIds?.Length ?? 0;
         if (0 >= tagIdCount || tagIdCount > MaxTagIdsPerObjectType)
         { return false; }

         bool valid = true;
         switch (objectType)
         {
            case AvailableObjectType.Product:
            case AvailableObjectType.File:
            case AvailableObjectType.Test:
               if (_dictionaryInternalTags == null)
               { _dictionaryInternalTags = new Dictionary<AvailableObjectType, int[]>(); }

               _dictionaryInternalTags[objectType] = tagIds;
               break;

            default:
               valid = false;
               break;
         }

         return valid;
      }

      public void SetFlag(Flags flag, bool add)
      {
         // Uses the byte value of flag, so passing the composite mask sets or clears all three
         // name bits together.
         if (add)
         { _bitFlags |= (byte)flag; }
         else
         { _bitFlags &= (byte)~flag; }
      }

      #endregion

      #region Methods - Internal utility

      /// <summary>
      /// Restores the back-reference from each flex item, and from its endpoint machine data if
      /// any, to this record; binary Read and Randomize call it after filling the list.
      /// </summary>
      public void AssignFlexDataParentRecord()
      {
         if (_listFlexData != null)
         {
            int flexCount = _listFlexData.Count;
            for (int i = 0; i < flexCount; i++)
            {
               GlimpseFlexData flexData = _listFlexData[i];
               flexData.FlexRecord = this;

               // Assign for EndPointMachine separately (if any)
               GlimpseFlexEndpointMachineData data = flexData.EndpointMachine;
               if (data != null)
               {
                  data.FlexRecord = this;
               }
            }
         }
      }

      /// <summary>
      /// Delegates cache preparation to each flex item in list order.
      /// </summary>
      public void PrepareForCache()
      {
         if (_listFlexData != null)
         {
            int flexCount = _listFlexData.Count;
            for (int i = 0; i < flexCount; i++)
            { _listFlexData[i].PrepareForCache(); }
         }
      }

      #endregion
   }
}
