/*
 * Builds a SyntheticNodeTest from a TestInfo. Scalar settings are copied directly, and nested
 * collections go back through the running mapper, so the conversions for credentials, tokens,
 * alert group items, labels, request headers and custom data elements run inside this one call.
 * The webhook, custom data and insight sections are written only when the source has them;
 * otherwise the destination's fields stay as they were.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Generic;
namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.TypeConverter
{
    public class SyntheticNodeTestConverter : ITypeConverter<TestInfo, SyntheticNodeTest>
    {
        public SyntheticNodeTest Convert(TestInfo source, SyntheticNodeTest destination, ResolutionContext context)
        {
            if (destination == null)
                destination = new SyntheticNodeTest();

            destination.AuthenticationUserName = source.AuthenticationUserName;
            destination.AuthenticationPasswordOverride = source.AuthenticationPassword;
            destination.ContinuousFrequencyMSec = source.ContinuousFrequencyMSec;
            // Both dictionaries are mapped through context.Mapper, so the type converters
            // configured for these pairs run here.
            destination.DictionaryAuthentication = context.Mapper.Map<Dictionary<string, FeederAuthentication>>(source.AuthenticationCredentials);
            destination.DictionaryAuthenticationTokens = context.Mapper.Map<Dictionary<string, FeederAuthentication>>(source.AuthenticationTokens);
            destination.DivisionId = (int)source.DivisionId;
            destination.DscpValue = source.DscpValue;
            // A null ECN stays null; any other value is narrowed to a byte.
            destination.EcnValue = source.EcnValue is null ? null : (byte)source.EcnValue;
            // The flag picks one id field. An instant test puts its id in InstantaneousId and
            // leaves TestId unset; any other test does the reverse.
            if (source.IsInstantTest)
                destination.InstantaneousId = source.TestId;
            else
                destination.TestId = source.TestId;
            destination.MonitorTypeBitFlags = source.AvailableMonitorTypeBitFlagValue;
            destination.TestBitFlags = source.TestBitFlags;
            destination.TestTypeId = source.TestTypeId;
            destination.ReportWindowTime = source.ReportTestWindow;

            // Alert group items and labels are mapped element by element through the mapper into
            // new lists.
            destination.ListAlertGroupItems = context.Mapper.Map<List<FeederAlertGroupItem>>(source.TestInfoAlert.AlertGroupItems);
            destination.ListLabels = context.Mapper.Map<List<FeederLabel>>(source.Labels);
            destination.PingOverride = source.PingOverride;


            // map out webhook props
            if (source.TestInfoApiWebhook != null)
            {
                // A null PostUrl gives a null ApiPostUrlRealTime; the format enums are converted
                // by integer value.
                destination.ApiPostUrlRealTime = source.TestInfoApiWebhook.PostUrl?.ToString();
                destination.ApiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)(int)source.TestInfoApiWebhook.PostUrlFormatType;
                destination.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = source.TestInfoApiWebhook.NumOfAttemptsBeforeAlert;
                destination.CustomizedFormatData = source.TestInfoApiWebhook.FormatData;
                destination.CustomizedFormatType = (AvailableApiPostFormatType)(int)source.TestInfoApiWebhook.FormatDataFormatType;
                destination.ListApiRealTimeSummaryAlertGroupItems = context.Mapper.Map<List<FeederAlertGroupItem>>(source.TestInfoApiWebhook.AlertGroupItems);
                destination.ListApiRealTimeSummaryRequestHeaders = context.Mapper.Map<List<FeederAssociatedRequestHeaderFlyweight>>(source.TestInfoApiWebhook.Headers);
                destination.TestName = source.TestInfoApiWebhook.TestName;
            }

            // Without custom data elements the destination list is not assigned at all.
            if (source.CustomTestDataElements != null)
                destination.ListCustomTestDataElements = context.Mapper.Map<List<FeederCustomTestDataElementFlyweight>>(source.CustomTestDataElements);


            if (source.TestInfoInsight != null)
            {
                // Both insight dictionaries are taken straight from the source without mapping.
                destination.DictionaryDivisionInsightIndicators = source.TestInfoInsight.DictionaryDivisionInsightIndicators;
                destination.DictionaryDivisionInsightTracepoints = source.TestInfoInsight.DictionaryDivisionInsightTracepoints;
            }

            // Nullable flags are copied only when they have a value, so an absent flag leaves the
            // destination default; the pattern itself is always copied, null included.
            if (source.ZoneIsPatternRegex.HasValue)
                destination.IsSelfZonePatternInRegexFormat = source.ZoneIsPatternRegex.Value;

            destination.SelfZonePattern = source.ZoneRegexPattern;
            if (source.SelfZoneRegexFlag.HasValue)
                destination.SelfZoneRegexFlag = source.SelfZoneRegexFlag.Value;
           
            return destination;
        }

    }
}
