/*
 * Describes one queued test run: test, division and node ids, an optional SaasTestId, priority,
 * queue and last-run times, retry count, running machine, schedule slippage, a status byte and the
 * test data as bytes.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces {
    public interface IWebPageTestRunData {
        int InstantDivisionId { get; }
        long InstantTestId { get; }
        DateTime LastRunTime { get; }
        int NodeId { get; }
        int Priority { get; }
        DateTime QueueTime { get; }
        /// <summary>
        /// RetryCount and SaasTestId are nullable, so an entry can carry neither, while Status and
        /// Priority always hold a value.
        /// </summary>
        int? RetryCount { get; }
        string RunningMachine { get; }
        long? SaasTestId { get; }
        Enumerations.ScheduleSlippage Slippage { get; }
        byte Status { get; }
        /// <summary>
        /// TestData is a byte array, so its elements stay writable even through the read-only
        /// interface.
        /// </summary>
        byte[] TestData { get; }
        string TestKey { get; }
        byte Version { get; }
    }

    public interface IWebPageTestRunDataMutable {
        int InstantDivisionId { get; set; }
        long InstantTestId { get; set; }
        DateTime LastRunTime { get; set; }
        int NodeId { get; set; }
        int Priority { get; set; }
        DateTime QueueTime { get; set; }
        int? RetryCount { get; set; }
        string RunningMachine { get; set; }
        long? SaasTestId { get; set; }
        Enumerations.ScheduleSlippage Slippage { get; set; }
        byte Status { get; set; }
        byte[] TestData { get; set; }
        string TestKey { get; set; }
        byte Version { get; set; }
    }
}
