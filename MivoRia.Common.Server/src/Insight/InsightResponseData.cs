namespace MivoRia.Common.Server.Insight
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using Core;
    using Core.IO;
    using Core.Randomize;
    using Core.Utility;
    using Microsoft.AspNetCore.Http;

    #endregion

    /// <summary>
    /// represents the data for an agent when responding to an Insight request
    /// </summary>
    public class InsightResponseData : ICloneable, IEquatable<InsightResponseData>, IJsonReaderWriter, IRandomize
    {
        #region Public/Internal Fields/Properties/Indexers/Events/Delegates

        /// <summary>
        /// main class name that the derived classes are associated with.
        /// </summary>
        public const string ClassName = "InsightResponseData";

        /// <summary>
        /// the current version supported.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// represents the "version" Randomize parameter key.
        /// </summary>
        public const string RandomizeVersionKey = "InsightResponseData.Version";

        /// <summary>
        /// represents the "HasCustomData" Randomize parameter key.
        /// </summary>
        public const string RandomizeHasCustomDataKey = "InsightResponseData.HasCustomData";

        /// <summary>
        /// represents the "HasDriveData" Randomize parameter key.
        /// </summary>
        public const string RandomizeHasDriveDataKey = "InsightResponseData.HasDriveData";

        /// <summary>
        /// represents the "HasMachineData" Randomize parameter key.
        /// </summary>
        public const string RandomizeHasMachineDataKey = "InsightResponseData.HasMachineData";

        /// <summary>
        /// represents the "HasMachineDataStatic" Randomize parameter key.
        /// </summary>
        public const string RandomizeHasMachineDataStaticKey = "InsightResponseData.HasMachineDataStatic";

        /// <summary>
        /// represents the "HasProcessData" Randomize parameter key.
        /// </summary>
        public const string RandomizeHasProcessDataKey = "InsightResponseData.HasProcessData";

        /// <summary>
        /// represents the "HasProcessDataStatic" Randomize parameter key.
        /// </summary>
        public const string RandomizeHasProcessDataStaticKey = "InsightResponseData.HasProcessDataStatic";

        /// <summary>
        /// represents the "ServerProcessingTimeMSec" Randomize parameter key.
        /// </summary>
        public const string RandomizeServerProcessingTimeMSecKey = "InsightResponseData.ServerProcessingTimeMSec";

        /// <summary>
        /// represents the Http Response header value when requested.
        /// </summary>
        public const string HttpResponseHeaderKey = "CPIR";

        /// <summary>
        /// represents the Http Response header value when requested with colon.
        /// </summary>
        public const string HttpResponseHeaderKeyWithColon = "CPIR:";

        /// <summary>
        /// gets the data for the "custom" data.
        /// </summary>
        public InsightResponseCustomData CustomData
        {
            get { return _customData; }
            internal set { _customData = value; }
        }

        /// <summary>
        /// gets the data for the "drive" data.
        /// </summary>
        public InsightResponseDriveData DriveData
        {
            get { return _driveData; }
            internal set { _driveData = value; }
        }

        /// <summary>
        /// gets the data for the "machine" data.
        /// </summary>
        public InsightResponseMachineData MachineData
        {
            get { return _machineData; }
            internal set { _machineData = value; }
        }

        /// <summary>
        /// gets the data for the "machine static" data.
        /// </summary>
        public InsightResponseMachineDataStatic MachineDataStatic
        {
            get { return _machineDataStatic; }
            internal set { _machineDataStatic = value; }
        }

        /// <summary>
        /// gets the data for the "process" data.
        /// </summary>
        public InsightResponseProcessData ProcessData
        {
            get { return _processData; }
            internal set { _processData = value; }
        }

        /// <summary>
        /// gets the data for the "process static" data.
        /// </summary>
        public InsightResponseProcessDataStatic ProcessDataStatic
        {
            get { return _processDataStatic; }
            internal set { _processDataStatic = value; }
        }

        /// <summary>
        /// gets the response header that should be appended using the <see cref="HttpResponse"/>
        /// </summary>
        public string ResponseHeader
        {
            get
            {
                // ToString picks the flag-aware Write when module data is present, so the header
                // content depends on the request flags of the assigned module.
                var value = ToString();
                // Encryption applies only when module data was assigned and asks for it; an
                // instance built by the parameterless or copy constructor always yields plain JSON
                // here.
                if (_moduleData != null && _moduleData.Encrypt)
                    value = InsightUtility.Encrypt(value);
                return value;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// initializes a new instance of the <see cref="InsightResponseData"/> class.
        /// </summary>
        public InsightResponseData() { }

        /// <summary>
        /// initializes a new instance of the <see cref="InsightResponseData"/> class.
        /// </summary>
        /// <param name="moduleData">module data</param>
        public InsightResponseData( InsightModuleData moduleData )
        {
            Assign(moduleData);
        }

        /// <summary>
        /// initializes a new instance of the <see cref="InsightResponseData"/> class.
        /// </summary>
        /// <param name="copyFrom">copy from</param>
        public InsightResponseData( InsightResponseData copyFrom )
        {
            // Each part is copied through its own copy constructor, so the copy shares no part
            // objects with the source; module data is not copied, so the copy writes without
            // request flags and never encrypts in ResponseHeader.
            if ( copyFrom._customData != null )
                _customData = new InsightResponseCustomData(copyFrom._customData);

            if ( copyFrom._driveData != null )
                _driveData = new InsightResponseDriveData(copyFrom._driveData);

            if ( copyFrom._machineData != null )
                _machineData = new InsightResponseMachineData(copyFrom._machineData);

            if ( copyFrom._machineDataStatic != null )
                _machineDataStatic = new InsightResponseMachineDataStatic(copyFrom._machineDataStatic);

            if ( copyFrom._processData != null )
                _processData = new InsightResponseProcessData(copyFrom._processData);

            if ( copyFrom._processDataStatic != null )
                _processDataStatic = new InsightResponseProcessDataStatic(copyFrom._processDataStatic);

            _serverProcessingTimeMSec = copyFrom._serverProcessingTimeMSec;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// gets the version parameter randomizer(s) associated with the specific version.
        /// </summary>
        /// <param name="version">version to get parameters for</param>
        /// <param name="parameters">existing parameters to merge with. if null, a parameter dictionary will be created.</param>
        /// <returns>the version parameter randomizer(s) associated with the specific version</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version,
                                                                                    IDictionary<string, RandomizeParameter> parameters )
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// parses the specified string(s) as <see cref="InsightResponseData"/>.
        /// </summary>
        /// <param name="responseHeaders">response headers to parse as http response header</param>
        /// <returns>the <see cref="InsightResponseData"/> if parsed, else null</returns>
        public static InsightResponseData ParseResponseHeaders( string responseHeaders )
        {
            // check for any data
            if (string.IsNullOrEmpty(responseHeaders))
                return null;

            // get the headers
            var headers = StringUtility.GetTrimmedStringPartsWithLength(responseHeaders, '\n');
            if (headers == null)
                return null;

            InsightResponseData responseData = null;
            foreach (var headerLine in headers)
            {
                // we only care about the header we add
                if (0 != headerLine.IndexOf(HttpResponseHeaderKeyWithColon, StringComparison.OrdinalIgnoreCase))
                    continue;

                // get the header line data
                var headerLineData = headerLine.Substring(HttpResponseHeaderKeyWithColon.Length).Trim();
                if (string.IsNullOrEmpty(headerLineData))
                    continue;

                try
                {
                    // A fresh instance per attempt means a line that fails midway leaves nothing
                    // behind for the next line.
                    responseData = new InsightResponseData();
                    responseData.Parse(headerLineData);
                }
                catch (Exception)
                {
                    responseData = null;
                }

                // done once parsed
                if (responseData != null)
                    break;
            }

            // Null when no line carries the key, every matching line is empty, or every attempt
            // throws.
            return responseData;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// returns a copy of this object.
        /// </summary>
        /// <returns>a copy of this object as object</returns>
        public object Clone()
        {
            return new InsightResponseData(this);
        }

        /// <summary>
        /// returns the json string representation of the object.
        /// </summary>
        /// <returns>the json string representation of the object</returns>
        public override string ToString()
        {
            JsonObject writer;
            if (_moduleData != null)
                Write(out writer, _moduleData.RequestFlags);
            else
                Write(out writer);
            return writer.ToString();
        }

        #region IJson Methods

        /// <summary>
        /// writes the json value for the object.
        /// </summary>
        /// <param name="writer">writes the json value for the object</param>
        public void Write( out JsonObject writer )
        {
            // Null parts are left out entirely, so the reader sees a missing key and keeps that
            // part null.
            var keyValuePairs = new Dictionary<string, JsonObject>();

            if (_serverProcessingTimeMSec.HasValue)
                keyValuePairs[JsonKeyServerProcessingTimeMSec] = new JsonObject((long) _serverProcessingTimeMSec.Value);

            if (_machineData != null)
            {
                // Machine and process data are written even when their JSON is null, unlike the
                // static, drive and custom parts, which are dropped when they write as null.
                _machineData.Write(out var machineData);
                keyValuePairs[JsonKeyMachineData] = machineData;
            }

            if (_machineDataStatic != null)
            {
                _machineDataStatic.Write(out var machineDataStatic);
                if (!machineDataStatic.IsNull)
                    keyValuePairs[JsonKeyMachineDataStatic] = machineDataStatic;
            }

            if (_processData != null)
            {
                _processData.Write(out var processData);
                keyValuePairs[JsonKeyProcessData] = processData;
            }

            if (_processDataStatic != null)
            {
                _processDataStatic.Write(out var processDataStatic);
                if (!processDataStatic.IsNull)
                    keyValuePairs[JsonKeyProcessDataStatic] = processDataStatic;
            }

            if (_driveData != null)
            {
                _driveData.Write(out var driveData);
                if (!driveData.IsNull)
                    keyValuePairs[JsonKeyDriveData] = driveData;
            }

            if (_customData != null)
            {
                _customData.Write(out var customData);
                if (!customData.IsNull)
                    keyValuePairs[JsonKeyCustomData] = customData;
            }
            writer = new JsonObject(keyValuePairs);
        }

        /// <summary>
        /// reads the json data.
        /// </summary>
        /// <param name="reader">data to read</param>
        public void Read( JsonObject reader )
        {
            // Clear runs first so keys absent from this payload end up null instead of keeping
            // values from an earlier read.
            Clear();
            var mainObject = reader.DictionaryObject;
            // An empty or non-object payload leaves every part null.
            if (null == mainObject || 0 >= mainObject.Count)
                return;

            // server processing time
            if (mainObject.TryGetValue(JsonKeyServerProcessingTimeMSec, out var keyValue))
                _serverProcessingTimeMSec = (int) keyValue.IntegerObject;

            // machine data
            if (mainObject.TryGetValue(JsonKeyMachineData, out keyValue))
                JsonObject.ConvertJsonObjectToObject(keyValue, ref _machineData);

            // machine data static
            if (mainObject.TryGetValue(JsonKeyMachineDataStatic, out keyValue))
                JsonObject.ConvertJsonObjectToObject(keyValue, ref _machineDataStatic);

            // process data
            if (mainObject.TryGetValue(JsonKeyProcessData, out keyValue))
                JsonObject.ConvertJsonObjectToObject(keyValue, ref _processData);

            // process data static
            if (mainObject.TryGetValue(JsonKeyProcessDataStatic, out keyValue)) 
                JsonObject.ConvertJsonObjectToObject(keyValue, ref _processDataStatic);

            // drive data 
            if (mainObject.TryGetValue(JsonKeyDriveData, out keyValue)) 
                JsonObject.ConvertJsonObjectToObject(keyValue, ref _driveData);

            // custom 
            if (mainObject.TryGetValue(JsonKeyCustomData, out keyValue)) 
                JsonObject.ConvertJsonObjectToObject(keyValue, ref _customData);
        }

        #endregion

        #region IEquatable Methods

        /// <summary>
        /// gets a value indicating whether this instance is equal to a specific object.
        /// </summary>
        /// <param name="other">object to compare against</param>
        /// <returns>true if the corresponding <paramref name="other"/> instance is equal to this object, else false</returns>
        public bool Equals( InsightResponseData other )
        {
            // GetValueOrDefault makes a missing processing time equal to an explicit 0.
            var returned =  _serverProcessingTimeMSec.GetValueOrDefault().Equals(other._serverProcessingTimeMSec.GetValueOrDefault()) &&
                            ObjectUtility.Equals(_machineData, other._machineData) &&
                            ObjectUtility.Equals(_machineDataStatic, other._machineDataStatic) &&
                            ObjectUtility.Equals(_processData, other._processData) &&
                            ObjectUtility.Equals(_processDataStatic, other._processDataStatic) &&
                            ObjectUtility.Equals(_driveData, other._driveData) &&
                            ObjectUtility.Equals(_customData, other._customData);

            return returned;
        }

        #endregion

        #region IRandomize Methods

        /// <summary>
        /// randomize the parameters.
        /// </summary>
        /// <param name="parameters">parameters to use when randomizing</param>
        public void Randomize( IDictionary<string, RandomizeParameter> parameters )
        {
            // Clear first so parts whose Has flag comes up false stay null instead of keeping
            // earlier values.
            Clear();

            // Default range is 0 to 5000 milliseconds unless the parameters override it.
            _serverProcessingTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeServerProcessingTimeMSec);

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMachineData))
                _machineData = RandomizeUtility.RandomizeObject<InsightResponseMachineData>(parameters);

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMachineDataStatic))
                _machineDataStatic = RandomizeUtility.RandomizeObject<InsightResponseMachineDataStatic>(parameters);

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasProcessData))
            {
                _processData = RandomizeUtility.RandomizeObject<InsightResponseProcessData>(parameters);

                // Machine usage is raised to at least the process usage so random data never shows
                // a process using more CPU or memory than its machine; this needs machine data
                // randomized before process data.
                if (_machineData != null)
                {
                    if(_machineData.CpuUsagePercentage < _processData.CpuUsagePercentage)
                        _machineData.CpuUsagePercentage = _processData.CpuUsagePercentage;
                    if(_machineData.MemoryUsagePercentage < _processData.MemoryUsagePercentage)
                        _machineData.MemoryUsagePercentage = _processData.MemoryUsagePercentage;
                }
            }

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasProcessDataStatic))
                _processDataStatic = RandomizeUtility.RandomizeObject<InsightResponseProcessDataStatic>(parameters);

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDriveData))
                _driveData = RandomizeUtility.RandomizeObject<InsightResponseDriveData>(parameters);

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCustomData))
                _customData = RandomizeUtility.RandomizeObject<InsightResponseCustomData>(parameters);

        }

        #endregion

        /// <summary>
        /// appends the response header to the <see cref="HttpResponse"/>
        /// </summary>
        /// <param name="response">used to append header</param>
        public void AppendResponseHeader( HttpResponse response )
        {
            if(response == null)
                throw new ArgumentNullException(nameof(response));

            // Assigning through the indexer replaces any existing value under this key rather than
            // adding a second header line.
            response.Headers[HttpResponseHeaderKey] = ResponseHeader;
        }

        /// <summary>
        /// gets the "custom" values associated with the <paramref name="key"/>
        /// </summary>
        /// <param name="key">used to get custom data</param>
        /// <returns>the value associated if found, else null</returns>
        public string GetCustom(string key) { return _customData?.GetCustomValue(key); }

        /// <summary>
        /// gets the disk usage for the specified drive.
        /// </summary>
        /// <param name="driveName">drive name to get data from</param>
        /// <returns>the associated value, if found, else null</returns>
        /// <remarks>a null value returned could also imply that the drive doesn't exist</remarks>
        public byte? GetDiskUsage( string driveName ) { return _driveData?.GetDriveDevice(driveName)?.DiskUsagePercentage; }

        /// <summary>
        /// gets the machine CPU usage.
        /// </summary>
        /// <returns>the machine CPU usage, if found, else null</returns>
        public byte? GetMachineCpuUsage() { return _machineData?.CpuUsagePercentage; }

        /// <summary>
        /// gets the machine memory usage.
        /// </summary>
        /// <returns>the machine memory usage, if found, else null</returns>
        public byte? GetMachineMemoryUsage() { return _machineData?.MemoryUsagePercentage; }

        /// <summary>
        /// gets the machine name.
        /// </summary>
        /// <returns>the machine name, if found, else null</returns>
        public string GetMachineName() { return _machineDataStatic?.MachineName; }

        /// <summary>
        /// gets the machine operating system name.
        /// </summary>
        /// <returns>the machine operating system name, if found, else null</returns>
        public string GetMachineOSName() { return _machineDataStatic?.OSName; }

        /// <summary>
        /// gets the machine processor count.
        /// </summary>
        /// <returns>the machine processor count, if found, else null</returns>
        public byte? GetMachineProcessorCount() { return _machineDataStatic?.ProcessorCount; }

        /// <summary>
        /// gets the machine up time in seconds.
        /// </summary>
        /// <returns>the machine up time in seconds, if found, else null</returns>
        public int? GetMachineUpTimeSec() { return _machineDataStatic?.MachineUptimeSec; }

        /// <summary>
        /// gets the process CPU usage.
        /// </summary>
        /// <returns>the process CPU usage, if found, else null</returns>
        public byte? GetProcessCpuUsage() { return _processData?.CpuUsagePercentage; }

        /// <summary>
        /// gets the process build type is release.
        /// </summary>
        /// <returns>the process build type is release, if found, else null</returns>
        public bool? GetProcessIsBuildTypeRelease() { return _processDataStatic?.IsBuildTypeRelease; }

        /// <summary>
        /// gets the process memory usage.
        /// </summary>
        /// <returns>the process memory usage, if found, else null</returns>
        public byte? GetProcessMemoryUsage() { return _processData?.MemoryUsagePercentage; }

        /// <summary>
        /// gets the process name.
        /// </summary>
        /// <returns>the process name, if found, else null</returns>
        public string GetProcessName() { return _processDataStatic?.ProcessName; }

        /// <summary>
        /// gets the process version.
        /// </summary>
        /// <returns>the process version, if found, else null</returns>
        public string GetProcessVersion() { return _processDataStatic?.ProcessVersion; }

        /// <summary>
        /// gets the process up time in seconds.
        /// </summary>
        /// <returns>the process up time in seconds, if found, else null</returns>
        public int? GetProcessUpTimeSec() { return _processDataStatic?.ProcessUptimeSec; }

        /// <summary>
        /// gets the process user name.
        /// </summary>
        /// <returns>the process user name, if found, else null</returns>
        public string GetProcessUserName() { return _processDataStatic?.UserName; }

        /// <summary>
        /// gets the server processing time in milli seconds.
        /// </summary>
        /// <returns>the server processing time in milli seconds, if found, else null</returns>
        public int? GetServerProcessingTimeMSec() { return _serverProcessingTimeMSec; }

        /// <summary>
        /// returns the encrypted json string representation of the object.
        /// </summary>
        /// <returns>the encrypted json string representation of the object</returns>
        public string ToStringEncrypted() { return InsightUtility.Encrypt(ToString()); }

        /// <summary>
        /// clears all the data.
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
        /// parses the specified data as <see cref="InsightResponseData"/>.
        /// </summary>
        /// <param name="data">header to parse</param>
        /// <returns>true if parsed, else false</returns>
        public bool Parse( string data )
        {
            // check for any data
            if (string.IsNullOrEmpty(data))
                return false;

            // check if it is encrypted
            if (char.IsDigit(data[0]))
                data = InsightUtility.Decrypt(data);

            var reader = new JsonObject();
            // Parse and Read exceptions are not caught here, so a bad payload throws to the
            // caller; only ParseResponseHeaders turns that into null.
            reader.Parse(data);
            Read(reader);
            return true;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// assigns data from the module.
        /// </summary>
        /// <param name="moduleData">data sent from modules</param>
        internal void Assign( InsightModuleData moduleData )
        {
            _moduleData = moduleData;
            // Custom data is taken by reference from the module, not copied, so later changes to
            // the module's custom data show up in this response.
            _serverProcessingTimeMSec = _moduleData.ServerProcessingTimeMSec;
            _customData = _moduleData.CustomData;

            // update from background
            InsightBackgroundJob.Instance?.Assign(this, _moduleData.RequestFlags);
        }

        /// <summary>
        /// writes the json value for the object using the specified request flags.
        /// </summary>
        internal void Write( out JsonObject writer, InsightRequestFlags requestFlags )
        {
            // Same layout as Write(out JsonObject), except machine and process parts are filtered
            // by the request flags; keep the two in step when adding a part.
            var keyValuePairs = new Dictionary<string, JsonObject>();

            if (_serverProcessingTimeMSec.HasValue)
                keyValuePairs[JsonKeyServerProcessingTimeMSec] = new JsonObject((long) _serverProcessingTimeMSec.Value);

            if (_machineData != null)
            {
                _machineData.Write(out var machineData, requestFlags);
                keyValuePairs[JsonKeyMachineData] = machineData;
            }

            if (_machineDataStatic != null)
            {
                _machineDataStatic.Write(out var machineDataStatic, requestFlags);
                if (!machineDataStatic.IsNull)
                    keyValuePairs[JsonKeyMachineDataStatic] = machineDataStatic;
            }

            if (_processData != null)
            {
                _processData.Write(out var processData, requestFlags);
                keyValuePairs[JsonKeyProcessData] = processData;
            }

            if (_processDataStatic != null)
            {
                _processDataStatic.Write(out var processDataStatic, requestFlags);
                if (!processDataStatic.IsNull)
                    keyValuePairs[JsonKeyProcessDataStatic] = processDataStatic;
            }

            if (_driveData != null)
            {
                _driveData.Write(out var driveData);
                if (!driveData.IsNull)
                    keyValuePairs[JsonKeyDriveData] = driveData;
            }

            if (_customData != null)
            {
                _customData.Write(out var customData);
                if (!customData.IsNull)
                    keyValuePairs[JsonKeyCustomData] = customData;
            }
            writer = new JsonObject(keyValuePairs);
        }

        #endregion

        #region Private Consts

        // Json keys
        private const string JsonKeyCustomData = "c";
        private const string JsonKeyDriveData = "d";
        private const string JsonKeyMachineData = "m";
        private const string JsonKeyMachineDataStatic = "ms";
        private const string JsonKeyProcessData = "p";
        private const string JsonKeyProcessDataStatic = "ps";
        private const string JsonKeyServerProcessingTimeMSec = "t";

        // randomizer parameters
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (byte)CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeServerProcessingTimeMSec = new RandomizeParameter(RandomizeServerProcessingTimeMSecKey, 0, 5000); // 5 sec max
        private static readonly RandomizeParameter RandomizeHasCustomData = new BooleanRandomizeParameter(RandomizeHasCustomDataKey);
        private static readonly RandomizeParameter RandomizeHasDriveData = new BooleanRandomizeParameter(RandomizeHasDriveDataKey);
        private static readonly RandomizeParameter RandomizeHasMachineData = new BooleanRandomizeParameter(RandomizeHasMachineDataKey);
        private static readonly RandomizeParameter RandomizeHasMachineDataStatic = new BooleanRandomizeParameter(RandomizeHasMachineDataStaticKey);
        private static readonly RandomizeParameter RandomizeHasProcessData = new BooleanRandomizeParameter(RandomizeHasProcessDataKey);
        private static readonly RandomizeParameter RandomizeHasProcessDataStatic = new BooleanRandomizeParameter(RandomizeHasProcessDataStaticKey);

        #endregion

        #region Private Fields

        // holds the "custom" data
        private InsightResponseCustomData _customData;

        // holds the "drive" data
        private InsightResponseDriveData _driveData;

        // holds the "machine" data
        private InsightResponseMachineData _machineData;

        // holds the "machine static" data
        private InsightResponseMachineDataStatic _machineDataStatic;

        // holds the "process" data
        private InsightResponseProcessData _processData;

        // holds the "process static" data
        private InsightResponseProcessDataStatic _processDataStatic;

        // server processing time in milli second
        private int? _serverProcessingTimeMSec;

        // holds the "module" data
        private InsightModuleData _moduleData;
        #endregion
    }
}
