/*
 * Holds the latest configuration and a time-ordered history of health samples for one synthetic
 * node machine, identified by node id plus machine name, and converts it to and from binary, JSON
 * and HTML monitor output. AddHealthData appends samples up to ListHealthDataCapacityMax,
 * CleanupOldHealthData trims expired ones from the front, and MostRecentHealthData reads the
 * newest one from the end. The binary Read and Write choose a layout by Version: version 3 stores
 * the whole configuration object and every sample, while versions 1 and 2 store selected
 * configuration fields and one newest sample. The monitor methods build HTML table rows or JSON,
 * and can group samples or per-monitor statistics by a date aggregation key within a time range. A
 * private lock object guards the health list while it is counted, appended to, trimmed, aggregated
 * and written to JSON.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using ProtoBuf;

using cIO = System.IO;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    ////////////////////////////////////////////////////////////////////////////////////////////////

    public class SyntheticNodeMachineInfo : BaseVersionedData, ICloneable, IComparable <SyntheticNodeMachineInfo>, IEquatable <SyntheticNodeMachineInfo>, IJsonReaderWriter, IKey, IRandomize
    {
        /// <summary>
        /// Binary layout version of this class. Write and Read use the full version 3 layout when
        /// Version is above 2 and the older flat layout otherwise. AddHealthData raises Version to
        /// this value.
        /// </summary>
        public const byte CurrentVersionValue  = 3;
        public const string ClassName          = "SyntheticNodeMachineInfo";
        /// <summary>
        /// Keys under which callers can override the matching default RandomizeParameter in the
        /// dictionary passed to Randomize and GetVersionParameters.
        /// </summary>
        public const string RandomizeVersionKey         =    "SyntheticNodeMachineInfo.Version";
        public const string RandomizeCountHealthDataKey =    "SyntheticNodeMachineInfo.CountHealthData";
        public const string RandomizeLastChangeDateUtcKey =  "SyntheticNodeMachineInfo.LastChangeDateUtc";
        public const string RandomizeMachineNameKey         =    "SyntheticNodeMachineInfo.MachineName";
        public const string RandomizeNodeIdKey              =    "SyntheticNodeMachineInfo.NodeId";
        public const string RandomizeOSNameKey              =    "SyntheticNodeMachineInfo.OSName";

        /// <summary>
        /// Initial list capacity for new instances; it does not limit the list.
        /// </summary>
        private const int ListHealthDataCapacityDefault =   100;
        /// <summary>
        /// Upper bound on stored samples. AddHealthData drops the oldest entries so that an append
        /// leaves at most this many. The copy constructor reserves at least this much capacity.
        /// </summary>
        private const int ListHealthDataCapacityMax     =   1000;

        /// <summary>
        /// Prepended to the second and third monitor links to separate each from the link before
        /// it.
        /// </summary>
        private const string LinkSpacer                 =   " &nbsp;";

        /// <summary>
        /// Single-letter property names of the JSON form. Write(out JsonObject), Read(JsonObject)
        /// and GetMonitorContentJson all use them, so renaming one stops JSON written under the old
        /// name from being read back.
        /// </summary>
        private const string JsonKeyConfigurationData   =   "c";
        private const string JsonKeyLastChangeDate      =   "d";
        private const string JsonKeyListHealthData      =   "h";
        private const string JsonKeyMachineName         =   "m";
        private const string JsonKeyNodeId              =   "n";

        /// <summary>
        /// Default randomize settings. The version defaults to CurrentVersionValue, node ids and
        /// sample counts come from the ranges given, and machine names are title-case English
        /// strings of 8 to 24 characters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion
            = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeCountHealthData
            = new RandomizeParameter(RandomizeCountHealthDataKey, 1, 50);

        private static readonly RandomizeParameter RandomizeLastChangeDateUtc
            = new RandomizeParameter(RandomizeLastChangeDateUtcKey, 100, 200);

        private static readonly RandomizeParameter RandomizeMachineName
            = new EnglishStringRandomizeParameter(RandomizeMachineNameKey, RandomizeStringCase.Title, 8, 24);

        private static readonly RandomizeParameter RandomizeNodeId
            = new RandomizeParameter(RandomizeNodeIdKey, 1, 100);

        private static readonly RandomizeParameter RandomizeOSName
            = new EnglishStringRandomizeParameter(RandomizeOSNameKey, RandomizeStringCase.Title, 16, 64);

        /// <summary>
        /// Selects which column group a monitor view shows. The implicit numeric values (Config 1,
        /// MachineHealth 2, MonitorStats 3) are sent in the lt= link query, and Default selects the
        /// combined view.
        /// </summary>
        public enum LinkType : int
        {
            Default,
            Config,
            MachineHealth,
            MonitorStats
        }

        /// <summary>
        /// Never null after construction: the constructors substitute an empty configuration for
        /// null, and this setter ignores null so a caller cannot clear the field.
        /// </summary>
        public SyntheticNodeMachineConfigurationData ConfigurationData
        {
            get
            {
                return _configurationData;
            }
            set
            {
                if( null!= value)
                {
                    _configurationData
                        = value;
                }
            }
        }

        /// <summary>
        /// Takes the lock so the count is read consistently with appends and trims made on other
        /// threads.
        /// </summary>
        public int CountHealthData
        {
            get
            {
                lock( _lockObject)
                {
                    return _listHealthData.Count;
                }
            }
        }

        /// <summary>
        /// Same string as GetKey; for example, node 7 with machine web01 gives 7|web01. Key returns
        /// it as an object for IKey.
        /// </summary>
        public string KeyString
        {
            get
            {
                return GetKey( _nodeId, _machineName);
            }
        }

        public DateTime LastChangeDateUtc
        {
            get
            {
                return _lastChangeDateUtc;
            }
            set
            {
                _lastChangeDateUtc
                    = value;
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes made through it change this
        /// object's history.
        /// </summary>
        public List <SyntheticNodeMachineHealthData> ListHealthData
        {
            get
            {
                return _listHealthData;
            }
        }

        /// <summary>
        /// The setter passes the value to ConfigParameter.SetMember with a limit of 255 and
        /// AllowNullString, so null is accepted. The constructors and Read(JsonObject) also assign
        /// the name through this setter.
        /// </summary>
        public string MachineName
        {
            get
            {
                return _machineName;
            }
            set
            {
                ConfigParameter.SetMember( ref _machineName, value, 255,
                    RandomizeMachineNameKey, ConfigParameter.SetMemberOptions.AllowNullString);
            }
        }

        /// <summary>
        /// The newest sample is the last element because AddHealthData appends; the result is null
        /// when no sample is stored.
        /// </summary>
        public SyntheticNodeMachineHealthData MostRecentHealthData
        {
            get
            {
                return (0 < _listHealthData.Count)
                        ? _listHealthData[ _listHealthData.Count - 1]
                        : null;
            }
        }

        /// <summary>
        /// Returns a new blank sample when the list is empty, so header, content and pre-version-3
        /// write code can read fields without null checks. The blank sample is never added to the
        /// list.
        /// </summary>
        public SyntheticNodeMachineHealthData MostRecentHealthDataSafe
        {
            get
            {
                return ( (null != MostRecentHealthData) ? MostRecentHealthData : new SyntheticNodeMachineHealthData());
            }
        }

        public short NodeId
        {
            get
            {
                return _nodeId;
            }
            set
            {
                _nodeId
                    = value;
            }
        }

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public object Key
        {
            get
            {
                return KeyString;
            }
        }

        /// <summary>
        /// Starts with node id 0, a null machine name, an empty configuration and an empty health
        /// list.
        /// </summary>
        public SyntheticNodeMachineInfo()
            : this( 0, null)
        {
        }

        /// <summary>
        /// A null configuration becomes a fresh empty one, and a missing lastChangeDateUtc becomes
        /// DateTime.MinValue. Write(out JsonObject) omits that date, and IsExpired treats it as
        /// expired for any cutoff.
        /// </summary>
        public SyntheticNodeMachineInfo( short nodeId, string machineName, SyntheticNodeMachineConfigurationData configurationData = null,
                                            DateTime? lastChangeDateUtc = null)
        {
            _nodeId
                = nodeId;

            MachineName
                = machineName;

            _configurationData
                = ((null == configurationData)
                        ? new SyntheticNodeMachineConfigurationData()
                        : configurationData);

            _listHealthData
                = new List <SyntheticNodeMachineHealthData>( ListHealthDataCapacityDefault);

            _lastChangeDateUtc
                = ((lastChangeDateUtc.HasValue) ? lastChangeDateUtc.GetValueOrDefault() : DateTime.MinValue);
        }

        /// <summary>
        /// Stamps both the change date and the single initial sample with utcNow through
        /// AddHealthData, which also raises Version to the current value. A null healthData leaves
        /// the history empty and Version unchanged.
        /// </summary>
        public SyntheticNodeMachineInfo( DateTime utcNow, short nodeId, string machineName, SyntheticNodeMachineConfigurationData configData, SyntheticNodeMachineHealthData healthData)
        {
            _lastChangeDateUtc
                = utcNow;

            _nodeId
                = nodeId;

            MachineName
                = machineName;

            _configurationData
                = ((null == configData)
                        ? new SyntheticNodeMachineConfigurationData()
                        : configData);

           _listHealthData
                = new List <SyntheticNodeMachineHealthData>( ListHealthDataCapacityDefault);

           AddHealthData( healthData, utcNow);
        }

        /// <summary>
        /// Copy used by Clone. The configuration is deep-copied through its own copy constructor,
        /// but AddRange puts the same health sample objects into the new list, so the copy shares
        /// its samples with the source.
        /// </summary>
        public SyntheticNodeMachineInfo( SyntheticNodeMachineInfo copyFrom)
            : base( copyFrom)
        {
            _lastChangeDateUtc
                = copyFrom._lastChangeDateUtc;

            _machineName
                = copyFrom._machineName;

            _nodeId
                = copyFrom._nodeId;

            _configurationData
                = new SyntheticNodeMachineConfigurationData( copyFrom._configurationData);

            int    count   = copyFrom._listHealthData.Count;

            // Reserves room for at least ListHealthDataCapacityMax entries, or more when the
            // source holds more: 40 samples reserve 1000, and 1200 samples reserve 1200.
            _listHealthData
                = new List <SyntheticNodeMachineHealthData>( Math.Max( ListHealthDataCapacityMax, count));

            if( 0 < count)
            {
                _listHealthData.AddRange( copyFrom._listHealthData);
            }
        }
        
        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key, giving
        /// the parameter set for the requested version.
        /// </summary>
        public static IDictionary <string, RandomizeParameter> GetVersionParameters( byte version, IDictionary <string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Builds the identity string as the node id, a bar, then the machine name, formatted with
        /// invariant culture. Node 12 with machine Alpha gives 12|Alpha, and a null name gives 12|.
        /// </summary>
        public static string GetKey( short nodeId, string machineName)
        {
            return string.Format( CultureInfo.InvariantCulture, "{0}|{1}", nodeId, machineName);
        }

        /// <summary>
        /// Parses the JSON text and converts the result into SyntheticNodeMachineInfo entries
        /// placed in the list passed by reference.
        /// </summary>
        public static void ConvertJsonDataToMachineInfo( string data, ref List <SyntheticNodeMachineInfo> list)
        {
            JsonObject    jsonObject   = new JsonObject();

            jsonObject.Parse( data, JsonObject.StringType.Single);

            JsonObject.ConvertJsonObjectToList <SyntheticNodeMachineInfo>( jsonObject, ref list);
        }
        
        /// <summary>
        /// Builds the three view links between Nobr and NobrEnd markup. The link for the view
        /// already shown is rendered as bold text instead of an anchor, and LinkType.Default makes
        /// all three of them anchors.
        /// </summary>
        internal static string GetMonitorLinks( LinkType linkType, string titleSuffixText)
        {
            StringBuilder   sb   = new StringBuilder();

            sb.Append( HtmlUtility.Nobr());

            sb.Append( GetMonitorLink( LinkType.Config, titleSuffixText, (LinkType.Config == linkType)));
            sb.Append( GetMonitorLink( LinkType.MachineHealth, titleSuffixText, (LinkType.MachineHealth == linkType)));
            sb.Append( GetMonitorLink( LinkType.MonitorStats, titleSuffixText, (LinkType.MonitorStats == linkType)));

            sb.Append( HtmlUtility.NobrEnd());

            return sb.ToString();
        }

        /// <summary>
        /// A plain anchor to the machine-info cache job carries the query lt= followed by the
        /// numeric link type. With a suffix, the suffix minus its first character is appended after
        /// a bar, so MachineHealth with suffix xn5 gives lt=2|n5. When isBold is set, bold text
        /// replaces the anchor.
        /// </summary>
        private static string GetMonitorLinkWithTitleSuffix( LinkType linkType, string titleSuffixText, string linkText, bool isBold = false)
        {
            string      ret;

            if( ! isBold)
            {
                if( ! string.IsNullOrEmpty( titleSuffixText))
                {
                    ret = MonitorQuerySingleton.GetMonitorAnchor( SyntheticNodeMachineInfoCacheJob.Instance, string.Format( CultureInfo.InvariantCulture, "lt={0}|{1}", (int) linkType, titleSuffixText.Substring( 1)),
                                linkText);
                }
                else
                {
                    ret = MonitorQuerySingleton.GetMonitorAnchor( SyntheticNodeMachineInfoCacheJob.Instance, string.Format( CultureInfo.InvariantCulture, "lt={0}", (int) linkType),
                                linkText);
                }
            }
            else
            {
                ret = HtmlUtility.Bold( linkText);
            }

            return ret;
        }

        /// <summary>
        /// Config comes first and has no spacer, while Health and Monitors are each prefixed with
        /// LinkSpacer. Default falls through the switch and returns an empty string.
        /// </summary>
        private static string GetMonitorLink( LinkType linkType, string titleSuffixText, bool isBold = false)
        {
            string      ret   = string.Empty;

            switch( linkType)
            {
                case LinkType.Config:
                    ret = GetMonitorLinkWithTitleSuffix( linkType, titleSuffixText, "Config", isBold);
                    break;

                case LinkType.MachineHealth:
                    ret = LinkSpacer + GetMonitorLinkWithTitleSuffix( linkType, titleSuffixText, "Health", isBold);
                    break;

                case LinkType.MonitorStats:
                    ret = LinkSpacer + GetMonitorLinkWithTitleSuffix( linkType, titleSuffixText, "Monitors", isBold);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Appends one table cell for the requested metric of a measurement. The value is tried
        /// first as a double and printed with two decimals in the current culture. It is then tried
        /// as histogram, box plot and wide histogram data, each rendered flat, and is otherwise
        /// written as is. A null metric still writes a non-breaking-space cell, so the row keeps
        /// its column count.
        /// </summary>
        private static void GetMonitorDataValue( HtmlWriter ret, Measurements.IMeasurement measurement, AvailablePartitionTestReportMetricDataType dataType)
        {
            object    value    = ReportUtility.GetMetricFromMeasurement( measurement, dataType, SynthMinDenominator.Ten);

            if( null != value)
            {
                double?     valueDouble    = (value as double?);

                if( valueDouble.HasValue)
                {
                    ret.Td( valueDouble.Value.ToString( "n2"));
                }
                else
                {
                    Measurements.HistogramData  valueHistogramData  = (value as Measurements.HistogramData);

                    if( null !=  valueHistogramData)
                    {
                        ret.Td( MonitorQuerySingleton.GetMonitorHeaderContentFooter( MonitorFormat.Flat, valueHistogramData));
                    }
                    else
                    {
                        Measurements.BoxPlotData    valueBoxPlotData    = (value as Measurements.BoxPlotData);

                        if( null !=  valueBoxPlotData)
                        {
                            ret.Td( MonitorQuerySingleton.GetMonitorHeaderContentFooter( MonitorFormat.Flat, valueBoxPlotData));
                        }
                        else
                        {
                            Measurements.WideHistogramData    valueWideHistogramData    = (value as Measurements.WideHistogramData);

                            if( null !=  valueWideHistogramData)
                            {
                                ret.Td( MonitorQuerySingleton.GetMonitorHeaderContentFooter( MonitorFormat.Flat, valueWideHistogramData));
                            }
                            else
                            {
                                ret.Td( value);
                            }
                        }
                    }
                }
            }
            else
            {
                ret.Td( "&nbsp;");
            }
        }

        /// <summary>
        /// Feeds a reading into a median measurement only when it has a value, so missing readings
        /// are skipped rather than counted as zero.
        /// </summary>
        internal static void Aggregate( int? data, Measurements.IThinMedianMeasurement measurement)
        {
            if( data.HasValue)
            {
                measurement.Aggregate( data.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Same as the int overload, for nullable float readings such as the usage values.
        /// </summary>
        internal static void Aggregate( float? data, Measurements.IThinMedianMeasurement measurement)
        {
            if( data.HasValue)
            {
                measurement.Aggregate( data.GetValueOrDefault());
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // ICloneable (Member Methods)

        public object Clone()
        {
            return new SyntheticNodeMachineInfo( this);
        }

        ////////////////////////////////////////////////////////////////////////
        // IComparable <SyntheticNodeMachineInfo> (Member Methods)

        public int CompareTo( SyntheticNodeMachineInfo other)
        {
            // Orders by machine name with string.Compare, which is culture-sensitive and sorts
            // null first, then breaks ties by node id. Alpha/5 sorts before Alpha/9, which sorts
            // before Beta/1.
            int     ret   = string.Compare( _machineName, other._machineName);

            if( 0 == ret)
            {
                ret = _nodeId.CompareTo( other._nodeId);
            }
            return ret;
        }
        
        ////////////////////////////////////////////////////////////////////////
        // Public Member Methods

        public override void Write( BinaryWriter writer)
        {
            // The base class part is written first, and Read also reads it first; the fields after
            // it must keep this exact order in both methods.
            base.Write( writer);

            byte   version = Version;

            writer.Write( _nodeId);
            writer.WriteVarString1( _machineName);
            writer.WriteDateTime( _lastChangeDateUtc);

            // Version 3 and above write the whole configuration object and every stored sample.
            // Versions 1 and 2 go through WritePreVersion3, which keeps only the newest sample.
            if( 2 < version)
            {
                _configurationData.Write( writer);
                writer.WriteCollection2 <SyntheticNodeMachineHealthData>( _listHealthData);
            }
            else
            {
                WritePreVersion3( writer, version);
            }
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Writes the older flat layout: the newest sample's timestamp and five version strings.
        /// Version 2 then adds boot and service-start times, OS and user names, four capacities,
        /// and the newest sample's four nullable usage values. With no samples stored, the blank
        /// sample from MostRecentHealthDataSafe supplies these values. ReadPreVersion3 reads the
        /// same fields in the same order.
        /// </summary>
        private void WritePreVersion3( BinaryWriter writer, byte version)
        {
            SyntheticNodeMachineHealthData  healthData  = MostRecentHealthDataSafe;

            writer.WriteDateTime( healthData.TimestampUtc);

            writer.WriteVarString1( _configurationData.VersionSyntheticNode);
            writer.WriteVarString1( _configurationData.VersionBrowserChrome);
            writer.WriteVarString1( _configurationData.VersionBrowserIE);
            writer.WriteVarString1( _configurationData.VersionFlashChrome);
            writer.WriteVarString1( _configurationData.VersionFlashIE);

            if( 1 < version)
            {
                writer.WriteDateTime( _configurationData.LastBootupTimeUtc);
                writer.WriteDateTime( _configurationData.LastServiceStartupTimeUtc);

                writer.WriteVarString1( _configurationData.OSName);
                writer.WriteVarString1( _configurationData.UserName);

                writer.Write( _configurationData.CapacityCPU);
                writer.Write( _configurationData.CapacityDriveC);
                writer.Write( _configurationData.CapacityDriveD);
                writer.Write( _configurationData.CapacityMemory);

                writer.WriteNullable( healthData.UsageCPU);
                writer.WriteNullable( healthData.UsageDriveC);
                writer.WriteNullable( healthData.UsageDriveD);
                writer.WriteNullable( healthData.UsageMemory);
            }
        }
        /// <summary>
        /// Writes the JSON form. Node id (widened to long), machine name and configuration are
        /// always present. The change date is left out while it is DateTime.MinValue, and the
        /// health list is left out while empty.
        /// </summary>
        public void Write( out JsonObject writer)
        {
            IDictionary <string, JsonObject>    map
                = new Dictionary <string, JsonObject>( 3 + 8);

            map[ JsonKeyNodeId]
                = new JsonObject( (long) _nodeId);

            map[ JsonKeyMachineName]
                = new JsonObject( _machineName);

            if( ! _lastChangeDateUtc.Equals( DateTime.MinValue))
            {
                map[ JsonKeyLastChangeDate]
                    = new JsonObject( DateTimeUtility.GetString( _lastChangeDateUtc, DateTimeUtility.Format.HumanReadable));
            }

            // The count is read under one lock and the list is converted under a second lock, so a
            // sample appended between the two is still included.
            int    count   = CountHealthData;

            if( 0 < count)
            {
                lock( _lockObject)
                {
                    map[ JsonKeyListHealthData]
                        = JsonObject.ConvertListToJsonObject( _listHealthData);
                }
            }

            map[ JsonKeyConfigurationData]
                = JsonObject.ConvertObjectToJsonObject( _configurationData);

            writer = new JsonObject( map);
        }

        /// <summary>
        /// Marks the object as read from binary before reading, which makes Equals also compare
        /// base class data. For version 3 the configuration and list are read into the existing
        /// objects; older versions rebuild them from the flat fields.
        /// </summary>
        public override void Read( BinaryReader reader)
        {
            _isBinaryData
                = true;

            base.Read( reader);

            byte    version = Version;

            _nodeId
                = reader.ReadInt16();

            reader.ReadVarString1( ref _machineName);

            reader.ReadDateTime( ref _lastChangeDateUtc);

            if( 2 < version)
            {
                _configurationData.Read( reader);
                reader.ReadList2 <SyntheticNodeMachineHealthData>( ref _listHealthData);
            }
            else
            {
                ReadPreVersion3( reader, version);
            }
            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// Rebuilds the configuration and one health sample from the older flat layout, after
        /// clearing both with Clear(true). A version 1 record holds only the timestamp and the five
        /// version strings. The sample is added to the list only in the version 2 branch, so a
        /// version 1 record ends with an empty history.
        /// </summary>
        private void ReadPreVersion3( BinaryReader reader, byte version)
        {
            SyntheticNodeMachineHealthData  healthData  = new SyntheticNodeMachineHealthData();
            DateTime                        value1      = DateTime.MinValue;
            string                          value2      = null;

            _listHealthData.Clear();

            _configurationData.Clear( true);

            reader.ReadDateTime( ref value1);
            healthData.TimestampUtc
                = value1;

            reader.ReadVarString1( ref value2);
            _configurationData.VersionSyntheticNode = value2;
            reader.ReadVarString1( ref value2);
            _configurationData.VersionBrowserChrome = value2;
            reader.ReadVarString1( ref value2);
            _configurationData.VersionBrowserIE     = value2;
            reader.ReadVarString1( ref value2);
            _configurationData.VersionFlashChrome   = value2;
            reader.ReadVarString1( ref value2);
            _configurationData.VersionFlashIE       = value2;

            if( 1 < version)
            {
                reader.ReadDateTime( ref value1);
                _configurationData.LastBootupTimeUtc = value1;

                reader.ReadDateTime( ref value1);
                _configurationData.LastServiceStartupTimeUtc = value1;

                reader.ReadVarString1( ref value2);
                _configurationData.OSName   = value2;

                reader.ReadVarString1( ref value2);
                _configurationData.UserName = value2;

                // Capacities are read with the widths WritePreVersion3 writes them in: a short for
                // CPU and longs for the two drives and memory.
                _configurationData.CapacityCPU    = reader.ReadInt16();
                _configurationData.CapacityDriveC = reader.ReadInt64();
                _configurationData.CapacityDriveD = reader.ReadInt64();
                _configurationData.CapacityMemory = reader.ReadInt64();

                float?  value3;

                reader.ReadNullable( out value3);
                healthData.UsageCPU = value3;

                reader.ReadNullable( out value3);
                healthData.UsageDriveC = value3;

                reader.ReadNullable( out value3);
                healthData.UsageDriveD = value3;

                reader.ReadNullable( out value3);
                healthData.UsageMemory = value3;

                _listHealthData.Add( healthData);
            }
        }

        /// <summary>
        /// Resets the object with Clear before reading, so any key absent from the JSON leaves its
        /// cleared default. Clearing the binary flag makes Equals skip base class data unless the
        /// other object was read from binary.
        /// </summary>
        public void Read( JsonObject reader)
        {
            reader.ValidateDictionary();

            IDictionary <string, JsonObject>    map
                = reader.DictionaryObject;

            Clear();

            _isBinaryData
                = false;

            JsonObject  json;

            if( map.TryGetValue( JsonKeyConfigurationData, out json))
            {
                _configurationData.Read( json);
            }
            if( map.TryGetValue( JsonKeyLastChangeDate, out json))
            {
                _lastChangeDateUtc = json.DateTimeObject;
            }
            if( map.TryGetValue( JsonKeyListHealthData, out json))
            {
                // Fills the existing list from the JSON samples through the ref conversion.
                JsonObject.ConvertJsonObjectToList( json, ref _listHealthData);
            }
            if( map.TryGetValue( JsonKeyMachineName, out json))
            {
                MachineName = json.StringObject;
            }
            if( map.TryGetValue( JsonKeyNodeId, out json))
            {
                // Clamps the stored integer into 0 to 32767 before narrowing to short: -5 becomes
                // 0, and 40000 becomes 32767.
                _nodeId = (short) Math.Max( 0, Math.Min( Int16.MaxValue, json.IntegerObject));
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // IEquatable <SyntheticNodeMachineInfo> (Member Methods)

        public bool Equals( SyntheticNodeMachineInfo other)
        {
            // Base class data takes part only when either side was read from binary. Node id,
            // machine name, change date, configuration and sample count must always match. Equal
            // counts then allow the samples to be compared pairwise by position.
            bool    ret   = (_isBinaryData || other._isBinaryData);
            
            if( (! ret || base.Equals( other))
                && _nodeId.Equals( other._nodeId) && string.Equals( _machineName, other._machineName)
                && _lastChangeDateUtc.Equals( other._lastChangeDateUtc) && _configurationData.Equals( other._configurationData)
                && CountHealthData.Equals( other.CountHealthData))
            {
                ret = true;
            }
            else
            {
                ret = false;
            }

            // Samples are compared in order, so the same samples in a different order make the
            // objects unequal.
            int count = CountHealthData;

            if( ret && (0 < count))
            {
                for( int index = 0;  index < count;  index++)
                {
                    ret = (_listHealthData[ index].Equals( other._listHealthData[ index]));
                    if( ! ret)
                    {
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns false for null instead of comparing against it.
        /// </summary>
        public bool EqualsConfiguration( SyntheticNodeMachineConfigurationData configData)
        {
            if( null == configData)
            {
                return false;
            }
            return _configurationData.Equals( configData);
        }

        /// <summary>
        /// Uses EqualsLight on the newest sample; with no samples stored, the comparison is made
        /// against a blank sample.
        /// </summary>
        public bool EqualsMostRecentHealthData( SyntheticNodeMachineHealthData healthData)
        {
            if( null == healthData)
            {
                return false;
            }
            return MostRecentHealthDataSafe.EqualsLight( healthData);
        }

        ////////////////////////////////////////////////////////////////////////
        // Monitor (Member Methods)

        public string GetMonitorHeader( MonitorFormat format, LinkType linkType)
        {
            // Opens a table and its header row with the three identity columns, then adds the
            // column headings of the chosen view. GetMonitorContent must emit its cells in the
            // same order.
            HtmlWriter  ret     = new HtmlWriter();

            ret.Table().Tr().Th( "Node-ID").Th( "Network-Type").Th( "Machine-Name");

            switch( linkType)
            {
                default:
                    ret.Append( MostRecentHealthDataSafe.GetMonitorHeader( format)).Append( _configurationData.GetMonitorHeader( format));
                    break;

                case LinkType.Config:
                    ret.Append( _configurationData.GetMonitorHeader( format));
                    break;

                case LinkType.MachineHealth:
                    ret.Append( MostRecentHealthDataSafe.GetMonitorHeaderMachineHealth( format));
                    break;

                case LinkType.MonitorStats:
                    ret.Append( MostRecentHealthDataSafe.GetMonitorHeaderMonitorStats( format));
                    break;
            }

            ret.TrEnd();

            return ret.ToString();
        }

        /// <summary>
        /// Json returns the JSON object from GetMonitorContentJson; any other format returns one
        /// HTML row whose cells follow the order set by GetMonitorHeader.
        /// </summary>
        public object GetMonitorContent( MonitorFormat format, LinkType linkType)
        {
            if( MonitorFormat.Json == format)
            {
                return GetMonitorContentJson( linkType);
            }

            HtmlWriter  ret     = new HtmlWriter();

            ret.Tr();

            AppendNodeIdAndNetworkType( ret);

            // A missing name still gets a non-breaking-space cell, so the columns stay aligned.
            string  machineName = (! string.IsNullOrEmpty( _machineName) ? HtmlUtility.Nobr( _machineName) : "&nbsp;");

            ret.Td( machineName);

            switch( linkType)
            {
                default:
                    ret.Append( MostRecentHealthDataSafe.GetMonitorContentMachineHealth( format));
                    ret.Append( _configurationData.GetMonitorContent( format));
                    break;

                case LinkType.Config:
                    ret.Append( _configurationData.GetMonitorContent( format));
                    break;

                case LinkType.MachineHealth:
                    ret.Append( MostRecentHealthDataSafe.GetMonitorContentMachineHealth( format));
                    break;

                case LinkType.MonitorStats:
                    ret.Append( MostRecentHealthDataSafe.GetMonitorContentMonitorStats( format));
                    break;
            }

            ret.TrEnd();

            return ret.ToString();
        }

        /// <summary>
        /// Starts from the full JSON form and removes parts by view: Config drops the health list,
        /// and MonitorStats drops the configuration. MachineHealth and Default keep everything.
        /// </summary>
        private JsonObject GetMonitorContentJson( LinkType linkType)
        {
            JsonObject                          json;

            Write( out json);

            IDictionary <string, JsonObject>    map     = json.DictionaryObject;

            switch( linkType)
            {
                case LinkType.Config:
                    map.Remove( JsonKeyListHealthData);
                    break;

                case LinkType.MonitorStats:
                    map.Remove( JsonKeyConfigurationData);
                    break;
            }

            return json;
        }

        /// <summary>
        /// Health view with an optional time range. With no bound given or no samples stored, Json
        /// returns the MachineHealth JSON and HTML returns one row built from the newest sample.
        /// Otherwise, samples within the inclusive range are grouped by date aggregation key into
        /// aggregations kept in sorted key order. Each key gives one HTML row or one JSON sample.
        /// </summary>
        public object GetMonitorContentMachineHealth( MonitorFormat format,
                AvailableDateAggregationType dateAggregation, AvailablePartitionTestReportMetricDataType dataType,
                DateTime? startTime, DateTime? endTime)
        {
            int     count   = CountHealthData;
            // Time grouping runs only when a bound is given and at least one sample exists. An
            // open bound becomes DateTime.MinValue or DateTime.MaxValue below.
            bool    bTime   = (startTime.HasValue || endTime.HasValue) && (0 < count);
            HtmlWriter      hw  = null;
            JsonObject      jo  = null;

            if( MonitorFormat.Json == format)
            {
                if( ! bTime)
                {
                    return GetMonitorContentJson( LinkType.MachineHealth);
                }
            }
            else
            {
                hw = new HtmlWriter();
            }

            if( bTime)
            {
                IDictionary <string, SyntheticNodeMachineHealthDataAggregation>
                                        mapAggregations = new SortedDictionary <string, SyntheticNodeMachineHealthDataAggregation>();
                string                  dateKey;
                DateTime                timeMinimum     = ((startTime.HasValue) ? startTime.GetValueOrDefault() : DateTime.MinValue);
                DateTime                timeMaximum     = ((endTime.HasValue) ? endTime.GetValueOrDefault() : DateTime.MaxValue);
                DateTime                timestamp;
                SyntheticNodeMachineHealthData                
                                        healthData;
                SyntheticNodeMachineHealthDataAggregation               
                                        healthDataAggregation;

                // The scan holds the lock, so appends and trims cannot change the list during the
                // loop.
                lock( _lockObject)
                {
                    for( int index = 0;  index < _listHealthData.Count;  index++)
                    {
                        healthData  = _listHealthData[ index];

                        timestamp   = healthData.TimestampUtc;

                        if( (timestamp >= timeMinimum)
                            && (timestamp <= timeMaximum))
                        {
                            dateKey = ReportUtility.GetDateAggregationKey( dateAggregation, timestamp);

                            if( ! mapAggregations.TryGetValue( dateKey, out healthDataAggregation))
                            {
                                healthDataAggregation
                                    = new SyntheticNodeMachineHealthDataAggregation( dateKey);

                                mapAggregations.Add( dateKey, healthDataAggregation);
                            }
                            healthDataAggregation.Aggregate( healthData);
                        }
                    }
                }

                // When no sample falls in the range, no rows are produced: HTML returns an empty
                // string and JSON returns null.
                count   = mapAggregations.Count;

                int     rowIndex    = 0;
                
                if( 0 < count)
                {
                    if( null != hw)
                    {
                        hw.Tr();

                        AppendNodeIdAndNetworkType( hw);

                        hw.Td( ((! string.IsNullOrEmpty( _machineName)) ? HtmlUtility.Nobr( _machineName) : "&nbsp;"));

                        foreach( KeyValuePair <string, SyntheticNodeMachineHealthDataAggregation> pair in mapAggregations)
                        {
                            healthDataAggregation
                                = pair.Value;

                            // The first bucket shares the row that carries node id, network type
                            // and machine name. Each later bucket starts a new row with a
                            // three-column blank cell, so its values stay under the same headings.
                            if( 0 < rowIndex++)
                            {
                                hw.Tr().Append( "<td colspan='3'>&nbsp;</td>");
                            }

                            hw.Td( pair.Key);

                            GetMonitorDataValue( hw, healthDataAggregation.MeasurementCPU, dataType);
                            GetMonitorDataValue( hw, healthDataAggregation.MeasurementMemory, dataType);
                            GetMonitorDataValue( hw, healthDataAggregation.MeasurementDriveC, dataType);
                            GetMonitorDataValue( hw, healthDataAggregation.MeasurementDriveD, dataType);
                            GetMonitorDataValue( hw, healthDataAggregation.MeasurementProcessThreads, dataType);
                            GetMonitorDataValue( hw, healthDataAggregation.MeasurementProcessHandles, dataType);

                            hw.TrEnd();
                        }
                    }
                    else
                    {
                        // For JSON, a temporary info shares this object's configuration and takes
                        // each aggregation as a health sample after filling its members from its
                        // measurements. That info's JSON form is the result.
                        SyntheticNodeMachineInfo                    smi
                            = new SyntheticNodeMachineInfo( _nodeId, _machineName, _configurationData, _lastChangeDateUtc);

                        foreach( KeyValuePair <string, SyntheticNodeMachineHealthDataAggregation> pair in mapAggregations)
                        {
                            healthDataAggregation
                                = pair.Value;

                            healthDataAggregation.UpdateMembersFromMeasurements();

                            smi._listHealthData.Add( healthDataAggregation);
                        }
                        smi.Write( out jo);
                    }
                }
            }
            else
            {
                // Reached only for HTML, because Json without grouping returned earlier, so hw is
                // set here.
                hw.Tr();

                AppendNodeIdAndNetworkType( hw);

                hw.Td( ((! string.IsNullOrEmpty( _machineName)) ? HtmlUtility.Nobr( _machineName) : "&nbsp;"))
                    .Append( MostRecentHealthDataSafe.GetMonitorContentMachineHealth( format)).TrEnd();
            }

            return ( (null != hw) ? hw.ToString() : (object) jo);
        }

        /// <summary>
        /// Monitor-statistics view with an optional time range, following the same pattern as
        /// GetMonitorContentMachineHealth. When grouping, each in-range sample that has monitor
        /// stats contributes to one aggregation per date key and monitor type.
        /// </summary>
        public object GetMonitorContentMonitorStats( MonitorFormat format,
                AvailableDateAggregationType dateAggregation, AvailablePartitionTestReportMetricDataType dataType,
                DateTime? startTime, DateTime? endTime)
        {
            int     count   = CountHealthData;
            bool    bTime   = (startTime.HasValue || endTime.HasValue) && (0 < count);
            HtmlWriter      hw  = null;
            JsonObject      jo  = null;

            if( MonitorFormat.Json == format)
            {
                if( ! bTime)
                {
                    return GetMonitorContentJson( LinkType.MonitorStats);
                }
            }
            else
            {
                hw = new HtmlWriter();
            }

            if( bTime)
            {
                IDictionary <string, SyntheticNodeMachineMonitorStatsDataAggregation>
                                        mapAggregations = new SortedDictionary <string, SyntheticNodeMachineMonitorStatsDataAggregation>();
                string                  dateKey;
                string                  aggregationKey;
                DateTime                timeMinimum     = ((startTime.HasValue) ? startTime.GetValueOrDefault() : DateTime.MinValue);
                DateTime                timeMaximum     = ((endTime.HasValue) ? endTime.GetValueOrDefault() : DateTime.MaxValue);
                DateTime                timestamp;
                AvailableMonitorType    monitorType;
                SyntheticNodeMachineHealthData                
                                        healthData;
                SyntheticNodeMachineMonitorStatsDataAggregation               
                                        monitorStatsAggregation;

                lock( _lockObject)
                {
                    for( int index = 0;  index < _listHealthData.Count;  index++)
                    {
                        healthData  = _listHealthData[ index];

                        timestamp   = healthData.TimestampUtc;

                        int     countMonitors = healthData.CountMonitorStats;

                        // Samples without monitor stats are skipped even when they fall inside the
                        // range.
                        if( (0 < countMonitors) && (timestamp >= timeMinimum) && (timestamp <= timeMaximum))
                        {
                            dateKey           = ReportUtility.GetDateAggregationKey( dateAggregation, timestamp);

                            IDictionary <AvailableMonitorType, SyntheticNodeMachineMonitorStatsData>
                                                        mapMonitorStats = healthData.DictionaryMonitorStatsData;

                            foreach( KeyValuePair <AvailableMonitorType, SyntheticNodeMachineMonitorStatsData> pair in mapMonitorStats)
                            {
                                monitorType = pair.Key;

                                // The key joins the date key with the numeric monitor type: date
                                // key K and type 3 give K|3. Each monitor type within a date key
                                // is therefore aggregated separately.
                                aggregationKey
                                    = string.Format( CultureInfo.InvariantCulture, "{0}|{1}", dateKey, (byte) monitorType);

                                if( ! mapAggregations.TryGetValue( aggregationKey, out monitorStatsAggregation))
                                {
                                    monitorStatsAggregation
                                        = new SyntheticNodeMachineMonitorStatsDataAggregation( dateKey, monitorType);

                                    mapAggregations.Add( aggregationKey, monitorStatsAggregation);
                                }
                                monitorStatsAggregation.Aggregate( pair.Value);
                            }
                        }
                    }
                }

                count   = mapAggregations.Count;

                int     rowIndex    = 0;
                
                if( 0 < count)
                {
                    if( null != hw)
                    {
                        hw.Tr();

                        AppendNodeIdAndNetworkType( hw);

                        hw.Td( ((! string.IsNullOrEmpty( _machineName)) ? HtmlUtility.Nobr( _machineName) : "&nbsp;"));

                        foreach( KeyValuePair <string, SyntheticNodeMachineMonitorStatsDataAggregation> pair in mapAggregations)
                        {
                            monitorStatsAggregation
                                = pair.Value;

                            if( 0 < rowIndex++)
                            {
                                hw.Tr().Append( "<td colspan='3'>&nbsp;</td>");
                            }

                            // Row columns are the date key, the monitor type acronym, and the test
                            // run count with no decimals. Page and content availability
                            // percentages follow with two decimals, then the chosen metric of
                            // total test time.
                            hw.Td( monitorStatsAggregation.DateKey);

                            hw.Td( SyntheticUtility.GetMonitorTypeAcronym( monitorStatsAggregation.MonitorType));

                            hw.Td( monitorStatsAggregation.MeasurementTestRuns.Counter.ToString( "n0"));

                            hw.Td( monitorStatsAggregation.MeasurementPageAvailability.Percentage.ToString( "n2"));

                            hw.Td( monitorStatsAggregation.MeasurementContentAvailability.Percentage.ToString( "n2"));

                            GetMonitorDataValue( hw, monitorStatsAggregation.MeasurementTotalTestTime, dataType);

                            hw.TrEnd();
                        }
                    }
                    else
                    {
                        // For JSON, the aggregations are regrouped into health samples keyed by
                        // each aggregation's timestamp. The first aggregation with a given
                        // timestamp creates a sample and appends it to the temporary info, and
                        // every aggregation is then added to its sample. The temporary info uses
                        // the default constructor, so its configuration is empty.
                        IDictionary <DateTime, SyntheticNodeMachineHealthData>  mapHealthData
                            = new Dictionary <DateTime, SyntheticNodeMachineHealthData>( 1 + (2 * count));

                        SyntheticNodeMachineInfo                                    smi
                            = new SyntheticNodeMachineInfo();

                        smi.NodeId          = _nodeId;
                        smi.MachineName     = _machineName;
                        smi.LastChangeDateUtc
                                            = _lastChangeDateUtc;

                        foreach( KeyValuePair <string, SyntheticNodeMachineMonitorStatsDataAggregation> pair in mapAggregations)
                        {
                            monitorStatsAggregation
                                = pair.Value;

                            timestamp
                                = monitorStatsAggregation.TimestampUtc;

                            if( ! mapHealthData.TryGetValue( timestamp, out healthData))
                            {
                                healthData
                                    = new SyntheticNodeMachineHealthData();

                                healthData.TimestampUtc
                                    = monitorStatsAggregation.TimestampUtc;

                                mapHealthData.Add( timestamp, healthData);

                                smi._listHealthData.Add( healthData);
                            }

                            // Members are filled from the measurements before the aggregation is
                            // attached, so the JSON carries the computed values.
                            monitorStatsAggregation.UpdateMembersFromMeasurements();

                            healthData.Add( monitorStatsAggregation);
                        }

                        smi.Write( out jo);
                    }
                }
            }
            else
            {
                hw.Tr();

                AppendNodeIdAndNetworkType( hw);

                hw.Td( ((! string.IsNullOrEmpty( _machineName)) ? HtmlUtility.Nobr( _machineName) : "&nbsp;"))
                    .Append( MostRecentHealthDataSafe.GetMonitorContentMonitorStats( format)).TrEnd();
            }

            return ( (null != hw) ? hw.ToString() : (object) jo);
        }

        ////////////////////////////////////////////////////////////////////////
        // IRandomize (Member Methods)

        public void Randomize( IDictionary <string, RandomizeParameter> parameters)
        {
            // Randomizes every field and then trims the result to what the chosen version holds.
            // Versions 1 and 2 ask RandomizeList for one sample, while version 3 asks for a random
            // count. Below version 3 the configuration is cleared with Clear(false). Version 1
            // then drops all samples, and version 2 keeps its samples without monitor stats or
            // process thread and handle counts.
            Version
                = RandomizeUtility.RandomByte( parameters, RandomizeVersion);

            byte    version = Version;

            _nodeId
                = RandomizeUtility.RandomShort( parameters, RandomizeNodeId);

            _lastChangeDateUtc
                = RandomizeUtility.RandomDateTime( parameters, RandomizeLastChangeDateUtc);

            MachineName
                = RandomizeUtility.RandomString( parameters, RandomizeMachineName);

            _configurationData.Randomize( parameters);

            RandomizeUtility.RandomizeList <SyntheticNodeMachineHealthData>( ref _listHealthData, parameters, ((2 >= version) ? 1 : RandomizeUtility.RandomShort( parameters, RandomizeCountHealthData)), true);

            if( 3 > version)
            {
                _configurationData.Clear( false);

                if( 2 > version)
                {
                    _listHealthData.Clear();
                }
                else
                {
                    foreach( SyntheticNodeMachineHealthData healthData in _listHealthData)
                    {
                        healthData.DictionaryMonitorStatsData.Clear();

                        healthData.ProcessThreadCount   = null;
                        healthData.ProcessHandleCount   = null;
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // Misc (Member Methods)

        public bool IsExpired( DateTime minAgeToExpire)
        {
            // The argument is a cutoff time, not an age: the object is expired when its last
            // change is at or before it. A change at 09:00 with a cutoff of 10:00 is expired, and
            // a change date of DateTime.MinValue is expired for every cutoff.
            return (_lastChangeDateUtc <= minAgeToExpire);
        }

        /// <summary>
        /// Resets identity, change date, samples and configuration (with Clear(false)), leaving
        /// Version and the binary flag unchanged. Read(JsonObject) calls it before filling fields.
        /// </summary>
        public void Clear()
        {
            _configurationData.Clear(all: false);
            _lastChangeDateUtc  = DateTime.MinValue;
            _listHealthData.Clear();
            _machineName        = null;
            _nodeId             = 0;
        }

        /// <summary>
        /// Removes only the leading run of expired samples and stops at the first one that is not
        /// expired, since samples are appended in time order. For expired, expired, fresh, expired,
        /// the first two are removed and 2 is returned.
        /// </summary>
        public int CleanupOldHealthData( DateTime minAgeToExpire)
        {
            int      countRemoved   = 0;

            lock( _lockObject)
            {
                int count   = _listHealthData.Count;

                int removalIndex    = -1;
                for( int index = 0;  index < count;  index++)
                {
                    if( ! _listHealthData[ index].IsExpired( minAgeToExpire))
                    {
                        break;
                    }
                    removalIndex
                        = index;
                }
                if( 0 <= removalIndex)
                {
                    countRemoved
                        = (1 + removalIndex);

                    _listHealthData.RemoveRange( 0, countRemoved);
                }
            }
            return countRemoved;
        }

        /// <summary>
        /// Overwrites the sample's timestamp with utcNow and raises Version to the current value,
        /// so a binary write keeps the full list. The sample is then appended under the lock; null
        /// is ignored.
        /// </summary>
        public void AddHealthData( SyntheticNodeMachineHealthData healthData, DateTime utcNow)
        {
            if( null != healthData)
            {
                Version
                    = CurrentVersion;

                healthData.TimestampUtc
                    = utcNow;

                lock( _lockObject)
                {
                    // Drops the oldest entries so the list holds at most ListHealthDataCapacityMax
                    // after the append. With 1000 stored, one entry is removed; with 1005 stored,
                    // six are removed and the list ends at 1000.
                    int     countForRemoval = _listHealthData.Count - ListHealthDataCapacityMax;

                    if( 0 <= countForRemoval)
                    {
                        _listHealthData.RemoveRange( 0, (1 + countForRemoval));
                    }

                    _listHealthData.Add( healthData);
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // Implementation (Member Methods)

        private void AppendNodeIdAndNetworkType( HtmlWriter writer)
        {
            // Writes the node id cell as a monitor anchor for the feeder location job, then the
            // network type cell. The network type cell reads unknown when the job, the entry for
            // this node, or its network type is missing.
            string                  nodeIdLink;
            FeederSyntheticLocationJob
                                    job         = FeederSyntheticLocationJob.Instance;

            nodeIdLink = MonitorQuerySingleton.GetMonitorAnchor( job, (long) _nodeId, null);

            byte?                   networkType = job?[ _nodeId]?.SyntheticNetworkTypeId;

            string                  networkTypeName;

            if( networkType.HasValue)
            {
                // Casts to the network type enum and prints its name; a number with no named
                // member prints as the number.
                networkTypeName
                    = ((AvailableSyntheticNetworkType) networkType.Value).ToString();
            }
            else
            {
                networkTypeName
                    = "unknown";
            }

            writer.Td( nodeIdLink).Td( networkTypeName);
        }

        ////////////////////////////////////////////////////////////////////////
        // Data members...

        private object          _lockObject             = new object();

        /// <summary>
        /// Last change time in UTC; DateTime.MinValue means it was never set.
        /// </summary>
        private DateTime                            _lastChangeDateUtc;

        /// <summary>
        /// Samples in append order, oldest first; the methods of this class guard the list with
        /// _lockObject.
        /// </summary>
        private List <SyntheticNodeMachineHealthData>               
                                                    _listHealthData         = null;

        private short                               _nodeId                 = 0;
        private string                              _machineName            = null;

        private SyntheticNodeMachineConfigurationData               
                                                    _configurationData      = null;

        // Misuse of this member --- it is here as a hack to better support merging old
        // binary data.  It doesn't belong here but it does to take advantage of de-serialization.
        private bool                                _isBinaryData           = false;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
}
