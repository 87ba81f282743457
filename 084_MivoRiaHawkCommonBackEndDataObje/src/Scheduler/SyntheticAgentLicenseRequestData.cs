/*
 * Carries one synthetic agent license request, made of a license string, a MAC address and a
 * machine name, as a versioned data contract. Each public setter routes its value through
 * ConfigParameter.SetMember, which trims whitespace and truncates at StringSizeMax. Direct field
 * copies in the copy constructor and in Clear bypass that. The object serializes to string-keyed
 * JSON, to byte-keyed JSON, and to binary, where the base header comes first and the byte-keyed
 * form follows. It also supports cloning, equality on the three strings, HTML monitor rows and
 * random filling from RandomizeParameter settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    [CPDataContract(CPDataContractId.SyntheticAgentLicenseRequest)]
    public class SyntheticAgentLicenseRequestData : BaseVersionedData, IJsonReaderWriterByteDictionary
                                                   , ICloneable
                                                   , IEquatable<SyntheticAgentLicenseRequestData>
                                                   , IJsonReaderWriter
                                                   , IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "SyntheticAgentLicenseRequestData";

        public const string RandomizeVersionKey = ClassName + ".Version";
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        public const string RandomizeLicenseKey = ClassName + ".License";
        /// <summary>
        /// Using RandomizeMachineNameKey before its declaration works only because it is a const;
        /// if it were static readonly, it would still be null here.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMachineName = new EnglishStringRandomizeParameter(RandomizeMachineNameKey, 8, 16);
        public const string RandomizeMACAddressKey = ClassName + ".MACAddress";
        private static readonly RandomizeParameter RandomizeMACAddress = new EnglishStringRandomizeParameter(RandomizeMACAddressKey, RandomizeStringCase.UPPERCASE, 12);
        public const string RandomizeMachineNameKey = ClassName + ".MachineName";
        private static readonly RandomizeParameter RandomizeLicense = new EnglishStringRandomizeParameter(RandomizeLicenseKey, 32, 64);

        /// <summary>
        /// Stable byte keys shared by the byte-keyed Write/Read and the CPMember attributes.
        /// Changing one breaks reading data already stored in byte form.
        /// </summary>
        private const byte ByteKeyLicense = 1;
        private const byte ByteKeyMACAddress = 2;
        private const byte ByteKeyMachineName = 3;

        private const string JsonKeyLicense = "license";
        private const string JsonKeyMACAddress = "mac";
        private const string JsonKeyMachineName = "machine";

        private string _machineName;
        private string _macAddress;
        private string _license;

        [CPMember(ByteKeyLicense, Max = ConfigParameterStringLimits.StringSizeMax)]
        public string License
        {
            get => _license;
            // Every assignment goes through this trim-and-truncate path, including values from
            // Read and Randomize.
            set => ConfigParameter.SetMember(ref _license, value, ConfigParameterStringLimits.StringSizeMax, RandomizeLicenseKey, ConfigParameter.SetMemberOptions.TrimWhitespaceTruncateOnOverflow);
        }

        [CPMember(ByteKeyMACAddress, Max = ConfigParameterStringLimits.StringSizeMax)]
        public string MACAddress
        {
            get => _macAddress;
            set => ConfigParameter.SetMember(ref _macAddress, value, ConfigParameterStringLimits.StringSizeMax, RandomizeMACAddressKey, ConfigParameter.SetMemberOptions.TrimWhitespaceTruncateOnOverflow);
        }

        [CPMember(ByteKeyMachineName, Max = ConfigParameterStringLimits.StringSizeMax)]
        public string MachineName
        {
            get => _machineName;
            set => ConfigParameter.SetMember(ref _machineName, value, ConfigParameterStringLimits.StringSizeMax, RandomizeMachineNameKey, ConfigParameter.SetMemberOptions.TrimWhitespaceTruncateOnOverflow);
        }

        public override byte CurrentVersion => CurrentVersionValue;
        /// <summary>
        /// Initial capacity of the string-keyed dictionary built in Write(out JsonObject).
        /// </summary>
        public override int DictionaryCapacity => 7;

        public SyntheticAgentLicenseRequestData()
        {
        }

        public SyntheticAgentLicenseRequestData(string license, string machineName = null, string macAddress = null)
        {
            License = license;
            MachineName = machineName;
            MACAddress = macAddress;
        }

        /// <summary>
        /// Copies the fields directly because the source values already passed through the setters;
        /// base(copyFrom) handles the inherited part.
        /// </summary>
        public SyntheticAgentLicenseRequestData(SyntheticAgentLicenseRequestData copyFrom)
          : base(copyFrom)
        {
            _license = copyFrom._license;
            _macAddress = copyFrom._macAddress;
            _machineName = copyFrom._machineName;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
            => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

        /// <summary>
        /// The output includes the full license text.
        /// </summary>
        public override string ToString() => $"{JsonKeyLicense}={_license}, {JsonKeyMachineName}={_machineName}, {JsonKeyMACAddress}={_macAddress}";

        #region --- ICloneable ---
        public object Clone() => new SyntheticAgentLicenseRequestData(this);
        #endregion

        #region --- IJsonReaderWriter ---
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            new JsonSerializationByteBuilder(writer)
                .AddEntry(ByteKeyLicense, _license)
                .AddEntry(ByteKeyMACAddress, _macAddress)
                .AddEntry(ByteKeyMachineName, _machineName);
        }

        /// <summary>
        /// Reads through the property setters, so loaded values are normalized the same way as
        /// assigned ones.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var deserializer = new JsonByteDeserializer(reader);
            MachineName = deserializer.GetString(ByteKeyMachineName);
            MACAddress = deserializer.GetString(ByteKeyMACAddress);
            License = deserializer.GetString(ByteKeyLicense);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyLicense, _license)
                .AddEntry(JsonKeyMachineName, _machineName)
                .AddEntry(JsonKeyMACAddress, _macAddress);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);
            License = deserializer.GetString(JsonKeyLicense);
            MACAddress = deserializer.GetString(JsonKeyMACAddress);
            MachineName = deserializer.GetString(JsonKeyMachineName);
        }

        /// <summary>
        /// The base data is written before the byte-keyed BSON body, and Read must consume it in
        /// the same order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            this.WriteByteBson(writer, true);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            this.ReadByteBson(reader, true);
        }

        public void Write(out JsonObject writer)
        {
            var dictionary = new Dictionary<string, JsonObject>(DictionaryCapacity);
            Write(dictionary);
            writer = new JsonObject(dictionary);
        }

        /// <summary>
        /// Accepts either the string-keyed or the byte-keyed form of a JsonObject; anything else
        /// throws ArgumentException.
        /// </summary>
        public void Read(JsonObject reader)
        {
            if (reader.IsDictionary)
                Read(reader.DictionaryObject);
            else if (reader.IsByteDictionary)
                Read(reader.ByteDictionaryObject);
            else
                throw new ArgumentException("Invalid JSON object");
        }
        #endregion

        #region --- IMonitor ---
        /// <summary>
        /// Opens the table and writes its key/value header; GetMonitorContent supplies the rows to
        /// go inside it.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Table().TableKeyValueHeader();
            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.TableKeyValueRecord("License", _license)
                  .TableKeyValueRecord("Machine-Name",  _machineName)
                  .TableKeyValueRecord("MAC-Address", _macAddress);
            return writer.ToString();
        }
        #endregion

        #region --- IEquatable ---
        /// <summary>
        /// Compares the three strings with ordinal equality, where two nulls count as equal;
        /// Version is not compared.
        /// </summary>
        public bool Equals(SyntheticAgentLicenseRequestData other)
        {
            return (other != null && string.Equals(_license, other._license) && string.Equals(_macAddress, other._macAddress) && string.Equals(_machineName, other._machineName));
        }
        #endregion

        #region --- IRandomize ---
        /// <summary>
        /// Version is randomized first, then each string is produced from the caller's parameters
        /// and still passes through the setters.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            License = RandomizeUtility.RandomString(parameters, RandomizeLicense);
            MACAddress = RandomizeUtility.RandomString(parameters, RandomizeMACAddress);
            MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName);
        }
        #endregion

        /// <summary>
        /// Clears the three strings without going through the setters; Version is left unchanged.
        /// </summary>
        public void Clear()
        {
            _license = null;
            _macAddress = null;
            _machineName = null;
        }
    }
}
