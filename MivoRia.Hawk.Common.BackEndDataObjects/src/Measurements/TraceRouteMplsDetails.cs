#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	/// Header version: 1.
	/// Header Version 2 added MplsLabelLsr - not read correctly from binary. Abandoned.

	/// Header example: "TraceRouteMplsDetails.1.2.amount.16,heroes skies second 3""		
	/// Runtime example: "TraceRouteMplsDetails.1.2.amount.1,""

	/// Exchanged with applications: JSON
	/// </summary>
	[DataContract]
	[Serializable]
	public class TraceRouteMplsDetails : BaseVersionedDataAutoMember,
		IEquatable<TraceRouteMplsDetails>,
		IKey
	{
		#region constants

		public const byte CurrentVersionValue = 1;


		/// <summary>
		/// The array holds a version entry plus five fields: Mpls, CountHops, CountPackets,
		/// CountPacketsSuccess and TotalRoundTripTime.
		/// </summary>
		private const int JsonSizeV1 = 1 + 5; // version + fields. Checked by OutputAssert.CheckBinaryJsonSize

		#endregion

		// JsonSize: public for OutputAssert.CheckBinaryJsonSize 
		// Formula:
		// 			Needed to be updated in Read(), Write() and all the fields are represented in json as even objects (1)
		// 			For object fields: do not update (0) for primitives and strings
		// 			For simple collections of primitive, like List<int> _listInt, update by adding the max size of list (2)
		// 			For simple dictionaries with primitive values, update by adding the max size of dictionary (2)
		[DataMember]
		[AutoMember]
		public int CountHops { get; set; } // this is the value from the Aggregation Key!

		[DataMember]
		[AutoMember]
		public int CountPackets { get; set; }

		[DataMember]
		[AutoMember]
		public int CountPacketsSuccess { get; set; }

		[DataMember]
		[AutoMember(RndHasValuePercentage = 100, DoMonitorPivoted = false)]
		public string Mpls { get; set; } // this is the value from the Aggregation Key!

		[DataMember]
		[AutoMember]
		public long TotalRoundTripTime { get; set; }


		/// <summary>
		/// This value is derived from the packet counts. For example, 10 packets with 8 successes
		/// gives 20%. The setter discards values so that deserializing does not overwrite it.
		/// </summary>
		[DataMember]
		public double PacketLossPct
		{
			get
			{
				return MathUtility.GetPercentage(CountPackets - CountPacketsSuccess, CountPackets);
			}
			set
			{
			} // this is empty because it should be readonly so not to transfer across distributed store layers
		}

		/// <summary>
		/// This is the mean round-trip time over successful packets only. For example, a total of
		/// 90 over 3 successes gives 30. With no successes it is null.
		/// </summary>
		[DataMember]
		public double? RoundTripTime
		{
			get
			{
				return
					CountPacketsSuccess <= 0 ? (double?)null : TotalRoundTripTime / (double)CountPacketsSuccess;
			}
			set
			{
			} // this is empty because it should be readonly so not to transfer across distributed store layers
		}

		public override byte CurrentVersion => CurrentVersionValue;
		/// <summary>
		/// The Mpls string is the key, so details are matched and aggregated per MPLS value.
		/// </summary>
		public object Key => Mpls;
		public int JsonSize => JsonSizeV1;

		public TraceRouteMplsDetails()
		{
		}

		public TraceRouteMplsDetails(string mpls)
		{
			Mpls = mpls;
		}

		/// <summary>
		/// The base constructor does the copying, and no fields are assigned here.
		/// </summary>
		public TraceRouteMplsDetails(TraceRouteMplsDetails other) : base(other)
		{
		}


		/// <summary>
		/// A null or empty input gives null rather than an empty dictionary.
		/// </summary>
		public static Dictionary<string, int> GetDictionaryMplsToCountHopsFromDetails(
			Dictionary<string, TraceRouteMplsDetails> dictionary)
		{
			var count = dictionary?.Count ?? 0;
			if (0 == count)
			{
				return null;
			}
			var result = new Dictionary<string, int>(count);
			foreach (var p in dictionary)
			{
				result[p.Key] = p.Value.CountHops;
			}
			return result;
		}

		/// <summary>
		/// A null or empty input gives null. Each entry is rebuilt with only Mpls and CountHops, so
		/// the packet and time fields start at zero.
		/// </summary>
		public static Dictionary<string, TraceRouteMplsDetails> GetDictionaryDetailsFromMplsToCountHops(
			Dictionary<string, int> dictionary)
		{
			var count = dictionary?.Count ?? 0;
			if (0 == count)
			{
				return null;
			}
			var result = new Dictionary<string, TraceRouteMplsDetails>(count);
			foreach (var p in dictionary)
			{
				result[p.Key] = new TraceRouteMplsDetails(p.Key) { CountHops = p.Value };
			}
			return result;
		}

		#region Monitor

		public override string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			return HtmlUtility.Table() +
			       HtmlUtility.Tr() +
			       HtmlUtility.Th() + "Mpls" + HtmlUtility.ThEnd() +
			       AutoMonitorUtility.GetMonitorHeaderPivoted(this, format, false, true);
		}

		public override string GetMonitorContentPivoted(MonitorFormat format)
		{
			return HtmlUtility.Tr() +
			       HtmlUtility.Td() + Mpls + HtmlUtility.TdEnd() +
			       AutoMonitorUtility.GetMonitorContentPivoted(this, format, false, true);
		}

		#endregion

		#region Comparable

		/// <summary>
		/// Returns if this and the other mplsDetails are equal.
		/// It is used in unit test only
		/// </summary>
		public bool Equals(TraceRouteMplsDetails other)
		{
			return ObjectUtility.AutoMemberEquals(this, other);
		}

		#endregion

		#region IO

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			// Mpls is written first, and this order must match Read.
			BinaryFileUtility.WriteVarString1(writer, Mpls);
			writer.Write(CountHops);
			writer.Write(CountPackets);
			writer.Write(CountPacketsSuccess);
			writer.Write(TotalRoundTripTime);

			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			string mpls = null;
			BinaryFileUtility.ReadVarString1(reader, ref mpls);
			Mpls = mpls;
			CountHops = reader.ReadInt32();
			CountPackets = reader.ReadInt32();
			CountPacketsSuccess = reader.ReadInt32();
			TotalRoundTripTime = reader.ReadInt64();

			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		public void Write(out JsonObject json)
		{
			var values = new List<JsonObject>(JsonSizeV1);
			var version = Version;
			values.Add(new JsonObject(version));
			values.Add(new JsonObject(Mpls));
			values.Add(new JsonObject(CountHops));
			values.Add(new JsonObject(CountPackets));
			values.Add(new JsonObject(CountPacketsSuccess));
			values.Add(new JsonObject(TotalRoundTripTime));

			json = new JsonObject(values);
		}

		public void Read(JsonObject reader)
		{
			reader.ValidateArray(JsonSizeV1);
			var values = reader.ArrayObject;
			var i = 0;
			Version = (byte)values[i++].IntegerObject;
			// The array is checked a second time against JsonSize, which equals JsonSizeV1.
			reader.ValidateArray(JsonSize);
			Mpls = values[i++].StringObject;
			CountHops = (int)values[i++].IntegerObject;
			CountPackets = (int)values[i++].IntegerObject;
			CountPacketsSuccess = (int)values[i++].IntegerObject;
			TotalRoundTripTime = values[i++].IntegerObject;
		}

		#endregion

		/// <summary>
		/// Each call counts as one hop. Every round-trip entry counts as a packet, but only entries
		/// with a value count as successes and add to the time.
		/// </summary>
		public void Update(IPingProperties ping)
		{
			CountHops++;
			var roundTimeTimes = ping.GetRoundTripTimes();
			var count = roundTimeTimes?.Count ?? 0;
			if (0 < count)
			{
				CountPackets += count;
				foreach (var roundTripTime in roundTimeTimes)
				{
					if (roundTripTime.HasValue)
					{
						CountPacketsSuccess++;
						TotalRoundTripTime += roundTripTime.Value;
					}
				}
			}
		}

		/// <summary>
		/// All counts and the time total are summed, so the derived loss and mean time reflect the
		/// combined totals. Mpls is kept as it was.
		/// </summary>
		public void Aggregate(TraceRouteMplsDetails mplsDetails)
		{
			CountHops += mplsDetails.CountHops;
			CountPackets += mplsDetails.CountPackets;
			CountPacketsSuccess += mplsDetails.CountPacketsSuccess;
			TotalRoundTripTime += mplsDetails.TotalRoundTripTime;
		}
	}
}
