/*
 * Holds the action lists and per-architecture settings for one target. The collections can be set
 * freely, and IPlatformTargetDirectives exposes them as read-only views.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Locator.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Locator.Models
{
    public class PlatformTargetDirectives : IPlatformTargetDirectives
    {
        public IList<IPlatformAction> Actions { get; set; }
        public IDictionary<string, IPlatformArchitectureDirectives> Architectures { get; set; }
        public IList<IPlatformAction> PreActions { get; set; }
        public IList<IPlatformAction> PostActions { get; set; }

        /// <summary>
        /// Each view is the stored instance cast with as, not a copy, so later edits show through.
        /// It reads null when the property is unset or holds a collection lacking the read-only
        /// interface.
        /// </summary>
        IReadOnlyList<IPlatformAction> IPlatformTargetDirectives.Actions => Actions as IReadOnlyList<IPlatformAction>;
        IReadOnlyDictionary<string, IPlatformArchitectureDirectives> IPlatformTargetDirectives.Architectures => Architectures as IReadOnlyDictionary<string, IPlatformArchitectureDirectives>;
        IReadOnlyList<IPlatformAction> IPlatformTargetDirectives.PreActions => PreActions as IReadOnlyList<IPlatformAction>;
        IReadOnlyList<IPlatformAction> IPlatformTargetDirectives.PostActions => PostActions as IReadOnlyList<IPlatformAction>;
    }
}
