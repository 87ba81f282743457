/*
 * Carries one push agent's BGP peer status results: a key of division, timestamp and synthetic
 * location, a machine name, and a list of peer status objects that point back to it through
 * Parent. It can deep-copy, randomize, compare and serialize itself. The binary form writes the
 * key through WriteKey, then the name, the list and an end-of-record marker, and Read consumes the
 * same fields in the same order. The copy constructor, Randomize and Read each set every listed
 * status's Parent to this object.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    // System Imports...
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;

    // Mivoria Component Imports...
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Interfaces.Core;
    // Hawk Imports...
    using Common;
    using Feeder;
    using Reporting;

    /// <summary>
    /// This is similar to 'BgpPeerStatusResults', except this class can be
    /// used to deliver results from the Push-Agents to the APIs, and this 
    /// class can serialize/deserialize itself, as well as randomize itself.
    /// </summary>
    [DataContract]
    public class BgpPeerStatusResultsData : BaseVersionedDataAutoMember, IResultsData, IComparable<BgpPeerStatusResultsData>, IEquatable<BgpPeerStatusResultsData>
    {
        public const byte CurrentVersionValue = 1;
        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        public const string ClassName = nameof(BgpPeerStatusResultsData);
        public const string RandomizeCountPeerStatusesKey = ClassName + ".CountPeerStatuses";
        /// <summary>
        /// Randomize passes this to RandomizeUtility.RandomInt to choose how many peer statuses to
        /// generate.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountPeerStatuses = new RandomizeParameter(RandomizeCountPeerStatusesKey, 1, 10);

        /// <summary>
        /// This property has no DataMember attribute and is not touched by the copy constructor,
        /// Read or Write, so its value does not carry over through a copy or a binary round trip.
        /// </summary>
        public Results ResultsObject { get; set; }

        /// <summary>
        /// MonitorDisplayOverride names GetDivisionMonitorContent as a string, so renaming that
        /// method means updating this attribute as well.
        /// </summary>
        [AutoMember(RndMinValue = 1, MonitorDisplayOverride = "GetDivisionMonitorContent")]
        [DataMember]
        public int DivisionId { get; set; }

        [DataMember]
        [AutoMember(MonitorDisplayOverride = "GetSyntheticLocationMonitorContent")]
        public int SyntheticLocationId { get; set; }
        
        string _syntheticMachineName;
        [DataMember]
        [AutoMember]
        public string SyntheticMachineName
        {
            get { return _syntheticMachineName; }
            // SetMember is given a 64-character limit and the truncate-and-debug-log option for
            // longer values.
            set { ConfigParameter.SetMember(ref _syntheticMachineName, value, 64, ClassName + ".SyntheticMachineName", ConfigParameter.SetMemberOptions.TruncateAndDebugLogTruncatedValue); }
        }

        [DataMember]
        [AutoMember]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// The list starts empty, so a new object, and a copy of an object with no statuses, both
        /// hold an empty list rather than null.
        /// </summary>
        List<BgpPushPeerStatusData> _listPeerStatuses = new List<BgpPushPeerStatusData>();

        [DataMember]
        public List<BgpPushPeerStatusData> ListPeerStatuses
        {
            get { return _listPeerStatuses; }
            // A null assignment clears the current list in place instead of storing null. Any
            // other list is stored by reference, and its items' Parent values are left as they
            // were.
            set
            {
                if (value == null)
                    _listPeerStatuses.Clear();
                else
                    _listPeerStatuses = value;
            }
        }

        /// <summary>
        /// The null check also covers the field being replaced through ref by ReadList4 or
        /// RandomizeList, which bypass the setter.
        /// </summary>
        public int CountPeerStatuses => _listPeerStatuses?.Count ?? 0;

        /* ################################################################
         * Constructors...
         */
        public BgpPeerStatusResultsData()
        {
        }

        public BgpPeerStatusResultsData(BgpPeerStatusResultsData copyFrom) : base(copyFrom)
        {
            Timestamp = copyFrom.Timestamp;
            DivisionId = copyFrom.DivisionId;
            SyntheticLocationId = copyFrom.SyntheticLocationId;
            // The field is copied directly, so the 64-character limit in the setter is not applied
            // again.
            _syntheticMachineName = copyFrom._syntheticMachineName;

            var count = copyFrom.CountPeerStatuses;
            if (0 < count)
            {
                // Each status is copied into a new BgpPushPeerStatusData whose Parent is the new
                // object, so the copy holds no status instance from the source.
                _listPeerStatuses = new List<BgpPushPeerStatusData>(count);
                foreach (var peerStatus in copyFrom._listPeerStatuses)
                {
                    var parentCopy = new BgpPushPeerStatusData(peerStatus)
                    {
                        Parent = this
                    };

                    _listPeerStatuses.Add(parentCopy);
                }
            }
        }
        
        /// <summary>
        /// Return the input-parameters for the given version 'version' (if any), plus the input-parameter objects
        /// for the classes encapsulated in this one).
        /// </summary>
        /// <param name="version">The version to get the input parameters of.</param>
        /// <param name="parameters">The input-parameters of the version is added to this list.</param>
        /// <returns>The input-parameter objects specific for the given version (if any), else NULL.</returns>
        public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, ClassName + ".Version");
        }

        public override object Clone()
        {
            return new BgpPeerStatusResultsData(this);
        }

        public int CompareTo(BgpPeerStatusResultsData other)
        {
            // Orders by DivisionId, then Timestamp, then SyntheticLocationId. For example, two
            // results in division 3 sort by time, and only when their times are equal do their
            // location ids decide.
            var r = DivisionId.CompareTo(other.DivisionId);

            if (r == 0)
            {
                r = Timestamp.CompareTo(other.Timestamp);
                if (r == 0)
                {
                    r = SyntheticLocationId.CompareTo(other.SyntheticLocationId);
                }
            }
            
            return r;
        }

        public bool Equals(BgpPeerStatusResultsData other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        public string GetDivisionMonitorContent()
        {
            return MonitorQuerySingleton.GetMonitorAnchor(ReportFeederDivisionJob.Instance, DivisionId);
        }

        public string GetSyntheticLocationMonitorContent()
        {
            return MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederSyntheticLocationJob.Instance, SyntheticLocationId);
        }


        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // RandomizeList fills the list using a length drawn from RandomizeCountPeerStatuses.
            // The items are then given this object as Parent, and their PeerIds are renumbered
            // upward from the first item's id. With three items whose first PeerId is 40, the ids
            // become 40, 41 and 42.
            RandomizeUtility.RandomizeList(ref _listPeerStatuses, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountPeerStatuses), true);
            var count = CountPeerStatuses;
            if (0 < count)
            {
                var baseCpsId = _listPeerStatuses[0].PeerId;
                for (int i = 0; i < count; i++)
                {
                    var cps = _listPeerStatuses[i];
                    cps.Parent = this;
                    cps.PeerId = baseCpsId + i;
                }
            }
        }

        /// <summary>
        /// Read the object's data from the given 'r'.
        /// </summary>
        /// <param name="r">Read the object's data from here.</param>
        public override void Read(BinaryReader r)
        {
            // ReadKey comes first because Write calls WriteKey first. A change to the field order
            // in either method has to be mirrored in the other.
            ReadKey(r);

            BinaryFileUtility.ReadVarString1(r, ref _syntheticMachineName);

            // BGP...
            BinaryFileUtility.ReadList4(r, ref _listPeerStatuses);
            // Links each loaded status back to this object. The null check covers the case where
            // ReadList4 left the list null.
            _listPeerStatuses?.ForEach(x => x.Parent = this);

            // Done...
            BinaryFileUtility.ReadEndOfRecord(r);
        }

        /// <summary>
        /// Reads the base versioned data, then DivisionId as int, Timestamp through
        /// BinaryFileUtility, and SyntheticLocationId as int, which is the order WriteKey writes
        /// them.
        /// </summary>
        public void ReadKey(BinaryReader r)
        {
            // The data...
            base.Read(r);
            DivisionId = r.ReadInt32();
            Timestamp = BinaryFileUtility.ReadDateTime(r);
            SyntheticLocationId = r.ReadInt32();
        }

        public void Reset()
        {
            Clear();
        }

        public override void Write(BinaryWriter w)
        {
            WriteKey(w);

            BinaryFileUtility.WriteVarString1(w, _syntheticMachineName);

            // BGP...
            BinaryFileUtility.WriteList4(w, _listPeerStatuses);

            // Read consumes this marker through ReadEndOfRecord after the list.
            BinaryFileUtility.WriteEndOfRecord(w);
        }

        public void WriteKey(BinaryWriter w)
        {
            // The data...
            base.Write(w);
            w.Write(DivisionId);
            BinaryFileUtility.WriteDateTime(w, Timestamp);
            w.Write(SyntheticLocationId);
        }
    }
}
