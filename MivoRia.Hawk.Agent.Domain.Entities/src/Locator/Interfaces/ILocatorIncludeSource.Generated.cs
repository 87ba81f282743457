using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces
{
	/// <summary>
	/// Auto generated from schema hawk_agent_foundation_model.LocatorFile
	/// Represents the interface that defines the members available all Locator Entity Interfaces
	/// </summary>


	// Comment: ExtendedAttributes = <<None>>

	public interface ILocatorIncludeSource: ILocatorInterface
	{
		/// <summary>
		/// A list of absolute or relative Uri values, not plain strings.
		/// </summary>
		IReadOnlyList<Uri> Urls { get; }
	}
}
