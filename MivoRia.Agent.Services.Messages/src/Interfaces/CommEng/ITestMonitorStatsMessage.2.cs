/*
 * Declares an inbound, externally visible message with summary stats for one test run: the test
 * id, its monitor type, its run time and two failure flags. All properties are getters, so their
 * values come from ITestMonitorStatsMessageFactory.Create.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages.Attribute;


namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    [MessageDescription("Holds a set of high level execution stats for an individual test run.")]
    [MessageStyle(MessageDirection.Inbound, MessageVisibility.External)]
    public interface ITestMonitorStatsMessage : IMessage
    {
        [MessageDescription("The test ID corresponding to the stats from that test run.")]
        TestId TestId { get; }

        [MessageDescription("The primary monitor type of the test run. Value is based on AvailableMonitorType enum from Core.")]
        AvailableMonitorType MonitorType { get; }

        [MessageDescription("Time it took for the test to execute to completion. Is in milleseconds.")]
        Milliseconds TestTime { get; }

        [MessageDescription("Flag indicating if there was a test failure.")]
        bool HasFailure { get; }

        /// <summary>
        /// Nothing in this contract ties HasPageFailure to HasFailure, so a consumer should check
        /// each flag on its own.
        /// </summary>
        [MessageDescription("Flag indicating if there was a page failure. This is only relevant to web based tests.")]
        bool HasPageFailure { get; }
    }
}
