using System.Data;
using System.Linq;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Satisfies IHawkDataContext with no-op members and nullable table slots, so code written
    /// against the interface can run without a database connection; each member below either
    /// discards its input or returns a fixed value.
    /// </summary>
    public class HawkDataContextFake : IHawkDataContext
    {
        #region public DataContext implementation
            
        /// <summary>
        /// The getter is hard-wired to false and the setter discards its value, so setting true and
        /// reading back still yields false.
        /// </summary>
        public bool ObjectTrackingEnabled { get => false; set { } }
        /// <summary>
        /// Returns null rather than a collection; no conflicts are ever recorded, because
        /// SubmitChanges never runs anything.
        /// </summary>
        public System.Data.Linq.ChangeConflictCollection ChangeConflicts => null;

        /// <summary>
        /// Does nothing and throws nothing, so nothing a caller changed is persisted or checked by
        /// this call.
        /// </summary>
        public void SubmitChanges(){}

        /// <summary>
        /// Same as the parameterless overload: failureMode is ignored and no conflict handling
        /// takes place.
        /// </summary>
        public void SubmitChanges(System.Data.Linq.ConflictMode failureMode){}

        /// <summary>
        /// Generic table lookup is not supported; callers must go through the typed table
        /// properties below.
        /// </summary>
        public System.Data.Linq.Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            // Any call reaches this throw, whatever TEntity is.
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Backing field for Transaction; it stays null until Transaction is first read or
        /// explicitly assigned.
        /// </summary>
        private IDbTransaction _transaction;
        /// <summary>
        /// The getter stores the result of ??, so the first read creates one FakeTransaction and
        /// later reads return that same instance. Assigning null makes the next read create a fresh
        /// FakeTransaction. Assigning a real IDbTransaction makes reads return it unchanged.
        /// </summary>
        public IDbTransaction Transaction { get => _transaction = _transaction ?? new FakeTransaction(); set => _transaction = value; }
        /// <summary>
        /// Plain stored value; nothing in this class reads it.
        /// </summary>
        public int CommandTimeout { get; set; }

        #endregion

        #region public ITableContext implementation

        /// <summary>
        /// Each settable ITableWrapper&lt;T&gt; property in this region is null until
        /// SetupEmptyTables runs or a caller assigns a wrapper. SetupEmptyTables picks properties
        /// by their declared type, not by their names.
        /// </summary>
        public ITableWrapper<AgentMonitorError>                            AgentMonitorError { get; set; }
        public ITableWrapper<ApdexFrustrationRatio>                        ApdexFrustrationRatio { get; set; }
        public ITableWrapper<IpAddressLocation>                            IpAddressLocation { get; set; }
        public ITableWrapper<AlertGroup>                                AlertGroup { get; set; }
        public ITableWrapper<AlertGroupItem>                            AlertGroupItem { get; set; }
        public ITableWrapper<AlertGroupItemNotification>                            AlertGroupItemNotification { get; set; }
        public ITableWrapper<AlertInstructions>                            AlertInstructions { get; set; }
        public ITableWrapper<AlertGroupItemFilter>                            AlertGroupItemFilter { get; set; }
        public ITableWrapper<AlertMessageType>                            AlertMessageType { get; set; }
        public ITableWrapper<AlertSubtype>                            AlertSubtype { get; set; }
        public ITableWrapper<AlertTemplate>                            AlertTemplate { get; set; }
        public ITableWrapper<AlertTemplateMessage>                            AlertTemplateMessage { get; set; }
        public ITableWrapper<AlertTriggerLevel>                            AlertTriggerLevel { get; set; }
        public ITableWrapper<AlertTriggerType>                            AlertTriggerType { get; set; }
        public ITableWrapper<AlertType>                                        AlertType { get; set; }
        public ITableWrapper<ApplicationCheck>                            ApplicationCheck { get; set; }
        public ITableWrapper<ApplicationMachine>                            ApplicationMachine { get; set; }
        public ITableWrapper<ApplicationParameter>                            ApplicationParameter { get; set; }
        public ITableWrapper<ApplicationType>                            ApplicationType { get; set; }
        public ITableWrapper<ApplicationVersion>                            ApplicationVersion { get; set; }
        public ITableWrapper<BandwidthThrottleSettings> BandwidthThrottleSettings { get; set; }
        public ITableWrapper<PullApiLimit> PullApiLimit { get; set; }
        public ITableWrapper<PullApiUsage> PullApiUsage { get; set; }
        public ITableWrapper<AsnGlobal> AsnGlobal { get; set; }
        public ITableWrapper<RegexAssociation> RegexAssociation { get; set; }
        public ITableWrapper<AssociatedAlertGroup>                            AssociatedAlertGroup { get; set; }
        public ITableWrapper<AssociatedApplicationParameter>                AssociatedApplicationParameter { get; set; }
        public ITableWrapper<AssociatedApplicationVersion>                AssociatedApplicationVersion { get; set; }
        public ITableWrapper<AssociatedAuthentication>                        AssociatedAuthentication { get; set; }
        public ITableWrapper<AssociatedCertificateData>                        AssociatedCertificateData { get; set; }
        /// <summary>
        /// The property name and the entity type name differ here. SetupEmptyTables matches on the
        /// ITableWrapper&lt;AssociatedEndpointScheduledTargeting&gt; type, so this property is
        /// filled like the others.
        /// </summary>
        public ITableWrapper<AssociatedEndpointScheduledTargeting>            AssociatedGlimpseSiteEndpointScheduledTargeting { get; set; }
        public ITableWrapper<AssociatedGlimpseSiteAjaxDomain> AssociatedGlimpseSiteAjaxDomain { get; set; }
        /// <summary>
        /// This property and the other get-only ones have no initializer, and the class declares no
        /// constructor. They always return null, and SetupEmptyTables skips them because they have
        /// no setter.
        /// </summary>
        public ITableWrapper<AssociatedGlimpseSiteBenchmark> AssociatedGlimpseSiteBenchmark { get; }
        public ITableWrapper<AssociatedGlimpseSiteBenchmarkItem> AssociatedGlimpseSiteBenchmarkItem { get; }
        public ITableWrapper<AssociatedAppPrivateBenchmark> AssociatedAppPrivateBenchmark { get; }
        public ITableWrapper<AssociatedModel>                                AssociatedModel { get; set; }
        public ITableWrapper<AssociatedRequestHeader>                        AssociatedRequestHeader { get; set; }
        public ITableWrapper<AssociatedSlo>                                AssociatedSlo { get; set; }
        public ITableWrapper<AssociatedSyntheticLocation>                    AssociatedSyntheticLocation { get; set; }
        public ITableWrapper<AssociatedSyntheticLocationGroup>                AssociatedSyntheticLocationGroup { get; set; }
        public ITableWrapper<SyntheticMonitorSet>                    SyntheticMonitorSet { get; set; }
        public ITableWrapper<SyntheticMonitorPackage>                    SyntheticMonitorPackage { get; set; }
        public ITableWrapper<SyntheticMonitorPackageSetAssociation>                    SyntheticMonitorPackageSetAssociation { get; set; }
        public ITableWrapper<Authentication>                                Authentication { get; set; }
        public ITableWrapper<AuthenticationMethodType>                        AuthenticationMethodType { get; set; }
        public ITableWrapper<BgpPeer>                                        BgpPeer { get; set; }
        public ITableWrapper<BgpPeerCollector>                                        BgpPeerCollector { get; set; }
        public ITableWrapper<BgpPeerRegistry>                                        BgpPeerRegistry { get; set; }
        public ITableWrapper<BrowserType>                                    BrowserType { get; set; }
        public ITableWrapper<DashboardType>                                DashboardType { get; set; }
        public ITableWrapper<CaptureServerSyntheticPopulation>                CaptureServerSyntheticPopulation { get; set; }
        public ITableWrapper<Category>                                        Category { get; set; }
        public ITableWrapper<ChangeLog>                                        ChangeLog { get; set; }
        public ITableWrapper<ChangeType>                                    ChangeType { get; set; }
        public ITableWrapper<Client>                                        Client { get; set; }
        public ITableWrapper<ClientAgreement>                                        ClientAgreement { get; set; }
        public ITableWrapper<ConnectionType>                                ConnectionType { get; set; }
        public ITableWrapper<Contact>                                        Contact { get; set; }
        public ITableWrapper<ContactGroup>                                    ContactGroup { get; set; }
        public ITableWrapper<ContactGroupItem>                                ContactGroupItem { get; set; }
        public ITableWrapper<ContactTestExpirationStatus>                    ContactTestExpirationStatus { get; set; }
        public ITableWrapper<ContactInvitationStatus>                        ContactInvitationStatus { get; set; }
        public ITableWrapper<Country>                                        Country { get; set; }
        public ITableWrapper<CountryState>                                    CountryState { get; set; }
        public ITableWrapper<CountryStateCity>                                CountryStateCity { get; set; }
        public ITableWrapper<CustomInternalEvent>                            CustomInternalEvent { get; set; }
        public ITableWrapper<CustomInternalEventMetric>                    CustomInternalEventMetric { get; set; }
        public ITableWrapper<CustomInternalMetricType>                        CustomInternalMetricType { get; set; }
        public ITableWrapper<CustomInternalReport>                            CustomInternalReport { get; set; }
        public ITableWrapper<CustomInternalReportEvent>                    CustomInternalReportEvent { get; set; }
        public ITableWrapper<CustomInternalReportInstance>                    CustomInternalReportInstance { get; set; }
        public ITableWrapper<CustomInternalSegment>                        CustomInternalSegment { get; set; }
        public ITableWrapper<CustomInternalSegmentItem>                    CustomInternalSegmentItem { get; set; }
        /// <summary>
        /// Typed as IQueryable&lt;Division&gt; rather than ITableWrapper, so SetupEmptyTables
        /// leaves it null. A test needing divisions must assign a queryable itself.
        /// </summary>
        public IQueryable<Division>                                            Division { get; set; }
        public ITableWrapper<EndpointInstantTest>                            EndpointInstantTest { get; set; }
        public ITableWrapper<EndpointInstantTestItem>                        EndpointInstantTestItem { get; set; }
        public ITableWrapper<Language>                                        Language { get; set; }
        public ITableWrapper<LanguageString>                                LanguageString { get; set; }
        public ITableWrapper<LocationFacility>                                LocationFacility { get; set; }
        public ITableWrapper<Machine>                                        Machine { get; set; }
        public ITableWrapper<MobileUserAlertNotification>                    MobileUserAlertNotification { get; set; }
        public ITableWrapper<Model>                                        Model { get; set; }
        public ITableWrapper<MonitorType>                                    MonitorType { get; set; }
        public ITableWrapper<NotificationBitFlag>                            NotificationBitFlag { get; set; }
        public ITableWrapper<NotificationGroup>                            NotificationGroup { get; set; }
        public ITableWrapper<NotificationGroupContact>                        NotificationGroupContact { get; set; }
        public ITableWrapper<NotificationGroupContactGroup>                    NotificationGroupContactGroup { get; set; }
        public ITableWrapper<NotificationGroupEmail>                        NotificationGroupEmail { get; set; }
        public ITableWrapper<NotificationType>                                NotificationType { get; set; }
        public ITableWrapper<ObjectType>                                    ObjectType { get; set; }
        public ITableWrapper<OperatingSystemType>                            OperatingSystemType { get; set; }
        public ITableWrapper<OperatorType>                                    OperatorType { get; set; }
        public ITableWrapper<Partition>                                        Partition { get; set; }
        public ITableWrapper<PartitionReplicaSet>                            PartitionReplicaSet { get; set; }
        public ITableWrapper<PartitionTestReportMeasurementType>            PartitionTestReportMeasurementType { get; set; }
        public ITableWrapper<PartitionTestReportMetricDataType>            PartitionTestReportMetricDataType { get; set; }
        public ITableWrapper<PartitionTestReportMetricType>                    PartitionTestReportMetricType { get; set; }
        public ITableWrapper<PartitionTestReportType>                        PartitionTestReportType { get; set; }
        public ITableWrapper<Permission>                                    Permission { get; set; }
        public ITableWrapper<PermissionBitFlag>                            PermissionBitFlag { get; set; }
        /// <summary>
        /// Like Division, an IQueryable property that SetupEmptyTables does not fill; it stays null
        /// unless assigned.
        /// </summary>
        public IQueryable<Product>                                            Product { get; set; }
        public ITableWrapper<ProductSubDomain>                                ProductSubDomain { get; set; }
        public ITableWrapper<PushNotificationsUser>                                PushNotificationsUser { get; set; }
        public ITableWrapper<ReportTimeInterval>                            ReportTimeInterval { get; set; }
        public ITableWrapper<RequestHeaderType>                            RequestHeaderType { get; set; }
        public ITableWrapper<Reseller>                                        Reseller { get; set; }
        public ITableWrapper<RestrictedIPAccess>                            RestrictedIPAccess { get; set; }
        public ITableWrapper<Schedule>                                        Schedule { get; set; }
        public ITableWrapper<ScheduleItem>                                    ScheduleItem { get; set; }
        public ITableWrapper<ScheduleType>                                    ScheduleType { get; set; }
        public ITableWrapper<Slo>                                            Slo { get; set; }
        public ITableWrapper<StatusType>                                    StatusType { get; set; }
        public ITableWrapper<StringKey>                                      StringKey { get; set; }
        public ITableWrapper<SyntheticLocation>                                SyntheticLocation { get; set; }
        public ITableWrapper<SyntheticLocationGroup>                        SyntheticLocationGroup { get; set; }
        public ITableWrapper<SyntheticLocationGroupItem>                    SyntheticLocationGroupItem { get; set; }
        public ITableWrapper<TagType>                                        TagType { get; set; }
        public ITableWrapper<Test>                                            Test { get; set; }
        public ITableWrapper<TestCategory>                            TestCategory { get; set; }
        public ITableWrapper<TestFolderType>                            TestFolderType { get; set; }
        public ITableWrapper<TestFolder>                            TestFolder { get; set; }
        public ITableWrapper<TestTransactionStep>                            TestTransactionStep { get; set; }
        public ITableWrapper<TestType>                                        TestType { get; set; }
        public ITableWrapper<TimeZone>                                        TimeZone { get; set; }
        public ITableWrapper<UserAccess>                                    UserAccess { get; set; }
        public ITableWrapper<UserFilter>                                    UserFilter { get; set; }
        public ITableWrapper<UserPasswordHistory>                            UserPasswordHistory { get; set; }
        public ITableWrapper<UserRole>                                        UserRole { get; set; }
        public ITableWrapper<UserRolePermission>                            UserRolePermission { get; set; }
        public ITableWrapper<UtilizeSettingType>                            UtilizeSettingType { get; set; }
        public ITableWrapper<ChartTemplate>                                ChartTemplate { get; set; }
        public ITableWrapper<LevelDefault> LevelDefault { get; set; }
        public ITableWrapper<InstantTest> InstantTest { get; set; }
        public ITableWrapper<InstantTestItem> InstantTestItem { get; set; }
        public ITableWrapper<Incident> Incident { get; set; }
        public ITableWrapper<AlertNotificationView> AlertNotificationView { get; set; }
        public ITableWrapper<AlertNotificationItemView> AlertNotificationItemView { get; set; }
        public ITableWrapper<IncidentAlertNotification> IncidentAlertNotification { get; set; }
        public ITableWrapper<CustomTestDataElement> CustomTestDataElement { get; set; }
        public ITableWrapper<CustomTestDataElementAssociation> CustomTestDataElementAssociation { get; set; }
        public ITableWrapper<InternetServiceProvider> InternetServiceProvider { get; set; }
        public ITableWrapper<GeographyCity> GeographyCity { get; set; }
        public ITableWrapper<ApdexThreshold> ApdexThreshold { get; set; }
        public ITableWrapper<DivisionHost> DivisionHost { get; set; }
        public ITableWrapper<WaterfallTemplate> WaterfallTemplate { get; set; }
        public ITableWrapper<InvalidTestReportDataInterval> InvalidTestReportDataInterval { get; set; }
        public ITableWrapper<DashboardRecentErrorView> DashboardRecentErrorView { get; set; }
        public ITableWrapper<LightCustomReportTemplateField> LightCustomReportTemplateField { get; set; }
        public ITableWrapper<LightCustomOverviewReportRequestFilter> LightCustomOverviewReportRequestFilter { get; set; }
        public ITableWrapper<LightCustomOverviewReportTemplateField> LightCustomOverviewReportTemplateField { get; set; }
        public ITableWrapper<LightCustomReportTemplateNonDateKey> LightCustomReportTemplateNonDateKey { get; set; }
        public ITableWrapper<LightCustomReportTemplate> LightCustomReportTemplate { get; set; }
        public ITableWrapper<LightCustomReportRequest> LightCustomReportRequest { get; set; }
        public ITableWrapper<RecentErrorView> RecentErrorView { get; set; }
        public ITableWrapper<BusinessContract> BusinessContract { get; set; }
        public ITableWrapper<ContentZone> ContentZone { get; set; }
        public ITableWrapper<ContentZoneRule> ContentZoneRule { get; set; }
        public ITableWrapper<TestMiniHar> TestMiniHar { get; set; }
        public ITableWrapper<LightCustomReportRequestFilter> LightCustomReportRequestFilter { get; set; }
        public ITableWrapper<Continent> Continent { get; set; }
        public ITableWrapper<SavedChart> SavedChart { get; set; }
        public ITableWrapper<SavedChartFilter> SavedChartFilter { get; set; }
        public ITableWrapper<SavedChartField> SavedChartField { get; set; }
        public ITableWrapper<PerformanceReport> PerformanceReport { get; set; }
        public ITableWrapper<GlimpseEvent> GlimpseEvent { get; set; }
        public ITableWrapper<GlimpseSite> GlimpseSite { get; set; }
        public ITableWrapper<GlimpseSitePageGroup> GlimpseSitePageGroup { get; set; }
        public ITableWrapper<GlimpseSitePackage> GlimpseSitePackage { get; set; }
        public ITableWrapper<GlimpseSiteVariation> GlimpseSiteVariation { get; set; }
        public ITableWrapper<GlimpseSonarDefaultApp> GlimpseSonarDefaultApp { get; set; }
        public ITableWrapper<GlimpseSonarEntity> GlimpseSonarEntity { get; set; }
        public ITableWrapper<GlimpseSonarGroup> GlimpseSonarGroup { get; set; }
        public ITableWrapper<GlimpseSonarLicenseContract> GlimpseSonarLicenseContract { get; set; }
        public ITableWrapper<GlimpseSonarDevice> GlimpseSonarDevice { get; set; }
        public ITableWrapper<GlimpseSonarLocation> GlimpseSonarLocation { get; set; }
        public ITableWrapper<GlimpseSonarLocationIpAddress> GlimpseSonarLocationIpAddress { get; set; }
        public ITableWrapper<GlimpseSonarNetworkDevice> GlimpseSonarNetworkDevice { get; set; }
        public ITableWrapper<GlimpseSonarNetworkDeviceIpAddress> GlimpseSonarNetworkDeviceIpAddress { get; set; }
        public ITableWrapper<BusinessLicenseContract> BusinessLicenseContract { get; set; }
        public ITableWrapper<AssociatedGlimpseLicense> AssociatedGlimpseLicense { get; set; }
        public ITableWrapper<GlimpseUserAgentDetailType> GlimpseUserAgentDetailType { get; set; }
        public ITableWrapper<InternetServiceProviderGlobal> InternetServiceProviderGlobal { get; set; }
        public ITableWrapper<DomainGlobal> DomainGlobal { get; set; }
        public ITableWrapper<OrganizationGlobal> OrganizationGlobal { get; set; }
        public ITableWrapper<PullApiConsumer> PullApiConsumer { get; set; }
        public ITableWrapper<ApiPushTemplate> ApiPushTemplate { get; set; }
        public ITableWrapper<Dashboard> Dashboard { get; set; }
        public ITableWrapper<Widget> Widget { get; set; }
        public ITableWrapper<DashboardWidget> DashboardWidget { get; set; }
        public ITableWrapper<DashboardWidgetFilter> DashboardWidgetFilter { get; set; }
        public ITableWrapper<UserAccessClientDay> UserAccessClientDay { get; set; }
        public ITableWrapper<AccountActivitySummary> AccountActivitySummary { get; set; }
        public ITableWrapper<TestRequestData> TestRequestData { get; set; }
        public ITableWrapper<DashboardPublicLink> DashboardPublicLink { get; set; }
        public ITableWrapper<BenchmarkIndex> BenchmarkIndex { get; set; }
        public ITableWrapper<AssociatedBenchmarkIndex> AssociatedBenchmarkIndex { get; set; }
        public ITableWrapper<NetworkSpeed> NetworkSpeed { get; set; }
        public ITableWrapper<CertificateData> CertificateData { get; set; }
        public ITableWrapper<PushApiEndpoint> PushApiEndpoint { get; set; }
        public ITableWrapper<PushApiEndpointAssociation> PushApiEndpointAssociation { get; set; }
        public ITableWrapper<SyntheticPopulation> SyntheticPopulation { get; set; }
        public ITableWrapper<MachineHardwareType> MachineHardwareType { get; set; }
        public ITableWrapper<MachineOperatingSystemFlavor> MachineOperatingSystemFlavor { get; set; }
        public ITableWrapper<MachineVirtualizationType> MachineVirtualizationType { get; set; }
        public ITableWrapper<ContactTestAccessRestriction> ContactTestAccessRestriction { get; set; }
        public ITableWrapper<PricingModel> PricingModel { get; set; }
        public ITableWrapper<Storage> Storage { get; set; }
        public ITableWrapper<Visualization> Visualization { get; set; }
        public ITableWrapper<VisualizationAssociatedItems> VisualizationAssociatedItems { get; set; }
        public ITableWrapper<VisualizationScript> VisualizationScript { get; set; }
        public ITableWrapper<IdentityProvider> IdentityProvider { get; set; }
        public ITableWrapper<IdentityProviderAssertion> IdentityProviderAssertion { get; set; }
        public ITableWrapper<ServiceIsDownIncident> ServiceIsDownIncident { get; set; }
        public ITableWrapper<NodeRunRate> NodeRunRate { get; set; }
        public ITableWrapper<DataView> DataView { get; set; }
        public ITableWrapper<DataViewDimension> DataViewDimension { get; set; }
        public ITableWrapper<DataViewMetric> DataViewMetric { get; set; }
        public ITableWrapper<DataViewAssociation> DataViewAssociation { get; set; }
        public ITableWrapper<GlimpseProviderProduct> GlimpseProviderProduct { get; set; }
        public ITableWrapper<GlimpseProvider> GlimpseProvider { get; set; }
        public ITableWrapper<GlimpseProviderType> GlimpseProviderType { get; set; }
        public ITableWrapper<IntegrationType> IntegrationType { get; set; }
        public ITableWrapper<Integration> Integration { get; set; }
        /// <summary>
        /// This group of get-only wrappers, from here to FileReference, always returns null; no
        /// setter exists through which SetupEmptyTables or a caller could fill them.
        /// </summary>
        public ITableWrapper<AgentTroubleshootTestUrl> AgentTroubleshootTestUrl { get; }
        public ITableWrapper<OnPremContractLicense> OnPremContractLicense { get; }
        public ITableWrapper<SyntheticAgentRejected> SyntheticAgentRejected { get; }
        public ITableWrapper<SLAPurgeItem> SLAPurgeItem { get; }
        public ITableWrapper<SLAPurgeItemMatch> SLAPurgeItemMatch { get; }
        public ITableWrapper<JavascriptProviderVersion> JavascriptProviderVersion { get; }
        public ITableWrapper<JavascriptProviderCommand> JavascriptProviderCommand { get; }
        public ITableWrapper<JavascriptProviderFilePath> JavascriptProviderFilePath { get; }
        /// <summary>
        /// Settable again, so from here SetupEmptyTables fills wrappers until the next get-only
        /// property.
        /// </summary>
        public ITableWrapper<AssociatedAdvancedSettings> AssociatedAdvancedSettings { get; set; }
        public ITableWrapper<TestBulkUrls> TestBulkUrls { get; set; }
        public ITableWrapper<PointsAllocation> PointsAllocation { get; }
        public ITableWrapper<TransactionScriptType> TransactionScriptType { get; }
        public ITableWrapper<FileReference> FileReference { get; }
        public ITableWrapper<TestTemplateStatusType> TestTemplateStatusType { get; set; }
        public ITableWrapper<TestTemplateApplicationGroup> TestTemplateApplicationGroup { get; set; }
        public ITableWrapper<TestTemplate> TestTemplate { get; set; }
        public ITableWrapper<TestTemplateParameter> TestTemplateParameter { get; set; }
        public ITableWrapper<AssociatedTestTemplateParameter> AssociatedTestTemplateParameter { get; set; }
        public ITableWrapper<TestTypeSchema> TestTypeSchema { get; set; }
        public ITableWrapper<AssociatedRestrictedTestTemplate> AssociatedRestrictedTestTemplate { get; set; }
        public ITableWrapper<LabelKey> LabelKey { get; set; }
        public ITableWrapper<LabelValue> LabelValue { get; set; }
        public ITableWrapper<AssociatedLabelValue> AssociatedLabelValue { get; set; }
        public ITableWrapper<TestModuleDisplayPreferences> TestModuleDisplayPreferences { get; set; }
        public ITableWrapper<FavoriteSmartboard> FavoriteSmartboard { get; set; }
        public ITableWrapper<GlimpsePageViews> GlimpsePageViews { get; set; }
        public ITableWrapper<Smartboard> Smartboard { get; set; }
        /// <summary>
        /// The Wpt wrappers and Spotlight below are get-only and therefore always null.
        /// </summary>
        public ITableWrapper<WptScheduleInterval> WptScheduleInterval { get; }
        public ITableWrapper<WptFolder> WptFolder { get; }
        public ITableWrapper<WptDeviceType> WptDeviceType { get; }
        public ITableWrapper<WptBrowserType> WptBrowserType { get; }
        public ITableWrapper<WptDeviceResolutionType> WptDeviceResolutionType { get; }
        public ITableWrapper<WptConnectionType> WptConnectionType { get; }
        public ITableWrapper<WptDevice> WptDevice { get; }
        public ITableWrapper<Spotlight> Spotlight { get; }
        /// <summary>
        /// Settable wrappers resume here and run to the end of the region; all of them receive an
        /// empty TableFake from SetupEmptyTables.
        /// </summary>
        public ITableWrapper<ContactRumAccessRestriction> ContactRumAccessRestriction { get; set; }
        public ITableWrapper<AssociatedInternetServiceOverride> AssociatedInternetServiceOverride { get; set; }
        public ITableWrapper<InternetServiceOverride> InternetServiceOverride { get; set; }
        public ITableWrapper<InternetWeatherConfig> InternetWeatherConfig { get; set; }
        public ITableWrapper<InternetService> InternetService { get; set; }
        public ITableWrapper<InternetServiceDetails> InternetServiceDetails { get; set; }
        public ITableWrapper<InternetServiceType> InternetServiceType { get; set; }
        public ITableWrapper<InternetServiceRegion> InternetServiceRegion { get; set; }
        public ITableWrapper<AssociatedInternetWeatherLicense> AssociatedInternetWeatherLicense { get; set; }
        public ITableWrapper<AssociatedInternetWeatherLicenseSelective> AssociatedInternetWeatherLicenseSelective { get; set; }
        public ITableWrapper<AssociatedInternetWeatherServiceSelective> AssociatedInternetWeatherServiceSelective { get; set; }
        public ITableWrapper<InternetServiceStackMapDataAssociation> InternetServiceStackMapDataAssociation { get; set; }
        public ITableWrapper<CustomInternetService> CustomInternetService { get; set; }
        public ITableWrapper<StackMapMappedService> StackMapMappedService { get; set; }
        public ITableWrapper<LocationFromRtt> LocationFromRtt { get; set; }
        public ITableWrapper<AssociatedTracingLicense> AssociatedTracingLicense { get; set; }
        #endregion

        #region public StoredProcedure implementation
        // Without ObjectMapping

        public int DeleteCustomDataAssociations(int customDataId)
        {
            // Reports 0 without touching any data; customDataId is ignored.
            return 0;
        }

        public int UpdateScheduleAssociations(int scheduleId)
        {
            // Returns 0 for every scheduleId and updates nothing.
            return 0;
        }

        public int UpdateClientFreeService(int clientId)
        {
            // Returns 0 for every clientId and updates nothing.
            return 0;
        }

        #endregion

        #region public ObjectMapping

        /// <summary>
        /// Returns null rather than an empty ISingleResult, whatever the filters, paging or time
        /// frame. No rows are ever produced.
        /// </summary>
        public System.Data.Linq.ISingleResult<AccountActivity> AccountActivity(long? divisionId, long? parentId, int? parentTypeId,
            System.DateTime timeFrame, System.DateTime? rangeEndTimeFrame, byte sortFieldId, byte sortDirectionId, byte groupByTypeId,
            int? pageStart, int? pageEnd, long? testId)
        {
            return null;
        }

        /// <summary>
        /// All filter, sort and paging arguments are ignored; the result is null, not an empty set.
        /// </summary>
        public System.Data.Linq.ISingleResult<RecentErrorView> SelectRecentErrors(long? testId, string testName, int? errorId,
            byte? testType, byte? monitorType, string nodeIdList, int divisionId, byte sortFieldId,	byte sortDirectionId, byte groupByTypeId,
            byte aggregateById, int pageStart, int pageEnd)
        {
            return null;
        }

        /// <summary>
        /// Ignores the object, interval and grouping flags and returns null.
        /// </summary>
        public System.Data.Linq.ISingleResult<PointsUsage> GetPointsUsage(byte objectTypeId, long objectId, System.DateTime reportInterval,
            bool? groupClientDataByDivision, bool? groupDivisionDataByProduct, bool? groupByReportInterval)
        {
            return null;
        }

        /// <summary>
        /// Returns null for any level and interval.
        /// </summary>
        public System.Data.Linq.ISingleResult<PointsUsage> ProductPointsUsage(byte levelTypeId, long? levelId,
            System.DateTime reportInterval)
        {
            return null;
        }

        /// <summary>
        /// Returns null for any level and interval, like ProductPointsUsage.
        /// </summary>
        public System.Data.Linq.ISingleResult<PointsUsage> DivisionPointsUsage(byte levelTypeId, long? levelId,
            System.DateTime reportInterval)
        {
            return null;
        }

        /// <summary>
        /// Returns null for any client, look-back window or object; no points are computed.
        /// </summary>
        public System.Data.Linq.ISingleResult<PointsUsage> GetRecentHoursUsedPoints(long clientId, int hourLookBack, byte objectTypeId, long objectId)
        {
            return null;
        }

        public int CreateSLAReportByDivision(int divisionId)
        {
            // Returns 0 for any divisionId and creates nothing.
            return 0;
        }

        /// <summary>
        /// The search methods here ignore id, name and pageSize and return null rather than an
        /// empty result.
        /// </summary>
        public System.Data.Linq.ISingleResult<CitySearch> CitySearch(long? id, string name, short pageSize)
        {
            return null;
        }

        public System.Data.Linq.ISingleResult<CompanySearch> CompanySearch(long? id, string name, short pageSize)
        {
            // Returns null for any search input.
            return null;
        }

        public System.Data.Linq.ISingleResult<DomainSearch> DomainSearch(long? id, string name, short pageSize)
        {
            // Returns null for any search input.
            return null;
        }

        public System.Data.Linq.ISingleResult<GlobalIspSearch> GlobalIspSearch(long? id, string name, short pageSize)
        {
            // Returns null for any search input.
            return null;
        }

        public System.Data.Linq.ISingleResult<AsnSearch> AsnSearch(long? id, string name, short pageSize)
        {
            // Returns null for any search input.
            return null;
        }

        public System.Collections.Generic.IEnumerable<UserAccess> InactiveClientAndDivisionUsers()
        {
            // Unlike the ISingleResult methods, this one returns an empty sequence, so a foreach
            // over the result runs zero times instead of meeting null.
            return Enumerable.Empty<UserAccess>();
        }

        public System.Data.Linq.ISingleResult<ChangeLogRecord> GetHawkChangeLogs(long objectId, byte objectTypeId, string excludedPropertyLocalizationConstants)
        {
            // Returns null for any object, type or excluded-property list; no change log is read.
            return null;
		}
        #endregion


        /// <summary>
        /// Fills each public, settable ITableWrapper&lt;T&gt; property of the given context with a
        /// new TableFake&lt;T&gt; over an empty List&lt;T&gt;, using reflection so new table
        /// properties are covered without editing this method. Call it before assigning any custom
        /// table, because it overwrites every matching property. For example, a wrapper set on
        /// Country before the call is replaced by an empty one.
        /// </summary>
        public static void SetupEmptyTables(HawkDataContextFake context)
        {
            // Product only names a closed type here; GetGenericTypeDefinition strips it to the
            // open ITableWrapper<>, which is then compared against each property's type.
            var emptyTableWrapperType = typeof(ITableWrapper<Product>).GetGenericTypeDefinition();
            // Open TableFake<> definition, closed per property below with that property's entity
            // type.
            var emptyTableFakeType = typeof(TableFake<Product>).GetGenericTypeDefinition();
            // Open List<> definition, used to build the empty backing list handed to each
            // TableFake.
            var listType = typeof(System.Collections.Generic.List<Product>).GetGenericTypeDefinition();

            // Reflects over HawkDataContextFake itself rather than context.GetType(), so only
            // properties declared on or inherited by this class are visited, even when a subclass
            // instance is passed.
            foreach (var property in typeof(HawkDataContextFake).GetProperties(
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                // Get-only properties cannot be assigned; PropertyInfo.SetValue would throw
                // ArgumentException for them, so they are skipped here and stay null.
                if (property.SetMethod == null)
                    continue;

                var propertyType = property.PropertyType;
                // Non-generic property types such as bool, int and IDbTransaction yield an empty
                // array here.
                var genericArguments = propertyType.GetGenericArguments();
                // The length test comes first so the || short-circuits. GetGenericTypeDefinition
                // throws InvalidOperationException on a non-generic type like bool.
                // IQueryable<Division> has one argument but a different definition, so it is
                // skipped as well. ITableWrapper<Country> passes, with Country as
                // genericArguments[0].
                if (genericArguments.Length != 1 || propertyType.GetGenericTypeDefinition() != emptyTableWrapperType)
                    continue;

                // For the Country example this builds the closed type List<Country>.
                var listWithSingleGenericType = listType.MakeGenericType(genericArguments[0]);
                // The parameterless List<T> constructor gives an empty list. Each property gets
                // its own list, so rows added to one table never appear in another.
                var list = listWithSingleGenericType.GetConstructor(System.Type.EmptyTypes).Invoke(new object[0]);

                // Closes TableFake<> over the same entity type, e.g. TableFake<Country>.
                var singleGenericTableFakeType = emptyTableFakeType.MakeGenericType(genericArguments[0]);
                // Requires TableFake<T> to keep a public constructor whose single parameter is
                // exactly List<T>. If none matches, GetConstructor returns null and the Invoke
                // call fails with NullReferenceException.
                var tableFake = singleGenericTableFakeType.GetConstructor(new[]{listWithSingleGenericType}).Invoke(new[]{list});
                // Replaces whatever the property held, including a wrapper a caller set earlier.
                property.SetValue(context, tableFake);
            }
        }

        /// <summary>
        /// Transaction that records nothing: commit, rollback and dispose are no-ops, and the
        /// object stays usable after Dispose.
        /// </summary>
        class FakeTransaction : IDbTransaction
        {
            /// <summary>
            /// Nothing is written, so there is nothing to commit; the call always succeeds.
            /// </summary>
            public void Commit()
            {
            }

            /// <summary>
            /// A new FakeConnection is created on every read, so two reads give different
            /// connection objects. Each is built with this transaction, which its parameterless
            /// BeginTransaction hands back.
            /// </summary>
            public IDbConnection Connection => new FakeConnection(this);

            /// <summary>
            /// Always reports Chaos, whatever level a caller asked for when the transaction was
            /// obtained.
            /// </summary>
            public IsolationLevel IsolationLevel => IsolationLevel.Chaos;

            /// <summary>
            /// No changes were made through this transaction, so there is nothing to undo.
            /// </summary>
            public void Rollback()
            {
            }

            /// <summary>
            /// Releases nothing; later calls to Commit or Rollback still succeed.
            /// </summary>
            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Connection object that only exists to link back to a FakeTransaction; it runs no
        /// commands and reports itself as already open.
        /// </summary>
        class FakeConnection : IDbConnection
        {
            /// <summary>
            /// Stores the transaction returned by the parameterless BeginTransaction.
            /// </summary>
            public FakeConnection(IDbTransaction fakeTransaction)
            {
                _fakeTransaction = fakeTransaction;
            }

            /// <summary>
            /// Ignores the requested level and returns a fresh FakeTransaction, not the one this
            /// connection was built with. Its IsolationLevel still reads Chaos.
            /// </summary>
            public IDbTransaction BeginTransaction(IsolationLevel il)
            {
                return new FakeTransaction();
            }

            /// <summary>
            /// Returns the stored transaction, so for a FakeTransaction tx,
            /// tx.Connection.BeginTransaction() is tx itself.
            /// </summary>
            public IDbTransaction BeginTransaction()
            {
                return _fakeTransaction;
            }

            public void ChangeDatabase(string databaseName)
            {
                // Any call throws; there is no database to switch to.
                throw new System.NotImplementedException();
            }

            /// <summary>
            /// Closing is not supported and throws, even though Open does nothing and State reports
            /// Open.
            /// </summary>
            public void Close()
            {
                throw new System.NotImplementedException();
            }

            public string ConnectionString
            {
                // Always empty; there is no connection string behind this connection.
                get => string.Empty;

                // Assignments are discarded, so reading back after a set still gives the empty
                // string.
                set
                {
                }
            }

            /// <summary>
            /// Fixed value; nothing here waits or times out.
            /// </summary>
            public int ConnectionTimeout => -1;

            /// <summary>
            /// Commands cannot be created, so no SQL can run through this connection; any call
            /// throws.
            /// </summary>
            public IDbCommand CreateCommand()
            {
                throw new System.NotImplementedException();
            }

            /// <summary>
            /// Always empty, as no database is selected.
            /// </summary>
            public string Database => string.Empty;

            /// <summary>
            /// No-op that leaves State unchanged.
            /// </summary>
            public void Open()
            {
            }

            /// <summary>
            /// Fixed at Open, so code that opens only when the connection is closed never calls
            /// Open.
            /// </summary>
            public ConnectionState State => ConnectionState.Open;

            /// <summary>
            /// Releases nothing, and the object can still be used afterwards.
            /// </summary>
            public void Dispose()
            {
            }

            /// <summary>
            /// Set once by the constructor and returned by the parameterless BeginTransaction.
            /// </summary>
            private IDbTransaction _fakeTransaction;
        }
    }
}
