using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Locator.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Locator.Models
{
	/// <inheritdoc />
	public class LocatorIncludeSource : ILocatorIncludeSource
	{
		#region ILocatorIncludeSource Members

		/// <summary>
		/// Contains urls where the locator file can be found and is the same as any
		/// other locator file.
		/// </summary>
		public IList<Uri> Urls { get; set; }

		/// <inheritdoc />
		IReadOnlyList<Uri> ILocatorIncludeSource.Urls => Urls as IReadOnlyList<Uri>;

		#endregion
	}
}
