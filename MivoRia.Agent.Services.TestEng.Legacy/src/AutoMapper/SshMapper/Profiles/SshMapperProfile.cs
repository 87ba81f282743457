/*
 * Registers the AutoMapper maps for SSH test results. Metric items fill most SshData fields, step
 * results supply its error code, and SshData is then converted into
 * SyntheticNodeSshTestResultsData. Each ForMember gives a resolver a fixed result key. The
 * resolver's type argument sets the produced type, such as ushort for the port, or int? and uint?
 * for command time and return code, which can be absent. MemberList.None on the source maps stops
 * configuration validation from reporting SshData members that these maps leave unset.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.ValueResolver;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.SshMapper.ValueResolvers;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.SshMapper.Profiles
{
  public class SshMapperProfile : Profile
  {
    /// <summary>
    /// nameof yields only the last identifier, so this returns "SshMapperProfile" rather than the
    /// qualified path.
    /// </summary>
    public override string ProfileName => nameof(SshMapper.Profiles.SshMapperProfile);

    public SshMapperProfile()
    {
      // Host address and name go through dedicated resolvers. Numbers go through
      // NumericMetricValueResolver, and the command output and host fingerprint go through
      // GenericValueResolver<string>.
      CreateMap<IMetricItem, SshData>(MemberList.None)
        .ForMember(dest => dest.Address, opt => opt.MapFrom<IpAddressResolver, string>(key => "common.results.host.address"))
        .ForMember(dest => dest.ConnectTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "common.results.metrics.connect.ms"))
        .ForMember(dest => dest.DnsTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "common.results.metrics.dns.ms"))
        .ForMember(dest => dest.Host, opt => opt.MapFrom<HostNameResolver, string>(key => "common.results.host.name"))
        .ForMember(dest => dest.Port, opt => opt.MapFrom<NumericMetricValueResolver<ushort>, string>(key => "common.results.host.address.port"))
        .ForMember(dest => dest.AuthenticationTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "cp-ssh.results.metrics.authentication.ms"))
        .ForMember(dest => dest.BannerExchangeTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "cp-ssh.results.metrics.banner-exchange.ms"))
        .ForMember(dest => dest.ExecCommandResults, opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssh.results.metrics.command-execution.result"))
        .ForMember(dest => dest.ExecCommandResultsBytes, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "cp-ssh.results.metrics.command-execution.result-size.number"))
        .ForMember(dest => dest.ExecCommandTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int?>, string>(key => "cp-ssh.results.metrics.command-execution.ms"))
        .ForMember(dest => dest.HostSignature, opt => opt.MapFrom<GenericValueResolver<string>, string>(key => "cp-ssh.results.metrics.host-fingerprint.hex-encoded"))
        .ForMember(dest => dest.KeyExchangeTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "cp-ssh.results.metrics.key-exchange.ms"))
        .ForMember(dest => dest.ReturnCode, opt => opt.MapFrom<NumericMetricValueResolver<uint?>, string>(key => "cp-ssh.results.metrics.command-execution.return-code.number"))
        .ForMember(dest => dest.ServiceRequestExchangeTimeMSec, opt => opt.MapFrom<NumericMetricValueResolver<int>, string>(key => "cp-ssh.results.metrics.service-request-exchange.ms"));

      // ConvertUsing replaces member-by-member mapping. Only TotalTimeMSec is written onto the
      // destination passed in, so every other property keeps the value it already had.
      CreateMap<SshData, SyntheticNodeSshTestResultsData>()
        .ConvertUsing((source, destination) =>
        {
          // Non-positive spans are clamped to zero. For example, SpanMSec -5 gives 0 and SpanMSec
          // 1200 gives 1200.
          destination.TotalTimeMSec = (source.SpanMSec > 0) ? source.SpanMSec : 0;
          return destination;
        });

      // Step results contribute only ErrorCode, so SshData is filled from two sources: metric
      // items through the first map and step results through this one.
      CreateMap<IStepResults, SshData>(MemberList.None)
        .ForMember(dest => dest.ErrorCode, opt => opt.MapFrom<SshErrorValueResolver, string>(key => "common.results.error-code"))
        ;
    }
  }
}
