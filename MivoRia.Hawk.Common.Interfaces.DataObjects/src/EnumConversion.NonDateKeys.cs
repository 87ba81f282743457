/*
 * Translates Glimpse breakdowns and chart breakdowns into report non-date keys and back, and turns
 * non-date-key flag bits into data-view dimension flags. The two private Build methods fill shared
 * static tables, mostly through Mirror, which receives each pair together with the reverse table
 * and then the forward table. The public lookups read those tables through RetrieveValue, so they
 * rely on the Build methods having filled them first. ToChartBreakdown checks the display test
 * type before it reads its table, and for some keys that check decides the result.
 * GlimpseDimensionToReportNonDateKey and NonDateKeyFlagtoDimensionFlag use no tables: one is a
 * switch and the other tests bits.
 */
using System;
using MivoRia.Common.Interfaces;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public static partial class EnumConversion
    {
        /// <summary>
        /// Fills the Glimpse breakdown tables. Every call passes the reverse table third and the
        /// forward table fourth; keep that order when adding pairs, since Mirror takes the tables
        /// by position.
        /// </summary>
        private static void BuildGlimpseBreakdownToReportNonDateKeyMapping()
        {
            Mirror(AvailableGlimpseBreakdown.None, AvailableLightCustomReportNonDateKey.None, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.PageGroup, AvailableLightCustomReportNonDateKey.PageGroup, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Variation, AvailableLightCustomReportNonDateKey.Variation, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            // Request, Screen and Page all pair with PageUrl. The forward table gives PageUrl for
            // each of the three, but a reverse lookup of PageUrl yields a single breakdown, and
            // which one depends on how Mirror handles a key it has already received.
            Mirror(AvailableGlimpseBreakdown.Request, AvailableLightCustomReportNonDateKey.PageUrl, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Screen, AvailableLightCustomReportNonDateKey.PageUrl, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Page, AvailableLightCustomReportNonDateKey.PageUrl, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Ajax, AvailableLightCustomReportNonDateKey.AjaxUrl, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Continent, AvailableLightCustomReportNonDateKey.Continent, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Country, AvailableLightCustomReportNonDateKey.Country, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Region, AvailableLightCustomReportNonDateKey.Region, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            // City pairs with CityExternal here, but the chart table pairs its City with City. ISP
            // with ISPExternal differs from the chart table in the same way, so each table is tied
            // to its own report key variants.
            Mirror(AvailableGlimpseBreakdown.City, AvailableLightCustomReportNonDateKey.CityExternal, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Bandwidth, AvailableLightCustomReportNonDateKey.NetworkSpeed, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Company, AvailableLightCustomReportNonDateKey.Organization, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ASN, AvailableLightCustomReportNonDateKey.ASN, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ISP, AvailableLightCustomReportNonDateKey.ISPExternal, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Browser, AvailableLightCustomReportNonDateKey.Browser, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.BrowserAndVersion, AvailableLightCustomReportNonDateKey.BrowserVersion, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.OS, AvailableLightCustomReportNonDateKey.OS, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.OSAndVersion, AvailableLightCustomReportNonDateKey.OSVersion, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.MobileBrand, AvailableLightCustomReportNonDateKey.MobileBrand, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.MobileDevice, AvailableLightCustomReportNonDateKey.MobileDevice, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.MobileDeviceVersion, AvailableLightCustomReportNonDateKey.MobileDeviceVersion, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ScreenResolution, AvailableLightCustomReportNonDateKey.ScreenDimensions, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.PageDomain, AvailableLightCustomReportNonDateKey.HostCollection, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Domain, AvailableLightCustomReportNonDateKey.Domain, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.TracepointValue, AvailableLightCustomReportNonDateKey.Tracepoint, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            // DateRangeIndex is also paired with ComparativeTime in the chart table. Reverse
            // lookups stay apart because each enum has its own reverse table.
            Mirror(AvailableGlimpseBreakdown.ComparativeTime, AvailableLightCustomReportNonDateKey.DateRangeIndex, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Provider, AvailableLightCustomReportNonDateKey.ProviderId, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ProviderProduct, AvailableLightCustomReportNonDateKey.ProductId, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ProviderType, AvailableLightCustomReportNonDateKey.ProductType, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Zones, AvailableLightCustomReportNonDateKey.ContentZone, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.HasRecords, AvailableLightCustomReportNonDateKey.HasWaterfall, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.RecordsKey, AvailableLightCustomReportNonDateKey.GlimpseKey, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ErrorMessage, AvailableLightCustomReportNonDateKey.ScriptMessage, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ErrorSource, AvailableLightCustomReportNonDateKey.ScriptUrl, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ViewUrl, AvailableLightCustomReportNonDateKey.ViewUrl, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.GlimpseEvent, AvailableLightCustomReportNonDateKey.GlimpseEvent, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.GlimpseEventMessage, AvailableLightCustomReportNonDateKey.GlimpseEventMessage, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.GlimpseEventTimestamp, AvailableLightCustomReportNonDateKey.GlimpseEventTimestamp, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);

            // ErrorCode and, below, Test are keys the chart table also uses. A report key can
            // therefore come back as a Glimpse breakdown or a chart breakdown, depending on which
            // reverse lookup is called.
            Mirror(AvailableGlimpseBreakdown.NetworkErrors, AvailableLightCustomReportNonDateKey.ErrorCode, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.StatusCode, AvailableLightCustomReportNonDateKey.ResponseCode, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Site, AvailableLightCustomReportNonDateKey.Test, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
        }

        /// <summary>
        /// Forward lookup for Glimpse breakdowns. It overloads the chart version by parameter type,
        /// so the enum type of the argument picks the table, and the nullable result allows for a
        /// breakdown that has no pair.
        /// </summary>
        public static AvailableLightCustomReportNonDateKey? ToReportNonDateKey(AvailableGlimpseBreakdown field)
        {
            return RetrieveValue<AvailableLightCustomReportNonDateKey, AvailableGlimpseBreakdown>(_glimpseBreakdownToReportNonDateKey, field);
        }

        /// <summary>
        /// Reverse lookup that reads the table Mirror received as its third argument. For example,
        /// PageUrl yields one of Request, Screen or Page, never all three.
        /// </summary>
        public static AvailableGlimpseBreakdown? ReportNonDateKeyToGlimpseBreakdown(AvailableLightCustomReportNonDateKey field)
        {
            return RetrieveValue<AvailableGlimpseBreakdown, AvailableLightCustomReportNonDateKey>(_reportNonDateKeyToGlimpseBreakdown, field);
        }

        /// <summary>
        /// Each of the five masks is ANDed with the input on its own, and every hit ORs one
        /// dimension flag into the result. Bits outside these masks are dropped, and several flags
        /// can be set together.
        /// </summary>
        public static AvailableDataViewDimensionFlags NonDateKeyFlagtoDimensionFlag(long? nonDateKeyFlag)
        {
            AvailableDataViewDimensionFlags flag = AvailableDataViewDimensionFlags.None;
            // Null returns None without testing any bits. A value of 0 also ends as None, because
            // ANDing any mask with 0 gives 0.
            if (!nonDateKeyFlag.HasValue)
                return flag;
            if ((nonDateKeyFlag.Value & (long)AvailableLightCustomReportNonDateKeyFlagsBitWise.FilterBy) != 0)
                flag |= AvailableDataViewDimensionFlags.IsFilterOnly;
            if ((nonDateKeyFlag.Value & (long)AvailableLightCustomReportNonDateKeyFlagsBitWise.ApplyTopNonDateKeys) != 0)
                flag |= AvailableDataViewDimensionFlags.ApplyTopDimensions;
            // This mask comes from AvailableLightCustomReportNonDateKeyFlags, while the other four
            // tests use the BitWise enum. It is still a plain AND, so it matches whatever bits
            // that member holds after the cast to long.
            if ((nonDateKeyFlag.Value & (long)AvailableLightCustomReportNonDateKeyFlags.SuppressSummary) != 0)
                flag |= AvailableDataViewDimensionFlags.SuppressSummary;
            // Ascending and descending are tested separately. An input with both bits set gets
            // both SortByAscending and SortByDescending, because nothing here picks one over the
            // other.
            if ((nonDateKeyFlag.Value & (long)AvailableLightCustomReportNonDateKeyFlagsBitWise.SortByAscending) != 0)
                flag |= AvailableDataViewDimensionFlags.SortByAscending;
            if ((nonDateKeyFlag.Value & (long)AvailableLightCustomReportNonDateKeyFlagsBitWise.SortByDescending) != 0)
                flag |= AvailableDataViewDimensionFlags.SortByDescending;
            return flag;

        }

        /// <summary>
        /// Maps a Glimpse dimension to a report key with a switch instead of the tables. Each case
        /// returns the same key that the same-named breakdown is paired with in
        /// BuildGlimpseBreakdownToReportNonDateKeyMapping, so a pair changed there should be
        /// changed here as well.
        /// </summary>
        public static AvailableLightCustomReportNonDateKey GlimpseDimensionToReportNonDateKey(AvailableGlimpseDimension dimension)
        {
            switch (dimension)
            {
                case AvailableGlimpseDimension.PageGroup:
                    return AvailableLightCustomReportNonDateKey.PageGroup;
                case AvailableGlimpseDimension.Variation:
                    return AvailableLightCustomReportNonDateKey.Variation;
                case AvailableGlimpseDimension.Ajax:
                    return AvailableLightCustomReportNonDateKey.AjaxUrl;
                case AvailableGlimpseDimension.Continent:
                    return AvailableLightCustomReportNonDateKey.Continent;
                case AvailableGlimpseDimension.Country:
                    return AvailableLightCustomReportNonDateKey.Country;
                case AvailableGlimpseDimension.Region:
                    return AvailableLightCustomReportNonDateKey.Region;
                case AvailableGlimpseDimension.City:
                    return AvailableLightCustomReportNonDateKey.CityExternal;
                case AvailableGlimpseDimension.Bandwidth:
                    return AvailableLightCustomReportNonDateKey.NetworkSpeed;
                case AvailableGlimpseDimension.ISP:
                    return AvailableLightCustomReportNonDateKey.ISPExternal;
                case AvailableGlimpseDimension.Company:
                    return AvailableLightCustomReportNonDateKey.Organization;
                case AvailableGlimpseDimension.ASN:
                    return AvailableLightCustomReportNonDateKey.ASN;
                case AvailableGlimpseDimension.Browser:
                    return AvailableLightCustomReportNonDateKey.Browser;
                case AvailableGlimpseDimension.BrowserAndVersion:
                    return AvailableLightCustomReportNonDateKey.BrowserVersion;
                case AvailableGlimpseDimension.OS:
                    return AvailableLightCustomReportNonDateKey.OS;
                case AvailableGlimpseDimension.OSAndVersion:
                    return AvailableLightCustomReportNonDateKey.OSVersion;
                case AvailableGlimpseDimension.MobileBrand:
                    return AvailableLightCustomReportNonDateKey.MobileBrand;
                case AvailableGlimpseDimension.MobileDevice:
                    return AvailableLightCustomReportNonDateKey.MobileDevice;
                case AvailableGlimpseDimension.ScreenResolution:
                    return AvailableLightCustomReportNonDateKey.ScreenDimensions;
                case AvailableGlimpseDimension.MobileDeviceVersion:
                    return AvailableLightCustomReportNonDateKey.MobileDeviceVersion;
                case AvailableGlimpseDimension.Domain:
                    return AvailableLightCustomReportNonDateKey.Domain;
                case AvailableGlimpseDimension.PageDomain:
                    return AvailableLightCustomReportNonDateKey.HostCollection;
                case AvailableGlimpseDimension.ProviderProduct:
                    return AvailableLightCustomReportNonDateKey.ProductId;
                case AvailableGlimpseDimension.ProviderType:
                    return AvailableLightCustomReportNonDateKey.ProductType;
                case AvailableGlimpseDimension.ComparativeTime:
                    return AvailableLightCustomReportNonDateKey.DateRangeIndex;
                case AvailableGlimpseDimension.Zones:
                    return AvailableLightCustomReportNonDateKey.ContentZone;
                case AvailableGlimpseDimension.TracepointValue:
                    return AvailableLightCustomReportNonDateKey.Tracepoint;
                case AvailableGlimpseDimension.HasRecords:
                    return AvailableLightCustomReportNonDateKey.HasWaterfall;
                case AvailableGlimpseDimension.ErrorMessage:
                    return AvailableLightCustomReportNonDateKey.ScriptMessage;
                case AvailableGlimpseDimension.ErrorSource:
                    return AvailableLightCustomReportNonDateKey.ScriptUrl;
                case AvailableGlimpseDimension.ViewUrl:
                    return AvailableLightCustomReportNonDateKey.ViewUrl;
                case AvailableGlimpseDimension.GlimpseEvent:
                    return AvailableLightCustomReportNonDateKey.GlimpseEvent;
                case AvailableGlimpseDimension.GlimpseEventMessage:
                    return AvailableLightCustomReportNonDateKey.GlimpseEventMessage;
                case AvailableGlimpseDimension.GlimpseEventTimestamp:
                    return AvailableLightCustomReportNonDateKey.GlimpseEventTimestamp;

                case AvailableGlimpseDimension.StatusCode:
                    return AvailableLightCustomReportNonDateKey.ResponseCode;
                case AvailableGlimpseDimension.Site:
                    return AvailableLightCustomReportNonDateKey.Test;

                // These three dimensions fall through to one return and collapse to PageUrl, as
                // the breakdown table does. The resulting key cannot tell them apart.
                case AvailableGlimpseDimension.Page:
                case AvailableGlimpseDimension.Screen:
                case AvailableGlimpseDimension.Request:
                    return AvailableLightCustomReportNonDateKey.PageUrl;

            }

            // Any dimension without a case reaches this line and throws NotImplementedException.
            // The table lookups instead return a nullable, so a caller mapping an arbitrary
            // dimension has to expect the exception.
            throw new NotImplementedException();
        }


        /// <summary>
        /// Fills the chart tables. Most pairs go through Mirror. The rest are written by indexer
        /// into _chartBreakdownToReportNonDateKey alone, so those breakdowns convert forward while
        /// those lines add nothing to the reverse table. ToChartBreakdown supplies the reverse for
        /// them by test type.
        /// </summary>
        private static void BuildChartBreakdownToReportNonDateKeyMapping()
        {
            Mirror(AvailableChartBreakdown.Node, AvailableLightCustomReportNonDateKey.Location, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.ISP, AvailableLightCustomReportNonDateKey.ISP, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.City, AvailableLightCustomReportNonDateKey.City, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Continent, AvailableLightCustomReportNonDateKey.Continent, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Country, AvailableLightCustomReportNonDateKey.Country, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Test, AvailableLightCustomReportNonDateKey.Test, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Host, AvailableLightCustomReportNonDateKey.HostCollection, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Zone, AvailableLightCustomReportNonDateKey.ContentZone, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            // Step pairs with TransactionStep. ToChartBreakdown returns Level for Dns and
            // HopNumber for TraceRoute when given TransactionStep, before it reads the table. Step
            // comes back only for other test types or for a null type.
            Mirror(AvailableChartBreakdown.Step, AvailableLightCustomReportNonDateKey.TransactionStep, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.StepName, AvailableLightCustomReportNonDateKey.TransactionStepName, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Product, AvailableLightCustomReportNonDateKey.Product, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.ErrorType, AvailableLightCustomReportNonDateKey.ErrorType, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.ErrorCode, AvailableLightCustomReportNonDateKey.ErrorCode, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            // Level goes forward only, to ASNExternal, while ASN on the next line is mirrored with
            // ASN. Level is reached in reverse only through ToChartBreakdown: with Dns and
            // TransactionStep it returns Level, not through ASNExternal.
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.Level] = AvailableLightCustomReportNonDateKey.ASNExternal;
            Mirror(AvailableChartBreakdown.ASN, AvailableLightCustomReportNonDateKey.ASN, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.DayOfWeek, AvailableLightCustomReportNonDateKey.DayOfWeek, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.HourOfDay, AvailableLightCustomReportNonDateKey.HourOfDay, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.MinuteOfHour, AvailableLightCustomReportNonDateKey.MinuteOfHour, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.FiveMinutesOfHour, AvailableLightCustomReportNonDateKey.Minute5OfHour, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Facility, AvailableLightCustomReportNonDateKey.Facility, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.LocationMachineName, AvailableLightCustomReportNonDateKey.LocationMachineName, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.TracepointValues, AvailableLightCustomReportNonDateKey.Tracepoint, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.ComparativeTime, AvailableLightCustomReportNonDateKey.DateRangeIndex, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            // HostIP mirrors with Address. For TraceRoute, however, ToChartBreakdown maps Address
            // to HopIP, whose own forward entry is IPv6, so a round trip through both directions
            // can change the key.
            Mirror(AvailableChartBreakdown.HostIP, AvailableLightCustomReportNonDateKey.Address, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);               
            Mirror(AvailableChartBreakdown.DestinationIP, AvailableLightCustomReportNonDateKey.FinalAddress, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.PageUrl, AvailableLightCustomReportNonDateKey.PageUrl, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);

            Mirror(AvailableChartBreakdown.Monitor, AvailableLightCustomReportNonDateKey.Formula, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);

            // StepOrder takes TransactionStepNameWithIndex, which is a different key from the
            // TransactionStepName paired with StepName above. Keep the two apart when editing.
            Mirror(AvailableChartBreakdown.StepOrder, AvailableLightCustomReportNonDateKey.TransactionStepNameWithIndex, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);

            // HopNumber shares ASNExternal with Level in the forward direction. These hop entries
            // go forward only, and their reverse comes from the TraceRoute switch, which reaches
            // HopNumber from TransactionStep, HopHostname from HostCollection and HopIP from
            // Address, not from HostName or IPv6.
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.HopNumber] = AvailableLightCustomReportNonDateKey.ASNExternal;
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.HopHostname] = AvailableLightCustomReportNonDateKey.HostName;
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.HopIP] = AvailableLightCustomReportNonDateKey.IPv6;
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.HopCity] = AvailableLightCustomReportNonDateKey.CityExternal;
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.HopCountry] = AvailableLightCustomReportNonDateKey.CountryExternal;

            // Indexer assignment replaces any existing value, so the forward entries for
            // TracepointValues and DestinationIP end as these keys whatever Mirror stored for
            // them. The reverse table is not touched.
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.TracepointValues] = AvailableLightCustomReportNonDateKey.Tracepoint;

            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.DestinationIP] = AvailableLightCustomReportNonDateKey.FinalAddress;
        }

        /// <summary>
        /// Forward lookup for chart breakdowns. It covers both the mirrored pairs and the
        /// forward-only entries written by indexer, such as Level and the hop breakdowns.
        /// </summary>
        public static AvailableLightCustomReportNonDateKey? ToReportNonDateKey(AvailableChartBreakdown field)
        {
            return RetrieveValue<AvailableLightCustomReportNonDateKey, AvailableChartBreakdown>(_chartBreakdownToReportNonDateKey, field);
        }

        /// <summary>
        /// Reverse conversion that lets the display test type override the table for a few keys.
        /// Every other case, including a null test type, falls through to the table read at the
        /// end.
        /// </summary>
        public static AvailableChartBreakdown ToChartBreakdown(AvailableDisplayTestType? testType, AvailableLightCustomReportNonDateKey field)
        {
            // The comparison with a nullable test type is false for null, so a null type never
            // takes either override branch. A Dns type with any key other than TransactionStep
            // also goes on to the table.
            if (AvailableDisplayTestType.Dns == testType && field == AvailableLightCustomReportNonDateKey.TransactionStep)
                    return AvailableChartBreakdown.Level;
            else if (AvailableDisplayTestType.TraceRoute == testType)
            {
                // The switch has no default, so a key not listed here falls out of it to the table
                // lookup. For example, TraceRoute with Country reaches the table and gets whatever
                // is paired with Country.
                switch (field)
                {
                    case AvailableLightCustomReportNonDateKey.Address:
                        return AvailableChartBreakdown.HopIP;
                    case AvailableLightCustomReportNonDateKey.TransactionStep:
                        return AvailableChartBreakdown.HopNumber;
                    case AvailableLightCustomReportNonDateKey.HostCollection:
                        return AvailableChartBreakdown.HopHostname;
                    case AvailableLightCustomReportNonDateKey.CityExternal:
                        return AvailableChartBreakdown.HopCity;
                    case AvailableLightCustomReportNonDateKey.CountryExternal:
                        return AvailableChartBreakdown.HopCountry;
                    // FinalAddress gives DestinationIP, the same breakdown Mirror was given with
                    // FinalAddress, so this case agrees with the table pair.
                    case AvailableLightCustomReportNonDateKey.FinalAddress:
                        return AvailableChartBreakdown.DestinationIP;
                }
            }

            // Unlike the other lookups here, this one passes AvailableChartBreakdown.None as a
            // third argument and returns a non-nullable breakdown. Callers get a plain value
            // rather than a nullable.
            return RetrieveValue<AvailableChartBreakdown, AvailableLightCustomReportNonDateKey>(_reportNonDateKeyTochartBreakdown, field, AvailableChartBreakdown.None);
        }

    }
}
