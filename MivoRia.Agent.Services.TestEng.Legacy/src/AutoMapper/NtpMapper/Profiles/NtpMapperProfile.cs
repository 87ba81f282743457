using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.ValueResolver;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.NtpMapper.ValueResolvers;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.NtpMapper.Profiles;

/// <summary>
/// Auto Mapper Profile class containing the necessary NTP step result mapper rules.
/// This collection of mappings dictates how properties/fields are mapped from one object to another.
/// </summary>
public class NtpMapperProfile : Profile
{
    /// <summary>
    /// Conversion ratio of milliseconds to seconds.
    /// </summary>
    public const double MillisecondsPerSecond = 1000;

    /// <summary>
    /// Gets the name of the profile.
    /// </summary>
    /// <value>Returns the name of the profile.</value>
    public override string ProfileName
    {
        // The map below relies on post-map hooks because the resolvers return raw milliseconds
        // into members named in seconds.
        get
        {
            return "NtpMapperProfile";
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NtpMapperProfile"/> class.
    /// </summary>
    public NtpMapperProfile()
    {
        // map individual NTP request data
        CreateMap<IMetricItem, NtpData>(MemberList.None)
            .ForMember(dest => dest.Host, opt => opt.MapFrom<HostNameResolver, string>(key => "common.results.host.name"))
            .ForMember(dest => dest.Address, opt => opt.MapFrom<IpAddressResolver, string>(key => "common.results.host.address"))
            .ForMember(dest => dest.Port, opt => opt.MapFrom<NumericMetricValueResolver<ushort>, string>(key => "common.results.host.address.port"))
            .ForMember(dest => dest.DnsTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int?>, string>(key => "common.results.metrics.dns.ms"))
            .ForMember(dest => dest.SpanMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "common.results.metrics.duration.ms"))
            .ForMember(dest => dest.ResponseTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int?>, string>(Key => "common.results.metrics.receive.ms"))
            .ForMember(dest => dest.LocalClockOffsetSec, opt => opt.MapFrom<NumericMetricValueResolver<double?>, string>(key => "cp-ntp.results.metrics.time.local-clock-offset.ms"))
                .AfterMap((src, dest) => dest.LocalClockOffsetSec = this.FromMillisecondsToSeconds(dest.LocalClockOffsetSec))
            .ForMember(dest => dest.RoundTripDelaySec, opt => opt.MapFrom<NumericMetricValueResolver<double?>, string>(Key => "cp-ntp.results.metrics.time.round-trip-delay.ms"))
                .AfterMap((src, dest) => dest.RoundTripDelaySec = this.FromMillisecondsToSeconds(dest.RoundTripDelaySec))
            .ForMember(dest => dest.RootDelaySec, opt => opt.MapFrom<NumericMetricValueResolver<double?>, string>(key => "cp-ntp.results.metrics.time.root-delay.ms"))
                .AfterMap((src, dest) => dest.RootDelaySec = this.FromMillisecondsToSeconds(dest.RootDelaySec))
            .ForMember(dest => dest.RootDispersion, opt => opt.MapFrom<NumericMetricValueResolver<double?>, string>(key => "cp-ntp.results.metrics.time.root-dispersion.ms"))
                .AfterMap((src, dest) => dest.RootDispersion = this.FromMillisecondsToSeconds(dest.RootDispersion));

        // convert and copy top-level NTP data
        CreateMap<NtpData, SyntheticNodeNtpTestResultsData>().ConvertUsing((source, destination) =>
        {
            // copy any summary level response values
            destination.TotalTimeMSec = source.SpanMSec > 0 ? source.SpanMSec : 0;

            // Negative spans are clamped to zero so an unset or failed timing never reports a
            // negative total.
            return destination;
        });

        // map additional NTP transaction data
        CreateMap<IStepResults, NtpData>(MemberList.None)
            .ForMember(dest => dest.ErrorCode, opt => opt.MapFrom<NtpErrorValueResolver, string>(key => "common.results.error-code"));
    }

    /// <summary>
    /// Converts an NTP time response value from milliseconds to seconds.
    /// </summary>
    /// <param name="value">Input value in milliseconds.</param>
    /// <returns>Returns the result in seconds.</returns>
    private double? FromMillisecondsToSeconds(double? value)
    {
        // Lifted division keeps null as null, so a missing metric stays missing instead of
        // becoming 0; e.g. 12.5 ms becomes 0.0125 s.
        return value / MillisecondsPerSecond;
    }
}
