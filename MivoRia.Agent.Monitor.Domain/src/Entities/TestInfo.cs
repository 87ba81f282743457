/*
 * Holds what one monitoring test run needs as a single mutable object: ids, scheduled and actual
 * run times, type and bit flags, credentials and tokens, network marking values, zone matching
 * settings and timing-provider values. It is the root of the entity tree here: it points to one
 * TestInfoApiWebhook (with its webhook alert items and request headers), one TestInfoAlert (with
 * its alert group items), one TestInfoInsight, and lists of labels and custom data elements. None
 * of these types validates input; constructors only assign, and every property stays publicly
 * settable afterwards.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities
{
    using global::MivoRia.Agent.Domain.ValueTypes.Tests;

    public class TestInfo
    {
        /// <summary>
        /// Keyed credential pairs and tokens, separate from the single AuthenticationUserName and
        /// AuthenticationPassword pair below; the constructor sets all four independently and keeps
        /// the dictionary instances it is given.
        /// </summary>
        public Dictionary<string, (TestUserName TestUserName, TestPassword TestPassword)> AuthenticationCredentials { get; set; }
        public Dictionary<string, TestToken> AuthenticationTokens { get; set; }

        public string AuthenticationUserName { get; set; }

        public string AuthenticationPassword { get; set; }

        /// <summary>
        /// Held as a short, so the largest value it can carry is 32767.
        /// </summary>
        public short ContinuousFrequencyMSec { get; set; }

        public long DivisionId { get; set; }

        public byte DscpValue { get; set; }

        /// <summary>
        /// Nullable, unlike DscpValue, so no value (null) is kept apart from an explicit 0.
        /// </summary>
        public sbyte? EcnValue { get; set; }        

        public long LocationId { get; set; }

        public bool IsInstantTest { get; set; }

        public string PingOverride { get; set; }

        public int TotalTestTimeMSec { get; set; }

        /// <summary>
        /// Both flag sets are 64-bit longs, so each can hold up to 64 independent bits.
        /// </summary>
        public long AvailableMonitorTypeBitFlagValue { get; set; }
        public long TestBitFlags { get; set; }
        public byte TestTypeId { get; set; }

        public TestInfoApiWebhook TestInfoApiWebhook { get; set; }

        public TestInfoAlert TestInfoAlert { get; set; }

        public long TestId { get; set; }

        public TestInfoInsight TestInfoInsight { get; set; }

        public DateTime ReportTestWindow { get; set; }

        public DateTime ExpectedRuntime { get; set; }

        public DateTime ActualRuntime { get; set; }

        public List<TestInfoLabel> Labels { get; set; }

        /// <summary>
        /// These three come from one optional tuple in the constructor and are all null when that
        /// tuple is null.
        /// </summary>
        public bool? ZoneIsPatternRegex { get; set; }
        public string ZoneRegexPattern { get; set; }
        public int? SelfZoneRegexFlag { get; set; }

        public DateTime TimingProviderUtcTimeBase { get; set; }

        public long TimingProviderFrequency { get; set; }

        public List<TestInfoCustomTestDataElement> CustomTestDataElements { get; set; }

        public TestInfo(long testId,
            long divisionId,
            long locationId,
            DateTime reportTestWindow,
            DateTime expectedRuntime,
            DateTime actualRuntime,
            TimeSpan actualRuntimeSpanOffset,
            bool isInstantTest,
            long availableMonitorTypeBitFlagValue,
            long testBitFlags,
            byte testTypeId,
            TestInfoApiWebhook testInfoApiWebhook,
            TestInfoInsight testInfoInsight,
            List<TestInfoCustomTestDataElement> customTestDataElements,
            TestInfoAlert testInfoAlert,
            string authenticationUserName,
            string authenticationPassword,
            DateTime timingProviderUtcTimeBase,
            long timingProviderFrequency,
            List<TestInfoLabel> labels,
            Dictionary<string, (TestUserName TestUserName, TestPassword TestPassword)> authenticationCredentials,
            Dictionary<string, TestToken> authenticationTokens,
            short continuousFrequencyMs,
            byte dscp,
            sbyte? ecn,
            string pingOverride,
            (bool IsPatternRegex, string pattern, int selfZoneRegexFlag)? zoneRegexInfo // (IsPatternRegex, Pattern, SelfZoneRegexFlag)
        )
        {
            // Plain assignments: lists, dictionaries and nested objects are stored by reference,
            // so later changes made through the caller's instances are visible here, and null
            // arguments are stored as null.
            DivisionId = divisionId;
            LocationId = locationId;

            TestId = testId;
            TestInfoInsight = testInfoInsight;
            ReportTestWindow = reportTestWindow;
            ExpectedRuntime = expectedRuntime;
            ActualRuntime = actualRuntime;
            IsInstantTest = isInstantTest;
            AvailableMonitorTypeBitFlagValue = availableMonitorTypeBitFlagValue;
            TestBitFlags = testBitFlags;
            TestTypeId = testTypeId;
            TestInfoApiWebhook = testInfoApiWebhook;
            CustomTestDataElements = customTestDataElements;
            TestInfoAlert = testInfoAlert;
            AuthenticationUserName = authenticationUserName;
            AuthenticationPassword = authenticationPassword;
            TimingProviderUtcTimeBase = timingProviderUtcTimeBase;
            TimingProviderFrequency = timingProviderFrequency;
            Labels = labels;
            AuthenticationCredentials = authenticationCredentials;
            AuthenticationTokens = authenticationTokens;

            ContinuousFrequencyMSec = continuousFrequencyMs;

            DscpValue = dscp;

            EcnValue = ecn;

            PingOverride = pingOverride;

            // Only a non-null tuple sets the zone properties; passing (true, pattern, 1), for
            // example, gives ZoneIsPatternRegex true, ZoneRegexPattern set to that pattern and
            // SelfZoneRegexFlag 1.
            if (zoneRegexInfo != null)
            {
                ZoneIsPatternRegex = zoneRegexInfo.Value.IsPatternRegex;
                ZoneRegexPattern = zoneRegexInfo.Value.pattern;
                SelfZoneRegexFlag = zoneRegexInfo.Value.selfZoneRegexFlag;
            }
        }
    }
}
