/*
 * Defines the feed record for a client ASN, keyed and ordered by its number, and the feeder job
 * that sends these records to the log servers' BGP feed. A record is built from a ClientAsn row by
 * copying only Asn and ChangeDate, and it is valid only when Asn is positive. After the job
 * writes, DoPostWork collapses the job's list so that each Asn appears once, merging the
 * ChangeDate of every later duplicate into the first one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using ProtoBuf;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[DataContract(Namespace = "mivoria.com")]
	[CPDataContract(ProtoContractContext = CPProtoBufContext.Internal, AllowProtoBufSerialization = true, AllowByteKeySerialization = false)]
	[ProtoBuf.ProtoContract]
	public class FeederClientAsn : BaseVersionedDataAutoMember, IDataValidator, IComparable<FeederClientAsn>, IEquatable<FeederClientAsn>, IKey
	{
		public const string ClassName = "FeederClientAsn";
		public const byte CurrentVersionValue = 1;

		[AutoMember(RndMinValue = 1)]
		[DataMember]
		[ProtoBuf.ProtoMember(1)]
		public int Asn { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoBuf.ProtoMember(2)]
		public DateTime ChangeDate { set; get; }

		public override bool SerializeUsingProtobuf => true;

		public override byte CurrentVersion => CurrentVersionValue;

		public object Key => Asn;

		public FeederClientAsn()
		{
		}

		public FeederClientAsn(ClientAsn data)
		{
			Asn = data.Asn;
			ChangeDate = data.ChangeDate;
		}

		public FeederClientAsn(FeederClientAsn copyFrom) : base(copyFrom)
		{
		}

		public int CompareTo(FeederClientAsn other)
		{
			return this.Asn.CompareTo(other.Asn);
		}

		public bool Equals(FeederClientAsn other)
		{
			return this.AutoMemberEquals(other);
		}

		public bool IsDataValid()
		{
			return (this.Asn > 0);
		}
	}
	public class FeederClientAsnJob : FeederGenericJob<int, FeederClientAsn, ClientAsn>
	{
		public const string ClassName = "FeederClientAsnJob";

		public static FeederClientAsnJob Instance { get; private set; }

		public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed => FeederMachineJob.SendToMachineFlags.LogServersBgp;

		public FeederClientAsnJob()
			: base(false)
		{
			// Deleted items are not fed by this job.
			this.AllowDeletedItemFeeds = false;
		}

		protected override void DoPostWork(bool didWriting)
		{
			var countItems = base.CountList;
			// There is nothing to collapse if this run wrote nothing or the list is empty, and the
			// timer is never started in that case.
			if ((!didWriting) || (countItems == 0))
			{
				return;
			}

			var timer = new LoggerTimer(Log);

			var dicUnique = new Dictionary<int, FeederClientAsn>(countItems);
			var listUnique = new List<FeederClientAsn>(countItems);
			var numberOfDuplicates = 0;
			// A single pass keeps first-seen order: for Asn values 7, 9, 7 the result holds the
			// first 7 and then the 9, with numberOfDuplicates = 1.
			for (var i = 0; i < countItems; i++)
			{
				var asn = _list[i];
				var key = asn.Asn;
				FeederClientAsn asnInDic;
				if (!dicUnique.TryGetValue(key, out asnInDic))
				{
					asnInDic = asn;
					dicUnique.Add(key, asnInDic);
					listUnique.Add(asnInDic);
				}
				else
				{
					// The kept instance is changed in place, so its ChangeDate takes in the
					// ChangeDate of each later duplicate through DateTimeUtility.Max.
					asnInDic.ChangeDate = DateTimeUtility.Max(asnInDic.ChangeDate, asn.ChangeDate);
					numberOfDuplicates++;
				}
			}

			// The job's list is replaced as a whole, so later readers of _list see only the unique
			// records.
			_list = listUnique;


			timer.Counter = listUnique.Count;
			if (0 < numberOfDuplicates)
			{
				// The suffix is added only when something was merged, so a clean run logs just the
				// count.
				timer.Suffix = $"duplicates={numberOfDuplicates:n0}";
			}
			timer.Stop();
		}
	}
}
