/*
 * Exposes one typed accessor per mapped entity, so callers reach each table through an
 * ITableWrapper. Every property body is the same single GetWrapper call with the entity type as
 * the type argument, and that call is made again on each read. No backing fields are declared
 * here, so any reuse of wrappers is up to GetWrapper. Property names match their entity type names
 * with one exception. Some entity types here also serve as row types for stored-procedure wrappers
 * such as SelectRecentErrors and InactiveClientAndDivisionUsers, so changing their mappings
 * affects both paths.
 */
#pragma warning disable 1591

using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Mindbox.Data.Linq;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Linq.Expressions;
using System.ComponentModel;

namespace MivoRia.Hawk.Common.DataObjects
{
    partial class HawkDataContext
    {
        /// <summary>
        /// Nothing is cached at this level: two reads of the same property make two GetWrapper
        /// calls.
        /// </summary>
        public ITableWrapper<AgentMonitorError> AgentMonitorError { get { return GetWrapper<AgentMonitorError>(); } }
        public ITableWrapper<AlertGroup> AlertGroup { get { return GetWrapper<AlertGroup>(); } }
        public ITableWrapper<AlertGroupItem> AlertGroupItem { get { return GetWrapper<AlertGroupItem>(); } }
        public ITableWrapper<AlertGroupItemFilter> AlertGroupItemFilter { get { return GetWrapper<AlertGroupItemFilter>(); } }
        public ITableWrapper<AlertGroupItemNotification> AlertGroupItemNotification { get { return GetWrapper<AlertGroupItemNotification>(); } }
        public ITableWrapper<AlertInstructions> AlertInstructions { get { return GetWrapper<AlertInstructions>(); } }
        public ITableWrapper<AlertMessageType> AlertMessageType { get { return GetWrapper<AlertMessageType>(); } }
        public ITableWrapper<AlertSubtype> AlertSubtype { get { return GetWrapper<AlertSubtype>(); } }
        public ITableWrapper<AlertTemplate> AlertTemplate { get { return GetWrapper<AlertTemplate>(); } }
        public ITableWrapper<AlertTemplateMessage> AlertTemplateMessage { get { return GetWrapper<AlertTemplateMessage>(); } }
        public ITableWrapper<AlertTriggerLevel> AlertTriggerLevel { get { return GetWrapper<AlertTriggerLevel>(); } }
        public ITableWrapper<AlertTriggerType> AlertTriggerType { get { return GetWrapper<AlertTriggerType>(); } }
        public ITableWrapper<AlertType> AlertType { get { return GetWrapper<AlertType>(); } }
        public ITableWrapper<ApdexFrustrationRatio> ApdexFrustrationRatio { get { return GetWrapper<ApdexFrustrationRatio>(); } }
        public ITableWrapper<ApdexThreshold> ApdexThreshold { get { return GetWrapper<ApdexThreshold>(); } }
        public ITableWrapper<ApplicationCheck> ApplicationCheck { get { return GetWrapper<ApplicationCheck>(); } }
        public ITableWrapper<ApplicationMachine> ApplicationMachine { get { return GetWrapper<ApplicationMachine>(); } }
        public ITableWrapper<ApplicationParameter> ApplicationParameter { get { return GetWrapper<ApplicationParameter>(); } }
        public ITableWrapper<ApplicationType> ApplicationType { get { return GetWrapper<ApplicationType>(); } }
        public ITableWrapper<ApplicationVersion> ApplicationVersion { get { return GetWrapper<ApplicationVersion>(); } }
        public ITableWrapper<AsnGlobal> AsnGlobal { get { return GetWrapper<AsnGlobal>(); } }
        public ITableWrapper<AssociatedAdvancedSettings> AssociatedAdvancedSettings { get { return GetWrapper<AssociatedAdvancedSettings>(); } }
        public ITableWrapper<AssociatedAlertGroup> AssociatedAlertGroup { get { return GetWrapper<AssociatedAlertGroup>(); } }
        public ITableWrapper<AssociatedApplicationParameter> AssociatedApplicationParameter { get { return GetWrapper<AssociatedApplicationParameter>(); } }
        public ITableWrapper<AssociatedApplicationVersion> AssociatedApplicationVersion { get { return GetWrapper<AssociatedApplicationVersion>(); } }
        public ITableWrapper<AssociatedAuthentication> AssociatedAuthentication { get { return GetWrapper<AssociatedAuthentication>(); } }
        public ITableWrapper<AssociatedBenchmarkIndex> AssociatedBenchmarkIndex { get { return GetWrapper<AssociatedBenchmarkIndex>(); } }
        public ITableWrapper<AssociatedCertificateData> AssociatedCertificateData { get { return GetWrapper<AssociatedCertificateData>(); } }
        public ITableWrapper<AssociatedGlimpseSiteAjaxDomain> AssociatedGlimpseSiteAjaxDomain { get { return GetWrapper<AssociatedGlimpseSiteAjaxDomain>(); } }
        public ITableWrapper<AssociatedGlimpseSiteBenchmark> AssociatedGlimpseSiteBenchmark { get { return GetWrapper<AssociatedGlimpseSiteBenchmark>(); } }
        public ITableWrapper<AssociatedGlimpseSiteBenchmarkItem> AssociatedGlimpseSiteBenchmarkItem { get { return GetWrapper<AssociatedGlimpseSiteBenchmarkItem>(); } }

        /// <summary>
        /// This is the one accessor whose name differs from its entity type. The property
        /// AssociatedGlimpseSiteEndpointScheduledTargeting returns the wrapper for
        /// AssociatedEndpointScheduledTargeting, so searching by property name will not find the
        /// type, and the reverse.
        /// </summary>
        public ITableWrapper<AssociatedEndpointScheduledTargeting> AssociatedGlimpseSiteEndpointScheduledTargeting
        {
            get { return GetWrapper<AssociatedEndpointScheduledTargeting>(); }
        }

        public ITableWrapper<AssociatedModel> AssociatedModel { get { return GetWrapper<AssociatedModel>(); } }
        public ITableWrapper<RegexAssociation> RegexAssociation { get { return GetWrapper<RegexAssociation>(); } }
        public ITableWrapper<AssociatedRequestHeader> AssociatedRequestHeader { get { return GetWrapper<AssociatedRequestHeader>(); } }
        public ITableWrapper<AssociatedSlo> AssociatedSlo { get { return GetWrapper<AssociatedSlo>(); } }
        public ITableWrapper<AssociatedSyntheticLocation> AssociatedSyntheticLocation { get { return GetWrapper<AssociatedSyntheticLocation>(); } }
        public ITableWrapper<AssociatedSyntheticLocationGroup> AssociatedSyntheticLocationGroup { get { return GetWrapper<AssociatedSyntheticLocationGroup>(); } }
        public ITableWrapper<Authentication> Authentication { get { return GetWrapper<Authentication>(); } }
        public ITableWrapper<AuthenticationMethodType> AuthenticationMethodType { get { return GetWrapper<AuthenticationMethodType>(); } }
        public ITableWrapper<BandwidthThrottleSettings> BandwidthThrottleSettings { get { return GetWrapper<BandwidthThrottleSettings>(); } }
        public ITableWrapper<BenchmarkIndex> BenchmarkIndex { get { return GetWrapper<BenchmarkIndex>(); } }
        public ITableWrapper<BgpPeer> BgpPeer { get { return GetWrapper<BgpPeer>(); } }
        public ITableWrapper<BgpPeerCollector> BgpPeerCollector { get { return GetWrapper<BgpPeerCollector>(); } }
        public ITableWrapper<BgpPeerRegistry> BgpPeerRegistry { get { return GetWrapper<BgpPeerRegistry>(); } }
        public ITableWrapper<BrowserType> BrowserType { get { return GetWrapper<BrowserType>(); } }
        public ITableWrapper<CaptureServerSyntheticPopulation> CaptureServerSyntheticPopulation { get { return GetWrapper<CaptureServerSyntheticPopulation>(); } }
        public ITableWrapper<Category> Category { get { return GetWrapper<Category>(); } }
        public ITableWrapper<CertificateData> CertificateData { get { return GetWrapper<CertificateData>(); } }
        /// <summary>
        /// GetHawkChangeLogs returns ChangeLogRecord rows, not this ChangeLog entity, so the two
        /// types are mapped independently.
        /// </summary>
        public ITableWrapper<ChangeLog> ChangeLog { get { return GetWrapper<ChangeLog>(); } }
        public ITableWrapper<ChangeType> ChangeType { get { return GetWrapper<ChangeType>(); } }
        public ITableWrapper<Client> Client { get { return GetWrapper<Client>(); } }
        public ITableWrapper<ClientAgreement> ClientAgreement { get { return GetWrapper<ClientAgreement>(); } }
        public ITableWrapper<ConnectionType> ConnectionType { get { return GetWrapper<ConnectionType>(); } }
        public ITableWrapper<Contact> Contact { get { return GetWrapper<Contact>(); } }
        public ITableWrapper<ContactGroup> ContactGroup { get { return GetWrapper<ContactGroup>(); } }
        public ITableWrapper<ContactTestExpirationStatus> ContactTestExpirationStatus { get { return GetWrapper<ContactTestExpirationStatus>(); } }
        public ITableWrapper<ContactGroupItem> ContactGroupItem { get { return GetWrapper<ContactGroupItem>(); } }
        public ITableWrapper<ContactInvitationStatus> ContactInvitationStatus { get { return GetWrapper<ContactInvitationStatus>(); } }
        public ITableWrapper<ContentZone> ContentZone { get { return GetWrapper<ContentZone>(); } }
        public ITableWrapper<ContentZoneRule> ContentZoneRule { get { return GetWrapper<ContentZoneRule>(); } }
        public ITableWrapper<Country> Country { get { return GetWrapper<Country>(); } }
        public ITableWrapper<CountryState> CountryState { get { return GetWrapper<CountryState>(); } }
        public ITableWrapper<CountryStateCity> CountryStateCity { get { return GetWrapper<CountryStateCity>(); } }
        public ITableWrapper<CustomInternalEvent> CustomInternalEvent { get { return GetWrapper<CustomInternalEvent>(); } }
        public ITableWrapper<CustomInternalEventMetric> CustomInternalEventMetric { get { return GetWrapper<CustomInternalEventMetric>(); } }
        public ITableWrapper<CustomInternalMetricType> CustomInternalMetricType { get { return GetWrapper<CustomInternalMetricType>(); } }
        public ITableWrapper<CustomInternalReport> CustomInternalReport { get { return GetWrapper<CustomInternalReport>(); } }
        public ITableWrapper<CustomInternalReportEvent> CustomInternalReportEvent { get { return GetWrapper<CustomInternalReportEvent>(); } }
        public ITableWrapper<CustomInternalReportInstance> CustomInternalReportInstance { get { return GetWrapper<CustomInternalReportInstance>(); } }
        public ITableWrapper<CustomInternalSegment> CustomInternalSegment { get { return GetWrapper<CustomInternalSegment>(); } }
        public ITableWrapper<CustomInternalSegmentItem> CustomInternalSegmentItem { get { return GetWrapper<CustomInternalSegmentItem>(); } }
        public ITableWrapper<ApiPushTemplate> ApiPushTemplate { get { return GetWrapper<ApiPushTemplate>(); } }
        public ITableWrapper<CustomReportDivisionHost> CustomReportDivisionHost { get { return GetWrapper<CustomReportDivisionHost>(); } }
        public ITableWrapper<CustomReportRequest> CustomReportRequest { get { return GetWrapper<CustomReportRequest>(); } }
        public ITableWrapper<CustomReportRequestMetric> CustomReportRequestMetric { get { return GetWrapper<CustomReportRequestMetric>(); } }
        public ITableWrapper<CustomTestDataElement> CustomTestDataElement { get { return GetWrapper<CustomTestDataElement>(); } }
        public ITableWrapper<CustomTestDataElementAssociation> CustomTestDataElementAssociation { get { return GetWrapper<CustomTestDataElementAssociation>(); } }
        /// <summary>
        /// Any DataView type declared in this namespace or an enclosing one takes precedence over
        /// System.Data.DataView here. C# searches the file-level using directives only after the
        /// enclosing namespaces.
        /// </summary>
        public ITableWrapper<DataView> DataView { get { return GetWrapper<DataView>(); } }
        public ITableWrapper<DataViewAssociation> DataViewAssociation { get { return GetWrapper<DataViewAssociation>(); } }
        public ITableWrapper<DataViewDimension> DataViewDimension { get { return GetWrapper<DataViewDimension>(); } }
        public ITableWrapper<DataViewMetric> DataViewMetric { get { return GetWrapper<DataViewMetric>(); } }
        public ITableWrapper<Division> Division { get { return GetWrapper<Division>(); } }
        public ITableWrapper<DivisionHost> DivisionHost { get { return GetWrapper<DivisionHost>(); } }
        public ITableWrapper<DomainGlobal> DomainGlobal { get { return GetWrapper<DomainGlobal>(); } }
        public ITableWrapper<EmulatedPlusUserAgentType> EmulatedPlusUserAgentType { get { return GetWrapper<EmulatedPlusUserAgentType>(); } }
        public ITableWrapper<EndpointInstantTest> EndpointInstantTest { get { return GetWrapper<EndpointInstantTest>(); } }
        public ITableWrapper<EndpointInstantTestItem> EndpointInstantTestItem { get { return GetWrapper<EndpointInstantTestItem>(); } }
        public ITableWrapper<FileReference> FileReference { get { return GetWrapper<FileReference>(); } }
        public ITableWrapper<GeographyCity> GeographyCity { get { return GetWrapper<GeographyCity>(); } }
        public ITableWrapper<GeographyIpRange> GeographyIpRange { get { return GetWrapper<GeographyIpRange>(); } }
        public ITableWrapper<GeographyIpAddressOverride> GeographyIpAddressOverride { get { return GetWrapper<GeographyIpAddressOverride>(); } }
        public ITableWrapper<GlimpseEvent> GlimpseEvent { get { return GetWrapper<GlimpseEvent>(); } }
        public ITableWrapper<GlimpseSite> GlimpseSite { get { return GetWrapper<GlimpseSite>(); } }
        public ITableWrapper<GlimpseSiteBlacklistEntry> GlimpseSiteBlacklistEntry { get { return GetWrapper<GlimpseSiteBlacklistEntry>(); } }
        public ITableWrapper<GlimpseSitePackage> GlimpseSitePackage { get { return GetWrapper<GlimpseSitePackage>(); } }
        public ITableWrapper<GlimpseSitePageGroup> GlimpseSitePageGroup { get { return GetWrapper<GlimpseSitePageGroup>(); } }
        public ITableWrapper<GlimpseSiteVariation> GlimpseSiteVariation { get { return GetWrapper<GlimpseSiteVariation>(); } }
        public ITableWrapper<GlimpseSonarDefaultApp> GlimpseSonarDefaultApp { get { return GetWrapper<GlimpseSonarDefaultApp>(); } }
        public ITableWrapper<GlimpseSonarEntity> GlimpseSonarEntity { get { return GetWrapper<GlimpseSonarEntity>(); } }
        public ITableWrapper<GlimpseSonarGroup> GlimpseSonarGroup { get { return GetWrapper<GlimpseSonarGroup>(); } }
        public ITableWrapper<GlimpseSonarDevice> GlimpseSonarDevice { get { return GetWrapper<GlimpseSonarDevice>(); } }
        public ITableWrapper<GlimpseSonarLicenseContract> GlimpseSonarLicenseContract { get { return GetWrapper<GlimpseSonarLicenseContract>(); } }
        public ITableWrapper<GlimpseSonarLocation> GlimpseSonarLocation { get { return GetWrapper<GlimpseSonarLocation>(); } }
        public ITableWrapper<GlimpseSonarLocationIpAddress> GlimpseSonarLocationIpAddress { get { return GetWrapper<GlimpseSonarLocationIpAddress>(); } }
        public ITableWrapper<GlimpseSonarNetworkDevice> GlimpseSonarNetworkDevice { get { return GetWrapper<GlimpseSonarNetworkDevice>(); } }
        public ITableWrapper<GlimpseSonarNetworkDeviceIpAddress> GlimpseSonarNetworkDeviceIpAddress { get { return GetWrapper<GlimpseSonarNetworkDeviceIpAddress>(); } }
        public ITableWrapper<BusinessLicenseContract> BusinessLicenseContract { get { return GetWrapper<BusinessLicenseContract>(); } }
        public ITableWrapper<AssociatedGlimpseLicense> AssociatedGlimpseLicense { get { return GetWrapper<AssociatedGlimpseLicense>(); } }
        public ITableWrapper<GlimpseUserAgentDetailCategory> GlimpseUserAgentDetailCategory { get { return GetWrapper<GlimpseUserAgentDetailCategory>(); } }
        public ITableWrapper<GlimpseUserAgentDetailType> GlimpseUserAgentDetailType { get { return GetWrapper<GlimpseUserAgentDetailType>(); } }
        public ITableWrapper<HostCollectionBlacklist> HostCollectionBlacklist { get { return GetWrapper<HostCollectionBlacklist>(); } }
        public ITableWrapper<InternetServiceType> InternetServiceType { get { return GetWrapper<InternetServiceType>(); } }
        public ITableWrapper<InternetServiceRegion> InternetServiceRegion { get { return GetWrapper<InternetServiceRegion>(); } }
        public ITableWrapper<AssociatedInternetWeatherLicense> AssociatedInternetWeatherLicense { get { return GetWrapper<AssociatedInternetWeatherLicense>(); } }
        public ITableWrapper<AssociatedInternetWeatherLicenseSelective> AssociatedInternetWeatherLicenseSelective { get { return GetWrapper<AssociatedInternetWeatherLicenseSelective>(); } }
        public ITableWrapper<AssociatedInternetWeatherServiceSelective> AssociatedInternetWeatherServiceSelective { get { return GetWrapper<AssociatedInternetWeatherServiceSelective>(); } }
        public ITableWrapper<InternetWeatherConfig> InternetWeatherConfig { get { return GetWrapper<InternetWeatherConfig>(); } }
        public ITableWrapper<InternetService> InternetService { get { return GetWrapper<InternetService>(); } }
        public ITableWrapper<InternetServiceDetails> InternetServiceDetails { get { return GetWrapper<InternetServiceDetails>(); } }
        public ITableWrapper<AssociatedInternetServiceOverride> AssociatedInternetServiceOverride { get { return GetWrapper<AssociatedInternetServiceOverride>(); } }
        public ITableWrapper<InternetServiceOverride> InternetServiceOverride { get { return GetWrapper<InternetServiceOverride>(); } }
        public ITableWrapper<InternetServiceProvider> InternetServiceProvider { get { return GetWrapper<InternetServiceProvider>(); } }
        public ITableWrapper<InternetServiceProviderGlobal> InternetServiceProviderGlobal { get { return GetWrapper<InternetServiceProviderGlobal>(); } }
        public ITableWrapper<InvalidTestReportDataInterval> InvalidTestReportDataInterval { get { return GetWrapper<InvalidTestReportDataInterval>(); } }
        public ITableWrapper<Language> Language { get { return GetWrapper<Language>(); } }
        public ITableWrapper<LanguageString> LanguageString { get { return GetWrapper<LanguageString>(); } }
        public ITableWrapper<LightCustomReportRequest> LightCustomReportRequest { get { return GetWrapper<LightCustomReportRequest>(); } }
        public ITableWrapper<LightCustomReportRequestFilter> LightCustomReportRequestFilter { get { return GetWrapper<LightCustomReportRequestFilter>(); } }
        public ITableWrapper<LightCustomOverviewReportRequestFilter> LightCustomOverviewReportRequestFilter { get { return GetWrapper<LightCustomOverviewReportRequestFilter>(); } }
        public ITableWrapper<LightCustomReportTemplate> LightCustomReportTemplate { get { return GetWrapper<LightCustomReportTemplate>(); } }
        public ITableWrapper<LightCustomReportTemplateField> LightCustomReportTemplateField { get { return GetWrapper<LightCustomReportTemplateField>(); } }
        public ITableWrapper<LightCustomOverviewReportTemplateField> LightCustomOverviewReportTemplateField { get { return GetWrapper<LightCustomOverviewReportTemplateField>(); } }
        public ITableWrapper<LightCustomReportTemplateNonDateKey> LightCustomReportTemplateNonDateKey { get { return GetWrapper<LightCustomReportTemplateNonDateKey>(); } }
        public ITableWrapper<LocationFacility> LocationFacility { get { return GetWrapper<LocationFacility>(); } }
        public ITableWrapper<Machine> Machine { get { return GetWrapper<Machine>(); } }
        public ITableWrapper<MobileUserAlertNotification> MobileUserAlertNotification { get { return GetWrapper<MobileUserAlertNotification>(); } }
        public ITableWrapper<Model> Model { get { return GetWrapper<Model>(); } }
        public ITableWrapper<MonitorType> MonitorType { get { return GetWrapper<MonitorType>(); } }
        public ITableWrapper<NetworkSpeed> NetworkSpeed { get { return GetWrapper<NetworkSpeed>(); } }
        public ITableWrapper<NotificationGroup> NotificationGroup { get { return GetWrapper<NotificationGroup>(); } }
        public ITableWrapper<NotificationGroupContact> NotificationGroupContact { get { return GetWrapper<NotificationGroupContact>(); } }
        public ITableWrapper<NotificationGroupContactGroup> NotificationGroupContactGroup { get { return GetWrapper<NotificationGroupContactGroup>(); } }
        public ITableWrapper<NotificationBitFlag> NotificationBitFlag { get { return GetWrapper<NotificationBitFlag>(); } }
        public ITableWrapper<NotificationGroupEmail> NotificationGroupEmail { get { return GetWrapper<NotificationGroupEmail>(); } }
        public ITableWrapper<NotificationType> NotificationType { get { return GetWrapper<NotificationType>(); } }
        public ITableWrapper<ObjectType> ObjectType { get { return GetWrapper<ObjectType>(); } }
        public ITableWrapper<OperatingSystemType> OperatingSystemType { get { return GetWrapper<OperatingSystemType>(); } }
        public ITableWrapper<OperatorType> OperatorType { get { return GetWrapper<OperatorType>(); } }
        public ITableWrapper<OrganizationGlobal> OrganizationGlobal { get { return GetWrapper<OrganizationGlobal>(); } }
        public ITableWrapper<Partition> Partition { get { return GetWrapper<Partition>(); } }
        public ITableWrapper<PartitionReplicaSet> PartitionReplicaSet { get { return GetWrapper<PartitionReplicaSet>(); } }
        public ITableWrapper<PartitionTestReportMeasurementType> PartitionTestReportMeasurementType { get { return GetWrapper<PartitionTestReportMeasurementType>(); } }
        public ITableWrapper<PartitionTestReportMetricDataType> PartitionTestReportMetricDataType { get { return GetWrapper<PartitionTestReportMetricDataType>(); } }
        public ITableWrapper<PartitionTestReportMetricType> PartitionTestReportMetricType { get { return GetWrapper<PartitionTestReportMetricType>(); } }
        public ITableWrapper<PartitionTestReportType> PartitionTestReportType { get { return GetWrapper<PartitionTestReportType>(); } }
        public ITableWrapper<PushNotificationsUser> PushNotificationsUser { get { return GetWrapper<PushNotificationsUser>(); } }
        public ITableWrapper<PricingModel> PricingModel { get { return GetWrapper<PricingModel>(); } }
        public ITableWrapper<Storage> Storage { get { return GetWrapper<Storage>(); } }
        public ITableWrapper<RequestHeaderType> RequestHeaderType { get { return GetWrapper<RequestHeaderType>(); } }
        public ITableWrapper<Permission> Permission { get { return GetWrapper<Permission>(); } }
        public ITableWrapper<PermissionBitFlag> PermissionBitFlag { get { return GetWrapper<PermissionBitFlag>(); } }
        public ITableWrapper<PushApiEndpoint> PushApiEndpoint { get { return GetWrapper<PushApiEndpoint>(); } }
        public ITableWrapper<PushApiEndpointAssociation> PushApiEndpointAssociation { get { return GetWrapper<PushApiEndpointAssociation>(); } }
        public ITableWrapper<ReportTimeInterval> ReportTimeInterval { get { return GetWrapper<ReportTimeInterval>(); } }
        public ITableWrapper<Reseller> Reseller { get { return GetWrapper<Reseller>(); } }
        public ITableWrapper<RestrictedIPAccess> RestrictedIPAccess { get { return GetWrapper<RestrictedIPAccess>(); } }
        public ITableWrapper<RouterHost> RouterHost { get { return GetWrapper<RouterHost>(); } }
        public ITableWrapper<RouterHostPattern> RouterHostPattern { get { return GetWrapper<RouterHostPattern>(); } }
        public ITableWrapper<Schedule> Schedule { get { return GetWrapper<Schedule>(); } }
        public ITableWrapper<ScheduleItem> ScheduleItem { get { return GetWrapper<ScheduleItem>(); } }
        public ITableWrapper<ScheduleType> ScheduleType { get { return GetWrapper<ScheduleType>(); } }
        public ITableWrapper<Product> Product { get { return GetWrapper<Product>(); } }
        public ITableWrapper<ProductSubDomain> ProductSubDomain { get { return GetWrapper<ProductSubDomain>(); } }
        public ITableWrapper<Slo> Slo { get { return GetWrapper<Slo>(); } }
        public ITableWrapper<StatusType> StatusType { get { return GetWrapper<StatusType>(); } }
        public ITableWrapper<StringKey> StringKey { get { return GetWrapper<StringKey>(); } }
        public ITableWrapper<SyntheticLocation> SyntheticLocation { get { return GetWrapper<SyntheticLocation>(); } }
        public ITableWrapper<SyntheticLocationGroup> SyntheticLocationGroup { get { return GetWrapper<SyntheticLocationGroup>(); } }
        public ITableWrapper<SyntheticLocationGroupItem> SyntheticLocationGroupItem { get { return GetWrapper<SyntheticLocationGroupItem>(); } }
        public ITableWrapper<SyntheticMonitorSet> SyntheticMonitorSet { get { return GetWrapper<SyntheticMonitorSet>(); } }
        public ITableWrapper<SyntheticMonitorPackage> SyntheticMonitorPackage { get { return GetWrapper<SyntheticMonitorPackage>(); } }
        public ITableWrapper<SyntheticMonitorPackageSetAssociation> SyntheticMonitorPackageSetAssociation { get { return GetWrapper<SyntheticMonitorPackageSetAssociation>(); } }
        public ITableWrapper<SyntheticPopulation> SyntheticPopulation { get { return GetWrapper<SyntheticPopulation>(); } }
        public ITableWrapper<TagType> TagType { get { return GetWrapper<TagType>(); } }
        public ITableWrapper<Test> Test { get { return GetWrapper<Test>(); } }
        public ITableWrapper<TestCategory> TestCategory { get { return GetWrapper<TestCategory>(); } }
        public ITableWrapper<TestFolderType> TestFolderType { get { return GetWrapper<TestFolderType>(); } }
        public ITableWrapper<TestFolder> TestFolder { get { return GetWrapper<TestFolder>(); } }
        public ITableWrapper<TestMiniHar> TestMiniHar { get { return GetWrapper<TestMiniHar>(); } }
        public ITableWrapper<TestRequestData> TestRequestData { get { return GetWrapper<TestRequestData>(); } }
        public ITableWrapper<TestTransactionStep> TestTransactionStep { get { return GetWrapper<TestTransactionStep>(); } }
        public ITableWrapper<TestType> TestType { get { return GetWrapper<TestType>(); } }
        public ITableWrapper<PullApiLimit> PullApiLimit { get { return GetWrapper<PullApiLimit>(); } }
        public ITableWrapper<PullApiUsage> PullApiUsage { get { return GetWrapper<PullApiUsage>(); } }
        /// <summary>
        /// The same lookup rule applies: a TimeZone declared in this namespace or an enclosing one
        /// wins over System.TimeZone from the using System directive.
        /// </summary>
        public ITableWrapper<TimeZone> TimeZone { get { return GetWrapper<TimeZone>(); } }
        /// <summary>
        /// UserAccess is also the row type that InactiveClientAndDivisionUsers fills from its raw
        /// SQL by column name. A change to this entity's mapping has to suit both the table and
        /// that query's columns.
        /// </summary>
        public ITableWrapper<UserAccess> UserAccess { get { return GetWrapper<UserAccess>(); } }
        public ITableWrapper<UserFilter> UserFilter { get { return GetWrapper<UserFilter>(); } }
        public ITableWrapper<UserPasswordHistory> UserPasswordHistory { get { return GetWrapper<UserPasswordHistory>(); } }      
        public ITableWrapper<UserRole> UserRole { get { return GetWrapper<UserRole>(); } }
        public ITableWrapper<UserRolePermission> UserRolePermission { get { return GetWrapper<UserRolePermission>(); } }
        public ITableWrapper<UtilizeSettingType> UtilizeSettingType { get { return GetWrapper<UtilizeSettingType>(); } }
        public ITableWrapper<ChartTemplate> ChartTemplate { get { return GetWrapper<ChartTemplate>(); } }
        public ITableWrapper<LevelDefault> LevelDefault { get { return GetWrapper<LevelDefault>(); } }
        public ITableWrapper<InstantTest> InstantTest { get { return GetWrapper<InstantTest>(); } }
        public ITableWrapper<InstantTestItem> InstantTestItem { get { return GetWrapper<InstantTestItem>(); } }
        public ITableWrapper<Incident> Incident { get { return GetWrapper<Incident>(); } }
        public ITableWrapper<AlertNotificationView> AlertNotificationView { get { return GetWrapper<AlertNotificationView>(); } }
        public ITableWrapper<AlertNotificationItemView> AlertNotificationItemView { get { return GetWrapper<AlertNotificationItemView>(); } }
        public ITableWrapper<IncidentAlertNotification> IncidentAlertNotification { get { return GetWrapper<IncidentAlertNotification>(); } }
        public ITableWrapper<WaterfallTemplate> WaterfallTemplate { get { return GetWrapper<WaterfallTemplate>(); } }
        public ITableWrapper<DashboardRecentErrorView> DashboardRecentErrorView { get { return GetWrapper<DashboardRecentErrorView>(); } }
        /// <summary>
        /// RecentErrorView is also the element type returned by SelectRecentErrors, so its mapping
        /// has to fit both this table access and that procedure's result set.
        /// </summary>
        public ITableWrapper<RecentErrorView> RecentErrorView { get { return GetWrapper<RecentErrorView>(); } }
        public ITableWrapper<BusinessContract> BusinessContract { get { return GetWrapper<BusinessContract>(); } }
        public ITableWrapper<Continent> Continent { get { return GetWrapper<Continent>(); } }
        public ITableWrapper<SavedChart> SavedChart { get { return GetWrapper<SavedChart>(); } }
        public ITableWrapper<SavedChartFilter> SavedChartFilter { get { return GetWrapper<SavedChartFilter>(); } }
        public ITableWrapper<SavedChartField> SavedChartField { get { return GetWrapper<SavedChartField>(); } }
        public ITableWrapper<PerformanceReport> PerformanceReport { get { return GetWrapper<PerformanceReport>(); } }
        public ITableWrapper<PullApiConsumer> PullApiConsumer { get { return GetWrapper<PullApiConsumer>(); } }
        public ITableWrapper<Dashboard> Dashboard { get { return GetWrapper<Dashboard>(); } }
        public ITableWrapper<DashboardType> DashboardType { get { return GetWrapper<DashboardType>(); } }
        public ITableWrapper<Widget> Widget { get { return GetWrapper<Widget>(); } }
        public ITableWrapper<DashboardWidget> DashboardWidget { get { return GetWrapper<DashboardWidget>(); } }
        public ITableWrapper<DashboardWidgetFilter> DashboardWidgetFilter { get { return GetWrapper<DashboardWidgetFilter>(); } }
        public ITableWrapper<DashboardPublicLink> DashboardPublicLink { get { return GetWrapper<DashboardPublicLink>(); } }
        public ITableWrapper<UserAccessClientDay> UserAccessClientDay { get { return GetWrapper<UserAccessClientDay>(); } }
        public ITableWrapper<AccountActivitySummary> AccountActivitySummary { get { return GetWrapper<AccountActivitySummary>(); } }
        public ITableWrapper<MachineHardwareType> MachineHardwareType { get { return GetWrapper<MachineHardwareType>(); } }
        public ITableWrapper<MachineOperatingSystemFlavor> MachineOperatingSystemFlavor { get { return GetWrapper<MachineOperatingSystemFlavor>(); } }
        public ITableWrapper<MachineVirtualizationType> MachineVirtualizationType { get { return GetWrapper<MachineVirtualizationType>(); } }
        public ITableWrapper<ContactTestAccessRestriction> ContactTestAccessRestriction { get { return GetWrapper<ContactTestAccessRestriction>(); } }
        public ITableWrapper<IdentityProvider> IdentityProvider { get { return GetWrapper<IdentityProvider>(); } }
        public ITableWrapper<IdentityProviderAssertion> IdentityProviderAssertion { get { return GetWrapper<IdentityProviderAssertion>(); } }
        public ITableWrapper<ServiceIsDownIncident> ServiceIsDownIncident { get { return GetWrapper<ServiceIsDownIncident>(); } }
        public ITableWrapper<Visualization> Visualization { get { return GetWrapper<Visualization>(); } }
        public ITableWrapper<VisualizationAssociatedItems> VisualizationAssociatedItems { get { return GetWrapper<VisualizationAssociatedItems>(); } }
        public ITableWrapper<VisualizationScript> VisualizationScript { get { return GetWrapper<VisualizationScript>(); } }
        public ITableWrapper<NodeRunRate> NodeRunRate { get { return GetWrapper<NodeRunRate>(); } }
        public ITableWrapper<GlimpseProviderProduct> GlimpseProviderProduct { get { return GetWrapper<GlimpseProviderProduct>(); } }
        public ITableWrapper<GlimpseProvider> GlimpseProvider { get { return GetWrapper<GlimpseProvider>(); } }
        public ITableWrapper<GlimpseProviderType> GlimpseProviderType { get { return GetWrapper<GlimpseProviderType>(); } }
        public ITableWrapper<IntegrationType> IntegrationType { get { return GetWrapper<IntegrationType>(); } }
        public ITableWrapper<Integration> Integration { get { return GetWrapper<Integration>(); } }
        public ITableWrapper<AgentTroubleshootTestUrl> AgentTroubleshootTestUrl { get { return GetWrapper<AgentTroubleshootTestUrl>(); } }

        public ITableWrapper<OnPremContractLicense> OnPremContractLicense
        {
            get { return GetWrapper<OnPremContractLicense>(); }
        }

        public ITableWrapper<SyntheticAgentRejected> SyntheticAgentRejected
        {
            get { return GetWrapper<SyntheticAgentRejected>(); }
        }

        public ITableWrapper<SLAPurgeItem> SLAPurgeItem { get { return GetWrapper<SLAPurgeItem>(); } }
        public ITableWrapper<SLAPurgeItemMatch> SLAPurgeItemMatch { get { return GetWrapper<SLAPurgeItemMatch>(); } }
        public ITableWrapper<JavascriptProviderVersion> JavascriptProviderVersion { get { return GetWrapper<JavascriptProviderVersion>(); } }
        public ITableWrapper<JavascriptProviderCommand> JavascriptProviderCommand { get { return GetWrapper<JavascriptProviderCommand>(); } }
        public ITableWrapper<JavascriptProviderFilePath> JavascriptProviderFilePath { get { return GetWrapper<JavascriptProviderFilePath>(); } }
        public ITableWrapper<TestBulkUrls> TestBulkUrls { get { return GetWrapper<TestBulkUrls>(); } }
        public ITableWrapper<PointsAllocation> PointsAllocation { get { return GetWrapper<PointsAllocation>(); } }
        public ITableWrapper<TransactionScriptType> TransactionScriptType { get { return GetWrapper<TransactionScriptType>(); } }
        public ITableWrapper<TestTemplateStatusType> TestTemplateStatusType { get { return GetWrapper<TestTemplateStatusType>(); } }
        public ITableWrapper<TestTemplateApplicationGroup> TestTemplateApplicationGroup { get { return GetWrapper<TestTemplateApplicationGroup>(); } }
        public ITableWrapper<TestTemplate> TestTemplate { get { return GetWrapper<TestTemplate>(); } }
        public ITableWrapper<TestTemplateParameter> TestTemplateParameter { get { return GetWrapper<TestTemplateParameter>(); } }
        public ITableWrapper<AssociatedTestTemplateParameter> AssociatedTestTemplateParameter { get { return GetWrapper<AssociatedTestTemplateParameter>(); } }
        public ITableWrapper<TestTypeSchema> TestTypeSchema { get { return GetWrapper<TestTypeSchema>(); } }
        public ITableWrapper<AssociatedRestrictedTestTemplate> AssociatedRestrictedTestTemplate { get { return GetWrapper<AssociatedRestrictedTestTemplate>(); } }
        public ITableWrapper<LabelKey> LabelKey { get { return GetWrapper<LabelKey>(); } }
        public ITableWrapper<LabelValue> LabelValue { get { return GetWrapper<LabelValue>(); } }
        public ITableWrapper<AssociatedLabelValue> AssociatedLabelValue { get { return GetWrapper<AssociatedLabelValue>(); } }

        public ITableWrapper<TestModuleDisplayPreferences> TestModuleDisplayPreferences
        {
            get { return GetWrapper<TestModuleDisplayPreferences>(); }
        }
        public ITableWrapper<FavoriteSmartboard> FavoriteSmartboard { get { return GetWrapper<FavoriteSmartboard>(); } }
        public ITableWrapper<GlimpsePageViews> GlimpsePageViews { get { return GetWrapper<GlimpsePageViews>(); } }
        public ITableWrapper<Smartboard> Smartboard { get { return GetWrapper<Smartboard>(); } }
        public ITableWrapper<WptScheduleInterval> WptScheduleInterval { get { return GetWrapper<WptScheduleInterval>(); } }
        public ITableWrapper<WptFolder> WptFolder { get { return GetWrapper<WptFolder>(); } }
        public ITableWrapper<WptDeviceType> WptDeviceType { get { return GetWrapper<WptDeviceType>(); } }
        public ITableWrapper<WptBrowserType> WptBrowserType { get { return GetWrapper<WptBrowserType>(); } }
        public ITableWrapper<WptDeviceResolutionType> WptDeviceResolutionType { get { return GetWrapper<WptDeviceResolutionType>(); } }
        public ITableWrapper<WptConnectionType> WptConnectionType { get { return GetWrapper<WptConnectionType>(); } }
        public ITableWrapper<WptDevice> WptDevice { get { return GetWrapper<WptDevice>(); } }
        public ITableWrapper<WptInstantTest> WptInstantTest { get { return GetWrapper<WptInstantTest>(); } }
        public ITableWrapper<Spotlight> Spotlight { get { return GetWrapper<Spotlight>(); } }
        public ITableWrapper<ContactRumAccessRestriction> ContactRumAccessRestriction { get { return GetWrapper<ContactRumAccessRestriction>(); } }
        public ITableWrapper<InternetServiceStackMapDataAssociation> InternetServiceStackMapDataAssociation { get { return GetWrapper<InternetServiceStackMapDataAssociation>(); } }
        public ITableWrapper<CustomInternetService> CustomInternetService { get { return GetWrapper<CustomInternetService>(); } }
        public ITableWrapper<StackMapMappedService> StackMapMappedService { get { return GetWrapper<StackMapMappedService>(); } }
        public ITableWrapper<LocationFromRtt> LocationFromRtt { get { return GetWrapper<LocationFromRtt>(); } }
        public ITableWrapper<AssociatedTracingLicense> AssociatedTracingLicense { get { return GetWrapper<AssociatedTracingLicense>(); } }
    }
}

#pragma warning restore 1591
