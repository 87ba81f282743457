/*
 * Maps each AvailableApplicationVersionType to a List<string>; the values are concrete lists in
 * both the read-only and settable forms, so entries read through either view can be edited.
 */
using System.Collections.Generic;

using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface ISyntheticNodeConfigurationApplicationTypeVersionsData
    {
        IReadOnlyDictionary<AvailableApplicationVersionType, List<string>> DictionaryVersionTypeConfig { get; }
    }

    public interface ISyntheticNodeConfigurationApplicationTypeVersionsDataMutable
    {
        IDictionary<AvailableApplicationVersionType, List<string>> DictionaryVersionTypeConfig { get; set; }
    }
}
