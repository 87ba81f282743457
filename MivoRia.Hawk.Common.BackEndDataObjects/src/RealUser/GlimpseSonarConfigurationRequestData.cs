/*
 * Holds one device's configuration request: division, license key, user, device name, activation
 * and probe flags, an optional previous machine id, site type flags and an internal IP address.
 * GetRequestBody goes through Write(out) and Write(dictionary) to build a compact JSON object.
 * ParseRequestBody goes the other way: it parses the text, loads every field through Read, and
 * only then checks the required values and that the division exists. Randomize calls Clear before
 * drawing new values, so fields it skips keep their defaults. The monitor methods turn the same
 * fields into an HTML key/value table.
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Read and Write must use the same key constants, or a body one side writes will not load on
    /// the other; the copy constructor, Clear, Equals and Randomize must also list every field, or
    /// new fields get lost.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GlimpseSonarConfigurationRequestData : ICloneable, IEquatable<GlimpseSonarConfigurationRequestData>, IJsonReaderWriter, IMonitorHeaderContentFooter, IRandomize
    {
        /// <summary>
        /// Passed as the only allowed value of the version randomize parameter and as the current
        /// version to GetVersionParameters.
        /// </summary>
        public const byte CurrentVersionValue = 4;
        public const string ClassName = nameof(GlimpseSonarConfigurationRequestData);
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
        public const string RandomizeLicenseKeyKey = ClassName + ".LicenseKey";
        public const string RandomizeUserIdKey = ClassName + ".UserId";
        public const string RandomizeDeviceNameKey = ClassName + ".DeviceName";
        public const string RandomizeRemainActivatedKey = ClassName + ".RemainActivated";
        public const string RandomizeIsNProbeInstalledKey = ClassName + ".IsNProbeInstalled";
        public const string RandomizeHasPrevMachineIdKey = ClassName + ".HasPrevMachineId";
        public const string RandomizePrevMachineIdKey = ClassName + ".PrevMachineId";
        public const string RandomizeHasEndpointSiteTypeFlagsKey = ClassName + ".HasEndpointSiteTypeFlags";
        public const string RandomizeEndpointSiteTypeFlagsKey = ClassName + ".EndpointSiteTypeFLags";
        public const string RandomizeHasInternalIPAddressKey = ClassName + ".HasInternalIPAddress";

        /// <summary>
        /// Each static parameter pairs a randomize key with a range, a string length range or a
        /// boolean setting; Randomize hands these to RandomizeUtility along with the caller's
        /// parameter dictionary.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] {CurrentVersionValue});
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 100, 1000);
        private static readonly RandomizeParameter RandomizeLicenseKey = new EnglishStringRandomizeParameter(RandomizeLicenseKeyKey, 32, 64);
        private static readonly RandomizeParameter RandomizeUserId = new RandomizeParameter(RandomizeUserIdKey, 100000, 1000000);
        private static readonly RandomizeParameter RandomizeDeviceName = new EnglishStringRandomizeParameter(RandomizeDeviceNameKey, 4, 15);
        private static readonly RandomizeParameter RandomizeRemainActivated = new BooleanRandomizeParameter(RandomizeRemainActivatedKey, 100);
        private static readonly RandomizeParameter RandomizeIsNProbeInstalled = new BooleanRandomizeParameter(RandomizeIsNProbeInstalledKey, 50);
        /// <summary>
        /// The Has* parameters only decide whether the matching optional value is drawn at all;
        /// when the draw says no, the property keeps the null that Clear set.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasPrevMachineId = new BooleanRandomizeParameter(RandomizeHasPrevMachineIdKey, 90);
        private static readonly RandomizeParameter RandomizePrevMachineId = new RandomizeParameter(RandomizePrevMachineIdKey, 1, 500);
        private static readonly RandomizeParameter RandomizeHasEndpointSiteTypeFlags = new BooleanRandomizeParameter(RandomizeHasEndpointSiteTypeFlagsKey, 50);
        private static readonly RandomizeParameter RandomizeEndpointSiteTypeFlags = new RandomizeParameter(RandomizeEndpointSiteTypeFlagsKey, 0, 7);
        private static readonly RandomizeParameter RandomizeHasInternalIPAddress = new BooleanRandomizeParameter(RandomizeHasInternalIPAddressKey, 50);

        /// <summary>
        /// Short wire names for the JSON body; Read and Write both depend on them, so renaming one
        /// means existing request bodies no longer load that field.
        /// </summary>
        private const string JsonKeyChangeDate = "c";
        private const string JsonKeyDivisionId = "d";
        private const string JsonKeyLicenseKey = "l";
        private const string JsonKeyUserId = "u";
        private const string JsonKeyDeviceName = "m";
        private const string JsonKeyRemainActivated = "r";
        private const string JsonKeyIsNProbeInstalled = "np";
        private const string JsonKeyPrevMachineId = "p";
        private const string JsonKeyEndpointSiteType = "t";
        private const string JsonKeyInternalIPAddress = "iip";

        /// <summary>
        /// One default shared by the field initializer, Write, Read and Clear, so a missing "r" key
        /// reads back as activated.
        /// </summary>
        private const bool RemainActivatedByDefault = true;
        private bool _remainActivated = RemainActivatedByDefault;


        private JsonObject _json = new JsonObject();

        private DateTime? _changeDate;
        private int _divisionId;
        private string _licenseKey;
        private long _userId;
        private string _deviceName;

        private bool _isNProbeInstalled;

        public DateTime? ChangeDate
        {
            get => _changeDate;

            set => _changeDate = value;
        }
        public int DivisionId
        {
            get => _divisionId;

            set => _divisionId = value;
        }
        public string LicenseKey
        {
            get => this._licenseKey;
            // Unlike the other setters this goes through ConfigParameter.SetMember with 255 and
            // the randomize key, and Read and Randomize assign through this property so the same
            // handling applies to them.
            set => ConfigParameter.SetMember(ref this._licenseKey, value, 255, RandomizeLicenseKeyKey);
        }
        public long UserId
        {
            get => _userId;

            set => _userId = value;
        }
        public string DeviceName
        {
            get => _deviceName;

            set => _deviceName = value;
        }
        public bool RemainActivated
        {
            get => _remainActivated;

            set => this._remainActivated = value;
        }
        public bool IsNProbeInstalled
        {
            get => _isNProbeInstalled;

            set => this._isNProbeInstalled = value;
        }

        public int? PrevMachineId { get; set; }
        /// <summary>
        /// Both nullable members go to Write without a null check, and Read reads them back with
        /// null as the fallback when the key is missing.
        /// </summary>
        public byte? EndpointSiteTypeFlags { get; set; }
        public string InternalIPAddress { get; set; }

        /// <summary>
        /// Initial capacity for the dictionary that Write(out) builds, large enough for the ten
        /// keys Write can add.
        /// </summary>
        public int DictionaryCapacity => 11;

        public GlimpseSonarConfigurationRequestData()
        {
        }
        /// <summary>
        /// Copies fields directly, bypassing the LicenseKey setter; copyFrom must not be null.
        /// Clone relies on this constructor.
        /// </summary>
        public GlimpseSonarConfigurationRequestData(GlimpseSonarConfigurationRequestData copyFrom)
        {
            this._changeDate = copyFrom._changeDate;
            this._divisionId = copyFrom._divisionId;
            this._licenseKey = copyFrom._licenseKey;
            this._userId = copyFrom._userId;
            this._deviceName = copyFrom._deviceName;
            this._remainActivated = copyFrom._remainActivated;
            this._isNProbeInstalled = copyFrom._isNProbeInstalled;
            this.PrevMachineId = copyFrom.PrevMachineId;
            this.EndpointSiteTypeFlags = copyFrom.EndpointSiteTypeFlags;
            this.InternalIPAddress = copyFrom.InternalIPAddress;
        }
        
        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key, so
        /// callers get parameters suited to the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        public object Clone()
        {
            return new GlimpseSonarConfigurationRequestData(this);
        }
        
        /// <summary>
        /// Builds a fresh dictionary, fills it through Write(dictionary), then wraps it as a
        /// JsonObject for GetRequestBody.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(DictionaryCapacity);

            Write(dictionary);

            writer = new JsonObject(dictionary);
        }
        public void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder json = new JsonSerializationBuilder(writer);

            // Only a positive division id is written; ParseRequestBody rejects zero or negative
            // ids, so leaving them out changes nothing on the parsing side.
            if (0 < _divisionId)
                json.AddEntry(JsonKeyDivisionId, _divisionId);

            if (!String.IsNullOrEmpty(_licenseKey))
                json.AddEntry(JsonKeyLicenseKey, _licenseKey);

            // The user id is always written, even when zero; ParseRequestBody decides whether zero
            // is allowed.
            json.AddEntry(JsonKeyUserId, _userId);

            // The date is written as a string, and Read turns it back into a UTC DateTime with
            // DateTimeUtility.
            if (this._changeDate != null)
                json.AddEntry(JsonKeyChangeDate, this._changeDate.Value.GetString());

            if (!string.IsNullOrEmpty(_deviceName))
                json.AddEntry(JsonKeyDeviceName, _deviceName);

            // The default given here is the one Read falls back to, so both sides agree when the
            // key is absent.
            json.AddEntry(JsonKeyRemainActivated, _remainActivated, RemainActivatedByDefault);

            json.AddEntry(JsonKeyIsNProbeInstalled, _isNProbeInstalled, false);

            json.AddEntry(JsonKeyPrevMachineId, PrevMachineId);
            json.AddEntry(JsonKeyEndpointSiteType, EndpointSiteTypeFlags);

            // Whitespace-only addresses are left out here, whereas Read assigns whatever string
            // the key holds.
            if (!String.IsNullOrWhiteSpace(this.InternalIPAddress))
                json.AddEntry(JsonKeyInternalIPAddress, InternalIPAddress);

        }
        /// <summary>
        /// Checks that the JsonObject is a dictionary before handing its contents to the dictionary
        /// overload.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();

            Read(reader.DictionaryObject);
        }
        /// <summary>
        /// Assigns every field, including ones whose keys are missing, so a reused instance keeps
        /// nothing from its previous contents.
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer json = new JsonDeserializer(reader);

            string changeDate = json.GetString(JsonKeyChangeDate);

            // An empty or missing date string becomes null instead of being parsed.
            if (!String.IsNullOrEmpty(changeDate))
                this._changeDate = DateTimeUtility.ConvertStringToDateTimeUtc(changeDate);
            else
                this._changeDate = null;

            this._divisionId = json.GetInt(JsonKeyDivisionId);
            this.LicenseKey = json.GetString(JsonKeyLicenseKey);
            this._userId = json.GetLong(JsonKeyUserId);
            this._deviceName = json.GetString(JsonKeyDeviceName);

            // A missing "r" key gives true and a missing "np" key gives false, matching the
            // defaults Write passes.
            this._remainActivated = json.GetBool(JsonKeyRemainActivated, RemainActivatedByDefault);

            this._isNProbeInstalled = json.GetBool(JsonKeyIsNProbeInstalled, false);

            PrevMachineId = json.GetIntNullable(JsonKeyPrevMachineId, null);
            EndpointSiteTypeFlags = json.GetByteNullable(JsonKeyEndpointSiteType, null);
            InternalIPAddress = json.GetString(JsonKeyInternalIPAddress);
        }

        /// <summary>
        /// Device name is reset to an empty string rather than null; Write skips both in the same
        /// way.
        /// </summary>
        public void Clear()
        {
            this._changeDate = null;
            this._divisionId = 0;
            this._licenseKey = null;
            this._userId = 0;
            this._deviceName = string.Empty;
            this._remainActivated = RemainActivatedByDefault;
            this._isNProbeInstalled = false;

            PrevMachineId = null;
            EndpointSiteTypeFlags = null;
            InternalIPAddress = null;
        }

        /// <summary>
        /// Compares every field, with ordinal string equality for the strings; other must not be
        /// null because its fields are read directly.
        /// </summary>
        public bool Equals(GlimpseSonarConfigurationRequestData other)
        {
            var returnValue = this._divisionId.Equals(other._divisionId) && string.Equals(this._licenseKey, other._licenseKey) && this._userId.Equals(other._userId) && this._changeDate.Equals(other._changeDate) && string.Equals(this._deviceName, other._deviceName) && this._remainActivated.Equals(other._remainActivated) && this._isNProbeInstalled.Equals(other._isNProbeInstalled) && PrevMachineId.Equals(other.PrevMachineId) && EndpointSiteTypeFlags.Equals(other.EndpointSiteTypeFlags) && string.Equals(this.InternalIPAddress, other.InternalIPAddress);

            return returnValue;
        }
        /// <summary>
        /// The draws only read parameters; the IP address draw uses RandomIPAddress(false) and
        /// ignores the dictionary.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Resets first so that InternalIPAddress stays null when its Has* draw says no, since
            // that branch has no else.
            Clear();

            this._changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            this._divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            this.LicenseKey = RandomizeUtility.RandomString(parameters, RandomizeLicenseKey);
            this._userId = RandomizeUtility.RandomInt(parameters, RandomizeUserId);
            this._deviceName = RandomizeUtility.RandomString(parameters, RandomizeDeviceName);
            this._remainActivated = RandomizeUtility.RandomBoolean(parameters, RandomizeRemainActivated);

            // Example: if the has-previous-id draw is true, PrevMachineId gets a value drawn with
            // the 1 to 500 parameter; otherwise it is null.
            PrevMachineId = RandomizeUtility.RandomBoolean(parameters, RandomizeHasPrevMachineId) ? RandomizeUtility.RandomInt(parameters, RandomizePrevMachineId) : (int?)null;
            EndpointSiteTypeFlags = RandomizeUtility.RandomBoolean(parameters, RandomizeHasEndpointSiteTypeFlags) ? RandomizeUtility.RandomByte(parameters, RandomizeEndpointSiteTypeFlags) : (byte?)null;

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasInternalIPAddress))
                InternalIPAddress = RandomizeUtility.RandomIPAddress(false).ToString();

            // Drawn last, after the optional fields, so the order of calls on the parameter source
            // differs from the order of the fields.
            _isNProbeInstalled = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNProbeInstalled);
        }

        public string GetMonitorHeader(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }
        /// <summary>
        /// Each field becomes one table row; the previous machine id is shown as an anchor to the
        /// feeder machine monitor.
        /// </summary>
        public string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // A null previous machine id renders as a non-breaking space so the cell is not empty,
            // and a null IP address renders as an empty string.
            writer
                .TableKeyValueRecord("Division-Id", _divisionId)
                .TableKeyValueRecord("License-Key", LicenseKey)
                .TableKeyValueRecord("Device-Name", _deviceName)
                .TableKeyValueRecord("User-Id", _userId)
                .TableKeyValueRecord("Remain-Activated", _remainActivated)
                .TableKeyValueRecord("Is-NProbe-Installed", _isNProbeInstalled)
                .TableKeyValueRecord("Previous-Logger", 
                    PrevMachineId == null ? "&nbsp;" : MonitorQuerySingleton.GetMonitorAnchor(
                        FeederMachineJob.Instance, (int)PrevMachineId, 
                        ((int)PrevMachineId).ToString()))
                .TableKeyValueRecord("Endpoint-Site-Type-Flags", EndpointSiteTypeFlags)
                .TableKeyValueRecord("Change-Date", this._changeDate)
                .TableKeyValueRecord("Internal-IP-Address", InternalIPAddress ?? string.Empty);

            return writer.ToString();
        }
        public string GetMonitorFooter(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorFooter(format);
        }

        /// <summary>
        /// Serializes the current fields to JSON text; ParseRequestBody reads this format back.
        /// </summary>
        public string GetRequestBody()
        {
            Write(out JsonObject writer);

            return writer.ToString();
        }

        /// <summary>
        /// validateUserId false skips only the user-id and device-name checks; division and license
        /// checks always run. Each failure throws GlimpseSonarConfigurationException with a short
        /// code as the message.
        /// </summary>
        public void ParseRequestBody(string data, bool validateUserId = true)
        {
            //  validate so that we can check the data for potential issues

            if (String.IsNullOrEmpty(data))
                throw new GlimpseSonarConfigurationException("no-request");

            JsonObject jsonObject = new JsonObject();

            // Any parse failure is rethrown as "invalid-request" with the original exception kept
            // as the inner exception.
            try
            {
                jsonObject.Parse(data);
            }
            catch (Exception exception)
            {
                throw new GlimpseSonarConfigurationException("invalid-request", exception);
            }

            // A body that parses but is not a JSON object, such as an array or a bare value, is
            // also rejected as "invalid-request".
            if (!jsonObject.IsDictionary)
                throw new GlimpseSonarConfigurationException("invalid-request");

            // Fields are overwritten here before validation, so after a failed check the instance
            // still holds the rejected values.
            Read(jsonObject.DictionaryObject);

            //  validate the required external attributes

            if (0 >= _divisionId)
                throw new GlimpseSonarConfigurationException("no-division");
            if (String.IsNullOrEmpty(_licenseKey))
                throw new GlimpseSonarConfigurationException("no-license");
            // With validation on, a body that has no "u" key fails here, because Read leaves the
            // user id at zero.
            if (validateUserId && 0 == _userId)
                throw new GlimpseSonarConfigurationException("no-user");

            // The division must exist in the feeder division registry; if that registry instance
            // is null, the lookup yields null and the request is rejected as "invalid-division".
            FeederDivision division = FeederDivisionJob.Instance?[_divisionId];

            if (division == null)
                throw new GlimpseSonarConfigurationException("invalid-division");

            //  validate the device name

            if (validateUserId && string.IsNullOrEmpty(_deviceName))
                throw new GlimpseSonarConfigurationException("no-device-name");
        }
    }
}
