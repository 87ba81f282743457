/*
 * Stores a target's action lists and its architecture directives, keyed by string, as settable
 * collections. IPlatformTargetDirectives exposes them read-only. These target nodes are the values
 * in the Versions dictionaries of the type and variant directives.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Models
{
    public class PlatformTargetDirectives : IPlatformTargetDirectives
    {
        public IList<IPlatformAction> Actions { get; set; }

        public IDictionary<string, IPlatformArchitectureDirectives> Architectures { get; set; }

        public IList<IPlatformAction> PreActions { get; set; }

        public IList<IPlatformAction> PostActions { get; set; }

        /// <summary>
        /// `as` yields null rather than throwing when the assigned collection lacks the read-only
        /// interface. List&lt;T&gt; and Dictionary&lt;TKey,TValue&gt; do implement it, so they come
        /// back as the same object and stay changeable through the public setters.
        /// </summary>
        IReadOnlyList<IPlatformAction> IPlatformTargetDirectives.Actions { get => Actions as IReadOnlyList<IPlatformAction>; }

        IReadOnlyDictionary<string, IPlatformArchitectureDirectives> IPlatformTargetDirectives.Architectures => Architectures as IReadOnlyDictionary<string, IPlatformArchitectureDirectives>;

        IReadOnlyList<IPlatformAction> IPlatformTargetDirectives.PreActions { get => PreActions as IReadOnlyList<IPlatformAction>; }

        IReadOnlyList<IPlatformAction> IPlatformTargetDirectives.PostActions { get => PostActions as IReadOnlyList<IPlatformAction>; }
    }
}
