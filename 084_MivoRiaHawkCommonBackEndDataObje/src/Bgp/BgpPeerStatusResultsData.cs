using System;
using System.IO;
using System.Runtime.Serialization;

using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;

using MivoRia.Common.Interfaces.Core;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp {
	/// <summary>
	/// Class for assembling BGP Peer status data known at a specific point in time for
	/// a collection location (i.e., Agents with same DivisionId).
	/// </summary>
	[DataContract]
	public class BgpPeerStatusResultsData
		: BaseVersionedDataAutoMember
		, IComparable<BgpPeerStatusResultsData>
		, IEquatable<BgpPeerStatusResultsData>
		, IRandomize
		, IResultsData
	{
		// --------------------------------------------------
		/// <summary>
		/// The current version value.
		/// </summary>
		public const byte CurrentVersionValue = 1;

		/// <summary>
		/// The class name used in logs and exceptions and Randomize keys.
		/// </summary>
		public const string ClassName = "BgpPeerStatusResultsData";

		/// <summary>
		/// The key to use for randomizing the number of peers.
		/// </summary>
		public const string RandomizeCountPeerStatusesKey = ClassName + ".CountPeerStatuses";

		/// <summary>
		/// The randomize parameter for randomizing the number of peers.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountPeerStatuses = new RandomizeParameter(RandomizeCountPeerStatusesKey, 1, 10);


		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <value>The version.</value>
		public override byte CurrentVersion => CurrentVersionValue;

		/// <summary>
		/// Gets or sets the results object reference.
		/// </summary>
		/// <value>The results data that we are calculating BGP stats for.</value>
		public Results ResultsObject { get; set; }

		/// <summary>
		/// Gets or sets the division identifier whose peers these are.
		/// </summary>
		/// <value>The division identifier.</value>
		[AutoMember(RndMinValue = 1, MonitorDisplayOverride = nameof(GetDivisionMonitorContent))]
		[DataMember]
		public int DivisionId { get; set; }

		/// <summary>
		/// The statuses of peers calculated for the specified collection location.
		/// </summary>
		private List<BgpPushPeerStatusData> _listPeerStatuses = new List<BgpPushPeerStatusData>();

		/// <summary>
		/// Gets or sets a list with the statuses of peers calculated for the specified collection location.
		/// </summary>
		/// <value>The list with the statuses of peers.</value>
		[DataMember]
		public List<BgpPushPeerStatusData> ListPeerStatuses {
			// The live list is returned, not a copy; changes by the caller change this instance.
			get => _listPeerStatuses;
			set {
				// Null clears the current list instead of being stored, so the setter never leaves
				// the list null.
				if (null != value) _listPeerStatuses = value;
				else _listPeerStatuses.Clear();
			}
		}

		/// <summary>
		/// Gets number of associated peer statuses
		/// </summary>
		/// <value>The count of peer statuses</value>
		public int CountPeerStatuses => _listPeerStatuses?.Count ?? 0;

		/// <summary>
		/// Gets or sets the synthetic location identifier.
		/// </summary>
		/// <value>The synthetic location identifier.</value>
		[AutoMember(MonitorDisplayOverride = nameof(GetSyntheticLocationMonitorContent))]
		[DataMember]
		public int SyntheticLocationId { get; set; }

		private string _syntheticMachineName;
		/// <summary>
		/// Gets or sets the name of the machine for intermediary triggered dynamic collection.
		/// </summary>
		[AutoMember]
		[DataMember]
		public string SyntheticMachineName {
			get {
				return _syntheticMachineName;
			}
			set {
				ConfigParameter.SetMember(ref _syntheticMachineName, value, 64, $"{ClassName}.SyntheticMachineName",
					ConfigParameter.SetMemberOptions.DefaultNull);
			}
		}

		/// <summary>
		/// Gets or sets the timestamp of when these peers were calculated at the collection agents for this collection location.
		/// </summary>
		/// <value>The timestamp.</value>
		[AutoMember]
		[DataMember]
		public DateTime Timestamp { get; set; }



		// --------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the <see cref="BgpPeerStatusResultsData"/> class.
		/// </summary>
		public BgpPeerStatusResultsData() : base() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="BgpPeerStatusResultsData"/> class.
		/// </summary>
		/// <param name="copyFrom">The instance to copy from.</param>
		public BgpPeerStatusResultsData(BgpPeerStatusResultsData copyFrom)
			: base(copyFrom) {
			Timestamp = copyFrom.Timestamp;
			DivisionId = copyFrom.DivisionId;
			SyntheticLocationId = copyFrom.SyntheticLocationId;
			_syntheticMachineName = copyFrom._syntheticMachineName;
			int cnt = copyFrom.CountPeerStatuses;
			// An empty source keeps the empty list from the field initializer.
			if (0 < cnt) {
				_listPeerStatuses = new List<BgpPushPeerStatusData>(cnt);
				foreach (var data in copyFrom._listPeerStatuses) {
					// Each status is copied and re-parented to the new instance, so the copy never
					// points back at the source.
					var dataNew = new BgpPushPeerStatusData(data) { Parent = this };
					_listPeerStatuses.Add(dataNew);
				}
			}
		}

		/// <summary>
		/// Gets the version parameters that can be randomized.
		/// </summary>
		/// <param name="version">The version.</param>
		/// <param name="parameters">The parameters to append to.</param>
		/// <returns>The parameters which can be randomized.</returns>
		public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, ClassName + ".Version");
		}

		// --------------------------------------------------
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public override object Clone() => new BgpPeerStatusResultsData(this);

		/// <summary>
		/// Compares to.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns>-1, 0, +1 for less than, equal, greater than</returns>
		public int CompareTo(BgpPeerStatusResultsData other) {
			// Order is DivisionId, then Timestamp, then SyntheticLocationId; records differing
			// only in machine name or statuses compare as 0 even if Equals is false; other must
			// not be null.
			int iComp = DivisionId.CompareTo(other.DivisionId);
			if (0 == iComp) {
				iComp = Timestamp.CompareTo(other.Timestamp);
				if (0 == iComp) {
					iComp = SyntheticLocationId.CompareTo(other.SyntheticLocationId);
				}
			}
			return iComp;
		}

		/// <summary>
		/// Determines whether the specified <see cref="BgpPeerStatusResultsData" /> is equal to this instance.
		/// </summary>
		/// <param name="other">The other instance to compare.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals(BgpPeerStatusResultsData other) {
			return ObjectUtility.AutoMemberEquals(this, other);
		}

		/// <summary>
		/// Generates string to monitor division.
		/// </summary>
		/// <returns>a monitor string for inclusion in content</returns>
		public string GetDivisionMonitorContent()
			=> MonitorQuerySingleton.GetMonitorAnchor(ReportFeederDivisionJob.Instance, DivisionId);

		/// <summary>
		/// Generates string to monitor synthetic location.
		/// </summary>
		/// <returns>a monitor string for inclusion in content</returns>
		public string GetSyntheticLocationMonitorContent()
			=> MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, SyntheticLocationId);

		/// <summary>
		/// Randomizes the specified parameters/
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters) {
			base.Randomize(parameters);
			RandomizeUtility.RandomizeList(ref _listPeerStatuses, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountPeerStatuses));
			int rcPeer = CountPeerStatuses;
			if (0 < rcPeer) { // we do this because our randomization needs to associate peers with themselves
				// Peer IDs are made consecutive from the first one, e.g. a first PeerId of 40 with
				// three peers gives 40, 41 and 42.
				int iPeerId = _listPeerStatuses[0].PeerId;
				for (int iPeer = 0; iPeer < rcPeer; ++iPeer) {
					var peer = _listPeerStatuses[iPeer];
					peer.Parent = this;
					peer.PeerId = iPeerId + iPeer;
				}
			}
		}

		/// <summary>
		/// Reads this instance using the previously specified BinaryReader.
		/// </summary>
		public override void Read(BinaryReader r) {
			// The key, then machine name, status list and end marker must follow the order Write
			// uses.
			ReadKey(r);

			BinaryFileUtility.ReadVarString1(r, ref _syntheticMachineName);
			BinaryFileUtility.ReadList4(r, ref _listPeerStatuses);
			// Statuses read from the stream carry no parent, so each is linked back here; the list
			// may be null after ReadList4.
			_listPeerStatuses?.ForEach(x => x.Parent = this);  // point the parents to this
			BinaryFileUtility.ReadEndOfRecord(r);
		}

		/// <summary>
		/// Reads this instance's key using the previously specified BinaryReader.  Used by InfoBgpPeerStatusResultsData.
		/// </summary>
		/// <param name="r">The reader.</param>
		public void ReadKey(BinaryReader r) {
			// The key includes the base fields, so readers of only the key still consume the base
			// header first.
			base.Read(r);

			DivisionId = r.ReadInt32();
			Timestamp = BinaryFileUtility.ReadDateTime(r);
			SyntheticLocationId = r.ReadInt32();
		}

		public void Reset() => Clear();

		/// <summary>
		/// Writes this instance using the previously specified BinaryWriter.
		/// </summary>
		public override void Write(BinaryWriter w) {
			WriteKey(w);

			BinaryFileUtility.WriteVarString1(w, _syntheticMachineName);
			BinaryFileUtility.WriteList4(w, _listPeerStatuses);
			BinaryFileUtility.WriteEndOfRecord(w);
		}

		/// <summary>
		/// Writes this instance's key using the previously specified BinaryWriter.  Used by InfoBgpPeerStatusResultsData.
		/// </summary>
		/// <param name="w">The writer.</param>
		public void WriteKey(BinaryWriter w) {
			// The base fields lead the key, matching ReadKey.
			base.Write(w);

			w.Write(DivisionId);
			BinaryFileUtility.WriteDateTime(w, Timestamp);
			w.Write(SyntheticLocationId);
		}

	}
}
