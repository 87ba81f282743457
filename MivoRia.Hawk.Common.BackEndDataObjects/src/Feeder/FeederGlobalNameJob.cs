using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Common part of the global name lookups (ASN, domain, organization): id to name, fed in full
    /// every 8 hours or when the table has newer rows, and sent to the real-user log and
    /// partition-updater servers.
    /// </summary>
    public abstract class FeederGlobalNameJob<T> : DictionaryFeederJob<int, T>
        where T : BaseVersionedData, IKey, IName, new()
    {
        private readonly string _monitorName;
        private FeederMachineJob _feederMachineJob;

        protected FeederGlobalNameJob(bool useConnection, bool useConnectionWithDictionary, string fileName, string monitorName)
            : base(useConnection, useConnectionWithDictionary, fileName)
        {
            _monitorName = monitorName;
            IsCompressed = true;
            // The full refeed runs every 8 hours: 8 * 60 * 60 = 28800 seconds.
            RunFrequencySec = 8 * 60 * 60;
        }

        public override string MonitorName => _monitorName;

        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information via the parameter 'id'; search by name via the parameter 'name'.", _monitorName);

        /// <summary>
        /// The rows of the global table (enumerated only for a feed) and whether any was created
        /// after createdAfterUtc.
        /// </summary>
        protected abstract IEnumerable<(T Item, DateTime CreateDate)> QueryAll(IHawkDataContext context, DateTime createdAfterUtc, out bool hasNewer);

        protected override void Initialize()
        {
            _feederMachineJob = FeederMachineJob.Instance;
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new BaseFileHeader(4);
        }

        protected override bool DoWorkWriting()
        {
            // When validation fails, nothing is written or sent.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;
            bool result = base.DoWorkWriting();
            if (result && _feederMachineJob != null)
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.LogServersRealUser | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            return result;
        }

        protected override void DoWorkWritingQuery()
        {
            var timer = new LoggerTimer(Log);
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            // A full feed runs when one is due, or when the dictionary-backed job has nothing
            // loaded yet.
            bool isFullFeed = IsTimeToDoFullFeed() || (UseConnectionWithDictionary && CountDictionary == 0);
            // QueryAll always runs to learn hasNewer. Its rows are enumerated only when a feed is
            // written.
            IEnumerable<(T Item, DateTime CreateDate)> rows = QueryAll(context, MaxChangeDateUtc, out bool hasNewer);
            // Newer rows trigger a refeed only once MaxChangeDateUtc is set. While it is still
            // MinValue, only a full feed writes. Either way, the file holds every row, not just
            // the new ones.
            if (isFullFeed || (hasNewer && !MaxChangeDateUtc.Equals(DateTime.MinValue)))
            {
                DateTime max = DateTime.MinValue;
                foreach (var row in rows)
                {
                    if (row.CreateDate > max)
                        max = row.CreateDate;
                    Add(row.Item);
                }
                // This becomes the newest CreateDate fed. With no rows it stays MinValue, so newer
                // rows alone cannot trigger a feed until the next full one.
                MaxChangeDateUtc = max;
                timer.Counter = CountList;
            }
            timer.Stop();
        }

        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }
    }
}
