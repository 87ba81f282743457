/*
 * Describes one platform type's directives as a read-only tree: action lists, plus string-keyed
 * dictionaries that branch by architecture, variant and version, each branch holding its own
 * directive object.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using Actions = System.Collections.Generic.IReadOnlyList<MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces.IPlatformAction>;
using Architectures = System.Collections.Generic.IReadOnlyDictionary<string, MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces.IPlatformArchitectureDirectives>;
using IPlatformArchitectureDirectives = MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces.IPlatformArchitectureDirectives;
using IPlatformAction = MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces.IPlatformAction;
using IPlatformVariantDirectives = MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces.IPlatformVariantDirectives;
using IPlatformTargetDirectives = MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces.IPlatformTargetDirectives;
using Variants = System.Collections.Generic.IReadOnlyDictionary<string, MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces.IPlatformVariantDirectives>;
using Versions = System.Collections.Generic.IReadOnlyDictionary<string, MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces.IPlatformTargetDirectives>;
using PostActions = System.Collections.Generic.IReadOnlyList<MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces.IPlatformAction>;
using PreActions = System.Collections.Generic.IReadOnlyList<MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces.IPlatformAction>;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces
{
	/// <summary>
	/// Auto generated from schema hawk_agent_foundation_model.LocatorFile
	/// Represents the interface that defines the members available all Locator Entity Interfaces
	/// </summary>


	public interface IPlatformTypeDirectives: ILocatorInterface
	{
		/// <summary>
		/// Actions, PreActions and PostActions all alias IReadOnlyList&lt;IPlatformAction&gt;, so
		/// only the property name separates them.
		/// </summary>
		Actions Actions { get; }
		Architectures Architectures { get; }
		PreActions PreActions { get; }
		PostActions PostActions { get; }
		/// <summary>
		/// Each IPlatformVariantDirectives value repeats the action lists and architectures and has
		/// a Versions map of its own, so versions can nest under a variant.
		/// </summary>
		Variants Variants { get; }
		/// <summary>
		/// Maps to IPlatformTargetDirectives, which carries actions and architectures but no
		/// further variants or versions.
		/// </summary>
		Versions Versions { get; }
	}
}
