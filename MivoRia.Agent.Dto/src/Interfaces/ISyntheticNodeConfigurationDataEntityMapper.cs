/*
 * Declares a mapper that turns one synthetic node configuration data entity into a read-only
 * string-to-string dictionary.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Dto.Interfaces
{
    public interface ISyntheticNodeConfigurationDataEntityMapper
    {
        IReadOnlyDictionary<string, string> MapEntity(ISyntheticNodeConfigurationData entity);
    }
}
