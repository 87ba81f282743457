/*
 * Holds one captured text exchange (request headers, response headers, response content, SSL
 * certificate data, a sub id and a flag marking the content as JSON-escaped) and moves it through
 * a versioned binary layout, a JSON object and protobuf members 1 to 6. The binary and JSON paths
 * both gate newer sections on the Version inherited from BaseVersionedData: version 2 adds
 * compressed strings, 3 adds the escaped flag and 4 adds the certificate data. Public setters pass
 * values through ConfigParameter.SetMember with a size cap, while binary Read, Clear and Adjust
 * write the fields directly. Randomize builds test instances under the same version gates, so
 * fields a version cannot carry stay at the defaults Read restores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using ProtoBuf;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.CaptureServer.Library
{
	[ProtoContract]
	public class TextCaptureData : BaseVersionedData, IJsonReaderWriter, IBinaryReaderWriter, ICloneable, IEquatable<TextCaptureData>, IRandomize
	{
		/// <summary>
		/// Clear writes this into Version, and it is the default version for Randomize; the version
		/// gates in Write, Read and Randomize test against 1, 2 and 3, so raising it needs a
		/// matching branch in each of them.
		/// </summary>
		public const byte CurrentVersionValue = 4;
		public const string ClassName = "TextCaptureData";
		/// <summary>
		/// Keys of the dictionary built by Write(out JsonObject) and looked up by Read(JsonObject);
		/// a renamed key is no longer found when reading JSON written with the old name.
		/// </summary>
		public const string JsonKeyVersion = "ver";
		public const string JsonKeyIsResponseContentJsonEscaped = "is_resp_c_json";
		public const string JsonKeyRequestHeaders = "req_h";
		public const string JsonKeyResponseContent = "resp_c";
		public const string JsonKeyResponseHeaders = "resp_h";
		public const string JsonKeySslCertificateData = "cert";
		public const string JsonKeySubId = "sub_id";
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeHasSslCertificateDataKey = "TextCaptureData.HasSslCertificateData";
		public const string RandomizeIsResponseContentJsonEscapedKey = "TextCaptureData.IsResponseContentJsonEscaped";
		public const string RandomizeRequestHeadersKey = "TextCaptureData.RequestHeaders";
		public const string RandomizeResponseContentKey = "TextCaptureData.ResponseContent";
		public const string RandomizeResponseHeadersKey = "TextCaptureData.ResponseHeaders";
		public const string RandomizeSslCertificateDataKey = "TextCaptureData.SslCertificateData";
		public const string RandomizeSubIdKey = "TextCaptureData.SubId";

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeHasSslCertificateData = new BooleanRandomizeParameter(RandomizeHasSslCertificateDataKey, 25);  // 25 out of 100
		private static readonly RandomizeParameter RandomizeIsResponseContentJsonEscaped = new RandomizeParameter(RandomizeIsResponseContentJsonEscapedKey, 0L, 0L, 1L); // 1 of 3
		private static readonly RandomizeParameter RandomizeRequestHeaders = new EnglishStringRandomizeParameter(RandomizeRequestHeadersKey, RandomizeStringCase.LowerCase | RandomizeStringCase.UpperCase, 8, 512);
		private static readonly RandomizeParameter RandomizeResponseContent = new EnglishStringRandomizeParameter(RandomizeResponseContentKey, RandomizeStringCase.LowerCase | RandomizeStringCase.UpperCase, 128, 1024);
		private static readonly RandomizeParameter RandomizeResponseHeaders = new EnglishStringRandomizeParameter(RandomizeResponseHeadersKey, RandomizeStringCase.LowerCase | RandomizeStringCase.UpperCase, 8, 512);
		private static readonly RandomizeParameter RandomizeSslCertificateData = new EnglishStringRandomizeParameter(RandomizeSslCertificateDataKey, RandomizeStringCase.LowerCase | RandomizeStringCase.UpperCase, 128, 1024);
		private static readonly RandomizeParameter RandomizeSubId = new RandomizeParameter(RandomizeSubIdKey, 0L, 100L);

		private bool _isResponseContentJsonEscaped;
		private string _requestHeaders;
		private string _responseHeaders;
		private string _responseContent;
		private string _sslCertificateData;
		private ushort _subId;
		private object _associatedObject;

		/// <summary>
		/// The double negation reduces to RequestHeaders || ResponseHeaders || ResponseContent ||
		/// SslCertificateData, so this is true when any of the four sections is non-null; ToString
		/// returns an empty string when it is false.
		/// </summary>
		internal bool HasHeadersOrContent => !(!HasRequestHeaders && !HasResponseHeaders && !HasResponseContent) || HasSslCertificateData;

		internal bool HasRequestHeaders => _requestHeaders != null;

		internal bool HasResponseContent => _responseContent != null;

		internal bool HasResponseHeaders => _responseHeaders != null;

		internal bool HasSslCertificateData => _sslCertificateData != null;

		/// <summary>
		/// When true, ResponseContent still holds JSON-escaped text; UnescapeResponseContent
		/// converts it and clears this flag.
		/// </summary>
		[ProtoMember(1)]
		public bool IsResponseContentJsonEscaped
		{
			get => _isResponseContentJsonEscaped;
			set => _isResponseContentJsonEscaped = value;
		}

		[ProtoMember(2)]
		public string RequestHeaders
		{
			get => _requestHeaders;
			// The value passes through ConfigParameter.SetMember with the MaxRequestHeaderBytes
			// cap; binary Read assigns the field directly and so skips this setter.
			set => ConfigParameter.SetMember(ref _requestHeaders, value, CaptureServerUtility.MaxRequestHeaderBytes, RandomizeRequestHeadersKey);
		}

		/// <summary>
		///     Request-headers length in number-of-character
		/// </summary>
		public int RequestHeadersLength => _requestHeaders != null ? _requestHeaders.Length : 0;

		[ProtoMember(3)]
		public string ResponseContent
		{
			get => _responseContent;
			set => ConfigParameter.SetMember(ref _responseContent, value, CaptureServerUtility.MaxResponseContentBytes, RandomizeResponseContentKey);
		}

		/// <summary>
		///     Response-content setter with the extended maximum content size CaptureServerUtility.MaxResponseContentBytesRoot.
		/// </summary>
		public string ResponseContentRoot
		{
			get => _responseContent;
			// Writes the same field as ResponseContent but with the larger Root cap; it has no
			// ProtoMember attribute, so protobuf only sees ResponseContent.
			set => ConfigParameter.SetMember(ref _responseContent, value, CaptureServerUtility.MaxResponseContentBytesRoot, "TextCaptureData.ResponseContentRoot");
		}

		/// <summary>
		///     ResponseContent HTML-encoded (if applicable)
		/// </summary>
		public string ResponseContentHttpEncoded
		{
			get
			{
				string value = null;
				// Null stays null rather than becoming an empty string, so callers can still tell
				// a missing section from empty content.
				if (_responseContent != null)
				{
					value = HttpUtility.HtmlEncode(_responseContent);
				}
				return value;
			}
		}

		/// <summary>
		///     Response-content length in number-of-characters
		/// </summary>
		public int ResponseContentLength => _responseContent != null ? _responseContent.Length : 0;

		[ProtoMember(4)]
		public string ResponseHeaders
		{
			get => _responseHeaders;
			set => ConfigParameter.SetMember(ref _responseHeaders, value, CaptureServerUtility.MaxResponseHeaderBytes, RandomizeResponseHeadersKey);
		}

		/// <summary>
		///     Response-headers length in number-of-character
		/// </summary>
		public int ResponseHeadersLength => _responseHeaders != null ? _responseHeaders.Length : 0;

		/// <summary>
		///     SSL Certificate Data.
		/// </summary>
		[ProtoMember(5)]
		public string SslCertificateData
		{
			get => _sslCertificateData;
			set => ConfigParameter.SetMember(ref _sslCertificateData, value, CaptureServerUtility.MaxSslCertificateDataBytes, RandomizeSslCertificateDataKey);
		}

		/// <summary>
		///     SSL-certificate-data length in number-of-characters
		/// </summary>
		public int SslCertificateDataLength => _sslCertificateData?.Length ?? 0;

		/// <summary>
		///     The sub-content Id. A value associated to the originating sub-job id.
		/// </summary>
		[ProtoMember(6)]
		public ushort SubId
		{
			get => _subId;
			set => _subId = value;
		}

		/// <summary>
		/// This is a sum of character counts, not bytes, and a missing section adds 0; for example,
		/// 10-character request headers and 200-character content with the other sections null give
		/// 210.
		/// </summary>
		public int TotalLength => RequestHeadersLength + ResponseContentLength + SslCertificateDataLength + ResponseHeadersLength;

		/// <summary>
		///     Useful for storing an object associated with captured content.
		///     The Clone and Equals methods do not copy nor test equivalence of the associated object.
		/// </summary>
		public object AssociatedObject
		{
			get => _associatedObject;
			set => _associatedObject = value;
		}

		public override byte CurrentVersion => CurrentVersionValue;

		public TextCaptureData()
		{
		}

		/// <summary>
		/// Strings are shared by reference, which is enough because strings are immutable; Clone
		/// relies on this constructor.
		/// </summary>
		public TextCaptureData(TextCaptureData copyFrom) : base(copyFrom)
		{
			_isResponseContentJsonEscaped = copyFrom._isResponseContentJsonEscaped;
			_requestHeaders = copyFrom._requestHeaders;
			_responseContent = copyFrom._responseContent;
			_responseHeaders = copyFrom._responseHeaders;
			_sslCertificateData = copyFrom._sslCertificateData;
			_subId = copyFrom._subId;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public object Clone()
		{
			return new TextCaptureData(this);
		}

		public override string ToString()
		{
			return ToString(false);
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			// Base state goes first and its Version then picks the layout; the stream has no field
			// tags, so the order of writes must match Read exactly. For example, version 3 writes
			// the sub id, three compressed strings, the flag and the end marker, but no
			// certificate.
			byte version = Version;
			writer.Write(_subId);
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
				// Version 1 and below, including 0, use the uncompressed string helpers and write
				// neither the flag nor the certificate.
				BinaryFileUtility.WriteVarString2(writer, _requestHeaders);
				BinaryFileUtility.WriteVarString2(writer, _responseHeaders);
				BinaryFileUtility.WriteVarString4(writer, _responseContent);
			}
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			byte version = Version;
			_subId = reader.ReadUInt16();
			// These are reset before reading, so records that lack them (the flag before version
			// 3, the certificate before version 4) don't keep values from an earlier Read on this
			// instance.
			_isResponseContentJsonEscaped = false;
			_sslCertificateData = null;
			if (version > 1)
			{
				BinaryFileUtility.ReadVarString2Compressed(reader, ref _requestHeaders);
				BinaryFileUtility.ReadVarString2Compressed(reader, ref _responseHeaders);
				BinaryFileUtility.ReadVarString4Compressed(reader, ref _responseContent);
				if (version > 2)
				{
					_isResponseContentJsonEscaped = reader.ReadBoolean();
					if (version > 3)
					{
						BinaryFileUtility.ReadVarString4Compressed(reader, ref _sslCertificateData);
					}
				}
			}
			else
			{
				BinaryFileUtility.ReadVarString2(reader, ref _requestHeaders);
				BinaryFileUtility.ReadVarString2(reader, ref _responseHeaders);
				BinaryFileUtility.ReadVarString4(reader, ref _responseContent);
			}
			// Consumes the end-of-record marker that Write appends after the last field.
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		public void Write(out JsonObject writer)
		{
			var dictionaryObject = new Dictionary<string, JsonObject>(9);
			// Version and sub id are always written as long integers; every other key appears only
			// when it holds a value, and Read leaves an absent key at its Clear default.
			dictionaryObject[JsonKeyVersion] = new JsonObject((long)Version);
			dictionaryObject[JsonKeySubId] = new JsonObject((long)_subId);
			if (_requestHeaders != null)
			{
				dictionaryObject[JsonKeyRequestHeaders] = new JsonObject(_requestHeaders);
			}
			if (_responseHeaders != null)
			{
				dictionaryObject[JsonKeyResponseHeaders] = new JsonObject(_responseHeaders);
			}
			if (_responseContent != null)
			{
				// Content is written HTML-encoded and Read decodes it, so a JSON round trip
				// returns the original text.
				dictionaryObject[JsonKeyResponseContent] = new JsonObject(ResponseContentHttpEncoded);
			}
			byte version = Version;
			if (version > 2)
			{
				// The flag is written only when true, since false is already its default after
				// Clear in Read.
				if (_isResponseContentJsonEscaped)
				{
					dictionaryObject[JsonKeyIsResponseContentJsonEscaped] = new JsonObject(_isResponseContentJsonEscaped);
				}
				if (version > 3)
				{
					if (_sslCertificateData != null)
					{
						dictionaryObject[JsonKeySslCertificateData] = new JsonObject(_sslCertificateData);
					}
				}
			}
			writer = new JsonObject((IDictionary<string, JsonObject>)dictionaryObject);
		}

		public void Read(JsonObject reader)
		{
			// Clearing first makes absent keys fall back to defaults and leaves Version at
			// CurrentVersionValue when the JSON has no version key; a null or empty dictionary
			// leaves the instance cleared.
			Clear();
			IDictionary<string, JsonObject> dictionaryObject = reader.DictionaryObject;
			if (dictionaryObject != null && 0 < dictionaryObject.Count)
			{
				JsonObject value;
				// Version is read before the gated keys, so a version-2 object ignores any flag or
				// certificate keys it contains.
				if (dictionaryObject.TryGetValue(JsonKeyVersion, out value)) Version = (byte)value.IntegerObject;
				if (dictionaryObject.TryGetValue(JsonKeySubId, out value)) _subId = (ushort)value.IntegerObject;
				// The strings go through the property setters and their size caps, unlike binary
				// Read.
				if (dictionaryObject.TryGetValue(JsonKeyRequestHeaders, out value)) RequestHeaders = value.StringObject;
				if (dictionaryObject.TryGetValue(JsonKeyResponseHeaders, out value)) ResponseHeaders = value.StringObject;
				if (dictionaryObject.TryGetValue(JsonKeyResponseContent, out value)) ResponseContent = HttpUtility.HtmlDecode(value.StringObject);
				byte version = Version;
				if (version > 2)
				{
					if (dictionaryObject.TryGetValue(JsonKeyIsResponseContentJsonEscaped, out value)) _isResponseContentJsonEscaped = value.BooleanObject;
					if (version > 3)
					{
						if (dictionaryObject.TryGetValue(JsonKeySslCertificateData, out value)) SslCertificateData = value.StringObject;
					}
				}
			}
		}

		public bool Equals(TextCaptureData other)
		{
			// Compares the base state and every serialized field, using ordinal string comparison
			// in which two nulls are equal.
			bool ret = base.Equals(other)
			           && _subId.Equals(other._subId)
			           && string.Equals(_requestHeaders, other._requestHeaders)
			           && string.Equals(_responseHeaders, other._responseHeaders)
			           && string.Equals(_responseContent, other._responseContent)
			           && string.Equals(_sslCertificateData, other._sslCertificateData)
			           && _isResponseContentJsonEscaped.Equals(other._isResponseContentJsonEscaped);
			return ret;
		}

		/// <summary>
		///     Core For Testing. Generate random data for this object.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Version is drawn first because the gates below depend on it.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_subId = RandomizeUtility.RandomUShort(parameters, RandomizeSubId);
			// Each random string is doubled around a CRLF, so "abc" becomes "abc\r\nabc" and
			// generated headers and content always contain a line break.
			RequestHeaders = string.Format(CultureInfo.InvariantCulture, "{0}\r\n{0}", RandomizeUtility.RandomString(parameters, RandomizeRequestHeaders));
			ResponseHeaders = string.Format(CultureInfo.InvariantCulture, "{0}\r\n{0}", RandomizeUtility.RandomString(parameters, RandomizeResponseHeaders));
			ResponseContent = string.Format(CultureInfo.InvariantCulture, "{0}\r\n{0}", RandomizeUtility.RandomString(parameters, RandomizeResponseContent));
			byte version = Version;
			// These are reset and then set only inside the gates, so a random object never carries
			// a field its version cannot serialize.
			_isResponseContentJsonEscaped = false;
			_sslCertificateData = null;
			if (version > 2)
			{
				_isResponseContentJsonEscaped = RandomizeUtility.RandomBoolean(parameters, RandomizeIsResponseContentJsonEscaped);
				if (version > 3)
				{
					// The certificate is set only when a second random boolean comes up true;
					// otherwise it stays null.
					if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSslCertificateData)) SslCertificateData = RandomizeUtility.RandomString(parameters, RandomizeSslCertificateData);
				}
			}
		}

		public string ToString(bool hideTitles)
		{
			if (!HasHeadersOrContent) return string.Empty;
			var sb = new StringBuilder();
			if (!hideTitles)
			{
				// The titled form puts the sub id first and then each present section after a
				// blank line and a title, with content HTML-encoded.
				sb.AppendFormat(CultureInfo.InvariantCulture, "<< sub_id={0} >>", _subId);
				if (_requestHeaders != null) sb.Append($"\r\n\r\n<< REQUEST-HEADERS >>\r\n{_requestHeaders}");
				if (_responseHeaders != null) sb.Append($"\r\n\r\n<< RESPONSE-HEADERS >>\r\n{_responseHeaders}");
				if (_responseContent != null) sb.Append($"\r\n\r\n<< RESPONSE-CONTENT >>\r\n{ResponseContentHttpEncoded}");
				if (_sslCertificateData != null) sb.Append($"\r\n\r\n<< SSL-CERTIFICATE-DATA >>\r\n{_sslCertificateData}");
			}
			else
			{
				// The untitled form returns only the first present section, in the order request
				// headers, response headers, content, certificate; with only response headers and
				// content set, just the response headers come back.
				if (_requestHeaders != null)
					sb.Append(_requestHeaders);
				else if (_responseHeaders != null)
					sb.Append(_responseHeaders);
				else if (_responseContent != null)
					sb.Append(ResponseContentHttpEncoded);
				else if (_sslCertificateData != null)
					sb.Append(_sslCertificateData);
			}
			return sb.ToString();
		}

		public void Adjust(CaptureServerUtility.TextContentSectionFlags flags)
		{
			// None and All both leave every section as it is; any other combination nulls each
			// section whose flag is missing, so RequestHeaders | ResponseContent nulls the
			// response headers and certificate data. The escaped flag is left unchanged even when
			// content is dropped.
			if (flags != CaptureServerUtility.TextContentSectionFlags.None && flags != CaptureServerUtility.TextContentSectionFlags.All)
			{
				if (!flags.HasFlag(CaptureServerUtility.TextContentSectionFlags.RequestHeaders)) _requestHeaders = null;
				if (!flags.HasFlag(CaptureServerUtility.TextContentSectionFlags.ResponseHeaders)) _responseHeaders = null;
				if (!flags.HasFlag(CaptureServerUtility.TextContentSectionFlags.ResponseContent)) _responseContent = null;
				if (!flags.HasFlag(CaptureServerUtility.TextContentSectionFlags.SslCertificateData)) _sslCertificateData = null;
			}
		}

		public void Clear()
		{
			// Version returns to CurrentVersion, so a cleared object serializes in the newest
			// layout.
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
			// The escaped flag is cleared together with the content it describes.
			_isResponseContentJsonEscaped = false;
			_responseContent = null;
			_sslCertificateData = null;
		}

		public void UnescapeResponseContent()
		{
			if (_isResponseContentJsonEscaped)
			{
				if (!string.IsNullOrEmpty(_responseContent))
					_responseContent = JsonObject.ConvertStringFromJson(_responseContent);
				// The flag is cleared even when the content is null or empty, so a second call
				// does nothing.
				_isResponseContentJsonEscaped = false;
			}
		}
	}
}
