/*
 * Configures AutoMapper maps that build a PortTcpData from a metric item, turn a PortTcpData into
 * port-TCP test results, and set its error code from step results. Each resolver is handed a fixed
 * result key string as its source member in place of a property of the source object. Before the
 * metric-item map runs, the data cache provider and file system passed to the constructor are
 * placed into the mapping context's Items under fixed names. Any resolver running in the same Map
 * call can then reach them there.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.ValueResolver;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TransportMapper.ValueResolvers;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System.IO.Abstractions;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TransportMapper.Profiles
{
    public class TransportMapperProfile : Profile
    {
        /// <summary>
        /// Gives the profile this fixed name, so it is identified by this string and not by a name
        /// derived from its type.
        /// </summary>
        public override string ProfileName
        {
            get { return "TransportMapperProfile"; }
        }

        /// <summary>
        /// Both dependencies are captured by the BeforeMap closure, so every mapping run through
        /// this profile instance sees the same provider and file system.
        /// </summary>
        public TransportMapperProfile(IDataCacheProvider dataCacheProvider, IFileSystem fileSystem)
        {
            CreateMap<IMetricItem, PortTcpData>(MemberList.None)
                .BeforeMap((MetricItem, PortTcpData, context) =>
                {
                    // Keeps an entry already present in this operation's Items, for instance one
                    // placed by the caller or by an earlier run of this map, and avoids adding the
                    // key a second time.
                    if (!context.Items.ContainsKey("DataCacheProviderKey"))
                    {
                        context.Items.Add("DataCacheProviderKey", dataCacheProvider);
                    }

                    // Checked separately from the cache provider key, so a context that already
                    // carries only one of the two entries still receives the other.
                    if (!context.Items.ContainsKey("FileSystemAbstractionKey"))
                    {
                        context.Items.Add("FileSystemAbstractionKey", fileSystem);
                    }
                })
                .ForMember(dest => dest.Host, opt => opt.MapFrom<HostNameResolver, string>(key => "common.results.host.name"))
                .ForMember(dest => dest.Address, opt => opt.MapFrom<IpAddressResolver, string>(key => "common.results.host.address"))
                .ForMember(dest => dest.Port, opt => opt.MapFrom<NumericMetricValueResolver<ushort>, string>(key => "common.results.host.address.port"))
                .ForMember(dest => dest.DnsTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "common.results.metrics.dns.ms"))
                .ForMember(dest => dest.ConnectTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "common.results.metrics.connect.ms"))
                .ForMember(dest => dest.SslTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int?>, string>(key => "common.results.metrics.ssl.ms"))
                .ForMember(dest => dest.SendTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "common.results.metrics.send.ms"))
                .ForMember(dest => dest.ReceiveTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "common.results.metrics.receive.ms"))
                .ForMember(dest => dest.WaitTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "common.results.metrics.wait.ms"))
                .ForMember(dest => dest.SpanMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "common.results.metrics.duration.ms"))
                .ForMember(dest => dest.SendSize, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "cp-transport.results.send-size.number"))
                .ForMember(dest => dest.ReceiveSize, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "cp-transport.results.receive-size.number"))
                .ForMember(dest => dest.ReceiveData, opt => opt.MapFrom<EncodedDataBufferResolver2, string>(key => "cp-transport.results.response-data.encoded-data"));

            // ConvertUsing replaces member-by-member mapping for this pair, so only what the
            // lambda sets reaches the result.
            CreateMap<PortTcpData, SyntheticNodePortTcpTestResultsData>()
                .ConvertUsing((source, destination) =>
                {
                    // Reuses the destination when the caller maps onto an existing instance;
                    // otherwise a new one is created.
                    destination = destination ?? new SyntheticNodePortTcpTestResultsData();
                    // Clamps to non-negative: a SpanMSec of 250 gives a TotalTimeMSec of 250,
                    // while 0 or -1 both give 0.
                    destination.TotalTimeMSec = source.SpanMSec > 0 ? source.SpanMSec : 0;
                    return destination;
                });

            // A separate map from step results, in which ErrorCode comes from the resolver given
            // the "common.results.error-code" key; MemberList.None keeps configuration validation
            // from requiring the other PortTcpData members to be mapped.
            CreateMap<IStepResults, PortTcpData>(MemberList.None)
                .ForMember(dest => dest.ErrorCode, opt => opt.MapFrom<TransportErrorValueResolver, string>(key => "common.results.error-code"));
        }
    }
}
