namespace MivoRia.Common.Server.Insight
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.ServiceModel.Web;

    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;

    public class InsightResponseData : ICloneable, IEquatable<InsightResponseData>, IJsonReaderWriter, IRandomize
    {
		#region Constants

        public const string ClassName = "InsightResponseData";
        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = "InsightResponseData.Version";
        public const string RandomizeHasCustomDataKey = "InsightResponseData.HasCustomData";
        public const string RandomizeHasDriveDataKey = "InsightResponseData.HasDriveData";
        public const string RandomizeHasMachineDataKey = "InsightResponseData.HasMachineData";
        public const string RandomizeHasMachineDataStaticKey = "InsightResponseData.HasMachineDataStatic";
        public const string RandomizeHasProcessDataKey = "InsightResponseData.HasProcessData";
        public const string RandomizeHasProcessDataStaticKey = "InsightResponseData.HasProcessDataStatic";
        public const string RandomizeServerProcessingTimeMSecKey = "InsightResponseData.ServerProcessingTimeMSec";

        /// <summary>
        /// This is the header name used both when writing the header and when finding it again in
        /// ParseResponseHeaders.
        /// </summary>
        public const string HttpResponseHeaderKey = "CPIR";
        public const string HttpResponseHeaderKeyWithColon = HttpResponseHeaderKey + ":";

		#endregion
		#region Private Constants

        /// <summary>
        /// The JSON keys are kept to one or two letters to keep the header short. Read depends on
        /// these exact names, so changing one breaks parsing of headers written by older code.
        /// </summary>
        private const string JsonKeyCustomData = "c";
        private const string JsonKeyDriveData = "d";
        private const string JsonKeyMachineData = "m";
        private const string JsonKeyMachineDataStatic = "ms";
        private const string JsonKeyProcessData = "p";
        private const string JsonKeyProcessDataStatic = "ps";
        private const string JsonKeyServerProcessingTimeMSec = "t";

		#endregion
		#region Public Properties

		public InsightResponseCustomData CustomData
		{
			get { return _customData; }
			internal set { _customData = value; }
		}
		public InsightResponseDriveData DriveData
		{
			get { return _driveData; }
			internal set { _driveData = value; }
		}
		public InsightResponseMachineData MachineData
		{
			get { return _machineData; }
			internal set { _machineData = value; }
		}
		public InsightResponseMachineDataStatic MachineDataStatic
		{
			get { return _machineDataStatic; }
			internal set { _machineDataStatic = value; }
		}
		public InsightResponseProcessData ProcessData
		{
			get { return _processData; }
			internal set { _processData = value; }
		}
		public InsightResponseProcessDataStatic ProcessDataStatic
		{
			get { return _processDataStatic; }
			internal set { _processDataStatic = value; }
		}
		/// <summary>
		/// This serializes on every access. When the module data asks for encryption the value is
		/// encrypted, and Parse detects that by a leading digit.
		/// </summary>
		public string ResponseHeader
		{
			get
			{
				string returnHeader = this.ToString();
				if (_moduleData != null && _moduleData.Encrypt)
				    {
				    returnHeader = InsightUtility.Encrypt(returnHeader);
				}
		        return returnHeader;
			}
		}

        #endregion
        #region Private Members

        private InsightResponseCustomData _customData;
        private InsightResponseDriveData _driveData;
        private InsightResponseMachineData _machineData;
        private InsightResponseMachineDataStatic _machineDataStatic;
        private InsightResponseProcessData _processData;
        private InsightResponseProcessDataStatic _processDataStatic;
        private int? _serverProcessingTimeMSec;

        /// <summary>
        /// This is set only through Assign. When it is present, ToString serializes with the
        /// request flags and ResponseHeader may encrypt.
        /// </summary>
        InsightModuleData _moduleData;

        #endregion
        #region Constructors

        public InsightResponseData()
        {
        }
        public InsightResponseData(InsightModuleData moduleData)
        {
            Assign(moduleData);
        }
        /// <summary>
        /// This deep copies each group that is present. _moduleData is not copied, so a clone
        /// serializes without request flags and is never encrypted by ResponseHeader.
        /// </summary>
        public InsightResponseData(InsightResponseData copyFrom)
        {
            if (copyFrom._customData != null) { _customData = new InsightResponseCustomData(copyFrom._customData); }
            if (copyFrom._driveData != null) { _driveData = new InsightResponseDriveData(copyFrom._driveData); }
            if (copyFrom._machineData != null) { _machineData = new InsightResponseMachineData(copyFrom._machineData); }
            if (copyFrom._machineDataStatic != null) { _machineDataStatic = new InsightResponseMachineDataStatic(copyFrom._machineDataStatic); }
            if (copyFrom._processData != null) { _processData = new InsightResponseProcessData(copyFrom._processData); }
            if (copyFrom._processDataStatic != null) { _processDataStatic = new InsightResponseProcessDataStatic(copyFrom._processDataStatic); }

            _serverProcessingTimeMSec = copyFrom._serverProcessingTimeMSec;
        }

        #endregion
        #region Static Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        /// <summary>
        /// Headers are split on '\n', and the first line starting with "CPIR:" whose value parses
        /// wins. A value that fails to parse is ignored and the search moves on to later lines.
        /// Returns null if nothing matches.
        /// </summary>
        public static InsightResponseData ParseResponseHeaders(string responseHeaders)
        {
            if (string.IsNullOrEmpty(responseHeaders)) { return null; }
            string[] lineParts = StringUtility.GetTrimmedStringPartsWithLength(responseHeaders, '\n');
            if (lineParts == null) { return null; }
            InsightResponseData data = null;
            int length = lineParts.Length;
            string line;
            for (int i = 0; i < length; i++)
            {
                line = lineParts[i];
                // The match is ordinal and ignores case, and the header must start at the
                // beginning of the trimmed line.
                if (0 == line.IndexOf(HttpResponseHeaderKeyWithColon, System.StringComparison.OrdinalIgnoreCase))
                {
                    line = line.Substring(HttpResponseHeaderKeyWithColon.Length).Trim();
                    if (!string.IsNullOrEmpty(line))
                    {
                        try
                        {
                            data = new InsightResponseData();
                            data.Parse(line);
                        }
                        catch (Exception)
                        {
                            data = null;
                        }
                        if (data != null)
                        {
                            break;
                        }
                    }
                }
            }
            return data;
        }

        #endregion
        #region Private Static Members

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Random processing times run from 0 to 5000 ms.
        /// </summary>
        private static readonly RandomizeParameter RandomizeServerProcessingTimeMSec = new RandomizeParameter(RandomizeServerProcessingTimeMSecKey, 0, 5000);
		private static readonly RandomizeParameter RandomizeHasCustomData = new BooleanRandomizeParameter(RandomizeHasCustomDataKey);
		private static readonly RandomizeParameter RandomizeHasDriveData = new BooleanRandomizeParameter(RandomizeHasDriveDataKey);
		private static readonly RandomizeParameter RandomizeHasMachineData = new BooleanRandomizeParameter(RandomizeHasMachineDataKey);
		private static readonly RandomizeParameter RandomizeHasMachineDataStatic = new BooleanRandomizeParameter(RandomizeHasMachineDataStaticKey);
		private static readonly RandomizeParameter RandomizeHasProcessData = new BooleanRandomizeParameter(RandomizeHasProcessDataKey);
		private static readonly RandomizeParameter RandomizeHasProcessDataStatic = new BooleanRandomizeParameter(RandomizeHasProcessDataStaticKey);

        #endregion
        #region ICloneable Members

        public object Clone()
        {
            return new InsightResponseData(this);
        }

        #endregion
        #region Object Overrides

        /// <summary>
        /// With module data, serialization is limited by the request flags; without it, every group
        /// that is present is written.
        /// </summary>
        public override string ToString()
        {
            JsonObject jsonObject;
            if (_moduleData != null)
            {
                Write(out jsonObject, _moduleData.RequestFlags);
            }
            else
            {
                Write(out jsonObject);
            }
            return jsonObject.ToString();
        }

        #endregion
        #region IJsonWriter Members

        /// <summary>
        /// Method: Write
        /// Serializes the InsightResponseData into json
        /// </summary>
        /// <param name="writer">out: json object representing the InsightResponseData</param>
        public void Write(out JsonObject writer)
        {
            JsonObject jsonGroup;
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();

            // Machine and process data are always written when present, even if they serialize to
            // JSON null. The other groups are left out when they are null.
            if (_serverProcessingTimeMSec.HasValue)
            {
                dictionary[JsonKeyServerProcessingTimeMSec] = new JsonObject(_serverProcessingTimeMSec.Value);
            }
            if (_machineData != null)
            {
                _machineData.Write(out jsonGroup);
                dictionary[JsonKeyMachineData] = jsonGroup;
            }
            if (_machineDataStatic != null)
            {
                _machineDataStatic.Write(out jsonGroup);
                if (!jsonGroup.IsNull)
                {
                    dictionary[JsonKeyMachineDataStatic] = jsonGroup;
                }
            }
            if (_processData != null)
            {
                _processData.Write(out jsonGroup);
                dictionary[JsonKeyProcessData] = jsonGroup;
            }
            if (_processDataStatic != null)
            {
                _processDataStatic.Write(out jsonGroup);
                if (!jsonGroup.IsNull)
                {
                    dictionary[JsonKeyProcessDataStatic] = jsonGroup;
                }
            }
            if (_driveData != null)
            {
                _driveData.Write(out jsonGroup);
                if (!jsonGroup.IsNull)
                {
                    dictionary[JsonKeyDriveData] = jsonGroup;
                }
            }
            if (_customData != null)
            {
                _customData.Write(out jsonGroup);
                if (!jsonGroup.IsNull)
                {
                    dictionary[JsonKeyCustomData] = jsonGroup;
                }
            }

            // The result is always an object, possibly {}, and never JsonObject.Null.
            writer = new JsonObject(dictionary);
        }

        #endregion
        #region IJsonReader Members

        /// <summary>
        /// Method: Read
        /// Deserializes json into an InsightResponseData object
        /// </summary>
        /// <param name="reader">required: json object to create the InsightResponseData from</param>
        public void Read(JsonObject reader)
        {
            Clear();
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            // Read clears first, so a null or empty object leaves every field unset.
            if (0 < (dictionary != null ? dictionary.Count : 0))
            {
                JsonObject jsonGroup;
                if (dictionary.TryGetValue(JsonKeyServerProcessingTimeMSec, out jsonGroup))
                {
                    // The value is narrowed to int with a cast, so a JSON integer outside int
                    // range changes value.
                    _serverProcessingTimeMSec = (int)jsonGroup.IntegerObject;
                }
                
                if (dictionary.TryGetValue(JsonKeyMachineData, out jsonGroup))
                {
                    JsonObject.ConvertJsonObjectToObject(jsonGroup, ref _machineData);
                }
                if (dictionary.TryGetValue(JsonKeyMachineDataStatic, out jsonGroup))
                {
                    JsonObject.ConvertJsonObjectToObject(jsonGroup, ref _machineDataStatic);
                }
                if (dictionary.TryGetValue(JsonKeyProcessData, out jsonGroup))
                {
                    JsonObject.ConvertJsonObjectToObject(jsonGroup, ref _processData);
                }
                if (dictionary.TryGetValue(JsonKeyProcessDataStatic, out jsonGroup))
                {
                    JsonObject.ConvertJsonObjectToObject(jsonGroup, ref _processDataStatic);
                }
                if (dictionary.TryGetValue(JsonKeyDriveData, out jsonGroup))
                {
                    JsonObject.ConvertJsonObjectToObject(jsonGroup, ref _driveData);
                }
                if (dictionary.TryGetValue(JsonKeyCustomData, out jsonGroup))
                {
                    JsonObject.ConvertJsonObjectToObject(jsonGroup, ref _customData);
                }
            }
        }

        #endregion
        #region IEquatable<InsightResponseData> Members

        public bool Equals(InsightResponseData other)
        {
            // A missing processing time compares equal to 0. ObjectUtility.Equals is applied to
            // each group, and passing a null other throws.
            bool returnEquals = _serverProcessingTimeMSec.GetValueOrDefault().Equals(other._serverProcessingTimeMSec.GetValueOrDefault())
                                && ObjectUtility.Equals(_machineData, other._machineData)
                                && ObjectUtility.Equals(_machineDataStatic, other._machineDataStatic)
                                && ObjectUtility.Equals(_processData, other._processData)
                                && ObjectUtility.Equals(_processDataStatic, other._processDataStatic)
                                && ObjectUtility.Equals(_driveData, other._driveData)
                                && ObjectUtility.Equals(_customData, other._customData);
            return returnEquals;
        }

        #endregion
        #region IRandomize Members

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            _serverProcessingTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeServerProcessingTimeMSec);
            
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMachineData))
            {
                _machineData = RandomizeUtility.RandomizeObject<InsightResponseMachineData>(parameters);
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMachineDataStatic))
            {
                _machineDataStatic = RandomizeUtility.RandomizeObject<InsightResponseMachineDataStatic>(parameters);
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasProcessData))
            {
                _processData = RandomizeUtility.RandomizeObject<InsightResponseProcessData>(parameters);
                // Keeps random samples consistent, so machine-wide CPU and memory usage is never
                // below the process's own usage.
                if (_machineData != null)
                {
                    // The casts to int? make the comparison false whenever either side is null, so
                    // a null value is never replaced.
                    if ((int?)_machineData.CpuUsagePercentage < (int?)_processData.CpuUsagePercentage)
                    {
                        _machineData.CpuUsagePercentage = _processData.CpuUsagePercentage;
                    }
                    if ((int?)_machineData.MemoryUsagePercentage < (int?)_processData.MemoryUsagePercentage)
                    {
                        _machineData.MemoryUsagePercentage = _processData.MemoryUsagePercentage;
                    }
                }
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasProcessDataStatic))
            {
                _processDataStatic = RandomizeUtility.RandomizeObject<InsightResponseProcessDataStatic>(parameters);
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDriveData))
            {
                _driveData = RandomizeUtility.RandomizeObject<InsightResponseDriveData>(parameters);
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCustomData))
            {
                _customData = RandomizeUtility.RandomizeObject<InsightResponseCustomData>(parameters);
            }
        }

		#endregion
		#region Public Methods

		/// <summary>
		/// Method: AppendResponseHeader v1.*
		/// Appends the HTTP response header to the HTTP response
		/// </summary>
		/// <param name="response">required: Response containing the Insight data</param>
		public void AppendResponseHeader(HttpResponse response)
		{
			if (response == null) { throw new ArgumentNullException("response"); }
			// Uses ResponseHeader, so the value is encrypted whenever the module data asks for it.
			response.AppendHeader(HttpResponseHeaderKey, ResponseHeader);
		}
		/// <summary>
		/// Method: AppendResponseHeader v1.14.6
		/// Appends the HTTP response header to the web operation context
		/// </summary>
		/// <param name="context">required: Context containing the Insight data</param>
		public void AppendResponseHeader(WebOperationContext context)
		{
		    if (context == null) { throw new ArgumentNullException("context"); }
		    context.OutgoingResponse.Headers.Add(HttpResponseHeaderKey, ResponseHeader);
		}

		/// <summary>
		/// Method: GetCustom
		/// Gets the custom string value
		/// </summary>
		/// <param name="key">required: Key name to retrieve</param>
		/// <returns>Value for the key name</returns>
		public string GetCustom(string key)
		{
			return _customData == null ? null : _customData.GetCustomValue(key);
		}

		/// <summary>
		/// Method: GetDiskUsage
		/// Gets the disk usage value for a specific drive name
		/// </summary>
		/// <param name="driveName">required: drive name to retrieve the disk usage for</param>
		/// <returns>Nullable: disk usage percentage</returns>
		public byte? GetDiskUsage(string driveName)
		{
            // Returns null when there is no drive data or no device with that name.
            return _driveData == null ? default(byte?) : _driveData.GetDriveDevice(driveName)?.DiskUsagePercentage;
		}

		/// <summary>
		/// Method: GetMachineCpuUsage
		/// Gets the CPU usage for the current machine
		/// </summary>
		/// <returns>Nullable: machine cpu usage percentage</returns>
		public byte? GetMachineCpuUsage()
		{
		    return _machineData == null ? default(byte?) : _machineData.CpuUsagePercentage;
		}
		/// <summary>
		/// Method: GetMachineMemoryUsage
		/// Gets the memory usage for the current machine
		/// </summary>
		/// <returns>Nullable: machine memory usage percentage</returns>
		public byte? GetMachineMemoryUsage()
		{
		    return _machineData == null ? default(byte?) : _machineData.MemoryUsagePercentage;
		}
		/// <summary>
		/// Method: GetMachineName
		/// Gets the machine name for the current machine
		/// </summary>
		/// <returns>machine name: null if not resolved on server</returns>
		public string GetMachineName()
		{
            return _machineDataStatic?.MachineName;
		}
		/// <summary>
		/// Method: GetMachineOSName
		/// Gets the machine operating system descriptive name
		/// </summary>
		/// <returns>machine OS name: null if not resolved on server</returns>
		public string GetMachineOSName()
		{
            return _machineDataStatic?.OSName;
		}
		/// <summary>
		/// Method: GetMachineProcessorCount
		/// Gets the machine processor count
		/// </summary>
		/// <returns>Nullable: machine processor count</returns>
		public byte? GetMachineProcessorCount()
		{
            return _machineDataStatic?.ProcessorCount;
		}
		/// <summary>
		/// Method: GetMachineUpTimeSec
		/// Gets the machine up time in seconds
		/// </summary>
		/// <returns>Nullable: machine up time in seconds: null if not resolved on server</returns>
		public int? GetMachineUpTimeSec()
		{
            return _machineDataStatic?.MachineUptimeSec;
		}

        /// <summary>
        /// Method: GetProcessCpuUsage
        /// Gets the CPU usage for the running process
        /// </summary>
        /// <returns>Nullable: process CPU usage percentage</returns>
        public byte? GetProcessCpuUsage()
        {
            return _processData == null ? default(byte?) : _processData.CpuUsagePercentage;
        }
        /// <summary>
        /// Method: GetProcessIsBuildTypeRelease
        /// Gets the build type of the running process
        /// Note: Some services run in a separate process and it will not always be the same build type as the primary entry process
        /// </summary>
        /// <returns>Nullable: true if running in release mode</returns>
		public bool? GetProcessIsBuildTypeRelease()
		{
            return _processDataStatic?.IsBuildTypeRelease;
		}
		/// <summary>
		/// Method: GetProcessMemoryUsage
		/// Gets the memory usage for the running process
		/// </summary>
		/// <returns>Nullable: process memory usage percentage</returns>
		public byte? GetProcessMemoryUsage()
		{
		    return _processData == null ? default(byte?) : _processData.MemoryUsagePercentage;
		}
		/// <summary>
		/// Method: GetProcessName
		/// Gets the running process name
		/// </summary>
		/// <returns>Process name: null if not resolved on server</returns>
		public string GetProcessName()
		{
            return _processDataStatic?.ProcessName;
		}
		/// <summary>
		/// Method: GetProcessVersion
		/// Gets the running process version
		/// </summary>
		/// <returns>Process version: null if not resolved on server</returns>
		public string GetProcessVersion()
		{
            return _processDataStatic?.ProcessVersion;
		}
		/// <summary>
		/// Method: GetProcessUpTimeSec
		/// Gets the running process up time
		/// </summary>
		/// <returns>Nullable: process up time in seconds: null if not resolved on server</returns>
		public int? GetProcessUpTimeSec()
		{
            return _processDataStatic?.ProcessUptimeSec;
		}
		/// <summary>
		/// Method: GetProcessUserName
		/// Gets the running process user name which started the process
		/// </summary>
		/// <returns>Process user name: null if not resolved on server</returns>
		public string GetProcessUserName()
		{
            return _processDataStatic?.UserName;
		}

		/// <summary>
		/// Method: GetServerProcessingTimeMSec
		/// Gets the server processing time in milliseconds
		/// </summary>
		/// <returns>Nullable: server processing time in milliseconds</returns>
		public int? GetServerProcessingTimeMSec()
		{
		    return _serverProcessingTimeMSec;
		}

		/// <summary>
		/// Method: ToStringEncrypted
		/// Returns the encrypted version of the ToString method
		/// </summary>
		/// <returns>Encrypted version of ToString</returns>
		public string ToStringEncrypted()
		{
            return InsightUtility.Encrypt(this.ToString());
		}

        /// <summary>
        /// Method: Clear
        /// Resets the data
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
        /// Method: Parse
        /// Parse the data which is JSON encoded binary or encrypted
        /// </summary>
        /// <param name="data">required: data containing Insight response data</param>
        /// <returns>true of the parsing was successful</returns>
        public bool Parse(string data)
        {
            if (string.IsNullOrEmpty(data)) { return false; }
            // Encrypted payloads are told apart from plain JSON by a leading digit, since plain
            // JSON starts with '{'. Errors from decryption or parsing propagate to the caller, and
            // ParseResponseHeaders catches them.
            if (char.IsDigit(data[0])) { data = InsightUtility.Decrypt(data); }
            JsonObject jsonObject = new JsonObject();
            jsonObject.Parse(data, JsonObject.StringType.Default, false);
            Read(jsonObject);
            // This always returns true on success. Failures surface as exceptions, not as false.
            return true;
        }

		#endregion
		#region Internal Methods
		
		/// <summary>
		/// This requires a non-null moduleData. The custom data object is shared by reference with
		/// moduleData, not copied.
		/// </summary>
		internal void Assign(InsightModuleData moduleData)
		{
			_moduleData = moduleData;
			_serverProcessingTimeMSec = _moduleData.ServerProcessingTimeMSec;
			_customData = _moduleData.CustomData;
            
            // The background job fills in the machine, process and drive groups. Without an
            // instance those groups stay null and are not written.
            InsightBackgroundJob job = InsightBackgroundJob.Instance;
            if (job != null)
            {
                job.Assign(this, _moduleData.RequestFlags);
            }
		}
        /// <summary>
        /// Machine and process groups are filtered by the request flags. Drive and custom data are
        /// always written when they are present and not null.
        /// </summary>
        internal void Write(out JsonObject writer, InsightRequestFlags requestFlags)
        {
            JsonObject jsonGroup;
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();

            if (_serverProcessingTimeMSec.HasValue)
            {
                dictionary[JsonKeyServerProcessingTimeMSec] = new JsonObject(_serverProcessingTimeMSec.Value);
            }
            if (_machineData != null)
            {
                _machineData.Write(out jsonGroup, requestFlags);
                dictionary[JsonKeyMachineData] = jsonGroup;
            }
            if (_machineDataStatic != null)
            {
                _machineDataStatic.Write(out jsonGroup, requestFlags);
                if (!jsonGroup.IsNull)
                {
                    dictionary[JsonKeyMachineDataStatic] = jsonGroup;
                }
            }
            if (_processData != null)
            {
                _processData.Write(out jsonGroup, requestFlags);
                dictionary[JsonKeyProcessData] = jsonGroup;
            }
            if (_processDataStatic != null)
            {
                _processDataStatic.Write(out jsonGroup, requestFlags);
                if (!jsonGroup.IsNull)
                {
                    dictionary[JsonKeyProcessDataStatic] = jsonGroup;
                }
            }
            if (_driveData != null)
            {
                _driveData.Write(out jsonGroup);
                if (!jsonGroup.IsNull)
                {
                    dictionary[JsonKeyDriveData] = jsonGroup;
                }
            }
            if (_customData != null)
            {
                _customData.Write(out jsonGroup);
                if (!jsonGroup.IsNull)
                {
                    dictionary[JsonKeyCustomData] = jsonGroup;
                }
            }

            writer = new JsonObject(dictionary);
        }

		#endregion
	}
}
