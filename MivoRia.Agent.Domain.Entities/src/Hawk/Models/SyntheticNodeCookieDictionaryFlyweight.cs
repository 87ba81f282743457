/*
 * Mirrors the cookie dictionary shape, but its list holds flyweight cookie metric entries rather
 * than full ones, next to a byte-sized cookie count, an Int32 byte count and a version byte.
 * Public auto-properties are the only storage, and the read-only and mutable interfaces reach them
 * through explicit forwarding members.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
  #region Interface instances
  internal class SyntheticNodeCookieDictionaryFlyweight
  : ISyntheticNodeCookieDictionaryFlyweight
  , ISyntheticNodeCookieDictionaryFlyweightMutable
  {
    /// <summary>
    /// Int32 allows up to 2,147,483,647; the value is stored as given and never recomputed from the
    /// list.
    /// </summary>
    public System.Int32 CountBytes
    {
      get;
      set;
    }
    Int32 ISyntheticNodeCookieDictionaryFlyweight.CountBytes
    {
      get
      {
        return CountBytes;
      }
    }
    Int32 ISyntheticNodeCookieDictionaryFlyweightMutable.CountBytes
    {
      get
      {
        return CountBytes;
      }

      set
      {
        CountBytes = value;
      }
    }
    public System.Byte CountCookies
    {
      get;
      set;
    }
    Byte ISyntheticNodeCookieDictionaryFlyweight.CountCookies
    {
      get
      {
        return CountCookies;
      }
    }
    Byte ISyntheticNodeCookieDictionaryFlyweightMutable.CountCookies
    {
      get
      {
        return CountCookies;
      }

      set
      {
        CountCookies = value;
      }
    }
    public System.Collections.Generic.IList<MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeCookieMetricFlyweight> DictionaryCookies
    {
      get;
      set;
    }
    /// <summary>
    /// A reference cast, so a read-only caller sees later edits made through the mutable interface,
    /// and a stored list without IReadOnlyList support throws InvalidCastException here.
    /// </summary>
    IReadOnlyList<ISyntheticNodeCookieMetricFlyweight> ISyntheticNodeCookieDictionaryFlyweight.DictionaryCookies => ( IReadOnlyList<ISyntheticNodeCookieMetricFlyweight> )this.DictionaryCookies;
    IList<ISyntheticNodeCookieMetricFlyweight> ISyntheticNodeCookieDictionaryFlyweightMutable.DictionaryCookies
    {
      get
      {
        return DictionaryCookies;
      }

      set
      {
        DictionaryCookies = value;
      }
    }
    public System.Byte Version
    {
      get;
      set;
    }
    Byte ISyntheticNodeCookieDictionaryFlyweight.Version
    {
      get
      {
        return Version;
      }
    }
    Byte ISyntheticNodeCookieDictionaryFlyweightMutable.Version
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
