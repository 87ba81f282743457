/*
 * Reports one test machine's state: CPU usage, disk and memory usage beside their capacities,
 * average test processing time, instance and machine names, OS and tool versions, location and
 * last check-in time. The read-only and settable forms have the same members.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces {
    public interface IWebPageTestMachineDiagnostics {
        long AvgTestProcessTimeMsec { get; }
        float CpuUsage { get; }
        long DiskCapacity { get; }
        long DiskUsage { get; }
        string InstanceId { get; }
        /// <summary>
        /// LastCheckIn is a plain DateTime, and the type does not fix whether it is UTC or local.
        /// </summary>
        DateTime LastCheckIn { get; }
        string MachineName { get; }
        long MemoryCapacity { get; }
        long MemoryUsage { get; }
        string OsVersion { get; }
        /// <summary>
        /// SyntheticLocationId is an int here, wider than the short used by ISyntheticNodeTest.
        /// </summary>
        int SyntheticLocationId { get; }
        byte Version { get; }
        string WptVersion { get; }
    }

    public interface IWebPageTestMachineDiagnosticsMutable {
        long AvgTestProcessTimeMsec { get; set; }
        float CpuUsage { get; set; }
        long DiskCapacity { get; set; }
        long DiskUsage { get; set; }
        string InstanceId { get; set; }
        DateTime LastCheckIn { get; set; }
        string MachineName { get; set; }
        long MemoryCapacity { get; set; }
        long MemoryUsage { get; set; }
        string OsVersion { get; set; }
        int SyntheticLocationId { get; set; }
        byte Version { get; set; }
        string WptVersion { get; set; }
    }
}
