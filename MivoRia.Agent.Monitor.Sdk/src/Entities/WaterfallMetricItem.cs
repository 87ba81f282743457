using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Sdk.DataTypes;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
	/// <summary>
	/// The object representing a single network activity (HTTP request) result. 
	/// </summary>
	/// <seealso cref="MivoRia.Agent.Monitor.Sdk.Entities.MetricItem" />
	/// <idtype />
	public class WaterfallMetricItem: MetricItem
	{
		/// <summary>
		/// Time within the "blocked" phase.
		/// </summary>
		public TimeFrame BlockedTiming { get; set; }

		/// <summary>
		/// Assumes most browsers initiate at least two DNS requests per hostname.
		/// Assigned to the DNS request, allows for proper aggregation.
		/// 0 indicates the first DNS request to happen, 1 indicates the second DNS request to happen, 2 indicates the third DNS request to happen, etc.
		/// </summary>
		public ConnectionId ConnectionIndex { get; set; }

		/// <summary>
		/// the byte length of the content (body) uncompressed.
		/// </summary>
		public int? ContentByteLength { get; set; }

		/// <summary>
		/// the byte length of the content (body) compressed.
		/// </summary>
		public int? ContentByteLengthCompressed { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the content is cached or not.
		/// </summary>
		public bool ContentIsCached { get; set; }

		/// <summary>
		/// When an error happens, this contains the error code.
		///
		/// ErrorCode and ErrorDetails help us to categorize and even display to the user the generic details of an error happened during the execution of a given step.
		/// Some examples of an error.code are:
		/// 600:";DNS Error";
		/// 602:";Failed to Connect";
		/// 603:";Failed to Connect (SwitchboardError)";
		///
		/// Please refer to the above list as examples but there are a lot more.
		/// The list of these errors (and their descriptions) is in constant update.
		/// That would account for the different languages and descriptions for the different error codes.
		/// </summary>
		public new string ErrorCode { get; set; }
		
		/// <summary>
		/// From a further level of detail, when an error happens, this contains details about the error code.
		/// Please refer to ErrorCode for some examples and more information.
		/// </summary>
		public string ErrorDetails { get; set; }
		
		/// <summary>
		/// Identifies the downstream object that issued the request.
		/// 0 indicates no request initiated the other (lend as a metadata to those end users analyzing data).
		/// </summary>
		public ushort? InitiatorIndex { get; set; }
		
		/// <summary>
		/// Identifies the upstream object that this request was initiated by. 0 indicates no parent object initiated the request (long as metadata to those end users analyzing data).
		/// </summary>
		public ushort? ParentIndex { get; set; }
		
		/// <summary>
		/// The HTTP method.
		/// </summary>
		public HttpMethod ProtocolMethod { get; set; }
		
		/// <summary>
		/// The HTTP protocol version.
		/// </summary>
		public HttpProtocolVersion ProtocolVersion { get; set; }

		/// <summary>
		/// The HTTP status-code.
		/// </summary>
		public HttpStatusCode ProtocolStatusCode { get; set; }

		/// <summary>
		/// The HTTP status-text.
		/// </summary>
		public string ProtocolStatusText { get; set; }

		/// <summary>
		/// Gets or sets the request body encoded data (can be compressed with gzip for instance).
		/// </summary>
		public EncodedDataBuffer RequestBodyEncoded { get; set; }

		/// <summary>
		/// Gets the request body.
		/// </summary>
		public IList<byte> RequestBodyRaw { get; set; }

		/// <summary>
		/// Gets or sets the request header data as key-value pairs.
		/// </summary>
		public IList<KeyValuePair<string, string>> RequestHeaderData { get; set; }

		/// <summary>
		/// Gets or sets the request header data encoded.
		/// </summary>
		public EncodedDataBuffer RequestHeaderDataEncoded { get; set; }

		/// <summary>
		/// Gets or sets the byte length of the uncompressed request header.
		/// </summary>
		public ushort? RequestHeaderDataLength { get; set; }

		/// <summary>
		/// Gets or sets the response body encoded data (can be compressed with gzip for instance).
		/// </summary>
		public EncodedDataBuffer ResponseBodyEncoded { get; set; }

		/// <summary>
		/// Gets the response body.
		/// </summary>
		public IList<byte> ResponseBodyRaw { get; set; }

		/// <summary>
		/// Gets or sets the response header data as key-value pairs.
		/// </summary>
		public IList<KeyValuePair<string, string>> ResponseHeaderData { get; set; }

		/// <summary>
		/// Gets or sets the response header data encoded.
		/// </summary>
		public EncodedDataBuffer ResponseHeaderDataEncoded { get; set; }

		/// <summary>
		/// Gets or sets the byte length of the uncompressed response header.
		/// </summary>
		public ushort? ResponseHeaderDataLength { get; set; }
		
		/// <summary>
		/// Gets or sets the SSL certificate.
		/// </summary>
		public IReadOnlyList<string> SslCertificateChain { get; set; }

		/// <summary>
		/// Gets or sets the SSL handshake data.
		/// </summary>
		public string SslHandshakeData { get; set; }
		
		/// <summary>
		/// The URL.
		/// </summary>
		public new Uri Url { get; set; }

		/// <summary>
		/// Gets the metric data store (read-only dictionary suitable for serialization).
		/// </summary>
		/// <value>The metric data store.</value>
		public override IReadOnlyDictionary<string, object> MetricData
		{
			get
			{
				// Calling the base first guarantees MetricsStore exists before it is written
				// below, and it also writes the base keys.
				var ms = base.MetricData;
				// The flag makes the subclass entries get added only once, which matches the
				// build-once behavior of the base store.
				if (!_isSerialized)
				{
					var cms = MetricsStore;

					// The blocked key nests the full timeframe key name under the waterfall
					// prefix, and consumers match on it exactly.
					if (!BlockedTiming.IsInvalid)
					{
						cms["common.results.waterfall.common.results.metrics.timeframe.blocked"] = BlockedTiming;
					}

					if (ConnectionIndex != ConnectionId.Invalid)
					{
						cms["common.results.waterfall.connection-id"] = ConnectionIndex;
					}

					if (ContentByteLength != null)
					{
						cms["common.results.waterfall.content-byte-len-uncompressed.number"] = ContentByteLength;
					}

					if (ContentByteLengthCompressed != null)
					{
						cms["common.results.waterfall.content-byte-len-compressed.number"] = ContentByteLengthCompressed;
					}
					
					// The cached flag is always written, so false is stored explicitly rather than
					// left out.
					cms["common.results.waterfall.flag.content-is-cached.boolean"] = ContentIsCached;

					if (!string.IsNullOrEmpty(ErrorCode))
					{
						// This uses the same key as the base ErrorCode and runs after it, so the
						// value set on the subclass wins. An empty value here leaves the base
						// entry in place.
						cms["common.results.waterfall.error-code"] = ErrorCode;
					}

					if (!string.IsNullOrEmpty(ErrorDetails))
					{
						cms["common.results.waterfall.error-details"] = ErrorDetails;
					}

					if (InitiatorIndex != null)
					{
						cms["common.results.waterfall.initiator-index.number"] = InitiatorIndex.Value;
					}

					if (ParentIndex != null)
					{
						cms["common.results.waterfall.parent-index.number"] = ParentIndex.Value;
					}
					
					// Method, version and status code are always written, even when unset, so a
					// null method or a default status code is stored as is.
					cms["common.results.waterfall.protocol.http-method"] = ProtocolMethod;
					cms["common.results.waterfall.protocol.http-version"] = ProtocolVersion;
					cms["common.results.waterfall.protocol.http-status-code"] = ProtocolStatusCode;

					if (!string.IsNullOrEmpty(ProtocolStatusText))
					{
						cms["common.results.waterfall.protocol.status-text"] = ProtocolStatusText;
					}

					// For bodies, encoded data with content takes priority; the raw bytes are the
					// fallback under the same key.
					if (RequestBodyEncoded?.HasData ?? false)
					{
						cms["common.results.waterfall.request.body.encoded-data"] = RequestBodyEncoded;
					}
					else if (RequestBodyRaw?.Any() ?? false)
					{ 
						cms["common.results.waterfall.request.body.encoded-data"] = RequestBodyRaw;
					}

					// For headers the priority is reversed: the key-value pairs win, and the
					// encoded buffer is used only when no pairs are present.
					if (RequestHeaderData?.Any() ?? false)
					{
						cms["common.results.waterfall.request.headers.encoded-data"] = RequestHeaderData;
					}
					else if (RequestHeaderDataEncoded?.HasData ?? false)
					{
						cms["common.results.waterfall.request.headers.encoded-data"] = RequestHeaderDataEncoded;
					}

					if (RequestHeaderDataLength != null)
					{
						cms["common.results.waterfall.request.headers.length.number"] = RequestHeaderDataLength;
					}

					if (ResponseBodyEncoded?.HasData ?? false)
					{
						cms["common.results.waterfall.response.body.encoded-data"] = ResponseBodyEncoded;
					}
					else if (ResponseBodyRaw?.Any() ?? false)
					{ 
						cms["common.results.waterfall.response.body.encoded-data"] = ResponseBodyRaw;
					}

					if (ResponseHeaderData?.Any() ?? false)
					{
						cms["common.results.waterfall.response.headers.encoded-data"] = ResponseHeaderData;
					}
					else if (ResponseHeaderDataEncoded?.HasData ?? false)
					{
						cms["common.results.waterfall.response.headers.encoded-data"] = ResponseHeaderDataEncoded;
					}

					if (ResponseHeaderDataLength != null)
					{
						cms["common.results.waterfall.response.headers.length.number"] = ResponseHeaderDataLength;
					}

					// An empty certificate chain is left out, just like a null one.
					if (SslCertificateChain?.Any() ?? false)
					{
						cms["results.ssl-certificate-chain"] = SslCertificateChain;
					}

					if (!string.IsNullOrWhiteSpace(SslHandshakeData))
					{
						cms["results.ssl-handshake-data"] = SslHandshakeData;
					}
					
					// The Url here is the hiding property, which is separate from the base Url. It
					// is always written and replaces any base value under the same key, even when
					// it is null.
					cms["common.results.waterfall.url"] = Url;
					// From here on, repeated reads return the cached store without changing it.
					_isSerialized = true;
				}
				return ms;
			}
		}
		
		private bool _isSerialized;
	}
}
