/*
 * Describes one content zone by its id, a host count and a zone version byte, plus a reference to
 * base zone data. Public auto-properties hold the values, and the read-only and mutable interfaces
 * forward to them through explicit members, so every route reads and writes the same fields.
 */
using System;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
  #region Interface instances
  internal class SyntheticNodeContentZoneData
  : ISyntheticNodeContentZoneData
  , ISyntheticNodeContentZoneDataMutable
  {
    /// <summary>
    /// Holds a reference, not a copy, so base data assigned here is shared with whoever else holds
    /// that object; null until set.
    /// </summary>
    public MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IBaseZoneData _Base
    {
      get;
      set;
    }
    IBaseZoneData ISyntheticNodeContentZoneData._Base
    {
      get
      {
        return _Base;
      }
    }
    IBaseZoneData ISyntheticNodeContentZoneDataMutable._Base
    {
      get
      {
        return _Base;
      }

      set
      {
        _Base = value;
      }
    }
    public System.Int32 ContentZoneId
    {
      get;
      set;
    }
    Int32 ISyntheticNodeContentZoneData.ContentZoneId
    {
      get
      {
        return ContentZoneId;
      }
    }
    Int32 ISyntheticNodeContentZoneDataMutable.ContentZoneId
    {
      get
      {
        return ContentZoneId;
      }

      set
      {
        ContentZoneId = value;
      }
    }
    /// <summary>
    /// A byte count, so at most 255 hosts, starting at 0 when unset.
    /// </summary>
    public System.Byte CountHosts
    {
      get;
      set;
    }
    Byte ISyntheticNodeContentZoneData.CountHosts
    {
      get
      {
        return CountHosts;
      }
    }
    Byte ISyntheticNodeContentZoneDataMutable.CountHosts
    {
      get
      {
        return CountHosts;
      }

      set
      {
        CountHosts = value;
      }
    }
    /// <summary>
    /// Kept separate from any version on the base data; nothing here compares or updates the two.
    /// </summary>
    public System.Byte VersionContentZone
    {
      get;
      set;
    }
    Byte ISyntheticNodeContentZoneData.VersionContentZone
    {
      get
      {
        return VersionContentZone;
      }
    }
    Byte ISyntheticNodeContentZoneDataMutable.VersionContentZone
    {
      get
      {
        return VersionContentZone;
      }

      set
      {
        VersionContentZone = value;
      }
    }

  }
  #endregion //interface instances
}
