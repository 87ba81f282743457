/*
 * Holds the text captured for one test (request headers, response headers, response content, SSL
 * certificate text), plus a sub-ID and a flag saying whether the response content is JSON-escaped.
 * The same fields go out in three forms: a version-gated binary layout (Write/Read), a JSON object
 * with HTML-encoded content, and protobuf through the ProtoMember attributes. The version comes
 * from BaseVersionedData, and every version-aware method branches on it the same way: version 3
 * adds the escaped flag and version 4 adds the certificate text. Public setters go through
 * ConfigParameter.SetMember with a per-field size limit from CaptureServerUtility, while
 * Read(BinaryReader), Adjust and the Clear methods write the fields directly. Binary Read must
 * consume fields in exactly the order Write emits them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using ProtoBuf;

namespace MivoRia.Hawk.Common.CaptureServer.Library
{
    /// <summary>
    /// NOTE: We can't have a .Mono or .Win32 DerivedClass of a Class that does not share any common .Mono or .Win32 ancestors (i.e., one is only a .Mono and the other is a .Win32
    /// )
    /// </summary>
    [ProtoContract]
    public class TextCaptureData : BaseVersionedData, IJsonReaderWriter, IBinaryReaderWriter, ICloneable, IEquatable<TextCaptureData>, IRandomize
    {
        /// <summary>
        /// The current 'from-disk' file version for TextCaptureData (NOTE: WE MUST CONTINUE TO SUPPORT OLDER (FROM-DISK) FILE VERSIONS)
        /// </summary>
        public const byte CurrentVersionValue = 4;

        /// <summary>
        /// The type of the class that inherits this one
        /// </summary>               
        public const string ClassName = "TextCaptureData";

        /// <summary>
        /// Read looks up the same constants that Write emits, so renaming a key makes JSON written
        /// earlier lose that field when it is read back.
        /// </summary>
        public const string JsonKeyVersion = "ver";

        public const string JsonKeyIsResponseContentJsonEscaped = "is_resp_c_json";

        public const string JsonKeyRequestHeaders = "req_h";

        public const string JsonKeyResponseContent = "resp_c";

        public const string JsonKeyResponseHeaders = "resp_h";

        public const string JsonKeySslCertificateData = "cert";

        public const string JsonKeySubId = "sub_id";

        // Randomize keys
        public const string RandomizeVersionKey = "TextCaptureData.Version";
        /// <summary>
        /// These names are the lookup keys into the parameters dictionary given to Randomize, and
        /// several are also passed to ConfigParameter.SetMember by the property setters.
        /// </summary>
        public const string RandomizeHasSslCertificateDataKey = "TextCaptureData.HasSslCertificateData";
        public const string RandomizeIsResponseContentJsonEscapedKey = "TextCaptureData.IsResponseContentJsonEscaped";
        public const string RandomizeRequestHeadersKey = "TextCaptureData.RequestHeaders";
        public const string RandomizeResponseContentKey = "TextCaptureData.ResponseContent";
        public const string RandomizeResponseHeadersKey = "TextCaptureData.ResponseHeaders";
        public const string RandomizeSslCertificateDataKey = "TextCaptureData.SslCertificateData";
        public const string RandomizeSubIdKey = "TextCaptureData.SubId";

        private bool _isResponseContentJsonEscaped = false;
        /// <summary>
        /// The default choice list holds only CurrentVersionValue.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] {CurrentVersionValue});

        private string _requestHeaders = null;
        private static readonly RandomizeParameter RandomizeHasSslCertificateData = new BooleanRandomizeParameter(RandomizeHasSslCertificateDataKey, 25);

        /// <summary>
        /// The choice list has two zeros and one one, so only one of its three entries maps to
        /// true.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsResponseContentJsonEscaped = new RandomizeParameter(RandomizeIsResponseContentJsonEscapedKey, new long[] {0, 0, 1});

        private static readonly RandomizeParameter RandomizeRequestHeaders = new EnglishStringRandomizeParameter(RandomizeRequestHeadersKey, RandomizeStringCase.LowerAndUpper, 8, 512);

        private string _responseContent = null;
        private string _responseHeaders = null;
        private static readonly RandomizeParameter RandomizeResponseContent = new EnglishStringRandomizeParameter(RandomizeResponseContentKey, RandomizeStringCase.LowerAndUpper, 128, 1024);
        private static readonly RandomizeParameter RandomizeResponseHeaders = new EnglishStringRandomizeParameter(RandomizeResponseHeadersKey, RandomizeStringCase.LowerAndUpper, 8, 512);
        private string _sslCertificateData = null;
        private static readonly RandomizeParameter RandomizeSslCertificateData = new EnglishStringRandomizeParameter(RandomizeSslCertificateDataKey, RandomizeStringCase.LowerAndUpper, 128, 1024);

        private ushort _subId = 0;

        /// <summary>
        /// Not copied by the copy constructor, not serialized and not compared in Equals, so a
        /// clone or a deserialized object starts with it null.
        /// </summary>
        private object _associatedObject;

        private static readonly RandomizeParameter RandomizeSubId = new RandomizeParameter(RandomizeSubIdKey, 0, 100);

        /// <summary>
        /// True when any of the four text fields is non-null; an empty string counts as present.
        /// ToString returns an empty string when this is false.
        /// </summary>
        internal bool HasHeadersOrContent
        {
            get { return HasRequestHeaders || HasResponseHeaders || HasResponseContent || HasSslCertificateData; }
        }

        internal bool HasRequestHeaders
        {
            get { return _requestHeaders != null; }
        }

        internal bool HasResponseContent
        {
            get { return _responseContent != null; }
        }

        internal bool HasResponseHeaders
        {
            get { return _responseHeaders != null; }
        }

        internal bool HasSslCertificateData
        {
            get { return _sslCertificateData != null; }
        }

        /// <summary>
        /// NOTE: This member is only used by binary serialization (not JSON serialization)
        /// </summary>
        [ProtoMember(1)]
        public bool IsResponseContentJsonEscaped
        {
            get { return _isResponseContentJsonEscaped; }
            set { _isResponseContentJsonEscaped = value; }
        }

        [ProtoMember(2)]
        public string RequestHeaders
        {
            get { return _requestHeaders; }
            // The setter passes MaxRequestHeaderBytes as the limit to ConfigParameter.SetMember
            // instead of assigning the field directly.
            set { ConfigParameter.SetMember(ref _requestHeaders, value, CaptureServerUtility.MaxRequestHeaderBytes, RandomizeRequestHeadersKey); }
        }

        /// <summary>
        /// Counts characters, not bytes, and gives 0 for null.
        /// </summary>
        public int RequestHeadersLength
        {
            get { return _requestHeaders == null ? 0 : _requestHeaders.Length; }
        }

        [ProtoMember(3)]
        public string ResponseContent
        {
            get { return _responseContent; }
            set { ConfigParameter.SetMember(ref _responseContent, value, CaptureServerUtility.MaxResponseContentBytes, RandomizeResponseContentKey); }
        }

        /// <summary>
        /// Don't set the ResponseContent (such that it will reject more than CaptureServerUtility.MaxResponseContentBytes)
        /// </summary>
        public string ResponseContentRoot
        {
            get { return _responseContent; }
            // Writes the same backing field as ResponseContent, but with the
            // MaxResponseContentBytesRoot limit and its own key, so reading it returns exactly
            // what ResponseContent returns.
            set { ConfigParameter.SetMember(ref _responseContent, value, CaptureServerUtility.MaxResponseContentBytesRoot, "TextCaptureData.ResponseContentRoot"); }
        }

        public string ResponseContentHttpEncoded
        {
            get
            {
                // Null stays null instead of becoming an empty string. For example, "<b>" becomes
                // "&lt;b&gt;".
                string retVal = null;
                if (_responseContent != null)
                {
                    retVal = HttpUtility.HtmlEncode(_responseContent);
                }
                return retVal;
            }
        }

        public int ResponseContentLength
        {
            get { return _responseContent == null ? 0 : _responseContent.Length; }
        }

        [ProtoMember(4)]
        public string ResponseHeaders
        {
            get { return _responseHeaders; }
            set { ConfigParameter.SetMember(ref _responseHeaders, value, CaptureServerUtility.MaxResponseHeaderBytes, RandomizeResponseHeadersKey); }
        }

        public int ResponseHeadersLength
        {
            get { return _responseHeaders == null ? 0 : _responseHeaders.Length; }
        }

        [ProtoMember(5)]
        public string SslCertificateData
        {
            get { return _sslCertificateData; }
            set { ConfigParameter.SetMember(ref _sslCertificateData, value, CaptureServerUtility.MaxSslCertificateDataBytes, RandomizeSslCertificateDataKey); }
        }

        public int SslCertificateDataLength
        {
            get { return _sslCertificateData == null ? 0 : _sslCertificateData.Length; }
        }

        /// <summary>
        /// The current or past sub_id assigned by the Server for the Agent.  
        /// This is to facilitate yellow-screen improvements, while still preserving privacy.
        /// Maintain a local monotonically increasing ID for each URL that gets tested, and add another column in the master DB to store it for each test.
        /// 
        /// From an OM prospective, each repeat run of the same URL gets assigned a sub-ID, and the portal can handle the visualization of the test data appropriately / grouping the same-URL tests.  From an NPM prospective, each repeat test will be a unique test and happen like any other test, nothing special. 
        /// </summary>
        [ProtoMember(6)]
        public ushort SubId
        {
            get { return _subId; }
            set { _subId = value; }
        }

        /// <summary>
        /// Sums character counts of the four text fields, with a null field adding 0; SubId and the
        /// flag are not counted.
        /// </summary>
        public int TotalLength
        {
            get { return RequestHeadersLength + ResponseContentLength + SslCertificateDataLength + ResponseHeadersLength; }
        }

        public object AssociatedObject
        {
            get { return _associatedObject; }
            set { _associatedObject = value; }
        }

        /// <summary>
        /// Clear resets Version to this value, so a cleared object is always at version 4.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// The constructor
        /// </summary>
        public TextCaptureData() : base()
        {
        }

        /// <summary>
        /// The copy constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        public TextCaptureData(TextCaptureData copyFrom)
            : base(copyFrom)
        {
            // Only the six serialized fields are copied; the strings are shared references and
            // AssociatedObject is left unset.
            _isResponseContentJsonEscaped = copyFrom._isResponseContentJsonEscaped;
            _requestHeaders = copyFrom._requestHeaders;
            _responseContent = copyFrom._responseContent;
            _responseHeaders = copyFrom._responseHeaders;
            _sslCertificateData = copyFrom._sslCertificateData;
            _subId = copyFrom._subId;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Forwards this class's current version and version key, so the shared utility can
            // pick parameters for the requested version.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new TextCaptureData(this);
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Serialize in binary
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(BinaryWriter writer)
        {
            // The base record comes first, and Version is read after it so the branches below
            // follow the version this object carries.
            base.Write(writer);

            var version = Version;

            // The sub-ID is written for every version and always precedes the text fields; Read
            // expects it in the same position.
            writer.Write(_subId);

            // Layout by version: 1 = plain strings; 2 = compressed strings; 3 adds the escaped
            // flag; 4 adds the certificate. For example, a version-3 object writes the sub-ID,
            // three compressed strings and the flag, and drops any certificate text it holds.
            if (version > 1)
            {
                BinaryFileUtility.WriteVarString2Compressed(writer, _requestHeaders);
                BinaryFileUtility.WriteVarString2Compressed(writer, _responseHeaders);
                BinaryFileUtility.WriteVarString4Compressed(writer, _responseContent);

                if (version > 2)
                {
                    writer.Write(_isResponseContentJsonEscaped);

                    if (version > 3)
                    {
                        BinaryFileUtility.WriteVarString4Compressed(writer, _sslCertificateData);
                    }
                }
            }
            else
            {
                // WARNING: NOT-SUPPORTED!!  Version = 1
                BinaryFileUtility.WriteVarString2(writer, _requestHeaders);
                BinaryFileUtility.WriteVarString2(writer, _responseHeaders);
                BinaryFileUtility.WriteVarString4(writer, _responseContent);
            }

            // Read ends with ReadEndOfRecord, so both sides must emit and consume this marker
            // after the last field.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Deserialize from binary
        /// </summary>
        /// <param name="reader"></param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            var version = Version;

            // Mirrors Write: the sub-ID, then the strings, then the version-gated fields.
            _subId = reader.ReadUInt16();

            // Reset here because records older than version 3 do not carry the flag; otherwise a
            // value left by an earlier Read on the same object would survive.
            _isResponseContentJsonEscaped = false;
            _sslCertificateData = null;

            if (version > 1)
            {
                // Each call overwrites the field through ref, so values from a previous Read do
                // not carry over.
                BinaryFileUtility.ReadVarString2Compressed(reader, ref _requestHeaders);
                BinaryFileUtility.ReadVarString2Compressed(reader, ref _responseHeaders);
                BinaryFileUtility.ReadVarString4Compressed(reader, ref _responseContent);
                if (version > 2)
                {
                    _isResponseContentJsonEscaped = reader.ReadBoolean();

                    if (version > 3)
                    {
                        // Only version 4 and later carry certificate text. For older versions the
                        // field stays null from the reset above.
                        BinaryFileUtility.ReadVarString4Compressed(reader, ref _sslCertificateData);
                    }
                }
            }
            else
            {
                // WARNING: NOT-SUPPORTED!!  Version = 1
                BinaryFileUtility.ReadVarString2(reader, ref _requestHeaders);
                BinaryFileUtility.ReadVarString2(reader, ref _responseHeaders);
                BinaryFileUtility.ReadVarString4(reader, ref _responseContent);
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Serialize to JSON
        /// </summary>
        /// <param name="writer"></param>
        public void Write(out JsonObject writer)
        {
            #region version-1

            // The capacity of 9 only sizes the dictionary. Version and sub_id are always written,
            // even when zero.
            var jsonFiles = new Dictionary<string, JsonObject>(9)
                                {
                                    {JsonKeyVersion, new JsonObject((long) Version)},
                                    {JsonKeySubId, new JsonObject((long) _subId)}
                                };
            #endregion

            #region version-2
            // Null fields are left out entirely, and Read leaves them null after its Clear. An
            // empty string is still written.
            if (_requestHeaders != null)
            {
                jsonFiles.Add(JsonKeyRequestHeaders, new JsonObject(_requestHeaders));
            }

            if (_responseHeaders != null)
            {
                jsonFiles.Add(JsonKeyResponseHeaders, new JsonObject(_responseHeaders));
            }

            if (_responseContent != null)
            {
                // Response content is written HTML-encoded. Read decodes it, so a JSON round trip
                // returns the original content.
                jsonFiles.Add(JsonKeyResponseContent, new JsonObject(ResponseContentHttpEncoded));
            }
            #endregion

            #region version-3
            var version = Version;

            // The escaped flag is written only for version 3 and up and only when true, since
            // Read's Clear already leaves it false. The certificate is written only for version 4
            // and up.
            if (version > 2)
            {
                if (_isResponseContentJsonEscaped)
                {
                    jsonFiles.Add(JsonKeyIsResponseContentJsonEscaped, new JsonObject(_isResponseContentJsonEscaped));
                }

                if (version > 3)
                {
                    if (_sslCertificateData != null)
                    {
                        jsonFiles.Add(JsonKeySslCertificateData, new JsonObject(_sslCertificateData));
                    }
                }
            }
            #endregion

            // The key/value dictionary becomes the single JSON object handed back to the caller.
            writer = new JsonObject(jsonFiles);
        }

        /// <summary>
        /// Deserialize from JSON
        /// </summary>
        /// <param name="reader"></param>
        public void Read(JsonObject reader)
        {
            // Clear sets Version to the current value, so JSON without a "ver" key reads as
            // version 4. Null or empty input leaves a fully cleared object.
            Clear();

            var jsonObjects = reader.DictionaryObject;
            if ((jsonObjects != null) && (0 < jsonObjects.Count))
            {
                JsonObject jsonObjectTemp;

                #region version-1 
                if (jsonObjects.TryGetValue(JsonKeyVersion, out jsonObjectTemp))
                {
                    // The long is cast to byte, so in an unchecked context a value such as 260
                    // becomes 4.
                    Version = (byte) jsonObjectTemp.IntegerObject;
                }

                if (jsonObjects.TryGetValue(JsonKeySubId, out jsonObjectTemp))
                {
                    // Assigned directly, so no setter limit applies; an out-of-range long is
                    // truncated to 16 bits.
                    _subId = (ushort) jsonObjectTemp.IntegerObject;
                }
                #endregion

                #region version-2
                if (jsonObjects.TryGetValue(JsonKeyRequestHeaders, out jsonObjectTemp))
                {
                    // Text fields go through the property setters, so the same size limits apply
                    // as for any caller.
                    RequestHeaders = jsonObjectTemp.StringObject;
                }

                if (jsonObjects.TryGetValue(JsonKeyResponseHeaders, out jsonObjectTemp))
                {
                    ResponseHeaders = jsonObjectTemp.StringObject;
                }

                if (jsonObjects.TryGetValue(JsonKeyResponseContent, out jsonObjectTemp))
                {
                    // Reverses the HTML encoding done by Write.
                    ResponseContent = HttpUtility.HtmlDecode(jsonObjectTemp.StringObject);
                }
                #endregion

                #region version-3
                // The version read from the JSON decides which later keys are honoured. For
                // example, JSON with ver=2 and a "cert" key loads no certificate.
                var version = Version;

                if (version > 2)
                {
                    if (jsonObjects.TryGetValue(JsonKeyIsResponseContentJsonEscaped, out jsonObjectTemp))
                    {
                        _isResponseContentJsonEscaped = jsonObjectTemp.BooleanObject;
                    }

                    if (version > 3)
                    {
                        if (jsonObjects.TryGetValue(JsonKeySslCertificateData, out jsonObjectTemp))
                        {
                            SslCertificateData = jsonObjectTemp.StringObject;
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Compares the base data and all six serialized fields; AssociatedObject is ignored.
        /// </summary>
        public bool Equals(TextCaptureData other)
        {
            bool retVal = base.Equals((BaseVersionedData) other) && _subId.Equals(other._subId)
                             && string.Equals(_requestHeaders, other._requestHeaders) && string.Equals(_responseContent, other._responseContent)
                             && string.Equals(_responseHeaders, other._responseHeaders) && string.Equals(_sslCertificateData, other._sslCertificateData)
                             && _isResponseContentJsonEscaped.Equals(other._isResponseContentJsonEscaped);

            return retVal;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is chosen first because the branches below decide from it which fields get
            // values.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _subId = RandomizeUtility.RandomUShort(parameters, RandomizeSubId);

            // Each string is a random value repeated twice around a CRLF, so "abc" becomes
            // "abc\r\nabc". Assigning through the setters applies the size limits.
            RequestHeaders = String.Format(CultureInfo.InvariantCulture, "{0}\r\n{0}", RandomizeUtility.RandomString(parameters, RandomizeRequestHeaders));
            ResponseHeaders = String.Format(CultureInfo.InvariantCulture, "{0}\r\n{0}", RandomizeUtility.RandomString(parameters, RandomizeResponseHeaders));
            ResponseContent = String.Format(CultureInfo.InvariantCulture, "{0}\r\n{0}", RandomizeUtility.RandomString(parameters, RandomizeResponseContent));

            var version = Version;

            // Reset before the version checks so a lower version ends with the same defaults that
            // Read would give it.
            _isResponseContentJsonEscaped = false;

            _sslCertificateData = null;

            if (version > 2)
            {
                _isResponseContentJsonEscaped = RandomizeUtility.RandomBoolean(parameters, RandomizeIsResponseContentJsonEscaped);

                if (version > 3)
                {
                    // Even at version 4 the certificate may stay null, depending on this boolean
                    // draw.
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSslCertificateData))
                    {
                        SslCertificateData = RandomizeUtility.RandomString(parameters, RandomizeSslCertificateData);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string when no text field is set. With titles, it writes a sub_id line
        /// and then each non-null section under its heading. With hideTitles, it returns only the
        /// first non-null section in the order request headers, response headers, content,
        /// certificate, with no sub_id. Response content is always shown HTML-encoded.
        /// </summary>
        public string ToString(bool hideTitles)
        {
            if (!HasHeadersOrContent)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();

            if (!hideTitles)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "<< sub_id={0} >>", _subId);

                if (_requestHeaders != null)
                {
                    sb.Append("\r\n\r\n<< REQUEST-HEADERS >>\r\n" + _requestHeaders);
                }

                if (_responseHeaders != null)
                {
                    sb.Append("\r\n\r\n<< RESPONSE-HEADERS >>\r\n" + _responseHeaders);
                }

                if (_responseContent != null)
                {
                    sb.Append("\r\n\r\n<< RESPONSE-CONTENT >>\r\n" + ResponseContentHttpEncoded);
                }

                if (_sslCertificateData != null)
                {
                    sb.Append("\r\n\r\n<< SSL-CERTIFICATE-DATA >>\r\n" + _sslCertificateData);
                }
            }
            else
            {
                if (_requestHeaders != null)
                {
                    sb.Append(_requestHeaders);
                }
                else if (_responseHeaders != null)
                {
                    sb.Append(_responseHeaders);
                }
                else if (_responseContent != null)
                {
                    sb.Append(ResponseContentHttpEncoded);
                }
                else if (_sslCertificateData != null)
                {
                    sb.Append(_sslCertificateData);
                }
            }

            return sb.ToString();
        }

        public void Adjust(CaptureServerUtility.TextContentSectionFlags flags)
        {
            // All and None both keep every section, so None does not remove anything.
            switch (flags)
            {
                case CaptureServerUtility.TextContentSectionFlags.All:
                case CaptureServerUtility.TextContentSectionFlags.None:
                    break;
                // Any other combination nulls each section whose flag is absent. For example,
                // RequestHeaders|ResponseContent drops the response headers and the certificate.
                // The fields are nulled directly and the escaped flag is left unchanged.
                default:
                    if (!flags.HasFlag(CaptureServerUtility.TextContentSectionFlags.RequestHeaders))
                    {
                        _requestHeaders = null;
                    }

                    if (!flags.HasFlag(CaptureServerUtility.TextContentSectionFlags.ResponseHeaders))
                    {
                        _responseHeaders = null;
                    }

                    if (!flags.HasFlag(CaptureServerUtility.TextContentSectionFlags.ResponseContent))
                    {
                        _responseContent = null;
                    }

                    if (!flags.HasFlag(CaptureServerUtility.TextContentSectionFlags.SslCertificateData))
                    {
                        _sslCertificateData = null;
                    }

                    break;
            }
        }

        public void Clear()
        {
            // Besides the text fields, this also resets Version to the current value, which JSON
            // Read relies on as its default.
            Version = CurrentVersion;
            _subId = 0;

            ClearHeaders();
            ClearContent();
        }

        public void ClearHeaders()
        {
            _requestHeaders = null;
            _responseHeaders = null;
        }

        public void ClearContent()
        {
            // The flag describes the response content, so it is cleared together with it.
            _isResponseContentJsonEscaped = false;

            _responseContent = null;
            _sslCertificateData = null;
        }

        public void UnescapeResponseContent()
        {
            // The flag is cleared even when the content is null or empty, so a second call cannot
            // unescape the same text twice.
            if (_isResponseContentJsonEscaped)
            {
                if (!string.IsNullOrEmpty(_responseContent))
                {
                    _responseContent = JsonObject.ConvertStringFromJson(_responseContent, JsonObject.StringType.None);
                }

                _isResponseContentJsonEscaped = false;
            }
        }
    }
}
