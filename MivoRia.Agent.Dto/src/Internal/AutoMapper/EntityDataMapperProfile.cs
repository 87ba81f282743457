/*
 * Registers AutoMapper maps from node tests, feeder settings, HAR data and node info into the
 * domain test interfaces, and hands every conversion to a dedicated converter type through
 * ConvertUsing, so AutoMapper does no member-by-member mapping for these pairs. Most maps share
 * the source ISyntheticNodeTest, so the destination type a caller asks for decides which converter
 * runs. All maps are declared in the constructor and take effect once the profile is added to a
 * mapper configuration.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Internal.AutoMapper.Converters;

using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Dto.Internal.AutoMapper
{
  /// <summary>
  /// Internal, so only code in this assembly can name it when building the mapper configuration.
  /// </summary>
  internal class EntityDataMapperProfile : Profile
  {
    /// <summary>
    /// Each CreateMap here is keyed by its source and destination type pair, so the order of the
    /// calls has no bearing on lookup.
    /// </summary>
    public EntityDataMapperProfile()
    {
      // The destination is a pair of an IBaseTest and an Exception; how the two are filled is left
      // to BaseTestConverter2.
      this.CreateMap<ISyntheticNodeTest, Tuple<IBaseTest, Exception>>()
        .ConvertUsing<BaseTestConverter2>();

      // The list map takes one three-part tuple as its source: a list of node tests, a list of
      // read-only dictionaries keyed by int, and a byte array. It yields a list of the same
      // base-test and exception pairs as the single map above.
      this.CreateMap<Tuple<IList<ISyntheticNodeTest>, IList<IReadOnlyDictionary<int, object>>, byte[]>, IList<Tuple<IBaseTest, Exception>>>()
        .ConvertUsing<BaseTestListConverter2>();

      this.CreateMap<ISyntheticNodeTest, IAdditionalConfigurationDataFeature>()
        .ConvertUsing<AdditionalConfigurationDataFeatureConverter>();

      this.CreateMap<ISyntheticNodeTest, IAuthenticationMethodTypeIdFeature>()
        .ConvertUsing<AuthenticationMethodTypeIdFeatureConverter>();

      this.CreateMap<ISyntheticNodeTest, IFtpTestBitFlagsFeature>()
        .ConvertUsing<FtpTestBitFlagsFeatureConverter>();

      this.CreateMap<IFeederAlertGroupItem, IAlertGroupItem>()
        .ConvertUsing<AlertGroupItemConverter>();

      this.CreateMap<IFeederBandwidthThrottleSettings, IBandwidthThrottleSettings>()
        .ConvertUsing<BandwidthThrottleSettingsConverter>();

      this.CreateMap<IFeederCustomTestDataElementFlyweight, ICustomDataElement>()
        .ConvertUsing<CustomDataElementConverter>();

      // From here on, each test kind has its own map from the same source, so a call such as
      // Map<IDnsTest>(node) picks DnsTestConverter by its destination alone.
      this.CreateMap<ISyntheticNodeTest, IDnsTest>()
        .ConvertUsing<DnsTestConverter>();

      this.CreateMap<ISyntheticNodeTest, IEmulatedPlusTest>()
        .ConvertUsing<EmulatedPlusTestConverter>();

      this.CreateMap<ISyntheticNodeTest, IEmulatedTest>()
        .ConvertUsing<EmulatedTestConverter>();

      this.CreateMap<IFileReferenceData, IFileReference>()
        .ConvertUsing<FileReferenceConverter>();

      this.CreateMap<ISyntheticNodeTest, IFtpTest>()
        .ConvertUsing<FtpTestConverter>();

      this.CreateMap<ISyntheticNodeTest, IImapTest>()
        .ConvertUsing<ImapTestConverter>();

      this.CreateMap<IFeederLabel, ILabel>()
        .ConvertUsing<LabelConverter>();

      this.CreateMap<ISyntheticNodeTest, ILegacyMonoTest>()
        .ConvertUsing<LegacyMonoTestConverter>();

      this.CreateMap<ISyntheticNodeTest, IMqttTest>()
        .ConvertUsing<MqttTestConverter>();

      this.CreateMap<INodeToNodeInfo, IMultiTestType>()
        .ConvertUsing<MultiTestTypeConverter>();

      this.CreateMap<ISyntheticNodeTest, INtpTest>()
        .ConvertUsing<NtpTestConverter>();

      this.CreateMap<ISyntheticNodeTest, IPingTest>()
        .ConvertUsing<PingTestConverter>();

      this.CreateMap<ISyntheticNodeTest, IPortTest>()
        .ConvertUsing<PortTestConverter>();

      this.CreateMap<IFeederProxyConfig, IProxyConfig>()
        .ConvertUsing<ProxyConfigConverter>();

      this.CreateMap<IFeederAssociatedRequestHeaderFlyweight, IRequestHeader>()
        .ConvertUsing<RequestHeaderConverter>();

      this.CreateMap<ISyntheticNodeTest, ISingleObjectTest>()
        .ConvertUsing<SingleObjectTestConverter>();

      this.CreateMap<ISyntheticNodeTest, ISmtpTest>()
        .ConvertUsing<SmtpTestConverter>();

      this.CreateMap<ISyntheticNodeTest, ISshTest>()
        .ConvertUsing<SshTestConverter>();

      this.CreateMap<ISyntheticNodeTest, ISslTest>()
        .ConvertUsing<SslTestConverter>();

      // The HAR log and the HAR entry each have their own map and converter.
      this.CreateMap<IMiniHarLog, ITestHar>()
        .ConvertUsing<TestHarConverter>();

      this.CreateMap<IMiniHarEntry, ITestHarEntry>()
        .ConvertUsing<TestHarEntryConverter>();

      // Management and settings are mapped out of the same node test as the test kinds, each
      // through its own converter.
      this.CreateMap<ISyntheticNodeTest, ITestManagement>()
        .ConvertUsing<TestManagementConverter>();

      this.CreateMap<ISyntheticNodeTest, ITestSettings>()
        .ConvertUsing<TestSettingsConverter>();

      this.CreateMap<ISyntheticNodeTest, ITraceRouteTest>()
        .ConvertUsing<TraceRouteTestConverter>();

      this.CreateMap<ISyntheticNodeTest, IWebBrowserTest>()
        .ConvertUsing<WebBrowserTestConverter>();

      this.CreateMap<ISyntheticNodeTest, IWebHookPublishSettings>()
        .ConvertUsing<WebHookPublishSettingsConverter>();

      this.CreateMap<ISyntheticNodeTest, IWebSocketTest>()
        .ConvertUsing<WebSocketTestConverter>();

      this.CreateMap<ISyntheticNodeTest, IWebTest>()
        .ConvertUsing<WebTestConverter>();

      // AutoMapper creates each converter type named by ConvertUsing when the matching map runs.
      this.CreateMap<ISyntheticNodeTest, IWifiTest>()
        .ConvertUsing<WifiTestConverter>();
    }
  }
}
