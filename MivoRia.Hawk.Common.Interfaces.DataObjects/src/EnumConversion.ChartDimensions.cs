/*
 * Translates between the enum vocabularies used for reports and charts: report breakdowns, light
 * custom-report non-date keys, chart dimensions, chart breakdowns, and glimpse breakdowns and
 * dimensions. Static dictionaries shared across the partial class are filled by the private Build
 * methods and read by the public To... methods through RetrieveValue. Conversions that start from
 * a non-date key first apply test-type rules. These rules cover Dns and TraceRoute, plus the
 * recent-errors flag and a null test type for report breakdowns. Only when none of them match does
 * the conversion fall back to a dictionary lookup. Lookups depend on the Build methods having run
 * first, since those are the only code here that fill the dictionaries.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public static partial class EnumConversion
    {
        /// <summary>
        /// Picks a report breakdown for a key, letting context override the plain dictionary
        /// mapping. The checks run in a fixed precedence: the recent-errors flag, then Dns, then
        /// TraceRoute, then a null test type, then the dictionary.
        /// </summary>
        public static AvailableReportBreakdown ToAvailableReportBreakdown(AvailableDisplayTestType? testType,
            AvailableLightCustomReportNonDateKey key, bool isRecentErrors)
        {
            // Checked before the test type, so with isRecentErrors true a Dns or TraceRoute
            // TransactionStep still yields StepHopLevel, not Level or HopNumber. Keys other than
            // the two tested here fall through to the checks below.
            if (isRecentErrors)
            {
                if (AvailableLightCustomReportNonDateKey.TransactionStep == key) return AvailableReportBreakdown.StepHopLevel;

                // Under recent errors, HostCollection becomes Domain rather than the TraceRoute
                // HopHostname it would otherwise give.
                if (AvailableLightCustomReportNonDateKey.HostCollection == key) return AvailableReportBreakdown.Domain;
            }

            // Dns reinterprets only TransactionStep, as Level; any other key under Dns reaches the
            // dictionary lookup.
            if (testType == AvailableDisplayTestType.Dns && AvailableLightCustomReportNonDateKey.TransactionStep == key)
                return AvailableReportBreakdown.Level;

            // The switch has no default, so a TraceRoute key not listed, such as Address, drops
            // through. The null-testType check cannot match it, so it ends at the dictionary
            // lookup.
            if (testType == AvailableDisplayTestType.TraceRoute)
                switch (key)
                {
                    case AvailableLightCustomReportNonDateKey.TransactionStep:
                        return AvailableReportBreakdown.HopNumber;
                    case AvailableLightCustomReportNonDateKey.HostCollection:
                        return AvailableReportBreakdown.HopHostname;
                    case AvailableLightCustomReportNonDateKey.CityExternal:
                        return AvailableReportBreakdown.HopCity;
                    case AvailableLightCustomReportNonDateKey.CountryExternal:
                        return AvailableReportBreakdown.HopCountry;
                }

            // With no test type, TransactionStep maps to StepHopLevel, the same value the
            // recent-errors branch gives.
            if (null == testType && AvailableLightCustomReportNonDateKey.TransactionStep == key)
                return AvailableReportBreakdown.StepHopLevel;

            // Keys not matched by any rule above go to RetrieveValue with None passed as the
            // fallback argument.
            return RetrieveValue(_reportNonDateKeyToBreakdown, key, AvailableReportBreakdown.None);
        }

        /// <summary>
        /// Reverse of the dictionary step only; none of the test-type rules have a counterpart
        /// here. The two-argument RetrieveValue overload gives a nullable result.
        /// </summary>
        public static AvailableLightCustomReportNonDateKey? ToReportNonDateKey(AvailableReportBreakdown field)
        {
            return RetrieveValue(_reportBreakdownToNonDateKey, field);
        }

        /// <summary>
        /// Fills the pair of dictionaries linking chart dimensions and non-date keys. Each Mirror
        /// call gets one dimension/key pair plus both dictionaries: the one ToChartDimension reads
        /// and the one ToReportNonDateKey reads.
        /// </summary>
        private static void BuildChartDimensionToNonDateKeyMapping()
        {
            Mirror(AvailableChartDimension.Test, AvailableLightCustomReportNonDateKey.Test,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            // Node pairs with Location, one of several pairs whose names differ. Step pairs with
            // TransactionStep, which the Dns and TraceRoute rules in ToChartDimension reinterpret.
            Mirror(AvailableChartDimension.Node, AvailableLightCustomReportNonDateKey.Location, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.ISP, AvailableLightCustomReportNonDateKey.ISP, _reportNonDateKeyTochartDimension,
                _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.City, AvailableLightCustomReportNonDateKey.City, _reportNonDateKeyTochartDimension,
                _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Step, AvailableLightCustomReportNonDateKey.TransactionStep,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.StepName, AvailableLightCustomReportNonDateKey.TransactionStepName,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            // Time pairs with the Date key; Time is also the fallback value used in
            // ToChartDimension.
            Mirror(AvailableChartDimension.Time, AvailableLightCustomReportNonDateKey.Date, _reportNonDateKeyTochartDimension,
                _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Host, AvailableLightCustomReportNonDateKey.HostCollection,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Request, AvailableLightCustomReportNonDateKey.PageUrl,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Zone, AvailableLightCustomReportNonDateKey.ContentZone,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Country, AvailableLightCustomReportNonDateKey.Country,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Continent, AvailableLightCustomReportNonDateKey.Continent,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.ErrorType, AvailableLightCustomReportNonDateKey.ErrorType,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.ErrorCode, AvailableLightCustomReportNonDateKey.ErrorCode,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Facility, AvailableLightCustomReportNonDateKey.Facility,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.LocationMachineName, AvailableLightCustomReportNonDateKey.LocationMachineName,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.DestinationIP, AvailableLightCustomReportNonDateKey.FinalAddress,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.GlimpseEventTimestamp,
                AvailableLightCustomReportNonDateKey.GlimpseEventTimestamp, _reportNonDateKeyTochartDimension,
                _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.ASN, AvailableLightCustomReportNonDateKey.ASN,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.StepOrder, AvailableLightCustomReportNonDateKey.TransactionStepNameWithIndex,
                _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);

            // These six assignments go into the dimension-to-key dictionary only. Several
            // dimensions share a key (Level and HopNumber both give TransactionStep), so a reverse
            // entry could not be unique. Going back from TransactionStep to Level or HopNumber is
            // done by the test-type checks in ToChartDimension instead. Example: HopNumber gives
            // TransactionStep here, and ToChartDimension(TraceRoute, TransactionStep) returns
            // HopNumber.
            _chartDimensionToNonDateKey[AvailableChartDimension.Level] = AvailableLightCustomReportNonDateKey.TransactionStep;
            _chartDimensionToNonDateKey[AvailableChartDimension.HopNumber] = AvailableLightCustomReportNonDateKey.TransactionStep;
            _chartDimensionToNonDateKey[AvailableChartDimension.HopHostname] = AvailableLightCustomReportNonDateKey.HostCollection;
            // Address is not passed to Mirror above; it gets back to HopIP only through the
            // TraceRoute switch in ToChartDimension.
            _chartDimensionToNonDateKey[AvailableChartDimension.HopIP] = AvailableLightCustomReportNonDateKey.Address;
            _chartDimensionToNonDateKey[AvailableChartDimension.HopCity] = AvailableLightCustomReportNonDateKey.CityExternal;
            _chartDimensionToNonDateKey[AvailableChartDimension.HopCountry] = AvailableLightCustomReportNonDateKey.CountryExternal;
        }

        /// <summary>
        /// Dimensions not found in the dictionary are passed to RetrieveValue with DateAndGrouping
        /// as the fallback argument.
        /// </summary>
        public static AvailableLightCustomReportNonDateKey ToReportNonDateKey(AvailableChartDimension field)
        {
            return RetrieveValue(_chartDimensionToNonDateKey, field, AvailableLightCustomReportNonDateKey.DateAndGrouping);
        }

        /// <summary>
        /// Follows the same pattern as ToAvailableReportBreakdown but for chart dimensions, without
        /// the recent-errors flag and without a null-test-type rule. A null test type therefore
        /// goes straight to the dictionary lookup.
        /// </summary>
        public static AvailableChartDimension ToChartDimension(AvailableDisplayTestType? testType,
            AvailableLightCustomReportNonDateKey field)
        {
            if (testType == AvailableDisplayTestType.Dns && field == AvailableLightCustomReportNonDateKey.TransactionStep)
                return AvailableChartDimension.Level;

            // Unlike the breakdown conversion, this switch also covers Address and FinalAddress.
            // FinalAddress gives DestinationIP, matching the DestinationIP/FinalAddress pair
            // passed to Mirror above. As with the other switch there is no default, so unlisted
            // TraceRoute keys reach the dictionary.
            if (testType == AvailableDisplayTestType.TraceRoute)
                switch (field)
                {
                    case AvailableLightCustomReportNonDateKey.Address:
                        return AvailableChartDimension.HopIP;
                    case AvailableLightCustomReportNonDateKey.TransactionStep:
                        return AvailableChartDimension.HopNumber;
                    case AvailableLightCustomReportNonDateKey.HostCollection:
                        return AvailableChartDimension.HopHostname;
                    case AvailableLightCustomReportNonDateKey.CityExternal:
                        return AvailableChartDimension.HopCity;
                    case AvailableLightCustomReportNonDateKey.CountryExternal:
                        return AvailableChartDimension.HopCountry;
                    case AvailableLightCustomReportNonDateKey.FinalAddress:
                        return AvailableChartDimension.DestinationIP;
                }

            // Keys matched by no rule are passed to RetrieveValue with Time as the fallback
            // argument.
            return RetrieveValue(_reportNonDateKeyTochartDimension, field, AvailableChartDimension.Time);
        }

        /// <summary>
        /// One-way table from chart breakdown to chart dimension; every entry links two members of
        /// the same name, and no reverse table is built here.
        /// </summary>
        private static void BuildChartBreakdownToDimensionMapping()
        {
            _chartBreakdownToDimension[AvailableChartBreakdown.Test] = AvailableChartDimension.Test;
            _chartBreakdownToDimension[AvailableChartBreakdown.Node] = AvailableChartDimension.Node;
            _chartBreakdownToDimension[AvailableChartBreakdown.ISP] = AvailableChartDimension.ISP;
            _chartBreakdownToDimension[AvailableChartBreakdown.City] = AvailableChartDimension.City;
            _chartBreakdownToDimension[AvailableChartBreakdown.Continent] = AvailableChartDimension.Continent;
            _chartBreakdownToDimension[AvailableChartBreakdown.Country] = AvailableChartDimension.Country;
            _chartBreakdownToDimension[AvailableChartBreakdown.Step] = AvailableChartDimension.Step;
            _chartBreakdownToDimension[AvailableChartBreakdown.StepName] = AvailableChartDimension.StepName;
            _chartBreakdownToDimension[AvailableChartBreakdown.StepOrder] = AvailableChartDimension.StepOrder;
            _chartBreakdownToDimension[AvailableChartBreakdown.Level] = AvailableChartDimension.Level;
            _chartBreakdownToDimension[AvailableChartBreakdown.Host] = AvailableChartDimension.Host;
            _chartBreakdownToDimension[AvailableChartBreakdown.Request] = AvailableChartDimension.Request;
            _chartBreakdownToDimension[AvailableChartBreakdown.Zone] = AvailableChartDimension.Zone;
            _chartBreakdownToDimension[AvailableChartBreakdown.HostIP] = AvailableChartDimension.HostIP;
            _chartBreakdownToDimension[AvailableChartBreakdown.TracepointValues] = AvailableChartDimension.TracepointValues;
            _chartBreakdownToDimension[AvailableChartBreakdown.ASN] = AvailableChartDimension.ASN;
            _chartBreakdownToDimension[AvailableChartBreakdown.HopNumber] = AvailableChartDimension.HopNumber;
            _chartBreakdownToDimension[AvailableChartBreakdown.HopIP] = AvailableChartDimension.HopIP;
            _chartBreakdownToDimension[AvailableChartBreakdown.HopHostname] = AvailableChartDimension.HopHostname;
            _chartBreakdownToDimension[AvailableChartBreakdown.HopCity] = AvailableChartDimension.HopCity;
            _chartBreakdownToDimension[AvailableChartBreakdown.HopCountry] = AvailableChartDimension.HopCountry;
            _chartBreakdownToDimension[AvailableChartBreakdown.ErrorType] = AvailableChartDimension.ErrorType;
            _chartBreakdownToDimension[AvailableChartBreakdown.ErrorCode] = AvailableChartDimension.ErrorCode;
            // The time-based breakdowns (ComparativeTime, DayOfWeek, HourOfDay, MinuteOfHour,
            // FiveMinutesOfHour) map to dimensions that BuildChartDimensionToNonDateKeyMapping
            // does not pair with any non-date key.
            _chartBreakdownToDimension[AvailableChartBreakdown.ComparativeTime] = AvailableChartDimension.ComparativeTime;
            _chartBreakdownToDimension[AvailableChartBreakdown.DayOfWeek] = AvailableChartDimension.DayOfWeek;
            _chartBreakdownToDimension[AvailableChartBreakdown.HourOfDay] = AvailableChartDimension.HourOfDay;
            _chartBreakdownToDimension[AvailableChartBreakdown.MinuteOfHour] = AvailableChartDimension.MinuteOfHour;
            _chartBreakdownToDimension[AvailableChartBreakdown.FiveMinutesOfHour] = AvailableChartDimension.FiveMinutesOfHour;
            _chartBreakdownToDimension[AvailableChartBreakdown.Facility] = AvailableChartDimension.Facility;
            _chartBreakdownToDimension[AvailableChartBreakdown.LocationMachineName] = AvailableChartDimension.LocationMachineName;
            _chartBreakdownToDimension[AvailableChartBreakdown.DestinationIP] = AvailableChartDimension.DestinationIP;
            _chartBreakdownToDimension[AvailableChartBreakdown.PageUrl] = AvailableChartDimension.PageUrl;
            _chartBreakdownToDimension[AvailableChartBreakdown.Monitor] = AvailableChartDimension.Monitor;
        }

        /// <summary>
        /// Nullable result from the two-argument RetrieveValue overload. Breakdowns not added by
        /// BuildChartBreakdownToDimensionMapping, such as anything not listed there, have no entry
        /// from that method.
        /// </summary>
        public static AvailableChartDimension? ToChartDimension(AvailableChartBreakdown breakdown)
        {
            return RetrieveValue(_chartBreakdownToDimension, breakdown);
        }

        /// <summary>
        /// Same pattern for glimpse breakdowns: each entry links two members of the same name, in
        /// one direction only.
        /// </summary>
        private static void BuildGlimpseBreakdownToDimensionMapping()
        {
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.PageGroup] = AvailableGlimpseDimension.PageGroup;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Variation] = AvailableGlimpseDimension.Variation;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Page] = AvailableGlimpseDimension.Page;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Ajax] = AvailableGlimpseDimension.Ajax;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Screen] = AvailableGlimpseDimension.Screen;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Request] = AvailableGlimpseDimension.Request;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Continent] = AvailableGlimpseDimension.Continent;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Country] = AvailableGlimpseDimension.Country;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Region] = AvailableGlimpseDimension.Region;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.City] = AvailableGlimpseDimension.City;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Bandwidth] = AvailableGlimpseDimension.Bandwidth;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ISP] = AvailableGlimpseDimension.ISP;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Company] = AvailableGlimpseDimension.Company;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ASN] = AvailableGlimpseDimension.ASN;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Browser] = AvailableGlimpseDimension.Browser;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.BrowserAndVersion] =
                AvailableGlimpseDimension.BrowserAndVersion;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.OS] = AvailableGlimpseDimension.OS;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.OSAndVersion] = AvailableGlimpseDimension.OSAndVersion;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.MobileBrand] = AvailableGlimpseDimension.MobileBrand;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.MobileDevice] = AvailableGlimpseDimension.MobileDevice;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ScreenResolution] =
                AvailableGlimpseDimension.ScreenResolution;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.MobileDeviceVersion] =
                AvailableGlimpseDimension.MobileDeviceVersion;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.PageDomain] = AvailableGlimpseDimension.PageDomain;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Domain] = AvailableGlimpseDimension.Domain;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ComparativeTime] =
                AvailableGlimpseDimension.ComparativeTime;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Provider] = AvailableGlimpseDimension.Provider;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ProviderProduct] =
                AvailableGlimpseDimension.ProviderProduct;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ProviderType] = AvailableGlimpseDimension.ProviderType;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Zones] = AvailableGlimpseDimension.Zones;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.HasRecords] = AvailableGlimpseDimension.HasRecords;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ErrorMessage] = AvailableGlimpseDimension.ErrorMessage;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ErrorSource] = AvailableGlimpseDimension.ErrorSource;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ViewUrl] = AvailableGlimpseDimension.ViewUrl;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.NetworkErrors] =
                AvailableGlimpseDimension.NetworkErrors;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.StatusCode] =
                AvailableGlimpseDimension.StatusCode;
        }

        /// <summary>
        /// Shares its name with the chart-breakdown overload; the compiler picks between them by
        /// the argument's enum type, so a glimpse breakdown always goes to the glimpse dictionary
        /// and yields a nullable glimpse dimension.
        /// </summary>
        public static AvailableGlimpseDimension? ToChartDimension(AvailableGlimpseBreakdown breakdown)
        {
            return RetrieveValue(_glimpseBreakdownToDimension, breakdown);
        }
    }
}
