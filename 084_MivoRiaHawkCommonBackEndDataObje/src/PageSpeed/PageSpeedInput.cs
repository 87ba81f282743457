/*
 * Collects the resources of one measured page load and keeps running totals about them for the
 * page-speed rules. PopulateResources clears all state, then walks each waterfall item and its
 * redirect chain, passing every metric through AddResource. AddResource checks each resource with
 * IsValidResource and appends it to the resource list. It then registers the resource in two
 * lookup maps (URL to waterfall index, and waterfall index to list position) and in the per-host
 * map, and adds its estimated sizes and type counts to InputInfo. The lookup methods resolve URLs
 * or external waterfall indexes back to resources through those maps, so the maps and the list
 * must only be changed together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MivoRia.Common.Core.Sort;
using MivoRia.Common.Core.Trace;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Exceptions;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;



namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
    public class PageSpeedInput
    {
        private PageSpeedInputInformation _inputInfo;
        private PageSpeedResourceFilter _resourceFilter;
        /// <summary>
        /// Resources in insertion order; a resource's position here is its PageSpeedResourceIndex,
        /// and position 0 is the primary resource.
        /// </summary>
        private List<PageSpeedResource> _resources = new List<PageSpeedResource>(64);
        /// <summary>
        /// Maps a request URL to the waterfall index of the first resource added with that URL;
        /// later duplicates do not overwrite it.
        /// </summary>
        private Dictionary<string, ushort> _waterFallUrlIndex = new Dictionary<string, ushort>();
        /// <summary>
        /// Maps waterfall indexes to positions in _resources; the ushort keys and values are why
        /// IsValidResource caps the list size.
        /// </summary>
        private Dictionary<ushort, ushort> _waterfallIndexToResourceIndex = new Dictionary<ushort, ushort>();

        private Dictionary<string, IList<PageSpeedResource>> _hostResourceMap = new Dictionary<string, IList<PageSpeedResource>>();

        #region Public Properties
        public bool AllowDuplicateResources { get; set; }
        public int DocumentCompleteTimeMSec { get; set; }

        public Logger Log { get; set; }

        public IDictionary<string, IList<PageSpeedResource>> HostResourceMap
        {
            get { return _hostResourceMap; }
        }

        public PageSpeedInputInformation InputInfo
        {
            get { return _inputInfo; }
        }

        public int CountResources
        {
            get { return _resources.Count; }
        }

        public PageSpeedResource PrimaryResource
        {
            get { return (0 < _resources.Count ? _resources[0] : null); }
        }
        #endregion


        #region Constructor(s)
        public PageSpeedInput() : this(null)
        { }

        public PageSpeedInput(PageSpeedResourceFilter resourceFilter)
        {
            // A null filter is replaced with a new AllowAllResourceFilter, so IsValidResource has
            // a filter to consult after construction.
            _resourceFilter = (resourceFilter ?? new AllowAllResourceFilter());
            _inputInfo = new PageSpeedInputInformation();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns null instead of throwing for an out-of-range index, including any index on an
        /// empty input.
        /// </summary>
        public PageSpeedResource GetResource(int index)
        {
            PageSpeedResource result = null;
            if (0 <= index && index < _resources.Count)
                result = _resources[index];

            return result;
        }

        public PageSpeedResource GetResourceByExternalWaterfallIndex(int index)
        {
            PageSpeedResource result = null;
            if (_waterfallIndexToResourceIndex.TryGetValue((ushort)index, out ushort tReasourceIndex))
                result = _resources[tReasourceIndex];

            return result;
        }

        public PageSpeedResource GetResource(string url)
        {
            PageSpeedResource result = null;
            ushort? index = GetResourceIndex(url);
            // A second lookup with the HTML-decoded URL covers URLs stored as "&" but passed as
            // "&amp;".
            if (!index.HasValue)
                index = GetResourceIndex(HttpUtility.HtmlDecode(url));
            if (index.HasValue)
                result = GetResource(index.Value);

            return result;
        }

        public ushort? GetResourceWaterfallIndex(string url)
        {
            ushort? index;
            if (url == null || !_waterFallUrlIndex.TryGetValue(url, out ushort waterfallIndex))
                index = null;
            else
                index = waterfallIndex;
            return index;
        }

        /// <summary>
        /// Resolves in two steps, from URL to waterfall index and then to list position; a null URL
        /// or a miss in either map gives null.
        /// </summary>
        public ushort? GetResourceIndex(string url)
        {
            ushort? index;
            if (url == null || !_waterFallUrlIndex.TryGetValue(url, out ushort waterfallIndex))
                index = null;
            else if (!_waterfallIndexToResourceIndex.TryGetValue(waterfallIndex, out ushort resourceIndex))
                index = null;
            else
                index = resourceIndex;
            return index;
        }

        /// <summary>
        /// The checks run in order and the first failure wins: empty URL, empty host, a URL already
        /// indexed when duplicates are not allowed, a status code of zero or below, rejection by
        /// the filter, and finally a full list. The last check keeps the count below
        /// UInt16.MaxValue so each new position fits in a ushort; at 65,535 resources the next one
        /// is refused.
        /// </summary>
        public bool IsValidResource(PageSpeedResource resource)
        {
            bool result = true;

            string requestUrl = resource.RequestUrl;
            if (String.IsNullOrEmpty(requestUrl))
                result = false;
            else if (String.IsNullOrEmpty(resource.Host))
                result = false;
            else if (!AllowDuplicateResources &&
                _waterFallUrlIndex.TryGetValue(requestUrl, out ushort dummyWaterfallIndex))
            {
                result = false;
            }
            else if (!(resource.StatusCode > 0))
            {
                Log?.Debug("PageSpeedInput.IsValudResource - Refusing Resource with invalid status code '{0}'.", resource.StatusCode);
                result = false;
            }
            else if (_resourceFilter != null && !_resourceFilter.IsAccepted(resource))
                result = false;
            else if (!(_resources.Count < UInt16.MaxValue)) // Check for Index Size 
                result = false;

            return result;
        }

        /// <summary>
        /// Returns false and changes nothing when IsValidResource rejects the resource. Otherwise
        /// it sets the resource's two index fields and updates the list, the maps and the totals.
        /// </summary>
        public bool AddResource(PageSpeedResource resource)
        {
            bool result = false;

            if (IsValidResource(resource))
            {
                result = true;

                string requestUrl = resource.RequestUrl;
                string resourceHost = resource.Host;

                // A waterfall index of 0 is treated as unset and replaced with the list position,
                // so a resource without an external index is still reachable through the index
                // map; the third accepted resource, for example, gets 2.
                if (resource.TestWaterfallItemIndex == 0)
                    resource.TestWaterfallItemIndex = (ushort)_resources.Count;

                resource.PageSpeedResourceIndex = (ushort)_resources.Count;

                _resources.Add(resource);

                // With AllowDuplicateResources on, a repeated URL keeps its first mapping, so
                // GetResource(url) returns the earliest copy while each copy still gets its own
                // waterfall-index entry.
                if (!_waterFallUrlIndex.TryGetValue(requestUrl, out ushort dummyWaterfallIndex))
                    _waterFallUrlIndex.Add(requestUrl, resource.TestWaterfallItemIndex);
                _waterfallIndexToResourceIndex.Add(resource.TestWaterfallItemIndex, resource.PageSpeedResourceIndex);

                // A host gets a list the first time it is seen, so CountHosts below equals the
                // number of distinct host strings added.
                if (!_hostResourceMap.TryGetValue(resourceHost, out IList<PageSpeedResource> listHostResources))
                {
                    listHostResources = new List<PageSpeedResource>();
                    _hostResourceMap[resourceHost] = listHostResources;
                }
                listHostResources.Add(resource);

                // Request and response sizes come from PageSpeedResourceUtility estimates; null
                // totals start from zero through GetValueOrDefault.
                int requestSize = PageSpeedResourceUtility.EstimateRequestBytes(resource);
                _inputInfo.TotalRequestBytes = _inputInfo.TotalRequestBytes.GetValueOrDefault() + requestSize;
                int responseSize = PageSpeedResourceUtility.EstimateResponseBytes(resource);
                _inputInfo.TotalResponseBytes = _inputInfo.TotalResponseBytes.GetValueOrDefault() + responseSize;

                // These counts are overwritten rather than incremented, so they mirror the current
                // list and host map.
                _inputInfo.CountResources = CountResources;
                _inputInfo.CountHosts = _hostResourceMap.Count;

                if (PageSpeedResourceUtility.IsLikelyStaticResource(resource))
                    _inputInfo.CountStaticResources = _inputInfo.CountStaticResources.GetValueOrDefault() + 1;

                // Only CSS and JavaScript also get a resource count; types without a case here add
                // their bytes to TotalResponseBytesOther.
                PageSpeedResourceType resourceType = resource.GetResourceType();
                switch (resourceType)
                {
                    case PageSpeedResourceType.Css:
                        _inputInfo.TotalResponseBytesCss = (_inputInfo.TotalResponseBytesCss.GetValueOrDefault() + responseSize);
                        _inputInfo.CountResourcesCss = (_inputInfo.CountResourcesCss.GetValueOrDefault() + 1);
                        break;
                    case PageSpeedResourceType.Flash:
                        _inputInfo.TotalResponseBytesFlash = (_inputInfo.TotalResponseBytesFlash.GetValueOrDefault() + responseSize);
                        break;
                    case PageSpeedResourceType.Html:
                        _inputInfo.TotalResponseBytesHtml = (_inputInfo.TotalResponseBytesHtml.GetValueOrDefault() + responseSize);
                        break;
                    case PageSpeedResourceType.Image:
                        _inputInfo.TotalResponseBytesImage = (_inputInfo.TotalResponseBytesImage.GetValueOrDefault() + responseSize);
                        break;
                    case PageSpeedResourceType.JavaScript:
                        _inputInfo.TotalResponseBytesJavaScript = (_inputInfo.TotalResponseBytesJavaScript.GetValueOrDefault() + responseSize);
                        _inputInfo.CountResourcesJavaScript = (_inputInfo.CountResourcesJavaScript.GetValueOrDefault() + 1);
                        break;
                    case PageSpeedResourceType.Text:
                        _inputInfo.TotalResponseBytesText = (_inputInfo.TotalResponseBytesText.GetValueOrDefault() + responseSize);
                        break;
                    default:
                        _inputInfo.TotalResponseBytesOther = (_inputInfo.TotalResponseBytesOther.GetValueOrDefault() + responseSize);
                        break;
                }
            }

            return result;
        }

        public bool PopulateResources(TestWaterfall waterfall)
        {
            // Clear also resets InputInfo and replaces its ClientCharacteristics with defaults, so
            // any weights set before this call are lost.
            Clear();

            List<TestWaterfallItem> listWaterfallItems = waterfall.ListWaterfallItems;
            // A null item list is treated as empty, and the method then returns false.
            int countWaterfallItems = (listWaterfallItems?.Count ?? 0);
            TestWaterfallItem waterfallItem;
            SyntheticNodeWaterfallMetric waterfallMetric;
            PageSpeedResource resource, resourcePrevious;


            for (int ndxWaterfall = 0; ndxWaterfall < countWaterfallItems; ndxWaterfall++)
            {
                waterfallItem = listWaterfallItems[ndxWaterfall];
                waterfallMetric = waterfallItem.WaterfallMetric as SyntheticNodeWaterfallMetric;

                // Each waterfall item starts a new redirect chain, so a link is never carried from
                // one item to the next.
                resourcePrevious = null;
                while (waterfallMetric != null)
                {
                    // A cancelled metric ends the chain, so that metric and any redirects after it
                    // are skipped.
                    if (waterfallMetric.IsCancelledError)
                        break;

                    resource = new PageSpeedResource(waterfallMetric);
                    // The result of AddResource is ignored; a rejected resource is still linked as
                    // the previous hop's redirection.
                    AddResource(resource);

                    if (resourcePrevious != null)
                        resourcePrevious.Redirection = resource;

                    // Following MetricRedirect adds each hop of a redirect chain as its own
                    // resource, linked forward through Redirection.
                    waterfallMetric = waterfallMetric.MetricRedirect;
                    resourcePrevious = resource;
                }
            }

            return (0 < _resources.Count);
        }

        /// <summary>
        /// A DocumentCompleteTimeMSec of 0 or less means the onload time is unknown and yields
        /// false. With 1500, a resource starting at 1600 counts and one starting at 1500 does not.
        /// </summary>
        public bool IsResourceLoadedAfterOnload(PageSpeedResource resource)
        {
            bool result = false;

            int docTime = DocumentCompleteTimeMSec;
            if (docTime > 0 && resource.StartTimeMSec > docTime)
                result = true;

            return result;
        }

        /// <summary>
        /// Empties the list and all three maps together with InputInfo, which keeps the index maps
        /// consistent with the list.
        /// </summary>
        public void Clear()
        {
            _inputInfo.Clear();
            _hostResourceMap.Clear();
            _resources.Clear();
            _waterFallUrlIndex.Clear();
            _waterfallIndexToResourceIndex.Clear();
        }
        #endregion
    }
}
