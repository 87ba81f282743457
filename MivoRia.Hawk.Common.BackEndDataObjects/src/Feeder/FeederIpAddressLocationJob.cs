/*
 * Loads IP address location rows from the Hawk database into a singleton dictionary feeder job
 * keyed by int, writes them to a compressed file and keeps a second lookup keyed by parsed IP
 * address. DoWorkWriting clears _hasNewDataToWrite, checks the job against the machine feeder and
 * runs the base writing step. DoWorkWritingQuery sets that flag only when it loads a full feed.
 * When the flag is set, the IP index is rebuilt (in dictionary mode) and the file is sent on.
 * Reading rebuilds the same index, which Find and the monitor 'ip' parameter query. Init must run
 * once before Instance is non-null.
 */
using System;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjects;
using System.Linq;
using System.Collections.Generic;
using MivoRia.Common.Core.Web;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederIpAddressLocationJob : DictionaryFeederJob<int, FeederIpAddressLocation>
    {
        public const string ClassName = "FeederIpAddressLocationJob";
        private const string FeederJobType = "IpAddressLocation";
        private const string FeederFileName = "feeder_ip_address_location.dat.gz";

        private const string MonitorParameterIpAddress = "ip";
        /// <summary>
        /// Assigned to RunFrequencySec, so the job is scheduled once an hour.
        /// </summary>
        private const int RunFrequencySeconds = 3600;

        /// <summary>
        /// Guards creation of the singleton in Init.
        /// </summary>
        private static object _lockObject = new object();
        private static FeederIpAddressLocationJob _instance = null;
        public static FeederIpAddressLocationJob Instance { get { return _instance; } }

        /// <summary>
        /// Reset at the start of every DoWorkWriting and set only by a full feed, so a flag from an
        /// earlier run can never trigger a send.
        /// </summary>
        private bool _hasNewDataToWrite;

        /// <summary>
        /// Secondary index from parsed IP address to record. It stays null until
        /// UpdateIpAddressLocationByKeyDictionary first runs, and Find returns null until then.
        /// </summary>
        private ConcurrentDictionary<IPAddressStruct, FeederIpAddressLocation> _dictionaryByIpAddress;

        #region IMonitorQuery Members
        public override string MonitorName => "ip-address-location";
        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\n" +
"Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
"Use the format parameter 'fmt' to return the matched results in another format besides HTML (like 'json').\n" +
"You can search for the Geolocation of an IP address by using 'ip' parameter.", FeederJobType);
        #endregion

        public static FeederIpAddressLocationJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Registers the instance with the monitor only once; any later call throws
        /// SingletonAlreadyInitializedException, whatever arguments it passes.
        /// </summary>
        public static FeederIpAddressLocationJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new FeederIpAddressLocationJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                    throw new SingletonAlreadyInitializedException(ClassName);
            }

            return _instance;
        }

        protected FeederIpAddressLocationJob(bool useConnection, bool useConnectionWithDictionary) :
            base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
            RunFrequencySec = RunFrequencySeconds;
            Priority = ThreadPriority.BelowNormal;
        }

        /// <summary>
        /// This method is only used for unit testing when creating fake test objects.
        /// </summary>
        /// <param name="dictionary"></param>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederIpAddressLocation> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            // Rebuilds the IP index so Find works against the injected test data.
            UpdateIpAddressLocationByKeyDictionary();
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new BaseFileHeader(1);
        }

        protected override bool DoWorkWriting()
        {
            _hasNewDataToWrite = false;
            FeederMachineJob feederWorker = FeederMachineJob.Instance;

            // When validation fails nothing is written, and the flag stays false from the reset
            // above.
            if (!MachineJobUtility.ValidateFeederJob(this, feederWorker))
            {
                return false;
            }

            bool result = base.DoWorkWriting();

            // Incremental runs leave the flag false, so the index is not rebuilt and no file is
            // sent.
            if (result && _hasNewDataToWrite)
            {
                if (UseConnectionWithDictionary)
                {
                    UpdateIpAddressLocationByKeyDictionary();
                }

                if(feederWorker != null)
                    feederWorker.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            }

            return result;
        }

        protected override void DoWorkWritingQuery()
        {
            LoggerTimer timer = new LoggerTimer(Log);

            
            var db = new HawkDataContext(Connection);
            var table = db.IpAddressLocation;

            // A full load runs when one is due, or in dictionary mode when the dictionary is still
            // empty. For example, a first run with CountDictionary 0 loads every row even off
            // schedule. Otherwise no rows are queried.
            bool doFullFeedEveryTime = IsTimeToDoFullFeed() || (UseConnectionWithDictionary && CountDictionary == 0);



            // Tracks the newest ChangeDate across the loaded rows. If the table is empty it stays
            // DateTime.MinValue, and that value is stored in MaxChangeDateUtc.
            DateTime maxDt = DateTime.MinValue;

            // Raised to 300 seconds because the full load reads the whole table.
            db.CommandTimeout = 300;
            if (doFullFeedEveryTime)
            {
                var ipq = table.Select(c => c);
                foreach (var ipr in ipq)
                {
                    if (ipr.ChangeDate > maxDt)
                        maxDt = ipr.ChangeDate;
                    var ipi = new FeederIpAddressLocation(ipr);
                    Add(ipi);
                }

                MaxChangeDateUtc = maxDt;
                // The timer counter uses CountList, while the log line below reports Count.
                timer.Counter = CountList;

                _hasNewDataToWrite = true;
            }

            var cnt = Count;
            Log.Info(String.Format("{0} Records read: {1}", ClassName, cnt));

            timer.Stop();
        }

        protected override bool DoWorkReading()
        {
            var ret = base.DoWorkReading();

            if (ret)
            {
                UpdateIpAddressLocationByKeyDictionary();
            }

            return ret;
        }

        protected override object GetMonitorItem(long id)
        {
            // Monitor ids arrive as long and are cast to the int key of the base dictionary.
            return this[(int)id];
        }

        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterIpAddress, "IP-Address", MonitorParameter.DataType.String);
        }

        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederIpAddressLocation> listItems, ref string extraTitleInfo)
        {
            //search on IP
            string ipAddress;

            if (parameters.TryGetValue(MonitorParameterIpAddress, out ipAddress))
            {
                // Once an 'ip' parameter is present the result starts as null. An unparsable or
                // unknown address therefore yields no items instead of the base search results.
                listItems = null;

                IPAddressStruct key;
                FeederIpAddressLocation ipAddressLocation;
                if (IPAddressStruct.TryParse(ipAddress, out key) && _dictionaryByIpAddress != null &&
                    _dictionaryByIpAddress.TryGetValue(key, out ipAddressLocation))
                {
                    listItems = new List<FeederIpAddressLocation> { ipAddressLocation };
                }

                extraTitleInfo += (string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":") + "address=" + ipAddress;
            }
        }

        public FeederIpAddressLocation Find(string ipAddress)
        {
            FeederIpAddressLocation ipAddressLocation = null;

            IPAddressStruct key;
            // Returns null both for unparsable text and for addresses missing from the index.
            if (_dictionaryByIpAddress != null && IPAddressStruct.TryParse(ipAddress, out key))
            {
                _dictionaryByIpAddress.TryGetValue(key, out ipAddressLocation);
            }

            return ipAddressLocation;
        }

        /// <summary>
        /// Overload for an already parsed address; a null argument returns null.
        /// </summary>
        public FeederIpAddressLocation Find(IPAddressStruct? ipAddressStruct)
        {
            FeederIpAddressLocation ipAddressLocation = null;

            if (_dictionaryByIpAddress != null && ipAddressStruct.HasValue)
            {
                _dictionaryByIpAddress.TryGetValue(ipAddressStruct.Value, out ipAddressLocation);
            }

            return ipAddressLocation;
        }

        private void UpdateIpAddressLocationByKeyDictionary()
        {
            // The clear happens before the lock is taken, so during a rebuild Find can return null
            // for addresses that were present before.
            if (_dictionaryByIpAddress == null)
            {
                _dictionaryByIpAddress = new ConcurrentDictionary<IPAddressStruct, FeederIpAddressLocation>();
            }
            else
            {
                _dictionaryByIpAddress.Clear();
            }

            // Holds the base dictionary lock while enumerating _dictionary.
            lock (_lockDictionary)
            {
                foreach (var kvp in _dictionary)
                {
                    IPAddressStruct ipAddressStruct;
                    // Records whose IpAddress does not parse are left out of the index. If two
                    // records parse to the same address, the one enumerated last is kept.
                    if (IPAddressStruct.TryParse(kvp.Value.IpAddress, out ipAddressStruct))
                    {
                        _dictionaryByIpAddress[ipAddressStruct] = kvp.Value;
                    }
                }
            }
        }
    }
}
