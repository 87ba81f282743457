/*
 * Takes a snapshot of each feeder site's session page-view limits, sonar flag and package, keyed
 * by site id, and compares one snapshot with another to find the sites whose settings differ. The
 * constructor copies each site into a GlimpseSiteConfig. GetDeltas walks this instance's entries
 * and reports only the site ids that also exist in the other snapshot with different values. A
 * site present on just one side is not reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
    public class GlimpseSiteMaxPageViewsPerSessionDictionary {
        private Dictionary<int, GlimpseSiteConfig> _siteIdToMaxPageViewsPerSessions;
        public Dictionary<int, GlimpseSiteConfig> SiteIdToMaxPageViewsPerSessions { get { return _siteIdToMaxPageViewsPerSessions; } }

        public GlimpseSiteMaxPageViewsPerSessionDictionary(Dictionary<int, FeederGlimpseSite> dictionary) {
            // A null or empty input leaves the map null, so GetDeltas on this instance returns
            // null rather than an empty result.
            if (dictionary?.Count > 0) _siteIdToMaxPageViewsPerSessions = dictionary.ToDictionary(x => x.Key, x => new GlimpseSiteConfig(x.Value));
        }

        public Dictionary<int, GlimpseSiteConfig> GetDeltas(GlimpseSiteMaxPageViewsPerSessionDictionary slaveDictionary) {
            Dictionary<int, GlimpseSiteConfig> slaveSiteIdToMaxPageViewsPerSessions = slaveDictionary?.SiteIdToMaxPageViewsPerSessions;
            // Null means there was no data to compare, while an empty dictionary means nothing
            // changed.
            if (_siteIdToMaxPageViewsPerSessions == null || slaveSiteIdToMaxPageViewsPerSessions == null) return null;

            Dictionary<int, GlimpseSiteConfig> deltas = new Dictionary<int, GlimpseSiteConfig>();
            foreach (var kvp in _siteIdToMaxPageViewsPerSessions) {
                int siteId = kvp.Key;
                GlimpseSiteConfig glimpseSiteConfig = kvp.Value;
                // The delta holds this instance's config, not the slave's. For example, if site 5
                // allows 10 here and 12 in the slave, deltas[5] carries 10.
                if (slaveSiteIdToMaxPageViewsPerSessions.TryGetValue(siteId, out GlimpseSiteConfig slaveGlimpseSiteConfig) && !slaveGlimpseSiteConfig.Equals(glimpseSiteConfig)) deltas[kvp.Key] = glimpseSiteConfig;
            }

            return deltas;
        }

        public class GlimpseSiteConfig : IEquatable<GlimpseSiteConfig> {
            public bool IsSonar { get; private set; }
            public short? MaxWaterfallPageViewsPerSession { get; private set; }
            public short? MaxPageViewsPerSession { get; private set; }
            public FeederGlimpseSitePackage Package { get; private set; }

            public GlimpseSiteConfig(FeederGlimpseSite site) {
                this.IsSonar = site.IsSonar;
                // Takes the sonar-aware maximum, not a raw site value.
                this.MaxPageViewsPerSession = site.MaxPageViewsPerSessionIncludingSonarCheck;
                this.MaxWaterfallPageViewsPerSession = site.MaxWaterfallPageViewsPerSession;
                this.Package = site.PackageToUse;
            }

            public bool Equals(GlimpseSiteConfig other) {
                // Two configs are equal only when all four settings match; Package is compared
                // through ObjectUtility.Equals.
                return IsSonar == other.IsSonar && MaxPageViewsPerSession == other.MaxPageViewsPerSession && MaxWaterfallPageViewsPerSession == other.MaxWaterfallPageViewsPerSession && ObjectUtility.Equals(Package, other.Package);
            }
        }
    }
}
