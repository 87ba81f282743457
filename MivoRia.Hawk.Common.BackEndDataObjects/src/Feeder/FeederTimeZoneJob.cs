using System;
using System.Globalization;
using MivoRia.Common.Core;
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
    /// Feeder of the time zones, keyed by time-zone id.
    /// </summary>
    public class FeederTimeZoneJob : DictionaryFeederJob<byte, FeederTimeZone>
    {
        public const string ClassName = "FeederTimeZoneJob";
        private const string FeederFileName = "feeder_timezone.dat.gz";

        private static readonly object _lockObject = new object();
        private static FeederTimeZoneJob _instance;

        public static FeederTimeZoneJob Instance => _instance;

        public override string MonitorName => "timezone";

        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture,
            "Displays either the {0} totals or a specific {0}'s detailed information via the parameter 'id'.", "time-zone");

        protected FeederTimeZoneJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        /// <summary>
        /// This overload always passes false for useConnectionWithDictionary.
        /// </summary>
        public static FeederTimeZoneJob Init(bool useConnection) => Init(useConnection, false);

        public static FeederTimeZoneJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockObject)
            {
                // A second Init throws instead of replacing the registered instance.
                if (_instance != null) throw new SingletonAlreadyInitializedException(ClassName);
                _instance = new FeederTimeZoneJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        protected override IBinaryReaderWriter CreateHeader() => new BaseFileHeader(1);

        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, FeederMachineJob.Instance)) return false;
            var result = base.DoWorkWriting();
            // The file goes only to log and schedule servers flagged synthetic-only. When there is
            // no machine job, the file is still written but not sent.
            if (result)
                FeederMachineJob.Instance?.SendFileToServers(DirectoryOutputFileName, FileName,
                    FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly | FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly);
            return result;
        }

        protected override void DoWorkWritingQuery()
        {
            var timer = new LoggerTimer(Log);
            // Every run reads the whole table and adds every row, whether it is a delta or not.
            foreach (var row in FeederUtilityEF.GetHawkDataContextEF(Connection, 300).TimeZone)
                Add(new FeederTimeZone(row));
            timer.Counter = CountList;
            timer.Stop();
        }

        /// <summary>
        /// The monitor id is cast to byte to match the dictionary key type.
        /// </summary>
        protected override object GetMonitorItem(long id) => this[(byte)id];
    }
}
