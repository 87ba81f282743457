/*
 * Declares mapping node configuration data into a read-only dictionary of string keys and values.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Dto.Interfaces
{
    public interface ISyntheticNodeConfigurationDataEntityMapper
    {
        IReadOnlyDictionary<string, string> MapEntity(ISyntheticNodeConfigurationData entity);
    }
}
