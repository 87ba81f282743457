using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
  [DataContract]
  public class ReportFeederLightCustomReportRequestFilter :
    BaseVersionedData,
    ICloneable,
    IMonitorHeaderContentFooterPivoted,
    IEquatable <ReportFeederLightCustomReportRequestFilter>,
    IRandomize
  {
    #region Constant

    public const byte   CurrentVersionValue           = 6;
    public const string ClassName                     = nameof(ReportFeederLightCustomReportRequestFilter);
    public const string RandomizeVersionKey           = ClassName + ".Version";
    public const string RandomizeAssociatedIdKey      = ClassName + ".AssociatedId";
    public const string RandomizeAssociatedKeyKey     = ClassName + ".AssociatedKey";
    public const string RandomizeChangeDateKey        = ClassName + ".ChangeDate";
    public const string RandomizeDimensionFlagsKey    = ClassName + ".DimensionFlags";
    public const string RandomizeFilterTypeKey        = ClassName + ".FilterType";
    public const string RandomizeHasKeyNamesKey       = ClassName + ".HasKeyNames";
    public const string RandomizeIdKey                = ClassName + ".Id";
    public const string RandomizeIsExcludeKey         = ClassName + ".IsExclude";
    public const string RandomizeKeyCountKey          = ClassName + ".KeyCount";
    public const string RandomizeKeyIdKey             = ClassName + ".KeyId";
    public const string RandomizeRegexFlagsKey        = ClassName + ".RegexFlags";

    #endregion

    #region Private Constant

    private const char   DenormalizedDelimeter    = '|';
    private const int    MaxKeys                  = 20000;
    private const string JsonKeyAssociatedId      = "AI";
    private const string JsonKeyAssociatedKey     = "AK";
    private const string JsonKeyChangeDate        = "CD";
    private const string JsonKeyDictionaryIdKeys  = "D";
    private const string JsonKeyDictionaryNameKeys= "DN";
    private const string JsonKeyDimensionFlags    = "DF";
    private const string JsonKeyFilterType        = "FT";
    private const string JsonKeyId                = "ID";
    private const string JsonKeyIsExclude         = "IE";
    private const string JsonKeyRegexFlags        = "RF";

    #endregion

    #region Randomize Parameters

    private static readonly RandomizeParameter RandomizeVersion        = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
    private static readonly RandomizeParameter RandomizeAssociatedId   = new RandomizeParameter(RandomizeAssociatedIdKey, 0, 20);
    private static readonly RandomizeParameter RandomizeAssociatedKey  = new EnglishStringRandomizeParameter(RandomizeAssociatedKeyKey, RandomizeStringCase.Mixed, 3, 8);
    private static readonly RandomizeParameter RandomizeChangeDate     = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
    private static readonly RandomizeParameter RandomizeDimensionFlags = new RandomizeParameter(RandomizeDimensionFlagsKey, 0, 4095);
    private static readonly RandomizeParameter RandomizeFilterType     = new RandomizeParameter(RandomizeFilterTypeKey, 1, 21);
    private static readonly RandomizeParameter RandomizeHasKeyNames    = new BooleanRandomizeParameter(RandomizeHasKeyNamesKey);
    private static readonly RandomizeParameter RandomizeId             = new RandomizeParameter(RandomizeIdKey, 10000, 99999);
    private static readonly RandomizeParameter RandomizeIsExclude      = new RandomizeParameter(RandomizeIsExcludeKey, new long[] { 0, 0, 0, 0, 1 });
    private static readonly RandomizeParameter RandomizeKeyCount       = new RandomizeParameter(RandomizeKeyCountKey, 1, 10);
    private static readonly RandomizeParameter RandomizeKeyId          = new RandomizeParameter(RandomizeKeyIdKey, 100, 999);
    private static readonly RandomizeParameter RandomizeRegexFlags     = new RandomizeParameter(RandomizeRegexFlagsKey, new long[] { 0, 1, 2, 4, 6, 8, 10, 16, 18 });

    #endregion

    #region Fields

    private long                                 _id;
    private AvailableLightCustomReportNonDateKey _filterType;
    private RegularExpressionUtility.RegexFlags  _regexFlags;
    private AvailableDataViewDimensionFlags      _dimensionFlags;
    private bool                                 _isExclude;
    private Dictionary<long, bool>               _dictionaryIdKeys;
    private Dictionary<string, bool>             _dictionaryNameKeys;
    private DateTime                             _changeDate;

    private int?                                 _associatedId;
    private string                               _associatedKey;

    #endregion

    #region Public Properties

    #region Version Properties

    [DataMember]
    public int? AssociatedId
    {
      get { return _associatedId; }
      set { _associatedId = value; }
    }

    [DataMember]
    public string AssociatedKey
    {
      get { return _associatedKey; }
      set { ConfigParameter.SetMember( ref _associatedKey, value, 32, RandomizeAssociatedKeyKey ); }
    }

    #endregion

    [DataMember]
    public DateTime ChangeDate
    {
      get { return _changeDate; }
      set { _changeDate = value; }
    }

    public int CountIdKeys
    {
      get { return _dictionaryIdKeys == null ? 0 : _dictionaryIdKeys.Count; }
    }

    public int CountNameKeys
    {
      get { return _dictionaryNameKeys == null ? 0 : _dictionaryNameKeys.Count; }
    }

    [DataMember]
    public AvailableDataViewDimensionFlags DimensionFlags
    {
      get { return _dimensionFlags; }
      set { _dimensionFlags = value; }
    }

    [DataMember]
    public AvailableLightCustomReportNonDateKey FilterType
    {
      get { return _filterType; }
      set { _filterType = value; }
    }

    [DataMember]
    public long Id
    {
      get { return _id; }
      set { _id = value; }
    }

    [DataMember]
    public bool IsExclude
    {
      get { return _isExclude; }
      set { _isExclude = value; }
    }

    [DataMember]
    public long[] KeyIds
    {
      get
      {
        long[] result = null;

        if (_dictionaryIdKeys != null)
        {
          int capacity = _dictionaryIdKeys.Count;

          if (0 < capacity)
          {
            result = new long[capacity];
            _dictionaryIdKeys.Keys.CopyTo(result, 0);
          }
        }
        return result;
      }
      set
      {
        _dictionaryIdKeys = value?.ToDictionary(pair => pair,
                                                pair => true);
      }

    }

    [DataMember]
    public string[] KeyNames
    {
      get
      {
        string[] result = null;

        if (_dictionaryNameKeys != null)
        {
          int capacity = _dictionaryNameKeys.Count;

          if (0 < capacity)
          {
            result = new string[capacity];
            _dictionaryNameKeys.Keys.CopyTo(result, 0);
          }
        }
        return result;
      }
      set
      {
        _dictionaryNameKeys = value?.ToDictionary(pair => pair,
                                                  pair => true);
      }
    }

    [DataMember]
    public RegularExpressionUtility.RegexFlags RegexFlags
    {
      get { return _regexFlags; }
      set { _regexFlags = value; }
    }

    #endregion
    #region Overridden Properties

    public override byte CurrentVersion { get { return CurrentVersionValue; } }

    public override int DictionaryCapacity { get { return 11; } }

    #endregion
    #region Public Methods

    public ReportFeederLightCustomReportRequestFilter()
    {
    }

    public ReportFeederLightCustomReportRequestFilter(LightCustomReportRequestFilter data)
    {
      _associatedId    =             data.AssociatedId;
      AssociatedKey    =             data.AssociatedKey;
      _changeDate      =             data.ChangeDate;
      _dimensionFlags  = (AvailableDataViewDimensionFlags)(data.DimensionFlags ?? 0);
      _filterType      = (AvailableLightCustomReportNonDateKey)data.FilterTypeId;
      _id              =             data.Id;
      _isExclude       =             data.IsExclude;
      _regexFlags      = (RegularExpressionUtility.RegexFlags)(data.RegexFlags ?? 0);

      bool                         useJson   = (0 < (_dimensionFlags & AvailableDataViewDimensionFlags.IncludeDerivedDenormalizedKeys));
      bool                         strict    = (0 < (_dimensionFlags & AvailableDataViewDimensionFlags.NoCallableKeys));
      string                       totalList = data.DenormalizedKeys;
      AvailableLightCustomReportNonDateKey filterType = _filterType;

      switch (filterType)
      {
        case AvailableLightCustomReportNonDateKey.MonitorTopUrlHashId:
        case AvailableLightCustomReportNonDateKey.TransactionUserAgentHashId:
        case AvailableLightCustomReportNonDateKey.TransactionStepPageEventNameId:
        case AvailableLightCustomReportNonDateKey.HttpDownloadUrlHashId:
        case AvailableLightCustomReportNonDateKey.AttemptUrlHashId:
        case AvailableLightCustomReportNonDateKey.ErrorClassName:
        case AvailableLightCustomReportNonDateKey.ErrorMessageHashName:
        case AvailableLightCustomReportNonDateKey.EventDescriptionHashValue:
        case AvailableLightCustomReportNonDateKey.SourceIpHistoryHashValue:
        case AvailableLightCustomReportNonDateKey.SourceIpCityName:
        case AvailableLightCustomReportNonDateKey.SourceIpPostalCodeValue:
        case AvailableLightCustomReportNonDateKey.SourceIpLatitude:
        case AvailableLightCustomReportNonDateKey.SourceIpLongitude:
        case AvailableLightCustomReportNonDateKey.EventCustomKeyHash:
        case AvailableLightCustomReportNonDateKey.HttpCustomKeyHash:
        case AvailableLightCustomReportNonDateKey.DnsDomainHash:
        case AvailableLightCustomReportNonDateKey.TraceRouteHopRouterHash:
          _dictionaryNameKeys = ParseDenormalizedNames(totalList, useJson);
          break;

        default:
          _dictionaryIdKeys   = strict ? null : ParseDenormalizedIds(totalList, useJson);

          if ((_dictionaryIdKeys == null) || (_dictionaryIdKeys.Count == 0))
          {
            switch (filterType)
            {
              case AvailableLightCustomReportNonDateKey.TransactionMetricAvailableTimingKeys:
              case AvailableLightCustomReportNonDateKey.TransactionMetricAvailableErrorKeys:
              case AvailableLightCustomReportNonDateKey.TransactionMetricAvailableProtocolKeys:
              case AvailableLightCustomReportNonDateKey.EventTypeId:
              case AvailableLightCustomReportNonDateKey.EventDefinitionId:
              case AvailableLightCustomReportNonDateKey.ErrorClassId:
              case AvailableLightCustomReportNonDateKey.ErrorMessageHashId:
              case AvailableLightCustomReportNonDateKey.EventDescriptionHashId:
              case AvailableLightCustomReportNonDateKey.SourceIpHistoryHashId:
              case AvailableLightCustomReportNonDateKey.SourceIpCityId:
              case AvailableLightCustomReportNonDateKey.SourceIpPostalCodeId:
              case AvailableLightCustomReportNonDateKey.SourceIpLatitudeId:
              case AvailableLightCustomReportNonDateKey.SourceIpLongitudeId:
              case AvailableLightCustomReportNonDateKey.SystemSection:
              case AvailableLightCustomReportNonDateKey.SystemProcess:
                _dictionaryNameKeys = ParseDenormalizedNames(totalList, useJson);
                break;
            }
          }
          break;
      }
    }

    public ReportFeederLightCustomReportRequestFilter(ReportFeederLightCustomReportRequestFilter copyFrom) : base(copyFrom)
    {
      _associatedId      = copyFrom._associatedId;
      _associatedKey     = copyFrom._associatedKey;
      _changeDate        = copyFrom._changeDate;
      _dimensionFlags    = copyFrom._dimensionFlags;
      _filterType        = copyFrom._filterType;
      _id                = copyFrom._id;
      _isExclude         = copyFrom._isExclude;
      _regexFlags        = copyFrom._regexFlags;

      if (copyFrom._dictionaryIdKeys != null)
      {
        int size = 1 + copyFrom._dictionaryIdKeys.Count;

        _dictionaryIdKeys = new Dictionary<long, bool>(size);

        foreach (KeyValuePair<long, bool> pair in copyFrom._dictionaryIdKeys)
        {
          _dictionaryIdKeys[pair.Key] = pair.Value;
        }
      }

      if (copyFrom._dictionaryNameKeys != null)
      {
        int size = 1 + copyFrom._dictionaryNameKeys.Count;

        _dictionaryNameKeys = new Dictionary<string, bool>(size);

        foreach (KeyValuePair<string, bool> pair in copyFrom._dictionaryNameKeys)
        {
          _dictionaryNameKeys[pair.Key] = pair.Value;
        }
      }
    }

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    public static Dictionary<string, bool> ParseDenormalizedNames(string denormalizedNames, bool isJsonArray = false)
    {
      Dictionary<string, bool> result = new Dictionary<string, bool>();

      if (isJsonArray)
      {
        JsonObject jsonDenormalizedFilter = new JsonObject();

        try
        {
          jsonDenormalizedFilter.Parse(denormalizedNames);

          if (jsonDenormalizedFilter.IsArray)
          {
            foreach (JsonObject jsonDenormalizedEntry in jsonDenormalizedFilter.ArrayObject)
            {
              if (jsonDenormalizedEntry.IsString)
              {
                result[jsonDenormalizedEntry.StringObject] = true;
              }
              else if (jsonDenormalizedEntry.IsInteger)
              {
                result[jsonDenormalizedEntry.IntegerObject.ToString(CultureInfo.InvariantCulture)] = true;
              }
              else if (jsonDenormalizedEntry.IsFloat)
              {
                result[jsonDenormalizedEntry.FloatObject.ToString(CultureInfo.InvariantCulture)] = true;
              }
            }
          }
        }
        catch (Exception)
        {
        }
      }
      else
      {
        string[] totals = (denormalizedNames ?? string.Empty).Split(DenormalizedDelimeter);

        foreach (string total in totals)
        {
          string trimmed = total.Trim();

          if (!string.IsNullOrEmpty(trimmed))
          {
            result[trimmed] = true;

            if (result.Count >= MaxKeys)
            {
              break;
            }
          }
        }
      }
      return result;
    }

    public static Dictionary<long, bool> ParseDenormalizedIds(string denormalizedIds, bool isJsonArray = false)
    {
      Dictionary<long, bool> result = new Dictionary<long, bool>();
      long                   value;

      if (isJsonArray)
      {
        JsonObject jsonDenormalizedFilter = new JsonObject();

        try
        {
          jsonDenormalizedFilter.Parse(denormalizedIds);

          if (jsonDenormalizedFilter.IsArray)
          {
            foreach (JsonObject jsonDenormalizedEntry in jsonDenormalizedFilter.ArrayObject)
            {
              if (jsonDenormalizedEntry.IsString && long.TryParse(jsonDenormalizedEntry.StringObject, out value))
              {
                result[value] = true;
              }
              else if (jsonDenormalizedEntry.IsInteger)
              {
                result[jsonDenormalizedEntry.IntegerObject] = true;
              }
            }
          }
        }
        catch (Exception)
        {
        }
      }
      else
      {
        string[] totals = (denormalizedIds ?? string.Empty).Split(DenormalizedDelimeter);

        foreach (string total in totals)
        {
          string trimmed = total.Trim();

          if (!string.IsNullOrEmpty(trimmed) && long.TryParse(trimmed, out value))
          {
            result[value] = true;

            if (result.Count >= MaxKeys)
            {
              break;
            }
          }
        }
      }

      return result;
    }

    #region Version-Agnostic Methods

    public object Clone()
    {
      return (new ReportFeederLightCustomReportRequestFilter(this));
    }

    public override void Write(IDictionary<string, JsonObject> writer)
    {
      JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);

      builder.AddEntry(JsonKeyAssociatedId,       _associatedId)
             .AddEntry(JsonKeyAssociatedKey,      _associatedKey)
             .AddEntry(JsonKeyChangeDate,         _changeDate)
             .AddEntryAsList(JsonKeyDictionaryIdKeys, _dictionaryIdKeys)
             .AddEntry(JsonKeyDictionaryNameKeys, (ICollection)_dictionaryNameKeys)
             .AddEntry(JsonKeyDimensionFlags,     (int)_dimensionFlags)
             .AddEntry(JsonKeyFilterType,         (uint)_filterType)
             .AddEntry(JsonKeyId,                 _id)
             .AddEntry(JsonKeyIsExclude,          _isExclude)
             .AddEntry(JsonKeyRegexFlags,         (int)_regexFlags)
             ;

    }

    public override void Read(IDictionary<string,JsonObject> reader)
    {
      JsonDeserializer deserializer = new JsonDeserializer(reader);

      _associatedId    = deserializer.GetIntNullable    (JsonKeyAssociatedId);
      _associatedKey   = deserializer.GetString         (JsonKeyAssociatedKey);
      _changeDate      = deserializer.GetDateTime       (JsonKeyChangeDate);

      deserializer.GetDictionaryFromList(JsonKeyDictionaryIdKeys,   out _dictionaryIdKeys);
      deserializer.GetDictionary(        JsonKeyDictionaryNameKeys, out _dictionaryNameKeys);

      _dimensionFlags  = (AvailableDataViewDimensionFlags)deserializer.GetInt            (JsonKeyDimensionFlags);
      _filterType      = (AvailableLightCustomReportNonDateKey)deserializer.GetUShort    (JsonKeyFilterType);
      _id              = deserializer.GetLong           (JsonKeyId);
      _isExclude       = deserializer.GetBool           (JsonKeyIsExclude);
      _regexFlags      = (RegularExpressionUtility.RegexFlags)deserializer.GetByte        (JsonKeyRegexFlags);
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);

      byte versionNumber = Version;

      #region Version 4+ Serialization

      if (4 <= versionNumber)
      {
        JsonObject.WriteBson(this, writer, true, 4);
      }

      #endregion
      #region Version 1-3 Serialization

      else
      {
        writer.Write(_id);

        if (5 < versionNumber)
        {
          writer.Write((ushort)_filterType);
        }
        else
        {
          writer.Write((byte)_filterType);
        }

        writer.Write(_isExclude);

        if (1 < versionNumber)
        {
          int capacity = CountIdKeys;

          if (2 < versionNumber)
          {
            writer.Write(capacity);
          }
          else
          {
            writer.Write((byte)Math.Min(byte.MaxValue, capacity));
          }

          if (0 < capacity)
          {
            foreach (KeyValuePair<long,bool> entry in _dictionaryIdKeys)
            {
              long keyId = entry.Key;

              if (int.MinValue <= keyId && keyId <= int.MaxValue)
              {
                writer.Write((int)keyId);
              }
            }
          }

          capacity = CountNameKeys;

          if (2 < versionNumber)
          {
            writer.Write(capacity);
          }
          else
          {
            writer.Write((byte)Math.Min(byte.MaxValue, capacity));
          }

          if (0 < capacity)
          {
            foreach (KeyValuePair<string,bool> entry in _dictionaryNameKeys)
            {
              writer.WriteVarString1(entry.Key);
            }
          }
        }
        else
        {
          switch (_filterType)
          {
            case AvailableLightCustomReportNonDateKey.MonitorTopUrlHashId:
            case AvailableLightCustomReportNonDateKey.TransactionUserAgentHashId:
            case AvailableLightCustomReportNonDateKey.EventDefinitionId:
            case AvailableLightCustomReportNonDateKey.HttpDownloadUrlHashId:
            {
              int capacity = CountNameKeys;

              writer.Write((byte)Math.Min(byte.MaxValue, capacity));

              if (0 < capacity)
              {
                foreach (KeyValuePair<string,bool> entry in _dictionaryNameKeys)
                {
                  writer.WriteVarString1(entry.Key);
                }
              }
            }
            break;

            default:
            {
              int capacity = CountIdKeys;

              writer.Write((byte)Math.Min(byte.MaxValue, capacity));

              if (0 < capacity)
              {
                foreach (KeyValuePair<long,bool> entry in _dictionaryIdKeys)
                {
                  long keyId = entry.Key;

                  if (int.MinValue <= keyId && keyId <= int.MaxValue)
                  {
                    writer.Write((int)keyId);
                  }
                }
              }
            }
            break;
          }
        }

        writer.WriteDateTime(_changeDate);
        writer.WriteEndOfRecord();
      }

      #endregion
    }

    public override void Read(BinaryReader reader)
    {
      Clear();
      base.Read(reader);

      byte versionNumber = Version;

      #region Version 4+ Deserialization

      if (4 <= versionNumber)
      {
        JsonObject.ReadBson(this, reader, true);
      }

      #endregion
      #region Version 1-3 Deserialization

      else
      {
        _id         = reader.ReadInt64();

        if (5 < versionNumber)
        {
          _filterType = (AvailableLightCustomReportNonDateKey)reader.ReadUInt16();
        }
        else
        {
          _filterType = (AvailableLightCustomReportNonDateKey)reader.ReadByte();
        }

        _isExclude  = reader.ReadBoolean();

        if (1 < versionNumber)
        {
          int capacity;

          if (2 < versionNumber)
          {
            capacity = reader.ReadInt32();
          }
          else
          {
            capacity = reader.ReadByte();
          }

          if (0 < capacity)
          {
            if (_dictionaryIdKeys == null)
            {
              _dictionaryIdKeys = new Dictionary<long,bool>(1 + capacity);
            }

            for (int i = 0; i < capacity; i++)
            {
              _dictionaryIdKeys[reader.ReadInt32()] = true;
            }
          }

          if (2 < versionNumber)
          {
            capacity = reader.ReadInt32();
          }
          else
          {
            capacity = reader.ReadByte();
          }

          if (0 < capacity)
          {
            if (_dictionaryNameKeys == null)
            {
              _dictionaryNameKeys = new Dictionary<string,bool>(1 + capacity);
            }

            string value = null;


            for (int i = 0; i < capacity; i++)
            {
              reader.ReadVarString1(ref value);
              _dictionaryNameKeys[value] = true;
            }
          }
        }
        else
        {
          switch (_filterType)
          {
            case AvailableLightCustomReportNonDateKey.MonitorTopUrlHashId:
            case AvailableLightCustomReportNonDateKey.TransactionUserAgentHashId:
            case AvailableLightCustomReportNonDateKey.EventDefinitionId:
            case AvailableLightCustomReportNonDateKey.HttpDownloadUrlHashId:
            {
              int capacity = reader.ReadByte();

              if (0 < capacity)
              {
                if (_dictionaryNameKeys == null)
                {
                  _dictionaryNameKeys = new Dictionary<string,bool>(1 + capacity);
                }

                string value = null;


                for (int i = 0; i < capacity; i++)
                {
                  reader.ReadVarString1(ref value);
                  _dictionaryNameKeys[value] = true;
                }
              }
            }
            break;

            default:
            {
              int capacity = reader.ReadByte();

              if (0 < capacity)
              {
                if (_dictionaryIdKeys == null)
                {
                  _dictionaryIdKeys = new Dictionary<long,bool>(1 + capacity);
                }

                for (int i = 0; i < capacity; i++)
                {
                  _dictionaryIdKeys[(long)reader.ReadInt32()] = true;
                }
              }
            }
            break;
          }
        }

        reader.ReadDateTime(ref _changeDate);
        reader.ReadEndOfRecord();
      }

      #endregion
    }

    public string GetMonitorHeaderPivoted(MonitorFormat format)
    {
      HtmlWriter writer = new HtmlWriter();

      writer.Table().Tr()
            .Th("Version")
            .Th(JsonKeyId)
            .Th("Filter-Type") 
            .Th("Dimension-Flags")
            .Th("Associated-ID")
            .Th("Associated-Key")
            .Th("Is-Exclude?")
            .Th("Filter-IDs/Names")
            .Th("Regex-Flags")
            .Th("Change-Date (UTC)")
            .TrEnd();

      return (writer.ToString());
    }

    public override string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter writer = new HtmlWriter();

      writer.TableKeyValueRecord("Version",                             Version);
      writer.TableKeyValueRecord(JsonKeyId,                             _id);
      writer.TableKeyValueRecord("Filter-Type",                         _filterType);
      writer.TableKeyValueRecord("Dimension-Flags",                     EnumerationUtility.GetBitFlagsString<AvailableDataViewDimensionFlags>((int)_dimensionFlags, false, true));
      writer.TableKeyValueRecord("Associated-ID",                       _associatedId);
      writer.TableKeyValueRecord("Associated-Key",                      _associatedKey);
      writer.TableKeyValueRecord("Regex-Flags",                         EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>((int)_regexFlags, false, true));
      writer.TableKeyValueRecord("Is-Exclude?",                         _isExclude);

      writer.Tr();

      int filterCounter;

      if (0 < CountIdKeys)
      {
        filterCounter = 0;
        writer.Td("Filter-IDs").Td();

        foreach (KeyValuePair<long,bool> keys in _dictionaryIdKeys)
        {
          if (0 < filterCounter++)
          {
            writer.Br();
          }

          writer.Append(keys.Key);
        }
        writer.TdEnd();
      }

      if (0 < CountNameKeys)
      {
        filterCounter = 0;
        writer.Td("Filter-Names").Td();

        foreach (KeyValuePair<string,bool> keys in _dictionaryNameKeys)
        {
          if (0 < filterCounter++)
          {
            writer.Br();
          }

          writer.Append(keys.Key);
        }
        writer.TdEnd();
      }
      writer.TrEnd();

      writer.TableKeyValueRecord("Change-Date (UTC)",     _changeDate.GetString(DateTimeUtility.Format.CompactZ));

      return (writer.ToString());
    }

    public string GetMonitorContentPivoted(MonitorFormat format)
    {
      HtmlWriter writer = new HtmlWriter();

      writer.Tr()
            .Td(Version)
            .Td(_id)
            .Td(_filterType)
            .Td(EnumerationUtility.GetBitFlagsString<AvailableDataViewDimensionFlags>((int)_dimensionFlags, false, true))
            .Td(_associatedId,     "right")
            .Td(_associatedKey)
            .Td(_isExclude)
            .Td();

      int filterCounter;

      if (0 < CountIdKeys)
      {
        filterCounter = 0;

        foreach (KeyValuePair<long,bool> keys in _dictionaryIdKeys)
        {
          if (0 < filterCounter++)
          {
            writer.Br();
          }

          writer.Append(keys.Key);
        }
      }

      if (0 < CountNameKeys)
      {
        filterCounter = 0;

        foreach (KeyValuePair<string,bool> keys in _dictionaryNameKeys)
        {
          if (0 < filterCounter++)
          {
            writer.Br();
          }

          writer.Append(keys.Key);
        }
      }

      writer.TdEnd();
      writer.Td(EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>((int)_regexFlags, false, true));
      writer.Td(HtmlUtility.Nobr(_changeDate.GetString(DateTimeUtility.Format.CompactZ)));
      writer.TrEnd();

      return (writer.ToString());
    }

    public bool Equals(ReportFeederLightCustomReportRequestFilter other)
    {
      bool result = (base.Equals(other)
                  && _id                                        .Equals(other._id)
                  && _filterType                                .Equals(other._filterType)
                  && _isExclude                                 .Equals(other._isExclude)
                  && CountIdKeys                                .Equals(other.CountIdKeys)
                  && CountNameKeys                              .Equals(other.CountNameKeys)
                  && _associatedId                              .Equals(other._associatedId)
                  && string.Equals(_associatedKey,                      other._associatedKey)
                  && _dimensionFlags                            .Equals(other._dimensionFlags)
                  && _regexFlags                                .Equals(other._regexFlags)
                  && _changeDate                                .Equals(other._changeDate));

      int capacity = CountIdKeys;

      if (result && 0 < capacity)
      {
        foreach (KeyValuePair<long, bool> pair in _dictionaryIdKeys)
        {
          result = other._dictionaryIdKeys.ContainsKey(pair.Key);

          if (!result)
          {
            break;
          }
        }
      }

      capacity = CountNameKeys;

      if (result && 0 < capacity)
      {
        foreach (KeyValuePair<string,bool> pair in _dictionaryNameKeys)
        {
          result = other._dictionaryNameKeys.ContainsKey(pair.Key);

          if (!result)
          {
            break;
          }
        }
      }

      return (result);
    }

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Clear();

      Version =  RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _id     =  RandomizeUtility.RandomLong(parameters, RandomizeId);

      byte versionNumber = Version;

      if (5 < versionNumber)
      {
        _filterType = (AvailableLightCustomReportNonDateKey)RandomizeUtility.RandomUShort(parameters, RandomizeFilterType);
      }
      else
      {
        _filterType = (AvailableLightCustomReportNonDateKey)RandomizeUtility.RandomByte(parameters, RandomizeFilterType);
      }

      _isExclude               =                           RandomizeUtility.RandomBoolean(parameters, RandomizeIsExclude);
      _changeDate              =                           RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);

      byte    keyCount         =(byte)Math.Max((byte)1,          RandomizeUtility.RandomByte(parameters, RandomizeKeyCount));
      bool    hasKeyNames      =                           RandomizeUtility.RandomBoolean(parameters, RandomizeHasKeyNames);

      if (1 < versionNumber)
      {
        switch (_filterType)
        {
          case AvailableLightCustomReportNonDateKey.TransactionStepPageEventNameId:
          {
            if (hasKeyNames)
            {
              if (_dictionaryNameKeys == null)
              {
                _dictionaryNameKeys = new Dictionary<string, bool>(1 + keyCount);
              }

              for (byte entry = 0; entry < keyCount; entry++)
              {
                _dictionaryNameKeys[string.Format(CultureInfo.InvariantCulture,
                                                  "{0}-{1}",
                                                  RandomizeUtility.RandomInt(parameters, RandomizeKeyId),
                                                  RandomizeUtility.RandomInt(parameters, RandomizeKeyId))] = true;
              }
            }
            else
            {
              if (_dictionaryIdKeys == null)
              {
                _dictionaryIdKeys = new Dictionary<long, bool>(1 + keyCount);
              }

              for (byte entry = 0; entry < keyCount; entry++)
              {
                _dictionaryIdKeys[RandomizeUtility.RandomLong(parameters, RandomizeKeyId)] = true;
              }
            }
          }
          break;

          case AvailableLightCustomReportNonDateKey.TransactionMetricAvailableTimingKeys:
          case AvailableLightCustomReportNonDateKey.TransactionMetricAvailableErrorKeys:
          case AvailableLightCustomReportNonDateKey.TransactionMetricAvailableProtocolKeys:
          case AvailableLightCustomReportNonDateKey.EventTypeId:
          case AvailableLightCustomReportNonDateKey.EventDefinitionId:
          case AvailableLightCustomReportNonDateKey.ErrorClassId:
          case AvailableLightCustomReportNonDateKey.ErrorMessageHashId:
          case AvailableLightCustomReportNonDateKey.EventDescriptionHashId:
          case AvailableLightCustomReportNonDateKey.SourceIpHistoryHashId:
          case AvailableLightCustomReportNonDateKey.SourceIpCityId:
          case AvailableLightCustomReportNonDateKey.SourceIpPostalCodeId:
          case AvailableLightCustomReportNonDateKey.SourceIpLatitudeId:
          {
            if (hasKeyNames)
            {
              if (_dictionaryNameKeys == null)
              {
                _dictionaryNameKeys = new Dictionary<string, bool>(1 + keyCount);
              }

              for (byte entry = 0; entry < keyCount; entry++)
              {
                _dictionaryNameKeys[(RandomizeUtility.RandomInt(parameters, RandomizeKeyId)).ToString(CultureInfo.InvariantCulture)] = true;
              }
            }
            else
            {
              if (_dictionaryIdKeys == null)
              {
                _dictionaryIdKeys = new Dictionary<long, bool>(1 + keyCount);
              }

              for (byte entry = 0; entry < keyCount; entry++)
              {
                _dictionaryIdKeys[RandomizeUtility.RandomLong(parameters, RandomizeKeyId)] = true;
              }
            }
          }
          break;

          case AvailableLightCustomReportNonDateKey.MonitorTopUrlHashId:
          case AvailableLightCustomReportNonDateKey.TransactionUserAgentHashId:
          case AvailableLightCustomReportNonDateKey.HttpDownloadUrlHashId:
          {
            if (_dictionaryNameKeys == null)
            {
              _dictionaryNameKeys = new Dictionary<string, bool>(1 + keyCount);
            }

            for (byte entry = 0; entry < keyCount; entry++)
            {
              _dictionaryNameKeys[(RandomizeUtility.RandomInt(parameters, RandomizeKeyId)).ToString(CultureInfo.InvariantCulture)] = true;
            }
          }
          break;

          default:
          {
            if (_dictionaryIdKeys == null)
            {
              _dictionaryIdKeys = new Dictionary<long, bool>(1 + keyCount);
            }

            for (byte entry = 0; entry < keyCount; entry++)
            {
              _dictionaryIdKeys[RandomizeUtility.RandomInt(parameters, RandomizeKeyId)] = true;
            }
          }
          break;
        }

        if (4 < versionNumber)
        {
          if (_filterType == AvailableLightCustomReportNonDateKey.AttemptUrlHashId)
          {
            _associatedId = RandomizeUtility.RandomInt(parameters, RandomizeAssociatedId);

            if (_associatedId.Value == 0)
            {
              _associatedId = null;
            }

            AssociatedKey = RandomizeUtility.RandomString(parameters, RandomizeAssociatedKey);
          }

          if (_dictionaryNameKeys != null)
          {
            _dimensionFlags = (AvailableDataViewDimensionFlags)RandomizeUtility.RandomInt(parameters, RandomizeDimensionFlags);
            _regexFlags     = (RegularExpressionUtility.RegexFlags)RandomizeUtility.RandomByte(parameters, RandomizeRegexFlags);
          }
        }
      }

      #region Version 1

      else
      {
        switch (_filterType)
        {
          case AvailableLightCustomReportNonDateKey.MonitorTopUrlHashId:
          case AvailableLightCustomReportNonDateKey.TransactionUserAgentHashId:
          case AvailableLightCustomReportNonDateKey.EventDefinitionId:
          case AvailableLightCustomReportNonDateKey.HttpDownloadUrlHashId:
          {
            if (_dictionaryNameKeys == null)
            {
              _dictionaryNameKeys = new Dictionary<string,bool>(1 + keyCount);
            }

            for (byte entry = 0; entry < keyCount; entry++)
            {
              _dictionaryNameKeys[RandomizeUtility.RandomInt(parameters, RandomizeKeyId).ToString(CultureInfo.InvariantCulture)] = true;
            }
          }
          break;

          default:
          {
            if (_dictionaryIdKeys == null)
            {
              _dictionaryIdKeys = new Dictionary<long, bool>(1 + keyCount);
            }

            for (byte entry = 0; entry < keyCount; entry++)
            {
              _dictionaryIdKeys[RandomizeUtility.RandomLong(parameters, RandomizeKeyId)] = true;
            }
          }
          break;
        }
      }

      #endregion
    }

    #endregion
    #region Specific Version Methods

    public string GetJsonArrayFilterString()
    {
      string                   result     = null;
      long[]                   ids        = KeyIds;
      string[]                 names      = KeyNames;
      List<JsonObject>         listFilter;
      int                      count      = ids == null ? (names == null ? 0 : names.Length) : ids.Length;

      if (0 < count)
      {
        listFilter = new List<JsonObject>(count);

        if (ids != null)
        {
          for (int entry = 0; entry < count; entry++)
          {
            listFilter.Add(new JsonObject(ids[entry]));
          }
        }
        else
        {
          for (int entry = 0; entry < count; entry++)
          {
            listFilter.Add(new JsonObject(names[entry]));
          }
        }

        if (0 < listFilter.Count)
        {
          JsonObject exportFilter = new JsonObject(listFilter);

          result = exportFilter.ToString();
        }
      }
      return (result);
    }

    #endregion
    #endregion

    #region Reset Methods

    public void Clear()
    {
      if (_dictionaryIdKeys != null)
      {
        _dictionaryIdKeys.Clear();
      }

      if (_dictionaryNameKeys != null)
      {
        _dictionaryNameKeys.Clear();
      }

      _associatedId      = null;
      _associatedKey     = null;
      _dimensionFlags    = 0;
      _regexFlags        = 0;
    }

    #endregion
  }
}
