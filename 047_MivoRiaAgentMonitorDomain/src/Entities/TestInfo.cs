/*
 * Carries the settings for one test run as a mutable data object: identifiers, timing values,
 * network marking values, authentication data, and alert, webhook, insight and custom-data
 * settings. The constructor fills the properties from matching arguments and unpacks an optional
 * zone tuple into three nullable properties. Nothing is validated. Lists, dictionaries and nested
 * objects are stored by reference, so later changes made by the caller show through.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Domain.Entities
{
    using MivoRia.Agent.Domain.ValueTypes.Tests;

    public class TestInfo
    {
        /// <summary>
        /// String keys map to a named tuple of user name and password; the dictionary is the
        /// caller's instance, not a copy.
        /// </summary>
        public Dictionary<string, (TestUserName UserName, TestPassword Password)> AuthenticationCredentials { get; set; }
        public Dictionary<string, TestToken> AuthenticationTokens { get; set; }
        public string AuthenticationUserName { get; set; }
        public string AuthenticationPassword { get; set; }
        public short ContinuousFrequencyMSec { get; set; }
        public long DivisionId { get; set; }
        public byte DscpValue { get; set; }
        /// <summary>
        /// Nullable, so a missing value stays null and is distinct from 0.
        /// </summary>
        public sbyte? EcnValue { get; set; }
        public long LocationId { get; set; }
        public bool IsInstantTest { get; set; }
        public string PingOverride { get; set; }
        public int TotalTestTimeMSec { get; set; }

        public long AvailableMonitorTypeBitFlagValue { get; set; }

        public List<TestInfoCustomTestDataElement> CustomTestDataElements { get; set; }
        
        public long TestBitFlags { get; set; }
        public byte TestTypeId { get; set; }
        public TestInfoAlert TestInfoAlert { get; set; }
        public TestInfoApiWebhook TestInfoApiWebhook { get; set; }
        public long TestId { get; set; }
        public TestInfoInsight TestInfoInsight { get; set; }

        public DateTime ReportTestWindow { get; set; }
        public DateTime ExpectedRuntime { get; set; }
        public DateTime ActualRuntime { get; set; }
        public List<TestInfoLabel> Labels { get; set; }
        /// <summary>
        /// These three stay null unless the constructor receives a zone tuple.
        /// </summary>
        public bool? ZoneIsPatternRegex { get; set; }
        public string ZoneRegexPattern { get; set; }
        public int? SelfZoneRegexFlag { get; set; }

        /// <summary>
        /// Both timing values are stored as given; nothing here converts between them.
        /// </summary>
        public DateTime TimingProviderUtcTimeBase { get; set; }

        public long TimingProviderFrequency { get; set; }
        
        /// <summary>
        /// No argument is checked for null or range, so a null list or dictionary is stored as
        /// null.
        /// </summary>
        public TestInfo(long testId, long divisionId, long locationId, DateTime reportTestWindow, 
            DateTime expectedRuntime, DateTime actualRuntime, TimeSpan actualRuntimeSpanOffset, 
            bool isInstantTest, long availableMonitorTypeBitFlagValue, long testBitFlags, 
            byte testTypeId, TestInfoApiWebhook testInfoApiWebhook, TestInfoInsight testInfoInsight, 
            List<TestInfoCustomTestDataElement> customTestDataElements, TestInfoAlert testInfoAlert, 
            string authenticationUserName, string authenticationPassword, DateTime timingProviderUtcTimeBase,
            long timingProviderFrequency, List<TestInfoLabel> labels,
            Dictionary<string, (TestUserName UserName, TestPassword Password)> authenticationCredentials,
            Dictionary<string, TestToken> authenticationTokens, short continuousFrequencyMs, 
            byte dscp, sbyte? ecn, string pingOverride,
            (bool isPatternRegex, string regex, int flag)? zoneRegexInfo)
        {
            this.DivisionId = divisionId;
            this.LocationId = locationId;
            this.TestId = testId;
            this.TestInfoInsight = testInfoInsight;
            this.ReportTestWindow = reportTestWindow;
            this.ExpectedRuntime = expectedRuntime;
            this.ActualRuntime = actualRuntime;
            this.IsInstantTest = isInstantTest;
            this.AvailableMonitorTypeBitFlagValue = availableMonitorTypeBitFlagValue;
            this.TestBitFlags = testBitFlags;
            this.TestTypeId = testTypeId;
            this.TestInfoApiWebhook = testInfoApiWebhook;
            this.CustomTestDataElements = customTestDataElements;
            this.TestInfoAlert = testInfoAlert;
            this.AuthenticationUserName = authenticationUserName;
            this.AuthenticationPassword = authenticationPassword;
            this.TimingProviderUtcTimeBase = timingProviderUtcTimeBase;
            this.TimingProviderFrequency = timingProviderFrequency;
            this.Labels = labels;
            this.AuthenticationCredentials = authenticationCredentials;
            this.AuthenticationTokens = authenticationTokens;
            this.ContinuousFrequencyMSec = continuousFrequencyMs;
            this.DscpValue = dscp;
            this.EcnValue = ecn;
            this.PingOverride = pingOverride;
            
            // A null tuple leaves ZoneIsPatternRegex, ZoneRegexPattern and SelfZoneRegexFlag null,
            // so readers must test for null before use.
            if (zoneRegexInfo != null)
            {
                this.ZoneIsPatternRegex = zoneRegexInfo.Value.isPatternRegex;
                this.ZoneRegexPattern = zoneRegexInfo.Value.regex;
                this.SelfZoneRegexFlag = zoneRegexInfo.Value.flag;
            }
        }
    }
}
