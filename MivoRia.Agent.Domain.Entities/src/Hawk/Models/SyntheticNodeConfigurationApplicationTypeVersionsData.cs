/*
 * Holds, per version type, a list of version strings plus a one-byte version number. The public
 * auto-properties are the only storage, and the read-only and mutable interfaces reach them
 * through explicit members that forward to them. A value set through the class or through the
 * mutable interface is therefore what the read-only interface returns.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
  #region Interface instances
  internal class SyntheticNodeConfigurationApplicationTypeVersionsData
  : ISyntheticNodeConfigurationApplicationTypeVersionsData
  , ISyntheticNodeConfigurationApplicationTypeVersionsDataMutable
  {
    public System.Collections.Generic.IDictionary<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApplicationVersionType, System.Collections.Generic.List<System.String>> DictionaryVersionTypeConfig
    {
      get;
      set;
    }
    /// <summary>
    /// The read-only view is a reference cast of the same dictionary, not a copy, so the stored
    /// object must also implement IReadOnlyDictionary with these type arguments (Dictionary does)
    /// or this getter throws InvalidCastException; a null dictionary comes back as null.
    /// </summary>
    IReadOnlyDictionary<AvailableApplicationVersionType, List<string>> ISyntheticNodeConfigurationApplicationTypeVersionsData.DictionaryVersionTypeConfig => ( IReadOnlyDictionary<AvailableApplicationVersionType, List<string>> )this.DictionaryVersionTypeConfig;
    IDictionary<AvailableApplicationVersionType, List<string>> ISyntheticNodeConfigurationApplicationTypeVersionsDataMutable.DictionaryVersionTypeConfig
    {
      get
      {
        return DictionaryVersionTypeConfig;
      }

      set
      {
        DictionaryVersionTypeConfig = value;
      }
    }
    public System.Byte Version
    {
      get;
      set;
    }
    Byte ISyntheticNodeConfigurationApplicationTypeVersionsData.Version
    {
      get
      {
        return Version;
      }
    }
    Byte ISyntheticNodeConfigurationApplicationTypeVersionsDataMutable.Version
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
