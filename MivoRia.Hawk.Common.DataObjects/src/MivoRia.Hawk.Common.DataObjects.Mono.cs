/*
 * Gives the Hawk database a LINQ to SQL context. Each entity gets a property: most return an
 * unfiltered table wrapper, while Division and Product return a query that drops status-7 rows
 * when the type implements IStatusType. Each stored procedure method passes its own MethodBase and
 * argument values to Execute or ExecuteNonQuery. Those helpers hand them to the inherited
 * ExecuteMethodCall, so the [Function] and [Parameter] attributes on the calling method decide
 * what runs. Failures are logged through the shared static DefaultLogger and returned as null or
 * -1. Explicit interface members forward to the inherited context, so every interface view shares
 * one connection and one change tracker.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// One BaseDataContext instance backs three interfaces. IDataContext and IHawkDataContextTables
    /// both reach the same inherited GetTable, so an entity added through one view is sent by
    /// SubmitChanges called through another. CLSCompliant(false) tells the compiler not to check
    /// this type against the Common Language Specification rules, so members that break those rules
    /// raise no warnings here.
    /// </summary>
    [CLSCompliant(false)]
    public class HawkDataContext : BaseDataContext, IHawkDataContext, IDataContext, IHawkDataContextTables
    {
        /// <summary>
        /// All four constructors only forward their arguments to BaseDataContext and add no setup
        /// of their own. Logging therefore never depends on constructor arguments; it comes from
        /// the static DefaultLogger whenever the Logger override is read.
        /// </summary>
        public HawkDataContext(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Takes an already built connection instead of a connection string. A context can then
        /// join a connection that other ADO.NET code uses, and through IDataContext.Transaction,
        /// that code's transaction as well.
        /// </summary>
        public HawkDataContext(System.Data.IDbConnection connection)
            : base(connection)
        {
        }

        /// <summary>
        /// The MappingSource overloads let the caller supply the mapping metadata, such as an
        /// AttributeMappingSource or an XmlMappingSource built once and reused, instead of whatever
        /// the base class picks by default.
        /// </summary>
        public HawkDataContext(string connectionString, MappingSource mappingSource)
            : base(connectionString, mappingSource)
        {
        }

        /// <summary>
        /// Combines both choices: an existing connection plus caller-supplied mapping metadata,
        /// both passed to the base constructor unchanged.
        /// </summary>
        public HawkDataContext(System.Data.IDbConnection connection, MappingSource mappingSource)
            : base(connection, mappingSource)
        {
        }

        /// <summary>
        /// This logger is static, so all HawkDataContext instances share it. It may be null;
        /// Execute and ExecuteNonQuery check it before logging.
        /// </summary>
        public static ILogger DefaultLogger { get; set; }

        /// <summary>
        /// The base class gets the shared static logger, so setting DefaultLogger affects every
        /// existing and future context.
        /// </summary>
        protected override ILogger Logger
        {
            get { return DefaultLogger; }
        }
        #region Table<T> declarations

        /// <summary>
        /// Each table property returns a wrapper from the base class's GetWrapper, with no
        /// filtering. Only Division and Product are filtered.
        /// </summary>
        public ITableWrapper<AgentMonitorError> AgentMonitorError
        {
            // Each read of a table property calls GetWrapper again. Whether a wrapper is reused
            // between reads is left to the base class, so callers that need one wrapper for
            // several steps can keep it in a local variable.
            get { return GetWrapper<AgentMonitorError>(); }
        }

        public ITableWrapper<IpAddressLocation> IpAddressLocation
        {
            get { return GetWrapper<IpAddressLocation>(); }
        }

        public ITableWrapper<AlertGroup> AlertGroup
        {
            get { return GetWrapper<AlertGroup>(); }
        }

        public ITableWrapper<AlertGroupItem> AlertGroupItem
        {
            get { return GetWrapper<AlertGroupItem>(); }
        }

        public ITableWrapper<AlertGroupItemFilter> AlertGroupItemFilter
        {
            get { return GetWrapper<AlertGroupItemFilter>(); }
        }

        public ITableWrapper<AlertGroupItemNotification> AlertGroupItemNotification
        {
            get { return GetWrapper<AlertGroupItemNotification>(); }
        }


        public ITableWrapper<AlertInstructions> AlertInstructions
        {
            get { return GetWrapper<AlertInstructions>(); }
        }

        public ITableWrapper<AlertMessageType> AlertMessageType
        {
            get { return GetWrapper<AlertMessageType>(); }
        }

        public ITableWrapper<AlertSubtype> AlertSubtype
        {
            get { return GetWrapper<AlertSubtype>(); }
        }

        public ITableWrapper<AlertTemplate> AlertTemplate
        {
            get { return GetWrapper<AlertTemplate>(); }
        }

        public ITableWrapper<AlertTemplateMessage> AlertTemplateMessage
        {
            get { return GetWrapper<AlertTemplateMessage>(); }
        }

        public ITableWrapper<AlertTriggerLevel> AlertTriggerLevel
        {
            get { return GetWrapper<AlertTriggerLevel>(); }
        }

        public ITableWrapper<AlertTriggerType> AlertTriggerType
        {
            get { return GetWrapper<AlertTriggerType>(); }
        }

        public ITableWrapper<AlertType> AlertType
        {
            get { return GetWrapper<AlertType>(); }
        }

        public ITableWrapper<ApdexFrustrationRatio> ApdexFrustrationRatio
        {
            get { return GetWrapper<ApdexFrustrationRatio>(); }
        }

        public ITableWrapper<ApdexThreshold> ApdexThreshold
        {
            get { return GetWrapper<ApdexThreshold>(); }
        }

        public ITableWrapper<ApplicationCheck> ApplicationCheck
        {
            get { return GetWrapper<ApplicationCheck>(); }
        }

        public ITableWrapper<ApplicationMachine> ApplicationMachine
        {
            get { return GetWrapper<ApplicationMachine>(); }
        }

        public ITableWrapper<ApplicationParameter> ApplicationParameter
        {
            get { return GetWrapper<ApplicationParameter>(); }
        }

        public ITableWrapper<ApplicationType> ApplicationType
        {
            get { return GetWrapper<ApplicationType>(); }
        }

        public ITableWrapper<ApplicationVersion> ApplicationVersion
        {
            get { return GetWrapper<ApplicationVersion>(); }
        }


        public ITableWrapper<AsnGlobal> AsnGlobal
        {
            get { return GetWrapper<AsnGlobal>(); }
        }

        public ITableWrapper<AssociatedAdvancedSettings> AssociatedAdvancedSettings
        {
            get { return GetWrapper<AssociatedAdvancedSettings>(); }
        }

        public ITableWrapper<AssociatedAlertGroup> AssociatedAlertGroup
        {
            get { return GetWrapper<AssociatedAlertGroup>(); }
        }

        public ITableWrapper<AssociatedApplicationParameter> AssociatedApplicationParameter
        {
            get { return GetWrapper<AssociatedApplicationParameter>(); }
        }

        public ITableWrapper<AssociatedApplicationVersion> AssociatedApplicationVersion
        {
            get { return GetWrapper<AssociatedApplicationVersion>(); }
        }

        public ITableWrapper<AssociatedAuthentication> AssociatedAuthentication
        {
            get { return GetWrapper<AssociatedAuthentication>(); }
        }

        public ITableWrapper<AssociatedBenchmarkIndex> AssociatedBenchmarkIndex
        {
            get { return GetWrapper<AssociatedBenchmarkIndex>(); }
        }

        public ITableWrapper<AssociatedCertificateData> AssociatedCertificateData
        {
            get { return GetWrapper<AssociatedCertificateData>(); }
        }

        public ITableWrapper<AssociatedGlimpseSiteAjaxDomain> AssociatedGlimpseSiteAjaxDomain
        {
            get { return GetWrapper<AssociatedGlimpseSiteAjaxDomain>(); }
        }

        public ITableWrapper<AssociatedGlimpseSiteBenchmark> AssociatedGlimpseSiteBenchmark
        {
            get { return GetWrapper<AssociatedGlimpseSiteBenchmark>(); }
        }

        public ITableWrapper<AssociatedGlimpseSiteBenchmarkItem> AssociatedGlimpseSiteBenchmarkItem
        {
            get { return GetWrapper<AssociatedGlimpseSiteBenchmarkItem>(); }
        }

        public ITableWrapper<AssociatedAppPrivateBenchmark> AssociatedAppPrivateBenchmark
        {
            get { return GetWrapper<AssociatedAppPrivateBenchmark>(); }
        }

        public ITableWrapper<AssociatedBenchmarkLocation> AssociatedBenchmarkLocation
        {
            get { return GetWrapper<AssociatedBenchmarkLocation>(); }
        }

        /// <summary>
        /// The property name carries a GlimpseSite prefix that the entity type does not.
        /// </summary>
        public ITableWrapper<AssociatedEndpointScheduledTargeting> AssociatedGlimpseSiteEndpointScheduledTargeting
        {
            get { return GetWrapper<AssociatedEndpointScheduledTargeting>(); }
        }

        public ITableWrapper<AssociatedModel> AssociatedModel
        {
            get { return GetWrapper<AssociatedModel>(); }
        }

        /// <summary>
        /// Sits among the Associated tables but keeps its own name as it stands. Like its
        /// neighbours, it goes through GetWrapper with no status filter.
        /// </summary>
        public ITableWrapper<RegexAssociation> RegexAssociation
        {
            get { return GetWrapper<RegexAssociation>(); }
        }

        public ITableWrapper<AssociatedRequestHeader> AssociatedRequestHeader
        {
            get { return GetWrapper<AssociatedRequestHeader>(); }
        }

        public ITableWrapper<AssociatedSlo> AssociatedSlo
        {
            get { return GetWrapper<AssociatedSlo>(); }
        }

        public ITableWrapper<AssociatedSyntheticLocation> AssociatedSyntheticLocation
        {
            get { return GetWrapper<AssociatedSyntheticLocation>(); }
        }

        public ITableWrapper<AssociatedSyntheticLocationGroup> AssociatedSyntheticLocationGroup
        {
            get { return GetWrapper<AssociatedSyntheticLocationGroup>(); }
        }

        public ITableWrapper<Authentication> Authentication
        {
            get { return GetWrapper<Authentication>(); }
        }

        public ITableWrapper<AuthenticationMethodType> AuthenticationMethodType
        {
            get { return GetWrapper<AuthenticationMethodType>(); }
        }

        public ITableWrapper<BandwidthThrottleSettings> BandwidthThrottleSettings
        {
            get { return GetWrapper<BandwidthThrottleSettings>(); }
        }

        public ITableWrapper<BenchmarkIndex> BenchmarkIndex
        {
            get { return GetWrapper<BenchmarkIndex>(); }
        }

        public ITableWrapper<BgpPeer> BgpPeer
        {
            get { return GetWrapper<BgpPeer>(); }
        }

        public ITableWrapper<BgpPeerCollector> BgpPeerCollector
        {
            get { return GetWrapper<BgpPeerCollector>(); }
        }

        public ITableWrapper<BgpPeerRegistry> BgpPeerRegistry
        {
            get { return GetWrapper<BgpPeerRegistry>(); }
        }

        public ITableWrapper<BrowserType> BrowserType
        {
            get { return GetWrapper<BrowserType>(); }
        }

        public ITableWrapper<CaptureServerSyntheticPopulation> CaptureServerSyntheticPopulation
        {
            get { return GetWrapper<CaptureServerSyntheticPopulation>(); }
        }

        public ITableWrapper<Category> Category
        {
            get { return GetWrapper<Category>(); }
        }

        public ITableWrapper<CertificateData> CertificateData
        {
            get { return GetWrapper<CertificateData>(); }
        }

        public ITableWrapper<ChangeLog> ChangeLog
        {
            // Change history can be read here as raw rows. GetHawkChangeLogs reads it instead
            // through the GetChangeLogs_Hawk procedure and returns ChangeLogRecord objects, not
            // ChangeLog entities.
            get { return GetWrapper<ChangeLog>(); }
        }

        public ITableWrapper<ChangeType> ChangeType
        {
            get { return GetWrapper<ChangeType>(); }
        }

        public ITableWrapper<Client> Client
        {
            get { return GetWrapper<Client>(); }
        }

        public ITableWrapper<ClientAgreement> ClientAgreement
        {
            get { return GetWrapper<ClientAgreement>(); }
        }

        public ITableWrapper<ConnectionType> ConnectionType
        {
            get { return GetWrapper<ConnectionType>(); }
        }

        public ITableWrapper<Contact> Contact
        {
            get { return GetWrapper<Contact>(); }
        }

        public ITableWrapper<ContactGroup> ContactGroup
        {
            get { return GetWrapper<ContactGroup>(); }
        }

        public ITableWrapper<ContactTestExpirationStatus> ContactTestExpirationStatus
        {
            get { return GetWrapper<ContactTestExpirationStatus>(); }
        }

        public ITableWrapper<ContactGroupItem> ContactGroupItem
        {
            get { return GetWrapper<ContactGroupItem>(); }
        }

        public ITableWrapper<ContactInvitationStatus> ContactInvitationStatus
        {
            get { return GetWrapper<ContactInvitationStatus>(); }
        }

        public ITableWrapper<ContentZone> ContentZone
        {
            get { return GetWrapper<ContentZone>(); }
        }

        public ITableWrapper<ContentZoneRule> ContentZoneRule
        {
            get { return GetWrapper<ContentZoneRule>(); }
        }

        public ITableWrapper<Country> Country
        {
            get { return GetWrapper<Country>(); }
        }

        public ITableWrapper<CountryState> CountryState
        {
            get { return GetWrapper<CountryState>(); }
        }

        public ITableWrapper<CountryStateCity> CountryStateCity
        {
            get { return GetWrapper<CountryStateCity>(); }
        }

        public ITableWrapper<CustomInternalEvent> CustomInternalEvent
        {
            get { return GetWrapper<CustomInternalEvent>(); }
        }

        public ITableWrapper<CustomInternalEventMetric> CustomInternalEventMetric
        {
            get { return GetWrapper<CustomInternalEventMetric>(); }
        }

        public ITableWrapper<CustomInternalMetricType> CustomInternalMetricType
        {
            get { return GetWrapper<CustomInternalMetricType>(); }
        }

        public ITableWrapper<CustomInternalReport> CustomInternalReport
        {
            get { return GetWrapper<CustomInternalReport>(); }
        }

        public ITableWrapper<CustomInternalReportEvent> CustomInternalReportEvent
        {
            get { return GetWrapper<CustomInternalReportEvent>(); }
        }

        public ITableWrapper<CustomInternalReportInstance> CustomInternalReportInstance
        {
            get { return GetWrapper<CustomInternalReportInstance>(); }
        }

        public ITableWrapper<CustomInternalSegment> CustomInternalSegment
        {
            get { return GetWrapper<CustomInternalSegment>(); }
        }

         public ITableWrapper<CustomInternalSegmentItem> CustomInternalSegmentItem
        {
            get { return GetWrapper<CustomInternalSegmentItem>(); }
        }

        public ITableWrapper<ApiPushTemplate> ApiPushTemplate
        {
            get { return GetWrapper<ApiPushTemplate>(); }
        }
        public ITableWrapper<CustomReportDivisionHost> CustomReportDivisionHost
        {
            get { return GetWrapper<CustomReportDivisionHost>(); }
        }

        public ITableWrapper<CustomReportRequest> CustomReportRequest
        {
            get { return GetWrapper<CustomReportRequest>(); }
        }

        public ITableWrapper<CustomReportRequestMetric> CustomReportRequestMetric
        {
            get { return GetWrapper<CustomReportRequestMetric>(); }
        }

        public ITableWrapper<CustomTestDataElement> CustomTestDataElement
        {
            get { return GetWrapper<CustomTestDataElement>(); }
        }

        public ITableWrapper<CustomTestDataElementAssociation> CustomTestDataElementAssociation
        {
            get { return GetWrapper<CustomTestDataElementAssociation>(); }
        }

        public ITableWrapper<DataView> DataView
        {
            get { return GetWrapper<DataView>(); }
        }

        public ITableWrapper<DataViewAssociation> DataViewAssociation
        {
            get { return GetWrapper<DataViewAssociation>(); }
        }

        public ITableWrapper<DataViewDimension> DataViewDimension
        {
            get { return GetWrapper<DataViewDimension>(); }
        }

        public ITableWrapper<DataViewMetric> DataViewMetric
        {
            get { return GetWrapper<DataViewMetric>(); }
        }

        /// <summary>
        /// Typed as IQueryable rather than ITableWrapper, so callers can filter and project here
        /// but get no insert or delete members. Writes to Division go through GetTable on
        /// IDataContext or IHawkDataContextTables, which return the raw table. Each read builds a
        /// fresh deferred query, and no SQL runs until it is enumerated. Whether the status-7 rows
        /// are dropped depends on Division implementing IStatusType, which GetFilteredQueryable
        /// checks.
        /// </summary>
        public IQueryable<Division> Division
        {
            get { return GetFilteredQueryable<Division>(); }
        }


        /// <summary>
        /// A plain wrapper with no status filter. A query here can return hosts for divisions that
        /// the filtered Division property would leave out, so joining against that property can
        /// drop rows this property alone returns.
        /// </summary>
        public ITableWrapper<DivisionHost> DivisionHost
        {
            get { return GetWrapper<DivisionHost>(); }
        }

        public ITableWrapper<DomainGlobal> DomainGlobal
        {
            get { return GetWrapper<DomainGlobal>(); }
        }

        public ITableWrapper<EmulatedPlusUserAgentType> EmulatedPlusUserAgentType
        {
            get { return GetWrapper<EmulatedPlusUserAgentType>(); }
        }

        public ITableWrapper<EndpointInstantTest> EndpointInstantTest
        {
            get { return GetWrapper<EndpointInstantTest>(); }
        }

        public ITableWrapper<EndpointInstantTestItem> EndpointInstantTestItem
        {
            get { return GetWrapper<EndpointInstantTestItem>(); }
        }

        public ITableWrapper<FileReference> FileReference
        {
            get { return GetWrapper<FileReference>(); }
        }

        public ITableWrapper<GeographyCity> GeographyCity
        {
            get { return GetWrapper<GeographyCity>(); }
        }

        public ITableWrapper<GeographyIpRange> GeographyIpRange
        {
            get { return GetWrapper<GeographyIpRange>(); }
        }

        public ITableWrapper<GeographyIpAddressOverride> GeographyIpAddressOverride
        {
            get { return GetWrapper<GeographyIpAddressOverride>(); }
        }

        public ITableWrapper<GlimpseEvent> GlimpseEvent
        {
            get { return GetWrapper<GlimpseEvent>(); }
        }

        public ITableWrapper<GlimpseSite> GlimpseSite
        {
            get { return GetWrapper<GlimpseSite>(); }
        }


        public ITableWrapper<GlimpseSiteBlacklistEntry> GlimpseSiteBlacklistEntry
        {
            get { return GetWrapper<GlimpseSiteBlacklistEntry>(); }
        }

        public ITableWrapper<GlimpseSitePackage> GlimpseSitePackage
        {
            get { return GetWrapper<GlimpseSitePackage>(); }
        }

        public ITableWrapper<GlimpseSitePageGroup> GlimpseSitePageGroup
        {
            get { return GetWrapper<GlimpseSitePageGroup>(); }
        }
        public ITableWrapper<GlimpseSiteVariation> GlimpseSiteVariation
        {
            get { return GetWrapper<GlimpseSiteVariation>(); }
        }
        public ITableWrapper<GlimpseSonarDefaultApp> GlimpseSonarDefaultApp
        {
            get { return GetWrapper<GlimpseSonarDefaultApp>(); }
        }

        public ITableWrapper<GlimpseSonarEntity> GlimpseSonarEntity
        {
            get { return GetWrapper<GlimpseSonarEntity>(); }
        }

        public ITableWrapper<GlimpseSonarGroup> GlimpseSonarGroup
        {
            get { return GetWrapper<GlimpseSonarGroup>(); }
        }

        public ITableWrapper<GlimpseSonarDevice> GlimpseSonarDevice
        {
            get { return GetWrapper<GlimpseSonarDevice>(); }
        }

        public ITableWrapper<GlimpseSonarLicenseContract> GlimpseSonarLicenseContract
        {
            get { return GetWrapper<GlimpseSonarLicenseContract>(); }
        }

        public ITableWrapper<GlimpseSonarLocation> GlimpseSonarLocation
        {
            get { return GetWrapper<GlimpseSonarLocation>(); }
        }

        public ITableWrapper<GlimpseSonarLocationIpAddress> GlimpseSonarLocationIpAddress
        {
            get { return GetWrapper<GlimpseSonarLocationIpAddress>(); }
        }

        public ITableWrapper<GlimpseSonarNetworkDevice> GlimpseSonarNetworkDevice
        {
            get { return GetWrapper<GlimpseSonarNetworkDevice>(); }
        }

        public ITableWrapper<GlimpseSonarNetworkDeviceIpAddress> GlimpseSonarNetworkDeviceIpAddress
        {
            get { return GetWrapper<GlimpseSonarNetworkDeviceIpAddress>(); }
        }

        public ITableWrapper<BusinessLicenseContract> BusinessLicenseContract
        {
            get { return GetWrapper<BusinessLicenseContract>(); }
        }

        public ITableWrapper<AssociatedGlimpseLicense> AssociatedGlimpseLicense
        {
            get { return GetWrapper<AssociatedGlimpseLicense>(); }
        }

        public ITableWrapper<GlimpseUserAgentDetailCategory> GlimpseUserAgentDetailCategory
        {
            get { return GetWrapper<GlimpseUserAgentDetailCategory>(); }
        }
        public ITableWrapper<GlimpseUserAgentDetailType> GlimpseUserAgentDetailType
        {
            get { return GetWrapper<GlimpseUserAgentDetailType>(); }
        }

        public ITableWrapper<HostCollectionBlacklist> HostCollectionBlacklist
        {
            get { return GetWrapper<HostCollectionBlacklist>(); }
        }

        public ITableWrapper<InternetServiceType> InternetServiceType
        {
            get { return GetWrapper<InternetServiceType>(); }
        }

        public ITableWrapper<InternetServiceRegion> InternetServiceRegion
        {
            get { return GetWrapper<InternetServiceRegion>(); }
        }

        public ITableWrapper<AssociatedInternetWeatherLicense> AssociatedInternetWeatherLicense
        {
            get { return GetWrapper<AssociatedInternetWeatherLicense>(); }
        }

        public ITableWrapper<AssociatedInternetWeatherLicenseSelective> AssociatedInternetWeatherLicenseSelective
        {
            get { return GetWrapper<AssociatedInternetWeatherLicenseSelective>(); }
        }

        public ITableWrapper<AssociatedInternetWeatherServiceSelective> AssociatedInternetWeatherServiceSelective
        {
            get { return GetWrapper<AssociatedInternetWeatherServiceSelective>(); }
        }

        public ITableWrapper<InternetWeatherConfig> InternetWeatherConfig
        {
            get { return GetWrapper<InternetWeatherConfig>(); }
        }

        public ITableWrapper<InternetService> InternetService
        {
            get { return GetWrapper<InternetService>(); }
        }

        public ITableWrapper<InternetServiceDetails> InternetServiceDetails
        {
            get { return GetWrapper<InternetServiceDetails>(); }
        }

        public ITableWrapper<AssociatedInternetServiceOverride> AssociatedInternetServiceOverride
        {
            get { return GetWrapper<AssociatedInternetServiceOverride>(); }
        }

        public ITableWrapper<InternetServiceOverride> InternetServiceOverride
        {
            get { return GetWrapper<InternetServiceOverride>(); }
        }

        public ITableWrapper<InternetServiceProvider> InternetServiceProvider
        {
            get { return GetWrapper<InternetServiceProvider>(); }
        }

        public ITableWrapper<InternetServiceProviderGlobal> InternetServiceProviderGlobal
        {
            get { return GetWrapper<InternetServiceProviderGlobal>(); }
        }

        public ITableWrapper<InvalidTestReportDataInterval> InvalidTestReportDataInterval
        {
            get { return GetWrapper<InvalidTestReportDataInterval>(); }
        }

        public ITableWrapper<Language> Language
        {
            get { return GetWrapper<Language>(); }
        }

        public ITableWrapper<LanguageString> LanguageString
        {
            get { return GetWrapper<LanguageString>(); }
        }

        public ITableWrapper<LightCustomReportRequest> LightCustomReportRequest
        {
            get { return GetWrapper<LightCustomReportRequest>(); }
        }

        public ITableWrapper<LightCustomReportRequestFilter> LightCustomReportRequestFilter
        {
            get { return GetWrapper<LightCustomReportRequestFilter>(); }
        }

        public ITableWrapper<LightCustomOverviewReportRequestFilter> LightCustomOverviewReportRequestFilter
        {
            get { return GetWrapper<LightCustomOverviewReportRequestFilter>(); }
        }

        public ITableWrapper<LightCustomReportTemplate> LightCustomReportTemplate
        {
            get { return GetWrapper<LightCustomReportTemplate>(); }
        }

        public ITableWrapper<LightCustomReportTemplateField> LightCustomReportTemplateField
        {
            get { return GetWrapper<LightCustomReportTemplateField>(); }
        }

        public ITableWrapper<LightCustomOverviewReportTemplateField> LightCustomOverviewReportTemplateField
        {
            get { return GetWrapper<LightCustomOverviewReportTemplateField>(); }
        }

        public ITableWrapper<LightCustomReportTemplateNonDateKey> LightCustomReportTemplateNonDateKey
        {
            get { return GetWrapper<LightCustomReportTemplateNonDateKey>(); }
        }

        public ITableWrapper<LocationFacility> LocationFacility
        {
            get { return GetWrapper<LocationFacility>(); }
        }

        public ITableWrapper<Machine> Machine
        {
            get { return GetWrapper<Machine>(); }
        }

        public ITableWrapper<MobileUserAlertNotification> MobileUserAlertNotification
        {
            get { return GetWrapper<MobileUserAlertNotification>(); }
        }

        public ITableWrapper<Model> Model
        {
            get { return GetWrapper<Model>(); }
        }

        public ITableWrapper<MonitorType> MonitorType
        {
            get { return GetWrapper<MonitorType>(); }
        }

        public ITableWrapper<NetworkSpeed> NetworkSpeed
        {
            get { return GetWrapper<NetworkSpeed>(); }
        }

        public ITableWrapper<NotificationGroup> NotificationGroup
        {
            get { return GetWrapper<NotificationGroup>(); }
        }

        public ITableWrapper<NotificationGroupContact> NotificationGroupContact
        {
            get { return GetWrapper<NotificationGroupContact>(); }
        }

        public ITableWrapper<NotificationGroupContactGroup> NotificationGroupContactGroup
        {
            get { return GetWrapper<NotificationGroupContactGroup>(); }
        }

        public ITableWrapper<NotificationBitFlag> NotificationBitFlag
        {
            get { return GetWrapper<NotificationBitFlag>(); }
        }

        public ITableWrapper<NotificationGroupEmail> NotificationGroupEmail
        {
            get { return GetWrapper<NotificationGroupEmail>(); }
        }

        public ITableWrapper<NotificationType> NotificationType
        {
            get { return GetWrapper<NotificationType>(); }
        }

        public ITableWrapper<ObjectType> ObjectType
        {
            get { return GetWrapper<ObjectType>(); }
        }

        public ITableWrapper<OperatingSystemType> OperatingSystemType
        {
            get { return GetWrapper<OperatingSystemType>(); }
        }


        public ITableWrapper<OperatorType> OperatorType
        {
            get { return GetWrapper<OperatorType>(); }
        }

        public ITableWrapper<OrganizationGlobal> OrganizationGlobal
        {
            get { return GetWrapper<OrganizationGlobal>(); }
        }

        public ITableWrapper<Partition> Partition
        {
            get { return GetWrapper<Partition>(); }
        }

        public ITableWrapper<PartitionReplicaSet> PartitionReplicaSet
        {
            get { return GetWrapper<PartitionReplicaSet>(); }
        }

        public ITableWrapper<PartitionTestReportMeasurementType> PartitionTestReportMeasurementType
        {
            get { return GetWrapper<PartitionTestReportMeasurementType>(); }
        }

        public ITableWrapper<PartitionTestReportMetricDataType> PartitionTestReportMetricDataType
        {
            get { return GetWrapper<PartitionTestReportMetricDataType>(); }
        }

        public ITableWrapper<PartitionTestReportMetricType> PartitionTestReportMetricType
        {
            get { return GetWrapper<PartitionTestReportMetricType>(); }
        }

        public ITableWrapper<PartitionTestReportType> PartitionTestReportType
        {
            get { return GetWrapper<PartitionTestReportType>(); }
        }

        public ITableWrapper<PushNotificationsUser> PushNotificationsUser
        {
            get { return GetWrapper<PushNotificationsUser>(); }
        }

        public ITableWrapper<PricingModel> PricingModel
        {
            get { return GetWrapper<PricingModel>(); }
        }

        public ITableWrapper<Storage> Storage
        {
            get { return GetWrapper<Storage>(); }
        }

        public ITableWrapper<RequestHeaderType> RequestHeaderType
        {
            get { return GetWrapper<RequestHeaderType>(); }
        }

        public ITableWrapper<Permission> Permission
        {
            get { return GetWrapper<Permission>(); }
        }

        public ITableWrapper<PermissionBitFlag> PermissionBitFlag
        {
            get { return GetWrapper<PermissionBitFlag>(); }
        }

        public ITableWrapper<PushApiEndpoint> PushApiEndpoint
        {
            get { return GetWrapper<PushApiEndpoint>(); }
        }

        public ITableWrapper<PushApiEndpointAssociation> PushApiEndpointAssociation
        {
            get { return GetWrapper<PushApiEndpointAssociation>(); }
        }

        public ITableWrapper<ReportTimeInterval> ReportTimeInterval
        {
            get { return GetWrapper<ReportTimeInterval>(); }
        }

        public ITableWrapper<Reseller> Reseller
        {
            get { return GetWrapper<Reseller>(); }
        }
        public ITableWrapper<RestrictedIPAccess> RestrictedIPAccess
        {
            get { return GetWrapper<RestrictedIPAccess>(); }
        }

        public ITableWrapper<RouterHost> RouterHost
        {
            get { return GetWrapper<RouterHost>(); }
        }

        public ITableWrapper<RouterHostPattern> RouterHostPattern
        {
            get { return GetWrapper<RouterHostPattern>(); }
        }

        public ITableWrapper<Schedule> Schedule
        {
            get { return GetWrapper<Schedule>(); }
        }

        public ITableWrapper<ScheduleItem> ScheduleItem
        {
            get { return GetWrapper<ScheduleItem>(); }
        }

        public ITableWrapper<ScheduleType> ScheduleType
        {
            get { return GetWrapper<ScheduleType>(); }
        }

        /// <summary>
        /// Filtered like Division: rows with StatusTypeId 7 are excluded, and only a query is
        /// exposed, not a writable wrapper.
        /// </summary>
        public IQueryable<Product> Product
        {
            get { return GetFilteredQueryable<Product>(); }
        }

        /// <summary>
        /// ProductSubDomain goes through GetWrapper, so it carries no status filter even though the
        /// Product property above may hide some products. Joining the two can therefore return
        /// fewer rows than querying this table alone.
        /// </summary>
        public ITableWrapper<ProductSubDomain> ProductSubDomain
        {
            get { return GetWrapper<ProductSubDomain>(); }
        }

        public ITableWrapper<Slo> Slo
        {
            get { return GetWrapper<Slo>(); }
        }

        /// <summary>
        /// The StatusType table itself is unfiltered. GetFilteredQueryable compares StatusTypeId
        /// with the literal 7 directly and never reads this table, so changing rows here has no
        /// effect on that filter.
        /// </summary>
        public ITableWrapper<StatusType> StatusType
        {
            get { return GetWrapper<StatusType>(); }
        }

        public ITableWrapper<StringKey> StringKey
        {
            get { return GetWrapper<StringKey>(); }
        }

        public ITableWrapper<SyntheticLocation> SyntheticLocation
        {
            get { return GetWrapper<SyntheticLocation>(); }
        }

      

        public ITableWrapper<SyntheticLocationGroup> SyntheticLocationGroup
        {
            get { return GetWrapper<SyntheticLocationGroup>(); }
        }

        public ITableWrapper<SyntheticLocationGroupItem> SyntheticLocationGroupItem
        {
            get { return GetWrapper<SyntheticLocationGroupItem>(); }
        }

        public ITableWrapper<SyntheticMonitorSet> SyntheticMonitorSet
        {
            get { return GetWrapper<SyntheticMonitorSet>(); }
        }

        public ITableWrapper<SyntheticMonitorPackage> SyntheticMonitorPackage
        {
            get { return GetWrapper<SyntheticMonitorPackage>(); }
        }

        public ITableWrapper<SyntheticMonitorPackageSetAssociation> SyntheticMonitorPackageSetAssociation
        {
            get { return GetWrapper<SyntheticMonitorPackageSetAssociation>(); }
        }

        public ITableWrapper<SyntheticPopulation> SyntheticPopulation
        {
            get { return GetWrapper<SyntheticPopulation>(); }
        }

        public ITableWrapper<TagType> TagType
        {
            get { return GetWrapper<TagType>(); }
        }


        /// <summary>
        /// The property and its type share the name Test, as many members in this region do. Inside
        /// GetWrapper&lt;Test&gt;() the generic argument is a type context, so C# resolves it to
        /// the class, not to the property.
        /// </summary>
        public ITableWrapper<Test> Test
        {
            get { return GetWrapper<Test>(); }
        }

        public ITableWrapper<TestCategory> TestCategory
        {
            get { return GetWrapper<TestCategory>(); }
        }

        public ITableWrapper<TestFolderType> TestFolderType
        {
            get { return GetWrapper<TestFolderType>(); }
        }

        public ITableWrapper<TestFolder> TestFolder
        {
            get { return GetWrapper<TestFolder>(); }
        }

        public ITableWrapper<TestMiniHar> TestMiniHar
        {
            get { return GetWrapper<TestMiniHar>(); }
        }

        public ITableWrapper<TestRequestData> TestRequestData
        {
            get { return GetWrapper<TestRequestData>(); }
        }

        public ITableWrapper<TestTransactionStep> TestTransactionStep
        {
            get { return GetWrapper<TestTransactionStep>(); }
        }

        public ITableWrapper<TestType> TestType
        {
            get { return GetWrapper<TestType>(); }
        }

        public ITableWrapper<PullApiLimit> PullApiLimit
        {
            get { return GetWrapper<PullApiLimit>(); }
        }

        public ITableWrapper<PullApiUsage> PullApiUsage
        {
            get { return GetWrapper<PullApiUsage>(); }
        }

        public ITableWrapper<TimeZone> TimeZone
        {
            // Inside this namespace, C# looks up a TimeZone type declared in this namespace before
            // System.TimeZone, which using System brings in. If the entity were moved to another
            // imported namespace, the unqualified name could become ambiguous at compile time.
            get { return GetWrapper<TimeZone>(); }
        }


        public ITableWrapper<UserAccess> UserAccess
        {
            // UserAccess is also the row type for InactiveClientAndDivisionUsers. There
            // ExecuteQuery fills UserAccess objects from the procedure's result columns, so that
            // procedure's column names must match this type's mapped members.
            get { return GetWrapper<UserAccess>(); }
        }

        public ITableWrapper<UserFilter> UserFilter
        {
            get { return GetWrapper<UserFilter>(); }
        }

        public ITableWrapper<UserPasswordHistory> UserPasswordHistory
        {
            get { return GetWrapper<UserPasswordHistory>(); }
        }

        public ITableWrapper<UserRole> UserRole
        {
            get { return GetWrapper<UserRole>(); }
        }

        public ITableWrapper<UserRolePermission> UserRolePermission
        {
            get { return GetWrapper<UserRolePermission>(); }
        }

        public ITableWrapper<UtilizeSettingType> UtilizeSettingType
        {
            get { return GetWrapper<UtilizeSettingType>(); }
        }

        public ITableWrapper<ChartTemplate> ChartTemplate
        {
            get { return GetWrapper<ChartTemplate>(); }
        }

        public ITableWrapper<LevelDefault> LevelDefault
        {
            get { return GetWrapper<LevelDefault>(); }
        }

        public ITableWrapper<InstantTest> InstantTest
        {
            get { return GetWrapper<InstantTest>(); }
        }

        public ITableWrapper<InstantTestItem> InstantTestItem
        {
            get { return GetWrapper<InstantTestItem>(); }
        }

        public ITableWrapper<Incident> Incident
        {
            get { return GetWrapper<Incident>(); }
        }

        public ITableWrapper<AlertNotificationView> AlertNotificationView
        {
            get { return GetWrapper<AlertNotificationView>(); }
        }

        public ITableWrapper<AlertNotificationItemView> AlertNotificationItemView
        {
            get { return GetWrapper<AlertNotificationItemView>(); }
        }

        public ITableWrapper<IncidentAlertNotification> IncidentAlertNotification
        {
            get { return GetWrapper<IncidentAlertNotification>(); }
        }

        public ITableWrapper<WaterfallTemplate> WaterfallTemplate
        {
            get { return GetWrapper<WaterfallTemplate>(); }
        }

        public ITableWrapper<DashboardRecentErrorView> DashboardRecentErrorView
        {
            get { return GetWrapper<DashboardRecentErrorView>(); }
        }

        /// <summary>
        /// RecentErrorView is also the row type that SelectRecentErrors materialises. Changing this
        /// type's mapped members therefore affects both the table reads here and the stored
        /// procedure results.
        /// </summary>
        public ITableWrapper<RecentErrorView> RecentErrorView
        {
            get { return GetWrapper<RecentErrorView>(); }
        }

        public ITableWrapper<BusinessContract> BusinessContract
        {
            get { return GetWrapper<BusinessContract>(); }
        }

        public ITableWrapper<Continent> Continent
        {
            get { return GetWrapper<Continent>(); }
        }

        public ITableWrapper<SavedChart> SavedChart
        {
            get { return GetWrapper<SavedChart>(); }
        }

        public ITableWrapper<SavedChartFilter> SavedChartFilter
        {
            get { return GetWrapper<SavedChartFilter>(); }
        }

        public ITableWrapper<SavedChartField> SavedChartField
        {
            get { return GetWrapper<SavedChartField>(); }
        }

        public ITableWrapper<PerformanceReport> PerformanceReport
        {
            get { return GetWrapper<PerformanceReport>(); }
        }

        public ITableWrapper<PullApiConsumer> PullApiConsumer
        {
            get { return GetWrapper<PullApiConsumer>(); }
        }

        public ITableWrapper<Dashboard> Dashboard
        {
            get { return GetWrapper<Dashboard>(); }
        }

        public ITableWrapper<DashboardType> DashboardType
        {
            get { return GetWrapper<DashboardType>(); }
        }

        public ITableWrapper<Widget> Widget
        {
            get { return GetWrapper<Widget>(); }
        }

        public ITableWrapper<DashboardWidget> DashboardWidget
        {
            get { return GetWrapper<DashboardWidget>(); }
        }

        public ITableWrapper<DashboardWidgetFilter> DashboardWidgetFilter
        {
            get { return GetWrapper<DashboardWidgetFilter>(); }
        }

        public ITableWrapper<DashboardPublicLink> DashboardPublicLink
        {
            get { return GetWrapper<DashboardPublicLink>(); }
        }

        public ITableWrapper<UserAccessClientDay> UserAccessClientDay
        {
            get { return GetWrapper<UserAccessClientDay>(); }
        }

        public ITableWrapper<AccountActivitySummary> AccountActivitySummary
        {
            // A table of AccountActivitySummary rows. The AccountActivity procedure below returns
            // AccountActivity rows instead, a different type, so code that handles the two must
            // not mix them.
            get { return GetWrapper<AccountActivitySummary>(); }
        }

        public ITableWrapper<MachineHardwareType> MachineHardwareType
        {
            get { return GetWrapper<MachineHardwareType>(); }
        }

        public ITableWrapper<MachineOperatingSystemFlavor> MachineOperatingSystemFlavor
        {
            get { return GetWrapper<MachineOperatingSystemFlavor>(); }
        }

        public ITableWrapper<MachineVirtualizationType> MachineVirtualizationType
        {
            get { return GetWrapper<MachineVirtualizationType>(); }
        }

        public ITableWrapper<ContactTestAccessRestriction> ContactTestAccessRestriction
        {
            get { return GetWrapper<ContactTestAccessRestriction>(); }
        }

        public ITableWrapper<IdentityProvider> IdentityProvider
        {
            get { return GetWrapper<IdentityProvider>(); }
        }

        public ITableWrapper<IdentityProviderAssertion> IdentityProviderAssertion
        {
            get { return GetWrapper<IdentityProviderAssertion>(); }
        }

        public ITableWrapper<ServiceIsDownIncident> ServiceIsDownIncident
        {
            get { return GetWrapper<ServiceIsDownIncident>(); }
        }

        public ITableWrapper<Visualization> Visualization
        {
            get { return GetWrapper<Visualization>(); }
        }

        public ITableWrapper<VisualizationAssociatedItems> VisualizationAssociatedItems
        {
            get { return GetWrapper<VisualizationAssociatedItems>(); }
        }

        public ITableWrapper<VisualizationScript> VisualizationScript
        {
            get { return GetWrapper<VisualizationScript>(); }
        }

        public ITableWrapper<NodeRunRate> NodeRunRate
        {
            get { return GetWrapper<NodeRunRate>(); }
        }

        public ITableWrapper<GlimpseProviderProduct> GlimpseProviderProduct
        {
            get { return GetWrapper<GlimpseProviderProduct>(); }
        }

        public ITableWrapper<GlimpseProvider> GlimpseProvider
        {
            get { return GetWrapper<GlimpseProvider>(); }
        }

        public ITableWrapper<GlimpseProviderType> GlimpseProviderType
        {
            get { return GetWrapper<GlimpseProviderType>(); }
        }

        public ITableWrapper<IntegrationType> IntegrationType
        {
            get { return GetWrapper<IntegrationType>(); }
        }

        public ITableWrapper<Integration> Integration
        {
            get { return GetWrapper<Integration>(); }
        }

        public ITableWrapper<AgentTroubleshootTestUrl> AgentTroubleshootTestUrl
        {
            get { return GetWrapper<AgentTroubleshootTestUrl>(); }
        }

        public ITableWrapper<OnPremContractLicense> OnPremContractLicense
        {
            get { return GetWrapper<OnPremContractLicense>(); }
        }

        public ITableWrapper<SyntheticAgentRejected> SyntheticAgentRejected
        {
            get { return GetWrapper<SyntheticAgentRejected>(); }
        }

        public ITableWrapper<SLAPurgeItem> SLAPurgeItem
        {
            get { return GetWrapper<SLAPurgeItem>(); }
        }

        public ITableWrapper<SLAPurgeItemMatch> SLAPurgeItemMatch
        {
            get { return GetWrapper<SLAPurgeItemMatch>(); }
        }

        public ITableWrapper<JavascriptProviderVersion> JavascriptProviderVersion
        {
            get { return GetWrapper<JavascriptProviderVersion>(); }
        }

        public ITableWrapper<JavascriptProviderCommand> JavascriptProviderCommand
        {
            get { return GetWrapper<JavascriptProviderCommand>(); }
        }

        public ITableWrapper<JavascriptProviderFilePath> JavascriptProviderFilePath
        {
            get { return GetWrapper<JavascriptProviderFilePath>(); }
        }

        public ITableWrapper<TestBulkUrls> TestBulkUrls
        {
            get { return GetWrapper<TestBulkUrls>(); }
        }

        public ITableWrapper<PointsAllocation> PointsAllocation
        {
            // Allocation rows are read from this table, while usage figures come from the points
            // procedures below as PointsUsage rows. The two are separate types with separate
            // sources.
            get { return GetWrapper<PointsAllocation>(); }
        }

        public ITableWrapper<TransactionScriptType> TransactionScriptType
        {
            get { return GetWrapper<TransactionScriptType>(); }
        }

        public ITableWrapper<TestTemplateStatusType> TestTemplateStatusType
        {
            get { return GetWrapper<TestTemplateStatusType>(); }
        }

        public ITableWrapper<TestTemplateApplicationGroup> TestTemplateApplicationGroup
        {
            get { return GetWrapper<TestTemplateApplicationGroup>(); }
        }

        public ITableWrapper<TestTemplate> TestTemplate
        {
            get { return GetWrapper<TestTemplate>(); }
        }

        public ITableWrapper<TestTemplateParameter> TestTemplateParameter
        {
            get { return GetWrapper<TestTemplateParameter>(); }
        }

        public ITableWrapper<AssociatedTestTemplateParameter> AssociatedTestTemplateParameter
        {
            get { return GetWrapper<AssociatedTestTemplateParameter>(); }
        }

        public ITableWrapper<TestTypeSchema> TestTypeSchema
        {
            get { return GetWrapper<TestTypeSchema>(); }
        }

        public ITableWrapper<AssociatedRestrictedTestTemplate> AssociatedRestrictedTestTemplate
        {
            get { return GetWrapper<AssociatedRestrictedTestTemplate>(); }
        }

        public ITableWrapper<LabelKey> LabelKey
        {
            get { return GetWrapper<LabelKey>(); }
        }

        public ITableWrapper<LabelValue> LabelValue
        {
            get { return GetWrapper<LabelValue>(); }
        }

        public ITableWrapper<AssociatedLabelValue> AssociatedLabelValue
        {
            get { return GetWrapper<AssociatedLabelValue>(); }
        }

        public ITableWrapper<TestModuleDisplayPreferences> TestModuleDisplayPreferences
        {
            get { return GetWrapper<TestModuleDisplayPreferences>(); }
        }

        public ITableWrapper<FavoriteSmartboard> FavoriteSmartboard
        {
            get { return GetWrapper<FavoriteSmartboard>(); }
        }

        public ITableWrapper<GlimpsePageViews> GlimpsePageViews
        {
            get { return GetWrapper<GlimpsePageViews>(); }
        }


        public ITableWrapper<Smartboard> Smartboard
        {
            get { return GetWrapper<Smartboard>(); }
        }

        public ITableWrapper<WptScheduleInterval> WptScheduleInterval
        {
            get { return GetWrapper<WptScheduleInterval>(); }
        }

        public ITableWrapper<WptFolder> WptFolder
        {
            get { return GetWrapper<WptFolder>(); }
        }

        public ITableWrapper<WptDeviceType> WptDeviceType
        {
            get { return GetWrapper<WptDeviceType>(); }
        }

        public ITableWrapper<WptBrowserType> WptBrowserType
        {
            get { return GetWrapper<WptBrowserType>(); }
        }

        public ITableWrapper<WptDeviceResolutionType> WptDeviceResolutionType
        {
            get { return GetWrapper<WptDeviceResolutionType>(); }
        }

        public ITableWrapper<WptConnectionType> WptConnectionType
        {
            get { return GetWrapper<WptConnectionType>(); }
        }

        public ITableWrapper<WptDevice> WptDevice
        {
            get { return GetWrapper<WptDevice>(); }
        }

        public ITableWrapper<WptInstantTest> WptInstantTest
        {
            get { return GetWrapper<WptInstantTest>(); }
        }
        public ITableWrapper<Spotlight> Spotlight
        {
            get { return GetWrapper<Spotlight>(); }
        }

        public ITableWrapper<ContactRumAccessRestriction> ContactRumAccessRestriction
        {
            get { return GetWrapper<ContactRumAccessRestriction>(); }
        }

        public ITableWrapper<InternetServiceStackMapDataAssociation> InternetServiceStackMapDataAssociation
        {
            get { return GetWrapper<InternetServiceStackMapDataAssociation>(); }
        }

        public ITableWrapper<CustomInternetService> CustomInternetService
        {
            get { return GetWrapper<CustomInternetService>(); }
        }

        /// <summary>
        /// The getter calls GetWrapper, so callers receive an unfiltered ITableWrapper of
        /// StackMapMappedService, just like its neighbours. The status check in
        /// GetFilteredQueryable is not involved, and inserts and deletes stay available through the
        /// wrapper.
        /// </summary>
        public ITableWrapper<StackMapMappedService> StackMapMappedService
        {
            // Returns IQueryable rather than ITableWrapper so the status filter from
            // GetFilteredQueryable always applies. As a result, callers cannot insert or delete
            // Division rows through this property.
            get { return GetWrapper<StackMapMappedService>(); }
        }

        public ITableWrapper<LocationFromRtt> LocationFromRtt
        {
            get { return GetWrapper<LocationFromRtt>(); }
        }

        public ITableWrapper<AssociatedTracingLicense> AssociatedTracingLicense
        {
            // Last table property. A new entity added after it needs a mapped class and a matching
            // member on the interfaces this class implements, if those interfaces declare one.
            get { return GetWrapper<AssociatedTracingLicense>(); }
        }

        #endregion

        #region stored procedures

        /// <summary>
        /// The wrapper methods below all pass MethodBase.GetCurrentMethod() to the helpers, so the
        /// [Function] and [Parameter] attributes on each method are what LINQ to SQL uses to build
        /// the call. Renaming a procedure or reordering parameters must keep the attributes and the
        /// argument list in step.
        /// </summary>
        [Function(Name = "DeleteCustomDataAssociations")]
        public int DeleteCustomDataAssociations([Parameter(Name = "@CustomDataId", DbType = "INT")] int customDataId)
        {
            // Gets 0 when the call completes and -1 when it throws. A caller that needs to know
            // the call worked should test for -1, because a procedure that deletes nothing still
            // yields 0.
            var result = this.ExecuteNonQuery(MethodBase.GetCurrentMethod(), customDataId);
            return result;
        }

        [Function(Name = "UpdateScheduleAssociations")]
        public int UpdateScheduleAssociations([Parameter(Name = "@ScheduleId", DbType = "INT")] int scheduleId)
        {
            // ExecuteNonQuery boxes scheduleId into a one-element argument array. That single
            // value binds to @ScheduleId, the only [Parameter] this method declares.
            var result = this.ExecuteNonQuery(MethodBase.GetCurrentMethod(), scheduleId);
            return result;
        }

        /// <summary>
        /// The C# name differs from the procedure named in the attribute; the attribute decides
        /// what runs.
        /// </summary>
        [Function(Name = "Add_InternetSonarPoint_Free_Service")]
        public int UpdateClientFreeService([Parameter(Name = "@client_id", DbType = "INT")] int clientId)
        {
            // clientId is sent as @client_id, the name written in the attribute. The C# parameter
            // name plays no part in the SQL call.
            var result = this.ExecuteNonQuery(MethodBase.GetCurrentMethod(), clientId);
            return result;
        }

        /// <summary>
        /// The nullable parameters are sent as SQL NULL when they have no value. timeFrame and the
        /// three TINYINT selectors are always sent.
        /// </summary>
        [Function(Name = "AccountActivity")]
        public ISingleResult<AccountActivity> AccountActivity([Parameter(Name = "@DivisionId", DbType = "BIGINT")] System.Nullable<long> divisionId, [Parameter(Name = "@ParentId", DbType = "BIGINT")] System.Nullable<long> parentId, [Parameter(Name = "@ParentTypeId", DbType = "INT")] System.Nullable<int> parentTypeId, [Parameter(Name = "@TimeFrame", DbType = "DATETIME")] System.DateTime timeFrame, [Parameter(Name = "@RangeEndTimeFrame", DbType = "DATETIME")] System.Nullable<System.DateTime> rangeEndTimeFrame, [Parameter(Name = "@SortFieldId", DbType = "TINYINT")] byte sortFieldId, [Parameter(Name = "@SortDirectionId", DbType = "TINYINT")] byte sortDirectionId, [Parameter(Name = "@GroupByTypeId", DbType = "TINYINT")] byte groupByTypeId, [Parameter(Name = "@PageStart", DbType = "INT")] System.Nullable<int> pageStart, [Parameter(Name = "@PageEnd", DbType = "INT")] System.Nullable<int> pageEnd, [Parameter(Name = "@TestId", DbType = "BIGINT")] System.Nullable<long> testId)
        {

            // The eleven values follow the signature order, one per [Parameter] attribute. For
            // example, divisionId 42 and parentId null send @DivisionId = 42 and @ParentId = NULL.
            // Swapping two values of the same type here, such as pageStart and pageEnd, would
            // still compile but send them to the wrong parameters. timeFrame cannot be null: an
            // unset DateTime is year 1, before the DATETIME lower bound of 1753, and the resulting
            // error is caught by Execute, which returns null.
            var result = this.Execute<AccountActivity>(MethodBase.GetCurrentMethod(), divisionId, parentId, parentTypeId, timeFrame, rangeEndTimeFrame, sortFieldId, sortDirectionId, groupByTypeId, pageStart, pageEnd, testId);
            return result;
        }

        [Function(Name = "SelectRecentErrors")]
        public ISingleResult<RecentErrorView> SelectRecentErrors([Parameter(Name = "@TestId", DbType = "BIGINT")] System.Nullable<long> testId, [Parameter(Name = "@TestName", DbType = "NVARCHAR(128)")] string testName, [Parameter(Name = "@ErrorId", DbType = "INT")] System.Nullable<int> errorId, [Parameter(Name = "@TestTypeId", DbType = "TINYINT")] System.Nullable<byte> testType, [Parameter(Name = "@MonitorTypeId", DbType = "TINYINT")] System.Nullable<byte> monitorType, [Parameter(Name = "@NodeIdList", DbType = "VARCHAR(MAX)")] string nodeIdList, [Parameter(Name = "@DivisionId", DbType = "INT")] int divisionId, [Parameter(Name = "@SortFieldId", DbType = "TINYINT")] byte sortFieldId, [Parameter(Name = "@SortDirectionId", DbType = "TINYINT")] byte sortDirectionId, [Parameter(Name = "@GroupByTypeId", DbType = "TINYINT")] byte groupByTypeId, [Parameter(Name = "@AggregateById", DbType = "TINYINT")] byte aggregateById, [Parameter(Name = "@PageStart", DbType = "INT")] int pageStart, [Parameter(Name = "@PageEnd", DbType = "INT")] int pageEnd)
        {
            // Thirteen values are passed in signature order, ending with pageStart and pageEnd.
            // Unlike in AccountActivity, these two cannot be null here. nodeIdList travels as one
            // VARCHAR(MAX) string, so several node ids must be combined into one string by the
            // caller in whatever form the procedure expects. The returned ISingleResult can be
            // enumerated only once, so copy it to a list if it is needed twice.
            var result = this.Execute<RecentErrorView>(MethodBase.GetCurrentMethod(), testId, testName, errorId, testType, monitorType, nodeIdList, divisionId, sortFieldId, sortDirectionId, groupByTypeId, aggregateById, pageStart, pageEnd);
            return result;
        }

        [Function(Name = "GetPointsUsage")]
        public ISingleResult<PointsUsage> GetPointsUsage([Parameter(Name = "@ObjectTypeId", DbType = "TINYINT")] byte objectTypeId, [Parameter(Name = "@ObjectId", DbType = "BIGINT")] long objectId, [Parameter(Name = "@ReportInterval", DbType = "DATETIME")] DateTime reportInterval, [Parameter(Name = "@GroupClientDataByDivision", DbType = "BIT")] bool? groupClientDataByDivision, [Parameter(Name = "@GroupDivisionDataByProduct", DbType = "BIT")] bool? groupDivisionDataByProduct, [Parameter(Name = "@GroupByReportInterval", DbType = "BIT")] bool? groupByReportInterval)
        {
            // The three bool? flags map to BIT, and a null flag is sent as SQL NULL, leaving the
            // procedure's own default handling in charge. reportInterval is a required DATETIME,
            // so it has the same 1753 lower bound that AccountActivity's timeFrame has.
            var result = this.Execute<PointsUsage>(MethodBase.GetCurrentMethod(), objectTypeId, objectId, reportInterval, groupClientDataByDivision, groupDivisionDataByProduct, groupByReportInterval);
            return result;
        }

        [Function(Name = "ProductPointsUsage")]
        public ISingleResult<PointsUsage> ProductPointsUsage([Parameter(Name = "@levelTypeId", DbType = "TINYINT")] byte levelTypeId, [Parameter(Name = "@levelId", DbType = "BIGINT")] long? levelId, [Parameter(Name = "@reportInterval", DbType = "DATETIME")] DateTime reportInterval)
        {
            // Same shape as DivisionPointsUsage; only the procedure name differs. levelId may be
            // null and is then sent as SQL NULL, while levelTypeId must fit TINYINT.
            var result = this.Execute<PointsUsage>(MethodBase.GetCurrentMethod(), levelTypeId, levelId, reportInterval);
            return result;
        }

        [Function(Name = "DivisionPointsUsage")]
        public ISingleResult<PointsUsage> DivisionPointsUsage([Parameter(Name = "@levelTypeId", DbType = "TINYINT")] byte levelTypeId, [Parameter(Name = "@levelId", DbType = "BIGINT")] long? levelId, [Parameter(Name = "@reportInterval", DbType = "DATETIME")] DateTime reportInterval)
        {
            // Same arguments and row type as ProductPointsUsage. A caller switching between the
            // two only changes which procedure runs, not how the PointsUsage rows are read.
            var result = this.Execute<PointsUsage>(MethodBase.GetCurrentMethod(), levelTypeId, levelId, reportInterval);
            return result;
        }

        /// <summary>
        /// Values are passed in the declared order: clientId, hourLookBack, objectTypeId, objectId.
        /// The SQL types come from the attributes, not from the C# types.
        /// </summary>
        [Function(Name = "GetRecentHoursUsedPoints")]
        public ISingleResult<PointsUsage> GetRecentHoursUsedPoints([Parameter(Name = "@ClientId", DbType = "INT")] long clientId, [Parameter(Name = "@HourLookBack", DbType = "TINYINT")] int hourLookBack, [Parameter(Name = "@ObjectTypeId", DbType = "TINYINT")] byte objectTypeId, [Parameter(Name = "@ObjectId", DbType = "BIGINT")] long objectId)
        {
            // The attributes narrow the C# types. hourLookBack 24 fits TINYINT, but 300 lies
            // outside its 0 to 255 range. clientId above 2,147,483,647 does not fit INT. Any
            // exception raised while sending such values is caught by Execute, which then returns
            // null rather than throwing.
            var result = this.Execute<PointsUsage>(MethodBase.GetCurrentMethod(), clientId, hourLookBack, objectTypeId, objectId);
            return result;
        }


        [Function(Name = "CreateSLAReportByDivision")]
        public int CreateSLAReportByDivision([Parameter(Name = "@DivisionId", DbType = "INT")] int divisionId)
        {
            // A non-query call keyed by division. Whatever the procedure writes, the caller only
            // sees 0 if the call completed or -1 if it threw.
            var result = this.ExecuteNonQuery(MethodBase.GetCurrentMethod(), divisionId);
            return result;
        }

        /// <summary>
        /// The search procedures share one signature: optional id, keyword, and a result count.
        /// Only the result type differs.
        /// </summary>
        [Function(Name = "CitySearch")]
        public ISingleResult<CitySearch> CitySearch([Parameter(Name = "@id", DbType = "INT")] System.Nullable<long> id, [Parameter(Name = "@keyword", DbType = "NVARCHAR(252)")] string name, [Parameter(Name = "@numResults", DbType = "INT")] short numResults)
        {
            // name is bound to @keyword, capped at NVARCHAR(252). numResults is a short, so
            // callers cannot ask for more than 32,767 rows even though the SQL parameter is INT.
            // id is a long? sent as INT, so it must fit the INT range, and null sends SQL NULL.
            var result = this.Execute<CitySearch>(MethodBase.GetCurrentMethod(), id, name, numResults);
            return result;
        }

        [Function(Name = "CompanySearch")]
        public ISingleResult<CompanySearch> CompanySearch([Parameter(Name = "@id", DbType = "INT")] System.Nullable<long> id, [Parameter(Name = "@keyword", DbType = "NVARCHAR(252)")] string name, [Parameter(Name = "@numResults", DbType = "INT")] short numResults)
        {
            // Same three arguments as CitySearch; only the procedure and the CompanySearch row
            // type change. Results of different searches therefore stay in separately typed lists.
            var result = this.Execute<CompanySearch>(MethodBase.GetCurrentMethod(), id, name, numResults);
            return result;
        }

        [Function(Name = "DomainSearch")]
        public ISingleResult<DomainSearch> DomainSearch([Parameter(Name = "@id", DbType = "INT")] System.Nullable<long> id, [Parameter(Name = "@keyword", DbType = "NVARCHAR(252)")] string name, [Parameter(Name = "@numResults", DbType = "INT")] short numResults)
        {
            // DomainSearch rows come from the same id, keyword and count pattern. The keyword
            // length and count limits are the same as in CitySearch.
            var result = this.Execute<DomainSearch>(MethodBase.GetCurrentMethod(), id, name, numResults);
            return result;
        }

        [Function(Name = "GlobalIspSearch")]
        public ISingleResult<GlobalIspSearch> GlobalIspSearch([Parameter(Name = "@id", DbType = "INT")] System.Nullable<long> id, [Parameter(Name = "@keyword", DbType = "NVARCHAR(252)")] string name, [Parameter(Name = "@numResults", DbType = "INT")] short numResults)
        {
            // Global ISP lookup with the shared search signature. A null result means the call
            // failed and was logged, not that nothing matched.
            var result = this.Execute<GlobalIspSearch>(MethodBase.GetCurrentMethod(), id, name, numResults);
            return result;
        }

        [Function(Name = "AsnSearch")]
        public ISingleResult<AsnSearch> AsnSearch([Parameter(Name = "@id", DbType = "INT")] System.Nullable<long> id, [Parameter(Name = "@keyword", DbType = "NVARCHAR(252)")] string name, [Parameter(Name = "@numResults", DbType = "INT")] short numResults)
        {
            // ASN lookup with the shared search signature. An empty match gives an empty
            // ISingleResult, while a failure gives null.
            var result = this.Execute<AsnSearch>(MethodBase.GetCurrentMethod(), id, name, numResults);
            return result;
        }

        /// <summary>
        /// Unlike the mapped procedures, this one sends raw SQL through ExecuteQuery and has no
        /// try/catch, so errors reach the caller instead of becoming null. Rows are read when the
        /// result is enumerated, which needs the context to still be open.
        /// </summary>
        public IEnumerable<UserAccess> InactiveClientAndDivisionUsers()
        {
            // The command text is a fixed string with no parameters. The rows are UserAccess
            // entities of a mapped type, so while object tracking is on they are tracked by this
            // context like rows read from the UserAccess table.
            var result = this.ExecuteQuery<UserAccess>("exec InactiveClientAndDivisionUsers");
            return result;
        }

        [Function(Name = "GetChangeLogs_Hawk")]
        public ISingleResult<ChangeLogRecord> GetHawkChangeLogs([Parameter(Name = "@ObjectId", DbType = "BIGINT")] long objectId, [Parameter(Name = "@ObjectTypeId", DbType = "TINYINT")] byte objectTypeId, [Parameter(Name = "@HeavyProps", DbType = "VARCHAR(MAX)")] string excludedPropertyLocalizationConstants)
        {
           // The string argument is bound to @HeavyProps even though its C# name is
           // excludedPropertyLocalizationConstants. The procedure run is GetChangeLogs_Hawk, as
           // named in the attribute, and the values go in the order objectId, objectTypeId, then
           // the string.
           var result =  this.Execute<ChangeLogRecord>(MethodBase.GetCurrentMethod(), objectId, objectTypeId, excludedPropertyLocalizationConstants);
           return result;
        }


        #endregion

        #region Priate Members

        /// <summary>
        /// Runs the stored procedure mapped on the calling method and casts its result set to T.
        /// The [Function] and [Parameter] attributes are read from methodBase, so param must list
        /// the values in the same order as that method's parameters. Any exception is logged (when
        /// a logger is set) and swallowed, so callers get null instead of a thrown error and must
        /// check for it.
        /// </summary>
        private ISingleResult<T> Execute<T>(MethodBase methodBase, params object[] param)
        {
            try
            {
                // ExecuteMethodCall takes the params array as it is, so the values line up by
                // position with the [Parameter] attributes of methodBase. If the count or types do
                // not match, it throws, and the catch turns that into null. The cast to MethodInfo
                // holds because every caller passes GetCurrentMethod from an ordinary method,
                // never from a constructor.
                var result = this.ExecuteMethodCall(this, (MethodInfo)methodBase, param);

                // The cast only holds when T matches the element type in the calling method's
                // ISingleResult<T> return type. A mismatch throws here and ends up as a null
                // return through the catch below.
                return (ISingleResult<T>)result.ReturnValue;
            }
            catch (Exception ex)
            {
                // Reads the static property directly instead of the Logger override, though both
                // yield the same value. When it is null the exception is dropped unrecorded, and
                // the null return is the only sign of failure.
                if (DefaultLogger != null)
                {
                    DefaultLogger.Exception(ex);
                }
                // Null here is the only failure signal for every ISingleResult-returning procedure
                // in this class.
                return null;
            }
        }

        /// <summary>
        /// Non-query counterpart of Execute. It handles only procedures that take exactly one int
        /// argument, which covers every caller in this class. It returns 0 whenever the call
        /// completes, whatever rows were affected, and -1 when it throws. The exception is logged
        /// and not rethrown.
        /// </summary>
        private int ExecuteNonQuery(MethodBase methodBase, int dataObjectId)
        {
            try
            {
                // The int becomes the only element of ExecuteMethodCall's params array. It binds
                // to the first and only [Parameter] of the calling method, such as @ScheduleId for
                // UpdateScheduleAssociations or @client_id for UpdateClientFreeService.
                var result = this.ExecuteMethodCall(this, (MethodInfo)methodBase, dataObjectId);

                // The procedure's own return value and row count are not passed on; 0 only means
                // no exception was raised.
                return 0;
            }
            catch (Exception ex)
            {
                if (DefaultLogger != null)
                {
                    DefaultLogger.Exception(ex);
                }
                // -1 is the failure marker. Since success is always 0, a caller cannot tell a
                // procedure that ran and changed nothing from one that did work.
                return -1;
            }
        }

        /// <summary>
        /// Returns the table for T. When T implements IStatusType, rows whose StatusTypeId is 7 are
        /// left out. Other types come back unfiltered. The type check runs in C#, but the Where is
        /// a LINQ to SQL expression, so the filter becomes part of the generated SQL.
        /// </summary>
        private IQueryable<T> GetFilteredQueryable<T>() where T : class
        {
          
            // Only gets the context's Table<T>; no SQL is sent yet. Both branches below return
            // deferred queries, which run each time they are enumerated.
            var table = GetTable<T>();
            // IsAssignableFrom is true when T is IStatusType or implements it. For example, a
            // Division class that implements it takes the filtered branch, while a class without
            // it goes straight to the unfiltered return.
            if (typeof(MivoRia.Hawk.Common.Interfaces.DataObjects.IStatusType).IsAssignableFrom(typeof(T)))
            {
                // The cast inside the lambda lets LINQ to SQL map StatusTypeId through the
                // interface. Queries built on Division or Product can never see rows with status
                // 7.
                return  table.Where(x => ((MivoRia.Hawk.Common.Interfaces.DataObjects.IStatusType)x).StatusTypeId != 7).AsQueryable();
            }
            // Unfiltered types get the Table<T> itself typed as IQueryable<T>, so a caller that
            // casts it back to Table<T> gets insert and delete again. The filtered branch returns
            // a query built by Where, which cannot be cast to Table<T>.
            return table;
        }
        #endregion

        #region Excplicit implementation of the not patter IDataContext

        /// <summary>
        /// The explicit interface members forward to the inherited DataContext members, so callers
        /// that go through IDataContext act on this same context and its transaction.
        /// </summary>
        Table<TEntity> IDataContext.GetTable<TEntity>()
        {
            // Interface users get the raw, writable Table<TEntity>. Division and Product fetched
            // here skip the status filter, which makes this the way to insert or delete those
            // rows.
            return GetTable<TEntity>();
        }

        /// <summary>
        /// Object tracking on a DataContext can only be switched off before the first query runs;
        /// setting it later throws.
        /// </summary>
        bool IDataContext.ObjectTrackingEnabled
        {
            // With tracking off, LINQ to SQL also stops deferred loading of associations, so
            // related entities must be loaded explicitly. Entities read in that state are not
            // watched for changes.
            get { return ObjectTrackingEnabled; }
            set { ObjectTrackingEnabled = value; }
        }

        ChangeConflictCollection IDataContext.ChangeConflicts
        {
            // The inherited SubmitChanges fills this collection when optimistic concurrency checks
            // find that rows changed after they were read. It is read-only here; conflicts are
            // resolved through its entries before submitting again.
            get { return ChangeConflicts; }
        }

        System.Data.IDbTransaction IDataContext.Transaction
        {
            // Once set, commands from this context, including the stored procedure calls in
            // Execute and ExecuteNonQuery and SubmitChanges, run inside that transaction. The
            // transaction must belong to the connection this context uses.
            get { return Transaction; }
            set { Transaction = value; }
        }

        int IDataContext.CommandTimeout
        {
            // A value in seconds, applied to every command this context sends, so it also limits
            // the stored procedure calls. A timeout in those calls is caught and becomes null or
            // -1 rather than an exception.
            get { return CommandTimeout; }
            set { CommandTimeout = value; }
        }

        void IDataContext.SubmitChanges()
        {
            // Unlike the procedure helpers, no try/catch wraps this call here.
            // ChangeConflictException and database errors therefore reach the caller, and pending
            // changes stay tracked so the caller can resolve them and try again.
            SubmitChanges();
        }

        

        #endregion

        /// <summary>
        /// Same forwarding as IDataContext.GetTable, exposed for IHawkDataContextTables. It returns
        /// the raw table, without the status filter that Division and Product apply.
        /// </summary>
        Table<TEntity> IHawkDataContextTables.GetTable<TEntity>()
        {
            return GetTable<TEntity>();
        }

    }
}
