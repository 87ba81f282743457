using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Global organization names by id (organization_global table).
    /// </summary>
    public class FeederOrganizationGlobalJob : FeederGlobalNameJob<FeederOrganizationGlobal>
    {
        public const string ClassName = "FeederOrganizationGlobalJob";
        private static readonly object _lockObject = new object();
        private static FeederOrganizationGlobalJob _instance;

        protected FeederOrganizationGlobalJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, "feeder_organization_global.dat.gz", "organization-global")
        {
        }

        public static FeederOrganizationGlobalJob Instance => _instance;

        public static FeederOrganizationGlobalJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockObject)
            {
                // A second Init throws instead of replacing the instance already registered with
                // the monitor.
                if (_instance != null)
                    throw new SingletonAlreadyInitializedException(ClassName);
                _instance = new FeederOrganizationGlobalJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        protected override IEnumerable<(FeederOrganizationGlobal Item, DateTime CreateDate)> QueryAll(IHawkDataContext context, DateTime createdAfterUtc, out bool hasNewer)
        {
            // hasNewer only flags rows created after createdAfterUtc; the whole table is returned
            // either way.
            hasNewer = context.OrganizationGlobal.Any(row => row.CreateDate > createdAfterUtc);
            // AsEnumerable moves the projection into memory, since LINQ to Entities cannot
            // translate a constructor call.
            return context.OrganizationGlobal.AsEnumerable().Select(row => (new FeederOrganizationGlobal(row), row.CreateDate));
        }
    }
}
