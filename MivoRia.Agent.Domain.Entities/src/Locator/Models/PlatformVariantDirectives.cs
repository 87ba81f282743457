/*
 * Describes one variant of a platform type, with the same action lists and architecture map as the
 * type and its own Versions map. It has no Variants map, so the nesting goes no deeper. Consumers
 * read it through IPlatformVariantDirectives.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Locator.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Locator.Models
{
    public class PlatformVariantDirectives : IPlatformVariantDirectives
    {
        public IList<IPlatformAction> Actions { get; set; }
        public IDictionary<string, IPlatformArchitectureDirectives> Architectures { get; set; }
        public IList<IPlatformAction> PreActions { get; set; }
        public IList<IPlatformAction> PostActions { get; set; }
        public IDictionary<string, IPlatformTargetDirectives> Versions { get; set; }

        /// <summary>
        /// The views share the stored collections without copying them, so interface readers see
        /// null for any property whose setter was never called.
        /// </summary>
        IReadOnlyList<IPlatformAction> IPlatformVariantDirectives.Actions => Actions as IReadOnlyList<IPlatformAction>;
        IReadOnlyDictionary<string, IPlatformArchitectureDirectives> IPlatformVariantDirectives.Architectures => Architectures as IReadOnlyDictionary<string, IPlatformArchitectureDirectives>;
        IReadOnlyList<IPlatformAction> IPlatformVariantDirectives.PreActions => PreActions as IReadOnlyList<IPlatformAction>;
        IReadOnlyList<IPlatformAction> IPlatformVariantDirectives.PostActions => PostActions as IReadOnlyList<IPlatformAction>;
        IReadOnlyDictionary<string, IPlatformTargetDirectives> IPlatformVariantDirectives.Versions => Versions as IReadOnlyDictionary<string, IPlatformTargetDirectives>;
    }
}
