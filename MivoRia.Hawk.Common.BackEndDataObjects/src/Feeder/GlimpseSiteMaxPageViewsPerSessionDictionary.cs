/*
 * Snapshots per-site page-view settings from a map of FeederGlimpseSite objects, then compares two
 * snapshots to find sites whose settings changed. The constructor reduces each site to a
 * GlimpseSiteConfig keyed by its site id. GetDeltas walks this instance's map against another
 * instance's and returns this side's configs where the two differ.
 */
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class GlimpseSiteMaxPageViewsPerSessionDictionary
    {
        /// <summary>
        /// Holds the four site settings that GetDeltas compares field by field, with the package
        /// compared through ObjectUtility.Equals.
        /// </summary>
        public class GlimpseSiteConfig : System.IEquatable<GlimpseSiteConfig>
        {
            public bool IsSonar { get; private set; }
            public short? MaxWaterfallPageViewsPerSession { get; private set; }
            public short? MaxPageViewsPerSession { get; private set; }
            public FeederGlimpseSitePackage Package { get; private set; }

            public GlimpseSiteConfig(FeederGlimpseSite site)
            {
                IsSonar = site.IsSonar;
                // The limit is taken from MaxPageViewsPerSessionIncludingSonarCheck, so any change
                // in that property's result counts as a delta.
                MaxPageViewsPerSession = site.MaxPageViewsPerSessionIncludingSonarCheck;
                MaxWaterfallPageViewsPerSession = site.MaxWaterfallPageViewsPerSession;
                Package = site.PackageToUse;
            }

            public bool Equals(GlimpseSiteConfig other)
            {
                return IsSonar == other.IsSonar
                    && MaxPageViewsPerSession == other.MaxPageViewsPerSession
                    && MaxWaterfallPageViewsPerSession == other.MaxWaterfallPageViewsPerSession
                    && ObjectUtility.Equals(Package, other.Package);
            }
        }

        private Dictionary<int, GlimpseSiteConfig> _siteIdToMaxPageViewsPerSessions;
        public Dictionary<int, GlimpseSiteConfig> SiteIdToMaxPageViewsPerSessions => _siteIdToMaxPageViewsPerSessions;

        public GlimpseSiteMaxPageViewsPerSessionDictionary(Dictionary<int, FeederGlimpseSite> dictionary)
        {
            // A null or empty input leaves the map null rather than empty, which makes GetDeltas
            // return null for this instance.
            if (dictionary?.Count > 0)
            {
                _siteIdToMaxPageViewsPerSessions = dictionary.ToDictionary(x => x.Key, x => new GlimpseSiteConfig(x.Value));
            }
       }

        public Dictionary<int, GlimpseSiteConfig> GetDeltas(GlimpseSiteMaxPageViewsPerSessionDictionary slaveDictionary)
        {
            var slaveSiteIdToMaxPageViewsPerSessions = slaveDictionary?.SiteIdToMaxPageViewsPerSessions;
            
            // Null signals that no comparison was possible, distinct from an empty result, which
            // means nothing changed.
            if (_siteIdToMaxPageViewsPerSessions == null || slaveSiteIdToMaxPageViewsPerSessions == null)
            {
                return null;
            }

            var deltas = new Dictionary<int, GlimpseSiteConfig>();
            foreach (var masterPair in _siteIdToMaxPageViewsPerSessions)
            {
                var siteId = masterPair.Key;
                var masterConfig = masterPair.Value;
                // Only ids on both sides are checked, so a site present on one side alone is never
                // reported. Example: this {1:A, 2:B} against other {1:A, 2:B2, 3:C} gives {2:B}.
                if(slaveSiteIdToMaxPageViewsPerSessions.TryGetValue(siteId, out var slaveConfig) && !slaveConfig.Equals(masterConfig))
                    deltas[masterPair.Key] = masterConfig;
            }

            return deltas;
        }
    }
}
