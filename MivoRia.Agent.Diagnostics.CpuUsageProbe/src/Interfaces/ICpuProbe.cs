/*
 * Contract for starting a CPU measurement from a probe context.
 */
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;

namespace MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;
public interface ICpuProbe
{
    CpuMeasurement Capture(
        CpuProbeContext context);
}
