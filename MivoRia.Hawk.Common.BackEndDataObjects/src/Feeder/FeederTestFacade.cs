/*
 * Fills a feeder test with random values for tests and offers a few read-only helpers used at run
 * time. Randomize first resets every versioned field to a default, then walks a staircase of
 * nested checks on _versionFull, where each level needs the one before it. Many draws also depend
 * on the monitor type bits, the test type or values drawn just before them. The helpers check
 * whether a timestamp falls in the start/end window, test numbered bits in the FTP, test and
 * cross-level flag fields, divide a run frequency across bulk URLs, and look up the parent feeder
 * client through the division and client singletons.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    using Core = MivoRia.Common.Core;

    public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest
    {
        #region Operations

        /// <summary>
        /// Draws each value from the parameters dictionary by key, so a test can pin or limit any
        /// field. Draws happen in a fixed order, and some are guarded by short-circuit checks, so
        /// reordering lines changes which random values land in which fields.
        /// </summary>
        public override void Randomize(IDictionary<string, Core.Randomize.RandomizeParameter> parameters)
        {
            // Runs first, so whatever the base class randomizes is in place before the
            // monitor-type checks further down read their state.
            base.Randomize(parameters);
            // The version drawn here decides how far the staircase of checks further down goes,
            // and with it which fields get random values and which keep their defaults.
            VersionFull = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeVersionFull);
            // A non-zero value here makes the credential block near the end create a user name and
            // an encrypted password. A zero value clears them.
            _authenticationMethodTypeId = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeAuthenticationMethodTypeId);
            _httpMethodTypeId = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeHttpMethodTypeId);
            _testTypeId = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeTestTypeId);
            _utilizeRequestSettingTypeId = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeUtilizeRequestSettingTypeId);
            _utilizeScheduleSettingTypeId = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeUtilizeScheduleSettingTypeId);
            _testVersion = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeTestVersion);
            // End and start times are drawn separately, so nothing here forces start to come
            // before end. IsValidRuntime treats whatever pair results as its window.
            _endTime = Core.Randomize.RandomizeUtility.RandomDateTime(parameters, RandomizeEndTime);
            _startTime = Core.Randomize.RandomizeUtility.RandomDateTime(parameters, RandomizeStartTime);
            _maintenanceScheduleId = Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeMaintenanceScheduleId);
            _testScheduleId = Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeTestScheduleId);
            _runMinuteBitFlags = Core.Randomize.RandomizeUtility.RandomLong(parameters, RandomizeRunMinuteBitFlags);
            _roundRobinAmount = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeRoundRobinAmount);
            // These assignments reset every versioned field to its default, so a reused instance
            // doesn't keep values from an earlier call when the new version is too low to reach
            // that field's block.
            _apiPostUrlRealTime = null;
            _apiPostUrlRealTimeFormatType = AvailableApiPostFormatType.Disabled;
            _apiPushTemplateRealTimeId = null;
            _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = 0;
            // Versions above 10 draw the test flags as a long. Older versions draw an int, which
            // keeps their flags within the low 32 bits that HasTestFlag checks.
            if (_versionFull > 10) _testBitFlags = Core.Randomize.RandomizeUtility.RandomLong(parameters, RandomizeTestBitFlags);
            else _testBitFlags = Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeTestBitFlags);
            _ftpTestBitFlags = 0;
            _ftpTestUploadFileSize = 0;
            _captureSnapshotFilmStripFreq = 0;
            ContinuousFrequencyMSec = null;
            _pingOverride = null;
            _crossLevelTestBitFlags = 0;
            _dnsQueryTypeId = 0;
            _roundRobinType = AvailableRoundRobinType.Disabled;
            _emulatedPlusUserAgentType = 0;
            _miniHarGzip = null;
            _requestPostDataFormatType = AvailableTextFormatType.Disabled;
            _additionalConfigurationData = null;
            _width = 0;
            _height = 0;
            _pingAttempts = null;
            _pingBufferSize = null;
            _waitForNoRequestOverride = 0;
            _certificateData = null;
            CertificateIsActive = false;
            _certificateThumbprint = null;
            _maxStepRuntimeSecOverride = 0;
            _displayTestType = AvailableDisplayTestType.Pinned;
            _selfZonePattern = null;
            _isSelfZonePatternInRegexFormat = false;
            _selfZoneRegexFlags = null;
            _listAuthenticationIds = null;
            _listProxyConfigIds = null;
            _publicKeyThumbprint = null;
            _publishMessage = null;
            _publishTopic = null;
            _subscribeTopic = null;
            // Unlike most resets this default is 1, not 0 or null. Only versions above 23 draw a
            // value for it.
            _utilizeAdvancedSettingTypeId = 1;
            _listBulkUrls = null;
            _applicationVersionId = null;
            _applicationVersionType = null;
            _apiTransactionScriptType = null;
            HttpSettingsId = 0;
            DnsQueryAttempts = null;
            DnsQueryTimeout = null;
            _dscpValue = null;
            _ecnValue = null;
            PlaybackTime = null;
            DataWebhookPushApiEndpointId = 0;
            // Each nested level needs every level above it, so version N turns on every block
            // whose threshold is below N. For example, version 11 passes the 9 check and gets
            // width and height, but stops at the 11 check and gets no ping attempts. Version 12
            // gets both. Versions 18 and 19 behave the same because the next check is 19.
            if (_versionFull > 1)
            {
                // FTP flags are drawn only for FTP monitor types. Every other type keeps the zero
                // set above.
                if (AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticFtp))
                {
                    _ftpTestBitFlags = Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeFtpTestBitFlags);
                    // HasFtpTestFlag reads the _ftpTestBitFlags just drawn on the line before, so
                    // these two lines must keep this order. The upload size is drawn only when the
                    // UploadFile bit came up.
                    if (HasFtpTestFlag(AvailableFtpTestFlag.UploadFile)) _ftpTestUploadFileSize = Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeFtpTestUploadFileSize);
                }

                if (_versionFull > 2)
                {
                    _captureSnapshotFilmStripFreq = Core.Randomize.RandomizeUtility.RandomShort(parameters, RandomizeCaptureSnapshotFilmStripFreq);
                    if (_versionFull > 3)
                    {
                        // The override is a host name built from a random string and is set only
                        // when the boolean draw is true. Otherwise it stays null.
                        if (Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasPingOverride))
                            _pingOverride = string.Format(CultureInfo.InvariantCulture, "www.{0}.com",
                                Core.Randomize.RandomizeUtility.RandomString(parameters, RandomizePingOverride));

                        if (_versionFull > 4)
                        {
                            _crossLevelTestBitFlags = Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeCrossLevelTestBitFlags);

                            if (_versionFull > 5)
                            {
                                _dnsQueryTypeId = Core.Randomize.RandomizeUtility.RandomUShort(parameters, RandomizeDnsQueryTypeId);

                                if (_versionFull > 6)
                                {
                                    _roundRobinType = (AvailableRoundRobinType) Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeRoundRobinType);

                                    if (_versionFull > 7)
                                    {
                                        // The user agent type and the mini HAR are drawn here only
                                        // for emulated-plus monitor types.
                                        if (SyntheticUtility.HasMonitorTypeEmulatedPlus(MonitorTypeBitFlags))
                                        {
                                            _emulatedPlusUserAgentType = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeEmulatedPlusUserAgentTypeId);

                                            RandomizeMiniHarGzip(parameters);
                                        }

                                        if (_versionFull > 8)
                                        {
                                            // The post data format is drawn only for port monitor
                                            // types. The encoding switch near the end uses it, so
                                            // for other types the post data stays as plain text.
                                            if (AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPort))
                                                _requestPostDataFormatType = (AvailableTextFormatType)Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeRequestPostDataFormatType);

                                            // Goes through the AdditionalConfigurationData
                                            // property rather than the field, and only for DNS
                                            // monitor types.
                                            if (AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticDns))
                                                AdditionalConfigurationData = Core.Randomize.RandomizeUtility.RandomString(parameters, RandomizeAdditionalConfigurationData);

                                            if (_versionFull > 9)
                                            {
                                                _width = Core.Randomize.RandomizeUtility.RandomShort(parameters, RandomizeWidth);
                                                _height = Core.Randomize.RandomizeUtility.RandomShort(parameters, RandomizeHeight);

                                                if (_versionFull > 11)
                                                {
                                                    _pingAttempts = Core.Randomize.RandomizeUtility.RandomShort(parameters, RandomizePingAttempts);

                                                    // A drawn value of zero or less means no setting, so
                                                    // it becomes null. For example, -3 becomes null and
                                                    // 5 stays 5. The buffer size below follows the same
                                                    // rule.
                                                    if (0 >= _pingAttempts) _pingAttempts = null;

                                                    _pingBufferSize = Core.Randomize.RandomizeUtility.RandomShort(parameters, RandomizePingBufferSize);

                                                    if (0 >= _pingBufferSize) _pingBufferSize = null;

                                                    if (_versionFull > 13)
                                                    {
                                                        // Negative draws are clamped to zero, so -7 is
                                                        // stored as 0 and 12 stays 12.
                                                        _waitForNoRequestOverride = Math.Max((short) 0, Core.Randomize.RandomizeUtility.RandomShort(parameters, RandomizeWaitForNoRequestOverride));

                                                        if (_versionFull > 14)
                                                        {
                                                            // The bitwise AND is non-zero only when the monitor
                                                            // type has a certificate-capable HTTP bit. Because
                                                            // of short-circuiting, the boolean draw is used only
                                                            // in that case. The certificate bytes are the UTF-8
                                                            // encoding of a random string.
                                                            if (0L < (MonitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticHttpBasedWithCertificate)
                                                                && Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasCertificateData))
                                                                _certificateData = System.Text.Encoding.UTF8.GetBytes(Core.Randomize.RandomizeUtility.RandomString(parameters, RandomizeCertificateData));

                                                            if (_versionFull > 15)
                                                            {
                                                                // Goes through the property, not the
                                                                // _maxStepRuntimeSecOverride field that was reset
                                                                // above.
                                                                MaxStepRuntimeSecOverride = Core.Randomize.RandomizeUtility.RandomShort(parameters, RandomizeMaxStepRuntimeSecOverride);

                                                                if (_versionFull > 16)
                                                                {
                                                                    _displayTestType = (AvailableDisplayTestType)Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeDisplayTestType);

                                                                    if (_versionFull > 17)
                                                                    {
                                                                        // The format type decides the next two draws, so it
                                                                        // must be set before them.
                                                                        _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType) Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeApiPostUrlRealTimeFormatType);

                                                                        // A URL is built only when posting is enabled. With
                                                                        // Disabled it stays null from the reset.
                                                                        if (_apiPostUrlRealTimeFormatType != AvailableApiPostFormatType.Disabled) _apiPostUrlRealTime = string.Format(CultureInfo.InvariantCulture, "https://api.{0}.com",
                                                                                Core.Randomize.RandomizeUtility.RandomString(parameters, RandomizeApiPostUrlRealTime));

                                                                        // A template id is drawn only for the
                                                                        // HawkApertureRealTimeAlerts format. For other
                                                                        // formats it stays null.
                                                                        if (_apiPostUrlRealTimeFormatType == AvailableApiPostFormatType.HawkApertureRealTimeAlerts) _apiPushTemplateRealTimeId = Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeApiPushTemplateAlertsId);

                                                                        // Drawn for every format type, including Disabled.
                                                                        ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = Core.Randomize.RandomizeUtility
                                                                            .RandomByte(parameters, RandomizeApiPostUrlRealTimeNumOfAttemptsBeforeAlert);

                                                                        if (_versionFull > 19)
                                                                        {
                                                                            // The pattern, the regex flag and the regex flags
                                                                            // are drawn on their own, so a test may get regex
                                                                            // flags while the pattern is not in regex format.
                                                                            SelfZonePattern = Core.Randomize.RandomizeUtility
                                                                                .RandomString(parameters, RandomizeSelfZonePattern);

                                                                            _isSelfZonePatternInRegexFormat = Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeIsSelfZonePatternInRegexFormat);

                                                                            _selfZoneRegexFlags = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeSelfZoneRegexFlags);

                                                                            if (_versionFull > 21)
                                                                            {
                                                                                // Publish and subscribe fields are filled only for
                                                                                // the MqttSubscriber monitor type.
                                                                                if (SyntheticUtility.HasMonitorType(MonitorTypeBitFlags, AvailableMonitorType.MqttSubscriber))
                                                                                {
                                                                                    PublishMessage = Core.Randomize.RandomizeUtility.RandomString(parameters, RandomizePublishMessage);

                                                                                    PublishTopic = Core.Randomize.RandomizeUtility.RandomString(parameters, RandomizePublishTopic);

                                                                                    SubscribeTopic = Core.Randomize.RandomizeUtility.RandomString(parameters, RandomizeSubscribeTopic);
                                                                                }

                                                                                if (_versionFull > 23)
                                                                                {
                                                                                    _utilizeAdvancedSettingTypeId = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeUtilizeAdvancedSettingTypeId);

                                                                                    if (_versionFull > 24)
                                                                                    {
                                                                                        // Above version 24 the user agent type is drawn
                                                                                        // again as a short, and the mini HAR is randomized
                                                                                        // for every monitor type. Both replace what the
                                                                                        // version 8 block set.
                                                                                        _emulatedPlusUserAgentType = Core.Randomize.RandomizeUtility.RandomShort(parameters, RandomizeEmulatedPlusUserAgentTypeId);

                                                                                        RandomizeMiniHarGzip(parameters);

                                                                                        if (_versionFull > 25)
                                                                                        {
                                                                                            // Fills the bulk URL list only when _testTypeId is
                                                                                            // 3. Its item and count keys are passed directly,
                                                                                            // not looked up in parameters.
                                                                                            if (_testTypeId == 3) Core.Randomize.RandomizeUtility.RandomizeStringList(ref _listBulkUrls, RandomizeBulkUrl, RandomizeCountBulkUrls);

                                                                                            if (_versionFull > 26)
                                                                                            {
                                                                                                // Applies only to browser, Chrome or streaming
                                                                                                // monitor types.
                                                                                                if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(MonitorTypeBitFlags,
                                                                                                    SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserChromeOrStreaming))
                                                                                                {
                                                                                                    _applicationVersionType = (AvailableApplicationVersionType) Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeApplicationVersionType);

                                                                                                    // An id is kept only for the Specific version type.
                                                                                                    // Any other type clears it.
                                                                                                    if (_applicationVersionType == AvailableApplicationVersionType.Specific)
                                                                                                        _applicationVersionId = Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeApplicationVersionId);
                                                                                                    else _applicationVersionId = null;
                                                                                                }

                                                                                                if (_versionFull > 27)
                                                                                                {
                                                                                                    // Both thumbprints are random binary values cast to
                                                                                                    // byte arrays and are set only for SSL monitors.
                                                                                                    if (SyntheticUtility.HasMonitorType(MonitorTypeBitFlags, AvailableMonitorType.Ssl))
                                                                                                    {
                                                                                                        CertificateThumbprint = (byte[]) Core.Randomize.RandomizeUtility.RandomBinary(parameters, RandomizeCertificateThumbprint);

                                                                                                        PublicKeyThumbprint = (byte[]) Core.Randomize.RandomizeUtility.RandomBinary(parameters, RandomizePublicKeyThumbprint);
                                                                                                    }

                                                                                                    if (_versionFull > 28)
                                                                                                    {
                                                                                                        // The script type is drawn only for transactional
                                                                                                        // tests. Otherwise it stays null from the reset.
                                                                                                        if (IsTransactionalTest) _apiTransactionScriptType = (AvailableApiTransactionScriptType) Core.Randomize.RandomizeUtility.RandomByte(parameters,
                                                                                                            RandomizeApiTransactionScriptType);

                                                                                                        if (_versionFull > 29)
                                                                                                        {
                                                                                                            // The file reference id is assigned only when the
                                                                                                            // boolean draw is true.
                                                                                                            if (Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasFileReferenceId))
                                                                                                                _fileReferenceId = Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeFileReferenceId);

                                                                                                            if (_versionFull > 30)
                                                                                                            {
                                                                                                                // TryGetValue supplies the id parameters and the
                                                                                                                // count parameters taken from the dictionary.
                                                                                                                Core.Randomize.RandomizeUtility.RandomizeNumericList(ref _listTargetedPopulationIds,
                                                                                                                    Core.Randomize.RandomizeUtility.TryGetValue(parameters, RandomizeTargetedPopulationsIds),
                                                                                                                    Core.Randomize.RandomizeUtility.TryGetValue(parameters, RandomizeCountTargetedPopulationIds));

                                                                                                                if (_versionFull > 31)
                                                                                                                {
                                                                                                                    // Versions below 35 always get a DSCP value, and
                                                                                                                    // short-circuiting skips the boolean draw. From 35
                                                                                                                    // on the boolean decides. For example, version 33
                                                                                                                    // always sets it, while version 36 sets it only if
                                                                                                                    // the draw is true.
                                                                                                                    if (VersionFull < 35 || Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasDscpValue)) 
                                                                                                                        _dscpValue = Core.Randomize.RandomizeUtility.RandomByte(RandomizeDscpValue);

                                                                                                                    // This and the next two draws use the overload that
                                                                                                                    // takes only the key, not the parameters dictionary.
                                                                                                                    _lastHopProbeCount = Core.Randomize.RandomizeUtility.RandomByte(RandomizeLastHopProbeCount);
                                                                                                                    _pingsPerHop = Core.Randomize.RandomizeUtility.RandomByte(RandomizePingsPerHop);
                                                                                                                    _thresholdForContinuousFailingHops = Core.Randomize.RandomizeUtility.RandomByte(RandomizeThresholdForContinuousFailingHops);

                                                                                                                    if (_versionFull > 32)
                                                                                                                    {
                                                                                                                        // Authentication ids are drawn the same way as the
                                                                                                                        // population ids above: id and count parameters
                                                                                                                        // looked up by key.
                                                                                                                        Core.Randomize.RandomizeUtility.RandomizeNumericList(ref _listAuthenticationIds, 
                                                                                                                            Core.Randomize.RandomizeUtility.TryGetValue(parameters, RandomizeAuthenticationIds), 
                                                                                                                            Core.Randomize.RandomizeUtility.TryGetValue(parameters, RandomizeCountAuthentications));

                                                                                                                        if (_versionFull > 33)
                                                                                                                        {
                                                                                                                            // Goes through the HttpSettingsId property and
                                                                                                                            // overwrites the zero set during the reset.
                                                                                                                            HttpSettingsId = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeHttpSettingsId);

                                                                                                                            // The check reads the VersionFull property instead
                                                                                                                            // of _versionFull, unlike the levels around it.
                                                                                                                            if (VersionFull > 34)
                                                                                                                            {
                                                                                                                                ContinuousFrequencyMSec = Core.Randomize.RandomizeUtility.RandomShort(parameters, RandomizeContinuousFrequencyMSec);

                                                                                                                                if (_versionFull > 35)
                                                                                                                                {
	                                                                                                                                // The ECN value is set only when the boolean draw is
	                                                                                                                                // true. Otherwise it stays null.
	                                                                                                                                if (Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasEcnValue)) _ecnValue = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeEcnValue);

	                                                                                                                                if (_versionFull > 36)
	                                                                                                                                {
		                                                                                                                                // Attempts and timeout each have their own boolean
		                                                                                                                                // draw, so either one may be left null.
		                                                                                                                                if (Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasDnsQueryAttempts)) DnsQueryAttempts = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeDnsQueryAttempts);

		                                                                                                                                if (Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasDnsQueryTimeout)) DnsQueryTimeout = Core.Randomize.RandomizeUtility.RandomShort(parameters, RandomizeDnsQueryTimeout);

		                                                                                                                                if (_versionFull > 37)
		                                                                                                                                {
			                                                                                                                                // Drawn with the overload that takes only the key.
			                                                                                                                                PlaybackTime = Core.Randomize.RandomizeUtility.RandomByte(RandomizePlaybackTime);

			                                                                                                                                if (_versionFull > 38)
			                                                                                                                                {
				                                                                                                                                // Also drawn with the key-only overload. The reset
				                                                                                                                                // above set false.
				                                                                                                                                CertificateIsActive = Core.Randomize.RandomizeUtility.RandomBoolean(RandomizeCertificateIsActive);

				                                                                                                                                if (_versionFull > 39)
				                                                                                                                                {
					                                                                                                                                // Proxy config ids follow the same id and count
					                                                                                                                                // pattern as the other numeric lists.
					                                                                                                                                Core.Randomize.RandomizeUtility.RandomizeNumericList(ref _listProxyConfigIds, 
						                                                                                                                                Core.Randomize.RandomizeUtility.TryGetValue(parameters, RandomizeProxyConfigIds), 
						                                                                                                                                Core.Randomize.RandomizeUtility.TryGetValue(parameters, RandomizeCountProxyConfigIds));

				                                                                                                                                    // Both conditions must hold, and short-circuiting
				                                                                                                                                    // means the boolean is drawn only above version 40.
				                                                                                                                                    // Otherwise the id stays at the 0 set during the
				                                                                                                                                    // reset.
				                                                                                                                                    if (_versionFull > 40 && Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeHasDataWebhookPushApiEndpointId))
						                                                                                                                                DataWebhookPushApiEndpointId = Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeDataWebhookPushApiEndpointId);
				                                                                                                                                }
			                                                                                                                                }
		                                                                                                                                }
	                                                                                                                                }
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Runs for every version. The number of headers is drawn first and passed to
            // RandomizeList.
            Core.Randomize.RandomizeUtility.RandomizeList(ref _listRequestHeaders, parameters, Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeCountRequestHeaders), true);

            // Location group ids and location ids, the latter a dictionary, are filled for every
            // version from their own id and count parameters.
            Core.Randomize.RandomizeUtility.RandomizeNumericList(ref _listSyntheticLocationGroupIds, 
                Core.Randomize.RandomizeUtility.TryGetValue(parameters, RandomizeSyntheticLocationGroupIds), 
                Core.Randomize.RandomizeUtility.TryGetValue(parameters, RandomizeCountSyntheticLocationGroupIds));

            Core.Randomize.RandomizeUtility.RandomizeNumericDictionary(ref _dictionarySyntheticLocationIds, 
                Core.Randomize.RandomizeUtility.TryGetValue(parameters, RandomizeSyntheticLocationIds), 
                Core.Randomize.RandomizeUtility.TryGetValue(parameters, RandomizeCountSyntheticLocationIds));

            // A non-zero authentication method gets a random user name and a password stored only
            // in encrypted form.
            if (_authenticationMethodTypeId != 0)
            {
                var authenticationPassword = Core.Randomize.RandomizeUtility
                    .RandomString(parameters, RandomizeAuthenticationPassword);

                // Encrypt returns the ciphertext and outputs the key through its out parameter.
                // The two fields are written together and must stay paired, since the stored
                // password is only usable with the key made in the same call.
                _authenticationPassword = SyntheticNode.SyntheticNodeTest.EncryptSymmetricRinjdael.Encrypt(authenticationPassword, out _authenticationPasswordKey);

                AuthenticationUserName = Core.Randomize.RandomizeUtility
                    .RandomString(parameters, RandomizeAuthenticationUserName);
            }
            else
            {
                // With no authentication method all three credential fields are cleared, so none
                // remain from an earlier call.
                _authenticationPassword = null;
                _authenticationPasswordKey = null;
                AuthenticationUserName = null;
            }

            // Both URLs are built from a random string placed in a fixed http host template.
            Url = string.Format(CultureInfo.InvariantCulture, "http://www.{0}.com",
                Core.Randomize.RandomizeUtility.RandomString(parameters, RandomizeUrl));

            RealUserUrl = string.Format(CultureInfo.InvariantCulture, "http://www.{0}.com",
                Core.Randomize.RandomizeUtility.RandomString(parameters, RandomizeRealUserUrl));

            // Set through the property. The encoding step below then works on the _requestPostData
            // field.
            RequestPostData = Core.Randomize.RandomizeUtility.RandomString(parameters, RandomizeRequestPostData);

            // Re-encodes only non-empty post data whose format type is not Disabled. The format
            // type can only be non-Disabled when the port branch of the version 8 block drew it.
            if(!string.IsNullOrEmpty(_requestPostData) && _requestPostDataFormatType != AvailableTextFormatType.Disabled)
            {
                var byteArray = System.Text.Encoding.UTF8.GetBytes(_requestPostData);

                switch (_requestPostDataFormatType)
                {
                    // For example, the text "AB" becomes "QUI=".
                    case AvailableTextFormatType.Base64:
                        _requestPostData = Convert.ToBase64String(byteArray);
                        break;
                    // The Text format turns the UTF-8 bytes into a hex string. Any format not
                    // listed here leaves the data unchanged.
                    case AvailableTextFormatType.Text:
                        _requestPostData = Core.Utility.StringUtility.ConvertByteArrayToHexString(byteArray);
                        break;
                }
            }

            // The existing list is emptied first, so its earlier ids don't carry into this draw.
            if (_listCustomTestDataElementIds != null) _listCustomTestDataElementIds.Clear();
            _utilizeCustomTestDataSettingTypeId = Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeUtilizeCustomTestDataSettingTypeId);
            Core.Randomize.RandomizeUtility.RandomizeNumericList(ref _listCustomTestDataElementIds, Core.Randomize.RandomizeUtility.TryGetValue(parameters, RandomizeCustomTestDataElementIds),
                Core.Randomize.RandomizeUtility.TryGetValue(parameters, RandomizeCountCustomTestDataElementIds));
        }

        /// <summary>
        /// Returns true when the timestamp is inside a start-inclusive, end-exclusive window, where
        /// DateTime.MinValue at either end means that end is open. For example, with start 10:00
        /// and end 11:00, 10:00 is valid and 11:00 is not. With both at MinValue every timestamp is
        /// valid. The method compares ticks only, so the caller must pass a time in the same kind
        /// as the stored values.
        /// </summary>
        public bool IsValidRuntime(DateTime utcTimestamp)
        {
            return (_startTime <= utcTimestamp || _startTime.Equals(DateTime.MinValue)) && (_endTime > utcTimestamp || _endTime.Equals(DateTime.MinValue));
        }

        /// <summary>
        /// Converts the enum to its byte value and uses the numbered-bit check below.
        /// </summary>
        public bool HasFtpTestFlag(AvailableFtpTestFlag flag)
        {
            return HasFtpTestFlag((byte)flag);
        }

        /// <summary>
        /// Flag numbers start at 1: flag n tests bit n-1, so flag 3 tests mask 4. Flag 0 is always
        /// false. Because the flags are an int, flags 1 to 32 are the meaningful range.
        /// </summary>
        public bool HasFtpTestFlag(byte flag)
        {
            return 0 < flag && 0 < (_ftpTestBitFlags & (1 << (flag - 1)));
        }

        /// <summary>
        /// Converts the enum to its byte value and uses the long-based check below.
        /// </summary>
        public bool HasTestFlag(AvailableTestFlag flag)
        {
            return HasTestFlag((byte)flag);
        }

        /// <summary>
        /// Same numbering as the FTP check but on a long, so flags 1 to 64 each map to their own
        /// bit. For example, flag 5 tests mask 16.
        /// </summary>
        public bool HasTestFlag(byte flag)
        {
            return 0 < flag && 0L < (_testBitFlags & (1L << (flag - 1)));
        }

        /// <summary>
        /// Passes the current cross-level bits to the two-argument overload.
        /// </summary>
        public bool HasCrossLevelTestFlag(AvailableCrossLevelTestFlag flag)
        {
            return HasCrossLevelTestFlag(_crossLevelTestBitFlags, flag);
        }
        /// <summary>
        /// The byte form passes the same field, so both forms read the same state.
        /// </summary>
        public bool HasCrossLevelTestFlag(byte flag)
        {
            return HasCrossLevelTestFlag(_crossLevelTestBitFlags, flag);
        }

        /// <summary>
        /// For bulk URL tests the run interval is split evenly across the URLs, so each URL gets
        /// one run per original interval. For example, 60000 ms across 7 URLs gives 8571.43, stored
        /// as 8571. Math.Round rounds midpoints to even, so 5 ms across 2 URLs gives 2. With one
        /// URL or none, or for other test types, the input comes back unchanged.
        /// </summary>
        public long GetRunFrequencyByBulkUrl(long runMSecs)
        {
            var runFrequencyMSecs = runMSecs;

            if (TestType == AvailableTestType.BulkUrlTest)
            {
                var numOfUrls = CountBulkUrls;

                if (numOfUrls > 1) runFrequencyMSecs = (long)Math.Round((double)runMSecs / numOfUrls);
            }

            return runFrequencyMSecs;
        }

        /// <summary>
        /// Finds the division for this test's DivisionId in the division singleton. The client is
        /// looked up by the division's ObjectId, cast to int, only when that division is marked as
        /// a parent client. It returns null when either singleton is missing, the division is not
        /// found, or the division is not a parent client.
        /// </summary>
        protected FeederClient GetFeederClient()
        {
            var feederDivision = FeederDivisionJob.Instance?[DivisionId];

            var feederClient = feederDivision?.IsParentClient == true ? FeederClientJob.Instance?[(int)feederDivision.ObjectId] : null;

            return feederClient;
        }

        #endregion
    }
}
