/*
 * Converts an int-keyed dictionary of boxed values into a node configuration entity, and holds the
 * AutoMapper setup that conversion relies on. The constructor builds one mapper configuration. It
 * registers a converter class for each supported data-contract interface, sourced from
 * IDictionary<int, object>, plus a direct conversion from a boxed value to each enumeration the
 * contracts carry. Converter instances come from the Autofac lifetime scope given to the
 * constructor. MapData uses the same scope to resolve the entity it fills. MapData checks its
 * input, resolves the entity, casts it to its mutable interface, and lets the mapper populate it.
 */
using System;
using System.Collections.Generic;
using Autofac;
using AutoMapper;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using JetBrains.Annotations;

namespace Mivoria.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    /// <summary>
    /// The mapper is built once in the constructor and never replaced, because both mapper
    /// properties are get-only. Each MapData call therefore costs only one container resolution
    /// plus the conversions themselves.
    /// </summary>
    [UsedImplicitly]
    public class SyntheticNodeConfigurationDataMapper
        : ISyntheticNodeConfigurationDataMapper
    {
        #region Dependent Services

        /// <summary>
        /// Used in two places: as the factory for every converter AutoMapper needs, and to resolve
        /// the entity in MapData. Components resolved from an Autofac scope are owned by that
        /// scope, so disposable ones live until the scope itself is disposed.
        /// </summary>
        protected ILifetimeScope Scope { get; }

        #endregion

        #region AutoMapper Configuration Data

        /// <summary>
        /// Building a mapper configuration is the expensive step, so it happens once per instance
        /// here rather than on every call. It is kept next to the mapper created from it.
        /// </summary>
        protected MapperConfiguration MapperConfig { get; }

        /// <summary>
        /// Every conversion in this class goes through this instance. It carries the service
        /// constructor registered in the configuration, so converters it needs are pulled from
        /// Scope.
        /// </summary>
        protected IMapper Mapper { get; }
        #endregion

        #region Constructor

        /// <summary>
        /// Expects a scope in which the entity interface, its mutable implementation, and every
        /// converter type named below can all be resolved. A missing registration is not caught
        /// here; it surfaces later, when that type is first needed.
        /// </summary>
        public SyntheticNodeConfigurationDataMapper(
            ILifetimeScope globalScope
        )
        {
            // Set before the configuration is built because the service-constructor lambda reads
            // Scope through this instance. It must already hold the container by the time any
            // converter is requested.
            Scope = globalScope;

            // The lambda runs while MapperConfiguration is constructed, and the maps are fixed
            // once it returns. A source/destination pair registered here can be mapped later; any
            // other pair fails with an AutoMapper mapping exception at the call, not here.
            MapperConfig = new MapperConfiguration(
                cfg_ =>
                {
                    // Each contract map passes the whole dictionary to a converter type instead of
                    // matching members by convention, since integer keys cannot be paired with
                    // property names. The converter is never created with new. AutoMapper asks the
                    // service constructor for it, so an unregistered converter fails on the first
                    // map of its contract, not at startup.
                    cfg_.CreateMap<IDictionary<int, object>, IDivisionGlobalVariableDataContract>().ConvertUsing<DivisionGlobalVariableDataContractConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederAlertGroupItem>().ConvertUsing<FeederAlertGroupItemConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederAssociatedApplicationVersion>().ConvertUsing<FeederAssociatedApplicationVersionConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederAssociatedRequestHeaderFlyweight>().ConvertUsing<FeederAssociatedRequestHeaderFlyweightConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederAuthentication>().ConvertUsing<FeederAuthenticationConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederBandwidthThrottleSettings>().ConvertUsing<FeederBandwidthThrottleSettingsConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederContentZoneDataContract>().ConvertUsing<FeederContentZoneDataContractConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederContentZoneRuleDataContract>().ConvertUsing<FeederContentZoneRuleDataContractConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederCustomTestDataElementFlyweight>().ConvertUsing<FeederCustomTestDataElementFlyweightConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederFileReference>().ConvertUsing<FeederFileReferenceConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederHostCollectionBlacklistDataContract>().ConvertUsing<FeederHostCollectionBlacklistDataContractConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederRouterHostContainerDataContract>().ConvertUsing<FeederRouterHostContainerDataContractConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederRouterHostDataContract>().ConvertUsing<FeederRouterHostDataContractConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederRouterHostPatternDataContract>().ConvertUsing<FeederRouterHostPatternDataContractConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFeederSyntheticMonitorSet>().ConvertUsing<FeederSyntheticMonitorSetConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IFileReferenceData>().ConvertUsing<FileReferenceDataConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IGlobalVariableDataContract>().ConvertUsing<GlobalVariableDataContractConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IIpRangeRouterHostIndexDataContract>().ConvertUsing<IpRangeRouterHostIndexDataContractConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IMiniHarEntry>().ConvertUsing<MiniHarEntryConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, IMiniHarLog>().ConvertUsing<MiniHarLogConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, ISyntheticAgentLicenseRequestData>().ConvertUsing<SyntheticAgentLicenseRequestDataConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, ISyntheticAgentLicenseResponseData>().ConvertUsing<SyntheticAgentLicenseResponseDataConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, ISyntheticNodeConfigurationApplicationTypeVersionsData>().ConvertUsing<SyntheticNodeConfigurationApplicationTypeVersionsDataConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, ISyntheticNodeConfigurationData>().ConvertUsing<SyntheticNodeConfigurationDataConverter>();
                    cfg_.CreateMap<IDictionary<int, object>, ISyntheticNodeTest>().ConvertUsing<SyntheticNodeTestConverter>();
                    // Enum.ToObject accepts any boxed integral type, such as byte, int or long,
                    // and converts it to the enum's underlying type. A plain unboxing cast would
                    // throw InvalidCastException unless the boxed type matched exactly. For
                    // example, a boxed long 2 becomes the member whose value is 2. Undefined
                    // values are not rejected: a boxed 99 yields an enum holding 99. A string or
                    // other non-integral value makes Enum.ToObject throw ArgumentException.
                    cfg_.CreateMap<object, AvailableAlertGroupItemFilterType>().ConvertUsing(src_ => (AvailableAlertGroupItemFilterType) Enum.ToObject(typeof(AvailableAlertGroupItemFilterType), src_));
                    cfg_.CreateMap<object, AvailableAlertGroupItemFlags>().ConvertUsing(src_ => (AvailableAlertGroupItemFlags) Enum.ToObject(typeof(AvailableAlertGroupItemFlags), src_));
                    cfg_.CreateMap<object, AvailableAlertSubtype>().ConvertUsing(src_ => (AvailableAlertSubtype) Enum.ToObject(typeof(AvailableAlertSubtype), src_));
                    cfg_.CreateMap<object, AvailableAlertTriggerLevel>().ConvertUsing(src_ => (AvailableAlertTriggerLevel) Enum.ToObject(typeof(AvailableAlertTriggerLevel), src_));
                    cfg_.CreateMap<object, AvailableAlertTriggerType>().ConvertUsing(src_ => (AvailableAlertTriggerType) Enum.ToObject(typeof(AvailableAlertTriggerType), src_));
                    cfg_.CreateMap<object, AvailableAlertType>().ConvertUsing(src_ => (AvailableAlertType) Enum.ToObject(typeof(AvailableAlertType), src_));
                    cfg_.CreateMap<object, AvailableApiPostFormatType>().ConvertUsing(src_ => (AvailableApiPostFormatType) Enum.ToObject(typeof(AvailableApiPostFormatType), src_));
                    cfg_.CreateMap<object, AvailableApiTransactionScriptType>().ConvertUsing(src_ => (AvailableApiTransactionScriptType) Enum.ToObject(typeof(AvailableApiTransactionScriptType), src_));
                    cfg_.CreateMap<object, AvailableApplicationBuildType>().ConvertUsing(src_ => (AvailableApplicationBuildType) Enum.ToObject(typeof(AvailableApplicationBuildType), src_));
                    cfg_.CreateMap<object, AvailableApplicationConfigurationType>().ConvertUsing(src_ => (AvailableApplicationConfigurationType) Enum.ToObject(typeof(AvailableApplicationConfigurationType), src_));
                    cfg_.CreateMap<object, AvailableApplicationType>().ConvertUsing(src_ => (AvailableApplicationType) Enum.ToObject(typeof(AvailableApplicationType), src_));
                    cfg_.CreateMap<object, AvailableApplicationVersionType>().ConvertUsing(src_ => (AvailableApplicationVersionType) Enum.ToObject(typeof(AvailableApplicationVersionType), src_));
                    cfg_.CreateMap<object, AvailableAuthenticationMethodType>().ConvertUsing(src_ => (AvailableAuthenticationMethodType) Enum.ToObject(typeof(AvailableAuthenticationMethodType), src_));
                    cfg_.CreateMap<object, AvailableContentZoneRuleFlags>().ConvertUsing(src_ => (AvailableContentZoneRuleFlags) Enum.ToObject(typeof(AvailableContentZoneRuleFlags), src_));
                    cfg_.CreateMap<object, AvailableContentZoneRuleType>().ConvertUsing(src_ => (AvailableContentZoneRuleType) Enum.ToObject(typeof(AvailableContentZoneRuleType), src_));
                    cfg_.CreateMap<object, AvailableCustomTestDataFlags>().ConvertUsing(src_ => (AvailableCustomTestDataFlags) Enum.ToObject(typeof(AvailableCustomTestDataFlags), src_));
                    cfg_.CreateMap<object, AvailableCustomTestDataSourceType>().ConvertUsing(src_ => (AvailableCustomTestDataSourceType) Enum.ToObject(typeof(AvailableCustomTestDataSourceType), src_));
                    cfg_.CreateMap<object, AvailableCustomTestDataType>().ConvertUsing(src_ => (AvailableCustomTestDataType) Enum.ToObject(typeof(AvailableCustomTestDataType), src_));
                    cfg_.CreateMap<object, AvailableDnsQueryType>().ConvertUsing(src_ => (AvailableDnsQueryType) Enum.ToObject(typeof(AvailableDnsQueryType), src_));
                    cfg_.CreateMap<object, AvailableDnsTraceType>().ConvertUsing(src_ => (AvailableDnsTraceType) Enum.ToObject(typeof(AvailableDnsTraceType), src_));
                    cfg_.CreateMap<object, AvailableFtpTestFlag>().ConvertUsing(src_ => (AvailableFtpTestFlag) Enum.ToObject(typeof(AvailableFtpTestFlag), src_));
                    cfg_.CreateMap<object, AvailableInsightModuleDataType>().ConvertUsing(src_ => (AvailableInsightModuleDataType) Enum.ToObject(typeof(AvailableInsightModuleDataType), src_));
                    cfg_.CreateMap<object, AvailableMonitorTypeFlags>().ConvertUsing(src_ => (AvailableMonitorTypeFlags) Enum.ToObject(typeof(AvailableMonitorTypeFlags), src_));
                    cfg_.CreateMap<object, AvailableNodeThresholdType>().ConvertUsing(src_ => (AvailableNodeThresholdType) Enum.ToObject(typeof(AvailableNodeThresholdType), src_));
                    cfg_.CreateMap<object, AvailableNotificationType>().ConvertUsing(src_ => (AvailableNotificationType) Enum.ToObject(typeof(AvailableNotificationType), src_));
                    cfg_.CreateMap<object, AvailableObjectType>().ConvertUsing(src_ => (AvailableObjectType) Enum.ToObject(typeof(AvailableObjectType), src_));
                    cfg_.CreateMap<object, AvailableOperatorType>().ConvertUsing(src_ => (AvailableOperatorType) Enum.ToObject(typeof(AvailableOperatorType), src_));
                    cfg_.CreateMap<object, AvailablePartitionTestReportMetricType>().ConvertUsing(src_ => (AvailablePartitionTestReportMetricType) Enum.ToObject(typeof(AvailablePartitionTestReportMetricType), src_));
                    cfg_.CreateMap<object, AvailablePartitionTestReportType>().ConvertUsing(src_ => (AvailablePartitionTestReportType) Enum.ToObject(typeof(AvailablePartitionTestReportType), src_));
                    cfg_.CreateMap<object, AvailableRegexFlag>().ConvertUsing(src_ => (AvailableRegexFlag) Enum.ToObject(typeof(AvailableRegexFlag), src_));
                    cfg_.CreateMap<object, AvailableReportPriority>().ConvertUsing(src_ => (AvailableReportPriority) Enum.ToObject(typeof(AvailableReportPriority), src_));
                    cfg_.CreateMap<object, AvailableRequestHeaderType>().ConvertUsing(src_ => (AvailableRequestHeaderType) Enum.ToObject(typeof(AvailableRequestHeaderType), src_));
                    cfg_.CreateMap<object, AvailableSchedulerStatusCode>().ConvertUsing(src_ => (AvailableSchedulerStatusCode) Enum.ToObject(typeof(AvailableSchedulerStatusCode), src_));
                    cfg_.CreateMap<object, AvailableSyntheticErrorTypeFlags>().ConvertUsing(src_ => (AvailableSyntheticErrorTypeFlags) Enum.ToObject(typeof(AvailableSyntheticErrorTypeFlags), src_));
                    cfg_.CreateMap<object, AvailableSyntheticLocationFlags>().ConvertUsing(src_ => (AvailableSyntheticLocationFlags) Enum.ToObject(typeof(AvailableSyntheticLocationFlags), src_));
                    cfg_.CreateMap<object, AvailableSyntheticMonitorSetFlags>().ConvertUsing(src_ => (AvailableSyntheticMonitorSetFlags) Enum.ToObject(typeof(AvailableSyntheticMonitorSetFlags), src_));
                    cfg_.CreateMap<object, AvailableSyntheticNetworkType>().ConvertUsing(src_ => (AvailableSyntheticNetworkType) Enum.ToObject(typeof(AvailableSyntheticNetworkType), src_));
                    cfg_.CreateMap<object, AvailableTestFlag>().ConvertUsing(src_ => (AvailableTestFlag) Enum.ToObject(typeof(AvailableTestFlag), src_));
                    cfg_.CreateMap<object, AvailableTestHttpMethod>().ConvertUsing(src_ => (AvailableTestHttpMethod) Enum.ToObject(typeof(AvailableTestHttpMethod), src_));
                    cfg_.CreateMap<object, AvailableTestType>().ConvertUsing(src_ => (AvailableTestType) Enum.ToObject(typeof(AvailableTestType), src_));
                    cfg_.CreateMap<object, AvailableTextFormatType>().ConvertUsing(src_ => (AvailableTextFormatType) Enum.ToObject(typeof(AvailableTextFormatType), src_));
                    cfg_.CreateMap<object, AvailableUserAgentType>().ConvertUsing(src_ => (AvailableUserAgentType) Enum.ToObject(typeof(AvailableUserAgentType), src_));
                    // Flags enums use the same conversion. A boxed 3 becomes the value 3, which
                    // reads as whichever members hold bits 1 and 2, with no check that those bits
                    // are defined.
                    cfg_.CreateMap<object, MiniHarEntryFlags>().ConvertUsing(src_ => (MiniHarEntryFlags) Enum.ToObject(typeof(MiniHarEntryFlags), src_));

                    // AutoMapper calls this with the Type of each converter it needs.
                    // Scope.Resolve(Type) returns the container's instance, so a converter can
                    // take its own dependencies through its constructor. Its lifetime follows its
                    // registration. An unregistered type makes Autofac throw a
                    // ComponentNotRegisteredException during mapping.
                    cfg_.ConstructServicesUsing(type_ => Scope.Resolve(type_));
                }
            );

            // Created only after every map has been registered; the mapper reads the finished
            // configuration and its service constructor.
            Mapper = MapperConfig.CreateMapper();
        }
        #endregion

        /// <summary>
        /// Whether each call gets a fresh entity depends on how ISyntheticNodeConfigurationData is
        /// registered in the scope. If it is shared, a later call writes into the same object that
        /// an earlier caller still holds. The cast to the mutable interface throws
        /// InvalidCastException if the resolved implementation does not also implement
        /// ISyntheticNodeConfigurationDataMutable. The value Mapper.Map returns is discarded, so
        /// only what the converter writes into the passed instance reaches the caller.
        /// </summary>
        public ISyntheticNodeConfigurationData MapData(IReadOnlyDictionary<int, object> entityDictionary)
        {
            // Checked before anything is resolved, so a null input leaves the container untouched
            // and throws ArgumentNullException.
            if (entityDictionary == null) throw new ArgumentNullException(nameof(entityDictionary));
            // An empty dictionary is rejected with ArgumentOutOfRangeException rather than
            // producing an entity with nothing mapped into it. Any dictionary with at least one
            // entry, whatever its keys, goes on to the mapper.
            if (entityDictionary.Count == 0) throw new ArgumentOutOfRangeException(nameof(entityDictionary));

            // Create new instance using service-locator pattern.
            var entityInstance = Scope.Resolve<ISyntheticNodeConfigurationData>();

            // Then, coerce instance to allow mutation.  DO NOT ATTEMPT THIS IN BUSINESS LOGIC! USE ONLY FOR ALTERNATIVE TRANSPORT MEDIUMS!
            var mutableInstance = (ISyntheticNodeConfigurationDataMutable) entityInstance;

            // Next, use AutoMapper to convert and copy the data across to the entity instance.
            // IMPORTANT: AutoMapper assumes the Key for this use-case to be Int32.
            // IMPORTANT: WE CAN MAP IN THIS DIRECTION, BUT NOT THE OPPOSITE DIRECTION.  THAT'S BECAUSE WE HAVE A CHICKEN-WITHOUT-EGG PROBLEM IN MAP-BACK DIRECTION WITH OUR IDICTIONARY-BASED USE-CASE.
            Mapper.Map(entityDictionary, mutableInstance);

            // Finally, return the fully-initialized implementer instance, with data populated, back to the caller.
            return entityInstance;
        }

        public IReadOnlyDictionary<int, object> MapData(ISyntheticNodeConfigurationData entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));

            throw new NotImplementedException("INTERNAL INTEGRITY ERROR! This method is intentionally not implemented at this time and depends upon bi-directional AutoMapper converters to be generated for the MessagePack-based serializer. See Robin Vale for further guidance.");
        }
    }
}
