/*
 * Adapts a feeder geography IP range to real-user reporting. It lists the dimensions it can group
 * by, gives the key a record's geography yields for a filter, and supplies the text its macros
 * expand to. The macro table is built once, in the static constructor, before the type is first
 * used. GetDimensionKey is static and takes a possibly null geography, so callers can group
 * records that have no geography at all. The latitude/longitude dimension and its macro both go
 * through GetLatitudeLongitudeString, which reads the city from the shared city feeder instance.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// The geography of a real user's IP address as stored on the RUM records; supplies the
    /// geography dimensions (ids, or names through the caller's delegate) and the geography macros.
    /// </summary>
    [Serializable]
    public class GlimpseGeographyIpRangeFlyweight : FeederGeographyIpRangeFlyweight, IEquatable<GlimpseGeographyIpRangeFlyweight>
    {
        /// <summary>
        /// Equality is left wholly to the base type, since this class declares no instance fields
        /// of its own.
        /// </summary>
        public bool Equals(GlimpseGeographyIpRangeFlyweight other) => base.Equals(other);

        /// <summary>
        /// Dimensions answered by GetDimensionKey.
        /// </summary>
        private static readonly List<AvailableLightCustomReportNonDateKey> RegisteredDimensionsStatic = new List<AvailableLightCustomReportNonDateKey>
        {
            AvailableLightCustomReportNonDateKey.Asn,
            AvailableLightCustomReportNonDateKey.City,
            AvailableLightCustomReportNonDateKey.Continent,
            AvailableLightCustomReportNonDateKey.Country,
            AvailableLightCustomReportNonDateKey.Domain,
            AvailableLightCustomReportNonDateKey.ISP,
            AvailableLightCustomReportNonDateKey.Organization,
            AvailableLightCustomReportNonDateKey.PostalCode,
            AvailableLightCustomReportNonDateKey.State,
            AvailableLightCustomReportNonDateKey.LatitudeLongitude,
        };

        static GlimpseGeographyIpRangeFlyweight()
        {
            // Fills the macro table once per type, before any instance or static member is used,
            // so DictionaryGetMacroValues is set before anything reads it.
            DictionaryGetMacroValues = DataMacroAttribute.InitializeMacros<GlimpseGeographyIpRangeFlyweight>();
        }

        public GlimpseGeographyIpRangeFlyweight()
        {
        }

        /// <summary>
        /// Used by Clone. All copying is done by the base constructor.
        /// </summary>
        public GlimpseGeographyIpRangeFlyweight(GlimpseGeographyIpRangeFlyweight copyFrom)
            : base(copyFrom)
        {
        }

        /// <summary>
        /// Macro name (lower case) to value text, from the [DataMacro] properties.
        /// </summary>
        public static Dictionary<string, Func<GlimpseGeographyIpRangeFlyweight, string>> DictionaryGetMacroValues { get; private set; }

        [DataMacro("geo_asn")]
        public int? AsnMacro => Asn;

        [DataMacro("geo_city_id")]
        public int CityIdMacro => CityId;

        /// <summary>
        /// Uses the validated country id, the same value the Country dimension key returns below.
        /// </summary>
        [DataMacro("geo_country_id")]
        public short CountryIdMacro => CountryIdValidated;

        [DataMacro("geo_latitude_longitude")]
        public string LatitudeLongitudeMacro => GetLatitudeLongitudeString();

        [DataMacro("geo_postal_code")]
        public string PostalCodeMacro => PostalCode;

        /// <summary>
        /// Returns a new copy on each call, so callers cannot change the shared static list.
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => new List<AvailableLightCustomReportNonDateKey>(RegisteredDimensionsStatic);

        /// <summary>
        /// The dimension key of a record's geography; text-based filters and the geography
        /// dimensions get their value from the caller's delegate. A missing geography gives the
        /// same keys as empty ids.
        /// </summary>
        public static object GetDimensionKey(GlimpseGeographyIpRangeFlyweight data, FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            // Text-based or full-text filters skip the id switch, so even City or Country then
            // take their value from the delegate.
            if (filter.IsFilterTextBasedOrDisplayAsFullText)
            {
                return delGenerateObject(data, filter);
            }

            // Each case returns the stored id or text. With null data, ids give 0 and the two text
            // dimensions give an empty string, so no key from this switch is null.
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.Asn:
                    return data?.Asn ?? 0;
                case AvailableLightCustomReportNonDateKey.City:
                // GeographyCity is not in the registered list, yet it is answered here with the
                // same city id as City.
                case AvailableLightCustomReportNonDateKey.GeographyCity:
                    return data?.CityId ?? 0;
                case AvailableLightCustomReportNonDateKey.Continent:
                    return data?.ContinentId ?? 0;
                case AvailableLightCustomReportNonDateKey.Country:
                    return data?.CountryIdValidated ?? 0;
                case AvailableLightCustomReportNonDateKey.Domain:
                    return data?.DomainId ?? 0;
                case AvailableLightCustomReportNonDateKey.ISP:
                    return data?.IspId ?? 0;
                case AvailableLightCustomReportNonDateKey.Organization:
                    return data?.OrganizationId ?? 0;
                case AvailableLightCustomReportNonDateKey.PostalCode:
                    return data?.PostalCode ?? string.Empty;
                case AvailableLightCustomReportNonDateKey.State:
                    return data?.StateId ?? 0;
                case AvailableLightCustomReportNonDateKey.LatitudeLongitude:
                    return data?.GetLatitudeLongitudeString() ?? string.Empty;
                default:
                    // Any other filter type, including types outside the registered list, falls
                    // back to the delegate.
                    return delGenerateObject(data, filter);
            }
        }

        public override object Clone()
        {
            // Goes through the copy constructor, so the clone is of this exact type.
            return new GlimpseGeographyIpRangeFlyweight(this);
        }

        /// <summary>
        /// "latitude,longitude" of the city, from the city feeder; empty without a known city.
        /// </summary>
        public string GetLatitudeLongitudeString()
        {
            // A city id of 0 or less skips the lookup, and a missing feeder instance also leaves
            // the city null, which gives an empty string below.
            FeederCountryStateCity city = 0 < CityId ? FeederCountryStateCityJob.Instance?[CityId] : null;
            return city != null ? FeederCountryStateCity.GetLatitudeLongitudeString(city.Latitude, city.Longitude) : string.Empty;
        }
    }
}
