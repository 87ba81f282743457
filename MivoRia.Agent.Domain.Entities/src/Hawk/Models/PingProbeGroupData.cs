/*
 * Holds an address, host name, location ids, ASN values, a matched prefix and the results of its
 * probes in ListProbeData. Values are written through IPingProbeGroupDataMutable and read through
 * IPingProbeGroupData, both forwarding to the same auto-properties.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
	using System.Net;
	using System.Collections.Generic;
	using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

	internal class PingProbeGroupData :
		IPingProbeGroupData,
		IPingProbeGroupDataMutable
	{
		#region Instantiation
		#endregion


		#region Public Properties
		public IPAddress Address { get; set; }
		/// <summary>
		/// CityId and StateId are not nullable here, unlike on PingData, so an unset value reads as
		/// 0.
		/// </summary>
		public int CityId { get; set; }
		public byte CountryId { get; set; }
		public string HostName { get; set; }
		public IList<uint> ListAsnValues { get; set; }
		/// <summary>
		/// Items are stored as the read-only IPingProbeData, so editing one after adding it needs
		/// its mutable interface or its concrete type.
		/// </summary>
		public IList<IPingProbeData> ListProbeData { get; set; }
		public string MatchedPrefix { get; set; }
		public short StateId { get; set; }
		public byte Version { get; set; }

		IPAddress IPingProbeGroupData.Address => this.Address;
		IPAddress IPingProbeGroupDataMutable.Address { get => this.Address; set => this.Address = value; }

		int IPingProbeGroupData.CityId => this.CityId;
		int IPingProbeGroupDataMutable.CityId { get => this.CityId; set => this.CityId = value; }

		byte IPingProbeGroupData.CountryId => this.CountryId;
		byte IPingProbeGroupDataMutable.CountryId { get => this.CountryId; set => this.CountryId = value; }

		string IPingProbeGroupData.HostName => this.HostName;
		string IPingProbeGroupDataMutable.HostName { get => this.HostName; set => this.HostName = value; }

		/// <summary>
		/// Both read-only lists are the stored lists themselves, not copies; each assigned list
		/// must also implement IReadOnlyList of its element type, as List&lt;T&gt; does, or the
		/// read throws InvalidCastException.
		/// </summary>
		IReadOnlyList<uint> IPingProbeGroupData.ListAsnValues => (IReadOnlyList<uint>)this.ListAsnValues;
		IList<uint> IPingProbeGroupDataMutable.ListAsnValues { get => this.ListAsnValues; set => this.ListAsnValues = value; }

		IReadOnlyList<IPingProbeData> IPingProbeGroupData.ListProbeData => (IReadOnlyList<IPingProbeData>)this.ListProbeData;
		IList<IPingProbeData> IPingProbeGroupDataMutable.ListProbeData { get => this.ListProbeData; set => this.ListProbeData = value; }

		string IPingProbeGroupData.MatchedPrefix => this.MatchedPrefix;
		string IPingProbeGroupDataMutable.MatchedPrefix { get => this.MatchedPrefix; set => this.MatchedPrefix = value; }

		short IPingProbeGroupData.StateId => this.StateId;
		short IPingProbeGroupDataMutable.StateId { get => this.StateId; set => this.StateId = value; }

		byte IPingProbeGroupData.Version => this.Version;
		byte IPingProbeGroupDataMutable.Version { get => this.Version; set => this.Version = value; }
		#endregion
	}
}
