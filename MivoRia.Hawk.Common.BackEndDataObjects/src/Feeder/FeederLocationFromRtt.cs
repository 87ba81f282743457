/*
 * Holds one IP-address location record as a serializable data object, filled either from a
 * database LocationFromRtt entity or by copying another instance. Location fields are nullable ids
 * for continent, country, state and city, plus bit flags describing how the location was obtained.
 * The static description helpers resolve those ids to names through feeder job dictionaries and
 * turn them into monitor anchors, which the AutoMember attributes reference by method name.
 * Randomization fills members by their AutoMember rules, then clears geography for anycast
 * records.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[DataContract]
	[CPDataContract(AllowByteKeySerialization = false, ProtoContractContext = "Internal")]
	public class FeederLocationFromRtt : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederLocationFromRtt>, IKey, IName, IIsActive, IRandomize
	{
		private const string ClassName = "FeederLocationFromRtt";

		public const byte CurrentVersionValue = 1;

		public const string RandomizeVersionKey = "FeederLocationFromRtt.Version";

		/// <summary>
		/// ProtoMember numbers are the protobuf wire tags and do not follow declaration order, so
		/// changing one stops previously serialized data from mapping back to this property.
		/// </summary>
		[ProtoMember(10)]
		[AutoMember(RndHasValuePercentage = 90)]
		[DataMember]
		public AvailableContinent? ContinentId { get; set; }

		[ProtoMember(9)]
		[AutoMember(RndHasValuePercentage = 90, MonitorDisplayOverride = "GetCountryDesc")]
		[DataMember]
		public short? CountryId { get; set; }

		[ProtoMember(3)]
		[AutoMember(RndHasValuePercentage = 90, MonitorDisplayOverride = "GetCityDesc")]
		[DataMember]
		public int? CityId { get; set; }

		[ProtoMember(2)]
		[AutoMember]
		[DataMember]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Flags is excluded from randomization, so after Randomize it still holds whatever value
		/// it had before the call.
		/// </summary>
		[ProtoMember(4)]
		[AutoMember(DoRandomize = false)]
		[DataMember]
		public LocationFromRttFlags Flags { get; set; }

		[ProtoMember(1)]
		[AutoMember(RndMinValue = 1L)]
		[DataMember]
		public int Id { get; set; }

		[ProtoMember(5)]
		[AutoMember(RndHasValuePercentage = 100)]
		[DataMember]
		public string IpAddress { get; set; }

		[ProtoMember(6)]
		[AutoMember]
		[DataMember]
		public int KilometersFromBoundary { get; set; }

		[ProtoMember(8)]
		[AutoMember(RndHasValuePercentage = 90, MonitorDisplayOverride = "GetStateDesc")]
		[DataMember]
		public int? StateId { get; set; }

		[ProtoMember(7)]
		[AutoMember]
		[DataMember]
		public bool IsActive { get; set; }

		/// <summary>
		/// Each flag test masks one bit, so Flags = 9 makes IsAnycast and IsRouterHost true and the
		/// other three false.
		/// </summary>
		public bool IsAnycast => (Flags & LocationFromRttFlags.IsAnycast) > LocationFromRttFlags.None;

		public bool IsMatchedPrefix => (Flags & LocationFromRttFlags.IsMatchedPrefix) > LocationFromRttFlags.None;

		public bool IsMaxMind => (Flags & LocationFromRttFlags.IsMaxMind) > LocationFromRttFlags.None;

		public bool IsRouterHost => (Flags & LocationFromRttFlags.IsRouterHost) > LocationFromRttFlags.None;

		public bool IsTriangulation => (Flags & LocationFromRttFlags.IsTriangulation) > LocationFromRttFlags.None;

		/// <summary>
		/// Returns the literal 1 rather than CurrentVersionValue, and GetVersionParameters also
		/// passes a literal 1, so all three must be kept equal.
		/// </summary>
		public override byte CurrentVersion => 1;

		public object Key => Id;

		public override bool SerializeUsingProtobuf => true;

		public string Name => IpAddress;

		public FeederLocationFromRtt()
		{
		}

		public FeederLocationFromRtt(LocationFromRtt locationFromRtt)
		{
			// ContinentId is assigned only when the entity has one; otherwise it keeps its default
			// of null.
			if (locationFromRtt.ContinentId.HasValue)
			{
				ContinentId = (AvailableContinent)locationFromRtt.ContinentId.Value;
			}
			CountryId = locationFromRtt.CountryId;
			ChangeDate = locationFromRtt.ChangeDate;
			CityId = locationFromRtt.CityId;
			Flags = (LocationFromRttFlags)locationFromRtt.Flags;
			Id = locationFromRtt.Id;
			IpAddress = locationFromRtt.IpAddress;
			// Only a StatusTypeId of 0 counts as active; every other status maps to inactive.
			IsActive = locationFromRtt.StatusTypeId == 0;
			KilometersFromBoundary = locationFromRtt.KilometersFromBoundary;
			StateId = locationFromRtt.StateId;
		}

		public FeederLocationFromRtt(FeederLocationFromRtt locationFromRtt)
			: base(locationFromRtt)
		{
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, 1, RandomizeVersionKey);
		}

		public static string GetCityDesc(int? value)
		{
			return GetDesc(value, FeederCountryStateCityJob.Instance);
		}

		public static string GetCountryDesc(short? value)
		{
			return GetDesc(value, FeederCountryJob.Instance);
		}

		public static string GetStateDesc(int? value)
		{
			return GetDesc(value, FeederCountryStateJob.Instance);
		}

		/// <summary>
		/// Returns null for a missing id. Otherwise it looks up the name in the feeder dictionary
		/// and falls back to the number's text, so CityId 42 with no entry yields the anchor text
		/// "42". The key is widened to long for the anchor.
		/// </summary>
		private static string GetDesc<T, V>(T? value, DictionaryFeederJob<T, V> feederJob) where T : struct where V : class, IName, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, new()
		{
			if (value.HasValue)
			{
				DictionaryFeederJob<T, V> dictionaryFeederJob = feederJob;
				long longValue = Convert.ToInt64(value.Value);
				string anchorText = feederJob?[value.Value]?.Name;
				if (anchorText == null)
				{
					anchorText = value.Value.ToString();
				}
				return MonitorQuerySingleton.GetMonitorAnchor(dictionaryFeederJob, longValue, anchorText);
			}
			return null;
		}

		/// <summary>
		/// Copies the argument, not this instance, through the copy constructor.
		/// </summary>
		public object Clone(FeederLocationFromRtt locationFromRtt)
		{
			return new FeederLocationFromRtt(locationFromRtt);
		}

		public bool Equals(FeederLocationFromRtt locationFromRtt)
		{
			// Compares the AutoMember-marked properties rather than references.
			return ObjectUtility.AutoMemberEquals(this, locationFromRtt);
		}

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			// An anycast address has no single place, so all four location ids are cleared after
			// the base randomization has set them.
			if (IsAnycast)
			{
				CityId = null;
				StateId = null;
				CountryId = null;
				ContinentId = null;
			}
		}

		public bool IsDataValid()
		{
			// A record is valid only with a positive Id and a non-empty IpAddress; Id 0 fails
			// regardless of the address.
			if (Id > 0)
			{
				return !string.IsNullOrEmpty(IpAddress);
			}
			return false;
		}

		/// <summary>
		/// Values are distinct powers of two so several sources can be combined in one Flags value.
		/// </summary>
		[Flags]
		public enum LocationFromRttFlags
		{
			None = 0,
			IsAnycast = 1,
			IsTriangulation = 2,
			IsMaxMind = 4,
			IsRouterHost = 8,
			IsMatchedPrefix = 16
		}
	}
}
