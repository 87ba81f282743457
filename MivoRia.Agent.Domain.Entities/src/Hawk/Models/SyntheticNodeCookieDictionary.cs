/*
 * Keeps a list of cookie metric entries together with a byte-sized cookie count, an Int32 byte
 * count and a version byte. The counters are set independently of the list, so nothing here keeps
 * CountCookies equal to the list's Count. Explicit read-only and mutable interface members forward
 * to the public auto-properties.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
  #region Interface instances
  internal class SyntheticNodeCookieDictionary
  : ISyntheticNodeCookieDictionary
  , ISyntheticNodeCookieDictionaryMutable
  {
    public System.Int32 CountBytes
    {
      get;
      set;
    }
    Int32 ISyntheticNodeCookieDictionary.CountBytes
    {
      get
      {
        return CountBytes;
      }
    }
    Int32 ISyntheticNodeCookieDictionaryMutable.CountBytes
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
    /// <summary>
    /// A byte, so it tops out at 255; a list holding 300 entries cannot be reflected here, and
    /// unchecked narrowing of 300 would store 44.
    /// </summary>
    public System.Byte CountCookies
    {
      get;
      set;
    }
    Byte ISyntheticNodeCookieDictionary.CountCookies
    {
      get
      {
        return CountCookies;
      }
    }
    Byte ISyntheticNodeCookieDictionaryMutable.CountCookies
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
    public System.Collections.Generic.IList<MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeCookieMetric> DictionaryCookies
    {
      get;
      set;
    }
    /// <summary>
    /// The read-only view casts the same list, so the stored list must implement IReadOnlyList of
    /// this element type or this getter throws InvalidCastException.
    /// </summary>
    IReadOnlyList<ISyntheticNodeCookieMetric> ISyntheticNodeCookieDictionary.DictionaryCookies => ( IReadOnlyList<ISyntheticNodeCookieMetric> )this.DictionaryCookies;
    IList<ISyntheticNodeCookieMetric> ISyntheticNodeCookieDictionaryMutable.DictionaryCookies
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
    Byte ISyntheticNodeCookieDictionary.Version
    {
      get
      {
        return Version;
      }
    }
    Byte ISyntheticNodeCookieDictionaryMutable.Version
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
