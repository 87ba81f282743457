using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    /// <summary>
    /// Factory interface for creating ITestMonitorStatsMessage instances.
    /// </summary>
    public interface ITestMonitorStatsMessageFactory
    {
        /// <summary>
        /// Creates a new ITestMonitorStatsMessage instance with the specified member field values.
        /// </summary>
        /// <param name="monitorType">
        /// The primary monitor type of the test run.
        /// </param>
        /// <param name="testId">
        /// The test ID corresponding to the stats from that test run.
        /// </param>
        /// <param name="testTime">
        /// Time it took for the test to execute to completion. Is in milleseconds.
        /// </param>
        /// <param name="hasFailure">
        /// Flag indicating if there was a test failure.
        /// </param>
        /// <param name="hasPageFailure">
        /// Flag indicating if there was a page failure. This is only relevant to website based
        /// tests.
        /// </param>
        ITestMonitorStatsMessage Create(AvailableMonitorType monitorType, TestId testId, Milliseconds testTime, bool hasFailure, bool hasPageFailure);
    }
}
