/*
 * Holds a router-host record: an id, a country, an optional state and city, a comma-separated list
 * of host names or IPv4 ranges, and a change date. It can be written and read as string-keyed or
 * byte-keyed JSON dictionaries, as a four-element JSON array, or as a binary stream whose layout
 * depends on Version. Two unserialized flags remember how the instance was last filled or written,
 * and they change what IsDataValid and Equals check. AddToHostOrIpRangeContainer splits the host
 * list into a host-to-id dictionary and a list of numeric IP range entries. The nested
 * IpRangeRouterHostIndex type holds those ranges, sorts them by start then end, and tests whether
 * an address falls inside one.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  using MivoRia.Common.Core.Configuration;
  using MivoRia.Common.Core.IO;
  using MivoRia.Common.Core.IO.DataContract;
  using MivoRia.Common.Core.Monitor;
  using MivoRia.Common.Core.Randomize;
  using MivoRia.Common.Core.Utility;
  using MivoRia.Common.Core.Web;
  using MivoRia.Common.Interfaces.Core;
  using MivoRia.Hawk.Common.DataObjectsEF;
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Net;
  using System.Runtime.Serialization;
  using System.Text;
  using System.Text.RegularExpressions;

  [Serializable]
  [DataContract]
  public class FeederRouterHost : BaseVersionedData, IComparable<FeederRouterHost>, IDataValidator, IEquatable<FeederRouterHost>,
    IJsonReaderWriter, IJsonReaderWriterByteDictionary, IDataContractBackingType, IKey, IName, IRandomize
  {
    /// <summary>
    /// Read(BinaryReader) sets this to true and Read(JsonObject) sets it to false. When it is set,
    /// IsDataValid requires a change date and Equals also compares the change date and the host
    /// list.
    /// </summary>
    [NonSerialized]
    private bool _isBinarySerialization;

    /// <summary>
    /// Only the byte-dictionary Write and the WasReadViaDataContract setter set this. If either
    /// instance in Equals has it set, the base-class comparison is skipped.
    /// </summary>
    [NonSerialized]
    private bool _isReadFromByteDictionary;

    public const string ClassName = "FeederRouterHost";

    /// <summary>
    /// Binary Write and Read use byte-keyed BSON when Version is above 2, so version 3 selects that
    /// layout.
    /// </summary>
    public const byte CurrentVersionValue = 3;

    public const string RandomizeChangeDateKey = "FeederRouterHost.ChangeDate";

    public const string RandomizeCityIdKey = "FeederRouterHost.CityId";

    public const string RandomizeCountDenormalizedDataKey = "FeederRouterHost.CountDenormalizedData";

    public const string RandomizeCountryIdKey = "FeederRouterHost.CountryId";

    public const string RandomizeDenormalizedHostsOrIpRangesKey = "FeederRouterHost.DenormalizedHostsOrIpRanges";

    public const string RandomizeHasCityIdKey = "FeederRouterHost.HasCityId";

    public const string RandomizeHasStateIdKey = "FeederRouterHost.HasStateId";

    public const string RandomizeIdKey = "FeederRouterHost.Id";

    public const string RandomizeIsIpRangeKey = "FeederRouterHost.IsIpRange";

    public const string RandomizeStateIdKey = "FeederRouterHost.StateId";

    public const string RandomizeVersionKey = "FeederRouterHost.Version";

    /// <summary>
    /// Element count of the array form, in the order id, country, state, city. Read(JsonObject)
    /// passes it to ValidateArray.
    /// </summary>
    private const int JsonSize = 4;

    /// <summary>
    /// Short string keys for the string-keyed JSON dictionary. If a key is renamed, Read no longer
    /// finds data that was stored under the old key.
    /// </summary>
    private const string JsonKeyChangeDate = "CD";

    private const string JsonKeyCityId = "CI";

    private const string JsonKeyCountryId = "C";

    private const string JsonKeyDenormalizedHostsOrIpRanges = "DH";

    private const string JsonKeyId = "ID";

    private const string JsonKeyStateId = "SI";

    /// <summary>
    /// Numeric keys for the byte-keyed dictionary. If one is renumbered, data stored under the old
    /// number is no longer read back.
    /// </summary>
    private const byte ByteKeyChangeDate = 1;

    private const byte ByteKeyCityId = 2;

    private const byte ByteKeyCountryId = 3;

    private const byte ByteKeyDenormalizedHostsOrIpRanges = 4;

    private const byte ByteKeyId = 5;

    private const byte ByteKeyStateId = 6;

    /// <summary>
    /// Matches a whole token made of two dotted quads joined by a hyphen, with no spaces. Octets
    /// are only checked for one to three digits, so a value such as 999 passes here and is rejected
    /// later by IPAddress.TryParse.
    /// </summary>
    private static readonly Regex RegexIpRange = new Regex(@"^(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})-(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})$",
      RegexOptions.Compiled);

    private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);

    private static readonly RandomizeParameter RandomizeCityId = new RandomizeParameter(RandomizeCityIdKey, 1, 10000);

    private static readonly RandomizeParameter RandomizeCountDenormalizedData = new RandomizeParameter(RandomizeCountDenormalizedDataKey, 1,
      10);

    private static readonly RandomizeParameter RandomizeCountryId = new RandomizeParameter(RandomizeCountryIdKey, 1, 250);

    private static readonly RandomizeParameter RandomizeDenormalizedHostsOrIpRanges = new EnglishStringRandomizeParameter(
      RandomizeDenormalizedHostsOrIpRangesKey,
      RandomizeStringCase.Lowercase,
      3, 8);

    private static readonly RandomizeParameter RandomizeHasCityId = new BooleanRandomizeParameter(RandomizeHasCityIdKey);

    private static readonly RandomizeParameter RandomizeHasStateId = new BooleanRandomizeParameter(RandomizeHasStateIdKey);

    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10000);

    private static readonly RandomizeParameter RandomizeIsIpRange = new RandomizeParameter(RandomizeIsIpRangeKey, 0, 0, 0, 1);

    private static readonly RandomizeParameter RandomizeStateId = new RandomizeParameter(RandomizeStateIdKey, 1, 1000);

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

    private byte _countryId;

    private DateTime _changeDate;

    private int _id;

    private int? _cityId;

    /// <summary>
    /// Null means no state. The array form writes null as 0 and reads any value of 0 or less back
    /// as null.
    /// </summary>
    private short? _stateId;

    private string _denormalizedHostsOrIpRanges;

    public bool WasReadViaDataContract
    {
      get { return _isReadFromByteDictionary; }
      set { _isReadFromByteDictionary = value; }
    }

    /// <summary>
    /// The change date for data events in this instance of the class, stored in GMT time.
    /// </summary>
    [DataMember]
    public DateTime ChangeDate
    {
      get { return _changeDate; }
      set { _changeDate = value; }
    }

    [DataMember]
    public int? CityId
    {
      get { return _cityId; }
      set { _cityId = value; }
    }

    [DataMember]
    public byte CountryId
    {
      get { return _countryId; }
      set { _countryId = value; }
    }

    [DataMember]
    public string DenormalizedHostsOrIpRanges
    {
      get { return _denormalizedHostsOrIpRanges; }
      set
      {
        // Values go through ConfigParameter.SetMember, which throws when the text is longer than
        // ushort.MaxValue and trims surrounding whitespace. The constructor and Randomize use this
        // setter. The Read methods assign the field directly, so they skip both steps.
        ConfigParameter.SetMember(ref _denormalizedHostsOrIpRanges, value, ushort.MaxValue,
          RandomizeDenormalizedHostsOrIpRangesKey,
          ConfigParameter.SetMemberOptions.ValidateMaxLengthExceptionThrow | ConfigParameter.SetMemberOptions.TrimLeadingAndTrailingWhitespace);
      }
    }

    /// <summary>
    /// This identifier uniquely identifies elements.
    /// </summary>
    [DataMember]
    public int Id
    {
      get { return _id; }
      set { _id = value; }
    }

    [DataMember]
    public short? StateId
    {
      get { return _stateId; }
      set { _stateId = value; }
    }

    public override byte CurrentVersion => CurrentVersionValue;

    public override int DictionaryCapacity => 11;

    /// <summary>
    /// The id, boxed as object.
    /// </summary>
    public object Key => _id;

    public string Name => _denormalizedHostsOrIpRanges;

    public FeederRouterHost()
    {
    }

    /// <summary>
    /// Copies the change date, id and host list from the RouterHost and takes the geography ids as
    /// arguments. The host list is assigned through the property, so it is trimmed and its length
    /// is checked.
    /// </summary>
    public FeederRouterHost( RouterHost data, byte countryId, short? stateId, int? cityId )
    {
      _changeDate = data.ChangeDate;
      _cityId = cityId;
      _countryId = countryId;
      DenormalizedHostsOrIpRanges = data.DenormalizedHostsOrIpRanges;
      _id = data.Id;
      _stateId = stateId;
    }

    public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
    {
      return RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
    }

    /// <summary>
    /// Orders by id only, so two records with the same id compare equal. other must not be null
    /// because its field is read directly.
    /// </summary>
    public int CompareTo( FeederRouterHost other )
    {
      return _id.CompareTo( other._id );
    }

    public bool IsDataValid()
    {
      // A record is valid when its id is positive. A change date is required only after a binary
      // read. Example: id 5 with a MinValue date is invalid after Read(BinaryReader) but valid
      // after Read(JsonObject).
      return 0 < _id && (!_isBinarySerialization || !_changeDate.Equals( DateTime.MinValue ));
    }

    public override void Write( IDictionary<string, JsonObject> writer )
    {
      JsonSerializationBuilder builder = new JsonSerializationBuilder( writer );
      builder
        .AddEntry( JsonKeyChangeDate, _changeDate, DateTime.MinValue )
        .AddEntry( JsonKeyCityId, _cityId, null )
        .AddEntry( JsonKeyCountryId, _countryId )
        .AddEntry( JsonKeyDenormalizedHostsOrIpRanges, _denormalizedHostsOrIpRanges )
        .AddEntry( JsonKeyId, _id )
        .AddEntry( JsonKeyStateId, _stateId );
    }

    /// <summary>
    /// Fields are assigned directly, bypassing the property setter's trimming and length check.
    /// </summary>
    public override void Read( IDictionary<string, JsonObject> reader )
    {
      JsonDeserializer deserializer = new JsonDeserializer( reader );
      _changeDate = deserializer.GetDateTime( JsonKeyChangeDate );
      _cityId = deserializer.GetIntNullable( JsonKeyCityId );
      _countryId = deserializer.GetByte( JsonKeyCountryId );
      _denormalizedHostsOrIpRanges = deserializer.GetString( JsonKeyDenormalizedHostsOrIpRanges );
      _id = deserializer.GetInt( JsonKeyId );
      _stateId = deserializer.GetShortNullable( JsonKeyStateId );
    }

    public void Write( IDictionary<byte, JsonObject> writer )
    {
      // The flag is set before writing. From then on, Equals against this instance skips the base
      // comparison.
      _isReadFromByteDictionary = true;
      JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder( writer );
      builder
        .AddEntry( ByteKeyChangeDate, _changeDate, DateTime.MinValue )
        .AddEntry( ByteKeyCityId, _cityId, null )
        .AddEntry( ByteKeyCountryId, _countryId )
        .AddEntry( ByteKeyDenormalizedHostsOrIpRanges, _denormalizedHostsOrIpRanges, null )
        .AddEntry( ByteKeyId, _id )
        .AddEntry( ByteKeyStateId, _stateId );
    }

    public void Read( IDictionary<byte, JsonObject> reader )
    {
      JsonByteDeserializer deserializer = new JsonByteDeserializer( reader );
      _changeDate = deserializer.GetDateTime( ByteKeyChangeDate );
      _cityId = deserializer.GetIntNullable( ByteKeyCityId );
      _countryId = deserializer.GetByte( ByteKeyCountryId );
      _denormalizedHostsOrIpRanges = deserializer.GetString( ByteKeyDenormalizedHostsOrIpRanges );
      _id = deserializer.GetInt( ByteKeyId );
      _stateId = deserializer.GetShortNullable( ByteKeyStateId );
    }

    /// <summary>
    /// The base data is written first, and then Version selects the layout. Example: version 3 uses
    /// byte-keyed BSON, version 2 uses string-keyed BSON, and versions 0 and 1 write raw fields.
    /// The cast selects the byte-dictionary overload of WriteByteBson.
    /// </summary>
    public override void Write( BinaryWriter writer )
    {
      base.Write( writer );
      byte version = Version;
      if ( 2 < version )
      {
        JsonObject.WriteByteBson( (IJsonWriterByteDictionary)this, writer, true, 4 );
      }
      else if ( 1 < version )
      {
        JsonObject.WriteBson( this, writer, true, 4 );
      }
      else
      {
        // Raw layout: id, country, nullable state, nullable city, host list, change date, then an
        // end-of-record marker. Read(BinaryReader) must consume fields in exactly this order.
        writer.Write( _id );
        writer.Write( _countryId );
        BinaryFileUtility.WriteNullable( writer, _stateId );
        BinaryFileUtility.WriteNullable( writer, _cityId );
        BinaryFileUtility.WriteVarString2( writer, _denormalizedHostsOrIpRanges );
        BinaryFileUtility.WriteDateTime( writer, _changeDate );
        BinaryFileUtility.WriteEndOfRecord( writer );
      }
    }

    /// <summary>
    /// Only id, country, state and city are written. A missing state or city becomes 0. Example:
    /// state null and city 42 give [id, country, 0, 42]. The host list and change date are not
    /// included.
    /// </summary>
    public void Write( out JsonObject writer )
    {
      List<JsonObject> list = new List<JsonObject>(JsonSize)
      {
        new JsonObject( _id ), new JsonObject( _countryId ), new JsonObject( _stateId.GetValueOrDefault() ),
        new JsonObject( _cityId.GetValueOrDefault() )
      };
      writer = new JsonObject( list );
    }

    public override void Read( BinaryReader reader )
    {
      // The flag is set before anything is read, so validity and equality checks include the date
      // even if reading stops partway.
      _isBinarySerialization = true;
      base.Read( reader );
      // Version is taken after base.Read, so the branch uses whatever value base.Read left,
      // matching the branch in Write(BinaryWriter).
      byte version = Version;
      if ( 2 < version )
      {
        JsonObject.ReadByteBson( (IJsonReaderByteDictionary)this, reader, true );
      }
      else if ( 1 < version )
      {
        JsonObject.ReadBson( this, reader, true );
      }
      else
      {
        _id = reader.ReadInt32();
        _countryId = reader.ReadByte();
        BinaryFileUtility.ReadNullable( reader, out _stateId );
        BinaryFileUtility.ReadNullable( reader, out _cityId );
        BinaryFileUtility.ReadVarString2( reader, ref _denormalizedHostsOrIpRanges );
        BinaryFileUtility.ReadDateTime( reader, ref _changeDate );
        BinaryFileUtility.ReadEndOfRecord( reader );
      }
    }

    public void Read( JsonObject reader )
    {
      // The array form carries no change date or host list, so those fields are excluded from
      // IsDataValid and Equals.
      _isBinarySerialization = false;
      reader.ValidateArray( JsonSize );
      IList<JsonObject> list = reader.ArrayObject;
      int listIndex = 0;
      _id = (int)list[listIndex++].IntegerObject;
      _countryId = (byte)list[listIndex++].IntegerObject;
      _stateId = (short)list[listIndex++].IntegerObject;
      // Reverses the 0 that Write(out JsonObject) stores for a missing state. Any non-positive
      // value also becomes null.
      if ( 0 >= _stateId.GetValueOrDefault() )
      {
        _stateId = null;
      }
      _cityId = (int)list[listIndex++].IntegerObject;
      // Same rule for the city: 0 or less becomes null.
      if ( 0 >= _cityId.GetValueOrDefault() )
      {
        _cityId = null;
      }
    }

    /// <summary>
    /// Builds an HTML key/value table. Country, state and city become anchors to their feeder jobs,
    /// and a missing state or city shows a non-breaking space. The host-list row is omitted when
    /// the list is empty, and the date row when the date is MinValue.
    /// </summary>
    public override string GetMonitorContent( MonitorFormat format )
    {
      HtmlWriter monitor = new HtmlWriter();
      monitor.TableKeyValueRecord( "Version", Version );
      monitor.TableKeyValueRecord( JsonKeyId, _id );
      monitor.TableKeyValueRecord( "Country-ID",
        MonitorQuerySingleton.GetMonitorAnchor( FeederCountryJob.Instance, _countryId ) );
      monitor.TableKeyValueRecord( "State-ID", _stateId.HasValue
        ? MonitorQuerySingleton.GetMonitorAnchor( FeederCountryStateJob.Instance, _stateId.Value )
        : "&nbsp;" );
      monitor.TableKeyValueRecord( "City-ID", _cityId.HasValue
        ? MonitorQuerySingleton.GetMonitorAnchor( FeederCountryStateCityJob.Instance, _cityId.Value )
        : "&nbsp;" );
      if ( !string.IsNullOrEmpty( _denormalizedHostsOrIpRanges ) )
      {
        monitor.TableKeyValueRecord( "DenormalizedHostsOrIpRanges", _denormalizedHostsOrIpRanges );
      }
      if ( !_changeDate.Equals( DateTime.MinValue ) )
      {
        monitor.TableKeyValueRecord( "Change-Date (UTC)", DateTimeUtility.GetString( _changeDate ) );
      }
      return monitor.ToString();
    }

    public bool Equals( FeederRouterHost other )
    {
      // The change date and host list are compared only if at least one side came from a binary
      // read, because the array form does not carry them.
      bool hasDates = _isBinarySerialization || other._isBinarySerialization;
      bool isReadFromBytes = _isReadFromByteDictionary || other._isReadFromByteDictionary;
      // State and city are compared through GetValueOrDefault, so null equals 0. Example: state
      // null on one side and 0 on the other still match. other must not be null.
      return (isReadFromBytes || base.Equals( other ))
             && _id.Equals( other._id )
             && _countryId.Equals( other._countryId )
             && _stateId.GetValueOrDefault().Equals( other._stateId.GetValueOrDefault() )
             && _cityId.GetValueOrDefault().Equals( other._cityId.GetValueOrDefault() )
             && (!hasDates || (_changeDate.Equals( other._changeDate ) && string.Equals( _denormalizedHostsOrIpRanges,
                 other._denormalizedHostsOrIpRanges ))
             );
    }

    /// <summary>
    /// Fields are filled in a fixed order: Version, id, country, then state and city, each included
    /// or left null by its own boolean draw. Next comes the host list, and last the change date.
    /// </summary>
    public void Randomize( IDictionary<string, RandomizeParameter> parameters )
    {
      Version = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
      _id = RandomizeUtility.RandomInt( parameters, RandomizeId );
      _countryId = RandomizeUtility.RandomByte( parameters, RandomizeCountryId );
      _stateId = null;
      _cityId = null;
      if ( RandomizeUtility.RandomBoolean( parameters, RandomizeHasStateId ) )
      {
        _stateId = RandomizeUtility.RandomShort( parameters, RandomizeStateId );
      }
      if ( RandomizeUtility.RandomBoolean( parameters, RandomizeHasCityId ) )
      {
        _cityId = RandomizeUtility.RandomInt( parameters, RandomizeCityId );
      }
      StringBuilder stringBuilder = new StringBuilder();
      byte countDenormalizedData = RandomizeUtility.RandomByte( parameters, RandomizeCountDenormalizedData );
      // One draw decides the whole list, so every entry is either an IP range or a random word,
      // never a mix.
      bool isIpRange = RandomizeUtility.RandomBoolean( parameters, RandomizeIsIpRange );
      for ( int i = 0; i < countDenormalizedData; ++i )
      {
        // A comma goes before every entry except the first, giving the format
        // AddToHostOrIpRangeContainer splits on. If the count is 0, the list is empty.
        if ( 0 < i )
        {
          stringBuilder.Append( ',' );
        }
        if ( isIpRange )
        {
          // The start and end addresses are drawn independently, so the end may be lower than the
          // start. The IpRangeRouterHostIndex constructor later swaps them into order.
          stringBuilder.AppendFormat( CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}-{4}.{5}.{6}.{7}",
            RandomizeUtility.RandomInt( 1, Byte.MaxValue, true ), RandomizeUtility.RandomInt( 0, Byte.MaxValue, true ),
            RandomizeUtility.RandomInt( 0, Byte.MaxValue, true ), RandomizeUtility.RandomInt( 0, Byte.MaxValue, true ),
            RandomizeUtility.RandomInt( 1, Byte.MaxValue, true ), RandomizeUtility.RandomInt( 0, Byte.MaxValue, true ),
            RandomizeUtility.RandomInt( 0, Byte.MaxValue, true ), RandomizeUtility.RandomInt( 0, Byte.MaxValue, true ) );
        }
        else
        {
          stringBuilder.Append( RandomizeUtility.RandomString( parameters, RandomizeDenormalizedHostsOrIpRanges ) );
        }
      }
      // Assigned through the property, so the result is trimmed and checked against the maximum
      // length.
      DenormalizedHostsOrIpRanges = stringBuilder.ToString();
      _changeDate = RandomizeUtility.RandomDateTime( parameters, RandomizeChangeDate );
    }

    public void AddToHostOrIpRangeContainer( Dictionary<string, int> dictionaryHosts, List<IpRangeRouterHostIndex> listIpRanges )
    {
      // A null or empty list adds nothing to either container.
      if ( string.IsNullOrEmpty( _denormalizedHostsOrIpRanges ) )
      {
        return;
      }
      string[] arr = _denormalizedHostsOrIpRanges.Split( ',' );
      for ( int j = 0; j < arr.Length; j++ )
      {
        string host = arr[j].Trim().ToLowerInvariant();
        Match match = RegexIpRange.Match( host );
        if ( match.Success )
        {
          // A token that matches the pattern but fails to parse, such as one with an octet of 300,
          // is not added to either container.
          if ( IPAddress.TryParse( match.Groups[1].Value, out IPAddress start ) &&
               IPAddress.TryParse( match.Groups[2].Value, out IPAddress end ) )
          {
            listIpRanges.Add(
              new IpRangeRouterHostIndex( FeederGeographyIpRangeJob.ConvertIPAddressToNumber( start ),
                FeederGeographyIpRangeJob.ConvertIPAddressToNumber( end ), _id ) );
          }
        }
        else
        {
          // The host is added by indexer, so a host already present is overwritten and the last
          // record added wins. An empty token, as in "a,,b", is stored under the empty-string key.
          dictionaryHosts[host] = _id;
        }
      }
    }

    /// <summary>
    /// A numeric address range tied to a router host id. The constructor keeps start at or below
    /// end, CompareTo orders by start then end, and IsMatch tests an address against the range
    /// inclusively.
    /// </summary>
    public class IpRangeRouterHostIndex : IBinaryReaderWriter, IComparable<IpRangeRouterHostIndex>, IEquatable<IpRangeRouterHostIndex>,
      IJsonReaderWriter, IJsonReaderWriterDictionary, IJsonReaderWriterByteDictionary, IDataContractBackingType, IRandomize
    {
      public const string ClassName = "IpRangeRouterHostIndex";

      public const string RandomizeEndKey = "IpRangeRouterHostIndex.End";

      public const string RandomizeRouterHostIdKey = "IpRangeRouterHostIndex.RouterHostId";

      public const string RandomizeStartKey = "IpRangeRouterHostIndex.Start";

      /// <summary>
      /// Element count of the array form, in the order start, end, router host id.
      /// </summary>
      private const int JsonSize = 3;

      private const string JsonKeyStart = "S";

      private const string JsonKeyEnd = "E";

      private const string JsonKeyRouterHostId = "RH";

      private const byte ByteKeyStart = 1;

      private const byte ByteKeyEnd = 2;

      private const byte ByteKeyRouterHostId = 3;

      private static readonly RandomizeParameter RandomizeEnd = new RandomizeParameter(RandomizeEndKey, 500000, 1000000);

      private static readonly RandomizeParameter RandomizeRouterHostId = new RandomizeParameter(RandomizeRouterHostIdKey, 0, 1000);

      private static readonly RandomizeParameter RandomizeStart = new RandomizeParameter(RandomizeStartKey, 100000, 500000);

      private long _start;

      private long _end;

      private int _routerHostId;

      private bool _wasReadViaDataContract;

      public bool WasReadViaDataContract
      {
        get { return _wasReadViaDataContract; }
        set { _wasReadViaDataContract = value; }
      }

      public long Start
      {
        get { return _start; }
        set { _start = value; }
      }

      public long End
      {
        get { return _end; }
        set { _end = value; }
      }

      public int RouterHostId
      {
        get { return _routerHostId; }
        set { _routerHostId = value; }
      }

      public int DictionaryCapacity => 7;

      public IpRangeRouterHostIndex()
      {
      }

      /// <summary>
      /// Reversed bounds are swapped. Example: (20, 10, 7) stores start 10, end 20, id 7.
      /// </summary>
      public IpRangeRouterHostIndex( long start, long end, int routerHostId )
      {
        _start = start;
        _end = end;
        if ( _start > _end )
        {
          long swap = _start;
          _start = _end;
          _end = swap;
        }
        _routerHostId = routerHostId;
      }

      /// <summary>
      /// Order is Start then order by ending.
      /// </summary>
      public int CompareTo( IpRangeRouterHostIndex other )
      {
        // Ties on start are broken by end. The router host id is ignored, so two entries with the
        // same bounds but different ids compare as 0 even though Equals returns false.
        int compare = _start.CompareTo( other._start );
        if ( 0 == compare )
        {
          compare = _end.CompareTo( other._end );
        }
        return compare;
      }

      public void Write( IDictionary<string, JsonObject> writer )
      {
        JsonSerializationBuilder builder = new JsonSerializationBuilder( writer );
        builder
          .AddEntry( JsonKeyStart, _start )
          .AddEntry( JsonKeyEnd, _end )
          .AddEntry( JsonKeyRouterHostId, _routerHostId );
      }

      public void Read( IDictionary<string, JsonObject> reader )
      {
        JsonDeserializer deserializer = new JsonDeserializer( reader );
        _start = deserializer.GetLong( JsonKeyStart );
        _end = deserializer.GetLong( JsonKeyEnd );
        _routerHostId = deserializer.GetInt( JsonKeyRouterHostId );
      }

      public void Write( IDictionary<byte, JsonObject> writer )
      {
        JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder( writer );
        builder
          .AddEntry( ByteKeyStart, _start )
          .AddEntry( ByteKeyEnd, _end )
          .AddEntry( ByteKeyRouterHostId, _routerHostId );
      }

      public void Read( IDictionary<byte, JsonObject> reader )
      {
        JsonByteDeserializer deserializer = new JsonByteDeserializer( reader );
        _start = deserializer.GetLong( ByteKeyStart );
        _end = deserializer.GetLong( ByteKeyEnd );
        _routerHostId = deserializer.GetInt( ByteKeyRouterHostId );
      }

      public bool Equals( IpRangeRouterHostIndex other )
      {
        return _start.Equals( other._start )
               && _end.Equals( other._end )
               && _routerHostId.Equals( other._routerHostId );
      }

      /// <summary>
      /// Writes start, end, id and then an end-of-record marker, with no version prefix.
      /// Read(BinaryReader) expects the same order.
      /// </summary>
      public void Write( BinaryWriter writer )
      {
        writer.Write( _start );
        writer.Write( _end );
        writer.Write( _routerHostId );
        BinaryFileUtility.WriteEndOfRecord( writer );
      }

      public void Write( out JsonObject writer )
      {
        List<JsonObject> list = new List<JsonObject>(JsonSize)
        {
          new JsonObject( _start ), new JsonObject( _end ), new JsonObject( _routerHostId )
        };
        writer = new JsonObject( list );
      }

      public void Read( BinaryReader reader )
      {
        _start = reader.ReadInt64();
        _end = reader.ReadInt64();
        _routerHostId = reader.ReadInt32();
        BinaryFileUtility.ReadEndOfRecord( reader );
      }

      /// <summary>
      /// Values are taken as stored, with no swap, so start stays at or below end only if the
      /// writer kept that order.
      /// </summary>
      public void Read( JsonObject reader )
      {
        reader.ValidateArray( JsonSize );
        IList<JsonObject> list = reader.ArrayObject;
        int listIndex = 0;
        _start = list[listIndex++].IntegerObject;
        _end = list[listIndex++].IntegerObject;
        // The id is narrowed from the array's integer value to int. Start and end are assigned
        // directly as longs.
        _routerHostId = (int)list[listIndex++].IntegerObject;
      }

      public void Randomize( IDictionary<string, RandomizeParameter> parameters )
      {
        _start = RandomizeUtility.RandomLong( parameters, RandomizeStart );
        _end = RandomizeUtility.RandomLong( parameters, RandomizeEnd );
        // Start and end come from separate parameters, so the same swap as in the constructor
        // keeps start at or below end.
        if ( _start > _end )
        {
          long swap = _start;
          _start = _end;
          _end = swap;
        }
        _routerHostId = RandomizeUtility.RandomInt( parameters, RandomizeRouterHostId );
      }

      /// <summary>
      /// Both ends are inclusive. Example: for the range 10 to 20, addresses 10 and 20 match and 21
      /// does not.
      /// </summary>
      public bool IsMatch( long addr )
      {
        return _start <= addr && addr <= _end;
      }
    }
  }
}
