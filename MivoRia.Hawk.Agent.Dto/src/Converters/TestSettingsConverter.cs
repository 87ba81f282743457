/*
 * Produces the test settings for a source test. Convert copies plain fields, maps the file
 * reference and request headers through context.Mapper and builds the TestId. InternalConvert then
 * resolves the encryption provider and the monitor type discriminator on first use and runs three
 * steps: credential decryption, post data decoding and monitor URL building. URL building puts the
 * test URL into canonical form once, then derives one URL per prioritized monitor type that has a
 * scheme prefix, in priority order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

using Autofac;

using AutoMapper;

using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Hawk.Agent.Dto.Interfaces;
using MivoRia.Hawk.Agent.Foundation.Security;
using MivoRia.Hawk.Agent.Foundation.String;

namespace MivoRia.Hawk.Agent.Dto.Converters
{
    internal class TestSettingsConverter : ITypeConverter<ISyntheticNodeTest, ITestSettings>
    {
        #region private constant(s)

        private const string LocalHost = "localhost";
        /// <summary>
        /// Schemes that already start with this prefix are treated as monitor schemes and passed
        /// through unchanged.
        /// </summary>
        private const string TempMonitorSchemeIdPrefix = "cp-";
        /// <summary>
        /// Placeholder scheme added to a URL that has no "://", so that Uri can parse it; the
        /// monitor scheme later replaces it entirely.
        /// </summary>
        private const string TempScheme = "xxx-temp-zzz";
        private const string SchemeDelimiter = "://";

        #endregion

        #region private static readonly memebr(s)

        /// <summary>
        /// Only these two monitor types have a prefix, so any other type returned by the
        /// discriminator produces no URL.
        /// </summary>
        private static readonly IReadOnlyDictionary<AvailableMonitorTypeFlags, string> TempMonitorSchemeIdPrefixTable =
            new Dictionary<AvailableMonitorTypeFlags, string>()
            {
                { AvailableMonitorTypeFlags.LegacyMonitor, "cp-sno-" },
                { AvailableMonitorTypeFlags.EvalextendMonitor, "cp-sno-http" }
            };

        #endregion

        #region property(s)

        /// <summary>
        /// Resolved lazily in InternalConvert and then kept for the life of this converter.
        /// </summary>
        private IEncryptionProvider _EncryptionProvider { get; set; }
        private ILifetimeScope _globalScope;
        private ITestMonitorTypeDiscriminatorBo _TypeDiscriminator { get; set; }

        #endregion

        #region private method(s)

        /// <summary>
        /// Each value is decrypted only when it is non-null, and both use the same
        /// AuthenticationPasswordKey; a null value leaves the destination field as it was.
        /// </summary>
        private void ConvertAuthenticationCredentials(ISyntheticNodeTest srcImmutable, ITestSettingsMutable dstMutable)
        {
            if (srcImmutable.AuthenticationUserNameEncrypted != null)
            {
                dstMutable.AuthenticationUserName =
                    _EncryptionProvider.Decrypt(
                        srcImmutable.AuthenticationUserNameEncrypted,
                        srcImmutable.AuthenticationPasswordKey);
            }

            if (srcImmutable.AuthenticationPassword != null)
            {
                dstMutable.AuthenticationPassword =
                    _EncryptionProvider.Decrypt(
                        srcImmutable.AuthenticationPassword,
                        srcImmutable.AuthenticationPasswordKey);
            }
        }

        /// <summary>
        /// Browser tests take the text as HTML and transaction tests take it as a script; all other
        /// tests decode it to bytes according to its format. A format other than Base64, Hex or
        /// Asci leaves RequestSendData unset.
        /// </summary>
        private void ConvertRequestPostData(ISyntheticNodeTest hawkTest, ITestSettingsMutable agentTest)
        {
            // Empty String is valid value for RequestSendData.
            if (hawkTest.RequestPostData == null) { return; }

            // ==========================  Web Transaction (Scripted) and Web Browser Tests ==========================

            if (hawkTest.TestTypeId == AvailableTestType.WebBrowserTest)
            {
                agentTest.HtmlContent = hawkTest.RequestPostData;
                return;
            }

            if (hawkTest.TestTypeId == AvailableTestType.WebTransaction)
            {
                agentTest.TransactionScript = hawkTest.RequestPostData;
                return;
            }

            
            // ==========================  All Other Tests ==========================
            if (hawkTest.RequestPostDataFormatType == AvailableTextFormatType.Base64)
            {
                // Throws FormatException when the text is not valid Base64.
                agentTest.RequestSendData = System.Convert.FromBase64String(hawkTest.RequestPostData);
                return;
            }

            if (hawkTest.RequestPostDataFormatType == AvailableTextFormatType.Hex)
            {
                agentTest.RequestSendData = hawkTest.RequestPostData.ConvertHexStringToByteArray();
                return;
            }

            if (hawkTest.RequestPostDataFormatType == AvailableTextFormatType.Asci)
            {
                // Asci text is encoded as UTF-8, which gives the same bytes as ASCII for plain
                // ASCII characters.
                agentTest.RequestSendData = Encoding.UTF8.GetBytes(hawkTest.RequestPostData);
            }
        }

        private void ConvertTestUrls(ISyntheticNodeTest hawkTest, ITestSettingsMutable agentTest)
        {
            // GroupNumber is converted through the TypeDescriptor converter registered for
            // MonitorSetId; the discriminator uses it together with the bit flags to order the
            // monitor types.
            var testMasterId = (MonitorSetId)TypeDescriptor.GetConverter(typeof(MonitorSetId)).ConvertFrom(hawkTest.GroupNumber);

            IEnumerable<AvailableMonitorTypeFlags> monitorTypes =
                _TypeDiscriminator.GetPrioritizedMonitorTypes(hawkTest.MonitorTypeBitFlags, testMasterId);

            // Parsed once and reused for every monitor type; an unparsable URL throws
            // UriFormatException here.
            var hawkUrl = ConvertToCanonicalUrl(hawkTest.Url);

            var monitorUrls = new List<Uri>();

            foreach (var monitorType in monitorTypes)
            {
                // Types without a prefix entry are skipped, so Urls can end up empty.
                if (TempMonitorSchemeIdPrefixTable.ContainsKey(monitorType))
                {
                    var monitorSchemeId = TempMonitorSchemeIdPrefixTable[monitorType];

                    var monitorUrl = ConvertTestUrlToMonitorUrl(hawkUrl, monitorSchemeId);
                    monitorUrls.Add(monitorUrl);
                }
            }

            // Replaces any existing list rather than adding to it.
            agentTest.Urls = monitorUrls;
        }

        private Uri ConvertToCanonicalUrl(string hawkTestUrlStr)
        {
            var hawkTestUrl = hawkTestUrlStr;

            // default to localhost when no domain is provided
            if (String.IsNullOrEmpty(hawkTestUrl))
            {
                hawkTestUrl = LocalHost;
            }

            // Uri requires at minimum the scheme component exist
            if (hawkTestUrl.IndexOf(SchemeDelimiter) < 0)
            {
                hawkTestUrl = TempScheme + SchemeDelimiter + hawkTestUrl;
            }

            var retVal = new Uri(hawkTestUrl);

            return retVal;
        }

        private Uri ConvertTestUrlToMonitorUrl(Uri hawkTestUrl, string monitorScheme)
        {
            Uri retVal = null;

            var schemeToLower = hawkTestUrl.Scheme.ToLowerInvariant();

            // schemes without the cp- prefix get the monitor scheme
            if (!schemeToLower.StartsWith(TempMonitorSchemeIdPrefix, StringComparison.InvariantCulture))
            {
                // The builder copies host, port, path and query from the parsed URL, so only the
                // scheme changes below.
                var urlBuilder = new UriBuilder(hawkTestUrl);

                // TempScheme = "xxx-temp-zzz";
                if (schemeToLower.Equals(TempScheme, StringComparison.InvariantCultureIgnoreCase))
                {
                    urlBuilder.Scheme = monitorScheme;
                }
                else
                {
                    // The original scheme is appended to the prefix, for example https with
                    // "cp-sno-" gives "cp-sno-https".
                    urlBuilder.Scheme = monitorScheme + schemeToLower;

                    // to avoid schemes like cp-sno-http:... requiring explicit declaration of the port
                    if (hawkTestUrl.IsDefaultPort)
                    {
                        urlBuilder.Port = -1;
                    }
                }

                retVal = urlBuilder.Uri;
            }
            else
            {
                // it is already prefixed
                retVal = hawkTestUrl;
            }

            return retVal;
        }

        #endregion

        #region constructor(s)

        public TestSettingsConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        #endregion

        #region ITypeConverter<ISyntheticNodeTest, ITestSettings> Implementation

        /// <summary>
        /// Resolves a destination when none is given. A null source returns that destination
        /// without changes.
        /// </summary>
        public ITestSettings Convert(
            ISyntheticNodeTest src,
            ITestSettings dst,
            ResolutionContext context)
        {
            // create new destination if when not provided
            if (dst == null) { dst = _globalScope.Resolve<ITestSettings>(); }
            if (src == null) { return dst; }

            var dstMutable = (ITestSettingsMutable)dst;

            dstMutable.FileReference = context.Mapper.Map<IFileReference>(src);
            dstMutable.IsMivoria = src.IsMivoRia;
            dstMutable.PingAttempts = src.PingAttempts;
            dstMutable.PingOverride = src.PingOverride;
            // The existing header list is passed as the destination for the list mapping.
            dstMutable.RequestHeaders = context.Mapper.Map<IReadOnlyList<IFeederAssociatedRequestHeaderFlyweight>, IList<IRequestHeader>>(src.ListRequestHeaders, dstMutable.RequestHeaders);
            dstMutable.TestBitFlags = src.TestBitFlags;
            // The identity combines the test id, the instantaneous id and the MivoRia flag.
            dstMutable.TestId = new TestId(src.TestId, src.InstantaneousId, src.IsMivoRia);

            InternalConvert(src, context, ref dstMutable);

            return dst;
        }

        #endregion

        #region private method(s)

        /// <summary>
        /// Returns default(T) for null, otherwise converts through the TypeDescriptor converter for
        /// T.
        /// </summary>
        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null) { return default(T); }

            T retVal;

            retVal = (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(srcValue);

            return retVal;
        }

        /// <summary>
        /// Both services must be resolved before the helper calls, because credential decryption
        /// uses the encryption provider and URL building uses the discriminator.
        /// </summary>
        private void InternalConvert(ISyntheticNodeTest src, ResolutionContext context, ref ITestSettingsMutable dstMutable)
        {
            if (_EncryptionProvider == null)
            {
                _EncryptionProvider = _globalScope.Resolve<IEncryptionProvider>();
            }

            if (_TypeDiscriminator == null)
            {
                _TypeDiscriminator = _globalScope.Resolve<ITestMonitorTypeDiscriminatorBo>();
            }

            ConvertAuthenticationCredentials(src, dstMutable);
            ConvertRequestPostData(src, dstMutable);
            ConvertTestUrls(src, dstMutable);
        }

        #endregion
    }
}
