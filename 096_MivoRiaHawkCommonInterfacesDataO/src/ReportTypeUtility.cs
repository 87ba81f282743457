/*
 * Sorts AvailablePartitionTestReportType values into overlapping families using fixed membership
 * lists. It also maps each of nine raw Glimpse report types to its sampled twin and back, and
 * decides whether a date aggregation should be localized. Every method is a static check or
 * mapping with no shared state, so calls need no order. Some checks are built from others:
 * IsGlimpseWebAnyReportType joins the raw-web and pre-aggregated-web checks, and
 * IsGlimpseRawAnyReportTypeExcludingRequest narrows IsGlimpseRawAnyReportType. The other lists are
 * written out by hand, so a new enum value must be added to every list of each family it joins,
 * including the broad IsGlimpseReportType list.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public static class ReportTypeUtility
    {
        /// <summary>
        /// Returns true for 29 values. These are exactly the union of the five accepted by
        /// IsGlimpsePreAggregatedReportType and the 24 accepted by IsGlimpseRawAnyReportType. The
        /// union is written out rather than computed from those two methods, so all three lists
        /// must be changed together. Any other value, including an undefined number cast to the
        /// enum, leaves match false.
        /// </summary>
        public static bool IsGlimpseReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            switch(reportType)
            {
                case AvailablePartitionTestReportType.Glimpse:
                case AvailablePartitionTestReportType.GlimpseRaw:
                case AvailablePartitionTestReportType.GlimpseMobileRequest:
                case AvailablePartitionTestReportType.GlimpseMobileRequestRaw:
                case AvailablePartitionTestReportType.GlimpseMobileScreen:
                case AvailablePartitionTestReportType.GlimpseMobileScreenRaw:
                case AvailablePartitionTestReportType.GlimpseRawSampled:
                case AvailablePartitionTestReportType.GlimpseMobileRequestRawSampled:
                case AvailablePartitionTestReportType.GlimpseMobileScreenRawSampled:
                case AvailablePartitionTestReportType.GlimpseDataView:
                case AvailablePartitionTestReportType.GlimpseFlex:
                case AvailablePartitionTestReportType.GlimpseFlexRaw:
                case AvailablePartitionTestReportType.GlimpseFlexRawSampled:
                case AvailablePartitionTestReportType.GlimpseErrors:
                case AvailablePartitionTestReportType.GlimpseErrorsSampled:
                case AvailablePartitionTestReportType.GlimpseProviderProductRaw:
                case AvailablePartitionTestReportType.GlimpseProviderProductRawSampled:
                case AvailablePartitionTestReportType.GlimpseWebZoneRaw:
                case AvailablePartitionTestReportType.GlimpseWebZoneRawSampled:
                case AvailablePartitionTestReportType.GlimpseAjaxRaw:
                case AvailablePartitionTestReportType.GlimpseAjaxRawSampled:
                case AvailablePartitionTestReportType.RequestGlimpse:
                case AvailablePartitionTestReportType.GlimpseFlexEndpointMachine:
                case AvailablePartitionTestReportType.GlimpseFlexEndpointProcess:
                case AvailablePartitionTestReportType.GlimpseRawTransactionStep:
                case AvailablePartitionTestReportType.GlimpseRawTransactionStepSampled:
                case AvailablePartitionTestReportType.MobileRumScreen:
                case AvailablePartitionTestReportType.MobileRumRequest:
                case AvailablePartitionTestReportType.MobileRumError:
                    match = true;
                    break;
            }

            return match;
        }

        /// <summary>
        /// Accepts five values. GlimpseFlex counts as pre-aggregated here, but it is in neither the
        /// mobile pair of IsGlimpsePreAggregatedMobileReportType nor the web pair of
        /// IsGlimpsePreAggregatedWebReportType. So those two checks together cover only four of
        /// these five.
        /// </summary>
        public static bool IsGlimpsePreAggregatedReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            switch (reportType)
            {
                case AvailablePartitionTestReportType.Glimpse:
                case AvailablePartitionTestReportType.GlimpseMobileRequest:
                case AvailablePartitionTestReportType.GlimpseMobileScreen:
                case AvailablePartitionTestReportType.GlimpseDataView:
                case AvailablePartitionTestReportType.GlimpseFlex:
                    match = true;
                    break;
            }

            return match;
        }

        /// <summary>
        /// The mobile part of the pre-aggregated set. The raw mobile forms, such as
        /// GlimpseMobileRequestRaw, return false here and are accepted by
        /// IsGlimpseRawMobileAnyReportType instead.
        /// </summary>
        public static bool IsGlimpsePreAggregatedMobileReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.GlimpseMobileRequest ||
                reportType == AvailablePartitionTestReportType.GlimpseMobileScreen)
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// The web part of the pre-aggregated set, also used by IsGlimpseWebAnyReportType. For
        /// example, GlimpseDataView returns true while GlimpseFlex returns false.
        /// </summary>
        public static bool IsGlimpsePreAggregatedWebReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.Glimpse ||
                reportType == AvailablePartitionTestReportType.GlimpseDataView)
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// Accepts 24 values: every raw and sampled Glimpse type, plus RequestGlimpse, the two flex
        /// endpoint types and the three MobileRum types. These split into the 12 of
        /// IsGlimpseRawNonSampledReportType, the 9 of IsGlimpseRawSampledReportType, and the three
        /// MobileRum values, which are in neither of those sets.
        /// </summary>
        public static bool IsGlimpseRawAnyReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            switch (reportType)
            {
                case AvailablePartitionTestReportType.GlimpseRaw:
                case AvailablePartitionTestReportType.GlimpseMobileRequestRaw:
                case AvailablePartitionTestReportType.GlimpseMobileScreenRaw:
                case AvailablePartitionTestReportType.GlimpseRawSampled:
                case AvailablePartitionTestReportType.GlimpseMobileRequestRawSampled:
                case AvailablePartitionTestReportType.GlimpseMobileScreenRawSampled:
                case AvailablePartitionTestReportType.GlimpseFlexRaw:
                case AvailablePartitionTestReportType.GlimpseFlexRawSampled:
                case AvailablePartitionTestReportType.GlimpseErrors:
                case AvailablePartitionTestReportType.GlimpseErrorsSampled:
                case AvailablePartitionTestReportType.GlimpseProviderProductRaw:
                case AvailablePartitionTestReportType.GlimpseProviderProductRawSampled:
                case AvailablePartitionTestReportType.GlimpseWebZoneRaw:
                case AvailablePartitionTestReportType.GlimpseWebZoneRawSampled:
                case AvailablePartitionTestReportType.GlimpseAjaxRaw:
                case AvailablePartitionTestReportType.GlimpseAjaxRawSampled:
                case AvailablePartitionTestReportType.RequestGlimpse:
                case AvailablePartitionTestReportType.GlimpseFlexEndpointMachine:
                case AvailablePartitionTestReportType.GlimpseFlexEndpointProcess:
                case AvailablePartitionTestReportType.GlimpseRawTransactionStep:
                case AvailablePartitionTestReportType.GlimpseRawTransactionStepSampled:
                // The three MobileRum values are the whole difference between this list and the
                // raw web (13), raw flex (4) and raw mobile (4) lists combined: 13 + 4 + 4 + 3 =
                // 24.
                case AvailablePartitionTestReportType.MobileRumScreen:
                case AvailablePartitionTestReportType.MobileRumRequest:
                case AvailablePartitionTestReportType.MobileRumError:
                    match = true;
                    break;
            }

            return match;
        }

        /// <summary>
        /// The narrowest web check: only plain GlimpseRaw and its sampled twin.
        /// IsGlimpseRawWebAnyReportType also takes the errors, product, zone, ajax, request and
        /// transaction-step types.
        /// </summary>
        public static bool IsGlimpseRawWebOnlyReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.GlimpseRaw ||
                reportType == AvailablePartitionTestReportType.GlimpseRawSampled)
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// Accepts 13 raw web values: six sampled and non-sampled pairs plus RequestGlimpse.
        /// RequestGlimpse has no sampled twin, so GetSampledFromRaw returns it unchanged.
        /// </summary>
        public static bool IsGlimpseRawWebAnyReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            switch (reportType)
            {
                case AvailablePartitionTestReportType.GlimpseRaw:
                case AvailablePartitionTestReportType.GlimpseRawSampled:
                case AvailablePartitionTestReportType.GlimpseErrors:
                case AvailablePartitionTestReportType.GlimpseErrorsSampled:
                case AvailablePartitionTestReportType.GlimpseProviderProductRaw:
                case AvailablePartitionTestReportType.GlimpseProviderProductRawSampled:
                case AvailablePartitionTestReportType.GlimpseWebZoneRaw:
                case AvailablePartitionTestReportType.GlimpseWebZoneRawSampled:
                case AvailablePartitionTestReportType.GlimpseAjaxRaw:
                case AvailablePartitionTestReportType.GlimpseAjaxRawSampled:
                case AvailablePartitionTestReportType.RequestGlimpse:
                case AvailablePartitionTestReportType.GlimpseRawTransactionStep:
                case AvailablePartitionTestReportType.GlimpseRawTransactionStepSampled:
                    match = true;
                    break;
            }

            return match;
        }

        /// <summary>
        /// Gives the 23 values of IsGlimpseRawAnyReportType other than RequestGlimpse. The
        /// inequality is checked first and short-circuits, so RequestGlimpse returns false without
        /// running the switch.
        /// </summary>
        public static bool IsGlimpseRawAnyReportTypeExcludingRequest(AvailablePartitionTestReportType reportType)
        {
            return reportType != AvailablePartitionTestReportType.RequestGlimpse && IsGlimpseRawAnyReportType(reportType);
        }

        /// <summary>
        /// Accepts 15 values: the 13 raw web types plus the pre-aggregated Glimpse and
        /// GlimpseDataView. Flex and mobile types, raw or pre-aggregated, return false.
        /// </summary>
        public static bool IsGlimpseWebAnyReportType(AvailablePartitionTestReportType reportType)
        {
            return IsGlimpseRawWebAnyReportType(reportType) ||
                IsGlimpsePreAggregatedWebReportType(reportType);
        }

        /// <summary>
        /// Accepts four values: the flex raw pair and the two endpoint types. The pre-aggregated
        /// GlimpseFlex is not included, and the endpoint types have no sampled twin in
        /// GetSampledFromRaw.
        /// </summary>
        public static bool IsGlimpseRawFlexAnyReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.GlimpseFlexRaw ||
                reportType == AvailablePartitionTestReportType.GlimpseFlexRawSampled ||
                reportType == AvailablePartitionTestReportType.GlimpseFlexEndpointMachine ||
                reportType == AvailablePartitionTestReportType.GlimpseFlexEndpointProcess)
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// Accepts the raw request and screen mobile types, each with its sampled twin, so it
        /// equals the union of the two checks that follow. MobileRumScreen, MobileRumRequest and
        /// MobileRumError return false here, although IsGlimpseRawAnyReportType accepts them.
        /// </summary>
        public static bool IsGlimpseRawMobileAnyReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            switch (reportType)
            {
                case AvailablePartitionTestReportType.GlimpseMobileRequestRaw:
                case AvailablePartitionTestReportType.GlimpseMobileScreenRaw:
                case AvailablePartitionTestReportType.GlimpseMobileRequestRawSampled:
                case AvailablePartitionTestReportType.GlimpseMobileScreenRawSampled:
                    match = true;
                    break;
            }

            return match;
        }

        /// <summary>
        /// The request half of IsGlimpseRawMobileAnyReportType, sampled or not.
        /// </summary>
        public static bool IsGlimpseRawMobileRequestAnyReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.GlimpseMobileRequestRaw ||
                reportType == AvailablePartitionTestReportType.GlimpseMobileRequestRawSampled)
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// The screen half of IsGlimpseRawMobileAnyReportType, sampled or not.
        /// </summary>
        public static bool IsGlimpseRawMobileScreenAnyReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.GlimpseMobileScreenRaw ||
                reportType == AvailablePartitionTestReportType.GlimpseMobileScreenRawSampled)
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// Accepts twelve values: the nine raw types that GetSampledFromRaw maps to a sampled twin,
        /// plus RequestGlimpse and the two flex endpoint types, which it returns unchanged.
        /// </summary>
        public static bool IsGlimpseRawNonSampledReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            switch (reportType)
            {
                case AvailablePartitionTestReportType.GlimpseRaw:
                case AvailablePartitionTestReportType.GlimpseMobileRequestRaw:
                case AvailablePartitionTestReportType.GlimpseMobileScreenRaw:
                case AvailablePartitionTestReportType.GlimpseFlexRaw:
                case AvailablePartitionTestReportType.GlimpseErrors:
                case AvailablePartitionTestReportType.GlimpseProviderProductRaw:
                case AvailablePartitionTestReportType.GlimpseWebZoneRaw:
                case AvailablePartitionTestReportType.GlimpseAjaxRaw:
                case AvailablePartitionTestReportType.RequestGlimpse:
                case AvailablePartitionTestReportType.GlimpseFlexEndpointMachine:
                case AvailablePartitionTestReportType.GlimpseFlexEndpointProcess:
                case AvailablePartitionTestReportType.GlimpseRawTransactionStep:
                    match = true;
                    break;
            }

            return match;
        }

        /// <summary>
        /// True for GlimpseErrors and its sampled twin. Both also count as raw web types and map to
        /// each other in the sample conversions.
        /// </summary>
        public static bool IsGlimpseErrorsReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.GlimpseErrors ||
                reportType == AvailablePartitionTestReportType.GlimpseErrorsSampled)
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// Accepts the ajax raw pair, sampled or not. Both values are in the raw web set.
        /// </summary>
        public static bool IsGlimpseRawAjaxReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.GlimpseAjaxRaw ||
                reportType == AvailablePartitionTestReportType.GlimpseAjaxRawSampled)
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// Accepts the transaction-step raw pair. Both values are in the raw web set and map to
        /// each other in GetRawFromSampled and GetSampledFromRaw.
        /// </summary>
        public static bool IsGlimpseRawWebTransactionReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.GlimpseRawTransactionStep ||
                reportType == AvailablePartitionTestReportType.GlimpseRawTransactionStepSampled)
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// Accepts nine values, the same nine that GetRawFromSampled maps to a non-sampled type.
        /// For any value accepted here, GetRawFromSampled returns a different value; for any other
        /// value it returns the input.
        /// </summary>
        public static bool IsGlimpseRawSampledReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            switch (reportType)
            {
                case AvailablePartitionTestReportType.GlimpseRawSampled:
                case AvailablePartitionTestReportType.GlimpseMobileRequestRawSampled:
                case AvailablePartitionTestReportType.GlimpseMobileScreenRawSampled:
                case AvailablePartitionTestReportType.GlimpseFlexRawSampled:
                case AvailablePartitionTestReportType.GlimpseErrorsSampled:
                case AvailablePartitionTestReportType.GlimpseProviderProductRawSampled:
                case AvailablePartitionTestReportType.GlimpseWebZoneRawSampled:
                case AvailablePartitionTestReportType.GlimpseAjaxRawSampled:
                case AvailablePartitionTestReportType.GlimpseRawTransactionStepSampled:
                    match = true;
                    break;
            }

            return match;
        }

        /// <summary>
        /// Accepts the same two provider-product values as IsGlimpseRawWebProductReportType, so the
        /// two methods give the same answer for every input.
        /// </summary>
        public static bool IsGlimpseWebProductReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.GlimpseProviderProductRaw ||
                reportType == AvailablePartitionTestReportType.GlimpseProviderProductRawSampled)
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// Accepts the provider-product raw pair, sampled or not. Both values are also in the raw
        /// web set.
        /// </summary>
        public static bool IsGlimpseRawWebProductReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.GlimpseProviderProductRaw ||
                reportType == AvailablePartitionTestReportType.GlimpseProviderProductRawSampled)
            {
                match = true;
            }

            return match;
        }
        
        /// <summary>
        /// Accepts the web-zone raw pair, sampled or not. Both values are in the raw web set and
        /// map to each other in the sample conversions.
        /// </summary>
        public static bool IsGlimpseRawWebZoneReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.GlimpseWebZoneRaw ||
                reportType == AvailablePartitionTestReportType.GlimpseWebZoneRawSampled)
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// Tests if the partition report is Synthetic.
        /// </summary>
        /// <returns>
        /// True if the Report Type is partition synthetic props, otherwise false.
        /// </returns>
        public static bool IsSyntheticReportType(AvailablePartitionTestReportType reportType, bool includeRequestReportType = false)
        {
            // Six values always match, and Request matches only when includeRequestReportType is
            // true. RequestGlimpse never matches here, even though IsRequestReportType accepts it;
            // it is counted by IsGlimpseReportType instead.
            bool match = false;
            
            switch (reportType)
            {
                case AvailablePartitionTestReportType.Test:
                case AvailablePartitionTestReportType.HostCollection:
                case AvailablePartitionTestReportType.ContentZone:
                    match = true;
                    break;
                case AvailablePartitionTestReportType.Request:
                    // With the default false, IsSyntheticReportType(Request) returns false, and
                    // IsSyntheticReportType(Request, true) returns true. When the flag is false,
                    // the break leaves match false.
                    if(includeRequestReportType)
                    {
                        match = true;
                    }
                    break;
                case AvailablePartitionTestReportType.RecentErrors:
                case AvailablePartitionTestReportType.LighthouseScores:
                case AvailablePartitionTestReportType.LighthouseFailedAudits:
                    match = true;
                    break;
            }

            return match;
        }

        /// <summary>
        /// Covers both plain Request and RequestGlimpse, so it crosses two families. Request is
        /// synthetic only when the caller opts in, while RequestGlimpse is a raw web Glimpse type.
        /// </summary>
        public static bool IsRequestReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.Request ||
                reportType == AvailablePartitionTestReportType.RequestGlimpse)
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// True for Alerts and AlertItems only. Neither value appears in any Glimpse or synthetic
        /// list.
        /// </summary>
        public static bool IsAlertsReportType(AvailablePartitionTestReportType reportType)
        {
            bool match = false;
            if (reportType == AvailablePartitionTestReportType.Alerts ||
                reportType == AvailablePartitionTestReportType.AlertItems)
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// Maps each of the nine sampled types to its raw twin; for example, GlimpseAjaxRawSampled
        /// becomes GlimpseAjaxRaw. Every other value, whether raw, pre-aggregated or non-Glimpse,
        /// is returned unchanged rather than rejected, so callers can pass any report type.
        /// </summary>
        public static AvailablePartitionTestReportType GetRawFromSampled(AvailablePartitionTestReportType reportType)
        {
            switch(reportType)
            {
                case AvailablePartitionTestReportType.GlimpseAjaxRawSampled:
                    return AvailablePartitionTestReportType.GlimpseAjaxRaw;
                case AvailablePartitionTestReportType.GlimpseErrorsSampled:
                    return AvailablePartitionTestReportType.GlimpseErrors;
                case AvailablePartitionTestReportType.GlimpseFlexRawSampled:
                    return AvailablePartitionTestReportType.GlimpseFlexRaw;
                case AvailablePartitionTestReportType.GlimpseMobileRequestRawSampled:
                    return AvailablePartitionTestReportType.GlimpseMobileRequestRaw;
                case AvailablePartitionTestReportType.GlimpseMobileScreenRawSampled:
                    return AvailablePartitionTestReportType.GlimpseMobileScreenRaw;
                case AvailablePartitionTestReportType.GlimpseProviderProductRawSampled:
                    return AvailablePartitionTestReportType.GlimpseProviderProductRaw;
                case AvailablePartitionTestReportType.GlimpseRawSampled:
                    return AvailablePartitionTestReportType.GlimpseRaw;
                case AvailablePartitionTestReportType.GlimpseRawTransactionStepSampled:
                    return AvailablePartitionTestReportType.GlimpseRawTransactionStep;
                case AvailablePartitionTestReportType.GlimpseWebZoneRawSampled:
                    return AvailablePartitionTestReportType.GlimpseWebZoneRaw;
                // Pass-through default: GlimpseRaw returns GlimpseRaw, and Request returns
                // Request.
                default:
                    return reportType;
            }
        }

        /// <summary>
        /// The inverse of GetRawFromSampled over the same nine pairs, so
        /// GetRawFromSampled(GetSampledFromRaw(x)) equals x for every input. The reverse order does
        /// not hold: GlimpseRaw goes to GlimpseRaw, then to GlimpseRawSampled.
        /// </summary>
        public static AvailablePartitionTestReportType GetSampledFromRaw(AvailablePartitionTestReportType reportType)
        {
            switch(reportType)
            {
                case AvailablePartitionTestReportType.GlimpseAjaxRaw:
                    return AvailablePartitionTestReportType.GlimpseAjaxRawSampled;
                case AvailablePartitionTestReportType.GlimpseErrors:
                    return AvailablePartitionTestReportType.GlimpseErrorsSampled;
                case AvailablePartitionTestReportType.GlimpseFlexRaw:
                    return AvailablePartitionTestReportType.GlimpseFlexRawSampled;
                case AvailablePartitionTestReportType.GlimpseMobileRequestRaw:
                    return AvailablePartitionTestReportType.GlimpseMobileRequestRawSampled;
                case AvailablePartitionTestReportType.GlimpseMobileScreenRaw:
                    return AvailablePartitionTestReportType.GlimpseMobileScreenRawSampled;
                case AvailablePartitionTestReportType.GlimpseProviderProductRaw:
                    return AvailablePartitionTestReportType.GlimpseProviderProductRawSampled;
                case AvailablePartitionTestReportType.GlimpseRaw:
                    return AvailablePartitionTestReportType.GlimpseRawSampled;
                case AvailablePartitionTestReportType.GlimpseRawTransactionStep:
                    return AvailablePartitionTestReportType.GlimpseRawTransactionStepSampled;
                case AvailablePartitionTestReportType.GlimpseWebZoneRaw:
                    return AvailablePartitionTestReportType.GlimpseWebZoneRawSampled;
                // Types with no sampled twin, such as RequestGlimpse, GlimpseFlexEndpointMachine
                // and the MobileRum values, come back unchanged. Sampled inputs also come back
                // unchanged.
                default:
                    return reportType;
            }
        }

        /// <summary>
        /// Decides in two steps: it sets a base value from the Glimpse flag and priority, then lets
        /// the aggregation granularity override it. The method takes isGlimpseDataViewReportType as
        /// given and does not check it against isGlimpse.
        /// </summary>
        public static bool ShouldLocalizeDateAggregation(AvailableDateAggregationType dateAggregation, bool isGlimpse, AvailableReportPriority requestPriority, bool isGlimpseDataViewReportType)
        {
            // The base is true only for a Glimpse report that has High priority or is a data view
            // report; a non-Glimpse report starts false. For example, isGlimpse true, a priority
            // other than High and isGlimpseDataViewReportType false give false; changing the
            // priority to High gives true.
            bool shouldLocalize = isGlimpse && (requestPriority == AvailableReportPriority.High || isGlimpseDataViewReportType);
            switch (dateAggregation)
            {
                case AvailableDateAggregationType.HourOfDay:
                case AvailableDateAggregationType.DayOfWeek:
                case AvailableDateAggregationType.Day:
                case AvailableDateAggregationType.Hours2:
                case AvailableDateAggregationType.Hours3:
                case AvailableDateAggregationType.Hours4:
                case AvailableDateAggregationType.Hours6:
                case AvailableDateAggregationType.Hours8:
                case AvailableDateAggregationType.Hours12:
                case AvailableDateAggregationType.Week:
                case AvailableDateAggregationType.DayOfWeekHourOfDay:
                case AvailableDateAggregationType.DayOfWeekMinute5OfHour:
                case AvailableDateAggregationType.WeekMoving:
                    // OR-ing with !isGlimpse forces true for non-Glimpse reports and keeps a
                    // Glimpse report's base value. For example, isGlimpse false with Day gives
                    // false | true = true. isGlimpse true, a priority other than High and not a
                    // data view, with Week, stays false.
                    shouldLocalize |= !isGlimpse;
                    break;
                // Total and the minute-within-hour aggregations are never localized, even when the
                // Glimpse base is true. For example, isGlimpse true with High priority and
                // MinuteOfHour returns false.
                case AvailableDateAggregationType.Total:
                case AvailableDateAggregationType.MinuteOfHour:
                case AvailableDateAggregationType.Minute5OfHour:
                    shouldLocalize = false;
                    break;
            }
            // An aggregation in neither list keeps the base value. So it is false for every
            // non-Glimpse report and follows priority or the data view flag for Glimpse reports.
            return shouldLocalize;
        }
    }
}
