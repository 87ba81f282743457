/*
 * Turns per-URL timing entries from a JSON trie into aggregated provider-product, content-zone and
 * AJAX records, and writes the whole record in a binary layout that depends on its version.
 * ParseTrie produces a map of URL to entry dictionaries. AggregateGlimpseRequests walks that map
 * and hands each entry to ParseForProvider, ParseForZone and ParseForAjax, which merge into
 * dictionaries keyed by id or URL hash. It then stores the lists in fields and calls the
 * AggregateOther* methods, which cap each list and fold the overflow into one catch-all record.
 * Write later emits those lists together with the timing, browser and insight fields, and each
 * field appears only when Version is high enough for it.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
    {
        internal Dictionary<string, List<Dictionary<string, JsonObject>>> ParseTrie(JsonObject json)
        {
            // The trie reads the whole JSON object first; GetDictionaryFromTrie then flattens it
            // into a key-to-entries map, where the key is used as the URL by
            // AggregateGlimpseRequests.
            ReverseJsonTrie jsonTrie = new();
            jsonTrie.Read(json);
            return jsonTrie.GetDictionaryFromTrie();
        }
        /// <summary>
        /// With no site, every option keeps its default: no explicit zones are matched, but self
        /// and third-party zones and the self product are still built. Every entry under every URL
        /// key is classified once by each parser, so a single entry can add to several aggregates.
        /// </summary>
        internal void AggregateGlimpseRequests(Dictionary<string, List<Dictionary<string, JsonObject>>> glimpseData, FeederGlimpseSite site = null, Action<Exception> logExceptionHandler = null)
        {
            // A null singleton turns provider lookup off before the site is consulted, so
            // providerAggregate stays null and ParseForProvider is never called.
            FeederGlimpseProviderProductJob providers = FeederGlimpseProviderProductJob.Instance;
            GlimpseWebZoneRecord selfZone = null;
            GlimpseWebZoneRecord thirdPartyZone = null;
            GlimpseWebProductRecord selfProduct = null; List<FeederContentZone> sites;

            bool doProviderLookup = providers != null;
            bool doExplicitZones = true;
            bool doRelativeZones = true;
            bool doRelativeProducts = true;
            // Zone id 0 collects entries that matched none of the explicit content zones, plus any
            // zones trimmed by AggregateOtherZones.
            GlimpseWebZoneRecord otherZone = new GlimpseWebZoneRecord(0);
            GlimpseWebProductRecord providerOtherProduct = new GlimpseWebProductRecord(); // No ID
            Dictionary<int, GlimpseWebProductRecord> providerAggregate = null;
            Dictionary<int, GlimpseWebZoneRecord> zoneAggregate = new Dictionary<int, GlimpseWebZoneRecord>();
            Dictionary<ulong, GlimpseAjaxRecord> ajaxAggregate = new Dictionary<ulong, GlimpseAjaxRecord>();
            if (site != null)
            {
                if (doProviderLookup && site.Package != null)
                {
                    // A site package can turn provider lookup off, but can never turn it on when
                    // the provider job is missing.
                    doProviderLookup = site.Package.HasProviderStorage;
                }
                doExplicitZones = site.DoExplicitZones;
                doRelativeZones = site.DoRelativeZones;
                // doRelativeProducts is set to true on both paths, so the self product record is
                // built and appended on every call.
                doRelativeProducts = true;
            }
            providerAggregate = doProviderLookup ? new Dictionary<int, GlimpseWebProductRecord>() : null;
            // sites is null when explicit zones are off or there is no site, and ParseForZone then
            // skips explicit matching entirely.
            sites = doExplicitZones ? site?.ListContentZones : null;
            if (doRelativeZones)
            {
                // The ids -2 and -3 mark the self and third-party zones; ParseForZone builds each
                // per-entry record with the same ids before merging it.
                selfZone = new GlimpseWebZoneRecord(-2);
                thirdPartyZone = new GlimpseWebZoneRecord(-3);
            }
            if (doRelativeProducts)
            {
                selfProduct = new GlimpseWebProductRecord(-2);
            }

            foreach (KeyValuePair<string, List<Dictionary<string, JsonObject>>> e in glimpseData)
            {
                string url = e.Key;
                foreach (IDictionary<string, JsonObject> name in e.Value)
                {
                    if (doProviderLookup)
                    {
                        ParseForProvider(url, name, providers, providerAggregate, providerOtherProduct, site, selfProduct, doRelativeProducts);
                    }

                    ParseForZone(url, name, sites, zoneAggregate, site, selfZone, thirdPartyZone, doRelativeZones, otherZone, logExceptionHandler);

                    ParseForAjax(url, name, ajaxAggregate, site);
                }
            }

            // The doProviderLookup test short-circuits before providerAggregate, which is null
            // when lookup is off. An empty aggregate becomes null rather than an empty list.
            _listGlimpseProducts = (doProviderLookup && 0 < providerAggregate.Count) ? providerAggregate.Values.ToList() : null;
            _listGlimpseZones = (0 < zoneAggregate.Count) ? zoneAggregate.Values.ToList() : new List<GlimpseWebZoneRecord>();
            _listAjaxRecords = (0 < ajaxAggregate.Count) ? ajaxAggregate.Values.ToList() : new List<GlimpseAjaxRecord>();

            // Trimming runs before the self and third-party records are appended below, so those
            // records are never folded into the "other" buckets.
            AggregateOtherProducts(providerOtherProduct, doRelativeProducts);
            AggregateOtherZones(doRelativeZones, otherZone);
            AggregateOtherAjax();

            if (doRelativeZones)
            {
                _listGlimpseZones.Add(selfZone);
                _listGlimpseZones.Add(thirdPartyZone);
            }
            if (doRelativeProducts)
            {
                // Provider products can be null here when lookup was off or nothing matched and
                // AggregateOtherProducts added no "other" record, so the list is created on
                // demand.
                _listGlimpseProducts ??= new List<GlimpseWebProductRecord>();
                _listGlimpseProducts.Add(selfProduct);
            }

            // With relative zones on, the self and third-party zones were just added, so the list
            // becomes null only when relative zones are off and no zone or "other" record exists.
            if (_listGlimpseZones.Count == 0)
            {
                _listGlimpseZones = null;
            }
        }
        /// <summary>
        /// providerAggregate must not be null; only AggregateGlimpseRequests calls this, and only
        /// when lookup is on. Each provider product that LookupHosts matches for the URL gets its
        /// own record, merged by provider Id. An entry whose URL matches the site host is added to
        /// selfProduct even if providers also matched it.
        /// </summary>
        internal void ParseForProvider(string url, IDictionary<string, JsonObject> jsonDictionary, FeederGlimpseProviderProductJob providers, Dictionary<int, GlimpseWebProductRecord> providerAggregate, GlimpseWebProductRecord otherProduct, FeederGlimpseSite site, GlimpseWebProductRecord selfProduct, bool relativeProducts)
        {

            ICollection<FeederGlimpseProviderProduct> FeederGlimpseProviderProductListICollection = providers.LookupHosts(url);
            GlimpseWebProductRecord product;
            GlimpseWebProductRecord aggregateProduct;
            int id;
            int productsFound = 0;

            if (FeederGlimpseProviderProductListICollection != null)
            {
                foreach (FeederGlimpseProviderProduct prod in FeederGlimpseProviderProductListICollection)
                {
                    productsFound++;

                    product = new GlimpseWebProductRecord(jsonDictionary, prod);

                    id = prod.Id;
                    // The first record for a provider Id becomes the aggregate itself; later
                    // records for that Id are merged into it.
                    if (providerAggregate.TryGetValue(id, out aggregateProduct))
                    {
                        aggregateProduct.Aggregate(product);
                    }
                    else
                    {
                        providerAggregate[id] = product;
                    }
                }
            }

            // The return skips the unmatched-domain step. A self-hosted URL with no provider match
            // therefore goes only into selfProduct and never into otherProduct.
            if (relativeProducts && site != null && site.IsHostMatch(url))
            {
                product = new GlimpseWebProductRecord(jsonDictionary);
                selfProduct.Aggregate(product);
                return;
            }
            // Only URLs that are neither matched by a provider nor self-hosted reach this point.
            // They are pooled into the id-less product and their domain is passed to the
            // unmapped-domains job when that job exists.
            if (productsFound == 0)
            {
                product = new GlimpseWebProductRecord(jsonDictionary);
                otherProduct.Aggregate(product);
                GlimpseUnmappedDomainsJob.Instance?.AddDomain(url);
            }
        }
        /// <summary>
        /// Explicit matching runs only when zoneList has entries. Every content zone whose rules
        /// accept the URL receives the entry, so one entry can count in several zones, and an entry
        /// with no match goes to otherZone. Relative classification then puts each entry into
        /// exactly one of selfZone or thirdPartyZone, but only when a site is given and relative
        /// zones are on.
        /// </summary>
        internal void ParseForZone(string url, IDictionary<string, JsonObject> entry, List<FeederContentZone> zoneList, Dictionary<int, GlimpseWebZoneRecord> zoneAggregate, FeederGlimpseSite site, GlimpseWebZoneRecord selfZone, GlimpseWebZoneRecord thirdPartyZone, bool relativeZones, GlimpseWebZoneRecord otherZone, Action<Exception> logExceptionHandler)
        {
            GlimpseWebZoneRecord entryZone;
            GlimpseWebZoneRecord aggregateZone;
            Uri uri;
            string urlFormatted;
            bool found = false;
            FeederContentZone z;
            int id;

            bool parseZones = site != null && relativeZones;

            if (zoneList != null && 0 < zoneList.Count)
            {
                int count = zoneList.Count;
                urlFormatted = $"http{(IsSsl ? "s" : string.Empty)}://{url}";
                try
                {
                    uri = new Uri(urlFormatted);
                }
                catch (UriFormatException ex)
                {
                    // The rethrown exception adds the raw URL to the message and keeps the
                    // original as its inner exception. When a handler is given, the error is
                    // logged and the method returns, so this entry also skips the relative
                    // self/third-party step.
                    var innerEx = new UriFormatException(ex.Message + " (url='" + url + "')", ex);
                    if (logExceptionHandler != null)
                    {
                        logExceptionHandler(innerEx);
                        return;
                    }
                    throw innerEx;
                }

                for (int index = 0; index < count; index++)
                {
                    z = zoneList[index];
                    // Only the URI is passed to FollowsRules; all other rule inputs are null.
                    if (z.FollowsRules(uri, null, null, null, null))
                    {
                        found = true;
                        id = z.Id;
                        entryZone = new GlimpseWebZoneRecord(entry, id);
                        if (zoneAggregate.TryGetValue(id, out aggregateZone))
                        {
                            aggregateZone.Aggregate(entryZone);
                        }
                        else
                        {
                            zoneAggregate[id] = entryZone;
                        }
                    }
                }
                if (!found)
                {
                    // The per-entry record uses id 0, the same id as otherZone.
                    entryZone = new GlimpseWebZoneRecord(entry, 0);
                    otherZone.Aggregate(entryZone);
                }
            }

            if (parseZones)
            {
                // The return keeps a self-hosted entry out of thirdPartyZone.
                if (site.IsHostMatch(url))
                {
                    entryZone = new GlimpseWebZoneRecord(entry, -2);
                    selfZone.Aggregate(entryZone);
                    return;
                }
                entryZone = new GlimpseWebZoneRecord(entry, -3);
                thirdPartyZone.Aggregate(entryZone);
            }
        }
        /// <summary>
        /// Entries without the ParameterAjaxRecords key contribute nothing. Each element of that
        /// array that GlimpseAjaxRecord.TryCreate accepts is merged by its DJB2 URL hash, so
        /// repeated calls to the same AJAX URL become one record; elements it rejects are dropped.
        /// </summary>
        internal void ParseForAjax(string url, IDictionary<string, JsonObject> entry, Dictionary<ulong, GlimpseAjaxRecord> ajaxAggregate, FeederGlimpseSite site)
        {
            JsonObject ajaxElement;
            if (entry.TryGetValue(ParameterAjaxRecords, out ajaxElement))
            {
                IList<JsonObject> ajaxArrayElements = ajaxElement.ArrayObject;
                GlimpseAjaxRecord ajaxRecord;
                GlimpseAjaxRecord ajaxAggregateRecord;
                JsonObject ajaxArrayElement;
                int arrayCount = ajaxArrayElements.Count();
                for (int index = 0; index < arrayCount; index++)
                {
                    ajaxArrayElement = ajaxArrayElements[index];
                    if (GlimpseAjaxRecord.TryCreate(ajaxArrayElement.DictionaryObject, url, site, out ajaxRecord))
                    {
                        if (ajaxAggregate.TryGetValue(ajaxRecord.UrlHashDJB2, out ajaxAggregateRecord))
                        {
                            ajaxAggregateRecord.Aggregate(ajaxRecord);
                        }
                        else
                        {
                            ajaxAggregate.Add(ajaxRecord.UrlHashDJB2, ajaxRecord);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Run once after _listGlimpseProducts has been set from the provider aggregate. When the
        /// list is longer than the limit, the extra records are merged into otherProduct. A
        /// non-empty otherProduct is then appended, even when no trimming happened.
        /// </summary>
        internal void AggregateOtherProducts(GlimpseWebProductRecord otherProduct, bool relativeProducts)
        {
            int count = (_listGlimpseProducts != null) ? _listGlimpseProducts.Count() : 0;
            // The limit is 63 when a self product will be appended afterwards, and 64 otherwise.
            int countMax = 64 - (relativeProducts ? 1 : 0);
            if (count > countMax)
            {
                // Sorting in reverse CompareTo order puts the records that compare lowest at the
                // end, and those are the ones folded away. For example, with 70 products and a
                // limit of 63, indices 69 down to 63 (seven records) go into otherProduct and 63
                // remain.
                _listGlimpseProducts.Sort((a, b) => b.CompareTo(a));
                // Walking from the end lets RemoveAt drop each tail element without shifting the
                // indices still to be visited.
                for (int index = count - 1; index >= countMax; index--)
                {
                    otherProduct.Aggregate(_listGlimpseProducts[index]);
                    _listGlimpseProducts.RemoveAt(index);
                }
            }
            if (!otherProduct.IsEmpty)
            {
                _listGlimpseProducts ??= new List<GlimpseWebProductRecord>();
                _listGlimpseProducts.Add(otherProduct);
            }
        }
        internal void AggregateOtherZones(bool relativeZones, GlimpseWebZoneRecord otherZone)
        {
            // The limit is 62 when the self and third-party zones will be appended later, and 64
            // otherwise. The "other" zone added below comes on top of that limit.
            int countMax = 64 - (relativeZones ? 2 : 0);
            int count = (_listGlimpseZones != null) ? _listGlimpseZones.Count() : 0;
            if (count > countMax)
            {
                _listGlimpseZones.Sort((a, b) => b.CompareTo(a));
                for (int index = count - 1; index >= countMax; index--)
                {
                    // otherZone may already hold unmatched entries from ParseForZone; trimmed
                    // zones are added to those.
                    otherZone.Aggregate(_listGlimpseZones[index]);
                    _listGlimpseZones.RemoveAt(index);
                }
            }

            if (!otherZone.IsEmpty)
            {
                _listGlimpseZones ??= new List<GlimpseWebZoneRecord>();
                _listGlimpseZones.Add(otherZone);
            }
        }
        /// <summary>
        /// Keeps at most 10 AJAX records and merges the rest into a new record whose URL hash is 0.
        /// For example, with 15 records, the 5 at the end of the reverse CompareTo sort are merged
        /// into it and the list then holds 11.
        /// </summary>
        internal void AggregateOtherAjax()
        {
            GlimpseAjaxRecord ajaxRecord = new GlimpseAjaxRecord();
            ajaxRecord.UrlHashDJB2 = 0;
            int countMax = 10;
            int count = (_listAjaxRecords != null) ? _listAjaxRecords.Count() : 0;

            if (count > countMax)
            {
                _listAjaxRecords.Sort((a, b) => b.CompareTo(a));
                for (int index = count - 1; index >= countMax; index--)
                {
                    ajaxRecord.Aggregate(_listAjaxRecords[index]);
                    _listAjaxRecords.RemoveAt(index);
                }
            }
            if (!ajaxRecord.IsEmpty)
            {
                _listAjaxRecords ??= new List<GlimpseAjaxRecord>();
                _listAjaxRecords.Add(ajaxRecord);
            }
        }

        /// <summary>
        /// Returns a byte position, 20 at the base. One is added for versions above 3, matching the
        /// post-type byte that Write emits for those versions. Eight more are added when
        /// TimestampUtc is set. For example, version 5 with a timestamp gives 20 + 1 + 8 = 29;
        /// version 3 with DateTime.MinValue gives 20.
        /// </summary>
        internal int GetFlagOffset()
        {
            const int flagOffsetByteOrder = 20;

            int flagOffset = flagOffsetByteOrder;

            byte version = Version;
            if (3 < version)
            {
                flagOffset++;
            }
            if (!(TimestampUtc.Equals(DateTime.MinValue)))
            {
                flagOffset += 8;
            }
            return flagOffset;
        }

        public object Clone()
        {
            return new GlimpseWebDetailsRecord(_detailsRecord, this, false, true);
        }

        /// <summary>
        /// Orders records by UserId, then SessionId, then TimestampUtc, and finally by page view id
        /// and view count through CompareToPageViewCount; other must not be null.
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
                    {
                        result = CompareToPageViewCount(other);
                    }
                }
            }
            return result;
        } // CompareTo (IComparable<GlimpseWebDetailsRecord>)

        public int CompareToPageViewCount(GlimpseWebDetailsRecord other)
        {
            int result = _pageViewId.CompareTo(other._pageViewId);
            if (result == 0)
            {
                result = _viewCount.CompareTo(other._viewCount);
            }
            return result;
        } // CompareToPageViewCount

        /// <summary>
        /// Always writes the version header from the base class before the fields.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            Write(writer, true);
        }
        /// <summary>
        /// PrepareDetailsRecord must run first because many fields below are read from
        /// _detailsRecord. Fields are written in a fixed order gated by Version, so any change here
        /// needs the matching change in Read. For example, a new field must go behind a new version
        /// test and come after the ones that exist today.
        /// </summary>
        public void Write(BinaryWriter writer, bool includeVersion)
        {
            PrepareDetailsRecord();

            if (includeVersion) base.Write(writer);
            byte version = Version;
            // The post-type byte is what GetFlagOffset counts for versions above 3.
            if (3 < version)
            {
                writer.Write((byte)_postType);
            }

            BinaryFileUtility.WriteDateTimeDynamic(writer, _detailsRecord.TimestampUtc);
            writer.Write(_detailsRecord.UserId);
            writer.Write(_detailsRecord.SessionId);
            writer.Write(_pageViewId);
            writer.Write(_detailsRecord.SampleRate);

            // The flag width depends on the version: versions 28 and above write the full
            // _bitFlags value, versions 5 to 27 narrow it to a ushort, and older versions narrow
            // it to a byte, so flags beyond that width are lost. For example, version 10 writes
            // only the low 16 bits.
            if (27 < version)
            {
                writer.Write(_bitFlags);
            }
            else if (4 < version)
            {
                writer.Write((ushort)_bitFlags);
            }
            else
            {
                writer.Write((byte)_bitFlags);
            }

            BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _fullConnectTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);

            writer.Write(_waitTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _loadTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _redirectTimeMSec);

            BinaryFileUtility.WriteNullable(writer, _domInteractiveTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _domLoadedTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _docCompleteTimeMSec);

            writer.Write(_responseTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _contentLoadTimeMSec);

            BinaryFileUtility.WriteNullable(writer, _documentFileSize);

            BinaryFileUtility.WriteNullable(writer, _exitToEntryMSec);
            BinaryFileUtility.WriteNullable(writer, _entryToLoadMSec);

            writer.Write(_redirectCount);
            writer.Write(_javaScriptErrorCount);
            writer.Write(_browserTypeId);
            writer.Write(_browserMajorVersion);
            writer.Write(_osTypeId);
            writer.Write(_osMajorVersion);
            writer.Write(_mobileDeviceTypeId);
            BinaryFileUtility.WriteNullable(writer, _mobileDeviceMajorVersion);
            writer.Write(_mobileBrandTypeId);
            writer.Write(_pageGroupIndex);
            writer.Write(_variationIndex);
            writer.Write(_screenHeight);
            writer.Write(_screenWidth);

            writer.Write(_salesItems);

            BinaryFileUtility.WriteNullable(writer, _salesRevenue);

            // Version 1 stores only the MD5 page URL hash. From version 2 on, the DJB2 page hash,
            // user agent and IP address are written instead, and the URL text itself follows only
            // from version 3 and only when storing is on and the hash is positive.
            if (1 < version)
            {
                writer.Write(_pageUrlHashDJB2);
                if (StorePageUrl && (0 < _pageUrlHashDJB2) && (2 < version))
                {
                    BinaryFileUtility.WriteVarString2(writer, _pageUrl);
                }

                // Before version 14 the user agent is keyed by an SDBM hash and its text requires
                // version 3 or above. From version 14 on a DJB2 hash is used and the text depends
                // only on StoreUserAgent and a positive hash.
                if (version < 14)
                {
                    writer.Write(_userAgentHashSDBM);
                    if (StoreUserAgent && (0 < _userAgentHashSDBM) && (2 < version))
                    {
                        BinaryFileUtility.WriteVarString1(writer, _userAgent);
                    }
                }
                else
                {
                    writer.Write(_userAgentHashDJB2);
                    if (StoreUserAgent && (0 < _userAgentHashDJB2))
                    {
                        BinaryFileUtility.WriteVarString1(writer, _userAgent);
                    }
                }

                // The IP address is written with the null-safe chain, so a missing address is
                // written as a null byte array.
                BinaryFileUtility.WriteVarBinary1(writer, _detailsRecord?.UserIPAddress?.GetAddressBytes(), null);
            }
            else
            {
                BinaryFileUtility.WriteVarBinary1(writer, _pageUrlHashMD5, null);
            }

            BinaryFileUtility.WriteObject(writer, _detailsRecord.GeographyIpRangeData);

            // The count is a single byte taken from CountInsightIndicators, and the loop writes
            // every dictionary pair. The reader relies on both agreeing. Values are doubles from
            // version 29 on and are narrowed to float before that.
            byte count = CountInsightIndicators;
            writer.Write(count);
            if (0 < count)
            {
                foreach (KeyValuePair<int, double> indicator in _dictionaryInsightIndicators)
                {
                    writer.Write(indicator.Key);

                    if (28 < version)
                    {
                        writer.Write(indicator.Value);
                    }
                    else
                    {
                        writer.Write((float)indicator.Value);
                    }
                }
            }

            count = CountInsightTracepoints;
            writer.Write(count);
            if (0 < count)
            {
                foreach (KeyValuePair<int, string> tracepoint in _dictionaryInsightTracepoints)
                {
                    writer.Write(tracepoint.Key);
                    BinaryFileUtility.WriteVarString1(writer, tracepoint.Value);
                }
            }

            // From version 21 on, each collection is first written into a pooled in-memory writer
            // so it can be prefixed with its byte length. For older versions the collections go
            // straight to the main writer with no prefix.
            MemoryStream memoryStream = null;
            BinaryWriter subWriter;
            if (20 < version)
            {
                subWriter = _memoryStreamWriterPool.Borrow();
                memoryStream = subWriter.BaseStream as MemoryStream;
            }
            else
            {
                subWriter = writer;
            }

            // Each collection appears from the version that introduced it, from JavaScript errors
            // at version 6 through AJAX records at version 9. Their order must match the order in
            // Read.
            if (5 < version) WriteCollection(_listJavaScriptErrors, subWriter, writer, memoryStream);
            if (6 < version) WriteCollection(_listGlimpseProducts, subWriter, writer, memoryStream);
            if (7 < version) WriteCollection(_listGlimpseZones, subWriter, writer, memoryStream);
            if (8 < version) WriteCollection(_listAjaxRecords, subWriter, writer, memoryStream);

            if (9 < version)
            {
                BinaryFileUtility.WriteNullable(writer, _visuallyCompleteTimeMSec);
                if (10 < version)
                {
                    // The summary is cleared on the live waterfall object, not on a copy, so it is
                    // left out of the output and stays null on this instance after Write.
                    if (_waterfall != null)
                    {
                        _waterfall.Summary = null;
                    }

                    BinaryFileUtility.WriteObject(writer, _waterfall);
                    if (11 < version)
                    {
                        BinaryFileUtility.WriteNullable(writer, _engagementTimeMSec);
                        BinaryFileUtility.WriteNullable(writer, _firstEngagementTimeMSec);
                        BinaryFileUtility.WriteNullable(writer, _timeOnPageMSec);
                        if (12 < version)
                        {
                            writer.Write(_viewCount);
                            if (14 < version)
                            {
                                BinaryFileUtility.WriteNullable(writer, _aboveTheFoldMark);
                                BinaryFileUtility.WriteNullable(writer, _firstContentfulPaint);
                                BinaryFileUtility.WriteNullable(writer, _firstPaint);
                                BinaryFileUtility.WriteNullable(writer, _fullyLoadedMark);
                                BinaryFileUtility.WriteNullable(writer, _fullyVisibleMark);
                                BinaryFileUtility.WriteNullable(writer, _timeToUserActionMark);

                                if (16 < version)
                                {
                                    BinaryFileUtility.WriteNullable(writer, (_error.HasValue) ? (byte?)_error.Value : null);
                                    if (17 < version)
                                    {
                                        BinaryFileUtility.WriteNullable(writer, _statusCode);
                                        if (18 < version)
                                        {
                                            BinaryFileUtility.WriteNullable(writer, _firstInputDelay);

                                            if (19 < version)
                                            {
                                                BinaryFileUtility.WriteNullable(writer, _timeToInteractive);

                                                if (20 < version)
                                                {
                                                    BinaryFileUtility.WriteNullable(writer, _totalAjaxMSec);

                                                    if (21 < version)
                                                    {
                                                        byte additionalKeyCount = CountAdditionalKeys;
                                                        writer.Write(additionalKeyCount);

                                                        for (int index = 0; index < additionalKeyCount; index++)
                                                        {
                                                            var additionalKey = ListAdditionalKeys[index];
                                                            writer.Write(additionalKey.EpochMS);
                                                            writer.Write(additionalKey.HashCode);
                                                            writer.Write(additionalKey.Value);
                                                        }

                                                        if (22 < version)
                                                        {
                                                            BinaryFileUtility.WriteNullable(writer, CumulativeLayoutShift);
                                                            BinaryFileUtility.WriteNullable(writer, LargestContentfulPaintTimeMSec);
                                                            BinaryFileUtility.WriteNullable(writer, LongTaskTimeMSec);
                                                            BinaryFileUtility.WriteNullable(writer, TotalBlockingTimeMSec);

                                                            if (23 < version)
                                                            {
                                                                writer.Write(JavascriptProviderMajorVersion);
                                                                writer.Write(JavascriptProviderMinorVersion);
                                                                writer.Write(JavascriptProviderRevisionVersion);

                                                                if (24 < version)
                                                                {
                                                                    BinaryFileUtility.WriteNullable(writer, InteractionToNextPaint);
                                                                    // Versions 26 and 27 write the click flags and
                                                                    // request count, and version 27 also adds the INP
                                                                    // debug text. From version 28 the click flags are
                                                                    // gone and only the request count and INP text are
                                                                    // written, with the network score added from version
                                                                    // 30.
                                                                    if (25 < version && version < 28)
                                                                    {
                                                                        BinaryFileUtility.WriteNullable(writer, HasDeadClick ? (byte?)1 : (byte?)0);
                                                                        BinaryFileUtility.WriteNullable(writer, HasErrorClick ? (byte?)1 : (byte?)0);
                                                                        BinaryFileUtility.WriteNullable(writer, NumberOfRequests);
                                                                        BinaryFileUtility.WriteNullable(writer, HasRageClick ? (byte?)1 : (byte?)0);
                                                                        BinaryFileUtility.WriteNullable(writer, (bool?)HasThrashedCursor);
                                                                        if (version > 26)
                                                                        {
                                                                            BinaryFileUtility.WriteVarString1(writer, this.InpDebugInfo);
                                                                        }
                                                                    }
                                                                    if (version > 27)
                                                                    {
                                                                        BinaryFileUtility.WriteNullable(writer, NumberOfRequests);
                                                                        BinaryFileUtility.WriteVarString1(writer, this.InpDebugInfo);

                                                                        if (version > 29)
                                                                        {
                                                                            BinaryFileUtility.WriteNullable(writer, UserNetworkScore);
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

                // memoryStream is non-null only for versions above 20, which always falls inside
                // this version-above-9 block, so the borrowed writer goes back to the pool here.
                if (memoryStream != null)
                {
                    _memoryStreamWriterPool.Return(ref subWriter);
                }
            }

            // The end-of-record marker closes every version's layout, including those that skip
            // all optional blocks.
            BinaryFileUtility.WriteEndOfRecord(writer);
        } // Write
        /// <summary>
        /// The list is always written to memoryStreamWriter. For versions above 20 that writer is
        /// the pooled in-memory one: its byte count is written as an int to the main writer, the
        /// buffered bytes are copied after it, and the stream is truncated so the next collection
        /// starts at position 0. For example, a collection taking 120 bytes is written as the int
        /// 120 followed by those 120 bytes.
        /// </summary>
        private void WriteCollection<T>(List<T> list, BinaryWriter memoryStreamWriter, BinaryWriter writer, MemoryStream memoryStream) where T : IBinaryWriter
        {
            BinaryFileUtility.WriteCollection1<T>(memoryStreamWriter, list);
            if (20 < Version)
            {
                writer.Write((int)memoryStream.Position);
                memoryStream.WriteTo(writer.BaseStream);
                memoryStream.SetLength(0);
            }
        }

        public override void Read(BinaryReader reader)
        {
            // Mirrors Write(writer), expecting the version header and reading every section.
            Read(reader, true, ReadSkipFlags.ReadAll);
        } // Read
    } // GlimpseWebDetailsRecord
} // MivoRia.Hawk.Common.BackEndDataObjects.RealUser
