/*
 * Carries one node's configuration as a flat set of auto-properties: location and network details,
 * several server URL strings, timing values, flag values, and collections of application versions,
 * per-type version data and monitor sets. Each public property is the single store for its value,
 * and one read-only and one mutable interface reach it through explicit implementations that
 * forward to it. Writes through the class or the mutable interface are therefore seen by every
 * reader. Nothing is initialized or validated here, so a new instance holds nulls, zeros and
 * DateTime.MinValue until a caller fills it.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
  #region Interface instances
  internal class SyntheticNodeConfigurationData
  : ISyntheticNodeConfigurationData
  , ISyntheticNodeConfigurationDataMutable
  {
    /// <summary>
    /// Nullable so that an absent value stays distinguishable from zero; it starts as null, and
    /// readers must check HasValue before using Value.
    /// </summary>
    public System.Nullable<System.Int32> AsnValue
    {
      get;
      set;
    }
    /// <summary>
    /// This explicit implementation and the mutable one below both forward to the auto-property, so
    /// there is one stored value whichever route a caller uses; the same pattern repeats for every
    /// property in this class.
    /// </summary>
    System.Nullable<Int32> ISyntheticNodeConfigurationData.AsnValue
    {
      get
      {
        return AsnValue;
      }
    }
    System.Nullable<Int32> ISyntheticNodeConfigurationDataMutable.AsnValue
    {
      get
      {
        return AsnValue;
      }

      set
      {
        AsnValue = value;
      }
    }
    /// <summary>
    /// Stored as given, with no format or null check, and null until set; the same holds for every
    /// string property in this class.
    /// </summary>
    public System.String BgpServerUrl
    {
      get;
      set;
    }
    String ISyntheticNodeConfigurationData.BgpServerUrl
    {
      get
      {
        return BgpServerUrl;
      }
    }
    String ISyntheticNodeConfigurationDataMutable.BgpServerUrl
    {
      get
      {
        return BgpServerUrl;
      }

      set
      {
        BgpServerUrl = value;
      }
    }
    public System.String CaptureServerUrl
    {
      get;
      set;
    }
    String ISyntheticNodeConfigurationData.CaptureServerUrl
    {
      get
      {
        return CaptureServerUrl;
      }
    }
    String ISyntheticNodeConfigurationDataMutable.CaptureServerUrl
    {
      get
      {
        return CaptureServerUrl;
      }

      set
      {
        CaptureServerUrl = value;
      }
    }
    public System.String CityName
    {
      get;
      set;
    }
    String ISyntheticNodeConfigurationData.CityName
    {
      get
      {
        return CityName;
      }
    }
    String ISyntheticNodeConfigurationDataMutable.CityName
    {
      get
      {
        return CityName;
      }

      set
      {
        CityName = value;
      }
    }
    /// <summary>
    /// A byte holds 0 to 255 and nothing here checks the value; a caller narrowing a wider integer
    /// in an unchecked context gets it wrapped, so 256 arrives as 0.
    /// </summary>
    public System.Byte ContinentId
    {
      get;
      set;
    }
    Byte ISyntheticNodeConfigurationData.ContinentId
    {
      get
      {
        return ContinentId;
      }
    }
    Byte ISyntheticNodeConfigurationDataMutable.ContinentId
    {
      get
      {
        return ContinentId;
      }

      set
      {
        ContinentId = value;
      }
    }
    /// <summary>
    /// Defaults to 0 when never assigned, so a reader cannot tell an unset count from a real zero.
    /// </summary>
    public System.Byte CoresPerMachine
    {
      get;
      set;
    }
    Byte ISyntheticNodeConfigurationData.CoresPerMachine
    {
      get
      {
        return CoresPerMachine;
      }
    }
    Byte ISyntheticNodeConfigurationDataMutable.CoresPerMachine
    {
      get
      {
        return CoresPerMachine;
      }

      set
      {
        CoresPerMachine = value;
      }
    }
    public System.String CountryName
    {
      get;
      set;
    }
    String ISyntheticNodeConfigurationData.CountryName
    {
      get
      {
        return CountryName;
      }
    }
    String ISyntheticNodeConfigurationDataMutable.CountryName
    {
      get
      {
        return CountryName;
      }

      set
      {
        CountryName = value;
      }
    }
    /// <summary>
    /// DateTime carries its own Kind, and this setter neither checks nor converts it, so a value
    /// set as local time is stored as local time; an unset value is DateTime.MinValue.
    /// </summary>
    public System.DateTime CreateDateUtc
    {
      get;
      set;
    }
    DateTime ISyntheticNodeConfigurationData.CreateDateUtc
    {
      get
      {
        return CreateDateUtc;
      }
    }
    DateTime ISyntheticNodeConfigurationDataMutable.CreateDateUtc
    {
      get
      {
        return CreateDateUtc;
      }

      set
      {
        CreateDateUtc = value;
      }
    }
    public System.String DataCenterCaptureServerUrl
    {
      get;
      set;
    }
    String ISyntheticNodeConfigurationData.DataCenterCaptureServerUrl
    {
      get
      {
        return DataCenterCaptureServerUrl;
      }
    }
    String ISyntheticNodeConfigurationDataMutable.DataCenterCaptureServerUrl
    {
      get
      {
        return DataCenterCaptureServerUrl;
      }

      set
      {
        DataCenterCaptureServerUrl = value;
      }
    }
    /// <summary>
    /// Maps each application type to its per-type version data; it is null until set, and keys
    /// follow the usual IDictionary rule that a duplicate Add throws while an indexer assignment
    /// replaces the entry.
    /// </summary>
    public System.Collections.Generic.IDictionary<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApplicationType, MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeConfigurationApplicationTypeVersionsData> DictionaryApplicationTypeVersionsConfig
    {
      get;
      set;
    }
    /// <summary>
    /// A reference cast, not a copy: the read-only view is the same dictionary, so later changes
    /// through the mutable side show here, and the stored object must implement IReadOnlyDictionary
    /// with these exact type arguments or the getter throws InvalidCastException; null passes
    /// through as null.
    /// </summary>
    IReadOnlyDictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData> ISyntheticNodeConfigurationData.DictionaryApplicationTypeVersionsConfig => ( IReadOnlyDictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData> )this.DictionaryApplicationTypeVersionsConfig;
    IDictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData> ISyntheticNodeConfigurationDataMutable.DictionaryApplicationTypeVersionsConfig
    {
      get
      {
        return DictionaryApplicationTypeVersionsConfig;
      }

      set
      {
        DictionaryApplicationTypeVersionsConfig = value;
      }
    }
    /// <summary>
    /// A plain byte kept apart from LogServerUrl: nothing in this class links the two, it starts at
    /// 0, and it can hold only 0 to 255.
    /// </summary>
    public System.Byte IndexLogServerUrlOverride
    {
      get;
      set;
    }
    Byte ISyntheticNodeConfigurationData.IndexLogServerUrlOverride
    {
      get
      {
        return IndexLogServerUrlOverride;
      }
    }
    Byte ISyntheticNodeConfigurationDataMutable.IndexLogServerUrlOverride
    {
      get
      {
        return IndexLogServerUrlOverride;
      }

      set
      {
        IndexLogServerUrlOverride = value;
      }
    }
    /// <summary>
    /// Same rules as the log override above: a byte from 0 to 255, default 0, with no link to
    /// ScheduleServerUrl inside this class.
    /// </summary>
    public System.Byte IndexScheduleServerUrlOverride
    {
      get;
      set;
    }
    Byte ISyntheticNodeConfigurationData.IndexScheduleServerUrlOverride
    {
      get
      {
        return IndexScheduleServerUrlOverride;
      }
    }
    Byte ISyntheticNodeConfigurationDataMutable.IndexScheduleServerUrlOverride
    {
      get
      {
        return IndexScheduleServerUrlOverride;
      }

      set
      {
        IndexScheduleServerUrlOverride = value;
      }
    }
    public System.String IspName
    {
      get;
      set;
    }
    String ISyntheticNodeConfigurationData.IspName
    {
      get
      {
        return IspName;
      }
    }
    String ISyntheticNodeConfigurationDataMutable.IspName
    {
      get
      {
        return IspName;
      }

      set
      {
        IspName = value;
      }
    }
    /// <summary>
    /// Single gives about seven significant digits, so 12.3456789 is stored as roughly 12.345679;
    /// null means no coordinate was supplied.
    /// </summary>
    public System.Nullable<Single> Latitude
    {
      get;
      set;
    }
    System.Nullable<Single> ISyntheticNodeConfigurationData.Latitude
    {
      get
      {
        return Latitude;
      }
    }
    System.Nullable<Single> ISyntheticNodeConfigurationDataMutable.Latitude
    {
      get
      {
        return Latitude;
      }

      set
      {
        Latitude = value;
      }
    }
    /// <summary>
    /// Null until assigned, and the read-only view below shares this same list instance rather than
    /// a snapshot.
    /// </summary>
    public System.Collections.Generic.IList<MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederAssociatedApplicationVersion> ListApplicationVersions
    {
      get;
      set;
    }
    /// <summary>
    /// Cast rather than wrapped, so the list must also implement IReadOnlyList of this element type
    /// (List does) or reading through the read-only interface throws InvalidCastException; a caller
    /// holding only the read-only view still sees the instance the mutable side edits.
    /// </summary>
    IReadOnlyList<IFeederAssociatedApplicationVersion> ISyntheticNodeConfigurationData.ListApplicationVersions => ( IReadOnlyList<IFeederAssociatedApplicationVersion> )this.ListApplicationVersions;
    IList<IFeederAssociatedApplicationVersion> ISyntheticNodeConfigurationDataMutable.ListApplicationVersions
    {
      get
      {
        return ListApplicationVersions;
      }

      set
      {
        ListApplicationVersions = value;
      }
    }
    public System.String LogServerUrl
    {
      get;
      set;
    }
    String ISyntheticNodeConfigurationData.LogServerUrl
    {
      get
      {
        return LogServerUrl;
      }
    }
    String ISyntheticNodeConfigurationDataMutable.LogServerUrl
    {
      get
      {
        return LogServerUrl;
      }

      set
      {
        LogServerUrl = value;
      }
    }
    public System.Nullable<Single> Longitude
    {
      get;
      set;
    }
    System.Nullable<Single> ISyntheticNodeConfigurationData.Longitude
    {
      get
      {
        return Longitude;
      }
    }
    System.Nullable<Single> ISyntheticNodeConfigurationDataMutable.Longitude
    {
      get
      {
        return Longitude;
      }

      set
      {
        Longitude = value;
      }
    }
    public System.String MachineName
    {
      get;
      set;
    }
    String ISyntheticNodeConfigurationData.MachineName
    {
      get
      {
        return MachineName;
      }
    }
    String ISyntheticNodeConfigurationDataMutable.MachineName
    {
      get
      {
        return MachineName;
      }

      set
      {
        MachineName = value;
      }
    }
    /// <summary>
    /// Null until assigned, like the other collections here; an empty list and a null list are
    /// different states to readers.
    /// </summary>
    public System.Collections.Generic.IList<MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederSyntheticMonitorSet> MonitorSets
    {
      get;
      set;
    }
    /// <summary>
    /// Same cast rule as the application version list: no copy is made, and a stored IList that
    /// lacks IReadOnlyList makes this getter throw.
    /// </summary>
    IReadOnlyList<IFeederSyntheticMonitorSet> ISyntheticNodeConfigurationData.MonitorSets => ( IReadOnlyList<IFeederSyntheticMonitorSet> )this.MonitorSets;
    IList<IFeederSyntheticMonitorSet> ISyntheticNodeConfigurationDataMutable.MonitorSets
    {
      get
      {
        return MonitorSets;
      }

      set
      {
        MonitorSets = value;
      }
    }
    /// <summary>
    /// A 64-bit integer with no enum behind it, so each of its 64 bits can be tested by masking;
    /// for example a value of 5 has bits 0 and 2 set, and (value &amp; 4) != 0 is true.
    /// </summary>
    public System.Int64 MonitorTypeBitFlags
    {
      get;
      set;
    }
    Int64 ISyntheticNodeConfigurationData.MonitorTypeBitFlags
    {
      get
      {
        return MonitorTypeBitFlags;
      }
    }
    Int64 ISyntheticNodeConfigurationDataMutable.MonitorTypeBitFlags
    {
      get
      {
        return MonitorTypeBitFlags;
      }

      set
      {
        MonitorTypeBitFlags = value;
      }
    }
    public System.String ScheduleServerUrl
    {
      get;
      set;
    }
    String ISyntheticNodeConfigurationData.ScheduleServerUrl
    {
      get
      {
        return ScheduleServerUrl;
      }
    }
    String ISyntheticNodeConfigurationDataMutable.ScheduleServerUrl
    {
      get
      {
        return ScheduleServerUrl;
      }

      set
      {
        ScheduleServerUrl = value;
      }
    }
    /// <summary>
    /// Like CreateDateUtc, stored with whatever Kind the caller gave and MinValue when unset;
    /// nothing here keeps it consistent with SpanNodeToServerOffset.
    /// </summary>
    public System.DateTime ServerTimestampUtc
    {
      get;
      set;
    }
    DateTime ISyntheticNodeConfigurationData.ServerTimestampUtc
    {
      get
      {
        return ServerTimestampUtc;
      }
    }
    DateTime ISyntheticNodeConfigurationDataMutable.ServerTimestampUtc
    {
      get
      {
        return ServerTimestampUtc;
      }

      set
      {
        ServerTimestampUtc = value;
      }
    }
    /// <summary>
    /// A TimeSpan may be negative, and it defaults to TimeSpan.Zero, so an unset offset reads the
    /// same as a measured offset of zero.
    /// </summary>
    public System.TimeSpan SpanNodeToServerOffset
    {
      get;
      set;
    }
    TimeSpan ISyntheticNodeConfigurationData.SpanNodeToServerOffset
    {
      get
      {
        return SpanNodeToServerOffset;
      }
    }
    TimeSpan ISyntheticNodeConfigurationDataMutable.SpanNodeToServerOffset
    {
      get
      {
        return SpanNodeToServerOffset;
      }

      set
      {
        SpanNodeToServerOffset = value;
      }
    }
    /// <summary>
    /// Assigning an enum does not check the value against its named members, so combined or unnamed
    /// numeric values are stored as given; the default is the enum's zero value.
    /// </summary>
    public MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableSyntheticLocationFlags SyntheticLocationBitFlags
    {
      get;
      set;
    }
    AvailableSyntheticLocationFlags ISyntheticNodeConfigurationData.SyntheticLocationBitFlags
    {
      get
      {
        return SyntheticLocationBitFlags;
      }
    }
    AvailableSyntheticLocationFlags ISyntheticNodeConfigurationDataMutable.SyntheticLocationBitFlags
    {
      get
      {
        return SyntheticLocationBitFlags;
      }

      set
      {
        SyntheticLocationBitFlags = value;
      }
    }
    /// <summary>
    /// Int16 limits the id to -32768 through 32767, and an unset id reads as 0.
    /// </summary>
    public System.Int16 SyntheticLocationId
    {
      get;
      set;
    }
    Int16 ISyntheticNodeConfigurationData.SyntheticLocationId
    {
      get
      {
        return SyntheticLocationId;
      }
    }
    Int16 ISyntheticNodeConfigurationDataMutable.SyntheticLocationId
    {
      get
      {
        return SyntheticLocationId;
      }

      set
      {
        SyntheticLocationId = value;
      }
    }
    public System.String SyntheticLocationName
    {
      get;
      set;
    }
    String ISyntheticNodeConfigurationData.SyntheticLocationName
    {
      get
      {
        return SyntheticLocationName;
      }
    }
    String ISyntheticNodeConfigurationDataMutable.SyntheticLocationName
    {
      get
      {
        return SyntheticLocationName;
      }

      set
      {
        SyntheticLocationName = value;
      }
    }
    /// <summary>
    /// Holds the enum's zero value until set, and like the flags property it accepts numbers
    /// outside the named members.
    /// </summary>
    public MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableSyntheticNetworkType SyntheticNetworkType
    {
      get;
      set;
    }
    AvailableSyntheticNetworkType ISyntheticNodeConfigurationData.SyntheticNetworkType
    {
      get
      {
        return SyntheticNetworkType;
      }
    }
    AvailableSyntheticNetworkType ISyntheticNodeConfigurationDataMutable.SyntheticNetworkType
    {
      get
      {
        return SyntheticNetworkType;
      }

      set
      {
        SyntheticNetworkType = value;
      }
    }
    /// <summary>
    /// A one-byte number from 0 to 255, defaulting to 0; nothing in this class reads or compares
    /// it.
    /// </summary>
    public System.Byte Version
    {
      get;
      set;
    }
    Byte ISyntheticNodeConfigurationData.Version
    {
      get
      {
        return Version;
      }
    }
    Byte ISyntheticNodeConfigurationDataMutable.Version
    {
      get
      {
        return Version;
      }

      set
      {
        Version = value;
      }
    }

  }
  #endregion //interface instances
}
