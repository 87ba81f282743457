/*
 * Declares the data-access contract for an EF Core context: one int command-timeout setting plus
 * one DbSet property per entity type, listed mostly in alphabetical order by property name. Code
 * that holds an IHawkDataContext instead of a concrete DbContext queries through these sets and
 * stages inserts, updates and deletes on them. The queries run when their results are enumerated.
 * The staged changes reach the database only through a save on the implementing context, since no
 * save method is declared here. A three-value DatabaseGeneratedOption enum sits alongside the
 * interface.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Linq.Expressions;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Carries the same three member names with the same numeric values as the data-annotations
    /// DatabaseGeneratedOption, so an int cast converts one into the other. Inside this namespace
    /// the unqualified name finds this enum first, even in files that import
    /// System.ComponentModel.DataAnnotations.Schema at file level, because types of the enclosing
    /// namespaces are looked up before file-level using directives.
    /// </summary>
    public enum DatabaseGeneratedOption
    {
        None = 0,
        Identity = 1,
        Computed = 2
    }

    // ReSharper disable InconsistentNaming
    public interface IHawkDataContext
    {
        /// <summary>
        /// Declared as a plain int with no range checked here. How, when and in what unit it is
        /// applied to database commands is left to the implementing context, so setting it through
        /// the interface has whatever effect that class gives it.
        /// </summary>
        int CommandTimeout { get; set; }

        /// <summary>
        /// Each set is EF Core's entry point for its entity type. LINQ written against a set is
        /// turned into SQL and runs only when enumerated, while Add, Update and Remove only stage
        /// changes in the context's tracker. With tracking on, an entity loaded twice through the
        /// same context instance comes back as the same object.
        /// </summary>
        DbSet<AgentMonitorError> AgentMonitorError { get; set; }
        DbSet<AgentTroubleshootTestUrl> AgentTroubleshootTestUrl { get; set; }
        /// <summary>
        /// Every set here has a setter as well as a getter, so a test or wrapper can assign a
        /// substitute set to any of these properties; the interface puts no rule on when that may
        /// happen.
        /// </summary>
        DbSet<AlertGroup> AlertGroup { get; set; }
        DbSet<AlertGroupItem> AlertGroupItem { get; set; }
        DbSet<AlertGroupItemFilter> AlertGroupItemFilter { get; set; }
        DbSet<AlertGroupItemNotification> AlertGroupItemNotification { get; set; }
        DbSet<AlertInstructions> AlertInstructions { get; set; }
        DbSet<AlertMessageType> AlertMessageType { get; set; }
        DbSet<AlertNotificationView> AlertNotificationView { get; set; }
        DbSet<AlertSubtype> AlertSubtype { get; set; }
        DbSet<AlertTemplate> AlertTemplate { get; set; }
        DbSet<AlertTemplateMessage> AlertTemplateMessage { get; set; }
        DbSet<AlertTriggerLevel> AlertTriggerLevel { get; set; }
        DbSet<AlertTriggerType> AlertTriggerType { get; set; }
        DbSet<AlertType> AlertType { get; set; }
        /// <summary>
        /// Find on a set looks up an entity by primary key. It returns the tracked instance without
        /// a query when the context already holds it, and queries the database otherwise. This
        /// needs a key, so Find is usable only on entity types configured with one.
        /// </summary>
        DbSet<ApdexFrustrationRatio> ApdexFrustrationRatio { get; set; }
        DbSet<ApdexThreshold> ApdexThreshold { get; set; }
        DbSet<ApiPushTemplate> ApiPushTemplate { get; set; }
        /// <summary>
        /// AsNoTracking on a set gives results the context does not keep. This avoids growth of the
        /// change tracker when large lists are read only for display or export.
        /// </summary>
        DbSet<ApplicationCheck> ApplicationCheck { get; set; }
        DbSet<ApplicationMachine> ApplicationMachine { get; set; }
        DbSet<ApplicationParameter> ApplicationParameter { get; set; }
        DbSet<ApplicationType> ApplicationType { get; set; }
        DbSet<ApplicationVersion> ApplicationVersion { get; set; }
        DbSet<AsnGlobal> AsnGlobal { get; set; }
        DbSet<AssociatedAdvancedSettings> AssociatedAdvancedSettings { get; set; }
        DbSet<AssociatedAlertGroup> AssociatedAlertGroup { get; set; }
        DbSet<AssociatedApplicationParameter> AssociatedApplicationParameter { get; set; }
        DbSet<AssociatedApplicationVersion> AssociatedApplicationVersion { get; set; }
        DbSet<AssociatedAuthentication> AssociatedAuthentication { get; set; }
        DbSet<AssociatedBenchmarkIndex> AssociatedBenchmarkIndex { get; set; }
        DbSet<AssociatedCertificateData> AssociatedCertificateData { get; set; }
        DbSet<AssociatedClickHouseCluster> AssociatedClickHouseCluster { get; set; }
        DbSet<AssociatedEndpointScheduledTargeting> AssociatedEndpointScheduledTargeting { get; set; }
        DbSet<AssociatedGlimpseLicense> AssociatedGlimpseLicense { get; set; }
        DbSet<AssociatedGlimpseSiteAjaxDomain> AssociatedGlimpseSiteAjaxDomain { get; set; }
        DbSet<AssociatedGlimpseSiteBenchmark> AssociatedGlimpseSiteBenchmark { get; set; }
        DbSet<AssociatedInternetServiceOverride> AssociatedInternetServiceOverride { get; set; }
        DbSet<AssociatedInternetWeatherLicense> AssociatedInternetWeatherLicense { get; set; }
        DbSet<AssociatedInternetWeatherServicePoint> AssociatedInternetWeatherServicePoint { get; set; }
        DbSet<AssociatedLabelValue> AssociatedLabelValue { get; set; }
        DbSet<AssociatedModel> AssociatedModel { get; set; }
        DbSet<AssociatedRequestHeader> AssociatedRequestHeader { get; set; }
        DbSet<AssociatedRestrictedTestTemplate> AssociatedRestrictedTestTemplate { get; set; }
        DbSet<AssociatedSlo> AssociatedSlo { get; set; }
        DbSet<AssociatedStackMapMappedServiceGeoFilter> AssociatedStackMapMappedServiceGeoFilter { get; set; }
        DbSet<AssociatedSyntheticLocation> AssociatedSyntheticLocation { get; set; }
        DbSet<AssociatedSyntheticLocationGroup> AssociatedSyntheticLocationGroup { get; set; }
        DbSet<AssociatedTestTemplateParameter> AssociatedTestTemplateParameter { get; set; }
        /// <summary>
        /// AssociatedProxyConfig sits after the rest of the Associated block rather than in its
        /// alphabetical place. Property order in this interface has no effect on how EF Core maps
        /// the sets; it only changes where a reader finds them.
        /// </summary>
        DbSet<AssociatedProxyConfig> AssociatedProxyConfig { get; set; }
        /// <summary>
        /// When an entity type gets no table name from an attribute or model configuration, EF Core
        /// by convention names its table after the DbSet property that exposes it. Renaming a
        /// property here and in the implementing context can therefore change which table is read.
        /// </summary>
        DbSet<Authentication> Authentication { get; set; }
        DbSet<AuthenticationMethodType> AuthenticationMethodType { get; set; }
        DbSet<BandwidthThrottleSettings> BandwidthThrottleSettings { get; set; }
        DbSet<BenchmarkIndex> BenchmarkIndex { get; set; }
        DbSet<BgpPeer> BgpPeer { get; set; }
        DbSet<BgpPeerCollector> BgpPeerCollector { get; set; }
        DbSet<BgpPeerRegistry> BgpPeerRegistry { get; set; }
        DbSet<BrowserType> BrowserType { get; set; }
        DbSet<BusinessContract> BusinessContract { get; set; }
        DbSet<BusinessLicenseContract> BusinessLicenseContract { get; set; }
        DbSet<CaptureServerSyntheticPopulation> CaptureServerSyntheticPopulation { get; set; }
        DbSet<Category> Category { get; set; }
        DbSet<CertificateData> CertificateData { get; set; }
        DbSet<ChangeLog> ChangeLog { get; set; }
        DbSet<ChangeType> ChangeType { get; set; }
        DbSet<ChartTemplate> ChartTemplate { get; set; }
        DbSet<ClickHouseCluster> ClickHouseCluster { get; set; }
        /// <summary>
        /// An entity added through a set gets its store-generated key only after the save on the
        /// implementing context succeeds. Until then, such a key property holds a temporary or
        /// default value and should not be handed to other code as a real identifier.
        /// </summary>
        DbSet<Client> Client { get; set; }
        DbSet<ClientAgreement> ClientAgreement { get; set; }
        DbSet<ClientAsn> ClientAsn { get; set; }
        DbSet<ConnectionType> ConnectionType { get; set; }
        DbSet<Contact> Contact { get; set; }
        DbSet<ContactGroup> ContactGroup { get; set; }
        DbSet<ContactGroupItem> ContactGroupItem { get; set; }
        DbSet<ContactInvitationStatus> ContactInvitationStatus { get; set; }
        DbSet<ContactRumAccessRestriction> ContactRumAccessRestriction { get; set; }
        DbSet<ContactTestAccessRestriction> ContactTestAccessRestriction { get; set; }
        DbSet<ContactTestExpirationStatus> ContactTestExpirationStatus { get; set; }
        DbSet<ContentZone> ContentZone { get; set; }
        DbSet<ContentZoneRule> ContentZoneRule { get; set; }
        DbSet<Continent> Continent { get; set; }
        DbSet<CoreWebVitalsLogNormalMetric> CoreWebVitalsLogNormalMetric { get; set; }
        DbSet<Country> Country { get; set; }
        DbSet<CountryState> CountryState { get; set; }
        DbSet<CountryStateCity> CountryStateCity { get; set; }
        DbSet<CustomInternalEvent> CustomInternalEvent { get; set; }
        DbSet<CustomInternalEventMetric> CustomInternalEventMetric { get; set; }
        DbSet<CustomInternalMetricType> CustomInternalMetricType { get; set; }
        DbSet<CustomInternalReport> CustomInternalReport { get; set; }
        DbSet<CustomInternalReportEvent> CustomInternalReportEvent { get; set; }
        DbSet<CustomInternalReportInstance> CustomInternalReportInstance { get; set; }
        DbSet<CustomInternalSegment> CustomInternalSegment { get; set; }
        DbSet<CustomInternalSegmentItem> CustomInternalSegmentItem { get; set; }
        DbSet<CustomInternetService> CustomInternetService { get; set; }
        DbSet<CustomReportDivisionHost> CustomReportDivisionHost { get; set; }
        DbSet<CustomReportRequest> CustomReportRequest { get; set; }
        DbSet<CustomReportRequestMetric> CustomReportRequestMetric { get; set; }
        DbSet<CustomTestDataElement> CustomTestDataElement { get; set; }
        DbSet<CustomTestDataElementAssociation> CustomTestDataElementAssociation { get; set; }
        /// <summary>
        /// A new entity type needs a property here and a matching one on every implementing class,
        /// since each interface member must be implemented. Placing it in alphabetical order of the
        /// property name keeps the list searchable.
        /// </summary>
        DbSet<Dashboard> Dashboard { get; set; }
        DbSet<DashboardPublicLink> DashboardPublicLink { get; set; }
        DbSet<DashboardType> DashboardType { get; set; }
        DbSet<DashboardWidget> DashboardWidget { get; set; }
        DbSet<DashboardWidgetFilter> DashboardWidgetFilter { get; set; }
        DbSet<DataView> DataView { get; set; }
        DbSet<DataViewAssociation> DataViewAssociation { get; set; }
        DbSet<DataViewDimension> DataViewDimension { get; set; }
        DbSet<DataViewMetric> DataViewMetric { get; set; }
        DbSet<Division> Division { get; set; }
        DbSet<DivisionHost> DivisionHost { get; set; }
        DbSet<DomainGlobal> DomainGlobal { get; set; }
        DbSet<EmulatedPlusUserAgentType> EmulatedPlusUserAgentType { get; set; }
        DbSet<EndpointInstantTest> EndpointInstantTest { get; set; }
        DbSet<EndpointInstantTestItem> EndpointInstantTestItem { get; set; }
        DbSet<FavoriteSmartboard> FavoriteSmartboard { get; set; }
        DbSet<FileReference> FileReference { get; set; }
        DbSet<GeographyCity> GeographyCity { get; set; }
        DbSet<GeographyIpAddressOverride> GeographyIpAddressOverride { get; set; }
        DbSet<GeographyIpRange> GeographyIpRange { get; set; }
        DbSet<GlimpseEvent> GlimpseEvent { get; set; }
        DbSet<GlimpseProvider> GlimpseProvider { get; set; }
        DbSet<GlimpseProviderProduct> GlimpseProviderProduct { get; set; }
        DbSet<GlimpseProviderType> GlimpseProviderType { get; set; }
        DbSet<GlimpseSite> GlimpseSite { get; set; }
        DbSet<GlimpseSiteBlacklistEntry> GlimpseSiteBlacklistEntry { get; set; }
        DbSet<GlimpseSitePackage> GlimpseSitePackage { get; set; }
        DbSet<GlimpseSitePageGroup> GlimpseSitePageGroup { get; set; }
        DbSet<GlimpseSiteVariation> GlimpseSiteVariation { get; set; }
        DbSet<GlimpseSonarDefaultApp> GlimpseSonarDefaultApp { get; set; }
        DbSet<GlimpseSonarDevice> GlimpseSonarDevice { get; set; }
        DbSet<GlimpseSonarEntity> GlimpseSonarEntity { get; set; }
        DbSet<GlimpseSonarGroup> GlimpseSonarGroup { get; set; }
        DbSet<GlimpseSonarLicenseContract> GlimpseSonarLicenseContract { get; set; }
        DbSet<GlimpseSonarLocation> GlimpseSonarLocation { get; set; }
        DbSet<GlimpseSonarLocationIpAddress> GlimpseSonarLocationIpAddress { get; set; }
        DbSet<GlimpseSonarNetworkDevice> GlimpseSonarNetworkDevice { get; set; }
        DbSet<GlimpseSonarNetworkDeviceIpAddress> GlimpseSonarNetworkDeviceIpAddress { get; set; }
        DbSet<GlimpseUserAgentDetailCategory> GlimpseUserAgentDetailCategory { get; set; }
        DbSet<GlimpseUserAgentDetailType> GlimpseUserAgentDetailType { get; set; }
        DbSet<HostCollectionBlacklist> HostCollectionBlacklist { get; set; }
        DbSet<IdentityProvider> IdentityProvider { get; set; }
        DbSet<IdentityProviderAssertion> IdentityProviderAssertion { get; set; }
        /// <summary>
        /// Remove on a set only marks an entity Deleted. On save, dependent rows reached through
        /// other sets may be deleted, blocked or left pointing nowhere, depending on how the
        /// relationships are configured in the model.
        /// </summary>
        DbSet<Incident> Incident { get; set; }
        DbSet<IncidentAlertNotification> IncidentAlertNotification { get; set; }
        DbSet<InstantTest> InstantTest { get; set; }
        DbSet<InstantTestItem> InstantTestItem { get; set; }
        DbSet<Integration> Integration { get; set; }
        DbSet<InternetService> InternetService { get; set; }
        DbSet<InternetServiceDetails> InternetServiceDetails { get; set; }
        DbSet<InternetServiceOverride> InternetServiceOverride { get; set; }
        DbSet<InternetServiceProvider> InternetServiceProvider { get; set; }
        DbSet<InternetServiceProviderGlobal> InternetServiceProviderGlobal { get; set; }
        DbSet<InternetServiceRegion> InternetServiceRegion { get; set; }
        DbSet<InternetServiceStackMapDataAssociation> InternetServiceStackMapDataAssociation { get; set; }
        DbSet<InternetServiceType> InternetServiceType { get; set; }
        /// <summary>
        /// Property name and entity type differ here: the set is InternetWeatherLicenseSelective
        /// while its type is AssociatedInternetWeatherLicenseSelective. Under the table-naming
        /// convention the property name, not the type name, decides the table unless the type
        /// overrides it.
        /// </summary>
        DbSet<AssociatedInternetWeatherLicenseSelective> InternetWeatherLicenseSelective { get; set; }
        /// <summary>
        /// The same split as the line above applies here, with property
        /// InternetWeatherServiceSelective exposing type AssociatedInternetWeatherServiceSelective.
        /// Both properties take the alphabetical place of their property names, not of their types.
        /// </summary>
        DbSet<AssociatedInternetWeatherServiceSelective> InternetWeatherServiceSelective { get; set; }
        DbSet<InternetWeatherConfig> InternetWeatherConfig { get; set; }
        DbSet<InvalidTestReportDataInterval> InvalidTestReportDataInterval { get; set; }
        DbSet<JavascriptProviderCommand> JavascriptProviderCommand { get; set; }
        DbSet<JavascriptProviderFilePath> JavascriptProviderFilePath { get; set; }
        DbSet<JavascriptProviderVersion> JavascriptProviderVersion { get; set; }
        DbSet<LabelKey> LabelKey { get; set; }
        DbSet<LabelValue> LabelValue { get; set; }
        DbSet<Language> Language { get; set; }
        DbSet<LanguageString> LanguageString { get; set; }
        DbSet<LevelDefault> LevelDefault { get; set; }
        DbSet<LightCustomOverviewReportRequestFilter> LightCustomOverviewReportRequestFilter { get; set; }
        DbSet<LightCustomOverviewReportTemplateField> LightCustomOverviewReportTemplateField { get; set; }
        DbSet<LightCustomReportRequest> LightCustomReportRequest { get; set; }
        DbSet<LightCustomReportRequestFilter> LightCustomReportRequestFilter { get; set; }
        DbSet<LightCustomReportTemplate> LightCustomReportTemplate { get; set; }
        DbSet<LightCustomReportTemplateField> LightCustomReportTemplateField { get; set; }
        DbSet<LightCustomReportTemplateNonDateKey> LightCustomReportTemplateNonDateKey { get; set; }
        DbSet<LocationFacility> LocationFacility { get; set; }
        DbSet<LocationFromRtt> LocationFromRtt { get; set; }
        DbSet<Machine> Machine { get; set; }
        DbSet<MachineHardwareType> MachineHardwareType { get; set; }
        DbSet<MachineOperatingSystemFlavor> MachineOperatingSystemFlavor { get; set; }
        DbSet<MachineVirtualizationType> MachineVirtualizationType { get; set; }
        DbSet<MobileUserAlertNotification> MobileUserAlertNotification { get; set; }
        /// <summary>
        /// An implementing DbContext subclass cannot expose this as a plain public property named
        /// Model, because DbContext already has a Model property returning the IModel metadata. It
        /// must either hide that member with new or implement this one explicitly. Depending on
        /// which is chosen, code holding the concrete class or a DbContext reference may see the
        /// metadata instead of the set.
        /// </summary>
        DbSet<Model> Model { get; set; }
        DbSet<MonitorType> MonitorType { get; set; }
        DbSet<NetworkSpeed> NetworkSpeed { get; set; }
        DbSet<NodeThresholdType> NodeThresholdType { get; set; }
        DbSet<NotificationBitFlag> NotificationBitFlag { get; set; }
        DbSet<NotificationGroup> NotificationGroup { get; set; }
        DbSet<NotificationGroupContact> NotificationGroupContact { get; set; }
        DbSet<NotificationGroupContactGroup> NotificationGroupContactGroup { get; set; }
        DbSet<NotificationGroupEmail> NotificationGroupEmail { get; set; }
        DbSet<NotificationPhoneNumber> NotificationPhoneNumber { get; set; }
        DbSet<NotificationType> NotificationType { get; set; }
        DbSet<ObjectStorageDetails> ObjectStorageDetails { get; set; }
        DbSet<ObjectType> ObjectType { get; set; }
        DbSet<OnPremContractLicense> OnPremContractLicense { get; set; }
        DbSet<OperatingSystemType> OperatingSystemType { get; set; }
        DbSet<OperatorType> OperatorType { get; set; }
        DbSet<OrganizationGlobal> OrganizationGlobal { get; set; }
        DbSet<Partition> Partition { get; set; }
        DbSet<PartitionReplicaSet> PartitionReplicaSet { get; set; }
        DbSet<PartitionTestReportMeasurementType> PartitionTestReportMeasurementType { get; set; }
        DbSet<PartitionTestReportMetricDataType> PartitionTestReportMetricDataType { get; set; }
        DbSet<PartitionTestReportMetricType> PartitionTestReportMetricType { get; set; }
        DbSet<PartitionTestReportType> PartitionTestReportType { get; set; }
        DbSet<PerformanceReport> PerformanceReport { get; set; }
        DbSet<Permission> Permission { get; set; }
        DbSet<PermissionBitFlag> PermissionBitFlag { get; set; }
        DbSet<PointsAllocation> PointsAllocation { get; set; }
        DbSet<PricingModel> PricingModel { get; set; }
        DbSet<Product> Product { get; set; }
        DbSet<ProductSubDomain> ProductSubDomain { get; set; }
        DbSet<ProxyConfig> ProxyConfig { get; set; }
        DbSet<PullApiConsumer> PullApiConsumer { get; set; }
        DbSet<PullApiLimit> PullApiLimit { get; set; }
        DbSet<PullApiUsage> PullApiUsage { get; set; }
        DbSet<PushApiEndpoint> PushApiEndpoint { get; set; }
        DbSet<PushApiEndpointAssociation> PushApiEndpointAssociation { get; set; }
        DbSet<PushNotificationsUser> PushNotificationsUser { get; set; }
        DbSet<RegexAssociation> RegexAssociation { get; set; }
        DbSet<ReportTimeInterval> ReportTimeInterval { get; set; }
        DbSet<RequestHeaderType> RequestHeaderType { get; set; }
        DbSet<Reseller> Reseller { get; set; }
        DbSet<RestrictedIPAccess> RestrictedIPAccess { get; set; }
        DbSet<RouterHost> RouterHost { get; set; }
        DbSet<RouterHostPattern> RouterHostPattern { get; set; }
        DbSet<SavedChart> SavedChart { get; set; }
        DbSet<SavedChartField> SavedChartField { get; set; }
        DbSet<SavedChartFilter> SavedChartFilter { get; set; }
        DbSet<Schedule> Schedule { get; set; }
        DbSet<ScheduleItem> ScheduleItem { get; set; }
        DbSet<ScheduleType> ScheduleType { get; set; }
        DbSet<ServiceIsDownIncident> ServiceIsDownIncident { get; set; }
        DbSet<SLAPurgeItem> SLAPurgeItem { get; set; }
        DbSet<SLAPurgeItemMatch> SLAPurgeItemMatch { get; set; }
        DbSet<Slo> Slo { get; set; }
        DbSet<Smartboard> Smartboard { get; set; }
        DbSet<SmartboardComponent> SmartboardComponent { get; set; }
        DbSet<SmsConfiguration> SmsConfiguration { get; set; }
        DbSet<Spotlight> Spotlight { get; set; }
        DbSet<StackMapMappedService> StackMapMappedService { get; set; }
        DbSet<StackMapMappedServiceAssociation> StackMapMappedServiceAssociation { get; set; }
        DbSet<StatusType> StatusType { get; set; }
        DbSet<Storage> Storage { get; set; }
        DbSet<StringKey> StringKey { get; set; }
        DbSet<SyntheticAgentRejected> SyntheticAgentRejected { get; set; }
        DbSet<SyntheticLocation> SyntheticLocation { get; set; }
        DbSet<SyntheticLocationGroup> SyntheticLocationGroup { get; set; }
        DbSet<SyntheticLocationGroupItem> SyntheticLocationGroupItem { get; set; }
        DbSet<SyntheticMonitorPackage> SyntheticMonitorPackage { get; set; }
        DbSet<SyntheticMonitorPackageSetAssociation> SyntheticMonitorPackageSetAssociation { get; set; }
        DbSet<SyntheticMonitorSet> SyntheticMonitorSet { get; set; }
        DbSet<SyntheticPopulation> SyntheticPopulation { get; set; }
        DbSet<TagType> TagType { get; set; }
        /// <summary>
        /// Querying this set together with another set in one LINQ expression, for example a join,
        /// is translated into a single SQL statement only when both sets come from the same context
        /// instance.
        /// </summary>
        DbSet<Test> Test { get; set; }
        DbSet<TestBulkUrls> TestBulkUrls { get; set; }
        DbSet<TestCategory> TestCategory { get; set; }
        DbSet<TestFolder> TestFolder { get; set; }
        DbSet<TestFolderType> TestFolderType { get; set; }
        DbSet<TestMiniHar> TestMiniHar { get; set; }
        DbSet<TestModuleDisplayPreferences> TestModuleDisplayPreferences { get; set; }
        DbSet<TestRequestData> TestRequestData { get; set; }
        DbSet<TestTemplate> TestTemplate { get; set; }
        DbSet<TestTemplateApplicationGroup> TestTemplateApplicationGroup { get; set; }
        DbSet<TestTemplateParameter> TestTemplateParameter { get; set; }
        DbSet<TestTemplateStatusType> TestTemplateStatusType { get; set; }
        DbSet<TestTransactionStep> TestTransactionStep { get; set; }
        DbSet<TestType> TestType { get; set; }
        DbSet<TestTypeSchema> TestTypeSchema { get; set; }
        /// <summary>
        /// The element type resolves to a TimeZone declared in this namespace or an enclosing one,
        /// because System is not imported in this file. Even in files of this namespace that do
        /// import System, the namespace's own type is found before System.TimeZone.
        /// </summary>
        DbSet<TimeZone> TimeZone { get; set; }
        DbSet<TransactionScriptType> TransactionScriptType { get; set; }
        /// <summary>
        /// A DbContext instance, and so every set reached through one implementation of this
        /// interface, must not run two operations at once. Each async call on it should be awaited
        /// before the next one starts.
        /// </summary>
        DbSet<UserAccess> UserAccess { get; set; }
        DbSet<UserAccessClientDay> UserAccessClientDay { get; set; }
        DbSet<UserFilter> UserFilter { get; set; }
        DbSet<UserPasswordHistory> UserPasswordHistory { get; set; }
        DbSet<UserRole> UserRole { get; set; }
        DbSet<UserRolePermission> UserRolePermission { get; set; }
        DbSet<UtilizeSettingType> UtilizeSettingType { get; set; }
        DbSet<Visualization> Visualization { get; set; }
        DbSet<VisualizationAssociatedItems> VisualizationAssociatedItems { get; set; }
        DbSet<VisualizationScript> VisualizationScript { get; set; }
        DbSet<WaterfallTemplate> WaterfallTemplate { get; set; }
        DbSet<Widget> Widget { get; set; }
        /// <summary>
        /// The sets prefixed Wpt close the list, running in alphabetical order from WptBrowserType
        /// to WptScheduleInterval.
        /// </summary>
        DbSet<WptBrowserType> WptBrowserType { get; set; }
        DbSet<WptConnectionType> WptConnectionType { get; set; }
        DbSet<WptDevice> WptDevice { get; set; }
        DbSet<WptDeviceResolutionType> WptDeviceResolutionType { get; set; }
        DbSet<WptDeviceType> WptDeviceType { get; set; }
        DbSet<WptFolder> WptFolder { get; set; }
        DbSet<WptInstantTest> WptInstantTest { get; set; }
        DbSet<WptInstantTestLegacy> WptInstantTestLegacy { get; set; }
        DbSet<WptScheduleInterval> WptScheduleInterval { get; set; }
    }
}
