/*
 * Turns a versioned binary page-view record into this partial class's fields and gives entry
 * points for writing it out as JSON. Read optionally reads the base version header, then reads the
 * fields present in every format. It then clears all optional state, because an instance may be
 * read into more than once, and reads fields added by later versions inside nested version checks.
 * ReadOrSkipCollection and FastSeek let a caller skip whole length-prefixed collections in streams
 * newer than version 20. The two Write methods build a JSON dictionary and hand the work to a
 * two-argument Write overload.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>
        , IInvalidInput, IKey, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
        , IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
    {
        #region Main Read Method
        /// <summary>
        /// Fields are consumed strictly in stream order, so every read here must match the order
        /// the record was written in. When includeVersion is false, Version must already hold the
        /// stream's format version, because every branch below depends on it. readSkipFlags only
        /// affects the four collections read through ReadOrSkipCollection.
        /// </summary>
        public void Read(BinaryReader reader, bool includeVersion, ReadSkipFlags readSkipFlags = ReadSkipFlags.ReadAll)
        {
            // Marks the current contents as coming from the binary form rather than from JSON.
            _readFromJson = false;
            if (includeVersion)
            {
                // Reads the base header, which sets the Version that every version check below
                // compares against.
                base.Read(reader);
            }

            // Called before any member of _detailsRecord is assigned below.
            PrepareDetailsRecord();

            // Cached in a local because it is compared many times in the nested checks below.
            var version = Version; // speed
            // Streams of version 3 and older carry no post-type byte, so such records are treated
            // as OnLoad.
            if (version > 3)
            {
                _postType = (PostType)reader.ReadByte();
            }
            else
            {
                _postType = PostType.OnLoad;
            }

            BinaryFileUtility.ReadDateTimeDynamic(reader, out var timestampUtc);
            _detailsRecord.TimestampUtc = timestampUtc;
            _detailsRecord.UserId       = reader.ReadInt64();
            _detailsRecord.SessionId    = reader.ReadInt32();
            _pageViewId                 = reader.ReadUInt16();
            _detailsRecord.SampleRate   = reader.ReadSingle();


            // The flag word grew over time: one byte up to version 4, two bytes for versions 5 to
            // 27, and four bytes from version 28. For example, a version 10 record reads a UInt16
            // here.
            if (version > 27)
            {
                _bitFlags = reader.ReadUInt32();
            }
            else if (version > 4)
            {
                _bitFlags = reader.ReadUInt16();
            }
            else
            {
                _bitFlags = reader.ReadByte();
            }

            // The DNS, connect and SSL timings may be absent, but the wait time is a plain Int32
            // that is present in every version.
            BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _fullConnectTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
            _waitTimeMSec = reader.ReadInt32();

            BinaryFileUtility.ReadNullable(reader, out _loadTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _redirectTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _domInteractiveTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _domLoadedTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _docCompleteTimeMSec);
            // The response time is likewise always present; the timings around it are nullable.
            _responseTimeMSec = reader.ReadInt32();
            BinaryFileUtility.ReadNullable(reader, out _contentLoadTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _documentFileSize);
            BinaryFileUtility.ReadNullable(reader, out _exitToEntryMSec);
            BinaryFileUtility.ReadNullable(reader, out _entryToLoadMSec);

            // Browser, OS, device and brand ids and their versions are single bytes; only the
            // mobile device major version may be null.
            _redirectCount          = reader.ReadByte();
            _javaScriptErrorCount   = reader.ReadByte();
            _browserTypeId          = reader.ReadByte();
            _browserMajorVersion    = reader.ReadByte();
            _osTypeId               = reader.ReadByte();
            _osMajorVersion         = reader.ReadByte();
            _mobileDeviceTypeId     = reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out _mobileDeviceMajorVersion);
            _mobileBrandTypeId      = reader.ReadByte();
            _pageGroupIndex         = reader.ReadByte();
            _variationIndex         = reader.ReadByte();
            _screenHeight           = reader.ReadUInt16();
            _screenWidth            = reader.ReadUInt16();
            _salesItems                = reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out _salesRevenue);

            // Optional Fields reset them since this record could be re-used
            _pageUrl = null;
            _userAgent = null;
            // The list is cleared rather than set to null, so the additional-keys block below can
            // reuse its storage. That block only allocates a list when this one is null.
            ListAdditionalKeys?.Clear();
            _listJavaScriptErrors = null;
            _listGlimpseProducts = null;
            _listGlimpseZones = null;
            _listAjaxRecords = null;
            _waterfall = null;
            // For fields filled through ReadNullable below, default means null, so fields missing
            // from an older version read as absent rather than as zero.
            _visuallyCompleteTimeMSec = default;
            _engagementTimeMSec = default;
            _firstEngagementTimeMSec = default;
            _timeOnPageMSec = default;
            _viewCount = default;
            _aboveTheFoldMark = default;
            _error = default;
            _firstContentfulPaint = default;
            _firstInputDelay = default;
            _firstPaint = default;
            _fullyLoadedMark = default;
            _fullyVisibleMark = default;
            _statusCode = default;
            _timeToInteractive = default;
            _timeToUserActionMark = default;
            _totalAjaxMSec = default;
            CumulativeLayoutShift = default;

            // Reset common
            LargestContentfulPaintTimeMSec = default;
            LongTaskTimeMSec = default;
            TotalBlockingTimeMSec = default;
            // The provider version bytes are reset to 0 because streams older than version 24 do
            // not carry them.
            JavascriptProviderMajorVersion = 0;
            JavascriptProviderMinorVersion = 0;
            JavascriptProviderRevisionVersion = 0;
            InteractionToNextPaint = default;
            NumberOfRequests = default;
            _inpDebugInfo = default;
            UserNetworkScore = default;
            // Version 1 identifies the page URL only by an MD5 hash. Version 2 and later use
            // 64-bit hashes, optional URL and user-agent strings, and an IP address.
            if (version > 1)
            {
                _pageUrlHashDJB2 = reader.ReadUInt64();
                // Whether the URL text is consumed depends on StorePageUrl and on a nonzero hash.
                // StorePageUrl therefore has to agree with how the stream was produced, or every
                // later field is read from the wrong offset.
                if (StorePageUrl && 0ul < _pageUrlHashDJB2)
                {
                    if (version > 2)
                    {
                        // Version 2 streams hold the hash but never the URL text.
                        BinaryFileUtility.ReadVarString2(reader, ref _pageUrl);
                    }
                }
                // Before version 14 the user agent is keyed by a 32-bit SDBM hash, and from
                // version 14 by a 64-bit DJB2 hash. The unused hash is zeroed, so only one of the
                // two is ever nonzero after a read.
                if (version < 14)
                {
                    _userAgentHashDJB2 = 0UL;
                    _userAgentHashSDBM = reader.ReadUInt32();
                    if (StoreUserAgent && 0 < _userAgentHashSDBM)
                    {
                        if (version > 2)
                        {
                            // As with the URL, the user-agent text only exists from version 3 and
                            // only when StoreUserAgent is set.
                            BinaryFileUtility.ReadVarString1(reader, ref _userAgent);
                        }
                    }
                }
                else
                {
                    _userAgentHashSDBM = 0;
                    _userAgentHashDJB2 = reader.ReadUInt64();
                    if (StoreUserAgent && 0ul < _userAgentHashDJB2)
                    {
                        BinaryFileUtility.ReadVarString1(reader, ref _userAgent);
                    }
                }

                // The address is read as length-prefixed bytes. A null result leaves the address
                // null; otherwise IPAddress builds IPv4 from 4 bytes or IPv6 from 16, and throws
                // for other lengths.
                byte[] ipAddress = null;
                BinaryFileUtility.ReadVarBinary1(reader, ref ipAddress, true);
                _detailsRecord.UserIPAddress = (ipAddress != null) ? new IPAddress(ipAddress) : null;

                // Cleared so that only the DJB2 hash identifies the URL for these versions.
                this._pageUrlHashMD5 = null;
            }
            else
            {
                // Version 1 records carry only the MD5 URL hash. Every other hash is zeroed and no
                // IP address is set.
                BinaryFileUtility.ReadVarBinary1(reader, ref this._pageUrlHashMD5, true);
                this._userAgentHashDJB2 = 0UL;
                this._userAgentHashSDBM = 0U;
                this._pageUrlHashDJB2 = 0UL;
                _detailsRecord.UserIPAddress = null;
            }

            // Geography data is present in every version and is read as an embedded object.
            GlimpseGeographyIpRangeFlyweight record = null;
            BinaryFileUtility.ReadObject(reader, ref record, false);
            _detailsRecord.GeographyIpRangeData = record;

            // The count is a single byte, so at most 255 indicators are stored. The capacity is 1
            // + 2 * count; for example, 3 entries reserve 7 slots.
            byte count = reader.ReadByte();
            if (0 < count)
            {
                this._dictionaryInsightIndicators = new Dictionary<int, double>(1 + (2 * count));
                byte i = 0;
                for (; i < count; i++)
                {
                    // Version 29 and later store values as doubles, while earlier versions store
                    // floats that are widened to double. A repeated key overwrites the earlier
                    // value through the indexer instead of throwing.
                    this._dictionaryInsightIndicators[reader.ReadInt32()] = version > 28 ? reader.ReadDouble() : reader.ReadSingle();
                }
            }
            else
            {
                // A zero count leaves the dictionary null rather than empty.
                _dictionaryInsightIndicators = null;
            }
            count = reader.ReadByte();
            if (0 < count)
            {
                // Tracepoints follow the same pattern: a byte count, then an Int32 key and a
                // length-prefixed string for each entry.
                this._dictionaryInsightTracepoints = new Dictionary<int, string>(1 + (2 * count));
                int key = 0;
                string val = null;
                byte i = 0;
                for (; i < count; i++)
                {
                    key = reader.ReadInt32();
                    BinaryFileUtility.ReadVarString1(reader, ref val);
                    this._dictionaryInsightTracepoints[key] = val;
                }

            }
            else
            {
                _dictionaryInsightTracepoints = null;
            }

            // Each nested level adds the fields introduced by one format version, so a stream of
            // version N reads every block for lower versions in order. For example, a version 12
            // record reads the four collections, visually complete, waterfall, and the three
            // engagement timings, then stops because 12 > 12 is false.
            if (version > 5)
            {
                // Collections that are skipped keep the null assigned above, so callers asking to
                // skip see no list at all rather than an empty one.
                ReadOrSkipCollection(reader, readSkipFlags, ReadSkipFlags.SkipJavascriptErrors                  , ref _listJavaScriptErrors);
                if (version > 6)
                {
                    ReadOrSkipCollection(reader, readSkipFlags, ReadSkipFlags.SkipProviderRecords               , ref _listGlimpseProducts);
                    if (version > 7)
                    {
                        ReadOrSkipCollection(reader, readSkipFlags, ReadSkipFlags.SkipZoneRecords               , ref _listGlimpseZones);
                        if (version > 8)
                        {
                            ReadOrSkipCollection(reader, readSkipFlags, ReadSkipFlags.SkipAjaxRecords           , ref _listAjaxRecords);
                            if (version > 9)
                            {
                                BinaryFileUtility.ReadNullable(reader, out _visuallyCompleteTimeMSec);
                                if (version > 10)
                                {
                                    // The waterfall is an embedded object, read with the same
                                    // helper as the geography data.
                                    BinaryFileUtility.ReadObject(reader, ref _waterfall, false);
                                    if (version > 11)
                                    {
                                        BinaryFileUtility.ReadNullable(reader, out _engagementTimeMSec);
                                        BinaryFileUtility.ReadNullable(reader, out _firstEngagementTimeMSec);
                                        BinaryFileUtility.ReadNullable(reader, out _timeOnPageMSec);

                                        if (version > 12)
                                        {
                                            // The view count is a plain UInt16, so it reads as 0
                                            // rather than null for versions that lack it.
                                            _viewCount = reader.ReadUInt16();

                                            if (version > 14)
                                            {
                                                BinaryFileUtility.ReadNullable(reader, out _aboveTheFoldMark);
                                                BinaryFileUtility.ReadNullable(reader, out _firstContentfulPaint);
                                                BinaryFileUtility.ReadNullable(reader, out _firstPaint);
                                                BinaryFileUtility.ReadNullable(reader, out _fullyLoadedMark);
                                                BinaryFileUtility.ReadNullable(reader, out _fullyVisibleMark);
                                                BinaryFileUtility.ReadNullable(reader, out _timeToUserActionMark);
                                                
                                                if (version > 16)
                                                {
                                                    // The network error is stored as a nullable byte and
                                                    // cast to the enum; null stays null.
                                                    BinaryFileUtility.ReadNullable(reader, out byte? nullableByte);
                                                    _error = (AvailableRealUserWebNetworkError?)nullableByte;
                                                    
                                                    if (version > 17)
                                                    {
                                                        BinaryFileUtility.ReadNullable(reader, out _statusCode);
                                                        
                                                        if (version > 18)
                                                        {
                                                            BinaryFileUtility.ReadNullable(reader, out _firstInputDelay);
                                                            
                                                            if (version > 19)
                                                            {
                                                                BinaryFileUtility.ReadNullable(reader, out _timeToInteractive);
                                                                
                                                                if (version > 20)
                                                                {
                                                                    BinaryFileUtility.ReadNullable(reader, out _totalAjaxMSec);
                                                                    
                                                                    if (version > 21)
                                                                    {
                                                                        // The keys are stored as a byte count followed by
                                                                        // that many triples of Int64. New entries are
                                                                        // appended to the list cleared above, and the list
                                                                        // stays null when the count is zero and no list
                                                                        // existed.
                                                                        var additionalIJetLagCount = reader.ReadByte();
                                                                        if (additionalIJetLagCount > 0)
                                                                        {
                                                                            if (null == ListAdditionalKeys)
                                                                            {
                                                                                ListAdditionalKeys = new List<(long, long, long)>(additionalIJetLagCount);
                                                                            }
                                                                            for (int i = 0; i < additionalIJetLagCount; i++)
                                                                            {
                                                                                ValueTuple<long, long, long> additionalKey = default;
                                                                                additionalKey.Item1 = reader.ReadInt64();
                                                                                additionalKey.Item2 = reader.ReadInt64();
                                                                                additionalKey.Item3 = reader.ReadInt64();
                                                                                ListAdditionalKeys.Add(additionalKey);
                                                                            }
                                                                        }
                                                                        if (version > 22)
                                                                        {
                                                                            // Layout shift, largest contentful paint, long task
                                                                            // and blocking time were added in version 23, each
                                                                            // nullable.
                                                                            CumulativeLayoutShift = BinaryFileUtility.ReadNullableFloat(reader);
                                                                            LargestContentfulPaintTimeMSec = BinaryFileUtility.ReadNullableInt(reader);
                                                                            LongTaskTimeMSec = BinaryFileUtility.ReadNullableInt(reader);
                                                                            TotalBlockingTimeMSec = BinaryFileUtility.ReadNullableInt(reader);
                                                                            if (version >23)
                                                                            {
                                                                                // The three provider version bytes are read in
                                                                                // major, minor, revision order.
                                                                                JavascriptProviderMajorVersion = reader.ReadByte();
                                                                                JavascriptProviderMinorVersion = reader.ReadByte();
                                                                                JavascriptProviderRevisionVersion = reader.ReadByte();

                                                                                if (version > 24)
                                                                                {
                                                                                    InteractionToNextPaint=   BinaryFileUtility.ReadNullableInt(reader);
                                                                                    // Only versions 26 and 27 carry the click flags. For
                                                                                    // a null byte, the lifted comparison "> 0" is false,
                                                                                    // so a missing flag reads as false.
                                                                                    // HasThrashedCursor is true only for a stored true.
                                                                                    if (version == 26 || version == 27)
                                                                                    {
                                                                                        nullableByte = BinaryFileUtility.ReadNullableByte(reader);
                                                                                        HasDeadClick = nullableByte > 0;
                                                                                        nullableByte = BinaryFileUtility.ReadNullableByte(reader);
                                                                                        HasErrorClick = nullableByte > 0;
                                                                                        NumberOfRequests = BinaryFileUtility.ReadNullableUShort(reader);
                                                                                        nullableByte = BinaryFileUtility.ReadNullableByte(reader);
                                                                                        HasRageClick = nullableByte > 0;
                                                                                        HasThrashedCursor = BinaryFileUtility.ReadNullableBool(reader) == true;
                                                                                        if (version > 26)
                                                                                        {
                                                                                            // Version 27 appends the INP debug string after the
                                                                                            // click flags.
                                                                                            BinaryFileUtility.ReadVarString1(reader, ref _inpDebugInfo);
                                                                                        }
                                                                                    }
                                                                                    // From version 28 the click flags are no longer in
                                                                                    // the stream, and only the request count and INP
                                                                                    // debug string follow. Version 30 adds the network
                                                                                    // score.
                                                                                    if (version > 27)
                                                                                    {
                                                                                        NumberOfRequests = BinaryFileUtility.ReadNullableUShort(reader);
                                                                                        BinaryFileUtility.ReadVarString1(reader, ref _inpDebugInfo);
                                                                                        if(version > 29)
                                                                                        {
                                                                                            UserNetworkScore = BinaryFileUtility.ReadNullableByte(reader);
                                                                                        }
                                                                                    }
                                                                                }                                                                            }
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

            // Called after every version-gated field, whatever the version.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// From version 21 each collection is preceded by its Int32 byte length. If the caller's
        /// flags contain this field's flag, the bytes are passed over with FastSeek; otherwise, and
        /// for older streams, which have no length prefix to skip by, the list is read with
        /// ReadList1. A skipped list keeps whatever value it had on entry.
        /// </summary>
        private void ReadOrSkipCollection<T>(BinaryReader reader, ReadSkipFlags readSkipFlags, ReadSkipFlags flagForField, ref List<T> list)
            where T : class, MivoRia.Common.Interfaces.Core.IBinaryReader, new()

        {
            bool didSkip = false;
            if (Version > 20)
            {
                // The length is consumed even when the collection will then be read, so that the
                // reader sits at the list's first byte.
                int seekSizeFromCurrentPosition = reader.ReadInt32();
                // A nonzero bitwise AND means the caller asked to skip this collection.
                if (0 < (readSkipFlags & flagForField))
                {
                    didSkip = true;
                    FastSeek(reader, seekSizeFromCurrentPosition);
                }
            }
            if (!didSkip)
            { 
                BinaryFileUtility.ReadList1(reader, ref list);
            }
        }

        /// <summary>
        /// Moves the reader past a given number of bytes. Zero is a no-op. Positive sizes below
        /// SeekThreshold are read into SeekBuffer and discarded, which needs no seekable stream,
        /// and a short read throws EndOfStreamException. Larger or negative sizes call Seek
        /// relative to the current position.
        /// </summary>
        private void FastSeek(BinaryReader reader, int seekSizeFromCurrentPosition)
        {
            if (seekSizeFromCurrentPosition == 0)
            {
                return;
            }
            if (0 < seekSizeFromCurrentPosition && seekSizeFromCurrentPosition < SeekThreshold)
            {
                // Reading through the stream keeps the position advancing without calling Seek.
                int actualSize = reader.BaseStream.ReadCompat(SeekBuffer, 0, seekSizeFromCurrentPosition);
                if (actualSize < seekSizeFromCurrentPosition)
                {
                    throw new EndOfStreamException();
                }
            }
            else
            {
                // This path depends on the base stream supporting Seek.
                reader.BaseStream.Seek(seekSizeFromCurrentPosition, SeekOrigin.Current);
            }
        }
        #endregion

        #region Write Methods
        /// <summary>
        /// Builds a dictionary sized by JsonDictionaryInitialSize, fills it through the overridden
        /// Write, and wraps it in a new JsonObject returned through the out parameter.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);
            Write(dictionary);
            writer = new JsonObject(dictionary);
        }


        /// <summary>
        /// Delegates to the two-argument overload, passing false.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            Write(writer, false);
        }
        #endregion

    }
}
