/*
 * Fills in and converts synthetic node test definitions. It randomly fills version-gated fields,
 * builds request-header strings while following host rewrites, decrypts stored passwords, converts
 * nested objects to and from JSON, and applies advanced settings. RandomizeV32AndUp nests each
 * group of fields inside the version thresholds it belongs to, and it reaches RandomizeV43AndUp
 * only from its innermost branch. GetRequestHeadersStringAndUrl runs header processing again when
 * the host changes, and it hands copies of host and url to the deeper call.
 * ApplyAssociatedAdvancedSettings overwrites most advanced fields, merges monitor type flags, and
 * filters the additional configuration JSON through ParseAdditionalConfigurationData and
 * ExtractTestTypeField.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.ApiSolution;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  /// <summary>
  /// Synthetic Node Test
  /// </summary>
  public partial class SyntheticNodeTest : BaseVersionedData, System.ICloneable, IComparable<SyntheticNodeTest>, IDataValidator,
    IEquatable<SyntheticNodeTest>, IInstantTestDefinition
  {
    /// <summary>
    ///   <para>
    ///     Brand new Synthetic Node just has to create the right number of things, since all of the default values are taken
    ///     care of in the declarations
    ///   </para>
    /// </summary>
    /// <param name="parameters">Change the dictionary of randomize parameters</param>
    /// <param name="version">Version 32 + size variables added in</param>
    private void RandomizeV32AndUp(IDictionary<string, RandomizeParameter> parameters,
      byte version)
    {
      // The thresholds are nested, so a group is randomized only when version clears its own
      // threshold and every outer one. For example, version 36 passes the > 31, > 32, > 33 and >
      // 35 checks and sets MaxDownloadBytes, but it stops before the request headers behind
      // version > 36.
      if (version > 31)
      {
        // When the drawn count is zero or less, the dictionary is set to null rather than to an
        // empty dictionary.
        int countFeederAuthentications = RandomizeUtility.RandomInt(parameters, RandomizeCountAuthenticationUsernamePasswords);
        if (0 < countFeederAuthentications)
        {
          // One version-3 parameter set is built once and reused for every generated
          // authentication entry.
          IDictionary<string, RandomizeParameter> dictionaryParameters = FeederAuthentication.GetVersionParameters(3, null);
          _dictionaryAuthenticationUsernamePasswords =
            new Dictionary<string, FeederAuthentication>(countFeederAuthentications);
          for (int i = 0; i < countFeederAuthentications; i++)
          {
            FeederAuthentication feederAuthentication = new FeederAuthentication();
            feederAuthentication.Randomize(dictionaryParameters);

            // Entries are keyed by alias, so a repeated alias replaces the earlier entry and the
            // dictionary can end up with fewer entries than countFeederAuthentications.
            _dictionaryAuthenticationUsernamePasswords[feederAuthentication.AuthenticationAlias] = feederAuthentication;
          }
        }
        else
          _dictionaryAuthenticationUsernamePasswords = null;

        if (version > 32)
        {
          // The throttle settings are assigned only when the flag is drawn true; otherwise the
          // field keeps its current value.
          if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasBandwidthThrottleSettings))
            _bandwidthThrottleSettings = RandomizeUtility.RandomizeObject<FeederBandwidthThrottleSettings>(parameters);

          if (version > 33)
          {
            // The publish and subscribe strings are randomized only when the test carries the Udp
            // monitor type.
            if (HasMonitorType(AvailableMonitorType.Udp))
            {
              PublishMessage = RandomizeUtility.RandomString(parameters, RandomizePublishMessage);

              PublishTopic = RandomizeUtility.RandomString(parameters, RandomizePublishTopic);

              SubscribeTopic = RandomizeUtility.RandomString(parameters, RandomizeSubscribeTopic);
            }

            if (version > 35)
            {
              MaxDownloadBytes = RandomizeUtility.RandomInt(parameters, RandomizeMaxDownloadBytes);

              if (version > 36)
              {
                // The header count is drawn from the parameters first and then passed, with the
                // list field by ref, to RandomizeList.
                RandomizeUtility.RandomizeList(ref _listApiRealTimeSummaryRequestHeaders, parameters,
                  RandomizeUtility.RandomInt(parameters, RandomizeCountApiRealTimeSummaryRequestHeaders));

                if (version > JsonSizeV10)
                {
                  EmulatedPlusUserAgentString = RandomizeUtility.RandomString(parameters,
                    RandomizeEmulatedPlusUserAgentString);

                  if (version > 39)
                  {
                    // The random byte is cast directly to the enum, and the next line can read
                    // .Value because the field has just been assigned.
                    _monitorVersionType =
                      (AvailableApplicationVersionType) RandomizeUtility.RandomByte(parameters,
                        RandomizeMonitorVersionTypeId);

                    // Everything gated by version > 40, including the call to RandomizeV43AndUp,
                    // sits inside this Custom branch, so any other version type leaves those
                    // fields unrandomized.
                    if (_monitorVersionType.Value == AvailableApplicationVersionType.Custom)
                    {
                      MonitorVersion = RandomizeUtility.RandomString(parameters, RandomizeMonitorVersion);

                      if (version > 40)
                      {
                        _monitorVersionId = RandomizeUtility.RandomInt(parameters, RandomizeMonitorVersionId);

                        // The certificate thumbprint and the public key thumbprint are each
                        // optional, and each is decided by its own random flag.
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCertificateThumbprint))
                          CertificateThumbprint =
                            RandomizeUtility.RandomBinary(parameters, RandomizeCertificateThumbprint);

                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPublicKeyThumbprint))
                          PublicKeyThumbprint =
                            RandomizeUtility.RandomBinary(parameters, RandomizePublicKeyThumbprint);

                        if (version > 41)
                        {
                          // The script type is drawn only for transactional tests.
                          if (IsTransactionalTest)
                          {
                            _apiTransactionScriptType =
                              (AvailableApiTransactionScriptType) RandomizeUtility.RandomByte(parameters,
                                RandomizeApiTransactionScriptType);
                          }

                          // The same parameters and version are passed on, so the later groups
                          // follow the same threshold rules.
                          RandomizeV43AndUp(parameters, version);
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

    /// <summary>
    /// Continues the version chain for version 43 and up with the same nesting rule: each block
    /// needs its own threshold and every outer one. Named thresholds such as JsonSizeV13 are
    /// compared in the same way as the literal numbers.
    /// </summary>
    private void RandomizeV43AndUp(IDictionary<string, RandomizeParameter> parameters,
      byte version)
    {
      if (version > 42)
      {
        byte countFeedFileData = RandomizeUtility.RandomByte(parameters, RandomizeCountFileData);
        if (0 < countFeedFileData)
        {
          // The capacity is 1 + 2 * count, so 5 files presize the dictionary to 11. Entries are
          // keyed by Id, so duplicate ids collapse into one entry.
          _dictionaryFileData = new Dictionary<int, FileReferenceData>(1 + (2 * countFeedFileData));
          FileReferenceData fileData;
          for (byte i = 0; i < countFeedFileData; i++)
          {
            fileData = RandomizeUtility.RandomizeObject<FileReferenceData>(parameters);
            _dictionaryFileData[fileData.Id] = fileData;
          }
        }

        if (version > JsonSizeV13)
        {
          // The format type is drawn only when _customizedFormatData is already non-empty at this
          // point.
          if (!string.IsNullOrEmpty(_customizedFormatData))
            _customizedFormatType =
              (AvailableApiPostFormatType) RandomizeUtility.RandomByte(parameters, RandomizeCustomizedFormatType);

          if (version > 44)
          {
            // The label count comes from RandomInt(1, 10) rather than from the parameters
            // dictionary.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasLabels))
              RandomizeUtility.RandomizeList(ref _listLabels, parameters,
                RandomizeUtility.RandomInt(1, 10));

            if (version > 46)
            {
              // Below JsonSizeV21 the DSCP value is always randomized; from that version on, it
              // depends on the has-DSCP flag.
              if ((version < JsonSizeV21) || RandomizeUtility.RandomBoolean(parameters, RandomizeHasDscpValue))
                _dscpValue = RandomizeUtility.RandomByte(parameters, RandomizeDscpValue);

              _lastHopProbeCount = RandomizeUtility.RandomByte(parameters, RandomizeLastHopProbeCount);

              _pingsPerHop = RandomizeUtility.RandomByte(parameters, RandomizePingsPerHop);

              _thresholdForContinuousFailingHops =
                RandomizeUtility.RandomByte(parameters, RandomizeThresholdForContinuousFailingHops);

              if (version > JsonSizeV14)
              {
                // Node-to-node entries are generated only for node-to-node tests.
                if (IsNodeToNodeTest)
                {
                  RandomizeUtility.RandomizeList(ref _listNodeToNodeInfo, parameters,
                    RandomizeUtility.RandomByte(parameters, RandomizeCountNodeToNodeInfo));
                }

                if (version > JsonSizeV15)
                {
                  // Uses the same pattern as the username/password dictionary, but fills the token
                  // dictionary, which is set to null when the count is zero or less.
                  int countFeederAuthentications = RandomizeUtility.RandomInt(parameters, RandomizeCountAuthenticationTokens);
                  if (0 < countFeederAuthentications)
                  {
                    IDictionary<string, RandomizeParameter> dictionaryParameters = FeederAuthentication.GetVersionParameters(3, null);
                    _dictionaryAuthenticationTokens =
                      new Dictionary<string, FeederAuthentication>(countFeederAuthentications);
                    for (int i = 0; i < countFeederAuthentications; i++)
                    {
                      FeederAuthentication feederAuthentication = new FeederAuthentication();
                      feederAuthentication.Randomize(dictionaryParameters);

                      _dictionaryAuthenticationTokens[feederAuthentication.AuthenticationAlias] = feederAuthentication;
                    }
                  }
                  else
                    _dictionaryAuthenticationTokens = null;

                  if (version > JsonSizeV17)
                  {
                    HttpSettingsId = RandomizeUtility.RandomByte(parameters, RandomizeHttpSettingsId);

                    if (version > JsonSizeV18)
                    {
                      // The continuous frequency is drawn only when _testBitFlags has
                      // LeftOneOffDescriptionForContinuousTest set.
                      if (HasTestFlag(_testBitFlags, AvailableTestFlag.LeftOneOffDescriptionForContinuousTest))
                        ContinuousFrequencyMSec =
                          RandomizeUtility.RandomShort(parameters, RandomizeContinuousFrequencyMSec);

                      if (version > JsonSizeV21)
                      {
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasEcnValue))
                          _ecnValue = RandomizeUtility.RandomByte(parameters, RandomizeEcnValue);

                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDisplayTestType))
                        {
                          DisplayTestType =
                            (AvailableDisplayTestType) RandomizeUtility.RandomByte(parameters,
                              RandomizeDisplayTestType);
                        }

                        if (version > JsonSizeV28)
                        {
                          // The DNS attempts and the DNS timeout are each optional, and each is
                          // decided by its own random flag.
                          if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDnsQueryAttempts))
                            DnsQueryAttempts = RandomizeUtility.RandomByte(parameters, RandomizeDnsQueryAttempts);

                          if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDnsQueryTimeout))
                            DnsQueryTimeout = RandomizeUtility.RandomShort(parameters, RandomizeDnsQueryTimeout);

                          if (version > 58)
                          {
                            // PlaybackTime is drawn from RandomizePlaybackTime alone, without the
                            // parameters dictionary.
                            PlaybackTime = RandomizeUtility.RandomByte(RandomizePlaybackTime);

                            if (version > 59)
                            {
                              // The proxy config count comes from RandomInt(1, 4).
                              if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasProxyConfigs))
                                RandomizeUtility.RandomizeList(ref _listProxyConfig, parameters,
                                  RandomizeUtility.RandomInt(1, 4));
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

    /// <summary>
    /// Set the Division Insight Dictionaries (used for Real User Data (RUM) Reporting)
    /// </summary>
    private void SetDivisionInsightDictionaries(FeederDivision division)
    {
      // Copies both dictionary references from the division only for a transactional test that has
      // a division; in any other case both fields keep what they held before.
      if ((null != division) && IsTransactionalTest)
      {
        _dictionaryDivisionInsightIndicators = division.DictionaryInsightIndicators;
        _dictionaryDivisionInsightTracepoints = division.DictionaryInsightTracepoints;
      }
    }

    private partial class RegexRequestHeaders : IComparable<RegexRequestHeaders>
    {
      /// <summary>
      /// Summary state for one request-header rule's host pattern; the properties below derive
      /// their answers from these fields.
      /// </summary>
      private bool _hasHostRequestMacros;
      private bool _hasNestedGroup;
      private bool _hasPort;
      private bool _hasQueryString;
      private bool _hasRequestBlock;
      private bool _hasScheme;

      private int _countSegments;

      private int _requestDelayMSec;

      /// <summary>
      /// HasRegex reports true only when this compiled pattern is non-null.
      /// </summary>
      private Regex _regexChildHostPattern;

      // ReSharper disable once NotAccessedField.Local
      private string _childHostPattern;

      private IList<FeederAssociatedRequestHeaderFlyweight> _listRequestHeaders;

      public IList<FeederAssociatedRequestHeaderFlyweight> ListRequestHeaders
      {
        get
        {
          return _listRequestHeaders;
        }
      }

      public bool HasRequestBlock
      {
        get
        {
          return _hasRequestBlock;
        }
      }

      public bool HasRegex
      {
        get
        {
          return (null != _regexChildHostPattern);
        }
      }

      public bool IsHostPatternOnly
      {
        get
        {
          // Reports true only when the pattern has one segment or fewer and carries neither a port
          // nor a scheme. For example, a count of 1 with no port and no scheme gives true, while 2
          // segments, a port or a scheme gives false.
          return ((1 >= _countSegments) && !_hasPort && !_hasScheme);
        }
      }

      public int RequestDelayMSec
      {
        get
        {
          return _requestDelayMSec;
        }
      }
    }

    /// <summary>
    /// Retrieve all of request header actions
    /// </summary>
    /// <param name="callDepth">Call depth of the recursive call - to limit to a max depth</param>
    /// <returns>String of all request header actions</returns>
    private string GetRequestHeadersStringAndUrl(uint callDepth, ref string host, ref string url, out bool didHostChange)
    {
      // When callDepth is above 3, it returns null and reports no host change; each nested call
      // adds one, which bounds the recursion. Otherwise it builds the header string for url, and
      // ValidateHostRequestHeader may rewrite host in that string.
      string requestHeadersStringAndUrl = null;

      if (callDepth <= 3)
      {
        string additionalRequestString = null;

        // back up the original url - we may need the original host to ensure subsequent recursive calls are not re-processing their own parent host
        string originalUrl = url;

        requestHeadersStringAndUrl = GetRequestHeadersString(url, ref additionalRequestString);
        bool didSchemeChange;
        didHostChange = ValidateHostRequestHeader(ref requestHeadersStringAndUrl, ref host, url,
          out didSchemeChange);
        if (didHostChange)
        {
          // FinalizeHostUrl updates host and url through the caller's ref parameters, and
          // originalUrl still holds the value from before the change for the comparison below.
          FinalizeHostUrl(ref host, ref url, additionalRequestString, didSchemeChange);

          Uri theUrl;
          // If originalUrl does not parse as an absolute URI, no second pass is made and only this
          // level's string is returned.
          if (Uri.TryCreate(originalUrl, UriKind.Absolute, out theUrl))
          {
            // this is necessary to repeat the check for host request header regex URL patterns since the host has changed
            if (!string.Equals(theUrl.Host, host, StringComparison.OrdinalIgnoreCase))
            {
              // recursive call to GetRequestHeadersStringAndUrl - the host has changed and we do not want
              // to keep using the old outer wrapper string host variable and url - so we make some backups below
              string backupHost = host;
              // The nested pass works on copies, so it cannot change the host and url this method
              // returns through ref. Its didHostChange is discarded, and only its string is
              // appended; a null result leaves the outer string as it is.
              string backupUrl = url;
              bool discardDidHostChange;
              string subRequestHeaderString = GetRequestHeadersStringAndUrl(callDepth + 1, ref backupHost, ref backupUrl,
                out discardDidHostChange);
              if (null != subRequestHeaderString)
                requestHeadersStringAndUrl += subRequestHeaderString;
            }
          }
        }
      }
      else
        didHostChange = false;

      return requestHeadersStringAndUrl;
    }

    /// <summary>
    /// DecryptBytes
    /// </summary>
    /// <param name="bytes">Bytes</param>
    /// <param name="defaultReturnValue">If either the encrypted bytes or encryption key is <c>null</c>, this value will be returned</param>
    private string DecryptBytes(byte[] bytes, string defaultReturnValue = null)
    {
      // Returns defaultReturnValue only when bytes or _authenticationPasswordKey is null. When
      // both are present but decryption throws, the exception is swallowed and the result is null,
      // not the default.
      string decryptedBytes = null;

      if ((null != bytes) && (null != _authenticationPasswordKey))
      {
        try
        {
          decryptedBytes = EncryptSymmetricRinjdael.DecryptString(bytes, _authenticationPasswordKey);
        }
        catch (Exception)
        {
          // most likely this is a malformed encrypted string
        }
      }
      else
        decryptedBytes = defaultReturnValue;

      return decryptedBytes;
    }

    /// <summary>
    /// Returns null for null data. Otherwise it presizes a string-keyed dictionary with
    /// data.DictionaryCapacity, lets data write its members into it, and wraps the dictionary in a
    /// single JsonObject.
    /// </summary>
    private static JsonObject WriteForSyntheticNodeTest(IJsonReaderWriterDictionary data)
    {
      JsonObject jsonObjectForSyntheticNodeTest = null;

      if (null != data)
      {
        Dictionary<string, JsonObject> dictionaryWriteSyntheticNodeTestDataObjects =
          new Dictionary<string, JsonObject>(data.DictionaryCapacity);
        data.Write(dictionaryWriteSyntheticNodeTestDataObjects);
        jsonObjectForSyntheticNodeTest = new JsonObject(dictionaryWriteSyntheticNodeTestDataObjects);
      }

      return jsonObjectForSyntheticNodeTest;
    }

    /// <summary>
    /// Does the same as WriteForSyntheticNodeTest for objects that write byte-keyed dictionaries.
    /// </summary>
    private static JsonObject WriteByteDictionaryForSyntheticNodeTest(IJsonReaderWriterByteDictionary data)
    {
      JsonObject jsonObjectForSyntheticNodeTest = null;

      if (null != data)
      {
        Dictionary<byte, JsonObject> dictionaryWriteSyntheticNodeTestDataObjects =
          new Dictionary<byte, JsonObject>(data.DictionaryCapacity);
        data.Write(dictionaryWriteSyntheticNodeTestDataObjects);
        jsonObjectForSyntheticNodeTest = new JsonObject(dictionaryWriteSyntheticNodeTestDataObjects);
      }

      return jsonObjectForSyntheticNodeTest;
    }

    /// <summary>
    /// A null or empty list gives null rather than an empty list. Each element writes into its own
    /// new dictionary, so no keys carry over between elements, and the output keeps the order of
    /// the input list.
    /// </summary>
    private List<JsonObject> ListWriteForSyntheticNodeTest<TValue>(IList<TValue> list) where TValue : IFeederSyntheticNodeTestDictionaryReaderWriter
    {
      List<JsonObject> jsonObjectListForSyntheticNodeTest = null;

      int countList = list?.Count ?? 0;
      if (0 < countList)
      {
        jsonObjectListForSyntheticNodeTest = new List<JsonObject>();
        Dictionary<string, JsonObject> dictionaryWriteSyntheticNodeTestDataObjects;
        for (int i = 0; i < countList; i++)
        {
          dictionaryWriteSyntheticNodeTestDataObjects = new Dictionary<string, JsonObject>();
          list[i].WriteForSyntheticNodeTest(dictionaryWriteSyntheticNodeTestDataObjects);
          jsonObjectListForSyntheticNodeTest.Add(new JsonObject(dictionaryWriteSyntheticNodeTestDataObjects));
        }
      }

      return jsonObjectListForSyntheticNodeTest;
    }

    /// <summary>
    /// Does the same as ListWriteForSyntheticNodeTest for elements that write byte-keyed
    /// dictionaries.
    /// </summary>
    private List<JsonObject> ListWriteByteDictionaryForSyntheticNodeTest<TValue>(IList<TValue> list)
      where TValue : IFeederSyntheticNodeTestByteDictionaryReaderWriter
    {
      List<JsonObject> jsonObjectListForSyntheticNodeTest = null;

      int countList = list?.Count ?? 0;
      if (0 < countList)
      {
        jsonObjectListForSyntheticNodeTest = new List<JsonObject>();
        Dictionary<byte, JsonObject> dictionaryWriteSyntheticNodeTestDataObjects;
        for (int i = 0; i < countList; i++)
        {
          dictionaryWriteSyntheticNodeTestDataObjects = new Dictionary<byte, JsonObject>();
          list[i].WriteForSyntheticNodeTest(dictionaryWriteSyntheticNodeTestDataObjects);
          jsonObjectListForSyntheticNodeTest.Add(new JsonObject(dictionaryWriteSyntheticNodeTestDataObjects));
        }
      }

      return jsonObjectListForSyntheticNodeTest;
    }

    /// <summary>
    /// Reverses ListWriteForSyntheticNodeTest. The list must be non-null because Count is read
    /// directly, and an empty list gives null. Each JsonObject's DictionaryObject is read into a
    /// new T with the given version.
    /// </summary>
    private List<T> ListReadForSyntheticNodeTest<T>(IList<JsonObject> list, byte version) where T : IFeederSyntheticNodeTestDictionaryReaderWriter, new()
    {
      List<T> listJsonRequestObjects = null;

      T jsonRequestObject;

      // ListOfJsonObjects
      int countListOfJsonObjects = list.Count;
      if (0 < countListOfJsonObjects)
      {
        listJsonRequestObjects = new List<T>(countListOfJsonObjects);
        foreach (JsonObject jsonResponseRequestObject in list)
        {
          jsonRequestObject = new T();
          jsonRequestObject.ReadForSyntheticNodeTest(jsonResponseRequestObject.DictionaryObject, version);
          listJsonRequestObjects.Add(jsonRequestObject);
        }
      }

      return listJsonRequestObjects;
    }

    /// <summary>
    /// Does the same as ListReadForSyntheticNodeTest, but reads each element's
    /// ByteDictionaryObject.
    /// </summary>
    private List<T> ListReadByteDictionaryForSyntheticNodeTest<T>(IList<JsonObject> list, byte version)
      where T : IFeederSyntheticNodeTestByteDictionaryReaderWriter, new()
    {
      List<T> listJsonRequestObjects = null;

      T jsonRequestObject;

      // ListOfJsonObjects
      int countListOfJsonObjects = list.Count;
      if (0 < countListOfJsonObjects)
      {
        listJsonRequestObjects = new List<T>(countListOfJsonObjects);
        foreach (JsonObject jsonResponseRequestObject in list)
        {
          jsonRequestObject = new T();
          jsonRequestObject.ReadForSyntheticNodeTest(jsonResponseRequestObject.ByteDictionaryObject, version);
          listJsonRequestObjects.Add(jsonRequestObject);
        }
      }

      return listJsonRequestObjects;
    }

    /// <summary>
    /// Adds nothing unless both alias and password are non-empty; username may be null or empty.
    /// The dictionary is created on first use and returned through ref, and an entry with the same
    /// alias is replaced.
    /// </summary>
    private void TryAddToAuthentication(string alias, string username, string password,
      ref Dictionary<string, FeederAuthentication> dictionaryAuthentication,
      AvailableAuthenticationType authType = AvailableAuthenticationType.UsernamePassword)
    {
      if (!string.IsNullOrEmpty(alias) && !string.IsNullOrEmpty(password))
      {
        if (null == dictionaryAuthentication)
          dictionaryAuthentication = new Dictionary<string, FeederAuthentication>();

        dictionaryAuthentication[alias] = new FeederAuthentication(alias,
          username, password, true, authType);
      }
    }

    /// <summary>
    /// Overwrites the test's advanced settings from the associated settings. Pings per hop and the
    /// failing-hop threshold are copied only when the synthetic location resolves and its network
    /// type id is one of the four listed; otherwise those two fields keep their current values.
    /// </summary>
    private void ApplyAssociatedAdvancedSettings(IAssociatedAdvancedSettings associatedAdvancedSettings)
    {
      FeederSyntheticLocation feederSyntheticLocation = FeederSyntheticLocationJob.Instance?[_syntheticLocationId];
      if ((null != feederSyntheticLocation) && ((4 == feederSyntheticLocation.SyntheticNetworkTypeId) ||
        (9 == feederSyntheticLocation.SyntheticNetworkTypeId) ||
        (3 == feederSyntheticLocation.SyntheticNetworkTypeId) ||
        (5 == feederSyntheticLocation.SyntheticNetworkTypeId)))
      {
        _pingsPerHop = associatedAdvancedSettings.PingsPerHop;
        _thresholdForContinuousFailingHops =
          associatedAdvancedSettings.ThresholdForContinuousFailingHops;
      }

      _lastHopProbeCount = associatedAdvancedSettings.LastHopProbeCount;

      DnsQueryAttempts = associatedAdvancedSettings.DnsQueryAttempts;

      DnsQueryTimeout = associatedAdvancedSettings.DnsQueryTimeout;

      // A null DSCP value is stored as byte.MaxValue, which is 255.
      _dscpValue = associatedAdvancedSettings.DscpValue ?? byte.MaxValue;

      _ecnValue = associatedAdvancedSettings.EcnValue;

      // At this point _monitorTypeBitFlags has not yet been merged below, so the parser decides
      // between DNS and MQTT from the flags as they stood before this call.
      _additionalConfigurationData = ParseAdditionalConfigurationData(associatedAdvancedSettings.AdditionalConfigurationData);

      CaptureSnapshotFilmStripFreq = associatedAdvancedSettings.CaptureSnapshotFilmStripFreq;

      MaxStepRuntimeSecOverride = associatedAdvancedSettings.MaxStepRuntimeSecOverride;

      long monitorTypeBitFlags = associatedAdvancedSettings.MonitorTypeBitFlags;
      // Merges only when the incoming flags are positive and differ from the current ones, and it
      // only adds bits, never clears them. Ping bits take priority: if the settings carry a ping
      // bit and the test already has a traceroute bit, nothing is added. Traceroute bits are
      // considered only when the settings carry no ping bits. Wifi bits are always ORed in.
      if ((0L < monitorTypeBitFlags) && (monitorTypeBitFlags != _monitorTypeBitFlags))
      {
        long anyPingFlags = (monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPing);
        long anyTracerouteFlags = (monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute);

        if (0L < anyPingFlags)
        {
          if (0L == (_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRouteOrPing))
            _monitorTypeBitFlags |= anyPingFlags;
        }
        else if (0L < anyTracerouteFlags)
        {
          if (0L == (_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute))
            _monitorTypeBitFlags |= anyTracerouteFlags;
        }

        _monitorTypeBitFlags |= (monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticWifi);
      }

      _height = associatedAdvancedSettings.Height;

      HttpSettingsId = associatedAdvancedSettings.HttpSettingsId;

      // A supplied playback time is passed through ParameterDefaultPlaybackTimeSecLimits.Validate;
      // when none is supplied, DefaultPlaybackTimeSec is used.
      PlaybackTime = associatedAdvancedSettings.PlaybackTime.HasValue
        ? ParameterDefaultPlaybackTimeSecLimits.Validate(associatedAdvancedSettings.PlaybackTime.Value)
        : DefaultPlaybackTimeSec;

      // The flags are replaced wholesale, and the next line then clears the one-off description
      // flag whatever the settings carried.
      _testBitFlags = associatedAdvancedSettings.TestBitFlags;

      this.SetTestFlag(AvailableTestFlag.LeftOneOffDescriptionForContinuousTest, false);

      _waitForNoRequestOverride = associatedAdvancedSettings.WaitForNoRequestOverride;

      _width = associatedAdvancedSettings.Width;

      // The self-zone fields are copied only when DoSelfVersusThirdPartyZones holds, and null
      // regex flags are stored as 0.
      if (DoSelfVersusThirdPartyZones)
      {
        _selfZonePattern = associatedAdvancedSettings.SelfZonePattern;

        _selfZoneRegexFlags = associatedAdvancedSettings.SelfZoneRegexFlags ?? 0;

        _isSelfZonePatternInRegexFormat = associatedAdvancedSettings.IsSelfZonePatternInRegexFormat;
      }

      // This runs last, so it sees every value assigned above.
      AdjustBackwardsCompatibleTestFlags();
    }

    /// <summary>
    /// Parse the additional configuration data JSON and store the relevant portion
    /// </summary>
    /// <param name="additionalConfigurationData">Additional configuration data JSON string</param>
    internal string ParseAdditionalConfigurationData(string additionalConfigurationData)
    {
      // The trimmed copy is used only for the checks. Input that is not JSON is returned exactly
      // as given, so "  x " comes back as "  x ".
      string additionalConfigurationDataMinimized = additionalConfigurationData?.Trim();
      if (string.IsNullOrEmpty(additionalConfigurationDataMinimized))
        return null;

      // Only DNS and MQTT have such fields and both of these have JSON format additional configuration data
      if (!additionalConfigurationDataMinimized.StartsWith("{"))
        return additionalConfigurationData;   // backwards compatibility;

      // Both tests read the current _monitorTypeBitFlags; a test with neither the DNS nor the MQTT
      // bits stores nothing.
      bool isDnsAdjustableTest = (0L < (_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticDns));
      bool isMqttAdjustableTest = (0L < (_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticMqtt));
      if (!isDnsAdjustableTest && !isMqttAdjustableTest)
        return null;    // unexpected but we won't store such data if this is not a DNS or MQTT test

      JsonObject jsonObject = new JsonObject();
      try
      {
        jsonObject.Parse(additionalConfigurationData);
        IDictionary<string, JsonObject> dictionaryTypeToFields = jsonObject.DictionaryObject;
        if ((null == dictionaryTypeToFields) || (0 == dictionaryTypeToFields.Count))
          return null;      // the JSON configuration data does not have the data we are looking for

        // DNS is checked first, so a test with both flags reads only dns.ednsSubnet. For example,
        // {"mqtt":{"clientId":"abc"}} returns "abc" for an MQTT-only test and null for a DNS test.
        if (isDnsAdjustableTest)
          return ExtractTestTypeField("dns", "ednsSubnet", dictionaryTypeToFields);

        if (isMqttAdjustableTest)
          return ExtractTestTypeField("mqtt", "clientId", dictionaryTypeToFields);
      }
      catch (JsonObjectException)
      {
        // Malformed JSON is logged as a warning with the test id, and the method falls through to
        // return null.
        LoggerSingleton.Log?.Warn($"SyntheticNodeTest.ParseAdditionalConfigurationData - malformed JSON in test #{_testId}");
      }

      return null;
    }

    /// <summary>
    /// Looks up the object for testType and then fieldName inside it. A string value is returned as
    /// its string, and any other value as its ToString() text; a missing key or an empty object
    /// gives null.
    /// </summary>
    private static string ExtractTestTypeField(string testType, string fieldName, IDictionary<string, JsonObject> dictionaryTestTypeFields)
    {
      if (dictionaryTestTypeFields.TryGetValue(testType, out JsonObject jsonObjectTestTypeFields))
      {
        IDictionary<string, JsonObject> dictionaryTestTypeFields2 = jsonObjectTestTypeFields.DictionaryObject;
        if ((null == dictionaryTestTypeFields2) || (0 == dictionaryTestTypeFields2.Count))
          return null;      // the JSON configuration data for this test type does NOT have the data we are looking for

        if (dictionaryTestTypeFields2.TryGetValue(fieldName, out JsonObject jsonObjectClientSubnet))
        {
          return jsonObjectClientSubnet.IsString ? jsonObjectClientSubnet.StringObject
            : jsonObjectClientSubnet.ToString();
        }
      }

      // no relevant field for this test type could be found
      return null;
    }
  }
}
