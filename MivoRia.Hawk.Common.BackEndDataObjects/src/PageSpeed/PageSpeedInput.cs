/*
 * Collects page resources into an ordered list and keeps three lookup maps in step with it: URL to
 * waterfall index, waterfall index to list position, and host to resources. PopulateResources
 * clears everything, then walks a waterfall's items and turns each synthetic metric and its
 * redirect chain into linked resources, which it passes to AddResource. AddResource first asks
 * IsValidResource, then assigns indexes, updates the maps and adds size and type totals to
 * InputInfo. The URL and index getters read those maps, and Clear resets the list, the maps and
 * the totals together so they stay consistent.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Web;

using MivoRia.Common.Core.Log;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
    public class PageSpeedInput
    {
        /// <summary>
        /// Resources in the order they were accepted; a resource's PageSpeedResourceIndex is its
        /// position here, and position 0 is PrimaryResource.
        /// </summary>
        private List<PageSpeedResource> _resources = new List<PageSpeedResource>(64);
        /// <summary>
        /// Holds the waterfall index of the first resource added for each URL; later duplicates,
        /// when allowed, do not replace it, so URL lookups find the first one.
        /// </summary>
        private Dictionary<string, ushort> _waterFallUrlIndex = new Dictionary<string, ushort>();
        /// <summary>
        /// Maps a waterfall index to a position in _resources; the two differ when waterfall
        /// indexes are sparse or were set on the resource from outside.
        /// </summary>
        private Dictionary<ushort, ushort> _waterfallIndexToResourceIndex = new Dictionary<ushort, ushort>();
        /// <summary>
        /// Groups accepted resources by host in the order they were added; its entry count feeds
        /// InputInfo.CountHosts.
        /// </summary>
        private Dictionary<string, IList<PageSpeedResource>> _hostResourceMap = new Dictionary<string, IList<PageSpeedResource>>();

        private PageSpeedInputInformation _inputInfo;
        private PageSpeedResourceFilter _resourceFilter;

        /// <summary>
        /// Allow the same resource to get processed more than once.  Normally
        /// duplicates are removed as duplicate resources are not generally desired.
        /// </summary>
        public bool AllowDuplicateResources { get; set; }

        public PageSpeedInput()
            : this(null)
        {
        }

        public PageSpeedInput(PageSpeedResourceFilter resourceFilter)
        {
            // A null filter is replaced by one that accepts everything, so later filter calls
            // always have an object to use.
            _resourceFilter = resourceFilter ?? new AllowAllResourceFilter();
            _inputInfo = new PageSpeedInputInformation();
        }

        public int DocumentCompleteTimeMSec { get; set; }
        public Logger Log { get; set; }

        /// <summary>
        /// Hands out the live dictionary, not a copy, so changes made by callers alter the state
        /// that AddResource maintains.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006")]
        public IDictionary<string, IList<PageSpeedResource>> HostResourceMap { get { return _hostResourceMap; } }

        public PageSpeedInputInformation InputInfo { get { return _inputInfo; } }

        /// <summary>
        /// Looks up by position in the accepted list, not by waterfall index; any index out of
        /// range, including a negative one, gives null.
        /// </summary>
        public PageSpeedResource GetResource(int index)
        {
            PageSpeedResource res = null;
            if (0 <= index && index < _resources.Count)
            {
                res = _resources[index];
            }
            return res;
        }

        /// <summary>
        /// for use only w/ sparse transaction sets when index is explicitly defined
        /// </summary>
        public PageSpeedResource GetResourceByExternalWaterfallIndex(int index)
        {
            PageSpeedResource res = null;
            ushort resourceIndex;
            // Resolves a waterfall index through the waterfall-to-position map; an unknown index
            // gives null.
            if (_waterfallIndexToResourceIndex.TryGetValue((ushort)index, out resourceIndex))
            {
                res = _resources[resourceIndex];
            }
            return res;
        }

        [SuppressMessage("Microsoft.Design", "CA1054")]
        public PageSpeedResource GetResource(string url)
        {
            PageSpeedResource res = null;
            ushort? resourceIndex = GetResourceIndex(url);
            if (resourceIndex == null)
            {
                // A second try with the HTML-decoded URL, so that an encoded form such as "&amp;"
                // in the URL still matches the stored key.
                resourceIndex = GetResourceIndex(HttpUtility.HtmlDecode(url));
            }
            if (resourceIndex != null)
            {
                res = GetResource(resourceIndex.Value);
            }
            return res;
        }

        /// <summary>
        /// Returns the waterfall index recorded for the URL, not the list position, which
        /// GetResourceIndex gives; a null or unknown URL gives null.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1054")]
        public ushort? GetResourceWaterfallIndex(string url)
        {
            ushort? index = null;
            ushort resourceIndex;
            if (url != null && _waterFallUrlIndex.TryGetValue(url, out resourceIndex))
            {
                index = resourceIndex;
            }
            return index;
        }

        public ushort? GetResourceIndex(string url)
        {
            ushort? index = null;
            ushort waterfallIndex;
            ushort resourceIndex;
            // Two hops: URL to waterfall index, then waterfall index to list position; a miss at
            // either step gives null.
            if (url != null && _waterFallUrlIndex.TryGetValue(url, out waterfallIndex) && _waterfallIndexToResourceIndex.TryGetValue(waterfallIndex, out resourceIndex))
            {
                index = resourceIndex;
            }
            return index;
        }

        public int CountResources { get { return _resources.Count; } }

        public PageSpeedResource PrimaryResource
        {
            get
            {
                // Null when no resource has been accepted yet.
                if (0 >= _resources.Count)
                {
                    return null;
                }
                return _resources[0];
            }
        }

        /// <summary>
        /// Checks run in order (URL, host, duplicate URL, status code, filter, then the size cap)
        /// and the first one that fails decides; duplicates are detected by URL alone.
        /// </summary>
        public bool IsValidResource(PageSpeedResource resource)
        {
            bool isValid = true;
            string url = resource.RequestUrl;
            if (string.IsNullOrEmpty(url))
            {
                isValid = false;
            }
            else if (string.IsNullOrEmpty(resource.Host))
            {
                isValid = false;
            }
            else
            {
                ushort index;
                if (!AllowDuplicateResources
                    && _waterFallUrlIndex.TryGetValue(url, out index))
                {
                    // ignore duplicate entry
                    isValid = false;
                }
                else if (resource.StatusCode <= 0)
                {
                    Logger debugLog = Log;
                    debugLog?.Debug("PageSpeedInput.IsValudResource - Refusing Resource with invalid status code '{0}'.", resource.StatusCode);
                    isValid = false;
                }
                else if (_resourceFilter != null && !_resourceFilter.IsAccepted(resource))
                {
                    isValid = false;
                }
                else if (65535 <= _resources.Count)
                {
                    isValid = false;
                }
            }
            return isValid;
        }

        public bool AddResource(PageSpeedResource resource)
        {
            if (!IsValidResource(resource))
            {
                return false;
            }

            ushort resourceIndex;
            string url = resource.RequestUrl;
            string host = resource.Host;

            //Set index info here is the secret sauce.
            if (resource.TestWaterfallItemIndex == 0)
            {
                resource.TestWaterfallItemIndex = (ushort)_resources.Count;
            }
            // The list position is assigned before the Add, so it equals the index the resource
            // receives in _resources.
            resource.PageSpeedResourceIndex = (ushort)_resources.Count;

            //add the resource to a collection of "resource infos"
            _resources.Add(resource);

            //update mapping data for quick lookup later
            if (!_waterFallUrlIndex.TryGetValue(url, out resourceIndex))
            {
                _waterFallUrlIndex.Add(url, resource.TestWaterfallItemIndex);
            }
            // Dictionary.Add throws if another accepted resource already has this waterfall index,
            // so explicit indexes must be unique within one input.
            _waterfallIndexToResourceIndex.Add(resource.TestWaterfallItemIndex, resource.PageSpeedResourceIndex);

            //add to hostResource map.
            IList<PageSpeedResource> hostResources;
            if (!_hostResourceMap.TryGetValue(host, out hostResources))
            {
                hostResources = new List<PageSpeedResource>();
                _hostResourceMap[host] = hostResources;
            }
            hostResources.Add(resource);


            {   //keep track of input info stats
                // Totals start as null and GetValueOrDefault treats null as zero; for example,
                // after resources estimated at 300 and 500 request bytes, the total is 800.
                int estimatedRequestBytes = PageSpeedResourceUtility.EstimateRequestBytes(resource);
                _inputInfo.TotalRequestBytes = _inputInfo.TotalRequestBytes.GetValueOrDefault() + estimatedRequestBytes;

                int estimatedResponseBytes = PageSpeedResourceUtility.EstimateResponseBytes(resource);
                _inputInfo.TotalResponseBytes = _inputInfo.TotalResponseBytes.GetValueOrDefault() + estimatedResponseBytes;

                // Both counts are overwritten with the current totals on each add rather than
                // incremented.
                _inputInfo.CountResources = CountResources;
                _inputInfo.CountHosts = _hostResourceMap.Count;
                if (PageSpeedResourceUtility.IsLikelyStaticResource(resource))
                {
                    _inputInfo.CountStaticResources = _inputInfo.CountStaticResources.GetValueOrDefault() + 1;
                }

                PageSpeedResourceType resourceType = resource.GetResourceType();
                // Every type adds its response bytes to exactly one bucket, and unlisted types
                // fall into Other; only CSS and JavaScript also keep resource counts.
                switch (resourceType)
                {
                    case PageSpeedResourceType.Css:
                        _inputInfo.TotalResponseBytesCss = _inputInfo.TotalResponseBytesCss.GetValueOrDefault() + estimatedResponseBytes;
                        _inputInfo.CountResourcesCss = _inputInfo.CountResourcesCss.GetValueOrDefault() + 1;
                        break;
                    case PageSpeedResourceType.Flash:
                        _inputInfo.TotalResponseBytesFlash = _inputInfo.TotalResponseBytesFlash.GetValueOrDefault() + estimatedResponseBytes;
                        break;
                    case PageSpeedResourceType.Html:
                        _inputInfo.TotalResponseBytesHtml = _inputInfo.TotalResponseBytesHtml.GetValueOrDefault() + estimatedResponseBytes;
                        break;
                    case PageSpeedResourceType.Image:
                        _inputInfo.TotalResponseBytesImage = _inputInfo.TotalResponseBytesImage.GetValueOrDefault() + estimatedResponseBytes;
                        break;
                    case PageSpeedResourceType.JavaScript:
                        _inputInfo.TotalResponseBytesJavaScript = _inputInfo.TotalResponseBytesJavaScript.GetValueOrDefault() + estimatedResponseBytes;
                        _inputInfo.CountResourcesJavaScript = _inputInfo.CountResourcesJavaScript.GetValueOrDefault() + 1;
                        break;
                    case PageSpeedResourceType.Text:
                        _inputInfo.TotalResponseBytesText = _inputInfo.TotalResponseBytesText.GetValueOrDefault() + estimatedResponseBytes;
                        break;
                    default:
                        _inputInfo.TotalResponseBytesOther = _inputInfo.TotalResponseBytesOther.GetValueOrDefault() + estimatedResponseBytes;
                        break;
                }
            }
            return true;
        }

        public bool PopulateResources(TestWaterfall waterfall)
        {
            Clear(); //Starting state...
            // A null item list is treated as empty.
            List<TestWaterfallItem> items = waterfall.ListWaterfallItems;
            int itemsCount = items?.Count ?? 0;

            for (int itemIndex = 0; itemIndex < itemsCount; itemIndex++)
            {
                TestWaterfallItem item = items[itemIndex];
                // Items whose metric is not a synthetic-node metric yield null here and add
                // nothing.
                SyntheticNodeWaterfallMetric syntheticMetric = item.WaterfallMetric as SyntheticNodeWaterfallMetric;

                PageSpeedResource previous = null;
                // Follows the redirect chain from the item's metric, making one resource per hop
                // and linking each to the next through Redirection; a cancelled-error hop ends the
                // chain without adding itself or anything after it.
                while (syntheticMetric != null)
                {
                    if (syntheticMetric.IsCancelledError)
                    {
                        break;
                    }

                    PageSpeedResource resource = new PageSpeedResource(syntheticMetric);
                    // The result is ignored, so a rejected hop, such as a duplicate URL, is still
                    // linked from the previous resource even though it is not in the list.
                    AddResource(resource);
                    if (previous != null)
                    {
                        previous.Redirection = resource;
                    }
                    syntheticMetric = syntheticMetric.MetricRedirect;
                    previous = resource;
                }
            }

            // True when at least one resource was accepted.
            return 0 < _resources.Count;
        }

        public bool IsResourceLoadedAfterOnload(PageSpeedResource resource)
        {
            // A DocumentCompleteTimeMSec of zero or less means unknown, and every resource then
            // counts as not after onload. With 3000, a start of 3200 gives true and a start of
            // exactly 3000 gives false.
            int documentCompleteTimeMSec = DocumentCompleteTimeMSec;
            return (0 < documentCompleteTimeMSec)
                && (resource.StartTimeMSec > documentCompleteTimeMSec);
        }


        /// <summary>
        /// Resets the totals and all collections; AllowDuplicateResources,
        /// DocumentCompleteTimeMSec, Log and the filter keep their values.
        /// </summary>
        public void Clear()
        {
            _inputInfo.Clear();

            _hostResourceMap.Clear();
            _resources.Clear();
            _waterFallUrlIndex.Clear();
            _waterfallIndexToResourceIndex.Clear();
        }
    }
}
