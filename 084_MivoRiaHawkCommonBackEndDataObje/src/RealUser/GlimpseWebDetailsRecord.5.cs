/*
 * Caps a details record's product, zone and Ajax lists by folding the lowest-ranked entries into a
 * single catch-all entry, orders records, and serializes a record to a versioned binary layout.
 * Each Aggregate method sorts its list in descending order and merges everything past a fixed
 * limit into the bucket, which is then appended. Write calls PrepareDetailsRecord first, then
 * emits fields in a fixed order that Version gates, so the reading side must apply the same checks
 * in the same order. From version 21, each collection is staged in a pooled memory stream so that
 * its byte length can be written before its bytes.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Serialize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

#nullable disable

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, MivoRia.Common.Interfaces.Core.IKey, MivoRia.Common.Core.IO.IJsonReaderWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
    {
        #region Methords

        /// <summary>
        /// Trims the product list to at most maxCount entries by merging the excess into
        /// otherProduct, then appends otherProduct if it holds anything, even when nothing was
        /// trimmed. Example: 70 products with relativeProducts true gives maxCount 63; indices 69
        /// down to 63 (seven entries) are merged and removed, leaving 63 plus the bucket, for 64.
        /// </summary>
        internal void AggregateOtherProducts(GlimpseWebProductRecord otherProduct, bool relativeProducts)
        {
            int count = _listGlimpseProducts?.Count() ?? 0;
            // Keeps one slot fewer when relativeProducts is set.
            int maxCount = 64 - (relativeProducts ? 1 : 0);
            if (count > maxCount)
            {
                // Sorting with b.CompareTo(a) is descending, so the entries past maxCount are the
                // lowest by the product record's own ordering.
                _listGlimpseProducts.Sort((a, b) => b.CompareTo(a));
                // Walking from the end keeps the lower indices valid while RemoveAt shrinks the
                // list.
                for (int iIndex = count - 1; iIndex >= maxCount; iIndex--)
                {
                    otherProduct.Aggregate(_listGlimpseProducts[iIndex]);
                    _listGlimpseProducts.RemoveAt(iIndex);
                }
            }
            // An empty bucket is never added, so a list that was null stays null when there is
            // nothing to store.
            if (!otherProduct.IsEmpty)
            {
                _listGlimpseProducts ??= new List<GlimpseWebProductRecord>();
                _listGlimpseProducts.Add(otherProduct);
            }
        }

        /// <summary>
        /// Works the same way as AggregateOtherProducts, but for zones, and it reserves two slots
        /// instead of one when relativeZones is true. Example: 66 zones with relativeZones true
        /// gives a limit of 62; indices 65 to 62 are merged, and the bucket is then appended.
        /// </summary>
        internal void AggregateOtherZones(bool relativeZones, GlimpseWebZoneRecord otherZone)
        {
            int maxZoneCount = 64 - (relativeZones ? 2 : 0);
            int count = _listGlimpseZones?.Count() ?? 0;
            if (count > maxZoneCount)
            {
                _listGlimpseZones.Sort((a, b) => b.CompareTo(a));
                for (int iIndex = count - 1; iIndex >= maxZoneCount; iIndex--)
                {
                    otherZone.Aggregate(_listGlimpseZones[iIndex]);
                    _listGlimpseZones.RemoveAt(iIndex);
                }
            }
            if (!otherZone.IsEmpty)
            {
                _listGlimpseZones ??= new List<GlimpseWebZoneRecord>();
                _listGlimpseZones.Add(otherZone);
            }
        }

        /// <summary>
        /// Builds its own bucket and caps the Ajax list at 10 entries. Example: 15 records leaves
        /// indices 0 to 9 after the sort, merges indices 14 down to 10 (five records) into the
        /// bucket, and appends it for 11 entries in total.
        /// </summary>
        internal void AggregateOtherAjax()
        {
            GlimpseAjaxRecord otherAjax = new GlimpseAjaxRecord();
            // A zero URL hash marks this entry as the merged remainder and not as a real URL.
            otherAjax.UrlHashDJB2 = 0ul;
            const int maxCount = 10;
            int count = _listAjaxRecords?.Count() ?? 0;
            if (count > maxCount)
            {
                _listAjaxRecords.Sort((a, b) => b.CompareTo(a));
                for (int iIndex = count - 1; iIndex >= maxCount; iIndex--)
                {
                    otherAjax.Aggregate(_listAjaxRecords[iIndex]);
                    _listAjaxRecords.RemoveAt(iIndex);
                }
            }
            if (!otherAjax.IsEmpty)
            {
                _listAjaxRecords ??= new List<GlimpseAjaxRecord>();
                _listAjaxRecords.Add(otherAjax);
            }
        }

        /// <summary>
        /// Computes a byte offset from the version and the timestamp. It starts at 20, adds one
        /// when Version is above 3, matching the post-type byte that Write emits under the same
        /// condition, and adds eight when TimestampUtc is set. Example: version 5 with a timestamp
        /// gives 29; version 3 with DateTime.MinValue gives 20.
        /// </summary>
        internal int GetFlagOffset()
        {
            byte version = Version;
            int offset = 20;
            if (version > 3)
            {
                offset++;
            }

            if (!TimestampUtc.Equals(DateTime.MinValue))
                offset += sizeof(long);

            return offset;
        }

        #endregion Methords

        #region Interfaces

        #region ICloneable Members

        public object Clone()
        {
            // Delegates the copy to a constructor that receives the shared details record together
            // with this instance.
            return new GlimpseWebDetailsRecord(_detailsRecord, this, false, true);
        }

        #endregion ICloneable Members

        #region IComparable<GlimpseWebDetailsRecord> Members

        /// <summary>
        /// Orders by UserId, then SessionId, then TimestampUtc, and finally by page view id and
        /// view count, so each key is consulted only when all earlier keys tie.
        /// </summary>
        public int CompareTo(GlimpseWebDetailsRecord other)
        {
            int result = UserId.CompareTo(other.UserId);
            if (result == 0)
            {
                result = SessionId.CompareTo(other.SessionId);
                if (result == 0)
                {
                    result = TimestampUtc.CompareTo(other.TimestampUtc);
                    if (result == 0)
                        result = CompareToPageViewCount(other);
                }
            }
            return result;
        }

        /// <summary>
        /// Breaks ties on page view id with the view count.
        /// </summary>
        public int CompareToPageViewCount(GlimpseWebDetailsRecord other)
        {
            int d = _pageViewId.CompareTo(other._pageViewId);
            if (d == 0)
                d = _viewCount.CompareTo(other._viewCount);
            return d;
        }

        #endregion IComparable<GlimpseWebDetailsRecord> Members

        #region IBinaryReaderWriter Members

        public override void Write(BinaryWriter writer)
        {
            // Always writes the base version header first.
            Write(writer, true);
        }

        /// <summary>
        /// Writes the record in the layout selected by Version; when includeVersion is false the
        /// caller must already know the version. Most fields are added only above a given version
        /// threshold, so older versions produce a shorter prefix of the same sequence.
        /// </summary>
        public void Write(BinaryWriter writer, bool includeVersion)
        {
            // Runs before any field is written, because several fields below are read from
            // _detailsRecord.
            PrepareDetailsRecord();
            if (includeVersion)
                base.Write(writer);
            // Reads the version once, so every gate in this method uses the same value.
            byte version = Version;

            if (version > 3)
                writer.Write((byte)_postType);
            writer.WriteDateTimeDynamic(_detailsRecord.TimestampUtc);
            writer.Write(_detailsRecord.UserId);
            writer.Write(_detailsRecord.SessionId);
            writer.Write(_pageViewId);
            writer.Write(_detailsRecord.SampleRate);

            // The width of the flags field depends on the version: the full field above 27, two
            // bytes for versions 5 to 27, and one byte up to 4. Example: at version 20, only the
            // low 16 bits of _bitFlags are kept.
            if (version > 27)
                writer.Write(_bitFlags);
            else if (version > 4)
                writer.Write((ushort)_bitFlags);
            else
                writer.Write((byte)_bitFlags);
            writer.WriteNullable(_dnsTimeMSec);
            writer.WriteNullable(_fullConnectTimeMSec);
            writer.WriteNullable(_sslTimeMSec);
            writer.Write(_waitTimeMSec);
            writer.WriteNullable(_loadTimeMSec);
            writer.WriteNullable(_redirectTimeMSec);
            writer.WriteNullable(_domInteractiveTimeMSec);
            writer.WriteNullable(_domLoadedTimeMSec);
            writer.WriteNullable(_docCompleteTimeMSec);
            writer.Write(_responseTimeMSec);
            writer.WriteNullable(_contentLoadTimeMSec);
            writer.WriteNullable(_documentFileSize);
            writer.WriteNullable(_exitToEntryMSec);
            writer.WriteNullable(_entryToLoadMSec);
            writer.Write(_redirectCount);
            writer.Write(_javaScriptErrorCount);
            writer.Write(_browserTypeId);
            writer.Write(_browserMajorVersion);
            writer.Write(_osTypeId);
            writer.Write(_osMajorVersion);
            writer.Write(_mobileDeviceTypeId);
            writer.WriteNullable(_mobileDeviceMajorVersion);
            writer.Write(_mobileBrandTypeId);
            writer.Write(_pageGroupIndex);
            writer.Write(_variationIndex);
            writer.Write(_screenHeight);
            writer.Write(_screenWidth);
            writer.Write(_salesItems);
            writer.WriteNullable(_salesRevenue);
            // From version 2, hashes replace the MD5 bytes. The page URL text follows its hash
            // only when storing is enabled, the hash is positive and the version is above 2.
            if (version > 1)
            {
                writer.Write(_pageUrlHashDJB2);
                if (StorePageUrl && 0 < _pageUrlHashDJB2 && 2 < version)
                    writer.WriteVarString2(_pageUrl);
                // Versions below 14 carry the SDBM user-agent hash; later versions carry the DJB2
                // hash instead.
                if (version < 14)
                {
                    writer.Write(_userAgentHashSDBM);
                    if (StoreUserAgent && 0 < _userAgentHashSDBM && 2 < version)
                        writer.WriteVarString1(_userAgent);
                }
                else
                {
                    writer.Write(_userAgentHashDJB2);
                    if (StoreUserAgent && 0 < _userAgentHashDJB2)
                        writer.WriteVarString1(_userAgent);
                }
                // Null-conditional access makes a missing details record or IP address reach
                // WriteVarBinary1 as null and not throw here.
                writer.WriteVarBinary1(_detailsRecord?.UserIPAddress?.GetAddressBytes());
            }
            else
            {
                writer.WriteVarBinary1(_pageUrlHashMD5);
            }

            writer.WriteObject((MivoRia.Common.Interfaces.Core.IBinaryWriter)_detailsRecord.GeographyIpRangeData);

            // The indicator count is stored as a single byte, followed by key and value pairs.
            Int32 countInsight = CountInsightIndicators;
            writer.Write((Byte)countInsight);
            if (0 < countInsight)
            {
                foreach (KeyValuePair<Int32, double> keyValuePair in _dictionaryInsightIndicators)
                {
                    writer.Write(keyValuePair.Key);
                    // Values are written as double from version 29 and narrowed to float before
                    // that.
                    if (version > 28)
                        writer.Write(keyValuePair.Value);
                    else
                        writer.Write((float)keyValuePair.Value);
                }
            }

            // Tracepoints use the same single-byte count, and each key is followed by its string.
            countInsight = CountInsightTracepoints;
            writer.Write((Byte)countInsight);
            if (0 < countInsight)
            {
                foreach (KeyValuePair<Int32, String> keyValuePair in _dictionaryInsightTracepoints)
                {
                    writer.Write(keyValuePair.Key);
                    writer.WriteVarString1(keyValuePair.Value);
                }
            }

            BinaryWriter memoryStreamWriter;
            MemoryStream memoryStream = null;
            // Above version 20, collections are staged in a borrowed pooled writer so
            // WriteCollection can prefix each one with its length. Older versions write straight
            // to the output with no length prefix.
            if (version > 20)
            {
                memoryStreamWriter = _memoryStreamWriterPool.Borrow();
                memoryStream = memoryStreamWriter.BaseStream as MemoryStream;
            }
            else
            {
                memoryStreamWriter = writer;
            }

            // Each nested check adds the fields introduced at the next version, so the nesting
            // depth reflects the order in which the layout grew.
            if (5 < version)
            {
                WriteCollection(_listJavaScriptErrors, memoryStreamWriter, writer, memoryStream);
                if (6 < version)
                {
                    WriteCollection(_listGlimpseProducts, memoryStreamWriter, writer, memoryStream);
                    if (7 < version)
                    {
                        WriteCollection(_listGlimpseZones, memoryStreamWriter, writer, memoryStream);
                        if (8 < version)
                        {
                            WriteCollection(_listAjaxRecords, memoryStreamWriter, writer, memoryStream);
                            if (9 < version)
                            {
                                writer.WriteNullable(_visuallyCompleteTimeMSec);
                                if (10 < version)
                                {
                                    // Clears Summary on the live waterfall object, so the summary
                                    // is left out of the output and is also gone from this record
                                    // after the call.
                                    if (null != _waterfall)
                                        _waterfall.Summary = null;
                                    writer.WriteObject(_waterfall);
                                    if (11 < version)
                                    {
                                        writer.WriteNullable(_engagementTimeMSec);
                                        writer.WriteNullable(_firstEngagementTimeMSec);
                                        writer.WriteNullable(_timeOnPageMSec);
                                        if (12 < version)
                                        {
                                            writer.Write(_viewCount);
                                            if (14 < version)
                                            {
                                                writer.WriteNullable(_aboveTheFoldMark);
                                                writer.WriteNullable(_firstContentfulPaint);
                                                writer.WriteNullable(_firstPaint);
                                                writer.WriteNullable(_fullyLoadedMark);
                                                writer.WriteNullable(_fullyVisibleMark);
                                                writer.WriteNullable(_timeToUserActionMark);
                                                if (16 < version)
                                                {
                                                    writer.WriteNullable((byte?)_error);
                                                    if (17 < version)
                                                    {
                                                        writer.WriteNullable(_statusCode);
                                                        if (18 < version)
                                                        {
                                                            writer.WriteNullable(_firstInputDelay);
                                                            if (19 < version)
                                                            {
                                                                writer.WriteNullable(_timeToInteractive);
                                                                if (20 < version)
                                                                {
                                                                    writer.WriteNullable(_totalAjaxMSec);
                                                                    if (21 < version)
                                                                    {
                                                                        // Writes a single-byte count, then DimensionId,
                                                                        // Value and Revenue as three 64-bit values per
                                                                        // entry.
                                                                        Int32 countAdditional = CountAdditionalKeys;
                                                                        writer.Write((Byte)countAdditional);
                                                                        for (Int32 i = 0; i < countAdditional; i++)
                                                                        {
                                                                            (Int64 DimensionId, Int64 Value, Int64 Revenue) addtnl = ListAdditionalKeys[i];
                                                                            writer.Write(addtnl.DimensionId);
                                                                            writer.Write(addtnl.Value);
                                                                            writer.Write(addtnl.Revenue);
                                                                        }
                                                                        if (22 < version)
                                                                        {
                                                                            writer.WriteNullable(CumulativeLayoutShift);
                                                                            writer.WriteNullable(LargestContentfulPaintTimeMSec);
                                                                            writer.WriteNullable(LongTaskTimeMSec);
                                                                            writer.WriteNullable(TotalBlockingTimeMSec);
                                                                            if (23 < version)
                                                                            {
                                                                                writer.Write(JavascriptProviderMajorVersion);
                                                                                writer.Write(JavascriptProviderMinorVersion);
                                                                                writer.Write(JavascriptProviderRevisionVersion);
                                                                                if (24 < version)
                                                                                {
                                                                                    writer.WriteNullable(InteractionToNextPaint);
                                                                                    // Versions 26 and 27 store the click indicators as
                                                                                    // nullable bytes of 0 or 1, plus the request count
                                                                                    // and the thrashed-cursor flag; version 27 also
                                                                                    // appends the INP debug string.
                                                                                    if (version == 26 || version == 27)
                                                                                    {
                                                                                        writer.WriteNullable((Byte?)(HasDeadClick ? 1 : 0));
                                                                                        writer.WriteNullable((Byte?)(HasErrorClick ? 1 : 0));
                                                                                        writer.WriteNullable(NumberOfRequests);
                                                                                        writer.WriteNullable((Byte?)(HasRageClick ? 1 : 0));
                                                                                        writer.WriteNullable((bool?)HasThrashedCursor);
                                                                                        if (26 < version)
                                                                                        {
                                                                                            writer.WriteVarString1(InpDebugInfo);
                                                                                        }
                                                                                    }
                                                                                    // From version 28, only the request count and the
                                                                                    // INP debug string are written here, and
                                                                                    // UserNetworkScore follows from version 30.
                                                                                    if (27 < version)
                                                                                    {
                                                                                        writer.WriteNullable(NumberOfRequests);
                                                                                        writer.WriteVarString1(InpDebugInfo);
                                                                                        if (29 < version)
                                                                                        {
                                                                                            writer.WriteNullable(UserNetworkScore);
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
                                    }
                                }
                            }
                        }
                    }
                }
                // A writer is borrowed only when the version is above 20, which also passes the
                // enclosing check, so each borrowed writer is returned here.
                if (null != memoryStream)
                    _memoryStreamWriterPool.Return(ref memoryStreamWriter);
            }
            // Closes the record after all version-gated fields.
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Serializes one collection through memoryStreamWriter. Above version 20, that writer is
        /// the pooled one: the staged byte count (the stream position) goes out as an Int32, the
        /// bytes are copied to the real output, and the stream is truncated to empty for the next
        /// collection. At version 20 or below, memoryStreamWriter is the output writer itself, so
        /// nothing else happens.
        /// </summary>
        private void WriteCollection<T>(List<T> list, BinaryWriter memoryStreamWriter, BinaryWriter writer, MemoryStream memoryStream) where T : MivoRia.Common.Interfaces.Core.IBinaryWriter
        {
            memoryStreamWriter.WriteCollection1(list);
            if (20 < Version)
            {
                writer.Write((Int32)memoryStream.Position);
                memoryStream.WriteTo(writer.BaseStream);
                // Without this reset, the next collection's length and bytes would include the
                // previous collection.
                memoryStream.SetLength(0);
            }
        }

        public override void Read(BinaryReader reader)
        {
            // Reads with ReadAll, so no part of the record is skipped.
            Read(reader, true, ReadSkipFlags.ReadAll);
        }

        #endregion IBinaryReaderWriter Members

        #endregion Interfaces
    }
}
