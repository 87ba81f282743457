/*
 * Turns dimension ids and raw monitoring records into report dimension values. Each value is the
 * id itself, a bare name, or a "Name [id]" string built from in-memory feeder lookup jobs, enums
 * or a fixed continent table. Static methods do stateless lookups and id-to-id chains, such as
 * city to country to continent and site or test to division to client. Instance methods send every
 * name through the shared _namedKey field and keep the last feeder object found in a typed field
 * that a property exposes. The Generate* methods pick a record field by the filter's FilterType,
 * return the display value and leave the raw key in DimensionKeyFromGenerateObject, so a caller
 * reads that property after each call and before the next. Record types that don't handle a filter
 * pass it to a parent or details record, and many chains end at the record's geography data.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// To help generate dimension key object and dimension display name from glimpse data and feeder data
    /// </summary>
    public class DataViewDimensionHelper
    {
        /// <summary>
        /// Not found text
        /// </summary>
        public const string NA = "NA";

        /// <summary>
        /// Separator for KeyValue pair.
        /// </summary>
        public const char KeyValueSeparator = ':';

        /// <summary>
        /// Name shown for mobile device id 0 by both GetGlimpseMobileDeviceName overloads, with no
        /// lookup. The "[0]" form below is what full-text mode returns, matching the "Name [id]"
        /// layout used everywhere else.
        /// </summary>
        private const string FrontEndUnknownDeviceName = "Desktop";
        private const string FrontEndUnknownDeviceNameWithId = "Desktop [0]";

        /// <summary>
        /// Id 0 used wherever a lookup has nothing to go on. Country ids above 250 and missing
        /// geography data fall back to it. Being a byte, it converts implicitly to the int and long
        /// ids it stands in for.
        /// </summary>
        private static byte NotFoundId = 0;
        /// <summary>
        /// Continent id to display name. The static constructor fills it before the class is first
        /// used, and afterwards it is only read. GetContinentName uses it where other dimensions
        /// use a feeder job.
        /// </summary>
        private static IDictionary<int, string> _dictionaryContinents;

        /// <summary>
        /// Backing field for StoreKeyGenerateString. Only the version branches of the Generate*
        /// methods read it; when it is false those branches leave the dimension key untouched.
        /// </summary>
        private bool _storeKeyGenerateString;
        /// <summary>
        /// Shared output buffer for every instance name lookup. Each Get*Name method writes its
        /// result here, often by passing it by ref into a static helper, and then returns it. The
        /// value is only valid until the next instance call.
        /// </summary>
        private string _namedKey;
        /// <summary>
        /// Raw key of the last generated dimension value. GetNamedKeyAndSetDimensionObject and most
        /// Generate* branches set it. Branches that don't assign it leave the value from an earlier
        /// call in place.
        /// </summary>
        private object _dimensionKeyFromGenerateObject;

        /// <summary>
        /// Ids at or below zero set aside for ASN values. Unknown is 0, the id for which
        /// GetNameFromFeeder skips the feeder lookup.
        /// </summary>
        public enum AvailableAsnReserved : int
        {
            Unknown = 0,
            PrivateNetwork = -1, // https://www.arin.net/knowledge/address_filters.html
            NullNetwork = -2, // https://tools.ietf.org/html/rfc5735#section-1
        }

        /// <summary>
        /// Ids at or below zero set aside for internet service values, with Unknown again at 0.
        /// </summary>
        public enum AvailableInternetServiceReserved : int
        {
            Unknown = 0,
            DefaultInternetServiceForISP = -1,
        }

        /// <summary>
        /// Shape shared by the instance Get*Name(id, resetNamedKey, displayAsFullText) methods.
        /// GetNamedKeyAndSetDimensionObject can therefore take any of them as a method group and
        /// call it later.
        /// </summary>
        private delegate string GetFromId(int id, bool resetNamedKey = true, bool displayAsFullText = false);
        /// <summary>
        /// Shape of the (id, version) name methods, such as the instance
        /// GetGlimpseBrowserVersionName.
        /// </summary>
        private delegate string GetFromIdAndVersion(int id, ushort version);

        /// <summary>
        /// Builds the continent table from every AvailableContinent value. Each entry uses the enum
        /// member's own name, except the two cases below, which get a space between their words.
        /// </summary>
        static DataViewDimensionHelper()
        {
            _dictionaryContinents = new Dictionary<int, string>();
            // Capacity 15 only presizes the table; the loop adds one entry per enum value, however
            // many there are.
            _dictionaryContinents = new Dictionary<int, string>(15);
            foreach (AvailableContinent value in Enum.GetValues(typeof(AvailableContinent)))
            {
                string displayName;
                switch(value)
                {
                    case AvailableContinent.NorthAmerica:
                        displayName = "North America";
                        break;
                    case AvailableContinent.SouthAmerica:
                        displayName = "South America";
                        break;
                    default:
                        displayName = value.ToString(); // Comes from feeder, but frome enum for now until we use feeder
                        break;
                }

                // Indexer assignment rather than Add, so two enum members sharing a numeric value
                // overwrite each other instead of throwing.
                _dictionaryContinents[(int)value] = displayName;
            }
        }

        #region Static Convert/get from ID to ID/Name

        /// <summary>
        /// Chains city to country to continent. The country conversion returns 0 rather than null
        /// on a miss, so .Value is always defined. A country of 0 short-circuits to 0 without a
        /// second lookup. Example: a city in country 33 whose continent id is 4 gives 4, while an
        /// unknown city gives 0.
        /// </summary>
        public static long? ConvertCityIdToContinentId(long? cityId)
        {
            long value = ConvertCityIdToCountryId(cityId).Value;
            return 0 < value ? ConvertCountryIdToContinentId(value) : 0;
        }

        public static long? ConvertCityIdToCountryId(long? cityId)
        {
            // City ids go through AdaptId before they index the job, the same translation
            // GetDimension applies to City dimensions. A null id, a missing job instance or an
            // unknown city gives country 0. The long id is cast to int first.
            FeederCountryStateCity city = cityId.HasValue ? FeederCountryStateCityJob.Instance?[FeederCountryStateCityJob.AdaptId((int)cityId.Value)] : null;
            return city?.CountryId ?? 0;
        }

        /// <summary>
        /// Same adapted city lookup as the country conversion, but it returns the city's StateId,
        /// or 0 on any miss.
        /// </summary>
        public static long? ConvertCityIdToRegionId(long? cityId)
        {
            FeederCountryStateCity city = cityId.HasValue ? FeederCountryStateCityJob.Instance?[FeederCountryStateCityJob.AdaptId((int)cityId.Value)] : null;
            return city?.StateId ?? 0;
        }

        /// <summary>
        /// Unlike its siblings this returns null, not 0, when the id is null, the job instance is
        /// absent or the location is unknown. The id is cast to short before indexing, so only the
        /// low 16 bits of the long reach the lookup.
        /// </summary>
        public static long? ConvertLocationIdToInternetServiceRegionId(long? locationId)
        {
            FeederSyntheticLocation locationFeeder = locationId.HasValue ? FeederSyntheticLocationJob.Instance?[(short)locationId.Value] : null;
            return locationFeeder?.InternetServiceRegionId;
        }

        /// <summary>
        /// Convert CityId to respective InternetServiceRegionId
        /// </summary>
        /// <param name="cityId"></param>
        /// <returns></returns>
        public static long? ConvertCityIdToInternetServiceRegionId(long? cityId)
        {
            // Uses the geography city job, not the country/state/city job, and applies no AdaptId.
            // An unknown city gives country 0, which is still passed on to the country conversion.
            int countryId = cityId.HasValue ? FeederGeographyCityJob.Instance?[(int)cityId.Value]?.CountryId ?? 0 : 0;
            return ConvertCountryIdToInternetServiceRegionId(countryId);
        }

        /// <summary>
        /// Convert CountryId to respective InternetServiceRegionId
        /// </summary>
        /// <param name="countryId"></param>
        /// <returns></returns>
        public static long? ConvertCountryIdToInternetServiceRegionId(long? countryId)
        {
            // ValidateCountryId runs before the short cast, so an id above 250 becomes 0 before
            // the lookup. Any miss, including a null job instance, ends in region 0.
            FeederCountry country = countryId.HasValue ? FeederCountryJob.Instance?[((short)(ValidateCountryId((int)countryId.Value)))] : null;
            return (long)(country?.InternetServiceRegionId ?? 0);
        }

        public static long? ConvertCountryIdToContinentId(long? countryId)
        {
            // Same validated country lookup as the region conversion, returning the country's
            // ContinentId or 0.
            FeederCountry country = countryId.HasValue ? FeederCountryJob.Instance?[((short)(ValidateCountryId((int)countryId.Value)))] : null;
            return (long)(country?.ContinentId ?? 0);
        }

        public static long? ConvertDivisionIdToClientId(long? divisionId)
        {
            var division = divisionId.HasValue ? ReportFeederDivisionJob.Instance?[(int)divisionId.Value] : null;
            // Only a division flagged IsParentClient yields its ObjectId as the client id. Any
            // other division, a miss or a null id gives 0. Example: division 12 with
            // IsParentClient true and ObjectId 40 returns 40.
            return division != null && division.IsParentClient ? division.ObjectId : 0;
        }

        public static long? ConvertSiteIdToClientId(long? siteId)
        {
            // Site to division to client. The division conversion returns 0 rather than null on a
            // miss, so .Value is defined and 0 stops the chain before the division lookup.
            long value = ConvertSiteIdToDivisionId(siteId).Value;
            return 0 < value ? ConvertDivisionIdToClientId(value) : 0;
        }

        public static long? ConvertSiteIdToDivisionId(long? siteId)
        {
            FeederGlimpseSite site = siteId.HasValue ? FeederGlimpseSiteJob.Instance?[(int)siteId.Value] : null;
            return site?.DivisionId ?? 0;
        }

        public static long? ConvertTestIdToClientId(long? testId)
        {
            // Test to division to client, with the same 0 short-circuit as the site chain.
            long value = ConvertTestIdToDivisionId(testId).Value;
            return 0 < value ? ConvertDivisionIdToClientId(value) : 0;
        }

        /// <summary>
        /// Returns 0 if not found
        /// </summary>
        /// <param name="testId"></param>
        /// <returns></returns>
        public static long? ConvertTestIdToDivisionId(long? testId)
        {
            // The test flyweight job is keyed by long, so the test id is used without narrowing,
            // unlike most lookups in this class.
            var reportFolder = testId.HasValue ? ReportFeederTestFlyweightJob.Instance?[testId.Value] : null;
            return reportFolder?.DivisionId ?? 0;
        }

        public static long? ConvertTestIdToFolderId(long? testId)
        {
            // Same test lookup, returning the test's folder id, or 0 when the test or the job
            // instance is missing.
            var reportFolder = testId.HasValue ? ReportFeederTestFlyweightJob.Instance?[testId.Value] : null;
            return reportFolder?.TestFolderId ?? 0;
        }

        public static long? ConvertTestIdToProductId(long? testId)
        {
            // Same test lookup, returning the test's product id, or 0 on any miss.
            var reportFolder = testId.HasValue ? ReportFeederTestFlyweightJob.Instance?[testId.Value] : null;
            return reportFolder?.ProductId ?? 0;
        }

        #endregion

        /// <summary>
        /// Country ids above 250 count as not found and map to NotFoundId (0); 250 itself passes.
        /// In this byte form that covers 251 to 255. Example: 251 gives 0, 37 stays 37.
        /// </summary>
        public static byte ValidateCountryId(byte value)
        {
            return 250 < value ? NotFoundId : value;
        }

        /// <summary>
        /// Int form of the same rule. Negative ids are not above 250, so they pass through
        /// unchanged.
        /// </summary>
        public static int ValidateCountryId(int value)
        {
            return 250 < value ? NotFoundId : value;
        }

        #region Instance Properties

        /// <summary>
        /// Each of these read-only properties exposes the feeder object from the most recent
        /// matching instance lookup. It is null when that lookup missed or was skipped for id 0,
        /// because the helpers clear the out value first.
        /// </summary>
        public FeederAsnGlobal Asn => _asn;
        public FeederBgpPeer BgpPeer => _bgpPeer;
        public FeederClient Client => _client;
        public FeederContentZone ContentZone => _contentZone;
        public FeederCountry Country => _country;
        public FeederDataView DataView => _dataView;
        public FeederCountryStateCity City => _city;
        /// <summary>
        /// To set and retrive id outside of this class, use this.
        /// </summary>
        public object DimensionKeyFromGenerateObject { get => _dimensionKeyFromGenerateObject; set => _dimensionKeyFromGenerateObject = value; }
        public ReportFeederDivision Division => _division;
        public FeederDomainGlobal Domain => _domain;
        public FeederGeographyCity GeographyCity => _geographyCity;
        public FeederGlimpseProviderProduct GlimpseProviderProduct => _glimpseProviderProduct;
        public FeederGlimpseProviderType GlimpseProviderType => _glimpseProviderType;
        public FeederGlimpseProvider GlimpseProvider => _glimpseProvider;
        public FeederGlimpseSite GlimpseSite => _glimpseSite;
        public FeederGlimpseUserAgentDetailType UserAgentDetailType => _userAgentDetailType;
        public FeederInternetServiceProvider Isp => _isp;
        public FeederInternetServiceProviderGlobal IspGlobal => _ispGlobal;

        /// <summary>
        /// Exposes _namedKey, the name returned by the most recent instance lookup. Setting it
        /// affects lookups called with resetNamedKey false, which keep the earlier text on a miss.
        /// </summary>
        public string NamedKey { get => _namedKey; set => _namedKey = value; }
        public FeederOrganizationGlobal Organization => _organization;
        public FeederProduct Product => _product;
        public FeederGlimpseSonarDevice SonarDevice => _sonarDevice;
        public FeederGlimpseSonarLocation SonarLocation => _sonarLocation;
        public FeederCountryState State => _state;
        /// <summary>
        /// If set to true, version dimensions store the id and version string (e.g. 17-5) as the dimension key object.
        /// </summary>
        public bool StoreKeyGenerateString { get => _storeKeyGenerateString; set => _storeKeyGenerateString = value; }
        public FeederSyntheticLocation SyntheticLocation => _syntheticLocation;
        public FeederSyntheticLocationGroup SyntheticLocationGroup => _syntheticLocationGroup;
        public ReportFeederTestFlyweight Test => _test;
        public FeederTestFolder TestFolder => _testFolder;

        #endregion

        #region Static Methods

        /// <summary>
        /// Resolves one dimension id to the value a report cell shows. With neither display flag
        /// set it returns the id, possibly converted, as a boxed long. Otherwise enum-backed
        /// dimensions are formatted directly, and feeder-backed ones look up a name that replaces
        /// the id only if the lookup produced one. Only the version dimensions use version, and
        /// only Test uses isRealUser.
        /// </summary>
        public static object GetDimension(AvailableLightCustomReportNonDateKey dimensionType, long? id, ushort version = 0, bool displayAsFullText = false, Func<long?, long?> actionConvertIdToAnother = null, bool displayAsNameText = false, bool isRealUser = false)
        {
            // Doing this to support world-wide reporting
            if (actionConvertIdToAnother == null)
            {
                // This will be obsolete if we change world wide city to another UI control.
                if (id.HasValue)
                {
                    switch (dimensionType)
                    {
                        case AvailableLightCustomReportNonDateKey.City:
                            id = FeederCountryStateCityJob.AdaptId((int)id.Value); // Not support world wide (Report it/country/region/state)
                            break;
                        case AvailableLightCustomReportNonDateKey.Region:
                            id = FeederCountryStateJob.AdaptId((int)id.Value); // Not support world wide.
                            break;
                    }
                }
            }
            else
            {
                id = actionConvertIdToAnother(id);
            }

            // A null id, whether from the caller or from the converter, becomes 0.
            long idValue = id ?? 0;
            // Fast path: with no display flag the boxed long id is the whole answer and no feeder
            // is touched.
            if (!displayAsFullText && !displayAsNameText)
                return idValue;

            // result starts as the boxed long. Dimensions with no matching case, and feeder cases
            // whose lookup leaves name null, still return the id.
            object result = idValue;
            // Feeder keys and enums take int, so ids beyond the int range lose their high bits
            // here. Only the Test case below keeps the long.
            int intId = (int)idValue;

            // Feeder cases fill this through ref. It stays null when nothing was found and no full
            // text was asked for, and then result keeps its earlier value.
            string name = null;
            FeederAsnGlobal feederAsn;
            FeederBgpPeer feederBgpPeer;
            FeederGlimpseUserAgentDetailType feederGlimpseDevice;

            switch (dimensionType)
            {
                case AvailableLightCustomReportNonDateKey.AlertFilterType:
                    // The enum cases pass forceToNA false and honour displayAsNameText. They give
                    // the bare enum name, or "<enum name> [id]" in full text.
                    result = FormatDisplayAsFullText(intId, ((AvailableLightCustomReportNonDateKey)(ushort)intId).ToString(), false, displayAsNameText);
                    break;
                case AvailableLightCustomReportNonDateKey.PartitionMetricType:
                    result = FormatDisplayAsFullText(intId, ((AvailablePartitionTestReportMetricType)intId).ToString(), false, displayAsNameText);
                    break;
                case AvailableLightCustomReportNonDateKey.AlertNotificationLevel:
                    result = FormatDisplayAsFullText(intId, ((AvailableNotificationLevel)intId).ToString(), false, displayAsNameText);
                    break;
                case AvailableLightCustomReportNonDateKey.AlertRuleSubtype:
                    result = FormatDisplayAsFullText(intId, ((AvailableAlertSubtype)intId).ToString(), false, displayAsNameText);
                    break;
                case AvailableLightCustomReportNonDateKey.AlertRuleType:
                    result = FormatDisplayAsFullText(intId, ((AvailableAlertType)intId).ToString(), false, displayAsNameText);
                    break;
                case AvailableLightCustomReportNonDateKey.Asn:
                case AvailableLightCustomReportNonDateKey.InvalidRouteAoOASegmentGlobalAsnId:
                case AvailableLightCustomReportNonDateKey.PeakAoOASegmentGlobalAsnId:
                    // Three dimensions share the global ASN job. GetNameFromFeeder sees only
                    // displayAsFullText. When only displayAsNameText is set, name is the raw
                    // feeder name on a hit, or null on a miss so that the id is returned. The
                    // other feeder cases below follow the same rule.
                    GetNameFromFeeder(FeederAsnGlobalJob.Instance, intId, out feederAsn, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.BgpPeer:
                    GetNameFromFeeder(FeederBgpPeerJob.Instance, intId, out feederBgpPeer, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.BgpRpki:
                    result = FormatDisplayAsFullText(intId, ((AvailableBgpRpkiStatus)(byte)intId).ToString(), displayAsNameText); // cannot do full name text
                    break;
                case AvailableLightCustomReportNonDateKey.ClientBrowserId:
                    // Browser ids resolve through the user agent detail table; an entry in parent
                    // category 1 is shown under its parent browser's name.
                    GetGlimpseBrowserName(intId, ref name, out feederGlimpseDevice, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.ClientBrowserVersion:
                    // Version cases ignore both display flags. name is the detail name, and the
                    // version is appended only for top-level browsers.
                    GetGlimpseBrowserVersionName(intId, version, ref name, out feederGlimpseDevice);
                    break;
                case AvailableLightCustomReportNonDateKey.GeographyCity:
                    FeederGeographyCity feederGeographyCity;
                    GetNameFromFeeder(FeederGeographyCityJob.Instance, intId, out feederGeographyCity, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.City:
                case AvailableLightCustomReportNonDateKey.TargetedGeographyCityId:
                    FeederCountryStateCity feederCity;
                    GetNameFromFeeder(FeederCountryStateCityJob.Instance, intId, out feederCity, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Client:
                    FeederClient feederClient;
                    GetNameFromFeeder(FeederClientJob.Instance, intId, out feederClient, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.ContentZone:
                    FeederContentZone feederContentZone;
                    GetNameFromFeeder(FeederContentZoneJob.Instance, intId, out feederContentZone, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Continent:
                case AvailableLightCustomReportNonDateKey.InternetServiceContinentId:
                case AvailableLightCustomReportNonDateKey.TargetedGeographyContinentId:
                    string continentName = null;
                    // The continent table lookup writes straight into name through the nameFinal
                    // ref, so a found continent replaces the id. In full text name becomes "Name
                    // [id]", or an empty string for id 0 or an unknown id. continentName is only
                    // scratch space here.
                    GetContinentName(intId, ref continentName, ref name, displayAsFullText, displayAsNameText);
                    break;
                case AvailableLightCustomReportNonDateKey.Country:
                case AvailableLightCustomReportNonDateKey.InternetServiceCountryId:
                case AvailableLightCustomReportNonDateKey.TargetedGeographyCountryId:
                    FeederCountry feederCountry;
                    // Country and synthetic location jobs are keyed by short, so the id is
                    // narrowed to 16 bits. This cast is also what makes the short-keyed
                    // GetNameFromFeeder overload apply.
                    GetNameFromFeeder(FeederCountryJob.Instance, ((short)intId), out feederCountry, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.DataView:
                    FeederDataView feederDataView;
                    // Narrowed to short and widened back to int to match the int-keyed data view
                    // job. Ids outside the short range wrap: 70000 becomes 4464.
                    GetNameFromFeeder(FeederDataViewJob.Instance, ((int)((short)intId)), out feederDataView, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.DisplayTestType:
                    result = FormatDisplayAsFullText(intId, ((AvailableDisplayTestType)intId).ToString(), false, displayAsNameText);
                    break;
                case AvailableLightCustomReportNonDateKey.Division:
                    ReportFeederDivision feederReportFeederDivision;
                    GetNameFromFeeder(ReportFeederDivisionJob.Instance, intId, out feederReportFeederDivision, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Domain:
                    FeederDomainGlobal feederDomain;
                    GetNameFromFeeder(FeederDomainGlobalJob.Instance, intId, out feederDomain, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.ErrorType:
                    // This helper looks only at displayAsFullText, so when only displayAsNameText
                    // is set it returns the boxed int id. In full text, id 0 gives an empty
                    // string.
                    result = GetErrorTypeIdOrFullText(intId, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Folder:
                    FeederTestFolder feederTestFolder;
                    GetNameFromFeeder(FeederTestFolderJob.Instance, intId, out feederTestFolder, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.GlimpseEventDurationStatus:
                    result = FormatDisplayAsFullText(intId, ((AvailableGlimpseEventDurationStatus)(byte)intId).ToString(), false, displayAsNameText);
                    break;
                case AvailableLightCustomReportNonDateKey.GlimpseSiteType:
                    result = FormatDisplayAsFullText(intId, ((AvailableGlimpseSiteType)intId).ToString(), false, displayAsNameText);
                    break;
                case AvailableLightCustomReportNonDateKey.Isp:
                    FeederInternetServiceProviderGlobal feederInternetServiceProviderGlobal;
                    GetNameFromFeeder(FeederInternetServiceProviderGlobalJob.Instance, intId, out feederInternetServiceProviderGlobal, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.InternetServiceId:
                case AvailableLightCustomReportNonDateKey.TargetedGeographyLocationId:
                    FeederSyntheticLocation feederSyntheticLocation;
                    GetNameFromFeeder(FeederSyntheticLocationJob.Instance, ((short)intId), out feederSyntheticLocation, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.MobileBrandId:
                    // Mobile brand ids use the brand table of the user agent detail job; id 0
                    // skips the lookup.
                    GetGlimpseMobileBrandName(intId, ref name, out feederGlimpseDevice, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.MobileDeviceId:
                    // Mobile device id 0 yields "Desktop", or "Desktop [0]" in full text, without
                    // any lookup.
                    GetGlimpseMobileDeviceName(intId, ref name, out feederGlimpseDevice, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.MobileDeviceVersion:
                    GetGlimpseMobileDeviceVersionName(intId, version, ref name, out feederGlimpseDevice);
                    break;
                case AvailableLightCustomReportNonDateKey.MobileDeviceTechnologyId:
                    // The full-text flag is fixed to true, so this case gives "Name [id]", or an
                    // empty string for id 0, whichever display flag was set.
                    result = GetGlimpseMobileDeviceTechnologyIdOrFullText(intId, true);
                    break;
                case AvailableLightCustomReportNonDateKey.MonitorTypeId:
                    // Monitor types show an acronym from SyntheticUtility rather than the enum
                    // member name.
                    result = FormatDisplayAsFullText(intId, SyntheticUtility.GetMonitorTypeAcronym((AvailableMonitorType)intId), false, displayAsNameText);
                    break;
                case AvailableLightCustomReportNonDateKey.UserNetworkScore:
                    result = FormatDisplayAsFullText(intId, ((AvailableGlimpseUserNetworkScore)intId).ToString(), false, displayAsNameText);
                    break;
                case AvailableLightCustomReportNonDateKey.HistoricalSyntheticNetworkTypeId:
                    // As with error types, this gives the boxed int id when only displayAsNameText
                    // is set, and empty text for id 0.
                    result = GetNetworkSpeedIdOrFullText(intId, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Platform:
                    FeederSyntheticLocationGroup feederSyntheticLocationGroup;
                    GetNameFromFeeder(FeederSyntheticLocationGroupJob.Instance, intId, out feederSyntheticLocationGroup, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Organization:
                    FeederOrganizationGlobal feederOrganizationGlobal;
                    GetNameFromFeeder(FeederOrganizationGlobalJob.Instance, intId, out feederOrganizationGlobal, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.OperatingSystem:
                    GetGlimpseOperatingSystemName(intId, ref name, out feederGlimpseDevice, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.OperatingSystemVersion:
                    GetGlimpseOperatingSystemVersionName(intId, version, ref name, out feederGlimpseDevice);
                    break;
                case AvailableLightCustomReportNonDateKey.OriginProductId:
                    FeederProduct feederProduct;
                    GetNameFromFeeder(FeederProductJob.Instance, intId, out feederProduct, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.ProviderProductId:
                    FeederGlimpseProviderProduct feederGlimpseProviderProduct;
                    // Provider product ids 0, -2 and -3 have fixed names; other ids use the
                    // product's FullName from the feeder.
                    GetGlimpseProviderProductName(intId, ref name, out feederGlimpseProviderProduct, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.ProviderType:
                    FeederGlimpseProviderType feederGlimpseProviderType;
                    // Provider type ids 0, -2 and -3 all read "Unlisted"; other ids come from the
                    // provider type job.
                    GetGlimpseProviderTypeName(intId, ref name, out feederGlimpseProviderType, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Provider:
                    FeederGlimpseProvider feederGlimpseProvider;
                    GetNameFromFeeder(FeederGlimpseProviderJob.Instance, intId, out feederGlimpseProvider, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.RegionId:
                case AvailableLightCustomReportNonDateKey.Region:
                case AvailableLightCustomReportNonDateKey.TargetedGeographyStateId:
                    // Check if the Id is available in feeder, because we have instance where Id is not from stateJob
                    FeederCountryState feederState;
                    // Region, RegionId and TargetedGeographyStateId share the state job. A Region
                    // id was already passed through AdaptId above when no converter was given.
                    GetNameFromFeeder(FeederCountryStateJob.Instance, intId, out feederState, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Sonar:
                    result = FormatDisplayAsFullText(intId, ((AvailablePartitionTestReportType)intId).ToString(), false, displayAsNameText);
                    break;
                case AvailableLightCustomReportNonDateKey.SonarLocationId:
                    FeederGlimpseSonarLocation feederGlimpseSonarLocation;
                    GetNameFromFeeder(FeederGlimpseSonarLocationJob.Instance, intId, out feederGlimpseSonarLocation, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.SonarNetworkDeviceId:
                    FeederGlimpseSonarNetworkDevice feederGlimpseSonarNetworkDevice;
                    GetNameFromFeeder(FeederGlimpseSonarNetworkDeviceJob.Instance, intId, out feederGlimpseSonarNetworkDevice, ref name, displayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.SonarNetworkDeviceTypeId:
                    result = FormatDisplayAsFullText(intId, ((AvailableGlimpseSonarNetworkDeviceType)(byte)intId).ToString(), false, displayAsNameText);
                    break;
                case AvailableLightCustomReportNonDateKey.Test:
                    // Synthetic tests come from the test flyweight job, keyed by the full long id,
                    // but only once that job has loaded. Real-user reports, or an unloaded test
                    // job, fall back to the site job with the int id. With neither job loaded,
                    // name stays null and the id is returned.
                    if (!isRealUser && (ReportFeederTestFlyweightJob.Instance?.HasDataLoaded ?? false))
                    {
                        ReportFeederTestFlyweight feederTest;
                        GetNameFromFeeder(ReportFeederTestFlyweightJob.Instance, idValue, out feederTest, ref name, displayAsFullText);
                    }
                    else if (FeederGlimpseSiteJob.Instance?.HasDataLoaded ?? false)
                    {
                        FeederGlimpseSite feederGlimpseSite;
                        GetNameFromFeeder(FeederGlimpseSiteJob.Instance, intId, out feederGlimpseSite, ref name, displayAsFullText);
                    }
                    break;
                case AvailableLightCustomReportNonDateKey.TraceRouteHopNetworkTypeId:
                    result = FormatDisplayAsFullText(intId, ((AvailableTraceRouteHopNetworkType)(byte)intId).ToString(), displayAsNameText); // cannot do full name text
                    break;
            }

            // If name is not null, name can be something else from dimension
            if (name != null)
                result = name;

            return result;
        }

        /// <summary>
        /// Static counterpart of the instance geography city lookup. A null id gives "NA". Id 0 or
        /// a miss gives null, unless full text was asked for, in which case it gives "NA [id]".
        /// </summary>
        public static string GetGeographyCityName(int? id, bool displayAsFullText)
        {
            string name = null;
            if (!id.HasValue)
                return NA;

            GetNameFromFeeder(FeederGeographyCityJob.Instance, id.Value, out FeederGeographyCity feeder, ref name, displayAsFullText);

            return name;
        }

        #region Transaction Consts

        public static string GetTransactionStepNameWithIndex(int index, string name)
        {
            // Example: index 3 with name "Checkout" gives "3. Checkout"; with a null or empty name
            // it gives "3. Step 3".
            return $"{index}. {(!string.IsNullOrEmpty(name) ? name : CreateDefaultTransactionStepName(index))}";
        }

        public static string CreateDefaultTransactionStepName(int transactionStepIndex)
        {
            return $"Step {transactionStepIndex}";
        }

        #endregion

        /// <summary>
        /// Sonar devices are keyed by the (groupId, userId) pair, and both parts must be non-zero.
        /// A found device is shown by its Alias when set, else by its Name. Full text appends the
        /// user id and forces "NA" when no device was found, e.g. "Lab laptop [981]" or "NA [981]".
        /// Returns whether a device was found.
        /// </summary>
        public static bool GetSonarDeviceNameFromFeeder(FeederGlimpseSonarDeviceJob feederSonarDeviceJob, int groupId, long userId, out FeederGlimpseSonarDevice feederSonarGlimpseDevice, ref string name, bool displayAsFullText = false)
        {
            bool result = false;
            feederSonarGlimpseDevice = null;
            if (0 != groupId && 0 != userId && null != feederSonarDeviceJob)
            {
                feederSonarGlimpseDevice = feederSonarDeviceJob[(groupId, userId)];
                result = null != feederSonarGlimpseDevice;
                if (result)
                    name = string.IsNullOrEmpty(feederSonarGlimpseDevice.Alias) ? feederSonarGlimpseDevice.Name : feederSonarGlimpseDevice.Alias;
            }

            if (displayAsFullText)
                name = FormatDisplayAsFullText(userId, name, null == feederSonarGlimpseDevice);

            return result;
        }

        /// <summary>
        /// Builds "label:value" pairs for one label id and a set of value ids from the sonar device
        /// job's label table, joined by ", " in set enumeration order. Returns true whenever the
        /// job was present and the label id positive, even if no names were found.
        /// </summary>
        private static bool GetLabelAndValueString(FeederGlimpseSonarDeviceJob feederSonarDeviceJob, int labelId, HashSet<int> valueIds, ref string name)
        {
            bool result = false;
            if (0 < labelId && null != feederSonarDeviceJob)
            {
                // valueIds must not be null here: both the capacity read and the fallback format
                // below use it.
                List<(string label, string value)> feederSonarDeviceLabelValues = new List<(string label, string value)>(valueIds.Count);
                foreach (var valueId in valueIds)
                {
                    var (labelName, valueName) = feederSonarDeviceJob.LookupDeviceLabel(labelId, valueId);
                    // Names missing from the job fall back to the numeric ids, so each value id
                    // adds one pair. Example: label 4 with values {1, 2}, where only 1 is named,
                    // gives "Tier:Gold, 4:2".
                    feederSonarDeviceLabelValues.Add((labelName ?? labelId.ToString(), valueName ?? valueId.ToString()));
                }

                if (0 < feederSonarDeviceLabelValues.Count)
                    name = string.Join(", ", feederSonarDeviceLabelValues.Select(t => t.label + ":" + t.value));

                result = true;
            }

            // Only a name that is still null gets the numeric form. Example: label 4 with values
            // {1, 2} and no job gives "4(1, 2)".
            if (null == name)
            {
                name = $"{labelId}({string.Join(", ", valueIds)})";
            }

            return result;
        }

        /// <summary>
        /// Five overloads share this body and differ only in job type and key width (long, int or
        /// short). The argument types at the call pick one, which is why callers cast ids to short
        /// for short-keyed jobs. Id 0 and a missing job skip the lookup. name is written only when
        /// an object is found, so otherwise the caller's value survives. With displayAsFullText the
        /// result is "Name [id]", or "NA [id]" whenever no object was found, even if name already
        /// held text.
        /// </summary>
        private static bool GetNameFromFeeder<T>(DictionaryDeltaFullFeederJob<long, T> feederJob, long id, out T feederObject, ref string name, bool displayAsFullText = false)
            where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new()
        {
            bool result = false;
            feederObject = default(T);
            if (0 != id && null != feederJob)
            {
                feederObject = feederJob[id];
                result = null != feederObject;
                if (result)
                    name = feederObject.Name;
            }

            if (displayAsFullText)
                name = FormatDisplayAsFullText(id, name, null == feederObject);

            return result;
        }
        /// <summary>
        /// Int-keyed DictionaryDeltaFullFeederJob form, used by most global and glimpse jobs.
        /// </summary>
        private static bool GetNameFromFeeder<T>(DictionaryDeltaFullFeederJob<int, T> feederJob, int id, out T feederObject, ref string name, bool displayAsFullText = false)
            where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new()
        {
            bool result = false;
            feederObject = default(T);
            if (0 != id && null != feederJob)
            {
                feederObject = feederJob[id];
                result = null != feederObject;
                if (result)
                    name = feederObject.Name;
            }

            if (displayAsFullText)
                name = FormatDisplayAsFullText(id, name, null == feederObject);

            return result;
        }
        /// <summary>
        /// Short-keyed DictionaryDeltaFullFeederJob form.
        /// </summary>
        private static bool GetNameFromFeeder<T>(DictionaryDeltaFullFeederJob<short, T> feederJob, short id, out T feederObject, ref string name, bool displayAsFullText = false)
            where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new()
        {
            bool result = false;
            feederObject = default(T);
            if (0 != id && null != feederJob)
            {
                feederObject = feederJob[id];
                result = null != feederObject;
                if (result)
                    name = feederObject.Name;
            }

            if (displayAsFullText)
                name = FormatDisplayAsFullText(id, name, null == feederObject);

            return result;
        }

        /// <summary>
        /// Int-keyed DictionaryFeederJob form.
        /// </summary>
        private static bool GetNameFromFeeder<T>(DictionaryFeederJob<int, T> feederJob, int id, out T feederObject, ref string name, bool displayAsFullText = false)
            where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new()
        {
            bool result = false;
            feederObject = default(T);
            if (0 != id && null != feederJob)
            {
                feederObject = feederJob[id];
                result = null != feederObject;
                if (result)
                    name = feederObject.Name;
            }

            if (displayAsFullText)
                name = FormatDisplayAsFullText(id, name, null == feederObject);

            return result;
        }
        /// <summary>
        /// Short-keyed DictionaryFeederJob form.
        /// </summary>
        private static bool GetNameFromFeeder<T>(DictionaryFeederJob<short, T> feederJob, short id, out T feederObject, ref string name, bool displayAsFullText = false)
            where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new()
        {
            bool result = false;
            feederObject = default(T);
            if (0 != id && null != feederJob)
            {
                feederObject = feederJob[id];
                result = null != feederObject;
                if (result)
                    name = feederObject.Name;
            }

            if (displayAsFullText)
                name = FormatDisplayAsFullText(id, name, null == feederObject);

            return result;
        }

        private static string GetIdVersionString(int id, int version)
        {
            // Invariant culture keeps the key free of culture-specific formatting. Example: id 17,
            // version 5 gives "17-5".
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", id, version);
        }

        #endregion

        #region Instance 

        /// <summary>
        /// Base formatter for full text. displayAsNameText wins and returns name untouched,
        /// possibly null. Otherwise forceToNA or a null name shows "NA". Examples: (12, "Paris")
        /// gives "Paris [12]"; (12, "Paris", forceToNA true) gives "NA [12]"; (12, null) gives "NA
        /// [12]".
        /// </summary>
        public static string FormatDisplayAsFullText(long id, string name, bool forceToNA = false, bool displayAsNameText = false)
        {
            return displayAsNameText ? name : $"{(forceToNA ? NA : name ?? NA)} [{id}]";
        }

        /// <summary>
        /// Id 0 gives an empty string rather than "NA [0]". The user agent and page-group helpers
        /// use this where 0 means there is no value.
        /// </summary>
        public static string FormatDisplayAsFullTextWithIdCheck(long id, string name, bool forceToNA = false)
        {
            return 0 != id ? FormatDisplayAsFullText(id, name, forceToNA, false) : string.Empty;
        }

        /// <summary>
        /// Returns the boxed long id when full text is off, an empty string for id 0, and "Name
        /// [id]" otherwise.
        /// </summary>
        public static object FormatDisplayWithIdCheck(long id, string name, bool displayAsFullText, bool forceToNA = false)
        {
            return displayAsFullText ? 0 == id ? string.Empty : FormatDisplayAsFullText(id, name, forceToNA) : (object)id;
        }

        /// <summary>
        /// The feeder lookup and formatting run in both modes; when full text is off the name is
        /// dropped and the int id returned. In full text a miss or id 0 gives "NA [id]".
        /// </summary>
        public static object GetCustomInternetServiceIdOrFullText(int id, bool displayAsFullText)
        {
            string name = null;
            GetNameFromFeeder(FeederCustomInternetServiceJob.Instance, id, out FeederCustomInternetService feeder, ref name, displayAsFullText);
            return !displayAsFullText ? (object)id : name;
        }

        public static object GetErrorTypeIdOrFullText(int id, bool displayAsFullText)
        {
            // The id is narrowed to byte before the enum cast, so only its low 8 bits pick the
            // error type name, while the full id stays in the brackets. Id 0 gives empty text.
            return displayAsFullText ? (0 == id ? string.Empty : FormatDisplayAsFullText(id, ((AvailableSyntheticErrorType)(byte)id).ToString())) : (object)id;
        }

        /// <summary>
        /// This function is for EF, so manually convert the int to name as Graph EF.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="displayAsFullText"></param>
        /// <returns></returns>
        public static object GetGlimpseMobileDeviceTechnologyIdOrFullText(int id, bool displayAsFullText = false)
        {
            // Formats the radio access enum name without a feeder. Id 0 gives empty text in
            // full-text mode.
            return displayAsFullText ? 0 == id ? string.Empty : FormatDisplayAsFullText(id, ((AvailableRadioAccessTechnologyType)id).ToString()) : (object)id;
        }

        public static object GetGlimpseSiteTypeIdOrFullText(int id, bool displayAsFullText)
        {
            // No id-0 check: id 0 formats as whatever the enum gives for 0, followed by " [0]".
            return displayAsFullText ? FormatDisplayAsFullText(id, ((AvailableGlimpseSiteType)id).ToString()) : (object)id;
        }

        public static object GetInternetServiceIdOrFullText(short id, bool displayAsFullText)
        {
            string name = null;
            // Short-keyed internet service job. In full text a miss gives "NA [id]"; otherwise the
            // boxed short id is returned.
            GetNameFromFeeder(FeederInternetServiceJob.Instance, id, out FeederInternetService feeder, ref name, displayAsFullText);
            return !displayAsFullText ? (object)id : name;
        }

        public static object GetInternetStackMapServiceIdOrFullText(int id, bool displayAsFullText)
        {
            string name = null;
            // Same pattern against the stack map mapped service job, with an int key.
            GetNameFromFeeder(FeederStackMapMappedServiceJob.Instance, id, out FeederStackMapMappedService feeder, ref name, displayAsFullText);
            return !displayAsFullText ? (object)id : name;
        }

        public static object GetInternetServiceRegionIdOrFullText(int id, bool displayAsFullText)
        {
            // Byte narrowing as with error types, and no id-0 check.
            return displayAsFullText ? FormatDisplayAsFullText(id, ((AvailableInternetServiceRegion)(byte)id).ToString()) : (object)id;
        }

        public static object GetMonitorTypedIdOrFullText(int id, bool displayAsFullText)
        {
            // Shows the monitor type acronym from SyntheticUtility instead of the enum member
            // name.
            return !displayAsFullText ? (object)id : FormatDisplayAsFullText(id, SyntheticUtility.GetMonitorTypeAcronym((AvailableMonitorType)id));
        }

        public static object GetNetworkSpeedIdOrFullText(int id, bool displayAsFullText)
        {
            // Narrowed to byte before the enum cast. Id 0 gives empty text in full-text mode.
            return displayAsFullText ? 0 == id ? string.Empty : FormatDisplayAsFullText(id, ((AvailableNetworkSpeed)(byte)id).ToString()) : (object)id;
        }

        public static object GetPageGroupIdOrFullText(GlimpseWebDetailsRecord record, FeederGlimpseSite site, bool displayAsFullText = false)
        {
            string name;
            // Discards the page group name and keeps only the id or the formatted text.
            return GetPageGroupIdOrFullText(record, site, out name, displayAsFullText);
        }

        public static object GetPageGroupIdOrFullText(GlimpseWebDetailsRecord record, FeederGlimpseSite site, out string pageGroupName, bool displayAsFullText = false)
        {
            // The record resolves its page group against the site's groups. Without a record or a
            // match, the id is 0 and pageGroupName null, so full text gives an empty string.
            // Example: group 8 named "Checkout" gives "Checkout [8]".
            FeederGlimpseSitePageGroup pageGroup = record?.GetPageGroupFromPageGroupIndex(site);
            int id = pageGroup?.Id ?? 0;
            pageGroupName = pageGroup?.Name;
            return displayAsFullText ? FormatDisplayAsFullTextWithIdCheck(id, pageGroupName) : (object)id;
        }

        public static object GetPageGroupIdOrFullText(GlimpseMobileRequestData record, FeederGlimpseSite site, bool displayAsFullText = false)
        {
            string name;
            return GetPageGroupIdOrFullText(record, site, out name, displayAsFullText);
        }

        public static object GetPageGroupIdOrFullText(GlimpseMobileRequestData record, FeederGlimpseSite site, out string pageGroupName, bool displayAsFullText = false)
        {
            // Same page group resolution for mobile request records, with the same 0 and
            // empty-string rules.
            FeederGlimpseSitePageGroup pageGroup = record?.GetPageGroupFromPageGroupIndex(site);
            int id = pageGroup?.Id ?? 0;
            pageGroupName = pageGroup?.Name;
            return displayAsFullText ? FormatDisplayAsFullTextWithIdCheck(id, pageGroupName) : (object)id;
        }

        public static object GetReportTypeIdOrFullText(int id, bool displayAsFullText)
        {
            // Partition report type enum name, with no id-0 check.
            return displayAsFullText ? FormatDisplayAsFullText(id, ((AvailablePartitionTestReportType)id).ToString()) : (object)id;
        }

        public static object GetSyntheticNetworkTypeIdOrFullText(int id, bool displayAsFullText, bool displayAsNameText = false)
        {
            // Three modes: full text gives "Name [id]", name text gives the bare enum name, and
            // otherwise the boxed id. Full text wins when both flags are set.
            return displayAsFullText ? FormatDisplayAsFullText(id, ((AvailableSyntheticNetworkType)id).ToString()) : displayAsNameText ? ((AvailableSyntheticNetworkType)id).ToString() : (object)id;
        }

        public static object GetTraceRouteHopNetworkTypeIdOrFullText(int id, bool displayAsFullText)
        {
            // Byte narrowing before the enum cast, as with the other byte-sized enums.
            return displayAsFullText ? FormatDisplayAsFullText(id, ((AvailableTraceRouteHopNetworkType)(byte)id).ToString()) : (object)id; // cannot do full name text;
        }

        public static object GetVariationIdOrFullText(GlimpseWebDetailsRecord record, FeederGlimpseSite site, bool displayAsFullText = false)
        {
            string name;
            return GetVariationIdOrFullText(record, site, out name, displayAsFullText);
        }

        public static object GetVariationIdOrFullText(GlimpseWebDetailsRecord record, FeederGlimpseSite site, out string variationName, bool displayAsFullText = false)
        {
            // The record resolves its variation against the site. A miss gives id 0, a null
            // variationName and, in full text, an empty string.
            FeederGlimpseSiteVariation variation = record?.GetVariationFromVariationIndex(site);
            int id = variation?.Id ?? 0;
            variationName = variation?.Name;
            return displayAsFullText ? FormatDisplayAsFullTextWithIdCheck(id, variationName) : (object)id;
        }

        #region FEEDER - IMPLEMENTATIONS

        // Only one of these Job be implemented and be use per class object to prevent unwanted conflict and maintain the sanity of resulting data/name

        #region Asn

        private FeederAsnGlobal _asn;

        /// <summary>
        /// Instance lookups from here on follow one pattern. IdOrFullText returns the boxed id, or
        /// calls the Name method with reset and full text on. The Name method writes _namedKey and
        /// stores the feeder object it found in its own field.
        /// </summary>
        public object GetAsnIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetAsnName(id, true, true) : (object)id;
        }

        public string GetAsnName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // With resetNamedKey false and full text off, a miss keeps the previous _namedKey and
            // returns it. Example: after a hit on "Alpha", a miss on id 9 without reset still
            // returns "Alpha", while with reset it returns an empty string.
            return GetFromFeeder(FeederAsnGlobalJob.Instance, id, out _asn, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region Bgp

        public static object GetBgpIpVersionIdOrFullText(int id, bool displayAsFullText = false)
        {
            // Casts the id to the BGP push request flags enum and shows that enum's text with the
            // id.
            return displayAsFullText ? FormatDisplayAsFullText(id, ((BgpPushRequestData.BgpPushRequestFlags)id).ToString()) : (object)id;
        }

        private FeederBgpPeer _bgpPeer;

        public object GetBgpPeerIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetBgpPeerName(id, true, true) : (object)id;
        }

        public string GetBgpPeerName(int id, bool resetNameKey = true, bool displayAsFullText = false)
        {
            // The parameter is spelled resetNameKey here but behaves like resetNamedKey elsewhere.
            return GetFromFeeder(FeederBgpPeerJob.Instance, id, out _bgpPeer, resetNameKey, displayAsFullText);
        }

        #endregion

        #region City

        private FeederCountryStateCity _city;

        public object GetCityIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetCityName(id, true, true) : (object)id;
        }

        public string GetCityName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // City ids are used as given. Paths that need AdaptId, such as the geography-data one,
            // apply it before calling.
            return GetFromFeeder(FeederCountryStateCityJob.Instance, id, out _city, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region Client

        private FeederClient _client;

        public object GetClientIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetClientName(id, true, true) : (object)id;
        }

        public string GetClientName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            return GetFromFeeder(FeederClientJob.Instance, id, out _client, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region ContentZone

        private FeederContentZone _contentZone;

        public object GetContentZoneIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetContentZoneName(id, true, true) : (object)id;
        }

        public string GetContentZoneName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            return GetFromFeeder(FeederContentZoneJob.Instance, id, out _contentZone, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region Continent

        public object GetContinentIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetContinentName(id, true, true) : (object)id;
        }

        /// <summary>
        /// Looks the id up in the continent table and writes the result straight into nameFinal,
        /// which is null on a miss. name gets the found text or keeps its earlier value. Full text
        /// puts "Name [id]" into nameFinal, or an empty string for id 0 or a miss. Name text alone
        /// sets name to the found text or the id's digits. Example: the id mapped to NorthAmerica
        /// gives "North America [id]".
        /// </summary>
        public static bool GetContinentName(int id, ref string name, ref string nameFinal, bool displayAsFullText, bool displayAsNameText = false)
        {
            string nameBefore = name;
            bool result = _dictionaryContinents.TryGetValue(id, out nameFinal);
            if (result)
                name = nameFinal;
            else
                name = nameBefore;

            if (displayAsFullText)
                nameFinal = 0 != id && result ? FormatDisplayAsFullText(id, name) : string.Empty;
            else if (displayAsNameText)
                name = nameFinal ?? id.ToString();

            return result;
        }

        // Cannot be a feeder, because it is sort of a virtual feeder
        public string GetContinentName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // _namedKey is passed as nameFinal, which the static overload always assigns, so a
            // continent result never keeps an earlier name. An unknown id returns null without
            // full text and an empty string with it.
            if (resetNamedKey)
                _namedKey = string.Empty;

            string name = null;
            GetContinentName(id, ref name, ref _namedKey, displayAsFullText);
            return _namedKey;
        }

        #endregion

        #region Country

        private FeederCountry _country;

        public object GetCountryIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetCountryName(id, true, true) : (object)id;
        }

        public string GetCountryName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Narrowed to short to match the short-keyed country job. No 250 validation is applied
            // on this path.
            return GetFromFeeder(FeederCountryJob.Instance, ((short)id), out _country, resetNamedKey, ((bool)displayAsFullText));
        }

        #endregion

        #region DataView

        private FeederDataView _dataView;

        public object GetDataViewIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetDataViewName(id, true, true) : (object)id;
        }

        public string GetDataViewName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Int-keyed data view lookup; unlike GetDimension, the id is not narrowed to short
            // first.
            return GetFromFeeder(FeederDataViewJob.Instance, id, out _dataView, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region DisplayTestType

        public static object GetDisplayTestTypeIdOrFullText(int id, bool displayAsFullText = false)
        {
            // Display test type enum name, with no id-0 check.
            return displayAsFullText ? FormatDisplayAsFullText(id, ((AvailableDisplayTestType)id).ToString()) : (object)id;
        }

        #endregion

        #region Division

        private ReportFeederDivision _division;

        public object GetDivisionIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetDivisionName(id, true, true) : (object)id;
        }

        public string GetDivisionName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Division names come from the report division job; the found division stays available
            // through Division.
            return GetFromFeeder(ReportFeederDivisionJob.Instance, id, out _division, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region Domain

        private FeederDomainGlobal _domain;

        public object GetGlimpseDomainIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetGlimpseDomainName(id, true, true) : (object)id;
        }

        public string GetGlimpseDomainName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Domain names come from the global domain job.
            return GetFromFeeder(FeederDomainGlobalJob.Instance, id, out _domain, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region Event Duration Status

        public static object GetGlimpseEventDurationStatusIdOrFullText(byte id, bool displayAsFullText = false)
        {
            // Takes a byte id, so no narrowing is needed before the enum cast.
            object result = displayAsFullText ? FormatDisplayAsFullText(id, ((AvailableGlimpseEventDurationStatus)id).ToString()) : (object)id;
            return result;
        }

        #endregion

        #region FeederGeographyCity

        private FeederGeographyCity _geographyCity;

        public object GetGeographyCityIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetGeographyCityName(id, true, true) : (object)id;
        }

        public string GetGeographyCityName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Instance geography city lookup; it keeps the city in _geographyCity for
            // GeographyCity.
            return GetFromFeeder(FeederGeographyCityJob.Instance, id, out _geographyCity, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region GlimpseUserAgentDetailType (Browser/Mobile Device/OS)

        /// <summary>
        /// Maps a browser detail to its parent browser id when the entry has a positive parent id
        /// and ParentCategoryId 1; otherwise the input id comes back. Example: id 9 whose entry has
        /// parent 4 in category 1 returns 4. The looked-up entry is left in _userAgentDetailType.
        /// </summary>
        public byte GetGlimpseBrowserId(byte id)
        {
            byte browserId = id;
            _userAgentDetailType = id != 0 ? FeederGlimpseUserAgentDetailTypeJob.Instance?.GetBrowser(id) : null;
            if (_userAgentDetailType != null
                && 0 < _userAgentDetailType.ParentDetailId
                && _userAgentDetailType.ParentCategoryId == 1)
            {
                browserId = _userAgentDetailType.ParentDetailId;
            }

            return browserId;
        }

        private FeederGlimpseUserAgentDetailType _userAgentDetailType;

        public object GetGlimpseBrowserIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetGlimpseBrowserName(id, true, true) : (object)id;
        }

        public string GetGlimpseBrowserName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Resets only when asked. The static overload writes name only on a hit or in full
            // text, so without a reset a miss keeps the previous name.
            if (resetNamedKey)
                _namedKey = string.Empty;

            GetGlimpseBrowserName(id, ref _namedKey, out _userAgentDetailType, displayAsFullText);
            return _namedKey;
        }

        public static bool GetGlimpseBrowserName(int id, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType, bool displayAsFullText = false)
        {
            FeederGlimpseUserAgentDetailTypeJob typeJob = FeederGlimpseUserAgentDetailTypeJob.Instance;
            // Browser ids are narrowed to byte for the detail table; id 0 skips the lookup.
            userAgentDetailType = 0 == id ? null : typeJob?.GetBrowser((byte)id);
            bool result = userAgentDetailType != null;
            if (result)
            {
                // Category 1 means the entry is shown under its parent. The parent entry replaces
                // the out value, and a missing parent gives an empty name and makes full text show
                // "NA". result still reports the first lookup.
                if (userAgentDetailType.ParentCategoryId == 1)
                {
                    userAgentDetailType = typeJob.GetBrowser(userAgentDetailType.ParentDetailId);
                    name = userAgentDetailType?.DetailName ?? string.Empty;
                }
                else
                {
                    name = userAgentDetailType.DetailName;
                }
            }

            // Full text uses the id passed in, not the parent's. A child id 9 under parent
            // "Browser X" gives "Browser X [9]", and id 0 gives empty text.
            if (displayAsFullText)
                name = FormatDisplayAsFullTextWithIdCheck(id, name, null == userAgentDetailType);

            return result;
        }

        public string GetGlimpseBrowserVersionName(int id, ushort version)
        {
            // Always resets, so a miss returns an empty string rather than an earlier name.
            _namedKey = string.Empty;
            GetGlimpseBrowserVersionName(id, version, ref _namedKey, out _userAgentDetailType);
            return _namedKey;
        }

        /// <summary>
        /// Appends the major version only to top-level entries (no parent) and only when it is
        /// above 0, e.g. "Name 17". Child entries and version 0 show the bare name. Display flags
        /// play no part, and id 0 or a miss leaves name untouched.
        /// </summary>
        public static bool GetGlimpseBrowserVersionName(int id, ushort version, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType)
        {
            userAgentDetailType = 0 == id ? null : FeederGlimpseUserAgentDetailTypeJob.Instance?.GetBrowser((byte)id);
            bool result = userAgentDetailType != null;
            if (result)
            {
                if (0 < version && userAgentDetailType.ParentDetailId == 0)
                    name = $"{userAgentDetailType.DetailName} {version}";
                else
                    name = userAgentDetailType.DetailName;
            }

            return result;
        }

        public static bool GetGlimpseMobileBrandName(int id, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType, bool displayAsFullText = false)
        {
            // Mobile brand lookup; a miss in full text gives "NA [id]", and id 0 gives empty text.
            userAgentDetailType = 0 == id ? null : FeederGlimpseUserAgentDetailTypeJob.Instance?.GetMobileBrand((byte)id);
            bool result = userAgentDetailType != null;
            if (result)
                name = userAgentDetailType.DetailName;

            if (displayAsFullText)
                name = FormatDisplayAsFullTextWithIdCheck(id, name, null == userAgentDetailType);

            return result;
        }

        public string GetInternetServiceName(short id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            FeederInternetService feeder;
            // Looks up the internet service without keeping the feeder object in a field, so no
            // property exposes it.
            return GetFromFeeder(FeederInternetServiceJob.Instance, id, out feeder, resetNamedKey, displayAsFullText);
        }

        public object GetGlimpseMobileBrandIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? this.GetGlimpseMobileBrandName(id, true, true) : (object)id;
        }

        public string GetGlimpseMobileBrandName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            if (resetNamedKey)
                this._namedKey = string.Empty;

            GetGlimpseMobileBrandName(id, ref this._namedKey, out this._userAgentDetailType, displayAsFullText);
            return this._namedKey;
        }

        public object GetGlimpseMobileDeviceIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? this.GetGlimpseMobileDeviceName(id, true, true) : (object)id;
        }

        public string GetGlimpseMobileDeviceName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            if (resetNamedKey)
                _namedKey = string.Empty;

            // Id 0 returns the fixed desktop text before any lookup, without writing _namedKey or
            // _userAgentDetailType.
            if (0 == id)
                return displayAsFullText ? FrontEndUnknownDeviceNameWithId : FrontEndUnknownDeviceName;

            _userAgentDetailType = FeederGlimpseUserAgentDetailTypeJob.Instance?.GetMobileDevice((byte)id);
            if (_userAgentDetailType != null)
                _namedKey = _userAgentDetailType.DetailName;

            // Uses FormatDisplayAsFullText without the id check, since id 0 has already returned.
            // A miss in full text gives "NA [id]".
            if (displayAsFullText)
                _namedKey = FormatDisplayAsFullText(id, _namedKey, null == _userAgentDetailType);

            return _namedKey;
        }

        public static bool GetGlimpseMobileDeviceName(int id, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType, bool displayAsFullText = false)
        {
            // Returns false for id 0 after setting the desktop text, so callers can tell the
            // placeholder from a real hit.
            if (0 == id)
            {
                userAgentDetailType = null;
                name = displayAsFullText ? FrontEndUnknownDeviceNameWithId : FrontEndUnknownDeviceName;
                return false;
            }

            userAgentDetailType = FeederGlimpseUserAgentDetailTypeJob.Instance?.GetMobileDevice((byte)id);
            bool result = userAgentDetailType != null;
            if (result)
                name = userAgentDetailType.DetailName;

            if (displayAsFullText)
                name = FormatDisplayAsFullTextWithIdCheck(id, name, null == userAgentDetailType);

            return result;
        }

        public string GetGlimpseMobileDeviceVersionName(int id, ushort version)
        {
            _namedKey = string.Empty;
            GetGlimpseMobileDeviceVersionName(id, version, ref _namedKey, out _userAgentDetailType);
            return _namedKey;
        }

        public static bool GetGlimpseMobileDeviceVersionName(int id, ushort version, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType)
        {
            userAgentDetailType = (0 == id) ? null : FeederGlimpseUserAgentDetailTypeJob.Instance?.GetMobileDevice((byte)id);
            bool result = userAgentDetailType != null;
            if (result)
            {
                // Unlike the browser and operating system forms, any positive version is appended,
                // whether or not the entry has a parent.
                if (0 < version)
                    name = $"{userAgentDetailType.DetailName} {version}";
                else
                    name = userAgentDetailType.DetailName;
            }

            return result;
        }

        /// <summary>
        /// Operating system counterpart of GetGlimpseBrowserId. It returns the parent id when the
        /// entry has a positive parent in category 2, and otherwise the id narrowed to byte.
        /// </summary>
        public byte GetGlimpseOperatingSystemId(int id)
        {
            byte operatingSystemId = (byte)id;
            _userAgentDetailType = id != 0 ? FeederGlimpseUserAgentDetailTypeJob.Instance?.GetOperatingSystem(operatingSystemId) : null;
            if (_userAgentDetailType != null
                && 0 < _userAgentDetailType.ParentDetailId
                && _userAgentDetailType.ParentCategoryId == 2)
            {
                operatingSystemId = _userAgentDetailType.ParentDetailId;
            }

            return operatingSystemId;
        }

        public object GetGlimpseOperatingSystemIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetGlimpseOperatingSystemName(id, true, true) : (object)id;
        }

        public string GetGlimpseOperatingSystemName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            if (resetNamedKey)
                _namedKey = string.Empty;

            GetGlimpseOperatingSystemName(id, ref _namedKey, out _userAgentDetailType, displayAsFullText);
            return _namedKey;
        }

        /// <summary>
        /// Top-level entries give their own name, and entries with ParentCategoryId 2 give their
        /// parent's name. A child in any other category leaves name as passed in, while the out
        /// value and result still reflect the entry found.
        /// </summary>
        public static bool GetGlimpseOperatingSystemName(int id, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType, bool displayAsFullText = false)
        {
            FeederGlimpseUserAgentDetailTypeJob typeJob = FeederGlimpseUserAgentDetailTypeJob.Instance;
            userAgentDetailType = 0 == id ? null : typeJob?.GetOperatingSystem((byte)id);
            bool result = userAgentDetailType != null;
            if (result)
            {
                if (userAgentDetailType.ParentDetailId == 0)
                {
                    name = userAgentDetailType.DetailName;
                }
                else if (userAgentDetailType.ParentCategoryId == 2)
                {
                    userAgentDetailType = typeJob.GetOperatingSystem(userAgentDetailType.ParentDetailId);
                    name = userAgentDetailType?.DetailName ?? string.Empty;
                }
            }

            // Full text keeps the original id in the brackets, and id 0 gives empty text.
            if (displayAsFullText)
                name = FormatDisplayAsFullTextWithIdCheck(id, name, null == userAgentDetailType);

            return result;
        }


        public string GetGlimpseOperatingSystemVersionName(int id, ushort version)
        {
            _namedKey = string.Empty;
            GetGlimpseOperatingSystemVersionName(id, version, ref _namedKey, out _userAgentDetailType);
            return _namedKey;
        }

        public static bool GetGlimpseOperatingSystemVersionName(int id, ushort version, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType)
        {
            // No id-0 guard here, so id 0 goes to the job as byte 0. Ids above 255 are narrowed to
            // their low 8 bits.
            userAgentDetailType = FeederGlimpseUserAgentDetailTypeJob.Instance?.GetOperatingSystem((byte)id);
            bool result = userAgentDetailType != null;
            if (result)
            {
                // Like browsers, only top-level entries get the version appended, and only when it
                // is above 0.
                if (0 < version && userAgentDetailType.ParentDetailId == 0)
                    name = $"{userAgentDetailType.DetailName} {version}";
                else
                    name = userAgentDetailType.DetailName;
            }

            return result;
        }

        #endregion

        #region GlimpseOrganizationGlobal

        private FeederOrganizationGlobal _organization;

        public object GetGlimpseOrganizationIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetGlimpseOrganizationName(id, true, true) : (object)id;
        }

        public string GetGlimpseOrganizationName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Organization names come from the global organization job.
            return GetFromFeeder(FeederOrganizationGlobalJob.Instance, id, out _organization, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region GlimpseProvider / GlimpseProviderProduct / GlimpseProviderType

        private FeederGlimpseProviderProduct _glimpseProviderProduct;

        public object GetGlimpseProviderProductIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? this.GetGlimpseProviderProductName(id, true, true) : (object)id;
        }

        public string GetGlimpseProviderProductName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Ignores resetNamedKey: the static overload assigns name on every path, so _namedKey
            // is always replaced.
            GetGlimpseProviderProductName(id, ref this._namedKey, out this._glimpseProviderProduct, displayAsFullText);
            return this._namedKey;
        }

        /// <summary>
        /// Ids 0, -2 and -3 have fixed names and count as found, without a feeder lookup. Full text
        /// forces "NA" only when the name is empty and applies the id check. So id 0 gives an empty
        /// string despite its "Other" name, while -2 gives "Self [-2]".
        /// </summary>
        public static bool GetGlimpseProviderProductName(int id, ref string name, out FeederGlimpseProviderProduct glimpseProviderProduct, bool displayAsFullText = false)
        {
            bool result = true;
            glimpseProviderProduct = null;
            switch (id)
            {
                case 0:
                    name = "Other";
                    break;
                case -2:
                    name = "Self";
                    break;
                case -3:
                    name = "ThirdParty";
                    break;
                default:
                    glimpseProviderProduct = 0 != id ? FeederGlimpseProviderProductJob.Instance?[id] : null;
                    result = null != glimpseProviderProduct;
                    name = glimpseProviderProduct?.FullName ?? string.Empty;
                    break;
            }

            if (displayAsFullText)
                name = FormatDisplayAsFullTextWithIdCheck(id, name, string.IsNullOrEmpty(name));

            return result;
        }

        private FeederGlimpseProvider _glimpseProvider;

        public object GetGlimpseProviderIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetGlimpseProviderName(id, true, true) : (object)id;
        }

        public string GetGlimpseProviderName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Provider names come through the standard feeder pattern and respect resetNamedKey.
            return GetFromFeeder(FeederGlimpseProviderJob.Instance, id, out this._glimpseProvider, resetNamedKey, displayAsFullText);
        }

        private FeederGlimpseProviderType _glimpseProviderType;

        public object GetGlimpseProviderTypeIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? this.GetGlimpseProviderTypeName(id, true, true) : (object)id;
        }

        public string GetGlimpseProviderTypeName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Like the product form, ignores resetNamedKey because the static overload always
            // assigns name.
            GetGlimpseProviderTypeName(id, ref this._namedKey, out this._glimpseProviderType, displayAsFullText);
            return this._namedKey;
        }

        /// <summary>
        /// Ids 0, -2 and -3 all read "Unlisted" and count as found; other ids use the type's Name,
        /// or empty on a miss. Full text follows the product rules, so -3 gives "Unlisted [-3]" and
        /// 0 gives an empty string.
        /// </summary>
        public static bool GetGlimpseProviderTypeName(int id, ref string name, out FeederGlimpseProviderType glimpseProviderType, bool displayAsFullText = false)
        {
            bool result = true;
            glimpseProviderType = null;
            switch (id)
            {
                case 0:
                    name = "Unlisted";
                    break;
                case -2:
                    name = "Unlisted";
                    break;
                case -3:
                    name = "Unlisted";
                    break;
                default:
                    glimpseProviderType = 0 != id ? FeederGlimpseProviderTypeJob.Instance?[id] : null;
                    result = null != glimpseProviderType;
                    name = glimpseProviderType?.Name ?? string.Empty;
                    break;
            }

            if (displayAsFullText)
                name = FormatDisplayAsFullTextWithIdCheck(id, name, string.IsNullOrEmpty(name));

            return result;
        }

        #endregion

        #region GlimpseSite

        private FeederGlimpseSite _glimpseSite;

        public object GetGlimpseSiteIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetGlimpseSiteName(id, true, true) : (object)id;
        }

        /// <summary>
        /// Static site lookup that leaves no instance state. A miss returns null unless full text
        /// was asked for.
        /// </summary>
        public static string GetGlimpseSiteNameStatic(int id, bool displayAsFullText)
        {
            string name = null;
            FeederGlimpseSite feederGlimpseSite;
            GetNameFromFeeder(FeederGlimpseSiteJob.Instance, id, out feederGlimpseSite, ref name, displayAsFullText);

            return name;
        }

        public string GetGlimpseSiteName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            return GetFromFeeder(FeederGlimpseSiteJob.Instance, id, out _glimpseSite, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region Isp

        private FeederInternetServiceProvider _isp;
        private FeederInternetServiceProviderGlobal _ispGlobal;

        public object GetGlimpseIspIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetGlimpseIspName(id, true, true) : (object)id;
        }

        public string GetGlimpseIspName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Uses the global ISP job. GetIspName below uses the other ISP job and a separate
            // field.
            return GetFromFeeder(FeederInternetServiceProviderGlobalJob.Instance, id, out _ispGlobal, resetNamedKey, displayAsFullText);
        }

        public object GetIspIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetIspName(id, true, true) : (object)id;
        }

        public string GetIspName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // ISP names from the per-provider job, kept in _isp for Isp.
            return GetFromFeeder(FeederInternetServiceProviderJob.Instance, id, out _isp, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region Product

        private FeederProduct _product;

        public object GetProductIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetProductName(id, true, true) : (object)id;
        }

        public string GetProductName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Product names from the product job, kept in _product.
            return GetFromFeeder(FeederProductJob.Instance, id, out _product, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region SonarLocation

        private FeederGlimpseSonarLocation _sonarLocation;

        public object GetSonarLocationIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetSonarLocationName(id, true, true) : (object)id;
        }

        public string GetSonarLocationName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Sonar location names, kept in _sonarLocation for SonarLocation.
            return GetFromFeeder(FeederGlimpseSonarLocationJob.Instance, id, out _sonarLocation, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region SonarNetworkDevice

        private FeederGlimpseSonarNetworkDevice _sonarNetworkDevice;

        public object GetSonarNetworkDeviceIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetSonarNetworkDeviceName(id, true, true) : (object)id;
        }

        public string GetSonarNetworkDeviceName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Sonar network device names, kept in _sonarNetworkDevice.
            return GetFromFeeder(FeederGlimpseSonarNetworkDeviceJob.Instance, id, out _sonarNetworkDevice, resetNamedKey, displayAsFullText);
        }

        public static object GetSonarNetworkDeviceTypeIdOrFullText(int id, bool displayAsFullText = false)
        {
            // Byte narrowing before the device type enum cast, with no id-0 check.
            return displayAsFullText ? FormatDisplayAsFullText(id, ((AvailableGlimpseSonarNetworkDeviceType)(byte)id).ToString()) : (object)id;
        }

        #endregion

        #region State

        private FeederCountryState _state;

        public object GetStateIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetStateName(id, true, true) : (object)id;
        }

        public string GetStateName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // State ids are used as given; the geography-data path applies AdaptId before calling.
            return GetFromFeeder(FeederCountryStateJob.Instance, id, out _state, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region SyntheticLocation

        private FeederSyntheticLocation _syntheticLocation;

        public object GetSyntheticLocationIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetSyntheticLocationName(id, true, true) : (object)id;
        }

        public string GetSyntheticLocationName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Narrowed to short for the short-keyed synthetic location job.
            return GetFromFeeder(FeederSyntheticLocationJob.Instance, ((short)id), out _syntheticLocation, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region SyntheticLocationGroup (Platform)

        private FeederSyntheticLocationGroup _syntheticLocationGroup;

        public object GetTargetedSyntheticLocationGroupIdsOrFullText(ICollection<long> ids, bool displayAsFullText)
        {
            // Without full text, the caller's collection itself comes back, not a copy, so later
            // changes to it show through.
            if (!displayAsFullText)
                return ids;

            if (ids is null)
                return null;

            // One "Name [id]" string per id, in collection order. Each long id is cast to int.
            // Each call also resets _namedKey and leaves the last group in
            // _syntheticLocationGroup.
            var result = new List<string>(ids.Count);
            foreach (var originalId in ids)
            {
                int id = (int)originalId;
                result.Add(GetSyntheticLocationGroupName(id, true, true));
            }

            return result;
        }

        public static object GetTargetedSyntheticLocationGroupIdsOrFullTextStatic(ICollection<long> ids, bool displayAsFullText)
        {
            // Static form: a null ids returns null in both modes, and names come from the static
            // lookup, leaving no instance state behind.
            if (!displayAsFullText || ids is null)
                return ids;

            var result = new List<string>(ids.Count);
            foreach (var originalId in ids)
            {
                int id = (int)originalId;
                result.Add(GetSyntheticLocationGroupName(id, displayAsFullText));
            }

            return result;
        }

        /// <summary>
        /// Splits "key:value" at the first ':' only, so "a:b:c" gives ("a", "b:c"). A null input,
        /// no separator or an empty key gives a default pair with both parts null. A trailing
        /// separator, as in "key:", gives a null value.
        /// </summary>
        public static KeyValuePair<string, string> ParseMapDimensionValue(string dimensionValue)
        {
            if (dimensionValue is null)
                return new KeyValuePair<string, string>();

            var indexOfSeparator = dimensionValue.IndexOf(KeyValueSeparator);
            if (indexOfSeparator == -1)
                return new KeyValuePair<string, string>();

            var endIndex = indexOfSeparator;
            var beginningIndex = 0;
            // Substring(0, index) takes exactly the characters before the separator.
            var key = dimensionValue.Substring(beginningIndex, endIndex);
            if (key.Length == 0)
                return new KeyValuePair<string, string>();

            string value = null;
            if (indexOfSeparator < dimensionValue.Length - 1)
                value = dimensionValue.Substring(indexOfSeparator + 1);
            return new KeyValuePair<string, string>(key, value);
        }

        public object GetSyntheticLocationGroupIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetSyntheticLocationGroupName(id, true, true) : (object)id;
        }

        public string GetSyntheticLocationGroupName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            // Group names come from the int-keyed synthetic location group job.
            return GetFromFeeder(FeederSyntheticLocationGroupJob.Instance, id, out _syntheticLocationGroup, resetNamedKey, displayAsFullText);
        }

        /// <summary>
        /// Static variant; it returns null on a miss without full text.
        /// </summary>
        public static string GetSyntheticLocationGroupName(int id, bool displayAsFullText)
        {
            string name = null;
            FeederSyntheticLocationGroup feederSyntheticLocationGroup;
            GetNameFromFeeder(FeederSyntheticLocationGroupJob.Instance, id, out feederSyntheticLocationGroup, ref name, displayAsFullText);

            return name;
        }

        #endregion

        #region TestFolder

        private FeederTestFolder _testFolder;

        public object GetTestFolderIdOrFullText(int id, bool displayAsFullText)
        {
            return displayAsFullText ? GetTestFolderName(id, true, true) : (object)id;
        }

        public string GetTestFolderName(int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            return GetFromFeeder(FeederTestFolderJob.Instance, id, out _testFolder, resetNamedKey, displayAsFullText);
        }

        #endregion

        #region Test
        private ReportFeederTestFlyweight _test;

        public object GetTestIdOrFullText(long id, bool displayAsFullText)
        {
            // Test ids stay long, which picks the long-keyed GetFromFeeder overload.
            return displayAsFullText ? GetTestName(id, true, true) : (object)id;
        }

        public string GetTestName(long id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            return GetFromFeeder(ReportFeederTestFlyweightJob.Instance, id, out _test, resetNamedKey, displayAsFullText);
        }

        #endregion

        /// <summary>
        /// Instance wrappers over GetNameFromFeeder, one per job shape. They optionally clear
        /// _namedKey and then pass it by ref. Without a reset, a miss leaves the earlier name. With
        /// a reset it gives an empty string, or "NA [id]" in full text.
        /// </summary>
        private string GetFromFeeder<T>(DictionaryDeltaFullFeederJob<long, T> feederJob, long id, out T feederObject, bool resetNamedKey = true, bool displayAsFullText = false)
            where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new()
        {
            if (resetNamedKey)
                _namedKey = string.Empty;

            GetNameFromFeeder(feederJob, id, out feederObject, ref _namedKey, displayAsFullText);
            return _namedKey;
        }

        private string GetFromFeeder<T>(DictionaryDeltaFullFeederJob<int, T> feederJob, int id, out T feederObject, bool resetNamedKey = true, bool displayAsFullText = false)
            where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new()
        {
            if (resetNamedKey)
                _namedKey = string.Empty;

            GetNameFromFeeder(feederJob, id, out feederObject, ref _namedKey, displayAsFullText);
            return _namedKey;
        }
        private string GetFromFeeder<T>(DictionaryFeederJob<int, T> feederJob, int id, out T feederObject, bool resetNamedKey = true, bool displayAsFullText = false)
            where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new()
        {
            if (resetNamedKey)
                _namedKey = string.Empty;

            GetNameFromFeeder(feederJob, id, out feederObject, ref _namedKey, displayAsFullText);
            return _namedKey;
        }
        private string GetFromFeeder<T>(DictionaryDeltaFullFeederJob<short, T> feederJob, short id, out T feederObject, bool resetNamedKey = true, bool displayAsFullText = false)
            where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new()
        {
            if (resetNamedKey)
                _namedKey = string.Empty;

            GetNameFromFeeder(feederJob, id, out feederObject, ref _namedKey, displayAsFullText);
            return _namedKey;
        }

        private string GetFromFeeder<T>(DictionaryFeederJob<short, T> feederJob, short id, out T feederObject, bool resetNamedKey = true, bool displayAsFullText = false)
            where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new()
        {
            if (resetNamedKey)
                _namedKey = string.Empty;

            GetNameFromFeeder(feederJob, id, out feederObject, ref _namedKey, displayAsFullText);
            return _namedKey;
        }

        #region SONAR

        private FeederGlimpseSonarDevice _sonarDevice;

        /// <summary>
        /// AKA ID without the displayAsFullText
        /// </summary>
        /// <param name="sonarGroupId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public object GetSonarDeviceIdOrFullText(int sonarGroupId, long userId, bool displayAsFullText)
        {
            // userId, not the group id, is the bare value returned when full text is off.
            return displayAsFullText ? GetSonarDeviceName(sonarGroupId, userId, true, displayAsFullText) : (object)userId;
        }

        public string GetSonarDeviceName(int sonarGroupId, long userId, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            if (resetNamedKey)
                _namedKey = string.Empty;
            // _sonarDevice is cleared on every call and set only when the (group, user) pair is
            // found.
            GetSonarDeviceNameFromFeeder(FeederGlimpseSonarDeviceJob.Instance, sonarGroupId, userId, out _sonarDevice, ref _namedKey, displayAsFullText);

            return _namedKey;
        }

        /// <summary>
        /// With resetNamedKey true the name starts as an empty string, not null, so the helper's
        /// numeric fallback never applies on this path. A zero label id then yields an empty
        /// string.
        /// </summary>
        public string GetSonarLabelAndValueString(int sonarGroupId, int labelId, HashSet<int> valueIds, bool resetNamedKey = true)
        {
            if (resetNamedKey)
                _namedKey = string.Empty;

            GetLabelAndValueString(FeederGlimpseSonarDeviceJob.Instance, labelId, valueIds, ref _namedKey);

            return _namedKey;
        }

        #endregion

        #endregion

        #endregion

        #region GENERATE FORMAT FOR NAMED KEY (DIMENSION)

        /// <summary>
        /// Stores the int id as the dimension key before anything else. Names are looked up only
        /// for ids above 0; 0 and negative ids return null. The argument's type, not its value,
        /// decides whether this overload or the nullable one runs.
        /// </summary>
        private string GetNamedKeyAndSetDimensionObject(GetFromId function, int id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            _dimensionKeyFromGenerateObject = id;
            if (0 < id)
                return function.Invoke(id, resetNamedKey, displayAsFullText);
            return null;
        }

        /// <summary>
        /// Nullable form: the key may be stored as null. Any present value, including 0 and
        /// negatives, goes to the name method, so the zero and reserved ids get their name or "NA"
        /// text.
        /// </summary>
        private string GetNamedKeyAndSetDimensionObject(GetFromId function, int? id, bool resetNamedKey = true, bool displayAsFullText = false)
        {
            this._dimensionKeyFromGenerateObject = id;
            if (id.HasValue)
                return function.Invoke(id.Value, resetNamedKey, displayAsFullText);
            return null;
        }

        #endregion

        #region DIMENSION

        /// <summary>
        /// Dispatches on the runtime type of data. The tests run in a fixed order and the first
        /// match wins. A type matching none of them, or null data, gives null.
        /// </summary>
        public object GenerateGlimpseDimensionObject(object data, FeederAlertGroupItemFilter filter)
        {
            if (data == null)
                return null;

            GlimpseGeographyIpRangeFlyweight geo = data as GlimpseGeographyIpRangeFlyweight;
            if (geo != null)
                return GenerateDimensionObjectFromGeoData(geo, filter);

            GlimpseAjaxRecord ajaxRecord;

            GlimpseDetailsRecord detailsRecord = data as GlimpseDetailsRecord;
            if (detailsRecord != null)
                return GenerateDimensionObjectFromGlimpseWeb(detailsRecord, filter);

            GlimpseWebDetailsRecord webRecord = data as GlimpseWebDetailsRecord;
            if (webRecord != null)
                return GenerateDimensionObjectFromGlimpseWeb(webRecord, filter);

            GlimpseTraceRouteRecord traceRouteRecord = data as GlimpseTraceRouteRecord;
            if (traceRouteRecord != null)
                return GenerateDimensionObjectFromGlimpseTraceRoute(traceRouteRecord, filter);

            GlimpseDetailsScriptErrorData errorData = data as GlimpseDetailsScriptErrorData;
            if (errorData != null)
                return GenerateDimensionObjectFromGlimpseErrors(errorData, filter);

            GlimpseFlexData flexData = data as GlimpseFlexData;
            if (flexData != null)
                return GenerateDimensionObjectFromGlimpseFlex(flexData, filter);

            GlimpseFlexRecord flexRecord = data as GlimpseFlexRecord;
            if (flexRecord != null)
                return GenerateDimensionObjectFromGlimpseFlex(flexRecord, filter);

            GlimpseMobileRecord mobileRecord = data as GlimpseMobileRecord;
            if (mobileRecord != null)
                return GenerateDimensionObjectFromGlimpseMobile(mobileRecord, filter);

            GlimpseMobileRequestData mobileRequestData = data as GlimpseMobileRequestData;
            if (mobileRequestData != null)
                return GenerateDimensionObjectFromGlimpseMobileRequest(mobileRequestData, filter);

            GlimpseMobileScreenData mobileScreenData = data as GlimpseMobileScreenData;
            if (mobileScreenData != null)
                return GenerateDimensionObjectFromGlimpseMobileScreen(mobileScreenData, filter);

            GlimpseSingleObjectRecord singleObjectRecord = data as GlimpseSingleObjectRecord;
            if (singleObjectRecord != null)
                return GenerateDimensionObjectFromSingleObjectRecord(singleObjectRecord, filter);

            GlimpseWebProductRecord webProductRecord = data as GlimpseWebProductRecord;
            if (webProductRecord != null)
                return GenerateDimensionObjectFromGlimpseWebProduct(webProductRecord, filter);

            GlimpseWebZoneRecord webZoneRecord = data as GlimpseWebZoneRecord;
            if (webZoneRecord != null)
                return GenerateDimensionObjectFromGlimpseWebZone(webZoneRecord, filter);

            ajaxRecord = data as GlimpseAjaxRecord;
            if (ajaxRecord != null)
                return GenerateDimensionObjectFromGlimpseAjax(ajaxRecord, filter);

            return null;
        }

        public object GenerateDimensionObjectFromGlimpseWeb(object data, FeederAlertGroupItemFilter filter)
        {
            // Passes only a GlimpseDetailsRecord through. Any other object becomes null here and
            // yields the empty string.
            return GenerateDimensionObjectFromGlimpseWeb(data as GlimpseDetailsRecord, filter);
        }

        public object GenerateDimensionObjectFromGlimpseMobile(object data, FeederAlertGroupItemFilter filter)
        {
            return GenerateDimensionObjectFromGlimpseMobile(data as GlimpseMobileRecord, filter);
        }

        public object GenerateDimensionObjectFromGlimpseMobileRequest(object data, FeederAlertGroupItemFilter filter)
        {
            return GenerateDimensionObjectFromGlimpseMobileRequest(data as GlimpseMobileRequestData, filter);
        }

        public object GenerateDimensionObjectFromGlimpseMobileScreen(object data, FeederAlertGroupItemFilter filter)
        {
            return GenerateDimensionObjectFromGlimpseMobileScreen(data as GlimpseMobileScreenData, filter);
        }

        /// <summary>
        /// Maps one geography field per filter type. filter must not be null, while geoIpRangeData
        /// may be null. Filter types not listed return null, and then the dimension key keeps its
        /// earlier value.
        /// </summary>
        public object GenerateDimensionObjectFromGeoData(GlimpseGeographyIpRangeFlyweight geoIpRangeData, FeederAlertGroupItemFilter filter)
        {
            string name = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.Asn:
                    name = GetNamedKeyAndSetDimensionObject(GetAsnName, geoIpRangeData != null ? geoIpRangeData.Asn : NotFoundId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.City:
                    // City and state ids are adapted before lookup, matching GetDimension's
                    // handling of City and Region. Missing data falls back to NotFoundId, which
                    // the int overload stores as key 0 and names as null.
                    name = GetNamedKeyAndSetDimensionObject(GetCityName, geoIpRangeData != null ? FeederCountryStateCityJob.AdaptId(geoIpRangeData.CityId) : NotFoundId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Continent:
                    // ContinentId may be null even with geography data present, and it then falls
                    // back to 0 as well.
                    name = GetNamedKeyAndSetDimensionObject(GetContinentName, (int)(geoIpRangeData?.ContinentId ?? NotFoundId), true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Country:
                    name = GetNamedKeyAndSetDimensionObject(GetCountryName, (int)(geoIpRangeData != null ? geoIpRangeData.CountryIdValidated : NotFoundId), true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Domain:
                    // DomainId read through ?. is nullable, which picks the nullable overload.
                    // Missing geography data stores a null key and returns null without a lookup.
                    name = GetNamedKeyAndSetDimensionObject(GetGlimpseDomainName, geoIpRangeData?.DomainId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Isp:
                    name = GetNamedKeyAndSetDimensionObject(GetGlimpseIspName, geoIpRangeData != null ? geoIpRangeData.IspId : NotFoundId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Organization:
                    name = GetNamedKeyAndSetDimensionObject(GetGlimpseOrganizationName, geoIpRangeData?.OrganizationId ?? 0, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.RegionId:
                    name = GetNamedKeyAndSetDimensionObject(GetStateName, geoIpRangeData != null ? FeederCountryStateJob.AdaptId(geoIpRangeData.StateId) : NotFoundId, true, filter.DisplayAsFullText);
                    break;
            }

            return name;
        }

        /// <summary>
        /// Returns an empty string for null data. Filter types not handled here fall through to the
        /// record's geography data, which returns null when there is none.
        /// </summary>
        public object GenerateDimensionObjectFromGlimpseWeb(GlimpseDetailsRecord data, FeederAlertGroupItemFilter filter)
        {
            object result = string.Empty;
            if (null == data)
                return result;

            // Most branches need the web record. When it is null they return the empty string that
            // result starts with and leave the dimension key as it was.
            GlimpseWebDetailsRecord webRecord = data.WebRecord;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ClientBrowserId:
                    if (null != webRecord)
                        result = GetNamedKeyAndSetDimensionObject(GetGlimpseBrowserName, webRecord.BrowserTypeId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.ClientBrowserVersion:
                    if (null != webRecord)
                    {
                        // The version is cast to ushort for the name. The stored key, when asked
                        // for, uses the uncast value, e.g. "17-5".
                        result = GetGlimpseBrowserVersionName(webRecord.BrowserTypeId, (ushort)webRecord.BrowserMajorVersion);
                        if (_storeKeyGenerateString)
                            _dimensionKeyFromGenerateObject = GetIdVersionString(webRecord.BrowserTypeId, webRecord.BrowserMajorVersion);
                    }
                    break;
                case AvailableLightCustomReportNonDateKey.EventTimestampDateModifiedUtcGlimpseKey:
                    // Non-id dimensions store the raw value itself as the key.
                    result = data.GlimpseKey;
                    _dimensionKeyFromGenerateObject = result;
                    break;
                case AvailableLightCustomReportNonDateKey.HasWaterfall:
                    result = data.HasWaterfall;
                    _dimensionKeyFromGenerateObject = result;
                    break;
                case AvailableLightCustomReportNonDateKey.MobileBrandId:
                    if (null != webRecord)
                        result = GetNamedKeyAndSetDimensionObject(GetGlimpseMobileBrandName, webRecord.MobileBrandTypeId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.MobileDeviceId:
                    // Calls the device name method directly, so this branch sets no dimension key
                    // and the earlier key stays.
                    if (null != webRecord)
                        result = GetGlimpseMobileDeviceName(webRecord.MobileDeviceTypeId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.MobileDeviceVersion:
                    if (null != webRecord)
                    {
                        result = GetGlimpseMobileDeviceVersionName(webRecord.MobileDeviceTypeId, webRecord.MobileDeviceMajorVersion ?? 0);
                        if (_storeKeyGenerateString)
                            _dimensionKeyFromGenerateObject = GetIdVersionString(webRecord.MobileDeviceTypeId, webRecord.MobileDeviceMajorVersion ?? 0);
                    }
                    break;
                case AvailableLightCustomReportNonDateKey.OperatingSystem:
                    if (null != webRecord)
                        result = GetNamedKeyAndSetDimensionObject(GetGlimpseOperatingSystemName, webRecord.OperatingSystemTypeId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.OperatingSystemVersion:
                    if (null != webRecord)
                    {
                        result = GetGlimpseOperatingSystemVersionName(webRecord.OperatingSystemTypeId, (ushort)webRecord.OperatingSystemMajorVersion);
                        if (_storeKeyGenerateString)
                            _dimensionKeyFromGenerateObject = GetIdVersionString(webRecord.OperatingSystemTypeId, webRecord.OperatingSystemMajorVersion);
                    }
                    break;
                case AvailableLightCustomReportNonDateKey.PageUrl:
                    if (null != webRecord)
                    {
                        // PageUrl and ZoneStep split records by IsView: non-view records fill
                        // PageUrl, view records fill ZoneStep, and the other side gets an empty
                        // string.
                        result = webRecord.IsView ? string.Empty : webRecord.PageUrl;
                        _dimensionKeyFromGenerateObject = result;
                    }
                    break;
                case AvailableLightCustomReportNonDateKey.SonarLocationId:
                    // Sonar location comes from the details record itself, so this branch needs no
                    // web record.
                    result = GetNamedKeyAndSetDimensionObject(GetSonarLocationName, data.SonarLocationId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.SourceUrl:
                    if (null != webRecord)
                    {
                        result = webRecord.PageUrl;
                        _dimensionKeyFromGenerateObject = result;
                    }
                    break;
                case AvailableLightCustomReportNonDateKey.UserAgent:
                    if (null != webRecord)
                    {
                        result = webRecord.UserAgent;
                        _dimensionKeyFromGenerateObject = result;
                    }
                    break;
                case AvailableLightCustomReportNonDateKey.UserNetworkScore:
                    if (null != webRecord)
                    {
                        result = webRecord.UserNetworkScore;
                        _dimensionKeyFromGenerateObject = result;
                    }
                    break;
                case AvailableLightCustomReportNonDateKey.ZoneStep:
                    if (null != webRecord)
                    {
                        result = webRecord.IsView ? webRecord.PageUrl : string.Empty;
                        _dimensionKeyFromGenerateObject = result;
                    }
                    break;
                default:
                    // Everything else goes to the geography data.
                    result = GenerateDimensionObjectFromGlimpseRecord(data, filter);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Web-record entry point. It handles the user agent and URL filters itself and defers the
        /// rest to its details record, which returns an empty string when that record is null.
        /// </summary>
        public object GenerateDimensionObjectFromGlimpseWeb(GlimpseWebDetailsRecord data, FeederAlertGroupItemFilter filter)
        {
            object result = string.Empty;
            if (null == data)
                return result;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ClientBrowserId:
                    result = GetNamedKeyAndSetDimensionObject(GetGlimpseBrowserName, data.BrowserTypeId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.ClientBrowserVersion:
                    result = GetGlimpseBrowserVersionName(data.BrowserTypeId, (ushort)data.BrowserMajorVersion);
                    if (_storeKeyGenerateString)
                        _dimensionKeyFromGenerateObject = GetIdVersionString(data.BrowserTypeId, data.BrowserMajorVersion);
                    break;
                case AvailableLightCustomReportNonDateKey.ErrorCode:
                    // Prefers the details record's error code dimension. Without one it uses the
                    // record's own ErrorCode value.
                    if (data.DetailsRecord != null)
                        result = data.DetailsRecord.ErrorCodeDimension;
                    else
                        result = data.ErrorCode.Value;
                    break;
                case AvailableLightCustomReportNonDateKey.MobileBrandId:
                    result = GetNamedKeyAndSetDimensionObject(GetGlimpseMobileBrandName, data.MobileBrandTypeId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.MobileDeviceId:
                    result = GetGlimpseMobileDeviceName(data.MobileDeviceTypeId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.MobileDeviceVersion:
                    result = GetGlimpseMobileDeviceVersionName(data.MobileDeviceTypeId, data.MobileDeviceMajorVersion ?? 0);
                    if (_storeKeyGenerateString)
                        _dimensionKeyFromGenerateObject = GetIdVersionString(data.MobileDeviceTypeId, data.MobileDeviceMajorVersion ?? 0);
                    break;
                case AvailableLightCustomReportNonDateKey.OperatingSystem:
                    result = GetNamedKeyAndSetDimensionObject(GetGlimpseOperatingSystemName, data.OperatingSystemTypeId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.OperatingSystemVersion:
                    result = GetGlimpseOperatingSystemVersionName(data.OperatingSystemTypeId, (ushort)data.OperatingSystemMajorVersion);
                    if (_storeKeyGenerateString)
                        _dimensionKeyFromGenerateObject = GetIdVersionString(data.OperatingSystemTypeId, data.OperatingSystemMajorVersion);
                    break;
                case AvailableLightCustomReportNonDateKey.PageUrl:
                    result = data.IsView ? string.Empty : data.PageUrl;
                    _dimensionKeyFromGenerateObject = result;
                    break;
                case AvailableLightCustomReportNonDateKey.SourceUrl:
                    result = data.PageUrl;
                    _dimensionKeyFromGenerateObject = result;
                    break;
                case AvailableLightCustomReportNonDateKey.UserAgent:
                    result = data.UserAgent;
                    _dimensionKeyFromGenerateObject = result;
                    break;
                case AvailableLightCustomReportNonDateKey.ZoneStep:
                    // Mirror of the PageUrl branch: only view records give a URL here.
                    result = data.IsView ? data.PageUrl : string.Empty;
                    _dimensionKeyFromGenerateObject = result;
                    break;
                default:
                    result = GenerateDimensionObjectFromGlimpseWeb(data.DetailsRecord, filter);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Trace route values are returned without updating the dimension key, apart from the
        /// default path.
        /// </summary>
        public object GenerateDimensionObjectFromGlimpseTraceRoute(GlimpseTraceRouteRecord data, FeederAlertGroupItemFilter filter)
        {
            object result = string.Empty;
            if (null == data)
                return result;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.DestinationIP:
                    // Destination and host come from the trace route summary and are null when
                    // there is no summary.
                    result = data.TraceRouteSummary?.Address;
                    break;
                case AvailableLightCustomReportNonDateKey.ErrorCode:
                    if (data.DetailsRecord != null)
                        result = data.DetailsRecord.ErrorCodeDimension;
                    else
                        result = (int)data.ErrorCode;
                    break;
                case AvailableLightCustomReportNonDateKey.ErrorType:
                    result = GetErrorTypeIdOrFullText((int)data.ErrorType, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Host:
                case AvailableLightCustomReportNonDateKey.PageUrl:
                case AvailableLightCustomReportNonDateKey.SourceUrl:
                    result = data.TraceRouteSummary?.Host;
                    break;
                default:
                    result = GenerateDimensionObjectFromGlimpseWeb(data.DetailsRecord, filter);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Handles only the message and URL filters. Any other filter returns an empty string
        /// without deferring to another record.
        /// </summary>
        public object GenerateDimensionObjectFromGlimpseErrors(GlimpseDetailsScriptErrorData data, FeederAlertGroupItemFilter filter)
        {
            object result = string.Empty;
            if (null == data)
                return result;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ErrorMessage:
                    result = data.Message;
                    _dimensionKeyFromGenerateObject = result;
                    break;
                case AvailableLightCustomReportNonDateKey.Url:
                    result = data.Url;
                    _dimensionKeyFromGenerateObject = result;
                    break;
            }

            return result;
        }

        public object GenerateDimensionObjectFromGlimpseFlex(GlimpseFlexData data, FeederAlertGroupItemFilter filter)
        {
            object result = string.Empty;
            if (null == data)
                return result;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.FlexLogTypeDimension:
                    JsonObject json = data.JsonData;
                    if (null != json)
                        result = GlimpseFlexData.GetDimensionKey(json, false);
                    break;
                case AvailableLightCustomReportNonDateKey.FlexValueMap:
                    JsonPath jsonPath = filter.JsonPathObject;
                    // A parsed JSON path on the filter takes priority over the filter's associated
                    // key for picking the mapped value.
                    if (null != jsonPath)
                        result = data.GetDimensionKey(jsonPath);
                    else
                        result = data.GetDimensionKey(filter.FilterAssociatedKey);
                    break;
                default:
                    GlimpseFlexRecord flexRecord = data.FlexRecord;
                    if (null != flexRecord)
                        result = GenerateDimensionObjectFromGlimpseFlex(flexRecord, filter);
                    break;
            }

            return result;
        }

        public object GenerateDimensionObjectFromGlimpseFlex(GlimpseFlexRecord data, FeederAlertGroupItemFilter filter)
        {
            // Flex record fields are returned as they are. Only the UserId branch records a
            // dimension key; the rest leave the earlier key.
            object result = string.Empty;
            if (null == data)
                return result;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ClientIp:
                    result = data.UserIPAddress;
                    break;
                case AvailableLightCustomReportNonDateKey.GlimpseEventIdGlimpseKey:
                    result = data.GlimpseEventId;
                    break;
                case AvailableLightCustomReportNonDateKey.GlimpseEventInternalTagsString:
                    result = data.GlimpseEventInternalTagsJsonString;
                    break;
                case AvailableLightCustomReportNonDateKey.TimestampEventUtcString:
                    result = data.TimestampEventUtcString;
                    break;
                case AvailableLightCustomReportNonDateKey.MachineNameGlimpseKey:
                    result = data.MachineName;
                    break;
                case AvailableLightCustomReportNonDateKey.MonitorTypeId:
                    result = data.ApplicationName;
                    break;
                case AvailableLightCustomReportNonDateKey.ApplicationVersion:
                    result = data.ApplicationVersion;
                    break;
                case AvailableLightCustomReportNonDateKey.TransactionId:
                    result = data.TransactionId;
                    break;
                case AvailableLightCustomReportNonDateKey.UserId:
                    result = data.UserId;
                    _dimensionKeyFromGenerateObject = result;
                    break;
                default:
                    // Remaining filters go to the record's geography data.
                    result = GenerateDimensionObjectFromGlimpseRecord(data, filter);
                    break;
            }

            return result;
        }

        public object GenerateDimensionObjectFromGlimpseMobile(GlimpseMobileRecord data, FeederAlertGroupItemFilter filter)
        {
            object result = string.Empty;
            if (null == data)
                return result;

            // Operating system and device version branches need the application data and return an
            // empty string without it.
            GlimpseMobileApplicationData mobileRecord = data.ApplicationData;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.OperatingSystem:
                    if (null != mobileRecord)
                        result = GetNamedKeyAndSetDimensionObject(GetGlimpseOperatingSystemName, mobileRecord.OperatingSystemTypeId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.OperatingSystemVersion:
                    if (null != mobileRecord)
                    {
                        result = GetGlimpseOperatingSystemVersionName(mobileRecord.OperatingSystemTypeId, (ushort)mobileRecord.OperatingSystemMajorVersion);
                        if (_storeKeyGenerateString)
                            _dimensionKeyFromGenerateObject = GetIdVersionString(mobileRecord.OperatingSystemTypeId, mobileRecord.OperatingSystemMajorVersion);
                    }
                    break;
                case AvailableLightCustomReportNonDateKey.MobileDeviceVersion:
                    if (null != mobileRecord)
                    {
                        result = GetGlimpseMobileDeviceVersionName(mobileRecord.MobileDeviceTypeId, mobileRecord.MobileDeviceMajorVersion ?? 0);
                        if (_storeKeyGenerateString)
                            _dimensionKeyFromGenerateObject = GetIdVersionString(mobileRecord.MobileDeviceTypeId, mobileRecord.MobileDeviceMajorVersion ?? 0);
                    }
                    break;
                default:
                    // Other filters resolve from the mobile record's geography data.
                    result = GenerateDimensionObjectFromGlimpseRecord(data, filter);
                    break;
            }

            return result;
        }

        public object GenerateDimensionObjectFromGlimpseMobileRequest(GlimpseMobileRequestData data, FeederAlertGroupItemFilter filter)
        {
            object result = string.Empty;
            if (null == data)
                return result;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.PageUrl:
                case AvailableLightCustomReportNonDateKey.SourceUrl:
                    // Both URL filters return the request URL and store it as the key; other
                    // filters defer to the parent mobile record.
                    result = data.Url;
                    _dimensionKeyFromGenerateObject = result;
                    break;
                default:
                    GlimpseMobileRecord mobileRecord = data.MobileRecord;
                    if (null != mobileRecord)
                        result = GenerateDimensionObjectFromGlimpseMobile(mobileRecord, filter);
                    break;
            }

            return result;
        }

        public object GenerateDimensionObjectFromGlimpseMobileScreen(GlimpseMobileScreenData data, FeederAlertGroupItemFilter filter)
        {
            object result = string.Empty;
            if (null == data)
                return result;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.PageUrl:
                case AvailableLightCustomReportNonDateKey.SourceUrl:
                    // For screens, the screen name fills both URL filters and becomes the key.
                    result = data.ScreenName;
                    _dimensionKeyFromGenerateObject = result;
                    break;
                default:
                    GlimpseMobileRecord mobileRecord = data.MobileRecord;
                    if (null != mobileRecord)
                        result = GenerateDimensionObjectFromGlimpseMobile(mobileRecord, filter);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Handles the same user agent filters as the web record, using the single-object record's
        /// own ids. The rest defer to its details record.
        /// </summary>
        public object GenerateDimensionObjectFromSingleObjectRecord(GlimpseSingleObjectRecord data, FeederAlertGroupItemFilter filter)
        {
            object result = string.Empty;
            if (null == data)
                return result;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ClientBrowserId:
                    result = GetNamedKeyAndSetDimensionObject(GetGlimpseBrowserName, data.BrowserTypeId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.ClientBrowserVersion:
                    result = GetGlimpseBrowserVersionName(data.BrowserTypeId, (ushort)data.BrowserMajorVersion);
                    if (_storeKeyGenerateString)
                        _dimensionKeyFromGenerateObject = GetIdVersionString(data.BrowserTypeId, data.BrowserMajorVersion);
                    break;
                case AvailableLightCustomReportNonDateKey.MobileBrandId:
                    result = GetNamedKeyAndSetDimensionObject(GetGlimpseMobileBrandName, data.MobileBrandTypeId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.MobileDeviceId:
                    result = GetGlimpseMobileDeviceName(data.MobileDeviceTypeId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.MobileDeviceVersion:
                    result = GetGlimpseMobileDeviceVersionName(data.MobileDeviceTypeId, data.MobileDeviceMajorVersion ?? 0);
                    if (_storeKeyGenerateString)
                        _dimensionKeyFromGenerateObject = GetIdVersionString(data.MobileDeviceTypeId, data.MobileDeviceMajorVersion ?? 0);
                    break;
                case AvailableLightCustomReportNonDateKey.OperatingSystem:
                    result = GetNamedKeyAndSetDimensionObject(GetGlimpseOperatingSystemName, data.OperatingSystemTypeId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.OperatingSystemVersion:
                    result = GetGlimpseOperatingSystemVersionName(data.OperatingSystemTypeId, (ushort)data.OperatingSystemMajorVersion);
                    if (_storeKeyGenerateString)
                        _dimensionKeyFromGenerateObject = GetIdVersionString(data.OperatingSystemTypeId, data.OperatingSystemMajorVersion);
                    break;
                default:
                    result = GenerateDimensionObjectFromGlimpseWeb(data.DetailsRecord, filter);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Handles provider filters from the product record; others go to the parent record.
        /// </summary>
        public object GenerateDimensionObjectFromGlimpseWebProduct(GlimpseWebProductRecord data, FeederAlertGroupItemFilter filter)
        {
            object result = string.Empty;
            if (null == data)
                return result;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ProviderProductId:
                    // Ids 0, -2 and -3 are not above 0, so the int overload stores them as keys
                    // but returns null without naming them.
                    result = GetNamedKeyAndSetDimensionObject(GetGlimpseProviderProductName, data.ProductId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.ProviderType:
                    result = GetNamedKeyAndSetDimensionObject(GetGlimpseProviderTypeName, data.ProductType, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.Provider:
                    result = GetNamedKeyAndSetDimensionObject(GetGlimpseProviderName, data.ProviderId, true, filter.DisplayAsFullText);
                    break;
                default:
                    result = GenerateDimensionObjectFromGlimpseWeb(data.Parent, filter);
                    break;
            }

            return result;
        }

        public object GenerateDimensionObjectFromGlimpseWebZone(GlimpseWebZoneRecord data, FeederAlertGroupItemFilter filter)
        {
            object result = string.Empty;
            if (null == data)
                return result;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ContentZone:
                    // Zone ids name content zones; other filters go to the parent record.
                    result = GetNamedKeyAndSetDimensionObject(GetContentZoneName, data.ZoneId, true, filter.DisplayAsFullText);
                    break;
                default:
                    result = GenerateDimensionObjectFromGlimpseWeb(data.Parent, filter);
                    break;
            }

            return result;
        }

        public object GenerateDimensionObjectFromGlimpseAjax(GlimpseAjaxRecord data, FeederAlertGroupItemFilter filter)
        {
            object result = string.Empty;
            if (null == data)
                return result;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.AjaxMethodType:
                    // The AjaxMethodType filter yields the record's PageUrl and stores it as the
                    // key.
                    result = data.PageUrl;
                    _dimensionKeyFromGenerateObject = result;
                    break;
                default:
                    result = GenerateDimensionObjectFromGlimpseWeb(data.Parent, filter);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Not among the types GenerateGlimpseDimensionObject tests for. Error filters format codes
        /// directly, and targeted geography filters name the record's own ids.
        /// </summary>
        public object GenerateDimensionObjectsFromBandwidthTest(GlimpseEndpointBandwidthRecord data, FeederAlertGroupItemFilter filter)
        {
            object result = string.Empty;
            if (null == data)
                return result;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ErrorCode:
                    // The error code text is built from the monitor type and code by
                    // GlimpseDetailsRecord. No key is stored.
                    result = GlimpseDetailsRecord.GetErrorCodeDimensionString(data.MonitorType, (int)data.ErrorCode);
                    break;
                case AvailableLightCustomReportNonDateKey.ErrorType:
                    result = GetErrorTypeIdOrFullText((int)data.ErrorType, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.TargetedGeographyCityId:
                    // The record's city and state ids go to the name methods without AdaptId.
                    result = GetNamedKeyAndSetDimensionObject(GetCityName, data.CityId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.TargetedGeographyContinentId:
                    result = GetNamedKeyAndSetDimensionObject(GetContinentName, (int)data.ContinentId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.TargetedGeographyCountryId:
                    result = GetNamedKeyAndSetDimensionObject(GetCountryName, (int)data.CountryId, true, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.TargetedGeographyStateId:
                    result = GetNamedKeyAndSetDimensionObject(GetStateName, data.RegionId, true, filter.DisplayAsFullText);
                    break;
                default:
                    // Remaining filters use the details record's geography data, and give null
                    // when it is absent.
                    result = GenerateDimensionObjectFromGlimpseRecord(data.DetailsRecord, filter);
                    break;
            }

            return result;
        }

        private object GenerateDimensionObjectFromGlimpseRecord(IGlimpseRecord data, FeederAlertGroupItemFilter filter)
        {
            // Shared fallback for records with geography data. A null record or no geography data
            // gives null rather than an empty string.
            GlimpseGeographyIpRangeFlyweight geo = data != null ? data.GeographyIpRangeData : null;
            return geo != null ? GenerateDimensionObjectFromGeoData(geo, filter) : null;
        }

        #endregion
    }
}
