using MivoRia.Api.Insight.Core;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;

namespace MivoRia.Api.Insight.Main
{   /// <summary>
    /// All of the data sent to the client/application from the server portion
    /// </summary>
    public class InsightResponseData : ICloneable, IEquatable<InsightResponseData>, IJsonReaderWriter, IRandomize
    {   /// <summary>
        /// Current version of this object
        /// </summary>
        public const byte CurrentVersionValue = 0x01;

        /// <summary>
        /// Key for the randomization version
        /// </summary>
        public const string RandomizeVersionKey = "InsightResponseData.Version";

        /// <summary>
        /// Key for the randomization of having the Custom Data
        /// </summary>
        public const string RandomizeHasCustomDataKey = "InsightResponseData.HasCustomData";

        /// <summary>
        /// Key for the randomization of having the Drive Data
        /// </summary>
        public const string RandomizeHasDriveDataKey = "InsightResponseData.HasDriveData";

        /// <summary>
        /// Key for the randomization of having the Machine Data
        /// </summary>
        public const string RandomizeHasMachineDataKey = "InsightResponseData.HasMachineData";

        /// <summary>
        /// Key for the randomization of having the Machine Data Static
        /// </summary>
        public const string RandomizeHasMachineDataStaticKey = "InsightResponseData.HasMachineDataStatic";

        /// <summary>
        /// Key for the randomization of having the Process Data
        /// </summary>
        public const string RandomizeHasProcessDataKey = "InsightResponseData.HasProcessData";

        /// <summary>
        /// Key for the randomization of having the Process Data Static
        /// </summary>
        public const string RandomizeHasProcessDataStaticKey = "InsightResponseData.HasProcessDataStatic";

        /// <summary>
        /// Key for the randomization of the Server Processing Time in MSec
        /// </summary>
        public const string RandomizeServerProcessingTimeMSecKey = "InsightResponseData.ServerProcessingTimeMSec";

        /// <summary>
        /// The HTTP Response Header Key
        /// Note this is not moved to StringPool as it is more appropriate here
        /// </summary>
        public const string HttpResponseHeaderKey = "CPIR";

        /// <summary>
        /// The HTTP Response Header Key with Colon
        /// </summary>
        public const string HttpResponseHeaderKeyWithColon = HttpResponseHeaderKey + ":";

        /// <summary>
        /// Json key: Custom data
        /// </summary>
        private const string JsonKeyCustomData = "c";

        /// <summary>
        /// Json key: Drive data
        /// </summary>
        private const string JsonKeyDriveData = "d";

        /// <summary>
        /// Json key: Machine data
        /// </summary>
        private const string JsonKeyMachineData = "m";

        /// <summary>
        /// Json key: Machine data static
        /// </summary>
        private const string JsonKeyMachineDataStatic = "ms";

        /// <summary>
        /// Json key: Process data
        /// </summary>
        private const string JsonKeyProcessData = "p";

        /// <summary>
        /// Json key: Process data static
        /// </summary>
        private const string JsonKeyProcessDataStatic = "ps";

        /// <summary>
        /// Json key: Server processing time in milliseconds (time to process request) 
        /// </summary>
        private const string JsonKeyServerProcessingTimeMSec = "t";

        /// <summary>
        /// Randomization parameter for the Version
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Randomization parameter for the Server Processing Time in milliseconds
        /// </summary>
        private static readonly RandomizeParameter RandomizeServerProcessingTimeMSec = new RandomizeParameter(RandomizeServerProcessingTimeMSecKey, 0, 5000);
        
        /// <summary>
        /// Randomization parameter for whether has Custom Data
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasCustomData = new BooleanRandomizeParameter(RandomizeHasCustomDataKey);
       
        /// <summary>
        /// Randomization parameter for whether has Drive Data
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasDriveData = new BooleanRandomizeParameter(RandomizeHasDriveDataKey);

        /// <summary>
        /// Randomization parameter for whether has Machine Data
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasMachineData = new BooleanRandomizeParameter(RandomizeHasMachineDataKey);

        /// <summary>
        /// Randomization parameter for whether has Machine Data Static
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasMachineDataStatic = new BooleanRandomizeParameter(RandomizeHasMachineDataStaticKey);

        /// <summary>
        /// Randomization parameter for whether has Process Data
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasProcessData = new BooleanRandomizeParameter(RandomizeHasProcessDataKey);

        /// <summary>
        /// Randomization parameter for whether has Process Data Static
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasProcessDataStatic = new BooleanRandomizeParameter(RandomizeHasProcessDataStaticKey);

        /// <summary>
        /// Custom Data
        /// </summary>
        private InsightResponseCustomData _customData;
        
        /// <summary>
        /// Drive Data
        /// </summary>
        private InsightResponseDriveData _driveData;
        
        /// <summary>
        /// Machine Data
        /// </summary>
        private InsightResponseMachineData _machineData;
       
        /// <summary>
        /// Machine Data Static
        /// </summary>
        private InsightResponseMachineDataStatic _machineDataStatic;
        
        /// <summary>
        /// Process Data
        /// </summary>
        private InsightResponseProcessData _processData;
        
        /// <summary>
        /// Process Data Static
        /// </summary>
        private InsightResponseProcessDataStatic _processDataStatic;
       
        /// <summary>
        /// Server processing time in milliseconds 
        /// </summary>
        private int? _serverProcessingTimeMSec;

        /// <summary>
        /// Module data
        /// </summary>
        private InsightModuleData _moduleData;
      
        /// <summary>
        /// Get the Custom Data
        /// </summary>
        public InsightResponseCustomData CustomData
        {
            get
            {
                return _customData;
            }
            internal set
            {
                _customData = value;
            }
        }
        
        /// <summary>
        /// Get the Drive Data
        /// </summary>
        public InsightResponseDriveData DriveData
        {
            get
            {
                return _driveData;
            }
            internal set
            {
                _driveData = value;
            }
        }

        /// <summary>
        /// Get the Machine Data
        /// </summary>
        public InsightResponseMachineData MachineData
        {
            get
            {
                return _machineData;
            }
            internal set
            {
                _machineData = value;
            }
        }

        /// <summary>
        /// Get the Machine Data Static
        /// </summary>
        public InsightResponseMachineDataStatic MachineDataStatic
        {
            get
            {
                return _machineDataStatic;
            }
            internal set
            {
                _machineDataStatic = value;
            }
        }

        /// <summary>
        /// Get the Process Data
        /// </summary>
        public InsightResponseProcessData ProcessData
        {
            get
            {
                return _processData;
            }
            internal set
            {
                _processData = value;
            }
        }

        /// <summary>
        /// Get the Process Data Static
        /// </summary>
        public InsightResponseProcessDataStatic ProcessDataStatic
        {
            get
            {
                return _processDataStatic;
            }
            internal set
            {
                _processDataStatic = value;
            }
        }

        /// <summary>
        /// Get the Response Header
        /// </summary>
        public string ResponseHeader
        {   get
            {   string header = ToString();
                // Encrypts only when module data is attached and asks for it. Instances made by
                // parsing, copying or the default constructor have no module data, so they always
                // produce plain JSON.
                if (_moduleData != null && _moduleData.Encrypt)
                {   header = InsightUtility.Encrypt(header);
                }
                return header;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public InsightResponseData()
            : base()
        {
        }

        /// <summary>
        /// Construct and assign everything from module data
        /// </summary>
        /// <param name="moduleData"></param>
        public InsightResponseData(InsightModuleData moduleData)
            : this()
        {   Assign(moduleData);
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        public InsightResponseData(InsightResponseData copyFrom)
            : this()
        {   if (copyFrom._customData != null)
            {   _customData = new InsightResponseCustomData(copyFrom._customData);
            }
            if (copyFrom._driveData != null)
            {   _driveData = new InsightResponseDriveData(copyFrom._driveData);
            }
            if (copyFrom._machineData != null)
            {   _machineData = new InsightResponseMachineData(copyFrom._machineData);
            }
            if (copyFrom._machineDataStatic != null)
            {   _machineDataStatic = new InsightResponseMachineDataStatic(copyFrom._machineDataStatic);
            }
            if (copyFrom._processData != null)
            {   _processData = new InsightResponseProcessData(copyFrom._processData);
            }
            if (copyFrom._processDataStatic != null)
            {   _processDataStatic = new InsightResponseProcessDataStatic(copyFrom._processDataStatic);
            }
            // _moduleData is not copied. A clone therefore serializes without request flags and
            // without encryption, even if the source would use them.
            _serverProcessingTimeMSec = copyFrom._serverProcessingTimeMSec;
        }

        /// <summary>
        /// Return the relevant parameters for this version
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {   return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        
        /// <summary>
        /// Decode response data from the response headers
        /// </summary>
        /// <param name="responseHeaders"></param> 
        /// <returns></returns>
        public static InsightResponseData ParseResponseHeaders(string responseHeaders)
        {   if (String.IsNullOrEmpty(responseHeaders))
            {   return null;
            }
            // Splits the raw header block on newlines. Each part is trimmed, which also strips any
            // carriage return left by CRLF endings.
            string[] headers = StringUtility.GetTrimmedStringPartsWithLength(responseHeaders, new char[] { '\n' });
            if (headers == null)
            {   return null;
            }
            InsightResponseData responseData = null;
            foreach (string header in headers)
            {   if (header.IndexOf(HttpResponseHeaderKeyWithColon, StringComparison.OrdinalIgnoreCase) == 0)
                {   string trimmed = header.Substring(HttpResponseHeaderKeyWithColon.Length).Trim();
                    if (!String.IsNullOrEmpty(trimmed))
                    {   try
                        {   responseData = new InsightResponseData();
                            responseData.Parse(trimmed);
                        }
                        catch (Exception)
                        {   responseData = null;
                        }
                        if (responseData != null)
                        {   break;
                        }
                    }
                }
            }
            return responseData;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {   return new InsightResponseData(this);
        }

        /// <summary>
        /// To Json String
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {   JsonObject writer;
            // When module data is attached, its request flags choose which fields each section
            // writes.
            if (_moduleData != null)
            {   Write(out writer, _moduleData.RequestFlags);
            }
            else
            {   Write(out writer);
            }
            return writer.ToString();
        }

        /// <summary>
        /// Write to the writer
        /// </summary>
        /// <param name="writer"></param>
        public void Write(out JsonObject writer)
        {   JsonObject item;
            IDictionary<string, JsonObject> dictionaryWriter = new Dictionary<string, JsonObject>();
            // The keys are kept to one or two letters because the whole object travels in a single
            // HTTP header.
            if (_serverProcessingTimeMSec != null)
            {   dictionaryWriter[JsonKeyServerProcessingTimeMSec] = new JsonObject(_serverProcessingTimeMSec.Value);
            }
            if (_machineData != null)
            {   _machineData.Write(out item);
                dictionaryWriter[JsonKeyMachineData] = item;
            }
            if (_machineDataStatic != null)
            {   _machineDataStatic.Write(out item);
                if (!item.IsNull)
                {   dictionaryWriter[JsonKeyMachineDataStatic] = item;
                }
            }
            if (_processData != null)
            {   _processData.Write(out item);
                dictionaryWriter[JsonKeyProcessData] = item;
            }
            if (_processDataStatic != null)
            {   _processDataStatic.Write(out item);
                if (!item.IsNull)
                {   dictionaryWriter[JsonKeyProcessDataStatic] = item;
                }
            }
            if (_driveData != null)
            {   _driveData.Write(out item);
                if (!item.IsNull)
                {   dictionaryWriter[JsonKeyDriveData] = item;
                }
            }
            if (_customData != null)
            {   _customData.Write(out item);
                if (!item.IsNull)
                {   dictionaryWriter[JsonKeyCustomData] = item;
                }
            }
            // Unlike custom data, an empty result is still written as an object, never as Null.
            writer = new JsonObject(dictionaryWriter);           
        }
        
        /// <summary>
        /// Read from the reader
        /// </summary>
        /// <param name="reader"></param>
        public void Read(JsonObject reader)
        {   Clear();           
            IDictionary<string, JsonObject> dictionaryReader = reader.DictionaryObject;
            if (dictionaryReader != null && dictionaryReader.Count > 0)
            {   JsonObject item;
                // The integer is narrowed to int, so values beyond int range do not round-trip.
                if (dictionaryReader.TryGetValue(JsonKeyServerProcessingTimeMSec, out item))
                {   _serverProcessingTimeMSec = (int)item.IntegerObject;
                }
                // Each section read below starts from null after Clear. Sections missing from the
                // JSON stay null.
                if (dictionaryReader.TryGetValue(JsonKeyMachineData, out item))
                {   JsonObject.ConvertJsonObjectToObject<InsightResponseMachineData>(item, ref _machineData);
                }
                if (dictionaryReader.TryGetValue(JsonKeyMachineDataStatic, out item))
                {   JsonObject.ConvertJsonObjectToObject<InsightResponseMachineDataStatic>(item, ref _machineDataStatic);
                }
                if (dictionaryReader.TryGetValue(JsonKeyProcessData, out item))
                {   JsonObject.ConvertJsonObjectToObject<InsightResponseProcessData>(item, ref _processData);
                }
                if (dictionaryReader.TryGetValue(JsonKeyProcessDataStatic, out item))
                {   JsonObject.ConvertJsonObjectToObject<InsightResponseProcessDataStatic>(item, ref _processDataStatic);
                }
                if (dictionaryReader.TryGetValue(JsonKeyDriveData, out item))
                {   JsonObject.ConvertJsonObjectToObject<InsightResponseDriveData>(item, ref _driveData);
                }
                if (dictionaryReader.TryGetValue(JsonKeyCustomData, out item))
                {   JsonObject.ConvertJsonObjectToObject<InsightResponseCustomData>(item, ref _customData);
                }
            }
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(InsightResponseData other)
        {   return (_serverProcessingTimeMSec.GetValueOrDefault().Equals(other._serverProcessingTimeMSec.GetValueOrDefault()) &&
                    ObjectUtility.Equals(_machineData, other._machineData) &&
                    ObjectUtility.Equals(_machineDataStatic, other._machineDataStatic) &&
                    ObjectUtility.Equals(_processData, other._processData) &&
                    ObjectUtility.Equals(_processDataStatic, other._processDataStatic) &&
                    ObjectUtility.Equals(_driveData, other._driveData) &&
                    ObjectUtility.Equals(_customData, other._customData));
        }
        
        /// <summary>
        /// Randomize
        /// </summary>
        /// <param name="parameters"></param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {   Clear();
            RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _serverProcessingTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeServerProcessingTimeMSec);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMachineData))
            {   _machineData = RandomizeUtility.RandomizeObject<InsightResponseMachineData>(parameters);
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMachineDataStatic))
            {   _machineDataStatic = RandomizeUtility.RandomizeObject<InsightResponseMachineDataStatic>(parameters);
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasProcessData))
            {   _processData = RandomizeUtility.RandomizeObject<InsightResponseProcessData>(parameters);
                
                // Keeps random test data plausible: the machine value is raised to the process
                // value whenever it is lower. For example, machine CPU 30 and process CPU 45 gives
                // machine CPU 45.
                if (_machineData != null)
                {   // ensure that the Machine data is at least as much as process data
                    int? machineCpuUsage = _machineData.CpuUsagePercentage;
                    int? processCpuUsage = _processData.CpuUsagePercentage;
                    
                    int? machineMemoryUsage = _machineData.MemoryUsagePercentage;
                    int? processMemoryUsage = _processData.MemoryUsagePercentage;
                    // A lifted comparison with null is false, so a missing value on either side
                    // leaves the machine value unchanged.
                    if (machineCpuUsage < processCpuUsage && machineCpuUsage != null && processCpuUsage != null)
                    {   _machineData.CpuUsagePercentage = (byte?)(_processData.CpuUsagePercentage);
                    }
                    if (machineMemoryUsage < processMemoryUsage && machineMemoryUsage != null && processMemoryUsage != null)
                    {   _machineData.MemoryUsagePercentage = (byte?)(_processData.MemoryUsagePercentage);
                    }
                }
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasProcessDataStatic))
            {   _processDataStatic = RandomizeUtility.RandomizeObject<InsightResponseProcessDataStatic>(parameters);
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDriveData))
            {   _driveData = RandomizeUtility.RandomizeObject<InsightResponseDriveData>(parameters);
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCustomData))
            {   _customData = RandomizeUtility.RandomizeObject<InsightResponseCustomData>(parameters);
            }
        }

        /// <summary>
        /// Insert the Response Header into this response
        /// </summary>
        /// <param name="response"></param>
        public void AppendResponseHeader(HttpResponse response)
        {   if (response == null)
            {   throw new ArgumentNullException("response");
            }
            // Headers.Add throws if the CPIR header is already on the response, so this should run
            // once per response.
            response.Headers.Add(HttpResponseHeaderKey, ResponseHeader);
        }

        /// <summary>
        /// Encrypted to string
        /// </summary>
        /// <returns></returns>
        public string ToStringEncrypted()
        {   return InsightUtility.Encrypt(ToString());
        }

        /// <summary>
        /// Get the Server Processing Time in milliseconds
        /// </summary>
        /// <returns></returns>
        public int? GetServerProcessingTimeMSec()
        {   return _serverProcessingTimeMSec;
        }

        /// <summary>
        /// Get the Process CPU Usage as a percentage
        /// </summary>
        /// <returns></returns>
        public byte? GetProcessCpuUsage()
        {   byte? usage = null;
            if (_processData != null)
            {   usage = _processData.CpuUsagePercentage;
            }
            return usage;
        }

        /// <summary>
        /// Get the Process Memory Usage as a percentage
        /// </summary>
        /// <returns></returns>
        public byte? GetProcessMemoryUsage()
        {   byte? usage = null;
            if (_processData != null)
            {   usage = _processData.MemoryUsagePercentage;
            }
            return usage;
        }

        /// <summary>
        /// Get the Machine CPU Usage as a percentage
        /// </summary>
        /// <returns></returns>
        public byte? GetMachineCpuUsage()
        {   byte? usage = null;
            if (_machineData != null)
            {   usage = _machineData.CpuUsagePercentage;
            }
            return usage;
        }

        /// <summary>
        /// Get the Machine Memory Usage as a percentage
        /// </summary>
        /// <returns></returns>
        public byte? GetMachineMemoryUsage()
        {   byte? usage = null;
            if (_machineData != null)
            {   usage = _machineData.MemoryUsagePercentage;
            }
            return usage;
        }

        /// <summary>
        /// Get the Disk Usage as a percentage
        /// </summary>
        /// <param name="driveName"></param>
        /// <returns></returns>
        public byte? GetDiskUsage(string driveName)
        {   byte? usage = null;
            if (_driveData != null)
            {   InsightResponseDriveDeviceData driveDevice = _driveData.GetDriveDevice(driveName);
                if (driveDevice != null)
                {   usage = driveDevice.DiskUsagePercentage;
                }
            }
            return usage;
        }

        /// <summary>
        /// Get the Process Name
        /// </summary>
        /// <returns></returns>
        public string GetProcessName()
        {   if (_processDataStatic == null)
            {   return null;
            }
            return _processDataStatic.ProcessName;
        }

        /// <summary>
        /// Get the Process Version
        /// </summary>
        /// <returns></returns>
        public string GetProcessVersion()
        {   if (_processDataStatic == null)
            {   return null;
            }
            return _processDataStatic.ProcessVersion;
        }

        /// <summary>
        /// Get the Process Up Time Seconds
        /// </summary>
        /// <returns></returns>
        public int? GetProcessUpTimeSec()
        {   if (_processDataStatic == null)
            {   return null;
            }
            return _processDataStatic.ProcessUptimeSec;

        }

        /// <summary>
        /// Get the Process User Name
        /// </summary>
        /// <returns></returns>
        public string GetProcessUserName()
        {   if (_processDataStatic == null)
            {   return null;
            }
            return _processDataStatic.UserName;
        }

        /// <summary>
        /// Get whether the process is build type release
        /// </summary>
        /// <returns></returns>
        public bool? GetProcessIsBuildTypeRelease()
        {   if (_processDataStatic == null)
            {   return null;
            }
            return _processDataStatic.IsBuildTypeRelease;
        }

        /// <summary>
        /// Get the Machine Name
        /// </summary>
        /// <returns></returns>
        public string GetMachineName()
        {   if (_machineDataStatic == null)
            {   return null;
            }
            return _machineDataStatic.MachineName;
        }

        /// <summary>
        /// Get the Machine OS Name
        /// </summary>
        /// <returns></returns>
        public string GetMachineOSName()
        {   if (_machineDataStatic == null)
            {   return null;
            }
            return _machineDataStatic.OSName;
        }

        /// <summary>
        /// Get the Machine Processor Count
        /// </summary>
        /// <returns></returns>
        public byte? GetMachineProcessorCount()
        {   if (_machineDataStatic == null)
            {   return null;
            }
            return _machineDataStatic.ProcessorCount;
        }

        /// <summary>
        /// Get the Machine Up Time Seconds
        /// </summary>
        /// <returns></returns>
        public int? GetMachineUpTimeSec()
        {   if (_machineDataStatic == null)
            {   return null;
            }
            return _machineDataStatic.MachineUptimeSec;
        }

        /// <summary>
        /// Get a Custom Value
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetCustom(string key)
        {   if (_customData == null)
            {   return null;
            }
            return _customData.GetCustomValue(key);
        }

        /// <summary>
        /// Clear out all data
        /// </summary>
        public void Clear()
        {   _serverProcessingTimeMSec = null;
            _machineData = null;
            _machineDataStatic = null;
            _processData = null;
            _processDataStatic = null;
            _driveData = null;
            _customData = null;
        }

        /// <summary>
        /// Parse data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Parse(string data)
        {   if (String.IsNullOrEmpty(data))
            {   return false;
            }
            // Plain JSON starts with '{' or a similar token, so a leading digit is taken as the
            // mark of encrypted text.
            if (Char.IsDigit(data[0]))
            {   data = InsightUtility.Decrypt(data);
            }
            JsonObject reader = new JsonObject();
            // Malformed input throws from here rather than returning false. ParseResponseHeaders
            // relies on catching that exception.
            reader.Parse(data);
            // Read replaces every section, so state from before the parse is lost even when the
            // input is sparse.
            Read(reader);
            return true;
        }

        /// <summary>
        /// Assign all fields to the module data
        /// Internal to the library, not to be used directly by the user
        /// </summary>
        /// <param name="moduleData"></param>
        internal void Assign(InsightModuleData moduleData)
        {   _moduleData = moduleData;
            // The custom data object is shared with the module data, not copied. Later changes to
            // either one show up in both.
            _serverProcessingTimeMSec = _moduleData.ServerProcessingTimeMSec;
            _customData = _moduleData.CustomData;
            // With no background job running, only the processing time and custom data are filled.
            // The machine, process and drive sections stay null.
            InsightBackgroundJob backgroundJob = InsightBackgroundJob.Instance;
            if (backgroundJob != null)
            {   backgroundJob.Assign(this, _moduleData.RequestFlags);
            }
        }
               
        /// <summary>
        /// Write to the writer
        /// Internal to the library, not to be used directly by the user
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="requestFlags"></param>
        internal void Write(out JsonObject writer, InsightRequestFlags requestFlags)
        {   JsonObject item;
            IDictionary<string, JsonObject> dictionaryWriter = new Dictionary<string, JsonObject>();
            if (_serverProcessingTimeMSec != null)
            {   dictionaryWriter[JsonKeyServerProcessingTimeMSec] = new JsonObject(_serverProcessingTimeMSec.Value);
            }
            if (_machineData != null)
            {   _machineData.Write(out item, requestFlags);
                dictionaryWriter[JsonKeyMachineData] = item;
            }
            if (_machineDataStatic != null)
            {   _machineDataStatic.Write(out item, requestFlags);
                if (!item.IsNull)
                {   dictionaryWriter[JsonKeyMachineDataStatic] = item;
                }
            }
            if (_processData != null)
            {   _processData.Write(out item, requestFlags);
                dictionaryWriter[JsonKeyProcessData] = item;
            }
            if (_processDataStatic != null)
            {   _processDataStatic.Write(out item, requestFlags);
                if (!item.IsNull)
                {   dictionaryWriter[JsonKeyProcessDataStatic] = item;
                }
            }
            if (_driveData != null)
            {   _driveData.Write(out item);
                if (!item.IsNull)
                {   dictionaryWriter[JsonKeyDriveData] = item;
                }
            }
            if (_customData != null)
            {   _customData.Write(out item);
                if (!item.IsNull)
                {   dictionaryWriter[JsonKeyCustomData] = item;
                }
            }
            writer = new JsonObject(dictionaryWriter);           
        }       
    }
}
