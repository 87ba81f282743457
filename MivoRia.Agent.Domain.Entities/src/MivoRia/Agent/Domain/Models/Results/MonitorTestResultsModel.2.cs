/*
 * Abstract base for the result of one monitor run, so only subclasses such as
 * BrowserMonitorTestResultsModel are created, and ResultsModel stores them through this type.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Models.Results
{
    public abstract class MonitorTestResultsModel
    {
        public string ResultId { get; internal set; }

        public int MonitorType { get; internal set; }

        public DateTime ActualRuntime { get; internal set; }

        /// <summary>
        /// ActualRuntime is required, while the expected runtime, report window and total time are
        /// nullable and may be absent.
        /// </summary>
        public DateTime? ExpectedRuntime { get; internal set; }

        public DateTime? ReportWindowTime { get; internal set; }

        public double? TotalTimeMs { get; internal set; }

        public int MonitorVersion { get; internal set; }

        public int SyntheticLocationId { get; internal set; }

        public string SyntheticMachineName { get; internal set; }

        public string ErrorMessage { get; internal set; }

        public IReadOnlyDictionary<string, string> GlobalVariables { get; internal set; } = new Dictionary<string, string>();
    }
}
