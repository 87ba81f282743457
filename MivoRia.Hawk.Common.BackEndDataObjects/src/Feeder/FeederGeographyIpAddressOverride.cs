/*
 * Holds one override that ties an IP address, optionally scoped by client and division, to city,
 * state and country ids, an anycast flag and a change date. An instance is filled from an Entity
 * Framework row, by the parameterless or id constructors, or by the Read methods. Fields move to
 * and from JSON dictionaries under short keys, and the binary form writes the base header and then
 * BSON of the same data. PopulateStateAndCountry can later fill state and country ids from the
 * shared city and state lookup jobs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
	{
	public class FeederGeographyIpAddressOverride: BaseVersionedDataAutoMember
		, IEquatable<FeederGeographyIpAddressOverride>
		, IIsActive
		, IKey
		, IName
		, IRandomize
		{
		public const byte CurrentVersionValue = 1;

		public const string ClassName = "FeederGeographyIpAddressOverride";

		public const string RandomizeVersionKey = "FeederGeographyIpAddressOverride.Version";

		/// <summary>
		/// Short keys used by Write and Read; changing one makes previously written data unreadable
		/// under the new key.
		/// </summary>
		private const string JsonKeyid = "I";
		private const string JsonKeystatusActive = "A";
		private const string JsonKeyClientId = "CI";
		private const string JsonKeyDivisionId = "DI";
		private const string JsonKeyIpAddress = "IA";
		private const string JsonKeyIsAnycast = "AC";
		private const string JsonKeyCityId = "C";
		private const string JsonKeyStateId = "S";
		private const string JsonKeyCountryId = "CO";
		private const string JsonKeyChangeDate = "HD";

		private bool _isActive;
		private int? _clientId;
		private int? _divisionId;
		private string _ipAddress;
		private bool _isAnycast;
		private int? _cityId;
		private int? _stateId;
		private short? _countryId;
		private DateTime _changeDate;

		[AutoMember]
		[DataMember]
		public Int32 Id { get; set; }
		
		[AutoMember]
		[DataMember]
		public int? ClientId
			{
			get
				{
				return _clientId;
				}
			set
				{
				_clientId = value;
				}
			}

		[AutoMember]
		[DataMember]
		public int? DivisionId
			{
			get
				{
				return _divisionId;
				}
			set
				{
				_divisionId = value;
				}
			}

		[AutoMember]
		[DataMember]
		public string IpAddress
			{
			get
				{
				return _ipAddress;
				}
			set
				{
				_ipAddress = value;
				}
			}

		[AutoMember]
		[DataMember]
		public bool IsAnycast
			{
			get
				{
				return _isAnycast;
				}
			set
				{
				_isAnycast = value;
				}
			}

		[AutoMember]
		[DataMember]
		public int? CityId
			{
			get
				{
				return _cityId;
				}
			set
				{
				_cityId = value;
				}
			}

		[AutoMember]
		[DataMember]
		public int? StateId
			{
			get
				{
				return _stateId;
				}
			set
				{
				_stateId = value;
				}
			}

		[AutoMember]
		[DataMember]
		public short? CountryId
			{
			get
				{
				return _countryId;
				}
			set
				{
				_countryId = value;
				}
			}

		[AutoMember]
		[DataMember]
		public DateTime ChangeDate
			{
			get
				{
				return _changeDate;
				}
			set
				{
				_changeDate = value;
				}
			}

		public override byte CurrentVersion
			{
			get
				{
				return CurrentVersionValue;
				}
			}

		public override int DictionaryCapacity
			{
			get
				{
				return 7 + 4;
				}
			}

		/// <summary>
		/// Boxes Id, so two records with the same Id share a key.
		/// </summary>
		public Object Key
			{
			get
				{
				return Id;
				}
			}

		/// <summary>
		/// Unlike the other data properties, IsActive carries no AutoMember attribute.
		/// </summary>
		[DataMember]
		public bool IsActive
			{
			get
				{
				return _isActive;
				}
			set
				{
				_isActive = value;
				}
			}

		/// <summary>
		/// The IP address also serves as the display name.
		/// </summary>
		public String Name
			{
			get
				{
				return _ipAddress;
				}
			}

		#region Constructors
		public FeederGeographyIpAddressOverride()
			: base()
			{
			}

		public FeederGeographyIpAddressOverride(Int32 id)
			: base()
			{
			Id = id;
			}

		public FeederGeographyIpAddressOverride(MivoRia.Hawk.Common.DataObjectsEF.GeographyIpAddressOverride copyFrom)
			{
			Id = copyFrom.Id;
			// A status type id of 0 maps to active; any other value maps to inactive.
			_isActive = (copyFrom.StatusTypeId == 0);
			_clientId = copyFrom.ClientId;
			_divisionId = copyFrom.DivisionId;
			_ipAddress = copyFrom.IpAddress;
			_isAnycast = copyFrom.IsAnycast;
			_cityId = copyFrom.CityId;
			_stateId = copyFrom.StateId;
			_countryId = copyFrom.CountryId;
			_changeDate = copyFrom.ChangeDate;
			}

		public FeederGeographyIpAddressOverride(FeederGeographyIpAddressOverride copyFrom)
			: base(copyFrom)
			{
			}
		#endregion

		/// <summary>
		/// Delegates to the shared utility, passing this class's current version and randomize
		/// version key.
		/// </summary>
		public static IDictionary<String, RandomizeParameter> GetVersionParameters(byte version, IDictionary<String, RandomizeParameter> parameters)
			{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
			}

		public bool IsDataValid()
			{
			// A record needs a positive Id and a set change date; Read leaves ChangeDate at
			// DateTime.MinValue when its key is absent, so such a record fails here.
			return ((0 < Id) && !_changeDate.Equals(DateTime.MinValue));
			}

		public bool Equals(FeederGeographyIpAddressOverride other)
			{
			// Compares the members the shared utility treats as auto members.
			return ObjectUtility.AutoMemberEquals(this, other);
			}

		public override void Write(IDictionary<String, JsonObject> writer)
			{
			new JsonSerializationBuilder(writer)
				.AddEntry(JsonKeyid, Id, 0)
				.AddEntry(JsonKeystatusActive, _isActive, false)
				.AddEntry(JsonKeyClientId, _clientId)
				.AddEntry(JsonKeyDivisionId, _divisionId)
				.AddEntry(JsonKeyIpAddress, _ipAddress)
				.AddEntry(JsonKeyIsAnycast, _isAnycast)
				.AddEntry(JsonKeyCityId, _cityId)
				.AddEntry(JsonKeyStateId, _stateId)
				.AddEntry(JsonKeyCountryId, _countryId)
				.AddEntry(JsonKeyChangeDate, _changeDate)
				;
			}

		public override void Read(IDictionary<String, JsonObject> reader)
			{
			JsonDeserializer j = new JsonDeserializer(reader);

			// A missing id key keeps the current Id, while every other missing key resets its
			// field: false for the booleans, MinValue for the date.
			Id = j.GetInt(JsonKeyid, Id);
			_isActive = j.GetBool(JsonKeystatusActive, false);
			_clientId = j.GetIntNullable(JsonKeyClientId);
			_divisionId = j.GetIntNullable(JsonKeyDivisionId);
			_ipAddress = j.GetString(JsonKeyIpAddress);
			_isAnycast = j.GetBool(JsonKeyIsAnycast, false);
			_cityId = j.GetIntNullable(JsonKeyCityId);
			_stateId = j.GetIntNullable(JsonKeyStateId);
			_countryId = j.GetShortNullable(JsonKeyCountryId);
			_changeDate = j.GetDateTime(JsonKeyChangeDate, DateTime.MinValue);
			}

		public override void Write(BinaryWriter writer)
			{
			// The base header is written before the BSON body, and Read consumes them in the same
			// order, so the two methods must stay in step.
			base.Write(writer);
			JsonObject.WriteBson(this, writer, true);
			}

		public override void Read(BinaryReader reader)
			{
			base.Read(reader);
			JsonObject.ReadBson(this, reader);
			}

		/// <summary>
		/// Fills state and country ids from lookups when at least one of them is missing.
		/// </summary>
		public void PopulateStateAndCountry()
			{
			// The method returns early only when both ids are already set; one missing id is
			// enough to continue.
			if (_countryId.HasValue && _stateId.HasValue)
				return;

			FeederCountryStateCity city = null;

			// A city found by id overwrites both ids, even one already set; for example, with
			// CityId 5, StateId null and CountryId 3, both come from city 5.
			if (_cityId.HasValue)
				{
				// If the job instance is null, the null-conditional leaves city null and the state
				// lookup below runs instead.
				city = FeederCountryStateCityJob.Instance?[_cityId.Value];
				if (null != city)
					{
					_stateId = (int) city.StateId;
					_countryId = (short) city.CountryId;
					}
				}

			// The state lookup is a fallback: it runs only when no city was found and a state id
			// exists, and it sets only the country.
			if (null == city && _stateId.HasValue)
				{
				FeederCountryState state = FeederCountryStateJob.Instance?[_stateId.Value];
				if (null != state)
					_countryId = (short) state.CountryId;
				}
			}
		}
	}
