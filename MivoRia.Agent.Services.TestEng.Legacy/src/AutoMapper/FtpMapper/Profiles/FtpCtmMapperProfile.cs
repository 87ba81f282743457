/*
 * Configures AutoMapper maps that build FtpData from metric items and step results, then turn
 * FtpData into SyntheticNodeFtpTestResultsData. Each FtpData member is filled by a resolver that
 * receives a string key and looks that key up in the source. The metric map fills the host
 * address, the host name, and the numeric timings and sizes. The step-results map fills only the
 * error code. The address and name resolvers are namespace-qualified so the
 * Configuration.ValueResolver types are used rather than the same-named ones in
 * FtpMapper.ValueResolvers.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.ValueResolver;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper.ValueResolvers;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper.Profiles
{
    public class FtpCtmMapperProfile : Profile
    {
        public override string ProfileName => "FtpCtmMapperProfile";
        public FtpCtmMapperProfile()
        {
            // MemberList.None turns off AutoMapper's check that every destination member is
            // mapped, so members without a ForMember line are not reported by configuration
            // validation. GetFileSize uses the long resolver while the other sizes use int.
            CreateMap<IMetricItem, FtpData>(MemberList.None)
                .ForMember(dest => dest.Address, opt => opt.MapFrom<Configuration.ValueResolver.IpAddressResolver, string>(key => "common.results.host.address"))
                .ForMember(dest => dest.ConnectTimeMsec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "common.results.metrics.connect.ms"))
                .ForMember(dest => dest.DnsTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "common.results.metrics.dns.ms"))
                .ForMember(dest => dest.Name, opt => opt.MapFrom<Configuration.ValueResolver.HostNameResolver, string>(key => "common.results.host.name"))
                .ForMember(dest => dest.SpanMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "common.results.metrics.duration.ms"))
                .ForMember(dest => dest.SslTimeMsec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "common.results.metrics.ssl.ms"))
                .ForMember(dest => dest.DeleteFileTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "cp-ftp.results.metrics.delete-time.ms"))
                .ForMember(dest => dest.DownloadFileTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "cp-ftp.results.metrics.download-time.ms"))
                .ForMember(dest => dest.DownloadFileSize, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "cp-ftp.results.metrics.download-sizenumber"))
                .ForMember(dest => dest.GetFileSize, opt => opt.MapFrom<NumericMetricValueResolver<long>, string>(key => "cp-ftp.results.metrics.file-sizenumber"))
                .ForMember(dest => dest.GetFileSizeTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "cp-ftp.results.metrics.file-size-time.ms"))
                .ForMember(dest => dest.UploadFileSize, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "cp-ftp.results.metrics.upload-sizenumber"))
                .ForMember(dest => dest.UploadFileTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "cp-ftp.results.metrics.upload-time.ms"));

            // Fills ErrorCode from the "common.results.error-code" entry through
            // FtpErrorValueResolver and leaves every other FtpData member unconfigured.
            CreateMap<IStepResults, FtpData>(MemberList.None)
                .ForMember(dest => dest.ErrorCode, opt => opt.MapFrom<FtpErrorValueResolver, string>(key => "common.results.error-code"));

            // ConvertUsing replaces member-by-member mapping, so the destination keeps all its
            // existing values except the one set here.
            CreateMap<FtpData, SyntheticNodeFtpTestResultsData>()
                .ConvertUsing((source, destination) =>
                {
                    // Total time comes from SpanMSecFromTimings, not from the SpanMSec member
                    // filled from the duration key.
                    destination.TotalTimeMSec = source.SpanMSecFromTimings;
                    return destination;
                });
        }
    }
}
