/*
 * Turns numeric dimension ids found in reporting and real-user records into values for display.
 * Depending on flags, the result is the raw id, the name looked up in a feeder job singleton or
 * enum, or a "name [id]" string. Static helpers do the lookups, the formatting and the id
 * conversions up a hierarchy, such as city to country to continent, or site and test to division
 * to client. Instance methods wrap those helpers and remember the last resolved text in _namedKey
 * and the last feeder object in a per-kind field. GenerateGlimpseDimensionObject routes a record
 * by its runtime type to a generator that reads the field chosen by filter.FilterType and sets
 * DimensionKeyFromGenerateObject as the grouping key. A generator that does not handle the filter
 * type passes the work to a parent or details record, and the chain ends at the record's geo IP
 * data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common {
   /// <summary>
   /// Static members depend only on the feeder job singletons and the continent table. Instance
   /// members also write the fields below, so read a result from NamedKey,
   /// DimensionKeyFromGenerateObject or the matching property before making the next lookup on the
   /// same instance.
   /// </summary>
   public class DataViewDimensionHelper {
      #region External Utilities for Caching
      /// <summary>
      /// FormatDisplayAsFullText puts this text in place of a missing or forced-out name, for
      /// example "NA [12]". The static GetGeographyCityName also returns it for a null id.
      /// </summary>
      public const string NA = "NA";
      /// <summary>
      /// GetLabelAndValueString joins label and value with this character, and
      /// ParseMapDimensionValue splits on its first occurrence. A label that itself contains the
      /// character would therefore split early when parsed back.
      /// </summary>
      public const char KeyValueSeparator = ':';
      /// <summary>
      /// The mobile device name methods return this for id 0 without any feeder lookup.
      /// </summary>
      private const string FrontEndUnknownDeviceName = "Desktop";
      /// <summary>
      /// The full-text form of the unknown device name. It has the same "name [id]" shape that
      /// FormatDisplayAsFullText builds, with 0 as the id.
      /// </summary>
      private const string FrontEndUnknownDeviceNameWithId = "Desktop [0]";

      /// <summary>
      /// GenerateDimensionObjectFromGeoData uses this as the id when the geo record is null. The
      /// int overload of GetNamedKeyAndSetDimensionObject looks up only ids above zero, so this id
      /// yields null text and a dimension key of 0. The field is static, so every instance shares
      /// it.
      /// </summary>
      private static byte NotFoundId = 0;
      /// <summary>
      /// This holds the continent id to display name table. The static constructor replaces it and
      /// fills it once, and GetContinentName only reads from it.
      /// </summary>
      private static IDictionary<int, string> _dictionaryContinents = new Dictionary<int, string>();
      #endregion

      #region Members
      /// <summary>
      /// This signature matches the instance Get...Name methods, so
      /// GetNamedKeyAndSetDimensionObject can take any of them as a method group and call it with
      /// the reset and full-text flags.
      /// </summary>
      private delegate string GetFromId(int id, bool resetNamedKey = true, bool displayAsFullText = false);
      private delegate string GetFromIdAndVersion(int id, ushort version);

      /// <summary>
      /// When this is true, the version cases in the generators store an "id-version" string as the
      /// dimension key. When it is false, those cases leave the key as an earlier call set it.
      /// </summary>
      private bool _storeKeyGenerateString;

      /// <summary>
      /// This field is the shared text buffer for instance lookups. It is passed by ref into the
      /// static helpers, cleared to string.Empty when resetNamedKey is true, and then returned as
      /// the result.
      /// </summary>
      private string _namedKey;

      /// <summary>
      /// This is the grouping key written by the generators. Nothing clears it between calls, so a
      /// branch that does not write it leaves the value from the previous record or filter.
      /// </summary>
      private object _dimensionKeyFromGenerateObject;

      /// <summary>
      /// This field and the other feeder fields below each hold the object found by the most recent
      /// lookup of that kind. A field is set to null when the lookup missed or was skipped for id
      /// 0.
      /// </summary>
      private FeederAsnGlobal _asn;

      private FeederBgpPeer _bgpPeer;

      private FeederClient _client;

      private FeederContentZone _contentZone;

      private FeederCountry _country;

      private FeederCountryState _state;

      private FeederCountryStateCity _city;

      private FeederDataView _dataView;

      private FeederDomainGlobal _domain;

      private FeederGeographyCity _geographyCity;

      private FeederGlimpseProvider _glimpseProvider;

      private FeederGlimpseProviderProduct _glimpseProviderProduct;

      private FeederGlimpseProviderType _glimpseProviderType;

      private FeederGlimpseSite _glimpseSite;

      private FeederGlimpseSonarDevice _sonarDevice;

      private FeederGlimpseSonarLocation _sonarLocation;

      private FeederGlimpseSonarNetworkDevice _sonarNetworkDevice;

      /// <summary>
      /// The browser, operating system, mobile brand and mobile device lookups all share this
      /// field, so it reflects whichever of them ran last. After a redirect to a parent entry, it
      /// can hold that parent rather than the entry for the id that was passed in.
      /// </summary>
      private FeederGlimpseUserAgentDetailType _userAgentDetailType;

      private FeederInternetServiceProvider _isp;

      private FeederInternetServiceProviderGlobal _ispGlobal;

      private FeederOrganizationGlobal _organization;

      private FeederProduct _product;

      private FeederSyntheticLocation _syntheticLocation;

      private FeederSyntheticLocationGroup _syntheticLocationGroup;

      private FeederTestFolder _testFolder;

      private ReportFeederDivision _division;

      private ReportFeederTestFlyweight _test;
      #endregion

      #region Enums
      /// <summary>
      /// The reserved ASN ids: zero means unknown, and the two negative values mark special
      /// networks.
      /// </summary>
      public enum AvailableAsnReserved {
         Unknown = 0,
         PrivateNetwork = -1,
         NullNetwork = -2,
      }

      /// <summary>
      /// The reserved internet service ids: zero means unknown, and -1 selects the default service
      /// for an ISP.
      /// </summary>
      public enum AvailableInternetServiceReserved {
         Unknown = 0,
         DefaultInternetServiceForISP = -1,
      }
      #endregion

      #region Public Properties
      /// <summary>
      /// This property and the similar read-only ones below expose the feeder object cached by the
      /// last matching Get...Name call, so read them right after that call.
      /// </summary>
      public FeederAsnGlobal Asn => _asn;

      public FeederBgpPeer BgpPeer => _bgpPeer;

      public FeederClient Client => _client;

      public FeederContentZone ContentZone => _contentZone;

      public FeederCountry Country => _country;

      public FeederCountryStateCity City => _city;

      public FeederDataView DataView => _dataView;

      /// <summary>
      /// This property is settable, so a caller can clear it before a Generate... call and tell
      /// whether that call wrote a key at all.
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
      /// After any instance Get...Name or Generate... call, this holds the text that call resolved,
      /// or a leftover value when the call skipped the lookup.
      /// </summary>
      public string NamedKey {
         get => _namedKey;
         set => _namedKey = value;
      }

      public FeederOrganizationGlobal Organization => _organization;

      public FeederProduct Product => _product;

      public FeederGlimpseSonarDevice SonarDevice => _sonarDevice;

      public FeederGlimpseSonarLocation SonarLocation => _sonarLocation;

      public FeederCountryState State => _state;

      /// <summary>
      /// Set this before calling the generators to have the version cases record a combined
      /// "id-version" key.
      /// </summary>
      public bool StoreKeyGenerateString {
         get => _storeKeyGenerateString;
         set => _storeKeyGenerateString = value;
      }

      public FeederSyntheticLocation SyntheticLocation => _syntheticLocation;

      public FeederSyntheticLocationGroup SyntheticLocationGroup => _syntheticLocationGroup;

      public ReportFeederTestFlyweight Test => _test;

      public FeederTestFolder TestFolder => _testFolder;
      #endregion

      #region Constructors
      /// <summary>
      /// Builds the continent name table once, before the class is first used. Most enum members
      /// keep their identifier as the display name, and two members get a spaced form instead.
      /// </summary>
      static DataViewDimensionHelper() {
         // The capacity is only an initial size; the dictionary grows if the enum has more
         // members.
         _dictionaryContinents = new Dictionary<int, string>(15);
         foreach (AvailableContinent value in Enum.GetValues(typeof(AvailableContinent))) {
            string valueString;
            if (value == AvailableContinent.NorthAmerica) {
               valueString = "North America";
            } else if (value == AvailableContinent.SouthAmerica) {
               valueString = "South America";
            } else {
               valueString = value.ToString();
            }
            // The indexer assigns instead of calling Add. If two enum members share a numeric
            // value, Enum.GetValues returns that value twice, and the second assignment simply
            // overwrites the first instead of throwing.
            _dictionaryContinents[(int)value] = valueString;
         }

      }

      /// <summary>
      /// A new instance starts with every cached feeder object null, no named key, no dimension
      /// key, and key-string storing off.
      /// </summary>
      public DataViewDimensionHelper() { }
      #endregion

      #region Static Methods
      /// <summary>
      /// Walks from city to country to continent. If the country cannot be resolved, the result is
      /// 0. For example, a null city id gives a country of 0, and the method returns 0 without
      /// looking up a continent.
      /// </summary>
      public static long? ConvertCityIdToContinentId(long? cityId) {
         var countryId = ConvertCityIdToCountryId(cityId);
         if (countryId <= 0) {
            return 0;
         }
         return ConvertCountryIdToContinentId(countryId);
      }

      /// <summary>
      /// The city id is first passed through FeederCountryStateCityJob.AdaptId, then used as the
      /// key. A null id, a job that is not running, or an unknown city all give 0, never null. In
      /// an unchecked context, the cast to int keeps only the low 32 bits of a larger long.
      /// </summary>
      public static long? ConvertCityIdToCountryId(long? cityId) {
         var city = cityId == null ? null : FeederCountryStateCityJob.Instance?[FeederCountryStateCityJob.AdaptId((int)cityId.Value)];
         return city?.CountryId ?? 0;
      }

      /// <summary>
      /// Works the same way as the city-to-country conversion but returns the city's StateId, with
      /// 0 for null or unknown input.
      /// </summary>
      public static long? ConvertCityIdToRegionId(long? cityId) {
         var city = cityId == null ? null : FeederCountryStateCityJob.Instance?[FeederCountryStateCityJob.AdaptId((int)cityId.Value)];
         return city?.StateId ?? 0;
      }

      /// <summary>
      /// The location id is narrowed to short, the key type of the synthetic location table. Unlike
      /// its siblings, this conversion returns null rather than 0 when the location or the job is
      /// missing.
      /// </summary>
      public static long? ConvertLocationIdToInternetServiceRegionId(long? locationId) {
         var item = locationId == null ? null : FeederSyntheticLocationJob.Instance?[(short)locationId.Value];
         return item?.InternetServiceRegionId;
      }

      public static long? ConvertCityIdToInternetServiceRegionId(long? cityId) {
         // The city id is narrowed to int, the key type of the geography city table.
         var item = cityId == null ? null : FeederGeographyCityJob.Instance?[(int)cityId.Value];
         // An unknown city gives country 0. The country lookup that follows then validates 0 and
         // looks it up as key 0.
         var countryId = item?.CountryId ?? 0;
         return ConvertCountryIdToInternetServiceRegionId(countryId);
      }

      /// <summary>
      /// The id is validated before it is narrowed to short. For example, 300 becomes 0 and 42
      /// stays 42. A missing country or job gives 0.
      /// </summary>
      public static long? ConvertCountryIdToInternetServiceRegionId(long? countryId) {
         var item = countryId == null ? null : FeederCountryJob.Instance?[(short)ValidateCountryId((int)countryId.Value)];
         return item?.InternetServiceRegionId ?? 0;
      }

      /// <summary>
      /// Uses the same validation and short key as the region conversion and returns the country's
      /// ContinentId, or 0 when the country cannot be found.
      /// </summary>
      public static long? ConvertCountryIdToContinentId(long? countryId) {
         var item = countryId == null ? null : FeederCountryJob.Instance?[(short)ValidateCountryId((int)countryId.Value)];
         return item?.ContinentId ?? 0;
      }

      /// <summary>
      /// A division id resolves to a client only when the division record has IsParentClient set.
      /// In that case the record's own ObjectId is returned. Any other record, a null id, or a
      /// missing job gives 0.
      /// </summary>
      public static long? ConvertDivisionIdToClientId(long? divisionId) {
         var item = divisionId == null ? null : ReportFeederDivisionJob.Instance?[(int)divisionId.Value];
         return item?.IsParentClient == true ? item.ObjectId : 0;
      }

      /// <summary>
      /// Walks from site to division to client. A division id of 0 or less stops the walk with 0. A
      /// null division would also end at 0, because the client conversion returns 0 for null.
      /// </summary>
      public static long? ConvertSiteIdToClientId(long? siteId) {
         var divisionId = ConvertSiteIdToDivisionId(siteId);
         if (divisionId <= 0) {
            return 0;
         }
         return ConvertDivisionIdToClientId(divisionId);
      }

      /// <summary>
      /// Sites are keyed by int, so long site ids are narrowed. A missing site, or a missing
      /// DivisionId, gives 0.
      /// </summary>
      public static long? ConvertSiteIdToDivisionId(long? siteId) {
         var item = siteId == null ? null : FeederGlimpseSiteJob.Instance?[(int)siteId.Value];
         return item?.DivisionId ?? (int?)0;
      }

      /// <summary>
      /// Uses the same two-step walk as the site conversion, starting from the test flyweight's
      /// division.
      /// </summary>
      public static long? ConvertTestIdToClientId(long? testId) {
         var divisionId = ConvertTestIdToDivisionId(testId);
         if (divisionId <= 0) {
            return 0;
         }
         return ConvertDivisionIdToClientId(divisionId);
      }

      /// <summary>
      /// The test flyweight table is keyed by long, so the test id is used without narrowing. An
      /// unknown test gives 0.
      /// </summary>
      public static long? ConvertTestIdToDivisionId(long? testId) {
         var item = testId == null ? null : ReportFeederTestFlyweightJob.Instance?[testId.Value];
         return item?.DivisionId ?? (int?)0;
      }

      /// <summary>
      /// Returns the test's folder id, with 0 for a null id or an unknown test.
      /// </summary>
      public static long? ConvertTestIdToFolderId(long? testId) {
         var item = testId == null ? null : ReportFeederTestFlyweightJob.Instance?[testId.Value];
         return item?.TestFolderId ?? (int?)0;
      }

      /// <summary>
      /// Returns the test's product id, with 0 for a null id or an unknown test.
      /// </summary>
      public static long? ConvertTestIdToProductId(long? testId) {
         var item = testId == null ? null : ReportFeederTestFlyweightJob.Instance?[testId.Value];
         return item?.ProductId ?? (int?)0;
      }

      /// <summary>
      /// Values 251 and above become 0, and smaller values pass unchanged. For example, 250 stays
      /// 250 and 251 becomes 0.
      /// </summary>
      public static byte ValidateCountryId(byte value) {
         if (value >= 251) {
            return 0;
         }
         return value;
      }

      /// <summary>
      /// The int overload applies the same cut at 251. Negative values pass through unchanged,
      /// because only the upper bound is checked.
      /// </summary>
      public static int ValidateCountryId(int value) {
         if (value >= 251) {
            return 0;
         }
         return value;
      }

      /// <summary>
      /// Resolves a dimension id into the value that goes into a report cell. The id is first
      /// adapted or converted and defaults to 0 when null. With neither display flag set, the long
      /// id is returned. Otherwise, enum-backed dimensions are formatted through
      /// FormatDisplayAsFullText, and feeder-backed dimensions set customText through
      /// GetNameFromFeeder. A non-null customText wins over the id. Feeder cases pass only
      /// displayAsFullText, so with displayAsNameText alone, a found ASN 5 returns its bare name
      /// and an unknown one returns 5L.
      /// </summary>
      public static object GetDimension(AvailableLightCustomReportNonDateKey dimensionType, long? id, ushort version = 0, bool displayAsFullText = false, Func<long?, long?> actionConvertIdToAnother = null, bool displayAsNameText = false, bool isRealUser = false) {
         if (actionConvertIdToAnother == null) {
            if (id != null) {
               switch (dimensionType) {
                  case AvailableLightCustomReportNonDateKey.ParentCity:
                     // Only ParentCity and ParentState ids are passed through AdaptId before
                     // lookup. ConnectToCity and ConnectToState ids are used as given.
                     id = FeederCountryStateCityJob.AdaptId((int)id.Value);
                     break;
                  case AvailableLightCustomReportNonDateKey.ParentState:
                     id = FeederCountryStateJob.AdaptId((int)id.Value);
                     break;
               }
            }
         } else {
            // A supplied converter replaces the parent adaptation entirely. It receives the raw id
            // and must return an id in the form the matching lookup expects, or null for 0.
            id = actionConvertIdToAnother(id);
         }

         long idLocal = id ?? 0;
         if (!displayAsFullText && !displayAsNameText) {
            // The raw-id path boxes a long, so callers see a long even for dimensions whose ids
            // fit in an int.
            return idLocal;
         }

         object result = idLocal;
         // Most lookups use this narrowed id. TestName keeps idLocal so that test ids above the
         // int range still reach the long-keyed table.
         int intId = (int)idLocal;
         string customText = null;
         switch (dimensionType) {
            case AvailableLightCustomReportNonDateKey.AlertDimension: {
                     // The alert dimension names another report dimension, so the id is read back
                     // as a member of this same enum through ushort.
                     result = FormatDisplayAsFullText(intId, ((AvailableLightCustomReportNonDateKey)(ushort)intId).ToString(), displayAsNameText: displayAsNameText);
                     break;
                  }
            case AvailableLightCustomReportNonDateKey.AlertCondition: {
                     result = FormatDisplayAsFullText(intId, ((AvailablePartitionTestReportMetricType)intId).ToString(), displayAsNameText: displayAsNameText);
                     break;
                  }
            case AvailableLightCustomReportNonDateKey.AlertSeverity: {
                     result = FormatDisplayAsFullText(intId, ((AvailableNotificationLevel)intId).ToString(), displayAsNameText: displayAsNameText);
                     break;
                  }
            case AvailableLightCustomReportNonDateKey.AlertState: {
                     result = FormatDisplayAsFullText(intId, ((AvailableAlertSubtype)intId).ToString(), displayAsNameText: displayAsNameText);
                     break;
                  }
            case AvailableLightCustomReportNonDateKey.AlertType: {
                     result = FormatDisplayAsFullText(intId, ((AvailableAlertType)intId).ToString(), displayAsNameText: displayAsNameText);
                     break;
                  }
            case AvailableLightCustomReportNonDateKey.Asn:
            case AvailableLightCustomReportNonDateKey.DestinationAsn:
            case AvailableLightCustomReportNonDateKey.SourceAsn: {
                  // All three ASN dimensions share the global ASN table and differ only in which
                  // record field supplied the id.
                  GetNameFromFeeder(FeederAsnGlobalJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
               
            case AvailableLightCustomReportNonDateKey.PeerName: {
                  GetNameFromFeeder(FeederBgpPeerJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }

            case AvailableLightCustomReportNonDateKey.RpkiStatus: {
                  // The id is narrowed to byte before the enum cast, so only its low 8 bits choose
                  // the name, while the original intId stays in the brackets.
                  result = FormatDisplayAsFullText(intId, ((AvailableBgpRpkiStatus)(byte)intId).ToString(), displayAsNameText: displayAsNameText);
                  break;
               }

            case AvailableLightCustomReportNonDateKey.Browser: {
                  // This uses the static browser helper, which replaces a child entry's name with
                  // its parent's name when the parent category is 1.
                  GetGlimpseBrowserName(intId, ref customText, out var _, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.BrowserVersion: {
                  // The version comes from the method argument. No full-text formatting happens
                  // here, so an unknown browser leaves customText null and the cell shows the id.
                  GetGlimpseBrowserVersionName(intId, version, ref customText, out var _);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.City: {
                  GetNameFromFeeder(FeederGeographyCityJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ParentCity:
            case AvailableLightCustomReportNonDateKey.ConnectToCity: {
                  // Both city dimensions use the state-city table. Only ParentCity ids were
                  // adapted above.
                  GetNameFromFeeder(FeederCountryStateCityJob.Instance, intId, out var feederCity, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.Client: {
                  GetNameFromFeeder(FeederClientJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ContentZone: {
                  GetNameFromFeeder(FeederContentZoneJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.Continent:
            case AvailableLightCustomReportNonDateKey.ParentContinent:
            case AvailableLightCustomReportNonDateKey.ConnectToContinent: {
                  string nameParameter = null;
                  // With full text, an unknown id or id 0 makes customText an empty string, which
                  // then replaces the id. With only name text, customText is the continent name,
                  // or null for an unknown id, and then the id is kept.
                  GetContinentName(intId, ref nameParameter, ref customText, displayAsFullText, displayAsNameText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.Country:
            case AvailableLightCustomReportNonDateKey.ParentCountry:
            case AvailableLightCustomReportNonDateKey.ConnectToCountry: {
                  // Countries are keyed by short. Unlike the Convert... helpers, this path does
                  // not apply ValidateCountryId first.
                  GetNameFromFeeder(FeederCountryJob.Instance, (short)intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.DataView: {
                  // The double cast wraps the id into the signed 16-bit range and widens it back
                  // to int for the int-keyed data view table. For example, 70000 becomes 4464.
                  GetNameFromFeeder(FeederDataViewJob.Instance, (int)(short)intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.DisplayType: {
                  result = FormatDisplayAsFullText(intId, ((AvailableDisplayTestType)intId).ToString(), displayAsNameText: displayAsNameText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.Division: {
                  GetNameFromFeeder(ReportFeederDivisionJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.DownInternetServiceDomain: {
                  GetNameFromFeeder(FeederDomainGlobalJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ErrorType: {
                  // This returns an int, not a long. With only displayAsNameText set, the cell
                  // gets the int id, because the helper looks only at displayAsFullText.
                  result = GetErrorTypeIdOrFullText(intId, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.Folder: {
                  GetNameFromFeeder(FeederTestFolderJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.GlimpseEventDurationStatus: {
                  result = FormatDisplayAsFullText(intId, ((AvailableGlimpseEventDurationStatus)(byte)intId).ToString(), displayAsNameText: displayAsNameText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.NetworkScore: {
                  result = FormatDisplayAsFullText(idLocal, ((AvailableGlimpseSiteType)intId).ToString(), displayAsNameText: displayAsNameText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ISP: {
                  GetNameFromFeeder(FeederInternetServiceProviderGlobalJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.InternetServiceProvider:
            case AvailableLightCustomReportNonDateKey.LocationIspCity: {
                  // Both dimensions resolve against synthetic locations keyed by short, so the id
                  // is narrowed first.
                  GetNameFromFeeder(FeederSyntheticLocationJob.Instance, (short)intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileBrand: {
                  GetGlimpseMobileBrandName(intId, ref customText, out var _, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileDevice: {
                  GetGlimpseMobileDeviceName(intId, ref customText, out var _, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileDeviceVersion: {
                  GetGlimpseMobileDeviceVersionName(intId, version, ref customText, out var _);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileNetwork: {
                  // The full-text flag is passed as true, so this cell gets "name [id]", or an
                  // empty string for 0, whichever display flag the caller set.
                  result = GetGlimpseMobileDeviceTechnologyIdOrFullText(intId, true);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.MonitorType: {
                  // Monitor types are shown by acronym rather than by enum member name.
                  result = FormatDisplayAsFullText(intId, SyntheticUtility.GetMonitorTypeAcronym((AvailableMonitorType)intId), displayAsNameText: displayAsNameText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.NetworkHealthIndex: {
                  result = FormatDisplayAsFullText(intId, ((AvailableGlimpseUserNetworkScore)intId).ToString(), displayAsNameText: displayAsNameText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.NetworkSpeed: {
                  // Only displayAsFullText matters here. With displayAsNameText alone, the int id
                  // comes back.
                  result = GetNetworkSpeedIdOrFullText(intId, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.LocationGroups: {
                  GetNameFromFeeder(FeederSyntheticLocationGroupJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.Organization: {
                  GetNameFromFeeder(FeederOrganizationGlobalJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.OperatingSystem: {
                  GetGlimpseOperatingSystemName(intId, ref customText, out var _, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.OperatingSystemVersion: {
                  GetGlimpseOperatingSystemVersionName(intId, version, ref customText, out var _);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.Product: {
                  GetNameFromFeeder(FeederProductJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.CategoryVsCategoryType: {
                  // Ids 0, -2 and -3 map to fixed names in the helper without any lookup. Other
                  // ids are looked up by int.
                  GetGlimpseProviderProductName(intId, ref customText, out var _, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.CategoryType: {
                  // Ids 0, -2 and -3 all map to one fixed name. Other ids are looked up in the
                  // provider type table.
                  GetGlimpseProviderTypeName(intId, ref customText, out var _, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.CdnCategory: {
                  GetNameFromFeeder(FeederGlimpseProviderJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.State:
            case AvailableLightCustomReportNonDateKey.ParentState:
            case AvailableLightCustomReportNonDateKey.ConnectToState: {
                  GetNameFromFeeder(FeederCountryStateJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ReportType: {
                  result = FormatDisplayAsFullText(intId, ((AvailablePartitionTestReportType)intId).ToString(), displayAsNameText: displayAsNameText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.SonarLocation: {
                  GetNameFromFeeder(FeederGlimpseSonarLocationJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.SonarLocationDevice: {
                  GetNameFromFeeder(FeederGlimpseSonarNetworkDeviceJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.SonarLocationDeviceType: {
                  result = FormatDisplayAsFullText(intId, ((AvailableGlimpseSonarNetworkDeviceType)(byte)intId).ToString(), displayAsNameText: displayAsNameText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.TestName: {
                  // For non-real-user reports, the test flyweight table is tried first, but only
                  // once it reports loaded data. The break inside the inner block leaves the
                  // switch, so a loaded test table stops the site fallback even when the test is
                  // not found.
                  if (!isRealUser) {
                     var div = ReportFeederTestFlyweightJob.Instance;
                     if (div?.HasDataLoaded ?? false) {
                        GetNameFromFeeder(ReportFeederTestFlyweightJob.Instance, idLocal, out var _, ref customText, displayAsFullText);
                        break;
                     }
                  }
                  // Real-user reports, or an unloaded test table, fall back to site names. If
                  // neither table has loaded, customText stays null and the id is shown.
                  var glimpseSiteJob = FeederGlimpseSiteJob.Instance;
                  if (glimpseSiteJob?.HasDataLoaded ?? false) {
                     GetNameFromFeeder(FeederGlimpseSiteJob.Instance, intId, out var _, ref customText, displayAsFullText);
                  }

                  break;
               }
            case AvailableLightCustomReportNonDateKey.TraceRouteHopNetworkType: {
                  result = FormatDisplayAsFullText(intId, ((AvailableTraceRouteHopNetworkType)(byte)intId).ToString(), displayAsNameText: displayAsNameText);
                  break;
               }
         }

         // Any non-null text wins, including an empty string from an id-0 full-text format, so a
         // found name or a formatted blank replaces the numeric result.
         if (customText != null) {
            result = customText;
         }

         return result;
      }

      /// <summary>
      /// A null id gives "NA". Otherwise an unknown id gives null in plain mode and "NA [id]" in
      /// full-text mode.
      /// </summary>
      public static string GetGeographyCityName(int? id, bool displayAsFullText) {
         string nameToUse = null;
         if (id == null) {
            return NA;
         }

         GetNameFromFeeder(FeederGeographyCityJob.Instance, id.Value, out var _, ref nameToUse, displayAsFullText);
         return nameToUse;
      }

      /// <summary>
      /// An empty or null name is replaced by the default step name. For example, index 3 with no
      /// name gives "3. Step 3", and index 3 with "Login" gives "3. Login".
      /// </summary>
      public static string GetTransactionStepNameWithIndex(int index, string name) {
         return string.Format("{0}. {1}", index, !string.IsNullOrEmpty(name) ? name : CreateDefaultTransactionStepName(index));
      }

      public static string CreateDefaultTransactionStepName(int transactionStepIndex) {
         return string.Format("Step {0}", transactionStepIndex);
      }

      /// <summary>
      /// Sonar devices are keyed by the pair (group id, user id), and both must be non-zero before
      /// the lookup is tried. A non-empty Alias is preferred over Name. Full text always brackets
      /// the user id, so a miss gives "NA [userId]". Without full text, a miss leaves name as the
      /// caller passed it.
      /// </summary>
      public static bool GetSonarDeviceNameFromFeeder(FeederGlimpseSonarDeviceJob feederSonarDeviceJob, int groupId, long userId, out FeederGlimpseSonarDevice feederSonarGlimpseDevice, ref string name, bool displayAsFullText = false) {
         bool isFound = false;
         feederSonarGlimpseDevice = null;
         if (groupId != 0 && userId != 0 && feederSonarDeviceJob != null) {
            feederSonarGlimpseDevice = feederSonarDeviceJob[(groupId, userId)];
            isFound = feederSonarGlimpseDevice != null;
            if (isFound) {
               name = string.IsNullOrEmpty(feederSonarGlimpseDevice.Alias) ? feederSonarGlimpseDevice.Name : feederSonarGlimpseDevice.Alias;
            }
         }

         if (displayAsFullText) {
            name = FormatDisplayAsFullText(userId, name, feederSonarGlimpseDevice == null);
         }

         return isFound;
      }

      /// <summary>
      /// Builds "label:value" pairs joined by ", ". A label or value name the feeder cannot supply
      /// falls back to its numeric id, so label 7 with values {1, 2} and no names gives "7:1, 7:2".
      /// HashSet enumeration order is not defined, so pair order can vary between runs. valueIds
      /// must not be null, because its Count and items are read unconditionally.
      /// </summary>
      private static bool GetLabelAndValueString(FeederGlimpseSonarDeviceJob feederSonarDeviceJob, int labelId, HashSet<int> valueIds, ref string name) {
         var isFound = false;

         if (labelId > 0 && feederSonarDeviceJob != null) {
            var nameAndValue = new List<(string, string)>(valueIds.Count);
            foreach (var id1 in valueIds) {
               var labelNameAndValue = feederSonarDeviceJob.LookupDeviceLabel(labelId, id1);
               nameAndValue.Add((labelNameAndValue.Item1 ?? labelId.ToString(), labelNameAndValue.Item2 ?? id1.ToString()));
            }

            if (nameAndValue.Count > 0) {
               name = string.Join(", ", nameAndValue.Select(t => t.Item1 + KeyValueSeparator + t.Item2));
            }
            // This returns true whenever the label id is positive and the job exists, even if no
            // value resolved to a name.
            isFound = true;
         }

         // This fallback applies only while name is still null. Through
         // GetSonarLabelAndValueString with the default reset, name starts as an empty string, so
         // a label id of 0 returns "" rather than "0(...)".
         if (name == null) {
            name = string.Format("{0}({1})", labelId, string.Join(", ", valueIds.ToArray()));
         }

         return isFound;
      }

      /// <summary>
      /// This overload and the four below share one rule. Id 0 or a null job skips the lookup. A
      /// hit copies the object's Name. A miss leaves name as the caller passed it. With full text,
      /// the result is "name [id]", or "NA [id]" whenever the object is null, including "NA [0]"
      /// for id 0. For example, id 12 named "Paris" gives "Paris [12]". The overloads differ only
      /// in the job's base type and key width, so the key type of the id the caller passes chooses
      /// which one runs.
      /// </summary>
      private static bool GetNameFromFeeder<T>(DictionaryDeltaFullFeederJob<long, T> feederJob, long id, out T feederObject, ref string name, bool displayAsFullText = false)
         where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new() {
         bool isFound = false;
         feederObject = null;
         if (id != 0 && feederJob != null) {
            feederObject = feederJob[id];
            isFound = feederObject != null;
            if (isFound) {
               name = feederObject.Name;
            }
         }

         if (displayAsFullText) {
            name = FormatDisplayAsFullText(id, name, feederObject == null);
         }

         return isFound;
      }

      /// <summary>
      /// Same rule for delta-full jobs keyed by int.
      /// </summary>
      private static bool GetNameFromFeeder<T>(DictionaryDeltaFullFeederJob<int, T> feederJob, int id, out T feederObject, ref string name, bool displayAsFullText = false)
         where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new() {
         bool isFound = false;
         feederObject = null;
         if (id != 0 && feederJob != null) {
            feederObject = feederJob[id];
            isFound = feederObject != null;
            if (isFound) {
               name = feederObject.Name;
            }
         }

         if (displayAsFullText) {
            name = FormatDisplayAsFullText(id, name, feederObject == null);
         }

         return isFound;
      }

      /// <summary>
      /// Same rule for delta-full jobs keyed by short. Callers narrow to short before calling.
      /// </summary>
      private static bool GetNameFromFeeder<T>(DictionaryDeltaFullFeederJob<short, T> feederJob, short id, out T feederObject, ref string name, bool displayAsFullText = false)
         where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new() {
         bool isFound = false;
         feederObject = null;
         if (id != 0 && feederJob != null) {
            feederObject = feederJob[id];
            isFound = feederObject != null;
            if (isFound) {
               name = feederObject.Name;
            }
         }

         if (displayAsFullText) {
            name = FormatDisplayAsFullText(id, name, feederObject == null);
         }

         return isFound;
      }


      /// <summary>
      /// Same rule for plain dictionary feeder jobs keyed by int.
      /// </summary>
      private static bool GetNameFromFeeder<T>(DictionaryFeederJob<int, T> feederJob, int id, out T feederObject, ref string name, bool displayAsFullText = false)
         where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new() {
         bool isFound = false;
         feederObject = null;
         if (id != 0 && feederJob != null) {
            feederObject = feederJob[id];
            isFound = feederObject != null;
            if (isFound) {
               name = feederObject.Name;
            }
         }

         if (displayAsFullText) {
            name = FormatDisplayAsFullText(id, name, feederObject == null);
         }

         return isFound;
      }

      /// <summary>
      /// Same rule for plain dictionary feeder jobs keyed by short.
      /// </summary>
      private static bool GetNameFromFeeder<T>(DictionaryFeederJob<short, T> feederJob, short id, out T feederObject, ref string name, bool displayAsFullText = false)
         where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new() {
         bool isFound = false;
         feederObject = null;
         if (id != 0 && feederJob != null) {
            feederObject = feederJob[id];
            isFound = feederObject != null;
            if (isFound) {
               name = feederObject.Name;
            }
         }

         if (displayAsFullText) {
            name = FormatDisplayAsFullText(id, name, feederObject == null);
         }

         return isFound;
      }

      /// <summary>
      /// Uses the invariant culture so the key text does not depend on the thread culture. For
      /// example, id 4 and version 90 give "4-90".
      /// </summary>
      private static string GetIdVersionString(int id, int version) {
         return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", id, version);
      }
      #endregion

      #region Public Methods
      /// <summary>
      /// The type tests run in the order written and the first match wins, so if one listed type
      /// derives from another listed earlier, the earlier branch handles it. Null data or an
      /// unrecognised type returns null and leaves the dimension key unchanged.
      /// </summary>
      public object GenerateGlimpseDimensionObject(object data, FeederAlertGroupItemFilter filter) {
         if (data == null) {
            return null;
         }

         if (data is GlimpseGeographyIpRangeFlyweight geoip) {
            return GenerateDimensionObjectFromGeoData(geoip, filter);
         }
         if (data is GlimpseDetailsRecord details) {
            return GenerateDimensionObjectFromGlimpseWeb(details, filter);
         }

         if (data is GlimpseWebDetailsRecord webDetails) {
            return GenerateDimensionObjectFromGlimpseWeb(webDetails, filter);
         }

         if (data is GlimpseTraceRouteRecord traceRouteDetails) {
            return GenerateDimensionObjectFromGlimpseTraceRoute(traceRouteDetails, filter);
         }

         if (data is GlimpseDetailsScriptErrorData errorDetails) {
            return GenerateDimensionObjectFromGlimpseErrors(errorDetails, filter);
         }

         if (data is GlimpseFlexData details1) {
            return GenerateDimensionObjectFromGlimpseFlex(details1, filter);
         }

         if (data is GlimpseFlexRecord details2) {
            return GenerateDimensionObjectFromGlimpseFlex(details2, filter);
         }

         if (data is GlimpseMobileRecord details3) {
            return GenerateDimensionObjectFromGlimpseMobile(details3, filter);
         }

         if (data is GlimpseMobileRequestData details4) {
            return GenerateDimensionObjectFromGlimpseMobileRequest(details4, filter);
         }

         if (data is GlimpseMobileScreenData details5) {
            return GenerateDimensionObjectFromGlimpseMobileScreen(details5, filter);
         }

         if (data is GlimpseSingleObjectRecord record) {
            return GenerateDimensionObjectFromSingleObjectRecord(record, filter);
         }

         if (data is GlimpseWebProductRecord record1) {
            return GenerateDimensionObjectFromGlimpseWebProduct(record1, filter);
         }

         if (data is GlimpseWebZoneRecord record2) {
            return GenerateDimensionObjectFromGlimpseWebZone(record2, filter);
         }

         if (data is GlimpseAjaxRecord record3) {
            return GenerateDimensionObjectFromGlimpseAjax(record3, filter);
         }

         return null;
      }

      /// <summary>
      /// This object-typed overload casts with as, so data of any other type arrives as null and
      /// the result is string.Empty.
      /// </summary>
      public object GenerateDimensionObjectFromGlimpseWeb(object data, FeederAlertGroupItemFilter filter) {
         return GenerateDimensionObjectFromGlimpseWeb(data as GlimpseDetailsRecord, filter);
      }

      public object GenerateDimensionObjectFromGlimpseMobile(object data, FeederAlertGroupItemFilter filter) {
         return GenerateDimensionObjectFromGlimpseMobile(data as GlimpseMobileRecord, filter);
      }

      public object GenerateDimensionObjectFromGlimpseMobileRequest(object data, FeederAlertGroupItemFilter filter) {
         return GenerateDimensionObjectFromGlimpseMobileRequest(data as GlimpseMobileRequestData, filter);
      }

      public object GenerateDimensionObjectFromGlimpseMobileScreen(object data, FeederAlertGroupItemFilter filter) {
         return GenerateDimensionObjectFromGlimpseMobileScreen(data as GlimpseMobileScreenData, filter);
      }

      /// <summary>
      /// Every handled case sets the dimension key through GetNamedKeyAndSetDimensionObject before
      /// resolving text. A null geo record gives id 0, which means key 0 and null text. An
      /// unhandled filter type returns null and leaves the key alone. filter must not be null,
      /// because its FilterType is read first.
      /// </summary>
      public object GenerateDimensionObjectFromGeoData(GlimpseGeographyIpRangeFlyweight geoIpRangeData, FeederAlertGroupItemFilter filter) {
         string customText = null;
         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.Asn: {
                  customText = GetNamedKeyAndSetDimensionObject(GetAsnName, geoIpRangeData?.Asn ?? NotFoundId, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.City: {
                  // City and state ids are passed through AdaptId here, matching the adaptation
                  // done for parent ids in the static conversions.
                  customText = GetNamedKeyAndSetDimensionObject(GetCityName, geoIpRangeData == null ? NotFoundId : FeederCountryStateCityJob.AdaptId(geoIpRangeData.CityId), true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.Continent: {
                  customText = GetNamedKeyAndSetDimensionObject(GetContinentName, geoIpRangeData?.ContinentId ?? NotFoundId, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.Country: {
                  // The validated country id is used, so out-of-range country values become 0 and
                  // produce no name.
                  customText = GetNamedKeyAndSetDimensionObject(GetCountryName, geoIpRangeData == null ? NotFoundId : geoIpRangeData.CountryIdValidated, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.Domain: {
                  // The value here is nullable, so the int? overload runs. A null domain sets a
                  // null key, while any non-null id, including 0, is looked up.
                  customText = GetNamedKeyAndSetDimensionObject(GetGlimpseDomainName, geoIpRangeData?.DomainId, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ISP: {
                  customText = GetNamedKeyAndSetDimensionObject(GetGlimpseIspName, geoIpRangeData == null ? NotFoundId : geoIpRangeData.IspId, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.Organization: {
                  customText = GetNamedKeyAndSetDimensionObject(GetGlimpseOrganizationName, geoIpRangeData?.OrganizationId ?? 0, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.State: {
                  customText = GetNamedKeyAndSetDimensionObject(GetStateName, geoIpRangeData == null ? NotFoundId : FeederCountryStateJob.AdaptId(geoIpRangeData.StateId), true, filter.DisplayAsFullText);
                  break;
               }
            default:
               return customText;
         }

         return customText;
      }

      /// <summary>
      /// A null record gives string.Empty with the key untouched. Cases that read the web part also
      /// return string.Empty and leave the key as it was when WebRecord is null. Filter types not
      /// listed fall back to the geo IP data through GenerateDimensionObjectFromGlimpseRecord,
      /// which may return null.
      /// </summary>
      public object GenerateDimensionObjectFromGlimpseWeb(GlimpseDetailsRecord data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         var webRecord = data.WebRecord;
         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.Browser: {
                  if (webRecord != null) {
                     customText = GetNamedKeyAndSetDimensionObject(GetGlimpseBrowserName, webRecord.BrowserTypeId, true, filter.DisplayAsFullText);
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.BrowserVersion: {
                  if (webRecord != null) {
                     // The text uses the version narrowed to ushort, while the key keeps the
                     // unnarrowed value. For example, browser 4 at version 90 gives the text
                     // "<name> 90" for a top-level browser and the key "4-90".
                     customText = GetGlimpseBrowserVersionName(webRecord.BrowserTypeId, (ushort)webRecord.BrowserMajorVersion);
                     if (_storeKeyGenerateString) {
                        _dimensionKeyFromGenerateObject = GetIdVersionString(webRecord.BrowserTypeId, webRecord.BrowserMajorVersion);
                     }
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.GlimpseKey: {
                  customText = data.GlimpseKey;
                  // The raw value serves as both the displayed text and the grouping key.
                  _dimensionKeyFromGenerateObject = customText;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.GlimpseEventHasWaterfall: {
                  customText = data.HasWaterfall;
                  _dimensionKeyFromGenerateObject = customText;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileBrand: {
                  if (webRecord != null) {
                     customText = GetNamedKeyAndSetDimensionObject(GetGlimpseMobileBrandName, webRecord.MobileBrandTypeId, true, filter.DisplayAsFullText);
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileDevice: {
                  if (webRecord != null) {
                     // This calls the device name method directly instead of going through
                     // GetNamedKeyAndSetDimensionObject, so the dimension key is not written here.
                     // Device id 0 yields the unknown-device text.
                     customText = GetGlimpseMobileDeviceName(webRecord.MobileDeviceTypeId, displayAsFullText: filter.DisplayAsFullText);
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileDeviceVersion: {
                  if (webRecord != null) {
                     customText = GetGlimpseMobileDeviceVersionName(webRecord.MobileDeviceTypeId, webRecord.MobileDeviceMajorVersion.GetValueOrDefault());
                     if (_storeKeyGenerateString) {
                        _dimensionKeyFromGenerateObject = GetIdVersionString(webRecord.MobileDeviceTypeId, webRecord.MobileDeviceMajorVersion.GetValueOrDefault());
                     }
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.OperatingSystem: {
                  if (webRecord != null) {
                     customText = GetNamedKeyAndSetDimensionObject(GetGlimpseOperatingSystemName, webRecord.OperatingSystemTypeId, true, filter.DisplayAsFullText);
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.OperatingSystemVersion: {
                  if (webRecord != null) {
                     customText = GetGlimpseOperatingSystemVersionName(webRecord.OperatingSystemTypeId, (ushort)webRecord.OperatingSystemMajorVersion);
                     if (_storeKeyGenerateString) {
                        _dimensionKeyFromGenerateObject = GetIdVersionString(webRecord.OperatingSystemTypeId, webRecord.OperatingSystemMajorVersion);
                     }
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.PageName: {
                  if (webRecord != null) {
                     // PageName and ViewName split on IsView, so a record fills one of the two
                     // dimensions and gets an empty string for the other.
                     customText = webRecord.IsView ? string.Empty : webRecord.PageUrl;
                     _dimensionKeyFromGenerateObject = customText;
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.SonarLocation: {
                  customText = GetNamedKeyAndSetDimensionObject(GetSonarLocationName, data.SonarLocationId, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.GlimpseEventDurationProcessTimeFirstByte: {
                  if (webRecord != null) {
                     // The first-byte dimension groups by URL whether or not the record is a view.
                     customText = webRecord.PageUrl;
                     _dimensionKeyFromGenerateObject = customText;
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.UserAgent: {
                  if (webRecord != null) {
                     customText = webRecord.UserAgent;
                     _dimensionKeyFromGenerateObject = customText;
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.NetworkHealthIndex: {
                  if (webRecord != null) {
                     // The network score value itself is used as both the text and the key, with
                     // no enum name applied.
                     customText = webRecord.UserNetworkScore;
                     _dimensionKeyFromGenerateObject = customText;
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ViewName: {
                  if (webRecord != null) {
                     customText = webRecord.IsView ? webRecord.PageUrl : string.Empty;
                     _dimensionKeyFromGenerateObject = customText;
                  }
                  break;
               }
            default:
               // Geo dimensions such as country or ISP come from the record's geo IP data.
               customText = GenerateDimensionObjectFromGlimpseRecord(data, filter);
               break;
         }

         return customText;
      }

      /// <summary>
      /// Reads the same dimensions as the details overload but from the web-details record's own
      /// fields. The default path hands the details record to the other overload, which returns
      /// string.Empty when that record is null.
      /// </summary>
      public object GenerateDimensionObjectFromGlimpseWeb(GlimpseWebDetailsRecord data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.Browser: {
                  customText = GetNamedKeyAndSetDimensionObject(GetGlimpseBrowserName, data.BrowserTypeId, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.BrowserVersion: {
                  customText = GetGlimpseBrowserVersionName(data.BrowserTypeId, (ushort)data.BrowserMajorVersion);
                  if (_storeKeyGenerateString) {
                     _dimensionKeyFromGenerateObject = GetIdVersionString(data.BrowserTypeId, data.BrowserMajorVersion);
                  }

                  break;
               }
            case AvailableLightCustomReportNonDateKey.EventErrorCode: {
                  // The details record's error code dimension is preferred. Without a details
                  // record, ErrorCode must hold a value, because .Value is read directly. This
                  // case does not write the dimension key.
                  if (data.DetailsRecord != null) {
                     customText = data.DetailsRecord.ErrorCodeDimension;
                  } else {
                     customText = data.ErrorCode.Value;
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileBrand: {
                  customText = GetNamedKeyAndSetDimensionObject(GetGlimpseMobileBrandName, data.MobileBrandTypeId, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileDevice: {
                  customText = GetGlimpseMobileDeviceName(data.MobileDeviceTypeId, displayAsFullText: filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileDeviceVersion: {
                  customText = GetGlimpseMobileDeviceVersionName(data.MobileDeviceTypeId, data.MobileDeviceMajorVersion.GetValueOrDefault());
                  if (_storeKeyGenerateString) {
                     _dimensionKeyFromGenerateObject = GetIdVersionString(data.MobileDeviceTypeId, data.MobileDeviceMajorVersion.GetValueOrDefault());
                  }

                  break;
               }
            case AvailableLightCustomReportNonDateKey.OperatingSystem: {
                  customText = GetNamedKeyAndSetDimensionObject(GetGlimpseOperatingSystemName,  data.OperatingSystemTypeId, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.OperatingSystemVersion: {
                  customText = GetGlimpseOperatingSystemVersionName(data.OperatingSystemTypeId, (ushort)data.OperatingSystemMajorVersion);
                  if (_storeKeyGenerateString) {
                     _dimensionKeyFromGenerateObject = GetIdVersionString(data.OperatingSystemTypeId, data.OperatingSystemMajorVersion);
                  }

                  break;
               }
            case AvailableLightCustomReportNonDateKey.PageName: {
                  customText = data.IsView ? string.Empty : data.PageUrl;
                  _dimensionKeyFromGenerateObject = customText;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.GlimpseEventDurationProcessTimeFirstByte: {
                  customText = data.PageUrl;
                  _dimensionKeyFromGenerateObject = customText;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.UserAgent: {
                  customText = data.UserAgent;
                  _dimensionKeyFromGenerateObject = customText;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ViewName: {
                  customText = data.IsView ? data.PageUrl : string.Empty;
                  _dimensionKeyFromGenerateObject = customText;
                  break;
               }
            default:
               // The details overload then handles the remaining filter types and its own geo
               // fallback.
               customText = GenerateDimensionObjectFromGlimpseWeb(data.DetailsRecord, filter);
               break;
         }

         return customText;
      }

      public object GenerateDimensionObjectFromGlimpseTraceRoute(GlimpseTraceRouteRecord data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.GlimpseEventTimeToFirstByte:
            case AvailableLightCustomReportNonDateKey.PageName:
            case AvailableLightCustomReportNonDateKey.GlimpseEventDurationProcessTimeFirstByte: {
                  // All three page-like dimensions use the trace route host. A missing summary
                  // gives null text.
                  customText = data.TraceRouteSummary?.Host;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.EventErrorCode: {
                  if (data.DetailsRecord != null) {
                     customText = data.DetailsRecord.ErrorCodeDimension;
                  } else {
                     // The error code enum is boxed as its int value, so cells hold a number
                     // rather than the enum name.
                     customText = (int)data.ErrorCode;
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.EventTracerouteErrorCode: {
                  customText = data.TraceRouteSummary?.Address;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ErrorType: {
                  // A zero error type with full text gives an empty string. Without full text, the
                  // int id is returned.
                  customText = GetErrorTypeIdOrFullText((int)data.ErrorType, filter.DisplayAsFullText);
                  break;
               }
            default:
               customText = GenerateDimensionObjectFromGlimpseWeb(data.DetailsRecord, filter);
               break;
         }

         return customText;
      }

      public object GenerateDimensionObjectFromGlimpseErrors(GlimpseDetailsScriptErrorData data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         // Only message and URL are handled. Any other filter type returns string.Empty with no
         // fallback and leaves the key unchanged.
         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.ErrorMessage: {
                  customText = data.Message;
                  _dimensionKeyFromGenerateObject = customText;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ErrorUrl: {
                  customText = data.Url;
                  _dimensionKeyFromGenerateObject = customText;
                  break;
               }
         }

         return customText;
      }

      public object GenerateDimensionObjectFromGlimpseFlex(GlimpseFlexData data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.CustomData: {
                  var filterJsonObject = filter.JsonPathObject;
                  if (filterJsonObject != null) {
                     // A parsed JSON path on the filter takes precedence. Otherwise the filter's
                     // associated key selects the value.
                     customText = data.GetDimensionKey(filterJsonObject);
                  } else {
                     customText = data.GetDimensionKey(filter.FilterAssociatedKey);
                  }

                  break;
               }
            case AvailableLightCustomReportNonDateKey.CustomDataFlatDictionary: {
                  var jobj = data.JsonData;
                  if (jobj != null) {
                     // Reads the whole JSON payload as one flattened dimension key and returns
                     // nothing when the payload is null.
                     customText = GlimpseFlexData.GetDimensionKey(jobj, false);
                  }
                  break;
               }
            default: {
                  var details = data.FlexRecord;
                  if (details != null) {
                     // Other filter types fall through to the flex record. When it is missing, the
                     // result stays string.Empty.
                     customText = GenerateDimensionObjectFromGlimpseFlex(details, filter);
                  }

                  break;
               }
         }

         return customText;
      }

      public object GenerateDimensionObjectFromGlimpseFlex(GlimpseFlexRecord data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         // These cases return raw record fields without setting the dimension key, except the page
         // user id case.
         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.GlimpseEventIPAddress: {
                  customText = data.UserIPAddress;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.GlimpseEventId: {
                  customText = data.GlimpseEventId;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.GlimpseEventInternalTags: {
                  customText = data.GlimpseEventInternalTagsJsonString;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.GlimpseEventTimeLocal: {
                  customText = data.TimestampEventUtcString;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ApplicationMachineName: {
                  customText = data.MachineName;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ApplicationName: {
                  customText = data.ApplicationName;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ApplicationVersion: {
                  customText = data.ApplicationVersion;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.GlimpseEventTransactionId: {
                  customText = data.TransactionId;
                  break;
               }
            case AvailableLightCustomReportNonDateKey.GlimpseEventPageUserId: {
                  customText = data.UserId;
                  _dimensionKeyFromGenerateObject = customText;
                  break;
               }
            default:
               // This returns directly, so the geo result, which can be null, skips the final
               // return of customText.
               return GenerateDimensionObjectFromGlimpseRecord(data, filter);
         }

         return customText;
      }

      /// <summary>
      /// Only operating system and version come from the application data. Every other filter type,
      /// including mobile brand and device, falls to the geo IP data.
      /// </summary>
      public object GenerateDimensionObjectFromGlimpseMobile(GlimpseMobileRecord data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         var mobileApplicationData = data.ApplicationData;
         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.OperatingSystem: {
                  if (mobileApplicationData != null) {
                     customText = GetNamedKeyAndSetDimensionObject(GetGlimpseOperatingSystemName, mobileApplicationData.OperatingSystemTypeId, true, filter.DisplayAsFullText);
                  }
                  break;
               }
            case AvailableLightCustomReportNonDateKey.OperatingSystemVersion: {
                  if (mobileApplicationData != null) {
                     customText = GetGlimpseOperatingSystemVersionName(mobileApplicationData.OperatingSystemTypeId, (ushort)mobileApplicationData.OperatingSystemMajorVersion);
                     if (_storeKeyGenerateString) {
                        _dimensionKeyFromGenerateObject = GetIdVersionString(mobileApplicationData.OperatingSystemTypeId, mobileApplicationData.OperatingSystemMajorVersion);
                     }
                  }

                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileDeviceVersion: {
                  if (mobileApplicationData != null) {
                     // The device type id is cast to int for the text lookup but passed unchanged
                     // to the key.
                     customText = GetGlimpseMobileDeviceVersionName((int)mobileApplicationData.MobileDeviceTypeId, mobileApplicationData.MobileDeviceMajorVersion.GetValueOrDefault());
                     if (_storeKeyGenerateString) {
                        _dimensionKeyFromGenerateObject = GetIdVersionString(mobileApplicationData.MobileDeviceTypeId, mobileApplicationData.MobileDeviceMajorVersion.GetValueOrDefault());
                     }
                  }

                  break;
               }
            default:
               customText = GenerateDimensionObjectFromGlimpseRecord(data, filter);
               break;
         }

         return customText;
      }

      /// <summary>
      /// URL-like dimensions read the request URL. Anything else is delegated to the parent mobile
      /// record, and the result is string.Empty when that record is missing.
      /// </summary>
      public object GenerateDimensionObjectFromGlimpseMobileRequest(GlimpseMobileRequestData data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.PageName:
            case AvailableLightCustomReportNonDateKey.GlimpseEventDurationProcessTimeFirstByte: {
                  customText = data.Url;
                  _dimensionKeyFromGenerateObject = customText;
                  break;
               }
            default: {
                  var record = data.MobileRecord;
                  if (record != null) {
                     customText = GenerateDimensionObjectFromGlimpseMobile(record, filter);
                  }

                  break;
               }
         }

         return customText;
      }

      /// <summary>
      /// Page-like dimensions use the screen name. Other types are delegated to the parent mobile
      /// record in the same way as requests.
      /// </summary>
      public object GenerateDimensionObjectFromGlimpseMobileScreen(GlimpseMobileScreenData data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.GlimpseEventDurationProcessTimeFirstByte:
            case AvailableLightCustomReportNonDateKey.PageName: {
                  customText = data.ScreenName;
                  _dimensionKeyFromGenerateObject = customText;
                  break;
               }
            default: {
                  var record = data.MobileRecord;
                  if (record != null) {
                     customText = GenerateDimensionObjectFromGlimpseMobile(record, filter);
                  }

                  break;
               }
         }

         return customText;
      }

      /// <summary>
      /// Mirrors the web-details overload's user agent cases on this record's own fields and
      /// delegates the rest to its details record.
      /// </summary>
      public object GenerateDimensionObjectFromSingleObjectRecord(GlimpseSingleObjectRecord data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.Browser: {
                  customText = GetNamedKeyAndSetDimensionObject(GetGlimpseBrowserName, data.BrowserTypeId, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.BrowserVersion: {
                  customText = GetGlimpseBrowserVersionName(data.BrowserTypeId, (ushort)data.BrowserMajorVersion);
                  if (_storeKeyGenerateString) {
                     _dimensionKeyFromGenerateObject = GetIdVersionString(data.BrowserTypeId, data.BrowserMajorVersion);
                  }

                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileBrand: {
                  customText = GetNamedKeyAndSetDimensionObject(GetGlimpseMobileBrandName, data.MobileBrandTypeId, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileDevice: {
                  customText = GetGlimpseMobileDeviceName(data.MobileDeviceTypeId, displayAsFullText: filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.MobileDeviceVersion: {
                  customText = GetGlimpseMobileDeviceVersionName(data.MobileDeviceTypeId, data.MobileDeviceMajorVersion.GetValueOrDefault());
                  if (_storeKeyGenerateString) {
                     _dimensionKeyFromGenerateObject = GetIdVersionString(data.MobileDeviceTypeId, data.MobileDeviceMajorVersion.GetValueOrDefault());
                  }

                  break;
               }
            case AvailableLightCustomReportNonDateKey.OperatingSystem: {
                  customText = GetNamedKeyAndSetDimensionObject(GetGlimpseOperatingSystemName, data.OperatingSystemTypeId, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.OperatingSystemVersion: {
                  customText = GetGlimpseOperatingSystemVersionName(data.OperatingSystemTypeId, (ushort)data.OperatingSystemMajorVersion);
                  if (_storeKeyGenerateString) {
                     _dimensionKeyFromGenerateObject = GetIdVersionString(data.OperatingSystemTypeId, data.OperatingSystemMajorVersion);
                  }

                  break;
               }
            default:
               customText = GenerateDimensionObjectFromGlimpseWeb(data.DetailsRecord, filter);
               break;
         }

         return customText;
      }

      /// <summary>
      /// Product dimensions are resolved here and set the key. Everything else goes to the parent
      /// record through the details overload.
      /// </summary>
      public object GenerateDimensionObjectFromGlimpseWebProduct(GlimpseWebProductRecord data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.CategoryVsCategoryType: {
                  customText = GetNamedKeyAndSetDimensionObject(GetGlimpseProviderProductName, data.ProductId, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.CategoryType: {
                  customText = GetNamedKeyAndSetDimensionObject(GetGlimpseProviderTypeName, data.ProductType, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.CdnCategory: {
                  customText = GetNamedKeyAndSetDimensionObject(GetGlimpseProviderName, data.ProviderId, true, filter.DisplayAsFullText);
                  break;
               }
            default:
               customText = GenerateDimensionObjectFromGlimpseWeb(data.Parent, filter);
               break;
         }

         return customText;
      }

      public object GenerateDimensionObjectFromGlimpseWebZone(GlimpseWebZoneRecord data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.ContentZone: {
                  // The content zone is resolved through the instance name method, which also
                  // caches the zone object.
                  customText = GetNamedKeyAndSetDimensionObject(GetContentZoneName, data.ZoneId, true, filter.DisplayAsFullText);
                  break;
               }
            default:
               customText = GenerateDimensionObjectFromGlimpseWeb(data.Parent, filter);
               break;
         }

         return customText;
      }

      public object GenerateDimensionObjectFromGlimpseAjax(GlimpseAjaxRecord data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.AjaxRequestUrl: {
                  // The AJAX request URL is both the displayed text and the key.
                  customText = data.PageUrl;
                  _dimensionKeyFromGenerateObject = customText;
                  break;
               }
            default:
               customText = GenerateDimensionObjectFromGlimpseWeb(data.Parent, filter);
               break;
         }

         return customText;
      }

      /// <summary>
      /// GenerateGlimpseDimensionObject has no branch for bandwidth records, so callers invoke this
      /// directly. The connect-to dimensions use the record's location ids, and no AdaptId is
      /// applied to the city or state id. Other filter types fall to the details record's geo data.
      /// </summary>
      public object GenerateDimensionObjectsFromBandwidthTest(GlimpseEndpointBandwidthRecord data, FeederAlertGroupItemFilter filter) {
         object customText = string.Empty;
         if (data == null) {
            return customText;
         }

         switch (filter.FilterType) {
            case AvailableLightCustomReportNonDateKey.EventErrorCode: {
                  // The error code dimension text comes from the shared static builder on
                  // GlimpseDetailsRecord, keyed by the monitor type and the numeric code.
                  customText = GlimpseDetailsRecord.GetErrorCodeDimensionString(data.MonitorType, (int)data.ErrorCode);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ErrorType: {
                  customText = GetErrorTypeIdOrFullText((int)data.ErrorType, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ConnectToCity: {
                  customText = GetNamedKeyAndSetDimensionObject(GetCityName, data.CityId , true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ConnectToContinent: {
                  customText = GetNamedKeyAndSetDimensionObject(GetContinentName, data.ContinentId, true, filter.DisplayAsFullText);
                  break;
               }
            case AvailableLightCustomReportNonDateKey.ConnectToCountry: {
                  customText = GetNamedKeyAndSetDimensionObject(GetCountryName, data.CountryId, true, filter.DisplayAsFullText);
                  break;
               }            
            case AvailableLightCustomReportNonDateKey.ConnectToState: {
                  customText = GetNamedKeyAndSetDimensionObject(GetStateName, data.RegionId, true, filter.DisplayAsFullText);
                  break;
               }
            default:
               customText = GenerateDimensionObjectFromGlimpseRecord(data.DetailsRecord, filter);
               break;
         }

         return customText;
      }

      /// <summary>
      /// With displayAsNameText set, the name is returned unchanged and can be null. Otherwise the
      /// result is "name [id]", with NA replacing a null or forced-out name. For example, (12,
      /// "Paris") gives "Paris [12]", (12, null) gives "NA [12]", and (12, "Paris", true) gives "NA
      /// [12]".
      /// </summary>
      public static string FormatDisplayAsFullText(long id, string name, bool forceToNA = false, bool displayAsNameText = false) {
         return !displayAsNameText ? string.Format("{0} [{1}]", forceToNA ? NA : name ?? NA, id) : name;
      }

      /// <summary>
      /// Id 0 becomes an empty string, so missing page groups or variations show a blank cell
      /// rather than "NA [0]".
      /// </summary>
      public static string FormatDisplayAsFullTextWithIdCheck(long id, string name, bool forceToNA = false) {
         if (id == 0) {
            return string.Empty;
         }

         return FormatDisplayAsFullText(id, name, forceToNA);
      }

      /// <summary>
      /// Without full text, the long id is boxed. With full text, id 0 gives an empty string, and
      /// any other id is formatted.
      /// </summary>
      public static object FormatDisplayWithIdCheck(long id, string name, bool displayAsFullText, bool forceToNA = false) {
         if (!displayAsFullText) {
            return id;
         }

         if (id == 0) {
            return string.Empty;
         }
         return FormatDisplayAsFullText(id, name, forceToNA);
      }

      /// <summary>
      /// The lookup runs even when only the id is wanted. Its text is used only in full-text mode,
      /// where an unknown id yields "NA [id]".
      /// </summary>
      public static object GetCustomInternetServiceIdOrFullText(int id, bool displayAsFullText) {
         string nameToUse = null;
         GetNameFromFeeder(FeederCustomInternetServiceJob.Instance, id, out var _, ref nameToUse, displayAsFullText);
         if (displayAsFullText) {
            return nameToUse;
         }

         return id;
      }

      /// <summary>
      /// Id 0 gives an empty string in full-text mode. The enum name comes from the id's low byte,
      /// while the brackets show the full id.
      /// </summary>
      public static object GetErrorTypeIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            if (id == 0) {
               return string.Empty;
            }
            return FormatDisplayAsFullText(id, ((AvailableSyntheticErrorType)(byte)id).ToString());
         }
         return id;
      }

      /// <summary>
      /// Full text defaults to off here, and id 0 gives an empty string rather than a bracketed
      /// enum name.
      /// </summary>
      public static object GetGlimpseMobileDeviceTechnologyIdOrFullText(int id, bool displayAsFullText = false) {
         if (displayAsFullText) {
            if (id == 0) {
               return string.Empty;
            }
            return FormatDisplayAsFullText(id, ((AvailableRadioAccessTechnologyType)id).ToString());
         }

         return id;
      }

      /// <summary>
      /// There is no zero check here, so id 0 in full-text mode is formatted with the name of
      /// member 0 and "[0]".
      /// </summary>
      public static object GetGlimpseSiteTypeIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return FormatDisplayAsFullText(id, ((AvailableGlimpseSiteType)id).ToString());
         }

         return id;
      }

      /// <summary>
      /// Internet services are keyed by short. The lookup runs in both modes, but only full-text
      /// mode returns its text.
      /// </summary>
      public static object GetInternetServiceIdOrFullText(short id, bool displayAsFullText = false) {
         string nameToUse = null;
         GetNameFromFeeder(FeederInternetServiceJob.Instance, id, out var _, ref nameToUse, displayAsFullText);
         if (displayAsFullText) {
            return nameToUse;
         }

         return id;
      }

      /// <summary>
      /// Works like the short-keyed service lookup but against the stack map table with int keys.
      /// </summary>
      public static object GetInternetStackMapServiceIdOrFullText(int id, bool displayAsFullText = false) {
         string nameToUse = null;
         GetNameFromFeeder(FeederStackMapMappedServiceJob.Instance, id, out var _, ref nameToUse, displayAsFullText);
         if (displayAsFullText) {
            return nameToUse;
         }

         return id;
      }

      /// <summary>
      /// The region name comes from the id's low byte, and there is no zero check.
      /// </summary>
      public static object GetInternetServiceRegionIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return FormatDisplayAsFullText(id, ((AvailableInternetServiceRegion)(byte)id).ToString());
         }

         return id;
      }

      /// <summary>
      /// Formats with the monitor type acronym, in the same way as the MonitorType case in
      /// GetDimension.
      /// </summary>
      public static object GetMonitorTypedIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return FormatDisplayAsFullText(id, SyntheticUtility.GetMonitorTypeAcronym((AvailableMonitorType)id));
         }
         return id;
      }

      /// <summary>
      /// Id 0 gives an empty string in full-text mode, and the name comes from the id's low byte.
      /// </summary>
      public static object GetNetworkSpeedIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            if (id == 0) {
               return string.Empty;
            }
            return FormatDisplayAsFullText(id, ((AvailableNetworkSpeed)(byte)id).ToString());
         }
         return id;
      }

      public static object GetPageGroupIdOrFullText(GlimpseWebDetailsRecord record, FeederGlimpseSite site, bool displayAsFullText = false) {
         return GetPageGroupIdOrFullText(record, site, out _, displayAsFullText);
      }

      /// <summary>
      /// The record resolves its page group index against the site. A null record or an unresolved
      /// group gives id 0, which becomes an empty string in full-text mode. The name is also
      /// returned through pageGroupName for callers that need it alongside the id.
      /// </summary>
      public static object GetPageGroupIdOrFullText(GlimpseWebDetailsRecord record, FeederGlimpseSite site, out string pageGroupName, bool displayAsFullText = false) {
         var item = record?.GetPageGroupFromPageGroupIndex(site);
         var itemId = item?.Id ?? 0;
         pageGroupName = item?.Name;
         if (displayAsFullText) {
            return FormatDisplayAsFullTextWithIdCheck(itemId, pageGroupName);
         }
         return itemId;
      }

      public static object GetPageGroupIdOrFullText(GlimpseMobileRequestData record, FeederGlimpseSite site, bool displayAsFullText = false) {
         return GetPageGroupIdOrFullText(record, site, out _, displayAsFullText);
      }

      /// <summary>
      /// The same page group resolution for mobile request records.
      /// </summary>
      public static object GetPageGroupIdOrFullText(GlimpseMobileRequestData record, FeederGlimpseSite site, out string pageGroupName, bool displayAsFullText = false) {
         var item = record?.GetPageGroupFromPageGroupIndex(site);
         var itemId = item?.Id ?? 0;
         pageGroupName = item?.Name;
         if (displayAsFullText) {
            return FormatDisplayAsFullTextWithIdCheck(itemId, pageGroupName);
         }
         return itemId;
      }

      public static object GetReportTypeIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return FormatDisplayAsFullText(id, ((AvailablePartitionTestReportType)id).ToString());
         }
         return id;
      }

      /// <summary>
      /// Full text takes precedence over name text. With neither flag set, the int id is returned.
      /// </summary>
      public static object GetSyntheticNetworkTypeIdOrFullText(int id, bool displayAsFullText, bool displayAsNameText = false) {
         if (displayAsFullText) {
            return FormatDisplayAsFullText(id, ((AvailableSyntheticNetworkType)id).ToString());
         }

         if (displayAsNameText) {
            return ((AvailableSyntheticNetworkType)id).ToString();
         }
         return id;
      }

      public static object GetTraceRouteHopNetworkTypeIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return FormatDisplayAsFullText(id, ((AvailableTraceRouteHopNetworkType)(byte)id).ToString());
         }

         return id;
      }

      public static object GetVariationIdOrFullText(GlimpseWebDetailsRecord record, FeederGlimpseSite site, bool displayAsFullText = false) {
         return GetVariationIdOrFullText(record, site, out _, displayAsFullText);
      }

      /// <summary>
      /// Resolves the variation index against the site in the same way as page groups, with id 0
      /// giving an empty string in full-text mode.
      /// </summary>
      public static object GetVariationIdOrFullText(GlimpseWebDetailsRecord record, FeederGlimpseSite site, out string variationName, bool displayAsFullText = false) {
         var item = record?.GetVariationFromVariationIndex(site);
         var itemId = item?.Id ?? 0;
         variationName = item?.Name;
         if (displayAsFullText) {
            return FormatDisplayAsFullTextWithIdCheck(itemId, variationName);
         }
         return itemId;
      }
      #endregion

      #region Public Methods - Feeder Object Methods

      /// <summary>
      /// This instance variant, like its siblings below, always resets and formats in full-text
      /// mode. As a side effect, it updates NamedKey and the cached ASN object.
      /// </summary>
      public object GetAsnIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetAsnName(id, true, true);
         }
         return id;
      }

      /// <summary>
      /// Looks up the global ASN table and caches the hit in _asn. With resetNamedKey false, a miss
      /// without full text returns whatever _namedKey held before.
      /// </summary>
      public string GetAsnName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederAsnGlobalJob.Instance, id, out _asn, resetNamedKey, displayAsFullText);
      }

      public static object GetBgpIpVersionIdOrFullText(int id, bool displayAsFullText = false) {
         if (displayAsFullText) {
            // The id is cast to the push-request flags enum, so the text is whatever that enum's
            // ToString produces for the value.
            return FormatDisplayAsFullText(id, ((BgpPushRequestData.BgpPushRequestFlags)id).ToString());
         }

         return id;
      }

      public object GetBgpPeerIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetBgpPeerName(id, true, true);
         }
         return id;
      }

      public string GetBgpPeerName(int id, bool resetNameKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederBgpPeerJob.Instance, id, out _bgpPeer, resetNameKey, displayAsFullText);
      }

      public object GetCityIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetCityName(id, true, true);
         }
         return id;
      }

      /// <summary>
      /// No AdaptId is applied here, so callers must pass an already adapted city id, as the geo
      /// generator does.
      /// </summary>
      public string GetCityName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederCountryStateCityJob.Instance, id, out _city, resetNamedKey, displayAsFullText);
      }

      public object GetClientIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetClientName(id, true, true);
         }
         return id;
      }

      public string GetClientName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederClientJob.Instance, id, out _client, resetNamedKey, displayAsFullText);
      }

      public object GetContentZoneIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetContentZoneName(id, true, true);
         }
         return id;
      }

      public string GetContentZoneName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederContentZoneJob.Instance, id, out _contentZone, resetNamedKey, displayAsFullText);
      }

      public object GetContinentIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetContinentName(id, true, true);
         }

         return id;
      }

      /// <summary>
      /// On a miss, name is restored to its original value and nameFinal becomes null, because
      /// TryGetValue writes its out argument either way. Full text sets nameFinal to "Name [id]"
      /// for a found non-zero id and to an empty string otherwise. Name text only rewrites name,
      /// using the found name or the id digits, and leaves nameFinal as it is.
      /// </summary>
      public static bool GetContinentName(int id, ref string name, ref string nameFinal, bool displayAsFullText, bool displayAsNameText = false) {
         var resetName = name;
         var isFound = _dictionaryContinents.TryGetValue(id, out nameFinal);
         if (isFound) {
            name = nameFinal;
         } else {
            name = resetName;
         }

         if (displayAsFullText) {
            nameFinal = id != 0 && isFound ? FormatDisplayAsFullText(id, name) : string.Empty;
         } else if (displayAsNameText) {
            name = nameFinal ?? id.ToString();
         }

         return isFound;
      }

      /// <summary>
      /// _namedKey is passed as nameFinal, so TryGetValue overwrites it even when resetNamedKey is
      /// false. An unknown id without full text therefore returns null.
      /// </summary>
      public string GetContinentName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         if (resetNamedKey) {
            _namedKey = string.Empty;
         }
         string nameToUse = null;
         GetContinentName(id, ref nameToUse, ref _namedKey, displayAsFullText);

         return _namedKey;
      }

      public object GetCountryIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetCountryName(id, true, true);
         }
         return id;
      }

      public string GetCountryName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         // The id is narrowed to short without ValidateCountryId. The geo generator passes
         // CountryIdValidated for that reason.
         return GetFromFeeder(FeederCountryJob.Instance, (short)id, out _country, resetNamedKey, displayAsFullText);
      }

      public object GetDataViewIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetDataViewName(id, true, true);
         }
         return id;
      }

      public string GetDataViewName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederDataViewJob.Instance, id, out _dataView, resetNamedKey, displayAsFullText);
      }

      public static object GetDisplayTestTypeIdOrFullText(int id, bool displayAsFullText = false) {
         if (displayAsFullText) {
            return FormatDisplayAsFullText(id, ((AvailableDisplayTestType)id).ToString());
         }

         return id;
      }

      public object GetDivisionIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetDivisionName(id, true, true);
         }
         return id;
      }

      public string GetDivisionName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(ReportFeederDivisionJob.Instance, id, out _division, resetNamedKey, displayAsFullText);
      }

      public object GetGeographyCityIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetGeographyCityName(id, true, true);
         }
         return id;
      }

      public string GetGeographyCityName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederGeographyCityJob.Instance, id, out _geographyCity, resetNamedKey, displayAsFullText);
      }

      /// <summary>
      /// Returns the parent detail id when the browser entry has a positive parent and parent
      /// category 1, and otherwise the id itself. For example, entry 9 with parent 3 in category 1
      /// gives 3. _userAgentDetailType keeps the entry for 9, not the parent.
      /// </summary>
      public byte GetGlimpseBrowserId(byte id) {
         var temporaryId = id;
         _userAgentDetailType = id == 0 ? null : FeederGlimpseUserAgentDetailTypeJob.Instance?.GetBrowser(id);
         if (_userAgentDetailType != null && 0 < _userAgentDetailType.ParentDetailId && _userAgentDetailType.ParentCategoryId == 1) {
            temporaryId = _userAgentDetailType.ParentDetailId;
         }
         return temporaryId;
      }
      
      public object GetGlimpseBrowserIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetGlimpseBrowserName(id, true, true);
         }
         return id;
      }

      /// <summary>
      /// Writes the resolved browser name into _namedKey and caches the entry, which may be the
      /// parent, in _userAgentDetailType.
      /// </summary>
      public string GetGlimpseBrowserName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         if (resetNamedKey) {
            _namedKey = string.Empty;
         }
         GetGlimpseBrowserName(id, ref _namedKey, out _userAgentDetailType, displayAsFullText);
         return _namedKey;
      }

      /// <summary>
      /// A found entry outside parent category 1 uses its own name. An entry in category 1 is
      /// replaced by its parent, and the name becomes empty if the parent is missing. Full text
      /// brackets the original id: id 0 gives an empty string, and a missing final entry gives "NA
      /// [id]". The id is narrowed to byte for the lookup.
      /// </summary>
      public static bool GetGlimpseBrowserName(int id, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType, bool displayAsFullText = false) {
         var job = FeederGlimpseUserAgentDetailTypeJob.Instance;
         userAgentDetailType = id == 0 ? null : job?.GetBrowser((byte)id);
         var isFound = userAgentDetailType != null;
         if (isFound) {
            if (userAgentDetailType.ParentCategoryId != 1) {
               name = userAgentDetailType.DetailName;
            } else {
               userAgentDetailType = job.GetBrowser(userAgentDetailType.ParentDetailId);
               name = userAgentDetailType?.DetailName ?? string.Empty;
            }
         }

         if (displayAsFullText) {
            name = FormatDisplayAsFullTextWithIdCheck(id, name, userAgentDetailType == null);
         }
         return isFound;
      }

      public string GetGlimpseBrowserVersionName(int id, ushort version) {
         _namedKey = string.Empty;
         GetGlimpseBrowserVersionName(id, version, ref _namedKey, out _userAgentDetailType);
         return _namedKey;
      }

      /// <summary>
      /// The version is appended only for entries with no parent, so a browser "X" with version 90
      /// gives "X 90" when it is top-level, and "X" when it has a parent or the version is 0. A
      /// miss leaves name untouched, and no full-text formatting is applied.
      /// </summary>
      public static bool GetGlimpseBrowserVersionName(int id, ushort version, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType) {
         userAgentDetailType = id == 0 ? null : FeederGlimpseUserAgentDetailTypeJob.Instance?.GetBrowser((byte)id);
         var isFound = userAgentDetailType != null;
         if (isFound) {
            if (0 < version && userAgentDetailType.ParentDetailId == 0) {
               name = string.Format("{0} {1}", userAgentDetailType.DetailName, version);
            } else {
               name = userAgentDetailType.DetailName;
            }
         }
         return isFound;
      }
      
      /// <summary>
      /// In full-text mode this resets and formats the domain name, which also caches the domain
      /// object.
      /// </summary>
      public object GetGlimpseDomainIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetGlimpseDomainName(id, true, true);
         }
         return id;
      }

      public string GetGlimpseDomainName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederDomainGlobalJob.Instance, id, out _domain, resetNamedKey, displayAsFullText);
      }

      /// <summary>
      /// Takes a byte id, so the enum cast needs no narrowing.
      /// </summary>
      public static object GetGlimpseEventDurationStatusIdOrFullText(byte id, bool displayAsFullText = false) {
         if (displayAsFullText) {
            return FormatDisplayAsFullText(id, ((AvailableGlimpseEventDurationStatus)id).ToString());
         }

         return id;
      }

      public object GetGlimpseIspIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetGlimpseIspName(id, true, true);
         }
         return id;
      }

      public string GetGlimpseIspName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederInternetServiceProviderGlobalJob.Instance, id, out _ispGlobal, resetNamedKey, displayAsFullText);
      }

      public object GetGlimpseMobileBrandIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetGlimpseMobileBrandName(id, true, true);
         }
         return id;
      }

      public string GetGlimpseMobileBrandName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         if (resetNamedKey) {
            _namedKey = string.Empty;
         }
         GetGlimpseMobileBrandName(id, ref _namedKey, out _userAgentDetailType, displayAsFullText);
         return _namedKey;
      }

      /// <summary>
      /// The brand id is narrowed to byte. Full-text mode gives an empty string for id 0 and "NA
      /// [id]" for an unknown brand.
      /// </summary>
      public static bool GetGlimpseMobileBrandName(int id, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType, bool displayAsFullText = false) {
         userAgentDetailType = id == 0 ? null : FeederGlimpseUserAgentDetailTypeJob.Instance?.GetMobileBrand((byte)id);
         var isFound = userAgentDetailType != null;
         if (isFound) {
            name = userAgentDetailType.DetailName;
         }
         if (displayAsFullText) {
            name = FormatDisplayAsFullTextWithIdCheck(id, name, userAgentDetailType == null);
         }
         return isFound;
      }

      public object GetGlimpseMobileDeviceIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetGlimpseMobileDeviceName(id, true, true);
         }
         return id;
      }

      /// <summary>
      /// Id 0 returns the unknown-device constant without writing _namedKey, beyond the optional
      /// reset, and without touching _userAgentDetailType. Other ids are looked up by byte.
      /// Full-text mode uses the unchecked formatter because id 0 has already been handled.
      /// </summary>
      public string GetGlimpseMobileDeviceName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         if (resetNamedKey) {
            _namedKey = string.Empty;
         }
         if (id == 0) {
            return displayAsFullText ? FrontEndUnknownDeviceNameWithId : FrontEndUnknownDeviceName;
         }
         _userAgentDetailType = FeederGlimpseUserAgentDetailTypeJob.Instance?.GetMobileDevice((byte)id);
         if (_userAgentDetailType != null) {
            _namedKey = _userAgentDetailType.DetailName;
         }
         if (displayAsFullText) {
            _namedKey = FormatDisplayAsFullText(id, _namedKey, _userAgentDetailType == null);
         }

         return _namedKey;
      }

      /// <summary>
      /// Id 0 sets name to the unknown-device text and returns false. Otherwise the rules match the
      /// brand lookup, with an empty string for id 0 impossible at the formatting step.
      /// </summary>
      public static bool GetGlimpseMobileDeviceName(int id, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType, bool displayAsFullText = false) {
         if (id == 0) {
            userAgentDetailType = null;
            name = displayAsFullText ? FrontEndUnknownDeviceNameWithId : FrontEndUnknownDeviceName;
            return false;
         }

         userAgentDetailType = FeederGlimpseUserAgentDetailTypeJob.Instance?.GetMobileDevice((byte)id);
         var isFound = userAgentDetailType != null;
         if (isFound) {
            name = userAgentDetailType.DetailName;
         }
         if (displayAsFullText) {
            name = FormatDisplayAsFullTextWithIdCheck(id, name, userAgentDetailType == null);
         }
         return isFound;
      }

      public string GetGlimpseMobileDeviceVersionName(int id, ushort version) {
         _namedKey = string.Empty;
         GetGlimpseMobileDeviceVersionName(id, version, ref _namedKey, out _userAgentDetailType);
         return _namedKey;
      }

      /// <summary>
      /// Unlike the browser and operating system versions, the version here is appended whenever it
      /// is above 0, regardless of any parent entry.
      /// </summary>
      public static bool GetGlimpseMobileDeviceVersionName(int id, ushort version, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType) {
         userAgentDetailType = id == 0 ? null : FeederGlimpseUserAgentDetailTypeJob.Instance?.GetMobileDevice((byte)id);
         var isFound = userAgentDetailType != null;
         if (isFound) {
            if (0 < version) {
               name = string.Format("{0} {1}", userAgentDetailType.DetailName, version);
            } else {
               name = userAgentDetailType.DetailName;
            }
         }

         return isFound;
      }

      /// <summary>
      /// Uses the same parent redirect as the browser id method, but it is triggered by parent
      /// category 2.
      /// </summary>
      public byte GetGlimpseOperatingSystemId(int id) {
         var temporaryId = (byte)id;
         _userAgentDetailType = id == 0 ? null : FeederGlimpseUserAgentDetailTypeJob.Instance?.GetOperatingSystem(temporaryId);
         if (_userAgentDetailType != null && 0 < _userAgentDetailType.ParentDetailId && _userAgentDetailType.ParentCategoryId == 2) {
            temporaryId = _userAgentDetailType.ParentDetailId;
         }
         return temporaryId;
      }

      public object GetGlimpseOperatingSystemIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetGlimpseOperatingSystemName(id, true, true);
         }
         return id;
      }

      public string GetGlimpseOperatingSystemName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         if (resetNamedKey) {
            _namedKey = string.Empty;
         }
         GetGlimpseOperatingSystemName(id, ref _namedKey, out _userAgentDetailType, displayAsFullText);
         return _namedKey;
      }

      /// <summary>
      /// An entry with no parent uses its own name. An entry with a parent in category 2 takes the
      /// parent's name, or an empty string if the parent is missing. An entry whose parent is in
      /// another category leaves name as passed, while isFound stays true. Full text brackets the
      /// original id and uses NA when the final entry is null.
      /// </summary>
      public static bool GetGlimpseOperatingSystemName(int id, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType, bool displayAsFullText = false) {
         var job = FeederGlimpseUserAgentDetailTypeJob.Instance;
         userAgentDetailType = id == 0 ? null : job?.GetOperatingSystem((byte)id);
         var isFound = userAgentDetailType != null;
         if (isFound) {
            if (userAgentDetailType.ParentDetailId == 0) {
               name = userAgentDetailType.DetailName;
            } else if (userAgentDetailType.ParentCategoryId == 2) {
               userAgentDetailType = job.GetOperatingSystem(userAgentDetailType.ParentDetailId);
               name = userAgentDetailType?.DetailName ?? string.Empty;
            }
         }

         if (displayAsFullText) {
            name = FormatDisplayAsFullTextWithIdCheck(id, name, userAgentDetailType == null);
         }
         return isFound;
      }

      public string GetGlimpseOperatingSystemVersionName(int id, ushort version) {
         _namedKey = string.Empty;
         GetGlimpseOperatingSystemVersionName(id, version, ref _namedKey, out _userAgentDetailType);
         return _namedKey;
      }

      /// <summary>
      /// There is no id-0 guard here, so id 0 is looked up as byte 0 like any other id. The version
      /// rules match those for browsers.
      /// </summary>
      public static bool GetGlimpseOperatingSystemVersionName(int id, ushort version, ref string name, out FeederGlimpseUserAgentDetailType userAgentDetailType) {
         userAgentDetailType = FeederGlimpseUserAgentDetailTypeJob.Instance?.GetOperatingSystem((byte)id);
         var isFound = userAgentDetailType != null;
         if (isFound) {
            if (0 < version && userAgentDetailType.ParentDetailId == 0) {
               name = string.Format("{0} {1}", userAgentDetailType.DetailName, version);
            } else {
               name = userAgentDetailType.DetailName;
            }
         }
         return isFound;
      }

      public object GetGlimpseOrganizationIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetGlimpseOrganizationName(id, true, true);
         }
         return id;
      }

      public string GetGlimpseOrganizationName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederOrganizationGlobalJob.Instance, id, out _organization, resetNamedKey, displayAsFullText);
      }
      #endregion

      #region Public Methods - Provider Methods

      public object GetGlimpseProviderProductIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetGlimpseProviderProductName(id, true, true);
         }

         return id;
      }

      /// <summary>
      /// Every branch of the static helper assigns name, so _namedKey is replaced whether or not
      /// resetNamedKey is set.
      /// </summary>
      public string GetGlimpseProviderProductName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         GetGlimpseProviderProductName(id, ref _namedKey, out _glimpseProviderProduct, displayAsFullText);
         return _namedKey;
      }

      /// <summary>
      /// Ids 0, -2 and -3 get fixed names and count as found without a lookup. Other ids use the
      /// product's FullName, or an empty string on a miss. In full-text mode, 0 gives an empty
      /// string, -2 gives "Self [-2]", and a missing 7 gives "NA [7]", because an empty name forces
      /// NA.
      /// </summary>
      public static bool GetGlimpseProviderProductName(int id, ref string name, out FeederGlimpseProviderProduct glimpseProviderProduct, bool displayAsFullText = false) {
         var isFound = true;
         glimpseProviderProduct = null;
         switch (id) {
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
               glimpseProviderProduct = id == 0 ? null : FeederGlimpseProviderProductJob.Instance?[id];
               isFound = glimpseProviderProduct != null;
               name = glimpseProviderProduct?.FullName ?? string.Empty;
               break;
         }
         if (displayAsFullText) {
            name = FormatDisplayAsFullTextWithIdCheck(id, name, string.IsNullOrEmpty(name));
         }

         return isFound;
      }

      public object GetGlimpseProviderIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetGlimpseProviderName(id, true, true);
         }
         return id;
      }

      public string GetGlimpseProviderName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederGlimpseProviderJob.Instance, id, out _glimpseProvider, resetNamedKey, displayAsFullText);
      }

      public object GetGlimpseProviderTypeIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetGlimpseProviderTypeName(id, true, true);
         }
         return id;
      }

      public string GetGlimpseProviderTypeName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         // Like the product variant, this always overwrites _namedKey because every branch of the
         // static helper sets name.
         GetGlimpseProviderTypeName(id, ref _namedKey, out _glimpseProviderType, displayAsFullText);
         return _namedKey;
      }

      /// <summary>
      /// All three special ids share one fixed name and count as found. In full-text mode, 0 still
      /// gives an empty string, while -3 gives that name with "[-3]".
      /// </summary>
      public static bool GetGlimpseProviderTypeName(int id, ref string name, out FeederGlimpseProviderType glimpseProviderType, bool displayAsFullText = false) {
         var isFound = true;
         glimpseProviderType = null;
         switch (id) {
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
               glimpseProviderType = id == 0 ? null : FeederGlimpseProviderTypeJob.Instance?[id];
               isFound = glimpseProviderType != null;
               name = glimpseProviderType?.Name ?? string.Empty;
               break;
         }
         if (displayAsFullText) {
            name = FormatDisplayAsFullTextWithIdCheck(id, name, string.IsNullOrEmpty(name));
         }

         return isFound;
      }

      public object GetGlimpseSiteIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetGlimpseSiteName(id, true, true);
         }
         return id;
      }

      /// <summary>
      /// This static variant leaves instance state untouched. An unknown site gives null in plain
      /// mode and "NA [id]" in full-text mode.
      /// </summary>
      public static string GetGlimpseSiteNameStatic(int id, bool displayAsFullText) {
         string nameToUse = null;
         GetNameFromFeeder(FeederGlimpseSiteJob.Instance, id, out var _, ref nameToUse, displayAsFullText);
         return nameToUse;
      }

      public string GetGlimpseSiteName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederGlimpseSiteJob.Instance, id, out _glimpseSite, resetNamedKey, displayAsFullText);
      }

      public string GetInternetServiceName(short id, bool resetNamedKey = true, bool displayAsFullText = false) {
         // The feeder object is discarded, so no cached field is updated by this lookup.
         return GetFromFeeder(FeederInternetServiceJob.Instance, id, out _, resetNamedKey, displayAsFullText);
      }

      public object GetIspIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetIspName(id, true, true);
         }
         return id;
      }

      public string GetIspName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederInternetServiceProviderJob.Instance, id, out _isp, resetNamedKey, displayAsFullText);
      }

      public object GetProductIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetProductName(id, true, true);
         }
         return id;
      }

      public string GetProductName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederProductJob.Instance, id, out _product, resetNamedKey, displayAsFullText);
      }
      #endregion

      #region Public Methods - Sonar Methods
      /// <summary>
      /// The plain result is the user id as a long. The group id is used only to build the
      /// full-text name.
      /// </summary>
      public object GetSonarDeviceIdOrFullText(int sonarGroupId, long userId, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetSonarDeviceName(sonarGroupId, userId, true, displayAsFullText);
         }
         return userId;
      }

      public string GetSonarDeviceName(int sonarGroupId, long userId, bool resetNamedKey = true, bool displayAsFullText = false) {
         if (resetNamedKey) {
            _namedKey = string.Empty;
         }

         GetSonarDeviceNameFromFeeder(FeederGlimpseSonarDeviceJob.Instance, sonarGroupId, userId, out _sonarDevice, ref _namedKey, displayAsFullText);
         return _namedKey;
      }

      /// <summary>
      /// With the default reset, name starts as an empty string, so a label id of 0 or a missing
      /// job returns "".
      /// </summary>
      public string GetSonarLabelAndValueString(int sonarGroupId, int labelId, HashSet<int> valueIds, bool resetNamedKey = true) {
         if (resetNamedKey) {
            _namedKey = string.Empty;
         }

         GetLabelAndValueString(FeederGlimpseSonarDeviceJob.Instance, labelId, valueIds, ref _namedKey);
         return _namedKey;
      }

      public object GetSonarLocationIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetSonarLocationName(id, true, true);
         }
         return id;
      }

      public string GetSonarLocationName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederGlimpseSonarLocationJob.Instance, id, out _sonarLocation, resetNamedKey, displayAsFullText);
      }

      public object GetSonarNetworkDeviceIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetSonarNetworkDeviceName(id, true, true);
         }
         return id;
      }

      public string GetSonarNetworkDeviceName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederGlimpseSonarNetworkDeviceJob.Instance, id, out _sonarNetworkDevice, resetNamedKey, displayAsFullText);
      }

      public static object GetSonarNetworkDeviceTypeIdOrFullText(int id, bool displayAsFullText = false) {
         if (displayAsFullText) {
            return FormatDisplayAsFullText(id, ((AvailableGlimpseSonarNetworkDeviceType)(byte)id).ToString());
         }

         return id;
      }
      #endregion

      #region Public Methods - State City Methods
      public object GetStateIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetStateName(id, true, true);
         }
         return id;
      }

      public string GetStateName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederCountryStateJob.Instance, id, out _state, resetNamedKey, displayAsFullText);
      }
      #endregion

      #region Public Methods - Synthetic Methods
      public object GetSyntheticLocationIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetSyntheticLocationName(id, true, true);
         }
         return id;
      }

      public string GetSyntheticLocationName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederSyntheticLocationJob.Instance, (short)id, out _syntheticLocation, resetNamedKey, displayAsFullText);
      }

      /// <summary>
      /// Null ids in full-text mode give null. Each id is narrowed to int, and each lookup resets
      /// _namedKey, so afterwards NamedKey and SyntheticLocationGroup reflect only the last id in
      /// the collection.
      /// </summary>
      public object GetTargetedSyntheticLocationGroupIdsOrFullText(ICollection<long> ids, bool displayAsFullText) {
         if (!displayAsFullText) {
            return ids;
         }

         if (ids != null) {
            var texts = new List<string>(ids.Count);
            foreach (long id1 in ids) {
               int id = (int)id1;
               texts.Add(GetSyntheticLocationGroupName(id, true, true));
            }
            return texts;
         }
         return null;
      }

      /// <summary>
      /// The static variant returns the collection unchanged, even when it is null, unless full
      /// text is requested. It then maps each id without touching instance state.
      /// </summary>
      public static object GetTargetedSyntheticLocationGroupIdsOrFullTextStatic(ICollection<long> ids, bool displayAsFullText) {
         if (!displayAsFullText || ids == null) {
            return ids;
         }

         var texts = new List<string>(ids.Count);
         foreach (long id1 in ids) {
            int id = (int)id1;
            texts.Add(GetSyntheticLocationGroupName(id, displayAsFullText));
         }
         return texts;
      }

      /// <summary>
      /// Splits at the first separator only. "a:b:c" gives ("a", "b:c"), "a:" gives ("a", null),
      /// and ":b", "ab" or null give the default pair with a null key.
      /// </summary>
      public static KeyValuePair<string, string> ParseMapDimensionValue(string dimensionValue) {
         KeyValuePair<string, string> output = new KeyValuePair<string, string>();
         if (dimensionValue == null) {
            return output;
         }
         var firstCharIndex = dimensionValue.IndexOf(KeyValueSeparator);

         if (firstCharIndex == -1) {
            return output;
         }

         var key = dimensionValue.Substring(0, firstCharIndex);
         if (key.Length == 0) {
            return output;
         }
         string value = null;
         if (firstCharIndex < dimensionValue.Length - 1) {
            value = dimensionValue.Substring(firstCharIndex + 1);
         }
         output = new KeyValuePair<string, string>(key, value);

         return output;
      }

      public object GetSyntheticLocationGroupIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetSyntheticLocationGroupName(id, true, true);
         }
         return id;
      }

      public string GetSyntheticLocationGroupName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederSyntheticLocationGroupJob.Instance, id, out _syntheticLocationGroup, resetNamedKey, displayAsFullText);
      }

      /// <summary>
      /// The static group lookup leaves instance state untouched and returns null for an unknown id
      /// in plain mode.
      /// </summary>
      public static string GetSyntheticLocationGroupName(int id, bool displayAsFullText) {
         string nameToUse = null;
         GetNameFromFeeder(FeederSyntheticLocationGroupJob.Instance, id, out var _, ref nameToUse, displayAsFullText);
         return nameToUse;
      }

      public object GetTestFolderIdOrFullText(int id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetTestFolderName(id, true, true);
         }
         return id;
      }

      public string GetTestFolderName(int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         return GetFromFeeder(FeederTestFolderJob.Instance, id, out _testFolder, resetNamedKey, displayAsFullText);
      }

      public object GetTestIdOrFullText(long id, bool displayAsFullText) {
         if (displayAsFullText) {
            return GetTestName(id, true, true);
         }
         return id;
      }

      public string GetTestName(long id, bool resetNamedKey = true, bool displayAsFullText = false) {
         // Test ids stay long end to end, matching the long-keyed test flyweight table.
         return GetFromFeeder(ReportFeederTestFlyweightJob.Instance, id, out _test, resetNamedKey, displayAsFullText);
      }
      #endregion

      #region Private Utility Methods
      /// <summary>
      /// This overload and the four below clear _namedKey only when asked, then let
      /// GetNameFromFeeder write into it by ref. With the reset off, a miss without full text
      /// returns the previous call's text unchanged.
      /// </summary>
      private string GetFromFeeder<T>(DictionaryDeltaFullFeederJob<long, T> feederJob, long id, out T feederObject, bool resetNamedKey = true, bool displayAsFullText = false)
         where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new() {
         if (resetNamedKey) {
            _namedKey = string.Empty;
         }
         GetNameFromFeeder(feederJob, id, out feederObject, ref _namedKey, displayAsFullText);
         return _namedKey;
      }

      private string GetFromFeeder<T>(DictionaryDeltaFullFeederJob<int, T> feederJob, int id, out T feederObject, bool resetNamedKey = true, bool displayAsFullText = false)
         where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new() {
         if (resetNamedKey) {
            _namedKey = string.Empty;
         }
         GetNameFromFeeder(feederJob, id, out feederObject, ref _namedKey, displayAsFullText);
         return _namedKey;
      }

      private string GetFromFeeder<T>(DictionaryFeederJob<int, T> feederJob, int id, out T feederObject, bool resetNamedKey = true, bool displayAsFullText = false)
         where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new() {
         if (resetNamedKey) {
            _namedKey = string.Empty;
         }
         GetNameFromFeeder(feederJob, id, out feederObject, ref _namedKey, displayAsFullText);
         return _namedKey;
      }

      private string GetFromFeeder<T>(DictionaryDeltaFullFeederJob<short, T> feederJob, short id, out T feederObject, bool resetNamedKey = true, bool displayAsFullText = false) where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new() {
         if (resetNamedKey) {
            _namedKey = string.Empty;
         }
         GetNameFromFeeder(feederJob, id, out feederObject, ref _namedKey, displayAsFullText);
         return _namedKey;
      }

      private string GetFromFeeder<T>(DictionaryFeederJob<short, T> feederJob, short id, out T feederObject, bool resetNamedKey = true, bool displayAsFullText = false) where T : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, IName, new() {
         if (resetNamedKey) {
            _namedKey = string.Empty;
         }
         GetNameFromFeeder(feederJob, id, out feederObject, ref _namedKey, displayAsFullText);
         return _namedKey;
      }

      /// <summary>
      /// The key is always set to the id, even when it is 0 or negative. Only positive ids reach
      /// the lookup, so id -1 gives key -1 and null text, and leaves _namedKey and the cached
      /// feeder fields as they were.
      /// </summary>
      private string GetNamedKeyAndSetDimensionObject(GetFromId function, int id, bool resetNamedKey = true, bool displayAsFullText = false) {
         _dimensionKeyFromGenerateObject = id;
         if (0 < id) {
            return function(id, resetNamedKey, displayAsFullText);
         }
         return null;
      }

      /// <summary>
      /// A null id sets a null key and returns null. Any non-null id, including 0 or a negative id,
      /// is passed to the lookup.
      /// </summary>
      private string GetNamedKeyAndSetDimensionObject(GetFromId function, int? id, bool resetNamedKey = true, bool displayAsFullText = false) {
         _dimensionKeyFromGenerateObject = id;
         if (id != null) {
            return function(id.Value, resetNamedKey, displayAsFullText);
         }

         return null;
      }

      /// <summary>
      /// Null data or missing geo data returns null and leaves the dimension key unchanged. This is
      /// where every generator's fallback chain ends.
      /// </summary>
      private object GenerateDimensionObjectFromGlimpseRecord(IGlimpseRecord data, FeederAlertGroupItemFilter filter) {
         var geoip = data?.GeographyIpRangeData;
         if (geoip == null) {
            return null;
         }
         return GenerateDimensionObjectFromGeoData(geoip, filter);
      }
      #endregion
   }
}
