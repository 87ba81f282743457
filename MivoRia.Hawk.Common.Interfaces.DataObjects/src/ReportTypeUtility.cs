/*
 * Sorts AvailablePartitionTestReportType values into overlapping families with static yes/no
 * checks, maps each raw type to its sampled twin and back, and decides whether a date aggregation
 * gets localized. Most checks are a switch over a fixed list of enum members. The result starts
 * false and only listed members set it to true, so any unlisted value, including a member added to
 * the enum later, gives false. Two checks are built by combining other checks. The class holds no
 * state, so the calls can be made in any order.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	/// <summary>
	/// Results depend only on the arguments. Lists that overlap between checks must be edited
	/// together, because several checks are defined as unions or subsets of others.
	/// </summary>
	public static class ReportTypeUtility
	{
		/// <summary>
		/// The 29 members here are exactly the five from IsGlimpsePreAggregatedReportType plus the
		/// 24 from IsGlimpseRawAnyReportType. A new Glimpse member added to either list must also
		/// go here, or the two views disagree.
		/// </summary>
		public static bool IsGlimpseReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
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
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// These are the Glimpse types whose names have no Raw or Sampled part. The mobile and web
		/// checks below each take a subset of them. GlimpseFlex is in neither subset, so it counts
		/// as pre-aggregated but neither mobile nor web.
		/// </summary>
		public static bool IsGlimpsePreAggregatedReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.Glimpse:
				case AvailablePartitionTestReportType.GlimpseMobileRequest:
				case AvailablePartitionTestReportType.GlimpseMobileScreen:
				case AvailablePartitionTestReportType.GlimpseDataView:
				case AvailablePartitionTestReportType.GlimpseFlex:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// This is the subset of IsGlimpsePreAggregatedReportType with Mobile in the name.
		/// GlimpseFlex and the web types give false here.
		/// </summary>
		public static bool IsGlimpsePreAggregatedMobileReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.GlimpseMobileRequest:
				case AvailablePartitionTestReportType.GlimpseMobileScreen:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// This is the other subset of the pre-aggregated list. IsGlimpseWebAnyReportType joins it
		/// with the raw web list to cover both raw and pre-aggregated web types.
		/// </summary>
		public static bool IsGlimpsePreAggregatedWebReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.Glimpse:
				case AvailablePartitionTestReportType.GlimpseDataView:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// Some members count as raw although their names lack Raw: GlimpseErrors, RequestGlimpse,
		/// both flex endpoint types and the three MobileRum types. The list holds 24 members and
		/// splits into 9 sampled, 12 non-sampled and the 3 MobileRum types, which are in neither of
		/// those two checks.
		/// </summary>
		public static bool IsGlimpseRawAnyReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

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
				case AvailablePartitionTestReportType.MobileRumScreen:
				case AvailablePartitionTestReportType.MobileRumRequest:
				case AvailablePartitionTestReportType.MobileRumError:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// This is narrower than IsGlimpseRawWebAnyReportType. Only the plain web raw pair passes;
		/// errors, ajax, zone, product, request and transaction-step types give false.
		/// </summary>
		public static bool IsGlimpseRawWebOnlyReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.GlimpseRaw:
				case AvailablePartitionTestReportType.GlimpseRawSampled:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// This covers the 13 web-side raw types, each non-sampled type together with its sampled
		/// form where one exists. Mobile, flex and MobileRum types are excluded, even though
		/// IsGlimpseRawAnyReportType accepts them.
		/// </summary>
		public static bool IsGlimpseRawWebAnyReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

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
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// The equality test runs first and short-circuits. For example, RequestGlimpse gives false
		/// at once, while GlimpseRaw fails the equality and then passes the raw check, giving true.
		/// </summary>
		public static bool IsGlimpseRawAnyReportTypeExcludingRequest(AvailablePartitionTestReportType reportType)
		{
			return reportType != AvailablePartitionTestReportType.RequestGlimpse && IsGlimpseRawAnyReportType(reportType);
		}

		/// <summary>
		/// Only GlimpseDataView and Glimpse are added to the raw web list. GlimpseFlex and the
		/// pre-aggregated mobile types therefore give false.
		/// </summary>
		public static bool IsGlimpseWebAnyReportType(AvailablePartitionTestReportType reportType)
		{
			return IsGlimpseRawWebAnyReportType(reportType) || IsGlimpsePreAggregatedWebReportType(reportType);
		}

		/// <summary>
		/// The two endpoint types count as flex raw but have no sampled form in GetSampledFromRaw,
		/// so they map to themselves there.
		/// </summary>
		public static bool IsGlimpseRawFlexAnyReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.GlimpseFlexRaw:
				case AvailablePartitionTestReportType.GlimpseFlexRawSampled:
				case AvailablePartitionTestReportType.GlimpseFlexEndpointMachine:
				case AvailablePartitionTestReportType.GlimpseFlexEndpointProcess:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// The MobileRum types are raw by IsGlimpseRawAnyReportType but are not listed here, so
		/// they give false.
		/// </summary>
		public static bool IsGlimpseRawMobileAnyReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.GlimpseMobileRequestRaw:
				case AvailablePartitionTestReportType.GlimpseMobileScreenRaw:
				case AvailablePartitionTestReportType.GlimpseMobileRequestRawSampled:
				case AvailablePartitionTestReportType.GlimpseMobileScreenRawSampled:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// This is the request half of IsGlimpseRawMobileAnyReportType, both with and without
		/// sampling.
		/// </summary>
		public static bool IsGlimpseRawMobileRequestAnyReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.GlimpseMobileRequestRaw:
				case AvailablePartitionTestReportType.GlimpseMobileRequestRawSampled:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// This is the screen half of IsGlimpseRawMobileAnyReportType, both with and without
		/// sampling.
		/// </summary>
		public static bool IsGlimpseRawMobileScreenAnyReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.GlimpseMobileScreenRaw:
				case AvailablePartitionTestReportType.GlimpseMobileScreenRawSampled:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// The 12 members are the raw-any list minus the 9 sampled types and the 3 MobileRum types.
		/// For example, MobileRumScreen gives false both here and in IsGlimpseRawSampledReportType.
		/// </summary>
		public static bool IsGlimpseRawNonSampledReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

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
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// GlimpseErrors needs no Raw suffix here. The raw lists also treat it as raw and pair it
		/// with GlimpseErrorsSampled in the mapping methods.
		/// </summary>
		public static bool IsGlimpseErrorsReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.GlimpseErrors:
				case AvailablePartitionTestReportType.GlimpseErrorsSampled:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// The AJAX pair is also part of the raw web and raw-any lists, so a true result here means
		/// those give true as well.
		/// </summary>
		public static bool IsGlimpseRawAjaxReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.GlimpseAjaxRaw:
				case AvailablePartitionTestReportType.GlimpseAjaxRawSampled:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// These two transaction-step types also count as raw web types. Only the sampled one is in
		/// IsGlimpseRawSampledReportType.
		/// </summary>
		public static bool IsGlimpseRawWebTransactionReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.GlimpseRawTransactionStep:
				case AvailablePartitionTestReportType.GlimpseRawTransactionStepSampled:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// The nine members match the cases of GetRawFromSampled one for one. So for a value that
		/// passes here, GetRawFromSampled returns a different member.
		/// </summary>
		public static bool IsGlimpseRawSampledReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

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
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// This accepts the same two provider-product members as IsGlimpseRawWebProductReportType,
		/// so the two give the same answer for every input.
		/// </summary>
		public static bool IsGlimpseWebProductReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.GlimpseProviderProductRaw:
				case AvailablePartitionTestReportType.GlimpseProviderProductRawSampled:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// These are the same two members as IsGlimpseWebProductReportType. Both also count as raw
		/// web types.
		/// </summary>
		public static bool IsGlimpseRawWebProductReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.GlimpseProviderProductRaw:
				case AvailablePartitionTestReportType.GlimpseProviderProductRawSampled:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// The zone pair is also listed in the raw web and raw-any checks.
		/// </summary>
		public static bool IsGlimpseRawWebZoneReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.GlimpseWebZoneRaw:
				case AvailablePartitionTestReportType.GlimpseWebZoneRawSampled:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// Request counts only when includeRequestReportType is true. For example, (Request) gives
		/// false and (Request, true) gives true. RequestGlimpse gives false whatever the flag,
		/// since it is not a case here.
		/// </summary>
		public static bool IsSyntheticReportType(AvailablePartitionTestReportType reportType, bool includeRequestReportType = false)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.Test:
				case AvailablePartitionTestReportType.HostCollection:
				case AvailablePartitionTestReportType.ContentZone:
				case AvailablePartitionTestReportType.RecentErrors:
				case AvailablePartitionTestReportType.LighthouseScores:
				case AvailablePartitionTestReportType.ColorAuditResults:
				case AvailablePartitionTestReportType.AccessibilityAuditResults:
					ret = true;
					break;
				// Without the flag the case only breaks, leaving ret false.
				case AvailablePartitionTestReportType.Request:
					if (includeRequestReportType)
					{
						ret = true;
					}

					break;
			}

			return ret;
		}

		/// <summary>
		/// RequestGlimpse is also a Glimpse raw type, so a value can pass both this check and the
		/// Glimpse checks. Request passes here and, with its flag, in IsSyntheticReportType.
		/// </summary>
		public static bool IsRequestReportType(AvailablePartitionTestReportType reportType)
		{
			var ret = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.Request:
				case AvailablePartitionTestReportType.RequestGlimpse:
					ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// Only these two members count. Every other value, Glimpse types included, gives false.
		/// </summary>
		public static bool IsAlertsReportType(AvailablePartitionTestReportType reportType)
		{
			var isAlert = false;

			switch (reportType)
			{
				case AvailablePartitionTestReportType.Alerts:
				case AvailablePartitionTestReportType.AlertItems:
					isAlert = true;
					break;
			}

			return isAlert;
		}

		/// <summary>
		/// This undoes GetSampledFromRaw for the nine pairs. Any other input comes back unchanged,
		/// a raw type included, so applying it twice gives the same result as once. For example,
		/// GlimpseErrorsSampled gives GlimpseErrors, and GlimpseFlexEndpointMachine stays as it is.
		/// </summary>
		public static AvailablePartitionTestReportType GetRawFromSampled(AvailablePartitionTestReportType reportType)
		{
			switch (reportType)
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
			}

			return reportType;
		}

		/// <summary>
		/// Types with no sampled twin, such as RequestGlimpse, the flex endpoint types, the
		/// MobileRum types and pre-aggregated types, come back unchanged. So the result alone can't
		/// show whether sampling applied; use IsGlimpseRawSampledReportType on it for that.
		/// GetRawFromSampled on the result gives back every one of the nine raw inputs.
		/// </summary>
		public static AvailablePartitionTestReportType GetSampledFromRaw(AvailablePartitionTestReportType reportType)
		{
			switch (reportType)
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
			}

			return reportType;
		}

		/// <summary>
		/// The result depends on both the aggregation and the Glimpse flags.
		/// isGlimpseDataViewReportType is taken from the caller and is not checked against any
		/// report type here.
		/// </summary>
		public static bool ShouldLocalizeDateAggregation(AvailableDateAggregationType dateAggregation, bool isGlimpse,
			AvailableReportPriority requestPriority, bool isGlimpseDataViewReportType)
		{
			// This base value is true only for Glimpse requests that are High priority or
			// data-view. It stands as the answer for any aggregation not named in the switch, so
			// non-Glimpse requests get false there.
			var ret = isGlimpse && (requestPriority == AvailableReportPriority.High || isGlimpseDataViewReportType);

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
					// For a non-Glimpse request the value becomes true. For Glimpse it keeps the
					// base value. For example, Day with isGlimpse false gives true. Day with
					// isGlimpse true, a priority other than High and no data view gives false.
					// Hours2 with Glimpse at High gives true.
					ret = ret || !isGlimpse;
					break;
				case AvailableDateAggregationType.Total:
				case AvailableDateAggregationType.MinuteOfHour:
				case AvailableDateAggregationType.Minute5OfHour:
					// These override the base value. For example, MinuteOfHour with Glimpse at
					// High priority still gives false.
					ret = false;
					break;
			}

			return ret;
		}
	}
}
