/*
 * Holds the raw result of one WiFi synthetic test step and links it to the following steps through
 * a chain of next-step objects. Each node keeps its own WifiData, a step name or its 64-bit DJB2
 * hash, a step index and an optional next node. Data comes in through Update from primary test
 * results, through Randomize, or by reading versioned binary, JSON or XML. Binary write and read
 * must visit the same fields in the same order. Reporting code then reads metrics, dimension keys
 * and macro values from the WifiData, and GetTransactionStepRawData walks the chain to reach a
 * given step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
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
    /// <summary>
    /// Each instance is one node of a step chain; _nextStepRawData links to the next node and is
    /// null on the last one.
    /// </summary>
    public class SyntheticNodeWifiRawData : BaseSyntheticNodeRawData, IEquatable<SyntheticNodeWifiRawData>, ISyntheticTestRawStepData
    {
        #region Randomize Parameters

        /// <summary>
        /// Parameter that Randomize draws the binary version from, keyed by
        /// RandomizeVersionWifiKey.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionWifi = new RandomizeParameter(RandomizeVersionWifiKey, CurrentVersionValueWifi);
        /// <summary>
        /// Parameter that Randomize draws to decide whether a random next step is built.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasNextStep = new RandomizeParameter(RandomizeHasNextStepKey, 0, 0, 0, 0, 1);

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with an empty WifiData so every member can use _wifiData without a null check.
        /// </summary>
        public SyntheticNodeWifiRawData()
        {
            _wifiData = new WifiData();
        }

        /// <summary>
        /// Deep copy: the WifiData is copied through its own copy constructor, and the next step is
        /// copied recursively, so the whole chain below this node is duplicated.
        /// </summary>
        public SyntheticNodeWifiRawData(SyntheticNodeWifiRawData copyFrom)
            : base(copyFrom)
        {
            _versionWifi = copyFrom._versionWifi;
            _stepName = copyFrom._stepName;
            _hashDJB2StepName = copyFrom._hashDJB2StepName;
            _stepNameIndex = copyFrom._stepNameIndex;
            // A new WifiData is needed here; sharing the source instance would let Aggregate or
            // Clear on one object change the other.
            _wifiData = new WifiData(copyFrom._wifiData);
            if (copyFrom._nextStepRawData != null)
                _nextStepRawData = new SyntheticNodeWifiRawData(copyFrom._nextStepRawData);
        }

        #endregion

        #region Overrides of BaseSyntheticNodeTestResultsData
        
        /// <summary>
        /// Returns a deep copy built by the copy constructor, including the full next-step chain.
        /// </summary>
        public override object Clone()
        {
            return new SyntheticNodeWifiRawData(this);
        }

        #endregion

        #region Versioning Members

        /// <summary>
        /// Binary layout version. The write and read code adds the plain step name above version 1
        /// and the step index above version 2.
        /// </summary>
        public const byte CurrentVersionValueWifi = 3;

        public const string ClassName = "SyntheticNodeWifiRawData";

        public byte VersionWifi
        {
            get { return _versionWifi; }
            // Only ReadNoEndOfRecord and Randomize set this, and each value passes through
            // ValidateVersionForReading against the current version.
            private set
            {
                _versionWifi = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueWifi);
            }
        }

        private byte _versionWifi = CurrentVersionValueWifi;

        /// <summary>
        /// Lets the base class adjust the parameter set for the requested version first, then
        /// applies this class's version key through RandomizeUtility.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> c = BaseSyntheticNodeRawData.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, c, CurrentVersionValueWifi, RandomizeVersionWifiKey);
        }

        public const string RandomizeVersionWifiKey = ClassName + ".Version";

        #endregion

        #region Binary Operations
        
        /// <summary>
        /// Virtual factory for next-step nodes, used by JSON read, XML read and Randomize, so a
        /// derived class can make its chain out of its own type.
        /// </summary>
        protected virtual SyntheticNodeWifiRawData CreateNextStepRawData()
        {
            return new SyntheticNodeWifiRawData();
        }

        /// <summary>
        /// Field order is the binary contract: base fields, version, nullable hash, WifiData, the
        /// optional step name, the optional index, then the next step. ReadNoEndOfRecord must read
        /// them in exactly this order.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // ValidateVersionForWriting receives _versionWifi by reference, so the value it leaves
            // there is the one written and the one the conditions below test.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionWifi, CurrentVersionValueWifi));

            // The hash goes first so a reader can tell from it whether a plain step name follows.
            writer.WriteNullable(_hashDJB2StepName);
            _wifiData.Write(writer);

            if (_versionWifi > 1)
            {
                // The name is written only when there is no hash, so each step carries either its
                // hash or its text.
                if (_hashDJB2StepName == null)
                    writer.WriteVarString1(_stepName);

                if (_versionWifi > 2)
                {
                    writer.WriteNullable(_stepNameIndex);
                }
            }

            // Writes the next node through WriteObject, which repeats this whole method for every
            // remaining step of the chain.
            writer.WriteObject(_nextStepRawData);
        }

        /// <summary>
        /// Mirrors WriteNoEndOfRecord step by step. Reading the version first decides which
        /// optional fields are present in the stream.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            VersionWifi = reader.ReadByte();

            reader.ReadNullable(out _hashDJB2StepName);

            _wifiData.Read(reader);

            // Both fields are reset before reading, so an older stream that lacks them cannot
            // leave values from an earlier read behind.
            _stepName = null;
            _stepNameIndex = null;
            if (_versionWifi > 1)
            {
                if (_hashDJB2StepName == null)
                    reader.ReadVarString1(ref _stepName);

                if (_versionWifi > 2)
                {
                    reader.ReadNullable(out _stepNameIndex);
                }
            }

            // Restores the next node, passed by reference so the reader can create or replace it,
            // recursing down the chain.
            reader.ReadObject(ref _nextStepRawData);
        }

        #endregion

        #region Json Operations

        /// <summary>
        /// These keys name the JSON entries and are also used as XML element names, so both formats
        /// share one vocabulary.
        /// </summary>
        private const string JsonKeyConnectionDuration = "ConnectionDuration";
        private const string JsonKeyMacAddress = "MacAddress";
        private const string JsonKeyMaxReceiveRate = "MaxReceiveRate";
        private const string JsonKeyMaxTransmitRate = "MaxTransmitRate";
        private const string JsonKeySignalStrength = "SignalStrength";
        private const string JsonKeySignalQuality = "SignalQuality";
        private const string JsonKeyRssi = "RSSI";
        private const string JsonKeyRssiMax = "RSSIMax";
        private const string JsonKeySsid = "SSID";
        private const string JsonKeyChannel = "Channel";
        private const string JsonKeyFrequency = "Frequency";
        private const string JsonKeyIp4Address = "IP4Address";
        private const string JsonKeyIp6Address = "IP6Address";
        private const string JsonKeyMode = "Mode";
        private const string JsonKeyReceivedBytes = "ReceivedBytes";
        private const string JsonKeyTransmittedBytes = "TransmittedBytes";
        private const string JsonKeySecurityType = "SecurityType";
        private const string JsonKeyNextStep = "NextStep";
        private const string JsonKeyWifi = "Wifi";

        /// <summary>
        /// JSON layout version reported by this class.
        /// </summary>
        public override byte JsonVersion
        {
            get { return 1; }
        }

        /// <summary>
        /// Adds the WiFi fields as a nested object under "Wifi", and adds the next step as a nested
        /// object under "NextStep" only when one exists. Enum fields are stored as nullable bytes.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);

            JsonObject jsonObjectWifi = new JsonSerializationBuilder(new Dictionary<string, JsonObject>())
                .AddEntry(JsonKeyConnectionDuration, _wifiData.ConnectionDuration)
                .AddEntry(JsonKeyMacAddress, _wifiData.MacAddress)
                .AddEntry(JsonKeyMaxReceiveRate, _wifiData.MaxReceiveRate)
                .AddEntry(JsonKeyMaxTransmitRate, _wifiData.MaxTransmitRate)
                .AddEntry(JsonKeySignalQuality, _wifiData.SignalQuality)
                .AddEntry(JsonKeySignalStrength, _wifiData.SignalStrength)
                .AddEntry(JsonKeySsid, _wifiData.Ssid)
                .AddEntry(JsonKeyChannel, _wifiData.Channel)
                .AddEntry(JsonKeyFrequency, _wifiData.Frequency)
                .AddEntry(JsonKeyIp4Address, _wifiData.Ip4Address)
                .AddEntry(JsonKeyIp6Address, _wifiData.Ip6Address)
                .AddEntry(JsonKeyMode, (byte?)_wifiData.Mode)
                .AddEntry(JsonKeyReceivedBytes, _wifiData.ReceivedBytes)
                .AddEntry(JsonKeySecurityType, (byte?)_wifiData.SecurityType)
                .AddEntry(JsonKeyTransmittedBytes, _wifiData.TransmittedBytes)
                .AddEntry(JsonKeyRssi, _wifiData.Rssi)
                .AddEntry(JsonKeyRssiMax, _wifiData.RssiMax)
                .JsonObject;

            writer[JsonKeyWifi] = jsonObjectWifi;

            if (_nextStepRawData != null)
            {
                // The next step serializes itself into a fresh object, so the nesting depth of the
                // JSON follows the length of the chain.
                _nextStepRawData.Write(out var jsonObjectNextStep);
                writer[JsonKeyNextStep] = jsonObjectNextStep;
            }
        }

        /// <summary>
        /// Requires a "Wifi" entry, because the IDictionary indexer throws when the key is missing.
        /// "NextStep" is optional and read recursively into a node from CreateNextStepRawData.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);

            // base.Read runs first so ErrorCode is already loaded when it is copied into the
            // WifiData.
            _wifiData.ErrorCode = ErrorCode;

            IDictionary<string, JsonObject> jsonObjectWifi = reader[JsonKeyWifi].DictionaryObject;

            JsonDeserializer deserializer = new JsonDeserializer(jsonObjectWifi);
            _wifiData.ConnectionDuration = deserializer.GetIntNullable(JsonKeyConnectionDuration);
            _wifiData.MacAddress = deserializer.GetString(JsonKeyMacAddress);
            _wifiData.MaxReceiveRate = deserializer.GetFloatNullable(JsonKeyMaxReceiveRate);
            _wifiData.MaxTransmitRate = deserializer.GetFloatNullable(JsonKeyMaxTransmitRate);
            _wifiData.SignalQuality = deserializer.GetFloatNullable(JsonKeySignalQuality);
            _wifiData.SignalStrength = deserializer.GetIntNullable(JsonKeySignalStrength);
            _wifiData.Ssid = deserializer.GetString(JsonKeySsid);
            _wifiData.Channel = deserializer.GetByteNullable(JsonKeyChannel);
            _wifiData.Frequency = deserializer.GetFloatNullable(JsonKeyFrequency);
            _wifiData.Ip4Address = deserializer.GetIPAddress(JsonKeyIp4Address);
            _wifiData.Ip6Address = deserializer.GetIPAddress(JsonKeyIp6Address);
            // Enum values arrive as the nullable bytes Write stored and are cast back.
            _wifiData.Mode = (AvailableWifiModeType?)deserializer.GetByteNullable(JsonKeyMode);
            _wifiData.ReceivedBytes = deserializer.GetIntNullable(JsonKeyReceivedBytes);
            _wifiData.SecurityType = (AvailableWifiSecurityType?)deserializer.GetByteNullable(JsonKeySecurityType);
            _wifiData.TransmittedBytes = deserializer.GetIntNullable(JsonKeyTransmittedBytes);
            _wifiData.Rssi = deserializer.GetByteNullable(JsonKeyRssi);
            _wifiData.RssiMax = deserializer.GetByteNullable(JsonKeyRssiMax);

            // When NextStep is absent, any existing _nextStepRawData is kept as it is.
            if (reader.TryGetValue(JsonKeyNextStep, out JsonObject jsonObjectNextStep))
            {
                _nextStepRawData = CreateNextStepRawData();
                _nextStepRawData.Read(jsonObjectNextStep);
            }
        }

        #endregion

        #region Xml Operations

        /// <summary>
        /// Writes a "Wifi" element with one child for each value that is set. Null numbers are
        /// skipped, and null or empty strings are skipped, so an empty MAC address or SSID produces
        /// no element.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);

            XmlNode xmlNodeWifi = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyWifi);

            // Scratch variables reused for each field in turn; each is reloaded just before its
            // check.
            int? countInt;
            byte? countByte;
            float? countFloat;
            string countString;
            IPAddress countIpAddress;

            countInt = _wifiData.ConnectionDuration;
            if (countInt != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyConnectionDuration, countInt.Value);

            countString = _wifiData.MacAddress;
            if (!string.IsNullOrEmpty(countString))
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyMacAddress, countString);

            countFloat = _wifiData.MaxReceiveRate;
            if (countFloat != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyMaxReceiveRate, countFloat.Value);

            countFloat = _wifiData.MaxTransmitRate;
            if (countFloat != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyMaxTransmitRate, countFloat.Value);

            countFloat = _wifiData.SignalQuality;
            if (countFloat != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeySignalQuality, countFloat.Value);

            countInt = _wifiData.SignalStrength;
            if (countInt != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeySignalStrength, countInt.Value);

            countString = _wifiData.Ssid;
            if (!string.IsNullOrEmpty(countString))
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeySsid, countString);

            countByte = _wifiData.Channel;
            if (countByte != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyChannel, countByte.Value);

            countFloat = _wifiData.Frequency;
            if (countFloat != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyFrequency, countFloat.Value);

            countIpAddress = _wifiData.Ip4Address;
            if (countIpAddress != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyIp4Address, countIpAddress.ToString());

            countIpAddress = _wifiData.Ip6Address;
            if (countIpAddress != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyIp6Address, countIpAddress.ToString());

            countByte = (byte?)_wifiData.Mode;
            if (countByte != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyMode, countByte.Value);

            countInt = _wifiData.ReceivedBytes;
            if (countInt != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyReceivedBytes, countInt.Value);

            countInt = _wifiData.TransmittedBytes;
            if (countInt != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyTransmittedBytes, countInt.Value);

            countByte = (byte?)_wifiData.SecurityType;
            if (countByte != null) XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeySecurityType, countByte);

            // Rssi and RssiMax are carried as nullable ushort here and written only when set.
            ushort? rssi = _wifiData.Rssi;
            if (rssi != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyRssi, rssi.Value);

            rssi = _wifiData.RssiMax;
            if (rssi != null)
                XmlUtility.GetXmlNodeForWritingValue(xmlNodeWifi, document, JsonKeyRssiMax, rssi.Value);

            // The NextStep element goes under the parent, beside "Wifi" rather than inside it, and
            // the next node fills it recursively.
            if (_nextStepRawData != null)
            {
                XmlNode xmlNodeNextStep = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyNextStep);
                _nextStepRawData.Write(xmlNodeNextStep, document);
            }
        }

        /// <summary>
        /// Fills the WifiData from the "Wifi" element when that element is present. A missing child
        /// element leaves the matching field as it was. The two IP addresses are the exception:
        /// they are always overwritten, with null when their element is missing.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);

            // Marks the WifiData as loaded from XML before any field is set.
            _wifiData.IsReadFromXml = true;
            _wifiData.ErrorCode = ErrorCode;

            XmlNode xmlNodeInfo = XmlUtility.GetXmlNodeForReading(parent, JsonKeyWifi);
            if (xmlNodeInfo != null)
            {
                XmlNode xmlChild;

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeyConnectionDuration);
                if (xmlChild != null)
                    _wifiData.ConnectionDuration = XmlUtility.GetXmlNodeInt(xmlChild);

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeyMacAddress);
                if (xmlChild != null)
                    _wifiData.MacAddress = XmlUtility.GetXmlNodeString(xmlChild);

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeyMaxReceiveRate);
                if (xmlChild != null)
                    _wifiData.MaxReceiveRate = XmlUtility.GetXmlNodeFloat(xmlChild);

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeyMaxTransmitRate);
                if (xmlChild != null)
                    _wifiData.MaxTransmitRate = XmlUtility.GetXmlNodeFloat(xmlChild);

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeySignalQuality);
                if (xmlChild != null)
                    _wifiData.SignalQuality = XmlUtility.GetXmlNodeFloat(xmlChild);

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeySignalStrength);
                if (xmlChild != null)
                    _wifiData.SignalStrength = XmlUtility.GetXmlNodeInt(xmlChild);

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeySsid);
                if (xmlChild != null)
                    _wifiData.Ssid = XmlUtility.GetXmlNodeString(xmlChild);

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeyChannel);
                if (xmlChild != null)
                    _wifiData.Channel = XmlUtility.GetXmlNodeByte(xmlChild);

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeyFrequency);
                if (xmlChild != null)
                    _wifiData.Frequency = XmlUtility.GetXmlNodeFloat(xmlChild);

                // IPAddress.TryParse sets its out value to null when parsing fails, so text that
                // is not an address also becomes null.
                IPAddress ipAddressTemp = null;

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeyIp4Address);
                if (xmlChild != null)
                    IPAddress.TryParse(XmlUtility.GetXmlNodeString(xmlChild), out ipAddressTemp);
                _wifiData.Ip4Address = ipAddressTemp;

                // Reset before the second lookup so an IPv4 result cannot carry over into
                // Ip6Address.
                ipAddressTemp = null;
                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeyIp6Address);
                if (xmlChild != null)
                    IPAddress.TryParse(XmlUtility.GetXmlNodeString(xmlChild), out ipAddressTemp);
                _wifiData.Ip6Address = ipAddressTemp;

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeyMode);
                if (xmlChild != null)
                    _wifiData.Mode = (AvailableWifiModeType?)XmlUtility.GetXmlNodeByte(xmlChild);

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeyReceivedBytes);
                if (xmlChild != null)
                    _wifiData.ReceivedBytes = XmlUtility.GetXmlNodeInt(xmlChild);

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeyTransmittedBytes);
                if (xmlChild != null)
                    _wifiData.TransmittedBytes = XmlUtility.GetXmlNodeInt(xmlChild);

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeySecurityType);
                if (xmlChild != null)
                    _wifiData.SecurityType = (AvailableWifiSecurityType) XmlUtility.GetXmlNodeByte(xmlChild);

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeyRssi);
                if (xmlChild != null)
                    _wifiData.Rssi = XmlUtility.GetXmlNodeUShort(xmlChild);

                xmlChild = XmlUtility.GetXmlNodeForReading(xmlNodeInfo, JsonKeyRssiMax);
                if (xmlChild != null)
                    _wifiData.RssiMax = XmlUtility.GetXmlNodeUShort(xmlChild);
            }

            // Looked up under the parent, where Write placed it, and read recursively into a node
            // from CreateNextStepRawData.
            xmlNodeInfo = XmlUtility.GetXmlNodeForReading(parent, JsonKeyNextStep);
            if (xmlNodeInfo != null)
            {
                _nextStepRawData = CreateNextStepRawData();
                _nextStepRawData.Read(xmlNodeInfo);
            }
        }

        #endregion

        #region Compare Operations

        /// <summary>
        /// Returns false when the other object is null or of another type; otherwise uses the typed
        /// comparison.
        /// </summary>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            SyntheticNodeWifiRawData typedOther = other as SyntheticNodeWifiRawData;
            if (typedOther == null)
                return false;

            return Equals(typedOther);
        }

        /// <summary>
        /// Compares the base fields, hash, WifiData and the whole next-step chain. The version is
        /// compared only when either side came from binary. The plain step name is compared only
        /// when that is true, there is no hash and the version is above 1, which are the cases
        /// where the binary form carries it. For example, two objects filled from JSON with
        /// different versions still compare equal.
        /// </summary>
        public bool Equals(SyntheticNodeWifiRawData other)
        {
            bool bothBinaryRawData = IsReadFromBinary || other.IsReadFromBinary;
            return base.Equals(other) &&
                   (!bothBinaryRawData ||
                    _versionWifi.Equals(other._versionWifi)) &&
                   _hashDJB2StepName.Equals(other._hashDJB2StepName) &&
                   _wifiData.Equals(other._wifiData) &&
                   ObjectUtility.Equals(_nextStepRawData, other._nextStepRawData) &&
                   (!(bothBinaryRawData && _hashDJB2StepName == null && _versionWifi > 1) ||
                    string.Equals(_stepName, other._stepName));
        }

        #endregion

        #region Randomization Operations

        /// <summary>
        /// Parameter key under which the next-step draw is configured.
        /// </summary>
        public const string RandomizeHasNextStepKey = ClassName + ".HasNextStep";

        /// <summary>
        /// Draws a version, randomizes the WifiData and gives it this object's ErrorCode. It then
        /// drops any existing chain and builds a random next step only when ErrorCode is 0 and the
        /// HasNextStep draw succeeds, so chains grow recursively until a draw fails or an error
        /// code stops them.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            VersionWifi = RandomizeUtility.RandomByte(parameters, RandomizeVersionWifi);

            _wifiData.Randomize(parameters);
            _wifiData.ErrorCode = ErrorCode;

            _nextStepRawData = null;
            // default for ushort? is null, so the step index is cleared.
            _stepNameIndex = default;
            if (ErrorCode == 0 &&
                RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep))
            {
                _nextStepRawData = CreateNextStepRawData();
                _nextStepRawData.Randomize(parameters);
            }
        }

        #endregion

        #region Clear Method

        /// <summary>
        /// Clears the WifiData in place, so it stays non-null, and drops the next-step chain and
        /// the step index.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            _wifiData.Clear();
            _nextStepRawData = null;
            _stepNameIndex = null;
        }

        #endregion

        #region Update Methods

        /// <summary>
        /// Updates the raw data from a single Step (Primary) data.
        /// </summary>
        /// <param name="data">Primary data for a single Transaction Step.</param>
        /// <param name="useTransactionValue">True if the Step is in the context of a more complex
        /// Transaction Set, false if it is a standalone Step.</param>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            // Counts the steps visited by the recursive overload. In transaction mode the summed
            // WiFi values are divided by that count, so a three-step chain ends with Average(3).
            int steps = 0;
            Update(data, useTransactionValue, ref steps);

            if (useTransactionValue)
                _wifiData.Average(steps);
        }

        /// <summary>
        /// In standalone mode, copies the step name and WiFi values of one step. In transaction
        /// mode, clears the name, adds each step's WiFi values into _wifiData and recurses through
        /// NextStep, counting every call in steps.
        /// </summary>
        public void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue, ref int steps)
        {
            // The count rises before the type check, so a call with a non-WiFi data object still
            // adds one to the divisor.
            steps++; // StepCountings

            SyntheticNodeWifiTestResultsData typedData = data as SyntheticNodeWifiTestResultsData;
            if (typedData == null)
                return;

            WifiData wifiData = typedData.Wifi;

            // Runs only for WiFi result data; it lets the base class update its own fields first.
            base.Update(data, useTransactionValue);

            if (!useTransactionValue)
            {
                // Goes through the StepName setter, so the name is validated, cut to 64 characters
                // and hashed.
                StepName = typedData.StepName;

                if (wifiData != null)
                    _wifiData = new WifiData(wifiData);
            }
            else // update from a more complex data container.
            {
                // A combined transaction has no single step name, so both the name and its hash
                // are cleared.
                _stepName = null;
                _hashDJB2StepName = null;

                SyntheticNodeWifiTestResultsData nextStepData = typedData.NextStep;

                if (wifiData != null)
                    _wifiData.Aggregate(wifiData);

                if (nextStepData != null)
                    Update(nextStepData, true, ref steps);
            }

            // Each recursive call overwrites this field, and the outermost call runs last. In
            // standalone mode the index is FirstStep.CountTransactionSteps - CountTransactionSteps
            // + 1, so 5 and 3 give step 3. In transaction mode with a next step the index ends up
            // null.
            _stepNameIndex = useTransactionValue && typedData.NextStep != null
                ? (ushort?)null
                : (ushort)(typedData.FirstStep.CountTransactionSteps - typedData.CountTransactionSteps + 1);
        }

        #endregion
        
        #region Data Methods

        /// <summary>
        /// The setter ignores null, which keeps _wifiData non-null for every member that
        /// dereferences it.
        /// </summary>
        public WifiData WifiData
        {
            get { return _wifiData; }
            set
            {
                if (value != null) _wifiData = value;
            }
        }

        private WifiData _wifiData;

        public string TransactionCommandFailure { get; set; }

        #endregion

        #region Implementation of ISyntheticTestRawStepData

        /// <summary>
        /// Null when no name is set or the hash came out as 0, as the StepName setter decides.
        /// </summary>
        public override ulong? HashDJB2StepName => _hashDJB2StepName;

        private ulong? _hashDJB2StepName;

        /// <summary>
        /// One-based position of the step in its transaction, as computed in Update; null for
        /// combined transactions.
        /// </summary>
        private ushort? _stepNameIndex;

        /// <summary>
        /// May be null even for a named step after PrepareForCache, which keeps only the hash.
        /// </summary>
        private string _stepName;

        private SyntheticNodeWifiRawData _nextStepRawData;

        /// <summary>
        /// The setter casts, so assigning any other non-null ISyntheticTestRawStepData type throws
        /// InvalidCastException.
        /// </summary>
        public ISyntheticTestRawStepData NextStepData
        {
            get => _nextStepRawData;
            set => _nextStepRawData = (SyntheticNodeWifiRawData) value;
        }

        public override BaseSyntheticNodeRawData NextStepObject => _nextStepRawData;

        /// <summary>
        /// Builds a new list on each call, with this class's WiFi and step dimensions first,
        /// followed by those the base registers.
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> registeredTypes = new List<AvailableLightCustomReportNonDateKey>();

                registeredTypes.Add(AvailableLightCustomReportNonDateKey.WIFI_MAC_ADDRESS);
                registeredTypes.Add(AvailableLightCustomReportNonDateKey.WIFI_SSID);

                registeredTypes.Add(AvailableLightCustomReportNonDateKey.TRANSACTION_STEP);
                registeredTypes.Add(AvailableLightCustomReportNonDateKey.TRANSACTION_STEP_NAME);

                registeredTypes.Add(AvailableLightCustomReportNonDateKey.TRANSACTION_STEP_NAME_WITH_INDEX);

                registeredTypes.AddRange(base.RegisteredDimensions);

                return registeredTypes;
            }
        }

        /// <summary>
        /// Builds a new list on each call, with the WiFi metrics first, followed by the base
        /// metrics; each metric listed here has a case in GetMetricValue and AggregateMeasurement.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> registeredTypes = new List<AvailablePartitionTestReportMetricType>();

                registeredTypes.Add(AvailablePartitionTestReportMetricType.WIFI_CONNECTION_DURATION);
                registeredTypes.Add(AvailablePartitionTestReportMetricType.WIFI_MAX_RECEIVE_RATE);
                registeredTypes.Add(AvailablePartitionTestReportMetricType.WIFI_MAX_TRANSMIT_RATE);
                registeredTypes.Add(AvailablePartitionTestReportMetricType.WIFI_SIGNAL_QUALITY);
                registeredTypes.Add(AvailablePartitionTestReportMetricType.WIFI_SIGNAL_STRENGTH);

                registeredTypes.Add(AvailablePartitionTestReportMetricType.WIFI_LINK_QUALITY);
                registeredTypes.Add(AvailablePartitionTestReportMetricType.WIFI_RSSI);
                registeredTypes.Add(AvailablePartitionTestReportMetricType.WIFI_RSSI_MAX);

                registeredTypes.AddRange(base.RegisteredMetrics);

                return registeredTypes;
            }
        }

        /// <summary>
        /// A non-empty name is validated, cut to its first 64 characters and hashed with 64-bit
        /// DJB2. For example, a 70-character name keeps its first 64 characters before hashing. A
        /// hash of 0 is stored as null, so 0 never appears as a hash. A null or empty name also
        /// clears the hash.
        /// </summary>
        public string StepName
        {
            get => _stepName;
            set
            {
                _stepName = value;

                if (!string.IsNullOrEmpty(_stepName))
                {
                    _stepName = ValidatePathOrStepName(_stepName);

                    if (_stepName.Length > 64)
                        _stepName = _stepName.Substring(0, 64);

                    _hashDJB2StepName = HashUtility.DJB2_64(_stepName);
                    if (_hashDJB2StepName == 0)
                        _hashDJB2StepName = null;
                }
                else
                {
                    _hashDJB2StepName = null;
                }
            }
        }

        public override ushort? StepNameIndex => _stepNameIndex;

        #endregion

        #region Partition Reports

        /// <summary>
        /// Converts the matching nullable WiFi value to double?, so an unset field yields null.
        /// Metrics not handled here go to the base class.
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result = null;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.WIFI_CONNECTION_DURATION:
                    result = _wifiData.ConnectionDuration;
                    break;
                case AvailablePartitionTestReportMetricType.WIFI_MAX_RECEIVE_RATE:
                    result = _wifiData.MaxReceiveRate;
                    break;
                case AvailablePartitionTestReportMetricType.WIFI_MAX_TRANSMIT_RATE:
                    result = _wifiData.MaxTransmitRate;
                    break;
                case AvailablePartitionTestReportMetricType.WIFI_SIGNAL_QUALITY:
                    result = _wifiData.SignalQuality;
                    break;
                case AvailablePartitionTestReportMetricType.WIFI_SIGNAL_STRENGTH:
                    result = _wifiData.SignalStrength;
                    break;

                case AvailablePartitionTestReportMetricType.WIFI_LINK_QUALITY:
                    result = _wifiData.LinkQuality;
                    break;
                case AvailablePartitionTestReportMetricType.WIFI_RSSI:
                    result = _wifiData.Rssi;
                    break;
                case AvailablePartitionTestReportMetricType.WIFI_RSSI_MAX:
                    result = _wifiData.RssiMax;
                    break;

                default:
                    result = base.GetMetricValue(metricType, helperData);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Passes the chosen WiFi value to the matching AggregateMeasurement overload. RSSI values
        /// are cast to int? to pick that overload. Metrics not handled here go to the base class.
        /// </summary>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool result;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.WIFI_CONNECTION_DURATION:
                    result = AggregateMeasurement(measurement, _wifiData.ConnectionDuration);
                    break;
                case AvailablePartitionTestReportMetricType.WIFI_MAX_RECEIVE_RATE:
                    result = AggregateMeasurement(measurement, _wifiData.MaxReceiveRate);
                    break;
                case AvailablePartitionTestReportMetricType.WIFI_MAX_TRANSMIT_RATE:
                    result = AggregateMeasurement(measurement, _wifiData.MaxTransmitRate);
                    break;
                case AvailablePartitionTestReportMetricType.WIFI_SIGNAL_QUALITY:
                    result = AggregateMeasurement(measurement, _wifiData.SignalQuality);
                    break;
                case AvailablePartitionTestReportMetricType.WIFI_SIGNAL_STRENGTH:
                    result = AggregateMeasurement(measurement, _wifiData.SignalStrength);
                    break;

                case AvailablePartitionTestReportMetricType.WIFI_LINK_QUALITY:
                    result = AggregateMeasurement(measurement, _wifiData.LinkQuality);
                    break;
                case AvailablePartitionTestReportMetricType.WIFI_RSSI:
                    result = AggregateMeasurement(measurement, (int?)_wifiData.Rssi);
                    break;
                case AvailablePartitionTestReportMetricType.WIFI_RSSI_MAX:
                    result = AggregateMeasurement(measurement, (int?)_wifiData.RssiMax);
                    break;

                default:
                    result = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }

            return result;
        }

        #endregion

        #region Feeder Alert

        /// <summary>
        /// Returns the grouping key for a feeder alert filter: MAC address and SSID come straight
        /// from WifiData, and the step dimensions fall back through name, delegate and index. Other
        /// filter types go to the base class.
        /// </summary>
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object result = null;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.WIFI_MAC_ADDRESS:
                    result = _wifiData.MacAddress;
                    break;
                case AvailableLightCustomReportNonDateKey.WIFI_SSID:
                    result = _wifiData.Ssid;
                    break;
                    
                case AvailableLightCustomReportNonDateKey.TRANSACTION_STEP:
                    // Numeric filters get the step index, defaulting to 1 when it is null.
                    // Text-based filters use the delegate, defaulting to an empty string.
                    if (!filter.IsFilterTextBased)
                        result = (ushort?)_stepNameIndex ?? 1;
                    else
                    {
                        result = delGenerateObject(this, filter) ?? string.Empty;
                    }
                    break;
                case AvailableLightCustomReportNonDateKey.TRANSACTION_STEP_NAME:
                    // Fallback order: stored name, then the delegate, then a default name built
                    // from the index, or an empty string when there is no index.
                    result = _stepName ??
                                delGenerateObject(this, filter) ??
                                (!_stepNameIndex.HasValue
                                     ? string.Empty
                                     : DataViewDimensionHelper.CreateDefaultTransactionStepName(_stepNameIndex.Value));
                    break;

                case AvailableLightCustomReportNonDateKey.TRANSACTION_STEP_NAME_WITH_INDEX:
                    // Uses both index and name when both are present. Otherwise the delegate
                    // decides, and if it returns null the key is built from the index alone, or is
                    // empty when there is no index.
                    bool hasStepIndex = _stepNameIndex.HasValue;
                    if (_stepNameIndex.HasValue && !string.IsNullOrEmpty(_stepName))
                        result = DataViewDimensionHelper.GetTransactionStepNameWithIndex(_stepNameIndex.Value, _stepName);
                    else
                    {
                        object tempResult = delGenerateObject(this, filter);
                        if (tempResult == null)
                        {
                            if (!hasStepIndex)
                                tempResult = string.Empty;
                            else
                                tempResult = DataViewDimensionHelper.GetTransactionStepNameWithIndex(_stepNameIndex.Value, null);
                        }

                        result = tempResult;
                    }
                    break;

                default:
                    result = base.GetDimensionKey(filter, delGenerateObject);
                    break;
            }

            return result;
        }

        #endregion

        #region Macros

        /// <summary>
        /// Matches the keyword without regard to case, and the base class also receives it in lower
        /// case. Nullable numbers give an empty string when unset, but a null MAC address or SSID
        /// leaves result null, so the method returns false for them.
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;

            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "timingconnectionduration":
                    result = _wifiData.ConnectionDuration.ToString();
                    break;
                case "macaddress":
                    result = _wifiData.MacAddress;
                    break;
                case "maxreceiverate":
                    result = _wifiData.MaxReceiveRate.ToString();
                    break;
                case "maxtransmitrate":
                    result = _wifiData.MaxTransmitRate.ToString();
                    break;
                case "signalquality":
                    result = _wifiData.SignalQuality.ToString();
                    break;
                case "signalstrength":
                    result = _wifiData.SignalStrength.ToString();
                    break;
                case "stepname":
                    result = !string.IsNullOrEmpty(_stepName) ? _stepName : string.Empty;
                    break;
                case "ssid":
                    result = _wifiData.Ssid;
                    break;
                case "linkquality":
                    result = _wifiData.LinkQuality.ToString();
                    break;
                case "rssi":
                    result = _wifiData.Rssi.ToString();
                    break;
                case "rssimax":
                    result = _wifiData.RssiMax.ToString();
                    break;
                default:
                    base.HandleMacros(keyword, parameters, out result); // parent is able to handle
                    break;
            }

            return result != null;
        }

        #endregion

        #region Transaction Synthetic

        /// <summary>
        /// Index 0 returns this node after adjusting the error code with the next step. A higher
        /// index follows that many next links. For example, in a chain A→B→C, index 2 gives C and
        /// index 5 reaches null. Without a next step, index 1 still returns this node and any
        /// higher index returns null.
        /// </summary>
        public override BaseSyntheticNodeRawData GetTransactionStepRawData(ushort transactionStepIndex, BaseSyntheticNodeRawData prevData = null)
        {
            SyntheticNodeWifiRawData result = this;
            if (transactionStepIndex == 0)
            {
                AdjustErrorCodeForTimeoutErrorInTransaction(_nextStepRawData);
            }
            else if (_nextStepRawData != null)
            {
                while (0 < transactionStepIndex && result != null)
                {
                    result = result._nextStepRawData;
                    transactionStepIndex--;
                }
            }
            else if (1 < transactionStepIndex)
            {
                result = null;
            }

            return result;
        }

        #endregion

        #region Prepare For Cache

        /// <summary>
        /// Once a hash exists, the plain name is dropped, so StepName reads null afterwards and
        /// dimension keys fall back to the delegate. The same is applied down the whole chain.
        /// </summary>
        public override void PrepareForCache()
        {
            base.PrepareForCache();

            if (_hashDJB2StepName != null)
                _stepName = null;

            _nextStepRawData?.PrepareForCache();
        }

        #endregion

        #region Transparent

        /// <summary>
        /// Force the serialization of the step name without hashing it.
        /// </summary>
        public void ForceStepNameSerialization()
        {
            // With the hash cleared, binary output includes the plain step name for versions above
            // 1, and Equals then compares that name for binary-read data.
            _hashDJB2StepName = null;
        }

        #endregion

        #region Synthetic Test Monitor

        /// <summary>
        /// The extra monitor header text comes entirely from the WifiData.
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            string result = _wifiData.GetMonitorHeaderAdditional(format);
            return result;
        }

        /// <summary>
        /// The extra monitor content comes entirely from the WifiData, in the given format.
        /// </summary>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            string result = _wifiData.GetMonitorContentAdditional(format);
            return result;
        }

        #endregion
    }
}
