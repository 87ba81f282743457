/*
 * Counts distinct hosts seen in synthetic waterfall metrics, optionally folding the scheme into
 * the host key and optionally following each metric's redirect chain. Hosts are held as dictionary
 * keys whose stored value is always true, so only the keys matter.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    public class ExternalHostData
    {
        #region Public fields and properties.

        public int CountHosts => _dictionaryHosts.Count;

        public bool IgnoreRedirections { get => _ignoreRedirections; set => _ignoreRedirections = value; }

        public bool IgnoreScheme { get => _ignoreScheme; set => _ignoreScheme = value; }

        #endregion Public fields and properties.

        #region Public methods.

        public ExternalHostData()
        {
        }

        public ExternalHostData(bool ignoreScheme, bool ignoreRedirections)
        {
            _ignoreScheme = ignoreScheme;
            _ignoreRedirections = ignoreRedirections;
        }

        /// <summary>
        /// The flags keep their default false here, so the key includes the scheme and redirects
        /// are followed.
        /// </summary>
        public ExternalHostData(SyntheticNodeWaterfallMetric metric)
        {
            Add(metric);
        }

        public bool Add(string host)
        {
            // Returns true only when the host was not already present; a duplicate leaves the
            // dictionary unchanged.
            bool added = !_dictionaryHosts.TryGetValue(host, out _);

            if (added == true)
                _dictionaryHosts.Add(host, true);

            return added;
        }

        public int Add(SyntheticNodeWaterfallMetric metric)
        {
            int added = 0;
            SyntheticNodeWaterfallMetric metricRedirect = metric.MetricRedirect;
            // Prefers the metric's Domain and falls back to its full URL object when Domain is
            // null.
            UrlCompact url = metric.Domain ?? metric.UrlCompactObject;
            string host = _ignoreScheme == false ? url.SchemeAuthority : url.Authority;

            // A null host is stored as an empty-string key, so every metric without a host counts
            // as one shared entry.
            if (host == null)
                host = string.Empty;

            string key = host;

            if (Add(key))
                added++;

            // Recurses down the redirect chain and adds each hop's new hosts, so a chain of three
            // distinct hosts returns 3.
            if ((_ignoreRedirections == false) && (metricRedirect != null))
                added += Add(metricRedirect);

            return added;
        }

        public void Clear()
        {
            _dictionaryHosts.Clear();
        }

        #endregion Public methods.

        #region Private fields and properties.

        private readonly Dictionary<string, bool> _dictionaryHosts = new Dictionary<string, bool>();
        private bool _ignoreRedirections;
        private bool _ignoreScheme;

        #endregion Private fields and properties.
    }
}
