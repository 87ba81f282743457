namespace MivoRia.Agent.Services.CommEng.Library.Internal.Harvesters
{
    using System.Net.NetworkInformation;
    using MivoRia.Agent.Services.CommEng.Library.Interfaces.Harvesters;
    using Entities;
    using Foundation.Platform;
    using Monitor.Hosting;

    /// <summary>
    /// This class is NOT sealed for stubbing.
    /// </summary>
    internal class MachineMetricsHarvester : IMachineMetricsHarvester
    {
        public MachineMetricsHarvester(
            Common.Interfaces.Core.ILogger logger,
            IDeviceInfo deviceInfo,
            IHostCpuInfoProvider hostCpuInfoProvider)
        {
            Common.Core.Log.LoggerSingleton.Init(logger);

            _machineData = new MachineData(deviceInfo, hostCpuInfoProvider);
        }

        private readonly MachineData _machineData;

        public MachineData MostRecentMachineData
        {
            get
            {
                // Each read refreshes the single shared instance before reporting it, so callers
                // get current data. Earlier references see later refreshes too, because the same
                // object is returned every time.
                _machineData.Refresh();
                HandleNewMachineMetrics(_machineData.ToString());

                return _machineData;
            }
        }

        /// <summary>
        /// This is a modified template method.
        /// NOT marked as abstract so it can be used in the tests.
        /// No need for a base/concrete class relationship.
        /// </summary>
        /// <param name="metrics"></param>
        protected virtual void HandleNewMachineMetrics(string metrics)
        {
            // Does nothing by default. A subclass can override this to receive the text form of
            // every refresh.
            return;
        }
    }
}
