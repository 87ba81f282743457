/*
 * Builds, serialises and parses the compact JSON payload carried in the "CPIR" HTTP response
 * header. The payload holds an optional server processing time and up to six optional parts:
 * machine, machine-static, process, process-static, drive and custom data. On the server side,
 * Assign fills the object from module data and the background job, and then AppendResponseHeader
 * writes ResponseHeader. ResponseHeader uses the module's request flags to shape the JSON and
 * encrypts it when the module asks. On the reading side, ParseResponseHeaders finds the header
 * line, Parse decrypts the text when needed, and Read rebuilds the parts from the JSON dictionary.
 * Randomize fills the same parts for generated test data.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ServiceModel.Web;

using MivoRia.Api.Insight.Core;

namespace MivoRia.Api.Insight.Main
{
    /// <summary>
    /// Each part field may be null, and a null part is left out of the JSON. Every accessor below
    /// returns null rather than throwing when its part is missing.
    /// </summary>
    public class InsightResponseData : ICloneable, IEquatable <InsightResponseData>, IJsonReaderWriter, IRandomize
    {
        #region Public Fields

        public const byte   CurrentVersionValue         = 1;

        /// <summary>
        /// The keys below name entries in the parameter dictionary passed to Randomize and
        /// GetVersionParameters, each matched to a private RandomizeParameter declared near the end
        /// of the class.
        /// </summary>
        public const string RandomizeVersionKey         = "InsightResponseData.Version";
        public const string RandomizeHasCustomDataKey   = "InsightResponseData.HasCustomData";
        public const string RandomizeHasDriveDataKey    = "InsightResponseData.HasDriveData";
        public const string RandomizeHasMachineDataKey  = "InsightResponseData.HasMachineData";
        public const string RandomizeHasMachineDataStaticKey    = "InsightResponseData.HasMachineDataStatic";
        public const string RandomizeHasProcessDataKey  = "InsightResponseData.HasProcessData";
        public const string RandomizeHasProcessDataStaticKey  = "InsightResponseData.HasProcessDataStatic";
        public const string RandomizeServerProcessingTimeMSecKey    = "InsightResponseData.ServerProcessingTimeMSec";

        /// <summary>
        /// This is the header name used when writing with AppendResponseHeader and when searching
        /// with ParseResponseHeaders.
        /// </summary>
        public const string HttpResponseHeaderKey       = "CPIR";
        /// <summary>
        /// ParseResponseHeaders matches this prefix ordinally, ignoring case, at position 0, so a
        /// header line with a space before the colon is not recognised.
        /// </summary>
        public const string HttpResponseHeaderKeyWithColon  = HttpResponseHeaderKey + ":";

        #endregion

        #region Public Properties

        public InsightResponseCustomData    CustomData      { get { return _customData; } internal set { _customData = value; } }
        public InsightResponseDriveData     DriveData       { get { return _driveData; } internal set { _driveData = value; } }
        public InsightResponseMachineData       MachineData 	        { get { return _machineData; } internal set { _machineData = value; } }
        public InsightResponseMachineDataStatic MachineDataStatic       { get { return _machineDataStatic; } internal set { _machineDataStatic = value; } }
        public InsightResponseProcessData       ProcessData             { get { return _processData; } internal set { _processData = value; } }
        public InsightResponseProcessDataStatic ProcessDataStatic       { get { return _processDataStatic; } internal set { _processDataStatic = value; } }

        /// <summary>
        /// This is the value written into the response header. It is the same JSON as ToString, so
        /// it follows the module's request flags when module data is set, and it is encrypted only
        /// when that module data has Encrypt set. Without module data the value is always plain
        /// JSON.
        /// </summary>
        public string ResponseHeader
        {
            get
            {
                string result = this.ToString();
                if (_moduleData != null && _moduleData.Encrypt)
                {
                    result = InsightUtility.Encrypt(result);
                }

                return result;
            }
        }

        #endregion

        #region Constructors

        public InsightResponseData()
        {
        }

        /// <summary>
        /// Fills time, custom data and, through the background job, the other parts, and keeps
        /// moduleData for later ToString and ResponseHeader calls.
        /// </summary>
        public InsightResponseData(InsightModuleData moduleData)
        {
            this.Assign(moduleData);
        }

        /// <summary>
        /// Deep-copies each non-null part through that part's own copy constructor. _moduleData is
        /// not carried over, so a copy serialises without request flags and its ResponseHeader is
        /// never encrypted.
        /// </summary>
        public InsightResponseData(InsightResponseData copyFrom)
        {
            if (copyFrom._customData != null)
            {
                _customData = new InsightResponseCustomData(copyFrom._customData);
            }

            if (copyFrom._driveData != null)
            {
                _driveData = new InsightResponseDriveData(copyFrom._driveData);
            }
                
            if (copyFrom._machineData != null)
            {
                _machineData = new InsightResponseMachineData(copyFrom._machineData);
            }

            if (copyFrom._machineDataStatic != null)
            {
                _machineDataStatic = new InsightResponseMachineDataStatic(copyFrom._machineDataStatic);
            }

            if (copyFrom._processData != null)
            {
                _processData = new InsightResponseProcessData(copyFrom._processData);
            }

            if (copyFrom._processDataStatic != null)
            {
                _processDataStatic = new InsightResponseProcessDataStatic(copyFrom._processDataStatic);
            }

            _serverProcessingTimeMSec = copyFrom._serverProcessingTimeMSec;
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Passes this class's current version and version key to the shared helper, so callers can
        /// get a parameter set for a given payload version.
        /// </summary>
        public static IDictionary <string, RandomizeParameter> GetVersionParameters(byte version, IDictionary <string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Returns the first "CPIR" header that yields data, or null when there is no such header.
        /// For example, "cpir: {...}" matches because case is ignored, while "X-CPIR: {...}" is
        /// skipped because the name is not at the start of the line.
        /// </summary>
        public static InsightResponseData ParseResponseHeaders(string responseHeaders)
        {
            if (string.IsNullOrEmpty(responseHeaders))
            {
                return null;
            }

            // The raw header block is split on '\n', and each resulting line is tested on its own.
            string[]                    headers     = responseHeaders.GetTrimmedStringPartsWithLength('\n');
            if (headers == null)
            {
                return null;
            }

            InsightResponseData         responseData = null;
            foreach (string header in headers)
            {
                // Ordinal comparison ignoring case at index 0 means the header name must start the
                // trimmed line.
                if (header.IndexOf(HttpResponseHeaderKeyWithColon, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    continue;
                }

                // Everything after "CPIR:" is trimmed and taken as the payload, so "CPIR:   {...}"
                // gives "{...}". A line with nothing after the colon is skipped.
                string data = header.Substring(HttpResponseHeaderKeyWithColon.Length).Trim();
                if (string.IsNullOrEmpty(data))
                {
                    continue;
                }

                // A payload that fails to decrypt or parse throws. That header is then dropped,
                // and the search moves on to the next matching line.
                try
                {
                    responseData = new InsightResponseData();
                    responseData.Parse(data);
                }
                catch (Exception)
                {
                    responseData = null;
                }

                // Parse returns true for any non-empty payload, so the first payload that parses
                // without throwing ends the loop.
                if (responseData != null)
                {
                    break;
                }
            }

            return responseData;
        }

        #endregion

        #region ICloneable Implementation

        public object Clone()
        {
            return new InsightResponseData(this);
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// The flagged Write overload is chosen whenever module data is present. Only a bare or
        /// copied instance uses the unflagged overload.
        /// </summary>
        public override string ToString()
        {
            JsonObject          jsonObject;

            if (_moduleData != null)
            {
                this.Write(out jsonObject, _moduleData.RequestFlags);
            }
            else
            {
                this.Write(out jsonObject);
            }

            return jsonObject.ToString();
        }

        #endregion

        #region IJsonWriter Implementation

        /// <summary>
        /// Machine and process data are always written once present. The static, drive and custom
        /// parts are written only when their own Write does not give JSON null; an empty drive list
        /// gives JSON null, so it adds no "d" key. The keys must match those that Read looks up.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary <string, JsonObject>     dictionary = new Dictionary <string, JsonObject>();

            JsonObject                          jsonObject;

            if (_serverProcessingTimeMSec != null)
            {
                // The time is written as a long and read back in Read as an int. For example, 1234
                // is written as "t":1234 and read back as 1234.
                dictionary [JsonKeyServerProcessingTimeMSec] = new JsonObject((long) _serverProcessingTimeMSec.Value);
            }

            if (_machineData != null)
            {
                _machineData.Write(out jsonObject);
                dictionary [JsonKeyMachineData] = jsonObject;
            }

            if (_machineDataStatic != null)
            {
                _machineDataStatic.Write(out jsonObject);
                if (!jsonObject.IsNull)
                {
                    dictionary [JsonKeyMachineDataStatic] = jsonObject;
                }
            }

            if (_processData != null)
            {
                _processData.Write(out jsonObject);
                dictionary [JsonKeyProcessData] = jsonObject;
            }

            if (_processDataStatic != null)
            {
                _processDataStatic.Write(out jsonObject);
                if (!jsonObject.IsNull)
                {
                    dictionary [JsonKeyProcessDataStatic] = jsonObject;
                }
            }

            if (_driveData != null)
            {
                _driveData.Write(out jsonObject);
                if (!jsonObject.IsNull)
                {
                    dictionary [JsonKeyDriveData] = jsonObject;
                }
            }

            if (_customData != null)
            {
                _customData.Write(out jsonObject);
                if (!jsonObject.IsNull)
                {
                    dictionary [JsonKeyCustomData] = jsonObject;
                }
            }

            writer = new JsonObject(dictionary);
        }

        #endregion

        #region IJsonReader Implementation

        /// <summary>
        /// Clear runs first, so any key absent from the JSON leaves its part null instead of
        /// keeping an old value. An empty or non-dictionary JSON value leaves the whole object
        /// empty.
        /// </summary>
        public void Read(JsonObject reader)
        {
            this.Clear();

            IDictionary <string, JsonObject>        jsonDictionary = reader.DictionaryObject;
            if (jsonDictionary == null || jsonDictionary.Count <= 0)
            {
                return;
            }

            JsonObject                              jsonValue;
            if (jsonDictionary.TryGetValue(JsonKeyServerProcessingTimeMSec, out jsonValue))
            {
                _serverProcessingTimeMSec = (int) jsonValue.IntegerObject;
            }

            if (jsonDictionary.TryGetValue(JsonKeyMachineData, out jsonValue))
            {
                JsonObject.ConvertJsonObjectToObject <InsightResponseMachineData>(jsonValue, ref _machineData);
            }

            if (jsonDictionary.TryGetValue(JsonKeyMachineDataStatic, out jsonValue))
            {
                JsonObject.ConvertJsonObjectToObject <InsightResponseMachineDataStatic>(jsonValue, ref _machineDataStatic);
            }

            if (jsonDictionary.TryGetValue(JsonKeyProcessData, out jsonValue))
            {
                JsonObject.ConvertJsonObjectToObject <InsightResponseProcessData>(jsonValue, ref _processData);
            }

            if (jsonDictionary.TryGetValue(JsonKeyProcessDataStatic, out jsonValue))
            {
                JsonObject.ConvertJsonObjectToObject <InsightResponseProcessDataStatic>(jsonValue, ref _processDataStatic);
            }

            if (jsonDictionary.TryGetValue(JsonKeyDriveData, out jsonValue))
            {
                JsonObject.ConvertJsonObjectToObject <InsightResponseDriveData>(jsonValue, ref _driveData);
            }

            if (jsonDictionary.TryGetValue(JsonKeyCustomData, out jsonValue))
            {
                JsonObject.ConvertJsonObjectToObject <InsightResponseCustomData>(jsonValue, ref _customData);
            }
        }

        #endregion

        #region IEquatable <InsightResponseData> Implementation

        /// <summary>
        /// A missing time counts as 0 here, so a null time equals a time of 0. _moduleData plays no
        /// part in the comparison.
        /// </summary>
        public bool Equals(InsightResponseData other)
        {
            bool        equals = (_serverProcessingTimeMSec.GetValueOrDefault().Equals(other._serverProcessingTimeMSec.GetValueOrDefault())
                    && ObjectUtility.Equals <InsightResponseMachineData>(_machineData, other._machineData)
                    && ObjectUtility.Equals <InsightResponseMachineDataStatic>(_machineDataStatic, other._machineDataStatic)
                    && ObjectUtility.Equals <InsightResponseProcessData>(_processData, other._processData)
                    && ObjectUtility.Equals <InsightResponseProcessDataStatic>(_processDataStatic, other._processDataStatic)
                    && ObjectUtility.Equals <InsightResponseDriveData>(_driveData, other._driveData)
                    && ObjectUtility.Equals <InsightResponseCustomData>(_customData, other._customData));

            return equals;
        }

        #endregion

        #region IRandomize Implementation

        /// <summary>
        /// Clear runs first, then each part is included only if its boolean parameter comes out
        /// true. The draws happen in a fixed order: version, time, then the machine,
        /// machine-static, process, process-static, drive and custom flags.
        /// </summary>
        public void Randomize(IDictionary <string, RandomizeParameter> parameters)
        {
            this.Clear();

            byte    version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);            // never used for anything, call is just to keep random in sync !

            // The time range is set by RandomizeServerProcessingTimeMSec, which is declared as 0
            // to 5000.
            _serverProcessingTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeServerProcessingTimeMSec);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMachineData))
            {
                _machineData = RandomizeUtility.RandomizeObject <InsightResponseMachineData>(parameters);
            }

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMachineDataStatic))
            {
                _machineDataStatic = RandomizeUtility.RandomizeObject <InsightResponseMachineDataStatic>(parameters);
            }

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasProcessData))
            {
                _processData = RandomizeUtility.RandomizeObject <InsightResponseProcessData>(parameters);

                // The machine figures are raised so they are never below the process figures. For
                // example, machine CPU 30 with process CPU 45 becomes machine CPU 45. This depends
                // on machine data being drawn before process data.
                if (_machineData != null)
                {
                    if (_machineData.CpuUsagePercentage < _processData.CpuUsagePercentage)
                    {
                        _machineData.CpuUsagePercentage = _processData.CpuUsagePercentage;
                    }
                    if (_machineData.MemoryUsagePercentage < _processData.MemoryUsagePercentage)
                    {
                        _machineData.MemoryUsagePercentage = _processData.MemoryUsagePercentage;
                    }
                }
            }

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasProcessDataStatic))
            {
                _processDataStatic = RandomizeUtility.RandomizeObject <InsightResponseProcessDataStatic>(parameters);
            }

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDriveData))
            {
                _driveData = RandomizeUtility.RandomizeObject <InsightResponseDriveData>(parameters);
            }

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCustomData))
            {
                _customData = RandomizeUtility.RandomizeObject <InsightResponseCustomData>(parameters);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The header value comes from ResponseHeader, so it is encrypted only when the module data
        /// asks for it.
        /// </summary>
        public void AppendResponseHeader(HttpResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            response.AppendHeader(HttpResponseHeaderKey, this.ResponseHeader);
        }

        /// <summary>
        /// This is the WCF counterpart of the HttpResponse overload: it adds the same header name
        /// and value to the outgoing response.
        /// </summary>
        public void AppendResponseHeader(WebOperationContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            context.OutgoingResponse.Headers.Add(HttpResponseHeaderKey, this.ResponseHeader);
        }

        /// <summary>
        /// Unlike ResponseHeader, this always encrypts, whatever the module settings.
        /// </summary>
        public string ToStringEncrypted()
        {
            return InsightUtility.Encrypt(this.ToString());
        }

        public int? GetServerProcessingTimeMSec()
        {
            return _serverProcessingTimeMSec;
        }

        public byte? GetProcessCpuUsage()
        {
            byte?           result = null;
            if (_processData != null)
            {
                result = _processData.CpuUsagePercentage;
            }
            return result;
        }

        public byte? GetProcessMemoryUsage()
        {
            byte?           result = null;
            if (_processData != null)
            {
                result = _processData.MemoryUsagePercentage;
            }
            return result;
        }

        public byte? GetMachineCpuUsage()
        {
            byte?           result = null;
            if (_machineData != null)
            {
                result = _machineData.CpuUsagePercentage;
            }
            return result;
        }

        public byte? GetMachineMemoryUsage()
        {
            byte?           result = null;
            if (_machineData != null)
            {
                result = _machineData.MemoryUsagePercentage;
            }
            return result;
        }

        /// <summary>
        /// Returns null when there is no drive data, when driveName is null or empty, or when no
        /// drive matches. The drive data uppercases the name before lookup.
        /// </summary>
        public byte? GetDiskUsage(string driveName)
        {
            byte?           result = null;
            if (_driveData != null)
            {
                InsightResponseDriveDeviceData  driveDeviceData = _driveData.GetDriveDevice(driveName);
                if (driveDeviceData != null)
                {
                    result = driveDeviceData.DiskUsagePercentage;
                }
            }

            return result;
        }

        public string GetProcessName()
        {
            return (_processDataStatic != null ? _processDataStatic.ProcessName : null);
        }

        public string GetProcessVersion()
        {
            return (_processDataStatic != null ? _processDataStatic.ProcessVersion : null);
        }

        public int? GetProcessUpTimeSec()
        {
            return (_processDataStatic != null ? _processDataStatic.ProcessUptimeSec : null);
        }

        public string GetProcessUserName()
        {
            return (_processDataStatic != null ? _processDataStatic.UserName : null);
        }

        public bool? GetProcessIsBuildTypeRelease()
        {
            return (_processDataStatic != null ? _processDataStatic.IsBuildTypeRelease : null);
        }

        public string GetMachineName()
        {
            return (_machineDataStatic != null ? _machineDataStatic.MachineName : null);
        }

        public string GetMachineOSName()
        {
            return (_machineDataStatic != null ? _machineDataStatic.OSName : null);
        }

        public byte? GetMachineProcessorCount()
        {
            return (_machineDataStatic != null ? _machineDataStatic.ProcessorCount : null);
        }

        public int? GetMachineUpTimeSec()
        {
            return (_machineDataStatic != null ? _machineDataStatic.MachineUptimeSec : null);
        }

        public string GetCustom(string key)
        {
            return (_customData != null ? _customData.GetCustomValue(key) : null);
        }

        /// <summary>
        /// All part fields and the time are reset, but _moduleData is kept, so later ToString and
        /// ResponseHeader calls still use the module's flags and encryption setting.
        /// </summary>
        public void Clear()
        {
            _serverProcessingTimeMSec = null;
            _machineData = null;
            _machineDataStatic = null;
            _processData = null;
            _processDataStatic = null;
            _driveData = null;
            _customData = null;
        }

        /// <summary>
        /// A payload whose first character is a digit is treated as encrypted and decrypted first.
        /// Text that starts with '{' is parsed as it stands. Parse errors are not caught here and
        /// reach the caller.
        /// </summary>
        public bool Parse(string data)
        {
            if (String.IsNullOrEmpty(data))
            {
                return false;
            }

            if (Char.IsDigit(data [0]))
            {
                data = InsightUtility.Decrypt(data);
            }

            JsonObject      jsonData = new JsonObject();
            jsonData.Parse(data);

            this.Read(jsonData);

            return true;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The processing time and custom data come straight from the module. The remaining parts
        /// are left to the background job when an instance exists; without one, only time and
        /// custom data are set.
        /// </summary>
        internal void Assign(InsightModuleData moduleData)
        {
            _moduleData = moduleData;

            _serverProcessingTimeMSec = _moduleData.ServerProcessingTimeMSec;
            _customData = _moduleData.CustomData;

            InsightBackgroundJob    backgroundJob = InsightBackgroundJob.Instance;
            if (backgroundJob != null)
            {
                backgroundJob.Assign(this, _moduleData.RequestFlags);
            }
        }
            
        /// <summary>
        /// This follows the same key and null rules as the public Write. It passes requestFlags to
        /// the machine and process parts only; drive and custom data are written the same way in
        /// both overloads.
        /// </summary>
        internal void Write(out JsonObject writer, InsightRequestFlags requestFlags)
        {
            Dictionary <string, JsonObject>     dictionary = new Dictionary <string, JsonObject>();

            JsonObject                          jsonObject;

            if (_serverProcessingTimeMSec != null)
            {
                dictionary [JsonKeyServerProcessingTimeMSec] = new JsonObject((long) _serverProcessingTimeMSec.Value);
            }

            if (_machineData != null)
            {
                _machineData.Write(out jsonObject, requestFlags);
                dictionary [JsonKeyMachineData] = jsonObject;
            }

            if (_machineDataStatic != null)
            {
                _machineDataStatic.Write(out jsonObject, requestFlags);
                if (!jsonObject.IsNull)
                {
                    dictionary [JsonKeyMachineDataStatic] = jsonObject;
                }
            }

            if (_processData != null)
            {
                _processData.Write(out jsonObject, requestFlags);
                dictionary [JsonKeyProcessData] = jsonObject;
            }

            if (_processDataStatic != null)
            {
                _processDataStatic.Write(out jsonObject, requestFlags);
                if (!jsonObject.IsNull)
                {
                    dictionary [JsonKeyProcessDataStatic] = jsonObject;
                }
            }

            if (_driveData != null)
            {
                _driveData.Write(out jsonObject);
                if (!jsonObject.IsNull)
                {
                    dictionary [JsonKeyDriveData] = jsonObject;
                }
            }

            if (_customData != null)
            {
                _customData.Write(out jsonObject);
                if (!jsonObject.IsNull)
                {
                    dictionary [JsonKeyCustomData] = jsonObject;
                }
            }

            writer = new JsonObject(dictionary);
        }
        #endregion

        #region Private Static Members

        /// <summary>
        /// This pins the version draw to the current version value.
        /// </summary>
        private static readonly RandomizeParameter      RandomizeVersion    = new RandomizeParameter(RandomizeVersionKey, (long) CurrentVersionValue);

        private static readonly RandomizeParameter      RandomizeServerProcessingTimeMSec       = new RandomizeParameter(RandomizeServerProcessingTimeMSecKey, 0, 5000);
        private static readonly RandomizeParameter      RandomizeHasCustomData                  = new BooleanRandomizeParameter(RandomizeHasCustomDataKey);
        private static readonly RandomizeParameter      RandomizeHasDriveData                   = new BooleanRandomizeParameter(RandomizeHasDriveDataKey);
        private static readonly RandomizeParameter      RandomizeHasMachineData                 = new BooleanRandomizeParameter(RandomizeHasMachineDataKey);
        private static readonly RandomizeParameter      RandomizeHasMachineDataStatic           = new BooleanRandomizeParameter(RandomizeHasMachineDataStaticKey);
        private static readonly RandomizeParameter      RandomizeHasProcessData                 = new BooleanRandomizeParameter(RandomizeHasProcessDataKey);
        private static readonly RandomizeParameter      RandomizeHasProcessDataStatic           = new BooleanRandomizeParameter(RandomizeHasProcessDataStaticKey);

        #endregion

        #region Private Fields

        private InsightResponseCustomData       _customData;
        private InsightResponseDriveData        _driveData;
        private InsightResponseMachineData      _machineData;
        private InsightResponseMachineDataStatic    _machineDataStatic;
        private InsightResponseProcessData      _processData;
        private InsightResponseProcessDataStatic    _processDataStatic;
        private int?                            _serverProcessingTimeMSec;

        private InsightModuleData               _moduleData;

        #endregion

        #region Private Constant Members

        /// <summary>
        /// These short keys are shared by both Write overloads and Read, so changing one breaks
        /// round-tripping of payloads already written.
        /// </summary>
        private const string                    JsonKeyCustomData           = "c";
        private const string                    JsonKeyDriveData            = "d";
        private const string                    JsonKeyMachineData          = "m";
        private const string                    JsonKeyMachineDataStatic    = "ms";
        private const string                    JsonKeyProcessData          = "p";
        private const string                    JsonKeyProcessDataStatic    = "ps";
        private const string                    JsonKeyServerProcessingTimeMSec = "t";


        #endregion
    }
}
