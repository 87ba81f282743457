/*
 * Collects the per-probe results of a ping in two lists, one of failures and one of probe groups,
 * exposed read-only through IPingProbeContainer and editable through IPingProbeContainerMutable,
 * both forwarding to the same auto-properties.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
	using System.Collections.Generic;
	using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

	internal class PingProbeContainer :
		IPingProbeContainer,
		IPingProbeContainerMutable
	{
		#region Instantiation
		#endregion


		#region Public Properties
		public IList<IPingProbeFailureData> ListProbeFailures { get; set; }
		public IList<IPingProbeGroupData> ListProbeGroups { get; set; }
		public byte Version { get; set; }

		/// <summary>
		/// The cast returns the stored list itself, so it reflects later edits; an assigned list
		/// must also implement IReadOnlyList, as List&lt;T&gt; does, or this read throws
		/// InvalidCastException.
		/// </summary>
		IReadOnlyList<IPingProbeFailureData> IPingProbeContainer.ListProbeFailures => (IReadOnlyList<IPingProbeFailureData>)this.ListProbeFailures;
		IList<IPingProbeFailureData> IPingProbeContainerMutable.ListProbeFailures { get => this.ListProbeFailures; set => this.ListProbeFailures = value; }

		IReadOnlyList<IPingProbeGroupData> IPingProbeContainer.ListProbeGroups => (IReadOnlyList<IPingProbeGroupData>)this.ListProbeGroups;
		IList<IPingProbeGroupData> IPingProbeContainerMutable.ListProbeGroups { get => this.ListProbeGroups; set => this.ListProbeGroups = value; }

		byte IPingProbeContainer.Version => this.Version;
		byte IPingProbeContainerMutable.Version { get => this.Version; set => this.Version = value; }
		#endregion
	}
}
