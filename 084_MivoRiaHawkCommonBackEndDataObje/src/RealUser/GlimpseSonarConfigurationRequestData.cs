/*
 * A serializable request carrying a division, license key, user, device name and optional machine
 * details, converted to and from a JSON dictionary with short keys. Incoming text enters through
 * ParseRequestBody, which parses it and fills every field through Read. It then checks the
 * required values and looks the division up in FeederDivisionJob, throwing
 * GlimpseSonarConfigurationException with a short code at the first failure. GetRequestBody goes
 * the other way through Write. Randomize fills the fields from RandomizeParameter defaults, and
 * the monitor methods render the same fields as an HTML key/value table.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.Configuration;
using MivoRia.Hawk.Common.Interfaces.Monitor;
using MivoRia.Hawk.Common.Interfaces.Network;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [Serializable]
    [DataContract]
    // ReSharper disable once InconsistentNaming
    public class GlimpseSonarConfigurationRequestData : ICloneable, IEquatable<GlimpseSonarConfigurationRequestData>, IJsonReaderWriter, 
        IMonitorHeaderContentFooter, IRandomize
    {
        #region Constants

        /// <summary>
        /// Version fed to the version randomize parameter and to GetVersionParameters; Write never
        /// puts it into the JSON body.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        public const string ClassName = @"GlimpseSonarConfigurationRequestData";

        /// <summary>
        /// Each Randomize*Key is a lookup key for the parameters dictionary handed to Randomize;
        /// the license key constant is also passed to ConfigParameter.SetMember by the LicenseKey
        /// setter.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + @".Version";
        public const string RandomizeChangeDateKey = ClassName + @".ChangeDate";
        public const string RandomizeDivisionIdKey = ClassName + @".DivisionId";
        public const string RandomizeLicenseKeyKey = ClassName + @".LicenseKey";
        public const string RandomizeUserIdKey = ClassName + @".UserId";
        public const string RandomizeDeviceNameKey = ClassName + @".DeviceName";
        public const string RandomizeRemainActivatedKey = ClassName + @".RemainActivated";
        public const string RandomizeIsNProbeInstalledKey = ClassName + @".IsNProbeInstalled";
        public const string RandomizeHasPrevMachineIdKey = ClassName + @".HasPrevMachineId";
        public const string RandomizePrevMachineIdKey = ClassName + @".PrevMachineId";
        public const string RandomizeHasEndpointSiteTypeFlagsKey = ClassName + ".HasEndpointSiteTypeFlags";
        public const string RandomizeEndpointSiteTypeFlagsKey = ClassName + @".EndpointSiteTypeFLags";
        public const string RandomizeHasInternalIPAddressKey = ClassName + ".HasInternalIPAddress";

        /// <summary>
        /// Read looks these keys up by exact name, so renaming one makes bodies written with the
        /// old name read as if that value were absent.
        /// </summary>
        private const string JsonKeyChangeDate = @"c";
        private const string JsonKeyDivisionId = @"d";
        private const string JsonKeyLicenseKey = @"l";
        private const string JsonKeyUserId = @"u";
        private const string JsonKeyDeviceName = @"m";
        private const string JsonKeyRemainActivated = @"r";
        private const string JsonKeyIsNProbeInstalled = @"np";
        private const string JsonKeyPrevMachineId = @"p";
        private const string JsonKeyEndpointSiteType = @"t";
        private const string JsonKeyInternalIPAddress = @"iip";

        /// <summary>
        /// Used by the field initializer, by Clear and by Read when "r" is absent, so a body
        /// without that key reads as remain-activated true.
        /// </summary>
        private const bool RemainActivatedByDefault = true;

        #endregion

        #region Variables

        private DateTime? _changeDate;
        private int _divisionId;
        private string _licenseKey;
        private long _userId;
        private string _deviceName;
        private bool _remainActivated = RemainActivatedByDefault;
        private bool _isNProbeInstalled;
        private JsonObject _json = new JsonObject();

        #endregion

        #region Properties

        public DateTime? ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

        public int DivisionId
        {
            get { return _divisionId; }
            set { _divisionId = value; }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            // Unlike the other setters, this routes through ConfigParameter.SetMember with 255 and
            // the license randomize key; Read and Randomize assign through this property, so their
            // values take the same path.
            set { ConfigParameter.SetMember(ref _licenseKey, value, 255, RandomizeLicenseKeyKey, 0); }
        }

        public long UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }
        public bool RemainActivated
        {
            get { return _remainActivated; }
            set { _remainActivated = value; }
        }
        public bool IsNProbeInstalled
        {
            get { return _isNProbeInstalled; }
            set { _isNProbeInstalled = value; }
        }

        /// <summary>
        /// Null stands for "not supplied"; Read uses the nullable getters for the first two, so a
        /// missing key gives null rather than 0.
        /// </summary>
        public int? PrevMachineId { get; set; }
        public byte? EndpointSiteTypeFlags { get; set; }
        public string InternalIPAddress { get; set; }

        /// <summary>
        /// Initial capacity for the dictionary built in Write(out); Write makes ten AddEntry calls
        /// at most, so the dictionary never has to grow.
        /// </summary>
        public int DictionaryCapacity
        {
            get
            {
                return 11;
            }
        }

        #endregion

        #region Construction

        public GlimpseSonarConfigurationRequestData()
        {
        }

        /// <summary>
        /// Copies all ten values; every one is a value type, a nullable or a string, so the copy
        /// shares no mutable state with the source. A null argument throws on the first line.
        /// </summary>
        public GlimpseSonarConfigurationRequestData(GlimpseSonarConfigurationRequestData copyFrom)
        {
            _changeDate = copyFrom._changeDate;
            _divisionId = copyFrom._divisionId;
            _licenseKey = copyFrom._licenseKey;
            _userId = copyFrom._userId;
            _deviceName = copyFrom._deviceName;
            _remainActivated = copyFrom._remainActivated;
            _isNProbeInstalled = copyFrom._isNProbeInstalled;
            PrevMachineId = copyFrom.PrevMachineId;
            EndpointSiteTypeFlags = copyFrom.EndpointSiteTypeFlags;
            InternalIPAddress = copyFrom.InternalIPAddress;
        }

        #endregion

        #region IRandomize

        /// <summary>
        /// Delegates to RandomizeUtility, supplying this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Returns an independent copy built by the copy constructor.
        /// </summary>
        public object Clone()
        {
            return new GlimpseSonarConfigurationRequestData(this);
        }

        #endregion

        #region IJsonReaderWriter

        /// <summary>
        /// Builds a fresh dictionary, fills it through the dictionary overload and wraps it in a
        /// new JsonObject.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var dictionary = new Dictionary<string, JsonObject>(DictionaryCapacity);
            Write(dictionary);
            writer = new JsonObject(dictionary);
        }

        /// <summary>
        /// Division is written only when positive, license and device name only when non-empty,
        /// change date only when set and IP only when not whitespace; user id is always written,
        /// even when 0. For example, division 0 and an empty license give a body without "d" or
        /// "l", which ParseRequestBody rejects with "no-division".
        /// </summary>
        public void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder jsonSerializer = new JsonSerializationBuilder(writer);

            if (0 < _divisionId) jsonSerializer.AddEntry(JsonKeyDivisionId, _divisionId);
            if (!string.IsNullOrEmpty(_licenseKey)) jsonSerializer.AddEntry(JsonKeyLicenseKey, _licenseKey);
            jsonSerializer.AddEntry<long>(JsonKeyUserId, _userId);
            // Read turns this string back with DateTimeUtility.ConvertStringToDateTimeUtc.
            if (_changeDate.HasValue) jsonSerializer.AddEntry(JsonKeyChangeDate, DateTimeUtility.GetString(_changeDate.Value), null);
            if (!string.IsNullOrEmpty(_deviceName)) jsonSerializer.AddEntry(JsonKeyDeviceName, _deviceName);
            jsonSerializer.AddEntry(JsonKeyRemainActivated, _remainActivated, true);
            jsonSerializer.AddEntry(JsonKeyIsNProbeInstalled, _isNProbeInstalled);
            jsonSerializer.AddEntry(JsonKeyPrevMachineId, PrevMachineId);
            jsonSerializer.AddEntry(JsonKeyEndpointSiteType, EndpointSiteTypeFlags);
            if (!string.IsNullOrWhiteSpace(InternalIPAddress)) jsonSerializer.AddEntry(JsonKeyInternalIPAddress, InternalIPAddress);
        }

        /// <summary>
        /// The JSON is validated as a dictionary before its DictionaryObject is read.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();
            Read(reader.DictionaryObject);
        }

        /// <summary>
        /// Every field is assigned, so nothing from an earlier Read or Randomize survives; a
        /// missing or empty change date becomes null.
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer jsonDeserializer = new JsonDeserializer(reader);

            string changeDate = jsonDeserializer.GetString(JsonKeyChangeDate);
            if (!string.IsNullOrEmpty(changeDate)) _changeDate = DateTimeUtility.ConvertStringToDateTimeUtc(changeDate);
            else _changeDate = null;
            _divisionId = jsonDeserializer.GetInt(JsonKeyDivisionId);
            // Assigned through the property so the value passes through ConfigParameter.SetMember.
            LicenseKey = jsonDeserializer.GetString(JsonKeyLicenseKey);
            _userId = jsonDeserializer.GetLong(JsonKeyUserId);
            _deviceName = jsonDeserializer.GetString(JsonKeyDeviceName);
            // Falls back to true when the key is missing, matching the default for new objects.
            _remainActivated = jsonDeserializer.GetBool(JsonKeyRemainActivated, RemainActivatedByDefault);
            _isNProbeInstalled = jsonDeserializer.GetBool(JsonKeyIsNProbeInstalled);
            PrevMachineId = jsonDeserializer.GetIntNullable(JsonKeyPrevMachineId);
            EndpointSiteTypeFlags = jsonDeserializer.GetByteNullable(JsonKeyEndpointSiteType);
            InternalIPAddress = jsonDeserializer.GetString(JsonKeyInternalIPAddress);
        }

        #endregion

        #region IEquatable

        /// <summary>
        /// Resets every field; remain-activated goes back to true and device name becomes an empty
        /// string. Randomize calls this first.
        /// </summary>
        public void Clear()
        {
            _changeDate = null;
            _divisionId = 0;
            _licenseKey = null;
            _userId = 0;
            _deviceName = string.Empty;
            _remainActivated = RemainActivatedByDefault;
            _isNProbeInstalled = false;
            PrevMachineId = null;
            EndpointSiteTypeFlags = null;
            InternalIPAddress = null;
        }

        /// <summary>
        /// Compares all ten values, using ObjectUtility.Equals for the nullable number fields; a
        /// null argument throws, since other's fields are read directly.
        /// </summary>
        public bool Equals(GlimpseSonarConfigurationRequestData other)
        {
            bool rc = _divisionId.Equals(other._divisionId) && string.Equals(_licenseKey, other._licenseKey) &&
                      _userId.Equals(other._userId) && _changeDate.Equals(other._changeDate) && string.Equals(_deviceName, other._deviceName) &&
                      _remainActivated.Equals(other._remainActivated) && _isNProbeInstalled.Equals(other._isNProbeInstalled) && 
                      ObjectUtility.Equals<int>(PrevMachineId, other.PrevMachineId) &&
                      ObjectUtility.Equals<byte>(EndpointSiteTypeFlags, other.EndpointSiteTypeFlags) && string.Equals(InternalIPAddress, other.InternalIPAddress);
            return rc;
        }

        #endregion

        #region IRandomize

        /// <summary>
        /// Default parameter for each key; Randomize passes it together with the caller's
        /// dictionary to RandomizeUtility.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 100, 1000);
        private static readonly RandomizeParameter RandomizeLicenseKey = new EnglishStringRandomizeParameter(RandomizeLicenseKeyKey, 32, 64);
        private static readonly RandomizeParameter RandomizeUserId = new RandomizeParameter(RandomizeUserIdKey, 100000, 1000000);
        private static readonly RandomizeParameter RandomizeDeviceName = new EnglishStringRandomizeParameter(RandomizeDeviceNameKey, 4, 15);
        private static readonly RandomizeParameter RandomizeRemainActivated = new BooleanRandomizeParameter(RandomizeRemainActivatedKey, 100);
        private static readonly RandomizeParameter RandomizeIsNProbeInstalled = new BooleanRandomizeParameter(RandomizeIsNProbeInstalledKey, 50);
        /// <summary>
        /// The Has* booleans decide whether the matching optional value is generated at all or left
        /// null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasPrevMachineId = new BooleanRandomizeParameter(RandomizeHasPrevMachineIdKey, 90);
        private static readonly RandomizeParameter RandomizePrevMachineId = new RandomizeParameter(RandomizePrevMachineIdKey, 1, 500);
        private static readonly RandomizeParameter RandomizeHasEndpointSiteTypeFlags = new BooleanRandomizeParameter(RandomizeHasEndpointSiteTypeFlagsKey, 50);
        private static readonly RandomizeParameter RandomizeEndpointSiteTypeFlags = new RandomizeParameter(RandomizeEndpointSiteTypeFlagsKey, 0, 7);
        private static RandomizeParameter RandomizeHasInternalIPAddress = new BooleanRandomizeParameter(RandomizeHasInternalIPAddressKey, 50);

        /// <summary>
        /// Clear runs first because the internal IP branch has no else: when its gate is false the
        /// address stays null from Clear rather than keeping an older value. The user id comes from
        /// RandomInt and is widened to long.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            LicenseKey = RandomizeUtility.RandomString(parameters, RandomizeLicenseKey);
            _userId = RandomizeUtility.RandomInt(parameters, RandomizeUserId);
            _deviceName = RandomizeUtility.RandomString(parameters, RandomizeDeviceName);
            _remainActivated = RandomizeUtility.RandomBoolean(parameters, RandomizeRemainActivated);
            PrevMachineId = RandomizeUtility.RandomBoolean(parameters, RandomizeHasPrevMachineId) ? RandomizeUtility.RandomInt(parameters, RandomizePrevMachineId) : (int?)null;
            EndpointSiteTypeFlags = RandomizeUtility.RandomBoolean(parameters, RandomizeHasEndpointSiteTypeFlags) ? RandomizeUtility.RandomByte(parameters, RandomizeEndpointSiteTypeFlags) : (byte?)null;
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasInternalIPAddress))
            {
                // The address itself takes no parameters; only whether one is set is governed by
                // the dictionary.
                InternalIPAddress = RandomizeUtility.RandomIPAddress().ToString();
            }
            _isNProbeInstalled = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNProbeInstalled);
        }

        #endregion

        #region IMonitorDisplayer

        /// <summary>
        /// Header and footer are delegated to MonitorQuerySingleton; only the content is specific
        /// to this class.
        /// </summary>
        public string GetMonitorHeader(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        /// <summary>
        /// Writes one row per field in a fixed order. A previous machine id becomes an anchor to
        /// that FeederMachineJob entry, otherwise a non-breaking space; a null IP is shown as an
        /// empty string.
        /// </summary>
        public string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.TableKeyValueRecord("Division-Id", _divisionId)
                .TableKeyValueRecord("License-Key", LicenseKey)
                .TableKeyValueRecord("Device-Name", _deviceName)
                .TableKeyValueRecord("User-Id", _userId)
                .TableKeyValueRecord("Remain-Activated", _remainActivated)
                .TableKeyValueRecord("Is-NProbe-Installed", _isNProbeInstalled)
                .TableKeyValueRecord("Previous-Logger", PrevMachineId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(FeederMachineJob.Instance, PrevMachineId.Value, PrevMachineId.Value.ToString()) : @"&nbsp;")
                .TableKeyValueRecord("Endpoint-Site-Type-Flags", EndpointSiteTypeFlags)
                .TableKeyValueRecord("Change-Date", _changeDate)
                .TableKeyValueRecord("Internal-IP-Address", InternalIPAddress ?? string.Empty);
            return writer.ToString();
        }

        public string GetMonitorFooter(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorFooter(format);
        }

        #endregion

        #region Request

        /// <summary>
        /// Serializes through Write(out), so the body holds only the entries Write decides to emit.
        /// </summary>
        public string GetRequestBody()
        {
            JsonObject body;
            Write(out body);
            return body.ToString();
        }

        /// <summary>
        /// Rejects empty input, then anything that fails to parse or is not a JSON object, then a
        /// non-positive division, an empty license, a zero user, a division FeederDivisionJob does
        /// not know, and finally an empty device name. With validateUserId false both the user and
        /// device-name checks are skipped. Read has already overwritten the fields when a
        /// validation error is thrown.
        /// </summary>
        public void ParseRequestBody(string data, bool validateUserId = true)
        {
            if (string.IsNullOrEmpty(data)) throw new GlimpseSonarConfigurationException("no-request");

            JsonObject json = new JsonObject();

            try
            {
                json.Parse(data);
            }
            catch (Exception e)
            {
                // The parser's exception is kept as the inner exception under the
                // "invalid-request" code.
                throw new GlimpseSonarConfigurationException("invalid-request", e);
            }
            // Valid JSON that is not an object, such as an array, is rejected with the same code
            // as unparseable text.
            if (!json.IsDictionary) throw new GlimpseSonarConfigurationException("invalid-request");

            Read(json.DictionaryObject);

            if (!(0 < _divisionId)) throw new GlimpseSonarConfigurationException("no-division");
            if (string.IsNullOrEmpty(_licenseKey)) throw new GlimpseSonarConfigurationException("no-license");
            if (validateUserId && _userId == 0) throw new GlimpseSonarConfigurationException("no-user");

            // If the job instance itself is null the lookup yields null and the request fails as
            // "invalid-division".
            FeederDivision division = FeederDivisionJob.Instance?[_divisionId];
            if (division == null) throw new GlimpseSonarConfigurationException("invalid-division");

            // Checked after the division lookup, so an unknown division is reported before a
            // missing device name.
            if (validateUserId && string.IsNullOrEmpty(_deviceName)) throw new GlimpseSonarConfigurationException("no-device-name");
        }

        #endregion
    }
}
