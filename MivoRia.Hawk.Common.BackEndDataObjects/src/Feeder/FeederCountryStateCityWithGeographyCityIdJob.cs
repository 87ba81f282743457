/*
 * Builds and publishes a compressed feeder file of country-state-city records that have a
 * geography city assigned. A single instance is created through Init, which also registers it for
 * monitor queries. On each write cycle, DoWorkWriting first validates the job against the feeder
 * machine job and then lets the base class run DoWorkWritingQuery. That query fills the dictionary
 * with Add. When the base write reports success, the output file is sent to the log servers.
 * Monitor lookups read entries back from the same dictionary by id.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Core.IO;
using System.Data.SqlClient;
using MivoRia.Common.Server;
using MivoRia.Common.Server.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederCountryStateCityWithGeographyCityIdJob : DictionaryFeederJob<int, FeederCountryStateCity>
    {
        public const string ClassName = "FeederCountryStateCityWithGeographyCityIdJob";
        /// <summary>
        /// Guards Init so that concurrent callers cannot both see a null instance and create two
        /// jobs.
        /// </summary>
        private static object _lockObject = new Object();

        /// <summary>
        /// an instance of this singleton
        /// </summary>
        private static FeederCountryStateCityWithGeographyCityIdJob _instance;

        /// <summary>
        /// The .gz suffix matches the IsCompressed flag set in the constructor.
        /// </summary>
        private const string FeederFileName = "feeder_country_state_city_with_geography_city_id.dat.gz";

        /// <summary>
        /// Assigned in Initialize rather than in the constructor, and it may be null; DoWorkWriting
        /// checks for null before sending the file.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        /// <summary>
        /// an instance of this singleton
        /// </summary>
        public static FeederCountryStateCityWithGeographyCityIdJob Instance
        {
            get { return _instance; }
        }

        /// <see cref="IMonitorQuery.MonitorName"/>
        public override string MonitorName
        {
            get { return "country-state-city-with-geography-city-id"; }
        }

        /// <see cref="IMonitorQuery.MonitorDescription"/>
        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture,
                                     "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", "CountryStateCity");
            }
        }

        /// <summary>
        /// Protected, so outside code obtains the job only through Init, which enforces one
        /// instance.
        /// </summary>
        protected FeederCountryStateCityWithGeographyCityIdJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
            RunFrequencySec = 14400;       // 4 hours
        }

        /// <summary>
        /// creates the singleton
        /// </summary>
        /// <exception cref="SingletonAlreadyInitializedException">thrown
        /// when the singleton is already initialized</exception>
        public static FeederCountryStateCityWithGeographyCityIdJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Only the first call creates and registers the instance. Any later call throws, even with
        /// the same arguments, so startup code must call Init exactly once.
        /// </summary>
        public static FeederCountryStateCityWithGeographyCityIdJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new FeederCountryStateCityWithGeographyCityIdJob(useConnection, useConnectionWithDictionary);
                    //Add it to the monitorable classes
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        /// <see cref="FeederJob.Initialize"/>
        protected override void Initialize()
        {
            _feederMachineJob = FeederMachineJob.Instance;
            base.Initialize();
        }

        /// <see cref="FeederJob.CreateHeader"/>
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new BaseFileHeader(0x04);
        }

        /// <see cref="FeederJob.DoWorkWriting"/>
        protected override bool DoWorkWriting()
        {
            // A failed validation returns false before any query or file write runs, so nothing is
            // produced or sent.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            var doWork = base.DoWorkWriting();

            // The file is sent only when the base write reported true and a machine job is
            // available; otherwise the file is written but stays local.
            if (doWork && _feederMachineJob != null)
            {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.LogServers);
            }

            return doWork;
        }

        /// <summary>
        /// Loads every country state city that has a geography city assigned.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var log = new LoggerTimer(Log);
            FeederCountryStateCity city;
            var hawkDb = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

            // GetValueOrDefault turns a null id into 0, so null, zero and negative ids are all
            // excluded. For example, null gives 0 and the row is skipped, while 17 passes.
            var dataQuery = hawkDb.CountryStateCity
                       .Where(c => c.GeographyCityId.GetValueOrDefault() > 0);

            foreach (var r in dataQuery)
            {
                city = new FeederCountryStateCity(r);
                Add(city);
            }

            // The logged counter is the dictionary size after all rows are added, not the number
            // of rows read.
            log.Counter = CountList;
            log.Stop();
        }

        /// <see cref="FeederJob.GetMonitorItem(long)"/>
        protected override object GetMonitorItem(long id)
        {
            // The monitor passes a long id, which is narrowed to the dictionary's int key for the
            // lookup.
            return this[(int)id];
        }
    }
}
