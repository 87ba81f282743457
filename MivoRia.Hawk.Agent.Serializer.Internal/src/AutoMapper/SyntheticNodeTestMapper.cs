/*
 * Turns a dictionary of boxed values keyed by int into an ISyntheticNodeTest object. The
 * constructor builds one AutoMapper configuration with two kinds of maps. Each supported
 * dictionary-to-interface pair goes to its own type converter, and each boxed value-to-enum pair
 * goes through Enum.ToObject. It then creates the mapper that MapData uses. The Autofac scope
 * given to the constructor is shared state: MapData resolves its target object from it, and
 * AutoMapper builds the converter objects from it while a map runs.
 */
using System.Collections.Generic;
using Autofac;
using AutoMapper;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using IMapper = AutoMapper.IMapper;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    /// <summary>
    /// Each instance builds its own mapper configuration in its constructor. Within this class the
    /// three fields are assigned only there, so MapData only reads state fixed at construction.
    /// </summary>
    internal class SyntheticNodeTestMapper : ISyntheticNodeTestMapper
    {
        /// <summary>
        /// Used for two kinds of lookup: resolving the ISyntheticNodeTest instance that MapData
        /// fills, and creating every converter type named in ConvertUsing&lt;T&gt;. The scope's
        /// registrations therefore decide both the concrete result type and which converter classes
        /// can be built.
        /// </summary>
        private ILifetimeScope _globalScope;
        /// <summary>
        /// Holds every map declared in the constructor; the mapper in _mapper is created from it
        /// and needs no further setup.
        /// </summary>
        private MapperConfiguration _mapperConfig;
        /// <summary>
        /// Created by CreateMapper at the end of the constructor, after all maps are registered;
        /// each MapData call reuses this one mapper.
        /// </summary>
        private IMapper _mapper;

        /// <summary>
        /// Builds the result in three steps: resolve an ISyntheticNodeTest from the scope, view it
        /// through its mutable interface, then let the mapper write the dictionary's contents into
        /// it. An empty dictionary still yields a resolved instance; what its properties hold then
        /// depends on the resolved type and whatever the mapping writes.
        /// </summary>
        public ISyntheticNodeTest MapData(IReadOnlyDictionary<int, object> sourceData)
        {
            // Autofac's Resolve throws if no component is registered for ISyntheticNodeTest.
            // Whether each call gets a new object or a shared one depends on how that interface is
            // registered in the scope.
            var target = _globalScope.Resolve<ISyntheticNodeTest>();
            // The explicit cast throws InvalidCastException when the resolved object doesn't also
            // implement ISyntheticNodeTestMutable. target and mutable refer to the same object:
            // the mapping writes through this interface, while the method returns it typed as
            // ISyntheticNodeTest.
            var mutable = (ISyntheticNodeTestMutable)target;

            // Uses the Map(source, destination) overload, which maps into the given object instead
            // of letting AutoMapper construct the destination. Its return value is not kept.
            // Converter objects declared with ConvertUsing<T> are resolved from _globalScope while
            // this call runs.
            _mapper.Map(sourceData, mutable);

            // Returns the instance resolved above, so the caller gets the object the mapper wrote
            // into, not whatever Map returned.
            return target;
        }

        /// <summary>
        /// All mapping setup happens here and nothing is rebuilt later. The set of maps is fixed
        /// for the life of the instance, so supporting another type or enum means editing this
        /// constructor.
        /// </summary>
        public SyntheticNodeTestMapper(ILifetimeScope globalScope)
        {
            // The ConstructServicesUsing lambda below reads this field each time it runs rather
            // than keeping its own copy of the scope.
            _globalScope = globalScope;

            // MapperConfiguration runs this lambda inside its own constructor, so every map below
            // is registered before CreateMapper is called.
            _mapperConfig = new MapperConfiguration(cfg_ =>
                                                    {
                                                        // Each CreateMap from IDictionary<int, object> to an
                                                        // interface hands the whole conversion to the named
                                                        // converter type, so AutoMapper does no
                                                        // member-by-member mapping for these destinations.
                                                        // Adding another dictionary-backed type means adding
                                                        // a pair like this one and making its converter
                                                        // resolvable from _globalScope.
                                                        cfg_.CreateMap<IDictionary<int, object>, IDivisionGlobalVariableDataContract>()
                                                            .ConvertUsing<DivisionGlobalVariableDataContractConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederAlertGroupItem>()
                                                            .ConvertUsing<FeederAlertGroupItemConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederAssociatedApplicationVersion>()
                                                            .ConvertUsing<FeederAssociatedApplicationVersionConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederAssociatedRequestHeaderFlyweight>()
                                                            .ConvertUsing<FeederAssociatedRequestHeaderFlyweightConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederAuthentication>()
                                                            .ConvertUsing<FeederAuthenticationConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederBandwidthThrottleSettings>()
                                                            .ConvertUsing<FeederBandwidthThrottleSettingsConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederContentZoneDataContract>()
                                                            .ConvertUsing<FeederContentZoneDataContractConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederContentZoneRuleDataContract>()
                                                            .ConvertUsing<FeederContentZoneRuleDataContractConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederCustomTestDataElementFlyweight>()
                                                            .ConvertUsing<FeederCustomTestDataElementFlyweightConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederFileReference>()
                                                            .ConvertUsing<FeederFileReferenceConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederHostCollectionBlacklistDataContract>()
                                                            .ConvertUsing<FeederHostCollectionBlacklistDataContractConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederLabel>()
                                                            .ConvertUsing<FeederLabelConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederRouterHostContainerDataContract>()
                                                            .ConvertUsing<FeederRouterHostContainerDataContractConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederRouterHostDataContract>()
                                                            .ConvertUsing<FeederRouterHostDataContractConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederRouterHostPatternDataContract>()
                                                            .ConvertUsing<FeederRouterHostPatternDataContractConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFeederSyntheticMonitorSet>()
                                                            .ConvertUsing<FeederSyntheticMonitorSetConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IFileReferenceData>()
                                                            .ConvertUsing<FileReferenceDataConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IGlobalVariableDataContract>()
                                                            .ConvertUsing<GlobalVariableDataContractConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IIpRangeRouterHostIndexDataContract>()
                                                            .ConvertUsing<IpRangeRouterHostIndexDataContractConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IMiniHarEntry>()
                                                            .ConvertUsing<MiniHarEntryConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, IMiniHarLog>()
                                                            .ConvertUsing<MiniHarLogConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, ISyntheticAgentLicenseRequestData>()
                                                            .ConvertUsing<SyntheticAgentLicenseRequestDataConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, ISyntheticAgentLicenseResponseData>()
                                                            .ConvertUsing<SyntheticAgentLicenseResponseDataConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, ISyntheticNodeConfigurationApplicationTypeVersionsData>()
                                                            .ConvertUsing<SyntheticNodeConfigurationApplicationTypeVersionsDataConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, ISyntheticNodeConfigurationData>()
                                                            .ConvertUsing<SyntheticNodeConfigurationDataConverter>();
                                                        cfg_.CreateMap<IDictionary<int, object>, ISyntheticNodeTest>()
                                                            .ConvertUsing<SyntheticNodeTestConverter>();

                                                        // Enum.ToObject takes the boxed number and returns
                                                        // the enum value with the same underlying number,
                                                        // converting between integer widths. For example, a
                                                        // boxed long 3 becomes
                                                        // (AvailableAlertGroupItemFilterType)3 even if no
                                                        // member is declared with value 3, because
                                                        // Enum.ToObject does not check defined values. A
                                                        // boxed string makes it throw ArgumentException, and
                                                        // a null value throws ArgumentNullException if one
                                                        // reaches it.
                                                        cfg_.CreateMap<object, AvailableAlertGroupItemFilterType>()
                                                            .ConvertUsing(src_ => (AvailableAlertGroupItemFilterType)System.Enum.ToObject(typeof(AvailableAlertGroupItemFilterType), src_));
                                                        // No bit check happens either: a boxed 5 becomes the
                                                        // value with bits 1 and 4 set, whether or not
                                                        // declared members cover those bits.
                                                        cfg_.CreateMap<object, AvailableAlertGroupItemFlags>()
                                                            .ConvertUsing(src_ => (AvailableAlertGroupItemFlags)System.Enum.ToObject(typeof(AvailableAlertGroupItemFlags), src_));
                                                        cfg_.CreateMap<object, AvailableAlertSubtype>()
                                                            .ConvertUsing(src_ => (AvailableAlertSubtype)System.Enum.ToObject(typeof(AvailableAlertSubtype), src_));
                                                        cfg_.CreateMap<object, AvailableAlertTriggerLevel>()
                                                            .ConvertUsing(src_ => (AvailableAlertTriggerLevel)System.Enum.ToObject(typeof(AvailableAlertTriggerLevel), src_));
                                                        cfg_.CreateMap<object, AvailableAlertTriggerType>()
                                                            .ConvertUsing(src_ => (AvailableAlertTriggerType)System.Enum.ToObject(typeof(AvailableAlertTriggerType), src_));
                                                        cfg_.CreateMap<object, AvailableAlertType>()
                                                            .ConvertUsing(src_ => (AvailableAlertType)System.Enum.ToObject(typeof(AvailableAlertType), src_));
                                                        cfg_.CreateMap<object, AvailableApiPostFormatType>()
                                                            .ConvertUsing(src_ => (AvailableApiPostFormatType)System.Enum.ToObject(typeof(AvailableApiPostFormatType), src_));
                                                        // Enum.ToObject returns a boxed enum and the cast
                                                        // unboxes it, so each lambda yields the enum value
                                                        // itself for AutoMapper to assign.
                                                        cfg_.CreateMap<object, AvailableApiTransactionScriptType>()
                                                            .ConvertUsing(src_ => (AvailableApiTransactionScriptType)System.Enum.ToObject(typeof(AvailableApiTransactionScriptType), src_));
                                                        cfg_.CreateMap<object, AvailableApplicationBuildType>()
                                                            .ConvertUsing(src_ => (AvailableApplicationBuildType)System.Enum.ToObject(typeof(AvailableApplicationBuildType), src_));
                                                        cfg_.CreateMap<object, AvailableApplicationConfigurationType>()
                                                            .ConvertUsing(src_ => (AvailableApplicationConfigurationType)System.Enum.ToObject(typeof(AvailableApplicationConfigurationType), src_));
                                                        cfg_.CreateMap<object, AvailableApplicationType>()
                                                            .ConvertUsing(src_ => (AvailableApplicationType)System.Enum.ToObject(typeof(AvailableApplicationType), src_));
                                                        cfg_.CreateMap<object, AvailableApplicationVersionType>()
                                                            .ConvertUsing(src_ => (AvailableApplicationVersionType)System.Enum.ToObject(typeof(AvailableApplicationVersionType), src_));
                                                        cfg_.CreateMap<object, AvailableAuthenticationMethodType>()
                                                            .ConvertUsing(src_ => (AvailableAuthenticationMethodType)System.Enum.ToObject(typeof(AvailableAuthenticationMethodType), src_));
                                                        cfg_.CreateMap<object, AvailableContentZoneRuleFlags>()
                                                            .ConvertUsing(src_ => (AvailableContentZoneRuleFlags)System.Enum.ToObject(typeof(AvailableContentZoneRuleFlags), src_));
                                                        cfg_.CreateMap<object, AvailableContentZoneRuleType>()
                                                            .ConvertUsing(src_ => (AvailableContentZoneRuleType)System.Enum.ToObject(typeof(AvailableContentZoneRuleType), src_));
                                                        cfg_.CreateMap<object, AvailableCustomTestDataFlags>()
                                                            .ConvertUsing(src_ => (AvailableCustomTestDataFlags)System.Enum.ToObject(typeof(AvailableCustomTestDataFlags), src_));
                                                        cfg_.CreateMap<object, AvailableCustomTestDataSourceType>()
                                                            .ConvertUsing(src_ => (AvailableCustomTestDataSourceType)System.Enum.ToObject(typeof(AvailableCustomTestDataSourceType), src_));
                                                        cfg_.CreateMap<object, AvailableCustomTestDataType>()
                                                            .ConvertUsing(src_ => (AvailableCustomTestDataType)System.Enum.ToObject(typeof(AvailableCustomTestDataType), src_));
                                                        cfg_.CreateMap<object, AvailableDnsQueryType>()
                                                            .ConvertUsing(src_ => (AvailableDnsQueryType)System.Enum.ToObject(typeof(AvailableDnsQueryType), src_));
                                                        cfg_.CreateMap<object, AvailableDnsTraceType>()
                                                            .ConvertUsing(src_ => (AvailableDnsTraceType)System.Enum.ToObject(typeof(AvailableDnsTraceType), src_));
                                                        cfg_.CreateMap<object, AvailableFtpTestFlag>()
                                                            .ConvertUsing(src_ => (AvailableFtpTestFlag)System.Enum.ToObject(typeof(AvailableFtpTestFlag), src_));
                                                        cfg_.CreateMap<object, AvailableInsightModuleDataType>()
                                                            .ConvertUsing(src_ => (AvailableInsightModuleDataType)System.Enum.ToObject(typeof(AvailableInsightModuleDataType), src_));
                                                        cfg_.CreateMap<object, AvailableMonitorTypeFlags>()
                                                            .ConvertUsing(src_ => (AvailableMonitorTypeFlags)System.Enum.ToObject(typeof(AvailableMonitorTypeFlags), src_));
                                                        cfg_.CreateMap<object, AvailableNodeThresholdType>()
                                                            .ConvertUsing(src_ => (AvailableNodeThresholdType)System.Enum.ToObject(typeof(AvailableNodeThresholdType), src_));
                                                        cfg_.CreateMap<object, AvailableNotificationType>()
                                                            .ConvertUsing(src_ => (AvailableNotificationType)System.Enum.ToObject(typeof(AvailableNotificationType), src_));
                                                        cfg_.CreateMap<object, AvailableObjectType>()
                                                            .ConvertUsing(src_ => (AvailableObjectType)System.Enum.ToObject(typeof(AvailableObjectType), src_));
                                                        cfg_.CreateMap<object, AvailableOperatorType>()
                                                            .ConvertUsing(src_ => (AvailableOperatorType)System.Enum.ToObject(typeof(AvailableOperatorType), src_));
                                                        cfg_.CreateMap<object, AvailablePartitionTestReportMetricType>()
                                                            .ConvertUsing(src_ => (AvailablePartitionTestReportMetricType)System.Enum.ToObject(typeof(AvailablePartitionTestReportMetricType), src_));
                                                        cfg_.CreateMap<object, AvailablePartitionTestReportType>()
                                                            .ConvertUsing(src_ => (AvailablePartitionTestReportType)System.Enum.ToObject(typeof(AvailablePartitionTestReportType), src_));
                                                        cfg_.CreateMap<object, AvailableRegexFlag>()
                                                            .ConvertUsing(src_ => (AvailableRegexFlag)System.Enum.ToObject(typeof(AvailableRegexFlag), src_));
                                                        cfg_.CreateMap<object, AvailableReportPriority>()
                                                            .ConvertUsing(src_ => (AvailableReportPriority)System.Enum.ToObject(typeof(AvailableReportPriority), src_));
                                                        cfg_.CreateMap<object, AvailableRequestHeaderType>()
                                                            .ConvertUsing(src_ => (AvailableRequestHeaderType)System.Enum.ToObject(typeof(AvailableRequestHeaderType), src_));
                                                        cfg_.CreateMap<object, AvailableSchedulerStatusCode>()
                                                            .ConvertUsing(src_ => (AvailableSchedulerStatusCode)System.Enum.ToObject(typeof(AvailableSchedulerStatusCode), src_));
                                                        cfg_.CreateMap<object, AvailableSyntheticErrorTypeFlags>()
                                                            .ConvertUsing(src_ => (AvailableSyntheticErrorTypeFlags)System.Enum.ToObject(typeof(AvailableSyntheticErrorTypeFlags), src_));
                                                        cfg_.CreateMap<object, AvailableSyntheticLocationFlags>()
                                                            .ConvertUsing(src_ => (AvailableSyntheticLocationFlags)System.Enum.ToObject(typeof(AvailableSyntheticLocationFlags), src_));
                                                        cfg_.CreateMap<object, AvailableSyntheticMonitorSetFlags>()
                                                            .ConvertUsing(src_ => (AvailableSyntheticMonitorSetFlags)System.Enum.ToObject(typeof(AvailableSyntheticMonitorSetFlags), src_));
                                                        cfg_.CreateMap<object, AvailableSyntheticNetworkType>()
                                                            .ConvertUsing(src_ => (AvailableSyntheticNetworkType)System.Enum.ToObject(typeof(AvailableSyntheticNetworkType), src_));
                                                        cfg_.CreateMap<object, AvailableTestFlag>()
                                                            .ConvertUsing(src_ => (AvailableTestFlag)System.Enum.ToObject(typeof(AvailableTestFlag), src_));
                                                        cfg_.CreateMap<object, AvailableTestHttpMethod>()
                                                            .ConvertUsing(src_ => (AvailableTestHttpMethod)System.Enum.ToObject(typeof(AvailableTestHttpMethod), src_));
                                                        cfg_.CreateMap<object, AvailableTestType>()
                                                            .ConvertUsing(src_ => (AvailableTestType)System.Enum.ToObject(typeof(AvailableTestType), src_));
                                                        cfg_.CreateMap<object, AvailableTextFormatType>()
                                                            .ConvertUsing(src_ => (AvailableTextFormatType)System.Enum.ToObject(typeof(AvailableTextFormatType), src_));
                                                        cfg_.CreateMap<object, AvailableUserAgentType>()
                                                            .ConvertUsing(src_ => (AvailableUserAgentType)System.Enum.ToObject(typeof(AvailableUserAgentType), src_));
                                                        // Like every enum map above, this is a separate
                                                        // CreateMap<object, T> line. No generic enum rule is
                                                        // declared in this configuration, so an enum type
                                                        // with no line here gets none of these conversions
                                                        // from this mapper.
                                                        cfg_.CreateMap<object, MiniHarEntryFlags>()
                                                            .ConvertUsing(src_ => (MiniHarEntryFlags)System.Enum.ToObject(typeof(MiniHarEntryFlags), src_));

                                                        // Makes AutoMapper create each ConvertUsing<T>
                                                        // converter by resolving T from _globalScope instead
                                                        // of using its own activation. Every converter type
                                                        // must therefore be resolvable from that scope, and
                                                        // converters can take constructor dependencies from
                                                        // it. Resolution happens when a map runs, so a
                                                        // missing registration surfaces as an exception
                                                        // during Map in MapData, not while this constructor
                                                        // runs.
                                                        cfg_.ConstructServicesUsing(type_ => _globalScope.Resolve(type_));
                                                    });

            // Called after the configuration lambda has returned, so the mapper sees the full set
            // of maps together with the service constructor declared above.
            _mapper = _mapperConfig.CreateMapper();
        }
    }
}
