/*
 * Fills a feeder test with random values whose shape depends on a randomly drawn format version,
 * and answers questions about the test's run window, flag bits and run frequency. Randomize first
 * lets the base class randomize, then draws the version and the fields every version has. It then
 * resets most version-dependent fields to empty values and walks a chain of nested version
 * thresholds, where each deeper level adds more fields, often only for certain monitor types in
 * MonitorTypeBitFlags. After the chain, headers, location lists, credentials, URLs and post data
 * are drawn for every version. The flag helpers read the bit fields Randomize writes, and
 * GetFeederClient resolves a client through the division and client registries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Core.DataObjects;
using System.Globalization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>   Class for containing feeder test from the feeder implementor. </summary>
    ///
    /// <seealso cref="FeederTestFlyweight"/>
    /// <seealso cref="IFeederTest"/>
    public partial class FeederTest : FeederTestFlyweight, IFeederTest
    {
        #region Instance Methods        
        /// <summary>
        /// Overrides the base randomization, pulling every value from parameters by a key constant.
        /// The draws must stay in this order because later checks read fields written earlier in
        /// the same call, such as _ftpTestBitFlags, _testTypeId, _requestPostDataFormatType and
        /// _authenticationMethodTypeId.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Runs first so any state the base randomizes is in place before the checks below.
            // Those checks read members this method never sets, such as MonitorTypeBitFlags.
            base.Randomize(parameters);

            // Drawn before the other fields of this class because the version decides which nested
            // blocks below run. A higher version runs every block with a smaller threshold.
            VersionFull = RandomizeUtility.RandomByte(parameters, RandomizeVersionFull);

            // These type ids are drawn for every version. _testTypeId is read again in the chain,
            // where the value 3 enables bulk URLs, and _authenticationMethodTypeId decides near
            // the end whether credentials are created.
            _authenticationMethodTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAuthenticationMethodTypeId);
            _httpMethodTypeId = RandomizeUtility.RandomByte(parameters, RandomizeHttpMethodTypeId);
            _testTypeId = RandomizeUtility.RandomByte(parameters, RandomizeTestTypeId);
            _utilizeRequestSettingTypeId = RandomizeUtility.RandomByte(parameters, RandomizeUtilizeRequestSettingTypeId);
            _utilizeScheduleSettingTypeId = RandomizeUtility.RandomByte(parameters, RandomizeUtilizeScheduleSettingTypeId);
            _testVersion = RandomizeUtility.RandomByte(parameters, RandomizeTestVersion);

            // Start and end times feed IsValidRuntime, where DateTime.MinValue on either side
            // means no bound on that side.
            _endTime = RandomizeUtility.RandomDateTime(parameters, RandomizeEndTime);
            _startTime = RandomizeUtility.RandomDateTime(parameters, RandomizeStartTime);
            // Schedule ids and the run-minute flags are drawn for every version; the run-minute
            // flags use the full long range.
            _maintenanceScheduleId = RandomizeUtility.RandomInt(parameters, RandomizeMaintenanceScheduleId);
            _testScheduleId = RandomizeUtility.RandomInt(parameters, RandomizeTestScheduleId);
            _runMinuteBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeRunMinuteBitFlags);

            // The round-robin amount is drawn for every version. The real-time API post fields are
            // reset here and only refilled once the version passes 17.
            _roundRobinAmount = RandomizeUtility.RandomByte(parameters, RandomizeRoundRobinAmount);
            _apiPostUrlRealTime = default;
            _apiPostUrlRealTimeFormatType = default;
            _apiPushTemplateRealTimeId = default;
            _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = Byte.MinValue;

            // Versions above 10 draw the test flags from the long range; older ones draw from the
            // int range only. HasTestFlag reads the result.
            if (_versionFull > 10)
                _testBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeTestBitFlags);
            else
                _testBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeTestBitFlags);

            // From here to the version chain, fields that later versions introduce are set to
            // zero, null or false. Fields a low version never reaches then stay empty instead of
            // keeping values from an earlier call. Example: at version 5, _crossLevelTestBitFlags
            // (above 4) is drawn, while _dnsQueryTypeId (above 5) stays 0.
            _ftpTestBitFlags = 0;
            _ftpTestUploadFileSize = 0;
            _captureSnapshotFilmStripFreq = 0;
            ContinuousFrequencyMSec = null;


            // Nullable settings reset to null mean the setting is absent; the chain only fills
            // them when a random boolean or a gate allows it.
            _pingOverride = null;
            _crossLevelTestBitFlags = 0;
            _dnsQueryTypeId = 0;

            _roundRobinType = 0;
            _emulatedPlusUserAgentType = 0;

            // The mini HAR data is cleared here and is only filled again through
            // RandomizeMiniHarGzip inside the chain.
            _miniHarGzip = null;

            _requestPostDataFormatType = 0;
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

            _displayTestType = 0;

            _selfZonePattern = null;
            _isSelfZonePatternInRegexFormat = false;
            _selfZoneRegexFlags = null;

            // The authentication and proxy id lists are cleared to null and only rebuilt by
            // RandomizeNumericList above versions 32 and 39.
            _listAuthenticationIds = null;

            _listProxyConfigIds = null;

            _publicKeyThumbprint = null;

            _publishMessage = null;
            _publishTopic = null;
            _subscribeTopic = null;

            // Unlike its neighbours, this is reset to the TestLevel value rather than zero. It is
            // only redrawn above version 23.
            _utilizeAdvancedSettingTypeId = (byte)AvailableUtilizeAdvancedSettingType.TestLevel;

            _listBulkUrls = null;

            // Application version fields stay null unless a browser, Chrome or streaming monitor
            // type is targeted above version 26.
            _applicationVersionId = null;
            _applicationVersionType = null;

            _apiTransactionScriptType = null;

            // HttpSettingsId and DataWebhookPushApiEndpointId keep this 0 whenever their gate, or
            // for the webhook its random boolean, does not fire.
            HttpSettingsId = 0;

            DnsQueryAttempts = null;
            DnsQueryTimeout = null;

            _dscpValue = null;
            _ecnValue = null;
            PlaybackTime = null;
            DataWebhookPushApiEndpointId = 0;

            // Start of the version chain. Each nested level runs only when _versionFull exceeds
            // its threshold, so reaching a level means every outer one has run. No nested level
            // uses 10, 12, 18, 20 or 22 as its threshold.
            if (_versionFull > 1)
            {
                // FTP flags are only drawn when the monitor type bits include an FTP type.
                // Otherwise they keep the 0 set above.
                if (AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticFtp))
                {
                    _ftpTestBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeFtpTestBitFlags);

                    // Must follow the draw above because HasFtpTestFlag reads _ftpTestBitFlags.
                    // The upload size is only drawn when the Upload bit came up set, and stays 0
                    // otherwise.
                    if (HasFtpTestFlag(AvailableFtpTestFlag.Upload))
                        _ftpTestUploadFileSize = RandomizeUtility.RandomInt(parameters, RandomizeFtpTestUploadFileSize);
                }

                if (_versionFull > 2)
                {
                    // Film strip snapshot frequency is drawn for versions above 2 regardless of
                    // monitor type.
                    _captureSnapshotFilmStripFreq = RandomizeUtility.RandomShort(parameters, RandomizeCaptureSnapshotFilmStripFreq);

                    if (_versionFull > 3)
                    {

                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPingOverride))
                        {
                            _pingOverride = String.Format(CultureInfo.InvariantCulture, "www.{0}.com", RandomizeUtility.RandomString(parameters, RandomizePingOverride));
                        }


                        if (_versionFull > 4)
                        {
                            // Cross-level flags are drawn for every monitor type above version 4;
                            // HasCrossLevelTestFlag reads them.
                            _crossLevelTestBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeCrossLevelTestBitFlags);

                            if (_versionFull > 5)
                            {
                                // DNS query type is drawn above version 5 as an unsigned short,
                                // without a monitor-type check.
                                _dnsQueryTypeId = RandomizeUtility.RandomUShort(parameters, RandomizeDnsQueryTypeId);

                                if (_versionFull > 6)
                                {
                                    // The round-robin type comes from a random byte cast straight
                                    // to the enum.
                                    _roundRobinType = (AvailableRoundRobinType)RandomizeUtility.RandomByte(parameters, RandomizeRoundRobinType);

                                    if (_versionFull > 7)
                                    {
                                        // Only emulated-plus monitors get these two values at this
                                        // level. From version 25 on, both are drawn again further
                                        // down without the monitor-type check, replacing what this
                                        // block wrote.
                                        if (SyntheticUtility.HasMonitorTypeEmulatedPlus(MonitorTypeBitFlags))
                                        {
                                            _emulatedPlusUserAgentType = RandomizeUtility.RandomByte(parameters, RandomizeEmulatedPlusUserAgentTypeId);

                                            RandomizeMiniHarGzip(parameters);
                                        }

                                        if (_versionFull > 8)
                                        {
                                            // Post-data format is only drawn for port monitors. It
                                            // decides near the end of the method whether
                                            // RequestPostData is re-encoded as Base64 or hex.
                                            if (AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPort))
                                            {
                                                _requestPostDataFormatType = (AvailableTextFormatType)(byte)RandomizeUtility.RandomByte(parameters, RandomizeRequestPostDataFormatType);

                                            }

                                            // DNS monitors get random additional configuration
                                            // text, assigned through the property.
                                            if (AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticDns))
                                            {
                                                AdditionalConfigurationData = RandomizeUtility.RandomString(parameters, RandomizeAdditionalConfigurationData);
                                            }

                                            if (_versionFull > 9)
                                            {
                                                // Width and height are drawn above version 9 with no
                                                // monitor-type check.
                                                _width = RandomizeUtility.RandomShort(parameters, RandomizeWidth);
                                                _height = RandomizeUtility.RandomShort(parameters, RandomizeHeight);

                                                if (_versionFull > 11)
                                                {
                                                    // Non-positive draws become null, so each of these
                                                    // two settings is either a positive value or unset.
                                                    // A draw of 0 or -3 gives null; a draw of 4 stays 4.
                                                    _pingAttempts = RandomizeUtility.RandomShort(parameters, RandomizePingAttempts);
                                                    if (_pingAttempts <= 0)
                                                        _pingAttempts = null;

                                                    _pingBufferSize = RandomizeUtility.RandomShort(parameters, RandomizePingBufferSize);
                                                    if (_pingBufferSize <= 0)
                                                        _pingBufferSize = null;

                                                    if (_versionFull > 13)
                                                    {
                                                        // Negative draws are clamped to zero by Math.Max: -7
                                                        // becomes 0 and 12 stays 12.
                                                        _waitForNoRequestOverride = Math.Max((short)0, RandomizeUtility.RandomShort(parameters, RandomizeWaitForNoRequestOverride));

                                                        if (_versionFull > 14)
                                                        {
                                                            // The && short-circuits, so the random boolean is
                                                            // only drawn when the monitor bits intersect the
                                                            // HTTP-with-certificate mask. The certificate bytes
                                                            // are the UTF-8 encoding of random text.
                                                            if (0 < (MonitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticHttpBasedWithCertificate)
                                                            && RandomizeUtility.RandomBoolean(parameters, RandomizeHasCertificateData))
                                                            {
                                                                _certificateData = Encoding.UTF8.GetBytes(RandomizeUtility.RandomString(parameters, RandomizeCertificateData));

                                                            }
                                                            if (_versionFull > 15)
                                                            {
                                                                // The step runtime override is assigned through the
                                                                // property above version 15.
                                                                MaxStepRuntimeSecOverride = RandomizeUtility.RandomShort(parameters, RandomizeMaxStepRuntimeSecOverride);

                                                                if (_versionFull > 16)
                                                                {
                                                                    // The display test type is a random byte cast to the
                                                                    // enum.
                                                                    _displayTestType = (AvailableDisplayTestType)RandomizeUtility.RandomByte(parameters, RandomizeDisplayTestType);

                                                                    if (_versionFull > 17)
                                                                    {
                                                                        _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)RandomizeUtility.RandomByte(parameters, RandomizeApiPostUrlRealTimeFormatType);
                                                                        if (_apiPostUrlRealTimeFormatType != default)
                                                                            _apiPostUrlRealTime = String.Format(CultureInfo.InvariantCulture, "https://api.{0}.com", RandomizeUtility.RandomString(parameters, RandomizeApiPostUrlRealTime));

                                                                        if (_apiPostUrlRealTimeFormatType == AvailableApiPostFormatType.PushTemplate)
                                                                            _apiPushTemplateRealTimeId = RandomizeUtility.RandomInt(parameters, RandomizeApiPushTemplateAlertsId);

                                                                        // The attempts-before-alert count is drawn at this
                                                                        // level whatever format type came up, replacing the
                                                                        // Byte.MinValue reset.
                                                                        ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = RandomizeUtility.RandomByte(parameters, RandomizeApiPostUrlRealTimeNumOfAttemptsBeforeAlert);

                                                                        if (_versionFull > 19)
                                                                        {
                                                                            // Above version 19, the self zone pattern, its regex
                                                                            // switch and its regex flags are all drawn together.
                                                                            // The flags are drawn even when the pattern is not
                                                                            // marked as a regex.
                                                                            SelfZonePattern = RandomizeUtility.RandomString(parameters, RandomizeSelfZonePattern);
                                                                            _isSelfZonePatternInRegexFormat = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSelfZonePatternInRegexFormat);
                                                                            _selfZoneRegexFlags = RandomizeUtility.RandomByte(parameters, RandomizeSelfZoneRegexFlags);

                                                                            if (_versionFull > 21)
                                                                            {
                                                                                // Publish and subscribe texts are only set for
                                                                                // transactional synthetic monitors; other types keep
                                                                                // the null reset.
                                                                                if (SyntheticUtility.HasMonitorType(MonitorTypeBitFlags, AvailableMonitorType.TransactionalSynthetic))
                                                                                {
                                                                                    PublishMessage = RandomizeUtility.RandomString(parameters, RandomizePublishMessage);
                                                                                    PublishTopic = RandomizeUtility.RandomString(parameters, RandomizePublishTopic);
                                                                                    SubscribeTopic = RandomizeUtility.RandomString(parameters, RandomizeSubscribeTopic);
                                                                                }

                                                                                if (_versionFull > 23)
                                                                                {
                                                                                    // Replaces the TestLevel value the reset put here.
                                                                                    _utilizeAdvancedSettingTypeId = RandomizeUtility.RandomByte(parameters, RandomizeUtilizeAdvancedSettingTypeId);

                                                                                    if (_versionFull > 24)
                                                                                    {
                                                                                        // Move randomization below for v7 backcompat
                                                                                        _emulatedPlusUserAgentType = RandomizeUtility.RandomShort(parameters, RandomizeEmulatedPlusUserAgentTypeId);

                                                                                        // Drawn here for every monitor type with a short
                                                                                        // draw, overwriting the byte value from the
                                                                                        // version-8 block when that block ran.
                                                                                        RandomizeMiniHarGzip(parameters);

                                                                                        if (_versionFull > 25)
                                                                                        {
                                                                                            // Bulk URLs are only generated when the test type id
                                                                                            // drawn at the start is 3. Otherwise _listBulkUrls
                                                                                            // stays null from the reset.
                                                                                            if (_testTypeId == 3)
                                                                                                RandomizeUtility.RandomizeStringList(ref _listBulkUrls, RandomizeBulkUrl, RandomizeCountBulkUrls);

                                                                                            if (_versionFull > 26)
                                                                                            {
                                                                                                // Application version settings only apply to
                                                                                                // browser, Chrome or streaming monitor types.
                                                                                                if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(this.MonitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserChromeOrStreaming))
                                                                                                {
                                                                                                    _applicationVersionType = (AvailableApplicationVersionType)RandomizeUtility.RandomByte(parameters, RandomizeApplicationVersionType);
                                                                                                    // The nullable type was assigned just above, so
                                                                                                    // .Value is present. The id is drawn only when the
                                                                                                    // type says the id field carries an application
                                                                                                    // version id, and cleared otherwise.
                                                                                                    if (_applicationVersionType.Value == AvailableApplicationVersionType.ApplicationVersionIdFieldHasApplicationVersionId)
                                                                                                        _applicationVersionId = RandomizeUtility.RandomInt(parameters, RandomizeApplicationVersionId);
                                                                                                    else
                                                                                                        _applicationVersionId = null;
                                                                                                }

                                                                                                if (_versionFull > 27)
                                                                                                {
                                                                                                    // The four monitor types are combined into one mask
                                                                                                    // for the check. Both thumbprints are random binary
                                                                                                    // values.
                                                                                                    if (SyntheticUtility.HasMonitorType(MonitorTypeBitFlags, AvailableMonitorType.Dns
                                                                                                        | AvailableMonitorType.DnsTrace
                                                                                                        | AvailableMonitorType.HttpTrace
                                                                                                        | AvailableMonitorType.PingTrace))
                                                                                                    {
                                                                                                        CertificateThumbprint = RandomizeUtility.RandomBinary(parameters, RandomizeCertificateThumbprint);
                                                                                                        PublicKeyThumbprint = RandomizeUtility.RandomBinary(parameters, RandomizePublicKeyThumbprint);
                                                                                                    }

                                                                                                    if (_versionFull > 28)
                                                                                                    {
                                                                                                        // The script type is only drawn for transactional
                                                                                                        // tests and stays null for the rest.
                                                                                                        if (IsTransactionalTest)
                                                                                                            _apiTransactionScriptType = (AvailableApiTransactionScriptType)RandomizeUtility.RandomByte(parameters, RandomizeApiTransactionScriptType);

                                                                                                        if (_versionFull > 29)
                                                                                                        {
                                                                                                            // The file reference id is optional: it is drawn
                                                                                                            // only when the random boolean comes up true.
                                                                                                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasFileReferenceId))
                                                                                                                _fileReferenceId = RandomizeUtility.RandomInt(parameters, RandomizeFileReferenceId);

                                                                                                            if (_versionFull > 30)
                                                                                                            {
                                                                                                                // Numeric lists take two parameter entries, one for
                                                                                                                // the values and one for how many to generate. The
                                                                                                                // same pattern repeats for authentication, proxy,
                                                                                                                // location and custom data lists.
                                                                                                                RandomizeUtility.RandomizeNumericList<short>(ref _listTargetedPopulationIds,
                                                                                                                    RandomizeUtility.TryGetValue(parameters, RandomizeTargetedPopulationsIds),
                                                                                                                    RandomizeUtility.TryGetValue(parameters, RandomizeCountTargetedPopulationIds));

                                                                                                                if (_versionFull > 31)
                                                                                                                {
                                                                                                                    // For versions 32 to 34, the DSCP value is always
                                                                                                                    // drawn. From 35 on, the || lets a random boolean
                                                                                                                    // decide, and a false result leaves _dscpValue null.
                                                                                                                    // Example: version 33 passes on the first test and
                                                                                                                    // never draws the boolean.
                                                                                                                    if (_versionFull < 35 || RandomizeUtility.RandomBoolean(parameters, RandomizeHasDscpValue))
                                                                                                                        _dscpValue = RandomizeUtility.RandomByte(RandomizeDscpValue);

                                                                                                                    // The hop settings use the RandomByte overload that
                                                                                                                    // takes only the key, as do PlaybackTime and
                                                                                                                    // CertificateIsActive further down.
                                                                                                                    _lastHopProbeCount = RandomizeUtility.RandomByte(RandomizeLastHopProbeCount);

                                                                                                                    _pingsPerHop = RandomizeUtility.RandomByte(RandomizePingsPerHop);

                                                                                                                    _thresholdForContinuousFailingHops = RandomizeUtility.RandomByte(RandomizeThresholdForContinuousFailingHops);

                                                                                                                    if (_versionFull > 32)
                                                                                                                    {
                                                                                                                        RandomizeUtility.RandomizeNumericList(ref _listAuthenticationIds,
                                                                                                                        RandomizeUtility.TryGetValue(parameters, RandomizeAuthenticationIds),
                                                                                                                        RandomizeUtility.TryGetValue(parameters, RandomizeCountAuthentications));

                                                                                                                        if (_versionFull > 33)
                                                                                                                        {
                                                                                                                            // HTTP settings id is drawn as a byte above version
                                                                                                                            // 33, replacing the 0 reset.
                                                                                                                            HttpSettingsId = RandomizeUtility.RandomByte(parameters, RandomizeHttpSettingsId);

                                                                                                                            if (VersionFull > 34)
                                                                                                                            {
                                                                                                                                // Above version 34, continuous frequency gets a
                                                                                                                                // value; below that it stays null from the reset.
                                                                                                                                ContinuousFrequencyMSec = RandomizeUtility.RandomShort(parameters, RandomizeContinuousFrequencyMSec);

                                                                                                                                if (_versionFull > 35)
                                                                                                                                {
                                                                                                                                    // ECN is optional and stays null when the boolean
                                                                                                                                    // comes up false.
                                                                                                                                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasEcnValue))
                                                                                                                                        _ecnValue = RandomizeUtility.RandomByte(parameters, RandomizeEcnValue);

                                                                                                                                    if (_versionFull > 36)
                                                                                                                                    {
                                                                                                                                        // Each DNS query setting has its own random boolean,
                                                                                                                                        // so attempts and timeout can be present
                                                                                                                                        // independently; each stays null when its boolean is
                                                                                                                                        // false.
                                                                                                                                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDnsQueryAttempts))
                                                                                                                                            DnsQueryAttempts = RandomizeUtility.RandomByte(parameters, RandomizeDnsQueryAttempts);

                                                                                                                                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDnsQueryTimeout))
                                                                                                                                            DnsQueryTimeout = RandomizeUtility.RandomShort(parameters, RandomizeDnsQueryTimeout);

                                                                                                                                        if (_versionFull > 37)
                                                                                                                                        {
                                                                                                                                            // Playback time is drawn above version 37, replacing
                                                                                                                                            // the null reset.
                                                                                                                                            PlaybackTime = RandomizeUtility.RandomByte(RandomizePlaybackTime);


                                                                                                                                            if (_versionFull > 38)
                                                                                                                                            {
                                                                                                                                                // Above version 38, the certificate active switch is
                                                                                                                                                // drawn, replacing the false reset.
                                                                                                                                                CertificateIsActive = RandomizeUtility.RandomBoolean(RandomizeCertificateIsActive);

                                                                                                                                                if (_versionFull > 39)
                                                                                                                                                {
                                                                                                                                                    // Proxy config ids are rebuilt above version 39 from
                                                                                                                                                    // their value and count entries.
                                                                                                                                                    RandomizeUtility.RandomizeNumericList(ref _listProxyConfigIds,
                                                                                                                                                    RandomizeUtility.TryGetValue(parameters, RandomizeProxyConfigIds),
                                                                                                                                                    RandomizeUtility.TryGetValue(parameters, RandomizeCountProxyConfigIds));

                                                                                                                                                    if (_versionFull > 40)
                                                                                                                                                    {
                                                                                                                                                        // Only the deepest level, above version 40, can
                                                                                                                                                        // produce a nonzero webhook endpoint id, and only
                                                                                                                                                        // when its boolean comes up true.
                                                                                                                                                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDataWebhookPushApiEndpointId))
                                                                                                                                                            DataWebhookPushApiEndpointId = RandomizeUtility.RandomInt(parameters, RandomizeDataWebhookPushApiEndpointId);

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
            }

            // From here on, the draws run for every version and monitor type. Request headers are
            // random flyweight items, and their count comes from a separate random int.
            RandomizeUtility.RandomizeList<FeederAssociatedRequestHeaderFlyweight>(
                ref _listRequestHeaders, parameters,
                RandomizeUtility.RandomInt(parameters, RandomizeCountRequestHeaders), true);

            // Location group ids form a list, while location ids fill a dictionary; both take
            // value and count entries from parameters.
            RandomizeUtility.RandomizeNumericList(ref _listSyntheticLocationGroupIds,
                RandomizeUtility.TryGetValue(parameters, RandomizeSyntheticLocationGroupIds),
                RandomizeUtility.TryGetValue(parameters, RandomizeCountSyntheticLocationGroupIds));

            RandomizeUtility.RandomizeNumericDictionary(ref _dictionarySyntheticLocationIds,
                RandomizeUtility.TryGetValue(parameters, RandomizeSyntheticLocationIds),
                RandomizeUtility.TryGetValue(parameters, RandomizeCountSyntheticLocationIds));

            // Credentials exist only when an authentication method is set. A method id of 0 clears
            // the password, its key and the user name together.
            if (_authenticationMethodTypeId != 0)
                {
                string authPassword = RandomizeUtility.RandomString(parameters, RandomizeAuthenticationPassword);
                // Encrypt returns the ciphertext and writes the key it used through the out
                // parameter into _authenticationPasswordKey. The two fields are therefore always
                // replaced as a pair.
                _authenticationPassword = SyntheticNodeTest.EncryptSymmetricRinjdael.Encrypt(authPassword, out _authenticationPasswordKey);
                AuthenticationUserName = RandomizeUtility.RandomString(parameters, RandomizeAuthenticationUserName);
            }
            else
            {
                _authenticationPassword = null;
                _authenticationPasswordKey = null;
                AuthenticationUserName = null;
            }

            Url = String.Format(CultureInfo.InvariantCulture, "http://www.{0}.com", RandomizeUtility.RandomString(parameters, RandomizeUrl));
            RealUserUrl = String.Format(CultureInfo.InvariantCulture, "http://www.{0}.com", RandomizeUtility.RandomString(parameters, RandomizeRealUserUrl));

            RequestPostData = RandomizeUtility.RandomString(parameters, RandomizeRequestPostData);
            // Re-encoding only happens for a non-empty body whose format is not Plain. The check
            // and the switch work on the _requestPostData field.
            if (!String.IsNullOrEmpty(_requestPostData) && _requestPostDataFormatType != AvailableTextFormatType.Plain)
            {
                var byteRequestPostData = Encoding.UTF8.GetBytes(_requestPostData);
                // The body text is turned into UTF-8 bytes and replaced with their Base64 or hex
                // form. Any other format leaves the text as it is because the switch has no
                // default. Example: the text ab is bytes 0x61 0x62, which Base64 writes as YWI=.
                switch (_requestPostDataFormatType)
                {
                    case AvailableTextFormatType.Base64:
                        _requestPostData = Convert.ToBase64String(byteRequestPostData);
                        break;

                    case AvailableTextFormatType.Hex:
                        _requestPostData = StringUtility.ConvertByteArrayToHexString(byteRequestPostData);
                        break;
                }
            }

            // The ?. accepts a null list. Clearing it first means the refill below starts empty
            // rather than adding to earlier ids.
            _listCustomTestDataElementIds?.Clear();
            _utilizeCustomTestDataSettingTypeId = RandomizeUtility.RandomByte(parameters, RandomizeUtilizeCustomTestDataSettingTypeId);
            RandomizeUtility.RandomizeNumericList(ref _listCustomTestDataElementIds,
                RandomizeUtility.TryGetValue(parameters, RandomizeCustomTestDataElementIds),
                RandomizeUtility.TryGetValue(parameters, RandomizeCountCustomTestDataElementIds));
        }

        /// <summary>   Determines whether the test is valid runtime by checking in the given UTC. </summary>
        ///
        /// <param name="utcTimestamp"> The UTC timestamp. </param>
        ///
        /// <returns>
        /// <c>true</c> if [is valid runtime] [the specified UTC timestamp]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidRuntime(DateTime utcTimestamp)
        {
            // The start bound is inclusive, the end bound is exclusive, and DateTime.MinValue on
            // either side removes that bound. Example: start 10:00 and end 11:00 accept 10:00 and
            // 10:59 but reject 11:00; with both at MinValue, every timestamp passes.
            return (_startTime <= utcTimestamp || _startTime.Equals(DateTime.MinValue)) &&
                   (_endTime > utcTimestamp || _endTime.Equals(DateTime.MinValue));
        }

        public bool HasFtpTestFlag(AvailableFtpTestFlag flag)
        {
            // The enum overload converts the flag to its byte value and delegates to the byte
            // overload.
            return HasFtpTestFlag((byte)flag);
        }
        public bool HasFtpTestFlag(byte flag)
        {
            // Flag values are one-based bit positions, so flag 3 tests the mask 1 << 2 = 4. Flag 0
            // returns false before any shift happens.
            return 0 < flag && 0 < (_ftpTestBitFlags & (1 << (flag - 1)));
        }

        public bool HasTestFlag(AvailableTestFlag flag)
        {
            return HasTestFlag((byte)flag);
        }
        public bool HasTestFlag(byte flag)
        {
            // Same one-based rule on the long flags, with 1L so the shift stays in 64 bits; flag
            // 40 tests bit 39.
            return 0 < flag && 0L < (_testBitFlags & (1L << (flag - 1)));
        }

        public bool HasCrossLevelTestFlag(AvailableCrossLevelTestFlag flag)
        {
            // Both overloads pass this test's cross-level flags to a two-argument overload, which
            // does the bit test.
            return HasCrossLevelTestFlag(_crossLevelTestBitFlags, flag);
        }
        public bool HasCrossLevelTestFlag(byte flag)
        {
            return HasCrossLevelTestFlag(_crossLevelTestBitFlags, flag);
        }


        /// <summary>
        /// Try get Run Frequency by BulkUrl 
        /// </summary>
        public Int64 GetRunFrequencyByBulkUrl(Int64 runMSecs)
        {
            // Starts from the given period, so non-multi-URL tests, and multi-URL tests with zero
            // or one bulk URL, get it back unchanged.
            Int64 runFrequency = runMSecs;

            if (TestType == AvailableTestType.MultiURL) //test type 4
            {
                int cntOfBulkUrls = CountBulkUrls;
                // The period is split across the bulk URLs and rounded with Math.Round's default
                // to-even rule. Example: 60000 ms over 7 URLs is 8571.43, giving 8571; 5 ms over 2
                // URLs is 2.5, giving 2.
                if (cntOfBulkUrls > 1)
                    runFrequency = (Int64)(Math.Round((double)(runMSecs) / cntOfBulkUrls));
            }
            return runFrequency;
        }

        protected FeederClient GetFeederClient()
        {
            // Looks up the division by DivisionId. Each ?. turns a missing registry instance or
            // division into null instead of throwing.
            var feederDivision = FeederDivisionJob.Instance?[DivisionId];
            // Only a division flagged as a parent client leads to a client, looked up by the
            // division's ObjectId cast to int. Any other case, including a missing client
            // registry, yields null.
            var feederClient = feederDivision?.IsParentClient == true ? FeederClientJob.Instance?[(int)feederDivision.ObjectId] : null;
            return feederClient;
        }
        #endregion
    }
}
