/*
 * Holds one Wi-Fi synthetic test step's measurements, its step name, name hash and step index,
 * plus an optional chain of following steps of the same type. It reads and writes this as a
 * versioned binary record, as JSON and as XML. Each path handles the base fields first, then the
 * nested WifiData and step fields, and last recurses into the next step, so a chain is processed
 * from head to tail. Update fills the object from test results, either by copying one step or by
 * summing a whole transaction chain and averaging it by its step count. Metric, dimension and
 * macro lookups read from WifiData and pass unknown keys to the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{

public class SyntheticNodeWifiRawData  : BaseSyntheticNodeRawData, IEquatable<SyntheticNodeWifiRawData>, ISyntheticTestRawStepData
{
    /// <summary>
    /// Randomize draws VersionWifi through this parameter, so randomized objects can use any binary
    /// layout version it allows.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersionWifi   = new RandomizeParameter("SyntheticNodeWifiRawData.Version", 3);
    /// <summary>
    /// Randomize uses this for its random boolean that decides whether a randomized step gets a
    /// following step.
    /// </summary>
    private static readonly RandomizeParameter RandomizeHasNextStep   = new RandomizeParameter("SyntheticNodeWifiRawData.HasNextStep", 0, 0, 0, 0, 1);

    /// <summary>
    /// Binary layout version written by default: versions above 1 add the step name when no hash
    /// exists, and versions above 2 add the nullable step index.
    /// </summary>
    public const byte CurrentVersionValueWifi = 3;
    public const string ClassName = "SyntheticNodeWifiRawData";
    /// <summary>
    /// Same key text as RandomizeVersionWifi; GetVersionParameters passes it to RandomizeUtility to
    /// find the Wi-Fi version entry in a parameter dictionary.
    /// </summary>
    public const string RandomizeVersionWifiKey  = "SyntheticNodeWifiRawData.Version";
    public const string RandomizeHasNextStepKey = "SyntheticNodeWifiRawData.HasNextStep";

    #region JSON KEYS
    /// <summary>
    /// These keys name the entries of the nested JSON object and also the child elements of the XML
    /// Wifi node.
    /// </summary>
    private const string JsonKeyConnectionDuration = "ConnectionDuration"; 
    private const string JsonKeyMacAddress         = "MacAddress";         
    private const string JsonKeyMaxReceiveRate     = "MaxReceiveRate";     
    private const string JsonKeyMaxTransmitRate    = "MaxTransmitRate";    
    private const string JsonKeySignalStrength     = "SignalStrength";     
    private const string JsonKeySignalQuality      = "SignalQuality";      
    private const string JsonKeyRssi               = "RSSI";           
    private const string JsonKeyRssiMax            = "RSSIMax";        
    private const string JsonKeySsid               = "SSID";               
    private const string JsonKeyChannel            = "Channel";            
    private const string JsonKeyFrequency          = "Frequency";          
    private const string JsonKeyIp4Address         = "IP4Address";         
    private const string JsonKeyIp6Address         = "IP6Address";         
    private const string JsonKeyMode               = "Mode";               
    private const string JsonKeyReceivedBytes      = "ReceivedBytes";      
    private const string JsonKeyTransmittedBytes   = "TransmittedBytes";   
    private const string JsonKeySecurityType       = "SecurityType";       

    /// <summary>
    /// NextStep holds the recursively serialized following step; Wifi holds the nested object with
    /// the measurement fields.
    /// </summary>
    private const string JsonKeyNextStep = "NextStep";
    private const string JsonKeyWifi     = "Wifi";
    #endregion

    /// <summary>
    /// Reading overwrites this with the stored version, and that value decides which optional
    /// binary fields follow.
    /// </summary>
    private byte _versionWifi = CurrentVersionValueWifi;

    /// <summary>
    /// The shown code never stores null here: the constructors create or copy it, the WifiData
    /// setter ignores null, and Update replaces it only with a copy of a non-null source.
    /// </summary>
    private WifiData _wifiData;

    /// <summary>
    /// The private setter sends every assignment through ValidateVersionForReading against
    /// CurrentVersionValueWifi; ReadNoEndOfRecord and Randomize both assign through it.
    /// </summary>
    public  byte VersionWifi { get { return _versionWifi;}      private set { _versionWifi = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueWifi); }}
    /// <summary>
    /// Assigning null is silently ignored, so the current WifiData stays in place.
    /// </summary>
    public  WifiData WifiData { get { return _wifiData; } set { if (value != null) _wifiData = value; } }
    public  string TransactionCommandFailure { get; set; }

    public override byte JsonVersion { get { return 1; } }

    /// <summary>
    /// Null when the step name is null or empty, or when its hash comes out as zero; while it holds
    /// a value the binary format stores only the hash and not the name.
    /// </summary>
    private ulong? _hashDJB2StepName;
    public override ulong? HashDJB2StepName { get { return _hashDJB2StepName; } }

    private SyntheticNodeWifiRawData _nextStepRawData;
    /// <summary>
    /// The setter uses an explicit cast, so any value that is not a SyntheticNodeWifiRawData or
    /// null throws InvalidCastException.
    /// </summary>
    public ISyntheticTestRawStepData NextStepData { get { return _nextStepRawData; } set { _nextStepRawData = (SyntheticNodeWifiRawData)value;} }
    public override BaseSyntheticNodeRawData NextStepObject { get { return _nextStepRawData;} }

    /// <summary>
    /// Builds a new list on each call, with the Wi-Fi and step dimensions first and the base class
    /// dimensions appended after them.
    /// </summary>
    public override List<AvailableLightCustomReportNonDateKey>  RegisteredDimensions 
    {
        get { var list = new List<AvailableLightCustomReportNonDateKey>();
              list.Add(AvailableLightCustomReportNonDateKey.WifiMacAddress);
              list.Add(AvailableLightCustomReportNonDateKey.WifiSsid);
              list.Add(AvailableLightCustomReportNonDateKey.StepHash);
              list.Add(AvailableLightCustomReportNonDateKey.StepName);
              list.Add(AvailableLightCustomReportNonDateKey.StepNameWithIndex);
              list.AddRange(base.RegisteredDimensions); 
              return list;
        }
    }
    /// <summary>
    /// Also builds a new list on each call, with the eight Wi-Fi metrics ahead of the base class
    /// metrics.
    /// </summary>
    public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
    {
        get { var list = new List<AvailablePartitionTestReportMetricType>(); 
              list.Add(AvailablePartitionTestReportMetricType.ConnectionDuration);
              list.Add(AvailablePartitionTestReportMetricType.MaxReceiveRate);
              list.Add(AvailablePartitionTestReportMetricType.MaxTransmitRate);
              list.Add(AvailablePartitionTestReportMetricType.SignalQuality);
              list.Add(AvailablePartitionTestReportMetricType.SignalStrength);
              list.Add(AvailablePartitionTestReportMetricType.LinkQuality);
              list.Add(AvailablePartitionTestReportMetricType.Rssi);
              list.Add(AvailablePartitionTestReportMetricType.RssiMax);
              list.AddRange(base.RegisteredMetrics);
              return list;
        }
    }

    /// <summary>
    /// The setter validates the name, cuts it to 64 characters and hashes the result, so the hash
    /// always matches the stored text; for example, a 70-character name keeps its first 64
    /// characters and is hashed in that form.
    /// </summary>
    public string   StepName
    {
        get { return _stepName; }
        set
        {
            _stepName = value;
            // A null or empty name is stored as given, and the hash is cleared.
            if (!string.IsNullOrEmpty(_stepName))
            {
                _stepName = ValidatePathOrStepName(_stepName);
                if (_stepName.Length > 64)
                    _stepName = _stepName.Substring(0, 64);
                _hashDJB2StepName = HashUtility.DJB2_64(_stepName);
                // A zero hash is treated as no hash, so the full name gets serialized instead.
                if (_hashDJB2StepName.Value == 0)
                    _hashDJB2StepName = null;
            }
            else
                _hashDJB2StepName = null;
        }
    }
    private string  _stepName;

    /// <summary>
    /// 1-based position of this step in its transaction, computed by Update; null when unknown or
    /// when the object holds a summed transaction.
    /// </summary>
    public override ushort? StepNameIndex { get { return _stepNameIndex; } }
    private ushort? _stepNameIndex;

    public SyntheticNodeWifiRawData()
    {
        _wifiData = new WifiData();
    }

    /// <summary>
    /// Deep copy: WifiData is copied, and the next-step chain is copied recursively, one
    /// constructor call per step.
    /// </summary>
    public SyntheticNodeWifiRawData(SyntheticNodeWifiRawData copyFrom) : base(copyFrom)
    {
        _versionWifi = copyFrom._versionWifi;
        _stepName = copyFrom._stepName;
        _hashDJB2StepName = copyFrom._hashDJB2StepName;
        _stepNameIndex = copyFrom._stepNameIndex;
        _wifiData = new WifiData(copyFrom._wifiData);
        if (copyFrom._nextStepRawData != null)
            _nextStepRawData = new SyntheticNodeWifiRawData(copyFrom._nextStepRawData);
    }

    /// <summary>
    /// Applies the base class version handling to the parameters first, then RandomizeUtility's
    /// handling of the Wi-Fi version key against CurrentVersionValueWifi.
    /// </summary>
    public static IDictionary<string,RandomizeParameter> GetVersionParameters (byte version, IDictionary<string,RandomizeParameter> parameters)
    {
        var validatedParameters = BaseSyntheticNodeRawData.GetVersionParameters(version, parameters);
        return RandomizeUtility.GetVersionParameters(version, validatedParameters, CurrentVersionValueWifi, RandomizeVersionWifiKey);
    }

    /// <summary>
    /// Goes through the copy constructor, so the clone owns its own WifiData and next-step chain.
    /// </summary>
    public override object Clone()
    {
        return new SyntheticNodeWifiRawData(this);
    }

    /// <summary>
    /// Factory used by the JSON and XML readers and by Randomize to build the following step; a
    /// derived class can override it to chain its own type.
    /// </summary>
    protected virtual SyntheticNodeWifiRawData CreateNextStepRawData()
    {
        return new SyntheticNodeWifiRawData();
    }

    #region Common IO
    /// <summary>
    /// Field order is base fields, version byte, nullable hash, WifiData, then fields that depend
    /// on the version, then the next step; ReadNoEndOfRecord must read them in exactly this order.
    /// </summary>
    public override void WriteNoEndOfRecord(BinaryWriter writer)
    {
        base.WriteNoEndOfRecord(writer);

        // ValidateVersionForWriting takes the version by ref and returns the byte that is written,
        // so the version checks below test the value as it stands after that call.
        writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionWifi, CurrentVersionValueWifi));
        BinaryFileUtility.WriteNullable(writer, _hashDJB2StepName);
        _wifiData.Write(writer);

        if (_versionWifi > 1)
        {
            if (!_hashDJB2StepName.HasValue) // _hashDJB2StepName WILL BE NULL WHEN THE HASH VALUE IS ZERO
                BinaryFileUtility.WriteVarString1(writer, _stepName);

            if (_versionWifi > 2)
                BinaryFileUtility.WriteNullable(writer, _stepNameIndex);
        }

        // The following step is written last, as a nested object, so the whole chain ends up
        // inside this one record.
        BinaryFileUtility.WriteObject(writer, _nextStepRawData);
    }
    /// <summary>
    /// Mirrors WriteNoEndOfRecord field for field; if the two orders differ, every later field in
    /// the stream is read wrong.
    /// </summary>
    public override void ReadNoEndOfRecord(BinaryReader reader)
    {
        base.ReadNoEndOfRecord(reader);

        // Goes through the VersionWifi setter, so the stored version is validated before it
        // decides which fields are read.
        VersionWifi = reader.ReadByte();
        BinaryFileUtility.ReadNullable(reader, out _hashDJB2StepName);
        _wifiData.Read(reader);

        // Cleared first so that records of older versions, which lack these fields, leave no
        // values from an earlier read.
        _stepName = null;
        _stepNameIndex = null;
        if (_versionWifi > 1)
        {
            if (!_hashDJB2StepName.HasValue) // _hashDJB2StepName WILL BE NULL WHEN THE HASH VALUE IS ZERO
                BinaryFileUtility.ReadVarString1(reader, ref _stepName);

            if (_versionWifi > 2)
                BinaryFileUtility.ReadNullable(reader, out _stepNameIndex);
        }

        BinaryFileUtility.ReadObject(reader, ref _nextStepRawData, false);
    }

    /// <summary>
    /// Base fields are written first, then every WifiData field into one nested object under the
    /// Wifi key; the two enum fields are stored as nullable bytes.
    /// </summary>
    public override void Write(IDictionary<string, JsonObject> writer)
    {
        base.Write(writer);

        var serializer = new JsonSerializationBuilder();
        serializer
            .AddEntry(   JsonKeyConnectionDuration, _wifiData.ConnectionDuration )
            .AddEntry(   JsonKeyMacAddress,         _wifiData.MacAddress         )
            .AddEntry(   JsonKeyMaxReceiveRate,     _wifiData.MaxReceiveRate     )
            .AddEntry(   JsonKeyMaxTransmitRate,    _wifiData.MaxTransmitRate    )
            .AddEntry(   JsonKeySignalQuality,      _wifiData.SignalQuality      )
            .AddEntry(   JsonKeySignalStrength,     _wifiData.SignalStrength     )
            .AddEntry(   JsonKeySsid,               _wifiData.Ssid               )
            .AddEntry(   JsonKeyChannel,            _wifiData.Channel            )
            .AddEntry(   JsonKeyFrequency,          _wifiData.Frequency          )
            .AddEntry(   JsonKeyIp4Address,         _wifiData.Ip4Address         )
            .AddEntry(   JsonKeyIp6Address,         _wifiData.Ip6Address         )
            .AddEntry(   JsonKeyMode,               (byte?)_wifiData.Mode        )
            .AddEntry(   JsonKeyReceivedBytes,      _wifiData.ReceivedBytes      ) 
            .AddEntry(   JsonKeySecurityType,       (byte?)_wifiData.SecurityType) 
            .AddEntry(   JsonKeyTransmittedBytes,   _wifiData.TransmittedBytes   ) 
            .AddEntry(   JsonKeyRssi,               _wifiData.Rssi               )
            .AddEntry(   JsonKeyRssiMax,            _wifiData.RssiMax            );
        writer[JsonKeyWifi] = serializer.JsonObject;

        // The following step is serialized recursively into its own JSON object; no NextStep key
        // is written at the end of the chain.
        if (_nextStepRawData != null)
        {
            JsonObject jsonNextStep;
            _nextStepRawData.Write(out jsonNextStep);
            writer[JsonKeyNextStep] = jsonNextStep;
        }
    }
    /// <summary>
    /// Fills every WifiData field from the nested Wifi object and then reads the chain recursively
    /// through CreateNextStepRawData.
    /// </summary>
    public override void Read(IDictionary<string, JsonObject> reader)
    {
        base.Read(reader);

        // Copies the ErrorCode set by base.Read into WifiData before its fields are filled.
        _wifiData.ErrorCode = ErrorCode;

        // The dictionary indexer throws KeyNotFoundException when the Wifi key is missing, so a
        // Wifi object is required here.
        var dictWifi = reader[JsonKeyWifi].DictionaryObject;
        var deWifi   = new JsonDeserializer(dictWifi);
        _wifiData.ConnectionDuration = deWifi.GetIntNullable(JsonKeyConnectionDuration);
        _wifiData.MacAddress         = deWifi.GetString(JsonKeyMacAddress);
        _wifiData.MaxReceiveRate     = deWifi.GetFloatNullable(JsonKeyMaxReceiveRate);
        _wifiData.MaxTransmitRate    = deWifi.GetFloatNullable(JsonKeyMaxTransmitRate);
        _wifiData.SignalQuality      = deWifi.GetFloatNullable(JsonKeySignalQuality);
        _wifiData.SignalStrength     = deWifi.GetIntNullable(JsonKeySignalStrength);
        _wifiData.Ssid               = deWifi.GetString(JsonKeySsid);
        _wifiData.Channel            = deWifi.GetByteNullable(JsonKeyChannel);
        _wifiData.Frequency          = deWifi.GetFloatNullable(JsonKeyFrequency);
        _wifiData.Ip4Address         = deWifi.GetIPAddress(JsonKeyIp4Address);
        _wifiData.Ip6Address         = deWifi.GetIPAddress(JsonKeyIp6Address);
        _wifiData.Mode               = (AvailableWifiModeType?)deWifi.GetByteNullable(JsonKeyMode);
        _wifiData.ReceivedBytes      = deWifi.GetIntNullable(JsonKeyReceivedBytes);
        _wifiData.SecurityType       = (AvailableWifiSecurityType?)deWifi.GetByteNullable(JsonKeySecurityType);
        _wifiData.TransmittedBytes   = deWifi.GetIntNullable(JsonKeyTransmittedBytes);
        _wifiData.Rssi               = (ushort?)deWifi.GetByteNullable(JsonKeyRssi);
        _wifiData.RssiMax            = (ushort?)deWifi.GetByteNullable(JsonKeyRssiMax);

        JsonObject jsonNextStep;
        // When NextStep is absent, nothing is assigned, and any following step already held stays
        // in place.
        if (reader.TryGetValue(JsonKeyNextStep, out jsonNextStep))
        {
            _nextStepRawData = CreateNextStepRawData();
            _nextStepRawData.Read(jsonNextStep);
        }
    }

    /// <summary>
    /// Writes only fields that hold a value, and strings only when they are not empty, so a missing
    /// element stands for null when the XML is read back.
    /// </summary>
    public override void Write(XmlNode parent, XmlDocument document)
    {
        base.Write(parent, document);

        var xmlNodeWifi = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyWifi);

        int? intVal = _wifiData.ConnectionDuration;
        if (intVal != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyConnectionDuration, intVal.Value);

        string stringVal = _wifiData.MacAddress;
        if (!string.IsNullOrEmpty(stringVal))
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyMacAddress, stringVal);

        float? floatVal = _wifiData.MaxReceiveRate;
        if (floatVal != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyMaxReceiveRate, floatVal.Value);

        floatVal = _wifiData.MaxTransmitRate;
        if (floatVal != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyMaxTransmitRate, floatVal.Value);

        floatVal = _wifiData.SignalQuality;
        if (floatVal != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeySignalQuality, floatVal.Value);

        intVal = _wifiData.SignalStrength;
        if (intVal != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeySignalStrength, intVal.Value);

        stringVal = _wifiData.Ssid;
        if (!string.IsNullOrEmpty(stringVal))
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeySsid, stringVal);

        byte? byteVal = _wifiData.Channel;
        if (byteVal != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyChannel, byteVal.Value);

        floatVal = _wifiData.Frequency;
        if (floatVal != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyFrequency, floatVal.Value);

        // IP addresses are written as text and turned back into IPAddress objects by
        // IPAddress.TryParse in Read.
        var ipAddress = _wifiData.Ip4Address;
        if (ipAddress != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyIp4Address, ipAddress.ToString());

        ipAddress = _wifiData.Ip6Address;
        if (ipAddress != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyIp6Address, ipAddress.ToString());

        var wifiMode = _wifiData.Mode;
        byteVal = wifiMode != null ? (byte?)wifiMode : null;
        if (byteVal != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyMode, byteVal.Value);

        intVal = _wifiData.ReceivedBytes;
        if (intVal != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyReceivedBytes, intVal.Value);

        intVal = _wifiData.TransmittedBytes;
        if (intVal != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyTransmittedBytes, intVal.Value);

        var securityType = _wifiData.SecurityType;
        byteVal = securityType != null ? (byte?)securityType : null;
        if (byteVal != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeySecurityType, byteVal);

        ushort? ushortVal = _wifiData.Rssi;
        if (ushortVal != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyRssi, ushortVal.Value);

        ushortVal = _wifiData.RssiMax;
        if (ushortVal != null)
            XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyRssiMax, ushortVal.Value);

        // The NextStep element is created under the parent node, next to the Wifi element, and the
        // following step writes its own base and Wifi elements inside it.
        if (_nextStepRawData != null)
        {
            var xmlNodeNextStep = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyNextStep);
            _nextStepRawData.Write(xmlNodeNextStep, document);
        }
    }
    /// <summary>
    /// Reads each Wifi child element that is present; a missing element leaves that WifiData field
    /// unchanged, except for the two IP addresses.
    /// </summary>
    public override void Read(XmlNode parent)
    {
        base.Read(parent);

        // Marks the WifiData as filled from XML and copies the ErrorCode that base.Read set.
        _wifiData.IsReadFromXml = true;
        _wifiData.ErrorCode = ErrorCode;

        var xmlNodeWifi = XmlUtility.GetXmlNodeForReading(parent, JsonKeyWifi);
        // Without a Wifi element, none of the WifiData fields is touched.
        if (xmlNodeWifi != null)
        {
            XmlNode xmlNode;

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeyConnectionDuration);
            if (xmlNode != null)
                _wifiData.ConnectionDuration = XmlUtility.GetXmlNodeInt(xmlNode);

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeyMacAddress);
            if (xmlNode != null)
                _wifiData.MacAddress = XmlUtility.GetXmlNodeString(xmlNode);

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeyMaxReceiveRate);
            if (xmlNode != null)
                _wifiData.MaxReceiveRate = XmlUtility.GetXmlNodeFloat(xmlNode);

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeyMaxTransmitRate);
            if (xmlNode != null)
                _wifiData.MaxTransmitRate = XmlUtility.GetXmlNodeFloat(xmlNode);

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeySignalQuality);
            if (xmlNode != null)
                _wifiData.SignalQuality = XmlUtility.GetXmlNodeFloat(xmlNode);

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeySignalStrength);
            if (xmlNode != null)
                _wifiData.SignalStrength = XmlUtility.GetXmlNodeInt(xmlNode);

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeySsid);
            if (xmlNode != null)
                _wifiData.Ssid = XmlUtility.GetXmlNodeString(xmlNode);

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeyChannel);
            if (xmlNode != null)
                _wifiData.Channel = XmlUtility.GetXmlNodeByte(xmlNode);

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeyFrequency);
            if (xmlNode != null)
                _wifiData.Frequency = XmlUtility.GetXmlNodeFloat(xmlNode);

            // IP fields are always overwritten: IPAddress.TryParse sets its output to null on
            // failure, so a missing or unparsable element leaves null in the field.
            IPAddress ipAddress = null;
            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeyIp4Address);
            if (xmlNode != null)
                IPAddress.TryParse(XmlUtility.GetXmlNodeString(xmlNode), out ipAddress);
            _wifiData.Ip4Address = ipAddress;

            ipAddress = null;
            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeyIp6Address);
            if (xmlNode != null)
                IPAddress.TryParse(XmlUtility.GetXmlNodeString(xmlNode), out ipAddress);
            _wifiData.Ip6Address = ipAddress;

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeyMode);
            if (xmlNode != null)
                _wifiData.Mode = (AvailableWifiModeType?)XmlUtility.GetXmlNodeByte(xmlNode);

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeyReceivedBytes);
            if (xmlNode != null)
                _wifiData.ReceivedBytes = XmlUtility.GetXmlNodeInt(xmlNode);

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeyTransmittedBytes);
            if (xmlNode != null)
                _wifiData.TransmittedBytes = XmlUtility.GetXmlNodeInt(xmlNode);

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeySecurityType);
            if (xmlNode != null)
                _wifiData.SecurityType = (AvailableWifiSecurityType?)XmlUtility.GetXmlNodeByte(xmlNode);

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeyRssi);
            if (xmlNode != null)
                _wifiData.Rssi = XmlUtility.GetXmlNodeUShort(xmlNode);

            xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeWifi, JsonKeyRssiMax);
            if (xmlNode != null)
                _wifiData.RssiMax = XmlUtility.GetXmlNodeUShort(xmlNode);
        }

        // Builds a fresh following step through the factory and lets it read its own subtree.
        var xmlNodeNextStep = XmlUtility.GetXmlNodeForReading(parent, JsonKeyNextStep);
        if (xmlNodeNextStep != null)
        {
            _nextStepRawData = CreateNextStepRawData();
            _nextStepRawData.Read(xmlNodeNextStep);
        }
    }
    #endregion

    #region IEquatable, Randomize, Clear
    /// <summary>
    /// Any other type, or null, compares unequal; a Wi-Fi instance goes on to the typed comparison.
    /// </summary>
    public override bool Equals (BaseSyntheticNodeRawData other)
    {
        var otherAsWifi = other as SyntheticNodeWifiRawData;
        return (otherAsWifi != null) && Equals(otherAsWifi);
    }
    /// <summary>
    /// The version byte and the step name count only when at least one side was read from binary.
    /// The name is then compared only when no hash exists and the version is above 1, since only
    /// then was the name in the record. Otherwise the hash alone stands for the name.
    /// </summary>
    public bool Equals(SyntheticNodeWifiRawData other)
    {
        bool oneIsReadFromBinary = IsReadFromBinary || other.IsReadFromBinary;
        return base.Equals (other) && (!oneIsReadFromBinary || _versionWifi.Equals (other._versionWifi))
                                   && _hashDJB2StepName.Equals (other._hashDJB2StepName)
                                   && _wifiData.Equals(other._wifiData)
                                   && ObjectUtility.Equals(_nextStepRawData, other._nextStepRawData)
                                   && (!oneIsReadFromBinary || _hashDJB2StepName.HasValue || _versionWifi <= 1 || string.Equals(_stepName, other._stepName));
    }

    /// <summary>
    /// Randomizes the base fields, version and WifiData, and syncs the WifiData ErrorCode with the
    /// base value. The step name is not set here.
    /// </summary>
    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        base.Randomize(parameters);

        VersionWifi     = RandomizeUtility.RandomByte(parameters, RandomizeVersionWifi);

        _wifiData.Randomize(parameters);
        _wifiData.ErrorCode = ErrorCode;

        // Reset before the random draw, so a chain from an earlier call never survives.
        _nextStepRawData = null;
        _stepNameIndex = null;
        // Only a step with ErrorCode 0 can get a successor; each new step repeats this draw
        // itself, so the chain grows one random step at a time.
        if ((ErrorCode == 0) && (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep)))
        {
            _nextStepRawData = CreateNextStepRawData();
            _nextStepRawData.Randomize(parameters);
        }
    }
    /// <summary>
    /// Resets WifiData, the chain and the step index; the step name and its hash are left as they
    /// are unless base.Clear resets them.
    /// </summary>
    public override void Clear()
    {
        base.Clear();
        _wifiData.Clear();
         _nextStepRawData = null;
        _stepNameIndex = null;
    }
    #endregion

    #region Specific methods to cast and combine testResults
    /// <summary>
    /// Counts the steps the recursive overload visits and, for a transaction, averages the summed
    /// WifiData over that count; for example, a three-step transaction ends with steps equal to 3
    /// and Average(3).
    /// </summary>
    public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
    {
        int steps = 0;
        Update(data, useTransactionValue, ref steps);
        if (useTransactionValue)
            _wifiData.Average(steps);
    }
    public void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue, ref int steps)
    {
        // Counted before the type check, so results of another type still add to the step count
        // used for averaging.
        steps++;

        var testResultsWifiData = data as SyntheticNodeWifiTestResultsData;
        if (testResultsWifiData == null)
            return;

        var   wifiData = testResultsWifiData.Wifi;

        base.Update(data, useTransactionValue);
        // For a single step, the name goes through the StepName setter, so it is validated,
        // truncated and hashed, and the WifiData is replaced by a copy of the source.
        if (useTransactionValue == false)
        {
            StepName = testResultsWifiData.StepName;
            if (wifiData != null)
                _wifiData = new WifiData(wifiData);
        }
        else
        {
            // A summed transaction has no single step name, so the name and the hash are cleared.
            _stepName = null;
            _hashDJB2StepName = null;

            var _nextStepTestResultSum = testResultsWifiData.NextStep;
            if (wifiData != null)
                _wifiData.Aggregate(wifiData);
            // Recurses down the result chain and adds each step's WifiData into this object while
            // the shared counter grows.
            if (_nextStepTestResultSum != null)
                Update(_nextStepTestResultSum, true, ref steps);
        }

        // The outermost call runs this line last, so its value wins. It is null for a transaction
        // that has further steps; otherwise it is FirstStep.CountTransactionSteps minus this
        // step's count plus 1, so with a first-step count of 3, a step count of 3 gives index 1
        // and a step count of 1 gives index 3.
        _stepNameIndex = (useTransactionValue && testResultsWifiData.NextStep != null) ? null : (ushort?)(testResultsWifiData.FirstStep.CountTransactionSteps - testResultsWifiData.CountTransactionSteps + 1);
    }

    /// <summary>
    /// Converts the WifiData field that matches the metric into a nullable double, so a missing
    /// measurement comes back as null; other metrics go to the base class.
    /// </summary>
    public override double? GetMetricValue (AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
        double? value = null;
        switch (metricType)
        {
            case AvailablePartitionTestReportMetricType.ConnectionDuration: { var _value = _wifiData.ConnectionDuration;     value = _value != null ? (double?)_value : null; break; }
            case AvailablePartitionTestReportMetricType.MaxReceiveRate:     { var _value = _wifiData.MaxReceiveRate;         value = _value != null ? (double?)_value : null; break; }
            case AvailablePartitionTestReportMetricType.MaxTransmitRate:    { var _value = _wifiData.MaxTransmitRate;        value = _value != null ? (double?)_value : null; break; }
            case AvailablePartitionTestReportMetricType.SignalQuality:      { var _value = _wifiData.SignalQuality;          value = _value != null ? (double?)_value : null; break; }
            case AvailablePartitionTestReportMetricType.SignalStrength:     { var _value = _wifiData.SignalStrength;         value = _value != null ? (double?)_value : null; break; }
            case AvailablePartitionTestReportMetricType.LinkQuality:        { var _value = _wifiData.LinkQuality;            value = _value != null ? (double?)_value : null; break; }
            case AvailablePartitionTestReportMetricType.Rssi:               { var _value = _wifiData.Rssi;                   value = _value != null ? (double?)_value : null; break; }
            case AvailablePartitionTestReportMetricType.RssiMax:            { var _value = _wifiData.RssiMax;                value = _value != null ? (double?)_value : null; break; }
            default :                                                       return base.GetMetricValue(metricType, helperData);
        }
        return value;
    }
    public override bool AggregateMeasurement (IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
        bool value = false;
        switch (metricType)
        {
            case AvailablePartitionTestReportMetricType.ConnectionDuration: value = AggregateMeasurement(measurement, _wifiData.ConnectionDuration);                break;
            case AvailablePartitionTestReportMetricType.MaxReceiveRate:     value = AggregateMeasurement(measurement, _wifiData.MaxReceiveRate);                    break;
            case AvailablePartitionTestReportMetricType.MaxTransmitRate:    value = AggregateMeasurement(measurement, _wifiData.MaxTransmitRate);                   break;
            case AvailablePartitionTestReportMetricType.SignalQuality:      value = AggregateMeasurement(measurement, _wifiData.SignalQuality);                     break;
            case AvailablePartitionTestReportMetricType.SignalStrength:     value = AggregateMeasurement(measurement, _wifiData.SignalStrength);                    break;
            case AvailablePartitionTestReportMetricType.LinkQuality:        value = AggregateMeasurement(measurement, _wifiData.LinkQuality);                       break;
            // Rssi values are stored as ushort and are turned into int? here so they reach the
            // same AggregateMeasurement overload as the other integer metrics.
            case AvailablePartitionTestReportMetricType.Rssi:               value = AggregateMeasurement(measurement, _wifiData.Rssi == null ? null : (int?)_wifiData.Rssi);                break;
            case AvailablePartitionTestReportMetricType.RssiMax:            value = AggregateMeasurement(measurement, _wifiData.RssiMax == null ? null : (int?)_wifiData.RssiMax);          break;
            default :                                                       return base.AggregateMeasurement(measurement, metricType, helperData);
        }
        return value;
    }
    #endregion

    #region IFeederAlertGroupItem Members
    /// <summary>
    /// Returns the value grouped on for a dimension; each step dimension tries the stored data
    /// first, then the delegate, then a default based on the index.
    /// </summary>
    public override object GetDimensionKey (FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
    {
        object value = null;
        switch (filter.FilterType)
        {
            case AvailableLightCustomReportNonDateKey.WifiMacAddress:           value = _wifiData.MacAddress;
                                                                                break;
            case AvailableLightCustomReportNonDateKey.WifiSsid:                 value = _wifiData.Ssid;
                                                                                break;
            // A non-text filter groups by the step index and falls back to 1; a text filter takes
            // the delegate's value, or an empty string when that is null.
            case AvailableLightCustomReportNonDateKey.StepHash:                 if (!filter.IsFilterTextBased)  value = _stepNameIndex ?? 1;
                                                                                else                            value = delGenerateObject(this, filter) ?? string.Empty;
                                                                                break;
            // Uses the stored name, then the delegate's value; if both are null, a default name is
            // built from the index, or an empty string is returned when no index exists.
            case AvailableLightCustomReportNonDateKey.StepName:                 value = _stepName ?? delGenerateObject(this, filter);
                                                                                if (value == null)              if (!_stepNameIndex.HasValue)    value = string.Empty; 
                                                                                                                else                            value = DataViewDimensionHelper.CreateDefaultTransactionStepName(_stepNameIndex.Value);
                                                                                break;
            // hasIndex is kept so the fallback below can tell whether an index-only name can be
            // built.
            case AvailableLightCustomReportNonDateKey.StepNameWithIndex:        var hasIndex = _stepNameIndex.HasValue;                             
                                                                                if (_stepNameIndex.HasValue && !string.IsNullOrEmpty(_stepName))  value = DataViewDimensionHelper.GetTransactionStepNameWithIndex(_stepNameIndex.Value, _stepName);
                                                                                else                                                              value = delGenerateObject(this, filter);
                                                                                if (value == null)              if (!hasIndex)                   value = string.Empty;   
                                                                                                                else                             value = DataViewDimensionHelper.GetTransactionStepNameWithIndex(_stepNameIndex.Value, null);
                                                                                break;
            default :                                                           return base.GetDimensionKey(filter, delGenerateObject);
        }
        return value;
    }
    #endregion

    #region macros handling

    /// <summary>
    /// Returns true only when a value was produced. Numeric fields use Nullable ToString, which
    /// returns an empty string for a missing value, so those macros still succeed; MacAddress and
    /// Ssid return false when null.
    /// </summary>
    public override bool HandleMacros(string keyword, string[] parameters, out string result)
    {
        result = null;

        // Lowered once, so keyword matching ignores case; the base class also receives the lowered
        // keyword.
        keyword = keyword.ToLowerInvariant();
        switch (keyword)
        {
            case "timingconnectionduration" :   result = _wifiData.ConnectionDuration.ToString();
                                                break;
            case "macaddress" :                 result = _wifiData.MacAddress;
                                                break;
            case "maxreceiverate" :             result = _wifiData.MaxReceiveRate.ToString();
                                                break;
            case "maxtransmitrate" :            result = _wifiData.MaxTransmitRate.ToString();
                                                break;
            case "signalquality" :              result = _wifiData.SignalQuality.ToString();
                                                break;
            case "signalstrength" :             result = _wifiData.SignalStrength.ToString();
                                                break;
            case "stepname" :                   result = !string.IsNullOrEmpty(_stepName) ? _stepName : string.Empty;
                                                break;
            case "rssi" :                       result = _wifiData.Rssi.ToString();
                                                break;
            case "rssimax" :                    result = _wifiData.RssiMax.ToString();
                                                break;
            case "linkquality" :                result = _wifiData.LinkQuality.ToString();
                                                break;
            case "ssid" :                       result = _wifiData.Ssid;
                                                break;
            default:                            base.HandleMacros(keyword, parameters, out result);
                                                break;
        }

        return result != null ;
    }
    #endregion

    #region IHawkTestData implementation

    /// <summary>
    /// Index 0 returns this object after adjusting its error code for a timeout in the chain. With
    /// a chain, index k walks k links, so for A to B to C, index 2 returns C and index 3 returns
    /// null. Without a chain, index 1 returns this object as the only step, and any higher index
    /// returns null.
    /// </summary>
    public override BaseSyntheticNodeRawData GetTransactionStepRawData (ushort transactionStepIndex, BaseSyntheticNodeRawData prevData = null)
    {
        SyntheticNodeWifiRawData nextStep = this;
        if (transactionStepIndex == 0)
             AdjustErrorCodeForTimeoutErrorInTransaction(_nextStepRawData);
        else if (_nextStepRawData != null)
            for(; (0 < transactionStepIndex) && (nextStep != null); nextStep = nextStep._nextStepRawData, transactionStepIndex--) { }
        else if (1 < transactionStepIndex)
            nextStep = null;

        return nextStep;
    }
    #endregion

    #region BaseSyntheticNodeRawData Members

    /// <summary>
    /// When a hash exists, the name is dropped and the hash stands in for it, so the stepname macro
    /// then yields an empty string; the whole chain is prepared recursively.
    /// </summary>
    public override void PrepareForCache()
    {
        base.PrepareForCache();
        if (_hashDJB2StepName != null)
            _stepName = null;
        _nextStepRawData?.PrepareForCache();
    }
    #endregion

    #region ForceStepNameSerialization()
    /// <summary>
    /// Clearing the hash makes WriteNoEndOfRecord write the full step name (version above 1), and
    /// makes Equals compare names for objects read from binary.
    /// </summary>
    public void ForceStepNameSerialization ()
    {
        _hashDJB2StepName = null;
    }
    #endregion

    #region IMonitorSyntheticProtocol members
    /// <summary>
    /// Both monitor outputs come straight from WifiData, so header and content columns stay defined
    /// in one place.
    /// </summary>
    protected override string GetMonitorHeaderAdditional(MonitorFormat format)
    {
        return _wifiData.GetMonitorHeaderAdditional(format);
    }

    protected override string GetMonitorContentAdditional(MonitorFormat format)
    {
        return _wifiData.GetMonitorContentAdditional(format);
    }
    #endregion
}
}
