using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Linq;
using System.Threading;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// FeederCountryStateCityWithGeographyCityIdJob is a singleton feeder monitor that contains the feeder objects/data as dictionary with the key: CountryStateCity Id.
    /// </summary>
    public class FeederCountryStateCityWithGeographyCityIdJob : DictionaryFeederJob<int, FeederCountryStateCity>
    {
        /// <summary>
        /// MonitorJob class name stored in the class variable ClassName
        /// </summary>
        public const string ClassName = "FeederCountryStateCityWithGeographyCityIdJob";
        private const string FeederFileName = "feeder_country_state_city_with_geography_city_id.dat.gz";
        
        private static readonly object _lockObject = new object();
        private static FeederCountryStateCityWithGeographyCityIdJob _instance;
        private FeederMachineJob _feederMachineJob = null;

        /// <summary>
        /// Monitor instance property
        /// </summary>
        public static FeederCountryStateCityWithGeographyCityIdJob Instance
        {
            // This is null until Init has run, so callers must check for null before use.
            get { return _instance; }
        }
        /// <summary>
        /// Returns the monitor name
        /// </summary>
        public override string MonitorName
        {
            get { return "country-state-city-with-geography-city-id"; }
        }
        /// <summary>
        /// Returns the monitor description
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\n" +
                    "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                    "Use the format parameter 'fmt' to return the matched results in another format besides HTML (like 'json').", nameof(CountryStateCity));
            }
        }

        /// <summary>
        /// Protected constructor
        /// </summary>
        protected FeederCountryStateCityWithGeographyCityIdJob(bool useConnection,  bool useConnectionWithDictionary) 
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
            // The job reruns every 4 hours (4 * 60 * 60 = 14400 seconds).
            RunFrequencySec = 4 * 60 * 60;
            Priority = ThreadPriority.BelowNormal;
        }

        /// <summary>
        /// Allows initialization once only since it is a singleton
        /// </summary>
        /// <Param name="useConnection">Get the value of the initial state</Param>
        public static FeederCountryStateCityWithGeographyCityIdJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Allows initialization once only since it is a singleton
        /// </summary>
        /// <Param name="useConnection">Get the value of the initial state</Param>
        /// /// <Param name="useConnectionWithDictionary">Specify to get the dictionary as well as the value of the initial state</Param>
        public static FeederCountryStateCityWithGeographyCityIdJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // Init may run only once per process; a second call throws instead of returning the
            // existing instance, so callers must not retry it as a getter.
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new FeederCountryStateCityWithGeographyCityIdJob(useConnection, useConnectionWithDictionary);

                    //Register itself with MonitorQuerySingleton
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        protected override void Initialize()
        {
            // The machine job must be captured before base initialization, because writing depends
            // on it.
            _feederMachineJob = FeederMachineJob.Instance;
            base.Initialize();
        }

        /// <summary>
        /// Implement this function to return an Header object
        /// </summary>
        /// <returns>IBinaryReaderWriter header object</returns>
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new BaseFileHeader(4);
        }

        /// <summary>
        /// Called to write out the file headers at the file beginning.
        /// </summary>
        /// <returns>Success or failure</returns>
        protected override bool DoWorkWriting()
        {
            // If feeder validation against the machine job fails, the file is neither written nor
            // sent.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            bool success = base.DoWorkWriting();

            if (success)
            {
                //Send file to all Feeder Clients
                _feederMachineJob?.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.LogServers);
            }

            return success;
        }

        /// <summary>
        /// Called to write out the buffered rows of data in the file.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var timerLog = new LoggerTimer(Log);

            // Only cities with a positive GeographyCityId are fed; a null id counts as 0 and is
            // skipped. The second argument, 300, is passed to the data context.
            foreach (var cscGCI in FeederUtilityEF.GetHawkDataContextEF(Connection, 300).CountryStateCity.Where(c => c.GeographyCityId.GetValueOrDefault() > 0))
            {
                var row = new FeederCountryStateCity(cscGCI);
                Add(row);
            }

            // The timer logs how many rows are held after the query.
            timerLog.Counter = CountList;
            timerLog.Stop();
        }

        protected override object GetMonitorItem(long id)
        {
            // Monitor ids arrive as long and are narrowed to the int dictionary key.
            return this[(int)id];
        }
    }
}
