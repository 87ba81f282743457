/*
 * Holds one variant of a platform type: action lists and architecture directives keyed by string,
 * plus target directives for each version key. It sits between the type directives and the target
 * directives in the tree and is read through IPlatformVariantDirectives.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Models
{
    public class PlatformVariantDirectives : IPlatformVariantDirectives
    {
        public IList<IPlatformAction> Actions { get; set; }

        public IDictionary<string, IPlatformArchitectureDirectives> Architectures { get; set; }

        public IList<IPlatformAction> PreActions { get; set; }

        public IList<IPlatformAction> PostActions { get; set; }

        /// <summary>
        /// These version nodes have the same type as the ones held directly in a type's Versions
        /// map.
        /// </summary>
        public IDictionary<string, IPlatformTargetDirectives> Versions { get; set; }

        /// <summary>
        /// `as` gives null for a collection without the read-only interface. List&lt;T&gt; and
        /// Dictionary&lt;TKey,TValue&gt; instances are returned as the same object.
        /// </summary>
        IReadOnlyList<IPlatformAction> IPlatformVariantDirectives.Actions { get => Actions as IReadOnlyList<IPlatformAction>; }

        IReadOnlyDictionary<string, IPlatformArchitectureDirectives> IPlatformVariantDirectives.Architectures => Architectures as IReadOnlyDictionary<string, IPlatformArchitectureDirectives>;

        IReadOnlyList<IPlatformAction> IPlatformVariantDirectives.PreActions { get => PreActions as IReadOnlyList<IPlatformAction>; }

        IReadOnlyList<IPlatformAction> IPlatformVariantDirectives.PostActions { get => PostActions as IReadOnlyList<IPlatformAction>; }

        IReadOnlyDictionary<string, IPlatformTargetDirectives> IPlatformVariantDirectives.Versions => Versions as IReadOnlyDictionary<string, IPlatformTargetDirectives>;
    }
}
