using System;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// The node's own entry points of <see cref="SyntheticNodeCheckUtility"/> (the rest is the agent port's copy beside it).
    /// </summary>
    public static partial class SyntheticNodeCheckUtility
    {
        /// <summary>
        /// Directory for the logs the checks write, when set (snsvctest's -logdir).
        /// </summary>
        public static string LogDirectoryOverride { get; private set; }

        public static void SetLogDirectoryOverride(string directory)
        {
            LogDirectoryOverride = string.IsNullOrWhiteSpace(directory) ? null : directory;
        }

        /// <summary>
        /// Checks the alerts with debug-on-error, content-match alerts and alert creation all allowed.
        /// </summary>
        public static bool CheckAlerts(Results results, SyntheticNodeTest test, ILogger log)
        {
            return CheckAlerts(results, test, true, true, true, log);
        }

        /// <summary>
        /// Stamps the node's processing time of the results: the milliseconds from the test start until now.
        /// </summary>
        public static void SetTemporaryNodeTestTimeFromTestStartTime(PrimaryBaseSyntheticNodeTestResultsData resultsData, DateTime testStartTimeUtc)
        {
            if (resultsData == null || testStartTimeUtc == default(DateTime))
                return;
            resultsData.NodeProcessingTimeMSec = (int)Math.Max(0, Math.Min(int.MaxValue, (DateTime.UtcNow - testStartTimeUtc).TotalMilliseconds));
        }
    }
}
