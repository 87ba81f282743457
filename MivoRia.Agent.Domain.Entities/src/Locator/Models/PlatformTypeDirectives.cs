/*
 * Describes one platform type as a tree keyed by strings. It holds action lists and an
 * architecture map, plus Variants, whose values nest further, and Versions of target directives.
 * Mutable properties fill the tree, while IPlatformTypeDirectives reads it through read-only views
 * of the same instances.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Locator.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Locator.Models
{
    public class PlatformTypeDirectives : IPlatformTypeDirectives
    {
        public IList<IPlatformAction> Actions { get; set; }
        public IDictionary<string, IPlatformArchitectureDirectives> Architectures { get; set; }
        public IList<IPlatformAction> PreActions { get; set; }
        public IList<IPlatformAction> PostActions { get; set; }
        /// <summary>
        /// Variants reach one level deeper than Versions, since each variant carries its own
        /// Versions map.
        /// </summary>
        public IDictionary<string, IPlatformVariantDirectives> Variants { get; set; }
        public IDictionary<string, IPlatformTargetDirectives> Versions { get; set; }

        /// <summary>
        /// All six views cast with as, so a property that is null, or that holds a collection
        /// without the read-only interface, appears as null to interface consumers.
        /// </summary>
        IReadOnlyList<IPlatformAction> IPlatformTypeDirectives.Actions => Actions as IReadOnlyList<IPlatformAction>;
        IReadOnlyDictionary<string, IPlatformArchitectureDirectives> IPlatformTypeDirectives.Architectures => Architectures as IReadOnlyDictionary<string, IPlatformArchitectureDirectives>;
        IReadOnlyList<IPlatformAction> IPlatformTypeDirectives.PreActions => PreActions as IReadOnlyList<IPlatformAction>;
        IReadOnlyList<IPlatformAction> IPlatformTypeDirectives.PostActions => PostActions as IReadOnlyList<IPlatformAction>;
        IReadOnlyDictionary<string, IPlatformVariantDirectives> IPlatformTypeDirectives.Variants => Variants as IReadOnlyDictionary<string, IPlatformVariantDirectives>;
        IReadOnlyDictionary<string, IPlatformTargetDirectives> IPlatformTypeDirectives.Versions => Versions as IReadOnlyDictionary<string, IPlatformTargetDirectives>;
    }
}
