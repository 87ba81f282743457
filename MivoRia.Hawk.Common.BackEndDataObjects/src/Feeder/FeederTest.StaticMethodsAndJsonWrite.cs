/*
 * Static scheduling and formatting helpers for feeder tests, plus the test's cloning and JSON
 * writing. The time helpers align a timestamp to its run window
 * (DetermineReportWindowAgainstRunMSecs), offset a test's expected run by its id
 * (GetNextExpectedRunTime), and count whole run intervals since the start of the week
 * (GetRoundRobinIntervals, which uses GetRunFrequencyDivisor). That count and the test id then
 * pick which synthetic locations a round-robin test targets in that interval
 * (IsTargetingSyntheticLocationByRoundRobin). Bulk-plus tests skip the minute and hour tables and
 * work directly in milliseconds from the week start. Write serializes the base fields first, then
 * this class's fields, and encrypts the user name on the way out when the test is flagged for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest, IAssociatedAdvancedSettingsLight,
		MivoRia.Common.Interfaces.Core.IIsActive, ITestRunSettings, IHasBulkUrls, IHasCustomTestDataElement, IHasMiniHarGzip,
		IHasRequestHeaders, IHasSyntheticLocations, ITestAuthenticationSettings, IAssociatedAdvancedSettings
	{
		#region Class Methods

		/// <summary>
		/// Sorts by real-user URL length, longest first, then by URL length, longest first, then by
		/// ascending Id. A null URL counts as length 0. For lengths 10 and 5, 5.CompareTo(10) is
		/// negative, so test1 sorts ahead.
		/// </summary>
		public static int CompareRealUserUrlPatternLengths(FeederTest test1, FeederTest test2)
		{
			// Longest pattern wins
			var val1 = (test1._realUserUrl ?? string.Empty).Length;
			var val2 = (test2._realUserUrl ?? string.Empty).Length;
			// The operands are swapped (val2 against val1) so that the order is descending.
			var retval = val2.CompareTo(val1);
			if (0 == retval)
			{
				// Longest pattern wins
				val1 = (test1._url ?? string.Empty).Length;
				val2 = (test2._url ?? string.Empty).Length;
				retval = val2.CompareTo(val1);
				// The Id tie-break gives distinct tests a stable, total order when both lengths
				// match.
				if (0 == retval) retval = test1.Id.CompareTo(test2.Id);
			}

			return retval;
		}

		/// <summary>
		/// Determine if the Feeder test is inactive or has reached its end time
		/// </summary>
		public static bool IsExpiredTest(FeederTest feederTest, DateTime utcNow)
		{
			// A null test or an inactive test is expired at once, whatever its end time.
			var retval = null == feederTest || false == feederTest.IsActive;
			if (false == retval)
			{
				var endTime = feederTest.EndTime;
				// DateTime.MinValue means the test has no end time. An end time equal to utcNow
				// already counts as expired.
				retval = false == endTime.Equals(DateTime.MinValue) && endTime <= utcNow;
			}

			return retval;
		}

		/// <summary>
		/// 3,600,000 ms is one hour, so any run interval shorter than an hour is scheduled by
		/// minute.
		/// </summary>
		public static bool IsRunMinutesMinuteBased(long runMSecs) => runMSecs < 3600000L;

		public static bool DetermineReportWindowAgainstRunMSecs(DateTime utcTimestamp, long runMSecs,
			long runMinuteBitFlags, out DateTime utcReportWindowTime,
			bool isBulkPlus, bool doRunMinutesCheck = false)
		{
			DateTime utcWeekStart;
			long weekSpanMilliseconds;
			if (isBulkPlus)
			{
				// Subtracting DayOfWeek (Sunday is 0) steps back to Sunday midnight of the
				// timestamp's week.
				utcWeekStart = utcTimestamp.Date.AddDays(-(int)utcTimestamp.DayOfWeek);
				weekSpanMilliseconds = (long)(utcTimestamp - utcWeekStart).TotalMilliseconds;
				// Floors the elapsed time to a whole multiple of runMSecs, so runMSecs must be
				// positive. For a 900,000 ms interval at Sunday 00:20, the span is 1,200,000;
				// minus its remainder of 300,000 gives 900,000, so the window is 00:15.
				utcReportWindowTime = utcWeekStart.AddMilliseconds(weekSpanMilliseconds - (weekSpanMilliseconds % runMSecs));
			}
			else
			{
				var runMinutes = (int)FeederTestFlyweightJob.ConvertToRunMinutes(runMSecs);
				if (IsRunMinutesMinuteBased(runMSecs))
				{
					int minute;
					// Floors the minute to a multiple of the interval. With a 15-minute interval,
					// minute 37 gives floor(2.47)*15 = 30. One-minute runs keep the minute
					// unchanged.
					if ((int)RunMinutes.Minutes1 != runMinutes)
						minute = (int)(Math.Floor(utcTimestamp.Minute / (double)runMinutes) * runMinutes);
					else minute = utcTimestamp.Minute;
					// With the check on, a clear bit for the window's minute in runMinuteBitFlags
					// yields MinValue. The method then returns false to show that the test does
					// not run in this window.
					if (doRunMinutesCheck && 0L >= (1L << minute & runMinuteBitFlags))
						utcReportWindowTime = DateTime.MinValue;
					else
						utcReportWindowTime = utcTimestamp.Date.AddHours(utcTimestamp.Hour).AddMinutes(minute);
				}
				else if ((int)RunMinutes.Minutes60 == runMinutes) utcReportWindowTime = utcTimestamp.Date.AddHours(utcTimestamp.Hour);
				else
				{
					// Multi-hour intervals become a whole hour count, which floors the hour. For
					// 240 minutes the count is 4, so hour 14 maps to floor(3.5)*4 = 12.
					var denom = (int)Math.Round(runMinutes / 60.0, 0);
					var hour = (int)(Math.Floor(utcTimestamp.Hour / (double)denom) * denom);
					utcReportWindowTime = utcTimestamp.Date.AddHours(hour);
				}
			}

			// Only the bit-flag check can leave MinValue here, so this is false only when that
			// check rejects the minute.
			return false == utcReportWindowTime.Equals(DateTime.MinValue);
		}

		public static DateTime GetNextExpectedRunTime(DateTime utcMatch, long runMSecs, long testId,
			bool spreadEvenly, byte roundRobinAmount, bool isBulkPlus)
		{
			var retval = utcMatch;
			if (false == isBulkPlus)
			{
				var runMinutes = FeederTestFlyweightJob.ConvertToRunMinutes(runMSecs);
				// Unless round-robin spreading is active, a fixed offset is drawn from a
				// per-interval table indexed by testId modulo the table's slot count. Tests on the
				// same interval therefore start at different points within it. A negative testId
				// gives a negative remainder in C#, so these indexes need a non-negative id.
				if (0 == roundRobinAmount || false == spreadEvenly)
				{
					switch (runMinutes)
					{
						case RunMinutes.Minutes5: retval = retval.AddMinutes(Offset5MinuteTestsByMinute[testId % 5]); break;
						case RunMinutes.Minutes10: retval = retval.AddMinutes(Offset10MinuteTestsByMinute[testId % 10]); break;
						case RunMinutes.Minutes15: retval = retval.AddMinutes(Offset15MinuteTestsByMinute[testId % 15]); break;
						case RunMinutes.Minutes20: retval = retval.AddMinutes(Offset20MinuteTestsByMinute[testId % 20]); break;
						case RunMinutes.Minutes30: retval = retval.AddMinutes(Offset30MinuteTestsByMinute[testId % 30]); break;
						case RunMinutes.Minutes4: retval = retval.AddMinutes(Offset4MinuteTestsByMinute[testId % 4]); break;
						// Intervals of three minutes or less are offset in seconds, not minutes.
						// Their modulo counts are 6, 12 and 6.
						case RunMinutes.Minutes3: retval = retval.AddSeconds(Offset3MinuteTestsBySecond[testId % 6]); break;
						case RunMinutes.Minutes2: retval = retval.AddSeconds(Offset2MinuteTestsBySecond[testId % 12]); break;
						case RunMinutes.Minutes1: retval = retval.AddSeconds(Offset1MinuteTestsBySecond[testId % 6]); break;
						default:
							// Hour-based intervals take a minute offset within the hour from the
							// 60-slot table.
							retval = retval.AddMinutes(Offset1HourTestsByMinute[testId % 60]);
							// Intervals longer than an hour also shift by whole hours. For 240
							// minutes and testId 7, that is 7 % 4 = 3 extra hours. Math.Max keeps
							// the modulus at 1 or more.
							if (RunMinutes.Minutes60 != runMinutes && RunMinutes.Minutes0 != runMinutes)
								retval = retval.AddHours(testId % Math.Max(1, (int)Math.Round((int)runMinutes / 60.0, 0)));
							break;
					}
				}
				else
				{
					//Replace RunMinutes.Minutes0 to RunMinutes.Minutes60
					if (runMinutes == RunMinutes.Minutes0) runMinutes = RunMinutes.Minutes60;
					// Spreads tests evenly over the interval divided by the round-robin amount.
					// For 60 minutes and an amount of 4, the modulus is 15, so testId 37 shifts by
					// 7 minutes.
					retval = retval.AddMinutes(testId %
						Math.Max(1, (int)Math.Round((int)runMinutes / (double)roundRobinAmount)));
				}
			}

			return retval;
		}

		public static double GetRunFrequencyDivisor(long runMSecs, long runMinuteBitFlags, bool isBulkPlus, out bool isRunMinutesMinuteBased)
		{
			var retval = 1d;
			if (isBulkPlus)
			{
				// Bulk-plus divides elapsed milliseconds by runMSecs directly, so neither the
				// minute nor the hour branch applies.
				isRunMinutesMinuteBased = false;
				retval = runMSecs;
			}
			else
			{
				var runMinutes = FeederTestFlyweightJob.ConvertToRunMinutes(runMSecs);
				// The divisor stays in the unit the caller will use: minutes for sub-hour
				// intervals, and otherwise rounded hours (240 minutes gives 4). A 60-minute
				// interval keeps the starting value of 1.
				if (isRunMinutesMinuteBased = IsRunMinutesMinuteBased(runMSecs))
				{
					switch (runMinutes)
					{
						case RunMinutes.Minutes1:
							{
								int bitsSet = 0;
								// When the flags equal this constant, the divisor is the
								// one-minute interval itself. Both sides of the conditional give
								// the same value.
								if (0xFFFFFFFFFFFFFFFL == runMinuteBitFlags)
									retval = 60> (int) RunMinutes.Minutes1 ? (int) RunMinutes.Minutes1 : (int) RunMinutes.Minutes1;
								else
								{
									// Counts each set flag bit whose mask is below the constant.
									for (var bitMask = 1L; bitMask < 0xFFFFFFFFFFFFFFFL; bitMask <<= 1)
										if (0L < (runMinuteBitFlags & bitMask))
											bitsSet++;
									// The divisor is the average number of minutes between
									// selected runs. Twelve set bits give 60/12 = 5, and no set
									// bits fall back to 60.
									retval = 0 >= bitsSet ? 60 : 60 / (double) bitsSet;
								}
							}
							break;
						case RunMinutes.Minutes5:
							{
								int bitsSet = 0;
								if (37191016277640225L == runMinuteBitFlags)
									retval = 60 > (int) RunMinutes.Minutes5 ? (int) RunMinutes.Minutes5 : (int) RunMinutes.Minutes5;
								else
								{
									// Only bits at multiples of 5 (0, 5, … 55) are checked, since
									// those are the 12 possible five-minute slots. Four set slots
									// give 60/4 = 15.
									for (var i = 0; i < 12; i++)
									{
										if (0L < (runMinuteBitFlags & (1L << (i * 5))))
											bitsSet++;
									}

									// 60 minutes / total minute intervals
									retval = 0 >= bitsSet ? 60 : 60 / (double) bitsSet;
								}
							}
							break;
						// Other sub-hour intervals divide by their own run-minutes value.
						default: retval = (int)runMinutes; break;
					}
				}
				else if (RunMinutes.Minutes60 != runMinutes) retval = Math.Round((int)runMinutes / 60.0, 0);
			}

			return retval;
		}

		/// <summary>
		/// Returns how many run intervals have passed since Sunday midnight of the window's week,
		/// rounded to the nearest whole number. For Monday 01:30 with a 15-minute interval, that is
		/// 1530 minutes / 15 = 102.
		/// </summary>
		public static int GetRoundRobinIntervals(DateTime utcReportWindowTime,
			long runMilliseconds, long runMinuteBitFlags, bool isBulkPlus)
		{
			var retval = 0;
			var utcWeekStart = utcReportWindowTime.Date.AddDays(-(int)utcReportWindowTime.DayOfWeek);
			var timeSpan = utcReportWindowTime - utcWeekStart;
			var runFreqDivisor = GetRunFrequencyDivisor(
				runMilliseconds,
				runMinuteBitFlags,
				isBulkPlus,
				out var isRunMinutesMinuteBased
			);
			// The unit of the elapsed time must match the divisor: milliseconds for bulk-plus,
			// minutes for minute-based intervals, and hours otherwise.
			if (isBulkPlus) retval = (int)Math.Round(timeSpan.TotalMilliseconds / runFreqDivisor, 0);
			else if (isRunMinutesMinuteBased) retval = (int)Math.Round(timeSpan.TotalMinutes / runFreqDivisor, 0);
			else retval = (int) Math.Round(timeSpan.TotalHours / runFreqDivisor, 0);

			return retval;
		}

		/// <summary>
		/// The dictionary maps each location id to its index, from 0 to count−1. Each interval, a
		/// window of roundRobinAmount consecutive indexes moves forward by roundRobinAmount and
		/// wraps past the last index. The ref value is set only when the result is true; otherwise
		/// it keeps what the caller passed in.
		/// </summary>
		public static bool IsTargetingSyntheticLocationByRoundRobin(int intervals,
			short syntheticLocationId, long testId, int roundRobinAmount,
			IDictionary<short, int> dictionarySyntheticLocationIds,
			ref int? roundRobinIntervalIndex)
		{
			var retval = false;
			// A null or empty dictionary targets no location.
			int count = dictionarySyntheticLocationIds?.Count ?? 0;
			if (0 < count && dictionarySyntheticLocationIds.TryGetValue(syntheticLocationId, out var index))
			{
				// The test id staggers the starting index between tests. With count 5, an amount
				// of 2, 3 intervals and testId 1, offset = (6+1) % 5 = 2 and the window covers
				// indexes 2 to 3. Index 3 then matches at position 1.
				int offset = (roundRobinAmount * intervals + (int)testId) % count;
				int testRoundRobinIndexEnd = offset + (roundRobinAmount - 1);
				if (count > testRoundRobinIndexEnd)
				{
					retval = index >= offset && index <= testRoundRobinIndexEnd;
					if (retval) roundRobinIntervalIndex = index - offset;
				}
				else
				{
					// The window wraps around the end. With count 5, offset 4 and an amount of 2,
					// the end becomes 5 − 5 = 0. Index 4 is at position 0, and index 0 is at
					// position 0 + 5 − 4 = 1.
					testRoundRobinIndexEnd -= count;
					if (offset <= index)
					{
						retval = true;
						roundRobinIntervalIndex = index - offset;
					}
					else if (testRoundRobinIndexEnd >= index)
					{
						retval = true;
						roundRobinIntervalIndex = (index + count) - offset;
					}
				}
			}

			return retval;
		}

		public static bool HasCrossLevelTestFlag(int crossLevelTestBitFlags, AvailableCrossLevelTestFlag flag)
			=> HasCrossLevelTestFlag(crossLevelTestBitFlags, (byte) flag);

		/// <summary>
		/// Flag n is tested against bit n−1, so flag 3 checks mask 4. Flag 0 is always false.
		/// </summary>
		public static bool HasCrossLevelTestFlag(int crossLevelTestBitFlags, byte flag)
			=> 0 < flag && 0 < (crossLevelTestBitFlags & (1 << (flag - 1)));

		/// <summary>
		/// Gives the seconds of one run interval shared among the locations. For example, 300,000
		/// ms over 5 locations is 60 seconds. With zero locations, the double division yields
		/// infinity, or NaN if runMSecs is also 0.
		/// </summary>
		public static double GetAdditionalSecondsSpreadFactor(long runMSecs, int countSyntheticLocations)
			=> runMSecs / (1000d * countSyntheticLocations);

		/// <summary>
		/// Returns null for a null or empty user name or a null key. Any exception from the
		/// encryptor is logged with the object type (defaulting to "object") and id, and is not
		/// rethrown, so the caller then gets null.
		/// </summary>
		public static byte[] EncryptUserName(string userName, byte[] key, bool doNotRaiseExceptions = true, string objectType = null, long objectId = 0)
		{
			byte[] retval = null;
			if (false == string.IsNullOrEmpty(userName) && null != key)
			{
				try
				{
					retval = SyntheticNodeTest.EncryptSymmetricRinjdael.EncryptWithExistingKey(userName, key,
						doNotRaiseExceptions);
				}
				catch (Exception e)
				{
					LoggerSingleton.ILog?.Error("{0} - {1} ({2}={3})\r\n{4}", e.GetType().Name, e.Message, objectType ?? "object",
						objectId, e.StackTrace);
				}
			}

			return retval;
		}

		/// <summary>
		/// Passes the call straight to the decryptor with no null guard of its own.
		/// </summary>
		public static string DecryptUserName(byte[] value, byte[] key) => 
			SyntheticNodeTest.EncryptSymmetricRinjdael.DecryptString(value, key);

		/// <summary>
		/// Builds a new array on each call, so callers may change it freely. Each value is cast to
		/// int and then widened to long.
		/// </summary>
		public static long[] CreateAvailableUtilizeSettingTypeArray() => new long[] {
			(int)AvailableUtilizeSettingType.Inherit,
			(int)AvailableUtilizeSettingType.Local,
			(int)AvailableUtilizeSettingType.Single
		};

		public static bool IsTestTypeBulkAny(AvailableTestType testType) =>
			AvailableTestType.BulkTest == testType || AvailableTestType.BulkPlusTest == testType;

		/// <summary>
		/// The caller must make sure that both lists hold at least count items. The loop stops at
		/// the first unequal pair, and a count of 0 or less returns true.
		/// </summary>
		private static bool CompareEqualLengthLists<T>(int count, List<T> ours, List<T> others) where T : IEquatable<T>
		{
			var retval = true;
			if (0 < count)
			{
				for (var i = 0; i < count; i++)
				{
					var ourValue = ours[i];
					var otherValue = others[i];
					retval = ourValue.Equals(otherValue);
					if (false == retval) break;
				}
			}

			return retval;
		}

		#endregion Class Methods

		#region Instance Methods

		/// <summary>
		/// Copies through the copy constructor and returns the result as object, to fit the base
		/// override.
		/// </summary>
		public override object Clone() => new FeederTest(this);

		/// <summary>
		/// Writes into the same dictionary as the base class, after the base fields. The key
		/// strings, including the literal single-letter keys, determine the shape of the output, so
		/// changing one changes the serialized form.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			var builder = new JsonSerializationBuilder(writer);
			// The base entries are written first, then the chain adds this class's fields to the
			// same writer.
			base.Write(writer);
			builder.AddEntry(JsonKeyAdditionalConfigurationData, _additionalConfigurationData, null)
				.AddEntry(JsonKeyApiPostUrlRealTime, _apiPostUrlRealTime, null)
				.AddEntry(JsonKeyApiPostUrlRealTimeFormatType, (long)_apiPostUrlRealTimeFormatType, 0L)
				.AddEntry(JsonKeyApiPostUrlRealTimeNumOfAttemptsBeforeAlert, _apiPostUrlRealTimeNumOfAttemptsBeforeAlert, (byte)0)
				.AddEntry(JsonKeyApiPushTemplateRealTimeId, _apiPushTemplateRealTimeId, null)
				.AddEntry(JsonKeyApiTransactionScriptType, (long?)_apiTransactionScriptType, null)
				.AddEntry(JsonKeyApplicationVersionId, _applicationVersionId, null)
				.AddEntry(JsonKeyApplicationVersionType, (long?)_applicationVersionType, null)
				.AddEntry(JsonKeyAuthenticationMethodTypeId, _authenticationMethodTypeId, (byte)0)
				.AddEntry(JsonKeyAuthenticationPassword, _authenticationPassword, null)
				.AddEntry(JsonKeyAuthenticationPasswordKey, _authenticationPasswordKey, null)
				.AddEntry(JsonKeyCaptureSnapshotFilmStripFreq, _captureSnapshotFilmStripFreq, (short)0)
				.AddEntry("C", _certificateData, null)
				.AddEntry(JsonKeyCertificateIsActive, CertificateIsActive, false)
				.AddEntry(JsonKeyCertificateThumbprint, _certificateThumbprint, null)
				.AddEntry(JsonKeyCrossLevelTestBitFlags, _crossLevelTestBitFlags, 0)
				.AddEntry(JsonKeyContinuousFrequencyMSec, ContinuousFrequencyMSec, null)
				.AddEntry(JsonKeyDataWebhookPushApiEndpointId, DataWebhookPushApiEndpointId, 0)
				.AddEntryAsList(JsonKeyDictionarySyntheticLocationIds, _dictionarySyntheticLocationIds, null)
				.AddEntry(JsonKeyDisplayTestType, (long)_displayTestType, 0L)
				.AddEntry(JsonKeyDnsQueryAttempts, DnsQueryAttempts, null)
				.AddEntry(JsonKeyDnsQueryTimeout, DnsQueryTimeout, null)
				.AddEntry(JsonKeyDnsQueryTypeId, _dnsQueryTypeId, (ushort)0)
				.AddEntry(JsonKeyDscpValue, _dscpValue, null)
				.AddEntry(JsonKeyEcnValue, _ecnValue, null)
				.AddEntry(JsonKeyEmulatedPlusUserAgentType, _emulatedPlusUserAgentType, (short)0)
				.AddEntry(JsonKeyEndTime, _endTime, default(DateTime))
				.AddEntry(JsonKeyFileReferenceId, _fileReferenceId, null)
				.AddEntry(JsonKeyFtpTestBitFlags, _ftpTestBitFlags, 0)
				.AddEntry("F", _ftpTestUploadFileSize, 0)
				.AddEntry("H", _height, (short)0)
				.AddEntry(JsonKeyHttpMethodTypeId, _httpMethodTypeId, (byte)0)
				.AddEntry(JsonKeyHttpSettings, HttpSettingsId, (byte)0)
				.AddEntry(JsonKeyIsSelfZonePatternInRegexFormat, _isSelfZonePatternInRegexFormat, false)
				.AddEntry(JsonKeyLastHopProbeCount, _lastHopProbeCount, (byte)0)
				.AddEntry(JsonKeyListAuthenticationIds, (ICollection)_listAuthenticationIds, null)
				.AddEntry(JsonKeyListProxyConfigIds, (ICollection)_listProxyConfigIds, null)
				.AddEntry(JsonKeyListCustomTestDataElementIds, (ICollection)_listCustomTestDataElementIds, null)
				.AddEntry(JsonKeyListRequestHeaders, (ICollection)_listRequestHeaders, null)
				.AddEntry(JsonKeyListSyntheticLocationGroupIds, (ICollection)_listSyntheticLocationGroupIds, null)
				.AddEntry(JsonKeyListTargetedPopulationIds, (ICollection)_listTargetedPopulationIds, null)
				.AddEntry(JsonKeyPingsPerHop, _pingsPerHop, (byte)0)
				.AddEntry(JsonKeyPlaybackTime, PlaybackTime, null)
				.AddEntry(JsonKeyMaintenanceScheduleId, _maintenanceScheduleId, 0)
				.AddEntry("M", _maxStepRuntimeSecOverride, (short)0)
				.AddEntry(JsonKeyMiniHarGzip, _miniHarGzip, null)
				.AddEntry(JsonKeyPingAttempts, _pingAttempts, null)
				.AddEntry(JsonKeyPingBufferSize, _pingBufferSize, null)
				.AddEntry(JsonKeyPingOverride, _pingOverride, null)
				.AddEntry(JsonKeyPublicKeyThumbprint, _publicKeyThumbprint, null)
				.AddEntry(JsonKeyPublishMessage, _publishMessage, null)
				.AddEntry(JsonKeyPublishTopic, _publishTopic, null)
				.AddEntry(JsonKeyRealUserUrl, _realUserUrl, null)
				.AddEntry(JsonKeyRequestPostData, _requestPostData, null)
				.AddEntry("R", (long)_requestPostDataFormatType, 0L)
				.AddEntry(JsonKeyRoundRobinAmount, _roundRobinAmount, (byte)0)
				.AddEntry(JsonKeyRoundRobinType, (long)_roundRobinType, 0L)
				.AddEntry(JsonKeyRunMinuteBitFlags, _runMinuteBitFlags, 0L)
				.AddEntry(JsonKeySelfZonePattern, _selfZonePattern, null)
				.AddEntry("S", _selfZoneRegexFlags, null)
				.AddEntry(JsonKeyStartTime, _startTime, default(DateTime))
				.AddEntry(JsonKeySubscribeTopic, _subscribeTopic, null)
				.AddEntry(JsonKeyTestBitFlags, _testBitFlags, 0L)
				.AddEntry(JsonKeyTestScheduleId, _testScheduleId, 0)
				.AddEntry(JsonKeyTestTypeId, _testTypeId, (byte)0)
				.AddEntry(JsonKeyTestVersion, _testVersion, (byte)1)
				.AddEntry(JsonKeyThresholdForContinuousFailingHops, _thresholdForContinuousFailingHops, (byte)0)
				.AddEntry("U", _url, null)
				.AddEntry(JsonKeyUtilizeCustomTestDataSettingTypeId, _utilizeCustomTestDataSettingTypeId, (byte)0)
				.AddEntry(JsonKeyUtilizeAdvancedSettingTypeId, _utilizeAdvancedSettingTypeId, (byte)0)
				.AddEntry(JsonKeyUtilizeRequestSettingTypeId, _utilizeRequestSettingTypeId, (byte)0)
				.AddEntry(JsonKeyUtilizeScheduleSettingTypeId, _utilizeScheduleSettingTypeId, (byte)0)
				.AddEntry(JsonKeyVersionFull, _versionFull, (byte)0)
				.AddEntry(JsonKeyWaitForNoRequestOverride, _waitForNoRequestOverride, (short)0)
				.AddEntry("W", _width, (short)0)
				.AddEntry(JsonKeyListBulkUrls, (ICollection)_listBulkUrls, null);

			// When flagged, the user name is encrypted with the password key at write time and
			// stored under its own key in place of the plain name. Exceptions are requested, but
			// EncryptUserName catches and logs them, tagged "test" and this Id, so a failure
			// writes a null entry.
			if (_hasEncryptedUserName)
			{
				builder.AddEntry(JsonKeyAuthenticationEncryptedUserName,
					EncryptUserName(AuthenticationUserName,
						AuthenticationPasswordKey, false,"test", Id), null);
			}
			else builder.AddEntry(JsonKeyAuthenticationUserName, _authenticationUserName, null);
		}

		#endregion Instance Methods
	}
}
