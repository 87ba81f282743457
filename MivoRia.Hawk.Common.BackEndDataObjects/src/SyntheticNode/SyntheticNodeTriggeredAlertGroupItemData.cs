/*
 * Holds one item of a triggered alert group for a synthetic node: alert type and subtype, either a
 * trigger value or error details, host failures, a transaction step and a list of bottleneck
 * records. It moves that data between a versioned positional JSON array, a keyed JSON dictionary,
 * a binary stream, HTML monitor rows, and CSV and debug text. The positional and binary paths read
 * Version first and then gate each later field on a version threshold, so each Write and its
 * matching Read must handle the same fields in the same order for a given version. Randomize picks
 * a version first and fills only the fields that version carries. Clone goes through the copy
 * constructor, which deep-copies the host failures and the bottleneck items.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Key returns the alert group item id, and Equals compares field by field. The dictionary and
    /// binary Read/Write overrides extend BaseVersionedData and call the base implementation before
    /// touching their own fields.
    /// </summary>
    [Serializable]
    [DataContract]
    [CPDataContract((ushort)40)]
    public class SyntheticNodeTriggeredAlertGroupItemData : BaseVersionedData,
        ICloneable, IEquatable<SyntheticNodeTriggeredAlertGroupItemData>, IJsonReaderWriter, IJsonReaderWriterDictionary, IKey,
        IRandomize
    {
        #region Constructors

        /// <summary>
        /// Leaves every field at its type default. The Has* properties, CountBottleneckData and the
        /// output methods treat the resulting null strings, list and objects as absent values.
        /// </summary>
        public SyntheticNodeTriggeredAlertGroupItemData()
        {
        }

        /// <summary>
        /// The host failure object, the address and the bottleneck list are kept as the very
        /// references passed in, so later changes the caller makes to them are visible through this
        /// instance.
        /// </summary>
        public SyntheticNodeTriggeredAlertGroupItemData(int alertGroupItemId, byte alertTypeId, ushort alertSubTypeId, bool isCritical, bool hasTriggerValue, float triggerValue, ushort errorCode, string errorKey, string errorValue, HostFailureData hostFailures, byte transactionStepIndex, string transactionStepName, IPAddress errorAddress, List<SyntheticNodeTriggeredAlertBottleneckData> listBottleneckData)
        {
            _alertGroupItemId = alertGroupItemId;
            _alertTypeId = alertTypeId;
            _alertSubTypeId = alertSubTypeId;
            _isCritical = isCritical;
            _hasTriggerValue = hasTriggerValue;
            // The trigger value is stored only when the flag is set, so arguments (false, 42.5f)
            // leave TriggerValue at 0.
            if (_hasTriggerValue)
                _triggerValue = triggerValue;                
            _errorCode = errorCode;
            // The three strings go through their property setters rather than their fields, so
            // ConfigParameter.SetMember receives their length limits.
            ErrorKey = errorKey;
            ErrorValue = errorValue;
            _hostFailures = hostFailures;
            _transactionStepIndex = transactionStepIndex;
            TransactionStepName = transactionStepName;
            _errorAddress = errorAddress;
            _listBottleneckData = listBottleneckData;
        }

        /// <summary>
        /// Value fields, strings and the IPAddress reference are copied as they are. Host failures
        /// and bottleneck records get fresh instances, so later changes to the copy's list or its
        /// items do not reach the source.
        /// </summary>
        public SyntheticNodeTriggeredAlertGroupItemData(SyntheticNodeTriggeredAlertGroupItemData copyFrom)
            : base(copyFrom)
        {
            _alertGroupItemId = copyFrom._alertGroupItemId;
            _alertTypeId = copyFrom._alertTypeId;
            _alertSubTypeId = copyFrom._alertSubTypeId;
            _isCritical = copyFrom._isCritical;
            _hasTriggerValue = copyFrom._hasTriggerValue;
            _errorAddress = copyFrom._errorAddress;
            _errorCode = copyFrom._errorCode;
            _errorKey = copyFrom._errorKey;
            _errorValue = copyFrom._errorValue;
            _transactionStepIndex = copyFrom._transactionStepIndex;
            _transactionStepName = copyFrom._transactionStepName;
            _triggerValue = copyFrom._triggerValue;
            // A null source host-failure object leaves the copy's field null.
            if (copyFrom._hostFailures != null)
                _hostFailures = (HostFailureData)copyFrom._hostFailures.Clone();
            // CountBottleneckData reports 0 for a null list and for an empty one. In both cases no
            // list is created, so a source holding an empty list yields a copy whose
            // ListBottleneckData is null.
            int bottleneckCount = copyFrom.CountBottleneckData;
            if (0 < bottleneckCount)
            {
                // Pre-sized to the source count; each element is copied with its own copy
                // constructor rather than shared.
                _listBottleneckData = new List<SyntheticNodeTriggeredAlertBottleneckData>(bottleneckCount);
                for (int Bottleneck = 0; Bottleneck < bottleneckCount; Bottleneck++)
                    _listBottleneckData.Add(new SyntheticNodeTriggeredAlertBottleneckData(copyFrom._listBottleneckData[Bottleneck]));
            }
        }

        #endregion

        #region Public  Members

        /// <summary>
        /// The header has 11 columns whose order must stay in step with the format arguments of
        /// GetCsvData. It ends with CRLF like each data row.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024")]
        public static string GetCsvHeader()
        {
            return "Alert-Group-Item-ID,Alert-Type-ID,Alert-Sub-Type-ID,Trigger-Value,Is-Critical,Error-Code,Error-Key,Error-Value,Error-Address,Host-Failures,Transaction-Step" + StringConstants.CRLF;
        }

        /// <summary>
        /// Passes the requested version, CurrentVersionValue and RandomizeVersionKey to
        /// RandomizeUtility. Randomize later takes its version through the same key via
        /// RandomizeVersion.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the class name.
        /// </summary>
        public const string ClassName = "SyntheticNodeTriggeredAlertGroupItemData";
        /// <summary>
        /// Highest layout version handled here. The serializers compare against thresholds 1
        /// through 8, so version 9 is the first to write AlertSubTypeId as a full ushort in binary
        /// and to read it as one from the dictionary. A new version needs a gated branch in every
        /// Write/Read pair, a JsonSize entry if the array grows, and matching Randomize handling.
        /// </summary>
        public const byte CurrentVersionValue = 9;

        /// <summary>
        /// Names under which each randomization parameter is identified, all prefixed with
        /// ClassName. Randomize passes the caller's dictionary to RandomizeUtility together with
        /// the matching default below.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeAlertGroupItemIdKey = ClassName + ".AlertGroupItemId";
        public const string RandomizeAlertTypeIdKey = ClassName + ".AlertTypeId";
        public const string RandomizeAlertSubTypeIdKey = ClassName + ".AlertSubTypeId";
        public const string RandomizeCountTopBottlenecksKey = ClassName + ".CountTopBottlenecks";
        public const string RandomizeErrorAddressKey = ClassName + ".ErrorAddress";
        public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";
        public const string RandomizeErrorKeyKey = ClassName + ".ErrorKey";
        public const string RandomizeErrorValueResponseKey = ClassName + ".ErrorValueResponse";
        public const string RandomizeHasHostFailureDataKey = ClassName + ".HasHostFailureData";
        public const string RandomizeHasTriggerValueKey = ClassName + ".HasTriggerValue";
        public const string RandomizeIsCriticalKey = ClassName + ".IsCritical";
        public const string RandomizeTransactionStepIndexKey = ClassName + ".TransactionStepIndex";
        public const string RandomizeTransactionStepNameKey = ClassName + ".TransactionStepName";
        public const string RandomizeTriggerValueKey = ClassName + ".TriggerValue";

        /// <summary>
        /// These limits feed both the CPMember Max attributes and the ConfigParameter.SetMember
        /// calls in the string setters, so changing one value changes both uses.
        /// </summary>
        public const int MaxErrorKeyLength = 512;
        public const int MaxErrorValueLength = 64;
        public const int TransactionStepNameMaxLength = 255;

        /// <summary>
        /// RandomizeVersion defaults to CurrentVersionValue, so Randomize produces the newest
        /// layout unless the caller's parameters say otherwise.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        
        private static readonly RandomizeParameter RandomizeAlertGroupItemId = new RandomizeParameter(RandomizeAlertGroupItemIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeAlertTypeId = new RandomizeParameter(RandomizeAlertTypeIdKey, 16, 15, 2, 3, 14, 10, 17, 4, 5, 9, 12, 13, 7, 11);
        private static readonly RandomizeParameter RandomizeCountTopBottlenecks = new RandomizeParameter(RandomizeCountTopBottlenecksKey, 1, 2, 3, 4, 5);
        private static readonly RandomizeParameter RandomizeErrorAddress = new RandomizeParameter(RandomizeErrorAddressKey, 1, 255);
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 0, 50014, 50009, 50010, 50011);
        private static readonly RandomizeParameter RandomizeErrorKey = new RandomizeParameter(RandomizeErrorKeyKey, null, null, null, "123.456", "77.880");
        private static readonly RandomizeParameter RandomizeErrorValueResponse = new RandomizeParameter(RandomizeErrorValueResponseKey, "404", "401", "500");
        private static readonly RandomizeParameter RandomizeHasHostFailureData = new RandomizeParameter(RandomizeHasHostFailureDataKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeHasTriggerValue = new BooleanRandomizeParameter(RandomizeHasTriggerValueKey);
        private static readonly RandomizeParameter RandomizeIsCritical = new BooleanRandomizeParameter(RandomizeIsCriticalKey);
        private static readonly RandomizeParameter RandomizeTriggerValue = new RandomizeParameter(RandomizeTriggerValueKey, 100, 10000);
        private static readonly RandomizeParameter RandomizeTransactionStepIndex = new RandomizeParameter(RandomizeTransactionStepIndexKey, 0, 0, 0, 0, 1, 2);
        private static readonly RandomizeParameter RandomizeTransactionStepName = new EnglishStringRandomizeParameter(RandomizeTransactionStepNameKey, RandomizeStringCase.TitleCase, 8, 24);

        private bool _isCritical;
        private bool _hasTriggerValue;
        private byte _alertTypeId;
        /// <summary>
        /// A ushort even though versions 7 and 8 carry it as a single byte; AlertSubTypeIdOld
        /// exposes that byte view of the same field.
        /// </summary>
        private ushort _alertSubTypeId;
        private byte _transactionStepIndex;
        private HostFailureData _hostFailures;
        private int _alertGroupItemId;
        /// <summary>
        /// Meaningful only while _hasTriggerValue is set. Layouts before version 8 carry it as a
        /// whole int, so fractions are lost when writing those versions.
        /// </summary>
        private float _triggerValue;
        private IPAddress _errorAddress;
        /// <summary>
        /// May be null. CountBottleneckData, Equals, the monitor output and the copy constructor
        /// all treat null as zero records.
        /// </summary>
        private List<SyntheticNodeTriggeredAlertBottleneckData> _listBottleneckData;
        private string _errorKey;
        private string _errorValue;
        private string _transactionStepName;
        private ushort _errorCode;

        #region Properties
        [CPMember(ByteKeyAlertTypeId, JsonKey = JsonKeyAlertTypeId)]
        [DataMember]
        public byte AlertTypeId
        {
            get { return _alertTypeId; }
            set { _alertTypeId = value; }
        }

        [CPMember(ByteKeyAlertSubTypeIdOld, JsonKey = JsonKeyAlertSubTypeIdOld)]
        [DataMember]
        public byte AlertSubTypeIdOld
        {
            // Values above 255 don't fit the old byte and read as 0, so 17 reads as 17 and 300
            // reads as 0.
            get { return _alertSubTypeId <= byte.MaxValue ? (byte)_alertSubTypeId : (byte)0; }
            // Writes into the same field as AlertSubTypeId, so setting either property replaces
            // the value seen through the other.
            set { _alertSubTypeId = value; }
        }

        [CPMember(ByteKeyAlertSubTypeId, JsonKey = JsonKeyAlertSubTypeId)]
        [DataMember]
        public ushort AlertSubTypeId
        {
            get { return _alertSubTypeId; }
            set { _alertSubTypeId = value; }
        }

        /// <summary>
        /// Max caps the member at 255 entries for the CP metadata. The binary and JSON writers
        /// themselves write whatever list is held.
        /// </summary>
        [CPMember(ByteKeyBottleNeckData, JsonKey = JsonKeyBottleNeckData, Max = 255)]
        [DataMember]
        public List<SyntheticNodeTriggeredAlertBottleneckData> ListBottleneckData
        {
            get { return _listBottleneckData; }
            set { _listBottleneckData = value; }
        }

        [CPMember(ByteKeyTransactionStepIndex, JsonKey = JsonKeyTransactionStepIndex)]
        [DataMember]
        public byte TransactionStepIndex
        {
            get { return _transactionStepIndex; }
            set { _transactionStepIndex = value; }
        }

        [CPMember(ByteKeyTransactionStepName, JsonKey = JsonKeyTransactionStepName, Max = TransactionStepNameMaxLength)]
        [DataMember]
        public string TransactionStepName
        {
            get { return _transactionStepName; }
            // Unlike most properties, which assign their field directly, this setter routes the
            // value through ConfigParameter.SetMember with the 255-character limit and its
            // randomize key.
            set { ConfigParameter.SetMember(ref _transactionStepName, value, TransactionStepNameMaxLength, RandomizeTransactionStepNameKey); }
        }

        [CPMember(ByteKeyIsCritical, JsonKey = JsonKeyIsCritical)]
        [DataMember]
        public bool IsCritical
        {
            get { return _isCritical; }
            set { _isCritical = value; }
        }

        [CPMember(ByteKeyHasTriggerValue, JsonKey = JsonKeyHasTriggerValue)]
        [DataMember]
        public bool HasTriggerValue
        {
            get { return _hasTriggerValue; }
            set { _hasTriggerValue = value; }
        }

        [CPMember(ByteKeyHostFailures, JsonKey = JsonKeyHostFailures)]
        [DataMember]
        public HostFailureData HostFailures
        {
            get { return _hostFailures; }
            set { _hostFailures = value; }
        }

        [CPMember(ByteKeyAlertGroupItemId, JsonKey = JsonKeyAlertGroupItemId)]
        [DataMember]
        public int AlertGroupItemId
        {
            get { return _alertGroupItemId; }
            set { _alertGroupItemId = value; }
        }

        [CPMember(ByteKeyTriggerValue, JsonKey = JsonKeyTriggerValue)]
        [DataMember]
        public float TriggerValue
        {
            get { return _triggerValue; }
            set { _triggerValue = value; }
        }

        [CPMember(ByteKeyErrorAddress, JsonKey = JsonKeyErrorAddress)]
        public IPAddress ErrorAddress
        {
            get { return _errorAddress; }
            set { _errorAddress = value; }
        }

        public int CountBottleneckData
        {
            // A null list counts as zero, so callers can index _listBottleneckData only after
            // checking for a positive count.
            get { return _listBottleneckData == null ? 0 : _listBottleneckData.Count; }
        }

        [CPMember(ByteKeyErrorKey, Max = MaxErrorKeyLength, JsonKey = JsonKeyErrorKey)]
        [DataMember]
        public string ErrorKey
        {
            get { return _errorKey; }
            set { ConfigParameter.SetMember(ref _errorKey, value, MaxErrorKeyLength, RandomizeErrorKeyKey); }
        }

        [CPMember(ByteKeyErrorValue, Max = MaxErrorValueLength, JsonKey = JsonKeyErrorValue)]
        [DataMember]
        public string ErrorValue
        {
            get { return _errorValue; }
            set { ConfigParameter.SetMember(ref _errorValue, value, MaxErrorValueLength, ClassName + ".ErrorValue"); }
        }

        [CPMember(ByteKeyErrorCode, JsonKey = JsonKeyErrorCode)]
        [DataMember]
        public ushort ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        public bool HasErrorCode
        {
            // An error code of 0 is the "no error code" value; the CSV, monitor and ToString
            // output all leave it blank.
            get { return 0 < _errorCode; }
        }

        public bool HasErrorKey
        {
            // Only null counts as missing; an empty string still reports true here.
            get { return _errorKey != null; }
        }

        public bool HasErrorValue
        {
            get { return _errorValue != null; }
        }

        public bool HasHostFailures
        {
            get { return _hostFailures != null; }
        }

        public override byte CurrentVersion
        {
            // Reports CurrentVersionValue to BaseVersionedData as the newest version this class
            // writes.
            get { return CurrentVersionValue; }
        }

        public object Key
        {
            // Returns the alert group item id boxed as an int.
            get { return _alertGroupItemId; }
        }
        #endregion
        #endregion

        #region IJsonReaderWriter implementation
        #region MsgPack Json Storage implementation
        /// <summary>
        /// Element counts of the positional JSON array per version. Version 1 has 8 elements
        /// (version, id, critical flag, trigger flag, trigger value, error code, error value, error
        /// key). Version 2 adds host failures, version 3 the step index, version 4 the alert type,
        /// version 6 three more (address, step name, bottlenecks), and version 7 the subtype.
        /// </summary>
        private const int JsonSizeV1 = 8;
        private const int JsonSizeV2 = 9;
        private const int JsonSizeV3 = 10;
        private const int JsonSizeV4 = 11;
        /// <summary>
        /// Equal to V4 because version 5 changes only the binary encoding of the error key and adds
        /// nothing to the JSON array.
        /// </summary>
        private const int JsonSizeV5 = 11;
        private const int JsonSizeV6 = 14;
        private const int JsonSizeV7 = 15;

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        {
            get
            {
                // Versions 7, 8 and 9 all map to 15 elements, because versions 8 and 9 change only
                // how existing values are encoded; versions 0 and 1 both give 8.
                byte version = Version;
                if (version > 6) return JsonSizeV7;
                if (version > 5) return JsonSizeV6;
                if (version > 4) return JsonSizeV5;
                if (version > 3) return JsonSizeV4;
                if (version > 2) return JsonSizeV3;
                return version > 1 ? JsonSizeV2 : JsonSizeV1;
            }
        }

        public virtual void Write(out JsonObject writer)
        {
            // Elements are appended in fixed order inside nested version thresholds, so the array
            // length equals JsonSize for that version and Read can consume it by position.
            List<JsonObject> jsonList = new List<JsonObject>(JsonSize);
            byte version = Version;
            jsonList.Add(new JsonObject(version));
            jsonList.Add(new JsonObject(_alertGroupItemId));
            jsonList.Add(new JsonObject(_isCritical));
            jsonList.Add(new JsonObject(_hasTriggerValue));
            // Before version 8 the trigger value is written as an int, which truncates toward
            // zero: 99.9 becomes 99.
            if (version > 7)
                jsonList.Add(new JsonObject(_triggerValue));
            else
                jsonList.Add(new JsonObject((int)_triggerValue));
            jsonList.Add(new JsonObject(_errorCode));
            jsonList.Add(new JsonObject(_errorValue));
            jsonList.Add(new JsonObject(_errorKey));
            if (version > 1)
            {
                // Host failures go in as one nested element, converted by
                // JsonObject.ConvertObjectToJsonObject even when null, so the element position is
                // kept.
                jsonList.Add(JsonObject.ConvertObjectToJsonObject(_hostFailures));
                if (version > 2)
                {
                    jsonList.Add(new JsonObject(_transactionStepIndex));
                    if (version > 3)
                    {
                        jsonList.Add(new JsonObject(_alertTypeId));
                        if (version > 5)
                        {
                            // A missing address is written as a null element rather than skipped,
                            // which keeps the step name and bottleneck positions fixed.
                            jsonList.Add(new JsonObject(_errorAddress != null ? _errorAddress.GetAddressBytes().ConvertByteArrayToHexString() : null));
                            jsonList.Add(new JsonObject(_transactionStepName));
                            jsonList.Add(JsonObject.ConvertListToJsonObject(_listBottleneckData));
                            if (version > 6)
                                jsonList.Add(new JsonObject(_alertSubTypeId));
                        }
                    }
                }
            }
            writer = new JsonObject(jsonList);
        }

        public virtual void Read(JsonObject reader)
        {
            // Only the version-1 minimum of 8 elements is checked here, because the true size is
            // known only after the version element is read.
            reader.ValidateArray(JsonSizeV1);
            // Do not validate the initial size, because it depends on the version for older versions
            var list = reader.ArrayObject;
            int icList = 0;
            // The version must be read first: JsonSize and every later branch depend on it, and
            // the full-size check on the next line uses it.
            this.Version = (byte)list[icList++].IntegerObject;
            reader.ValidateArray(JsonSize);
            byte version = Version;
            _alertGroupItemId = (int)list[icList++].IntegerObject;
            _isCritical = list[icList++].BooleanObject;
            _hasTriggerValue = list[icList++].BooleanObject;
            if (version > 7)
                _triggerValue = (float)list[icList++].FloatObject;
            else
                _triggerValue = (int)list[icList++].IntegerObject;
            _errorCode = (ushort)list[icList++].IntegerObject;
            // Both strings go through their properties, so the length limits apply to values read
            // from JSON as well.
            ErrorValue = list[icList++].StringObject;
            ErrorKey = list[icList++].StringObject;
            // Fields that only later versions carry are cleared first, so reading an older layout
            // into a reused instance does not keep values from an earlier read.
            _alertTypeId = 0;
            _alertSubTypeId = 0;
            _errorAddress = null;
            _hostFailures = null;
            _transactionStepIndex = 0;
            _transactionStepName = null;
            if (version > 1)
            {
                JsonObject.ConvertJsonObjectToObject(list[icList++], ref _hostFailures);
                if (version > 2)
                {
                    _transactionStepIndex = (byte)list[icList++].IntegerObject;
                    if (version > 3)
                    {
                        _alertTypeId = (byte)list[icList++].IntegerObject;
                        if (version > 5)
                        {
                            string errorAddress = list[icList++].StringObject;
                            // A null or empty hex string becomes a null address. Otherwise the
                            // decoded bytes go to new IPAddress, which accepts 4-byte IPv4 or
                            // 16-byte IPv6 arrays.
                            _errorAddress = errorAddress != null && 0 < errorAddress.Length ? new IPAddress(errorAddress.ConvertHexStringToByteArray()) : null;
                            TransactionStepName = list[icList++].StringObject;
                            JsonObject.ConvertJsonObjectToList(list[icList++], ref _listBottleneckData);
                            if (version > 6)
                                _alertSubTypeId = (ushort)list[icList++].IntegerObject;
                        }
                    }
                }
            }
        }
        #endregion

        #region IJsonReaderWriterDictionary implementation
        #region Json Keys
        /// <summary>
        /// Short names shared by the CPMember attributes and the dictionary Write/Read below.
        /// Renaming one would stop dictionaries written earlier from being read back into that
        /// member.
        /// </summary>
        private const string JsonKeyIsCritical = "C";
        private const string JsonKeyHasTriggerValue = "HTV";
        private const string JsonKeyAlertTypeId = "ATI";
        private const string JsonKeyAlertSubTypeId = "ASTI";
        private const string JsonKeyAlertSubTypeIdOld = "ASTIO";
        private const string JsonKeyTransactionStepIndex = "TSI";
        private const string JsonKeyAlertGroupItemId = "AGII";
        private const string JsonKeyTriggerValue = "TV";
        private const string JsonKeyErrorAddress = "EA";
        private const string JsonKeyBottleNeckData = "BND";
        private const string JsonKeyErrorKey = "EK";
        private const string JsonKeyErrorValue = "EV";
        private const string JsonKeyTransactionStepName = "TSN";
        private const string JsonKeyErrorCode = "EC";
        private const string JsonKeyHostFailures = "HF";
        #endregion

        #region Byte Keys
        /// <summary>
        /// Numeric member ids for the CPMember attributes, one distinct value from 1 to 15 per
        /// exposed property, including the old byte form of the subtype.
        /// </summary>
        private const byte ByteKeyIsCritical = 1;
        private const byte ByteKeyHasTriggerValue = 2;
        private const byte ByteKeyAlertTypeId = 3;
        private const byte ByteKeyAlertSubTypeIdOld = 4;
        private const byte ByteKeyTransactionStepIndex = 5;
        private const byte ByteKeyAlertGroupItemId = 6;
        private const byte ByteKeyTriggerValue = 7;
        private const byte ByteKeyErrorAddress = 8;
        private const byte ByteKeyBottleNeckData = 9;
        private const byte ByteKeyErrorKey = 10;
        private const byte ByteKeyErrorValue = 11;
        private const byte ByteKeyTransactionStepName = 12;
        private const byte ByteKeyErrorCode = 13;
        private const byte ByteKeyHostFailures = 14;
        private const byte ByteKeyAlertSubTypeId = 15;
        #endregion

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // The base class entries are written first. Unlike the positional and binary writers,
            // all 14 fields are then written whatever the version, with the two flags stored as 1
            // or 0.
            base.Write(writer);
            byte version = this.Version;

            JsonSerializationBuilder json = new JsonSerializationBuilder(writer);
            json.AddEntry(JsonKeyAlertGroupItemId, _alertGroupItemId)
                .AddEntry(JsonKeyIsCritical, _isCritical ? 1 : 0)
                .AddEntry(JsonKeyHasTriggerValue, _hasTriggerValue ? 1 : 0)
                .AddEntry(JsonKeyTriggerValue, _triggerValue)
                .AddEntry(JsonKeyErrorCode, _errorCode)
                .AddEntry(JsonKeyErrorValue, _errorValue)
                .AddEntry(JsonKeyErrorKey, _errorKey)
                .AddEntry(JsonKeyHostFailures, _hostFailures)
                .AddEntry(JsonKeyTransactionStepIndex, _transactionStepIndex)
                .AddEntry(JsonKeyAlertTypeId, _alertTypeId)
                .AddEntry(JsonKeyErrorAddress, _errorAddress)
                .AddEntry(JsonKeyTransactionStepName, _transactionStepName)
                .AddEntry(JsonKeyBottleNeckData, _listBottleneckData)
                .AddEntry(JsonKeyAlertSubTypeId, _alertSubTypeId);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // The base Read runs first so that Version is already set when it is read on the next
            // line.
            base.Read(reader);
            var version = Version;

            var json = new JsonDeserializer(reader);
            _alertGroupItemId = json.GetInt(JsonKeyAlertGroupItemId);
            _isCritical = json.GetBool(JsonKeyIsCritical);
            _hasTriggerValue = json.GetBool(JsonKeyHasTriggerValue);
            // Dictionaries from versions before 8 hold the trigger value as an integer, mirroring
            // the narrower type the other layouts used then.
            if (version > 7)
                _triggerValue = json.GetFloat(JsonKeyTriggerValue);
            else
                _triggerValue = json.GetInt(JsonKeyTriggerValue);
            _errorCode = json.GetUShort(JsonKeyErrorCode);
            ErrorValue = json.GetString(JsonKeyErrorValue);
            ErrorKey = json.GetString(JsonKeyErrorKey);
            // A missing host-failures entry yields null through the supplied default.
            _hostFailures = json.Get(JsonKeyHostFailures, (HostFailureData)null);
            _transactionStepIndex = json.GetByte(JsonKeyTransactionStepIndex);
            _alertTypeId = json.GetByte(JsonKeyAlertTypeId);
			_errorAddress = json.GetIPAddress(JsonKeyErrorAddress, (IPAddress)null);
			_transactionStepName = json.GetString(JsonKeyTransactionStepName);
            json.GetListWithObjects(JsonKeyBottleNeckData, out _listBottleneckData, null, TransactionStepNameMaxLength);
            // Before version 9 the subtype is read as a byte, matching the width the binary layout
            // used for versions 7 and 8.
            if (version > 8)
                _alertSubTypeId = json.GetUShort(JsonKeyAlertSubTypeId);
            else
                _alertSubTypeId = json.GetByte(JsonKeyAlertSubTypeId);
        }
        #endregion
        #endregion
        #region IMonitor overrides

        public override string GetMonitorHeader(MonitorFormat format)
        {
            // Fifteen header cells, in the same order as the cells GetMonitorContent emits; adding
            // a column means changing both.
            var sb = new HtmlWriter();
            sb.Table().Tr()
                .Th("Version")
                .Th().Nobr("Alert-Group-Item-ID").ThEnd()
                .Th().Nobr("Alert-Type").ThEnd()
                .Th().Nobr("Alert-Sub-Type").ThEnd()
                .Th().Nobr("Is-Critical?").ThEnd()
                .Th().Nobr("Has-Trigger-Value?").ThEnd()
                .Th().Nobr("Trigger-Value").ThEnd()
                .Th().Nobr("Error-Code").ThEnd()
                .Th().Nobr("Error-Key").ThEnd()
                .Th().Nobr("Error-Value").ThEnd()
                .Th().Nobr("Error-Address").ThEnd()
                .Th().Nobr("Host-Failures").ThEnd()
                .Th().Nobr("Transaction-Step").ThEnd()
                .Th().Nobr("Transaction-Step-Name").ThEnd()
                .Th("Bottlenecks")
                .TrEnd();
            return sb.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            // Zero, null or empty values are rendered as a non-breaking space, so every row keeps
            // all 15 cells.
            var sb = new HtmlWriter();
            sb.Tr()
                .Td(Version)
                .Td(_alertGroupItemId)
                .Td(0 < _alertTypeId ? string.Format(CultureInfo.InvariantCulture, "{0}", (AvailableAlertType) _alertTypeId) : StringConstants.HtmlNoBreakSpace)
                .Td(0 < _alertSubTypeId ? string.Format(CultureInfo.InvariantCulture, "{0}", (AvailableAlertSubtype)_alertSubTypeId) : StringConstants.HtmlNoBreakSpace)
                .Td(_isCritical)
                .Td(_hasTriggerValue)
                .Td(_hasTriggerValue ? string.Format("{0:n2}", _triggerValue) : StringConstants.HtmlNoBreakSpace)
                .Td(0 < _errorCode ? _errorCode.ToString(CultureInfo.InvariantCulture) : StringConstants.HtmlNoBreakSpace)
                .Td(_errorKey != null ? _errorKey : StringConstants.HtmlNoBreakSpace)
                .Td(_errorValue != null ? _errorValue : StringConstants.HtmlNoBreakSpace)
                .Td(_errorAddress != null ? _errorAddress.ToString() : StringConstants.HtmlNoBreakSpace)
                .Td(_hostFailures != null ? _hostFailures.GetMonitorContent(format) : StringConstants.HtmlNoBreakSpace)
                .Td(0 < _transactionStepIndex ? _transactionStepIndex.ToString(CultureInfo.InvariantCulture) : StringConstants.HtmlNoBreakSpace)
                .Td(!string.IsNullOrEmpty(_transactionStepName) ? _transactionStepName : StringConstants.HtmlNoBreakSpace)
                .Td(0 < CountBottleneckData ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listBottleneckData) : StringConstants.HtmlNoBreakSpace)
                .TrEnd();
            return sb.ToString();
        }
        #endregion
        #region Binary Implementation
        public virtual object Clone()
        {
            // Returns a deep copy through the copy constructor, with separate host-failure and
            // bottleneck instances.
            return new SyntheticNodeTriggeredAlertGroupItemData(this);
        }

        public override void Write(BinaryWriter writer)
        {
            // After the base fields, the order written here is fixed, and Read must consume it
            // identically for the same version.
            base.Write(writer);
            byte version = Version;
            writer.Write(_alertGroupItemId);
            writer.Write(_isCritical);
            writer.Write(_hasTriggerValue);
            // Version 8 and later store a 4-byte float; earlier versions store an int32 truncated
            // from it, so 99.9 is written as 99.
            if (version > 7)
                writer.Write(_triggerValue);
            else
                writer.Write((int)_triggerValue);
            writer.Write(_errorCode);
            writer.WriteVarString1(_errorValue);
            // From version 5 the error key uses WriteVarString2 instead of WriteVarString1, which
            // fits its 512-character limit. This is the only change version 5 makes.
            if (version > 4)
                writer.WriteVarString2(_errorKey);
            else
                writer.WriteVarString1(_errorKey);
            if (version > 1)
            {
                writer.WriteObject(_hostFailures);
                if (version > 2)
                {
                    writer.Write(_transactionStepIndex);
                    if (version > 3)
                    {
                        writer.Write(_alertTypeId);
                        if (version > 5)
                        {
                            // The address is written as its raw bytes, 4 for IPv4 or 16 for IPv6,
                            // or as null when absent.
                            writer.WriteVarBinary1(_errorAddress != null ? _errorAddress.GetAddressBytes() : null);
                            writer.WriteVarString1(_transactionStepName);
                            writer.WriteCollection1(_listBottleneckData);
                            if (version > 6)
                            {
                                // Versions 7 and 8 write one byte; the cast keeps only the low 8
                                // bits, so a subtype of 300 is written as 44. Version 9 writes the
                                // full ushort.
                                if (version > 8)
                                    writer.Write(_alertSubTypeId);
                                else
                                    writer.Write((byte) _alertSubTypeId);
                            }
                        }
                    }
                }
            }
        }

        public override void Read(BinaryReader reader)
        {
            // The base Read supplies Version, and every branch below depends on it.
            base.Read(reader);
            byte version = Version;
            _alertGroupItemId = reader.ReadInt32();
            _isCritical = reader.ReadBoolean();
            _hasTriggerValue = reader.ReadBoolean();
            if (version > 7)
                _triggerValue = reader.ReadSingle();
            else
                _triggerValue = reader.ReadInt32();
            _errorCode = reader.ReadUInt16();
            BinaryFileUtility.ReadVarString1(reader, ref _errorValue);
            if (version > 4)
                BinaryFileUtility.ReadVarString2(reader, ref _errorKey);
            else
                BinaryFileUtility.ReadVarString1(reader, ref _errorKey);
            // Fields that older layouts lack are reset first, so a reused instance ends up with
            // defaults rather than stale values for them.
            _alertTypeId = 0;
            _alertSubTypeId = 0;
            _errorAddress = null;
            _hostFailures = null;
            _listBottleneckData = null;
            _transactionStepIndex = 0;
            _transactionStepName = null;
            if (version > 1)
            {
                // Host failures are read before the version-3 fields, matching the write order.
                BinaryFileUtility.ReadObject(reader, ref _hostFailures, false);
                if (version > 2)
                {
                    _transactionStepIndex = reader.ReadByte();
                    if (version > 3)
                    {
                        _alertTypeId = reader.ReadByte();
                        if (version > 5)
                        {
                            byte[] errorAddress = null;
                            BinaryFileUtility.ReadVarBinary1(reader, ref errorAddress, true);
                            // The bytes read back go straight to new IPAddress; a null byte array
                            // leaves the address null.
                            _errorAddress = errorAddress != null ? new IPAddress(errorAddress) : null;
                            BinaryFileUtility.ReadVarString1(reader, ref _transactionStepName);
                            // The bottleneck list is filled in place from the stream, mirroring
                            // WriteCollection1 on the write side.
                            BinaryFileUtility.ReadList1(reader, ref _listBottleneckData);
                            if (version > 6)
                            {
                                if (version > 8)
                                    _alertSubTypeId = reader.ReadUInt16();
                                else
                                    _alertSubTypeId = reader.ReadByte();
                            }
                        }
                    }
                }
            }
        }

        public bool Equals(SyntheticNodeTriggeredAlertGroupItemData other)
        {
            // Error addresses are compared by their text form, so two separate IPAddress instances
            // of the same address are equal. A null bottleneck list and an empty one are equal,
            // since both have a count of 0.
            bool ret = base.Equals(other) &&
                _isCritical.Equals(other._isCritical) &&
                _hasTriggerValue.Equals(other._hasTriggerValue) &&
                _alertGroupItemId.Equals(other._alertGroupItemId) &&
                _alertTypeId.Equals(other._alertTypeId) &&
                _alertSubTypeId.Equals(other._alertSubTypeId) &&
                _triggerValue.Equals(other._triggerValue) &&
                _errorCode.Equals(other._errorCode) &&
                string.Equals(_errorKey, other._errorKey) &&
                string.Equals(_errorValue, other._errorValue) &&
                ((_errorAddress == null && other._errorAddress == null) || (_errorAddress != null && other._errorAddress != null && string.Equals(_errorAddress.ToString(), other._errorAddress.ToString()))) &&
                ObjectUtility.Equals(_hostFailures, other._hostFailures) &&
                _transactionStepIndex.Equals(other._transactionStepIndex) &&
                CountBottleneckData.Equals(other.CountBottleneckData);
            int countBottlenecks = CountBottleneckData;
            // Records are walked only when everything else, including the counts, already matched.
            // They are compared by index, so the same records in a different order make the
            // objects unequal.
            if (ret && 0 < countBottlenecks)
            {
                for (int Count = 0; Count < countBottlenecks; Count++)
                {
                    ret = _listBottleneckData[Count].Equals(other._listBottleneckData[Count]);
                    if (!ret)
                        break;
                }
            }
            return ret;
        }

        #endregion
        #region Randomize Implementation

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first because every branch below uses it to choose which fields
            // to fill.
            Version = (byte)RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;
            _isCritical = RandomizeUtility.RandomBoolean(parameters, RandomizeIsCritical);
            _hasTriggerValue = RandomizeUtility.RandomBoolean(parameters, RandomizeHasTriggerValue);
            // Host failures can appear only when there is no trigger value and the version is
            // above 1; otherwise that parameter is not drawn at all.
            bool isHostFailures = !_hasTriggerValue && version > 1 ? RandomizeUtility.RandomBoolean(parameters, RandomizeHasHostFailureData) : false;
            
            _alertGroupItemId = RandomizeUtility.RandomInt(parameters, RandomizeAlertGroupItemId);
            // Everything is cleared first so only the fields chosen below hold values, whatever
            // the instance held before.
            _alertTypeId = 0;
            _alertSubTypeId = 0;
            _errorAddress = null;
            _errorCode = 0;
            _errorKey = null;
            _errorValue = null;
            _hostFailures = null;
            _listBottleneckData = null;
            _transactionStepIndex = 0;
            _transactionStepName = null;
            _triggerValue = 0;
            // Three mutually exclusive shapes follow: a trigger value with an error key and value,
            // host failures alone, or an error code.
            if (_hasTriggerValue)
            {
                // Using Trigger Value
                _triggerValue = version > 7 ? RandomizeUtility.RandomFloat(parameters, RandomizeTriggerValue) : RandomizeUtility.RandomInt(parameters, RandomizeTriggerValue);
                _errorKey = RandomizeUtility.RandomString(parameters, RandomizeErrorKey);
                _errorValue = RandomizeUtility.RandomString(parameters, RandomizeErrorValueResponse);
            }
            else
            {
                // Using original strings
                if (isHostFailures)
                {
                    _hostFailures = new HostFailureData();
                    _hostFailures.Randomize(parameters);
                }
                else
                {
                    _errorCode = RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);
                    // Only this code also gets an error value; any other code leaves _errorValue
                    // null.
                    if (_errorCode == 50014) // timeout response
                        _errorValue = RandomizeUtility.RandomString(parameters, RandomizeErrorValueResponse);
                }
            }
            // transaction alerts...
            if (version > 2)
            {
                _transactionStepIndex = RandomizeUtility.RandomByte(parameters, RandomizeTransactionStepIndex);
                if (version > 3)
                {
                    _alertTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAlertTypeId);
                    if (version > 5)
                    {
                        // Four bytes drawn from the same parameter are formatted as a dotted IPv4
                        // string and parsed.
                        string errAddress = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", RandomizeUtility.RandomByte(parameters, RandomizeErrorAddress), RandomizeUtility.RandomByte(parameters, RandomizeErrorAddress), RandomizeUtility.RandomByte(parameters, RandomizeErrorAddress), RandomizeUtility.RandomByte(parameters, RandomizeErrorAddress));
                        // If the parse fails, TryParse leaves _errorAddress null.
                        IPAddress.TryParse(errAddress, out _errorAddress);
                        // A step name is drawn only for a non-zero step index; index 0 keeps a
                        // null name.
                        if (0 < _transactionStepIndex)
                            TransactionStepName = RandomizeUtility.RandomString(parameters, RandomizeTransactionStepName);
                        // The number of bottleneck records comes from
                        // RandomizeCountTopBottlenecks, and RandomizeList fills the list with
                        // randomized items.
                        RandomizeUtility.RandomizeList(ref _listBottleneckData, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountTopBottlenecks), true);
                        if (version > 6)
                            _alertSubTypeId = (ushort)FeederAlertGroupItem.GetRandomizedAlertSubTypeByAlertType((AvailableAlertType) _alertTypeId, parameters);
                    }
                }
            }
        }
        #endregion

        public override void ValidateVersion()
        {
            // Version validation extends to the nested host-failure object when it is present and
            // to each bottleneck record.
            base.ValidateVersion();
            _hostFailures?.ValidateVersion();
            BinaryFileUtility.ValidateListVersion(_listBottleneckData);
        }

        #region For Debugging

        [SuppressMessage("Microsoft.Design", "CA1024")]
        public string GetCsvData()
        {
            // Eleven values in the same order as GetCsvHeader. Absent or zero values become empty
            // fields, the critical flag becomes Y or empty, and the trigger value uses two fixed
            // decimals in invariant culture.
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}" + StringConstants.CRLF,
                _alertGroupItemId,
                _alertTypeId,
                _alertSubTypeId,
                _hasTriggerValue ? string.Format(CultureInfo.InvariantCulture, "{0:f2}", _triggerValue) : string.Empty,
                _isCritical ? "Y" : string.Empty,
                0 < _errorCode ? _errorCode.ToString(CultureInfo.InvariantCulture) : string.Empty,
                _errorKey != null ? TextFile.EscapeString(_errorKey, ',', '\"') : string.Empty,
                _errorValue ?? string.Empty,
                _errorAddress != null ? _errorAddress.ToString() : string.Empty,
                _hostFailures != null ? _hostFailures.ToString() : string.Empty,
                0 < _transactionStepIndex ? _transactionStepIndex.ToString(CultureInfo.InvariantCulture) : string.Empty
                );
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Parts are added only for values that are present, e.g. id 7, trigger value 12.5,
            // critical and nothing else gives "id=7, trig_value=12.50, crit=y".
            sb.AppendFormat(CultureInfo.InvariantCulture, "id={0}", _alertGroupItemId);
            if (0 < _alertTypeId)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", type={0}", (AvailableAlertType) _alertTypeId);
                // The subtype is printed only when the alert type is non-zero, even if the subtype
                // itself is set.
                if (0 < _alertSubTypeId)
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", sub_type={0}", (AvailableAlertSubtype)_alertSubTypeId);
            }
            if (_hasTriggerValue)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", trig_value={0:f2}", _triggerValue);
            if (_isCritical)
                sb.Append(", crit=y");
            if (0 < _errorCode)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", err_code={0}", _errorCode);
            if (_errorKey != null)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", err_key={0}", _errorKey);
            if (_errorValue != null)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", err_value={0}", _errorValue);
            if (_hostFailures != null)
            {
                HostFailureDataItem worstHost;
                // Host failures are described only when GetHostWithMostFailures reports a worst
                // host. The text then shows the host count and that host.
                if (_hostFailures.GetHostWithMostFailures(out worstHost))
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", failed_hosts={0}, worst={1}", _hostFailures.CountHosts, worstHost);
            }
            // A step index of 0 is left out, consistent with the CSV and monitor output.
            if (0 < _transactionStepIndex)
                sb.AppendFormat(CultureInfo.InvariantCulture, ", step={0}", _transactionStepIndex);
            return sb.ToString();
        }
        #endregion
    }
}
