/*
 * Checks an ISyntheticNodeTest against fixed bounds and throws on the first field that is out of
 * range. Validate walks the fields in a fixed order: lengths are capped with null counted as zero,
 * numeric and enum fields are held to inclusive ranges in which zero is usually exempt from the
 * lower bound, and nested dictionaries and lists are passed item by item to the seven child
 * validators injected through the constructor. Validation stops at the first exception, so the
 * order of the regions decides which error a caller sees when several fields are bad. Apart from
 * those validators the class holds no state.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    using System;
    using System.Collections.Generic;

    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

    internal class SyntheticNodeTestValidator
        : IValidator<ISyntheticNodeTest>
    {
        /// <summary>
        /// Returns normally when every check passes; otherwise it throws
        /// ArgumentOutOfRangeException, or ArgumentNullException when TestName is missing, and
        /// exceptions from the child validators propagate unchanged. The single string given to
        /// each exception becomes its ParamName, so text such as "Height &lt; 300" is carried there
        /// rather than as a custom message. A null value fails with NullReferenceException at the
        /// first property read, since nothing checks it beforehand.
        /// </summary>
        public void Validate(ISyntheticNodeTest value)
        {
            #region API_POST_URL_REAL_TIME
            // A null URL counts as length 0 and passes; a length of 1024 passes and 1025 throws.
            if ((value.ApiPostUrlRealTime?.Length ?? 0) > 1024)
            {
                throw new ArgumentOutOfRangeException("ApiPostUrlRealTime > 1024");
            }
            #endregion
            #region API_POST_URL_REAL_TIME_FORMAT_TYPE_ID
            // This only rejects negative casts such as (AvailableApiPostFormatType)(-1); None, the
            // default, is excluded by the first condition.
            if (value.ApiPostUrlRealTimeFormatType != default(AvailableApiPostFormatType) && value.ApiPostUrlRealTimeFormatType < AvailableApiPostFormatType.None)
            {
                throw new ArgumentOutOfRangeException("ApiPostUrlRealTimeFormatType < 0");
            }
            // The upper bound is Csv (4), so every named format from None to Csv is accepted and
            // (AvailableApiPostFormatType)5 throws.
            if (value.ApiPostUrlRealTimeFormatType > AvailableApiPostFormatType.Csv)
            {
                throw new ArgumentOutOfRangeException("ApiPostUrlRealTimeFormatType > 4");
            }
            #endregion
            #region API_POST_URL_REAL_TIME_NUM_OF_ATTEMPTS_BEFORE_ALERT
            if (value.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert != default(uint) && value.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert < 0)
            {
                throw new ArgumentOutOfRangeException("ApiPostUrlRealTimeNumOfAttemptsBeforeAlert < 0");
            }
            // Caps the attempt count at byte.MaxValue: 255 passes and 256 throws.
            if (value.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("ApiPostUrlRealTimeNumOfAttemptsBeforeAlert > byte.max");
            }
            #endregion
            #region API_TRANSACTION_SCRIPT_TYPE_ID
            // AvailableApiTransactionScriptType has no member for 0, yet 0, the default, passes
            // because the first condition excludes it; only negative values fail here.
            if (value.ApiTransactionScriptType != default(AvailableApiTransactionScriptType) && value.ApiTransactionScriptType < AvailableApiTransactionScriptType.Selenium)
            {
                throw new ArgumentOutOfRangeException("ApiTransactionScriptType < 1");
            }
            // Values above JavaScript (2) throw, so the accepted set is 0, Selenium and
            // JavaScript.
            if (value.ApiTransactionScriptType > AvailableApiTransactionScriptType.JavaScript)
            {
                throw new ArgumentOutOfRangeException("ApiTransactionScriptType > 2");
            }
            #endregion
            #region AUTHENTICATION_METHOD_TYPE_ID
            // The cast compares the enum's numeric value; 0 is exempt and any negative value
            // throws.
            if (value.AuthenticationMethodTypeId != default(AvailableAuthenticationMethodType) && (int)value.AuthenticationMethodTypeId < 0)
            {
                throw new ArgumentOutOfRangeException("AuthenticationMethodTypeId < 0");
            }
            // Accepts numeric values 0 through 7 inclusive; 8 throws.
            if ((int)value.AuthenticationMethodTypeId > 7)
            {
                throw new ArgumentOutOfRangeException("AuthenticationMethodTypeId > 7");
            }
            #endregion
            #region AUTHENTICATION_USER_NAME_ENCRYPTED
            // A null user name counts as length 0; lengths up to 256 pass.
            if ((value.AuthenticationUserNameEncrypted?.Length ?? 0) > 256)
            {
                throw new ArgumentOutOfRangeException("AuthenticationUserNameEncrypted > 256");
            }
            #endregion
            #region CAPTURE_SNAPSHOT_FILM_STRIP_FREQ
            // Zero means unset and passes; any other value must be at least 200, so 150 throws
            // while 200 passes.
            if (value.CaptureSnapshotFilmStripFreq != default(int) && value.CaptureSnapshotFilmStripFreq < 200)
            {
                throw new ArgumentOutOfRangeException("CaptureSnapshotFilmStripFreq < 200");
            }
            // The 2000 cap applies to every value, giving an accepted set of 0 or 200 through
            // 2000.
            if (value.CaptureSnapshotFilmStripFreq > 2000)
            {
                throw new ArgumentOutOfRangeException("CaptureSnapshotFilmStripFreq > 2000");
            }
            #endregion
            #region CUSTOMIZED_FORMAT_DATA
            // Caps the length at 65535 (ushort.MaxValue); null passes as length 0.
            if ((value.CustomizedFormatData?.Length ?? 0) > 65535)
            {
                throw new ArgumentOutOfRangeException("CustomizedFormatData > ushort.max");
            }
            #endregion
            #region CUSTOMIZED_FORMAT_TYPE_ID
            // Same range as ApiPostUrlRealTimeFormatType: negative values throw, and None through
            // Csv pass.
            if (value.CustomizedFormatType != default(AvailableApiPostFormatType) && value.CustomizedFormatType < AvailableApiPostFormatType.None)
            {
                throw new ArgumentOutOfRangeException("CustomizedFormatType < 0");
            }
            if (value.CustomizedFormatType > AvailableApiPostFormatType.Csv)
            {
                throw new ArgumentOutOfRangeException("CustomizedFormatType > 4");
            }
            #endregion
            #region Dictionary-Authentication
            // A null dictionary is skipped; in a present one only the values are checked and the
            // string keys are not inspected.
            if (value.DictionaryAuthentication != null)
            {
                // Each value goes to the authentication validator in enumeration order, and the
                // first one that throws ends the whole Validate call before any later region runs.
                foreach (KeyValuePair<string, IFeederAuthentication> kvp in value.DictionaryAuthentication)
                {
                    _FeederAuthenticationValidator.Validate(kvp.Value);
                }
            }
            #endregion
            #region Dictionary-FileData
            // As with the authentication dictionary, null is skipped and only the values are
            // validated; the int keys are not range checked.
            if (value.DictionaryFileData != null)
            {
                foreach (KeyValuePair<int, IFileReferenceData> kvp in value.DictionaryFileData)
                {
                    _FileReferenceDataValidator.Validate(kvp.Value);
                }
            }
            #endregion
            #region Dictionary-FileReferences
            // Null is skipped; each IFeederFileReference value goes to its own validator and the
            // keys are ignored.
            if (value.DictionaryFileReferences != null)
            {
                foreach (KeyValuePair<string, IFeederFileReference> kvp in value.DictionaryFileReferences)
                {
                    _FeederFileReferenceValidator.Validate(kvp.Value);
                }
            }
            #endregion
            #region DIVISION_ID
            if (value.DivisionId != default(int) && value.DivisionId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("DivisionId < int.min");
            }
            if (value.DivisionId != default(int) && value.DivisionId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("DivisionId > int.max");
            }
            #endregion
            #region DIVISION_PARENT_ID
            if (value.DivisionParentId != default(long) && value.DivisionParentId < long.MinValue)
            {
                throw new ArgumentOutOfRangeException("DivisionParentId < long.min");
            }
            if (value.DivisionParentId > long.MaxValue)
            {
                throw new ArgumentOutOfRangeException("DivisionParentId > long.max");
            }
            #endregion
            #region DIVISION_PARENT_TYPE_ID
            // Negative values other than the default throw.
            if (value.DivisionParentType != default(AvailableDivisionParentType) && (int)value.DivisionParentType < 0)
            {
                throw new ArgumentOutOfRangeException("DivisionParentType < 0");
            }
            // Anything above 160 throws, so the accepted numeric range is 0 through 160.
            if ((int)value.DivisionParentType > 160)
            {
                throw new ArgumentOutOfRangeException("DivisionParentType > 160");
            }
            #endregion
            #region DNS_QUERY_TYPE_ID
            // The DNS query type must lie in 0 through 32769 as a number; negatives and anything
            // from 32770 up throw.
            if (value.DnsQueryTypeId != default(AvailableDnsQueryType) && (int)value.DnsQueryTypeId < 0)
            {
                throw new ArgumentOutOfRangeException("DnsQueryTypeId < 0");
            }
            if ((int)value.DnsQueryTypeId > 32769)
            {
                throw new ArgumentOutOfRangeException("DnsQueryTypeId > 32769");
            }
            #endregion
            #region EMULATED_PLUS_USER_AGENT_TYPE_ID
            // The accepted numeric range is 0 through 25; 26 throws.
            if (value.EmulatedPlusUserAgentType != default(AvailableEmulatedPlusUserAgentType) && (int)value.EmulatedPlusUserAgentType < 0)
            {
                throw new ArgumentOutOfRangeException("EmulatedPlusUserAgentType < 0");
            }
            if ((int)value.EmulatedPlusUserAgentType > 25)
            {
                throw new ArgumentOutOfRangeException("EmulatedPlusUserAgentType > 25");
            }
            #endregion
            #region FTP_TEST_BIT_FLAGS
            if (value.FtpTestBitFlags != default(AvailableFtpTestBitFlags) && (int)value.FtpTestBitFlags < 0)
            {
                throw new ArgumentOutOfRangeException("FtpTestBitFlags < 0");
            }
            // The cap is numeric, not a bit mask: 6 passes and 7 throws, so a combined value is
            // judged by its integer value.
            if ((int)value.FtpTestBitFlags > 6)
            {
                throw new ArgumentOutOfRangeException("FtpTestBitFlags > 6");
            }
            #endregion
            #region FTP_TEST_UPLOAD_FILE_SIZE
            if (value.FtpTestUploadFileSize != default(int) && value.FtpTestUploadFileSize < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("FtpTestUploadFileSize < int.min");
            }
            if (value.FtpTestUploadFileSize != default(int) && value.FtpTestUploadFileSize > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("FtpTestUploadFileSize > int.max");
            }
            #endregion
            #region GROUP_NUMBER
            if (value.GroupNumber != default(uint) && value.GroupNumber < 0)
            {
                throw new ArgumentOutOfRangeException("GroupNumber < 0");
            }
            // Caps the group number at 255; 256 throws.
            if (value.GroupNumber > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("GroupNumber > byte.max");
            }
            #endregion
            #region HEIGHT
            // Zero is exempt as unset; otherwise the height must be at least 300.
            if (value.Height != default(int) && value.Height < 300)
            {
                throw new ArgumentOutOfRangeException("Height < 300");
            }
            // The 2000 cap applies to all values, giving 0 or 300 through 2000; 250 and 2001 both
            // throw.
            if (value.Height > 2000)
            {
                throw new ArgumentOutOfRangeException("Height > 2000");
            }
            #endregion
            #region HTTP_METHOD_TYPE_ID
            // The accepted numeric range is 0 through 6.
            if (value.HttpMethodTypeId != default(AvailableHttpMethodType) && (int)value.HttpMethodTypeId < 0)
            {
                throw new ArgumentOutOfRangeException("HttpMethodTypeId < 0");
            }
            if ((int)value.HttpMethodTypeId > 6)
            {
                throw new ArgumentOutOfRangeException("HttpMethodTypeId > 6");
            }
            #endregion
            #region INSTANTANEOUS_ID
            if (value.InstantaneousId != default(long) && value.InstantaneousId < long.MinValue)
            {
                throw new ArgumentOutOfRangeException("InstantaneousId < long.min");
            }
            if (value.InstantaneousId > long.MaxValue)
            {
                throw new ArgumentOutOfRangeException("InstantaneousId > long.max");
            }
            #endregion
            #region List-AlertGroupItems
            // A null list is skipped; each item goes to the alert group item validator, the same
            // one used for the real-time summary list below.
            if (value.ListAlertGroupItems != null)
            {
                foreach (IFeederAlertGroupItem val in value.ListAlertGroupItems)
                {
                    _FeederAlertGroupItemValidator.Validate(val);
                }
            }
            #endregion
            #region List-ApiRealTimeSummaryAlertGroupItems
            // Shares _FeederAlertGroupItemValidator with ListAlertGroupItems, so both lists obey
            // the same item rules.
            if (value.ListApiRealTimeSummaryAlertGroupItems != null)
            {
                foreach (IFeederAlertGroupItem val in value.ListApiRealTimeSummaryAlertGroupItems)
                {
                    _FeederAlertGroupItemValidator.Validate(val);
                }
            }
            #endregion
            #region List-ApiRealTimeSummaryRequestHeaders
            // Request headers in this list and in ListRequestHeaders go through one shared header
            // validator.
            if (value.ListApiRealTimeSummaryRequestHeaders != null)
            {
                foreach (IFeederAssociatedRequestHeaderFlyweight val in value.ListApiRealTimeSummaryRequestHeaders)
                {
                    _FeederAssociatedRequestHeaderFlyweightValidator.Validate(val);
                }
            }
            #endregion
            #region List-CustomTestDataElements
            // A null list is skipped; each custom test data element is checked by its own injected
            // validator.
            if (value.ListCustomTestDataElements != null)
            {
                foreach (IFeederCustomTestDataElementFlyweight val in value.ListCustomTestDataElements)
                {
                    _FeederCustomTestDataElementFlyweightValidator.Validate(val);
                }
            }
            #endregion
            #region List-Labels
            // Each label is validated in order, and the first failing label stops Validate.
            if (value.ListLabels != null)
            {
                foreach (IFeederLabel val in value.ListLabels)
                {
                    _FeederLabelValidator.Validate(val);
                }
            }
            #endregion
            #region List-RequestHeaders
            // Uses the same header validator as the real-time summary headers.
            if (value.ListRequestHeaders != null)
            {
                foreach (IFeederAssociatedRequestHeaderFlyweight val in value.ListRequestHeaders)
                {
                    _FeederAssociatedRequestHeaderFlyweightValidator.Validate(val);
                }
            }
            #endregion
            #region MAX_DOWNLOAD_BYTES
            if (value.MaxDownloadBytes != default(int) && value.MaxDownloadBytes < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("MaxDownloadBytes < int.min");
            }
            if (value.MaxDownloadBytes != default(int) && value.MaxDownloadBytes > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("MaxDownloadBytes > int.max");
            }
            #endregion
            #region MAX_STEP_RUNTIME_SEC_OVERRIDE
            // Negative overrides throw; 0 is the default and passes.
            if (value.MaxStepRuntimeSecOverride != default(int) && value.MaxStepRuntimeSecOverride < 0)
            {
                throw new ArgumentOutOfRangeException("MaxStepRuntimeSecOverride < 0");
            }
            // The upper limit is 300, so accepted values are 0 through 300.
            if (value.MaxStepRuntimeSecOverride > 300)
            {
                throw new ArgumentOutOfRangeException("MaxStepRuntimeSecOverride > 300");
            }
            #endregion
            #region MONITOR_TYPE_BIT_FLAGS
            // Compared as a long; 0 is exempt as the default, and any other value below 1, meaning
            // any negative value, throws.
            if (value.MonitorTypeBitFlags != default(AvailableMonitorTypeBitFlags) && (long)value.MonitorTypeBitFlags < 1)
            {
                throw new ArgumentOutOfRangeException("MonitorTypeBitFlags < 1");
            }
            // 17179869183 is 2^34 − 1, so a positive value passes only when it sets no bit above
            // the low 34; 17179869184 throws.
            if ((long)value.MonitorTypeBitFlags > 17179869183)
            {
                throw new ArgumentOutOfRangeException("MonitorTypeBitFlags > 17179869183");
            }
            #endregion
            #region MONITOR_VERSION
            // Version text is capped at a length of 255; null passes.
            if ((value.MonitorVersion?.Length ?? 0) > 255)
            {
                throw new ArgumentOutOfRangeException("MonitorVersion > byte.max");
            }
            #endregion
            #region MONITOR_VERSION_ID
            if (value.MonitorVersionId != default(int) && value.MonitorVersionId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("MonitorVersionId < int.min");
            }
            if (value.MonitorVersionId != default(int) && value.MonitorVersionId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("MonitorVersionId > int.max");
            }
            #endregion
            #region MONITOR_VERSION_TYPE_ID
            // Zero passes as the default; any other value must be 1 through 3, so negatives and
            // anything from 4 up throw.
            if (value.MonitorVersionType != default(AvailableMonitorVersionType) && (int)value.MonitorVersionType < 1)
            {
                throw new ArgumentOutOfRangeException("MonitorVersionType < 1");
            }
            if ((int)value.MonitorVersionType > 3)
            {
                throw new ArgumentOutOfRangeException("MonitorVersionType > 3");
            }
            #endregion
            #region PING_ATTEMPTS
            // Negative attempt counts throw; 0 passes as the default.
            if (value.PingAttempts != default(short) && value.PingAttempts < 0)
            {
                throw new ArgumentOutOfRangeException("PingAttempts < 0");
            }
            if (value.PingAttempts > (int)(short.MaxValue))
            {
                throw new ArgumentOutOfRangeException("PingAttempts > short.max");
            }
            #endregion
            #region PING_BUFFER_SIZE
            // Negative buffer sizes throw; 0 passes as the default.
            if (value.PingBufferSize != default(short) && value.PingBufferSize < 0)
            {
                throw new ArgumentOutOfRangeException("PingBufferSize < 0");
            }
            if (value.PingBufferSize > (int)(short.MaxValue))
            {
                throw new ArgumentOutOfRangeException("PingBufferSize > short.max");
            }
            #endregion
            #region PING_OVERRIDE
            // Length limit 255; null counts as 0.
            if ((value.PingOverride?.Length ?? 0) > 255)
            {
                throw new ArgumentOutOfRangeException("PingOverride > byte.max");
            }
            #endregion
            #region PUBLISH_MESSAGE
            // The message length is capped at 2048; null passes.
            if ((value.PublishMessage?.Length ?? 0) > 2048)
            {
                throw new ArgumentOutOfRangeException("PublishMessage > 2048");
            }
            #endregion
            #region PUBLISH_TOPIC
            // Same 2048 limit as the publish message.
            if ((value.PublishTopic?.Length ?? 0) > 2048)
            {
                throw new ArgumentOutOfRangeException("PublishTopic > 2048");
            }
            #endregion
            #region REQUEST_POST_DATA
            // The post data length is capped at 65535, the same as CustomizedFormatData.
            if ((value.RequestPostData?.Length ?? 0) > 65535)
            {
                throw new ArgumentOutOfRangeException("RequestPostData > ushort.max");
            }
            #endregion
            #region REQUEST_POST_DATA_FORMAT_TYPE_ID
            // Negative format values throw; None passes.
            if (value.RequestPostDataFormatType != default(AvailableApiPostFormatType) && value.RequestPostDataFormatType < AvailableApiPostFormatType.None)
            {
                throw new ArgumentOutOfRangeException("RequestPostDataFormatType < 0");
            }
            // The upper bound is Xml (2), narrower than the other format fields: Custom (3) and
            // Csv (4) are rejected here, though they pass for ApiPostUrlRealTimeFormatType.
            if (value.RequestPostDataFormatType > AvailableApiPostFormatType.Xml)
            {
                throw new ArgumentOutOfRangeException("RequestPostDataFormatType > 2");
            }
            #endregion
            #region RUN_MINUTES_FREQUENCY
            if (value.RunMinutesFrequency != default(int) && value.RunMinutesFrequency < int.MinValue)
            {
                throw new ArgumentOutOfRangeException("RunMinutesFrequency < int.min");
            }
            if (value.RunMinutesFrequency != default(int) && value.RunMinutesFrequency > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("RunMinutesFrequency > int.max");
            }
            #endregion
            #region SELF_ZONE_PATTERN
            // The pattern length is capped at 1024; null passes.
            if ((value.SelfZonePattern?.Length ?? 0) > 1024)
            {
                throw new ArgumentOutOfRangeException("SelfZonePattern > 1024");
            }
            #endregion
            #region SELF_ZONE_REGEX_FLG
            // Numeric range 0 through 31 on the integer value; negatives and anything from 32 up
            // throw.
            if (value.SelfZoneRegexFlag != default(AvailableSelfZoneRegexFlag) && (int)value.SelfZoneRegexFlag < 0)
            {
                throw new ArgumentOutOfRangeException("SelfZoneRegexFlag < 0");
            }
            if ((int)value.SelfZoneRegexFlag > 31)
            {
                throw new ArgumentOutOfRangeException("SelfZoneRegexFlag > 31");
            }
            #endregion
            #region SUBSCRIBE_TOPIC
            // The subscribe topic is capped at 255, tighter than the 2048 allowed for
            // PublishTopic.
            if ((value.SubscribeTopic?.Length ?? 0) > 255)
            {
                throw new ArgumentOutOfRangeException("SubscribeTopic > byte.max");
            }
            #endregion
            #region SYNTHETIC_LOCATION_ID
            // There is no default exemption here, but 0 lies inside the range anyway: values from
            // -32768 to 32767 pass.
            if (value.SyntheticLocationId < (long)(short.MinValue))
            {
                throw new ArgumentOutOfRangeException("SyntheticLocationId < short.min");
            }
            if (value.SyntheticLocationId > (int)(short.MaxValue))
            {
                throw new ArgumentOutOfRangeException("SyntheticLocationId > short.max");
            }
            #endregion
            #region TEST_BIT_FLAGS
            // Negative values other than the default throw.
            if (value.TestBitFlags != default(AvailableTestBitFlags) && (int)value.TestBitFlags < 0)
            {
                throw new ArgumentOutOfRangeException("TestBitFlags < 0");
            }
            // The cap of 44 is checked on the integer value, not bit by bit: 44 passes and 45
            // throws.
            if ((int)value.TestBitFlags > 44)
            {
                throw new ArgumentOutOfRangeException("TestBitFlags > 44");
            }
            #endregion
            #region TEST_ID
            // TestId has no default exemption, so an unset 0 throws; any value from 1 up passes
            // this check.
            if (value.TestId < 1)
            {
                throw new ArgumentOutOfRangeException("TestId < 1");
            }
            if (value.TestId > long.MaxValue)
            {
                throw new ArgumentOutOfRangeException("TestId > long.max");
            }
            #endregion
            #region TEST_NAME
            // TestName is the one field that must be present: null throws ArgumentNullException,
            // while an empty string passes both checks.
            if (value.TestName == null)
            {
                throw new ArgumentNullException("TestName == null");
            }
            // Length limit 128; 129 throws.
            if ((value.TestName?.Length ?? 0) > 128)
            {
                throw new ArgumentOutOfRangeException("TestName > 128");
            }
            #endregion
            #region TEST_TYPE_ID
            // The accepted numeric range is 0 through 4.
            if (value.TestTypeId != default(AvailableTestType) && (int)value.TestTypeId < 0)
            {
                throw new ArgumentOutOfRangeException("TestTypeId < 0");
            }
            if ((int)value.TestTypeId > 4)
            {
                throw new ArgumentOutOfRangeException("TestTypeId > 4");
            }
            #endregion
            #region TEST_VERSION
            if (value.TestVersion != default(byte) && value.TestVersion < 0)
            {
                throw new ArgumentOutOfRangeException("TestVersion < 0");
            }
            if (value.TestVersion > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("TestVersion > byte.max");
            }
            #endregion
            #region URL
            // The URL length is capped at 2048; null passes.
            if ((value.Url?.Length ?? 0) > 2048)
            {
                throw new ArgumentOutOfRangeException("Url > 2048");
            }
            #endregion
            #region WAIT_FOR_NO_REQUEST_OVERRIDE
            // Range -32768 through 32767, as with SyntheticLocationId; the default check changes
            // nothing since 0 is in range.
            if (value.WaitForNoRequestOverride != default(int) && value.WaitForNoRequestOverride < (long)(short.MinValue))
            {
                throw new ArgumentOutOfRangeException("WaitForNoRequestOverride < short.min");
            }
            if (value.WaitForNoRequestOverride > (int)(short.MaxValue))
            {
                throw new ArgumentOutOfRangeException("WaitForNoRequestOverride > short.max");
            }
            #endregion
            #region WIDTH
            // Same rule as Height: 0 is exempt, otherwise 300 through 2000.
            if (value.Width != default(int) && value.Width < 300)
            {
                throw new ArgumentOutOfRangeException("Width < 300");
            }
            if (value.Width > 2000)
            {
                throw new ArgumentOutOfRangeException("Width > 2000");
            }
            #endregion
        }


        /// <summary>
        /// Child validators set once by the constructor and non-null from then on; Validate reads
        /// them for the nested dictionaries and lists.
        /// </summary>
        private IValidator<IFeederAuthentication> _FeederAuthenticationValidator { get; set; }
        private IValidator<IFileReferenceData> _FileReferenceDataValidator { get; set; }
        private IValidator<IFeederFileReference> _FeederFileReferenceValidator { get; set; }
        private IValidator<IFeederAlertGroupItem> _FeederAlertGroupItemValidator { get; set; }
        private IValidator<IFeederAssociatedRequestHeaderFlyweight> _FeederAssociatedRequestHeaderFlyweightValidator { get; set; }
        private IValidator<IFeederCustomTestDataElementFlyweight> _FeederCustomTestDataElementFlyweightValidator { get; set; }
        private IValidator<IFeederLabel> _FeederLabelValidator { get; set; }

        /// <summary>
        /// Takes one validator per nested item type. HawkEntitiesAutoModule registers this internal
        /// class as its implemented interfaces, IValidator&lt;ISyntheticNodeTest&gt; among them, so
        /// the container fills these arguments from matching IValidator&lt;T&gt; registrations.
        /// </summary>
        public SyntheticNodeTestValidator(
            IValidator<IFeederAuthentication> feederAuthenticationValidator,
            IValidator<IFileReferenceData> fileReferenceDataValidator,
            IValidator<IFeederFileReference> feederFileReferenceValidator,
            IValidator<IFeederAlertGroupItem> feederAlertGroupItemValidator,
            IValidator<IFeederAssociatedRequestHeaderFlyweight> feederAssociatedRequestHeaderFlyweightValidator,
            IValidator<IFeederCustomTestDataElementFlyweight> feederCustomTestDataElementFlyweightValidator,
            IValidator<IFeederLabel> feederLabelValidator)
        {
            // Each argument is checked for null at construction so Validate never has to; a null
            // throws ArgumentNullException naming that parameter, and the first null found stops
            // the remaining assignments.
            _FeederAuthenticationValidator = feederAuthenticationValidator ?? throw new ArgumentNullException(nameof(feederAuthenticationValidator));
            _FileReferenceDataValidator = fileReferenceDataValidator ?? throw new ArgumentNullException(nameof(fileReferenceDataValidator));
            _FeederFileReferenceValidator = feederFileReferenceValidator ?? throw new ArgumentNullException(nameof(feederFileReferenceValidator));
            _FeederAlertGroupItemValidator = feederAlertGroupItemValidator ?? throw new ArgumentNullException(nameof(feederAlertGroupItemValidator));
            _FeederAssociatedRequestHeaderFlyweightValidator = feederAssociatedRequestHeaderFlyweightValidator ?? throw new ArgumentNullException(nameof(feederAssociatedRequestHeaderFlyweightValidator));
            _FeederCustomTestDataElementFlyweightValidator = feederCustomTestDataElementFlyweightValidator ?? throw new ArgumentNullException(nameof(feederCustomTestDataElementFlyweightValidator));
            _FeederLabelValidator = feederLabelValidator ?? throw new ArgumentNullException(nameof(feederLabelValidator));
        }
    }
}
