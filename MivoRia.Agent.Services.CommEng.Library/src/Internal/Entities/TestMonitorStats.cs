using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Entities
{
    /// <summary>
    /// Test run counters of one monitor type, created by CommEngFactory from the first run reported.
    /// </summary>
    internal class TestMonitorStats : ITestMonitorStats, ITestMonitorStatsMutable
    {
        /// <summary>
        /// The constructor counts the first run: runs is 1, and errors and page errors are 0 or 1.
        /// </summary>
        public TestMonitorStats(AvailableMonitorType monitorType, bool hasError, bool hasPageError, Milliseconds totalTestTime)
        {
            MonitorType = monitorType;
            NumberOfTestRuns = 1;
            NumberOfErrors = hasError ? 1u : 0u;
            NumberOfPageErrors = hasPageError ? 1u : 0u;
            // In an unchecked context, a time above uint.MaxValue ms (about 49.7 days) keeps only
            // its low 32 bits.
            TotalTestTime = (uint)(long)totalTestTime;
        }

        public AvailableMonitorType MonitorType { get; set; }
        public uint NumberOfTestRuns { get; set; }
        public uint NumberOfErrors { get; set; }
        public uint NumberOfPageErrors { get; set; }
        public uint TotalTestTime { get; set; }

        /// <summary>
        /// The increments wrap around past uint.MaxValue in the same way.
        /// </summary>
        public void IncrementTestRuns(uint value) => NumberOfTestRuns += value;
        public void IncrementErrors(uint value) => NumberOfErrors += value;
        public void IncrementPageErrors(uint value) => NumberOfPageErrors += value;
        public void IncrementTotalTestTime(uint value) => TotalTestTime += value;
    }
}
