using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.PingMapper.TypeConverters;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.PingMapper.Profiles;

/// <summary>
/// Auto Mapper Profile class containing the necessary Ping mapper rules.
/// This collection of mappings dictates how properties/fields are mapped from one object to another.
/// </summary>
internal class PingMapperProfile: Profile
{
    /// <summary>
    /// Gets the name of the profile.
    /// </summary>
    /// <value>Returns the name of the profile.</value>
    public override string ProfileName
    {
        get
        {
            return "PingMapperProfile";
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PingMapperProfile"/> class.
    /// </summary>
    public PingMapperProfile()
    {
        // map test data
        CreateMap<SyntheticNodeTest, PingData>().ConvertUsing((src, dest) =>
        {
            // The cast to ushort keeps only the low 16 bits, so frequencies above 65535 ms wrap,
            // e.g. 70000 becomes 4464.
            dest.ContinuousFrequencyMSec = (ushort)src.ContinuousFrequencyMSec;
            return dest;
        });

        // map top-level ping data
        CreateMap<IStepResults, PingData>().ConvertUsing<StepResultsToPingDataConverter>();

        // map individual ping probe data
        CreateMap<IStepResults, List<PingProbeFailureData>>().ConvertUsing<MetricItemsToPingProbeFailuresConverter>();

        // test results (only contains ping data at the moment)
        CreateMap<SyntheticNodePingTestResultsData, SyntheticNodePingTestResultsData>().ConvertUsing((src, dest) =>
        {
            // copy any summary level response values
            if (src.Ping != null)
            {
                // Summary total time is taken from the ping span; without ping data the
                // destination's existing total is left alone.
                dest.TotalTimeMSec = src.Ping.SpanMSec;
            }

            return dest;
        });

        // Step results go through the converter that copies error details and the multi-test node
        // id onto an existing destination.
        CreateMap<IStepResults, SyntheticNodePingTestResultsData>().ConvertUsing<StepResultsToPingTestResultsDataConverter>();

        //
        // utility methods
        //

        // convert from multiple ping steps into output grouped by: 1 - host, 2 - consistent packet request size (in bytes)
        CreateMap<IReadOnlyList<IMetricItem>, PingData>().ConvertUsing<MetricItemsToPingProbeGroupsConverter>();
    }
}
