/*
 * Defines the AutoMapper maps for MQTT test results. IMetricItem fills MqttData's host and timing
 * members through keyed resolvers. IStepResults fills only MqttData's ErrorCode. MqttData is then
 * converted to SyntheticNodeMqttTestResultsData by a hand-written function. Each
 * source-to-MqttData map covers a separate set of members. MemberList.None stops AutoMapper's
 * configuration validation from flagging the members a map leaves out.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.ValueResolver;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.MqttMapper.ValueResolvers;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using AutoMapper;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.MqttMapper.Profiles
{
    public class MqttMapperProfile : Profile
    {
        public override string ProfileName => $"{nameof(MqttMapperProfile)}";

        public MqttMapperProfile()
        {
            // Each lambda ignores its argument and returns a fixed result key, which AutoMapper
            // hands to the resolver as the member to read. SpanMSec uses a non-nullable int
            // resolver, while the other numeric members use int?.
            CreateMap<IMetricItem, MqttData>(MemberList.None)
                .ForMember(dest => dest.Address,
                    opt => opt.MapFrom<IpAddressResolver, string>(key => "common.results.host.address"))
                .ForMember(dest => dest.ConnectTimeMSec,
                    opt => opt.MapFrom<NumericMetricValueResolver<int?>, string>(key =>
                        "common.results.metrics.connect.ms"))
                .ForMember(dest => dest.DnsTimeMSec,
                    opt => opt.MapFrom<NumericMetricValueResolver<int?>, string>(key =>
                        "common.results.metrics.dns.ms"))
                .ForMember(dest => dest.Name,
                    opt => opt.MapFrom<HostNameResolver, string>(key => "common.results.host.name"))
                .ForMember(dest => dest.PublishSize,
                    opt => opt.MapFrom<NumericMetricValueResolver<int?>, string>(key =>
                        "cp-mqtt.results.metrics.size.publish.message.number"))
                .ForMember(dest => dest.PublishTimeMSec,
                    opt => opt.MapFrom<NumericMetricValueResolver<int?>, string>(key =>
                        "cp-mqtt.results.metrics.time.publish.ms"))
                .ForMember(dest => dest.SubscribeSize,
                    opt => opt.MapFrom<NumericMetricValueResolver<int?>, string>(key =>
                        "cp-mqtt.results.metrics.size.subscribe.message.number"))
                .ForMember(dest => dest.SubscribeTimeMSec,
                    opt => opt.MapFrom<NumericMetricValueResolver<int?>, string>(key =>
                        "cp-mqtt.results.metrics.time.subscribe.ms"))
                .ForMember(dest => dest.SpanMSec,
                    opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key =>
                        "common.results.metrics.duration.ms"));

            // Only ErrorCode is mapped from step results, through MqttErrorValueResolver using the
            // "common.results.error-code" entry.
            CreateMap<IStepResults, MqttData>(MemberList.None)
                .ForMember(dest => dest.ErrorCode,
                    opt => opt.MapFrom<MqttErrorValueResolver, string>(key =>
                        "common.results.error-code"));

            // ConvertUsing replaces member-by-member mapping. Only the members the function sets
            // are written, and every other member of the destination keeps whatever value it
            // already had.
            CreateMap<MqttData, SyntheticNodeMqttTestResultsData>()
                .ConvertUsing((source, destination) =>
                {
                    // Non-positive spans are clamped, so a SpanMSec of -5 or 0 gives 0, and 1200
                    // stays 1200.
                    destination.TotalTimeMSec = source.SpanMSec > 0 ? source.SpanMSec : 0;
                    return destination;
                });
        }
    }
}
