/*
 * Holds the fixed tables and randomizer definitions used to build sample FeederTest data. It
 * declares two integer limit objects, a set of minute and second offset tables, and one named
 * RandomizeParameter per randomized field. Each parameter is either a numeric range, a fixed list
 * of candidate values, a generated English string, or a boolean. Every member is static readonly,
 * so all of them are created once when the type is initialized and no instance state is involved.
 * All but the two limit objects are private, so they can only be read from the class's own code.
 */
using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public partial class FeederTest: FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest, IAssociatedAdvancedSettingsLight, MivoRia.Common.Interfaces.Core.IIsActive, ITestRunSettings, IHasBulkUrls, IHasCustomTestDataElement, IHasMiniHarGzip, IHasRequestHeaders, IHasSyntheticLocations, ITestAuthenticationSettings, IAssociatedAdvancedSettings
	{
		/// <summary>
		/// The attempts randomizer further down draws from 1 to 9, the same numbers passed here as
		/// the second and third arguments, so change both together to keep generated values and
		/// these limits in step.
		/// </summary>
		public static readonly ConfigParameterIntegerLimits ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits = new ConfigParameterIntegerLimits(3, 1, 9);

		#region RandomizeParameters

		/// <summary>
		/// Has 60 entries, and they come in pairs (x, x + 30) where the x values, read in order,
		/// are exactly Offset30MinuteTestsByMinute; for example 0,30 then 15,45 then 7,37.
		/// </summary>
		private static readonly int[] Offset1HourTestsByMinute = {0, 30, 15, 45, 7, 37, 22, 52, 11, 41, 26, 56, 3, 33, 18, 48, 14, 44, 29, 59, 8, 38, 23, 53, 5, 35, 20, 50, 1, 31, 16, 46, 12, 42, 27, 57, 9, 39, 24, 54, 4, 34, 19, 49, 13, 43, 28, 58, 10, 40, 25, 55, 2, 32, 17, 47, 6, 36, 21, 51};
		/// <summary>
		/// Built from Offset15MinuteTestsByMinute in the same way, as pairs (x, x + 15): 0,15 then
		/// 7,22 then 11,26, giving every minute 0 to 29 once.
		/// </summary>
		private static readonly int[] Offset30MinuteTestsByMinute = {0, 15, 7, 22, 11, 26, 3, 18, 14, 29, 8, 23, 5, 20, 1, 16, 12, 27, 9, 24, 4, 19, 13, 28, 10, 25, 2, 17, 6, 21};
		/// <summary>
		/// Pairs (x, x + 10) whose x values follow Offset10MinuteTestsByMinute: 0,10 then 5,15 then
		/// 3,13, covering minutes 0 to 19 once each.
		/// </summary>
		private static readonly int[] Offset20MinuteTestsByMinute = {0, 10, 5, 15, 3, 13, 8, 18, 1, 11, 6, 16, 4, 14, 9, 19, 2, 12, 7, 17};
		/// <summary>
		/// The 15 minutes 0 to 14, each once, in an order that is not derived from a smaller table
		/// here.
		/// </summary>
		private static readonly int[] Offset15MinuteTestsByMinute = {0, 7, 11, 3, 14, 8, 5, 1, 12, 9, 4, 13, 10, 2, 6};
		/// <summary>
		/// Pairs (x, x + 5) whose x values follow Offset5MinuteTestsByMinute: 0,5 then 3,8 then
		/// 1,6, covering 0 to 9.
		/// </summary>
		private static readonly int[] Offset10MinuteTestsByMinute = {0, 5, 3, 8, 1, 6, 4, 9, 2, 7};
		/// <summary>
		/// The shorter tables hold each value below their period exactly once: 0 to 4 here and 0 to
		/// 3 in the next table.
		/// </summary>
		private static readonly int[] Offset5MinuteTestsByMinute = {0, 3, 1, 4, 2};
		private static readonly int[] Offset4MinuteTestsByMinute = {0, 3, 1, 2};
		/// <summary>
		/// Second-based tables: this one holds the six multiples of 30 from 0 to 150, all below the
		/// 180 seconds in three minutes.
		/// </summary>
		private static readonly int[] Offset3MinuteTestsBySecond = {60, 150, 90, 30, 120, 0};
		/// <summary>
		/// The twelve multiples of 10 from 0 to 110, each once, all below 120 seconds.
		/// </summary>
		private static readonly int[] Offset2MinuteTestsBySecond = {50, 110, 60, 10, 90, 70, 40, 80, 0, 100, 30, 20};
		/// <summary>
		/// The six multiples of 10 from 0 to 50, each once, all below 60 seconds.
		/// </summary>
		private static readonly int[] Offset1MinuteTestsBySecond = {0, 30, 50, 10, 40, 20};
		/// <summary>
		/// Every candidate in RandomizeMaxStepRuntimeSecOverride, from 0 up to 120, lies between
		/// the 0 and 300 passed here.
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits MaxStepRuntimeSecOverrideLimits = new ConfigParameterIntegerLimits(0, 0, 300);

		/// <summary>
		/// The candidate list holds only 41.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersionFull = new RandomizeParameter("FeederTest.Version", new long[] {41});
		/// <summary>
		/// The array type is string, taken from the two string literals. Four of its six entries
		/// are null and the other two are address prefixes in slash notation, one for a single host
		/// and one for a block.
		/// </summary>
		private static readonly RandomizeParameter RandomizeAdditionalConfigurationData = new RandomizeParameter("FeederTest.AdditionalConfigurationData", new[] {null, null, null, null, "203.0.113.89/32", "10.20.30.0/24"});
		private static readonly RandomizeParameter RandomizeApiPostUrlRealTime = new EnglishStringRandomizeParameter("FeederTest..ApiPostUrlRealTime", RandomizeStringCase.CamelCase, 5, 10);
		private static readonly RandomizeParameter RandomizeApiPostUrlRealTimeFormatType = new RandomizeParameter("FeederTest..ApiPostUrlRealTimeFormatType", 0, 2);
		private static readonly RandomizeParameter RandomizeApiPostUrlRealTimeNumOfAttemptsBeforeAlert = new RandomizeParameter("FeederTest..ApiPostUrlRealTimeNumOfAttemptsBeforeAlert", 1, 9);
		private static readonly RandomizeParameter RandomizeApiPushTemplateAlertsId = new RandomizeParameter("FeederTest..ApiPushTemplateAlertsId", 1, 10);
		private static readonly RandomizeParameter RandomizeApplicationVersionId = new RandomizeParameter("FeederTest.ApplicationVersionId", 1, 5);
		private static readonly RandomizeParameter RandomizeApplicationVersionType = new RandomizeParameter("FeederTest.ApplicationVersionType", 1, 3);
		private static readonly RandomizeParameter RandomizeAuthenticationIds = new RandomizeParameter("FeederTest.AuthenticationIds", 1, 20);
		private static readonly RandomizeParameter RandomizeAuthenticationMethodTypeId = new RandomizeParameter("FeederTest.AuthenticationMethodTypeId", 1, 10);
		private static readonly RandomizeParameter RandomizeAuthenticationPassword = new EnglishStringRandomizeParameter("FeederTest.AuthenticationPassword", RandomizeStringCase.LowerCase, 8, 24);
		private static readonly RandomizeParameter RandomizeAuthenticationUserName = new EnglishStringRandomizeParameter("FeederTest.AuthenticationUserName", RandomizeStringCase.LowerCase, 8, 24);
		/// <summary>
		/// Seven of the ten entries are 0; the others are 250, 500 and 1000.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCaptureSnapshotFilmStripFreq = new RandomizeParameter("FeederTest.CaptureSnapshotFilmStripFreq", new long[] {0, 0, 0, 0, 0, 0, 0, 250, 500, 1000});
		private static readonly RandomizeParameter RandomizeCertificateData = new EnglishStringRandomizeParameter("FeederTest.CertificateData", 1000, 10000);
		/// <summary>
		/// Passes a second argument of 75, as the webhook flag below passes 25; the Has… flags for
		/// DNS, DSCP and ECN use the one-argument constructor.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCertificateIsActive = new BooleanRandomizeParameter("FeederTest.CertificateIsActive", 75);
		private static readonly RandomizeParameter RandomizeCertificateThumbprint = new RandomizeParameter("FeederTest.CertificateThumbprint", 32, 64);
		private static readonly RandomizeParameter RandomizeContinuousFrequencyMSec = new RandomizeParameter("FeederTest.ContinuousFrequencyMSec", 1, 10000);
		/// <summary>
		/// Half of the six entries are 0 and the rest are 1 to 3. The count parameters after it use
		/// a plain 0 to 5 range instead.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountCustomTestDataElementIds = new RandomizeParameter("FeederTest.CountCustomTestDataElementIds", new long[] {0, 0, 0, 1, 2, 3});
		private static readonly RandomizeParameter RandomizeCountAuthentications = new RandomizeParameter("FeederTest.CountAuthentications", 0, 5);
		private static readonly RandomizeParameter RandomizeCountProxyConfigIds = new RandomizeParameter("FeederTest.CountProxyConfigIds", 0, 5);
		private static readonly RandomizeParameter RandomizeCountRequestHeaders = new RandomizeParameter("FeederTest.CountRequestHeaders", 0, 5);
		private static readonly RandomizeParameter RandomizeCountSyntheticLocationGroupIds = new RandomizeParameter("FeederTest.CountSyntheticLocationGroupIds", 0, 5);
		private static readonly RandomizeParameter RandomizeCountSyntheticLocationIds = new RandomizeParameter("FeederTest.CountSyntheticLocationIds", 0, 5);
		private static readonly RandomizeParameter RandomizeCountTargetedPopulationIds = new RandomizeParameter("FeederTest.CountTargetedPopulationIds", 0, 5);
		/// <summary>
		/// Four zeros and a single 1.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCrossLevelTestBitFlags = new RandomizeParameter("FeederTest.CrossLevelTestBitFlags", new long[] {0, 0, 0, 0, 1});
		private static readonly RandomizeParameter RandomizeCustomTestDataElementIds = new RandomizeParameter("FeederTest.CustomTestDataElementIds", 1, 20);
		private static readonly RandomizeParameter RandomizeDataWebhookPushApiEndpointId = new RandomizeParameter("FeederTest.DataWebhookPushApiEndpointId", 1, 10);
		private static readonly RandomizeParameter RandomizeDisplayTestType = new RandomizeParameter("FeederTest.DisplayTestType", 0, 11);
		private static readonly RandomizeParameter RandomizeDnsQueryAttempts = new RandomizeParameter("FeederTest.DnsQueryAttempts", 1, 3);
		private static readonly RandomizeParameter RandomizeDnsQueryTimeout = new RandomizeParameter("FeederTest.DnsQueryTimeout", 500, 1500);
		/// <summary>
		/// These ids do not form a contiguous range, so they are given as a fixed list of six
		/// values rather than a minimum and maximum.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDnsQueryTypeId = new RandomizeParameter("FeederTest.DnsQueryTypeId", new long[] {1, 255, 5, 15, 2, 6});
		private static readonly RandomizeParameter RandomizeDscpValue = new RandomizeParameter("FeederTest.DscpValue", 0, 56);
		/// <summary>
		/// The range 0 to 3 covers all four values of the two-bit ECN field.
		/// </summary>
		private static readonly RandomizeParameter RandomizeEcnValue = new RandomizeParameter("FeederTest.EcnValue", 0, 3);
		private static readonly RandomizeParameter RandomizeEmulatedPlusUserAgentTypeId = new RandomizeParameter("FeederTest.EmulatedPlusUserAgentTypeId", 0, 4);
        /// <summary>
        /// StartTime and EndTime are separate parameters with the same 1 to 100 range, and nothing
        /// in these declarations orders one relative to the other.
        /// </summary>
        private static readonly RandomizeParameter RandomizeEndTime = new RandomizeParameter("FeederTest.EndTime", 1, 100);
		/// <summary>
		/// Each value keeps the bits of the one before it and sets one more, higher bit: 4, then
		/// 4+8=12, then 12+16=28, then 28+32=60.
		/// </summary>
		private static readonly RandomizeParameter RandomizeFtpTestBitFlags = new RandomizeParameter("FeederTest.FtpTestBitFlags", new long[] {4, 12, 28, 60});
		private static readonly RandomizeParameter RandomizeFtpTestUploadFileSize = new RandomizeParameter("FeederTest.FtpTestUploadFileSize", 1000, 100000);
		/// <summary>
		/// Like HasFileReferenceId and HasPingOverride, this flag is a 0/1 list with more zeros
		/// than ones rather than a BooleanRandomizeParameter; here it is four zeros and one 1.
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasCertificateData = new RandomizeParameter("FeederTest.HasCertificateData", new long[] {0, 0, 0, 0, 1});
		private static readonly RandomizeParameter RandomizeHasDataWebhookPushApiEndpointId = new BooleanRandomizeParameter("FeederTest.HasDataWebhookPushApiEndpointId", 25);
		private static readonly RandomizeParameter RandomizeHasDnsQueryAttempts = new BooleanRandomizeParameter("FeederTest.HasDnsQueryAttempts");
		private static readonly RandomizeParameter RandomizeHasDnsQueryTimeout = new BooleanRandomizeParameter("FeederTest.HasDnsQueryTimeout");
		private static readonly RandomizeParameter RandomizeHasDscpValue = new BooleanRandomizeParameter("FeederTest.HasDscpValue");
		private static readonly RandomizeParameter RandomizeHasEcnValue = new BooleanRandomizeParameter("FeederTest.HasEcnValue");
		/// <summary>
		/// Three zeros and one 1; RandomizeFileReferenceId below supplies the id itself from 1 to
		/// 1000.
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasFileReferenceId = new RandomizeParameter("FeederTest.HasFileReferenceId", new long[] {0, 0, 0, 1});
		private static readonly RandomizeParameter RandomizeFileReferenceId = new RandomizeParameter("FeederTest.FileReferenceId", 1, 1000);
		private static readonly RandomizeParameter RandomizeHeight = new RandomizeParameter("FeederTest.Height", 100, 1000);
		private static readonly RandomizeParameter RandomizeHttpMethodTypeId = new RandomizeParameter("FeederTest.HttpMethodTypeId", 1, 10);
		private static readonly RandomizeParameter RandomizeHttpSettingsId = new RandomizeParameter("FeederTest.HttpSettingsId", 0, 4);
		/// <summary>
		/// A two-entry list holding 0 and 1.
		/// </summary>
		private static readonly RandomizeParameter RandomizeIsSelfZonePatternInRegexFormat = new RandomizeParameter("FeederTest.IsSelfZonePatternInRegexFormatKey", new long[] {0, 1});
		private static readonly RandomizeParameter RandomizeMaintenanceScheduleId = new RandomizeParameter("FeederTest.MaintenanceScheduleId", 1, 10);
		/// <summary>
		/// Six zeros precede the nonzero overrides 5 through 120.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMaxStepRuntimeSecOverride = new RandomizeParameter("FeederTest.MaxStepRuntimeSecOverride", new long[] {0, 0, 0, 0, 0, 0, 5, 10, 15, 20, 30, 60, 90, 120});
		private static readonly RandomizeParameter RandomizeHasPingOverride = new RandomizeParameter("FeederTest.HasPingOverride", new long[] {0, 0, 0, 0, 1});
		private static readonly RandomizeParameter RandomizeLastHopProbeCount = new RandomizeParameter("FeederTest.LastHopProbeCount", 1, 20);
		private static readonly RandomizeParameter RandomizePingsPerHop = new RandomizeParameter("FeederTest.PingsPerHop", 1, 10);
		/// <summary>
		/// Seven of the fourteen entries are 0, followed by 1, 2, 3, 5, 10, 20 and 30.
		/// </summary>
		private static readonly RandomizeParameter RandomizePingAttempts = new RandomizeParameter("FeederTest.PingAttempts", new long[] {0, 0, 0, 0, 0, 0, 0, 1, 2, 3, 5, 10, 20, 30});
		/// <summary>
		/// Seven zeros, then the powers of two from 64 to 4096.
		/// </summary>
		private static readonly RandomizeParameter RandomizePingBufferSize = new RandomizeParameter("FeederTest.PingBufferSize", new long[] {0, 0, 0, 0, 0, 0, 0, 64, 128, 256, 512, 1024, 2048, 4096});
		private static readonly RandomizeParameter RandomizePingOverride = new EnglishStringRandomizeParameter("FeederTest.PingOverride", RandomizeStringCase.CamelCase, 8, 24);
		private static readonly RandomizeParameter RandomizePlaybackTime = new RandomizeParameter("FeederTest.PlaybackTime", 0, 60);
		private static readonly RandomizeParameter RandomizePublicKeyThumbprint = new RandomizeParameter("FeederTest.PublicKeyThumbprint", 32, 64);
		private static readonly RandomizeParameter RandomizePublishMessage = new EnglishStringRandomizeParameter("FeederTest.PublishMessageKey", RandomizeStringCase.LowerCase, 16, 128);
		private static readonly RandomizeParameter RandomizePublishTopic = new EnglishStringRandomizeParameter("FeederTest.PublishTopicKey", RandomizeStringCase.LowerCase, 16, 32);
		private static readonly RandomizeParameter RandomizeProxyConfigIds = new RandomizeParameter("FeederTest.ProxyConfigIds", 1, 10);
		private static readonly RandomizeParameter RandomizeRealUserUrl = new EnglishStringRandomizeParameter("FeederTest.RealUserUrl", RandomizeStringCase.AsGenerated, 8, 24);
		private static readonly RandomizeParameter RandomizeRequestPostData = new EnglishStringRandomizeParameter("FeederTest.RequestPostData", RandomizeStringCase.LowerCase, 8, 24);
		private static readonly RandomizeParameter RandomizeRequestPostDataFormatType = new RandomizeParameter("FeederTest.RequestPostDataFormatType", 0, 2);
		private static readonly RandomizeParameter RandomizeRoundRobinAmount = new RandomizeParameter("FeederTest.RoundRobinAmount", new long[] {0, 0, 0, 1, 2, 3});
		private static readonly RandomizeParameter RandomizeRoundRobinType = new RandomizeParameter("FeederTest.RoundRobinType", 0, 2);
		/// <summary>
		/// Six candidates: zero followed by five long constants, each written with the L suffix so
		/// it is typed as long.
		/// </summary>
		private static readonly RandomizeParameter RandomizeRunMinuteBitFlags = new RandomizeParameter("FeederTest.RunMinuteBitFlags",
			new long[]{0
				, 37191016277640225L
				, 1127000493261825L
				, 35185445863425L
				, 1099512676353L
				, 1073741825L
			});
		private static readonly RandomizeParameter RandomizeSelfZonePattern = new EnglishStringRandomizeParameter("FeederTest.SelfZonePattern", RandomizeStringCase.CamelCase, 16, 32);
		private static readonly RandomizeParameter RandomizeSelfZoneRegexFlags = new RandomizeParameter("FeederTest.SelfZoneRegexFlags", 0, 3);
		private static readonly RandomizeParameter RandomizeStartTime = new RandomizeParameter("FeederTest.StartTime", 1, 100);
		private static readonly RandomizeParameter RandomizeSubscribeTopic = new EnglishStringRandomizeParameter("FeederTest.SubscribeTopicKey", RandomizeStringCase.LowerCase, 16, 32);
		private static readonly RandomizeParameter RandomizeSyntheticLocationGroupIds = new RandomizeParameter("FeederTest.SyntheticLocationGroupIds", 1, 20);
		private static readonly RandomizeParameter RandomizeSyntheticLocationIds = new RandomizeParameter("FeederTest.SyntheticLocationIds", 1, 20);
		private static readonly RandomizeParameter RandomizeTargetedPopulationsIds = new RandomizeParameter("FeederTest.TargetedPopulationIds", 1, 20);
		/// <summary>
		/// The range spans every non-negative long, up to long.MaxValue.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTestBitFlags = new RandomizeParameter("FeederTest.TestBitFlags", 0, long.MaxValue);
		private static readonly RandomizeParameter RandomizeTestScheduleId = new RandomizeParameter("FeederTest.TestScheduleId", 1, 10);
		private static readonly RandomizeParameter RandomizeTestTypeId = new RandomizeParameter("FeederTest.TestTypeId", 0, 3);
		private static readonly RandomizeParameter RandomizeThresholdForContinuousFailingHops = new RandomizeParameter("FeederTest.ThresholdForContinuousFailingHops", 1, 20);
		private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter("FeederTest.Url", RandomizeStringCase.AsGenerated, 8, 24);
		private static readonly RandomizeParameter RandomizeTestVersion = new RandomizeParameter("FeederTest.Version", 1, 10);
		/// <summary>
		/// These four fields each make their own call to CreateAvailableUtilizeSettingTypeArray
		/// during static initialization. Static initializers run in textual order, so a static
		/// field of this class that is declared later in this file would still hold its default
		/// value if that method read it at this point.
		/// </summary>
		private static readonly RandomizeParameter RandomizeUtilizeCustomTestDataSettingTypeId = new RandomizeParameter("FeederTest.UtilizeCustomTestDataSettingTypeId", CreateAvailableUtilizeSettingTypeArray());
		private static readonly RandomizeParameter RandomizeUtilizeAdvancedSettingTypeId = new RandomizeParameter("FeederTest.UtilizeAdvancedSettingTypeId", CreateAvailableUtilizeSettingTypeArray());
		private static readonly RandomizeParameter RandomizeUtilizeRequestSettingTypeId = new RandomizeParameter("FeederTest.UtilizeRequestSettingTypeId", CreateAvailableUtilizeSettingTypeArray());
		private static readonly RandomizeParameter RandomizeUtilizeScheduleSettingTypeId = new RandomizeParameter("FeederTest.UtilizeScheduleSettingTypeId", CreateAvailableUtilizeSettingTypeArray());
		/// <summary>
		/// Six zeros, then 500 and 1000 to 5000 in steps of 1000.
		/// </summary>
		private static readonly RandomizeParameter RandomizeWaitForNoRequestOverride = new RandomizeParameter("FeederTest.WaitForNoRequestOverride", new long[] {0, 0, 0, 0, 0, 0, 500, 1000, 2000, 3000, 4000, 5000});
		private static readonly RandomizeParameter RandomizeWidth = new RandomizeParameter("FeederTest.Width", 100, 1200);
		private static readonly RandomizeParameter RandomizeBulkUrl = new EnglishStringRandomizeParameter("FeederTest.ListBulkUrl", RandomizeStringCase.AsGenerated, 8, 24);
		/// <summary>
		/// Unlike the other count parameters here, which stop at 5, this one runs from 0 up to
		/// 1440.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountBulkUrls = new RandomizeParameter("FeederTest.CountBulkUrls", 0, 1440);
		private static readonly RandomizeParameter RandomizeApiTransactionScriptType = new RandomizeParameter("FeederTest.ApiTransactionScriptType", 2, 1);

		#endregion RandomizeParameters
	}
}
