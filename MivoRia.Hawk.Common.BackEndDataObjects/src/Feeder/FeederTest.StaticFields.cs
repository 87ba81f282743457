/*
 * Holds one part of the partial FeederTest class: static integer limits, tables of offsets, and
 * one RandomizeParameter per randomized member or count. Each randomize parameter is keyed by a
 * string made from nameof(FeederTest), a separator and a member name, followed by the arguments
 * its RandomizeParameter type takes. Every field is static readonly. Each is built once during
 * type initialization, shared by all FeederTest instances, and cannot be reassigned afterwards.
 * For the arrays, readonly fixes only the array reference; the elements themselves can still be
 * written.
 */
using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest,
        IAssociatedAdvancedSettingsLight, IIsActive, ITestRunSettings, IHasBulkUrls, IHasCustomTestDataElement,
        IHasMiniHarGzip, IHasRequestHeaders, IHasSyntheticLocations, ITestAuthenticationSettings,
        IAssociatedAdvancedSettings
    {
        #region Static Fields

        /// <summary>
        /// Public, so code outside the class can read these limits. The last two arguments, 1 and
        /// 9, are the same numbers RandomizeApiPostUrlRealTimeNumOfAttemptsBeforeAlert is built
        /// with below, so a change to either should be checked against the other.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits =
            new ConfigParameterIntegerLimits(3, 1, 9);
        /// <summary>
        /// Holds sixty entries written in hexadecimal. It is private, so only code in the parts of
        /// FeederTest can index it, and any index it is given must stay below the array's length.
        /// </summary>
        private static readonly int[] Offset1HourTestsByMinute =
        {
            0x00, 0x1E, 0x0F, 0x2D, 0x07, 0x25, 0x16, 0x34, 0x0B, 0x29, 0x1A, 0x38, 0x03, 0x21, 0x12, 0x30, 0x0E, 0x2C,
            0x1D, 0x3B,
            0x08, 0x26, 0x17, 0x35, 0x05, 0x23, 0x14, 0x32, 0x01, 0x1F, 0x10, 0x2E, 0x0C, 0x2A, 0x1B, 0x39, 0x09, 0x27,
            0x18, 0x36, 0x04, 0x22, 0x13, 0x31, 0x0D, 0x2B, 0x1C, 0x3A, 0x0A, 0x28, 0x19, 0x37, 0x02, 0x20, 0x11, 0x2F,
            0x06, 0x24, 0x15, 0x33
        };

        /// <summary>
        /// Holds thirty entries, matching the number in its name, as each ByMinute table here does.
        /// </summary>
        private static readonly int[] Offset30MinuteTestsByMinute =
        {
            0x00, 0x0F, 0x07, 0x16, 0x0B, 0x1A, 0x03, 0x12, 0x0E, 0x1D, 0x08, 0x17, 0x05, 0x14, 0x01, 0x10, 0x0C, 0x1B,
            0x09, 0x18, 0x04, 0x13, 0x0D, 0x1C, 0x0A, 0x19, 0x02, 0x11, 0x06, 0x15
        };

        /// <summary>
        /// Holds twenty entries.
        /// </summary>
        private static readonly int[] Offset20MinuteTestsByMinute =
        {
            0x00, 0x0A, 0x05, 0x0F, 0x03, 0x0D, 0x08, 0x12, 0x01, 0x0B, 0x06, 0x10, 0x04, 0x0E, 0x09, 0x13, 0x02, 0x0C,
            0x07, 0x11
        };

        /// <summary>
        /// Holds fifteen entries, listed in a non-sorted order, as in the other offset tables.
        /// </summary>
        private static readonly int[] Offset15MinuteTestsByMinute =
        {
            0x00, 0x07, 0x0B, 0x03, 0x0E, 0x08, 0x05, 0x01, 0x0C, 0x09, 0x04, 0x0D, 0x0A, 0x02, 0x06
        };

        /// <summary>
        /// Holds ten entries.
        /// </summary>
        private static readonly int[] Offset10MinuteTestsByMinute =
        {
            0x00, 0x05, 0x03, 0x08, 0x01, 0x06, 0x04, 0x09, 0x02, 0x07
        };

        /// <summary>
        /// Holds five entries.
        /// </summary>
        private static readonly int[] Offset5MinuteTestsByMinute = {0x00, 0x03, 0x01, 0x04, 0x02};
        /// <summary>
        /// Holds four entries. Together with the five-entry table above, these are the two smallest
        /// ByMinute tables.
        /// </summary>
        private static readonly int[] Offset4MinuteTestsByMinute = {0x00, 0x03, 0x01, 0x02};

        /// <summary>
        /// The BySecond tables are named by seconds rather than minutes. This one has six entries.
        /// </summary>
        private static readonly int[] Offset3MinuteTestsBySecond =
        {
            0x3C, 0x96, 0x5A, 0x1E, 0x78, 0x00
        };

        /// <summary>
        /// Holds twelve entries.
        /// </summary>
        private static readonly int[] Offset2MinuteTestsBySecond =
        {
            0x32, 0x6E, 0x3C, 0x0A, 0x5A, 0x46, 0x28, 0x50, 0x00, 0x64, 0x1E, 0x14
        };

        /// <summary>
        /// Holds six entries, the same count as the three-minute table but with different values.
        /// </summary>
        private static readonly int[] Offset1MinuteTestsBySecond =
        {
            0x00, 0x1E, 0x32, 0x0A, 0x28, 0x14
        };

        /// <summary>
        /// Internal, so it is visible across this assembly, unlike the private tables. Every value
        /// listed for RandomizeMaxStepRuntimeSecOverride, 0 through 120, lies between this object's
        /// second and third arguments, 0 and 300.
        /// </summary>
        internal static readonly ConfigParameterIntegerLimits MaxStepRuntimeSecOverrideLimits =
            new ConfigParameterIntegerLimits(0, 0, 300);

        /// <summary>
        /// nameof(FeederTest.Version) yields only the simple name, so the key is
        /// "FeederTest.Version". That is the same text that RandomizeTestVersion builds below.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionFull = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(FeederTest.Version), 41);

        /// <summary>
        /// Four null arguments come before two CIDR-notation strings, so this parameter's values
        /// mix nulls with strings.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAdditionalConfigurationData = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(AdditionalConfigurationData),
            null,
            null,
            null,
            null,
            "203.0.113.89/32",
            "10.20.30.0/24");

        /// <summary>
        /// Joins with two dots, so the key is exactly "FeederTest..ApiPostUrlRealTime". Any lookup
        /// by key must use that double-dot text.
        /// </summary>
        private static readonly RandomizeParameter RandomizeApiPostUrlRealTime =
            new EnglishStringRandomizeParameter(nameof(FeederTest) + ".." + nameof(ApiPostUrlRealTime),
                RandomizeStringCase.UpperLower, 5, 10);

        /// <summary>
        /// Also joined with two dots, giving "FeederTest..ApiPostUrlRealTimeFormatType".
        /// </summary>
        private static readonly RandomizeParameter RandomizeApiPostUrlRealTimeFormatType = new RandomizeParameter(
            nameof(FeederTest) + ".." + nameof(ApiPostUrlRealTimeFormatType),
            0,
            2);

        /// <summary>
        /// Double-dot key again. Its 1 and 9 repeat the last two arguments of
        /// ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits.
        /// </summary>
        private static readonly RandomizeParameter RandomizeApiPostUrlRealTimeNumOfAttemptsBeforeAlert =
            new RandomizeParameter(nameof(FeederTest) + ".." + nameof(ApiPostUrlRealTimeNumOfAttemptsBeforeAlert),
                1,
                9);

        /// <summary>
        /// Uses a string literal instead of nameof. Renaming a member will not update this key, and
        /// the compiler will not flag the mismatch.
        /// </summary>
        private static readonly RandomizeParameter RandomizeApiPushTemplateAlertsId = new RandomizeParameter(
            nameof(FeederTest) + ".." + "ApiPushTemplateAlertsId", 1, 10);

        private static readonly RandomizeParameter RandomizeApplicationVersionId =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(ApplicationVersionId), 1, 5);

        private static readonly RandomizeParameter RandomizeApplicationVersionType =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(ApplicationVersionType), 1, 3);

        /// <summary>
        /// Literal key "FeederTest.AuthenticationIds", which is not tied to any member through
        /// nameof.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAuthenticationIds =
            new RandomizeParameter(nameof(FeederTest) + "." + "AuthenticationIds", 1, 20);

        private static readonly RandomizeParameter RandomizeAuthenticationMethodTypeId =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(AuthenticationMethodTypeId), 1, 10);

        /// <summary>
        /// The hexadecimal bounds 0x08 and 0x18 are 8 and 24, the same numbers
        /// RandomizeAuthenticationUserName passes in decimal.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAuthenticationPassword = new EnglishStringRandomizeParameter(
            nameof(FeederTest) + "." + nameof(AuthenticationPassword), RandomizeStringCase.Any, 0x08, 0x18);

        private static readonly RandomizeParameter RandomizeAuthenticationUserName =
            new EnglishStringRandomizeParameter(nameof(FeederTest) + "." + nameof(AuthenticationUserName),
                RandomizeStringCase.Any, 8, 24);

        /// <summary>
        /// Seven zeros come before three nonzero hexadecimal values, so zero makes up most of the
        /// argument list.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCaptureSnapshotFilmStripFreq =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(CaptureSnapshotFilmStripFreq), 0, 0, 0, 0, 0, 0, 0,
                0xFA, 0x1F4, 0x3E8);

        /// <summary>
        /// Uses the EnglishStringRandomizeParameter overload without a RandomizeStringCase
        /// argument, unlike the other string parameters here.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCertificateData = new EnglishStringRandomizeParameter(
            nameof(FeederTest) + "." + nameof(CertificateData), 1000, 10000);

        /// <summary>
        /// Passes a second argument, 75. The HasDnsQueryAttempts, HasDnsQueryTimeout, HasDscpValue
        /// and HasEcnValue boolean parameters pass only a key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCertificateIsActive =
            new BooleanRandomizeParameter(nameof(FeederTest) + "." + nameof(CertificateIsActive), 75);

        private static readonly RandomizeParameter RandomizeCertificateThumbprint = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(CertificateThumbprint), 32, 64);

        private static readonly RandomizeParameter RandomizeContinuousFrequencyMSec = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(ContinuousFrequencyMSec), 1, 10000);

        /// <summary>
        /// The six values 0, 0, 0, 1, 2, 3 are listed one per line, with zero given three times.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountCustomTestDataElementIds = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(CountCustomTestDataElementIds),
            0, 
            0, 
            0, 
            1, 
            2, 
            3 
        );


        /// <summary>
        /// Literal key, as with RandomizeCountTargetedPopulationIds, so a rename elsewhere leaves
        /// it unchanged.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountAuthentications =
            new RandomizeParameter(nameof(FeederTest) + "." + "CountAuthentications", 0, 5);

        private static readonly RandomizeParameter RandomizeCountProxyConfigIds =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(CountProxyConfigIds), 0, 5);

        private static readonly RandomizeParameter RandomizeCountRequestHeaders =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(CountRequestHeaders), 0, 5);

        private static readonly RandomizeParameter RandomizeCountSyntheticLocationGroupIds =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(CountSyntheticLocationGroupIds), 0, 5);

        private static readonly RandomizeParameter RandomizeCountSyntheticLocationIds =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(CountSyntheticLocationIds), 0, 5);

        private static readonly RandomizeParameter RandomizeCountTargetedPopulationIds =
            new RandomizeParameter(nameof(FeederTest) + "." + "CountTargetedPopulationIds", 0, 5);

        /// <summary>
        /// Four zeros followed by a single 1. RandomizeHasCertificateData and
        /// RandomizeHasPingOverride use the same argument shape.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCrossLevelTestBitFlags = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(CrossLevelTestBitFlags), 0, 0, 0, 0,
            1);

        private static readonly RandomizeParameter RandomizeCustomTestDataElementIds =
            new RandomizeParameter(nameof(FeederTest) + "." + "CustomTestDataElementIds", 1, 20);

        private static readonly RandomizeParameter RandomizeDataWebhookPushApiEndpointId = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(DataWebhookPushApiEndpointId), 1, 10);

        private static readonly RandomizeParameter RandomizeDisplayTestType = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(DisplayTestType),
            0,
            11);

        private static readonly RandomizeParameter RandomizeDnsQueryAttempts =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(DnsQueryAttempts), 1, 3);

        private static readonly RandomizeParameter RandomizeDnsQueryTimeout =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(DnsQueryTimeout), 500, 1500);

        /// <summary>
        /// The values after the key are not in ascending order, so they read as a list of values
        /// rather than a lower and upper bound.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDnsQueryTypeId = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(DnsQueryTypeId), 1,
            255, 5, 15, 2, 6);

        private static readonly RandomizeParameter RandomizeDscpValue = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(DscpValue), 0, 56);

        private static readonly RandomizeParameter RandomizeEcnValue = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(EcnValue), 0, 3);

        private static readonly RandomizeParameter RandomizeEmulatedPlusUserAgentTypeId = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(EmulatedPlusUserAgentTypeId),
            0,
            4);

        private static readonly RandomizeParameter RandomizeEndTime =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(EndTime), 1, 100);

        /// <summary>
        /// Four values, each larger than the one before.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFtpTestBitFlags = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(FtpTestBitFlags),
            4, 12,
            28, 60);

        private static readonly RandomizeParameter RandomizeFtpTestUploadFileSize =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(FtpTestUploadFileSize), 1000, 100000);

        private static readonly RandomizeParameter RandomizeHasCertificateData = new RandomizeParameter(
            nameof(FeederTest) + "." + "HasCertificateData", 0, 0, 0, 0,
            1);

        private static readonly RandomizeParameter RandomizeHasDataWebhookPushApiEndpointId =
            new BooleanRandomizeParameter(nameof(FeederTest) + "." + "HasDataWebhookPushApiEndpointId", 25);

        private static readonly RandomizeParameter RandomizeHasDnsQueryAttempts =
            new BooleanRandomizeParameter(nameof(FeederTest) + "." + "HasDnsQueryAttempts");

        private static readonly RandomizeParameter RandomizeHasDnsQueryTimeout =
            new BooleanRandomizeParameter(nameof(FeederTest) + "." + "HasDnsQueryTimeout");

        private static readonly RandomizeParameter RandomizeHasDscpValue =
            new BooleanRandomizeParameter(nameof(FeederTest) + "." + "HasDscpValue");

        private static readonly RandomizeParameter RandomizeHasEcnValue =
            new BooleanRandomizeParameter(nameof(FeederTest) + "." + "HasEcnValue");

        /// <summary>
        /// Three zeros before the 1, one fewer than the four zeros in the other Has parameters
        /// built from plain RandomizeParameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasFileReferenceId = new RandomizeParameter(
            nameof(FeederTest) + "." + "HasFileReferenceId", 0, 0, 0,
            1);

        private static readonly RandomizeParameter RandomizeFileReferenceId =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(FileReferenceId), 1, 1000);

        private static readonly RandomizeParameter RandomizeHeight =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(Height), 100, 1000);

        private static readonly RandomizeParameter RandomizeHttpMethodTypeId =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(HttpMethodTypeId),
                1, 10);

        private static readonly RandomizeParameter RandomizeHttpSettingsId =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(HttpSettingsId), 0, 4);

        /// <summary>
        /// Passes an explicit long[] of 0 and 1 rather than separate arguments. Its key ends in
        /// "Key" and is not derived through nameof.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsSelfZonePatternInRegexFormat =
            new RandomizeParameter(nameof(FeederTest) + ".IsSelfZonePatternInRegexFormatKey", new long[] { 0, 1 });

        private static readonly RandomizeParameter RandomizeMaintenanceScheduleId = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(MaintenanceScheduleId), 1, 10);

        /// <summary>
        /// Fourteen values, six of them zero. Every nonzero value stays within 0 to 300, the last
        /// two arguments of MaxStepRuntimeSecOverrideLimits.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMaxStepRuntimeSecOverride = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(MaxStepRuntimeSecOverride),
            0, 
            0, 
            0, 
            0, 
            0, 
            0, 
            5, 
            10, 
            15, 
            20,
            30, 60, 90, 120);

        private static readonly RandomizeParameter RandomizeHasPingOverride = new RandomizeParameter(
            nameof(FeederTest) + "." + "HasPingOverride", 0, 0, 0, 0,
            1);

        private static readonly RandomizeParameter RandomizeLastHopProbeCount = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(LastHopProbeCount), 1, 20);

        private static readonly RandomizeParameter RandomizePingsPerHop = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(PingsPerHop), 1, 10);

        /// <summary>
        /// Seven zeros and then seven increasing nonzero values, the same shape as
        /// RandomizePingBufferSize.
        /// </summary>
        private static readonly RandomizeParameter RandomizePingAttempts = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(PingAttempts), 0, 0, 0, 0, 0, 0, 0, 1, 2,
            3, 
            5, 10, 20, 30);

        /// <summary>
        /// Seven zeros and then powers of two from 64 up to 4096.
        /// </summary>
        private static readonly RandomizeParameter RandomizePingBufferSize = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(PingBufferSize), 0, 0, 0, 0, 0, 0, 0, 64, 128,
            256, 
            512, 1024, 2048, 4096);

        private static readonly RandomizeParameter RandomizePingOverride = new EnglishStringRandomizeParameter(
            nameof(FeederTest) + "." + nameof(PingOverride), RandomizeStringCase.UpperLower, 8, 24);

        private static readonly RandomizeParameter RandomizePlaybackTime =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(PlaybackTime), 0, 60);

        private static readonly RandomizeParameter RandomizePublicKeyThumbprint = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(PublicKeyThumbprint), 32, 64);

        /// <summary>
        /// Literal key "FeederTest.PublishMessageKey". The hexadecimal bounds 0x10 and 0x80 are 16
        /// and 128.
        /// </summary>
        private static readonly RandomizeParameter RandomizePublishMessage =
            new EnglishStringRandomizeParameter(nameof(FeederTest) + ".PublishMessageKey",
                RandomizeStringCase.Any, 0x10, 0x80);

        /// <summary>
        /// Literal key ending in "Key", like RandomizeSubscribeTopic. The bounds 0x10 and 0x20 are
        /// 16 and 32.
        /// </summary>
        private static readonly RandomizeParameter RandomizePublishTopic =
            new EnglishStringRandomizeParameter(
                nameof(FeederTest) + ".PublishTopicKey",
                RandomizeStringCase.Any,
                0x10, 0x20);

        private static readonly RandomizeParameter RandomizeProxyConfigIds =
            new RandomizeParameter(nameof(FeederTest) + "." + "ProxyConfigIds", 1, 10);

        private static readonly RandomizeParameter RandomizeRealUserUrl = new EnglishStringRandomizeParameter(
            nameof(FeederTest) + "." + nameof(RealUserUrl), RandomizeStringCase.UpperCase,
            0x08, 0x18);

        private static readonly RandomizeParameter RandomizeRequestPostData = new EnglishStringRandomizeParameter(
            nameof(FeederTest) + "." + nameof(RequestPostData), RandomizeStringCase.Any, 8, 24);

        private static readonly RandomizeParameter RandomizeRequestPostDataFormatType = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(RequestPostDataFormatType), 0,
            2);

        private static readonly RandomizeParameter RandomizeRoundRobinAmount = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(RoundRobinAmount), 0, 0, 0, 1, 2, 3);

        private static readonly RandomizeParameter RandomizeRoundRobinType =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(RoundRobinType), 0, 2);

        /// <summary>
        /// The L suffixes are needed because several literals are larger than int.MaxValue, so
        /// every argument is written as a long.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRunMinuteBitFlags = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(RunMinuteBitFlags), 0L, 37191016277640225L, 1127000493261825L,
            35185445863425L,
            1099512676353L, 1073741825L);

        /// <summary>
        /// Bounds 0x10 and 0x20, the same as the topic strings, with upper and lower case letters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSelfZonePattern = new EnglishStringRandomizeParameter(
            nameof(FeederTest) + "." + nameof(SelfZonePattern), RandomizeStringCase.UpperLower,
            0x10, 0x20);

        private static readonly RandomizeParameter RandomizeSelfZoneRegexFlags =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(SelfZoneRegexFlags), 0, 3);

        private static readonly RandomizeParameter RandomizeStartTime =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(StartTime), 1, 100);

        private static readonly RandomizeParameter RandomizeSubscribeTopic =
            new EnglishStringRandomizeParameter(
                nameof(FeederTest) + ".SubscribeTopicKey",
                RandomizeStringCase.Any,
                0x10, 0x20);

        private static readonly RandomizeParameter RandomizeSyntheticLocationGroupIds = new RandomizeParameter(
            nameof(FeederTest) + "." + "SyntheticLocationGroupIds", 1, 20);

        private static readonly RandomizeParameter RandomizeSyntheticLocationIds =
            new RandomizeParameter(nameof(FeederTest) + "." + "SyntheticLocationIds", 1, 20);

        private static readonly RandomizeParameter RandomizeTargetedPopulationsIds =
            new RandomizeParameter(nameof(FeederTest) + "." + "TargetedPopulationIds", 1, 20);

        /// <summary>
        /// 0x7fffffffffffffffL equals long.MaxValue, so the second argument is the largest positive
        /// long.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTestBitFlags = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(TestBitFlags), 0L, 0x7fffffffffffffffL);

        private static readonly RandomizeParameter RandomizeTestScheduleId =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(TestScheduleId), 1, 10);

        private static readonly RandomizeParameter RandomizeTestTypeId =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(TestTypeId), 0, 3);

        private static readonly RandomizeParameter RandomizeThresholdForContinuousFailingHops =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(ThresholdForContinuousFailingHops), 1, 20);

        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(
            nameof(FeederTest) + "." + nameof(Url), RandomizeStringCase.UpperCase, 0x08,
            0x18);

        /// <summary>
        /// Its key text is the same as RandomizeVersionFull's, "FeederTest.Version", because both
        /// use nameof(Version).
        /// </summary>
        private static readonly RandomizeParameter RandomizeTestVersion =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(Version), 1, 10);

        /// <summary>
        /// Each of the four Utilize parameters calls CreateAvailableUtilizeSettingTypeArray
        /// separately. C# runs static initializers in textual order within this file, but the order
        /// relative to other parts of a partial class is unspecified. A static field that the
        /// method reads from another part may therefore not be set yet.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUtilizeCustomTestDataSettingTypeId =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(UtilizeCustomTestDataSettingTypeId),
                CreateAvailableUtilizeSettingTypeArray());

        private static readonly RandomizeParameter RandomizeUtilizeAdvancedSettingTypeId =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(UtilizeAdvancedSettingTypeId),
                CreateAvailableUtilizeSettingTypeArray());

        private static readonly RandomizeParameter RandomizeUtilizeRequestSettingTypeId =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(UtilizeRequestSettingTypeId),
                CreateAvailableUtilizeSettingTypeArray());

        private static readonly RandomizeParameter RandomizeUtilizeScheduleSettingTypeId =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(UtilizeScheduleSettingTypeId),
                CreateAvailableUtilizeSettingTypeArray());

        /// <summary>
        /// Six zeros come before six nonzero hexadecimal values, each larger than the one before.
        /// </summary>
        private static readonly RandomizeParameter RandomizeWaitForNoRequestOverride = new RandomizeParameter(
            nameof(FeederTest) + "." + nameof(WaitForNoRequestOverride), 0, 0, 0, 0, 0, 0,
            0x1f4, 0x3e8, 0x7d0, 0xbb8,
            0xfa0, 0x1388);

        private static readonly RandomizeParameter RandomizeWidth =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(Width), 100, 1200);

        /// <summary>
        /// Literal key "FeederTest.ListBulkUrl", which is not matched to a member through nameof.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBulkUrl =
            new EnglishStringRandomizeParameter(
                nameof(FeederTest) + "." + "ListBulkUrl",
                RandomizeStringCase.UpperCase, 8, 24);

        /// <summary>
        /// Runs from 0 to 1440, a far wider span than the 0 to 5 used by the other Count
        /// parameters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountBulkUrls =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(CountBulkUrls), 0, 1440);

        /// <summary>
        /// The numeric arguments are written as 2 and then 1, the larger first.
        /// </summary>
        private static readonly RandomizeParameter RandomizeApiTransactionScriptType =
            new RandomizeParameter(nameof(FeederTest) + "." + nameof(ApiTransactionScriptType), 
            2, 1);

        #endregion
    }
}
