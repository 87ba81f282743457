/*
 * Builds the feeder-side SyntheticNodeTest from a TestInfo, copying scalar settings directly. Each
 * nested collection (credentials, tokens, alert items, labels, webhook alerts and headers, custom
 * data elements) goes back through context.Mapper, so the maps configured for those element types
 * do the work. Optional parts such as the webhook, custom data, insight data and zone flags are
 * written only when present, so on a reused destination the earlier values for absent parts
 * remain.
 */
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.TypeConverter
{
	public class SyntheticNodeTestConverter : ITypeConverter<TestInfo, SyntheticNodeTest>
	{
		#region ITypeConverter<TestInfo,SyntheticNodeTest> Members

		public SyntheticNodeTest Convert(TestInfo source, SyntheticNodeTest destination, ResolutionContext context)
		{
			if (destination == null)
			{
				destination = new SyntheticNodeTest();
			}
			destination.AuthenticationUserName = source.AuthenticationUserName;
			destination.AuthenticationPasswordOverride = source.AuthenticationPassword;
			destination.ContinuousFrequencyMSec = source.ContinuousFrequencyMSec;
			// Credentials and tokens both become FeederAuthentication dictionaries but land in
			// separate destination members.
			destination.DictionaryAuthentication = context.Mapper.Map<Dictionary<string, FeederAuthentication>>(source.AuthenticationCredentials);
			destination.DictionaryAuthenticationTokens = context.Mapper.Map<Dictionary<string, FeederAuthentication>>(source.AuthenticationTokens);
			destination.DivisionId = (int)source.DivisionId;
			destination.DscpValue = source.DscpValue;
			destination.EcnValue = (byte?)source.EcnValue;
			// The test ID goes to exactly one of two members: InstantaneousId for instant tests,
			// TestId otherwise; the other is left untouched.
			if (source.IsInstantTest)
			{
				destination.InstantaneousId = source.TestId;
			}
			else
			{
				destination.TestId = source.TestId;
			}
			destination.MonitorTypeBitFlags = source.AvailableMonitorTypeBitFlagValue;
			destination.TestBitFlags = source.TestBitFlags;
			destination.TestTypeId = source.TestTypeId;
			destination.ReportWindowTime = source.ReportTestWindow;
			// TestInfoAlert is read without a null check, so it must be set on every source
			// reaching this converter.
			destination.ListAlertGroupItems = context.Mapper.Map<List<FeederAlertGroupItem>>(source.TestInfoAlert.AlertGroupItems);
			destination.ListLabels = context.Mapper.Map<List<FeederLabel>>(source.Labels);
			destination.PingOverride = source.PingOverride;
			if (source.TestInfoApiWebhook != null)
			{
				// A null PostUrl gives a null URL string rather than failing.
				destination.ApiPostUrlRealTime = source.TestInfoApiWebhook.PostUrl?.ToString();
				// Format types are cast numerically to AvailableApiPostFormatType without range
				// checks.
				destination.ApiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)source.TestInfoApiWebhook.PostUrlFormatType;
				destination.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = source.TestInfoApiWebhook.NumOfAttemptsBeforeAlert;
				destination.CustomizedFormatData = source.TestInfoApiWebhook.FormatData;
				destination.CustomizedFormatType = (AvailableApiPostFormatType)source.TestInfoApiWebhook.FormatDataFormatType;
				destination.ListApiRealTimeSummaryAlertGroupItems = context.Mapper.Map<List<FeederAlertGroupItem>>(source.TestInfoApiWebhook.AlertGroupItems);
				destination.ListApiRealTimeSummaryRequestHeaders = context.Mapper.Map<List<FeederAssociatedRequestHeaderFlyweight>>(source.TestInfoApiWebhook.Headers);
				destination.TestName = source.TestInfoApiWebhook.TestName;
			}
			if (source.CustomTestDataElements != null)
			{
				destination.ListCustomTestDataElements = context.Mapper.Map<List<FeederCustomTestDataElementFlyweight>>(source.CustomTestDataElements);
			}
			if (source.TestInfoInsight != null)
			{
				destination.DictionaryDivisionInsightIndicators = source.TestInfoInsight.DictionaryDivisionInsightIndicators;
				destination.DictionaryDivisionInsightTracepoints = source.TestInfoInsight.DictionaryDivisionInsightTracepoints;
			}
			// Nullable flags are copied only when they hold a value, whereas SelfZonePattern is
			// always overwritten, null included.
			if (source.ZoneIsPatternRegex.HasValue)
			{
				destination.IsSelfZonePatternInRegexFormat = source.ZoneIsPatternRegex.Value;
			}
			destination.SelfZonePattern = source.ZoneRegexPattern;
			if (source.SelfZoneRegexFlag.HasValue)
			{
				destination.SelfZoneRegexFlag = source.SelfZoneRegexFlag.Value;
			}
			return destination;
		}
		#endregion
	}
}
