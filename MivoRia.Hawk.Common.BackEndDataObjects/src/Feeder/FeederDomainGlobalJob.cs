using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Global domain names by id (domain_global table).
    /// </summary>
    public class FeederDomainGlobalJob : FeederGlobalNameJob<FeederDomainGlobal>
    {
        public const string ClassName = "FeederDomainGlobalJob";
        private static readonly object _lockObject = new object();
        private static FeederDomainGlobalJob _instance;

        protected FeederDomainGlobalJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, "feeder_domain_global.dat.gz", "domain-global")
        {
        }

        public static FeederDomainGlobalJob Instance => _instance;

        /// <summary>
        /// One instance per process: a second call throws, and Instance is null until the first
        /// call. The instance is registered with the query monitor inside the lock.
        /// </summary>
        public static FeederDomainGlobalJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockObject)
            {
                if (_instance != null)
                    throw new SingletonAlreadyInitializedException(ClassName);
                _instance = new FeederDomainGlobalJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        protected override IEnumerable<(FeederDomainGlobal Item, DateTime CreateDate)> QueryAll(IHawkDataContext context, DateTime createdAfterUtc, out bool hasNewer)
        {
            // hasNewer only reports whether there are new rows; every row is still returned, so
            // each call reloads the whole table. The projection runs in memory after AsEnumerable.
            hasNewer = context.DomainGlobal.Any(row => row.CreateDate > createdAfterUtc);
            return context.DomainGlobal.AsEnumerable().Select(row => (new FeederDomainGlobal(row), row.CreateDate));
        }
    }
}
