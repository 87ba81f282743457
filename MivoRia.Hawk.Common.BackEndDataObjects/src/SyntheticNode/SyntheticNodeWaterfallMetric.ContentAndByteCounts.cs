/*
 * Renders one waterfall request for monitor output, as a set of HTML table cells and as a compact
 * one-line text summary, and works over the redirect chain linked through _metricRedirect
 * (forward) and _metricRedirectPrevious (backward). The byte and item totals recurse forward
 * through the chain and add each hop's own figure. The Apply and Populate methods also recurse
 * along _metricRedirect, so every hop in a chain gets registered in the shared dictionaries that
 * callers pass in. Tag type registration is the exception: it reads only the final hop and does
 * not recurse. The byte totals clamp a negative sum to Int32.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {

    public partial class SyntheticNodeWaterfallMetric : BaseWaterfallMetric, IEquatable<SyntheticNodeWaterfallMetric>, IReportAggregationResultsData, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, ISyntheticNodeInsightData, IHasInternetServices {

        #region Public and Override Methods

        /// <summary>
        /// Appends this metric's cells to the row HTML built by the base class, so the column order
        /// here must match whatever header the base rows are paired with.
        /// </summary>
        protected override string GetMonitorContentProtected(MonitorFormat format) {
            // Cells are appended after the base row cells in a fixed order. Each one emits &nbsp;
            // when there is no value, so the column count stays the same on every row.
            HtmlWriter hw = new HtmlWriter(base.GetMonitorContentProtected(format));

            hw.Td(_waterfallIndex, "right");
            hw.Td(ErrorString ?? "&nbsp;", "center");
            hw.Td(_returnCode, "center");
            hw.Td(_headerBytes.ToString("n0", CultureInfo.InvariantCulture), "right");
            hw.Td(_contentBytes.ToString("n0", CultureInfo.InvariantCulture), "right");
            // The decompressed size is shown only when it is positive and larger than the wire
            // size. For example, 1,000 content bytes with 4,000 decompressed shows "4,000", while
            // 800 decompressed shows a blank cell.
            hw.Td(0 < _contentBytesDecompressed && _contentBytesDecompressed > _contentBytes ? _contentBytesDecompressed.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right");
            hw.Td(HtmlUtility.Nobr(_contentType ?? "&nbsp;"));
            // A connection index of zero or below means no connection was recorded, so the cell is
            // left blank.
            hw.Td(0 < _connectionIndex ? _connectionIndex.ToString(CultureInfo.InvariantCulture) : "&nbsp;", "right");
            hw.Td(GetTimingString(_blockedTimeMSec, false, false) ?? "&nbsp;", "right");
            hw.Td(GetTimingString(_dnsTimeMSec, false, false) ?? "&nbsp;", "right");
            hw.Td(GetTimingString(_connectTimeMSec, false, false) ?? "&nbsp;", "right");
            hw.Td(GetTimingString(_sslTimeMSec, false, false) ?? "&nbsp;", "right");
            hw.Td(GetTimingString(_sendTimeMSec, false, false) ?? "&nbsp;", "right");
            hw.Td(GetTimingString(_waitTimeMSec, false, false) ?? "&nbsp;", "right");
            hw.Td(GetTimingString(_receiveTimeMSec, false, false) ?? "&nbsp;", "right");
            // The flags field is cast to long and rendered as a list of set bit-flag names, with
            // ConvertSyntheticNodeTagWaterfallMetricFlagsToString supplying each name.
            hw.Td(HtmlUtility.Nobr(EnumerationUtility.GetBitFlagsString<AvailableSyntheticNodeTagWaterfallMetricFlags>((long)_flags, false, true, ConvertSyntheticNodeTagWaterfallMetricFlagsToString)));
            hw.Td(_httpMethod, "center");
            hw.Td(null != _ipAddress ? _ipAddress.ToString() : "&nbsp;");
            // Each internet service is written as its ID or its full text, joined with commas; a
            // null set gives a blank cell rather than an empty string.
            hw.Td(null != _setInternetServicesUsed ? String.Join(",", _setInternetServicesUsed.Select((s) => DataViewDimensionHelper.GetInternetServiceIdOrFullText(s))) : "&nbsp;");
            hw.Td(SetStackMapServicesUsed != null ? String.Join(",", SetStackMapServicesUsed.Select((s) => DataViewDimensionHelper.GetInternetStackMapServiceIdOrFullText(s))) : "&nbsp;");

            // The parent cell shows the parent waterfall index together with the parent URL when
            // the URL is known, the bare index when it is not, and a blank when there is no parent
            // index.
            if (HasParentWaterfallIndex) {
                if (null != _parentUrl) {
                    hw.Td(String.Format(CultureInfo.InvariantCulture, "<nobr>{0} - {1}</nobr>", _waterfallIndexParent, _parentUrl.ToString()));
                }
                else {
                    hw.Td(_waterfallIndexParent.ToString(CultureInfo.InvariantCulture), "right");
                }
            }
            else {
                hw.Td("&nbsp;");
            }

            // The initiator index is nullable and follows the same index-plus-URL, index-only or
            // blank pattern as the parent cell.
            if (_waterfallIndexInitiator.HasValue) {
                if (null != _initiatorUrl) {
                    hw.Td(String.Format(CultureInfo.InvariantCulture, "<nobr>{0} - {1}</nobr>", _waterfallIndexInitiator.Value, _initiatorUrl));
                }
                else {
                    hw.Td(_waterfallIndexInitiator.Value, "right");
                }
            }
            else {
                hw.Td("&nbsp;");
            }

            // The nested cookie and custom-data tables are rendered only when their counts are
            // positive; otherwise the cell gets &nbsp;.
            hw.Td(0 < CountCookies ? _cookieDictionary.GetMonitorContent(format) : "&nbsp;");
            hw.Td(0 < CountCookiesRequest ? _cookieDictionaryRequest.GetMonitorContent(format) : "&nbsp;");
            hw.Td(0 < CountCustomDataElements ? _customDataElements.GetMonitorContent(format) : "&nbsp;");
            hw.Td(0 < _redirectLevel ? _redirectLevel.ToString(CultureInfo.InvariantCulture) : "&nbsp;", "right");
            // The content zone cell is opened and closed by hand because its content is built from
            // several appends.
            int count = CountAssociatedContentZoneIds;
            hw.Td();
            if (0 < count) {
                for (int i = 0; i < count; i++) {
                    if (0 < i) {
                        hw.Append(", ");
                    }
                    int contentZoneId = _listAssociatedContentZoneIds[i];
                    // IDs equal to the IncludeTag or ExcludeTag values are written as plain
                    // numbers. Every other ID becomes a monitor anchor for that zone through
                    // FeederContentZoneJob.
                    switch (contentZoneId) {
                    case (int)AvailableContentZoneExceptionHandling.IncludeTag:
                    case (int)AvailableContentZoneExceptionHandling.ExcludeTag:
                        hw.Append(contentZoneId.ToString(CultureInfo.InvariantCulture));
                        break;
                    default:
                        hw.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederContentZoneJob.Instance, contentZoneId));
                        break;
                    }
                }
            }
            else {
                // With no associated zones a space is written, so the cell is not left empty.
                hw.Space();
            }
            hw.TdEnd();

            return hw.ToString();
        }

        /// <summary>
        /// Builds a single-line debug summary. It starts with the start time in seconds to three
        /// decimals; for example, StartTimeMSec 1234 gives "1.234&gt; name=...".
        /// </summary>
        protected override string GetCommonInfo() {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(CultureInfo.InvariantCulture, "{0:f3}> name=\"{1}\"", StartTimeMSec / 1000D, NameFull ?? NullString);
            sb.AppendFormat(CultureInfo.InvariantCulture, ", idx={0}", _waterfallIndex);
            // p_idx is written only when a parent index exists and this metric's own index is
            // above zero.
            if (HasParentWaterfallIndex && 0 < _waterfallIndex) {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", p_idx={0}", _waterfallIndexParent);
            }
            if (_waterfallIndexInitiator.HasValue) {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", i_idx={0}", _waterfallIndexInitiator.Value);
            }
            if (IsError) {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", {0}", ErrorString);
            }

            int count;
            int loadTimeMSec = LoadTimeMSec;
            bool isCached = IsCached;

            // The detail block is skipped for unnamed metrics and for errors that have both zero
            // load time and zero total bytes, where there would be nothing but zeros to show.
            if (HasName && !(IsError && 0 == loadTimeMSec && 0 == TotalBytes)) {
                if (!isCached) {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", ret-code={0}, load={1:f3}", _returnCode, GetTimingString(loadTimeMSec, true));
                }
                else {
                    sb.Append(", cached");
                }
                // The content annotation picks one of three forms. A decompressed size that
                // differs from the wire size takes priority, and it adds the binary and text
                // lengths only when they add new information. For example, cnt_bytes=1000, decomp
                // 4000, binary 4000 and text 3990 gives " (decomp=4000, txt=3990)".
                if (0 < _contentBytes) {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", cnt_bytes={0}", _contentBytes);
                    if (0 < _contentBytesDecompressed && _contentBytesDecompressed != _contentBytes) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, " (decomp={0}{1}{2})", _contentBytesDecompressed,
                            null != _httpResponseContentBinary && _httpResponseContentBinary.Length != _contentBytesDecompressed ? String.Format(CultureInfo.InvariantCulture, ", bin={0}", _httpResponseContentBinary.Length) : String.Empty,
                            !String.IsNullOrEmpty(_httpResponseContent) && _httpResponseContent.Length != _contentBytesDecompressed && (_httpResponseContentBinary == null || _httpResponseContentBinary.Length != _httpResponseContent.Length) ? String.Format(CultureInfo.InvariantCulture, ", txt={0}", _httpResponseContent.Length) : String.Empty);
                    }
                    else if (null != _httpResponseContentBinary && _httpResponseContentBinary.Length != _contentBytes) {
                        // Without a differing decompressed size, the binary length is compared
                        // with the wire size instead. A text length is added only if it differs
                        // from both the wire size and the binary length.
                        sb.AppendFormat(CultureInfo.InvariantCulture, " (bin={0}{1})", _httpResponseContentBinary.Length, !String.IsNullOrEmpty(_httpResponseContent) && _httpResponseContent.Length != _contentBytes && _httpResponseContentBinary.Length != _httpResponseContent.Length ? String.Format(CultureInfo.InvariantCulture, ", txt={0}", _httpResponseContent.Length) : String.Empty);
                    }
                    else if (!String.IsNullOrEmpty(_httpResponseContent) && _httpResponseContent.Length != _contentBytes) {
                        // Only text content was captured, and its character length differs from
                        // the wire byte count.
                        sb.AppendFormat(CultureInfo.InvariantCulture, " (txt={0})", _httpResponseContent.Length);
                    }
                }
                if (0 < _headerBytes) {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", hdr_bytes={0}", _headerBytes);
                }
                // Blocked time is reported even for cached entries, unlike the connection phases
                // below.
                if (0 != _blockedTimeMSec) {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", blk={0}", GetTimingString(_blockedTimeMSec, true));
                }
                // Per-phase timings appear only for non-cached requests with a nonzero load time,
                // and each phase is omitted when it is zero.
                if (0 != loadTimeMSec && !isCached) {
                    if (0 != _dnsTimeMSec) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", dns={0}", GetTimingString(_dnsTimeMSec, true));
                    }
                    if (0 != _connectTimeMSec) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", conn={0}", GetTimingString(_connectTimeMSec, true));
                    }
                    if (0 < _connectionIndex) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", c_idx={0}", _connectionIndex);
                    }
                    if (0 != _sslTimeMSec) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", ssl={0}", GetTimingString(_sslTimeMSec, true));
                    }
                    if (0 != _sendTimeMSec) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", send={0}", GetTimingString(_sendTimeMSec, true));
                    }
                    if (0 != _waitTimeMSec) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", wait={0}", GetTimingString(_waitTimeMSec, true));
                    }
                    if (0 != _receiveTimeMSec) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", recv={0}", GetTimingString(_receiveTimeMSec, true));
                    }
                }
                if (!isCached) {
                    // The version digit is 1 for HTTP/1.1, 2 or 3 for those versions, and 0
                    // otherwise. Each following marker is appended only when its condition holds,
                    // so most lines carry only a few of them.
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", v={0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}",
                        IsHttpVersion1Point1 ? "1" : IsHttpVersion2 ? "2" : IsHttpVersion3 ? "3" : "0",
                        !String.IsNullOrEmpty(_contentType) ? String.Format(CultureInfo.InvariantCulture, ", cnt=\"{0}\"", _contentType) : String.Empty,
                        IsKeepAlive ? ", ka" : String.Empty,
                        IsGzipped ? ", gz" : IsDeflated ? ", deflate" : String.Empty,
                        IsChunked ? ", chunked" : String.Empty,
                        IsCriticalPath ? ", crit_path" : String.Empty,
                        IsFromPrecedingStep ? ", prev_step" : String.Empty,
                        HasCapturedHeaders ? ", cap_h" : String.Empty,
                        HasCapturedResponseContent ? ", cap_c" : String.Empty,
                        _httpMethod != default ? ", m=" + _httpMethod.ToString().ToUpperInvariant() : String.Empty,
                        HasRedirectNeedsConfirmation ? ", redir_conf" : String.Empty);
                    if (null != _ipAddress) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", ip={0}", _ipAddress);
                    }
                    // The parent URL is printed only when there is no parent waterfall index,
                    // which would otherwise identify the parent through p_idx.
                    if (null != _parentUrl && !HasParentWaterfallIndex) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", parent=\"{0}\"", _parentUrl);
                    }
                    count = CountCookies;
                    if (0 < count) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", cook={0} (bytes={1})", count, _cookieDictionary.CountBytes);
                    }
                    count = CountCookiesRequest;
                    if (0 < count) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", cook_req={0} (bytes={1})", count, _cookieDictionaryRequest.CountBytes);
                    }
                }
                else {
                    // For cached entries only the critical path, preceding step and parent URL
                    // markers are kept; the connection, cookie and protocol details are skipped.
                    if (IsCriticalPath) {
                        sb.Append(", crit_path");
                    }
                    if (IsFromPrecedingStep) {
                        sb.Append(", prev_step");
                    }
                    if (null != _parentUrl && !HasParentWaterfallIndex) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", parent=\"{0}\"", _parentUrl);
                    }
                }
                if (0 < _redirectLevel) {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", redir_lev={0}", _redirectLevel);
                }
            }
            // Custom data and zone counts are appended outside the HasName check, so unnamed or
            // failed metrics still report them.
            count = CountCustomDataElements;
            if (0 < count) {
                if (0 < _customDataElements.CountDimensions) {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", cust_dims={0}", _customDataElements.CountDimensions);
                }
                if (0 < _customDataElements.CountMetrics) {
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", cust_mets={0}", _customDataElements.CountMetrics);
                }
            }
            count = CountAssociatedContentZoneIds;
            if (0 < count) {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", zones={0}", count);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sums header bytes along the redirect chain by recursion. A cached redirect is skipped
        /// together with every hop after it, because the recursion stops there. For example, 300
        /// here plus 200 from a non-cached redirect gives 500.
        /// </summary>
        public int GetHeaderBytes() {
            int count = _headerBytes;

            if (null != _metricRedirect && !_metricRedirect.IsCached) {
                count += _metricRedirect.GetHeaderBytes();
            }

            // A negative total, whether from a sum that wrapped past Int32.MaxValue or from
            // negative inputs, is reported as Int32.MaxValue.
            if (0 > count) {
                count = Int32.MaxValue;
            }

            return count;
        }

        public int GetContentBytes() {
            int count = _contentBytes;

            if (null != _metricRedirect && !_metricRedirect.IsCached) {
                count += _metricRedirect.GetContentBytes();
            }

            if (0 > count) {
                count = Int32.MaxValue;
            }

            return count;
        }

        /// <summary>
        /// Same chain walk as GetContentBytes, but it sums ContentBytesActual at each hop.
        /// </summary>
        public int GetContentBytesActual() {
            int count = ContentBytesActual;

            if (null != _metricRedirect && !_metricRedirect.IsCached) {
                count += _metricRedirect.GetContentBytesActual();
            }

            if (0 > count) {
                count = Int32.MaxValue;
            }

            return count;
        }

        /// <summary>
        /// Returns 0 when the service set is null or empty; otherwise it returns the set's first
        /// element in its enumeration order.
        /// </summary>
        public short GetFirstInternetServiceId() {
            if (ObjectUtility.SafeCount(_setInternetServicesUsed) <= 0) {
                return 0;
            }

            return _setInternetServicesUsed.First();
        }

        /// <summary>
        /// Chain sum of TotalBytes with the same cached-redirect cutoff and the same clamp as the
        /// header and content totals.
        /// </summary>
        public int GetTotalBytes() {
            int count = TotalBytes;

            if (null != _metricRedirect && !_metricRedirect.IsCached) {
                count += _metricRedirect.GetTotalBytes();
            }

            if (0 > count) {
                count = Int32.MaxValue;
            }

            return count;
        }

        public int GetTotalBytesActual() {
            int count = TotalBytesActual;

            if (null != _metricRedirect && !_metricRedirect.IsCached) {
                count += _metricRedirect.GetTotalBytesActual();
            }

            if (0 > count) {
                count = Int32.MaxValue;
            }

            return count;
        }

        /// <summary>
        /// Unlike GetTotalBytes, this always recurses and counts zero only for each cached hop, so
        /// non-cached hops after a cached one are still included. For a chain A(500, not cached) →
        /// B(300, cached) → C(200, not cached), GetTotalBytes gives 500 and this method gives 700.
        /// </summary>
        public int GetTotalBytesWithCacheCheck() {
            int count = !IsCached ? TotalBytes : 0;

            if (null != _metricRedirect) {
                count += _metricRedirect.GetTotalBytesWithCacheCheck();
            }

            if (0 > count) {
                count = Int32.MaxValue;
            }

            return count;
        }

        /// <summary>
        /// Counts the named hops in the chain, cached ones included. There is no clamp, since the
        /// count grows by at most one per hop.
        /// </summary>
        public int GetTotalItems() {
            int count = HasName ? 1 : 0;

            if (null != _metricRedirect) {
                count += _metricRedirect.GetTotalItems();
            }

            return count;
        }

        public SyntheticNodeWaterfallMetric GetFinalMetric() {
            return GetLastRedirectMetric() ?? this;
        }

        /// <summary>
        /// Follows _metricRedirect to the end of the chain. Returns null when this metric has no
        /// redirect, which GetFinalMetric turns into this.
        /// </summary>
        public SyntheticNodeWaterfallMetric GetLastRedirectMetric() {
            SyntheticNodeWaterfallMetric metric = _metricRedirect;

            if (null != metric) {
                while (null != metric._metricRedirect) {
                    metric = metric._metricRedirect;
                }
            }

            return metric;
        }

        public SyntheticNodeWaterfallMetric GetInitialMetric() {
            return GetFirstRedirectPreviousMetric() ?? this;
        }

        /// <summary>
        /// Mirror of GetLastRedirectMetric that walks backward through _metricRedirectPrevious to
        /// the first request in the chain.
        /// </summary>
        public SyntheticNodeWaterfallMetric GetFirstRedirectPreviousMetric() {
            SyntheticNodeWaterfallMetric metric = _metricRedirectPrevious;

            if (null != metric) {
                while (null != metric._metricRedirectPrevious) {
                    metric = metric._metricRedirectPrevious;
                }
            }

            return metric;
        }

        /// <summary>
        /// Returns null when no custom data elements exist; otherwise the lookup is delegated to
        /// the collection.
        /// </summary>
        public SyntheticNodeCustomTestDataElementDimension GetCustomDimension(int id) {
            SyntheticNodeCustomTestDataElementDimension dimension = null;

            if (null != _customDataElements) {
                dimension = _customDataElements.GetCustomDimension(id);
            }

            return dimension;
        }

        public SyntheticNodeCustomTestDataElementMetric GetCustomMetric(int id) {
            SyntheticNodeCustomTestDataElementMetric metric = null;

            if (null != _customDataElements) {
                metric = _customDataElements.GetCustomMetric(id);
            }

            return metric;
        }

        /// <summary>
        /// This method is used to get a list of uniquely used connection indexes for all redirects for this waterfall metric.
        /// </summary>
        public void PopulateConnectionIndexDictionary(IDictionary<short, bool> dictionaryConnectionIndexes) {
            // The dictionary is used as a set: only positive indexes are added, and a connection
            // reused by several hops stays one key.
            if (0 < _connectionIndex) {
                dictionaryConnectionIndexes[_connectionIndex] = true;
            }

            if (null != _metricRedirect) {
                _metricRedirect.PopulateConnectionIndexDictionary(dictionaryConnectionIndexes);
            }
        }

        public void PopulateWaterfallIndexDictionary(IDictionary<ushort, SyntheticNodeWaterfallMetric> dictionaryWaterfallIndexes) {
            // Each hop is keyed by its own waterfall index, so a later hop with the same index
            // replaces the earlier entry.
            dictionaryWaterfallIndexes[_waterfallIndex] = this;

            if (null != _metricRedirect) {
                _metricRedirect.PopulateWaterfallIndexDictionary(dictionaryWaterfallIndexes);
            }
        }

        /// <summary>
        /// A docCompleteTimeMSec of zero or below disables the check, so the result is true.
        /// Otherwise, with start 4000, blocked 200 and load 1000 against a limit of 5000, the
        /// request begins at 4200 and ends at 5200. That returns false unless
        /// allowStartBeforeButFinishAfterDocComplete is set, in which case only the 4200 start is
        /// tested.
        /// </summary>
        public bool DoesRequestOccurBeforeDocCompleteTime(int docCompleteTimeMSec, bool allowStartBeforeButFinishAfterDocComplete = false) {
            bool occurs = true;

            if (0 < docCompleteTimeMSec) {
                int timeMSec = StartTimeMSec + BlockedTimeMSecNormalized;

                if (timeMSec >= docCompleteTimeMSec || (!allowStartBeforeButFinishAfterDocComplete && timeMSec + LoadTimeMSecNormalized > docCompleteTimeMSec)) {
                    occurs = false;
                }
            }

            return occurs;
        }

        public void ApplyToContentZoneDictionary(IList<FeederContentZone> listContentZones, IList<int> listContentZoneIds,
            SyntheticNodeContentZoneDictionary contentZoneDictionary, int divisionId, int docCompleteTimeMSec, StopWatch watchTimeout) {
            // Zones are matched only when UpdateNameUri succeeds. The parent's URI and IP address
            // are passed as the second candidate, but only when the parent's own URI can be
            // updated.
            if (UpdateNameUri()) {
                Uri otherUri = null;
                IPAddress otherIpAddress = null;

                SyntheticNodeWaterfallMetric metricParent = _metricParent;
                if (null != metricParent && metricParent.UpdateNameUri()) {
                    otherUri = metricParent._nameUri;
                    otherIpAddress = metricParent._ipAddress;
                }

                FeederContentZoneJob.ValidateContentZoneIds(listContentZones, listContentZoneIds, _nameUri, _ipAddress, otherUri, otherIpAddress,
                    divisionId, watchTimeout);

                // The ID list is read after ValidateContentZoneIds has received it, so the zones
                // registered here are whatever that call leaves in the list. Each one is added
                // both to the shared dictionary and to this metric's own associated IDs.
                int count = listContentZoneIds.Count;
                for (int i = 0; i < count; i++) {
                    int id = listContentZoneIds[i];
                    contentZoneDictionary.Add(id, this);
                    AddAssociatedContentZoneId(id);
                }
            }

            // Redirect hops are processed with the same lists and dictionary, so every hop is
            // matched on its own URI.
            if (null != _metricRedirect) {
                _metricRedirect.ApplyToContentZoneDictionary(listContentZones, listContentZoneIds, contentZoneDictionary, divisionId, docCompleteTimeMSec, watchTimeout);
            }
        }

        public void ApplySelfZoneToContentZoneDictionary(SyntheticNodeTest test, SyntheticNodeContentZoneDictionary contentZoneDictionary, StopWatch watchTimeout) {
            List<RegexPair> listRegexes = test.ListSelfZoneRegexes;
            // With no self-zone regexes the method returns at once and does not visit redirect
            // hops either.
            if (null == listRegexes || 0 == listRegexes.Count) {
                return;
            }

            if (UpdateNameUri()) {
                // A null stopwatch means no time limit. A stopped one skips classification for
                // this hop, but the recursion into redirects still runs.
                if (null == watchTimeout || watchTimeout.IsRunning()) {
                    // Each hop with a usable URI lands in exactly one of two buckets: -2 when its
                    // host matches a self-zone regex, and -3 otherwise.
                    if (IsWaterfallMetricMatchedWithSelfZone(listRegexes)) {
                        contentZoneDictionary.Add(-2, this);
                        AddAssociatedContentZoneId(-2);
                    }
                    else {
                        contentZoneDictionary.Add(-3, this);
                        AddAssociatedContentZoneId(-3);
                    }
                }
            }

            if (null != _metricRedirect) {
                _metricRedirect.ApplySelfZoneToContentZoneDictionary(test, contentZoneDictionary, watchTimeout);
            }
        }

        /// <summary>
        /// Only the URI authority is tested, meaning the host plus any non-default port, not the
        /// path. The first matching pair ends the search.
        /// </summary>
        public bool IsWaterfallMetricMatchedWithSelfZone(List<RegexPair> listRegexes) {
            if (null == listRegexes || 0 == listRegexes.Count || null == _nameUri) {
                return false;
            }

            bool match = false;
            string authority = _nameUri.Authority;
            if (!String.IsNullOrEmpty(authority)) {
                foreach (RegexPair regexPair in listRegexes) {
                    if (regexPair.IsMatch(authority)) {
                        match = true;
                        break;
                    }
                }
            }

            return match;
        }

        /// <summary>
        /// The tag type comes from the final redirect hop, but the entry is registered under this
        /// metric. Nothing is added when that final hop is cached or has no tag type.
        /// </summary>
        public void ApplyToTagTypeDictionary(SyntheticNodeTagTypeDictionary tagTypeDictionary) {
            SyntheticNodeWaterfallMetric metric = GetFinalMetric();

            if (!metric.IsCached) {
                var optionalTagType = metric.TagType;

                if (optionalTagType.HasValue) {
                    tagTypeDictionary.Add(optionalTagType.Value, this);
                }
            }
        }

        public void ApplyToHostCollectionDictionary(IList<FeederHostCollectionBlacklist> listHostCollectionBlacklists,
            SyntheticNodeHostCollectionDictionary hostCollectionDictionary, int docCompleteTimeMSec, StopWatch watchTimeout) {
            string nameFull = NameFull;

            // Only non-cached hops whose full name parses as an absolute URI are grouped by host.
            if (!IsCached && !String.IsNullOrEmpty(nameFull) && Uri.TryCreate(nameFull, UriKind.Absolute, out Uri uri)) {
                // When a blacklist is given, the authority passes through ValidateHost, and an
                // empty result keeps the host out of the dictionary. Without a blacklist the raw
                // authority is used.
                var authority = null != listHostCollectionBlacklists ? FeederHostCollectionBlacklistJob.ValidateHost(listHostCollectionBlacklists, uri.Authority, watchTimeout) : uri.Authority;
                if (!String.IsNullOrEmpty(authority)) {
                    hostCollectionDictionary.Add(authority, this);
                }
            }

            // The recursion runs whether or not this hop was added, so cached or unparsable hops
            // do not stop later hops from being grouped.
            if (null != _metricRedirect) {
                _metricRedirect.ApplyToHostCollectionDictionary(listHostCollectionBlacklists, hostCollectionDictionary, docCompleteTimeMSec, watchTimeout);
            }
        }

        /// <summary>
        /// Maps each blacklisted-tag-type alert subtype to the single tag type it tests. A metric
        /// without a tag type, or any other subtype, gives false.
        /// </summary>
        public bool IsRequestTypeMatch(AvailableAlertSubtype alertSubType) {
            var optionalTagType = TagType;
            if (!optionalTagType.HasValue) {
                return false;
            }

            bool match = false;

            switch (alertSubType) {
            case AvailableAlertSubtype.TransactionBlacklistedTagTypeCss:
                if (AvailableTagType.Css == optionalTagType.Value) {
                    match = true;
                }
                break;
            case AvailableAlertSubtype.TransactionBlacklistedTagTypeMedia:
                if (AvailableTagType.Media == optionalTagType.Value) {
                    match = true;
                }
                break;
            case AvailableAlertSubtype.TransactionBlacklistedTagTypeImage:
                if (AvailableTagType.Image == optionalTagType.Value) {
                    match = true;
                }
                break;
            case AvailableAlertSubtype.TransactionBlacklistedTagTypeMainPage:
                if (AvailableTagType.MainPage == optionalTagType.Value) {
                    match = true;
                }
                break;
            case AvailableAlertSubtype.TransactionBlacklistedTagTypeWebPage:
                if (AvailableTagType.WebPage == optionalTagType.Value) {
                    match = true;
                }
                break;
            case AvailableAlertSubtype.TransactionBlacklistedTagTypeUndefined:
                if (AvailableTagType.Undefined == optionalTagType.Value) {
                    match = true;
                }
                break;
            case AvailableAlertSubtype.TransactionBlacklistedTagTypeScript:
                if (AvailableTagType.Script == optionalTagType.Value) {
                    match = true;
                }
                break;
            case AvailableAlertSubtype.TransactionBlacklistedTagTypeIFrame:
                if (AvailableTagType.IFrame == optionalTagType.Value) {
                    match = true;
                }
                break;
            }

            return match;
        }

        #endregion

    }

}
