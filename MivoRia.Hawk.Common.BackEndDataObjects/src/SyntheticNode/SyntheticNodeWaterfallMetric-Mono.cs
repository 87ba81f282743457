/*
 * Partial definition of a waterfall metric: one request record that can head a chain of redirects
 * linked through `_metricRedirect`. Most properties wrap private fields for serialization, using
 * `CPMember` keys and `DataMember` names, or pack booleans into the `_flags` bit set. The rest
 * derive answers from the error code, the return code and the timings. The "Any" and "Full"
 * members walk the redirect chain recursively, ending where `_metricRedirect` is null. Assigning
 * `MetricRedirect` wires the child's back-links to this metric, and `ReturnCode` and
 * `ReturnCodeForSerialization` share one `_returnCode` field.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using WinHttpMethod = MivoRia.Common.Interfaces.Core.WinHttpMethod;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

public partial class SyntheticNodeWaterfallMetric
{
	/// <summary>
	/// Serialized view of the internet-service set. The getter returns a fresh list copy, so
	/// editing that list leaves the set unchanged, and the list order follows the hash set. The
	/// setter empties any existing set before passing the new values to `AddInternetServicesUsed`,
	/// so an assignment replaces the contents rather than merging with them.
	/// </summary>
	[DataMember]
	[CPMember(30, JsonKey = "ISU")]
	public List<short>? InternetServicesUsed
	{
		get
		{
			var hashSet = this._setInternetServicesUsed;
			if (hashSet == null)
			{
				return (List<short>?)null;
			}
			return hashSet.ToList<short>();
		}
		set
		{
			HashSet<short>? setInternetServicesUsed = this._setInternetServicesUsed;
			if (setInternetServicesUsed != null)
			{
				setInternetServicesUsed.Clear();
			}
			this.AddInternetServicesUsed(value);
		}
	}

	[DataMember]
	[CPMember(17, JsonKey = "LZ", Max = 12)]
	public List<int>? ListAssociatedContentZoneIds
	{
		get
		{
			return this._listAssociatedContentZoneIds;
		}
		set
		{
			this._listAssociatedContentZoneIds = value;
		}
	}

	/// <summary>
	/// Serialized list form of `SetStackMapServicesUsed`, which works like `InternetServicesUsed`:
	/// the getter returns a copy or null, and the setter clears the current set and then calls
	/// `AddStackMapServicesUsed`.
	/// </summary>
	[DataMember]
	[CPMember(31, JsonKey = "SMSU")]
	public List<int>? StackMapServicesUsedForSerialization
	{
		get
		{
			var hashSet = this.SetStackMapServicesUsed;
			if (hashSet == null)
			{
				return (List<int>?)null;
			}
			return hashSet.ToList<int>();
		}
		set
		{
			HashSet<int>? setStackMapServicesUsed = this.SetStackMapServicesUsed;
			if (setStackMapServicesUsed != null)
			{
				setStackMapServicesUsed.Clear();
			}
			this.AddStackMapServicesUsed(value);
		}
	}

	[DataMember]
	[CPMember(14, JsonKey = "HM")]
	public WinHttpMethod MethodType
	{
		get
		{
			return this._httpMethod;
		}
		set
		{
			this._httpMethod = value;
		}
	}

	[CPMember(18, JsonKey = "MR")]
	[DataMember(Name = "Redirect")]
	public SyntheticNodeWaterfallMetric? MetricRedirect
	{
		get
		{
			return this._metricRedirect;
		}
		set
		{
			this._metricRedirect = value;
			if (this._metricRedirect == null)
			{
				return;
			}
			this._metricRedirect.MetricParent = this;
			this._metricRedirect._metricRedirectPrevious = this;
		}
	}

	[IgnoreDataMember]
	public SyntheticNodeWaterfallMetric? MetricParent
	{
		get
		{
			return this._metricParent;
		}
		// Copies the parent's `WaterfallIndex` into `_waterfallIndexParent` at assignment time. If
		// the parent's index changes later, the copy is not refreshed.
		set
		{
			this._metricParent = value;
			if (this._metricParent == null)
			{
				return;
			}
			this._waterfallIndexParent = this._metricParent.WaterfallIndex;
		}
	}

	[IgnoreDataMember]
	public SyntheticNodeWaterfallMetric? MetricInitiator
	{
		get
		{
			return this._metricInitiator;
		}
		// After storing the initiator, `UpdateMetricInitiator(true)` runs so that dependent state
		// follows every assignment.
		set
		{
			this._metricInitiator = value;
			this.UpdateMetricInitiator(true);
		}
	}

	[CPMember(19, JsonKey = "RT")]
	[DataMember(Name = "Load")]
	public int ReceiveTimeMSec
	{
		get
		{
			return this._receiveTimeMSec;
		}
		set
		{
			this._receiveTimeMSec = value;
		}
	}

	[CPMember(20, JsonKey = "RL")]
	public byte RedirectLevel
	{
		get
		{
			return this._redirectLevel;
		}
		set
		{
			this._redirectLevel = value;
		}
	}

	[DataMember(Name = "ReturnCode")]
	public ushort ReturnCode
	{
		get
		{
			return this._returnCode;
		}
		// Shares `_returnCode` with `ReturnCodeForSerialization`, but only this setter calls
		// `AdjustErrorCode`, so the error code is re-derived when the value arrives through this
		// property.
		set
		{
			this._returnCode = value;
			this.AdjustErrorCode();
		}
	}

	/// <summary>
	/// Serialized alias of the return code. Its setter writes `_returnCode` without calling
	/// `AdjustErrorCode`, unlike `ReturnCode`.
	/// </summary>
	[CPMember(21, JsonKey = "RC", Name = "ReturnCode", TypeOverride = typeof(WinHttpReturnCode))]
	public ushort ReturnCodeForSerialization
	{
		get
		{
			return this._returnCode;
		}
		set
		{
			this._returnCode = value;
		}
	}

	[CPMember(22, JsonKey = "ST")]
	[DataMember(Name = "Send")]
	public int SendTimeMSec
	{
		get
		{
			return this._sendTimeMSec;
		}
		set
		{
			this._sendTimeMSec = value;
		}
	}

	[CPMember(23, JsonKey = "SSLT")]
	[DataMember(Name = "SSL")]
	public int SslTimeMSec
	{
		get
		{
			return this._sslTimeMSec;
		}
		set
		{
			this._sslTimeMSec = value;
		}
	}

	public MivoRia.Hawk.Common.BackEndDataObjects.Common.UrlCompact? ParentUrlCompactObjectForUnitTest
	{
		get
		{
			return this._parentUrl;
		}
		set
		{
			this._parentUrl = (MivoRia.Hawk.Common.BackEndDataObjects.Common.UrlCompact)null;
		}
	}

	/// <summary>
	/// Picks the redirect hop to blame for a failure. The walk starts with this metric as the
	/// candidate, together with its normalized load time. It returns the first later hop that is
	/// not loaded. Otherwise it returns the hop with the strictly greatest load time, so ties keep
	/// the earlier hop. Example: this hop takes 100 ms, A is loaded at 300 ms and B at 200 ms,
	/// giving A; if B were not loaded, the answer would be B.
	/// </summary>
	public SyntheticNodeWaterfallMetric? MetricForDebugOnErrorAny
	{
		get
		{
			var metricForDebugOnErrorAny = this;
			var metricRedirect = _metricRedirect;
			var loadTimeMsec = LoadTimeMSecNormalized;
			while (metricRedirect != null)
			{
				if (!metricRedirect.IsLoaded)
				{
					metricForDebugOnErrorAny = metricRedirect;
					break;
				}

				// Only loaded hops reach this point, so the longest load time among loaded hops
				// decides when no hop failed to load.
				var loadTimeMsecOuter = metricRedirect.LoadTimeMSecNormalized;
				if (loadTimeMsecOuter > loadTimeMsec)
				{
					loadTimeMsec = loadTimeMsecOuter;
					metricForDebugOnErrorAny = metricRedirect;
				}

				metricRedirect = metricRedirect._metricRedirect;
			}

			return metricForDebugOnErrorAny;
		}
	}

	/// <summary>
	/// Same walk as `MetricForDebugOnErrorAny`, but it stops at the first later hop with a DNS,
	/// connection or timeout error. Otherwise it keeps the hop with the largest normalized connect
	/// time. This metric's own error state is not tested; it is only the starting candidate.
	/// </summary>
	public SyntheticNodeWaterfallMetric? MetricForDebugOnErrorConnection
	{
		get
		{
			var metricForDebugOnError = this;
			var metricRedirect = _metricRedirect;
			var connectTimeMsec = ConnectTimeMSecNormalized;
			while (metricRedirect != null)
			{
				if (metricRedirect.IsDnsError || metricRedirect.IsConnectionError || metricRedirect.IsTimeoutError)
				{
					metricForDebugOnError = metricRedirect;
					break;
				}

				var connectTimeMsecOuter = metricRedirect.ConnectTimeMSecNormalized;
				if (connectTimeMsecOuter > connectTimeMsec)
				{
					connectTimeMsec = connectTimeMsecOuter;
					metricForDebugOnError = metricRedirect;
				}

				metricRedirect = metricRedirect._metricRedirect;
			}

			return metricForDebugOnError;
		}
	}

	/// <summary>
	/// Like the connection variant, but it stops only on a DNS or connection error and otherwise
	/// ranks hops by normalized DNS time.
	/// </summary>
	public SyntheticNodeWaterfallMetric? MetricForDebugOnErrorDns
	{
		get
		{
			var metricForDebugOnError = this;
			var metricRedirect = _metricRedirect;
			var dnsTimeMsec = DnsTimeMSecNormalized;
			while (metricRedirect != null)
			{
				if (metricRedirect.IsDnsError || metricRedirect.IsConnectionError)
				{
					metricForDebugOnError = metricRedirect;
					break;
				}

				var dnsTimeMsecOuter = metricRedirect.DnsTimeMSecNormalized;
				if (dnsTimeMsecOuter > dnsTimeMsec)
				{
					dnsTimeMsec = dnsTimeMsecOuter;
					metricForDebugOnError = metricRedirect;
				}

				metricRedirect = metricRedirect._metricRedirect;
			}

			return metricForDebugOnError;
		}
	}

	/// <summary>
	/// A `ushort` cannot be negative, so only a return code of 0 maps to null.
	/// </summary>
	public ushort? ReturnCodeNullable
	{
		get
		{
			if (0 >= this._returnCode)
				return new ushort?();
			return new ushort?(this._returnCode);
		}
	}

	[DataMember]
	[CPMember(13, JsonKey = "HB")]
	public short HeaderBytes
	{
		get
		{
			return this._headerBytes;
		}
		// Values of zero or below are stored as 0.
		set
		{
			this._headerBytes = 0 >= value || (int)short.MaxValue < (int)value ? (short)0 : value;
		}
	}

	/// <summary>
	/// Pattern shared by every "Any" flag below: true if this hop matches, otherwise the same
	/// question is asked of the next redirect. The check stops at the first match and is false when
	/// the chain ends without one.
	/// </summary>
	public bool IsErrorAny
	{
		get
		{
			var errorAny = this.IsError;
			if (!errorAny && _metricRedirect != null)
			{
				errorAny = _metricRedirect.IsErrorAny;
			}

			return errorAny;
		}
	}

	public bool IsErrorExcludingCanContinue
	{
		get
		{
			return IsErrorExcludingCanContinueCase(_errorCode, _returnCode, _contentBytes, IsCached);
		}
	}

	/// <summary>
	/// Unlike `IsErrorExcludingCanContinue`, this uses `ErrorCodeAny` together with the return
	/// code, content bytes and cached flag taken from `GetFinalMetric()` rather than from this hop.
	/// </summary>
	public bool IsErrorAnyExcludingCanContinue
	{
		get
		{
			var metric = GetFinalMetric();

			return IsErrorExcludingCanContinueCase(ErrorCodeAny, metric._returnCode, metric._contentBytes, metric.IsCached);
		}
	}

	/// <summary>
	/// Computed from `IsError` and `IsCancelledError`; the empty setter leaves the state as it is.
	/// A cancelled request is an error but not a failure.
	/// </summary>
	[DataMember]
	public bool IsFailure
	{
		get
		{

			return this.IsError && !this.IsCancelledError;

		}
		set
		{
		}
	}

	[DataMember]
	public bool IsFromPrecedingStep
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.IsFromPrecedingStep);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.IsFromPrecedingStep, value);
		}
	}

	/// <summary>
	/// Derived from `_returnCode` through `IsReturnCodeRedirect`; assigning has no effect.
	/// </summary>
	[DataMember]
	public bool IsRedirect
	{
		get
		{
			return SyntheticNodeWaterfallMetric.IsReturnCodeRedirect(this._returnCode);
		}
		set
		{
		}
	}

	/// <summary>
	/// True when either the error code is a response error or the return code is an error return
	/// code. It is false anyway when `IsResponseCodeFailureOK` is set or the error code is 50025.
	/// </summary>
	public bool IsResponseError
	{
		get
		{
			if (!(IsErrorResponse(this._errorCode) || IsErrorReturnCode(this._returnCode)) ||
			    (this.IsResponseCodeFailureOK || this._errorCode == 50025))
				return false;
			return true;
		}
	}

	public bool IsResponseErrorAny
	{
		get
		{
			var metric = this.IsResponseError;
			if (!metric && this._metricRedirect != null)
			{
				metric = this._metricRedirect.IsResponseErrorAny;
			}

			return metric;
		}
	}

	public bool IsTimeoutError => IsErrorTimeout(this._errorCode);

	public bool IsTimeoutErrorAny
	{
		get
		{
			var metric = this.IsTimeoutError;
			if (!metric && this._metricRedirect != null)
			{
				metric = this._metricRedirect.IsTimeoutErrorAny;
			}

			return metric;
		}
	}

	public bool IsTimeoutErrorRequest => IsErrorTimeoutRequest(this._errorCode);

	public bool IsTimeoutErrorRequestAny
	{
		get
		{
			var timeoutErrorRequest = this.IsTimeoutErrorRequest;
			if (!timeoutErrorRequest && this._metricRedirect != null)
			{
				timeoutErrorRequest = this._metricRedirect.IsTimeoutErrorRequestAny;
			}

			return timeoutErrorRequest;
		}
	}

	public bool IsTransactionError => IsErrorTransaction(this._errorCode);

	public bool IsTransactionErrorAny
	{
		get
		{
			var metric = this.IsTransactionError;
			if (!metric && this._metricRedirect != null)
			{
				metric = this._metricRedirect.IsTransactionErrorAny;
			}

			return metric;
		}
	}

	public bool IsCancelledError => IsErrorCancelled(this);
	
	/// <summary>
	/// Computed lazily from the content type of `GetFinalMetric()` and cached in `_tagType`. While
	/// that content type is null or empty, nothing is cached and the next read tries again. Once a
	/// value is cached, it is returned even if the content type changes later.
	/// </summary>
	public AvailableTagType? TagType
	{
		get
		{
			if (!this._tagType.HasValue)
			{
				var metricFinal = this.GetFinalMetric();
				if (!string.IsNullOrEmpty(metricFinal._contentType))
				{
					this._tagType = new AvailableTagType?((AvailableTagType)TagUtility.GetTagTypeFromContentType(metricFinal._contentType!));
				}
			}

			return this._tagType;
		}
	}

	[DataMember]
	public string? ParentUrl
	{
		get
		{
			UrlCompact? parentUrl = this._parentUrl;
			if (parentUrl == null)
			{
				return (string?)null;
			}

			return parentUrl.FullUrl;
		}
		// A non-null value is parsed into the existing `UrlCompact` when there is one, or into a
		// new one. Null discards the parsed URL entirely.
		set
		{
			if (value != null)
			{
				if (this._parentUrl == null)
				{
					this._parentUrl = new MivoRia.Hawk.Common.BackEndDataObjects.Common.UrlCompact();
				}

				this._parentUrl.Parse(value);
			}
			else
			{
				this._parentUrl = (MivoRia.Hawk.Common.BackEndDataObjects.Common.UrlCompact)null;
			}
		}
	}

	/// <summary>
	/// Start offset plus normalized blocked and load times. Example: a start of 200 with blocked 10
	/// and load 90 gives 300.
	/// </summary>
	public int TotalTimeMSec
	{
		get
		{
			return this.StartTimeMSec + this.BlockedTimeMSecNormalized + this.LoadTimeMSecNormalized;
		}
	}

	/// <summary>
	/// A negative sum is reported as `int.MaxValue`.
	/// </summary>
	public int TotalBytes
	{
		get
		{
			var totalBytes = this._headerBytes + this._contentBytes;
			if (0 > totalBytes)
			{
				totalBytes = int.MaxValue;
			}

			return totalBytes;
		}
	}

	/// <summary>
	/// Same as `TotalBytes` but uses `ContentBytesActual`, with the same clamping of a negative
	/// sum.
	/// </summary>
	public int TotalBytesActual
	{
		get
		{
			var totalBytes = this._headerBytes + this.ContentBytesActual;
			if (0 > totalBytes)
			{
				totalBytes = int.MaxValue;
			}

			return totalBytes;
		}
	}


	/// <summary>
	/// Prefers the host from `_domain` and falls back to the parsed URL object when `_domain` is
	/// null.
	/// </summary>
	public string? Host => this._domain == null ? this.UrlCompactObject.Host : this._domain.Host;

	/// <summary>
	/// These three give the host of the hop chosen by the matching `MetricForDebugOnError` walk.
	/// </summary>
	public string? HostForDebugOnErrorAny => this.MetricForDebugOnErrorAny.Host;

	public string? HostForDebugOnErrorConnection => this.MetricForDebugOnErrorConnection.Host;

	public string? HostForDebugOnErrorDns => this.MetricForDebugOnErrorDns.Host;

	[DataMember]
	public string? InitiatorUrl
	{
		get
		{
			return this._initiatorUrl;
		}
		set
		{
			this._initiatorUrl = value;
		}
	}

	public bool IsCancelledErrorAny
	{
		get
		{
			var metric = this.IsCancelledError;
			if (!metric && this._metricRedirect != null)
			{
				metric = this._metricRedirect.IsCancelledErrorAny;
			}

			return metric;
		}
	}

	/// <summary>
	/// Uses the first metric of the chain. An index of 0 is never a child. A non-zero index counts
	/// as a child unless the results data is a `BaseSyntheticNodeTestResultsData` whose page metric
	/// has the same index. Example: index 5 with page index 5 gives false, and index 5 with page
	/// index 2 gives true.
	/// </summary>
	public bool IsChildRequest
	{
		get
		{
			var waterfallIndex = this.GetInitialMetric().WaterfallIndex;
			var isChildRequest = waterfallIndex != (ushort)0;
			if (isChildRequest && this._resultsData is BaseSyntheticNodeTestResultsData syntheticNodeTestResultsData)
			{
				isChildRequest = syntheticNodeTestResultsData.PageMetric.WaterfallIndex != waterfallIndex;
			}

			return isChildRequest;
		}
	}

	/// <summary>
	/// Each flag property like this one reads or writes a single bit of `_flags` through
	/// `IsFlagSet` and `ChangeFlags`, leaving the other bits unchanged.
	/// </summary>
	public bool HasRequestHeaders
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.HasRequestHeaders);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.HasRequestHeaders, value);
		}
	}

	public bool HasResponseContentStopped
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.HasResponseContentStopped);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.HasResponseContentStopped, value);
		}
	}

	public bool IsChunked
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.IsChunked);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.IsChunked, value);
		}
	}

	public bool IsConnectionError => IsErrorConnection(this._errorCode);

	public bool IsConnectionErrorAny
	{
		get
		{
			var metric = this.IsConnectionError;
			if (!metric && this._metricRedirect != null)
			{
				metric = this._metricRedirect.IsConnectionErrorAny;
			}

			return metric;
		}
	}

	public bool IsCriticalPath
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.IsCriticalPath);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.IsCriticalPath, value);
		}
	}

	/// <summary>
	/// Requires `IsError` as well as one of the DNS, connection or SSL categories of the error
	/// code.
	/// </summary>
	public bool IsDnsConnectionOrSslError => this.IsError && (this.IsDnsError || this.IsConnectionError || this.IsSslError);

	public bool IsDnsConnectionOrSslErrorAny
	{
		get
		{
			var metric = this.IsDnsConnectionOrSslError;
			if (!metric && this._metricRedirect != null)
			{
				metric = this._metricRedirect.IsDnsConnectionOrSslErrorAny;
			}

			return metric;
		}
	}

	public bool IsDnsOrConnectionError => this.IsError && (this.IsDnsError || this.IsConnectionError);

	public bool IsDnsError => IsErrorDns(this._errorCode);

	public bool IsDnsErrorAny
	{
		get
		{
			var metric = this.IsDnsError;
			if (!metric && this._metricRedirect != null)
			{
				metric = this._metricRedirect.IsDnsErrorAny;
			}

			return metric;
		}
	}

	public bool IsCached
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.IsCached);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.IsCached, value);
		}
	}

	public bool IsCachedAny
	{
		get
		{
			var metric = this.IsCached;
			if (!metric && this._metricRedirect != null)
			{
				metric = this._metricRedirect.IsCachedAny;
			}

			return metric;
		}
	}

	public bool IsDeflated
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.IsDeflated);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.IsDeflated, value);
		}
	}

	public bool IsGzipped
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.IsGzipped);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.IsGzipped, value);
		}
	}

	public bool IsBrotli
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.IsBrotli);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.IsBrotli, value);
		}
	}

	public bool IsHttpsAny
	{
		get
		{
			var metric = this.IsHttps;
			if (!metric && this._metricRedirect != null)
			{
				metric = this._metricRedirect.IsHttpsAny;
			}

			return metric;
		}
	}

	public bool IsHttpVersion1Point1
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.IsHttpVersion1Point1);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.IsHttpVersion1Point1, value);
		}
	}

	public bool IsHttpVersion2
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.IsHttpVersion2);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.IsHttpVersion2, value);
		}
	}

	public bool IsHttpVersion3
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.IsHttpVersion3);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.IsHttpVersion3, value);
		}
	}

	/// <summary>
	/// Runs the regex on `NameFull`, treating null as an empty string.
	/// </summary>
	public bool IsIgnorableInvalidUrl
	{
		get
		{
			return RegexIsIgnorableInvalidUrl.Match(this.NameFull ?? string.Empty).Success;
		}
	}

	public bool IsIgnorableInvalidUrlWithErrorCode
	{
		get
		{
			// Only error code 12005 lets the URL pattern count as ignorable; any other code gives
			// false.
			if (this._errorCode == (ushort)12005)
				return this.IsIgnorableInvalidUrl;
			return false;
		}
	}

	public bool IsKeepAlive
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.IsKeepAlive);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.IsKeepAlive, value);
		}
	}

	/// <summary>
	/// The loaded checks differ only in the switches passed to `CheckIsLoaded`: `IsLoaded` passes
	/// all three false, `IsLoadedIgnoreResponseFailures` sets the second and `IsLoadedFinal` sets
	/// the first.
	/// </summary>
	public bool IsLoaded => this.CheckIsLoaded(false, false, false);

	/// <summary>
	/// True only if this hop and every later redirect are loaded; a missing redirect counts as
	/// loaded.
	/// </summary>
	public bool IsLoadedEntirely
	{
		get
		{
			if (!this.IsLoaded)
				return false;
			return this._metricRedirect?.IsLoadedEntirely ?? true;
		}
	}

	public bool IsLoadedIgnoreResponseFailures => this.CheckIsLoaded(false, true, false);

	public bool IsLoadedFinal => this.CheckIsLoaded(true, false, false);

	/// <summary>
	/// Chain-wide form of `IsLoadedFinal`, with the same rule that a missing redirect counts as
	/// true.
	/// </summary>
	public bool IsLoadedFull
	{
		get
		{
			if (!this.IsLoadedFinal)
				return false;
			return this._metricRedirect?.IsLoadedFull ?? true;
		}
	}

	public bool IsLoadedFullIgnoreResponseFailures
	{
		get
		{
			if (!this.IsLoadedIgnoreResponseFailures)
				return false;
			return this._metricRedirect?.IsLoadedFullIgnoreResponseFailures ?? true;
		}
	}

	public bool IsNoResponseError => IsErrorNoResponse(this._errorCode);

	public bool IsNoResponseErrorAny
	{
		get
		{
			var metric = this.IsNoResponseError;
			if (!metric && this._metricRedirect != null)
			{
				metric = this._metricRedirect.IsNoResponseErrorAny;
			}

			return metric;
		}
	}

	public bool IsObjectContentSystemError => IsErrorObjectContentSystem(this._errorCode);

	public bool IsObjectContentSystemErrorRequest => IsErrorObjectContentSystemRequest(this._errorCode);

	public bool IsObjectContentSystemErrorAny
	{
		get
		{
			var metric = this.IsObjectContentSystemError;
			if (!metric && this._metricRedirect != null)
			{
				metric = this._metricRedirect.IsObjectContentSystemErrorAny;
			}

			return metric;
		}
	}

	public bool IsOtherError => IsErrorOther(this._errorCode);
	
	public bool IsPageContentError => IsErrorPageContent(this._errorCode);

	public bool IsPageContentErrorAny
	{
		get
		{
			var metric = this.IsPageContentError;
			if (!metric && this._metricRedirect != null)
			{
				metric = this._metricRedirect.IsPageContentErrorAny;
			}

			return metric;
		}
	}

	public bool IsResponseCodeFailureOK
	{
		get
		{
			return this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.IsResponseCodeFailureOK);
		}
		set
		{
			this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.IsResponseCodeFailureOK, value);
		}
	}

	public bool IsSslError => IsErrorSsl(this._errorCode);
	
	public bool IsSslErrorAny
	{
		get
		{
			var metric = this.IsSslError;
			if (!metric && this._metricRedirect != null)
			{
				metric = this._metricRedirect.IsSslErrorAny;
			}

			return metric;
		}
	}
	
	public bool IsUnexpectedBrowserError => (int)this._errorCode == 50200;

	/// <summary>
	/// Each "Normalized" time passes the raw field through `GetNormalizedMSec`.
	/// </summary>
	public int ReceiveTimeMSecNormalized
	{
		get
		{
			return MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetNormalizedMSec(this._receiveTimeMSec);
		}
	}

	/// <summary>
	/// A raw value of 0 gives null instead of a normalized value, so "not measured" can be told
	/// apart from a measured time.
	/// </summary>
	public int? ReceiveTimeMSecNormalizedNullable
	{
		get
		{
			var receiveTimeMSec = this._receiveTimeMSec;
			if (receiveTimeMSec == 0)
				return new int?();
			return new int?(MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetNormalizedMSec(receiveTimeMSec));
		}
	}

	/// <summary>
	/// Each "Full" time adds this hop's normalized value to the next redirect's Full value, summing
	/// across the whole chain; a missing redirect adds 0.
	/// </summary>
	public int ReceiveTimeMSecNormalizedFull
	{
		get
		{
			return this.ReceiveTimeMSecNormalized + (this._metricRedirect?.ReceiveTimeMSecNormalizedFull ?? 0);
		}
	}

	public int? ReceiveTimeMSecNormalizedFullNullable
	{
		get
		{
			// When the rest of the chain has no value, this hop's nullable is returned as it is,
			// possibly null. Otherwise a null here counts as 0 and is added to the rest. Example:
			// this hop is null and the chain gives 120, so the result is 120; this hop gives 50
			// and the chain is null, so the result is 50.
			var receiveTimeMsecNormalizedNullable = this.ReceiveTimeMSecNormalizedNullable;
			var timeMsecNormalizedFullNullable = this._metricRedirect?.ReceiveTimeMSecNormalizedFullNullable;
			if (timeMsecNormalizedFullNullable.HasValue)
				receiveTimeMsecNormalizedNullable = receiveTimeMsecNormalizedNullable.GetValueOrDefault() + timeMsecNormalizedFullNullable ?? 0;
			return receiveTimeMsecNormalizedNullable;
		}
	}

	public int SendTimeMSecNormalized
	{
		get
		{
			return MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetNormalizedMSec(this._sendTimeMSec);
		}
	}
	
	public int SendTimeMSecNormalizedFull
	{
		get
		{
			return this.SendTimeMSecNormalized + (this._metricRedirect?.SendTimeMSecNormalizedFull ?? 0);
		}
	}
	
	/// <summary>
	/// Combines the raw connect, SSL, send, wait and receive times through
	/// `GetDenormalizedSumMSec`. The Normalized form below normalizes that combined value once,
	/// whereas `ServerResponseTimeMSecNormalizedFull` adds up the per-phase Full sums.
	/// </summary>
	public int ServerResponseTimeMSec
	{
		get
		{
			return MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetDenormalizedSumMSec(this.ConnectTimeMSec, this.SslTimeMSec, this.SendTimeMSec, this.WaitTimeMSec, this.ReceiveTimeMSec);
		}
	}

	public int ServerResponseTimeMSecNormalized
	{
		get
		{
			return MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetNormalizedMSec(this.ServerResponseTimeMSec);
		}
	}

	public int SslTimeMSecNormalized
	{
		get
		{
			return MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetNormalizedMSec(this._sslTimeMSec);
		}
	}

	public int SslTimeMSecNormalizedFull
	{
		get
		{
			return this.SslTimeMSecNormalized + (this._metricRedirect?.SslTimeMSecNormalizedFull ?? 0);
		}
	}
	
	public int ServerResponseTimeMSecNormalizedFull
	{
		get
		{
			return this.ConnectTimeMSecNormalizedFull + this.SslTimeMSecNormalizedFull + this.SendTimeMSecNormalizedFull + this.WaitTimeMSecNormalizedFull + this.ReceiveTimeMSecNormalizedFull;
		}
	}

	/// <summary>
	/// Null when `GetLastRedirectMetric` finds nothing. Otherwise it is the gap between this
	/// metric's start and the last redirect's start, clamped at 0. Example: starts of 100 and 450
	/// give 350, and starts of 100 and 80 give 0.
	/// </summary>
	public int? RedirectTimeMSecFull
	{
		get
		{
			int? redirectTimeMSecFull = new int?();
			var lastRedirectMetric = this.GetLastRedirectMetric();
			if (lastRedirectMetric != null)
			{
				redirectTimeMSecFull = new int?(Math.Max(0, lastRedirectMetric.StartTimeMSec - this.StartTimeMSec));
			}

			return redirectTimeMSecFull;
		}
	}

	public double Throughput
	{
		get
		{
			// A null result from `CalculateThroughput` becomes 0.0.
			return SyntheticUtility.CalculateThroughput(this.TotalBytes, this.WaitReceiveTimeMSecNormalized).GetValueOrDefault();
		}
	}

	/// <summary>
	/// Name of the next hop only, not of the last hop in the chain.
	/// </summary>
	public string? RedirectName => this._metricRedirect?.Name;

	/// <summary>
	/// Direct access to the set that `InternetServicesUsed` copies; assigning here replaces the set
	/// object itself rather than clearing it.
	/// </summary>
	public HashSet<short>? SetInternetServicesUsed
	{
		get
		{
			return this._setInternetServicesUsed;
		}
		set
		{
			this._setInternetServicesUsed = value;
		}
	}

	/// <summary>
	/// Backing set for `StackMapServicesUsedForSerialization`; while it is null, that property's
	/// getter returns null.
	/// </summary>
	public HashSet<int>? SetStackMapServicesUsed { get; set; }
}
