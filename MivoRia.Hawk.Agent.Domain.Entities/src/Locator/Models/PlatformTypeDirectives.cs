/*
 * Holds a platform type's own action lists and architecture directives. It also holds two nested
 * levels, both keyed by string: variant directives under Variants and target directives under
 * Versions. Together these form a tree that callers walk downward from the type.
 * IPlatformTypeDirectives gives the same collections back read-only.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Models
{
    public class PlatformTypeDirectives : IPlatformTypeDirectives
    {
        public IList<IPlatformAction> Actions { get; set; }

        public IDictionary<string, IPlatformArchitectureDirectives> Architectures { get; set; }

        public IList<IPlatformAction> PreActions { get; set; }

        public IList<IPlatformAction> PostActions { get; set; }

        public IDictionary<string, IPlatformVariantDirectives> Variants { get; set; }

        /// <summary>
        /// Each entry here is a PlatformTargetDirectives-style node. The variant nodes carry their
        /// own Versions map of the same kind, so a version can sit directly under the type or under
        /// one of its variants.
        /// </summary>
        public IDictionary<string, IPlatformTargetDirectives> Versions { get; set; }

        /// <summary>
        /// Each `as` cast below returns null instead of throwing if the assigned collection does
        /// not also implement the read-only interface.
        /// </summary>
        IReadOnlyList<IPlatformAction> IPlatformTypeDirectives.Actions { get => Actions as IReadOnlyList<IPlatformAction>; }

        IReadOnlyDictionary<string, IPlatformArchitectureDirectives> IPlatformTypeDirectives.Architectures => Architectures as IReadOnlyDictionary<string, IPlatformArchitectureDirectives>;

        IReadOnlyList<IPlatformAction> IPlatformTypeDirectives.PreActions { get => PreActions as IReadOnlyList<IPlatformAction>; }

        IReadOnlyList<IPlatformAction> IPlatformTypeDirectives.PostActions { get => PostActions as IReadOnlyList<IPlatformAction>; }

        IReadOnlyDictionary<string, IPlatformVariantDirectives> IPlatformTypeDirectives.Variants => Variants as IReadOnlyDictionary<string, IPlatformVariantDirectives>;

        IReadOnlyDictionary<string, IPlatformTargetDirectives> IPlatformTypeDirectives.Versions => Versions as IReadOnlyDictionary<string, IPlatformTargetDirectives>;
    }
}
