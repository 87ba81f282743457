/*
 * Turns a parsed beacon JSON object into per-product, per-zone and per-Ajax aggregates on this
 * record, and can also fill a waterfall record and pick the slowest interaction from debug info.
 * ReadTrie resolves the site, flattens the provider section through ParseTrie into a map from URL
 * to entry dictionaries, and hands it to AggregateGlimpseRequests. That method sends every entry
 * through ParseForProvider, ParseForZone and ParseForAjax, which fill dictionaries keyed by
 * product id, zone id and URL hash, then stores them in the _listGlimpseProducts,
 * _listGlimpseZones and _listAjaxRecords fields. ReadDebugInfo only attaches its list to
 * _waterfall if ReadTrie already created it, so it must run afterwards for that link to happen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Libraries.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
    {
        /// <summary>
        /// Matching is an exact, case-sensitive comparison of the whole string, so "TCP.reset" or
        /// "tcp.reset " matches no case and the method returns the enum value cast from 255.
        /// </summary>
        public static AvailableRealUserWebNetworkError GetErrorFromString(string errorType)
        {
            // A missing error string means the request succeeded, so it maps to Ok rather than to
            // the unmatched value.
            if (string.IsNullOrEmpty(errorType))
                return AvailableRealUserWebNetworkError.Ok;

            // This value stays in place only when no case below matches, which lets callers tell
            // an unrecognised string apart from any named error.
            AvailableRealUserWebNetworkError type = (AvailableRealUserWebNetworkError)255;

            switch (errorType)
            {
                case "dns.name_not_resolved":
                    type = AvailableRealUserWebNetworkError.DnsNameNotResolved;
                    break;

                case "dns.failed":
                    type = AvailableRealUserWebNetworkError.DnsFailed;
                    break;

                case "tcp.timed_out":
                    type = AvailableRealUserWebNetworkError.TcpTimedOut;
                    break;

                case "tcp.closed":
                    type = AvailableRealUserWebNetworkError.TcpClosed;
                    break;

                case "tcp.reset":
                    type = AvailableRealUserWebNetworkError.TcpReset;
                    break;

                case "tcp.refused":
                    type = AvailableRealUserWebNetworkError.TcpRefused;
                    break;

                case "tcp.aborted":
                    type = AvailableRealUserWebNetworkError.TcpAborted;
                    break;

                case "tcp.address_invalid":
                    type = AvailableRealUserWebNetworkError.TcpAddressInvalid;
                    break;

                case "tcp.address_unreachable":
                    type = AvailableRealUserWebNetworkError.TcpAddressUnreachable;
                    break;

                case "tcp.failed":
                    type = AvailableRealUserWebNetworkError.TcpFailed;
                    break;

                case "dns.unreachable":
                    type = AvailableRealUserWebNetworkError.DnsUnreachable;
                    break;

                case "tls.version_or_cipher_mismatch":
                    type = AvailableRealUserWebNetworkError.TlsVersionOrCipherMismatch;
                    break;

                case "tls.bad_client_auth_cert":
                    type = AvailableRealUserWebNetworkError.TlsBadClientAuthCert;
                    break;

                case "tls.cert.name_invalid":
                    type = AvailableRealUserWebNetworkError.TlsCertNameInvalid;
                    break;

                case "tls.cert.date_invalid":
                    type = AvailableRealUserWebNetworkError.TlsCertDateInvalid;
                    break;

                case "tls.cert.authority_invalid":
                    type = AvailableRealUserWebNetworkError.TlsCertAuthorityInvalid;
                    break;

                case "tls.cert.invalid":
                    type = AvailableRealUserWebNetworkError.TlsCertInvalid;
                    break;

                case "tls.cert.revoked":
                    type = AvailableRealUserWebNetworkError.TlsCertRevoked;
                    break;

                case "tls.cert.pinned_key_not_in_cert_chain":
                    type = AvailableRealUserWebNetworkError.TlsCertPinnedKeyNotInCertChain;
                    break;

                case "tls.protocol.error":
                    type = AvailableRealUserWebNetworkError.TlsProtocolError;
                    break;

                case "tls.failed":
                    type = AvailableRealUserWebNetworkError.TlsFailed;
                    break;

                case "tls.unrecognized_name_alert":
                    type = AvailableRealUserWebNetworkError.TlsUnrecognizedNameAlert;
                    break;

                case "dns.server":
                    type = AvailableRealUserWebNetworkError.DnsServer;
                    break;

                case "dns.protocol":
                    type = AvailableRealUserWebNetworkError.DnsProtocol;
                    break;

                case "http.protocol.error":
                    type = AvailableRealUserWebNetworkError.HttpProtocolError;
                    break;

                case "http.failed":
                    type = AvailableRealUserWebNetworkError.HttpFailed;
                    break;

                case "http.error":
                    type = AvailableRealUserWebNetworkError.HttpError;
                    break;

                case "dns.address_changed":
                    type = AvailableRealUserWebNetworkError.DnsAddressChanged;
                    break;

                case "dns.timed_out":
                    type = AvailableRealUserWebNetworkError.DnsTimedOut;
                    break;

                case "abandoned":
                    type = AvailableRealUserWebNetworkError.Abandoned;
                    break;

                case "http.response.invalid":
                    type = AvailableRealUserWebNetworkError.HttpResponseInvalid;
                    break;

                case "http.response.redirect_loop":
                    type = AvailableRealUserWebNetworkError.HttpResponseRedirectLoop;
                    break;

                // Because whole strings are compared, this longer key and "http.response.invalid"
                // map to separate values, and a suffix never falls back to its shorter prefix.
                case "http.response.invalid.empty":
                    type = AvailableRealUserWebNetworkError.HttpResponseInvalidEmpty;
                    break;

                case "h2.ping_failed":
                    type = AvailableRealUserWebNetworkError.Http2PingFailed;
                    break;

                case "h2.protocol.error":
                    type = AvailableRealUserWebNetworkError.Http2ProtocolError;
                    break;

                case "h3.protocol.error":
                    type = AvailableRealUserWebNetworkError.Http3ProtocolError;
                    break;

                case "http.response.invalid.content_length_mismatch":
                    type = AvailableRealUserWebNetworkError.HttpResponseInvalidContentLengthMismatch;
                    break;

                case "http.response.invalid.incomplete_chunked_encoding":
                    type = AvailableRealUserWebNetworkError.HttpResponseInvalidIncompleteChunkedEncoding;
                    break;

                case "http.response.invalid.invalid_chunked_encoding":
                    type = AvailableRealUserWebNetworkError.HttpResponseInvalidInvalidChunkedEncoding;
                    break;

                case "http.request.range_not_satisfiable":
                    type = AvailableRealUserWebNetworkError.HttpRequestRangeNotSatisfiable;
                    break;

                case "http.response.headers.truncated":
                    type = AvailableRealUserWebNetworkError.HttpResponseHeadersTruncated;
                    break;

                case "http.response.headers.multiple_content_disposition":
                    type = AvailableRealUserWebNetworkError.HttpResponseHeadersMultipleContentDisposition;
                    break;

                case "crash":
                    type = AvailableRealUserWebNetworkError.Crash;
                    break;

                // The literal "unknown" maps to a named member, unlike an unrecognised string,
                // which returns the 255 value.
                case "unknown":
                    type = AvailableRealUserWebNetworkError.Unknown;
                    break;

                case "http.response.headers.multiple_content_length":
                    type = AvailableRealUserWebNetworkError.HttpResponseHeadersMultipleContentLength;
                    break;
            }
            return type;
        }

        /// <summary>
        /// Works on a copy and returns the result, so the caller must assign it back. Example: with
        /// bitFlags 0b0011 and a flag whose value is 4, add=true gives 0b0111, and add=false on
        /// 0b0111 gives 0b0011. A flag value with several bits sets or clears all of them together.
        /// </summary>
        public static uint SetFlag(uint bitFlags, Flags flag, bool add)
        {
            if (add)
                bitFlags |= (uint) flag;
            else
                bitFlags &= ~(uint) flag;
            return bitFlags;
        }
        

        /// <summary>
        /// The JSON integer is accepted only if it matches a defined PostType value. When it does
        /// not, and data is given, the field is recorded as invalid under "post-type" and OnLoad is
        /// returned. With no data object the method throws instead.
        /// </summary>
        internal static PostType ValidatePostType(JsonObject json, IInvalidInput data)
        {
            // OnLoad is the value returned whenever the input is rejected but the caller still
            // gets a result.
            PostType postType = PostType.OnLoad;
            if (Enum.IsDefined(typeof(PostType), (int) json.IntegerObject))
                postType = (PostType) json.IntegerObject;
            else
            {
                if (data != null)
                    GlimpseDetailsRecord.AssignInvalidInput(data, "post-type");
                else
                    throw new ArgumentException("Invalid 'post-type'");
            }
            return postType;
        }

        /// <summary>
        /// Takes the value out of the variable: if x holds 5, the call returns 5 and leaves x null,
        /// so a second call returns null.
        /// </summary>
        private static int? MoveToContinuation(ref int? x)
        {
            int? t = x;
            x = null;
            return t;
        }

        /// <summary>
        /// Skips the outer key lookup in ReadTrie and feeds a raw trie straight into aggregation.
        /// The site may be null, which turns off provider-storage and zone checks.
        /// </summary>
        public void ParseTrieForTesting(JsonObject json, FeederGlimpseSite site)
        {
            AggregateGlimpseRequests(ParseTrie(json), site);
        }

        /// <summary>
        /// Replaces any existing waterfall with a new record each time it is called.
        /// </summary>
        public void ParseWaterfallForTesting(JsonObject json, FeederGlimpseSite site = null)
        {
            _waterfall = new GlimpseWebWaterfallRecord();
            _waterfall.ReadTrie(ParseTrie(json), site);
        }

        /// <summary>
        /// Builds fresh catch-all product and zone records and runs the three "other" aggregation
        /// steps on them. The order here is Ajax, products, zones.
        /// </summary>
        public void AggregateOtherForTesting(bool relativeZone, bool randomizeOther = false,
            bool relativeProduct = false)
        {
            // The dictionary is empty, so randomizing uses whatever defaults Randomize applies
            // when it is given no parameters.
            IDictionary<string, RandomizeParameter> parameters = new Dictionary<string, RandomizeParameter>();
            var otherProduct = new GlimpseWebProductRecord();
            var otherZone = new GlimpseWebZoneRecord();
            
            if (randomizeOther)
            {
                otherProduct.Randomize(parameters);
                otherZone.Randomize(parameters);
            }

            // The ids are zeroed after randomizing, so these records always carry id 0, the same
            // id AggregateGlimpseRequests gives its catch-all zone.
            otherProduct.ProductId = 0;
            otherProduct.ProductType = 0;
            otherProduct.ProviderId = 0;
            otherZone.ZoneId = 0;

            AggregateOtherAjax();
            AggregateOtherProducts(otherProduct, relativeProduct);
            AggregateOtherZones(relativeZone, otherZone);


        }

        /// <summary>
        /// Only the provider section is aggregated by default. The waterfall section is read only
        /// when readWaterfall is set, and in both cases the section is skipped if it is missing, is
        /// not a dictionary, or contains the internal-communication key.
        /// </summary>
        public void ReadTrie(JsonObject input, string userAgent, FeederGlimpseSite site = null, bool readWaterfall = false,
            Action<Exception> logExceptionHandler = null)
        {
            JsonObject jsonValue;
            IDictionary<string, JsonObject> jsonDictionary = input.DictionaryObject;

            Dictionary<string, List<Dictionary<string, JsonObject>>> collectionProductEntries;
            FeederGlimpseSite siteUsed = null;
            FeederGlimpseSiteJob jobSite = FeederGlimpseSiteJob.Instance;
            // An explicit site comes first. Otherwise the site job singleton is asked for this
            // record's SiteId. If neither is available, siteUsed stays null and the site-dependent
            // steps are turned off.
            if (site != null)
                siteUsed = site;
            else if (jobSite != null)
                siteUsed = jobSite[SiteId];

            // Data parsing - Will go to AggregateGlimpseRequests method
            if (jsonDictionary.TryGetValue(ParameterGlimpseProvider, out jsonValue) && jsonValue.IsDictionary &&
                !jsonValue.DictionaryObject.ContainsKey(ParameterGlimpseProviderInternalCommunication))
            {
                // AnObject is a JSON dictionary
                collectionProductEntries = ParseTrie(jsonValue);
                // Fills the product, zone and Ajax list fields from the flattened entries.
                AggregateGlimpseRequests(collectionProductEntries, siteUsed, logExceptionHandler);
            }

            // Runs whether or not the provider section was aggregated above.
            CalculateTotalAjaxMSec();

           
            if (readWaterfall)
            {
                if (jsonDictionary.TryGetValue(ParameterWaterfall, out jsonValue) && jsonValue.IsDictionary &&
                    !jsonValue.DictionaryObject.ContainsKey(ParameterWaterfallInternalCommunication))
                {
                    // AnObject is a JSON dictionary
                    collectionProductEntries = ParseTrie(jsonValue);
                    // A new waterfall record replaces any earlier one, and ReadDebugInfo attaches
                    // its list to this instance.
                    _waterfall = new GlimpseWebWaterfallRecord();
                    _waterfall.ReadTrie(collectionProductEntries, siteUsed);
                    // Strings are stored only on the waterfall path.
                    StoreStrings();
                }
                
            }
        }

        /// <summary>
        /// Does nothing if the debug-info key is absent, which leaves both _inpDebugInfo and the
        /// waterfall list unchanged. Each array element must be a dictionary for Read to consume.
        /// </summary>
        public void ReadDebugInfo(JsonObject input)
        {
            JsonObject jsonValue;
            IDictionary<string, JsonObject> jsonDictionary = input.DictionaryObject;
            if (jsonDictionary.TryGetValue(ParameterInpDebugInfo, out jsonValue))
            {
                var debugInfoList = new List<InpDebugInfo>();
                var jsonList = jsonValue.ArrayObject;
                for (int i = 0; i < jsonList.Count; i++)
                {
                    var inpDebugInfo = new InpDebugInfo();
                    inpDebugInfo.Read(jsonList[i].DictionaryObject);
                    debugInfoList.Add(inpDebugInfo);
                }

                // The selection runs before the list is shared with the waterfall, so the chosen
                // element path is set even when no waterfall exists.
                ParseDebugInfo(debugInfoList);

                if (_waterfall != null)
                {
                    _waterfall.InpDebugInfo = debugInfoList;
                }
            }
        }

        /// <summary>
        /// Keeps the first entry with the largest InteractionToNextPaint, because only a strictly
        /// greater value replaces the current one. For values 120, 300 and 300, the first 300 wins.
        /// </summary>
        private void ParseDebugInfo( List<InpDebugInfo> inpDebugInfo)
        {
            InpDebugInfo debugInfoWithMaxInp = null;

            foreach (var debugInfo in inpDebugInfo)
            {
                if (debugInfoWithMaxInp == null ||  debugInfo.InteractionToNextPaint > debugInfoWithMaxInp.InteractionToNextPaint)
                {
                    debugInfoWithMaxInp = debugInfo;
                }
            }

            // An empty list leaves the candidate null, so the null-conditional access stores null
            // instead of throwing.
            this._inpDebugInfo =debugInfoWithMaxInp?.PathToHtmlElement;
        }

        /// <summary>
        /// The reverse trie reads the JSON and flattens it into a map from URL to a list of entry
        /// dictionaries, so one URL can carry several entries.
        /// </summary>
        internal Dictionary<string, List<Dictionary<string, JsonObject>>> ParseTrie(JsonObject json)
        {
            var tree = new ReverseJsonTrie();
            tree.Read(json);
            return tree.GetDictionaryFromTrie();
        }
        /// <summary>
        /// Sentinel ids are used as follows: 0 for the catch-all zone, -2 for self zone and
        /// product, and -3 for third-party zone. Without a site, explicit zones get no list, and
        /// the self and third-party zone records are still created and added but receive nothing,
        /// because ParseForZone needs a site for that step.
        /// </summary>
        internal void AggregateGlimpseRequests(Dictionary<string, List<Dictionary<string, JsonObject>>> glimpseData,
            FeederGlimpseSite site = null, Action<Exception> logExceptionHandler = null)
        {   
            FeederGlimpseProviderProductJob providers = FeederGlimpseProviderProductJob.Instance;
            GlimpseWebZoneRecord selfZone = null;
            GlimpseWebZoneRecord thirdPartyZone = null;
            GlimpseWebProductRecord selfProduct = null;
            List<FeederContentZone> zones = null;

            // Provider aggregation needs the provider product job, and a site whose package exists
            // can narrow this further.
            bool sandy = providers != null;
            bool doExplicitZones = true;
            bool doRelativeZones = true;
            bool doRelativeProducts = true;

            
            GlimpseWebZoneRecord otherZone = new GlimpseWebZoneRecord(0);
            GlimpseWebProductRecord otherProduct = new GlimpseWebProductRecord();
            Dictionary<int, GlimpseWebProductRecord> productAggregate = null;
            Dictionary<int, GlimpseWebZoneRecord> zoneAggregate = new Dictionary<int, GlimpseWebZoneRecord>();
            Dictionary<UInt64, GlimpseAjaxRecord> ajaxAggregate = new Dictionary<ulong, GlimpseAjaxRecord>();

            if (site != null)
            {
                // A site with no package keeps the value decided by the job's presence.
                if (sandy && site.Package != null)
                    sandy = site.Package.HasProviderStorage;

                doExplicitZones = site.DoExplicitZones;

                doRelativeZones = site.DoRelativeZones;

                // Relative products are always on, whether or not a site is given.
                doRelativeProducts = true;

            }
            
            productAggregate = sandy ? new Dictionary<int, GlimpseWebProductRecord>() : null;
            // Explicit zone matching needs both the site option and a site to supply the zone
            // list.
            zones = doExplicitZones && site != null ? site.ListContentZones : null;
            if (doRelativeZones)
            {
                selfZone = new GlimpseWebZoneRecord(-2);
                thirdPartyZone = new GlimpseWebZoneRecord(-3);
            }
            if (doRelativeProducts)
            {
                selfProduct = new GlimpseWebProductRecord(-2);
            }

           

            // Every entry goes through all three parsers, so a single request can count toward a
            // product, one or more zones and the Ajax totals.
            foreach (var pair in glimpseData)
            {
                
                // url is the KEY in the JSON data dictionary
                string url = pair.Key;
                foreach (IDictionary<string, JsonObject> jsonDictionary in pair.Value)
                {
                    if (sandy)
                        ParseForProvider(url, jsonDictionary, providers, productAggregate, otherProduct, site, selfProduct, doRelativeProducts);

                    ParseForZone(url, jsonDictionary, zones, zoneAggregate, site, selfZone, thirdPartyZone, doRelativeZones, otherZone, logExceptionHandler);

                    ParseForAjax(url, jsonDictionary, ajaxAggregate, site);
                }
            }

            // An empty product result becomes null, while zones and Ajax fall back to empty lists
            // so the following Add calls and aggregation steps have a list to work on.
            _listGlimpseProducts = sandy && 0 < productAggregate.Count ?
                productAggregate.Values.ToList() : null;

            _listGlimpseZones = 0 < zoneAggregate.Count ?
                zoneAggregate.Values.ToList() : new List<GlimpseWebZoneRecord>();

            _listAjaxRecords = 0 < ajaxAggregate.Count ? ajaxAggregate.Values.ToList()
                : new List<GlimpseAjaxRecord>();

            // These run after the three lists are assigned and before the self and third-party
            // records are appended.
            AggregateOtherProducts(otherProduct, doRelativeProducts);
            AggregateOtherZones(doRelativeZones, otherZone);
            AggregateOtherAjax();

            //zones relative
            if (doRelativeZones)
            {
                // Both relative zones are appended even when no entry was aggregated into them.
                _listGlimpseZones.Add(selfZone);
                _listGlimpseZones.Add(thirdPartyZone);
            }
            //products relative
            if (doRelativeProducts)
            {
                // Because relative products are always on, the product list is never null once
                // this line has run.
                _listGlimpseProducts = _listGlimpseProducts ?? new List<GlimpseWebProductRecord>();
                _listGlimpseProducts.Add(selfProduct);
            }

            // With relative zones on, the list has at least two entries, so it becomes null only
            // when relative zones are off and no explicit zone matched.
            if (_listGlimpseZones.Count == 0)
                _listGlimpseZones = null;

        }

        /// <summary>
        /// Each product hosted at the URL gets its own record built from the entry, so one entry
        /// can count toward several products. The entry then goes to selfProduct if the URL belongs
        /// to the site, or to otherProduct if no product matched.
        /// </summary>
        internal void ParseForProvider(string url, IDictionary<string, JsonObject> jsonDictionary, 
            FeederGlimpseProviderProductJob providers, Dictionary<int, GlimpseWebProductRecord> providerAggregate,  
            GlimpseWebProductRecord otherProduct, FeederGlimpseSite site, GlimpseWebProductRecord selfProduct, bool relativeProducts)
        {     
            var host = providers.LookupHosts(url);
            // Counts matched products. Zero sends the entry to the catch-all product unless it
            // went to the self product.
            int matches = 0;
            if (host != null)
            {
                // Iterate over the list of products for that URL
                foreach (FeederGlimpseProviderProduct item in host)
                {
                    matches++;
                    GlimpseWebProductRecord product = new GlimpseWebProductRecord(jsonDictionary, item);
                    int key = item.Id;
                    GlimpseWebProductRecord productUsed;
                    // The first record for a product id is stored as it is, and later records are
                    // merged into it.
                    if (providerAggregate.TryGetValue(key, out productUsed))
                        productUsed.Aggregate(product);
                    else
                        providerAggregate[key] = product;
                }   
            }
            // A URL on the site's own host counts as self even when it also matched a provider
            // product, and it is then never treated as other.
            if (relativeProducts && site != null && site.IsHostMatch(url))
            {
                GlimpseWebProductRecord product = new GlimpseWebProductRecord(jsonDictionary);
                selfProduct.Aggregate(product);
            }
            else if (matches == 0)
            {
                GlimpseWebProductRecord product = new GlimpseWebProductRecord(jsonDictionary);
                otherProduct.Aggregate(product);

                // The job instance may be absent, in which case the unmapped URL is not reported.
                GlimpseUnmappedDomainsJob.Instance?.AddDomain(url);
            }
        }

        /// <summary>
        /// Explicit zone matching runs only when a non-empty zone list is given. An entry can match
        /// several zones and is aggregated into each one. The self or third-party step runs only
        /// with a site.
        /// </summary>
        internal void ParseForZone(String url, IDictionary<string, JsonObject> entry, 
            List<FeederContentZone> zoneList, Dictionary<int, GlimpseWebZoneRecord> zoneAggregate, 
            FeederGlimpseSite site, GlimpseWebZoneRecord selfZone, GlimpseWebZoneRecord thirdPartyZone, bool relativeZones,
            GlimpseWebZoneRecord otherZone, Action<Exception> logExceptionHandler)
        {
            bool zonematch = false;
            bool doRelativeZones = site != null && relativeZones;
            if (zoneList != null && 0 < zoneList.Count)
            {
                int max = zoneList.Count;
                
                string httpUrl = $"http{(IsSsl ? "s" : string.Empty)}://{url}";
                Uri entryUri;
                try
                {
                    entryUri = new Uri(httpUrl);
                }
                catch (UriFormatException e)
                {
                    // The message is extended with the raw URL so a logged failure shows which
                    // entry was bad.
                    UriFormatException uriFormatException = new UriFormatException(e.Message + " (url='" + url + "')", e);
                    if (logExceptionHandler != null)
                    {
                        logExceptionHandler(uriFormatException);
                        // When a handler is given, returning here also skips the self and
                        // third-party step for this entry.
                        return;
                    }
                    throw uriFormatException;
                }

                for (int i = 0; i < max; i++)
                {
                    FeederContentZone zone = zoneList[i];

                    // Only the URI is passed to the rule check, and its other inputs are null.
                    if (zone.FollowsRules(entryUri, null, null, null, null))
                    {
                        zonematch = true;
                        int key = zone.Id;
                        GlimpseWebZoneRecord nugget = new GlimpseWebZoneRecord(entry, key);
                        GlimpseWebZoneRecord zoneUsed;
                        if (zoneAggregate.TryGetValue(key, out zoneUsed))
                            zoneUsed.Aggregate(nugget);
                        else
                            zoneAggregate.Add(key, nugget);
                    }
                }
                // An entry counts as other only when explicit zones exist and none matched. With
                // no zone list, nothing goes to otherZone.
                if (!zonematch)
                {
                    GlimpseWebZoneRecord nugget = new GlimpseWebZoneRecord(entry, 0);
                    otherZone.Aggregate(nugget);
                }
            }
            if (doRelativeZones)
            {
                // A URL on the site's host goes to the -2 self zone, and any other URL goes to the
                // -3 third-party zone.
                if (site.IsHostMatch(url))
                {
                    GlimpseWebZoneRecord nugget = new GlimpseWebZoneRecord(entry, -2);
                    selfZone.Aggregate(nugget);
                }
                else
                {
                    GlimpseWebZoneRecord nugget = new GlimpseWebZoneRecord(entry, -3);
                    thirdPartyZone.Aggregate(nugget);
                }
            }
        }

        /// <summary>
        /// Entries without Ajax records are ignored, and items that TryCreate rejects are skipped.
        /// Records with the same UrlHashDJB2 are merged, and because the dictionary spans the whole
        /// aggregation call, calls from different page URLs with the same hash end up in one
        /// record.
        /// </summary>
        internal void ParseForAjax(string url, IDictionary<string, JsonObject> entry,
            Dictionary<ulong, GlimpseAjaxRecord> ajaxAggregate, FeederGlimpseSite site)
        {
            if (entry.TryGetValue(ParameterAjaxRecords, out JsonObject ajaxJsonValue))
            {
                IList<JsonObject> jsonList = ajaxJsonValue.ArrayObject;
                int max = jsonList.Count();
                for (int j = 0; j < max; j++)
                {
                    JsonObject ajaxJsonObject = jsonList[j];
                    GlimpseAjaxRecord record;
                    if (!GlimpseAjaxRecord.TryCreate(ajaxJsonObject.DictionaryObject, url, site, out record))
                        continue;
                    if (ajaxAggregate.TryGetValue(record.UrlHashDJB2, out GlimpseAjaxRecord recordUsed))
                        recordUsed.Aggregate(record);
                    else
                        ajaxAggregate.Add(record.UrlHashDJB2, record);
                }
            }
        }
    }
}
