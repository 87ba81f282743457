using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Nodes.Synthetics;
using bw = MivoRia.Common.Core.Web.HttpHeaderUtility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public class InvalidMachineRequestJob : DictionaryJob<String, InvalidMachineRequest>, IMonitorQuery
    {
        /// <summary>
        /// The name of this class.
        /// </summary>
        public const String ClassName = nameof(InvalidMachineRequestJob);
        /// <summary>
        /// Current version of the file.
        /// </summary>
        public const Byte CurrentFileVersion = 1;
        /// <summary>
        /// Constant MonitorName.
        /// </summary>
        public const String MonitorNameFixed = "invalid-machines";
        #region Constants
        //--------------------------------------------------
        // Constants
        //--------------------------------------------------
        /// <summary>
        /// The name of the cache file.
        /// </summary>
        private const String CacheFileName = "invalid_machine_request_job_cache.dat.gz";
        /// <summary>
        /// The parameter names used in this monitor.
        /// NOTE: ALL parameters MUST BE LOWER CASE.
        /// </summary>
        private const String MonitorParameterSearchIP = "ip";
        private const String MonitorParameterSearchName = "name";
        private const String MonitorParameterFormatJson = "json";
        private const String MonitorParameterLastDate = "last";
        /// <summary>
        /// Default, Min and Max values for the min-#-of-seconds.
        /// </summary>
        private const Int64 DefaultMinAgeSecOldToRemove = 604800;
        /// <summary>
        /// In seconds: the minimum is 86400 (one day), the default above is 604800 (seven days),
        /// and this maximum is 2592000 (30 days).
        /// </summary>
        private const Int64 MinMinAgeSecOldToRemove = 86400;
        private const Int64 MaxMinAgeSecOldToRemove = 2592000;
        /// <summary>
        /// Default, Min and Max values for the max # of machines that can be added.
        /// </summary>
        private const Int64 DefaultMaxMachines = 10000;
        /// <summary>
        /// A configured value is bounded between 100 and 1000000 entries, with 10000 as the
        /// default.
        /// </summary>
        private const Int64 MinMaxMachines = 100;
        private const Int64 MaxMaxMachines = 1000000;
        #endregion Constants
        #region Parameters
        //--------------------------------------------------
        // Parameters
        //--------------------------------------------------
        /// <summary>
        /// The Synthetic Config parameter name for the min-#-of-seconds.
        /// </summary>
        private const String ParameterMinAgeSecOldToRemove = "InvalidMachineRequestJobMinAgeSecOldToRemove";
        /// <summary>
        /// The Synthetic Config parameter description for the min-#-of-seconds.
        /// </summary>
        private const String ParameterMinAgeSecOldToRemoveDescription = "Specifies the min-#-of-seconds old a 'InvalidMachineRequest' record can be before it will get removed from the 'InvalidMachineRequest' dictionary.";
        /// <summary>
        /// Constant Min, Max and Default value limits for the min-#-of-seconds.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinAgeSecOldToRemoveLimits = new ConfigParameterIntegerLimits(DefaultMinAgeSecOldToRemove, MinMinAgeSecOldToRemove, MaxMinAgeSecOldToRemove);
        /// <summary>
        /// The Synthetic Config parameter name for the max # of machines that can be added.
        /// </summary>
        private const String ParameterMaxMachines = "InvalidMachineRequestJobMaxEntries";
        /// <summary>
        /// The Synthetic Config parameter description for the max # of machines that can be added.
        /// </summary>
        private const String ParameterMaxMachinesDescription = "Specifies the max # of machines that can be added in the 'InvalidMachineRequest' dictionary.";
        /// <summary>
        /// Constant Min, Max and Default value limits for the maximum # of machines that can be added.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxMachinesLimits = new ConfigParameterIntegerLimits(DefaultMaxMachines, MinMaxMachines, MaxMaxMachines);
        #endregion Parameters

        #region Data Members

        //--------------------------------------------------
        // Data Members
        //--------------------------------------------------
        /// <summary>
        /// Static instance of the InvalidMachineRequestJob singleton.
        /// NOTE: Should NEVER be null, it should be set by the static method <see cref="Init"/>.
        /// </summary>
        private static InvalidMachineRequestJob _instance;
        /// <summary>
        /// Temporary array of keys to remove. Should ONLY be hit within the <see cref="CleanupOldData"/> method.
        /// </summary>
        private List<String> _listKeysToRemove = new List<String>(1001);
        /// <summary>
        /// Object to be locked when InvalidMachineRequest job is modified
        /// </summary>
        private static Object _lockInvalidMachine = new Object();
        /// <summary>
        /// The min-#-of-seconds old of time a 'InvalidMachineRequest' record can be before it will get removed from the 'InvalidMachineRequest' dictionary.
        /// </summary>
        private static Int32 _minAgeSecOldToRemove = ParameterMinAgeSecOldToRemoveLimits.DefaultInt;
        /// <summary>
        /// The max # of machines that can be added in the 'InvalidMachineRequest'.
        /// </summary>
        private static Int32 _maxMachines = ParameterMaxMachinesLimits.DefaultInt;
        #endregion Data Members

        #region Properties
        //--------------------------------------------------
        // Properties
        //--------------------------------------------------
        /// <summary>
        /// Access to the singleton instance.
        /// </summary>
        public static InvalidMachineRequestJob Instance
        {
            get
            {
                // This is null until Init has run.
                return _instance;
            }
        }
        /// <summary>
        /// The monitor's name.
        /// </summary>
        public String MonitorName
        {
            get { return MonitorNameFixed; }
        }
        /// <summary>
        /// The monitor's description.
        /// </summary>
        public String MonitorDescription
        {
            get { return "Displays a list of machines that did not pass authentication.<br/>" +
						"You can search by machine name via the case-insensitive, regular-expression parameter 'name'.<br/>" +
						"You can also search by IP address via regular-expression parameter 'ip'.<br/>" +
						"Use the parameter 'last' (fmt=YYYYMMDDHHMI) to show only data changed recently.<br/>" +
						"Use the parameter 'json=1' to return the results in a JSON dictionary."; }
        }
		#endregion Properties

		#region Constructors
		//--------------------------------------------------
		// Constructors
		//--------------------------------------------------
        /// <summary>
        /// Constructor for this instance.
        /// </summary>
        protected InvalidMachineRequestJob() : base(CurrentFileVersion, CacheFileName, FileUtility.DirectoryCache, true)
        {
            // Runs once an hour, so an entry can outlive its age limit by up to one extra hour
            // before CleanupOldData removes it.
            RunFrequencySec = 3600;
        }
		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Verify and Initializes this Singleton. This is done separately from the constructor to avoid
		/// any race conditions because certain Initializations may use the Singleton 'Instance' pointer
		/// during their initialization.
		/// </summary>
		/// <returns>
		/// The singleton object.
		/// </returns>
		public static InvalidMachineRequestJob Init()
        {
            // The lock keeps two concurrent Init calls from both creating an instance. A second
            // call throws rather than returning the existing singleton.
            lock (_lockInvalidMachine)
            {
                if (_instance == null)
                {
                    _instance = new InvalidMachineRequestJob();
                    // The instance is registered with the monitor registry only on first creation,
                    // so it is never registered twice.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }
        /// <summary>
        /// Add the config parameters.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter parameter = new ConfigParameter(ParameterMinAgeSecOldToRemove, ParameterMinAgeSecOldToRemoveDescription, ParameterMinAgeSecOldToRemoveLimits);
            // The handlers write static fields, so a new value applies to every later Add and
            // cleanup without a restart.
            parameter.OnSetValue += (sender, e) =>
            {
                _minAgeSecOldToRemove = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameter);
            parameter = new ConfigParameter(ParameterMaxMachines, ParameterMaxMachinesDescription, ParameterMaxMachinesLimits);
            parameter.OnSetValue += (sender, e) =>
            {
                _maxMachines = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameter);
        }
		/// <summary>
		/// Adds new synthetic machine into Feeder.
		/// </summary>
		/// <param name="ipAddress">ipAddress of machine to find or to add.</param>
		/// <param name="machineName">Name of the machine to find or to add.</param>
		/// <param name="macAddress">MacAddress the machine requesting to authorize.</param>
		/// <param name="utcNow">Time the request was received from the synthetic machine.</param>
		/// <param name="url">URL of the machine to find or to add.</param>
		/// <param name="invalidReason">The reason the machine is being added to the invalid list.</param>
		/// <param name="throwException">Determines if we should throw an exception if the machine is not in our synthetic list of machines.</param>
		/// <returns>True if added or already exists, False if too many entries and not added.</returns>
		public bool Add(String ipAddress, String machineName, String macAddress, DateTime utcNow, String url, bw.InvalidMachineReason invalidReason, Boolean throwException)
        {
            InvalidMachineRequest invalidSynth = new InvalidMachineRequest()
            {
                IpAddress = ipAddress, MacAddress = macAddress, Name = machineName,
                LastRequestTimestampUtc = utcNow, Url = url, Reason = invalidReason
            };
            return AddAndVerify(invalidSynth, throwException);
        }
		/// <summary>
		/// Adds new synthetic machine into Feeder.
		/// </summary>
		/// <param name="requestNew">The request from a machine to add.</param>
		/// <param name="throwException">Determines if we should throw an exception if the machine is not in our synthetic list of machines.</param>
		/// <returns>True if added or already exists, False if too many entries and not added.</returns>
		public Boolean AddAndVerify(InvalidMachineRequest requestNew, Boolean throwException)
        {
            Boolean result = true;
            String key = requestNew.StringKey;
            // Count is read inside the same lock as the insert. This keeps concurrent adds from
            // pushing the dictionary past _maxMachines.
            lock (_lockDictionary)
            {
                if (_dictionaryData.TryGetValue(key, out var reqExisting))
                {
                    // Update the existing item.
                    reqExisting.Update(requestNew);
                }
                else if (Count < _maxMachines)
                {
                    _dictionaryData[key] = requestNew;
                }
                else
                {
                    result = false;
                }
            }
            
            // The throw happens after the lock is released. The last argument tells the thrown
            // exception whether the request was actually recorded.
            if (throwException)
            {
                FeederSyntheticLocationJob.ThrowInvalidNodeException(requestNew.Reason, requestNew.IpAddress, requestNew.Name, requestNew.MacAddress, 
                                                                     (String.IsNullOrEmpty(requestNew.Name) == false), (String.IsNullOrEmpty(requestNew.MacAddress) == false), 
                                                                     null, result);
            }

            return result;
        }
		/// <summary>
		/// Adds new or updates existing machine request.
		/// </summary>
		/// <param name="machineRequestNew">Machine request to add or update.</param>
		public override void Add(InvalidMachineRequest machineRequestNew)
        {
            // This overload never throws for the machine. It also discards the "not added because
            // full" result.
            AddAndVerify(machineRequestNew, false);
        }
        /// <summary>
        /// Time to DO WORK!
        /// </summary>
        /// <returns>True if we did work, false otherwise.</returns>
        public override Boolean DoWork()
        {
            Boolean result = true;
            
            try
            {
                // Stale entries are removed before the base work runs, so that work sees the
                // pruned dictionary.
                CleanupOldData();
                base.DoWork();
            }
            catch (Exception sx)
            {
                result = false;
                // Any failure is logged and reported as false rather than propagated to the job
                // runner.
                Log?.Exception(sx);
            }
            return result;
        }
        /// <summary>
        /// Prints the results of the job.
        /// </summary>
        /// <returns>A string of all the job's results.</returns>
        public String GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            MonitorFormat monitorFormat = MonitorFormat.DefaultFormat;
            Boolean isJson = false;
            StringBuilder titleSuffix = new StringBuilder();
            DateTime? lastChanged = null;
            String? searchIP = null;
            String? searchName = null;
            if (parameters != null)
            {
                // JSON output is chosen only when the value is exactly "1". Values such as "true"
                // or "yes" leave HTML output.
                if (parameters.TryGetValue(MonitorParameterFormatJson, out var paramJson) && String.Equals(paramJson, "1"))
                {
                    isJson = true;
                    monitorFormat = MonitorFormat.Json;
                }
                if (parameters.TryGetValue(MonitorParameterLastDate, out var paramValue))
                {
                    lastChanged = DateTimeUtility.ConvertStringToDateTimeUtc(paramValue);
                    // A value that does not parse to a date later than DateTime.MinValue adds
                    // nothing to the title. It also filters nothing, because every timestamp is at
                    // least MinValue.
                    if (lastChanged > DateTime.MinValue)
                        AppendTitle(titleSuffix, MonitorParameterLastDate, paramValue);
                }
                // The name and IP filters apply in both formats. Only the HTML title shows them.
                if (parameters.TryGetValue(MonitorParameterSearchName, out searchName) && !isJson)
                    AppendTitle(titleSuffix, MonitorParameterSearchName, searchName);
                if (parameters.TryGetValue(MonitorParameterSearchIP, out searchIP) && !isJson)
                    AppendTitle(titleSuffix, MonitorParameterSearchIP, searchIP);
            }
            // Get data.
            var data = GetFilteredData(lastChanged, searchName, searchIP);
            // Sorting uses the default comparison of InvalidMachineRequest, which is skipped for
            // zero or one item.
            if (data.Count > 1)
                data.Sort();
            if (isJson == false)
            {
                return new HtmlWriter()
                    .Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, MonitorQuerySingleton.GetMonitorAnchor(this) + titleSuffix))
                    .Table()
                    .TableKeyValueHeader()
                    .TableKeyValueRecord("Count", data.Count)
                    .TableEnd()
                    .Hr()
                    .Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(MonitorFormat.DefaultFormat, data))
                    .BodyEndHtmlEnd().ToString();
            }
            else
            {
                // The JSON body is a list with one dictionary per matching machine request, in
                // sorted order.
                responseContext.SetContentType("application/json");
                return (new JsonObject(data.Select(machineRequest => JsonObject.ToJsonByteDictionary(machineRequest)).ToList())).ToString();
            }
        }

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Get filtered data.
		/// </summary>
		/// <returns>Get a filtered list.</returns>
		private List<InvalidMachineRequest> GetFilteredData(DateTime? lastTime, String? nameSearch, String? ipSearch)
        {
            var ret = new List<InvalidMachineRequest>();
            DateTime lastChanged = lastTime ?? DateTime.MinValue;
            // A null or empty search string means no filter, not a regex that matches nothing.
            Regex regSearchName = !String.IsNullOrEmpty(nameSearch) ? StringUtility.OptimizeRegularExpression(nameSearch) : null;
            Regex regSearchIP = !String.IsNullOrEmpty(ipSearch) ? StringUtility.OptimizeRegularExpression(ipSearch) : null;
            lock (_lockDictionary)
            {
                foreach (var kvp in _dictionaryData.Values)
                {
                    // The filter keeps entries whose last request is at or after the given time.
                    // For example, "last=202401011200" keeps requests from that minute onward.
                    if (kvp.LastRequestTimestampUtc < lastChanged)
                        continue;
                    // When a name filter is given, entries without a name are always excluded.
                    if (regSearchName != default && (!kvp.HasName || regSearchName.Match(kvp.Name).Success == false))
                        continue;
                    if (regSearchIP != default && regSearchIP.Match(kvp.IpAddress).Success == false)
                        continue;
                    // New objects are built from the stored entries, so the caller formats them
                    // after the lock is released.
                    ret.Add(new InvalidMachineRequest(kvp));
                }
            }
            return ret;
        }
        /// <summary>
        /// Clean up the invalid machine dictionary data of old entries.
        /// </summary>
        private void CleanupOldData()
        {
            LoggerTimer timer = new LoggerTimer(Log);
            DateTime utcNow = timer.UtcStartTime;
            // With the default 604800 seconds and a start time of day 10, any entry whose last
            // request is before day 3 is removed.
            DateTime oldestAge = utcNow.AddSeconds(-_minAgeSecOldToRemove);
            Int32 newDataCount = 0;
            // The list is shared instance state, reused across runs to avoid reallocating. That
            // only holds while CleanupOldData does not run concurrently with itself.
            _listKeysToRemove.Clear();
            lock (_lockDictionary)
            {
                if (Count > 0)
                {
                    InvalidMachineRequest reqCurrent;
                    // Scan all the entries to see what we need to remove.
                    foreach (var kvp in _dictionaryData)
                    {
                        reqCurrent = kvp.Value;
                        if (reqCurrent.LastRequestTimestampUtc < oldestAge)
                            _listKeysToRemove.Add(kvp.Key);
                    }
                }
                newDataCount = _listKeysToRemove.Count;
                // Remove the entries that are older than the min age to remove.
                if (0 < newDataCount)
                {
                    for (Int32 iii = 0; iii < newDataCount; iii++)
                        _dictionaryData.Remove(_listKeysToRemove[iii]);
                    // The timer counter records how many entries were removed for the log written
                    // by Stop.
                    timer.Counter = newDataCount;
                }
            }
            timer.Stop();
        }
        private void AppendTitle(StringBuilder titleSuffix, String monitorParameter, object value)
        {
            // The first filter is introduced with ":" and later ones with "|". For example, name
            // then ip gives ":name=abc|ip=10\.1".
            String sep = (titleSuffix.Length > 0) ? "|" : ":";
            // Parameter values come from the request and go into HTML, so they are encoded before
            // being appended.
            titleSuffix.Append($"{sep}{monitorParameter}={WebUtility.HtmlEncode(Convert.ToString(value))}");
        }
        #endregion Private Methods
    }
}
