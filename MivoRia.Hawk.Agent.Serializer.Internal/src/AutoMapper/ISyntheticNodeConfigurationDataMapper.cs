/*
 * Declares a two-way mapping between synthetic node configuration data and a dictionary of values
 * keyed by integers.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace Mivoria.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    internal interface ISyntheticNodeConfigurationDataMapper
    {
        ISyntheticNodeConfigurationData MapData(IReadOnlyDictionary<int, object> entityDictionary);
        /// <summary>
        /// Reverse of the overload above: turns the entity back into its integer-keyed dictionary
        /// form.
        /// </summary>
        IReadOnlyDictionary<int, object> MapData(ISyntheticNodeConfigurationData entity);
    }
}
