/*
 * Groups a list of content zone entries with a one-byte version. Despite its member name the
 * collection is an IList, so entries are kept by position and duplicates are not rejected by this
 * type. Both interfaces forward to the same auto-properties.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
  #region Interface instances
  internal class SyntheticNodeContentZoneDictionary
  : ISyntheticNodeContentZoneDictionary
  , ISyntheticNodeContentZoneDictionaryMutable
  {
    public System.Collections.Generic.IList<MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeContentZoneData> DictionaryContentZones
    {
      get;
      set;
    }
    /// <summary>
    /// Cast, not copied: the stored list must implement IReadOnlyList of this element type, and
    /// null comes back as null.
    /// </summary>
    IReadOnlyList<ISyntheticNodeContentZoneData> ISyntheticNodeContentZoneDictionary.DictionaryContentZones => ( IReadOnlyList<ISyntheticNodeContentZoneData> )this.DictionaryContentZones;
    IList<ISyntheticNodeContentZoneData> ISyntheticNodeContentZoneDictionaryMutable.DictionaryContentZones
    {
      get
      {
        return DictionaryContentZones;
      }

      set
      {
        DictionaryContentZones = value;
      }
    }
    public System.Byte Version
    {
      get;
      set;
    }
    Byte ISyntheticNodeContentZoneDictionary.Version
    {
      get
      {
        return Version;
      }
    }
    Byte ISyntheticNodeContentZoneDictionaryMutable.Version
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
