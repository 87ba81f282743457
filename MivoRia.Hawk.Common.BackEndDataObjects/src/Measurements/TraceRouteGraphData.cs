/*
 * Builds a network path graph from traceroute hops or BGP AS paths and keeps it serializable,
 * comparable and mergeable. Each trace is turned into one path string made of per-hop dimension
 * values, with dead-hop and repeat markers, and stored once as a path record. Consecutive distinct
 * sections become parent-child edge records. Address-based dimensions also fill a lookup table of
 * per-address ASN and geography data. The public lists are the serialized state; the string-keyed
 * dictionaries are rebuilt from them on demand so that graphs can be merged with Aggregate, after
 * which FinalizePathFlags marks the min and max paths for each metric.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.IO;

using MivoRia.Common.Interfaces.Core;

using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
#endregion Using Directives

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
   /// <summary>
   /// Serialized state is the dimension list, the IP lookup dictionary, the path list and the
   /// parent-child list. The two string-keyed index dictionaries and the city and country sets are
   /// working state: InitContainers creates them and PopulateNonSerializedContainers rebuilds them.
   /// </summary>
   [Serializable]
   [DataContract]
   public class TraceRouteGraphData
      : BaseVersionedData,
        IComparable,
        IComparable<TraceRouteGraphData>,
        IEquatable<TraceRouteGraphData>,
        IJsonReaderWriter,
        IMeasurement,
        ICloneable,
        IMonitorHeaderContentFooter,
        IRandomize
   {
      /// <summary>
      /// The version used by Randomize defaults to CurrentVersionValue unless the parameter
      /// dictionary overrides it.
      /// </summary>
      private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter( RandomizeVersionKey, ( long ) CurrentVersionValue );
      /// <summary>
      /// Range for the number of random traceroutes that Randomize aggregates, here 10 to 50.
      /// </summary>
      private static readonly RandomizeParameter RandomizeCountTraceRoutes = new RandomizeParameter( RandomizeCountTraceRoutesKey, 10, 50 );
      /// <summary>
      /// Candidate dimension types for random graphs. Randomize draws them through RandomByte, so
      /// each value is cast through a byte before it becomes the enum.
      /// </summary>
      private static readonly RandomizeParameter RandomizeDimensionType = new RandomizeParameter( RandomizeDimensionTypeKey,
                                                                                                  ( long ) AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderIP,
                                                                                                  ( long ) AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderIpInternetServiceKeyAndContinentKey,
                                                                                                  ( long ) AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderASN,
                                                                                                  ( long ) AvailableLightCustomReportNonDateKey.SyntheticMonitorDestinationIP,
                                                                                                  ( long ) AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderIpCountryKeyAndContinentKey,
                                                                                                  ( long ) AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderIpCityKeyAndContinentKey,
                                                                                                  ( long ) AvailableLightCustomReportNonDateKey.SyntheticMonitorPingReplyAddressFullDetail,
                                                                                                  ( long ) AvailableLightCustomReportNonDateKey.SyntheticMonitorPingReplySourceAddress );
      /// <summary>
      /// Range of 1 to 4 for the number of random dimensions. For version 2, any draw above 1 adds
      /// a secondary dimension.
      /// </summary>
      private static readonly RandomizeParameter RandomizeCountDimensions = new RandomizeParameter( RandomizeCountDimensionsKey, 1, 4 );
      /// <summary>
      /// AggregateForBgp assigns this static list by reference, so every graph it switches to
      /// ASN-only holds this same list instance.
      /// </summary>
      private static readonly List<AvailableLightCustomReportNonDateKey> ListAsnOnly = new List<AvailableLightCustomReportNonDateKey>() { AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderASN };
      /// <summary>
      /// Scratch list of section names built in the first hop pass of the private Aggregate and
      /// read back by index in the second pass. ResetTemporaryMembers clears it.
      /// </summary>
      private List<string> _listPathSectionNames = new List<string>( 10 );
      /// <summary>
      /// Scratch builder for the unique path string of the trace being aggregated. Its length is
      /// reset at the start of each hop aggregation.
      /// </summary>
      private StringBuilder _pathStringBuilder = new StringBuilder( 255 );

      /// <summary>
      /// Version 4 writes dimension types as ushort, version 3 writes them as byte with a count
      /// prefix, and versions below 3 use the fixed primary/secondary layout.
      /// </summary>
      public const byte CurrentVersionValue = 4;
      public const string ClassName = "TraceRouteGraphData";
      public const string RandomizeVersionKey = ClassName + ".Version";
      public const string RandomizeCountTraceRoutesKey = ClassName + ".CountTraceRoutes";
      public const string RandomizeDimensionTypeKey = ClassName + ".DimensionType";
      public const string RandomizeCountDimensionsKey = ClassName + ".CountDimensions";
      /// <summary>
      /// Capacity hints for the JSON element list. Version 1 selects the smaller one, and later
      /// versions select the larger.
      /// </summary>
      private const int JsonSizeV1 = 4;
      private const int JsonSizeV2 = 5;
      /// <summary>
      /// Dead hops are written into a path as the count between two of these, for example "|2|".
      /// </summary>
      private const char DeadHopBorder = '|';
      /// <summary>
      /// Separator between the fields of the traceroute dedupe key built in GetTraceRouteKey.
      /// </summary>
      private const char KeySeparator = '|';
      /// <summary>
      /// Joins per-dimension values when more than one dimension is configured, giving for example
      /// "A:B".
      /// </summary>
      public const char MultiDimensionSeparator = ':';
      /// <summary>
      /// Separates consecutive distinct sections in a path string.
      /// </summary>
      public const char PathSeparator = '-';
      /// <summary>
      /// Repeats of the same section under an address-based dimension are written as the count in
      /// brackets, for example "[1]".
      /// </summary>
      public const char RepeatingIPOpenDelimiter = '[';
      public const char RepeatingIPCloseDelimiter = ']';
      private const int ExpectedHopsPerTraceRoute = 15;
      private const int DefaultCapacity = 101;
      private const int MaxCapacity = 1001;
      /// <summary>
      /// Capacity hint for the dedupe key builder: the digit widths of its numeric parts plus three
      /// separators.
      /// </summary>
      private static readonly int KeyRecordStringMaxLength = StringUtility.LongDecimalDigitsLength + StringUtility.ByteDecimalDigitsLength + 2 * StringUtility.ShortDecimalDigitsLength + 3;
      /// <summary>
      /// Ordered dimension types. Index 0 is the primary dimension that drives path building, and
      /// AddDefaultDimensionIfEmpty keeps the list non-empty after construction and reads.
      /// </summary>
      private List<AvailableLightCustomReportNonDateKey> _listDimensionTypes;
      public int? ClientId { get; set; }
      public int CountDictionaryIpAddressLookupData { get { return _dictionaryIpAddressLookupData?.Count ?? 0; } }
      public int CountDimensionTypes { get { return _listDimensionTypes?.Count ?? 0; } }
      public int CountPaths { get { return _listPathData.Count; } }
      public int CountParentChildData { get { return _listParentChildData.Count; } }

      [DataMember]
      public TraceRouteIpAddressLookupData[] ArrayIpAddressLookupData
      {
         // Returns a fresh array of the lookup entries in dictionary order, or null when there is
         // no dictionary.
         get
         {
            var dictionary = _dictionaryIpAddressLookupData;
            return dictionary == null ? null : dictionary.Values.ToArray();
         }
         set
         {
            // A null array clears the dictionary, so later aggregation skips address lookups until
            // InitContainers creates it again.
            if ( value == null )
            {
               _dictionaryIpAddressLookupData = null;
            }
            else
            {
               // Entries without an AddressStruct are dropped. A later entry with the same address
               // overwrites an earlier one.
               _dictionaryIpAddressLookupData = new Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData>( 1 + 2 * value.Length );
               foreach ( var t in value )
               {
                  if ( t.AddressStruct.HasValue )
                  {
                     _dictionaryIpAddressLookupData[ t.AddressStruct.Value ] = t;
                  }
               }
            }
         }
      }
      /// <summary>
      /// Lookup data keyed by address. It exists only when an address or ASN dimension is set at
      /// InitContainers time or was deserialized. UpdateDictionaryIpAddressLookupData expects it to
      /// be non-null.
      /// </summary>
      private Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData> _dictionaryIpAddressLookupData;
      [DataMember]
      public Dictionary<System.Net.IPAddress, TraceRouteIpAddressLookupData> DictionaryIpAddressLookupData
      {
         // Builds a new dictionary on each call by converting every key to an IPAddress object, so
         // changes to the returned dictionary do not reach the stored data.
         get
         {
            if ( _dictionaryIpAddressLookupData == null )
            {
               return null;
            }
            var dictionary = new Dictionary<System.Net.IPAddress, TraceRouteIpAddressLookupData>( _dictionaryIpAddressLookupData.Count );
            foreach ( var t in _dictionaryIpAddressLookupData )
            {
               dictionary[ t.Key.ToIPAddressObject() ] = t.Value;
            }
            return dictionary;
         }
         set
         {
            if ( value == null )
            {
               _dictionaryIpAddressLookupData = null;
            }
            else
            {
               // Converts each IPAddress key back to IPAddressStruct. Keys that convert to the
               // same struct keep the last value.
               _dictionaryIpAddressLookupData = new Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData>( 1 + 2 * value.Count );
               foreach ( var t in value )
               {
                  _dictionaryIpAddressLookupData[ new IPAddressStruct( t.Key ) ] = t.Value;
               }
            }
         }
      }
      /// <summary>
      /// Returns the first dimension type. The setter ignores its value, so serializers can write
      /// this member but not change it through it.
      /// </summary>
      [DataMember]
      public AvailableLightCustomReportNonDateKey DimensionType { get { return _listDimensionTypes[ 0 ]; } set { } }
      /// <summary>
      /// Null when only one dimension type is configured. The setter ignores its value, as
      /// DimensionType's does.
      /// </summary>
      [DataMember]
      public AvailableLightCustomReportNonDateKey? DimensionTypeSecondary { get { return _listDimensionTypes.Count > 1 ? _listDimensionTypes[ 1 ] : ( AvailableLightCustomReportNonDateKey? ) null; } set { } }
      public List<AvailableLightCustomReportNonDateKey> ListDimensionTypes
      {
         get { return _listDimensionTypes; }
         // A non-null value rebuilds the list through AddDimensionType, so invalid and duplicate
         // types are dropped and the address/ASN flags are recomputed. A null value keeps the
         // current list. Either way an empty result falls back to the responder IP default.
         // Containers are not recreated here, so this must run before InitContainers for the
         // lookup dictionary to exist.
         set
         {
            if ( value != null )
            {
               _listDimensionTypes = null;
               _hasAddressType = false;
               _hasAsnType = false;
               foreach ( var t in value )
               {
                  AddDimensionType( t );
               }
            }
            AddDefaultDimensionIfEmpty();
         }
      }
      public int? DivisionId { get; set; }
      /// <summary>
      /// Selects the capacity hint for the JSON element list from the current version.
      /// </summary>
      public int JsonSize
      {
         get
         {
            return Version <= 1 ? JsonSizeV1 : JsonSizeV2;
         }
      }
      private List<TraceRoutePathData> _listPathData;
      [DataMember]
      public List<TraceRoutePathData> ListPathData
      {
         get { return _listPathData; }
         set { _listPathData = value; }
      }
      private List<TraceRouteParentChildData> _listParentChildData;
      [DataMember]
      public List<TraceRouteParentChildData> ListTraceRouteParentChildData
      {
         get { return _listParentChildData; }
         set { _listParentChildData = value; }
      }
      private bool _hasAddressType;
      private bool _hasAsnType;
      private bool _hasPingBasedData;
      /// <summary>
      /// When true, hops without an address still produce a section name instead of being counted
      /// as dead hops. This setting is not serialized, and the copy constructor does not carry it.
      /// </summary>
      private bool _treatUnknownHopAsPathNode;
      [IgnoreDataMember]
      public bool TreatUnknownHopAsPathNode
      {
         get { return _treatUnknownHopAsPathNode; }
         set { _treatUnknownHopAsPathNode = value; }
      }
      public override byte CurrentVersion { get { return CurrentVersionValue; } }
      /// <summary>
      /// Sets up the default responder IP dimension before InitContainers, so the lookup dictionary
      /// is created for it.
      /// </summary>
      public TraceRouteGraphData()
      {
         AddDefaultDimensionIfEmpty();
         InitContainers( DefaultCapacity );
      }
      /// <summary>
      /// Dimensions are assigned before Init so that InitContainers sees the address/ASN flags and
      /// creates the lookup dictionary when needed.
      /// </summary>
      public TraceRouteGraphData( List<AvailableLightCustomReportNonDateKey> dimensionTypes, ICollection<Results> listResults = null )
      {
         ListDimensionTypes = dimensionTypes;
         Init( listResults );
      }
      public TraceRouteGraphData( AvailableLightCustomReportNonDateKey dimensionType, ICollection<Results> listResults = null )
      {
         ListDimensionTypes = new List<AvailableLightCustomReportNonDateKey>() { dimensionType };
         Init( listResults );
      }
      /// <summary>
      /// Deep copy: lookup entries, paths and parent-child records are copied through their copy
      /// constructors. The string-keyed index dictionaries start empty and are filled later by
      /// PopulateNonSerializedContainers when this graph is aggregated into or merged from. The
      /// source's path and parent-child lists must be non-null.
      /// </summary>
      public TraceRouteGraphData( TraceRouteGraphData copyFrom )
         : base( copyFrom )
      {
         ClientId = copyFrom.ClientId;
         DivisionId = copyFrom.DivisionId;
         _hasAddressType = copyFrom._hasAddressType;
         _hasAsnType = copyFrom._hasAsnType;
         _hasPingBasedData = copyFrom._hasPingBasedData;
         int count = copyFrom.CountDimensionTypes;
         if ( 0 < count )
         {
            // The dimension list is copied only when non-empty. Otherwise the field stays
            // unassigned and no default is added here.
            _listDimensionTypes = new List<AvailableLightCustomReportNonDateKey>( copyFrom._listDimensionTypes );
         }
         InitContainers( DefaultCapacity, initializeNonSerializedMembersOnly: true );
         count = copyFrom.CountDictionaryIpAddressLookupData;
         if ( 0 < count )
         {
            _dictionaryIpAddressLookupData = new Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData>( Math.Max( DefaultCapacity, 1 + 2 * count ) );
            foreach ( var kvp in copyFrom._dictionaryIpAddressLookupData )
            {
               _dictionaryIpAddressLookupData[ kvp.Key ] = new TraceRouteIpAddressLookupData( kvp.Value );
            }
         }
         else
         {
            _dictionaryIpAddressLookupData = new Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData>( DefaultCapacity );
         }
         _listPathData = new List<TraceRoutePathData>( Math.Max( DefaultCapacity, copyFrom._listPathData.Count ) );
         foreach ( var pathData in copyFrom._listPathData )
         {
            _listPathData.Add( new TraceRoutePathData( pathData ) );
         }
         _listParentChildData = new List<TraceRouteParentChildData>( Math.Max( DefaultCapacity, copyFrom._listParentChildData.Count ) );
         foreach ( var childData in copyFrom._listParentChildData )
         {
            _listParentChildData.Add( new TraceRouteParentChildData( childData ) );
         }
      }
      public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
      {
         return RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
      }
      /// <summary>
      /// ASN counts as address-based only when includeAsn is true. The responder IP and
      /// internet-service dimensions always do. The private Aggregate uses the default, and
      /// GetDimensionString passes true so that ASN dimensions also feed the lookup table.
      /// </summary>
      public static bool IsDimensionTypeAddressBased( AvailableLightCustomReportNonDateKey dimensionType, bool includeAsn = false )
      {
         var isAddressBased = false;
         switch ( dimensionType )
         {
            case AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderASN:
               if ( includeAsn )
               {
                  isAddressBased = true;
               }
               break;
            case AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderIP:
            case AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderIpInternetServiceKeyAndContinentKey:
               isAddressBased = true;
               break;
         }
         return isAddressBased;
      }
      /// <summary>
      /// Whitelist used by AddDimensionType. Types outside this switch are silently ignored when
      /// dimensions are set.
      /// </summary>
      public static bool IsValidDimensionTypeForGraph( AvailableLightCustomReportNonDateKey dimensionType )
      {
         var isValid = false;
         switch ( dimensionType )
         {
            case AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderIP:
            case AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderASN:
            case AvailableLightCustomReportNonDateKey.SyntheticMonitorPingReplyAddressFullDetail:
            case AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderIpCountryKeyAndContinentKey:
            case AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderIpCityKeyAndContinentKey:
            case AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderIpInternetServiceKeyAndContinentKey:
            case AvailableLightCustomReportNonDateKey.SyntheticMonitorDestinationIP:
            case AvailableLightCustomReportNonDateKey.SyntheticMonitorPingReplyStatus:
            case AvailableLightCustomReportNonDateKey.SyntheticMonitorPingReplySourceAddress:
               isValid = true;
               break;
         }
         return isValid;
      }
      /// <summary>
      /// Tracks the max and min of a byte metric over paths and the indexes of every path tied at
      /// each. Zero is skipped, and a min of 0 means "not set yet". Example for city counts 3, 0,
      /// 3, 1 at paths 0 to 3: after path 0, max is 3 [0] and min is 3 [0]; path 1 is skipped;
      /// after path 2, max is [0,2] and min is [0,2]; path 3 lowers min to 1 [3]. The result is max
      /// {0,2} and min {3}.
      /// </summary>
      private static void HandleMinMax( byte value, /* By Ref */ ref byte max, /* By Ref */ ref byte min, IList<int> listMax, IList<int> listMin, int indexPath )
      {
         if ( 0 == value )
         {
            return;
         }
         if ( value >= max )
         {
            if ( value > max )
            {
               max = value;
               listMax.Clear();
            }
            listMax.Add( indexPath );
         }
         bool first = ( 0 == min );
         if ( first || value <= min )
         {
            if ( first || value < min )
            {
               min = value;
               listMin.Clear();
            }
            listMin.Add( indexPath );
         }
      }
      /// <summary>
      /// Same as the byte overload, but any value at or below zero is skipped. Min still uses 0 as
      /// the "not set yet" marker.
      /// </summary>
      private static void HandleMinMax( int value, /* By Ref */ ref int max, /* By Ref */ ref int min, IList<int> listMax, IList<int> listMin, int indexPath )
      {
         if ( 0 >= value )
         {
            return;
         }
         if ( value >= max )
         {
            if ( value > max )
            {
               max = value;
               listMax.Clear();
            }
            listMax.Add( indexPath );
         }
         bool first = ( 0 == min );
         if ( first || value <= min )
         {
            if ( first || value < min )
            {
               min = value;
               listMin.Clear();
            }
            listMin.Add( indexPath );
         }
      }
      /// <summary>
      /// Double variant. Zero values take part, so callers start max and min at -1 and a negative
      /// min marks "not set yet". Example for packet loss 0, 25, 0: path 0 sets max and min to 0;
      /// path 1 raises max to 25 [1]; path 2 ties min, giving max {1} and min {0,2}.
      /// </summary>
      private static void HandleMinMax( double value, /* By Ref */ ref double max, /* By Ref */ ref double min, IList<int> listMax, IList<int> listMin, int indexPath )
      {
         if ( value >= max )
         {
            if ( value > max )
            {
               max = value;
               listMax.Clear();
            }
            listMax.Add( indexPath );
         }
         if ( 0d > min || value <= min )
         {
            if ( 0d > min || value < min )
            {
               min = value;
               listMin.Clear();
            }
            listMin.Add( indexPath );
         }
      }
      /// <summary>
      /// Dedupe key built from both location ids, the monitor type as a byte and the timestamp
      /// ticks. Location 12, secondary 0 and type 3 give "12|0|3|" followed by the ticks.
      /// </summary>
      private static string GetTraceRouteKey( int syntheticLocationId, int syntheticLocationIdSecondary, AvailableMonitorType monitorType, DateTime timestampUtc )
      {
         var sb = new StringBuilder( KeyRecordStringMaxLength );
         sb
            .Append( syntheticLocationId ).Append( KeySeparator )
            .Append( syntheticLocationIdSecondary ).Append( KeySeparator )
            .Append( ( byte ) monitorType ).Append( KeySeparator )
            .Append( timestampUtc.Ticks );
         return sb.ToString();
      }
      public object Clone()
      {
         return new TraceRouteGraphData( this );
      }
      /// <summary>
      /// Layout after the base record: versions below 3 write the primary type byte, then the
      /// lookup dictionary, paths and parent-child lists, and from version 2 a presence flag and an
      /// optional secondary byte. Later versions write a count byte and then the types as bytes
      /// (version 3) or ushorts (version 4) before the same three collections. Read must mirror
      /// this order exactly.
      /// </summary>
      public override void Write( BinaryWriter writer )
      {
         base.Write( writer );
         byte version = Version;
         if ( 3 > version )
         {
            writer.Write( ( byte ) DimensionType );
            writer.WriteDictionary4( _dictionaryIpAddressLookupData );
            writer.WriteCollection4( _listPathData );
            writer.WriteCollection4( _listParentChildData );
            if ( 1 < version )
            {
               bool hasSecondaryDimension = DimensionTypeSecondary.HasValue;
               writer.Write( hasSecondaryDimension );
               if ( hasSecondaryDimension )
               {
                  writer.Write( ( byte ) DimensionTypeSecondary.Value );
               }
            }
         }
         else
         {
            // The count is capped at 255 because it is stored in one byte, and only that many
            // types are written.
            int countDimensions = Math.Min( byte.MaxValue, CountDimensionTypes );
            writer.Write( ( byte ) countDimensions );
            for ( int index = 0; index < countDimensions; index++ )
            {
               if ( 3 < version )
               {
                  writer.Write( ( ushort ) _listDimensionTypes[ index ] );
               }
               else
               {
                  writer.Write( ( byte ) _listDimensionTypes[ index ] );
               }
            }
            writer.WriteDictionary4( _dictionaryIpAddressLookupData );
            writer.WriteCollection4( _listPathData );
            writer.WriteCollection4( _listParentChildData );
         }
         writer.WriteEndOfRecord();
      }
      /// <summary>
      /// Writes a JSON array whose first element is the version. The rest follows the same
      /// per-version order as the binary Write, with a missing secondary dimension written as JSON
      /// null. JsonSize only sets the list capacity.
      /// </summary>
      public void Write( out JsonObject writer )
      {
         var list = new List<JsonObject>( JsonSize );
         byte version = Version;
         list.Add( new JsonObject( version ) );
         if ( 3 > version )
         {
            list.Add( new JsonObject( ( byte ) DimensionType ) );
            list.Add( JsonObject.ConvertDictionaryToJsonObject( _dictionaryIpAddressLookupData ) );
            list.Add( JsonObject.ConvertListToJsonObject( _listPathData ) );
            list.Add( JsonObject.ConvertListToJsonObject( _listParentChildData ) );
            if ( 1 < version )
            {
               list.Add( DimensionTypeSecondary.HasValue ? new JsonObject( ( byte ) DimensionTypeSecondary.Value ) : JsonObject.Null );
            }
         }
         else
         {
            // From version 3 the dimension types go out as an integer array. A null list yields a
            // null conversion input.
            list.Add( JsonObject.ConvertArrayToJsonObject( _listDimensionTypes?.Select( d => ( int ) d ).ToArray() ) );
            list.Add( JsonObject.ConvertDictionaryToJsonObject( _dictionaryIpAddressLookupData ) );
            list.Add( JsonObject.ConvertListToJsonObject( _listPathData ) );
            list.Add( JsonObject.ConvertListToJsonObject( _listParentChildData ) );
         }
         writer = new JsonObject( list );
      }
      /// <summary>
      /// Dimension state is cleared before reading because AddDimensionType skips types already
      /// present and recomputes the address/ASN flags. The version comes from base.Read, so the
      /// layout branch matches what Write produced for that version.
      /// </summary>
      public override void Read( BinaryReader reader )
      {
         base.Read( reader );
         byte version = Version;
         _listDimensionTypes = null;
         _hasAddressType = false;
         _hasAsnType = false;
         if ( 3 > version )
         {
            AddDimensionType( ( AvailableLightCustomReportNonDateKey ) reader.ReadByte() );
            reader.ReadDictionary4( ref _dictionaryIpAddressLookupData );
            reader.ReadList4( ref _listPathData );
            reader.ReadList4( ref _listParentChildData );
            if ( 1 < version )
            {
               bool hasSecondaryDimension = reader.ReadBoolean();
               if ( hasSecondaryDimension )
               {
                  AddDimensionType( ( AvailableLightCustomReportNonDateKey ) reader.ReadByte() );
               }
            }
         }
         else
         {
            // From version 3, stored types are added directly without the graph whitelist or
            // duplicate check, while CheckDimensionType still updates the flags.
            int countDimensions = reader.ReadByte();
            if ( 0 < countDimensions )
            {
               _listDimensionTypes = new List<AvailableLightCustomReportNonDateKey>( countDimensions );
               for ( int index = 0; index < countDimensions; index++ )
               {
                  AvailableLightCustomReportNonDateKey dimensionType;
                  if ( 3 < version )
                  {
                     dimensionType = ( AvailableLightCustomReportNonDateKey ) reader.ReadUInt16();
                  }
                  else
                  {
                     dimensionType = ( AvailableLightCustomReportNonDateKey ) reader.ReadByte();
                  }
                  _listDimensionTypes.Add( dimensionType );
                  CheckDimensionType( dimensionType );
               }
            }
            reader.ReadDictionary4( ref _dictionaryIpAddressLookupData );
            reader.ReadList4( ref _listPathData );
            reader.ReadList4( ref _listParentChildData );
         }
         // A stream with no dimension types ends up with the responder IP default.
         AddDefaultDimensionIfEmpty();
         reader.ReadEndOfRecord();
      }
      /// <summary>
      /// The version is read first because JsonSize and the element layout depend on it.
      /// </summary>
      public void Read( JsonObject reader )
      {
         reader.ValidateArray( 4 );
         var list = reader.ArrayObject;
         int idx = 0;
         Version = ( byte ) list[ idx++ ].IntegerObject;
         reader.ValidateArray( JsonSize );
         _listDimensionTypes = null;
         _hasAddressType = false;
         _hasAsnType = false;
         byte version = Version;
         if ( 3 > version )
         {
            // Values pass through ushort before the enum cast, which matches the version 4 binary
            // width.
            AddDimensionType( ( AvailableLightCustomReportNonDateKey ) ( ushort ) list[ idx++ ].IntegerObject );
            JsonObject.ConvertJsonObjectToDictionary( list[ idx++ ], ref _dictionaryIpAddressLookupData );
            JsonObject.ConvertJsonObjectToList( list[ idx++ ], ref _listPathData );
            JsonObject.ConvertJsonObjectToList( list[ idx++ ], ref _listParentChildData );
            if ( 1 < version )
            {
               var jsonDimensionTypeSecondary = list[ idx++ ];
               // Write emits JSON null when there is no secondary dimension, so only an integer
               // element adds one.
               if ( jsonDimensionTypeSecondary.IsInteger )
               {
                  AddDimensionType( ( AvailableLightCustomReportNonDateKey ) ( ushort ) jsonDimensionTypeSecondary.IntegerObject );
               }
            }
         }
         else
         {
            // This goes through the ListDimensionTypes setter, so invalid and duplicate types are
            // dropped. Since the list was nulled above, a null array falls back to the default
            // dimension.
            ListDimensionTypes = list[ idx++ ].ArrayObject?.Select( j => ( AvailableLightCustomReportNonDateKey ) ( ushort ) j.IntegerObject ).ToList();
            JsonObject.ConvertJsonObjectToDictionary( list[ idx++ ], ref _dictionaryIpAddressLookupData );
            JsonObject.ConvertJsonObjectToList( list[ idx++ ], ref _listPathData );
            JsonObject.ConvertJsonObjectToList( list[ idx++ ], ref _listParentChildData );
         }
         AddDefaultDimensionIfEmpty();
      }
      public int CompareTo( object obj )
      {
         TraceRouteGraphData trg = obj as TraceRouteGraphData;
         return trg == null ? 1 : CompareTo( trg );
      }
      /// <summary>
      /// Orders graphs by size only: path count first, then parent-child count, then lookup entry
      /// count. Graphs of equal size compare as 0 even when their contents differ.
      /// </summary>
      public int CompareTo( TraceRouteGraphData other )
      {
         int compareTo = CountPaths.CompareTo( other.CountPaths );
         if ( 0 == compareTo )
         {
            compareTo = CountParentChildData.CompareTo( other.CountParentChildData );
            if ( 0 == compareTo )
            {
               compareTo = CountDictionaryIpAddressLookupData.CompareTo( other.CountDictionaryIpAddressLookupData );
            }
         }
         return compareTo;
      }
      public override bool Equals( object obj )
      {
         TraceRouteGraphData trg = obj as TraceRouteGraphData;
         return trg != null && Equals( trg );
      }
      /// <summary>
      /// A null lookup dictionary and an empty one compare equal, because the dictionaries are
      /// compared only when both counts are non-zero. Dimension order matters, because the list is
      /// compared as a sequence.
      /// </summary>
      public bool Equals( TraceRouteGraphData other )
      {
         int countDictionaryIpAddressLookupData = CountDictionaryIpAddressLookupData;
         var equals = base.Equals( other ) &&
                      _listDimensionTypes.SafeSequenceEqual( other._listDimensionTypes ) &&
                      countDictionaryIpAddressLookupData.Equals( other.CountDictionaryIpAddressLookupData ) &&
                      ( 0 == countDictionaryIpAddressLookupData || ObjectUtility.Equals( _dictionaryIpAddressLookupData, other._dictionaryIpAddressLookupData ) ) &&
                      _listPathData.SafeSequenceEqual( other._listPathData ) &&
                      _listParentChildData.SafeSequenceEqual( other._listParentChildData );
         return equals;
      }
      public override int GetHashCode()
      {
         return base.GetHashCode();
      }
      /// <summary>
      /// Builds an HTML table row for the monitor view. The parent-child and lookup sections are
      /// emitted only when they have entries.
      /// </summary>
      public override string GetMonitorContent( MonitorFormat format )
      {
         var writer = new MivoRia.Common.Core.Web.HtmlWriter();
         writer.Tr().TableKeyValueRecord( $"Dimension-Types ({CountDimensionTypes})", MonitorQuerySingleton.GetMonitorList( format, _listDimensionTypes ) );
         writer.TableKeyValueRecord( $"List-Path-Data ({CountPaths})", MonitorQuerySingleton.GetMonitorHeaderContentFooter( format, _listPathData ) );
         int count = CountParentChildData;
         if ( 0 < count )
         {
            writer.TableKeyValueRecord( $"List-Parent-Child-Data ({count})", MonitorQuerySingleton.GetMonitorHeaderContentFooter( format, _listParentChildData ) );
         }
         if ( 0 < CountDictionaryIpAddressLookupData )
         {
            writer.TableKeyValueRecord( "Dictionary-IP-Address-Lookup-Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter( format, _dictionaryIpAddressLookupData ) );
         }
         writer.TrEnd();
         return writer.ToString();
      }
      /// <summary>
      /// Clear runs first and dereferences the working dictionaries and lists, so the containers
      /// must already exist, as they do after any constructor. The dimensions are chosen per
      /// version, and the containers are then recreated so the lookup dictionary matches the new
      /// dimensions. Between 10 and 50 random traceroutes are aggregated with the same timestamp,
      /// and path flags are not finalized here.
      /// </summary>
      public void Randomize( IDictionary<string, RandomizeParameter> parameters )
      {
         Clear();
         Version = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
         byte version = Version;
         _listDimensionTypes = null;
         if ( 3 > version )
         {
            AddDimensionType( ( AvailableLightCustomReportNonDateKey ) RandomizeUtility.RandomByte( parameters, RandomizeDimensionType ) );
            if ( 1 < version )
            {
               // Version 2 supports at most one secondary dimension, so any count above 1 adds
               // exactly one more random type.
               if ( 1 < RandomizeUtility.RandomInt( parameters, RandomizeCountDimensions ) )
               {
                  AddDimensionType( ( AvailableLightCustomReportNonDateKey ) RandomizeUtility.RandomByte( parameters, RandomizeDimensionType ) );
               }
            }
         }
         else
         {
            int countDimensions = RandomizeUtility.RandomInt( parameters, RandomizeCountDimensions );
            if ( 0 < countDimensions )
            {
               // Random types that fail the graph whitelist or repeat are dropped by the setter,
               // so fewer than countDimensions types may remain.
               ListDimensionTypes = Enumerable.Range( 1, countDimensions ).Select( d => ( AvailableLightCustomReportNonDateKey ) RandomizeUtility.RandomByte( parameters, RandomizeDimensionType ) ).ToList();
            }
         }
         AddDefaultDimensionIfEmpty();
         InitContainers( DefaultCapacity );
         List<TraceRouteData> listTraceRoute = null;
         RandomizeUtility.RandomizeList( ref listTraceRoute, RandomizeUtility.RandomInt( parameters, RandomizeCountTraceRoutes ), true );
         var utcNow = DateTime.UtcNow;
         listTraceRoute?.ForEach( x => Aggregate( x, utcNow, false ) );
      }
      /// <summary>
      /// Measurements of other types are ignored. The Aggregate(double), Aggregate(long) and
      /// counter calls below are no-ops, since graph data grows only through path aggregation.
      /// </summary>
      public void Aggregate( IMeasurement measurement )
      {
         TraceRouteGraphData trg = measurement as TraceRouteGraphData;
         if ( trg != null )
         {
            Aggregate( trg );
         }
      }
      public void AggregateLight( IMeasurement measurement )
      {
         Aggregate( measurement );
      }
      public void Aggregate( double value )
      {
         return;
      }
      public void Aggregate( long value )
      {
         return;
      }
      public void DecrementCounter()
      {
         return;
      }
      public void IncrementCounter( long incr = 1 )
      {
         return;
      }
      public MeasurementClassType MeasurementClass { get { return MeasurementClassType.TraceRouteGraph; } }
      /// <summary>
      /// The counter is the number of distinct paths. Its setter ignores assigned values.
      /// </summary>
      public long Counter { get { return _listPathData.Count; } set { } }
      public double CounterDouble { get { return ( double ) Counter; } set { } }
      public double? CounterNullable
      {
         get
         {
            var counter = Counter;
            // Null rather than 0 when the graph has no paths.
            return ( counter > 0 ) ? counter : ( double? ) null;
         }
      }
      public double? WeightedCounterNullable { get { return CounterNullable; } }
      private StringBuilder _dimensionStringBuilder;
      public string GetDimensionString( IPingProperties ping, DateTime utcNow, bool doUniquePathCheck = false, bool isGlimpse = false )
      {
         if ( _listDimensionTypes.Count == 1 )
         {
            return GetDimensionString( _listDimensionTypes[ 0 ], ping, utcNow, doUniquePathCheck, isGlimpse );
         }
         if ( _dimensionStringBuilder == null )
         {
            _dimensionStringBuilder = new StringBuilder();
         }
         else
         {
            _dimensionStringBuilder.Clear();
         }
         for ( int indexDimension = 0; indexDimension < _listDimensionTypes.Count; indexDimension++ )
         {
            if ( 0 < indexDimension )
            {
               _dimensionStringBuilder.Append( MultiDimensionSeparator );
            }
            _dimensionStringBuilder.Append( GetDimensionString( _listDimensionTypes[ indexDimension ], ping, utcNow, doUniquePathCheck, isGlimpse ) );
         }
         return _dimensionStringBuilder.ToString();
      }
      /// <summary>
      /// The unique-path flag passed to GetTraceRoutePathValue is switched off for glimpse data.
      /// When a path section is built for an address-based dimension, ASN included, the hop's
      /// address is also recorded in the lookup table. The internet-service dimension records the
      /// first non-private address, and the other dimensions record the hop's own address.
      /// </summary>
      private string GetDimensionString( AvailableLightCustomReportNonDateKey dimensionType, IPingProperties ping, DateTime utcNow, bool doUniquePathCheck = false, bool isGlimpse = false )
      {
         var result = SyntheticNodeTraceRouteRawData.GetTraceRoutePathValue( dimensionType, ping, utcNow, doUniquePathCheck && !isGlimpse, ClientId, DivisionId );
         if ( !string.IsNullOrEmpty( result ) && doUniquePathCheck && IsDimensionTypeAddressBased( dimensionType, includeAsn: true ) )
         {
            var address = AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderIpInternetServiceKeyAndContinentKey != dimensionType ? ping.AddressStruct.GetValueOrDefault() : ping.AddressStructFirstNonPrivateNetworkPrioritized.GetValueOrDefault();
            UpdateDictionaryIpAddressLookupData( address, ping, isGlimpse );
         }
         return result;
      }
      /// <summary>
      /// Creates a lookup entry the first time an address is seen and updates it on later
      /// sightings. For public addresses the ping's ASN, city and country seed the entry. When the
      /// geography job is running and the data is not glimpse, country and city are overwritten by
      /// AssignGeoIpValues, even with 0 or null, while its ASN replaces the seed only when
      /// non-zero. Internet-service ids are copied for private addresses too.
      /// </summary>
      private void UpdateDictionaryIpAddressLookupData( IPAddressStruct address, IAddressHostProperties pingOrTraceRoute, bool isGlimpse )
      {
         bool isPrivateAddress = SyntheticNode.SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate( address );
         TraceRouteIpAddressLookupData ipAddressLookupData;
         if ( !_dictionaryIpAddressLookupData.TryGetValue( address, out ipAddressLookupData ) )
         {
            int? asn = null;
            int? cityId = null;
            byte countryId = 0;
            HashSet<int> hashSetInternetServiceDetailsIds = null;
            if ( pingOrTraceRoute is IPingProperties ping )
            {
               if ( !isPrivateAddress )
               {
                  asn = ping.AsnValue;
                  cityId = ping.CityId;
                  countryId = ping.CountryId;
               }
               hashSetInternetServiceDetailsIds = ping.SetInternetServiceDetailsIds;
            }
            var instance = FeederGeographyIpRangeJob.Instance;
            if ( null != instance && !isPrivateAddress && !isGlimpse )
            {
               var asnUpdated = 0;
               short? internetServiceDetailsId = null;
               byte countryIdUpdated = 0;
               int? cityIdUpdated = null;
               // The flag argument is true only when no ASN was available from the ping.
               PingData.AssignGeoIpValues( AvailableGeoIpLookupOptions.None, address, ClientId, DivisionId, null == asn, ref cityIdUpdated, ref internetServiceDetailsId, ref countryIdUpdated, ref asnUpdated );
               if ( 0 != asnUpdated )
               {
                  asn = asnUpdated;
               }
               countryId = countryIdUpdated;
               cityId = cityIdUpdated;
            }
            ipAddressLookupData = new TraceRouteIpAddressLookupData( address, asn, cityId, countryId, pingOrTraceRoute?.HostName, pingOrTraceRoute?.HostNameHashDJB2 );
            if ( null != hashSetInternetServiceDetailsIds && hashSetInternetServiceDetailsIds.Count > 0 )
            {
               foreach ( var id in hashSetInternetServiceDetailsIds )
               {
                  ipAddressLookupData.AddInternetServiceDetails( id );
               }
            }
            _dictionaryIpAddressLookupData.Add( address, ipAddressLookupData );
         }
         else if ( null != pingOrTraceRoute )
         {
            ipAddressLookupData.UpdateMembers( pingOrTraceRoute, isPrivateAddress );
         }
      }
      /// <summary>
      /// Linear scan of the dimension list. False when the list is empty.
      /// </summary>
      public bool HasDimensionType( AvailableLightCustomReportNonDateKey dimensionType )
      {
         var result = false;
         int countDimensions = CountDimensionTypes;
         for ( int dimension = 0; dimension < countDimensions; dimension++ )
         {
            result = _listDimensionTypes[ dimension ] == dimensionType;
            if ( result )
            {
               break;
            }
         }
         return result;
      }
      // Note this is somewhat dependent upon _hasPingBasedData for calls into FinalizePathFlags
      public void Clear()
      {
         // Containers are emptied rather than replaced, and the dimension list is kept. The lookup
         // dictionary may be null, so only it is null-checked.
         _hasPingBasedData = false;
         _dictionaryIpAddressLookupData?.Clear();
         _dictionaryParentChildData.Clear();
         _dictionaryPathData.Clear();
         _listPathData.Clear();
         _listParentChildData.Clear();
      }
      /// <summary>
      /// The default dimension is ensured before InitContainers, so the lookup dictionary is
      /// created whenever an address or ASN dimension is active.
      /// </summary>
      public void Init( ICollection<Results> listResults )
      {
         AddDefaultDimensionIfEmpty();
         InitContainers( DefaultCapacity );
         Populate( listResults );
      }
      /// <summary>
      /// Types outside the graph whitelist and types already in the list are ignored. The list is
      /// created on first use, and the address/ASN flags are updated.
      /// </summary>
      public void AddDimensionType( AvailableLightCustomReportNonDateKey dimensionType )
      {
         if ( IsValidDimensionTypeForGraph( dimensionType ) &&
              _listDimensionTypes?.Contains( dimensionType ) != true )
         {
            if ( _listDimensionTypes == null )
            {
               _listDimensionTypes = new List<AvailableLightCustomReportNonDateKey>();
            }
            _listDimensionTypes.Add( dimensionType );
            CheckDimensionType( dimensionType );
         }
      }
      /// <summary>
      /// Each result's traceroute is aggregated once per key of location pair, monitor type and
      /// timestamp, so the same trace reported twice counts once. ASN values are assigned only
      /// while the geography job exists. Path flags are finalized once at the end without resetting
      /// earlier flags.
      /// </summary>
      public void Populate( ICollection<Results> listResults, bool preferLastHop = false )
      {
         int countResults = listResults?.Count ?? 0;
         if ( 0 == countResults )
         {
            return;
         }
         var feederGeographyIpRangeJob = FeederGeographyIpRangeJob.Instance;
         var utcNow = DateTime.UtcNow;
         var traceRouteKeys = new Dictionary<string, bool>( 1 + 2 * countResults );
         foreach ( var results in listResults )
         {
            var traceRoute = results.GetTraceRouteData();
            if ( traceRoute != null )
            {
               var key = GetTraceRouteKey( results.SyntheticLocationId, results.SyntheticLocationIdSecondary, results.MonitorTypeValue, traceRoute.TimestampUtc );
               if ( !traceRouteKeys.ContainsKey( key ) )
               {
                  traceRouteKeys[ key ] = true;
                  if ( null != feederGeographyIpRangeJob )
                  {
                     traceRoute.AssignAsnValues( feederGeographyIpRangeJob, utcNow );
                  }
                  Aggregate( traceRoute, utcNow, preferLastHop );
               }
            }
         }
         FinalizePathFlags();
      }
      /// <summary>
      /// At most 255 hops are used. Unless preferLastHop is set, a final hop whose address matches
      /// the destination ping is replaced by that destination ping, so the last node carries the
      /// destination measurement.
      /// </summary>
      public void Aggregate( TraceRouteData traceRoute, DateTime utcNow, bool preferLastHop )
      {
         var listPingReplyData = traceRoute?.ListPingReplyData;
         byte count = ( byte ) Math.Min( byte.MaxValue, listPingReplyData?.Count ?? 0 );
         if ( 0 == count )
         {
            return;
         }
         var listPingAdjusted = new List<IPingProperties>( count );
         var destinationPingData = traceRoute.DestinationPing;
         var replaceLastHop = !preferLastHop && null != destinationPingData;
         for ( var indexHop = 0; indexHop < count; indexHop++ )
         {
            var pingData = listPingReplyData[ indexHop ];
            if ( replaceLastHop &&
                 indexHop == count - 1 && 
                 pingData.DoesAddressMatch( destinationPingData.AddressStruct ) )
            {
               pingData = destinationPingData;
            }
            listPingAdjusted.Add( pingData );
         }
         Aggregate( traceRoute, listPingAdjusted, utcNow );
      }
      /// <summary>
      /// traceRoute must be non-null, because its ErrorCode is read directly. The MSS, path MTU,
      /// DSCP and ECN values may be null. IPv4-ness is null when the trace has no address.
      /// </summary>
      public void Aggregate( TraceRouteData traceRoute, List<IPingProperties> listPingProperties, DateTime utcNow )
      {
         int count = listPingProperties?.Count ?? 0;
         if ( 0 >= count )
         {
            return;
         }
         ushort? mss = traceRoute?.MaxSegmentSize;
         int? pathMtu = traceRoute?.PathMtu;
         byte? dscp = traceRoute?.DscpValue;
         byte? ecn = traceRoute?.EcnValue;
         bool? isIpV4 = ( null != traceRoute?.Address ) ? IPAddressUtility.IsIPAddressv4( traceRoute?.Address ) : ( bool? ) null;
         Aggregate( ( int ) traceRoute.ErrorCode, listPingProperties, utcNow, isGlimpse: false, mss: mss, pathMtu: pathMtu, isIpV4: isIpV4, dscp: dscp, ecn: ecn, traceRoute: traceRoute );
      }
      /// <summary>
      /// Copies up to the hop list into a ping-property list and forwards the trace's transport
      /// values. An empty or missing hop list adds nothing.
      /// </summary>
      public void Aggregate( SyntheticNodeTraceRouteRawData traceRoute, DateTime utcNow, ReportAggregationHelperData helperData = null )
      {
         var listHopData = traceRoute?.ListHopData;
         ushort? mss = traceRoute?.MaxSegmentSize;
         int? pathMtu = traceRoute?.PathMtu;
         var count = ( byte ) Math.Min( byte.MaxValue, listHopData?.Count ?? 0 );
         byte? dscp = traceRoute?.DscpValue;
         byte? ecn = traceRoute?.EcnValue;
         var isIpV4 = traceRoute?.AddressStruct?.IsIPv4;
         if ( 0 == count )
         {
            return;
         }
         var listPingProperties = new List<IPingProperties>( count );
         listPingProperties.AddRange( listHopData );
         Aggregate( traceRoute.ErrorCode, listPingProperties, utcNow, isGlimpse: false, mss: mss, pathMtu: pathMtu, isIpV4: isIpV4, dscp: dscp, ecn: ecn, traceRoute: traceRoute, helperData: helperData );
      }
      /// <summary>
      /// Glimpse records carry no MSS, MTU, DSCP, ECN or IP-family data. The time comes from the
      /// helper data when present, otherwise the current UTC time. Marking them as glimpse skips
      /// geo lookups and the unique-path check.
      /// </summary>
      public void Aggregate( GlimpseTraceRouteSummaryRecord traceRoute, ReportAggregationHelperData helperData = null )
      {
         var listHopData = traceRoute?.ListHops;
         var count = ( byte ) Math.Min( byte.MaxValue, listHopData?.Count ?? 0 );
         if ( 0 == count )
         {
            return;
         }
         var listPingProperties = new List<IPingProperties>( count );
         listPingProperties.AddRange( listHopData );
         Aggregate( ( int ) traceRoute.ErrorCode, listPingProperties, utcNow: helperData?.UtcNow ?? DateTime.UtcNow, isGlimpse: true, mss: null, pathMtu: null, isIpV4: null, dscp: null, ecn: null, traceRoute: traceRoute, helperData: helperData );
      }
      /// <summary>
      /// Merges another graph into this one. Lookup entries are copied when new and merged when
      /// already present. Paths and parent-child records are matched by their string keys.
      /// Unmatched incoming records are added by reference, and their path indexes are rewritten,
      /// so the other graph is changed by this call and shares objects with this one afterwards.
      /// </summary>
      public void Aggregate( TraceRouteGraphData data )
      {
         // Make sure the existing graph data is prepared for aggregation
         data.PopulateNonSerializedContainers();
         PopulateNonSerializedContainers();
         // Organize dictionary IP address data
         var count = data.CountDictionaryIpAddressLookupData;
         if ( 0 < count )
         {
            if ( null == _dictionaryIpAddressLookupData )
            {
               _dictionaryIpAddressLookupData = new Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData>( Math.Max( DefaultCapacity, 1 + 2 * count ) );
            }
            foreach ( var kvp in data._dictionaryIpAddressLookupData )
            {
               var addressStruct = kvp.Key;
               if ( !_dictionaryIpAddressLookupData.TryGetValue( addressStruct, out TraceRouteIpAddressLookupData data_other ) )
               {
                  _dictionaryIpAddressLookupData.Add( addressStruct, new TraceRouteIpAddressLookupData( kvp.Value ) );
               }
               else
               {
                  data_other.UpdateMembers( kvp.Value );
               }
            }
         }
         // Organize list and dictionary path data
         var listPathData = data._listPathData;
         count = listPathData?.Count ?? 0;
         // Maps an incoming path index to its index here, only for indexes that change. Example:
         // with A at 0 and B at 1 here and B at 0 and C at 1 incoming, B maps 0 to 1 and C is
         // appended as 2, mapping 1 to 2.
         var oldNewIndexMapPathData = new Dictionary<int, int>( 1 + 2 * count );
         if ( 0 < count )
         {
            foreach ( var pathData_other in listPathData )
            {
               var pathString = pathData_other.UniquePath;
               int indexPath;
               if ( !_dictionaryPathData.TryGetValue( pathString, out TraceRoutePathData pathData ) )
               {
                  // A new path's index is the dictionary count before insertion, which equals its
                  // position in the path list as long as both grow together.
                  indexPath = _dictionaryPathData.Count;
                  _dictionaryPathData[ pathString ] = pathData_other;
                  _listPathData.Add( pathData_other );
               }
               else
               {
                  indexPath = pathData.IndexPath;
                  pathData.Aggregate( pathData_other );
               }
               if ( indexPath != pathData_other.IndexPath )
               {
                  oldNewIndexMapPathData[ pathData_other.IndexPath ] = indexPath;
                  pathData_other.IndexPath = indexPath;
               }
            }
         }
         // Organize list and dictionary parent-child data
         var listParentChildData = data._listParentChildData;
         count = listParentChildData?.Count ?? 0;
         if ( 0 < count )
         {
            foreach ( var childData_other in listParentChildData )
            {
               // The key is taken before the record is given the index map. Records are matched on
               // that original key.
               var pathString = childData_other.KeyString;
               childData_other.AdjustDictionaryParentChildDatum( oldNewIndexMapPathData );
               if ( !_dictionaryParentChildData.TryGetValue( pathString, out TraceRouteParentChildData childData ) )
               {
                  _dictionaryParentChildData[ pathString ] = childData_other;
                  _listParentChildData.Add( childData_other );
               }
               else
               {
                  childData.Aggregate( childData_other );
               }
            }
         }
         // This is not to be done lazily because the existing set might be empty
         FinalizePathFlags( true );
      }
      /// <summary>
      /// Only graphs built from ping data are flagged, because _hasPingBasedData is set only by hop
      /// aggregation and cleared by Clear. BGP-only graphs keep their flags untouched. Without a
      /// reset, flags from earlier runs stay set alongside the new ones.
      /// </summary>
      public void FinalizePathFlags( bool resetFlags = false )
      {
         if ( !_hasPingBasedData )
         {
            return;
         }
         int countPathDatum = _listPathData.Count;
         if ( 0 == countPathDatum )
         {
            return;
         }
         byte countCitiesMax = 0;
         byte countCitiesMin = 0;
         byte countCountriesMax = 0;
         byte countCountriesMin = 0;
         byte countHopsMax = 0;
         byte countHopsMin = 0;
         double countRoundTripTimeMax = -1d;
         double countRoundTripTimeMin = -1d;
         double countPacketLossMax = -1d;
         double countPacketLossMin = -1d;
         int countTestRunsMax = 0;
         int countTestRunsMin = 0;
         List<int> listIndexCitiesMax = new List<int>();
         List<int> listIndexCitiesMin = new List<int>();
         List<int> listIndexCountriesMax = new List<int>();
         List<int> listIndexCountriesMin = new List<int>();
         List<int> listIndexHopsMax = new List<int>();
         List<int> listIndexHopsMin = new List<int>();
         List<int> listIndexPathTestRunsMax = new List<int>();
         List<int> listIndexPathTestRunsMin = new List<int>();
         List<int> listIndexPacketLossMax = new List<int>();
         List<int> listIndexPacketLossMin = new List<int>();
         List<int> listIndexAverageRoundTripTimeMax = new List<int>();
         List<int> listIndexAverageRoundTripTimeMin = new List<int>();
         int indexPath;
         for ( indexPath = 0; indexPath < countPathDatum; indexPath++ )
         {
            var pathData = _listPathData[ indexPath ];
            if ( resetFlags )
            {
               // A reset keeps only the Destination bit, so min/max and error flags are recomputed
               // from scratch.
               pathData.Flags &= AvailableTraceRoutePathFlags.Destination;
            }
            // Any failed packet marks the path as Error, which takes priority over NoError.
            if ( 0 < pathData.CountPacketsFailure )
            {
               pathData.Flags |= AvailableTraceRoutePathFlags.Error;
            }
            else if ( 0 < pathData.CountPacketsSuccess )
            {
               pathData.Flags |= AvailableTraceRoutePathFlags.NoError;
            }
            HandleMinMax( pathData.CountCities, ref countCitiesMax, ref countCitiesMin, listIndexCitiesMax, listIndexCitiesMin, indexPath );
            HandleMinMax( pathData.CountCountries, ref countCountriesMax, ref countCountriesMin, listIndexCountriesMax, listIndexCountriesMin, indexPath );
            HandleMinMax( pathData.CountHops, ref countHopsMax, ref countHopsMin, listIndexHopsMax, listIndexHopsMin, indexPath );
            HandleMinMax( pathData.CountTestRuns, ref countTestRunsMax, ref countTestRunsMin, listIndexPathTestRunsMax, listIndexPathTestRunsMin, indexPath );
            HandleMinMax( pathData.PacketLossPct, ref countPacketLossMax, ref countPacketLossMin, listIndexPacketLossMax, listIndexPacketLossMin, indexPath );
            // Latency min/max considers only paths that have successful packets, so a path with no
            // replies cannot win the minimum with an average of 0.
            if ( 0 < pathData.CountPacketsSuccess )
            {
               HandleMinMax( pathData.RoundTripTimeMSecAverage, ref countRoundTripTimeMax, ref countRoundTripTimeMin, listIndexAverageRoundTripTimeMax, listIndexAverageRoundTripTimeMin, indexPath );
            }
         }
         AssignTraceRoutePathFlag( listIndexCitiesMax, AvailableTraceRoutePathFlags.CityMax );
         AssignTraceRoutePathFlag( listIndexCitiesMin, AvailableTraceRoutePathFlags.CityMin );
         AssignTraceRoutePathFlag( listIndexCountriesMax, AvailableTraceRoutePathFlags.CountryMax );
         AssignTraceRoutePathFlag( listIndexCountriesMin, AvailableTraceRoutePathFlags.CountryMin );
         AssignTraceRoutePathFlag( listIndexHopsMax, AvailableTraceRoutePathFlags.HopMax );
         AssignTraceRoutePathFlag( listIndexHopsMin, AvailableTraceRoutePathFlags.HopMin );
         AssignTraceRoutePathFlag( listIndexPathTestRunsMax, AvailableTraceRoutePathFlags.TestRunMax );
         AssignTraceRoutePathFlag( listIndexPathTestRunsMin, AvailableTraceRoutePathFlags.TestRunMin );
         AssignTraceRoutePathFlag( listIndexPacketLossMax, AvailableTraceRoutePathFlags.PacketLossMax );
         AssignTraceRoutePathFlag( listIndexPacketLossMin, AvailableTraceRoutePathFlags.PacketLossMin );
         AssignTraceRoutePathFlag( listIndexAverageRoundTripTimeMax, AvailableTraceRoutePathFlags.LatencyMax );
         AssignTraceRoutePathFlag( listIndexAverageRoundTripTimeMin, AvailableTraceRoutePathFlags.LatencyMin );
      }
      private void CheckDimensionType( AvailableLightCustomReportNonDateKey dimensionType )
      {
         // Sets _hasAddressType for the IP and internet-service dimensions. This does not include
         // ASN, because includeAsn defaults to false. The else branch sets _hasAsnType for the
         // responder ASN dimension.
         if ( IsDimensionTypeAddressBased( dimensionType ) )
         {
            _hasAddressType = true;
         }
         else if ( AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderASN == dimensionType )
         {
            _hasAsnType = true;
         }
      }
      /// <summary>
      /// The city and country sets and the string-keyed indexes are always recreated. With
      /// initializeNonSerializedMembersOnly set, the serialized lists and lookup dictionary are
      /// left alone, which is what the copy constructor and PopulateNonSerializedContainers need.
      /// Otherwise the lookup dictionary is created only for address or ASN dimensions.
      /// </summary>
      private void InitContainers( int capacity, bool initializeNonSerializedMembersOnly = false )
      {
         _dictionaryCities = new Dictionary<int, bool>( 17 );
         _dictionaryCountries = new Dictionary<byte, bool>( 11 );
         _dictionaryParentChildData = new Dictionary<string, TraceRouteParentChildData>( capacity );
         _dictionaryPathData = new Dictionary<string, TraceRoutePathData>( capacity );
         if ( !initializeNonSerializedMembersOnly )
         {
            if ( _hasAddressType || _hasAsnType )
            {
               _dictionaryIpAddressLookupData = new Dictionary<IPAddressStruct, TraceRouteIpAddressLookupData>( capacity );
            }
            _listPathData = new List<TraceRoutePathData>( capacity );
            _listParentChildData = new List<TraceRouteParentChildData>( capacity );
         }
      }
      /// <summary>
      /// The default is the responder IP dimension, which is address-based, so the flags are set to
      /// match.
      /// </summary>
      private void AddDefaultDimensionIfEmpty()
      {
         if ( 0 == CountDimensionTypes )
         {
            _listDimensionTypes = new List<AvailableLightCustomReportNonDateKey>()
            {
               AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderIP
            };
            _hasAddressType = true;
            _hasAsnType = false;
         }
      }
      /// <summary>
      /// Two passes over the same hops. The first builds the unique path string and saves each
      /// section name. The second replays those names in the same order to build parent-child
      /// edges, so both passes must apply the same address/unknown-hop test or the saved names fall
      /// out of step. Only the primary dimension decides repeat counting and address preference.
      /// The variable countryId holds a hop network type.
      /// </summary>
      private void Aggregate( int errorCode, List<IPingProperties> listPings, DateTime utcNow, bool isGlimpse, ushort? mss, int? pathMtu, bool? isIpV4, byte? dscp, byte? ecn, IAddressHostProperties traceRoute, ReportAggregationHelperData helperData = null )
      {
         var countHops = ( byte ) Math.Min( byte.MaxValue, listPings?.Count ?? 0 );
         if ( 0 == countHops )
         {
            return;
         }
         var dimensionType = DimensionType;
         var countryId = AvailableTraceRouteHopNetworkType.Unknown;
         var isAddressBased = IsDimensionTypeAddressBased( dimensionType );
         var isFirstPublicPrioritized = AvailableLightCustomReportNonDateKey.SyntheticMonitorResponderIpInternetServiceKeyAndContinentKey == dimensionType;
         bool isLastHop;
         bool isNewPath;
         var isDestinationSuccess = errorCode == (int)AvailablePingErrorCode.Success;
         bool? lastHopStatus = null;
         byte countHopsDead = 0;
         byte countHopsPlaceholder = 0;
         byte countPathSectionNames = 0;
         byte hopIndex = 0;
         int indexPath;
         ushort lastHopCount = 0;
         IPAddressStruct? address;
         IPingProperties pingCurrent = null, pingPrevious = null;
         string pathSectionName;
         string pathSectionNamePrevious = null;
         TraceRouteParentChildData traceRouteDatumPrevious = null;
         // Marks the graph as holding ping data, so FinalizePathFlags will run for it.
         _hasPingBasedData = true;
         // Reset
         ResetTemporaryMembers();
         // Counts
         for ( var indexHop = (byte)0; indexHop < countHops; indexHop++ )
         {
            pingCurrent = listPings[ indexHop ];
            address = isFirstPublicPrioritized ? pingCurrent.AddressStructFirstNonPrivateNetworkPrioritized : pingCurrent.AddressStruct;
            PingData.PopulateInternetServiceDetailsIds( pingCurrent );
            // Example with the responder IP dimension and hops A, none, none, B, B: the path
            // becomes "A", then "A|2|-B" when B arrives, and finally "A|2|-B[1]" after the loop
            // adds the repeat count.
            if ( address.HasValue || _treatUnknownHopAsPathNode )
            {
               if ( address.HasValue )
               {
                  pingPrevious = pingCurrent;
               }
               pathSectionName = GetDimensionString( pingCurrent, utcNow, doUniquePathCheck: true, isGlimpse: isGlimpse );
               _listPathSectionNames.Add( pathSectionName );
               // A dead count is written only when a differing section follows, so trailing dead
               // hops and dead hops between equal sections never appear in the string.
               if ( !string.Equals( pathSectionName, pathSectionNamePrevious ) )
               {
                  if ( 0 < countHopsDead )
                  {
                     _pathStringBuilder.Append( $"{DeadHopBorder}{countHopsDead}{DeadHopBorder}" );
                     countHopsDead = 0;
                  }
                  if ( lastHopCount > 0 )
                  {
                     _pathStringBuilder.Append( $"{RepeatingIPOpenDelimiter}{lastHopCount}{RepeatingIPCloseDelimiter}" );
                     lastHopCount = 0;
                  }
                  // The post-increment makes the separator appear before every section except the
                  // first.
                  if ( 0 < countHopsPlaceholder++ )
                  {
                     _pathStringBuilder.Append( PathSeparator );
                  }
                  _pathStringBuilder.Append( pathSectionName );
                  pathSectionNamePrevious = pathSectionName;
               }
               else if ( isAddressBased )
               {
                  lastHopCount++;
               }
            }
            else
            {
               countHopsDead++;
            }
         }
         if ( lastHopCount > 0 )
         {
            _pathStringBuilder.Append( $"{RepeatingIPOpenDelimiter}{lastHopCount}{RepeatingIPCloseDelimiter}" );
         }
         // Path Data
         isNewPath = AddPathData( _pathStringBuilder.ToString(), isDestinationSuccess, countHops - countHopsDead, out TraceRoutePathData traceRouteDatum );
         traceRouteDatum.Aggregate( isDestinationSuccess ? pingCurrent : ( pingPrevious ?? pingCurrent ), errorCode, mss, pathMtu, dscp, ecn );
         indexPath = traceRouteDatum.IndexPath;
         // Parent Child Data
         pathSectionNamePrevious = null;
         countHopsDead = 0;
         for ( var indexHop = (byte)0; indexHop < countHops; indexHop++ )
         {
            pingCurrent = listPings[ indexHop ];
            address = isFirstPublicPrioritized ? pingCurrent.AddressStructFirstNonPrivateNetworkPrioritized : pingCurrent.AddressStruct;
            if ( address.HasValue || _treatUnknownHopAsPathNode )
            {
               // Section names are consumed in the same order they were saved in the first pass.
               pathSectionName = _listPathSectionNames[ countPathSectionNames++ ];
               isLastHop = indexHop == ( countHops - 1 );
               if ( isLastHop )
               {
                  lastHopStatus = isDestinationSuccess;
               }
               // Geography is collected only for new paths, because the city and country counts
               // are stored once when the path is created.
               if ( address.HasValue && isNewPath )
               {
                  CheckGeoData( pingCurrent );
               }
               if ( !string.Equals( pathSectionName, pathSectionNamePrevious ) )
               {
                  if ( _hasAddressType )
                  {
                     // For address dimensions, the final hop of a successful trace is typed as
                     // Destination. Other hops get their network type from their address.
                     countryId = lastHopStatus ?? false ? AvailableTraceRouteHopNetworkType.Destination : ( SyntheticNode.SyntheticNodeTraceRouteRawHopReportData.GetHopNetworkType( address ) );
                  }
                  // Each section change creates or updates the edge from the previous section,
                  // keyed by its position, both names and the dead hops between them. The first
                  // edge has a null parent.
                  traceRouteDatumPrevious = AddParentChildData( hopIndex++, pathSectionNamePrevious, pathSectionName, countHopsDead, indexPath, pingCurrent, lastHopStatus, hopNetworkType: countryId, dscp: dscp, ecn: ecn, helperData: helperData );
                  pathSectionNamePrevious = pathSectionName;
                  countHopsDead = 0;
               }
               else if ( null != traceRouteDatumPrevious )
               {
                  // A repeated section adds its ping to the current edge instead of creating a new
                  // one.
                  traceRouteDatumPrevious.Aggregate( indexPath, pingCurrent, lastHopStatus, dscp: dscp, ecn: ecn, helperData: helperData );
                  if ( isLastHop && _hasAddressType )
                  {
                     traceRouteDatumPrevious.HopNetworkType = lastHopStatus ?? false ? AvailableTraceRouteHopNetworkType.Destination : ( SyntheticNode.SyntheticNodeTraceRouteRawHopReportData.GetHopNetworkType( address ) );
                  }
               }
               if ( 0 == indexHop )
               {
                  // Only the edge reached at the first hop records the MSS and path MTU.
                  traceRouteDatumPrevious.AggregateMaxSegmentSize( mss, pathMtu, indexPath, isIpV4 );
               }
            }
            else
            {
               countHopsDead++;
            }
         }
         // If every hop was dead, a failed trace still records an edge with null ends so the
         // failure is counted. If the last hop was not a node, its status is applied to the last
         // edge here.
         if ( null == traceRouteDatumPrevious )
         {
            if ( !isDestinationSuccess )
            {
               AddParentChildData( hopIndex, null, null, 0, indexPath, pingCurrent, false, dscp: dscp, ecn: ecn, helperData: helperData );
            }
         }
         else if ( null == lastHopStatus )
         {
            traceRouteDatumPrevious.Aggregate( indexPath, pingCurrent, isDestinationSuccess, dscp: dscp, ecn: ecn, helperData: helperData );
         }
         // The trace's target address is recorded only when the lookup dictionary exists and an
         // address or ASN dimension is active.
         address = traceRoute.AddressStruct;
         if ( address.HasValue && null != _dictionaryIpAddressLookupData )
         {
            if ( _hasAddressType || _hasAsnType )
            {
               UpdateDictionaryIpAddressLookupData( traceRoute.AddressStruct.Value, traceRoute, isGlimpse: isGlimpse );
            }
         }
         if ( isNewPath )
         {
            traceRouteDatum.CountCities = ( byte ) _dictionaryCities.Count;
            traceRouteDatum.CountCountries = ( byte ) _dictionaryCountries.Count;
         }
      }
      internal void Aggregate( BgpData bgpData, DateTime utcNow )
      {
         var listItems = bgpData.ListItems;
         var countListItems = listItems?.Count ?? 0;
         if ( 0 < countListItems )
         {
            listItems.ForEach( x => Aggregate( x, utcNow ) );
         }
      }
      /// <summary>
      /// Items with a non-NoError status are kept only when they have a logable error. Items
      /// without AS path values yield an empty path string.
      /// </summary>
      internal void Aggregate( BgpDataItem bgpDataItem, DateTime utcNow )
      {
         var errorCode = bgpDataItem.Status;
         if ( AvailableBgpPeerErrorCode.NoError != errorCode && !bgpDataItem.HasLogableErrorAny )
         {
            return;
         }
         var countAsnPathValues = (byte)Math.Min( byte.MaxValue, bgpDataItem?.CountAsnPathValues ?? 0 );
         var asnPath = 0 < countAsnPathValues ? bgpDataItem.GetAsnPathForNetworkGraph() : string.Empty;
         AggregateForBgp( ( int ) errorCode, countAsnPathValues, asnPath, bgpDataItem.Announcements, bgpDataItem.Withdrawals, doErrorCodeCheck: false );
      }
      /// <summary>
      /// When requested, error codes outside the listed BGP states are ignored. The first call
      /// switches the graph to the ASN-only dimension. Announcements and withdrawals are added to
      /// the path's success and failure packet counters, and a path counts as successful when
      /// errorCode is 0.
      /// </summary>
      public void AggregateForBgp( int errorCode, byte countAsnPathValues, string asnPath, ushort announcements, ushort withdrawals, bool doErrorCodeCheck )
      {
         if ( doErrorCodeCheck )
         {
            switch ( ( AvailableBgpPeerErrorCode ) ( byte ) errorCode )
            {
               case AvailableBgpPeerErrorCode.NoError:
               case AvailableBgpPeerErrorCode.CreationConnecting:
               case AvailableBgpPeerErrorCode.HoldTimerExpired:
               case AvailableBgpPeerErrorCode.ErrorReceived:
               case AvailableBgpPeerErrorCode.OpenMessageError:
                  break;
               default:
                  return;
            }
         }
         if ( !_hasAsnType )
         {
            _hasAddressType = false;
            _hasAsnType = true;
            _listDimensionTypes = ListAsnOnly;
         }
         AddPathData( asnPath, isSuccess: 0 == errorCode, countHops: countAsnPathValues, pathData: out TraceRoutePathData bgpDatum );
         bgpDatum.CountPacketsSuccess += announcements;
         bgpDatum.CountPacketsFailure += withdrawals;
         bgpDatum.Aggregate( errorCode );
      }
      private Dictionary<int, bool> _dictionaryCities;
      /// <summary>
      /// Clears the per-trace scratch state: path builder, city and country sets, and saved section
      /// names.
      /// </summary>
      private void ResetTemporaryMembers()
      {
         _pathStringBuilder.Length = 0;
         _dictionaryCities.Clear();
         _dictionaryCountries.Clear();
         _listPathSectionNames.Clear();
      }
      private Dictionary<byte, bool> _dictionaryCountries;
      /// <summary>
      /// Only positive country and city ids are counted, and a missing city counts as 0.
      /// </summary>
      private void CheckGeoData( IPingProperties ping )
      {
         var countryId = ping.CountryId;
         var cityId = ping.CityId.GetValueOrDefault();
         if ( 0 < countryId )
         {
            _dictionaryCountries[ countryId ] = true;
         }
         if ( 0 < cityId )
         {
            _dictionaryCities[ cityId ] = true;
         }
      }
      /// <summary>
      /// Rebuilds the string-keyed indexes from the serialized lists, as needed after
      /// deserialization or copying. It does nothing if either index already has entries, so
      /// indexes that are partly filled are not rebuilt.
      /// </summary>
      private void PopulateNonSerializedContainers()
      {
         if ( 0 < ( _dictionaryPathData?.Count ?? 0 ) || 0 < ( _dictionaryParentChildData?.Count ?? 0 ) )
         {
            return;
         }
         InitContainers( DefaultCapacity, initializeNonSerializedMembersOnly: true );
         // Path Data
         int count = _listPathData?.Count ?? 0;
         if ( 0 < count )
         {
            foreach ( var pathData in _listPathData )
            {
               _dictionaryPathData[ pathData.UniquePath ] = pathData;
            }
         }
         // Parent Child Data
         count = _listParentChildData?.Count ?? 0;
         if ( 0 < count )
         {
            foreach ( var childData in _listParentChildData )
            {
               _dictionaryParentChildData[ childData.KeyString ] = childData;
            }
         }
      }
      private Dictionary<string, TraceRoutePathData> _dictionaryPathData;
      /// <summary>
      /// Returns true when the path was not yet known. New paths are indexed by the current
      /// dictionary count and appended to both containers, and known paths are returned unchanged.
      /// </summary>
      private bool AddPathData( string uniquePath, bool isSuccess, int countHops, out TraceRoutePathData pathData )
      {
         bool isLastHop = !_dictionaryPathData.TryGetValue( uniquePath, out pathData );
         if ( isLastHop )
         {
            pathData = new TraceRoutePathData( _dictionaryPathData.Count, uniquePath, ( byte ) Math.Max( 0, countHops ) );
            _dictionaryPathData.Add( uniquePath, pathData );
            _listPathData.Add( pathData );
            // New paths whose trace reached the destination get the Destination flag.
            // FinalizePathFlags keeps this bit when it resets the other flags.
            if ( isSuccess )
            {
               pathData.Flags |= AvailableTraceRoutePathFlags.Destination;
            }
         }
         return isLastHop;
      }
      private Dictionary<string, TraceRouteParentChildData> _dictionaryParentChildData;
      /// <summary>
      /// Looks up the edge by its key, creating and registering it on first sight with the given
      /// network type. The child ping is always aggregated into it, whether new or existing. The
      /// record is returned so that repeated sections can add to it.
      /// </summary>
      private TraceRouteParentChildData AddParentChildData( byte hopIndex, string parent, string child, byte countDeadHopsInBetween, int indexPath, IPingProperties pingChild, bool? isDestinationSuccess, AvailableTraceRouteHopNetworkType hopNetworkType = AvailableTraceRouteHopNetworkType.Unknown, byte? dscp = null, byte? ecn = null, ReportAggregationHelperData helperData = null )
      {
         string keyString = TraceRouteParentChildData.GetKey( hopIndex, parent, child, countDeadHopsInBetween );
         if ( !_dictionaryParentChildData.TryGetValue( keyString, out TraceRouteParentChildData childData ) )
         {
            childData = new TraceRouteParentChildData( hopIndex, parent, child, countDeadHopsInBetween, hopNetworkType );
            _dictionaryParentChildData.Add( keyString, childData );
            _listParentChildData.Add( childData );
         }
         childData.Aggregate( indexPath, pingChild, isDestinationSuccess, dscp: dscp, ecn: ecn, helperData: helperData );
         return childData;
      }
      /// <summary>
      /// Indexes outside the path list are skipped. Flags are OR-ed onto the paths, so other bits
      /// are kept.
      /// </summary>
      private void AssignTraceRoutePathFlag( IList<int> list, AvailableTraceRoutePathFlags flag )
      {
         int countList = list.Count;
         int countPathData = _listPathData.Count;
         for ( int index = 0; index < countList; index++ )
         {
            int indexPath = list[ index ];
            if ( 0 <= indexPath && indexPath < countPathData )
            {
               var pathData = _listPathData[ indexPath ];
               pathData.Flags |= flag;
            }
         }
      }
   }
}
