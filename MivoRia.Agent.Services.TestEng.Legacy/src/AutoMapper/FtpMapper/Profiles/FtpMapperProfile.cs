/*
 * Registers the FTP mappings: a metric item's data dictionary becomes FtpData, and FtpData becomes
 * FTP test results. Each FtpData member names its source key and the resolver that converts it.
 * The timing provider is placed in the context items before the members resolve, and the span and
 * error code are finished last by FtpSpanAndErrorMapperAction.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper.ValueResolvers;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper.MapperAction;
using MivoRia.Agent.Monitor.Domain.Entities;
using JetBrains.Annotations;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper.Profiles
{
    using TimeFrameResolver = MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper.ValueResolvers.TimeFrameResolver;
    public class FtpMapperProfile : Profile
    {
        public override string ProfileName => nameof(FtpMapperProfile);

        public FtpMapperProfile([NotNull] ITimingProvider timingProvider)
        {
            CreateMap<FtpData, SyntheticNodeFtpTestResultsData>()
                .ConvertUsing((source, destination) =>
                {
                    // Zero or negative spans are stored as 0: -5 gives 0, while 1200 gives 1200.
                    destination.TotalTimeMSec = source.SpanMSec > 0 ? source.SpanMSec : 0;
                    return destination;
                });

            // MemberList.None turns off configuration validation of unmapped FtpData members.
            CreateMap<IMetricItem, FtpData>(MemberList.None)
                .BeforeMap((src, dst, cxt) =>
                {
                    // The ContainsKey check avoids the ArgumentException that Add throws if the
                    // key is already in the context items.
                    if (!cxt.Items.ContainsKey("TimingProviderContextKey")) cxt.Items.Add("TimingProviderContextKey", timingProvider);
                })
                .ForMember(dest => dest.Name, opt => opt.MapFrom<HostNameResolver, string>(key => "common.results.waterfall.url"))
                .ForMember(dest => dest.Address, opt => opt.MapFrom<IpAddressResolver, string>(key => "common.results.host.address"))
                .ForMember(dest => dest.DnsTimeMSec, opt => opt.MapFrom<TimeFrameResolver, string>(key => "common.results.metrics.timeframe.dns"))
                .ForMember(dest => dest.ConnectTimeMsec, opt => opt.MapFrom<TimeFrameResolver, string>(key => "common.results.metrics.timeframe.connect"))
                .ForMember(dest => dest.SslTimeMsec, opt => opt.MapFrom<TimeFrameResolver, string>(key => "common.results.metrics.timeframe.ssl"))
                .ForMember(dest => dest.UploadFileTimeMSec, opt => opt.MapFrom<TimeFrameResolver, string>(key => "cp-ftp.results.metrics.timeframe.upload"))
                .ForMember(dest => dest.DownloadFileTimeMSec, opt => opt.MapFrom<TimeFrameResolver, string>(key => "cp-ftp.results.metrics.timeframe.download"))
                .ForMember(dest => dest.GetFileSizeTimeMSec, opt => opt.MapFrom<TimeFrameResolver, string>(key => "cp-ftp.results.metrics.timeframe.files-size"))
                .ForMember(dest => dest.DeleteFileTimeMSec, opt => opt.MapFrom<TimeFrameResolver, string>(key => "cp-ftp.results.metrics.timeframe.delete"))
                .ForMember(dest => dest.GetFileSize, opt => opt.MapFrom<LongValueResolver, string>(key => "cp-ftp.results.metrics.get-file-size"))
                .ForMember(dest => dest.UploadFileSize, opt => opt.MapFrom<IntValueResolver, string>(key => "cp-ftp.results.metrics.upload-size"))
                .ForMember(dest => dest.DownloadFileSize, opt => opt.MapFrom<IntValueResolver, string>(key => "cp-ftp.results.metrics.download-size"))
                .AfterMap<FtpSpanAndErrorMapperAction>()
            ;
        }
    }
}
