using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Global asn names by id (asn_global table).
    /// </summary>
    public class FeederAsnGlobalJob : FeederGlobalNameJob<FeederAsnGlobal>
    {
        public const string ClassName = "FeederAsnGlobalJob";
        private static readonly object _lockObject = new object();
        private static FeederAsnGlobalJob _instance;

        protected FeederAsnGlobalJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, "feeder_asn_global.dat.gz", "asn-global")
        {
        }

        public static FeederAsnGlobalJob Instance => _instance;

        public static FeederAsnGlobalJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // A second Init throws instead of replacing the instance registered with
            // MonitorQuerySingleton.
            lock (_lockObject)
            {
                if (_instance != null)
                    throw new SingletonAlreadyInitializedException(ClassName);
                _instance = new FeederAsnGlobalJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        protected override IEnumerable<(FeederAsnGlobal Item, DateTime CreateDate)> QueryAll(IHawkDataContext context, DateTime createdAfterUtc, out bool hasNewer)
        {
            // hasNewer comes from a separate query and reports rows created after createdAfterUtc.
            // The whole table is returned either way.
            hasNewer = context.AsnGlobal.Any(row => row.CreateDate > createdAfterUtc);
            // AsEnumerable moves the FeederAsnGlobal construction out of the database query, since
            // a LINQ provider cannot translate that constructor.
            return context.AsnGlobal.AsEnumerable().Select(row => (new FeederAsnGlobal(row), row.CreateDate));
        }
    }
}
