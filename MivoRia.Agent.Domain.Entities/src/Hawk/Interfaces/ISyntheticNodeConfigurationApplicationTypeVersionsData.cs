/*
 * Maps each AvailableApplicationVersionType to a list of version strings, with no serialization
 * attributes. The values are List<string>, so the read-only dictionary still lets callers change a
 * list's contents.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using System.Collections.Generic;

    using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

    public interface ISyntheticNodeConfigurationApplicationTypeVersionsData
    {
        IReadOnlyDictionary<AvailableApplicationVersionType, List<string>> DictionaryVersionTypeConfig { get; }

        byte Version { get; }
    }

    public interface ISyntheticNodeConfigurationApplicationTypeVersionsDataMutable
    {
        IDictionary<AvailableApplicationVersionType, List<string>> DictionaryVersionTypeConfig { get; set; }

        byte Version { get; set; }
    }
}
