/*
 * Maps a synthetic node test (ISyntheticNodeTest) onto agent test settings (ITestSettings) as an
 * AutoMapper type converter. Convert first copies the simpler members, mostly through the mapper
 * in the resolution context, and rewraps each CustomConverterException as a DtoConversionException
 * naming the source and destination members. It then calls InternalConvert, which creates its
 * helper services through the factory on first use and keeps them on the instance for later calls.
 * Unless the test is a legacy mono test, InternalConvert goes on to decrypt credentials, decode
 * request data, build one monitor URL per prioritized monitor type, and apply a few override
 * values.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Dto.Internal.Policies;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Dto.Interfaces.Factories;
using MivoRia.Agent.Foundation.Security;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

#endregion


namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    internal class TestSettingsConverter : ITypeConverter<ISyntheticNodeTest, ITestSettings>
    {
        #region Constants
        /// <summary>
        /// Host of the placeholder base URL used when the source test has no Url.
        /// </summary>
        private const string LocalHost = "localhost";
        /// <summary>
        /// Prefix removed from a source scheme before it is combined with a partial monitor scheme.
        /// </summary>
        private const string HarmonyMonitorSchemeIdPrefixTemp = "cp-";
        /// <summary>
        /// Placeholder scheme put in front of a scheme-less URL so it can be parsed as absolute;
        /// ConvertTestUrlToMonitorUrl later swaps it for the monitor's scheme.
        /// </summary>
        private const string TempScheme = "xxx-temp-zzz";
        private const string SchemeDelimiter = "://";
        /// <summary>
        /// A monitor scheme ending in this hyphen is partial and gets the source scheme, or "http",
        /// appended.
        /// </summary>
        private const string Hyphen = "-";
        #endregion

        #region Fields

        /// <summary>
        /// Creates the destination object when none is supplied, and each helper service on first
        /// use.
        /// </summary>
        private IDtoEntityFactory _factory = null;

        #endregion

        #region Properties

        /// <summary>
        /// This and the next three helpers are null until the first InternalConvert call creates
        /// them; they are then reused for every later conversion by this instance.
        /// </summary>
        private IEncryptionProvider _EncryptionProvider { get; set; }

        private ITestMonitorTypePrioritizerBo _TypePrioritizer { get; set; }

        private IMonitorTypeSchemeIdTable _MonitorTypeSchemeIdTable { get; set; }

        private ILegacyMonoTestFilter LegacyMonoTestFilter { get; set; }

        /// <summary>
        /// Tells TryTokenizeHost which monitor type flags allow wildcard or special characters in a
        /// host.
        /// </summary>
        protected ITestSettingsConverterPolicy TestSettingsConverterPolicy { get; set; }

        #endregion

        #region Constructors
        public TestSettingsConverter(IDtoEntityFactory factory, ITestSettingsConverterPolicy testSettingsConverterPolicy)
        {
            _factory = factory;
            TestSettingsConverterPolicy = testSettingsConverterPolicy;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A null source dictionary leaves the destination untouched; otherwise any existing
        /// dictionary is replaced. Each entry's user name and password are decrypted with that
        /// entry's own AuthenticationKey. Dictionary.Add throws if a key repeats.
        /// </summary>
        private void ConvertAuthenticationCredentials(
            ISyntheticNodeTest srcImmutable,
            ITestSettingsMutable dstMutable)
        {
            if (srcImmutable.DictionaryAuthentication != null)
            {
                dstMutable.AuthenticationCredentials = new Dictionary<string, (TestUserName, TestPassword)>();
                foreach (var kvp in srcImmutable.DictionaryAuthentication)
                {
                    var userNameString = _EncryptionProvider.Decrypt(
                        kvp.Value.AuthenticationUsername,
                        kvp.Value.AuthenticationKey);
                    var authenticationUserName = new TestUserName(userNameString);

                    var passWordString = _EncryptionProvider.Decrypt(
                        kvp.Value.AuthenticationPassword,
                        kvp.Value.AuthenticationKey);
                    var authenticationPassword = new TestPassword(passWordString);

                    dstMutable.AuthenticationCredentials.Add(kvp.Key,
                        (authenticationUserName, authenticationPassword));
                }
            }
        }

        /// <summary>
        /// Each token is read from the entry's AuthenticationPassword field and decrypted with the
        /// entry's AuthenticationKey.
        /// </summary>
        private void ConvertAuthenticationTokens(ISyntheticNodeTest srcImmutable, ITestSettingsMutable dstMutable)
        {
            if (srcImmutable.DictionaryAuthenticationTokens != null)
            {
                dstMutable.AuthenticationTokens = new Dictionary<string, TestToken>();
                foreach (var kvp in srcImmutable.DictionaryAuthenticationTokens)
                {
                    var authenticationTokenString = _EncryptionProvider.Decrypt(
                        kvp.Value.AuthenticationPassword,
                        kvp.Value.AuthenticationKey);
                    var authenticationToken = new TestToken(authenticationTokenString);
                    dstMutable.AuthenticationTokens.Add(kvp.Key, authenticationToken);
                }
            }
        }

        /// <summary>
        /// User name and password are handled independently, and each is assigned only when its
        /// encrypted value is present; both use AuthenticationPasswordKey.
        /// </summary>
        private void ConvertAuthenticationUsernamePassword(ISyntheticNodeTest srcImmutable, ITestSettingsMutable dstMutable)
        {
            if (srcImmutable.AuthenticationUserNameEncrypted != null)
            {
                dstMutable.AuthenticationUserName = _EncryptionProvider.Decrypt(
                    srcImmutable.AuthenticationUserNameEncrypted,
                    srcImmutable.AuthenticationPasswordKey);
            }

            if (srcImmutable.AuthenticationPassword != null)
            {
                dstMutable.AuthenticationPassword = _EncryptionProvider.Decrypt(
                    srcImmutable.AuthenticationPassword,
                    srcImmutable.AuthenticationPasswordKey);
            }
        }

        /// <summary>
        /// HTML content and transactional tests keep the text as-is in their own fields. Other
        /// tests get bytes: Base64 or Hex are decoded, and Text is UTF-8 encoded. If decoding
        /// throws, for example on an invalid Base64 string, the raw text is UTF-8 encoded instead.
        /// Any other format type that doesn't throw leaves RequestSendData unchanged.
        /// </summary>
        private void ConvertRequestPostData(ISyntheticNodeTest hawkTest, ITestSettingsMutable agentTest)
        {
            if (hawkTest.RequestPostData == null)
                return;

            // if the data is the page HTML of an HTML content test, or a transaction script
            if (hawkTest.TestTypeId == AvailableTestType.HtmlContent)
            {
                agentTest.HtmlContent = hawkTest.RequestPostData;
            }
            else if (hawkTest.TestTypeId == AvailableTestType.Transactional)
            {
                agentTest.TransactionScript = hawkTest.RequestPostData;
            }
            else
            {
                // trying 3 different ways to convert.
                var errorInRequestSendData = false;
                // Any exception from decoding is swallowed here so that the UTF-8 fallback below
                // runs.
                try
                {
                    if (hawkTest.RequestPostDataFormatType == AvailableTextFormatType.Base64)
                        agentTest.RequestSendData = System.Convert.FromBase64String(hawkTest.RequestPostData);
                    else if (hawkTest.RequestPostDataFormatType == AvailableTextFormatType.Hex)
                        agentTest.RequestSendData =
                            hawkTest.RequestPostData.ConvertHexStringToByteArray();
                }
                catch (Exception)
                {
                    errorInRequestSendData = true;
                }

                if (hawkTest.RequestPostDataFormatType == AvailableTextFormatType.Text || errorInRequestSendData)
                {
                    agentTest.RequestSendData = Encoding.UTF8.GetBytes(
                        hawkTest.RequestPostData);
                }
            }
        }

        internal Uri ConvertToCanonicalUrl(string hawkTestUrlStr, AvailableMonitorTypeFlags monitorTypeFlag)
        {
            // Presence of "://" anywhere in the string is taken as an existing scheme.
            var hawkTestUrlWithScheme = hawkTestUrlStr.Contains(SchemeDelimiter)
                ? hawkTestUrlStr
                : TempScheme + SchemeDelimiter + hawkTestUrlStr;

            //parse
            int schemeEndIndex = hawkTestUrlWithScheme.IndexOf(SchemeDelimiter);
            string hostName = hawkTestUrlWithScheme.Substring(schemeEndIndex + SchemeDelimiter.Length).Split('/')[0];
            string pathAndQuery = hawkTestUrlWithScheme.Substring(schemeEndIndex + SchemeDelimiter.Length + hostName.Length);

            Uri hawkTestUrl;

            try
            {
                if (Uri.TryCreate(hawkTestUrlWithScheme, UriKind.Absolute, out Uri temp))
                {
                    hawkTestUrl = temp;
                }
                else
                {
                    // Check for IPv6 BEFORE calling the Uri constructor urlWithScheme. If the host name
                    // is a raw IPv6 ip address the Uri constructor will start throwing whenever it tries
                    // to match the host to possible absolute paths (e.g. "www.meow.com/cat/dog")
                    if (IPAddress.TryParse(hostName, out IPAddress address) && address.AddressFamily ==
                        System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        hawkTestUrlWithScheme =
                            $"{hawkTestUrlWithScheme.Substring(0, schemeEndIndex)}{SchemeDelimiter}[{hostName}]{pathAndQuery}";

                        hawkTestUrl = new Uri(hawkTestUrlWithScheme);
                    }
                    else if (TryTokenizeHost(hostName, monitorTypeFlag, out string result))
                    {
                        // The tokenized host takes the place of the original one, and scheme and
                        // path are kept.
                        hawkTestUrlWithScheme =
                            hawkTestUrlWithScheme.Substring(0, schemeEndIndex) + SchemeDelimiter + result + pathAndQuery;
                        hawkTestUrl = new Uri(hawkTestUrlWithScheme);
                    }
                    else
                    {
                        // Parses the original input string, without the placeholder scheme.
                        hawkTestUrl = new Uri(hawkTestUrlStr);
                    }
                }
            }
            catch (UriFormatException exception)
            {
                // The original exception is written into the message text, not attached as an
                // inner exception.
                throw new UriFormatException(
                    $"The input url string ({hawkTestUrlStr}) could not be parsed.{Environment.NewLine}{exception}");
            }

            return hawkTestUrl;
        }

        /// <summary>
        /// Returns true only when the policy allows tokenizing for this flag (HasFlag needs all of
        /// its bits) and tokenizing actually changed the host; in every other case the result
        /// equals the input host.
        /// </summary>
        private bool TryTokenizeHost(string host, AvailableMonitorTypeFlags monitorTypeFlag, out string tokenizedHost)
        {
            bool tokenizationSupported = TestSettingsConverterPolicy.MonitorsSupportingSpecialHostCharacters.HasFlag(monitorTypeFlag);

            tokenizedHost = host;
            if (!string.IsNullOrEmpty(host) && tokenizationSupported)
                tokenizedHost = HostNameUtility.TokenizeWildcardOrSpecialCharactersInHost(host);

            return !string.Equals(host, tokenizedHost, StringComparison.Ordinal);
        }

        /// <summary>
        /// Converts a given testUrl for all the supplied monitorTypes
        /// </summary>
        /// <param name="hawkTest"></param>
        /// <param name="agentTest"></param>
        private void ConvertTestUrls(ISyntheticNodeTest hawkTest, ITestSettingsMutable agentTest)
        {
            var monitorSetId = (MonitorSetId)TypeDescriptor
                .GetConverter(typeof(MonitorSetId))
                .ConvertFrom(hawkTest.GroupNumber);

            // Order of this array sets the order of agentTest.Urls. When Url is set, First needs
            // at least one monitor type.
            var prioritizedMonitorTypeFlagsArray = _TypePrioritizer.GetPrioritizedMonitorTypes(hawkTest.MonitorTypeBitFlags);

            var isLocalHostReplacementUrl = false;
            Uri baseUrl = null;

            // Tokenizing is allowed or refused by the first prioritized monitor type's policy
            // flag.
            if (!string.IsNullOrEmpty(hawkTest.Url))
            {
                // The base url is just used to transform string schemes into a url. Even though it sounds like this
                // should be the first prioritized monitor type, the first several listed monitor types doesn't always
                // have a scheme. This is a reality from Mazu 2.0 where the url given to the feeder is determined not by
                // the prioritized monitor types but the captured monitors identifier from the monitor types flag (which is meta data)
                baseUrl = ConvertToCanonicalUrl(hawkTest.Url, prioritizedMonitorTypeFlagsArray.First());
            }
            else
            {
                baseUrl = new Uri($"{TempScheme}{SchemeDelimiter}{LocalHost}");
                isLocalHostReplacementUrl = true;
            }

            // Becomes true after the first iteration, so only the first monitor type can take the
            // web-transaction path. Example: no Url, a non-transactional test and flags [A, B]
            // with A not RDP. A gets its partial scheme plus "http" on localhost. B goes through
            // ConvertTestUrlToMonitorUrl, where the placeholder scheme is replaced by B's scheme.
            bool isSemiDefaultUrl = false;

            var urlList = new List<Uri>();

            foreach (var monitorTypeFlag in prioritizedMonitorTypeFlagsArray)
            {
                var monitorScheme = _MonitorTypeSchemeIdTable.GetTestMonitorSchema(monitorTypeFlag);

                // This InvalidOperationException is not caught by InternalConvert's
                // UriFormatException handler, so it reaches the caller unwrapped.
                if (string.IsNullOrEmpty(monitorScheme))
                    throw new InvalidOperationException(
                        $"Cannot find a scheme for the monitor type {monitorTypeFlag}.");

                Uri testUrl;

                if (isLocalHostReplacementUrl && !NonUrlTestTypes.Contains(hawkTest.TestTypeId) && !NonWebTransactionalMonitors.Contains(monitorTypeFlag) && !isSemiDefaultUrl)
                {
                    testUrl = ConvertWebTransactionTestToMonitorUrl(baseUrl, monitorScheme);
                }
                else
                {
                    testUrl = ConvertTestUrlToMonitorUrl(baseUrl, monitorScheme);
                }

                urlList.Add(testUrl);
                isSemiDefaultUrl = true;
            }

            // Replaces any earlier list, with one URL per prioritized monitor type.
            agentTest.Urls = urlList;
        }

        private Uri ConvertWebTransactionTestToMonitorUrl(Uri hawkTestUrl, string partialScheme)
        {
            if (!partialScheme.EndsWith(Hyphen, StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    $"INTERNAL INTEGRITY FAILURE! web-based Transaction test monitor scheme must end with {Hyphen}." +
                    $" Received scheme: {partialScheme}");
            }

            UriBuilder builder = new UriBuilder(hawkTestUrl);
            builder.Scheme = partialScheme + "http";

            return builder.Uri;
        }

        private Uri ConvertTestUrlToMonitorUrl(Uri hawkTestUrl, string monitorFullOrPartialScheme)
        {
            Uri agentTestUrl = null;

            // uris are case insensitive
            var hawkScheme = hawkTestUrl.Scheme.ToLowerInvariant();
            // This runs after lowercasing, so prefix matching here depends on the lowercase prefix
            // constant.
            if (hawkScheme.StartsWith(HarmonyMonitorSchemeIdPrefixTemp, StringComparison.InvariantCulture))
                hawkScheme =
                    hawkScheme.Remove(0, HarmonyMonitorSchemeIdPrefixTemp.Length); // remove HARMONY_SchemeIdPrefixTemp


            UriBuilder builder = new UriBuilder(hawkTestUrl);
            if (hawkScheme.Equals(TempScheme, StringComparison.InvariantCultureIgnoreCase))
                builder.Scheme = monitorFullOrPartialScheme;
            else
            {
                builder.Scheme = monitorFullOrPartialScheme.EndsWith(Hyphen, StringComparison.Ordinal)
                    ? monitorFullOrPartialScheme + hawkScheme
                    : monitorFullOrPartialScheme;

                // Setting -1 makes UriBuilder omit the port. Without it, a default port of the old
                // scheme would be written out explicitly under the new one.
                if (hawkTestUrl.IsDefaultPort)
                {
                    //clear out & rebuild the port
                    builder.Port = -1;
                }
            }

            agentTestUrl = builder.Uri;

            return agentTestUrl;
        }

        /// <summary>
        /// Only positive values are applied; zero or negative values leave the destination's
        /// existing MaxStepRuntime and PingBufferSize.
        /// </summary>
        private void TemporaryConvertProblematicDtoMappings(
            ISyntheticNodeTest srcImmutable,
            ITestSettingsMutable dstMutable)
        {
            // maxstepruntime
            if (srcImmutable.MaxStepRuntimeSecOverride > 0)
                dstMutable.MaxStepRuntime = new Seconds(
                    (long)srcImmutable.MaxStepRuntimeSecOverride);

            // ping buffer size
            if (srcImmutable.PingBufferSize > 0)
                dstMutable.PingBufferSize = new Bytes(
                    (int)srcImmutable.PingBufferSize);
        }
        #endregion


        #region Interface Members
        /// <summary>
        /// Sets only the factory; TestSettingsConverterPolicy keeps its default.
        /// </summary>
        public TestSettingsConverter(IDtoEntityFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// A null dst is replaced by a new factory-made object, and a null src returns that object
        /// with no fields set. Each member mapping turns only CustomConverterException into
        /// DtoConversionException; any other exception type passes through unchanged.
        /// </summary>
        public ITestSettings Convert(ISyntheticNodeTest src, ITestSettings dst, ResolutionContext context)
        {
            if (dst == null)
                dst = _factory.Create<ITestSettings>();

            // just return an empty object if a null object is passed in
            if (src == null)
                return dst;

            var dstMutable = (ITestSettingsMutable)dst;

            try
            {
                // Needs a map from the source file data to IDictionary<int, IFileReference> to be
                // registered with the mapper.
                dstMutable.FileReferences = context.Mapper.Map<IDictionary<int, IFileReference>>(src.DictionaryFileData);
            }
            catch (CustomConverterException exception)
            {
                throw new DtoConversionException("ISyntheticNodeTest", "DictionaryFileData", "System.Collections.Generic.IReadOnlyDictionary`2[[System.Int32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFileReferenceData, MivoRia.Agent.Domain.Net46, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]", src.DictionaryFileData, "ITestSettings", "FileReferences", typeof(IDictionary<int, IFileReference>), exception);
            }

			try
			{
				// Uses a TypeDescriptor converter rather than the mapper. Exceptions from that
				// path are not CustomConverterException and are not wrapped.
				dstMutable.MaxDownloadBytes = ConvertWithTypeConverter<Bytes>(src.MaxDownloadBytes);
			}
			catch (CustomConverterException exception)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "MaxDownloadBytes", typeof(int).ToString(), src.MaxDownloadBytes, "ITestSettings", "MaxDownloadBytes", typeof(Bytes), exception);
			}

			try
            {
                dstMutable.PingAttempts = context.Mapper.Map<short>(src.PingAttempts);
            }
            catch (CustomConverterException exception)
            {
                throw new DtoConversionException("ISyntheticNodeTest", "PingAttempts", typeof(short).ToString(), src.PingAttempts, "ITestSettings", "PingAttempts", typeof(short), exception);
            }

            try
            {
                dstMutable.PingOverride = context.Mapper.Map<string>(src.PingOverride);
            }
            catch (CustomConverterException exception)
            {
                throw new DtoConversionException("ISyntheticNodeTest", "PingOverride", typeof(string).ToString(), src.PingOverride, "ITestSettings", "PingOverride", typeof(string), exception);
            }

            try
            {
                dstMutable.ProxyConfigs = context.Mapper.Map<IList<IProxyConfig>>(src.ListProxyConfig);
            }
            catch (CustomConverterException exception)
            {
                throw new DtoConversionException("ISyntheticNodeTest", "ListProxyConfig", "System.Collections.Generic.IReadOnlyList`1[[MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederProxyConfig, MivoRia.Agent.Domain.Net46, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]", src.ListProxyConfig, "ITestSettings", "ProxyConfigs", typeof(IList<IProxyConfig>), exception);
            }

            try
            {
                dstMutable.RequestHeaders = context.Mapper.Map<IList<IRequestHeader>>(src.ListRequestHeaders);
            }
            catch (CustomConverterException exception)
            {
                throw new DtoConversionException("ISyntheticNodeTest", "ListRequestHeaders", "System.Collections.Generic.IReadOnlyList`1[[MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederAssociatedRequestHeaderFlyweight, MivoRia.Agent.Domain.Net46, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]", src.ListRequestHeaders, "ITestSettings", "RequestHeaders", typeof(IList<IRequestHeader>), exception);
            }

            try
            {
                dstMutable.TestBitFlags = context.Mapper.Map<AvailableTestFlag>(src.TestBitFlags);
            }
            catch (CustomConverterException exception)
            {
                throw new DtoConversionException("ISyntheticNodeTest", "TestBitFlags", typeof(AvailableTestFlag).ToString(), src.TestBitFlags, "ITestSettings", "TestBitFlags", typeof(AvailableTestFlag), exception);
            }

            try
            {
                // TestId is built from two source values, TestId and InstantaneousId.
                dstMutable.TestId = new TestId(src.TestId, src.InstantaneousId);
            }
            catch (CustomConverterException exception)
            {
                throw new DtoConversionException("ISyntheticNodeTest", "TestId; InstantaneousId", $"{typeof(long).ToString()}; {typeof(long).ToString()}", $"{src.TestId}; {src.InstantaneousId}", "ITestSettings", "TestId", typeof(TestId), exception);
            }

            // InternalConvert doesn't reassign the reference, so dst and dstMutable stay the same
            // object.
            InternalConvert(src, context, ref dstMutable);

            return dst;
        }

        /// <summary>
        /// A null source gives default(T). A TypeConverter for T is used when it accepts the
        /// source's runtime type; otherwise System.Convert.ChangeType is tried, which needs an
        /// IConvertible source and throws if the conversion isn't possible.
        /// </summary>
        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null)
                return default;
            Type destinationType = typeof(T);
            TypeConverter destinationTypeConverter = TypeDescriptor.GetConverter(destinationType); //TypeConverters are very cheap to construct

            if (destinationTypeConverter.CanConvertFrom(srcValue.GetType()))
                return (T)destinationTypeConverter.ConvertFrom(srcValue);
            else
                return (T)System.Convert.ChangeType(srcValue, typeof(T));
        }

        /// <summary>
        /// Each helper is created only if still null, and the mono filter is created through its
        /// own factory. For a legacy mono test the method returns at once, leaving only the members
        /// Convert already set.
        /// </summary>
        private void InternalConvert(ISyntheticNodeTest src, ResolutionContext context, ref ITestSettingsMutable dstMutable)
        {
            if (_EncryptionProvider == null)
                _EncryptionProvider = _factory.Create<IEncryptionProvider>();

            if (_TypePrioritizer == null)
                _TypePrioritizer = _factory.Create<ITestMonitorTypePrioritizerBo>();

            if (_MonitorTypeSchemeIdTable == null)
                _MonitorTypeSchemeIdTable = _factory.Create<IMonitorTypeSchemeIdTable>();

            if (LegacyMonoTestFilter == null)
            {
                ILegacyMonoTestFilterFactory filterFactory = _factory.Create<ILegacyMonoTestFilterFactory>();
                LegacyMonoTestFilter = filterFactory.Create();
            }

            bool isLegacyMonoTest = LegacyMonoTestFilter.IsLegacyMonoTest(src);

            if (isLegacyMonoTest)
                return;

            // Credential decryption must come after the lazy setup above, because it uses
            // _EncryptionProvider.
            ConvertAuthenticationUsernamePassword(src, dstMutable);
            ConvertAuthenticationCredentials(src, dstMutable);
            ConvertAuthenticationTokens(src, dstMutable);
			ConvertRequestPostData(src, dstMutable);

			try
            {
                ConvertTestUrls(src, dstMutable);
            }
            catch (UriFormatException exception)
            {
                // Only URL parse failures are wrapped here, as a DtoConversionException with the
                // source Url and the reflected types of the Url and Urls properties.
                throw new DtoConversionException("ISyntheticNodeTest", "Url", typeof(ISyntheticNodeTest).GetProperty("Url").PropertyType.ToString(), src.Url, "ITestSettings", "Urls", typeof(ITestSettings).GetProperty("Urls").PropertyType, exception);
            }

            // Runs last, so these overrides are the final values in the destination.
            TemporaryConvertProblematicDtoMappings(src, dstMutable);
        }
        #endregion
        
        /// <summary>
        /// Test types whose first URL skips the web-transaction conversion even when no Url is
        /// given.
        /// </summary>
        private readonly ISet<AvailableTestType> NonUrlTestTypes = new HashSet<AvailableTestType>()
        {
            AvailableTestType.Transactional
        };

        /// <summary>
        /// Monitor types that also skip the web-transaction conversion, so their placeholder URL
        /// takes the monitor's own scheme instead.
        /// </summary>
        private readonly ISet<AvailableMonitorTypeFlags> NonWebTransactionalMonitors = new HashSet<AvailableMonitorTypeFlags>()
        {
            AvailableMonitorTypeFlags.Monitor_RDP
        };
    }
}
