/*
 * Holds the location record for one IP address. A record has a definite point, the ids of the
 * nearest city, state, country and continent, up to three possible points each with a radius, an
 * anycast flag and a change date. Copies go to and from the SQL-side IpAddressLocation, and Clone
 * uses the copy constructor. The binary Write puts the versioned base data first and then the
 * byte-keyed body, and the binary Read takes them back in the same order. The byte-keyed Read and
 * Write map each property to a fixed byte key. Randomize fills an instance for tests from named,
 * overridable parameters, and GetMonitorContent renders it as HTML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// The instance is identified through IKey by its Id and named through IName by its IpAddress
    /// string, so callers that key or label records see these two properties.
    /// </summary>
    public class FeederIpAddressLocation : BaseVersionedData, ICloneable, IEquatable<FeederIpAddressLocation>, IJsonReaderWriterByteDictionary, IKey, IName, IRandomize
	{
		public const string ClassName = "FeederIpAddressLocation";

		/// <summary>
		/// Returned by CurrentVersion, used as the value of the randomize version parameter, and
		/// passed to RandomizeUtility.GetVersionParameters as the current version.
		/// </summary>
		public const byte CurrentVersionValue = 1;

		public int Id { get; set; }

		public string IpAddress { get; set; }

		/// <summary>
		/// The definite point is null when unknown; HasValidLocation tests only DefiniteLatitude,
		/// and the monitor view shows the point only when both halves are set.
		/// </summary>
		public float? DefiniteLatitude { get; set; }

		public float? DefiniteLongitude { get; set; }

		/// <summary>
		/// The nearest ids form a chain in Randomize: a city id is drawn only when a state id is
		/// drawn, a state only with a country, and a country only with a continent.
		/// </summary>
		public int? NearestCityId { get; set; }

		public int? NearestStateId { get; set; }

		public int? NearestCountryId { get; set; }

		public byte? NearestContinentId { get; set; }

		/// <summary>
		/// Each possible location is a latitude, longitude and radius triple; the monitor labels
		/// the radius in km, and HasValidLocation compares PossibleRadius1 with a 500 km limit.
		/// </summary>
		public float? PossibleLatitude1 { get; set; }

		public float? PossibleLongitude1 { get; set; }

		public float? PossibleRadius1 { get; set; }

		public float? PossibleLatitude2 { get; set; }

		public float? PossibleLongitude2 { get; set; }

		public float? PossibleRadius2 { get; set; }

		public float? PossibleLatitude3 { get; set; }

		public float? PossibleLongitude3 { get; set; }

		public float? PossibleRadius3 { get; set; }

		public bool IsAnycast { get; set; }

		/// <summary>
		/// The monitor view labels this value as UTC.
		/// </summary>
		public DateTime ChangeDate { get; set; }

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

		public const string RandomizeVersionKey = "FeederIpAddressLocation.Version";

		/// <summary>
		/// The bounds 1 and 2400 are handed to RandomizeUtility.RandomDateTime as given.
		/// </summary>
		private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 2400);

		public const string RandomizeChangeDateKey = "FeederIpAddressLocation.ChangeDate";

		private static readonly RandomizeParameter RandomizeCityId = new RandomizeParameter(RandomizeCityIdKey, 1, 500000);

		public const string RandomizeCityIdKey = "FeederIpAddressLocation.CityId";

		private static readonly RandomizeParameter RandomizeContinentId = new RandomizeParameter(RandomizeContinentIdKey, 1, 6);

		public const string RandomizeContinentIdKey = "FeederIpAddressLocation.ContinentId";

		private static readonly RandomizeParameter RandomizeCountryId = new RandomizeParameter(RandomizeCountryIdKey, 1, 270);

		public const string RandomizeCountryIdKey = "FeederIpAddressLocation.CountryId";

		private static readonly RandomizeParameter RandomizeHasDefiniteLatitudeLongitude = new BooleanRandomizeParameter(RandomizeHasDefiniteLatitudeLongitudeKey, 50); //50% chance we have a definite location

		public const string RandomizeHasDefiniteLatitudeLongitudeKey = "FeederIpAddressLocation.HasDefiniteLatitudeLongitude";

		private static readonly RandomizeParameter RandomizeHasNearestCity = new BooleanRandomizeParameter(RandomizeHasNearestCityKey, 25); //25% chance to have a nearest city, then we have one of all of the nearest locations

		public const string RandomizeHasNearestCityKey = "FeederIpAddressLocation.HasNearestCity";

		private static readonly RandomizeParameter RandomizeHasNearestContinent = new BooleanRandomizeParameter(RandomizeHasNearestContinentKey, 75); //75% chance to have a nearest continent

		public const string RandomizeHasNearestContinentKey = "FeederIpAddressLocation.HasNearestContinent";

		private static readonly RandomizeParameter RandomizeHasNearestCountry = new BooleanRandomizeParameter(RandomizeHasNearestCountryKey, 50); //50% chance to have a nearest country

		public const string RandomizeHasNearestCountryKey = "FeederIpAddressLocation.HasNearestCountry";

		private static readonly RandomizeParameter RandomizeHasNearestState = new BooleanRandomizeParameter(RandomizeHasNearestStateKey, 25); //25% chance to have a nearest state

		public const string RandomizeHasNearestStateKey = "FeederIpAddressLocation.HasNearestState";

		private static readonly RandomizeParameter RandomizeHasPossibleLatitudeLongitude1 = new BooleanRandomizeParameter(RandomizeHasPossibleLatitudeLongitude1Key, 50); //50% chance we have a possible location 1

		public const string RandomizeHasPossibleLatitudeLongitude1Key = "FeederIpAddressLocation.HasPossibleLatitudeLongitude1";

		private static readonly RandomizeParameter RandomizeHasPossibleLatitudeLongitude2 = new BooleanRandomizeParameter(RandomizeHasPossibleLatitudeLongitude2Key, 50); //50% chance we have a possible location 2

		public const string RandomizeHasPossibleLatitudeLongitude2Key = "FeederIpAddressLocation.HasPossibleLatitudeLongitude2";

		private static readonly RandomizeParameter RandomizeHasPossibleLatitudeLongitude3 = new BooleanRandomizeParameter(RandomizeHasPossibleLatitudeLongitude3Key, 50); //50% chance we have a possible location 3

		public const string RandomizeHasPossibleLatitudeLongitude3Key = "FeederIpAddressLocation.HasPossibleLatitudeLongitude3";

		private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 1000);

		public const string RandomizeIdKey = "FeederIpAddressLocation.Id";

		private static readonly RandomizeParameter RandomizeIsAnycast = new BooleanRandomizeParameter(RandomizeIsAnycastKey, 10);

		public const string RandomizeIsAnycastKey = "FeederIpAddressLocation.IsAnycast";

		/// <summary>
		/// The latitude bounds are -89 and 89, and the longitude bounds below are -179 and 179, so
		/// generated points keep one degree away from the poles and the antimeridian.
		/// </summary>
		private static readonly RandomizeParameter RandomizeLatitude = new RandomizeParameter(RandomizeLatitudeKey, -90 + 1, 90 - 1);

		public const string RandomizeLatitudeKey = "FeederIpAddressLocation.Latitude";

		private static readonly RandomizeParameter RandomizeLongitude = new RandomizeParameter(RandomizeLongitudeKey, -180 + 1, 180 - 1);

		public const string RandomizeLongitudeKey = "FeederIpAddressLocation.Longitude";

		/// <summary>
		/// Radii are drawn between 0 and 10000, so only part of the generated first possibilities
		/// fall under the 500 km limit used by HasValidLocation.
		/// </summary>
		private static readonly RandomizeParameter RandomizeRadius = new RandomizeParameter(RandomizeRadiusKey, 0, 10000);

		public const string RandomizeRadiusKey = "FeederIpAddressLocation.Radius";

		private static readonly RandomizeParameter RandomizeStateId = new RandomizeParameter(RandomizeStateIdKey, 1, 50); 

		public const string RandomizeStateIdKey = "FeederIpAddressLocation.StateId";

		/// <summary>
		/// Read and Write use the same constant for each property, so a value is read back from the
		/// key it was written under. The keys must stay unique, and renumbering them would map
		/// dictionaries written earlier onto the wrong properties.
		/// </summary>
		private const byte ByteKeyId = 1;

		private const byte ByteKeyIpAddress = 2;

		private const byte ByteKeyDefiniteLatitude = 3;

		private const byte ByteKeyDefiniteLongitude = 4;

		private const byte ByteKeyNearestCityId = 5;

		private const byte ByteKeyNearestStateId = 6;

		private const byte ByteKeyNearestCountryId = 7;

		private const byte ByteKeyNearestContinentId = 8;

		private const byte ByteKeyPossibleLatitude1 = 9;

		private const byte ByteKeyPossibleLongitude1 = 10;

		private const byte ByteKeyPossibleRadius1 = 11;

		private const byte ByteKeyPossibleLatitude2 = 12;

		private const byte ByteKeyPossibleLongitude2 = 13;

		private const byte ByteKeyPossibleRadius2 = 14;

		private const byte ByteKeyPossibleLatitude3 = 15;

		private const byte ByteKeyPossibleLongitude3 = 16;

		private const byte ByteKeyPossibleRadius3 = 17;

		private const byte ByteKeyChangeDate = 18;

		private const byte ByteKeyIsAnycast = 19;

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
				return 17;
			}
		}

		/// <summary>
		/// Boxes the integer Id, so two keys compare equal by value through object.Equals but not
		/// by reference.
		/// </summary>
		public object Key
		{
			get { return Id; }
		}

		public string Name
		{
			get
			{
				return IpAddress;
			}
		}

		/// <summary>
		/// True only when a nearest city id exists and either a definite latitude exists or the
		/// first possible radius is under 500 km. For example, city 42 with no definite point and
		/// PossibleRadius1 = 120 gives true, PossibleRadius1 = 500 gives false because the test is
		/// strict, and no city id gives false whatever the points are. Possibilities 2 and 3 are
		/// never consulted.
		/// </summary>
		public bool HasValidLocation
		{
			get
			{
				if (NearestCityId.HasValue)
				{
					if (DefiniteLatitude != null)
					{
						return true;
					}
					if (PossibleRadius1.HasValue && PossibleRadius1.Value < MaxRadiusKmToReportPossibleCity)
					{
						return true;
					}
				}
				return false;
			}
		}

		public FeederIpAddressLocation()
		{
			
		}

		/// <summary>
		/// Copies each of the 19 properties one by one. They are all value types or immutable
		/// strings, so the copy shares nothing that either side can change. A null copyFrom throws
		/// on the first access.
		/// </summary>
		public FeederIpAddressLocation(FeederIpAddressLocation copyFrom)
		{
			Id = copyFrom.Id;
			IpAddress = copyFrom.IpAddress;
			DefiniteLatitude = copyFrom.DefiniteLatitude;
			DefiniteLongitude = copyFrom.DefiniteLongitude;
			NearestCityId = copyFrom.NearestCityId;
			NearestStateId = copyFrom.NearestStateId;
			NearestCountryId = copyFrom.NearestCountryId;
			NearestContinentId = copyFrom.NearestContinentId;
			PossibleLatitude1 = copyFrom.PossibleLatitude1;
			PossibleLongitude1 = copyFrom.PossibleLongitude1;
			PossibleRadius1 = copyFrom.PossibleRadius1;
			PossibleLatitude2 = copyFrom.PossibleLatitude2;
			PossibleLongitude2 = copyFrom.PossibleLongitude2;
			PossibleRadius2 = copyFrom.PossibleRadius2;
			PossibleLatitude3 = copyFrom.PossibleLatitude3;
			PossibleLongitude3 = copyFrom.PossibleLongitude3;
			PossibleRadius3 = copyFrom.PossibleRadius3;
			ChangeDate = copyFrom.ChangeDate;
			IsAnycast = copyFrom.IsAnycast;
		}

		/// <summary>
		/// Field-for-field inverse of ToSqlIpAddressLocation; any property added to either class
		/// must be added to both mappings, the copy constructor, Equals and both serializers.
		/// </summary>
		public FeederIpAddressLocation(Hawk.Common.DataObjects.IpAddressLocation data)
		{
			Id = data.Id;
			IpAddress = data.IpAddress;
			DefiniteLatitude = data.DefiniteLatitude;
			DefiniteLongitude = data.DefiniteLongitude;
			NearestCityId = data.NearestCityId;
			NearestStateId = data.NearestStateId;
			NearestCountryId = data.NearestCountryId;
			NearestContinentId = data.NearestContinentId;
			PossibleLatitude1 = data.PossibleLatitude1;
			PossibleLongitude1 = data.PossibleLongitude1;
			PossibleRadius1 = data.PossibleRadius1;
			PossibleLatitude2 = data.PossibleLatitude2;
			PossibleLongitude2 = data.PossibleLongitude2;
			PossibleRadius2 = data.PossibleRadius2;
			PossibleLatitude3 = data.PossibleLatitude3;
			PossibleLongitude3 = data.PossibleLongitude3;
			PossibleRadius3 = data.PossibleRadius3;
			ChangeDate = data.ChangeDate;
			IsAnycast = data.IsAnycast;
		}

		/// <summary>
		/// Delegates to RandomizeUtility with this class's current version and version key, so
		/// callers need not know either constant.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Returns a new instance built by the copy constructor, so the result is a separate object
		/// with equal property values.
		/// </summary>
		public object Clone()
		{
			return new FeederIpAddressLocation(this);
		}

		/// <summary>
		/// Starts with base.Equals and then compares every property. The nullable Equals treats two
		/// nulls as equal and null against a value as unequal. Floats are compared exactly, so 1.0f
		/// and 1.0000001f differ.
		/// </summary>
		public bool Equals(FeederIpAddressLocation other)
		{
			return base.Equals(other)
			       && Id.Equals(other.Id)
			       && string.Equals(IpAddress, other.IpAddress)
			       && DefiniteLatitude.Equals(other.DefiniteLatitude)
			       && DefiniteLongitude.Equals(other.DefiniteLongitude)
			       && NearestCityId.Equals(other.NearestCityId)
			       && NearestStateId.Equals(other.NearestStateId)
			       && NearestCountryId.Equals(other.NearestCountryId)
			       && NearestContinentId.Equals(other.NearestContinentId)
			       && PossibleLatitude1.Equals(other.PossibleLatitude1)
			       && PossibleLongitude1.Equals(other.PossibleLongitude1)
			       && PossibleRadius1.Equals(other.PossibleRadius1)
			       && PossibleLatitude2.Equals(other.PossibleLatitude2)
			       && PossibleLongitude2.Equals(other.PossibleLongitude2)
			       && PossibleRadius2.Equals(other.PossibleRadius2)
			       && PossibleLatitude3.Equals(other.PossibleLatitude3)
			       && PossibleLongitude3.Equals(other.PossibleLongitude3)
			       && PossibleRadius3.Equals(other.PossibleRadius3)
			       && IsAnycast.Equals(other.IsAnycast)
			       && ChangeDate.Equals(other.ChangeDate);
		}

		/// <summary>
		/// Draws all presence flags before assigning any property. Each possible-location flag
		/// governs latitude, longitude and radius together, so a triple is either fully set or
		/// fully null. The nearest flags use short-circuit &amp;&amp;, so once a level is false the
		/// deeper booleans are not drawn at all, and this changes how many random values the call
		/// consumes.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			var hasDefiniteLatitudeLongitude = RandomizeUtility.RandomBoolean(parameters, RandomizeHasDefiniteLatitudeLongitude);
			var hasPossibleLatitudeLongitude1 = RandomizeUtility.RandomBoolean(parameters, RandomizeHasPossibleLatitudeLongitude1);
			var hasPossibleLatitudeLongitude2 = RandomizeUtility.RandomBoolean(parameters, RandomizeHasPossibleLatitudeLongitude2);
			var hasPossibleLatitudeLongitude3 = RandomizeUtility.RandomBoolean(parameters, RandomizeHasPossibleLatitudeLongitude3);
			var hasNearestContinent = RandomizeUtility.RandomBoolean(parameters, RandomizeHasNearestContinent);
			var hasNearestCountry = hasNearestContinent && RandomizeUtility.RandomBoolean(parameters, RandomizeHasNearestCountry);
			var hasNearestState = hasNearestCountry && RandomizeUtility.RandomBoolean(parameters, RandomizeHasNearestState);
			// With the default percentages a city id appears in about 0.75 × 0.50 × 0.25 × 0.25 ≈
			// 2.3% of generated records, since every level above it must also be present.
			var hasNearestCity = hasNearestState && RandomizeUtility.RandomBoolean(parameters, RandomizeHasNearestCity);
			Id = RandomizeUtility.RandomInt(parameters, RandomizeId);
			IpAddress = RandomizeUtility.RandomIPAddress(false).ToString();
			DefiniteLatitude = !hasDefiniteLatitudeLongitude ? default(float?) : RandomizeUtility.RandomFloat(parameters, RandomizeLatitude);
			DefiniteLongitude = !hasDefiniteLatitudeLongitude ? default(float?) : RandomizeUtility.RandomFloat(parameters, RandomizeLongitude);
			NearestContinentId = !hasNearestContinent ? default(byte?) : RandomizeUtility.RandomByte(parameters, RandomizeContinentId);
			NearestCountryId = !hasNearestCountry ? default(int?) : RandomizeUtility.RandomInt(parameters, RandomizeCountryId);
			NearestStateId = !hasNearestState ? default(int?) : RandomizeUtility.RandomInt(parameters, RandomizeStateId);
			NearestCityId = !hasNearestCity ? default(int?) : RandomizeUtility.RandomInt(parameters, RandomizeCityId);
			PossibleLatitude1 = !hasPossibleLatitudeLongitude1 ? default(float?) : RandomizeUtility.RandomFloat(parameters, RandomizeLatitude);
			PossibleLongitude1 = !hasPossibleLatitudeLongitude1 ? default(float?) : RandomizeUtility.RandomFloat(parameters, RandomizeLongitude);
			PossibleRadius1 = !hasPossibleLatitudeLongitude1 ? default(float?) : RandomizeUtility.RandomFloat(parameters, RandomizeRadius);
			PossibleLatitude2 = !hasPossibleLatitudeLongitude2 ? default(float?) : RandomizeUtility.RandomFloat(parameters, RandomizeLatitude);
			PossibleLongitude2 = !hasPossibleLatitudeLongitude2 ? default(float?) : RandomizeUtility.RandomFloat(parameters, RandomizeLongitude);
			PossibleRadius2 = !hasPossibleLatitudeLongitude2 ? default(float?) : RandomizeUtility.RandomFloat(parameters, RandomizeRadius);
			PossibleLatitude3 = !hasPossibleLatitudeLongitude3 ? default(float?) : RandomizeUtility.RandomFloat(parameters, RandomizeLatitude);
			PossibleLongitude3 = !hasPossibleLatitudeLongitude3 ? default(float?) : RandomizeUtility.RandomFloat(parameters, RandomizeLongitude);
			PossibleRadius3 = !hasPossibleLatitudeLongitude3 ? default(float?) : RandomizeUtility.RandomFloat(parameters, RandomizeRadius);
			IsAnycast = RandomizeUtility.RandomBoolean(parameters, RandomizeIsAnycast);
			ChangeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
		}

		/// <summary>
		/// Base data is read first and the byte-keyed body second, matching the order used by
		/// Write; swapping either pair would misread the stream.
		/// </summary>
		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			this.ReadByteBson(reader, true);
		}

		/// <summary>
		/// Mirrors Read: base data is written first, then this object's byte-keyed body is written
		/// through WriteByteBson.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			this.WriteByteBson(writer, true, 4);
		}

		/// <summary>
		/// Fills every property from its byte key. The nullable getters are used for the optional
		/// location fields, and the plain getters for Id, IpAddress, IsAnycast and ChangeDate.
		/// </summary>
		public void Read(IDictionary<byte, JsonObject> reader)
		{
			var helper = new JsonByteDeserializer(reader);
			Id = helper.GetInt(ByteKeyId);
			IpAddress = helper.GetString(ByteKeyIpAddress);
			DefiniteLatitude = helper.GetFloatNullable(ByteKeyDefiniteLatitude);
			DefiniteLongitude = helper.GetFloatNullable(ByteKeyDefiniteLongitude);
			NearestCityId = helper.GetIntNullable(ByteKeyNearestCityId);
			NearestStateId = helper.GetIntNullable(ByteKeyNearestStateId);
			NearestCountryId = helper.GetIntNullable(ByteKeyNearestCountryId);
			NearestContinentId = helper.GetByteNullable(ByteKeyNearestContinentId);
			PossibleLatitude1 = helper.GetFloatNullable(ByteKeyPossibleLatitude1);
			PossibleLongitude1 = helper.GetFloatNullable(ByteKeyPossibleLongitude1);
			PossibleRadius1 = helper.GetFloatNullable(ByteKeyPossibleRadius1);
			PossibleLatitude2 = helper.GetFloatNullable(ByteKeyPossibleLatitude2);
			PossibleLongitude2 = helper.GetFloatNullable(ByteKeyPossibleLongitude2);
			PossibleRadius2 = helper.GetFloatNullable(ByteKeyPossibleRadius2);
			PossibleLatitude3 = helper.GetFloatNullable(ByteKeyPossibleLatitude3);
			PossibleLongitude3 = helper.GetFloatNullable(ByteKeyPossibleLongitude3);
			PossibleRadius3 = helper.GetFloatNullable(ByteKeyPossibleRadius3);
			IsAnycast = helper.GetBool(ByteKeyIsAnycast);
			ChangeDate = helper.GetDateTime(ByteKeyChangeDate);
		}

		/// <summary>
		/// Adds one entry per property under the same byte keys Read looks up, chaining each
		/// AddEntry on the builder that wraps the given dictionary.
		/// </summary>
		public void Write(IDictionary<byte, JsonObject> writer)
		{
			var builder = new JsonSerializationByteBuilder(writer);
			builder.AddEntry(ByteKeyId, Id)
				.AddEntry(ByteKeyIpAddress, IpAddress)
				.AddEntry(ByteKeyDefiniteLatitude, DefiniteLatitude)
				.AddEntry(ByteKeyDefiniteLongitude, DefiniteLongitude)
				.AddEntry(ByteKeyNearestCityId, NearestCityId)
				.AddEntry(ByteKeyNearestStateId, NearestStateId)
				.AddEntry(ByteKeyNearestCountryId, NearestCountryId)
				.AddEntry(ByteKeyNearestContinentId, NearestContinentId)
				.AddEntry(ByteKeyPossibleLatitude1, PossibleLatitude1)
				.AddEntry(ByteKeyPossibleLongitude1, PossibleLongitude1)
				.AddEntry(ByteKeyPossibleRadius1, PossibleRadius1)
				.AddEntry(ByteKeyPossibleLatitude2, PossibleLatitude2)
				.AddEntry(ByteKeyPossibleLongitude2, PossibleLongitude2)
				.AddEntry(ByteKeyPossibleRadius2, PossibleRadius2)
				.AddEntry(ByteKeyPossibleLatitude3, PossibleLatitude3)
				.AddEntry(ByteKeyPossibleLongitude3, PossibleLongitude3)
				.AddEntry(ByteKeyPossibleRadius3, PossibleRadius3)
				.AddEntry(ByteKeyIsAnycast, IsAnycast)
				.AddEntry(ByteKeyChangeDate, ChangeDate);
		}

		/// <summary>
		/// Builds rows of key and value pairs. City, state and country ids become anchors to the
		/// monitor pages of the matching feeder jobs, and the continent id is cast to
		/// AvailableContinent. The location points go into a nested table that is appended only if
		/// it has rows.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			var content = new HtmlWriter();
			content.TableKeyValueRecord("Version", Version);
			content.TableKeyValueRecord("ID", Id);
			content.TableKeyValueRecord("IP-Address", IpAddress);
			// The n2 format gives two decimals with group separators, so 48.1372 shows as 48.14
			// and a radius of 1234.5 as 1,234.50 under an English culture.
			if (DefiniteLatitude.HasValue && DefiniteLongitude.HasValue)
			{
				content.TableKeyValueRecord("Definite-Location (Latitude, Longitude)", string.Format("{0:n2}, {1:n2}", DefiniteLatitude.Value, DefiniteLongitude.Value));
			}
			if (NearestCityId.HasValue)
				content.TableKeyValueRecord("Nearest-City", MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateCityJob.Instance, NearestCityId.Value));
			if (NearestStateId.HasValue)
				content.TableKeyValueRecord("Nearest-State", MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateJob.Instance, NearestStateId.Value));
			if (NearestCountryId.HasValue)
				content.TableKeyValueRecord("Nearest-Country", MonitorQuerySingleton.GetMonitorAnchor(FeederCountryJob.Instance, NearestCountryId.Value));
			if (NearestContinentId.HasValue)
				content.TableKeyValueRecord("Nearest-Continent", (AvailableContinent)NearestContinentId.Value);
			content.TableKeyValueRecord("Is-Anycast", IsAnycast);
			content.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(ChangeDate, DateTimeUtility.Format.MonthDayYearHoursSecondsTimeZone));
			var table = new HtmlWriter();
			// A row is emitted only when every part of its point is present; the Definite row has
			// an empty radius cell because a definite point carries no radius.
			if (DefiniteLatitude.HasValue && DefiniteLongitude.HasValue)
				table.Tr()
					.Td("Definite")
					.Td(string.Format("{0:n2}", DefiniteLatitude.Value), "right")
					.Td(string.Format("{0:n2}", DefiniteLongitude.Value), "right")
					.Td(string.Empty)
					.TrEnd();
			if (PossibleLatitude1.HasValue && PossibleLongitude1.HasValue && PossibleRadius1.HasValue)
				table.Tr()
					.Td("First Possibility")
					.Td(string.Format("{0:n2}", PossibleLatitude1.Value), "right")
					.Td(string.Format("{0:n2}", PossibleLongitude1.Value), "right")
					.Td(string.Format("{0:n2}", PossibleRadius1.Value), "right")
					.TrEnd();
			if (PossibleLatitude2.HasValue && PossibleLongitude2.HasValue && PossibleRadius2.HasValue)
				table.Tr()
					.Td("Second Possibility")
					.Td(string.Format("{0:n2}", PossibleLatitude2.Value), "right")
					.Td(string.Format("{0:n2}", PossibleLongitude2.Value), "right")
					.Td(string.Format("{0:n2}", PossibleRadius2.Value), "right")
					.TrEnd();
			if (PossibleLatitude3.HasValue && PossibleLongitude3.HasValue && PossibleRadius3.HasValue)
				table.Tr()
					.Td("Third Possibility")
					.Td(string.Format("{0:n2}", PossibleLatitude3.Value), "right")
					.Td(string.Format("{0:n2}", PossibleLongitude3.Value), "right")
					.Td(string.Format("{0:n2}", PossibleRadius3.Value), "right")
					.TrEnd();
			// An empty inner writer means no point was complete, and then the whole Locations row
			// with its header is left out.
			if (table.Length > 0)
				content.Tr().Td("Locations").Td().Table()
					.Tr().Th("Type").Th("Latitude").Th("Longitude").Th("Radius (km)").TrEnd()
					.Append(table)
					.TableEnd()
					.TrEnd();
			return content.ToString();
		}

		/// <summary>
		/// Strict upper bound in km for PossibleRadius1 in HasValidLocation; a radius of exactly
		/// 500 does not qualify.
		/// </summary>
		private const int MaxRadiusKmToReportPossibleCity = 500;

		/// <summary>
		/// Copies the 19 properties into a new SQL-side object, the inverse of the constructor that
		/// takes an IpAddressLocation; data held by the versioned base class is not carried over.
		/// </summary>
		public Hawk.Common.DataObjects.IpAddressLocation ToSqlIpAddressLocation()
		{
			return new Hawk.Common.DataObjects.IpAddressLocation
			{
				Id = Id,
				IpAddress = IpAddress,
				DefiniteLatitude = DefiniteLatitude,
				DefiniteLongitude = DefiniteLongitude,
				NearestCityId = NearestCityId,
				NearestStateId = NearestStateId,
				NearestCountryId = NearestCountryId,
				NearestContinentId = NearestContinentId,
				PossibleLatitude1 = PossibleLatitude1,
				PossibleLongitude1 = PossibleLongitude1,
				PossibleRadius1 = PossibleRadius1,
				PossibleLatitude2 = PossibleLatitude2,
				PossibleLongitude2 = PossibleLongitude2,
				PossibleRadius2 = PossibleRadius2,
				PossibleLatitude3 = PossibleLatitude3,
				PossibleLongitude3 = PossibleLongitude3,
				PossibleRadius3 = PossibleRadius3,
				ChangeDate = ChangeDate,
				IsAnycast = IsAnycast
			};
		}
	}
}
