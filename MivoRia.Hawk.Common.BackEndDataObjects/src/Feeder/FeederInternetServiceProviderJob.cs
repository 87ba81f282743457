/*
 * Keeps a dictionary of FeederInternetServiceProvider objects keyed by int, built from every
 * InternetServiceProvider row in the database. It writes them to a gzip-compressed file with a
 * version 2 header and sends that file to the synthetic partition updater services. The job exists
 * once, created by Init under a lock and registered with the monitor query singleton. A reload
 * runs on the first feed, on a scheduled full feed, or when any row changed after the stored max
 * change date. GetMonitorItem looks an entry up by id for the monitor.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// FeederInternetServiceProvider job class.
    /// 
    /// Job Type: InternetServiceProvider
    /// </summary>
    public class FeederInternetServiceProviderJob : DictionaryFeederJob<int, FeederInternetServiceProvider>
    {
        #region Constants

        // class name
        public const string ClassName = "FeederInternetServiceProviderJob";

        // feeder file name
        private const string FeederFileName = "feeder_internet_service_provider.dat.gz";
        /// <summary>
        /// Inserted into MonitorDescription wherever "{0}" appears.
        /// </summary>
        private const string FeederJobType = "InternetServiceProvider";

        private static object _lockInternetServiceProvider = new object();

        #endregion

        #region Private Fields

        // singleton reference
        private static FeederInternetServiceProviderJob _instance;
        [SuppressMessage("Microsoft.Design", "CA1051")]
        protected FeederMachineJob _feederMachineJob;

        #endregion

        #region Properties

        // singleton reference
        public static FeederInternetServiceProviderJob Instance { get { return _instance; } }

        /// <summary>
        /// Returns the base job's own list field, so callers see the live data and not a snapshot.
        /// </summary>
        public IList<FeederInternetServiceProvider> ListData { get { return _list; } }

        public override string MonitorName { get { return "internet-service-provider"; } }

        public override string MonitorDescription { get { return String.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
            " via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the " +
            "case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format " +
            "parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType); } }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="useConnection">Whether to get a new connection or not</param>
        protected FeederInternetServiceProviderJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Matches the ".gz" ending of FeederFileName.
            IsCompressed = true;
        }

        /// <summary>
        /// Initialize singleton instance
        /// </summary>
        /// <param name="useConnection">Whether to query connection get a new connection or not</param>
        public static FeederInternetServiceProviderJob Init(bool useConnection)
        {
            // Defaults useConnectionWithDictionary to false.
            return Init(useConnection, false);
        }

        /// <summary>
        /// Initialize singleton instance
        /// </summary>
        /// <param name="useConnection">Whether to query connection get a new connection or not</param>
        public static FeederInternetServiceProviderJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // Serializes creation. A second call throws SingletonAlreadyInitializedException
            // instead of returning the existing instance.
            lock (_lockInternetServiceProvider)
            {
                if (_instance == null)
                {
                    _instance = new FeederInternetServiceProviderJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        #endregion

        #region Initialize

        protected override void Initialize()
        {
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        #endregion
        #region Binary Header

        /// <summary>
        /// Creates the byte header value.
        /// </summary>
        protected override IBinaryReaderWriter CreateHeader()
        {
            // Files carry header version 2, and readers of this file have to accept that value.
            return new BaseFileHeader(2);
        }

        #endregion
        #region DoWorkWriting

        /// <summary>
        /// Do file queries and create binary file.
        /// </summary>
        /// <returns></returns>
        protected override bool DoWorkWriting()
        {
            // A failed validation stops the run before any query or write.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            bool ret = base.DoWorkWriting();
            if (ret && _feederMachineJob != null)
            {
                // Unlike the restricted IP job, this sends only to the synthetic partition updater
                // services.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic);
            }

            return ret;
        }

        protected override void DoWorkWritingQuery()
        {
            LoggerTimer t = new LoggerTimer(Log);
            FeederInternetServiceProvider data;

            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            IQueryable<InternetServiceProvider> queryInternetServiceProvider = context.InternetServiceProvider;
            IQueryable<InternetServiceProvider> queryResult;
            // A full reload runs before the first completed feed and whenever a scheduled full
            // feed is due.
            bool doAllData = !IsFirstFeedComplete || IsTimeToDoFullFeed();
            DateTime maxChangeDate = DateTime.MinValue;

            if (!doAllData)
            {
                // While MaxChangeDateUtc is MinValue, no change query runs, so only a full feed
                // can reload.
                if (!MaxChangeDateUtc.Equals(DateTime.MinValue))
                {
                    queryResult = queryInternetServiceProvider.Where(c => c.ChangeDate > MaxChangeDateUtc);
                    doAllData = queryResult.Count() > 0;
                }
            }

            if (doAllData)
            {
                // A full reload takes every row without a filter and wraps each one in a
                // FeederInternetServiceProvider before adding it.
                queryResult = queryInternetServiceProvider.Select(c => c);

                foreach (InternetServiceProvider r in queryResult)
                {
                    if (r.ChangeDate > maxChangeDate)
                        maxChangeDate = r.ChangeDate;

                    data = new FeederInternetServiceProvider(r);
                    Add(data);
                }

                MaxChangeDateUtc = maxChangeDate;
                // The timer reports the job's CountList after the reload.
                t.Counter = CountList;
            }

            t.Stop();
        }

        #endregion

        protected override object GetMonitorItem(long id)
        {
            // The monitor passes a long id, which is cast to int for the dictionary indexer.
            return this[(int)id];
        }
    }
}
