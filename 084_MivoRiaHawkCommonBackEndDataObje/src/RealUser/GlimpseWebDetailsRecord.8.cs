/*
 * Decides whether two GlimpseWebDetailsRecord instances hold the same page-view data, and also
 * provides a Randomize overload that forwards to a wider overload. Equals works in one of two
 * modes, chosen by whether either record was read from JSON. In that mode it skips the base
 * comparison, numeric ids and hashes, and compares string tokens and token-keyed dictionaries
 * instead. The checkHeavy switch adds collection counts, stored URL and user-agent text, bit flags
 * and per-element list checks, and checkWaterfall adds the waterfall. The result builds up in one
 * flag through stages that run in order, and each stage runs only if every earlier one passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.EnhancedTypes;

using MivoRia.Common.Core.IO.JsonReaderWriter;

using MivoRia.Common.Data.Core;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Core.SQL;
using MivoRia.Hawk.Common.Babel;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.NET;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser {
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>,
    IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, Common.IReportAggregationData, Common.IReportDimensionData, Common.IReportDimensionRegistered, IUserAgentData {

        /// <summary>
        /// Compares this record with other, using two switches for the costlier checks. other must
        /// not be null, because its _readFromJson field is read on the first line. The field groups
        /// checked depend on whether either side came from JSON, so a JSON record and a record that
        /// was not read from JSON are compared only on what JSON can carry.
        /// </summary>
        public bool Equals(GlimpseWebDetailsRecord other, bool checkWaterfall, bool checkHeavy) {
            // If just one side was read from JSON, both are compared in JSON mode. Index-based
            // fields, type ids and hashes are then ignored, and tokens and token-keyed data are
            // compared instead.
            bool anyReadFromJson = _readFromJson || other._readFromJson;
            // Stays false unless every nested condition below holds, so failing any early check
            // makes the method return false without running the later stages.
            bool isEqual = false;
            // Each nested condition guards the next, and each is either skipped or enforced by
            // anyReadFromJson. Page view id and post type are always compared. Outside JSON mode,
            // the base data, variation and page group indexes, browser and OS ids, and the
            // indicator and tracepoint counts are compared. In JSON mode, the session, conversion,
            // pre-render and new-page-view flags, the page group and variation tokens, the
            // referrer and the token-keyed counts are compared. With checkHeavy, the product, zone
            // and ajax counts must match, and the element loops further down rely on this.
            if (anyReadFromJson || base.Equals(other))
                if (_pageViewId.Equals(other._pageViewId) && _postType.Equals(other._postType))
                    if (!anyReadFromJson || (IsNewSession.Equals(other.IsNewSession)
                                    && IsConversion.Equals(other.IsConversion)
                                    && IsPreRendered.Equals(other.IsPreRendered)
                                    && IsNewPageView.Equals(other.IsNewPageView)))
                        if ((anyReadFromJson || _variationIndex.Equals(other._variationIndex)
                                        && _pageGroupIndex.Equals(other._pageGroupIndex)))
                            if (!anyReadFromJson || (string.Equals(_pageGroupToken, other._pageGroupToken)
                                            && string.Equals(_variationToken, other._variationToken)
                                            && string.Equals(_referrer, other._referrer)))
                                if (anyReadFromJson || (_browserMajorVersion.Equals(other._browserMajorVersion)
                                                && _browserTypeId.Equals(other._browserTypeId)
                                                && _osMajorVersion.Equals(other._osMajorVersion)
                                                && _osTypeId.Equals(other._osTypeId)))
                                    if ((!anyReadFromJson && (CountInsightIndicators.Equals(other.CountInsightIndicators)
                                                     && CountInsightTracepoints.Equals(other.CountInsightTracepoints))) ||
                                        ((anyReadFromJson && (CountInsightIndicatorsByToken.Equals(other.CountInsightIndicatorsByToken)
                                                     && CountInsightTracepointsByToken.Equals(other.CountInsightTracepointsByToken)))))
                                        if ((!checkHeavy || (CountGlimpseProducts.Equals(other.CountGlimpseProducts)
                                                             && CountGlimpseZones.Equals(other.CountGlimpseZones)
                                                             && CountGlimpseAjaxRecords.Equals(other.CountGlimpseAjaxRecords)))) {
                                            // Compares the timing, size, paint and device metrics,
                                            // with some values cast to int? or byte? before going
                                            // through ObjectUtility.Equals. The MD5 page URL
                                            // hashes count as equal when both are null, or when
                                            // both are non-null and their hex strings match; one
                                            // null and one non-null is unequal. The stored page
                                            // URL and user agent are compared only with checkHeavy
                                            // and when the matching Store flag is set. The
                                            // waterfall is compared only with checkWaterfall. The
                                            // additional keys are then compared only outside JSON
                                            // mode.
                                            if (ObjectUtility.Equals(_aboveTheFoldMark, other._aboveTheFoldMark)
                                                && ObjectUtility.Equals(_contentLoadTimeMSec, other._contentLoadTimeMSec)
                                                && (CumulativeLayoutShift == other.CumulativeLayoutShift)
                                                && ObjectUtility.Equals((int?)_dnsTimeMSec, (int?)other._dnsTimeMSec)
                                                && ObjectUtility.Equals(_docCompleteTimeMSec, other._docCompleteTimeMSec)
                                                && ObjectUtility.Equals((int?)_domInteractiveTimeMSec, (int?)other._domInteractiveTimeMSec)
                                                && ObjectUtility.Equals((int?)_domLoadedTimeMSec, (int?)other._domLoadedTimeMSec)
                                                && ObjectUtility.Equals(_documentFileSize, other._documentFileSize)
                                                && ObjectUtility.Equals(_engagementTimeMSec, other._engagementTimeMSec)
                                                && ObjectUtility.Equals(_entryToLoadMSec, other._entryToLoadMSec)
                                                && ObjectUtility.Equals((byte?)_error, (byte?)other._error)
                                                && ObjectUtility.Equals(_exitToEntryMSec, other._exitToEntryMSec)
                                                && ObjectUtility.Equals(_firstContentfulPaint, other._firstContentfulPaint)
                                                && ObjectUtility.Equals(_firstInputDelay, other._firstInputDelay)
                                                && ObjectUtility.Equals(_firstPaint, other._firstPaint)
                                                && ObjectUtility.Equals(_firstEngagementTimeMSec, other._firstEngagementTimeMSec)
                                                && ObjectUtility.Equals(_fullConnectTimeMSec, other._fullConnectTimeMSec)
                                                && ObjectUtility.Equals(_fullyLoadedMark, other._fullyLoadedMark)
                                                && ObjectUtility.Equals(_fullyVisibleMark, other._fullyVisibleMark)
                                                && ObjectUtility.Equals(InteractionToNextPaint, other.InteractionToNextPaint)
                                                && (anyReadFromJson || ObjectUtility.Equals(this.InpDebugInfo, other.InpDebugInfo))
                                                && _javaScriptErrorCount.Equals(other._javaScriptErrorCount)
                                                && JavaScriptErrorDataCount.Equals(other.JavaScriptErrorDataCount)
                                                && (LargestContentfulPaintTimeMSec == other.LargestContentfulPaintTimeMSec)
                                                && (_loadTimeMSec == other._loadTimeMSec)
                                                && (LongTaskTimeMSec == other.LongTaskTimeMSec)
                                                && JavascriptProviderMajorVersion.Equals(other.JavascriptProviderMajorVersion)
                                                && JavascriptProviderMinorVersion.Equals(other.JavascriptProviderMinorVersion)
                                                && (anyReadFromJson || _mobileBrandTypeId.Equals(other._mobileBrandTypeId))
                                                && (anyReadFromJson || ObjectUtility.Equals(_mobileDeviceMajorVersion, other._mobileDeviceMajorVersion))
                                                && (anyReadFromJson || _mobileDeviceTypeId.Equals(other._mobileDeviceTypeId))
                                                && ObjectUtility.Equals(UserNetworkScore, other.UserNetworkScore)
                                                && ObjectUtility.Equals(NumberOfRequests, other.NumberOfRequests)
                                                && ((anyReadFromJson)
                                                    || ((_pageUrlHashMD5 == null && other._pageUrlHashMD5 == null) ||
                                                        (_pageUrlHashMD5 != null && other._pageUrlHashMD5 != null && string.Equals(StringUtility.ConvertByteArrayToHexString(_pageUrlHashMD5), StringUtility.ConvertByteArrayToHexString(other._pageUrlHashMD5)))))
                                                && _redirectCount.Equals(other._redirectCount)
                                                && (_redirectTimeMSec == other._redirectTimeMSec)
                                                && _responseTimeMSec.Equals(other._responseTimeMSec)
                                                && JavascriptProviderRevisionVersion.Equals(other.JavascriptProviderRevisionVersion)
                                                && _salesItems.Equals(other._salesItems)
                                                && ObjectUtility.Equals(_salesRevenue, other._salesRevenue)
                                                && _screenHeight.Equals(other._screenHeight)
                                                && _screenWidth.Equals(other._screenWidth)
                                                && ObjectUtility.Equals((int?)_sslTimeMSec, (int?)other._sslTimeMSec)
                                                && ObjectUtility.Equals(_statusCode, other._statusCode)
                                                && ObjectUtility.Equals(HasThrashedCursor, other.HasThrashedCursor)
                                                && ObjectUtility.Equals(_timeOnPageMSec, other._timeOnPageMSec)
                                                && ObjectUtility.Equals(_timeToInteractive, other._timeToInteractive)
                                                && ObjectUtility.Equals(_timeToUserActionMark, other._timeToUserActionMark)
                                                && ((anyReadFromJson)
                                                    || ((_totalAjaxMSec == other._totalAjaxMSec)))
                                                && (TotalBlockingTimeMSec == other.TotalBlockingTimeMSec)
                                                && _waitTimeMSec.Equals(other._waitTimeMSec)
                                                && _viewCount.Equals(other._viewCount)
                                                && ObjectUtility.Equals(_visuallyCompleteTimeMSec, other._visuallyCompleteTimeMSec)
                                                && (anyReadFromJson
                                                    || ((_userAgentHashSDBM.Equals(other._userAgentHashSDBM)
                                                         && _userAgentHashDJB2.Equals(other._userAgentHashDJB2)
                                                         && _pageUrlHashDJB2.Equals(other._pageUrlHashDJB2)
                                                         && (!checkHeavy || !StorePageUrl || string.Equals(_pageUrl, other._pageUrl))
                                                         && (!checkHeavy || !StoreUserAgent || string.Equals(_userAgent, other._userAgent)))))
                                                && (!checkWaterfall || ((ObjectUtility.Equals(_waterfall, other._waterfall)))))
                                                isEqual = anyReadFromJson || ObjectUtility.Equals(ListAdditionalKeys, other.ListAdditionalKeys, true);
                                        }

            // Bit flags are compared only outside JSON mode and only with checkHeavy, and only
            // after all field checks passed.
            if (isEqual && !anyReadFromJson && checkHeavy) {
                // For versions 26 and 27, only the low 16 bits are compared. For example, flags
                // 0x10001 and 0x00001 are equal under version 26 but unequal under any other
                // version.
                if (Version == 26 || Version == 27) {
                    isEqual = ((ushort)_bitFlags).Equals((ushort)other._bitFlags);
                } else {
                    isEqual = _bitFlags.Equals(other._bitFlags);
                }
            }

            // The insight dictionaries are checked last among the light checks, because their
            // counts were already matched in the nested conditions above. Checking every key of
            // other against this is therefore enough to prove the two dictionaries hold the same
            // entries.
            if (isEqual) {
                if (!anyReadFromJson) {
                    if (isEqual && CountInsightIndicators > 0) {
                        // Walks other's entries and looks each key up in this. A missing key or a
                        // different value stops the loop. For example, {1:2.0, 2:3.0} against
                        // {1:2.0, 2:3.5} fails at key 2.
                        foreach (KeyValuePair<int, double> pair in other._dictionaryInsightIndicators) {
                            isEqual = _dictionaryInsightIndicators.TryGetValue(pair.Key, out double value) && pair.Value.Equals(value);
                            if (!isEqual) {
                                break;
                            }
                        }
                    }

                    // The same key-by-key check for tracepoint strings, using ordinal string
                    // equality. It runs only if the indicator check left isEqual true.
                    if (isEqual && CountInsightTracepoints > 0) {
                        foreach (KeyValuePair<int, string> pair in other._dictionaryInsightTracepoints) {
                            isEqual = _dictionaryInsightTracepoints.TryGetValue(pair.Key, out string value) && string.Equals(pair.Value, value);
                            if (!isEqual) {
                                break;
                            }
                        }
                    }
                } else {
                    // In JSON mode the token-keyed dictionaries are used instead. Their counts
                    // were matched in the nested conditions, so this one-direction lookup again
                    // covers both sides.
                    if (isEqual && CountInsightIndicatorsByToken > 0) {
                        foreach (KeyValuePair<string, double> pair in other._dictionaryInsightIndicatorsByToken) {
                            isEqual = _dictionaryInsightIndicatorsByToken.TryGetValue(pair.Key, out double value) && pair.Value.Equals(value);
                            if (!isEqual) {
                                break;
                            }
                        }
                    }

                    if (isEqual && CountInsightTracepointsByToken > 0) {
                        foreach (KeyValuePair<string, string> pair in other._dictionaryInsightTracepointsByToken) {
                            isEqual = _dictionaryInsightTracepointsByToken.TryGetValue(pair.Key, out string value) && string.Equals(pair.Value, value);
                            if (!isEqual) {
                                break;
                            }
                        }
                    }
                }
            }

            // Element-wise list checks run only with checkHeavy. Products, errors, zones and ajax
            // records are compared by position, so the same elements in a different order make the
            // records unequal. Each loop uses this side's count and indexes other's list at the
            // same positions, which depends on the counts already having been found equal above.
            if (isEqual && checkHeavy) {
                // The same byte variable is reused for all four counts, so each of those count
                // properties is a byte, and no loop runs more than 255 times.
                byte count = CountGlimpseProducts;
                for (int index = 0; index < count; index++) {
                    isEqual = _listGlimpseProducts[index].Equals(other._listGlimpseProducts[index]);
                    if (!isEqual) {
                        break;
                    }
                }

                if (isEqual) {
                    // The JavaScript error count was compared in the metric conjunction regardless
                    // of checkHeavy, so the two error lists have the same length here.
                    count = JavaScriptErrorDataCount;
                    for (int index = 0; index < count; index++) {
                        isEqual = _listJavaScriptErrors[index].Equals(other._listJavaScriptErrors[index]);
                        if (!isEqual) {
                            break;
                        }
                    }
                }

                if (isEqual) {
                    count = CountGlimpseZones;
                    for (int index = 0; index < count; index++) {
                        isEqual = _listGlimpseZones[index].Equals(other._listGlimpseZones[index]);
                        if (!isEqual) {
                            break;
                        }
                    }
                }

                if (isEqual) {
                    count = CountGlimpseAjaxRecords;
                    for (int index = 0; index < count; index++) {
                        isEqual = _listAjaxRecords[index].Equals(other._listAjaxRecords[index]);
                        if (!isEqual) {
                            break;
                        }
                    }
                }
            }

            // True only if every stage that applied to the chosen mode and switches passed.
            return isEqual;
        }

        /// <summary>
        /// Convenience overload that keeps the caller's parameters and fixes the two trailing
        /// arguments to true and false.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {

            Randomize(parameters, true, false);
        }

    }
}
