/*
 * Turns a source test into an internal test object. The constructor builds one AutoMapper
 * configuration that gives each source/destination pair its own custom converter. Converters are
 * constructed from the Autofac scope, so each receives the scope through its constructor and must
 * be resolvable from it. MapData asks the factory for an empty test chosen by monitor type flags
 * and group number, then maps the source into that instance. Converters call context.Mapper for
 * nested types, so every pair they request has to be registered here.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Hawk.Agent.Dto.Converters;
using MivoRia.Hawk.Agent.Dto.Interfaces;

using Autofac;

using AutoMapper;


namespace MivoRia.Hawk.Agent.Dto.Internal
{
    internal class InternalDataMapper : IInternalDataMapper
    {
        private ILifetimeScope _globalScope;
        private MapperConfiguration _mapperConfig;
        private IMapper _mapper;
        private IInternalTestFactory _testFactory;

        /// <summary>
        /// Uses the factory-created object as the mapping destination, so converters fill that
        /// instance instead of resolving a new one. The result is returned cast to IBaseTest.
        /// </summary>
        public IBaseTest MapData(ISyntheticNodeTest test)
        {
            var dst = _testFactory.GetEmptyInternalTest(test.MonitorTypeBitFlags, test.GroupNumber);
            var bo = _mapper.Map<ISyntheticNodeTest, IBaseTestMutable>(test, dst);
            return (IBaseTest)bo;
        }

        public InternalDataMapper(ILifetimeScope globalScope, IInternalTestFactory testFactory)
        {
            _globalScope = globalScope;
            _testFactory = testFactory;

            // Built once per mapper instance in the constructor, and shared by every MapData call.
            _mapperConfig = new MapperConfiguration(cfg_ =>
            {
                cfg_.CreateMap<ISyntheticNodeTest, IAdditionalConfigurationDataFeature>().ConvertUsing<AdditionalConfigurationDataFeatureConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, IAuthenticationMethodTypeIdFeature>().ConvertUsing<AuthenticationMethodTypeIdFeatureConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, IFtpTestBitFlagsFeature>().ConvertUsing<FtpTestBitFlagsFeatureConverter>();
                cfg_.CreateMap<IFeederAlertGroupItem, IAlertGroupItem>().ConvertUsing<AlertGroupItemConverter>();
                cfg_.CreateMap<IFeederBandwidthThrottleSettings, IBandwidthThrottleSettings>().ConvertUsing<BandwidthThrottleSettingsConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, IBaseTest>().ConvertUsing<BaseTestConverter>();
                cfg_.CreateMap<IFeederCustomTestDataElementFlyweight, ICustomDataElement>().ConvertUsing<CustomDataElementConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, IDnsTest>().ConvertUsing<DnsTestConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, IEmulatedPlusTest>().ConvertUsing<EmulatedPlusTestConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, IEmulatedTest>().ConvertUsing<EmulatedTestConverter>();
                cfg_.CreateMap<IFeederFileReference, IFileReference>().ConvertUsing<FileReferenceConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, IFtpTest>().ConvertUsing<FtpTestConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, IMqttTest>().ConvertUsing<MqttTestConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, IPingTest>().ConvertUsing<PingTestConverter>();
                cfg_.CreateMap<IFeederAssociatedRequestHeaderFlyweight, IRequestHeader>().ConvertUsing<RequestHeaderConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, ISingleObjectTest>().ConvertUsing<SingleObjectTestConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, ISmtpTest>().ConvertUsing<SmtpTestConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, ISshTest>().ConvertUsing<SshTestConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, ISslTest>().ConvertUsing<SslTestConverter>();
                cfg_.CreateMap<IMiniHarLog, ITestHar>().ConvertUsing<TestHarConverter>();
                cfg_.CreateMap<IMiniHarEntry, ITestHarEntry>().ConvertUsing<TestHarEntryConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, ITestManagement>().ConvertUsing<TestManagementConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, ITestSettings>().ConvertUsing<TestSettingsConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, ITraceRouteTest>().ConvertUsing<TraceRouteTestConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, IWebBrowserTest>().ConvertUsing<WebBrowserTestConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, IWebHookPublishSettings>().ConvertUsing<WebHookPublishSettingsConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, IWebSocketTest>().ConvertUsing<WebSocketTestConverter>();
                cfg_.CreateMap<ISyntheticNodeTest, IWebTest>().ConvertUsing<WebTestConverter>();

                // AutoMapper creates each ConvertUsing type through this delegate, which resolves
                // it from the global scope, so each converter must be registered in the container.
                cfg_.ConstructServicesUsing(type_ => _globalScope.Resolve(type_));
            });

            // Created once from the finished configuration and kept for all later mappings.
            _mapper = _mapperConfig.CreateMapper();
        }
    }
}
