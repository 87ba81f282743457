/*
 * Stands in for the Hawk data context in tests, with no database behind it. A test builds an
 * instance with the default constructor, assigns DbSet objects to the properties for the entity
 * types the code under test touches, and passes it wherever an IHawkDataContext is expected. Reads
 * and writes then go straight to whichever set objects were assigned, because no member adds
 * behaviour of its own. SetupEmptyTables and SubmitChanges both have empty bodies, so every
 * unassigned property is still null after calling either of them. The only order the code needs is
 * that a set is assigned before the code under test reads that property.
 */
using Microsoft.EntityFrameworkCore;
using System;
using MivoRia.Hawk.Common.Interfaces;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Test double for IHawkDataContext. Every member is a plain auto-property or an empty method,
    /// so an instance holds only what a test assigns to it.
    /// </summary>
    public class HawkDataContextFake : IHawkDataContext
    {
        /// <summary>
        /// Static and takes the context to prepare as an argument, so it is called on an instance
        /// built elsewhere, not from inside one.
        /// </summary>
        public static void SetupEmptyTables(HawkDataContextFake context)
        {
        }

        #region IHawkDataContext Members

        /// <summary>
        /// Has no body: calling it neither saves nor rejects changes made to the sets and never
        /// throws, so tests cannot use it to confirm that anything was persisted.
        /// </summary>
        public void SubmitChanges()
        {
        }

        #endregion

        /// <summary>
        /// Only stored. It stays 0 until set, and nothing in this class reads it back.
        /// </summary>
        public int CommandTimeout { get; set; }
        /// <summary>
        /// Each set is a settable auto-property that stays null until a test assigns it. Any set a
        /// test touches must be assigned first.
        /// </summary>
        public DbSet<AgentMonitorError> AgentMonitorError { get; set; }
        /// <summary>
        /// DbSet&lt;T&gt; is abstract in EF Core, so a value for any of these properties has to be
        /// a subclass, a proxy from a mocking library, or a set taken from a real DbContext, for
        /// example through its Set&lt;T&gt;() method; this class never builds one itself.
        /// </summary>
        public DbSet<AgentTroubleshootTestUrl> AgentTroubleshootTestUrl { get; set; }
        /// <summary>
        /// Properties are independent: assigning AlertGroup does not fill AlertGroupItem or any
        /// other related set, because each property only stores its own reference and nothing here
        /// copies rows between them.
        /// </summary>
        public DbSet<AlertGroup> AlertGroup { get; set; }
        public DbSet<AlertGroupItem> AlertGroupItem { get; set; }
        public DbSet<AlertGroupItemFilter> AlertGroupItemFilter { get; set; }
        public DbSet<AlertGroupItemNotification> AlertGroupItemNotification { get; set; }
        public DbSet<AlertInstructions> AlertInstructions { get; set; }
        public DbSet<AlertMessageType> AlertMessageType { get; set; }
        public DbSet<AlertNotificationView> AlertNotificationView { get; set; }
        public DbSet<AlertSubtype> AlertSubtype { get; set; }
        public DbSet<AlertTemplate> AlertTemplate { get; set; }
        public DbSet<AlertTemplateMessage> AlertTemplateMessage { get; set; }
        public DbSet<AlertTriggerLevel> AlertTriggerLevel { get; set; }
        public DbSet<AlertTriggerType> AlertTriggerType { get; set; }
        public DbSet<AlertType> AlertType { get; set; }
        public DbSet<ApdexFrustrationRatio> ApdexFrustrationRatio { get; set; }
        public DbSet<ApdexThreshold> ApdexThreshold { get; set; }
        public DbSet<ApiPushTemplate> ApiPushTemplate { get; set; }
        /// <summary>
        /// A LINQ operator such as Where or FirstOrDefault called on an unassigned set throws
        /// ArgumentNullException from the Queryable extension, while an instance call such as Add
        /// throws NullReferenceException, so the exception type shows which kind of access reached
        /// a null set.
        /// </summary>
        public DbSet<ApplicationCheck> ApplicationCheck { get; set; }
        public DbSet<ApplicationMachine> ApplicationMachine { get; set; }
        public DbSet<ApplicationParameter> ApplicationParameter { get; set; }
        public DbSet<ApplicationType> ApplicationType { get; set; }
        public DbSet<ApplicationVersion> ApplicationVersion { get; set; }
        public DbSet<AsnGlobal> AsnGlobal { get; set; }
        public DbSet<AssociatedAdvancedSettings> AssociatedAdvancedSettings { get; set; }
        /// <summary>
        /// Association sets are stored like every other set; a test that checks both sides of a
        /// relation, such as AlertGroup and AssociatedAlertGroup, has to assign and fill both,
        /// since nothing here keeps them in step.
        /// </summary>
        public DbSet<AssociatedAlertGroup> AssociatedAlertGroup { get; set; }
        public DbSet<AssociatedApplicationParameter> AssociatedApplicationParameter { get; set; }
        public DbSet<AssociatedApplicationVersion> AssociatedApplicationVersion { get; set; }
        public DbSet<AssociatedAuthentication> AssociatedAuthentication { get; set; }
        public DbSet<AssociatedBenchmarkIndex> AssociatedBenchmarkIndex { get; set; }
        public DbSet<AssociatedCertificateData> AssociatedCertificateData { get; set; }
        public DbSet<AssociatedClickHouseCluster> AssociatedClickHouseCluster { get; set; }
        public DbSet<AssociatedEndpointScheduledTargeting> AssociatedEndpointScheduledTargeting { get; set; }
        public DbSet<AssociatedGlimpseLicense> AssociatedGlimpseLicense { get; set; }
        public DbSet<AssociatedGlimpseSiteAjaxDomain> AssociatedGlimpseSiteAjaxDomain { get; set; }
        public DbSet<AssociatedGlimpseSiteBenchmark> AssociatedGlimpseSiteBenchmark { get; set; }
        public DbSet<AssociatedInternetServiceOverride> AssociatedInternetServiceOverride { get; set; }
        public DbSet<AssociatedInternetWeatherLicense> AssociatedInternetWeatherLicense { get; set; }
        public DbSet<AssociatedInternetWeatherServicePoint> AssociatedInternetWeatherServicePoint { get; set; }
        public DbSet<AssociatedLabelValue> AssociatedLabelValue { get; set; }
        public DbSet<AssociatedModel> AssociatedModel { get; set; }
        public DbSet<AssociatedRequestHeader> AssociatedRequestHeader { get; set; }
        public DbSet<AssociatedStackMapMappedServiceGeoFilter> AssociatedStackMapMappedServiceGeoFilter { get; set; }
        public DbSet<AssociatedRestrictedTestTemplate> AssociatedRestrictedTestTemplate { get; set; }
        public DbSet<AssociatedSlo> AssociatedSlo { get; set; }
        public DbSet<AssociatedSyntheticLocation> AssociatedSyntheticLocation { get; set; }
        public DbSet<AssociatedSyntheticLocationGroup> AssociatedSyntheticLocationGroup { get; set; }
        public DbSet<AssociatedTestTemplateParameter> AssociatedTestTemplateParameter { get; set; }
        public DbSet<AssociatedProxyConfig> AssociatedProxyConfig { get; set; }
        public DbSet<Authentication> Authentication { get; set; }
        /// <summary>
        /// AvailableSeatsResult sits among the table sets and is stored exactly like them;
        /// declaration order carries no meaning and the listing is not strictly alphabetical, so
        /// find a set by name rather than by position.
        /// </summary>
        public DbSet<AvailableSeatsResult> AvailableSeatsResult { get; set; }
        public DbSet<AuthenticationMethodType> AuthenticationMethodType { get; set; }
        public DbSet<BandwidthThrottleSettings> BandwidthThrottleSettings { get; set; }
        public DbSet<BenchmarkIndex> BenchmarkIndex { get; set; }
        public DbSet<BgpPeer> BgpPeer { get; set; }
        public DbSet<BgpPeerCollector> BgpPeerCollector { get; set; }
        public DbSet<BgpPeerRegistry> BgpPeerRegistry { get; set; }
        public DbSet<BrowserType> BrowserType { get; set; }
        public DbSet<BusinessContract> BusinessContract { get; set; }
        public DbSet<BusinessLicenseContract> BusinessLicenseContract { get; set; }
        public DbSet<CaptureServerSyntheticPopulation> CaptureServerSyntheticPopulation { get; set; }
        public DbSet<Category> Category { get; set; }
        public DbSet<CertificateData> CertificateData { get; set; }
        public DbSet<ChangeLog> ChangeLog { get; set; }
        public DbSet<ChangeType> ChangeType { get; set; }
        public DbSet<ChartTemplate> ChartTemplate { get; set; }
        public DbSet<ClickHouseCluster> ClickHouseCluster { get; set; }
        /// <summary>
        /// With a set taken from a real DbContext, an entity added here stays tracked as Added in
        /// that context, because SubmitChanges in this class never calls the context's SaveChanges;
        /// a test that needs the row written must save through the real context itself.
        /// </summary>
        public DbSet<Client> Client { get; set; }
        public DbSet<ClientAgreement> ClientAgreement { get; set; }
        public DbSet<ClientAsn> ClientAsn { get; set; }
        public DbSet<ConnectionType> ConnectionType { get; set; }
        /// <summary>
        /// Local on a mock set returns whatever the mock supplies; on a set from a real context it
        /// lists the entities that context tracks, including ones added but never saved through
        /// this class.
        /// </summary>
        public DbSet<Contact> Contact { get; set; }
        public DbSet<ContactGroup> ContactGroup { get; set; }
        public DbSet<ContactGroupItem> ContactGroupItem { get; set; }
        public DbSet<ContactInvitationStatus> ContactInvitationStatus { get; set; }
        public DbSet<ContactRumAccessRestriction> ContactRumAccessRestriction { get; set; }
        public DbSet<ContactTestAccessRestriction> ContactTestAccessRestriction { get; set; }
        public DbSet<ContactTestExpirationStatus> ContactTestExpirationStatus { get; set; }
        public DbSet<ContentZone> ContentZone { get; set; }
        public DbSet<ContentZoneRule> ContentZoneRule { get; set; }
        public DbSet<Continent> Continent { get; set; }
        public DbSet<CoreWebVitalsLogNormalMetric> CoreWebVitalsLogNormalMetric { get; set; }
        public DbSet<Country> Country { get; set; }
        public DbSet<CountryState> CountryState { get; set; }
        public DbSet<CountryStateCity> CountryStateCity { get; set; }
        public DbSet<CustomInternalEvent> CustomInternalEvent { get; set; }
        public DbSet<CustomInternalEventMetric> CustomInternalEventMetric { get; set; }
        public DbSet<CustomInternalMetricType> CustomInternalMetricType { get; set; }
        public DbSet<CustomInternalReport> CustomInternalReport { get; set; }
        public DbSet<CustomInternalReportEvent> CustomInternalReportEvent { get; set; }
        public DbSet<CustomInternalReportInstance> CustomInternalReportInstance { get; set; }
        public DbSet<CustomInternalSegment> CustomInternalSegment { get; set; }
        public DbSet<CustomInternalSegmentItem> CustomInternalSegmentItem { get; set; }
        public DbSet<CustomInternetService> CustomInternetService { get; set; }
        public DbSet<CustomReportDivisionHost> CustomReportDivisionHost { get; set; }
        public DbSet<CustomReportRequest> CustomReportRequest { get; set; }
        public DbSet<CustomReportRequestMetric> CustomReportRequestMetric { get; set; }
        public DbSet<CustomTestDataElement> CustomTestDataElement { get; set; }
        public DbSet<CustomTestDataElementAssociation> CustomTestDataElementAssociation { get; set; }
        /// <summary>
        /// EF Core's async query methods such as ToListAsync need a source whose provider supports
        /// async execution; a mock that forwards to a plain in-memory IQueryable makes them throw
        /// InvalidOperationException, so code under test that queries Dashboard or any other set
        /// asynchronously needs a mock built with async support.
        /// </summary>
        public DbSet<Dashboard> Dashboard { get; set; }
        public DbSet<DashboardPublicLink> DashboardPublicLink { get; set; }
        public DbSet<DashboardType> DashboardType { get; set; }
        public DbSet<DashboardWidget> DashboardWidget { get; set; }
        public DbSet<DashboardWidgetFilter> DashboardWidgetFilter { get; set; }
        public DbSet<DataView> DataView { get; set; }
        public DbSet<DataViewAssociation> DataViewAssociation { get; set; }
        public DbSet<DataViewDimension> DataViewDimension { get; set; }
        public DbSet<DataViewMetric> DataViewMetric { get; set; }
        /// <summary>
        /// Two instances share nothing on their own, but the same DbSet object may be assigned to
        /// several of them, and then rows added through one are visible through the others.
        /// </summary>
        public DbSet<Division> Division { get; set; }
        public DbSet<DivisionHost> DivisionHost { get; set; }
        public DbSet<DomainGlobal> DomainGlobal { get; set; }
        public DbSet<EmulatedPlusUserAgentType> EmulatedPlusUserAgentType { get; set; }
        public DbSet<EndpointInstantTest> EndpointInstantTest { get; set; }
        public DbSet<EndpointInstantTestItem> EndpointInstantTestItem { get; set; }
        public DbSet<FavoriteSmartboard> FavoriteSmartboard { get; set; }
        public DbSet<FileReference> FileReference { get; set; }
        public DbSet<GeographyCity> GeographyCity { get; set; }
        public DbSet<GeographyIpAddressOverride> GeographyIpAddressOverride { get; set; }
        public DbSet<GeographyIpRange> GeographyIpRange { get; set; }
        public DbSet<GlimpseEvent> GlimpseEvent { get; set; }
        public DbSet<GlimpseProvider> GlimpseProvider { get; set; }
        public DbSet<GlimpseProviderProduct> GlimpseProviderProduct { get; set; }
        public DbSet<GlimpseProviderType> GlimpseProviderType { get; set; }
        /// <summary>
        /// EF Core's Include and AsNoTracking return their source unchanged when its provider is
        /// not EF Core's own, so on a mock set they load nothing and navigation properties stay
        /// exactly as the test filled them.
        /// </summary>
        public DbSet<GlimpseSite> GlimpseSite { get; set; }
        public DbSet<GlimpseSiteBlacklistEntry> GlimpseSiteBlacklistEntry { get; set; }
        public DbSet<GlimpseSitePackage> GlimpseSitePackage { get; set; }
        public DbSet<GlimpseSitePageGroup> GlimpseSitePageGroup { get; set; }
        public DbSet<GlimpseSiteVariation> GlimpseSiteVariation { get; set; }
        public DbSet<GlimpseSonarDefaultApp> GlimpseSonarDefaultApp { get; set; }
        public DbSet<GlimpseSonarDevice> GlimpseSonarDevice { get; set; }
        public DbSet<GlimpseSonarEntity> GlimpseSonarEntity { get; set; }
        public DbSet<GlimpseSonarGroup> GlimpseSonarGroup { get; set; }
        public DbSet<GlimpseSonarLicenseContract> GlimpseSonarLicenseContract { get; set; }
        public DbSet<GlimpseSonarLocation> GlimpseSonarLocation { get; set; }
        public DbSet<GlimpseSonarLocationIpAddress> GlimpseSonarLocationIpAddress { get; set; }
        public DbSet<GlimpseSonarNetworkDevice> GlimpseSonarNetworkDevice { get; set; }
        public DbSet<GlimpseSonarNetworkDeviceIpAddress> GlimpseSonarNetworkDeviceIpAddress { get; set; }
        public DbSet<GlimpseUserAgentDetailCategory> GlimpseUserAgentDetailCategory { get; set; }
        public DbSet<GlimpseUserAgentDetailType> GlimpseUserAgentDetailType { get; set; }
        public DbSet<HostCollectionBlacklist> HostCollectionBlacklist { get; set; }
        public DbSet<IdentityProvider> IdentityProvider { get; set; }
        public DbSet<IdentityProviderAssertion> IdentityProviderAssertion { get; set; }
        /// <summary>
        /// Incident, shown with this code, has a long Id marked as a database identity; nothing in
        /// this class assigns key values, so rows a test adds keep whatever Id the test or the
        /// assigned set gives them.
        /// </summary>
        public DbSet<Incident> Incident { get; set; }
        public DbSet<IncidentAlertNotification> IncidentAlertNotification { get; set; }
        public DbSet<InstantTest> InstantTest { get; set; }
        public DbSet<InstantTestItem> InstantTestItem { get; set; }
        /// <summary>
        /// Inside this class the simple name Integration in an expression binds to this property,
        /// not the entity type, so a static member of the entity would need its qualified name
        /// here; in a type position such as DbSet&lt;Integration&gt; the name still means the type.
        /// </summary>
        public DbSet<Integration> Integration { get; set; }
        public DbSet<InternetService> InternetService { get; set; }
        public DbSet<InternetServiceDetails> InternetServiceDetails { get; set; }
        public DbSet<InternetServiceOverride> InternetServiceOverride { get; set; }
        public DbSet<InternetServiceProvider> InternetServiceProvider { get; set; }
        public DbSet<InternetServiceProviderGlobal> InternetServiceProviderGlobal { get; set; }
        public DbSet<InternetServiceRegion> InternetServiceRegion { get; set; }
        public DbSet<InternetServiceStackMapDataAssociation> InternetServiceStackMapDataAssociation { get; set; }
        public DbSet<InternetServiceType> InternetServiceType { get; set; }
        /// <summary>
        /// The property name drops the "Associated" prefix of its element type, so callers reach
        /// these rows as InternetWeatherLicenseSelective.
        /// </summary>
        public DbSet<AssociatedInternetWeatherLicenseSelective> InternetWeatherLicenseSelective { get; set; }
        /// <summary>
        /// Same naming as the line above: the property is InternetWeatherServiceSelective, while
        /// its elements are AssociatedInternetWeatherServiceSelective.
        /// </summary>
        public DbSet<AssociatedInternetWeatherServiceSelective> InternetWeatherServiceSelective { get; set; }
        public DbSet<InternetWeatherConfig> InternetWeatherConfig { get; set; }
        public DbSet<InvalidTestReportDataInterval> InvalidTestReportDataInterval { get; set; }
        public DbSet<JavascriptProviderCommand> JavascriptProviderCommand { get; set; }
        public DbSet<JavascriptProviderFilePath> JavascriptProviderFilePath { get; set; }
        public DbSet<JavascriptProviderVersion> JavascriptProviderVersion { get; set; }
        public DbSet<LabelKey> LabelKey { get; set; }
        public DbSet<LabelValue> LabelValue { get; set; }
        public DbSet<Language> Language { get; set; }
        public DbSet<LanguageString> LanguageString { get; set; }
        public DbSet<LevelDefault> LevelDefault { get; set; }
        public DbSet<LightCustomOverviewReportRequestFilter> LightCustomOverviewReportRequestFilter { get; set; }
        public DbSet<LightCustomOverviewReportTemplateField> LightCustomOverviewReportTemplateField { get; set; }
        public DbSet<LightCustomReportRequest> LightCustomReportRequest { get; set; }
        public DbSet<LightCustomReportRequestFilter> LightCustomReportRequestFilter { get; set; }
        public DbSet<LightCustomReportTemplate> LightCustomReportTemplate { get; set; }
        public DbSet<LightCustomReportTemplateField> LightCustomReportTemplateField { get; set; }
        public DbSet<LightCustomReportTemplateNonDateKey> LightCustomReportTemplateNonDateKey { get; set; }
        public DbSet<LocationFacility> LocationFacility { get; set; }
        public DbSet<LocationFromRtt> LocationFromRtt { get; set; }
        public DbSet<Machine> Machine { get; set; }
        public DbSet<MachineHardwareType> MachineHardwareType { get; set; }
        public DbSet<MachineOperatingSystemFlavor> MachineOperatingSystemFlavor { get; set; }
        public DbSet<MachineVirtualizationType> MachineVirtualizationType { get; set; }
        public DbSet<MobileUserAlertNotification> MobileUserAlertNotification { get; set; }
        /// <summary>
        /// Find on an assigned set does whatever that object's Find does; a mock returns only what
        /// it was set up to return, so a key lookup does not consult the rows the mock exposes to
        /// LINQ unless the test wires both.
        /// </summary>
        public DbSet<Model> Model { get; set; }
        public DbSet<MonitorType> MonitorType { get; set; }
        public DbSet<NetworkSpeed> NetworkSpeed { get; set; }
        public DbSet<NodeThresholdType> NodeThresholdType { get; set; }
        public DbSet<NotificationBitFlag> NotificationBitFlag { get; set; }
        public DbSet<NotificationGroup> NotificationGroup { get; set; }
        public DbSet<NotificationGroupContact> NotificationGroupContact { get; set; }
        public DbSet<NotificationGroupContactGroup> NotificationGroupContactGroup { get; set; }
        public DbSet<NotificationGroupEmail> NotificationGroupEmail { get; set; }
        public DbSet<NotificationType> NotificationType { get; set; }
        public DbSet<NotificationPhoneNumber> NotificationPhoneNumber { get; set; }
        public DbSet<ObjectStorageDetails> ObjectStorageDetails { get; set; }
        public DbSet<ObjectType> ObjectType { get; set; }
        public DbSet<OnPremContractLicense> OnPremContractLicense { get; set; }
        public DbSet<OperatingSystemType> OperatingSystemType { get; set; }
        public DbSet<OperatorType> OperatorType { get; set; }
        public DbSet<OrganizationGlobal> OrganizationGlobal { get; set; }
        /// <summary>
        /// Remove and Update on a mock set change nothing unless the mock is set up to act on them,
        /// and with a real context they only change tracking state, since SubmitChanges here never
        /// writes that state out.
        /// </summary>
        public DbSet<Partition> Partition { get; set; }
        public DbSet<PartitionReplicaSet> PartitionReplicaSet { get; set; }
        public DbSet<PartitionTestReportMeasurementType> PartitionTestReportMeasurementType { get; set; }
        public DbSet<PartitionTestReportMetricDataType> PartitionTestReportMetricDataType { get; set; }
        public DbSet<PartitionTestReportMetricType> PartitionTestReportMetricType { get; set; }
        public DbSet<PartitionTestReportType> PartitionTestReportType { get; set; }
        public DbSet<PerformanceReport> PerformanceReport { get; set; }
        public DbSet<Permission> Permission { get; set; }
        public DbSet<PermissionBitFlag> PermissionBitFlag { get; set; }
        public DbSet<PointsAllocation> PointsAllocation { get; set; }
        public DbSet<PricingModel> PricingModel { get; set; }
        public DbSet<Product> Product { get; set; }
        public DbSet<ProductSubDomain> ProductSubDomain { get; set; }
        public DbSet<ProxyConfig> ProxyConfig { get; set; }
        public DbSet<PullApiConsumer> PullApiConsumer { get; set; }
        public DbSet<PullApiLimit> PullApiLimit { get; set; }
        public DbSet<PullApiUsage> PullApiUsage { get; set; }
        public DbSet<PushApiEndpoint> PushApiEndpoint { get; set; }
        public DbSet<PushApiEndpointAssociation> PushApiEndpointAssociation { get; set; }
        public DbSet<PushNotificationsUser> PushNotificationsUser { get; set; }
        public DbSet<RegexAssociation> RegexAssociation { get; set; }
        /// <summary>
        /// SubmitChanges is not virtual, so a mocking library cannot intercept it on this class;
        /// tests check the entity objects the code under test changed, which are the test's own
        /// objects and show those changes at once.
        /// </summary>
        public DbSet<ReportTimeInterval> ReportTimeInterval { get; set; }
        public DbSet<RequestHeaderType> RequestHeaderType { get; set; }
        public DbSet<Reseller> Reseller { get; set; }
        public DbSet<RestrictedIPAccess> RestrictedIPAccess { get; set; }
        public DbSet<RouterHost> RouterHost { get; set; }
        public DbSet<RouterHostPattern> RouterHostPattern { get; set; }
        public DbSet<SavedChart> SavedChart { get; set; }
        public DbSet<SavedChartField> SavedChartField { get; set; }
        public DbSet<SavedChartFilter> SavedChartFilter { get; set; }
        /// <summary>
        /// Replacing a set partway through a test swaps the whole object: code that already read
        /// the old reference keeps using it, while later reads of the property get the new one.
        /// </summary>
        public DbSet<Schedule> Schedule { get; set; }
        public DbSet<ScheduleItem> ScheduleItem { get; set; }
        public DbSet<ScheduleType> ScheduleType { get; set; }
        public DbSet<ServiceIsDownIncident> ServiceIsDownIncident { get; set; }
        public DbSet<SLAPurgeItem> SLAPurgeItem { get; set; }
        public DbSet<SLAPurgeItemMatch> SLAPurgeItemMatch { get; set; }
        public DbSet<Slo> Slo { get; set; }
        public DbSet<Smartboard> Smartboard { get; set; }
        public DbSet<SmartboardComponent> SmartboardComponent { get; set; }
        public DbSet<SmsConfiguration> SmsConfiguration { get; set; }
        public DbSet<Spotlight> Spotlight { get; set; }
        public DbSet<StackMapMappedService> StackMapMappedService { get; set; }
        public DbSet<StackMapMappedServiceAssociation> StackMapMappedServiceAssociation { get; set; }
        public DbSet<StatusType> StatusType { get; set; }
        public DbSet<Storage> Storage { get; set; }
        public DbSet<StringKey> StringKey { get; set; }
        public DbSet<SyntheticAgentRejected> SyntheticAgentRejected { get; set; }
        /// <summary>
        /// The fake never opens a connection itself, so a set assigned from a real DbContext still
        /// queries through that context's provider and connection when enumerated.
        /// </summary>
        public DbSet<SyntheticLocation> SyntheticLocation { get; set; }
        public DbSet<SyntheticLocationGroup> SyntheticLocationGroup { get; set; }
        public DbSet<SyntheticLocationGroupItem> SyntheticLocationGroupItem { get; set; }
        public DbSet<SyntheticMonitorPackage> SyntheticMonitorPackage { get; set; }
        public DbSet<SyntheticMonitorPackageSetAssociation> SyntheticMonitorPackageSetAssociation { get; set; }
        public DbSet<SyntheticMonitorSet> SyntheticMonitorSet { get; set; }
        public DbSet<SyntheticPopulation> SyntheticPopulation { get; set; }
        public DbSet<TagType> TagType { get; set; }
        /// <summary>
        /// Nothing here disposes the assigned sets or any DbContext they come from; a test that
        /// takes sets from a real context owns that context and must dispose of it itself.
        /// </summary>
        public DbSet<Test> Test { get; set; }
        public DbSet<TestBulkUrls> TestBulkUrls { get; set; }
        public DbSet<TestCategory> TestCategory { get; set; }
        public DbSet<TestFolder> TestFolder { get; set; }
        public DbSet<TestFolderType> TestFolderType { get; set; }
        public DbSet<TestMiniHar> TestMiniHar { get; set; }
        public DbSet<TestModuleDisplayPreferences> TestModuleDisplayPreferences { get; set; }
        public DbSet<TestRequestData> TestRequestData { get; set; }
        public DbSet<TestTemplate> TestTemplate { get; set; }
        public DbSet<TestTemplateApplicationGroup> TestTemplateApplicationGroup { get; set; }
        public DbSet<TestTemplateParameter> TestTemplateParameter { get; set; }
        public DbSet<TestTemplateStatusType> TestTemplateStatusType { get; set; }
        public DbSet<TestTransactionStep> TestTransactionStep { get; set; }
        public DbSet<TestType> TestType { get; set; }
        public DbSet<TestTypeSchema> TestTypeSchema { get; set; }
        /// <summary>
        /// using System also brings System.TimeZone into scope, but C# looks up types in the
        /// enclosing namespace before imported ones, so a TimeZone declared in this namespace is
        /// the one this set holds.
        /// </summary>
        public DbSet<TimeZone> TimeZone { get; set; }
        public DbSet<TransactionScriptType> TransactionScriptType { get; set; }
        public DbSet<UserAccess> UserAccess { get; set; }
        public DbSet<UserAccessClientDay> UserAccessClientDay { get; set; }
        public DbSet<UserFilter> UserFilter { get; set; }
        public DbSet<UserPasswordHistory> UserPasswordHistory { get; set; }
        public DbSet<UserRole> UserRole { get; set; }
        public DbSet<UserRolePermission> UserRolePermission { get; set; }
        public DbSet<UtilizeSettingType> UtilizeSettingType { get; set; }
        public DbSet<Visualization> Visualization { get; set; }
        public DbSet<VisualizationAssociatedItems> VisualizationAssociatedItems { get; set; }
        public DbSet<VisualizationScript> VisualizationScript { get; set; }
        public DbSet<WaterfallTemplate> WaterfallTemplate { get; set; }
        public DbSet<Widget> Widget { get; set; }
        public DbSet<WptBrowserType> WptBrowserType { get; set; }
        public DbSet<WptConnectionType> WptConnectionType { get; set; }
        public DbSet<WptDevice> WptDevice { get; set; }
        public DbSet<WptDeviceResolutionType> WptDeviceResolutionType { get; set; }
        public DbSet<WptDeviceType> WptDeviceType { get; set; }
        public DbSet<WptFolder> WptFolder { get; set; }
        public DbSet<WptInstantTest> WptInstantTest { get; set; }
        public DbSet<WptInstantTestLegacy> WptInstantTestLegacy { get; set; }
        /// <summary>
        /// Each property name matches its element type name except InternetWeatherLicenseSelective
        /// and InternetWeatherServiceSelective, so the rows of, for example, WptScheduleInterval
        /// are reached through the property of the same name.
        /// </summary>
        public DbSet<WptScheduleInterval> WptScheduleInterval { get; set; }
    }
}
