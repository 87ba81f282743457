/*
 * Records one failed probe as an Index paired with a Status from the AvailablePingErrorCode enum
 * that PingData also uses for FailureStatus, plus a Version; the read-only and mutable interfaces
 * both forward to these auto-properties.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
	using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
	using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

	internal class PingProbeFailureData :
		IPingProbeFailureData,
		IPingProbeFailureDataMutable
	{
		#region Instantiation
		#endregion


		#region Public Properties
		/// <summary>
		/// Defaults to 0, so an unset Index cannot be told apart from 0.
		/// </summary>
		public short Index { get; set; }
		public AvailablePingErrorCode Status { get; set; }
		public byte Version { get; set; }

		short IPingProbeFailureData.Index => this.Index;
		short IPingProbeFailureDataMutable.Index { get => this.Index; set => this.Index = value; }

		AvailablePingErrorCode IPingProbeFailureData.Status => this.Status;
		AvailablePingErrorCode IPingProbeFailureDataMutable.Status { get => this.Status; set => this.Status = value; }

		byte IPingProbeFailureData.Version => this.Version;
		byte IPingProbeFailureDataMutable.Version { get => this.Version; set => this.Version = value; }
		#endregion
	}
}
